/*
 * Keeps the contacts shown in the chat lists: a tbUserInfo extended with the last message, chat
 * date, counters and the list it belongs to. Its columns sit in tbHotChatUserInfo and are joined
 * to tbUserInfo on fClientId, so a contact is listed only when its user row exists too. select
 * reads one list ordered by fChatDate descending, insertUserInfo adds a client's row once,
 * updateChatMessageNum rewrites all counters, and clearNewChatMessageNum resets the new-message
 * count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;


namespace FChat.Data
{
    public class tbHotChatUserInfo : tbUserInfo
    {

       public String LastChatContent
        {
            get;
            set;
        }

        //聊天的更新日份
       public String ChatDate
       {
           set;
           get;
       }

       //聊天对话量
       public int ChatNum
       {
           get;
           set;
       }

       //新消息数量
       public int NewChatMessageNum
       {
           get;
           set;
       }

       /// <summary>
       /// 客户类型
       /// </summary>
       public int ChatUserType
       {
           get;
           set;
       }

       /// <summary>
       /// 总用户量
       /// </summary>
       public int ChatTotalNum
       {
           get;
           set;
       }
       /// <summary>
       /// 构造方法
       /// </summary>
        public tbHotChatUserInfo()
        {
            LastChatContent = "";
            ChatDate = FCSetting.DateTime2ChDate(DateTime.Now);
            ChatNum = 0;
            NewChatMessageNum = 0;
        }

        /// <summary>
        /// Copies every tbUserInfo field; the base constructor has already run, so its defaults are
        /// overwritten here.
        /// </summary>
        public tbHotChatUserInfo(tbUserInfo userinfo)
        {
            Avatar = userinfo.Avatar;
            ClientId= userinfo.ClientId;
            Nickname = userinfo.Nickname;
            UserName = userinfo.UserName;
            UserType = userinfo.UserType;
            UserId= userinfo.UserId;
            UserDesc = userinfo.UserDesc;
            CreateDate = userinfo.CreateDate;
            LastChatContent = "";
            ChatDate = FCSetting.DateTime2ChDate(DateTime.Now);
            ChatNum = 0;
            NewChatMessageNum = 0;
            ChatUserType = 0;
            ChatTotalNum = 0;
        }

        /// <summary>
        /// 查询聊天人员名单
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static List<tbHotChatUserInfo> select(string db, eChatUserType chatUserType)
       {
            List<tbHotChatUserInfo> list = new List<tbHotChatUserInfo>();
           StringBuilder sql = new StringBuilder();
           sql.Append("select t1.*,fLastChatContent,fChatDate,fChatNum,fNewChatMessageNum,fChatUserType,fChatTotalNum ");
           sql.Append(" from tbUserInfo t1,tbHotChatUserInfo t2 ");
           sql.Append(" where t1.fClientId = t2.fClientId ");
           // The list type is written into the SQL as its integer, 0 for HistroyChat and 1 for
           // CurrentChat.
           sql.Append(" and fChatUserType=").Append((int)chatUserType);
           sql.Append(" order by fChatDate desc ");

           try
           {
               // Any failure, including the null table from a closed database, is printed and ends
               // the loop; the list is never null and keeps the rows read before the failure.
               DataTable db1 = new DBHandler(db).ExecuteDataTable(sql.ToString());
               for (int i = 0; i < db1.Rows.Count; i++)
               {
                   tbHotChatUserInfo tb = new tbHotChatUserInfo();

                   // Columns 0 to 7 come from t1.* by position and depend on the declared column
                   // order of tbUserInfo; columns 8 to 13 follow the explicit select list.
                   tb.ClientId = Convert.ToString(db1.Rows[i].ItemArray[0]);
                   tb.Avatar = Convert.ToString(db1.Rows[i].ItemArray[1]);
                   tb.UserName = Convert.ToString(db1.Rows[i].ItemArray[2]);
                   tb.Nickname = Convert.ToString(db1.Rows[i].ItemArray[3]);
                   tb.UserDesc = Convert.ToString(db1.Rows[i].ItemArray[4]);
                   tb.UserId = Convert.ToString(db1.Rows[i].ItemArray[5]);
                   tb.UserType = Convert.ToInt32(db1.Rows[i].ItemArray[6]);
                   tb.CreateDate = Convert.ToString(db1.Rows[i].ItemArray[7]);

                   tb.LastChatContent = Convert.ToString(db1.Rows[i].ItemArray[8]);
                   tb.ChatDate = Convert.ToString(db1.Rows[i].ItemArray[9]);
                   tb.ChatNum = Convert.ToInt32(db1.Rows[i].ItemArray[10]);
                   tb.NewChatMessageNum = Convert.ToInt32(db1.Rows[i].ItemArray[11]);
                   tb.ChatUserType = Convert.ToInt32(db1.Rows[i].ItemArray[12]);
                   tb.ChatTotalNum = Convert.ToInt32(db1.Rows[i].ItemArray[13]);

                   list.Add(tb);
               }
           }
           catch (Exception ex)
           {
               Console.WriteLine(ex);
           }

           return list;
       }

        public static void clearNewChatMessageNum(string db,string cid)
        {
            String sql = "update tbHotChatUserInfo set fNewChatMessageNum = 0 where fClientId=@ClientId";
            SQLiteParameter[] parameters = { new SQLiteParameter("@ClientId", cid) };

            // Unlike the other methods here, errors are not caught and reach the caller.
            new DBHandler(db).ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Overwrites every counter, the date and the last content with the values in tb, so the
        /// caller must compute the new values, for example passing NewChatMessageNum 3 when 2 were
        /// stored and one more arrived; returns rows affected, 0 for an unknown client or an error.
        /// </summary>
        public static int updateChatMessageNum(string db,tbHotChatUserInfo tb)
        {
            StringBuilder sql=new StringBuilder();
            sql.Append("update tbHotChatUserInfo set ");
            sql.Append("fNewChatMessageNum = " ).Append(tb.NewChatMessageNum).Append(",");
            sql.Append("fChatNum = " ).Append(tb.ChatNum).Append(",");
            sql.Append("fChatUserType = ").Append(tb.ChatUserType).Append(",");
            sql.Append("fChatTotalNum = ").Append(tb.ChatTotalNum).Append(",");
            sql.Append("fChatDate=@ChatDate,");
            sql.Append("fLastChatContent=@LastChatContent");
            sql.Append(" where fClientId=@ClientId");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@ChatDate", tb.ChatDate),
                new SQLiteParameter("@LastChatContent", tb.LastChatContent),
                new SQLiteParameter("@ClientId", tb.ClientId)
            };
            try
            {
                return new DBHandler(db).ExecuteNonQuery(sql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 0;
            }
        }

        public static int insertUserInfo(string db, tbHotChatUserInfo tb)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("select count(*) from tbHotChatUserInfo where fClientId=@ClientId");
            try
            {
                SQLiteParameter[] countParameters = { new SQLiteParameter("@ClientId", tb.ClientId) };
                DataTable db1 = new DBHandler(db).ExecuteDataTable(sql.ToString(), countParameters);
                // An existing row for the client makes this return 0 without writing; a failed
                // count check also returns 0.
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

            // The builder is reused, so the count query must be cleared before the insert is
            // built.
            sql.Clear();

            sql.Append("insert into tbHotChatUserInfo (");
            sql.Append("fClientId,fLastChatContent,fChatDate,fChatNum,fNewChatMessageNum,fChatUserType,fChatTotalNum) values (");
            sql.Append("@ClientId,");
            sql.Append("@LastChatContent,");
            sql.Append("@ChatDate,");
            // The four counters are written into the SQL as numbers, while ChatDate and the
            // content are bound as parameters.
            sql.Append("").Append(tb.ChatNum).Append(",");
            sql.Append("").Append(tb.NewChatMessageNum).Append(",");
            sql.Append("").Append(tb.ChatUserType).Append(",");
            sql.Append("").Append(tb.ChatTotalNum).Append("");
            sql.Append(")");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@ClientId", tb.ClientId),
                new SQLiteParameter("@LastChatContent", tb.LastChatContent),
                new SQLiteParameter("@ChatDate", tb.ChatDate)
            };
            try
            {
                // Returns 1 when the row is added and 0 on error; the matching tbUserInfo row is
                // not created here.
                return new DBHandler(db).ExecuteNonQuery(sql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 0;
            }
        }
    }
}
