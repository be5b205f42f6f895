/*
 * Holds one connection's settings for data binding and writes them to the registry. Only Failover,
 * Status, ConnectionName and Type raise PropertyChanged. The other properties are plain storage
 * that bindings see only when first read. save(regRoot) works on HKLM\<regRoot>\Connections\<type
 * name>\<ConnectionName>. With RegValues set, it deletes and rewrites the connection key and its
 * user list. Without RegValues, it only updates the UserAssignment value.
 */
namespace ZalveVo
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows.Media.Animation;
    using Microsoft.Win32;

    public class Connection : INotifyPropertyChanged {

        // Properties
        public bool isAdmin { get; set; }
        public bool isVisible { get; set; }
        public String oldName { get; set; }
        public String protocol { get; set; }
        public int index { get; set; }
        public bool parent { get; set; }
        public bool autoLaunch { get; set; }
        public bool persistent { get; set; }
        public bool WaitForNetwork { get; set; }
        public bool WaitForInternet { get; set; }
        public bool hasLoaded { get; set; }
        public IntPtr processHandle { get; set; }
        public System.ComponentModel.BackgroundWorker bwActionWorker { get; set; }

        /// <summary>
        /// Other Connection objects held as failovers. Replacing the whole collection raises
        /// Failover, while adding or removing items is reported by the collection itself.
        /// </summary>
        ObservableCollection<Connection> _Failover;
        public ObservableCollection<Connection> Failover {
            get {
                return _Failover;
            }
            set {
                _Failover = value;
                NotifyPropertyChanged("Failover");
            }
        }

        ObservableCollection<String> _UserCollection;
        /// <summary>
        /// The setter raises no change event. save treats null and empty differently: with
        /// RegValues, null deletes UserAssignment and empty writes an empty string. Without
        /// RegValues, null skips the write and empty deletes the value.
        /// </summary>
        public ObservableCollection<String> UserCollection {
            get {
                return _UserCollection;
            }
            set {
                _UserCollection = value;
            }
        }

        KIniSection regValues;
        /// <summary>
        /// When this is non-null, save takes the full rewrite path. When it is null, save only
        /// touches the user assignment.
        /// </summary>
        public KIniSection RegValues {
            get {
                return regValues;
            }   
            set {
                regValues = value;
            }
        }
        bool status;
        public bool Status {
            get { 
                return status; 
            }
            set {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }
        String connectionName;
        public String ConnectionName {
            get { 
                return connectionName; 
            }
            set {
                connectionName = value;
                NotifyPropertyChanged("ConnectionName");
            }
        }
        ConnectionType type;
        public ConnectionType Type {
            get {
                return type;
            }
            set {
                type = value;
                NotifyPropertyChanged("Type");
            }
        }
        String _rootPath;
        public String rootPath {
            get {
                return _rootPath;
            }
            set {
                _rootPath = value;
            }
        }

        int _exitAction;
        public int exitAction {
            get {
                return _exitAction;
            }
            set {
                _exitAction = value;
            }
        }
        
        public Connection() {
            //Members
            Failover = new ObservableCollection<Connection>();
            // Setting the backing field directly skips the Status change event.
            status = false;
            hasLoaded = false;

            UserCollection = new ObservableCollection<String>();
            bwActionWorker = null;
            processHandle = IntPtr.Zero;
        }//Connection

        //Events
        public event PropertyChangedEventHandler PropertyChanged;

        //Methods
        public void save(String regRoot) {
            // The full rewrite path: the type key, then removal of any old connection key, then
            // the section values, then the user list.
            if (RegValues != null) {
                try  {
                    //1. create ConnectionType subkey
                    RegistryKey hklm = Registry.LocalMachine;
                    // This creates or opens HKLM\<regRoot>\Connections\<type name>. Writing to
                    // HKLM may need admin rights, and any failure goes to the caller.
                    hklm = hklm.CreateSubKey(regRoot + "\\Connections\\" + this.Type.Connection_type_name);

                    //2. create connection subkey
                    //if exsiting the connection par: Delete it for overriding....here
                    try {
                        // If CreateSubKey returned null, the delete is skipped and the later
                        // OpenSubKey call on hklm throws into the outer catch.
                        if (hklm != null)
                            hklm.DeleteSubKeyTree(this.ConnectionName, false);
                    } catch (Exception ex) {
                        // A failed delete is only shown to the user, and the save goes on to write
                        // over the existing key.
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }

                    //parsing Connection's Attributes
                    KRegParser Parser = new KRegParser();
                    // The parser is given the section and then writes it under the type key. The
                    // user assignment below expects the connection subkey to exist after this
                    // step.
                    Parser.setSection(RegValues);
                    Parser.writeToReg(hklm);

                    //write user assignment
                    if (this.UserCollection != null) {
                        // This joins non-empty names with a trailing comma, e.g. {"ann", "",
                        // "bob"} gives "ann,bob,". It stays empty if no name is kept.
                        String assigned_Users = "";
                        foreach (String tempStr in this.UserCollection) {
                            if (tempStr != "")
                                assigned_Users += tempStr + ",";
                        }

                        // OpenSubKey returns null if the connection key does not exist. That case
                        // ends in the outer catch, which passes it on.
                        using (RegistryKey connectionKey = hklm.OpenSubKey(this.ConnectionName, true))
                            connectionKey.SetValue("UserAssignment", assigned_Users);
                    } else {
                        // DeleteValue with one argument throws if UserAssignment is absent. That
                        // error, like a missing connection key, reaches the caller.
                        using (RegistryKey connectionKey = hklm.OpenSubKey(this.ConnectionName, true))
                            connectionKey.DeleteValue("UserAssignment");
                    }
                    // This releases the type key handle. It is skipped if any earlier step throws.
                    hklm.Close();
                } catch (Exception) { throw; }
            } else {
                // The user-list-only path. Any failure in it is swallowed, so the caller cannot
                // tell whether the write happened.
                if ((RegValues == null) && (this.UserCollection != null)) {
                    try {
                        //1. create ConnectionType subkey
                        RegistryKey hklm = Registry.LocalMachine;
                        hklm = hklm.CreateSubKey(regRoot + "\\Connections\\" + this.Type.Connection_type_name);


                        // An empty collection means every assignment is removed rather than
                        // written as an empty string.
                        if (this.UserCollection.Count() > 0) {
                            // The string starts as null here, not as an empty string. For example,
                            // {"", ""} leaves it null, and {"ann"} gives "ann,".
                            String assigned_Users = null;
                            foreach (String tempStr in this.UserCollection) {
                                if (tempStr != "")
                                    assigned_Users += tempStr + ",";
                            }

                            // The connection key must already exist. If it does not, OpenSubKey
                            // returns null and the exception is swallowed by the catch below.
                            hklm.OpenSubKey(this.ConnectionName, true).SetValue("UserAssignment", assigned_Users);
                        } else {
                            hklm.OpenSubKey(this.ConnectionName, true).DeleteValue("UserAssignment");
                        }
                    } catch (Exception) { }
                }
            }
        }//save

        protected void NotifyPropertyChanged(String propertyName) {
            // Checking for null skips raising the event when no binding has subscribed.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
