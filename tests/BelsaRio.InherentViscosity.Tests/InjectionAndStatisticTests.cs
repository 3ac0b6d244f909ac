/*
 * Exercises the sample data path against a fresh database: a sample gets injections, each
 * injection gets measurements, and everything is read back through the measurement, injection and
 * sample services. The first test also checks that deleting the sample removes its injections and
 * measurements. The second saves a statistic, reads it alone and inside the whole sample, then
 * edits and saves it through the whole sample.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Data.Contexts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>What a run of the queue stores for a sample: injections, measurements, the IV statistic.</summary>
    public class InjectionAndStatisticTests
    {
        /// <summary>
        /// Builds one measurement per order, with values derived from that order so a row read back
        /// can be checked by its order alone: order 1 gives P1 11, P2 13 and ADC counts 101 and
        /// 121, as asserted below.
        /// </summary>
        internal static List<Measurement> Measurements(int injectionId, params int[] orders) =>
            orders.Select(x => new Measurement { InjectionId = injectionId, Order = x, P1 = 10 + x, P2 = 12 + x, P1AdcCounts = (short)(100 + x), P2AdcCounts = (short)(120 + x) }).ToList();

        [Fact]
        public async Task Injections_KeepTheirMeasurementsInOrder_AndGoWithTheirSample()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var sample = await services.SampleService.CreateSample("A");

            var first = await services.InjectionService.CreateInjection(sample.Id, "Injection 1", 1, "admin");
            // Orders go in as 2, 0, 1, so the 0, 1, 2 read back below shows that reads sort by
            // Order and not by insertion.
            await services.MeasurementService.CreateMeasurements(Measurements(first.Id, 2, 0, 1));
            var second = await services.InjectionService.CreateInjection(sample.Id, "Injection 2", 2, "admin");
            await services.MeasurementService.CreateMeasurements(Measurements(second.Id, 0));

            var read = services.MeasurementService.GetMeasurements(first.Id);
            Assert.Equal(new[] { 0, 1, 2 }, read.Select(x => x.Order));
            Assert.Equal((11.0, 13.0, (short)101, (short)121), (read[1].P1, read[1].P2, read[1].P1AdcCounts, read[1].P2AdcCounts));
            // When reading by sample id, the flag picks the injection: true gives the first
            // injection's three measurements, false gives the second's single one.
            Assert.Equal(new[] { 0, 1, 2 }, services.MeasurementService.GetMeasurements(sample.Id, isFirstInjection: true).Select(x => x.Order));
            Assert.Equal(second.Id, services.MeasurementService.GetMeasurements(sample.Id, isFirstInjection: false).Single().InjectionId);
            // Each injection comes back with its measurements loaded, so the counts pair with the
            // numbers given at creation: 3 for number 1 and 1 for number 2.
            Assert.Equal(new[] { (1, 3), (2, 1) }, (await services.InjectionService.GetAllInjections(sample.Id)).Select(x => (x.InjectionNumber, x.Measurements.Count)));
            Assert.Equal("Injection 2", services.InjectionService.GetInjection(second.Id).Name);
            // For the id one past the second injection's, the read is expected to throw
            // ArgumentException and not return an empty list.
            Assert.Throws<ArgumentException>(() => services.MeasurementService.GetMeasurements(second.Id + 1));

            await services.SampleService.DeleteSample(sample.Id);
            // A separate DataContext reads the tables directly, so the emptiness checked here does
            // not rest on the services' own queries.
            using var db = new DataContext();
            Assert.Empty(db.Injections);
            Assert.Empty(db.Measurements);
        }

        [Fact]
        public async Task SampleStatistic_IsSavedWithTheSample_ReadBack_AndUpdatedByARecalculation()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var sample = await services.SampleService.CreateSample("A");
            var injection = await services.InjectionService.CreateInjection(sample.Id, "Injection 1", 1, "admin");
            await services.MeasurementService.CreateMeasurements(Measurements(injection.Id, 1, 0));
            var statistic = new SampleStatistic
            {
                SampleId = sample.Id, AverageBaseline1 = 1.01, AverageBaseline2 = 1.02, AveragePlateau1 = 1.21, AveragePlateau2 = 1.22,
                RelativeViscosity1 = 1.2, RelativeViscosity2 = 1.21, InherentViscosity1 = 0.365, InherentViscosity2 = 0.381,
                IntrinsicViscosity1 = 0.376, IntrinsicViscosity2 = 0.39,
            };

            // The statistic built above sets neither TimeSampleAnalyzed nor
            // AveragingUsedForDisplay, so the two checks after this call show that saving fills
            // them in.
            var saved = await services.SampleService.SetSampleStatistic(sample.Id, statistic);

            Assert.NotNull(saved.TimeSampleAnalyzed);
            Assert.Equal(5, saved.AveragingUsedForDisplay);
            var read = services.SampleService.GetSampleStatistic(sample.Id);
            Assert.NotNull(read);
            Assert.Equal((1.01, 1.02, 1.21, 1.22, 1.2, 1.21, 0.365, 0.381, 0.376, 0.39),
                (read.AverageBaseline1, read.AverageBaseline2, read.AveragePlateau1, read.AveragePlateau2, read.RelativeViscosity1, read.RelativeViscosity2,
                 read.InherentViscosity1, read.InherentViscosity2, read.IntrinsicViscosity1, read.IntrinsicViscosity2));
            // The whole sample carries the saved statistic and the injection's measurements,
            // sorted 0, 1 although they were created as 1, 0.
            var whole = await services.SampleService.GetSampleWithInjectionMeasurements(sample.Id);
            Assert.Equal(read.Id, whole.SampleStatistic.Id);
            Assert.Equal(new[] { 0, 1 }, whole.Injections.Single().Measurements.Select(x => x.Order));

            // As BindableSample saves a recalculated sample (historical data).
            whole.SampleStatistic.InherentViscosity1 = 0.4;
            whole.SampleStatistic.SolventName = "THF";
            // Changes to the nested statistic, including a solvent name it never had, are saved by
            // updating the sample as a whole.
            await services.SampleService.UpdateSample(whole);
            read = services.SampleService.GetSampleStatistic(sample.Id);
            Assert.Equal((0.4, "THF"), (read.InherentViscosity1, read.SolventName));
        }
    }
}
