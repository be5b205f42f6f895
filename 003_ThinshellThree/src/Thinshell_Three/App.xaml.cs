using System;
using System.Linq;
using System.Windows;
using CShellApp;

namespace Thinshell_Three
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The settings the shell started with, loaded from the registry.
        /// </summary>
        public settings shellSettings;

        /// <summary>
        /// Started with "admin" by an administrator; otherwise the shell runs in user mode.
        /// </summary>
        public bool adminMode;

        protected override void OnStartup(StartupEventArgs e)
        {
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);

            string[] switches = { "/install", "/uninstall", "/import", "/export" };
            if (e.Args.Length > 0 && switches.Contains(e.Args[0].ToLower()))
            {
                // The switch runs in the constructor; no window opens.
                new settings(Environment.GetCommandLineArgs(), true);
                Shutdown();
                return;
            }
            try
            {
                shellSettings = new settings(false, e.Args);
            }
            catch (adminException ex)
            {
                MessageBox.Show(ex.Message);
                Shutdown();
                return;
            }
            adminMode = shellSettings.isAdministrator && e.Args.Any(a => a.ToLower() == "admin");
            new MainWindow().Show();
        }

        void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            System.Windows.MessageBox.Show(e.ExceptionObject.ToString());
        }
    }
}
