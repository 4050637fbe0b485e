/*
 * Checks the message and HTTP reply models that FChat exchanges as JSON. A chat message goes to
 * JSON through JsonMessage and comes back as a tbChatMessage. Each server reply is parsed in
 * stages: JsonHttpResponse reads the errcode, errmsg and data envelope, and the data part is
 * handed to a parse method for its type. Every parse method tested here returns null on malformed
 * or incomplete input instead of throwing.
 */
using FChat.Data;
using FChat.HttpData;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FChat.Tests.FChat
{
    public class MessageTests
    {
        /// <summary>
        /// Builds an image message from ME to YOU with every field set, so a round trip that drops
        /// any field fails an assertion.
        /// </summary>
        private static tbChatMessage imageMessage()
        {
            tbUserInfo me = new tbUserInfo { ClientId = "ME", Nickname = "小枫", Avatar = "http://x/me.png" };
            tbUserInfo other = new tbUserInfo { ClientId = "YOU", Nickname = "买家", Avatar = "http://x/you.png" };
            tbChatMessage msg = new tbChatMessage(me, other);
            msg.ChatType = (int)ChatMessageType.Image;
            msg.ChatContent = "看图";
            msg.Extras = "http://x/images/p.jpg";
            msg.ChatDate = "2026-12-18 09:30:15";
            msg.ClientId_Group = "1001";
            return msg;
        }

        [Fact]
        public void MessageGoesThroughJsonAndBack()
        {
            tbChatMessage sent = imageMessage();
            string json = JsonMessage.parseToJson(new JsonMessage(sent));
            // Reformatting the JSON through JObject before parsing means parse must not depend on
            // the exact layout parseToJson produced; the direction comes from the constructor
            // argument, not from the JSON.
            tbChatMessage received = new tbChatMessage(JsonMessage.parse(JObject.Parse(json).ToString()), MessageDirection.ChatFrom);

            Assert.Equal("ME", received.ClientId_From);
            Assert.Equal("YOU", received.ClientId_To);
            Assert.Equal("小枫", received.ClientId_From_Nickname);
            Assert.Equal("买家", received.ClientId_To_Nickname);
            Assert.Equal("http://x/me.png", received.ClientId_From_Avatar);
            Assert.Equal((int)ChatMessageType.Image, received.ChatType);
            Assert.Equal("看图", received.ChatContent);
            Assert.Equal("http://x/images/p.jpg", received.Extras);
            Assert.Equal("1001", received.ClientId_Group);
            Assert.Equal("2026-12-18 09:30:15", received.ChatDate);
            Assert.Equal(MessageDirection.ChatFrom, received.messageDirection);
        }

        [Fact]
        public void BrokenMessageParsesToNull()
        {
            // Truncated JSON and a message that has only a recipient both give null rather than an
            // exception.
            Assert.Null(JsonMessage.parse("{\"to_client_id\":"));
            Assert.Null(JsonMessage.parse("{\"to_client_id\":\"a\"}"));
        }

        [Fact]
        public void TransferredMeaningNamesEmojiAndImages()
        {
            tbChatMessage text = imageMessage();
            text.ChatType = (int)ChatMessageType.Text;
            // In text, each token of the form 0x1f600 is replaced by the emoji placeholder and the
            // surrounding text is kept.
            text.ChatContent = "你好0x1f600再见0x1f601";
            Assert.Equal("你好[表情]再见[表情]", text.getTransferredMeaning());

            // An image message gives the picture placeholder whatever its ChatContent holds.
            Assert.Equal("[图片]", imageMessage().getTransferredMeaning());
        }

        [Fact]
        public void LoginResponsesParse()
        {
            JsonHttpResponse buyer = JsonHttpResponse.parse("{\"errcode\":0,\"errmsg\":\"\",\"data\":{\"user_info\":{\"token\":\"t\",\"upload_token\":\"u\",\"user_id\":\"7\",\"user_name\":\"wang\",\"user_head\":\"h\",\"upload_auth\":\"a\",\"client_id\":\"C\"}}}");
            // A buyer login nests the user fields in data.user_info, so the reply is parsed in two
            // steps: first as the login response, then its user_info.
            JsonUserInfoInLoginResponse user = JsonUserInfoInLoginResponse.parseUserLogin(JsonLoginResponse.parse(buyer.data).user_info);
            Assert.Equal("wang", user.user_name);
            Assert.Equal("C", user.client_id);
            Assert.Equal("t", user.token);

            // A seller login puts the fields straight in data and calls the user "name", and
            // parseSellerLogin maps that to user_name; this reply also has no errmsg, which parses
            // to an empty string.
            JsonHttpResponse seller = JsonHttpResponse.parse("{\"errcode\":0,\"data\":{\"token\":\"t\",\"upload_token\":\"u\",\"user_id\":\"7\",\"name\":\"小枫\",\"user_head\":\"h\",\"upload_auth\":\"a\",\"client_id\":\"S\"}}");
            Assert.Equal("", seller.errmsg);
            JsonUserInfoInLoginResponse sellerInfo = JsonUserInfoInLoginResponse.parseSellerLogin(seller.data);
            Assert.Equal("小枫", sellerInfo.user_name);
            // parseUserLogin returns null for the seller layout.
            Assert.Null(JsonUserInfoInLoginResponse.parseUserLogin(seller.data));

            // A refusal carries the error code and text, with data as an empty string, and still
            // parses.
            JsonHttpResponse refused = JsonHttpResponse.parse("{\"errcode\":1001,\"errmsg\":\"用户名或密码错误\",\"data\":\"\"}");
            Assert.Equal(1001, refused.errcode);
            Assert.Equal("用户名或密码错误", refused.errmsg);
            // A non-JSON body and a login response without user_info both give null.
            Assert.Null(JsonHttpResponse.parse("<html>"));
            Assert.Null(JsonLoginResponse.parse("{}"));
        }

        [Fact]
        public void SellerInfoParses()
        {
            JsonShopInfo shop = JsonShopInfo.parse("{\"share_url\":\"s\",\"erweima_url\":\"e\",\"shop_info\":{\"store_id\":\"1001\",\"shop_name\":\"枫叶汽配\",\"shop_logo\":\"l\",\"user_name\":\"u\",\"region_name\":\"r\",\"address\":\"a\",\"phone\":\"p\",\"state\":\"1\",\"company\":\"c\"}}");
            // The shop fields come from the nested shop_info, with store_id read as shop_id and
            // state as status, while share_url comes from the outer object; without shop_info the
            // whole parse gives null.
            Assert.Equal("1001", shop.shop_id);
            Assert.Equal("枫叶汽配", shop.shop_name);
            Assert.Equal("1", shop.status);
            Assert.Equal("s", shop.share_url);
            Assert.Null(JsonShopInfo.parse("{\"share_url\":\"s\"}"));
        }

        [Fact]
        public void UpdateAndImageResponsesParse()
        {
            // The key lasest_version is spelled as the server sends it; a reply without version
            // and download gives null.
            JsonUpdateInfo update = JsonUpdateInfo.parse("{\"level\":\"4\",\"lasest_version\":\"2.0\",\"download\":\"http://x/d\"}");
            Assert.Equal("4", update.level);
            Assert.Equal("2.0", update.lasest_version);
            Assert.Equal("http://x/d", update.download);
            Assert.Null(JsonUpdateInfo.parse("{\"level\":\"4\"}"));

            // The upload-token reply parses to its token, and a non-JSON body gives null.
            Assert.Equal("up", JsonImageResponse.parseToken("{\"im_upload_token\":\"up\"}").im_upload_token);
            Assert.Null(JsonImageResponse.parseToken("nothing"));

            // Upload replies parse in two steps, errorcode and data first, then the url inside
            // data. A failure code without data still parses, but data without errorcode gives
            // null, and so does a url step without a url.
            JsonImageResponse uploaded = JsonImageResponse.parseData("{\"errorcode\":0,\"data\":{\"url\":\"http://x/images/a.jpg\"}}");
            Assert.Equal(0, uploaded.errorcode);
            Assert.Equal("http://x/images/a.jpg", JsonImageResponse.parseUrl(uploaded.data).url);
            Assert.Equal(100, JsonImageResponse.parseData("{\"errorcode\":100}").errorcode);
            Assert.Null(JsonImageResponse.parseData("{\"data\":\"\"}"));
            Assert.Null(JsonImageResponse.parseUrl("{}"));
        }
    }
}
