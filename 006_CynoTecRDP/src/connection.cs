using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Linq;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Threading;


namespace CynoTecRDP {
    public class connection {
        private string _ConnectionName;
        private settings _settings;
        private string iniPath;

        public string ConnectionName
        {
            get { return _ConnectionName; }
            set { _ConnectionName = value; }
        }

        public settings settings {
            get {
                return _settings;
            }
            set {
                _settings = value;
            }
        }

        public connection(string ini_path, actions action)
        {
            iniPath = ini_path;
            KRegParser parser = new KRegParser();
            parser.loadFile(iniPath); //load the specified ini file
            List<KIniSection> sections = parser.GetAllSections();
            // ElementAt(0) throws when the file has no sections, so the ini file must hold at
            // least one section before any action runs.
            string sectionName = sections.ElementAt(0).GetSectionName(); //the section name is where the connection is stored. 
            // A fresh settings object is created before dispatch so that edit and launch load into
            // an empty instance.
            settings = new settings();
            if(action == actions.create)
            {
                create(iniPath);
            } else if(action == actions.edit)
            {
                edit(iniPath);
            } else if(action == actions.launch)
            {
                launch(iniPath);
            } else if(action == actions.delete)
            {
                delete(iniPath);
            }
        }

        public connection() {

        }

        public void delete(string connection_name)
        {
        }

        /// <summary>
        /// Starts the RDP client on the connection's .rdp file and returns when the session ends. While it runs,
        /// the client's main window handle is published in the memory-mapped file named after the connection, where
        /// the shell looks for it to bring the running session forward.
        /// </summary>
        private void launch(string ini_path)
        {
            settings.Load(ini_path);
            MemoryMappedFile mmf = null;
            try
            {
                Process client = Process.Start(settings.protocol_exe, "\"" + getConnectionFile() + "\"");
                try
                {
                    // The window appears a moment after the process starts.
                    for (int waittime = 6000; !client.HasExited && client.MainWindowHandle == IntPtr.Zero && waittime > 0; waittime -= 100)
                    {
                        Thread.Sleep(100);
                        client.Refresh();
                    }
                    if (!client.HasExited && client.MainWindowHandle != IntPtr.Zero)
                    {
                        mmf = MemoryMappedFile.CreateOrOpen(settings.connectionName, 9L);
                        using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(0L, 8L))
                        {
                            accessor.Write(0L, client.MainWindowHandle.ToInt64());
                        }
                    }
                }
                catch (Exception)
                {
                }
                client.WaitForExit();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (mmf != null)
                {
                    mmf.Dispose();
                }
            }
        }

        private void edit(string ini_path)
        {
            settings.Load(ini_path);
        }

        private void create(string connection_name)
        {
            //no need to load the settings manually, we will create a new settings class
            settings = new settings();
            // The replacement settings starts with saving off, so nothing reaches the ini until
            // the new entry is complete.
            settings.saveEnabled = false; //Disable saving to the ini while we are in add new connection mode
        }

      

        public void save()
        {
            // Writes under the name held in settings, which may differ from ConnectionName on this
            // class.
            settings.write(iniPath, settings.connectionName);
        }

        public string getConnectionFile()
        {
            // The connection file is looked up by the settings name, so settings must be loaded or
            // created first.
            return settings.getConnectionFile(settings.connectionName);
        }

    }

    public class ConnectionOption
    {
        //Connection option value types
        //b = boolean
        //s = string
        //i = ineteger
        public ConnectionOptionValueType type;
        public string value;
        public ConnectionOption() {
           
        }
    }

    public class ConnectionOptions
    {
        public System.Collections.Hashtable templateOptions;
        public ConnectionOptions() {
            templateOptions = new System.Collections.Hashtable();
        }

     public void LoadOptions(Microsoft.Win32.RegistryKey key)
        {
            //Load the connetion options from the registry and store them in the hastable
            string[] options_names = key.GetValueNames();
            ConnectionOption _template_options;

            foreach (string x in options_names)
            {
                // Each registry value must read "type:value"; the value is everything after the
                // first colon, colons included, and a value with no colon is skipped.
                string[] type_and_value = key.GetValue(x).ToString().Split(new[] { ':' }, 2);
                if (type_and_value.Length < 2)
                    continue;
                _template_options = new ConnectionOption();
                _template_options.type = getType(type_and_value[0]);
                _template_options.value = type_and_value[1];
                // The value name is the hashtable key, so loading again over the same table
                // overwrites matching names and keeps the others.
                templateOptions[x] = _template_options;
            }
        }

        private ConnectionOptionValueType getType(string x)
        {
            // Matching ignores case, so "S" and "s" both map to the string type.
            switch(x.ToLower())
            { 
                case "i": 
                    return ConnectionOptionValueType.i;
                    
                case "s":
                    return ConnectionOptionValueType.s;

                case "b":
                    return ConnectionOptionValueType.b;
            }
            // Any unrecognised type letter, including an empty field, falls back to integer rather
            // than failing.
            return ConnectionOptionValueType.i;
        }
        //Loads the options from the connection file
        public void LoadOptions(string path_to_template)
        {
            string[] connection_options = System.IO.File.ReadAllLines(path_to_template);
            foreach (string x in connection_options)
            {
                 //Store each ovariable option into the hashtable
                    try
                    {
                        // Each line must read "name:type:value"; the value is everything after the
                        // second colon, colons included, and lines with fewer fields throw and are
                        // skipped by the empty catch.
                        string[] arr = x.Split(new[] { ':' }, 3);
                        ConnectionOption _template_options = new ConnectionOption();
                        _template_options.type = getType(arr[1].ToLower());
                        _template_options.value = arr[2];
                        // A later line with the same name replaces the earlier entry rather than
                        // adding a duplicate.
                        templateOptions[arr[0]] = _template_options;
                    }
                    catch (Exception) { }

            }
        }
    }
    public class ConnectionFile
    {
        private string filePath;
        private ConnectionOptions options;

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        public ConnectionOptions Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }

        public ConnectionFile() {
            Options = new ConnectionOptions();
        }



        /// <summary>
        /// Options are filled from the file before FilePath is set, so a read failure leaves
        /// FilePath unset.
        /// </summary>
        public ConnectionFile(string path_to_connection_file) {
            Options = new ConnectionOptions();
            Options.LoadOptions(path_to_connection_file);
            FilePath = path_to_connection_file;
        }

        public void writeConnectionFile(string path_to_write)
        {
            //not implemented
        }

        public void readConnectionFile(string path_to_read)
        {
            Options.LoadOptions(path_to_read);
            FilePath = path_to_read;
        }

    }


}
