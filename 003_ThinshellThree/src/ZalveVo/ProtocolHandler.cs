/*
 * Runs external protocol client programs for connections: creating, editing and deleting start the
 * client with a command verb and the quoted connection name, and wait for it to exit. Launching
 * runs on a BackgroundWorker kept on each Connection. The worker writes a temporary ini file from
 * the registry or from the connection's stored values. It reads the host back from that file and
 * checks that it resolves, trying failover connections in order. Then it starts the client with
 * the ini path and deletes the file afterwards. On completion the connection's exit action runs or
 * a persistent session relaunches; otherwise the shell window is restored. A second launch of a
 * running connection instead brings the session's window to the front, using a handle published in
 * a memory-mapped file named after the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using Thinshell_Three;
using Thinshell_Three.Properties;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using clr_hpwinapi;
using Microsoft.Win32;

namespace ZalveVo
{
    /// <summary>
    /// Holds no instance state: Status, the worker and the window handle all live on the
    /// Connection, so any instance can serve any connection.
    /// </summary>
    public class ProtocolHandler
    {
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        private static Action bm;

        /// <summary>
        /// Does nothing when the client executable is missing. Otherwise it blocks the calling
        /// thread until the client exits, because action waits for the process.
        /// </summary>
        public static void ProtocolCreate(
          ConnectionType protocol,
          string connection_name)
        {
            if (!File.Exists(protocol.path_to_exe))
                return;
            // The argument line is the type's Create verb, a space, then the connection name as
            // one quoted argument.
            ProcessStartInfo info = new ProcessStartInfo(protocol.path_to_exe, protocol.Create + " " + QuoteArgument(connection_name));
            ProtocolHandler.action(info);
        }

        public static void ProtocolEdit(
          ConnectionType protocol,
          string connection_name)
        {
            if (!File.Exists(protocol.path_to_exe))
                return;
            ProcessStartInfo info = new ProcessStartInfo(protocol.path_to_exe, protocol.Edit + " " + QuoteArgument(connection_name));
            ProtocolHandler.action(info);
        }

        /// <summary>
        /// A new handler per launch is enough because DoBackWork keeps its state on the Connection.
        /// </summary>
        public static void ProtocolLaunch(Connection con)
        {
            ProtocolHandler th = new ProtocolHandler();
            th.DoBackWork(con);
        }

        public static void ProtocolDelete(ConnectionType protocol, string connection_name)
        {
            if (!File.Exists(protocol.path_to_exe))
                return;
            ProcessStartInfo info = new ProcessStartInfo(protocol.path_to_exe, protocol.Delete + " " + QuoteArgument(connection_name));
            ProtocolHandler.action(info);
        }

        /// <summary>
        /// Quotes a value so the Windows command-line parser reads it back as one argument. Null
        /// becomes an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            // Backslashes before a quote are doubled and the quote escaped, so a"b becomes a\"b
            // and x\"y becomes x\\\"y.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they cannot escape the closing quote: C:\dir\
            // becomes "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Any failure to start or wait on the process is swallowed, so callers get no signal that
        /// the client did not run.
        /// </summary>
        public static void action(ProcessStartInfo info, Connection con = null)
        {
            try
            {
                Process process = new Process();
                process.StartInfo = info;
                process.Start();
                // Waiting for exit is what lets ConnectionWorker_DoWork delete the ini file and
                // clear Status only after the session ends.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
            }

    }

        public void DoBackWork(Connection con)
        {
            // The worker and its handlers are created only once per connection, so repeated
            // launches do not attach the handlers again.
            if (con.bwActionWorker == null)
            {
                con.bwActionWorker = new BackgroundWorker();
                con.bwActionWorker.DoWork += new DoWorkEventHandler(ConnectionWorker_DoWork);
                con.bwActionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectionWorker_RunWorkerCompleted);
            }
            // A new session starts only when the worker is idle and Status is false. Status is set
            // before the worker starts, so a second click before DoWork runs goes to the
            // bring-to-front branch.
            if (!con.bwActionWorker.IsBusy && con.Status == false)
            {
                con.Status = true;
                con.bwActionWorker.RunWorkerAsync(con);
                ((MainWindow)Application.Current.MainWindow).hideThinShellonActiveSession();
            }
            else
            {
                try
                {
                    // The map name is the connection name; capacity is 9 bytes, of which the first
                    // 8 hold the session window handle as an Int64. If no one has created the map,
                    // it is new and reads as zero, so no window call is made.
                    MemoryMappedFile mmf = MemoryMappedFile.CreateOrOpen(con.ConnectionName, 9);
                    using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(0, 8))
                    { // creating view that exposes only 8 bytes

                        if (accessor.CanRead) //check if we have good rights to read         
                        {
                            Int64 value = 0;
                            accessor.Read<Int64>(0, out value); // reading our value
                            con.processHandle = (IntPtr)value; // Converting Int64 to Pointer
                        }
                    }
                    // A handle of zero or less means nothing has been published, so the window
                    // calls are skipped.
                    if (con.processHandle.ToInt64() > 0)
                    {
                        // Show command 9 is the Win32 restore value, which un-minimizes the window
                        // before it is made foreground.
                        ProtocolHandler.ShowWindow(con.processHandle, 9);
                        ProtocolHandler.SetForegroundWindow(con.processHandle);
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread with the Connection as argument. con and iniPath may be
        /// replaced below by the failover connection that resolves.
        /// </summary>
        public void ConnectionWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            string processName;
            string iniPath;
            string hostname;
            bool canConnect = false;
            Connection con = (Connection)e.Argument;
            
            processName = con.ConnectionName;
            iniPath = Path.GetTempPath() + @"\HP Easy Shell\Connections\" + processName + ".ini";

            //Write the ini file                    
            WriteIniForPlugin(con);
            //End Write the ini file
            hostname = GetHostFromIni(con.ConnectionName);
            // With no failover entries the primary connection is launched without a lookup.
            // Otherwise the primary's host must resolve, or the failover list is tried.
            if (con.Failover.Count < 1 || nslookupSuccess(hostname) == true)
            {
                canConnect = true;
            }
            else if (con.Failover != null && con.Failover.Count > 0)
            {
                // mylast starts as the original, so the first pass clears the original's Status.
                // Each later pass clears the previous candidate's Status and sets the current
                // one's.
                Connection mylast = con;
                foreach (Connection myCon in con.Failover)
                {
                    myCon.Status = true;//im doing a connection here so i can pass it to the "write ini" function
                    mylast.Status = false;
                    mylast = myCon; //mylast is my connection too

                    //Write the ini file                    
                   
                    WriteIniForPlugin(myCon);

                    //End Write the ini file
                    hostname = GetHostFromIni(myCon.ConnectionName);
                    // The first failover whose host resolves wins. Each one that fails shows its
                    // own message box, and the worker waits until it is dismissed.
                    if (nslookupSuccess(hostname) == true)
                    {
                        canConnect = true;
                        con = myCon;
                        processName = con.ConnectionName;
                        iniPath = Path.GetTempPath() + @"\HP Easy Shell\Connections\" + processName + ".ini";
                        break;
                    }
                }
                // If no failover resolved, the last candidate tried still has Status true, so it
                // is cleared here.
                if (mylast != null && canConnect == false)
                {
                    mylast.Status = false;
                }
            }
            if (canConnect)
            {
                ConnectionType type = con.Type;

                // The client receives the quoted ini path after the type's Launch verb; action
                // blocks until the session ends.
                ProcessStartInfo info = new ProcessStartInfo(type.path_to_exe, type.Launch + " " + QuoteArgument(iniPath));
                ProtocolHandler.action(info);
                if (File.Exists(iniPath))
                    File.Delete(iniPath);
            }
            

            // This clears Status on the connection that ran, which may be a failover entry rather
            // than the original.
            con.Status = false;
            // The result is the original connection, so its exitAction and persistent flag decide
            // what happens after the session. With no host resolved no session ran: the result is
            // null.
            e.Result = canConnect ? e.Argument : null;
        }

        public void ConnectionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that failed ran no session either.
            Connection con = e.Error == null ? (Connection)e.Result : null;
            // Admin sessions skip the exit action and only get the shell back, as does a
            // connection that ran no session.
            if (con != null && con.isAdmin == false)
            {
                // Exit action 1 logs off, 2 reboots and 3 shuts down. 0 or any other value only
                // relaunches when the connection is persistent.
                using (Managedhpwinapi hpAPI = new Managedhpwinapi())
                {
                    switch (con.exitAction)
                    {
                        case 1:
                            hpAPI.logOff();
                            break;
                        case 2:
                            hpAPI.reboot();
                            break;
                        case 3:
                            hpAPI.shutDown();
                            break;
                        case 0:
                        default:
                            // ProtocolLaunch only restarts when the worker is not busy and Status
                            // is false. DoWork cleared Status before returning.
                            if (con.persistent)
                            {
                                // The relaunched session keeps the shell hidden.
                                ProtocolHandler.ProtocolLaunch(con);
                                return;
                            }
                            break;
                    }
                }
            }
            // The shell is also restored after a log-off, reboot or shutdown call returns.
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.restoreThinShellonActiveSession();
        }





        /// <summary>
        /// Connections without stored values are read from the registry; others use their stored
        /// values. Either way the ini lands at the temp path that GetHostFromIni and DoWork use.
        /// Errors are swallowed, so a failed write leaves whatever file was there before.
        /// </summary>
        public void WriteIniForPlugin(Connection con)
        {
            try
            {
                if (con.RegValues == null)
                {
                    LoadRegistryConnection(con);
                }
                else
                {
                    LoadLocalConnection(con);
                }
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Returns true only when the host resolves. Every failure except an unexpected exception
        /// shows an error box through the dispatcher, because this runs on the worker thread.
        /// </summary>
        private bool nslookupSuccess(string hostname)
        {
            IPAddress hostadd;
            IPHostEntry host;
            // An empty host, including the empty string GetHostFromIni returns when no key is
            // found, gets its own message.
            if (String.IsNullOrEmpty(hostname))
            {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Resources.Error_ServerAddressempty, Resources.Error_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
                return false;
            }
            hostadd = null;
            try
            {
                //check if it's an IP address
                hostadd = IPAddress.Parse(hostname);
                host = Dns.GetHostEntry(hostadd);
                if (!String.IsNullOrEmpty(host.HostName))
                {
                    return true;
                }
                else
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Resources.Error_UnableToResolveIP + "'" + hostname + "'.", Resources.Error_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }));
            }
            catch (FormatException fe)
            {
                try
                {
                    //check if it's a hostname
                    hostadd = Dns.GetHostEntry(hostname).AddressList[0];
                    // A name that does not parse as an address, such as server01, takes a forward
                    // lookup and its first address. An empty address list throws and falls into
                    // the silent catch below.
                    if (!String.IsNullOrEmpty(hostadd.ToString()))
                    {
                        return true;
                    }
                    else
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBox.Show(Resources.Error_UnableToResolveHostname + "'" + hostname + "'.", Resources.Error_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }));
                }
                catch (SocketException sche)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Resources.Error_UnableToResolveHostname + "'" + hostname +"'.", Resources.Error_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }));
                }
                catch (Exception exc)
                {

                }
            }
            catch (SocketException sche)
            {
                // A socket error in the reverse lookup of an address reports that the server
                // cannot be reached.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Resources.Error_UnableToConnect + "'" + hostname + "'.", Resources.Error_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Hand);
                }));
            }
            catch (Exception exc)
            {

            }
            return false;
        }




        /// <summary>
        /// Builds the registry key from rootPath or the default under HKLM. Root Software\X and
        /// Software\X\ both give Software\X\Connections\ before the type name is appended.
        /// </summary>
        public void LoadRegistryConnection(Connection myCon)
        {
            try
            {
                KRegParser oRegObj = new KRegParser();
                string path = @"Software\HP\HP Easy Shell\connections\";
                if (myCon != null && !String.IsNullOrEmpty(myCon.rootPath))
                {
                    if (myCon.rootPath.EndsWith(@"\"))
                    {
                        path = myCon.rootPath + @"Connections\";
                    }
                    else
                    {
                        path = myCon.rootPath + @"\Connections\";
                    }
                }
                string regPath = path + myCon.Type.Connection_type_name;
                var regKey = Registry.LocalMachine.OpenSubKey(regPath);
                oRegObj.loadRegistryKey(regKey, myCon.ConnectionName, myCon.ConnectionName);
                // The client executable and exit action are added to the first section so the
                // client can read them from the ini.
                oRegObj.addSectionToSec(0, "protocol_exe", myCon.Type.protocolClient);
                oRegObj.addSectionToSec(0, "exitAction", myCon.exitAction.ToString());
                string tempPath = Path.GetTempPath() + @"\HP Easy Shell\Connections\" + myCon.ConnectionName + ".ini";
                oRegObj.writeToFile(tempPath, false);

            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds the ini from the stored section values rather than the registry, with the same
        /// two added keys and the same output path.
        /// </summary>
        public void LoadLocalConnection(Connection con)
        {
            try
            {
                KRegParser oRegObj = new KRegParser();
                KIniSection oSecObj = new KIniSection();
                // A copy of the stored values: the client and exit action go into the ini, not into the connection.
                oSecObj.SetSectionName(con.RegValues.GetSectionName());
                oSecObj.SetAllKeyValues(new List<KEY_VALUE>(con.RegValues.GetAllKeyValues()));
                con.RegValues.GetAllChildSections().ForEach(oSecObj.AddChildSection);
                oRegObj.setSection(oSecObj);
                oRegObj.addSectionToSec(0, "protocol_exe", con.Type.protocolClient);
                oRegObj.addSectionToSec(0, "exitAction", con.exitAction.ToString());
                string tempPath = Path.GetTempPath() + @"\HP Easy Shell\Connections\" + con.ConnectionName + ".ini";
                oRegObj.writeToFile(tempPath, false);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Reads the file written by WriteIniForPlugin, so it must run after that call for the same
        /// connection name.
        /// </summary>
        private string GetHostFromIni(string connectionName)
        {
            KRegParser oRegObj = new KRegParser();
            string tempPath = Path.GetTempPath() + @"\HP Easy Shell\Connections\" + connectionName + ".ini";
            oRegObj.loadFile(tempPath);
            List<KIniSection> list = oRegObj.GetAllSections();
            string hostname = "";


            // Only the first section is searched; the key is matched case-insensitively. A
            // missing file has no section and gives no host.
            foreach (KEY_VALUE keyValue in list.DefaultIfEmpty(new KIniSection()).First().GetAllKeyValues())
            {
                if (keyValue.strKey.ToLower().Equals("hostname"))
                {
                    hostname = keyValue.strValue;
                    break;
                }
            }

            // Returns an empty string when the key is absent, which nslookupSuccess reports as an
            // empty server address.
            return hostname;
        }
    }

}
