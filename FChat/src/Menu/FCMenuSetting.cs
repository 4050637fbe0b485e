using System.Windows;
using System.Windows.Controls;
using FChat.Data;

namespace FChat.Menu
{
    /// <summary>
    /// A small settings window with one check box per eSetting. A change sets that bit of the
    /// account's SettingValue, stores it and lets the main window apply it. Below them, the
    /// account's reply to an ASK, stored when its box loses focus or the window closes.
    /// </summary>
    public class FCMenuSetting : FCMenu
    {
        private static readonly string[] labels = { "新消息弹出窗口", "新消息声音提示", "自动检查更新", "开机自动启动" };

        public FCMenuSetting(MainWindow owner, tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
        }

        public override void selected()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            for (int i = 0; i < labels.Length; i++)
            {
                eSetting setting = (eSetting)i;
                CheckBox box = new CheckBox
                {
                    Content = labels[i],
                    Margin = new Thickness(0, 0, 0, 10),
                    IsChecked = owner.normalSetting.isTrue(setting)
                };
                box.Checked += (o, e) => change(setting, true);
                box.Unchecked += (o, e) => change(setting, false);
                panel.Children.Add(box);
            }
            panel.Children.Add(new Label { Content = "自动回复", Padding = new Thickness(0, 0, 0, 5) });
            TextBox askReply = new TextBox { Text = accountInfo.AskReply, Width = 200, AcceptsReturn = true };
            askReply.LostFocus += (o, e) => changeAskReply(askReply.Text);
            panel.Children.Add(askReply);
            Window window = new Window
            {
                Title = "设置",
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Owner = owner
            };
            window.Closed += (o, e) => changeAskReply(askReply.Text);
            window.ShowDialog();
        }

        private void change(eSetting setting, bool value)
        {
            owner.normalSetting.setValue(setting, value);
            accountInfo.SettingValue = owner.normalSetting.getValue();
            tbAccountInfo.updateSettingValue(FCSetting.getDatabaseFile(accountInfo.ClientId), accountInfo);
            owner.handleSettingValue();
        }

        private void changeAskReply(string text)
        {
            if (text == accountInfo.AskReply)
            {
                return;
            }
            accountInfo.AskReply = text;
            tbAccountInfo.updateAskReply(FCSetting.getDatabaseFile(accountInfo.ClientId), accountInfo);
        }
    }
}
