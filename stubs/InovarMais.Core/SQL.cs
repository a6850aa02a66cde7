// Stand-in for the host's core library (InovarMais.Core), which this project does not hold:
// SQL access over SQLite (see Shared/Connections.cs).
using InovarMais.Core.Shared;
using Mono.Data.Sqlite;
using System.Data;

namespace InovarMais.Core
{
    public enum BdItem
    {
        InovarMais,
        inovarmais_gacto
    }

    public static class SQL
    {
        /// <summary>
        /// Runs the statement, or the statements separated by semicolons.
        /// </summary>
        public static void X(BdItem bd, string sql)
        {
            using (var connection = Connections.Open(bd))
            using (var command = new SqliteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static DataTable Q(BdItem bd, string sql)
        {
            var table = new DataTable();

            using (var connection = Connections.Open(bd))
            using (var adapter = new SqliteDataAdapter(sql, connection))
            {
                adapter.Fill(table);
            }

            return table;
        }
    }
}
