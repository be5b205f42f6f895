using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CShellApp;

namespace Thinshell_Three {

    /// <summary>
    /// ProfileAssignWindow manages the assigned applications profiles and the allowed OS users (groups) for the client
    /// </summary>
    public partial class ProfileAssignWindow : Window, INotifyPropertyChanged {
        public settings proSettings;
        public Group currentGroup
        {
            get { return _currentGroup; }
            set
            { 
               _currentGroup = value; 
                NotifyPropertyChanged("currentGroup");
            }
        }
        ObservableCollection<Group> groupCollection;
        GroupViewModel groupViewModel;
        ObservableCollection<String> userCollection;
        UserViewModel userViewModel;
        Group editGroup;
        private Group _currentGroup;
        public bool defaultSelected;
        GroupContainer profileGroupContainer;  //the profile group container that holds the group list
        ContentPresenter itemcontainer;   //the container for materializing the button controls, we need this data field to bring the selected group into view

        /// <summary>
        /// processes to handle the virtual keyboard
        /// </summary>
        private System.Diagnostics.Process vkProcess;
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private string msVirtualKeyboardPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Microsoft shared\\ink\\tabtip.exe");

        /// <summary>
        /// WindowStartupLocation is Manual in the XAML, so the Top and Left given here are used as
        /// they are.
        /// </summary>
        public ProfileAssignWindow(Point location) {
            InitializeComponent();
            Top = location.Y;
            Left = location.X;
        }

        /// <summary>
        /// Initialize the window position and the profile group container
        /// </summary>
        /// <param name="location">The location or poistion of the window when its being opened</param>
        /// <param name="gc">Profile GroupContainer</param>
        public ProfileAssignWindow(Point location, GroupContainer gc) {
            InitializeComponent();
            Top = location.Y;
            Left = location.X;
            profileGroupContainer = gc;        
        }

        /// <summary>
        /// Load the profiles from the profile group container
        /// </summary>
        private void LoadProfiles() {
            try {
                // This only binds the groups when DataContext is already non-null. Window_Loaded
                // sets DataContext = this before calling this. Any exception leaves
                // groupViewModel as it was.
                if (DataContext != null) {
                    groupViewModel = new GroupViewModel();
                    groupViewModel.GroupList = profileGroupContainer.groupListUI;
                    groupContainerControl.DataContext = groupViewModel;
                    groupContainerControl.ItemsSource = groupViewModel.GroupList;
                }            
            } catch (Exception) {
                //do nothing
            }
        }

        /// <summary>
        /// handledGroup must not be null. Every caller passes currentGroup, so the user list shown
        /// always belongs to the current group.
        /// </summary>
        private void LoadUsers(Group handledGroup) {
            userContainerControl.DataContext = handledGroup ;
            userContainerControl.ItemsSource = handledGroup.UserDomainList;
        }

