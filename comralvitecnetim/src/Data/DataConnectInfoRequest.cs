/*
 * Request body for connecting a client. The constructor fixes module 1 and order 1, callers fill
 * in the identity fields, and parseToJson turns the object into indented JSON with Json.NET.
 */
using Newtonsoft.Json;
using System;

namespace com.ralvitec.net.im.Data
{
    class DataConnectInfoRequest
    {
        public int module { get; set; }
        public int order { get; set; }
        public String device_id { get; set; }
        public String me_client_id { get; set; }
        public String appkey { get; set; }
        public String platform { get; set; }

        public DataConnectInfoRequest()
        {
            module = 1;
            order = 1;

        }

        /// <summary>
        /// Property names are written exactly as declared, so the snake_case names become the JSON
        /// keys. Strings left unset are written as null.
        /// </summary>
        public static String parseToJson(DataConnectInfoRequest req)
        {
            return JsonConvert.SerializeObject(req, Formatting.Indented);
        }
    }
}
