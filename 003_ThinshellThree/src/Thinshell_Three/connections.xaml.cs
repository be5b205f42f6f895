using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections;
using Thinshell_Three.Properties;
using ZalveVo;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using System.Security.Principal;
using settings = CShellApp.settings;

namespace Thinshell_Three
{
    /// <summary>
    /// Page for setting connections in ThinState
    /// </summary>
    public partial class connections : Page
    {
        public ZalveVo.settings cynoTecSettings;
        private bool adminTile = true;
        private settings cSettings;
        private ObservableCollection<Connection> myCollection;
        private ConnectionViewModel connectionViewModel;
        private List<ConnectionType> conTypeList;
        /// <summary>
        /// Bubbling event raised after any change to connections, protocols or visibility, so a
        /// containing page can react to unsaved edits.
        /// </summary>
        public static readonly RoutedEvent ConnectionApplyEnableEvent = EventManager.RegisterRoutedEvent("ConnectionApplyEnable", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(connections));

        public event RoutedEventHandler ConnectionApplyEnable
        {
            add { AddHandler(ConnectionApplyEnableEvent, value); }
            remove { RemoveHandler(ConnectionApplyEnableEvent, value); }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public connections()
        {
            InitializeComponent();
            conTypeList = new List<ConnectionType>();
            AddHandler(Tile.ConnectionUpdateIndexEvent, new RoutedEventHandler(Page_EnableConnectionUpdateIndexEvent));
            AddHandler(ProtocolButton.ConnectionCreateEvent, new RoutedEventHandler(Page_EnableConnectionCreateEvent));
            AddHandler(Tile.ConnectionEditEvent, new RoutedEventHandler(Page_EnableConnectionEditEvent));
            AddHandler(Tile.ConnectionDropEvent, new RoutedEventHandler(Page_EnableConnectionDropEvent));
            AddHandler(Tile.ConnectionDeleteEvent, new RoutedEventHandler(Page_EnableConnectionDeleteEvent));
            AddHandler(Tile.UserEditEvent, new RoutedEventHandler(Page_EnableUserEditEvent));
            AddHandler(Tile.AddProtocolExeEvent, new RoutedEventHandler(Page_EnableAddProtocolExeEvent));
            AddHandler(Tile.AddPluginExeEvent, new RoutedEventHandler(Page_EnableAddPluginExeEvent));
            AddHandler(Tile.PanningEvent, new RoutedEventHandler(Page_PanningEnableEvent));

        }

        /// <summary>
        /// C# Event handler for when the page's data context is changed
        /// </summary>
        private void Connections_DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a settings object loads the page; any other data context value, including null,
            // is ignored.
            if (e.NewValue is settings)
            {
                this.cynoTecSettings = (e.NewValue as settings).cynoTecSettings;
                this.cSettings = (e.NewValue as settings);
                reloadCynoTec();
            }
        }

        /// <summary>
        /// C# method for reloading the current connections the thinshell has
        /// Applies data binding onto the tiles and the protocol exes
        /// </summary>
        public void reloadCynoTec()
        {
            try
            {
                if (this.DataContext != null)
                {
                    //Get the protocol exes
                    // A new list, so the protocol buttons are built again from the current types.
                    conTypeList = new List<ConnectionType>();
                    foreach (object key in cSettings.Types.Keys)
                    {
                        conTypeList.Add((ConnectionType)cSettings.Types[key]);
                    }
                    this.xProtocolContainer.protocolContainerControl.DataContext = conTypeList;
                    this.xProtocolContainer.protocolContainerControl.ItemsSource = conTypeList;

                    //Get the tiles
                    this.myCollection = new ObservableCollection<Connection>(ConnectionsToDisplay(cynoTecSettings));
                    this.connectionViewModel = new ConnectionViewModel(); //Wrapper data object for Connection Model
                    // Flags are set on the connections before they are handed to the tile
                    // container, so tiles render with their final admin and visibility state.
                    AdminView(myCollection);
                    this.connectionViewModel.ConnectionList = myCollection; //Collection of the applied connection models

                    xTileContainer.tileContainerControl.DataContext = connectionViewModel; //Wrapper data object
                    xTileContainer.tileContainerControl.ItemsSource = connectionViewModel.ConnectionList; //Collection of the applied connection models
                }
            }
            catch (Exception e)
            {
                ((settings)DataContext).log.Log("Failed to load(reload) connections.", Util.LogLevel.SEVERE);
            }
        }

