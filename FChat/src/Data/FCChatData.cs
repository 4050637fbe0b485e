/*
 * Models a chat message both as the JSON payload carried in a message (JsonMessageData) and as a
 * row of the local tbChatMessage table (tbChatMessage), and moves messages between the two forms.
 * An incoming JsonMessage becomes a tbChatMessage through a constructor that copies the media URL
 * for its type into Extras. insertChatMessage writes a message with SQL text built by
 * concatenation, quoting each string through escapeSql. selectLastPage and selectPage read back
 * ten-message pages of the conversation between one client and a set of peers, joining nicknames
 * and avatars from tbUserInfo and marking each row's direction relative to that client.
 * getTransferredMeaning renders a one-line text preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json.Linq;

namespace FChat.Data
{
    /// <summary>
    /// Payload of a message body. Every string starts as "", so a default-constructed instance
    /// exposes no nulls, while parse either fills all five fields or returns null.
    /// </summary>
    public class JsonMessageData
    {
        /// <summary>
        /// 聊天信息文本
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 语音路径
        /// </summary>
        public string voice_url { get; set; }
        /// <summary>
        /// 产品资料路径
        /// </summary>
        public string product_url { get; set; }
        /// <summary>
        /// 图片路径
        /// </summary>
        public string image_url { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string file_url { get; set; }

        /// <summary>
        /// 初始化部分数据
        /// </summary>
        public JsonMessageData()
        {
            content = "";
            voice_url = "";
            product_url = "";
            image_url = "";
            file_url = "";
        }

        /// <summary>
        /// 从json解析数据到JsonMessageData
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static JsonMessageData parse(string source)
        {
            JsonMessageData jmd = new JsonMessageData();
            try
            {
                JObject jobj = JObject.Parse(source);
                // Each key is required. A missing key makes the indexer return null and ToString
                // throw, which the catch turns into a null result, so one absent field discards
                // the whole payload.
                jmd.content = jobj["content"].ToString();
                jmd.voice_url = jobj["voice_url"].ToString();
                jmd.product_url = jobj["product_url"].ToString();
                jmd.image_url = jobj["image_url"].ToString();
                jmd.file_url = jobj["file_url"].ToString();

            }
            catch (Exception e)
            {
                Console.WriteLine("go FCMessageData parse()");
                Console.WriteLine(e.ToString());
                // Callers must check for null; the parse error is only written to the console.
                return null;
            }
            return jmd;
        }
    }

    /// <summary>
    /// Property comments name the matching column of table tbChatMessage. Avatars and nicknames are
    /// filled on read from tbUserInfo subqueries and are not written by insertChatMessage. The two
    /// user types and Default_Car are written to fClientType_From, fClientType_To and fDefault_Car.
    /// </summary>
    public class tbChatMessage
    {
        // Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
        public int Id { get; set; }
        // fClientId_From TEXT NOT NULL,
        public string ClientId_From { get; set; }
        // fClientId_To TEXT NOT NULL,
        public string ClientId_To { get; set; }
        // fChatDate TEXT NOT NULL,
        public string ChatDate { get; set; }
        // fChatContent TEXT NOT NULL,
        public string ChatContent { get; set; }
        // fChannelType INTEGER NOT NULL,
        public int ChannelType { get; set; }
        // fChatType INTEGER NOT NULL,
        public int ChatType { get; set; }
        // fVersion NUMERIC,
        public double Version { get; set; }
        // fClientId_Group TEXT NOT NULL,
        public string ClientId_Group { get; set; }
        // fStatus INTEGER,
        public int Status { get; set; }
        // fExtras TEXT,
        public string Extras { get; set; }
        // fExtras2 TEXT,
        public string Extras2 { get; set; }
        // fCreateDate TEXT NOT NULL
        public string CreateDate { get; set; }
        // fClientType_From TEXT NOT NULL
        // fClientType_To TEXT
        // fDefault_Car
        // 消息的方向
        public MessageDirection messageDirection { get; set; }
        // 发送者头像路径
        public string ClientId_From_Avatar { get; set; }
        // 接收者的头像路径
        public string ClientId_To_Avatar { get; set; }
        // 发送者昵称
        public string ClientId_From_Nickname { get; set; }
        // 接收者的昵称
        public string ClientId_To_Nickname { get; set; }
        // 接收者的用户类型
        public string ClientId_To_Type { get; set; }
        // 发送者的用户类型
        public string ClientId_From_Type { get; set; }
        // 接收者的默认车型
        public string Default_Car { get; set; }


        /// <summary>
        /// Used only by the select methods, which set every column field from the query row
        /// themselves.
        /// </summary>
        private tbChatMessage()
        {
        }

        /// <summary>
        /// Starts an outgoing text message from userinfo, with empty content and both dates set to
        /// now. This constructor does not set the recipient fields.
        /// </summary>
        public tbChatMessage(tbUserInfo userinfo)
        {
            this.ClientId_From_Avatar = userinfo.Avatar;
            this.ClientId_From = userinfo.ClientId;
            this.ClientId_From_Nickname = userinfo.Nickname;
            this.Id = 0;
            this.ChatDate = FCSetting.DateTime2ChDate(System.DateTime.Now);
            this.ChannelType = 0;
            this.ChatType = (int)ChatMessageType.Text;
            this.Version = 1;
            this.ClientId_Group = ClientId_To;
            this.Status = 0;
            this.CreateDate = FCSetting.DateTime2ChDate(System.DateTime.Now);
            this.ChatContent = "";
            this.messageDirection = MessageDirection.ChatTo;
            this.Extras = "";
            this.Extras2 = "";
        }

        /// <summary>
        /// Same defaults as the one-user constructor, plus the recipient's id, avatar and nickname
        /// taken from touserinfo.
        /// </summary>
        public tbChatMessage(tbUserInfo userinfo, tbUserInfo touserinfo)
        {
            this.ClientId_From_Avatar = userinfo.Avatar;
            this.ClientId_From = userinfo.ClientId;
            this.ClientId_From_Nickname = userinfo.Nickname;

            this.ClientId_To = touserinfo.ClientId;
            this.ClientId_To_Avatar = touserinfo.Avatar;
            this.ClientId_To_Nickname = touserinfo.Nickname;

            this.Id = 0;
            this.ChatDate = FCSetting.DateTime2ChDate(System.DateTime.Now);
            this.ChannelType = 0;
            this.ChatType = (int)ChatMessageType.Text;
            this.Version = 1;
            // Runs after ClientId_To is assigned, so the group id ends up equal to the recipient's
            // client id.
            this.ClientId_Group = ClientId_To;
            this.Status = 0;
            this.CreateDate = FCSetting.DateTime2ChDate(System.DateTime.Now);
            this.ChatContent = "";
            this.messageDirection = MessageDirection.ChatTo;
            this.Extras = "";
            this.Extras2 = "";
        }

        public string getChatTimeShort()
        {
            try
            {
                // Takes eight characters starting at index 11. For a value laid out as yyyy-MM-dd
                // HH:mm:ss that is the HH:mm:ss part. A null or shorter string throws and yields
                // "".
                return this.ChatDate.Substring(11, 8);
            }
            catch
            {
                return "";
            }
        }

        public string getChatDateTime()
        {
            try
            {
                // ChatDate is already a string, so this returns it unchanged. Only a null ChatDate
                // reaches the catch and yields "".
                return this.ChatDate.ToString();
            }
            catch
            {
                return "";
            }
        }

        public string getChatDateTimeFormatShort()
        {
            // Parsed with the current culture. A null ChatDate gives DateTime.MinValue, but text
            // that cannot be parsed throws out of this method, unlike the two helpers it calls.
            DateTime dt = Convert.ToDateTime(this.ChatDate);
            // Drops the time of day so the comparison below is by calendar date only.
            DateTime dt2 = new DateTime(dt.Year, dt.Month, dt.Day);

            // A message from today shows just its time; an older one shows the full stored date
            // string.
            if (DateTime.Today == dt2)
            {
                return this.getChatTimeShort();
            }
            else
            {
                return this.getChatDateTime();
            }
        }

        /// <summary>
        /// 解析json转换MessageData
        /// </summary>
        /// <param name="jsonMessage"></param>
        /// <param name="direction"></param>
        public tbChatMessage(JsonMessage jsonMessage, MessageDirection direction)
        {
            // Id 0 marks an unsaved message; insertChatMessage leaves fId out of its column list.
            this.Id = 0;
            this.ClientId_From = jsonMessage.from_client_id;
            this.ClientId_From_Avatar = jsonMessage.from_client_avatar;
            this.ClientId_From_Nickname = jsonMessage.from_nick_name;
            this.ClientId_From_Type = jsonMessage.from_client_type;
            // The sender's stamp is converted by Common.StampToDateTime and then formatted with
            // the same FCSetting.DateTime2ChDate used by the other constructors.
            this.ChatDate = FCSetting.DateTime2ChDate(Common.StampToDateTime(jsonMessage.date));
            this.ChannelType = jsonMessage.channel_type;
            this.Version = Convert.ToDouble(jsonMessage.version);
            // For a message built from JSON, the group id is the sender's store id.
            this.ClientId_Group = jsonMessage.from_store_id;
            this.ClientId_To = jsonMessage.to_client_id;
            this.ClientId_To_Avatar = jsonMessage.to_client_avatar;
            this.ClientId_To_Nickname = jsonMessage.to_nick_name;
            this.ClientId_To_Type = jsonMessage.to_client_type;
            this.Default_Car = jsonMessage.default_car;
            this.Status = 0;
            // CreateDate records when this local copy was made, while ChatDate above keeps the
            // sender's time.
            this.CreateDate = FCSetting.DateTime2ChDate(System.DateTime.Now);

            this.ChatType = jsonMessage.type;
            // A missing data object leaves the content null.
            this.ChatContent = jsonMessage.data == null ? null : jsonMessage.data.content;
            // Extras holds the one URL that matches the message type; for example, an Image
            // message stores data.image_url. Text and any other type leave Extras null, which
            // insertChatMessage writes as '' because appending a null string adds nothing.
            switch (this.ChatType)
            {
                case (int)ChatMessageType.Image:
                    this.Extras = jsonMessage.data.image_url;
                    break;
                case (int)ChatMessageType.File:
                    this.Extras = jsonMessage.data.file_url;
                    break;
                case (int)ChatMessageType.Voice:
                    this.Extras = jsonMessage.data.voice_url;
                    break;
                case (int)ChatMessageType.Product:
                    this.Extras = jsonMessage.data.product_url;
                    break;
                default:
                    break;
            }
            // The direction comes from the caller rather than being worked out from the client
            // ids.
            this.messageDirection = direction;
            this.Extras2 = "";
        }


        /// <summary>
        /// Returns the ten newest messages exchanged between cid and any client in chatToUsers, in
        /// either direction, ordered oldest first. On any error it returns the rows read so far,
        /// which may be none.
        /// </summary>
        public static List<tbChatMessage> selectLastPage(string db, string cid, string[] chatToUsers)
        {
            List<tbChatMessage> lcm = new List<tbChatMessage>();
            StringBuilder sql = new StringBuilder();
            // The column order fixes the ItemArray indexes read below (0 is fId and 19 is
            // ClientId_To_Avatar), so adding or moving a column means renumbering every read.
            sql.Append("select fId,fClientId_From,fClientId_To,fChatDate,fChatContent,fChannelType,fChatType,fVersion,fClientId_Group,fStatus, fExtras,fExtras2,t1.fCreateDate,fClientType_From,fClientType_To, fDefault_Car,");
            // Each correlated subquery looks up a nickname or avatar by client id. A client
            // missing from tbUserInfo gives NULL, which Convert.ToString turns into "".
            sql.Append("(select fNickname from tbUserInfo t2 Where t2.fClientId = t1.fClientId_From ) as ClientId_From_Nickname ,");
            sql.Append("(select fNickname from tbUserInfo t3 Where t3.fClientId = t1.fClientId_To ) as ClientId_To_Nickname ,");
            sql.Append("(select fAvatar from tbUserInfo t4 Where t4.fClientId = t1.fClientId_From ) as ClientId_From_Avatar ,");
            sql.Append("(select fAvatar from tbUserInfo t5 Where t5.fClientId = t1.fClientId_To ) as ClientId_To_Avatar ");

            sql.Append("from tbChatMessage t1 ");
            // Example: cid "a" and chatToUsers {"b","c"} give ( fClientId_From='a' and
            // fClientId_To in ('b','c') ) or ( fClientId_To='a' and fClientId_From in ('b','c') ).
            // The parentheses keep the two directions as separate alternatives.
            sql.Append(" where ( fClientId_From='").Append(escapeSql(cid)).Append("' and fClientId_To in ").Append(toSqlInFormat(chatToUsers)).Append(" )");
            sql.Append(" or ( fClientId_To='").Append(escapeSql(cid)).Append("' and fClientId_From in ").Append(toSqlInFormat(chatToUsers)).Append(" )");
            // The sort is on date text, so it is chronological only while the stored format sorts
            // the same way as time. The newest ten come first here and are reversed below.
            sql.Append(" order by fChatDate desc").Append(" limit ");
            sql.Append(10);

            try
            {
                DBHandler dbHandler = new DBHandler(db);
                // No parameters are passed because every value is already inlined in the SQL text.
                DataTable dt = dbHandler.ExecuteDataTable(sql.ToString(), null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    tbChatMessage tb = new tbChatMessage();
                    tb.Id = Convert.ToInt32(dt.Rows[i].ItemArray[0]);
                    tb.ClientId_From = Convert.ToString(dt.Rows[i].ItemArray[1]);
                    tb.ClientId_To = Convert.ToString(dt.Rows[i].ItemArray[2]);
                    tb.ChatDate = Convert.ToString(dt.Rows[i].ItemArray[3]);
                    tb.ChatContent = Convert.ToString(dt.Rows[i].ItemArray[4]);
                    tb.ChannelType = Convert.ToInt32(dt.Rows[i].ItemArray[5]);
                    tb.ChatType = Convert.ToInt32(dt.Rows[i].ItemArray[6]);
                    tb.Version = Convert.ToDouble(dt.Rows[i].ItemArray[7]);
                    tb.ClientId_Group = Convert.ToString(dt.Rows[i].ItemArray[8]);
                    tb.Status = Convert.ToInt32(dt.Rows[i].ItemArray[9]);
                    tb.Extras = Convert.ToString(dt.Rows[i].ItemArray[10]);
                    tb.Extras2 = Convert.ToString(dt.Rows[i].ItemArray[11]);
                    tb.CreateDate = Convert.ToString(dt.Rows[i].ItemArray[12]);
                    tb.ClientId_From_Type = Convert.ToString(dt.Rows[i].ItemArray[13]);
                    tb.ClientId_To_Type = Convert.ToString(dt.Rows[i].ItemArray[14]);
                    tb.Default_Car = Convert.ToString(dt.Rows[i].ItemArray[15]);
                    tb.ClientId_From_Nickname = Convert.ToString(dt.Rows[i].ItemArray[16]);
                    tb.ClientId_To_Nickname = Convert.ToString(dt.Rows[i].ItemArray[17]);
                    tb.ClientId_From_Avatar = Convert.ToString(dt.Rows[i].ItemArray[18]);
                    tb.ClientId_To_Avatar = Convert.ToString(dt.Rows[i].ItemArray[19]);

                    // Rows addressed to cid are incoming (ChatFrom) and rows sent by cid are
                    // outgoing (ChatTo). ClientId_To is checked first, so a message cid sent to
                    // itself counts as incoming.
                    if (tb.ClientId_To.Equals(cid))
                    {
                        tb.messageDirection = MessageDirection.ChatFrom;
                    }
                    else if (tb.ClientId_From.Equals(cid))
                    {
                        tb.messageDirection = MessageDirection.ChatTo;
                    }
                    // Inserting at the front reverses the descending query order, so the returned
                    // list runs oldest to newest.
                    lcm.Insert(0, tb);
                }
            }
            catch (Exception e)
            {
                // The exception is only logged, and the partly filled list is still returned.
                Console.WriteLine(e);
            }
            return lcm;
        }

        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string escapeSql(string value)
        {
            // Doubles each single quote so the value stays inside its SQL string literal; for
            // example, it's becomes it''s. Null passes through and is later appended as nothing,
            // giving ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转换成能在in语句里的数据格式
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        private static string toSqlInFormat(String[] arr)
        {
            // A null list becomes ('') so the IN clause still parses and matches only an empty
            // client id.
            if (arr == null)
            {
                return "('')";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            // Example: {"b","c"} yields ('b','c'), and an empty array yields ().
            for (int i = 0; i < arr.Length; i++)
            {
                sb.Append("'").Append(escapeSql(arr[i])).Append("'");
                if (i != arr.Length - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// 插入相关的聊天记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tb"></param>
        /// <returns></returns>
        public static int insertChatMessage(string db, tbChatMessage tb)
        {
            // Builds one INSERT with every value inlined: strings are quoted and escaped, and
            // numbers are appended as text. fId is omitted, and nicknames and avatars are not
            // stored.
            StringBuilder sql = new StringBuilder();
            sql.Append("insert into tbChatMessage (");
            sql.Append("fClientId_From,fClientId_To,fChatDate,fChatContent,fChannelType,fChatType,fVersion,fClientId_Group,fStatus,fExtras,fExtras2,fCreateDate,fClientType_From,fClientType_To, fDefault_Car) values (");
            sql.Append("'").Append(escapeSql(tb.ClientId_From)).Append("',");
            sql.Append("'").Append(escapeSql(tb.ClientId_To)).Append("',");
            sql.Append("'").Append(escapeSql(tb.ChatDate)).Append("',");
            sql.Append("'").Append(escapeSql(tb.ChatContent)).Append("',");
            sql.Append("").Append(tb.ChannelType).Append(",");
            sql.Append("").Append(tb.ChatType).Append(",");
            sql.Append("").Append(tb.Version).Append(",");
            sql.Append("'").Append(escapeSql(tb.ClientId_Group)).Append("',");
            sql.Append("").Append(tb.Status).Append(",");
            sql.Append("'").Append(escapeSql(tb.Extras)).Append("',");
            sql.Append("'").Append(escapeSql(tb.Extras2)).Append("',");
            sql.Append("'").Append(escapeSql(tb.CreateDate)).Append("',");
            sql.Append("'").Append(escapeSql(tb.ClientId_From_Type)).Append("',");
            sql.Append("'").Append(escapeSql(tb.ClientId_To_Type)).Append("',");
            sql.Append("'").Append(escapeSql(tb.Default_Car)).Append("')");
            try
            {
                DBHandler dbHandler = new DBHandler(db);
                // Returns the count from DBHandler.ExecuteNonQuery, or 0 when an exception is
                // caught.
                int result = dbHandler.ExecuteNonQuery(sql.ToString());
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return 0;
            }
        }

        /// <summary>
        /// 获取总共有多少页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cid"></param>
        /// <param name="chatToUsers"></param>
        /// <returns></returns>
        public static int selectPageCount(string db, string cid, string[] chatToUsers)
        {
            // A page holds ten rows, the same size selectLastPage and selectPage use. Any failure
            // counts as zero pages.
            int result = 0;
            StringBuilder sql = new StringBuilder();
            sql.Append("select count(*) fCount from tbChatMessage ");
            sql.Append(" where ( fClientId_From='").Append(escapeSql(cid)).Append("' and fClientId_To in ").Append(toSqlInFormat(chatToUsers)).Append(" )");
            sql.Append(" or ( fClientId_To='").Append(escapeSql(cid)).Append("' and fClientId_From in ").Append(toSqlInFormat(chatToUsers)).Append(" )");
            try
            {
                DBHandler dbHandler = new DBHandler(db);
                DataTable dt = dbHandler.ExecuteDataTable(sql.ToString(), null);
                int count = Convert.ToInt32(dt.Rows[0].ItemArray[0]);
                // Ceiling division by 10: 25 matching rows give 2, then 3 after the remainder
                // check; 20 rows give exactly 2; 0 rows give 0.
                result = count / 10;
                if (count % 10 != 0)
                {
                    result++;
                }
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// 按页查询相关聊天者的聊天记录 page 从1开始
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="chatToUsers"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static List<tbChatMessage> selectPage(string db, string cid, string[] chatToUsers, int page)
        {
            // 返回对象
            List<tbChatMessage> lcm = new List<tbChatMessage>();
            // Pages are numbered from 1 and ordered by fId ascending, so page 1 holds the ten
            // oldest messages, unlike selectLastPage, which takes the newest ten.
            StringBuilder sql = new StringBuilder();
            string users = toSqlInFormat(chatToUsers);
            // A separate count query runs first, so each page read makes two database queries.
            int PageCount = selectPageCount(db, cid, chatToUsers);
            // An out-of-range page returns an empty list without querying rows, and so does any
            // page when there are no messages.
            if (page <= 0 || page > PageCount || PageCount == 0)
            {
                return lcm;
            }
            sql.Append("select fId,fClientId_From,fClientId_To,fChatDate,fChatContent,fChannelType,fChatType,fVersion,fClientId_Group,fStatus, fExtras,fExtras2,t1.fCreateDate,t1.fClientType_From,t1.fClientType_To,t1.fDefault_Car,");
            sql.Append("(select fNickname from tbUserInfo t2 Where t2.fClientId = t1.fClientId_From ) as ClientId_From_Nickname ,");
            sql.Append("(select fNickname from tbUserInfo t3 Where t3.fClientId = t1.fClientId_To ) as ClientId_To_Nickname ,");
            sql.Append("(select fAvatar from tbUserInfo t4 Where t4.fClientId = t1.fClientId_From ) as ClientId_From_Avatar ,");
            sql.Append("(select fAvatar from tbUserInfo t5 Where t5.fClientId = t1.fClientId_To ) as ClientId_To_Avatar ");

            sql.Append("from tbChatMessage t1 ");
            sql.Append(" where ( fClientId_From='").Append(escapeSql(cid)).Append("' and fClientId_To in ").Append(toSqlInFormat(chatToUsers)).Append(" )");
            // users holds the same text toSqlInFormat produced for the first clause, so both
            // direction clauses match the same peer list.
            sql.Append(" or ( fClientId_To='").Append(escapeSql(cid)).Append("' and fClientId_From in ").Append(users).Append(" )");
            sql.Append(" order by fId").Append(" limit ");
            sql.Append(10);
            // The offset skips earlier pages: page 3 gives offset 20 and returns rows 21 to 30.
            sql.Append(" offset ").Append((page - 1) * 10);

            try
            {
                DBHandler dbHandler = new DBHandler(db);
                DataTable dt = dbHandler.ExecuteDataTable(sql.ToString(), null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    tbChatMessage tb = new tbChatMessage();
                    tb.Id = Convert.ToInt32(dt.Rows[i].ItemArray[0]);
                    tb.ClientId_From = Convert.ToString(dt.Rows[i].ItemArray[1]);
                    tb.ClientId_To = Convert.ToString(dt.Rows[i].ItemArray[2]);
                    tb.ChatDate = Convert.ToString(dt.Rows[i].ItemArray[3]);
                    tb.ChatContent = Convert.ToString(dt.Rows[i].ItemArray[4]);
                    tb.ChannelType = Convert.ToInt32(dt.Rows[i].ItemArray[5]);
                    tb.ChatType = Convert.ToInt32(dt.Rows[i].ItemArray[6]);
                    tb.Version = Convert.ToDouble(dt.Rows[i].ItemArray[7]);
                    tb.ClientId_Group = Convert.ToString(dt.Rows[i].ItemArray[8]);
                    tb.Status = Convert.ToInt32(dt.Rows[i].ItemArray[9]);
                    tb.Extras = Convert.ToString(dt.Rows[i].ItemArray[10]);
                    tb.Extras2 = Convert.ToString(dt.Rows[i].ItemArray[11]);
                    tb.CreateDate = Convert.ToString(dt.Rows[i].ItemArray[12]);
                    tb.ClientId_From_Type = Convert.ToString(dt.Rows[i].ItemArray[13]);
                    tb.ClientId_To_Type = Convert.ToString(dt.Rows[i].ItemArray[14]);
                    tb.Default_Car = Convert.ToString(dt.Rows[i].ItemArray[15]);
                    tb.ClientId_From_Nickname = Convert.ToString(dt.Rows[i].ItemArray[16]);
                    tb.ClientId_To_Nickname = Convert.ToString(dt.Rows[i].ItemArray[17]);
                    tb.ClientId_From_Avatar = Convert.ToString(dt.Rows[i].ItemArray[18]);
                    tb.ClientId_To_Avatar = Convert.ToString(dt.Rows[i].ItemArray[19]);

                    // Same direction rule as selectLastPage: incoming when addressed to cid,
                    // outgoing when sent by cid.
                    if (tb.ClientId_To.Equals(cid))
                    {
                        tb.messageDirection = MessageDirection.ChatFrom;
                    }
                    else if (tb.ClientId_From.Equals(cid))
                    {
                        tb.messageDirection = MessageDirection.ChatTo;
                    }
                    // Rows are added in query order, so the page is already oldest first and needs
                    // no reversal.
                    lcm.Add(tb);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return lcm;
        }

        /// <summary>
        /// 在model层写这个函数，可以用wpf里的属性绑定把聊天消息直观的展示出来
        /// 返回转换为界面易读形式的字符串
        /// </summary>
        /// <returns></returns>
        public string getTransferredMeaning()
        {
            // Casting an int that matches no enum member does not throw; such a value just falls
            // to the non-text branch.
            ChatMessageType cm = (ChatMessageType)this.ChatType;
            StringBuilder sb = new StringBuilder();
            if (cm == ChatMessageType.Text)
            {
                // Text content is split into parts by MuiltContent.splitMuiltContent. Each emoji
                // part becomes the placeholder [表情] and other parts keep their text, so text "hi"
                // followed by one emoji part renders as hi[表情].
                List<MuiltContent> muiltContents = MuiltContent.splitMuiltContent(ChatContent);
                foreach (MuiltContent mc in muiltContents)
                {
                    switch (mc.contentType)
                    {
                        case MuiltContentType.Emoji:
                            sb.Append("[表情]");
                            break;
                        case MuiltContentType.Text:
                            sb.Append(mc.content);
                            break;
                        default:
                            sb.Append(mc.content);
                            break;
                    }
                }
            }
            else
            {
                // A non-text message shows only the description from ChatMessageTypeDesc.Desc, not
                // its content or URL.
                sb.Append(ChatMessageTypeDesc.Desc(cm));
            }
            return sb.ToString();
        }
    }
}
