/*
 * Runs the main chat window. A modal login dialog comes first; after it succeeds, the window loads
 * or creates the local account record, builds the side menus, opens the IM channel on a background
 * thread and sets up the tray icon. The IM client and the HTTP client report back through the two
 * listener interfaces, and each callback re-posts its work to a Dispatcher before it touches any
 * control. Incoming messages pass through OnChannelMessageReceived to the hot-chat menu object,
 * which calls back into the flash* methods here to rebuild user lists and message bubbles from
 * XAML templates. Outgoing text and pictures are collected from the rich text box in
 * clickSendButton; pictures are first uploaded over a multipart HTTP POST and then sent through
 * sendChatMessage. Remote avatars and pictures are cached on disk, and each pending download is
 * tracked in two static tables keyed by a counter ticket until its binary response arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;
using FChat.Data;
using FChat.HttpData;
using FChat.Menu;
using com.ralvitec.net.im;
using Newtonsoft.Json.Linq;
using com.ralvitec.net.im.Http;
using System.Drawing.Imaging;
using System.Net.Http;
using IMPackage = com.ralvitec.net.im.Package;
using System.Text;
using System.Xml;
using System.IO;
using FChat;
using CSharpWin;
using Forms = System.Windows.Forms;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using Image = System.Windows.Controls.Image;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Net;
using System.Collections.Specialized;

namespace FChat
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, OnIMClientListenInterface, OnHttpListenInterface
    {
        // model info
        private tbAccountInfo               accountInfo             = null;
        /// <summary>
        /// Login response copied from the LoginWindow; it supplies the client id, user name,
        /// avatar, password and the save-password flag.
        /// </summary>
        private JsonUserInfoInLoginResponse userInfoRsp             = null;
        /// <summary>
        /// Shop record from the login; its status decides seller mode, and its id, name, logo and
        /// share URL feed the shop views.
        /// </summary>
        private JsonShopInfo                shopInfo                = null;
        /// <summary>
        /// Created only after login and account setup succeed, so it stays null when the
        /// constructor returns early; windowClosing checks for that.
        /// </summary>
        private NorriFenClient             imClient                = null;
        /// <summary>
        /// True only when shopInfo.status equals "1". It must be set before initAccountInfo runs,
        /// because a new account record takes its nickname and avatar from the shop in seller mode.
        /// </summary>
        private bool                        isSeller                = false;

        /// <summary>
        /// Keys are the Name values of the menu Image elements, so the mouse handlers can find a
        /// menu object from the sender's name alone.
        /// </summary>
        public Dictionary<string, FCMenu>   menuDictionary { get; set; }
        /// <summary>
        /// The menu treated as current; hover opacity changes skip the image with this name.
        /// </summary>
        private string                      selectedMenuName        = "";
        /// <summary>
        /// Built in handleSettingValue from accountInfo.SettingValue and read for the auto-update,
        /// sound, popup and auto-start flags, so it must exist before any message arrives.
        /// </summary>
        public  NormalSetting               normalSetting;
        /// <summary>
        /// onIconClick switches on these values: 2, 4 and 5 have actions, 3 is an empty case, and
        /// names missing from the table are ignored.
        /// </summary>
        private Dictionary<string, int>     iconDictionary          = new Dictionary<string, int> { 
            { "xFacePopup", 0 },
            { "xPaste", 1 },
            { "xLoadPicture", 2 },
            { "xLoadFile", 3 },
            { "xCopyUrl", 4 },
            { "xCustomer", 5},
            { "xxHistroyMessage", 500},
        };
        /// <summary>
        /// Pending downloads: ticket number to the Image control that should show the picture once
        /// it arrives. Static, so it is shared by every window instance.
        /// </summary>
        static Hashtable  imgHashTable     = new Hashtable();
        /// <summary>
        /// Pending downloads: ticket number to the cache file key under which OnHttpBinaryResponse
        /// saves the picture.
        /// </summary>
        static Hashtable  imgFileHashTable = new Hashtable();
        /// <summary>
        /// Lock that guards the increment of imgKeyNo, so concurrent generateImage calls receive
        /// distinct tickets.
        /// </summary>
        private static readonly Object imgLockMaker = new Object();
        static int imgKeyNo = 0;
        /// <summary>
        /// Cached upload token. uploadImage fetches it when it is null or empty, and
        /// uploadFileToServer resets it to "" on error code 100 so that the next upload fetches a
        /// fresh one.
        /// </summary>
        private string                      _Image_Token            = null;
        /// <summary>
        /// Typed shortcut to the "xHotChat" entry of menuDictionary; most chat actions go through
        /// it.
        /// </summary>
        private FCMenuHotChat               menuHotChat;
        /// <summary>
        /// Embedded browser window that opens product and shop links, supplies the current URL for
        /// the copy-URL icon, and is closed in windowClosing.
        /// </summary>
        public  MobileBrower mobileBrower   = new MobileBrower();

        // 托盘相关
        private Forms.NotifyIcon    notifyIcon           = null;
        /// <summary>
        /// The normal tray icon. The blink timer swaps it with the blank icon kept in
        /// notifyIcon.Tag.
        /// </summary>
        private System.Drawing.Icon applicationIcon      = null;
        /// <summary>
        /// Blink timer for the tray icon. It starts on the first unseen message and stops when the
        /// window is activated.
        /// </summary>
        private Forms.Timer         notifyIconTimer      = null;
        /// <summary>
        /// Notification popup that lists incoming messages while the window is inactive; it is
        /// hidden again on activation.
        /// </summary>
        private PopWindow           popWindow            = null;
        /// <summary>
        /// Stays true until an unseen message starts the blinking; mainWindow_Activated sets it
        /// back so the next unseen message restarts the timer.
        /// </summary>
        private bool                isFirstShowMessage = true;

        /// <summary>
        /// While false, windowClosing turns every close into hide-to-tray. Only the tray Exit
        /// confirmation and the forced-offline error set it to true.
        /// </summary>
        private bool shouldClose = false;

        // 委托
        private delegate void delegateConnected(object cid);
        /// <summary>
        /// These delegates let listener callbacks, which arrive on client threads, run their
        /// handlers on the UI Dispatcher through BeginInvoke.
        /// </summary>
        private delegate void delegateDisConnected(object cid);
        private delegate void delegateErrorReceived(IMErrorInfo imerror);
        private delegate void delegateMessageReceived(string cid, JObject recv);
        private delegate void delegateHandlerFailedSendMessage(string failedMessage, tbChatMessage chatMessage);
        private delegate void delegateUploadFileToOSS(string fi);
        private delegate void delegateCheckUpdate();

        /// <summary>
        /// Startup order matters. The login dialog must succeed, the account record must load,
        /// settings must be applied and the menus must exist before the IM client is created,
        /// because incoming callbacks use all of them.
        /// </summary>
        public MainWindow()
        {
            
            InitializeComponent();
            xSystemMenu.xSystemButtonClose.Click    += new RoutedEventHandler(onSystemButtonCloseClick);
            xSystemMenu.xSystemButtonEnlarge.Click  += new RoutedEventHandler(onSystemButtonFullOrNorClick);
            xSystemMenu.xSystemButtonSmall.Click    += new RoutedEventHandler(onSystemButtonMinClick);
            // Creates the data, database and image-cache directories before login; initAccountInfo
            // later creates the per-client database file inside them.
            initApp();

            LoginWindow loginWindow    = new LoginWindow();
            // ShowDialog blocks until the login window closes. Any result other than an explicit
            // true closes this window before a client, tray icon or menu exists.
            loginWindow.ShowDialog();
            if (loginWindow.DialogResult != true) {
                this.Close();
                return;
            }
            

            userInfoRsp             = loginWindow.userInfoRsp;
            shopInfo                = loginWindow.shopInfo;

            // 是否是客服
            isSeller = false;
            // status "1" marks the logged-in user as shop customer service; any other value leaves
            // isSeller false.
            if (shopInfo.status.Equals("1"))
            {
                isSeller = true;
            }

            // Returns null when the database insert or select fails, and the window then closes
            // after a message box.
            accountInfo             = initAccountInfo(userInfoRsp);
            if (accountInfo == null)
            {
                MessageBox.Show("数据初始化失败!", "", MessageBoxButton.OK);
                this.Close();
                return;
            }
            // The Closing handler is attached only after both early-return paths, so those Close
            // calls shut the window without the hide-to-tray behaviour.
            this.Closing += new System.ComponentModel.CancelEventHandler(windowClosing);
            // ShopId is overwritten from the shop record on every login; outgoing messages carry
            // it as ClientId_Group.
            accountInfo.ShopId      = shopInfo.shop_id;

            // Must run before anything reads normalSetting, such as the auto-update check at the
            // end of the constructor or incoming message handling.
            handleSettingValue();

            // The stored sign-in key is cleared first and refilled only when the user chose to
            // save the password, so turning the option off also writes an empty key to the
            // database.
            accountInfo.SignInKey   = "";
            if (userInfoRsp.savePassword)
            {
                // The password is encrypted with Common.EncryptDES using the literal second
                // argument before being stored.
                accountInfo.SignInKey = Common.EncryptDES(userInfoRsp.password, "55779880");
            }
            tbAccountInfo.updateSignInKey(FCSetting.getDatabaseFile(accountInfo.ClientId), accountInfo);

            // Every menu object receives this window and the account record. The keys must equal
            // the XAML image names used by the menu mouse handlers.
            menuDictionary = new Dictionary<string, FCMenu> { 
                { "xSetting", new FCMenuSetting(this, accountInfo) },
                { "xAvatar", new FCMenuAvatar(this, accountInfo) },
                { "xUserGroup", new FCMenuUserGroup(this, accountInfo) },
                { "xHotChat", new FCMenuHotChat(this, accountInfo) }, 
                { "xHome", new FCMenuHome(this, accountInfo)},
                { "xShopSystem", new FCMenuShopSystem(this, accountInfo)}
            };

            menuHotChat = menuDictionary["xHotChat"] as FCMenuHotChat;
            // visibleShopViews checks isSeller again, so calling it for a non-seller would change
            // nothing.
            if (isSeller)
            {
                visibleShopViews();
            }

            // The client id is the connection identity. The listener must be registered before
            // createChannel opens the connection, because connect, error and message callbacks
            // arrive through this window.
            imClient                = new NorriFenClient(accountInfo.ClientId);
            imClient.setAppKey(FCSetting.__AppKey);
            imClient.setAppSecret(FCSetting.__AppSecret);
            imClient.setOnIMClientListen(this);

            // open returns a success flag, so it finishes its attempt before returning; running it
            // on a new thread keeps the constructor and the UI from waiting on it.
            new Thread(createChannel).Start();

            // 按钮动作绑定
            Grid menuControls = this.FindName("xGridMenuCol") as Grid;
            // Every Image child of the menu grid gets hover and click handlers; images whose names
            // are not keys of menuDictionary are ignored by those handlers.
            List<System.Windows.UIElement> buttonItems = Common.getAllElement("Image", menuControls.Children);
            for (int i = 0, l = buttonItems.Count; i < l; i++)
            {
                buttonItems[i].MouseEnter         += new MouseEventHandler(xMenuItem_MouseEnter);
                buttonItems[i].MouseLeave         += new MouseEventHandler(xMenuItem_MouseLeave);
                buttonItems[i].MouseLeftButtonUp  += new MouseButtonEventHandler(xMenuItem_MouseUp);
            }
            // Hot chat is the initial menu; selected() lets the menu object set up its own view.
            selectedMenuName = "xHotChat";
            menuDictionary[selectedMenuName].selected();

            // 托盘相关
            applicationIcon             = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            this.notifyIcon             = new Forms.NotifyIcon();
            notifyIcon.BalloonTipText   = "枫聊";
            notifyIcon.Text             = "枫聊";
            notifyIcon.Icon             = applicationIcon;
            notifyIcon.Visible          = true;
            // Shows the tray balloon for 2000 ms at startup.
            notifyIcon.ShowBalloonTip(2000);
            // Activating the window stops the tray blinking and hides the popup.
            this.Activated              += new EventHandler(mainWindow_Activated);
            popWindow                   = new PopWindow(this);
            // Tag holds a blank icon made from an empty 32x32 bitmap; the blink timer alternates
            // between it and applicationIcon.
            notifyIcon.Tag              = System.Drawing.Icon.FromHandle(new Bitmap(32, 32).GetHicon());
            
            notifyIconTimer             = new Forms.Timer();      
            // 500 ms per tick, so one full blink cycle (blank, then normal) takes one second.
            notifyIconTimer.Interval    = 500;
            notifyIconTimer.Tick        += new EventHandler(notifyIconTimer_Tick);
            Forms.MenuItem menuItemSetting  = new Forms.MenuItem("设置");
            menuItemSetting.Click       += new EventHandler(SettingShow);
            Forms.MenuItem menuItemExit     = new Forms.MenuItem("退出");
            // The tray Exit item is bound to the private Close(object, EventArgs) overload, which
            // asks for confirmation and shuts down the application instead of only closing this
            // window.
            menuItemExit.Click          += new EventHandler(Close);
            Forms.MenuItem[] menuItems = new Forms.MenuItem[] { menuItemSetting, menuItemExit };
            notifyIcon.ContextMenu = new Forms.ContextMenu(menuItems);

            // A left click or double click restores the window; the right button is left to the
            // context menu.
            notifyIcon.MouseClick        += (o, e) => { if (e.Button == Forms.MouseButtons.Left)  { Show(o, e); } };
            notifyIcon.MouseDoubleClick  += (o, e) => { if (e.Button == Forms.MouseButtons.Left)  { Show(o, e); } };

            // 检查更新
            if (normalSetting.isTrue(eSetting.AutoUpdate))
            {
                // BeginInvoke queues the update check, so it runs only after the constructor has
                // returned and the window is up.
                Application.Current.Dispatcher.BeginInvoke(new delegateCheckUpdate(checkUpdate));
            }
        }

        /// <summary>
        /// Sends a GET to the update URL tagged with index 2000; the reply arrives in
        /// onHttpTextResponse, which uses that index to recognize it.
        /// </summary>
        private void checkUpdate()
        {
            int httpIdx = 2000;
            string httpPath = FCSetting.getImUpdateUrlByIdx(httpIdx);
            
            IMHttpClient httpClient = new IMHttpClient();
            httpClient.setUrl(httpPath);
            httpClient.setHttpMethod(HttpMethod.Get);
            httpClient.setOnHttpListen(this);
            httpClient.setHttpIDX(httpIdx);
            httpClient.setHttpReuestData("");
            httpClient.exec(); 
        }
        // 托盘
        private void mainWindow_Activated(object sender, EventArgs e)
        {
            // Stopping the timer alone could leave the blank icon showing, so the normal icon is
            // also restored.
            notifyIconTimer.Stop();
            notifyIcon.Icon = applicationIcon;

            // 关闭notify notification窗口
            popWindow.Hide();
            // Rearms the blinking so that the next unseen message starts the timer again.
            isFirstShowMessage = true;
        }
        private void notifyIconTimer_Tick(object sender, EventArgs e)
        {
            // Icon.Equals here compares with the same instance that was assigned, so each tick
            // flips between the two icons: normal to blank, then blank to normal.
            if (notifyIcon.Icon.Equals(applicationIcon))
            {
                notifyIcon.Icon = notifyIcon.Tag as Icon;
            }
            else
            {
                notifyIcon.Icon = applicationIcon;
            }
        }
        private void onSystemButtonCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void onSystemButtonFullOrNorClick(object sender, RoutedEventArgs e)
        {
            // Toggles only between Normal and Maximized, swapping the enlarge button's style to
            // match; a minimized window is left unchanged.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                    
                Style eNormalButtonStyle = xSystemMenu.FindResource("EnnormalButton") as Style;
                xSystemMenu.xSystemButtonEnlarge.Style = eNormalButtonStyle;
                
            }
            else if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                Style eNormalButtonStyle = xSystemMenu.FindResource("EnlargeButton") as Style;
                xSystemMenu.xSystemButtonEnlarge.Style = eNormalButtonStyle;
            }
        }
        private void onSystemButtonMinClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point p = Mouse.GetPosition(this);
            // Presses inside the rectangle X 20–228, Y 78–460 (window coordinates) never start a
            // drag, so controls there keep their clicks. A press at (100, 200) does nothing here,
            // while one at (300, 200) with the left button down drags the window.
            if (p.X >= 20 && p.X <= 228 && p.Y >= 78 && p.Y < 460)
            {

            }
            else
            {
                if (e.LeftButton == MouseButtonState.Pressed) DragMove();
            }
        }
        /// <summary>
        /// The tray "Settings" item shows and activates the window and then opens the settings
        /// menu.
        /// </summary>
        private void SettingShow(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
            this.ShowInTaskbar = true;
            this.Activate();
            menuDictionary["xSetting"].selected();
        }
        public void Show(object sender, EventArgs e)
        {
            // Public so that tray clicks can call it. It resets a minimized or hidden window to
            // Normal, makes it visible and brings it to the front.
            this.WindowState    = WindowState.Normal;
            this.Visibility     = Visibility.Visible;
            this.ShowInTaskbar  = true;
            this.Activate();
        }
        private void Hide(object sender, EventArgs e)
        {
            // Hides the window and removes its taskbar button, leaving only the tray icon.
            this.ShowInTaskbar  = false;
            this.Visibility     = Visibility.Hidden;
        }
        private void Close(object sender, EventArgs e)
        {

            // shouldClose is set before Shutdown, so windowClosing lets the close through and runs
            // its cleanup instead of hiding the window.
            if (MessageBox.Show("确认关闭退出?", "退出枫聊", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                shouldClose = true;
                System.Windows.Application.Current.Shutdown();
            }
        }
        // 初始化与认证
        // - 认证界面

        private void visibleShopViews()
        {
            if (isSeller)
            {
                // Seller mode shows the shop name, the customer-service label, the shop-system
                // menu and the close-chat button, and collapses the customer icon.
                xShopItem.Visibility                = Visibility.Visible;
                xShopName.Text                      = shopInfo.shop_name;
                xShopCustomerService.Text           = "客服 : " + shopInfo.user_name;
                xShopSystem.Visibility              = Visibility.Visible;

                xButtonCloseChat.Visibility         = Visibility.Visible;
                xCustomer.Visibility                = Visibility.Collapsed;
                
            }
        }
        // - 创建与HotChat的长连接通道
        private void createChannel()
        {
            // Runs on the thread started by the constructor. On failure the toast is posted to the
            // window's Dispatcher, because a WPF window can only be created on the UI thread.
            bool ret   = imClient.open(FCSetting.__RouteUrl, 3000);
            if (ret == false)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(delegate
                    {
                        Console.WriteLine("imClient can't open!");
                        new ToastWindow(this, "无法与服务器建立连接!", 1500).Show();
                    })
                );
            }
        }
        // - 初始化帐户信息相关 
        private tbAccountInfo initAccountInfo(JsonUserInfoInLoginResponse rsp)
        {
            // Each client id has its own database file. A missing file means first login on this
            // machine: the file is created and a new record inserted. An existing file is read,
            // and if it holds no matching row the result is null.
            string clientId             = rsp.client_id;
            string file                 = FCSetting.getDatabaseFile(clientId);
            tbAccountInfo accountInfo;
            if (!File.Exists(file))
            {
                FCSetting.createDatabaseFile(file);
                accountInfo             = new tbAccountInfo();
                
                accountInfo.ClientId    = rsp.client_id;
                // Depends on isSeller already being set: sellers get the shop name and logo, other
                // users get their own name and head image.
                if (isSeller)
                {
                    accountInfo.Nickname = shopInfo.shop_name;
                    accountInfo.Avatar   = shopInfo.shop_logo;
                }
                else
                {
                    accountInfo.Nickname = rsp.user_name;
                    accountInfo.Avatar   = rsp.user_head;
                }
                
                accountInfo.UserName    = rsp.user_name;

                // An insert that reports zero affected rows counts as failure, and the caller
                // closes the window.
                if (tbAccountInfo.insert(file, accountInfo) == 0)
                {
                    return null;
                }
            }
            else
            {
                accountInfo = tbAccountInfo.select(file, clientId);
                if (accountInfo == null)
                {
                    return null;
                }
            }
            return accountInfo;
        }
        // - 应用初始化设置
        private void initApp()
        {
            // Creates the application data, database and image-cache directories.
            FCSetting.createDir(FCSetting.appDataPath);
            FCSetting.createDir(FCSetting.appDatabasePath);
            FCSetting.createDir(FCSetting.appDataImageCachePath);
        }
        // # 监听ChatClient中的事件
        private void windowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unless shouldClose is set, closing cancels itself and hides the window to the tray.
            // The cleanup below runs only on a real exit.
            if (!shouldClose) {
                e.Cancel = true;
                this.Hide();
                return;
            }
            // clear notify icon
            this.notifyIcon.Dispose();

            // clear imClient
            if (imClient != null) {
                imClient.close();
            }

            // 关闭WebBrower
            this.mobileBrower.closeWindow();
        }

        // ## channel connected
        public void onConnected(Object clientId)
        {
            // Connection callbacks arrive on the client's thread; each of these listener methods
            // only forwards its arguments to a UI-thread handler through BeginInvoke.
            this.Dispatcher.BeginInvoke(new delegateConnected(OnChannelConnected), clientId);
        }
        // ## channel error
        public void onError(IMErrorInfo imError)
        {
            this.Dispatcher.BeginInvoke(new delegateErrorReceived(OnChannelErrorReceived), imError);
        }
        // ## channel disconnected
        public void onDisConnected(Object clientId)
        {
            this.Dispatcher.BeginInvoke(new delegateDisConnected(OnChannelDisConnected), clientId);
        }
        // ## channel exception
        public void onExceptionCaught(Exception cause)
        {
            Console.WriteLine("############################");
            Console.WriteLine(cause.ToString());
            Console.WriteLine("###########################");
            // Exceptions are always logged, but only a SendMessageException that carries the
            // failed package leads to a send-failure notice; every other exception is ignored
            // after logging.
            com.ralvitec.net.im.exception.SendMessageException exception = cause as com.ralvitec.net.im.exception.SendMessageException;
            if (exception == null)
            {
                return;
            }
            IMPackage.IMDataPackage errorPackage     = exception._errorPackage;
            if (errorPackage != null)
            {
                tbChatMessage tbChatMsg = convertToTbChatMessage(errorPackage);
                if (tbChatMsg == null)
                {
                    return;
                }
                // Still on the client thread here; handleSendFailMessage posts its UI work to the
                // application Dispatcher.
                handleSendFailMessage(tbChatMsg);
            }
        }

        /// <summary>
        /// Rebuilds a local message from a raw package. Only message-type packages with a body
        /// qualify; the body bytes are decoded to JSON and msg_content is extracted. The result is
        /// marked ChatTo because the package was outgoing. Any other case returns null.
        /// </summary>
        public tbChatMessage convertToTbChatMessage(IMPackage.IMDataPackage erPackage)
        {
            IMPackage.IMPackageBody body = erPackage.body;
            if (erPackage.header.messageType == IMPackage.IMPackageHeader.__MESSAGETYPE_MESSAGE && body != null)
            {
                string jsonStr = Setting.chString(body.bodyBytes);
                if (String.IsNullOrEmpty(jsonStr))
                {
                    return null;
                }
                JObject msgContent      = com.ralvitec.net.im.Data.DataSendInfo.parseToDataSendInfo(jsonStr).msg_content;
                if (msgContent == null)
                {
                    return null;
                }
                return new tbChatMessage(JsonMessage.parse(msgContent), MessageDirection.ChatTo);
            }
            return null;
        }
        // ## channel received data
        public void onMessageReceived(string fromClientId, JObject recvJsonMessage)
        {

            this.Dispatcher.BeginInvoke(new delegateMessageReceived(OnChannelMessageReceived), fromClientId, recvJsonMessage);
        }
        private void OnChannelConnected(object cid)
        {
            // The send button is enabled only while the channel is connected;
            // OnChannelDisConnected disables it again.
            Button buttonSendMessage = this.FindName("xButtonSendMessage") as Button;
            if (buttonSendMessage != null)
            {
                buttonSendMessage.IsEnabled = true;
            }
        }
        private void OnChannelDisConnected(object cid)
        {
            Button buttonSendMessage = this.FindName("xButtonSendMessage") as Button;
            if (buttonSendMessage != null)
            {
                buttonSendMessage.IsEnabled = false;
            }
           
        }
        private void OnChannelErrorReceived(IMErrorInfo imError)
        {
            // Only code 20010 is handled: it shows a forced-offline notice, sets shouldClose so
            // that Close really exits and runs the cleanup, and closes the window. Every other
            // code is ignored.
            int errorCode = imError.getErrorCode();
            switch (errorCode)
            {
                case 20010:
                    MessageBox.Show("帐号在另一设备登录,本终端被强制下线!", "", MessageBoxButton.OK);
                    shouldClose = true;
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        private void OnChannelMessageReceived(string fromClientId, JObject recvJsonMessage)
        {
            // The JObject is turned back into a string and parsed into a local ChatFrom message.
            tbChatMessage tbMessage = new tbChatMessage(JsonMessage.parse(recvJsonMessage.ToString()), MessageDirection.ChatFrom);

            // A message without a recipient is treated as addressed to this account, and the
            // account's avatar and nickname are filled in.
            if (String.IsNullOrEmpty(tbMessage.ClientId_To))
            {
                tbMessage.ClientId_To               = accountInfo.ClientId;
                tbMessage.ClientId_To_Avatar        = accountInfo.Avatar;
                tbMessage.ClientId_To_Nickname      = accountInfo.Nickname;
            }

            // A message whose sender is this account is an echo of its own traffic. A system
            // message with content "CLOSE" closes the chat with its recipient, and every other
            // system message is dropped. Any other echoed message is shown as sent by switching
            // its direction to ChatTo. In all of these cases nothing below runs.
            if (tbMessage.ClientId_From.Equals(accountInfo.ClientId))
            {
                if (tbMessage.ChatType == (int)ChatMessageType.System)
                {
                    if ("CLOSE".Equals(tbMessage.ChatContent))
                    {
                        menuHotChat.closeChat(tbMessage.ClientId_To);
                    }
                    return;
                }
                tbMessage.messageDirection      = MessageDirection.ChatTo;
                menuHotChat.addASendChatMessage(tbMessage);
                return;
            }
            else
            {
                // A message from another user is always handed to the hot-chat menu; the sound
                // plays only when enabled in the settings and when the message is not a system
                // message.
                menuHotChat.addARecvChatMessage(tbMessage);
                // 声音提示
                if (normalSetting.isTrue(eSetting.Sound))
                {
                    if (tbMessage.ChatType != (int)ChatMessageType.System)
                    {
                        FCSetting.sound("message.wav");
                    }
                }
            }
            // 控制消息是不显示的
            if (tbMessage.ChatType == (int)ChatMessageType.System) {
                return;
            }

            // Only when the window is inactive: the first unseen message starts the tray blinking,
            // and later ones do not restart it. With the popup setting on, each message is added
            // to the popup. Example: two messages while inactive give one timer start and two
            // popup entries.
            if (!this.IsActive) {

                if (isFirstShowMessage)
                {
                    notifyIconTimer.Start();
                }
                isFirstShowMessage = false;

                if (popWindow != null && normalSetting.isTrue(eSetting.PopWindow))
                {
                    popWindow.addChatMessage(tbMessage);                
                    popWindow.Show();
                } 
            }
        }
        #region send reply message
        /// <summary>
        /// Sends the account's stored auto-reply back to the sender of chatMessage, addressed by
        /// fromClientId. Nothing is sent when AskReply is null or empty, and the reply is not added
        /// to the local chat view here.
        /// </summary>
        public void sendASKMessage(string fromClientId, tbChatMessage chatMessage)
        {
            if (accountInfo.AskReply != null && !"".Equals(accountInfo.AskReply))
            {
                tbChatMessage tbMessage   = new tbChatMessage(accountInfo);
                tbMessage.ClientId_Group  = accountInfo.ShopId;
                tbMessage.ChatContent     = accountInfo.AskReply;
                tbMessage.messageDirection= MessageDirection.ChatTo;
                tbMessage.ChatType        = (int)ChatMessageType.Text;
                tbMessage.ClientId_To     = chatMessage.ClientId_From;
                tbMessage.ClientId_To_Avatar = chatMessage.ClientId_From_Avatar;
                tbMessage.ClientId_To_Nickname = chatMessage.ClientId_From_Nickname;
            
                JsonMessage jsonMessage   = new JsonMessage(tbMessage);
                imClient.sendMessage(fromClientId, JObject.Parse(JsonMessage.parseToJson(jsonMessage)));
            }
        }

        #endregion
        // 菜单鼠标事件
        private void xMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender is assumed to be an Image because only menu images are wired to this
            // handler.
            string menu_name = (sender as Image).Name;
            if (menuDictionary.ContainsKey(menu_name))
            {
                SetMenuBlur(menu_name);
            }
        }

        private void xMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            string menu_name = (sender as Image).Name;
            if (menuDictionary.ContainsKey(menu_name))
            {
                SetMenuUnblur(menu_name);
            }
        }
        
        private void SetMenuBlur(string menu_name)
        {
            // The selected menu keeps its opacity; others switch to the menu's blur opacity on
            // hover and back to its normal opacity on leave.
            if (menu_name.Equals(selectedMenuName))
            {
                return;
            }
            Image image = this.FindName(menu_name) as Image;
            if (image != null)
            {
                image.Opacity = menuDictionary[menu_name].imageBlurOpacity;
            }
        }
        private void SetMenuUnblur(string menu_name)
        {
            if (menu_name.Equals(selectedMenuName))
            {
                return;
            }
            Image image = this.FindName(menu_name) as Image;
            if (image != null)
            {
                image.Opacity = menuDictionary[menu_name].imageOpacity;
            }
        }
        public void xMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string menu_name = (sender as Image).Name;
            // Clicking a menu that is already selected does nothing.
            if (menuDictionary.ContainsKey(menu_name) && !menu_name.Equals(selectedMenuName))
            {
                menuDictionary[menu_name].selected();
            }
        }
        
        // 热聊菜单
        public void flashHotChatUserPanel(List<tbHotChatUserInfo> hotChatUserInfoList, eChatUserType userChatType)
        {
            // The history type targets the history panel, and any other type targets the
            // current-chat panel. The panel is cleared first, so an empty list leaves it empty.
            StackPanel hotChatUserPanel = this.FindName("xHotChatUserPanel") as StackPanel;
            if (userChatType == eChatUserType.HistroyChat)
            {
                hotChatUserPanel        = this.FindName("xHotChatUserPanel_History") as StackPanel;
            }
            hotChatUserPanel.Children.Clear();

            if (hotChatUserInfoList.Count == 0)
            {
                return;
            }

            // The template XAML is read once per call, then parsed again for each user so that
            // every row is a separate WrapPanel; one parsed element cannot be added under two
            // parents.
            string hotChatUserControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/HotChatUserView.xaml", UriKind.Relative)).Stream))
            {
                hotChatUserControl = reader.ReadToEnd();
            }

            foreach (tbHotChatUserInfo hotChatUserInfo in hotChatUserInfoList)
            {
                WrapPanel hotChatUser = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(hotChatUserControl))) as WrapPanel;
                dispHotChatUserItem(hotChatUserInfo, hotChatUser);
                // The ClientId in Tag is how flashHotChatUserItem and the click and hover handlers
                // identify the row.
                hotChatUser.Tag            = hotChatUserInfo.ClientId;
                hotChatUserPanel.Children.Add(hotChatUser);
                hotChatUser.MouseLeftButtonUp   += new MouseButtonEventHandler(xHotChatItem_MouseUp);
                hotChatUser.MouseEnter          += new MouseEventHandler(xHotChatItem_MouseEnter);
                hotChatUser.MouseLeave          += new MouseEventHandler(xHotChatItem_MouseLeave);
            }
        }
        public void flashHotChatUserItem(tbHotChatUserInfo user)
        {
            // Searches only the current-chat panel and updates every row whose Tag equals the
            // user's ClientId; history rows are not touched.
            StackPanel hotChatUserPanel     = this.FindName("xHotChatUserPanel") as StackPanel;
            foreach (var item in hotChatUserPanel.Children)
            {
                if (item is WrapPanel)
                {
                    WrapPanel hotChatUser   = item as WrapPanel;
                    if (((String)hotChatUser.Tag).Equals(user.ClientId))
                    {
                        dispHotChatUserItem(user, hotChatUser);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the chat title to the selected tab's header, a colon and the user's nickname. The
        /// badge comes from the last message in the list sent by that user: type "2" shows the
        /// store image, "3" the master image, and anything else, or no such message, shows none. A
        /// null user clears both title and badge, and if neither tab is selected nothing changes.
        /// </summary>
        public void flashChatWindowTitle(tbHotChatUserInfo user, List<tbChatMessage> tbChatMsgs)
        {
            if (xHotChatTabItem.IsSelected)
            {
                if (user != null)
                {
                    xChatWindowTitle.Text = xHotChatTabItem.Header + ":" + user.Nickname;
                    xChatWindowAccountTypeImg.Source = null;
                    tbChatMessage chatMsg = null;
                    if (tbChatMsgs != null && (chatMsg = tbChatMsgs.FindLast(x => x.ClientId_From == user.ClientId)) != null)
                    {
                        // 商家账户
                        if (chatMsg.ClientId_From_Type == "2")
                        {
                            xChatWindowAccountTypeImg.Source = new BitmapImage(new Uri("/Images/store_img.png", UriKind.Relative));
                        }
                        // 师傅账户
                        else if (chatMsg.ClientId_From_Type == "3")
                        {
                            xChatWindowAccountTypeImg.Source = new BitmapImage(new Uri("/Images/master_img.png", UriKind.Relative));
                        }
                        else
                        {
                            xChatWindowAccountTypeImg.Source = null;
                        }
                    }

                }
                else
                {
                    xChatWindowTitle.Text = "";
                    xChatWindowAccountTypeImg.Source = null;
                }
            }
            else if(xHisChatTabItem.IsSelected)
            {
                if (user != null)
                {
                    xChatWindowTitle.Text = xHisChatTabItem.Header + ":" + user.Nickname;
                    xChatWindowAccountTypeImg.Source = null;
                    tbChatMessage chatMsg = null;
                    if (tbChatMsgs != null && (chatMsg = tbChatMsgs.FindLast(x => x.ClientId_From == user.ClientId)) != null)
                    {
                        // 商家账户
                        if (chatMsg.ClientId_From_Type == "2")
                        {
                            xChatWindowAccountTypeImg.Source = new BitmapImage(new Uri("/Images/store_img.png", UriKind.Relative));
                        }
                        // 师傅账户
                        else if (chatMsg.ClientId_From_Type == "3")
                        {
                            xChatWindowAccountTypeImg.Source = new BitmapImage(new Uri("/Images/master_img.png", UriKind.Relative));
                        }
                        else
                        {
                            xChatWindowAccountTypeImg.Source = null;
                        }
                    }

                }
                else
                {
                    xChatWindowTitle.Text = "";
                    xChatWindowAccountTypeImg.Source = null;
                }
            }
        }

        private void flashHisChatInfo(tbHotChatUserInfo user)
        {
            // Loads the selected user's history page into the history content view.
            menuHotChat.chatHisContent.flashPage(user);
        }

        /// <summary>
        /// 刷新左侧最近人聊天列表的Item
        /// </summary>
        /// <param name="user"></param>
        /// <param name="panel"></param>
        private void dispHotChatUserItem(tbHotChatUserInfo user, WrapPanel panel)
        {

            // The avatar is shown from the disk cache or fetched in the background through
            // generateImage.
            Image img                   = panel.FindName("xChatAvatar") as Image;
            generateImage(img, user.Avatar);

            Image xChatNewContentNum    = panel.FindName("xChatNewContentNum") as Image;
            // Unread badge: 0 hides it, 1–9 uses num_note_N.png, and 10 or more uses the "9+"
            // image. Example: 4 unread loads num_note_4.png.
            if (user.NewChatMessageNum == 0)
            {
                xChatNewContentNum.Visibility = Visibility.Hidden;
            }
            else if (user.NewChatMessageNum >= 10)
            {
                xChatNewContentNum.Source = new BitmapImage(new Uri("/Images/num_note_9+.png", UriKind.Relative));
            }
            else
            {
                xChatNewContentNum.Source = new BitmapImage(new Uri("/Images/num_note_" + user.NewChatMessageNum + ".png", UriKind.Relative));
            }

            TextBlock label             = panel.FindName("xChatContentNote") as TextBlock;
            if (user.NewChatMessageNum >= 10)
            {
                // Both branches show the same shortened last message.
                label.Text = FCSetting.shortMessage(user.LastChatContent);
            }
            else
            {
                label.Text = FCSetting.shortMessage(user.LastChatContent);
            }

            label                       = panel.FindName("xChatDate") as TextBlock;
            string chatDateTime         = user.ChatDate;
            // ChatDate must parse with Convert.ToDateTime, which throws on bad text. Today's
            // messages show a short time, and older ones a short date and time.
            if (FCSetting.isToday(Convert.ToDateTime(chatDateTime)))
            {
                label.Text              = FCSetting.chShortTime(chatDateTime);
            }
            else
            {
                label.Text              = FCSetting.chShortDateTime(chatDateTime);
            }

            label                       = panel.FindName("xChatNickname") as TextBlock;
            label.Text                  = user.Nickname;
        
        }
        public void xHotChatItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WrapPanel clickPanel = sender as WrapPanel;
            // A click on a conversation row selects that user.
            choseAChatUser(clickPanel);
            
        }
        public void showNormalHistoryButton(Image image)
        {
            Image historyButton = image;
            // The normal history icon means the live chat is shown, so the page controls are
            // collapsed; showPressedHistoryButton does the reverse.
            historyButton.Source = new BitmapImage(new Uri("/Images/icon_history.png", UriKind.Relative));
            (this.FindName("xPageItem") as StackPanel).Visibility   = Visibility.Collapsed;
            
        }
        public void showPressedHistoryButton(Image image)
        {
            Image historyButton = image;
             historyButton.Source    = new BitmapImage(new Uri("/Images/icon_history_pressed.png", UriKind.Relative));
             (this.FindName("xPageItem") as StackPanel).Visibility   = Visibility.Visible;
        }
        public void choseAChatUser(WrapPanel clickPanel)
        {
            // Shows the chat area on its first tab (live chat), resets the history button and
            // shows the title before the selection changes.
            TabControl chatTab      = this.FindName("xChatTab") as TabControl;
            chatTab.Visibility      = Visibility.Visible;
            chatTab.SelectedIndex   = 0;
            Image xHistoryButton    = this.FindName("xHistroyMessage") as Image;
            showNormalHistoryButton(xHistoryButton);
            (this.FindName("xChatWindowTitle") as TextBlock).Visibility = Visibility.Visible;

            StackPanel clickPanelParent = clickPanel.Parent as StackPanel;
            // Every child of the row's parent must be a WrapPanel. The clicked row gets the
            // selected colour, and every other row is reset to the normal colour.
            foreach (var item in clickPanelParent.Children)
            {
                WrapPanel wp = item as WrapPanel;
                if (!wp.Tag.Equals(clickPanel.Tag))
                {
                    wp.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(FCSetting.__HotChatItemBackgroundColor));
                }
                else
                {
                    wp.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(FCSetting.__HotChatItemBlurBackgroundColor));
                }
            }
            String selectedUserClientId = clickPanel.Tag as String;
            FCMenuHotChat fCMenuHotChat = menuDictionary["xHotChat"] as FCMenuHotChat;
            // selectedAChatUser is called only when the clicked user differs from the current
            // selection, so clicking the open chat again does not reload it.
            if (fCMenuHotChat.getSelectedUserInfo() == null || !fCMenuHotChat.getSelectedUserInfo().ClientId.Equals(selectedUserClientId))
            {
                fCMenuHotChat.selectedAChatUser(selectedUserClientId);
            }
        }
        private void xHotChatItem_MouseEnter(object sender, MouseEventArgs e)
        {
            WrapPanel clickPanel = sender as WrapPanel;
            String selectedUserClientId = clickPanel.Tag as String;
            FCMenuHotChat fCMenuHotChat = menuDictionary["xHotChat"] as FCMenuHotChat;
            // The selected row keeps its selection colour; any other row shows the hover colour
            // until the mouse leaves.
            if (fCMenuHotChat.getSelectedUserInfo() != null && fCMenuHotChat.getSelectedUserInfo().ClientId.Equals(selectedUserClientId))
            {
                return;
            }
            clickPanel.Background   = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(FCSetting.__HotChatItemEnterBackgroundColor));
        }
        private void xHotChatItem_MouseLeave(object sender, MouseEventArgs e)
        {
            WrapPanel clickPanel = sender as WrapPanel;
            String selectedUserClientId = clickPanel.Tag as String;
            FCMenuHotChat fCMenuHotChat = menuDictionary["xHotChat"] as FCMenuHotChat;
            // The leave handler restores the normal colour only on rows that are not selected.
            if (fCMenuHotChat.getSelectedUserInfo()!= null && fCMenuHotChat.getSelectedUserInfo().ClientId.Equals(selectedUserClientId))
            {
                return;
            }
            clickPanel.Background   = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(FCSetting.__HotChatItemBackgroundColor));
        }
        /// <summary>
        /// tabItemIdx 1 targets the history panel and scroll viewer; any other value targets the
        /// live-chat ones. The panel is cleared before the null or empty check, so an empty list
        /// clears the view.
        /// </summary>
        public void flashChatContentPanel(List<tbChatMessage> chatMessageList, int tabItemIdx)
        {
            StackPanel chatContentPanel = this.FindName("xHotChatContentPanel") as StackPanel;
            if (tabItemIdx == 1)
            {
                chatContentPanel        = this.FindName("xHisChatContentPanel") as StackPanel;
            }
            chatContentPanel.Children.Clear();
            
            if (chatMessageList == null || chatMessageList.Count == 0)
            {
                return;
            }

            // The three bubble templates are read from resources on every call.
            string receivedMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/ChatFromView.xaml", UriKind.Relative)).Stream))
            {
                receivedMessageControl = reader.ReadToEnd();
            }

            string sendMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/ChatToView.xaml", UriKind.Relative)).Stream))
            {
                sendMessageControl = reader.ReadToEnd();
            }

            string systemSendMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/SystemChatToView.xaml", UriKind.Relative)).Stream))
            {
                systemSendMessageControl = reader.ReadToEnd();
            }

            string chatMessageControl = "";

            foreach (tbChatMessage chatMessage in chatMessageList)
            {

                // Direction picks the template: ChatFrom uses the received bubble, ChatTo the sent
                // bubble, and anything else the system bubble.
                if (chatMessage.messageDirection == MessageDirection.ChatFrom)
                {
                    chatMessageControl = receivedMessageControl;
                }
                else if (chatMessage.messageDirection == MessageDirection.ChatTo)
                {
                    chatMessageControl = sendMessageControl;
                }
                else
                {
                    chatMessageControl = systemSendMessageControl;
                }

                // Each message parses its own copy of the template, so every bubble is a new
                // element tree.
                WrapPanel chatMessageContainer = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(chatMessageControl))) as WrapPanel;
                dispChatMessageItem(chatMessage, chatMessageContainer);
                chatContentPanel.Children.Add(chatMessageContainer);
            }

            // Scrolls to the bottom so the newest message stays in view.
            ScrollViewer scrollViewer = this.FindName("xHotChatContentScrollViewer") as ScrollViewer;
            if (tabItemIdx == 1)
            {
                scrollViewer          = this.FindName("xHisChatContentScrollViewer") as ScrollViewer;
            }
            if (scrollViewer  != null)
            {
                scrollViewer.ScrollToBottom();
            }
        }

        /// <summary>
        /// Appends a single bubble to the live-chat panel only, with the same template choice as
        /// flashChatContentPanel, then scrolls to the bottom. A null message returns before any
        /// template is read.
        /// </summary>
        public void flashChatContentItem(tbChatMessage chatMessage)
        {
            StackPanel chatContentPanel = this.FindName("xHotChatContentPanel") as StackPanel;
            if (chatMessage == null)
            {
                return;
            }
            string receivedMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/ChatFromView.xaml", UriKind.Relative)).Stream))
            {
                receivedMessageControl = reader.ReadToEnd();
            }

            string sendMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/ChatToView.xaml", UriKind.Relative)).Stream))
            {
                sendMessageControl = reader.ReadToEnd();
            }

            string systemSendMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/SystemChatToView.xaml", UriKind.Relative)).Stream))
            {
                systemSendMessageControl = reader.ReadToEnd();
            }

            string chatMessageControl = "";
            if (chatMessage.messageDirection == MessageDirection.ChatFrom)
            {
                chatMessageControl = receivedMessageControl;
            }
            else if (chatMessage.messageDirection == MessageDirection.ChatTo)
            {
                chatMessageControl = sendMessageControl;
            }
            else
            {
                chatMessageControl = systemSendMessageControl;
            }

            WrapPanel chatMessageContainer  = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(chatMessageControl))) as WrapPanel;
            dispChatMessageItem(chatMessage, chatMessageContainer);
            chatContentPanel.Children.Add(chatMessageContainer);

            ScrollViewer scrollViewer        = this.FindName("xHotChatContentScrollViewer") as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToBottom();
            }
        }
        public void dispChatMessageItem(tbChatMessage message,  WrapPanel panel)
        {
            // System messages leave the parsed template unchanged, with no avatar, name, content
            // or handlers.
            if (message.ChatType == (int)ChatMessageType.System)
            {
                return;
            }
            Image avatar                    = panel.FindName("xAvatar") as Image;
            // Both directions show ClientId_From_Avatar, that is, the avatar of whoever sent the
            // message.
            if (message.messageDirection == MessageDirection.ChatTo)
            {
                generateImage(avatar, message.ClientId_From_Avatar);
            }
            else if (message.messageDirection == MessageDirection.ChatFrom)
            {
                generateImage(avatar, message.ClientId_From_Avatar);
            }
            
            TextBlock label                 = panel.FindName("xNickname") as TextBlock;
            if (label != null)
            {
                label.Text                  = message.ClientId_From_Nickname +"  "+ message.getChatDateTimeFormatShort();
            }

            // The content is split into text and emoji segments, which are laid out in order
            // inside xContentContainer.
            List<MuiltContent> muiltContentList = MuiltContent.splitMuiltContent(message.ChatContent);

            WrapPanel chatContentPanel          = panel.FindName("xContentContainer") as WrapPanel;
            foreach(var muiltContent in muiltContentList )
            {
                switch(muiltContent.contentType)
                {
                    case MuiltContentType.Text:
                        {

                            TextBlock tipMessage       = new TextBlock();
                            tipMessage.FontSize        = 14;
                            tipMessage.TextWrapping    = TextWrapping.Wrap;
                            tipMessage.Text            = muiltContent.content;
                            // A text segment equal to "[图片]" after trimming is not shown; the
                            // created TextBlock is discarded.
                            if ("[图片]".Equals(muiltContent.content.Trim()))
                            {
                                continue;
                            }
                            chatContentPanel.Children.Add(tipMessage);
                        }
                        break;
                    case MuiltContentType.Emoji:
                        {
                            // The emoji file comes from EmojiData.emojiFileDict under the working
                            // directory's Images folder; a segment whose key is missing from the
                            // dictionary throws.
                            string emojiPath        = System.Environment.CurrentDirectory + "/Images/" + EmojiData.emojiFileDict[muiltContent.content];
                            Image emojiImage        = new Image();
                            emojiImage.Height       = 28;
                            emojiImage.Width        = 28;
                            emojiImage.Source       = new BitmapImage(new Uri(emojiPath, UriKind.Absolute));
                            emojiImage.Stretch      = Stretch.Fill;
                            chatContentPanel.Children.Add(emojiImage);
                        }
                        break;
                }
            }


            switch (message.ChatType)
            {
                case (int)ChatMessageType.Image:
                    if (!String.IsNullOrEmpty(message.Extras))
                    {
                        Image chatImg               = new Image();
                        chatImg.Stretch             = Stretch.None;
                        chatContentPanel.Children.Add(chatImg);
                        // Image messages carry the picture URL in Extras. enMd5 false makes the
                        // cache key the URL's file name without extension, and Stretch.None shows
                        // it at natural size.
                        generateImage(chatImg, message.Extras, false);
                    }
                    break;
                default:
                    break;
            }
            // The click handler reads the message back from Tag.
            chatContentPanel.Tag        = message;

            // Only product messages become clickable; a click opens the product link held in
            // Extras.
            if (message.ChatType == (int)ChatMessageType.Product)
            {
                chatContentPanel.MouseLeftButtonUp  += new MouseButtonEventHandler(xChatMessageItem_MouseUp);
                chatContentPanel.MouseEnter         += new MouseEventHandler(xChatMessageItem_MouseEnter);
                chatContentPanel.MouseLeave         += new MouseEventHandler(xChatMessageItem_MouseLeave);
            }

            // Only received bubbles make the avatar clickable, to open the sender's user info; the
            // message is stored on the avatar's Tag.
            if (message.messageDirection == MessageDirection.ChatFrom)
            {
                avatar.Tag                          = message;
                avatar.MouseLeftButtonUp            += new MouseButtonEventHandler(xChatAvatarItem_MouseUp);
                avatar.MouseEnter                   += new MouseEventHandler(xChatMessageItem_MouseEnter);
                avatar.MouseLeave                   += new MouseEventHandler(xChatMessageItem_MouseLeave);
            }
        }
        // 客服信息
        private void xChatAvatarItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Image clickImage = sender as Image;
            System.Windows.Point p = clickImage.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));

            tbChatMessage chatMessage = (tbChatMessage)clickImage.Tag;
            


            // Opens the user-info window anchored to the clicked avatar.
            UserInfoWindow.show(this, clickImage);
        }
        /// <summary>
        /// 刷新历史纪录页码信息
        /// </summary>
        /// <param name="page">当前页码</param>
        /// <param name="pageCount">页码总量</param>
        public void flashHisPageInfo(int page, int pageCount)
        {
            TextBlock pageInfo      = this.FindName("xPageInfo")as TextBlock;
            // Shows the position as "page/pageCount", for example "2/5".
            pageInfo.Text           = page + "/" + pageCount;
        }
        private void xChatMessageItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WrapPanel chatMsgPanel  = sender as WrapPanel;
            tbChatMessage chatMsg   = (tbChatMessage)chatMsgPanel.Tag;
            // Opens the link in the embedded browser only for product messages with a non-empty
            // Extras.
            if (chatMsg.ChatType == (int)ChatMessageType.Product && !String.IsNullOrEmpty(chatMsg.Extras))
            {
                mobileBrower.goUrlAndActive(chatMsg.Extras);
            }
        }
        private void xChatMessageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hover cursor feedback shared by product bubbles and received avatars: hand on enter,
            // arrow on leave.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void xChatMessageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
        private void xShopName_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void xShopName_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }
        private void xShopName_MouseClick(object sender, MouseEventArgs e)
        {
            // The shop link opens only in seller mode and only when a share URL is present.
            if (shopInfo.status == "1")
            {
                // 在浏览器中打开店铺信息
                if (!String.IsNullOrEmpty(shopInfo.share_url))
                {
                    mobileBrower.goUrlAndActive(shopInfo.share_url);
                }
            }
        }
        private void clickSendButton(object sender, RoutedEventArgs e)
        {
            RichTextBox richTextBox   = this.FindName("xRichTextInput") as RichTextBox;
            // First check: the document's plain text with CRLF removed. If it is empty, the box is
            // cleared and nothing is sent.
            TextRange documentRange   = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            string text               = documentRange.Text.Replace("\r\n", "");

            if (String.IsNullOrEmpty(text))
            {
                richTextBox.Document.Blocks.Clear();
                return;
            }

            int blockCount            = richTextBox.Document.Blocks.Count;
            StringBuilder stringBuilder  = new StringBuilder();

            Image imgInLines          = null;
            foreach (Block block in richTextBox.Document.Blocks)
            {
                if (block is BlockUIContainer)
                {
                    BlockUIContainer blockUIContainer   = block as BlockUIContainer;
                    if (blockUIContainer.Child is Image && imgInLines == null)
                    {
                        imgInLines = blockUIContainer.Child as Image;
                        if (!imgInLines.Source.ToString().StartsWith("file:///"))
                        {
                            imgInLines                  = null;
                        }
                    }
                }
                else if (block is Paragraph)
                {
                    foreach (Inline inline in (block as Paragraph).Inlines)
                    {
                        if (inline is Run)
                        {
                            Run run             = inline as Run;
                            // Plain runs are copied as text.
                            stringBuilder.Append(run.Text);
                        }
                        else if (inline is InlineUIContainer)
                        {
                            InlineUIContainer inlineUIContainer   = inline as InlineUIContainer;
                            if (inlineUIContainer.Child is Image)
                            {
                                Image img       = inlineUIContainer.Child as Image;
                                string emojiTag = (String)img.Tag;
                                // An inline image with a string Tag is an emoji, and its tag text
                                // is put back into the message. An untagged one is a picture
                                // candidate.
                                if (emojiTag != null)
                                {
                                    stringBuilder.Append(emojiTag);
                                }
                                else if (imgInLines == null)
                                {
                                    imgInLines                          = img;
                                    if (!imgInLines.Source.ToString().StartsWith("file:///"))
                                    {
                                        imgInLines                      = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            text                  = stringBuilder.ToString();
            // The box is cleared before sending, so content is lost even when no user is selected
            // or the send fails.
            richTextBox.Document.Blocks.Clear();

            if (String.IsNullOrEmpty(text) && imgInLines == null)
            {
                return;
            }
            // With a selected user, text and picture are sent as two separate messages, text
            // first. Example: "hi", an emoji and a pasted picture produce a text message "hi" plus
            // the emoji tag, then an image message.
            if (menuHotChat.selectedUserInfo != null)
            {
                if (!String.IsNullOrEmpty(text))
                {
                    handleSendedMessage(text);
                }

                if (imgInLines != null)
                {
                    handleSendedMessage(imgInLines);
                }
            }
        }
        private void handleSendedMessage(string textContent)
        {
            // Builds a text message from this account to the selected user, stamped with the shop
            // id.
            var tbMessage               = new tbChatMessage(accountInfo, menuHotChat.selectedUserInfo);
            tbMessage.ClientId_Group    = accountInfo.ShopId;
            tbMessage.ChatContent       = textContent;
            tbMessage.messageDirection  = MessageDirection.ChatTo;
            sendChatMessage(tbMessage);
        }
        private void handleSendedMessage(Image imgInLines)
        {
            string imageFile            = imgInLines.Source.ToString().Replace("file:///", "");
            string[] fileNames          = imageFile.Split('.');
            string ext                  = fileNames[fileNames.Length - 1];
            // The cache copy is named by createUniqFileName plus the extension and is copied only
            // when no such file exists yet.
            string uniqFileName         = FCSetting.createUniqFileName(accountInfo.ClientId, imageFile) + "." + ext;
            string cachedImageFile      = FCSetting.appDataImageCachePath + "/" + uniqFileName;
            if (!File.Exists(cachedImageFile))
            {
                File.Copy(imageFile, cachedImageFile, true);
            }

            // Uploads synchronously on the calling thread. An empty or null URL drops the picture
            // without a message.
            string uploadImageUrl       = uploadImage(cachedImageFile);
            if (uploadImageUrl == null || "".Equals(uploadImageUrl))
            {
                // 上传文件失败，暂不做任何处理
                return;
            }
            var tbMessage               = new tbChatMessage(accountInfo, menuHotChat.selectedUserInfo);
            tbMessage.ClientId_Group    = accountInfo.ShopId;
            tbMessage.ChatContent       = "";
            tbMessage.messageDirection  = MessageDirection.ChatTo;
            // Image messages have empty content, and the uploaded URL is carried in Extras.
            tbMessage.Extras            = uploadImageUrl;
            tbMessage.ChatType          = (int)ChatMessageType.Image;
            sendChatMessage(tbMessage);
        }
        private void sendChatMessage(tbChatMessage chatMessage)
        {
            JsonMessage jsonMessage     = new JsonMessage(chatMessage);
            // The destination is always the currently selected user's ClientId, including when
            // resendButtonClickEvent sends an older message again.
            int retVal                  = imClient.sendMessage(menuHotChat.selectedUserInfo.ClientId, JObject.Parse(JsonMessage.parseToJson(jsonMessage)));
            // A non-zero return shows the error text for that code, and the message is not added
            // to the chat. Zero adds it as a sent message.
            if (retVal != 0)
            {
                new ToastWindow(this, IMErrorInfo.getInfoByCode(retVal), 1500).Show();
                return;
            }
            menuHotChat.addASendChatMessage(chatMessage);
        }
        
        private void handleSendFailMessage(tbChatMessage chatMessage)
        {
            // Only text and image messages get a failure notice; image failures are shown as
            // "[图片]". The panel is built on the application Dispatcher because this runs on the
            // client's thread.
            if (chatMessage.ChatType == (int)ChatMessageType.Text)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new delegateHandlerFailedSendMessage(addSendFailedPanelToContainer),
                        chatMessage.ChatContent, chatMessage);
            }
            else if (chatMessage.ChatType == (int)ChatMessageType.Image)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new delegateHandlerFailedSendMessage(addSendFailedPanelToContainer),
                                "[图片]", chatMessage);
            }
            
        }
        private void resendButtonClickEvent(object sender, RoutedEventArgs e)
        {
            Button clickButton          = sender as Button;
            // The failed message was stored on the button's Tag by addSendFailedPanelToContainer.
            tbChatMessage chatMessage   = clickButton.Tag as tbChatMessage;
            if (chatMessage != null)
            {
                sendChatMessage(chatMessage);
            }
        }

        public void addSendFailedPanelToContainer(String failedMessage, tbChatMessage chatMessage)
        {
            string sendMessageControl = "";
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(
                         new Uri("/Views/SystemChatToView.xaml", UriKind.Relative)).Stream))
            {
                sendMessageControl = reader.ReadToEnd();
            }

            WrapPanel chatMessageContainer  = System.Windows.Markup.XamlReader.Load(new XmlTextReader(new StringReader(sendMessageControl))) as WrapPanel;
            TextBlock chatContent           = chatMessageContainer.FindName("xChatContent") as TextBlock;
            // The quoted message is cut to its first 10 characters plus "...": a 15-character text
            // shows its first 10 and then the ellipsis.
            if (failedMessage.Length > 10)
            {
                failedMessage = failedMessage.Substring(0, 10) + "...";
            }
            chatContent.Text                = "由于网络原因,\"" + failedMessage + "\"的消息发送失败,";
            StackPanel chatContentPanel     = this.FindName("xHotChatContentPanel") as StackPanel;
            Button buttonResendMessage      = chatMessageContainer.FindName("resendButton") as Button;
            // Each notice holds its own message, so resend sends exactly that message again.
            buttonResendMessage.Tag         = chatMessage;
            buttonResendMessage.Click       += new RoutedEventHandler(resendButtonClickEvent);
            // Failure notices are always appended to the live-chat panel.
            chatContentPanel.Children.Add(chatMessageContainer);
            
        }
        // upload Image
        public string uploadImage(string abUniqFileName)
        {
            // A token is fetched only when none is cached. If the fetch yields "", the upload
            // still runs with whatever token is stored.
            if (_Image_Token== null || "".Equals(_Image_Token))
            {
                if (!"".Equals(getImageToken()) ) {
                    _Image_Token     = getImageToken();
                }
            }
            return uploadFileToServer(abUniqFileName);
        }

        private string getImageToken()
        {
            // Returns "" when no UserToken is stored in the application properties, when the
            // request or response throws, or when the server reports an error code.
            string retVal               = "";

            // token
            var userToken               = System.Windows.Application.Current.Properties["UserToken"];
            if (userToken == null || "".Equals(userToken))
            {
                return "";
            }

            string data                 = "token=" + (string)userToken;
            HttpWebRequest request      = (HttpWebRequest)WebRequest.Create(FCSetting.getAppUrlByIdx(4));

            request.Method              = "POST";
            request.ContentType         = "application/x-www-form-urlencoded";
            // ContentLength is the UTF-8 byte count of the "token=…" form body.
            request.ContentLength       = Encoding.UTF8.GetByteCount(data);
            
            Stream stream               = null;
            try
            {
                stream                  = request.GetRequestStream();
            }
            catch (Exception exc)
            {
                return "";
            }
            StreamWriter writer         = new StreamWriter(stream, Encoding.GetEncoding("gb2312"));
            writer.Write(data);
            writer.Flush();
            writer.Close();

            HttpWebResponse response    = null;
            try
            {
                response                = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception exc)
            {
                return "";
            }
            string encoding             = response.ContentEncoding;
            // An empty ContentEncoding falls back to UTF-8 for reading the body.
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8"; //默认编码  
            }
            StreamReader reader         = new StreamReader(response.GetResponseStream(),
                                            Encoding.GetEncoding(encoding));
            JsonHttpResponse httpRsp    = JsonHttpResponse.parse(reader.ReadToEnd()); 
            reader.Close();
            response.Close();
            if (httpRsp != null)
            {
                // A non-zero errcode shows a toast with code and message and returns "". Zero
                // returns im_upload_token from the data.
                if (httpRsp.errcode != 0)
                {
                    new ToastWindow(null, httpRsp.errcode + ":" + httpRsp.errmsg, 1500).Show();
                    
                }
                else
                {
                    JsonImageResponse imageRsp=  JsonImageResponse.parseToken(httpRsp.data);
                    retVal              = imageRsp.im_upload_token;
                }
            }
            return retVal;
        }
        // 上传文件到服务
        private string uploadFileToServer(string image)
        {
            // Posts the file as a multipart "imageFile" part with the token field, using a 10000
            // ms timeout. Error code 0 returns the URL; code 100 shows a toast and clears the
            // token so the next upload fetches a new one; any other outcome returns "".
            string retVal                 = "";
            NameValueCollection stringDict = new NameValueCollection();
            stringDict.Add("token", _Image_Token);
            string json                     = HttpPostData(FCSetting.getIMImageHost(),
                                                10000,
                                                "imageFile",
                                                image,
                                                stringDict);
            JsonImageResponse resp          = JsonImageResponse.parseData(json);
            if (resp != null)
            {
                if (resp.errorcode == 0)
                {
                    retVal                  = JsonImageResponse.parseUrl(resp.data).url;
                }
                else if(resp.errorcode == 100)
                {
                    new ToastWindow(null, "发送失败，请重新发送!", 1500).Show();
                    _Image_Token = ""; 
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds the whole multipart body in memory: begin boundary, file part header, file bytes,
        /// one part per string field, then the end boundary. Returns "" when opening the request
        /// stream or getting the response throws.
        /// </summary>
        private string HttpPostData(string url, int timeOut, string fileKeyName, string filePath, NameValueCollection stringDict)
        {
            string responseContent;
            var memStream       = new MemoryStream();
            var webRequest      = (HttpWebRequest)WebRequest.Create(url);
            // The boundary is 15 dashes plus the current tick count in hex; each delimiter adds
            // two more dashes in front.
            var boundary        = "---------------" + DateTime.Now.Ticks.ToString("x");
            var beginBoundary   = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            var fileStream      = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var endBoundary     = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");

            //组织http头
            webRequest.Method           = "POST";
            webRequest.Timeout          = timeOut;
            webRequest.ContentType      = "multipart/form-data; boundary=" + boundary;
            string headerTemplate       = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
            // The filename attribute is the full local path passed in.
            var headerBytes             = Encoding.UTF8.GetBytes(string.Format(headerTemplate, fileKeyName, filePath));
          
            memStream.Write(beginBoundary, 0, beginBoundary.Length);
            memStream.Write(headerBytes, 0, headerBytes.Length);

            var buffer                  = new byte[1024];
            var bytesRead = 0;

            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                memStream.Write(buffer, 0, bytesRead);
            }
            fileStream.Close();

            // Each string part starts with CRLF, which also closes the file bytes before the next
            // boundary.
            string stringKeyHeader = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";

            foreach (string key in stringDict.Keys)
            {
                byte[] stringDictBytes = Encoding.UTF8.GetBytes(string.Format(stringKeyHeader, key, stringDict[key]));
                memStream.Write(stringDictBytes, 0, stringDictBytes.Length);
            }

            // 追加End
            memStream.Write(endBoundary, 0, endBoundary.Length);
            // ContentLength must be set before GetRequestStream; it is the full buffered body
            // length.
            webRequest.ContentLength    = memStream.Length;

            Stream requestStream        = null;
            try
            {
                requestStream           = webRequest.GetRequestStream();
            }
            catch (Exception exc)
            {
                return "";
            }
            memStream.Position          = 0;
            var tempBuffer              = new byte[memStream.Length];
            memStream.Read(tempBuffer, 0, tempBuffer.Length);
            memStream.Close();
            requestStream.Write(tempBuffer, 0, tempBuffer.Length);
            requestStream.Close();

            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse         = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (Exception exc)
            {
                return "";
            }
            using (var httpStreamReader = new StreamReader(httpWebResponse.GetResponseStream(),
                                                  Encoding.GetEncoding("utf-8")))
            {
                responseContent         = httpStreamReader.ReadToEnd();
            }

            httpWebResponse.Close();
            webRequest.Abort();
            return responseContent;
        }

        public string uploadFileToOSS_t(object absoluteFileName)
        {
            FCSetting.getAppUrlByIdx(4);
            return null;
        }
        // 事件处理函数
        //图片事件处理
        public  void dispImage(Image image, BitmapImage bitmapImage)
        {
            // Source assignment is posted to the window's Dispatcher because OnHttpBinaryResponse
            // may call this from the HTTP client's thread; even cache hits are displayed a moment
            // later.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                        new ThreadStart(delegate
                                        {
                                            image.Source = bitmapImage;
                                        })
                                    );
        }
        public void generateImage(Image imgImage, string imgUrl, bool enMd5 = true)
        {
            // An empty URL leaves the image unchanged.
            if (String.IsNullOrEmpty(imgUrl))
            {
                return;
            }
            string imgKey       = "";
            // The cache key is the MD5 of the URL by default. With enMd5 false it is the last path
            // segment up to its first dot, so a URL ending in pic.v2.png gives the key "pic".
            if (enMd5)
            {
                imgKey          = Common.getMD5(imgUrl);                
            }
            else
            {
                string[] fileNames  = imgUrl.Split('/');
                imgKey          = fileNames[fileNames.Length - 1].Split('.')[0];
            } 
            string cachedImageFile  = FCSetting.appDataImageCachePath + "/" + imgKey;
            FCSetting.createDir(FCSetting.appDataImageCachePath);
            // A cached .jpg is tried before a .png; a hit is loaded from the site-of-origin path
            // without any request.
            if (File.Exists(cachedImageFile + ".jpg"))
            {
                BitmapImage bitmapImage         = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/" + cachedImageFile + ".jpg"));
                dispImage(imgImage, bitmapImage);
            }
            else if(File.Exists(cachedImageFile + ".png"))
            {
                BitmapImage bitmapImage         = new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/" + cachedImageFile + ".png"));
                dispImage(imgImage, bitmapImage);
            }
            else
            {
                int httpIDX = 1000;
                int numLock     = 0;
                // The ticket comes from the shared counter and is stored in both tables before the
                // request starts, so the response can find its Image and file key.
                lock (imgLockMaker)
                {
                    numLock     = ++imgKeyNo;
                }
                imgHashTable.Add(numLock, imgImage);
                imgFileHashTable.Add(numLock, imgKey);
                IMHttpClient httpClient = new IMHttpClient();
                httpClient.setUrl(imgUrl);
                httpClient.setHttpMethod(HttpMethod.Get);
                httpClient.setOnHttpListen(this);
                httpClient.setHttpIDX(httpIDX);
                httpClient.setHttpReuestData("");
                httpClient.setTextResponse(false);
                // The ticket travels with the request as its bind object, and the binary response
                // hands it back.
                httpClient.setBindObj(numLock);
                httpClient.exec();
                
            }
        }
        public void OnHttpBinaryResponse(IMHttpBindData bindData)
        {
            // Only index 1000 (picture downloads) is handled. The format is PNG when the
            // Content-Type contains "PNG" and JPEG otherwise, but the file is always named key +
            // ".jpg".
            if (bindData.httpIDX == 1000)
            {
                try
                {
                    Bitmap btImage                      = FChat.Common.BytesToBitmap(bindData.dataBytes);
                    string mimeType                     = bindData.response.Content.Headers.ContentType.MediaType.ToUpper();
                    ImageFormat imageFormat             = ImageFormat.Jpeg;
                    if (mimeType.IndexOf("PNG") >= 0)
                    {
                        imageFormat = ImageFormat.Png;
                    }
                    int numLock                         = (int)bindData.bindObj;
                    string imgFileName                  = (string)imgFileHashTable[numLock];
                    string targetFile                   = FCSetting.appDataImageCachePath + "/" + imgFileName+".jpg";
                    btImage.Save(targetFile, imageFormat);
                    BitmapImage bitmapImage             = Common.ToBitmapImage(btImage);
                    Image image                         = (Image)imgHashTable[numLock];
                    // Both table entries are removed once the picture is saved; on an exception
                    // they are only logged and stay in the tables.
                    imgHashTable.Remove(numLock);
                    imgFileHashTable.Remove(numLock);
                    dispImage(image, bitmapImage);
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Common.BytesToBitmap is Error!");
                    Console.WriteLine(exc);
                }
            }
        }
        public void OnHttpErrorReponse(int httpIndex, Exception ex)
        {

        }
        public void onHttpTextResponse(int httpIndex, string httpResponse)
        {
            JsonHttpResponse resp = JsonHttpResponse.parse(httpResponse);
            // Only index 2000 (the update check) is handled. A level above 3 opens the update
            // window, and anything lower only logs that the version is current.
            if (httpIndex == 2000)
            {
                JsonUpdateInfo updateInfo = JsonUpdateInfo.parse(resp.data);
                if (updateInfo != null)
                {
                    if (Convert.ToInt32(updateInfo.level) > 3)
                    {
                        CheckUpdateWindow.Show(this, updateInfo.lasest_version, updateInfo.download);
                    }
                    else
                    {
                        Console.WriteLine("已经是最新版!");
                    }
                }
            }
            
       
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 更新最大化状态的宽度和高度
            
            Rect workArea = System.Windows.SystemParameters.WorkArea;
            // Caps the maximized size at the work area plus 8 pixels in each direction.
            this.MaxWidth  = workArea.Width  + 8;
            this.MaxHeight = workArea.Height + 8;

            Image xIconFace = this.FindName("xFace") as Image;
            xIconFace.MouseLeftButtonUp += new MouseButtonEventHandler(xFace_MouseUp);

            WrapPanel xFacePage = this.FindName("xFacePage") as WrapPanel;
            if (xFacePage == null)
            {
                // A missing face page returns before the toolbar, input box, history and title
                // handlers below are attached.
                return;
            }
            // One 28x28 cell with a 24x24 image for each emoji; the Tag holds the emoji key that
            // emoji_MouseClick inserts as text.
            foreach(KeyValuePair<string, string> kvp in EmojiData.emojiFileDict)
            {
                StackPanel emojiItem            = new StackPanel();
                emojiItem.Width                 = 28;
                emojiItem.Height                = 28;
                emojiItem.Margin                = new Thickness(2, 2, 2, 2);
                Image image                     = new Image();

                image.Margin                    = new Thickness(2, 2, 2, 2);
                image.Width                     = 24;
                image.Height                    = 24;
                image.Source                    = new BitmapImage(new Uri("/Images/" + kvp.Value, UriKind.Relative));
                image.Opacity                   = 0.9;

                emojiItem.Children.Add(image);
                xFacePage.Children.Add(emojiItem);

                emojiItem.MouseEnter            += new MouseEventHandler(emoji_MouseEnter);
                emojiItem.MouseLeave            += new MouseEventHandler(emoji_MouseLeave);
                emojiItem.MouseLeftButtonUp     += new MouseButtonEventHandler(emoji_MouseClick);
                emojiItem.Tag                   = kvp.Key;
            }

            Image xPaste            = this.FindName("xPaste") as Image;
            xPaste.MouseLeftButtonUp += new MouseButtonEventHandler(xPaste_MouseUp);
            Image xLoadPicture      = this.FindName("xLoadPicture") as Image;
            xLoadPicture.MouseLeftButtonUp += new MouseButtonEventHandler(onIconClick);
            Image xCopyUrl          = this.FindName("xCopyUrl") as Image;
            xCopyUrl.MouseLeftButtonUp += new MouseButtonEventHandler(onIconClick);
            Image xCustomer         = this.FindName("xCustomer") as Image;
            xCustomer.MouseLeftButtonUp += new MouseButtonEventHandler(onIconClick);

            // Text changes turn emoji tags into images and pasted pictures into files; a Return
            // key-up sends.
            xRichTextInput.TextChanged  += new TextChangedEventHandler(onRichTextChanged);
            xRichTextInput.KeyUp        += new KeyEventHandler(onRichTextKeyUp);
            // The history toggle and both pager arrows share one handler, which tells them apart
            // by Name.
            xHistroyMessage.MouseLeftButtonUp   += new MouseButtonEventHandler(onHistoryMessageClick);
            xPrevPage.MouseLeftButtonUp         += new MouseButtonEventHandler(onHistoryMessageClick);
            xNextPage.MouseLeftButtonUp         += new MouseButtonEventHandler(onHistoryMessageClick);

            Image avatar            = this.FindName("xAvatar") as Image;
            if (avatar != null)
            {
                generateImage(avatar, accountInfo.Avatar);
            }

            StackPanel xHotChatTitle_History    = this.FindName("xHotChatTitle_History") as StackPanel;
            StackPanel xHotChatTitle_Current    = this.FindName("xHotChatTitle_Current") as StackPanel;
            xHotChatTitle_History.MouseLeftButtonUp     += new MouseButtonEventHandler(onHotChatTitleClick);
            xHotChatTitle_Current.MouseLeftButtonUp     += new MouseButtonEventHandler(onHotChatTitleClick);

        }
        private void onHotChatTitleClick(object sender, MouseButtonEventArgs e)
        {
            StackPanel hotChatCurrentTitle  = this.FindName("xHotChatTitle_Current") as StackPanel;
            StackPanel hotChatHistoryTitle  = this.FindName("xHotChatTitle_History") as StackPanel;
            // The title's Tag is a numeric string. Tag "1" selects tab 0, shows the close-chat
            // button, highlights the current title and switches to current chats; any other value
            // selects history mode.
            int selectTitleIndex            = Convert.ToInt32((string)(sender as StackPanel).Tag);
            TabControl chatUserTab          = this.FindName("xChatUserTab") as TabControl;
            chatUserTab.SelectedIndex       = 1 - selectTitleIndex;

            if (selectTitleIndex == 1)
            {
                xButtonCloseChat.Visibility             = Visibility.Visible;
                hotChatCurrentTitle.Background          = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFEAEAEA"));
                hotChatHistoryTitle.Background          = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#fff7f7f7"));
                menuHotChat.selectedChatUserType        = eChatUserType.CurrentChat;
            }
            else
            {
                xButtonCloseChat.Visibility             = Visibility.Hidden;
                hotChatCurrentTitle.Background          = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#fff7f7f7"));
                hotChatHistoryTitle.Background          = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFEAEAEA"));
                menuHotChat.selectedChatUserType        = eChatUserType.HistroyChat;
            }
        }

        public void changeToCurHotUser()
        {
            StackPanel xHotChatTitle_Current    = this.FindName("xHotChatTitle_Current") as StackPanel;
            // Passes the current title as sender, so its Tag drives the switch; the event args are
            // null.
            onHotChatTitleClick(xHotChatTitle_Current, null);
        }
        public void showCurHotUserTitle(int  newMessageNums)
        {
            StackPanel xHotChatTitle_Current    = this.FindName("xHotChatTitle_Current") as StackPanel;
            Image xChatNewContentNum            = this.FindName("xChatUserNewContentNum") as Image;
            // Same badge rule as the user rows, except that zero or a negative count hides it and
            // every other case makes it visible again.
            if (newMessageNums <= 0)
            {
                xChatNewContentNum.Visibility       = Visibility.Hidden;
            }
            else if (newMessageNums >= 10)
            {
                xChatNewContentNum.Visibility       = Visibility.Visible;
                xChatNewContentNum.Source           = new BitmapImage(new Uri("/Images/num_note_9+.png", UriKind.Relative));
            }
            else
            {
                xChatNewContentNum.Visibility       = Visibility.Visible;
                xChatNewContentNum.Source           = new BitmapImage(new Uri("/Images/num_note_" + newMessageNums + ".png", UriKind.Relative));
            }
        }
        private void onHistoryMessageClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing without a selected user. The pager arrows only move pages; the history
            // button flips the chat tab between 0 and 1, so index 0 becomes 1.
            if (menuHotChat.selectedUserInfo == null)
            {
                return;
            }
            Image bt                        = sender as Image;
            if (bt.Name.Equals("xPrevPage"))
            {
                menuHotChat.chatHisContent.goPrevPage();
                return;
            }
            else if (bt.Name.Equals("xNextPage"))
            {
                menuHotChat.chatHisContent.goNextPage();
                return;
            }
            TabControl chatTab          = this.FindName("xChatTab") as TabControl;
            chatTab.SelectedIndex       = 1 - chatTab.SelectedIndex;
            Image xHistoryButton        = this.FindName("xHistroyMessage") as Image;
            // Back on the live tab, the button is reset; on the history tab, the selected user's
            // history is loaded and the button shown pressed.
            if (xHotChatTabItem.IsSelected)
            {
                showNormalHistoryButton(xHistoryButton);
            }
            else
            {
                flashHisChatInfo(menuHotChat.selectedUserInfo);
                showPressedHistoryButton(xHistoryButton);
            }
        }
        private void onIconClick(object sender, MouseButtonEventArgs e)
        {
            string iconName = (sender as Image).Name;
            if (!iconDictionary.ContainsKey(iconName))
                return;
            RichTextBox richTextBox = this.FindName("xRichTextInput") as RichTextBox;
            
            // Case 2 inserts a chosen picture at the caret, case 4 replaces the selection with the
            // embedded browser's current URL, and case 5 sends a system "ASK" message to the
            // selected user.
            int switchIdx = iconDictionary[iconName];
            switch (switchIdx)
            {
                case 2:
                    {
                        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                        dlg.DefaultExt          = ".png"; // Default file extension
                        dlg.Filter              = "图片文件|*.jpg;*.jpeg;*.png"; // Filter files by extension
                        dlg.RestoreDirectory    = true;
                        // Show open file dialog box
                        Nullable<bool> result   = dlg.ShowDialog();
                        // Process open file dialog box results
                        if (result == true)
                        {
                            BitmapImage bitmapImage                     = new BitmapImage(new Uri(dlg.FileName, UriKind.Absolute));
                            // This constructor places the picture inline at the caret; the
                            // variable itself is not used further.
                            InlineUIContainer inlineUIContainer         = new InlineUIContainer(
                                new Image { 
                                    Stretch = Stretch.None,
                                    Source  = bitmapImage
                                }, richTextBox.CaretPosition);
                        }
                    }
                    break;
                case 3:
                    break;
                case 4:
                    if (!String.IsNullOrEmpty(mobileBrower.getUrl()))
                    {
                        TextPointer textPointer     = richTextBox.Selection.Start;
                        richTextBox.Selection.Text  = "";
                        richTextBox.Selection.Start.InsertTextInRun(mobileBrower.getUrl());
                    }
                    break;
                 case 5:
                    tbHotChatUserInfo chatWithUser  = menuHotChat.selectedUserInfo;
                    if (chatWithUser == null)
                    {
                        break;
                    }
                    var tbMessage                   = new tbChatMessage(accountInfo, chatWithUser);
                    tbMessage.ClientId_Group        = accountInfo.ShopId;
                    // The "ASK" system message is sent without being added locally, and its send
                    // result is ignored.
                    tbMessage.ChatContent           = "ASK";
                    tbMessage.messageDirection      = MessageDirection.ChatTo;
                    tbMessage.ChatType              = (int)ChatMessageType.System;
                    JsonMessage jsonMessage         = new JsonMessage(tbMessage);
                    imClient.sendMessage(chatWithUser.ClientId, JObject.Parse(JsonMessage.parseToJson(jsonMessage)));
                    break;
                default:
                    break;
            }
        }

        private void onRichTextKeyUp(object sender, KeyEventArgs e)
        {
            // Return is handled on key-up, after the box already received the newline;
            // clickSendButton strips CRLF from the text it checks.
            if (e.Key == Key.Return)
            {
                clickSendButton(xButtonSendMessage, null);
            }
        }
        private void onRichTextChanged(object sender, TextChangedEventArgs e)
        {
            RichTextBox richTextBox         = this.FindName("xRichTextInput") as RichTextBox;
            TextRange documentRange         = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            int blockCount                  = richTextBox.Document.Blocks.Count;
            // Keeps only the first block and removes every later one, including a new paragraph
            // created by Enter.
            while (blockCount > 1)
            {
                Block block                 = richTextBox.Document.Blocks.LastBlock;
                richTextBox.Document.Blocks.Remove(block);
                blockCount                  = richTextBox.Document.Blocks.Count;
            }

            string text                     = documentRange.Text.Replace("\r\n", "");
            if(String.IsNullOrEmpty(text))
            {
                return;
            }
            // existsEmojiTag returns a tag found in the text or null. The tag's characters just
            // before the caret are deleted and replaced by a tagged emoji image, which assumes the
            // tag was just typed or inserted there.
            string existsEmoji              = EmojiData.existsEmojiTag(text);
            if (existsEmoji != null)
            {
                richTextBox.CaretPosition.GetPositionAtOffset(-existsEmoji.Length).
                    DeleteTextInRun(existsEmoji.Length);
                BitmapImage emojiImage      = new BitmapImage(new Uri(System.Environment.CurrentDirectory + "/Images/" + EmojiData.emojiFileDict[existsEmoji], UriKind.Absolute));

                Image image             = new Image {
                    Source              = emojiImage,
                    Width               = 28,
                    Height              = 28,
                    IsEnabled           = true,
                    Visibility          = Visibility.Visible,
                    Stretch             = Stretch.Uniform,
                    Tag                 = existsEmoji
                };
                InlineUIContainer inlineUIContainer = new InlineUIContainer(image, richTextBox.CaretPosition);
            }
            // Runs on every change, so pasted pictures are turned into files straight away.
            pasteImageFormat(richTextBox);
        }

        private void pasteImageFormat(RichTextBox richTextBox)
        {
            FCSetting.createDir("Temp");
            int i = 0;
            foreach (Block block in richTextBox.Document.Blocks)
            {
                if (block is BlockUIContainer)
                {
                    BlockUIContainer blockUIContainer   = block as BlockUIContainer;
                    if (blockUIContainer.Child is Image)
                    {
                        Image img = blockUIContainer.Child as Image;
                        if (!img.Source.ToString().StartsWith("file:///"))
                        {
                            string imageFile        = System.Environment.CurrentDirectory + "/Temp/" + 
                                                Common.DateTimeToStamp(DateTime.Now) + i +".jpg";
                            i++;
                            if (Common.saveImageToJpgFile(img, imageFile))
                            {
                                BitmapImage bitmapImage = new BitmapImage(new Uri(imageFile, UriKind.Absolute));
                                img.Source          = bitmapImage;
                                img.Stretch         = Stretch.None;
                            }
                        }
                    }
                }
                else if (block is Paragraph)
                {
                    foreach (Inline inline in (block as Paragraph).Inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            InlineUIContainer inlineUIContainer = inline as InlineUIContainer;
                            if (inlineUIContainer.Child is Image)
                            {
                                Image img = inlineUIContainer.Child as Image;
                                if ((String)img.Tag == null && !img.Source.ToString().StartsWith("file:///"))
                                { 
                                    string imageFile        = System.Environment.CurrentDirectory + "/Temp/" +
                                                    Common.DateTimeToStamp(DateTime.Now) + i +".jpg";
                                    i++;
                                    if (Common.saveImageToJpgFile(img, imageFile))
                                    {
                                        BitmapImage bitmapImage = new BitmapImage(new Uri(imageFile, UriKind.Absolute));
                                        img.Source          = bitmapImage;
                                        img.Stretch         = Stretch.None;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private void emoji_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // Emojis insert only while a chat user is selected.
            if (menuHotChat == null || menuHotChat.selectedUserInfo == null)
            {
                return;
            }
            StackPanel emoji                = (StackPanel)sender;
            string emojiTag                 = (string)emoji.Tag;

            RichTextBox richTextBox         = this.FindName("xRichTextInput") as RichTextBox;
            if (richTextBox == null)
            {
                return;
            }
            TextPointer textPointer         = richTextBox.Selection.Start;
            richTextBox.Selection.Text      = "";
            // Inserting the key as text triggers onRichTextChanged, which replaces it with the
            // emoji image.
            richTextBox.Selection.Start.InsertTextInRun(emojiTag);
            this.xFacePopup.IsOpen          = false;
        }

        private void emoji_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel emoji                = (StackPanel)sender;
            emoji.Background                = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }

        private void emoji_MouseEnter(object sender, MouseEventArgs e)
        {
            StackPanel emoji                = (StackPanel)sender;
            emoji.Background                = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFe9e9e9"));
        }
        private void xFace_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each click on the face icon toggles the emoji popup.
            if (this.xFacePopup.IsOpen)
            {
                this.xFacePopup.IsOpen = false;
            }
            else
            {
                this.xFacePopup.IsOpen = true;
            }
        }
        private void xPaste_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RichTextBox richTextBox             = this.FindName("xRichTextInput") as RichTextBox;
            CSharpWin.CaptureImageTool captureWindow = new CSharpWin.CaptureImageTool();
            // On OK the captured image replaces the clipboard content and is pasted; the resulting
            // text change runs pasteImageFormat.
            if (captureWindow.ShowDialog() == Forms.DialogResult.OK)
            {
                System.Windows.Clipboard.SetDataObject(captureWindow.Image);
                richTextBox.Paste();
            }
        }
        private void clickCloseChatButton(object sender, RoutedEventArgs e)
        {

            // closeChat returns the closed user, or null when nothing was closed, in which case
            // nothing else happens.
            if (MessageBox.Show("已与用户确认此次会话结束？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                tbHotChatUserInfo user                  = this.menuHotChat.closeChat(this.menuHotChat.selectedUserInfo);
                if (user == null)
                {
                    return;
                }
                (this.FindName("xChatTab")          as TabControl).Visibility   = Visibility.Hidden;
                (this.FindName("xChatWindowTitle")  as TextBlock).Visibility    = Visibility.Hidden;

                tbChatMessage tbMessage         = new tbChatMessage(accountInfo, user);
                tbMessage.ClientId_Group        = accountInfo.ShopId;
                // A system "CLOSE" message tells the other side the chat ended; when this
                // account's own copy comes back, OnChannelMessageReceived closes the chat locally
                // too.
                tbMessage.ChatContent           = "CLOSE";
                tbMessage.messageDirection      = MessageDirection.ChatTo;
                tbMessage.ChatType              = (int)ChatMessageType.System;

                JsonMessage jsonMessage         = new JsonMessage(tbMessage);
                imClient.sendMessage(user.ClientId, JObject.Parse(JsonMessage.parseToJson(jsonMessage)));
            }
        }

        public void handleSettingValue()
        {
            // Parses the stored setting value and syncs the per-user auto-start entry with it.
            normalSetting       = new NormalSetting(accountInfo.SettingValue);
            this.regRun("FChat.exe", normalSetting.isTrue(eSetting.AutoStart));
        }
        public void regRun(string appName, bool f)
        { //对应的是开机启动 
            // Works on the current user's Run key opened for writing. True stores the quoted
            // executable path under appName, and false deletes the value. Any exception, such as
            // deleting a value that does not exist, is swallowed.
            Microsoft.Win32.RegistryKey R_local = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey R_run   = R_local.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            foreach (var item in R_run.GetValueNames())
            {
                if (item == appName) 
                    break;
            }
            try {
                if (f)
                {
                    R_run.SetValue(appName, "\"" + Forms.Application.ExecutablePath + "\"");
                }
                else
                {
                    R_run.DeleteValue(appName);
                }
            }
            catch{ }
            R_run.Close();
            R_local.Close(); 
        }
    }
}
