/*
 * Holds chat screen state as plain properties with no logic: a contact model with its hot-chat
 * user list, a page flag and the eChatUserType list the page shows, plus the current contact's id
 * and message list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



namespace FChat.Data
{
    /// <summary>
    /// 聊天得类相关类
    /// </summary>
    public class Chat
    {
        /// <summary>
        /// 联系人列表
        /// </summary>
        public ContactModel ContactModel
        {
            get;
            set;
        }

        public CurrentContact CurrentContact
        {
            get;
            set;
        }


    }

    /// <summary>
    /// Contact list state; ContactList holds tbHotChatUserInfo rows such as those
    /// tbHotChatUserInfo.select returns for one eChatUserType.
    /// </summary>
    public class ContactModel
    { 
        /// <summary>
        /// 联系人列表
        /// </summary>
        public List<FChat.Data.tbHotChatUserInfo> ContactList { get; set; }


        /// <summary>
        /// 用于监听页面
        /// </summary>
        public bool PageFlag
        {
            set;
            get;
        }
        /// <summary>
        /// 页面标识类型
        /// </summary>
        public eChatUserType PageFlagType
        {
            set;
            get;
        }

    
    }

    public class CurrentContact
    {
        /// <summary>
        /// 聊天当前的联系人
        /// </summary>
        public string CurrentContactId { get; set; }

        /// <summary>
        /// 聊天信息
        /// </summary>
        public List<tbChatMessage> CurrentContactMessage { get; set; }

    }

   
}
