using System;
using System.Windows;
using System.Windows.Controls;

namespace FChat
{
    /// <summary>
    /// A phone-sized window with a web browser, made on first use; getUrl gives the page it shows,
    /// "" when none.
    /// </summary>
    public class MobileBrower
    {
        private Window window;
        private WebBrowser browser;

        public void goUrlAndActive(string url)
        {
            if (window == null)
            {
                browser = new WebBrowser();
                window = new Window
                {
                    Title = "枫聊",
                    Width = 375,
                    Height = 667,
                    ResizeMode = ResizeMode.CanMinimize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = browser
                };
                window.Closed += (o, e) =>
                {
                    window = null;
                    browser = null;
                };
            }
            // Source, unlike Navigate, also takes a page before the browser has loaded.
            browser.Source = new Uri(url);
            window.Show();
            window.Activate();
        }

        public string getUrl()
        {
            if (browser == null || browser.Source == null)
            {
                return "";
            }
            return browser.Source.ToString();
        }

        public void closeWindow()
        {
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
