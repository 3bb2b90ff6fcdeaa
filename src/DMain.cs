/*
 * Wraps the database access layer in static one-shot calls: each method gets a fresh ICommonAccess
 * from GetObj, sets its command text, runs one kind of query and closes it, so no connection
 * outlives a call except the reader handed back by GetDataReader. GetObj points each access object
 * at the SQLite connection string from Config and hooks its OnRunSql event to the DSqlLogger
 * singleton. Errors are written to Log and turned into a sentinel: null for tables, scalars and
 * readers, false for Run and RunUpdate, -1 for RunInsert, and null with RecordCount 0 for
 * GetByPager.
 */
using System;
using DBUtility.Data;
using System.Data;
using PRIDEZO.Common;

namespace PRIDEZO.DAL
{
    public class DMain
    {
        public DMain()
        {
        }

        /// <summary>
        /// 获取默认的访问数据库的实例对象
        /// </summary>
        /// <returns></returns>
        public static ICommonAccess GetObj()
        {
            // Every method below obtains its access object here, so the OnRunSql hook is attached
            // before any command text is set or run.
            ICommonAccess ica = DataFactory.GetInstance
                (DataProvider.SQLite, Config.GetConnectionString());
            ica.OnRunSql += new OnRunSqlHandler(ica_OnRunSql);
            return ica;
        }

        private static void ica_OnRunSql(SqlEntity sqlEntity)
        {
            // Hands the SqlEntity to the shared logger, which only queues it; the write to the log
            // database happens later, in batches.
            DSqlLogger.GetInstance().Add(sqlEntity);
        }

        /// <summary>
        /// 用于执行返回Datatable的Sql语句
        /// </summary>
        /// <param name="SQL">将要执行的Sql语句</param>
        /// <returns>DataTable</returns>
        public static DataTable Get(String SQL)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = SQL;
            try
            {
                return ica.GetDataTable();
            }
            catch (Exception ex)
            {
                Log.WriteLog(SQL, ex);
                // The exception is not rethrown, so callers must treat null as a failed query.
                return null;
            }
            finally
            {
                // The finally close runs on both the success and the error path, so the connection
                // is released either way.
                ica.Close();
            }
        }


        /// <summary>
        /// 执行返回一个值的Sql语句
        /// </summary>
        /// <param name="sql">将要执行的Sql语句</param>
        /// <returns>Object</returns>
        public static Object GetScalar(string sql)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = sql;
            Object o = null;
            try
            {
                o = ica.GetScalar();
            }
            catch (Exception ex)
            {
                PRIDEZO.Common.Log.WriteLog(ex, "SQL:" + sql);
                return null;
            }
            finally
            {
                ica.Close();
            }
            // Returned after finally has closed the access object; the value was read before the
            // close.
            return o;
        }

        /// <summary>
        /// 执行用于获取可读数据流的Sql语句
        /// </summary>
        /// <param name="sql">将要执行的Sql语句</param>
        /// <returns>IDataReader</returns>
        public static IDataReader GetDataReader(string sql)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = sql;
            IDataReader reader = null;
            try
            {
                reader = ica.GetDataReader();
            }
            catch (Exception ex)
            {
                PRIDEZO.Common.Log.WriteLog(ex, "SQL:" + sql);
                // Closed only on failure: the returned reader closes the connection when the
                // caller closes it.
                ica.Close();
                return null;
            }
            // The caller owns this reader and must close it; null means the query failed and was
            // logged.
            return reader;
        }

        /// <summary>
        /// 运行SQL语句
        /// </summary>
        /// <param name="SQL">将要运行的SQL语句</param>
        /// <returns>bool</returns>
        public static bool Run(String SQL)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = SQL;
            try
            {
                // The single statement runs inside a transaction so a failure is rolled back,
                // unlike RunUpdate, which calls RunSql without one.
                ica.BeginTrans();
                ica.RunSql();
                ica.CommitTrans();
                return true;
            }
            catch (Exception ex)
            {
                // Rollback comes before logging, and the log call is given only the exception
                // message plus the SQL, not the exception object.
                ica.RollbackTrans();
                PRIDEZO.Common.Log.WriteLog(ex.Message + "SQL:" + SQL);
                return false;
            }
            finally
            {
                ica.Close();
            }
        }

        /// <summary>
        /// 用于执行Insert语句，执行完后返回主键值
        /// </summary>
        /// <param name="SQL">将要运行的Insert语句</param>
        /// <returns>int</returns>
        public static int RunInsert(String SQL)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = SQL;
            try
            {
                ica.RunSql();
                // SQLite's last_insert_rowid() is per connection, so it must run on this same
                // access object before Close; e.g. an insert creating row 42 yields a scalar whose
                // string "42" parses to 42.
                ica.CommandString = "select last_insert_rowid()";
                return Int32.Parse(ica.GetScalar().ToString());
            }
            catch (Exception ex)
            {
                PRIDEZO.Common.Log.WriteLog(SQL, ex);
                // -1 is the failure value for any error, including a null scalar, whose ToString
                // call throws and lands here.
                return -1;
            }
            finally
            {
                ica.Close();
            }
        }

        /// <summary>
        /// 执行Update语句
        /// </summary>
        /// <param name="SQL">将要执行的Update语句</param>
        /// <returns></returns>
        public static bool RunUpdate(String SQL)
        {
            ICommonAccess ica = GetObj();
            ica.CommandString = SQL;
            try
            {
                // The result is true whenever RunSql does not throw, whatever the number of rows
                // affected.
                ica.RunSql();
                return true;
            }
            catch (Exception ex)
            {
                PRIDEZO.Common.Log.WriteLog(SQL, ex);
                return false;
            }
            finally
            {
                ica.Close();
            }
        }

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="sql">要执行sql命令</param>
        /// <param name="PageSize">每页数据量</param>
        /// <param name="CurrentPageIndex">当前页码</param>
        /// <param name="RecordCount">总数据量</param>
        /// <returns>DataTable</returns>
        public static DataTable GetByPager(string sql, int PageSize,
            int CurrentPageIndex, ref int RecordCount)
        {
            ICommonAccess ica = GetObj();

            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            try
            {
                // Calls the stored procedure named Pager with the caller's SQL and paging values;
                // @recordcount and @pagecount are added with null values.
                ica.IsStoredProcedure = true;
                ica.CommandString = "Pager";
                ht.Add("@sql", sql);
                ht.Add("@currentpage", CurrentPageIndex);
                ht.Add("@pagesize", PageSize);
                ht.Add("@recordcount", null);
                ht.Add("@pagecount", null);
                ica.CommandParams = ht;
            }
            catch (Exception ex)
            {
                // A setup error is only logged; execution still goes on to the query below.
                PRIDEZO.Common.Log.WriteLog(sql, ht, ex);
            }

            try
            {
                DataSet ds = ica.GetDataSet();
                // Results are read by position: the first row of the third table supplies
                // recordcount and the second table is the page, so the procedure must return at
                // least three tables in that order.
                RecordCount = Int32.Parse(ds.Tables[2].Rows[0]["recordcount"].ToString());
                return ds.Tables[1];
            }
            catch (Exception ex)
            {
                try
                {
                    // The logging call is guarded on its own so an error while logging cannot
                    // replace the sentinel return.
                    PRIDEZO.Common.Log.WriteLog(sql, ht, ex);
                }
                catch
                {
                }
                // Set to 0 so the ref value does not keep the caller's old count alongside a null
                // table.
                RecordCount = 0;
                return null;
            }
            finally
            {
                ica.Close();
            }
        }
    }
}
