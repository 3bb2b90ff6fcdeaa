using System;
using System.Collections;
using System.IO;
using System.Text;

namespace PRIDEZO.Common
{
    /// <summary>
    /// The error log: each entry is appended to Log.txt in the program's folder.
    /// </summary>
    public class Log
    {
        private static Object writeLock = new Object();

        public static void WriteLog(String sql, Exception ex)
        {
            Write("SQL:" + sql + Environment.NewLine + ex.Message);
        }

        public static void WriteLog(Exception ex, String message)
        {
            Write(message + Environment.NewLine + ex.Message);
        }

        public static void WriteLog(String message)
        {
            Write(message);
        }

        public static void WriteLog(String sql, Hashtable ht, Exception ex)
        {
            StringBuilder sb = new StringBuilder("SQL:" + sql);
            foreach (DictionaryEntry p in ht)
            {
                sb.Append(Environment.NewLine + p.Key + "=" + p.Value);
            }
            Write(sb + Environment.NewLine + ex.Message);
        }

        /// <summary>
        /// Appends one entry, the time first; the timer's flush may write at the same time.
        /// </summary>
        private static void Write(String text)
        {
            lock (writeLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"),
                    DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
            }
        }
    }
}
