/*
 * The chat menu. It keeps the two contact lists (the current chats and the history), the contact
 * selected, and the two contents that show that contact's messages: the running chat and its
 * history pages. Each message received or sent updates the contact in the account's database and
 * in the lists, and goes through the chat content, which stores and shows it.
 */
using System.Collections.Generic;
using FChat.Data;

namespace FChat.Menu
{
    public class FCMenuHotChat : FCMenu
    {
        private readonly FChatHotContent chatHotContent;
        public FChatHisContent chatHisContent;

        public tbHotChatUserInfo selectedUserInfo;
        public eChatUserType selectedChatUserType = eChatUserType.CurrentChat;

        private List<tbHotChatUserInfo> currentList = new List<tbHotChatUserInfo>();
        private List<tbHotChatUserInfo> historyList = new List<tbHotChatUserInfo>();

        public FCMenuHotChat(MainWindow owner, tbAccountInfo accountInfo) : base(owner, accountInfo)
        {
            chatHotContent = new FChatHotContent(owner, accountInfo);
            chatHisContent = new FChatHisContent(owner, accountInfo);
        }

        private string db
        {
            get { return FCSetting.getDatabaseFile(accountInfo.ClientId); }
        }

        public tbHotChatUserInfo getSelectedUserInfo()
        {
            return selectedUserInfo;
        }

        public override void selected()
        {
            currentList = tbHotChatUserInfo.select(db, eChatUserType.CurrentChat);
            historyList = tbHotChatUserInfo.select(db, eChatUserType.HistroyChat);
            flashLists();
        }

        public void selectedAChatUser(string clientId)
        {
            tbHotChatUserInfo user = currentList.Find(u => u.ClientId == clientId) ?? historyList.Find(u => u.ClientId == clientId);
            if (user == null)
            {
                return;
            }
            selectedUserInfo = user;
            if (user.NewChatMessageNum != 0)
            {
                tbHotChatUserInfo.clearNewChatMessageNum(db, clientId);
                user.NewChatMessageNum = 0;
                owner.flashHotChatUserItem(user);
                owner.showCurHotUserTitle(unreadTotal());
            }
            chatHotContent.selected(user);
            chatHisContent.selected(user);
        }

        public void addARecvChatMessage(tbChatMessage msg)
        {
            tbUserInfo sender = userInfo(msg.ClientId_From, msg.ClientId_From_Avatar, msg.ClientId_From_Nickname);
            if (msg.ChatType == (int)ChatMessageType.System)
            {
                // Control messages are neither stored nor shown; an ASK still opens a chat and is answered.
                if ("ASK".Equals(msg.ChatContent))
                {
                    tbHotChatUserInfo asking = keepCurrentUser(sender);
                    tbHotChatUserInfo.updateChatMessageNum(db, asking);
                    flashLists();
                    owner.sendASKMessage(msg.ClientId_From, msg);
                }
                return;
            }
            tbHotChatUserInfo user = keepCurrentUser(sender);
            bool isSelected = selectedUserInfo != null && selectedUserInfo.ClientId == user.ClientId;
            addAChatMessage(user, msg, isSelected ? 0 : 1);
        }

        public void addASendChatMessage(tbChatMessage msg)
        {
            addAChatMessage(keepCurrentUser(userInfo(msg.ClientId_To, msg.ClientId_To_Avatar, msg.ClientId_To_Nickname)), msg, 0);
        }

        public tbHotChatUserInfo closeChat(tbHotChatUserInfo user)
        {
            return user == null ? null : closeChat(user.ClientId);
        }

        public tbHotChatUserInfo closeChat(string clientId)
        {
            tbHotChatUserInfo user = currentList.Find(u => u.ClientId == clientId);
            if (user == null)
            {
                return null;
            }
            currentList.Remove(user);
            user.ChatUserType = (int)eChatUserType.HistroyChat;
            historyList.Insert(0, user);
            tbHotChatUserInfo.updateChatMessageNum(db, user);
            if (selectedUserInfo != null && selectedUserInfo.ClientId == clientId)
            {
                selectedUserInfo = null;
                chatHotContent.selected(null);
                chatHisContent.selected(null);
            }
            flashLists();
            return user;
        }

        private void addAChatMessage(tbHotChatUserInfo user, tbChatMessage msg, int unread)
        {
            user.LastChatContent = msg.getTransferredMeaning();
            user.ChatDate = msg.ChatDate;
            user.ChatNum++;
            user.NewChatMessageNum += unread;
            tbHotChatUserInfo.updateChatMessageNum(db, user);
            chatHotContent.addAChatMessage(msg);
            // The newest chat stands first, as in tbHotChatUserInfo.select.
            currentList.Remove(user);
            currentList.Insert(0, user);
            flashLists();
        }

        /// <summary>
        /// The contact, kept in tbUserInfo and tbHotChatUserInfo and standing in the current list:
        /// a new contact or one from the history joins it, and the current list is shown.
        /// </summary>
        private tbHotChatUserInfo keepCurrentUser(tbUserInfo userInfo)
        {
            tbHotChatUserInfo user = currentList.Find(u => u.ClientId == userInfo.ClientId);
            if (user != null)
            {
                return user;
            }
            user = historyList.Find(u => u.ClientId == userInfo.ClientId);
            if (user != null)
            {
                historyList.Remove(user);
            }
            else
            {
                tbUserInfo.insertUserInfo(db, userInfo);
                user = new tbHotChatUserInfo(userInfo);
                user.ChatUserType = (int)eChatUserType.CurrentChat;
                tbHotChatUserInfo.insertUserInfo(db, user);
            }
            user.ChatUserType = (int)eChatUserType.CurrentChat;
            currentList.Insert(0, user);
            owner.changeToCurHotUser();
            return user;
        }

        private static tbUserInfo userInfo(string clientId, string avatar, string nickname)
        {
            return new tbUserInfo { ClientId = clientId, Avatar = avatar, Nickname = nickname };
        }

        private int unreadTotal()
        {
            int total = 0;
            foreach (tbHotChatUserInfo user in currentList)
            {
                total += user.NewChatMessageNum;
            }
            return total;
        }

        private void flashLists()
        {
            owner.flashHotChatUserPanel(currentList, eChatUserType.CurrentChat);
            owner.flashHotChatUserPanel(historyList, eChatUserType.HistroyChat);
            owner.showCurHotUserTitle(unreadTotal());
        }
    }
}
