/*
 * Incoming message record. parse reads module, order, sender id and message content from JSON, and
 * parseToJson writes the same fields back out. The constructor defaults to module 1 and order 5,
 * the same pair DataSendInfo uses for outgoing messages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.ralvitec.net.im.Data
{
    class DataRecvInfo
    {
        public int module { get; set; }
        public int order { get; set; }        
        public JObject msg_content { get; set; }
        public String from_client_id { get; set; }        

        public DataRecvInfo()
        {
            module = 1;
            order = 5;

        }

        public static String parseToJson(DataRecvInfo rsp)
        {
            return JsonConvert.SerializeObject(rsp, Formatting.Indented);
        }        
        /// <summary>
        /// Any missing or malformed field makes the whole parse return null rather than a partial
        /// object.
        /// </summary>
        public static DataRecvInfo parse(String source)
        {
            DataRecvInfo p = new DataRecvInfo();
            try
            {
                JObject jo = JObject.Parse(source);
                // Because each token is turned into text before Convert.ToInt32, a numeric string
                // such as "5" is accepted as well as a number.
                p.module = Convert.ToInt32(jo["module"].ToString());
                p.order = Convert.ToInt32(jo["order"].ToString());
                p.from_client_id = jo["from_client_id"].ToString();
                // msg_content is re-parsed from its text, so it must hold a JSON object. A string
                // containing object text also works, while an array or plain value makes the parse
                // return null.
                p.msg_content = JObject.Parse(jo["msg_content"].ToString());                
            }
            catch
            {
                return null;
            }
            return p;
        }
    }
}
