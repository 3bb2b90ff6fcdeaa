/*
 * Checks DMain's read and write methods against a table rebuilt before each test, and DSqlLogger's
 * batching of statements into the log database. Both test classes first apply the Log.sql schema
 * through TestLog, which opens the log database directly and reads the Log.txt error log. Failures
 * are checked from the outside: the null, false, -1 or zero results DMain returns, plus the
 * statement and SQLite message found in Log.txt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRIDEZO.Common;
using PRIDEZO.DAL;
using Xunit;

// DSqlLogger's instance and queue are static, and every DMain call reaches them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIDEZO.DAL.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so the constructor resets T to five rows, a to e, with
    /// Ids 1 to 5.
    /// </summary>
    public class DMainTests
    {
        public DMainTests()
        {
            // The schema is applied again because a logger test deletes and recreates the log
            // database file.
            TestLog.Execute(TestLog.Schema);
            DMain.Run("drop table if exists T");
            DMain.Run("create table T(Id integer primary key, Name text)");
            DMain.Run("insert into T(Name) values('a'), ('b'), ('c'), ('d'), ('e')");
        }

        private static List<Object> Names(DataTable dt)
        {
            // Gives the Name values in row order, so the assertions below compare whole sequences.
            return dt.Rows.Cast<DataRow>().Select(r => r["Name"]).ToList();
        }

        [Fact]
        public void Get_ReturnsRows_AndNullWithLoggedErrorOnMistake()
        {
            Assert.Equal(new Object[] { "a", "b", "c", "d", "e" }, Names(DMain.Get("select Name from T order by Id")));
            // A mistaken query yields null instead of an exception, and both the statement and the
            // SQLite message are appended to Log.txt.
            Assert.Null(DMain.Get("select * from NoTableGet"));
            Assert.Contains("select * from NoTableGet", TestLog.ErrorLog());
            Assert.Contains("no such table: NoTableGet", TestLog.ErrorLog());
        }

        [Fact]
        public void GetScalar_ReturnsCount()
        {
            // SQLite returns count(*) as Int64, so the expected value must be a long to equal the
            // boxed result.
            Assert.Equal(5L, DMain.GetScalar("select count(*) from T"));
        }

        [Fact]
        public void GetDataReader_ReadsRows()
        {
            List<Object> names = new List<Object>();
            using (IDataReader reader = DMain.GetDataReader("select Name from T where Id > 3 order by Id"))
            {
                while (reader.Read())
                {
                    names.Add(reader["Name"]);
                }
            }
            // Only Ids 4 and 5 pass Id > 3.
            Assert.Equal(new Object[] { "d", "e" }, names);
        }

        [Fact]
        public void Run_Commits_AndRollsBackWholeStatementOnFailure()
        {
            Assert.True(DMain.Run("insert into T(Name) values('f')"));
            Assert.False(DMain.Run("insert into T(Name) values('g'); insert into NoTableRun values(1)"));
            // Five seeded rows plus 'f' make 6, so 'g' was not kept even though its statement came
            // before the failing one.
            Assert.Equal(6L, DMain.GetScalar("select count(*) from T"));
            Assert.Contains("no such table: NoTableRunSQL:insert into T(Name) values('g')", TestLog.ErrorLog());
        }

        [Fact]
        public void RunInsert_ReturnsNewIds_AndMinusOneOnFailure()
        {
            // The seeded rows hold Ids 1 to 5, so the next inserts get 6 and then 7.
            Assert.Equal(6, DMain.RunInsert("insert into T(Name) values('f')"));
            Assert.Equal(7, DMain.RunInsert("insert into T(Name) values('g')"));
            Assert.Equal(-1, DMain.RunInsert("insert into NoTableInsert values(1)"));
        }

        [Fact]
        public void RunUpdate_ChangesRow_AndFalseOnFailure()
        {
            Assert.True(DMain.RunUpdate("update T set Name = 'x' where Id = 2"));
            Assert.Equal("x", DMain.GetScalar("select Name from T where Id = 2"));
            Assert.False(DMain.RunUpdate("update NoTableUpdate set Name = 'x'"));
        }

        [Fact]
        public void GetByPager_ReturnsMiddlePage_AndNullWithZeroCountOnFailure()
        {
            Int32 recordCount = 0;
            // Page 2 of size 2 skips a and b; recordCount counts all five rows, not just the page.
            Assert.Equal(new Object[] { "c", "d" }, Names(DMain.GetByPager("select Name from T order by Id", 2, 2, ref recordCount)));
            Assert.Equal(5, recordCount);

            Assert.Null(DMain.GetByPager("select * from NoTablePager", 2, 2, ref recordCount));
            // recordCount held 5 from the first call, so 0 here shows the failure path resets it.
            Assert.Equal(0, recordCount);
            Assert.Contains("no such table: NoTablePager", TestLog.ErrorLog());
        }
    }

    public class DSqlLoggerTests
    {
        /// <summary>
        /// The doubled quote checks that the statement reaches the log table with its text
        /// unchanged, since Count compares it exactly through a parameter.
        /// </summary>
        private const String Quoted = "select 'it''s'";

        public DSqlLoggerTests()
        {
            TestLog.Execute(TestLog.Schema);
            // Flushing here empties the queue, so the batch count in the tests starts from zero.
            DSqlLogger.GetInstance().Flush();
        }

        [Fact]
        public void Statements_ReachLogTable_AtTenQueuedAndOnFlush()
        {
            // Counts are taken relative to this value, so rows already in the log table don't
            // matter.
            Int64 before = TestLog.Count(Quoted);
            for (Int32 i = 0; i < 9; i++)
            {
                DMain.GetScalar(Quoted);
            }
            Assert.Equal(before, TestLog.Count(Quoted));
            DMain.GetScalar(Quoted);
            // The tenth queued statement sends all ten at once.
            Assert.Equal(before + 10, TestLog.Count(Quoted));
            DMain.GetScalar(Quoted);
            DSqlLogger.GetInstance().Flush();
            Assert.Equal(before + 11, TestLog.Count(Quoted));

            // Statements logged on other threads while a flush runs are neither dropped nor lost.
            before = TestLog.Count("select 'parallel'");
            // 400 concurrent calls must produce exactly 400 rows after one final flush.
            Parallel.For(0, 400, i => DMain.GetScalar("select 'parallel'"));
            DSqlLogger.GetInstance().Flush();
            Assert.Equal(before + 400, TestLog.Count("select 'parallel'"));
        }

        [Fact]
        public void FailedFlush_LogsErrorAndKeepsQueue_ForLaterFlush()
        {
            String path = Path.GetFullPath("testlog.db");
            File.Delete(path);
            // A directory with the database file's name makes the flush fail to open the log
            // database.
            Directory.CreateDirectory(path);
            DMain.GetScalar("select 'kept'");
            DSqlLogger.GetInstance().Flush();
            // The directory is removed so the schema run below can create the file again.
            Directory.Delete(path);
            Assert.Contains("unable to open database file", TestLog.ErrorLog());
            // The one queued entry survives the failed flush.
            Assert.Single(DSqlLogger.GetInstance().GetSqlEntitiesInstance());

            TestLog.Execute(TestLog.Schema);
            DSqlLogger.GetInstance().Flush();
            Assert.Empty(DSqlLogger.GetInstance().GetSqlEntitiesInstance());
            // Exactly one, because the database file was recreated empty and only the kept entry
            // was flushed into it.
            Assert.Equal(1, TestLog.Count("select 'kept'"));
        }
    }

    /// <summary>
    /// The log database that the test settings name, and the error log.
    /// </summary>
    internal static class TestLog
    {
        /// <summary>
        /// Read once, from the same Log.sql file the example applies.
        /// </summary>
        public static readonly String Schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.sql"));
        /// <summary>
        /// Same folder and name that Log.Write appends to.
        /// </summary>
        private static readonly String ErrorLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");

        /// <summary>
        /// Each run starts with an empty error log, so no entry of an earlier run is found.
        /// </summary>
        static TestLog()
        {
            // Runs once before TestLog's first use.
            File.Delete(ErrorLogPath);
        }

        public static void Execute(String sql)
        {
            // Each call opens and disposes its own connection, independent of DMain's.
            using (SQLiteConnection connection = new SQLiteConnection(Config.GetLogConnectionString()))
            {
                connection.Open();
                new SQLiteCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static Int64 Count(String command)
        {
            using (SQLiteConnection connection = new SQLiteConnection(Config.GetLogConnectionString()))
            {
                connection.Open();
                SQLiteCommand cmd = new SQLiteCommand("select count(*) from [Log] where Command = @command", connection);
                cmd.Parameters.AddWithValue("@command", command);
                // SQLite gives count(*) as Int64, hence the cast.
                return (Int64)cmd.ExecuteScalar();
            }
        }

        public static String ErrorLog()
        {
            // Throws if nothing has been logged yet, since the file was deleted at startup.
            return File.ReadAllText(ErrorLogPath);
        }
    }
}
