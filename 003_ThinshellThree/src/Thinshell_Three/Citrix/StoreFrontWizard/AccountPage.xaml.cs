/*
 * Wizard page that shows a list of StoreFrontAccount items and records the one the user picks. It
 * binds to itself, so replacing accountCollection raises PropertyChanged and the view refreshes.
 * selectedAccount follows the list's selection, and host is a plain property for the caller to
 * read or set.
 */
namespace Thinshell_Three.Citrix.StoreFrontWizard
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AccountPage.xaml
    /// </summary>
    public partial class AccountPage : Page, INotifyPropertyChanged
    {
        private ObservableCollection<StoreFrontAccount> _accountCollection;
        /// <summary>
        /// Replacing the whole collection notifies the binding; additions and removals inside it
        /// are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<StoreFrontAccount> accountCollection
        {
            get
            {
                return this._accountCollection;
            }
            set
            {
                this._accountCollection = value;
                this.NotifyPropertyChanged("accountCollection");
            }
        }

        /// <summary>
        /// Null until something is picked, and set back to null when the selection clears or the
        /// selected item is not a StoreFrontAccount.
        /// </summary>
        public StoreFrontAccount selectedAccount;
        public String host { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public AccountPage()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void LoadAccounts()
        {
        }

        private void accountsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var list = sender as ListView;
                // A sender that is not a ListView throws here, and the error is ignored, so the
                // previous selection stays.
                this.selectedAccount = list.SelectedItem as StoreFrontAccount;
            }
            catch
            {
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
