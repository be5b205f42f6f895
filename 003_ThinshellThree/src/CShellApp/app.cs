global using AppItem = CShellApp.app;

using System;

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

        /// <summary>
        /// The application the application plug-in wrote: the section's name is the application's name, its keys
        /// are the plug-in's (001 AppPlugin's WriteConnection).
        /// </summary>
        public static app FromIniSection(ZalveVo.KIniSection tempSection)
        {
            app app = new app();
            app.name = tempSection.GetSectionName().Trim();
            app.location = tempSection.GetValue("Path").Trim();
            app.args = tempSection.GetValue("Args").Trim();
            // Each optional key falls back to its default when it is absent or cannot
            // be converted. For example, a Delay of "abc" gives 0, and an AdminOnly of
            // "yes" gives false, because Convert.ToBoolean accepts only "True" or
            // "False".
            try { app.delayLaunch = Convert.ToInt32(tempSection.GetValue("Delay")); }
            catch { app.delayLaunch = 0; }
            try { app.adminOnly = Convert.ToBoolean(tempSection.GetValue("AdminOnly")); }
            catch { app.adminOnly = false; }
            try { app.autoLaunch = Convert.ToBoolean(tempSection.GetValue("AutoLaunch")); }
            catch { app.autoLaunch = false; }
            try { app.WaitForNetwork = Convert.ToBoolean(tempSection.GetValue("WaitForNetwork")); }
            catch { app.WaitForNetwork = false; }
            try { app.WaitForInternet = Convert.ToBoolean(tempSection.GetValue("WaitForInternet")); }
            catch { app.WaitForInternet = false; }
            try { app.persistent = Convert.ToBoolean(tempSection.GetValue("Persistent")); }
            catch { app.persistent = false; }
            try { app.windowMaximized = Convert.ToBoolean(tempSection.GetValue("windowMaximized")); }
            catch { app.windowMaximized = false; }
            try { app.exitAction = Convert.ToInt32(tempSection.GetValue("exitAction")); }
            catch { app.exitAction = 0; }
            try { app.isCustomIcon = Convert.ToBoolean(tempSection.GetValue("customIcon")); }
            catch { app.isCustomIcon = false; }
            try { app.iconPath = tempSection.GetValue("iconPath"); }
            catch { app.iconPath = ""; }
            return app;
        }

        /// <summary>
        /// The application in the keys the application plug-in reads to edit it.
        /// </summary>
        public ZalveVo.KIniSection ToIniSection()
        {
            ZalveVo.KIniSection section = new ZalveVo.KIniSection();
            section.SetSectionName(name);
            section.AddKeyValue("Path", location);
            section.AddKeyValue("Args", args);
            section.AddKeyValue("Delay", delayLaunch.ToString());
            section.AddKeyValue("AdminOnly", adminOnly.ToString());
            section.AddKeyValue("AutoLaunch", autoLaunch.ToString());
            section.AddKeyValue("WaitForNetwork", WaitForNetwork.ToString());
            section.AddKeyValue("WaitForInternet", WaitForInternet.ToString());
            section.AddKeyValue("Persistent", persistent.ToString());
            section.AddKeyValue("windowMaximized", windowMaximized.ToString());
            section.AddKeyValue("exitAction", exitAction.ToString());
            section.AddKeyValue("customIcon", isCustomIcon.ToString());
            section.AddKeyValue("iconPath", iconPath);
            return section;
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
