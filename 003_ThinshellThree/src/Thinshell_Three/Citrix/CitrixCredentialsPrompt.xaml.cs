/*
 * Shows a WPF dialog that collects Citrix user name, password and domain, and in update mode a new
 * password too. The constructor binds the window to itself, so the user name and domain boxes
 * write into the public properties. Window_Loaded decrypts any stored password into the password
 * box and shows or hides panels by prompt type. SaveButton_Click checks the fields, stores the
 * passwords encrypted with ThinShellAES, sets DialogResult to true and closes, so the caller reads
 * encrypted values from password and passwordNew.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using CynoTecVMware;
namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Interaction logic for CitrixCredentialsPrompt.xaml
    /// </summary>
    public partial class CitrixCredentialsPrompt : Window
    {
        #region Private Variables
        private ThinShellAES aes;
        private PromptType promptType;
        #endregion

        #region Public Variables

        public string connectionName { get; set; }

        public string username { get; set; }

        public string password { get; set; }

        public string passwordNew { get; set; }

        public string domain { get; set; }

        public enum PromptType
        {
            Standard,
            IncorrectCredentials,
            UpdatePassword
        }

        #endregion

        #region Constructor Functions
        public CitrixCredentialsPrompt(PromptType type = PromptType.Standard)
        {
            InitializeComponent();
            // Binding to itself makes the XAML bindings read and write username, domain and
            // connectionName directly.
            this.DataContext = this;
            aes = new ThinShellAES();

            this.promptType = type;
        }

        public CitrixCredentialsPrompt(string connectionName, string username, string password, string domain, PromptType type = PromptType.Standard)
            : this(PromptType.Standard)
        {
            this.connectionName = connectionName;
            this.username = username;
            this.password = password;
            this.domain = domain;
            // The chained constructor always stored Standard, so this line is what makes the
            // requested type apply to the title and to Window_Loaded.
            this.promptType = type;

            // The title grows as "<name> : " followed by a resource string chosen by prompt type.
            if (!string.IsNullOrEmpty(connectionName))
                this.Title = this.Title + connectionName + " : ";

            if (promptType == PromptType.IncorrectCredentials)
                this.Title += Properties.Resources.Citrix_InvalidCredentials;
            else if (promptType == PromptType.UpdatePassword)
                this.Title += Properties.Resources.Citrix_UpdateCredentials;
            else if (promptType == PromptType.Standard)
                this.Title += Properties.Resources.Citrix_CredentialsTitle;
        }
        #endregion

        #region Event Functions

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            userNameTextBox.Focus();

            // The password property holds ciphertext from an earlier save, so it is decrypted
            // before being shown.
            if (!string.IsNullOrEmpty(password))
                passwordBox.Password = aes.Decrypt(password);
            
            if (promptType == PromptType.IncorrectCredentials)
            {
                updatePasswordDockPanel.Visibility = Visibility.Collapsed;
                updatePassTextDockPanel.Visibility = Visibility.Collapsed;
                invalidCredentialsDock.Visibility = Visibility.Visible;
            }
            else if (promptType == PromptType.UpdatePassword)
            {
                invalidCredentialsDock.Visibility = Visibility.Collapsed;
                updatePasswordDockPanel.Visibility = Visibility.Visible;
                updatePassTextDockPanel.Visibility = Visibility.Visible;

                // In update mode the existing credentials are locked and only the new and confirm
                // password boxes can be edited.
                userNameTextBox.IsEnabled = false;
                passwordBox.IsEnabled = false;
                domainTextBox.IsEnabled = false;

                // Only update mode raises the height to 450; the other modes keep the window's own
                // size.
                this.MinHeight = 450;
                this.Height = 450;
            }
            else
            {
                invalidCredentialsDock.Visibility = Visibility.Collapsed;
                updatePasswordDockPanel.Visibility = Visibility.Collapsed;
                updatePassTextDockPanel.Visibility = Visibility.Collapsed;

                userNameTextBox.IsEnabled = true;
                passwordBox.IsEnabled = true;
                domainTextBox.IsEnabled = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF throws if DialogResult is set on a window not shown with ShowDialog, so the
                // catch lets Close run either way.
                this.DialogResult = false;
            }
            catch
            {
            }

            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The user name and domain arrive through bindings on every keystroke. PasswordBox
            // does not bind, so its value is read directly. Update mode needs a new password too.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(passwordBox.Password) || string.IsNullOrEmpty(domain)
                || (promptType == PromptType.UpdatePassword && string.IsNullOrEmpty(passwordBoxNew.Password)))
            {
                MessageBox.Show(Properties.Resources.Error_RequiredFields);
                return;
            }
            // The confirm box is compared only in update mode; other modes never read it.
            if (promptType == PromptType.UpdatePassword && passwordBoxNew.Password != passwordBoxConfirm.Password)
            {
                MessageBox.Show(Properties.Resources.Citrix_PasswordsDoNotMatch);
                return;
            }

            try
            {
                // Validation above already requires a password, so password is always replaced
                // with freshly encrypted text here.
                if (!string.IsNullOrEmpty(passwordBox.Password))
                    password = aes.Encrypt(passwordBox.Password);

                // Outside update mode the new box is normally empty, which leaves passwordNew at
                // its earlier value.
                if (!string.IsNullOrEmpty(passwordBoxNew.Password))
                    passwordNew = aes.Encrypt(passwordBoxNew.Password);

                this.DialogResult = true;
            }
            catch { }

            // The window closes even when encryption throws, in which case DialogResult is never
            // set to true.
            this.Close();
        }
        #endregion
    }
}
