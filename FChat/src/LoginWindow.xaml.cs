/*
 * Collects a user name and password, posts them to a login endpoint, and on success requests shop
 * details before closing as a dialog with a true result. A sign-in click or Enter in the password
 * box calls httpPostLogin. The HTTP client reports back through onHttpTextResponse or
 * OnHttpErrorReponse, keyed by the index the request was tagged with. A good login response fills
 * userInfoRsp and starts httpGetSellerInfo (index 3), whose result sets shopInfo and closes the
 * window. At construction, saved accounts found in the local database folder fill the nickname
 * combo box, and picking one restores its stored password.
 */
namespace FChat
{
    using com.ralvitec.net.im.Http;
    using FChat.Data;
    using FChat.HttpData;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;

    public partial class LoginWindow : Window, OnHttpListenInterface
    {
        /// <summary>
        /// Chooses the login endpoint and the parser: true gives index 2 and seller parsing, false
        /// gives index 1 and the user_info unwrapping path.
        /// </summary>
        private bool isSeller = true;

        private Button buttonSignIn;
        private PasswordBox passwordBox;
        private string inputUserName;
        private string inputPassword;

        /// <summary>
        /// Maps each saved account's display name to its stored sign-in key, which
        /// OnSelectedChanged decrypts into the password box; an empty key means no password was
        /// saved.
        /// </summary>
        private Dictionary<string, string> dicSignInUser = new Dictionary<string, string>();

        /// <summary>
        /// Stays null until a login response parses; the response handlers test it after parsing to
        /// decide whether to report failure.
        /// </summary>
        public JsonUserInfoInLoginResponse userInfoRsp { get; set; } = null;

        /// <summary>
        /// Set only by the index 3 step and replaced by an empty JsonShopInfo on any failure there,
        /// so it is non-null whenever DialogResult becomes true.
        /// </summary>
        public JsonShopInfo shopInfo { get; set; } = null;

        [DllImport("user32")]
        private static extern uint SetWindowLong(IntPtr hwnd, int nIndex, uint dwNewLong);
        [DllImport("user32")]
        private static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

        public LoginWindow()
        {
            this.InitializeComponent();
            xSystemMenu.xSystemButtonClose.Click += onSystemButtonCloseClick;
            xSystemMenu.xSystemButtonDown.Visibility = Visibility.Hidden;
            xSystemMenu.xSystemButtonSmall.Visibility = Visibility.Hidden;

            // Looked up by name so handlers can be attached; if the element were missing, the next
            // line would throw.
            passwordBox = this.FindName("xPassword") as PasswordBox;
            passwordBox.KeyUp += KeyUpInEnterPassword;

            buttonSignIn = this.FindName("xButtonSignIn") as Button;
            buttonSignIn.Click += clickSignInButton;

            initNickname();
        }

        private void onSystemButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Scans the database folder for files whose names are exactly 32 characters and opens each
        /// one as an account database keyed by that name. The display name is UserName if set,
        /// otherwise Nickname, and accounts with neither are skipped.
        /// </summary>
        private void initNickname()
        {
            DirectoryInfo folder = new DirectoryInfo(FCSetting.appDatabasePath);
            FileInfo[] listFile = folder.GetFiles();

            foreach (FileInfo i in listFile)
            {
                if (i.Name.Length == 32)
                {
                    string db = FCSetting.getDatabaseFile(i.Name);
                    FCSetting.writeLog("initNickname():db=" + db);
                    tbAccountInfo ai = tbAccountInfo.select(db, i.Name);
                    if (ai != null)
                    {
                        string nickname = null;
                        if (!string.IsNullOrEmpty(ai.UserName))
                        {
                            nickname = ai.UserName;
                        }
                        else if (!string.IsNullOrEmpty(ai.Nickname))
                        {
                            nickname = ai.Nickname;
                        }

                        if (nickname != null)
                        {
                            try
                            {
                                // On a duplicate name, Add throws before Items.Add runs and the
                                // empty catch drops it, so the first file found keeps the entry
                                // and the combo box gets no duplicate.
                                dicSignInUser.Add(nickname, ai.SignInKey);
                                xLoginNickname.Items.Add(nickname);
                            }
                            catch
                            {

                            }
                        }
                    }
                    // Runs for every matching file whether or not a row was found, so at most one
                    // database is open at a time.
                    DBHandler.closeDatabase();
                }
            }
        }

