/*
 * Lets the user tick which users are assigned to one connection. On load, the window takes its
 * DataContext as a settings object and copies that object's users into a local observable list
 * that the list view shows. It clears every tick, then ticks each user whose name is in the
 * connection's list. Adding or deleting a user changes both the settings list and the local copy
 * and marks the settings as edited. Saving rebuilds the connection's list from the ticked users,
 * raises SaveUser and closes the window. Other methods read and write users and assignments
 * directly under HKEY_LOCAL_MACHINE.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace ZalveVo
{
    /// <summary>
    /// Interaction logic for AssignProfileWindow.xaml
    /// </summary>
    public partial class AssignProfileWindow : Window
    {
        /// <summary>
        /// Local list of the settings' users that the list view shows; it stays null until
        /// Window_Loaded runs.
        /// </summary>
        private ObservableCollection<User> userCollection;
        private Connection myConnection;
        private string myType;
        /// <summary>
        /// Settings object taken from DataContext on load; user additions and deletions are written
        /// to its user list as well.
        /// </summary>
        private settings asswinsettings;


        /// <summary>
        /// Only stores the connection. The user lists are built later in Window_Loaded, because
        /// DataContext is read there and not here.
        /// </summary>
        public AssignProfileWindow(Connection handleConnection)
        {
            this.InitializeComponent();

            try
            {
                myConnection = handleConnection;
            }
            catch (Exception e) { }


        }
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                asswinsettings = (settings)DataContext;

                //create user collection and bind to Listview
                userCollection = new ObservableCollection<User>(asswinsettings.UserCollection);
                // The list view resolves its bindings against this window, not against the
                // settings object.
                listViewUsers.DataContext = this;
                //Set all users to be unselected
                foreach (User users in UserCollection)
                {
                    // The local list holds the same User objects as the settings list, so clearing
                    // ticks here clears them there too. This keeps ticks from another connection
                    // out of this one.
                    users.assignConnection = false;
                }
                //Assign users
                //Load the assignment into the UI
                UserAssignment();

            }
            catch (Exception newex) { }
        }
        #region User Assignment
        //Assign the correct users to the listview
        private void UserAssignment()
        {
            try
            {
                // Compares every user with every name in the connection's list. A name with no
                // matching user is ignored and never appears in the list view.
                foreach (User users in userCollection)
                {
                    // The names are loaded lower-cased, so the match ignores case; duplicate names in
                    // the connection list just set the tick again.
                    for (int i = 0; i < myConnection.UserCollection.Count(); i++)
                    {
                        if (string.Equals(users.userName, myConnection.UserCollection[i], StringComparison.OrdinalIgnoreCase))
                        {
                            users.assignConnection = true;
                        }
                    }
                }
            }
            catch (Exception e) { }
        }
        #endregion


        #region Save
        //Save Assignment for Users
        private void Save()
        {
            try
            {
                //Clear the users assigned
                //This will auto update the Treeview.
                if (myConnection.UserCollection != null)
                {
                    myConnection.UserCollection.Clear();
                }

                //Resave the checked users
                foreach (User users in userCollection)
                {
                    if (users.assignConnection)
                    {
                        myConnection.UserCollection.Add(users.userName);
                    }
                }
            }
            catch (Exception e) { }
        }

        #endregion

        #region User and group object
        /// <summary>
        /// Expose the user and group collection for inspection when saving
        /// </summary>
        public ObservableCollection<User> UserCollection
        {
            get { return userCollection; }
        }
        #endregion

        #region Save Event to return objects
        /// <summary>
        /// Bubbling routed event registered as "SaveUser", raised when the assignment is saved.
        /// </summary>
        public static readonly RoutedEvent UserSaveEvent = EventManager.RegisterRoutedEvent(
            "SaveUser", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssignProfileWindow));
        /// <summary>
        /// Lets handlers be attached with += or in XAML; they are stored in the window's
        /// routed-event handler store.
        /// </summary>
        public event RoutedEventHandler SaveUser
        {
            add { AddHandler(UserSaveEvent, value); }
            remove { RemoveHandler(UserSaveEvent, value); }
        }



        #endregion

        #region Event Handles
        #region All and Group checks

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {

        }


        #endregion

        /// <summary>
        /// The connection's list is rebuilt before the event is raised, so handlers already see the
        /// saved assignment. Close comes last.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Save();
            RaiseEvent(new RoutedEventArgs(UserSaveEvent));
            Close();
        }

        /// <summary>
        /// Closing here leaves the connection's list unchanged. Ticks changed in the dialog still
        /// stay on the shared User objects, and any additions or deletions have already gone to the
        /// settings.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Users

        #region Creation

        /// <summary>
        /// An empty or null text box does nothing. The duplicate check compares names exactly, so
        /// names that differ only in case count as different users. A new user starts ticked.
        /// </summary>
        private void AddUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool exists = false;
                //Check for user being empty and exists already
                if (addUserTextBox.Text != null && addUserTextBox.Text != "")
                {
                    User addingUser = new User()
                    {
                        userName = addUserTextBox.Text,
                        assignConnection = true
                    };
                    //check the list of users
                    foreach (User users in asswinsettings.UserCollection)
                    {
                        if (users.userName == addingUser.userName)
                        {
                            exists = true;
                            break;
                        }
                    }
                    //The user needs to be created.

                    if (exists == false)
                    {
                        // Both lists are updated because the local list is a separate collection;
                        // adding only to the settings list would not show the user here.
                        asswinsettings.UserCollection.Add(addingUser);
                        UserCollection.Add(addingUser);
                        asswinsettings.usersEdited = true;
                    }

                }


            }
            catch (Exception newex) { }
        }
        #endregion

        #region Deletion
        /// <summary>
        /// The user to remove is the DataContext of the clicked button, which is its row. The
        /// connection's list changes only at Save, and a deleted user is left out then because it
        /// is no longer in the local list.
        /// </summary>
        private void DeleteUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(Thinshell_Three.Properties.Resources.Error_DeleteUserGroups,
                       Thinshell_Three.Properties.Resources.Error_Deleting
                       , MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    Button deletebutton = sender as Button;
                    User deleteUser = deletebutton.DataContext as User;
                    asswinsettings.UserCollection.Remove(deleteUser);
                    UserCollection.Remove(deleteUser);
                    asswinsettings.usersEdited = true;
                }
            }
            catch (Exception newex) { }
        }

        #endregion

        #region Gui --> Save
        private bool AddUser(string user)
        {
            if (user.Contains("\\"))
            {
                user = user.Replace("\\", "|");
            }
            string keyPath = @"Software\IXVEVO\CynoTec\Users\";

            // make the reg string by combining the members
            RegistryKey groupkey = Registry.LocalMachine.OpenSubKey(keyPath, true);
            // keyPath already ends in a backslash, so this builds a double separator before
            // the user name.
            string ReqString = keyPath + "\\" + user;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ReqString, true))
            {
                if (rk == null)
                {
                    // Opps: bad key, make it.
                    groupkey.CreateSubKey(user);
                    return true;
                }
                else
                {
                    MessageBox.Show(Thinshell_Three.Properties.Resources.Error_UserAlreadyExists);
                    return false;
                }

            }
        }

        #endregion

        #region Check for User
        /// <summary>
        /// Does the same lookup as AddUser but without replacing backslashes or showing a message.
        /// It creates the user's key when it is missing and returns quietly otherwise.
        /// </summary>
        private void checkUserName(string user)
        {
            string keyPath = @"Software\IXVEVO\CynoTec\Users\";

            // make the reg string by combining the members
            RegistryKey groupkey = Registry.LocalMachine.OpenSubKey(keyPath, true);
            string ReqString = keyPath + "\\" + user;
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(ReqString, true))
            {
                if (rk == null)
                {
                    // Opps: bad key, make it.
                    groupkey.CreateSubKey(user);
                }
                else
                {
                    return;
                }

            }
        }
        #endregion
        #endregion

        #endregion

        #region Connection Assignments

        /// <summary>
        /// Stores the ticked names as one comma-joined string value, UserAssignment, on the
        /// connection's key under its type. The result has a trailing comma, so ticked a and b give
        /// "a,b,".
        /// </summary>
        private void SaveOLD(string handledType, string handledConnection)
        {
            string keyPath = @"Software\IXVEVO\CynoTec\connections\" + handledType;
            RegistryKey rsubkey = Registry.LocalMachine.OpenSubKey(keyPath + "\\" + handledConnection, true);
            string usersAssigned = "";
            foreach (User users in userCollection)
            {
                if (users.assignConnection)
                {
                    usersAssigned = usersAssigned + users.userName + ",";
                }
            }

            rsubkey.SetValue("UserAssignment", usersAssigned);



        }

        #endregion

        #region Assignments
        /// <summary>
        /// Reads that value back and splits it on commas; the trailing comma leaves an empty last
        /// entry that matches no user. Matching here is case-sensitive. A missing key or value
        /// throws inside the try and leaves every tick as it was.
        /// </summary>
        private void UserAssignmentOLD(string handledType, string handledConnection)
        {
            string keyPath = @"Software\IXVEVO\CynoTec\connections\" + handledType;
            RegistryKey rsubkey = Registry.LocalMachine.OpenSubKey(keyPath + "\\" + handledConnection);

            try
            {
                string[] users = (rsubkey.GetValue("UserAssignment") as string).Split(',');
                foreach (User user in userCollection)
                {
                    for (int i = 0; i < users.Count(); i++)
                    {
                        if (user.userName == users[i])
                        {
                            user.assignConnection = true;
                        }
                    }
                }
            }
            catch (Exception e) { }
        }
        #endregion
        /// <summary>
        /// Adds one unticked user for each subkey of the Users key and turns '|' back into a
        /// backslash. It appends to UserCollection, so it needs the list that Window_Loaded
        /// creates.
        /// </summary>
        private void LoadUsersFromReg()
        {
            string keyPath = @"Software\IXVEVO\CynoTec\Users\";

            RegistryKey userskey = Registry.LocalMachine.OpenSubKey(keyPath);
            string[] users = userskey.GetSubKeyNames();
            for (int i = 0; i < users.Count(); i++)
            {
                if (users[i].Contains("|"))
                {
                    users[i] = users[i].Replace("|", "\\");
                }
                UserCollection.Add(new User() { userName = users[i], assignConnection = false });
            }

        }








    }


}
