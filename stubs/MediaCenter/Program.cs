/*
 * Starts the stand-in media center: MediaCenter.exe dataFile [httpPort=8080] [jsonPort=9090].
 */
using System;
using System.Threading;

namespace MediaCenter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: MediaCenter.exe dataFile [httpPort=8080] [jsonPort=9090]");
                Environment.Exit(2);
            }
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : 8080;
            int jsonPort = args.Length > 2 ? int.Parse(args[2]) : 9090;
            new MediaCenterServer().Start(args[0], httpPort, jsonPort);
            Console.WriteLine("Stand-in media center serving {0} on 127.0.0.1, HTTP port {1}, TCP port {2}", args[0], httpPort, jsonPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
