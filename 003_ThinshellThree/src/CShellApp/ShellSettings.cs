/*
 * Keeps the shell's display, layout and colour options in memory and moves them between the
 * local-machine registry, an ini-style section object and the UI. ShellSettings(rp) records a
 * registry root and calls load(), which reads every value under rootPath\UI and falls back to a
 * built-in default for any value that is missing or unreadable. The parameterless constructor sets
 * the defaults with no storage access. loadSettings and writeSettings(section, headerbase) do the
 * same for a KIniSection, and writeSettings() writes all values back under HKLM. Property setters
 * tell listeners through two separate events: PropertyChanged and NotifySettingsEvent.
 */
using System;
using System.ComponentModel;
using ZalveVo;
using Microsoft.Win32;
using System.IO;
namespace CShellApp
{
    /// <summary>
    /// Listeners get two separate signals. NotifySettingsEvent takes no arguments and is raised by
    /// most setters. PropertyChanged carries a property name, and only userCplButton raises it.
    /// Binding code that relies on PropertyChanged will not see changes to any other property.
    /// </summary>
    public class ShellSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE, without the trailing "\UI", that load() and
        /// writeSettings() both use. It must be set before load() runs. When it is null, load()
        /// opens just "\UI", because concatenating null gives an empty string, while
        /// writeSettings() switches to its fixed path.
        /// </summary>
        public string rootPath;
        private bool _autoHideBrowserAddress;
        private bool _autoHideToolBox;
        private bool _autoHideTitleBar;
        private bool _navButton;
        private bool _adminButton;
        private bool _appsButton;
        private bool _userCplButton;
        private bool _sitesButton;
        private bool _logsButton;
        private bool _powerButton;
        private bool _powerButton_off;
        private bool _powerButton_sleep;
        private bool _powerButton_reboot;
        private bool _thinNotify;
        private bool _powerButton_logout;
        private bool _optionsButton;
        private bool _addressBar;
        private bool _homeButton;
        private bool _connections;
        private bool _EnableCustomBackground;
        /// <summary>
        /// Starts as an empty string. Both constructors replace it: ShellSettings(rp) does so
        /// through load(), and the parameterless one sets the default image path directly.
        /// </summary>
        private string _backgroundLocation="";
        /// <summary>
        /// The colour fields hold the strings exactly as read. No code here parses or checks them,
        /// so any format problem only shows up in whatever later turns them into brushes.
        /// </summary>
        private string _bgColor1;
        private string _bgColor2;
        private string _bgColor3;
        private string _fgColor1;
        private string _fgColor2;
        private bool _displayTiles;
        private bool _displayCitrix;
        private bool _displayWebsites;
        private bool _displayThinbar;
        private bool _displayThinbarPermanent;
        private bool _displayBatteryButton;
        private bool _displaySoundButton;
        private bool _displayWifiButton;
        private bool _displayMobileButton;
        private bool _hideThinShell;
        private bool _displayKeyboardButton;
        /// <summary>
        /// Defaults to false in every source: the parameterless constructor, load() and
        /// loadSettings. This differs from the battery, sound, wifi and mobile buttons, which
        /// load() and loadSettings default to true.
        /// </summary>
        public bool displayKeyboardButton { get { return _displayKeyboardButton; } set { _displayKeyboardButton = value; NotifySettings(); } }
        private bool _waitForNetwork;
        /// <summary>
        /// Read from and written under the key "WaitForNetwork", with a default of false in every
        /// path. The setter raises NotifySettingsEvent.
        /// </summary>
        public bool waitForNetwork { get { return _waitForNetwork; } set { _waitForNetwork = value; NotifySettings(); } }

        /// <summary>
        /// The backing field name differs from the property displayIPAddress. Both load paths and
        /// both writers use the stored key "displayIP", so renaming the property does not change
        /// the stored data.
        /// </summary>
        private bool _displayIPAddres;
        private bool _displayTime;
        private bool _interactBattery;
        private bool _interactWifi;
        private bool _interactSound;
        private bool _interactMobile;

