// Stand-in for the host's core library (InovarMais.Core), which this project does not hold:
// its DataRow and DataTable extensions.
using System;
using System.Data;
using System.Globalization;

namespace InovarMais.Core.Extensions.Data
{
    public static class DataExtensions
    {
        /// <summary>
        /// The value as text; null when the column is absent or DBNull.
        /// </summary>
        public static string Try(this DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return null;

            return Convert.ToString(row[column], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The first column of the first row, converted to T; the default when there is no row
        /// or the cell is DBNull.
        /// </summary>
        public static T FirstCell<T>(this DataTable table, T defaultValue)
        {
            if (table.Rows.Count == 0 || table.Columns.Count == 0 || table.Rows[0].IsNull(0))
                return defaultValue;

            return (T)Convert.ChangeType(table.Rows[0][0], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
