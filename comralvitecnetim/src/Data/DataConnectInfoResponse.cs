/*
 * Reads the connect reply by reusing DataHttpResponse.parse and keeping only its code.
 */
using System;

namespace com.ralvitec.net.im.Data
{
    class DataConnectInfoResponse
    {
        public int code { get; set; }

        public static DataConnectInfoResponse parse(String source)
        {
            DataHttpResponse rsp = DataHttpResponse.parse(source);
            // Null means the text was not a JSON object or had no integer code, and that null is
            // passed on to the caller.
            if (rsp == null)
            {
                return null;
            }
            else
            {
                return new DataConnectInfoResponse() { code = rsp.code };
            }
        }
    }
}
