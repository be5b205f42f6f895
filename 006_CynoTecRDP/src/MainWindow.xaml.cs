using System;
using System.Windows;

namespace CynoTecRDP
{
    /// <summary>
    /// The shell starts the plug-in as CynoTecRDP.exe /create|/edit|/launch|/delete "&lt;ini path&gt;". Create and
    /// edit show the options of the connection; launch runs the session and delete has nothing left to do (the shell
    /// deletes its own keys), so both close the window before it is shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        public connection conn;
        public actions action;

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                this.action = getAction(args[1]);
                this.conn = new connection(args.Length > 2 ? args[2] : "", this.action);
                if (this.action == actions.launch || this.action == actions.delete)
                {
                    this.Close();
                    return;
                }
                this.DataContext = this.conn;
            }
            catch (Exception)
            {
                // No verb or no readable ini: there is no connection to show.
                this.Close();
            }
        }

        private actions getAction(string act)
        {
            switch (act.ToLower())
            {
                case "/create":
                    return actions.create;
                case "/delete":
                    return actions.delete;
                case "/launch":
                    return actions.launch;
                default:
                    return actions.edit;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.conn.save();
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
