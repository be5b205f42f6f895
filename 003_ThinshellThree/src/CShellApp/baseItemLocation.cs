/*
 * Holds an item's location, display name and icon path, along with per-item runtime state: a
 * background worker, a process handle, a maximized-window flag and flags for waiting on network or
 * internet. Only name, location, WaitForNetwork and WaitForInternet raise PropertyChanged when
 * assigned. The other four properties set their fields silently, so bindings to them won't refresh
 * when they change. Every string field starts as an empty string rather than null.
 */
using System;
using CShellApp;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Interop;

namespace CShellApp
{
    public class baseItemLocation : INotifyPropertyChanged
    {
        private string _location = "";
        private string _name = "";
        private string _iconpath = "";
        private BackgroundWorker _bgWorker = null;
        private IntPtr _processHandle = IntPtr.Zero;
        private bool _windowMaximized = false;
        private bool _waitForNetwork = false;
        private bool _waitForInternet = false;

        //public
        public string name { get { return _name; } set { _name =  value; NotifyPropertyChanged("name"); } }
        public string location { get { return _location; } set { _location =  value; NotifyPropertyChanged("location"); } }
        public bool WaitForNetwork { get { return _waitForNetwork; } set { _waitForNetwork =  value; NotifyPropertyChanged("WaitForNetwork"); } }
        public bool WaitForInternet { get { return _waitForInternet; } set { _waitForInternet =  value; NotifyPropertyChanged("WaitForInternet"); } }

        public string iconPath { get { return _iconpath; } set { _iconpath = value; } }
        public bool windowMaximized { get { return _windowMaximized; } set { _windowMaximized = value; } }
        public BackgroundWorker bgWorker { get { return _bgWorker; } set { _bgWorker = value; } }
        public IntPtr processHandle { get { return _processHandle; } set { _processHandle = value; } }


        /// <summary>
        /// Goes through the property setters, so the location string also becomes the display name.
        /// No handler can be attached yet, so these notifications reach nobody.
        /// </summary>
        public baseItemLocation(string loc)
        {
            location = loc;
            name = loc;
        }
        public baseItemLocation()
        {
            _location = "";
            _name = "";
            _iconpath = "";
        }
        /// <summary>
        /// Assigns fields directly and raises no PropertyChanged. icon_path defaults to an empty
        /// string when omitted.
        /// </summary>
        public baseItemLocation(string loc, string na, string icon_path = "")
        {
            _location = loc;
            _name = na;
            _iconpath = icon_path;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
