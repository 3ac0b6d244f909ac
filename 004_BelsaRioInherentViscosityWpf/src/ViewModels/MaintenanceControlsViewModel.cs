using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class MaintenanceControlsViewModel : BaseViewModel
    {
        #region Instance Variables

        private int progressPercentage;
        private int sliderValue;
        private short userEnteredCommand;

        private int syringePosition;
        private double acquisitionSamplingPeriod;
        private int acquisitionSamplingWindowSize;
        private int valvePosition;
        private int valveSpeed;
        private EmbeddedCommandParameterOptionValue selectedSyringeSpeed;
        private EmbeddedCommandParameterOptionValue selectedSyringeDevice;
        private EmbeddedCommandParameterOptionValue selectedMotorNumber;
        private DeviceType currentDeviceType;
        private string selectedDeviceType;

        private int valveAngle;
        private int autoSamplerXPosition;
        private int autoSamplerYPosition;
        private int autoSamplerZPosition;
        private int? syringeAbsolutePosition;
        private int? syringeErrorCode;
        private string autoSamplerErrorCode;
        private string autoSamplerVersion; 
        private ObservableCollection<AutoSamplerPosition> autoSamplerPositions;
        private AutoSamplerPosition selectedAutoSamplerPosition;
        private UserSettingOptionValue selectedAutoSamplerXYSpeed;
        private UserSettingOptionValue selectedAutoSamplerZSpeed;
        

        private float solventPumpSpeed;
        private double syringePullVolume;
        private double syringePushVolume;
        private bool waitForCompletion;
        private double? balanceWeight;
        private double percentWeightingConcentration;

        private ObservableCollection<EmbeddedCommandMethod> embeddedMethods;
        private EmbeddedCommandMethod selectedEmbeddedMethod;

        private int boardNumberToSet;
        private string receivedBoardNumber;
        private double? stirrerCurrentDraw;
        private int stirrerMotorSpeed;
        private bool hasPeltier;
        private bool hasHtl;

        private readonly IEventAggregator eventAggregator;
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IStirrerDataReceiver stirrerDataReceiver;
        private readonly IUserSettingService userSettingService;
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IEmbeddedCommandMethodService embeddedCmdMethodService;
        private readonly IEmbeddedCommandParameterService embeddedCmdParamService;
        private readonly IAutoSamplerVialPositionService autoSamplerVialPositionService;
        private readonly IHardwareService hardwareService;
        #endregion

        #region Delegate Commands

        public DelegateCommand StartAcquisition { get; set; }
        public DelegateCommand StopAcquisition { get; set; }
        public DelegateCommand PauseAcquisition { get; set; }
        public DelegateCommand GetCalibrationValues { get; set; }
        public DelegateCommand DisableLogging { get; set; }
        public DelegateCommand EnableLogging { get; set; }
        public DelegateCommand ClearLogging { get; set; }
        public DelegateCommand DisconnectAnalyzer { get; set; }
        public DelegateCommand ConnectAnalyzer { get; set; }
        public DelegateCommand ResetDevice { get; set; }
        public DelegateCommand GetSyringePosition { get; set; }
        public DelegateCommand GetSyringeErrorCode { get; set; }
        public DelegateCommand SyringePull { get; set; }
        public DelegateCommand MoveSyringeToBottom { get; set; }
        public DelegateCommand MoveSyringeToTop { get; set; }
        public DelegateCommand MoveSyringeToPosition { get; set; }
        public DelegateCommand InitializeSyringe { get; set; }
        public DelegateCommand SyringePush { get; set; }
        public DelegateCommand SyringeClearQueue { get; set; }
        public DelegateCommand SetValveSpeed { get; set; }
        public DelegateCommand MoveValveToInput { get; set; }
        public DelegateCommand MoveValveToOutput { get; set; }
        public DelegateCommand MoveValveToWaste { get; set; }
        public DelegateCommand StartSolventPump { get; set; }
        public DelegateCommand StopSolventPump { get; set; }
        public DelegateCommand OpenPurgeSolenoidValve { get; set; }
        public DelegateCommand ClosePurgeSolenoidValve { get; set; }
        public DelegateCommand InjectionValveToPositionA { get; set; }
        public DelegateCommand InjectionValveToPositionB { get; set; }
        public DelegateCommand BackflushValveToRun { get; set; }
        public DelegateCommand BackflushValveToBackflush { get; set; }
        public DelegateCommand ResetBalance { get; set; }
        public DelegateCommand TareBalance { get; set; }
        public DelegateCommand ZeroBalance { get; set; }
        public DelegateCommand GetStableWeight { get; set; }
        public DelegateCommand GetWeightImmediately { get; set; }
        public DelegateCommand StartPercentWeighting { get; set; }
        public DelegateCommand StopPercentWeighting { get; set; }
        public DelegateCommand MoveAutoSamplerXYPosition { get; set; }
        public DelegateCommand MoveAutoSamplerXPosition { get; set; }
        public DelegateCommand MoveAutoSamplerYPosition { get; set; }
        public DelegateCommand MoveAutoSamplerZPosition { get; set; }
        public DelegateCommand GetAutoSamplerVersion { get; set; }
        public DelegateCommand GetAutoSamplerErrorCode { get; set; }
        public DelegateCommand AutoSamplerNeedleUp { get; private set; }
        public DelegateCommand AutoSamplerNeedleDown { get; private set; }
        public DelegateCommand AutoSamplerGoToVial { get; private set; }
        public DelegateCommand AutoSamplerGoToWash { get; set; }
        public DelegateCommand ResetAutoSampler { get; set; }
        public DelegateCommand ConnectAutoSampler { get; set; }
        public DelegateCommand AutoSamplerClearQueue { get; set; }
        public DelegateCommand GetAutoSamplerPosition { get; set; }
        public DelegateCommand HeaterStart { get; set; }
        public DelegateCommand HeaterStop { get; set; }
        public DelegateCommand HtlStart { get; set; }
        public DelegateCommand HtlStop { get; set; }
        public DelegateCommand PeltierStart { get; set; }
        public DelegateCommand PeltierStop { get; set; }
        public DelegateCommand GetPidConstants { get; set; }
        public DelegateCommand RunMethod { get; set; }
        public DelegateCommand TogglePeriodicMemoryMessages { get; set; }
        public DelegateCommand GetMemoryUsage { get; set; }
        public DelegateCommand GetBoardNumber { get; set; }
        public DelegateCommand SetBoardNumber { get; set; }
        public DelegateCommand CancelOperation { get; set; }
        public DelegateCommand StartStirrerHeater { get; set; }
        public DelegateCommand StopStirrerHeater { get; set; }
        public DelegateCommand StartStirrerMotor { get; set; }
        public DelegateCommand StopStirrerMotor { get; set; }
        public DelegateCommand StopAllStirrerMotors { get; set; }
        public DelegateCommand GetStirrerCurrentDraw { get; set; }
        public DelegateCommand RunRatioStabilityTest { get; set; }
        public DelegateCommand RunLinearityTest { get; set; }

        #endregion

        #region Public Properties

        public int ProgressPercentage
        {
            get => progressPercentage;
            set => SetProperty(ref progressPercentage, value);
        }

        public int SliderValue
        {
            get => sliderValue;
            // Moving the slider also drives ProgressPercentage, so both show the same number.
            set => SetProperty(ref sliderValue, value, () =>
            {
                ProgressPercentage = value;
            });
        }

        public short UserEnteredCommand
        {
            get => userEnteredCommand;
            set => SetProperty(ref userEnteredCommand, value);
        }

        /// <summary>
        /// Validated against the "Position" limits; a value out of range is not stored, and
        /// syringePosition keeps its previous value.
        /// </summary>
        public int SyringePosition { get => syringePosition; set => UpdateProperty("Position", value, nameof(SyringePosition), ref syringePosition); }
        public double AcquisitionSamplingPeriod 
        { 
            get => acquisitionSamplingPeriod; 
            // Every assignment restarts maintenance acquisition with the new period, even when the
            // value is unchanged, because the restart call sits outside SetProperty's change
            // check.
            set
            {
                SetProperty(ref acquisitionSamplingPeriod, value);
                hardwareService.ReStartMaintenanceAcquisition(acquisitionSamplingPeriod);
            }
        }
        public int AcquisitionSamplingWindowSize { 
            get => acquisitionSamplingWindowSize; 
            // The publish runs only when the value actually changes.
            set => SetProperty(ref acquisitionSamplingWindowSize, value, 
                () => eventAggregator.GetEvent<MaintenanceSamplingWindowSizeChanged>().Publish(value)); }
        public int ValvePosition { get => valvePosition; set => SetProperty(ref valvePosition, value); }
        public int ValveSpeed { get => valveSpeed; set => SetProperty(ref valveSpeed, value); }
        public List<EmbeddedCommandParameterOptionValue> SyringeSpeeds { get; set; }
        public EmbeddedCommandParameterOptionValue SelectedSyringeSpeed { get => selectedSyringeSpeed; set => SetProperty(ref selectedSyringeSpeed, value); }
        public List<EmbeddedCommandParameterOptionValue> SyringeDevices { get; set; }
        public EmbeddedCommandParameterOptionValue SelectedSyringeDevice { get => selectedSyringeDevice; set => SetProperty(ref selectedSyringeDevice, value); }
        public List<EmbeddedCommandParameterOptionValue> MotorNumbers { get; set; }
        public EmbeddedCommandParameterOptionValue SelectedMotorNumber { get => selectedMotorNumber; set => SetProperty(ref selectedMotorNumber, value); }
        public List<string> DeviceTypes { get; set; }
        public string SelectedDeviceType
        {
            get => selectedDeviceType;
            // Keeps currentDeviceType in step with the chosen name. Enum.Parse throws if the
            // string is not a DeviceType name; the list in DeviceTypes always holds valid ones.
            set => SetProperty(ref selectedDeviceType, value, 
                () => currentDeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), selectedDeviceType));
        }
        public int ValveAngle { get => valveAngle; set => SetProperty(ref valveAngle, value); }
        public int AutoSamplerXPosition { get => autoSamplerXPosition; set => SetProperty(ref autoSamplerXPosition, value); }
        public int AutoSamplerYPosition { get => autoSamplerYPosition; set => SetProperty(ref autoSamplerYPosition, value); }
        public int AutoSamplerZPosition { get => autoSamplerZPosition; set => SetProperty(ref autoSamplerZPosition, value); }
        public int? SyringeAbsolutePosition { get => syringeAbsolutePosition; set => SetProperty(ref syringeAbsolutePosition, value);
        }
        public int? SyringeErrorCode { get => syringeErrorCode; set => SetProperty(ref syringeErrorCode, value);
        }
        public string AutoSamplerErrorCode { get => autoSamplerErrorCode; set => SetProperty(ref autoSamplerErrorCode, value); }
        public string AutoSamplerVersion { get => autoSamplerVersion; set => SetProperty(ref autoSamplerVersion, value); }
        public ObservableCollection<AutoSamplerPosition> AutoSamplerPositions
        {
            get => autoSamplerPositions;
            // A new collection holds new instances, so the selection is matched again by Position.
            // If no entry matches, the selection becomes null.
            set => SetProperty(ref autoSamplerPositions, value, () =>
            {
                if (SelectedAutoSamplerPosition != null)
                {
                    SelectedAutoSamplerPosition = AutoSamplerPositions.Where(x => x.Position == SelectedAutoSamplerPosition.Position).FirstOrDefault();
                }
            });
        }
        public AutoSamplerPosition SelectedAutoSamplerPosition { get => selectedAutoSamplerPosition; set => SetProperty(ref selectedAutoSamplerPosition, value); }
        public List<UserSettingOptionValue> AutoSamplerXYSpeed { get; set; }
        public UserSettingOptionValue SelectedAutoSamplerXYSpeed { get => selectedAutoSamplerXYSpeed; set => SetProperty(ref selectedAutoSamplerXYSpeed, value); }
        public List<UserSettingOptionValue> AutoSamplerZSpeed { get; set; }
        public UserSettingOptionValue SelectedAutoSamplerZSpeed { get => selectedAutoSamplerZSpeed; set => SetProperty(ref selectedAutoSamplerZSpeed, value); }
        /// <summary>
        /// The speed is validated against its limits before being stored; OnStartSolventPump sends
        /// the stored field, which is always the last valid value.
        /// </summary>
        public float SolventPumpSpeed { get => solventPumpSpeed; set => UpdateProperty("Speed", value, nameof(SolventPumpSpeed), ref solventPumpSpeed); }
        /// <summary>
        /// Pull and push volumes share the "Syringe Volume (mL)" limits but keep separate error
        /// keys.
        /// </summary>
        public double SyringePullVolume { get => syringePullVolume; set => UpdateProperty(EmbeddedCommandParameters.SyringeVolume, value, nameof(SyringePullVolume), ref syringePullVolume); }
        public double SyringePushVolume { get => syringePushVolume; set => UpdateProperty(EmbeddedCommandParameters.SyringeVolume, value, nameof(SyringePushVolume), ref syringePushVolume); }
        public bool WaitForCompletion { get => waitForCompletion; set => SetProperty(ref waitForCompletion, value); }
        public double? BalanceWeight { get => balanceWeight; set => SetProperty(ref balanceWeight, value); }
        public double PercentWeightingConcentration { get => percentWeightingConcentration; set => SetProperty(ref percentWeightingConcentration, value); }
        public ObservableCollection<EmbeddedCommandMethod> EmbeddedMethods { get => embeddedMethods; set => SetProperty(ref embeddedMethods, value); }
        public EmbeddedCommandMethod SelectedEmbeddedMethod { get => selectedEmbeddedMethod; set => SetProperty(ref selectedEmbeddedMethod, value); }
        public int BoardNumberToSet { get => boardNumberToSet; set => SetProperty(ref boardNumberToSet, value); }
        public string ReceivedBoardNumber { get => receivedBoardNumber; set => SetProperty(ref receivedBoardNumber, value); }
        public double? StirrerCurrentDraw { get => stirrerCurrentDraw; set => SetProperty(ref stirrerCurrentDraw, value); }
        /// <summary>
        /// Validated against "MotorSpeed"; set from the StirrerDefaultMotorSpeed user setting in
        /// SetLocalUserSettingValue.
        /// </summary>
        public int StirrerMotorSpeed { get => stirrerMotorSpeed; set => UpdateProperty("MotorSpeed", value, nameof(StirrerMotorSpeed), ref stirrerMotorSpeed); }
        public bool HasPeltier { get => hasPeltier; set => SetProperty(ref hasPeltier, value); }
        public bool HasHtl { get => hasHtl; set => SetProperty(ref hasHtl, value); }
        #endregion

        /// <summary>
        /// Four dependencies are handed only to the base class or not kept. The setup order
        /// matters: receivers and events are wired before the initial property values and lists are
        /// assigned.
        /// </summary>
        public MaintenanceControlsViewModel(
            IEventAggregator eventAggregator, IMainDataReceiver mainDataReceiver, IStirrerDataReceiver stirrerDataReceiver, IUserSettingService userSettingService, IUserSettingNotifier userSettingNotifier,
            IInherentViscosityAnalyzer inherentViscosityAnalyzer, IEmbeddedCommandMethodService embeddedCmdMethodService, IEmbeddedCommandParameterService embeddedCmdParamService,
            IAutoSamplerVialPositionService autoSamplerVialPositionService, IHardwareService hardwareService, IReflashService reflashService, ICurrentUserProvider currentUserProvider)
            : base(currentUserProvider, userSettingNotifier, userSettingService)
        {
            this.eventAggregator = eventAggregator;
            this.mainDataReceiver = mainDataReceiver;
            this.stirrerDataReceiver = stirrerDataReceiver;
            this.userSettingService = userSettingService;
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.embeddedCmdMethodService = embeddedCmdMethodService;
            this.embeddedCmdParamService = embeddedCmdParamService;
            this.autoSamplerVialPositionService = autoSamplerVialPositionService;
            this.hardwareService = hardwareService;

            // Receivers are wired before anything else, so a reply arriving during setup still has
            // a handler.
            SetupDataReceiver();
            SetupEvents();
            SetupProperties();
            SetupCommandDelegates();
        }

        /// <summary>
        /// Generic method to validate a value and, when it is valid, update the property passed in.
        /// </summary>
        /// <typeparam name="T">Type of the variable used.</typeparam>
        /// <param name="name">Name of the parameter validated against the min and max values.</param>
        /// <param name="value">Value of the parameter.</param>
        /// <param name="errorKey">Key to validate value method. This is also the name of the property in this class used to validate against the min and max values.</param>
        /// <param name="propertyToChange">Reference parameter to update.</param>
        private void UpdateProperty<T>(string name, T value, string errorKey, ref T propertyToChange)
        {
            // Validation runs first, so that GetErrors below reflects this value before anything
            // is stored; a rejected value leaves the backing field unchanged.
            ValidateParameterValue(name, value.ToString(), errorKey);

            // The new value is stored only when the validator recorded no errors for this key.
            // When GetErrors returns null, an empty string is rejected instead, so clearing a text
            // box never overwrites the last good value.
            if (GetErrors(errorKey) is var errors && (errors != null ? 
                    !errors.Cast<string>().Any() : 
                    value.ToString() != string.Empty))
            {
                // The errorKey doubles as the property name passed to change notification, so it
                // must match the public property's name, which is why callers use nameof.
                SetProperty(ref propertyToChange, value, errorKey);
                ClearErrors(errorKey);
            }
        }

        /// <summary>
        /// Hooks the hardware data receivers to this view model. Query commands clear a displayed
        /// value and send a request; the reply arrives later through these events and fills the
        /// value back in.
        /// </summary>
        private void SetupDataReceiver()
        {
            // Each handler is removed before being added so that a repeated setup never subscribes
            // twice; a second subscription would run each handler twice per message.
            mainDataReceiver.SyringePositionReceived -= DataReceiver_SyringePositionReceived;
            mainDataReceiver.SyringePositionReceived += DataReceiver_SyringePositionReceived;
            mainDataReceiver.SyringeErrorCodeReceived -= DataReceiver_SyringeErrorCodeReceived;
            mainDataReceiver.SyringeErrorCodeReceived += DataReceiver_SyringeErrorCodeReceived;
            mainDataReceiver.AutoSamplerErrorCodeReceived -= DataReceiver_AutoSamplerErrorCodeReceived;
            mainDataReceiver.AutoSamplerErrorCodeReceived += DataReceiver_AutoSamplerErrorCodeReceived;
            mainDataReceiver.AutoSamplerVersionReceived -= DataReceiver_AutoSamplerVersionReceived;
            mainDataReceiver.AutoSamplerVersionReceived += DataReceiver_AutoSamplerVersionReceived;
            mainDataReceiver.BalanceWeightReceived -= DataReceiver_BalanceWeightReceived;
            mainDataReceiver.BalanceWeightReceived += DataReceiver_BalanceWeightReceived;
            mainDataReceiver.BoardNumberReceived -= DataReceiver_BoardNumberReceived;
            mainDataReceiver.BoardNumberReceived += DataReceiver_BoardNumberReceived;
            stirrerDataReceiver.StirrerCurrentReceived -= DataReceiver_StirrerCurrentReceived;
            stirrerDataReceiver.StirrerCurrentReceived += DataReceiver_StirrerCurrentReceived;
            // Both receivers feed the same board number handler, so ReceivedBoardNumber shows
            // whichever board answered last, main or stirrer.
            stirrerDataReceiver.BoardNumberReceived -= DataReceiver_BoardNumberReceived;
            stirrerDataReceiver.BoardNumberReceived += DataReceiver_BoardNumberReceived;
        }

        /// <summary>
        /// Subscribes to aggregator events that refresh the embedded method list and the
        /// autosampler vial positions when they change elsewhere.
        /// </summary>
        private void SetupEvents()
        {
            // Method loading runs off the UI thread; the list is rebuilt as a new collection
            // rather than edited in place, so bindings refresh on the property change.
            eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Subscribe(async () => 
                await Task.Run(() => EmbeddedMethods = new(embeddedCmdMethodService.GetEmbeddedCommandMethods())), ThreadOption.UIThread);

            // Subscribed on the UI thread because PopulateAutoSamplerPositions replaces a bound
            // ObservableCollection.
            eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Subscribe((autoSamplerPositions) => PopulateAutoSamplerPositions(autoSamplerPositions), ThreadOption.UIThread);
        }
        /// <summary>
        /// Async void, so the constructor does not wait for it. Everything before the awaited
        /// position load runs synchronously during construction, while the vial positions appear
        /// later. An exception thrown after the await is not observed by the caller.
        /// </summary>
        private async void SetupProperties()
        {
            // Setting the window size publishes MaintenanceSamplingWindowSizeChanged, so
            // subscribers receive 100 as soon as the view model is built.
            AcquisitionSamplingWindowSize = 100;
            ValveSpeed = 1;
            // These setters go through UpdateProperty, so the starting values are also validated
            // against their configured limits.
            SyringePosition = 0;
            SyringePullVolume = 0.0;
            SyringePushVolume = 0.0;
            SolventPumpSpeed = 0.0f;

            // Assigning AcquisitionSamplingPeriod restarts maintenance acquisition. This happens
            // only when the setting exists; otherwise the period stays 0 and acquisition is not
            // restarted here.
            if (userSettingService.TryGetValue(UserSettingKey.AcquisitionSamplingPeriod, out double result)) AcquisitionSamplingPeriod = result;

            AutoSamplerXYSpeed = new List<UserSettingOptionValue>(userSettingService.GetUserSetting(UserSettingKey.AutoSamplerXYSpeeds).UserSettingOptionValues);
            AutoSamplerZSpeed = new List<UserSettingOptionValue>(userSettingService.GetUserSetting(UserSettingKey.AutoSamplerZSpeeds).UserSettingOptionValues);

            // The names are lookup keys for embedded command parameters and must match the
            // stored parameter names exactly.
            SyringeSpeeds = new List<EmbeddedCommandParameterOptionValue>(embeddedCmdParamService.GetEmbeddedCommandParameter(EmbeddedCommandParameters.SyringeSpeed).EmbeddedCommandParameterOptionValues);
            SyringeDevices = new List<EmbeddedCommandParameterOptionValue>(embeddedCmdParamService.GetEmbeddedCommandParameter(EmbeddedCommandParameters.SyringeDevice).EmbeddedCommandParameterOptionValues);
            EmbeddedMethods = new ObservableCollection<EmbeddedCommandMethod>(embeddedCmdMethodService.GetEmbeddedCommandMethods());
            MotorNumbers = new List<EmbeddedCommandParameterOptionValue>(embeddedCmdParamService.GetEmbeddedCommandParameter(EmbeddedCommandParameters.MotorNumber).EmbeddedCommandParameterOptionValues);
            // DeviceTypes holds enum names so that SelectedDeviceType can turn the chosen string
            // back into a DeviceType with Enum.Parse.
            DeviceTypes = new List<string>() { Enum.GetName(typeof(DeviceType), DeviceType.Main), Enum.GetName(typeof(DeviceType), DeviceType.Stirrer) };

            // Loads the vial list last. If SelectedAutoSamplerPosition is already set, the
            // AutoSamplerPositions setter re-selects the matching entry.
            PopulateAutoSamplerPositions(await autoSamplerVialPositionService.GetAutoSamplerPositions());
        }

        private void SetupCommandDelegates()
        {
            // Commands wrap the handlers in async lambdas, which makes them async void delegates.
            // Exceptions from a handler are not returned to the caller, and nothing stops a
            // command from running again while the previous call is still pending.
            StartAcquisition = new DelegateCommand(async () => await OnStartAcquisition());
            PauseAcquisition = new DelegateCommand(async () => await OnPauseAcquisition());
            StopAcquisition = new DelegateCommand(async () => await hardwareService.StopAcquisition());
            GetCalibrationValues = new DelegateCommand(async () => await OnGetCalibrationValues());
            DisableLogging = new DelegateCommand(async () => await OnDisableLogging());
            EnableLogging = new DelegateCommand(async () => await OnEnableLogging());
            ClearLogging = new DelegateCommand(() => OnClearLogging());
            DisconnectAnalyzer = new DelegateCommand(async () => await OnDisconnectAnalyzer());
            ConnectAnalyzer = new DelegateCommand(async () => await OnConnectAnalyzer());
            ResetDevice = new DelegateCommand(async () => await OnResetDevice());
            GetSyringePosition = new DelegateCommand(async () => await OnGetSyringePosition());
            GetSyringeErrorCode = new DelegateCommand(async () => await OnGetSyringeErrorCode());
            SyringePull = new DelegateCommand(async () => await OnSyringePull());
            MoveSyringeToBottom = new DelegateCommand(async () => await OnMoveSyringeToBottom());
            MoveSyringeToTop = new DelegateCommand(async () => await OnMoveSyringeToTop());
            MoveSyringeToPosition = new DelegateCommand(async () => await OnMoveSyringeToPosition());
            InitializeSyringe = new DelegateCommand(async () => await OnInitializeSyringe());
            SyringePush = new DelegateCommand(async () => await OnSyringePush());
            SyringeClearQueue = new DelegateCommand(async () => await OnSyringeClearQueue());
            SetValveSpeed = new DelegateCommand(async () => await OnSetValveSpeed());
            MoveValveToInput = new DelegateCommand(async () => await OnMoveValveToInput());
            MoveValveToOutput = new DelegateCommand(async () => await OnMoveValveToOutput());
            MoveValveToWaste = new DelegateCommand(async () => await OnMoveValveToWaste());
            StartSolventPump = new DelegateCommand(async () => await OnStartSolventPump());
            StopSolventPump = new DelegateCommand(async () => await OnStopSolventPump());
            OpenPurgeSolenoidValve = new DelegateCommand(async () => await OnOpenPurgeSolenoidValve());
            ClosePurgeSolenoidValve = new DelegateCommand(async () => await OnClosePurgeSolenoidValve());
            InjectionValveToPositionA = new DelegateCommand(async () => await OnInjectionValveToPositionA());
            InjectionValveToPositionB = new DelegateCommand(async () => await OnInjectionValveToPositionB());
            BackflushValveToRun = new DelegateCommand(async () => await OnBackflushValveToRun());
            BackflushValveToBackflush = new DelegateCommand(async () => await OnBackflushValveToBackflush());
            ResetBalance = new DelegateCommand(async () => await OnResetBalance());
            TareBalance = new DelegateCommand(async () => await OnTareBalance());
            ZeroBalance = new DelegateCommand(async () => await OnZeroBalance());
            GetStableWeight = new DelegateCommand(async () => await OnGetStableWeight());
            GetWeightImmediately = new DelegateCommand(async () => await OnGetWeightImmediately());
            StartPercentWeighting = new DelegateCommand(async () => await OnStartPercentWeighting());
            StopPercentWeighting = new DelegateCommand(async () => await OnStopPercentWeighting());
            ResetAutoSampler = new DelegateCommand(async () => await OnResetAutoSampler());
            MoveAutoSamplerXYPosition = new DelegateCommand(async () => await OnMoveAutoSamplerXYPosition());
            MoveAutoSamplerXPosition = new DelegateCommand(async () => await OnMoveAutoSamplerXPosition());
            MoveAutoSamplerYPosition = new DelegateCommand(async () => await OnMoveAutoSamplerYPosition());
            MoveAutoSamplerZPosition = new DelegateCommand(async () => await OnMoveAutoSamplerZPosition());
            GetAutoSamplerVersion = new DelegateCommand(async () => await OnGetAutoSamplerVersion());
            GetAutoSamplerErrorCode = new DelegateCommand(async () => await OnGetAutoSamplerErrorCode());
            AutoSamplerNeedleUp = new DelegateCommand(async () => await OnAutoSamplerNeedleUp());
            AutoSamplerNeedleDown = new DelegateCommand(async () => await OnAutoSamplerNeedleDown());
            // These two handlers are synchronous and do not await the hardware call they start.
            AutoSamplerGoToWash = new DelegateCommand(() => OnAutoSamplerGoToWash());
            AutoSamplerGoToVial = new DelegateCommand(() => OnAutoSamplerGoToVial());
            AutoSamplerClearQueue = new DelegateCommand(async () => await OnAutoSamplerClearQueue());
            GetAutoSamplerPosition = new DelegateCommand(async () => await OnGetAutoSamplerPosition());
            HeaterStart = new DelegateCommand(async () => await OnHeaterStart());
            HeaterStop = new DelegateCommand(async () => await OnHeaterStop());
            HtlStart = new DelegateCommand(async () => await OnHtlStart());
            HtlStop = new DelegateCommand(async () => await OnHtlStop());
            PeltierStart = new DelegateCommand(async () => await OnPeltierStart());
            PeltierStop = new DelegateCommand(async () => await OnPeltierStop());
            GetPidConstants = new DelegateCommand(async () => await OnGetPidConstants());
            RunMethod = new DelegateCommand(async () => await OnRunMethod());
            GetMemoryUsage = new DelegateCommand(async () => await OnGetMemoryUsage());
            TogglePeriodicMemoryMessages = new DelegateCommand(async () => await OnTogglePeriodicMemoryMessages());
            GetBoardNumber = new DelegateCommand(async () => await OnGetBoardNumber());
            SetBoardNumber = new DelegateCommand(async () => await OnSetBoardNumber());
            CancelOperation = new DelegateCommand(async () => await OnCancelOperation());
            StartStirrerHeater = new DelegateCommand(async () => await OnStartStirrerHeater());
            StopStirrerHeater = new DelegateCommand(async () => await OnStopStirrerHeater());
            StartStirrerMotor = new DelegateCommand(async () => await OnStartStirrerMotor());
            StopStirrerMotor = new DelegateCommand(async () => await OnStopStirrerMotor());
            StopAllStirrerMotors = new DelegateCommand(async () => await OnStopAllStirrerMotors());
            GetStirrerCurrentDraw = new DelegateCommand(async () => await OnGetStirrerCurrentDraw());
            RunRatioStabilityTest = new DelegateCommand(async () => await OnRunRatioStabilityTest());
            RunLinearityTest = new DelegateCommand(async () => await OnRunLinearityTest());
        }

        #region Command Handlers
        private async Task OnStartStirrerHeater() { await hardwareService.StirrerHeaterStart(); }
        private async Task OnStopStirrerHeater() { await hardwareService.StirrerHeaterStop(); }
        /// <summary>
        /// The motor speed is sent before the start command, so the motor starts at the configured
        /// speed. Nothing is sent if the motor number value is not an integer.
        /// </summary>
        private async Task OnStartStirrerMotor() 
        {
            if (int.TryParse(SelectedMotorNumber.Value, out int motorNumber))
            {
                // Sends the backing field, which holds the last value that passed validation.
                await hardwareService.SetStirrerMotorSpeed(stirrerMotorSpeed);
                await hardwareService.StartStirrerMotor(motorNumber);
            }
        }
        private async Task OnStopStirrerMotor() 
        {
            if (int.TryParse(SelectedMotorNumber.Value, out int motorNumber))
            {
                await hardwareService.StopStirrerMotor(motorNumber);
            }
        }
        private async Task OnStopAllStirrerMotors() { await hardwareService.StopAllStirrerMotors(); }
        private async Task OnGetStirrerCurrentDraw() 
        { 
            // The old reading is cleared first, so the display stays empty until
            // DataReceiver_StirrerCurrentReceived fills in the new one.
            StirrerCurrentDraw = null;
            await hardwareService.GetStirrerCurrentDraw(); 
        }
        /// <summary>
        /// Wraps the list in a new collection, so the AutoSamplerPositions setter re-selects the
        /// current vial.
        /// </summary>
        private void PopulateAutoSamplerPositions(List<AutoSamplerPosition> autoSamplerPositions)
        {
            AutoSamplerPositions = new(autoSamplerPositions);
        }
        private async Task OnStartPercentWeighting() 
        { 
            // Percent weighting readings arrive through BalanceWeightReceived, so the previous
            // weight is blanked first.
            BalanceWeight = null;
            await hardwareService.StartPercentWeighting();
        }
        private async Task OnStopPercentWeighting() { await hardwareService.StopPercentWeighting(); }

        /// <summary>
        /// Shown as text so that null can mean the board number is still being requested.
        /// </summary>
        private void DataReceiver_BoardNumberReceived(object sender, int e) { ReceivedBoardNumber = e.ToString(); }
        private void DataReceiver_BalanceWeightReceived(object sender, double e) { BalanceWeight = e; }
        private void DataReceiver_SyringePositionReceived(object sender, int e) { SyringeAbsolutePosition = e; }
        private void DataReceiver_SyringeErrorCodeReceived(object sender, int e) { SyringeErrorCode = e; }
        private void DataReceiver_AutoSamplerErrorCodeReceived(object sender, string e) { AutoSamplerErrorCode = e; }
        private void DataReceiver_AutoSamplerVersionReceived(object sender, string e) { AutoSamplerVersion = e; }
        private void DataReceiver_StirrerCurrentReceived(object sender, double e) { StirrerCurrentDraw = e; }

        /// <summary>
        /// The start event is published before acquisition begins, so subscribers can reset before
        /// the first samples arrive. The work runs on a pool thread, so subscribers that touch the
        /// UI must marshal to it themselves.
        /// </summary>
        private async Task OnStartAcquisition()
        {
            await Task.Run(async () =>
            {
                eventAggregator.GetEvent<MaintenanceSamplingStarted>().Publish();
                await hardwareService.StartAcquisition(AcquisitionSamplingPeriod, true);
            });
        }

        private async Task OnPauseAcquisition() { await hardwareService.PauseMaintenanceSampling(); }

        /// <summary>
        /// Asynchronous method to retrieve the slope gain and intercept offsets, using the selected device type.
        /// </summary>
        private async Task OnGetCalibrationValues() { await hardwareService.GetCalibrationValues(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to retrieve the current position of the syringe, using the selected device.
        /// </summary>
        private async Task OnGetSyringePosition()
        { 
            // Null marks the position as pending until DataReceiver_SyringePositionReceived
            // answers.
            SyringeAbsolutePosition = null;
            await hardwareService.GetSyringePosition(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to retrieve the last error the syringe, using the selected device.
        /// </summary>
        private async Task OnGetSyringeErrorCode()
        { 
            SyringeErrorCode = null;
            await hardwareService.GetSyringeErrorCode(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to pull a syringe of liquid, using the volume, speed and device.
        /// </summary>
        private async Task OnSyringePull()
        { 
            // Each syringe motion clears the shown error code, so any code displayed afterwards
            // comes from this move.
            SyringeErrorCode = null;

            // The speed option value must parse as an integer. If it does not, the command does
            // nothing and sends nothing to the syringe.
            if (int.TryParse(SelectedSyringeSpeed.Value, out int result)) 
                await hardwareService.SyringePull(SelectedSyringeDevice.Value, syringePullVolume, result);
        }

        /// <summary>
        /// Asynchronous method to move the syringe to the bottom (reservoir), using the speed and device.
        /// </summary>
        private async Task OnMoveSyringeToBottom()
        {
            SyringeErrorCode = null;

            if (int.TryParse(SelectedSyringeSpeed.Value, out int result)) await hardwareService.MoveSyringeToBottom(SelectedSyringeDevice.Value, result); 
        }

        /// <summary>
        /// Asynchronous method to move the syringe to the top (flow cell), using the speed and device.
        /// </summary>
        private async Task OnMoveSyringeToTop()
        {
            SyringeErrorCode = null;

            if (int.TryParse(SelectedSyringeSpeed.Value, out int result)) await hardwareService.MoveSyringeToTop(SelectedSyringeDevice.Value, result); 
        }

        /// <summary>
        /// Asynchronous method to move the syringe to the set position, using the speed and device.
        /// </summary>
        private async Task OnMoveSyringeToPosition()
        { SyringeErrorCode = null;
            // Sends the last validated target position in syringePosition.
            if (int.TryParse(SelectedSyringeSpeed.Value, out int result)) await hardwareService.MoveSyringeToPosition(SelectedSyringeDevice.Value, syringePosition, result); 
        }

        /// <summary>
        /// Asynchronous method to drive the syringe to the "homing" position, using the device.
        /// </summary>
        private async Task OnInitializeSyringe()
        {
            SyringeErrorCode = null;

            await hardwareService.InitializeSyringe(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to set the valve speed, using the device.
        /// </summary>
        private async Task OnSetValveSpeed() { await hardwareService.SetValveSpeed(SelectedSyringeDevice.Value); }

        /// <summary>
        /// Asynchronous method to push a syringe of liquid, using the volume, speed and device.
        /// </summary>
        private async Task OnSyringePush()
        {
            SyringeErrorCode = null;

            if (int.TryParse(SelectedSyringeSpeed.Value, out int result)) await hardwareService.SyringePush(SelectedSyringeDevice.Value, SyringePushVolume, result);
        }

        /// <summary>
        /// Asynchronous method to clear/empty a syringe, using the device.
        /// </summary>
        private async Task OnSyringeClearQueue() { await hardwareService.SyringeClearQueue(SelectedSyringeDevice.Value); }

        /// <summary>
        /// Asynchronous method to move the valve to the input position.
        /// </summary>
        private async Task OnMoveValveToInput()
        {
            SyringeErrorCode = null;

            await hardwareService.MoveValveToInput(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to move the valve so the sample is flowing to the flow cell.
        /// </summary>
        private async Task OnMoveValveToOutput()
        {
            SyringeErrorCode = null;

            await hardwareService.MoveValveToOutput(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to move the valve so the sample is flowing to the Waste container.
        /// </summary>
        private async Task OnMoveValveToWaste()
        {
            SyringeErrorCode = null;

            await hardwareService.MoveValveToWaste(SelectedSyringeDevice.Value); 
        }

        /// <summary>
        /// Asynchronous method to start the solvent pump based on the Solvent Pump speed.
        /// </summary>
        private async Task OnStartSolventPump() { await hardwareService.StartSolventPump(solventPumpSpeed); }

        /// <summary>
        /// Asynchronous method to stop the solvent pump.
        /// </summary>
        private async Task OnStopSolventPump() { await hardwareService.StopSolventPump(); }

        /// <summary>
        /// Asynchronous method to open the purge solenoid value.
        /// </summary>
        private async Task OnOpenPurgeSolenoidValve() { await hardwareService.OpenPurgeSolenoidValve(); }

        /// <summary>
        /// Asynchronous method to close the purge solenoid valve.
        /// </summary>
        private async Task OnClosePurgeSolenoidValve() { await hardwareService.ClosePurgeSolenoidValve(false, false); }

        /// <summary>
        /// Asynchronous method to move the injection valve to position A.
        /// </summary>
        private async Task OnInjectionValveToPositionA() { await hardwareService.InjectionValveToPositionA(); }

        /// <summary>
        /// Asynchronous method to move the injection valve to position B.
        /// </summary>
        private async Task OnInjectionValveToPositionB() { await hardwareService.InjectionValveToPositionB(); }

        /// <summary>
        /// Asynchronous method to move the backflush valve to position for solvent sample delivery
        /// </summary>
        private async Task OnBackflushValveToRun() { await hardwareService.BackflushValveToRun(); }

        /// <summary>
        /// Asynchronous method to move the backflush valve to position for syringe flushing
        /// </summary>
        private async Task OnBackflushValveToBackflush() { await hardwareService.BackflushValveToBackflush(); }

        /// <summary>
        /// Asynchronous Method to Reset the Balance Connection.
        /// </summary>
        private async Task OnResetBalance() { await hardwareService.ResetBalance(); }

        /// <summary>
        /// Asynchronous method to perform a Tare on the balance.
        /// </summary>
        private async Task OnTareBalance() { await hardwareService.TareBalance(); }

        /// <summary>
        /// Asynchronous method to perform a Zero Stability on the balance.
        /// </summary>
        private async Task OnZeroBalance() { await hardwareService.ZeroBalance(); }

        /// <summary>
        /// Asynchronous method to Get a Stable Weight from the balance.
        /// </summary>
        private async Task OnGetStableWeight()
        { 
            BalanceWeight = null;
            await hardwareService.GetStableWeight(); 
        }

        /// <summary>
        /// Asynchronous method to get the weight without a stability test from the balance.
        /// </summary>
        private async Task OnGetWeightImmediately() 
        { 
            BalanceWeight = null;
            await hardwareService.GetWeightImmediately(); 
        }

        /// <summary>
        /// Method to clear the displayed error code.
        /// </summary>
        private void ClearErrorCode() { AutoSamplerErrorCode = null; }

        /// <summary>
        /// Asynchronous method to clear the PSoC Queue.
        /// </summary>
        private async Task OnAutoSamplerClearQueue() { await hardwareService.AutoSamplerClearQueue(); }

        /// <summary>
        /// Asynchronous method to Get the AutoSampler Position for the X, Y and Z axes.
        /// </summary>
        private async Task OnGetAutoSamplerPosition() { await hardwareService.GetAutoSamplerPosition(); }

        /// <summary>
        /// Asynchronous method to move the AutoSampler from its current X and Y axis position.
        /// </summary>
        private async Task OnMoveAutoSamplerXYPosition()
        {
            ClearErrorCode();

            // Both axes move in one command using the XY speed option; nothing is sent if that
            // option's value is not an integer.
            if (int.TryParse(SelectedAutoSamplerXYSpeed.Value, out int result)) await hardwareService.MoveAutoSamplerXYPosition(AutoSamplerXPosition, AutoSamplerYPosition, result, true); 
        }

        /// <summary>
        /// Asynchronous method to move the X axis position of the AutoSampler.
        /// </summary>
        private async Task OnMoveAutoSamplerXPosition()
        {
            ClearErrorCode();

            if (int.TryParse(SelectedAutoSamplerXYSpeed.Value, out int result)) await hardwareService.MoveAutoSamplerXPosition(AutoSamplerXPosition, result, true); 
        }

        /// <summary>
        /// Asynchronous method to move the Y axis position of the AutoSampler.
        /// </summary>
        private async Task OnMoveAutoSamplerYPosition()
        {
            ClearErrorCode();

            if (int.TryParse(SelectedAutoSamplerXYSpeed.Value, out int result)) await hardwareService.MoveAutoSamplerYPosition(AutoSamplerYPosition, result, true); 
        }

        /// <summary>
        /// Asynchronous method to move the Z axis position of the AutoSampler.
        /// </summary>
        private async Task OnMoveAutoSamplerZPosition()
        {
            ClearErrorCode();

            // The Z axis uses its own speed option list, separate from X and Y.
            if (int.TryParse(SelectedAutoSamplerZSpeed.Value, out int result)) await hardwareService.MoveAutoSamplerZPosition(AutoSamplerZPosition, result, true); 
        }

        /// <summary>
        /// Asynchronous method to Get the AutoSampler Version.
        /// </summary>
        private async Task OnGetAutoSamplerVersion()
        {
            // An empty string, not null, marks the version as pending until
            // DataReceiver_AutoSamplerVersionReceived sets it.
            AutoSamplerVersion = "";
            await hardwareService.GetAutoSamplerVersion();
        }

        /// <summary>
        /// Asynchronous method to Get the AutoSampler Error Code.
        /// </summary>
        private async Task OnGetAutoSamplerErrorCode()
        {
            ClearErrorCode();
            await hardwareService.GetAutoSamplerErrorCode();
        }

        /// <summary>
        /// Asynchronous method to Reset the AutoSampler.
        /// </summary>
        private async Task OnResetAutoSampler() { await hardwareService.ResetAutoSampler(); }

        /// <summary>
        /// Method to Move the AutoSampler to the selected vial position.
        /// </summary>
        private void OnAutoSamplerGoToVial()
        {
            ClearErrorCode();
            // Passes the selected vial object as it stands; it may be null after a position list
            // refresh that found no match.
            hardwareService.MoveAutoSamplerToVial(SelectedAutoSamplerPosition, true); 
        }

        /// <summary>
        /// Asynchronous method to protract the Z axis of the AutoSampler.
        /// </summary>
        private async Task OnAutoSamplerNeedleDown()
        {
            ClearErrorCode();
            await hardwareService.AutoSamplerNeedleDown(true, false); 
        }

        /// <summary>
        /// Asynchronous method to retract the Z axis of the AutoSampler.
        /// </summary>
        private async Task OnAutoSamplerNeedleUp() 
        {
            ClearErrorCode();
            await hardwareService.AutoSamplerNeedleUp(true, false); 
        }

        /// <summary>
        /// Method to Move the AutoSampler to the wash position.
        /// </summary>
        private void OnAutoSamplerGoToWash()
        {
            ClearErrorCode();
            hardwareService.MoveAutoSamplerToWash(true, false); 
        }

        /// <summary>
        /// Asynchronous method to disconnect from the instrument hardware.
        /// </summary>
        private async Task OnDisconnectAnalyzer() { await hardwareService.Disconnect(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to connect to the instrument hardware.
        /// </summary>
        private async Task OnConnectAnalyzer() { await hardwareService.Connect(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to Reset the instrument hardware.
        /// </summary>
        public async Task OnResetDevice() { await inherentViscosityAnalyzer.ResetDevice(); }

        /// <summary>
        /// Asynchronous method to enable logging to the PC from the instrument hardware.
        /// </summary>
        private async Task OnEnableLogging() { await hardwareService.EnableLogging(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to disable logging to the PC from the instrument hardware.
        /// </summary>
        private async Task OnDisableLogging() { await hardwareService.DisableLogging(currentDeviceType); }

        /// <summary>
        /// Method to clear messages logged.
        /// </summary>
        private void OnClearLogging() { eventAggregator.GetEvent<ClearMessagesSelected>().Publish(); }

        /// <summary>
        /// Asynchronous method to close the heater relay.
        /// </summary>
        private async Task OnHeaterStart() { await hardwareService.HeaterStart(); }

        /// <summary>
        /// Asynchronous method to open the heater relay.
        /// </summary>
        private async Task OnHeaterStop() { await hardwareService.HeaterStop(); }

        /// <summary>
        /// Asynchronous method to start the HTL.
        /// </summary>
        private async Task OnHtlStart() { await hardwareService.HtlStart(); }

        /// <summary>
        /// Asynchronous method to stop the HTL.
        /// </summary>
        private async Task OnHtlStop() { await hardwareService.HtlStop(); }

        /// <summary>
        /// Asynchronous method to start the Peltier.
        /// </summary>
        private async Task OnPeltierStart() { await hardwareService.PeltierStart(); }

        /// <summary>
        /// Asynchronous method to stop the Peltier.
        /// </summary>
        private async Task OnPeltierStop() { await hardwareService.PeltierStop(); }

        /// <summary>
        /// Asynchronous method to get the PID constants an for the currently selected device type.
        /// </summary>
        private async Task OnGetPidConstants() { await hardwareService.GetPidConstants(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to run the currently selected embedded method.
        /// </summary>
        private async Task OnRunMethod()
        {
            // The method is fetched again by Id, so the run uses the stored definition rather than
            // the bound list item.
            var embeddedCommandMethod = embeddedCmdMethodService.GetEmbeddedCommandMethod(SelectedEmbeddedMethod.Id);
            await inherentViscosityAnalyzer.ExecuteMethod(embeddedCommandMethod, null);
        }

        /// <summary>
        /// Asynchronous method to get the Memory Usage of the PSoC and display on the Messages screen.
        /// </summary>
        private async Task OnGetMemoryUsage() { await hardwareService.GetMemoryUsage(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to toggle logging memory messages periodically for the current device type.
        /// </summary>
        private async Task OnTogglePeriodicMemoryMessages() { await hardwareService.TogglePeriodicMemoryMessages(currentDeviceType); }

        /// <summary>
        /// Asynchronous method to get the board number of the current device type.
        /// </summary>
        private async Task OnGetBoardNumber() 
        { 
            // Cleared first; the reply comes from whichever receiver raises BoardNumberReceived.
            ReceivedBoardNumber = null;
            await hardwareService.GetBoardNumber(currentDeviceType); 
        }

        /// <summary>
        /// Asynchronous method to set the board number of the current device type.
        /// </summary>
        private async Task OnSetBoardNumber() { await hardwareService.SetBoardNumber(currentDeviceType, BoardNumberToSet); }

        /// <summary>
        /// Asynchronous method to cancel the current operation being performed.
        /// </summary>
        private async Task OnCancelOperation() { await inherentViscosityAnalyzer.CancelOperation(); }

        /// <summary>
        /// Asynchronous method to run the Ratio Stability test.
        /// </summary>
        private async Task OnRunRatioStabilityTest()
        {
            // SystemChecksStarted is published before either test starts; the boolean passed to
            // RunSystemTests chooses linearity (true) or ratio stability (false).
            eventAggregator.GetEvent<SystemChecksStarted>().Publish();
            await inherentViscosityAnalyzer.RunSystemTests(false);
        }

        /// <summary>
        /// Asynchronous method to run the Linearity test.
        /// </summary>
        private async Task OnRunLinearityTest()
        {
            eventAggregator.GetEvent<SystemChecksStarted>().Publish(); 
            await inherentViscosityAnalyzer.RunSystemTests(true);
        }

        /// <summary>
        /// Method to set user settings defaults and values locally (the UserSettingChanged for event handles the backend limit options and values).
        /// </summary>
        /// <param name="key">Key for to the user setting</param>
        /// <param name="value">Limited option value if option list or the defalt value</param>
        /// <param name="hasOptionValues">Flag indicating if the setting has limited value options</param>
        /// <param name="optionValue">User setting option value</param>
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            // Keys that do not parse as UserSettingKey, and keys not handled below, are ignored.
            if (Enum.TryParse(key, out UserSettingKey userSettingKey))
            {
                switch (userSettingKey)
                {
                    case UserSettingKey.StirrerDefaultMotorSpeed:
                        // A value that does not parse leaves the speed unchanged; a parsed value
                        // still goes through the MotorSpeed validation.
                        if (int.TryParse(value, out int intValue)) StirrerMotorSpeed = intValue;
                        break;
                    case UserSettingKey.PeltierOrHtl:
                        if (Enum.TryParse(value, out PeltierHtl peltierHtl)) 
                        {
                            // Peltier and HTL exclude each other: any PeltierHtl value other than
                            // Peltier sets HasHtl. An unparseable value leaves both flags as they
                            // were.
                            HasPeltier = peltierHtl == PeltierHtl.Peltier;
                            HasHtl = !HasPeltier;
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
