/*
 * On a client that was never opened, sendMessage checks the message before the connection: null
 * gives 20050, 400 characters give 20040, and only a valid message reaches 20030.
 */
using com.ralvitec.net.im;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FChat.Tests.Library
{
    public class SendMessageTests
    {
        [Fact]
        public void SendMessageRefusesEmptyLongAndUnconnected()
        {
            NorriFenClient client = new NorriFenClient("0123456789abcdef0123456789abcdef");
            Assert.Equal(20050, client.sendMessage("x", null));
            Assert.Equal(20040, client.sendMessage("x", new JObject { { "text", new string('好', 400) } }));
            Assert.Equal(20030, client.sendMessage("x", new JObject { { "text", "hello" } }));
        }
    }
}
