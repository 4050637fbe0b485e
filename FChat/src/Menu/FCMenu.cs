/*
 * One entry of the main window's menu column (MainWindow.menuDictionary): selected() runs when its
 * image is clicked, and the image shows imageOpacity, or imageBlurOpacity while the mouse is over it.
 */
using FChat.Data;

namespace FChat.Menu
{
    public abstract class FCMenu
    {
        protected MainWindow owner;
        protected tbAccountInfo accountInfo;

        public double imageOpacity { get; set; }
        public double imageBlurOpacity { get; set; }

        protected FCMenu(MainWindow owner, tbAccountInfo accountInfo)
        {
            this.owner = owner;
            this.accountInfo = accountInfo;
            imageOpacity = 1.0;
            imageBlurOpacity = 0.6;
        }

        public abstract void selected();
    }
}
