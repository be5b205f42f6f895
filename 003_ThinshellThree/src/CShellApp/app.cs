global using AppItem = CShellApp.app;

namespace CShellApp
{
    /// <summary>
    /// A configured application: what its tile starts (location with args after delayLaunch seconds) and how
    /// (auto launch, persistent, exit action). AppItem is the same type under its other name.
    /// </summary>
    public class app : baseItemLocation
    {
        private string _args = "";
        private int _delayLaunch;
        private bool _adminOnly;
        private bool _autoLaunch;
        private bool _persistent;
        private int _exitAction;
        private bool _isCustomIcon;
        private bool _isAdmin;
        private bool _isVisible = true;

        public string args { get { return _args; } set { _args = value; NotifyPropertyChanged("args"); } }
        public int delayLaunch { get { return _delayLaunch; } set { _delayLaunch = value; NotifyPropertyChanged("delayLaunch"); } }
        public bool adminOnly { get { return _adminOnly; } set { _adminOnly = value; NotifyPropertyChanged("adminOnly"); } }
        public bool autoLaunch { get { return _autoLaunch; } set { _autoLaunch = value; NotifyPropertyChanged("autoLaunch"); } }
        public bool persistent { get { return _persistent; } set { _persistent = value; NotifyPropertyChanged("persistent"); } }
        /// <summary>
        /// What follows the application's exit: 0 nothing, 1 log off, 2 restart, 3 shut down.
        /// </summary>
        public int exitAction { get { return _exitAction; } set { _exitAction = value; NotifyPropertyChanged("exitAction"); } }
        public bool isCustomIcon { get { return _isCustomIcon; } set { _isCustomIcon = value; NotifyPropertyChanged("isCustomIcon"); } }
        /// <summary>
        /// The tile sits on the admin page, where it edits and deletes instead of starting the application.
        /// </summary>
        public bool isAdmin { get { return _isAdmin; } set { _isAdmin = value; NotifyPropertyChanged("isAdmin"); } }
        public bool isVisible { get { return _isVisible; } set { _isVisible = value; NotifyPropertyChanged("isVisible"); } }
        /// <summary>
        /// The tile has been loaded once, so its auto launch has had its turn.
        /// </summary>
        public bool hasLoaded { get; set; }
        /// <summary>
        /// The name under which an edited application is still stored.
        /// </summary>
        public string oldName { get; set; }

        public app()
        {
        }

        public app(string location, string name, string args, string icon_path)
            : base(location, name, icon_path)
        {
            _args = args;
        }

        public app(string location, string name, string args, int delayLaunch, bool adminOnly)
            : base(location, name)
        {
            _args = args;
            _delayLaunch = delayLaunch;
            _adminOnly = adminOnly;
        }
    }
}
