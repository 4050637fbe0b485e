/*
 * Plain holder for one HTTP exchange: index, URL, an attached object, raw bytes and the response,
 * handed to OnHttpBinaryResponse.
 */
using System;
using System.Net.Http;

namespace com.ralvitec.net.im.Http
{
    public class IMHttpBindData
    {
        public int httpIDX { get; set; }
        public String httpUrl { get; set; }
        public object bindObj { get; set; }
        public byte[] dataBytes { get; set; }
        public HttpResponseMessage response { get; set; }

        public IMHttpBindData()
        {
        }
    }
}
