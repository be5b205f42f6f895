using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CShellApp;
using Thinshell_Three.Citrix;
using Thinshell_Three.Splash;

namespace Thinshell_Three
{
    /// <summary>
    /// Hosts the pages of the mode the shell was started in: user mode shows the tiles, the user's control panel
    /// items and the browser; admin mode shows the pages that configure them, with Apply.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The shared state of the waits for the network and the Internet.
        /// </summary>
        public Behavior mainBehavior = new Behavior();

        private GroupContainer groupContainer;
        private settings currentSettings;
        private bool adminMode;

        private UserPage userPage;
        private UserPageSettings userPageSettings;
        private UserPageWeb userPageWeb;

        private settingsPage settingsPage;
        private ApplicationsPage applicationsPage;
        private WebsitesPage websitesPage;
        private connections connectionsPage;
        private CitrixPageAdmin citrixPage;

        private Battery battery;
        private DispatcherTimer clock;
        private SplashWindow splash;
        /// <summary>
        /// An Internet Explorer embedded in the browser page that closes when the page is left.
        /// </summary>
        private bool closeEmbeddedOnLeave;

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                InkInputHelper.DisableWPFTabletSupport(); //Disable Windows 8 on screen keyboard for WPF
            }
            catch
            {
            }

            App app = (App)Application.Current;
            adminMode = app.adminMode;

            groupContainer = new GroupContainer();
            groupContainer.setDefaultSettings(app.shellSettings);
            groupContainer.AddGroupSettings("Default", app.shellSettings);
            currentSettings = app.shellSettings;
            if (!adminMode && groupContainer.CheckUser())
            {
                currentSettings = groupContainer.getCurrentSettings();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (adminMode)
            {
                settingsPage = new settingsPage(groupContainer);
                settingsPage.SettingsApplyEnable += EnableApply;
                settingsPage.SettingsThemeEnable += (s, a) => { ApplyTheme(); EnableApply(s, a); };
                settingsPage.SetCurrentPro += SetCurrentPro;
                applicationsPage = new ApplicationsPage();
                applicationsPage.ApplicationsEnableApply += EnableApply;
                websitesPage = new WebsitesPage();
                websitesPage.WebsitesEnableApply += EnableApply;
                connectionsPage = new connections();
                connectionsPage.AddHandler(connections.ConnectionApplyEnableEvent, new RoutedEventHandler(EnableApply));
                citrixPage = new CitrixPageAdmin();
                citrixPage.AddHandler(CitrixPageAdmin.CitrixEnableApplyEvent, new RoutedEventHandler(EnableApply));
                AdminButtons.Visibility = Visibility.Visible;
                ApplyButton.Visibility = Visibility.Visible;
            }
            else
            {
                WindowStyle = WindowStyle.None;
                userPage = new UserPage();
                userPage.AddHandler(TileApplication.AutoStartRoutedEvent, new RoutedEventHandler(AutoStart_Handler));
                userPageSettings = new UserPageSettings();
                userPageWeb = new UserPageWeb();
                userPageWeb.UrlUpdateEnable += (s, a) => AddressBox.Text = Convert.ToString(a.OriginalSource);
                UserButtons.Visibility = Visibility.Visible;
                clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                clock.Tick += (s, a) => UpdateClock();
                clock.Start();
            }
            ShowSettings();

            if (!adminMode)
            {
                if (currentSettings.UI.thinNotify)
                {
                    // The Run-key programs the replaced desktop would have started.
                    StartProgram(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ThinNotifyInit.exe"));
                }
                if (currentSettings.UI.displayBatteryButton)
                {
                    battery = new Battery();
                    battery.StartBattery();
                    BatteryText.DataContext = battery;
                    BatteryText.Visibility = battery.batteryExists ? Visibility.Visible : Visibility.Collapsed;
                }
                if (currentSettings.UI.waitForNetwork)
                {
                    StartWait(Behavior.BehaviorType.Network);
                }
                if (currentSettings.autoStart != null)
                {
                    StartAutoStart(currentSettings.autoStart);
                }
            }
        }

        /// <summary>
        /// Shows the current settings: theme, buttons, and every page of the mode.
        /// </summary>
        private void ShowSettings()
        {
            currentSettings.NotifyParentEvent -= SettingsChanged;
            currentSettings.NotifyParentEvent += SettingsChanged;
            ApplyTheme();
            ShellSettings ui = currentSettings.UI;
            if (adminMode)
            {
                // The settings page follows changes of its settings through its bindings; its control-panel
                // toggles need settings behind them at all times. The other pages build their tiles anew.
                settingsPage.DataContext = currentSettings;
                foreach (Page page in new Page[] { applicationsPage, websitesPage, connectionsPage, citrixPage })
                {
                    page.DataContext = null;
                    page.DataContext = currentSettings;
                }
                if (MainFrame.Content == null)
                {
                    MainFrame.Navigate(settingsPage);
                }
                // Setting the pages up is no change of the admin's.
                ApplyButton.IsEnabled = false;
                return;
            }

            foreach (Page page in new Page[] { userPage, userPageSettings, userPageWeb })
            {
                page.DataContext = null;
                page.DataContext = currentSettings;
            }
            userPageSettings.UpdateUI();
            userPageWeb._useVirtualKeyboardNetBrowser = currentSettings.useVirtualKeyboardNetBrowser;
            UserSettingsButton.Visibility = ui.userCplButton ? Visibility.Visible : Visibility.Collapsed;
            BrowserButton.Visibility = ui.sitesButton ? Visibility.Visible : Visibility.Collapsed;
            KeyboardButton.Visibility = ui.displayKeyboardButton ? Visibility.Visible : Visibility.Collapsed;
            AdminButton.Visibility = ui.AdminButton ? Visibility.Visible : Visibility.Collapsed;
            PowerButton.Visibility = ui.powerButton ? Visibility.Visible : Visibility.Collapsed;
            LogOffItem.Visibility = ui.powerButton_logout ? Visibility.Visible : Visibility.Collapsed;
            RestartItem.Visibility = ui.powerButton_reboot ? Visibility.Visible : Visibility.Collapsed;
            ShutDownItem.Visibility = ui.powerButton_off ? Visibility.Visible : Visibility.Collapsed;
            TimeText.Visibility = ui.displayTime ? Visibility.Visible : Visibility.Collapsed;
            IPText.Visibility = ui.displayIPAddress ? Visibility.Visible : Visibility.Collapsed;
            BackButton.Visibility = ForwardButton.Visibility = ui.NavButton ? Visibility.Visible : Visibility.Collapsed;
            HomeButton.Visibility = ui.homeButton ? Visibility.Visible : Visibility.Collapsed;
            AddressBox.Visibility = ui.addressBar ? Visibility.Visible : Visibility.Collapsed;
            if (MainFrame.Content == null)
            {
                ShowPage(userPage);
            }
            UpdateClock();
        }

        /// <summary>
        /// A change to the UI or behaviors of the settings shown. In admin mode the pages are the editors of the
        /// change, so only the theme follows it.
        /// </summary>
        private void SettingsChanged()
        {
            Dispatcher.BeginInvoke(new Action(adminMode ? (Action)ApplyTheme : ShowSettings));
        }

        /// <summary>
        /// The theme colours of the current settings become the application's resources, which every window
        /// uses; the custom background image replaces the first colour when one is set.
        /// </summary>
        private void ApplyTheme()
        {
            ShellSettings ui = currentSettings.UI;
            string[] keys = { "bgColor1", "bgColor2", "fgColor1", "fgColor2" };
            string[] colors = { ui.bgColor1, ui.bgColor2, ui.fgColor1, ui.fgColor2 };
            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    Color color = (Color)ColorConverter.ConvertFromString(colors[i]);
                    Application.Current.Resources[keys[i]] = color;
                    Application.Current.Resources[keys[i] + "Brush"] = new SolidColorBrush(color);
                }
                catch
                {
                }
            }
            SetResourceReference(BackgroundProperty, "bgColor1Brush");
            try
            {
                if (ui.EnableCustomBackground && !string.IsNullOrEmpty(ui.backgroundLocation) && File.Exists(ui.backgroundLocation))
                {
                    Background = new ImageBrush(new BitmapImage(new Uri(ui.backgroundLocation))) { Stretch = Stretch.UniformToFill };
                }
            }
            catch
            {
            }
        }

        private void ShowPage(Page page)
        {
            if (closeEmbeddedOnLeave && page != userPageWeb)
            {
                // launchSite closes the embedded browser before it navigates.
                userPageWeb.launchSite("");
                closeEmbeddedOnLeave = false;
            }
            MainFrame.Navigate(page);
            BrowserBar.Visibility = (page == userPageWeb && (currentSettings.UI.addressBar || currentSettings.UI.NavButton || currentSettings.UI.homeButton)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens a website in the shell's own browser page.
        /// </summary>
        public void ShowWebsite(string url)
        {
            ShowPage(userPageWeb);
            userPageWeb.launchSite(url);
        }

        /// <summary>
        /// Shows an Internet Explorer started for a website inside the browser page.
        /// </summary>
        public void EmbedWebsite(Process browser, bool closeOnLeave)
        {
            ShowPage(userPageWeb);
            userPageWeb.EmbedIE(browser);
            closeEmbeddedOnLeave = closeOnLeave;
        }

        /// <summary>
        /// The application the shell starts with (Apps\AutoStart); when it exits, the exit behaviour of the
        /// settings follows.
        /// </summary>
        private void StartAutoStart(app application)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => TileApplication.StartAndWait(application);
            worker.RunWorkerCompleted += (s, e) =>
            {
                using (clr_hpwinapi.Managedhpwinapi api = new clr_hpwinapi.Managedhpwinapi())
                {
                    switch (currentSettings.exitBehavior)
                    {
                        case activeAppExitBehavior.restartApp:
                            StartAutoStart(application);
                            break;
                        case activeAppExitBehavior.restartSystem:
                            api.reboot();
                            break;
                        case activeAppExitBehavior.logout:
                            api.logOff();
                            break;
                        case activeAppExitBehavior.shutdown:
                            api.shutDown();
                            break;
                    }
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A session has started: the shell gets out of its way when the settings ask for it.
        /// </summary>
        public void hideThinShellonActiveSession()
        {
            if (currentSettings != null && currentSettings.UI.hideThinShell)
            {
                WindowState = WindowState.Minimized;
            }
        }

        public void restoreThinShellonActiveSession()
        {
            if (currentSettings != null && currentSettings.UI.hideThinShell)
            {
                WindowState = WindowState.Maximized;
                Activate();
            }
        }

        #region Admin mode
        private void EnableApply(object sender, RoutedEventArgs e)
        {
            ApplyButton.IsEnabled = true;
        }

        private void SetCurrentPro(object sender, RoutedEventArgs e)
        {
            currentSettings.NotifyParentEvent -= SettingsChanged;
            currentSettings = groupContainer.getCurrentSettings();
            ShowSettings();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // With readonly nothing is written, and the changes stay in memory instead of being reloaded.
            if (!groupContainer.getDefaultSettings().readOnly)
            {
                // The group container holds every settings object opened in admin mode, the current one among them.
                groupContainer.ApplyGroups();
                currentSettings.updateSettings();
            }
            ShowSettings();
        }

        private void AdminPageButton_Click(object sender, RoutedEventArgs e)
        {
            switch ((string)((Button)sender).Tag)
            {
                case "applications":
                    MainFrame.Navigate(applicationsPage);
                    break;
                case "websites":
                    MainFrame.Navigate(websitesPage);
                    break;
                case "connections":
                    MainFrame.Navigate(connectionsPage);
                    break;
                case "citrix":
                    MainFrame.Navigate(citrixPage);
                    break;
                default:
                    MainFrame.Navigate(settingsPage);
                    break;
            }
        }
        #endregion

        #region User mode
        private void TilesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(userPage);
        }

        private void UserSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(userPageSettings);
        }

        private void BrowserButton_Click(object sender, RoutedEventArgs e)
        {
            ShowWebsite(currentSettings.defaultSite == null ? "" : currentSettings.defaultSite.location);
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            BrowserButton_Click(sender, e);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (userPageWeb.UserWebBrowser.CanGoBack)
            {
                userPageWeb.UserWebBrowser.GoBack();
            }
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (userPageWeb.UserWebBrowser.CanGoForward)
            {
                userPageWeb.UserWebBrowser.GoForward();
            }
        }

        private void AddressBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                userPageWeb.launchSite(AddressBox.Text);
            }
        }

        private void KeyboardButton_Click(object sender, RoutedEventArgs e)
        {
            StartProgram(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Microsoft shared\ink\tabtip.exe"));
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            // alaunch starts this shell again, elevated, in admin mode.
            StartProgram(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alaunch.exe"));
        }

        private void PowerButton_Click(object sender, RoutedEventArgs e)
        {
            PowerButton.ContextMenu.PlacementTarget = PowerButton;
            PowerButton.ContextMenu.IsOpen = true;
        }

        private void LogOffItem_Click(object sender, RoutedEventArgs e)
        {
            using (clr_hpwinapi.Managedhpwinapi api = new clr_hpwinapi.Managedhpwinapi())
            {
                api.logOff();
            }
        }

        private void RestartItem_Click(object sender, RoutedEventArgs e)
        {
            using (clr_hpwinapi.Managedhpwinapi api = new clr_hpwinapi.Managedhpwinapi())
            {
                api.reboot();
            }
        }

        private void ShutDownItem_Click(object sender, RoutedEventArgs e)
        {
            using (clr_hpwinapi.Managedhpwinapi api = new clr_hpwinapi.Managedhpwinapi())
            {
                api.shutDown();
            }
        }

        private void UpdateClock()
        {
            TimeText.Text = DateTime.Now.ToShortTimeString();
            try
            {
                IPAddress address = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                IPText.Text = address == null ? "" : address.ToString();
            }
            catch
            {
                IPText.Text = "";
            }
        }

        private static void StartProgram(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    Process.Start(path);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Waits for the network and the Internet
        /// <summary>
        /// A tile that auto-launches after a wait raises this with the kind of wait as its source, then waits
        /// while the matching Checking flag is set.
        /// </summary>
        private void AutoStart_Handler(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Behavior.BehaviorType)
            {
                StartWait((Behavior.BehaviorType)e.OriginalSource);
            }
        }

        private void StartWait(Behavior.BehaviorType type)
        {
            bool internet = type == Behavior.BehaviorType.Internet;
            if (internet ? (mainBehavior.isInternetBehaviorChecked || mainBehavior.isInternetBehaviorChecking)
                         : (mainBehavior.isNetworkBehaviorChecked || mainBehavior.isNetworkBehaviorChecking))
            {
                return;
            }
            if (internet)
            {
                mainBehavior.isInternetBehaviorChecking = true;
            }
            else
            {
                mainBehavior.isNetworkBehaviorChecking = true;
            }
            if (splash == null)
            {
                splash = new SplashWindow();
                splash.Show();
                mainBehavior.isSplashActive = true;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, a) =>
            {
                while (!(internet ? InternetReachable() : NetworkInterface.GetIsNetworkAvailable()))
                {
                    Thread.Sleep(1000);
                }
            };
            worker.RunWorkerCompleted += (s, a) =>
            {
                if (internet)
                {
                    mainBehavior.isInternetBehaviorChecked = true;
                    mainBehavior.isInternetBehaviorChecking = false;
                }
                else
                {
                    mainBehavior.isNetworkBehaviorChecked = true;
                    mainBehavior.isNetworkBehaviorChecking = false;
                }
                if (splash != null && !mainBehavior.isNetworkBehaviorChecking && !mainBehavior.isInternetBehaviorChecking)
                {
                    splash.Close();
                    splash = null;
                    mainBehavior.isSplashActive = false;
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The Internet is reachable when the connectivity test page that Windows itself uses answers.
        /// </summary>
        private static bool InternetReachable()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.msftconnecttest.com/connecttest.txt");
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
