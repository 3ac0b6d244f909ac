/*
 * Stores one linearity check's gains, offsets and pass criteria, and links up to five LinearitySet
 * rows by nullable speed ids. ToModel copies the scalar values and converts each linked set
 * through that set's own ToModel, so the result is a tree of new model objects.
 */
using System;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    /// <summary>
    /// A linearity check with one LinearitySet row per speed.
    /// </summary>
    public class LinearityStatistic
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public bool HasPassed { get; set; }
        public double P1Gain { get; set; }
        public double P1Offset { get; set; }
        public double P2Gain { get; set; }
        public double P2Offset { get; set; }
        public double PassCriteriaPercentDiffRatioMinMax { get; set; }
        public double PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow { get; set; }
        /// <summary>
        /// Each speed id may be null, so a check can hold fewer than five sets; the model gets only
        /// the converted Speed objects, not these ids.
        /// </summary>
        public int? Speed1Id { get; set; }
        public int? Speed2Id { get; set; }
        public int? Speed3Id { get; set; }
        public int? Speed4Id { get; set; }
        public int? Speed5Id { get; set; }
        public virtual LinearitySet Speed1 { get; set; }
        public virtual LinearitySet Speed2 { get; set; }
        public virtual LinearitySet Speed3 { get; set; }
        public virtual LinearitySet Speed4 { get; set; }
        public virtual LinearitySet Speed5 { get; set; }

        /// <summary>
        /// A Speed navigation that is null, because it was never set or not loaded, becomes a null
        /// model Speed even when its SpeedNId has a value.
        /// </summary>
        public Core.Models.LinearityStatistic ToModel()
        {
            return new Core.Models.LinearityStatistic
            {
                Id = Id,
                Date = Date,
                HasPassed = HasPassed,
                P1Gain = P1Gain,
                P1Offset = P1Offset,
                P2Gain = P2Gain,
                P2Offset = P2Offset,
                PassCriteriaPercentDiffRatioMinMax = PassCriteriaPercentDiffRatioMinMax,
                PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow = PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow,
                Speed1 = Speed1?.ToModel(),
                Speed2 = Speed2?.ToModel(),
                Speed3 = Speed3?.ToModel(),
                Speed4 = Speed4?.ToModel(),
                Speed5 = Speed5?.ToModel()
            };
        }
    }
}
