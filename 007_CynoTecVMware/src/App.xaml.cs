using System.Windows;

namespace CynoTecVMware
{
    public partial class App : Application
    {
        /// <summary>
        /// Startup work is left to the StartupUri window, so the constructor adds nothing beyond
        /// the base Application setup.
        /// </summary>
        public App() { }
    }
}
