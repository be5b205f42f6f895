/*
 * Holds the settings for one Citrix connection (host, credentials, domain, StoreFront or PNAgent
 * type, launch and logon options) and the resources linked to it, and reports changes to bound UI
 * through INotifyPropertyChanged. Most setters raise PropertyChanged with their own property name,
 * but the client name, user agent, resource lists and the auto-launch-tried flag change without
 * notification. Each constructor fills in defaults or copied values, then creates a Logger under
 * the temp folder keyed by connection name and derives a client name from the machine name, a
 * network card address or a new GUID. Listeners learn about resources to retry through RetryEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel; // for INotifyChanged;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Threading;
using CShellApp;


namespace Thinshell_Three.Citrix
{
    public class CitrixProfile : baseItemLocation, INotifyPropertyChanged
    {
        public string oldName { get; set; } // save original name so we can catch edits
        private string _connectionName;
        private string _host;
        private string _username;
        private string _password;
        private string _domain;
        private bool isAutoLaunchTried;
        private bool _autoLaunch;
        private bool _autoLogon;
        private int _timeout;
        private int _logonMethod;
        private int _exitAction;
        private bool _showDesktopViewer;
        private string _clientName;
        private string _userAgent;
        /// <summary>
        /// Public field, so assigning it raises no PropertyChanged; constructors set it directly or
        /// through ConvertStringToCitrixType.
        /// </summary>
        public CitrixType type;
        private List<CitrixResource> _autoLaunchResources;
        private CitrixResource _retryResource;
        private List<CitrixResource> _retryResources;

        public bool isAdmin { get; set; }

        public string connectionName
        {
            get { return _connectionName; }
            set { _connectionName = value; NotifyPropertyChanged("connectionName"); }
        }
        public string host
        {
            get { return _host; }
            set { _host = value; NotifyPropertyChanged("host"); }
        }
        public string username
        {
            get { return _username; }
            set { _username = value; NotifyPropertyChanged("username"); }
        }
        public string password
        {
            get { return _password; }
            set { _password = value; NotifyPropertyChanged("password"); }
        }
        /// <summary>
        /// Plain auto-property with no change notification, unlike password.
        /// </summary>
        public string passwordNew { get; set; }

        public string domain
        {
            get { return _domain; }
            set { _domain = value; NotifyPropertyChanged("domain"); }
        }
        /// <summary>
        /// Its setter writes the backing field without notifying, so bindings to it do not refresh
        /// when it changes.
        /// </summary>
        public bool IsAutoLaunchTried
        {
            get { return isAutoLaunchTried; }
            set { isAutoLaunchTried = value; }
        }

        public bool autoLaunch
        {
            get { return _autoLaunch; }
            set { _autoLaunch = value; NotifyPropertyChanged("autoLaunch"); }
        }

        public bool autoLogon
        {
            get { return _autoLogon; }
            set { _autoLogon = value; NotifyPropertyChanged("autoLogon"); }
        }

        public int timeout
        {
            get { return _timeout; }
            set { _timeout = value; NotifyPropertyChanged("timeout"); }
        }

        public int logonMethod
        {
            get { return _logonMethod; }
            set { _logonMethod = value; NotifyPropertyChanged("logonMethod"); }
        }
        public int exitAction
        {
            get { return _exitAction; }
            set { _exitAction = value; NotifyPropertyChanged("exitAction"); }
        }
        public bool showDesktopViewerToolbar
        {
            get { return _showDesktopViewer; }
            set { _showDesktopViewer= value; NotifyPropertyChanged("showDesktopViewerToolbar"); }
        }
        /// <summary>
        /// Constructors fill this from GetClientName and copy the same value into userAgent;
        /// neither setter raises PropertyChanged.
        /// </summary>
        public string clientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }
        public string userAgent
        {
            get { return _userAgent; }
            set { _userAgent = value; }
        }
        public bool hasLoaded { get; set; }
        public List<CitrixResource> autoLaunchResources
        {
            get { return _autoLaunchResources; }
            set { _autoLaunchResources = value; }
        }

        public CitrixResource retryResource
        {
            get { return _retryResource; }
            set { _retryResource = value; }
        }
        public List<CitrixResource> retryResources
        {
            get { return _retryResources; }
            set { _retryResources = value; }
        }

        public event EventHandler<CitrixResourceEventArgs> RetryEvent;
        /// <summary>
        /// The handler is copied to a local first so that a listener removing itself between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        public void RaiseRetryEvent(CitrixResource resource)
        {
            var handler = RetryEvent;
            if (handler != null)
            {
                handler(this, new CitrixResourceEventArgs(resource));
            }
        }
        private ObservableCollection<CitrixResource> _citrixResourceCollection;

        public Logger Log;
        public int debugLevel;
        /// <summary>
        /// The numeric values also matter for parsing, because ConvertStringToCitrixType accepts
        /// "0" and "1" as well as the names.
        /// </summary>
        public enum CitrixType
        {
            StoreFront = 0,
            PNAgent = 1
        }
        public List<string> netScalerTitles; // title strings that indicate the Citrix window has loaded
        public ObservableCollection<CitrixResource> citrixResourceCollection
        {
            get { return _citrixResourceCollection; }
            set { _citrixResourceCollection = value; NotifyPropertyChanged("citrixResourceCollection"); }
        }

        /// <summary>
        /// Starts a blank StoreFront profile with empty strings, no auto launch or logon, timeout
        /// 60 and empty collections.
        /// </summary>
        public CitrixProfile()
        {
            connectionName = "";
            host = "";
            username = "";
            password = "";
            domain = "";
            type = CitrixType.StoreFront;
            autoLaunch = false;
            autoLogon = false;
            isAdmin = false;
            isAutoLaunchTried = false;
            exitAction = 0;
            timeout = 60;
            logonMethod = 0;
            debugLevel = 0;
            citrixResourceCollection = new ObservableCollection<CitrixResource>();
            retryResources = new List<CitrixResource>();
            // connectionName is still empty here, so the log path ends at the CitrixLogs folder
            // itself.
            Log = new Logger(System.IO.Path.GetTempPath() + "ZalbeVioLogs/CitrixLogs/" + connectionName, debugLevel);
            netScalerTitles = new List<string>();
            autoLaunchResources = new List<CitrixResource>();
            showDesktopViewerToolbar = false;
            WaitForNetwork = false;
            WaitForInternet = false;

            // "ZalbeVioClient" is used only when the machine name, network cards and GUID all fail.
            clientName = GetClientName(clientName, "ZalbeVioClient");
            userAgent = clientName;
        }
        /// <summary>
        /// Copies the values of another profile, but the resource collection, title list, resource
        /// lists and logger are reference assignments, so the copy and the source share those
        /// objects and edits through one show in the other; oldName, hasLoaded and retryResource
        /// are not carried over.
        /// </summary>
        public CitrixProfile(CitrixProfile _profile)
        {
            debugLevel = _profile.debugLevel;
            Log = _profile.Log;
            citrixResourceCollection = _profile.citrixResourceCollection;
            connectionName = _profile.connectionName;
            host = _profile.host;
            username = _profile.username;
            password = _profile.password;
            passwordNew = _profile.passwordNew;
            domain = _profile.domain;
            type = _profile.type;
            autoLaunch = _profile.autoLaunch;
            autoLogon = _profile.autoLogon;
            exitAction = _profile.exitAction;
            timeout = _profile.timeout;
            logonMethod = _profile.logonMethod;
            showDesktopViewerToolbar = _profile.showDesktopViewerToolbar;
            WaitForNetwork = _profile.WaitForNetwork;
            WaitForInternet = _profile.WaitForInternet;
            netScalerTitles = _profile.netScalerTitles;
            // A null list on the source is replaced by a new empty one, so this copy never holds
            // null lists.
            if (_profile.autoLaunchResources != null)
                autoLaunchResources = _profile.autoLaunchResources;
            else
                autoLaunchResources = new List<CitrixResource>();
            if (_profile.retryResources != null)
                retryResources = _profile.retryResources;
            else
                retryResources = new List<CitrixResource>();
            isAdmin = _profile.isAdmin;
            // This replaces the logger taken from the source a few lines above with a new one
            // built from the copied connectionName and debugLevel.
            Log = new Logger(System.IO.Path.GetTempPath() + "ZalbeVioLogs/CitrixLogs/" + connectionName, _profile.debugLevel);
            clientName = GetClientName(clientName, username);
            userAgent = clientName;
        }
        /// <summary>
        /// The debugLevel argument only reaches the Logger; the debugLevel field keeps its default
        /// of 0, and isAdmin stays false unless a chaining constructor sets it.
        /// </summary>
        public CitrixProfile(int debugLevel, string connectionName, string host, string username, string password, string domain, string type, bool autoLaunch, bool autoLogon, int exitAction, int timeout, int logonMethod, bool showDesktopViewerToolbar, List<CitrixResource> autoLaunchList)
        {
            this.connectionName = connectionName;
            this.host = host;
            this.username = username;
            this.password = password;
            this.domain = domain;
            this.type = ConvertStringToCitrixType(type);
            this.autoLaunch = autoLaunch;
            this.autoLogon = autoLogon;
            this.exitAction = exitAction;
            this.timeout = timeout;
            this.logonMethod = logonMethod;
            this.showDesktopViewerToolbar = showDesktopViewerToolbar;
            citrixResourceCollection = new ObservableCollection<CitrixResource>();
            retryResources = new List<CitrixResource>();
            if (Log == null)
            {
                Log = new Logger(System.IO.Path.GetTempPath() + "ZalbeVioLogs/CitrixLogs/" + connectionName, debugLevel);
            }
            // Stored as given, so a null autoLaunchList leaves autoLaunchResources null, unlike
            // the copy constructor.
            autoLaunchResources = autoLaunchList;
            clientName = GetClientName(clientName, this.username);
            userAgent = clientName;
        }
        /// <summary>
        /// Runs the full constructor first, then adds the admin flag.
        /// </summary>
        public CitrixProfile(int debugLevel, string connectionName, string host, string username, string password, string domain, string type, bool autoLaunch, bool autoLogon, int exitAction, int timeout, int logonMethod, bool showDesktopViewerToolbar, List<CitrixResource> autoLaunchList, bool isAdmin) :this(debugLevel, connectionName, host, username, password, domain, type, autoLaunch, autoLogon, exitAction, timeout, logonMethod, showDesktopViewerToolbar, autoLaunchList)
        {            
            this.isAdmin = isAdmin;
        }

        /// <summary>
        /// Runs the chain first, so the logger created there is replaced by thatLog.
        /// </summary>
        public CitrixProfile(int debugLevel, string connectionName, string host, string username, string password, string domain, string type, bool autoLaunch, bool autoLogon, int exitAction, int timeout, int logonMethod, bool showDesktopViewerToolbar, List<CitrixResource> autoLaunchList, bool isAdmin, Logger thatLog):this(debugLevel, connectionName, host, username, password, domain, type, autoLaunch, autoLogon, exitAction, timeout, logonMethod, showDesktopViewerToolbar, autoLaunchList, isAdmin)
        {
                Log = thatLog;
        }
        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on every set, even when the new value equals the old one; with no
        /// subscribers nothing happens.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
        /// <summary>
        /// Turns the stored type text into the enum and falls back to StoreFront when the text
        /// cannot be parsed.
        /// </summary>
        private CitrixType ConvertStringToCitrixType(string type)
        {
            CitrixType CitrixType = CitrixType.StoreFront;
            try
            {
                // Matching ignores case, so "pnagent" gives PNAgent. Enum.Parse also accepts
                // numeric text, so "1" gives PNAgent, while null, empty or an unknown name such as
                // "Web" throws and falls back to StoreFront.
                CitrixType = (CitrixType)Enum.Parse(typeof(CitrixType), type, true);
            }
            catch
            {
                CitrixType = CitrixType.StoreFront;
            }
            return CitrixType;
        }
        public string CitrixTypeToString()
        {
            return type.ToString();
        }
        /// <summary>
        /// The clientName parameter is a local copy, so assigning it only shapes the return value.
        /// The order is machine name, then the first non-empty network card address, then a new
        /// GUID.
        /// </summary>
        private string GetClientName(string clientName, string defaultClientName)
        {
            // This starting value is overwritten on the next line. defaultClientName is returned
            // only if generating a GUID in the catch block also fails.
            string _clientName = defaultClientName;
            try
            {
                _clientName = System.Environment.MachineName;
                if (!string.IsNullOrEmpty(_clientName))
                {
                    clientName = _clientName;
                    return clientName;
                }
                else
                {
                    System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                    string sMacAddress = string.Empty;
                    // Every adapter is visited, but the address is only taken while none has been
                    // found yet. An adapter reporting an empty address leaves the string empty, so
                    // the next adapter is tried.
                    foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
                    {
                        if (sMacAddress == String.Empty)// only return MAC Address from first card
                        {
                            sMacAddress = adapter.GetPhysicalAddress().ToString();
                        }
                    }
                    if (!string.IsNullOrEmpty(sMacAddress))
                    {
                        clientName = sMacAddress;
                        return clientName;
                    }
                    else
                    {
                        // Used when the machine name and every adapter address are empty, so each
                        // such profile gets a different random name.
                        Guid g = Guid.NewGuid();
                        clientName = g.ToString();
                        return clientName;
                    }
                }
            }
            catch
            {
                // Any exception from the machine-name or network-card lookups lands here and falls
                // back to a random GUID.
                try
                {
                    clientName = Guid.NewGuid().ToString();
                    return clientName;
                }
                catch
                {
                    clientName = defaultClientName;
                    return clientName;
                }
            }
        }

    }
}
