/*
 * Converts chat messages between the local tbChatMessage record and a JSON object with snake_case
 * keys. The public constructor maps a record field by field, parseToJson serializes it indented,
 * and parse reads JSON back, filling optional keys with defaults and returning null when a
 * required key is missing or a value does not convert. A small extension method gives each
 * ChatMessageType a bracketed text label.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace FChat.Data
{
    public static class ChatMessageTypeDesc
    {
        public static String Desc(this ChatMessageType e)
        {
            // Indexes by the enum's integer value, so slot 6 holds an empty string that keeps
            // System (7) on "[系统消息]"; for example Order (5) gives "[订单]", and any value below 0 or
            // above 7 throws.
            String[] CDesc = { "[文本]", "[图片]", "[文件]", "[声音]", "[商品]", "[订单]", "", "[系统消息]" };
            return CDesc[(int)e];
        }
    }


    public class JsonMessage
    {
         public string to_client_id { get; set;}
         public string to_client_avatar{ get; set;}
         public string to_client_type{ get; set;}
         public string from_client_id{ get; set;}
         public string from_client_avatar{ get; set;}
         public string from_client_type{ get; set;}
         public int channel_type{ get; set;}
         public long date{ get; set;}
         public string to_nick_name{ get; set;}
         public string from_nick_name{ get; set;}
         public string version{ get; set;}
         public int type{ get; set;}
         public string from_store_id{ get; set; }

         //当前店铺登录的汽车id
         public string default_car { get; set; }

        public JsonMessageData data { get; set; }


        /// <summary>
        /// Used only by parse, which fills the fields itself.
        /// </summary>
        private JsonMessage()
        {
        }

        public JsonMessage(tbChatMessage chatMessage)
        {
            to_client_id= chatMessage.ClientId_To;
            to_client_avatar = chatMessage.ClientId_To_Avatar;
            to_nick_name = chatMessage.ClientId_To_Nickname;
            to_client_type = chatMessage.ClientId_To_Type;

            from_client_id = chatMessage.ClientId_From;
            from_client_avatar = chatMessage.ClientId_From_Avatar;
            from_nick_name = chatMessage.ClientId_From_Nickname;
            from_client_type = chatMessage.ClientId_From_Type;

            default_car = chatMessage.Default_Car;

            from_store_id = chatMessage.ClientId_Group;

            channel_type = chatMessage.ChannelType;
            version = Convert.ToString( chatMessage.Version);
            type =  chatMessage.ChatType;
            // ChatDate is kept as a text date; it is turned into a DateTime and then into the
            // numeric stamp sent as date.
            DateTime dt = FCSetting.ChDate2DateTime(chatMessage.ChatDate);
            date = Common.DateTimeToStamp(dt);

            data = new JsonMessageData();
            data.content = chatMessage.ChatContent;

            // Extras is routed by message type: Image, File and Voice each fill their own URL
            // field, Product and Order share product_url, and Text, System or any other value
            // leave all URL fields unset.
            switch(chatMessage.ChatType)
            {
                case (int)ChatMessageType.Text:
                break;
                case (int)ChatMessageType.Image:
                        data.image_url = chatMessage.Extras;
                break;
                case (int)ChatMessageType.File:
                        data.file_url = chatMessage.Extras;
                    break;
                case (int)ChatMessageType.Voice:
                        data.voice_url = chatMessage.Extras;
                    break;
                case (int)ChatMessageType.Product:
                case (int)ChatMessageType.Order:
                        data.product_url = chatMessage.Extras;
                break;
            }
        }

        public static string parseToJson(JsonMessage req)
        {
            return  JsonConvert.SerializeObject(req,Formatting.Indented);
        }

        public String getTextContent()
        {
            return this.data.content;
        }

        public void setTextContent(String txt)
        {
            data.content = txt;
        }

        public static JsonMessage parse(string source)
        {
            try
            {
                // Malformed text makes JObject.Parse throw; the error is printed and null
                // returned, the same result the JObject overload gives for bad content.
                return parse(JObject.Parse(source));
            }
            catch (Exception ex)
            {
                Console.WriteLine("go FCMessage parse()");
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        public static JsonMessage parse(JObject jsonObj)
        {
            JsonMessage Msg = new JsonMessage();
            try
            {
                // These keys are required: a missing key makes the indexer return null, ToString
                // then throws, and the outer catch turns the whole message into null.
                Msg.to_client_id = jsonObj["to_client_id"].ToString();
                Msg.to_client_avatar = jsonObj["to_client_avatar"].ToString();
                Msg.from_client_id = jsonObj["from_client_id"].ToString();
                Msg.from_client_avatar = jsonObj["from_client_avatar"].ToString();
                Msg.to_nick_name = jsonObj["to_nick_name"].ToString();
                Msg.from_nick_name = jsonObj["from_nick_name"].ToString();

                // Optional keys: when absent, the type, car and store fields fall back to an empty
                // string and version falls back to "1".
                try
                {
                    Msg.to_client_type = jsonObj["to_client_type"].ToString();
                }
                catch
                {
                    Msg.to_client_type = "";
                }

                try
                {
                    Msg.from_client_type = jsonObj["from_client_type"].ToString();
                }
                catch
                {
                    Msg.from_client_type = "";
                }

                try
                {
                    Msg.default_car = jsonObj["default_car"].ToString();
                }
                catch
                {
                    Msg.default_car = "";
                }
                try
                {
                    Msg.version = jsonObj["version"].ToString();
                }
                catch
                {
                    Msg.version = "1";
                }

                try
                {
                    Msg.from_store_id = jsonObj["from_store_id"].ToString();
                }
                catch
                {
                    Msg.from_store_id = "";
                }

                    // Numbers go through ToString before conversion, so both "3" and 3 are
                    // accepted, while non-numeric text makes parse return null.
                    Msg.channel_type =Convert.ToInt32( jsonObj["channel_type"].ToString());
                    Msg.date =  Convert.ToInt64( jsonObj["date"].ToString());
                    Msg.type = Convert.ToInt32(jsonObj["type"].ToString());
                    // The data object is turned back into JSON text and handed to
                    // JsonMessageData.parse.
                    Msg.data = JsonMessageData.parse((jsonObj["data"].ToString()));
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("go FCMessage parse()");
                Console.WriteLine(ex.ToString());
                return null;
            }
            return Msg;
        }
    }
    
}
