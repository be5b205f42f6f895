/*
 * Shows the configured applications as editable tiles and keeps them in step with the settings
 * object that arrives as the page's DataContext. A DataContext change stores the settings and
 * builds a view model whose AppList is a copy of the settings' app list; the tiles bind to that
 * copy, so every add and delete is applied to both lists. New apps come from an external plugin
 * that leaves an INI file in the temp folder, which is then parsed into an app. Tile edit and
 * delete events bubble up to this page, and the page in turn bubbles AddApp and
 * ApplicationsEnableApply events to its parents so they can react and enable Apply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CShellApp;
namespace Thinshell_Three
{
    #region Class ApplicationsPage

    /// <summary>
    /// Interaction logic for Applications.xaml
    /// </summary>	

    public partial class ApplicationsPage : Page
    {
        #region Global variables
        /// <summary>
        /// Set only by the DataContext handler; it stays null until a settings object is bound.
        /// </summary>
        settings cShellSettings;
        ObservableCollection<app> appCollection;
        /// <summary>
        /// Created in SetUpTiles, so ReadINIAction and the tile handlers need the tiles to have
        /// been set up first.
        /// </summary>
        ApplicationViewModel appViewModel;
        public bool isAdded;
        public static readonly RoutedEvent AddAppEvent;
        public static readonly RoutedEvent ApplicationsEnableApplyEvent;
        #endregion
        #region Initialize and Constructors
        public ApplicationsPage()
        {
            InitializeComponent();
            AddHandler(TileApplication.DeleteAppEvent, new RoutedEventHandler(Page_EnableDeleteAppEvent));
            AddHandler(TileApplication.EditAppEvent, new RoutedEventHandler(Page_EnableEditAppEvent));
            // The edit event has two handlers, so every edit also raises ApplicationsEnableApply,
            // even when the first handler rejects the new name.
            AddHandler(TileApplication.EditAppEvent, new RoutedEventHandler(Page_EnableAppApplyButtonEvent));
        }
        #endregion

        #region Page methods
        /// <summary>
        /// Set up list of applications
        /// </summary>
        public void SetUpTiles()
        {
            try
            {
                if (cShellSettings != null)
                {
                    // The ObservableCollection constructor copies the list, which is why later
                    // adds and deletes are made on both collections. Both lists still hold the
                    // same app objects, so field changes made through one show in the other.
                    appCollection = new ObservableCollection<app>(cShellSettings.apps);
                    appViewModel = new ApplicationViewModel();

                    appViewModel.AppList = appCollection;

                    
                    // Every app is flagged before the container gets its ItemsSource, so the tiles
                    // are created from items that already have isAdmin and isVisible set.
                    foreach (app t in appCollection)
                    {
                        t.isAdmin = true;
                        t.isVisible = true;
                    }

                    xTileApplicationContainer.tileContainerControl.DataContext = appViewModel;
                    xTileApplicationContainer.tileContainerControl.ItemsSource = appViewModel.AppList;
                }
            }
            catch (Exception e)
            {
                cShellSettings.log.Log("Failed to Setup Tiles", Util.LogLevel.SEVERE);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Initialize Applications settings page.
        /// </summary>
        private void ApplicationsPage_DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other DataContext values are ignored, which leaves the current tiles and settings as
            // they are.
            if (e.NewValue is settings)
            {
                cShellSettings = e.NewValue as settings;
                SetUpTiles();
            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// Calls up a file browser from the OS to find an exe to place into the App Tile
        /// </summary>
        private void AppButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button b = sender as Button;
                settings tempsettings = (settings)b.DataContext;

                //launch the plugin
                Hashtable pluginTypes = tempsettings.PluginTypes;
                // A Hashtable returns null for a missing key, so a missing "Application" plugin
                // entry ends up in the error message below instead of throwing here.
                PluginType pgpos = (PluginType) pluginTypes["Application"];

                if (pgpos == null)
                    System.Windows.MessageBox.Show(Thinshell_Three.Properties.Resources.Error_UnableToLoadPluginSettings, Thinshell_Three.Properties.Resources.Error_PluginErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                {
                    // The INI file is checked once the launch call returns. Deleting it after
                    // reading means a later click does not import the same app again.
                    PluginHandler.PluginLaunch(pgpos);
                    //Check if the INI has been updated
                    if (File.Exists(Path.GetTempPath() + @"\\appTemp.ini"))
                    {
                        ReadINIAction();
                        File.Delete(Path.GetTempPath() + @"\\appTemp.ini");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the first section of the file is used, and its trimmed section name is the app's
        /// name.
        /// </summary>
        public  void ReadINIAction()
        {
            try
            {
                ZalveVo.KRegParser tempParser = new ZalveVo.KRegParser();
                tempParser.loadFile(Path.GetTempPath() + @"\\appTemp.ini");
                List<ZalveVo.KIniSection> temp = tempParser.GetAllSections();

                ZalveVo.KIniSection tempSection = null;
                if (temp != null && temp.Count > 0)
                {
                    tempSection = temp.ElementAt<ZalveVo.KIniSection>(0);
                    string Name = tempSection.GetSectionName().Trim();

                    // The name check ignores case and surrounding spaces, so " Notepad" in the
                    // file matches an existing "notepad" and shows the message instead of adding
                    // the app.
                    if (!ApplicationExists(Name))
                    {
                        app app = app.FromIniSection(tempSection);

                        app.isAdmin = true;
                        app.isVisible = true;

                        // Added to both lists: AppList updates the tiles, and cShellSettings.apps
                        // holds what gets saved.
                        appViewModel.AppList.Add(app);
                        cShellSettings.apps.Add(app);
                        // The new app travels as the event source so a parent handler can read it.
                        this.RaiseEvent(new RoutedEventArgs(AddAppEvent, app));
                        this.RaiseEvent(new RoutedEventArgs(ApplicationsEnableApplyEvent));
                    }
                    else
                        System.Windows.MessageBox.Show(Thinshell_Three.Properties.Resources.Mbox_ApplicationWName + Name.ToLower().Trim());
                }
            }
            catch (Exception e)
            {
                cShellSettings.log.Log("Applications failed to read INI", Util.LogLevel.SEVERE);
            }
        }
        /// <summary>
        /// Walks AppList in order and stops at the first match; an empty list gives false.
        /// </summary>
        private bool ApplicationExists(String appName)
        {
            foreach (app ap in appViewModel.AppList)
            {
                if (appName.ToLower().Trim() == ap.name.ToLower().Trim())
                    return true;
            }
            return false;
        }
        #endregion

        #region Events Setup
        public event RoutedEventHandler AddApp
        {
            add { AddHandler(AddAppEvent, value); }
            remove { RemoveHandler(AddAppEvent, value); }
        }
        /// <summary>
        /// Both events bubble, so any parent element of the page can handle them through the AddApp
        /// and ApplicationsEnableApply accessors.
        /// </summary>
        static ApplicationsPage()
        {
            AddAppEvent = EventManager.RegisterRoutedEvent(
              "AddApp", RoutingStrategy.Bubble,
              typeof(RoutedEventHandler), typeof(ApplicationsPage));
            ApplicationsEnableApplyEvent = EventManager.RegisterRoutedEvent(
              "ApplicationsEnableApply", RoutingStrategy.Bubble,
              typeof(RoutedEventHandler), typeof(ApplicationsPage));
        }
        /// <summary>
        /// Enable an event that delete a single App Tile
        /// </summary>
        private void Page_EnableDeleteAppEvent(Object sender, RoutedEventArgs e)
        {
            // The event's original source is the tile's app object, so it is removed from the
            // settings list and from the separately built AppList.
            try
            {
                ((settings)this.DataContext).apps.Remove((app)e.OriginalSource);
                appViewModel.AppList.Remove((app)e.OriginalSource); //remove app either way
                this.RaiseEvent(new RoutedEventArgs(ApplicationsEnableApplyEvent));
            }
            catch (Exception exc)
            {
                cShellSettings.log.Log("Applications bubble event failed delete app", Util.LogLevel.SEVERE);
            }
        }
        /// <summary>
        /// Enable the Edit event to take in the changed values
        /// </summary>
        private void Page_EnableEditAppEvent(Object sender, RoutedEventArgs e)
        {
            app update = e.OriginalSource as app;
            // The edit is accepted if only the case or spacing of the name changed, or if the new
            // name is not already in use. For example, renaming "Calc" to "calc" passes the first
            // test, while renaming "Calc" to "Notepad" when "Notepad" exists is refused.
            if (string.Equals(update.oldName.Trim(), update.name.Trim(), StringComparison.OrdinalIgnoreCase) || (!ApplicationExists(update.name.Trim())) )
            {
                foreach (app app in appViewModel.AppList)
                {
                    // The entry to update is found by its previous name, because the edited copy
                    // may already carry the new name.
                    if (string.Equals(app.name.Trim(), update.oldName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        app.args = update.args;
                        app.location = update.location;
                        app.delayLaunch = update.delayLaunch;
                        app.adminOnly = update.adminOnly;
                        app.autoLaunch = update.autoLaunch;
                        app.WaitForNetwork = update.WaitForNetwork;
                        app.WaitForInternet = update.WaitForInternet;
                        app.persistent = update.persistent;
                        app.name = update.name;
                        // oldName is set to the new name so the next edit can find this entry
                        // again.
                        app.oldName = update.name;
                        app.exitAction = update.exitAction;
                        app.windowMaximized = update.windowMaximized;
                        app.isCustomIcon = update.isCustomIcon;
                        app.iconPath = update.iconPath;
                        break;
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show(Thinshell_Three.Properties.Resources.Mbox_ApplicationWName + update.name.ToLower().Trim());
            }
        }
        /// <summary>
        /// Enable the Apply button in the main window on any changes in this page.
        /// </summary>
        private void Page_EnableAppApplyButtonEvent(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ApplicationsEnableApplyEvent));
        }
        public event RoutedEventHandler ApplicationsEnableApply
        {
            add { AddHandler(ApplicationsEnableApplyEvent, value); }
            remove { RemoveHandler(ApplicationsEnableApplyEvent, value); }
        }
        #endregion

        /// <summary>
        /// Runs on each resize of the surrounding ScrollViewer, so the tile container's height
        /// limit follows the visible area.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // The 30 pixels left over keep the container height below the viewport. For example, a
            // viewport 500 high gives a MaxHeight of 470, one under 30 high gives 0.
            xTileApplicationContainer.MaxHeight = Math.Max(0, scrollViewer.ActualHeight - 30);

        }
    }
    #endregion
}
