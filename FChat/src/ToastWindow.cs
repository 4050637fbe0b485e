/*
 * Shows a borderless, topmost note that stays out of the taskbar. A dispatcher timer started on
 * Loaded closes it after the given milliseconds, so the countdown begins once the window is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace FChat
{
    /// <summary>
    /// A short note in a small window that closes itself after the given milliseconds; centred on
    /// its owner, or on the screen when there is none.
    /// </summary>
    public class ToastWindow : Window
    {
        public ToastWindow(Window owner, string text, int ms)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x33, 0x33, 0x33));
            Content = new TextBlock
            {
                Text = text,
                Foreground = Brushes.White,
                FontSize = 14,
                Margin = new Thickness(24, 12, 24, 12),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 360
            };
            // WPF throws when Owner is set to a window that has never been shown, so an unloaded
            // owner falls back to screen centring.
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // A negative ms makes the Interval setter throw; zero closes the note on the first
            // dispatcher pass.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (o, e) =>
            {
                // Stopping first keeps a second tick from calling Close again.
                timer.Stop();
                Close();
            };
            // Starting on Loaded rather than here keeps the time spent before Show out of the
            // delay.
            Loaded += (o, e) => timer.Start();
        }
    }
}
