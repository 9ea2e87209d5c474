/*
 * Keeps SQLite database files in one shared folder, each named databaseName + ".db", and runs SQL
 * text against them. GetConnectionString builds the string that every query method and
 * CheckDatabase use, and each call opens and closes its own connection. CheckDatabase is the setup
 * step: it moves aside an existing file that cannot be opened, then CreateDatabase makes an empty
 * file if none is left. Errors are written to the Error log through LogHelper and turned into
 * plain return values (false, -1 or null), so callers must check results rather than catch
 * exceptions.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace TempManage.Utils
{
    public class SQLiteHelper
    {
        #region 公共操作方法
        private static string filePath = string.Empty;

        /// <summary>
        /// 文件路径
        /// </summary>
        public static string FilePath
        {
            get
            {
                // An empty value means unset, and it resolves to DB under the current directory,
                // the folder App creates and backup and restore copy. The value must end with a
                // backslash, because file names are appended to it directly.
                if (filePath == string.Empty)
                {
                    filePath = Directory.GetCurrentDirectory() + "\\DB\\";
                }
                return filePath;
            }
            set { filePath = value; }
        }
        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="databaseName"></param>
        public static bool CreateDatabase(string databaseName)
        {
            try
            {
                string file = FilePath + databaseName + ".db";

                // The folder is created before the file, since a file cannot be created in a
                // folder that does not exist yet.
                if (!Directory.Exists(FilePath))
                    Directory.CreateDirectory(FilePath);

                // An existing file is left untouched, so repeated calls are harmless and still
                // return true.
                if (!File.Exists(file))
                    SQLiteConnection.CreateFile(file);

                return true;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper CreateDatabase => " + e.StackTrace+e.Message);
                return false;
            }

        }


        /// <summary>
        /// 检查数据库 不存在时要创建
        /// </summary>
        /// <param name="databaseName"></param>
        public static void CheckDatabase(string databaseName)
        {
            try
            {
                string file = FilePath + databaseName + ".db";
                if (File.Exists(file))
                {
                    // Stays true unless Open returns normally, so any exception from the
                    // constructor or Open counts as a failed open.
                    bool openFailed = true;
                    //检查能否连接
                    try
                    {
                        using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(databaseName)))
                        {
                            conn.Open();
                            openFailed = false;
                        }
                    }
                    catch (Exception) { }

                    // For example, a Temp.db that cannot be opened is renamed to Temp_ plus 32 hex
                    // digits plus .db. The old data is kept beside the new empty file that
                    // CreateDatabase then makes.
                    if (openFailed)
                    {
                        //修改数据库名称
                        File.Move(file, FilePath + databaseName + "_" + Guid.NewGuid().ToString("N") + ".db");
                    }
                }

                //创建数据库
                CreateDatabase(databaseName);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper CheckDatabase => " + e.StackTrace + e.Message);
            }
        }

        /// <summary>
        /// 获取数据库连接字符串
        /// </summary>
        /// <param name="databaseName"></param>
        public static string GetConnectionString(string databaseName)
        {
            // With databaseName "Temp" this gives data
            // source=<FilePath>Temp.db;Pooling=true;FailIfMissing=false. With FailIfMissing=false,
            // opening a path with no file creates an empty database rather than failing.
            return "data source=" + FilePath + databaseName + ".db;Pooling=true;FailIfMissing=false";
        }

        /// <summary>
        /// 执行sql 返回受影响条数
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        public static int ExecuteNonQuery(string databaseName, string sql)
        {

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(databaseName)))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        // Returns the count of rows changed by the statement, and the using blocks
                        // close the command and the connection on the way out.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e) { 
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteNonQuery => " + e.StackTrace+e.Message);
                // -1 marks a failure, and the details go only to the log.
                return -1;
            }
        }
        /// <summary>
        /// 执行SQL 选择第一行第一列
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        public static object ExecuteScalar(string databaseName, string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(databaseName)))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        // Gives the first column of the first row, null when there are no rows,
                        // and DBNull for an SQL NULL, which the TypeConvert helpers map to
                        // defaults.
                        return cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception e) {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteScalar => " + e.StackTrace + e.Message);
                return null;
            }
        }

        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string databaseName, string sql)
        {
            try
            {
                DataSet ds = new DataSet();
                using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(databaseName)))
                {
                    conn.Open();
                    // Fill adds one DataTable per result set the SQL returns.
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(sql, conn);
                    sda.Fill(ds);
                    // The DataSet holds its rows in memory, so it stays usable after the using
                    // block closes the connection.
                    return ds;
                }
            }
            catch (Exception e) {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteDataSet => " + e.StackTrace + e.Message);
                return null;
            }
        }
        #endregion
    }
}
