/*
 * Shows one incoming chat message in a small window that slides up into the bottom-right corner of
 * the work area. The constructor places the window just below the visible area. Window_loaded
 * starts a 300 ms timer that raises it 5 pixels per tick until it reaches EndTop. addChatMessage
 * builds the message view from a XAML resource, lets the main window fill it and replaces any
 * earlier message; clicking the message shows the main window with the sender's chat selected. The
 * close button only hides the window.
 */
namespace FChat
{
    using FChat.Data;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using System.Xml;

    public partial class PopWindow : Window
    {
        private DispatcherTimer timer;

        private MainWindow mainWindow;

        public double EndTop { get; set; }

        public PopWindow(MainWindow mainWindow)
        {
            this.InitializeComponent();

            this.mainWindow = mainWindow;
            xSystemMenu.xSystemButtonClose.Click += onSystemButtonCloseClick;
            xSystemMenu.xSystemButtonDown.Visibility = Visibility.Hidden;
            xSystemMenu.xSystemButtonSmall.Visibility = Visibility.Hidden;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(300);
            timer.Tick += timer_Tick;

            // The window sits 30 pixels in from the right edge and starts at the work-area height,
            // just off-screen. For example, with a work area 1040 high and a window 200 high it
            // starts at Top 1040 and stops at 840 after 40 ticks, which takes about 12 seconds.
            this.Left = SystemParameters.WorkArea.Width - this.Width - 30;
            this.EndTop = SystemParameters.WorkArea.Height - this.Height;
            this.Top = SystemParameters.WorkArea.Height;
        }

        public void addChatMessage(tbChatMessage chatMessage)
        {
            // Loads a fresh copy of the view for each call, so every message gets its own panel
            // and click handler.
            StringReader sr = new StringReader(new StreamReader(System.Windows.Application.GetResourceStream(
                new Uri("/Views/ChatFromView.xaml", UriKind.Relative)).Stream).ReadToEnd());
            XmlTextReader xtr = new XmlTextReader(sr);
            WrapPanel wp = XamlReader.Load(xtr) as WrapPanel;
            mainWindow.dispChatMessageItem(chatMessage, wp);

            xPopChatContentPanel.Children.Clear();
            xPopChatContentPanel.Children.Add(wp);

            // Looks in the main window's hot-chat panel for the entry whose Tag equals the
            // sender's ClientId_From; if none matches, the clicked popup panel itself is passed
            // on.
            MouseButtonEventHandler eventHandler = (o, e) =>
            {
                StackPanel xHotChatUserPanel = mainWindow.FindName("xHotChatUserPanel") as StackPanel;
                WrapPanel w2 = o as WrapPanel;
                foreach (object v in xHotChatUserPanel.Children)
                {
                    WrapPanel wrapPanel = v as WrapPanel;
                    if (chatMessage.ClientId_From.Equals(wrapPanel.Tag))
                    {
                        w2 = wrapPanel;
                        break;
                    }
                }

                mainWindow.Show(o, e);
                mainWindow.choseAChatUser(w2);
            };

            wp.MouseLeftButtonUp += eventHandler;

            xTitleInPop.Text = chatMessage.ClientId_From_Nickname;
        }

        private void onSystemButtonCloseClick(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the window object and its timer stay usable.
            this.Hide();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // When the distance is not a multiple of 5, the last step takes Top past EndTop by
            // less than 5 before the timer stops.
            if (this.Top > EndTop)
            {
                this.Top -= 5;
            }
            else
            {
                timer.Stop();
            }
        }

        private void Window_loaded(object sender, RoutedEventArgs e) {
            System.Console.WriteLine("Window_loaded...........");
            this.timer.Start();
        }
    }

}
