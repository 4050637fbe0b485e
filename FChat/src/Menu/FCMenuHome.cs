using FChat.Data;

namespace FChat.Menu
{
    /// <summary>
    /// Opens the home page in the phone-sized browser.
    /// </summary>
    public class FCMenuHome : FCMenu
    {
        public FCMenuHome(MainWindow owner, tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
        }

        public override void selected()
        {
            owner.mobileBrower.goUrlAndActive(FCSetting.getAppUrlByIdx(5));
        }
    }
}
