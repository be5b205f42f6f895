using System;
using System.Windows;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;

namespace AdminShellSet2
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Empty means the shell was never read; both restore handlers skip the write then, so a
        /// failed start never overwrites the configured shell.
        /// </summary>
        private String oldval ="";
        public MainWindow()
        {
            InitializeComponent();
            // Restores the shell if the session ends while this tool is still running.
            Microsoft.Win32.SystemEvents.SessionEnding += new SessionEndingEventHandler(windows_SessionEnding);

        }

        private void windows_SessionEnding(Object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            try {
                if (oldval.Length > 0)
                {
                    Microsoft.Win32.RegistryKey regkey ;
                      
                    regkey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);
                    regkey = regkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true);
                    regkey.SetValue("Shell", oldval);
                }
            }
            catch (Exception ) { } 
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try { 
            this.Visibility = Visibility.Hidden;
            Microsoft.Win32.RegistryKey regkey ;
                      
            regkey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);
            regkey = regkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true);

            // Saved before the overwrite so the close and session-end handlers can put it back; a
            // missing Shell value throws here and the window just closes.
            oldval = regkey.GetValue("Shell").ToString();
            // Winlogon starts the Shell value at logon, so explorer.exe here gives the standard
            // desktop.
            regkey.SetValue("Shell", "explorer.exe");

            ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe");
            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start(); 

            // Blocks the UI thread for three seconds while explorer.exe starts, then closing
            // restores the saved shell.
            Thread.Sleep(3000);
            this.Close();
            }
            catch (Exception ) { this.Close(); }
            
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
              try {
                if (oldval.Length > 0)
                {
                    Microsoft.Win32.RegistryKey regkey;
                      
                    regkey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);
                    regkey = regkey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon", true);
                    regkey.SetValue("Shell", oldval);
                }
            }
            catch (Exception ) { } 

        }
    }
}