        /// <summary>
        /// The setters of addressBar, the three autoHide properties, NavButton, AdminButton,
        /// logsButton, powerButton, powerButton_sleep, powerButton_reboot, thinNotify,
        /// optionsButton and homeButton only store the value. Changing any of them raises no event,
        /// so listeners refresh only when some other setter fires.
        /// </summary>
        public bool addressBar { get { return _addressBar; } set { _addressBar = value; } }
        public bool autoHideBrowserAddress { get { return _autoHideBrowserAddress; } set { _autoHideBrowserAddress = value; } }
        public bool autoHideToolBox { get { return _autoHideToolBox; } set { _autoHideToolBox = value; } }
        public bool autoHideTitleBar { get { return _autoHideTitleBar; } set { _autoHideTitleBar = value; } }
        public bool NavButton { get { return _navButton; } set { _navButton = value; } }
        public bool AdminButton { get { return _adminButton; } set { _adminButton = value; } }
        public bool appsButton { get { return _appsButton; } set { _appsButton = value; NotifySettings(); } }
        /// <summary>
        /// This is the one setter that raises both events: first PropertyChanged with its own name,
        /// then NotifySettingsEvent.
        /// </summary>
        public bool userCplButton { get { return _userCplButton; } set { _userCplButton = value; NotifyPropertyChanged("userCplButton"); NotifySettings(); } }
        public bool sitesButton { get { return _sitesButton; } set { _sitesButton = value; NotifySettings(); } }
        public bool logsButton { get { return _logsButton; } set { _logsButton = value; } }
        public bool powerButton { get { return _powerButton; } set { _powerButton = value; } }
        public bool powerButton_off { get { return _powerButton_off; } set { _powerButton_off = value; NotifySettings(); } }
        /// <summary>
        /// Neither load path reads _powerButton_sleep and neither writer stores it. It keeps
        /// whatever the constructor set: true from the parameterless constructor, false from
        /// ShellSettings(rp).
        /// </summary>
        public bool powerButton_sleep { get { return _powerButton_sleep; } set { _powerButton_sleep = value; } }
        public bool powerButton_reboot { get { return _powerButton_reboot; } set { _powerButton_reboot = value; } }
        public bool powerButton_logout { get { return _powerButton_logout; } set { _powerButton_logout = value; NotifySettings(); } }
        public bool thinNotify { get { return _thinNotify; } set { _thinNotify = value; } }
        /// <summary>
        /// Like powerButton_sleep, _optionsButton is never loaded or written. It is true only when
        /// the object came from the parameterless constructor.
        /// </summary>
        public bool optionsButton { get { return _optionsButton; } set { _optionsButton = value; } }
        public bool homeButton { get { return _homeButton; } set { _homeButton = value; } }
        public bool connections { get { return _connections; } set { _connections = value; NotifySettings(); } }
        public bool EnableCustomBackground { get { return _EnableCustomBackground; } set { _EnableCustomBackground = value; NotifySettings(); } }
        public string backgroundLocation { get { return _backgroundLocation; } set { _backgroundLocation = value; NotifySettings(); } }
        public bool displayIPAddress { get { return _displayIPAddres; } set { _displayIPAddres = value; NotifySettings(); } }
        public bool displayTime { get { return _displayTime; } set { _displayTime = value; NotifySettings(); } }
        public string bgColor1 { get { return _bgColor1; } set { _bgColor1 = value; NotifySettings(); } }
        public string bgColor2 { get { return _bgColor2; } set { _bgColor2 = value; NotifySettings(); } }
        public string bgColor3 { get { return _bgColor3; } set { _bgColor3 = value; NotifySettings(); } }
        public string fgColor1 { get { return _fgColor1; } set { _fgColor1 = value; NotifySettings(); } }
        public string fgColor2 { get { return _fgColor2; } set { _fgColor2 = value; NotifySettings(); } }
        public bool displayTiles { get { return _displayTiles; } set { _displayTiles = value; NotifySettings(); } }
        public bool displayCitrix { get { return _displayCitrix; } set { _displayCitrix = value; NotifySettings(); } }
        public bool displayWebsites { get { return _displayWebsites; } set { _displayWebsites = value; NotifySettings(); } }
        public bool displayThinbar { get { return _displayThinbar; } set { _displayThinbar = value; NotifySettings(); } }
        public bool displayThinbarPermanent { get { return _displayThinbarPermanent; } set { _displayThinbarPermanent = value; NotifySettings(); } }
        public bool displayBatteryButton { get { return _displayBatteryButton; } set { _displayBatteryButton = value; NotifySettings(); } }
        public bool displaySoundButton { get { return _displaySoundButton; } set { _displaySoundButton = value; NotifySettings(); } }
        public bool displayWifiButton { get { return _displayWifiButton; } set { _displayWifiButton = value; NotifySettings(); } }
        public bool displayMobileButton { get { return _displayMobileButton; } set { _displayMobileButton = value; NotifySettings(); } }
        /// <summary>
        /// Stored under a key whose name differs from this property's name. Any rename has to keep
        /// that key string unchanged in load, loadSettings and both writers.
        /// </summary>
        public bool hideThinShell { get { return _hideThinShell; } set { _hideThinShell = value; NotifySettings(); } }
        public bool interactBattery { get { return _interactBattery; } set { _interactBattery = value; NotifySettings(); } }
        public bool interactWifi { get { return _interactWifi; } set { _interactWifi = value; NotifySettings(); } }
        public bool interactSound { get { return _interactSound; } set { _interactSound = value; NotifySettings(); } }
        public bool interactMobile { get { return _interactMobile; }set { _interactMobile = value; NotifySettings(); } }



