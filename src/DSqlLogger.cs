/*
 * Buffers executed SQL as INSERT statements for a [Log] table and writes them in batches to a
 * separate log database named by Config.GetLogConnectionString. A batch is written when ten
 * statements are queued, when the ten-minute timer fires, at process exit, or from the finalizer.
 * The queue is one static list shared through the GetInstance singleton, and Add and Flush both
 * hold flushLock so timer and caller threads do not touch it together. Flush joins the queue into
 * one semicolon-separated command run in a transaction and clears the queue only after commit, so
 * a failed write leaves the statements queued.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRIDEZO.Common;
using DBUtility.Data;
using System.Data.SQLite;
using System.Threading;

namespace PRIDEZO.DAL
{
    public class DSqlLogger
    {
        //10分钟flush一次
        private const int FlushTimeOut = 10 * 60;
        //10个sql就flush一次；
        private const int FlushSqlsCount = 10;
        private static DSqlLogger sl = null;
        private static List<String> sqls = null;
        private static Object instanceLock = new Object();
        private String ConnectionString = PRIDEZO.Common.Config.GetLogConnectionString();
        private Object flushLock = new Object();
        public DSqlLogger()
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.AutoReset = true;
            t.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            // FlushTimeOut is in seconds: 600 × 1000 gives 600000 ms, and AutoReset keeps the
            // timer firing at that interval.
            t.Interval = FlushTimeOut * 1000;
            t.Enabled = true;
            // The finalizer does not run at process exit, so the statements still queued are
            // flushed here instead.
            AppDomain.CurrentDomain.ProcessExit += delegate { Flush(); };
        }
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Flush();
        }

        ~DSqlLogger()
        {
            Flush();
            // After the final flush the statics are cleared, so a later GetInstance builds a new
            // logger and list.
            sl = null;
            sqls = null;
        }

        /// <summary>
        /// The null check is locked, so only one instance, with one timer, is ever built.
        /// </summary>
        public static DSqlLogger GetInstance()
        {
            lock (instanceLock)
            {
                if (sl == null)
                {
                    sl = new DSqlLogger();
                }
                return sl;
            }
        }

        /// <summary>
        /// Lazily creates the shared static list; it takes no lock itself, and Add and Flush call
        /// it while holding flushLock.
        /// </summary>
        public List<String> GetSqlEntitiesInstance()
        {
            if (sqls == null)
            {
                sqls = new List<string>();
            }
            return sqls;
        }

        public void Add(SqlEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            // Quotes are doubled so values fit inside SQL string literals, e.g. it's becomes
            // 'it''s'; the time uses the sortable "s" pattern.
            String formatString = "Insert into [Log](Command,Params,IsStoredProcedure,AddTime) values('{0}','{1}','{2}','{3}')";
            String insertcommand =
                String.Format(formatString, entity.Command.Replace("'", "''"),
                    entity.Params.Replace("'", "''"),
                    entity.IsStoredProcedure,
                    DateTime.Now.ToString("s"));
            // The add and the count check share Flush's lock, so no statement is added while Flush
            // walks and clears the list on the timer thread.
            lock (flushLock)
            {
                GetSqlEntitiesInstance();
                sqls.Add(insertcommand);
                if (sqls.Count >= FlushSqlsCount)
                {
                    // Flush takes flushLock again on this same thread; C# locks are reentrant, so
                    // the nested call does not block. With FlushSqlsCount at 10, the tenth queued
                    // statement triggers the write.
                    Flush();
                }
            }
        }

        public void Flush()
        {
            lock (flushLock)
            {
                StringBuilder sb = new StringBuilder();
                List<String> sql = GetSqlEntitiesInstance();
                if (sql == null || sql.Count == 0)
                {
                    return;
                }
                foreach (String s in sql)
                {
                    // Each statement gets a leading separator; e.g. A and B build ";A;B", and the
                    // first semicolon is stripped below to give "A;B".
                    sb.Append(";");
                    sb.Append(s);
                }

                String allSqlText = sb.ToString();

                if (allSqlText.StartsWith(";"))
                {
                    allSqlText = allSqlText.Remove(0, 1);
                }
                SQLiteConnection connection = null;
                SQLiteTransaction tran = null;
                SQLiteCommand cmd = null;
                try
                {
                    connection = new SQLiteConnection(ConnectionString);
                    connection.Open();
                    cmd = connection.CreateCommand();
                    tran = connection.BeginTransaction();
                    cmd.Connection = connection;
                    cmd.Transaction = tran;
                    cmd.CommandText = allSqlText;

                    // All queued inserts run as one command in one transaction, so the batch
                    // commits as a whole or not at all.
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    // Cleared only after commit; on failure the statements stay queued for the
                    // next flush.
                    sql.Clear();
                }
                catch (Exception ex)
                {
                    // The original failure is logged first, since tran is still null when Open or
                    // BeginTransaction throws.
                    Log.WriteLog(ex, "在执行Flush时出错");
                    try
                    {
                        tran.Rollback();
                    }
                    catch (Exception ex1)
                    {
                        Log.WriteLog(ex1, "在执行Flush时出错，无法进行Rollback");
                    }
                }
                finally
                {
                    // If the constructor throws, connection is null and there is nothing to close.
                    if (connection != null)
                    {
                        connection.Close();
                    }
                }
            }
        }
    }
}
