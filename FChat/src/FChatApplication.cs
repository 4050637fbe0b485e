/*
 * The program's environment: EnvironmentConfigure.setEnvironment sets the app id and the
 * environment, and init takes that environment's server base address from App.config (one
 * appSettings key per EnvType name).
 */
using System.Configuration;

namespace FChat
{
    public class FChatApplication
    {
        private static readonly FChatApplication instance = new FChatApplication();

        public EnvType m_envType = EnvType.Release;
        public string m_appid;
        public string m_serverUrl;

        private FChatApplication()
        {
        }

        public static FChatApplication getInstance()
        {
            return instance;
        }

        public bool init()
        {
            string url = ConfigurationManager.AppSettings[m_envType.ToString()];
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            m_serverUrl = url.EndsWith("/") ? url : url + "/";
            return true;
        }
    }
}
