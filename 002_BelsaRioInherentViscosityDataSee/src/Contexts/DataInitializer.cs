using BelsaRio.InherentViscosity.Data.Seeding;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Contexts
{
    /// <summary>
    /// The program's data start-up, run by EF once per process for the configured database: it
    /// applies Schema.sql to a database that has no tables yet (the SQLite provider cannot create
    /// one), then reconciles the seeded rows. The seeders keep what the user changed and add what is
    /// missing, so this runs on every start.
    /// </summary>
    public class DataInitializer : IDatabaseInitializer<DataContext>
    {
        public void InitializeDatabase(DataContext context)
        {
            if (context.Database.SqlQuery<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'").Single() == 0)
            {
                context.Database.ExecuteSqlCommand(ReadSchema());
            }

            // Each seeder stages its changes on a context of its own, which is then saved. The
            // positions are saved before the commands, whose "Auto Sampler Position" options are
            // built from the stored rows. Positions, like solvents, are seeded only into an empty
            // table.
            Seed(db =>
            {
                if (!db.AutoSamplerPositions.Any())
                {
                    db.AutoSamplerPositions.AddRange(AutoSamplerSeeding.GetAutoSamplerPositions());
                }
            });
            Seed(db => EmbeddedCommandSeeding.ReconcileSeededEmbeddedCommands(db, AutoSamplerSeeding.GetAutoSamplerPositions().ToList()));
            Seed(SampleStatusSeeding.ReconcileSeededSampleStatuses);
            Seed(SolventSeeding.ReconcileSeededSolvents);
            Seed(UserSeeding.ReconcileSeededUsers);
            Seed(UserSettingSeeding.ReconcileSeededUserSettingGroups);
        }

        private static void Seed(Action<DataContext> reconcile)
        {
            using (var db = new DataContext())
            {
                reconcile(db);
                db.SaveChanges();
            }
        }

        private static string ReadSchema()
        {
            using (var stream = typeof(DataInitializer).Assembly.GetManifestResourceStream(typeof(DataInitializer), "Schema.sql"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
