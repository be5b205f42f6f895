/*
 * Runs an external program named by a PluginType and blocks the calling thread until that program
 * exits. Errors while starting or waiting are swallowed, so the caller gets no sign of failure.
 * PluginType holds a name and an executable path, set through its constructor or its properties.
 */
using System;
using System.Diagnostics;

namespace Thinshell_Three
{
    public class PluginHandler
    {
        public static void PluginLaunch(PluginType plugType)
        {
            // The path is used as the file name, with no arguments.
            ProcessStartInfo procStart= new ProcessStartInfo(plugType.Path_To_Exe);
            action(procStart);
        }
        public static void action(ProcessStartInfo info)
        {
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo = info;
                    proc.Start();
                    // This blocks until the launched process exits.
                    proc.WaitForExit();
                }
            }
            catch (Exception) { }
        }          
    }

    public class PluginType
    {
        private string plug;
        private string path_to_exe;

        public PluginType(string _name, string p_to_exe)
        {
            plug = _name;
            path_to_exe = p_to_exe;
        }

        public PluginType() { }

        public string Plug
        {
            get { return plug; }
            set { plug = value; }
        }

        public string Path_To_Exe
        {
            get { return path_to_exe; }
            set { path_to_exe = value; }
        }
    }
}
