global using site = Thinshell_Three.SiteEntry;

using System;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// The name under which an edited site is still stored.
        /// </summary>
        public string oldName { get; set; }

        public SiteEntry(string location, string name)
            : base(location, name)
        {
        }

        /// <summary>
        /// The file the website plug-in reads and writes, under the name it gives it.
        /// </summary>
        public static string TempIniPath
        {
            get { return Path.GetTempPath() + "\\" + @"\webTemp.ini"; }
        }

        /// <summary>
        /// The site in the website plug-in's exchange file, which is deleted; null when there is none.
        /// </summary>
        public static SiteEntry ReadTempIni()
        {
            if (!File.Exists(TempIniPath))
            {
                return null;
            }
            ZalveVo.KRegParser parser = new ZalveVo.KRegParser();
            parser.loadFile(TempIniPath);
            File.Delete(TempIniPath);
            ZalveVo.KIniSection section = parser.GetAllSections().FirstOrDefault();
            return section == null || string.IsNullOrWhiteSpace(section.GetSectionName()) ? null : FromIniSection(section);
        }

        /// <summary>
        /// The website the website plug-in wrote: the section's name is the site's name, its keys are the plug-in's
        /// (009 WebPlugin's WriteConnection). A missing or unreadable flag is false.
        /// </summary>
        public static SiteEntry FromIniSection(ZalveVo.KIniSection section)
        {
            SiteEntry site = new SiteEntry(section.GetValue("Address") ?? "", section.GetSectionName().Trim());
            try { site.UseIE = Convert.ToBoolean(section.GetValue("UseIE")); } catch { }
            try { site.FullscreenIE = Convert.ToBoolean(section.GetValue("FullscreenIE")); } catch { }
            try { site.embedIE = Convert.ToBoolean(section.GetValue("EmbedIE")); } catch { }
            try { site.closeEmbedIE = Convert.ToBoolean(section.GetValue("CloseEmbedIE")); } catch { }
            try { site.WaitForNetwork = Convert.ToBoolean(section.GetValue("WaitForNetwork")); } catch { }
            try { site.WaitForInternet = Convert.ToBoolean(section.GetValue("WaitForInternet")); } catch { }
            return site;
        }

        /// <summary>
        /// The website in the keys the website plug-in reads to edit it.
        /// </summary>
        public ZalveVo.KIniSection ToIniSection()
        {
            ZalveVo.KIniSection section = new ZalveVo.KIniSection();
            section.SetSectionName(name);
            section.AddKeyValue("Address", location);
            section.AddKeyValue("UseIE", UseIE.ToString());
            section.AddKeyValue("FullscreenIE", FullscreenIE.ToString());
            section.AddKeyValue("EmbedIE", embedIE.ToString());
            section.AddKeyValue("CloseEmbedIE", closeEmbedIE.ToString());
            section.AddKeyValue("WaitForNetwork", WaitForNetwork.ToString());
            section.AddKeyValue("WaitForInternet", WaitForInternet.ToString());
            return section;
        }
    }
}
