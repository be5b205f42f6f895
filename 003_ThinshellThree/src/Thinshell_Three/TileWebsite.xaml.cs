using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Thinshell_Three
{
    /// <summary>
    /// The tile of one website. In user mode a click opens the site: in Internet Explorer (in kiosk mode when
    /// FullscreenIE, embedded in the browser page when embedIE) or in the shell's own browser page. In admin mode
    /// it is edited through the website plug-in, or deleted.
    /// </summary>
    public partial class TileWebsite : UserControl
    {
        /// <summary>
        /// These bubble with the site as the source; an edited site carries the name it is stored under in
        /// oldName.
        /// </summary>
        public static readonly RoutedEvent EditSiteEvent = EventManager.RegisterRoutedEvent("EditSite", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileWebsite));
        public static readonly RoutedEvent DeleteSiteEvent = EventManager.RegisterRoutedEvent("DeleteSite", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileWebsite));

        public TileWebsite()
        {
            InitializeComponent();
            IconBox.Child = TileIcon.Load("Images/Website.xaml");
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            SiteEntry site = DataContext as SiteEntry;
            if (site == null || site.isAdmin)
            {
                return;
            }
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            if (!site.UseIE)
            {
                mainWindow.ShowWebsite(site.location);
                return;
            }
            try
            {
                Process browser = Process.Start("iexplore.exe", (site.FullscreenIE ? "-k " : "") + site.location);
                if (site.embedIE)
                {
                    // The browser's window appears a moment after the process starts.
                    BackgroundWorker wait = new BackgroundWorker();
                    wait.DoWork += (s, a) =>
                    {
                        for (int i = 0; i < 100 && !browser.HasExited && browser.MainWindowHandle == System.IntPtr.Zero; i++)
                        {
                            Thread.Sleep(100);
                            browser.Refresh();
                        }
                    };
                    wait.RunWorkerCompleted += (s, a) => mainWindow.EmbedWebsite(browser, site.closeEmbedIE);
                    wait.RunWorkerAsync();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The website plug-in edits the site in its exchange file, which it reads as it writes it.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            SiteEntry site = DataContext as SiteEntry;
            try
            {
                new ZalveVo.KRegParser().writeToFileCustom(SiteEntry.TempIniPath, false, site.ToIniSection());
                SiteEntry update = WebsitesPage.RunPlugin(TileApplication.PageSettings(this));
                if (update != null)
                {
                    update.oldName = site.name;
                    this.RaiseEvent(new RoutedEventArgs(EditSiteEvent, update));
                }
            }
            catch
            {
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(DeleteSiteEvent, DataContext));
        }
    }
}
