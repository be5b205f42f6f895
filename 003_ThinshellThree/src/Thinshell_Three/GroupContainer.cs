using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using CShellApp;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;
using ZalveVo;
using settings = CShellApp.settings;

namespace Thinshell_Three
{
    /// <summary>
    /// A container class for overall group's members and their settings
    /// Have group admin class, etc with logic as to be in an admin group 
    /// </summary>
    public class GroupContainer
    {
        #region Data Structures
        /// <summary>
        /// Passed to every settings object created here. Changing it affects only settings objects
        /// created afterwards.
        /// </summary>
        public bool isGALLAREX = false;
        private settings DefaultSetting;
        private settings CurrentSetting;
        private string currentGroup;
        /// <summary>
        /// The UI copy holds users and domains together in UserDomainList. gGroupList holds the
        /// same groups split into DomainList and UserList for CheckUser.
        /// </summary>
        public ObservableCollection<Group> groupListUI;
        /// <summary>
        /// groupList and groupSettingsList are parallel: index i of one belongs to index i of the
        /// other. Every add and remove must touch both.
        /// </summary>
        public List<string> groupList;
        private string profilesPath;
        private List<GroupUser> gUserList;
        private List<GroupUser> gDomainList;
        private List<Group> gGroupList;
        public List<settings> groupSettingsList;
        /// <summary>
        /// Names listed here are removed from the registry at the start of ApplyGroups. The list is
        /// not cleared here.
        /// </summary>
        public List<string> groupsToDelete;
        #endregion

        #region Constructors
        public GroupContainer()
        {
            // The trailing backslash lets a group name be appended directly, e.g. profilesPath +
            // "Sales" ends in "Profiles\\Sales".
            profilesPath = "Software\\HP\\ZalbeVio\\Profiles\\";

            //new list object for groups
            gGroupList = new List<Group>();

            //new group list for UI
            groupListUI = new ObservableCollection<Group>();
            // LoadGroups runs before groupList and groupSettingsList exist. This works because it
            // fills only groupListUI and gGroupList.
            LoadGroups();

            groupSettingsList = new List<settings>();
            groupList = new List<string>();
            groupsToDelete = new List<string>();
        }
        #endregion

        #region Check methods
        /// <summary>
        /// Checks to see if user is in admin group
        /// </summary>
        /// <returns></returns>
        public bool CheckUser()
        {

            string userName = WindowsIdentity.GetCurrent().Name.ToString();

            string machineName = Environment.MachineName;
            string[] userNameArr = userName.ToLower().Split('\\');
            string userDomain = userNameArr[0];
            string username = userNameArr[1];
            for (int i = 0; i < gGroupList.Count; i++)
            {
                // A domain account matches a group whose domain list holds its domain, ignoring
                // case and surrounding spaces.
                if (userDomain != machineName.ToLower())
                {
                    for (int j = 0; j < gGroupList[i].DomainList.Count; j++)
                    {
                        if (gGroupList[i].DomainList[j].UserName.ToLower().Trim() == userDomain.ToLower().Trim())
                        {
                            // The first matching group wins, in registry subkey order, and its
                            // settings become CurrentSetting.
                            CurrentSetting = new settings(profilesPath + gGroupList[i].GroupName, true, isGALLAREX);
                            return true;
                        }
                    }
                }
                // A local account, whose domain part equals the machine name, matches by bare user
                // name. Both sides are lowercase: stored names are lowered in LoadGroups, and
                // username comes from the lowered identity.
                if (userDomain == machineName.ToLower())
                {
                    for (int j = 0; j < gGroupList[i].UserList.Count; j++)
                    {
                        if (gGroupList[i].UserList[j].UserName == username)
                        {
                            CurrentSetting = new settings(profilesPath + gGroupList[i].GroupName, true, isGALLAREX);
                            return true;
                        }
                    }
                }
                if (userDomain != machineName.ToLower())
                {
                    ObservableCollection<GroupUser> userList = gGroupList[i].UserList;
                    for (int j = 0; j < userList.Count; j++)
                    {
                        if (userList[j].UserName.Contains('\\') && userList[j].UserName.ToLower() == userName.ToLower())
                        {
                            CurrentSetting = new settings(profilesPath + gGroupList[i].GroupName, true, isGALLAREX);
                            return true;
                        }

                    }
                }

            }
            // No match leaves CurrentSetting as it was.
            return false;
        }
        #endregion

