// Stand-in for the DBUtility.Data library, which can't be had here: only the members that PRIDEZO.DAL calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace DBUtility.Data
{
    /// <summary>
    /// ICommonAccess over System.Data.SQLite.
    /// </summary>
    public class SQLiteAccess : ICommonAccess
    {
        /// <summary>
        /// SQLite has no stored procedures: Pager runs as plain SQL over @sql and returns the
        /// procedure's three tables, the empty cursor added first, then the page and the counts.
        /// </summary>
        private const String PagerSql =
            "select * from ({0}) limit @pagesize offset (@currentpage - 1) * @pagesize;" +
            "select count(*) as recordcount, (count(*) + @pagesize - 1) / @pagesize as pagecount from ({0})";

        private readonly SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public event OnRunSqlHandler OnRunSql;
        public String CommandString { get; set; }
        public bool IsStoredProcedure { get; set; }
        public Hashtable CommandParams { get; set; }

        public SQLiteAccess(String connectionString)
        {
            connection = new SQLiteConnection(connectionString);
        }

        /// <summary>
        /// Reports the statement, opens the connection at its first use and binds CommandParams.
        /// </summary>
        private SQLiteCommand CreateCommand(String text)
        {
            SQLiteCommand cmd = connection.CreateCommand();
            cmd.CommandText = text;
            List<String> pairs = new List<String>();
            if (CommandParams != null)
            {
                foreach (DictionaryEntry p in CommandParams)
                {
                    pairs.Add(p.Key + "=" + p.Value);
                    cmd.Parameters.AddWithValue((String)p.Key, p.Value ?? DBNull.Value);
                }
            }
            if (OnRunSql != null)
            {
                OnRunSql(new SqlEntity { Command = CommandString, Params = String.Join(",", pairs), IsStoredProcedure = IsStoredProcedure });
            }
            Open();
            cmd.Transaction = transaction;
            return cmd;
        }

        private void Open()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        public DataTable GetDataTable()
        {
            DataTable dt = new DataTable();
            new SQLiteDataAdapter(CreateCommand(CommandString)).Fill(dt);
            return dt;
        }

        public Object GetScalar()
        {
            return CreateCommand(CommandString).ExecuteScalar();
        }

        /// <summary>
        /// The reader closes the connection when the caller closes it.
        /// </summary>
        public IDataReader GetDataReader()
        {
            return CreateCommand(CommandString).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public DataSet GetDataSet()
        {
            DataSet ds = new DataSet();
            String text = CommandString;
            if (IsStoredProcedure && CommandString == "Pager")
            {
                ds.Tables.Add("cursor");
                text = String.Format(PagerSql, CommandParams["@sql"]);
            }
            new SQLiteDataAdapter(CreateCommand(text)).Fill(ds);
            return ds;
        }

        public void RunSql()
        {
            CreateCommand(CommandString).ExecuteNonQuery();
        }

        public void BeginTrans()
        {
            Open();
            transaction = connection.BeginTransaction();
        }

        public void CommitTrans()
        {
            transaction.Commit();
            transaction = null;
        }

        /// <summary>
        /// Does nothing when no transaction is open.
        /// </summary>
        public void RollbackTrans()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        public void Close()
        {
            connection.Close();
        }
    }
}
