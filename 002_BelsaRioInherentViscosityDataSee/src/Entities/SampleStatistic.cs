/*
 * Stores the results computed for one sample: baselines, two plateaus with their relative,
 * inherent and intrinsic viscosities, P2 averages with over-range flags, and the solvent values
 * and IV output gain and offset recorded with the result. ToModel copies every field into a new
 * core SampleStatistic.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    /// <summary>
    /// AverageBaseline holds the model's AverageBaseline1. A sample points at its statistic
    /// (Sample.SampleStatisticId); SampleId is a plain column.
    /// </summary>
    public class SampleStatistic
    {
        public int Id { get; set; }
        public int SampleId { get; set; }
        public double AverageBaseline { get; set; }
        /// <summary>
        /// Only the second baseline is nullable, so a row can hold plateau 2 values with no second
        /// baseline.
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
        /// <summary>
        /// These flags are stored beside each P2 plateau average; they are copied as they are and
        /// not derived from the averages here.
        /// </summary>
        public bool P2AtPlateau1ExceededMaxTransducer { get; set; }
        public bool P2AtPlateau2ExceededMaxTransducer { get; set; }
        public double ConcentrationAtAnalysis { get; set; }
        /// <summary>
        /// Density and temperature coefficient are nullable here, while Solvent holds them as
        /// required doubles, so a statistic may have neither even when SolventName is set.
        /// </summary>
        public double? DensityAt25C { get; set; }
        public double? TemperatureCoefficient { get; set; }
        public string SolventName { get; set; }
        /// <summary>
        /// Stored on each statistic row, so every result keeps its own gain and offset values.
        /// </summary>
        public double IvOutputGain { get; set; }
        public double IvOutputOffset { get; set; }

        public Core.Models.SampleStatistic ToModel()
        {
            return new Core.Models.SampleStatistic
            {
                Id = Id,
                SampleId = SampleId,
                AverageBaseline1 = AverageBaseline,
                AverageBaseline2 = AverageBaseline2,
                AveragePlateau1 = AveragePlateau1,
                AveragePlateau2 = AveragePlateau2,
                RelativeViscosity1 = RelativeViscosity1,
                RelativeViscosity2 = RelativeViscosity2,
                InherentViscosity1 = InherentViscosity1,
                InherentViscosity2 = InherentViscosity2,
                IntrinsicViscosity1 = IntrinsicViscosity1,
                IntrinsicViscosity2 = IntrinsicViscosity2,
                AverageP2AtPlateau1 = AverageP2AtPlateau1,
                AverageP2AtPlateau2 = AverageP2AtPlateau2,
                P2AtPlateau1ExceededMaxTransducer = P2AtPlateau1ExceededMaxTransducer,
                P2AtPlateau2ExceededMaxTransducer = P2AtPlateau2ExceededMaxTransducer,
                ConcentrationAtAnalysis = ConcentrationAtAnalysis,
                DensityAt25C = DensityAt25C,
                TemperatureCoefficient = TemperatureCoefficient,
                SolventName = SolventName,
                IvOutputGain = IvOutputGain,
                IvOutputOffset = IvOutputOffset
            };
        }
    }
}
