using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Thinshell_Three
{
    class ConnectionViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ZalveVo.Connection> _connectionList;
        /// <summary>
        /// Replacing the list notifies bindings. Item changes come from the ObservableCollection.
        /// </summary>
        public ObservableCollection<ZalveVo.Connection> ConnectionList
        {
            get { return _connectionList; }
            set
            {
                // There is no equality check, so assigning the same list again still raises the
                // notification. Changes inside a single Connection are not reported here.
                _connectionList = value;
                NotifyPropertyChanged("ConnectionList");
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
