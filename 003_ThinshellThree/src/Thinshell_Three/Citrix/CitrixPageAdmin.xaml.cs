/*
 * Runs the administrator's Citrix page. When a settings object arrives as DataContext, every
 * stored profile is marked as admin and gets the retry handler, the profile list becomes the tile
 * source, and a launcher is built from the CitrixICA connection type's protocol client. Routed
 * events bubbling up from tiles drive edits, deletions and ICA launches, and every launch goes
 * through that single launcher. The add, edit, delete and exit-behavior paths raise
 * CitrixEnableApply so a listener higher in the tree can react.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.IO;
using System.Xml.XPath;
using System.Windows.Threading;
using CShellApp;
using System.Security.Cryptography.X509Certificates;



namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Interaction logic for CitrixPageAdmin.xaml
    /// </summary>
    /// 

    public partial class CitrixPageAdmin : System.Windows.Controls.Page
    {
        CShellApp.settings cShellSettings;
        /// <summary>
        /// Built from the CitrixICA connection type's client path. It stays as it was if that
        /// lookup or cast throws.
        /// </summary>
        CitrixICALauncher citrixICALauncher;
        /// <summary>
        /// Copied from the settings and stamped onto each profile added through the dialog.
        /// </summary>
        int debugLevel = 0;
        string[] NetScalerTitles;

        //This event will notify the main EasyShell.xaml.cs that citrix has been enabled by adding an application
        public static readonly RoutedEvent CitrixEnableApplyEvent = EventManager.RegisterRoutedEvent("CitrixEnableApply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CitrixPageAdmin));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CitrixEnableApply
        {
            add { AddHandler(CitrixEnableApplyEvent, value); }
            remove { RemoveHandler(CitrixEnableApplyEvent, value); }
        }

        //Constructor for Admin Page
        public CitrixPageAdmin()
        {
            InitializeComponent();
            // Tiles raise these events and they bubble up, so registering them on the page catches
            // them from every tile in the container. Resource tiles pass the resource in
            // CitrixICARoutedEventArgs, while profile tiles pass it as OriginalSource, which is
            // why there are two launch handlers.
            AddHandler(CitrixTile.CitrixEditEvent, new RoutedEventHandler(Citrix_EditProfileEvent));
            AddHandler(CitrixTile.CitrixDeleteEvent, new RoutedEventHandler(Citrix_DeleteProfileEvent));
            AddHandler(CitrixResourceTile.CitrixICALaunchEvent, new EventHandler<CitrixICARoutedEventArgs>(Citrix_LaunchICAEvent));
            AddHandler(CitrixTile.CitrixLaunchICAEvent, new RoutedEventHandler(Citrix_Launch));
        }

        #region CitrixProfileMethods
        //Creates New Profile
        private void StorefrontButton_Click(object sender, RoutedEventArgs e)
        {
            CitrixCredentialsWindow adder = new CitrixCredentialsWindow();
            adder.debugLevel = cShellSettings.debugLevel;
            // The array is copied into a new list, so the dialog's profile owns its titles
            // separately from the settings.
            adder.Profile.netScalerTitles = new System.Collections.Generic.List<string>(cShellSettings.NetScalerTitles);
            // A profile is added only when the dialog returns true. Cancelling leaves the settings
            // unchanged.
            if (adder.ShowDialog().Value)
            {
                CitrixProfile profile = new CitrixProfile(adder.Profile);
                profile.debugLevel = this.debugLevel;
                profile.isAdmin = true;

                //Make sure that Profile is unique
                if ((cShellSettings != null) && (cShellSettings.citrixProfiles != null))
                {
                    // Two names are equal when they match after trimming, ignoring case. For
                    // example, a stored "Office " and a new "office" are equal, so the new one is
                    // rejected. The null-conditional calls make two null names compare equal
                    // rather than throw.
                    Boolean isUnique = true;
                    foreach (CitrixProfile current in cShellSettings.citrixProfiles)
                    {
                        // Uniqueness is a case-insensitive match of the trimmed names, as in
                        // ConnectionExists below.
                        if (string.Equals(current.connectionName?.Trim(), profile.connectionName?.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            isUnique = false;
                            break;
                        }
                    }

                    //if unique, add it, with the retry handler SetUpTiles gives the others
                    if (isUnique)
                    {
                        cShellSettings.citrixProfiles.Add(profile);
                        // The retry handler is subscribed here because SetUpTiles only hooks the
                        // profiles that exist when it runs.
                        profile.RetryEvent += new EventHandler<CitrixResourceEventArgs>(HandleRetryEvent);
                    }
                    else
                        MessageBox.Show(Properties.Resources.Mbox_ApplicationWName + profile.connectionName);

                    // This is raised whether or not the profile was added, so a rejected duplicate
                    // still notifies listeners.
                    this.RaiseEvent(new RoutedEventArgs(CitrixEnableApplyEvent));
                }


            }
        }

        //Verifies if a Connection with this name already exists
        private bool ConnectionExists(string connectionName)
        {
            // Both names are lowercased and trimmed before comparing, so " Sales" matches "sales
            // ".
            foreach (CitrixProfile profile in cShellSettings.citrixProfiles)
            {
                if (connectionName.ToLower().Trim() == profile.connectionName.ToLower().Trim())
                {
                    return true;
                }
            }
            return false;
        }
        //Edits a Profile
        private void Citrix_EditProfileEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                // The edit event carries the edited profile as OriginalSource, and its oldName
                // holds the name from before editing. Any other source fails the cast, and the
                // empty catch below swallows the error.
                CitrixProfile profile = (CitrixProfile)e.OriginalSource;

                //Unless the user has changed the connection name
                if ((string.Equals(profile.connectionName.Trim(), profile.oldName.Trim(), StringComparison.OrdinalIgnoreCase)) || (!ConnectionExists(profile.connectionName)))
                {
                    // This is reached when the name is unchanged apart from case or spaces, or
                    // when the new name is free. For example, renaming "HR" to " hr" passes the
                    // first test, while renaming "HR" to an existing "Payroll" shows the message
                    // instead. The stored profile is found by the old name, and its fields are
                    // overwritten one by one.
                    foreach (CitrixProfile _profile in cShellSettings.citrixProfiles)
                    {
                        if (string.Equals(_profile.connectionName.Trim(), profile.oldName.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            _profile.connectionName = profile.connectionName;
                            _profile.host = profile.host;
                            _profile.username = profile.username;
                            _profile.password = profile.password;
                            _profile.domain = profile.domain;
                            _profile.type = profile.type;
                            _profile.autoLaunch = profile.autoLaunch;
                            _profile.autoLogon = profile.autoLogon;
                            _profile.exitAction = profile.exitAction;
                            _profile.timeout = profile.timeout;
                            _profile.logonMethod = profile.logonMethod;
                            _profile.showDesktopViewerToolbar = profile.showDesktopViewerToolbar;
                            _profile.autoLaunchResources = profile.autoLaunchResources;
                            _profile.WaitForNetwork = profile.WaitForNetwork;
                            _profile.WaitForInternet = profile.WaitForInternet;
                            // This is raised only when a stored profile matched, and break stops
                            // after the first match.
                            this.RaiseEvent(new RoutedEventArgs(CitrixEnableApplyEvent));
                            break;
                        }
                    }
                }
                else
                {
                    // The message shows the new name lowercased and trimmed, not as the user typed
                    // it.
                    MessageBox.Show(Properties.Resources.Mbox_ApplicationWName + profile.connectionName.ToLower().Trim());
                }
            }
            catch
            {
            }
        }
        ///Deletes a Profile
        private void Citrix_DeleteProfileEvent(object sender, RoutedEventArgs e)
        {

            // The profile tile sends its profile as OriginalSource, and that object is removed
            // from the settings collection before listeners are told.
            cShellSettings.citrixProfiles.Remove((CitrixProfile)e.OriginalSource);
            this.RaiseEvent(new RoutedEventArgs(CitrixEnableApplyEvent));
        }

        //This event is registered when a Citrix Resource is Double Clicked. Will Launch ICA File in Citrix Receiver
        private void Citrix_LaunchICAEvent(object sender, CitrixICARoutedEventArgs e)
        {
            // Marking the event handled stops it bubbling further, so handlers higher up do not
            // launch the same resource again.
            e.Handled = true;
            // LaunchICA writes the file, starts the receiver and returns without waiting, so the
            // UI thread is not held up.
            citrixICALauncher.LaunchICA(e.resource);
        }

        //This event is registered when a Citrix Resource is Double Clicked. Will Launch ICA File in Citrix Receiver
        private void Citrix_Launch(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed cast or an unset launcher throws into the empty catch, so the click
                // then does nothing.
                CitrixResource resource = (CitrixResource)e.OriginalSource;
                e.Handled = true;
                citrixICALauncher.LaunchICA(resource);
            }
            catch
            {
            }
        }
        //This Event is registered If the end user clicks the retry button
        private void HandleRetryEvent(object sender, CitrixResourceEventArgs e)
        {
            // A retry relaunches the same resource through the shared launcher.
            citrixICALauncher.LaunchICA(e.resource);
        }

        //Loads the settings when they are assigned as the DataContext
        private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a settings object is ignored, and the page keeps its
            // previous state.
            if (e.NewValue is CShellApp.settings)
            {
                cShellSettings = e.NewValue as CShellApp.settings;
                // Assigning the same object does not change the effective value, so this does not
                // re-enter the handler.
                this.DataContext = cShellSettings;
                debugLevel = cShellSettings.debugLevel;
                

                NetScalerTitles = cShellSettings.NetScalerTitles;
                this.SetUpTiles();
                try
                {
                    // Types is looked up by the "CitrixICA" key. A missing key or a value of
                    // another type throws, and the catch leaves the launcher untouched.
                    ZalveVo.ConnectionType cType = (ZalveVo.ConnectionType)cShellSettings.Types["CitrixICA"];
                    citrixICALauncher = new CitrixICALauncher(cType.protocolClient);
                }
                catch { }
            }
        }

        /// <summary>
        /// Marks each profile as admin and subscribes the retry handler before binding the list, so
        /// tiles are in admin mode from the start.
        /// </summary>
        public void SetUpTiles()
        {
            try
            {
                if (cShellSettings != null)
                {
                    foreach (CitrixProfile profile in cShellSettings.citrixProfiles)
                    {
                        profile.isAdmin = true;
                        profile.RetryEvent += new EventHandler<CitrixResourceEventArgs>(HandleRetryEvent);
                    }
                    citrixTileContainer.tileContainerControl.ItemsSource = cShellSettings.citrixProfiles;
                }
            }
            catch (Exception e)
            {
                // A failure while hooking or binding is logged at SEVERE, and the tile source
                // keeps whatever value it had before.
                cShellSettings.log.Log("Failed to Setup Tiles", Util.LogLevel.SEVERE);
            }
        }

        #endregion

        //Scroll Bar Method
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // The 30-unit margin keeps the tile container shorter than the viewer. A viewer under
            // 30 units tall gives 0, since WPF rejects a negative MaxHeight.
            this.citrixTileContainer.MaxHeight = Math.Max(0, scrollViewer.ActualHeight - 30);
        }



        private void ComboBoxExitAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The items follow activeAppExitBehavior; citrixExitAction takes the index through the binding.
            if (cShellSettings != null && ComboBoxExitAction.SelectedIndex >= 0)
            {
                cShellSettings.citrixExitBehavior = (activeAppExitBehavior)ComboBoxExitAction.SelectedIndex;
            }
            // This is raised on every selection change, including a change to no selection where
            // nothing is stored.
            this.RaiseEvent(new RoutedEventArgs(CitrixEnableApplyEvent));
        }
    }
}
