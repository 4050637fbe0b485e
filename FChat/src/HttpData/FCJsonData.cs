/*
 * Turns JSON text from HTTP responses into small data objects using Newtonsoft's JObject. Each
 * parse method reads named keys and calls ToString on them. An absent key makes the indexer return
 * null and that ToString call throw, and the surrounding catch turns this, or malformed JSON, into
 * a null result. Nested nodes such as data, user_info and shop_info are kept or re-read as JSON
 * text, the same form every parse method here takes as input.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FChat.HttpData
{
    /// <summary>
    /// Store details from a response whose top level holds share_url, erweima_url and a nested
    /// shop_info object.
    /// </summary>
    public class JsonShopInfo
    {
        string _shop_id;
        public string shop_id
        {
            get { return _shop_id; }
            set { _shop_id = value; }
        }

        string _shop_name;

        public string shop_name
        {
            get { return _shop_name; }
            set { _shop_name = value; }
        }

        string _shop_logo;
        public string shop_logo
        {
            get { return _shop_logo; }
            set { _shop_logo = value; }
        }
        string _user_name;
        public string user_name
        {
            get { return _user_name; }
            set { _user_name = value; }
        }
        string _region_name;
        public string region_name
        {
            get { return _region_name; }
            set { _region_name = value; }
        }
        string _address;
        public string address
        {
            get { return _address; }
            set { _address = value; }
        }
        string _phone;
        public string phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        string _status;
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }
        string _company;
        public string company
        {
            get { return _company; }
            set { _company = value; }
        }

        string _share_url;
        public string share_url
        {
            get { return _share_url; }
            set { _share_url = value; }
        }
        string _erweima_url;
        public string erweima_url
        {
            get { return _erweima_url; }
            set { _erweima_url = value; }
        }


        /// <summary>
        /// status defaults to "4" only for an instance built directly; parse either overwrites it
        /// from the state key or returns null.
        /// </summary>
        public JsonShopInfo()
        {
            status = "4";
        }

        public static JsonShopInfo parse(string source)
        {
            JsonShopInfo rt = new JsonShopInfo();
            try
            {
                JObject jobj = JObject.Parse(source);
                rt.share_url = jobj["share_url"].ToString();
                rt.erweima_url = jobj["erweima_url"].ToString();

                // shop_info is turned back into JSON text and parsed again. If it is not a JSON
                // object this throws, and the whole parse returns null.
                JObject shopInfoObj = JObject.Parse(jobj["shop_info"].ToString());
                // The id is read from the key store_id, not shop_id.
                rt.shop_id = shopInfoObj["store_id"].ToString();
                rt.shop_name = shopInfoObj["shop_name"].ToString();

                rt.shop_logo = shopInfoObj["shop_logo"].ToString();
                rt.user_name = shopInfoObj["user_name"].ToString();
                rt.region_name = shopInfoObj["region_name"].ToString();
                rt.address = shopInfoObj["address"].ToString();
                rt.phone = shopInfoObj["phone"].ToString();
                // status is read from the key state.
                rt.status = shopInfoObj["state"].ToString();
                rt.company = shopInfoObj["company"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
    }

    /// <summary>
    /// Generic envelope: errcode is required, while data and errmsg are optional and become "" when
    /// absent.
    /// </summary>
    public class JsonHttpResponse
    {
        int _errcode;
        public int errcode
        {
            get { return _errcode; }
            set { _errcode = value; }
        }
        string _data;
        public string data
        {
            get { return _data; }
            set { _data = value; }
        }
        string _errmsg;
        public string errmsg
        {
            get { return _errmsg; }
            set { _errmsg = value; }
        }

        public static JsonHttpResponse parse(string source)
        {
            JsonHttpResponse rt = new JsonHttpResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                // errcode goes through its text form into Convert.ToInt32, so a missing or
                // non-integer value makes the whole parse return null.
                rt.errcode = Convert.ToInt32(jobj["errcode"].ToString());
                try
                {
                    // For an object or array node, ToString gives its JSON text, which the other
                    // parse methods accept as input.
                    rt.data = jobj["data"].ToString();
                }
                catch
                {
                    rt.data = "";
                }
                try
                {
                    rt.errmsg = jobj["errmsg"].ToString();
                }
                catch
                {
                    rt.errmsg = "";
                }

            }
            catch
            {
                return null;
            }
            return rt;
        }
    }

    /// <summary>
    /// Keeps only the user_info node, as JSON text in the form parseUserLogin and parseSellerLogin
    /// take.
    /// </summary>
    public class JsonLoginResponse
    {
        string _user_info;
        public string user_info
        {
            get { return _user_info; }
            set { _user_info = value; }
        }

        public static JsonLoginResponse parse(string source)
        {
            JsonLoginResponse rt = new JsonLoginResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                rt.user_info = jobj["user_info"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
    }

    public class JsonUserInfoInLoginResponse
    {
        public string token;//当前token
        public string upload_token;//上传使用的token
        public string user_id;//用户ID
        public string user_name;//用户名
        public string user_head;//用户头像
        public string upload_auth;//用户auth字段，用于重新获取token
        public string client_id;//ID

        /// <summary>
        /// Neither parser reads savePassword, autoLogin or password from JSON; after parsing they
        /// keep their defaults of false, false and null.
        /// </summary>
        public bool savePassword { get; set; }//是否保存密码
        public bool autoLogin { get; set; }//是否自动登录
        public string password { get; set; }

        /// <summary>
        /// All seven keys are required, and any one missing yields null.
        /// </summary>
        public static JsonUserInfoInLoginResponse parseUserLogin(string source)
        {
            JsonUserInfoInLoginResponse rt = new JsonUserInfoInLoginResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                rt.token = jobj["token"].ToString();
                rt.upload_token = jobj["upload_token"].ToString();
                rt.user_id = jobj["user_id"].ToString();
                rt.user_name = jobj["user_name"].ToString();
                rt.user_head = jobj["user_head"].ToString();
                rt.upload_auth = jobj["upload_auth"].ToString();
                rt.client_id = jobj["client_id"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
        public static JsonUserInfoInLoginResponse parseSellerLogin(string source)
        {
            JsonUserInfoInLoginResponse rt = new JsonUserInfoInLoginResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                rt.token = jobj["token"].ToString();
                rt.upload_token = jobj["upload_token"].ToString();

                rt.user_id = jobj["user_id"].ToString();
                //取到名字
                rt.user_name = jobj["name"].ToString();

                rt.user_head = jobj["user_head"].ToString();
                rt.upload_auth = jobj["upload_auth"].ToString();
                rt.client_id = jobj["client_id"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
    }

    /// <summary>
    /// Update notice. All three keys must be present, and each property name equals the JSON key
    /// parse reads for it.
    /// </summary>
    public class JsonUpdateInfo
    {
        string _level;
        public string level
        {
            get { return _level; }
            set { _level = value; }
        }
        string _lasest_version;
        public string lasest_version
        {
            get { return _lasest_version; }
            set { _lasest_version = value; }
        }
        string _download;
        public string download
        {
            get { return _download; }
            set { _download = value; }
        }

        public static JsonUpdateInfo parse(string source)
        {
            JsonUpdateInfo rt = new JsonUpdateInfo();
            try
            {
                JObject jobj = JObject.Parse(source);
                rt.level = jobj["level"].ToString();
                rt.lasest_version = jobj["lasest_version"].ToString();
                rt.download = jobj["download"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
    }

    /// <summary>
    /// Shared by three parsers that each read a different response shape. Each fills only its own
    /// fields and leaves the rest at null or 0.
    /// </summary>
    public class JsonImageResponse
    {
        string _im_upload_token;
        public string im_upload_token
        {
            get { return _im_upload_token; }
            set { _im_upload_token = value; }
        }
        int _errorcode;
        public int errorcode
        {
            get { return _errorcode; }
            set { _errorcode = value; }
        }
        string _data;
        public string data
        {
            get { return _data; }
            set { _data = value; }
        }
        string _url;
        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        public static JsonImageResponse parseToken(string source)
        {
            JsonImageResponse rt = new JsonImageResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                // im_upload_token is the only key read, so it is the only one required.
                rt.im_upload_token = jobj["im_upload_token"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }

        public static JsonImageResponse parseData(string source)
        {
            JsonImageResponse rt = new JsonImageResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                // Same rule as JsonHttpResponse: the code must be an integer and data is optional.
                // The key here is errorcode, not errcode.
                rt.errorcode = Convert.ToInt32(jobj["errorcode"].ToString());
                try
                {
                    rt.data = jobj["data"].ToString();
                }
                catch
                {
                    rt.data = "";
                }
            }
            catch
            {
                return null;
            }
            return rt;
        }

        public static JsonImageResponse parseUrl(string source)
        {
            JsonImageResponse rt = new JsonImageResponse();
            try
            {
                JObject jobj = JObject.Parse(source);
                // Only url is read; any other key is ignored.
                rt.url = jobj["url"].ToString();
            }
            catch
            {
                return null;
            }
            return rt;
        }
    }
}
