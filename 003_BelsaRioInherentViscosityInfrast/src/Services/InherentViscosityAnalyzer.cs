/*
 * Runs an automated analyzer. Readings from the main receiver drive a state machine through a
 * solvent pump check, a ratio stability check and a five-set linearity check, then through
 * two-injection sample analysis. Stored command methods move the autosampler, syringes, stirrers
 * and injection valve. ExecuteMethod queues a method's steps to the hardware, and once the last
 * step is sent, the flags in the shared AnalyzerInfo decide what follows: pre-injection leads to
 * loading, loading leads to acquisition, and sample prep works through its queue one sample at a
 * time. Results go to the sample, measurement, system test and linearity services and to CSV.
 * Command failures either cancel the whole operation or clear the failing device's queue.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class InherentViscosityAnalyzer : BaseService, IInherentViscosityAnalyzer
    {
        private readonly IUserSettingService userSettingService;
        private readonly IHardwareService hardwareService;
        private readonly ILoggingService loggingService;
        private readonly ISampleService sampleService;
        private readonly IInjectionService injectionService;
        private readonly IMeasurementService measurementService;
        private readonly IDbToCsvService dbToCsvService;
        private readonly ISystemTestService systemTestService;
        private readonly IEmbeddedCommandMethodService embeddedCommandMethodService;
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IMainDataSender mainDataSender;
        private readonly IStirrerDataReceiver stirrerDataReceiver;
        private readonly IStirrerDataSender stirrerDataSender;
        private readonly ILinearityStatisticService linearityStatisticService;
        /// <summary>
        /// Holds the run state that every method shares: the phase flags, CurrentState and the
        /// measurement lists. The measurement handler reads CurrentState and four gate flags to
        /// decide where each reading goes. ExecuteMethod reads the Is...Method flags to decide what
        /// follows a finished method. A flag set or cleared in the wrong place therefore changes
        /// which phase runs next.
        /// </summary>
        public AnalyzerInfo AnalyzerInfo { get; set; }
        
        public event EventHandler<SystemChecksResultEventArgs> LinearityCheckCompleted;
        public event EventHandler<SystemChecksResultEventArgs> RatioStabilityCheckCompleted;
        public event EventHandler SamplePrepCompleted;
        public event EventHandler PrepareSystemForUseCompleted;
        public event EventHandler QuickPrepMethodCompleted;
        public event EventHandler SampleStatusUpdated;
        public event EventHandler ProductionSamplingStarted;
        public event EventHandler SampleAnalysisCompleted;
        public event EventHandler OperationCanceled;
        public event EventHandler SamplePrepInitCompleted;
        public event EventHandler QueuedSamplePrepped;
        /// <summary>
        /// One source is shared by every ExecuteMethod call, including methods started from inside
        /// another one. CancelOperation cancels it. ExecuteMethod replaces it with a fresh source
        /// once it has been cancelled, so a later method does not stop at its first step.
        /// </summary>
        private CancellationTokenSource executeMethodCancellationToken = new CancellationTokenSource();

        public InherentViscosityAnalyzer(IHardwareService hardwareService,
            ISampleService sampleService,
            IInjectionService injectionService,
            IMeasurementService measurementService,
            IUserSettingService userSettingService,
            ILoggingService loggingService,            
            IUserSettingNotifier userSettingNotifier,
            IDbToCsvService dbToCsvService,
            ISystemTestService systemTestService,
            IMainDataReceiver mainDataReceiver,
            IMainDataSender mainDataSender,
            IStirrerDataReceiver stirrerDataReceiver,
            IStirrerDataSender stirrerDataSender,
            ILinearityStatisticService linearityStatisticService,
            IEmbeddedCommandMethodService embeddedCommandMethodService
            ) : base(mainDataSender, stirrerDataSender, userSettingService, userSettingNotifier)
        {
            this.userSettingService = userSettingService;
            this.hardwareService = hardwareService;
            this.sampleService = sampleService;
            this.injectionService = injectionService;
            this.measurementService = measurementService;
            this.loggingService = loggingService;
            this.mainDataReceiver = mainDataReceiver;
            this.mainDataSender = mainDataSender;
            this.stirrerDataReceiver = stirrerDataReceiver;
            this.stirrerDataSender = stirrerDataSender;
            this.linearityStatisticService = linearityStatisticService;
            this.dbToCsvService = dbToCsvService;
            this.systemTestService = systemTestService;
            this.embeddedCommandMethodService = embeddedCommandMethodService;
            // AnalyzerInfo is built before the handlers are attached, because every handler reads
            // it as soon as an event arrives.
            SetupProperties();
            SetupEvents();
        }

        private void SetupEvents()
        {
            // Each handler is removed before it is added, so calling SetupEvents more than once
            // still leaves a single subscription per event. Removing a handler that is not
            // attached does nothing. The receiver handler serves both receivers, and the sender
            // handler serves both senders.
            mainDataReceiver.MeasurementDataReceived -= DataReceiver_MeasurementDataReceived;
            mainDataReceiver.MeasurementDataReceived += DataReceiver_MeasurementDataReceived;
            mainDataReceiver.CommandFailedReceived -= DataReceiver_CommandFailedReceived;
            mainDataReceiver.CommandFailedReceived += DataReceiver_CommandFailedReceived;
            mainDataSender.CommandFailedReceived -= DataSender_CommandFailedReceived;
            mainDataSender.CommandFailedReceived += DataSender_CommandFailedReceived;
            stirrerDataReceiver.CommandFailedReceived -= DataReceiver_CommandFailedReceived;
            stirrerDataReceiver.CommandFailedReceived += DataReceiver_CommandFailedReceived;
            stirrerDataSender.CommandFailedReceived -= DataSender_CommandFailedReceived;
            stirrerDataSender.CommandFailedReceived += DataSender_CommandFailedReceived;
        }

        /// <summary>
        /// While a method or analyzer operation is running, a failed command cancels the whole
        /// operation. Otherwise only the failing device is cleared. An autosampler command clears
        /// the autosampler queue. A syringe pump command clears both the injection and the sample
        /// prep syringe queues. In both cases the main sender's pending operation is cancelled,
        /// even when the failure came from the stirrer sender. A failure of any other command does
        /// nothing here.
        /// </summary>
        private async void DataSender_CommandFailedReceived(object sender, CommandFailedReceivedEventArgs e)
        {
            if (AnalyzerInfo.IsRunningAMethod || AnalyzerInfo.IsRunningAnalyzerOperation)
            {
                await CancelOperation();
            }
            else if (Commands.IsAutoSamplerCmd(e.CommandFailed.Command))
            {
                await hardwareService.AutoSamplerClearQueue();
                mainDataSender.CancelOperation();
            }
            else if (Commands.IsSyringePumpCmd(e.CommandFailed.Command))
            {
                await hardwareService.SyringeClearQueue(((int)SyringeDevice.Injection).ToString());
                await hardwareService.SyringeClearQueue(((int)SyringeDevice.SamplePrep).ToString());
                mainDataSender.CancelOperation();
            }            
        }

        /// <summary>
        /// Makes the same decision as DataSender_CommandFailedReceived, applied to failures
        /// reported by the main and stirrer receivers.
        /// </summary>
        private async void DataReceiver_CommandFailedReceived(object sender, CommandFailedReceivedEventArgs e)
        {
            if (AnalyzerInfo.IsRunningAMethod || AnalyzerInfo.IsRunningAnalyzerOperation)
            {
                await CancelOperation();
            }
            else if (Commands.IsAutoSamplerCmd(e.CommandFailed.Command))
            {
                await hardwareService.AutoSamplerClearQueue();
                mainDataSender.CancelOperation();
            }
            else if (Commands.IsSyringePumpCmd(e.CommandFailed.Command))
            {
                await hardwareService.SyringeClearQueue(((int)SyringeDevice.Injection).ToString());
                await hardwareService.SyringeClearQueue(((int)SyringeDevice.SamplePrep).ToString());
                mainDataSender.CancelOperation();
            }
        }

        private void SetupProperties()
        {
            // Starts in Idle with every phase flag false, empty measurement lists, no current
            // injection or samples, and IndexOfLinearityMeasurement at 0. LinearityMeasurements is
            // an array of five lists whose entries start out null. EnsureLinearity adds to the
            // entry at IndexOfLinearityMeasurement, so that entry has to exist before linearity
            // readings arrive.
            AnalyzerInfo = new AnalyzerInfo
            {
                CurrentState = SystemState.Idle,
                EnsuredSolventPumpRunning = false,
                IsEnsuringSolventPumpRunning = false,
                IsRunningAnalysis = false,
                IsRunningAMethod = false,
                IsAnalyzingFirstSample = false,
                HasStartedGuidedSampleWeighing = false,
                IsAnalyzingLastSample = false,
                IsRunningPrepareSystemForUseMethod = false,
                IsRunningLinearityTest = false,
                IsRunningRatioStabilityTest = false,
                FirstLoadingMethodCompleted = false,
                HasSentLastMethodStep = false,
                IsOnlyRunningRatioStabilityTest = false,
                IsPreparingSample = false,
                IsRunningFirstLoadingMethod = false,
                IsRunningPostInjectionMethod = false,
                IsRunningPreInjectionMethod = false,
                IsRunningSamplePrepCompletedMethod = false,
                IsRunningSamplePrepInitMethod = false,
                IsRunningSecondLoadingMethod = false,
                IsRunningSystemTestsStandalone = false,
                PostInjectionMethodCompleted = false,
                PreInjectionMethodCompleted = false,
                SecondLoadingMethodCompleted = false,
                SolventPumpMeasurements = new List<Measurement>(),
                RatioStabilityMeasurements = new List<Measurement>(),
                LinearityMeasurements = new List<Measurement>[5],
                LinearityStatistic = new LinearityStatistic(),
                IndexOfLinearityMeasurement = 0,
                FirstInjectionBaselineMeasurements = new List<Measurement>(),
                SecondInjectionBaselineMeasurements = new List<Measurement>(),
                FirstInjectionMeasurements = new List<Measurement>(),
                SecondInjectionMeasurements = new List<Measurement>(),
                CurrentInjection = null,
                CurrentSampleStatistic = null,
                FirstInjectionSample = null,
                SecondInjectionSample = null,
                SamplePrepSample = null,
                AutomaticallyRunSamplePrepWithGuidedWeighingEnabled = false,
                IsRunningQuickPrepMethod = false,
                FirstInjectionCompleted = false,
                SecondInjectionCompleted = false
            };
        }

        /// <summary>
        /// Resets the devices only when no method, analyzer operation or analysis sampling is
        /// running; otherwise it returns without doing anything. After the reset it waits one
        /// second before sending further commands. It then turns the solvent pump back on at its
        /// last speed if the pump had been turned on, and finally tells both senders they are
        /// connected and verified.
        /// </summary>
        public async Task ResetDevice()
        {
            if (!AnalyzerInfo.IsRunningMethod && !AnalyzerInfo.IsRunningAnalyzerOperation && !hardwareService.HardwareInfo.IsAnalysisSampling)
            {
                await hardwareService.ResetDevice(DeviceType.All);
                await Task.Delay(1000);

                if (hardwareService.HardwareInfo.HasSolventPumpBeenTurnedOn)
                    await hardwareService.StartSolventPump(hardwareService.HardwareInfo.LastSolventPumpOnSpeed);

                mainDataSender.OnConnectedAndVerified();
                stirrerDataSender.OnConnectedAndVerified();
            }
        }

        private async void ResetHardware(object sender, System.Timers.ElapsedEventArgs e)
        {
            await ResetDevice();
        }

        #region On Event Methods
        /// <summary>
        /// Each raiser invokes its event with ?.Invoke, so nothing happens when no handler is
        /// attached.
        /// </summary>
        private void OnSamplePrepInitCompleted()
        {
            SamplePrepInitCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnAddedWashSampleToQueue()
        {
            SamplePrepInitCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnQueuedSamplePrepped()
        {
            QueuedSamplePrepped?.Invoke(this, new System.EventArgs());
        }

        private void OnSamplePrepCompleted()
        {
            SamplePrepCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnPrepareSystemForUseCompleted()
        {
            PrepareSystemForUseCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnQuickPrepMethodCompleted()
        {
            QuickPrepMethodCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnSampleStatusUpdated()
        {
            SampleStatusUpdated?.Invoke(this, new System.EventArgs());
        }

        private void OnProductionSamplingStarted()
        {
            ProductionSamplingStarted?.Invoke(this, new System.EventArgs());
        }

        private void OnSampleAnalysisCompleted()
        {
            SampleAnalysisCompleted?.Invoke(this, new System.EventArgs());
        }

        private void OnCancelOperation()
        {
            OperationCanceled?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Clears IsRunningLinearityTest before raising the event, so handlers already see the test
        /// as stopped.
        /// </summary>
        private void OnLinearityCheckCompleted(SystemChecksResultEventArgs result)
        {
            AnalyzerInfo.IsRunningLinearityTest = false;
            LinearityCheckCompleted?.Invoke(this, result);
        }

        /// <summary>
        /// Unlike the linearity raiser, this one leaves IsRunningRatioStabilityTest as it is;
        /// callers that had the test running clear it themselves.
        /// </summary>
        private void OnRatioStabilityCheckCompleted(SystemChecksResultEventArgs result)
        {
            RatioStabilityCheckCompleted?.Invoke(this, result);
        }
        #endregion

        /// <summary>
        /// The key is matched to UserSettingKey by name, so a key with no matching member, or a
        /// member with no case below, is ignored. Each case parses the text and stores it in
        /// hardwareService.SystemInfo or AnalyzerInfo. A value that fails to parse leaves the old
        /// setting unchanged; SystemTestsResetTime is the only case that falls back to a default
        /// instead. Numbers are parsed with the current culture. Option-based settings read
        /// optionValue rather than value, so optionValue must be non-null for those keys.
        /// </summary>
        public override async void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            if (Enum.TryParse(key, out UserSettingKey userSettingKey))
            {
                switch (userSettingKey)
                {
                    case UserSettingKey.NumberOfWindowsToEnsureRatioStability:
                        if (int.TryParse(value, out int numOfWindows))
                        {
                            hardwareService.SystemInfo.NumberOfWindowsToEnsureRatioStability = numOfWindows;
                        }
                        break;
                    case UserSettingKey.PercentageAdditionalWindowsAreWithinBaselineWindow:
                        if (double.TryParse(value, out double percentage))
                        {
                            hardwareService.SystemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow = percentage;
                        }
                        break;
                    case UserSettingKey.PercentDifferenceBetweenMinAndMaxMeasurements:
                        if (double.TryParse(value, out double percentDiff))
                        {
                            hardwareService.SystemInfo.PercentDifferenceBetweenMinAndMaxMeasurements = percentDiff;
                        }
                        break;
                    case UserSettingKey.SolventPumpOnThreshold:
                        if (double.TryParse(value, out double solventPumpOnThreshold))
                        {
                            hardwareService.SystemInfo.SolventPumpOnThreshold = solventPumpOnThreshold;
                        }
                        break;
                    case UserSettingKey.TransducerMaxPsi:
                        if (double.TryParse(value, out double transducerMaxPsi))
                        {
                            hardwareService.SystemInfo.TransducerMaxPsi = transducerMaxPsi;
                        }
                        break;
                    case UserSettingKey.NumberOfMeasurementsToEnsureSolventPumpIsRunning:
                        if (int.TryParse(value, out int numberOfMeasurementsToEnsureSolventPump))
                        {
                            hardwareService.SystemInfo.NumberOfMeasurementsToEnsureSolventPumpIsRunning = numberOfMeasurementsToEnsureSolventPump;
                        }
                        break;
                    case UserSettingKey.NumberOfBaselineMeasurements:
                        if (int.TryParse(value, out int numberOfBaselineMeasurements))
                        {
                            hardwareService.SystemInfo.NumberOfBaselineMeasurements = numberOfBaselineMeasurements;
                        }
                        break;
                    case UserSettingKey.NumberOfPlateauMeasurements:
                        if (int.TryParse(value, out int numberOfPlateauMeasurements))
                        {
                            hardwareService.SystemInfo.NumberOfPlateauMeasurements = numberOfPlateauMeasurements;
                        }
                        break;
                    case UserSettingKey.NumberOfPlateauToBaselineMeasurements:
                        if (int.TryParse(value, out int numberOfPlateauToBaselineMeasurements))
                        {
                            hardwareService.SystemInfo.NumberOfPlateauToBaselineMeasurements = numberOfPlateauToBaselineMeasurements;
                        }
                        break;
                    case UserSettingKey.NumberOfTransitionMeasurements:
                        if (int.TryParse(value, out int numberOfTransitionMeasurements))
                        {
                            hardwareService.SystemInfo.NumberOfTransitionMeasurements = numberOfTransitionMeasurements;
                        }
                        break;
                    case UserSettingKey.PercentOfBaselineUsedInCalculation:
                        if (double.TryParse(value, out double percentOfBaselineUsedInCalculation))
                        {
                            hardwareService.SystemInfo.PercentOfBaselineUsedInCalculation = percentOfBaselineUsedInCalculation;
                        }
                        break;
                    case UserSettingKey.PercentOfPlateauUsedInCalculation:
                        if (double.TryParse(value, out double percentOfPlateauUsedInCalculation))
                        {
                            hardwareService.SystemInfo.PercentOfPlateauUsedInCalculation = percentOfPlateauUsedInCalculation;
                        }
                        break;
                    case UserSettingKey.MaximumLengthOfTimeToAchieveAnyState:
                        if (int.TryParse(value, out int maximumLengthOfTimeToAchieveAnyState))
                        {
                            hardwareService.SystemInfo.MaximumLengthOfTimeToAchieveAnyState = maximumLengthOfTimeToAchieveAnyState;
                        }
                        break;
                    // Parsed as an int, so a value such as "2.5" fails to parse and the previous
                    // limit stays.
                    case UserSettingKey.MaximumPercentDifferenceBetweenLinearitySets:
                        if (int.TryParse(value, out int maxPercentDiffBtwLinearitySets))
                        {
                            hardwareService.SystemInfo.MaxPercentDiffBtwLinearitySets = maxPercentDiffBtwLinearitySets;
                        }
                        break;
                    case UserSettingKey.PumpSpeedAt20Percent:
                        if (float.TryParse(value, out float solventPump20Speed))
                        {
                            hardwareService.SystemInfo.SolventPump20Speed = solventPump20Speed;
                        }
                        break;
                    case UserSettingKey.PumpSpeedAt40Percent:
                        if (float.TryParse(value, out float solventPump40Speed))
                        {
                            hardwareService.SystemInfo.SolventPump40Speed = solventPump40Speed;
                        }
                        break;
                    case UserSettingKey.PumpSpeedAt60Percent:
                        if (float.TryParse(value, out float solventPump60Speed))
                        {
                            hardwareService.SystemInfo.SolventPump60Speed = solventPump60Speed;
                        }
                        break;
                    case UserSettingKey.PumpSpeedAt80Percent:
                        if (float.TryParse(value, out float solventPump80Speed))
                        {
                            hardwareService.SystemInfo.SolventPump80Speed = solventPump80Speed;
                        }
                        break;
                    case UserSettingKey.AcquisitionSamplingPeriod:
                        if (double.TryParse(value, out double acquisitionSamplingPeriod))
                        {
                            hardwareService.SystemInfo.AcquisitionSamplingPeriod = acquisitionSamplingPeriod;
                            // Acquisition is started again only while an analysis is running;
                            // otherwise the new period is only stored.
                            if (AnalyzerInfo.IsRunningAnalysis)
                                await hardwareService.StartAcquisition();
                        }
                        break;
                    // Reads optionValue.Value. Enabling starts idle sampling only when no analysis
                    // is running, so enabling it during an analysis only stores the flag.
                    // Disabling stops idle sampling only if HardwareInfo says it was started.
                    case UserSettingKey.IdleSamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out bool isIdleSamplingEnabled))
                        {
                            hardwareService.SystemInfo.IsIdleSamplingEnabled = isIdleSamplingEnabled;
                            if (!AnalyzerInfo.IsRunningAnalysis && isIdleSamplingEnabled)
                                await hardwareService.StartIdleSampling();
                            else if (hardwareService.HardwareInfo.IsIdleSamplingStarted && !isIdleSamplingEnabled)
                                await hardwareService.StopIdleSampling();
                        }
                        break;
                    case UserSettingKey.SystemTestsResetTime:
                        if (TimeSpan.TryParse(value, out TimeSpan systemTestsResetTime))
                        {
                            AnalyzerInfo.SystemTestsResetTime = systemTestsResetTime;
                        }
                        else
                        {
                            // An unparseable time resets the value to six hours rather than
                            // keeping the previous time.
                            AnalyzerInfo.SystemTestsResetTime = new TimeSpan(6, 0, 0);
                        }
                        break;
                    case UserSettingKey.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled:
                        if (bool.TryParse(optionValue.Value, out bool automaticallyRunSamplePrepWithGuidedWeighing))
                        {
                            AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled = automaticallyRunSamplePrepWithGuidedWeighing;
                        }
                        break;
                    // Parses the option's key, not its value, after trimming trailing percent
                    // signs and spaces, and stores the result as a fraction. A key of "85 %" trims
                    // to "85" and is stored as 0.85.
                    case UserSettingKey.MaximumPercentageP2OfMaxTransducerValueAtPleateau:
                        if (double.TryParse(optionValue.Key.TrimEnd('%', ' '), out double maxTransducerValueAtPleateau))
                        {
                            hardwareService.SystemInfo.MaximumPercentageP2OfMaxTransducerValueAtPleateau = maxTransducerValueAtPleateau / 100.0;
                        }
                        break;
                    case UserSettingKey.DensityCorrectionEnabled:
                        if (bool.TryParse(optionValue.Value, out bool densityCorrectionEnabled))
                        {
                            AnalyzerInfo.IsDensityCorrectionEnabled = densityCorrectionEnabled;
                        }
                        break;
                    case UserSettingKey.AlwaysRunRatioStabilityCheck:
                        if (bool.TryParse(optionValue.Value, out bool alwaysRunRatioStabilityCheck))
                        {
                            AnalyzerInfo.AlwaysRunRatioStabilityCheck = alwaysRunRatioStabilityCheck;
                        }
                        break;
                    case UserSettingKey.AlwaysRunLinearityCheck:
                        if (bool.TryParse(optionValue.Value, out bool alwaysRunLinearity))
                        {
                            AnalyzerInfo.AlwaysRunLinearityCheck = alwaysRunLinearity;
                        }
                        break;
                    // The option value is parsed as an integer and cast directly to
                    // InjectionSchemes. An enum cast does not check that the number names a
                    // defined scheme.
                    case UserSettingKey.InjectionScheme:
                        if (int.TryParse(optionValue.Value, out int injectionScheme))
                        {
                            AnalyzerInfo.InjectionScheme = (InjectionSchemes)injectionScheme;
                        }
                        break;
                    // Ignores both value and optionValue and reads the solvent from the user
                    // setting service instead.
                    case UserSettingKey.SolventBeingUsed:
                        AnalyzerInfo.SolventBeingUsed = userSettingService.GetSolventBeingUsed();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the method's steps on the thread pool in SequenceValue order, awaiting each
        /// hardware call, and checks the shared cancellation source before every step. When the
        /// last step has been sent, the first matching Is...Method flag in AnalyzerInfo picks what
        /// follows, and that can start the next method from inside this call. sample is null when
        /// called from RunPostInjectionMethod and for the sample-prep-completed method.
        /// </summary>
        public async Task ExecuteMethod(EmbeddedCommandMethod embeddedCommandMethod, Sample sample)
        {
            // A source cancelled by an earlier CancelOperation is replaced here, so this run is
            // not stopped before it starts. The finally block also replaces the source after a
            // cancelled run.
            if (executeMethodCancellationToken.IsCancellationRequested)
                executeMethodCancellationToken = new CancellationTokenSource();

            try
            {
                // The token passed to Task.Run only keeps the delegate from starting. A cancel
                // after the delegate has started is caught by the per-step check. If the token is
                // already cancelled, awaiting Task.Run throws TaskCanceledException, which the
                // empty catch below absorbs.
                await Task.Run(async () =>
                {
                    AnalyzerInfo.IsRunningAMethod = true;
                    // Steps run by SequenceValue, not by stored order; a method whose steps are
                    // numbered 3, 1, 2 runs them as 1, 2, 3.
                    var methodSteps = embeddedCommandMethod.EmbeddedCommandSteps.OrderBy(x => x.SequenceValue).ToList();

                    loggingService.SendUIMessage($"{embeddedCommandMethod.Name} method started.");

                    for (int i = 0; i < methodSteps.Count; i++)
                    {
                        // Checked before each step, so a cancel lets the current hardware call
                        // finish and stops before the next one. Returning here skips the flag
                        // reset after the loop, which the finally block performs instead.
                        if (executeMethodCancellationToken.IsCancellationRequested)
                            return;

                        var embeddedCmdStep = methodSteps[i];
                        loggingService.SendUIMessage($"Queued {embeddedCmdStep.EmbeddedCommand.Name} command, step {embeddedCmdStep.SequenceValue}. " +
                            $"{(embeddedCmdStep.ShouldWaitForCompletion ? "Will wait for step to finish." : "")}");                        

                        // The last step is the one whose SequenceValue equals the number of steps,
                        // which relies on the steps being numbered 1 to N. With four steps
                        // numbered 1 to 4, step 4 marks the method as sent. A loop step never
                        // marks it, so a method ending in a loop never reaches the completion
                        // branches below.
                        if (AnalyzerInfo.IsRunningAMethod && embeddedCmdStep.SequenceValue == embeddedCommandMethod.EmbeddedCommandSteps.Count() &&
                            embeddedCmdStep.EmbeddedCommand.CommandId != Commands.LoopMethodUntilOperationCancelled.CommandId)
                        {
                            AnalyzerInfo.HasSentLastMethodStep = true;
                        }
                        
                        var parameters = embeddedCmdStep.EmbeddedCommandStepParameterValues.Select(x => x.Value).ToArray();
                        // The first and last steps always wait for completion, whatever their
                        // ShouldWaitForCompletion setting; middle steps wait only when their
                        // setting asks for it.
                        bool shouldWaitForCompletion = (i == 0 || i == (methodSteps.Count - 1) || embeddedCmdStep.ShouldWaitForCompletion);

                        if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.Delay.CommandId)
                        {
                            // The first parameter is read as seconds, so "2.5" waits 2500 ms. A
                            // value that does not parse skips the wait without any message.
                            if (double.TryParse(embeddedCmdStep.EmbeddedCommandStepParameterValues[0].Value.ToString(),
                                out double delay))
                            {
                                loggingService.SendUIMessage($"{embeddedCommandMethod.Name} method is waiting for {delay} seconds.");
                                await Task.Delay((int)(delay * 1000));
                                loggingService.SendUIMessage($"{embeddedCmdStep.EmbeddedCommand.Name} command finished.");
                            }
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.LoopMethodUntilOperationCancelled.CommandId)
                        {
                            // Setting i to -1 makes the loop's increment restart the method at its
                            // first step. The method then repeats until the cancellation check
                            // returns.
                            i = -1; // Set to -1 since i will be incremented
                        }
                        else if(embeddedCmdStep.EmbeddedCommand.CommandId == Commands.MoveAutoSamplerToCurrentSample.CommandId)
                        {
                            await hardwareService.MoveAutoSamplerToCurrentSample(sample, shouldWaitForCompletion);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.StartMotorsWhereSamplesPresent.CommandId)
                        {
                            await StartMotorsWhereSamplesPresent();
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.TurnOffMotorForCurrentSample.CommandId)
                        {
                            await TurnOffMotorForCurrentSample(sample);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.MoveAutoSamplerToWash.CommandId)
                        {
                            await hardwareService.MoveAutoSamplerToWash(shouldWaitForCompletion);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.AutoSamplerNeedleUp.CommandId)
                        {
                            await hardwareService.AutoSamplerNeedleUp(shouldWaitForCompletion);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.AutoSamplerNeedleDown.CommandId)
                        {
                            await hardwareService.AutoSamplerNeedleDown(shouldWaitForCompletion);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.MoveAutoSamplerToPosition.CommandId)
                        {
                            await hardwareService.MoveAutoSamplerToVial(parameters[0], shouldWaitForCompletion);
                        }
                        else if (embeddedCmdStep.EmbeddedCommand.CommandId == Commands.SyringePullHalfCalcVolume.CommandId)
                        {
                            // The third parameter is replaced by half the sample's volume, and the
                            // step is queued as a plain SyringePull; a sample volume of 10 pulls
                            // 5. This step needs a non-null sample.
                            parameters = new string[] { parameters[0], parameters[1], (sample.Volume / 2).ToString() };
                            await hardwareService.QueueCommand(Commands.SyringePull, parameters, shouldWaitForCompletion);
                        }
                        else
                        {
                            // Any other command is queued with its stored parameter values
                            // unchanged.
                            await hardwareService.QueueCommand(embeddedCmdStep.EmbeddedCommand, parameters,
                                shouldWaitForCompletion);
                        }

                        // Only one branch runs, tried in this order, so when several Is...Method
                        // flags are set at once the earlier one wins. A branch that starts another
                        // method awaits it here. This call therefore returns only after the
                        // chained method has finished, and its own reset after the loop runs after
                        // the chained method's reset.
                        if (AnalyzerInfo.IsRunningAMethod && AnalyzerInfo.HasSentLastMethodStep)
                        {
                            loggingService.SendUIMessage($"{embeddedCommandMethod.Name} method finished.");

                            // Pre-injection leads directly to the first loading method.
                            // IsAnalyzingFirstSample is set first so that the first-loading branch
                            // starts injection 1 when loading finishes.
                            if (AnalyzerInfo.IsRunningPreInjectionMethod)
                            {
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsRunningPreInjectionMethod = false;
                                AnalyzerInfo.PreInjectionMethodCompleted = true;
                                AnalyzerInfo.IsAnalyzingFirstSample = true;
                                AnalyzerInfo.CurrentState = SystemState.RunningLoadingMethod;
                                await RunFirstLoadingMethod();
                            }
                            else if (AnalyzerInfo.IsRunningPostInjectionMethod)
                            {
                                // Post-injection ends the run: analysis stops,
                                // SampleAnalysisCompleted is raised, idle sampling starts again
                                // and the state returns to Idle.
                                AnalyzerInfo.IsRunningPostInjectionMethod = false;
                                AnalyzerInfo.PostInjectionMethodCompleted = true;
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsRunningAnalysis = false;
                                OnSampleAnalysisCompleted();
                                await hardwareService.StartIdleSampling();
                                loggingService.SendUIMessage("Started idle sampling back up.");

                                AnalyzerInfo.CurrentState = SystemState.Idle;
                            }
                            else if (AnalyzerInfo.IsRunningFirstLoadingMethod)
                            {
                                // For the first sample, or in classic mode, injection 1 is created
                                // and the state moves to RunAnalysis so readings reach
                                // RunAnalysis. The completed flag is cleared again because the
                                // injection has already begun. In any other case, as when rapid
                                // fire loads the next sample during injection 2,
                                // FirstLoadingMethodCompleted stays true for RunAnalysis to pick
                                // up after injection 2. Acquisition is started in both cases.
                                AnalyzerInfo.IsRunningFirstLoadingMethod = false;
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.FirstLoadingMethodCompleted = true;
                                if (AnalyzerInfo.IsAnalyzingFirstSample || AnalyzerInfo.IsClassicMode)
                                {
                                    AnalyzerInfo.FirstLoadingMethodCompleted = false;
                                    AnalyzerInfo.IsAnalyzingFirstSample = false;
                                    hardwareService.HardwareInfo.IsIdleSamplingStarted = false;
                                    AnalyzerInfo.IsRunningAnalysis = true;
                                    await CreateInjection(1);
                                    AnalyzerInfo.CurrentState = SystemState.RunAnalysis;
                                    OnProductionSamplingStarted();
                                    loggingService.SendUIMessage($"Started collecting injection {AnalyzerInfo.CurrentInjectionNumber} measurements for {sample.Name}.");
                                }
                                await hardwareService.StartAcquisition();
                            }
                            else if (AnalyzerInfo.IsRunningSecondLoadingMethod)
                            {
                                // Only the flag is set. RunAnalysis checks
                                // SecondLoadingMethodCompleted on each reading and starts
                                // injection 2 once it sees the flag.
                                AnalyzerInfo.IsRunningSecondLoadingMethod = false;
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.SecondLoadingMethodCompleted = true;
                            }
                            else if (AnalyzerInfo.IsRunningSamplePrepInitMethod)
                            {
                                // After sample prep initialization, preparing moves on to
                                // PrepareNextQueuedSample. When guided weighing is set to run
                                // automatically or has already started, nothing further starts
                                // here.
                                AnalyzerInfo.IsPreparingSample = false;
                                AnalyzerInfo.IsRunningSamplePrepInitMethod = false;
                                AnalyzerInfo.IsRunningSamplePrepCompletedMethod = false;
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                OnSamplePrepInitCompleted();
                                if (!AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled && !AnalyzerInfo.HasStartedGuidedSampleWeighing)
                                    await PrepareNextQueuedSample();
                            }
                            else if (AnalyzerInfo.IsPreparingSample)
                            {
                                // Read back first: the copy held here still has the status from before
                                // PrepareNextQueuedSample moved it on, and UpdateSample writes the status.
                                AnalyzerInfo.SamplePrepSample = sampleService.GetSample(AnalyzerInfo.SamplePrepSample.Id);
                                // The latest ambient temperature reading is set on the freshly
                                // read copy. The copy is saved, and the sample then moves one more
                                // stage on.
                                AnalyzerInfo.SamplePrepSample.AmbientTemperature = hardwareService.HardwareInfo.LastTemp4Reading;
                                await sampleService.UpdateSample(AnalyzerInfo.SamplePrepSample);
                                await sampleService.SampleToNextStage(AnalyzerInfo.SamplePrepSample.Id);
                                OnSampleStatusUpdated();

                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsPreparingSample = false;
                                AnalyzerInfo.IsRunningSamplePrepInitMethod = false;
                                AnalyzerInfo.IsRunningSamplePrepCompletedMethod = false;
                                OnQueuedSamplePrepped();
                                // Calling PrepareNextQueuedSample again is what walks the queue:
                                // each call prepares one sample, and this branch triggers the next
                                // call when that sample's method finishes. The walk goes on until
                                // no queued sample is left, except under guided weighing.
                                if (!AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled && !AnalyzerInfo.HasStartedGuidedSampleWeighing)
                                    await PrepareNextQueuedSample();
                            }
                            else if (AnalyzerInfo.IsRunningSamplePrepCompletedMethod)
                            {
                                // The sample-prep-completed method closes sample prep: all prep
                                // flags are cleared and SamplePrepCompleted is raised. This is the
                                // same event the early returns in the prep methods raise.
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsPreparingSample = false;
                                AnalyzerInfo.IsRunningSamplePrepInitMethod = false;
                                AnalyzerInfo.IsRunningSamplePrepCompletedMethod = false;
                                OnSamplePrepCompleted();
                            }
                            else if (AnalyzerInfo.IsRunningPrepareSystemForUseMethod)
                            {
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsRunningPrepareSystemForUseMethod = false;
                                OnPrepareSystemForUseCompleted();
                            }
                            else if (AnalyzerInfo.IsRunningQuickPrepMethod)
                            {
                                AnalyzerInfo.HasSentLastMethodStep = false;
                                AnalyzerInfo.IsRunningQuickPrepMethod = false;
                                OnQuickPrepMethodCompleted();
                            }
                        }
                    }
                    // Reached only when the loop ran to its end without a cancel; a cancelled run
                    // resets the same two flags in the finally block.
                    AnalyzerInfo.IsRunningAMethod = false;
                    AnalyzerInfo.HasSentLastMethodStep = false;
                }, executeMethodCancellationToken.Token);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                // The shared field is checked when the run finishes. After a cancel, the flags are
                // reset and a fresh source is created so later methods can run.
                if (executeMethodCancellationToken.IsCancellationRequested)
                {
                    loggingService.SendUIMessage($"Canceled {embeddedCommandMethod.Name} method execution.");
                    AnalyzerInfo.IsRunningAMethod = false;
                    AnalyzerInfo.HasSentLastMethodStep = false;
                    executeMethodCancellationToken = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// The shared source is cancelled first so running methods stop at their next step, and
        /// AnalyzerInfo and both senders are reset before any hardware command is sent. The
        /// hardware is then brought to rest in order: solvent pump off, idle sampling on, the
        /// autosampler and both syringe queues cleared, the autosampler moved to wash, and both
        /// syringes initialized. OperationCanceled is raised only after all of these calls have
        /// been awaited.
        /// </summary>
        public async Task CancelOperation()
        {
            loggingService.SendUIMessage("Operation canceled.");
            executeMethodCancellationToken.Cancel();
            AnalyzerInfo.CancelOperation();
            mainDataSender.CancelOperation();
            stirrerDataSender.CancelOperation();

            await hardwareService.StopSolventPump();
            await hardwareService.StartIdleSampling();
            await hardwareService.AutoSamplerClearQueue();
            await hardwareService.SyringeClearQueue(((int)SyringeDevice.Injection).ToString());
            await hardwareService.SyringeClearQueue(((int)SyringeDevice.SamplePrep).ToString());
            await hardwareService.MoveAutoSamplerToWash(true, true);
            await hardwareService.InitializeSyringe(((int)SyringeDevice.Injection).ToString());
            await hardwareService.InitializeSyringe(((int)SyringeDevice.SamplePrep).ToString());
            OnCancelOperation();
        }

        /// <summary>
        /// Prepares one queued sample per call. When the queue is empty, it runs the
        /// sample-prep-completed method with a null sample, and that method's completion raises
        /// SamplePrepCompleted. A missing or empty method raises SamplePrepCompleted straight away
        /// and returns.
        /// </summary>
        public async Task PrepareNextQueuedSample()
        {
            var samplePrepSample = sampleService.GetNextQueuedSample();
            if (samplePrepSample != null)
            {
                // The method is checked before the sample moves on, so a sample that cannot be
                // prepped stays queued.
                var method = embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.SamplePrepMethod);
                if (method == null)
                {
                    loggingService.SendUIMessage($"Sample prep method not set.");
                    OnSamplePrepCompleted();
                    return;
                }
                else if (method.EmbeddedCommandSteps.Count() <= 0)
                {
                    loggingService.SendUIMessage($"Sample prep method has no embedded command steps.");
                    OnSamplePrepCompleted();
                    return;
                }
                // The flag and the sample are set before ExecuteMethod runs, so that the method's
                // completion branch for IsPreparingSample finds them.
                AnalyzerInfo.IsPreparingSample = true;
                AnalyzerInfo.SamplePrepSample = samplePrepSample;
                await sampleService.SampleToNextStage(samplePrepSample.Id);
                OnSampleStatusUpdated();
                loggingService.SendUIMessage($"Preparing {samplePrepSample.Name} sample.");
                await ExecuteMethod(method, samplePrepSample);
            }
            else
            {
                loggingService.SendUIMessage($"Finished preparing all samples.");
                var method = embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.SamplePrepCompletedMethod);
                if (method == null)
                {
                    loggingService.SendUIMessage($"Sample prep completed method not set.");
                    OnSamplePrepCompleted();
                    return;
                }
                else if (method.EmbeddedCommandSteps.Count() <= 0)
                {
                    loggingService.SendUIMessage($"Sample prep completed method has no embedded command steps.");
                    OnSamplePrepCompleted();
                    return;
                }
                // This flag sends the method's completion to the branch that clears the prep flags
                // and raises SamplePrepCompleted.
                AnalyzerInfo.IsRunningSamplePrepCompletedMethod = true;
                await ExecuteMethod(method, samplePrepSample);
            }
        }

        /// <summary>
        /// With guided weighing set to run automatically, the sample comes from the pre-weigh list;
        /// otherwise it comes from the queue. The sample is only stored here, not moved a stage.
        /// The init method's completion then continues with PrepareNextQueuedSample, except under
        /// guided weighing. No sample, or a missing or empty init method, raises
        /// SamplePrepCompleted at once.
        /// </summary>
        public async Task RunSamplePrepInit()
        {
            Sample samplePrepSample;
            if (AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled)
            {
                samplePrepSample = sampleService.GetNextPreWeighSample();
            }
            else
            {
                samplePrepSample = sampleService.GetNextQueuedSample();
            }

            if (samplePrepSample != null)
            {
                AnalyzerInfo.SamplePrepSample = samplePrepSample;
                var method = embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.SamplePrepInitMethod);
                if (method == null)
                {
                    loggingService.SendUIMessage($"Sample prep initialization method not set.");
                    OnSamplePrepCompleted();
                    return;
                }
                else if (method.EmbeddedCommandSteps.Count() <= 0)
                {
                    loggingService.SendUIMessage($"Sample prep initialization method has no embedded command steps.");
                    OnSamplePrepCompleted();
                    return;
                }
                loggingService.SendUIMessage($"Running sample prep initialization.");
                AnalyzerInfo.IsRunningSamplePrepInitMethod = true;
                await ExecuteMethod(method, samplePrepSample);
            }
            else
            {
                loggingService.SendUIMessage($"There are no queued samples.");
                OnSamplePrepCompleted();
            }
        }

        /// <summary>
        /// Starts a full run at the solvent pump check. From there, the measurement handler and the
        /// pre-check states carry the run through ratio stability and linearity when AnalyzerUtils
        /// says they are due, then into the pre-injection method and sample analysis.
        /// </summary>
        public async Task RunAllSamples()
        {
            AnalyzerInfo.ResetMeasurementData(false, false);
            await RunSystemPreChecks(SystemState.EnsureSolventPumpRunning);
        }

        /// <summary>
        /// Starts the same pre-check sequence as RunAllSamples; it differs only in the flags passed
        /// to ResetMeasurementData, whose second flag is set when runLinearityCheck is false.
        /// </summary>
        public async Task RunSystemTests(bool runLinearityCheck)
        {
            AnalyzerInfo.ResetMeasurementData(true, !runLinearityCheck);
            await RunSystemPreChecks(SystemState.EnsureSolventPumpRunning);
        }

        /// <summary>
        /// CurrentState is set first because the measurement handler routes each reading by it.
        /// Most states then set the flags that let readings through and start acquisition, and the
        /// next step happens only when a reading arrives. A skipped state calls the next state at
        /// once, so a skipped ratio stability check can run straight on into the pre-injection
        /// method within one call.
        /// </summary>
        private async Task RunSystemPreChecks(SystemState state)
        {
            AnalyzerInfo.CurrentState = state;
            switch(state)
            {
                case SystemState.EnsureSolventPumpRunning:
                    AnalyzerInfo.IsRunningAnalysis = false;
                    AnalyzerInfo.IsRunningRatioStabilityTest = false;
                    AnalyzerInfo.IsRunningLinearityTest = false;
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = true;
                    loggingService.SendUIMessage("Solvent pump turned on to 20 percent speed.");
                    loggingService.SendUIMessage("Ensuring solvent pump is running.");
                    await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump20Speed);
                    // The solvent pump list is cleared so that readings from an earlier attempt do
                    // not count toward this one.
                    AnalyzerInfo.SolventPumpMeasurements.Clear();
                    await hardwareService.StartAcquisition();
                    break;
                case SystemState.EnsureRatioStability:
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    // Reached after the solvent pump check passes. When a ratio stability check is
                    // due, readings are collected by EnsureRatioStability; when it is not,
                    // linearity is tried at the first 20 percent speed instead.
                    if (AnalyzerUtils.ShouldRunRatioStabilityTest(systemTestService.SystemTestLastRan(SystemTests.RatioStabilityTest), AnalyzerInfo))
                    {
                        AnalyzerInfo.IsRunningAnalysis = false;
                        AnalyzerInfo.IsRunningRatioStabilityTest = true;
                        AnalyzerInfo.IsRunningLinearityTest = false;
                        AnalyzerInfo.RatioStabilityMeasurements.Clear();
                        loggingService.SendUIMessage("Running ratio stability check.");
                        await hardwareService.StartAcquisition();
                    }
                    else
                    {
                        AnalyzerInfo.IsRunningRatioStabilityTest = false;
                        loggingService.SendUIMessage("Skipping ratio stability check.");
                        await RunSystemPreChecks(SystemState.EnsureLinearityAt20);
                    }
                    break;
                case SystemState.EnsureLinearityAt20:
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    // This state is reached only when ratio stability was skipped. The pump is
                    // still at the 20 percent speed from the solvent pump check, so no speed
                    // change is sent. When linearity is not due either, acquisition is stopped and
                    // the pre-injection method runs.
                    if (AnalyzerUtils.ShouldRunLinearityTest(systemTestService.SystemTestLastRan(SystemTests.LinearityTest), AnalyzerInfo))
                    {
                        AnalyzerInfo.IsRunningAnalysis = false;
                        AnalyzerInfo.IsRunningRatioStabilityTest = false;
                        AnalyzerInfo.IsRunningLinearityTest = true;
                        // Ratio stability was skipped, so this run starts its own statistic, with
                        // the same header a ratio stability pass gives it.
                        AnalyzerInfo.LinearityStatistic = new LinearityStatistic
                        {
                            Date = System.DateTime.Now,
                            P1Gain = hardwareService.HardwareInfo.CalibrationValues.Pressure1Gain,
                            P1Offset = hardwareService.HardwareInfo.CalibrationValues.Pressure1Offset,
                            P2Gain = hardwareService.HardwareInfo.CalibrationValues.Pressure2Gain,
                            P2Offset = hardwareService.HardwareInfo.CalibrationValues.Pressure2Offset,
                            PassCriteriaPercentDiffRatioMinMax = hardwareService.SystemInfo.PercentDifferenceBetweenMinAndMaxMeasurements,
                            PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow = hardwareService.SystemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow
                        };
                        loggingService.SendUIMessage("Running linearity check.");
                        await hardwareService.StartAcquisition();
                    }
                    else
                    {
                        loggingService.SendUIMessage("Skipping linearity check.");
                        AnalyzerInfo.IsRunningLinearityTest = false;
                        await hardwareService.StopAcquisition();
                        AnalyzerInfo.CurrentState = SystemState.RunningPreInjectionMethod;
                        await RunPreInjectionMethod();
                    }
                    break;
                case SystemState.EnsureLinearityAt40:
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    // Reached after a passed ratio stability check or after a passed first 20
                    // percent linearity set. Whether linearity is due is checked again here. When
                    // it is not, the pre-injection method runs without a further acquisition stop,
                    // because both callers have already stopped acquisition.
                    if (AnalyzerUtils.ShouldRunLinearityTest(systemTestService.SystemTestLastRan(SystemTests.LinearityTest), AnalyzerInfo))
                    {
                        await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump40Speed);
                        AnalyzerInfo.IsRunningAnalysis = false;
                        AnalyzerInfo.IsRunningRatioStabilityTest = false;
                        AnalyzerInfo.IsRunningLinearityTest = true;
                        await hardwareService.StartAcquisition();
                    }
                    else
                    {
                        AnalyzerInfo.IsRunningLinearityTest = false;
                        AnalyzerInfo.CurrentState = SystemState.RunningPreInjectionMethod;
                        await RunPreInjectionMethod();
                    }
                    break;
                case SystemState.EnsureLinearityAt60:
                    // The 60, 80 and second 20 percent states do not ask whether linearity is due;
                    // a run that got this far goes on to each later speed unless a set fails or
                    // times out. Each of these states sets the pump speed before it sets the flags
                    // and starts acquisition.
                    await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump60Speed);
                    AnalyzerInfo.IsRunningAnalysis = false;
                    AnalyzerInfo.IsRunningRatioStabilityTest = false;
                    AnalyzerInfo.IsRunningLinearityTest = true;
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    await hardwareService.StartAcquisition();
                    break;
                case SystemState.EnsureLinearityAt80:
                    await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump80Speed);
                    AnalyzerInfo.IsRunningAnalysis = false;
                    AnalyzerInfo.IsRunningRatioStabilityTest = false;
                    AnalyzerInfo.IsRunningLinearityTest = true;
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    await hardwareService.StartAcquisition();
                    break;
                case SystemState.EnsureLinearityAt20_SecondTime:
                    await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump20Speed);
                    AnalyzerInfo.IsRunningAnalysis = false;
                    AnalyzerInfo.IsRunningRatioStabilityTest = false;
                    AnalyzerInfo.IsRunningLinearityTest = true;
                    AnalyzerInfo.IsEnsuringSolventPumpRunning = false;
                    await hardwareService.StartAcquisition();
                    break;
                // Idle does nothing. Any state not listed only logs a message and keeps
                // CurrentState at that state.
                case SystemState.Idle:
                    break;
                default:
                    loggingService.SendUIMessage($"{MethodInfo.GetCurrentMethod().Name}: Current system got into unknown state.");
                    break;
            }
        }

        /// <summary>
        /// The check succeeds once AnalyzerUtils judges the collected readings as running. It gives
        /// up after MaxNumOfMeasToAchieveAnyState readings. Failure results are only raised during
        /// standalone tests.
        /// </summary>
        private async Task EnsureSolventPumpRunning(Measurement measurement)
        {
            // If the pump has not been turned on, it is started and this reading is not kept, so
            // counting begins with the next reading.
            if (!hardwareService.HardwareInfo.HasSolventPumpBeenTurnedOn)
            {
                await hardwareService.StartSolventPump(hardwareService.SystemInfo.SolventPump20Speed);
                loggingService.SendUIMessage("Solvent pump turned on to 20 percent speed.");
                loggingService.SendUIMessage("Ensuring solvent pump is running.");
            }
            else
            {
                AnalyzerInfo.SolventPumpMeasurements.Add(measurement);
                // The list is copied and judged in full on every reading.
                if (AnalyzerUtils.IsSolventPumpRunning(AnalyzerInfo.SolventPumpMeasurements.ToList(), hardwareService.SystemInfo))
                {
                    // On success, the acquisition used for the check is stopped and idle sampling
                    // is resumed before the ratio stability state starts its own acquisition.
                    await hardwareService.StopAcquisition();
                    await hardwareService.StartIdleSampling();
                    AnalyzerInfo.EnsuredSolventPumpRunning = true;
                    loggingService.SendUIMessage("Solvent pump is running. Running system prechecks.");
                    await RunSystemPreChecks(SystemState.EnsureRatioStability);
                }
                else if (AnalyzerInfo.SolventPumpMeasurements.Count() >= hardwareService.SystemInfo.MaxNumOfMeasToAchieveAnyState)
                {
                    // The run ends in Idle with acquisition and the pump stopped. Result events
                    // are raised only for a standalone system test, and the linearity event only
                    // when that test covers linearity too.
                    AnalyzerInfo.CurrentState = SystemState.Idle;
                    await hardwareService.StopAcquisition();
                    await hardwareService.StopSolventPump();
                    var solventPumpResult = new SystemChecksResult
                    {
                        IsSuccessful = false,
                        Message = "Failed to ensure solvent pump is running within set time."
                    };
                    loggingService.SendUIMessage(solventPumpResult.Message);
                    if (AnalyzerInfo.IsRunningSystemTestsStandalone)
                    {
                        OnRatioStabilityCheckCompleted(new SystemChecksResultEventArgs(solventPumpResult));
                        if (!AnalyzerInfo.IsOnlyRunningRatioStabilityTest)
                            OnLinearityCheckCompleted(new SystemChecksResultEventArgs(solventPumpResult));
                        await hardwareService.StartIdleSampling();
                    }
                }
            }
        }

        /// <summary>
        /// Called for each reading in the EnsureRatioStability state. It fails at once when the
        /// pump is off or was not confirmed running. It fails by timeout once
        /// MaxNumOfMeasToAchieveAnyState readings are held. Between those limits, stability is
        /// judged on every reading once RatioStabilityWindowSize plus
        /// NumberOfWindowsToEnsureRatioStability readings exist. With 10 and 5, the first judgement
        /// comes at the 15th reading, and a failed judgement just waits for the next reading.
        /// </summary>
        private async Task EnsureRatioStability(Measurement measurement)
        {
            if (hardwareService.HardwareInfo.HasSolventPumpBeenTurnedOn && AnalyzerInfo.EnsuredSolventPumpRunning)
            {
                AnalyzerInfo.RatioStabilityMeasurements.Add(measurement);
                // The timeout is tested before stability, so a limit at or below the window sum
                // fails before any judgement is made.
                if (AnalyzerInfo.RatioStabilityMeasurements.Count() >= hardwareService.SystemInfo.MaxNumOfMeasToAchieveAnyState)
                {
                    await hardwareService.StopAcquisition();
                    AnalyzerInfo.IsRunningRatioStabilityTest = false;
                    await hardwareService.StartIdleSampling();
                    await hardwareService.StopSolventPump();
                    await systemTestService.CreateSystemTest(SystemTests.RatioStabilityTest, hasPassed: false);
                    var result = new SystemChecksResult
                    {
                        IsSuccessful = false,
                        Message = "Failed to ensure ratio stability within set time."
                    };
                    loggingService.SendUIMessage(result.Message);
                    OnRatioStabilityCheckCompleted(new SystemChecksResultEventArgs(result));
                    AnalyzerInfo.CurrentState = SystemState.Idle;
                }
                else if (AnalyzerInfo.RatioStabilityMeasurements.Count() >= AnalyzerInfo.RatioStabilityWindowSize +
                    hardwareService.SystemInfo.NumberOfWindowsToEnsureRatioStability)
                {
                    var linearitySet = AnalyzerUtils.IsRatioStable(AnalyzerInfo, hardwareService.SystemInfo);
                    if (linearitySet.HasPassed)
                    {
                        await hardwareService.StopAcquisition();
                        AnalyzerInfo.IsRunningRatioStabilityTest = false;
                        await systemTestService.CreateSystemTest(SystemTests.RatioStabilityTest, hasPassed: true);
                        // On a pass, a new statistic is started with the current calibration
                        // values and pass criteria, and the ratio stability set is stored as
                        // Speed1. The linearity sets that follow fill the later slots.
                        AnalyzerInfo.LinearityStatistic = new LinearityStatistic
                        {
                            Date = System.DateTime.Now,
                            P1Gain = hardwareService.HardwareInfo.CalibrationValues.Pressure1Gain,
                            P1Offset = hardwareService.HardwareInfo.CalibrationValues.Pressure1Offset,
                            P2Gain = hardwareService.HardwareInfo.CalibrationValues.Pressure2Gain,
                            P2Offset = hardwareService.HardwareInfo.CalibrationValues.Pressure2Offset,
                            PassCriteriaPercentDiffRatioMinMax = hardwareService.SystemInfo.PercentDifferenceBetweenMinAndMaxMeasurements,
                            PassCriteriaPercentageAdditionalWindowsAreWithinBaselineWindow = hardwareService.SystemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow,
                            Speed1 = linearitySet
                        };

                        // For a run that also covers linearity, the index moves to 1 and the 40
                        // percent state starts. This call is awaited, so the pass event below is
                        // raised only after the pump speed change and the acquisition start.
                        if (!AnalyzerInfo.IsOnlyRunningRatioStabilityTest)
                        {
                            AnalyzerInfo.IndexOfLinearityMeasurement = 1;
                            await RunSystemPreChecks(SystemState.EnsureLinearityAt40);
                        }
                        else
                        {
                            await hardwareService.StopSolventPump();
                            await hardwareService.StartIdleSampling();
                            AnalyzerInfo.CurrentState = SystemState.Idle;
                        }
                        var result = new SystemChecksResult
                        {
                            IsSuccessful = true,
                            Message = "Ratio stability check passed."
                        };
                        loggingService.SendUIMessage(result.Message);
                        OnRatioStabilityCheckCompleted(new SystemChecksResultEventArgs(result));
                    }
                }
            }
            else
            {
                AnalyzerInfo.IsRunningRatioStabilityTest = false;
                await hardwareService.StopSolventPump();
                await systemTestService.CreateSystemTest(SystemTests.RatioStabilityTest, hasPassed: false);
                var result = new SystemChecksResult
                {
                    IsSuccessful = false,
                    Message = "Solvent pump should be on while ensuring ratio stability."
                };
                loggingService.SendUIMessage(result.Message);
                OnRatioStabilityCheckCompleted(new SystemChecksResultEventArgs(result));
                AnalyzerInfo.CurrentState = SystemState.Idle;
            }
        }

        /// <summary>
        /// Moves a linearity run one speed on after a set passes: 20, then 40, 60, 80 and 20 again,
        /// and after the second 20 percent set it calculates linearity. Idle, as left by a failed
        /// set, stops the chain.
        /// </summary>
        private async Task LinearityCheckToNextState()
        {
            if (AnalyzerInfo.CurrentState != SystemState.Idle)
            {
                switch (AnalyzerInfo.CurrentState)
                {
                    case SystemState.EnsureLinearityAt20:
                        await RunSystemPreChecks(SystemState.EnsureLinearityAt40);
                        break;
                    case SystemState.EnsureLinearityAt40:
                        await RunSystemPreChecks(SystemState.EnsureLinearityAt60);
                        break;
                    case SystemState.EnsureLinearityAt60:
                        await RunSystemPreChecks(SystemState.EnsureLinearityAt80);
                        break;
                    case SystemState.EnsureLinearityAt80:
                        await RunSystemPreChecks(SystemState.EnsureLinearityAt20_SecondTime);
                        break;
                    case SystemState.EnsureLinearityAt20_SecondTime:
                        await CalculateLinearity();
                        break;
                    default:
                        loggingService.SendUIMessage($"{MethodInfo.GetCurrentMethod().Name}: Current system got into unknown state.");
                        break;
                }
            }
        }

        /// <summary>
        /// The statistic is written to CSV whatever the outcome and then set to null, so a new
        /// ratio stability pass, or a linearity run that skips it, must build a new one.
        /// </summary>
        private async Task CalculateLinearity()
        {
            // On a pass, the test record and the statistic row are saved before the run moves on.
            // A full run then goes to the pre-injection method, which is awaited together with the
            // methods it chains to, so LinearityCheckCompleted is raised only after that call
            // returns. A standalone test stops the pump and returns to idle sampling.
            if (AnalyzerUtils.IsLinearAcrossSets(AnalyzerInfo, hardwareService.SystemInfo))
            {
                await hardwareService.StopAcquisition();
                AnalyzerInfo.IsRunningLinearityTest = false;
                AnalyzerInfo.LinearityStatistic.HasPassed = true;
                await systemTestService.CreateSystemTest(SystemTests.LinearityTest, hasPassed: AnalyzerInfo.LinearityStatistic.HasPassed);
                // The row's id goes with the statistic into the CSV row written below.
                AnalyzerInfo.LinearityStatistic.Id = (await linearityStatisticService.CreateLinearityStatistic(AnalyzerInfo.LinearityStatistic)).Id;
                if (!AnalyzerInfo.IsRunningSystemTestsStandalone)
                {
                    AnalyzerInfo.CurrentState = SystemState.RunningPreInjectionMethod;
                    await RunPreInjectionMethod();
                }
                else
                {
                    await hardwareService.StopSolventPump();
                    await hardwareService.StartIdleSampling();
                    AnalyzerInfo.CurrentState = SystemState.Idle;
                }
                var result = new SystemChecksResult
                {
                    IsSuccessful = true,
                    Message = "Linearity check passed."
                };
                loggingService.SendUIMessage(result.Message);
                OnLinearityCheckCompleted(new SystemChecksResultEventArgs(result));
            }
            else
            {
                AnalyzerInfo.IsRunningLinearityTest = false;
                AnalyzerInfo.CurrentState = SystemState.Idle;
                await hardwareService.StopAcquisition();
                await hardwareService.StartIdleSampling();
                await hardwareService.StopSolventPump();
                await systemTestService.CreateSystemTest(SystemTests.LinearityTest, hasPassed: false);
                var result = new SystemChecksResult
                {
                    IsSuccessful = false,
                    Message = "Failed to meet linearity criteria."
                };
                loggingService.SendUIMessage(result.Message);
                OnLinearityCheckCompleted(new SystemChecksResultEventArgs(result));
            }
            // Written on both outcomes. A set that fails or times out in EnsureLinearity returns
            // before reaching this method and writes nothing.
            dbToCsvService.WriteLinearityStatistic(AnalyzerInfo.LinearityStatistic);
            AnalyzerInfo.LinearityStatistic = null;
        }

        /// <summary>
        /// Works like EnsureRatioStability, except that readings go into the linearity slot at
        /// IndexOfLinearityMeasurement. The timeout message counts speeds from 1, so a timeout at
        /// index 2 reports speed 3.
        /// </summary>
        private async Task EnsureLinearity(Measurement measurement)
        {
            if (hardwareService.HardwareInfo.HasSolventPumpBeenTurnedOn && AnalyzerInfo.EnsuredSolventPumpRunning)
            {
                AnalyzerInfo.LinearityMeasurements[AnalyzerInfo.IndexOfLinearityMeasurement].Add(measurement);
                // As in EnsureRatioStability, the timeout is tested before stability is judged.
                if (AnalyzerInfo.LinearityMeasurements[AnalyzerInfo.IndexOfLinearityMeasurement].Count() >= hardwareService.SystemInfo.MaxNumOfMeasToAchieveAnyState)
                {
                    await hardwareService.StopAcquisition();
                    AnalyzerInfo.IsRunningLinearityTest = false;
                    await hardwareService.StopSolventPump();
                    await systemTestService.CreateSystemTest(SystemTests.LinearityTest, hasPassed: false);
                    var result = new SystemChecksResult
                    {
                        IsSuccessful = false,
                        Message = $"Failed to achieve ratio stability for linearity speed {AnalyzerInfo.IndexOfLinearityMeasurement + 1}."
                    };
                    loggingService.SendUIMessage(result.Message);
                    OnLinearityCheckCompleted(new SystemChecksResultEventArgs(result));
                    AnalyzerInfo.CurrentState = SystemState.Idle;
                }
                else if (AnalyzerInfo.LinearityMeasurements[AnalyzerInfo.IndexOfLinearityMeasurement].Count() >= AnalyzerInfo.RatioStabilityWindowSize +
                    hardwareService.SystemInfo.NumberOfWindowsToEnsureRatioStability)
                {
                    var linearitySet = AnalyzerUtils.IsLinearitySetStable(AnalyzerInfo, hardwareService.SystemInfo);
                    if (linearitySet.HasPassed)
                    {
                        await hardwareService.StopAcquisition();
                        // The passed set is stored in the slot for the current index, and the
                        // index moves on before the next state starts. A pass at index 1, the 40
                        // percent speed, fills slot 1, moves to 2 and starts the 60 percent state.
                        // The pass at index 4, the second 20 percent speed, leads to
                        // CalculateLinearity.
                        AnalyzerInfo.LinearityStatistic.SetLinearitySet(linearitySet, AnalyzerInfo.IndexOfLinearityMeasurement);
                        loggingService.SendUIMessage($"Linearity check speed {AnalyzerInfo.IndexOfLinearityMeasurement + 1} ratio stability achieved.");
                        AnalyzerInfo.IndexOfLinearityMeasurement++;
                        await LinearityCheckToNextState();
                    }
                }
            }
            else
            {
                await hardwareService.StopAcquisition();
                AnalyzerInfo.IsRunningLinearityTest = false;
                await hardwareService.StopSolventPump();
                await systemTestService.CreateSystemTest(SystemTests.LinearityTest, hasPassed: false);
                var result = new SystemChecksResult
                {
                    IsSuccessful = false,
                    Message = "Solvent pump should be on while ensuring linearity."
                };
                loggingService.SendUIMessage(result.Message);
                OnLinearityCheckCompleted(new SystemChecksResultEventArgs(result));
                AnalyzerInfo.CurrentState = SystemState.Idle;
            }
        }

        /// <summary>
        /// Runs without a sample. When the method is missing or empty, it only logs and returns,
        /// leaving CurrentState at RunningPostInjectionMethod with IsRunningAnalysis already
        /// cleared by the caller.
        /// </summary>
        public async Task RunPostInjectionMethod()
        {
            var method = embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.PostInjectionMethod);

            if (method == null)
            {
                loggingService.SendUIMessage($"Post-injection method not set.");
                return;
            }
            else if (method.EmbeddedCommandSteps.Count() <= 0)
            {
                loggingService.SendUIMessage($"Post-injection method has no embedded command steps.");
                return;
            }
            loggingService.SendUIMessage($"Running post-injection method.");
            AnalyzerInfo.IsRunningPostInjectionMethod = true;
            await ExecuteMethod(method, null);
        }

        /// <summary>
        /// Takes the next ready sample as the first injection sample without moving its stage. No
        /// ready sample, or a missing or empty method, only logs a message. Nothing here raises an
        /// event or changes CurrentState, which callers set to RunningPreInjectionMethod
        /// beforehand.
        /// </summary>
        public async Task RunPreInjectionMethod()
        {
            var sample = sampleService.GetNextReadySample();
            if (sample != null)
            {
                AnalyzerInfo.FirstInjectionSample = sample;
                var method = embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.PreInjectionMethod);

                if (method == null) 
                {
                    loggingService.SendUIMessage($"Pre-injection method not set.");
                    return;
                }
                else if (method.EmbeddedCommandSteps.Count() <= 0)
                {
                    loggingService.SendUIMessage($"Pre-injection method has no embedded command steps.");
                    return;
                }
                loggingService.SendUIMessage($"Running pre-injection method.");
                AnalyzerInfo.IsRunningPreInjectionMethod = true;
                await ExecuteMethod(method, sample);
            }
            else
            {
                loggingService.SendUIMessage($"There are no ready samples.");
            }
        }

        /// <summary>
        /// Fetches the next ready sample again rather than reusing FirstInjectionSample. Oven and
        /// ambient temperatures are filled from the last readings only when the sample has none.
        /// The stage is advanced before the method lookup, so a missing or empty method still
        /// leaves the sample moved on. Wash samples run the wash method in place of the first
        /// loading method.
        /// </summary>
        public async Task RunFirstLoadingMethod()
        {
            var firstInjectionSample = sampleService.GetNextReadySample();
            if (firstInjectionSample != null)
            {
                AnalyzerInfo.FirstInjectionSample = firstInjectionSample;
                AnalyzerInfo.FirstInjectionSample.OvenTemperature = AnalyzerInfo.FirstInjectionSample.OvenTemperature ?? hardwareService.HardwareInfo.LastTemp1Reading;
                AnalyzerInfo.FirstInjectionSample.AmbientTemperature = AnalyzerInfo.FirstInjectionSample.AmbientTemperature ?? hardwareService.HardwareInfo.LastTemp4Reading;
                await sampleService.SampleToNextStage(firstInjectionSample.Id);
                OnSampleStatusUpdated();
                var method = firstInjectionSample.IsAWashSample
                ? embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.WashMethod)
                : embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.FirstLoadingMethod);
                if (method == null)
                {
                    loggingService.SendUIMessage($"First loading method not set.");
                    return;
                }
                else if (method.EmbeddedCommandSteps.Count() <= 0)
                {
                    loggingService.SendUIMessage($"First loading method has no embedded command steps.");
                    return;
                }
                loggingService.SendUIMessage($"Running first loading method.");
                AnalyzerInfo.IsRunningFirstLoadingMethod = true;
                await ExecuteMethod(method, AnalyzerInfo.FirstInjectionSample);
            }
            else
            {
                loggingService.SendUIMessage($"There are no ready samples.");
            }
        }

        /// <summary>
        /// The second injection uses the same sample as the first, so each sample is injected
        /// twice, and a wash sample runs the wash method again. Nothing is fetched from the sample
        /// service here.
        /// </summary>
        private async Task RunSecondLoadingMethod()
        {
            AnalyzerInfo.SecondInjectionSample = AnalyzerInfo.FirstInjectionSample;
            var method = AnalyzerInfo.SecondInjectionSample.IsAWashSample
                ? embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.WashMethod)
                : embeddedCommandMethodService.GetEmbeddedCommandMethod(UserSettingKey.SecondLoadingMethod);
            if (method == null)
            {
                loggingService.SendUIMessage($"Second loading method not set.");
                return;
            }
            else if (method.EmbeddedCommandSteps.Count() <= 0)
            {
                loggingService.SendUIMessage($"Second loading method has no embedded command steps.");
                return;
            }
            loggingService.SendUIMessage($"Running second loading method.");
            AnalyzerInfo.IsRunningSecondLoadingMethod = true;
            await ExecuteMethod(method, AnalyzerInfo.SecondInjectionSample);
        }

        /// <summary>
        /// Handles each reading in the RunAnalysis state. A reading goes into the current
        /// injection's list until that injection is marked complete. At the baseline count the
        /// baseline is recorded and the valve toggled, and at the full count the injection's
        /// readings are saved. After that, readings only act as ticks on which it checks whether
        /// the next loading method has finished, so it can start the next injection or, after the
        /// last sample, the post-injection method.
        /// </summary>
        private async Task RunAnalysis(Measurement measurement)
        {
            if (AnalyzerInfo.IsFirstInjection && !AnalyzerInfo.FirstInjectionCompleted)
            {
                AnalyzerInfo.FirstInjectionMeasurements.Add(measurement);
            }
            else if (AnalyzerInfo.IsSecondInjection && !AnalyzerInfo.SecondInjectionCompleted)
            {
                AnalyzerInfo.SecondInjectionMeasurements.Add(measurement);
            }
            else if (!AnalyzerInfo.IsFirstInjection && !AnalyzerInfo.IsSecondInjection)
            {
                // When neither injection is current, acquisition stops and nothing else happens. A
                // reading for a completed injection skips all three branches and reaches the
                // checks below without being stored.
                await hardwareService.StopAcquisition();
                loggingService.SendUIMessage($"RunAnalysis method current injection is unexpected value. Injection number = {AnalyzerInfo.CurrentInjectionNumber}");
                return;
            }

            // Baseline handling is skipped while a second loading method runs. The count must
            // equal NumberOfBaselineMeasurements rather than exceed it, so this fires on exactly
            // one reading per injection: with 50, on that injection's 50th reading.
            if (!AnalyzerInfo.IsRunningSecondLoadingMethod)
            {
                if ((AnalyzerInfo.IsFirstInjection && AnalyzerInfo.FirstInjectionMeasurements.Count() == hardwareService.SystemInfo.NumberOfBaselineMeasurements)
                || ((AnalyzerInfo.IsSecondInjection && AnalyzerInfo.SecondInjectionMeasurements.Count() == hardwareService.SystemInfo.NumberOfBaselineMeasurements)))
                {
                    // The first injection's baseline is taken from its first readings only when
                    // none is held yet or in classic mode. The second injection's baseline is kept
                    // only in classic mode.
                    if (AnalyzerInfo.IsFirstInjection && (AnalyzerInfo.FirstInjectionBaselineMeasurements.Count == 0 || AnalyzerInfo.IsClassicMode))
                    {
                        AnalyzerInfo.FirstInjectionBaselineMeasurements = AnalyzerInfo.FirstInjectionMeasurements.Take(hardwareService.SystemInfo.NumberOfBaselineMeasurements).ToList();
                        loggingService.SendUIMessage($"{AnalyzerInfo.FirstInjectionSample.Name} sample's injection {AnalyzerInfo.CurrentInjectionNumber} " +
                                                        $"baseline achieved.");
                    }
                    else if (AnalyzerInfo.IsSecondInjection && AnalyzerInfo.IsClassicMode)
                    {
                        AnalyzerInfo.SecondInjectionBaselineMeasurements =
                            AnalyzerInfo.SecondInjectionMeasurements.Take(hardwareService.SystemInfo.NumberOfBaselineMeasurements).ToList();
                        loggingService.SendUIMessage($"{AnalyzerInfo.SecondInjectionSample.Name} sample's injection {AnalyzerInfo.CurrentInjectionNumber} " +
                                                        $"baseline achieved.");
                    }
                    
                    // Classic mode toggles the valve at every baseline; the other modes toggle it
                    // only at injection 1's baseline. Rapid fire then starts loading for injection
                    // 2 while injection 1 keeps collecting.
                    if (AnalyzerInfo.IsClassicMode || AnalyzerInfo.IsFirstInjection)
                    {
                        loggingService.SendUIMessage("Toggled injection valve.");
                        await hardwareService.ToggleInjectionValve();
                    }

                    if (AnalyzerInfo.IsRapidFireMode && AnalyzerInfo.IsFirstInjection)
                    {
                        AnalyzerInfo.IsRunningSecondLoadingMethod = true;
                        loggingService.SendUIMessage("Started running second loading method.");
                        await RunSecondLoadingMethod();
                    }
                    return;
                }
            }

            // Injection 1 is complete when its list reaches the full count from AnalyzerUtils. Its
            // readings are then saved, and only at this point does classic mode toggle the valve
            // and load injection 2.
            if (AnalyzerInfo.IsFirstInjection && !AnalyzerInfo.FirstInjectionCompleted &&
                (AnalyzerInfo.FirstInjectionMeasurements.Count() == AnalyzerUtils.GetFullFirstInjectionMeasurementCount(hardwareService.SystemInfo)))
            {
                AnalyzerInfo.FirstInjectionCompleted = true;
                loggingService.SendUIMessage($"{AnalyzerInfo.FirstInjectionSample.Name} sample's injection {AnalyzerInfo.CurrentInjectionNumber} " +
                                                        $"completed.");
                await measurementService.CreateMeasurements(AnalyzerInfo.FirstInjectionMeasurements);
                if (AnalyzerInfo.IsClassicMode)
                {
                    AnalyzerInfo.IsRunningSecondLoadingMethod = true;
                    loggingService.SendUIMessage("Toggled injection valve.");
                    await hardwareService.ToggleInjectionValve();
                    loggingService.SendUIMessage("Started running second loading method.");
                    await RunSecondLoadingMethod();
                }
                return;
            }
            else if (AnalyzerInfo.IsFirstInjection && AnalyzerInfo.FirstInjectionCompleted)
            {
                // Checked on every reading after injection 1 completes. When second loading has
                // finished, injection 2 is created and the state is set to RunAnalysis; rapid fire
                // also toggles the valve here.
                if (AnalyzerInfo.SecondLoadingMethodCompleted)
                {
                    AnalyzerInfo.SecondLoadingMethodCompleted = false;
                    AnalyzerInfo.IsRunningAnalysis = true;
                    hardwareService.HardwareInfo.IsIdleSamplingStarted = false;
                    await CreateInjection(2);
                    AnalyzerInfo.CurrentState = SystemState.RunAnalysis;
                    OnProductionSamplingStarted();
                    if (AnalyzerInfo.IsRapidFireMode)
                    {
                        loggingService.SendUIMessage("Toggled injection valve.");
                        await hardwareService.ToggleInjectionValve();
                    }
                    loggingService.SendUIMessage($"Started collecting injection {AnalyzerInfo.CurrentInjectionNumber} measurements for {AnalyzerInfo.SecondInjectionSample.Name}.");

                    // When another ready sample exists, rapid fire loads it now and awaits that
                    // load before acquisition starts, which sets FirstLoadingMethodCompleted for
                    // the check after injection 2. When no ready sample exists, this sample is
                    // marked as the last one and post-injection follows it.
                    if (sampleService.GetNextReadySample() != null)
                    {
                        if (AnalyzerInfo.IsRapidFireMode)
                        {
                            AnalyzerInfo.IsRunningFirstLoadingMethod = true;
                            AnalyzerInfo.IsAnalyzingLastSample = false;
                            await RunFirstLoadingMethod();
                        }
                    }
                    else
                    {
                        AnalyzerInfo.IsAnalyzingLastSample = true;
                    }
                    await hardwareService.StartAcquisition();
                }
                return;
            }
            else if (AnalyzerInfo.IsSecondInjection && !AnalyzerInfo.SecondInjectionCompleted &&
                AnalyzerInfo.SecondInjectionMeasurements.Count() == AnalyzerUtils.GetFullSecondInjectionMeasurementCount(hardwareService.SystemInfo))
            {
                // IsRunningAnalysis is cleared before RunSampleInjectionStatistics, which skips
                // the calculation while the flag is set. While no gate flag is set, the
                // measurement handler also drops readings.
                AnalyzerInfo.IsRunningAnalysis = false;
                AnalyzerInfo.CurrentState = SystemState.CalculateSampleStatistics;
                loggingService.SendUIMessage($"{AnalyzerInfo.SecondInjectionSample.Name} sample's injection {AnalyzerInfo.CurrentInjectionNumber} " +
                                                        $"completed.");
                await sampleService.SampleToNextStage(AnalyzerInfo.SecondInjectionSample.Id);
                AnalyzerInfo.SecondInjectionCompleted = true;
                await measurementService.CreateMeasurements(AnalyzerInfo.SecondInjectionMeasurements);
                await RunSampleInjectionStatistics();
                OnSampleStatusUpdated();
                // Classic mode reloads for the next sample now. Otherwise analysis resumes, so the
                // following readings reach the last branch, which either waits for the next load
                // or ends the run.
                if (AnalyzerInfo.IsClassicMode && !AnalyzerInfo.IsAnalyzingLastSample)
                {
                    loggingService.SendUIMessage("Toggled injection valve.");
                    await hardwareService.ToggleInjectionValve();
                    AnalyzerInfo.IsRunningFirstLoadingMethod = true;
                    AnalyzerInfo.CurrentState = SystemState.RunningLoadingMethod;
                    await RunFirstLoadingMethod();
                }
                else
                {
                    AnalyzerInfo.CurrentState = SystemState.RunAnalysis;
                    AnalyzerInfo.IsRunningAnalysis = true;
                }
                return;
            }
            else if (AnalyzerInfo.IsSecondInjection && AnalyzerInfo.SecondInjectionCompleted)
            {
                // After the last sample, the post-injection method ends the run. Otherwise, rapid
                // fire waits for the first loading method started at injection 2 and then begins
                // injection 1 of the next sample.
                if (AnalyzerInfo.IsAnalyzingLastSample)
                {
                    AnalyzerInfo.IsRunningAnalysis = false;
                    AnalyzerInfo.CurrentState = SystemState.RunningPostInjectionMethod;
                    loggingService.SendUIMessage("No more ready samples to analyze.");
                    await RunPostInjectionMethod();
                    return;
                }
                else
                {
                    if (AnalyzerInfo.FirstLoadingMethodCompleted && AnalyzerInfo.IsRapidFireMode)
                    {                        
                        AnalyzerInfo.IsRunningAnalysis = false;
                        AnalyzerInfo.FirstLoadingMethodCompleted = false;
                        AnalyzerInfo.IsAnalyzingFirstSample = false;
                        hardwareService.HardwareInfo.IsIdleSamplingStarted = false;
                        await CreateInjection(1);
                        OnProductionSamplingStarted();
                        loggingService.SendUIMessage($"Started collecting injection {AnalyzerInfo.CurrentInjectionNumber} measurements for {AnalyzerInfo.FirstInjectionSample.Name}.");

                        AnalyzerInfo.CurrentState = SystemState.RunAnalysis;
                        AnalyzerInfo.IsRunningAnalysis = true;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates only while no analysis is running. The statistic is computed from the held
        /// injection data and stored on the second injection sample, and the sample returned by the
        /// service is written to CSV. SampleId is set on the held statistic afterwards.
        /// </summary>
        private async Task RunSampleInjectionStatistics()
        {
            if (!AnalyzerInfo.IsRunningAnalysis)
            {
                AnalyzerInfo.CurrentSampleStatistic = AnalyzerUtils.CalculateSampleStatistics(hardwareService.SystemInfo,
                    hardwareService.HardwareInfo, AnalyzerInfo);
                var updatedSample = await sampleService.SetSampleStatistic(AnalyzerInfo.SecondInjectionSample.Id, AnalyzerInfo.CurrentSampleStatistic);
                AnalyzerInfo.CurrentSampleStatistic.SampleId = AnalyzerInfo.SecondInjectionSample.Id;
                await dbToCsvService.WriteSampleStatistics(updatedSample);
            }
        }

        /// <summary>
        /// The four flags act as a gate; when none of them is set, the reading is dropped. Each
        /// reading is converted to pressures with the current calibration and stamped with the
        /// current injection id, or 0 when there is none. Its order is the number of readings
        /// already held for that injection, so the first reading gets 0 and the reading after 49
        /// stored ones gets 49. The state then picks the handler, and states not listed drop the
        /// reading. Exceptions are logged because this async void handler would otherwise let them
        /// escape.
        /// </summary>
        private async void DataReceiver_MeasurementDataReceived(object sender, MeasurementDataReceivedEventArgs e)
        {
            try
            {
                if (AnalyzerInfo.IsEnsuringSolventPumpRunning || 
                    AnalyzerInfo.IsRunningAnalysis || 
                    AnalyzerInfo.IsRunningLinearityTest || 
                    AnalyzerInfo.IsRunningRatioStabilityTest)
                {
                    var measurement = new Measurement()
                    {
                        P1AdcCounts = e.MeasurementData.P1,
                        P2AdcCounts = e.MeasurementData.P2,
                        P1 = AnalyzerUtils.GetPressure(e.MeasurementData.P1, PressureKey.P1, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo),
                        P2 = AnalyzerUtils.GetPressure(e.MeasurementData.P2, PressureKey.P2, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo),
                        InjectionId = AnalyzerInfo.CurrentInjection?.Id ?? 0,
                        Order = AnalyzerInfo.IsFirstInjection ? AnalyzerInfo.FirstInjectionMeasurements?.Count ?? 0 :
                            AnalyzerInfo.IsSecondInjection ? AnalyzerInfo.SecondInjectionMeasurements?.Count ?? 0 : 0
                    };

                    switch (AnalyzerInfo.CurrentState)
                    {
                        case SystemState.EnsureSolventPumpRunning:
                            await EnsureSolventPumpRunning(measurement);
                            break;
                        case SystemState.EnsureRatioStability:
                            await EnsureRatioStability(measurement);
                            break;
                        case SystemState.EnsureLinearityAt40:
                        case SystemState.EnsureLinearityAt60:
                        case SystemState.EnsureLinearityAt80:
                        case SystemState.EnsureLinearityAt20_SecondTime:
                        case SystemState.EnsureLinearityAt20:
                            await EnsureLinearity(measurement);
                            break;
                        case SystemState.RunAnalysis:
                            await RunAnalysis(measurement);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                loggingService.LogError(ex);
            }
        }

        /// <summary>
        /// The name carries the local time to the second, so two injections created in the same
        /// second get the same name. Injection 1 belongs to FirstInjectionSample and injection 2 to
        /// SecondInjectionSample; any other number leaves CurrentInjection unchanged.
        /// </summary>
        private async Task CreateInjection(int injectionNum)
        {
            var fileName = $"Injection_{System.DateTime.Now.ToString("MMddyy_HHmmss")}";
            if (injectionNum == 1)
            {
                AnalyzerInfo.CurrentInjection = await injectionService.CreateInjection(AnalyzerInfo.FirstInjectionSample.Id, fileName, injectionNum, "user");
            }
            else if (injectionNum == 2)
            {
                AnalyzerInfo.CurrentInjection = await injectionService.CreateInjection(AnalyzerInfo.SecondInjectionSample.Id, fileName, injectionNum, "user");
            }
        }

        /// <summary>
        /// Each stirrer motor serves five autosampler positions: 1 to 5 use motor 1, 6 to 10 motor
        /// 2, 11 to 15 motor 3, and 16 to 20 motor 4. Samples at positions 3 and 12 start motors 1
        /// and 3, and positions outside 1 to 20 start none.
        /// </summary>
        private async Task StartMotorsWhereSamplesPresent()
        {
            var autoSamplerPositions = sampleService.GetSamplePositionsInAutoSampler();
            if (Enumerable.Range(1, 5).Any(x => autoSamplerPositions.Contains(x)))
            {
                await hardwareService.StartStirrerMotor(1);
            }
            if (Enumerable.Range(6, 5).Any(x => autoSamplerPositions.Contains(x)))
            {
                await hardwareService.StartStirrerMotor(2);
            }
            if (Enumerable.Range(11, 5).Any(x => autoSamplerPositions.Contains(x)))
            {
                await hardwareService.StartStirrerMotor(3);
            }
            if (Enumerable.Range(16, 5).Any(x => autoSamplerPositions.Contains(x)))
            {
                await hardwareService.StartStirrerMotor(4);
            }
        }

        /// <summary>
        /// Stops the motor for this one sample's position, using the same grouping; position 7
        /// stops motor 2. A null sample or a null position does nothing.
        /// </summary>
        private async Task TurnOffMotorForCurrentSample(Sample sample)
        {
            if (sample != null && sample.AutoSamplerPosition != null)
            {
                if (Enumerable.Range(1, 5).Any(x => sample.AutoSamplerPosition.Position == x))
                {
                    await hardwareService.StopStirrerMotor(1);
                }
                if (Enumerable.Range(6, 5).Any(x => sample.AutoSamplerPosition.Position == x))
                {
                    await hardwareService.StopStirrerMotor(2);
                }
                if (Enumerable.Range(11, 5).Any(x => sample.AutoSamplerPosition.Position == x))
                {
                    await hardwareService.StopStirrerMotor(3);
                }
                if (Enumerable.Range(16, 5).Any(x => sample.AutoSamplerPosition.Position == x))
                {
                    await hardwareService.StopStirrerMotor(4);
                }
            }
        }
    }
}
