/*
 * Checks that IMHttpClient sends a GET's dictionary as an escaped query string. A one-request
 * HttpListener echoes the q parameter back as the body, and the reply reaches the test through the
 * OnHttpListenInterface callbacks.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.ralvitec.net.im.Http;
using Xunit;

namespace FChat.Tests.Library
{
    public class HttpClientTests
    {
        // A GET with a dictionary puts its pairs in the query string, where FChat's seller info
        // sends its token; a value must reach the server as it was given.
        [Fact]
        public void GetQueryKeepsSpecialCharactersInValues()
        {
            // Gets a free loopback port from the system, releases it and hands it to HttpListener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Thread answer = new Thread(() =>
            {
                HttpListenerContext context = server.GetContext();
                // Echoes q as the listener decoded it; a missing q gives an empty body.
                byte[] body = Encoding.UTF8.GetBytes(context.Request.QueryString["q"] ?? "");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            answer.Start();

            Listener listener = new Listener();
            IMHttpClient client = new IMHttpClient("http://127.0.0.1:" + port + "/echo");
            client.setHttpMethod(HttpMethod.Get);
            client.setOnHttpListen(listener);
            // The value holds a space, plus & and = that would split the pair if sent raw, + that
            // decodes to a space, and non-ASCII text; all of it must come back unchanged.
            client.setHttpReuestData(new Dictionary<string, string> { { "q", "a b&c=d+枫" } });
            client.exec();

            string got;
            // Waits up to 10 s for the listener. An error reply is queued as text too, so it fails
            // the equality check and shows its message instead of a timeout.
            Assert.True(listener.texts.TryTake(out got, 10000));
            Assert.Equal("a b&c=d+枫", got);
            answer.Join();
            server.Stop();
        }

        private class Listener : OnHttpListenInterface
        {
            public readonly BlockingCollection<string> texts = new BlockingCollection<string>();

            public void onHttpTextResponse(int httpIndex, string httpResponse) { texts.Add(httpResponse); }

            public void OnHttpBinaryResponse(IMHttpBindData bindData) { }

            public void OnHttpErrorReponse(int httpIndex, System.Exception ex) { texts.Add("error " + ex.Message); }
        }
    }
}
