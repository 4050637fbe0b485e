/*
 * Provides the title-bar buttons shared by the windows: its third handler shuts down the whole
 * application, while hosting windows attach their own close handlers and hide the other buttons.
 */
namespace FChat
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public partial class WindowSystemButton : UserControl, IComponentConnector
    {
        public WindowSystemButton()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }
    }
}
