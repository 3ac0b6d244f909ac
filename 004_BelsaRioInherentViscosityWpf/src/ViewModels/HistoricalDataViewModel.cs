/*
 * Backs the historical samples screen: it lists archived samples between a start and a stop date,
 * can hide wash samples, and exports the shown, the selected or all archived samples to CSV.
 * Reloads all go through PopulateSamples, triggered by the date setters, the date buttons, the
 * wash toggle, the analyzer's completion event and two aggregator events. Two flags steer a
 * reload: the wash toggle picks which samples are kept, and isShowingOriginalSamples, set by the
 * RecalculateIv event, decides whether stored statistics are used or recomputed from each sample's
 * injections. User settings arriving through the base class set the calculation method label, the
 * injection mode and the correction flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels {
    public class HistoricalDataViewModel : BaseViewModel {
        /// <summary>
        /// True keeps the statistics stored with each sample; false makes PopulateSamples reload
        /// injections and recompute statistics.
        /// </summary>
        private bool isShowingOriginalSamples = true;
        /// <summary>
        /// Toggled by ShowHideWashSamples and passed to every reload as its include flag.
        /// </summary>
        private bool isShowingWashSamples = true;

        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IHardwareService hardwareService;
        private readonly IInjectionService injectionService;
        private readonly ISampleService sampleService;
        private readonly IEventAggregator eventAggregator;
        private readonly IDbToCsvService dbToCsvService;

        private string viscosityCalculationMethod = "";
        private ObservableCollection<BindableSample> samples;
        /// <summary>
        /// Holds whatever list the view binds as its selection; items are cast to BindableSample on
        /// export.
        /// </summary>
        private IList selectedSamples;
        private Visibility showDatePickers;
        private DateTime sampleStartDate;
        private DateTime sampleStopDate;
        private bool exportSelectedEnable;
        private bool isClassicInjectionMode;
        private bool isRapidFireInjectionMode;
        private bool isDensityCorrectionEnabled;
        private bool isPercentSolidsCorrectionEnabled;

        //buttons
        public DelegateCommand DateFilterCurrentDay { get; set; }
        public DelegateCommand DateFilterPreviousDay { get; set; }
        public DelegateCommand DateFilterNextDay { get; set; }
        public DelegateCommand ExportAllShown { get; set; }
        public DelegateCommand ExportSelected { get; set; }
        public DelegateCommand ExportAllSamples { get; set; }
        public DelegateCommand ShowHideWashSamples { get; set; }

        public ObservableCollection<BindableSample> Samples {
            get { return samples; }
            set { SetProperty(ref samples, value); }
        }

        public IList SelectedSamples {
            get { return selectedSamples; }
            set {
                // Publishes the new selection to other views, then enables the selected-export
                // command when at least one item is selected.
                SetProperty(ref selectedSamples, value);
                ShowSample(value);
                ExportSelectedEnable = SelectedSamples.Count > 0;
            }
        }
        public Visibility ShowDatePickers {
            get { return showDatePickers; }
            set { SetProperty(ref showDatePickers, value); }
        }

        public DateTime SampleStartDate {
            get { return sampleStartDate; }
            // Any change reloads the list, keeping or dropping wash samples as the show/hide
            // toggle says.
            set { SetProperty(ref sampleStartDate, value, async () => await PopulateSamples(isShowingWashSamples)); }
        }

        public DateTime SampleStopDate {
            get { return sampleStopDate; }
            // Reloads the list in the same way as SampleStartDate.
            set { SetProperty(ref sampleStopDate, value, async () => await PopulateSamples(isShowingWashSamples)); }
        }

        public string ViscosityCalculationMethod {
            get { return viscosityCalculationMethod; }
            set { SetProperty(ref viscosityCalculationMethod, value); }
        }

        public bool ExportSelectedEnable {
            get { return exportSelectedEnable; }
            set { SetProperty(ref exportSelectedEnable, value); }
        }

        public bool IsClassicInjectionMode {
            get { return isClassicInjectionMode; }
            set { SetProperty(ref isClassicInjectionMode, value); }
        }

        public bool IsRapidFireInjectionMode {
            get { return isRapidFireInjectionMode; }
            set { SetProperty(ref isRapidFireInjectionMode, value); }
        }
        public bool IsDensityCorrectionEnabled {
            get { return isDensityCorrectionEnabled; }
            set { SetProperty(ref isDensityCorrectionEnabled, value); }
        }
        public bool IsPercentSolidsCorrectionEnabled {
            get { return isPercentSolidsCorrectionEnabled; }
            set { SetProperty(ref isPercentSolidsCorrectionEnabled, value); }
        }

        /// <summary>
        /// Starts as Hide because wash samples are shown by default.
        /// </summary>
        private string washSampleBtnContent = "Hide Wash Samples";
        public string WashSampleBtnContent {
            get { return washSampleBtnContent; }
            set { SetProperty(ref washSampleBtnContent, value); }
        }

        public HistoricalDataViewModel(
            ISampleService sampleService,
            IHardwareService hardwareService,
            IInjectionService injectionService,
            IInherentViscosityAnalyzer inherentViscosityAnalyzer,
            IUserSettingService userSettingService,
            IUserSettingNotifier userSettingNotifier,
            IDbToCsvService dbToCsvService,
            IEventAggregator eventAggregator,
            ICurrentUserProvider currentUserProvider) : base(currentUserProvider, userSettingNotifier, userSettingService) {
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.hardwareService = hardwareService;
            this.injectionService = injectionService;
            this.sampleService = sampleService;
            this.dbToCsvService = dbToCsvService;
            this.eventAggregator = eventAggregator;

            // SetupProperties starts the first load and returns at its first await, so events and
            // commands are wired while that load runs.
            SetupProperties();
            SetupEvents();
            SetupCommandDelegates();
        }

        private async void SetupProperties() {
            // Fields are written directly so the setters' reloads don't fire; one load then covers
            // the default range, from seven days before today up to today's midnight.
            sampleStartDate = DateTime.Today.AddDays(-7);
            sampleStopDate = DateTime.Today;
            isShowingOriginalSamples = true;
            samples = new ObservableCollection<BindableSample>();
            // Uses the default include flag, true, which matches the initial state of the wash
            // toggle.
            await PopulateSamples();
        }

        private void SetupEvents() {
            // Both subscriptions run on the UI thread; RecalculateIv carries whether to show
            // original statistics, stored before the reload that reads it.
            eventAggregator.GetEvent<SamplesCollectionUpdated>().Subscribe(async (x) => await PopulateSamples(isShowingWashSamples), ThreadOption.UIThread);
            eventAggregator.GetEvent<RecalculateIv>().Subscribe(async (showOriginal) => {
                isShowingOriginalSamples = showOriginal;
                await PopulateSamples(isShowingWashSamples);
            }, ThreadOption.UIThread);
            // Detaching first keeps this handler attached once per instance.
            inherentViscosityAnalyzer.SampleAnalysisCompleted -= InherentViscosityAnalyzer_SampleAnalysisCompleted;
            inherentViscosityAnalyzer.SampleAnalysisCompleted += InherentViscosityAnalyzer_SampleAnalysisCompleted;
        }

        private void SetupCommandDelegates() {
            DateFilterCurrentDay = new DelegateCommand(() => OnDateFilterCurrentDay());
            DateFilterPreviousDay = new DelegateCommand(() => OnDateFilterPreviousDay());
            DateFilterNextDay = new DelegateCommand(() => OnDateFilterNextDay());
            ExportAllShown = new DelegateCommand(async () => await OnExportAllShown());
            ExportSelected = new DelegateCommand(async () => await OnExportSelected());
            ExportAllSamples = new DelegateCommand(async () => await OnExportAllSamples());
            ShowHideWashSamples = new DelegateCommand(async () => await OnShowHideWashSamples());
        }

        private void InherentViscosityAnalyzer_SampleAnalysisCompleted(object sender, EventArgs e) {
            // The returned task isn't awaited, so the handler returns as soon as the reload
            // reaches its first await.
            PopulateSamples(isShowingWashSamples);
        }

        private async Task OnExportAllShown() {
            var dialog = OpenSaveDialog();
            // ShowDialog returns a nullable bool; comparing with true treats a cancelled and a
            // closed dialog alike, writing nothing.
            if (dialog.ShowDialog() == true) {
                var fullFilePath = dialog.FileName;
                // Exports exactly what the list currently holds, so the date range and the wash
                // toggle both apply.
                await dbToCsvService.WriteSampleStatistics(Samples.Select(x => x.Sample).ToList(), fullFilePath);
            }
        }

        private async Task OnExportSelected() {
            var dialog = OpenSaveDialog();
            if (dialog.ShowDialog() == true) {
                var fullFilePath = dialog.FileName;
                // Every selected item must be a BindableSample or the cast throws.
                var samples = SelectedSamples.Cast<BindableSample>().Select(x => x.Sample).ToList();
                await dbToCsvService.WriteSampleStatistics(samples, fullFilePath);
            }
        }

        private async Task OnShowHideWashSamples() {
            // Flips the flag first so the button text and the reload both see the new state.
            isShowingWashSamples = !isShowingWashSamples;
            WashSampleBtnContent = isShowingWashSamples ? "Hide Wash Samples" : "Show Wash Samples";
            // The new toggle state is passed through so the reload honours it, as every other
            // reload path does.
            await PopulateSamples(isShowingWashSamples);
        }

        private async Task OnExportAllSamples() {
            var dialog = OpenSaveDialog();
            if (dialog.ShowDialog() == true) {
                var fullFilePath = dialog.FileName;
                // Fetches archived samples without a date range, so only the wash toggle filters
                // this export.
                var allSamples = (await sampleService.GetArchivedSamples())
                    .Where(x => (!x.IsAWashSample) || isShowingWashSamples).ToList();
                await dbToCsvService.WriteSampleStatistics(allSamples, fullFilePath);
            }
        }
        /// <summary>
        /// Suggests a timestamped name in month-day-year_hour-minute-second form; the filter pairs
        /// each description with its pattern, offering CSV first.
        /// </summary>
        private SaveFileDialog OpenSaveDialog() => new SaveFileDialog {
            FileName = $"HaikuFlow_{DateTime.Now.ToString("MMddyy_HHmmss")}",
            DefaultExt = ".csv",
            Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*"
        };

        /// <summary>
        /// Each date setter triggers its own reload, so the start date is written to its field and
        /// only announced. Moving both dates then runs one reload, from the stop date's setter.
        /// </summary>
        private void OnDateFilterNextDay() {
            sampleStartDate = sampleStartDate.AddDays(1);
            RaisePropertyChanged(nameof(SampleStartDate));
            SampleStopDate = SampleStopDate.AddDays(1);
        }

        /// <summary>
        /// Mirrors the next-day step backwards: the start field moves silently, then the stop
        /// setter moves and triggers the single reload.
        /// </summary>
        private void OnDateFilterPreviousDay() {
            sampleStartDate = sampleStartDate.AddDays(-1);
            RaisePropertyChanged(nameof(SampleStartDate));
            SampleStopDate = SampleStopDate.AddDays(-1);
        }

        private void OnDateFilterCurrentDay() {
            // Uses the current moment, time of day included, for both ends, unlike the midnight
            // values set at startup; the stop value is read a moment after the start value.
            sampleStartDate = DateTime.Now;
            RaisePropertyChanged(nameof(SampleStartDate));
            SampleStopDate = DateTime.Now;
        }
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue) {
            // Keys that don't name a UserSettingKey, and keys not handled below, are ignored.
            if (Enum.TryParse(key, out UserSettingKey userSettingKey)) {
                switch (userSettingKey) {
                    case UserSettingKey.ViscosityCalculationMethod: {
                        // Builds the label from the matched option's key plus the unit, so an
                        // option key X shows as "X (dL/g)".
                        ViscosityCalculationMethod = optionValue.Key + " (dL/g)";
                        break;
                    }
                    case UserSettingKey.InjectionScheme: {
                        if (int.TryParse(value, out int index)) {
                            // A value of 1 selects classic mode and any other integer, for example
                            // 0 or 2, selects rapid fire; a non-integer value leaves both flags
                            // unchanged. Clearing one flag before setting the other means bound
                            // views never see both true.
                            if (index == 1) {
                                IsRapidFireInjectionMode = false;
                                IsClassicInjectionMode = true;
                            }
                            else {
                                IsClassicInjectionMode = false;
                                IsRapidFireInjectionMode = true;
                            }
                        }
                        break;
                    }
                    case UserSettingKey.DensityCorrectionEnabled: {
                        // Parses true or false in any letter case; any other text leaves the flag
                        // as it was.
                        if (bool.TryParse(value, out bool isEnabled)) {
                            IsDensityCorrectionEnabled = isEnabled;
                        }
                        break;
                    }
                    case UserSettingKey.PercentSolidsCorrection: {
                        if (bool.TryParse(value, out bool isEnabled)) {
                            IsPercentSolidsCorrectionEnabled = isEnabled;
                        }
                        break;
                    }
                }
            }
        }

        private async Task PopulateSamples(bool includeWashSamples = true) {
            // The body runs on a thread pool thread, so Clear and Add on the bound collection are
            // sent to the UI thread through the dispatcher.
            await Task.Run(async () => {
                // Clears at once so the old rows vanish while the new ones load; the date fields
                // are read after this, when the task runs, not when the reload was requested.
                Application.Current.Dispatcher.Invoke(() => Samples?.Clear());

                //get samples for date range within dates
                var databaseSamples = (await sampleService.GetArchivedSamples(sampleStartDate, sampleStopDate))
                    .Where(x => ((!x.IsAWashSample) || includeWashSamples)).ToList();

                // When recalculating, each sample gets its injections loaded and its statistics
                // recomputed from the current analyzer, system and hardware info, then is added on
                // its own, so the list fills one row at a time.
                if (!isShowingOriginalSamples) {
                    foreach (var sample in databaseSamples) {
                        sample.Injections = await injectionService.GetAllInjections(sample.Id);
                        sample.SampleStatistic = AnalyzerUtils.CalculateSampleStatistics(
                            sample,
                            inherentViscosityAnalyzer.AnalyzerInfo,
                            hardwareService.SystemInfo,
                            hardwareService.HardwareInfo);
                        var newBindableSample = new BindableSample(sample, sampleService);
                        Application.Current.Dispatcher.Invoke(() => Samples.Add(newBindableSample));
                    }
                } else {
                    // With stored statistics, the whole collection is replaced in one step through
                    // the setter, which raises a single property change.
                    Samples = new ObservableCollection<BindableSample>(databaseSamples.Select(s => new BindableSample(s, sampleService)).ToList());
                }
                
                // Published after either branch, so listeners learn the reload finished whether or
                // not statistics were recomputed.
                eventAggregator.GetEvent<RecalculateIvFinished>().Publish();
            });
        }

        private void ShowSample(IList selectedSamples) {
            // A null selection publishes nothing.
            if (selectedSamples != null) {
                eventAggregator.GetEvent<HistoricalSampleSelected>().Publish(selectedSamples);
            }
        }
    }
}
