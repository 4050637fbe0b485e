/*
 * Stand-in server, not the real one (see Program.cs): the contents of data.json.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace FChatServer
{
    public class StandInData
    {
        public JObject root;
        public string imagesDir;

        public static StandInData Load(string file)
        {
            return new StandInData
            {
                root = JObject.Parse(File.ReadAllText(file)),
                imagesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "images")
            };
        }

        public string secretOf(string appkey)
        {
            JToken app = root["apps"].FirstOrDefault(a => (string)a["appkey"] == appkey);
            return app == null ? null : (string)app["secret"];
        }

        public JObject account(string userName, string password)
        {
            return (JObject)root["accounts"].FirstOrDefault(a => (string)a["user_name"] == userName && (string)a["password"] == password);
        }

        public JObject shop(string storeId)
        {
            return (JObject)root["shops"].FirstOrDefault(s => storeId != null && (string)s["store_id"] == storeId);
        }
    }
}
