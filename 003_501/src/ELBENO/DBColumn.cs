using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ELBENO
{
    /// <summary>
    /// Use to store database column information
    /// </summary>
    public class DBColumn
    {
        public string columnName { get; set; }

        public ColumnType columnType { get; set; }
        public string columnTypeStr { get; set; }
        public bool isKeyColumn { get; set; }
        public int charSize { get; set; }

        /// <summary>
        /// Construct a column with a name
        /// </summary>
        /// <param name="columnName">name of the column</param>
        public DBColumn(String columnName)
        {
            // columnType is not set here, so it stays at its default, Int.
            this.columnName = columnName;
            this.isKeyColumn = false;
            this.columnTypeStr = "";
            this.charSize = 0;
        }

        /// <summary>
        /// Search for column in list
        /// </summary>
        /// <param name="dbColumnList">List to search in</param>
        /// <param name="columnName">Searched key</param>
        /// <returns>Item if found, default otherwise</returns>
        public static DBColumn findInList(List<DBColumn> dbColumnList, String columnName)
        {
            // Exact, case-sensitive match; the first match wins if names repeat, and null is
            // returned when none is found.
            return dbColumnList.Find(column => column.columnName == columnName);
        }
    }
}
