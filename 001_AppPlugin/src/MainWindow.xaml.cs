/*
 * Edits one app-launch entry and passes it through a file named appTemp.ini in the user's temp
 * folder. On load, Window_Loaded fills the form from the first section of that file.
 * SaveButton_Click writes every field back as one section named after the app, and Window_Closed
 * deletes the file when the window closes without saving. The constructor reads four colour
 * strings from the registry and publishes them as application-wide Color and brush resources.
 * Input filters and change handlers keep the Save button enabled only when both a name and a path
 * are filled in.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppPlugin.Properties;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Automation;
using System.Windows.Interop;
using inputpanelconfiguration;

namespace AppPlugin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
    {
        enum iconType
        {
            DefaultIcon,
            CustomIcon,
            ExtractIcon
        }

        /// <summary>
        /// Set to true by Save and to false by Cancel, then read in Window_Closed; its default of
        /// false also covers closing the window by other means, which deletes the file.
        /// </summary>
        bool actionPerformed = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so bindings to isCustomIcon
        /// refresh after ReadFileAction sets it.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool _isCustomIcon;
        public bool isCustomIcon
        {
            set { _isCustomIcon = value; NotifyPropertyChanged("isCustomIcon"); }
            get { return _isCustomIcon; }
        }

        string _bgColor1;
        string _bgColor2;
        string _fgColor1;
        string _fgColor2;


        public MainWindow()
        {

            // Set before InitializeComponent so resource strings used while building the window
            // and in later message boxes follow the current UI culture.
            Properties.Resources.Culture = System.Globalization.CultureInfo.CurrentUICulture;

            InitializeComponent();

            // LoadColors fills the colour fields that LoadNewTheme reads next, so these two calls
            // must keep this order.
            LoadColors();

            LoadNewTheme();

            try
            {
                // Any exception from this helper is ignored so that the window still opens.
                InkInputHelper.DisableWPFTabletSupport(); //Disable Windows 8 on screen keyboard for WPF
            }
            catch
            {
            }

            // Set last, after the colour properties are filled; those properties raise no change
            // notification, so later changes would not reach bindings.
            this.DataContext = this;

        }

        public void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty delay is saved as "0" so the Delay key always holds a number.
                if (TextBoxAppLaunchDelay.Text == null || TextBoxAppLaunchDelay.Text == "")
                {
                    TextBoxAppLaunchDelay.Text = "0";
                }

                WriteConnection();

            }
            catch (Exception)
            {
                // A write failure is only reported: actionPerformed is still set to true and the
                // window closes, so Window_Closed does not delete the file.
                MessageBox.Show(Properties.Resources.Error_Writing_to_file);
            }
            this.actionPerformed = true;
            this.Close();
        }

        /// <summary>
        /// Builds one section whose name is the app name. It writes each toggle as its nullable
        /// IsChecked text ("True", "False", or empty when unset) and the exit action as the
        /// selected index, which is -1 when nothing is selected. The result goes to the same temp
        /// file that ReadFileAction loads.
        /// </summary>
        public void WriteConnection()
        {
            KRegParser kregparse = new KRegParser();

            KIniSection configSection = new KIniSection();
            configSection.SetSectionName(TextBoxAppName.Text);
            configSection.AddKeyValue("Path", TextBoxAppPath.Text.Trim());
            configSection.AddKeyValue("Args", TextBoxAppArguments.Text.Trim());
            configSection.AddKeyValue("Delay", TextBoxAppLaunchDelay.Text.Trim());
            configSection.AddKeyValue("AdminOnly", ToggleAdminOnly.IsChecked.ToString());
            configSection.AddKeyValue("AutoLaunch", ToggleAutoLaunch.IsChecked.ToString());
            configSection.AddKeyValue("WaitForNetwork", ToggleWaitForNetwork.IsChecked.ToString());
            configSection.AddKeyValue("WaitForInternet", ToggleWaitForInternet.IsChecked.ToString());
            configSection.AddKeyValue("Persistent", TogglePersistent.IsChecked.ToString());
            configSection.AddKeyValue("windowMaximized", ToggleMaximized.IsChecked.ToString());
            configSection.AddKeyValue("exitAction", ComboBoxExitAction.SelectedIndex.ToString());

            // The field is stored as "True" or "False", which Convert.ToBoolean in ReadFileAction
            // parses back.
            configSection.AddKeyValue("customIcon", _isCustomIcon.ToString());
            configSection.AddKeyValue("iconPath", iconPathTextBox.Text.Trim());

            kregparse.writeToFileCustom((Path.GetTempPath() + @"\\appTemp.ini"), false, configSection);
        }

        public void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.actionPerformed = false;
            this.Close();
        }

        private void BrowserBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each browse button carries its target TextBox in Tag; the filter is picked by
            // comparing that target with the two known boxes, and any other target gets an
            // unfiltered dialog.
            Button btn = sender as Button;

            TextBox tb = btn.Tag as TextBox;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            if (tb != null)
            {
                if (tb.Equals(TextBoxAppPath))
                {
                    dlg.Filter = "Executable files (*.exe) | *.exe|Command files (*.com)|*.com|Batch files (*.bat)|*.bat|Command Script (*.cmd)|*.cmd|Control Panel Extension (*.cpl)|*.cpl";
                }
                else if (tb.Equals(iconPathTextBox))
                {
                    dlg.Filter = "Supported formats (*.bmp, *.jpg, *.png, *.ico, *.exe)|*.bmp; *.jpg; *.png; *.ico; *.exe";
                }

                bool? result = dlg.ShowDialog();

                // ShowDialog returns a nullable bool; only an explicit true (OK) copies the chosen
                // path into the box.
                if (result.HasValue && result.Value == true)
                {
                    tb.Text = dlg.FileName;
                }
            }
        }

        /// <summary>
        /// Loads only the first section of the file. Each boolean or integer key is converted in
        /// its own try block, so one bad value leaves only its own control unchanged.
        /// Convert.ToBoolean("") throws and is caught there, while a null value converts to false.
        /// Only customIcon falls back to false on failure; a missing file leaves the form as it is.
        /// </summary>
        public void ReadFileAction()
        {
            try
            {
                if (File.Exists(Path.GetTempPath() + @"\\appTemp.ini"))
                {
                    KRegParser kregparse = new KRegParser();
                    kregparse.loadFile(Path.GetTempPath() + @"\\appTemp.ini");

                    List<KIniSection> lSections = kregparse.GetAllSections();
                    
                    KIniSection section = null;

                    if (lSections != null && lSections.Count > 0)
                    {
                        section = lSections.ElementAt(0);

                        if (section != null)
                        {
                            TextBoxAppName.Text = section.GetSectionName();

                            TextBoxAppPath.Text = section.GetValue("Path");

                            TextBoxAppArguments.Text = section.GetValue("Args");

                            TextBoxAppLaunchDelay.Text = section.GetValue("Delay");

                            iconPathTextBox.Text = section.GetValue("iconPath");

                            try
                            {
                                isCustomIcon = Convert.ToBoolean(section.GetValue("customIcon"));
                            }
                            catch
                            {
                                isCustomIcon = false;
                            }

                            try
                            {
                                ToggleAdminOnly.IsChecked = Convert.ToBoolean(section.GetValue("AdminOnly"));
                            }
                            catch
                            {
                            }

                            try
                            {
                                ToggleAutoLaunch.IsChecked = Convert.ToBoolean(section.GetValue("AutoLaunch"));
                            }
                            catch
                            {
                            }

                            try
                            {
                                ToggleWaitForNetwork.IsChecked = Convert.ToBoolean(section.GetValue("WaitForNetwork"));
                            }
                            catch
                            {
                            }

                            try
                            {
                                ToggleWaitForInternet.IsChecked = Convert.ToBoolean(section.GetValue("WaitForInternet"));
                            }
                            catch
                            {
                            }

                            try
                            {
                                TogglePersistent.IsChecked = Convert.ToBoolean(section.GetValue("Persistent"));
                            }
                            catch
                            {
                            }

                            try
                            {
                                ToggleMaximized.IsChecked = Convert.ToBoolean(section.GetValue("windowMaximized"));
                            }
                            catch
                            {
                            }
                            try
                            {
                                // Convert.ToInt32 turns a null value into 0, selecting the first
                                // entry; non-numeric text throws and keeps the index set in
                                // Window_Loaded.
                                ComboBoxExitAction.SelectedIndex = Convert.ToInt32(section.GetValue("exitAction"));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.Error_Reading_from_file);
            }
        }

        /// <summary>
        /// Marks the input as handled, which blocks it, when IsTextAllowed finds a non-digit; for
        /// example "5" passes and "a" or "-" is dropped.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than 0-9, so the result is true when
            // the text holds at least one non-digit.
            Regex regex = new Regex("[^0-9]+");
            return regex.IsMatch(text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set before ReadFileAction so that a missing or unparsable exitAction leaves
                // index 0 selected.
                ComboBoxExitAction.SelectedIndex = 0;

                TextBoxAppName.Focus();

                AutomationElement aeDesktop = AutomationElement.FromHandle(new WindowInteropHelper(this).Handle);
                // Creates a COM object from a fixed CLSID and turns on focus tracking for the
                // touch keyboard; any failure in this block is ignored and loading continues.
                Type inputPanelConfiguration = Type.GetTypeFromCLSID(new Guid("2853ADD3-F096-4C63-A78F-7FA3EA837FB7"));
                InputPanelConfiguration ipc = (InputPanelConfiguration)Activator.CreateInstance(inputPanelConfiguration);
                ipc.EnableFocusTracking();
            }
            catch (Exception)
            {
            }

            // Runs after the defaults above so that values from the file override them.
            ReadFileAction();

            // Done after ReadFileAction, so Save starts disabled even when the loaded name and
            // path are filled; the next change raised in a handled control calls EnableSaveButton
            // and re-checks them.
            SaveButton.Background = Brushes.Gray;
            SaveButton.IsEnabled = false;

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The temp file is kept only after Save; after Cancel or any other close it is deleted
            // if it exists.
            if ((this.actionPerformed == false) && File.Exists(Path.GetTempPath() + @"\\appTemp.ini"))
            {
                File.Delete(Path.GetTempPath() + @"\\appTemp.ini");
            }
        }


        private void TextBoxAppName_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableSaveButton();
        }

        private void Toggle_Checked(object sender, RoutedEventArgs e)
        {
            EnableSaveButton();
        }

        private void CBExitAction_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exit action past the first (index > 0) disables the Persistent toggle; index 0
            // or -1 enables it again.
            if (ComboBoxExitAction.SelectedIndex > 0)
            {
                TogglePersistent.IsEnabled = false;
            }
            else
            {
                TogglePersistent.IsEnabled = true;
            }


            EnableSaveButton();
        }

        private void ToggleAdminOnly_Checked_1(object sender, RoutedEventArgs e)
        {
            // Checking AdminOnly disables the Persistent, AutoLaunch and exit-action controls, and
            // unchecking enables all three. An indeterminate (null) state compares unequal to
            // false and also disables them. Because Persistent is enabled here without looking at
            // the exit action, the last handler to run decides its state.
            TogglePersistent.IsEnabled = ToggleAutoLaunch.IsEnabled = ComboBoxExitAction.IsEnabled = (ToggleAdminOnly.IsChecked == false);
        }

        public String bgColor1
        {
            set { _bgColor1 = value; }
            get { return _bgColor1; }
        }

        public String bgColor2
        {
            set { _bgColor2 = value; }
            get { return _bgColor2; }
        }

        public String fgColor1
        {
            set { _fgColor1 = value; }
            get { return _fgColor1; }
        }

        public String fgColor2
        {
            set { _fgColor2 = value; }
            get { return _fgColor2; }
        }

        /// <summary>
        /// Each value is read in its own try block, so a registry value that is not a string (the
        /// cast throws) keeps that field null, and LoadNewTheme then skips it.
        /// </summary>
        private void LoadColors()
        {
            Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + Properties.Resources.Company_name + @"\IXVEVO Easy Shell\UI");

            // If the UI key or a value is absent, the default colour applies.
            try
            {
                // When the key or value is missing, the ?? fallback supplies the default in
                // #AARRGGBB form, e.g. "#FF183C77" is alpha 255, red 24, green 60, blue 119.
                _bgColor1 = (String)(rkey?.GetValue("backgroundColor1") ?? "#FF183C77");
            }
            catch
            {
            }

            try
            {
                _bgColor2 = (String)(rkey?.GetValue("backgroundColor2") ?? "#FF0096D6");
            }
            catch
            {
            }

            try
            {
                // Goes through the public setter, which stores into _fgColor1 just like the direct
                // field writes beside it.
                fgColor1 = (String)(rkey?.GetValue("foregroundColor1") ?? "#FFFFFFFF");
            }
            catch
            {
            }

            try
            {
                _fgColor2 = (String)(rkey?.GetValue("foregroundColor2") ?? "#FF00FF00");
            }
            catch
            {
            }
            rkey?.Close();
        }

        /// <summary>
        /// First converts each colour string to a Color resource, then builds a SolidColorBrush
        /// from each Color resource. A string that fails to convert leaves any earlier Color
        /// resource in place. If no such resource exists, the cast to Color in the brush step
        /// throws and is ignored, so that brush is not set either.
        /// </summary>
        private void LoadNewTheme()
        {
            try
            {
                Application.Current.Resources["bgColor1"] = (Color)ColorConverter.ConvertFromString(bgColor1);
            }
            catch
            {
            }

            try
            {
                Application.Current.Resources["bgColor2"] = (Color)ColorConverter.ConvertFromString(bgColor2);
            }
            catch
            {
            }

            try
            {
                Application.Current.Resources["fgColor1"] = (Color)ColorConverter.ConvertFromString(fgColor1);
            }
            catch
            {
            }

            try
            {
                Application.Current.Resources["fgColor2"] = (Color)ColorConverter.ConvertFromString(fgColor2);
            }
            catch
            {
            }

            /******************** Application.Current.Resources **************************/

            try
            {
                // Brushes are built from the stored Color resources, not from the strings, so they
                // always match the colours kept under the same base names.
                Application.Current.Resources["bgColor1Brush"] = new SolidColorBrush((Color)(Application.Current.Resources["bgColor1"]));
            }
            catch
            {
            }

            try
            {
                Application.Current.Resources["bgColor2Brush"] = new SolidColorBrush((Color)(Application.Current.Resources["bgColor2"]));
            }
            catch
            {
            }
            try
            {
                Application.Current.Resources["fgColor1Brush"] = new SolidColorBrush((Color)(Application.Current.Resources["fgColor1"]));
            }
            catch
            {
            }
            try
            {
                Application.Current.Resources["fgColor2Brush"] = new SolidColorBrush((Color)(Application.Current.Resources["fgColor2"]));
            }
            catch
            {
            }

        }

        private void TextBox_PreviewConnectionNameInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks the typed text when IsNameAllowed returns true, so each typed character among
            // < > . ? : | / \ * and the double quote is rejected.
            e.Handled = IsNameAllowed(e.Text);
        }

        private static bool IsNameAllowed(string text)
        {
            // The character class is negated, so the pattern matches any character outside the
            // listed set; the method returns true only when no such character appears, which is
            // the case for text made up wholly of the listed characters.
            Regex regex = new Regex(@"[^<>.?:|/\\*""]");
            return !regex.IsMatch(text);
        }

        private void IconComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableSaveButton();
        }

        /// <summary>
        /// Enables save button if there are both connection name and connection path provided
        /// </summary>
        private void EnableSaveButton()
        {
            // Whitespace-only text counts as empty for both the path and the name.
            if (!string.IsNullOrWhiteSpace(TextBoxAppPath.Text) && !string.IsNullOrWhiteSpace(TextBoxAppName.Text))
            {
                SaveButton.IsEnabled = true;
                // ClearValue removes the local gray background so the style's own background shows
                // again, rather than setting a fixed colour.
                SaveButton.ClearValue(BackgroundProperty);
            }
            else
            {
                SaveButton.IsEnabled = false;
                SaveButton.Background = Brushes.Gray;
            }
        }
    }
}
