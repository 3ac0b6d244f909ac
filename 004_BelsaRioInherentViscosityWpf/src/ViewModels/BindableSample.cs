/*
 * Wraps one Sample model as a bindable WPF row, validating edits and saving each accepted change
 * through ISampleService.UpdateSample. Editable setters store into a backing field and pass
 * SetProperty a callback that copies the new value onto Sample, recalculates the quantities that
 * depend on it and then saves. PercentSolids, Concentration, ActualConcentration and
 * CalculatedPolymerWeight feed each other: polymer weight, concentration and volume are linked by
 * volume = weight / concentration × 100, and percent solids turns polymer weight into total sample
 * weight. A completed sample keeps its volume and weight, so edits then recompute concentration
 * and statistics instead. Read-only properties format Sample values for display with fixed
 * decimals.
 */
using System;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities;
using Prism.Commands;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class BindableSample : BindableBaseWithValidation
    {
        /// <summary>
        /// Used by UpdateSample and by the volume range check, so the constructor assigns it before
        /// anything that validates.
        /// </summary>
        private readonly ISampleService sampleService;
        private int sequenceValue;
        private string name;
        private double percentSolids;
        private double totalSampleWeight;
        private double concentration;
        private double actualConcentration;
        private double calculatedPolymerWeight;
        private double volume;
        private int? autoSamplerPositionId;
        private string inherentViscosity1;
        private string inherentViscosity2;
        private string intrinsicViscosity1;
        private string intrinsicViscosity2;
        private string averageInherentViscosity;
        private string averageIntrinsicViscosity;
        private string percentRsdInherentViscosity;
        private string percentRsdIntrinsicViscosity;
        private bool p2AtPlateauExceededMaxTransducer;

        /// <summary>
        /// Prism command on the row; nothing in this class sets or runs it.
        /// </summary>
        public DelegateCommand Action { get; set; }
        public Sample Sample { get; set; }
        public int Id => Sample.Id;
        public int SequenceValue
        {
            // The getter reads the model and not sequenceValue; the field only lets SetProperty
            // spot a change and raise the notification.
            get => Sample.SequenceValue;
            set => SetProperty(ref sequenceValue, value, () => Sample.SequenceValue = value);
        }
        public string Name
        {
            get => name;
            set
            {
                // Validation runs before SetProperty, so the callback's HasPropertyErrors check
                // sees the error for this value. An empty name is still kept in the field and
                // shown, but it never reaches Sample or the service.
                ValidateSampleName(value);
                SetProperty(ref name, value, async () =>
                {
                    if (!HasPropertyErrors(nameof(Name)))
                    {
                        Sample.Name = name;
                        await sampleService.UpdateSample(Sample);
                    }
                });
            }
        }
        public double PercentSolids
        {
            get => percentSolids;
            set
            {
                SetProperty(ref percentSolids, value, async () =>
                {                    
                    Sample.PercentSolids = percentSolids;
                    // A completed sample already has its measured weight and volume, so a new
                    // percent solids changes the concentration. Example: if the helper gives a
                    // polymer weight of 0.5 and Volume is 50, then 0.5 / (50 / 100) = 1.0.
                    if (Sample.IsSampleCompleted)
                    {
                        Sample.ActualConcentration = AnalyzerUtils.GetPolymerWeightFromPercentSolids(
                            TotalSampleWeight, percentSolids) / (Volume / 100);
                        // Going through the property updates the display. ActualConcentration's
                        // callback does nothing for a completed sample, so this does not change
                        // the volume.
                        ActualConcentration = Sample.ActualConcentration.Value;

                        // The helper returns the Sample to use from then on, so the statistics
                        // below are read from the returned object.
                        Sample = AnalyzerUtils.RecalculateSampleStatistics(Sample);

                        InherentViscosity1 = Sample.SampleStatistic.InherentViscosity1.ToString("0.000");
                        InherentViscosity2 = Sample.SampleStatistic.InherentViscosity2.ToString("0.000");
                        IntrinsicViscosity1 = Sample.SampleStatistic.IntrinsicViscosity1.ToString("0.000");
                        IntrinsicViscosity2 = Sample.SampleStatistic.IntrinsicViscosity2.ToString("0.000");
                        AverageInherentViscosity = Sample.SampleStatistic.AverageInherentViscosity.ToString("0.000");
                        AverageIntrinsicViscosity = Sample.SampleStatistic.AverageIntrinsicViscosity.ToString("0.000");
                        PercentRsdIntrinsicViscosity = Sample.SampleStatistic.PercentRsdIntrinsicViscosity.ToString("0.000");
                        PercentRsdInherentViscosity = Sample.SampleStatistic.PercentRsdInherentViscosity.ToString("0.000");
                    }
                    else
                    {
                        // For a sample not yet completed, the polymer weight is fixed and the
                        // total weight follows. Assigning the TotalSampleWeight property runs that
                        // property's own save callback as well as the save below.
                        Sample.TotalSampleWeight = AnalyzerUtils.GetTotalSampleWeightFromPercentSolids(calculatedPolymerWeight, percentSolids);
                        TotalSampleWeight = Sample.TotalSampleWeight.Value;
                    }

                    // These async lambdas run where SetProperty calls them as plain actions, so
                    // the setter returns before the save finishes and the caller never sees a
                    // failure from it.
                    await sampleService.UpdateSample(Sample);
                });
            }
        }

        public double TotalSampleWeight
        {
            get => totalSampleWeight;
            set => SetProperty(ref totalSampleWeight, value, async () =>
            {
                Sample.TotalSampleWeight = totalSampleWeight;
                
                await sampleService.UpdateSample(Sample);
            });
        }

        public double Concentration
        {
            get => concentration;
            // The callback reads the backing field, which already holds the new value by the time
            // it runs.
            set => SetProperty(ref concentration, value, async () =>
            {
                Sample.Concentration = concentration;
                Sample.ActualConcentration = concentration;
                // This sets the property so the change reaches the UI and ActualConcentration's
                // callback. When that callback assigns Concentration back, the value is the same,
                // so SetProperty reports no change and the loop ends.
                ActualConcentration = concentration;
                await sampleService.UpdateSample(Sample);
            });
        }

        public double ActualConcentration
        {
            get => actualConcentration;
            set => SetProperty(ref actualConcentration, value, async () =>
            {
                // A completed sample ignores concentration edits here apart from the stored field
                // and its notification.
                if (!Sample.IsSampleCompleted)
                {
                    Concentration = actualConcentration;
                    Sample.Concentration = actualConcentration;
                    Sample.ActualConcentration = actualConcentration;
                    // The volume comes from the fixed polymer weight. Example: 0.5 / 1.0 × 100 =
                    // 50. A concentration of 0 gives an infinite or NaN volume, which the Volume
                    // setter then checks against the range.
                    Volume = calculatedPolymerWeight / actualConcentration * 100;
                    Sample.Volume = Volume;
                    await sampleService.UpdateSample(Sample);
                }
            });
        }

        public double CalculatedPolymerWeight
        {
            get => calculatedPolymerWeight;
            set => SetProperty(ref calculatedPolymerWeight, value, async () =>
            {
                Sample.CalculatedPolymerWeight = calculatedPolymerWeight;
                // A new polymer weight moves both the total weight, using the current percent
                // solids, and the volume, using the current actual concentration.
                TotalSampleWeight = AnalyzerUtils.GetTotalSampleWeightFromPercentSolids(calculatedPolymerWeight, percentSolids);
                Sample.TotalSampleWeight = TotalSampleWeight;                
                Volume = calculatedPolymerWeight / actualConcentration * 100;
                Sample.Volume = Volume;

                await sampleService.UpdateSample(Sample);               
            });
        }

        public double Volume
        {
            get => volume;
            set
            {
                // Volume is checked on every assignment, but an out-of-range value is still
                // stored. This setter saves nothing, so callers copy the value to Sample.Volume
                // themselves.
                ValidateSampleVolume(value);
                SetProperty(ref volume, value);
            }
        }

        public DateTime? DissolutionStartTime => Sample.DissolutionStartTime;
        public DateTime? PrepCompletionTime => Sample.PrepCompletionTime;
        public DateTime? TimeSampleAnalyzed => Sample.TimeSampleAnalyzed;
        public int? AutoSamplerPositionId
        {
            get => autoSamplerPositionId;
            set
            {
                // A null is ignored, so a binding that sends null cannot clear the assigned
                // position.
                if (value == null)
                {
                    return;
                }

                SetProperty(ref autoSamplerPositionId, value, async () =>
                {
                    // The save is skipped when the model already holds this position.
                    if (autoSamplerPositionId != Sample.AutoSamplerPositionId)
                    {
                        Sample.AutoSamplerPositionId = autoSamplerPositionId;
                        await sampleService.UpdateSample(Sample);
                    }
                });
            }
        }

        public string Status => Sample.SampleStatus.Name;
        public int? AutoSamplerPosition => Sample.AutoSamplerPosition?.Position;
        /// <summary>
        /// Each of these is null when the sample has no statistics yet; the values are shown with
        /// three decimals.
        /// </summary>
        public string AverageBaseline1 => Sample.SampleStatistic?.AverageBaseline1.ToString("0.000");
        public string AverageBaseline2 => Sample.SampleStatistic?.AverageBaseline2?.ToString("0.000");
        public string AveragePlateau1 => Sample.SampleStatistic?.AveragePlateau1.ToString("0.000");
        public string AveragePlateau2 => Sample.SampleStatistic?.AveragePlateau2.ToString("0.000");
        public string RelativeViscosity1 => Sample.SampleStatistic?.RelativeViscosity1.ToString("0.000");
        public string RelativeViscosity2 => Sample.SampleStatistic?.RelativeViscosity2.ToString("0.000");

        /// <summary>
        /// Unlike the pass-throughs above, the viscosity results below have their own fields so
        /// PercentSolids can replace them after a recalculation and raise change notifications.
        /// </summary>
        public string InherentViscosity1
        {
            get => inherentViscosity1;
            set => SetProperty(ref inherentViscosity1, value);
        }

        public string InherentViscosity2
        {
            get => inherentViscosity2;
            set => SetProperty(ref inherentViscosity2, value);
        }

        public string IntrinsicViscosity1
        {
            get => intrinsicViscosity1;
            set => SetProperty(ref intrinsicViscosity1, value);
        }

        public string IntrinsicViscosity2
        {
            get => intrinsicViscosity2;
            set => SetProperty(ref intrinsicViscosity2, value);
        }

        public string AverageInherentViscosity
        {
            get => averageInherentViscosity;
            set => SetProperty(ref averageInherentViscosity, value);
        }

        public string AverageIntrinsicViscosity
        {
            get => averageIntrinsicViscosity;
            set => SetProperty(ref averageIntrinsicViscosity, value);
        }

        public string PercentRsdInherentViscosity
        {
            get => percentRsdInherentViscosity;
            set => SetProperty(ref percentRsdInherentViscosity, value);
        }

        public string PercentRsdIntrinsicViscosity
        {
            get => percentRsdIntrinsicViscosity;
            set => SetProperty(ref percentRsdIntrinsicViscosity, value);
        }

        public string AveragingUsedForDisplay => Sample.AveragingUsedForDisplay?.ToString();
        public bool P2AtPlateauExceededMaxTransducer
        {
            get => p2AtPlateauExceededMaxTransducer;
            set => SetProperty(ref p2AtPlateauExceededMaxTransducer, value);
        }

        /// <summary>
        /// Fixed tooltip text for rows flagged by P2AtPlateauExceededMaxTransducer.
        /// </summary>
        public string P2ExceededMaxValueToolTipText => "Warning ⚠\uFE0F the sample P2 capillary exceeded maximum pressure during analysis. Decrease sample concentration and re-analyze. Highlighted values are incorrect.  ";
        public string AmbientTemperature => Sample.AmbientTemperature?.ToString("0.00");
        public string OvenTemperature => Sample.OvenTemperature?.ToString("0.00");
        public string IvOutputGain => Sample.SampleStatistic?.IvOutputGain.ToString("0.00");
        public string IvOutputOffset => Sample.SampleStatistic?.IvOutputOffset.ToString("0.00");

        public BindableSample(Sample sample, ISampleService sampleService)
        {
            this.sampleService = sampleService;
            Sample = sample;

            // Fields are filled directly so that loading a sample does not run the setters' save
            // callbacks.
            name = Sample.Name;
            percentSolids = Sample.PercentSolids.GetValueOrDefault();
            concentration = Sample.Concentration;
            autoSamplerPositionId = Sample.AutoSamplerPositionId;
            // Volume goes through its property so that an out-of-range stored volume shows a
            // validation error as soon as the row is created. That is why sampleService must be
            // set before this line.
            Volume = Sample.Volume.GetValueOrDefault();
            calculatedPolymerWeight = Sample.CalculatedPolymerWeight.GetValueOrDefault();
            // A sample without a stored total weight gets one derived from polymer weight and
            // percent solids, but that value is not written back to Sample.
            totalSampleWeight = Sample.TotalSampleWeight.HasValue ?
                Sample.TotalSampleWeight.Value :
                AnalyzerUtils.GetTotalSampleWeightFromPercentSolids(calculatedPolymerWeight, percentSolids);
            actualConcentration = Sample.ActualConcentration.GetValueOrDefault();
            sequenceValue = Sample.SequenceValue;

            inherentViscosity1 = Sample.SampleStatistic?.InherentViscosity1.ToString("0.000");
            inherentViscosity2 = Sample.SampleStatistic?.InherentViscosity2.ToString("0.000");
            intrinsicViscosity1 = Sample.SampleStatistic?.IntrinsicViscosity1.ToString("0.000");
            intrinsicViscosity2 = Sample.SampleStatistic?.IntrinsicViscosity2.ToString("0.000");
            averageInherentViscosity = Sample.SampleStatistic?.AverageInherentViscosity.ToString("0.000");
            averageIntrinsicViscosity = Sample.SampleStatistic?.AverageIntrinsicViscosity.ToString("0.000");
            percentRsdInherentViscosity = Sample.SampleStatistic?.PercentRsdInherentViscosity.ToString("0.000");
            percentRsdIntrinsicViscosity = Sample.SampleStatistic?.PercentRsdIntrinsicViscosity.ToString("0.000");

            // A sample without statistics counts as not having exceeded the limit.
            p2AtPlateauExceededMaxTransducer = Sample.SampleStatistic?.P2AtPlateauExceededMaxTransducer ?? false;
        }        

        private void ValidateSampleName(string name)
        {
            // Earlier errors are cleared first, so the property holds at most this one message.
            ClearErrors(nameof(Name));

            if (string.IsNullOrEmpty(name))
            {
                AddError(nameof(Name), "Injection ID cannot be empty.");
            }
        }

        private void ValidateSampleVolume(double vol)
        {
            ClearErrors(nameof(Volume));

            // The accepted range is decided by the service.
            if(!sampleService.IsVolumeWithinRange(vol))
            {
                AddError(nameof(Volume), "Calc volume outside of acceptable vial volume.");
            }
        }
    }
}
