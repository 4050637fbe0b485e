/*
 * The program's settings: the server URLs built from the environment's base address, the IM app
 * key, the local data folders (relative to the program's folder, which App makes the current one),
 * the account database, the log, the message sound, and the date and text helpers.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Media;
using System.Security.Cryptography;
using com.ralvitec.net.im;

namespace FChat
{
    public static class FCSetting
    {
        public const string __AppKey = "fchat-pc";
        public const string __AppSecret = "fchat-pc-secret";

        public const string __HotChatItemBackgroundColor = "#FFFFFFFF";
        public const string __HotChatItemEnterBackgroundColor = "#FFF0F0F0";
        public const string __HotChatItemBlurBackgroundColor = "#FFDCDCDC";

        public const string appDataPath = "AppData";
        public const string appDatabasePath = appDataPath + "/Database";
        public const string appDataImageCachePath = appDataPath + "/ImageCache";

        private static string serverUrl
        {
            get { return FChatApplication.getInstance().m_serverUrl; }
        }

        public static string __RouteUrl
        {
            get { return serverUrl + "im/route"; }
        }

        public static string getAppUrlByIdx(int idx)
        {
            switch (idx)
            {
                case 1: return serverUrl + "user/login";
                case 2: return serverUrl + "seller/login";
                case 3: return serverUrl + "seller/info";
                case 4: return serverUrl + "image/token";
                case 5: return serverUrl + "home";
                case 6: return serverUrl + "shop";
                default: return "";
            }
        }

        public static string getImUpdateUrlByIdx(int idx)
        {
            return idx == 2000 ? serverUrl + "update" : "";
        }

        public static string getIMImageHost()
        {
            return serverUrl + "image/upload";
        }

        public static string getDatabaseFile(string clientId)
        {
            return appDatabasePath + "/" + clientId;
        }

        public static void createDir(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Creates the account's database file and its tables. The columns of tbUserInfo stand in the
        /// order the "select t1.*" readers take them, and the counts and settings that an insert
        /// leaves out start at 0, as they do in a new tbAccountInfo or tbHotChatUserInfo.
        /// </summary>
        public static void createDatabaseFile(string file)
        {
            SQLiteConnection.CreateFile(file);
            using (SQLiteConnection cnn = new SQLiteConnection("Data Source=" + file))
            {
                cnn.Open();
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText =
                        "create table tbUserInfo (fClientId TEXT PRIMARY KEY NOT NULL, fAvatar TEXT, fUserName TEXT, fNickname TEXT, " +
                        "fUserDesc TEXT, fUserId TEXT, fUserType INTEGER NOT NULL DEFAULT 0, fCreateDate TEXT);" +
                        "create table tbAccountInfo (fClientId TEXT PRIMARY KEY NOT NULL, fLastSignInDate TEXT, fAutoSignIn INTEGER NOT NULL DEFAULT 0, " +
                        "fSignInKey TEXT, fAskReply TEXT, fSettingValue INTEGER NOT NULL DEFAULT 0, fSetting2Value INTEGER NOT NULL DEFAULT 0);" +
                        "create table tbHotChatUserInfo (fClientId TEXT PRIMARY KEY NOT NULL, fLastChatContent TEXT, fChatDate TEXT, " +
                        "fChatNum INTEGER NOT NULL DEFAULT 0, fNewChatMessageNum INTEGER NOT NULL DEFAULT 0, fChatUserType INTEGER NOT NULL DEFAULT 0, " +
                        "fChatTotalNum INTEGER NOT NULL DEFAULT 0);" +
                        "create table tbChatMessage (fId INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, fClientId_From TEXT NOT NULL, fClientId_To TEXT NOT NULL, " +
                        "fChatDate TEXT NOT NULL, fChatContent TEXT NOT NULL, fChannelType INTEGER NOT NULL, fChatType INTEGER NOT NULL, fVersion NUMERIC, " +
                        "fClientId_Group TEXT NOT NULL, fStatus INTEGER NOT NULL DEFAULT 0, fExtras TEXT, fExtras2 TEXT, fCreateDate TEXT NOT NULL, " +
                        "fClientType_From TEXT NOT NULL, fClientType_To TEXT, fDefault_Car TEXT);";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void writeLog(string text)
        {
            try
            {
                createDir(appDataPath);
                File.AppendAllText(appDataPath + "/fchat.log", DateTime2ChDate(DateTime.Now) + " " + text + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Plays a wav file that lies beside the program; a file that is missing or can't be played
        /// is passed over.
        /// </summary>
        public static void sound(string file)
        {
            try
            {
                new SoundPlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).Play();
            }
            catch (Exception ex)
            {
                writeLog("sound(" + file + "):::" + ex.Message);
            }
        }

        public static string DateTime2ChDate(DateTime t)
        {
            return Setting.chDate(t);
        }

        public static DateTime ChDate2DateTime(string chDate)
        {
            return DateTime.ParseExact(chDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static bool isToday(DateTime t)
        {
            return t.Date == DateTime.Today;
        }

        public static string chShortTime(string chDate)
        {
            return ChDate2DateTime(chDate).ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        public static string chShortDateTime(string chDate)
        {
            return ChDate2DateTime(chDate).ToString("MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The first 12 characters of a message, with "..." when it is longer.
        /// </summary>
        public static string shortMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return "";
            }
            return message.Length > 12 ? message.Substring(0, 12) + "..." : message;
        }

        /// <summary>
        /// A name made from the account and the file's contents, so the same file gives the same name.
        /// </summary>
        public static string createUniqFileName(string clientId, string file)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Common.getMD5(clientId + ":" + BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))));
            }
        }
    }
}
