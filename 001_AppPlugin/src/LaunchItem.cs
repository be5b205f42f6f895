/*
 * Holds one entry to launch: a location and display name inherited from baseItemLocation, plus
 * argument text, a delay count and an admin-only flag. Each constructor leaves args non-null and
 * delayLaunch at zero unless given one.
 */
using System.Windows.Automation;
using System.Security.Principal;

namespace AppPlugin
{
    class LaunchItem : baseItemLocation
    {

        private string _args;
        private int _delayLaunch;
        private bool _adminOnly;
        public string args
        {
            get { return _args; }
            set { _args = value; }
        }

        public int delayLaunch
        {
            get { return _delayLaunch; }
            set { _delayLaunch = value; }
        }

        public bool adminOnly
        {
            get { return _adminOnly; }
            set { _adminOnly = value; }
        }

        /// <summary>
        /// Chains through the four-argument and three-argument constructors down to base(loc,
        /// name), then sets the admin flag last.
        /// </summary>
        public LaunchItem(string loc, string name, string args, int delay, bool admin)
            : this(loc, name,args, delay)
        {
            _adminOnly = admin;
        }

        public LaunchItem(string loc, string name)
            : base(loc, name)
        {
            this.args = "";
            this.delayLaunch = 0;
            _adminOnly = false;
        }

        /// <summary>
        /// Implicitly runs the parameterless base constructor, so location and name start as empty
        /// strings.
        /// </summary>
        public LaunchItem()
        {
            this.args = "";
            this.delayLaunch = 0;
            _adminOnly = false;
        }

        public LaunchItem(string loc)
            : base(loc)
        {
            this.args = "";
            _adminOnly = false;
            delayLaunch = 0;
            
        }

        /// <summary>
        /// _adminOnly is not set here and keeps the bool default, false.
        /// </summary>
        public LaunchItem(string loc, string name, string arg)
            : base(loc, name)
        {
            this.args = arg;
            delayLaunch = 0;
        }

        public LaunchItem(string loc, string name, string arg, int delay)
            : this(loc, name, arg)
        {
            this.delayLaunch = delay;
        }
    }
}
