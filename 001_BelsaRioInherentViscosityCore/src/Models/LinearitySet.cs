/*
 * One speed's pass flag, its mean P1, P2 and ratio, and percent differences of the min and max
 * means to the baseline and of the ratio's min to max.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// The ratio stability result at one pump speed.
    /// </summary>
    public class LinearitySet : BaseModel
    {
        public DateTime Date { get; set; }
        public bool HasPassed { get; set; }
        public double P1Mean { get; set; }
        public double P2Mean { get; set; }
        /// <summary>
        /// LinearityStatistic.LinearityRatioMeans collects this value from each measured speed.
        /// </summary>
        public double RatioMean { get; set; }
        public double PercentDiffMinMeanToBaseline { get; set; }
        public double PercentDiffMaxMeanToBaseline { get; set; }
        public double PercentDiffRatioMinMax { get; set; }
    }
}
