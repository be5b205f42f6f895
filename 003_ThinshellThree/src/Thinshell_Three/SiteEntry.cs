global using site = Thinshell_Three.SiteEntry;

using CShellApp;

namespace Thinshell_Three
{
    /// <summary>
    /// A configured website: its address (location), and whether it opens in Internet Explorer (full screen,
    /// embedded in the shell) or in the shell's own browser page. site is the same type under its other name.
    /// </summary>
    public class SiteEntry : baseItemLocation
    {
        private bool _useIE;
        private bool _fullscreenIE;
        private bool _embedIE;
        private bool _closeEmbedIE;
        private bool _isHome;
        private bool _isAdmin;

        public bool UseIE { get { return _useIE; } set { _useIE = value; NotifyPropertyChanged("UseIE"); } }
        public bool FullscreenIE { get { return _fullscreenIE; } set { _fullscreenIE = value; NotifyPropertyChanged("FullscreenIE"); } }
        public bool embedIE { get { return _embedIE; } set { _embedIE = value; NotifyPropertyChanged("embedIE"); } }
        public bool closeEmbedIE { get { return _closeEmbedIE; } set { _closeEmbedIE = value; NotifyPropertyChanged("closeEmbedIE"); } }
        /// <summary>
        /// The site is the browser's home page (settings.defaultSite).
        /// </summary>
        public bool IsHome { get { return _isHome; } set { _isHome = value; NotifyPropertyChanged("IsHome"); } }
        public bool isAdmin { get { return _isAdmin; } set { _isAdmin = value; NotifyPropertyChanged("isAdmin"); } }

        public SiteEntry(string location, string name)
            : base(location, name)
        {
        }
    }
}
