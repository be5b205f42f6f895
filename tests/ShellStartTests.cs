using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using CShellApp;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shell's start-up switches, run as App.OnStartup runs them: settings(Environment.GetCommandLineArgs(), true).
    /// </summary>
    public class ShellStartTests
    {
        const string Winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        static void Switch(params string[] args)
        {
            new settings(new[] { "ZalbeVio.exe" }.Concat(args).ToArray(), true);
        }

        static string Shell()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Winlogon))
            {
                return (string)key.GetValue("Shell");
            }
        }

        /// <summary>
        /// Every key under the shell's root with its values, in a form two trees can be compared in.
        /// </summary>
        static List<string> Tree(string path)
        {
            List<string> lines = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                foreach (string name in key.GetValueNames().OrderBy(n => n))
                {
                    lines.Add(path + ":" + name + "=" + key.GetValue(name));
                }
                foreach (string sub in key.GetSubKeyNames().OrderBy(n => n))
                {
                    lines.AddRange(Tree(path + "\\" + sub));
                }
            }
            return lines;
        }

        [Fact]
        public void Install_makes_the_shell_the_Winlogon_shell_and_uninstall_gives_explorer_back()
        {
            using (new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();

                Switch("/install");
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "ZalbeVio.exe", Shell());

                Switch("/uninstall");
                Assert.Equal("explorer.exe", Shell());
            }
        }

        [Fact]
        public void Import_gives_an_exported_tree_back_and_the_shipped_setup_file_its_plugins_and_protocols()
        {
            using (Sandbox box = new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                using (RegistryKey app = Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Apps\app1"))
                {
                    app.SetValue("DisplayName", "Say \"hi\"");
                    app.SetValue("path", @"\\server\share\tool.exe");
                }
                using (RegistryKey ui = Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\UI"))
                {
                    ui.SetValue("backgroundColor1", "#FF183C77");
                }
                List<string> exported = Tree(@"software\HP\ZalbeVio");
                Switch("/export", box.Temp + "shell.reg");

                Registry.LocalMachine.DeleteSubKeyTree(@"software\HP\ZalbeVio\UI");
                Registry.LocalMachine.CreateSubKey(@"software\HP\ZalbeVio\Apps\app2").SetValue("path", "other.exe");
                Switch("/import", box.Temp + "shell.reg");

                Assert.Equal(exported, Tree(@"software\HP\ZalbeVio"));

                // The shipped setup file goes the same way.
                Switch("/import", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.reg"));

                settings loaded = new settings(false, new string[0]);

                // Mono gives subkey names back in lower case.
                Assert.EndsWith(@"\AppPlugin.exe", ((Thinshell_Three.PluginType)loaded.PluginTypes["application"]).Path_To_Exe);
                Assert.EndsWith(@"\WebPlugin.exe", ((Thinshell_Three.PluginType)loaded.PluginTypes["website"]).Path_To_Exe);
                ZalveVo.ConnectionType rdp = (ZalveVo.ConnectionType)loaded.Types["rdp"];
                Assert.Equal(new[] { "/create", "/edit", "/launch", "/delete" }, new[] { rdp.Create, rdp.Edit, rdp.Launch, rdp.Delete });
                Assert.EndsWith(@"\CynoTecRDP.exe", rdp.path_to_exe);
            }
        }

        [Theory]
        [InlineData("AppPlugin.exe")]
        [InlineData("WebPlugin.exe")]
        [InlineData("AdminShellSet2.exe")]
        [InlineData("ZalbeVio.exe")]
        public void The_first_window_is_compiled_where_the_program_start_looks_for_it(string exe)
        {
            // StartupUri "MainWindow.xaml" (and the shell's new MainWindow()) load the window from the assembly's root.
            Assembly program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe));
            using (ResourceReader reader = new ResourceReader(program.GetManifestResourceStream(program.GetName().Name + ".g.resources")))
            {
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
            }
        }

        [Fact]
        public void With_readonly_given_writeToReg_writes_nothing()
        {
            using (new Sandbox())
            {
                ShellSettingsTests.CreateWinlogonKey();
                settings shell = new settings(false, new[] { "readonly" });
                shell.apps.Add(new app(@"C:\Apps\tool.exe", "Tool", "", 0, false));

                shell.writeToReg();

                Assert.Empty(new settings(false, new string[0]).apps);
            }
        }
    }
}
