using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ZalveVo
{
    /// <summary>
    /// Describes one connection type: its name, launcher program, the commands to launch, create,
    /// edit and delete a connection, and icon and protocol program paths.
    /// </summary>
    public class ConnectionType
    {


        /// <summary>
        /// Storage for the type of connection i.e. RDP, COLSOLE, ICA, etc
        /// </summary>
        private string protocol;
        /// <summary>
        /// Path to launcher executable.  This is where the program called to launch with look
        /// </summary>
        private string _path_to_exe;

        /// <summary>
        /// Sets the launching argument if if exists
        /// </summary>

        private string launch;

        /// <summary>
        /// Sets the create argument if it exists
        /// </summary>
        private string create;

        /// <summary>
        /// Sets the edit argument if it exists
        /// </summary>
        private string edit;

        /// <summary>
        /// Sets the delte argument if it exists
        /// </summary>
        private string delete;

        private string _path_to_icon;

        /// <summary>
        /// The last two arguments are the launcher path and the protocol program path; the icon
        /// path is not set here and stays null.
        /// </summary>
        public ConnectionType(string _name, string _launch, string _create, string _edit, string _delete, string p_to_exe, string pro_exe)
        {
            protocol = _name;
            launch = _launch;
            create = _create;
            edit = _edit;
            delete = _delete;
            path_to_exe = p_to_exe;
            protocol_exe = pro_exe;

        }
        /// <summary>
        /// Copies every field, including the icon path, so the new object can be edited without
        /// changing the source. The strings themselves are shared, which is harmless because
        /// strings cannot be changed.
        /// </summary>
        public ConnectionType(ConnectionType that)
        {

            path_to_exe = that.path_to_exe;
            launch = that.launch;
            protocol = that.protocol;
            create = that.create;
            edit = that.edit;
            delete = that.delete;
            protocol_exe = that.protocol_exe;
            _path_to_icon = that.path_to_icon;

        }

        /// <summary>
        /// Every field starts as an empty string rather than null, so callers can join or compare
        /// values without null checks.
        /// </summary>
        public ConnectionType()
        {
            path_to_exe = "";
            launch = "";
            protocol = "";
            create = "";
            edit = "";
            delete = "";
            protocol_exe = "";
            _path_to_icon = "";
        }

        #region Connection type
        /// <summary>
        /// Exposes the private protocol field, such as RDP or ICA, under the name used for display
        /// and storage.
        /// </summary>
        public string Connection_type_name
        {
            get { return protocol; }
            set { protocol = value; }
        }
        #endregion

        #region Path to Windows Executable
        /// <summary>
        /// Returns the path to the executable being used to launch the connection
        /// </summary>
        public string path_to_exe
        {
            get { return _path_to_exe; }
            set { _path_to_exe = value; }
        }
        #endregion



        #region Launch Command
        /// <summary>
        ///  Returns the launch argument
        /// </summary>
        public string Launch
        {
            get { return launch; }
            set { launch = value; }
        }
        #endregion

        #region Create Command

        public string Create
        {
            get { return create; }
            set { create = value; }
        }
        #endregion

        #region Edit Command
        public string Edit
        {
            get { return edit; }
            set { edit = value; }
        }
        #endregion

        #region Delete Command
        public string Delete
        {
            get { return delete; }
            set { delete = value; }
        }
        #endregion




        /// <summary>
        /// Set the icon Path
        /// </summary>
        public string path_to_icon
        {
            get { return _path_to_icon; }
            set { _path_to_icon = value; }
        }

        private string _protocol_exe;
        public string protocol_exe
        {
            get { return _protocol_exe; }
            set { _protocol_exe = value; }
        }

        /// <summary>
        /// The client handed on to the plug-in: the first program of the protocol_exe list ("a.exe;b.exe;") that
        /// exists, or the first one named when none does, so a name the system looks up still starts.
        /// </summary>
        public string protocolClient
        {
            get
            {
                string[] clients = (protocol_exe ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return clients.FirstOrDefault(File.Exists) ?? clients.FirstOrDefault() ?? "";
            }
        }




    }
}
