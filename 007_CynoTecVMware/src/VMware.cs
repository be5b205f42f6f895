/*
 * Holds one remote-desktop connection as a bindable object: each editable property raises
 * PropertyChanged and recomputes whether saving is allowed. Load reads the first section of an
 * ini-style file through KRegParser, and Save writes the settings back as a single section;
 * ThinShellAES transforms the password in both directions. LaunchArguments turns the settings into
 * a quoted command line. Launch starts protocol_exe with those arguments, publishes the client's
 * window handle in a named memory-mapped file, and blocks until the client exits. Only the
 * constructor that takes a file path sets the file that Load and Save use.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.Windows.Forms;
using System.Deployment.Application;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Security.Cryptography;
using CynoTecVMware.Properties;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;

namespace CynoTecVMware
{
    public class VMwareConnection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string connectionName;
        private string serverURL;
        private string _password;
        private string _desktopName;
        private string _domainName;
        private string _desktopLayout;
        private bool _usbOnStartup;
        private bool _usbOnInsert;
        private bool _autoLogOn;
        private bool _autoLaunch;
        private bool _waitForNetwork;
        private bool _waitForInternet;
        private bool _persistent;
        private string _protocol_exe;

        /// <summary>
        /// Every assignment to ConnectionName overwrites this too, so it holds the current name
        /// rather than an earlier one.
        /// </summary>
        public string oldName;
        /// <summary>
        /// File path read by Load and written by Save. Only the single-argument constructor sets
        /// it.
        /// </summary>
        private string connectionIni;

        /// <summary>
        /// Recomputed by EnableSave after most property changes. The ini constructor clears it once
        /// loading is finished.
        /// </summary>
        private bool _saveEnabled;
        private bool _passwordBoxEnabled;
        /// <summary>
        /// Stored and round-tripped as an integer under the "exitAction" key.
        /// </summary>
        private int _exitAction;

        public string ConnectionName
        {
            get { return connectionName; }
            set
            {
                connectionName = value;
                oldName = value;
                NotifyPropertyChanged("ConnectionName");
                // Every setter that calls this makes saveEnabled depend on the current name and
                // server URL, not on which property changed.
                EnableSave();
            }
        }

        public string ServerURL
        {
            get { return serverURL; }
            set
            {
                serverURL = value;
                NotifyPropertyChanged("ServerURL");
                EnableSave();
            }
        }

        /// <summary>
        /// Private backing store for userName. Save, LaunchArguments and EnablePasswordBox test
        /// this directly.
        /// </summary>
        private string _userName { get; set; }

        public string userName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyPropertyChanged("userName");
                EnableSave();
                // Only a user name change toggles the password box, so setting password alone
                // never enables it.
                EnablePasswordBox();
            }
        }

        public string password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyPropertyChanged("password");
                EnableSave();
            }
        }

        public string desktopName
        {
            get { return _desktopName; }
            set
            {
                _desktopName = value;
                NotifyPropertyChanged("desktopName");
                EnableSave();
            }
        }

        public string domainName
        {
            get { return _domainName; }
            set
            {
                _domainName = value;
                NotifyPropertyChanged("domainName");
                EnableSave();
            }
        }

        public string desktopLayout
        {
            get { return _desktopLayout; }
            set
            {
                _desktopLayout = value;
                NotifyPropertyChanged("desktopLayout");
                EnableSave();
            }
        }

        public bool usbOnStartup
        {
            get { return _usbOnStartup; }
            set
            {
                _usbOnStartup = value;
                NotifyPropertyChanged("usbOnStartup");
                EnableSave();
            }
        }

        public bool usbOnInsert
        {
            get { return _usbOnInsert; }
            set
            {
                _usbOnInsert = value; 
                NotifyPropertyChanged("usbOnInsert");
                EnableSave();
            }
        }

        public bool autoLogOn 
        {
            get { return _autoLogOn; }
            set
            {
                _autoLogOn = value;
                NotifyPropertyChanged("autoLogOn");
                EnableSave();
            }
        }

        public bool autoLaunch
        {
            get { return _autoLaunch; }
            set
            {
                _autoLaunch = value;
                NotifyPropertyChanged("autoLaunch");
                EnableSave();
            }
        }

        public bool WaitForNetwork
        {
            get { return _waitForNetwork; }
            set
            {
                _waitForNetwork = value;
                NotifyPropertyChanged("WaitForNetwork");
                EnableSave();
            }
        }

        public bool WaitForInternet
        {
            get { return _waitForInternet; }
            set
            {
                _waitForInternet = value;
                NotifyPropertyChanged("WaitForInternet");
                EnableSave();
            }
        }

        public bool persistent
        {
            get { return _persistent; }
            set
            {
                _persistent = value;
                NotifyPropertyChanged("persistent");
                EnableSave();
            }
        }



        /// <summary>
        /// Unlike the other settings, this setter does not call EnableSave. Save writes no
        /// protocol_exe key, so only Load assigns it from a file.
        /// </summary>
        public string protocol_exe
        {
            get { return _protocol_exe; }
            set
            {
                _protocol_exe = value;
                NotifyPropertyChanged("protocol_exe");
            }
        }

        public bool saveEnabled
        {
            get { return _saveEnabled; }
            set
            {
                _saveEnabled = value;
                NotifyPropertyChanged("saveEnabled");
            }
        }

        public bool passwordBoxEnabled
        {
            get { return _passwordBoxEnabled; }
            set
            {
                _passwordBoxEnabled = value;
                NotifyPropertyChanged("passwordBoxEnabled");
            }
        }

        public int exitAction
        {
            get { return _exitAction; }
            set
            {
                _exitAction = value;
                NotifyPropertyChanged("exitAction");
                EnableSave();
            }
        }

        /// <summary>
        /// The four layout values; both constructors that set a layout default to "fullscreen".
        /// </summary>
        public ObservableCollection<string> desktopLayouts = new ObservableCollection<string>  { "fullscreen", "multimonitor", "windowLarge", "windowSmall" };

        public bool savable = true;

        /// <summary>
        /// Leaves every field at its default: null strings, false flags, zero exit action, and no
        /// file path.
        /// </summary>
        public VMwareConnection()
        {

        }
        public VMwareConnection(string connection_ini)
        {
            passwordBoxEnabled = false;
            connectionIni = connection_ini;
            // The default is set before Load, so a file without a DesktopLayout key keeps
            // "fullscreen".
            desktopLayout = "fullscreen";
            // Assigned through the field, so no change notification fires before loading.
            _exitAction = 0;
            Load();
            // Load's setters each run EnableSave and can turn saving on, so this resets it and a
            // freshly loaded connection starts unchanged.
            saveEnabled = false;
        }

        public VMwareConnection(string connection_name, string command)
        {
            // Any other command string leaves the object with all defaults, the same as the
            // parameterless constructor.
            if (command == "/create")
            {
                passwordBoxEnabled = false;
                ConnectionName = connection_name;
                desktopLayout = "fullscreen";
                oldName = connection_name;
                // ServerURL is still null here, so EnableSave has already left this false; the
                // explicit reset keeps a new entry unsavable until a server is entered.
                saveEnabled = false;
                _exitAction = 0;
            }
        }

        /* ini overload */
        public void Load()
        {
            KRegParser fileLoader = new KRegParser();
            fileLoader.loadFile(connectionIni);
            // Only the first section is used; further sections are ignored. With no sections,
            // nothing is changed.
            List<KIniSection> lstIniSections = fileLoader.GetAllSections();
            KIniSection section = null;

            if (lstIniSections != null && lstIniSections.Count > 0)
            {
                section = lstIniSections.ElementAt(0);

                ConnectionName = section.GetSectionName();
                ThinShellAES aes = new ThinShellAES();
                // Keys are matched exactly and case-sensitively, and unknown keys are skipped. If
                // a key repeats, the last occurrence wins because each match reassigns the
                // property.
                foreach (KEY_VALUE key_value in section.GetAllKeyValues())
                {

                    if (key_value.strKey == "Hostname")
                    {
                        ServerURL = key_value.strValue;
                    }

                    if (key_value.strKey == "AutoLaunch")
                    {
                        // Convert.ToBoolean accepts "True"/"False" in any case and returns false
                        // for null, but throws on other text. That exception is not caught, so it
                        // leaves Load and the constructor.
                        autoLaunch = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "WaitForNetwork")
                    {
                        WaitForNetwork = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "WaitForInternet")
                    {
                        WaitForInternet = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "Persistent")
                    {
                        persistent = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "DesktopLayout")
                    {
                        desktopLayout = key_value.strValue;
                    }

                    if (key_value.strKey == "UsbOnStartup")
                    {
                        usbOnStartup = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "UsbOnInsert")
                    {
                        usbOnInsert = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "AutoLogOn")
                    {
                        autoLogOn = Convert.ToBoolean(key_value.strValue);
                    }

                    if (key_value.strKey == "UserName")
                    {
                        userName = key_value.strValue;
                    }

                    if (key_value.strKey == "Password")
                    {
                        try
                        {
                            // A value that fails to decrypt becomes an empty password instead of
                            // aborting the whole load.
                            password = aes.Decrypt(key_value.strValue);
                        }
                        catch
                        {
                            password = "";
                        }
                    }

                    if (key_value.strKey == "DomainName")
                    {
                        domainName = key_value.strValue;
                    }

                    if (key_value.strKey == "DesktopName")
                    {
                        desktopName = key_value.strValue;
                    }

                    if (key_value.strKey == "protocol_exe")
                    {
                        protocol_exe = key_value.strValue;
                    }

                    if (key_value.strKey == "exitAction")
                    {
                        // Null converts to 0; non-numeric text throws and is not caught.
                        exitAction = Convert.ToInt32(key_value.strValue);
                    }
                    
                }
            }
        }

        public void Save()
        {
            try
            {
                KRegParser fileLoader = new KRegParser();

                // A fresh section holding only the keys below is written. Hostname comes from the
                // serverURL field and Password is transformed by ThinShellAES.
                KIniSection section = new KIniSection();
                section.SetSectionName(ConnectionName);

                section.AddKeyValue("Hostname", serverURL);
                section.AddKeyValue("AutoLaunch", autoLaunch.ToString());
                section.AddKeyValue("WaitForNetwork", WaitForNetwork.ToString());
                section.AddKeyValue("WaitForInternet", WaitForInternet.ToString());
                section.AddKeyValue("Persistent", persistent.ToString());
                section.AddKeyValue("DesktopLayout", desktopLayout);
                section.AddKeyValue("UsbOnStartup", usbOnStartup.ToString());
                section.AddKeyValue("UsbOnInsert", usbOnInsert.ToString());
                section.AddKeyValue("AutoLogOn", autoLogOn.ToString());
                section.AddKeyValue("UserName", userName);

                // With no user name, an empty Password is stored whatever password holds.
                // Otherwise a null password is encrypted as an empty string.
                if (String.IsNullOrEmpty(_userName))
                {
                    section.AddKeyValue("Password", "");
                }
                else
                {
                    section.AddKeyValue("Password", new ThinShellAES().Encrypt(password ?? ""));
                }

                section.AddKeyValue("DomainName", domainName);
                section.AddKeyValue("DesktopName", desktopName);
                section.AddKeyValue("exitAction", exitAction.ToString());

                fileLoader.writeToFileCustom(connectionIni, false, section);
            }
            catch (Exception e)
            {
                // Any failure, whether in encryption or in writing the file, is shown as a message
                // box and swallowed, so the caller cannot tell that saving failed.
                System.Windows.MessageBox.Show(Resources.Error_SavingFile);
            }
        }

        /// <summary>
        /// The Horizon client's command line for this connection.
        /// </summary>
        public string LaunchArguments()
        {
            // Each value is wrapped by QuotationHelper. Example: server host1, fullscreen layout,
            // no user, USB at startup on and on insert off, auto log-on off gives -serverURL
            // "host1" -desktopLayout "fullscreen" -usbAutoConnectAtStartUp true
            // -usbAutoConnectOnInsert false.
            string args = "-serverURL " + QuotationHelper(serverURL) + " -desktopLayout " + QuotationHelper(desktopLayout);
            if (!String.IsNullOrEmpty(_userName))
            {
                // The password is sent only with a user name, which matches the rule Save uses. A
                // null password becomes "" inside the quotes.
                args += " -userName " + QuotationHelper(_userName) + " -password " + QuotationHelper(password);
            }
            if (!String.IsNullOrEmpty(domainName))
            {
                args += " -domainName " + QuotationHelper(domainName);
            }
            if (!String.IsNullOrEmpty(desktopName))
            {
                args += " -desktopName " + QuotationHelper(desktopName);
            }
            // bool.ToString yields "True"/"False", so ToLower produces the lowercase true/false
            // written here.
            args += " -usbAutoConnectAtStartUp " + usbOnStartup.ToString().ToLower() + " -usbAutoConnectOnInsert " + usbOnInsert.ToString().ToLower();
            if (autoLogOn)
            {
                // Added only when autoLogOn is set.
                args += " -nonInteractive";
            }
            return args;
        }

        /// <summary>
        /// Starts the client named by protocol_exe and returns when the session ends. While it runs, the client's
        /// main window handle is published in the memory-mapped file named after the connection, where the shell
        /// looks for it to bring the running session forward.
        /// </summary>
        public void Launch()
        {
            MemoryMappedFile mmf = null;
            try
            {
                Process client = Process.Start(protocol_exe, LaunchArguments());
                try
                {
                    // The window appears a moment after the process starts.
                    for (int waittime = 6000; !client.HasExited && client.MainWindowHandle == IntPtr.Zero && waittime > 0; waittime -= 100)
                    {
                        // The loop polls every 100 ms for up to 6000 ms, about 60 rounds. It stops
                        // early once the process exits or reports a window.
                        System.Threading.Thread.Sleep(100);
                        // Process caches MainWindowHandle after its first read, so without Refresh
                        // the loop would keep seeing the initial zero.
                        client.Refresh();
                    }
                    if (!client.HasExited && client.MainWindowHandle != IntPtr.Zero)
                    {
                        // Capacity is 9 bytes, and the 8-byte view at offset 0 receives the handle
                        // as an Int64. Because the name is ConnectionName, launches with the same
                        // name share one mapping.
                        mmf = MemoryMappedFile.CreateOrOpen(ConnectionName, 9L);
                        using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(0L, 8L))
                        {
                            accessor.Write(0L, client.MainWindowHandle.ToInt64());
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Blocks the calling thread for the whole session. The inner catch ensures a
                // failure while publishing the handle still reaches this wait.
                client.WaitForExit();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (mmf != null)
                {
                    // The map is held open until the client exits and is released here afterwards.
                    // The outer catch has already swallowed any start failure, such as a missing
                    // executable, so Launch returns silently.
                    mmf.Dispose();
                }
            }
        }

        private void EnableSave()
        {
            // Whitespace-only values count as empty. For example, name "Office" with server "  "
            // leaves saving disabled.
            if (!String.IsNullOrWhiteSpace(connectionName) && !String.IsNullOrWhiteSpace(serverURL))
            {
                saveEnabled = true;
            }
            else
            {
                saveEnabled = false;
            }
        }

        private void EnablePasswordBox()
        {
            // IsNullOrEmpty, not IsNullOrWhiteSpace, so a user name made only of spaces still
            // enables the box. Save and LaunchArguments use the same test.
            if (String.IsNullOrEmpty(_userName))
            {
                passwordBoxEnabled = false;
            }else
            {
                passwordBoxEnabled = true;
            }
        }

        private string QuotationHelper(string stringValue)
        {
            // Values are wrapped as they are, with nothing escaped inside. A null value yields ""
            // because string concatenation treats null as empty.
            return "\"" + stringValue + "\"";
        }

        protected void NotifyPropertyChanged(string propertyName) 
        {
            // Bindings match the exact string passed in, so each setter must pass its own property
            // name with the same casing, for example "userName".
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