        private void KeyUpInEnterPassword(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Reuses the click path; the null event args are never read there.
                clickSignInButton(buttonSignIn, null);
            }
        }

        private void clickSignInButton(object sender, RoutedEventArgs e)
        {
            this.inputUserName = xLoginNickname.Text;
            this.inputPassword = xPassword.Password;

            // Stays disabled until a response arrives; the error and nonzero-errcode paths turn it
            // back on.
            xButtonSignIn.IsEnabled = false;
            httpPostLogin(this.inputUserName, this.inputPassword, isSeller);
            // Marks the button with Tag 1; resetLoginButton sets it back to Tag 0 on the failure
            // paths.
            setCancelButton();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {  // 窗口拖动.  
                this.DragMove();
            }
        }

        public void OnHttpBinaryResponse(IMHttpBindData binddata)
        {

        }

        /// <summary>
        /// Indexes 1 and 2 are login failures: a network-error box, and the button is re-enabled.
        /// Index 3 fails after login has already succeeded, so it carries on with an empty shop
        /// info and closes with a true result. Also called directly with a null exception when a
        /// login response cannot be parsed.
        /// </summary>
        public void OnHttpErrorReponse(int httpIndex, Exception ex)
        {
            resetLoginButton();
            switch (httpIndex)
            {
                case 1:
                case 2:
                    System.Windows.MessageBox.Show("网络异常,请稍后重试!", "", MessageBoxButton.OK);
                    xButtonSignIn.IsEnabled = true;
                    break;
                case 3:
                    shopInfo = new JsonShopInfo();
                    this.DialogResult = true;
                    Close();
                    break;
                default:
                    break;
            }
        }

