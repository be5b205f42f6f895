/*
 * Holds a list of user names for data binding and raises PropertyChanged when the whole list is
 * replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

using Microsoft.Win32;


namespace Thinshell_Three
{
    class UserViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<string> _userList;
        public ObservableCollection<string> UserList
        {
            get { return _userList; }
            set
            {
                _userList = value;
                // Only replacing the collection notifies here; the ObservableCollection itself
                // reports items being added or removed.
                NotifyPropertyChanged("UserList");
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
