/*
 * Holds the address read from a JSON reply's host field and splits it into host and port text.
 */
using Newtonsoft.Json.Linq;
using System;

namespace com.ralvitec.net.im.Data
{
    class DataIMServerInfoResponse
    {
        public String host { get; set; }

        public String getHost()
        {
            return host.Split(':')[0];
        }

        public String getPort()
        {
            return host.Split(':')[1];
        }

        /// <summary>
        /// Null on malformed JSON or a missing host key.
        /// </summary>
        public static DataIMServerInfoResponse parse(String source)
        {

            DataIMServerInfoResponse dg = new DataIMServerInfoResponse();
            try
            {
                JObject jo = JObject.Parse(source);
                dg.host = jo["host"].ToString();                
            }
            catch
            {
                return null;
            }
            return dg;
        }
    }
}
