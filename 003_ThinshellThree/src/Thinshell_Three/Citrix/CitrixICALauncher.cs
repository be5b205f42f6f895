using System;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Threading;
using System.ComponentModel;


namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Writes a resource's session data to a uniquely named file in a temp subfolder and starts the
    /// receiver executable with that file path as its only argument.
    /// </summary>
    class CitrixICALauncher
    {
        private String tempPath;
        private String receiverPath;

        public CitrixICALauncher(String receiverPath)
        {
            // Path.GetTempPath already ends with a separator, so the result holds a doubled
            // separator, which Windows path handling accepts. Launches write their files into this
            // folder.
            tempPath = Path.GetTempPath() + "\\DorroRel\\";
            this.receiverPath = receiverPath;
            try
            {
                Directory.CreateDirectory(tempPath);
            }
            catch
            {
            }
        }

        public void LaunchICA123(CitrixResource citrixResource)
        {
        }

        /// <summary>
        /// Background-worker body that launches a session and blocks until it ends. It first waits
        /// for the session window process, then for that process to exit. The resource is passed
        /// back as the result.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            CitrixResource citrixResource = (CitrixResource)e.Argument;
            Process receiver = null;

            try
            {
                receiver = new Process();

                string fileName = "";
                if (Directory.Exists(tempPath))
                {
                    try
                    {
                        // Create the file in the directory
                        fileName = String.Format(tempPath + "{0}.ica", Guid.NewGuid());
                        if (!String.IsNullOrEmpty(fileName))
                        {
                            try
                            {
                                // A failed write is swallowed and the receiver is still started,
                                // pointing at a file that may be missing or empty.
                                File.WriteAllText(fileName, citrixResource.icaData);
                            }
                            catch
                            {
                            }
                            String param = String.Format("{0}", fileName);
                            receiver.StartInfo.Arguments = param;
                            receiver.StartInfo.FileName = this.receiverPath;
                            receiver.Start();


                            // StartTime is taken right after Start so that any wfica32 processes
                            // from earlier sessions can be told apart from the one this launch
                            // spawns.
                            DateTime receiverStartTime = receiver.StartTime;
                            Process wfIcaProcess = null;//The Citrix Receiver process that holds the window containing the desktop session.
                            bool icaFound = false;

                            //Wait until the process has started, and it's window handle is not 0

                            for (int i = 0; i < 30; i++) //wait 30 seconds
                            {
                                // The session window belongs to a separate wfica32 process rather
                                // than the receiver itself. This loop polls about once a second
                                // for up to 30 tries.
                                Process[] wfIcaProcesses = Process.GetProcessesByName("wfica32");
                                foreach (Process wfIca in wfIcaProcesses)
                                {
                                    //If this process has started later than the main receiver process, and it contains a window handle, use it
                                    try
                                    {
                                        // An exited candidate is skipped; the rest of the snapshot
                                        // is still scanned.
                                        if (wfIca.HasExited)
                                            continue;
                                        IntPtr handle = wfIca.MainWindowHandle;
                                        // A candidate qualifies only if it already has a window
                                        // and started at or after the receiver. Reading StartTime
                                        // or the handle can throw for processes that are ending,
                                        // and the catch below skips those.
                                        if (handle.ToInt32() != 0 && wfIca.StartTime >= receiverStartTime)
                                        {
                                            icaFound = true;
                                            wfIcaProcess = wfIca;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (icaFound)
                                    break;
                                Thread.Sleep(1000);
                            }

                            if (icaFound && wfIcaProcess != null)
                            {
                                try
                                {
                                    // Polls every 100 ms for at most 6000 ms, so about 60 checks.
                                    // Refresh is needed because Process caches MainWindowHandle
                                    // after the first read.
                                    int timer = 6000;//Wait 6 seconds for window handle to populate
                                    while (!wfIcaProcess.HasExited && wfIcaProcess.MainWindowHandle.ToInt32() == 0 && timer > 0)
                                    {
                                        Thread.Sleep(100);
                                        timer -= 100;
                                        wfIcaProcess.Refresh();
                                    }
                                }
                                catch { }
                                // This waits for exit even if the window never appeared within the
                                // 6 seconds.
                                wfIcaProcess.WaitForExit();
                            }
                            else
                            {
                                //If we did not get the child process, just wait for the primary receiver.exe process.
                                receiver.WaitForExit();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            // The resource is returned even when the launch failed, because every exception above
            // is swallowed.
            e.Result = citrixResource;
        }

        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Fire-and-forget launch: it writes the file, starts the receiver and returns at once
        /// without waiting. If the temp folder could not be created, it silently does nothing.
        /// </summary>
        public void LaunchICA(CitrixResource citrixResource)
        {
            Process receiver = new Process();

            string fileName = "";
            if (Directory.Exists(tempPath))
            {
                try
                {
                    // Create the file in the directory
                    fileName = String.Format(tempPath + "{0}.ica", Guid.NewGuid());
                    if (!String.IsNullOrEmpty(fileName))
                    {
                        try
                        {
                            File.WriteAllText(fileName, citrixResource.icaData);
                        }
                        catch
                        {
                        }
                        String param = String.Format("{0}", fileName);
                        receiver.StartInfo.Arguments = param;
                        receiver.StartInfo.FileName = this.receiverPath;
                        receiver.Start();
                    }      
                }
                catch
                {
                }
            }
        }
    }
}
