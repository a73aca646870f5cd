/*
 * Appends timestamped lines to a per-day log file in the Log folder under the application's base
 * directory. The second overload prefixes the title with a type's full name.
 */
using System;
using System.IO;

namespace AppWebService.Comm
{
    public class Utils
    {
        /// <summary>
        /// One lock for the whole process, so that concurrent requests never write the same file at
        /// once.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// 写日志：追加到站点 Log 目录下当天的日志文件
        /// </summary>
        public static void WriteLog(string message, string title)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                lock (logLock)
                {
                    Directory.CreateDirectory(dir);
                    // Each line is the timestamp, the title in brackets, then the message. The
                    // file name takes its day from the clock at write time.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + title + "] " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public static void WriteLog(Type type, string message, string title)
        {
            // type.FullName is read outside the try block, so a null type throws here.
            WriteLog(message, type.FullName + " " + title);
        }
    }
}
