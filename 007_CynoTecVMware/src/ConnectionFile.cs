/*
 * Holds a file path and a reference to another ConnectionFile through plain get and set
 * properties; both fields start null until a setter assigns them.
 */
using System;

namespace CynoTecVMware
{
    class ConnectionFile
    {
        private ConnectionFile connectionFile = null;
        private String filePath = null;

        public ConnectionFile Connection_File
        {
            get { return connectionFile; }
            set { connectionFile = value; }
        }
        public String FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public ConnectionFile() { }
        
        public ConnectionFile(String path_to_connection_file)
        { 
        }

    }
}
