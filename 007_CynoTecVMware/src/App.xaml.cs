using System.Linq;
using System.Windows;

namespace CynoTecVMware
{
    public partial class App : Application
    {
        public App() { }

        /// <summary>
        /// For /launch and /delete the window does its work and closes itself in its constructor; a closed window
        /// cannot be shown, so the window is shown only while it is still open.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow window = new MainWindow();
            if (Windows.Cast<Window>().Contains(window))
            {
                window.Show();
            }
            else
            {
                Shutdown();
            }
        }
    }
}
