using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The files the shell and its plug-ins hand each other, read and written by the shell's own parser.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Takes keys and values in turn, and an odd count throws IndexOutOfRangeException on the
        /// last key. A null name gives the unnamed section a create starts from.
        /// </summary>
        static ZalveVo.KIniSection Section(string name, params string[] keysAndValues)
        {
            ZalveVo.KIniSection section = new ZalveVo.KIniSection();
            section.SetSectionName(name);
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                section.AddKeyValue(keysAndValues[i], keysAndValues[i + 1]);
            }
            return section;
        }

        /// <summary>
        /// The ini the shell hands a protocol plug-in: one section, as ProtocolButton and ProtocolHandler write it.
        /// </summary>
        static string ShellIni(Sandbox box, ZalveVo.KIniSection section)
        {
            string path = box.Temp + "connection.ini";
            new ZalveVo.KRegParser().writeToFileCustom(path, false, section);
            return path;
        }

        static ZalveVo.KIniSection ReadByShell(string path)
        {
            ZalveVo.KRegParser parser = new ZalveVo.KRegParser();
            parser.loadFile(path);
            // Single throws unless the file holds exactly one section, which is what the shell
            // hands a plug-in.
            return parser.GetAllSections().Single();
        }

        [Fact]
        public void The_application_plugin_and_the_shell_read_each_others_application_file()
        {
            using (new Sandbox())
            {
                string path = Path.GetTempPath() + @"\\appTemp.ini";
                // keys and values pair by index and must stay the same length: twelve each.
                string[] keys = { "Path", "Args", "Delay", "AdminOnly", "AutoLaunch", "WaitForNetwork", "WaitForInternet", "Persistent", "windowMaximized", "exitAction", "customIcon", "iconPath" };
                string[] values = { @"C:\Tools\edit.exe", "/n", "5", "False", "True", "True", "False", "True", "False", "3", "True", @"C:\Icons\edit.ico" };
                AppPlugin.KIniSection written = new AppPlugin.KIniSection();
                written.SetSectionName("Editor");
                for (int i = 0; i < keys.Length; i++)
                {
                    written.AddKeyValue(keys[i], values[i]);
                }
                new AppPlugin.KRegParser().writeToFileCustom(path, false, written);

                // The plug-in's file is read with the shell's parser, not the plug-in's.
                CShellApp.app read = CShellApp.app.FromIniSection(ReadByShell(path));

                // The section name becomes the name. The other values follow the key order with
                // their text typed, so "5" is 5, "False" is false and "3" is 3.
                Assert.Equal(new object[] { "Editor", @"C:\Tools\edit.exe", "/n", 5, false, true, true, false, true, false, 3, true, @"C:\Icons\edit.ico" },
                    new object[] { read.name, read.location, read.args, read.delayLaunch, read.adminOnly, read.autoLaunch, read.WaitForNetwork, read.WaitForInternet,
                        read.persistent, read.windowMaximized, read.exitAction, read.isCustomIcon, read.iconPath });

                // The shell hands the application back to the plug-in to edit it.
                new ZalveVo.KRegParser().writeToFileCustom(path, false, read.ToIniSection());
                AppPlugin.KRegParser plugin = new AppPlugin.KRegParser();
                plugin.loadFile(path);
                AppPlugin.KIniSection edited = plugin.GetAllSections().Single();
                Assert.Equal("Editor", edited.GetSectionName());
                // Each value must come back as the exact text written, so booleans return as
                // "True" and "False" and numbers come back unformatted.
                Assert.Equal(values, keys.Select(edited.GetValue).ToArray());

                // A file that cannot be written reaches the save button's message.
                Assert.ThrowsAny<IOException>(() => new AppPlugin.KRegParser().writeToFileCustom(Path.GetTempPath() + "missing/appTemp.ini", false, written));
            }
        }

        [Fact]
        public void The_website_plugin_and_the_shell_read_each_others_website_file()
        {
            using (new Sandbox())
            {
                string[] keys = { "Address", "UseIE", "FullscreenIE", "EmbedIE", "CloseEmbedIE", "WaitForNetwork", "WaitForInternet" };
                // The address holds an '=', which must survive the key=value format both ways.
                string[] values = { "http://intranet/a=b", "True", "False", "True", "True", "False", "True" };
                WebPlugin.KIniSection written = new WebPlugin.KIniSection();
                written.SetSectionName("Intranet");
                for (int i = 0; i < keys.Length; i++)
                {
                    written.AddKeyValue(keys[i], values[i]);
                }
                // ReadTempIni takes no path, so this must be the file it reads.
                new WebPlugin.KRegParser().writeToFileCustom(Path.GetTempPath() + "\\" + @"\webTemp.ini", false, written);

                Thinshell_Three.SiteEntry read = Thinshell_Three.SiteEntry.ReadTempIni();

                Assert.Equal(new object[] { "Intranet", "http://intranet/a=b", true, false, true, true, false, true },
                    new object[] { read.name, read.location, read.UseIE, read.FullscreenIE, read.embedIE, read.closeEmbedIE, read.WaitForNetwork, read.WaitForInternet });
                // Reading removes the file, so a later read cannot pick up this site again.
                Assert.False(File.Exists(Thinshell_Three.SiteEntry.TempIniPath));

                // The shell hands the site back to the plug-in to edit it.
                new ZalveVo.KRegParser().writeToFileCustom(Thinshell_Three.SiteEntry.TempIniPath, false, read.ToIniSection());
                WebPlugin.KRegParser plugin = new WebPlugin.KRegParser();
                // The shell wrote to TempIniPath, so the plug-in's own path must name that same
                // file.
                plugin.loadFile(Path.GetTempPath() + "\\" + @"\webTemp.ini");
                WebPlugin.KIniSection edited = plugin.GetAllSections().Single();
                Assert.Equal("Intranet", edited.GetSectionName());
                Assert.Equal(values, keys.Select(edited.GetValue).ToArray());

                // A file that cannot be written reaches the save button's message.
                Assert.ThrowsAny<IOException>(() => new WebPlugin.KRegParser().writeToFileCustom(Path.GetTempPath() + "missing/webTemp.ini", false, written));
            }
        }

        [Fact]
        public void Citrix_create_then_save_writes_the_section_the_shell_reads()
        {
            using (Sandbox box = new Sandbox())
            {
                string ini = ShellIni(box, Section(null));
                CitrixPlugin.connection conn = new CitrixPlugin.connection(ini, CitrixPlugin.actions.create);
                conn.settings.connectionName = "Citrix Desk";
                // A name alone leaves saving disabled. It is enabled once host, exit action and
                // password are set as well.
                Assert.False(conn.settings.saveEnabled);
                conn.settings.hostName = "ctx.example";
                conn.settings.exitAction = 2;
                conn.settings.password = "S3cret pw";
                Assert.True(conn.settings.saveEnabled);

                conn.save();

                ZalveVo.KIniSection read = ReadByShell(ini);
                // hostName is stored under "hostname", and exitAction as the text "2".
                Assert.Equal(new[] { "Citrix Desk", "ctx.example", "2" }, new[] { read.GetSectionName(), read.GetValue("hostname"), read.GetValue("exitAction") });
                // The shell stores the password encrypted; the plug-in reads it back.
                Assert.NotEqual("S3cret pw", read.GetValue("password"));
                Assert.Equal("S3cret pw", new CitrixPlugin.connection(ini, CitrixPlugin.actions.edit).settings.password);
            }
        }

        [Fact]
        public void Citrix_load_finds_the_full_screen_item_and_the_default_client()
        {
            using (Sandbox box = new Sandbox())
            {
                string ini = ShellIni(box, Section(null));
                CitrixPlugin.connection created = new CitrixPlugin.connection(ini, CitrixPlugin.actions.create);
                created.settings.connectionName = "Citrix Desk";
                created.settings.hostName = "ctx.example";
                // This picks the last entry of resolutions, and loading must select that index
                // again.
                created.settings.desktop_selected_size = created.settings.resolutions.Count - 1;
                created.save();
                // The shell adds the client path it has, possibly none.
                ZalveVo.KIniSection launch = ReadByShell(ini);
                // An empty protocol_exe is written, which loading replaces with a default client
                // path ending in wfica32.exe.
                launch.AddKeyValue("protocol_exe", "");
                new ZalveVo.KRegParser().writeToFileCustom(ini, false, launch);

                CitrixPlugin.connection loaded = new CitrixPlugin.connection(ini, CitrixPlugin.actions.launch);

                Assert.Equal(loaded.settings.resolutions.Count - 1, loaded.settings.desktop_selected_size);
                Assert.EndsWith("wfica32.exe", loaded.settings.protocol_exe);
            }
        }

        [Fact]
        public void Citrix_ica_file_is_written_when_the_temp_folder_holds_a_space()
        {
            using (Sandbox box = new Sandbox())
            {
                string ini = ShellIni(box, Section(null));
                CitrixPlugin.connection conn = new CitrixPlugin.connection(ini, CitrixPlugin.actions.create);
                conn.settings.connectionName = "Citrix Desk";
                conn.settings.hostName = "ctx.example";
                // The test only means something if the temp path holds a space, so this guards the
                // sandbox setting.
                Assert.Contains(" ", Path.GetTempPath());

                // getConnectionFile writes the ICA file and gives back its path.
                string ica = conn.getConnectionFile();

                Assert.True(File.Exists(ica), ica);
                Assert.Contains("Address=ctx.example", File.ReadAllText(ica));
            }
        }

        [Fact]
        public void Rdp_create_then_save_writes_the_section_the_shell_reads()
        {
            using (Sandbox box = new Sandbox())
            {
                string ini = ShellIni(box, Section(null));
                CynoTecRDP.connection conn = new CynoTecRDP.connection(ini, CynoTecRDP.actions.create);
                conn.settings.connectionName = "Office PC";
                conn.settings.full_address = "rdp.example";
                conn.settings.exitAction = 1;

                conn.save();

                ZalveVo.KIniSection read = ReadByShell(ini);
                // full_address is stored under "hostname", and the exit action as the text "1".
                Assert.Equal(new[] { "Office PC", "rdp.example", "1" }, new[] { read.GetSectionName(), read.GetValue("hostname"), read.GetValue("exitAction") });
            }
        }

        [Fact]
        public void Rdp_file_of_a_loaded_connection_holds_address_resolution_and_custom_options()
        {
            using (Sandbox box = new Sandbox())
            {
                // customoptionN values are whole rdp lines, name:type:value, and must appear in
                // the file unchanged.
                string ini = ShellIni(box, Section("Office PC", "hostname", "rdp.example", "screen_mode_id", "1", "desktopwidth", "1024", "desktopheight", "768",
                    "customoption1", "alternate full address:s:rdp2.example", "customoption2", "smart sizing:i:1"));
                CynoTecRDP.connection conn = new CynoTecRDP.connection(ini, CynoTecRDP.actions.edit);

                string[] rdp = File.ReadAllLines(conn.getConnectionFile());

                Assert.Contains("full address:s:rdp.example", rdp);
                Assert.Contains("desktopwidth:i:1024", rdp);
                Assert.Contains("desktopheight:i:768", rdp);
                Assert.Contains("alternate full address:s:rdp2.example", rdp);
                Assert.Contains("smart sizing:i:1", rdp);
            }
        }

        [Fact]
        public void Rdp_options_keep_the_colons_in_their_values_and_skip_a_value_without_a_type()
        {
            using (Sandbox box = new Sandbox())
            {
                CynoTecRDP.ConnectionFile saved = new CynoTecRDP.ConnectionFile();
                // The value itself holds a colon, so only the first two colons split the line:
                // name alternate shell, type s, value C:\Tools\run.exe.
                File.WriteAllLines(box.Temp + "saved.rdp", new[] { @"alternate shell:s:C:\Tools\run.exe" });
                saved.readConnectionFile(box.Temp + "saved.rdp");
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("rdp options"))
                {
                    // bare has no type before a colon and must be skipped. full address keeps
                    // rdp.example:3390 after its s: type.
                    key.SetValue("bare", "novalue");
                    key.SetValue("full address", "s:rdp.example:3390");
                    saved.Options.LoadOptions(key);
                }

                // Options from the file and from the registry end up in the same templateOptions.
                Assert.Equal(@"C:\Tools\run.exe", ((CynoTecRDP.ConnectionOption)saved.Options.templateOptions["alternate shell"]).value);
                Assert.Equal("rdp.example:3390", ((CynoTecRDP.ConnectionOption)saved.Options.templateOptions["full address"]).value);
                Assert.False(saved.Options.templateOptions.ContainsKey("bare"));
            }
        }

        [Fact]
        public void Rdp_launch_starts_the_client_on_the_rdp_file()
        {
            using (Sandbox box = new Sandbox())
            {
                string client = box.Copy("StandIn.exe", "mstsc.exe");
                string ini = ShellIni(box, Section("Office PC", "hostname", "rdp.example", "protocol_exe", client));

                new CynoTecRDP.connection(ini, CynoTecRDP.actions.launch);

                // The client's single argument is the path of the rdp file written for it.
                string rdp = Sandbox.ArgsOf(client).Single();
                Assert.Contains("full address:s:rdp.example", File.ReadAllLines(rdp));
            }
        }

        static ZalveVo.KIniSection VMwareSection(string protocolExe)
        {
            // The password is encrypted as the shell stores it, so loading has to decrypt it.
            string password = (string)ShellSettingsTests.CallInternal("CynoTecVMware.ThinShellAES", new object[0], "Encrypt", "S3cret pw");
            return Section("Horizon", "Hostname", "view.example", "AutoLaunch", "True", "WaitForNetwork", "True", "WaitForInternet", "False",
                "Persistent", "True", "DesktopLayout", "windowLarge", "UsbOnStartup", "True", "UsbOnInsert", "False", "AutoLogOn", "True",
                "UserName", "ann", "Password", password, "DomainName", "CORP", "DesktopName", "Pool A", "exitAction", "3", "protocol_exe", protocolExe);
        }

        [Fact]
        public void VMware_load_restores_every_field_and_decrypts_the_password()
        {
            using (Sandbox box = new Sandbox())
            {
                CynoTecVMware.VMwareConnection conn = new CynoTecVMware.VMwareConnection(ShellIni(box, VMwareSection("vmware-view.exe")));

                // exitAction "3" loads as the number 3, and the True/False texts load as booleans.
                Assert.Equal(new object[] { "Horizon", "view.example", true, true, false, true, "windowLarge", true, false, true, "ann", "S3cret pw", "CORP", "Pool A", 3, "vmware-view.exe" },
                    new object[] { conn.ConnectionName, conn.ServerURL, conn.autoLaunch, conn.WaitForNetwork, conn.WaitForInternet, conn.persistent, conn.desktopLayout,
                        conn.usbOnStartup, conn.usbOnInsert, conn.autoLogOn, conn.userName, conn.password, conn.domainName, conn.desktopName, conn.exitAction, conn.protocol_exe });
            }
        }

        [Fact]
        public void VMware_launch_hands_the_client_server_user_domain_and_desktop()
        {
            using (Sandbox box = new Sandbox())
            {
                string client = box.Copy("StandIn.exe", "vmware-view.exe");
                CynoTecVMware.VMwareConnection conn = new CynoTecVMware.VMwareConnection(ShellIni(box, VMwareSection(client)));

                conn.Launch();

                // Joining with | keeps each flag next to its value, and shows that "Pool A" stays
                // one argument despite its space.
                string args = string.Join("|", Sandbox.ArgsOf(client));
                Assert.Contains("-serverURL|view.example", args);
                // The client gets the decrypted password, not the stored text.
                Assert.Contains("-userName|ann|-password|S3cret pw", args);
                Assert.Contains("-domainName|CORP", args);
                Assert.Contains("-desktopName|Pool A", args);
                Assert.Contains("-desktopLayout|windowLarge", args);
            }
        }
    }
}
