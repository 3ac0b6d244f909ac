/*
 * Checks the system test runs stored by SystemTestService, and AnalyzerUtils' choice of whether a
 * queue run repeats the linearity and ratio stability checks.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using System;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// Instrument panel and system checks: the runs stored, the "last passed run" the analyzer
    /// reads, and whether a queue run does the checks.
    /// </summary>
    public class SystemTestServiceTests
    {
        [Fact]
        public async Task Runs_AreCountedPerName_AndLastRanGivesTheNewestPassedRunOnly()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var systemTests = services.SystemTestService;
            // Before any run of that name, no last run time exists.
            Assert.Null(systemTests.SystemTestLastRan("Linearity"));

            await systemTests.CreateSystemTest("Linearity", hasPassed: false);
            var passed = await systemTests.CreateSystemTest("Linearity", hasPassed: true);
            await systemTests.CreateSystemTest("Ratio Stability", hasPassed: true);
            var failed = await systemTests.CreateSystemTest("Linearity", hasPassed: false);

            // Count numbers the runs of a name, passed or failed, separately for each name: the
            // fourth create is the third Linearity run.
            Assert.Equal((2, 3), (passed.Count, failed.Count));
            // LastRan gives the passed run's time even though a failed run came after it.
            Assert.Equal(passed.LastRan, systemTests.SystemTestLastRan("Linearity"));
            var latest = systemTests.GetLatestSystemTest("Linearity");
            // The latest run is the newest one whatever its result.
            Assert.Equal((failed.Id, false, 3), (latest.Id, latest.HasPassed, latest.Count));
            Assert.Equal(1, systemTests.GetLatestSystemTest("Ratio Stability").Count);
        }

        [Fact]
        public void ChecksRunInAQueueRun_UnlessTheyRanInThisShift_OrAreAlwaysRun()
        {
            // The shift started at midnight.
            var info = new AnalyzerInfo { SystemTestsResetTime = TimeSpan.Zero };

            // With no last run, the check runs.
            Assert.True(AnalyzerUtils.ShouldRunRatioStabilityTest(null, info));
            Assert.True(AnalyzerUtils.ShouldRunLinearityTest(DateTime.Today.AddDays(-3), info));
            // One minute before midnight falls before the reset time, so that run is from an
            // earlier shift.
            Assert.True(AnalyzerUtils.ShouldRunRatioStabilityTest(DateTime.Today.AddMinutes(-1), info));
            Assert.False(AnalyzerUtils.ShouldRunLinearityTest(DateTime.Now, info));
            info.AlwaysRunLinearityCheck = true;
            // The always-run switch makes the check run even right after a run in this shift.
            Assert.True(AnalyzerUtils.ShouldRunLinearityTest(DateTime.Now, info));
        }
    }
}
