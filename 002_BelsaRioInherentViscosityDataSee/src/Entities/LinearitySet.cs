/*
 * Holds one stored linearity result row, with its pressure means, ratio mean and percent
 * differences, and copies it field for field into the core LinearitySet model. LinearityStatistic
 * links up to five of these rows.
 */
using System;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class LinearitySet
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public bool HasPassed { get; set; }
        public double P1Mean { get; set; }
        public double P2Mean { get; set; }
        public double RatioMean { get; set; }
        public double PercentDiffMinMeanToBaseline { get; set; }
        public double PercentDiffMaxMeanToBaseline { get; set; }
        public double PercentDiffRatioMinMax { get; set; }

        /// <summary>
        /// Each call builds a new model object from scalar values only, so no linked rows are read.
        /// </summary>
        public Core.Models.LinearitySet ToModel()
        {
            return new Core.Models.LinearitySet
            {
                Id = Id,
                Date = Date,
                HasPassed = HasPassed,
                P1Mean = P1Mean,
                P2Mean = P2Mean,
                RatioMean = RatioMean,
                PercentDiffMinMeanToBaseline = PercentDiffMinMeanToBaseline,
                PercentDiffMaxMeanToBaseline = PercentDiffMaxMeanToBaseline,
                PercentDiffRatioMinMax = PercentDiffRatioMinMax
            };
        }
    }
}
