using System.Windows;
using System.Windows.Input;

namespace FChat.Menu
{
    /// <summary>
    /// The contacts the account has talked with: refreshes the chat lists and shows the history list.
    /// </summary>
    public class FCMenuUserGroup : FCMenu
    {
        public FCMenuUserGroup(MainWindow owner, FChat.Data.tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
        }

        public override void selected()
        {
            owner.menuDictionary["xHotChat"].selected();
            // The same path as a click on the history title.
            owner.xHotChatTitle_History.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = UIElement.MouseLeftButtonUpEvent
            });
        }
    }
}
