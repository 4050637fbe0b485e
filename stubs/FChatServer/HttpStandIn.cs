/*
 * Stand-in server, not the real one (see Program.cs): the HTTP half. It answers the IM route lookup,
 * the buyer and seller logins, the seller info, the image upload token and upload, the images, the
 * update info and the home and shop pages, as ../shared/server-contract.md describes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FChatServer
{
    public class HttpStandIn
    {
        private readonly StandInData data;
        private readonly int imPort;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> loginTokens = new Dictionary<string, JObject>();
        private readonly HashSet<string> uploadTokens = new HashSet<string>();
        private readonly string uploadDir = Path.Combine(Path.GetTempPath(), "FChatServer-uploads");

        public string BaseUrl { get; private set; }

        public HttpStandIn(StandInData data, int imPort)
        {
            this.data = data;
            this.imPort = imPort;
        }

        public void Start(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(uploadDir);
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => handle(context));
            }
        }

        private void handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            try
            {
                byte[] body;
                using (MemoryStream ms = new MemoryStream())
                {
                    request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                string text = Encoding.UTF8.GetString(body);
                if (path == "im/route") json(context, route(text));
                else if (path == "user/login") json(context, login(parseForm(text), false));
                else if (path == "seller/login") json(context, login(parseForm(text), true));
                else if (path == "seller/info") json(context, sellerInfo(request.QueryString["token"]));
                else if (path == "image/token") json(context, imageToken(parseForm(text)));
                else if (path == "image/upload") json(context, upload(request.ContentType, body));
                else if (path == "update") json(context, ok(new JObject(((JObject)data.root["update"]).Properties()) { ["download"] = BaseUrl + (string)data.root["update"]["download"] }));
                else if (path == "home") html(context, home());
                else if (path == "shop") html(context, shopPage(request.QueryString["id"]));
                else if (path.StartsWith("images/")) image(context, path.Substring("images/".Length));
                else answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception ex)
            {
                answer(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private JObject route(string text)
        {
            JObject req;
            try
            {
                req = JObject.Parse(text);
            }
            catch
            {
                return new JObject { ["code"] = 10002 };
            }
            string token = (string)req["token"], clientId = (string)req["client_id"], appkey = (string)req["appkey"];
            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(appkey))
                return new JObject { ["code"] = 10002 };
            string secret = data.secretOf(appkey);
            if (secret == null)
                return new JObject { ["code"] = 10008 };
            string expected = md5Hex("client_id=" + clientId + "&appkey=" + appkey + "&app_sercret=" + secret);
            if (token != expected)
                return new JObject { ["code"] = 10004 };
            return new JObject { ["code"] = 1, ["data"] = new JObject { ["host"] = "127.0.0.1:" + imPort } };
        }

        private JObject login(Dictionary<string, string> form, bool seller)
        {
            string userName, password;
            form.TryGetValue("user_name", out userName);
            form.TryGetValue("password", out password);
            JObject account = data.account(userName, password);
            if (account == null)
                return new JObject { ["errcode"] = 1001, ["errmsg"] = "用户名或密码错误", ["data"] = "" };
            string token = Guid.NewGuid().ToString("N");
            lock (loginTokens) loginTokens[token] = account;
            JObject info = new JObject
            {
                ["token"] = token,
                ["upload_token"] = Guid.NewGuid().ToString("N"),
                ["user_id"] = (string)account["client_id"],
                [seller ? "name" : "user_name"] = (string)account["user_name"],
                ["user_head"] = BaseUrl + "images/" + (string)account["head"],
                ["upload_auth"] = Guid.NewGuid().ToString("N"),
                ["client_id"] = (string)account["client_id"]
            };
            return ok(seller ? info : new JObject { ["user_info"] = info });
        }

        private JObject sellerInfo(string token)
        {
            JObject account = accountOf(token);
            JObject shop = account == null ? null : data.shop((string)account["shop"]);
            if (shop == null)
                return new JObject { ["errcode"] = 2001, ["errmsg"] = "没有店铺", ["data"] = "" };
            JObject shopInfo = new JObject(shop.Properties().Where(p => p.Name != "erweima"));
            shopInfo["shop_logo"] = BaseUrl + "images/" + (string)shop["shop_logo"];
            return ok(new JObject
            {
                ["share_url"] = shopUrl(shop),
                ["erweima_url"] = BaseUrl + "images/" + (string)shop["erweima"],
                ["shop_info"] = shopInfo
            });
        }

        private JObject imageToken(Dictionary<string, string> form)
        {
            string token;
            form.TryGetValue("token", out token);
            if (accountOf(token) == null)
                return new JObject { ["errcode"] = 3001, ["errmsg"] = "token无效", ["data"] = "" };
            string uploadToken = Guid.NewGuid().ToString("N");
            lock (uploadTokens) uploadTokens.Add(uploadToken);
            return ok(new JObject { ["im_upload_token"] = uploadToken });
        }

        private JObject upload(string contentType, byte[] body)
        {
            string boundary = contentType == null ? null : contentType.Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("boundary=")).Select(p => p.Substring("boundary=".Length).Trim('"')).FirstOrDefault();
            if (boundary == null)
                return new JObject { ["errorcode"] = 101, ["data"] = "" };
            string token = null, fileName = null;
            byte[] file = null;
            foreach (byte[] part in splitParts(body, Encoding.ASCII.GetBytes("--" + boundary)))
            {
                int headerEnd = indexOf(part, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
                if (headerEnd < 0) continue;
                string headers = Encoding.UTF8.GetString(part, 0, headerEnd);
                byte[] content = new byte[part.Length - headerEnd - 4];
                Array.Copy(part, headerEnd + 4, content, 0, content.Length);
                string name = headerValue(headers, "name");
                if (name == "token") token = Encoding.UTF8.GetString(content);
                else if (name == "imageFile") { file = content; fileName = headerValue(headers, "filename"); }
            }
            bool known;
            lock (uploadTokens) known = token != null && uploadTokens.Contains(token);
            if (!known)
                return new JObject { ["errorcode"] = 100, ["data"] = "" };
            if (file == null)
                return new JObject { ["errorcode"] = 101, ["data"] = "" };
            string stored = Guid.NewGuid().ToString("N") + Path.GetExtension((fileName ?? "").Replace('\\', '/')).ToLowerInvariant();
            File.WriteAllBytes(Path.Combine(uploadDir, stored), file);
            return new JObject { ["errorcode"] = 0, ["data"] = new JObject { ["url"] = BaseUrl + "images/" + stored } };
        }

        private string home()
        {
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>首页</title></head><body><h1>店铺</h1><ul>");
            foreach (JObject shop in data.root["shops"])
                sb.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(shopUrl(shop))).Append("\">")
                  .Append(WebUtility.HtmlEncode((string)shop["shop_name"])).Append("</a></li>");
            return sb.Append("</ul></body></html>").ToString();
        }

        private string shopPage(string id)
        {
            JObject shop = data.shop(id);
            if (shop == null)
                return null;
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode((string)shop["shop_name"])).Append("</title></head><body><h1>")
                .Append(WebUtility.HtmlEncode((string)shop["shop_name"])).Append("</h1><dl>");
            foreach (string key in new[] { "company", "user_name", "region_name", "address", "phone" })
                sb.Append("<dt>").Append(key).Append("</dt><dd>").Append(WebUtility.HtmlEncode((string)shop[key])).Append("</dd>");
            return sb.Append("</dl></body></html>").ToString();
        }

        private void image(HttpListenerContext context, string name)
        {
            string file = null;
            if (name.Length > 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && !name.Contains(".."))
                file = new[] { uploadDir, data.imagesDir }.Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
            if (file == null)
            {
                answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            answer(context, 200, ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif" : "image/jpeg", File.ReadAllBytes(file));
        }

        private JObject accountOf(string token)
        {
            JObject account = null;
            lock (loginTokens) if (token != null) loginTokens.TryGetValue(token, out account);
            return account;
        }

        private string shopUrl(JObject shop)
        {
            return BaseUrl + "shop?id=" + Uri.EscapeDataString((string)shop["store_id"]);
        }

        private static JObject ok(JObject payload)
        {
            return new JObject { ["errcode"] = 0, ["errmsg"] = "", ["data"] = payload };
        }

        private static string md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToUpper();
        }

        private static Dictionary<string, string> parseForm(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                form[Uri.UnescapeDataString(key.Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }

        private static string headerValue(string headers, string name)
        {
            Match m = Regex.Match(headers, "\\b" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        // The parts between boundary lines, without the line breaks around them.
        private static List<byte[]> splitParts(byte[] body, byte[] delimiter)
        {
            List<byte[]> parts = new List<byte[]>();
            int at = indexOf(body, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                int next = indexOf(body, delimiter, start);
                if (next < 0) break;
                if (start + 1 < body.Length && body[start] == '\r' && body[start + 1] == '\n') start += 2;
                int end = next;
                if (end - 2 >= start && body[end - 2] == '\r' && body[end - 1] == '\n') end -= 2;
                byte[] part = new byte[end - start];
                Array.Copy(body, start, part, 0, part.Length);
                parts.Add(part);
                at = next;
            }
            return parts;
        }

        private static int indexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = from; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        private static void json(HttpListenerContext context, JObject body)
        {
            answer(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString()));
        }

        private static void html(HttpListenerContext context, string page)
        {
            if (page == null) answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            else answer(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(page));
        }

        private static void answer(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch
            {
            }
        }
    }
}
