/*
 * Hosts web content on a WPF page in two ways: a WebBrowser control that launchSite navigates, and
 * another process's main window that EmbedIE reparents into a Windows Forms panel inside
 * EmbedDockPanel. After each navigation the browser is made silent, and UrlUpdateEnable bubbles
 * the new address up the tree. After each page load, text and password inputs can get handlers
 * that start and close the on-screen keyboard. procLocal and appHandle record the embedded process
 * and window, and EmbedIE, the resize handler, the close button and launchSite all share them.
 * Window sizes are turned into pixels with the DPI scale read in the constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Management;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;



using MessageBox = System.Windows.MessageBox;
using mshtml;


namespace Thinshell_Three
{
    public partial class UserPageWeb : Page, INotifyPropertyChanged
    {
        // Embedded IE Control
        [DllImport("user32", EntryPoint = "SetParent")]
        private static extern IntPtr SetParent(
                                        IntPtr hWnd,
                                        IntPtr hWndParent
                                    );
        /// <summary>
        /// GetWindowLong and SetWindowLong are used as a read-modify-write pair on the embedded
        /// window's style in EmbedIE.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        /// <summary>
        /// These are the positioning flags for SetWindowPos, plus the style index and style bits
        /// that EmbedIE strips from the adopted window.
        /// </summary>
        const int SWP_NOZORDER = 0x0004;
        const int SWP_NOACTIVATE = 0x0010;
        const int GWL_STYLE = -16;
        const int WS_CAPTION = 0x00C00000;
        const int WS_THICKFRAME = 0x00040000;


        [DllImport("user32", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            int uFlags
        );

        [DllImport("user32", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// COM service-provider interface; SetSilent casts the browser document to it to reach the
        /// underlying browser object.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// procLocal is the process whose main window is embedded now, or null when there is none.
        /// </summary>
        Process procLocal;
        /// <summary>
        /// appHandle is the last window handle embedded and stays set after closing, so EmbedIE
        /// skips any call that brings the same handle again.
        /// </summary>
        IntPtr appHandle;
        /// <summary>
        /// myWinFormHost and hostPanel are rebuilt on each successful EmbedIE, and hostPanel's
        /// handle becomes the adopted window's parent.
        /// </summary>
        public WindowsFormsHost myWinFormHost;
        System.Windows.Forms.Panel hostPanel;

        /// <summary>
        /// Process used to start the on-screen keyboard; it is created on the first click and
        /// cleared only after it is killed.
        /// </summary>
        private Process vkProcess;

        /// <summary>
        /// Inputs whose click and focus-out events are wired; the list is cleared at each load, so
        /// it holds only the current page's inputs.
        /// </summary>
        List<HTMLInputTextElementEvents_Event> input_handler_list = new List<HTMLInputTextElementEvents_Event>();

        /// <summary>
        /// Device pixels per device-independent unit, 1.0 unless the constructor reads a scale; at
        /// 150% scaling both are 1.5.
        /// </summary>
        private double dpiX = 1.0, dpiY = 1.0;

        /// <summary>
        /// When false, LoadCompleted wires no input handlers, so the keyboard never opens from the
        /// page.
        /// </summary>
        public bool _useVirtualKeyboardNetBrowser = false;

        /// <summary>
        /// Location of the on-screen keyboard under the Common Program Files folder; the click
        /// handler starts it only if the file exists.
        /// </summary>
        private string msVirtualKeyboardPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"Microsoft shared\ink\tabtip.exe");

        private CShellApp.settings cShellSettings;

        public event PropertyChangedEventHandler PropertyChanged;

		public UserPageWeb()
		{
            this.InitializeComponent();

            procLocal = null;
            appHandle=IntPtr.Zero;

            // Find the screen resolution and screen scaling.

            try
            {

                // The scale comes from the main window's composition transform; with no
                // presentation source, or on any error, the 1.0 defaults stay.
                var source = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                if (source != null)
                {
                    var m = source.CompositionTarget.TransformToDevice;
                    this.dpiX = m.M11;
                    this.dpiY = m.M22;
                }
            }
            catch
            {
            }
		}

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public void launchSite(string url)
        {
            try
            {
                // An embedded window is asked to close first and procLocal is cleared, so the next
                // EmbedIE removes and disposes its old host.
                if (this.procLocal != null)
                {
                    this.procLocal.CloseMainWindow();
                    this.procLocal = null;
                }
                // A null or empty url shows a blank page instead of throwing; any navigation
                // failure is swallowed.
                if (string.IsNullOrEmpty(url))
                {
                    UserWebBrowser.Navigate("about:blank");
                }
                else
                {
            	    UserWebBrowser.Navigate(url);                    
                }
            }
            catch (Exception)
            {
                ;
            }
        }

        private void UserWebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Silent mode is set again after every navigation; if the browser object can't be
                // reached, the error is ignored and the URL event still fires.
                SetSilent(UserWebBrowser, true);
            }
            catch
            {
            }

            // When the webbrowser's url is updated, fire this event to sync the URL text box.

            try
            {
                // The new Uri is passed as the event's source, so a handler up the tree reads the
                // address from e.Source.
                RaiseEvent(new System.Windows.RoutedEventArgs(UrlUpdateEnableEvent, UserWebBrowser.Source));
            }
            catch
            {
            }
        }

        /// <summary>
        /// With the on-screen keyboard set for the browser, every text input of the loaded page opens the keyboard
        /// when clicked and closes it when it loses the focus.
        /// </summary>
        private void UserWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!_useVirtualKeyboardNetBrowser)
            {
                return;
            }
            try
            {
                input_handler_list.Clear();
                dynamic document = UserWebBrowser.Document;
                foreach (dynamic element in document.getElementsByTagName("input"))
                {
                    // The type check ignores case and treats a missing type as empty, so only text
                    // and password inputs are wired.
                    string type = ((string)element.type ?? "").ToLower();
                    if (type == "text" || type == "password")
                    {
                        HTMLInputTextElementEvents_Event input = (HTMLInputTextElementEvents_Event)element;
                        input.onclick += input_handler_onclick;
                        input.onfocusout += input_handler_onfocusout;
                        input_handler_list.Add(input);
                    }
                }
            }
            catch
            {
            }
        }

        public void EmbedIE(Process IEembedProcess)
        {
            try
            {
                // Does nothing until the process has a main window, and nothing when the handle
                // equals the one already embedded, so repeated calls for the same window don't
                // rebuild the host.
                if( (IEembedProcess.MainWindowHandle.ToInt32() != 0) && (IEembedProcess.MainWindowHandle != appHandle ))
                {

                    // The host of a window that was closed (close button or launchSite) goes.
                    if (myWinFormHost != null && procLocal == null)
                    {
                        // The old host is removed from the panel and disposed only when procLocal
                        // is null, that is after the close button or launchSite released it.
                        EmbedDockPanel.Children.Remove(myWinFormHost);
                        myWinFormHost.Dispose();
                    }
                    procLocal = IEembedProcess;
                    appHandle = IEembedProcess.MainWindowHandle;

                    myWinFormHost = new WindowsFormsHost();
                    hostPanel = new System.Windows.Forms.Panel();

                    myWinFormHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    myWinFormHost.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    myWinFormHost.Child = hostPanel;
                    

                    // The host joins the dock panel before reparenting, so the adopted window sits
                    // inside the panel's area, which the close button may have hidden.
                    EmbedDockPanel.Children.Add(myWinFormHost);
                    EmbedDockPanelParent.Visibility = Visibility.Visible;

                    // Reparenting puts the process window inside hostPanel, so it moves and clips
                    // with the WPF layout.
                    SetParent(procLocal.MainWindowHandle, hostPanel.Handle);

                    // With GWL_STYLE the caption bits 0x00C00000 and the frame bit 0x00040000 are
                    // cleared and every other bit is kept, which leaves a borderless window.
                    int style = GetWindowLong(IEembedProcess.MainWindowHandle, GWL_STYLE);
                    // Remove caption and thick frame for IE window.
                    style = style & ~WS_CAPTION & ~WS_THICKFRAME;
                    SetWindowLong(procLocal.MainWindowHandle, GWL_STYLE, style);

                    // Fills the panel from its top-left corner, with WPF sizes multiplied by the
                    // DPI scale, so an 800x600 panel at 1.5 becomes 1200x900 pixels; the flags
                    // equal SWP_NOZORDER | SWP_NOACTIVATE.
                    SetWindowPos(procLocal.MainWindowHandle, System.IntPtr.Zero,
                                    0, 0, (int) (EmbedDockPanel.ActualWidth * dpiX), (int) (EmbedDockPanel.ActualHeight * dpiY), 0x0004 | 0x0010);
                }
            }
            catch (System.Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Bubbling routed event raised after each navigation; the add and remove accessors route
        /// subscribers through AddHandler and RemoveHandler.
        /// </summary>
        public static readonly RoutedEvent UrlUpdateEnableEvent = EventManager.RegisterRoutedEvent("UrlUpdateEnable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserPageWeb));

        public event RoutedEventHandler UrlUpdateEnable
        {
            add
            {
                AddHandler(UrlUpdateEnableEvent, value);
            }
            remove
            {
                RemoveHandler(UrlUpdateEnableEvent, value);
            }
        }
        public static void SetSilent(System.Windows.Controls.WebBrowser browser, bool silent)
        {
            // A null browser throws, while a document that is not a service provider makes the
            // call do nothing.
            if (browser == null)
                throw new ArgumentNullException("browser");

            if (browser.Document as IOleServiceProvider != null)
            {
                IOleServiceProvider sp;
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                sp = (IOleServiceProvider)browser.Document;

                object webBrowser;
                // Asks the document's service provider for the browser object; the returned
                // HRESULT is ignored and only a non-null result is used.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // Silent is set through a late-bound property put, since the object comes back
                    // as a plain COM object.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        private void EmbedDockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Resizes only while an embedded process is alive, using the same pixel conversion
                // as EmbedIE, so the window tracks the panel.
                if ((procLocal != null) && (!procLocal.HasExited) )
                {
                    SetWindowPos(procLocal.MainWindowHandle, System.IntPtr.Zero,
                        0, 0, (int)(EmbedDockPanel.ActualWidth * dpiX), (int)(EmbedDockPanel.ActualHeight * dpiY), SWP_NOZORDER | SWP_NOACTIVATE | 0x0040);
                }
            }
            catch
            {
            }

        }


        private bool input_handler_onclick()
        {
            try
            {
                // One Process object is reused, and each click starts the keyboard executable
                // again with it.
                if (vkProcess == null)
                {
                    vkProcess = new Process();
                }
                if ((vkProcess != null) && File.Exists(msVirtualKeyboardPath))
                {
                    vkProcess.StartInfo.FileName = msVirtualKeyboardPath;

                    vkProcess.Start();
                }

            }
            catch
            {
            }
            // Returns true in every case, including when the keyboard could not be started.
            return true;
        }

        private void input_handler_onfocusout()
        {
            try
            {
                // Kills and releases the started keyboard only while it runs; a process that has
                // exited stays referenced and is reused on the next click.
                if ((vkProcess != null))
                {
                    if(!(vkProcess.HasExited))
                    {
                        vkProcess.Kill();
                        vkProcess.Close();
                        vkProcess = null;
                    }
                }
            }
            catch
            {
            }

            // The virtual keyboard may be open so close it.

            try
            {
                // Runs whatever the step above did, so a keyboard window found by this class name
                // gets the message even when no process is tracked.
                IntPtr keyboardClass = FindWindow("IPTip_Main_Window",
                        null);

                if (keyboardClass != IntPtr.Zero)
                {
                    // The message is posted rather than sent, so this handler doesn't wait on the
                    // keyboard window.
                    PostMessage(keyboardClass, 0x0112, new IntPtr(0xF060), IntPtr.Zero);
                }
            }
            catch
            {
            }
        }

        private void WebIECloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hides the host and its parent before asking the process to close; the host stays
                // in the panel until the next EmbedIE disposes it, and appHandle is kept.
                if (procLocal != null)
                {
                    myWinFormHost.Visibility = Visibility.Collapsed;
                    EmbedDockPanelParent.Visibility = Visibility.Collapsed;

                    procLocal.CloseMainWindow();
                    procLocal = null;
                }
            }


            catch
            {
            }

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The page becomes its own data context, which raises DataContextChanged.
            DataContext = this;
           
        }

        private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // cShellSettings changes only when the new context is a settings object; any other
            // value, this page included, leaves it as it was.
            if(e.NewValue is CShellApp.settings)
            {
                cShellSettings = e.NewValue as CShellApp.settings;
            }
        }



    }
}