        //Initialization event handler if user wants to change the profile assignment that has already been set before 
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                // LoadProfiles has to run before the loop below, because the loop reads
                // groupViewModel.
                DataContext = this;
                LoadProfiles();
                UserAssignDockPanel.Visibility = Visibility.Hidden ; //Initialize the visibility of UserAssignDockPanel as hidden
                // Every group leaves edit mode here. If several groups are marked selected,
                // currentGroup ends up as the last of them.
                foreach (Group gp in groupViewModel.GroupList) {
                    gp.Editable = false;                    
                    //Initialize the UserAssignDockPanel's visibility and the user list of the selected group
                    if (gp.GroupSelected) {
                        UserAssignDockPanel.Visibility = Visibility.Visible;
                        currentGroup = gp;
                        LoadUsers(currentGroup);
                    }                    
                }
                // ContainerFromItem returns null while no container has been generated for the
                // item. In that case no scrolling happens.
                itemcontainer = groupContainerControl.ItemContainerGenerator.ContainerFromItem(currentGroup) as ContentPresenter;
                //direct to the first selected object, which is the one was selected when you left configuration
                if (itemcontainer != null) {
                    itemcontainer.BringIntoView();
                }
            } catch (Exception ) {
                //do nothing
            }          
        }

        //Default button event handler 
        private void DefaultGroup_Click(object sender, RoutedEventArgs e) {
            DefaultGroupAction();            
        }

        /// <summary>
        /// Action if user click on the default button
        /// </summary>
        private void DefaultGroupAction()
        { 
            //Initialize all the group's select variable and user list visibility
            foreach (Group gp in groupViewModel.GroupList) {
                gp.GroupSelected = false;
            }
            UserAssignDockPanel.Visibility = Visibility.Hidden;
        }

        //Group button event handler, with this click, you can change currentGroup object to a differenct button
        private void Group_Click(object sender, RoutedEventArgs e) {
            try {
                // The template's Button has the row's Group as its DataContext. If the cast fails,
                // the click is dropped.
                currentGroup = (Group)((sender as Button).DataContext);
                GroupClickAction();
            } catch    (Exception ) {
                return;
            }
        }
        /// <summary>
        ///Perform actions if group button is clicked
        /// </summary>
        private void GroupClickAction()
        { 
            GroupSelection(currentGroup);
            LoadUsers(currentGroup);
        }

        /// <summary>
        /// Group button event handler is triggered if a group button is selected
        /// </summary>
        /// <param name="handledGroup">group object in the ItemControl</param>
        private void GroupSelection(Group handledGroup) {
            // This compares by reference and clears every other group, so at most one group stays
            // selected. That is the group Done checks for.
            for (int i = 0; i < groupViewModel.GroupList.Count; i++)
            {
                if (groupViewModel.GroupList[i] == handledGroup) {
                    handledGroup.GroupSelected = true;
                }
                else {
                    groupViewModel.GroupList[i].GroupSelected = false;
                }
            }
            UserAssignDockPanel.Visibility = Visibility.Visible;
        }

        //Add user button event handler to add a username into the user list of the current group
        private void AddUserButton_Click(object sender, RoutedEventArgs e) {
            AddUserAction();
        }

        /// <summary>
        /// Perform group handling action if the group is selected
        /// </summary>
        private void AddUserAction() { 
            try {
                bool haveSameName = false;
                if (UserTextBox != null) { //this is to add the user into a user list by pressing the textbox
                    if (UserTextBox.Text.Trim() != "") { 
                        //to check if the username or domainname already exists, cannot have the exact same username or domainname                    
                        if (DomainRadio.IsChecked == true) {
                            for (int j = 0; j < currentGroup.UserDomainList.Count(); j++) {
                                if ((UserTextBox.Text.Trim().ToLower() == currentGroup.UserDomainList[j].OldUserName.Trim().ToLower())
                                    && (currentGroup.UserDomainList[j].aType == GroupUser.accountType.domain)) {
                                    haveSameName = true;
                                    break;
                                }
                            }
                        }
                        if (UserRadio.IsChecked == true) {
                            for (int j = 0; j < currentGroup.UserDomainList.Count(); j++) {
                                if ((UserTextBox.Text.Trim().ToLower() == currentGroup.UserDomainList[j].OldUserName.Trim().ToLower())
                                   && (currentGroup.UserDomainList[j].aType == GroupUser.accountType.user)) {
                                    haveSameName = true;
                                    break;
                                }
                            }
                        }
                        //if no duplicate user name on this list, add it to the current profile group object, according to the user type
                        if (!haveSameName) {
                            if (UserRadio.IsChecked == true) {
                                // The stored name is the trimmed text.
                                currentGroup.UserDomainList.Add(new GroupUser(UserTextBox.Text.Trim(), GroupUser.accountType.user));
                            }
                            else if (DomainRadio.IsChecked == true)
                            {
                                currentGroup.UserDomainList.Add(new GroupUser(UserTextBox.Text.Trim(), GroupUser.accountType.domain));
                            }
                            // The box is cleared only after an add, so a duplicate name stays in
                            // it.
                            UserTextBox.Text = "";
                        }
                    }
                }
            }catch(Exception ) {
                //do nothing
            }
            // Focus goes back to the box even after an exception, so another name can be typed.
            UserTextBox.Focus();
        }

        //Remove the group button event handler
        private void RemoveGroupButton_Click(object sender, RoutedEventArgs e) {
            try {
                //Remove the whole group object including all its data field and user list
                MessageBoxResult isRemove = System.Windows.MessageBox.Show(Properties.Resources.Error_Perm_deleteGroup,
                    Properties.Resources.Error_Deleting, MessageBoxButton.YesNo);
                if (isRemove == MessageBoxResult.Yes) {
                    // e.OriginalSource is the row's X button, and its DataContext is the row's
                    // Group. The name is recorded in groupsToDelete before the group leaves the
                    // list.
                    Group selectedGroup = ((Button)e.OriginalSource).DataContext as Group;
                    profileGroupContainer.groupsToDelete.Add(selectedGroup.GroupName);
                    groupViewModel.GroupList.Remove(((Button)e.OriginalSource).DataContext as Group);
                    // Removing the current group clears all selection, hides the user panel and
                    // sets currentGroup to null. Removing any other group keeps the current one.
                    if (currentGroup == selectedGroup) {
                        DefaultGroupAction();
                        currentGroup = null;
                    }
                }
            } catch (Exception ) {
                //do nothing
            }
        }

        //Remove the user button event handler
        private void RemoveUserButton_Click(object sender, RoutedEventArgs e) {
            try {
                MessageBoxResult isRemove = System.Windows.MessageBox.Show(Properties.Resources.Error_Perm_deleteUser,
                   Properties.Resources.Error_Deleting, MessageBoxButton.YesNo);
                if (isRemove == MessageBoxResult.Yes) {
                    // The row's DataContext is the GroupUser shown in currentGroup's list.
                    currentGroup.UserDomainList.Remove(((Button)e.OriginalSource).DataContext as GroupUser);
                }
            } catch (Exception ) {
                //do nothing
            }      
        }

        //Edited textbox leave event handler after editing the group name
        private void EditGroupTextBoxLostFocus(object sender, RoutedEventArgs e) {
             // Because the binding uses PropertyChanged, GroupName already holds the typed text.
             // OldGroupName is the last committed name.
             Group editGroup = ((e.OriginalSource) as TextBox).DataContext as Group;
            // A change only in letter case or outer spaces counts as unchanged. Then nothing is
            // committed and OldGroupName stays as it was.
            if (editGroup.GroupName.Trim().ToLower() != editGroup.OldGroupName.Trim().ToLower()) {
                bool haveSameName = false;
                // The new name is checked against the committed names of all groups. The edited
                // group's own entry cannot match, since its old name differs from the new one
                // here.
                for (int i = 0; i < groupViewModel.GroupList.Count; i++) {
                    if (groupViewModel.GroupList[i].OldGroupName.Trim().ToLower() == editGroup.GroupName.Trim().ToLower()) {
                        haveSameName = true;
                        break;
                    }
                }
                if (!haveSameName) {
                    // Both calls need the old name, so they run before OldGroupName is
                    // overwritten. For example, renaming A to B adds A to the delete list and
                    // calls UpdateGroupRoot("A", "B").
                    profileGroupContainer.AddGroupToDeleteList(editGroup.OldGroupName);
                    profileGroupContainer.UpdateGroupRoot(editGroup.OldGroupName, editGroup.GroupName);       
                    editGroup.OldGroupName = editGroup.GroupName;
                } else {
                    // On a clash the text reverts to the last committed name.
                    editGroup.GroupName = editGroup.OldGroupName;
                }
            }
            ((e.OriginalSource) as TextBox).CaretIndex = 0;
            // Clearing Editable lets the template trigger swap the text box back to the group
            // button.
            editGroup.Editable = false;
        }

        //Edit button event handler to turn sigle item into textbox that user is able to input
        private void EditGroupButton_Click(object sender, RoutedEventArgs e) {
            Group editGroup = ((e.OriginalSource) as Button).DataContext as Group;
            // Editable is set before Focus so the trigger has already shown the text box. A
            // collapsed box cannot take focus.
            editGroup.Editable = true;
            try {
                // In the template, Tag is bound to this row's EditGroupTextBox.
                TextBox tb = (sender as Button).Tag as TextBox;
                if (tb != null) {
                    tb.Focus();
                    // The caret goes to the end so that typing appends to the name.
                    tb.CaretIndex = tb.Text.Length;
                }
            }catch{
                //do nothing
            }
        }

        //Edited textbox leave event handler after editing the user name
        private void EditUserTextBoxLostFocus(object sender, RoutedEventArgs e) {
            // Tag holds the row's AccountTypeLabel, whose text the template sets to "D" for domain
            // accounts and "U" otherwise.
            GroupUser editUser = ((e.OriginalSource) as TextBox).DataContext as GroupUser;
            Label accountTypeLabel = (sender as TextBox).Tag as Label;
            if (editUser.UserName.Trim().ToLower() != editUser.OldUserName.Trim().ToLower()) {
                bool haveSameName = false;
                for (int j = 0; j < currentGroup.UserDomainList.Count(); j++) {
                    // Only a committed name of the same account type counts as a clash, compared
                    // trimmed and case-insensitively.
                    if (accountTypeLabel.Content.ToString()=="D" && 
                        (currentGroup.UserDomainList[j].OldUserName.Trim().ToLower() == editUser.UserName.Trim().ToLower())
                            && (currentGroup.UserDomainList[j].aType == GroupUser.accountType.domain)) {
                        haveSameName = true;
                        break;
                    }   else if (accountTypeLabel.Content.ToString()=="U" && 
                            (currentGroup.UserDomainList[j].OldUserName.Trim().ToLower() == editUser.UserName.Trim().ToLower())
                                && (currentGroup.UserDomainList[j].aType == GroupUser.accountType.user)) {
                            haveSameName = true;
                            break;
                        }       
                }
                if(!haveSameName) {
                    // On success the new name is committed; on a clash it reverts to the last
                    // committed name.
                    editUser.OldUserName = editUser.UserName;
                }else {
                    editUser.UserName = editUser.OldUserName;
                }
            }
            ((e.OriginalSource) as TextBox).CaretIndex = 0;
            editUser.Editable = false;
        }

        //User edit button event handler
        private void EditUserButton_Click(object sender, RoutedEventArgs e) {
            GroupUser editUser = ((e.OriginalSource) as Button).DataContext as GroupUser;
            // As for groups, Editable is set before Focus so the text box is visible when it takes
            // focus.
            editUser.Editable = true;
            try {
                TextBox tb = (sender as Button).Tag as TextBox;
                if (tb != null) {
                    tb.Focus();
                    tb.CaretIndex = tb.Text.Length;
                }
            } catch {
                //do nothing
            }
        }

        //Add group button event handler, this event handler adds a group to the group list
        private void AddGroupButton_Click(object sender, RoutedEventArgs e) {
            AddGroupAction();
        }

        /// <summary>
        /// Perform the Group add action if the add button is clicked
        /// </summary>
        private void AddGroupAction()
        { 
            // Duplicates are checked against each group's current GroupName, trimmed and
            // lower-cased. The new Group, however, takes the text exactly as typed.
            bool haveSameName = false;
            if (GroupTextBox != null) { 
                if (GroupTextBox.Text.Trim() != "") {
                    for (int i = 0; i < groupViewModel.GroupList.Count; i++) {
                        if (groupViewModel.GroupList[i].GroupName.Trim().ToLower()  == GroupTextBox.Text.Trim().ToLower()) {
                            haveSameName = true;
                            break;
                        }
                    }
                    if (!haveSameName) {
                        Group newGroup = new Group(GroupTextBox.Text);
                        groupViewModel.GroupList.Add(newGroup);
                        // The group is added to the list and registered with the container before
                        // it becomes the selected group.
                        profileGroupContainer.AddNewGroupSetting(newGroup.GroupName);
                        GroupTextBox.Text = "";
                        currentGroup = newGroup;
                        GroupSelection(currentGroup);
                        LoadUsers(currentGroup);
                        // Right after Add the container may not be generated yet.
                        // ContainerFromItem then returns null and the list does not scroll.
                        itemcontainer = groupContainerControl.ItemContainerGenerator.ContainerFromItem(currentGroup) as ContentPresenter;
                        //to bring the new group into view
                        if (itemcontainer != null) {
                            itemcontainer.BringIntoView();
                        }
                    }
                }
            }
            GroupTextBox.Focus();
        }

        // Done button event handler to store the group settings that are assigned
        // One of the group buttons must be set to true, otherwise DialogResult is false, currently only allow single selection
        private void DoneButton_Click(object sender, RoutedEventArgs e) {
            // DialogResult is true only when some group is selected, so after Default it is false.
            // On a window shown with ShowDialog, setting DialogResult also closes it.
            bool atLeastOneSelection = false;
            foreach (Group gp in groupViewModel.GroupList) {

                if (gp.GroupSelected) {
                    DialogResult = true;
                    atLeastOneSelection = true;
                    break;
                }                
            }
            if(!atLeastOneSelection) {
                DialogResult = false;
            }
            this.Close();
        }

        /// <summary>
        /// INotifyPropertyChanaged Interface implementation for PropertyChangedEventHandler and NotifyPropertyChanged method for PropertyChangedEventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //KeyDown event handler to leave the group edit mode after Enter key is pressed
        private void GroupKeyDownHandler(object sender, KeyEventArgs e) {
            // Enter only leaves edit mode. Committing or reverting the name is left to
            // EditGroupTextBoxLostFocus.
            if (e.Key == Key.Return) {
                TextBox tbox = sender as TextBox;
                ((Group)tbox.DataContext).Editable = false;
            }
        }

        //KeyDown event handler to add a group to the user group after Enter key is pressed
        private void AddGroupKeyDownHandler(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                AddGroupAction();
                 
            }
        }

        //KeyDown event handler to add a user to the list after Enter key is pressed
        private void AddUserKeyDownHandler(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                AddUserAction();            
            }
        }

        //KeyDown event handler to leave the user edit mode after Enter key is pressed
        private void UserKeyDownHandler(object sender, KeyEventArgs e) {
            // Enter only leaves edit mode. Committing or reverting the name is left to
            // EditUserTextBoxLostFocus.
            if (e.Key == Key.Return) {
                TextBox tbox = sender as TextBox;
                ((GroupUser)tbox.DataContext).Editable = false;

            }
        }

        /// <summary>
        /// PreviewTextInput event handler to pass in the input text for restricting input string
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // IsTextAllowed returns true when the input contains a listed character, and Handled =
            // true then drops it. For example, "a" goes through and "/" is blocked.
            e.Handled = IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text) {
            // The pattern matches only non-empty text that contains none of / \ [ ] : ; | = , + *
            // ? < >. The result is negated.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[^\\/\\\\\\[\\]\\:\\;\\|\\=\\,\\+\\*\\?\\<\\>]+$"); //regex to negate matching chars
            return !regex.IsMatch(text);
        }

        private void UserTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = IsUserTextAllowed(e.Text);
        }

        private static bool IsUserTextAllowed(string text) {
            // This is the same list without the backslash, so a name like Domain\Username can be
            // typed.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[^\\/\\[\\]\\:\\;\\|\\=\\,\\+\\*\\?\\<\\>]+$"); //regex to negate matching chars
            return !regex.IsMatch(text);
        }

        //Radio button event handlers for changing the Text Hint
        private void UserRadio_Checked_1(object sender, RoutedEventArgs e) {
            // The hint is visible only while UserTextBox is empty, through the style trigger in
            // the XAML.
            UserTextBoxHint.Text ="LocalUser or Domain\\Username";
        }

        private void DomainRadio_Checked_1(object sender, RoutedEventArgs e) {
            UserTextBoxHint.Text = "YourDomain";
        }
        /// <summary>
        /// Show the virtual keyboard if the textbox is being touched
        /// </summary>
        private void VirtualKeyboardOnTouch()
        {
            // One Process object is reused across touches. Nothing starts when tabtip.exe is
            // missing, and start errors are swallowed.
            try {
                try {
                    if (vkProcess == null) {
                        vkProcess = new System.Diagnostics.Process();
                    }
                    if (vkProcess != null && System.IO.File.Exists(msVirtualKeyboardPath)) {
                        vkProcess.StartInfo.FileName = msVirtualKeyboardPath;
                        vkProcess.Start();
                    }
                } catch {
                    // Just cath the error
                }
            } catch (Exception ) {
                //do nothing
            }
        }

        /// <summary>
        /// Hide the virtual keyboard if the textbox loses the focus
        /// </summary>
        private void VirtualKeyboardOffTouch() {
            try {
                // The process is killed, closed and reset to null, so the next touch creates a new
                // Process object.
                if (vkProcess != null && !vkProcess.HasExited)
                {
                    vkProcess.Kill();
                    vkProcess.Close();
                    vkProcess = null;
                }
            } catch {
                //Just catch the error
            }
            try {
                // The keyboard window is also looked up by class name, so a window not tracked by
                // vkProcess gets the message too.
                IntPtr ipWnd = FindWindow("IPTip_Main_Window", null);
                if (ipWnd != IntPtr.Zero) {
                    PostMessage(ipWnd, 0x112, new IntPtr(0xF060), IntPtr.Zero);
                }
            } catch {
                //Just catch the error
            }
        }

        private void GroupTextBox_TouchDown(object sender, TouchEventArgs e) {
            VirtualKeyboardOnTouch();
            // The touch is left unhandled so it still reaches the text box's own handling.
            e.Handled = false;
        }

        private void GroupTextBox_LostFocus(object sender, RoutedEventArgs e) {
            VirtualKeyboardOffTouch();
        }

        private void UserTextBox_TouchDown(object sender, TouchEventArgs e) {
            VirtualKeyboardOnTouch();
            e.Handled = false;
        }

        private void UserTextBox_LostFocus(object sender, RoutedEventArgs e) {
            VirtualKeyboardOffTouch();
        }
    }
}
