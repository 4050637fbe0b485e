/*
 * Checks that the FChat.Data table classes store and read back accounts, chat contacts and chat
 * messages. Each test builds rows, writes them to a fresh database file with the classes' static
 * insert and update methods, then reads them back with select. The checks cover both the stored
 * values and the order in which select returns rows. The insert methods return how many rows they
 * wrote, so 1 means stored and 0 means a row with the same key was already there and nothing
 * changed. The constructor must create the file before any table call, and Dispose closes the
 * shared connection before it deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FChat.Data;
using Xunit;

namespace FChat.Tests.FChat
{
    // Each test works on its own database file. DBHandler (internal) keeps one connection per process,
    // so it is closed after each test; through reflection, since Mono can't read FChat.exe's friend
    // assemblies without WPF.
    public class DatabaseTests : IDisposable
    {
        private const string Me = "11111111111111111111111111111111";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and no two
        /// tests share a database file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fchat-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string db;

        public DatabaseTests()
        {
            Directory.CreateDirectory(dir);
            // The database file is named by the account's client id, Me.
            db = Path.Combine(dir, Me);
            FCSetting.createDatabaseFile(db);
        }

        public void Dispose()
        {
            typeof(tbUserInfo).Assembly.GetType("FChat.Data.DBHandler").GetMethod("closeDatabase").Invoke(null, null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Builds a contact whose nickname and avatar are its client id with "n" and "a" in front,
        /// so "B" gives "nB" and "aB"; a read value then shows which row it came from, and every
        /// contact starts with 2 unread messages.
        /// </summary>
        private static tbHotChatUserInfo contact(string clientId, string date, eChatUserType type)
        {
            return new tbHotChatUserInfo(new tbUserInfo { ClientId = clientId, Nickname = "n" + clientId, Avatar = "a" + clientId })
            {
                ChatDate = date,
                ChatUserType = (int)type,
                NewChatMessageNum = 2
            };
        }

        [Fact]
        public void AccountIsStoredWithItsKeyAndSettings()
        {
            tbAccountInfo account = new tbAccountInfo { ClientId = Me, Nickname = "小枫", UserName = "seller", Avatar = "http://x/a.png" };
            account.SignInKey = Common.EncryptDES("seller123", "55779880");
            // A second insert of the same account writes nothing and returns 0; it does not
            // overwrite the first row or throw.
            Assert.Equal(1, tbAccountInfo.insert(db, account));
            Assert.Equal(0, tbAccountInfo.insert(db, account));

            tbAccountInfo read = tbAccountInfo.select(db, Me);
            Assert.Equal("小枫", read.Nickname);
            Assert.Equal("seller", read.UserName);
            Assert.Equal("http://x/a.png", read.Avatar);
            Assert.Equal(0, read.SettingValue);
            // The sign-in key is stored as given, DES-encrypted, and must decrypt with the same
            // key back to the original password.
            Assert.Equal("seller123", Common.DecryptDES(read.SignInKey, "55779880"));

            // NormalSetting packs the eSetting flags into the single integer SettingValue; after
            // two flags are set and saved, a reload must show those two true and the others still
            // false.
            NormalSetting setting = new NormalSetting(read.SettingValue);
            setting.setValue(eSetting.Sound, true);
            setting.setValue(eSetting.AutoStart, true);
            read.SettingValue = setting.getValue();
            Assert.Equal(1, tbAccountInfo.updateSettingValue(db, read));

            NormalSetting stored = new NormalSetting(tbAccountInfo.select(db, Me).SettingValue);
            Assert.True(stored.isTrue(eSetting.Sound));
            Assert.True(stored.isTrue(eSetting.AutoStart));
            Assert.False(stored.isTrue(eSetting.PopWindow));
            Assert.False(stored.isTrue(eSetting.AutoUpdate));

            read.AskReply = "您好，请稍等";
            Assert.Equal(1, tbAccountInfo.updateAskReply(db, read));
            Assert.Equal("您好，请稍等", tbAccountInfo.select(db, Me).AskReply);
        }

        [Fact]
        public void ContactsMoveBetweenCurrentAndHistory()
        {
            // A and B are current chats and C is history; the dates put B first, C second and A
            // last, so date order differs from insert order.
            foreach (tbHotChatUserInfo c in new[] {
                contact("A", "2026-12-01 10:00:00", eChatUserType.CurrentChat),
                contact("B", "2026-12-03 10:00:00", eChatUserType.CurrentChat),
                contact("C", "2026-12-02 10:00:00", eChatUserType.HistroyChat) })
            {
                Assert.Equal(1, tbUserInfo.insertUserInfo(db, c));
                Assert.Equal(1, tbHotChatUserInfo.insertUserInfo(db, c));
            }
            // Re-inserting A with a later date returns 0 and keeps the old row; if it had moved A
            // to 12-05, the next check would see A before B.
            Assert.Equal(0, tbHotChatUserInfo.insertUserInfo(db, contact("A", "2026-12-05 10:00:00", eChatUserType.CurrentChat)));

            List<tbHotChatUserInfo> current = tbHotChatUserInfo.select(db, eChatUserType.CurrentChat);
            // Current chats come back newest date first: B (12-03) before A (12-01).
            Assert.Equal(new[] { "B", "A" }, current.ConvertAll(c => c.ClientId));
            Assert.Equal("nB", current[0].Nickname);
            Assert.Equal("aB", current[0].Avatar);

            tbHotChatUserInfo b = current[0];
            b.ChatUserType = (int)eChatUserType.HistroyChat;
            b.LastChatContent = "bye";
            b.ChatNum = 5;
            // updateChatMessageNum also writes the chat type, so setting it to history moves B out
            // of the current list and into history.
            Assert.Equal(1, tbHotChatUserInfo.updateChatMessageNum(db, b));
            Assert.Equal(new[] { "A" }, tbHotChatUserInfo.select(db, eChatUserType.CurrentChat).ConvertAll(c => c.ClientId));
            List<tbHotChatUserInfo> history = tbHotChatUserInfo.select(db, eChatUserType.HistroyChat);
            // History is also newest first, B (12-03) ahead of C (12-02); B keeps its unread count
            // of 2 through the update.
            Assert.Equal(new[] { "B", "C" }, history.ConvertAll(c => c.ClientId));
            Assert.Equal("bye", history[0].LastChatContent);
            Assert.Equal(5, history[0].ChatNum);
            Assert.Equal(2, history[0].NewChatMessageNum);

            // Clearing the unread count touches only the named contact: B drops to 0 while C keeps
            // 2.
            tbHotChatUserInfo.clearNewChatMessageNum(db, "B");
            Assert.Equal(0, tbHotChatUserInfo.select(db, eChatUserType.HistroyChat)[0].NewChatMessageNum);
            Assert.Equal(2, tbHotChatUserInfo.select(db, eChatUserType.HistroyChat)[1].NewChatMessageNum);
        }

        [Fact]
        public void HistoryIsPagedByTen()
        {
            tbUserInfo me = new tbUserInfo { ClientId = Me, Nickname = "me" };
            tbUserInfo other = new tbUserInfo { ClientId = "B", Nickname = "bee" };
            tbUserInfo.insertUserInfo(db, other);
            // Twelve messages alternate direction: even i goes from me to B, odd i from B to me.
            for (int i = 0; i < 12; i++)
            {
                tbChatMessage msg = i % 2 == 0 ? new tbChatMessage(me, other) : new tbChatMessage(other, me);
                msg.ChatContent = "it's " + i;
                Assert.Equal(1, tbChatMessage.insertChatMessage(db, msg));
            }
            // A message between B and C that does not involve Me; it must not appear in Me's pages
            // with B.
            tbChatMessage elsewhere = new tbChatMessage(other, new tbUserInfo { ClientId = "C" });
            tbChatMessage.insertChatMessage(db, elsewhere);

            string[] withB = { "B" };
            // Pages hold ten messages, so 12 messages give 2 pages; page 2 below holds exactly the
            // last two, which shows the B-C message is left out.
            Assert.Equal(2, tbChatMessage.selectPageCount(db, Me, withB));
            List<tbChatMessage> first = tbChatMessage.selectPage(db, Me, withB, 1);
            Assert.Equal(10, first.Count);
            // Pages run oldest first, in the order the messages were inserted.
            Assert.Equal("it's 0", first[0].ChatContent);
            Assert.Equal("it's 9", first[9].ChatContent);
            // Direction is seen from Me: message 0 was sent by me (ChatTo), message 1 came from B
            // (ChatFrom) and carries B's nickname.
            Assert.Equal(MessageDirection.ChatTo, first[0].messageDirection);
            Assert.Equal(MessageDirection.ChatFrom, first[1].messageDirection);
            Assert.Equal("bee", first[1].ClientId_From_Nickname);

            Assert.Equal(new[] { "it's 10", "it's 11" }, tbChatMessage.selectPage(db, Me, withB, 2).ConvertAll(m => m.ChatContent));
            // Pages count from 1; page 0 and any page past the last give an empty list rather than
            // an error.
            Assert.Empty(tbChatMessage.selectPage(db, Me, withB, 0));
            Assert.Empty(tbChatMessage.selectPage(db, Me, withB, 3));
        }
    }
}
