using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZalveVo;

namespace Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Connections_load_from_the_shell_root_with_type_values_stored_name_and_users()
        {
            using (new Sandbox())
            {
                Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Protocols\RDP").SetValue("pluginEXE", @"C:\Shell\CynoTecRDP.exe");
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Connections\RDP\office"))
                {
                    key.SetValue("hostname", "rdp.example");
                    key.SetValue("AutoLaunch", "True");
                    key.SetValue("Persistent", "False");
                    key.SetValue("exitAction", "1");
                    key.SetValue("UserAssignment", "ann,dom\\bob,");
                }
                Registry.LocalMachine.CreateSubKey(@"Software\IXVEVO\CynoTec\Users\ann").Close();

                settings loaded = new settings(@"software\HP\ZalbeVio");

                // Mono gives subkey names back in lower case.
                ConnectionType rdp = (ConnectionType)loaded.Types["rdp"];
                Assert.Equal(new[] { "/create", "/edit", "/launch", "/delete" }, new[] { rdp.Create, rdp.Edit, rdp.Launch, rdp.Delete });
                Connection office = (Connection)loaded.Connections["office"];
                Assert.Same(rdp, office.Type);
                Assert.Equal("office", office.oldName);
                Assert.Equal("rdp.example", office.RegValues.GetValue("hostname"));
                Assert.Equal(new object[] { true, false, 1 }, new object[] { office.autoLaunch, office.persistent, office.exitAction });
                Assert.Equal(new[] { "ann", "dom\\bob" }, office.UserCollection);
                Assert.Equal("ann", loaded.UserCollection.Single().userName);
            }
        }

        [Fact]
        public void ProtocolCreate_hands_the_plugin_the_create_verb_and_an_ini_in_an_existing_folder()
        {
            using (Sandbox box = new Sandbox())
            {
                string plugin = box.Copy("StandIn.exe", "CynoTecRDP.exe");
                ConnectionType rdp = new ConnectionType { Connection_type_name = "RDP", Create = "/create", path_to_exe = plugin };
                // As ProtocolButton.CreateConnection writes the empty section the plug-in fills.
                string ini = Path.GetTempPath() + @"\IXVEVO Easy Shell\Connections\connectionTemp.ini";
                new KRegParser().writeToFileCustom(ini, false, new KIniSection());

                ProtocolHandler.ProtocolCreate(rdp, ini);

                Assert.Equal(new[] { "/create", ini }, Sandbox.ArgsOf(plugin));
                Assert.True(File.Exists(ini));
            }
        }
    }
}