        /// <summary>
        /// Method for seting all tiles to view in administrator mode which allows all configurations
        /// to each connection the thinshell has
        /// </summary>
        /// <param name="connectionCollection"></param>
        private void AdminView(ObservableCollection<Connection> connectionCollection)
        {
            try
            {
                foreach (Connection con in connectionCollection)
                {
                    // Admin mode makes every parent tile visible; outside admin mode UserView then
                    // decides visibility.
                    con.isAdmin = this.adminTile;
                    con.isVisible = true;

                    //If not in admin mode, update the view based off group profiles
                    if (!adminTile)
                    {
                        UserView(con);
                    }

                    //Update the failovers
                    foreach (Connection failover in con.Failover)
                    {
                        // Failovers get the same admin flag as their parent so they show the same
                        // editing controls.
                        failover.isAdmin = this.adminTile;
                    }
                }
            }
            catch (Exception e)
            {
                ((settings)DataContext).log.Log("Failed to setup proper admin view for each connection.", Util.LogLevel.SEVERE);
            }
        }

        private void UserView(Connection con)
        {
            try
            {
                //Hide the protocol window
                xProtocolContainer.protocolContainerControl.Visibility = Visibility.Collapsed;

                //Get the current user
                string user = WindowsIdentity.GetCurrent().Name.ToString();

                //Check if the Users on File has the current user
                //If so, show the tile
                foreach (User u in cynoTecSettings.UserCollection)
                {
                    if(u.userName == user)
                    {
                        con.isVisible = true;
                        break;
                    }
                    else
                    {
                        con.isVisible = false;
                    }
                }
                
            }
            catch (Exception e)
            {
                con.isVisible = false;
                ((settings)DataContext).log.Log("Failed to setup proper user for each connection.", Util.LogLevel.SEVERE);
            }
        }

        /// <summary>
        /// Query that only gets the parent connections
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public List<Connection> ConnectionsToDisplay(ZalveVo.settings setting)
        {
            try
            {
                var enumerableCollection = this.cynoTecSettings.Connections.Values.OfType<Connection>().ToList();
                // A null result makes the ObservableCollection constructor in reloadCynoTec
                // throw, which its catch logs.
                enumerableCollection = enumerableCollection.Where(x => x.parent).ToList();
                return enumerableCollection;
            }
            catch (Exception e)
            {
                ((settings)DataContext).log.Log("Failed to only show parent connections.", Util.LogLevel.SEVERE);
                return null;
            }
        }

