using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using com.ralvitec.net.im;
using com.ralvitec.net.im.Package;
using FChatServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FChat.Tests.Library
{
    public class ServerFixture : IDisposable
    {
        public readonly StandInServer server = StandInServer.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), 0, 0);

        public void Dispose()
        {
            server.Stop();
        }
    }

    // The channel jobs through the real NorriFenClient against the stand-in server. NorriFenClient
    // shares one static channel, so every test ends with the channel stopped.
    public class ChannelTests : IClassFixture<ServerFixture>
    {
        private const string Me = "C0FFEE00C0FFEE00C0FFEE00C0FFEE00";
        private readonly StandInServer server;
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty event
        /// queue.
        /// </summary>
        private readonly Listener listener = new Listener();

        public ChannelTests(ServerFixture fixture)
        {
            server = fixture.server;
        }

        private NorriFenClient client(string secret)
        {
            NorriFenClient c = new NorriFenClient(Me);
            c.setAppKey("fchat-pc");
            c.setAppSecret(secret);
            c.setDeviceId("test");
            c.setOnIMClientListen(listener);
            return c;
        }

        /// <summary>
        /// Takes events until the wanted one appears and drops any that come before it. It fails
        /// only if no event arrives within 20 seconds of the previous one. Taken events are gone,
        /// so a later expect sees only what follows the match.
        /// </summary>
        private void expect(string wanted)
        {
            string got;
            while (listener.events.TryTake(out got, TimeSpan.FromSeconds(20)))
            {
                if (got == wanted) return;
            }
            Assert.Fail("no " + wanted);
        }

        [Fact]
        public void OpenChatToSelfAndClose()
        {
            NorriFenClient c = client("fchat-pc-secret");
            Assert.True(c.open(server.RouteUrl, 10000));
            // open() returns before sign-in; a message sent at once waits for it.
            JObject early = new JObject { { "text", "early" } };
            // The client sends to its own id, so each message comes back to it as received from
            // Me.
            Assert.Equal(0, c.sendMessage(Me, early));
            expect("connected " + Me);
            expect("message " + Me + " " + early.ToString(Newtonsoft.Json.Formatting.None));

            JObject message = new JObject { { "text", "你好" }, { "n", 1 } };
            Assert.Equal(0, c.sendMessage(Me, message));
            expect("message " + Me + " " + message.ToString(Newtonsoft.Json.Formatting.None));

            // Closing is reported as a disconnect for the client's own id.
            c.close();
            expect("disconnected " + Me);
        }

        [Fact]
        public void SecondSignInKicksTheFirst()
        {
            NorriFenClient c = client("fchat-pc-secret");
            Assert.True(c.open(server.RouteUrl, 10000));
            expect("connected " + Me);

            using (TcpClient other = new TcpClient("127.0.0.1", server.ImPort))
            {
                // A raw connect packet with the same client id and appkey, sent on a second TCP
                // connection, acts as a second sign-in.
                byte[] connect = IMDataPackage.makePackageByMessageType(IMPackageHeader.__MESSAGETYPE_CONNECT,
                    Setting.chBytes(new JObject { { "me_client_id", Me }, { "appkey", "fchat-pc" } }.ToString())).getAPackageBytes();
                other.GetStream().Write(connect, 0, connect.Length);
                // The first client gets error 20010 and is then disconnected.
                expect("error 20010");
                expect("disconnected " + Me);
            }
        }

        [Fact]
        public void WrongSecretIsRefused()
        {
            NorriFenClient c = client("wrong-secret");
            // With a wrong secret, open returns false within its 2 second timeout and reports
            // error 10004.
            Assert.False(c.open(server.RouteUrl, 2000));
            expect("error 10004");
        }

        /// <summary>
        /// Records callbacks as text and ignores exceptions, so a failure shows up as a missing
        /// event in expect.
        /// </summary>
        private class Listener : OnIMClientListenInterface
        {
            public readonly BlockingCollection<string> events = new BlockingCollection<string>();

            public void onConnected(object clientId) { events.Add("connected " + clientId); }

            public void onMessageReceived(string fromClientId, JObject jsonMessage)
            {
                events.Add("message " + fromClientId + " " + jsonMessage.ToString(Newtonsoft.Json.Formatting.None));
            }

            public void onDisConnected(object clientId) { events.Add("disconnected " + clientId); }

            public void onExceptionCaught(Exception ex) { }

            public void onError(IMErrorInfo error) { events.Add("error " + error.getErrorCode()); }
        }
    }
}
