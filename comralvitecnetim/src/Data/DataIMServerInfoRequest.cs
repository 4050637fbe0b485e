/*
 * Request body asking for the IM server address. The constructor fixes module 1 and order 4, the
 * caller supplies token, client_id and appkey, and parseToJson serializes the object as indented
 * JSON.
 */
using Newtonsoft.Json;
using System;

namespace com.ralvitec.net.im.Data
{
    class DataIMServerInfoRequest
    {
        public int module { get; set; }
        public int order { get; set; }        
        public String token { get; set; }
        public String client_id { get; set; }
        public String appkey { get; set; }

        public DataIMServerInfoRequest()
        {
            module = 1;
            order = 4;

        }

        public static String parseToJson(DataIMServerInfoRequest req)
        {
            return JsonConvert.SerializeObject(req, Formatting.Indented);
        }        
    }
}
