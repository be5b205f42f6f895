/*
 * Holds one remote desktop connection profile as bindable properties, loads it from the first
 * section of an ini file, saves it back with write, and renders it as a temporary .rdp file with
 * getConnectionFile. Most setters raise PropertyChanged and then call EnableSave, and saveEnabled
 * becomes true only while connectionName and full_address are both non-blank. Some setters fan out
 * into others: connection_type presets the visual flags, session_bpp_item picks session_bpp,
 * desktop_selected_size sets width, height and screen_mode_id, and the gateway flags rewrite the
 * raw gateway fields. Load assigns keys in a fixed order so file values overwrite those presets,
 * then setupAdvancedUI derives the gateway flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;

namespace CynoTecRDP
{
    /// <summary>
    /// Bound to views through INotifyPropertyChanged. The ini profile and the .rdp output use
    /// different key names for some settings (hostname against full address, screen_mode_id against
    /// screen mode id, redirectclipboards against redirectclipboard) and, for menu animations and
    /// themes, opposite polarity, so a setting has to be changed in Load, write and
    /// getConnectionFile together.
    /// </summary>
    public class settings : INotifyPropertyChanged
    {
        #region variables
        //Interop Constants
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int ENUM_REGISTRY_SETTINGS = -2;

        /// <summary>
        /// Starting size before any constructor body runs; setResolutions then selects the
        /// fullscreen entry, whose setter replaces both values with the primary screen bounds.
        /// </summary>
        private int _desktopHeight = 600;
        private int _desktopWidth = 800;
        private bool _displayConnectionBar = true;
        /// <summary>
        /// desktop_selected_size stores 2 for the fullscreen entry and 1 for a fixed size, so this
        /// starting 2 matches the fullscreen selection made during construction.
        /// </summary>
        private int _screen_mode_id = 2;
        /// <summary>
        /// Index into the colour depth choices, paired with _session_bpp by the session_bpp_item
        /// setter: 0 is 15, 1 is 16, 2 is 24 and 3 is 32 bits per pixel.
        /// </summary>
        private int _session_bpp_item = 3;
        private int _session_bpp = 32;
        private int _compression = 1;
        private int _keyboardHook = 2;
        private int _videoPlaybackMode = 1;
        private int _usb_redirection = 1;
        private int _pos_devices = 1;
        private int _directx = 1;
        /// <summary>
        /// Stored form of the connection type; getConnectionFile writes this value plus one, so 5
        /// here appears as 6 in the .rdp file.
        /// </summary>
        private int _connection_type = 5;
        /// <summary>
        /// Held as an enable flag: Load, write and getConnectionFile all store it inverted under
        /// the key disable wallpaper, so 1 here round-trips as 0 in the file.
        /// </summary>
        private int _enable_wallpaper = 1;
        private int _allow_font_smoothing = 1;
        private int _allow_desktop_composition = 1;
        /// <summary>
        /// Same inversion as _enable_wallpaper, under the key disable full window drag.
        /// </summary>
        private int _enable_full_window_drag = 1;
        /// <summary>
        /// Stored in the ini as it is, but getConnectionFile inverts it: a 0 here writes disable
        /// menu anims as 1 in the .rdp file.
        /// </summary>
        private int _disable_menu_anims = 1;
        /// <summary>
        /// Same handling as _disable_menu_anims, under the key disable themes.
        /// </summary>
        private int _disable_themes = 1;
        private int _bitmapCachePersistEnable = 1;
        private int _redirectPrinters = 1;
        private int _redirectComPorts = 1;
        private int _redirectSmartCards = 1;
        private int _redirectClipBoards = 1;
        private int _autoReconnection_enabled = 1;
        /// <summary>
        /// 2 corresponds to auth_level.warn_me.
        /// </summary>
        private int _authentication_level = 2;
        private int _negotiate_security_layer = 1;
        private string _alternate_shell = "";
        private string _shell_working_directory = "";
        private string _gatewayHostName = "";
        /// <summary>
        /// Raw gateway usage value; with the profile usage field at its starting 0, setupAdvancedUI
        /// reads this 4 as auto detect and turns the bypass flag on.
        /// </summary>
        private int _gatewayUsageMethod = 4;
        /// <summary>
        /// 4 maps to credentials index 0, both in setupAdvancedUI and in the
        /// gatewayCredentialsSourceIndex setter.
        /// </summary>
        private int _gatewayCredentialsSource = 4;
        /// <summary>
        /// getConnectionFile writes drivestoredirect as * when this is true and leaves the key out
        /// when it is false.
        /// </summary>
        private bool _redirectDrives = true;
        /// <summary>
        /// Handled like _redirectDrives, under the .rdp key devicestoredirect.
        /// </summary>
        private bool _redirectDevices = true;
        private int loadingIndex;

        /// <summary>
        /// Extra .rdp lines that Load collects from customoption keys and that write and
        /// getConnectionFile emit after the built-in keys.
        /// </summary>
        ObservableCollection<CustomOption> _CustomCollection = new ObservableCollection<CustomOption>();
        #endregion

        #region settings Initialization
        /// <summary>
        /// Runs setResolutions first because it allocates the list that desktop_selected_size
        /// indexes; setupAdvancedUI comes last, after the gateway fields hold their starting
        /// values.
        /// </summary>
        public settings()
        {
            // Selecting the fullscreen entry here sets width and height to the primary screen
            // bounds and screen_mode_id to 2.
            setResolutions();
            use_multimon = false;

            // Replaces the screen-sized values left by setResolutions; desktop_selected_size keeps
            // the fullscreen index while width and height become 800 by 600.
            desktopHeight = 600;
            desktopWidth = 800;
            displayConnectionBar = true;
            // With full_address and connectionName empty, every EnableSave call made during
            // construction leaves saveEnabled false.
            full_address = "";
            username = "";
            connectionName = "";
            expandedOptions = new ConnectionOptions();
            saveEnabled = false;
            exitAction = 0;
            // Written to the backing field, so no change notice is raised.
            _isNotDetectAutomatically = true;
            // Assigned through a setter that raises no change notice.
            CustomCollection = new ObservableCollection<CustomOption>();
            // With the starting gateway fields (usage 4, profile usage 0, credentials source 4)
            // this sets auto_detect and the bypass flag to true and the credentials index to 0.
            setupAdvancedUI();
        }
        /// <summary>
        /// Sets only the resolution list and the name; every other field keeps its initializer,
        /// username and full_address stay null, and setupAdvancedUI does not run, so the gateway
        /// flags stay false until Load is called.
        /// </summary>
        public settings(string connection_name)
        {
            setResolutions();
            // saveEnabled stays false after this assignment because full_address is still null.
            connectionName = connection_name;
        }
        #endregion

        #region EnumDisplaySettings
        /// <summary>
        /// Win32 call that fills devMode with the display mode numbered modeNum and returns false
        /// once modeNum passes the last mode; a null deviceName means the current display device.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// Managed mirror of the Win32 DEVMODE structure in its display-device layout; field order
        /// and sizes must match the native layout or every later field is read from the wrong
        /// offset. Only dmPelsWidth and dmPelsHeight are read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;

            private const int CCHFORMNAME = 32;

            /// <summary>
            /// Marshalled as a fixed 32-character inline buffer, one byte per character because the
            /// struct is Ansi.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;

            public short dmSpecVersion;

            public short dmDriverVersion;

            public short dmSize;

            public short dmDriverExtra;

            public int dmFields;

            /// <summary>
            /// The position, orientation and fixed-output fields fill the space that the native
            /// structure shares with printer paper settings.
            /// </summary>
            public int dmPositionX;

            public int dmPositionY;

            /// <summary>
            /// An enum field marshals as its underlying int, four bytes, the size of the native
            /// field.
            /// </summary>
            public ScreenOrientation dmDisplayOrientation;

            public int dmDisplayFixedOutput;

            public short dmColor;

            public short dmDuplex;

            public short dmYResolution;

            public short dmTTOption;

            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;

            public short dmLogPixels;

            public int dmBitsPerPel;

            /// <summary>
            /// Horizontal pixel count of the enumerated mode, read by setResolutionsDynamic
            /// together with dmPelsHeight.
            /// </summary>
            public int dmPelsWidth;

            public int dmPelsHeight;

            public int dmDisplayFlags;

            public int dmDisplayFrequency;

            public int dmICMMethod;

            public int dmICMIntent;

            public int dmMediaType;

            public int dmDitherType;

            public int dmReserved1;

            public int dmReserved2;

            public int dmPanningWidth;

            public int dmPanningHeight;
        }
        #endregion

        /// <summary>
        /// Fallback state applied when Load fails. Fields it does not touch, such as compression,
        /// autoLaunch, redirectDrives, usb_redirection, exitAction and the custom options, keep
        /// whatever Load had assigned before the failure.
        /// </summary>
        private void setdefaults()
        {
            use_multimon = false;
            desktopWidth = 800;
            desktopHeight = 600;
            displayConnectionBar = true;
            full_address = "";
            username = "";
            connectionName = "";
            // Only the mode is reset here; desktop_selected_size keeps its index.
            screen_mode_id = 2;
            // session_bpp_item is not touched, so the item index stays as it was.
            session_bpp = 32;
            winposstr = "";
            keyboardHook = 2;
            audioCaptureMode = 0;
            videoPlaybackMode = 1;
            // The connection_type setter presets the visual flags and both auto-detect values, so
            // the explicit assignments below must follow it to win: type 5 sets enable_wallpaper
            // to 1, and the next lines set it back to 0.
            connection_type = 5;
            networkAutoDetect = 0;
            bandwidthAutoDetect = 0;
            enableWorkspaceReconnect = 0;
            enable_wallpaper = 0;
            allow_font_smoothing = 0;
            allow_desktop_composition = 0;
            enable_full_window_drag = 0;
            disable_menu_anims = 0;
            disable_themes = 0;
            disable_cursor_setting = 0;
            bitmapCachePersistEnable = 0;
            audioMode = 0;
            redirectPrinters = 1;
            redirectComPorts = 0;
            redirectSmartCards = 0;
            redirectClipBoards = 0;
            autoReconnection_enabled = 1;
            authentication_level = 2;
            prompt_for_credentials = 0;
            negotiate_security_layer = 1;
            alternate_shell = "";
            startShellOnConnect = false;
            shell_working_directory = "";
            gatewayHostName = "";
            // Usage 0 with profile usage 0 matches none of the three gateway flag cases in
            // setupAdvancedUI and gives a false bypass flag; flags already true stay true, since
            // setupAdvancedUI never clears them.
            gatewayUsageMethod = 0;
            gatewayCredentialsSource = 4;
            gatewayProfileUsageMethod = 0;
            promptCredentialOnce = 0;
            use_redirection_server_name = 0;
            rdgiskdcProxy = 0;
            kdcProxyName = "";
            isNotDetectAutomatically = true;

        }

        #region loadcustom
        /// <summary>
        /// Reads the first ini section into the properties, each missing key falling back to a
        /// fixed value. Any exception, such as a non-numeric value or a file with no sections, ends
        /// the reading and calls setdefaults; setupAdvancedUI runs afterwards on both paths.
        /// </summary>
        public void Load(string ini_path)
        {
            try
            {
                KRegParser kp = new KRegParser();
                kp.loadFile(ini_path);

                List<KIniSection> my_sections = kp.GetAllSections();


                // Only the first section is read; with no sections ElementAt throws and the catch
                // applies defaults.
                KIniSection section = my_sections.ElementAt(0);
                string ss = section.GetValue("use multimon");
                if (ss != null)
                {
                    // write stores booleans as True or False; lowering the text lets either case
                    // match, and any other text reads as false.
                    use_multimon = (ss.ToLower() == "true");
                }
                else
                {
                    use_multimon = false;
                }
                ss = section.GetValue("desktopheight");
                if (ss != null)
                {
                    // int.Parse throws on empty or non-numeric text, which sends the whole load to
                    // the catch block.
                    desktopHeight = int.Parse(ss);
                }
                else
                {
                    desktopHeight = 600;
                }
                ss = section.GetValue("desktopwidth");
                if (ss != null)
                {
                    desktopWidth = int.Parse(ss);
                }
                else
                {
                    desktopWidth = 800;
                }
                ss = section.GetValue("displayconnectionbar");
                if (ss != null)
                {
                    displayConnectionBar = (ss.ToLower() == "true");
                }
                else
                {
                    displayConnectionBar = true;
                }
                ss = section.GetValue("username");
                if (ss != null)
                {
                    username = ss;
                }
                else
                {
                    username = "";
                }
                ss = section.GetValue("username");
                if (ss != null)
                {
                    username = ss;
                }
                else
                {
                    username = "";
                }
                // The ini key is hostname, while the .rdp file uses full address for the same
                // value.
                ss = section.GetValue("hostname");
                if (ss != null)
                {
                    full_address = ss;
                }
                else
                {
                    full_address = "";
                }
                ss = section.GetValue("screen_mode_id");
                if (ss != null)
                {
                    screen_mode_id = int.Parse(ss);
                }
                else
                {
                    screen_mode_id = 2;
                }
                // For example 24 sets session_bpp to 24, then the switch below sets
                // session_bpp_item to 2, whose setter assigns 24 again.
                ss = section.GetValue("session bpp");
                if (ss != null)
                {
                    session_bpp = int.Parse(ss);
                }
                else
                {
                    session_bpp = 32;
                }
                switch (session_bpp)
                {
                    case 15:
                        session_bpp_item = 0;
                        break;
                    case 16:
                        session_bpp_item = 1;
                        break;
                    case 24:
                        session_bpp_item = 2;
                        break;
                    default:
                        // Any other depth, for example 8, selects item 3, and the item setter then
                        // rewrites session_bpp to 32.
                        session_bpp_item = 3;
                        break;
                }
                ss = section.GetValue("winposstr");
                if (ss != null)
                {
                    winposstr = ss;
                }
                else
                {
                    winposstr = "";
                }
                ss = section.GetValue("compression");
                if (ss != null)
                {
                    compression = int.Parse(ss);
                }
                else
                {
                    compression = 1;
                }
                ss = section.GetValue("keyboardhook");
                if (ss != null)
                {
                    keyboardHook = int.Parse(ss);
                }
                else
                {
                    // A missing key gives 0 here, while the field initializer and setdefaults use
                    // 2.
                    keyboardHook = 0;
                }
                ss = section.GetValue("audiocapturemode");
                if (ss != null)
                {
                    audioCaptureMode = int.Parse(ss);
                }
                else
                {
                    audioCaptureMode = 0;
                }
                ss = section.GetValue("videoplaybackmode");
                if (ss != null)
                {
                    videoPlaybackMode = int.Parse(ss);
                }
                else
                {
                    videoPlaybackMode = 0;
                }
                // Read before the visual flags because the connection_type setter presets them;
                // the keys below then overwrite the preset with the file's own values.
                ss = section.GetValue("connection type");
                if (ss != null)
                {
                    connection_type = int.Parse(ss);
                }
                else
                {
                    connection_type = 0;
                }
                // Read after connection type as well, so the stored value replaces the 0 or 1 the
                // connection_type setter chose.
                ss = section.GetValue("networkautodetect");
                if (ss != null)
                {
                    networkAutoDetect = int.Parse(ss);
                }
                else
                {
                    networkAutoDetect = 0;
                }
                ss = section.GetValue("bandwidthautodetect");
                if (ss != null)
                {
                    bandwidthAutoDetect = int.Parse(ss);
                }
                else
                {
                    bandwidthAutoDetect = 0;
                }
                ss = section.GetValue("enableworkspacereconnect");
                if (ss != null)
                {
                    enableWorkspaceReconnect = int.Parse(ss);
                }
                else
                {
                    enableWorkspaceReconnect = 0;
                }
                // Stored inverted: disable wallpaper 0 gives enable_wallpaper 1, and any other
                // number gives 0; write applies the same inversion when saving.
                ss = section.GetValue("disable wallpaper");
                if (ss != null)
                {
                    enable_wallpaper = int.Parse(ss) == 0 ? 1 : 0;
                }
                else
                {
                    enable_wallpaper = 1;
                }
                ss = section.GetValue("allow font smoothing");
                if (ss != null)
                {
                    allow_font_smoothing = int.Parse(ss);
                }
                else
                {
                    allow_font_smoothing = 1;
                }
                ss = section.GetValue("allow desktop composition");
                if (ss != null)
                {
                    allow_desktop_composition = int.Parse(ss);
                }
                else
                {
                    allow_desktop_composition = 1;
                }
                ss = section.GetValue("disable full window drag");
                if (ss != null)
                {
                    enable_full_window_drag = int.Parse(ss) == 0 ? 1 : 0;
                }
                else
                {
                    enable_full_window_drag = 1;
                }
                // Read as it is, with no inversion, unlike the two disable keys handled above.
                ss = section.GetValue("disable menu anims");
                if (ss != null)
                {
                    disable_menu_anims = int.Parse(ss);
                }
                else
                {
                    disable_menu_anims = 1;
                }
                ss = section.GetValue("disable themes");
                if (ss != null)
                {
                    disable_themes = int.Parse(ss);
                }
                else
                {
                    disable_themes = 1;
                }
                ss = section.GetValue("disable cursor setting");
                if (ss != null)
                {
                    disable_cursor_setting = int.Parse(ss);
                }
                else
                {
                    disable_cursor_setting = 0;
                }
                ss = section.GetValue("bitmapcachepersistenable");
                if (ss != null)
                {
                    bitmapCachePersistEnable = int.Parse(ss);
                }
                else
                {
                    bitmapCachePersistEnable = 1;
                }
                ss = section.GetValue("audiomode");
                if (ss != null)
                {
                    audioMode = int.Parse(ss);
                }
                else
                {
                    audioMode = 0;
                }
                ss = section.GetValue("redirectprinters");
                if (ss != null)
                {
                    redirectPrinters = int.Parse(ss);
                }
                else
                {
                    redirectPrinters = 1;
                }
                ss = section.GetValue("redirectcomports");
                if (ss != null)
                {
                    redirectComPorts = int.Parse(ss);
                }
                else
                {
                    redirectComPorts = 1;
                }
                ss = section.GetValue("redirectsmartcards");
                if (ss != null)
                {
                    redirectSmartCards = int.Parse(ss);
                }
                else
                {
                    redirectSmartCards = 1;
                }
                ss = section.GetValue("redirectclipboards");
                if (ss != null)
                {
                    redirectClipBoards = int.Parse(ss);
                }
                else
                {
                    redirectClipBoards = 1;
                }
                ss = section.GetValue("autoreconnection enabled");
                if (ss != null)
                {
                    autoReconnection_enabled = int.Parse(ss);
                }
                else
                {
                    autoReconnection_enabled = 1;
                }
                // A missing key gives 0, auth_level.connect_and_do_not_warn, rather than the
                // field's starting 2.
                ss = section.GetValue("authentication level");
                if (ss != null)
                {
                    authentication_level = int.Parse(ss);
                }
                else
                {
                    authentication_level = 0;
                }
                ss = section.GetValue("prompt for credentials");
                if (ss != null)
                {
                    prompt_for_credentials = int.Parse(ss);
                }
                else
                {
                    prompt_for_credentials = 0;
                }
                ss = section.GetValue("negotiate security layer");
                if (ss != null)
                {
                    negotiate_security_layer = int.Parse(ss);
                }
                else
                {
                    negotiate_security_layer = 1;
                }
                ss = section.GetValue("alternate shell");
                if (ss != null)
                {
                    alternate_shell = ss;
                }
                else
                {
                    alternate_shell = "";
                }
                ss = section.GetValue("startshellonconnect");
                if (ss != null)
                {
                    startShellOnConnect = (ss.ToLower() == "true");
                }
                else
                {
                    startShellOnConnect = false;
                }
                ss = section.GetValue("shell working directory");
                if (ss != null)
                {
                    shell_working_directory = ss;
                }
                else
                {
                    shell_working_directory = "";
                }
                ss = section.GetValue("gatewayhostname");
                if (ss != null)
                {
                    gatewayHostName = ss;
                }
                else
                {
                    gatewayHostName = "";
                }
                // Assigned through setters that raise no notice; setupAdvancedUI later turns these
                // raw values into the bound gateway flags.
                ss = section.GetValue("gatewayusagemethod");
                if (ss != null)
                {
                    gatewayUsageMethod = int.Parse(ss);
                }
                else
                {
                    gatewayUsageMethod = 4;
                }
                ss = section.GetValue("gatewaycredentialssource");
                if (ss != null)
                {
                    gatewayCredentialsSource = int.Parse(ss);
                }
                else
                {
                    gatewayCredentialsSource = 4;
                }
                ss = section.GetValue("gatewayprofileusagemethod");
                if (ss != null)
                {
                    gatewayProfileUsageMethod = int.Parse(ss);
                }
                else
                {
                    gatewayProfileUsageMethod = 0;
                }
                // A missing key gives 1 here, while setdefaults uses 0.
                ss = section.GetValue("promptcredentialonce");
                if (ss != null)
                {
                    promptCredentialOnce = int.Parse(ss);
                }
                else
                {
                    promptCredentialOnce = 1;
                }
                ss = section.GetValue("use redirection server name");
                if (ss != null)
                {
                    use_redirection_server_name = int.Parse(ss);
                }
                else
                {
                    use_redirection_server_name = 0;
                }
                ss = section.GetValue("rdgiskdcproxy");
                if (ss != null)
                {
                    rdgiskdcProxy = int.Parse(ss);
                }
                else
                {
                    rdgiskdcProxy = 0;
                }
                ss = section.GetValue("kdcproxyname");
                if (ss != null)
                {
                    kdcProxyName = ss;
                }
                else
                {
                    kdcProxyName = "";
                }
                ss = section.GetValue("autoLaunch");
                if (ss != null)
                {
                    autoLaunch = (ss.ToLower() == "true");
                }
                else
                {
                    autoLaunch = false;
                }
                ss = section.GetValue("WaitForNetwork");
                if (ss != null)
                {
                    WaitForNetwork = (ss.ToLower() == "true");
                }
                else
                {
                    WaitForNetwork = false;
                }
                ss = section.GetValue("WaitForInternet");
                if (ss != null)
                {
                    WaitForInternet = (ss.ToLower() == "true");
                }
                else
                {
                    WaitForInternet = false;
                }
                ss = section.GetValue("persistent");
                if (ss != null)
                {
                    persistent = (ss.ToLower() == "true");
                }
                else
                {
                    persistent = false;
                }
                // Convert.ToInt32 also throws on non-numeric text, sending the load to the catch
                // block.
                ss = section.GetValue("exitAction");
                if (ss != null)
                {
                    exitAction = Convert.ToInt32(ss);
                }
                else
                {
                    exitAction = 0;
                }
                ss = section.GetValue("redirectdrives");
                if (ss != null)
                {
                    redirectDrives = (ss.ToLower() == "true");
                }
                else
                {
                    redirectDrives = true;
                }
                ss = section.GetValue("redirectdevices");
                if (ss != null)
                {
                    redirectDevices = (ss.ToLower() == "true");
                }
                else
                {
                    redirectDevices = true;
                }
                ss = section.GetValue("videoplaybackmode");
                if (ss != null)
                {
                    videoPlaybackMode = Convert.ToInt32(ss);
                }
                else
                {
                    videoPlaybackMode = 1;
                }
                // Any nonzero value later makes getConnectionFile add usbdevicestoredirect.
                ss = section.GetValue("usbredirection");
                if (ss != null)
                {
                    usb_redirection = Convert.ToInt32(ss);
                }
                else
                {
                    usb_redirection = 1;
                }
                ss = section.GetValue("redirectposdevices");
                if (ss != null)
                {
                    pos_devices = Convert.ToInt32(ss);
                }
                else
                {
                    pos_devices = 1;
                }
                ss = section.GetValue("redirectdirectx");
                if (ss != null)
                {
                    directx = Convert.ToInt32(ss);
                }
                else
                {
                    directx = 1;
                }
                // The shell adds the client it has for this protocol; without one the system's client is used.
                ss = section.GetValue("protocol_exe");
                // An empty value counts as absent as well, since IsNullOrEmpty is tested.
                protocol_exe = string.IsNullOrEmpty(ss) ? "mstsc.exe" : ss;
                string key;
                string type;
                string val;
                string[] KeyAndVal;
                // Every key in the section is scanned, so custom options can sit anywhere among
                // the built-in keys.
                foreach (KEY_VALUE kv in section.GetAllKeyValues())
                {
                    // Any key containing customoption matches, so customoption1 and customoption12
                    // alike; the comparison is case-sensitive.
                    if (kv.strKey.Contains("customoption"))
                    {
                        // Splitting into at most three parts keeps colons inside the value:
                        // "x:s:a:b" gives key x, type s and value a:b. A value with fewer than two
                        // colons yields too few parts, and the index throws into the catch.
                        KeyAndVal = kv.strValue.Split(new char[] { ':' }, 3);
                        key = KeyAndVal[0];
                        val = KeyAndVal[2];
                        type = KeyAndVal[1];

                        // Added to the existing collection; nothing clears it first, so entries
                        // already present remain.
                        _CustomCollection.Add(new CustomOption(key, val, type));

                    }
                }

                // Fullscreen is stored as screen_mode_id 2; the last entry of a list built by
                // setResolutions is the fullscreen item, and selecting it resizes the desktop to
                // the primary screen bounds.
                if (screen_mode_id == 2)
                {
                    desktop_selected_size = resolutions.Count - 1;
                }
                else
                {
                    // For example 1280 by 720 builds "1280x720"; a size not in the list falls back
                    // to index 0, and that entry's size then replaces the loaded width and height.
                    string myres = desktopWidth.ToString() + "x" + desktopHeight.ToString();
                    int index = resolutions.IndexOf(myres);
                    desktop_selected_size = (index >= 0) ? index : 0;
                }
                // The section name becomes the connection name. Assigned last, its setter's
                // EnableSave makes saveEnabled true when the loaded hostname is also non-blank.
                connectionName = my_sections.ElementAt(0).GetSectionName();

            }
            catch (Exception e)
            {
                // Fields assigned before the failing key keep their loaded values unless
                // setdefaults resets them.
                setdefaults();
            }
            // Runs on both paths so the gateway flags follow whichever raw values ended up in
            // place.
            setupAdvancedUI();
        }
        #endregion

        #region setadvancedUIData
        /// <summary>
        /// Derives the bound gateway flags from the raw gateway fields, writing backing fields so
        /// that no notices are raised and saving is not enabled. It only sets flags to true and
        /// never clears them.
        /// </summary>
        private void setupAdvancedUI()
        {
                                /**** General Settings ****/
            // Each pair sets one flag, as the flags' setters store them: usage 4 alone is auto
            // detect, profile usage 1 alone the server settings, and both together do not use.
            if ( _gatewayUsageMethod == 4 && _gatewayProfileUsageMethod != 1 )
            {
                _auto_detect = true;
            }
            if (_gatewayProfileUsageMethod == 1 && _gatewayUsageMethod != 4)
            {
                _use_rd_gateway_server_settings = true;
            }
            if (_gatewayUsageMethod == 4 && _gatewayProfileUsageMethod == 1)
            {
                _do_not_use_rd_gateway_server = true;
            }

                                /**** Settings ****/

            // ***** Credentials *****
            if (_gatewayCredentialsSource == 4 )
            {
                // Inverse of the gatewayCredentialsSourceIndex setter: sources 4, 0 and 1 become
                // indexes 0, 1 and 2; any other source leaves the index unchanged.
                _gatewayCredentialsSourceIndex = 0;
            }
            else if( _gatewayCredentialsSource == 0 )
            {
                _gatewayCredentialsSourceIndex = 1;
            }
            else if( _gatewayCredentialsSource == 1 )
            {
                _gatewayCredentialsSourceIndex = 2;
            }

            // ***** RD Gateway *****
            if( _use_rd_gateway_server_settings )
            {
                // Inverse of the bypass setter's table: with server settings, usage 2 means bypass
                // and usage 1 means no bypass.
                if( _gatewayUsageMethod == 2 )
                {
                    _bypass_RD_gateway_for_local_addresses = true;
                }
                else if( _gatewayUsageMethod == 1 )
                {
                    _bypass_RD_gateway_for_local_addresses = false;
                }
            }
            else if( !_use_rd_gateway_server_settings )
            {
                // Without server settings, usage 4 means bypass and usage 0 means no bypass; other
                // values leave the flag as it was.
                if( _gatewayUsageMethod == 0 )
                {
                    _bypass_RD_gateway_for_local_addresses = false;
                }
                else if( _gatewayUsageMethod == 4 )
                {
                    _bypass_RD_gateway_for_local_addresses = true;
                }
            }
        }
        #endregion

        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; bindings match on that string, so it has to
        /// equal the property's name.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscriber the event is null, and invoking it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region properties
        private bool _enableScreenResize;
        /// <summary>
        /// Follows use_multimon inversely; unlike most setters it does not call EnableSave.
        /// </summary>
        public bool enableScreenResize
        {
            get
            {
                return _enableScreenResize;
            }
            set
            {
                _enableScreenResize = value;
                NotifyPropertyChanged("enableScreenResize");
            }
        }

        private bool _use_multimon;
        public bool use_multimon
        {
            get
            {
                return _use_multimon;
            }
            set
            {
                // Using several monitors turns screen resizing off, and a single monitor turns it
                // on.
                if (value)
                {
                    enableScreenResize = false;
                }
                else
                {
                    enableScreenResize = true;
                }
                _use_multimon = value;
                NotifyPropertyChanged("use_multimon");
                EnableSave();
            }
        }
        /// <summary>
        /// Set directly or through desktop_selected_size; getConnectionFile writes it as
        /// desktopheight.
        /// </summary>
        public int desktopHeight
        {
            get
            {
                return _desktopHeight;
            }
            set
            {
                _desktopHeight = value;
                NotifyPropertyChanged("desktopHeight");
                EnableSave();
            }
        }
        public int desktopWidth
        {
            get
            {
                return _desktopWidth;
            }
            set
            {
                _desktopWidth = value;
                NotifyPropertyChanged("desktopWidth");
                EnableSave();
            }
        }
        public bool displayConnectionBar
        {
            get
            {
                return _displayConnectionBar;
            }
            set
            {
                _displayConnectionBar = value;
                NotifyPropertyChanged("displayConnectionBar");
                EnableSave();
            }
        }

        private string _username;
        public string username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                NotifyPropertyChanged("username");
                EnableSave();
            }
        }



        private string _full_address;
        public string full_address
        {
            get
            {
                return _full_address;
            }
            set
            {
                _full_address = value;
                NotifyPropertyChanged("full_address");
                EnableSave();
            }
        }
        /// <summary>
        /// desktop_selected_size sets 2 for fullscreen and 1 for a fixed size; the ini key is
        /// screen_mode_id and the .rdp key screen mode id.
        /// </summary>
        public int screen_mode_id
        {
            get
            {
                return _screen_mode_id;
            }
            set
            {
                _screen_mode_id = value;
                NotifyPropertyChanged("screen_mode_id");
                EnableSave();
            }
        }
        public int session_bpp_item
        {
            get
            {
                return _session_bpp_item;
            }
            set
            {
                // Every branch stores the index; any value outside 0 to 2 takes the 32-bit branch,
                // so an item of 7 is kept as 7 with session_bpp 32.
                switch (value)
                {
                    case 0:
                        _session_bpp_item = value;
                        // Goes through the session_bpp setter, so both properties raise notices
                        // and EnableSave runs twice.
                        session_bpp = 15;
                        break;
                    case 1:
                        _session_bpp_item = value;
                        session_bpp = 16;
                        break;
                    case 2:
                        _session_bpp_item = value;
                        session_bpp = 24;
                        break;
                    default:
                        _session_bpp_item = value;
                        session_bpp = 32;
                        break;
                }
                NotifyPropertyChanged("session_bpp_item");
                EnableSave();
            }
        }



        /// <summary>
        /// Assigning this directly leaves session_bpp_item unchanged; Load derives the index itself
        /// after reading the depth.
        /// </summary>
        public int session_bpp
        {
            get
            {
                return _session_bpp;
            }
            set
            {
                _session_bpp = value;
                NotifyPropertyChanged("session_bpp");
                EnableSave();
            }
        }
        /// <summary>
        /// Kept only in the ini profile; getConnectionFile does not write it.
        /// </summary>
        private string _winposstr;
        public string winposstr
        {
            get
            {
                return _winposstr;
            }
            set
            {
                _winposstr = value;
                NotifyPropertyChanged("winposstr");
                EnableSave();
            }
        }
        public int compression
        {
            get
            {
                return _compression;
            }
            set
            {
                _compression = value;
                NotifyPropertyChanged("compression");
                EnableSave();
            }
        }
        public int keyboardHook
        {
            get
            {
                return _keyboardHook;
            }
            set
            {
                _keyboardHook = value;
                NotifyPropertyChanged("keyboardHook");
                EnableSave();
            }
        }


        private int _audioCaptureMode;
        public int audioCaptureMode
        {
            get
            {
                return _audioCaptureMode;
            }
            set
            {
                _audioCaptureMode = value;
                NotifyPropertyChanged("audioCaptureMode");
                EnableSave();
            }
        }
        /// <summary>
        /// getConnectionFile reduces it to 0 or 1: 0 stays 0 and any other value writes 1.
        /// </summary>
        public int videoPlaybackMode
        {
            get
            {
                return _videoPlaybackMode;
            }
            set
            {
                _videoPlaybackMode = value;
                NotifyPropertyChanged("videoPlaybackMode");
                EnableSave();
            }
        }
        /// <summary>
        /// Any nonzero value adds usbdevicestoredirect with * to the .rdp file; 0 leaves that key
        /// out.
        /// </summary>
        public int usb_redirection
        {
            get
            {
                return _usb_redirection;
            }
            set
            {
                _usb_redirection = value;
                NotifyPropertyChanged("usb_redirection");
                EnableSave();
            }
        }
        public int pos_devices
        {
            get
            {
                return _pos_devices;
            }
            set
            {
                _pos_devices = value;
                NotifyPropertyChanged("pos_devices");
                EnableSave();
            }
        }
        public int directx
        {
            get
            {
                return _directx;
            }
            set
            {
                _directx = value;
                NotifyPropertyChanged("directx");
                EnableSave();
            }
        }
        private bool _isNotDetectAutomatically;
        /// <summary>
        /// Set by the connection_type setter, false only for type 6; it raises a notice but does
        /// not enable saving.
        /// </summary>
        public bool isNotDetectAutomatically
        {
            get
            {
                return _isNotDetectAutomatically;
            }
            set
            {
                _isNotDetectAutomatically = value;
                NotifyPropertyChanged("isNotDetectAutomatically");
            }
        }
        /// <summary>
        /// Choosing a type presets the visual flags and auto-detect values through their own
        /// setters, each of which enables saving.
        /// </summary>
        public int connection_type
        {
            get
            {
                return _connection_type;
            }
            set
            {
                // The notice fires before the field is stored, so a handler that reads
                // connection_type during the event sees the previous value.
                NotifyPropertyChanged("connection_type");
                _connection_type = value;
                // Type 6 turns network and bandwidth auto-detect on; this branch has no return, so
                // evaluation continues with the checks below.
                if (_connection_type == 6)
                {
                    enable_wallpaper = 1;
                    allow_desktop_composition = 0;
                    allow_font_smoothing = 0;
                    enable_full_window_drag = 1;
                    disable_menu_anims = 1;
                    disable_themes = 1;
                    bitmapCachePersistEnable = 1;

                    networkAutoDetect = 1;
                    bandwidthAutoDetect = 1;
                    isNotDetectAutomatically = false;
                }
                else
                {
                    // Every type other than 6 turns auto-detect off.
                    isNotDetectAutomatically = true;
                    networkAutoDetect = 0;
                    bandwidthAutoDetect = 0;
                }
                // Types 4 and 5 set every visual flag to 1 and stop here.
                if (_connection_type == 4 || _connection_type == 5)
                {
                    enable_wallpaper = 1;
                    allow_desktop_composition = 1;
                    allow_font_smoothing = 1;
                    enable_full_window_drag = 1;
                    disable_menu_anims = 1;
                    disable_themes = 1;
                    bitmapCachePersistEnable = 1;
                    return;
                }
                // Type 3 lands here: wallpaper, font smoothing, window drag and menu animations go
                // to 0, while composition, themes and the bitmap cache stay at 1.
                if (_connection_type == 3 || _connection_type == 4)
                {
                    enable_wallpaper = 0;
                    allow_font_smoothing = 0;
                    allow_desktop_composition = 1;
                    enable_full_window_drag = 0;
                    disable_menu_anims = 0;
                    disable_themes = 1;
                    bitmapCachePersistEnable = 1;
                    return;
                }
                // Type 2 matches the final block except that disable_themes is 1.
                if (_connection_type == 2)
                {
                    enable_wallpaper = 0;
                    allow_font_smoothing = 0;
                    allow_desktop_composition = 0;
                    enable_full_window_drag = 0;
                    disable_menu_anims = 0;
                    disable_themes = 1;
                    bitmapCachePersistEnable = 1;
                    return;
                }
                // Reached by every type that no branch above returned on, such as 0, 1, 6 or an
                // out-of-range number: all visual flags become 0 except the bitmap cache.
                enable_wallpaper = 0;
                allow_font_smoothing = 0;
                allow_desktop_composition = 0;
                enable_full_window_drag = 0;
                disable_menu_anims = 0;
                disable_themes = 0;
                bitmapCachePersistEnable = 1;
            }
        }
        private int _networkAutoDetect;
        /// <summary>
        /// Set to 1 only by connection type 6 in the connection_type setter; Load and setdefaults
        /// assign it after connection_type, so their value wins.
        /// </summary>
        public int networkAutoDetect
        {
            get
            {
                return _networkAutoDetect;
            }
            set
            {
                _networkAutoDetect = value;
                NotifyPropertyChanged("networkAutoDetect");
                EnableSave();
            }
        }
        private int _bandwidthAutoDetect;
        public int bandwidthAutoDetect
        {
            get
            {
                return _bandwidthAutoDetect;
            }
            set
            {
                _bandwidthAutoDetect = value;
                NotifyPropertyChanged("bandwidthAutoDetect");
                EnableSave();
            }
        }
        private int _enableWorkspaceReconnect;
        public int enableWorkspaceReconnect
        {
            get
            {
                return _enableWorkspaceReconnect;
            }
            set
            {
                _enableWorkspaceReconnect = value;
                NotifyPropertyChanged("enableWorkspaceReconnect");
                EnableSave();
            }
        }
        /// <summary>
        /// Enable-style flag; write and getConnectionFile both invert it into disable wallpaper.
        /// </summary>
        public int enable_wallpaper
        {
            get
            {
                return _enable_wallpaper;
            }
            set
            {
                _enable_wallpaper = value;
                NotifyPropertyChanged("enable_wallpaper");
                EnableSave();
            }
        }
        public int allow_font_smoothing
        {
            get
            {
                return _allow_font_smoothing;
            }
            set
            {
                _allow_font_smoothing = value;
                NotifyPropertyChanged("allow_font_smoothing");
                EnableSave();
            }
        }
        public int allow_desktop_composition
        {
            get
            {
                return _allow_desktop_composition;
            }
            set
            {
                _allow_desktop_composition = value;
                NotifyPropertyChanged("allow_desktop_composition");
                EnableSave();
            }
        }
        public int enable_full_window_drag
        {
            get
            {
                return _enable_full_window_drag;
            }
            set
            {
                _enable_full_window_drag = value;
                NotifyPropertyChanged("enable_full_window_drag");
                EnableSave();
            }
        }
        /// <summary>
        /// getConnectionFile writes its inverse, so a 1 here writes disable menu anims as 0, while
        /// write stores it unchanged.
        /// </summary>
        public int disable_menu_anims
        {
            get
            {
                return _disable_menu_anims;
            }
            set
            {
                _disable_menu_anims = value;
                NotifyPropertyChanged("disable_menu_anims");
                EnableSave();
            }
        }
        public int disable_themes
        {
            get
            {
                return _disable_themes;
            }
            set
            {
                _disable_themes = value;
                NotifyPropertyChanged("disable_themes");
                EnableSave();
            }
        }
        public int disable_cursor_setting
        {
            get
            {
                return _disable_cursor_setting;
            }
            set
            {
                _disable_cursor_setting = value;
                NotifyPropertyChanged("disable_cursor_setting");
                EnableSave();
            }
        }
        /// <summary>
        /// Every connection type leaves it at 1; only Load or setdefaults can set 0.
        /// </summary>
        public int bitmapCachePersistEnable
        {
            get
            {
                return _bitmapCachePersistEnable;
            }
            set
            {
                _bitmapCachePersistEnable = value;
                NotifyPropertyChanged("bitmapCachePersistEnable");
                EnableSave();
            }
        }
        private int _disable_cursor_setting = 0;
        private int _desktop_selected_size;
        /// <summary>
        /// Index into resolutions; setting it rewrites the desktop size and screen mode through
        /// their setters. An index outside the list throws.
        /// </summary>
        public int desktop_selected_size
        {
            get
            {
                return _desktop_selected_size;
            }
            set
            {
                _desktop_selected_size = value;
                // Case-insensitive match against the localized fullscreen label that
                // setResolutions appends.
                if (resolutions[value].ToLower().Equals(Properties.Resources.ComboItem_Resolution_fullscreen.ToLower()))
                {
                    // Fullscreen takes the primary screen size, for example 1920 by 1080 on such a
                    // display.
                    Rectangle r = Screen.PrimaryScreen.Bounds;
                    desktopHeight = r.Height;
                    desktopWidth = r.Width;
                    screen_mode_id = 2;
                }
                else
                {
                    // "1280x720" splits into width 1280 and height 720; an entry without an x
                    // leaves no second part and the index throws.
                    String[] splitRes = resolutions[value].Split('x');
                    desktopHeight = Int32.Parse(splitRes[1]);
                    desktopWidth = Int32.Parse(splitRes[0]);

                    screen_mode_id = 1;
                }
                NotifyPropertyChanged("desktop_selected_size");
                EnableSave();
            }
        }


        /// <summary>
        /// Replaces the list with every width and height the current display reports. No fullscreen
        /// label is appended, so the fullscreen branch of desktop_selected_size matches no entry of
        /// this list.
        /// </summary>
        public void setResolutionsDynamic()
        {
            DEVMODE vDevMode = new DEVMODE();
            int i = 0;
            resolutions = new List<string>();
            // Mode numbers start at 0 and rise until the call returns false; every call overwrites
            // the same struct.
            while (EnumDisplaySettings(null, i, ref vDevMode))
            {
                resolutions.Add(vDevMode.dmPelsWidth.ToString() + "x" + vDevMode.dmPelsHeight.ToString());
                i++;
            }
            // Modes that differ only in colour depth or refresh rate give the same text, for
            // example 1920x1080 at 60 and at 144 Hz, and Distinct keeps one of them.
            resolutions = resolutions.Distinct().ToList( );

        }

        private List<string> _resolutions;
        /// <summary>
        /// Replacing the list enables saving but does not re-select desktop_selected_size, so the
        /// stored index then refers to the new list.
        /// </summary>
        public List<string> resolutions
        {
            get
            {
                return _resolutions;
            }
            set
            {
                _resolutions = value;
                NotifyPropertyChanged("resolutions");
                EnableSave();
            }
        }


        private int _audioMode;
        public int audioMode
        {
            get
            {
                return _audioMode;
            }
            set
            {
                _audioMode = value;
                NotifyPropertyChanged("audioMode");
                EnableSave();
            }
        }
        public int redirectPrinters
        {
            get
            {
                return _redirectPrinters;
            }
            set
            {
                _redirectPrinters = value;
                NotifyPropertyChanged("redirectPrinters");
                EnableSave();
            }
        }
        public int redirectComPorts
        {
            get
            {
                return _redirectComPorts;
            }
            set
            {
                _redirectComPorts = value;
                NotifyPropertyChanged("redirectComPorts");
                EnableSave();
            }
        }
        public int redirectSmartCards
        {
            get
            {
                return _redirectSmartCards;
            }
            set
            {
                _redirectSmartCards = value;
                NotifyPropertyChanged("redirectSmartCards");
                EnableSave();
            }
        }
        public int redirectClipBoards
        {
            get
            {
                return _redirectClipBoards;
            }
            set
            {
                _redirectClipBoards = value;
                NotifyPropertyChanged("redirectClipBoards");
                EnableSave();
            }
        }
        public int autoReconnection_enabled
        {
            get
            {
                return _autoReconnection_enabled;
            }
            set
            {
                _autoReconnection_enabled = value;
                NotifyPropertyChanged("autoReconnection_enabled");
                EnableSave();
            }
        }

        public int authentication_level
        {
            get
            {
                return _authentication_level;
            }
            set
            {
                _authentication_level = value;
                NotifyPropertyChanged("authentication_level");
                EnableSave();
            }
        }
        /// <summary>
        /// Named values for authentication_level with display text in DescriptionAttribute; the
        /// numbers are the ones Load reads and getConnectionFile writes.
        /// </summary>
        public enum auth_level
        {
            [System.ComponentModel.DescriptionAttribute("Connect and don't warn me")]
            connect_and_do_not_warn = 0,
            [System.ComponentModel.DescriptionAttribute("Do not connect")]
            do_not_connect = 1,
            [System.ComponentModel.DescriptionAttribute("Warn me")]
            warn_me = 2
        }


        private int _prompt_for_credentials;
        /// <summary>
        /// Raises a notice but does not enable saving.
        /// </summary>
        public int prompt_for_credentials
        {
            get
            {
                return _prompt_for_credentials;
            }
            set
            {
                _prompt_for_credentials = value;
                NotifyPropertyChanged("prompt_for_credentials");
            }
        }
        public int negotiate_security_layer
        {
            get
            {
                return _negotiate_security_layer;
            }
            set
            {
                _negotiate_security_layer = value;
                NotifyPropertyChanged("negotiate_security_layer");
                EnableSave();
            }
        }

        private int _remoteApplicationMode;
        /// <summary>
        /// No key in Load reads it, so it stays 0 unless set elsewhere; write and getConnectionFile
        /// both emit it.
        /// </summary>
        public int remoteApplicationMode
        {
            get
            {
                return _remoteApplicationMode;
            }
            set
            {
                _remoteApplicationMode = value;
                NotifyPropertyChanged("remoteApplicationMode");
            }
        }


        public string alternate_shell
        {
            get
            {
                return _alternate_shell;
            }
            set
            {
                _alternate_shell = value;
                NotifyPropertyChanged("alternate_shell");
                EnableSave();
            }
        }

        private bool _startShellOnConnect;
        /// <summary>
        /// Decides whether getConnectionFile writes alternate_shell and shell_working_directory or
        /// blanks them; the ini keeps both values either way.
        /// </summary>
        public bool startShellOnConnect
        {
            get
            {
                return _startShellOnConnect;
            }
            set
            {
                _startShellOnConnect = value;
                NotifyPropertyChanged("startShellOnConnect");
                EnableSave();
            }
        }
        public string shell_working_directory
        {
            get
            {
                return _shell_working_directory;
            }
            set
            {
                _shell_working_directory = value;
                NotifyPropertyChanged("shell_working_directory");
                EnableSave();
            }
        }
        public string gatewayHostName
        {
            get
            {
                return _gatewayHostName;
            }
            set
            {
                _gatewayHostName = value;
                NotifyPropertyChanged("gatewayHostName");
                EnableSave();
            }
        }

        private bool _auto_detect;
        /// <summary>
        /// Turning it on sets usage 4 and profile usage 0; turning it off leaves the raw fields and
        /// the other two flags as they were.
        /// </summary>
        public bool auto_detect
        {
            get
            {
                return _auto_detect;
            }
            set
            {
                _auto_detect = value;
                if (value == true)
                {
                    _gatewayUsageMethod = 4;
                    _gatewayProfileUsageMethod = 0;
                }
                NotifyPropertyChanged("auto_detect");
                EnableSave();
            }
        }

        private bool _use_rd_gateway_server_settings;
        /// <summary>
        /// Turning it on sets usage 2 and profile usage 1, the bypass form; the bypass setter reads
        /// this flag, so it has to be set before the bypass flag.
        /// </summary>
        public bool use_rd_gateway_server_settings
        {
            get
            {
                return _use_rd_gateway_server_settings;
            }
            set
            {
                _use_rd_gateway_server_settings = value;
                if (value == true)
                {
                    _gatewayUsageMethod = 2;
                    _gatewayProfileUsageMethod = 1;
                }
                NotifyPropertyChanged("use_rd_gateway_server_settings");
                EnableSave();
            }
        }

        private bool _do_not_use_rd_gateway_server;
        /// <summary>
        /// Turning it on sets usage 4 and profile usage 1, the pair setupAdvancedUI reads as do not
        /// use.
        /// </summary>
        public bool do_not_use_rd_gateway_server
        {
            get
            {
                return _do_not_use_rd_gateway_server;
            }
            set
            {
                _do_not_use_rd_gateway_server = value;
                if (value == true)
                {
                    _gatewayUsageMethod = 4;
                    _gatewayProfileUsageMethod = 1;
                }
                NotifyPropertyChanged("do_not_use_rd_gateway_server");
                EnableSave();
            }
        }

        private bool _bypass_RD_gateway_for_local_addresses;
        /// <summary>
        /// Recomputes the raw usage value from this flag and use_rd_gateway_server_settings;
        /// profile usage is left alone.
        /// </summary>
        public bool bypass_RD_gateway_for_local_addresses
        {
            get
            {
                return _bypass_RD_gateway_for_local_addresses;
            }
            set
            {
                _bypass_RD_gateway_for_local_addresses = value;

                // Inverse of setupAdvancedUI: bypass with server settings gives 2, bypass without
                // gives 4, no bypass with server settings gives 1, and no bypass without gives 0.
                if (_bypass_RD_gateway_for_local_addresses == true && _use_rd_gateway_server_settings == true)
                {
                    _gatewayUsageMethod = 2;
                }
                else if (_bypass_RD_gateway_for_local_addresses == true && _use_rd_gateway_server_settings == false)
                {
                    _gatewayUsageMethod = 4;
                }
                else if (_bypass_RD_gateway_for_local_addresses == false && _use_rd_gateway_server_settings == true)
                {
                    _gatewayUsageMethod = 1;
                }
                else if (_bypass_RD_gateway_for_local_addresses == false && _use_rd_gateway_server_settings == false)
                {
                    _gatewayUsageMethod = 0;
                }

                NotifyPropertyChanged("bypass_RD_gateway_for_local_addresses");
                EnableSave();
            }
        }

        /// <summary>
        /// Raw value as stored in the ini and .rdp files; the setter raises no notice, so the bound
        /// flags follow it only through setupAdvancedUI.
        /// </summary>
        public int gatewayUsageMethod
        {
            get
            {
                return _gatewayUsageMethod;
            }
            set
            {
                _gatewayUsageMethod = value;
            }
        }

        /// <summary>
        /// Raw source value; the bound index follows it only through setupAdvancedUI, since this
        /// setter raises no notice.
        /// </summary>
        public int gatewayCredentialsSource
        {
            get
            {
                return _gatewayCredentialsSource;
            }
            set
            {
                _gatewayCredentialsSource = value;
            }
        }

        private int _gatewayCredentialsSourceIndex;
        /// <summary>
        /// Indexes 0, 1 and 2 store sources 4, 0 and 1; any other index is kept but leaves the
        /// source unchanged.
        /// </summary>
        public int gatewayCredentialsSourceIndex
        {
            get
            {
                return _gatewayCredentialsSourceIndex;
            }
            set
            {
                if (value == 0)
                {
                    _gatewayCredentialsSource = 4;
                }
                else if (value == 1)
                {
                    _gatewayCredentialsSource = 0;
                }
                else if (value == 2)
                {
                    _gatewayCredentialsSource = 1;
                }

                _gatewayCredentialsSourceIndex = value;
                NotifyPropertyChanged("gatewayCredentialsSourceIndex");
                EnableSave();
            }
        }

        private int _gatewayProfileUsageMethod;
        /// <summary>
        /// Together with gatewayUsageMethod this picks which gateway flag setupAdvancedUI sets on
        /// the next load.
        /// </summary>
        public int gatewayProfileUsageMethod
        {
            get
            {
                return _gatewayProfileUsageMethod;
            }
            set
            {
                _gatewayProfileUsageMethod = value;
                NotifyPropertyChanged("gatewayProfileUsageMethod");
                EnableSave();
            }
        }
        private int _promptCredentialOnce;
        /// <summary>
        /// Load falls back to 1 for a missing key, while setdefaults uses 0.
        /// </summary>
        public int promptCredentialOnce
        {
            get
            {
                return _promptCredentialOnce;
            }
            set
            {
                _promptCredentialOnce = value;
                NotifyPropertyChanged("promptCredentialOnce");
                EnableSave();
            }
        }
        private int _use_redirection_server_name;
        /// <summary>
        /// Raises a notice only; saving is not enabled.
        /// </summary>
        public int use_redirection_server_name
        {
            get
            {
                return _use_redirection_server_name;
            }
            set
            {
                _use_redirection_server_name = value;
                NotifyPropertyChanged("use_redirection_server_name");
            }
        }
        private int _rdgiskdcProxy;
        /// <summary>
        /// Kept only in the ini; getConnectionFile writes neither this nor kdcProxyName.
        /// </summary>
        public int rdgiskdcProxy
        {
            get
            {
                return _rdgiskdcProxy;
            }
            set
            {
                _rdgiskdcProxy = value;
                NotifyPropertyChanged("rdgiskdcproxy");
            }
        }
        private string _kdcProxyName;
        public string kdcProxyName
        {
            get
            {
                return _kdcProxyName;
            }
            set
            {
                _kdcProxyName = value;
                NotifyPropertyChanged("kdcProxyName");
            }
        }

        private string _connectionName;
        /// <summary>
        /// One of the two values saveEnabled requires; Load takes it from the section name, while
        /// write names the section from its own argument.
        /// </summary>
        public string connectionName
        {
            get
            {
                return _connectionName;
            }
            set
            {
                _connectionName = value;
                NotifyPropertyChanged("connectionName");
                EnableSave();
            }
        }

        /// <summary>
        /// The RDP client that a launch starts, from the key protocol_exe the shell adds to the ini.
        /// </summary>
        public string protocol_exe { get; set; } = "mstsc.exe";

        private ConnectionOptions _expandedOptions;
        /// <summary>
        /// Raises a notice only; saving is not enabled.
        /// </summary>
        public ConnectionOptions expandedOptions
        {
            get
            {
                return _expandedOptions;
            }
            set
            {
                _expandedOptions = value;
                NotifyPropertyChanged("expandedOptions");
            }
        }

        bool _autoLaunch;
        /// <summary>
        /// Kept only in the ini, like WaitForNetwork, WaitForInternet and persistent;
        /// getConnectionFile writes none of them.
        /// </summary>
        public bool autoLaunch
        {
            get
            {
                return _autoLaunch;
            }
            set
            {
                _autoLaunch = value;
                NotifyPropertyChanged("autoLaunch");
                EnableSave();
            }
        }

        bool _waitForNetwork;
        public bool WaitForNetwork
        {
            get
            {
                return _waitForNetwork;
            }
            set
            {
                _waitForNetwork = value;
                NotifyPropertyChanged("WaitForNetwork");
                EnableSave();
            }
        }

        bool _waitForInternet;
        public bool WaitForInternet
        {
            get
            {
                return _waitForInternet;
            }
            set
            {
                _waitForInternet = value;
                NotifyPropertyChanged("WaitForInternet");
                EnableSave();
            }
        }

        bool _persistent;
        public bool persistent
        {
            get
            {
                return _persistent;
            }
            set
            {
                _persistent = value;
                NotifyPropertyChanged("persistent");
                EnableSave();
            }
        }

        int _exitAction;
        /// <summary>
        /// Integer kept only in the ini; write stores the backing field.
        /// </summary>
        public int exitAction
        {
            get
            {
                return _exitAction;
            }
            set
            {
                _exitAction = value;
                NotifyPropertyChanged("exitAction");
                EnableSave();
            }
        }

        public bool redirectDrives
        {
            get
            {
                return _redirectDrives;
            }
            set
            {
                _redirectDrives = value;
                NotifyPropertyChanged("redirectDrives");
                EnableSave();
            }
        }

        public bool redirectDevices
        {
            get
            {
                return _redirectDevices;
            }
            set
            {
                _redirectDevices = value;
                NotifyPropertyChanged("redirectDevices");
                EnableSave();
            }
        }


        public ObservableCollection<CustomOption> CustomCollection
        {
            get { return _CustomCollection; }
            set { _CustomCollection = value; }
        }





        #endregion


        #region setResolutions
        /// <summary>
        /// Builds the list of fixed sizes that fit the primary screen's width, ends it with the
        /// fullscreen label, and selects that label.
        /// </summary>
        private void setResolutions()
        {
            resolutions = new List<string>();
            Rectangle r = Screen.PrimaryScreen.Bounds;
            int width = r.Width;
            // Only the width is compared; for a screen 1366 pixels wide the list holds seven
            // sizes, 640x480 through 1280x1024, followed by fullscreen.
            if (width >= 640)
            {
                resolutions.Add("640x480");
            }
            if (width >= 800)
            {
                resolutions.Add("800x600");
            }
            if (width >= 1024)
            {
                resolutions.Add("1024x768");
            }

            // A portrait size, added once the width reaches 1080 even though its height is 1920.
            if (width >= 1080)
            {
                resolutions.Add("1080x1920");
            }
            if (width >= 1280)
            {
                resolutions.Add("1280x720");
                resolutions.Add("1280x768");
                resolutions.Add("1280x1024");
            }
            if (width >= 1440)
            {
                resolutions.Add("1440x900");
                resolutions.Add("1440x1050");
            }
            if (width >= 1600)
            {
                resolutions.Add("1600x1200");
            }
            if (width >= 1680)
            {
                resolutions.Add("1680x1050");
            }
            if (width >= 1920)
            {
                resolutions.Add("1920x1080");
                resolutions.Add("1920x1200");
            }
            if (width >= 2048)
            {
                resolutions.Add("2048x1536");
            }
            if (width >= 2560)
            {
               resolutions.Add("2560x1440");
                resolutions.Add("2560x1600");
            }
            // this adds one last item in the list, to represent fullscreen
            resolutions.Add(Properties.Resources.ComboItem_Resolution_fullscreen);
            // Selects the fullscreen entry, whose setter sets the desktop size to the screen
            // bounds and screen_mode_id to 2.
            desktop_selected_size = resolutions.Count - 1;
        }
        #endregion
        #region saving settings
        /// <summary>
        /// Gate for saving: any requested value is forced to false while connectionName or
        /// full_address is null, empty or whitespace.
        /// </summary>
        public bool saveEnabled
        {
            get
            {
                return _saveEnabled;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(connectionName) && !string.IsNullOrWhiteSpace(full_address))
                {
                    _saveEnabled = value;
                }
                else
                {
                    _saveEnabled = false;
                }
                NotifyPropertyChanged("saveEnabled");
            }
        }


        private bool _saveEnabled = false;
        /// <summary>
        /// Called from most setters; it goes through saveEnabled so the name and address check
        /// applies each time.
        /// </summary>
        private void EnableSave()
        {
            saveEnabled = true;
        }
        #endregion
        #region setmyforms and formconnectserver
        /// <summary>
        /// Writes the current settings as an .rdp file in the temp folder and returns its path.
        /// Keys use .rdp names, and several flags are translated on the way. Any exception is
        /// caught, so the returned path may name a file that was only partly written or not
        /// written.
        /// </summary>
        public string getConnectionFile(string rdp_connectionName)
        {
            string connectionFile = "";
            try
            {
                // Spaces become underscores: "Office PC" gives Office_PC.rdp under the temp path.
                connectionFile = Path.GetTempPath() + "\\" + (rdp_connectionName + ".rdp").Replace(" ", "_");

                // Passing false overwrites any existing file of that name.
                using (StreamWriter outputFile = new StreamWriter(connectionFile, false))
                {
                    outputFile.WriteLine(concatOption("screen mode id", "i", screen_mode_id));
                    // Booleans become 1 or 0 to fit the i type.
                    outputFile.WriteLine(concatOption("use multimon", "i", use_multimon ? "1" : "0"));
                    outputFile.WriteLine(concatOption("desktopwidth", "i", desktopWidth));
                    outputFile.WriteLine(concatOption("desktopheight", "i", desktopHeight));
                    outputFile.WriteLine(concatOption("session bpp", "i", session_bpp));
                    outputFile.WriteLine(concatOption("compression", "i", compression));
                    outputFile.WriteLine(concatOption("username", "s", username));
                    outputFile.WriteLine(concatOption("keyboardhook", "i", keyboardHook));
                    outputFile.WriteLine(concatOption("audiocapturemode", "i", audioCaptureMode));
                    outputFile.WriteLine(concatOption("videoplaybackmode", "i", (videoPlaybackMode == 0) ? "0" : "1"));
                    // A stored 5 writes connection type:i:6.
                    outputFile.WriteLine(concatOption("connection type", "i", (connection_type + 1)));
                    outputFile.WriteLine(concatOption("displayconnectionbar", "i", (displayConnectionBar) ? "1" : "0"));
                    // enable_wallpaper 1 writes disable wallpaper:i:0.
                    outputFile.WriteLine(concatOption("disable wallpaper", "i", (enable_wallpaper == 0) ? "1" : "0"));
                    outputFile.WriteLine(concatOption("allow font smoothing", "i", allow_font_smoothing));
                    outputFile.WriteLine(concatOption("allow desktop composition", "i", allow_desktop_composition));
                    outputFile.WriteLine(concatOption("disable full window drag", "i", (enable_full_window_drag == 0) ? "1" : "0"));
                    // Unlike the ini, menu animations and themes are inverted here: a stored 1
                    // writes 0.
                    outputFile.WriteLine(concatOption("disable menu anims", "i", (disable_menu_anims == 0) ? "1" : "0"));
                    outputFile.WriteLine(concatOption("disable themes", "i", (disable_themes == 0) ? "1" : "0"));
                    outputFile.WriteLine(concatOption("disable cursor setting", "i", disable_cursor_setting));

                    outputFile.WriteLine(concatOption("bitmapcachepersistenable", "i", bitmapCachePersistEnable));
                    outputFile.WriteLine(concatOption("full address", "s", full_address));
                    outputFile.WriteLine(concatOption("audiomode", "i", audioMode));
                    outputFile.WriteLine(concatOption("redirectprinters", "i", redirectPrinters));
                    outputFile.WriteLine(concatOption("redirectcomports", "i", redirectComPorts));
                    outputFile.WriteLine(concatOption("redirectsmartcards", "i", redirectSmartCards));
                    // The .rdp key is redirectclipboard, singular, while the ini key is
                    // redirectclipboards.
                    outputFile.WriteLine(concatOption("redirectclipboard", "i", redirectClipBoards));
                    outputFile.WriteLine(concatOption("redirectposdevices", "i", pos_devices));
                    outputFile.WriteLine(concatOption("redirectdirectx", "i", directx));

                    outputFile.WriteLine(concatOption("autoreconnection enabled", "i", autoReconnection_enabled));
                    outputFile.WriteLine(concatOption("authentication level", "i", authentication_level));

                    outputFile.WriteLine(concatOption("prompt for credentials", "i", prompt_for_credentials));
                    outputFile.WriteLine(concatOption("negotiate security layer", "i", negotiate_security_layer));

                    outputFile.WriteLine(concatOption("remoteapplicationmode", "i", remoteApplicationMode));

                    // Shell values go out only when startShellOnConnect is set; otherwise the
                    // empty values make concatOption return an empty string and a blank line takes
                    // their place.
                    if (startShellOnConnect)
                    {
                        outputFile.WriteLine(concatOption("alternate shell", "s", alternate_shell));
                        outputFile.WriteLine(concatOption("shell working directory", "s", shell_working_directory));
                    }
                    else
                    {
                        outputFile.WriteLine(concatOption("alternate shell", "s", ""));
                        outputFile.WriteLine(concatOption("shell working directory", "s", ""));
                    }
                    outputFile.WriteLine(concatOption("gatewayhostname", "s", gatewayHostName));
                    outputFile.WriteLine(concatOption("gatewayusagemethod", "i", gatewayUsageMethod));
                    outputFile.WriteLine(concatOption("gatewaycredentialssource", "i", gatewayCredentialsSource));
                    outputFile.WriteLine(concatOption("gatewayprofileusagemethod", "i", gatewayProfileUsageMethod));

                    outputFile.WriteLine(concatOption("promptcredentialonce", "i", promptCredentialOnce));
                    outputFile.WriteLine(concatOption("use redirection server name", "i", use_redirection_server_name));

                    // * redirects every drive; when the flag is false the empty value makes
                    // concatOption return an empty string, leaving a blank line.
                    outputFile.WriteLine(concatOption("drivestoredirect", "s", (redirectDrives) ? "*" : ""));
                    outputFile.WriteLine(concatOption("devicestoredirect", "s", (redirectDevices) ? "*" : ""));
                    if (usb_redirection != 0)
                    {
                        outputFile.WriteLine(concatOption("usbdevicestoredirect", "s", "*"));
                    }
                    outputFile.WriteLine(concatOption("networkautodetect", "i", networkAutoDetect));
                    outputFile.WriteLine(concatOption("bandwidthautodetect", "i", bandwidthAutoDetect));


                    // Custom options follow the built-in keys, each as keyString:typeString:valueString,
                    // the same order that write uses in the profile.
                    foreach (CustomOption cu in _CustomCollection)
                    {
                        // An option with an empty value produces a blank line.
                        outputFile.WriteLine(concatOption(cu.keyString, cu.typeString, cu.valueString));
                    }
                }


            }
            catch (Exception e)
            {

            }
            // Returns the computed path even when writing failed part way.
            return connectionFile;
        }

        /// <summary>
        /// Builds one .rdp line in key:type:value form, with i for integers and s for strings:
        /// ("desktopwidth", "i", 1280) gives "desktopwidth:i:1280". A null value or one whose text
        /// is empty yields an empty string, so the caller writes a blank line and the key is left
        /// out.
        /// </summary>
        public string concatOption(string key, string option_type, object option_value)
        {
            if (option_value == null || option_value.ToString().Length == 0)
            {
                return "";
            }
            return key + ":" + option_type + ":" + option_value.ToString();

        }
        #endregion
        #region saving custom
        /// <summary>
        /// Saves the profile as one ini section named by name; each CustomOption becomes a numbered
        /// customoption key. Exceptions are caught and dropped, so the caller receives no sign of a
        /// failed save.
        /// </summary>
        public void write(string ini_path, string name)
        {
            try
            {
                KRegParser kw = new KRegParser();
                KIniSection n = new KIniSection();
                n.SetSectionName(name);
                // bool.ToString gives True or False, which Load compares case-insensitively.
                n.AddKeyValue("use multimon", use_multimon.ToString());
                n.AddKeyValue("desktopheight", desktopHeight.ToString());
                n.AddKeyValue("desktopwidth", desktopWidth.ToString());
                n.AddKeyValue("displayconnectionbar", displayConnectionBar.ToString());
                n.AddKeyValue("username", username);
                // full_address is stored under hostname, the key Load reads it from.
                n.AddKeyValue("hostname", full_address);
                n.AddKeyValue("session bpp", session_bpp.ToString());
                n.AddKeyValue("winposstr", winposstr);
                n.AddKeyValue("compression", compression.ToString());
                n.AddKeyValue("keyboardhook", keyboardHook.ToString());
                n.AddKeyValue("audiocapturemode", audioCaptureMode.ToString());
                n.AddKeyValue("videoplaybackmode", videoPlaybackMode.ToString());
                // Stored raw; only getConnectionFile adds one.
                n.AddKeyValue("connection type", connection_type.ToString());
                n.AddKeyValue("networkautodetect", networkAutoDetect.ToString());

                n.AddKeyValue("bandwidthautodetect", bandwidthAutoDetect.ToString());
                n.AddKeyValue("enableworkspacereconnect", enableWorkspaceReconnect.ToString());
                // Inverted the same way Load reads it back.
                n.AddKeyValue("disable wallpaper", (enable_wallpaper == 0) ? "1" : "0");


                n.AddKeyValue("allow font smoothing", allow_font_smoothing.ToString());
                n.AddKeyValue("allow desktop composition", allow_desktop_composition.ToString());
                n.AddKeyValue("disable full window drag", (enable_full_window_drag == 0) ? "1" : "0");
                // Stored as it is; Load reads it back without inversion.
                n.AddKeyValue("disable menu anims", disable_menu_anims.ToString());
                n.AddKeyValue("disable themes", disable_themes.ToString());
                n.AddKeyValue("disable cursor setting", disable_cursor_setting.ToString());

                n.AddKeyValue("bitmapcachepersistenable", bitmapCachePersistEnable.ToString());
                n.AddKeyValue("audiomode", audioMode.ToString());
                n.AddKeyValue("redirectprinters", redirectPrinters.ToString());
                n.AddKeyValue("redirectcomports", redirectComPorts.ToString());
                n.AddKeyValue("redirectsmartcards", redirectSmartCards.ToString());
                n.AddKeyValue("redirectclipboards", redirectClipBoards.ToString());

                n.AddKeyValue("autoreconnection enabled", autoReconnection_enabled.ToString());
                n.AddKeyValue("authentication level", authentication_level.ToString());
                n.AddKeyValue("prompt for credentials", prompt_for_credentials.ToString());
                n.AddKeyValue("negotiate security layer", negotiate_security_layer.ToString());

                n.AddKeyValue("remoteapplicationmode", remoteApplicationMode.ToString());
                n.AddKeyValue("alternate shell", alternate_shell);
                n.AddKeyValue("startshellonconnect", startShellOnConnect.ToString());
                n.AddKeyValue("shell working directory", shell_working_directory);

                n.AddKeyValue("gatewayhostname", gatewayHostName);
                n.AddKeyValue("gatewayusagemethod", gatewayUsageMethod.ToString());
                n.AddKeyValue("gatewaycredentialssource", gatewayCredentialsSource.ToString());
                n.AddKeyValue("gatewayprofileusagemethod", gatewayProfileUsageMethod.ToString());
                n.AddKeyValue("promptcredentialonce", promptCredentialOnce.ToString());
                n.AddKeyValue("use redirection server name", use_redirection_server_name.ToString());
                n.AddKeyValue("rdgiskdcproxy", rdgiskdcProxy.ToString());
                n.AddKeyValue("kdcproxyname", kdcProxyName);
                n.AddKeyValue("autolaunch", autoLaunch.ToString());

                n.AddKeyValue("WaitForNetwork", WaitForNetwork.ToString());
                n.AddKeyValue("WaitForInternet", WaitForInternet.ToString());
                n.AddKeyValue("persistent", persistent.ToString());
                n.AddKeyValue("exitAction", _exitAction.ToString());

                n.AddKeyValue("redirectdrives", redirectDrives.ToString());
                n.AddKeyValue("redirectdevices", redirectDevices.ToString());
                n.AddKeyValue("videoplaybackmode", videoPlaybackMode.ToString());
                n.AddKeyValue("usbredirection", usb_redirection.ToString());
                // Stored under screen_mode_id, the name Load reads.
                n.AddKeyValue("screen_mode_id", screen_mode_id.ToString());

                n.AddKeyValue("redirectposdevices", pos_devices.ToString());
                n.AddKeyValue("redirectdirectx", directx.ToString());

                // Numbering starts at 1, so the first option is customoption1, the next
                // customoption2.
                int count = 1;
                string keyName;
                string value = null;


                foreach (CustomOption op in _CustomCollection)
                {
                    keyName = string.Format("customoption{0}", count);
                    count++;
                    // For example key desktopscalefactor, type i and value 100 give
                    // "desktopscalefactor:i:100", which Load splits back into three parts.
                    value = op.keyString + ":" + op.typeString + ":" + op.valueString;
                    n.AddKeyValue(keyName, value);
                }
                // The finished section is handed to the parser to write to ini_path.
                kw.writeToFileCustom(ini_path, false, n);

            }
            catch (Exception e)
            {

            }
        }
        #endregion

    }
}