        /// <summary>
        /// Sets no defaults of its own. Every field it leaves to load() gets a value from the
        /// registry or from that method's catch blocks. _powerButton_sleep and _optionsButton are
        /// not loaded, so they stay false.
        /// </summary>
        public ShellSettings(string rp)
        {
            // Must come before load(), which builds its registry path from rootPath.
            rootPath = rp;
            load();
        }
        /// <summary>
        /// Fields not assigned here keep the C# default of false: the battery, sound, wifi, mobile
        /// and keyboard buttons, interactMobile and waitForNetwork. rootPath stays null, so
        /// writeSettings() uses its fixed path. backgroundLocation is the default image that load
        /// falls back to, since writeSettings() cannot store a null one.
        /// </summary>
        public ShellSettings()
        {
            _autoHideBrowserAddress = false;
            _autoHideToolBox = false;
            _autoHideTitleBar = false;
            _navButton = true;
            _adminButton = true;
            _appsButton = true;
            _userCplButton = true;
            _sitesButton = true;
            _logsButton = true;
            _powerButton = true;
            _powerButton_logout = true;
            _powerButton_off = true;
            _powerButton_reboot = true;
            _powerButton_sleep = true;
            _thinNotify = false;
            _optionsButton = true;
            _addressBar = true;
            _homeButton = true;
            _connections = true;
            _EnableCustomBackground = true;
            _displayIPAddres = true;
            _displayTime = true;
            // These colour strings must match the fallbacks in load() and loadSettings. Otherwise
            // a new object and a failed read give different colours.
            _bgColor1 = "#FF183C77";
            _bgColor2 = "#FF0096D6";
            _bgColor3 = "#FF0071AC";
            _fgColor1 = "#FFFFFFFF";
            _fgColor2 = "#FF00FF00";
            _displayTiles = true;
            _displayCitrix = true;
            _displayThinbar = true;
            _displayThinbarPermanent = false;
            _displayWebsites = true;
            _hideThinShell = false;
            _interactBattery = true;
            _interactSound = true;
            _interactWifi = true;
            // BaseDirectory is the application's base folder. load() and loadSettings use the same
            // combined path as their fallback image.
            _backgroundLocation = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultBackground.jpg");
        }
        /// <summary>
        /// Reads every UI value from HKLM\&lt;rootPath&gt;\UI into the backing fields. Each value
        /// sits in its own try/catch, so one bad value only resets that setting to its default and
        /// the rest keep loading. load() never throws for a missing key or value; the catch blocks
        /// absorb the failure.
        /// </summary>
        public void load()
        {
            // Uses the default registry view. writeSettings() opens the same view, so a given
            // process reads the same place it writes.
            RegistryKey uiKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            // OpenSubKey returns null when the key does not exist. Every later uiKey.GetValue then
            // throws NullReferenceException, and each catch assigns its default, so a missing key
            // yields a fully defaulted object.
            uiKey = uiKey.OpenSubKey(rootPath + "\\UI");
            #region Button & Setting Displays

            // Each read follows the same pattern: GetValue, a cast to string, then getBool. A
            // missing value returns null and makes getBool throw. A value stored as a DWORD makes
            // the cast throw InvalidCastException. Both cases land in the catch. For example, a
            // string "1" gives true, while a DWORD 1 gives the default.
            try{
                _displayTiles = getBool((string)uiKey.GetValue("DisplayTiles"));
            }catch{
                _displayTiles = true;
            }
            try
            {
                _displayCitrix = getBool((string)uiKey.GetValue("DisplayCitrix"));
            }
            catch
            {
                _displayCitrix = true;
            }
            // The auto-hide options default to false when their values are missing or unreadable.
            // Most display options default to true.
            try
            {
                _autoHideBrowserAddress = getBool((string)uiKey.GetValue("AutohideBrowserAddress"));
            }
            catch (Exception)
            {
                _autoHideBrowserAddress = false;
            }

            try
            {
                _autoHideTitleBar = getBool((string)uiKey.GetValue("AutohideTitlebar"));
            }
            catch (Exception)
            {
                _autoHideTitleBar = false;
            }

            try
            {
                _autoHideToolBox = getBool((string)uiKey.GetValue("AutohideToolbox"));
            }
            catch (Exception)
            {
                _autoHideToolBox = false;
            }

            try
            {
                _adminButton = getBool((string)uiKey.GetValue("DisplayAdminButton"));
            }
            catch (Exception)
            {
                _adminButton = true;
            }
            try
            {
                _appsButton = getBool((string)uiKey.GetValue("DisplayAppsButton"));
            }
            catch (Exception)
            {
                _appsButton = true;
            }
            try
            {
                _navButton = getBool((string)uiKey.GetValue("DisplayBrowserNavButton"));
            }
            catch (Exception)
            {
                _navButton = true;
            }

            try
            {
                _userCplButton = getBool((string)uiKey.GetValue("DisplayCPLButton"));
            }
            catch (Exception)
            {
                _userCplButton = true;
            }

            try
            {
                _logsButton = getBool((string)uiKey.GetValue("DisplayLogsButton"));
            }
            catch (Exception)
            {
                _logsButton = true;
            }

            try
            {
                _powerButton = getBool((string)uiKey.GetValue("DisplayPowerButton"));
            }
            catch (Exception)
            {
                _powerButton = true;
            }

            try
            {
                _powerButton_off = getBool((string)uiKey.GetValue("DisplayPowerButton_Off"));
            }
            catch (Exception)
            {
                _powerButton_off = true;
            }

            try
            {
                _powerButton_reboot = getBool((string)uiKey.GetValue("DisplayPowerButton_Reboot"));
            }
            catch (Exception)
            {
                _powerButton_reboot = true;
            }

            try
            {
                _sitesButton = getBool((string)uiKey.GetValue("DisplaySitesButton"));
            }
            catch (Exception)
            {
                _sitesButton = true;
            }
            try
            {
                _thinNotify = getBool((string)uiKey.GetValue("DisplayThinNotify"));
            }
            catch (Exception)
            {
                _thinNotify = false;
            }
            try
            {
                _powerButton_logout = getBool((string)uiKey.GetValue("DisplayPowerButton_Logout"));
            }
            catch (Exception)
            {
                _powerButton_logout = true;
            }
            try
            {
                _addressBar = getBool((string)uiKey.GetValue("DisplayAddressBar"));
            }
            catch (Exception)
            {
                _addressBar = true;
            }
            try
            {
                _homeButton = getBool((string)uiKey.GetValue("DisplayHomeButton"));
            }
            catch (Exception)
            {
                _homeButton = true;
            }
            try
            {
                _connections = getBool((string)uiKey.GetValue("DisplayConnections"));
            }
            catch (Exception)
            {
                _connections = true;
            }
            // From here on GetValue is given a default string, so a missing value is parsed from
            // "true" or "false" and does not reach the catch. The catch still runs when the key is
            // absent or the stored value is not a string.
            try
            {
                _EnableCustomBackground = getBool((string)uiKey.GetValue("EnableCustomBackground", "true"));
            }
            catch (Exception)
            {
                _EnableCustomBackground = true;
            }
            // The path is taken as stored, with no check that the file exists. An empty string
            // value stays empty, because only a missing value gets the default path.
            try {
                _backgroundLocation = (string)uiKey.GetValue("backgroundImageLocation", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"defaultBackground.jpg"));
            }catch {
                _backgroundLocation = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultBackground.jpg");
            }
            try {
                _displayIPAddres = getBool((string)uiKey.GetValue("displayIP", "true"));
            }catch {
                _displayIPAddres = true;
            }
            try {
                _displayTime = getBool((string)uiKey.GetValue("displayTime", "true"));
            }catch {
                _displayTime = true;
            }
            // Colour values are cast and stored without parsing. A stored empty string is kept
            // as-is, and the default applies only when the value is missing or the read fails.
            try {
            _bgColor1 = (string)uiKey.GetValue("backgroundColor1","#FF183C77");
        }catch {
            _bgColor1 = "#FF183C77";
        }
            try {
            _bgColor2 = (string)uiKey.GetValue("backgroundColor2","#FF0096D6");
        }catch {
            _bgColor2 = "#FF0096D6";
        }
            try {
            _bgColor3 = (string)uiKey.GetValue("backgroundColor3","#FF0071AC");
        }catch {
            _bgColor3 = "#FF0071AC";
        }
            try {
            _fgColor1 = (string)uiKey.GetValue("foregroundColor1","#FFFFFFFF");
        }catch {
            _fgColor1 = "#FFFFFFFF";
        }
            try {
            _fgColor2 = (string)uiKey.GetValue("foregroundColor2","#FF00FF00");
        }catch {
            _fgColor2 = "#FF00FF00";
        }
            try {
            // A missing DisplayThinbar value is parsed from "true", and a missing
            // DisplayThinbarPermanent value from "False". getBool lowercases its input, so "False"
            // compares the same as "false" and gives false.
            _displayThinbar = getBool((string)uiKey.GetValue("DisplayThinbar","true"));
        }catch {
            _displayThinbar = true;
        }
            try {
            _displayThinbarPermanent = getBool((string)uiKey.GetValue("DisplayThinbarPermanent","False"));
        }catch {
            _displayThinbarPermanent = false;
        }
            // The four tray-button flags default to true here and in loadSettings. The
            // parameterless constructor leaves them at false, so the two kinds of construction
            // disagree for these buttons.
            try {
            _displayBatteryButton = getBool((string)uiKey.GetValue("DisplayBatteryButton","true"));
        }catch {
            _displayBatteryButton = true;
        }
            try {
            _displaySoundButton = getBool((string)uiKey.GetValue("DisplaySoundButton","true"));
        }catch {
            _displaySoundButton = true;
        }
            try {
            _displayWifiButton = getBool((string)uiKey.GetValue("DisplayWifiButton","true"));
        }catch {
            _displayWifiButton = true;
        }
            try {
            _displayMobileButton = getBool((string)uiKey.GetValue("DisplayMobileButton","true"));
        }catch {
            _displayMobileButton = true;
        }
            // These four assignments go through the properties, not the fields. When load() is
            // called again after listeners have subscribed, each one raises NotifySettingsEvent.
            // The constructor call raises nothing, because no handler is attached yet.
            try {
            interactBattery = getBool((string)uiKey.GetValue("InteractBattery","true"));
        }catch {
            interactBattery = true;
        }
            try {
            interactSound = getBool((string)uiKey.GetValue("InteractSound","true"));
        }catch {
            interactSound = true;
        }
            try {
            interactWifi = getBool((string)uiKey.GetValue("InteractWifi","true"));
        }catch {
            interactWifi = true;
        }
            try {
            interactMobile = getBool((string)uiKey.GetValue("InteractMobile","true"));
        }catch {
            interactMobile = true;
        }
            try {
            _displayWebsites = getBool((string)uiKey.GetValue("DisplayWebsites","true"));
        }catch {
            _displayWebsites = true;
        }
            try {
            // The hide-shell flag defaults to false in every path, so the shell stays visible
            // unless a stored value asks otherwise.
            _hideThinShell = getBool((string)uiKey.GetValue("HideHPEasyShell","false"));
        }catch {
            _hideThinShell = false;
        }
        try {
            // This value is read with a default of "false", so a missing value leaves
            // waitForNetwork false.
            _waitForNetwork = getBool((string)uiKey.GetValue("WaitForNetwork","false"));
        }catch {
            _waitForNetwork = false;
        }
            try {
            _displayKeyboardButton = getBool((string)uiKey.GetValue("DisplayKeyboardButton","false"));
        }catch {
            _displayKeyboardButton = false;
        }
        #endregion
        }
        /// <summary>
        /// Reads three interaction flags from a "NotifyIcons" subkey of the key passed in. It
        /// parses them with Convert.ToBoolean instead of getBool. A null mReg throws before the
        /// first try, while a missing subkey only makes each read fall back to true.
        /// </summary>
        private void loadNotifyIcons(RegistryKey mReg)
        {
            RegistryKey key = mReg.OpenSubKey("NotifyIcons");
            // Convert.ToBoolean accepts "True" or "False" in any case, and numbers where nonzero
            // means true. A string such as "1" or "yes" throws FormatException and falls back to
            // true, which differs from getBool, where "1" means true.
            try
            {
                interactBattery = Convert.ToBoolean(key.GetValue("InteractBattery", "True"));
            }
            catch
            {
                interactBattery = true;
            }
            try
            {
                interactSound = Convert.ToBoolean(key.GetValue("InteractSound", "True"));
            }
            catch
            {
                interactSound = true;
            }
            try
            {
                interactWifi = Convert.ToBoolean(key.GetValue("InteractWifi", "True"));
            }
            catch
            {
                interactWifi = true;
            }
        }
        /// <summary>
        /// Parses a stored flag string case-insensitively. "true", "1" and "yes" give true, and any
        /// other text, including "false", "0" or "", gives false. A null argument throws
        /// NullReferenceException, and callers rely on that to reach their default-value catch
        /// blocks.
        /// </summary>
        private bool getBool(string value) {
            // Example: "True" lowercases to "true" and matches the first test, so it gives true.
            // "YES" becomes "yes" and gives true. "2" matches none of the three and gives false
            // without throwing.
            if (value.ToLower() == "true" || value.ToLower() == "1" || value.ToLower() == "yes") {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Fills the same fields from an ini section, using the same key names as the registry
        /// layout. Unlike load(), no default is passed to GetValue. A flag falls back to its
        /// default only if GetValue throws or its result makes getBool throw, for example a null
        /// for a missing key.
        /// </summary>
        public void loadSettings(KIniSection section)
        {


            // Key names here must match those in writeSettings(section, headerbase), so that a
            // section written by that method reads back unchanged.
            try
            {
                _displayTiles = getBool(section.GetValue("DisplayTiles"));
            }
            catch
            {
                _displayTiles = true;
            }
            try
            {
                _displayCitrix = getBool(section.GetValue("DisplayCitrix"));
            }
            catch
            {
                _displayCitrix = true;
            }
            try
            {
                _autoHideBrowserAddress = getBool(section.GetValue("AutohideBrowserAddress"));
            }
            catch (Exception)
            {
                _autoHideBrowserAddress = false;
            }

            try
            {
                _autoHideTitleBar = getBool(section.GetValue("AutohideTitlebar"));
            }
            catch (Exception)
            {
                _autoHideTitleBar = false;
            }

            try
            {
                _autoHideToolBox = getBool(section.GetValue("AutohideToolbox"));
            }
            catch (Exception)
            {
                _autoHideToolBox = false;
            }

            try
            {
                _adminButton = getBool(section.GetValue("DisplayAdminButton"));
            }
            catch (Exception)
            {
                _adminButton = true;
            }
            try
            {
                _appsButton = getBool(section.GetValue("DisplayAppsButton"));
            }
            catch (Exception)
            {
                _appsButton = true;
            }
            try
            {
                _navButton = getBool(section.GetValue("DisplayBrowserNavButton"));
            }
            catch (Exception)
            {
                _navButton = true;
            }

            try
            {
                _userCplButton = getBool(section.GetValue("DisplayCPLButton"));
            }
            catch (Exception)
            {
                _userCplButton = true;
            }

            try
            {
                _logsButton = getBool(section.GetValue("DisplayLogsButton"));
            }
            catch (Exception)
            {
                _logsButton = true;
            }

            try
            {
                _powerButton = getBool(section.GetValue("DisplayPowerButton"));
            }
            catch (Exception)
            {
                _powerButton = true;
            }

            try
            {
                _powerButton_off = getBool(section.GetValue("DisplayPowerButton_Off"));
            }
            catch (Exception)
            {
                _powerButton_off = true;
            }

            try
            {
                _powerButton_reboot = getBool(section.GetValue("DisplayPowerButton_Reboot"));
            }
            catch (Exception)
            {
                _powerButton_reboot = true;
            }

            try
            {
                _sitesButton = getBool(section.GetValue("DisplaySitesButton"));
            }
            catch (Exception)
            {
                _sitesButton = true;
            }
            try
            {
                _thinNotify = getBool(section.GetValue("DisplayThinNotify"));
            }
            catch (Exception)
            {
                _thinNotify = false;
            }
            try
            {
                _powerButton_logout = getBool(section.GetValue("DisplayPowerButton_Logout"));
            }
            catch (Exception)
            {
                _powerButton_logout = true;
            }
            try
            {
                _addressBar = getBool(section.GetValue("DisplayAddressBar"));
            }
            catch (Exception)
            {
                _addressBar = true;
            }
            try
            {
                _homeButton = getBool(section.GetValue("DisplayHomeButton"));
            }
            catch (Exception)
            {
                _homeButton = true;
            }
            try
            {
                _connections = getBool(section.GetValue("DisplayConnections"));
            }
            catch (Exception)
            {
                _connections = true;
            }
            try
            {
                _EnableCustomBackground = getBool(section.GetValue("EnableCustomBackground"));
            }
            catch (Exception)
            {
                _EnableCustomBackground = true;
            }
            // The catch runs only if GetValue itself throws. Whatever it returns, including null
            // or an empty string, is stored as the background path.
            try {
                _backgroundLocation = section.GetValue("backgroundImageLocation");
            }catch {
                _backgroundLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultBackground.jpg");
            }
            try {
                _displayIPAddres = getBool(section.GetValue("displayIP"));
            }catch {
                _displayIPAddres = true;
            }
            try {
                _displayTime = getBool(section.GetValue("displayTime"));
            }catch {
                _displayTime = true;
            }
            // Same as the background path: the colour strings are taken unchanged, and the
            // defaults apply only when GetValue throws.
            try {
            _bgColor1 = section.GetValue("backgroundColor1");
        }catch {
            _bgColor1 = "#FF183C77";
        }
            try {
            _bgColor2 = section.GetValue("backgroundColor2");
        }catch {
            _bgColor2 = "#FF0096D6";
        }
            try {
            _bgColor3 = section.GetValue("backgroundColor3");
        }catch {
            _bgColor3 = "#FF0071AC";
        }
            try {
            _fgColor1 = section.GetValue("foregroundColor1");
        }catch {
            _fgColor1 = "#FFFFFFFF";
        }
            try {
            _fgColor2 = section.GetValue("foregroundColor2");
        }catch {
            _fgColor2 = "#FF00FF00";
        }
            try {
            _displayThinbar = getBool(section.GetValue("DisplayThinbar"));
        }catch {
            _displayThinbar = true;
        }
            try {
            _displayThinbarPermanent = getBool(section.GetValue("DisplayThinbarPermanent"));
        }catch {
            _displayThinbarPermanent = false;
        }
            try {
            _displayBatteryButton = getBool(section.GetValue("DisplayBatteryButton"));
        }catch {
            _displayBatteryButton = true;
        }
            try {
            _displaySoundButton = getBool(section.GetValue("DisplaySoundButton"));
        }catch {
            _displaySoundButton = true;
        }
            try {
            _displayWifiButton = getBool(section.GetValue("DisplayWifiButton"));
        }catch {
            _displayWifiButton = true;
        }
            try {
            _displayMobileButton = getBool(section.GetValue("DisplayMobileButton"));
        }catch {
            _displayMobileButton = true;
        }
            // As in load(), the interaction flags go through their properties. Each assignment
            // raises NotifySettingsEvent for subscribed listeners.
            try {
            interactBattery = getBool(section.GetValue("InteractBattery"));
        }catch {
            interactBattery = true;
        }
            try {
            interactSound = getBool(section.GetValue("InteractSound"));
        }catch {
            interactSound = true;
        }
            try	{
            interactWifi = getBool(section.GetValue("InteractWifi"));
        } catch {
            interactWifi = true;
        }
            try {
            interactMobile = getBool(section.GetValue("InteractMobile"));
        }catch {
            interactMobile = true;
        }
            try {
            _displayWebsites = getBool(section.GetValue("DisplayWebsites"));
        }catch {
            _displayWebsites = true;
        }
            try {
            _hideThinShell = getBool(section.GetValue("HideHPEasyShell"));
        }catch {
            _hideThinShell = false;
        }
            try {
            _displayKeyboardButton = getBool(section.GetValue("DisplayKeyboardButton"));
        }catch {
            _displayKeyboardButton = false;
        }
            // The order of these blocks does not matter, because each one writes only its own
            // field and none reads another.
            try {
            _waitForNetwork = getBool(section.GetValue("WaitForNetwork"));
        }catch {
            _waitForNetwork = false;
        }
    }
        /// <summary>
        /// Writes every persisted field into the given section under the name headerbase + "\UI".
        /// This mirrors the registry layout, so loadSettings and load() see the same key names.
        /// Booleans are written through bool.ToString().
        /// </summary>
        public void writeSettings(KIniSection section, string headerbase)
        {
            // A null section means nothing is written and no error is raised.
            if (section != null)
            {
                // Appending "\UI" matches the subkey that load() and writeSettings() use under
                // rootPath.
                section.SetSectionName(headerbase + "\\UI");
                // bool.ToString() gives "True" or "False". On reading back, getBool lowercases
                // them, so "False" becomes "false" and gives false, and "True" gives true.
                section.AddKeyValue("AutohideBrowserAddress", _autoHideBrowserAddress.ToString());
                section.AddKeyValue("AutohideTitlebar", _autoHideTitleBar.ToString());
                section.AddKeyValue("AutohideToolbox", _autoHideToolBox.ToString());
                section.AddKeyValue("DisplayAdminButton", _adminButton.ToString());
                section.AddKeyValue("DisplayAppsButton", _appsButton.ToString());
                section.AddKeyValue("DisplayBrowserNavButton", _navButton.ToString());
                section.AddKeyValue("DisplayCPLButton", _userCplButton.ToString());
                section.AddKeyValue("DisplayLogsButton", _logsButton.ToString());
                section.AddKeyValue("DisplayPowerButton", _powerButton.ToString());
                section.AddKeyValue("DisplayPowerButton_Off", _powerButton_off.ToString());
                section.AddKeyValue("DisplayPowerButton_Reboot", _powerButton_reboot.ToString());
                section.AddKeyValue("DisplayPowerButton_Logout", _powerButton_logout.ToString());
                section.AddKeyValue("DisplaySitesButton", _sitesButton.ToString());
                section.AddKeyValue("DisplayThinNotify", _thinNotify.ToString());
                section.AddKeyValue("DisplayAddressBar", _addressBar.ToString());
                section.AddKeyValue("DisplayHomeButton", _homeButton.ToString());
                section.AddKeyValue("DisplayConnections", _connections.ToString());
                section.AddKeyValue("EnableCustomBackground", _EnableCustomBackground.ToString());
                // The path is added as-is. Unlike the other fields, it is not passed through
                // ToString().
                section.AddKeyValue("backgroundImageLocation",_backgroundLocation);
                section.AddKeyValue("displayIP", _displayIPAddres.ToString());
                section.AddKeyValue("displayTime", _displayTime.ToString());
                // Calling ToString() on a colour field throws NullReferenceException if that field
                // holds null. That can happen after loadSettings received a null from GetValue.
                section.AddKeyValue("backgroundColor1", _bgColor1.ToString());
                section.AddKeyValue("backgroundColor2", _bgColor2.ToString());
                section.AddKeyValue("backgroundColor3", _bgColor3.ToString());
                section.AddKeyValue("foregroundColor1", _fgColor1.ToString());
                section.AddKeyValue("foregroundColor2", _fgColor2.ToString());
                section.AddKeyValue("DisplayTiles", _displayTiles.ToString());
                section.AddKeyValue("DisplayCitrix", _displayCitrix.ToString());
                section.AddKeyValue("DisplayThinbar", _displayThinbar.ToString());
                section.AddKeyValue("DisplayThinbarPermanent",_displayThinbarPermanent.ToString());
                section.AddKeyValue("DisplayBatteryButton", _displayBatteryButton.ToString());
                section.AddKeyValue("DisplaySoundButton", _displaySoundButton.ToString());
                section.AddKeyValue("DisplayWifiButton", _displayWifiButton.ToString());
                section.AddKeyValue("DisplayMobileButton", _displayMobileButton.ToString());
                section.AddKeyValue("DisplayWebsites", _displayWebsites.ToString());
                section.AddKeyValue("HideHPEasyShell", _hideThinShell.ToString());
                section.AddKeyValue("InteractBattery", _interactBattery.ToString());
                section.AddKeyValue("InteractSound", _interactSound.ToString());
                section.AddKeyValue("InteractWifi", _interactWifi.ToString());
                section.AddKeyValue("InteractMobile", _interactMobile.ToString());
                section.AddKeyValue("DisplayKeyboardButton", _displayKeyboardButton.ToString());
                section.AddKeyValue("WaitForNetwork", _waitForNetwork.ToString());

            }
        }
        /// <summary>
        /// Writing below HKEY_LOCAL_MACHINE normally needs administrator rights. Any exception,
        /// including a refused write, goes to the caller, which logs and reports it. Values set
        /// before the throw stay written and later ones keep their old stored values.
        /// </summary>
        public void writeSettings()
        {
            // Uses the same registry view as load(), so values written here are the ones a later
            // load() reads.
            RegistryKey keyMain = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            try
            {
                // With no root path, as after the parameterless constructor, the settings go to a
                // fixed key under SOFTWARE. A later ShellSettings(rp) reads them only if rp names
                // that same path.
                if (rootPath != null)
                {
                    // CreateSubKey opens the key for writing, or creates it and any missing parent
                    // keys if they do not exist yet.
                    keyMain = keyMain.CreateSubKey(rootPath + "\\UI");
                }
                else
                {
                    keyMain = keyMain.CreateSubKey("SOFTWARE\\IXVEVO\\IXVEVO Easy Shell\\UI");
                }
                // Every value is stored as a string. load() casts each one to string, and a value
                // of any other kind would make it fall back to the default.
                keyMain.SetValue("AutohideBrowserAddress", _autoHideBrowserAddress.ToString(), RegistryValueKind.String);
                keyMain.SetValue("AutohideTitlebar", _autoHideTitleBar.ToString(), RegistryValueKind.String);
                keyMain.SetValue("AutohideToolbox", _autoHideToolBox.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayAdminButton", _adminButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayAppsButton", _appsButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayBrowserNavButton", _navButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayCPLButton", _userCplButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayLogsButton", _logsButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayPowerButton", _powerButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayPowerButton_Off", _powerButton_off.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayPowerButton_Reboot", _powerButton_reboot.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayPowerButton_Logout", _powerButton_logout.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplaySitesButton", _sitesButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayThinNotify", _thinNotify.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayAddressBar", _addressBar.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayHomeButton", _homeButton.ToString(), RegistryValueKind.String);
                keyMain.SetValue("DisplayConnections", _connections.ToString(), RegistryValueKind.String);
                keyMain.SetValue("EnableCustomBackground", _EnableCustomBackground.ToString(), RegistryValueKind.String);
                // RegistryKey.SetValue throws ArgumentNullException for a null value. This line
                // depends on _backgroundLocation never being null.
                keyMain.SetValue("backgroundImageLocation",this._backgroundLocation,RegistryValueKind.String);
                keyMain.SetValue("displayIP", _displayIPAddres.ToString(), RegistryValueKind.String);
                keyMain.SetValue("displayTime", _displayTime.ToString(), RegistryValueKind.String);
                // These calls pass no RegistryValueKind. SetValue stores a string argument as a
                // String value anyway, so these entries have the same kind as those written above.
                keyMain.SetValue("backgroundColor1", _bgColor1.ToString());
                keyMain.SetValue("backgroundColor2", _bgColor2.ToString());
                keyMain.SetValue("backgroundColor3", _bgColor3.ToString());
                keyMain.SetValue("foregroundColor1", _fgColor1.ToString());
                keyMain.SetValue("foregroundColor2", _fgColor2.ToString());
                keyMain.SetValue("DisplayTiles", _displayTiles.ToString());
                keyMain.SetValue("DisplayCitrix", _displayCitrix.ToString());
                keyMain.SetValue("DisplayThinbar", _displayThinbar.ToString());
                keyMain.SetValue("DisplayThinbarPermanent",_displayThinbarPermanent.ToString());
                keyMain.SetValue("DisplayBatteryButton", _displayBatteryButton.ToString());
                keyMain.SetValue("DisplaySoundButton", _displaySoundButton.ToString());
                keyMain.SetValue("DisplayWifiButton", _displayWifiButton.ToString());
                keyMain.SetValue("DisplayMobileButton", _displayMobileButton.ToString());
                keyMain.SetValue("DisplayWebsites", _displayWebsites.ToString());
                keyMain.SetValue("HideHPEasyShell", _hideThinShell.ToString());
                keyMain.SetValue("InteractBattery", _interactBattery.ToString());
                keyMain.SetValue("InteractSound", _interactSound.ToString());
                keyMain.SetValue("InteractWifi", _interactWifi.ToString());
                keyMain.SetValue("InteractMobile", _interactMobile.ToString());
                keyMain.SetValue("DisplayKeyboardButton", _displayKeyboardButton.ToString());
                keyMain.SetValue("WaitForNetwork", _waitForNetwork.ToString());
            }
            catch (Exception)
            {
                // throw; rethrows the original exception with its stack trace intact. The
                // try/catch leaves behaviour the same as having no handler.
                throw;
            }
        }

        /// <summary>
        /// Raised only by the userCplButton setter, with that property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for a null handler first, so raising the event with no subscribers does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A signal with no arguments that tells listeners some settings changed, without saying
        /// which one. Handlers have to read back whatever values they need.
        /// </summary>
        public event NotifySettingsDelegate NotifySettingsEvent;

        /// <summary>
        /// Checks for a null handler first, so setters and load paths can call it before anyone
        /// subscribes, including while the constructor runs load().
        /// </summary>
        private void NotifySettings() {
            if (NotifySettingsEvent != null) {
                NotifySettingsEvent();
            }
        }
    }

    
}
