/*
 * Persists a linearity statistic as a new database row, copying its summary fields and five
 * per-speed result sets from the core model into entity objects. The parent entity and its five
 * LinearitySet children are built as one object graph, added to the context together and written
 * by a single save. The saved entity is then mapped back into a core model for the caller.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class LinearityStatisticService : DbService, ILinearityStatisticService
    {
        public LinearityStatisticService(ILoggingService loggingService) : base(loggingService)
        {
        }

        /// <summary>
        /// Returns a new model built from the saved entity rather than the argument, so the caller
        /// sees whatever the save wrote onto the entity.
        /// </summary>
        public async Task<LinearityStatistic> CreateLinearityStatistic(LinearityStatistic linearityStatistic)
        {
            // Speed1 through Speed5 must all be non-null, since each is read without a null check;
            // every set copies the same eight fields: date, pass flag, P1 and P2 means, ratio mean
            // and the three percent differences.
            var entity = new Data.Entities.LinearityStatistic
            {
                HasPassed = linearityStatistic.HasPassed,
                Date = linearityStatistic.Date,
                P1Gain = linearityStatistic.P1Gain,
                P1Offset = linearityStatistic.P1Offset,
                P2Gain = linearityStatistic.P2Gain,
                P2Offset = linearityStatistic.P2Offset,
                PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow = linearityStatistic.PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow,
                PassCriteriaPercentDiffRatioMinMax = linearityStatistic.PassCriteriaPercentDiffRatioMinMax,
                Speed1 = new Data.Entities.LinearitySet
                {
                    Date = linearityStatistic.Speed1.Date,
                    HasPassed = linearityStatistic.Speed1.HasPassed,
                    P1Mean = linearityStatistic.Speed1.P1Mean,
                    P2Mean = linearityStatistic.Speed1.P2Mean,
                    RatioMean = linearityStatistic.Speed1.RatioMean,
                    PercentDiffMinMeanToBaseline = linearityStatistic.Speed1.PercentDiffMinMeanToBaseline,
                    PercentDiffMaxMeanToBaseline = linearityStatistic.Speed1.PercentDiffMaxMeanToBaseline,
                    PercentDiffRatioMinMax = linearityStatistic.Speed1.PercentDiffRatioMinMax,
                },
                Speed2 = new Data.Entities.LinearitySet
                {
                    Date = linearityStatistic.Speed2.Date,
                    HasPassed = linearityStatistic.Speed2.HasPassed,
                    P1Mean = linearityStatistic.Speed2.P1Mean,
                    P2Mean = linearityStatistic.Speed2.P2Mean,
                    RatioMean = linearityStatistic.Speed2.RatioMean,
                    PercentDiffMinMeanToBaseline = linearityStatistic.Speed2.PercentDiffMinMeanToBaseline,
                    PercentDiffMaxMeanToBaseline = linearityStatistic.Speed2.PercentDiffMaxMeanToBaseline,
                    PercentDiffRatioMinMax = linearityStatistic.Speed2.PercentDiffRatioMinMax,
                },
                Speed3 = new Data.Entities.LinearitySet
                {
                    Date = linearityStatistic.Speed3.Date,
                    HasPassed = linearityStatistic.Speed3.HasPassed,
                    P1Mean = linearityStatistic.Speed3.P1Mean,
                    P2Mean = linearityStatistic.Speed3.P2Mean,
                    RatioMean = linearityStatistic.Speed3.RatioMean,
                    PercentDiffMinMeanToBaseline = linearityStatistic.Speed3.PercentDiffMinMeanToBaseline,
                    PercentDiffMaxMeanToBaseline = linearityStatistic.Speed3.PercentDiffMaxMeanToBaseline,
                    PercentDiffRatioMinMax = linearityStatistic.Speed3.PercentDiffRatioMinMax,
                },
                Speed4 = new Data.Entities.LinearitySet
                {
                    Date = linearityStatistic.Speed4.Date,
                    HasPassed = linearityStatistic.Speed4.HasPassed,
                    P1Mean = linearityStatistic.Speed4.P1Mean,
                    P2Mean = linearityStatistic.Speed4.P2Mean,
                    RatioMean = linearityStatistic.Speed4.RatioMean,
                    PercentDiffMinMeanToBaseline = linearityStatistic.Speed4.PercentDiffMinMeanToBaseline,
                    PercentDiffMaxMeanToBaseline = linearityStatistic.Speed4.PercentDiffMaxMeanToBaseline,
                    PercentDiffRatioMinMax = linearityStatistic.Speed4.PercentDiffRatioMinMax,
                },
                Speed5 = new Data.Entities.LinearitySet
                {
                    Date = linearityStatistic.Speed5.Date,
                    HasPassed = linearityStatistic.Speed5.HasPassed,
                    P1Mean = linearityStatistic.Speed5.P1Mean,
                    P2Mean = linearityStatistic.Speed5.P2Mean,
                    RatioMean = linearityStatistic.Speed5.RatioMean,
                    PercentDiffMinMeanToBaseline = linearityStatistic.Speed5.PercentDiffMinMeanToBaseline,
                    PercentDiffMaxMeanToBaseline = linearityStatistic.Speed5.PercentDiffMaxMeanToBaseline,
                    PercentDiffRatioMinMax = linearityStatistic.Speed5.PercentDiffRatioMinMax,
                },
            };

            // The context is fetched only after the graph is built, so a missing speed set throws
            // before any context is obtained.
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;
            // Adding the parent also marks the five new LinearitySet objects it references as
            // added, so they are inserted along with it.
            db.LinearityStatistics.Add(entity);
            // One save writes the statistic and all five of its sets together.
            await this.Save(db);

            return entity.ToModel();
        }
    }
}
