using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        [Fact]
        public void Alaunch_starts_the_shell_beside_it_in_admin_mode_and_waits_for_it()
        {
            using (var box = new Sandbox())
            {
                string alaunch = box.Copy("alaunch.exe");
                string shell = box.Copy("StandIn.exe", "ZalbeVio.exe");

                Assert.Equal(0, box.Run(alaunch));

                // No wait loop is needed: alaunch returns only after the shell has exited, so its
                // arguments are already recorded.
                Assert.Equal(new[] { "admin" }, Sandbox.ArgsOf(shell));
            }
        }

        [Fact]
        public void ThinNotifyInit_starts_the_Run_key_programs_in_their_folder_and_a_missing_one_stops_no_other()
        {
            using (var box = new Sandbox())
            {
                string machine = box.Copy("StandIn.exe", "machine.exe");
                string user = box.Copy("StandIn.exe", "user.exe");
                const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                using (RegistryKey lm = Registry.LocalMachine.CreateSubKey(run))
                {
                    // This path does not exist, and the two other programs must still start.
                    lm.SetValue("AMissing", Path.Combine(box.Dir, "missing.exe") + " -m");
                    lm.SetValue("Machine", machine + " -silent");
                    lm.Flush();
                }
                using (RegistryKey cu = Registry.CurrentUser.CreateSubKey(run))
                {
                    // This is a quoted path followed by an argument. Only /u must reach the
                    // program.
                    cu.SetValue("User", "\"" + user + "\" /u");
                    cu.Flush();
                }

                Assert.Equal(0, box.Run(box.Copy("ThinNotifyInit.exe")));

                // The programs are not waited for.
                for (int i = 0; i < 100 && (Sandbox.ArgsOf(machine) == null || Sandbox.ArgsOf(user) == null); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal(new[] { "-silent" }, Sandbox.ArgsOf(machine));
                Assert.Equal(new[] { "/u" }, Sandbox.ArgsOf(user));
                Assert.Equal(box.Dir, File.ReadAllText(machine + ".cwd"));
            }
        }
    }
}
