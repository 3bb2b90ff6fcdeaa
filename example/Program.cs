/*
 * Runs each DMain operation once against a Person table and prints its result, then flushes the
 * statement logger and prints how many rows the log table holds. The schema in Log.sql is applied
 * to the log database first, over a separate connection, so the statements DMain issues afterwards
 * have a table to land in.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using PRIDEZO.Common;
using PRIDEZO.DAL;

namespace Example
{
    /// <summary>
    /// The library's short example: each DMain job once, then the statement log.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // The log connection is opened and disposed here and again at the end, apart from any
            // connection DMain uses.
            using (SQLiteConnection log = new SQLiteConnection(Config.GetLogConnectionString()))
            {
                log.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.sql")), log).ExecuteNonQuery();
            }

            // Dropping the table first lets the example run repeatedly from the same state.
            DMain.Run("drop table if exists Person");
            Console.WriteLine("Run create: " + DMain.Run("create table Person(Id integer primary key, Name text, Age integer)"));
            // On the freshly created table the three ids print as 1, 2 and 3.
            Console.WriteLine("RunInsert ids: " + DMain.RunInsert("insert into Person(Name, Age) values('Ann', 30)")
                + ", " + DMain.RunInsert("insert into Person(Name, Age) values('Bob', 41)")
                + ", " + DMain.RunInsert("insert into Person(Name, Age) values('Cid', 25)"));
            Console.WriteLine("RunUpdate: " + DMain.RunUpdate("update Person set Age = 31 where Name = 'Ann'"));
            Console.WriteLine("Get:");
            foreach (DataRow row in DMain.Get("select * from Person order by Id").Rows)
            {
                Console.WriteLine("  " + String.Join(", ", row.ItemArray));
            }
            Console.WriteLine("GetScalar count: " + DMain.GetScalar("select count(*) from Person"));
            Console.WriteLine("GetDataReader:");
            // After the update, only Ann (31) and Bob (41) match Age > 30.
            using (IDataReader reader = DMain.GetDataReader("select Name from Person where Age > 30 order by Id"))
            {
                while (reader.Read())
                {
                    Console.WriteLine("  " + reader["Name"]);
                }
            }
            Int32 recordCount = 0;
            Console.WriteLine("GetByPager page 2, size 2:");
            // With three rows, page 2 of size 2 skips Ann and Bob and holds only Cid, while
            // recordCount is set to 3.
            foreach (DataRow row in DMain.GetByPager("select * from Person order by Id", 2, 2, ref recordCount).Rows)
            {
                Console.WriteLine("  " + String.Join(", ", row.ItemArray));
            }
            Console.WriteLine("RecordCount: " + recordCount);
            // The failing statement prints False instead of throwing, and its error goes to
            // Log.txt.
            Console.WriteLine("Run of a mistaken statement: " + DMain.Run("insert into NoSuchTable values(1)"));

            // Flush writes whatever statements are still queued, so the count below includes them.
            DSqlLogger.GetInstance().Flush();
            using (SQLiteConnection log = new SQLiteConnection(Config.GetLogConnectionString()))
            {
                log.Open();
                Console.WriteLine("[Log] rows: " + new SQLiteCommand("select count(*) from [Log]", log).ExecuteScalar());
            }
        }
    }
}
