/*
 * Drives the main window: it keeps prompting for login until a user is authenticated, asks for
 * confirmation before the app quits, and turns live instrument readings into display strings and
 * visibility flags that the window binds to. The constructor stores its services, then builds the
 * commands, writes placeholder text, and only then subscribes to events. Hardware, logging and
 * user events may arrive off the UI thread, so their handlers update properties through
 * Application.Current's dispatcher. User settings that reach the overridden
 * SetLocalUserSettingValue decide which readouts are visible, the status bar font size, the log
 * level and the third temperature label. The current user lives here and is pushed to the
 * current-user provider, and changes on that provider flow back into the same property.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using MahApps.Metro.Controls.Dialogs;
using Prism.Commands;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels
{
    public class MainWindowViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Raises system-state changes and linearity and ratio-stability results. Its AnalyzerInfo
        /// flags also decide whether a failed command opens a dialog.
        /// </summary>
        private readonly IInherentViscosityAnalyzer inherentViscosityAnalyzer;
        private readonly IUserService userService;
        private readonly ICurrentUserProvider currentUserProvider;
        private readonly IDialogCoordinator dialogCoordinator;
        /// <summary>
        /// Source of pressure samples, solvent pump safety samples, temperatures and command
        /// failures. The temperature and command-failure handlers are shared with the stirrer
        /// receiver.
        /// </summary>
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IMainDataSender mainDataSender;
        private readonly IStirrerDataReceiver stirrerDataReceiver;
        private readonly IStirrerDataSender stirrerDataSender;
        /// <summary>
        /// Carries the pub/sub events for info-message updates and for changes in guided sample
        /// weighing status.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// Supplies the calibration values and system info (including the pressure unit) used to
        /// convert raw pressures. It also receives the latest Temp1–Temp4 readings from the
        /// temperature handler.
        /// </summary>
        private readonly IHardwareService hardwareService;

        #endregion

        #region Commands

        public DelegateCommand SwitchMaintenanceMode { get; set; }
        /// <summary>
        /// Bound to window startup. It runs the login loop and does not finish until a user is
        /// authenticated.
        /// </summary>
        public DelegateCommand Startup { get; set; }
        /// <summary>
        /// Takes the window's CancelEventArgs so that OnClosingAsync can hold the close until the
        /// user confirms.
        /// </summary>
        public DelegateCommand<CancelEventArgs> Closing { get; set; }
        public DelegateCommand Logout { get; set; }

        #endregion

        #region Properties

        private User currentUser;

        /// <summary>
        /// Every assignment that SetProperty treats as a change is forwarded to
        /// currentUserProvider, including null. A null user, as on logout, also returns both tab
        /// selections to the first tab.
        /// </summary>
        public User CurrentUser
        {
            get { return currentUser; }
            set
            {
                SetProperty(ref currentUser, value, () =>
                {
                    if (currentUser == null)
                    {
                        SelectedIVAnalyzerTabIndex = 0;
                        SelectedMainTabIndex = 0;
                    }

                    currentUserProvider.SetCurrentUser(CurrentUser);
                });
            }
        }

        private string temp1MostRecent;

        public string Temp1MostRecent
        {
            get { return temp1MostRecent; }
            set { SetProperty(ref temp1MostRecent, value); }
        }

        private string temp2MostRecent;

        public string Temp2MostRecent
        {
            get { return temp2MostRecent; }
            set { SetProperty(ref temp2MostRecent, value); }
        }

        private string temp3MostRecent;

        public string Temp3MostRecent
        {
            get { return temp3MostRecent; }
            set { SetProperty(ref temp3MostRecent, value); }
        }

        /// <summary>
        /// Starts with the name of PeltierHtl.Off and is replaced once a PeltierOrHtl user setting
        /// parses.
        /// </summary>
        private string temp3Label = PeltierHtl.Off.ToString();

        public string Temp3Label
        {
            get
            {
                return temp3Label;
            }
            set
            {
                SetProperty(ref temp3Label, value);
            }
        }

        private string temp4MostRecent;

        public string Temp4MostRecent
        {
            get { return temp4MostRecent; }
            set { SetProperty(ref temp4MostRecent, value); }
        }

        private string heaterStirrerTempMostRecent;

        public string HeaterStirrerTempMostRecent
        {
            get { return heaterStirrerTempMostRecent; }
            set { SetProperty(ref heaterStirrerTempMostRecent, value); }
        }

        private string p1MostRecent;

        public string P1MostRecent
        {
            get { return p1MostRecent; }
            set { SetProperty(ref p1MostRecent, value); }
        }

        private string p2MostRecent;

        public string P2MostRecent
        {
            get { return p2MostRecent; }
            set { SetProperty(ref p2MostRecent, value); }
        }

        private string ratioMostRecent;

        public string RatioMostRecent
        {
            get { return ratioMostRecent; }
            set { SetProperty(ref ratioMostRecent, value); }
        }

        /// <summary>
        /// Stays at its "0.0000" placeholder until the first safety sample arrives. The row is
        /// shown only when SolventPumpSafetyVisibility is Visible.
        /// </summary>
        private string solventPumpSafetyPressure;

        public string SolventPumpSafetyPressure
        {
            get { return solventPumpSafetyPressure; }
            set { SetProperty(ref solventPumpSafetyPressure, value); }
        }

        private string applicationTitle = "Haiku Flow";

        public string ApplicationTitle
        {
            get { return applicationTitle; }
            set { SetProperty(ref applicationTitle, value); }
        }

        private int selectedMainTabIndex;

        public int SelectedMainTabIndex
        {
            get { return selectedMainTabIndex; }
            set { SetProperty(ref selectedMainTabIndex, value); }
        }

        private int selectedIVAnalyzerTabIndex;

        public int SelectedIVAnalyzerTabIndex
        {
            get { return selectedIVAnalyzerTabIndex; }
            set { SetProperty(ref selectedIVAnalyzerTabIndex, value); }
        }

        private string infoMessage;

        public string InfoMessage
        {
            get { return infoMessage; }
            set { SetProperty(ref infoMessage, value); }
        }

        private string appVersion;

        public string AppVersion
        {
            get { return appVersion; }
            set { SetProperty(ref appVersion, value); }
        }

        private string valveState;

        public string ValveState
        {
            get { return valveState; }
            set { SetProperty(ref valveState, value); }
        }

        /// <summary>
        /// Fully qualified because the SystemState property in this class has the same name as the
        /// enum. The text stays "NotConfigured" until the analyzer raises SystemStateChanged.
        /// </summary>
        private string systemState = BelsaRio.InherentViscosity.Core.Constants.SystemState.NotConfigured.ToString();

        public string SystemState
        {
            get { return systemState; }
            set { SetProperty(ref systemState, value); }
        }

        /// <summary>
        /// Becomes Visible only while guided sample weighing runs (see OnSamplePrepStatusChanged).
        /// </summary>
        private Visibility samplePrepVisibility = Visibility.Collapsed;

        public Visibility SamplePrepVisibility
        {
            get { return samplePrepVisibility; }
            set { SetProperty(ref samplePrepVisibility, value); }
        }

        /// <summary>
        /// This and the other readout visibilities start Collapsed. Only a matching
        /// sampling-enabled user setting parsed as true makes one Visible.
        /// </summary>
        private Visibility temp1Visibility = Visibility.Collapsed;

        public Visibility Temp1Visibility
        {
            get { return temp1Visibility; }
            set { SetProperty(ref temp1Visibility, value); }
        }

        private Visibility solventPumpSafetyVisibility = Visibility.Collapsed;

        public Visibility SolventPumpSafetyVisibility
        {
            get { return solventPumpSafetyVisibility; }
            set { SetProperty(ref solventPumpSafetyVisibility, value); }
        }

        private Visibility temp2Visibility = Visibility.Collapsed;

        public Visibility Temp2Visibility
        {
            get { return temp2Visibility; }
            set { SetProperty(ref temp2Visibility, value); }
        }

        private Visibility temp3Visibility = Visibility.Collapsed;

        public Visibility Temp3Visibility
        {
            get { return temp3Visibility; }
            set { SetProperty(ref temp3Visibility, value); }
        }

        private Visibility temp4Visibility = Visibility.Collapsed;

        public Visibility Temp4Visibility
        {
            get { return temp4Visibility; }
            set { SetProperty(ref temp4Visibility, value); }
        }

        private Visibility heaterStirrerTempVisibility = Visibility.Collapsed;

        public Visibility HeaterStirrerTempVisibility
        {
            get { return heaterStirrerTempVisibility; }
            set { SetProperty(ref heaterStirrerTempVisibility, value); }
        }

        /// <summary>
        /// Stays 0 until a StatusBarFontSize setting parses as an integer.
        /// </summary>
        private int statusBarFontSize;

        public int StatusBarFontSize
        {
            get { return statusBarFontSize; }
            set { SetProperty(ref statusBarFontSize, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// userSettingNotifier and userSettingService go only to the base class, which delivers
        /// settings through SetLocalUserSettingValue. Placeholders are written before the events
        /// are subscribed, so a reading that arrives early is not overwritten by placeholder text.
        /// </summary>
        public MainWindowViewModel(IInherentViscosityAnalyzer inherentViscosityAnalyzer,
                                   ICurrentUserProvider currentUserProvider,
                                   IDialogCoordinator dialogCoordinator,
                                   IHardwareService hardwareService,
                                   IMainDataReceiver mainDataReceiver,
                                   IMainDataSender mainDataSender,
                                   IStirrerDataReceiver stirrerDataReceiver,
                                   IStirrerDataSender stirrerDataSender,
                                   IEventAggregator eventAggregator,
                                   IUserService userService,
                                   IUserSettingNotifier userSettingNotifier,
                                   IUserSettingService userSettingService,
                                   ILoggingService loggingService) : base( currentUserProvider,
                                                                           userSettingNotifier,
                                                                           userSettingService)
        {
            this.inherentViscosityAnalyzer = inherentViscosityAnalyzer;
            this.userService = userService;
            this.currentUserProvider = currentUserProvider;
            this.dialogCoordinator = dialogCoordinator;
            this.mainDataReceiver = mainDataReceiver;
            this.mainDataSender = mainDataSender;
            this.stirrerDataReceiver = stirrerDataReceiver;
            this.stirrerDataSender = stirrerDataSender;
            this.eventAggregator = eventAggregator;
            this.loggingService = loggingService;
            this.hardwareService = hardwareService;

            SetupCommandDelegates();
            SetupProperties();
            SetupEvents();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loops until currentUser is non-null. The prompt reads "Login" on the first pass and
        /// after a cancelled dialog, because result is null then. After a dialog that was submitted
        /// but failed to authenticate, it reads "Login Failed, Try Again".
        /// </summary>
        private async Task ShowLogin()
        {
            LoginDialogData result = null;

            // User must authorized to continue
            do
            {
                var message = result != null ? "Login Failed, Try Again" : "Login";

                result = await dialogCoordinator.ShowLoginAsync(this, "Authentication", message, new LoginDialogSettings
                {
                    UsernameWatermark = "User Name",
                    PasswordWatermark = "Password",
                    EnablePasswordPreview = true,
                    RememberCheckBoxVisibility = Visibility.Collapsed,
                    AffirmativeButtonText = "Login",
                });

                // The dialog was closed
                if (result == null)
                {
                    // A closed dialog leaves currentUser unchanged, so after this notice the loop
                    // prompts again.
                    await dialogCoordinator.ShowMessageAsync(this, "Authentication", "Please Login to Continue");
                }
                else
                {
                    // Assigning through the property rather than the field pushes the outcome to
                    // currentUserProvider. The loop then stops or continues based on whether this
                    // left currentUser null.
                    CurrentUser = userService.AuthenticateUser(new User(result.Username, result.Password));
                }

            } while (currentUser == null);
        }

        /// <summary>
        /// Clearing the user first resets the tabs and publishes null to the provider. The login
        /// loop then blocks further use until someone authenticates.
        /// </summary>
        private async Task OnLogout()
        {
            CurrentUser = null;
            await ShowLogin();
        }

        /// <summary>
        /// Does nothing if another handler has already cancelled the close or if nobody is logged
        /// in, so in those cases the window closes as normal.
        /// </summary>
        private async Task OnClosingAsync(CancelEventArgs e)
        {
            if (e.Cancel || CurrentUser == null)
            {
                return;
            }

            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Quit",
                NegativeButtonText = "Cancel",
                AnimateShow = true,
                AnimateHide = false
            };

            // cancel close
            e.Cancel = true;

            // The close was cancelled synchronously above, before this first await, so the window
            // stays open whatever the answer. The confirmation is queued on the dispatcher, and
            // only the Quit button ends the app, through Application.Current.Shutdown rather than
            // by resuming the original close.
            await Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
            {
                var result = await dialogCoordinator.ShowMessageAsync(this, "Quit application?",
                    "Sure you want to quit application?", MessageDialogStyle.AffirmativeAndNegative, mySettings);

                // Cancel or any other non-affirmative result leaves the application running.
                if (result != MessageDialogResult.Affirmative)
                {
                    return;
                }

                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// Each .NET event handler is removed before it is added, so calling this again never
        /// subscribes twice. One temperature handler serves both the main and stirrer receivers.
        /// The command-failure handlers are shared across both receivers and both senders.
        /// </summary>
        private void SetupEvents()
        {
            // Subscribed with ThreadOption.UIThread and also dispatched explicitly. If
            // Application.Current is null, the update is skipped.
            eventAggregator.GetEvent<PubSubEvents.InfoMessageUpdated>().Subscribe(x => { Application.Current?.Dispatcher.Invoke(() => InfoMessage = x); },
                                                                                  ThreadOption.UIThread);

            // The bool payload means started or stopped; OnSamplePrepStatusChanged switches tabs
            // based on it.
            eventAggregator.GetEvent<PubSubEvents.GuidedSampleWeighingStatusChanged>()
                           .Subscribe(OnSamplePrepStatusChanged, ThreadOption.UIThread);

            mainDataReceiver.MeasurementDataReceived -= MainDataReceiver_MeasurementDataReceived;
            mainDataReceiver.MeasurementDataReceived += MainDataReceiver_MeasurementDataReceived;

            mainDataReceiver.SolventPumpSafetyReceived -= MainDataReceiver_SolventPumpSafetyReceived;
            mainDataReceiver.SolventPumpSafetyReceived += MainDataReceiver_SolventPumpSafetyReceived;
            mainDataReceiver.TemperatureDataReceived -= DataReceiver_TemperatureDataReceived;
            mainDataReceiver.TemperatureDataReceived += DataReceiver_TemperatureDataReceived;

            stirrerDataReceiver.TemperatureDataReceived -= DataReceiver_TemperatureDataReceived;
            stirrerDataReceiver.TemperatureDataReceived += DataReceiver_TemperatureDataReceived;

            loggingService.SendInfoMessage -= LoggingService_SendInfoMessage;
            loggingService.SendInfoMessage += LoggingService_SendInfoMessage;

            currentUserProvider.UserChange -= CurrentUserProvider_UserChange;
            currentUserProvider.UserChange += CurrentUserProvider_UserChange;

            hardwareService.ValveStateChanged -= HardwareService_ValveStateChanged;
            hardwareService.ValveStateChanged += HardwareService_ValveStateChanged;

            inherentViscosityAnalyzer.AnalyzerInfo.SystemStateChanged -= AnalyzerInfo_SystemStateChanged;
            inherentViscosityAnalyzer.AnalyzerInfo.SystemStateChanged += AnalyzerInfo_SystemStateChanged;

            inherentViscosityAnalyzer.LinearityCheckCompleted -= InherentViscosityAnalyzer_LinearityCheckCompleted;
            inherentViscosityAnalyzer.LinearityCheckCompleted += InherentViscosityAnalyzer_LinearityCheckCompleted;

            inherentViscosityAnalyzer.RatioStabilityCheckCompleted -= InherentViscosityAnalyzer_RatioStabilityCheckCompleted;
            inherentViscosityAnalyzer.RatioStabilityCheckCompleted += InherentViscosityAnalyzer_RatioStabilityCheckCompleted;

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
        /// A dialog appears only while a method or analyzer operation is running, or when the
        /// failed command is an autosampler or syringe pump command. Other sender failures are not
        /// reported here.
        /// </summary>
        private async void DataSender_CommandFailedReceived(object sender, CommandFailedReceivedEventArgs e)
        {
            // if is sample prep mode or is dialog blocking mode
            if (inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAMethod ||
                inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalyzerOperation ||
                Commands.IsAutoSamplerCmd(e.CommandFailed.Command) ||
                Commands.IsSyringePumpCmd(e.CommandFailed.Command))
            {
                var mySettings = new MetroDialogSettings
                {
                    AffirmativeButtonText = "OK",
                    AnimateShow = true,
                    AnimateHide = false
                };

                await dialogCoordinator.ShowMessageAsync(this, "Command Failed", e.CommandFailed.Message, MessageDialogStyle.Affirmative, mySettings);
            }
        }

        /// <summary>
        /// Uses the same filter and dialog as the sender handler, so failures reported by either
        /// receiver look identical to the user.
        /// </summary>
        private async void DataReceiver_CommandFailedReceived(object sender, CommandFailedReceivedEventArgs e)
        {
            // if is sample prep mode or is dialog blocking mode
            if (inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAMethod ||
                inherentViscosityAnalyzer.AnalyzerInfo.IsRunningAnalyzerOperation ||
                Commands.IsAutoSamplerCmd(e.CommandFailed.Command) ||
                Commands.IsSyringePumpCmd(e.CommandFailed.Command))
            {
                var mySettings = new MetroDialogSettings
                {
                    AffirmativeButtonText = "OK",
                    AnimateShow = true,
                    AnimateHide = false
                };

                await dialogCoordinator.ShowMessageAsync(this, "Command Failed", e.CommandFailed.Message, MessageDialogStyle.Affirmative, mySettings);
            }
        }

        /// <summary>
        /// A successful ratio-stability check is silent; only a failure shows the result message.
        /// </summary>
        private async void InherentViscosityAnalyzer_RatioStabilityCheckCompleted(object sender, SystemChecksResultEventArgs e)
        {
            if (!e.SystemChecksResult.IsSuccessful)
            {
                var mySettings = new MetroDialogSettings
                {
                    AffirmativeButtonText = "OK",
                    AnimateShow = true,
                    AnimateHide = false
                };

                await dialogCoordinator.ShowMessageAsync(this, "Ratio Stability Check",
                                                         e.SystemChecksResult.Message, MessageDialogStyle.Affirmative, mySettings);
            }
        }

        /// <summary>
        /// Like the ratio-stability handler, only a failed linearity check opens a dialog with its
        /// message.
        /// </summary>
        private async void InherentViscosityAnalyzer_LinearityCheckCompleted(object sender, SystemChecksResultEventArgs e)
        {
            if (!e.SystemChecksResult.IsSuccessful)
            {
                var mySettings = new MetroDialogSettings
                {
                    AffirmativeButtonText = "OK",
                    AnimateShow = true,
                    AnimateHide = false
                };

                await dialogCoordinator.ShowMessageAsync(this, "Linearity Check",
                                                         e.SystemChecksResult.Message, MessageDialogStyle.Affirmative, mySettings);
            }
        }

        /// <summary>
        /// Shows the enum member's name, or its number if the value is not a defined member.
        /// </summary>
        private void AnalyzerInfo_SystemStateChanged(object sender, SystemState e)
        {
            SystemState = e.ToString();
        }

        private void HardwareService_ValveStateChanged(object sender, InjectionValvePosition e)
        {
            ValveState = e.ToString();
        }

        /// <summary>
        /// Marshals the new user to the UI thread. Assigning CurrentUser also calls
        /// currentUserProvider.SetCurrentUser with that user from inside the setter.
        /// </summary>
        private void CurrentUserProvider_UserChange(object sender, User user)
        {
            Application.Current?.Dispatcher.Invoke(() => CurrentUser = user);
        }

        /// <summary>
        /// Log-originated info messages take the same path to InfoMessage as pub/sub
        /// InfoMessageUpdated events, so whichever arrives last is the one shown.
        /// </summary>
        private void LoggingService_SendInfoMessage(object sender, string e)
        {
            Application.Current?.Dispatcher.Invoke(() => InfoMessage = e);
        }

        /// <summary>
        /// Keys that are not UserSettingKey names, and values that fail to parse, leave every
        /// property unchanged. The sampling toggles read optionValue.Value, while font size, log
        /// level and Peltier/HTL read the raw value string. For example, "true" or "False" parse
        /// (case-insensitive) to Visible or Collapsed, and "yes" is ignored.
        /// </summary>
        public override void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            if (Enum.TryParse(key, out UserSettingKey userSettingKey))
            {
                switch (userSettingKey)
                {
                    case UserSettingKey.SolventPumpSafetySamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showSolventPumpSafetyPressure))
                        {
                            SolventPumpSafetyVisibility = showSolventPumpSafetyPressure ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.Temperature1SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showTemp1))
                        {
                            Temp1Visibility = showTemp1 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.Temperature2SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showTemp2))
                        {
                            Temp2Visibility = showTemp2 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.Temperature3SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showTemp3))
                        {
                            Temp3Visibility = showTemp3 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.Temperature4SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showTemp4))
                        {
                            Temp4Visibility = showTemp4 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.StirrerHeaterTempSamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out var showHeaterStirrerTemp))
                        {
                            HeaterStirrerTempVisibility = showHeaterStirrerTemp ? Visibility.Visible : Visibility.Collapsed;
                        }

                        break;
                    case UserSettingKey.StatusBarFontSize:
                        // "14" sets the font to 14. "14.5" fails int parsing and keeps the
                        // previous size.
                        if (int.TryParse(value, out var font))
                        {
                            StatusBarFontSize = font;
                        }

                        break;
                    // A setting of Off is applied as Fatal rather than passed through, so Fatal is
                    // the quietest level the static LoggingService ever receives from here.
                    case UserSettingKey.LogLevel:
                        if (Enum.TryParse(value, out LogLevel logLevel))
                        {
                            // Update Logging
                            if (logLevel == LogLevel.Off)
                            {
                                LoggingService.SetLogLevel(LogLevel.Fatal);
                            }
                            else
                            {
                                LoggingService.SetLogLevel(logLevel);
                            }
                        }

                        break;
                    // Enum.TryParse also accepts numeric strings, so a number parses too and the
                    // label then shows that number or the member it maps to.
                    case UserSettingKey.PeltierOrHtl:

                        if (Enum.TryParse<PeltierHtl>(value, out var peltierHtlStatus))
                        {
                           Temp3Label = peltierHtlStatus.ToString();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Placeholders shown until the first readings arrive. Pressures show four decimals with no
        /// sign or unit. Temperatures show two decimals, while live readings use one.
        /// </summary>
        private void SetupProperties()
        {
            ValveState = "-";
            SolventPumpSafetyPressure = "0.0000";
            P1MostRecent = "0.0000";
            P2MostRecent = "0.0000";
            RatioMostRecent = "0.0000";
            Temp1MostRecent = "0.00 °C";
            Temp2MostRecent = "0.00 °C";
            Temp3MostRecent = "0.00 °C";
            Temp4MostRecent = "0.00 °C";
            HeaterStirrerTempMostRecent = "0.00 °C";
            // Only the version string is computed here; everything else is fixed text.
            AppVersion = AnalyzerUtils.GetAppVersion();
        }

        /// <summary>
        /// Each command wraps an async method in an async lambda, so Execute returns at the first
        /// await while the dialog work continues.
        /// </summary>
        private void SetupCommandDelegates()
        {
            Startup = new DelegateCommand(async () => { await ShowLogin(); });
            Closing = new DelegateCommand<CancelEventArgs>(async x => { await OnClosingAsync(x); });
            Logout = new DelegateCommand(async () => { await OnLogout(); });
        }

        /// <summary>
        /// Raw P1 and P2 are converted with the calibration values on the calling thread, and only
        /// the formatting is dispatched. The ratio is P2/P1, or 0 when P1 is exactly 0, which
        /// avoids Infinity or NaN. For example, P1 = 2.5 and P2 = 1.0 gives "0.4000".
        /// </summary>
        private void MainDataReceiver_MeasurementDataReceived(object sender, MeasurementDataReceivedEventArgs e)
        {
            var p1 = AnalyzerUtils.GetPressure(e.MeasurementData.P1, PressureKey.P1, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo);
            var p2 = AnalyzerUtils.GetPressure(e.MeasurementData.P2, PressureKey.P2, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                P1MostRecent = GetPressureWithUnitsString(p1);
                P2MostRecent = GetPressureWithUnitsString(p2);
                RatioMostRecent = (p1 != 0 ? p2/p1 : 0).ToString("0.0000");
            });
        }

        /// <summary>
        /// The raw short sample is converted with the same calibration and system info as the
        /// measurement pressures, then shown with sign and unit.
        /// </summary>
        private void MainDataReceiver_SolventPumpSafetyReceived(object sender, short e)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                SolventPumpSafetyPressure = GetPressureWithUnitsString(AnalyzerUtils.GetSolventPumpSafetyPressure(e, hardwareService.HardwareInfo.CalibrationValues, hardwareService.SystemInfo));
            });
        }

        /// <summary>
        /// DeviceName selects which readout updates, and unmatched names are ignored. Temp1–Temp4
        /// are also stored as the last reading in HardwareInfo, while the stirrer temperature is
        /// only displayed. For example, 25.46 becomes "25.5 °C".
        /// </summary>
        private void DataReceiver_TemperatureDataReceived(object sender, TemperatureDataReceivedEventArgs e)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (e.TemperatureDto.DeviceName == "Temp1Monitor")
                {
                    hardwareService.HardwareInfo.LastTemp1Reading = e.TemperatureDto.Temperature;
                    Temp1MostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
                }
                else if (e.TemperatureDto.DeviceName == "Temp2Monitor")
                {
                    hardwareService.HardwareInfo.LastTemp2Reading = e.TemperatureDto.Temperature;
                    Temp2MostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
                }
                else if (e.TemperatureDto.DeviceName == "Temp3Monitor")
                {
                    hardwareService.HardwareInfo.LastTemp3Reading = e.TemperatureDto.Temperature;
                    Temp3MostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
                }
                else if (e.TemperatureDto.DeviceName == "Temp4Monitor")
                {
                    hardwareService.HardwareInfo.LastTemp4Reading = e.TemperatureDto.Temperature;
                    Temp4MostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
                }
                else if (e.TemperatureDto.DeviceName == "StirrerTempMonitor")
                {
                    HeaterStirrerTempMostRecent = e.TemperatureDto.Temperature.ToString("0.0") + " °C";
                }
            });
        }

        /// <summary>
        /// The two-section format always shows a sign and four decimals, followed by the unit from
        /// SystemInfo. Zero uses the first section, so it shows as "+0.0000" plus the unit, and
        /// 1.23456 shows as "+1.2346".
        /// </summary>
        private string GetPressureWithUnitsString(double pressure)
        {
            return $"{pressure:+0.0000;-0.0000} {hardwareService.SystemInfo.PressureUnit}";
        }

        /// <summary>
        /// When weighing starts, the prep tab is shown and selected at IV analyzer tab index 2.
        /// When it stops, the tab is hidden and the selection returns to index 0.
        /// </summary>
        private void OnSamplePrepStatusChanged(bool isStarted)
        {
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                if (isStarted)
                {
                    SamplePrepVisibility = Visibility.Visible;
                    SelectedIVAnalyzerTabIndex = 2;
                }
                else
                {
                    SamplePrepVisibility = Visibility.Collapsed;
                    SelectedIVAnalyzerTabIndex = 0;
                }
            }));
        }

        #endregion
    }
}
