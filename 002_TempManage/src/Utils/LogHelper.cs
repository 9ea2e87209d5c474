/*
 * Appends timestamped entries to one log file per kind and per day, named from LogPath,
 * LogFielPrefix, the kind's name and the date. The public WriteLog passes the kind's ToString name
 * to the private overload. That overload creates the file and its folder through CreateFile on
 * first use, then appends to it. LogPath and LogFielPrefix are shared static settings read on
 * every write, so a change takes effect from the next entry.
 */
using System;
using System.IO;
using System.Text;

namespace TempManage.Utils
{
    public class LogHelper
    {
        /// <summary>
        /// 是否开启日志输出
        /// </summary>
        public static readonly bool IsOpen = true;
        private static string logPath = string.Empty;

        /// <summary>
        /// 日志输出路径
        /// </summary>
        public static string LogPath
        {
            get
            {
                // An empty value means unset, and the first read fixes it to a Logs folder under
                // the current directory. A value set by hand must end with a backslash, since file
                // names are appended to it directly.
                if (logPath == string.Empty)
                {
                    logPath = System.IO.Directory.GetCurrentDirectory() + "\\Logs\\";
                }
                return logPath;
            }
            set { logPath = value; }
        }


        private static string logFielPrefix = string.Empty;
        /// <summary>
        /// 日志文件名称前缀
        /// </summary>
        public static string LogFielPrefix
        {
            get { return logFielPrefix; }
            set { logFielPrefix = value; }
        }

        /// <summary>
        /// 写入日志文件
        /// </summary>
        /// <param name="logFile">日志类型</param>
        /// <param name="msg">日志内容</param>
        private static void WriteLog(string logFile, string msg)
        {
            // Any failure while writing is swallowed and the entry is lost, so logging never
            // throws to the caller.
            try
            {
                if (!IsOpen) return;
                //路径+前缀+日志类型+日期
                string fullFile = LogPath + LogFielPrefix + logFile + "_" + DateTime.Now.ToString("yyyyMMdd") + ".Log";
                // For example, prefix "App" and kind Error give LogPath + "AppError_" + the date
                // as yyyyMMdd + ".Log", so a new file starts each day.
                if (!FileExists(fullFile))
                {
                    CreateFile(fullFile, "");
                }
                using (StreamWriter sw = File.AppendText(fullFile))
                {
                    // WriteLine adds a second line break after this one, so each entry is followed
                    // by a blank line.
                    msg += "\r\n";
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg);
                    sw.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public static void WriteLog(LogFile logFile, string msg)
        {
            WriteLog(logFile.ToString(), msg);
        }

        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public static void CreateFile(string filename, string pagestr)
        {
            // Slashes become backslashes first, so the folder is everything before the last
            // backslash. A bare file name has no backslash and skips the folder step.
            filename = filename.Replace("/", "\\");
            if (filename.IndexOf("\\") > -1) FolderCreate(filename.Substring(0, filename.LastIndexOf("\\")));
            StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312"));
            sw.Write(pagestr);
            sw.Close();
        }

        public static void FolderCreate(string Path)
        {
            if (!Directory.Exists(Path))
                Directory.CreateDirectory(Path);
        }
    }
}
