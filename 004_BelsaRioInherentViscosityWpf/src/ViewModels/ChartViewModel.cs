/*
 * Plots pressure readings as three kinds of LiveCharts line series (P1, P2 and the P2/P1 ratio) in
 * one of two modes. In live mode, measurement events from the data receiver become calibrated
 * pressures, are averaged over a trailing window, and are appended under a shared lock, with every
 * chart change sent through the UI dispatcher. In historical mode, the stored measurements of the
 * selected samples are loaded per injection into one series per sample or injection, and the axis
 * bounds are widened to fit them. User settings give the averaging window and the phase lengths
 * that size the X axis. Analyzer and event-aggregator events clear the chart and resize that axis
 * when a run starts.
 */
using BelsaRio.InherentViscosity.Core;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using MathNet.Numerics.Statistics;
using Prism.Commands;
using Prism.Events;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Events;
using LiveCharts.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using LineSeries = LiveCharts.Wpf.LineSeries;
using LineSeriesType = BelsaRio.InherentViscosity.Core.Constants.LineSeries;
using InjectionSelectionConstants = BelsaRio.InherentViscosity.Core.Constants.InjectionSelections;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class ChartViewModel : BaseViewModel
    {
        public DelegateCommand<string> StoreAxisDefaultValues { get; set; }
        public DelegateCommand ResetView { get; set; }
        public DelegateCommand ToggleAveraging { get; set; }
        public DelegateCommand ToggleIvCalculation { get; set; }
        public DelegateCommand<PreviewRangeChangedEventArgs> PreviewAxisRangeChanged { get; set; }
        public DelegateCommand<RangeChangedEventArgs> AxisRangeChanged { get; set; }

        /// <summary>
        /// Read by ShouldDisplayData and OnProductionSamplingStarted to decide whether live points
        /// and production-start resets apply to this chart.
        /// </summary>
        public bool IsMaintenanceChart
        {
            get => isMaintenanceChart;
            set => SetProperty(ref isMaintenanceChart, value);
        }
        /// <summary>
        /// Changing this flag reruns SetupControls, which resets the series toggles and switches
        /// the set of visible controls between live and historical layouts.
        /// </summary>
        public bool IsHistoricalChart
        {
            get => isHistoricalChart;
            set => SetProperty(ref isHistoricalChart, value, SetupControls);
        }
        /// <summary>
        /// Turned on by OnAxisRangeChanged once the user pans or zooms away from the default view,
        /// and turned off again only by OnResetView.
        /// </summary>
        public bool ViewIsChanged
        {
            get => viewIsChanged;
            set => SetProperty(ref viewIsChanged, value);
        }
        /// <summary>
        /// This text doubles as the averaging trigger: OnToggleAveraging flips isAveragingEnabled
        /// and then changes this text, and the change redraws the historical data. SetProperty runs
        /// the callback only when the value actually differs.
        /// </summary>
        public string DisableAveragingContent
        {
            get => disableAveragingContent;
            set => SetProperty(ref disableAveragingContent, value, DisplayHistoricalInjectionMeasurements);
        }
        /// <summary>
        /// Changing this text publishes RecalculateIv with the current isShowingOriginalIV.
        /// OnToggleIvCalculation flips that flag before setting the text, so the published value is
        /// the new state.
        /// </summary>
        public string RecalculateIvContent
        {
            get => recalculateIvContent;
            set => SetProperty(ref recalculateIvContent, value, RecalculateIv);
        }
        public string ChartTitle
        {
            get => chartTitle;
            set => SetProperty(ref chartTitle, value);
        }
        public SeriesCollection LineSeriesCollection
        {
            get => lineSeriesCollection;
            set => SetProperty(ref lineSeriesCollection, value);
        }
        /// <summary>
        /// Number of points the X axis spans. It caps the live rolling window, bounds user panning
        /// in OnAxisRangeChanged and is the upper limit OnResetView restores.
        /// </summary>
        public int XAxisMaxValue
        {
            get => xAxisMaxValue;
            set => SetProperty(ref xAxisMaxValue, value);
        }
        public bool IsHorizontalAxisLocked
        {
            get => isHorizontalAxisLocked;
            // Setting this lock on clears the vertical lock first, so at most one axis is locked
            // at a time. Setting it off leaves the other lock as it is.
            set
            {
                if (value)
                {
                    IsVerticalAxisLocked = false;
                }

                SetProperty(ref isHorizontalAxisLocked, value);
            }
        }
        public bool IsVerticalAxisLocked
        {
            get => isVerticalAxisLocked;
            // Mirror of the horizontal lock: turning this on turns the horizontal lock off.
            set
            {
                if (value)
                {
                    IsHorizontalAxisLocked = false;
                }

                SetProperty(ref isVerticalAxisLocked, value);
            }
        }
        public string ChartYAxisTitle
        {
            get => chartYAxisTitle;
            set => SetProperty(ref chartYAxisTitle, value);
        }
        public Visibility RecalculateIvVisibility
        {
            get => recalculateIvVisibility;
            set => SetProperty(ref recalculateIvVisibility, value);
        }
        public Visibility InjectionSelectionVisible
        {
            get => injectionSelectionVisible;
            set => SetProperty(ref injectionSelectionVisible, value);
        }
        public Visibility SeriesSelectionVisible
        {
            get => seriesSelectionVisible;
            set => SetProperty(ref seriesSelectionVisible, value);
        }
        public Visibility RatioVisible
        {
            get => ratioVisible;
            set => SetProperty(ref ratioVisible, value);
        }
        public Visibility AxisLockSelectionVisible
        {
            get => axisLockSelectionVisible;
            set => SetProperty(ref axisLockSelectionVisible, value);
        }
        public Visibility ResetViewVisible
        {
            get => resetViewVisible;
            set => SetProperty(ref resetViewVisible, value);
        }
        public bool RecalculateIvEnable
        {
            get => recalculateIvEnable;
            set => SetProperty(ref recalculateIvEnable, value);
        }

        public bool ShowP1SeriesEnable
        {
            get => showP1SeriesEnable;
            set => SetProperty(ref showP1SeriesEnable, value);
        }
        public bool ShowP2SeriesEnable
        {
            get => showP2SeriesEnable;
            set => SetProperty(ref showP2SeriesEnable, value);
        }
        public bool ShowP1Series
        {
            get => showP1Series;
            set
            {
                // When several samples are selected, or all injections are shown, only one series
                // kind may be visible, so turning P1 on turns P2 and the ratio off. Turning it off
                // never changes the others.
                SetProperty(ref showP1Series, value, () =>
                {
                    if (value)
                    {
                        if ((SelectedSamples != null && SelectedSamples.Count > 1) || SelectedInjection == InjectionSelectionConstants.AllInjections)
                        {
                            ShowP2Series = false;
                            ShowRatioSeries = false;
                        }
                    }
                    // Reads the field, which SetProperty has already stored, and applies it to
                    // every P1 series in the current list, whether there is one series or one per
                    // sample or injection.
                    SetSeriesVisibility(showP1Series, lineSeriesP1);
                });
            }
        }
        public bool ShowP2Series
        {
            get => showP2Series;
            set
            {
                SetProperty(ref showP2Series, value, () =>
                {
                    if (value)
                    {
                        if ((SelectedSamples != null && SelectedSamples.Count > 1) || SelectedInjection == InjectionSelectionConstants.AllInjections)
                        {
                            ShowP1Series = false;
                            ShowRatioSeries = false;
                        }
                    }
                    SetSeriesVisibility(showP2Series, lineSeriesP2);
                });
            }
        }
        public bool ShowRatioSeries
        {
            get => showRatioSeries;
            set
            {
                SetProperty(ref showRatioSeries, value, () =>
                {
                    if (value)
                    {
                        if ((SelectedSamples != null && SelectedSamples.Count > 1) || SelectedInjection == InjectionSelectionConstants.AllInjections)
                        {
                            ShowP1Series = false;
                            ShowP2Series = false;
                        }
                    }
                    SetSeriesVisibility(showRatioSeries, lineSeriesRatio);
                });
            }
        }
        public IList SelectedSamples
        {
            get => selectedSamples;
            // Filled from HistoricalSampleSelected. Each new selection turns averaging back on
            // before redrawing.
            set
            {
                SetProperty(ref selectedSamples, value);

                isAveragingEnabled = true;
                // If the text was "Enable Averaging", this assignment already triggers one redraw
                // through the DisableAveragingContent setter. If the text is unchanged, only the
                // explicit call below redraws.
                DisableAveragingContent = "Disable Averaging";

                // Counts how many of the three kinds are currently shown. For example, with 3
                // samples and P1 plus ratio on, the count is 2, so the chart falls back to ratio
                // only. The ratio is set first so that the later false assignments do not leave
                // nothing shown.
                int count = (new[] {ShowP1Series, ShowP2Series, ShowRatioSeries}).Count(x => x);

                if (SelectedSamples.Count > 1 && count > 1)
                {
                    ShowRatioSeries = true;
                    ShowP1Series = false;
                    ShowP2Series = false;
                }

                DisplayHistoricalInjectionMeasurements();
            }
        }
        public List<string> InjectionSelections
        {
            get => injectionSelections;
            // When the list is replaced while several samples are on "all injections", the first
            // entry is selected, which redraws through the SelectedInjection setter, and only the
            // ratio is left visible.
            set => SetProperty(ref injectionSelections, value, () =>
            {
                if (SelectedSamples.Count > 1 && SelectedInjection == InjectionSelectionConstants.AllInjections)
                {
                    SelectedInjection = InjectionSelections.First();

                    ShowRatioSeries = true;
                    ShowP1Series = false;
                    ShowP2Series = false;
                }
            });
        }
        public string SelectedInjection
        {
            get => selectedInjection;
            set
            {
                // Unlike the series setters, this check does not depend on how many samples are
                // selected: any change of injection with two or more kinds shown reduces the
                // display to the ratio, and then the historical data are redrawn.
                SetProperty(ref selectedInjection, value, () =>
                {
                    int count = (new[] { ShowP1Series, ShowP2Series, ShowRatioSeries }).Count(x => x);

                    if (count > 1)
                    {
                        ShowRatioSeries = true;
                        ShowP1Series = false;
                        ShowP2Series = false;
                    }

                    DisplayHistoricalInjectionMeasurements();
                });
            }
        }
        /// <summary>
        /// Formats Y-axis labels to four decimals. For example, 0.5 becomes "0.5000" and 1.23456
        /// becomes "1.2346".
        /// </summary>
        public Func<double, string> YAxisFormatter => value => string.Format("{0:0.0000}", value);
        public double YAxisMin
        {
            get => yAxisMin;
            // Pushes the bound straight into the view of Y axis 0, which is the axis the ratio
            // series scale against (see CreateLineSeries). The setter needs a chart attached to
            // LineSeriesCollection. SetupProperties writes the backing fields, which bypasses
            // these callbacks.
            set => SetProperty(ref yAxisMin, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[0].View.MinValue = value;
            });
        }
        public double YAxisMax
        {
            get => yAxisMax;
            set => SetProperty(ref yAxisMax, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[0].View.MaxValue = value;
            });
        }
        public double RatioMaxValue
        {
            get => ratioMaxValue;
            // The ratio bounds drive Y axis 0. DisplayHistoricalInjectionMeasurements seeds them
            // and RecalculateChartAxis widens them.
            set => SetProperty(ref ratioMaxValue, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[0].View.MaxValue = value;
            });
        }
        public double RatioMinValue
        {
            get => ratioMinValue;
            set => SetProperty(ref ratioMinValue, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[0].View.MinValue = value;
            });
        }
        public double PressureMaxValue
        {
            get => pressureMaxValue;
            // The pressure bounds drive Y axis 1, which the P1 and P2 series scale against.
            set => SetProperty(ref pressureMaxValue, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[1].View.MaxValue = value;
            });
        }
        public double PressureMinValue
        {
            get => pressureMinValue;
            set => SetProperty(ref pressureMinValue, value, () =>
            {
                LineSeriesCollection.Chart.AxisY[1].View.MinValue = value;
            });
        }

        /// <summary>
        /// Guards the series values and the raw measurement lists between the data-receiver thread
        /// and the UI thread. Monitor locks are re-entrant, so RemovePoints and
        /// AddDataPointToSeries can take this lock again while DataReceiver_MeasurementDataReceived
        /// already holds it.
        /// </summary>
        private readonly object lineSeriesLock = new object();

        private string pressureUnits = "psi";
        /// <summary>
        /// Only the historical redraw reads this flag. Live plotting always uses
        /// numberOfPointsForAveragingMeasurements.
        /// </summary>
        private bool isAveragingEnabled = true;
        private string disableAveragingContent = "Disable Averaging";
        /// <summary>
        /// Published with RecalculateIv. It starts true and OnToggleIvCalculation flips it.
        /// </summary>
        private bool isShowingOriginalIV = true;
        private string recalculateIvContent = "Show Recalculated IV";
        private string chartTitle = "Inherent Viscosity vs. Time";
        private SeriesCollection lineSeriesCollection = new SeriesCollection();
        private string chartYAxisTitle = "";
        private List<string> injectionSelections = InjectionSelectionConstants.GetAllSelections();
        private readonly IMeasurementService measurementService;
        private readonly IEventAggregator eventAggregator;
        private readonly IMainDataSender mainDataSender;
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IHardwareService hardwareService;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// Raw, unaveraged pressures that serve as the averaging history. In live mode they are
        /// trimmed in step with the P1 and P2 series. In historical mode they are replaced with a
        /// fresh list for each series drawn.
        /// </summary>
        private List<double> p1Measurements;
        private List<double> p2Measurements;
        /// <summary>
        /// These are lists because historical mode holds one series per sample or injection. Live
        /// mode only ever uses First().
        /// </summary>
        private List<LineSeries> lineSeriesP1;
        private List<LineSeries> lineSeriesP2;
        private List<LineSeries> lineSeriesRatio;
        /// <summary>
        /// These values come from SetLocalUserSettingValue and stay 0 until the matching setting
        /// arrives.
        /// </summary>
        private int numberOfPointsForAveragingMeasurements;
        private int numberOfPlateauMeasurements;
        private int numberOfPlateauToBaselineMeasurements;
        private int numberOfTransitionMeasurements;
        private int numberOfBaselineMeasurements;
        private double maximumLengthOfTimeToAchieveAnyState;
        private double acquisitionSamplingPeriod;
        /// <summary>
        /// The last window size from MaintenanceSamplingWindowSizeChanged. It is kept even when not
        /// applied, so OnMaintenanceSamplingStarted can use it later.
        /// </summary>
        private int maintenanceXAxisLength;
        private bool isMaintenanceChart;
        private bool isHistoricalChart;
        private bool viewIsChanged;
        private int xAxisMaxValue;
        private bool isHorizontalAxisLocked;
        private bool isVerticalAxisLocked;
        private Visibility recalculateIvVisibility;
        private Visibility injectionSelectionVisible;
        private Visibility seriesSelectionVisible;
        private Visibility ratioVisible;
        private Visibility axisLockSelectionVisible;
        private Visibility resetViewVisible;
        private bool recalculateIvEnable;
        private bool showP1SeriesEnable;
        private bool showP2SeriesEnable;
        private bool showP1Series;
        private bool showP2Series;
        private bool showRatioSeries;
        private IList selectedSamples;
        private string selectedInjection;
        private double yAxisMin;
        private double yAxisMax;
        private double ratioMaxValue;
        private double ratioMinValue;
        private double pressureMaxValue;
        private double pressureMinValue;

        public ChartViewModel(IUserSettingService userSettingService, IUserSettingNotifier userSettingNotifier, IMeasurementService measurementService, IEventAggregator eventAggregator, IMainDataReceiver mainDataReceiver, IMainDataSender mainDataSender, IInherentViscosityAnalyzer inherentViscosityAnalyzer, IHardwareService hardwareService, ILoggingService loggingService, ICurrentUserProvider currentUserProvider) : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.measurementService = measurementService;
            this.eventAggregator = eventAggregator;
            this.mainDataSender = mainDataSender;
            this.mainDataReceiver = mainDataReceiver;
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.hardwareService = hardwareService;
            this.loggingService = loggingService;

            // The series lists are built before SetupProperties, whose call to SetupControls
            // toggles the series flags, and those toggles apply visibility to the lists.
            SetupEvents();
            SetupCommandDelegates();
            SetupDataReceiver();
            SetupSeriesCollection();
            SetupProperties();
        }

        public void SetupEvents()
        {
            // Each analyzer handler is removed before it is added, so calling SetupEvents again
            // still leaves exactly one subscription per event.
            inherentViscosityAnalyzer.ProductionSamplingStarted -= InherentViscosityAnalyzer_ProductionSamplingStarted;
            inherentViscosityAnalyzer.ProductionSamplingStarted += InherentViscosityAnalyzer_ProductionSamplingStarted;

            inherentViscosityAnalyzer.OperationCanceled -= InherentViscosityAnalyzer_OperationCanceled;
            inherentViscosityAnalyzer.OperationCanceled += InherentViscosityAnalyzer_OperationCanceled;

            mainDataSender.ConnectedAndVerified += MainDataSender_ConnectedAndVerified;

            // Prism's ThreadOption.UIThread delivers these notifications on the UI thread, so
            // their handlers can set bound properties directly.
            eventAggregator.GetEvent<MaintenanceSamplingStarted>().Subscribe(OnMaintenanceSamplingStarted, ThreadOption.UIThread);
            eventAggregator.GetEvent<MaintenanceSamplingWindowSizeChanged>().Subscribe(UpdateMaintenanceXAxisLength, ThreadOption.UIThread);
            eventAggregator.GetEvent<SystemChecksStarted>().Subscribe(() => OnSystemChecksStarted(), ThreadOption.UIThread);
            eventAggregator.GetEvent<RecalculateIvFinished>().Subscribe(() => RecalculateIvEnable = true, ThreadOption.UIThread);

        }
        private void MainDataSender_ConnectedAndVerified(object sender, EventArgs e)
        {
            // The recalculate-IV control shows only for a superuser while the main data sender
            // reports a verified connection. OnCurrentUserChanged repeats this check when the user
            // changes.
            RecalculateIvVisibility = IsSuperuser && mainDataSender.IsConnectedAndVerified ? Visibility.Visible : Visibility.Collapsed;
        }

        private void InherentViscosityAnalyzer_OperationCanceled(object sender, EventArgs e)
        {
            ClearChartData();
        }

        private void InherentViscosityAnalyzer_ProductionSamplingStarted(object sender, EventArgs e)
        {
            OnProductionSamplingStarted();
        }

        private void OnSystemChecksStarted()
        {
            // A system-check run starts with an empty chart, and its X axis is sized from a time
            // limit instead of the production phase counts.
            ClearChartData();
            SetSystemChecksXAxisMax();
        }

        public override void OnCurrentUserChanged()
        {
            RecalculateIvVisibility = IsSuperuser && mainDataSender.IsConnectedAndVerified ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            // For each key, only the matching field changes, and keys with no case are ignored. A
            // numeric TryParse that fails stores 0.
            Enum.TryParse(key, out UserSettingKey settingKey);

            switch (settingKey)
            {
                case UserSettingKey.PressureUnits:
                    {
                        pressureUnits = value;
                        // The Y-axis title follows the pressure unit immediately.
                        // SetupSeriesCollection builds the same title from the stored unit.
                        ChartYAxisTitle = "Pressure (" + pressureUnits + ")";

                        break;
                    }
                case UserSettingKey.AcquisitionSamplingPeriod:
                    {
                        double.TryParse(value, out acquisitionSamplingPeriod);

                        break;
                    }
                case UserSettingKey.NumberOfPointsForAveragingMeasurements:
                    {
                        // If parsing fails, the window falls back to 1, which plots raw values: a
                        // window of 1 averages the new point only. For example, "abc" gives 1.
                        numberOfPointsForAveragingMeasurements = int.TryParse(value, out int result) ? result : 1;

                        break;
                    }
                case UserSettingKey.NumberOfBaselineMeasurements:
                    {
                        int.TryParse(value, out numberOfBaselineMeasurements);

                        break;
                    }
                case UserSettingKey.NumberOfPlateauMeasurements:
                    {
                        int.TryParse(value, out numberOfPlateauMeasurements);

                        break;
                    }
                case UserSettingKey.NumberOfPlateauToBaselineMeasurements:
                    {
                        int.TryParse(value, out numberOfPlateauToBaselineMeasurements);

                        break;
                    }
                case UserSettingKey.NumberOfTransitionMeasurements:
                    {
                        int.TryParse(value, out numberOfTransitionMeasurements);

                        break;
                    }
                case UserSettingKey.MaximumLengthOfTimeToAchieveAnyState:
                    {
                        double.TryParse(value, out maximumLengthOfTimeToAchieveAnyState);

                        break;
                    }
            }
        }

        private void SetupCommandDelegates()
        {
            ResetView = new DelegateCommand(OnResetView);
            ToggleAveraging = new DelegateCommand(OnToggleAveraging);
            ToggleIvCalculation = new DelegateCommand(OnToggleIvCalculation);
            PreviewAxisRangeChanged = new DelegateCommand<PreviewRangeChangedEventArgs>(OnPreviewAxisRangeChanged);
            AxisRangeChanged = new DelegateCommand<RangeChangedEventArgs>(OnAxisRangeChanged);
        }
        private void SetupDataReceiver()
        {
            // Only the live chart subscribes to incoming measurements. -= before += keeps the
            // handler from being attached twice.
            if (!IsHistoricalChart)
            {
                mainDataReceiver.MeasurementDataReceived -= DataReceiver_MeasurementDataReceived;
                mainDataReceiver.MeasurementDataReceived += DataReceiver_MeasurementDataReceived;
            }
        }
        private void SetupSeriesCollection()
        {
            // Live mode uses one series per kind. The ratio series scales at Y axis 0 and the
            // pressure series at Y axis 1.
            lineSeriesP1 = new List<LineSeries> { CreateLineSeries(LineSeriesType.P1, "P1") };
            lineSeriesP2 = new List<LineSeries> { CreateLineSeries(LineSeriesType.P2, "P2") };
            lineSeriesRatio = new List<LineSeries> { CreateLineSeries(LineSeriesType.Ratio, "Ratio (P2/P1)") };

            LineSeriesCollection = new SeriesCollection();

            LineSeriesCollection.AddRange(lineSeriesP1);
            LineSeriesCollection.AddRange(lineSeriesP2);
            LineSeriesCollection.AddRange(lineSeriesRatio);

            ChartYAxisTitle = "Pressure (" + pressureUnits + ")";
        }
        private void SetupProperties()
        {
            SetProductionXAxisMax();
            SetupControls();

            // These fields are written directly, so the setters' axis callbacks do not run before
            // a chart is attached.
            yAxisMin = -0.2;
            yAxisMax = 1.2;

            if (IsHistoricalChart)
            {
                ratioMinValue = -0.2;
                ratioMaxValue = 1.2;
            }
            else
            {
                // NaN is LiveCharts' marker for automatic axis limits, so the live chart
                // auto-scales, while the historical chart starts from fixed -0.2 to 1.2 bounds.
                ratioMinValue = double.NaN;
                ratioMaxValue = double.NaN;
            }

            if (IsHistoricalChart)
            {
                pressureMinValue = -0.2;
                pressureMaxValue = 1.2;
            }
            else
            {
                pressureMinValue = double.NaN;
                pressureMaxValue = double.NaN;
            }

            p1Measurements = new List<double>();
            p2Measurements = new List<double>();

            // Writing the field instead of the property skips the setter's redraw and ratio
            // fallback.
            selectedInjection = InjectionSelections.FirstOrDefault();
            recalculateIvEnable = true;
        }
        private void SetupControls()
        {
            SeriesSelectionVisible = Visibility.Visible;

            // The order matters. The ratio is turned on first; each later "true" can turn the
            // other kinds off when several samples are selected or all injections are shown. With
            // no samples selected and a single injection, all three kinds end up visible.
            ShowRatioSeries = true;
            ShowP1SeriesEnable = true;
            ShowP2SeriesEnable = true;
            ShowP1Series = true;
            ShowP2Series = true;

            if (IsHistoricalChart)
            {
                RecalculateIvVisibility = IsSuperuser ? Visibility.Visible : Visibility.Collapsed;
                InjectionSelectionVisible = Visibility.Visible;
                RatioVisible = Visibility.Visible;
                AxisLockSelectionVisible = Visibility.Collapsed;
                ResetViewVisible = Visibility.Collapsed;

                // Samples chosen elsewhere arrive here on the UI thread and go through the
                // SelectedSamples setter, which redraws the chart.
                eventAggregator.GetEvent<HistoricalSampleSelected>().Subscribe((x) =>
                {
                    SelectedSamples = x;
                }, ThreadOption.UIThread);
            }
            else
            {
                InjectionSelectionVisible = Visibility.Collapsed;
                RatioVisible = Visibility.Collapsed;
                AxisLockSelectionVisible = Visibility.Visible;
                ResetViewVisible = Visibility.Visible;
            }
        }
        private void SetSeriesVisibility(bool show, List<LineSeries> lineSeries)
        {
            // Tolerates a call made before SetupSeriesCollection has created the lists.
            if (lineSeries == null)
            {
                return;
            }

            lineSeries.ForEach(x => x.Visibility = show ? Visibility.Visible : Visibility.Collapsed);
        }
        private void OnAxisRangeChanged(RangeChangedEventArgs e)
        {
            var axis = (Axis)e.Axis;

            var changed = false;

            // The X axis is clamped to 0..XAxisMaxValue. For example, with a maximum of 90, a pan
            // to -5..95 becomes 0..90 and is flagged as a change.
            if (axis.AxisOrientation == AxisOrientation.X)
            {
                if (axis.MinValue < 0)
                {
                    axis.MinValue = 0;
                    changed = true;
                }

                if (axis.MaxValue > XAxisMaxValue)
                {
                    axis.MaxValue = XAxisMaxValue;
                    changed = true;
                }
            }
            else
            {
                // On a Y axis, any limit that is not NaN means the user has left auto-scaling.
                changed = !double.IsNaN(axis.MinValue) || !double.IsNaN(axis.MaxValue);
            }

            // The flag only accumulates here. A later in-range move does not clear it.
            ViewIsChanged = ViewIsChanged || changed;
        }
        private void SetSystemChecksXAxisMax()
        {
            // Converts a time limit into a point count. For example, 600 / 0.5 gives 1200 points,
            // and Math.Round handles fractional results such as 1200.4, which becomes 1200.
            XAxisMaxValue = (int) Math.Round((maximumLengthOfTimeToAchieveAnyState / acquisitionSamplingPeriod));
        }
        private void SetProductionXAxisMax()
        {
            // A production run spans all four phases. For example, 20 + 30 + 60 + 40 gives 150
            // points.
            XAxisMaxValue = numberOfBaselineMeasurements + numberOfTransitionMeasurements + numberOfPlateauMeasurements + numberOfPlateauToBaselineMeasurements;
        }
        private void UpdateMaintenanceXAxisLength(int numPoints)
        {
            maintenanceXAxisLength = numPoints;

            // The new size applies at once only while maintenance sampling runs. Otherwise it
            // waits until OnMaintenanceSamplingStarted.
            if (hardwareService.HardwareInfo.IsMaintenanceSampling)
            {
                XAxisMaxValue = numPoints;

                LineSeriesCollection.Chart.AxisX?[0].View.SetRange(0, XAxisMaxValue);
            }
        }
        private void OnMaintenanceSamplingStarted()
        {
            ClearChartData();

            XAxisMaxValue = maintenanceXAxisLength;
        }
        private void OnProductionSamplingStarted()
        {
            // Historical and maintenance charts keep their contents when production sampling
            // starts.
            if (!IsHistoricalChart && !IsMaintenanceChart)
            {
                ClearChartData();

                SetProductionXAxisMax();
            }
        }
        private void ClearChartData()
        {
            // The data-receive thread holds this lock while it waits for the UI thread, so a
            // blocking wait for it on the UI thread would hang both. There the lock is only
            // tried, and the dispatcher queue is run between tries so the data thread can finish
            // and let it go.
            var lockTaken = false;
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(lineSeriesLock, Application.Current.Dispatcher.CheckAccess() ? 0 : Timeout.Infinite, ref lockTaken);
                    if (!lockTaken)
                    {
                        Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.Background);
                    }
                }

                // The clear runs through the dispatcher because the ChartValues are bound to the
                // chart. On the UI thread, Invoke runs the delegate inline. The lock is still held
                // here, so no append can interleave with the clear.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    p1Measurements.Clear();
                    p2Measurements.Clear();

                    lineSeriesP1.ForEach(x => x.Values.Clear());
                    lineSeriesP2.ForEach(x => x.Values.Clear());
                    lineSeriesRatio.ForEach(x => x.Values.Clear());
                });
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lineSeriesLock);
                }
            }
        }
        private void RemovePoints(LineSeries lineSeries, List<double> measurements = null)
        {
            lock (lineSeriesLock)
            {
                // Removes enough leading points to leave room for exactly one more. For example,
                // 100 points with a maximum of 100 gives 1 removed, so the next append brings the
                // series back to 100. The ratio series passes no list, so only its chart values
                // are trimmed.
                var pointsToRemove = lineSeries.Values.Count - XAxisMaxValue + 1;

                for (var i = 0; i < pointsToRemove; i++)
                {
                    if (lineSeries.Values.Count > 0)
                    {
                        // Each removal blocks this thread until the UI thread performs it, while
                        // lineSeriesLock is still held. This is why ClearChartData must not block
                        // on the lock from the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            lineSeries.Values.RemoveAt(0);
                        });

                        // The raw history is trimmed in step with the series, so averaging never
                        // reaches past the visible window.
                        if (measurements != null && measurements.Count > 0)
                        {
                            measurements.RemoveAt(0);
                        }
                    }
                }
            }
        }
        private void AddDataPointToSeries(LineSeries lineSeries, double value)
        {
            lock (lineSeriesLock)
            {
                // Invoke waits for the UI thread to add the point before the lock is released, so
                // points appear in the order they were taken.
                Application.Current.Dispatcher.Invoke(() => lineSeries.Values.Add(new ObservableValue(value)));
            }
        }
        private void OnPreviewAxisRangeChanged(PreviewRangeChangedEventArgs e)
        {
            var orientation = ((Axis)e.Axis).AxisOrientation;

            if ((orientation == AxisOrientation.X && IsHorizontalAxisLocked) || (orientation == AxisOrientation.Y && IsVerticalAxisLocked))
            {
                // Cancelling in the preview stage stops the zoom or pan before it is applied, so a
                // locked axis never moves.
                e.Cancel = true;
            }
        }
        private void DataReceiver_MeasurementDataReceived(object sender, MeasurementDataReceivedEventArgs e)
        {
            // The whole update holds the lock, so ClearChartData cannot empty the lists between
            // the window trim and the appends.
            lock (lineSeriesLock)
            {
                if (!ShouldDisplayData())
                {
                    return;
                }

                // The P1 series stands for all three, since they are always appended and trimmed
                // together.
                var numPoints = lineSeriesP1.First().Values.Count;

                if (inherentViscosityAnalyzer.AnalyzerInfo.IsRunningLinearityTest ||
                    inherentViscosityAnalyzer.AnalyzerInfo.IsRunningRatioStabilityTest ||
                    inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalysis ||
                    hardwareService.HardwareInfo.IsMaintenanceSampling)
                {
                    // The rolling window applies only during the listed activities. While only the
                    // solvent pump is being ensured, points keep accumulating past XAxisMaxValue.
                    // A maximum of 0 disables trimming.
                    if (numPoints >= XAxisMaxValue && XAxisMaxValue > 0)
                    {
                        RemovePoints(lineSeriesP1.First(), p1Measurements);
                        RemovePoints(lineSeriesP2.First(), p2Measurements);
                        RemovePoints(lineSeriesRatio.First());
                    }
                }

                // Raw P1 and P2 readings are converted with the current calibration values and
                // system information before being averaged or stored.
                var p1 = AnalyzerUtils.GetPressure(e.MeasurementData.P1, PressureKey.P1, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo);
                var p2 = AnalyzerUtils.GetPressure(e.MeasurementData.P2, PressureKey.P2, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo);
                // The average is taken before the raw values are appended, so the window is the
                // new reading plus up to N-1 earlier ones.
                var newP1 = AveragedMeasurement(p1Measurements, p1, numberOfPointsForAveragingMeasurements);
                var newP2 = AveragedMeasurement(p2Measurements, p2, numberOfPointsForAveragingMeasurements);
                
                // The raw lists change on the UI thread, the same thread on which ClearChartData
                // empties them.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    p1Measurements.Add(p1);
                    p2Measurements.Add(p2);
                });

                AddDataPointToSeries(lineSeriesP1.First(), newP1);
                AddDataPointToSeries(lineSeriesP2.First(), newP2);
                // The ratio is built from the two averaged pressures, not from averaged ratios.
                AddDataPointToSeries(lineSeriesRatio.First(), newP2 / newP1);
            }
        }
        private void RecalculateIv()
        {
            // Runs from the RecalculateIvContent setter. RecalculateIvEnable stays false until
            // RecalculateIvFinished arrives.
            eventAggregator.GetEvent<RecalculateIv>().Publish(isShowingOriginalIV);
        }
        private void DisplayHistoricalInjectionMeasurements()
        {
            if (selectedSamples == null)
            {
                return;
            }

            // Old values are cleared before the series lists are replaced below, while the old
            // series are still in the lists.
            ClearChartData();

            // The array needs one slot per sample, or two per sample (injections 1 and 2) when all
            // injections are shown.
            var measurements = selectedInjection != InjectionSelectionConstants.AllInjections ? 
                new List<Measurement>[selectedSamples.Count] : 
                new List<Measurement>[2 * selectedSamples.Count];

            lineSeriesRatio.Clear();
            lineSeriesP1.Clear();
            lineSeriesP2.Clear();

            LineSeriesCollection.Clear();

            // There are four layouts: one sample with both injections, one sample with one
            // injection, several samples with both injections, or several samples with one
            // injection. Series are added in the same order in which measurements fill the array,
            // so lineSeriesP1[i] matches measurements[i].
            if (selectedSamples.Count == 1 && selectedInjection == InjectionSelectionConstants.AllInjections)
            {
                lineSeriesP1.AddRange(new List<LineSeries> { CreateLineSeries(LineSeriesType.P1, "P1 Inj 1"), CreateLineSeries(LineSeriesType.P1, "P1 Inj 2") });
                lineSeriesP2.AddRange(new List<LineSeries> { CreateLineSeries(LineSeriesType.P2, "P2 Inj 1"), CreateLineSeries(LineSeriesType.P2, "P2 Inj 2") });
                lineSeriesRatio.AddRange(new List<LineSeries> { CreateLineSeries(LineSeriesType.Ratio, "Ratio Inj 1"), CreateLineSeries(LineSeriesType.Ratio, "Ratio Inj 2") });
            }
            else if (selectedSamples.Count == 1)
            {
                lineSeriesP1.Add(CreateLineSeries(LineSeriesType.P1, "P1"));
                lineSeriesP2.Add(CreateLineSeries(LineSeriesType.P2, "P2"));
                lineSeriesRatio.Add(CreateLineSeries(LineSeriesType.Ratio, "Ratio"));
            }
            else if (selectedInjection == InjectionSelectionConstants.AllInjections)
            {
                foreach (var item in selectedSamples)
                {
                    // For each sample, the injection 1 series comes before the injection 2 series,
                    // matching slots i and i + 1 below.
                    lineSeriesP1.Add(CreateLineSeries(LineSeriesType.P1, "P1 Inj 1 - " + ((BindableSample)item).Name));
                    lineSeriesP1.Add(CreateLineSeries(LineSeriesType.P1, "P1 Inj 2 - " + ((BindableSample)item).Name));
                    lineSeriesP2.Add(CreateLineSeries(LineSeriesType.P2, "P2 Inj 1 - " + ((BindableSample)item).Name));
                    lineSeriesP2.Add(CreateLineSeries(LineSeriesType.P2, "P2 Inj 2 - " + ((BindableSample)item).Name));
                    lineSeriesRatio.Add(CreateLineSeries(LineSeriesType.Ratio, "Ratio Inj 1 - " + ((BindableSample)item).Name));
                    lineSeriesRatio.Add(CreateLineSeries(LineSeriesType.Ratio, "Ratio Inj 2 - " + ((BindableSample)item).Name));
                }
            }
            else
            {
                foreach (var item in selectedSamples)
                {
                    lineSeriesP1.Add(CreateLineSeries(LineSeriesType.P1, "P1 - " + ((BindableSample)item).Name));
                    lineSeriesP2.Add(CreateLineSeries(LineSeriesType.P2, "P2 - " + ((BindableSample)item).Name));
                    lineSeriesRatio.Add(CreateLineSeries(LineSeriesType.Ratio, "Ratio - " + ((BindableSample)item).Name));
                }
            }

            LineSeriesCollection.AddRange(lineSeriesP1);
            LineSeriesCollection.AddRange(lineSeriesP2);
            LineSeriesCollection.AddRange(lineSeriesRatio);

            SetSeriesVisibility(showP1Series, lineSeriesP1);
            SetSeriesVisibility(showP2Series, lineSeriesP2);
            SetSeriesVisibility(showRatioSeries, lineSeriesRatio);

            var sampleIndex = 0;

            // With all injections, each pass loads both injections of one sample into slots i and
            // i + 1, then i++ skips the second slot. For example, 2 samples give a bound of 4: i =
            // 0 loads slots 0 and 1, i = 2 loads slots 2 and 3. sampleIndex advances once per
            // sample.
            for (var i = 0; i < selectedSamples.Count * (selectedInjection == InjectionSelectionConstants.AllInjections ? 2 : 1); i++)
            {
                if (selectedInjection != InjectionSelectionConstants.AllInjections)
                {
                    // The boolean passed is true when the selected entry is the first item of
                    // InjectionSelections and false otherwise. The all-injections branch passes
                    // true and then false for injections 1 and 2.
                    measurements[i] = measurementService.GetMeasurements(((BindableSample)selectedSamples[sampleIndex]).Sample.Id, selectedInjection == InjectionSelections.First());
                }
                else
                {
                    measurements[i] = measurementService.GetMeasurements(((BindableSample)selectedSamples[sampleIndex]).Sample.Id, true);
                    measurements[i + 1] = measurementService.GetMeasurements(((BindableSample)selectedSamples[sampleIndex]).Sample.Id, false);
                }

                // The first measurement set seeds the axis bounds, which RecalculateChartAxis then
                // only widens. The ±0.05 pads the data so extreme points do not sit on the chart
                // edge. An empty first set, for example from an aborted run, keeps the current Y
                // bounds.
                if (i == 0)
                {
                    XAxisMaxValue = measurements[i].Count();
                    if (measurements[i].Count > 0)
                    {
                        RatioMinValue = measurements[i].Select(x => x.Ratio).Min() - 0.05;
                        RatioMaxValue = measurements[i].Select(x => x.Ratio).Max() + 0.05;
                        PressureMinValue = measurements[i].Select(x => x.P2).Min() - 0.05;
                        PressureMaxValue = measurements[i].Select(x => x.P2).Max() + 0.05;
                    }
                }

                // When averaging is on, a sample's stored AveragingUsedForDisplay wins, and the
                // current setting is used only when it is null. When averaging is off, the window
                // is 1, which plots raw values.
                var averageMeasurementsSetting = isAveragingEnabled ? 
                    ((BindableSample)selectedSamples[sampleIndex]).Sample.AveragingUsedForDisplay ?? numberOfPointsForAveragingMeasurements :
                    1;

                // A fresh history for each series keeps the trailing average from running across
                // sample or injection boundaries.
                p1Measurements = new List<double>();
                p2Measurements = new List<double>();

                for (var j = 0; j < measurements[i].Count; j++)
                {
                    // The averaged values feed the chart, while the raw values are appended after
                    // each step. For example, with a window of 3 and raw values 1, 2, 3, 4, the
                    // plotted values are 1, 1.5, 2, 3.
                    var p1 = AveragedMeasurement(p1Measurements, measurements[i][j].P1, averageMeasurementsSetting);
                    var p2 = AveragedMeasurement(p2Measurements, measurements[i][j].P2, averageMeasurementsSetting);

                    AddDataPointToSeries(lineSeriesP1[i], p1);
                    AddDataPointToSeries(lineSeriesP2[i], p2);
                    AddDataPointToSeries(lineSeriesRatio[i], p2 / p1);

                    p1Measurements.Add(measurements[i][j].P1);
                    p2Measurements.Add(measurements[i][j].P2);
                }

                // Widens the bounds seeded from slot 0 so that every drawn set fits.
                RecalculateChartAxis(measurements[i]);

                if (selectedInjection == InjectionSelectionConstants.AllInjections)
                {
                    // Injection 2 gets its own averaging history, just as injection 1 did above.
                    p1Measurements = new List<double>();
                    p2Measurements = new List<double>();

                    for (var k = 0; k < measurements[i + 1].Count; k++)
                    {
                        var p1 = AveragedMeasurement(p1Measurements, measurements[i + 1][k].P1, averageMeasurementsSetting);
                        var p2 = AveragedMeasurement(p2Measurements, measurements[i + 1][k].P2, averageMeasurementsSetting);

                        AddDataPointToSeries(lineSeriesP1[i + 1], p1);
                        AddDataPointToSeries(lineSeriesP2[i + 1], p2);
                        AddDataPointToSeries(lineSeriesRatio[i + 1], p2 / p1);

                        p1Measurements.Add(measurements[i + 1][k].P1);
                        p2Measurements.Add(measurements[i + 1][k].P2);
                    }

                    RecalculateChartAxis(measurements[i + 1]);
                    i++;
                }

                sampleIndex++;
            }
        }
        private void RecalculateChartAxis(List<Measurement> measurements)
        {
            // The X axis only grows. For example, a maximum of 120 stays 120 for a 90-point set
            // and becomes 150 for a 150-point set.
            var count = measurements.Count();
            XAxisMaxValue = XAxisMaxValue < count ? count : XAxisMaxValue;

            // An empty set has no values to widen the bounds with.
            if (count == 0)
            {
                return;
            }

            // The ratio bounds are widened with a 0.05 margin and never narrowed.
            var newNumber = measurements.Select(x => x.Ratio).Min() - 0.05;
            RatioMinValue = RatioMinValue > newNumber ? newNumber : RatioMinValue;
            var newNumber2 = measurements.Select(x => x.Ratio).Max() + 0.05;
            RatioMaxValue = RatioMaxValue < newNumber2 ? newNumber2 : RatioMaxValue;

            // The pressure bounds cover both P1 and P2, whereas the seed in
            // DisplayHistoricalInjectionMeasurements uses P2 only. For example, with current
            // bounds 1.0..2.0, P1 at 0.8..1.9 and P2 at 1.1..2.3, the bounds become 0.75..2.35.
            newNumber = measurements.Select(x => x.P1).Min() - 0.05;
            var p1Min = PressureMinValue > newNumber ? newNumber : PressureMinValue;
            newNumber = measurements.Select(x => x.P1).Max() + 0.05;
            var p1Max = PressureMaxValue < newNumber ? newNumber : PressureMaxValue;
            newNumber = measurements.Select(x => x.P2).Min() - 0.05;
            var p2Min = PressureMinValue > newNumber ? newNumber : PressureMinValue;
            newNumber = measurements.Select(x => x.P2).Max() + 0.05;
            var p2Max = PressureMaxValue < newNumber ? newNumber : PressureMaxValue;

            PressureMinValue = p1Min < p2Min ? p1Min : p2Min;
            PressureMaxValue = p1Max < p2Max ? p2Max : p1Max;
        }
        /// <summary>
        /// Returns the mean of the new value and up to N-1 of the most recent entries in the
        /// history. For example, with history [1,2,3,4], new value 5 and N = 3, the sum starts at
        /// index 2, giving (3 + 4 + 5) / 3 = 4. With history [1,2], the same N gives (1 + 2 + 5) /
        /// 3 ≈ 2.67.
        /// </summary>
        private double AveragedMeasurement(List<double> measurements, double measurement, int numPointsForAveraging)
        {
            double total = 0;
            var numPointsSummed = 0;

            // An empty history, or N of 1 or less, sums nothing, so the new value is returned
            // unchanged.
            if (measurements.Count > 0)
            {
                if (measurements.Count < numPointsForAveraging)
                {
                    for (var i = 0; i < measurements.Count; i++)
                    {
                        total += measurements.ElementAt(i);
                        numPointsSummed++;
                    }
                }
                else
                {
                    for (var i = measurements.Count - numPointsForAveraging + 1; i < measurements.Count; i++)
                    {
                        total += measurements.ElementAt(i);
                        numPointsSummed++;
                    }
                }
            }

            return (total + measurement) / (numPointsSummed + 1);
        }
        private bool ShouldDisplayData()
        {
            // Since && binds tighter than ||, the !IsHistoricalChart term applies only to the
            // second clause. The first clause covers a maintenance chart during maintenance
            // sampling without analysis. The second covers any other chart when neither
            // maintenance nor idle sampling is on and one of the four activities is running.
            return (IsMaintenanceChart && hardwareService.HardwareInfo.IsMaintenanceSampling && !inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalysis) ||
                   (!IsMaintenanceChart && !hardwareService.HardwareInfo.IsMaintenanceSampling && !hardwareService.HardwareInfo.IsIdleSamplingStarted && (inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalysis || inherentViscosityAnalyzer.AnalyzerInfo.IsRunningLinearityTest || inherentViscosityAnalyzer.AnalyzerInfo.IsRunningRatioStabilityTest || inherentViscosityAnalyzer.AnalyzerInfo.IsEnsuringSolventPumpRunning)) && !IsHistoricalChart;
        }
        private void OnResetView()
        {
            // Y axis 0 is the ratio axis and Y axis 1 is the pressure axis. A historical chart
            // returns to its computed bounds, while a live chart returns to NaN limits, which
            // means auto-scaling.
            var yAxis = LineSeriesCollection.Chart.AxisY[0];

            if (IsHistoricalChart)
            {
                yAxis.View.SetRange(ratioMinValue, ratioMaxValue);
            }
            else
            {
                yAxis.View.MinValue = double.NaN;
                yAxis.View.MaxValue = double.NaN;
            }

            yAxis = LineSeriesCollection.Chart.AxisY[1];

            if (IsHistoricalChart)
            {
                yAxis.View.SetRange(pressureMinValue, PressureMaxValue);
            }
            else
            {
                yAxis.View.MinValue = double.NaN;
                yAxis.View.MaxValue = double.NaN;
            }

            var xAxis = LineSeriesCollection.Chart.AxisX[0];
            // The X axis always returns to the full 0..XAxisMaxValue span, and then the
            // changed-view flag is cleared.
            xAxis.View.SetRange(0, XAxisMaxValue);

            ViewIsChanged = false;
        }
        private void OnToggleAveraging()
        {
            isAveragingEnabled = !isAveragingEnabled;

            // Only the text change triggers work. Through the DisableAveragingContent setter, it
            // redraws the historical chart with the new averaging state.
            DisableAveragingContent = isAveragingEnabled ? "Disable Averaging" : "Enable Averaging";
        }
        private void OnToggleIvCalculation()
        {
            isShowingOriginalIV = !isShowingOriginalIV;

            RecalculateIvContent = isShowingOriginalIV ? "Show Recalculated IV" : "Show Original IV";

            // The control stays disabled until RecalculateIvFinished turns it back on, so another
            // toggle cannot start while a recalculation is pending.
            RecalculateIvEnable = false;
        }
        private LineSeries CreateLineSeries(LineSeriesType lineSeries, string title)
        {
            // Each series starts with empty ChartValues of ObservableValue, which is what
            // AddDataPointToSeries appends to. Transparent fill and a null PointGeometry draw a
            // plain line with no area fill and no point markers. Ratio series scale against Y axis
            // 0; every other kind scales against Y axis 1.
            return new LineSeries
            {
                Values = new ChartValues<ObservableValue>(),
                Title = title,
                Fill = Brushes.Transparent,
                ScalesYAt = lineSeries == LineSeriesType.Ratio ? 0 : 1,
                PointGeometry = null
            };
        }
    }
}
