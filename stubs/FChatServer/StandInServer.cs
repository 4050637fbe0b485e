/*
 * Stand-in server, not the real one (see Program.cs): both halves together, started and stopped as
 * one, from Program or from inside a test process.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace FChatServer
{
    public class StandInServer
    {
        private HttpStandIn http;
        private ImStandIn im;

        public string BaseUrl { get { return http.BaseUrl; } }
        public string RouteUrl { get { return http.BaseUrl + "im/route"; } }
        public int ImPort { get { return im.Port; } }

        public static StandInServer Start(string dataFile, int httpPort, int imPort)
        {
            StandInData data = StandInData.Load(dataFile);
            StandInServer server = new StandInServer();
            server.im = new ImStandIn();
            server.im.Start(imPort);
            server.http = new HttpStandIn(data, server.im.Port);
            server.http.Start(httpPort == 0 ? freePort() : httpPort);
            return server;
        }

        public void Stop()
        {
            http.Stop();
            im.Stop();
        }

        private static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
