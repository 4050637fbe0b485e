using System;
using System.Configuration;
using System.Windows;
using NativeCommon;

namespace FChat
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The data folders and the emoji are found relative to the program's folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string appid = ConfigurationManager.AppSettings["appid"];
            int envId = Convert.ToInt32(ConfigurationManager.AppSettings["envId"]);
            if (!EnvironmentConfigure.INSTANCE.setEnvironment(appid, envId))
            {
                MessageBox.Show("运行环境配置错误!", "枫聊", MessageBoxButton.OK);
                StartupUri = null;
                Shutdown();
            }
        }
    }
}
