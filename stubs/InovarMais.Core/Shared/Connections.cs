// Stand-in for the host's core library (InovarMais.Core), which this project does not hold:
// its connection lookup. Each BdItem is a SQLite file, named by the connectionStrings entry of
// the same name in the calling program's config file (a relative path is taken from the
// program's folder).
using Mono.Data.Sqlite;
using System;
using System.Configuration;
using System.IO;

namespace InovarMais.Core.Shared
{
    static class Connections
    {
        /// <summary>
        /// Opens the database of the BdItem with its own file also attached as dbo, so that the
        /// host's SQL Server statements (dbo.Table) run unchanged.
        /// </summary>
        internal static SqliteConnection Open(BdItem bd)
        {
            var entry = ConfigurationManager.ConnectionStrings[bd.ToString()];

            if (entry == null)
                throw new ConfigurationErrorsException("No connection string named " + bd + ".");

            var builder = new SqliteConnectionStringBuilder(entry.ConnectionString);
            builder.DataSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, builder.DataSource);

            var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();

            using (var attach = new SqliteCommand("attach database @file as dbo", connection))
            {
                attach.Parameters.AddWithValue("@file", builder.DataSource);
                attach.ExecuteNonQuery();
            }

            return connection;
        }
    }
}
