/*
 * Stand-in server, not the real one (see Program.cs): the IM socket half. It reads and writes the
 * 9-byte header packets with the library's own package classes. CONNECT registers the sender's id
 * (an older connection under that id gets KICK and is closed) and is answered with CONNECT_ACK;
 * MESSAGE goes to the target's connection with from_client_id; HEARTBEAT is answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.ralvitec.net.im;
using com.ralvitec.net.im.Package;
using Newtonsoft.Json.Linq;

namespace FChatServer
{
    public class ImStandIn
    {
        private TcpListener listener;
        private readonly Dictionary<string, Connection> clients = new Dictionary<string, Connection>();
        private readonly List<Connection> connections = new List<Connection>();

        public int Port { get; private set; }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (Connection c in connections.ToArray()) c.close();
                connections.Clear();
                clients.Clear();
            }
        }

        private void accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                Connection c = new Connection(tcp);
                lock (clients) connections.Add(c);
                new Thread(() => serve(c)) { IsBackground = true }.Start();
            }
        }

        private void serve(Connection c)
        {
            try
            {
                IMDataPackage package;
                while ((package = c.read()) != null)
                {
                    if (package.isIllegalCheckCode()) handle(c, package);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (clients)
            {
                connections.Remove(c);
                Connection registered;
                if (c.clientId != null && clients.TryGetValue(c.clientId, out registered) && registered == c)
                    clients.Remove(c.clientId);
            }
            c.close();
        }

        private void handle(Connection c, IMDataPackage package)
        {
            switch (package.header.messageType)
            {
                case IMPackageHeader.__MESSAGETYPE_CONNECT:
                    {
                        string clientId = (string)JObject.Parse(Setting.chString(package.body.getBytes()))["me_client_id"];
                        Connection older;
                        lock (clients)
                        {
                            clients.TryGetValue(clientId, out older);
                            clients[clientId] = c;
                            c.clientId = clientId;
                        }
                        if (older != null && older != c)
                        {
                            older.send(IMPackageHeader.__MESSAGETYPE_KICK, null);
                            older.close();
                        }
                        c.send(IMPackageHeader.__MESSAGETYPE_CONNECT_ACK, new JObject { ["code"] = 1 });
                        break;
                    }
                case IMPackageHeader.__MESSAGETYPE_MESSAGE:
                    {
                        JObject sent = JObject.Parse(Setting.chString(package.body.getBytes()));
                        Connection target;
                        lock (clients) clients.TryGetValue((string)sent["target_client_id"] ?? "", out target);
                        if (target != null && c.clientId != null)
                        {
                            target.send(IMPackageHeader.__MESSAGETYPE_MESSAGE, new JObject
                            {
                                ["module"] = 1,
                                ["order"] = 5,
                                ["msg_content"] = sent["msg_content"],
                                ["from_client_id"] = c.clientId
                            });
                        }
                        break;
                    }
                case IMPackageHeader.__MESSAGETYPE_HEARTBEAT:
                    c.send(IMPackageHeader.__MESSAGETYPE_HEARTBEAT, null);
                    break;
            }
        }

        private class Connection
        {
            private readonly TcpClient tcp;
            private readonly NetworkStream stream;
            public string clientId;

            public Connection(TcpClient tcp)
            {
                this.tcp = tcp;
                this.stream = tcp.GetStream();
            }

            // The next packet, or null when the peer has gone or sent no packet start.
            public IMDataPackage read()
            {
                byte[] head = readExactly(IMPackageHeader.getLength());
                if (head == null || !IMPackageHeader.isStartWithPackageFlag(head) || !IMPackageHeader.isFitVersion(head))
                    return null;
                IMPackageHeader header = new IMPackageHeader(head);
                int bodyLength = header.totalLength + IMPackageHeader.getExceptLength() - IMPackageHeader.getLength();
                if (bodyLength < 0)
                    return null;
                byte[] body = readExactly(bodyLength);
                if (body == null)
                    return null;
                return new IMDataPackage { header = header, body = new IMPackageBody(body, 0, bodyLength) };
            }

            private byte[] readExactly(int count)
            {
                byte[] buffer = new byte[count];
                int done = 0;
                while (done < count)
                {
                    int n = stream.Read(buffer, done, count - done);
                    if (n <= 0) return null;
                    done += n;
                }
                return buffer;
            }

            public void send(byte messageType, JObject body)
            {
                byte[] bytes = IMDataPackage.makePackageByMessageType(messageType, body == null ? null : Setting.chBytes(body.ToString())).getAPackageBytes();
                try
                {
                    lock (this) stream.Write(bytes, 0, bytes.Length);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }

            public void close()
            {
                tcp.Close();
            }
        }
    }
}
