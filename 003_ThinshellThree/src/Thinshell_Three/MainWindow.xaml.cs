using System.Windows;
using CShellApp;

namespace Thinshell_Three
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The shared state of the waits for the network and the Internet.
        /// </summary>
        public Behavior mainBehavior = new Behavior();

        private settings currentSettings;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A session has started: the shell gets out of its way when the settings ask for it.
        /// </summary>
        public void hideThinShellonActiveSession()
        {
            if (currentSettings != null && currentSettings.UI.hideThinShell)
            {
                WindowState = WindowState.Minimized;
            }
        }

        public void restoreThinShellonActiveSession()
        {
            if (currentSettings != null && currentSettings.UI.hideThinShell)
            {
                WindowState = WindowState.Maximized;
                Activate();
            }
        }
    }
}
