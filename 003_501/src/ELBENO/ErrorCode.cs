using System.Linq;

namespace ELBENO
{
    /// <summary>
    /// Container for easql error codes
    /// </summary>
    public enum ErrorCode : sbyte
    {
        /// <summary>
        /// Success
        /// </summary>
            SQL_OK = 1,
        /// <summary>
        /// Transfer failed due to a time-out
        /// </summary>
            SQL_TIMEOUT = -1,
        /// <summary>
        /// Transfer failed
        /// </summary>
            SQL_TRANSFER_ERROR = -2,
        /// <summary>
        /// Operation failed (invalid length in attribs vector etc.)
        /// </summary>
            SQL_INVALID_LENGTH = -3,
        /// <summary>
        /// Unknown error
        /// </summary>
            SQL_ERROR = -4,
        /// <summary>
        /// General exception
        /// </summary>
            SQL_GEN_EXCEPTION = -5,
        /// <summary>
        /// Failed to connect to database (no connection).
        /// </summary>
            SQL_NO_SQL_CONNECTION = -6,
        /// <summary>
        /// Some SQL exception
        /// </summary>
            SQL_SQL_EXCEPTION = -7,
        /// <summary>
        /// Failed to find the XML-file. check the SQL:"ARG_LOCATION" variable in mgm.cfg (EAS)
        /// </summary>
            SQL_XML_NOT_FOUND = -8,
        /// <summary>
        /// Host name not configured in easql
        /// </summary>
            SQL_HOST_NOT_CONFIGURED = -9,
        /// <summary>
        /// Table not configured in easql
        /// </summary>
            SQL_TABLE_NOT_CONFIGURED = -10,
        /// <summary>
        /// Host name not in easql host list
        /// </summary>
            SQL_HOST_NOT_IN_LIST = -11,
        /// <summary>
        /// Invalid connection string
        /// </summary>
            SQL_INVALID_CONNECTION_STRING = -12,
        /// <summary>
        /// No columns
        /// </summary>
            SQL_NO_COLUMNS = -13,
        /// <summary>
        /// More primary keys in columns - error
        /// </summary>
            SQL_MORE_PRIMARY_KEYS = -14,
        /// <summary>
        /// computer is empty
        /// </summary>
            SQL_MISSING_COMPUTER = -15,
        /// <summary>
        /// Connection string is empty
        /// </summary>
            SQL_MISSING_CONNECTION_STRING = -16,
        /// <summary>
        /// Table name is empty
        /// </summary>
            SQL_MISSING_TABLE_NAME = -17,
        /// <summary>
        /// Column name is empty
        /// </summary>
            SQL_MISSING_COLUMN_NAME = -18,
        /// <summary>
        /// Host name is empty
        /// </summary>
            SQL_HOST_NOT_GIVEN = -19,
        /// <summary>
        /// Table name is empty
        /// </summary>
            SQL_TABLE_NOT_GIVEN = -20,
        /// <summary>
        /// Invalid sql command or sql command is empty
        /// </summary>
            SQL_INVALID_CMD = -21, 
        /// <summary>
        /// Column does not exist in table
        /// </summary>
            SQL_COLUMN_NOT_IN_TABLE = -22,
        /// <summary>
        /// Failed to get the SQL data because of blocking sync from SP
        /// </summary>
            SQL_LOCAL_SYNC = -23,
        /// <summary>
        /// Synchronize all dataset has failed
        /// </summary>
            SQL_MISSING_SYNC_ALL = -24,
        /// <summary>
        /// Synchronization of external SQL-database is blocked. The SQL data is locally modified.
        /// </summary>
            SQL_DATA_SET_EXTERNAL = -25,
        /// <summary>
        /// External SQL component not capable of receiving data from sql services
        /// </summary>
            SQL_DATA_SET_NOT_EXTERNAL = -26,
        /// <summary>
        /// Synchronization of local SQL-database is blocked. The SQL data source comes from External SQL.
        /// </summary>
            SQL_DATA_SET_LOCAL = -27,
        /// <summary>
        /// Local SQL database not capable of incoming changes
        /// </summary>
            SQL_DATA_SET_NOT_LOCAL = -28,
        /// <summary>
        /// Wrong array size in add / update / syncexternal
        /// </summary>
            SQL_DATA_WRONG_ARRAY_SIZE = -29,
        /// <summary>
        /// Invalid datetime format - datetimeformat: yyyy-mm-dd hh:mm:ss.mmmmmm
        /// </summary>
            SQL_INVALID_DATETIME = -30,
        /// <summary>
        /// Invalid option in sql column XML (primary key, unique, ordering, default..)
        /// </summary>
            SQL_INVALID_OPTION = -31
    };
}
