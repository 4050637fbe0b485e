/*
 * Pages through one contact's stored chat history. Each client id has a cached entry in
 * userMessageHTable that holds the current page number, the page count and that page's messages.
 * selected opens a contact, reusing its entry when one exists. goNextPage, goPrevPage and goPage
 * move within that entry and reload one page, and flashPage rebuilds the entry at the last page.
 * Every change reaches the owner window through Dispatcher.BeginInvoke, which refreshes the
 * content panel and the page indicator. Navigation does nothing until selected has set
 * hotChatUserInfo and cached an entry for that contact.
 */
using System.Collections.Generic;
using System.Windows;
using FChat.Data;

namespace FChat.Menu
{
    public class FChatHisContent : FChatContent
    {
        /// <summary>
        /// Signature of owner.flashHisPageInfo: the current page number, then the page count.
        /// </summary>
        private delegate void delegateFlashHisPageInfo(int p, int tp);

        /// <summary>
        /// Not reachable from outside, so instances must be built with an owner window and an
        /// account.
        /// </summary>
        private FChatHisContent()
        {

        }

        public FChatHisContent(MainWindow owner, tbAccountInfo accountInfo)
            : base(owner, accountInfo)
        {
        }

        private delegate void dispChatWindowTitle(tbHotChatUserInfo userInfo, List<tbChatMessage> tbChatMsgs);

