using FChat.Data;

namespace FChat.Menu
{
    /// <summary>
    /// A seller's own shop page in the phone-sized browser; the menu shows only for sellers.
    /// </summary>
    public class FCMenuShopSystem : FCMenu
    {
        public FCMenuShopSystem(MainWindow owner, tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
        }

        public override void selected()
        {
            owner.mobileBrower.goUrlAndActive(FCSetting.getAppUrlByIdx(6) + "?id=" + System.Uri.EscapeDataString(accountInfo.ShopId ?? ""));
        }
    }
}
