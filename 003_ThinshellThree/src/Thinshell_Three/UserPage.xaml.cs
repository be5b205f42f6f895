/*
 * Builds a tile page listing applications, Citrix profiles, websites and connections taken from a
 * CShellApp.settings assigned as DataContext, and launches Citrix ICA sessions. Each time a
 * settings object arrives, UpdateUIDisplay rebuilds the item sources of the four tile containers.
 * It then collapses each dock whose container is empty or whose UI flag is off. A shared launcher
 * is built from the "CitrixICA" connection type. UserPageLoadedCounter counts these assignments so
 * that later rebuilds mark items as already loaded, while routed events from tiles set the loaded
 * flag or launch ICA resources. Mouse overrides and a timer tick method drag-scroll
 * UserPageScrollViewer, with friction-damped coasting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalveVo;
using CShellApp;
using System.Windows.Threading;
using Thinshell_Three.Citrix;

namespace Thinshell_Three
{
    public partial class UserPage : Page
    {
        /// <summary>
        /// Set only from a settings DataContext and read by every setup step; SetUpTiles does
        /// nothing while it is null.
        /// </summary>
        public CShellApp.settings cShellsettings;
        /// <summary>
        /// Stays as it was (null on first load) when the CitrixICA type lookup fails, because that
        /// failure is swallowed.
        /// </summary>
        CitrixICALauncher citrixICALauncher;
        ObservableCollection<CShellApp.app> appCollection; // an obsevable collection of type app that contains all 'app' types
        ApplicationViewModel appViewModel; // an instance of applicationViewModel (which contains info regarding an app)
        ObservableCollection<Connection> connectionCollection;
        ConnectionViewModel connectionViewModel;

        // Toggle for if the multi-tiles should be for admin use
        bool adminTile = false;
        /// <summary>
        /// Counts settings DataContext assignments. It is incremented after the UI is built, so the
        /// first build sees 0 and every later build sees 1 or more.
        /// </summary>
        int UserPageLoadedCounter;

        #region Scroll Vars
        // scroll info
        Point scrollTarget;
        /// <summary>
        /// Pointer position in page coordinates when a drag began; move deltas are measured from
        /// here.
        /// </summary>
        Point scrollStartPoint;
        /// <summary>
        /// Scroll offsets at drag start; the drag delta is added to these to get the new target.
        /// </summary>
        Point scrollStartOffset;
        /// <summary>
        /// Pointer position at the previous timer tick, used to derive the velocity for coasting.
        /// </summary>
        Point previousPoint;
        Vector velocity;
        #endregion 
        /// <summary>
        /// Returns true if there are any applications or connections to 
        /// display on the user page. 
        /// </summary>
        public bool hasItems
        {
            get
            {
                // True when at least one of the four tile containers has items, whether or not its
                // dock is shown.
                return xTileApplicationContainer.hasItems || xTileConnectionContainer.hasItems || 
                    xTileWebsiteContainer.hasItems || xTileCitrixContainer.hasItems;
            }
        }

        public UserPage()
        {
            InitializeComponent();
            UserPageLoadedCounter = 0;
            // Registered on the page so routed events bubbling up from any tile inside it reach
            // these handlers.
            AddHandler(TileApplication.AppLoadedEvent, new RoutedEventHandler(Page_EnableAppLoadedEvent));
            AddHandler(Tile.ConnectionLoadedEvent, new RoutedEventHandler(Page_EnableConnectionLoadedEvent));
            AddHandler(CitrixResourceTile.CitrixICALaunchEvent, new EventHandler<CitrixICARoutedEventArgs>(Citrix_LaunchICAEvent));
            AddHandler(CitrixTile.CitrixLaunchICAEvent, new RoutedEventHandler(Citrix_Launch));
        }

        #region DataContext Functions
        private void UserPage_DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext value is ignored and the previous settings stay in use.
            if (e.NewValue is CShellApp.settings)
            {
                cShellsettings = (CShellApp.settings)e.NewValue;
                // Runs before the launcher is created and before the counter increment, so the
                // first build sees a counter of 0.
                UpdateUIDisplay();
                
                try
                {
                    // Throws if the key is absent, and a non-ConnectionType value makes cType null
                    // so reading protocolClient throws; either way the catch leaves the launcher
                    // unchanged.
                    ConnectionType cType = cShellsettings.Types["CitrixICA"] as ZalveVo.ConnectionType;
                    citrixICALauncher = new CitrixICALauncher(cType.protocolClient);
                }
                catch { }

                UserPageLoadedCounter++;
            }
        }
        #endregion

        /// <summary>
        /// Sets up user tiles
        /// </summary>
        private void SetUpTiles()
        {
            try
            {
                if (cShellsettings != null)
                {
                    // Configure the apps settings
                    try
                    {
                        if (cShellsettings.UI.appsButton == true)
                        {
                            // On a rebuild the tiles are treated as already loaded instead of
                            // waiting for each tile's AppLoadedEvent.
                            if (UserPageLoadedCounter >= 1)
                            {
                                foreach (CShellApp.app appb in cShellsettings.apps)
                                {
                                    appb.hasLoaded = true;
                                }
                            }

                            // The collection is new but holds the same app objects, so the flags
                            // set here land on the settings' own apps.
                            appCollection = new ObservableCollection<app>(cShellsettings.apps);
                            // Each section sits in its own try block so a failure in one leaves
                            // the later sections still configured.
                            appViewModel = new ApplicationViewModel();

                            // Determine if these are for the admin
                            UserAppView(appCollection);

                            appViewModel.AppList = appCollection;
                            xTileApplicationContainer.tileContainerControl.DataContext = appViewModel;
                            xTileApplicationContainer.tileContainerControl.ItemsSource = appViewModel.AppList;

                        }
                    }
                    catch { }

                    try
                    {
                        #region Configure the Citrix setttings

                        // Every setup attaches the retry handler once to each profile; the other
                        // flags are set only when the counter is one or more.
                        foreach (CitrixProfile profile in cShellsettings.citrixProfiles)
                        {
                            // Removing first keeps repeated rebuilds from stacking duplicate
                            // handlers, which would launch a resource several times per retry;
                            // removing a handler that is not attached does nothing.
                            profile.RetryEvent -= HandleRetryEvent;
                            profile.RetryEvent += new EventHandler<CitrixResourceEventArgs>(HandleRetryEvent);
                            if (UserPageLoadedCounter >= 1)
                            {
                                profile.isAdmin = false;
                                profile.hasLoaded = true;
                            }
                        }

                        // No UI flag gates this binding; displayCitrix only decides dock
                        // visibility in UpdateUIDisplay.
                        xTileCitrixContainer.tileContainerControl.ItemsSource = cShellsettings.citrixProfiles;

                        #endregion
                    }
                    catch (Exception e)
                    {
                        //write to UIPageLog
                        cShellsettings.log.Log("Failed to setup citrix tiles for user", Util.LogLevel.SEVERE);
                    }

                    try
                    {
                        #region Configure the Websites setttings

                        // When the flag is off, the website container keeps whatever source it had
                        // before.
                        if (cShellsettings.UI.displayWebsites == true)
                        {
                            // Set up sites foreach site in the cShellSettings.sites list
                            ObservableCollection<site> sites = new ObservableCollection<site>(cShellsettings.sites);

                            WebsiteViewModel websiteViewModel = new WebsiteViewModel();
                            websiteViewModel.WebsiteList = sites;

                            foreach (site item in sites)
                            {
                                // Websites are always shown in non-admin form on this page.
                                item.isAdmin = false;
                            }

                            xTileWebsiteContainer.tileContainerControl.DataContext = websiteViewModel;
                            xTileWebsiteContainer.tileContainerControl.ItemsSource = websiteViewModel.WebsiteList;
                        }

                        #endregion
                    }
                    catch { }

                    try
                    {
                        #region Configure the connections.xml settings


                        if (cShellsettings.UI.connections == true)
                        {
                            // Set up connections
                            ZalveVo.settings settings = cShellsettings.cynoTecSettings;

                            if (UserPageLoadedCounter >= 1)
                            {
                                // Flags every connection in the dictionary, including those that
                                // are not parents and are never displayed.
                                foreach (Connection item in settings.Connections.Values)
                                {
                                    item.hasLoaded = true;
                                }
                            }

                            // ConnectionsToDisplay returns null on failure, and the collection
                            // constructor then throws; the catch leaves the previous connection
                            // tiles bound.
                            connectionCollection = new ObservableCollection<Connection>(ConnectionsToDisplay(settings));
                            connectionViewModel = new ConnectionViewModel();


                            // Determine if these are for the admin
                            adminTile = false;
                            // adminTile was just reset to false, so AdminView marks every
                            // connection and failover as non-admin.
                            AdminView(connectionCollection);

                            connectionViewModel.ConnectionList = connectionCollection;
                            xTileConnectionContainer.tileContainerControl.DataContext = connectionViewModel;
                            xTileConnectionContainer.tileContainerControl.ItemsSource = connectionViewModel.ConnectionList;


                        }

                        #endregion
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                //write to UIPageLog
                cShellsettings.log.Log("Failed to setup user tiles.", Util.LogLevel.SEVERE);
            }
        }

        private void HandleRetryEvent(object sender, CitrixResourceEventArgs e)
        {
            // Relaunches the resource named by a profile's retry event through the shared
            // launcher.
            citrixICALauncher.LaunchICA(e.resource);
        }

        /// <summary>
        /// Shows each app unless it is admin-only. For example, apps A (adminOnly) and B end with A
        /// hidden and B visible.
        /// </summary>
        public void UserAppView(ObservableCollection<CShellApp.app> appColl)
        {
            try
            {
                foreach (app appToView in appColl)
                {
                    if (appToView.adminOnly == true)
                    {
                        appToView.isVisible = false;
                    }
                    else
                    {
                        appToView.isVisible = true;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Keeps only Connection values whose parent flag is true; OfType also drops null values.
        /// Returns null, after logging, if the settings or their dictionary cannot be read.
        /// </summary>
        public List<Connection> ConnectionsToDisplay(ZalveVo.settings setting)
        {
            try
            {
            // creates a list connections that are of type Connection
            List<Connection> appList = setting.Connections.Values.OfType<Connection>().ToList();
            
            // saves Connection if it "parent" attribute is set to true
            appList = appList.Where(x => x.parent == true).ToList();
            
            // return appList of connection types that have 
            // met the previous criteria
            return appList;
            }
            catch (Exception e)
            {
                //write to UIPageLog
                cShellsettings.log.Log("Failed to get valid parents for user page.", Util.LogLevel.SEVERE);
                return null;
            }
        }

        // determine the connections to display
        private void AdminView(ObservableCollection<Connection> connectionCollection)
        {
            try
            {
                // For each Connection that contains a ZalveVo.Connection

                foreach (Connection connection in connectionCollection)
                {
                    // set the connection admin attribute to true or false depending
                    // on which mode the user page is in
                    connection.isAdmin = adminTile;
                    // Visibility is reset to true on each rebuild before UserView runs.
                    connection.isVisible = true;

                    // if the usePage is not supposed to be in Admin Mode
                    if (adminTile == false)
                    {
                        UserView(connection);
                    }

                    // A null Failover list throws here; the catch logs once and stops the loop for
                    // the remaining connections.
                    foreach (Connection failover in connection.Failover)
                    {
                        // set the failover admin attribute to true or false depending
                        // on which mode the user page is in
                        failover.isAdmin = adminTile;
                    }
                }

            }
            catch (Exception e)
            {
                //write to UIPageLog
                cShellsettings.log.Log("Failed to setup adminView for each connection in user page.", Util.LogLevel.SEVERE);
            }
        }

        // User View
        private void UserView(Connection con)
        {
            // Any exception in this block hides the connection and logs through the settings held
            // in DataContext.
            try
            {
                string username = Environment.UserName.ToLower();
                con.isVisible = true;
            }
            catch (Exception e)
            {
                con.isVisible = false;

                //write to UIPageLog
                ((CShellApp.settings)DataContext).log.Log("Failed to setup proper user for each connection.", Util.LogLevel.SEVERE);
            }
        }


        private void Citrix_LaunchICAEvent(object sender, CitrixICARoutedEventArgs e)
        {
            // Marking the event handled stops it bubbling past the page.
            e.Handled = true;
            citrixICALauncher.LaunchICA(e.resource);
        }

        private void Citrix_Launch(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the source is not a CitrixResource, the cast throws and the catch skips the
                // launch.
                CitrixResource citrixResource = (CitrixResource)e.OriginalSource;
                e.Handled = true;
                citrixICALauncher.LaunchICA(citrixResource);
            }
            catch { }
        }

        #region Event Handlers
        // This will set the state of the particular connection to loaded
        public void Page_EnableConnectionLoadedEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the source is not a Tile, the as-cast yields null and the DataContext read
                // throws, which the empty catch swallows.
                ZalveVo.Connection doConnection = (ZalveVo.Connection)(e.OriginalSource as Tile).DataContext;

                // Matching is by ConnectionName, so every listed connection sharing the name is
                // flagged, not only the tile's own object.
                foreach (ZalveVo.Connection connectionToView in connectionViewModel.ConnectionList)
                {
                    if (doConnection.ConnectionName == connectionToView.ConnectionName)
                    {
                        connectionToView.hasLoaded = true;
                    }
                }
            }
            catch (Exception e1)
            {
            }
        }

        public void Page_EnableAppLoadedEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as for connections: a non-TileApplication source is swallowed, and
                // every listed app with the same name is flagged.
                CShellApp.app theApp = (CShellApp.app)(e.OriginalSource as TileApplication).DataContext;

                foreach (CShellApp.app appToView in appViewModel.AppList)
                {
                    if (theApp.name == appToView.name)
                    {
                        appToView.hasLoaded = true;
                    }
                }
            }
            catch (Exception e1)
            {
            }
        }
        #endregion

        public void UpdateUIDisplay()
        {
            // Tiles are rebuilt first so the hasItems checks below see the new item sources.
            SetUpTiles();
            try
            {
                // Hidden admin-only apps still count as container items, so the dock is shown only
                // when at least one app is not admin-only. With 5 apps of which 2 are adminOnly, 5
                // > 2 shows it; with 3 apps all adminOnly, 3 > 3 collapses it.
                bool apps_to_display = xTileApplicationContainer.hasItems &&
                        cShellsettings.UI.appsButton;
                if (apps_to_display)
                {
                    int number_admin_apps = 0;
                    foreach (CShellApp.app a in cShellsettings.apps)
                    {
                        if (a.adminOnly)
                        {
                            number_admin_apps += 1;
                        }
                    }
                    apps_to_display = cShellsettings.apps.Count > number_admin_apps;
                }
                xApplicationDock.Visibility = apps_to_display ? Visibility.Visible : Visibility.Collapsed;
                // Each title label follows its tile container's own Visibility, not the dock's.
                xLabelAppTitle.Visibility = xTileApplicationContainer.Visibility;

                xCitrixDock.Visibility = (xTileCitrixContainer.hasItems && cShellsettings.UI.displayCitrix) ? Visibility.Visible : Visibility.Collapsed;
                xLabelCitrixTitle.Visibility = xTileCitrixContainer.Visibility;

                xConnectionDock.Visibility = (xTileConnectionContainer.hasItems && cShellsettings.UI.connections) ? Visibility.Visible : Visibility.Collapsed;
                xLabelConnectionTitle.Visibility = xTileConnectionContainer.Visibility;

                xWebsiteDock.Visibility = (xTileWebsiteContainer.hasItems && cShellsettings.UI.displayWebsites) ? Visibility.Visible : Visibility.Collapsed;
                xLabelWebTitle.Visibility = xTileWebsiteContainer.Visibility;
            }
            catch { }

        }

        #region Scroll Handling Methods

        DispatcherTimer animationTimer = new DispatcherTimer();
        double friction = 0.1;

        /// <summary>
        /// While captured, velocity is the previous point minus the current point, the same sign as
        /// the drag delta. After release, each tick scrolls to the target, advances it by velocity
        /// and damps velocity, stopping once its length is 1 or less. With friction 0.1, velocity
        /// (50, 0) becomes (5, 0), then (0.5, 0), and coasting ends.
        /// </summary>
        private void HandleWorldTimerTick(object sender, EventArgs e)
        {
            if (IsMouseCaptured)
            {
                Point currentPoint = Mouse.GetPosition(this);
                velocity = previousPoint - currentPoint;
                previousPoint = currentPoint;
            }
            else
            {
                if (velocity.Length > 1)
                {
                    // User Page Scroll Horizontal
                    UserPageScrollViewer.ScrollToHorizontalOffset(scrollTarget.X);
                    UserPageScrollViewer.ScrollToVerticalOffset(scrollTarget.Y);
                    
                    scrollTarget.X += velocity.X;
                    scrollTarget.Y += velocity.Y;

                    velocity *= friction;
                }
            }
        }


        /// <summary>
        /// Exposes the retained fraction inverted. Setting 0.9 stores 0.1. Setting 1.5 clamps 1 -
        /// 1.5 = -0.5 up to 0, so velocity drops to zero after one coasting step; setting any
        /// negative value stores 1.
        /// </summary>
        public double Friction
        {
            get { return 1.0 - friction; }
            set { friction = Math.Min(Math.Max(1.0 - value, 0.0), 1.0); }
        }


        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // A drag starts only when the pointer is over the scroll viewer but not over a tile
            // container or the horizontal scrollbar, so clicks on tiles and the scrollbar reach
            // them normally.
            if (!(UserPageScrollViewer.IsMouseOver == false ||
                xTileConnectionContainer.IsMouseOver ||
                xTileApplicationContainer.IsMouseOver ||
                xTileCitrixContainer.IsMouseOver ||
                xTileWebsiteContainer.IsMouseOver ||
                ((ScrollBar)UserPageScrollViewer.Template.FindName("PART_HorizontalScrollBar", UserPageScrollViewer)).IsMouseOver == true))
            {
                scrollStartPoint = e.GetPosition(this);
                scrollStartOffset.X = UserPageScrollViewer.HorizontalOffset;
                scrollStartOffset.Y = UserPageScrollViewer.VerticalOffset;

                // The scroll cursor appears only when the content extends past the viewport in
                // either direction.
                Cursor = (UserPageScrollViewer.ExtentWidth > UserPageScrollViewer.ViewportWidth) || (UserPageScrollViewer.ExtentHeight > UserPageScrollViewer.ViewportHeight)
                    ? Cursors.ScrollAll
                    : Cursors.Arrow;
                // Capturing routes later move and up events to the page even when the pointer
                // leaves it.
                CaptureMouse();
            }
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if(IsMouseCaptured)
            {
                Point currentPoint = e.GetPosition(this);
                // Start minus current, so moving the pointer left scrolls right. For example,
                // start X 300, current X 200 and start offset 100 give a target of 200.
                Point delta = new Point(scrollStartPoint.X - currentPoint.X, scrollStartPoint.Y - currentPoint.Y);

                scrollTarget.X = scrollStartOffset.X + delta.X;
                scrollTarget.Y = scrollStartOffset.Y + delta.Y;

                UserPageScrollViewer.ScrollToHorizontalOffset(scrollTarget.X);
                UserPageScrollViewer.ScrollToVerticalOffset(scrollTarget.Y);
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Cursor = Cursors.Arrow;
                // Releasing capture ends the drag; with IsMouseCaptured false, the timer tick
                // switches to coasting.
                ReleaseMouseCapture();
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Caps each tile container's height at the viewer height minus 30 minus the height of the
        /// first visible title (checked in app, Citrix, connection, website order), or 50 when none
        /// is visible. For example, a height of 400 with a 40-high title gives 330.
        /// </summary>
        private void userScrollViewer_resized(object sender, SizeChangedEventArgs e)
        {
            // adjust the height of the tiles in UserPaage to display
            // vertially when window size changes in UserPage
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            // original titles height was 50
            double largestTitleHeight = 50;
            // gets the height of the first visible title
            if (xLabelAppTitle.Visibility == System.Windows.Visibility.Visible) {
                largestTitleHeight = xLabelAppTitle.ActualHeight;
            } else if (xLabelCitrixTitle.Visibility == System.Windows.Visibility.Visible) {
                largestTitleHeight = xLabelCitrixTitle.ActualHeight;
            } else if (xLabelConnectionTitle.Visibility == System.Windows.Visibility.Visible) {
                largestTitleHeight = xLabelConnectionTitle.ActualHeight;
            } else if (xLabelWebTitle.Visibility == System.Windows.Visibility.Visible) {
                largestTitleHeight = xLabelWebTitle.ActualHeight;
            }
            // finds new height of tiles when user resizes UserPage window
            double sizeDelta = scrollViewer.ActualHeight - 30 - largestTitleHeight;

            // WPF rejects a negative MaxHeight, so a very short window clamps to 0.
            if (sizeDelta < 0)
            {
                sizeDelta = 0;
            }
            // applies the diffeence in size to each tile
            xTileApplicationContainer.MaxHeight = sizeDelta;
            xTileCitrixContainer.MaxHeight = sizeDelta;
            xTileConnectionContainer.MaxHeight = sizeDelta;
            xTileWebsiteContainer.MaxHeight = sizeDelta;
        }

        #endregion

    }
}
