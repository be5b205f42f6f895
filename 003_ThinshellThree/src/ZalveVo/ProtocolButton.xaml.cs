/*
 * A tile button for the ConnectionType in its DataContext that either creates a connection of that
 * type or asks its ancestors to supply the type's protocol executable. When the DataContext
 * becomes a ConnectionType, the button loads its icon. If the type lists protocol executables and
 * none exists, it shows a warning image in place of the add image. Clicking with the add image
 * shown writes an empty INI file to a fixed temp path, passes it to
 * ProtocolHandler.ProtocolCreate, reads its first section into a Connection and raises CreateCon.
 * Clicking with the warning shown raises AddProtocolExe and rechecks the paths.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ZalveVo
{
    /// <summary>
    /// Interaction logic for ProtocolButton.xaml
    /// </summary>
    public partial class ProtocolButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sections read back from the temp INI file by ReadFileAction; only the first one is used.
        /// </summary>
        List<KIniSection> mysecList;
        private int loadedindex;
        /// <summary>
        /// Grows with every CheckProPaths call and is not cleared, so paths added by earlier checks
        /// are tested again.
        /// </summary>
        private List<string> proPathList;
        /// <summary>
        /// The ConnectionType last assigned as DataContext; loadIcon and ButtonSetup read it.
        /// </summary>
        ConnectionType contype;

        /// <summary>
        /// Both events bubble; CreateCon carries the new Connection as the event source and
        /// AddProtocolExe carries the ConnectionType, so handlers read them from e.Source.
        /// </summary>
        public static readonly RoutedEvent ConnectionCreateEvent = EventManager.RegisterRoutedEvent("CreateCon", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProtocolButton));
        public static readonly RoutedEvent AddProtocolExeEvent = EventManager.RegisterRoutedEvent("AddProtocolExe", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProtocolButton));

        public ProtocolButton()
        {
            InitializeComponent();
            loadedindex = 0;
            proPathList = new List<string>();
        }

        private void Button_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other DataContext values, including null, leave contype and the images as they were;
            // errors during setup are swallowed.
            if (e.NewValue is ConnectionType)
            {
                try
                {
                    contype = e.NewValue as ConnectionType;
                    ButtonSetup();
                }
                catch (Exception)
                {
                }
            }
        }

        private void ButtonSetup()
        {
            loadIcon();
            // A null or empty protocol_exe leaves the images unchanged; the warning appears only
            // when paths are listed and none of them exists on disk.
            if ((null != contype) && (null != contype.protocol_exe) && ("" != contype.protocol_exe) && !CheckProPaths(contype))
            {
                AddImage.Visibility = Visibility.Collapsed;
                WarningImage.Visibility = Visibility.Visible;
            }
        }

        private void loadIcon()
        {
            ConnectionType ct = contype;
            if ((null != ct) && (!string.IsNullOrEmpty(ct.path_to_icon)))
            {
                string path = ct.path_to_icon.Trim();
                if (!string.IsNullOrEmpty(path))
                {
                    // The extension check ignores case under a fixed culture, so "ICON.XAML" and
                    // "icon.xaml" both load as XAML.
                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-us");
                    if ((path.EndsWith(".xaml", true, culture)) || (path.EndsWith(".xml", true, culture)))
                    {
                        // load the content from xaml
                        System.Windows.Controls.Canvas canvas = null;
                        System.Windows.Resources.StreamResourceInfo s = null;
                        try
                        {
                            // The path is first tried as a relative application resource URI; a
                            // lookup that throws is treated like one that finds nothing, and then
                            // the same string is opened as a file path.
                            s = System.Windows.Application.GetResourceStream(new System.Uri(path, System.UriKind.Relative));
                        }
                        catch
                        {
                            s = null;
                        }
                        try
                        {
                            if (null == s)
                            {
                                using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
                                {
                                    // The XAML root must be a Canvas; any other root makes the
                                    // cast throw, which the catch below swallows, leaving the
                                    // viewbox unchanged.
                                    canvas = (System.Windows.Controls.Canvas)System.Windows.Markup.XamlReader.Load(sr.BaseStream);
                                    sr.Close();
                                }
                            }
                            else
                            {
                                using (System.IO.StreamReader sr = new System.IO.StreamReader(s.Stream))
                                {
                                    canvas = (System.Windows.Controls.Canvas)System.Windows.Markup.XamlReader.Load(sr.BaseStream);
                                    sr.Close();
                                }
                            }

                            if (null != canvas)
                            {
                                this.protocolIconViewBox.Child = canvas;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else // load the content from image
                    {
                        try
                        {
                            Image image = new Image();
                            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                            bmp.BeginInit();
                            // Any other extension is loaded as a bitmap from a relative or
                            // absolute URI; errors raised here leave the previous icon in place.
                            bmp.UriSource = new System.Uri(path, System.UriKind.RelativeOrAbsolute);
                            bmp.EndInit();
                            image.Source = bmp;
                            protocolIconViewBox.Child = image;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public event RoutedEventHandler CreateCon
        {
            add { AddHandler(ConnectionCreateEvent, value); }
            remove { RemoveHandler(ConnectionCreateEvent, value); }
        }
        public event RoutedEventHandler AddProtocolExe
        {
            // Tile.AddProtocolExeEvent is the same routed event as ProtocolButton.AddProtocolExeEvent,
            // which RaiseEvent below uses.
            add { AddHandler(Tile.AddProtocolExeEvent, value); }
            remove { RemoveHandler(Tile.AddProtocolExeEvent, value); }
        }

        public void protocol_click(object sender, RoutedEventArgs e)
        {
            // The visible image acts as the mode switch: with the add image shown a connection is
            // created, otherwise the click asks for the protocol executable.
            if (Visibility.Visible == AddImage.Visibility)
            {
                try
                {
                    ConnectionType conType = (ConnectionType)(sender as Button).DataContext;
                    CreateConnection(conType);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Routed event handlers run during RaiseEvent, so a handler that updates
                // protocol_exe on the same ConnectionType is seen by the check below; if a listed
                // file now exists the add image comes back.
                this.RaiseEvent(new RoutedEventArgs(AddProtocolExeEvent, (ConnectionType)(sender as Button).DataContext));
                if (CheckProPaths((ConnectionType)this.DataContext))
                {
                    AddImage.Visibility = Visibility.Visible;
                    WarningImage.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void CreateConnection(ConnectionType conType)
        {
            try
            {
                KRegParser parser = new KRegParser();
                KIniSection retVal = new KIniSection();
                // Nothing happens unless the type's plug-in executable exists on disk; every error
                // in this method is swallowed.
                if (System.IO.File.Exists(conType.path_to_exe))
                {
                    // The file name is fixed, so ReadFileAction finds the file by building the
                    // same path.
                    string FileName = System.IO.Path.GetTempPath() + @"\IXVEVO Easy Shell\Connections\connectionTemp.ini";
                    // A new, empty section is written first so the file exists before
                    // ProtocolHandler.ProtocolCreate receives its path.
                    parser.writeToFileCustom(FileName, false, retVal);
                    ProtocolHandler.ProtocolCreate(conType, FileName);
                    // The result is read only if the file still exists afterwards, and the file is
                    // deleted once it has been read.
                    if (System.IO.File.Exists(FileName))
                    {
                        ReadFileAction(conType);
                        System.IO.File.Delete(FileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the fixed temp file whatever the argument is, so that file must have been written
        /// first; conType only becomes the new Connection's Type.
        /// </summary>
        public void ReadFileAction(ConnectionType conType)
        {
            try
            {
                KRegParser parser = new KRegParser();
                parser.loadFile(System.IO.Path.GetTempPath() + @"\IXVEVO Easy Shell\Connections\connectionTemp.ini");
                //ini file
                mysecList = parser.GetAllSections();
                KIniSection conSect = null;
                if ((null != mysecList) && (mysecList.Count > 0))
                {
                    // Only the first section counts: its name becomes the connection name and the
                    // whole section its stored values; a first section with an empty name raises
                    // nothing.
                    conSect = mysecList.ElementAt(0);
                    string conName = conSect.GetSectionName();
                    if (!string.IsNullOrEmpty(conName))
                    {
                        Connection tmc = new Connection();
                        tmc.ConnectionName = conName;
                        tmc.RegValues = conSect;
                        tmc.Type = conType;
                        try
                        {
                            // exitAction keeps its default when the conversion throws.
                            tmc.exitAction = Convert.ToInt32(conSect.GetValue("exitAction"));
                        }
                        catch
                        {
                        }
                        this.RaiseEvent(new RoutedEventArgs(ConnectionCreateEvent, tmc));
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure is shown to the user as the resource text followed by the
                // exception message, and no event is raised.
                MessageBox.Show(Thinshell_Three.Properties.Resources.Error_FailedToReadConnection + e.Message);
            }
        }

        private bool CheckProPaths(ConnectionType ct)
        {
            if ((null != ct.protocol_exe) && (!ct.protocol_exe.Equals(string.Empty)))
            {
                // The list is lower-cased, trailing semicolons trimmed and split on semicolons, so
                // "C:\A.exe;D:\b.exe;" gives "c:\a.exe" and "d:\b.exe"; the first file found on
                // disk returns true.
                string temp = ct.protocol_exe.ToLower().TrimEnd(';');
                string[] paths = temp.Split(';');
                for (int i = 0; i < paths.Length; i++)
                {
                    proPathList.Add(paths[i]);
                }

                foreach (string filePath in proPathList)
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
