/*
 * Copies a table from an external SQL Server database into a local one, both its column layout and
 * its rows. syncAll opens the external connection and reads the table's columns and single primary
 * key through initColumns. It then creates the local table or alters its columns to match. After
 * that it walks the keys in ordered batches and calls tableCmd once per key to insert, update or
 * delete one local row. Failures are raised as InvalidSQLException carrying an ErrorCode, which
 * getExceptionErrorCode turns back into the returned code. tableCmd refuses a DBTable until
 * initColumns has set columnsInitialized, and every statement is built as SQL text with values
 * made into literals by buildValStr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace ELBENO
{
    /// <summary>
    /// Ausnahme für Fehler beim SQL-Datenbankzugriff und bei der Synchronisation
    /// </summary>
    public class InvalidSQLException : System.InvalidOperationException
    {
        /// <summary>
        /// Code that callers read back through getExceptionErrorCode, so that a caught exception
        /// becomes the ErrorCode they return.
        /// </summary>
        public ErrorCode err;

        public InvalidSQLException(string str, ErrorCode err)
            : base(str)
        {
            this.err = err;
            // Every construction writes a console line, even if the exception is later caught.
            // Because this runs before the throw, the logged text has the message but no stack
            // trace.
            Console.Out.WriteLine(DateTime.Now + " " + err + " " + ToString());
        }
    }

    /// <summary>
    /// Klasse zur vereinfachung der Datenbank-Synchronisation und den dafür notwendigen SQL-Datenbankzugriffen
    /// </summary>
    /// 
    public class SQLAccess
    {
        public static void checkConnectionString(string connectionString)
        {
            // Only an empty string is rejected here; a null string fails at Length with a
            // NullReferenceException instead.
            if (connectionString.Length == 0)
            {
                throw new InvalidSQLException("Invalid connection string, length 0", ErrorCode.SQL_INVALID_CONNECTION_STRING);
            }
        }

        public static SqlConnection openConnection(string connectionString)
        {
            string dummyStr;
            // Discards the error text; the caller only sees a null connection on failure.
            return openConnection(connectionString, out dummyStr);
        }

        public static SqlConnection openConnectionWithException(string connectionString)
        {
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            // Open throws on any failure; the caller owns the open connection and must close it.
            sqlConnection.Open();
            return sqlConnection;
        }

        public static SqlConnection openConnection(string connectionString, out string exceptionStr)
        {
            SqlConnection sqlConnection = null;

            exceptionStr = "";
            // Any exception is logged together with the connection string and returned as text, so
            // a failed open gives null rather than throwing.
            try
            {
                sqlConnection = openConnectionWithException(connectionString);
            }
            catch (System.Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " " + connectionString + "\n" + e);
                exceptionStr = e.ToString();
                sqlConnection = null;
            }
            return sqlConnection;
        }

        public static SqlConnection closeConnection(SqlConnection connection)
        {
            try
            {
                // Null is returned in every branch (already null, closed, or Close threw), so
                // callers can assign the result to clear their own variable.
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " closeConnection " + e);
                connection = null;
            }
            return connection;
        }

        public static string checkConnection(string connectionStr)
        {
            string exceptStr = "";
            // Opens and at once closes a test connection; the result is empty on success and the
            // exception text on failure.
            SqlConnection connection = openConnection(connectionStr, out exceptStr);
            if (connection != null)
            {
                exceptStr = "";
            }
            closeConnection(connection);
            return exceptStr;
        }

        public static void initColumns(DBTable table,
                                        SqlConnection connection)
        {
            // Forces a single primary key, so a table without one makes initColumns throw
            // SQL_MORE_PRIMARY_KEYS.
            initColumns(table, connection, true);
        }

        public static void initColumns(DBTable table,
                                        SqlConnection connection,
                                        bool forceKeyColumn)
        {
            // GetSchema returns no rows for a table that does not exist, so a missing table also
            // ends up as SQL_NO_COLUMNS below.
            List<string> stringList = getColumns(table.tableName, connection);
            DBColumn column;
            string str;

            if (stringList.Count == 0)
            {
                throw new InvalidSQLException("No columns defined in table " + table.tableName, ErrorCode.SQL_NO_COLUMNS);
            }

            // Old columns are dropped only once the schema is known to have columns, so the empty
            // case leaves the table object as it was.
            table.clearColumns();

            foreach (string s in stringList)
            {
                column = table.addColumn(s);
                // Each column costs one or two more schema queries: one for its type name and, for
                // character types, one for its size.
                column.columnTypeStr = getColumnTypeStr(table.tableName, column.columnName, connection);
                column.columnType = getColumnType(column.columnTypeStr);
                if (column.columnType == ColumnType.String)
                {
                    column.charSize = getColumnCharSize(table.tableName, column.columnName, connection);
                }
            }
            // Null means either no primary key or a key spread over several columns; with
            // forceKeyColumn false both are accepted and no key is marked.
            str = getKeyColumn(table.tableName, connection);
            if (str == null)
            {
                if (forceKeyColumn)
                {
                    throw new InvalidSQLException("No or more than one primary key defined in table " + table.tableName, ErrorCode.SQL_MORE_PRIMARY_KEYS);
                }
            }

            if (str != null)
            {
                // The key is looked up among the columns just added, so keyColumn refers to an
                // object in this table's own list.
                table.keyColumn = DBColumn.findInList(table.getColumnsList(), str);
                table.keyColumn.isKeyColumn = true;
            }
            // tableCmd checks this flag before it builds any statement.
            table.columnsInitialized = true;
        }

        public static void nonQuery(string queryStr,
                                        SqlConnection connection,
                                        bool ignoreAnswer,
                                        Int32 timeout = -1)
        {
            SqlCommand sqlCommand = new SqlCommand(queryStr, connection);
            // A negative timeout keeps the SqlCommand default of 30 seconds.
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            // ExecuteNonQuery returns -1 for statements such as CREATE TABLE or ALTER TABLE, so
            // those must be run with ignoreAnswer true or they fail the check below.
            Int32 retVal = sqlCommand.ExecuteNonQuery();
            if (!ignoreAnswer && retVal < 1)
            {
                throw new InvalidSQLException(" Error with " + queryStr, ErrorCode.SQL_SQL_EXCEPTION);
            }
        }

        public static ErrorCode nonQueryRet(string queryStr,
                                        SqlConnection connection,
                                        bool ignoreAnswer,
                                        Int32 timeout = -1
        )
        {
            // Every exception, including the InvalidSQLException for zero affected rows, is logged
            // and collapsed to SQL_SQL_EXCEPTION.
            try
            {
                nonQuery(queryStr, connection, ignoreAnswer, timeout);
                return ErrorCode.SQL_OK;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(DateTime.Now + " " + queryStr + " " + e);
                return ErrorCode.SQL_SQL_EXCEPTION;
            }
        }

        public static SqlDataReader answerQuery(string queryStr,
                                        SqlConnection connection,
                                        Int32 timeout = -1)
        {
            SqlCommand sqlCommand = new SqlCommand(queryStr, connection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }

            // The caller owns the reader and must close it before running another command on the
            // same connection.
            return sqlCommand.ExecuteReader();
        }

        public static string buildCreateTypeStr(ColumnType type)
        {
            switch (type)
            {
                case ColumnType.Int:
                    return "int";

                case ColumnType.String:
                    // Strings without a known size from the schema get a fixed width of 20
                    // characters.
                    return "nchar(20)";

                case ColumnType.DateTime:
                    return "datetime";

                case ColumnType.Float:
                    return "float";

                case ColumnType.Real:
                    return "real";

                case ColumnType.Bool:
                    return "bit";

                default:
                    // Only reached for a byte value outside the defined enum members.
                    return "unknown";
            }
        }

        public static string buildCreateTypeStr(DBColumn column)
        {
            ColumnType type = column.columnType;
            // Uses the schema type name with its real size when initColumns supplied one. For
            // example, nvarchar with charSize 50 gives nvarchar(50), and charSize -1, which the
            // schema reports for max types, gives nvarchar(max).
            if ((type == ColumnType.String) && (column.columnTypeStr != null) && (column.columnTypeStr.Length > 0) && (column.charSize > 0 || column.charSize == -1))
            {
                return column.columnTypeStr + "(" + (column.charSize > 0 ? column.charSize.ToString() : "max") + ")";
            }
            else
            {
                // Columns made by buildTableStructure have an empty columnTypeStr and land here,
                // so a String column becomes nchar(20).
                return buildCreateTypeStr(type);
            }
        }

        public static void alterColumn(string tableName,
            DBColumn column,
            SyncCmd cmd,
            SqlConnection connection
, Int32 timeout = -1
        )
        {
            string queryStr = "ALTER TABLE " + tableName;
            // Non-string columns use the type name read from the schema as it is, so this expects
            // columns that initColumns filled.
            string typeStr = column.columnType == ColumnType.String ? buildCreateTypeStr(column) : column.columnTypeStr;  // text with its size
            // A SyncCmd other than these three leaves the bare ALTER TABLE text, which the server
            // rejects.
            switch (cmd)
            {
                case SyncCmd.AddedDataSet:
                    queryStr += " ADD " + column.columnName + " " + typeStr;
                    break;

                case SyncCmd.RemovedDataSet:
                    queryStr += " DROP COLUMN " + column.columnName;
                    break;

                case SyncCmd.ModifiedDataSet:
                    queryStr += " ALTER COLUMN " + column.columnName + " " + typeStr;
                    break;
            }

            SqlCommand sqlCommand = new SqlCommand(queryStr, connection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            // No result is checked; failures arrive as exceptions from ExecuteNonQuery.
            sqlCommand.ExecuteNonQuery();
        }

        public static bool checkTableAvailable(DBTable table, SqlConnection connection)
        {
            // List.Contains compares exactly, so the table name must match the schema's spelling
            // and case.
            return getTables(connection).Contains(table.tableName);
        }

        public static ErrorCode createTable(DBTable table, SqlConnection connection, bool identityKey = true)
        {
            // With identityKey true, the key column gets IDENTITY and the server generates its
            // values; syncAll passes false so copied key values can be inserted directly.
            string queryStr = "CREATE TABLE " + table.tableName + " (" + getCreateString(table, identityKey) + ")";
            // ignoreAnswer is true because CREATE TABLE reports -1 affected rows; server errors
            // come back as SQL_SQL_EXCEPTION instead of being thrown.
            return nonQueryRet(queryStr, connection, true, -1);
        }

        public static bool isEqualTableStructure(DBTable table, SqlConnection connection)
        {
            DBTable tempTable = new DBTable();
            tempTable.tableName = table.tableName;
            // Uses the forcing overload, so a database table without a single primary key throws
            // rather than returning false.
            initColumns(tempTable, connection);
            List<DBColumn> dbColumnList = tempTable.getColumnsList();

            // Only names are compared, not types. Each match is removed from the database list, so
            // anything left over is a column that exists only in the database. For example, a
            // definition with A,B against database columns A,B,C leaves C, and the result is
            // false.
            foreach (DBColumn column in table.getColumnsList())
            {
                DBColumn tableColumn = DBColumn.findInList(dbColumnList, column.columnName);

                if (tableColumn != null)
                {
                    dbColumnList.Remove(tableColumn);
                    continue;
                }
                return false;
            }

            if (dbColumnList.Count > 0)
            {
                return false;
            }

            return true;
        }

        public static bool compareWithConnectionColumns(DBTable table, SqlConnection connection)
        {
            return compareWithConnectionColumns(table, connection, true);
        }

        /// <summary>
        /// Changes the database table until its columns match the definition: a different type
        /// category gives ALTER COLUMN, a missing column gives ADD, and an extra database column
        /// gives DROP. The result is always true, and failures arrive as exceptions from
        /// alterColumn.
        /// </summary>
        public static bool compareWithConnectionColumns(DBTable table, SqlConnection connection, bool forceKeyColumn)
        {
            DBTable tempTable = new DBTable();
            tempTable.tableName = table.tableName;
            initColumns(tempTable, connection, forceKeyColumn);
            List<DBColumn> dbColumnList = tempTable.getColumnsList();

            foreach (DBColumn column in table.getColumnsList())
            {
                DBColumn tableColumn = DBColumn.findInList(dbColumnList, column.columnName);

                if (tableColumn != null)
                {
                    // Types are compared by ColumnType only, so nvarchar(50) against nvarchar(100)
                    // counts as equal and is left alone.
                    if (column.columnType != tableColumn.columnType)
                    {
                        alterColumn(table.tableName, column, SyncCmd.ModifiedDataSet, connection, -1);
                        Console.Out.WriteLine(DateTime.Now + " Changed Column Type for " + table.tableName + "/" + column.columnName + " to " + column.columnTypeStr);
                    }
                    // Removing the match leaves only database-only columns for the drop loop
                    // below.
                    dbColumnList.Remove(tableColumn);
                }
                else
                {
                    alterColumn(table.tableName, column, SyncCmd.AddedDataSet, connection, -1);
                }
            }

            foreach (DBColumn column in dbColumnList)
            {
                alterColumn(table.tableName, column, SyncCmd.RemovedDataSet, connection, -1);
            }
            return true;
        }

        public static List<string> getTables(SqlConnection connection)
        {
            List<string> tableNames = new List<string>();
            // The Tables collection also lists views, so only base tables are kept, and
            // sysdiagrams is skipped.
            DataTable schemaTable = connection.GetSchema("Tables");
            string tableName;
            foreach (DataRow row in schemaTable.Rows)
            {
                tableName = row["TABLE_NAME"].ToString();
                if ((tableName != "sysdiagrams") && (row["TABLE_TYPE"].ToString() == "BASE TABLE"))
                {
                    tableNames.Add(tableName);
                }
            }

            return tableNames;
        }

        public static string getKeyColumn(string tableName, SqlConnection connection)
        {
            string [] restrictions = { null, null, tableName, null };
            // The IndexColumns collection gives one row per column of each index on the table.
            DataTable schemaTable = connection.GetSchema("IndexColumns", restrictions);
            // Relies on primary key constraints carrying the usual PK_ name prefix. A key over
            // several columns yields several rows and so null.
            DataRow[] keyRows = schemaTable.Select("INDEX_NAME LIKE 'PK_%'");
            if (keyRows.Length == 1)
            {
                string tableIndexName = keyRows[0]["INDEX_NAME"].ToString();
                // In LIKE an underscore matches any single character, so this confirms the literal
                // PK_ prefix that the filter alone does not guarantee.
                if (tableIndexName.StartsWith("PK_"))
                {
                    string keyColumnName = keyRows[0]["COLUMN_NAME"].ToString();
                    return keyColumnName;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        public static string GetPrimaryKeyColumn(string tableName, SqlConnection connection, Int32 timeout = -1)
        {
            string primaryKeyColumn = "";
            try
            {
                // sp_pkeys returns one row per key column, and result column 3 is COLUMN_NAME.
                SqlCommand command = new SqlCommand("sp_pkeys", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@table_name", SqlDbType.NVarChar).Value = tableName;
                if (timeout >= 0)
                {
                    command.CommandTimeout = timeout;
                }
                using (SqlDataReader sqlResult = command.ExecuteReader())
                {
                    // Keeps the last row read, so a key over several columns gives one of its
                    // columns; a table without a key gives an empty string.
                    while (sqlResult.Read())
                    {
                        if (sqlResult.FieldCount > 3)
                        {
                            primaryKeyColumn = sqlResult[3].ToString();
                        }
                    }
                    sqlResult.Close();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as an empty string, the same as a table with
                // no key.
                Console.Out.WriteLine(DateTime.Now + " GetPrimaryKeyColumn " + tableName + " " + e);
                return "";
            }
            return primaryKeyColumn;
        }

        public static List<string> getColumns(string tableName, SqlConnection connection)
        {
            List<string> tableColumns = new List<String>();
            string[] restrictions = { null, null, tableName, null };
            // A table that does not exist yields no rows and so an empty list.
            DataTable schemaTable = connection.GetSchema("Columns", restrictions);
            foreach (DataRow row in schemaTable.Rows)
            {
                tableColumns.Add(row["COLUMN_NAME"].ToString());
            }
            return tableColumns;
        }

        public static string getColumnTypeStr(string tableName, string column, SqlConnection connection)
        {
            string[] restrictions = { null, null, tableName, column };
            DataTable schemaTable = connection.GetSchema("Columns", restrictions);
            foreach (DataRow row in schemaTable.Rows)
            {
                // The name is checked again after the server-side restriction, here by an exact
                // case-sensitive comparison.
                if (column.Equals(row["COLUMN_NAME"].ToString()))
                {
                    return row["DATA_TYPE"].ToString();
                }
            }
            // Reached when no row carries exactly this name.
            throw new InvalidSQLException("getColumnTypeStr: column " + column + " is not in table " + tableName, ErrorCode.SQL_COLUMN_NOT_IN_TABLE);
        }

        public static int getColumnCharSize(string tableName, string column, SqlConnection connection)
        {
            string[] restrictions = { null, null, tableName, column };
            DataTable schemaTable = connection.GetSchema("Columns", restrictions);
            foreach (DataRow row in schemaTable.Rows)
            {
                if (column.Equals(row["COLUMN_NAME"].ToString()))
                {
                    int charMaxLength = 0;
                    // CHARACTER_MAXIMUM_LENGTH is -1 for max types and DBNull for non-character
                    // types; DBNull converts to an empty string, TryParse fails, and the result is
                    // 0.
                    if ((row["DATA_TYPE"].ToString().Contains("char")) &&
                        (int.TryParse(row["CHARACTER_MAXIMUM_LENGTH"].ToString(), out charMaxLength)))
                    {
                        return charMaxLength;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            throw new InvalidSQLException("getColumnCharSize: column " + column + " is not in table " + tableName, ErrorCode.SQL_COLUMN_NOT_IN_TABLE);
        }

        public static ColumnType getColumnType(string typeStr)
        {
            // The substring tests run in this order and the first match wins. So varchar and nchar
            // become String, and datetime2 and smalldatetime become DateTime.
            if (typeStr.ToLower().Contains("char"))
            {
                return ColumnType.String;
            }
            if (typeStr.ToLower().Contains("datetime"))
            {
                return ColumnType.DateTime;
            }
            if (typeStr.ToLower().Contains("float"))
            {
                return ColumnType.Float;
            }
            if (typeStr.ToLower().Contains("real"))
            {
                return ColumnType.Real;
            }
            if (typeStr.ToLower().Contains("bit"))
            {
                return ColumnType.Bool;
            }
            else
            {
                // Every type not matched above falls back to Int; for example date, decimal and
                // uniqueidentifier all map to Int.
                return ColumnType.Int;
            }
        }

        /// <summary>
        ///  Convert a DateTime to a String in SQL format
        /// </summary>
        /// <param name="dt">Date to convert</param>
        /// <returns>SQL formatted string</returns>
        public static string dateToSQLDate(DateTime dt)
        {
            // Builds the yyyy-MM-ddTHH:mm:ss.fff text that SQL style 126 reads, zero-padded so
            // that month 3 gives 03 and millisecond 7 gives 007. The DateTime fields are used as
            // they are, with no time zone change.
            return String.Format("{0,4:D4}-", dt.Year)
                + String.Format("{0,2:D2}-", dt.Month)
                + String.Format("{0,2:D2}T", dt.Day)
                + String.Format("{0,2:D2}:", dt.Hour)
                + String.Format("{0,2:D2}:", dt.Minute)
                + String.Format("{0,2:D2}.", dt.Second)
                + String.Format("{0,3:D3}", dt.Millisecond);
        }

        /// <summary>
        ///  Convert a sql time to a DateTime
        /// </summary>
        /// <param name="dateTime">String in SQL time format</param>
        /// <returns>converted DateTime</returns>
        public static DateTime sqlDateToDate(String dateTime)
        {
            String[] dateComps;
            String[] timeComps;
            String[] millis;

            dateTime = dateTime.Trim();

            // Position 10 is the character after yyyy-MM-dd; a string shorter than 11 characters
            // throws ArgumentOutOfRangeException here.
            if (dateTime.ElementAt(10) != 'T')
            {
                throw new InvalidSQLException("Invalid datetime to convert " + dateTime, ErrorCode.SQL_INVALID_DATETIME);
            }
            String[] dtStr = dateTime.Split('T');
            dateComps = dtStr[0].Split('-');
            timeComps = dtStr[1].Split(':');
            // millis[0] holds the seconds and millis[1] the fraction after the point.
            millis = timeComps[2].Split('.');

            DateTime dt = new DateTime(Int32.Parse(dateComps[0]),
                Int32.Parse(dateComps[1]),
                Int32.Parse(dateComps[2]),
                Int32.Parse(timeComps[0]),
                Int32.Parse(timeComps[1]),
                Int32.Parse(millis[0])
                );

            if (millis.Length > 1)
            {
                // The fraction is read as a whole number of milliseconds, so it expects the three
                // digits that dateToSQLDate writes; .007 adds 7 ms.
                dt = dt.AddMilliseconds(Int32.Parse(millis[1]));
            }

            return dt;
        }

        public static String convertDEDateTo126Date(String deDate)
        {
            string resultStr = deDate.Trim();

            // Text already in style 126 form is returned unchanged.
            if (resultStr.ElementAt(10) == 'T')
            {
                return resultStr;
            }

            String[] resultSplittStr = resultStr.Split(' ');
            String[] datum = resultSplittStr[0].Split('.');

            try
            {

                // Reorders dd.MM.yyyy hh:mm:ss into yyyy-MM-ddThh:mm:ss. Input without a
                // space-separated time part throws IndexOutOfRangeException here, and the catch
                // passes it on unchanged.
                resultStr = datum[2] + "-" + datum[1] + "-" + datum[0] + "T" + resultSplittStr[1];
            }
            catch (System.Exception)
            {
                throw;
            }

            return resultStr;
        }

        public static String buildValStr(string val, DBColumn column)
        {
            // Turns value text into an SQL literal for the column's type, doubling single quotes
            // inside quoted text.
            switch (column.columnType)
            {
                case ColumnType.DateTime:
                    // Key values come from the caller or from the reader's ToString and may be in
                    // dd.MM.yyyy form, so they are converted. Other dates were already read as
                    // style 126 text through buildSelectColumn.
                    if (column.isKeyColumn)
                        return "CONVERT(datetime, '" + convertDEDateTo126Date(val).Replace("'", "''") + "', 126)";
                    else
                        return "CONVERT(datetime, '" + val.Trim().Replace("'", "''") + "', 126)";
                case ColumnType.Float:
                case ColumnType.Real:
                    // in SQL der Dezimalpunkt und nicht das Komma
                    return val.Trim().Replace(',', '.');
                case ColumnType.String:
                case ColumnType.Bool:
                    // Bool values from the reader are the text True or False, which SQL Server
                    // converts to bit when given as a quoted string.
                    return "'" + val.Trim().Replace("'", "''") + "'";
                default:
                    // Int and any other type are inserted as trimmed raw text.
                    return val.Trim();
            }
        }


        public static String buildSelectColumn(DBColumn column)
        {
            ColumnType type = column.columnType;
            if (type == ColumnType.DateTime)
            {
                // Reading dates as style 126 text lets the value be written back through
                // buildValStr without a culture-dependent DateTime.ToString; 25 characters hold
                // the 23-character style 126 form.
                return "CONVERT(nchar(25), [" + column.columnName + "], 126)";
            }
            else
            {
                return "[" + column.columnName + "]";
            }
        }

        public static String buildUpdateColumn(String val, DBColumn column)
        {
            // Gives text such as [Name] = 'x' for a SET list.
            return "[" + column.columnName + "] = " + buildValStr(val, column);
        }


        public static ErrorCode tableCmd(SyncCmd cmd,
            String extConnectionString,
            String localConnectionString,
            SqlConnection localConnection,
            DBTable table,
            String rowKey
        )
        {
            SqlConnection extConnection = null;
            ErrorCode err = ErrorCode.SQL_ERROR;

            try
            {
                // Identical connection strings would copy a table onto itself, so this is refused
                // with SQL_LOCAL_SYNC.
                if (localConnectionString.Equals(extConnectionString))
                {
                    throw new InvalidSQLException("Local sync makes no sense", ErrorCode.SQL_LOCAL_SYNC);
                }
                checkConnectionString(extConnectionString);
                // A failed open is reported as SQL_NO_SQL_CONNECTION, not thrown; any other
                // failure is rethrown after the finally block closes the connection.
                extConnection = openConnection(extConnectionString);
                if (extConnection == null)
                {
                    Console.Out.WriteLine(DateTime.Now + " Could not open " + extConnectionString);
                    return ErrorCode.SQL_NO_SQL_CONNECTION;
                }
                // Delegates with the default command timeout.
                err = tableCmd(cmd, extConnection, localConnection, table, rowKey);
            }
            catch (Exception e)
            {
                err = getExceptionErrorCode(e, err);
                throw;
            }
            finally
            {
                if (extConnection != null)
                {
                    extConnection.Close();
                }
            }
            return err;
        }

        /// <summary>
        /// Copies one row, found by rowKey, from the external table to the local one. It reads the
        /// full external row, checks that each side holds or lacks the row as the command requires,
        /// and runs one INSERT, UPDATE or DELETE on the local side. It expects the table definition
        /// to match both databases in column names and order.
        /// </summary>
        public static ErrorCode tableCmd(SyncCmd cmd,
            SqlConnection extConnection,
            SqlConnection localConnection,
            DBTable table,
            String rowKey,
            Int32 timeout = -1
            )
        {
            SqlCommand sqlCommand = null;
            Int32 retVal = 0;
            int cnt = 0;
            String colStr = "";
            String colList = "";
            String valStr = "";
            String queryStr = "";


            SqlDataReader readerResult = null;

            bool extFound = false;
            bool localFound = false;

            // keyColumn and the column list are only reliable after initColumns, which sets this
            // flag.
            if (!table.columnsInitialized)
            {
                throw new InvalidSQLException("Columns of " + table.tableName + " not initialized, missing basic SyncAll", ErrorCode.SQL_MISSING_SYNC_ALL);
            }

            foreach (DBColumn column in table.getColumnsList())
            {
                // colList and colStr are built in the same column order, so the INSERT column list
                // lines up with the values read back.
                if (colList.Length > 0)
                {
                    colList += ", ";
                    colStr += ", ";
                }
                // here the date values must be converted to a 126 format datetime string
                colList += buildSelectColumn(column);
                colStr += "[" + column.columnName + "]";
            }

            // The same query is reused against the local database below, where only whether a row
            // exists matters.
            queryStr = "SELECT " + colList + " FROM [" + table.tableName + "] WHERE [" + table.keyColumn.columnName + "] = " + buildValStr(rowKey, table.keyColumn);
            sqlCommand = new SqlCommand(queryStr, extConnection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            readerResult = sqlCommand.ExecuteReader();

            // The key is the primary key, so at most one row is expected; cnt walks the reader
            // fields in colList order and is not reset between rows.
            while (readerResult.Read())
            {
                extFound = true;
                foreach (DBColumn column in table.getColumnsList())
                {
                    if (cnt < readerResult.FieldCount)
                    {
                        // For an update the key column is left out of the SET list and used only
                        // in the WHERE clause. For an insert every column, the key included, goes
                        // into VALUES. For example, columns Id (key) and Name give [Name] = 'x'
                        // for an update and 1, 'x' for an insert.
                        if (!(column.Equals(table.keyColumn) && (cmd == SyncCmd.ModifiedDataSet)))
                        {
                            if (valStr.Length > 0)
                            {
                                valStr += ", ";
                            }

                            if (cmd == SyncCmd.ModifiedDataSet)
                            {
                                valStr += "[" + column.columnName + "] = ";
                            }
                            // here no date value is allocated, since the 126 format will be mangled with wrong time zones
                            valStr += readerResult.IsDBNull(cnt) ? "NULL" : buildValStr(readerResult[cnt].ToString(), column);
                        }
                    }
                    cnt++;
                }
            }

            readerResult.Close();

            // Rules per command: an added row must exist externally and not locally, a modified
            // row must exist on both sides, and a removed row must be gone externally but present
            // locally.
            if (extFound)
            {
                if (cmd == SyncCmd.RemovedDataSet)
                {
                    throw new InvalidSQLException("DataSet is in external database: " + rowKey, ErrorCode.SQL_DATA_SET_EXTERNAL);
                }
            }
            else
            {
                if ((cmd == SyncCmd.ModifiedDataSet) || (cmd == SyncCmd.AddedDataSet))
                {
                    throw new InvalidSQLException("DataSet not in external database: " + rowKey, ErrorCode.SQL_DATA_SET_NOT_EXTERNAL);
                }
            }

            // Only existence is read here; the row's local values are not compared.
            sqlCommand = new SqlCommand(queryStr, localConnection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            readerResult = sqlCommand.ExecuteReader();

            while (readerResult.Read())
            {
                localFound = true;
            }

            readerResult.Close();

            if (localFound)
            {
                if (cmd == SyncCmd.AddedDataSet)
                {
                    throw new InvalidSQLException("DataSet already in internal database: " + rowKey, ErrorCode.SQL_DATA_SET_LOCAL);
                }
            }
            else
            {
                if ((cmd == SyncCmd.ModifiedDataSet) || (cmd == SyncCmd.RemovedDataSet))
                {
                    throw new InvalidSQLException("DataSet not in internal database: " + rowKey, ErrorCode.SQL_DATA_SET_NOT_LOCAL);
                }
            }

            queryStr = "";

            // Update and delete address the row by the key literal; insert uses the column and
            // value lists built above.
            switch (cmd)
            {
                case SyncCmd.AddedDataSet:
                    queryStr = "INSERT INTO [" + table.tableName + "] (" + colStr + ") VALUES (" + valStr + ")";
                    break;

                case SyncCmd.RemovedDataSet:
                    queryStr = "DELETE FROM [" + table.tableName + "] WHERE [" + table.keyColumn.columnName + "] = " + buildValStr(rowKey, table.keyColumn);
                    break;

                case SyncCmd.ModifiedDataSet:
                    queryStr = "UPDATE [" + table.tableName + "] SET " + valStr + " WHERE [" + table.keyColumn.columnName + "] = " + buildValStr(rowKey, table.keyColumn);
                    break;

                default:
                    throw new InvalidSQLException("Unknow/Invalid cmd " + rowKey, ErrorCode.SQL_INVALID_CMD);
            }

            sqlCommand = new SqlCommand(queryStr, localConnection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            retVal = sqlCommand.ExecuteNonQuery();

            // Zero affected rows is returned as SQL_SQL_EXCEPTION rather than thrown.
            if (retVal >= 1)
            {
                return ErrorCode.SQL_OK;
            }
            else
            {
                return ErrorCode.SQL_SQL_EXCEPTION;
            }
        }

        public static ErrorCode clearTable(SqlConnection connection, string tableName, Int32 timeout = -1)
        {
            SqlCommand sqlCommand = null;
            Int32 retVal = 0;

            // Removes every row but keeps the table and its columns.
            string queryStr = "DELETE FROM [" + tableName + "]";

            sqlCommand = new SqlCommand(queryStr, connection);
            if (timeout >= 0)
            {
                sqlCommand.CommandTimeout = timeout;
            }
            retVal = sqlCommand.ExecuteNonQuery();

            // An empty table affects 0 rows and still counts as success; server errors arrive as
            // exceptions from ExecuteNonQuery.
            if (retVal >= 0)
            {
                return ErrorCode.SQL_OK;
            }
            else
            {
                return ErrorCode.SQL_SQL_EXCEPTION;
            }
        }

        public static ErrorCode getExceptionErrorCode(System.Exception ex, ErrorCode err)
        {
            ErrorCode ret = err;
            // An InvalidSQLException gives its own code; any other exception gives the fallback
            // err.
            if (ex is InvalidSQLException)
            {
                ret = ((InvalidSQLException)ex).err;
            }
            return ret;
        }


        /// <summary>
        /// Synchronisiert eine Datenbanktabelle in einer externen Datenbank mit einer lokalen Datenbank inklusive der Tabellenstruktur
        /// </summary>
        /// <param name="extConnectionString">Connection string of the external database</param>
        /// <param name="localConnectionString">Connection string of the local database</param>
        /// <param name="localConnection">Open connection to the local database</param>
        /// <param name="table">Table to synchronise</param>
        /// <param name="nrSyncRows">nr rows to synchronise in one sweep</param>
        /// <param name="timeout">Command timeout, ignored if negative</param>
        /// <returns>Error Code
        ///     SQL_OK:     Everybody happy
        ///     SQL_NO_SQL_CONNECTION: external database could not be opened
        ///     otherwise the error code of the failed processing step
        /// </returns>
        public static ErrorCode syncAll(String extConnectionString,
            String localConnectionString,
            SqlConnection localConnection,
            DBTable table,
            int nrSyncRows,
            Int32 timeout = -1
            )
        {
            // Works through the key range in ordered batches. Each pass takes the next nrSyncRows
            // external keys above the last key handled, plus the local keys in the same range.
            // Keys on both sides are updated, local-only keys are deleted, and external-only keys
            // are inserted.
            SqlCommand sqlCommand, sqlCommandLocal;
            SqlDataReader sqlReaderRes, sqlReaderLocal;
            int nrLocalDataSets;
            int nrExtDataSets;
            String processDataSetKey;
            String querySetStr;
            String queryLocalSetStr;
            String constraintStr;
            var dataSetKeyList = new List<String>();
            var localDataSetKeyList = new List<String>();
            bool constraintGreater;
            ErrorCode err = ErrorCode.SQL_ERROR;
            SqlConnection extConnection = null;

            processDataSetKey = "";
            try
            {
                // With identical connection strings nothing is copied; only the local column
                // layout is loaded.
                if (extConnectionString.Equals(localConnectionString))
                {
                    initColumns(table, localConnection);
                    return ErrorCode.SQL_OK;
                }
                checkConnectionString(extConnectionString);
                extConnection = openConnection(extConnectionString);
                if (extConnection == null)
                {
                    Console.Out.WriteLine(DateTime.Now + " Could not open " + extConnectionString);
                    return ErrorCode.SQL_NO_SQL_CONNECTION;
                }
                // The external layout becomes the definition, and it must have a single primary
                // key or this throws.
                initColumns(table, extConnection);
                if (!checkTableAvailable(table, localConnection))
                {
                    // The key is created without IDENTITY so the external key values can be
                    // inserted as they are.
                    createTable(table, localConnection, false);
                }
                compareWithConnectionColumns(table, localConnection);

                do
                {
                    nrExtDataSets = 0;
                    nrLocalDataSets = 0;
                    constraintGreater = false;
                    // Each query reads only the key column, so each row contributes exactly one
                    // field and the counts below equal row counts.
                    constraintStr = " [" + table.keyColumn.columnName + "] FROM [" + table.tableName + "]";
                    querySetStr = "SELECT TOP " + nrSyncRows + constraintStr;
                    // The local query has no TOP because it is bounded by the key range instead.
                    queryLocalSetStr = "SELECT " + constraintStr;

                    if (processDataSetKey.Length > 0)
                    {
                        // Key values are the reader's ToString text; for DateTime keys,
                        // buildValStr passes them through convertDEDateTo126Date, which expects
                        // the dd.MM.yyyy hh:mm:ss form.
                        constraintStr = " WHERE [" + table.keyColumn.columnName + "] > " + buildValStr(processDataSetKey, table.keyColumn);
                        querySetStr += constraintStr;
                        queryLocalSetStr += constraintStr;
                        constraintGreater = true;
                    }
                    // ORDER BY makes the last key read the highest key of this batch, which bounds
                    // the local query and starts the next pass.
                    sqlCommand = new SqlCommand(querySetStr + " ORDER BY [" + table.keyColumn.columnName + "]", extConnection);
                    if (timeout >= 0)
                    {
                        sqlCommand.CommandTimeout = timeout;
                    }
                    sqlReaderRes = sqlCommand.ExecuteReader();

                    // localDataSetKeyList here collects the keys read from the external database.
                    processDataSetKey = "";
                    localDataSetKeyList.Clear();
                    while (sqlReaderRes.Read())
                    {
                        nrExtDataSets += sqlReaderRes.FieldCount;
                        for (int i = 0; i < sqlReaderRes.FieldCount; i++)
                        {
                            processDataSetKey = sqlReaderRes[i].ToString();
                            localDataSetKeyList.Add(processDataSetKey);
                        }
                    }
                    sqlReaderRes.Close();

                    // Example with nrSyncRows 2, external keys 1,2,3 and local key 2. The first
                    // pass reads 1,2 externally and local keys up to 2, so 2 is updated and 1
                    // inserted. The next pass reads 3 above 2, and 3 is inserted.
                    if (processDataSetKey.Length > 0)
                    {
                        if (constraintGreater)
                        {
                            constraintStr = " AND ";
                        }
                        else
                        {
                            constraintStr = " WHERE ";
                        }
                        // When the external side returned nothing, no upper bound is added, so
                        // local keys above the last external key are all read and then deleted.
                        constraintStr += "[" + table.keyColumn.columnName + "] <= " + buildValStr(processDataSetKey, table.keyColumn);
                        queryLocalSetStr += constraintStr;
                    }
                    sqlCommandLocal = new SqlCommand(queryLocalSetStr, localConnection);
                    if (timeout >= 0)
                    {
                        sqlCommandLocal.CommandTimeout = timeout;
                    }
                    sqlReaderLocal = sqlCommandLocal.ExecuteReader();
                    dataSetKeyList.Clear();
                    while (sqlReaderLocal.Read())
                    {
                        nrLocalDataSets += sqlReaderLocal.FieldCount;
                        for (int i = 0; i < sqlReaderLocal.FieldCount; i++)
                        {
                            dataSetKeyList.Add(sqlReaderLocal[i].ToString());
                        }
                    }
                    sqlReaderLocal.Close();

                    // Keys are matched as text, so both databases must render the same key value
                    // identically.
                    foreach (string s in dataSetKeyList)
                    {
                        if (localDataSetKeyList.Contains(s))
                        {
                            err = tableCmd(SyncCmd.ModifiedDataSet, extConnection, localConnection, table, s, timeout);
                            // Removing each updated key leaves only external-only keys for the
                            // insert loop below.
                            localDataSetKeyList.Remove(s);
                            if (err != ErrorCode.SQL_OK)
                            {
                                throw new InvalidSQLException("processing broken", err);
                            }
                        }
                        else
                        {
                            err = tableCmd(SyncCmd.RemovedDataSet, extConnection, localConnection, table, s, timeout);
                            if (err != ErrorCode.SQL_OK)
                            {
                                throw new InvalidSQLException("processing broken", err);
                            }
                        }
                    }
                    // Inserts run after updates and deletes of the same batch.
                    foreach (string s in localDataSetKeyList)
                    {
                        err = tableCmd(SyncCmd.AddedDataSet, extConnection, localConnection, table, s, timeout);
                        if (err != ErrorCode.SQL_OK)
                        {
                            throw new InvalidSQLException("processing broken", err);
                        }
                    }
                }
                while ((nrExtDataSets > 0) || (nrLocalDataSets > 0));
            }
            catch (Exception e)
            {
                // The returned code is the last tableCmd result, or the code from the caught
                // exception; err starts as SQL_ERROR until a tableCmd result is assigned.
                err = getExceptionErrorCode(e, ErrorCode.SQL_ERROR);
                Console.Out.WriteLine(DateTime.Now + " syncAll " + e);
            }
            finally
            {
                if (extConnection != null)
                {
                    extConnection.Close();
                }
            }

            return err;
        }

        /// <summary>
        /// Hilfsfunktion zum Erstellen der Strukturen für die Datenbankspalten eines Datenbank-Tabelle
        /// </summary>
        /// <param name="columnNames">Liste der Namen für die Spalten</param>
        /// <param name="columnTypes">Liste der Datentypen für die Spalten</param>
        /// <returns></returns>
        public static DBColumn[] buildTableColumns(String[] columnNames, ColumnType[] columnTypes)
        {
            // Only names and type categories are set; columnTypeStr stays empty, so the generic
            // types from buildCreateTypeStr apply.
            if (columnNames.Length != columnTypes.Length)
            {
                throw new InvalidSQLException("nr names and nr types different", ErrorCode.SQL_DATA_WRONG_ARRAY_SIZE);
            }
            DBColumn[] resDBColumn = new DBColumn[columnNames.Length];
            for (int i = 0; i < columnNames.Length; i++)
            {
                resDBColumn[i] = new DBColumn(columnNames[i]);
                resDBColumn[i].columnType = columnTypes[i];
            }
            return resDBColumn;
        }

        /// <summary>
        /// Hilfsfunktion zum Erstellen der für einen Datenbankzugriff notwendigen Strukturen
        /// </summary>
        /// <param name="columnNames">Namen für die Spaltenlisten</param>
        /// <param name="columnTypes">Datentypen für die Spaltenlisten in der gleichen Anordnung wie die Namen</param>
        /// <param name="keyColumnName">Name des Schlüsselelements</param>
        /// <returns>Struktur aus Namen und Datentyen zur Innitilaisierung einer Datenbank-Tabelle</returns>
        public static DBTable buildTableStructure(string tableName, string[] columnNames, ColumnType[] columnTypes, string keyColumnName)
        {
            if (columnNames.Length != columnTypes.Length)
            {
                throw new InvalidSQLException("nr names and nr types different", ErrorCode.SQL_DATA_WRONG_ARRAY_SIZE);
            }
            DBTable resDBtableStruct = new DBTable();
            resDBtableStruct.tableName = tableName;
            for (int i = 0; i < columnNames.Length; i++)
            {
                DBColumn column = resDBtableStruct.addColumn(columnNames[i]);
                column.columnType = columnTypes[i];
                // The key is matched by exact name. If none matches, keyColumn stays null, and
                // columnsInitialized stays false either way, so tableCmd rejects this table until
                // initColumns runs.
                if (columnNames[i].Equals(keyColumnName))
                {
                    resDBtableStruct.keyColumn = column;
                    column.isKeyColumn = true;
                }
            }
            return resDBtableStruct;
        }

        public static string getCreateString(DBTable table, bool identityKey = true)
        {
            string createStr = "";
            List<DBColumn> columnList = table.getColumnsList();

            foreach (DBColumn column in columnList)
            {
                if (createStr.Length > 0)
                {
                    createStr += ",";
                }
                // For example, columns Id (Int, key) and Name (String) give [Id] int IDENTITY
                // PRIMARY KEY, [Name] nchar(20).
                createStr += " [" + column.columnName + "] " + buildCreateTypeStr(column);
                if (column.isKeyColumn)
                {
                    createStr += identityKey ? " IDENTITY PRIMARY KEY" : " PRIMARY KEY";
                }
            }

            return createStr;
        }

        public static string getColumnString(DBTable table, int offset)
        {
            string columnStr = "";
            List<DBColumn> columnList = table.getColumnsList();
            int i = 0;

            foreach (DBColumn column in columnList)
            {
                // Skips the first offset columns. For example, offset 1 on Id, Name, Price gives
                // Name, Price, and an offset of at least the column count gives an empty string;
                // names are not bracketed here.
                if (i++ >= offset)
                {
                    if (columnStr.Length > 0)
                    {
                        columnStr += ", ";
                    }
                    columnStr += column.columnName;
                }
            }

            return columnStr;
        }
    }
}
