/*
 * Runs the guided weighing of samples during sample prep, as a step sequence driven by hardware
 * events rather than by one linear method. WeighNextSample takes the first sample in the list and
 * asks for a balance zero. Zero and tare command responses, together with the stream of balance
 * weight readings, move SamplePrepState forward: zero, empty-vial check, tare, weighing to a
 * stable in-range weight, then stir bar and cap. Each handler acts only when the response or
 * reading matches the current state. Finishing a sample saves its weights, advances it a stage and
 * reloads the list. Session start and stop arrive as a pub/sub flag, which this class also
 * publishes itself to abort or end a session.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using MathNet.Numerics;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class SamplePrepViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Bound list of samples still to weigh. Its first item is the next one weighed, and
        /// PopulateSamples replaces its contents on the UI thread.
        /// </summary>
        private ObservableCollection<BindableSample> samplesToWeigh = new ObservableCollection<BindableSample>();
        private BindableSample sampleWeighing;
        private double balanceWeight;
        private double targetWeight;
        private double progressPercentage;
        private int progressBarColumn;
        private string weighingInstructions;
        private bool samplePrepEnabled;
        private bool guidedWeighingEnabled;
        private bool automaticallyRunSamplePrepWithGuidedWeighingEnabled;
        private double minimumVialVolume;
        private double maximumVialVolume;
        private double minimumVialWeight;
        private bool clearBalanceCompleted;
        private bool zeroBalanceCompleted;
        private bool emptyVialPlacementCompleted;
        private bool tareBalanceCompleted;
        private bool sampleWeighingCompleted;
        private bool stirBarAndCapCompleted;
        private double minimumWeight;
        private double maximumWeight;
        /// <summary>
        /// Current step of the guided sequence. The command, balance and analyzer handlers compare
        /// against it to decide whether an incoming event belongs to the step in progress.
        /// </summary>
        private SamplePrepState SamplePrepState;
        private bool isPercentSolidsCorrectionEnabled;
        /// <summary>
        /// True from the start of a session until the first sample is finished. It gates the
        /// clear-balance and place-empty-vial confirmation dialogs, so later samples skip them.
        /// </summary>
        private bool isWeighingFirstSample;
        private double percentSolids;
        /// <summary>
        /// Set after the automatic path has asked the analyzer to prepare the next queued sample.
        /// When the list then runs empty, WeighNextSample makes one more prepare request and clears
        /// the flag.
        /// </summary>
        private bool hasPreppedSamples;
        /// <summary>
        /// Count N of trailing in-range readings required before a sample weight is accepted as
        /// stable.
        /// </summary>
        private int numberOfBalanceReadingsToEnsureStabilityDuringPrepping;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IHardwareService hardwareService;
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly ISampleService sampleService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Sliding window of recent balance readings. It is cleared at the start of each step that
        /// reads the balance, so a check only sees readings taken after the latest zero or tare.
        /// </summary>
        private List<double> balanceReadings = new List<double>();
        private readonly object samplesToWeighLock = new object();
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Events are wired before loading starts. SetupProperties is async void, so construction
        /// returns before the sample list is filled, and SamplePrepState is set to NotStarted only
        /// after that load finishes.
        /// </summary>
        public SamplePrepViewModel(IInherentViscosityAnalyzer inherentViscosityAnalyzer, IHardwareService hardwareService, IMainDataReceiver mainDataReceiver, IUserSettingService userSettingService, IUserSettingNotifier userSettingNotifier, ISampleService sampleService, IEventAggregator eventAggregator, ICurrentUserProvider currentUserProvider) : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.sampleService = sampleService;
            this.eventAggregator = eventAggregator;
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.hardwareService = hardwareService;
            this.mainDataReceiver = mainDataReceiver;

            SetupEvents();
            SetupProperties();
            SetupCommandDelegates();
        }

        #endregion Public Constructors

        #region Public Properties

        public ObservableCollection<BindableSample> SamplesToWeigh
        {
            get { return samplesToWeigh; }
            set { SetProperty(ref samplesToWeigh, value); }
        }

        public BindableSample SampleWeighing
        {
            get { return sampleWeighing; }
            set
            {
                // The weight limits follow the selected sample. A null sample, as set when a
                // session stops, leaves the previous limits in place.
                SetProperty(ref sampleWeighing, value, () =>
                {
                    if (sampleWeighing != null)
                    {
                        // Limits are vial volume times concentration percent. For example, a 10
                        // minimum volume, a 20 maximum volume and concentration 0.5 give limits of
                        // 0.05 and 0.1.
                        MinimumWeight = minimumVialVolume * sampleWeighing.Concentration / 100;
                        MaximumWeight = maximumVialVolume * sampleWeighing.Concentration / 100;
                    }
                });
            }
        }

        public double BalanceWeight
        {
            get { return balanceWeight; }
            set
            {
                SetProperty(ref balanceWeight, value, () =>
                {
                    // Percent of target reached. For example, a balance of 0.06 against a target
                    // of 0.075 gives 80. A zero target yields 0 instead of dividing by zero.
                    ProgressPercentage = targetWeight != 0 ? balanceWeight / targetWeight * 100.0 : 0;
                });
            }
        }

        public double TargetWeight
        {
            get { return targetWeight; }
            set
            {
                SetProperty(ref targetWeight, value, () =>
                {
                    ProgressPercentage = targetWeight != 0 ? balanceWeight / targetWeight * 100.0 : 0;
                });
            }
        }

        public double ProgressPercentage
        {
            get { return progressPercentage; }
            set
            {
                SetProperty(ref progressPercentage, value, () =>
                {
                    UpdateProgressBar();
                });
            }
        }

        public int ProgressBarColumn
        {
            get { return progressBarColumn; }
            set { SetProperty(ref progressBarColumn, value); }
        }

        /// <summary>
        /// Maps the balance weight to a progress-bar column by fitting a straight line through
        /// three points: minimum, target and maximum weight, paired with columns 61, 76 and 91. It
        /// runs whenever ProgressPercentage changes.
        /// </summary>
        private void UpdateProgressBar()
        {
            double[] xData = new double[] { minimumWeight, targetWeight, MaximumWeight };
            double[] yData = new double[] { 61, 76, 91 };

            // Fit.Line returns the intercept as Item1 and the slope as Item2. With limits 10 and
            // 20 and a target of 15, the slope is 3 and the intercept 31. A weight of 15 then
            // lands on column 76, and a weight of 0 lands on column 31.
            var p = Fit.Line(xData, yData);
            int computedProgress = (int)Math.Round((p.Item2 * balanceWeight) + p.Item1);
            // The column is clamped to the range 0 to 148. For example, a weight of 50 in the case
            // above computes 181 and is stored as 148.
            ProgressBarColumn = computedProgress >= 0 ? computedProgress : 0;
            ProgressBarColumn = ProgressBarColumn <= 148 ? ProgressBarColumn : 148;
        }

        public string WeighingInstructions
        {
            get { return weighingInstructions; }
            set { SetProperty(ref weighingInstructions, value); }
        }

        public bool SamplePrepEnabled
        {
            get { return samplePrepEnabled; }
            set { SetProperty(ref samplePrepEnabled, value); }
        }

        public bool ClearBalanceCompleted
        {
            get { return clearBalanceCompleted; }
            set { SetProperty(ref clearBalanceCompleted, value); }
        }

        public bool ZeroBalanceCompleted
        {
            get { return zeroBalanceCompleted; }
            set { SetProperty(ref zeroBalanceCompleted, value); }
        }

        public bool EmptyVialPlacementCompleted
        {
            get { return emptyVialPlacementCompleted; }
            set { SetProperty(ref emptyVialPlacementCompleted, value); }
        }

        public bool TareBalanceCompleted
        {
            get { return tareBalanceCompleted; }
            set { SetProperty(ref tareBalanceCompleted, value); }
        }

        public bool SampleWeighingCompleted
        {
            get { return sampleWeighingCompleted; }
            set { SetProperty(ref sampleWeighingCompleted, value); }
        }

        public bool StirBarAndCapCompleted
        {
            get { return stirBarAndCapCompleted; }
            set { SetProperty(ref stirBarAndCapCompleted, value); }
        }

        public double MinimumWeight
        {
            get { return minimumWeight; }
            set { SetProperty(ref minimumWeight, value); }
        }

        public double MaximumWeight
        {
            get { return maximumWeight; }
            set { SetProperty(ref maximumWeight, value); }
        }

        public bool IsPercentSolidsCorrectionEnabled
        {
            get { return isPercentSolidsCorrectionEnabled; }
            set { SetProperty(ref isPercentSolidsCorrectionEnabled, value); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Subscribes to session and collection events on the UI thread, and hooks the receiver and
        /// analyzer events handled below.
        /// </summary>
        public void SetupEvents()
        {
            eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Subscribe(async x =>
            {
                await OnGuidedSampleWeighingStatusChanged(x);
            }, ThreadOption.UIThread);

            eventAggregator.GetEvent<SamplesCollectionUpdated>().Subscribe(async x =>
            {
                // This class publishes SamplesCollectionUpdated with its own name after it reloads
                // itself, so those messages are skipped to avoid a second reload. Messages from
                // other publishers trigger a refresh.
                if (nameof(SamplePrepViewModel) != x)
                {
                    await PopulateSamples();
                }
            }, ThreadOption.UIThread);

            // Each handler is removed before it is added, so a repeated call to SetupEvents leaves
            // one subscription instead of several.
            mainDataReceiver.CommandResponseReceived -= DataReceiver_CommandResponseReceived;
            mainDataReceiver.CommandResponseReceived += DataReceiver_CommandResponseReceived;

            mainDataReceiver.BalanceWeightReceived -= DataReceiver_BalanceWeightReceived;
            mainDataReceiver.BalanceWeightReceived += DataReceiver_BalanceWeightReceived;

            inherentViscosityAnalyzer.SamplePrepInitCompleted -= InherentViscosityAnalyzer_SamplePrepInitCompleted;
            inherentViscosityAnalyzer.SamplePrepInitCompleted += InherentViscosityAnalyzer_SamplePrepInitCompleted;

            inherentViscosityAnalyzer.QueuedSamplePrepped -= InherentViscosityAnalyzer_QueuedSamplePrepped;
            inherentViscosityAnalyzer.QueuedSamplePrepped += InherentViscosityAnalyzer_QueuedSamplePrepped;
        }

        /// <summary>
        /// Applies one user setting to local state. Keys that do not parse to UserSettingKey, or
        /// that are not listed here, are ignored.
        /// </summary>
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            if (Enum.TryParse(key, out UserSettingKey settingKey))
            {
                switch (settingKey)
                {
                    case UserSettingKey.SamplePrepEnabled:
                        // Boolean settings read optionValue.Value, while numeric settings read the
                        // raw value string. A failed parse here keeps the previous
                        // SamplePrepEnabled value.
                        if (bool.TryParse(optionValue.Value, out bool isEnabled))
                        {
                            SamplePrepEnabled = isEnabled;
                        }
                        break;

                    case UserSettingKey.GuidedWeighingEnabled:
                        // Parsing straight into a field overwrites it even on failure: TryParse
                        // sets its out argument to false, or to 0 for numbers, when the text does
                        // not parse.
                        bool.TryParse(optionValue.Value, out guidedWeighingEnabled);
                        break;

                    case UserSettingKey.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled:
                        bool.TryParse(optionValue.Value, out automaticallyRunSamplePrepWithGuidedWeighingEnabled);
                        break;

                    case UserSettingKey.MinVialVolume:
                        // A value that does not parse sets the volume to 0, which also makes the
                        // weight limits derived from it 0.
                        double.TryParse(value, out minimumVialVolume);
                        break;

                    case UserSettingKey.MaxVialVolume:
                        double.TryParse(value, out maximumVialVolume);
                        break;

                    case UserSettingKey.MinimumVialWeight:
                        double.TryParse(value, out minimumVialWeight);
                        break;

                    case UserSettingKey.NumberOfBalanceReadingsToEnsureStabilityDuringPrepping:
                        int.TryParse(value, out numberOfBalanceReadingsToEnsureStabilityDuringPrepping);
                        break;

                    case UserSettingKey.PercentSolidsCorrection:
                        if (bool.TryParse(optionValue.Value, out isEnabled))
                        {
                            IsPercentSolidsCorrectionEnabled = isEnabled;
                        }
                        break;

                    case UserSettingKey.DefaultPercentSolids:
                        double.TryParse(value, out percentSolids);
                        break;
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Loads the initial sample list, then marks the sequence idle. Callers of the constructor
        /// do not wait for this to finish.
        /// </summary>
        private async void SetupProperties()
        {
            await PopulateSamples();
            SamplePrepState = SamplePrepState.NotStarted;
        }

        /// <summary>
        /// Gets the samples to weigh from sample service
        /// Runs on a non UI thread while populating UI accordingly
        /// </summary>
        private async Task PopulateSamples(List<Sample> samples = null)
        {
            // When no list is passed, the samples to weigh are fetched from the service off the UI
            // thread. A list that is passed is shown as given.
            await Task.Run(async () => {
                if (samples == null)
                {
                    var _samples = await sampleService.GetSamplesToWeigh();
                    samples = new List<Sample>(_samples);
                }
                // The bound ObservableCollection is cleared and refilled through the dispatcher on
                // the UI thread. Each Sample is wrapped in a BindableSample with the sample
                // service.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SamplesToWeigh.Clear();
                    samples.ForEach(x => SamplesToWeigh.Add(new BindableSample(x, sampleService)));
                });
            });
        }

        private void SetupCommandDelegates()
        {
        }

        /// <summary>
        /// Handles the session flag published on GuidedSampleWeighingStatusChanged. True starts a
        /// session and false tears it down, including the false this class publishes itself when a
        /// session is aborted or runs out of samples.
        /// </summary>
        private async Task OnGuidedSampleWeighingStatusChanged(bool isStarted)
        {
            if (isStarted)
            {
                await hardwareService.StopIdleSampling();
                await hardwareService.StopAcquisition();
                await PopulateSamples();
                inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = true;
                isWeighingFirstSample = true;
                // On the automatic path, weighing does not start here: the SamplePrepInitCompleted
                // handler calls WeighNextSample once the analyzer reports that init has completed
                // and the state is still NotStarted.
                if (inherentViscosityAnalyzer.AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled)
                {
                    await inherentViscosityAnalyzer.RunSamplePrepInit();
                }
                else
                {
                    await WeighNextSample();
                }
            }
            else
            {
                // Resetting to NotStarted is the idle state that lets the
                // analyzer events start the next weighing.
                SamplePrepState = SamplePrepState.NotStarted;
                // The list and the current sample are cleared, so nothing remains selected for
                // weighing until the next session reloads the list.
                SamplesToWeigh.Clear();
                SampleWeighing = null;
                isWeighingFirstSample = false;
                inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = false;
                // Idle sampling, which was stopped at session start, is resumed, and percent
                // weighting is stopped.
                await hardwareService.StartIdleSampling();
                await hardwareService.StopPercentWeighting();
            }
        }

        /// <summary>
        /// Starts weighing the first sample in the list, or ends the session when the list is
        /// empty. The rest of the sequence continues from the command and balance handlers.
        /// </summary>
        private async Task WeighNextSample()
        {
            SampleWeighing = SamplesToWeigh.FirstOrDefault();
            if (SampleWeighing != null)
            {
                SamplePrepState = SamplePrepState.Zero;
                ZeroBalanceCompleted = false;
                EmptyVialPlacementCompleted = false;
                TareBalanceCompleted = false;
                SampleWeighingCompleted = false;
                StirBarAndCapCompleted = false;
                // The target is the midpoint of the two weight limits. For example, limits of 0.1
                // and 0.05 give a target of 0.075.
                TargetWeight = (maximumVialVolume * sampleWeighing.Concentration / 100 + minimumVialVolume * sampleWeighing.Concentration / 100) / 2;
                if (IsPercentSolidsCorrectionEnabled)
                {
                    // With percent-solids correction on, the target is replaced by a total weight
                    // computed from the default percent solids. MinimumWeight and MaximumWeight
                    // are not adjusted here.
                    TargetWeight = AnalyzerUtils.GetTotalSampleWeightFromPercentSolids(TargetWeight, percentSolids);
                }
                // Only the first sample of a session asks the user to clear the balance before
                // zeroing. The ZeroBalance response is then handled in
                // DataReceiver_CommandResponseReceived while the state is Zero.
                if (isWeighingFirstSample)
                {
                    WeighingInstructions = string.Empty;

                    if (System.Windows.MessageBox.Show($"Clear off balance for zeroing.", "Confirm", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation,
                        System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly) is System.Windows.MessageBoxResult.OK)
                    {
                        ClearBalanceCompleted = true;
                        await hardwareService.StopPercentWeighting();
                        await hardwareService.ZeroBalance();
                    }
                    else
                    {
                        // Any result other than OK aborts the session. Publishing false runs the
                        // teardown branch of OnGuidedSampleWeighingStatusChanged through the
                        // subscription.
                        inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = false;
                        SamplePrepState = SamplePrepState.NotStarted;
                        await hardwareService.StopPercentWeighting();
                        eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(false);
                    }
                }
                else
                {
                    // Later samples zero without a prompt.
                    ClearBalanceCompleted = true;
                    await hardwareService.ZeroBalance();
                }
            }
            else
            {
                // No samples are left, so the session ends by publishing false, which runs the
                // same teardown as a user stop.
                inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = false;
                SamplePrepState = SamplePrepState.NotStarted;
                await hardwareService.StopPercentWeighting();
                eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(false);
                // On the automatic path, the analyzer gets one more prepare request once the list
                // is used up, and the flag is reset so this happens once.
                if (hasPreppedSamples)
                {
                    hasPreppedSamples = false;
                    await inherentViscosityAnalyzer.PrepareNextQueuedSample();
                }
            }
        }

        /// <summary>
        /// Advances the sequence when a zero or tare command completes. A response is ignored
        /// unless the state shows that command is awaited, so zeros or tares from elsewhere do not
        /// move the steps.
        /// </summary>
        private async void DataReceiver_CommandResponseReceived(object sender, CommandResponseReceivedEventArgs e)
        {
            if ((e.CommandResponse.Command == Commands.ZeroBalance.CommandId) && (SamplePrepState == SamplePrepState.Zero))
            {
                ZeroBalanceCompleted = true;
                // PlaceEmptyVial is held while the first-sample dialog is open, so balance
                // readings in that time are ignored.
                SamplePrepState = SamplePrepState.PlaceEmptyVial;
                if (isWeighingFirstSample)
                {
                    if (System.Windows.MessageBox.Show($"Place empty vial on the balance.", "Confirm", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly)
                        is System.Windows.MessageBoxResult.OK)
                    {
                        SamplePrepState = SamplePrepState.EnsureEmptyVialPlaced;
                        // Readings are cleared so that the empty-vial check only uses weights
                        // taken after zeroing.
                        balanceReadings.Clear();
                        await hardwareService.StartPercentWeighting();

                    }
                    else
                    {
                        inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = false;
                        SamplePrepState = SamplePrepState.NotStarted;
                        await hardwareService.StopPercentWeighting();
                        eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(false);
                    }
                }
                else
                {
                    // Later samples go straight to the empty-vial check without a prompt and clear
                    // the instructions.
                    WeighingInstructions = string.Empty;
                    SamplePrepState = SamplePrepState.EnsureEmptyVialPlaced;
                    balanceReadings.Clear();
                    await hardwareService.StartPercentWeighting();
                }
            }
            else if ((e.CommandResponse.Command == Commands.TareBalance.CommandId) && (SamplePrepState == SamplePrepState.Tare))
            {
                // After the tare, readings are cleared and collected again, so the weighing checks
                // use the net sample weight.
                TareBalanceCompleted = true;
                SamplePrepState = SamplePrepState.SampleWeigh;
                balanceReadings.Clear();
                await hardwareService.StartPercentWeighting();
            }
        }

        /// <summary>
        /// Processes each balance reading off the UI thread. Only the empty-vial and weighing steps
        /// use readings, and the BalanceWeight setter updates the progress percentage and bar.
        /// </summary>
        private async void DataReceiver_BalanceWeightReceived(object sender, double weight)
        {
            await Task.Run(async () =>
            {
                // Readings in any other state are dropped without being stored.
                if (SamplePrepState == SamplePrepState.EnsureEmptyVialPlaced || SamplePrepState == SamplePrepState.SampleWeigh)
                {
                    BalanceWeight = weight;
                    balanceReadings.Add(weight);
                    // The window keeps at least 20 readings, or one more than the configured
                    // stability count if that is larger. The empty-vial check can then always see
                    // ten readings, and the stability check, which needs more readings than its
                    // count, can pass.
                    if (balanceReadings.Count > Math.Max(20, numberOfBalanceReadingsToEnsureStabilityDuringPrepping + 1))
                    {
                        balanceReadings.RemoveAt(0);
                    }
                    if (SamplePrepState == SamplePrepState.EnsureEmptyVialPlaced)
                    {
                        // The vial counts as placed once at least ten readings are held and none
                        // of the first ten in the window is below the minimum vial weight. With a
                        // minimum of 5, ten readings of 12 pass, but one reading of 3 among them
                        // blocks the check.
                        if (!balanceReadings.Take(10).Any(x => x < minimumVialWeight) && balanceReadings.Count >= 10)
                        {
                            SamplePrepState = SamplePrepState.Tare;
                            EmptyVialPlacementCompleted = true;
                            await hardwareService.StopPercentWeighting();
                            await hardwareService.TareBalance();
                        }
                    }
                    else if (SamplePrepState == SamplePrepState.SampleWeigh)
                    {
                        // Out-of-range readings only update the instructions. They stay in the
                        // window, so they block the stability check until they slide out.
                        if (MinimumWeight > BalanceWeight)
                        {
                            WeighingInstructions = "Please add more sample.";
                        }
                        else if (MaximumWeight < BalanceWeight)
                        {
                            WeighingInstructions = "Please remove sample.";
                        }
                        else
                        {
                            WeighingInstructions = "Ensuring stability.";
                            // Stability needs more than N readings, and then the last N must all
                            // lie within the limits. For example, with N equal to 5 and 8 readings
                            // held, 3 are skipped and the last 5 are checked.
                            if (balanceReadings.Count() > numberOfBalanceReadingsToEnsureStabilityDuringPrepping)
                            {
                                var dataToCheckForStability = balanceReadings.Skip(Math.Max(0, (balanceReadings.Count() - numberOfBalanceReadingsToEnsureStabilityDuringPrepping)));
                                if (!dataToCheckForStability.Any(x => x < MinimumWeight || x > MaximumWeight))
                                {
                                    // The state leaves SampleWeigh before any await. Readings
                                    // that arrive while the dialog is open no longer pass the
                                    // state check and do not start this block again.
                                    SamplePrepState = SamplePrepState.AddStirBarAndCap;
                                    await hardwareService.StopPercentWeighting();
                                    SampleWeighingCompleted = true;
                                    WeighingInstructions = "Perfect.";
                                    if (IsPercentSolidsCorrectionEnabled)
                                    {
                                        // With correction on, the polymer weight is derived from
                                        // the balance weight and the default percent solids.
                                        // Otherwise polymer and total weight both take the balance
                                        // weight.
                                        SampleWeighing.CalculatedPolymerWeight = AnalyzerUtils.GetPolymerWeightFromPercentSolids(BalanceWeight, percentSolids);
                                        SampleWeighing.TotalSampleWeight = BalanceWeight;
                                    }
                                    else
                                    {
                                        SampleWeighing.CalculatedPolymerWeight = BalanceWeight;
                                        SampleWeighing.TotalSampleWeight = BalanceWeight;
                                    }
                                    
                                    if (System.Windows.MessageBox.Show($"Add stir bar and cap to the vial and place it in position {SampleWeighing.Sample.AutoSamplerPosition.Position} in the autosampler then press OK.", "Confirm", System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.DefaultDesktopOnly)
                                        is System.Windows.MessageBoxResult.OK)
                                    {
                                        // Confirmation saves the sample, moves it to its next
                                        // stage and reloads the list, so the next sample weighed
                                        // is the first one the service still returns.
                                        SamplePrepState = SamplePrepState.Completed;
                                        StirBarAndCapCompleted = true;
                                        await sampleService.UpdateSample(SampleWeighing.Sample);
                                        await sampleService.SampleToNextStage(SampleWeighing.Sample.Id);
                                        await PopulateSamples();
                                        // The publication carries this class name, so the own
                                        // subscription skips it while other subscribers refresh.
                                        eventAggregator.GetEvent<SamplesCollectionUpdated>().Publish(nameof(SamplePrepViewModel));
                                        // Clearing the flag makes later samples in this session
                                        // skip the clear-balance and place-vial dialogs.
                                        isWeighingFirstSample = false;
                                        // The automatic path asks the analyzer to prepare the next
                                        // queued sample and records that with hasPreppedSamples.
                                        // The manual path goes straight on to the next sample.
                                        if (inherentViscosityAnalyzer.AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled)
                                        {
                                            await inherentViscosityAnalyzer.PrepareNextQueuedSample();
                                            hasPreppedSamples = true;
                                        }
                                        else
                                        {
                                            await WeighNextSample();
                                        }
                                    }
                                    else
                                    {
                                        // Any result other than OK aborts the session the same way
                                        // the earlier dialogs do.
                                        inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing = false;
                                        SamplePrepState = SamplePrepState.NotStarted;
                                        await hardwareService.StopPercentWeighting();
                                        eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(false);
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Starts the next weighing when the analyzer reports a queued sample prepped. It acts only
        /// when the sequence is idle and automatic prep is on, so a weighing already under way is
        /// not restarted.
        /// </summary>
        private async void InherentViscosityAnalyzer_QueuedSamplePrepped(object sender, EventArgs e)
        {
            if (SamplePrepState == SamplePrepState.NotStarted && inherentViscosityAnalyzer.AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled)
            {
                await WeighNextSample();
            }
        }

        /// <summary>
        /// Starts the first weighing after automatic prep init completes, under the same idle and
        /// automatic-mode guard as the queued-sample handler.
        /// </summary>
        private async void InherentViscosityAnalyzer_SamplePrepInitCompleted(object sender, EventArgs e)
        {
            if (SamplePrepState == SamplePrepState.NotStarted && inherentViscosityAnalyzer.AnalyzerInfo.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled)
            {
                await WeighNextSample();
            }
        }

        #endregion Private Methods
    }
}
