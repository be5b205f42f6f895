/*
 * Builds the settings page of the shell configuration UI and turns its edits into routed events
 * and settings changes. populateCPLList detects the Windows release from Environment.OSVersion
 * through getOSInfo and builds a list of control-panel entries from the boolean flags on the
 * page's DataContext, which must be a settings object; publish_dem_settings stores that list back
 * on it. The remaining handlers run file dialogs, profile assignment, import/export, kiosk sync
 * and theme choice through the shared GroupContainer. They then raise one of three bubbling routed
 * events so that an ancestor element can enable Apply, enable theming or refresh the current
 * profile.
 */
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CShellApp;
using System.Windows.Markup;
using System.Xml.Schema;

namespace Thinshell_Three
{
    public partial class settingsPage : Page, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Supplied by the constructor and used for profile assignment, import, export and kiosk
        /// syncing; never reassigned afterwards.
        /// </summary>
        private GroupContainer settingsGroupContainer;
        /// <summary>
        /// Replaced by a new list on every populateCPLList call rather than cleared, so a list
        /// already handed to settings.cpls is not altered by a later rebuild.
        /// </summary>
        private List<cpl> listOfCpls;

        /// <summary>
        /// InitializeComponent runs first so the named XAML elements exist before any handler can
        /// touch them; the list starts empty until the first publish.
        /// </summary>
        public settingsPage(GroupContainer gc)
        {
            InitializeComponent();
            this.listOfCpls = new List<cpl>();
            settingsGroupContainer = gc;
        }

        // This sets the settings as the cpl settings need. Whenever a cpl is checked or unchecked, this will be called.
        private void publish_dem_settings()
        {
            // The rebuild must finish before the assignment, since the assignment publishes
            // whatever listOfCpls refers to at that moment; a DataContext that is not a settings
            // instance makes the assignment throw.
            populateCPLList();
            (DataContext as settings).cpls = listOfCpls;
        }
        /// <summary>
        /// Routed-event handler that republishes the whole list whenever a control-panel checkbox
        /// changes, rather than adding or removing a single entry.
        /// </summary>
        private void check_dem_settings(object sender, RoutedEventArgs e)
        {
            publish_dem_settings();
        }

