/*
 * Sends one HTTP request per exec call and reports the outcome through an OnHttpListenInterface
 * callback. Callers set the URL, method, request data, index and listener, then call exec, which
 * picks how to send from the data's type. A string becomes a text/plain body, and a string
 * dictionary becomes a query string on GET or a form body on POST. The send runs asynchronously on
 * a fresh HttpClient, so exec returns before the listener hears of a text, binary or error result.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Text;
using System.Net;

namespace com.ralvitec.net.im.Http
{
    public class IMHttpClient
    {
        private HttpMethod httpMethod;
        private string httpUrl;
        /// <summary>
        /// Passed back in every listener callback so one listener can tell which request finished.
        /// </summary>
        private int httpIDX;
        private OnHttpListenInterface onHttpListen;

        private Object httpRequestData;// string or dictionary
        /// <summary>
        /// True by default, which reads the body as a string. False reads bytes and wraps them,
        /// with bindObj, in IMHttpBindData.
        /// </summary>
        private bool isTextResponse;
        /// <summary>
        /// Opaque object passed back unchanged, only in the binary callback.
        /// </summary>
        private Object bindObj;

        public IMHttpClient()
        {
            httpMethod = HttpMethod.Post;
            httpUrl = "";
            httpIDX = 0;
            isTextResponse = true;
        }

        public IMHttpClient(String url)
        {
            httpMethod = HttpMethod.Post;
            httpUrl = url;
            httpIDX = 0;
            isTextResponse = true;
        }
        public void setBindObj(Object obj)
        {
            bindObj = obj;
        }
        public void setHttpReuestData(Object reqData)
        {
            this.httpRequestData = reqData;
        }

        public void setOnHttpListen(OnHttpListenInterface onhttplisten)
        {
            onHttpListen = onhttplisten;
        }

        public void setHttpIDX(int idx)
        {
            httpIDX = idx;
        }

        public void setUrl(String url)
        {
            httpUrl = url;
        }

        public void setHttpMethod(HttpMethod m)
        {
            httpMethod = m;
        }


        public void setTextResponse(bool isText)
        {
            this.isTextResponse = isText;
        }


        /// <summary>
        /// Overwrites the index, URL and data, so these replace anything set earlier through the
        /// setters.
        /// </summary>
        public void exec(int idx, String url, object reqData)
        {
            httpIDX = idx;
            httpUrl = url;
            httpRequestData = reqData;
            exec();

        }

        public void exec(String url)
        {
            httpUrl = url;
            exec();
        }
        /// <summary>
        /// Null or other-typed request data throws inside the try and is reported to the listener
        /// with the current index. If there is no listener, nothing else happens.
        /// </summary>
        public void exec()
        {
            try
            {

                if (httpRequestData is string)
                {
                    doPostGet((string)httpRequestData);
                }
                else if (httpRequestData is Dictionary<String, String>)
                {


                    if (httpMethod == HttpMethod.Get)
                    {

                        StringBuilder sb = new StringBuilder();
                        foreach (KeyValuePair<string, string> pair in (Dictionary<String, String>)httpRequestData)
                        {
                            // Each pair becomes key=value& with both parts URL-encoded. For
                            // example, {a: "x y"} gives "a=x+y&", and the trailing ampersand
                            // stays.
                            sb.Append(WebUtility.UrlEncode(pair.Key)).Append("=").Append(WebUtility.UrlEncode(pair.Value)).Append("&");
                        }
                        // If the URL already contains "?", the parameters are joined with "&".
                        // Because httpUrl itself is changed, the appended query stays on this
                        // instance.
                        if (httpUrl.IndexOf("?") > 0)
                        {
                            httpUrl = httpUrl + "&" + sb.ToString();
                        }
                        else
                        {
                            httpUrl = httpUrl + "?" + sb.ToString();
                        }
                        doPostGet(null);
                    }
                    else
                    {
                        // On POST, doPostGet sends the dictionary as a form-encoded body, so no
                        // query is built here.
                        doPostGet(null);
                    }

                }
                else
                {
                    throw new Exception(" httpRequest Data is error!");
                }
            }
            catch (Exception ex)
            {
                if (onHttpListen != null)
                {
                    onHttpListen.OnHttpErrorReponse(httpIDX, ex);
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Every outcome, failures included,
        /// reaches the caller only through the listener.
        /// </summary>
        private async void doPostGet(String strContent)
        {
            // The handler decompresses GZip responses transparently.
            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip
            };
            using (HttpClient httpClient = new HttpClient(httpClientHandler))
            {
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(
                         httpMethod, new Uri(httpUrl)
                   );



                    // A non-empty string takes priority over the dictionary. On POST, a dictionary
                    // becomes an application/x-www-form-urlencoded body, while a GET with a
                    // dictionary sends no body.
                    if (!string.IsNullOrEmpty(strContent))
                    {
                        request.Content = new StringContent(strContent, Encoding.UTF8, "text/plain");
                    }
                    else if (httpMethod == HttpMethod.Post)
                    {
                        if (httpRequestData is Dictionary<String, String>)
                        {
                            FormUrlEncodedContent content = new FormUrlEncodedContent((Dictionary<String, String>)httpRequestData);
                            request.Content = content;
                        }
                    }
                    // Ten-second limit. A timeout surfaces as an exception and goes to the error
                    // callback.
                    httpClient.Timeout = new TimeSpan(0, 0, 10);
                    HttpResponseMessage response = await httpClient.SendAsync(request);

                    // A non-2xx status throws HttpRequestException, which routes to the error
                    // callback instead of a response callback.
                    response.EnsureSuccessStatusCode();

                    if (isTextResponse)
                    {
                        string r = await response.Content.ReadAsStringAsync();
                        if (onHttpListen != null)
                        {
                            onHttpListen.onHttpTextResponse(httpIDX, r);
                        }
                        return;
                    }
                    else
                    {
                        Byte[] content = await response.Content.ReadAsByteArrayAsync();
                        if (onHttpListen != null)
                        {
                            // The binary result also carries the URL, including any appended
                            // query, the raw response message and bindObj.
                            IMHttpBindData bindData = new IMHttpBindData();
                            bindData.httpUrl = httpUrl;
                            bindData.httpIDX = httpIDX;
                            bindData.response = response;
                            bindData.bindObj = bindObj;
                            bindData.dataBytes = content;
                            onHttpListen.OnHttpBinaryResponse(bindData);
                        }
                        return;
                    }
                }
                catch (Exception hre)
                {
                    // Errors go to the console as well as to the listener.
                    Console.WriteLine(hre);
                    if (onHttpListen != null)
                    {
                        onHttpListen.OnHttpErrorReponse(httpIDX, hre);
                    }
                    return;
                }
            }
        }

    }
}
