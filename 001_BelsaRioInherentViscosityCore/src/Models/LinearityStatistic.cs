using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// A linearity check: Speed1 is the ratio stability result, Speed2 to Speed5 the linearity
    /// speeds, each null until measured.
    /// </summary>
    public class LinearityStatistic : BaseModel
    {
        public DateTime Date { get; set; }
        public bool HasPassed { get; set; }
        public double P1Gain { get; set; }
        public double P1Offset { get; set; }
        public double P2Gain { get; set; }
        public double P2Offset { get; set; }
        public double PassCriteriaPercentDiffRatioMinMax { get; set; }
        public double PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow { get; set; }
        public LinearitySet Speed1 { get; set; }
        public LinearitySet Speed2 { get; set; }
        public LinearitySet Speed3 { get; set; }
        public LinearitySet Speed4 { get; set; }
        public LinearitySet Speed5 { get; set; }

        /// <summary>
        /// The ratio means of the speeds measured so far.
        /// </summary>
        public IEnumerable<double> LinearityRatioMeans => GetLinearitySets().Select(x => x.RatioMean);

        /// <summary>
        /// The measured sets in speed order; speeds not measured yet are left out.
        /// </summary>
        public List<LinearitySet> GetLinearitySets() => new[] { Speed1, Speed2, Speed3, Speed4, Speed5 }.Where(x => x != null).ToList();

        /// <summary>
        /// Index 0 is Speed1, the ratio stability set, up to index 4 for Speed5.
        /// </summary>
        public void SetLinearitySet(LinearitySet linearitySet, int index)
        {
            switch (index)
            {
                case 0: Speed1 = linearitySet; break;
                case 1: Speed2 = linearitySet; break;
                case 2: Speed3 = linearitySet; break;
                case 3: Speed4 = linearitySet; break;
                case 4: Speed5 = linearitySet; break;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
