/*
 * A location item from baseItemLocation that exposes its location as an address and carries an
 * admin flag.
 */
using System.Windows.Automation;

namespace WebPlugin
{
    internal class site : baseItemLocation
    {
        /// <summary>
        /// Reads and writes the inherited location, so address and location are one value.
        /// </summary>
        public string address
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }

        }
        public site(string address,string name) : base(address, name)
        {
        }
        public site()
        {
        }
        public bool isAdmin { get; set; }
    }
}
