/*
 * Holds a location string and a display name for one item.
 */
using System.Windows;
using Microsoft.Win32;

namespace WebPlugin
{
    class baseItemLocation
    {
        /// <summary>
        /// With one argument, the location doubles as the name.
        /// </summary>
        public baseItemLocation(string loc)
        {
            this.location = loc;
            this.name = loc;
        }

        /// <summary>
        /// Both start as empty strings, not null.
        /// </summary>
        public baseItemLocation()
        {
            this.location = "";
            this.name = "";
        }

        public baseItemLocation(string loc, string na)
        {
            this.location = loc;
            this.name = na;
        }

        private string _location;
        private string _name;

        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string location
        {
            get { return this._location; }
            set { this._location = value; }
        }

    }
}
