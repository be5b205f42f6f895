using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Tests
{
    /// <summary>
    /// A test's own temp folder, emptied, and its own Mono-emulated registry (HKLM under MONO_REGISTRY_PATH, HKCU under
    /// HOME) in it, seen by this process and by every program the test starts.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public readonly string Dir;
        public readonly string Temp;
        static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        public Sandbox()
        {
            // test.runsettings gives the test host a temp folder of its own; nothing else is ever emptied.
            Temp = Path.GetTempPath();
            if (!Temp.EndsWith("/thinclient tests/"))
            {
                throw new InvalidOperationException("Run the tests through tests/test.runsettings, not with the temp folder " + Temp);
            }
            Empty();
            Dir = Path.Combine(Temp, "sandbox");
            Directory.CreateDirectory(Dir);
            UseRegistry("registry");
        }

        /// <summary>
        /// Switches this process and the programs it starts to an emulated registry in another folder of the
        /// sandbox; a new name gives an empty registry.
        /// </summary>
        public void UseRegistry(string name)
        {
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Dir, name, "home"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, name));
            // Mono reads the registry folders once and caches its key handlers: point them at this sandbox.
            Type handler = typeof(object).Assembly.GetType("Microsoft.Win32.KeyHandler");
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            handler.GetField("user_store", flags).SetValue(null, Path.Combine(Dir, name, "home", ".mono", "registry"));
            handler.GetField("machine_store", flags).SetValue(null, Path.Combine(Dir, name));
            ((Hashtable)handler.GetField("key_to_handler", flags).GetValue(null)).Clear();
            ((Hashtable)handler.GetField("dir_to_handler", flags).GetValue(null)).Clear();
        }

        void Empty()
        {
            Directory.CreateDirectory(Temp);
            foreach (string dir in Directory.GetDirectories(Temp))
            {
                Directory.Delete(dir, true);
            }
            foreach (string file in Directory.GetFiles(Temp))
            {
                File.Delete(file);
            }
        }

        /// <summary>Copies a built program (or the stand-in, under another name) into the sandbox.</summary>
        public string Copy(string builtExe, string asName = null)
        {
            string target = Path.Combine(Dir, asName ?? builtExe);
            File.Copy(Path.Combine(BinDir, builtExe), target, true);
            return target;
        }

        /// <summary>Runs a managed program under Mono in the sandbox and waits for it.</summary>
        public int Run(string exe, string args = "")
        {
            var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = Dir });
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(exe); }
            return p.ExitCode;
        }

        /// <summary>The arguments a stand-in copy received, or null when it never ran.</summary>
        public static string[] ArgsOf(string standIn) => File.Exists(standIn + ".args") ? File.ReadAllLines(standIn + ".args") : null;

        public void Dispose()
        {
            Empty();
        }
    }
}
