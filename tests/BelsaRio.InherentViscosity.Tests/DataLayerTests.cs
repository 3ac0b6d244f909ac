/*
 * Checks the database that TestDatabase.Fresh leaves behind and the Entity Framework behaviour the
 * services rely on. It covers seeded rows compared with the seeding classes, reseeding after a
 * restart, a method graph read by lazy loading and removed with its children, and date functions
 * translated into queries. Each test opens its own fresh database, then creates DataContext
 * instances with no arguments that read it. CountSeededRows sums the seeded tables, so one number
 * shows whether a restart restored exactly what was missing.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;
using BelsaRio.InherentViscosity.Data.Seeding;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The database as the program's own start-up leaves it.
    /// </summary>
    public class DataLayerTests
    {
        [Fact]
        public void FreshDatabase_HoldsTheSeededRows()
        {
            // The database is declared before the context, so it is disposed after it.
            using var database = TestDatabase.Fresh();
            using var db = new DataContext();

            Assert.True(File.Exists(database.FilePath));
            // Ordering by name keeps the check independent of insert order.
            Assert.Equal(new[] { "admin", "superuser", "user" }, db.Users.Select(x => x.UserName).OrderBy(x => x).ToArray());
            // Statuses are compared in Id order, so the stored Ids must follow the order of the
            // seeding array.
            Assert.Equal(SampleStatusSeeding.GetSampleStatuses().Select(x => x.Name), db.SampleStatus.OrderBy(x => x.Id).Select(x => x.Name).ToList());
            Assert.Equal(SolventSeeding.GetSolvents().Length, db.Solvents.Count());

            // The nested Include loads settings and their option values in one query, so the
            // option values read through ToModel below are already in memory.
            var groups = db.UserSettingGroups.Include(x => x.UserSettings.Select(y => y.UserSettingOptionValues)).ToList();
            Assert.Equal(UserSettingSeeding.GetUserSettingGroups().Select(x => x.Name), groups.OrderBy(x => x.Id).Select(x => x.Name));
            // Comparing the summed counts across groups shows that no setting was dropped or
            // duplicated between seeding and storage.
            Assert.Equal(UserSettingSeeding.GetUserSettingGroups().Sum(x => x.UserSettings.Count), groups.Sum(x => x.UserSettings.Count));
            var logLevel = groups.SelectMany(x => x.UserSettings).Single(x => x.Key == UserSettingKey.LogLevel.ToString()).ToModel();
            Assert.Equal(new[] { "Off", "Error", "Info", "Trace" }, logLevel.UserSettingOptionValues.Select(x => x.Key));
            // The option keys are words, but the stored value is the numeric value of
            // LogLevel.Info written as text.
            Assert.Equal(((int)LogLevel.Info).ToString(), logLevel.Value);

            var commands = db.EmbeddedCommands.Include(x => x.EmbeddedCommandParameters.Select(y => y.EmbeddedCommandParameterOptionValues)).ToList();
            // The seeding needs positions to build the position options. An empty list is enough
            // here because only the number of commands is compared.
            Assert.Equal(EmbeddedCommandSeeding.GetEmbeddedCommands(new List<AutoSamplerPosition>()).Length, commands.Count);
            var syringePull = commands.Single(x => x.Data == Commands.SyringePull.CommandId).ToModel();
            Assert.Equal(new[] { "Syringe Device", "Syringe Speed", "Syringe Volume (mL)" }, syringePull.EmbeddedCommandParameters.Select(x => x.Name));
            // Index 1 is Syringe Speed, by the order asserted just above, and it carries 12
            // choices.
            Assert.Equal(12, syringePull.EmbeddedCommandParameters[1].EmbeddedCommandParameterOptionValues.Count);
            // One "Auto Sampler Position" option per seeded position, valued with the position's Id.
            var positionOptions = commands.Single(x => x.Data == Commands.MoveAutoSamplerToPosition.CommandId).EmbeddedCommandParameters.Single().EmbeddedCommandParameterOptionValues;
            // ToList loads the positions first, so the Id.ToString conversion runs on objects in
            // memory rather than in the query.
            Assert.Equal(db.AutoSamplerPositions.OrderBy(x => x.Position).ToList().Select(x => x.Id.ToString()), positionOptions.Select(x => x.Value));
        }

        [Fact]
        public void Restart_KeepsWhatTheUserChangedAndAddsOnlyWhatIsMissing()
        {
            using var database = TestDatabase.Fresh();
            // The count is taken before any edit, giving the untouched seed total that the restart
            // must match.
            var seeded = CountSeededRows();
            var fontSize = UserSettingKey.StatusBarFontSize.ToString();
            var peltierMode = UserSettingKey.PeltierMode.ToString();
            // Three kinds of change are made: an edited setting value, an edited seeded solvent,
            // and a deleted seeded setting. The deletion lowers the seeded count, as the next
            // assert confirms.
            using (var db = new DataContext())
            {
                db.UserSettings.Single(x => x.Key == fontSize).Value = "20";
                db.Solvents.Single(x => x.Name == "THF").DensityAt25C = 0.9;
                db.UserSettings.Remove(db.UserSettings.Single(x => x.Key == peltierMode));
                db.SaveChanges();
                Assert.True(CountSeededRows() < seeded);
            }

            // The asserts after Restart show that it leaves edited rows alone and inserts only the
            // rows that are missing.
            database.Restart();

            // The total equals the pre-edit count, so the deleted setting came back and nothing
            // was duplicated.
            Assert.Equal(seeded, CountSeededRows());
            using (var db = new DataContext())
            {
                Assert.Equal("20", db.UserSettings.Single(x => x.Key == fontSize).Value);
                Assert.Equal(0.9, db.Solvents.Single(x => x.Name == "THF").DensityAt25C);
                // The recreated PeltierMode setting has its 3 option values again, so reseeding
                // restores a setting's children as well.
                Assert.Equal(3, db.UserSettings.Include(x => x.UserSettingOptionValues).Single(x => x.Key == peltierMode).UserSettingOptionValues.Count);
            }
        }

        [Fact]
        public void MethodToModel_ReturnsItsStepsWithTheirValuesAndParameters_AndRemovingItLeavesNoSteps()
        {
            using var database = TestDatabase.Fresh();
            int methodId;
            using (var db = new DataContext())
            {
                // Include loads the parameters so that the step can get one value per parameter,
                // in Id order.
                var command = db.EmbeddedCommands.Include(x => x.EmbeddedCommandParameters).Single(x => x.Data == Commands.SyringePull.CommandId);
                var method = new EmbeddedCommandMethod
                {
                    Name = "Prime",
                    EmbeddedCommandSteps = new List<EmbeddedCommandStep>
                    {
                        new EmbeddedCommandStep
                        {
                            // The values "1", "2", "3" go to the parameters in Id order, so the
                            // read-back can show that value order follows parameter order.
                            SequenceValue = 1,
                            EmbeddedCommandId = command.Id,
                            EmbeddedCommandStepParameterValues = command.EmbeddedCommandParameters.OrderBy(x => x.Id)
                                .Select((x, i) => new EmbeddedCommandStepParameterValue { EmbeddedCommandParameterId = x.Id, Value = (i + 1).ToString() })
                                .ToList()
                        }
                    }
                };
                db.EmbeddedCommandMethods.Add(method);
                db.SaveChanges();
                // SaveChanges fills in the Id. Only that number is carried to the next context, so
                // no tracked object is reused.
                methodId = method.Id;
            }

            // As EmbeddedCommandMethodService reads a method: lazy loading on, no Include.
            using (var db = new DataContext())
            {
                // There is no Include, so ToModel reaches the command, the step values and each
                // parameter's options through lazy loading, which must stay on while this context
                // is open.
                db.Configuration.LazyLoadingEnabled = true;
                var model = db.EmbeddedCommandMethods.Single(x => x.Id == methodId).ToModel();

                var step = Assert.Single(model.EmbeddedCommandSteps);
                Assert.Equal(Commands.SyringePull.CommandId, step.EmbeddedCommand.CommandId);
                Assert.Equal(Commands.SyringePull.Name, step.EmbeddedCommand.Name);
                Assert.Equal(new[] { "1", "2", "3" }, step.EmbeddedCommandStepParameterValues.Select(x => x.Value));
                Assert.Equal(new[] { "Syringe Device", "Syringe Speed", "Syringe Volume (mL)" }, step.EmbeddedCommandStepParameterValues.Select(x => x.EmbeddedCommandParameter.Name));
                // Parameter 0 is Syringe Device, which carries 2 options.
                Assert.Equal(2, step.EmbeddedCommandStepParameterValues[0].EmbeddedCommandParameter.EmbeddedCommandParameterOptionValues.Count);

                // As EmbeddedCommandMethodService.DeleteEmbeddedCommandMethod removes it.
                db.EmbeddedCommandMethods.Remove(db.EmbeddedCommandMethods.Single(x => x.Id == methodId));
                // Only the method is removed, and the next context shows that its steps and their
                // parameter values went with it.
                db.SaveChanges();
            }

            using (var db = new DataContext())
            {
                // A new context reads from the database and not from the previous context's
                // tracked objects.
                Assert.Empty(db.EmbeddedCommandSteps);
                Assert.Empty(db.EmbeddedCommandStepParameterValues);
            }
        }

        [Fact]
        public void DateFunctions_TruncateTimeAndDiffMinutes_RunOnSqlite()
        {
            using var database = TestDatabase.Fresh();
            using var db = new DataContext();
            // Dissolving is looked up by name because its Id depends on the seeding order.
            var dissolving = db.SampleStatus.Single(x => x.Name == "Dissolving");
            var analyzed = new DateTime(2024, 5, 1, 17, 30, 0);
            // A start 90 minutes ago lies between the 60- and 120-minute thresholds checked below.
            // Archived and TimeSampleAnalyzed match what the archive query filters on.
            db.Samples.Add(new Sample { Name = "A", Archived = true, SampleStatusId = dissolving.Id, QueuedTime = analyzed, TimeSampleAnalyzed = analyzed, DissolutionStartTime = DateTime.Now.AddMinutes(-90) });
            db.SaveChanges();

            // The queries of SampleService.GetArchivedSamples and CheckDissolutionTime.
            var day = new DateTime(2024, 5, 1, 8, 0, 0);
            var nextDay = day.AddDays(1);
            // TruncateTime drops the time of day, so 17:30 and 08:00 on the same day both become
            // that day's midnight, and the sample falls inside the one-day range.
            Assert.Single(db.Samples.Where(x => x.TimeSampleAnalyzed != null && DbFunctions.TruncateTime(x.TimeSampleAnalyzed.Value) >= DbFunctions.TruncateTime(day)
                                                                             && DbFunctions.TruncateTime(x.TimeSampleAnalyzed.Value) <= DbFunctions.TruncateTime(day)));
            // The next day's midnight is later than the sample's, so nothing matches.
            Assert.Empty(db.Samples.Where(x => DbFunctions.TruncateTime(x.TimeSampleAnalyzed.Value) >= DbFunctions.TruncateTime(nextDay)));
            // DiffMinutes from the start until now is about 90, which is above 60 and below 120.
            Assert.Single(db.Samples.Where(x => x.DissolutionStartTime.HasValue && DbFunctions.DiffMinutes(x.DissolutionStartTime.Value, DateTime.Now) > 60));
            Assert.Empty(db.Samples.Where(x => x.DissolutionStartTime.HasValue && DbFunctions.DiffMinutes(x.DissolutionStartTime.Value, DateTime.Now) > 120));
        }

        /// <summary>
        /// Sums the rows of the seeded tables listed here. Each call opens its own context, so it
        /// sees only what has been saved.
        /// </summary>
        private static int CountSeededRows()
        {
            using (var db = new DataContext())
            {
                return db.Users.Count() + db.SampleStatus.Count() + db.Solvents.Count() + db.AutoSamplerPositions.Count()
                    + db.UserSettingGroups.Count() + db.UserSettings.Count() + db.UserSettingOptionValues.Count()
                    + db.EmbeddedCommands.Count() + db.EmbeddedCommandParameters.Count() + db.EmbeddedCommandParameterOptionValues.Count();
            }
        }
    }
}
