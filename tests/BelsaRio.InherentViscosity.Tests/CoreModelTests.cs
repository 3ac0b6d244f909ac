/*
 * Checks Core model rules without a database or hardware. It covers the two-injection averages and
 * %RSD on SampleStatistic, the status and wash flags on Sample, the ordered filling of linearity
 * speed sets, and lookups in the command table.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The rules Core's models hold that results and the queue read.
    /// </summary>
    public class CoreModelTests
    {
        [Fact]
        public void SampleStatistic_AveragesAndPercentRsdOverTheTwoInjections()
        {
            // The two intrinsic values are equal so that their %RSD comes out as zero. The P2 flag
            // is set only for injection 2 and is read back through the sample-level
            // P2AtPlateauExceededMaxTransducer.
            var statistic = new SampleStatistic { InherentViscosity1 = 0.9, InherentViscosity2 = 1.1, IntrinsicViscosity1 = 2, IntrinsicViscosity2 = 2, P2AtPlateau2ExceededMaxTransducer = true };

            // The third argument rounds both sides to 9 decimals before comparing, which absorbs
            // floating error in (0.9 + 1.1) / 2.
            Assert.Equal(1.0, statistic.AverageInherentViscosity, 9);
            // Sample standard deviation of 0.9 and 1.1 is sqrt(0.02) = 0.1414..., 14.14 % of 1.0.
            Assert.Equal(Math.Sqrt(0.02) * 100, statistic.PercentRsdInherentViscosity, 9);
            Assert.Equal(2.0, statistic.AverageIntrinsicViscosity, 9);
            // The values 2 and 2 have a standard deviation of 0, so the %RSD is 0 / 2.0 * 100 = 0.
            Assert.Equal(0.0, statistic.PercentRsdIntrinsicViscosity, 9);
            Assert.True(statistic.P2AtPlateauExceededMaxTransducer);
        }

        [Fact]
        public void Sample_StatusFlagsFollowTheStatusName_AndWashFollowsItsType()
        {
            // Only the status name is set, so every flag below is derived from SampleStatus.Name
            // alone.
            var sample = new Sample { SampleStatus = new SampleStatus { Name = SampleStatuses.Completed } };
            Assert.True(sample.IsSampleCompleted);
            Assert.False(sample.IsSampleReady || sample.IsSampleQueued || sample.IsSamplePreWeigh || sample.IsSamplePreparing || sample.IsSampleDissolving);
            Assert.False(sample.IsAWashSample);

            // With SampleStatus null, the completed flag reads false rather than failing. The wash
            // flag depends only on WashSampleType.
            sample.SampleStatus = null;
            sample.WashSampleType = WashSampleType.PostSamplesWash;
            Assert.False(sample.IsSampleCompleted);
            Assert.True(sample.IsAWashSample);
        }

        [Fact]
        public void LinearityStatistic_SetsFillSpeedsInOrder_AndMeansSkipUnmeasuredSpeeds()
        {
            // Speed1 is filled directly, and indices 1 and 4 are set through SetLinearitySet
            // (Speed2 and Speed5). That leaves Speed3 and Speed4 unset.
            var statistic = new LinearityStatistic { Speed1 = new LinearitySet { RatioMean = 0.5 } };
            statistic.SetLinearitySet(new LinearitySet { RatioMean = 0.6 }, 1);
            statistic.SetLinearitySet(new LinearitySet { RatioMean = 0.7 }, 4);

            // The two unset speeds are skipped, so 3 of the 5 remain, in speed order: 0.5, 0.6,
            // 0.7.
            Assert.Equal(new[] { 0.5, 0.6, 0.7 }, statistic.LinearityRatioMeans);
            Assert.Equal(3, statistic.GetLinearitySets().Count);
            Assert.Equal(0.7, statistic.Speed5.RatioMean);
            // Valid indices run from 0 to 4, for Speed1 to Speed5, so 5 is one past the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => statistic.SetLinearitySet(new LinearitySet(), 5));
        }

        [Fact]
        public void Commands_ErrorMessageFallsBackToTheName_AndGroupsMatchById()
        {
            // SetValveSpeed has no message of its own, so the text is built from its name followed
            // by " command failed.".
            Assert.Equal("Set Valve Speed command failed.", Commands.GetCmdErrorMessage(Commands.SetValveSpeed.CommandId));
            // Group membership is decided by CommandId alone, so the id is all the lookup needs.
            Assert.True(Commands.IsSyringePumpCmd(Commands.SyringePull.CommandId));
            Assert.False(Commands.IsSyringePumpCmd(Commands.Delay.CommandId));
        }
    }
}
