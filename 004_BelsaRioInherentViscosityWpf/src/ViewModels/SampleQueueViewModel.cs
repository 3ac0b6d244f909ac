/*
 * Presents the analyzer's sample queue to a WPF view and turns user actions and analyzer events
 * into sample-service calls. Samples are loaded from the service, wrapped as BindableSample rows,
 * and mostly refreshed by reloading after a SamplesCollectionUpdated event rather than by editing
 * the collection in place. Button availability has two states: DisableButtonControls while an
 * operation runs, and ResetButtonControls, which recomputes each flag from the current sample
 * statuses. Analyzer completion and cancel events, Prism events and user settings feed into those
 * two paths. A one-minute one-shot timer polls dissolution while any sample is dissolving and can
 * start all injections once every sample is ready.
 */
using BelsaRio.InherentViscosity.Core;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls.Dialogs;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    /// <summary>
    /// Also acts as the drop handler for the sample grid, so a drag reorders samples through the
    /// service's sequence values rather than by moving rows in Samples.
    /// </summary>
    public class SampleQueueViewModel : BaseViewModel, IDropTarget
    {
        public DelegateCommand AddNewSample { get; set; }
        public DelegateCommand RemoveSelectedSample { get; set; }
        public DelegateCommand RunAllInjections { get; set; }
        public DelegateCommand PrepQueuedSamples { get; set; }
        public DelegateCommand StartSampleWeighing { get; set; }
        public DelegateCommand ClearCompletedSamples { get; set; }
        public DelegateCommand ClearQueue { get; set; }
        public DelegateCommand CancelOperation { get; set; }
        public DelegateCommand PrepareSystemForUse { get; set; }
        public DelegateCommand QuickPrep { get; set; }
        public DelegateCommand PrepopulateSamples { get; set; }

        /// <summary>
        /// PopulateSamples replaces this collection with a new instance, while
        /// OnClearCompletedSamples and OnClearQueue clear and refill it in place; anything holding
        /// the old instance stops seeing updates after a reload.
        /// </summary>
        private ObservableCollection<BindableSample> samples = new ObservableCollection<BindableSample>();
        public ObservableCollection<BindableSample> Samples
        {
            get => samples;
            set => SetProperty(ref samples, value);
        }

        /// <summary>
        /// Stays null until SetupProperties or an AutoSamplerPositionsUpdated event supplies a
        /// list.
        /// </summary>
        private ObservableCollection<AutoSamplerPosition> autoSamplerPositions;
        public ObservableCollection<AutoSamplerPosition> AutoSamplerPositions
        {
            get => autoSamplerPositions;
            set => SetProperty(ref autoSamplerPositions, value);
        }

        private BindableSample selectedSample;
        public BindableSample SelectedSample
        {
            get { return selectedSample; }
            set
            {
                // Deletion is allowed only for a sample that is Dissolving, Queued, Ready or
                // PreWeigh; a null selection or any other status, such as a completed one, gives
                // false. ResetButtonControls never touches this flag, so it follows the selection
                // alone.
                SetProperty(ref selectedSample, value, () =>
                {
                    string selectedSampleStatus = selectedSample?.Sample.SampleStatus.Name;
                    DeleteSelectedSampleEnable = selectedSample != null && (selectedSampleStatus == SampleStatuses.Dissolving
                                                            || selectedSampleStatus == SampleStatuses.Queued
                                                            || selectedSampleStatus == SampleStatuses.Ready
                                                            || selectedSampleStatus == SampleStatuses.PreWeigh);
                });
            }
        }

        /// <summary>
        /// This flag and AddNewSampleEnable start true so samples can be added before the first
        /// reset; the other action flags start false until ResetButtonControls runs after a load.
        /// </summary>
        private bool prepopulateSamplesEnable = true;
        public bool PrepopulateSamplesEnable
        {
            get => prepopulateSamplesEnable;
            set => SetProperty(ref prepopulateSamplesEnable, value);
        }

        private bool runAllInjectionsEnable;
        public bool RunAllInjectionsEnable
        {
            get { return runAllInjectionsEnable; }
            set { SetProperty(ref runAllInjectionsEnable, value); }
        }

        private bool addNewSampleEnable = true;
        public bool AddNewSampleEnable
        {
            get => addNewSampleEnable;
            set => SetProperty(ref addNewSampleEnable, value);
        }

        private bool prepQueuedSamplesEnable;
        public bool PrepQueuedSamplesEnable
        {
            get => prepQueuedSamplesEnable;
            set => SetProperty(ref prepQueuedSamplesEnable, value);
        }

        private bool startSampleWeighingEnable;
        public bool StartSampleWeighingEnable
        {
            get => startSampleWeighingEnable;
            set => SetProperty(ref startSampleWeighingEnable, value);
        }

        private bool cancelOperationEnable;
        public bool CancelOperationEnable
        {
            get => cancelOperationEnable;
            set => SetProperty(ref cancelOperationEnable, value);
        }

        private bool deleteSelectedSampleEnable;
        public bool DeleteSelectedSampleEnable
        {
            get => deleteSelectedSampleEnable;
            set => SetProperty(ref deleteSelectedSampleEnable, value);
        }

        private bool clearCompletedSamplesEnable;
        public bool ClearCompletedSamplesEnable
        {
            get => clearCompletedSamplesEnable;
            set => SetProperty(ref clearCompletedSamplesEnable, value);
        }

        private bool clearQueueEnable;
        public bool ClearQueueEnable
        {
            get => clearQueueEnable;
            set => SetProperty(ref clearQueueEnable, value);
        }

        /// <summary>
        /// Shown as a column header. It stays empty until the ViscosityCalculationMethod
        /// setting arrives.
        /// </summary>
        private string viscosityCalculationMethod = "";
        public string ViscosityCalculationMethod
        {
            get => viscosityCalculationMethod;
            set => SetProperty(ref viscosityCalculationMethod, value);
        }

        /// <summary>
        /// This flag and the three below mirror user settings and are written only by
        /// SetLocalUserSettingValue; a value that fails to parse leaves them false.
        /// </summary>
        private bool samplePrepEnabled;
        public bool SamplePrepEnabled
        {
            get => samplePrepEnabled;
            set => SetProperty(ref samplePrepEnabled, value);
        }

        private bool isPercentSolidsCorrectionEnabled;
        public bool IsPercentSolidsCorrectionEnabled
        {
            get => isPercentSolidsCorrectionEnabled;
            set => SetProperty(ref isPercentSolidsCorrectionEnabled, value);
        }

        private bool guidedWeighingEnabled;
        public bool GuidedWeighingEnabled
        {
            get => guidedWeighingEnabled;
            set => SetProperty(ref guidedWeighingEnabled, value);
        }

        /// <summary>
        /// CheckDissolutionTime reads this to decide whether to start injections without a user
        /// click.
        /// </summary>
        private bool automaticallyRunSamplesWhenReady;
        public bool AutomaticallyRunSamplesWhenReady
        {
            get => automaticallyRunSamplesWhenReady;
            set => SetProperty(ref automaticallyRunSamplesWhenReady, value);
        }

        private bool prepareSystemForUseEnable;
        public bool PrepareSystemForUseEnable
        {
            get => prepareSystemForUseEnable;
            set => SetProperty(ref prepareSystemForUseEnable, value);
        }

        private bool quickPrepEnable;
        public bool QuickPrepEnable
        {
            get => quickPrepEnable;
            set => SetProperty(ref quickPrepEnable, value);
        }

        /// <summary>
        /// The number of samples that PrepopulateSamples creates. It is set only from the
        /// DefaultPrepopulatedNumberOfSamples user setting and stays 0 until that setting is
        /// applied.
        /// </summary>
        int DefaultPrepopulatedNumberOfSamples;

        private readonly IDialogCoordinator dialogCoordinator;
        private readonly ILoggingService loggingService;
        private readonly ISampleService sampleService;
        private readonly IEventAggregator eventAggregator;
        private readonly IEmbeddedCommandMethodService embeddedCmdMethodService;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IAutoSamplerVialPositionService autoSamplerVialPositionService;

        /// <summary>
        /// SetupEvents runs first so updates raised during loading are caught. SetupProperties is
        /// async void, so the constructor does not wait for the initial load and may return before
        /// samples or positions are filled.
        /// </summary>
        public SampleQueueViewModel(IDialogCoordinator dialogCoordinator,
                                    ILoggingService loggingService,
                                    IInherentViscosityAnalyzer inherentViscosityAnalyzer,
                                    IUserSettingService userSettingService,
                                    IUserSettingNotifier userSettingNotifier,
                                    IEmbeddedCommandMethodService embeddedCmdMethodService,
                                    ISampleService sampleService,
                                    IAutoSamplerVialPositionService autoSamplerVialPositionService,
                                    IEventAggregator eventAggregator,
                                    ICurrentUserProvider currentUserProvider)
        : base(currentUserProvider, userSettingNotifier, userSettingService)

        {
            this.dialogCoordinator = dialogCoordinator;
            this.loggingService = loggingService;
            this.sampleService = sampleService;
            this.eventAggregator = eventAggregator;
            this.embeddedCmdMethodService = embeddedCmdMethodService;
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.autoSamplerVialPositionService = autoSamplerVialPositionService;

            SetupEvents();
            SetupProperties();
            SetupCommandDelegates();
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so CheckDissolutionTime
        /// runs off the UI thread.
        /// </summary>
        Timer dissolutionTimer = new Timer();

        /// <summary>
        /// Starts the poll only when some sample is dissolving and the timer is not already
        /// running. Removing the handler before adding it keeps one subscription however often this
        /// is called. With AutoReset false the timer fires once after 60000 ms (one minute) and
        /// then disables itself, so a later call can start it again.
        /// </summary>
        void SetupDissolutionTimer()
        {
            if (Samples != null) 
            {
                var needsTimer = Samples.Any(x => x.Sample.IsSampleDissolving);
                if (needsTimer && !dissolutionTimer.Enabled)
                {
                    dissolutionTimer.AutoReset = false;
                    dissolutionTimer.Elapsed -= CheckDissolutionTime;
                    dissolutionTimer.Elapsed += CheckDissolutionTime;
                    dissolutionTimer.Interval = 60000;
                    dissolutionTimer.Start();
                }
            }
        }

        /// <summary>
        /// Each tick asks the service to update dissolution state and reloads from the list it
        /// returns. If any sample is still Dissolving the timer is restarted for another minute.
        /// Otherwise, when no returned sample has a status other than Ready and auto-run is on, all
        /// injections start; e.g. [Ready, Ready] starts them, [Ready, Completed] does not.
        /// </summary>
        async void CheckDissolutionTime(object sender, ElapsedEventArgs e)
        {
            // This test uses the rows loaded before this tick; if nothing was dissolving the timer
            // is left stopped until SetupDissolutionTimer starts it again.
            var needsTimer = Samples.Any(x => x.Sample.IsSampleDissolving);
            if (needsTimer)
            {
                var currentSamples = await sampleService.CheckDissolutionTime();
                await PopulateSamples(currentSamples);
                if (currentSamples.Any(x => x.SampleStatus.Name == SampleStatuses.Dissolving))
                {
                    dissolutionTimer.Interval = 60000;
                    dissolutionTimer.Start();
                }
                else if(!currentSamples.Any(x => x.SampleStatus.Name != SampleStatuses.Ready) && AutomaticallyRunSamplesWhenReady)
                {
                    await OnRunAllInjections();
                }
            }
        }

        /// <summary>
        /// The Prism subscriptions are marshalled to the UI thread. The analyzer handlers take no
        /// thread option, so they run on whatever thread raises the event, and their UI work passes
        /// through the Dispatcher calls in PopulateSamples and ResetButtonControls. Each analyzer
        /// handler is removed before it is added, so calling this again does not double the
        /// subscriptions.
        /// </summary>
        public void SetupEvents()
        {
            // Positions are replaced before the samples reload, so the reloaded rows are shown
            // alongside the new positions.
            eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Subscribe(async (autoSamplerPositions) => 
            {
                PopulateAutoSamplerPositions(autoSamplerPositions);
                await PopulateSamples();
            }, ThreadOption.UIThread);

            eventAggregator.GetEvent<SystemChecksStarted>().Subscribe(() => OnSystemChecksStarted(),
                                                                      ThreadOption.UIThread);

            eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Subscribe(x => OnGuidedSampleWeighingStatusChanged(x),
                                                                                    ThreadOption.UIThread);

            // The payload is ignored; this handler is the reload path for every command here that
            // publishes SamplesCollectionUpdated after changing data through the service.
            eventAggregator.GetEvent<SamplesCollectionUpdated>().Subscribe(async (x) =>
            {
                await PopulateSamples();
            }, ThreadOption.UIThread);

            inherentViscosityAnalyzer.SampleStatusUpdated -= InherentViscosityAnalyzer_SampleStatusUpdated;
            inherentViscosityAnalyzer.SampleStatusUpdated += InherentViscosityAnalyzer_SampleStatusUpdated;

            inherentViscosityAnalyzer.SampleAnalysisCompleted -= InherentViscosityAnalyzer_SampleAnalysisCompleted;
            inherentViscosityAnalyzer.SampleAnalysisCompleted += InherentViscosityAnalyzer_SampleAnalysisCompleted;

            inherentViscosityAnalyzer.LinearityCheckCompleted -= InherentViscosityAnalyzer_LinearityCheckCompleted;
            inherentViscosityAnalyzer.LinearityCheckCompleted += InherentViscosityAnalyzer_LinearityCheckCompleted;

            inherentViscosityAnalyzer.RatioStabilityCheckCompleted -= InherentViscosityAnalyzer_RatioStabilityCheckCompleted;
            inherentViscosityAnalyzer.RatioStabilityCheckCompleted += InherentViscosityAnalyzer_RatioStabilityCheckCompleted;

            inherentViscosityAnalyzer.SamplePrepCompleted -= InherentViscosityAnalyzer_SamplePrepCompleted;
            inherentViscosityAnalyzer.SamplePrepCompleted += InherentViscosityAnalyzer_SamplePrepCompleted;

            inherentViscosityAnalyzer.OperationCanceled -= InherentViscosityAnalyzer_OperationCanceled;
            inherentViscosityAnalyzer.OperationCanceled += InherentViscosityAnalyzer_OperationCanceled;

            inherentViscosityAnalyzer.PrepareSystemForUseCompleted -= InherentViscosityAnalyzer_PrepareSystemForUseCompleted;
            inherentViscosityAnalyzer.PrepareSystemForUseCompleted += InherentViscosityAnalyzer_PrepareSystemForUseCompleted;

            inherentViscosityAnalyzer.QuickPrepMethodCompleted -= InherentViscosityAnalyzer_QuickPrepMethodCompleted;
            inherentViscosityAnalyzer.QuickPrepMethodCompleted += InherentViscosityAnalyzer_QuickPrepMethodCompleted;
        }

        /// <summary>
        /// Removes the queued wash samples that OnRunAllInjections creates, reloads, and then
        /// resets the buttons; the order makes the reset see the queue without those wash rows.
        /// </summary>
        async void InherentViscosityAnalyzer_OperationCanceled(object sender, EventArgs e)
        {
            await sampleService.DeleteQueuedWashSamples();
            await PopulateSamples();
            ResetButtonControls();
        }

        void InherentViscosityAnalyzer_SamplePrepCompleted(object sender, EventArgs e)
        {
            ResetButtonControls();
        }

        void InherentViscosityAnalyzer_PrepareSystemForUseCompleted(object sender, EventArgs e)
        {
            ResetButtonControls();
        }

        void InherentViscosityAnalyzer_QuickPrepMethodCompleted(object sender, EventArgs e)
        {
            ResetButtonControls();
        }

        /// <summary>
        /// Reloads with resetControls false so buttons disabled during a run stay disabled; only
        /// ClearCompletedSamplesEnable is recomputed. A status change may make a sample dissolving,
        /// hence the timer check afterwards.
        /// </summary>
        async void InherentViscosityAnalyzer_SampleStatusUpdated(object sender, EventArgs e)
        {
            await PopulateSamples(null, false);
            SetupDissolutionTimer();
        }

        /// <summary>
        /// The reload resets buttons only if the analyzer reports itself idle; the extra completion
        /// check runs only once the service has no ready sample left to analyse.
        /// </summary>
        async void InherentViscosityAnalyzer_SampleAnalysisCompleted(object sender, EventArgs e)
        {
            await PopulateSamples();
            if (sampleService.GetNextReadySample() == null)
            {
                OnAnalyzerOperationCompleted();
            }
        }

        /// <summary>
        /// A failed check removes the queued wash samples and reloads; in either outcome the
        /// completion check then decides whether buttons return.
        /// </summary>
        async void InherentViscosityAnalyzer_RatioStabilityCheckCompleted(object sender, SystemChecksResultEventArgs e)
        {
            if (!e.SystemChecksResult.IsSuccessful)
            {
                await sampleService.DeleteQueuedWashSamples();
                await PopulateSamples();
            }

            OnAnalyzerOperationCompleted();
        }

        /// <summary>
        /// Same flow as the ratio stability handler: wash samples are removed only on failure, and
        /// the completion check runs in both cases.
        /// </summary>
        async void InherentViscosityAnalyzer_LinearityCheckCompleted(object sender, SystemChecksResultEventArgs e)
        {
            if (!e.SystemChecksResult.IsSuccessful)
            {
                await sampleService.DeleteQueuedWashSamples();
                await PopulateSamples();
            }

            OnAnalyzerOperationCompleted();
        }

        /// <summary>
        /// The key is matched to UserSettingKey by name; keys that do not parse or are not listed
        /// leave everything unchanged. The method name and the boolean settings come from
        /// optionValue, while the sample count comes from the raw value. The header is the option
        /// key followed by " (dL/g)".
        /// </summary>
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            if (Enum.TryParse(key, out UserSettingKey userSettingKey))
            {
                switch (userSettingKey)
                {
                    case UserSettingKey.ViscosityCalculationMethod:
                        ViscosityCalculationMethod = $"{optionValue.Key} (dL/g)";
                        break;
                    case UserSettingKey.SamplePrepEnabled:
                        _ = bool.TryParse(optionValue.Value, out bool samplePrepEnabled);
                        SamplePrepEnabled = samplePrepEnabled;
                        break;
                    case UserSettingKey.AutomaticallyRunSamplesWhenReady:
                        _ = bool.TryParse(optionValue.Value, out bool autoRun);
                        AutomaticallyRunSamplesWhenReady = autoRun;
                        break;
                    case UserSettingKey.GuidedWeighingEnabled:
                        _ = bool.TryParse(optionValue.Value, out bool guidedWeighingEnabled);
                        GuidedWeighingEnabled = guidedWeighingEnabled;
                        break;
                    case UserSettingKey.PercentSolidsCorrection:
                        _ = bool.TryParse(optionValue.Value, out bool isPercentSolidsCorrectionEnabled);
                        IsPercentSolidsCorrectionEnabled = isPercentSolidsCorrectionEnabled;
                        break;
                    case UserSettingKey.DefaultPrepopulatedNumberOfSamples:
                        // A value that is not an integer sets the count to 0, so
                        // PrepopulateSamples then asks for zero samples.
                        _ = int.TryParse(value, out int numberOfSamples);
                        DefaultPrepopulatedNumberOfSamples = numberOfSamples;
                        break;
                }
            }
        }

        /// <summary>
        /// Leftover queued wash samples are deleted before anything is loaded, so they never appear
        /// as rows. Positions and samples then load concurrently, positions are applied only after
        /// both tasks finish, and the timer check runs last so it sees the loaded samples.
        /// </summary>
        async void SetupProperties()
        {
            await sampleService.DeleteQueuedWashSamples();

            var autoSamplerTask = autoSamplerVialPositionService.GetAutoSamplerPositions();
            var samplesTask = PopulateSamples();

            await Task.WhenAll(autoSamplerTask, samplesTask);

            PopulateAutoSamplerPositions(autoSamplerTask.Result);

            SetupDissolutionTimer();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Without a list it fetches all non-archived samples; with
        /// one, as from CheckDissolutionTime, it shows that list as given. The new collection is
        /// assigned on the UI thread. With resetControls true, buttons are reset only when the
        /// analyzer is not weighing, analysing, preparing or running a method; with false, only
        /// ClearCompletedSamplesEnable is recomputed, e.g. one completed row among three gives
        /// true.
        /// </summary>
        async Task PopulateSamples(List<Sample> currentSamples = null, bool resetControls = true)
        {
            await Task.Run(async () =>
            {
                if (currentSamples == null)
                {
                    var samples = await sampleService.GetNonArchivedSamples();
                    currentSamples = new List<Sample>(samples);
                }

                var bindableSamples = currentSamples.Select(x => new BindableSample(x, sampleService)).ToList();
                Application.Current.Dispatcher.Invoke(() => Samples = new ObservableCollection<BindableSample>(bindableSamples));

                if (resetControls)
                {
                    if (!inherentViscosityAnalyzer.AnalyzerInfo.HasStartedGuidedSampleWeighing
                        && !inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalysis
                        && !inherentViscosityAnalyzer.AnalyzerInfo.IsPreparingSample
                        && !inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAMethod)
                    {
                        ResetButtonControls();
                    }
                }
                else
                {
                    // Dispatcher.Invoke has returned by this point, so Samples is already the
                    // newly assigned collection.
                    ClearCompletedSamplesEnable = Samples.Where(x => x.Sample.IsSampleCompleted).Count() >= 1;
                }
            });
        }

        /// <summary>
        /// Replaces the whole collection, so bindings pick up the new instance through the property
        /// change.
        /// </summary>
        void PopulateAutoSamplerPositions(List<AutoSamplerPosition> autoSamplerPositions)
        {
            AutoSamplerPositions = new ObservableCollection<AutoSamplerPosition>(autoSamplerPositions);
        }

        /// <summary>
        /// None of these commands has a canExecute check; availability is carried only by the
        /// *Enable properties bound in the view.
        /// </summary>
        void SetupCommandDelegates()
        {
            AddNewSample = new DelegateCommand(async () => await OnAddNewSample());
            RemoveSelectedSample = new DelegateCommand(async () => await OnRemoveSelectedSample());
            RunAllInjections = new DelegateCommand(async () => await OnRunAllInjections());
            StartSampleWeighing = new DelegateCommand(() => OnStartSampleWeighing());
            PrepQueuedSamples = new DelegateCommand(async () => await OnPrepQueuedSamples());
            ClearCompletedSamples = new DelegateCommand(async () => await OnClearCompletedSamples());
            ClearQueue = new DelegateCommand(async () => await OnClearQueue());
            CancelOperation = new DelegateCommand(async () => await OnCancelOperation());
            PrepareSystemForUse = new DelegateCommand(async () => await OnPrepareSystemForUse());
            QuickPrep = new DelegateCommand(async () => await OnQuickPrep());
            PrepopulateSamples = new DelegateCommand(async () => await OnPrepopulateSamples());
        }

        /// <summary>
        /// System checks lock the queue controls; the check completion handlers decide when they
        /// return.
        /// </summary>
        void OnSystemChecksStarted()
        {
            DisableButtonControls();
        }

        /// <summary>
        /// Only the end of weighing matters here; a start is published by OnStartSampleWeighing,
        /// which disables the buttons itself.
        /// </summary>
        void OnGuidedSampleWeighingStatusChanged(bool isStarted)
        {
            if (!isStarted)
            {
                ResetButtonControls();
            }
        }

        /// <summary>
        /// Buttons return only when no linearity test, ratio stability test or analysis is running;
        /// e.g. a linearity check that finishes while an analysis is still running leaves them
        /// disabled.
        /// </summary>
        void OnAnalyzerOperationCompleted()
        {
            if (!inherentViscosityAnalyzer.AnalyzerInfo.IsRunningLinearityTest
                && !inherentViscosityAnalyzer.AnalyzerInfo.IsRunningRatioStabilityTest
                && !inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalysis)
            {
                ResetButtonControls();
            }
        }

        /// <summary>
        /// The service archives completed samples and returns the rest, which replace the rows in
        /// place on the UI thread. The flag is then recomputed from those rows, normally giving
        /// false unless the returned list still holds a completed sample.
        /// </summary>
        async Task OnClearCompletedSamples()
        {
            await Task.Run(async () =>
            {
                var samples = await sampleService.ArchiveCompletedSamples();
                var currentSamples = samples.ToList();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Samples.Clear();
                    currentSamples.ForEach(x => Samples.Add(new BindableSample(x, sampleService)));
                });
                ClearCompletedSamplesEnable = Samples.Where(x => x.Sample.IsSampleCompleted).Count() >= 1;
            });
        }

        /// <summary>
        /// Nothing is deleted unless the user confirms with the affirmative button; cancelling the
        /// dialog leaves the queue untouched.
        /// </summary>
        async Task OnClearQueue()
        {
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Yes",
                NegativeButtonText = "Cancel",
                AnimateShow = true,
                AnimateHide = false
            };

            var result = await dialogCoordinator.ShowMessageAsync(this, "Clear queue?", "Are you sure you want to delete the queued samples?", MessageDialogStyle.AffirmativeAndNegative, mySettings);

            if (result == MessageDialogResult.Affirmative)
            {
                await Task.Run(async () =>
                {
                    // The service deletes the queued samples and returns what remains; those rows
                    // are then shown and the buttons recomputed from them.
                    var samples = await sampleService.DeleteQueuedSamples();
                    var currentSamples = samples.ToList();
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Samples.Clear();
                        currentSamples.ForEach(x => Samples.Add(new BindableSample(x, sampleService)));
                    });
                    ResetButtonControls();
                });
            }
        }

        /// <summary>
        /// Completed samples are archived before the new placeholder sample is created. The row
        /// appears through the SamplesCollectionUpdated reload, not by adding to Samples here; the
        /// payload is this class's name.
        /// </summary>
        async Task OnAddNewSample()
        {
            await Task.Run(async () =>
            {
                await sampleService.ArchiveCompletedSamples();
                await sampleService.CreateSample("(Sample ID)");
                eventAggregator.GetEvent<SamplesCollectionUpdated>().Publish(nameof(SampleQueueViewModel));
            });
        }

        /// <summary>
        /// Completed samples are skipped here in addition to the enable flag. The delete runs
        /// inside a Dispatcher.Invoke whose async delegate returns a Task that is awaited, so
        /// SelectedSample is read on the UI thread.
        /// </summary>
        async Task OnRemoveSelectedSample()
        {
            if (SelectedSample != null && !SelectedSample.Sample.IsSampleCompleted)
            {
                await Task.Run(async () =>
                {
                    await Application.Current?.Dispatcher.Invoke(async () =>
                    {
                        await sampleService.DeleteSample(SelectedSample.Sample.Id);
                        eventAggregator.GetEvent<SamplesCollectionUpdated>().Publish(nameof(SampleQueueViewModel));
                    });
                });
            }
        }

        /// <summary>
        /// Buttons are disabled before the start is published, so controls are already locked when
        /// weighing begins; cancel stays available.
        /// </summary>
        void OnStartSampleWeighing()
        {
            DisableButtonControls();
            eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(true);
        }

        /// <summary>
        /// Any row with validation errors blocks prepping and shows a dialog instead; buttons come
        /// back through the SamplePrepCompleted handler.
        /// </summary>
        async Task OnPrepQueuedSamples()
        {
            if (!Samples.Any(x => x.HasErrors))
            { 
                DisableButtonControls();
                await inherentViscosityAnalyzer.RunSamplePrepInit();
            }
            else
            {
                 _ = await dialogCoordinator.ShowMessageAsync(this, "Please fix sample queue table errors before prepping samples.", null, MessageDialogStyle.Affirmative, new MetroDialogSettings()
                {
                    DialogTitleFontSize = 18
                });
            }
        }

        /// <summary>
        /// Rows with validation errors block the run. This can also be reached from the dissolution
        /// timer, off the UI thread.
        /// </summary>
        async Task OnRunAllInjections()
        {
            if (!Samples.Any(x => x.HasErrors))
            {
                await Task.Run(async () =>
                {
                    // Nothing happens without at least one ready sample. The order matters:
                    // disable buttons, archive completed samples, create wash samples, reload
                    // without a reset so buttons stay disabled, then start the run.
                    var hasReadySamples = Samples.Where(x => x.Sample.IsSampleReady).Count() > 0;

                    if (hasReadySamples)
                    {
                        DisableButtonControls();
                        await OnClearCompletedSamples();
                        await sampleService.CreateWashSamples();
                        await PopulateSamples(null, false);
                        await inherentViscosityAnalyzer.RunAllSamples();
                    }
                }); 
            }
            else
            {
                _ = await dialogCoordinator.ShowMessageAsync(this, "Please fix sample queue table errors before running samples.", null, MessageDialogStyle.Affirmative, new MetroDialogSettings()
                {
                    DialogTitleFontSize = 18
                });
            }
        }

        /// <summary>
        /// The cancel button is turned off first so it cannot be pressed again while cancelling.
        /// Publishing false ends guided weighing, which also resets buttons through this class's
        /// own subscription before the analyzer is cancelled and the final reset runs.
        /// </summary>
        async Task OnCancelOperation()
        {
            CancelOperationEnable = false;
            eventAggregator.GetEvent<GuidedSampleWeighingStatusChanged>().Publish(false);
            await inherentViscosityAnalyzer.CancelOperation();
            ResetButtonControls();
        }

        /// <summary>
        /// The method is found by its setting key; the analyzer flag is set before execution, and
        /// the PrepareSystemForUseCompleted handler restores the buttons. When no method is
        /// assigned, only a UI message is sent.
        /// </summary>
        async Task OnPrepareSystemForUse()
        {
            DisableButtonControls();

            var embeddedCommandMethod = embeddedCmdMethodService.GetEmbeddedCommandMethod(UserSettingKey.PrepareSystemForUseMethod);
            if (embeddedCommandMethod != null)
            {
                inherentViscosityAnalyzer.AnalyzerInfo.IsRunningPrepareSystemForUseMethod = true;
                await inherentViscosityAnalyzer.ExecuteMethod(embeddedCommandMethod, null);
            }
            else
            {
                loggingService.SendUIMessage("Prepare system for use method is not assigned.", false);
            }           
        }

        /// <summary>
        /// Same flow as OnPrepareSystemForUse, using the quick prep method and flag;
        /// QuickPrepMethodCompleted restores the buttons.
        /// </summary>
        async Task OnQuickPrep()
        {
            DisableButtonControls();

            var embeddedCommandMethod = embeddedCmdMethodService.GetEmbeddedCommandMethod(UserSettingKey.QuickPrepMethod);
            if (embeddedCommandMethod != null)
            {
                inherentViscosityAnalyzer.AnalyzerInfo.IsRunningQuickPrepMethod = true;
                await inherentViscosityAnalyzer.ExecuteMethod(embeddedCommandMethod, null);
            }
            else
            {
                loggingService.SendUIMessage("Quick prep method is not assigned.", false);
            }
        }

        /// <summary>
        /// Creates DefaultPrepopulatedNumberOfSamples placeholders, which is 0 until that setting
        /// arrives. This runs on the calling thread without Task.Run, and the rows appear through
        /// the SamplesCollectionUpdated reload.
        /// </summary>
        async Task OnPrepopulateSamples()
        {
            await sampleService.ArchiveCompletedSamples();
            await sampleService.CreateSamples("(Sample ID)", DefaultPrepopulatedNumberOfSamples);
            eventAggregator.GetEvent<SamplesCollectionUpdated>().Publish(nameof(SampleQueueViewModel));
        }

        /// <summary>
        /// Routed through the dispatcher because callers include thread-pool and timer threads.
        /// While an operation runs, cancel is the only action left enabled.
        /// </summary>
        void DisableButtonControls()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                AddNewSampleEnable = false;
                RunAllInjectionsEnable = false;
                StartSampleWeighingEnable = false;
                PrepQueuedSamplesEnable = false;
                ClearQueueEnable = false;
                PrepareSystemForUseEnable = false;
                QuickPrepEnable = false;
                PrepopulateSamplesEnable = false;
                CancelOperationEnable = true;
            });
        }

        /// <summary>
        /// RunAllInjectionsEnable needs no preparing sample and at least one ready sample, e.g.
        /// [Ready, Preparing] gives false. PrepQueuedSamplesEnable needs no preparing sample and at
        /// least one queued sample. ClearQueueEnable needs any queued, ready or pre-weigh sample.
        /// The remaining actions are always re-enabled and cancel is turned off.
        /// </summary>
        void ResetButtonControls()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                RunAllInjectionsEnable = Samples.Where(x => x.Sample.IsSamplePreparing == true).Count() == 0
                                            && Samples.Where(x => x.Sample.IsSampleReady).Count() >= 1;

                PrepQueuedSamplesEnable = Samples.Where(x => x.Sample.IsSamplePreparing).Count() == 0
                                            && Samples.Where(x => x.Sample.IsSampleQueued).Count() >= 1;

                StartSampleWeighingEnable = Samples.Where(x => x.Sample.IsSamplePreWeigh).Count() >= 1;
                ClearCompletedSamplesEnable = Samples.Where(x => x.Sample.IsSampleCompleted).Count() >= 1;
                ClearQueueEnable = Samples.Where(x => x.Sample.IsSampleQueued || x.Sample.IsSampleReady || x.Sample.IsSamplePreWeigh).Count() >= 1;

                PrepareSystemForUseEnable = true;
                QuickPrepEnable = true;
                CancelOperationEnable = false;
                AddNewSampleEnable = true;
                PrepopulateSamplesEnable = true;
            });
        }

        /// <summary>
        /// A drop is allowed only between two sample rows. Any other source or target keeps the
        /// default, which is no drop. The effect is set before returning, because the drag library
        /// reads it then.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is BindableSample sourceItem &&
                dropInfo.TargetItem is BindableSample targetItem)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// The source sample is moved from its own sequence value to the target's by the service;
        /// the grid then updates through the SamplesCollectionUpdated reload.
        /// </summary>
        async void IDropTarget.Drop(IDropInfo dropInfo)
        {
            await Task.Run(async () =>
            {
                var sourceItem = dropInfo.Data as BindableSample;
                var targetItem = dropInfo.TargetItem as BindableSample;

                await sampleService.UpdateSequenceOrder(sourceItem.Sample, sourceItem.Sample.SequenceValue, targetItem.Sample.SequenceValue);
                eventAggregator.GetEvent<SamplesCollectionUpdated>().Publish(nameof(SampleQueueViewModel));
            });
        }

        /// <summary>
        /// Enter and leave need no handling; DragOver alone decides whether a drop is allowed.
        /// </summary>
        void IDropTarget.DragEnter(IDropInfo dropInfo) { }
        void IDropTarget.DragLeave(IDropInfo dropInfo) { }
    }
}
