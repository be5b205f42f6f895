using System;
using System.IO;

// Writes its arguments, one a line, and its working folder to "<own path>.args", under whatever name it was copied to.
static class Program
{
    static void Main(string[] args)
    {
        string exe = Environment.GetCommandLineArgs()[0];
        File.WriteAllLines(Path.GetFullPath(exe) + ".args", args);
        File.WriteAllText(Path.GetFullPath(exe) + ".cwd", Environment.CurrentDirectory);
    }
}