        public void onHttpTextResponse(int httpIndex, string httpResponse)
        {
            // Parsed once for every index; it can be null for unparseable text, and each case
            // checks for that itself.
            JsonHttpResponse rsp = JsonHttpResponse.parse(httpResponse);

            switch (httpIndex)
            {
                case 1:
                    if (rsp != null)
                    {
                        // A nonzero errcode shows a toast of the form "code:message" for 1500 and
                        // lets the user try again.
                        if (rsp.errcode != 0)
                        {

                            new ToastWindow(null, rsp.errcode + ":" + rsp.errmsg, 1500).Show();
                            xButtonSignIn.IsEnabled = true;
                            resetLoginButton();
                            return;
                        }

                        JsonLoginResponse logRsp = JsonLoginResponse.parse(rsp.data);
                        if (logRsp != null)
                        {
                            userInfoRsp = JsonUserInfoInLoginResponse.parseUserLogin(logRsp.user_info);

                            if (userInfoRsp != null)
                            {
                                // Carries the save-password choice and the typed password along
                                // with the returned user info.
                                userInfoRsp.savePassword = xSavePassword.IsChecked == true;
                                userInfoRsp.password = xPassword.Password;
                                // The shop-info request reads the token from userInfoRsp directly,
                                // so starting it before the token is stored in the application
                                // properties does not matter.
                                httpGetSellerInfo();

                                App.Current.Properties["UserToken"] = userInfoRsp.token;
                            }
                        }
                    }
                    // Covers a null rsp, a null logRsp and a failed user-info parse; all three go
                    // to the same error path as a network failure.
                    if (userInfoRsp == null)
                    {
                        OnHttpErrorReponse(httpIndex, null);
                    }
                    break;
                case 2:
                    if (rsp != null)
                    {
                        if (rsp.errcode != 0)
                        {
                            new ToastWindow(null, rsp.errcode + ":" + rsp.errmsg, 1500).Show();
                            xButtonSignIn.IsEnabled = true;
                            resetLoginButton();
                            return;
                        }
                        // The seller response holds the user info directly in data, unlike index
                        // 1, which first unwraps user_info from a JsonLoginResponse.
                        userInfoRsp = JsonUserInfoInLoginResponse.parseSellerLogin(rsp.data);
                        if (userInfoRsp != null)
                        {
                            userInfoRsp.savePassword = xSavePassword.IsChecked == true;
                            userInfoRsp.password = xPassword.Password;
                            httpGetSellerInfo();

                            App.Current.Properties["UserToken"] = userInfoRsp.token;
                        }
                    }
                    if (userInfoRsp == null)
                    {
                        OnHttpErrorReponse(httpIndex, null);
                    }
                    break;
                case 3:
                    // No failure here stops the login: shopInfo falls back to an empty object and
                    // the dialog still closes with true.
                    if (rsp == null || rsp.errcode != 0)
                    {
                        shopInfo = new JsonShopInfo();
                    }
                    else
                    {
                        shopInfo = JsonShopInfo.parse(rsp.data);
                        if (shopInfo == null)
                        {
                            shopInfo = new JsonShopInfo();
                        }
                    }

                    this.DialogResult = true;
                    Close();
                    break;
                // Update-check result; no request in this class is tagged with index 2000.
                case 2000:
                    JsonUpdateInfo ui = JsonUpdateInfo.parse(rsp.data);
                    if (ui != null)
                    {
                        // Only a level above 3 shows the version and download address to the user;
                        // any lower level just writes to the console.
                        if (Convert.ToInt32(ui.level) > 3)
                        {
                            System.Windows.MessageBox.Show("发现更新版：" + ui.lasest_version + "\r\n请点击 " + ui.download + " 下载!"
                                , "检查新版", MessageBoxButton.OK);
                        }
                        else
                        {
                            Console.WriteLine("已经是最新版!");
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void httpGetSellerInfo()
        {
            // Index 3 picks the shop-info URL and tags the response so that the callbacks route it
            // to case 3.
            int index = 3;

            IMHttpClient httpClient = new IMHttpClient();
            httpClient.setUrl(FCSetting.getAppUrlByIdx(index));
            httpClient.setHttpMethod(HttpMethod.Get);
            httpClient.setOnHttpListen(this);
            httpClient.setHttpIDX(index);
            // The token is the only parameter; both callers run this only after userInfoRsp is
            // non-null.
            var requestData = new Dictionary<string, string>
            {
                { "token", this.userInfoRsp.token }
             };

            httpClient.setHttpReuestData(requestData);
            httpClient.exec();
        }

        /// <summary>
        /// Index 2 for a seller, 1 otherwise; the same user input is sent both as user_name and as
        /// phone_mob.
        /// </summary>
        private void httpPostLogin(String u, String p, bool seller)
        {
            int index = 1;
            if (seller)
            {
                index = 2;
            }

            IMHttpClient httpClient = new IMHttpClient();
            httpClient.setUrl(FCSetting.getAppUrlByIdx(index));
            httpClient.setHttpMethod(HttpMethod.Post);
            httpClient.setOnHttpListen(this);
            httpClient.setHttpIDX(index);
            var requestData = new Dictionary<string, string>
            {
                { "user_name", u },
                { "password", p },
                { "phone_mob", u }
             };

            httpClient.setHttpReuestData(requestData);
            httpClient.exec();

        }

        /// <summary>
        /// Picking a saved account that has a stored key decrypts it into the password box and
        /// ticks save-password; an empty key clears both. Names not in the dictionary leave the
        /// fields untouched. The empty catch absorbs a null SelectedValue and any decryption
        /// failure.
        /// </summary>
        private void OnSelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            //切换登录账户时，需要显示是否记住密码
            try
            {
                String selected = (sender as ComboBox).SelectedValue.ToString();
                if (dicSignInUser.ContainsKey(selected))
                {
                    if (!string.IsNullOrEmpty(dicSignInUser[selected]))
                    {
                        xPassword.Password = Common.DecryptDES(dicSignInUser[selected], "55779880");
                        xSavePassword.IsChecked = true;
                    }
                    else
                    {
                        xPassword.Password = "";
                        xSavePassword.IsChecked = false;
                    }
                }
            }
            catch
            {

            }
        }

        private void resetLoginButton()
        {
            xButtonSignIn.Content = "  登    录  ";
            // Tag 0 marks the sign-in state and Tag 1 the cancel state set by setCancelButton.
            xButtonSignIn.Tag = 0;
            xButtonSignIn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }

        private void setCancelButton()
        {
            xButtonSignIn.Content = "  取    消  ";
            xButtonSignIn.Tag = 1;
            xButtonSignIn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000FF"));
        }

        private void forgetPasswordLink(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("忘记密码？\n请联系账号提供者进行修改", "提示", MessageBoxButton.OKCancel);
        }
    }
}