        #region Reading/Writing from file
        /// <summary>
        /// Writes all tabs/groups to a file
        /// </summary>
        /// <param name="path"></param>
        public void WriteAllSettingsToFile(string path)
        {
            //load group settings
            foreach (Group g in gGroupList)
            {
                // This makes sure every registry group has an entry in groupSettingsList. As a
                // side effect, CurrentSetting ends on the last group.
                LoadGroupSettings(g.GroupName);
            }
            try
            {
                // This creates or overwrites the file, writing the header first. Encoding.Unicode
                // writes UTF-16 with a byte order mark, the encoding regedit expects for version
                // 5.00 files.
                File.WriteAllText(path, "Windows Registry Editor Version 5.00", Encoding.Unicode);
                for (int i = 0; i < groupSettingsList.Count; i++)
                {
                    groupSettingsList[i].GatherCurrentSettings();
                    try
                    {
                        // The group name is the last segment of RootPath, e.g.
                        // "...\\Profiles\\Sales" gives "Sales".
                        string[] stringList = groupSettingsList[i].RootPath.Split('\\');
                        string currentGroup = stringList[stringList.Length - 1];
                        for (int k = 0; k < groupListUI.Count; k++)
                        {
                            if (stringList[stringList.Length - 1] != null && string.Equals(currentGroup, groupListUI[k].GroupName, StringComparison.OrdinalIgnoreCase))
                            {
                                string userString = "";
                                string domString = "";
                                foreach (GroupUser u in groupListUI[k].UserDomainList)
                                {
                                    if (u.aType == GroupUser.accountType.user)
                                    {
                                        // Every name is followed by a comma, e.g. "alice,bob,".
                                        // LoadGroups strips the trailing comma on reading.
                                        userString += u.UserName + ",";
                                    }
                                    if (u.aType == GroupUser.accountType.domain)
                                    {
                                        domString += u.UserName + ",";
                                    }
                                }
                                // The section is named with the HKEY_LOCAL_MACHINE root, the same
                                // hive that SaveUsersToReg writes to.
                                KIniSection rootSection = groupSettingsList[i].CurrentSettings.getSection("HKEY_LOCAL_MACHINE\\" + groupSettingsList[i].RootPath);
                                rootSection.AddKeyValue("Domains", domString);
                                rootSection.AddKeyValue("Users", userString);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure for one group is shown, and that group's settings are still
                        // written below.
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                    groupSettingsList[i].WriteCurrentSettings(path);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads settings of all groups from a file
        /// </summary>
        /// <param name="path"></param>
        public void LoadFromFile(string path)
        {
            // The groups the file holds join those of the registry, with the members the file gives them.
            KRegParser file = new KRegParser();
            file.loadFileRegForm(path);
            KIniSection profiles = file.getSection("HKEY_LOCAL_MACHINE");
            foreach (string key in profilesPath.TrimEnd('\\').Split('\\'))
            {
                profiles = profiles == null ? null : profiles.GetChildSection(key);
            }
            if (profiles != null)
            {
                foreach (KIniSection group in profiles.GetAllChildSections())
                {
                    string name = group.GetSectionName();
                    groupListUI.Remove(groupListUI.FirstOrDefault(g => g.GroupName == name));
                    gGroupList.Remove(gGroupList.FirstOrDefault(g => g.GroupName == name));
                    AddGroup(name, group.GetValue("Domains"), group.GetValue("Users"));
                }
            }

            //load group settings
            foreach (Group g in gGroupList)
            {
                // Each group gets a settings entry first. Then every entry reads its part from the
                // same file.
                LoadGroupSettings(g.GroupName);
            }
            for (int i = 0; i < groupSettingsList.Count; i++)
            {
                groupSettingsList[i].LoadSettingsFile(path);
            }
        }
        #endregion

        #region Set/Get Settings
        public void setDefaultSettings(settings ds)
        {
            DefaultSetting = ds;
        }

        public settings getDefaultSettings()
        {
            return DefaultSetting;
        }

        public settings getCurrentSettings()
        {
            return CurrentSetting;
        }

        public ShellSettings getCurrentUI()
        {
            // CurrentSetting stays null until CheckUser matches or a group is loaded or added.
            // Calling this before that throws.
            return CurrentSetting.UI;
        }
        #endregion

        #region Write/Delete
        /// <summary>
        /// Writes all settings of all groups to reg
        /// </summary>
        public void ApplyGroups()
        {
            // Started with readonly, every change stays in memory: no profile, member or deletion is written.
            if (DefaultSetting.readOnly)
            {
                return;
            }
            // Deletions run first, so a group deleted and re-added under the same name is
            // recreated by the writes that follow.
            RemoveGroupsFromReg();
            foreach (settings s in groupSettingsList)
            {
                // Each profile writes the machine-wide KioskMode and Winlogon shell: all write the default's.
                s.kioskMode = DefaultSetting.kioskMode;
                s.writeToReg();
            }

            // Users and domains are written last because SaveUsersToReg opens only an existing key
            // and writes nothing if it is missing.
            foreach (Group g in groupListUI)
            {
                SaveUsersToReg(g);
            }
        }

        /// <summary>
        /// Updates the group root for settings of given groups
        /// </summary>
        /// <param name="oldGroupName"></param>
        /// <param name="newGroupName"></param>
        public void UpdateGroupRoot(string oldGroupName, string newGroupName)
        {
            // Only the first matching name is renamed, and its settings at the same index get the
            // new root. The registry key under the old name is not moved here.
            for (int i = 0; i < groupList.Count; i++)
            {
                if (groupList[i] == oldGroupName)
                {
                    groupList[i] = newGroupName;
                    groupSettingsList[i].RootPath = profilesPath + groupList[i];
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a group to the group deletion list
        /// </summary>
        /// <param name="gName"></param>
        public void AddGroupToDeleteList(string gName)
        {
            groupsToDelete.Add(gName);
            // Loading adds the group to groupList if needed, so DeleteGroups can find it there.
            LoadGroupSettings(gName);
        }

        /// <summary>
        /// Saves given group to reg
        /// </summary>
        /// <param name="g"></param>
        private void SaveUsersToReg(Group g)
        {
            try
            {
                // The key is opened writable. If it is missing, nothing is written and no key is
                // created.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(profilesPath + g.GroupName, true);
                if (rk == null) { return; }
                string usersString = "";
                string domainString = "";


                foreach (GroupUser u in g.UserDomainList)
                {
                    if (u.aType == GroupUser.accountType.user)
                    {
                        usersString += u.UserName + ",";
                    }
                    if (u.aType == GroupUser.accountType.domain)
                    {
                        domainString += u.UserName + ",";
                    }
                }
                // Both values are replaced with the full member list. A group with no members of a
                // kind gets an empty string.
                rk.SetValue("Users", usersString);
                rk.SetValue("Domains", domainString);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes all tabs/groups until they are written to reg
        /// </summary>
        public void DeleteGroups()
        {
            if (groupsToDelete != null && groupsToDelete.Count > 0)
            {
                // This removes the group's entries from both parallel lists at the same index. The
                // registry is not touched here.
                for (int i = 0; i < groupsToDelete.Count; i++)
                {
                    for (int j = 0; j < groupList.Count; j++)
                    {
                        if (groupsToDelete[i] == groupList[j])
                        {
                            groupList.RemoveAt(j);
                            groupSettingsList.RemoveAt(j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes given groups from reg
        /// </summary>
        public void RemoveGroupsFromReg()
        {
            try
            {
                foreach (string groupName in groupsToDelete)
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(profilesPath, true);
                    if (rk == null) { return; }
                    // Each name deletes its whole key tree under Profiles, including its Users and
                    // Domains values. A name with no key, such as a group added and deleted before
                    // Apply, is skipped.
                    rk.DeleteSubKeyTree(groupName, false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a new group to list and sets selected group
        /// </summary>
        /// <param name="gString"></param>
        /// <param name="newcSettings"></param>
        public void AddGroupSettings(string gString, settings newcSettings)
        {
            // The new group also becomes current. Names are appended without a duplicate check,
            // and LoadGroupSettings finds the first of any duplicates.
            currentGroup = gString;
            CurrentSetting = newcSettings;
            groupList.Add(gString);
            groupSettingsList.Add(newcSettings);
        }

        /// <summary>
        /// Adds a new group settings object to the list
        /// </summary>
        /// <param name="groupName">Name of tab/group</param>
        public void AddNewGroupSetting(string groupName)
        {
            // Unlike AddGroupSettings, this leaves currentGroup and CurrentSetting unchanged.
            groupList.Add(groupName);
            groupSettingsList.Add(new settings(profilesPath + groupName, this.CheckGroupExistsReg(groupName), isGALLAREX));
        }
        #endregion

        /// <summary>
        /// Loads existing settings object given name of group
        /// </summary>
        /// <param name="gString"></param>
        public void LoadGroupSettings(string gString)
        {
            int index = -1;
            //go through the lists to find if a tab/group exists, if it does, rewrite the currentGroup and CurretnSettings objects to the index
            for (int i = 0; i < groupList.Count; i++)
            {
                // The match is exact and case-sensitive. A group found here becomes current
                // without being reloaded from the registry.
                if (gString == groupList[i])
                {
                    index = i;
                    currentGroup = gString;
                    CurrentSetting = (groupSettingsList.ElementAt(i));
                    return;
                }
            }

            //if the group doesnt exist, load default settings
            if (index < 0)
            {
                // currentGroup is set before the settings are built because CheckGroupExistsReg
                // reads it.
                currentGroup = gString;
                AddGroupSettings(gString, new settings(profilesPath + gString, CheckGroupExistsReg(), isGALLAREX));
            }
        }

        /// <summary>
        /// Checks if a specific group exists
        /// </summary>
        /// <returns></returns>
        private bool CheckGroupExistsReg(string groupName = null)
        {
            // The key is opened read-only. Subkey names are compared with the given group, or
            // else currentGroup, exactly, case-sensitively.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(profilesPath);
            if (rk == null) { return false; }
            string[] subKeys = rk.GetSubKeyNames();
            foreach (string s in subKeys)
            {
                if (s == (groupName ?? currentGroup)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Loads groups from the registry; displays groups in the tabs, loads corresponding users
        /// </summary>
        private void LoadGroups()
        {
            // This is the same location as profilesPath, without the trailing backslash, opened
            // read-only.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\HP\\ZalbeVio\\Profiles");
            if (rk == null) { return; }
            string[] subKeys = rk.GetSubKeyNames();
            foreach (string s in subKeys)
            {
                RegistryKey rk1 = rk.OpenSubKey(s);
                if (rk1 != null)
                {
                    AddGroup(s, rk1.GetValue("Domains") as string, rk1.GetValue("Users") as string);
                }
            }
        }

        /// <summary>
        /// Adds a group, with its members as stored in Domains and Users, to both group lists.
        /// </summary>
        private void AddGroup(string groupName, string domains, string users)
        {
            List<GroupUser> domainList = new List<GroupUser>();
            // A missing value and a non-string value both count as no members.
            if (!string.IsNullOrEmpty(domains))
            {
                // Names are lowercased and trailing commas dropped, e.g. "Corp,Lab," gives
                // "corp" and "lab". An inner empty item, as in "a,,b", stays as an empty
                // entry.
                string x = domains.ToLower().TrimEnd(',');
                string[] strArr = x.Split(',');
                int count = strArr.Length;
                for (int v = 0; v < count; v++)
                {
                    domainList.Add(new GroupUser(strArr[v], GroupUser.accountType.domain));
                }
            }
            List<GroupUser> userList = new List<GroupUser>();
            if (!string.IsNullOrEmpty(users))
            {
                string y = users.ToLower().TrimEnd(',');
                string[] strArr = y.Split(',');
                int count = strArr.Length;
                for (int va = 0; va < count; va++)
                {
                    userList.Add(new GroupUser(strArr[va], GroupUser.accountType.user));
                }
            }
            //combine domain and user lists
            List<GroupUser> comboList = new List<GroupUser>(domainList);
            comboList.AddRange(userList);

            //Do groups for UI
            ObservableCollection<GroupUser> gcombo = new ObservableCollection<GroupUser>(comboList);
            if (domainList.Count() > 0 || userList.Count() > 0)
            {
                Group gUI = new Group()
                {
                    GroupName = groupName,
                    OldGroupName = groupName,
                    UserDomainList = gcombo
                };

                groupListUI.Add(gUI);
            }
            else
            {
                // A group without members keeps Group's default UserDomainList.
                Group gUI = new Group()
                {
                    GroupName = groupName,
                    OldGroupName = groupName
                };

                groupListUI.Add(gUI);
            }

            //Do teh groups for admin purposes
            Group g = new Group()
            {
                GroupName = groupName,
                OldGroupName = groupName,
                DomainList = new ObservableCollection<GroupUser>(domainList),
                UserList = new ObservableCollection<GroupUser>(userList),
            };
            // The admin copy and the UI copy are separate collections holding the same
            // GroupUser objects.
            gGroupList.Add(g);
        }
    }
}
