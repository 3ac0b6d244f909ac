using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// Instrument panel and system checks: the runs stored and the "last passed run" the analyzer
    /// reads.
    /// </summary>
    public class SystemTestServiceTests
    {
        [Fact]
        public async Task Runs_AreCountedPerName_AndLastRanGivesTheNewestPassedRunOnly()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var systemTests = services.SystemTestService;
            Assert.Null(systemTests.SystemTestLastRan("Linearity"));

            await systemTests.CreateSystemTest("Linearity", hasPassed: false);
            var passed = await systemTests.CreateSystemTest("Linearity", hasPassed: true);
            await systemTests.CreateSystemTest("Ratio Stability", hasPassed: true);
            var failed = await systemTests.CreateSystemTest("Linearity", hasPassed: false);

            Assert.Equal((2, 3), (passed.Count, failed.Count));
            Assert.Equal(passed.LastRan, systemTests.SystemTestLastRan("Linearity"));
            var latest = systemTests.GetLatestSystemTest("Linearity");
            Assert.Equal((failed.Id, false, 3), (latest.Id, latest.HasPassed, latest.Count));
            Assert.Equal(1, systemTests.GetLatestSystemTest("Ratio Stability").Count);
        }
    }
}
