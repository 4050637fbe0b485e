using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FChat
{
    /// <summary>
    /// Tells of a new version, with a link that opens its download.
    /// </summary>
    public class CheckUpdateWindow : Window
    {
        private CheckUpdateWindow(Window owner, string version, string download)
        {
            Title = "检查新版";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Hyperlink link = new Hyperlink(new Run(download));
            link.Click += (o, e) =>
            {
                Process.Start(download);
                Close();
            };
            TextBlock text = new TextBlock { Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap, MaxWidth = 360 };
            text.Inlines.Add(new Run("发现更新版：" + version));
            text.Inlines.Add(new LineBreak());
            text.Inlines.Add(new Run("请点击 "));
            text.Inlines.Add(link);
            text.Inlines.Add(new Run(" 下载!"));
            Content = text;
        }

        public static bool? Show(Window owner, string version, string download)
        {
            return new CheckUpdateWindow(owner, version, download).ShowDialog();
        }
    }
}
