/*
 * Keeps the shell's connection configuration in memory as hashtables keyed by name and moves it
 * between them and the local machine registry. LoadSettings reads connection types from the
 * shell's root, then the connections under registry_root, then the failover groups that link
 * loaded connections, then the machine-wide user list. Later steps look up what earlier ones
 * loaded. SaveSettings writes groups, removes queued deletions, saves each connection, then the
 * types' executable paths and, when edited, the users. Most load and save steps swallow their own
 * errors, so a failure leaves partial data rather than stopping the caller.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.ObjectModel;


namespace ZalveVo
{
    public class settings
    {
        /// <summary>
        /// Indexed by the SubKeys values, so the order here must match the enum.
        /// </summary>
        private static string[] subKeyPaths = { @"\connections", @"\protocols", @"\groups" };
        /// <summary>
        /// The numeric values are array indexes into subKeyPaths.
        /// </summary>
        private enum SubKeys
        {
            connections = 0,
            types,
            groups
        }
        public enum regHive
        {
            localMachine = 0,
            currentUser
        }
        /// <summary>
        /// Connection objects keyed by their registry subkey name; names are not qualified by type,
        /// so two connections with the same name under different types leave only the one loaded
        /// last.
        /// </summary>
        private Hashtable connections;
        /// <summary>
        /// ConnectionType objects keyed by their subkey name under the shell's protocols key;
        /// connections find their Type here by the name of the type subkey they sit under.
        /// </summary>
        private Hashtable types;
        /// <summary>
        /// Queued connections whose registry keys deleteConnections removes, located by their type
        /// name and oldName.
        /// </summary>
        private List<Connection> connectionsToDelete;
        private List<User> _UserCollection;
        /// <summary>
        /// Dictionary for the userControl
        /// </summary>
        public Hashtable Connections
        {
            get { return connections; }
            set { connections = value; }
        }
        public Hashtable Types
        {
            get { return types; }
            set { types = value; }
        }

        public List<Connection> ConnectionsToDelete
        {
            get { return connectionsToDelete; }
            set { connectionsToDelete = value; }
        }

        public List<User> UserCollection
        {
            get { return _UserCollection; }
            set { _UserCollection = value; }
        }
        /// <summary>
        /// Base path under HKEY_LOCAL_MACHINE for connections and groups; the loading constructor
        /// replaces it with its argument.
        /// </summary>
        public string registry_root = @"SOFTWARE\IXVEVO\IXVEVO Easy Shell\";
        /// <summary>
        /// The connection types are the shell's: every profile reads and writes them under the shell's root.
        /// </summary>
        private const string shell_root = @"software\HP\ZalbeVio";
        /// <summary>
        /// Set by the assign-users window when it adds or deletes a user. The user list is machine-wide, so only
        /// the copy that the window edited writes it.
        /// </summary>
        public bool usersEdited;
        /// <summary>
        /// Loads at once, so registry_root is set before LoadSettings runs; any exception that gets
        /// through is rethrown wrapped with a fixed message.
        /// </summary>
        public settings(string roopa)
        {
            Connections = new Hashtable();
            ConnectionsToDelete = new List<Connection>();
            UserCollection = new List<User>();
            types = new Hashtable();
            registry_root = roopa;

            try
            {
                LoadSettings();
            }
            catch (Exception e)
            {
                throw new Exception("Error Loading settings.", e);
            }
        }
        /// <summary>
        /// Starts empty with the default registry_root and loads nothing; LoadSettings can be
        /// called later.
        /// </summary>
        public settings()
        {
            Connections = new Hashtable();
            connectionsToDelete = new List<Connection>();
            UserCollection = new List<User>();
            types = new Hashtable();
        }

        /// <summary>
        /// Types load first because connections look up their Type by name; groups load after
        /// connections because only loaded connections are grouped.
        /// </summary>
        public void LoadSettings()
        {
            LoadConnectionTypes();
            LoadConnections();
            LoadConnectionGroupings();
            LoadUsers();
        }

        /// <summary>
        /// load connection types.
        /// </summary>
        private void LoadConnectionTypes()
        {
            try
            {
                RegistryKey key = settings.openBaseKey(settings.regHive.localMachine);

                String path_2 = shell_root + getKeyName(SubKeys.types);
                key = key.OpenSubKey(path_2);

                // This throw is caught below, leaving types empty.
                if (key == null)
                {
                    throw new Exception("Unable to open key: " + path_2);
                }

                //enumerate the subkeys of the protocols key
                String[] connection_types = key.GetSubKeyNames();
                foreach (string type_name in connection_types)
                {
                    RegistryKey type = key.OpenSubKey(type_name);
                    if (type != null)
                    {
                        // A missing value keeps the default verb.
                        string launch = "/launch";
                        try
                        {
                            launch = (string)type.GetValue("Launch", launch);
                        }
                        catch { }
                        string create = "/create";
                        try
                        {
                            create = (string)type.GetValue("Create", create);
                        }
                        catch { }
                        string edit = "/edit";
                        try
                        {
                            edit = (string)type.GetValue("Edit", edit);
                        }
                        catch { }
                        string delete = "/delete";
                        try
                        {
                            delete = (string)type.GetValue("Delete", delete);
                        }
                        catch { }
                        // A missing pluginEXE, pluginIcon or protocol_exe value gives null rather
                        // than the empty string, since GetValue without a default returns null; a
                        // value that is not a string fails the cast and keeps the initial value.
                        string path_to_exe = "";
                        try
                        {
                            path_to_exe = (string)type.GetValue("pluginEXE");
                        }
                        catch { }
                        string path_to_icon = "";
                        try
                        {
                            path_to_icon = (string)type.GetValue("pluginIcon");
                        }
                        catch { }
                        string protocol_exe = "";
                        try
                        {
                            protocol_exe = (string)type.GetValue("protocol_exe");
                        }
                        catch { }

                        // Assigning by name gives one entry per type subkey; a failure partway
                        // keeps the types already added.
                        types[type_name] = new ConnectionType
                        {
                            Connection_type_name = type_name,
                            Create = create,
                            Launch = launch,
                            Edit = edit,
                            Delete = delete,
                            path_to_exe = path_to_exe,
                            path_to_icon = path_to_icon,
                            protocol_exe = protocol_exe
                        };
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// load users.
        /// </summary>
        private void LoadUsers()
        {
            try
            {
                // User names are the subkey names of this machine-wide key; if it is missing, key
                // is null and GetSubKeyNames throws, leaving the list empty.
                String path2 = @"Software\IXVEVO\CynoTec\Users\";
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path2);
                //enumerate the subkeys of the users key
                String[] connection_names = key.GetSubKeyNames();

                for (int i = 0; i < connection_names.Count(); i++)
                {
                    if (connection_names[i].Contains("|"))
                    {
                        connection_names[i] = connection_names[i].Replace("|", @"\");
                    }
                    UserCollection.Add(new ZalveVo.User { userName = connection_names[i].ToLower(), assignConnection = false });
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// load connections
        /// </summary>
        private void LoadConnections()
        {
            try
            {
                RegistryKey conn_key = settings.openBaseKey(settings.regHive.localMachine);

                // The layout is connections\<type>\<name>, one subkey per connection under its
                // type's subkey.
                String path = registry_root + getKeyName(SubKeys.connections);
                conn_key = conn_key.OpenSubKey(path);

                if (conn_key == null)
                {
                    throw new Exception("Unable to open key: " + path);
                }


                //enumerate the subkeys of the connections key
                String[] conn_type_names = conn_key.GetSubKeyNames();
                foreach (string conn_type_name in conn_type_names)
                {
                    RegistryKey conn_type = conn_key.OpenSubKey(conn_type_name);

                    if (conn_type != null)
                    {
                        String[] conn_names = conn_type.GetSubKeyNames();

                        foreach (string conn_name in conn_names)
                        {
                            RegistryKey conn = conn_type.OpenSubKey(conn_name);
                            if (conn != null)
                            {
                                // The flags are read only when both AutoLaunch and Persistent
                                // exist; Convert maps a missing value to false or 0, so an absent
                                // WaitForNetwork reads as false. Otherwise defaults hold and
                                // exitAction is 0.
                                if (conn.GetValue("AutoLaunch") != null && conn.GetValue("Persistent") != null)
                                {
                                    // The Hashtable indexer gives null for a type subkey that was
                                    // not loaded as a type, so such a connection gets no Type.
                                    Connections[conn_name] = new Connection
                                    {
                                        ConnectionName = conn_name,
                                        Type = types[conn_type_name] as ConnectionType,

                                        autoLaunch = Convert.ToBoolean(conn.GetValue("AutoLaunch")),
                                        persistent = Convert.ToBoolean(conn.GetValue("Persistent")),

                                        exitAction = Convert.ToInt32(conn.GetValue("exitAction")),

                                        WaitForNetwork = Convert.ToBoolean(conn.GetValue("WaitForNetwork")),
                                        WaitForInternet = Convert.ToBoolean(conn.GetValue("WaitForInternet")),
                                        rootPath = registry_root,
                                    };
                                }
                                else
                                {
                                    Connections[conn_name] = new Connection
                                    {
                                        ConnectionName = conn_name,
                                        Type = types[conn_type_name] as ConnectionType,
                                        rootPath = registry_root,
                                        exitAction = 0,
                                    };
                                }
                                // The stored values are what the plug-in wrote; they go back to it on launch,
                                // edit and export. oldName is the name the connection is stored under.
                                Connection loaded = (Connection)Connections[conn_name];
                                KRegParser stored = new KRegParser();
                                // An empty section list or an error here ends the load for all
                                // remaining connections, keeping those already added.
                                stored.loadRegistryKey(conn_type, conn_name, conn_name);
                                loaded.RegValues = stored.GetAllSections()[0];
                                loaded.oldName = conn_name;
                                // UserAssignment is a comma-separated list with empty entries
                                // dropped: "a,,b" gives a and b, and a missing value gives an
                                // empty collection.
                                loaded.UserCollection = new ObservableCollection<String>(((string)conn.GetValue("UserAssignment", "")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// load connection groupings.
        /// </summary>
        private void LoadConnectionGroupings()
        {
            try
            {
                RegistryKey group_key = settings.openBaseKey(settings.regHive.localMachine);

                // The layout is groups\<parent>\<member>, each member subkey holding an index
                // value.
                String path = registry_root + getKeyName(SubKeys.groups);
                group_key = group_key.OpenSubKey(path);

                if (group_key == null)
                {
                    throw new Exception("Unable to open key: " + path);
                }


                //enumerate the subkeys of the groups key
                String[] group_names = group_key.GetSubKeyNames();
                foreach (string group_name in group_names)
                {
                    // Groups named after a connection that was not loaded are ignored.
                    if (Connections.Contains(group_name))
                    {
                        RegistryKey group = group_key.OpenSubKey(group_name);
                        // The parent's Failover is rebuilt from scratch and finally sorted by
                        // index; OrderBy is stable, so equal indexes keep enumeration order.
                        // Example: b with index 2 and c with index 1 give [c, b].
                        if (group != null)
                        {
                            group.GetSubKeyNames();

                            ((Connection)connections[group_name]).Failover = new ObservableCollection<Connection>();

                            ((Connection)connections[group_name]).parent = true;

                            // A member must be loaded and have a Type among the values in Types;
                            // it gets the stored index and is marked as not a parent, so
                            // SaveConnectionGroupings does not write a group for it.
                            foreach (string grouped in group.GetSubKeyNames())
                            {
                                RegistryKey val = group.OpenSubKey(grouped);
                                // A missing index value converts to 0.
                                int index = Convert.ToInt32(val.GetValue("index"));

                                // A grouped member whose connection isn't loaded is skipped.
                                if (Connections.Contains(grouped) && Types.ContainsValue(((Connection)Connections[grouped]).Type))
                                {
                                    ((Connection)Connections[grouped]).index = index;
                                    ((Connection)Connections[group_name]).Failover.Add(Connections[grouped] as Connection);
                                    ((Connection)connections[grouped]).parent = false;
                                }
                            }

                            ((Connection)Connections[group_name]).Failover = new ObservableCollection<Connection>(((Connection)Connections[group_name]).Failover.OrderBy(x => x.index).ToList());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// localMachine maps to HKEY_LOCAL_MACHINE and any other value to HKEY_CURRENT_USER.
        /// </summary>
        public static RegistryKey openBaseKey(regHive hive)
        {
            if (hive == regHive.localMachine)
            {
                return Registry.LocalMachine;
            }
            else
            {
                return Registry.CurrentUser;
            }
        }
        /// <summary>
        /// Each known value indexes subKeyPaths by its number, e.g. SubKeys.groups (2) gives
        /// "\groups"; any other value returns "invalid key".
        /// </summary>
        private string getKeyName(SubKeys key)
        {
            if (key == SubKeys.types)
            {
                return subKeyPaths[(int)key];
            }
            else if (key == SubKeys.connections)
            {
                return subKeyPaths[(int)key];
            }
            else if (key == SubKeys.groups)
            {
                return subKeyPaths[(int)key];
            }
            return "invalid key";
        }

        /// <summary>
        /// Renames subkeys of the specified key.
        /// </summary>
        /// <param name="parentKey">Parent key.</param>
        /// <param name="subKeyName">Key to be renamed.</param>
        /// <param name="newSubKeyName">Renamed key.</param>
        /// <returns>True if succeeded</returns>
        public static bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // Copies before deleting, so a copy that throws leaves the source untouched; the
            // method returns true or throws.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        /// <summary>
        /// Copy a registry key.
        /// </summary>
        /// <param name="parentKey">The parent.</param>
        /// <param name="keyNameToCopy">The name.</param>
        /// <param name="newKeyName">The new name.</param>
        /// <returns>True if succeeded</returns>
        public static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

            //Open the sourceKey we are copying from
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

            // CreateSubKey opens an existing destination, so copied values overwrite or join what
            // is already there; a missing source leaves sourceKey null and this call throws.
            RecurseCopyKey(sourceKey, destinationKey);

            return true;
        }

        /// <summary>
        /// Recurses the copy key.
        /// </summary>
        /// <param name="sourceKey">The source.</param>
        /// <param name="destinationKey">The destination.</param>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // Each value is written back with its original kind, so a DWORD stays a DWORD instead
            // of being inferred from the object.
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            // Subkeys are copied depth-first, each created under the destination with the same
            // name.
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);

                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);

                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }


        /// <summary>
        /// Groups are written first and from in-memory state, then deletions run, then connections
        /// are saved. The protocol paths and users are saved even when a connection failed, whose
        /// error then goes to the caller.
        /// </summary>
        public void SaveSettings()
        {
            // Groups, deletions, protocol paths and users catch their own errors, so only a
            // saveConnections failure reaches the caller, and only after the finally block has
            // run.
            SaveConnectionGroupings();
            deleteConnections();
            try
            {
                saveConnections();
            }
            finally
            {
                saveConnectionProtocolPath();
                if (usersEdited)
                {
                    saveUsers();
                }
            }
        }
        /// <summary>
        /// save users.
        /// </summary>
        public void saveUsers()
        {
            try
            {
                String path1 = @"Software\IXVEVO\CynoTec\";
                // The Users tree is deleted and rebuilt from UserCollection; passing false to
                // DeleteSubKeyTree keeps it from throwing when the tree is absent.
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path1);

                //Delete the user key values first
                key.DeleteSubKeyTree("Users", false);

                //Create new User key 
                key = key.CreateSubKey("Users");

                List<User> userCopyList = UserCollection.ConvertAll(user => new User { userName = user.userName, assignConnection = user.assignConnection });

                foreach (User user in userCopyList)
                {
                    if (user.userName.Contains(@"\"))
                    {
                        user.userName = user.userName.Replace(@"\", "|");

                    }

                    String path2 = path1 + "Users\\" + user.userName;
                    // After the rebuild a key exists only if an earlier user mapped to the same
                    // name, so duplicates produce one subkey; using accepts the null key.
                    RegistryKey key1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path2, true);

                    using (key1)
                    {
                        if (key1 == null)
                        {
                            key.CreateSubKey(user.userName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// delete connections.
        /// </summary>
        public void deleteConnections()
        {
            try
            {
                string path1;

                foreach (Connection d in ConnectionsToDelete)
                {
                    // Registry key names ignore case, so "\Connections\" reaches the
                    // "\connections" key LoadConnections reads; oldName is the name the key was
                    // loaded under.
                    path1 = registry_root + @"\Connections\" + d.Type.Connection_type_name;
                    RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path1, true);

                    using (key)
                    {
                        //Delete the connection key
                        try
                        {
                            // A missing type key leaves key null and this call throws, which skips
                            // only that connection; a connection with no Type throws outside this
                            // catch and ends the remaining deletions.
                            key.DeleteSubKeyTree(d.oldName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// save connections.
        /// </summary>
        public void saveConnections()
        {
            // A connection that fails to save does not stop the rest; the first failure goes to
            // the caller once all have been tried.
            Exception failure = null;
            foreach (Connection conn in Connections.Values)
            {
                try
                {
                    // Each Connection writes itself under registry_root.
                    conn.save(registry_root);
                }
                catch (Exception e)
                {
                    failure = failure ?? e;
                }
            }
            if (failure != null)
            {
                throw failure;
            }
        }

        /// <summary>
        /// save connection protocol exe.
        /// </summary>
        private void saveConnectionProtocolPath()
        {
            try
            {
                // Writes to the same protocols key under the shell's root that LoadConnectionTypes
                // reads, one subkey per type.
                String path2 = shell_root + getKeyName(SubKeys.types) + @"\";

                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(path2);

                if (key != null)
                {
                    foreach (ConnectionType ct in Types.Values)
                    {
                        // Only protocol_exe and pluginEXE are written back, pluginEXE as the empty
                        // string when null; a null protocol_exe or a missing type subkey throws
                        // here, and the catch leaves the remaining types unwritten.
                        RegistryKey key1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path2 + ct.Connection_type_name, true);
                        key1.SetValue("protocol_exe", ct.protocol_exe);
                        key1.SetValue("pluginEXE", ct.path_to_exe ?? "");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// save connection groupings.
        /// </summary>
        private void SaveConnectionGroupings()
        {
            try
            {
                RegistryKey grp_key = settings.openBaseKey(settings.regHive.localMachine);

                String path = registry_root;
                grp_key = grp_key.CreateSubKey(path);

                if (grp_key == null)
                {
                    throw new Exception("Unable to open key: " + path);
                }

                // The groups tree is deleted only when present, since DeleteSubKeyTree throws on a
                // missing key, and is then rebuilt from Connections.
                if (grp_key.OpenSubKey("groups") != null) //Delete the existing KeyValues
                {
                    grp_key.DeleteSubKeyTree("groups");
                }

                grp_key = grp_key.CreateSubKey("groups");

                //write a groups subkey for every parent connection
                foreach (Connection conn in Connections.Values)
                {
                    // Every parent gets a subkey even with no members, which loads back as a
                    // parent with an empty Failover.
                    if (conn.parent)
                    {
                        RegistryKey grp = grp_key.CreateSubKey(conn.ConnectionName);

                        if (conn.Failover != null && conn.Failover.Count() > 0)
                        {
                            foreach (Connection failover in conn.Failover)
                            {
                                // index is stored as a string, e.g. 1 as "1", which
                                // Convert.ToInt32 parses back on load; the value written is the
                                // member's index property, not its position in Failover.
                                grp.CreateSubKey(failover.ConnectionName).SetValue("index", failover.index.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
