/*
 * Stores the signed-in account as a tbUserInfo plus sign-in and setting columns, split across the
 * tbUserInfo and tbAccountInfo tables and joined on fClientId. select reads the joined row, insert
 * writes the user row first and then the account row, and each update method rewrites one column
 * by client id. Every method reports failure as null or 0 after printing the error, rather than
 * throwing.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SQLite;


namespace FChat.Data
{
    public class tbAccountInfo :tbUserInfo
    {

        public String LastSignInDate
        {
            get;
            set;
        }

        public int AutoSignIn
        {
            get;
            set;
        }

        public String SignInKey
        {
            get;
            set;
        }
        public String ShopId
        {
            get;
            set;
        }

        public String AskReply
        {
            get;
            set;
        }

        public int SettingValue
        {
            get;
            set;
        }
        public int Setting2Value
        {
            get;
            set;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public tbAccountInfo()
        {
            // AskReply starts null and both setting values start at 0; only the sign-in fields get
            // explicit defaults here.
            LastSignInDate = FCSetting.DateTime2ChDate(DateTime.Now);
            AutoSignIn = 0;
            SignInKey = "";
        }




        public static tbAccountInfo select(string db,string cid)
        {
            // Positions 0 to 7 come from t1.* and follow the table's declared column order, which
            // this code takes to be ClientId, Avatar, UserName, Nickname, UserDesc, UserId,
            // UserType, CreateDate; positions 8 to 13 follow the explicit list.
            string sql = "select t1.*,fLastSignInDate,fAutoSignIn,fSignInKey,fAskReply,fSettingValue,fSetting2Value from tbUserInfo t1,tbAccountInfo t2 where t2.fClientId = @ClientId and t2.fClientId = t1.fClientId ";
            try
            {
                SQLiteParameter[] parameters = { new SQLiteParameter("@ClientId", cid) };
                DataTable db1 = new DBHandler(db).ExecuteDataTable(sql, parameters);

                // A closed database gives a null table and so a caught exception, and a missing
                // account gives an empty table; either way null is returned, and only the first
                // row is ever read.
                if (db1.Rows.Count == 0)
                {
                    return null;
                }
                return new tbAccountInfo { ClientId = Convert.ToString(db1.Rows[0].ItemArray[0]),
                    Avatar = Convert.ToString(db1.Rows[0].ItemArray[1]),
                    UserName = Convert.ToString(db1.Rows[0].ItemArray[2]),
                    Nickname = Convert.ToString(db1.Rows[0].ItemArray[3]),
                    UserDesc = Convert.ToString(db1.Rows[0].ItemArray[4]),
                    UserId = Convert.ToString(db1.Rows[0].ItemArray[5]),
                    UserType = Convert.ToInt32(db1.Rows[0].ItemArray[6]),
                    CreateDate = Convert.ToString(db1.Rows[0].ItemArray[7]),
                    LastSignInDate = Convert.ToString(db1.Rows[0].ItemArray[8]),
                    AutoSignIn = Convert.ToInt32(db1.Rows[0].ItemArray[9]),
                    SignInKey = Convert.ToString(db1.Rows[0].ItemArray[10]),
                    AskReply = Convert.ToString(db1.Rows[0].ItemArray[11]),
                    SettingValue = Convert.ToInt32(db1.Rows[0].ItemArray[12]),
                    Setting2Value = Convert.ToInt32(db1.Rows[0].ItemArray[13])

                };

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                FCSetting.writeLog("tbAccountInfo select(String db,String cid):::"+ex.ToString());
                return null;
            }
        }

        public static int insert(String db, tbAccountInfo tb)
        {
            // insertUserInfo returns 0 both on error and when the client already has a user row,
            // so an account is only added for a client not yet in tbUserInfo.
            if (tbUserInfo.insertUserInfo(db, tb) == 0)
            {
                return 0;
            }

            StringBuilder sql = new StringBuilder();
            sql.Append("insert into tbAccountInfo (");
            sql.Append("fClientId,fLastSignInDate,fAutoSignIn,fSignInKey) values (");
            sql.Append("@ClientId,");
            sql.Append("@LastSignInDate,");
            // AutoSignIn is written into the SQL as a number; fAskReply and both setting columns
            // are left out of the insert.
            sql.Append("").Append(tb.AutoSignIn).Append(",");
            sql.Append("@SignInKey)");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@ClientId", tb.ClientId),
                new SQLiteParameter("@LastSignInDate", tb.LastSignInDate),
                new SQLiteParameter("@SignInKey", tb.SignInKey)
            };
            try
            {
                // Returns the affected row count, 1 on success; the user row written above stays
                // even if this insert fails.
                return new DBHandler(db).ExecuteNonQuery(sql.ToString(), parameters);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 0;
            }
        }

        /// <summary>
        /// Writes only fAskReply; a client id with no account row gives 0, as does an error.
        /// </summary>
        public static int updateAskReply(String db, tbAccountInfo tb)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("update tbAccountInfo set fAskReply=@AskReply");
            sql.Append(" where fClientId=@ClientId");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@AskReply", tb.AskReply),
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

        public static int updateSignInKey(String db, tbAccountInfo tb)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("update tbAccountInfo set fSignInKey=@SignInKey");
            sql.Append(" where fClientId=@ClientId");
            SQLiteParameter[] parameters = {
                new SQLiteParameter("@SignInKey", tb.SignInKey),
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

        public static int updateSettingValue(String db, tbAccountInfo tb)
        {
            StringBuilder sql = new StringBuilder();
            // SettingValue goes into the SQL as a number; fSetting2Value is not touched by this
            // update.
            sql.Append("update tbAccountInfo set fSettingValue=").Append(tb.SettingValue).Append("");
            sql.Append(" where fClientId=@ClientId");
            SQLiteParameter[] parameters = { new SQLiteParameter("@ClientId", tb.ClientId) };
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
        
    }
}
