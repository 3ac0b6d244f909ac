/*
 * Holds the mutable state of one analyzer run: a SystemState that raises SystemStateChanged on
 * every assignment, many boolean flags tracking which methods, tests and injections are running or
 * done, and the measurement lists collected for solvent pump, ratio stability, linearity and the
 * two injections. Derived properties combine the flags into summaries such as IsRunningMethod and
 * IsRunningAnalyzerOperation. Setting CurrentInjection records its injection number and clears the
 * matching completion flag and measurement list. CancelOperation returns everything to idle and
 * allocates fresh collections. ResetMeasurementData clears only per-run data and walks
 * LinearityMeasurements, so that array must already exist, for example from an earlier
 * CancelOperation.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class AnalyzerInfo
    {
        private SystemState currentState;

        public event EventHandler<SystemState> SystemStateChanged;

        public SystemState CurrentState 
        { 
            get
            { 
                return currentState;
            }

            set
            { 
                currentState = value;
                // The event fires on every set, even when the new value equals the old one, and
                // handlers run synchronously before the setter returns.
                OnSystemStateChanged(currentState);
            }
        }
        public bool EnsuredSolventPumpRunning { get; set; }
        public bool IsRunningRatioStabilityTest { get; set; }
        public bool IsRunningLinearityTest { get; set; }
        public bool IsRunningAMethod { get; set; }
        public bool IsRunningAnalysis { get; set; }
        public bool IsEnsuringSolventPumpRunning { get; set; }
        public bool IsRunningPreInjectionMethod { get; set; }
        public bool IsRunningPostInjectionMethod { get; set; }
        public bool IsRunningFirstLoadingMethod { get; set; }
        public bool IsRunningSecondLoadingMethod { get; set; }
        public bool HasSentLastMethodStep { get; set; }
        public bool IsAnalyzingFirstSample { get; set; }
        public bool IsAnalyzingLastSample { get; set; }
        public bool FirstLoadingMethodCompleted { get; set; }
        public bool SecondLoadingMethodCompleted { get; set; }
        public bool PreInjectionMethodCompleted { get; set; }
        public bool PostInjectionMethodCompleted { get; set; }
        public bool IsRunningSystemTestsStandalone { get; set; }
        public bool IsOnlyRunningRatioStabilityTest { get; set; }
        public bool IsRunningSamplePrepInitMethod { get; set; }
        public bool IsPreparingSample { get; set; }
        public bool IsRunningSamplePrepCompletedMethod { get; set; }
        public bool IsRunningPrepareSystemForUseMethod { get; set; }
        public bool IsRunningQuickPrepMethod { get; set; }
        public bool HasStartedGuidedSampleWeighing { get; set; }
        public bool AutomaticallyRunSamplePrepWithGuidedWeighingEnabled { get; set; }
        public bool IsDensityCorrectionEnabled { get; set; }
        public bool AlwaysRunRatioStabilityCheck { get; set; }
        public bool AlwaysRunLinearityCheck { get; set; }
        /// <summary>
        /// Always returns 25 and has no setter, so it cannot be changed per instance.
        /// </summary>
        public int RatioStabilityWindowSize => 25;
        public InjectionSchemes InjectionScheme { get; set; }
        public bool FirstInjectionCompleted { get; set; }
        public bool SecondInjectionCompleted { get; set; }
        public List<Measurement> SolventPumpMeasurements { get; set; }
        public List<Measurement> RatioStabilityMeasurements { get; set; }
        /// <summary>
        /// CancelOperation creates this with five slots that stay null until ResetMeasurementData
        /// fills each one with an empty list.
        /// </summary>
        public List<Measurement>[] LinearityMeasurements { get; set; }
        public LinearityStatistic LinearityStatistic { get; set; }
        /// <summary>
        /// Both ResetMeasurementData and CancelOperation set this back to 0.
        /// </summary>
        public int IndexOfLinearityMeasurement { get; set; }
        public Sample SamplePrepSample { get; set; }
        public Sample FirstInjectionSample { get; set; }
        public Sample SecondInjectionSample { get; set; }
        /// <summary>
        /// The private setter means this changes only through the CurrentInjection setter and the
        /// two reset methods.
        /// </summary>
        public int CurrentInjectionNumber { get; private set; }
        public SampleStatistic CurrentSampleStatistic { get; set; }
        public List<Measurement> FirstInjectionBaselineMeasurements { get; set; }
        public List<Measurement> SecondInjectionBaselineMeasurements { get; set; }
        public List<Measurement> FirstInjectionMeasurements { get; set; }
        public List<Measurement> SecondInjectionMeasurements { get; set; }
        public Solvent SolventBeingUsed { get; set; }
        public Injection CurrentInjection 
        {
            get 
            { 
                return currentInjection;
            }
            set 
            {
                currentInjection = value;

                // Assigning null leaves CurrentInjectionNumber and the lists untouched, which is
                // why the reset methods also set the number to 0 themselves.
                if (currentInjection != null)
                {
                    CurrentInjectionNumber = currentInjection.InjectionNumber;

                    // Example: an injection with InjectionNumber 2 sets CurrentInjectionNumber to
                    // 2, makes IsSecondInjection true, clears SecondInjectionCompleted and
                    // replaces SecondInjectionMeasurements with an empty list. Any number other
                    // than 1 or 2 only updates CurrentInjectionNumber.
                    if (CurrentInjectionNumber == 1)
                    {
                        FirstInjectionCompleted = false;
                        FirstInjectionMeasurements = new List<Measurement>();
                    }
                    else if (CurrentInjectionNumber == 2)
                    {
                        SecondInjectionCompleted = false;
                        SecondInjectionMeasurements = new List<Measurement>();
                    }
                }

            }
        }
        private Injection currentInjection;
        public TimeSpan SystemTestsResetTime { get; set; }

        /// <summary>
        /// True if any of these eight method flags is set; IsRunningAMethod is not part of this
        /// check.
        /// </summary>
        public bool IsRunningMethod => IsRunningPreInjectionMethod || IsRunningPostInjectionMethod || IsRunningFirstLoadingMethod 
            || IsRunningSecondLoadingMethod || IsRunningSamplePrepInitMethod || IsRunningSamplePrepCompletedMethod || IsRunningPrepareSystemForUseMethod || IsRunningQuickPrepMethod;

        /// <summary>
        /// A non-Idle CurrentState counts as busy even when every flag listed here is false.
        /// </summary>
        public bool IsRunningAnalyzerOperation => CurrentState != SystemState.Idle || IsRunningAnalysis || IsEnsuringSolventPumpRunning || IsPreparingSample 
            || IsRunningSystemTestsStandalone || IsOnlyRunningRatioStabilityTest || IsRunningRatioStabilityTest || IsRunningLinearityTest;

        public bool IsRapidFireMode => InjectionScheme == InjectionSchemes.RapidFire;

        public bool IsClassicMode => InjectionScheme == InjectionSchemes.Classic;

        public bool IsFirstInjection => CurrentInjectionNumber == 1;
        
        public bool IsSecondInjection => CurrentInjectionNumber == 2;

        /// <summary>
        /// Clears sample, injection, baseline and linearity data for a new run and records the two
        /// run-mode flags. It leaves CurrentState, the injection measurement lists,
        /// RatioStabilityMeasurements and SolventPumpMeasurements as they are.
        /// </summary>
        public void ResetMeasurementData(bool isRunningSystemTestsStandalone = false, bool isOnlyRunningRatioStabilityTest = false)
        {
            FirstInjectionSample = null;
            SecondInjectionSample = null;
            CurrentInjection = null;
            CurrentInjectionNumber = 0;

            IsAnalyzingLastSample = false;
            IsRunningSystemTestsStandalone = isRunningSystemTestsStandalone;
            IsOnlyRunningRatioStabilityTest = isOnlyRunningRatioStabilityTest;

            IndexOfLinearityMeasurement = 0;
            FirstInjectionBaselineMeasurements = new List<Measurement>();
            SecondInjectionBaselineMeasurements = new List<Measurement>();

            // Throws if LinearityMeasurements was never assigned. The array keeps its length and
            // only its slots are replaced.
            for(int i = 0; i < LinearityMeasurements.Length; i++)
            {
                LinearityMeasurements[i] = new List<Measurement>();
            }
        }

        public void CancelOperation()
        {
            // The state is set first, so SystemStateChanged reports Idle while handlers can still
            // see the old flags and data.
            CurrentState = SystemState.Idle;
            EnsuredSolventPumpRunning = false;
            IsEnsuringSolventPumpRunning = false;
            IsAnalyzingFirstSample = false;
            IsAnalyzingLastSample = false;
            IsRunningAnalysis = false;
            IsRunningLinearityTest = false;
            IsRunningRatioStabilityTest = false;
            FirstLoadingMethodCompleted = false;
            HasSentLastMethodStep = false;
            IsOnlyRunningRatioStabilityTest = false;
            IsPreparingSample = false;
            IsRunningFirstLoadingMethod = false;
            IsRunningPostInjectionMethod = false;
            IsRunningPreInjectionMethod = false;
            IsRunningSamplePrepCompletedMethod = false;
            IsRunningSamplePrepInitMethod = false;
            IsRunningSecondLoadingMethod = false;
            IsRunningPrepareSystemForUseMethod = false;
            IsRunningQuickPrepMethod = false;
            IsRunningSystemTestsStandalone = false;
            PostInjectionMethodCompleted = false;
            PreInjectionMethodCompleted = false;
            SecondLoadingMethodCompleted
                = false;
            SolventPumpMeasurements = new List<Measurement>();
            RatioStabilityMeasurements = new List<Measurement>();
            // A new five-slot array; its entries stay null until ResetMeasurementData runs.
            LinearityMeasurements = new List<Measurement>[5];
            LinearityStatistic = new LinearityStatistic();
            IndexOfLinearityMeasurement = 0;
            FirstInjectionBaselineMeasurements = new List<Measurement>();
            SecondInjectionBaselineMeasurements = new List<Measurement>();
            FirstInjectionMeasurements = new List<Measurement>();
            SecondInjectionMeasurements = new List<Measurement>();
            // Assigning null here only clears the backing field, so the next line resets the
            // number separately.
            CurrentInjection = null;
            CurrentInjectionNumber = 0;
            CurrentSampleStatistic = null;
            FirstInjectionSample = null;
            SecondInjectionSample = null;
            SamplePrepSample = null;
            IsRunningAMethod = false;
            // Also clears the density correction flag and the solvent, which ResetMeasurementData
            // keeps. InjectionScheme, the AlwaysRun flags, the guided weighing flags and
            // SystemTestsResetTime are not changed here.
            IsDensityCorrectionEnabled = false;
            SolventBeingUsed = null;
            FirstInjectionCompleted = false;
            SecondInjectionCompleted = false;
        }

        private void OnSystemStateChanged(SystemState state)
        {
            // The null-conditional invoke means nothing happens when no handler is subscribed.
            SystemStateChanged?.Invoke(this, state);
        }

    }
}
