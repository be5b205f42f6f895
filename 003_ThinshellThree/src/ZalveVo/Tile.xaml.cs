using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Thinshell_Three;

namespace ZalveVo
{
    /// <summary>
    /// The tile of one connection, with its failovers below it. A click launches the connection; in admin mode
    /// the tile edits, deletes and assigns users to it, and a tile dropped onto it becomes its failover.
    /// </summary>
    public partial class Tile : UserControl
    {
        /// <summary>
        /// Asks for the client program of a protocol; the same event as the protocol button's.
        /// </summary>
        public static readonly RoutedEvent AddProtocolExeEvent = ProtocolButton.AddProtocolExeEvent.AddOwner(typeof(Tile));
        /// <summary>
        /// These bubble with the payload as the source: the tile for ConnectionLoaded, the protocol's type for
        /// AddPluginExe, the word "touchdown" or "touchup" for Panning, otherwise the connection (for an edit, the
        /// edited copy that keeps the stored name in oldName; for a drop, the connection dropped onto this one).
        /// </summary>
        public static readonly RoutedEvent ConnectionLoadedEvent = Register("ConnectionLoaded");
        public static readonly RoutedEvent ConnectionEditEvent = Register("ConnectionEdit");
        public static readonly RoutedEvent ConnectionDeleteEvent = Register("ConnectionDelete");
        public static readonly RoutedEvent ConnectionDropEvent = Register("ConnectionDrop");
        public static readonly RoutedEvent ConnectionUpdateIndexEvent = Register("ConnectionUpdateIndex");
        public static readonly RoutedEvent UserEditEvent = Register("UserEdit");
        public static readonly RoutedEvent AddPluginExeEvent = Register("AddPluginExe");
        public static readonly RoutedEvent PanningEvent = Register("Panning");

        private Connection connection;
        private Point dragStart;

        private static RoutedEvent Register(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Tile));
        }

        public Tile()
        {
            InitializeComponent();
        }

        private void Tile_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            connection = e.NewValue as Connection;
            if (connection != null && connection.Type != null)
            {
                IconBox.Child = TileIcon.Load(connection.Type.path_to_icon);
                // A client is named for the protocol but none of the listed paths exists.
                WarningButton.Visibility = !string.IsNullOrEmpty(connection.Type.protocol_exe) && !File.Exists(connection.Type.protocolClient)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// An auto-launch connection starts once, on the first load of its tile, after the wait it asks for, as a
        /// Citrix profile does.
        /// </summary>
        private void Tile_Loaded(object sender, RoutedEventArgs e)
        {
            if (connection == null || connection.hasLoaded)
            {
                return;
            }
            if (!connection.isAdmin && connection.autoLaunch)
            {
                Connection launching = connection;
                TileApplication.AutoLaunch(this, launching.WaitForNetwork, launching.WaitForInternet, () => ProtocolHandler.ProtocolLaunch(launching));
            }
            RaiseEvent(new RoutedEventArgs(ConnectionLoadedEvent, this));
            connection.hasLoaded = true;
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            if (connection != null)
            {
                ProtocolHandler.ProtocolLaunch(connection);
            }
        }

        /// <summary>
        /// The plug-in edits the connection in the file the create step uses, handed over with the Edit verb.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(connection.Type.path_to_exe))
            {
                RaiseEvent(new RoutedEventArgs(AddPluginExeEvent, connection.Type));
                return;
            }
            try
            {
                string fileName = Path.GetTempPath() + @"\IXVEVO Easy Shell\Connections\connectionTemp.ini";
                new KRegParser().writeToFileCustom(fileName, false, connection.RegValues ?? new KIniSection());
                ProtocolHandler.ProtocolEdit(connection.Type, fileName);
                if (File.Exists(fileName))
                {
                    KRegParser parser = new KRegParser();
                    parser.loadFile(fileName);
                    File.Delete(fileName);
                    KIniSection section = parser.GetAllSections().FirstOrDefault();
                    if (section != null && !string.IsNullOrEmpty(section.GetSectionName()))
                    {
                        Connection edited = new Connection();
                        edited.ConnectionName = section.GetSectionName();
                        edited.RegValues = section;
                        edited.Type = connection.Type;
                        edited.oldName = connection.ConnectionName;
                        try
                        {
                            edited.exitAction = Convert.ToInt32(section.GetValue("exitAction"));
                        }
                        catch
                        {
                        }
                        RaiseEvent(new RoutedEventArgs(ConnectionEditEvent, edited));
                    }
                }
            }
            catch
            {
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Thinshell_Three.Properties.Resources.Error_PermDeleteApp, Thinshell_Three.Properties.Resources.Error_Deleting, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ProtocolHandler.ProtocolDelete(connection.Type, connection.ConnectionName);
                RaiseEvent(new RoutedEventArgs(ConnectionDeleteEvent, connection));
            }
        }

        private void Users_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(UserEditEvent, connection));
        }

        private void Warning_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AddProtocolExeEvent, connection.Type));
        }

        #region Failover by drag and drop
        private void Tile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
        }

        /// <summary>
        /// The move bubbles from the innermost tile under the mouse, so a failover drags itself, not its parent.
        /// </summary>
        private void Tile_MouseMove(object sender, MouseEventArgs e)
        {
            if (connection == null || !connection.isAdmin || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(this) - dragStart;
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                e.Handled = true;
                DragDrop.DoDragDrop(this, new DataObject("Connection", connection), DragDropEffects.Move);
            }
        }

        /// <summary>
        /// A connection without failovers of its own, dropped onto a top-level tile, becomes its last failover.
        /// </summary>
        private void Tile_Drop(object sender, DragEventArgs e)
        {
            Connection dropped = e.Data.GetData("Connection") as Connection;
            if (dropped == null || dropped == connection || !connection.isAdmin || !connection.parent
                || connection.Failover.Contains(dropped) || dropped.Failover.Count > 0)
            {
                return;
            }
            e.Handled = true;
            // The page takes the connection out of where it was before it joins this one.
            RaiseEvent(new RoutedEventArgs(ConnectionDropEvent, dropped));
            dropped.parent = false;
            connection.Failover.Add(dropped);
            RaiseEvent(new RoutedEventArgs(ConnectionUpdateIndexEvent, connection));
        }
        #endregion

        private void Tile_TouchDown(object sender, TouchEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PanningEvent, "touchdown"));
        }

        private void Tile_TouchUp(object sender, TouchEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(PanningEvent, "touchup"));
        }
    }
}
