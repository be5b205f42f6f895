// Stand-in: starts the StoreFront stand-in on 127.0.0.1 (see StoreFrontServer.cs).
using System;
using System.IO;
using System.Threading;

namespace StoreFront
{
    static class Program
    {
        /// <summary>
        /// StoreFront.exe &lt;store description file&gt; [port]: serves the store until the process is stopped.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: StoreFront.exe <store description file> [port]");
                Environment.Exit(2);
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            using (StoreFrontServer server = new StoreFrontServer(StoreDescription.Parse(File.ReadAllLines(args[0])), port))
            {
                Console.WriteLine("Store: " + server.StoreUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
