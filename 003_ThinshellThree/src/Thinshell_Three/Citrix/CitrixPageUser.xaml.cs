using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Windows.Threading;
using CShellApp;
using System.Security.Cryptography.X509Certificates;


namespace Thinshell_Three.Citrix
{
    /// <summary>
    /// Interaction logic for CitrixPageUser.xaml
    /// </summary>
    /// 

    public partial class CitrixPageUser : System.Windows.Controls.Page
    {
        CShellApp.settings cShellSettings;
        CitrixICALauncher citrixICALauncher;

        public CitrixPageUser()
        {
            InitializeComponent();
            AddHandler(CitrixResourceTile.CitrixICALaunchEvent, new EventHandler<CitrixICARoutedEventArgs>(Citrix_LaunchICAEvent));
            AddHandler(CitrixTile.CitrixLaunchICAEvent, new RoutedEventHandler(Citrix_Launch));

        }

        //This Event is registered If the end user clicks the retry button
        private void HandleRetryEvent(object sender, CitrixResourceEventArgs e)
        {
            citrixICALauncher.LaunchICA(e.resource);
        }

        //Tiles are setup after ZalbeVio logs 
        public void SetUpTiles()
        {
            try
            {
                if (cShellSettings != null)
                {
                    foreach (CitrixProfile profile in cShellSettings.citrixProfiles)
                    {
                        // The same profile objects are shared with the admin page, so this flag
                        // reflects whichever page set up tiles last.
                        profile.isAdmin = false;
                        // Handlers accumulate on the shared profiles. If both pages are set up, a
                        // retry launches once per subscribed page.
                        profile.RetryEvent += new EventHandler<CitrixResourceEventArgs>(HandleRetryEvent);
                    }
                    citrixTileContainer.tileContainerControl.ItemsSource = cShellSettings.citrixProfiles;
                }
            }
            catch (Exception e)
            {
                cShellSettings.log.Log("Failed to Setup Tiles", Util.LogLevel.SEVERE);
            }
        }

        //Loads the settings when they are assigned as the DataContext
        private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is CShellApp.settings)
            {
                cShellSettings = e.NewValue as CShellApp.settings;
                // Tiles are bound before the launcher exists, as on the admin page. A retry or
                // launch in between, or after a failed lookup, hits a null launcher.
                SetUpTiles();
                try
                {
                    ZalveVo.ConnectionType cType = (ZalveVo.ConnectionType)cShellSettings.Types["CitrixICA"];
                    citrixICALauncher = new CitrixICALauncher(cType.protocolClient);
                }
                catch { }
            }
        }


        //Scroll Bar Method
        private void userScrollViewer_resized(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer userScrollViewer = (ScrollViewer)sender;
            // The same 30-unit margin as the admin page. A viewer shorter than that gives 0, since
            // WPF rejects a negative MaxHeight.
            this.citrixTileContainer.MaxHeight = Math.Max(0, userScrollViewer.ActualHeight - 30);
        }

        //This event is registered when a Citrix Resource is Double Clicked
        private void Citrix_LaunchICAEvent(object sender, CitrixICARoutedEventArgs e)
        {
            e.Handled = true;
            citrixICALauncher.LaunchICA(e.resource);
        }

        //This event is registered when a Citrix Resource is Double Clicked
        private void Citrix_Launch(object sender, RoutedEventArgs e)
        {
            try
            {
                // Launch exceptions, including a source that is not a resource or a null launcher,
                // are swallowed silently.
                CitrixResource resource = (CitrixResource)e.OriginalSource;
                e.Handled = true;
                citrixICALauncher.LaunchICA(resource);
            }
            catch
            {
            }
        }

    }
}
