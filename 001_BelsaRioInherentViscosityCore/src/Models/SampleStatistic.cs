/*
 * Holds the per-injection results of a sample, 1 and 2, along with the solvent and output figures
 * stored with them, and derives their averages, %RSD and a combined transducer flag. Every derived
 * value is computed on each read from the stored pairs, so it is never stale and is not stored.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// The results of a sample's two injections. The averages and %RSD are taken over the two
    /// injections; %RSD uses the sample standard deviation.
    /// </summary>
    public class SampleStatistic : BaseModel
    {
        public int SampleId { get; set; }
        public double AverageBaseline1 { get; set; }
        /// <summary>
        /// Unlike the first baseline, the second may be absent.
        /// </summary>
        public double? AverageBaseline2 { get; set; }
        public double AveragePlateau1 { get; set; }
        public double AveragePlateau2 { get; set; }
        public double RelativeViscosity1 { get; set; }
        public double RelativeViscosity2 { get; set; }
        public double InherentViscosity1 { get; set; }
        public double InherentViscosity2 { get; set; }
        public double IntrinsicViscosity1 { get; set; }
        public double IntrinsicViscosity2 { get; set; }
        public double AverageP2AtPlateau1 { get; set; }
        public double AverageP2AtPlateau2 { get; set; }
        public bool P2AtPlateau1ExceededMaxTransducer { get; set; }
        public bool P2AtPlateau2ExceededMaxTransducer { get; set; }
        public double ConcentrationAtAnalysis { get; set; }
        public double? DensityAt25C { get; set; }
        public double? TemperatureCoefficient { get; set; }
        public string SolventName { get; set; }
        public double IvOutputGain { get; set; }
        public double IvOutputOffset { get; set; }

        /// <summary>
        /// True when either injection's P2 at plateau exceeded the transducer.
        /// </summary>
        public bool P2AtPlateauExceededMaxTransducer => P2AtPlateau1ExceededMaxTransducer || P2AtPlateau2ExceededMaxTransducer;

        public double AverageInherentViscosity => (InherentViscosity1 + InherentViscosity2) / 2;

        public double AverageIntrinsicViscosity => (IntrinsicViscosity1 + IntrinsicViscosity2) / 2;

        public double PercentRsdInherentViscosity => PercentRsd(InherentViscosity1, InherentViscosity2);

        public double PercentRsdIntrinsicViscosity => PercentRsd(IntrinsicViscosity1, IntrinsicViscosity2);

        /// <summary>
        /// With 1.0 and 1.2, the mean is 1.1 and the squared deviations sum to 0.02, so the SD is
        /// about 0.1414 and the result is about 12.86. Equal values give 0, both zero gives NaN,
        /// and a zero mean from opposite values gives infinity.
        /// </summary>
        private static double PercentRsd(double value1, double value2)
        {
            var mean = (value1 + value2) / 2;
            // The divisor (2 - 1) is n - 1 for two values, which makes this the sample standard
            // deviation.
            var standardDeviation = Math.Sqrt((Math.Pow(value1 - mean, 2) + Math.Pow(value2 - mean, 2)) / (2 - 1));
            return standardDeviation / mean * 100;
        }
    }
}
