using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using CynoTecVMware;
using CynoTecVMware.Properties;

namespace CynoTecVMware
{
    class CynoTecHandler
    {

        /// <summary>
        /// Reads the pluginEXE value under HKLM. It throws if the CynoTec key is missing.
        /// </summary>
        public static string getCynoTecPath()
        {
            //registry key that contains all resource locations
            String path = "Software\\" + Resources.company_name + "\\CynoTec\\";

            //open registry path read-only for local machine: a normal user may read it
            using (RegistryKey cynoTecRoot = Registry.LocalMachine.OpenSubKey(path))
            {
                //from root registry, get plugin path
                String plugin_path = (String)cynoTecRoot.GetValue("pluginEXE");

                return plugin_path;
            }
        }

        public static void tcRename(String old_name, String new_name)
        {
            String plugin_path = getCynoTecPath();

            //create process info object that will run plugin exe path with parameters for rename
            ProcessStartInfo info = new ProcessStartInfo(plugin_path, "/rename " + quoteArgument(old_name) + " " + quoteArgument(new_name));

            //run process
            action(info);
        }


        public static void tcDelete(String old_name)
        {
            //create process info object that will run plugin exe path with parameters for delete
            ProcessStartInfo info = new ProcessStartInfo(getCynoTecPath(), "/delete " + quoteArgument(old_name));

            //run process
            action(info);        
        }

        public static void tcCreate(String connection_name)
        {
            ProcessStartInfo info = new ProcessStartInfo(getCynoTecPath(), "/create " + quoteArgument(connection_name));
            action(info);
        }

        //wraps a value in quotes, escaping embedded quotes and trailing backslashes
        private static String quoteArgument(String value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        
        //runs external process with specified configuration
        public static void action(ProcessStartInfo info)
        {
            //create process controller
            Process proc = new Process();
            //set process information
            proc.StartInfo = info;

            //execute as admin so CynoTec.exe has need rights... but also sets UseShellExeecute to true while we are doing this..
            proc.StartInfo.UseShellExecute = true;
            // runas needs UseShellExecute, which triggers the UAC prompt. Declining it makes Start
            // throw.
            proc.StartInfo.Verb = "runas";
            proc.Start();//Start process

            // Blocks the caller, often the UI thread, until the elevated process exits.
            proc.WaitForExit();//Wait
        }


    }
}
