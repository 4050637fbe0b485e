/*
 * Base contact record shared by the account and hot-chat classes, with access to the tbUserInfo
 * table keyed by fClientId. insertUserInfo adds a contact only when no row with the same client id
 * exists, and selectAUserInfo reads one contact back. The eChatUserType values below choose which
 * hot-chat list a contact belongs to.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SQLite;


namespace FChat.Data
{
    public class tbUserInfo
    {
        /// <summary>
        /// 用户登录助记系统的key
        /// </summary>
        public String ClientId { get; set; }
        public String Avatar { get; set; }
        public String Nickname { get; set; }
        public int UserType { get; set; }
        public String UserName { get; set; }
        /// <summary>
        /// User 的描述
        /// </summary>
        public String UserDesc { get; set; }
        public String UserId { get; set; }
        public String CreateDate { get; set; }
        /// <summary>
        /// 构造方法
        /// </summary>
        public tbUserInfo()
        {
            // Every string starts non-null; UserId defaults to the text "0" and CreateDate to the
            // current time in FCSetting's date format.
            ClientId = "";
            Avatar = "";
            Nickname = "";
            UserType = 0;
            UserName = "";
            UserDesc = "";
            UserId = "0";
            CreateDate =FCSetting.DateTime2ChDate( DateTime.Now);
        }

        /// <summary>
        /// 增加联系人
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tb"></param>
        /// <returns></returns>
        public static int insertUserInfo(string db, tbUserInfo tb)
        {
            StringBuilder sql = new StringBuilder();
            // Duplicate guard: a client id already present returns 0 before any insert, so
            // existing rows are never updated here.
            sql.Append("select count(*) from tbUserInfo where fClientId=@ClientId");
            try
            {
                SQLiteParameter[] countParameters = { new SQLiteParameter("@ClientId", tb.ClientId) };
                DataTable db1 = new DBHandler(db).ExecuteDataTable(sql.ToString(), countParameters);
                // A null table from a closed database throws here and is caught, giving 0 just as
                // a duplicate does.
                if (Convert.ToInt32(db1.Rows[0].ItemArray[0]) > 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 0;
            }

            sql.Clear();

            sql.Append("insert into tbUserInfo (");
            sql.Append("fClientId,fAvatar,fNickname,fUserType,fUserName,fUserDesc,fUserId,fCreateDate) values (");
            sql.Append("@ClientId,");
            sql.Append("@Avatar,");
            sql.Append("@Nickname,");
            // UserType is written into the SQL as a number; all text values are bound as
            // parameters.
            sql.Append("").Append(tb.UserType).Append(",");
            sql.Append("@UserName,");
            sql.Append("@UserDesc,");
            sql.Append("@UserId,");
            sql.Append("@CreateDate)");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@ClientId", tb.ClientId),
                new SQLiteParameter("@Avatar", tb.Avatar),
                new SQLiteParameter("@Nickname", tb.Nickname),
                new SQLiteParameter("@UserName", tb.UserName),
                new SQLiteParameter("@UserDesc", tb.UserDesc),
                new SQLiteParameter("@UserId", tb.UserId),
                new SQLiteParameter("@CreateDate", tb.CreateDate)
            };
            try
            {
                // Returns 1 when the row is added and 0 on error, so callers cannot tell an error
                // from a duplicate.
                return new DBHandler(db).ExecuteNonQuery(sql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 0;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cid"></param>
        /// <returns></returns>
        public static tbUserInfo selectAUserInfo(string db, string cid)
        {
            StringBuilder sql = new StringBuilder();
            // This explicit column order differs from the insert order, and the indices read below
            // follow it: UserDesc is 3 and Nickname is 4.
            sql.Append("select  fClientId,fAvatar,fUserName,fUserDesc,fNickname,fUserType,fUserId,fCreateDate ");
            sql.Append("from tbUserInfo ");
            sql.Append("Where fClientId=@ClientId");
            sql.Append(" order by fCreateDate ");
            try
            {
                SQLiteParameter[] parameters = { new SQLiteParameter("@ClientId", cid) };
                DataTable db1 = new DBHandler(db).ExecuteDataTable(sql.ToString(), parameters);
                // Null means no such client or an error; with a match, only the first row is used.
                if (db1.Rows.Count == 0)
                {
                    return null;
                }
                int i = 0;
                

                return new tbUserInfo
                {
                    ClientId = Convert.ToString(db1.Rows[i].ItemArray[0]),
                    Avatar = Convert.ToString(db1.Rows[i].ItemArray[1]),
                    UserName = Convert.ToString(db1.Rows[i].ItemArray[2]),
                    UserDesc = Convert.ToString(db1.Rows[i].ItemArray[3]),
                    Nickname = Convert.ToString(db1.Rows[i].ItemArray[4]),
                    UserType = Convert.ToInt32(db1.Rows[i].ItemArray[5]),
                    UserId = Convert.ToString(db1.Rows[i].ItemArray[6]),
                    CreateDate = Convert.ToString(db1.Rows[i].ItemArray[7])
                };
              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
    }

    /// <summary>
    /// The integer values are stored in fChatUserType and used as the list filter in
    /// tbHotChatUserInfo.select; CurrentChat is implicitly 1.
    /// </summary>
    public enum eChatUserType{
        //最近聊过的人员
     HistroyChat=0,
    //当前会话的人员
     CurrentChat
    };
}
