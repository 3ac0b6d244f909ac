/*
 * Configuration for acquisition and control. It holds a sampling period and enable flag for each
 * temperature channel, enables for the heating and cooling elements, limits for ratio stability
 * and linearity, and measurement counts for the baseline, transition and plateau phases. It also
 * holds solvent pump speeds and safety limits. Read-only properties derive integer milliseconds
 * and measurement counts from the stored doubles. They are recomputed on every read, so they
 * follow later changes made through the setters.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using System;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class SystemInfo
    {
        public PressureUnit PressureUnit { get; set; }
        public double AcquisitionSamplingPeriod { get; set; }
        public bool IsIdleSamplingEnabled { get; set; }
        public double IdleSamplingPeriod { get; set; }
        /// <summary>
        /// Each InMs property multiplies its period by 1000 and rounds to an int with the default
        /// to-even midpoint rule of Math.Round, so 0.25 gives 250 and 1.5 gives 1500.
        /// </summary>
        public int IdleSamplingPeriodInMs => (int)Math.Round(IdleSamplingPeriod * 1000);

        public double Temperature1SamplingPeriod { get; set; }
        public int Temperature1SamplingPeriodInMs => (int)Math.Round(Temperature1SamplingPeriod * 1000);
        public bool IsTemperature1SamplingEnabled { get; set; }

        public double Temperature2SamplingPeriod { get; set; }
        public int Temperature2SamplingPeriodInMs => (int)Math.Round(Temperature2SamplingPeriod * 1000);
        public bool IsTemperature2SamplingEnabled { get; set; }

        public double Temperature3SamplingPeriod { get; set; }
        public int Temperature3SamplingPeriodInMs => (int)Math.Round(Temperature3SamplingPeriod * 1000);
        public bool IsTemperature3SamplingEnabled { get; set; }

        public double Temperature4SamplingPeriod { get; set; }
        public int Temperature4SamplingPeriodInMs => (int)Math.Round(Temperature4SamplingPeriod * 1000);
        public bool IsTemperature4SamplingEnabled { get; set; }

        public double StirrerHeaterTempSamplingPeriod { get; set; }
        public int StirrerHeaterTempSamplingPeriodInMs => (int)Math.Round(StirrerHeaterTempSamplingPeriod * 1000);
        public bool IsStirrerHeaterTempSamplingEnabled { get; set; }

        public bool StirrerHeaterEnabled { get; set; }
        public bool HtlEnabled { get; set; }
        public bool PeltierEnabled { get; set; }
        public int PeltierMode { get; set; }
        public bool HeaterEnabled { get; set; }

        public int NumberOfWindowsToEnsureRatioStability { get; set; }
        public double PercentageAdditionalWindowsAreWithinBaselineWindow { get; set; }
        public double PercentDifferenceBetweenMinAndMaxMeasurements { get; set; }
        public int MaxPercentDiffBtwLinearitySets { get; set; }
        public double SolventPumpOnThreshold { get; set; }
        public double TransducerMaxPsi { get; set; }
        public int NumberOfMeasurementsToEnsureSolventPumpIsRunning { get; set; }
        public int MaximumLengthOfTimeToAchieveAnyState { get; set; }

        /// <summary>
        /// Samples per unit time (1 / AcquisitionSamplingPeriod) times
        /// MaximumLengthOfTimeToAchieveAnyState, rounded. A period of 0.5 with a limit of 60 gives
        /// 2 × 60 = 120. AcquisitionSamplingPeriod must be non-zero for a usable count.
        /// </summary>
        public int MaxNumOfMeasToAchieveAnyState => (int)Math.Round(1 / AcquisitionSamplingPeriod * MaximumLengthOfTimeToAchieveAnyState);

        public int NumberOfBaselineMeasurements { get; set; }
        public int NumberOfTransitionMeasurements { get; set; }
        public int NumberOfPlateauMeasurements { get; set; }
        public int NumberOfPlateauToBaselineMeasurements { get; set; }
        public double PercentOfBaselineUsedInCalculation { get; set; }
        public double PercentOfPlateauUsedInCalculation { get; set; }
        public double MaximumPercentageP2OfMaxTransducerValueAtPleateau { get; set; }
        public float SolventPump20Speed { get; set; }
        public float SolventPump40Speed { get; set; }
        public float SolventPump60Speed { get; set; }
        public float SolventPump80Speed { get; set; }
        public double MaxSolventPumpSafetyPressure { get; set; }
        public bool IsSolventPumpSafetySamplingEnabled { get; set; }
        public double SolventPumpSafetySamplingPeriod { get; set; }
        public int SolventPumpSafetySamplingPeriodInMs => (int)Math.Round(SolventPumpSafetySamplingPeriod * 1000);
        public PeltierHtl PeltierHtl { get; set; }
        /// <summary>
        /// HasPeltier and HasHtl each compare PeltierHtl with a single value, so at most one of
        /// them is true, and both are false when it holds any other value.
        /// </summary>
        public bool HasPeltier => PeltierHtl == PeltierHtl.Peltier;
        public bool HasHtl => PeltierHtl == PeltierHtl.HTL;
    }
}
