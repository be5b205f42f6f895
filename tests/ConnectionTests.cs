using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZalveVo;

namespace Tests
{
    public class ConnectionTests
    {
        /// <summary>Stores the connection "office" with two assigned users, and its type under the shell's root.</summary>
        static void StoreOffice(string root)
        {
            // The type is always stored under the shell's root, even when root is a group profile,
            // because types are read from there.
            Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Protocols\RDP").SetValue("pluginEXE", @"C:\Shell\CynoTecRDP.exe");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(root + @"\Connections\RDP\office"))
            {
                key.SetValue("hostname", "rdp.example");
                // These are stored as text; loading turns them into true, false and 1.
                key.SetValue("AutoLaunch", "True");
                key.SetValue("Persistent", "False");
                key.SetValue("exitAction", "1");
                // This is a comma list. The empty item after the trailing comma is dropped, so it
                // gives two users: ann and dom\bob.
                key.SetValue("UserAssignment", "ann,dom\\bob,");
            }
        }

        [Fact]
        public void Connections_load_from_the_shell_root_and_a_group_profile_with_type_values_stored_name_and_users()
        {
            using (new Sandbox())
            {
                StoreOffice(@"software\HP\ZalbeVio");
                // Users come from this separate key. The Single check below expects ann to be the
                // only one.
                Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\CynoTec\Users\ann").Close();

                settings loaded = new settings(@"software\HP\ZalbeVio");

                // Mono gives subkey names back in lower case.
                ConnectionType rdp = (ConnectionType)loaded.Types["rdp"];
                // No verb is stored above, so these four are what a type gets when its key holds
                // only pluginEXE.
                Assert.Equal(new[] { "/create", "/edit", "/launch", "/delete" }, new[] { rdp.Create, rdp.Edit, rdp.Launch, rdp.Delete });
                Connection office = (Connection)loaded.Connections["office"];
                Assert.Same(rdp, office.Type);
                Assert.Equal("office", office.oldName);
                Assert.Equal("rdp.example", office.RegValues.GetValue("hostname"));
                Assert.Equal(new object[] { true, false, 1 }, new object[] { office.autoLaunch, office.persistent, office.exitAction });
                Assert.Equal(new[] { "ann", "dom\\bob" }, office.UserCollection);
                Assert.Equal("ann", loaded.UserCollection.Single().userName);

                // A group profile keeps its connections under its own root, their types under the shell's.
                StoreOffice(@"software\HP\ZalbeVio\Profiles\sales");
                settings sales = new settings(@"software\HP\ZalbeVio\Profiles\sales");
                Assert.Equal("rdp", ((Connection)sales.Connections["office"]).Type.Connection_type_name);
            }
        }

        [Fact]
        public void A_failover_group_skips_a_member_that_is_not_stored()
        {
            using (new Sandbox())
            {
                StoreOffice(@"software\HP\ZalbeVio");
                Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Connections\RDP\backup").SetValue("hostname", "rdp2.example");
                // Only backup is a stored connection. Absent and gone must be passed over without
                // an error, leaving backup alone in the list.
                foreach (string member in new[] { "absent", "backup", "gone" })
                {
                    Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\groups\office\" + member).SetValue("index", "1");
                }

                settings loaded = new settings(@"software\HP\ZalbeVio");

                Assert.Equal(new[] { "backup" }, ((Connection)loaded.Connections["office"]).Failover.Select(c => c.ConnectionName));
            }
        }

        [Fact]
        public void Saving_connections_keeps_multi_string_and_binary_values_and_reports_one_that_fails()
        {
            using (new Sandbox())
            {
                StoreOffice(@"software\HP\ZalbeVio");
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"software\HP\ZalbeVio\Connections\RDP\office", true))
                {
                    // These are not plain strings, so saving must write them back with the same
                    // kind and content, not as converted text.
                    key.SetValue("servers", new[] { "rdp1", "rdp2" }, RegistryValueKind.MultiString);
                    key.SetValue("blob", new byte[] { 1, 2, 255 }, RegistryValueKind.Binary);
                }
                settings loaded = new settings(@"software\HP\ZalbeVio");
                KIniSection values = new KIniSection();
                values.SetSectionName("broken");
                // A connection whose type is gone cannot be saved.
                loaded.Connections["broken"] = new Connection { ConnectionName = "broken", RegValues = values };