        /// <summary>
        /// C# event handler for dropping a connection / failover into the thinpc's thinshell space
        /// </summary>
        private void connection_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The data format name "Connection" must match the one the drag source used. Other
                // drops give null and land in the catch.
                Connection check = (Connection)e.Data.GetData("Connection");
                //If the connection is a child (failover), pop it out and make it a parent (tile)
                if (e.Handled == false && check.parent == false)
                {
                    //Remove child from parent's failover list
                    foreach (Connection c in this.connectionViewModel.ConnectionList)
                    {
                        if (c.Failover != null && c.Failover.Contains(check))
                        {
                            c.Failover.Remove(check);
                        }
                    }
                    // The connection is marked a parent before it joins the tile list, so the tile
                    // list holds only parents.
                    check.parent = true;
                    this.connectionViewModel.ConnectionList.Add(check);
                    ((Connection)this.cynoTecSettings.Connections[check.ConnectionName]).isVisible = true;
                    RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
                }
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed connection drop operation.", Util.LogLevel.SEVERE);
            }
            // Indexes are renumbered in a separate try, so failover order is refreshed even if the
            // drop itself failed.
            try
            {
                UpdateConnectionsIndex(); //For parent - child matching for seamless transition
            }
            catch(Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to update connections indexes.", Util.LogLevel.SEVERE);
            }
            
        }

        public void UpdateConnectionsIndex()
        {
            foreach (Connection c in connectionViewModel.ConnectionList)
            {
                if (c.Failover.Count() > 0)
                {
                    for (int i = 0; i < c.Failover.Count(); i++)
                    {
                        // Index is the 0-based position in the parent's failover list. For
                        // example, three failovers get 0, 1 and 2.
                        c.Failover[i].index = i;
                    }
                }
            }
        }

        public void Page_EnableConnectionUpdateIndexEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateConnectionsIndex();
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to update connections indexes from connections' bubble event.", Util.LogLevel.SEVERE);
            }
        }

        public void Page_EnableConnectionCreateEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check if connection already exists first
                if (!ConnectionExists(((Connection)e.OriginalSource)))
                {
                    ((Connection)e.OriginalSource).isAdmin = true;
                    //For the cynotec connection manager, the connections being created will be only admins
                    //allowed to modify once created

                    //Currently by default the connections created are also automatically visible to the user
                    ((Connection)e.OriginalSource).isVisible = true;

                    //Add the connection tile to the viewmodel
                    //As well as setting each connection to a parent connection
                    ((Connection)e.OriginalSource).parent = true;
                    this.connectionViewModel.ConnectionList.Add((Connection)e.OriginalSource);

                    //Add connection to current Connections cache
                    cynoTecSettings.Connections.Add(((Connection)e.OriginalSource).ConnectionName, (Connection)e.OriginalSource);

                    //Call the event
                    RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
                }
                else
                {
                    // Shown when a connection with the same name, ignoring case and surrounding
                    // spaces, already exists.
                    MessageBox.Show(Properties.Resources.Mbox_ConnectionWName + ((Connection)e.OriginalSource).ConnectionName.Trim());
                }
                
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to create connection from connections' bubble event.", Util.LogLevel.SEVERE);
            }
        }

        public bool ConnectionExists(Connection con)
        {
            foreach (Connection c in this.cynoTecSettings.Connections.Values)
            {
                // Names match ignoring case and surrounding whitespace, so "Desk1 " and "desk1"
                // count as the same connection.
                if (con.ConnectionName.ToLower().Trim() == c.ConnectionName.ToLower().Trim())
                {
                    return true;
                }
            }
            return false;
        }

        public void Page_EnableConnectionEditEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                Connection con = (Connection)e.OriginalSource;
                // An edit goes ahead when the new name is unused, or when it differs from oldName
                // only in case or surrounding whitespace.
                if (!ConnectionExists(con) || con.oldName.ToLower().Trim() == con.ConnectionName.ToLower().Trim())
                {
                    //Get the connection from the viewmodel and update its information
                    //Note: this is just a way to ensure that any potential parent connections/tiles with edits are updated
                    for (int i = 0; i < this.connectionViewModel.ConnectionList.Count; i++)
                    {
                        // Compared exactly, with no trimming or case folding, against the name the
                        // tile held before the edit.
                        if (con.oldName == this.connectionViewModel.ConnectionList[i].ConnectionName)
                        {
                            this.connectionViewModel.ConnectionList[i].ConnectionName = ((Connection)e.OriginalSource).ConnectionName;
                            this.connectionViewModel.ConnectionList[i].RegValues = ((Connection)e.OriginalSource).RegValues;
                            this.connectionViewModel.ConnectionList[i].exitAction = ((Connection)e.OriginalSource).exitAction;
                            if (((Connection)e.OriginalSource).ConnectionName != ((Connection)e.OriginalSource).oldName)
                            {
                                //Cache to settings.connections
                                cynoTecSettings.Connections.Add(((Connection)e.OriginalSource).ConnectionName, this.cynoTecSettings.Connections[((Connection)e.OriginalSource).oldName]);
                                this.connectionViewModel.ConnectionList[i].oldName = ((Connection)e.OriginalSource).oldName;
                                cynoTecSettings.Connections.Remove(((Connection)e.OriginalSource).oldName);
                                // The edited connection is queued so its entry under the old name
                                // can be deleted when settings are saved.
                                cynoTecSettings.ConnectionsToDelete.Add((Connection)e.OriginalSource);
                            }
                            // After a parent tile matches, the search stops. A failover match does
                            // not return, so the remaining tiles are still scanned.
                            return;
                        }
                        else if (this.connectionViewModel.ConnectionList[i].Failover.Count() > 0 && this.connectionViewModel.ConnectionList[i].Failover != null)
                        {
                            for (int j = 0; j < this.connectionViewModel.ConnectionList[i].Failover.Count(); j++)
                            {
                                if (((Connection)e.OriginalSource).oldName == this.connectionViewModel.ConnectionList[i].Failover[j].ConnectionName)
                                {
                                    this.connectionViewModel.ConnectionList[i].Failover[j].ConnectionName = ((Connection)e.OriginalSource).ConnectionName;
                                    this.connectionViewModel.ConnectionList[i].Failover[j].RegValues = ((Connection)e.OriginalSource).RegValues;
                                    this.connectionViewModel.ConnectionList[i].Failover[j].exitAction = ((Connection)e.OriginalSource).exitAction;
                                    if (((Connection)e.OriginalSource).ConnectionName != ((Connection)e.OriginalSource).oldName)
                                    {
                                        //Cache to settings.connections
                                        cynoTecSettings.Connections.Add(((Connection)e.OriginalSource).ConnectionName, this.cynoTecSettings.Connections[((Connection)e.OriginalSource).oldName]);
                                        this.connectionViewModel.ConnectionList[i].Failover[j].oldName = ((Connection)e.OriginalSource).oldName;
                                        cynoTecSettings.Connections.Remove(((Connection)e.OriginalSource).oldName);
                                        cynoTecSettings.ConnectionsToDelete.Add((Connection)e.OriginalSource);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.Mbox_ConnectionWName + ((Connection)e.OriginalSource).ConnectionName.Trim());
                }
                
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to edit connection from connections' bubble event.", Util.LogLevel.SEVERE);
            }

        }

        public void Page_EnableConnectionDropEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                Connection c = (Connection)e.OriginalSource;
                //Cache to settings.connections
                ((Connection)this.cynoTecSettings.Connections[c.ConnectionName]).isVisible = false;

                //Either remove from list cache (parent), or detach from list cache (child)
                if (this.connectionViewModel.ConnectionList.Contains(c))
                {
                    // A parent is removed from the tile list. Otherwise the connection is detached
                    // from whichever parent holds it as a failover.
                    this.connectionViewModel.ConnectionList.Remove(c);
                }
                else
                {
                    foreach (Connection cs in this.connectionViewModel.ConnectionList)
                    {
                        if (cs.Failover.Contains(c))
                        {
                            cs.Failover.Remove(c);
                        }
                    }
                }

                //Call the event
                RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to remove connections from connections' drop bubble event.", Util.LogLevel.SEVERE);
            }

        }

        public void Page_EnableConnectionDeleteEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Connection> orphans = new List<Connection>();
                Connection con = (Connection)e.OriginalSource;
                //Delete the connection from the viewmodel
                for (int i = 0; i < this.connectionViewModel.ConnectionList.Count; i++)
                {
                    if (this.connectionViewModel.ConnectionList[i].ConnectionName == con.ConnectionName)
                    {
                        //If the parent has failovers, move all failovers to the parent channel
                        if (this.connectionViewModel.ConnectionList[i].Failover != null)
                        {
                            // The parent's failovers are copied before the parent is removed, so
                            // they can become tiles of their own.
                            orphans = this.connectionViewModel.ConnectionList[i].Failover.ToList<Connection>();
                        }
                        // The parent is removed first, and its former failovers are appended to
                        // the end of the tile list as visible parents.
                        this.connectionViewModel.ConnectionList.RemoveAt(i);
                        if (orphans != null)
                        {
                            foreach (Connection c in orphans)
                            {
                                c.isVisible = true;
                                c.parent = true;
                                this.connectionViewModel.ConnectionList.Add(c);
                            }
                        }
                        
                        //Delete connection from settings.connections
                        this.cynoTecSettings.Connections.Remove(con.ConnectionName);
                        // Deleted connections are removed from the cache and queued so saving can
                        // delete them as well.
                        this.cynoTecSettings.ConnectionsToDelete.Add(con);
                        
                        //Make orphans visible and parents since apart of parent tile
                        if (orphans != null)
                        {
                            // The cached entries with the orphans' names are also made visible, so
                            // the settings agree with the promoted tiles.
                            foreach (DictionaryEntry kvp in this.cynoTecSettings.Connections)
                            {
                                for(int k = 0; k < orphans.Count; k++)
                                {
                                    if (((Connection)kvp.Value).ConnectionName == orphans[k].ConnectionName)
                                    {
                                        ((Connection)kvp.Value).isVisible = true;
                                    }
                                }
                            }
                        }
                    }
                    else if (this.connectionViewModel.ConnectionList[i].ConnectionName != con.ConnectionName 
                        && this.connectionViewModel.ConnectionList[i].Failover != null)
                    {
                        for (int j = 0; j < this.connectionViewModel.ConnectionList[i].Failover.Count; j++)
                        {
                            if (this.connectionViewModel.ConnectionList[i].Failover[j].ConnectionName == con.ConnectionName)
                            {
                                this.connectionViewModel.ConnectionList[i].Failover.RemoveAt(j);
                                //Delete connection from settings.connections
                                this.cynoTecSettings.Connections.Remove(con.ConnectionName);
                                this.cynoTecSettings.ConnectionsToDelete.Add(con);
                            }
                        }
                    }
                }
                //Call the event
                RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
            }
            catch (Exception ex)
            {
                ((settings)DataContext).log.Log("Failed to delete connection in connections' delete bubble event", Util.LogLevel.SEVERE);
            }
            
        }

        public void Page_EnableUserEditEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                //Opens a window which lets you drag certain connections from the viewmodel to another container which represents a profile

                //Get connection
                Connection con = (Connection)e.OriginalSource;

                AssignProfileWindow assignProfile = new AssignProfileWindow(con);
                // The profile window works on the cynotec settings, not on the page's whole
                // settings object.
                assignProfile.DataContext = ((settings)DataContext).cynoTecSettings;
                assignProfile.SaveUser += Page_EnableUserSaveEvent;
                    //Open the drag window
                    assignProfile.Show();
            }
            catch (Exception ex)
            {
            }
        }

        public void Page_EnableUserSaveEvent(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
        }

        /// <summary>
        /// Bubble event for adding connection protocol exe
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Page_EnableAddProtocolExeEvent(object sender, RoutedEventArgs e)
        {
            ConnectionType tag = (ConnectionType)e.OriginalSource;

            //Instantiate file name dialog
            ProtocolPathDialog curDailog = new ProtocolPathDialog(tag.protocol_exe);

            //Position file name dialog
            curDailog.Owner = Application.Current.MainWindow;
            curDailog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog returns a nullable bool; only an explicit OK applies the path.
            if (curDailog.ShowDialog() == true)
            {
                //Utilize the file name as needed
                string name = curDailog.proExePath;
                foreach (ConnectionType con in conTypeList)
                {
                    if (con.Connection_type_name == ((ConnectionType)e.OriginalSource).Connection_type_name)
                    {
                        // The page's protocol list and the settings cache are both updated, so the
                        // displayed path and the saved value stay the same.
                        con.protocol_exe = name;
                        break;
                    }
                }
                //Update protocol in settings cache
                ((ConnectionType)cynoTecSettings.Types[((ConnectionType)e.OriginalSource).Connection_type_name]).protocol_exe = name;
                RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
            }
        }

        /// <summary>
        /// Bubble event for adding plugin path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Page_EnableAddPluginExeEvent(object sender, RoutedEventArgs e)
        {
            ConnectionType type = (ConnectionType)e.OriginalSource;

            //Instantiate file name dialog
            ProtocolPathDialog curDailog = new ProtocolPathDialog(type.path_to_exe ?? "");

            //Position file name dialog
            curDailog.Owner = Application.Current.MainWindow;
            if (curDailog.ShowDialog() == true)
            {
                // The plug-in is one program: the first entry of the list; Apply writes it as the type's pluginEXE.
                string name = curDailog.proExePath;
                type.path_to_exe = name.Split(';')[0];
                RaiseEvent(new RoutedEventArgs(connections.ConnectionApplyEnableEvent));
            }
        }

        public void Page_PanningEnableEvent(object sender, RoutedEventArgs e)
        {
            string tag = e.OriginalSource as string;

            // Tiles send the string "touchdown" or "touchup" as the source. Panning is turned off
            // while a tile is touched so dragging it does not scroll the view.
            if (tag == "touchdown")
            {
                connectionscrollviewer.PanningMode = PanningMode.None;
            }
            else if (tag == "touchup")
            {
                connectionscrollviewer.PanningMode = PanningMode.Both;
            }
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            // 30 pixels below the viewer's height are left for the panel.
            this.xTileContainer.MaxHeight = Math.Max(0, sv.ActualHeight - 30); //Height of the panel
        }

        private void Page_TouchUp(object sender, TouchEventArgs e)
        {
            // Restores panning if a touch ends without the tile sending "touchup".
            if (connectionscrollviewer.PanningMode == PanningMode.None)
            {
                connectionscrollviewer.PanningMode = PanningMode.Both;
            }
        }       
    }
}