        /// <summary>
        /// Shows a contact's history, or clears the panel when given null. The first selection
        /// reads the page count and loads one page. Later selections reuse the cached entry, so
        /// returning to a contact keeps the page it was left on.
        /// </summary>
        public void selected(tbHotChatUserInfo hotChatUserInfo)
        {
            if (hotChatUserInfo == null)
            {
                this.hotChatUserInfo = null;
                // The null list clears the panel; this view always passes 1 as the second
                // argument.
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { null, 1 });
            }
            else
            {
                this.hotChatUserInfo = hotChatUserInfo;

                string clientId = hotChatUserInfo.ClientId;

                List<tbChatMessage> chatMsgs;
                ChatContent userProperty;

                if(!userMessageHTable.ContainsKey(hotChatUserInfo.ClientId))
                {
                    int pageCount = readPageCount(clientId);

                    int pageNo = pageCount;

                    // With more than two pages the view opens on the second-to-last page,
                    // otherwise on the last one. For example, 5 pages opens page 4, 2 pages opens
                    // page 2, and 0 pages gives page 0.
                    if (pageCount > 2)
                    {
                        pageNo = pageCount - 1;
                    }

                    chatMsgs = readAPageChatMessageList(clientId, pageNo);
                    userProperty = new ChatContent();
                    userProperty.pageNo = pageNo;
                    userProperty.pageCount = pageCount;
                    userProperty.chatMessageList = chatMsgs;
                    userMessageHTable.Add(clientId, userProperty);
                }
                else
                {
                    userProperty = (ChatContent)userMessageHTable[clientId];
                    chatMsgs = userProperty.chatMessageList;
                }

                // These three updates are queued on the UI dispatcher in this order: title,
                // messages, then page indicator.
                Application.Current.Dispatcher.BeginInvoke(new dispChatWindowTitle(owner.flashChatWindowTitle), new object[] { hotChatUserInfo, chatMsgs });
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 1 });
                Application.Current.Dispatcher.BeginInvoke(new delegateFlashHisPageInfo(owner.flashHisPageInfo), new object[] { userProperty.pageNo, userProperty.pageCount });
            }
        }

        /// <summary>
        /// Advances one page while pageNo is below pageCount, and does nothing at the last page.
        /// From page 4 of 5 it loads page 5, and a further call is ignored.
        /// </summary>
        public void goNextPage()
        {
            if (hotChatUserInfo == null)
            {
                return;
            }


            string clientId = hotChatUserInfo.ClientId;

            if (!userMessageHTable.ContainsKey(clientId))
            {
                return;
            }

            ChatContent userProperty = (ChatContent)userMessageHTable[clientId];

            if (userProperty.pageNo < userProperty.pageCount)
            {
                // The pre-increment saves the new page number in the cached entry before the read.
                List<tbChatMessage> chatMsgs = readAPageChatMessageList(clientId, ++userProperty.pageNo);
                userProperty.chatMessageList = chatMsgs;
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 1 });
                Application.Current.Dispatcher.BeginInvoke(new delegateFlashHisPageInfo(owner.flashHisPageInfo), new object[] { userProperty.pageNo, userProperty.pageCount });
            }
        }

        /// <summary>
        /// Moves back one page and stops at page 1. From page 1, or from page 0 with an empty
        /// history, nothing happens.
        /// </summary>
        public void goPrevPage()
        {
            if (hotChatUserInfo == null)
            {
                return;
            }

            string clientId = hotChatUserInfo.ClientId;

            if (!userMessageHTable.ContainsKey(clientId))
            {
                return;
            }

            ChatContent userProperty = (ChatContent)userMessageHTable[clientId];

            if (userProperty.pageNo > 1)
            {   
                List<tbChatMessage> chatMsgs = readAPageChatMessageList(clientId, --userProperty.pageNo);
                userProperty.chatMessageList = chatMsgs;
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 1 });
                Application.Current.Dispatcher.BeginInvoke(new delegateFlashHisPageInfo(owner.flashHisPageInfo), new object[] { userProperty.pageNo, userProperty.pageCount });
            }
        }

        /// <summary>
        /// Jumps to a page from 1 to pageCount. Out-of-range numbers, an empty history and the page
        /// already shown are ignored, and nothing is reloaded for them.
        /// </summary>
        public void goPage(int page)
        {
            if (hotChatUserInfo == null)
            {
                return;
            }

            string clientId = hotChatUserInfo.ClientId;

            if (!userMessageHTable.ContainsKey(clientId))
            {
                return;
            }

            ChatContent userProperty = (ChatContent)userMessageHTable[clientId];

            if (page > 0 && page <= userProperty.pageCount && userProperty.pageCount != 0 && page != userProperty.pageNo)
            {
                userProperty.pageNo = page;

                List<tbChatMessage> chatMsgs = readAPageChatMessageList(clientId, userProperty.pageNo);
                userProperty.chatMessageList = chatMsgs;
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 1 });
                Application.Current.Dispatcher.BeginInvoke(new delegateFlashHisPageInfo(owner.flashHisPageInfo), new object[] { userProperty.pageNo, userProperty.pageCount });
            }
        }

        /// <summary>
        /// Rebuilds a cached contact's entry at the last page, discarding the old page and list. A
        /// contact with no cached entry is only made current, and the panel is left as it was.
        /// </summary>
        public void flashPage(tbHotChatUserInfo hotChatUserInfo)
        {
            if (hotChatUserInfo == null)
            {
                this.hotChatUserInfo = null;
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { null, 1 });
            }
            else
            {
                this.hotChatUserInfo = hotChatUserInfo;

                string clientId = hotChatUserInfo.ClientId;

                if (! userMessageHTable.ContainsKey(clientId))
                {
                    return;
                }

                ChatContent cp =new ChatContent();
                cp.pageCount = readPageCount(clientId);
                cp.pageNo = cp.pageCount;
                // cp is the same object now stored in the table, so filling its list afterwards
                // still updates the cache.
                userMessageHTable[clientId] = cp;

                List<tbChatMessage> chatMsgs = readAPageChatMessageList(clientId, cp.pageCount);
                cp.chatMessageList = chatMsgs;

                Application.Current.Dispatcher.BeginInvoke(new dispChatWindowTitle(owner.flashChatWindowTitle), new object[] { hotChatUserInfo, chatMsgs });
                Application.Current.Dispatcher.BeginInvoke(new delegateDispMessageInContentPanel(owner.flashChatContentPanel), new object[] { chatMsgs, 1 });
                Application.Current.Dispatcher.BeginInvoke(new delegateFlashHisPageInfo(owner.flashHisPageInfo), new object[] { cp.pageNo, cp.pageCount });
            }
        }

    }
}
