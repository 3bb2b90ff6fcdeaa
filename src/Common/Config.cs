using System;
using System.Configuration;

namespace PRIDEZO.Common
{
    /// <summary>
    /// Reads the settings of the program's config file.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// The data database, appSettings "ConnectionString".
        /// </summary>
        public static String GetConnectionString()
        {
            return ConfigurationManager.AppSettings["ConnectionString"];
        }

        /// <summary>
        /// The log database, appSettings "LogConnectionString".
        /// </summary>
        public static String GetLogConnectionString()
        {
            return ConfigurationManager.AppSettings["LogConnectionString"];
        }
    }
}
