/*
 * Keeps the current conversations. Each contact's cached entry holds the last page of stored
 * history plus the messages added since. addAChatMessage files a message under the other party,
 * appends it to the cached list and writes it to the account's database file. If that contact is
 * the one open, it also appends the single item to the window. selected opens a contact at its
 * last page.
 */
using System.Collections.Generic;
using System.Windows;
using FChat.Data;

namespace FChat.Menu
{
    public class FChatHotContent : FChatContent
    {
        /// <summary>
        /// Signature of owner.flashChatContentItem, which receives one message rather than a whole
        /// list.
        /// </summary>
        protected delegate void delegateDispAItemMessageInContentPanel(tbChatMessage t);
        private delegate void dispChatWindowTitle(tbHotChatUserInfo userInfo, List<tbChatMessage> tbChatMsgs);

        private FChatHotContent()
        {

        }

        public FChatHotContent(MainWindow owner, tbAccountInfo accountInfo)
            : base(owner, accountInfo)
        {
        }

        /// <summary>
        /// The key is the side that is not this account. A message from this account to B and one
        /// from B to this account both land under B. A null ClientId_From throws a
        /// NullReferenceException at Equals.
        /// </summary>
        public void addAChatMessage(tbChatMessage aAddMessage)
        {
            string userClientId = aAddMessage.ClientId_From;

            if (userClientId.Equals(accountInfo.ClientId))
            {
                userClientId = aAddMessage.ClientId_To;
            }

            List<tbChatMessage> chatMsgs;

            // A contact not yet cached is first loaded at its last page, so the new message goes
            // after its stored history.
            if (!userMessageHTable.ContainsKey(userClientId))
            {
                
                ChatContent userProperty = new ChatContent();
                userProperty.pageCount = readPageCount(userClientId);
                userProperty.pageNo = userProperty.pageCount;
                chatMsgs = readAPageChatMessageList(userClientId, userProperty.pageCount);
                userProperty.chatMessageList = chatMsgs;

                userMessageHTable.Add(userClientId, userProperty);
            }
            else
            {
                chatMsgs = ((ChatContent)userMessageHTable[userClientId]).chatMessageList;
            }

            chatMsgs.Add(aAddMessage);

            tbChatMessage.insertChatMessage(FCSetting.getDatabaseFile(accountInfo.ClientId), aAddMessage);

            // Messages for other contacts are only cached and stored. For the open contact, only
            // the new item is appended to the window.
            if (hotChatUserInfo != null && hotChatUserInfo.ClientId.Equals(userClientId))
            {
                Application.Current.Dispatcher.BeginInvoke(new delegateDispAItemMessageInContentPanel(owner.flashChatContentItem), new object[] { aAddMessage });
            }
        }

        public void selected(tbHotChatUserInfo hotChatUserInfo)
        {
            if (hotChatUserInfo == null)
            {
                this.hotChatUserInfo = null;
                // This view passes 0 as the panel's second argument, where the history view passes
                // 1.
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { null, 0 });
            }
            else
            {
                this.hotChatUserInfo = hotChatUserInfo;

                string clientId = hotChatUserInfo.ClientId;

                List<tbChatMessage> chatMsgs;

                if (!userMessageHTable.ContainsKey(hotChatUserInfo.ClientId))
                {
                    ChatContent userProperty = new ChatContent();
                    userProperty.pageCount = readPageCount(clientId);
                    userProperty.pageNo = userProperty.pageCount;
                    chatMsgs = readAPageChatMessageList(clientId,userProperty.pageCount);
                    userProperty.chatMessageList = chatMsgs;
                    userMessageHTable.Add(clientId, userProperty);
                }
                else
                {
                    // This is the cached list itself, which addAChatMessage keeps appending to.
                    chatMsgs = ((ChatContent)userMessageHTable[clientId]).chatMessageList;
                }

                Application.Current.Dispatcher.BeginInvoke(new dispChatWindowTitle(owner.flashChatWindowTitle), new object[] { hotChatUserInfo, chatMsgs });
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 0 });
            }
        }
    }
}
