using System;
using System.Data.SqlClient;

namespace ELBENO
{
    /// <summary>
    /// Data type of a database column
    /// </summary>
    public enum ColumnType : byte
    {
        /// <summary>
        /// Byte-backed; values run 0 to 5 in declaration order.
        /// </summary>
        Int,
        String,
        DateTime,
        Float,
        Real,
        Bool
    }
}
