/*
 * Parses a generic JSON reply into an integer code and a data string, with plain getters for both.
 */
using System;
using Newtonsoft.Json.Linq;

namespace com.ralvitec.net.im.Data
{
  public class DataHttpResponse
    {
        public int code { get; set; }
        public string data { get; set; }

        public int getResponseCode()
        {
            return code;
        }

        public string getResponseData()
        {
            return data;
        }
        /// <summary>
        /// Returns null if the source is not a JSON object, or if code is missing or not an
        /// integer. A missing data field gives an empty string instead of failing.
        /// </summary>
        public static DataHttpResponse parse(String source)
        {

            DataHttpResponse dg = new DataHttpResponse();
            try
            {
                JObject jo = JObject.Parse(source);
                // The indexer yields null when the key is absent, so ToString throws and the outer
                // catch returns null. A numeric string such as "200" is accepted too.
                dg.code = Convert.ToInt32(jo["code"].ToString());

                try
                {
                    // A nested object or array comes back as its JSON text, not parsed.
                    dg.data = jo["data"].ToString();
                }
                catch
                {
                    dg.data = "";
                }
            }
            catch
            {
                return null;
            }
            return dg;
        }
    }
}
