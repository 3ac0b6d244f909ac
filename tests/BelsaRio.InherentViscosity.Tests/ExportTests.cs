/*
 * Runs the export and import services against a fresh database and checks the files they produce.
 * These are a CSV per analyzed sample, a CSV of a chosen sample list, a linearity CSV that grows
 * by one row per write, and JSON exports of methods and settings that are read back by import.
 * Each test builds one ProgramServices over its database. The helpers point a CSV path setting at
 * a new folder and create samples that already have stored statistics.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The files the program writes: result CSVs (run the queue, historical data, system
    /// checks) and the JSON exports of methods and settings. The CSV folders come from settings;
    /// the service joins folder and file name with a backslash (a Windows path), so the folder
    /// given here ends with one and a file's path is that text plus its name, on any OS.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// The key's name is used as the folder, so each setting gets a distinct path prefix. The
        /// setting is saved before any export reads it.
        /// </summary>
        private static async Task<string> PointSettingAtNewFolder(ProgramServices services, TestDatabase database, UserSettingKey key)
        {
            var folder = Path.Combine(database.Folder, key.ToString()) + "\\";
            await services.UserSettingService.UpdateUserSettingValue(key, folder);
            return folder;
        }

        /// <summary>
        /// Both injections get the same inherent viscosity, so every per-injection or averaged
        /// value written for it equals iv.
        /// </summary>
        private static async Task<Sample> AnalyzedSample(ProgramServices services, string name, double iv) =>
            await services.SampleService.SetSampleStatistic((await services.SampleService.CreateSample(name)).Id,
                new SampleStatistic { RelativeViscosity1 = 1.2, RelativeViscosity2 = 1.2, InherentViscosity1 = iv, InherentViscosity2 = iv });

        [Fact]
        public async Task SampleCsv_HoldsAHeaderAndOneRowPerAnalyzedSample()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var folder = await PointSettingAtNewFolder(services, database, UserSettingKey.SampleCSVResultsPath);
            // B is created between A and C but never gets a statistic.
            var a = await AnalyzedSample(services, "A", 0.5);
            var notAnalyzed = await services.SampleService.CreateSample("B");
            var c = await AnalyzedSample(services, "C", 0.75);

            // As the analyzer does after a sample's second injection: one file per sample.
            await services.DbToCsvService.WriteSampleStatistics(a);
            // GetDirectoryName of folder + "x" is the folder itself when backslash is a separator,
            // and database.Folder when it is not. Either way, exactly one file there starts with
            // the folder text.
            var lines = File.ReadAllLines(Assert.Single(Directory.GetFiles(Path.GetDirectoryName(folder + "x")), x => x.StartsWith(folder)));
            // One header plus one row, because only A was written by this call.
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("SampleId,SampleName,Postion,Volume (mL),", lines[0]);
            var row = lines[1].Split(',');
            // The field counts match, so each value lines up under its header column.
            Assert.Equal(lines[0].Split(',').Length, row.Length);
            Assert.Equal(new[] { a.Id.ToString(), "A" }, row.Take(2));
            // Column 16 carries A's iv, printed as "0.5" with no trailing zeros.
            Assert.Equal("0.5", row[16]);

            // As HistoricalDataViewModel exports a list to a chosen file.
            var listFile = Path.Combine(database.Folder, "history.csv");
            // Here the file is named explicitly and does not come from the setting.
            await services.DbToCsvService.WriteSampleStatistics(new List<Sample> { a, notAnalyzed, c }, listFile);
            // The first fields are the header, then A and C, while B, which has no statistic, gets
            // no row.
            Assert.Equal(new[] { "SampleId", $"{a.Id}", $"{c.Id}" }, File.ReadAllLines(listFile).Select(x => x.Split(',')[0]));
        }

        [Fact]
        public async Task LinearityCsv_GetsAHeaderOnceAndOneRowPerStoredStatistic()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var folder = await PointSettingAtNewFolder(services, database, UserSettingKey.LinearityCSVResultsPath);
            // Speed set i gets P1Mean 10·(i+1) and P2Mean 12·(i+1), so Speed5 has P1Mean 50 and
            // every RatioMean is 12/10 = 1.2.
            var statistic = new LinearityStatistic { Date = DateTime.Now, HasPassed = true, P1Gain = 1.1, P2Gain = 1.2 };
            for (var i = 0; i < 5; i++)
            {
                statistic.SetLinearitySet(new LinearitySet { Date = DateTime.Now, HasPassed = true, P1Mean = 10 * (i + 1), P2Mean = 12 * (i + 1), RatioMean = 1.2 }, i);
            }

            var stored = await services.LinearityStatisticService.CreateLinearityStatistic(statistic);
            // Written twice: the header is added only when the file is new, so two calls give 1
            // header and 2 rows.
            services.DbToCsvService.WriteLinearityStatistic(stored);
            services.DbToCsvService.WriteLinearityStatistic(stored);

            Assert.True(stored.Id > 0);
            var lines = File.ReadAllLines(folder + "LinearityResults.csv");
            Assert.Equal(3, lines.Length);
            // Seven leading fields, 8 per speed set for 5 sets, and 2 trailing fields make 49
            // fields on every line.
            Assert.All(lines, x => Assert.Equal(7 + 5 * 8 + 2, x.Split(',').Length));
            Assert.Equal($"{stored.Id},", lines[1].Substring(0, $"{stored.Id},".Length));
            // Speed5's block starts at 7 + 4·8 = 39, so field 41 is the third field of that block
            // and holds Speed5's P1Mean of 50.
            Assert.Equal("50", lines[2].Split(',').ElementAt(7 + 4 * 8 + 2));
        }

        [Fact]
        public async Task ExportedMethods_ImportAsCopiesWithTheSameSteps()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var method = await services.EmbeddedCommandMethodService.CreateEmbeddedCommandMethod("Prime");
            await MethodBuilderTests.AddStep(services, method.Id, Commands.SyringePull, "1", "5", "2.5");
            await MethodBuilderTests.AddStep(services, method.Id, Commands.Delay, "3");
            // A step added in the method builder and given no command yet.
            await services.EmbeddedCommandStepService.CreateEmbeddedCommandStep(method.Id, 3);
            var file = Path.Combine(database.Folder, "methods.json");

            // Importing the file it just exported adds each method as a new one named with
            // "-imported", and the original is left in place.
            await services.ExportImportService.ExportMethodBuilder(file);
            await services.ExportImportService.ImportMethodBuilder(file);

            var methods = services.EmbeddedCommandMethodService.GetEmbeddedCommandMethods();
            Assert.Equal(new[] { "Prime", "Prime-imported" }, methods.Select(x => x.Name));
            Assert.Equal(3, MethodBuilderTests.Describe(methods[0]).Length);
            // The step with no command keeps its sequence value and a null command through the
            // round trip.
            Assert.Null(methods[1].EmbeddedCommandSteps.Single(x => x.SequenceValue == 3).EmbeddedCommandId);
            Assert.Equal(MethodBuilderTests.Describe(methods[0]), MethodBuilderTests.Describe(methods[1]));
            // Equal descriptions with disjoint step ids mean the same content stored as new rows.
            Assert.Empty(methods[0].EmbeddedCommandSteps.Select(x => x.Id).Intersect(methods[1].EmbeddedCommandSteps.Select(x => x.Id)));
        }

        [Fact]
        public async Task ImportedSettings_RestoreValuesAndPositions_ButNotTheChosenMethods()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var file = Path.Combine(database.Folder, "settings.json");
            // Exported before any change, so the file holds the seeded values, with
            // DissolutionTime "10" and vial 1 at X 0.
            await services.ExportImportService.ExportAppSettings(file);

            await services.UserSettingService.UpdateUserSettingValue(UserSettingKey.DissolutionTime, "25");
            // WashMethod is changed as well, and it survives the import as "7" because chosen
            // methods are not restored.
            await services.UserSettingService.UpdateUserSettingValue(UserSettingKey.WashMethod, "7");
            var first = services.AutoSamplerVialPositionService.GetAutoSamplerPosition(1);
            // Vial 1 is moved to X 999, so the import has to write back 0.
            first.X = 999;
            await services.AutoSamplerVialPositionService.UpdateAutoSamplerPosition(first);
            await services.ExportImportService.ImportAppSettings(file);

            Assert.Equal("10", services.UserSettingService.GetUserSetting(UserSettingKey.DissolutionTime).Value);
            Assert.Equal("7", services.UserSettingService.GetUserSetting(UserSettingKey.WashMethod).Value);
            Assert.Equal(0, services.AutoSamplerVialPositionService.GetAutoSamplerPosition(1).X);
            // Positions are restored without being added again, so the count stays at 20.
            Assert.Equal(20, (await services.AutoSamplerVialPositionService.GetAutoSamplerPositions()).Count);
        }
    }
}
