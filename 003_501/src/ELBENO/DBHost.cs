using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ELBENO
{
    /// <summary>
    /// Datenstruktur für die Zuordnung eines Datenbank-Serverzugriffes zu einer für die uns verwendeten Logik 
    /// </summary>
    public class DBHost
    {
        /// <summary>
        /// Stores both values as given, without checks.
        /// </summary>
        public DBHost(string hostName, string connectionString)
        {
            this.hostName = hostName;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Leaves hostName and connectionString null until set.
        /// </summary>
        public DBHost()
        {
        }

        public string hostName { get; set; }

        public string connectionString { get; set; }

        /// <summary>
        /// Search for struct with key in list
        /// </summary>
        /// <param name="dbHostList">List to search in</param>
        /// <param name="hostName">Searched key</param>
        /// <returns>Item if found, default otherwise</returns>
        public static DBHost findInList(List<DBHost> dbHostList, String hostName)
        {
            // Exact, case-sensitive match on hostName; first match wins, null when none is found.
            return dbHostList.Find(host => host.hostName == hostName);
        }
    }
}
