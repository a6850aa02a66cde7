// Stand-in for the host's core library (InovarMais.Core), which this project does not hold:
// the history registry, one table (VersionedHistory) in the InovarMais database, kept per
// registry name.
using InovarMais.Core.Shared;
using Mono.Data.Sqlite;
using System;

namespace InovarMais.Core
{
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public int Version { get; set; }
        }

        private readonly string name;

        public VersionedHistoryRegistry(string name)
        {
            this.name = name;

            Execute(@"
create table if not exists VersionedHistory(
    Registry varchar(200) not null,
    Version int not null,
    Description varchar(500),
    Author varchar(100),
    CreatedOn datetime)");
        }

        /// <summary>
        /// The highest version recorded under this registry's name; null when there is none.
        /// </summary>
        public History GetLastVersion()
        {
            var last = Execute("select max(Version) from VersionedHistory where Registry = @registry");

            if (last == null || last is DBNull)
                return null;

            return new History { Version = Convert.ToInt32(last) };
        }

        public void CreateVersion(string description, int version, string author)
        {
            Execute(
                "insert into VersionedHistory values (@registry, @p0, @p1, @p2, @p3)",
                version, description, author, DateTime.Now
            );
        }

        private object Execute(string sql, params object[] values)
        {
            using (var connection = Connections.Open(BdItem.InovarMais))
            using (var command = new SqliteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@registry", name);

                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);

                return command.ExecuteScalar();
            }
        }
    }
}
