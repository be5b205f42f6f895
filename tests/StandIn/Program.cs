using System;
using System.IO;

// Writes its arguments, one a line, and its working folder to "<own path>.args" and "<own path>.cwd", under
// whatever name it was copied to. Each file appears whole, the arguments last, since a test may read them while
// this program still runs.
static class Program
{
    static void Main(string[] args)
    {
        string exe = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
        File.WriteAllText(exe + ".cwd.part", Environment.CurrentDirectory);
        File.Move(exe + ".cwd.part", exe + ".cwd");
        File.WriteAllLines(exe + ".args.part", args);
        File.Move(exe + ".args.part", exe + ".args");
    }
}
