using System.Linq;
using CShellApp;
using Microsoft.Win32;
using Thinshell_Three;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The admin's export of the settings to a file and their import, as the settings page runs them.
    /// </summary>
    public class SettingsFileTests
    {
        [Fact]
        public void Settings_exported_to_a_file_and_imported_reach_the_registry_unchanged()
        {
            using (Sandbox box = new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                settings shell = new settings(false, new string[0]);
                shell.apps.Add(new app(@"C:\Program Files\Tool\tool.exe", "Tool", @"/log C:\logs\", 0, false));
                shell.apps.Add(new app(@"\\server\share\app.exe", "Share", "", 2, true));
                shell.sites.Add(new SiteEntry("http://intranet/", "Intranet"));
                shell.sites.Add(new SiteEntry("http://portal/", "Portal"));
                shell.defaultSite = shell.sites[1];
                shell.exitBehavior = activeAppExitBehavior.shutdown;
                shell.citrixExitBehavior = activeAppExitBehavior.logout;
                shell.citrixExitAction = 2;
                shell.UI.displayThinbarPermanent = true;
                shell.UI.waitForNetwork = true;
                shell.behaviors.onSmartCardRemoval = 2;
                shell.behaviors.enableSmartCardActions = true;
                shell.writeToReg();

                settings stored = new settings(false, new string[0]);
                stored.GatherCurrentSettings();
                stored.WriteCurrentSettings(box.Temp + "settings.reg");
                box.UseRegistry("empty");
                ShellSettingsTests.CreateWinlogonKey();
                settings imported = new settings(false, new string[0]);
                imported.LoadSettingsFile(box.Temp + "settings.reg");
                imported.writeToReg();

                settings loaded = new settings(false, new string[0]);
                Assert.Equal(new[] { @"C:\Program Files\Tool\tool.exe|/log C:\logs\", @"\\server\share\app.exe|" }, loaded.apps.Select(a => a.location + "|" + a.args));
                Assert.Equal(new[] { "Intranet", "Portal" }, loaded.sites.Select(s => s.name));
                Assert.Equal("Portal", loaded.defaultSite.name);
                Assert.True(loaded.defaultSite.IsHome);
                Assert.Equal(new object[] { activeAppExitBehavior.shutdown, activeAppExitBehavior.logout, 2 },
                    new object[] { loaded.exitBehavior, loaded.citrixExitBehavior, loaded.citrixExitAction });
                Assert.True(loaded.UI.displayThinbarPermanent);
                Assert.True(loaded.UI.waitForNetwork);
                Assert.Equal(new object[] { 2, true }, new object[] { loaded.behaviors.onSmartCardRemoval, loaded.behaviors.enableSmartCardActions });
            }
        }

        [Fact]
        public void Group_members_survive_the_export_and_an_import_onto_an_empty_registry()
        {
            using (Sandbox box = new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                using (RegistryKey group = Registry.LocalMachine.CreateSubKey(@"Software\HP\ZalbeVio\Profiles\sales"))
                {
                    group.SetValue("Users", "ann,bob,");
                    group.SetValue("Domains", "corp,");
                }
                settings main = new settings(false, new string[0]);
                GroupContainer groups = new GroupContainer();
                groups.setDefaultSettings(main);
                groups.AddGroupSettings("Default", main);
                groups.WriteAllSettingsToFile(box.Temp + "groups.reg");
                box.UseRegistry("empty");
                ShellSettingsTests.CreateWinlogonKey();

                settings fresh = new settings(false, new string[0]);
                GroupContainer imported = new GroupContainer();
                imported.setDefaultSettings(fresh);
                imported.AddGroupSettings("Default", fresh);
                imported.LoadFromFile(box.Temp + "groups.reg");
                imported.ApplyGroups();

                Group sales = new GroupContainer().groupListUI.Single();
                Assert.Equal("sales", sales.GroupName);
                Assert.Equal(new[] { "corp", "ann", "bob" }, sales.UserDomainList.Select(u => u.UserName));
            }
        }

        [Fact]
        public void A_stored_group_added_while_another_is_current_loads_and_a_deletion_of_a_group_never_stored_spares_the_rest()
        {
            using (new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                settings stored = new settings(@"Software\HP\ZalbeVio\Profiles\sales");
                stored.apps.Add(new app(@"C:\Apps\crm.exe", "CRM", "", 0, false));
                stored.writeToReg();
                // A new profile's display settings are written whole.
                Assert.Equal("False", Registry.LocalMachine.OpenSubKey(@"Software\HP\ZalbeVio\Profiles\sales\UI").GetValue("WaitForNetwork"));
                settings main = new settings(false, new string[0]);
                GroupContainer groups = new GroupContainer();
                groups.setDefaultSettings(main);
                groups.AddGroupSettings("Default", main);

                // As the assign window adds a group while Default is current.
                groups.AddNewGroupSetting("sales");
                groups.LoadGroupSettings("sales");
                Assert.Equal("CRM", groups.getCurrentSettings().apps.Single().name);

                // A new group, never stored, gets fresh settings in either mode.
                groups.isGALLAREX = true;
                groups.LoadGroupSettings("temp");
                Assert.Empty(groups.getCurrentSettings().apps);

                groups.groupsToDelete.Add("temp");
                groups.groupsToDelete.Add("sales");
                groups.DeleteGroups();
                groups.ApplyGroups();
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\HP\ZalbeVio\Profiles\sales"));
            }
        }

        [Fact]
        public void ApplyGroups_writes_the_default_kiosk_mode_over_a_stale_profile_and_nothing_with_readonly()
        {
            using (Sandbox box = new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                Registry.LocalMachine.CreateSubKey(@"Software\HP\ZalbeVio\Profiles\sales").Close();
                settings main = new settings(false, new string[0]);
                GroupContainer groups = new GroupContainer();
                groups.setDefaultSettings(main);
                groups.AddGroupSettings("Default", main);
                groups.LoadGroupSettings("sales");
                // The kiosk toggle sets the default; the profile visited before keeps kiosk mode off.
                main.kioskMode = true;
                main.writeToReg();
                groups.ApplyGroups();
                Assert.True(new settings(false, new string[0]).kioskMode);

                box.UseRegistry("readonly");
                ShellSettingsTests.CreateWinlogonKey();
                settings readOnly = new settings(false, new[] { "readonly" });
                GroupContainer readOnlyGroups = new GroupContainer();
                readOnlyGroups.setDefaultSettings(readOnly);
                readOnlyGroups.AddGroupSettings("Default", readOnly);
                readOnlyGroups.LoadGroupSettings("sales");
                readOnlyGroups.ApplyGroups();
                // Loading a profile creates its key; ApplyGroups would write its settings below it.
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\HP\ZalbeVio\Profiles\sales\UI"));
            }
        }
    }
}
