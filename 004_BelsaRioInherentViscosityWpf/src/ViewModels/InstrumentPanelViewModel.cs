/*
 * Backs an instrument panel with four stirrer-motor toggles, all-on and all-off motor commands,
 * live heater and Peltier temperature readouts, and the linearity and ratio-stability system
 * tests. Running a test publishes SystemChecksStarted, whose UI-thread handler disables both test
 * buttons, and then asks the analyzer to run. The analyzer's completion events reload the latest
 * stored result of each test into SystemTests with a colour status, then re-enable the buttons
 * unless a linearity test is still reported running. A cancelled operation re-enables both
 * buttons, and temperature events from the data receiver refresh the two readout strings.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.Models;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Constants;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class InstrumentPanelViewModel : BaseViewModel
    {
        private bool isMotor1On;
        private bool isMotor2On;
        private bool isMotor3On;
        private bool isMotor4On;
        private double heaterSetPoint;
        /// <summary>
        /// Both test buttons start enabled. They are cleared together when a system test starts and
        /// set together when it ends or is cancelled.
        /// </summary>
        private bool linearityTestEnable = true;
        private bool ratioStabilityTestEnable = true;
        /// <summary>
        /// Readouts hold preformatted text with one decimal and a degree-Celsius suffix. They stay
        /// null until the first reading for that device arrives.
        /// </summary>
        private string heaterTempMostRecent;
        private string peltierTempMostRecent;
        private double peltierSetPoint;

        private readonly ISystemTestService systemTestService;
        private readonly IEventAggregator eventAggregator;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IHardwareService hardwareService;
        private readonly IMainDataReceiver mainDataReceiver;

        public DelegateCommand TurnOnAllMotors { get; set; }
        public DelegateCommand TurnOffAllMotors { get; set; }
        public DelegateCommand RunRatioStabilityTest { get; set; }
        public DelegateCommand RunLinearityTest { get; set; }

        public bool IsMotor1On
        {
            get { return isMotor1On; }
            set
            {
                // With Prism's SetProperty, the callback runs only when the value actually
                // changes. A toggle therefore sends one start or stop to stirrer 1, and setting
                // the same value again sends nothing to the hardware.
                SetProperty(ref isMotor1On, value, () => {
                    if (value)
                    {
                        hardwareService.StartStirrerMotor(1);
                    }
                    else
                    {
                        hardwareService.StopStirrerMotor(1);
                    }
                });
            }
        }

        /// <summary>
        /// Motors 2 to 4 repeat the motor 1 pattern, each with its own stirrer number.
        /// </summary>
        public bool IsMotor2On
        {
            get { return isMotor2On; }
            set
            {
                SetProperty(ref isMotor2On, value, () => {
                    if (value)
                    {
                        hardwareService.StartStirrerMotor(2);
                    }
                    else
                    {
                        hardwareService.StopStirrerMotor(2);
                    }
                });
            }
        }

        public bool IsMotor3On
        {
            get { return isMotor3On; }
            set
            {
                SetProperty(ref isMotor3On, value, () => {
                    if (value)
                    {
                        hardwareService.StartStirrerMotor(3);
                    }
                    else
                    {
                        hardwareService.StopStirrerMotor(3);
                    }
                });
            }
        }

        public bool IsMotor4On
        {
            get { return isMotor4On; }
            set
            {
                SetProperty(ref isMotor4On, value, () => {
                    if (value)
                    {
                        hardwareService.StartStirrerMotor(4);
                    }
                    else
                    {
                        hardwareService.StopStirrerMotor(4);
                    }
                });
            }
        }

        public bool LinearityTestEnable
        {
            get { return linearityTestEnable; }
            set { SetProperty(ref linearityTestEnable, value); }
        }

        public bool RatioStabilityTestEnable
        {
            get { return ratioStabilityTestEnable; }
            set { SetProperty(ref ratioStabilityTestEnable, value); }
        }

        public double HeaterSetPoint
        {
            get { return heaterSetPoint; }
            set { SetProperty(ref heaterSetPoint, value); }
        }

        public string HeaterTempMostRecent
        {
            get { return heaterTempMostRecent; }
            set { SetProperty(ref heaterTempMostRecent, value); }
        }

        public string PeltierTempMostRecent
        {
            get { return peltierTempMostRecent; }
            set { SetProperty(ref peltierTempMostRecent, value); }
        }

        public double PeltierSetPoint
        {
            get { return peltierSetPoint; }
            set { SetProperty(ref peltierSetPoint, value); }
        }

        /// <summary>
        /// Holds two entries, linearity first and ratio stability second. UpdateSystemTests
        /// replaces the collection as a whole.
        /// </summary>
        public ObservableCollection<SystemTestDetails> SystemTests { get; set; }

        public InstrumentPanelViewModel(IInherentViscosityAnalyzer inherentViscosityAnalyzer,
            IHardwareService hardwareService, IMainDataReceiver mainDataReceiver, ISystemTestService systemTestService,
            IUserSettingService userSettingService, IUserSettingNotifier userSettingNotifier, 
            IEventAggregator eventAggregator, ICurrentUserProvider currentUserProvider)
            : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.mainDataReceiver = mainDataReceiver;
            this.hardwareService = hardwareService;
            this.systemTestService = systemTestService;
            this.eventAggregator = eventAggregator;

            // The initial test list is loaded before subscriptions and commands are set up, so the
            // panel shows statuses on first display.
            SetupProperties();
            SetupEvents();
            SetupCommandDelegates();
        }

        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            Enum.TryParse(key, out UserSettingKey userSettingKey);
        }

        private void SetupCommandDelegates()
        {
            // DelegateCommand takes a synchronous Action, so each handler is an async lambda.
            // Execute returns at the first await while the motor or test work continues.
            TurnOnAllMotors = new DelegateCommand(async () => await OnTurnOnAllMotors());
            TurnOffAllMotors = new DelegateCommand(async () => await OnTurnOffAllMotors());
            RunRatioStabilityTest = new DelegateCommand(async () => await OnRunRatioStabilityTest());
            RunLinearityTest = new DelegateCommand(async () => await OnRunLinearityTest());
        }

        private void SetupEvents()
        {
            // ThreadOption.UIThread marshals the handler to the UI thread, so the bound enable
            // flags change there. Every publisher of SystemChecksStarted, including this class's
            // own run commands, disables both buttons.
            eventAggregator.GetEvent<SystemChecksStarted>().Subscribe(() =>
            {
                OnSystemTestsStarted();
            }, ThreadOption.UIThread);

            // Subscribe to the events
            inherentViscosityAnalyzer.LinearityCheckCompleted -= InherentViscosityAnalyzer_LinearityCheckCompleted;
            // Removing each handler before adding it keeps at most one copy from this instance on
            // each event. A repeated call would therefore not double every update.
            inherentViscosityAnalyzer.LinearityCheckCompleted += InherentViscosityAnalyzer_LinearityCheckCompleted;
            inherentViscosityAnalyzer.RatioStabilityCheckCompleted -= InherentViscosityAnalyzer_RatioStabilityCheckCompleted;
            inherentViscosityAnalyzer.RatioStabilityCheckCompleted += InherentViscosityAnalyzer_RatioStabilityCheckCompleted;
            inherentViscosityAnalyzer.OperationCanceled -= InherentViscosityAnalyzer_OperationCanceled;
            inherentViscosityAnalyzer.OperationCanceled += InherentViscosityAnalyzer_OperationCanceled;

            mainDataReceiver.TemperatureDataReceived -= DataReceiver_TemperatureDataReceived;
            mainDataReceiver.TemperatureDataReceived += DataReceiver_TemperatureDataReceived;
        }

        private void DataReceiver_TemperatureDataReceived(object sender, Core.EventArgs.TemperatureDataReceivedEventArgs e)
        {
            // Readings are routed by device name: Temp1Monitor feeds the heater readout,
            // Temp2Monitor the Peltier readout, and any other device is ignored. For example, a
            // reading of 36.84 becomes "36.8 °C".
            if (e.TemperatureDto.DeviceName == "Temp1Monitor")
            {
                HeaterTempMostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
            }
            else if (e.TemperatureDto.DeviceName == "Temp2Monitor")
            {
                PeltierTempMostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
            }
        }

        private void InherentViscosityAnalyzer_OperationCanceled(object sender, EventArgs e)
        {
            // Cancellation re-enables both buttons without checking the analyzer's running flag.
            LinearityTestEnable = true;
            RatioStabilityTestEnable = true;
        }

        private void InherentViscosityAnalyzer_RatioStabilityCheckCompleted(object sender, Core.EventArgs.SystemChecksResultEventArgs e)
        {
            // Both completion events do the same work. They reload the stored results of both
            // tests, then decide whether to re-enable the buttons.
            UpdateSystemTests();
            OnSystemTestsFinished();
        }

        private void InherentViscosityAnalyzer_LinearityCheckCompleted(object sender, Core.EventArgs.SystemChecksResultEventArgs e)
        {
            UpdateSystemTests();
            OnSystemTestsFinished();
        }

        private void SetupProperties()
        {
            UpdateSystemTests();
        }

        private void OnSystemTestsStarted()
        {
            LinearityTestEnable = false;
            RatioStabilityTestEnable = false;
        }

        private void OnSystemTestsFinished()
        {
            // While the analyzer still reports a linearity test running, both buttons stay
            // disabled. They stay that way until a later call finds the flag cleared or a cancel
            // arrives.
            if (!inherentViscosityAnalyzer.AnalyzerInfo.IsRunningLinearityTest)
            {
                LinearityTestEnable = true;
                RatioStabilityTestEnable = true;
            }
        }

        private void UpdateSystemTests()
        {
            SystemTestDetails linearityTestResult;
            // A null result means no linearity run was ever recorded. That case is shown Gray,
            // with a count of 0 and no pass state or date.
            var latestLinearityTest = systemTestService.GetLatestSystemTest(Core.Constants.SystemTests.LinearityTest);
            if (latestLinearityTest == null)
            {
                linearityTestResult = new SystemTestDetails()
                {
                    Name = Core.Constants.SystemTests.LinearityTest,
                    HasPassed = null,
                    LastRan = null,
                    Count = 0,
                    StatusIndicator = "Gray"
                };
            }
            else
            {
                // A stored run is expected to have LastRan and HasPassed set; the .Value reads
                // below throw InvalidOperationException on null.
                linearityTestResult = new SystemTestDetails(latestLinearityTest);

                // Update the status indicator
                if (HasRanSinceShiftStarted(latestLinearityTest.LastRan.Value))
                {
                    if (latestLinearityTest.HasPassed.Value)
                    {
                        linearityTestResult.StatusIndicator = "Green";
                    }
                    else
                    {
                        linearityTestResult.StatusIndicator = "Red";
                    }
                }
                else
                {
                    if (linearityTestResult.HasPassed.Value)
                    {
                        linearityTestResult.StatusIndicator = "Yellow";
                    }
                    else
                    {
                        linearityTestResult.StatusIndicator = "Red";
                    }
                }
            }

            SystemTestDetails ratioStabilityTestResult;
            // The ratio-stability test uses the same lookup and colour rule as the linearity test.
            var latestRatioStabilityTest = systemTestService.GetLatestSystemTest(Core.Constants.SystemTests.RatioStabilityTest);
            if (latestRatioStabilityTest == null)
            {
                ratioStabilityTestResult = new SystemTestDetails()
                {
                    Name = Core.Constants.SystemTests.RatioStabilityTest,
                    HasPassed = null,
                    LastRan = null,
                    Count = 0,
                    StatusIndicator = "Gray"
                };
            }
            else
            {
                ratioStabilityTestResult = new SystemTestDetails(latestRatioStabilityTest);

                // Update the status indicator
                if (HasRanSinceShiftStarted(latestRatioStabilityTest.LastRan.Value))
                {
                    if (latestRatioStabilityTest.HasPassed.Value)
                    {
                        ratioStabilityTestResult.StatusIndicator = "Green";
                    }
                    else
                    {
                        ratioStabilityTestResult.StatusIndicator = "Red";
                    }
                }
                else
                {
                    if (latestRatioStabilityTest.HasPassed.Value)
                    {
                        ratioStabilityTestResult.StatusIndicator = "Yellow";
                    }
                    else
                    {
                        ratioStabilityTestResult.StatusIndicator = "Red";
                    }
                }
            }

            // The order is fixed, linearity then ratio stability, which matches the order the view
            // receives.
            var systemTestDetails = new List<SystemTestDetails>()
            {
                linearityTestResult,
                ratioStabilityTestResult
            };

            // The whole collection is replaced rather than updated in place, so the change is
            // raised for bindings to read the new collection.
            SystemTests = new ObservableCollection<SystemTestDetails>(systemTestDetails);
            // The setter of SystemTests raises no notification itself, so the change is raised
            // explicitly after the assignment.
            RaisePropertyChanged(nameof(SystemTests));
        }

        /// <summary>
        /// A shift starts each day at SystemTestsResetTime, so the current one began at today's
        /// reset time, or at yesterday's while today's has not come yet. A run counts if it was at
        /// or after that start. With a 06:00 reset, at 10:00 a run at 07:00 today counts and one at
        /// 22:00 yesterday does not. At 05:00 runs at 22:00 yesterday and 01:00 today both count.
        /// </summary>
        private bool HasRanSinceShiftStarted(DateTime lastRanDateTime)
        {
            // DateTime.Today is local midnight, so adding the reset TimeSpan gives today's reset
            // instant in local time. The comparison treats LastRan as local time too.
            var shiftStart = DateTime.Today + inherentViscosityAnalyzer.AnalyzerInfo.SystemTestsResetTime;
            if (lastRanDateTime >= (DateTime.Now >= shiftStart ? shiftStart : shiftStart.AddDays(-1)))
            {
                return true;
            }

            return false;
        }

        private async Task OnRunRatioStabilityTest()
        {
            // Publishing first lets subscribers disable both test buttons before the analyzer
            // starts. The argument false is what this panel passes for the ratio-stability test.
            eventAggregator.GetEvent<SystemChecksStarted>().Publish();
            await inherentViscosityAnalyzer.RunSystemTests(false);
        }

        private async Task OnRunLinearityTest()
        {
            // The same sequence, with true for the linearity test.
            eventAggregator.GetEvent<SystemChecksStarted>().Publish();
            await inherentViscosityAnalyzer.RunSystemTests(true);
        }

        private async Task OnTurnOnAllMotors()
        {
            // The all-motor commands go straight to the hardware service and bypass the IsMotorNOn
            // properties, so those four flags are not changed by them.
            await hardwareService.StartAllStirrerMotors();
        }

        private async Task OnTurnOffAllMotors()
        {
            await hardwareService.StopAllStirrerMotors();
        }
    }
}
