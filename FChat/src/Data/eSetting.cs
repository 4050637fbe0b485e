/*
 * Names the account setting switches with fixed integer values 0 to 3.
 */
using System.Data.SQLite;


namespace FChat.Data
{
    public enum eSetting
    {
        PopWindow = 0,  //--窗体弹出设置
        Sound = 1,  //--消息声音
        AutoUpdate = 2, //--自动更新
        AutoStart = 3,  //--自动启动设置
    }

  
}
