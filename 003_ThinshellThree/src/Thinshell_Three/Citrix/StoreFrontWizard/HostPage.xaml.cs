/*
 * Wizard page holding the host the user enters. Because the DataContext is the page itself,
 * bindings read host and are told of each change through PropertyChanged.
 */
namespace Thinshell_Three.Citrix.StoreFrontWizard
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HostPage.xaml
    /// </summary>
    public partial class HostPage : Page, INotifyPropertyChanged
    {
        private String _host;
        public String host
        {
            set
            {
                this._host = value;
                // Raises the notification on every set, even when the new value equals the old
                // one.
                this.NotifyPropertyChanged("host");
            }
            get
            {
                return this._host;
            }
        }
        public HostPage()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
