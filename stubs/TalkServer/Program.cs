// The stand-in IM server: see README.md.
using System;
using System.IO;
using System.Threading;

namespace TalkServer
{
    class Program
    {
        /// <summary>
        /// The port in GaltaVex/App.config (ServerPort).
        /// </summary>
        private const int DefaultPort = 4530;

        /// <summary>
        /// TalkServer.exe [port] [data file]: defaults 4530 and users.json beside the program.
        /// </summary>
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string usersFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json");
            Server server = new Server(port, usersFile);
            server.Start();
            Console.WriteLine("TalkServer listening on 127.0.0.1:" + server.Port + ", data from " + usersFile + ". Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
