using FChat;
using FChat.Data;
using Newtonsoft.Json.Linq;

namespace NativeCommon
{
    /// <summary>
    /// Generated JNI class for native method invocation
    /// </summary>
    public partial class EnvironmentConfigure
    {
        public static EnvironmentConfigure INSTANCE = new EnvironmentConfigure();

        /// <summary>
        /// Generated Method for native method [setEnvironment]
        /// </summary>
        /// <param name="appid">appid</param>
        /// <param name="envId">envId</param>
        /// <returns>返回值</returns>
        public bool setEnvironment(string appid,int envId)
        {
            FChatApplication app = FChatApplication.getInstance();
            app.m_envType = (EnvType)envId;
            app.m_appid = appid;
            return app.init();

        }

     
    }
}
