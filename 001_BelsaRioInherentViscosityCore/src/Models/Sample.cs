/*
 * A sample's prep figures, times, tray slot, status, injections and results, with flags read from
 * its status and wash type. The nullable figures and times may be absent, so readers must check
 * them before use. The status flags depend only on the loaded SampleStatus object, not on its id.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using System;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// A sample in the queue or the archive. The IsSample* flags follow the status name (see
    /// SampleStatuses); a sample without a status has every flag false. A wash sample is one that
    /// carries a WashSampleType.
    /// </summary>
    public class Sample : BaseModel
    {
        public string Name { get; set; }
        public double Concentration { get; set; }
        /// <summary>
        /// Concentration always has a value; this nullable figure is kept next to it and may be
        /// absent.
        /// </summary>
        public double? ActualConcentration { get; set; }
        public int SequenceValue { get; set; }
        public DateTime QueuedTime { get; set; }
        public bool Archived { get; set; }
        public double? PercentSolids { get; set; }
        public double? Volume { get; set; }
        public double? CalculatedPolymerWeight { get; set; }
        public double? TotalSampleWeight { get; set; }
        public double? AmbientTemperature { get; set; }
        public double? OvenTemperature { get; set; }
        public DateTime? DissolutionStartTime { get; set; }
        public DateTime? PrepCompletionTime { get; set; }
        public DateTime? TimeSampleAnalyzed { get; set; }
        public int? AveragingUsedForDisplay { get; set; }
        public WashSampleType? WashSampleType { get; set; }
        /// <summary>
        /// The flags below read SampleStatus, not this id: if the status was not loaded with the
        /// sample, every flag is false even when this id is valid.
        /// </summary>
        public int SampleStatusId { get; set; }
        public SampleStatus SampleStatus { get; set; }
        /// <summary>
        /// Null means the sample has no tray slot.
        /// </summary>
        public int? AutoSamplerPositionId { get; set; }
        public AutoSamplerPosition AutoSamplerPosition { get; set; }
        public int? SampleStatisticId { get; set; }
        public SampleStatistic SampleStatistic { get; set; }
        public List<Injection> Injections { get; set; } = new List<Injection>();

        /// <summary>
        /// Independent of status, so a wash sample can also report any status flag.
        /// </summary>
        public bool IsAWashSample => WashSampleType.HasValue;
        /// <summary>
        /// Case-sensitive string equality: a status stored as "queued" would not match a constant
        /// "Queued".
        /// </summary>
        public bool IsSamplePreWeigh => SampleStatus?.Name == SampleStatuses.PreWeigh;
        public bool IsSampleQueued => SampleStatus?.Name == SampleStatuses.Queued;
        public bool IsSamplePreparing => SampleStatus?.Name == SampleStatuses.Preparing;
        public bool IsSampleDissolving => SampleStatus?.Name == SampleStatuses.Dissolving;
        public bool IsSampleReady => SampleStatus?.Name == SampleStatuses.Ready;
        public bool IsSampleCompleted => SampleStatus?.Name == SampleStatuses.Completed;
    }
}
