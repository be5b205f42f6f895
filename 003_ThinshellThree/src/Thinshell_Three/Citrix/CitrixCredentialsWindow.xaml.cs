using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using CynoTecVMware;

namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Interaction logic for CitrixCredentialsWindow.xaml
    /// </summary>
    public partial class CitrixCredentialsWindow : Window, INotifyPropertyChanged
    {
        private CitrixProfile profile;
        public CitrixProfile Profile { get { return profile; } set { profile = value; } }

        public ObservableCollection<string> citrixTypeCollection { get; set; }

        public string selectedCitrixType { get; set; }

        private ObservableCollection<CitrixResource> _autoStartApps;
        public ObservableCollection<CitrixResource> autoStartApps
        {
            get { return _autoStartApps; }
            set { _autoStartApps = value; NotifyPropertyChanged("autoStartApps"); }
        }

        private int _debugLevel;
        public int debugLevel
        {
            get { return _debugLevel; }
            set
            {
                _debugLevel = value;
                if (profile != null)
                    profile.debugLevel = value;
            }
        }

        private ObservableCollection<StoreFrontAccount> _accountCollection;
        public ObservableCollection<StoreFrontAccount> accountCollection
        {
            get { return _accountCollection; }
            set { _accountCollection = value; NotifyPropertyChanged("accountCollection"); }
        }

        #region Constructor(s)

        public CitrixCredentialsWindow()
        {
            InitializeComponent();
            DataContext = this;

            profile = new CitrixProfile();
            aes = new ThinShellAES();
            citrixTypeCollection = new ObservableCollection<string>() { "StoreFront", "PNAgent" };
            autoStartApps = new ObservableCollection<CitrixResource>();
            debugLevel = (int)DebugType.None;

            profile.connectionName = "";
            profile.host = "";
            profile.username = "";
            profile.password = "";
            profile.domain = "";
            profile.autoLogon = false;
            profile.autoLaunch = false;
            profile.timeout = 60;
            profile.logonMethod = (int)LogonMethodType.Full;
            profile.exitAction = (int)ExitActionType.CloseSession;
            profile.showDesktopViewerToolbar = false;
            profile.debugLevel = debugLevel;

            selectedCitrixType = "StoreFront";
        }

        /// <summary>
        /// this() runs first and sets the defaults. The dialog then edits a new CitrixProfile
        /// rather than the instance passed in.
        /// </summary>
        public CitrixCredentialsWindow(CitrixProfile citrixProfile) : this()
        {
            profile = new CitrixProfile(citrixProfile);
            // Additions and removals on the Applications tab go to this collection, not to
            // profile.autoLaunchResources.
            autoStartApps = new ObservableCollection<CitrixResource>(profile.autoLaunchResources);
            // Set after profile is replaced, so the setter also copies the level into the new
            // profile.
            debugLevel = citrixProfile.debugLevel;
        }

        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //
            // Set the cursor to the Connection textbox
            //
            connectionNameTextBox.Focus();

            // The stored password is ciphertext from aes.Encrypt in SaveButton_Click. If
            // decryption fails, the box is left empty, so saving with automatic logon asks for the
            // password again.
            if (!string.IsNullOrEmpty(profile.password))
            {
                //
                // Set passwordBox.Password here instead of binding that Password value after loading. 
                // Reason being? The Password NEEDS TO BE DECRYPTED FIRST!!!
                //
                try
                { 
                    passwordBox.Password = aes.Decrypt(profile.password);
                }
                catch
                {
                    passwordBox.Password = string.Empty;
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The password is read from passwordBox, not from a binding. PasswordBox.Password is not a
        /// bindable property.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(profile.connectionName) || string.IsNullOrWhiteSpace(profile.host))
            {
                MessageBox.Show(Thinshell_Three.Properties.Resources.Error_RequiredFields);
                return;
            }

            // if the logon method is full... 
            if (profile.logonMethod == (int)LogonMethodType.Full && profile.autoLogon)
            { // ... AND autologon is enabled...
                // ... check if user name, password or domain are empty
                if (string.IsNullOrWhiteSpace(profile.username) || string.IsNullOrWhiteSpace(passwordBox.Password) || string.IsNullOrWhiteSpace(profile.domain))
                {
                    MessageBox.Show(Thinshell_Three.Properties.Resources.Error_RequiredFields);
                    return;
                }

                //
                // Encrypt the password here instead of when 
                // inserting to the database.
                //
                if (string.IsNullOrWhiteSpace(passwordBox.Password))
                    profile.password = string.Empty; // password box will be empty if it hasn't been modified. The profile's password should be empty at this point anyway!!!
                else
                    profile.password = aes.Encrypt(passwordBox.Password);
            }
            else
            { // ... anything else... set autologon to false and clear the password
                profile.autoLogon = false;
                profile.username = string.Empty;
                profile.password = string.Empty;
                profile.domain = string.Empty;
            }

            // The Applications tab edits a copy of the auto-launch list.
            profile.autoLaunchResources = autoStartApps.ToList();
            DialogResult = true;
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Account Properties / Methods

        /// <summary>
        /// Uses a throwaway profile so the credentials typed into the prompt are never written into
        /// the edited profile. Only the host and the gateway titles are taken from the edited profile.
        /// </summary>
        private void LoadAccounts_Click(object sender, RoutedEventArgs e)
        {
            //
            // This MUST have the host (store url authentication url) already in the profile.
            //
            CitrixProfile tempProfile = new CitrixProfile();
            tempProfile.debugLevel = debugLevel;
            //
            // Create a credentials prompt to ask the user for their storefront login, so it can retrieve
            // the store name (accounts)
            //
            CitrixCredentialsPrompt citrixCredentialsPrompt = new CitrixCredentialsPrompt(CitrixCredentialsPrompt.PromptType.Standard);
            if (citrixCredentialsPrompt.ShowDialog().GetValueOrDefault())
            {
                CitrixStoreFrontConnector.CitrixWebResponse webResponse = new CitrixStoreFrontConnector.CitrixWebResponse();

                tempProfile.username = citrixCredentialsPrompt.username;
                tempProfile.password = citrixCredentialsPrompt.password;
                tempProfile.domain = citrixCredentialsPrompt.domain;
                tempProfile.host = profile.host;
                tempProfile.netScalerTitles = profile.netScalerTitles;
                try
                {
                    var citrixConnector = new CitrixStoreFrontConnector(tempProfile);
                    List<StoreFrontAccount> listAccounts = citrixConnector.GetAccounts(webResponse);
                
                    // A failed request or an empty result leaves the current accountCollection
                    // unchanged.
                    if(listAccounts != null && listAccounts.Count > 0)
                    {
                        accountCollection = new ObservableCollection<StoreFrontAccount>(listAccounts);
                    }
                }
                catch
                {

                }
            }
        }

        #endregion

        /// <summary>
        /// The chosen account's address becomes the profile's host, as the store wizard hands it back.
        /// </summary>
        private void accountsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StoreFrontAccount account = ((ListView)sender).SelectedItem as StoreFrontAccount;
            if (account != null)
            {
                profile.host = account.address;
            }
        }


        private void logonMethodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // logonMethod is the combo box's SelectedIndex, so this compares a list position with
            // LogonMethodType.Full. The panel is hidden in the same cases where SaveButton_Click
            // clears the credentials.
            if (profile.logonMethod == (int)LogonMethodType.Full)
            {
                autoLogonDockPanel.Visibility = Visibility.Visible;
            }
            else
            {
                autoLogonDockPanel.Visibility = Visibility.Collapsed;
            }

        }

        private void RemoveOptionButton_Click(object sender, RoutedEventArgs e)
        {
            Button sourceButton = sender as Button;

            // Each remove button sits in the item template, so its DataContext is the
            // CitrixResource of that row.
            CitrixResource removeME = sourceButton.DataContext as CitrixResource;

            if (MessageBox.Show(Thinshell_Three.Properties.Resources.Error_PermDeleteApp, Thinshell_Three.Properties.Resources.Error_Deleting, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                autoStartApps.Remove(removeME); //find the eejit and remove him from the list
            }
        }

        private void AddCustom_Click(object sender, RoutedEventArgs e)
        {
            AddCustomOption();
        }

        /// <summary>
        /// Duplicates are found by exact, case-sensitive match. A rejected entry stays in the box
        /// so it can be corrected, and focus returns to the box either way.
        /// </summary>
        private void AddCustomOption()
        {
            if (!string.IsNullOrWhiteSpace(appName.Text))
            {
                string candidateId = appName.Text;
                bool badToken = false;
                //
                // Check the data to make sure entry doesn't already exist...
                //
                foreach (CitrixResource r in autoStartApps)
                {
                    if (r.id == candidateId)
                    {
                        badToken = true;
                    }
                }
                //
                // Add the item to the observable datagrid
                //
                if (!badToken)
                {
                    autoStartApps.Add(new CitrixResource(candidateId));
                    appName.Text = string.Empty;
                }

                appName.Focus();
            }
        }


        /// <summary>
        /// Changes the run time entry (actual the ID for database)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xTextBoxEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox sourceTextBox = sender as TextBox;

            CitrixResource thisR = sourceTextBox.DataContext as CitrixResource;

            // The id binding updates on every keystroke, so thisR.id already holds the typed text.
            // oldId holds the last accepted value, which lets the change be reverted.
            string newId = sourceTextBox.Text;

            //
            // If the textbox was blank, set it back to OldId.
            //
            if (sourceTextBox != null && !string.IsNullOrEmpty(sourceTextBox.Text))
            {
                //
                // update the ID only if it has actually changed
                //
                if (thisR.id != thisR.oldId)
                {
                    //
                    // Check if the ID already exists in the datagrid. If it doesn't, update the ID, otherwise cancel the change
                    //
                    foreach (CitrixResource r in autoStartApps)
                    {
                        // The match ignores case and skips the row itself. For example, with
                        // "Word" and "Excel" in the list, renaming "Excel" to "word" is rejected
                        // and reverts to "Excel".
                        if (thisR != r && string.Equals(r.id, newId, StringComparison.OrdinalIgnoreCase))
                        {
                            MessageBox.Show(Thinshell_Three.Properties.Resources.Mbox_ConnectionWName + " " + r.id);
                            thisR.id = thisR.oldId;
                            break;
                        }
                    }
                    thisR.oldId = thisR.id;
                }
            }
            else
            {
                // A blank entry is put back to the last accepted id. Through the binding, this
                // also restores thisR.id.
                sourceTextBox.Text = thisR.oldId;
            }


            //
            //Reset Selected Themes
            //
            try
            {
                // Restores the theme brushes that GotFocus replaced with black on white.
                sourceTextBox.Background = Application.Current.Resources["bgColor2Brush"] as System.Windows.Media.SolidColorBrush;
                sourceTextBox.Foreground = Application.Current.Resources["fgColor1Brush"] as System.Windows.Media.SolidColorBrush;
                sourceTextBox.BorderBrush = Application.Current.Resources["bgColor2Brush"] as System.Windows.Media.SolidColorBrush;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the text box backgrounds to white
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xTextBoxEdit_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox sourceTextBox = (TextBox)sender;
            sourceTextBox.Background = System.Windows.Media.Brushes.White;
            sourceTextBox.Foreground = System.Windows.Media.Brushes.Black;
            sourceTextBox.BorderBrush = System.Windows.Media.Brushes.Black;
        }

        private void selectStore_Click(object sender, RoutedEventArgs e)
        {
            Thinshell_Three.Citrix.StoreFrontWizard.StoreFrontWizard storeFrontWizard = new Citrix.StoreFrontWizard.StoreFrontWizard();
            storeFrontWizard.debugLevel = debugLevel;
            storeFrontWizard.netScalerTitles = Profile.netScalerTitles.ToArray();

            if (storeFrontWizard.ShowDialog().GetValueOrDefault())
            {
                // The host changes only when the wizard closes with a true result; cancelling
                // keeps the current host.
                profile.host = storeFrontWizard.selectedHost;
            }

            storeFrontWizard.Close();
        }
        #region PreviewTextInput Events

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextAllowedInt(e.Text);
        }
        /// <summary>
        /// Input restriction to numbers only
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowedInt(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return regex.IsMatch(text);
        }

        private void TextBoxConnectionName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextAllowed(e.Text);
        }
        /// <summary>
        /// Characters not allowed in connection
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed(string text)
        {
            // Matches any character outside the forbidden set. The method returns true, and the
            // input is blocked, only when every character is forbidden. For example, ":" is
            // blocked and "a" is accepted.
            Regex regex = new Regex("[^<>.?:|/\\\\*\"]"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
      
        #endregion

        #region Private 
        private ThinShellAES aes;
        #endregion
    }
}
