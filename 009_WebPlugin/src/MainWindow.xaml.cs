/*
 * Edits one web site entry, made of a name, an address and six on/off options, kept as a single
 * INI section in a file in the temp directory. On load the window reads that file back into its
 * controls through KRegParser and keeps Save disabled until both name and address hold text. Save
 * writes the controls out as one section named after the site, and closing without saving deletes
 * the file. Before that, theme colours are read from the local machine registry and placed in
 * application resources as colours and brushes for the XAML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Globalization;

namespace WebPlugin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by WriteConnection, ReadFileAction and Window_Closed; the same path is read on
        /// load and overwritten on save.
        /// </summary>
        String tempPath = Path.GetTempPath() + @"\\webTemp.ini";
        public string siteName { get; set; }
        public string siteAddress { get; set; }

        /// <summary>
        /// Set only by Save; Window_Closed keeps the temp file when this is true.
        /// </summary>
        private bool actionPerformed = false;

        private string _bgColor1;
        private string _bgColor2;
        private string _fgColor1;
        private string _fgColor2;

        /// <summary>
        /// LoadColors must run before LoadNewTheme, which converts the strings it fills in.
        /// Disabling tablet support comes last, and any failure there is ignored.
        /// </summary>
        public MainWindow()
        {
            WebPlugin.Properties.Resources.Culture = CultureInfo.CurrentUICulture;

            InitializeComponent();
            LoadColors();
            LoadNewTheme();

            try { InkInputHelper.DisableWPFTabletSupport(); }
            catch { }
        }

        /// <summary>
        /// actionPerformed is set even when writing fails and the error is shown, so the close that
        /// follows does not delete the file.
        /// </summary>
        public void SaveButton_Click(Object sender, RoutedEventArgs e)
        {
            try { WriteConnection(); }
            catch (Exception ex) { MessageBox.Show(WebPlugin.Properties.Resources.Error_Saving); }

            actionPerformed = true;
            this.Close();
        }

        /// <summary>
        /// IsChecked is a bool?, so each toggle is stored as "True" or "False", or as an empty
        /// string when it is null. The file is overwritten, not appended to.
        /// </summary>
        public void WriteConnection()
        {
            KRegParser parserReg = new KRegParser();
            KIniSection siteIni = new KIniSection();
            siteIni.SetSectionName(TextBoxSiteName.Text);
            siteIni.AddKeyValue("Address", TextBoxSiteAddress.Text);
            siteIni.AddKeyValue("UseIE", (ToggleUseIE.IsChecked).ToString());
            siteIni.AddKeyValue("FullscreenIE", (ToggleFullscreenIE.IsChecked).ToString());
            siteIni.AddKeyValue("EmbedIE", (ToggleEmbedIE.IsChecked).ToString());
            siteIni.AddKeyValue("CloseEmbedIE", (ToggleCloseEmbedIE.IsChecked).ToString());
            siteIni.AddKeyValue("WaitForNetwork", (ToggleWaitForNetwork.IsChecked).ToString());
            siteIni.AddKeyValue("WaitForInternet", (ToggleWaitForInternet.IsChecked).ToString());
            parserReg.writeToFileCustom(tempPath, false, siteIni);
        }

        public void CancelButton_Click(Object sender, RoutedEventArgs e)
        {
            actionPerformed = false;
            this.Close();
        }

        public void ReadFileAction()
        {
            try
            {
                if (File.Exists(tempPath))
                {
                    KRegParser newParser = new KRegParser();

                    newParser.loadFile(tempPath);
                    List<KIniSection> sections;
                    KIniSection sec = null;

                    sections = newParser.GetAllSections();

                    if (sections != null && sections.Count > 0)
                    {
                        // Only the first section is used, and its name becomes the site name.
                        sec = sections.ElementAt(0); //must have
                        TextBoxSiteName.Text = sec.GetSectionName();
                        try { TextBoxSiteAddress.Text = sec.GetValue("Address"); } catch { TextBoxSiteAddress.Text = ""; }
                        // A missing key gives null, which Convert.ToBoolean turns into false. Text
                        // that is not a boolean, such as "", throws and the catch sets false, so a
                        // toggle saved as null reads back unchecked.
                        try { ToggleUseIE.IsChecked = Convert.ToBoolean(sec.GetValue("UseIE")); } catch { ToggleUseIE.IsChecked = false; }
                        try { ToggleFullscreenIE.IsChecked = Convert.ToBoolean(sec.GetValue("FullscreenIE")); } catch { ToggleFullscreenIE.IsChecked = false; }
                        try { ToggleEmbedIE.IsChecked = Convert.ToBoolean(sec.GetValue("EmbedIE")); } catch { ToggleEmbedIE.IsChecked = false; }
                        try { ToggleCloseEmbedIE.IsChecked = Convert.ToBoolean(sec.GetValue("CloseEmbedIE")); } catch { ToggleCloseEmbedIE.IsChecked = false; }
                        try { ToggleWaitForNetwork.IsChecked = Convert.ToBoolean(sec.GetValue("WaitForNetwork")); } catch { ToggleWaitForNetwork.IsChecked = false; }
                        try { ToggleWaitForInternet.IsChecked = Convert.ToBoolean(sec.GetValue("WaitForInternet")); } catch { ToggleWaitForInternet.IsChecked = false; }
                    }
                }          
            }
            catch (Exception ex) { MessageBox.Show(WebPlugin.Properties.Resources.Error_Reading); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates a COM object from its CLSID and turns on focus tracking; any failure is
                // ignored and loading goes on.
                AutomationElement window = AutomationElement.FromHandle(new WindowInteropHelper(this).Handle);
                inputpanelconfiguration.InputPanelConfiguration configInput = (inputpanelconfiguration.InputPanelConfiguration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2853ADD3-F096-4C63-A78F-7FA3EA837FB7")));
                configInput.EnableFocusTracking();
            }
            catch (Exception ex) { }
            // Runs before Save is disabled. Filling the text boxes here raises TextChanged, which
            // can enable Save, so the next lines disable it again; Save is then enabled only by a
            // later edit or toggle.
            ReadFileAction();
            //SaveButton disabled on home
            SaveButton.Background = Brushes.Gray;
            SaveButton.IsEnabled = false;
        }

        private void TextBoxSite_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save is enabled only while both name and address contain non-whitespace text;
            // Toggle_Checked applies the same rule.
            if (!String.IsNullOrWhiteSpace(TextBoxSiteName.Text) && !String.IsNullOrWhiteSpace(TextBoxSiteAddress.Text))
            {
                //Activate Save button
                SaveButton.IsEnabled = true;
                // Clearing the local value lets the button fall back to its styled background
                // instead of gray.
                SaveButton.ClearValue(Button.BackgroundProperty);
            }
            else
            {
                //Disable Save button
                SaveButton.IsEnabled = false;
                SaveButton.Background = Brushes.Gray;
            }
        }

        private void Toggle_Checked(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(TextBoxSiteName.Text) && !String.IsNullOrWhiteSpace(TextBoxSiteAddress.Text))
            {
                //Activate Save button
                SaveButton.IsEnabled = true;
                SaveButton.ClearValue(Button.BackgroundProperty);
            }
            else
            {
                //Disable Save button
                SaveButton.IsEnabled = false;
                SaveButton.Background = Brushes.Gray;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Any close without Save, including Cancel, removes the temp file.
            if (actionPerformed == false && File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }

        public string bgColor1
        {
            get { return this._bgColor1; }
            set { this._bgColor1 = value; }
        }
        public string bgColor2
        {
            get { return this._bgColor2; }
            set { this._bgColor2 = value; }
        }
        public string fgColor1
        {
            get { return this._fgColor1; }
            set { this._fgColor1 = value; }
        }
        public string fgColor2
        {
            get { return this._fgColor2; }
            set { this._fgColor2 = value; }
        }

        /// <Summary>
        /// Grab the color codes from the Theme folder specified in the registry
        /// </Summary>
        private void LoadColors()
        {
            //Read colors from registry and use as references
            RegistryKey colorKey = Registry.LocalMachine.OpenSubKey(@"Software\" + WebPlugin.Properties.Resources.company_name + @"\IXVEVO Easy Shell\UI");
            // A missing key or value gives the default colour.
            try { _bgColor1 = (string)(colorKey?.GetValue("backgroundColor1") ?? "#FF183C77"); } catch { }
            // Here and on the neighbouring lines, a registry value of a non-string kind fails the
            // string cast and the catch leaves the field null. LoadNewTheme's conversion for that
            // colour then fails and is skipped.
            try { _bgColor2 = (string)(colorKey?.GetValue("backgroundColor2") ?? "#FF0096D6"); } catch { }
            // This one goes through the fgColor1 property, which sets the same field the other
            // lines set directly.
            try { fgColor1 = (string)(colorKey?.GetValue("foregroundColor1") ?? "#FFFFFFFF"); } catch { }
            try { _fgColor2 = (string)(colorKey?.GetValue("foregroundColor2") ?? "#FF00FF00"); } catch { }
            colorKey?.Close();
        }

        private void LoadNewTheme()
        {
            // Each string such as "#FF183C77" is parsed as ARGB into a Color resource; a string
            // that fails to convert leaves that resource unchanged.
            try { App.Current.Resources["bgColor1"] = (Color)ColorConverter.ConvertFromString(bgColor1); } catch { }
            try { App.Current.Resources["bgColor2"] = (Color)ColorConverter.ConvertFromString(bgColor2); } catch { }
            try { App.Current.Resources["fgColor1"] = (Color)ColorConverter.ConvertFromString(fgColor1); } catch { }
            try { App.Current.Resources["fgColor2"] = (Color)ColorConverter.ConvertFromString(fgColor2); } catch { }

            //create solid color brushes for easy creep in XAML file
            try { App.Current.Resources["bgColor1Brush"] = new SolidColorBrush((Color)(App.Current.Resources["bgColor1"])); } catch { }
            // The brushes read back the Color resources set above, so they must come after them; a
            // colour resource that was never set makes the cast fail, and that brush is skipped.
            try { App.Current.Resources["bgColor2Brush"] = new SolidColorBrush((Color)(App.Current.Resources["bgColor2"])); } catch { }
            try { App.Current.Resources["fgColor1Brush"] = new SolidColorBrush((Color)(App.Current.Resources["fgColor1"])); } catch { }
            try { App.Current.Resources["fgColor2Brush"] = new SolidColorBrush((Color)(App.Current.Resources["fgColor2"])); } catch { }
        }

        private void TextBox_PreviewNameInput(object sender, TextCompositionEventArgs e)
        {
            //Looking for any characters that contain <, >, /, :, *, .
            e.Handled = IsNameAllowed(e.Text);
        }
        /// <summary>
        /// The pattern matches any character outside the set &lt; &gt; . ? : | / \ * and the double
        /// quote, so this returns true only when no character of the text falls outside that set.
        /// Typing "*" returns true, and the handler marks the input handled so it is not entered;
        /// typing "a" returns false and goes through.
        /// </summary>
        private static bool IsNameAllowed(string text)
        {
            Regex regex = new Regex("[^<>.?:|/\\\\*\"]");
            return !regex.IsMatch(text);
        }
    }
}