                Assert.ThrowsAny<System.Exception>(() => loaded.SaveSettings());

                // Whatever SaveSettings wrote before it threw, office keeps its multi-string and
                // binary values.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"software\HP\ZalbeVio\Connections\RDP\office"))
                {
                    Assert.Equal(new[] { "rdp1", "rdp2" }, (string[])key.GetValue("servers"));
                    Assert.Equal(new byte[] { 1, 2, 255 }, (byte[])key.GetValue("blob"));
                }
            }
        }

        [Fact]
        public void Unticking_every_user_of_a_connection_clears_its_stored_assignment()
        {
            using (new Sandbox())
            {
                StoreOffice(@"software\HP\ZalbeVio");
                settings loaded = new settings(@"software\HP\ZalbeVio");

                // As the assign-users window saves with no box ticked.
                ((Connection)loaded.Connections["office"]).UserCollection.Clear();
                loaded.SaveSettings();

                // A fresh settings reads the registry, so this checks what was saved, not the
                // object in memory.
                Assert.Empty(((Connection)new settings(@"software\HP\ZalbeVio").Connections["office"]).UserCollection);
            }
        }

        [Fact]
        public void The_launch_ini_names_the_first_existing_client_and_leaves_the_connection_values_unchanged()
        {
            using (Sandbox box = new Sandbox())
            {
                string client = box.Copy("StandIn.exe", "client.exe");
                KIniSection values = new KIniSection();
                values.SetSectionName("office");
                values.AddKeyValue("hostname", "rdp.example");
                Connection office = new Connection { ConnectionName = "office", RegValues = values };
                // As ProtocolPathDialog saves a list of clients.
                office.Type = new ConnectionType { Connection_type_name = "RDP", protocol_exe = box.Dir + "/missing.exe;" + client + ";" };

                // missing.exe does not exist, so client, the second item, is written. The empty
                // item after the last semicolon is not chosen.
                new ProtocolHandler().WriteIniForPlugin(office);

                KRegParser ini = new KRegParser();
                ini.loadFile(Path.GetTempPath() + @"\HP Easy Shell\Connections\office.ini");
                Assert.Equal(new[] { "rdp.example", client }, new[] { ini.GetAllSections()[0].GetValue("hostname"), ini.GetAllSections()[0].GetValue("protocol_exe") });
                // protocol_exe goes into the written ini only, not into the section held by the
                // connection.
                Assert.Null(values.GetValue("protocol_exe"));
            }
        }

        [Fact]
        public void Launching_a_connection_that_has_no_stored_values_ends_and_frees_it()
        {
            using (Sandbox box = new Sandbox())
            {
                string plugin = box.Copy("StandIn.exe", "CynoTecRDP.exe");
                // RegValues stays null. Status starts true so the test shows the worker sets it
                // back.
                Connection ghost = new Connection { ConnectionName = "ghost", Status = true };
                ghost.Type = new ConnectionType { Connection_type_name = "RDP", Launch = "/launch", path_to_exe = plugin };
                // The connection travels in the event's Argument, as the launch worker receives
                // it.
                System.ComponentModel.DoWorkEventArgs work = new System.ComponentModel.DoWorkEventArgs(ghost);

                // As the launch worker runs it: no ini can be written, so none is read.
                new ProtocolHandler().ConnectionWorker_DoWork(null, work);

                Assert.False(ghost.Status);
                Assert.Same(ghost, work.Result);
            }
        }

        [Fact]
        public void ProtocolCreate_hands_the_plugin_the_create_verb_and_the_ini_and_waits_for_it()
        {
            using (Sandbox box = new Sandbox())
            {
                string plugin = box.Copy("StandIn.exe", "CynoTecRDP.exe");
                ConnectionType rdp = new ConnectionType { Connection_type_name = "RDP", Create = "/create", path_to_exe = plugin };
                // As ProtocolButton.CreateConnection writes the empty section the plug-in fills.
                string ini = Path.GetTempPath() + @"\IXVEVO Easy Shell\Connections\connectionTemp.ini";
                new KRegParser().writeToFileCustom(ini, false, new KIniSection());

                ProtocolHandler.ProtocolCreate(rdp, ini);

                // The plug-in has run to its end when ProtocolCreate returns.
                Assert.Equal(new[] { "/create", ini }, Sandbox.ArgsOf(plugin));
            }
        }
    }
}
