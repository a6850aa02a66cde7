/*
 * Runs schema migrations in version order. Reflection finds every subclass in this assembly and
 * creates it through its parameterless constructor. Only versions above the last one recorded
 * under the InovarMais.API history are run, and each version is recorded right after it succeeds.
 * A failure stops the loop, so earlier versions stay recorded and the failing one runs again next
 * time.
 */
using InovarMais.Core;
using System;
using System.Linq;
using System.Reflection;

namespace DorriRio.DAL.Migrations
{
    abstract class MigrationBase
    {
        protected abstract string Description { get; }
        protected abstract int VersionNumber { get; }
        protected abstract void Run();

        internal static void RunMigrations()
        {
            var history = new VersionedHistoryRegistry("InovarMais.API");
            var last = history.GetLastVersion();

            var thisAssembly = Assembly.GetExecutingAssembly();
            var baseType = typeof(MigrationBase);

            if (last == null)
            {
                // When no history exists yet, a fresh History record serves as the baseline
                // version.
                last = new VersionedHistoryRegistry.History();
            }

            var migrations = thisAssembly.GetTypes()
                .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                .Select(t => (MigrationBase)Activator.CreateInstance(t))
                .Where(m => m.VersionNumber > last.Version)
                .OrderBy(m => m.VersionNumber);

            // The query is deferred, so each count and the loop below create new instances. The
            // duplicate-version check throws before any migration runs.
            var distinctVersions = migrations.Select(m => m.VersionNumber).Distinct().Count();

            if (distinctVersions != migrations.Count())
                throw new Exception("Há migrações com numeros de versão repetidos.");

            foreach (var migration in migrations)
            {
                migration.Run();
                history.CreateVersion(migration.Description, migration.VersionNumber, "Inovar +AZ");
            }
        }
    }
}
