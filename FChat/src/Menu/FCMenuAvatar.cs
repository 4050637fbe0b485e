using FChat.Data;

namespace FChat.Menu
{
    /// <summary>
    /// The account's avatar: shows the account in a UserInfoWindow beside it.
    /// </summary>
    public class FCMenuAvatar : FCMenu
    {
        public FCMenuAvatar(MainWindow owner, tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
        }

        public override void selected()
        {
            tbChatMessage me = new tbChatMessage(accountInfo);
            // "0" is a shop's account, none an ordinary buyer (see UserInfoWindow.show).
            me.ClientId_From_Type = string.IsNullOrEmpty(accountInfo.ShopId) ? null : "0";
            owner.xAvatar.Tag = me;
            UserInfoWindow.show(owner, owner.xAvatar);
        }
    }
}
