using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CShellApp;

namespace Thinshell_Three
{
    /// <summary>
    /// The admin page of the websites, on the pattern of the applications page: the website plug-in adds and
    /// edits a site through its exchange file.
    /// </summary>
    public partial class WebsitesPage : Page
    {
        /// <summary>
        /// Raised after every add, edit or delete; it bubbles so an enclosing element can handle
        /// it.
        /// </summary>
        public static readonly RoutedEvent WebsitesEnableApplyEvent = EventManager.RegisterRoutedEvent("WebsitesEnableApply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebsitesPage));

        private settings cShellSettings;
        private WebsiteViewModel websiteViewModel;

        public WebsitesPage()
        {
            InitializeComponent();
            AddHandler(TileWebsite.EditSiteEvent, new RoutedEventHandler(EditSite));
            AddHandler(TileWebsite.DeleteSiteEvent, new RoutedEventHandler(DeleteSite));
        }

        public event RoutedEventHandler WebsitesEnableApply
        {
            add { AddHandler(WebsitesEnableApplyEvent, value); }
            remove { RemoveHandler(WebsitesEnableApplyEvent, value); }
        }

        private void WebsitesPage_DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a settings object rebuilds the view; any other new DataContext leaves the page
            // as it was.
            if (e.NewValue is settings)
            {
                cShellSettings = (settings)e.NewValue;
                websiteViewModel = new WebsiteViewModel();
                // The view list is a new collection over the same SiteEntry objects as
                // cShellSettings.sites, so field edits show in both, but adds and removes must be
                // made to each.
                websiteViewModel.WebsiteList = new ObservableCollection<SiteEntry>(cShellSettings.sites);
                foreach (SiteEntry site in websiteViewModel.WebsiteList)
                {
                    site.isAdmin = true;
                }
                xTileWebsiteContainer.tileContainerControl.DataContext = websiteViewModel;
                xTileWebsiteContainer.tileContainerControl.ItemsSource = websiteViewModel.WebsiteList;
            }
        }

        /// <summary>
        /// Starts the website plug-in and waits for it; the site it saved, or null when it saved none.
        /// </summary>
        public static SiteEntry RunPlugin(settings shellSettings)
        {
            // A value that is not a PluginType makes the cast null and shows the error box.
            PluginType plugin = shellSettings.PluginTypes["website"] as PluginType;
            if (plugin == null)
            {
                MessageBox.Show(Properties.Resources.Error_UnableToLoadPluginSettings, Properties.Resources.Error_PluginErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            PluginHandler.PluginLaunch(plugin);
            return SiteEntry.ReadTempIni();
        }

        private bool SiteExists(string name)
        {
            // Names match after trimming and ignoring case, so " Site " and "site" count as the
            // same.
            return websiteViewModel.WebsiteList.Any(s => string.Equals(s.name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The plug-in opens empty for a new site.
            File.Delete(SiteEntry.TempIniPath);
            SiteEntry site = RunPlugin(cShellSettings);
            if (site == null)
            {
                return;
            }
            // A duplicate name is rejected before the site reaches either list.
            if (SiteExists(site.name))
            {
                MessageBox.Show(Properties.Resources.Mbox_ApplicationWName + site.name.Trim());
                return;
            }
            site.isAdmin = true;
            // Both lists get the same object, so later edits reach the settings too.
            websiteViewModel.WebsiteList.Add(site);
            cShellSettings.sites.Add(site);
            RaiseEvent(new RoutedEventArgs(WebsitesEnableApplyEvent));
        }

        private void EditSite(object sender, RoutedEventArgs e)
        {
            SiteEntry update = (SiteEntry)e.OriginalSource;
            // The duplicate check runs only when the name really changes, so renaming "site" to
            // "Site" is allowed.
            if (!string.Equals(update.oldName.Trim(), update.name.Trim(), StringComparison.OrdinalIgnoreCase) && SiteExists(update.name))
            {
                MessageBox.Show(Properties.Resources.Mbox_ApplicationWName + update.name.Trim());
                return;
            }
            // The entry is found by its old name because the new one may differ; First throws if
            // none matches.
            SiteEntry site = websiteViewModel.WebsiteList.First(s => string.Equals(s.name.Trim(), update.oldName.Trim(), StringComparison.OrdinalIgnoreCase));
            // Fields are copied onto the existing object instead of replacing it, since
            // cShellSettings.sites holds the same instance.
            site.name = update.name;
            site.location = update.location;
            site.UseIE = update.UseIE;
            site.FullscreenIE = update.FullscreenIE;
            site.embedIE = update.embedIE;
            site.closeEmbedIE = update.closeEmbedIE;
            site.WaitForNetwork = update.WaitForNetwork;
            site.WaitForInternet = update.WaitForInternet;
            RaiseEvent(new RoutedEventArgs(WebsitesEnableApplyEvent));
        }

        private void DeleteSite(object sender, RoutedEventArgs e)
        {
            // The tile's own SiteEntry is removed from both lists by reference, keeping them in
            // step.
            SiteEntry site = (SiteEntry)e.OriginalSource;
            cShellSettings.sites.Remove(site);
            websiteViewModel.WebsiteList.Remove(site);
            RaiseEvent(new RoutedEventArgs(WebsitesEnableApplyEvent));
        }
    }
}
