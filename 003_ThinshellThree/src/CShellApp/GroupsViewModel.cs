/*
 * Holds the bindable data for user groups: a GroupViewModel exposes a replaceable collection of
 * Group objects, each Group owns three collections of GroupUser entries, and all three classes
 * implement INotifyPropertyChanged so that setting a property announces the change by name to any
 * attached listener. Changes inside the collections are reported by ObservableCollection itself,
 * while the property setters cover scalar state such as names, account type and the editable and
 * selected flags. Each object notifies only its own subscribers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CShellApp
{
    // A group has a list of users, and a list of domains
    public class Group : INotifyPropertyChanged
    {
        private bool _editable;
        private bool _groupSelected;
        private string _groupName;
        private string _oldGroupName;

        /// <summary>
        /// These are public fields, not properties, so assigning a new collection raises no
        /// PropertyChanged; only additions and removals inside an existing collection are
        /// announced.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GroupUser> UserList;
        public System.Collections.ObjectModel.ObservableCollection<GroupUser> DomainList;
        public System.Collections.ObjectModel.ObservableCollection<GroupUser> UserDomainList; // used for a combined list

        /// <summary>
        /// GroupName and OldGroupName stay null here, and Editable and GroupSelected keep their
        /// default of false; only the three lists are created.
        /// </summary>
        public Group() {
            UserList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();
            DomainList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();
            UserDomainList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();

        }

        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; NotifyPropertyChanged("Editable"); }
        }

        public bool GroupSelected
        {
            get { return _groupSelected; }
            set { _groupSelected = value; NotifyPropertyChanged("GroupSelected"); }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; NotifyPropertyChanged("GroupName"); }
        }

        public string OldGroupName
        {
            get { return _oldGroupName; }
            set { _oldGroupName = value; NotifyPropertyChanged("OldGroupName"); }
        }

        /// <summary>
        /// Both names start equal, so they differ only after one is set on its own. The setters run
        /// before any handler can be attached, so no notification fires here.
        /// </summary>
        public Group(string gName)
        {
            GroupName = gName;
            OldGroupName = gName;

            UserList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();
            DomainList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();
            UserDomainList = new System.Collections.ObjectModel.ObservableCollection<GroupUser>();
            Editable = false;
            GroupSelected = false;

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached. The string passed must match the
        /// property name exactly, or bound listeners will not refresh.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }

    // Each user has a name and a domain/local flag
    public class GroupUser : INotifyPropertyChanged
    {
        private string _oldUserName;
        public string OldUserName
        {
            get { return _oldUserName; }
            set { _oldUserName = value; NotifyPropertyChanged("OldUserName"); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; NotifyPropertyChanged("UserName"); }
        }

        private bool _editable;
        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; NotifyPropertyChanged("Editable"); }
        }

        /// <summary>
        /// When no type is passed to a constructor, aType keeps the first value, user.
        /// </summary>
        public enum accountType { user, domain }

        private accountType _aType;
        public accountType aType
        {
            get { return _aType; }
            set { _aType = value; NotifyPropertyChanged("aType"); }
        }

        public GroupUser() { }

        /// <summary>
        /// Editable is set to false explicitly, which is already its default.
        /// </summary>
        public GroupUser(string name) {
            UserName = name;
            OldUserName = name;
            Editable = false;
        }

        /// <summary>
        /// Editable is not set here and stays false by default.
        /// </summary>
        public GroupUser(string name, accountType aT)
        {
            UserName = name;
            OldUserName = name;
            aType = aT;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }


    class GroupViewModel : INotifyPropertyChanged
    {
        private System.Collections.ObjectModel.ObservableCollection<Group> _groupList;

        public GroupViewModel() {
        }

        /// <summary>
        /// Null until assigned, because the constructor creates no collection. Assigning replaces
        /// the whole list and raises a notification.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Group> GroupList
        {
            get { return _groupList;  }
            set { _groupList = value; NotifyPropertyChanged("GroupList"); }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


    }


}
