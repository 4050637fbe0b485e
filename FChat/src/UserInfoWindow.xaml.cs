/*
 * Shows a small modal card about a chat participant, placed next to the avatar image that was
 * clicked. show reads the participant from the image's Tag, which must be a tbChatMessage. It maps
 * the participant's type code to an identity label and icon, then positions the card to the right
 * of the image.
 */
namespace FChat
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using FChat.Data;

    /// <summary>
    /// UserInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoWindow : Window
    {
        public UserInfoWindow()
        {
            this.InitializeComponent();
            xSystemMenu.xSystemButtonClose.Click += onSystemButtonCloseClick;
            xSystemMenu.xSystemButtonDown.Visibility = Visibility.Hidden;
            xSystemMenu.xSystemButtonSmall.Visibility = Visibility.Hidden;
        }

        public static bool? show(MainWindow main, Image image)
        {
            // Gives the image's top-left corner in main-window coordinates; adding main.Left and
            // main.Top moves it into screen terms, and a 7-pixel gap past the image width sets the
            // card beside it.
            Point Position = image.TransformToAncestor(main).Transform(new Point(0, 0));
            tbChatMessage userInfo = (tbChatMessage)image.Tag;
            double xPosition = main.Left + Position.X + image.ActualWidth + 7;
            double yPosition = main.Top + Position.Y;

            UserInfoWindow userInfoWindow = new UserInfoWindow();
            userInfoWindow.xAccountName.Text = userInfo.ClientId_From_Nickname;

            String ClientId_From_Type = userInfo.ClientId_From_Type;

            // Null, empty or "1" means an ordinary buyer and "0" a merchant. "2" (store) and "3"
            // (master) also swap the icon and hide the default-car label. Any other code keeps the
            // defaults from the XAML. The null and empty checks come first, so Trim is never
            // called on null.
            if (ClientId_From_Type == null || "".Equals(ClientId_From_Type) || "1".Equals(ClientId_From_Type.Trim()))
            {
                userInfoWindow.xIdentity.Text = "普通买家";
            }
            else if ("0".Equals(ClientId_From_Type.Trim()))
            {
                userInfoWindow.xIdentity.Text = "商家用户";
            }
            else if ("2".Equals(ClientId_From_Type.Trim()))
            {
                userInfoWindow.xIdentity.Text = "门店买家";
                userInfoWindow.xAccountTypeImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("/Images/store_img.png", UriKind.Relative));
                userInfoWindow.xDefault_car_label.Visibility = Visibility.Hidden;
            }
            else if ("3".Equals(ClientId_From_Type.Trim()))
            {
                userInfoWindow.xIdentity.Text = "师傅买家";
                userInfoWindow.xAccountTypeImg.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("/Images/master_img.png", UriKind.Relative));
                userInfoWindow.xDefault_car_label.Visibility = Visibility.Hidden;
            }
            userInfoWindow.xCar.Text = userInfo.Default_Car;
            userInfoWindow.Left = xPosition;
            userInfoWindow.Top = yPosition;
            userInfoWindow.Owner = main;
            userInfoWindow.Topmost = true;
            // Blocks until the card is closed and returns its DialogResult.
            return userInfoWindow.ShowDialog();
        }

        private void onSystemButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
