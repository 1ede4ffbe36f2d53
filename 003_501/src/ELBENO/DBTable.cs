using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ELBENO
{
    /// <summary>
    /// Datengruktur zur Zusammenfassung der Tabellen-Spalten in einem Datenbankzugriff
    /// </summary>
    public class DBTable
    {
        public DBTable()
        {
            columnsInitialized = false;
        }

        public string tableName { get; set; }

        /// <summary>
        /// addColumn never sets this, nor any column's isKeyColumn.
        /// </summary>
        public DBColumn keyColumn { get; set; }
 
        List<DBColumn> dbColumnsList = new List<DBColumn>();

        public bool columnsInitialized { get; set; }

        /// <summary>
        /// Adds a column to the table structure
        /// </summary>
        /// <param name="columnName">Name of the column</param>
        /// <returns>Underlying internal object for refinement</returns>
        public DBColumn addColumn(String columnName)
        {
            DBColumn column = new DBColumn(columnName);
            // Duplicates are not rejected; lookups by name then return the first one added.
            dbColumnsList.Add(column);
            return column;
        }

        public void clearColumns()
        {
            dbColumnsList.Clear();
        }


        /// <summary>
        /// Unlike clearColumns, also resets columnsInitialized; keyColumn is kept by both.
        /// </summary>
        public void clear()
        {
            clearColumns();
            columnsInitialized = false;
        }
        /// <summary>
        /// Retrieve number of columns added to the structure
        /// </summary>
        /// <returns>Number of added columns</returns>
        public int getColumnCount()
        {
            return dbColumnsList.Count;
        }

        /// <summary>
        /// Checks if the table Structure includes a certain column
        /// </summary>
        /// <param name="columnName">Search column</param>
        /// <returns></returns>
        public bool Contains(String columnName)
        {
            return DBColumn.findInList(dbColumnsList, columnName) != null;
        }


        public static DBTable findInList(List<DBTable> dbTableList, String tableName)
        {
            // Exact, case-sensitive match on tableName; null when none is found.
            return dbTableList.Find(table => table.tableName == tableName);
        }

        public List<DBColumn> getColumnsList()
        {
            // Returns the internal list itself, so changes by the caller alter this table.
            return dbColumnsList;
        }

    }
}
