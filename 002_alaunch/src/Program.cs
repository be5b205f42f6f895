/*
 * Starts ZalbeVio.exe from this program's own folder with elevation requested, passing "admin" and
 * the caller's current directory, then blocks until that process exits.
 */
namespace alaunch {
    using System;
    using System.Diagnostics;
    using System.Threading;

    class Program {
        static void Main(string[] args) {
            Thread.Sleep(100);
            Process p = new Process();
            p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"\ZalbeVio.exe";
            // The "runas" verb asks Windows to show its elevation prompt before the process
            // starts.
            p.StartInfo.Verb = "runas";
            p.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            p.StartInfo.Arguments = "admin";
            p.Start();
            p.WaitForExit();
        }
    }
}
