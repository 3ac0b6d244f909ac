/*
 * Exposes the stored entities as EF6 sets over SQLite and maps each one to its table. The static
 * constructor first registers the custom SQL functions and the initializer. EF then runs the
 * initializer before the first query and queries only after that. A new entity needs a DbSet here,
 * a ToTable line below and a table in Schema.sql, or queries against it fail.
 */
using BelsaRio.InherentViscosity.Data.Entities;
using System.Data.Entity;

namespace BelsaRio.InherentViscosity.Data.Contexts
{
    /// <summary>
    /// The program's database. The connection is the connection string named "DataContext" in the
    /// application's config file; on first use in a process, DataInitializer creates and seeds it.
    /// </summary>
    [DbConfigurationType(typeof(DataConfiguration))]
    public class DataContext : DbContext
    {
        /// <summary>
        /// Runs once per AppDomain, before the first DataContext is built, so every context shares
        /// the same function registration and initializer.
        /// </summary>
        static DataContext()
        {
            // Must come before any connection opens, since the functions are added only to
            // connections opened after registration. Without it, queries using TruncateTime or
            // DiffMinutes fail in SQLite.
            SqliteFunctions.Register();
            // Without this, EF would use its default initializer, which tries to create the
            // database, and the SQLite provider cannot do that.
            Database.SetInitializer(new DataInitializer());
        }

        /// <summary>
        /// With the "name=" form, EF throws if the config file has no connection string of that
        /// name, instead of making a database by convention.
        /// </summary>
        public DataContext()
            : base("name=DataContext")
        {
        }

        public DbSet<AutoSamplerPosition> AutoSamplerPositions { get; set; }
        public DbSet<EmbeddedCommand> EmbeddedCommands { get; set; }
        public DbSet<EmbeddedCommandMethod> EmbeddedCommandMethods { get; set; }
        public DbSet<EmbeddedCommandParameter> EmbeddedCommandParameters { get; set; }
        public DbSet<EmbeddedCommandParameterOptionValue> EmbeddedCommandParameterOptionValues { get; set; }
        public DbSet<EmbeddedCommandStep> EmbeddedCommandSteps { get; set; }
        public DbSet<EmbeddedCommandStepParameterValue> EmbeddedCommandStepParameterValues { get; set; }
        public DbSet<Injection> Injections { get; set; }
        public DbSet<LinearitySet> LinearitySets { get; set; }
        public DbSet<LinearityStatistic> LinearityStatistics { get; set; }
        public DbSet<Measurement> Measurements { get; set; }
        public DbSet<Sample> Samples { get; set; }
        public DbSet<SampleStatistic> SampleStatistics { get; set; }
        /// <summary>
        /// Singular name, unlike the other sets; the table comes from the ToTable call below either
        /// way.
        /// </summary>
        public DbSet<SampleStatus> SampleStatus { get; set; }
        public DbSet<Solvent> Solvents { get; set; }
        public DbSet<SystemTest> SystemTests { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<UserSetting> UserSettings { get; set; }
        public DbSet<UserSettingGroup> UserSettingGroups { get; set; }
        public DbSet<UserSettingOptionValue> UserSettingOptionValues { get; set; }

        /// <summary>
        /// Each entity maps to the table of its own name in Schema.sql; keys, columns and
        /// relationships follow EF's conventions.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without these calls, EF's convention would pluralise each table name, for example to
            // AutoSamplerPositions, and miss the tables the schema creates.
            modelBuilder.Entity<AutoSamplerPosition>().ToTable("AutoSamplerPosition");
            modelBuilder.Entity<EmbeddedCommand>().ToTable("EmbeddedCommand");
            modelBuilder.Entity<EmbeddedCommandMethod>().ToTable("EmbeddedCommandMethod");
            modelBuilder.Entity<EmbeddedCommandParameter>().ToTable("EmbeddedCommandParameter");
            modelBuilder.Entity<EmbeddedCommandParameterOptionValue>().ToTable("EmbeddedCommandParameterOptionValue");
            modelBuilder.Entity<EmbeddedCommandStep>().ToTable("EmbeddedCommandStep");
            modelBuilder.Entity<EmbeddedCommandStepParameterValue>().ToTable("EmbeddedCommandStepParameterValue");
            modelBuilder.Entity<Injection>().ToTable("Injection");
            modelBuilder.Entity<LinearitySet>().ToTable("LinearitySet");
            modelBuilder.Entity<LinearityStatistic>().ToTable("LinearityStatistic");
            modelBuilder.Entity<Measurement>().ToTable("Measurement");
            modelBuilder.Entity<Sample>().ToTable("Sample");
            modelBuilder.Entity<SampleStatistic>().ToTable("SampleStatistic");
            modelBuilder.Entity<SampleStatus>().ToTable("SampleStatus");
            modelBuilder.Entity<Solvent>().ToTable("Solvent");
            modelBuilder.Entity<SystemTest>().ToTable("SystemTest");
            modelBuilder.Entity<User>().ToTable("User");
            modelBuilder.Entity<UserSetting>().ToTable("UserSetting");
            modelBuilder.Entity<UserSettingGroup>().ToTable("UserSettingGroup");
            modelBuilder.Entity<UserSettingOptionValue>().ToTable("UserSettingOptionValue");
        }
    }
}
