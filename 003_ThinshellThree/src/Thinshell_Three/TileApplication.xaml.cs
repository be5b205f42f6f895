using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CShellApp;
using clr_hpwinapi;
using Thinshell_Three.Citrix;

namespace Thinshell_Three
{
    /// <summary>
    /// The tile of one application. In user mode a click starts it; in admin mode it is edited through the
    /// application plug-in, or deleted.
    /// </summary>
    public partial class TileApplication : UserControl
    {
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        /// <summary>
        /// Raised before an auto launch that waits for the network or the Internet; the same event as the Citrix
        /// tile's, so one handler serves both.
        /// </summary>
        public static readonly RoutedEvent AutoStartRoutedEvent = CitrixTile.AutoStartRoutedEvent.AddOwner(typeof(TileApplication));
        /// <summary>
        /// These bubble with the payload as the source: the tile for AppLoaded, the app for EditApp and DeleteApp.
        /// </summary>
        public static readonly RoutedEvent AppLoadedEvent = EventManager.RegisterRoutedEvent("AppLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileApplication));
        public static readonly RoutedEvent EditAppEvent = EventManager.RegisterRoutedEvent("EditApp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileApplication));
        public static readonly RoutedEvent DeleteAppEvent = EventManager.RegisterRoutedEvent("DeleteApp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileApplication));

        private app tileApp;

        public TileApplication()
        {
            InitializeComponent();
        }

        private void Tile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            tileApp = e.NewValue as app;
            if (tileApp != null)
            {
                IconBox.Child = TileIcon.Load(tileApp.isCustomIcon ? tileApp.iconPath : tileApp.location);
            }
        }

        /// <summary>
        /// An auto-launch application starts once, on the first load of its tile, after the wait it asks for,
        /// as a Citrix profile does.
        /// </summary>
        private void Tile_Loaded(object sender, RoutedEventArgs e)
        {
            if (tileApp == null || tileApp.hasLoaded)
            {
                return;
            }
            if (!tileApp.isAdmin && tileApp.autoLaunch)
            {
                app application = tileApp;
                AutoLaunch(this, application.WaitForNetwork, application.WaitForInternet, () => Launch(application));
            }
            this.RaiseEvent(new RoutedEventArgs(AppLoadedEvent, this));
            tileApp.hasLoaded = true;
        }

        /// <summary>
        /// Runs a tile's auto launch, after the wait it asks for, as CitrixTile.SetupConnection does: the tile raises
        /// AutoStartRoutedEvent with the kind of wait, then waits in the background while the main window's
        /// shared Behavior is still checking. When both waits are set, Internet takes precedence over Network.
        /// </summary>
        internal static void AutoLaunch(UIElement tile, bool waitForNetwork, bool waitForInternet, Action launch)
        {
            if (!waitForNetwork)
            {
                launch();
                return;
            }
            Behavior.BehaviorType behaviorType = waitForInternet ? Behavior.BehaviorType.Internet : Behavior.BehaviorType.Network;
            tile.RaiseEvent(new RoutedEventArgs(AutoStartRoutedEvent, behaviorType));
            Behavior tileBehavior = ((MainWindow)Application.Current.MainWindow).mainBehavior;
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += (s, a) =>
            {
                while (behaviorType == Behavior.BehaviorType.Network ? tileBehavior.isNetworkBehaviorChecking : tileBehavior.isInternetBehaviorChecking)
                {
                    Thread.Sleep(1000);
                }
            };
            bg.RunWorkerCompleted += (s, a) => launch();
            bg.RunWorkerAsync();
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            if (tileApp != null && !tileApp.isAdmin)
            {
                Launch(tileApp);
            }
        }

        /// <summary>
        /// Starts the application in the background, or brings it forward when it runs already. When it exits,
        /// its exit action follows, or it starts again when persistent.
        /// </summary>
        public static void Launch(app application)
        {
            if (application.bgWorker == null)
            {
                application.bgWorker = new BackgroundWorker();
                application.bgWorker.DoWork += (s, e) => StartAndWait(application);
                application.bgWorker.RunWorkerCompleted += (s, e) => AppWorker_RunWorkerCompleted(application);
            }
            if (!application.bgWorker.IsBusy)
            {
                application.bgWorker.RunWorkerAsync();
                ((MainWindow)Application.Current.MainWindow).hideThinShellonActiveSession();
            }
            else if (application.processHandle != IntPtr.Zero)
            {
                // 9 is SW_RESTORE, so a minimized window is restored before it is brought to the front.
                ShowWindow(application.processHandle, 9);
                SetForegroundWindow(application.processHandle);
            }
        }

        /// <summary>
        /// Waits delayLaunch seconds, starts the application with its arguments and waits for it to exit.
        /// </summary>
        public static void StartAndWait(app application)
        {
            try
            {
                Thread.Sleep(application.delayLaunch * 1000);
                ProcessStartInfo info = new ProcessStartInfo(application.location, application.args);
                info.WindowStyle = application.windowMaximized ? ProcessWindowStyle.Maximized : ProcessWindowStyle.Normal;
                using (Process process = Process.Start(info))
                {
                    try
                    {
                        process.WaitForInputIdle(5000);
                        application.processHandle = process.MainWindowHandle;
                    }
                    catch
                    {
                    }
                    process.WaitForExit();
                }
            }
            catch
            {
            }
            application.processHandle = IntPtr.Zero;
        }

        private static void AppWorker_RunWorkerCompleted(app application)
        {
            if (!application.isAdmin)
            {
                using (Managedhpwinapi hpAPI = new Managedhpwinapi())
                {
                    switch (application.exitAction)
                    {
                        case 1:
                            hpAPI.logOff();
                            break;
                        case 2:
                            hpAPI.reboot();
                            break;
                        case 3:
                            hpAPI.shutDown();
                            break;
                        default:
                            if (application.persistent)
                            {
                                Launch(application);
                            }
                            break;
                    }
                }
            }
            ((MainWindow)Application.Current.MainWindow).restoreThinShellonActiveSession();
        }

        /// <summary>
        /// The application plug-in edits the application in its exchange file; what it saves becomes the update,
        /// which keeps the name the application is stored under.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tempPath = Path.GetTempPath() + @"\\appTemp.ini";
                new ZalveVo.KRegParser().writeToFileCustom(tempPath, false, tileApp.ToIniSection());
                PluginHandler.PluginLaunch((PluginType)PageSettings(this).PluginTypes["Application"]);
                if (File.Exists(tempPath))
                {
                    ZalveVo.KRegParser parser = new ZalveVo.KRegParser();
                    parser.loadFile(tempPath);
                    File.Delete(tempPath);
                    ZalveVo.KIniSection section = parser.GetAllSections().FirstOrDefault();
                    if (section != null && !string.IsNullOrEmpty(section.GetSectionName()))
                    {
                        app update = app.FromIniSection(section);
                        update.oldName = tileApp.name;
                        this.RaiseEvent(new RoutedEventArgs(EditAppEvent, update));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The settings of the page a tile sits on.
        /// </summary>
        internal static settings PageSettings(DependencyObject tile)
        {
            DependencyObject parent = tile;
            while (parent != null && !(parent is Page))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent == null ? null : ((Page)parent).DataContext as settings;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(DeleteAppEvent, tileApp));
        }
    }
}
