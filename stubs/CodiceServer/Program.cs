// Runs the stand-in server as its own program, as a user runs a server beside the client: it serves on 127.0.0.1
// until the process is stopped, and its store lives as long as the process.
// usage: mono CodiceServer.exe <user> <password> [port]
using System;
using System.Threading;

namespace CodiceServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CodiceServer.exe <user> <password> [port]");
                return 1;
            }

            StandInServer server = new StandInServer(args[0], args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
            server.Start();
            Console.WriteLine($"{server.EndPoint.Address}:{server.EndPoint.Port}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
