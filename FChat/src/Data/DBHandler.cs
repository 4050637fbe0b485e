/*
 * Gives every instance one static SQLite connection, opened by the first constructor call and
 * reused by later ones until closeDatabase drops it. Reads run through ExecuteDataTable and writes
 * through ExecuteNonQuery, and both return null or 0 instead of throwing when no connection
 * exists. Writes close the connection after each command and reopen it on the next one, while the
 * object itself stays in the static field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;


namespace FChat.Data
{
    class DBHandler
    {
        private string DBName;
        /// <summary>
        /// Shared by all instances; null before the first open, after a failed open, or after
        /// closeDatabase.
        /// </summary>
        private static SQLiteConnection dbSqliteConnection;

        private DBHandler()
        {

        }

        public DBHandler(string dbname)
        {
            this.DBName = dbname;
            // A later instance built with another dbname still uses the connection opened for the
            // first name.
            if (dbSqliteConnection == null)
            {
                dbSqliteConnection = ConnectToDatabase(this.DBName);
            }
        }

        public SQLiteConnection getSqlitConnection()
        {
            return dbSqliteConnection;
        }
        /// <summary>
        /// 建立连接
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        private SQLiteConnection ConnectToDatabase(string dbname)
        {       //连接字符串Data Source=myDb.s3db;
            var cnn = new SQLiteConnection("Data Source=" + dbname);
            try
            {
                cnn.Open();
                return cnn;
            }
            catch (Exception ex)
            {
                // The failed connection is disposed and the exception rethrown, so the constructor
                // throws and the field stays null for the next attempt.
                FCSetting.writeLog("SQLiteConnection ConnectToDatabase():::" + dbname+":::" + ex.ToString());
                cnn.Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public static void closeDatabase()
        {
            if (dbSqliteConnection != null)
            {
                try
                {
                    dbSqliteConnection.Close();
                    // Clearing the field lets the next constructor call open a fresh connection;
                    // if Close throws, the error is swallowed and the old object is kept.
                    dbSqliteConnection = null;

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// 执行一条Select语句，返回一个DataTable
        /// </summary>
        /// <param name="sql">Select语句</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteDataTable(string sql)
        {

            return ExecuteDataTable(sql, null);

        }

        /// <summary>
        /// 执行带参的查询语句，返回一个DataTable
        /// </summary>
        /// <param name="sql">Select语句</param>
        /// <param name="parameters">参数数组</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteDataTable(string sql, SQLiteParameter[] parameters)
        {
            if (dbSqliteConnection == null)
            {
                return null;
            }

            using (var command = new SQLiteCommand(sql, dbSqliteConnection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                // Fill opens the connection itself when it is closed and restores the closed state
                // afterwards, so reads still work after ExecuteNonQuery has closed it.
                var adapter = new SQLiteDataAdapter(command);
                var data = new DataTable();
                adapter.Fill(data);
                return data;
            }


        }


        public int ExecuteNonQuery(String commandText)
        {
            return ExecuteNonQuery(commandText, null);
        }

        public int ExecuteNonQuery(String commandText, SQLiteParameter[] parameters)
        {
            if (dbSqliteConnection == null)
            {
                return 0;
            }
            SQLiteCommand cmd = dbSqliteConnection.CreateCommand();
            cmd.CommandText = commandText;
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }

            if (dbSqliteConnection.State == ConnectionState.Closed)
            {
                dbSqliteConnection.Open();
            }

            int result;
            try
            {
                result = cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
                // Closes the shared connection after every write; the field stays non-null, so the
                // next call reopens it above.
                dbSqliteConnection.Close();
            }
            return result;
        }
       
    }
}
