/*
 * Stand-in server, not the real one: it replaces, on this machine, the app server and the IM server
 * that FChat and the IM library talk to, as ../shared/server-contract.md describes them. It listens
 * on 127.0.0.1 only and reads its apps, accounts, shops and update info from data.json beside it.
 *
 *   FChatServer [httpPort] [imPort]      (defaults 8800 and 8801; 0 takes a free port)
 */
using System;
using System.IO;
using System.Threading;

namespace FChatServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int httpPort = args.Length > 0 ? Convert.ToInt32(args[0]) : 8800;
            int imPort = args.Length > 1 ? Convert.ToInt32(args[1]) : 8801;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");

            StandInServer server = StandInServer.Start(dataFile, httpPort, imPort);
            Console.WriteLine("FChatServer stand-in: HTTP " + server.BaseUrl + ", IM 127.0.0.1:" + server.ImPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
