/*
 * Exposes a bindable list of SiteEntry items and an admin flag; replacing the list raises
 * PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

using Microsoft.Win32;

namespace Thinshell_Three
{
    class WebsiteViewModel : INotifyPropertyChanged
    {
        private bool isAdmin;
        public bool IsAdmin
        {
            get { return isAdmin; }
            // Unlike WebsiteList, setting IsAdmin raises no PropertyChanged, so bindings don't see
            // later changes.
            set { isAdmin = value; }
        }

        private ObservableCollection<SiteEntry> _websiteList;
        public ObservableCollection<SiteEntry> WebsiteList
        {
            get { return _websiteList; }
            set
            {
                _websiteList = value;
                // The collection itself reports items being added or removed; this notification
                // covers only swapping in a new collection.
                NotifyPropertyChanged("WebsiteList");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
