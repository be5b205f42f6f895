/*
 * Drives a single profile tile. When the DataContext becomes a CitrixProfile, SetupConnection does
 * one of three things: it starts the connection at once, it waits on a background worker until the
 * main window's behavior stops checking the network or internet, or it only binds the existing
 * resource list. LaunchAction puts the tile in its connecting state, clears the resources and
 * builds a CitrixStoreFrontConnector. The connector's ResourceGathered and ResourcesComplete
 * callbacks queue work on the Dispatcher to fill the list, auto-launch chosen resources and
 * restore the connected state. A launch from a resource tile is handled on a BackgroundWorker that
 * asks the connector for ICA data. With data, LaunchICA bubbles up carrying the resource; without
 * it, the resource is queued for retry and the connector is rebuilt.
 */
namespace Thinshell_Three.Citrix
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using clr_hpwinapi;
    using Thinshell_Three.Properties;

    /// <summary>
    /// Interaction logic for CitrixTile.xaml
    /// </summary>
    public partial class CitrixTile : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until LaunchCitrixConnector first runs; a new instance replaces it on every launch
        /// and every retry, and bg_DoWork and Disconnect_Click use whichever instance is current.
        /// </summary>
        private CitrixStoreFrontConnector citrixStoreFrontConnector;
        /// <summary>
        /// Chosen in SetupConnection and read by WaitForSplash_DoWork on the worker thread to
        /// decide which check flag of tileBehavior to poll.
        /// </summary>
        private Behavior.BehaviorType behaviorType;
        private Behavior tileBehavior;
        /// <summary>
        /// Set only from CitrixTile_DataContextChanged; the handlers below all read it, so they
        /// depend on a CitrixProfile having been bound first.
        /// </summary>
        private CitrixProfile citrixProfile;

        /// <summary>
        /// Raised from bg_RunWorkerCompleted with the resource holding ICA data as the event
        /// source.
        /// </summary>
        public static readonly RoutedEvent CitrixLaunchICAEvent = EventManager.RegisterRoutedEvent("LaunchICA", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CitrixTile));
        public static readonly RoutedEvent CitrixEditEvent = EventManager.RegisterRoutedEvent("EditCitrixProfile", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CitrixTile));
        public static readonly RoutedEvent CitrixDeleteEvent = EventManager.RegisterRoutedEvent("DeleteCitrixProfile", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CitrixTile));
        /// <summary>
        /// Raised by SetupConnection with the chosen Behavior.BehaviorType as the event source.
        /// </summary>
        public static readonly RoutedEvent AutoStartRoutedEvent = EventManager.RegisterRoutedEvent("AutoStartRoutedEventHandler", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CitrixTile));
        public event RoutedEventHandler LaunchICA
        {
            add { AddHandler(CitrixLaunchICAEvent, value); }
            remove { RemoveHandler(CitrixLaunchICAEvent, value); }
        }

        public event RoutedEventHandler EditCitrixProfile
        {
            add { AddHandler(CitrixEditEvent, value); }
            remove { RemoveHandler(CitrixEditEvent, value); }
        }

        public event RoutedEventHandler DeleteCitrixProfile
        {
            add { AddHandler(CitrixDeleteEvent, value); }
            remove { RemoveHandler(CitrixDeleteEvent, value); }
        }

        /// <summary>
        /// Runs on the profile's RetryEvent, which HandleGetResource raises when the resource
        /// queued for retry returns with ICA data; BeginInvoke moves the rebind and re-enable onto
        /// the UI thread whichever thread raised the event.
        /// </summary>
        private void HandleRetryResource(object sender, CitrixResourceEventArgs args)
        {
            Action action =
                delegate
                {
                    CitrixResourceTileContainer.tileContainerControl.ItemsSource = citrixProfile.citrixResourceCollection;

                    CitrixResourceTileContainer.tileContainerControl.IsEnabled = true;
                };

            this.Dispatcher.BeginInvoke(action);
        }
        /// <summary>
        /// Called for each resource the connector gathers. It queues up to three Dispatcher actions
        /// in this order: add the resource and show the list; rebind and show the list, even when
        /// the resource is null; then try an auto-launch. Actions queued at the same priority run
        /// in order, so the add happens before the auto-launch check.
        /// </summary>
        private void HandleGetResource(object sender, CitrixResourceEventArgs args)
        {
            Action action;
            if (args.resource != null && citrixProfile.citrixResourceCollection != null)
            {
                // When the resource that bg_DoWork queued for retry comes back with ICA data, the
                // profile's RetryEvent fires at once on the calling thread, before any of the
                // queued UI actions.
                if (citrixProfile.retryResource != null)
                {
                    if (args.resource.id == citrixProfile.retryResource.id)
                    {
                        if (!String.IsNullOrEmpty(args.resource.icaData))
                        {
                            citrixProfile.RaiseRetryEvent(args.resource);
                        }
                    }
                }

                action =
                    delegate
                    {
                        citrixProfile.citrixResourceCollection.Add(args.resource);

                        CitrixResourceTileContainer.tileContainerControl.IsEnabled = true;

                        resourceContainerBorderControl.Visibility = Visibility.Visible;
                    };
                this.Dispatcher.BeginInvoke(action);
            }

            action =
                delegate
                {
                    CitrixResourceTileContainer.tileContainerControl.ItemsSource = citrixProfile.citrixResourceCollection;

                    CitrixResourceTileContainer.tileContainerControl.IsEnabled = true;

                    resourceContainerBorderControl.Visibility = Visibility.Visible;
                };
            this.Dispatcher.BeginInvoke(action);

            // Auto-launch runs only for non-admin profiles and at most once per profile, guarded
            // by IsAutoLaunchTried. It applies only to a resource whose id matches an
            // autoLaunchResources entry ignoring case; for example, ids abc and ABC match.
            action =
                delegate
                {
                    // if there is an autostart or saved password
                    if (args.resource != null)
                    {
                        if (!citrixProfile.isAdmin)
                        {
                            if (!citrixProfile.IsAutoLaunchTried && citrixProfile.autoLaunchResources != null)
                            {
                                if (citrixProfile.autoLaunchResources.Count > 0)
                                {
                                    Boolean foundResource = false;
                                    foreach (var item in citrixProfile.autoLaunchResources)
                                    {
                                        // An exception while comparing one entry counts as no
                                        // match for that entry, and the loop goes on to the next
                                        // one.
                                        try
                                        {
                                            if (String.Equals(item.id, args.resource.id, StringComparison.OrdinalIgnoreCase))
                                            {
                                                foundResource = true;
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            foundResource = false;
                                        }
                                    }

                                    if (foundResource)
                                    {
                                        // The auto-launch reuses the event a resource tile raises,
                                        // so Citrix_LaunchICAEvent fetches the ICA data on a
                                        // worker exactly as it does for a click.
                                        CitrixICARoutedEventArgs ICALaunchArgs = new CitrixICARoutedEventArgs(CitrixResourceTile.CitrixICALaunchEvent, this);
                                        ICALaunchArgs.resource = args.resource;
                                        this.RaiseEvent(ICALaunchArgs);

                                        citrixProfile.IsAutoLaunchTried = true;
                                    }
                                }
                            }
                        }
                    }
                };
            this.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Fires when the connector has finished gathering; ConnectedUI is queued on the UI thread
        /// behind any add actions already waiting there.
        /// </summary>
        private void HandleResourcesComplete(object sender, EventArgs args)
        {
            Action action =
                delegate
                {
                    ConnectedUI();
                };

            this.Dispatcher.BeginInvoke(action);

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CitrixTile()
        {
            InitializeComponent();
            // Catches the launch event bubbling up from every resource tile inside this tile, so
            // all resource launches go through Citrix_LaunchICAEvent.
            AddHandler(CitrixResourceTile.CitrixICALaunchEvent, new EventHandler<CitrixICARoutedEventArgs>(Citrix_LaunchICAEvent));
        }

        // edit citrix profile
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // generate edit event
            CitrixProfile tempProfile = (CitrixProfile)this.DataContext;

            CitrixCredentialsWindow citrixWindow = new CitrixCredentialsWindow(tempProfile);
            if (citrixWindow.ShowDialog().Value)         //if we dont get the credentials, then don't launch the site
            {
                // The edit builds a new profile from the window's values. It keeps the old debug
                // level, is marked admin, stores the previous connection name in oldName and takes
                // the chosen auto-start apps. It then becomes the source of CitrixEditEvent.
                CitrixProfile modifiedProfile = new CitrixProfile(citrixWindow.Profile);
                modifiedProfile.debugLevel = tempProfile.debugLevel;
                modifiedProfile.isAdmin = true;
                modifiedProfile.oldName = tempProfile.connectionName;
                modifiedProfile.autoLaunchResources = citrixWindow.autoStartApps.ToList();

                this.RaiseEvent(new RoutedEventArgs(CitrixEditEvent, modifiedProfile));
            }
        }

        /// <summary>
        /// Runs on a worker thread with the resource as its argument. GetICA fills icaData on that
        /// same object; if the data is set, the resource becomes the result. If not, the method
        /// first returns early when retryResource is set and the id is already in retryResources.
        /// Otherwise a copy is queued as retryResource, the list is cleared on the UI thread, the
        /// connector is rebuilt so a fresh gather can return the resource with data, and the result
        /// is true. Any exception is swallowed and leaves the result null.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool result = false;
                CitrixResource launchingResource = (CitrixResource)e.Argument;
                CitrixResource returnedResource;
                if (citrixStoreFrontConnector != null)
                {
                    returnedResource = launchingResource;
                    if (returnedResource != null)
                    {
                        citrixStoreFrontConnector.GetICA(returnedResource);
                        if (!String.IsNullOrEmpty(returnedResource.icaData))
                        {
                            launchingResource = returnedResource;
                            e.Result = launchingResource;
                        }
                        else
                        {
                            if (citrixProfile.retryResource != null)
                            {
                                foreach (var resource in citrixProfile.retryResources)
                                {
                                    if (resource != null && resource.id == launchingResource.id)
                                    {
                                        return;
                                    }
                                }
                            }

                            citrixProfile.retryResource = new CitrixResource(launchingResource);
                            citrixProfile.retryResources.Add(citrixProfile.retryResource);

                            Action action =
                                delegate
                                {
                                    citrixProfile.citrixResourceCollection.Clear();
                                };
                            this.Dispatcher.BeginInvoke(action);

                            LaunchCitrixConnector();
                            result = true;
                            e.Result = result;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a CitrixResource result raises LaunchICA. A true result raises nothing, and a null
        /// result throws inside GetType, which is caught. IsResourceAvailable is set after the
        /// synchronous RaiseEvent, so handlers still see its earlier value.
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result.GetType() == typeof(CitrixResource))
                {
                    var ICAReturned = (CitrixResource)e.Result;
                    this.RaiseEvent(new RoutedEventArgs(CitrixTile.CitrixLaunchICAEvent, ICAReturned));
                    ICAReturned.IsResourceAvailable = true;
                }
            }
            catch
            {
            }
        }

        private void Citrix_LaunchICAEvent(Object sender, CitrixICARoutedEventArgs e)
        {
            // Each launch gets its own worker, so several launches can run at the same time, each
            // with its own resource.
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler(bg_DoWork);
            bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);

            bg.RunWorkerAsync(e.resource);
            // Marking the event handled stops it from bubbling beyond this tile.
            e.Handled = true;
        }

        // delete citrix profile
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // generate delete event
            try
            {
                // Only a Yes answer raises the delete event, with the bound profile as its source;
                // any exception here is swallowed.
                MessageBoxResult result = MessageBox.Show(Properties.Resources.Error_PermDeleteApp, Properties.Resources.Error_Deleting, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    var args = (CitrixProfile)this.DataContext;
                    this.RaiseEvent(new RoutedEventArgs(CitrixTile.CitrixDeleteEvent, args));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing while no profile is bound. Both handlers are attached before
        /// InitializeConnection, because results arrive only through them.
        /// </summary>
        private void LaunchCitrixConnector()
        {
            if (citrixProfile != null)
            {
                citrixStoreFrontConnector = new CitrixStoreFrontConnector(citrixProfile);
                citrixStoreFrontConnector.ResourceGathered += HandleGetResource;
                citrixStoreFrontConnector.ResourcesComplete += HandleResourcesComplete;
                citrixStoreFrontConnector.InitializeConnection();
            }
        }

        /// <summary>
        /// The order matters: the UI enters its connecting state and the old resources are cleared
        /// before the connector starts adding new ones.
        /// </summary>
        private void LaunchAction()
        {
            ConnectingUI();

            citrixProfile.citrixResourceCollection.Clear();

            LaunchCitrixConnector();
        }

        private void Launch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LaunchAction();
            }
            catch (Exception exc)
            {
                // An error while starting the connection is shown in a message box rather than
                // rethrown.
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Disconnects and hides the resources. For a non-admin profile, exitAction then picks a
        /// machine action through Managedhpwinapi; any value outside 1 to 3 matches no action case.
        /// </summary>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            citrixStoreFrontConnector.Disconnect();
            DisconnectedUI();
            if (!citrixProfile.isAdmin)
            {
                using (Managedhpwinapi Mapi = new Managedhpwinapi())
                {
                    switch (citrixProfile.exitAction)  // 0: do nothing, 1: logoff, 2: reboot, 3: shutdown
                    {
                        case 1:
                            Mapi.logOff();
                            break;

                        case 2:
                            Mapi.reboot();
                            break;

                        case 3:
                            Mapi.shutDown();
                            break;
                        case 0:
                            {
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Disables the resource, tile and disconnect controls and shows the connecting panel,
        /// which ConnectedUI later hides.
        /// </summary>
        private void ConnectingUI()
        {
            CitrixResourceTileContainer.tileContainerControl.IsEnabled = false;
            resourceContainerBorderControl.Visibility = Visibility.Hidden;
            tileDockPanel.IsEnabled = false;
            disconnectDockPanel.IsEnabled = false;
            connectingDockPanel.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// The resource border is shown and the disconnect panel enabled only when at least one
        /// resource has arrived; the tile controls are re-enabled either way.
        /// </summary>
        private void ConnectedUI()
        {
            connectingDockPanel.Visibility = Visibility.Hidden;

            if (citrixProfile.citrixResourceCollection != null && citrixProfile.citrixResourceCollection.Count > 0)
            {
                resourceContainerBorderControl.Visibility = Visibility.Visible;
                disconnectDockPanel.IsEnabled = true;
            }
            tileDockPanel.IsEnabled = true;
        }

        private void DisconnectedUI()
        {
            resourceContainerBorderControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Removing the handler before adding it means a profile bound again does not call
        /// HandleRetryResource twice. A value that is not a CitrixProfile leaves the previous
        /// profile in place.
        /// </summary>
        private void CitrixTile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is CitrixProfile)
            {
                citrixProfile = e.NewValue as CitrixProfile;
                citrixProfile.RetryEvent -= HandleRetryResource;
                citrixProfile.RetryEvent += HandleRetryResource;
                SetupConnection(citrixProfile);
            }
        }

        /// <summary>
        /// Auto-start happens only the first time a non-admin profile with autoLaunch is bound,
        /// because hasLoaded is set afterwards. With WaitForNetwork, the launch waits on a worker
        /// for the main window's behavior checks, and there is no launch if that behavior is null.
        /// Without it, LaunchAction runs at once. Any exception is swallowed, which also skips
        /// binding the list.
        /// </summary>
        private void SetupConnection(CitrixProfile handledProfile)
        {
            try
            {
                if (!handledProfile.isAdmin && !handledProfile.hasLoaded)
                {
                    if (handledProfile.autoLaunch == true)
                    {
                        if (handledProfile.WaitForNetwork)
                        {
                            if (handledProfile.WaitForInternet)
                            {
                                behaviorType = Behavior.BehaviorType.Internet;
                            }
                            else
                            {
                                behaviorType = Behavior.BehaviorType.Network;
                            }

                            this.RaiseEvent(new RoutedEventArgs(AutoStartRoutedEvent, behaviorType));

                            tileBehavior = ((MainWindow)Application.Current.MainWindow).mainBehavior;
                            if (tileBehavior != null)
                            {
                                BackgroundWorker bg = new BackgroundWorker();
                                bg.DoWork += new DoWorkEventHandler(WaitForSplash_DoWork);
                                bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WaitForSplash_RunWorkerCompleted);
                                bg.RunWorkerAsync(handledProfile);
                            }
                        }
                        else
                        {
                            LaunchAction();
                        }
                    }
                }
                if (!handledProfile.hasLoaded)
                {
                    handledProfile.hasLoaded = true;
                }

                // The list is bound on every DataContext change, not only on first load, so a
                // rebound tile shows the resources already gathered.
                if (citrixProfile.citrixResourceCollection != null)
                {
                    CitrixResourceTileContainer.tileContainerControl.ItemsSource = citrixProfile.citrixResourceCollection;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Polls once a second until the matching check flag on the main window's behavior clears;
        /// there is no time limit. The profile is passed through unchanged as the result.
        /// </summary>
        private void WaitForSplash_DoWork(Object sender, DoWorkEventArgs e)
        {
            try
            {
                if (behaviorType == Behavior.BehaviorType.Network)
                {
                    while (tileBehavior.isNetworkBehaviorChecking)
                    {
                        Thread.Sleep(1000);
                    }
                }
                else if (behaviorType == Behavior.BehaviorType.Internet)
                {
                    while (tileBehavior.isInternetBehaviorChecking)
                    {
                        Thread.Sleep(1000);
                    }
                }

                e.Result = e.Argument;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs once the wait has ended, however the poll finished, and starts the connection.
        /// </summary>
        private void WaitForSplash_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                LaunchAction();
            }
            catch
            {
            }
        }

        public event RoutedEventHandler AutoStartRoutedEventHandler
        {
            add { AddHandler(TileApplication.AutoStartRoutedEvent, value); }
            remove { RemoveHandler(TileApplication.AutoStartRoutedEvent, value); }
        }
    }
}
