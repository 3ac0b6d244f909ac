/*
 * Stores a queued sample with its preparation data, status, auto sampler position, computed
 * statistic and injections. ToModel builds the core Sample model, calls ToModel on each linked
 * entity that is present, maps the two weight columns to their model names, and orders the
 * injections. Null navigations come through as null, while a null injection collection becomes an
 * empty list.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    /// <summary>
    /// Weight holds the model's CalculatedPolymerWeight and CalculatedWeight its TotalSampleWeight.
    /// </summary>
    public class Sample
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Concentration { get; set; }
        public double? ActualConcentration { get; set; }
        public int SequenceValue { get; set; }
        public DateTime QueuedTime { get; set; }
        public bool Archived { get; set; }
        public double? PercentSolids { get; set; }
        public double? Volume { get; set; }
        public double? Weight { get; set; }
        public double? CalculatedWeight { get; set; }
        public double? AmbientTemperature { get; set; }
        public double? OvenTemperature { get; set; }
        public DateTime? DissolutionStartTime { get; set; }
        public DateTime? PrepCompletionTime { get; set; }
        public DateTime? TimeSampleAnalyzed { get; set; }
        public int? AveragingUsedForDisplay { get; set; }
        public WashSampleType? WashSampleType { get; set; }
        /// <summary>
        /// SampleStatusId is a plain int, while the position and statistic ids are nullable, so a
        /// sample always carries a status id but may have no position or statistic.
        /// </summary>
        public int SampleStatusId { get; set; }
        public virtual SampleStatus SampleStatus { get; set; }
        public int? AutoSamplerPositionId { get; set; }
        public virtual AutoSamplerPosition AutoSamplerPosition { get; set; }
        public int? SampleStatisticId { get; set; }
        public virtual SampleStatistic SampleStatistic { get; set; }
        public virtual ICollection<Injection> Injections { get; set; }

        public Core.Models.Sample ToModel()
        {
            // Injections are sorted by Id before conversion, so the model list is in ascending Id
            // order whatever order the query returned; ids 7, 3, 5 become 3, 5, 7. A null
            // collection gives an empty list, never null.
            return new Core.Models.Sample
            {
                Id = Id,
                Name = Name,
                Concentration = Concentration,
                ActualConcentration = ActualConcentration,
                SequenceValue = SequenceValue,
                QueuedTime = QueuedTime,
                Archived = Archived,
                PercentSolids = PercentSolids,
                Volume = Volume,
                CalculatedPolymerWeight = Weight,
                TotalSampleWeight = CalculatedWeight,
                AmbientTemperature = AmbientTemperature,
                OvenTemperature = OvenTemperature,
                DissolutionStartTime = DissolutionStartTime,
                PrepCompletionTime = PrepCompletionTime,
                TimeSampleAnalyzed = TimeSampleAnalyzed,
                AveragingUsedForDisplay = AveragingUsedForDisplay,
                WashSampleType = WashSampleType,
                SampleStatusId = SampleStatusId,
                SampleStatus = SampleStatus?.ToModel(),
                AutoSamplerPositionId = AutoSamplerPositionId,
                AutoSamplerPosition = AutoSamplerPosition?.ToModel(),
                SampleStatisticId = SampleStatisticId,
                SampleStatistic = SampleStatistic?.ToModel(),
                Injections = (Injections ?? new List<Injection>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
