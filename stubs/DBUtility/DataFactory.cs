// Stand-in for the DBUtility.Data library, which can't be had here: only the members that PRIDEZO.DAL calls.
using System;

namespace DBUtility.Data
{
    public enum DataProvider
    {
        SQLite
    }

    public class DataFactory
    {
        /// <summary>
        /// Returns the access object for the given provider on that connection string.
        /// </summary>
        public static ICommonAccess GetInstance(DataProvider provider, String connectionString)
        {
            return new SQLiteAccess(connectionString);
        }
    }
}
