// Stand-in for the DBUtility.Data library, which can't be had here: only the members that PRIDEZO.DAL calls.
using System;
using System.Collections;
using System.Data;

namespace DBUtility.Data
{
    /// <summary>
    /// A statement about to run, as OnRunSql reports it.
    /// </summary>
    public class SqlEntity
    {
        public String Command { get; set; }
        public String Params { get; set; }
        public bool IsStoredProcedure { get; set; }
    }

    /// <summary>
    /// Raised just before each statement runs.
    /// </summary>
    public delegate void OnRunSqlHandler(SqlEntity sqlEntity);

    /// <summary>
    /// One access object holds one connection, opened at its first use and kept open until Close.
    /// </summary>
    public interface ICommonAccess
    {
        event OnRunSqlHandler OnRunSql;
        String CommandString { get; set; }
        bool IsStoredProcedure { get; set; }
        Hashtable CommandParams { get; set; }
        DataTable GetDataTable();
        Object GetScalar();
        IDataReader GetDataReader();
        DataSet GetDataSet();
        void RunSql();
        void BeginTrans();
        void CommitTrans();
        void RollbackTrans();
        void Close();
    }
}