        // This function will add all of the CPLs (Control Panels) that have to be their own. 
        private void populateCPLList()
        {
            // Resetting first means every early return or swallowed exception below still leaves a
            // list with no stale entries from an earlier call.
            listOfCpls = new List<cpl>();

            // An empty string means the platform or version was not recognised, and the list then
            // stays empty.
            string osVersion = getOSInfo();
            if (osVersion == "")
            {
                return;
            }

            // Only "XP", "Vista", "7" and "8" add entries; "2000", the pre-NT names and "NT
            // 3.51"/"NT 4.0" fall through with an empty list.
            switch (osVersion)
            {
                case "2000":
                    break;
                case "XP":
                    // Each per-OS builder is wrapped so that an exception, such as a DataContext
                    // that is not a settings object, is swallowed; the entries added before the
                    // failure stay in the list.
                    try
                    {
                        populateCPLListForWinXP();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "Vista":
                    try
                    {
                        populateCPLListForWinVista();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "7":
                    try
                    {
                        populateCPLListForWin7();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "8":
                    try
                    {
                        populateCPLListForWin8();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps Platform plus Major/Minor onto a short label and returns "" for anything unmatched,
        /// for example a platform other than Win32Windows or Win32NT.
        /// </summary>
        private String getOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;
            //Variable to hold our return value
            String operatingSystem = "";

            // Pre-NT platforms are told apart by Minor alone: 4.0 gives "95", 4.10 gives "98" and
            // 4.90 gives "Me".
            if (os.Platform == PlatformID.Win32Windows)
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Revision.ToString() == "2222A")
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // Major 5 with Minor 0 is "2000", and any other 5.x gives "XP"; Major 6 with Minor
                // 0 is "Vista", and any other 6.x gives "7" until the check below overrides it.
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else
                            operatingSystem = "7";
                        break;
                    default:
                        break;
                }
                // Runs after the switch and overrides it: 6.2 and 6.3 become "8", and so does any
                // Major above 6. Version 10.0, for example, hits the switch default, leaving "",
                // and then matches Major > 6 and gets "8".
                if (vs.Major > 6 || (vs.Major == 6 && vs.Minor >= 2))
                    operatingSystem = "8";
            }
            // Callers compare against these exact literals, so renaming a label here silently
            // changes which list populateCPLList builds.
            return operatingSystem;
        }

        /// <summary>
        /// Checks ten flags in a fixed order and adds one entry per true flag, so the list order
        /// follows this method and not the order of the clicks. With keyboard and sound set, for
        /// example, the list is [Keyboard, Sound]. Each flag is compared to true, so it only adds
        /// when set.
        /// </summary>
        private void populateCPLListForWin7()
        {
            if ((DataContext as settings).keyboard == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strKeyboard, "Keyboard", "Keyboard", @"Images/Keyboard.xaml"));
            }
            if ((DataContext as settings).display == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\desk.cpl", Properties.Resources.strDisplay, "Display", "desktop", @"Images/Display.xaml"));
            }
            if ((DataContext as settings).mouse == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strMouse, "Mouse", "Mouse", @"Images/Mouse.xaml"));
            }
            if ((DataContext as settings).sound == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\mmsys.cpl", Properties.Resources.strSound, "Sound", "mmsys.cpl", @"Images/Sound.xaml"));
            }
            if ((DataContext as settings).regionAndLanguage == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\intl.cpl", Properties.Resources.strRegLan, "Region", "international", @"Images/RegionLanguage.xaml"));
            }
            if ((DataContext as settings).networkConnections == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\ncpa.cpl", Properties.Resources.strNetworkConn, "Network", "netconnections", @"Images/Network.xaml"));
            }
            if ((DataContext as settings).dateAndTime == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\timedate.cpl", Properties.Resources.strDateTime, "Date Time", "date/time", @"Images/DateTime.xaml"));
            }
            if ((DataContext as settings).easeOfAccessCenter == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strEaseOfAccessCenter, "Ease of Access", "access.cpl", @"Images/Accessibility.xaml"));
            }
            if ((DataContext as settings).internetProperties == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strInternetProperties, "Internet Properties", "inetcpl.cpl", @"Images/IESettings.xaml"));
            }
            // Unlike the other entries, this one starts an executable in the application's base
            // directory and passes an empty fourth argument.
            if ((DataContext as settings).wifiConfig == true)
            {
                listOfCpls.Add(new cpl(AppDomain.CurrentDomain.BaseDirectory + "\\HPWirelessConfiguration.exe", Properties.Resources.Toggle_WifiConfiguration, "Wireless Configuration", "", @"Images/WiFi.xaml"));
            }
        }

        /// <summary>
        /// Adds the same ten entries in the same order as the Windows 7 builder; the only
        /// difference is "Desktop" in place of "desktop" as the Display entry's fourth argument.
        /// </summary>
        private void populateCPLListForWin8()
        {
            if ((DataContext as settings).keyboard == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strKeyboard, "Keyboard", "Keyboard", @"Images/Keyboard.xaml"));
            }
            if ((DataContext as settings).display == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\desk.cpl", Properties.Resources.strDisplay, "Display", "Desktop", @"Images/Display.xaml"));
            }
            if ((DataContext as settings).mouse == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strMouse, "Mouse", "Mouse", @"Images/Mouse.xaml"));
            }
            if ((DataContext as settings).sound == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\mmsys.cpl", Properties.Resources.strSound, "Sound", "mmsys.cpl", @"Images/Sound.xaml"));
            }
            if ((DataContext as settings).regionAndLanguage == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\intl.cpl", Properties.Resources.strRegLan, "Region", "international", @"Images/RegionLanguage.xaml"));
            }
            if ((DataContext as settings).networkConnections == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\ncpa.cpl", Properties.Resources.strNetworkConn, "Network", "netconnections", @"Images/Network.xaml"));
            }
            if ((DataContext as settings).dateAndTime == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\timedate.cpl", Properties.Resources.strDateTime, "Date Time", "date/time", @"Images/DateTime.xaml"));
            }
            if ((DataContext as settings).easeOfAccessCenter == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strEaseOfAccessCenter, "Ease of Access", "access.cpl", @"Images/Accessibility.xaml"));
            }
            if ((DataContext as settings).internetProperties == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strInternetProperties, "Internet Properties", "inetcpl.cpl", @"Images/IESettings.xaml"));
            }
            if ((DataContext as settings).wifiConfig == true)
            {
                listOfCpls.Add(new cpl(AppDomain.CurrentDomain.BaseDirectory + "\\HPWirelessConfiguration.exe", Properties.Resources.Toggle_WifiConfiguration, "Wireless Configuration", "", @"Images/WiFi.xaml"));
            }
        }

        /// <summary>
        /// Covers only the first seven flags; ease of access, internet properties and wireless
        /// configuration are never added on Vista, even when they are set.
        /// </summary>
        private void populateCPLListForWinVista()
        {
            if ((DataContext as settings).keyboard == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strKeyboard, "Keyboard", "Keyboard", @"Images/Keyboard.xaml"));
            }
            if ((DataContext as settings).display == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\desk.cpl", Properties.Resources.strDisplay, "Display", "Desktop", @"Images/Display.xaml"));
            }
            if ((DataContext as settings).mouse == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strMouse, "Mouse", "Mouse", @"Images/Mouse.xaml"));
            }
            if ((DataContext as settings).sound == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\mmsys.cpl", Properties.Resources.strSound, "Sound", "mmsys.cpl", @"Images/Sound.xaml"));
            }
            if ((DataContext as settings).regionAndLanguage == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\intl.cpl", Properties.Resources.strRegLan, "Region", "international", @"Images/RegionLanguage.xaml"));
            }
            if ((DataContext as settings).networkConnections == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\ncpa.cpl", Properties.Resources.strNetworkConn, "Network", "netconnections", @"Images/Network.xaml"));
            }
            if ((DataContext as settings).dateAndTime == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\timedate.cpl", Properties.Resources.strDateTime, "Date Time", "date/time", @"Images/DateTime.xaml"));
            }
        }
        /// <summary>
        /// Adds the same seven entries as the Vista builder, with identical arguments.
        /// </summary>
        private void populateCPLListForWinXP()
        {
            if ((DataContext as settings).keyboard == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strKeyboard, "Keyboard", "Keyboard", @"Images/Keyboard.xaml"));
            }
            if ((DataContext as settings).display == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\desk.cpl", Properties.Resources.strDisplay, "Display", "Desktop", @"Images/Display.xaml"));
            }
            if ((DataContext as settings).mouse == true)
            {
                listOfCpls.Add(new cpl("control.exe", Properties.Resources.strMouse, "Mouse", "Mouse", @"Images/Mouse.xaml"));
            }
            if ((DataContext as settings).sound == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\mmsys.cpl", Properties.Resources.strSound, "Sound", "mmsys.cpl", @"Images/Sound.xaml"));
            }
            if ((DataContext as settings).regionAndLanguage == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\intl.cpl", Properties.Resources.strRegLan, "Region", "international", @"Images/RegionLanguage.xaml"));
            }
            if ((DataContext as settings).networkConnections == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\ncpa.cpl", Properties.Resources.strNetworkConn, "Network", "netconnections", @"Images/Network.xaml"));
            }
            if ((DataContext as settings).dateAndTime == true)
            {
                listOfCpls.Add(new cpl(Environment.SystemDirectory + "\\timedate.cpl", Properties.Resources.strDateTime, "Date Time", "date/time", @"Images/DateTime.xaml"));
            }
        }

        /// <summary>
        /// Lets the user pick a background image, starting the dialog from the path already in the
        /// text box.
        /// </summary>
        private void bgFileLocationButton_Click_1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // The first filter pair lists the image extensions and the second allows any file, so
            // the extension is not enforced.
            dialog.Filter = "Image Files (*.bmp, *.jpg, *.jpeg, *.png, *.gif, *.tif)|*.bmp; *.jpg; *.jpeg; *.png; *.gif; *.tif|All Files (*.*)|*.*";

            //initialize the dialog with the current filepath, so that it will open that folder if possible
            dialog.FileName = bgFileLocation.Text;
            // This is a modal WinForms dialog; nothing below runs until it closes.
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                String fileName = dialog.FileName;
                // Writing the text box also fires bgFileLocation_TextChanged when the path differs
                // from the old one, so Apply is enabled as well as theming.
                this.bgFileLocation.Text = fileName;

                RaiseEvent(new RoutedEventArgs(settingsPage.SettingsThemeEnableEvent));
            }
        }

        /// <summary>
        /// Ticking the custom-background option only signals that theming should be enabled; it
        /// changes no settings here.
        /// </summary>
        private void CustomBackground_Checked_1(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(settingsPage.SettingsThemeEnableEvent));
        }

        /// <summary>
        /// Opens the profile assignment window next to the clicked button, switches the container
        /// to the chosen group or to Default, and keeps kioskMode equal to the default settings'
        /// value.
        /// </summary>
        private void UserAssignment_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (System.Windows.Controls.Button)sender;

            // A factor of 1 means no scaling; it stays 1 when there is no presentation source or
            // when reading one throws.
            double dpiX = 1;
            double dpiY = 1;

            try
            {
                // M11 and M22 of TransformToDevice are the horizontal and vertical DPI scale
                // factors of the main window, for example 1.5 at 144 DPI.
                PresentationSource source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                Matrix m;
                if(source != null)
                {
                    m = source.CompositionTarget.TransformToDevice;
                    dpiX = m.M11;
                    dpiY = m.M22;
                }

            }
            catch { }

            // Gives the top-right corner of the button in device pixels, which is where the window
            // is to appear.
            Point p = btn.PointToScreen(new Point(0 + btn.ActualWidth, 0));

            // Dividing converts device pixels to device-independent units. At a scale of 1.5, a
            // corner at device x = 600 becomes 400.
            if(dpiX != 1)
            {
                p.X = p.X / dpiX;
            }

            if(dpiY != 1)
            {
                p.Y = p.Y / dpiY;
            }

            //Get a copy of the default settings, this is used to update faceplate settings in
            //addition to user profile settings.
            settings defaultSettings = settingsGroupContainer.getDefaultSettings();

            // The default settings are read before the window opens, so the kiosk value compared
            // below is the one in place before any group switch.
            ProfileAssignWindow dialog = new ProfileAssignWindow(p, settingsGroupContainer);
            dialog.DataContext = this.DataContext;
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            // A false result means the user left without assigning, and the else branch falls back
            // to Default.
            bool assigned = (bool)dialog.ShowDialog();
            if (assigned)
            {
                // On assignment the existing groups are dropped and the chosen group's settings
                // are loaded by name.
                CurrentProfile.Text = dialog.currentGroup.GroupName;
                settingsGroupContainer.DeleteGroups();
                settingsGroupContainer.LoadGroupSettings(dialog.currentGroup.GroupName);
            }
            else
            {
                // Without an assignment, Default is loaded first and the groups are deleted
                // afterwards, the reverse of the order used in the branch above.
                CurrentProfile.Text = Properties.Resources.Default;
                settingsGroupContainer.LoadGroupSettings("Default");
                settingsGroupContainer.DeleteGroups();
            }

            // Reads the settings now current after the group switch, so the kiosk value can be
            // aligned with the default one.
            settings settingsHolder = settingsGroupContainer.getCurrentSettings();

            // Kiosk mode is kept global: whatever group was loaded, its kioskMode is forced to the
            // default settings' value, and this is skipped when either settings object is null.
            if (defaultSettings != null &&
                settingsHolder != null &&
                settingsHolder.kioskMode != defaultSettings.kioskMode)
            {
                settingsHolder.kioskMode = defaultSettings.kioskMode;
            }

            // Tells ancestors that the current profile changed, so they can rebind; it is raised
            // on both the assigned and the unassigned path.
            this.RaiseEvent(new RoutedEventArgs(settingsPage.SetCurrentProEvent));

            // Refreshes the toggle from the newly loaded group's UI settings, because that group
            // may allow or forbid user control-panel buttons differently.
            AllowUserSettingsToggle.IsChecked = settingsGroupContainer.getCurrentUI().userCplButton;

            RaiseEvent(new RoutedEventArgs(settingsPage.SettingsApplyEnableEvent));
        }

        /// <summary>
        /// Writes the settings of every group to a file.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Only a .reg filter is offered; the container chooses what is written, and a
            // cancelled dialog writes nothing.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Registry files (*.reg)|*.reg";
            if (dialog.ShowDialog() == true)
            {
                settingsGroupContainer.WriteAllSettingsToFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Loads the settings of every group from a file; like any change, they reach the registry on Apply.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog leaves every group and the page untouched.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Registry files (*.reg)|*.reg";
            if (dialog.ShowDialog() == true)
            {
                settingsGroupContainer.LoadFromFile(dialog.FileName);
                // Loading passes through every group; the page shows the default settings again.
                CurrentProfile.Text = Properties.Resources.Default;
                settingsGroupContainer.LoadGroupSettings("Default");
                this.RaiseEvent(new RoutedEventArgs(settingsPage.SetCurrentProEvent));
                RaiseEvent(new RoutedEventArgs(settingsPage.SettingsApplyEnableEvent));
            }
        }

        /// <summary>
        /// Bubbles from this page up the element tree, so any ancestor that adds a handler hears
        /// it; raised after a profile assignment or an import.
        /// </summary>
        public static readonly RoutedEvent SetCurrentProEvent = System.Windows.EventManager.RegisterRoutedEvent("SetCurrentPro", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(settingsPage));

        public event RoutedEventHandler SetCurrentPro
        {
            add
            {
                this.AddHandler(settingsPage.SetCurrentProEvent, value);
            }
            remove
            {
                this.RemoveHandler(settingsPage.SetCurrentProEvent, value);
            }
        }

        /// <summary>
        /// Raised by every toggle, by path edits, by profile assignment and by import, so ancestors
        /// can enable their Apply action.
        /// </summary>
        public static readonly RoutedEvent SettingsApplyEnableEvent = System.Windows.EventManager.RegisterRoutedEvent("SettingsApplyEnable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(settingsPage));

        public event RoutedEventHandler SettingsApplyEnable
        {
            add
            {
                this.AddHandler(settingsPage.SettingsApplyEnableEvent, value);
            }
            remove
            {
                this.RemoveHandler(settingsPage.SettingsApplyEnableEvent, value);
            }
        }

        /// <summary>
        /// Raised when a background file is chosen, when the custom background option is checked,
        /// or when the theme dialog returns OK.
        /// </summary>
        public static readonly RoutedEvent SettingsThemeEnableEvent = System.Windows.EventManager.RegisterRoutedEvent("SettingsThemeEnable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(settingsPage));
  

        public event RoutedEventHandler SettingsThemeEnable
        {
            add
            {
                this.AddHandler(settingsPage.SettingsThemeEnableEvent, value);
            }
            remove
            {
                this.RemoveHandler(settingsPage.SettingsThemeEnableEvent, value);
            }
        }

        /// <summary>
        /// Shared by the simple toggles and by the kiosk handler, which calls it directly after
        /// updating the default settings.
        /// </summary>
        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(settingsPage.SettingsApplyEnableEvent));
        }

        /// <summary>
        /// Fires for typed edits and for paths set by the browse button alike.
        /// </summary>
        private void bgFileLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(settingsPage.SettingsApplyEnableEvent));
        }

        /// <summary>
        /// Writes the toggle state into the default settings so that later profile switches copy it
        /// into whichever group is loaded.
        /// </summary>
        private void Kiosk_Toggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Modifying default settings to keep kiosk mode in sync with default and profile settings.
                CShellApp.settings settingsHolder = settingsGroupContainer.getDefaultSettings();

                if (settingsHolder != null)
                {
                    // IsChecked.Value throws on an indeterminate three-state toggle; that
                    // exception, like any other here, is swallowed and the default settings keep
                    // their old value.
                    settingsHolder.kioskMode = ((ToggleButton)sender).IsChecked.Value;
                }
            }
            catch { }
            

            // Runs even when the update above failed, so Apply is still enabled.
            Toggle_Click(sender, e);
        }

        /// <summary>
        /// Shows the theme dialog and copies its non-empty colours into the bound settings' UI; any
        /// exception in the whole sequence is swallowed.
        /// </summary>
        private void ThemeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ThemeDialog dialog = new ThemeDialog();
                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                // A null result, like false, counts as not confirmed and changes nothing.
                bool? dialogResult = dialog.ShowDialog();

                if (dialogResult.HasValue && dialogResult.Value)
                {
                    //Make sure we received an ok dialog message.
                    //Check the current color object for updates

                    CShellApp.settings dataContextSettings = this.DataContext as CShellApp.settings;

                    // Both checks are needed: the DataContext may not be a settings object, and
                    // the dialog may return OK without a chosen colour set.
                    if (dataContextSettings != null &&
                        dialog.currentColor != null)
                    {
                        // Each colour is copied on its own, so an empty field keeps the current
                        // value. A set with only bgColor1 filled, for example, changes just that
                        // one colour.
                        if (!String.IsNullOrEmpty(dialog.currentColor.bgColor1))
                        {
                            dataContextSettings.UI.bgColor1 = dialog.currentColor.bgColor1;
                        }

                        if (!String.IsNullOrEmpty(dialog.currentColor.bgColor2))
                        {
                            dataContextSettings.UI.bgColor2 = dialog.currentColor.bgColor2;
                        }

                        if (!String.IsNullOrEmpty(dialog.currentColor.fgColor1))
                        {
                            dataContextSettings.UI.fgColor1 = dialog.currentColor.fgColor1;
                        }

                        if (!String.IsNullOrEmpty(dialog.currentColor.fgColor2))
                        {
                            dataContextSettings.UI.fgColor2 = dialog.currentColor.fgColor2;
                        }
                    }

                    // Raised on every OK result, even when no colour was copied because the
                    // DataContext or the colour set was null.
                    RaiseEvent(new RoutedEventArgs(settingsPage.SettingsThemeEnableEvent));
                }
            }
            catch { }
        }
    }
}
