/*
 * Stores a location string and a display name for an item; LaunchItem builds on it.
 */
using System.Windows.Automation;
using System.Security.Principal;


namespace AppPlugin
{
    class baseItemLocation
    {
        private string _location;
        private string _name;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>
        /// With only a location, the name copies it, so "app.exe" gives both values "app.exe".
        /// </summary>
        public baseItemLocation(string loc)
        {
            location = loc;
            name = loc;
        }

        /// <summary>
        /// Both start as empty strings rather than null.
        /// </summary>
        public baseItemLocation()
        {
            location = "";
            name = "";
        }

        public baseItemLocation(string loc, string na)
        {
            location = loc;
            name = na;
        }

    }
}
