using System;
using System.Windows;

namespace CynoTecVMware
{
    /// <summary>
    /// The shell starts the plug-in as CynoTecVMware.exe /create|/edit|/launch|/delete "&lt;ini path&gt;". Create and
    /// edit show the connection built on that ini, so Save writes back into the shell's file; launch runs the
    /// session and delete has nothing left to do (the shell deletes its own keys), so both close the window before
    /// it is shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        public VMwareConnection conn;

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                string act = args[1].ToLower();
                this.conn = new VMwareConnection(args.Length > 2 ? args[2] : "");
                if (act == "/launch")
                {
                    this.conn.Launch();
                }
                if (act == "/launch" || act == "/delete")
                {
                    this.Close();
                    return;
                }
                this.DataContext = this.conn;
                this.PasswordBox.Password = this.conn.password ?? "";
                // Filling the box is no change of the admin's: Save stays off until one.
                this.conn.saveEnabled = false;
            }
            catch (Exception)
            {
                // No verb given: there is no connection to show.
                this.Close();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.conn.password = this.PasswordBox.Password;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.conn.Save();
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
