/*
 * Runs the sample service on a fresh seeded database through one ProgramServices per test.
 * Settings are written by key first, then samples are created, moved through their stages,
 * reordered, archived or deleted, and the queue is read back. The two helpers keep the assertions
 * short: Set writes one setting, and Queue renders the non-archived queue as "sequence name"
 * strings in the order the service returns them. Each assertion therefore compares a whole queue
 * or a whole status path, not single fields.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// Queue samples and the status steps of running the queue and sample prep. The sample
    /// service is made before the settings change, so it learns them through the notifier, as in
    /// the program.
    /// </summary>
    public class SampleServiceTests
    {
        /// <summary>
        /// Values are passed as the strings that get stored, e.g. "True" for a switch or "0.5" for
        /// the concentration.
        /// </summary>
        private static async Task Set(ProgramServices services, UserSettingKey key, string value) =>
            await services.UserSettingService.UpdateUserSettingValue(key, value);

        /// <summary>
        /// Gives entries such as "4 Wash - Additional"; the assertions read this order as the
        /// queue's sequence order.
        /// </summary>
        private static async Task<string[]> Queue(ProgramServices services) =>
            (await services.SampleService.GetNonArchivedSamples()).Select(x => $"{x.SequenceValue} {x.Name}").ToArray();

        [Fact]
        public async Task NewSamples_TakeTheNextVialAndWrapAround_AndGetTheMiddleVolume()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var samples = services.SampleService;
            // With a minimum of 10 and a maximum of 30, a new sample's volume is the middle of the
            // range, 20, as asserted below.
            await Set(services, UserSettingKey.MinVialVolume, "10");
            await Set(services, UserSettingKey.MaxVialVolume, "30");
            await Set(services, UserSettingKey.DefaultConcentration, "0.5");
            // With auto increment on, each new sample takes the vial after the one the previous
            // sample used.
            await Set(services, UserSettingKey.AutoIncrementAutoSamplerPositionEnable, "True");

            var a = await samples.CreateSample("A");
            // A, made with no weighing or prep setting changed, is the next ready sample at
            // sequence 1, and 0.1 is the polymer weight expected for volume 20 and concentration
            // 0.5.
            Assert.Equal(("Ready", 1, 20.0, 0.1), (samples.GetNextReadySample().SampleStatus.Name, a.SequenceValue, a.Volume.Value, a.CalculatedPolymerWeight.Value));
            var b = await samples.CreateSample("B");
            // The position row is looked up by vial number, and the sample stores that row's Id.
            b.AutoSamplerPositionId = services.AutoSamplerVialPositionService.GetAutoSamplerPosition(20).Id;
            await samples.UpdateSample(b);
            // The vial after B's 20 wraps around to 1, so C shares vial 1 with A.
            await samples.CreateSample("C");
            // Vials 2 and 3 swap rows, so a row's Id is no longer its vial number.
            var (two, three) = (services.AutoSamplerVialPositionService.GetAutoSamplerPosition(2), services.AutoSamplerVialPositionService.GetAutoSamplerPosition(3));
            (two.Position, three.Position) = (3, 2);
            await services.AutoSamplerVialPositionService.UpdateAutoSamplerPosition(two);
            await services.AutoSamplerVialPositionService.UpdateAutoSamplerPosition(three);
            // The two D samples continue from C's vial 1 by vial number. They get 2 and 3 even
            // though those rows swapped Ids.
            await samples.CreateSamples("D", 2);

            Assert.Equal(new[] { "1 A 1", "2 B 20", "3 C 1", "4 D 2", "5 D 3" },
                (await samples.GetNonArchivedSamples()).Select(x => $"{x.SequenceValue} {x.Name} {x.AutoSamplerPosition?.Position}"));
            // Vial numbers come back in queue order with repeats kept, so vial 1 appears twice.
            Assert.Equal(new[] { 1, 20, 1, 2, 3 }, samples.GetSamplePositionsInAutoSampler());
            // Both ends of the range count as within it, and 9.9 and 30.1 fall just outside.
            Assert.True(samples.IsVolumeWithinRange(10) && samples.IsVolumeWithinRange(30));
            Assert.False(samples.IsVolumeWithinRange(9.9) || samples.IsVolumeWithinRange(30.1));
        }

        [Fact]
        public async Task Status_AdvancesFromWeighingThroughPrepAndTheDissolutionTimerToCompleted()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var samples = services.SampleService;
            // With weighing and prep both on, a new sample starts at PreWeigh and has no volume
            // until it is weighed.
            await Set(services, UserSettingKey.GuidedWeighingEnabled, "True");
            await Set(services, UserSettingKey.SamplePrepEnabled, "True");
            var id = (await samples.CreateSample("P")).Id;

            async Task<string> Status() => (await samples.GetSampleWithInjectionMeasurements(id)).SampleStatus.Name;
            Assert.Equal("PreWeigh", await Status());
            Assert.Null(samples.GetSample(id).Volume);
            Assert.Equal(id, samples.GetNextPreWeighSample().Id);
            // After weighing, the sample leaves the pre-weigh list and becomes the next queued
            // one.
            await samples.SampleToNextStage(id);
            Assert.Equal(id, samples.GetNextQueuedSample().Id);
            await samples.SampleToNextStage(id);
            Assert.Equal("Preparing", await Status());
            // Preparing is followed by Dissolving, where the dissolution timer applies.
            await samples.SampleToNextStage(id);
            Assert.Equal("Dissolving", await Status());

            // Dissolution time is 10 minutes: nothing yet, then Ready once 11 minutes have passed.
            await samples.CheckDissolutionTime();
            Assert.Equal("Dissolving", await Status());
            var sample = samples.GetSample(id);
            // Moving the start back 11 minutes passes the 10-minute dissolution time without
            // waiting in the test.
            sample.DissolutionStartTime = DateTime.Now.AddMinutes(-11);
            await samples.UpdateSample(sample);
            // The returned list holds just this sample, now Ready and stamped with a prep
            // completion time.
            var queue = await samples.CheckDissolutionTime();
            Assert.Equal("Ready", queue.Single().SampleStatus.Name);
            Assert.NotNull(queue.Single().PrepCompletionTime);

            await samples.SampleToNextStage(id);
            Assert.Equal("Analyzing", await Status());
            // Two steps take Analyzing to Completed.
            await samples.SampleToNextStage(id);
            await samples.SampleToNextStage(id);
            Assert.Equal("Completed", await Status());

            // Weighed with preparation off, a sample is ready for the queue run.
            await Set(services, UserSettingKey.SamplePrepEnabled, "False");
            var weighed = await samples.CreateSample("W");
            // One step from PreWeigh reaches Ready once prep is off.
            await samples.SampleToNextStage(weighed.Id);
            Assert.Equal("Ready", (await samples.GetSampleWithInjectionMeasurements(weighed.Id)).SampleStatus.Name);
        }

        [Fact]
        public async Task CompletedSamplesAreArchived_AndListedByTheWholeDaysOfTheirAnalysis()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var samples = services.SampleService;
            var done = await samples.CreateSample("Done");
            await samples.CreateSample("Waiting");
            // Two steps take Done to a status that ArchiveCompletedSamples archives. Waiting is
            // left untouched.
            await samples.SampleToNextStage(done.Id);
            await samples.SampleToNextStage(done.Id);
            var day = new DateTime(2024, 5, 1);
            done = samples.GetSample(done.Id);
            // 23:30 is late in the day, so a day filter has to cover the whole day to include it.
            done.TimeSampleAnalyzed = day.AddHours(23.5);
            await samples.UpdateSample(done);

            // The result is the queue left after archiving.
            var remaining = await samples.ArchiveCompletedSamples();

            Assert.Equal(new[] { "Waiting" }, remaining.Select(x => x.Name));
            async Task<string[]> Archived(DateTime? start, DateTime? end) => (await samples.GetArchivedSamples(start, end)).Select(x => x.Name).ToArray();
            Assert.Equal(new[] { "Done" }, await Archived(null, null));
            // Start and end both at noon still find a sample analysed at 23:30, so each bound
            // covers its whole day.
            Assert.Equal(new[] { "Done" }, await Archived(day.AddHours(12), day.AddHours(12)));
            // A start on the next day or an end on the previous day excludes it. A null bound
            // leaves that side open.
            Assert.Empty(await Archived(day.AddDays(1), null));
            Assert.Empty(await Archived(null, day.AddDays(-1)));
        }

        [Fact]
        public async Task WashSamples_GoBeforeAfterAndBetweenEveryNthSample_AndQueuedOnesCanBeRemoved()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var samples = services.SampleService;
            // One wash goes before the samples, one after every 2nd sample, and one after all of
            // them.
            await Set(services, UserSettingKey.NumberOfWashesBeforeFirstSampleIsRun, "1");
            await Set(services, UserSettingKey.AdditionalWashesAfterEveryNthSample, "2");
            await Set(services, UserSettingKey.NumberOfWashesAfterAllSamplesHaveRun, "1");
            await samples.CreateSamples("S", 3);

            await samples.CreateWashSamples();

            // Three samples trace as: pre-wash 1, S 2, S 3, then an additional wash after the 2nd
            // sample, S 5 and a post wash. No additional wash follows the 3rd sample.
            Assert.Equal(new[] { "1 Wash - PreSamples", "2 S", "3 S", "4 Wash - Additional", "5 S", "6 Wash - PostSamples" }, await Queue(services));
            Assert.Equal(new WashSampleType?[] { WashSampleType.PreSamplesWash, null, null, WashSampleType.AdditionalWash, null, WashSampleType.PostSamplesWash },
                (await samples.GetNonArchivedSamples()).Select(x => x.WashSampleType));
            // Removing the washes leaves the samples at 2, 3 and 5: the gaps are not closed,
            // unlike with DeleteSample.
            await samples.DeleteQueuedWashSamples();
            Assert.Equal(new[] { "2 S", "3 S", "5 S" }, await Queue(services));
        }

        [Fact]
        public async Task Queue_IsReorderedByMovingOneSample_AndDeletingOneClosesTheGap()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var samples = services.SampleService;
            var a = await samples.CreateSample("A");
            await samples.CreateSample("B");
            var c = await samples.CreateSample("C");

            // Moving C from 3 to 1 shifts A and B down one place each.
            await samples.UpdateSequenceOrder(c, 3, 1);
            Assert.Equal(new[] { "1 C", "2 A", "3 B" }, await Queue(services));
            // Moving C from 1 to 2 pushes A back to 1, and B stays at 3.
            await samples.UpdateSequenceOrder(c, 1, 2);
            Assert.Equal(new[] { "1 A", "2 C", "3 B" }, await Queue(services));

            // DeleteSample returns the remaining queue, renumbered from 1.
            var left = await samples.DeleteSample(a.Id);
            Assert.Equal(new[] { "1 C", "2 B" }, left.Select(x => $"{x.SequenceValue} {x.Name}"));

            // An edit naming a vial position deleted meanwhile is not saved, and the caller hears so.
            var position = services.AutoSamplerVialPositionService.GetAutoSamplerPosition(5);
            await services.AutoSamplerVialPositionService.DeleteAutoSamplerPosition(position.Id);
            c = samples.GetSample(c.Id);
            c.AutoSamplerPositionId = position.Id;
            // ThrowsAnyAsync accepts any exception type, so the test fixes only that the update
            // fails.
            await Assert.ThrowsAnyAsync<Exception>(() => samples.UpdateSample(c));
        }
    }
}
