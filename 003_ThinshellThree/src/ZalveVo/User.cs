using System.ComponentModel;

namespace ZalveVo
{
    /// <summary>
    /// A user that a connection can be assigned to; the assign-users window lists them with a check box each.
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        private string _userName;
        private bool _assignConnection;

        public string userName
        {
            get { return _userName; }
            set { _userName = value; NotifyPropertyChanged("userName"); }
        }

        public bool assignConnection
        {
            get { return _assignConnection; }
            set { _assignConnection = value; NotifyPropertyChanged("assignConnection"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
