/*
 * Code-behind for a window that creates, edits or launches a connection backed by a settings file
 * path. The constructor reads the action switch and path from the command line, builds a
 * connection and binds the form to it. "/launch" starts the session and closes the window when the
 * session ends, with no user input. Colors are copied from the registry into application resources
 * before the form is used. Closing deletes the file unless Save was clicked, and releases the
 * memory-mapped file through which launch publishes the session window handle.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Automation;
using System.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using inputpanelconfiguration;
using System.Text.RegularExpressions;

namespace CitrixPlugin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private string _bgColor1 = null;
        private string _bgColor2 = null;
        private string _fgColor1 = null;
        private string _fgColor2 = null;

        public string act;
        public connection conn;
        public actions action;
        string iniPath;
        /// <summary>
        /// Starts true and only Save clears it, so every other way of closing counts as a cancel in
        /// Window_Closing.
        /// </summary>
        bool canceled = true;
        /// <summary>
        /// Held as a field so the named mapping created in launch stays alive until Window_Closing
        /// disposes it.
        /// </summary>
        private MemoryMappedFile mmf = null;
        public MainWindow()
        {
            Properties.Resources.Culture = System.Globalization.CultureInfo.CurrentUICulture;
            InitializeComponent();

            LoadColors();
            LoadNewTheme();

            try
            {
                // args[0] is the program path and args[1] the action switch. Without the switch,
                // the exception lands in the outer catch and conn is never set.
                string[] args = Environment.GetCommandLineArgs();

                this.act = args[1];

                // The caller will not always pass an ICA file path, so assign a default empty
                // value here in case the args array does not contain an element beyond index 1. 
                try
                {
                    this.iniPath = args[2];
                }
                catch (Exception)
                {
                    this.iniPath = "";
                }

                // The connection is built before the switch is acted on, so launch can read its
                // settings.
                this.action = getAction(this.act);
                this.conn = new connection(this.iniPath, this.action);
                if (args[1].ToLower() == "/launch")
                {
                    // Blocks inside the constructor until the session process exits, then closes
                    // the window.
                    this.launch();
                }
                else if (args[1].ToLower() == "/delete")
                {
                    this.Close();
                }

                this.mainPanel.DataContext = this.conn;
                if (action == actions.create)
                {
                    Title = Properties.Resources.TitleDefaultVal;
                }
                else if (action == actions.edit)
                {
                    Title = Properties.Resources.TitleDefaultVal;
                }
            }
            catch
            {
            }

            // Has its own try, so it still runs when the command-line setup above failed.
            try
            {
                InkInputHelper.DisableWPFTabletSupport();
            }
            catch
            {
            }
        }

        //Sets the form data if it's an edit
        private actions getAction(string act)
        {
            // ToLower makes the match case-insensitive, and any unrecognized switch, such as
            // "/open", falls through to edit.
            if (act.ToLower() == "/create")
            {
                return actions.create;
            }
            else if (act.ToLower() == "/delete")
            {
                return actions.delete;
            }
            else if (act.ToLower() == "/edit")
            {
                return actions.edit;
            }
            else if (act.ToLower() == "/launch")
            {
                return actions.launch;
            }
            else
            {
                return actions.edit;
            }
        }


        //For use when launching a connection
        private void launch()
        {
            // Starts protocol_exe with the connection file as its argument, then polls up to 30
            // times, one second apart, for a "wfica32" process that has a main window and started
            // no earlier than the launched process. If one is found, its window handle is
            // published and that process is awaited; otherwise the launched process itself is
            // awaited. The window closes either way.
            Process proc = null;
            bool processAcquired = false;
            try
            {
                proc = new Process();
                proc.StartInfo.Arguments = this.conn.getConnectionFile();
                proc.StartInfo.FileName = this.conn.settings.protocol_exe;
                proc.Start();
                DateTime startTime = proc.StartTime;

                Process winproc = null;

                for (int i = 0; i < 30; i++)
                {
                    Process[] processList = Process.GetProcessesByName("wfica32");

                    foreach (Process cp in processList)
                    {
                        try
                        {
                            if (cp.HasExited)
                                break;

                            IntPtr hid = cp.MainWindowHandle;
                            // The start-time check skips client processes left over from earlier
                            // sessions.
                            if (hid.ToInt32() != 0 && 
                                cp.StartTime >= startTime)
                            {
                                processAcquired = true;
                                winproc = cp;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (processAcquired) break;

                    Thread.Sleep(1000);
                }

                if (processAcquired && winproc != null)
                {
                    try
                    {
                        // wait for waiting time for handle to be available.
                        int waittime = 6000;
                        // Allows up to 6000 ms in 100 ms steps, at most 60 polls, for the handle
                        // to appear. Refresh is needed because Process caches MainWindowHandle.
                        while (!winproc.HasExited && winproc.MainWindowHandle.ToInt32() == 0 && waittime > 0)
                        {
                            // wait for 100 milli seconds
                            Thread.Sleep(100);
                            waittime = waittime - 100;

                            winproc.Refresh();
                        }

                        if (!winproc.HasExited)
                        {
                            if (winproc.MainWindowHandle.ToInt32() > 0)
                            {
                                // create & write to memory mapped
                                try
                                {
                                    // The 9-byte mapping is named after the connection name, and
                                    // the 8-byte view receives the handle as an Int64 at offset 0.
                                    mmf = MemoryMappedFile.CreateOrOpen(this.conn.settings.connectionName, 9L);
                                    Int64 hWnd = winproc.MainWindowHandle.ToInt64();

                                    using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(0L, 8L))
                                    {
                                        accessor.Write(0L, hWnd);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Blocks until the session ends, which keeps mmf open for that whole time.
                    winproc.WaitForExit();
                }
                else
                {
                    proc.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            canceled = true;

            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves before canceled is cleared; Close then runs Window_Closing, which keeps the
            // file because canceled is false.
            this.conn.save();
            canceled = false;

            this.Close();
        }

        /// <summary>
        /// Reads four color strings from the UI key under HKLM, each with a default when its value
        /// is absent. If the key is missing, every read throws into its own catch and the fields
        /// stay null.
        /// </summary>
        private void LoadColors()
        {
            try
            {
                var myResourceSubKey = Registry.LocalMachine.OpenSubKey("Software\\" + Properties.Resources.company_name + "\\IXVEVO Easy Shell\\UI");

                try
                {
                    this._bgColor1 = (string)myResourceSubKey.GetValue("backgroundColor1", "#FF183C77");
                }
                catch { }

                try
                {
                    this._bgColor2 = (string)myResourceSubKey.GetValue("backgroundColor2", "#FF0096D6");
                }
                catch { }

                try
                {
                    this.fgColor1 = (string)myResourceSubKey.GetValue("foregroundColor1", "#FFFFFFFF");
                }
                catch { }

                try
                {
                    this._fgColor2 = (string)myResourceSubKey.GetValue("foregroundColor2", "#FF00FF00");
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Colors are stored before brushes because each brush is built from the color resource
        /// just set. A null or unparsable string throws and is caught, leaving that resource and
        /// its brush as the application already defined them.
        /// </summary>
        private void LoadNewTheme()
        {
            try
            {
                App.Current.Resources["bgColor1"] = (Color)ColorConverter.ConvertFromString(this.bgColor1);
            }
            catch { }
            try
            {
                App.Current.Resources["bgColor2"] = (Color)ColorConverter.ConvertFromString(this.bgColor2);
            }
            catch { }
            try
            {
                App.Current.Resources["fgColor1"] = (Color)ColorConverter.ConvertFromString(this.fgColor1);
            }
            catch { }
            try
            {
                App.Current.Resources["fgColor2"] = (Color)ColorConverter.ConvertFromString(this.fgColor2);
            }
            catch { }

            try
            {
                App.Current.Resources["bgColor1Brush"] = new SolidColorBrush((Color)App.Current.Resources["bgColor1"]);
            }
            catch { }
            try
            {
                App.Current.Resources["bgColor2Brush"] = new SolidColorBrush((Color)App.Current.Resources["bgColor2"]);
            }
            catch { }
            try
            {
                App.Current.Resources["fgColor1Brush"] = new SolidColorBrush((Color)App.Current.Resources["fgColor1"]);
            }
            catch { }
            try
            {
                App.Current.Resources["fgColor2Brush"] = new SolidColorBrush((Color)App.Current.Resources["fgColor2"]);
            }
            catch { }
        }

        public string bgColor1
        {
            get { return _bgColor1; }
            set { _bgColor1 = value; }
        }

        public string bgColor2
        {
            get { return _bgColor2; }
            set { _bgColor2 = value; }
        }

        public string fgColor1
        {
            get { return _fgColor1; }
            set { _fgColor1 = value; }
        }

        public string fgColor2
        {
            get { return _fgColor2; }
            set { _fgColor2 = value; }
        }

        private void TextBoxConnectionName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any character outside the set &lt;&gt;.?:|/\*", so the result is
        /// true only when text has no allowed character. The caller sets Handled to it: "a"
        /// matches, gives false and is typed, while "?" does not match, gives true and is blocked.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^<>.?:|/\\\\*\"]");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// A gray background marks a disabled Save; clearing the local value restores the styled
        /// background.
        /// </summary>
        private void SaveButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.conn.settings.saveEnabled)
            {
                this.SaveButton.ClearValue(Control.BackgroundProperty);
            }

            if (!this.conn.settings.saveEnabled)
            {
                this.SaveButton.Background = Brushes.Gray;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // enable keyboard if it is a tablet.
            try
            {
                AutomationElement element = AutomationElement.FromHandle(
                    new WindowInteropHelper(this).Handle);

                inputpanelconfiguration.InputPanelConfiguration ipc;
                // Creates the input panel configuration COM object from its CLSID and turns on
                // focus tracking; where it is unavailable, the failure is ignored.
                ipc = (inputpanelconfiguration.InputPanelConfiguration)Activator.CreateInstance(
                                Type.GetTypeFromCLSID((new Guid("2853ADD3-F096-4C63-A78F-7FA3EA837FB7"))));
                ipc.EnableFocusTracking();
            }
            catch (Exception)
            {
            } 

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // if save was not clicked then erase the temp ini file.
            if (canceled)
            {
                // File.Exists is false for the empty default path, so nothing is deleted when no
                // path was passed.
                if (File.Exists(this.iniPath))
                {
                    File.Delete(this.iniPath);
                }
            }

            try
            {
                // Disposing releases the named mapping that launch created.
                if (this.mmf != null)
                {
                    mmf.Dispose();
                    mmf = null;
                }
            }
            catch
            {
            }

        }

        private void CBExitAction_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exit action past the first entry unchecks and locks the persistent toggle.
            // Picking the first entry only re-enables it and leaves it unchecked.
            if (this.ComboBoxExitAction.SelectedIndex > 0)
            {
                this.PersistentToggle.IsChecked = false;
                this.PersistentToggle.IsEnabled = false;
            }
            else
            {
                this.PersistentToggle.IsEnabled = true;
            }
        }
    }
}
