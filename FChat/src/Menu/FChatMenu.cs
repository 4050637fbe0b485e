namespace FChat.Menu
{
    public enum FChatMenu
    { 

        /// <summary>
        /// 账户Avatar
        /// </summary>
        xAvatar=0,
         /// <summary>
        /// 正在聊天的Chat
        /// </summary>
        xHotChat = 1,
        /// <summary>
        /// 用户组
        /// </summary>
        xUserGroup = 2,
        /// <summary>
        /// 设置窗口
        /// </summary>
        xSetting = 3
    }
}
