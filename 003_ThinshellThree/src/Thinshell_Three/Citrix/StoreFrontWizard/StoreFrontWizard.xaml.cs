/*
 * A two-step wizard for choosing a StoreFront account. On Next from the host page, it builds a
 * CitrixProfile from the typed host, the wizard's debugLevel and netScalerTitles, then fetches the
 * host's accounts. It moves to the account page only if at least one account comes back. On Next
 * from the account page, with an account selected, it stores that account's address in
 * selectedHost and closes the window with DialogResult true. Callers must set netScalerTitles
 * before the host step, because the List constructor is given the array directly.
 */
using Thinshell_Three.Citrix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three.Citrix.StoreFrontWizard
{
    /// <summary>
    /// Interaction logic for StoreFrontWizard.xaml
    /// </summary>
    public partial class StoreFrontWizard : Window
    {
        //pages
        private Boolean wizardSuccess;

        //store page objects
        private HostPage hostPage;

        //account page objects
        private AccountPage accountPage;
        /// <summary>
        /// This is the chosen account's address, not the text typed on the host page; it is set
        /// only on success.
        /// </summary>
        public string selectedHost;
        public int debugLevel = 0;
        public string[] netScalerTitles;

        public StoreFrontWizard()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //set up page instances
            hostPage = new HostPage();
            // Next and Back find the current page by comparing navigationFrame.Content with these
            // two instances, so they are created once.
            accountPage = new AccountPage();

            //navigate to home page
            navigationFrame.Navigate(hostPage);
            hostPage.storeTextBox.Focus();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var current = navigationFrame.Content;

            if (current.Equals(hostPage))
            {
                //make sure user entered all fields
                if (string.IsNullOrWhiteSpace(hostPage.host))
                {
                    MessageBox.Show(Properties.Resources.Error_RequiredFields);
                    return;
                }
                // try to connect to accounts
                CitrixProfile cp = new CitrixProfile();
                cp.debugLevel = debugLevel;
                cp.netScalerTitles = new List<string>(netScalerTitles);
                CitrixStoreFrontConnector csc;
                CitrixStoreFrontConnector.CitrixWebResponse response = new CitrixStoreFrontConnector.CitrixWebResponse();
                // Connection or parsing failures are silently swallowed. A null or empty account
                // list also leaves the user on the host page with no message.
                try
                {
                    if (!string.IsNullOrWhiteSpace(hostPage.host))
                    {
                        cp.host = hostPage.host;
                        csc = new CitrixStoreFrontConnector(cp);
                        List<StoreFrontAccount> accounts = csc.GetAccounts(response);
                        if (accounts != null && accounts.Count > 0)
                        {
                            accountPage.accountCollection = new ObservableCollection<StoreFrontAccount>(accounts);
                            navigationFrame.Navigate(accountPage);
                        }
                    }
                }
                catch { }
            }
            else if (current.Equals(accountPage) && accountPage.selectedAccount != null)
            {
                selectedHost = accountPage.selectedAccount.address;
                wizardSuccess = true;
            }

            // Only the account step sets wizardSuccess, so a successful host step navigates
            // without closing.
            if (wizardSuccess)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            var current = navigationFrame.Content;

            // On the first page, Back does nothing.
            if (current.Equals(hostPage)) { return; }
            else if (current.Equals(accountPage))
            {
                if (hostPage != null)
                {
                    navigationFrame.Navigate(hostPage);
                    hostPage.storeTextBox.Focus();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was not opened with ShowDialog; the
            // catch ensures Close still runs.
            try { this.DialogResult = false; }
            catch { }
            this.Close();
        }
    }
}
