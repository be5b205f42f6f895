using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;
using Thinshell_Three;
using Thinshell_Three.Properties;

namespace CShellApp
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bound views can refresh. In this class only the UI,
    /// behaviors and citrixExitAction setters raise PropertyChanged themselves;
    /// UpdateCurrentSettings also raises it once with an empty name after a file import.
    /// </summary>
    public class settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Picks the base key that openBaseKey returns. Every registry call in this class passes
        /// localMachine, so all reads and writes happen under HKEY_LOCAL_MACHINE and need matching
        /// access rights.
        /// </summary>
        public enum regHive {localMachine, currentUser};

        /// <summary>
        /// Backing store for cynoTecSettings. updateSettings replaces it with a ZalveVo.settings
        /// loaded from RootPath, writeToReg saves it through SaveSettings, and gatherConnections
        /// and loadConnectionsCS read and rebuild its Connections.
        /// </summary>
        private ZalveVo.settings _cynoTecSettings;
        public bool isGALLAREX { get; set; }

        public bool userLoaded { get; set; }

        public ZalveVo.settings cynoTecSettings
        {
            get { return _cynoTecSettings; }
            set { _cynoTecSettings = value; }
        }
        public string url { get; set; }

        /// <summary>
        /// Registry path below HKEY_LOCAL_MACHINE, without the hive name. The registry loaders and
        /// writers append subkey names to it, and the file-side loaders prefix it with
        /// "HKEY_LOCAL_MACHINE\\" when the short section name is not found.
        /// </summary>
        private string rootPath;
        public string RootPath
        {
            get
            {
                return rootPath;
            }
            set
            {
                rootPath = value;
            }
        }

        /// <summary>
        /// Filled from the Apps key's DisplayZalbeVioBehindApp value by loadApps and loadAppsCS,
        /// and written back as the lowercase strings "true" or "false" by writeApps and
        /// gatherAppSettings.
        /// </summary>
        private bool _displayThinshellBehindUI;
        public bool displayThinshellBehindUI
        {
            get { return _displayThinshellBehindUI; }
            set { _displayThinshellBehindUI = value; }
        }
        /// <summary>
        /// Mirrors the KioskMode value at the configuration root. writeToReg also uses it to decide
        /// whether the Winlogon Shell value points at this program's executable or at explorer.exe.
        /// </summary>
        private bool _kioskMode;
        public bool kioskMode { get { return _kioskMode; } set { _kioskMode = value; } }
        /// <summary>
        /// Read from UseVirtualKeyboardNetBrowser by loadCShell and loadCShellCS; a value
        /// Convert.ToBoolean rejects leaves the previous setting in place.
        /// </summary>
        private bool _useVirtualKeyboardNetBrowser;
        public bool useVirtualKeyboardNetBrowser { get { return _useVirtualKeyboardNetBrowser; } set { _useVirtualKeyboardNetBrowser = value; } }

        /// <summary>
        /// In this class it is set only by loadCShellCS, from the DefaultUserInit value of the Root
        /// section that LoadSettingsFile builds.
        /// </summary>
        private String _defaultUserInit;
        public String defaultUserInit { get { return _defaultUserInit; } set { _defaultUserInit = value; } }

        /// <summary>
        /// ShellSettings object for the toolbar and buttons. Only the instances built in
        /// updateSettings and loadUISettingsCS get _child_NotifySettingsEvent attached, so changes
        /// on a defaultUI object or the one from the second constructor do not reach
        /// NotifyParentEvent.
        /// </summary>
        private ShellSettings _ui;
        public ShellSettings UI
        {
            get { return _ui; }
            set { _ui = value; NotifyPropertyChanged("UI"); }
        }

        /// <summary>
        /// Smart-card behavior settings. BehaviorsNotifiedEvent is attached only when
        /// updateSettings loads them from the registry; the placeholder instances from the
        /// constructors and the fallback after a failed load have no relay.
        /// </summary>
        Thinshell_Three.Behaviors _behaviors;
        public Thinshell_Three.Behaviors behaviors 
        { 
            get { return _behaviors; }
            set { _behaviors = value; NotifyPropertyChanged("behaviors"); }
        }

        /// <summary>
        /// In-memory lists filled by the loaders and written out by the writers and gatherers. List
        /// position decides the "appN", "siteN", "cplN" and "LogN" names on output, so reordering a
        /// list renumbers its keys on the next write.
        /// </summary>
        private List<AppItem> _apps;
        private List<SiteEntry> _sites;
        private List<ControlPanelItem> _cpls;
        /// <summary>
        /// An ObservableCollection so bound lists see profiles being added or removed.
        /// LoadCitrixProfiles and loadCitrixProfilesCS clear and refill this same instance rather
        /// than assigning a new one, which keeps existing bindings attached.
        /// </summary>
        private ObservableCollection<Thinshell_Three.Citrix.CitrixProfile> _citrixProfiles;


        public List<AppItem> apps 
        { 
            get 
            { 
                return _apps; 
            } 
            set
            {
                _apps = value;
            }
        }
        public List<SiteEntry> sites 
        { 
            get 
            { 
                return _sites; 
            } 
            set
            {
                _sites = value;
            }
        }
        public List<ControlPanelItem> cpls 
        { 
            get 
            { 
                return _cpls; 
            } 
            set
            {
                _cpls = value;
            }
        }
        public ObservableCollection<Thinshell_Three.Citrix.CitrixProfile> citrixProfiles 
        { 
            get 
            { 
                return _citrixProfiles; 
            }
            set
            {
                _citrixProfiles = value;
            }
        }

        /// <summary>
        /// Raised through NotifyMainWindowChange whenever an attached UI or behaviors object
        /// reports a change.
        /// </summary>
        public event NotifyParentDelegate NotifyParentEvent;
        private bool _allowUserSettings;

        public bool allowUserSettings
        {
            get { return _allowUserSettings; }
            set { _allowUserSettings = value; }
        }
        /// <summary>
        /// The ten control-panel flags from mouse to wifiConfig are derived from cpls, not stored:
        /// resetUserSettingsProperties clears them and setUserSettingsProperties sets each one
        /// whose word appears in a CPL entry's PropertyName. Nothing writes them back to the
        /// registry directly.
        /// </summary>
        private bool _mouse;
        public bool mouse
        {
            get { return _mouse; }
            set { _mouse = value; }
        }
        private bool _keyboard;
        public bool keyboard
        {
            get { return _keyboard; }
            set { _keyboard = value; }
        }

        private bool _display;
        public bool display
        {
            get { return _display; }
            set { _display = value; }
        }

        private bool _sound;
        public bool sound
        {
            get { return _sound; }
            set { _sound = value; }
        }

        private bool _regionAndLanguage;
        public bool regionAndLanguage
        {
            get { return _regionAndLanguage; }
            set { _regionAndLanguage = value; }
        }

        private bool _networkConnections;
        public bool networkConnections
        {
            get { return _networkConnections; }
            set { _networkConnections = value; }
        }

        private bool _dateAndTime;
        public bool dateAndTime
        {
            get { return _dateAndTime; }
            set { _dateAndTime = value; }
        }

        private bool _easeOfAccessCenter;
        public bool easeOfAccessCenter
        {
            get { return _easeOfAccessCenter; }
            set { _easeOfAccessCenter = value; }
        }

        private bool _internetProperties;
        public bool internetProperties
        {
            get { return _internetProperties; }
            set { _internetProperties = value; }
        }

        private bool _wifiConfig;
        public bool wifiConfig
        {
            get { return _wifiConfig; }
            set { _wifiConfig = value; }
        }
        /// <summary>
        /// Log files offered for display; each AppEntry holds a display name and a path read from
        /// one Logs subkey or file section.
        /// </summary>
        private List<AppEntry> _logs;
        public List<AppEntry> logs
        {
            get { return _logs; }
            set { _logs = value; }
        }
        /// <summary>
        /// Both exit behaviors are set by applyPowerOptions from stored names. exitBehavior falls
        /// back to restartApp and citrixExitBehavior to none when the stored name is missing or
        /// unknown.
        /// </summary>
        private activeAppExitBehavior _exitBehavior;
        private activeAppExitBehavior _citrixExitBehavior;
        /// <summary>
        /// Integer read from CitrixExitAction; its setter raises PropertyChanged, unlike the two
        /// behavior properties above it.
        /// </summary>
        private int _citrixExitAction;
        public activeAppExitBehavior exitBehavior
        {
            get { return _exitBehavior; }
            set { _exitBehavior = value; }
        }
        public activeAppExitBehavior citrixExitBehavior
        {
            get { return _citrixExitBehavior; }
            set { _citrixExitBehavior = value; }
        }
        public int citrixExitAction
        {
            get { return _citrixExitAction; }
            set { _citrixExitAction = value; NotifyPropertyChanged("citrixExitAction"); }
        }
        /// <summary>
        /// Holds a reference to one element of apps, not a separate object. writeApps and
        /// gatherAppSettings find it by reference identity to write its "appN" name into AutoStart,
        /// and write an empty AutoStart when no list element is this object.
        /// </summary>
        private AppItem _autoStart;
        public AppItem autoStart
        {
            get { return _autoStart; }
            set { _autoStart = value; }
        }
        /// <summary>
        /// Read from the Apps key's Launch_WELSAVIK value; true only for the text "true" in any
        /// case, and written back as "true" or "false".
        /// </summary>
        private bool _launchWELSAVIK;
        public bool launchWELSAVIK
        {
            get { return _launchWELSAVIK;}
            set { _launchWELSAVIK = value; }
        }

        /// <summary>
        /// Like autoStart, a reference into sites that writeSites and gatherSiteSettings find by
        /// identity. The loaders also set IsHome on the SiteEntry they pick here.
        /// </summary>
        private SiteEntry _defaultSite;
        /// <summary>
        /// Text of the Sites key's browserRestrictions value, copied unchanged between registry,
        /// file and memory.
        /// </summary>
        private string _ieRestrictions;
        public SiteEntry defaultSite
        {
            get { return _defaultSite; }
            set { _defaultSite = value; }
        }
        public string ieRestrictions
        {
            get { return _ieRestrictions; }
            set { _ieRestrictions = value; }
        }

        /// <summary>
        /// Log level parsed from the Logs key's logLevel string. It sizes the Logger at
        /// construction and is passed to every CitrixProfile built; getDebugLevel gives 0 when the
        /// value is absent, and the constructors use 1 when reading throws.
        /// </summary>
        private int _debugLevel;
        public int debugLevel
        {
            get { return _debugLevel; }
            set { _debugLevel = value; }
        }

        /// <summary>
        /// Window titles from NetScalerTitles, lowercased and split on commas; each CitrixProfile
        /// gets its own List copy. Entries are not trimmed, so "A, B," becomes ["a", " b"].
        /// </summary>
        private string[] netScalerTitles;
        public string[] NetScalerTitles
        {
            get { return netScalerTitles; }
            set { netScalerTitles = value; }
        }
       
        /// <summary>
        /// True when DisplayZalbeVioLog is "true", "yes" or "1" in any case; written back through
        /// bool.ToString as "True" or "False", which the loaders accept.
        /// </summary>
        private bool _displayThinShellLog;
        public bool displayThinShellLog
        {
            get { return _displayThinShellLog; }
            set { _displayThinShellLog = value; }
        }

        /// <summary>
        /// Set by the args constructor from clr_hpwinapi.Managedhpwinapi.isAdmin, or false when
        /// that call throws. The "admin" command-line flag throws adminException when it is false.
        /// </summary>
        public bool isAdministrator;
        /// <summary>
        /// When true, writeToReg returns at once, so edits stay in memory only. Set by the
        /// "readonly" command-line flag in the args constructor.
        /// </summary>
        internal bool readOnly;

        /// <summary>
        /// Null when the Logger constructor throws. commandLine and cmdForCShellOptions test it
        /// before logging.
        /// </summary>
        public Logger log;
        /// <summary>
        /// Maps a plugin subkey or section name to a PluginType. Assignment by key means a repeated
        /// name replaces the earlier entry instead of adding a second one.
        /// </summary>
        Hashtable pluginTypes;
        public Hashtable PluginTypes
        {
            get { return pluginTypes; }
            set { pluginTypes = value; }
        }

        private List<Group> groupList;
        public List<Group> GroupList
        {
            get { return groupList; }
            set { groupList = value; }
        }

        private Group _currentGroup;
        public Group CurrentGroup
        {
            get { return _currentGroup; }
            set { _currentGroup = value; }
        }

        /// <summary>
        /// Section tree in the registry's layout. GatherCurrentSettings rebuilds it from memory,
        /// LoadSettingsFile fills it from a file, and the file-side loaders and
        /// WriteCurrentSettings read it; it is null until one of the first two runs.
        /// </summary>
        private ZalveVo.KRegParser currentSettings;
        public ZalveVo.KRegParser CurrentSettings
        {
            get { return currentSettings; }
            set { currentSettings = value; }
        }
        /// <summary>
        /// Maps a protocol name to a ZalveVo.ConnectionType. LoadConTypes fills it from the
        /// registry and loadProtocolSettings from a file; loadConnectionsCS looks each connection's
        /// type up here, and gatherProtocolSettings writes it out.
        /// </summary>
        private Hashtable types;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property name. By the INotifyPropertyChanged convention
        /// an empty name, as UpdateCurrentSettings passes, means every property may have changed.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            // The null test keeps a raise with no subscribers from throwing a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Forwards a change reported by UI or behaviors to the owner through NotifyParentEvent;
        /// with no handler attached it does nothing.
        /// </summary>
        private void NotifyMainWindowChange()
        {
            if (NotifyParentEvent != null)
                NotifyParentEvent();
        }

        /// <summary>
        /// Opens rootPath plus "\\" plus c_subkey under HKEY_LOCAL_MACHINE read-only, and creates
        /// it when it is missing. Creation needs write access; if it throws, the exception is
        /// swallowed and null is returned, which the loaders treat as an absent section. A created
        /// key is writable while an opened one is not, which matters to loadPoweroptions when it
        /// writes defaults back. Example: with c_subkey "Logs" the path is rootPath followed by
        /// "\\Logs".
        /// </summary>
        private RegistryKey  loadCShellSubKey(string c_subkey)
        {
            RegistryKey cshell_subkey = null;
          
            RegistryKey cshell_root = settings.openBaseKey(settings.regHive.localMachine);
            if (cshell_root != null)
            {
                cshell_subkey = cshell_root.OpenSubKey(rootPath + "\\" + c_subkey);
                // A missing subkey is created so a first run sees an empty key and loads empty
                // lists instead of failing.
                if (cshell_subkey == null)
                {
                    try 
                    {
                        cshell_root = settings.openBaseKey(settings.regHive.localMachine);
                        cshell_subkey = cshell_root.CreateSubKey(rootPath + "\\" + c_subkey);
                    }
                    catch (Exception) { }  
                }
            }
            return cshell_subkey;
        }

        /// <summary>
        /// Returns Registry.LocalMachine for localMachine and Registry.CurrentUser for any other
        /// value.
        /// </summary>
        public static RegistryKey openBaseKey(regHive hive)
        {
            if(hive == regHive.localMachine)
            {
                return Registry.LocalMachine;
            }
            return Registry.CurrentUser;
        }
        
        /// <summary>
        /// Attached to UI.NotifySettingsEvent by updateSettings and loadUISettingsCS; relays the
        /// change to NotifyParentEvent.
        /// </summary>
        void _child_NotifySettingsEvent()
        {
            NotifyMainWindowChange();
        }

        /// <summary>
        /// Attached to behaviors.BehaviorsNotifyEvent by updateSettings; relays the change to
        /// NotifyParentEvent in the same way as the UI handler.
        /// </summary>
        void BehaviorsNotifiedEvent(object sender, EventArgs e)
        {
            NotifyMainWindowChange();
        }

        void debug_Message(String message)
        {
            
        }

        /// <summary>
        /// Reads logLevel under the Logs subkey as a string and parses it as an integer. A missing
        /// key, missing value or empty text gives 0; a non-numeric string or a non-string value
        /// throws, which every constructor turns into level 1. Example: "3" gives 3. Reading the
        /// subkey can also create it, through loadCShellSubKey.
        /// </summary>
        private int getDebugLevel()
        {
            RegistryKey key = loadCShellSubKey("logs");
            if (key == null) { return 0; }
            String level = (string)key.GetValue("logLevel");
            if (level != null && level.Length > 0)
            {
                return Int32.Parse(level);
            }
            return 0;
        }

        /// <summary>
        /// Detects administrator rights, applies the command-line flags, then loads the
        /// configuration from the registry under the fixed root. With gallarex true, protocol types
        /// are not loaded, and plugin types are loaded only by updateSettings.
        /// </summary>
        public settings(bool gallarex, String[] args)
        {
            // isAdministrator is decided before commandLine runs, because the "admin" argument is
            // checked against it.
            try
            {
                clr_hpwinapi.Managedhpwinapi hpwinapi = new clr_hpwinapi.Managedhpwinapi();
                this.isAdministrator = hpwinapi.isAdmin();
            }
            catch(Exception)
            {
                this.isAdministrator = false;
                if (log != null)
                    log.Log(Resources.errorAdminIdentify, 2);
            }

            // readOnly starts false and only a "readonly" argument turns it on. An "admin"
            // argument without administrator rights throws adminException out of this constructor,
            // before any registry loading happens.
            this.readOnly = false; 
            commandLine(args);

            // The fixed configuration root for this constructor; getDebugLevel and updateSettings
            // build their paths from it, so it must be assigned before both.
            rootPath = "software\\HP\\ZalbeVio";

            try
            {
                // Reading the level before creating the Logger lets the log start at the
                // configured verbosity; any exception, such as a non-numeric logLevel, falls back
                // to level 1.
                _debugLevel = getDebugLevel();
            }
            catch (Exception) 
            {
                _debugLevel = 1;
            }

            try
            {
                // Example: with a temp path of C:\Temp\ the log folder is C:\Temp\ZalbeVioLogs. If
                // the Logger cannot be created, log stays null.
                log = new Logger(Path.GetTempPath() + "ZalbeVioLogs", _debugLevel);
            }
            catch (Exception)
            {
                log = null;

            }
            

            // Every collection starts empty and non-null so the loaders can Clear and Add without
            // null tests. UI is not set here; updateSettings assigns it on both the found and the
            // missing-root path.
            this.apps = new List<AppItem>();
            this.sites = new List<SiteEntry>();
            this.cpls = new List<ControlPanelItem>();
            this.logs = new List<AppEntry>();
            this.citrixProfiles = new ObservableCollection<Thinshell_Three.Citrix.CitrixProfile>();
            this.ieRestrictions = "";

            this.autoStart = null;
            this.defaultSite = null;
            this._displayThinshellBehindUI = false;

            this.pluginTypes = new Hashtable();
            this.groupList = new List<Group>();

            // types, cynoTecSettings and behaviors get empty placeholders; updateSettings replaces
            // behaviors and cynoTecSettings only when their registry loads succeed, so a failed
            // load keeps these.
            this.types = new Hashtable();
            this.cynoTecSettings = new ZalveVo.settings();
            behaviors = new Thinshell_Three.Behaviors();

            // loadPluginTypes runs here and again inside updateSettings. Because it assigns by
            // subkey name, the second pass overwrites the same entries instead of duplicating
            // them.
            if (gallarex == false)
            {   
                LoadConTypes();
                loadPluginTypes();                
            }

            // Runs last because it relies on rootPath, log and the empty collections set above.
            updateSettings();
        }

        /// <summary>
        /// Has three modes. existInReg loads protocol types and the full registry configuration.
        /// Otherwise gallarex reads plugin and protocol sections from CurrentSettings. Otherwise
        /// only protocol types, plugin types and titles are read, and apps, sites and the other
        /// lists stay empty.
        /// </summary>
        public settings(String rRoot, Boolean existInReg = false, Boolean gallarex = false)
        {
            //Load Proper Root
            rootPath = rRoot;
            // Same level lookup as the args constructor, but under rRoot, since rootPath is
            // already assigned from it at this point.
            try
            {
                _debugLevel = getDebugLevel();
            }
            catch (Exception)
            {
                _debugLevel = 1;
            }

            try
            {
                log = new Logger(Path.GetTempPath() + "ZalbeVioLogs", _debugLevel);
            }
            catch (Exception) {  log = null;  }

  
            // Unlike the args constructor this one sets UI to a fresh ShellSettings, so
            // gatherUISettings has an object to write even when nothing is loaded from the
            // registry.
            apps = new List<AppItem>();
            sites = new List<SiteEntry>();
            cpls = new List<ControlPanelItem>();
            logs = new List<AppEntry>();
            citrixProfiles = new ObservableCollection<Thinshell_Three.Citrix.CitrixProfile>();
            ieRestrictions = "";

            autoStart = null;
            defaultSite = null;
            this._displayThinshellBehindUI = false;

            pluginTypes = new Hashtable();
            groupList = new List<Group>();
            UI = new ShellSettings();

            types = new Hashtable();
            cynoTecSettings = new ZalveVo.settings();
            behaviors = new Thinshell_Three.Behaviors();

            // With existInReg, protocol types come from their fixed Protocols path and then
            // updateSettings loads everything under rRoot, which also reloads plugin types and
            // NetScaler titles.
            if (existInReg == true)
            {
                LoadConTypes();
                updateSettings();
            }
            else if (gallarex == true)
            {
                // A fresh object has no CurrentSettings to read the sections from.
                if (CurrentSettings != null)
                {
                    loadPlugInCS();
                    loadProtocolSettings();
                }
            }
            else
            {
                // Protocol and plugin types are read from their fixed paths, while
                // LoadNetScalerTitles reads the "StoreFront" subkey under rRoot and may create it.
                LoadConTypes();
                loadPluginTypes();              
                LoadNetScalerTitles();
            }
        }

        /// <summary>
        /// Leaves rootPath, UI, behaviors, types and cynoTecSettings unset. They must be
        /// assigned before the load, gather or write methods that use them are called.
        /// </summary>
        public settings()
        {
            // Debug level and Logger are set up as in the other constructors, before rootPath has
            // any value.
            try
            {
                _debugLevel = getDebugLevel();
            }
            catch (Exception) { _debugLevel = 1; }

            try
            {
                log = new Logger(Path.GetTempPath() + "ZalbeVioLogs", _debugLevel);
            }
            catch (Exception) { log = null; }

            apps = new List<AppItem>();
            sites = new List<SiteEntry>();
            cpls = new List<ControlPanelItem>();
            logs = new List<AppEntry>();
            citrixProfiles = new ObservableCollection<Thinshell_Three.Citrix.CitrixProfile>();
            ieRestrictions = "";

            autoStart = null;
            defaultSite = null;
            this._displayThinshellBehindUI = false;

            this.pluginTypes = new Hashtable();
            this.groupList = new List<Group>();
        }

        private void setAdminUI()
        {
            UI.AdminButton = false;
            UI.appsButton = true;
            UI.autoHideBrowserAddress = false;
            UI.autoHideTitleBar = false;
            UI.autoHideToolBox = false;
            UI.userCplButton = true;
            UI.logsButton = true;
            UI.NavButton = true;
            UI.optionsButton = true;
            UI.powerButton = true;
            UI.powerButton_logout = true;
            UI.powerButton_off = true;
            UI.powerButton_reboot = true;
            UI.powerButton_sleep = true;
            UI.sitesButton = true;
            UI.addressBar = true;

            UI.thinNotify = false;
        }

        /// <summary>
        ///  Constructor used specifcally when using the cmdForCshellOptions switch
        /// </summary>
        /// <param name="args"></param>
        public settings(String[] args, Boolean isCShellOptions)
        {
            // Only rootPath is set before the operation runs. The Logger, the lists, UI and the
            // tables are not created, so this object carries out the one registry operation and
            // does not represent a loaded configuration.
            rootPath = "software\\HP\\ZalbeVio";
            cmdForCShellOptions(args);
            return;
        }


        /// <summary>
        ///  Evaluates argument for settings
        /// </summary>
        /// <param name="args">String[] - any arguments passed in</param>
        private void commandLine(String[] args)
        {
            // Arguments are handled in order; an "admin" argument that throws stops the loop,
            // leaving the flags from earlier arguments applied.
            foreach (String arg in args)
            {
                commandLine(arg);
            }
        }

        /// <summary>
        /// Evaluates an individual flag/argument that was passed in
        /// </summary>
        /// <param name="arg"></param>
        private void commandLine(String arg)
        {
            // Matching is case-insensitive through ToLower, so "ReadOnly" and "READONLY" both
            // count; arguments that match neither case are ignored.
            switch (arg.ToLower())
            {
                case "readonly": //makes all settings in memory and not saved to reg
                    readOnly = true;
                    if (log != null)
                        log.Log(Resources.setRegReadOnly, 3);
                    break;
                // Throws adminException when isAdministrator is false, which ends the constructor
                // before rootPath is set or anything is loaded.
                case "admin":
                    if (!isAdministrator)
                    {
                        if (log != null)
                            log.Log(Resources.errorFailureToPassAdminFlag, Util.LogLevel.SEVERE);
                        throw new adminException(Resources.notAdmin);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fallback used when the UI key cannot be read or the root key is missing: a fresh
        /// ShellSettings with the admin, power and navigation buttons switched on and every other
        /// member left at its ShellSettings default.
        /// </summary>
        private ShellSettings defaultUI()
        {
            ShellSettings def = new ShellSettings();
            def.AdminButton = true;
            def.powerButton = true;
            def.NavButton = true;
            return def;
        }

        /// <summary>
        /// If C-Shell options switch is utilized
        /// </summary>
        /// <param name="args"></param>
        private void cmdForCShellOptions(String [] args)
        {

            // args[1] names the operation and args[2] its path; args[0] is not read. Example:
            // {"x", "/export", "C:\\out.reg"} exports the configuration to that file. With fewer
            // than two arguments, or an operation not listed, nothing happens.
            if (args.Length > 1)
            {
                switch (args[1].ToLower())
                {
                    // Points the Winlogon Shell value back at explorer.exe. A failure to open or
                    // write that key is caught, logged, and leaves _kioskMode unchanged.
                    case "/uninstall":
                        Boolean failed = false;
                        try
                        {
                            writerRegKioskMode("", false);
                            _kioskMode = false;
                        }
                        catch (Exception)
                        {
                            failed = true;
                            if (log != null)
                                log.Log(Resources.errorKioskModeValue, Util.LogLevel.SEVERE);
                        }
                        if (failed == false && log != null)
                        {
                            log.Log(Resources.kioskModeTrue, 3);
                        }
                        break;
                    case "/install":
                        failed = false;
                        try
                        {
                            // BaseDirectory ends with a separator, so "C:\Apps\Shell\" gives
                            // "C:\Apps\Shell\ZalbeVio.exe".
                            writerRegKioskMode(AppDomain.CurrentDomain.BaseDirectory + "ZalbeVio.exe", true);
                            // _kioskMode is set only after the Winlogon write succeeds, so on
                            // failure it keeps its previous value.
                            _kioskMode = true;
                        }
                        catch (Exception)
                        {
                            if (log != null)
                                log.Log(Resources.errorKioskModeValue, Util.LogLevel.SEVERE);
                            failed = true;
                        }
                        if (failed == false && log != null)
                        {
                            log.Log(Resources.kioskModeFalse, 3);
                        }
                        break;
                    // Replaces the whole configuration key with the file's contents. Exceptions
                    // from importReg, such as a missing file, are not caught here and leave this
                    // method and the constructor.
                    case "/import":
                        if (args.Length > 2)
                        {                            
                            importReg(args[2]);
                            if (log != null)
                                log.Log(Resources.ImportSuccess + " " + args[2] + ".", 3);
                        }

                        else
                            Console.Error.WriteLine("Import is missing arguments.");

                        break;
                    // exportReg catches its own failures and reports them on standard error rather
                    // than throwing.
                    case "/export":
                        if (args.Length > 2)
                        {
                            exportReg(args[2]);

                            try {
                                log.Log(Resources.exportSuccess + " " + args[2] + ".", 3);
                            } catch(Exception e) {
                                debug_Message(e.Message);
                            }

                        }
                        else
                            Console.Error.WriteLine("Export is missing arguments.");
                        break;
                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// Reloads the configuration from the registry under rootPath. If the root key is missing,
        /// only UI is reset through defaultUI and the lists keep their contents. Each area loads
        /// inside its own try, so a failure is logged and the next area still loads. Order matters
        /// in two places: LoadNetScalerTitles precedes LoadCitrixProfiles, which copies the titles
        /// into each profile, and loadcpls precedes the derivation of the control-panel flags.
        /// </summary>
        public void updateSettings()
        {
            try
            {
                // The root key is opened only to test that it exists; each loader afterwards opens
                // its own subkey.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(rootPath);
                if (key != null)
                {
                    //Load each setting individually. The value will default if there is an error reading the registry setting.

                    //Apply DefaultSettings and load settings
                    try
                    {
                        // ShellSettings(rootPath) reads the UI values itself; the handler relays
                        // its later changes to NotifyParentEvent. Assigning through the UI
                        // property also raises PropertyChanged("UI").
                        UI = new ShellSettings(rootPath);
                        UI.NotifySettingsEvent += new NotifySettingsDelegate(_child_NotifySettingsEvent);
                        log.Log(Resources.uiLoadSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load UI settings from registry : " + e.Message);
                        log.Log(Resources.errorUILoad, 2);
                        UI = defaultUI();
                    }

                    try
                    {
                        // Behaviors(rootPath) reads its own values; on failure a default Behaviors
                        // replaces it without the relay handler attached.
                        behaviors = new Thinshell_Three.Behaviors(rootPath);   
                        behaviors.BehaviorsNotifyEvent += BehaviorsNotifiedEvent;
                        log.Log("Successfully loaded Behaviors settings from registry", 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load Behaviors settings from registry : " + e.Message);
                        log.Log("Error loading Behaviors settings", 2);
                        behaviors = new Thinshell_Three.Behaviors();
                    }

                    try
                    {
                        loadCShell();
                        log.Log(Resources.generalOptionsSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load ZalbeVio from registry : " + e.Message);
                        log.Log(Resources.errorGeneralOptions, 2);
                    }

                    try
                    {
                        // Must run before LoadCitrixProfiles, which copies netScalerTitles into
                        // every profile it builds.
                        LoadNetScalerTitles();
                        log.Log("Successfully loaded NetScaler titles from registry.", 3);
                    }
                    catch
                    {
                        log.Log("Unable to load NetScaler titles from the registry.", 2);
                    }

                    try
                    {
                        LoadCitrixProfiles();
                        log.Log("Successfully loaded StoreFront profiles from registry.", 3);
                    }
                    catch
                    {
                        log.Log("Unable to load StoreFront profiles from registry.", 2);
                    }

                    try
                    {
                        loadApps();
                        log.Log(Resources.loadAppsSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load apps from registry : " + e.Message);
                        log.Log(Resources.errorLoadApps, 2);
                    }
                    
                    try
                    {
                        loadSites();
                        log.Log(Resources.loadSitesSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load sites from registry : " + e.Message);
                        log.Log(Resources.errorLoadSites, 2);
                    }
                    
                    try
                    {
                        // The flags are cleared and recomputed only after the CPL list reloads,
                        // since they are derived from it; if loadcpls throws, both flag steps are
                        // skipped and the flags keep their old values.
                        loadcpls();
                        resetUserSettingsProperties();
                        setUserSettingsProperties();
                        log.Log(Resources.loadCPLSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load control panel applets from registry : " + e.Message);
                        log.Log(Resources.errorLoadCPL, 2);
                    }
                    
                    try
                    {
                        loadLogs();
                        log.Log(Resources.loadLogsSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load logs from registry : " + e.Message);
                        log.Log(Resources.errorLoadLogs, 2);
                    }
                
                    try
                    {
                        loadIErestrictions();
                        log.Log(Resources.loadIERestrictionsSuccess, 3);
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to set ie restrictions: " + e.Message);
                        log.Log(Resources.loadPowerOptionsSuccess, 3);
                    }

                    try
                    {
                        // Reads the exit behaviors; it may also write missing values back under
                        // PowerOptions.
                        loadPoweroptions();
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load power options from registry : " + e.Message);
                        log.Log(Resources.errorLoadPowerOptions, 3);
                    }

                    try
                    {
                        // pluginTypes is not cleared first, so a plugin entry loaded earlier stays
                        // in the table after its subkey is removed.
                        loadPluginTypes();
                    }
                    catch (Exception e)
                    {
                        debug_Message("Unable to load plugin types from registry : " + e.Message);
                    }

                    try
                    {
                        // If ZalveVo.settings fails to load, the previous instance is kept.
                        cynoTecSettings = new ZalveVo.settings(RootPath);
                        log.Log("CynoTec settings loaded successfully", 3);
                    }
                    catch (Exception)
                    {
      		            log.Log("Unable to load cynotec settings", Util.LogLevel.SEVERE);
                    }
                }
                else
                {
                    log.Log("Unable to load registry.", Util.LogLevel.SEVERE);
                    // Without the root key the object keeps its lists and gets the default UI;
                    // behaviors and cynoTecSettings keep whatever the constructor assigned.
                    UI = defaultUI();                    
                }
            }
            catch
            {
                debug_Message("Unable to load QUATAZO root registry.");
                log.Log("Unable to load QUATAZO root registry.", Util.LogLevel.SEVERE);
            }
        }

        /// <summary>
        /// Clears all ten flags so an entry removed from cpls turns its flag off on reload;
        /// setUserSettingsProperties only ever sets flags to true.
        /// </summary>
        private void resetUserSettingsProperties()
        {
            this.mouse = false;
            this.keyboard = false;
            this.display = false;
            this.sound = false;
            this.regionAndLanguage = false;
            this.networkConnections = false;
            this.dateAndTime = false;
            this.easeOfAccessCenter = false;
            this.internetProperties = false;
            this.wifiConfig = false;
        }

        /// <summary>
        /// For each CPL entry, the first word in this chain that its lowercased PropertyName
        /// contains decides the single flag it sets, so the test order matters. Example: "Network
        /// and Internet Properties" contains "network", tested before "internet properties", so it
        /// sets networkConnections and not internetProperties. A PropertyName matching none of the
        /// words is skipped. loadcpls and loadCPLSettingsCS add no entry with an empty
        /// PropertyName, so for their entries ToLower never meets null.
        /// </summary>
        private void setUserSettingsProperties()
        {
            foreach (ControlPanelItem c in this.cpls)
            {
                if (c.propertyName.ToLower().Contains("mouse"))
                    this.mouse = true;
                else if (c.propertyName.ToLower().Contains("display"))
                    this.display = true;
                else if (c.propertyName.ToLower().Contains("keyboard"))
                    this.keyboard = true;
                else if (c.propertyName.ToLower().Contains("sound"))
                    this.sound = true;
                else if (c.propertyName.ToLower().Contains("region"))
                    this.regionAndLanguage = true;
                else if (c.propertyName.ToLower().Contains("network"))
                    this.networkConnections = true;
                else if (c.propertyName.ToLower().Contains("date"))
                    this.dateAndTime = true;
                else if (c.propertyName.ToLower().Contains("ease"))
                    this.easeOfAccessCenter = true;
                else if (c.propertyName.ToLower().Contains("internet properties"))
                    this.internetProperties = true;
                else if (c.propertyName.ToLower().Contains("wireless configuration"))
                    this.wifiConfig = true;
                else
                    continue;
            }
        }

        private void loadIErestrictions()
        {
        }

        /// <summary>
        /// Reads KioskMode and UseVirtualKeyboardNetBrowser from its own literal configuration
        /// path, not from rootPath. KioskMode is true only for "true" after trimming, in any case;
        /// a missing, empty or other value gives false. It throws when that key is absent, which
        /// updateSettings logs as a general-options failure.
        /// </summary>
        private void loadCShell()
        {
            RegistryKey cShellRoot = openBaseKey(regHive.localMachine);

            cShellRoot = cShellRoot.OpenSubKey("Software\\HP\\ZalbeVio\\");
            if (cShellRoot == null) { throw (new Exception()); }
            string kioskValue = "False";
                try
                {
                    // A value that is not a string makes the cast throw; the catch keeps the
                    // "False" default.
                    kioskValue = (string) cShellRoot.GetValue("KioskMode","False");
                }
                catch (Exception)
                {
                    
                }
                if (string.IsNullOrEmpty(kioskValue))
                {
                    _kioskMode = false;
                }
                else if (kioskValue.Trim().ToLower() == "true")
                {
                    _kioskMode = true;
                }
                else
                {
                    _kioskMode = false;
                }
            try
            {
                // Convert.ToBoolean takes "True" or "False" text in any case, or a number where
                // non-zero is true; other text throws and the previous value stays.
                useVirtualKeyboardNetBrowser = Convert.ToBoolean(cShellRoot.GetValue("UseVirtualKeyboardNetBrowser", "False"));
            }
            catch (Exception) { }

        }

        /// <summary>
        /// logs is cleared first, so it stays empty when the key cannot be opened.
        /// DisplayZalbeVioLog counts as true for "true", "yes" or "1", in any case. logLevel is
        /// parsed before the entries, so a non-numeric value throws out of this method and no
        /// entries are read.
        /// </summary>
        private void loadLogs()
        {
            logs.Clear();
            RegistryKey subKey = null;
            RegistryKey key = loadCShellSubKey("logs");
            if (key == null)
            {
                return;
            }

            // The flag is reset before reading, so a missing DisplayZalbeVioLog means false.
            _displayThinShellLog = false;
            string value = (string)key.GetValue("DisplayZalbeVioLog");
            if (value != null && value.Length > 0)
            {
                value = value.ToLower();
                if ((value == "true") || (value == "yes") || (value == "1"))
                {
                    _displayThinShellLog = true;
                }
            }
            value = (string)key.GetValue("logLevel");
            // Reassigning _debugLevel does not reach the Logger, which received the int value when
            // it was built in the constructor.
            _debugLevel = 0;
            if (value != null && value.Length > 0)
            {
                _debugLevel = Int32.Parse(value);
            }

            // Subkeys without a path value are skipped. When DisplayName is missing, the name is
            // the text after the last backslash: a path of "C:\\Logs\\app.log" gives the name
            // "app.log", and a path with no backslash is used whole.
            foreach (string subkey_name in key.GetSubKeyNames())
            {
                subKey = key.OpenSubKey(subkey_name);
                if ((subKey != null))
                {
                    if (subKey.GetValue("path") != null)
                    {
                        AppEntry newLog;

                        if (subKey.GetValue("DisplayName") == null)
                        {
                            string temp = (string)subKey.GetValue("path");
                            string[] temp2 = temp.Split(new char[] { '\\' });
                            newLog = new AppEntry(temp2[temp2.Length - 1], (string)subKey.GetValue("path"));
                        }
                        else
                        {
                            newLog = new AppEntry((string)subKey.GetValue("DisplayName"), (string)subKey.GetValue("path"));
                        }
                        logs.Add(newLog);
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds cpls from the CPL subkeys. An entry needs a non-empty path, DisplayName and
        /// PropertyName or it is skipped; a value that is not a string throws in its cast and the
        /// catch skips only that entry. An empty or missing iconPath becomes
        /// "Images/CPLGeneric.xaml", while args may stay empty.
        /// </summary>
        private void loadcpls()
        {
            this.cpls.Clear();

            RegistryKey key = loadCShellSubKey("CPL");
            if (key == null)
            {
                return;
            }
            String[] names = key.GetSubKeyNames();

            foreach (String name in names)
            {
                RegistryKey subkey = key.OpenSubKey(name);
                if (subkey != null)
                {
                    try
                    {
                        String path = (string)subkey.GetValue("path", "");
                        String appName = (string)subkey.GetValue("DisplayName", "");
                        String propertyName = (string)subkey.GetValue("PropertyName", "");
                        String args = (string)subkey.GetValue("args", "");
                        String iconPath = (string)subkey.GetValue("iconPath", "Images/CPLGeneric.xaml");
                        // GetValue's default covers only a missing value; this line also covers a
                        // value that exists but is empty.
                        if (string.IsNullOrEmpty(iconPath)) iconPath = "Images/CPLGeneric.xaml";
                        if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(appName) || String.IsNullOrEmpty(propertyName)) continue;
                        ControlPanelItem newcpl = new ControlPanelItem(path, appName, propertyName, args, iconPath);
                        this.cpls.Add(newcpl);
                    }
                    catch { continue; }
                }

            }
        }

        /// <summary>
        /// Reads the comma-separated NetScalerTitles value under the "StoreFront" subkey. When the
        /// value is missing, GetValue's default string is lowercased and split like stored text, so
        /// its second entry keeps the space after the comma. When the value is empty or not a
        /// string, the fixed two-entry array is used in its original case. If the subkey can be
        /// neither opened nor created, netScalerTitles keeps its previous value, which may be null.
        /// </summary>
        private void LoadNetScalerTitles()
        {
            RegistryKey stFrontKey = loadCShellSubKey("StoreFront");

            if (stFrontKey == null) { return; }

            try
            {
                string NST = stFrontKey.GetValue("NetScalerTitles", "Citrix Access Gateway, NetScaler Gateway") as string;
                // Example: "Portal A,Portal B," becomes ["portal a", "portal b"]; trimming the
                // trailing comma first keeps an empty last entry out of the array.
                if (!String.IsNullOrEmpty(NST)) this.netScalerTitles = NST.ToLower().TrimEnd(',').Split(',');
                else this.netScalerTitles = new String[] { "Citrix Access Gateway", "NetScaler Gateway" };
            }
            catch
            {
                this.netScalerTitles = new String[] { "Citrix Access Gateway", "NetScaler Gateway" };
            }            
        }

        /// <summary>
        /// Rebuilds citrixProfiles from each subkey of "StoreFront"; the subkey name becomes the
        /// profile name. Each setting has a fallback when missing or unparsable: flags false,
        /// ExitAction and LogonMethod 0, Timeout 60. Any other exception, such as a subkey that
        /// cannot be opened, reaches the outer catch and ends the loop, keeping the profiles
        /// already added.
        /// </summary>
        private void LoadCitrixProfiles()
        {
            citrixProfiles.Clear();
            
            RegistryKey stFrontKey = loadCShellSubKey("StoreFront");
            
            if (stFrontKey == null)
            {
                return;
            }

            try
            {
                string[] subKeyNames = stFrontKey.GetSubKeyNames();

                if (subKeyNames != null)
                {
                    foreach (string subKeyName in subKeyNames)
                    {
                        RegistryKey rk = stFrontKey.OpenSubKey(subKeyName);
                        string name = subKeyName;
                        // ToString lets a value of any registry type through as its text, so a
                        // DWORD Host or Domain becomes its digits.
                        string host = rk.GetValue("Host", "").ToString();
                        string username = rk.GetValue("Username", "").ToString();
                        string password = rk.GetValue("Password", "").ToString();
                        string domain = rk.GetValue("Domain", "").ToString();
                        string type = rk.GetValue("Type", "").ToString();
                        bool autoLaunch = false;
                        try
                        {
                            // Convert.ToBoolean accepts "True"/"False" text in any case or a
                            // number, non-zero meaning true; anything else throws and the catch
                            // gives false.
                            autoLaunch = Convert.ToBoolean(rk.GetValue("AutoLaunch", false));
                        }
                        catch
                        {
                            autoLaunch = false;
                        }

                        bool autoLogon = false;
                        try
                        {
                            autoLogon = Convert.ToBoolean(rk.GetValue("AutoLogon", false));
                        }
                        catch
                        {
                            autoLogon = false;
                        }

                        int exitAction = 0;
                        try
                        {
                            exitAction = Convert.ToInt32(rk.GetValue("ExitAction", 0));
                        }
                        catch
                        {
                            exitAction = 0;
                        }

                        int logonMethod = 0;
                        try
                        {
                            logonMethod = Convert.ToInt32(rk.GetValue("LogonMethod", 0));
                        }
                        catch
                        {
                            logonMethod = 0;
                        }

                        bool wait4Network = false;
                        try
                        {
                            wait4Network = Convert.ToBoolean(rk.GetValue("WaitForNetwork", false));
                        }
                        catch
                        {
                            wait4Network = false;
                        }

                        bool wait4Internet = false;
                        try
                        {
                            wait4Internet = Convert.ToBoolean(rk.GetValue("WaitForInternet", false));
                        }
                        catch
                        {
                            wait4Internet = false;
                        }

                        bool showDesktopViewerToolbar = false;
                        try
                        {
                            showDesktopViewerToolbar = Convert.ToBoolean(rk.GetValue("ShowDesktopViewerToolbar", false));
                        }
                        catch
                        {
                            showDesktopViewerToolbar = false;
                        }

                        int timeout = 60;
                        try
                        {
                            // Timeout goes through ToString, so a string or a DWORD both parse; a
                            // negative number falls back to 60. Example: "30" gives 30, "-5" gives
                            // 60, "abc" throws and gives 60.
                            timeout = Convert.ToInt32(rk.GetValue("Timeout", 60).ToString());
                            if (timeout < 0) { timeout = 60; }
                        }
                        catch
                        {
                            timeout = 60;
                        }

                        // Each child subkey of a profile is one auto-launch resource; only its
                        // name value is read and the child's own name, such as "app0", is ignored.
                        // Resources keep the order GetSubKeyNames returns.
                        List<Thinshell_Three.Citrix.CitrixResource> autoLaunchResources = new List<Thinshell_Three.Citrix.CitrixResource>();
                        string[] resourceNames = rk.GetSubKeyNames();
                        foreach (string resourceName in resourceNames)
                        {
                            RegistryKey rk2 = rk.OpenSubKey(resourceName);
                            string name1 = rk2.GetValue("name", "").ToString();
                            autoLaunchResources.Add(new Thinshell_Three.Citrix.CitrixResource(name1));
                        }

                        // debugLevel is passed to the constructor and assigned again below. Each
                        // profile receives a new List built from netScalerTitles, so editing one
                        // profile's list leaves the shared array and the other profiles alone.
                        Thinshell_Three.Citrix.CitrixProfile myCitrixProfile = new Thinshell_Three.Citrix.CitrixProfile(debugLevel,
                            name, 
                            host, 
                            username, 
                            password, 
                            domain, 
                            type,
                            autoLaunch, autoLogon, 
                            exitAction, timeout, logonMethod, 
                            showDesktopViewerToolbar,autoLaunchResources);

                        myCitrixProfile.netScalerTitles = new List<string>(this.netScalerTitles);
                        myCitrixProfile.WaitForNetwork = wait4Network;
                        myCitrixProfile.WaitForInternet = wait4Internet;
                        myCitrixProfile.debugLevel = debugLevel;

                        citrixProfiles.Add(myCitrixProfile);
                    }

                }
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Rebuilds apps from the Apps subkey and reads three header values:
        /// DisplayZalbeVioBehindApp, AutoStart and Launch_WELSAVIK. A subkey becomes an AppItem
        /// only when its path is non-empty. autoStart is set to the item whose subkey name equals
        /// AutoStart ignoring case; it is not cleared first, so when no subkey matches it keeps its
        /// earlier reference.
        /// </summary>
        private void loadApps()
        {
            apps.Clear();
            
            RegistryKey key = loadCShellSubKey("Apps");
            
            if (key == null)
            {
                return;
            }

            try
            {
                //Get display behind quatazo setting
                string displayThinshellBehindApp = (string)key.GetValue("DisplayZalbeVioBehindApp");
                // A missing value makes ToLower throw on null, and the catch turns that into
                // false; "1", or "true" in any case, gives true.
                if (displayThinshellBehindApp == "1" || displayThinshellBehindApp.ToLower() == "true")
                {
                    _displayThinshellBehindUI = true;
                }
                else
                {
                    _displayThinshellBehindUI = false;
                }

            }
            catch (Exception)
            {
                _displayThinshellBehindUI = false;
            }
            
            string autoStartName = (string)key.GetValue("AutoStart");

            // An empty name means no auto-start item; the match test further down skips empty
            // names.
            if (autoStartName == null) { autoStartName = ""; }

            string launch_welsavik = (string)key.GetValue("Launch_WELSAVIK");
            if (launch_welsavik != null && launch_welsavik.ToLower() == "true")
            {
                launchWELSAVIK = true;
            }
            else
            {
                launchWELSAVIK = false;
            }

            foreach (String subkey_name in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subkey_name);
                if (subkey != null)
                {
                    string name = "";
                    string location = "";
                    string args = "";
                    string sAdminOnly = "";
                    bool adminOnly = false;

                    // Each read has its own try, so a non-string value in one field leaves that
                    // field at its empty default without losing the others.
                    try
                    {
                        name = (string)subkey.GetValue("DisplayName","");
                        
                    }
                    catch { }
                    try
                    {
                        location = (string)subkey.GetValue("path","");
                        
                    }
                    catch { }
                    try
                    {
                        args = (string) subkey.GetValue("args","");
                    }
                    catch { }

                    int dLaunch = 0;
                    try
                    {
                        // delayLaunch is parsed from a string; a missing, non-numeric or
                        // non-string value gives 0.
                        dLaunch = Int32.Parse((string)subkey.GetValue("delayLaunch"));
                    }
                    catch (Exception)
                    {
                        dLaunch = 0;
                    }

                    try
                    {
                        // adminOnly accepts "true", "1" or "yes" in any case; a missing value
                        // throws on ToLower and adminOnly stays false.
                        sAdminOnly = (string)subkey.GetValue("adminOnly");
                        adminOnly = (sAdminOnly.ToLower() == "true" || sAdminOnly.ToLower() == "1" || sAdminOnly.ToLower() == "yes");
                    }
                    catch { }

                    // Subkeys with no path are skipped entirely. When the display name is empty,
                    // the last path segment is used: "C:\\Tools\\calc.exe" becomes "calc.exe".
                    if (location.Length != 0)
                    {
                        if (name.Length == 0)
                        {
                            string[] temp = location.Split(new char[] { '\\' });
                            name = temp[temp.Length - 1];
                        }

                        AppItem newApp = new AppItem(location, name, args,dLaunch, adminOnly);
                        
                        try
                        {
                            // GetValue without a default returns null for a missing value, and
                            // Convert.ToBoolean of a null object gives false without throwing; the
                            // catch handles text that is not a boolean.
                            newApp.autoLaunch = Convert.ToBoolean(subkey.GetValue("AutoLaunch"));
                        }
                        catch
                        {
                            newApp.autoLaunch = false;
                        }

                        try
                        {
                            newApp.WaitForNetwork = Convert.ToBoolean(subkey.GetValue("WaitForNetwork"));
                        }
                        catch
                        {
                            newApp.WaitForNetwork = false;
                        }

                        try
                        {
                            newApp.WaitForInternet = Convert.ToBoolean(subkey.GetValue("WaitForInternet"));
                        }
                        catch
                        {
                            newApp.WaitForInternet = false;
                        }

                        try
                        {
                            newApp.persistent = Convert.ToBoolean(subkey.GetValue("Persistent"));
                        }
                        catch
                        {
                            newApp.persistent = false;
                        }

                        try
                        {
                            // The value is cast to string first, so a DWORD exitAction makes the
                            // cast throw and gives 0, while a string "2" gives 2.
                            newApp.exitAction = Convert.ToInt32((string)subkey.GetValue("exitAction","0"));
                        }
                        catch
                        {
                            newApp.exitAction = 0;
                        }

                        try
                        {
                            newApp.windowMaximized = Convert.ToBoolean((string)subkey.GetValue("windowMaximized", "False"));
                        }
                        catch
                        {
                            newApp.windowMaximized = false;
                        }

                        try
                        {
                            // CustomIcon is passed as an object, so the text "True" or a non-zero
                            // DWORD both give true.
                            newApp.isCustomIcon = Convert.ToBoolean(subkey.GetValue("CustomIcon",false));
                        }
                        catch
                        {
                            newApp.isCustomIcon = false;
                        }

                        try
                        {
                            newApp.iconPath = subkey.GetValue("iconPath","").ToString();
                        }
                        catch
                        {
                            newApp.iconPath = "";                            
                        }

                        apps.Add(newApp);

                        // Matching uses the registry subkey name, not the display name. writeApps
                        // names subkeys "appN" and stores that same "appN" in AutoStart, so the
                        // pair survives a write followed by a reload.
                        if (autoStartName.Length != 0)
                        {
                            if (subkey_name.ToLower() == autoStartName.ToLower())
                            {
                                autoStart = newApp;
                            }
                        }

                    }
                }
            }

        }
        /// <summary>
        /// Rebuilds sites from the Sites subkey. Unlike loadApps, every subkey that opens becomes a
        /// SiteEntry, even without an address. _defaultSite is cleared first and then set to the
        /// site whose subkey name matches DefaultSite ignoring case, and that site is flagged
        /// IsHome.
        /// </summary>
        private void loadSites()
        {
            sites.Clear();
            this._defaultSite = null;
            
            RegistryKey key = loadCShellSubKey("Sites");
            
            if (key == null) { return; }
            
            String defaultSiteName = "";
            try
            {
                // A DefaultSite that is not a string makes the cast throw and counts as no default
                // site.
                defaultSiteName = (string)key.GetValue("DefaultSite","");
            }
            catch
            {
                defaultSiteName = "";
            }

            try
            {
                ieRestrictions = (string)key.GetValue("browserRestrictions", "");
            }
            catch { ieRestrictions = ""; }

            foreach (string subkey_name in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subkey_name);
                if (subkey != null)
                {
                    string name = "";
                    string location = "";
                    // A missing DisplayName or Address gives null rather than an exception; the
                    // catch fires only on a non-string value and then both fields get fallbacks.
                    try
                    {
                        name = (string)subkey.GetValue("DisplayName");
                        location = (string)subkey.GetValue("Address");
                        
                    }
                    catch //Should try to get whatever it can.
                    {
                        name = "No Name";
                        location = "";
                        
                    }

                    SiteEntry newSite = new SiteEntry(location, name);
                    
                    try
                    {
                        newSite.UseIE = Convert.ToBoolean(subkey.GetValue("UseIE", "False"));
                    }
                    catch
                    {
                        newSite.UseIE = false;
                    }
                    try
                    {
                        newSite.FullscreenIE = Convert.ToBoolean(subkey.GetValue("FullscreenIE","False"));
                    }
                    catch
                    {
                        newSite.FullscreenIE = false;
                    }
                    try
                    {
                        newSite.embedIE = Convert.ToBoolean(subkey.GetValue("EmbedIE", "False"));
                    }
                    catch
                    {
                        newSite.embedIE = false;
                    }
                    try
                    {
                        newSite.closeEmbedIE = Convert.ToBoolean(subkey.GetValue("CloseEmbedIE", "False"));
                    }
                    catch
                    {
                        newSite.closeEmbedIE = false;
                    }

                    try
                    {
                        newSite.WaitForNetwork = Convert.ToBoolean(subkey.GetValue("WaitForNetwork", "False"));
                    }
                    catch
                    {
                        newSite.WaitForNetwork = false;
                    }

                    try
                    {
                        newSite.WaitForInternet = Convert.ToBoolean(subkey.GetValue("WaitForInternet", "False"));
                    }
                    catch
                    {
                        newSite.WaitForInternet = false;
                    }

                    // Both branches add the site; the else branch only adds the default-site test,
                    // so an empty DefaultSite is never compared against a key name.
                    if (defaultSiteName.Length == 0) { sites.Add(newSite);   }
                    else
                    {
                        if (subkey_name.ToLower() == defaultSiteName.ToLower())
                        {
                            _defaultSite = newSite;
                            newSite.IsHome = true;

                        }
                        sites.Add(newSite);
                    }
                    
                }
                
            }

        }
        
        private void loadGroups()
        {
            RegistryKey key = loadCShellSubKey("Profiles");
            
            if (key == null)
            {
                return;
            }

            foreach (String subkey_name in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subkey_name);
                if (subkey != null)
                {
                    if (subkey.GetValue("Users") != null)
                    {
                        string temp = (subkey.GetValue("Users") as string).ToLower().TrimEnd(',');
                        string[] users = temp.Split(',');
                        ObservableCollection<GroupUser> userList = new ObservableCollection<GroupUser>();
                        for (int i = 0; i < users.Length; i++)
                        {
                            userList.Add(new GroupUser(users[i]));
                        }
                        Group group = new Group();
                        group.GroupName = subkey_name;
                        group.OldGroupName = subkey_name;
                        group.UserList = userList;
                        GroupList.Add(group);
                    }
                    else
                    {
                        Group group = new Group();
                        group.GroupName = subkey_name;
                        group.OldGroupName = subkey_name;
                        GroupList.Add(group);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds or replaces one PluginType per subkey of the literal Plugins path, keyed by subkey
        /// name; the table is not cleared, so entries whose subkey is gone remain. A missing
        /// Plugins key returns with the table unchanged, and a non-string pluginEXE is caught and
        /// leaves an empty path.
        /// </summary>
        private void loadPluginTypes()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\HP\\ZalbeVio\\Plugins");

            if (key == null)
            {
                return;
            }

            foreach (String subkey_name in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subkey_name);
                if (subkey != null)
                {
                    String exe = "";
                    try
                    {
                        exe = (string)subkey.GetValue("pluginEXE", "");
                    }
                    catch { };

                    pluginTypes[subkey_name] = new PluginType()
                    {
                        Plug = subkey_name,
                        Path_To_Exe = exe
                    };
                }
            }
        }

        /// <summary>
        /// Reads the two exit-behavior names and CitrixExitAction from PowerOptions, then maps the
        /// names through applyPowerOptions. A missing name is written back as "none"; when the key
        /// was opened read-only that write throws and is ignored, but the name is still "none". If
        /// the key cannot be opened at all, both names stay "none", giving exitBehavior restartApp
        /// and citrixExitBehavior none.
        /// </summary>
        private void loadPoweroptions()
        {
            RegistryKey key = loadCShellSubKey("PowerOptions");

            string exit = "none";
            string exitCitrix = "none";

            if (key != null)
            {
                try
                {
                    exit = (string)key.GetValue("ActiveAppExitBehavior");
                    if (exit == null)
                    {
                        exit = "none";
                        key.SetValue("ActiveAppExitBehavior", exit);
                    }

                }
                catch (Exception) 
                {
                }

                try
                {
                    exitCitrix = (string)key.GetValue("exitCitrixBehavior");
                    if (exitCitrix == null)
                    {
                        exitCitrix = "none";
                        key.SetValue("exitCitrixBehavior", exitCitrix);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // citrixExitAction goes through its setter, so this raises PropertyChanged; a
                    // value Convert.ToInt32 rejects gives 0.
                    citrixExitAction = Convert.ToInt32(key.GetValue("CitrixExitAction", 0));
                }
                catch { citrixExitAction = 0; }
            }
            // Runs whether or not the key opened, so every reload resets both exit behaviors.
            applyPowerOptions(exit, exitCitrix);
        }

        /// <summary>
        /// Sets the exit behaviours from their stored names.
        /// </summary>
        private void applyPowerOptions(string exit, string exitCitrix)
        {
            // Names are compared in lowercase, so the enum names that the writers store through
            // ToString, such as "restartApp", map back here. An unknown name or "none" gives
            // restartApp for the app behavior.
            switch (exit.ToLower())
            {
                case "restartapp":
                    exitBehavior = activeAppExitBehavior.restartApp;
                    break;
                case "restartsystem":
                    exitBehavior = activeAppExitBehavior.restartSystem;
                    break;
                case "logout":
                    exitBehavior = activeAppExitBehavior.logout;
                    break;
                case "shutdown":
                    exitBehavior = activeAppExitBehavior.shutdown;
                    break;
                default:
                    exitBehavior = activeAppExitBehavior.restartApp;
                    break;
            }

            // Differs from the first switch only in its default: an unknown name gives none, so a
            // stored "none" survives a write and reload unchanged.
            switch (exitCitrix.ToLower())
            {
                case "restartapp":
                    citrixExitBehavior = activeAppExitBehavior.restartApp;
                    break;
                case "restartsystem":
                    citrixExitBehavior = activeAppExitBehavior.restartSystem;
                    break;
                case "logout":
                    citrixExitBehavior = activeAppExitBehavior.logout;
                    break;
                case "shutdown":
                    citrixExitBehavior = activeAppExitBehavior.shutdown;
                    break;
                default:
                    citrixExitBehavior = activeAppExitBehavior.none;
                    break;
            }
        }

        #region Save Configuration

        /// <summary>
        /// Writes the CurrentSettings tree to path through writeToFileRegForm. It does nothing
        /// while CurrentSettings is null, so GatherCurrentSettings or LoadSettingsFile has to run
        /// first; a write failure is logged rather than thrown.
        /// </summary>
        public void WriteCurrentSettings(string path)
        {
            if (CurrentSettings != null)
            {
                try
                {
                    CurrentSettings.writeToFileRegForm(path, true);
                }
                catch (Exception e)
                {
                    this.log.Log("Failed writing settings to file location" + path + " error: " + e.Message, Util.LogLevel.SEVERE);
                }
            }
        }

        


        /// <summary>
        /// Discards the previous tree and rebuilds CurrentSettings from the in-memory fields, one
        /// top-level section per area. Most sections are named by the root section string plus "\\"
        /// and the area name, and the kiosk section uses the root string itself, so the tree
        /// matches the registry layout. Each gatherer has its own try, so a failure leaves out that
        /// area's section and the rest are still added.
        /// </summary>
        public void GatherCurrentSettings()
        {
            CurrentSettings = new ZalveVo.KRegParser();
            // The root section is "HKEY_LOCAL_MACHINE\\" followed by RootPath, the same full name
            // the file-side loaders fall back to.
            string rootSection = "HKEY_LOCAL_MACHINE\\" + RootPath;
            try
            {
                gatherCitrixSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering Citrix Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherKioskSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering kisok settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherAppSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering app settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherCPLSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering CPL settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherLogSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering log settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherUISettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering UI settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherPlugInSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gatthering plugin settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherProtocolSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering protocol settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherPowerSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering power settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherSiteSettings(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering site settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                gatherConnections(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering connection settings error: " + e.Message, Util.LogLevel.SEVERE);
            }

            try
            {
                gatherConnectionGroups(rootSection);
            }
            catch (Exception e)
            {
                log.Log("Failed gathering connection group settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                GatherBehaviorsSettings(rootSection);
            }
            catch(Exception e)
            {
                log.Log("Failed gathering behaviors settings error: " + e.Message, Util.LogLevel.SEVERE);
            }
        }


        private void gatherCitrixSettings(string headerBase)
        {
            // Each gatherer creates the tree when it is missing, so it can also run on its own
            // outside GatherCurrentSettings.
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection citrixHeader = new ZalveVo.KIniSection();
            // Builds the "StoreFront" section: the joined titles, then one child per profile named
            // by connectionName with the values LoadCitrixProfiles reads, and under it one
            // grandchild "app0", "app1", and so on per auto-launch resource, holding that
            // resource's id as name.
            citrixHeader.SetSectionName(headerBase + "\\StoreFront");
            if (netScalerTitles != null)
            {
                // Titles are joined without spaces; the loaders split on commas and lowercase, so
                // ["a", "b"] round-trips through "a,b".
                citrixHeader.AddKeyValue("NetScalerTitles", string.Join(",", netScalerTitles));
            }
            if (citrixProfiles != null && citrixProfiles.Count > 0)
            {
                for (int i = 0; i < citrixProfiles.Count; i++)
                {
                    ZalveVo.KIniSection citrixProfileSection = new ZalveVo.KIniSection();
                    citrixProfileSection.SetSectionName(citrixProfiles[i].connectionName);
                    citrixProfileSection.AddKeyValue("Host", citrixProfiles[i].host);
                    citrixProfileSection.AddKeyValue("Username", citrixProfiles[i].username);
                    citrixProfileSection.AddKeyValue("Password", citrixProfiles[i].password);
                    citrixProfileSection.AddKeyValue("Domain", citrixProfiles[i].domain);
                    citrixProfileSection.AddKeyValue("Type", citrixProfiles[i].type.ToString());
                    citrixProfileSection.AddKeyValue("AutoLaunch", citrixProfiles[i].autoLaunch.ToString());
                    citrixProfileSection.AddKeyValue("WaitForNetwork", citrixProfiles[i].WaitForNetwork.ToString());
                    citrixProfileSection.AddKeyValue("WaitForInternet", citrixProfiles[i].WaitForInternet.ToString());
                    citrixProfileSection.AddKeyValue("AutoLogon", citrixProfiles[i].autoLogon.ToString());
                    citrixProfileSection.AddKeyValue("ExitAction", citrixProfiles[i].exitAction.ToString());
                    citrixProfileSection.AddKeyValue("Timeout", citrixProfiles[i].timeout.ToString());
                    citrixProfileSection.AddKeyValue("LogonMethod", citrixProfiles[i].logonMethod.ToString());                    
                    citrixProfileSection.AddKeyValue("ShowDesktopViewerToolbar", citrixProfiles[i].showDesktopViewerToolbar.ToString());
                    //Autolaunch child sections
                    if (citrixProfiles[i].autoLaunchResources != null && citrixProfiles[i].autoLaunchResources.Count > 0)
                    {
                        for (int j = 0; j < citrixProfiles[i].autoLaunchResources.Count; j++)
                        {
                            ZalveVo.KIniSection appSection = new ZalveVo.KIniSection();
                            appSection.SetSectionName("app" + j);
                            appSection.AddKeyValue("name", citrixProfiles[i].autoLaunchResources[j].id);
                            citrixProfileSection.AddChildSection(appSection);
                        }
                    }

                    citrixHeader.AddChildSection(citrixProfileSection);
                }

            }

            CurrentSettings.setSection(citrixHeader);

            
        }

        /// <summary>
        /// Writes the two smart-card settings as text; loadBehaviorsCS reads them back, using "1"
        /// and "false" when they are absent.
        /// </summary>
        private void GatherBehaviorsSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection behaviorsHeader = new ZalveVo.KIniSection();

            behaviorsHeader.SetSectionName(headerBase + "\\Behaviors");

            behaviorsHeader.AddKeyValue("OnSmartCardRemoval", behaviors.onSmartCardRemoval.ToString());
            behaviorsHeader.AddKeyValue("EnableSmartCardActions", behaviors.enableSmartCardActions.ToString());

            CurrentSettings.setSection(behaviorsHeader);
        }

        /// <summary>
        /// Mirrors writeApps into a section: the header holds the display flag, Launch_WELSAVIK and
        /// AutoStart, and each app becomes child "app0", "app1", and so on in list order. AutoStart
        /// names the child whose item is autoStart; when none is, an empty AutoStart is added after
        /// the loop.
        /// </summary>
        private void gatherAppSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection appHeader = new ZalveVo.KIniSection(); 
            
            
            appHeader.SetSectionName(headerBase + "\\Apps");
            appHeader.AddKeyValue("DisplayZalbeVioBehindApp", _displayThinshellBehindUI ? "true" : "false");
            if (launchWELSAVIK == true)
                appHeader.AddKeyValue("Launch_WELSAVIK", "true");
            else appHeader.AddKeyValue("Launch_WELSAVIK", "false");
            bool autoStartFound = false;
            int aIndex = 0;
            foreach (AppItem currApp in apps)
            {
                // Reference comparison: another AppItem with equal fields does not count as the
                // auto-start item.
                if(currApp == autoStart)
                {
                    appHeader.AddKeyValue("AutoStart","app" + aIndex.ToString());
                    autoStartFound = true;
                }


                ZalveVo.KIniSection aHeader = new ZalveVo.KIniSection();

                aHeader.SetSectionName("app" + aIndex.ToString());
                aHeader.AddKeyValue("DisplayName", currApp.name);
                aHeader.AddKeyValue("path", currApp.location);
                aHeader.AddKeyValue("args", currApp.args);
                aHeader.AddKeyValue("delayLaunch", currApp.delayLaunch.ToString());
                aHeader.AddKeyValue("adminOnly", currApp.adminOnly.ToString());
                aHeader.AddKeyValue("AutoLaunch", currApp.autoLaunch.ToString());
                aHeader.AddKeyValue("WaitForNetwork", currApp.WaitForNetwork.ToString());
                aHeader.AddKeyValue("WaitForInternet", currApp.WaitForInternet.ToString());
                aHeader.AddKeyValue("Persistent", currApp.persistent.ToString());
                aHeader.AddKeyValue("exitAction", currApp.exitAction.ToString());
                aHeader.AddKeyValue("windowMaximized", currApp.windowMaximized.ToString());
                aHeader.AddKeyValue("CustomIcon", currApp.isCustomIcon.ToString());
                aHeader.AddKeyValue("iconPath", currApp.iconPath);
                appHeader.AddChildSection(aHeader);

                aIndex++;
            }
            if (autoStartFound == false)
            {
                appHeader.AddKeyValue("AutoStart", "");
            }

            CurrentSettings.setSection(appHeader);

        }
        /// <summary>
        /// Puts KioskMode in a section named by the root string itself. On a file load,
        /// loadCShellCS reads it from the "Root" section that LoadSettingsFile builds, or from this
        /// full name.
        /// </summary>
        private void gatherKioskSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }
            ZalveVo.KIniSection kioskHeader = new ZalveVo.KIniSection();

            kioskHeader.SetSectionName(headerBase);
            kioskHeader.AddKeyValue("KioskMode", this.kioskMode.ToString());
            
            CurrentSettings.setSection(kioskHeader);

        }
        /// <summary>
        /// Writes each CPL entry as child "cpl0", "cpl1", and so on with the five values
        /// loadCPLSettingsCS reads back; iconPath is written even when it holds the generic
        /// default.
        /// </summary>
        private void gatherCPLSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }


            ZalveVo.KIniSection cplHeader = new ZalveVo.KIniSection();
            ZalveVo.KIniSection cplCurrent;
            int cIndex = 0;
            cplHeader.SetSectionName(headerBase + "\\CPL");

            foreach (ControlPanelItem currcpl in cpls)
            {
                cplCurrent = new ZalveVo.KIniSection();
                cplCurrent.SetSectionName("cpl" + cIndex.ToString());

                cplCurrent.AddKeyValue("DisplayName", currcpl.name);
                cplCurrent.AddKeyValue("PropertyName", currcpl.propertyName);
                cplCurrent.AddKeyValue("path", currcpl.location);
                cplCurrent.AddKeyValue("args", currcpl.args);
                cplCurrent.AddKeyValue("iconPath", currcpl.iconPath);
                
                cIndex++;
                cplHeader.AddChildSection(cplCurrent);
            }

            CurrentSettings.setSection(cplHeader);
        }

        

        /// <summary>
        /// Writes logLevel and DisplayZalbeVioLog as text and each log as child "Log0", "Log1", and
        /// so on with its name and path; loadLogsCS reads the same names back.
        /// </summary>
        private void gatherLogSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection logHeader = new ZalveVo.KIniSection();


            logHeader.SetSectionName(headerBase + "\\Logs");
            logHeader.AddKeyValue("logLevel", _debugLevel.ToString());
            logHeader.AddKeyValue("DisplayZalbeVioLog", _displayThinShellLog.ToString());
            ZalveVo.KIniSection current;
            int lIndex = 0;

            foreach (AppEntry currlog in logs)
            {
                current = new ZalveVo.KIniSection();
                current.SetSectionName("Log" + lIndex.ToString());

                current.AddKeyValue("DisplayName", currlog.name);
                current.AddKeyValue("path", currlog.location);
                
                logHeader.AddChildSection(current);
                lIndex++;
            }

            CurrentSettings.setSection(logHeader);
        }
        /// <summary>
        /// UI fills the section itself through writeSettings, given the base path; a null UI throws
        /// here, which GatherCurrentSettings logs.
        /// </summary>
        private void gatherUISettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection uiHeader = new ZalveVo.KIniSection();            

            UI.writeSettings(uiHeader,headerBase);
            CurrentSettings.setSection(uiHeader);
        }
        /// <summary>
        /// One child per plugin type holding its exe path; types named "application" or "website",
        /// in any case, also get a fixed pluginIcon. loadPlugInCS reads back only pluginEXE.
        /// </summary>
        private void gatherPlugInSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection plugInHeader = new ZalveVo.KIniSection();
            plugInHeader.SetSectionName(headerBase + "\\Plugins");

            foreach (PluginType type in pluginTypes.Values)
            {
                ZalveVo.KIniSection plugInClass = new ZalveVo.KIniSection();

                plugInClass.SetSectionName(type.Plug);
                plugInClass.AddKeyValue("pluginEXE", type.Path_To_Exe);

                if (type.Plug.ToLower() == "application")
                {
                    plugInClass.AddKeyValue("pluginIcon", "Images/App.xaml");
                }
                else if (type.Plug.ToLower() == "website")
                {
                    plugInClass.AddKeyValue("pluginIcon", "Images/Website.xaml");
                }
                plugInHeader.AddChildSection(plugInClass);
            }

            CurrentSettings.setSection(plugInHeader);
        }
        /// <summary>
        /// Writes one child per entry of Types with the seven values loadProtocolSettings reads
        /// back. The verb names are lowercase here while LoadConTypes reads "Launch" and "Create";
        /// registry value names ignore case, so an import through the registry matches both.
        /// </summary>
        private void gatherProtocolSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection protocolHeader = new ZalveVo.KIniSection();

            protocolHeader.SetSectionName(headerBase + "\\Protocols");

            foreach (ZalveVo.ConnectionType type in Types.Values)
            {
                ZalveVo.KIniSection protocolClass = new ZalveVo.KIniSection();

                protocolClass.SetSectionName(type.Connection_type_name);
                protocolClass.AddKeyValue("protocol_exe", type.protocol_exe);
                protocolClass.AddKeyValue("pluginIcon", type.path_to_icon);
                protocolClass.AddKeyValue("launch", type.Launch);
                protocolClass.AddKeyValue("create", type.Create);
                protocolClass.AddKeyValue("delete", type.Delete);
                protocolClass.AddKeyValue("edit", type.Edit);
                protocolClass.AddKeyValue("pluginEXE", type.path_to_exe);

                protocolHeader.AddChildSection(protocolClass);
            }

            CurrentSettings.setSection(protocolHeader);

        }
        /// <summary>
        /// Follows the same scheme as gatherAppSettings: browserRestrictions and DefaultSite in the
        /// header and each site as child "site0", "site1", and so on, with DefaultSite naming the
        /// child whose entry is defaultSite by reference, or empty when none is.
        /// </summary>
        private void gatherSiteSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection siteHeader = new ZalveVo.KIniSection();
            ZalveVo.KIniSection siteInner;
            bool defaultSiteFound = false;
            int sIndex = 0;
            
            siteHeader.SetSectionName(headerBase + "\\Sites");

            siteHeader.AddKeyValue("browserRestrictions", this.ieRestrictions);


            foreach (SiteEntry currsite in sites)
            {
                if (currsite == defaultSite)
                {
                    siteHeader.AddKeyValue("DefaultSite", "site" + sIndex.ToString());
                    defaultSiteFound = true;
                }

                siteInner = new ZalveVo.KIniSection();
                // Named as the registry names the site's key, and as DefaultSite names it.
                siteInner.SetSectionName("site" + sIndex.ToString());

                siteInner.AddKeyValue("DisplayName", currsite.name);
                siteInner.AddKeyValue("Address", currsite.location);
                siteInner.AddKeyValue("UseIE", currsite.UseIE.ToString());
                siteInner.AddKeyValue("FullscreenIE", currsite.FullscreenIE.ToString());
                siteInner.AddKeyValue("EmbedIE", currsite.embedIE.ToString());
                siteInner.AddKeyValue("CloseEmbedIE", currsite.closeEmbedIE.ToString());
                siteInner.AddKeyValue("WaitForNetwork", currsite.WaitForNetwork.ToString());
                siteInner.AddKeyValue("WaitForInternet", currsite.WaitForInternet.ToString());
                siteHeader.AddChildSection(siteInner);
                sIndex++;
            }
            if (defaultSiteFound == false)
            {
                siteHeader.AddKeyValue("DefaultSite", "");
            }
                        

            CurrentSettings.setSection(siteHeader);

        }
        /// <summary>
        /// Stores the enum names through ToString, such as "restartApp" or "none", and
        /// citrixExitAction as digits; applyPowerOptions compares in lowercase, so the names read
        /// back.
        /// </summary>
        private void gatherPowerSettings(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }


            ZalveVo.KIniSection powerHeader = new ZalveVo.KIniSection();



            powerHeader.SetSectionName(headerBase + "\\PowerOptions");
            powerHeader.AddKeyValue("ActiveAppExitBehavior", exitBehavior.ToString());
            powerHeader.AddKeyValue("exitCitrixBehavior", citrixExitBehavior.ToString());
            powerHeader.AddKeyValue("CitrixExitAction", citrixExitAction.ToString());


            CurrentSettings.setSection(powerHeader);

        }
        /// <summary>
        /// Groups connections under one child per type in cynoTecSettings.Types; a connection goes
        /// under a type when its Connection_type_name matches. A connection carrying RegValues, as
        /// loadConnectionsCS sets, is added as that whole section; otherwise an empty section with
        /// its name is added. Connections whose type is not in cynoTecSettings.Types are left out,
        /// and no section is set when cynoTecSettings is null.
        /// </summary>
        private void gatherConnections(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection connectionsHeader = new ZalveVo.KIniSection();
            
            
            connectionsHeader.SetSectionName(headerBase + "\\Connections");

            if (cynoTecSettings != null)
            {
                foreach (ZalveVo.ConnectionType type in cynoTecSettings.Types.Values)
                {
                    ZalveVo.KIniSection typeHeader = new ZalveVo.KIniSection();
                    typeHeader.SetSectionName(type.Connection_type_name);

                    foreach (ZalveVo.Connection conn in cynoTecSettings.Connections.Values)
                    {
                        if (conn.Type.Connection_type_name == type.Connection_type_name)
                        {
                            if (conn.RegValues != null)
                            {
                                typeHeader.AddChildSection(conn.RegValues);
                            }
                            else
                            {
                                ZalveVo.KIniSection connHeader = new ZalveVo.KIniSection();
                                connHeader.SetSectionName(conn.ConnectionName);

                                typeHeader.AddChildSection(connHeader);
                            }
                            
                        }
                    }

                    connectionsHeader.AddChildSection(typeHeader);
                }

                CurrentSettings.setSection(connectionsHeader);
            }
        }

        /// <summary>
        /// Writes one child per connection marked parent, named by ConnectionName, with one empty
        /// grandchild per failover connection; loadConnectionsCS reads the group names back to set
        /// parent and rebuild each Failover list.
        /// </summary>
        private void gatherConnectionGroups(string headerBase)
        {
            if (CurrentSettings == null)
            {
                CurrentSettings = new ZalveVo.KRegParser();
            }

            ZalveVo.KIniSection connectionsHeader = new ZalveVo.KIniSection();


            connectionsHeader.SetSectionName(headerBase + "\\Groups");

            if (cynoTecSettings != null && cynoTecSettings.Connections != null || cynoTecSettings.Connections.Count > 0)
            {
                foreach (ZalveVo.Connection conn in cynoTecSettings.Connections.Values)
                {
                    if (conn.parent == true)
                    {
                        ZalveVo.KIniSection groupHeader = new ZalveVo.KIniSection();
                        groupHeader.SetSectionName(conn.ConnectionName);
                        if (conn.Failover != null && conn.Failover.Count > 0)
                        {
                            foreach (ZalveVo.Connection c in conn.Failover)
                            {
                                ZalveVo.KIniSection connHeader = new ZalveVo.KIniSection();
                                connHeader.SetSectionName(c.ConnectionName);
                                groupHeader.AddChildSection(connHeader);
                            }
                        }
                        connectionsHeader.AddChildSection(groupHeader);
                    }
                }
            }
            CurrentSettings.setSection(connectionsHeader);

        }

        #endregion


        #region Load From Memory
        /// <summary>
        /// File-side counterpart of LoadCitrixProfiles. It tries the short "StoreFront" section
        /// first and then the full-path name; citrixProfiles is cleared before the lookup, so a
        /// file without either section leaves no profiles. A missing NetScalerTitles fails in the
        /// try and gives the fixed two-entry array.
        /// </summary>
        private void loadCitrixProfilesCS()
        {
            citrixProfiles.Clear();
           
            ZalveVo.KIniSection citrixHeader = CurrentSettings.getSection("StoreFront");
            if (citrixHeader == null)
            {
                citrixHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\StoreFront");
            }

            if (citrixHeader == null)
            {
                return;
            }

            try
            {
                string NST = citrixHeader.GetValue("NetScalerTitles").ToLower().TrimEnd(',');
                this.netScalerTitles = NST.Split(',');
            }
            catch
            {
                this.netScalerTitles = new String[] { "Citrix Access Gateway", "NetScaler Gateway" };
            }

            // Each child section is one profile named by its section name. Each value has its own
            // try, and a value the conversion rejects falls back to the default assigned in its
            // catch.
            List<ZalveVo.KIniSection> profileHeaders = citrixHeader.GetAllChildSections();

            foreach (ZalveVo.KIniSection profileSection in profileHeaders)
            {
                string name = "";
                try
                {
                    name = profileSection.GetSectionName();
                }
                catch
                {
                    name = "";
                }

                string host = "";
                try
                {
                    host = profileSection.GetValue("Host");
                }
                catch
                {
                    host = "";
                }
                string username = "";
                try
                {
                    username = profileSection.GetValue("Username");
                }
                catch
                {
                    username = "";
                }
                string password = "";
                try
                {
                    password = profileSection.GetValue("Password");
                }
                catch
                {
                    password = "";
                }

                string domain = "";
                try
                {
                    domain = profileSection.GetValue("Domain");
                }
                catch
                {
                    domain = "";
                }
                string type = "";
                try
                {
                    type = profileSection.GetValue("Type");
                }
                catch
                {
                    type = "StoreFront";
                }

                bool autoLaunch = false;
                try
                {
                    autoLaunch = Convert.ToBoolean(profileSection.GetValue("AutoLaunch"));
                }
                catch
                {
                    autoLaunch = false;
                }

                bool autoLogon = false;
                try
                {
                    autoLogon = Convert.ToBoolean(profileSection.GetValue("AutoLogon"));
                }
                catch
                {
                    autoLogon = false;
                }

                int exitAction = 0;
                try
                {
                    exitAction = Convert.ToInt32(profileSection.GetValue("ExitAction"));
                }
                catch
                {
                    exitAction = 0;
                }

                int timeout = 60;
                try
                {
                    timeout = Convert.ToInt32(profileSection.GetValue("Timeout"));
                }
                catch
                {
                    timeout = 60;
                }

                int logonMethod = 0;
                try
                {
                    logonMethod = Convert.ToInt32(profileSection.GetValue("LogonMethod"));
                }
                catch
                {
                    logonMethod = 0;
                }

                bool showDesktopViewerToolbar = false;
                try
                {
                    showDesktopViewerToolbar = Convert.ToBoolean(profileSection.GetValue("ShowDesktopViewerToolbar"));
                }
                catch
                {
                    showDesktopViewerToolbar = false;
                }

                bool wait4Network = false;
                try
                {
                    wait4Network = Convert.ToBoolean(profileSection.GetValue("WaitForNetwork"));
                }
                catch
                {
                    wait4Network = false;
                }

                bool wait4Internet = false;
                try
                {
                    wait4Internet = Convert.ToBoolean(profileSection.GetValue("WaitForInternet"));
                }
                catch
                {
                    wait4Internet = false;
                }

                // Children of a profile section are its auto-launch resources; each contributes
                // its name value, or an empty name when reading fails.
                List<Thinshell_Three.Citrix.CitrixResource> autoLaunchResources = new List<Thinshell_Three.Citrix.CitrixResource>();
                List<ZalveVo.KIniSection> citrixResourceSections = profileSection.GetAllChildSections();
                string resourceName = "";

                foreach (ZalveVo.KIniSection citrixResourceSection in citrixResourceSections)
                {
                    try
                    {
                        resourceName = citrixResourceSection.GetValue("name");
                    }
                    catch
                    {
                        resourceName = "";
                    }
                    autoLaunchResources.Add(new Thinshell_Three.Citrix.CitrixResource(resourceName));
                }

                Thinshell_Three.Citrix.CitrixProfile myCitrixProfile = new Thinshell_Three.Citrix.CitrixProfile(debugLevel,
                    name, host, username, password, domain, type, 
                    autoLaunch, autoLogon, exitAction, timeout, logonMethod,
                    showDesktopViewerToolbar,autoLaunchResources);

                myCitrixProfile.netScalerTitles = new List<string>(this.netScalerTitles);
                myCitrixProfile.WaitForNetwork = wait4Network;
                myCitrixProfile.WaitForInternet = wait4Internet;
                myCitrixProfile.debugLevel = debugLevel;

                citrixProfiles.Add(myCitrixProfile);
            }
        }
        /// <summary>
        /// File-side counterpart of loadApps. apps is cleared only after an Apps section is found,
        /// so a file without one keeps the current list, and autoStart is not cleared either.
        /// </summary>
        private void loadAppsCS()
        {
            ZalveVo.KIniSection appHeader = CurrentSettings.getSection("Apps");
            if (appHeader == null)
            {
                appHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Apps");
            }

            if (appHeader == null)//Nothing to do
            {
                return;
            }


            apps.Clear();

            string displayThinshellBehindApp = appHeader.GetValue("DisplayZalbeVioBehindApp");
            if (displayThinshellBehindApp.ToLower() == "true" || displayThinshellBehindApp.ToLower() == "1")
            {
                _displayThinshellBehindUI = true;
            }
            else
            {
                _displayThinshellBehindUI = false;
            }

            

            string autoStartName = appHeader.GetValue("AutoStart");

            if (autoStartName == null) { autoStartName = ""; }

            string launch_welsavik = appHeader.GetValue("Launch_WELSAVIK");
            if (launch_welsavik != null && launch_welsavik.ToLower() == "true")
            {
                launchWELSAVIK = true;
            }
            else
            {
                launchWELSAVIK = false;
            }

            foreach (ZalveVo.KIniSection currApp in appHeader.GetAllChildSections())
            {
                string name = "";
                string location = "";
                string args = "";
                string sAdminOnly = "";
                bool adminOnly = false;

                name = currApp.GetValue("DisplayName");
                location = currApp.GetValue("path");
                args = currApp.GetValue("args");

                int dLaunch = 0;
                try
                {
                    dLaunch = Int32.Parse(currApp.GetValue("delayLaunch"));
                }
                catch (Exception)
                {
                    dLaunch = 0;
                }

                // The ?? turns a null result into an empty string, which then compares false and
                // leaves adminOnly false.
                sAdminOnly = currApp.GetValue("adminOnly") ?? "";
                adminOnly = (sAdminOnly.ToLower() == "true" || sAdminOnly.ToLower() == "1" || sAdminOnly.ToLower() == "yes");

                if (location.Length != 0)
                {
                    if (name.Length == 0)
                    {
                        string[] temp = location.Split(new char[] { '\\' });
                        name = temp[temp.Length - 1];
                    }

                    AppItem newApp = new AppItem(location, name, args, dLaunch, adminOnly);

                    try
                    {
                        newApp.autoLaunch = Convert.ToBoolean(currApp.GetValue("AutoLaunch"));
                    }
                    catch
                    {
                        newApp.autoLaunch = false;
                    }

                    try
                    {
                        newApp.WaitForNetwork = Convert.ToBoolean(currApp.GetValue("WaitForNetwork"));
                    }
                    catch
                    {
                        newApp.WaitForNetwork = false;
                    }

                    try
                    {
                        newApp.WaitForInternet = Convert.ToBoolean(currApp.GetValue("WaitForInternet"));
                    }
                    catch
                    {
                        newApp.WaitForInternet = false;
                    }

                    try
                    {
                        newApp.persistent = Convert.ToBoolean(currApp.GetValue("Persistent"));
                    }
                    catch
                    {
                        newApp.persistent = false;
                    }

                    try
                    {
                        newApp.exitAction = Convert.ToInt32(currApp.GetValue("exitAction"));
                    }
                    catch
                    {
                        newApp.exitAction = 0;
                    }

                    try
                    {
                        newApp.windowMaximized = Convert.ToBoolean(currApp.GetValue("windowMaximized"));
                    }
                    catch
                    {
                        newApp.windowMaximized = false;
                    }

                    try
                    {
                        newApp.isCustomIcon = Convert.ToBoolean(currApp.GetValue("CustomIcon"));
                    }
                    catch
                    {
                        newApp.isCustomIcon = false;
                    }

                    try
                    {
                        newApp.iconPath = currApp.GetValue("iconPath").ToString();
                    }
                    catch
                    {
                        newApp.iconPath = "";
                    }

                    apps.Add(newApp);

                    if (autoStartName.Length != 0)
                    {
                        // Compared against the child section name, which gatherAppSettings and
                        // writeApps both set to "appN", the same form AutoStart stores.
                        if (currApp.GetSectionName().ToLower() == autoStartName.ToLower())
                        {
                            autoStart = newApp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// cpls is cleared before the section lookup, so a file without a CPL section leaves the
        /// list empty. Entries need path, DisplayName and PropertyName as in loadcpls, and an empty
        /// iconPath gets the generic default.
        /// </summary>
        private void loadCPLSettingsCS()
        {
            cpls.Clear();
            ZalveVo.KIniSection cplHeader = CurrentSettings.getSection("CPL");
            if (cplHeader == null)
            {
                cplHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\CPL");
            }

            if (cplHeader == null)
            {
                return;
            }
            foreach (ZalveVo.KIniSection cplCurr in cplHeader.GetAllChildSections())
            {
                string path = cplCurr.GetValue("path");
                string appName = cplCurr.GetValue("DisplayName");
                string propertyName = cplCurr.GetValue("PropertyName");
                String args = cplCurr.GetValue("args");
                string iconPath = cplCurr.GetValue("iconPath");
                if (string.IsNullOrEmpty(iconPath)) iconPath = "Images/CPLGeneric.xaml";
                if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(appName) && !String.IsNullOrEmpty(propertyName))
                {
                    ControlPanelItem newcpl = new ControlPanelItem(path, appName, propertyName, args, iconPath);
                    this.cpls.Add(newcpl);
                }
            }
        }

        /// <summary>
        /// Replaces pluginTypes with the file's Plugins children, keyed by section name. The table
        /// is cleared only once a section is found, so without one the current table stays;
        /// pluginIcon is not read.
        /// </summary>
        private void loadPlugInCS()
        {
            ZalveVo.KIniSection plugInHeader = CurrentSettings.getSection("Plugins");
            if (plugInHeader == null)
            {
                plugInHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Plugins");
            }
            if (plugInHeader == null)
            {
                return;
            }
            

            pluginTypes.Clear();

            foreach (ZalveVo.KIniSection plugCurr in plugInHeader.GetAllChildSections())
            {
                String exe = "";

                try
                {
                    exe = plugCurr.GetValue("pluginEXE");
                }
                catch { };

                pluginTypes[plugCurr.GetSectionName()] = new PluginType()
                {
                    Plug = plugCurr.GetSectionName(),
                    Path_To_Exe = exe
                };
            }
        }
        /// <summary>
        /// Same rules as loadLogs applied to the Logs section. A non-numeric logLevel throws out
        /// after the display flag is set and before any entry is read, leaving logs empty.
        /// </summary>
        private void loadLogsCS()
        {
            logs.Clear();
            ZalveVo.KIniSection logHeader = CurrentSettings.getSection("Logs");
            if (logHeader == null)
            {
                logHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Logs");
            }

            if (logHeader == null)
            {
                return;
            }

            _displayThinShellLog = false;
            string value = logHeader.GetValue("DisplayZalbeVioLog");
            if (value != null && value.Length > 0) {
                value = value.ToLower();
                if ((value == "true") || (value == "yes") || (value == "1")) {
                    _displayThinShellLog = true;
                }
            }
            value = logHeader.GetValue("logLevel");
            _debugLevel = 0;
            if (value != null && value.Length > 0)
            {
                _debugLevel = Int32.Parse(value);
            }


            foreach (ZalveVo.KIniSection logCurr in logHeader.GetAllChildSections())
            {
                if (logCurr.GetValue("path") != null)
                {
                    AppEntry newLog;

                    if (logCurr.GetValue("DisplayName") == null)
                    {
                        string temp = logCurr.GetValue("path");
                        string[] temp2 = temp.Split(new char[] { '\\' });
                        newLog = new AppEntry(temp2[temp2.Length - 1], logCurr.GetValue("path"));
                    }
                    else
                    {
                        newLog = new AppEntry(logCurr.GetValue("DisplayName"), logCurr.GetValue("path"));
                    }
                    logs.Add(newLog);
                }
            }
        }
        /// <summary>
        /// After LoadSettingsFile the "Root" section carries the values stored directly under the
        /// configuration key. The full-path section is consulted only when no "Root" section exists.
        /// </summary>
        private void loadCShellCS()
        {
            ZalveVo.KIniSection cShellHeader = CurrentSettings.getSection("Root");
            if (cShellHeader == null)
            {
                cShellHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath);
            }
            if (cShellHeader == null)
            {
                return;
            }

            string kioskValue = "False";
            kioskValue = cShellHeader.GetValue("KioskMode");
            if (string.IsNullOrEmpty(kioskValue))
            {
                _kioskMode = false;
            }
            else if (kioskValue.Trim().ToLower() == "true")
            {
                _kioskMode = true;
            }
            else
            {
                _kioskMode = false;
            }

            try
            {
                useVirtualKeyboardNetBrowser = Convert.ToBoolean(cShellHeader.GetValue("UseVirtualKeyboardNetBrowser"));
            }
            catch (Exception) { }

            // DefaultUserInit is read only here; no registry loader in this class sets it.
            _defaultUserInit = cShellHeader.GetValue("DefaultUserInit");

        }
        private void LoadNetScalerTitlesCS()
        {
            ZalveVo.KIniSection stFrontHeader = CurrentSettings.getSection("StoreFront");
            if (stFrontHeader == null)
            {
                stFrontHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\StoreFront");
            }

            if (stFrontHeader == null)
            {
                return;
            }

            try
            {
                string NST = stFrontHeader.GetValue("NetScalerTitles").ToLower().TrimEnd(',');
                this.netScalerTitles = NST.Split(',');
            }
            catch
            {
                this.netScalerTitles = new String[] { "Citrix Access Gateway", "NetScaler Gateway" };
            }
        }
        /// <summary>
        /// Replaces Types with the file's Protocols children, keyed by section name, and clears it
        /// only once a section is found. Missing verbs get "/edit", "/launch", "/delete" and
        /// "/create", the same defaults LoadConTypes uses; an exception while reading a child skips
        /// that child.
        /// </summary>
        private void loadProtocolSettings()
        {
            ZalveVo.KIniSection protocolHeader = CurrentSettings.getSection("Protocols");
            if (protocolHeader == null)
            {
                protocolHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Protocols");
            }

            if (protocolHeader == null)
            {
                return;
            }

            Types.Clear();

            foreach (ZalveVo.KIniSection protocolCurr in protocolHeader.GetAllChildSections())
            {
                string protocol_exe = "";
                string edit = "";
                String launch = "";
                String icon = "";
                String delete = "";
                String exe = "";
                string create = "";

                try
                {
                    protocol_exe = protocolCurr.GetValue("protocol_exe");
                    edit = protocolCurr.GetValue("edit") ?? "/edit";
                    launch = protocolCurr.GetValue("launch") ?? "/launch";
                    icon = protocolCurr.GetValue("pluginIcon");
                    delete = protocolCurr.GetValue("delete") ?? "/delete";
                    exe = protocolCurr.GetValue("pluginEXE");
                    create = protocolCurr.GetValue("create") ?? "/create";
                }
                catch { continue; }

                // Assigning by section name means a repeated name keeps only its last definition.
                Types[protocolCurr.GetSectionName()] = new ZalveVo.ConnectionType()
                {
                    Connection_type_name = protocolCurr.GetSectionName(),
                    Create = create,
                    Launch = launch,
                    Edit = edit,
                    Delete = delete,
                    path_to_exe = exe,
                    protocol_exe = protocol_exe,
                    path_to_icon = icon
                };
            }
        }

        /// <summary>
        /// Missing names become "none" before mapping, so as in loadPoweroptions the app behavior
        /// defaults to restartApp and the other to none; unlike the registry loader, nothing is
        /// written back.
        /// </summary>
        private void loadPowerSettingsCS()
        {
            ZalveVo.KIniSection powerHeader = CurrentSettings.getSection("PowerOptions");
            if (powerHeader == null)
            {
                powerHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\PowerOptions");
            }
            if (powerHeader == null)
            {
                return;
            }

            applyPowerOptions(powerHeader.GetValue("ActiveAppExitBehavior") ?? "none", powerHeader.GetValue("exitCitrixBehavior") ?? "none");
            try
            {
                citrixExitAction = Convert.ToInt32(powerHeader.GetValue("CitrixExitAction"));
            }
            catch { citrixExitAction = 0; }
        }
        /// <summary>
        /// Missing values default to 1 and false. A value Convert rejects throws out of the method,
        /// where UpdateCurrentSettings logs it; if only the second value is bad, onSmartCardRemoval
        /// has already been updated.
        /// </summary>
        private void loadBehaviorsCS()
        {
            ZalveVo.KIniSection behaviorsHeader = CurrentSettings.getSection("Behaviors");
            if (behaviorsHeader == null)
            {
                behaviorsHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Behaviors");
            }
            if (behaviorsHeader == null)
            {
                return;
            }
            behaviors.onSmartCardRemoval = Convert.ToInt32(behaviorsHeader.GetValue("OnSmartCardRemoval") ?? "1");
            behaviors.enableSmartCardActions = Convert.ToBoolean(behaviorsHeader.GetValue("EnableSmartCardActions") ?? "false");
        }
        /// <summary>
        /// A fresh ShellSettings is filled from the section, so the file replaces every UI value
        /// rather than merging into the current ones. Assigning UI raises PropertyChanged("UI")
        /// while the object is still empty; the handler is attached after loadSettings has filled
        /// it.
        /// </summary>
        private void loadUISettingsCS()
        {
            ZalveVo.KIniSection uiHeader = CurrentSettings.getSection("UI");
            if (uiHeader == null)
            {
                uiHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\UI");
            }

            if (uiHeader == null)
            {
                return;
            }
            UI = new ShellSettings();
            UI.loadSettings(uiHeader);
            UI.NotifySettingsEvent += new NotifySettingsDelegate(_child_NotifySettingsEvent);

        }
        /// <summary>
        /// File-side counterpart of loadSites; sites and _defaultSite are reset only after a Sites
        /// section is found, so a file without one keeps the current sites.
        /// </summary>
        private void loadSiteSettingsCS()
        {
            ZalveVo.KIniSection siteHeader = CurrentSettings.getSection("Sites");
            if (siteHeader == null)
            {
                siteHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Sites");
            } 
            if (siteHeader == null)
            {
                return;
            }
            
            sites.Clear();
            this._defaultSite = null;

            String defaultSiteName = "";
            try
            {
                defaultSiteName = siteHeader.GetValue("DefaultSite");
            }
            catch
            {
                defaultSiteName = "";
            }

            try
            {
                ieRestrictions = siteHeader.GetValue("browserRestrictions");
            }
            catch { ieRestrictions = ""; }

            try
            {
                // Files of an earlier form hold the sites below a child "site"; the registry's form
                // holds them directly.
                siteHeader = siteHeader.GetChildSection("site") ?? siteHeader;
            }
            catch { }
       
            foreach (ZalveVo.KIniSection currSite in siteHeader.GetAllChildSections())
            {
                string name = "";
                string location = "";

                try
                {
                    name = currSite.GetValue("DisplayName");
                    location = currSite.GetValue("Address");

                }
                catch //Should try to get whatever it can.
                {
                    name = "No Name";
                    location = "";

                }

                SiteEntry newSite = new SiteEntry(location, name);

                try
                {
                    newSite.UseIE = Convert.ToBoolean(currSite.GetValue("UseIE"));
                }
                catch
                {
                    newSite.UseIE = false;
                }
                try
                {
                    newSite.FullscreenIE = Convert.ToBoolean(currSite.GetValue("FullscreenIE"));
                }
                catch
                {
                    newSite.FullscreenIE = false;
                }
                try
                {
                    newSite.embedIE = Convert.ToBoolean(currSite.GetValue("EmbedIE"));
                }
                catch
                {
                    newSite.embedIE = false;
                }
                try
                {
                    newSite.closeEmbedIE = Convert.ToBoolean(currSite.GetValue("CloseEmbedIE"));
                }
                catch
                {
                    newSite.closeEmbedIE = false;
                }

                try
                {
                    newSite.WaitForNetwork = Convert.ToBoolean(currSite.GetValue("WaitForNetwork"));
                }
                catch
                {
                    newSite.WaitForNetwork = false;
                }

                try
                {
                    newSite.WaitForInternet = Convert.ToBoolean(currSite.GetValue("WaitForInternet"));
                }
                catch
                {
                    newSite.WaitForInternet = false;
                }

                if (defaultSiteName.Length == 0)
                {
                    sites.Add(newSite);
                }
                else
                {
                    if (currSite.GetSectionName().ToLower() == defaultSiteName.ToLower())
                    {
                        _defaultSite = newSite;
                        newSite.IsHome = true;

                    }
                    sites.Add(newSite);
                }
            }
        }
        /// <summary>
        /// Rebuilds cynoTecSettings.Connections from the file in two passes. First, every
        /// grandchild of Connections becomes a Connection named by its section, keeping that
        /// section as RegValues and getting a type built from the matching Types entry, or a blank
        /// ConnectionType when the type name is unknown. Second, each child of the groups section
        /// marks the connection with its name as parent and appends each named child connection to
        /// that connection's Failover list.
        /// </summary>
        private void loadConnectionsCS()
        {
            ZalveVo.KIniSection connHeader = CurrentSettings.getSection("Connections");
            if (connHeader == null)
            {
                connHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\Connections");
            }

            if (connHeader == null)
            {
                return;
            }

            cynoTecSettings.Connections.Clear();

            foreach (ZalveVo.KIniSection typeCurr in connHeader.GetAllChildSections())
            {
                foreach (ZalveVo.KIniSection connCurr in typeCurr.GetAllChildSections())
                {
                    if (cynoTecSettings != null)
                    {
                        ZalveVo.ConnectionType type ;

                        if (Types[typeCurr.GetSectionName()] != null)
                        {
                             type = new ZalveVo.ConnectionType((ZalveVo.ConnectionType)(Types[typeCurr.GetSectionName()]));
                        }
                        else
                        {
                            type = new ZalveVo.ConnectionType();
                        }
                        
                        ZalveVo.Connection conn = new ZalveVo.Connection();

                        conn.ConnectionName = connCurr.GetSectionName();
                        conn.RegValues = connCurr;
                        conn.Type = type;
               
                        cynoTecSettings.Connections.Add(conn.ConnectionName,conn);
                    }
                }
            }

            connHeader = CurrentSettings.getSection("groups");

            if (connHeader == null)
            {
                connHeader = CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + RootPath + "\\groups");
            }


            if (connHeader == null)
            {
                return;
            }

            // Group linking needs loaded connections to attach to, so it stops when the first pass
            // added none.
            if (cynoTecSettings.Connections.Count < 1)
            { return; }

            foreach (ZalveVo.KIniSection groupCurr in connHeader.GetAllChildSections())
            {
                
                if(cynoTecSettings.Connections[groupCurr.GetSectionName()] != null)
                {
                    ((ZalveVo.Connection)cynoTecSettings.Connections[groupCurr.GetSectionName()]).parent = true;
                }

                foreach (ZalveVo.KIniSection connCurr in groupCurr.GetAllChildSections())
                {
                    //add failover

                    if (cynoTecSettings.Connections[connCurr.GetSectionName()] != null)
                    {
                        ((ZalveVo.Connection)cynoTecSettings.Connections[groupCurr.GetSectionName()]).Failover.Add(
                            (ZalveVo.Connection)cynoTecSettings.Connections[connCurr.GetSectionName()]);
                    }
                }
            }
            
        }
        /// <summary>
        /// Imports a .reg-form file. The whole file is parsed into a local parser, the subtree for
        /// "HKEY_LOCAL_MACHINE\\" plus RootPath is located, and each child section is copied into a
        /// fresh CurrentSettings under its short name, such as "Apps". Nothing changes when the
        /// path is blank or the file is missing; when the file exists but lacks that subtree,
        /// CurrentSettings has already been replaced by an empty parser and memory is not reloaded.
        /// </summary>
        public void LoadSettingsFile(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))

                {
                    ZalveVo.KRegParser masterParser = new ZalveVo.KRegParser();
                    if (File.Exists(path))
                    {

                        masterParser.loadFileRegForm(path);
                        CurrentSettings = new ZalveVo.KRegParser();
                        string targetSectionName = "HKEY_LOCAL_MACHINE\\" + RootPath;



                        // Sections in the file are nested by path, so the search starts at the
                        // HKEY_LOCAL_MACHINE section and walks down with findChild.
                        ZalveVo.KIniSection masterHeader = masterParser.getSection("HKEY_LOCAL_MACHINE");
                        ZalveVo.KIniSection targetSection = findChild(masterHeader, targetSectionName);
                        if (targetSection != null)
                        {
                            List<ZalveVo.KIniSection> childSections = targetSection.GetAllChildSections();
                            foreach (ZalveVo.KIniSection child in childSections)
                            {
                                // Children keep their short names, which is why the file-side
                                // loaders look up "Apps" and the like before the full-path name.
                                CurrentSettings.setSection(child);
                            }
                            // Every value stored directly under the configuration key in the file is
                            // carried over: KioskMode, UseVirtualKeyboardNetBrowser, DefaultUserInit,
                            // and a group's Users and Domains.
                            ZalveVo.KIniSection rootSection = new ZalveVo.KIniSection();
                            rootSection.SetAllKeyValues(targetSection.GetAllKeyValues());
                            rootSection.SetSectionName("Root");
                            CurrentSettings.setSection(rootSection);

                            UpdateCurrentSettings();
                        }
                    }
                    else
                        Console.Error.WriteLine("Import path does not exist.");
                }
                else
                    Console.Error.WriteLine("Import path is empty.");
            }
            catch (Exception e)
            {
                this.log.Log("Failed loading settings from file:" + e.Message, Util.LogLevel.SEVERE);
            }
        }
        /// <summary>
        /// Runs every file-side loader in its own try so one broken section does not stop the
        /// others, then rebuilds CurrentSettings from memory and finally notifies bindings. Nothing
        /// runs when CurrentSettings is null.
        /// </summary>
        private void UpdateCurrentSettings()
        {
            if (CurrentSettings == null)
            {
                return;
            }
            try
            {
                loadCitrixProfilesCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Citrix Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                loadAppsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Apps Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }  
            try
            {
                loadCShellCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading CShell Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                loadLogsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Logs Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                loadPowerSettingsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Power Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                loadCPLSettingsCS();
                resetUserSettingsProperties();
                setUserSettingsProperties();
            }
            catch (Exception e)
            {
                log.Log("Failed loading CPL Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }      
            try
            {
                loadUISettingsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading UI Settings error:" + e.Message, Util.LogLevel.SEVERE);
            } 
            try
            {
                loadPlugInCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading PlugIn Settings error:" + e.Message, Util.LogLevel.SEVERE);
            } 
            try
            {
                // Protocols load before connections because loadConnectionsCS looks up each
                // connection's type in Types.
                loadProtocolSettings();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Protocol Settings error:" + e.Message, Util.LogLevel.SEVERE);
            } 
            try
            {
                loadSiteSettingsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Site Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }
            try
            {
                loadConnectionsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Connection Settings error:" + e.Message, Util.LogLevel.SEVERE);
            } 
            try
            {
                loadBehaviorsCS();
            }
            catch (Exception e)
            {
                log.Log("Failed loading Behaviors Settings error:" + e.Message, Util.LogLevel.SEVERE);
            }


            // GatherCurrentSettings replaces CurrentSettings, so after a file load the tree holds
            // the gathered sections under full-path names, not the short-named sections copied
            // from the file.
            GatherCurrentSettings();
            // Pages bound to this object show every imported value, the kiosk and control-panel flags too.
            NotifyPropertyChanged("");
            

        }

        /// <summary>
        /// Walks section down through the backslash-separated parts of regPath, entering a child
        /// only when one with that name exists and otherwise staying where it is, then accepts the
        /// result only if its name equals the last part. Example: for
        /// "HKEY_LOCAL_MACHINE\\software\\A" starting at the HKEY_LOCAL_MACHINE section, the first
        /// part finds no child and is passed over, "software" and "A" are entered, and the name "A"
        /// matches. The final test uses ordinal != on strings, so the case must match exactly; a
        /// null start returns null.
        /// </summary>
        private ZalveVo.KIniSection findChild(ZalveVo.KIniSection section, string regPath)
        {
            if (section == null)
            {
                return section;
            }

            string[] keys = regPath.Split('\\');

            for (int i = 0; i < keys.Length; i++)
            {
                if (section.GetChildSection(keys[i]) != null)
                {
                    section = section.GetChildSection(keys[i]);
                }
            }
            if (section.GetSectionName() != keys[keys.Length - 1])
            {

                return null;
            }

            return section;
        }


        #endregion

        #region Write Configuration To Registry
        /// <summary>
        /// Writes memory back to the registry unless readOnly is set. Each area is written inside
        /// its own try; most writers delete their subkey tree and recreate it, so entries removed
        /// in memory disappear from the registry. Any failure sets failed and one message box
        /// appears at the end, while failures of writeIEBrowserEmulation are ignored.
        /// </summary>
        public void writeToReg()
        {
            if (readOnly)
                return;
            RegistryKey key;
            try
            {
               // If opening or creating the configuration key throws, for example without write
               // access, the method returns after logging, before any area is written and without
               // a message box.
               key = settings.openBaseKey(regHive.localMachine);
                key = key.CreateSubKey("SOFTWARE\\HP\\ZalbeVio");
            }
            catch (Exception e)
            {
                this.log.Log("Unable to load registry : " + e.Message, Util.LogLevel.SEVERE);
                return;
            }

            //if failed is true regardless of what key it is, you couldn't read/write registry settings
            Boolean failed = false;
            try
            {
                writeCShell();
                // The Shell value is the running executable's directory plus "ZalbeVio.exe" when
                // kiosk mode is on, or explorer.exe when it is off.
                writerRegKioskMode(AppDomain.CurrentDomain.BaseDirectory + "ZalbeVio.exe", this.kioskMode);
                this.log.Log(Resources.writeGeneralOptionsSuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteGeneralOptions, Util.LogLevel.SEVERE);
            }
            try
            {
                writeLogs();
                this.log.Log(Resources.writeLogsSuccess, 3);

            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteLogs, Util.LogLevel.SEVERE);
            }
            try
            {
                writeApps();
                this.log.Log(Resources.writeAppsSuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteApps, Util.LogLevel.SEVERE);
            }
            try
            {
                WriteCitrixProfiles();
                this.log.Log("Successfully wrote StoreFront profiles to registry.", 3);
            }
            catch
            {
                failed = true;
                this.log.Log("Unable to write StoreFront profiles to registry.", Util.LogLevel.SEVERE);
            }
            try
            {
                writeCpls();
                this.log.Log(Resources.writeCPLSuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteCPL, Util.LogLevel.SEVERE);
            }
            try
            {
                writeSites();
                this.log.Log(Resources.writeSitesSuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteSites, Util.LogLevel.SEVERE);
            }
            try
            {
                // UI and behaviors write themselves, so each is given RootPath first; otherwise
                // they would write under whatever path they already held.
                UI.rootPath = this.RootPath;
                UI.writeSettings();
                this.log.Log(Resources.writeUISuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWriteUI, Util.LogLevel.SEVERE);
            }
            try
            {
                this.behaviors.rootPath = this.RootPath; 
                this.behaviors.WriteToRegistry();
                this.log.Log("Behaviors wrote to registry successfully", 3);
            }
            catch(Exception)
            {
                failed = true;
                this.log.Log("Behaviors failed to write to registry", Util.LogLevel.SEVERE);
            }
            try
            {
                writePowerOptions();
                this.log.Log(Resources.writePowerOptionsSuccess, 3);
            }
            catch (Exception)
            {
                failed = true;
                this.log.Log(Resources.errorWritePowerOptions, Util.LogLevel.SEVERE);
            }
            try
            {
                // cynoTecSettings saves itself, so it is given the same root before SaveSettings.
                this.cynoTecSettings.registry_root = this.RootPath;
                this.cynoTecSettings.SaveSettings();
                this.log.Log("CynoTec settings saved successfully.", 3);
            }
            catch (Exception e)
            {
                failed = true;
                this.log.Log("Unable to save CynoTec settings : " + e.Message, Util.LogLevel.SEVERE);
                
            }
            try
            {
                writeIEBrowserEmulation();
            }
            catch { }
            if (failed)
            {
                System.Windows.Forms.MessageBox.Show(Resources.UnableToReadRegistry);
            }
        }

        /// <summary>
        /// Sets the browser emulation level for the process file ZalbeVio.exe from the installed
        /// Internet Explorer version. The entry is keyed by executable name, so it must match the
        /// name the shell actually runs under.
        /// </summary>
        private void writeIEBrowserEmulation()
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");
            if (registryKey != null)
            {
                String str = registryKey.GetValue("Version", "").ToString();
                registryKey.Close();

                int emulationValue = 0;
                if (!String.IsNullOrEmpty(str))
                {
                    String[] version = str.Split(new char[] { '.' });
                    if (version.Length > 2)
                    {
                        try
                        {
                            // Worked values: "9.11.9600.19036" gives major 9 and minor 11, so 11 *
                            // 1000 + 1 = 11001. "9.10.9200.16384" gives 10001. "9.0.8112.16421"
                            // gives 9 * 1111 = 9999. "8.0.7601.17514" gives 8888. A major of 7 or
                            // less, fewer than three parts, or a non-numeric part leaves the value at 0
                            // and nothing is written.
                            int major = Convert.ToInt32(version[0]);
                            int minor = Convert.ToInt32(version[1]);

                            if (major >= 9)
                            {
                                if (minor >= 10)
                                    emulationValue = minor * 1000 + 1;
                                else
                                    emulationValue = major * 1111;
                            }

                            else if (major > 7)
                            {
                                emulationValue = major * 1111;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // The FeatureControl key is opened writable and must already exist; when it is
                // missing, the null key makes SetValue throw, which the catch ignores.
                if (emulationValue > 0)
                {
                    try
                    {
                        registryKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                        registryKey.SetValue("ZalbeVio.exe", emulationValue, RegistryValueKind.DWord);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes only KioskMode, as "True" or "False", to its literal configuration path;
        /// CreateSubKey makes the key when needed.
        /// </summary>
        private void writeCShell()
        {
            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);
            cShellKey = cShellKey.CreateSubKey("Software\\HP\\ZalbeVio\\");
            if(cShellKey == null) {throw (new Exception());}
            cShellKey.SetValue("KioskMode", this._kioskMode.ToString());

        }
        
        /// <summary>
        /// Recreates Logs under rootPath: the old tree is deleted, then logLevel,
        /// DisplayZalbeVioLog and one "Log0", "Log1", and so on subkey per entry are written in
        /// list order.
        /// </summary>
        private void writeLogs()
        {
            RegistryKey key;
            RegistryKey subKey;

            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);

            cShellKey = cShellKey.CreateSubKey(rootPath);
            if(cShellKey == null) 
            {throw (new Exception());}

            if (cShellKey.OpenSubKey("Logs") != null)
            { cShellKey.DeleteSubKeyTree("Logs"); }

            key = cShellKey.CreateSubKey("Logs");

            key.SetValue("logLevel", this._debugLevel.ToString());
            key.SetValue("DisplayZalbeVioLog", this._displayThinShellLog.ToString());

            int i = 0;
            foreach (AppEntry currentLog in this.logs)
            {
                subKey = key.CreateSubKey("Log" + i.ToString());
                subKey.SetValue("DisplayName", currentLog.name);
                subKey.SetValue("path", currentLog.location);
                i++;
            }

        }

        /// <summary>
        /// Recreates CPL under rootPath with one "cplN" subkey per entry. A failing entry is
        /// skipped without incrementing i, so the next entry reuses that number and the names stay
        /// consecutive.
        /// </summary>
        private void writeCpls()
        {
            RegistryKey subKey;

            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);

            cShellKey = cShellKey.CreateSubKey(rootPath);
            if (cShellKey.OpenSubKey("CPL") != null)
            { cShellKey.DeleteSubKeyTree("CPL"); }

            RegistryKey key = cShellKey.CreateSubKey("CPL");
            int i = 0;
            foreach (ControlPanelItem currentCPL in this.cpls)
            {
                try
                {
                    subKey = key.CreateSubKey("cpl" + i.ToString());
                    subKey.SetValue("DisplayName", currentCPL.name);
                    subKey.SetValue("PropertyName", currentCPL.propertyName);
                    subKey.SetValue("path", currentCPL.location);
                    subKey.SetValue("args", currentCPL.args);
                    subKey.SetValue("iconPath",currentCPL.iconPath);
                    i++;
                }
                catch
                {
                }
            }
        }

        private void WriteStoreFrontProfiles()
        {
            try
            {
                string subKeyName = "Connections\\StoreFront";
                RegistryKey regKey = settings.openBaseKey(regHive.localMachine);
                regKey = regKey.CreateSubKey(RootPath);

                if (regKey.OpenSubKey(subKeyName) != null)
                { regKey.DeleteSubKeyTree(subKeyName); }

                regKey = regKey.CreateSubKey(subKeyName);

                if (citrixProfiles != null && citrixProfiles.Count > 0)
                {
                    foreach (Thinshell_Three.Citrix.CitrixProfile currP in citrixProfiles)
                    {
                        try
                        {
                            RegistryKey rk = regKey.CreateSubKey(currP.connectionName);
                            rk.SetValue("Host", currP.host);
                            rk.SetValue("Username", currP.username);
                            rk.SetValue("Password", currP.password);
                            rk.SetValue("Domain", currP.domain);
                            rk.SetValue("Type", currP.type.ToString());
                            rk.SetValue("AutoLogon", currP.autoLogon.ToString());
                            rk.SetValue("AutoLaunch", currP.autoLaunch.ToString());
                            rk.SetValue("WaitForNetwork", currP.WaitForNetwork.ToString());
                            rk.SetValue("WaitForInternet", currP.WaitForInternet.ToString());
                            rk.SetValue("ExitAction", currP.exitAction.ToString());
                            rk.SetValue("Timeout", currP.timeout.ToString());
                            rk.SetValue("LogonMethod", currP.logonMethod.ToString());
                            rk.SetValue("ShowDesktopViewerToolbar", currP.showDesktopViewerToolbar.ToString());


                            if (currP.autoLaunchResources != null && currP.autoLaunchResources.Count > 0)
                            {
                                int k = currP.autoLaunchResources.Count;
                                try
                                {
                                    for (int i = 0; i < k; i++)
                                    {
                                        RegistryKey rkr = rk.CreateSubKey("app" + i);
                                        rkr.SetValue("name", currP.autoLaunchResources[i].id);
                                    }
                                }
                                catch { }
                            }

                        }
                        catch { }

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Recreates "StoreFront" under RootPath: NetScalerTitles joined by commas, one subkey per
        /// profile named by connectionName, and "app0", "app1", and so on per auto-launch resource.
        /// Exceptions are caught at the resource, profile and outer levels, so a failing profile is
        /// skipped and the rest are still written.
        /// </summary>
        private void WriteCitrixProfiles()
        {
            try
            {
                
                RegistryKey regKey = settings.openBaseKey(regHive.localMachine);
                regKey = regKey.CreateSubKey(RootPath);

                if (regKey.OpenSubKey("StoreFront") != null)
                { regKey.DeleteSubKeyTree("StoreFront"); }

                regKey = regKey.CreateSubKey("StoreFront");
                if (netScalerTitles != null)
                {
                    regKey.SetValue("NetScalerTitles", string.Join(",", netScalerTitles));
                }

                if (citrixProfiles != null && citrixProfiles.Count > 0)
                {
                    foreach (Thinshell_Three.Citrix.CitrixProfile currP in citrixProfiles)
                    {
                        try
                        {
                            // Two profiles with the same connectionName share one subkey, the
                            // later profile's values overwriting the earlier one's.
                            RegistryKey rk = regKey.CreateSubKey(currP.connectionName);
                            rk.SetValue("Host", currP.host);
                            rk.SetValue("Username", currP.username);
                            rk.SetValue("Password", currP.password);
                            rk.SetValue("Domain", currP.domain);
                            rk.SetValue("Type", currP.type.ToString());
                            rk.SetValue("AutoLogon", currP.autoLogon.ToString());
                            rk.SetValue("AutoLaunch", currP.autoLaunch.ToString());
                            rk.SetValue("ExitAction", currP.exitAction.ToString());
                            rk.SetValue("Timeout", currP.timeout.ToString());
                            rk.SetValue("LogonMethod", currP.logonMethod.ToString());
                            rk.SetValue("ShowDesktopViewerToolbar", currP.showDesktopViewerToolbar.ToString());
                            rk.SetValue("WaitForNetwork", currP.WaitForNetwork.ToString());
                            rk.SetValue("WaitForInternet", currP.WaitForInternet.ToString());

                            if (currP.autoLaunchResources != null && currP.autoLaunchResources.Count > 0)
                            {
                                int k = currP.autoLaunchResources.Count;
                                try
                                {
                                    for (int i = 0; i < k; i++)
                                    {
                                        RegistryKey rkr = rk.CreateSubKey("app" + i);
                                        rkr.SetValue("name", currP.autoLaunchResources[i].id);
                                    }
                                }
                                catch { }
                            }

                        }
                        catch { }

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Recreates Apps under rootPath with the header values and "app0", "app1", and so on in
        /// list order. AutoStart is set to the subkey of the item that is autoStart by reference,
        /// or to an empty string; loadApps reads these names back to restore autoStart.
        /// </summary>
        private void writeApps()
        {
            bool autoStartFound = false;    
            RegistryKey subKey;

            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);

            cShellKey = cShellKey.CreateSubKey(rootPath);

            if (cShellKey.OpenSubKey("Apps") != null)
            { cShellKey.DeleteSubKeyTree("Apps"); }

            RegistryKey key = cShellKey.CreateSubKey("Apps");

            key.SetValue("DisplayZalbeVioBehindApp", this._displayThinshellBehindUI == true ? "true" : "false");
            int i = 0;

            
            if (this.launchWELSAVIK == true)
                key.SetValue("Launch_WELSAVIK", "true");
            else
                key.SetValue("Launch_WELSAVIK", "false");



            foreach (AppItem currentApp in this.apps)
            {
                if (currentApp == this.autoStart)
                {
                    key.SetValue("AutoStart", "app" + i.ToString());
                    autoStartFound = true;
                }

                subKey = key.CreateSubKey("app" + i.ToString());


                subKey.SetValue("DisplayName", currentApp.name);
                subKey.SetValue("path", currentApp.location);
                subKey.SetValue("args", currentApp.args);
                subKey.SetValue("delayLaunch", currentApp.delayLaunch.ToString());
                subKey.SetValue("adminOnly", currentApp.adminOnly.ToString());
                subKey.SetValue("AutoLaunch", currentApp.autoLaunch.ToString());
                subKey.SetValue("WaitForNetwork", currentApp.WaitForNetwork.ToString());
                subKey.SetValue("WaitForInternet", currentApp.WaitForInternet.ToString());
                subKey.SetValue("Persistent", currentApp.persistent.ToString());
                subKey.SetValue("exitAction", currentApp.exitAction.ToString());
                subKey.SetValue("windowMaximized", currentApp.windowMaximized.ToString());
                subKey.SetValue("CustomIcon", currentApp.isCustomIcon.ToString());
                subKey.SetValue("iconPath", currentApp.iconPath);
                i++;
            }
            if (autoStartFound == false)
            {
                key.SetValue("AutoStart", "");
            }
        }
        
        /// <summary>
        /// Recreates PowerOptions with both enum names from ToString and citrixExitAction as
        /// digits, the form loadPoweroptions and applyPowerOptions read back.
        /// </summary>
        private void writePowerOptions()
        {
            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);
            RegistryKey key = cShellKey.CreateSubKey(rootPath);
            if (key == null)
            {
                key = cShellKey.CreateSubKey(rootPath);
            }

            if (key.OpenSubKey("PowerOptions") != null)
            { key.DeleteSubKeyTree("PowerOptions"); }

            key = key.CreateSubKey("PowerOptions");

            key.SetValue("ActiveAppExitBehavior", exitBehavior.ToString());
            key.SetValue("exitCitrixBehavior", citrixExitBehavior.ToString());
            key.SetValue("CitrixExitAction", citrixExitAction.ToString());
        }

        /// <summary>
        /// Recreates Sites with browserRestrictions, DefaultSite and "site0", "site1", and so on in
        /// list order. DefaultSite starts as "none" and ends as the matched "siteN" or, when no
        /// site is defaultSite, an empty string.
        /// </summary>
        private void writeSites()
        {
            bool defaultSiteFound = false;    
            RegistryKey subKey;

            RegistryKey cShellKey = settings.openBaseKey(regHive.localMachine);

            cShellKey = cShellKey.CreateSubKey(rootPath);


            if (cShellKey.OpenSubKey("Sites") != null)
            { cShellKey.DeleteSubKeyTree("Sites"); }

            RegistryKey key = cShellKey.CreateSubKey("Sites");

            key.SetValue("browserRestrictions", this.ieRestrictions);
            key.SetValue("DefaultSite", "none");
            int i = 0;

            foreach (SiteEntry currentSite in this.sites)
            {
                if (currentSite == this.defaultSite)
                {
                    key.SetValue("DefaultSite", "site" + i.ToString());
                    defaultSiteFound = true;
                }


                subKey = key.CreateSubKey("site" + i.ToString());
                
                subKey.SetValue("DisplayName", currentSite.name);
                subKey.SetValue("Address", currentSite.location);
                subKey.SetValue("UseIE", currentSite.UseIE.ToString());
                subKey.SetValue("FullscreenIE", currentSite.FullscreenIE.ToString());
                subKey.SetValue("EmbedIE", currentSite.embedIE.ToString());
                subKey.SetValue("CloseEmbedIE", currentSite.closeEmbedIE.ToString());
                subKey.SetValue("WaitForNetwork", currentSite.WaitForNetwork.ToString());
                subKey.SetValue("WaitForInternet", currentSite.WaitForInternet.ToString());

                i++;
            }
            if (defaultSiteFound == false)
            {
                key.SetValue("DefaultSite", "");
            }

        }

        private void writeProfiles()
        {
            RegistryKey subKey;


            RegistryKey key = settings.openBaseKey(regHive.localMachine).OpenSubKey("SOFTWARE\\HP\\ZalbeVio", true);
            if (key.OpenSubKey("Profiles") != null)
            { key.DeleteSubKeyTree("Profiles"); }

            key = key.CreateSubKey("Profiles");

            String users;
            for (int i = 0; i < GroupList.Count; i++)
            {
                subKey = key.CreateSubKey(GroupList[i].GroupName);
                users = "";
                foreach (GroupUser u in GroupList[i].UserList)
                {
                    users = users + u.UserName + ",";
                }
                subKey.SetValue("Users", users);
            }
        }
        
        /// <summary>
        /// Sets the Winlogon Shell value under HKEY_LOCAL_MACHINE, the program Windows starts as
        /// the user shell at logon: exePath when isKiosk is true, otherwise explorer.exe. Without
        /// write access the open or the write throws, and the exception reaches the caller.
        /// </summary>
        public void writerRegKioskMode(String exePath, Boolean isKiosk)
        {

            using (RegistryKey key = settings.openBaseKey(regHive.localMachine).OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true))
            {
                if (isKiosk == true)
                {
                    key.SetValue("Shell", exePath);
                }
                else
                {
                    key.SetValue("Shell", "explorer.exe");
                }
            }
        }
        #endregion

        #region Import/Export

        /// <summary>
        /// Recursively turns key and its subtree into .reg text lines: a blank line, "[full key
        /// name]", one quoted name=value line per value, then each subkey in the same form. Each
        /// value is written as its ToString text in string form, so a DWORD 5 becomes "5" and
        /// importReg restores it as a string value.
        /// </summary>
        public List<string> exportReg(RegistryKey key)
        {
            List<string> lines = new List<string>();
            lines.Add("");

            lines.Add("[" + key.Name + "]");

            foreach (string value in key.GetValueNames())
            {
                lines.Add(formatRegLine(value, key.GetValue(value).ToString()));
            }
            if (key.SubKeyCount > 0)
            {
                foreach (string registrySubKey in key.GetSubKeyNames())
                {
                    lines.AddRange(exportReg(key.OpenSubKey(registrySubKey)));
                }
            }

            return lines;
        }

        /// <summary>
        /// Escapes backslashes before quotes, so the backslash added for a quote is not doubled
        /// again. Example: a\b"c becomes a\\b"c and then a\\b\"c. The value name is not escaped.
        /// </summary>
        private string formatRegLine(string key, string value)
        {
            value = value.Replace("\\", "\\\\");
            value = value.Replace("\"", "\\\"");

            return "\"" + key + "\"=\"" + value + "\"";
        }

        /// <summary>
        /// Writes a Unicode .reg file: the header line, the configuration key from rootPath down,
        /// then the Winlogon key with only its Shell value, so importing the file also restores the
        /// shell setting. Any failure is caught and reported only on standard error, and the file
        /// may be left partly written.
        /// </summary>
        public void exportReg(string exportPath)
        {
            try
            {
                RegistryKey rootReg = settings.openBaseKey(regHive.localMachine);
                RegistryKey m_key = rootReg.OpenSubKey(rootPath); //path to applications own key
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(exportPath, false, System.Text.Encoding.Unicode))
                {
                    sw.WriteLine("Windows Registry Editor Version 5.00");
                    foreach (string line in this.exportReg(m_key))
                    {
                        sw.WriteLine(line);
                    }

                    rootReg = settings.openBaseKey(regHive.localMachine);
                    rootReg = rootReg.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", false);
                    sw.WriteLine("");
                    sw.WriteLine("[" + rootReg.Name + "]");
                    // The Shell path has its backslashes doubled to match .reg escaping, the same
                    // as formatRegLine does for values.
                    sw.WriteLine("\"Shell\"=\"" + rootReg.GetValue("Shell").ToString().Replace("\\", "\\\\") + "\"");
                }
            }
            catch
            {
                Console.Error.WriteLine("Unable to load ZalbeVio registry.");
            }
        }

        /// <summary>
        /// Replaces the configuration key with a Unicode .reg file's contents. The whole rootPath
        /// tree is deleted first, then lines are read in order: a "[...]" line sets the current
        /// key, opening or creating it, and a line starting with a double quote sets a string value
        /// under the current key. Other lines, such as the header, are ignored, and the deletion
        /// stands even if a later line fails.
        /// </summary>
        public void importReg(string importPath)
        {
            if (string.IsNullOrEmpty(importPath))
            {
                Console.Error.WriteLine("Import path is missing.");
                return;
            }
            using (StreamReader sr = new StreamReader(importPath, System.Text.Encoding.Unicode))
            {

                RegistryKey rootReg = settings.openBaseKey(regHive.localMachine);
                if (!string.IsNullOrEmpty(rootPath))
                {
                    try
                    {
                        // Deleting first means keys absent from the file do not survive the
                        // import; a failed delete, such as when no tree exists yet, is ignored.
                        rootReg.DeleteSubKeyTree(rootPath);
                    }
                    catch { }
                }

                string curLine = "";
                string strKeyPath = "";
                while (!sr.EndOfStream)
                {
                    curLine = sr.ReadLine();

                    if (isKeySection(curLine))
                    {
                        strKeyPath = processKeySection(curLine);

                        RegistryKey keySection = rootReg.OpenSubKey(strKeyPath, true);
                        if (keySection == null)
                        {
                            keySection = rootReg.CreateSubKey(processKeySection(curLine));
                        }
                    }
                    if (isKeyValue(curLine))
                    {
                        RegistryKey keySection = rootReg.OpenSubKey(strKeyPath, true);
                        if (keySection == null)
                        {
                            keySection = rootReg.CreateSubKey(strKeyPath);
                        }
                        Tuple<string, string> keyvalue = processKeyValue(curLine);

                        keySection.SetValue(keyvalue.Item1, keyvalue.Item2);
                    }
                }
            }


        }

        #region Parsing Strings
        //Check if the string is a key
        private bool isKeySection(string strLine)
        {
            // A line is a key header when its first non-blank character is '['; blank lines return
            // false.
            strLine = strLine.Trim();
            if (string.IsNullOrEmpty(strLine))
            {
                return false;
            }
       
            if (strLine[0] != '[')
            {
                return false;
            }

            return true;
        }

        private string processKeySection(string strLine)
        {
            //strip away all [] lines and trim all the whitespace.
            /* 
             Format must match
             [HKEY_LOCAL_MACHINE\SOFTWARE\Vendor\Product\Protocols]
             
             Then it removes HKEY_LOCAL_MACHINE\
             
             Leaving you with 
             
             SOFTWARE\Vendor\Product\Protocols
             
             To be used with rootReg.OpenSubKey(). 
            */

            strLine = strLine.Trim();
            // Substring(20, endMarker - 19) skips the first 20 characters, the '[' plus
            // "HKEY_LOCAL_MACHINE\" (1 + 19), and stops before the ']'. Example:
            // "[HKEY_LOCAL_MACHINE\SOFTWARE\A]" has length 31, endMarker becomes 29, and
            // Substring(20, 10) gives "SOFTWARE\A". Removing "\Wow6432Node" maps a path from the
            // 32-bit registry view onto the plain path.
            int endMarker = strLine.Length - 1;
            if (strLine[endMarker] == ']')
            {
                --endMarker;
            }            
            
            string keyPath = strLine.Substring(20,endMarker - 19);
            keyPath = keyPath.Replace("\\Wow6432Node","");
            return keyPath;

        }

        private bool isKeyValue(string strLine)
        {
            // Value lines start with a double quote after trimming; header, blank and "@="
            // default-value lines are not treated as values.
            strLine = strLine.Trim();
            if (string.IsNullOrEmpty(strLine))
            {
                return false;
            }

            if (strLine[0] != '"')
            {
                return false;
            }

            return true;
        }

        private Tuple<String,String> processKeyValue(string strLine)
        {
            // Splits on the first '=' only, so an '=' inside the value is kept, then drops one
            // character from each end of both parts, which removes the surrounding quotes. The \"
            // escapes are undone before the \\ escapes. Example: the line "path"="C:\\x" yields
            // the pair ("path", "C:\x").
            strLine = strLine.Trim();

            String[] keyValue = strLine.Split(new char[] { '=' }, 2);
            string key = keyValue[0].Substring(1,keyValue[0].Length-2);
            string value = keyValue[1].Substring(1,keyValue[1].Length-2);

            StringBuilder sb = new StringBuilder(value);
            sb = sb.Replace("\\\"", "\"");
            sb = sb.Replace("\\\\", "\\");

            return Tuple.Create(key, sb.ToString());
        }

        #endregion

        #endregion
        
        

        /// <summary>
        /// Fills types from the literal Protocols path, one ConnectionType per subkey keyed by
        /// subkey name; entries are added or replaced, never cleared. A missing Protocols key
        /// throws inside the try and is swallowed, leaving types as it was.
        /// </summary>
        private void LoadConTypes()
        {
            try
            {
                RegistryKey key = settings.openBaseKey(regHive.localMachine);
                String root = "software\\HP\\ZalbeVio\\Protocols";
                key = key.OpenSubKey(root);

                if (key == null)
                {
                    throw (new Exception("Unable to open key: " + root));
                }

                String[] names = key.GetSubKeyNames();

                foreach (String name in names)
                {
                    RegistryKey subkey = key.OpenSubKey(name);
                    if (subkey != null)
                    {
                        // A missing value keeps the default verb.
                        String launch = "/launch";
                        try
                        {
                            launch = (string)subkey.GetValue("Launch", launch);
                        }
                        catch { };

                        String create = "/create";
                        try
                        {
                            create = (string)subkey.GetValue("Create", create);
                        }
                        catch { };

                        String edit = "/edit";
                        try
                        {
                            edit = (string)subkey.GetValue("Edit", edit);
                        }
                        catch { };

                        String delete = "/delete";
                        try
                        {
                            delete = (string)subkey.GetValue("Delete", delete);
                        }
                        catch { };

                        // GetValue without a default gives null for a missing value, so pluginexe,
                        // pluginicon and protocolexe can end up null rather than empty.
                        String pluginexe = "";
                        try
                        {
                            pluginexe = (string)subkey.GetValue("pluginEXE");
                        }
                        catch { };


                        String pluginicon = "";
                        try
                        {
                            pluginicon = (string)subkey.GetValue("pluginIcon");
                        }
                        catch { };

                        String protocolexe = "";
                        try
                        {
                            protocolexe = (string)subkey.GetValue("protocol_exe");
                        }
                        catch { };

                        this.types[name] = new ZalveVo.ConnectionType()
                        {
                            Connection_type_name = name,
                            Create = create,
                            Launch = launch,
                            Edit = edit,
                            Delete = delete,
                            path_to_exe = pluginexe,
                            path_to_icon = pluginicon,
                            protocol_exe = protocolexe
                        };
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Exposes the protocol table that gatherProtocolSettings, loadProtocolSettings and
        /// loadConnectionsCS use; assigning it replaces the table all three read.
        /// </summary>
        public Hashtable Types
        {
            get { return types; }
            set { types = value; }
        }
    }
}
