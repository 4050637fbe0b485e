/*
 * What the two chat contents share: the owner window, the account, the contact shown, and a cache
 * of each contact's page of history, read a page of 10 at a time from the account's database.
 */
using System.Collections;
using System.Collections.Generic;
using FChat.Data;

namespace FChat.Menu
{
    public class ChatContent
    {
        public int pageNo { get; set; }
        public int pageCount { get; set; }
        public List<tbChatMessage> chatMessageList { get; set; }
    }

    public class FChatContent
    {
        /// <summary>
        /// Signature of owner.flashChatContentPanel: the messages, then the tab (0 chat, 1 history).
        /// </summary>
        protected delegate void delegateDispMessageInContentPanel(List<tbChatMessage> chatMessageList, int tabItemIdx);

        protected MainWindow owner;
        protected tbAccountInfo accountInfo;
        protected tbHotChatUserInfo hotChatUserInfo;
        /// <summary>
        /// client id → ChatContent
        /// </summary>
        protected Hashtable userMessageHTable = new Hashtable();

        protected FChatContent()
        {
        }

        public FChatContent(MainWindow owner, tbAccountInfo accountInfo)
        {
            this.owner = owner;
            this.accountInfo = accountInfo;
        }

        protected int readPageCount(string clientId)
        {
            return tbChatMessage.selectPageCount(FCSetting.getDatabaseFile(accountInfo.ClientId), accountInfo.ClientId, new string[] { clientId });
        }

        protected List<tbChatMessage> readAPageChatMessageList(string clientId, int page)
        {
            return tbChatMessage.selectPage(FCSetting.getDatabaseFile(accountInfo.ClientId), accountInfo.ClientId, new string[] { clientId }, page);
        }
    }
}
