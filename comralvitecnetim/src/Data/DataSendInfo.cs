/*
 * Outgoing message record with module 1 and order 5 by default, a JSON object payload and the
 * target client id. Json.NET converts it to and from JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.ralvitec.net.im.Data
{
    public class DataSendInfo
    {        
        public int module { get; set; }
        public int order { get; set; }
        public JObject msg_content { get; set; }
        public string target_client_id { get; set; }

        public  DataSendInfo()
        {
            module = 1;
            order = 5;
        }

        public static String parseToJson(DataSendInfo req)
        {
            return JsonConvert.SerializeObject(req, Formatting.Indented);
        }

        /// <summary>
        /// Keys missing from the text keep the constructor defaults, because Json.NET runs the
        /// parameterless constructor before filling in properties.
        /// </summary>
        public static DataSendInfo parseToDataSendInfo(string req)
        {
            return JsonConvert.DeserializeObject<DataSendInfo>(req);
        }
    }
}
