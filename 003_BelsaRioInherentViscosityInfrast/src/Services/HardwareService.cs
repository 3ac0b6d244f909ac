/*
 * Sends commands to two controller boards, a main board and a stirrer board, and keeps the
 * service's view of their state. Every command goes through a sender chosen either by the
 * command's own DeviceType or by a DeviceType argument. Replies arrive as receiver events: a
 * board-number reply after connecting decides whether the connection is verified, and acks for the
 * injection valve commands update the cached valve position. A 10 s timer sends heartbeats to each
 * verified board. Changed user settings arrive through SetLocalUserSettingValue, which parses
 * them, caches them in HardwareInfo or SystemInfo and sends the matching commands, restarting
 * monitors that are already running.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    /// <summary>
    /// HardwareInfo and SystemInfo are the shared state here. The start and stop methods set
    /// HardwareInfo's sampling flags, and the setting handler and the idle and maintenance sampling
    /// methods read those flags to decide whether to restart, stop or leave a monitor alone.
    /// </summary>
    public class HardwareService : BaseService, IHardwareService
    {
        private readonly ICurrentUserProvider currentUserProvider;
        private readonly IUserSettingService userSettingService;
        /// <summary>
        /// Each board has its own sender and receiver. Commands go out through a sender, and
        /// replies come back through the receiver events subscribed in SetupEvents.
        /// </summary>
        private readonly IMainDataSender mainDataSender;
        private readonly IStirrerDataSender stirrerDataSender;
        private readonly IMainDataReceiver mainDataReceiver;
        private readonly IStirrerDataReceiver stirrerDataReceiver;
        private readonly IAutoSamplerVialPositionService autoSamplerVialPositionService;
        private readonly ILoggingService loggingService;
        /// <summary>
        /// Created and started in the constructor, stopped and restarted by Connect, and stopped
        /// only by a Disconnect of DeviceType.All.
        /// </summary>
        Timer systemHeartbeatTimer;
        /// <summary>
        /// Connect sets this flag for the main board, and only a board-number reply that passes the
        /// main-board check clears it. While it is false, board-number replies from the main
        /// receiver are ignored.
        /// </summary>
        private bool isVerifyingMainBoard;
        /// <summary>
        /// Connect sets this flag for the stirrer board, and it is cleared only when the stirrer
        /// board reports exactly DeviceType.Stirrer. While it is false, stirrer board-number
        /// replies are ignored.
        /// </summary>
        private bool isVerifyingStirrerBoard;

        /// <summary>
        /// Built in SetupProperties with every flag false, empty calibration and PID objects, and
        /// the injection valve at A. It holds what this service last commanded or saw confirmed.
        /// </summary>
        public HardwareInfo HardwareInfo { get; set; }
        /// <summary>
        /// Holds configured periods, enable flags, pressure unit and the Peltier/HTL choice.
        /// QueueCommand and many setting cases gate on its HasPeltier and HasHtl.
        /// </summary>
        public SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Raised only from the command-ack handler, after HardwareInfo's valve position has been
        /// changed. Subscribers therefore see the position the board acknowledged, not the one
        /// merely requested.
        /// </summary>
        public event EventHandler<InjectionValvePosition> ValveStateChanged;

        /// <summary>
        /// The fields are assigned before the setup calls because SetupProperties reads
        /// userSettingService. The heartbeat timer starts last and runs from construction on,
        /// though a tick sends nothing for a board whose sender is not connected and verified.
        /// </summary>
        public HardwareService(ICurrentUserProvider currentUserProvider, IMainDataReceiver mainDataReceiver, IStirrerDataReceiver stirrerDataReceiver,
            IMainDataSender mainDataSender, IStirrerDataSender stirrerDataSender, IUserSettingService userSettingService, IUserSettingNotifier userSettingNotifier, ILoggingService loggingService,
            IAutoSamplerVialPositionService autoSamplerVialPositionService) :
            base(mainDataSender, stirrerDataSender, userSettingService, userSettingNotifier)
        {
            this.currentUserProvider = currentUserProvider;
            this.userSettingService = userSettingService;
            this.mainDataSender = mainDataSender;
            this.stirrerDataSender = stirrerDataSender;
            this.mainDataReceiver = mainDataReceiver;
            this.stirrerDataReceiver = stirrerDataReceiver;
            this.autoSamplerVialPositionService = autoSamplerVialPositionService;
            this.loggingService = loggingService;
            SetupEvents();
            SetupProperties();
            SetupSystemTimers();
        }

        private void SetupSystemTimers()
        {
            // Every 10s send a heartbeat to the master board so that the master board does not time out and turn everything off.
            systemHeartbeatTimer = new Timer
            {
                // Interval in Ms
                Interval = 1000 * 10,
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread. With AutoReset left at
            // its default of true, it keeps firing every interval until Stop is called.
            systemHeartbeatTimer.Elapsed += SendSystemHeartbeat;
            
            // Started before any Connect, so ticks begin at construction. SendSystemHeartbeat
            // filters each tick by the verified state of each sender.
            systemHeartbeatTimer.Start();
        }

        /// <summary>
        /// Each handler is removed before it is added, so running this more than once still leaves
        /// one subscription per event and no handler runs twice for one event. Calibration, PID and
        /// autosampler-position replies are handled only from the main receiver; from the stirrer
        /// receiver only board numbers are handled.
        /// </summary>
        private void SetupEvents()
        {
            mainDataSender.Connected -= MainDataSender_Connected;
            mainDataSender.Connected += MainDataSender_Connected;

            stirrerDataSender.Connected -= StirrerDataSender_Connected;
            stirrerDataSender.Connected += StirrerDataSender_Connected;

            mainDataReceiver.CalibrationValuesReceived -= MainDataReceiver_CalibrationValuesReceived;
            mainDataReceiver.CalibrationValuesReceived += MainDataReceiver_CalibrationValuesReceived;

            mainDataReceiver.AutoSamplerPositionReceived -= MainDataReceiver_AutoSamplerPositionReceived;
            mainDataReceiver.AutoSamplerPositionReceived += MainDataReceiver_AutoSamplerPositionReceived;

            mainDataReceiver.PidConstantsReceived -= MainDataReceiver_PidConstantsReceived;
            mainDataReceiver.PidConstantsReceived += MainDataReceiver_PidConstantsReceived;

            mainDataReceiver.BoardNumberReceived -= MainDataReceiver_BoardNumberReceived;
            mainDataReceiver.BoardNumberReceived += MainDataReceiver_BoardNumberReceived;

            stirrerDataReceiver.BoardNumberReceived -= StirrerDataReceiver_BoardNumberReceived;
            stirrerDataReceiver.BoardNumberReceived += StirrerDataReceiver_BoardNumberReceived;

            mainDataSender.CommandAcked -= MainDataSender_CommandAcked;
            mainDataSender.CommandAcked += MainDataSender_CommandAcked;
        }

        /// <summary>
        /// The short is compared with the two injection valve command ids, and acks for any other
        /// command are ignored. The cached position changes only here, on the board's confirmation.
        /// For example, an ack carrying InjectionValveToPositionB's id sets B and raises
        /// ValveStateChanged once.
        /// </summary>
        private void MainDataSender_CommandAcked(object sender, short e)
        {
            if (Commands.InjectionValveToPositionA.CommandId == e)
            {
                HardwareInfo.InjectionValvePosition = InjectionValvePosition.A;
                OnValveStateChanged();
                return;
            }

            if (Commands.InjectionValveToPositionB.CommandId == e)
            {
                HardwareInfo.InjectionValvePosition = InjectionValvePosition.B;
                OnValveStateChanged();
            }
        }

        /// <summary>
        /// Queues a board-number request whenever the main sender reports a connection, and the
        /// reply drives verification in MainDataReceiver_BoardNumberReceived. Being async void, it
        /// does not make the raiser of the event wait for the request to be queued.
        /// </summary>
        private async void MainDataSender_Connected(object sender, System.EventArgs e)
        {
            await GetBoardNumber(DeviceType.Main);
        }

        /// <summary>
        /// Same as the main handler, for the stirrer sender; the reply is checked in
        /// StirrerDataReceiver_BoardNumberReceived.
        /// </summary>
        private async void StirrerDataSender_Connected(object sender, System.EventArgs e)
        {
            await GetBoardNumber(DeviceType.Stirrer);
        }

        /// <summary>
        /// Acts only while isVerifyingMainBoard is set. A reply equal to either stirrer type means
        /// the main sender has reached a stirrer board, so it reconnects with Connect(true) and the
        /// flag stays set for the next reply. Any other number is accepted. For example,
        /// (int)DeviceType.LegacyStirrer triggers a reconnect, while a number matching neither
        /// stirrer type is verified.
        /// </summary>
        private async void MainDataReceiver_BoardNumberReceived(object sender, int e)
        {
            if (isVerifyingMainBoard)
            {
                loggingService.LogInfo("Verifying connected to main board.", false);
                if (e == (int)DeviceType.Stirrer || e == (int)DeviceType.LegacyStirrer)
                {
                    await mainDataSender.Connect(true);
                }
                else
                {
                    loggingService.LogInfo("Success! Verified connection to main board.", false);
                    // The sender is told of the verified connection before the flag is cleared and
                    // before any follow-up command is queued.
                    mainDataSender.OnConnectedAndVerified();
                    isVerifyingMainBoard = false;
                    // After verification the board gets an immediate heartbeat, without waiting
                    // for the next tick. Then the injection valve is driven to A and board
                    // messages are turned off, in that order. HardwareInfo's valve position
                    // changes only when A's ack arrives.
                    await SendMainHeartbeat();
                    await InjectionValveToPositionA();
                    await DisableLogging(DeviceType.Main);
                }
            }
        }

        /// <summary>
        /// Stricter than the main-board check: only the exact DeviceType.Stirrer number is
        /// accepted, so a LegacyStirrer or main-board number makes the stirrer sender reconnect
        /// with Connect(true) and keeps the flag set. Unlike the main board, no valve command
        /// follows a successful check.
        /// </summary>
        private async void StirrerDataReceiver_BoardNumberReceived(object sender, int e)
        {
            if (isVerifyingStirrerBoard)
            {
                loggingService.LogInfo("Verifying connected to stirrer board.", false);
                if (e != (int)DeviceType.Stirrer)
                {
                    await stirrerDataSender.Connect(true);
                }
                else
                {
                    loggingService.LogInfo("Success! Verified connection to stirrer board.", false);
                    stirrerDataSender.OnConnectedAndVerified();
                    isVerifyingStirrerBoard = false;
                    await SendStirrerHeartbeat();
                    await DisableLogging(DeviceType.Stirrer);
                }
            }
        }

        /// <summary>
        /// With these defaults, StartAcquisition called without a period sends 0, and
        /// StartIdleSampling does nothing because idle sampling is disabled. The setting handler
        /// replaces most of these values as settings arrive.
        /// </summary>
        private void SetupProperties()
        {
            this.HardwareInfo = new HardwareInfo
            {
                HasSolventPumpBeenTurnedOn = false,
                HasPercentageWeightingStarted = false,
                IsMaintenanceSampling = false,
                IsTemperature1SamplingStarted = false,
                IsTemperature2SamplingStarted = false,
                IsTemperature3SamplingStarted = false,
                IsTemperature4SamplingStarted = false,
                IsIdleSamplingStarted = false,
                CalibrationValues = new CalibrationValues(),
                PidConstants = new PidConstants(),
                IsStirrerHeaterTempSamplingStarted = false,
                IsSolventPumpSafetySamplingStarted = false,
                IsSamplingStarted = false,
                LastSolventPumpOnSpeed = 0,
                InjectionValvePosition = InjectionValvePosition.A,
            };

            // PeltierHtl is the only value read from stored settings here; the others start at
            // zero, false or psi.
            this.SystemInfo = new SystemInfo
            {
                IdleSamplingPeriod = 0,
                IsIdleSamplingEnabled = false,
                PressureUnit = PressureUnit.psi,
                Temperature1SamplingPeriod = 0,
                IsTemperature1SamplingEnabled = false,
                Temperature2SamplingPeriod = 0,
                IsTemperature2SamplingEnabled = false,
                Temperature3SamplingPeriod = 0,
                IsTemperature3SamplingEnabled = false,
                Temperature4SamplingPeriod = 0,
                IsTemperature4SamplingEnabled = false,
                HeaterEnabled = false,
                PeltierEnabled = false,
                SolventPumpSafetySamplingPeriod = 0,
                IsSolventPumpSafetySamplingEnabled = false,
                AcquisitionSamplingPeriod = 0,
                IsStirrerHeaterTempSamplingEnabled = false,
                StirrerHeaterEnabled = false,
                StirrerHeaterTempSamplingPeriod = 0,
                PeltierMode = 0,
                PeltierHtl = userSettingService.GetPeltierOrHtlSetting(),
            };
        }

        /// <summary>
        /// Both connects are started before either is awaited, so with DeviceType.All the two
        /// boards connect at the same time. Each verifying flag is raised right after its connect
        /// call returns its task. A type other than Main, Stirrer or All leaves both tasks already
        /// completed and only restarts the timer.
        /// </summary>
        public async Task Connect(DeviceType deviceType)
        {
            Task masterConnectTask = Task.CompletedTask;
            Task stirrerConnectTask = Task.CompletedTask;
            if (deviceType == DeviceType.Main || deviceType == DeviceType.All)
            {
                masterConnectTask = mainDataSender.Connect(false);
                isVerifyingMainBoard = true;
            }

            if (deviceType == DeviceType.Stirrer || deviceType == DeviceType.All)
            {
                stirrerConnectTask = stirrerDataSender.Connect(false);
                isVerifyingStirrerBoard = true;
            }

            await Task.WhenAll(masterConnectTask, stirrerConnectTask);
            // Stop followed by Start restarts the 10 s countdown, so the next timed heartbeat
            // comes a full interval after connecting.
            systemHeartbeatTimer.Stop();
            systemHeartbeatTimer.Start();
        }

        /// <summary>
        /// The stirrer board is dropped first, with no shutdown commands. The main board instead
        /// cancels its current operation, gets the shutdown commands from PreHardwareDisconnect
        /// while its link is still up, and only then disconnects.
        /// </summary>
        public async Task Disconnect(DeviceType deviceType)
        {
            // Only a full disconnect stops the heartbeat. Disconnecting one board leaves the timer
            // running, and each tick keeps checking both senders' verified state.
            if (deviceType == DeviceType.All)
            {
                systemHeartbeatTimer.Stop();
            }

            if (deviceType == DeviceType.Stirrer || deviceType == DeviceType.All)
            {
                stirrerDataSender.Disconnect();
                loggingService.LogInfo("Disconnected heater stirrer board.", false);
            }

            if (deviceType == DeviceType.Main || deviceType == DeviceType.All)
            {
                mainDataSender.CancelOperation();
                // The order is needed: cancel, queue the shutdown commands while connected, then
                // disconnect. Disconnecting first would leave nothing to carry them.
                await PreHardwareDisconnect();
                mainDataSender.Disconnect();
                loggingService.LogInfo("Disconnected main board.", false);
            }
        }

        /// <summary>
        /// Sends nothing unless the main sender is connected and verified. The purge valve close
        /// waits for completion and for an empty queue; after it, the autosampler queue and both
        /// syringe queues are cleared without waiting.
        /// </summary>
        private async Task PreHardwareDisconnect()
        {
            if (mainDataSender.IsConnectedAndVerified)
            {
                await ClosePurgeSolenoidValve(true, true);
                loggingService.LogInfo("Closed purge valve.", false);
                await AutoSamplerClearQueue();
                // The syringe device goes out as the enum's integer value written as text,
                // matching the string-based SyringeClearQueue.
                await SyringeClearQueue(((int)SyringeDevice.Injection).ToString());
                await SyringeClearQueue(((int)SyringeDevice.SamplePrep).ToString());
            }
        }

        /// <summary>
        /// Refuses a Peltier command on a system set up for HTL, and an HTL command on a system set
        /// up for Peltier, with an error log and no exception. The check is in this parameterless
        /// overload only; commands sent with parameters go straight to routing without it.
        /// </summary>
        public async Task QueueCommand(EmbeddedCommand command, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            if (SystemInfo.HasHtl && Commands.IsPeltierCmd(command.CommandId))
            {
                loggingService.LogError("Tried to run a Peltier command when system is setup for HTL.", false);
                return;
            }
            else if (SystemInfo.HasPeltier && Commands.IsHtlCmd(command.CommandId))
            {
                loggingService.LogError("Tried to run a HTL command when system is setup for Peltier.", false);
                return;
            }

            // The cast selects the array overload explicitly. What is passed on is a null
            // parameter array, not an empty one.
            await QueueCommand(command, (object[])null, waitForCompletion, shouldWaitUntilQueueEmpty);
        }

        /// <summary>
        /// Wraps the single value in a one-element array, so a null value becomes an array holding
        /// null rather than a null array.
        /// </summary>
        public async Task QueueCommand(EmbeddedCommand command, object parameter, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            await QueueCommand(command, new object[] { parameter }, waitForCompletion, shouldWaitUntilQueueEmpty);
        }

        /// <summary>
        /// Routes by the command's own DeviceType. Main goes to the main sender, Stirrer to the
        /// stirrer sender, and All to both, with the main send awaited before the stirrer send
        /// starts. A command whose DeviceType is none of these three is dropped without a log.
        /// </summary>
        public async Task QueueCommand(EmbeddedCommand command, object[] parameters, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            if (command.DeviceType == DeviceType.Main || command.DeviceType == DeviceType.All)
            {
                await mainDataSender.QueueCommand(command, waitForCompletion, shouldWaitUntilQueueEmpty, parameters);
            }

            if (command.DeviceType == DeviceType.Stirrer || command.DeviceType == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(command, waitForCompletion, shouldWaitUntilQueueEmpty, parameters);
            }
        }

        /// <summary>
        /// Picks the sender from the argument rather than from the command's own DeviceType, so one
        /// reset command can reach either board; the Peltier/HTL check is not involved.
        /// GetCalibrationValues, the logging methods, GetPidConstants and the memory and
        /// board-number methods route the same way.
        /// </summary>
        public async Task ResetDevice(DeviceType deviceType)
        {
            if (deviceType == DeviceType.Main || deviceType == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.ResetDevice);
            }

            if (deviceType == DeviceType.Stirrer || deviceType == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.ResetDevice);
            }
        }

        /// <summary>
        /// Timer handler. Each board gets a heartbeat only while its sender reports a verified
        /// connection, so ticks before verification send nothing. Being async void, it does not
        /// return send errors to the timer.
        /// </summary>
        private async void SendSystemHeartbeat(object sender, ElapsedEventArgs e)
        {
            if (mainDataSender.IsConnectedAndVerified)
            {
                await SendMainHeartbeat();
            }

            if (stirrerDataSender.IsConnectedAndVerified)
            {
                await SendStirrerHeartbeat();
            }
        }

        /// <summary>
        /// Also called straight after the main board is verified, so the first heartbeat does not
        /// wait for a tick.
        /// </summary>
        private async Task SendMainHeartbeat()
        {
            await mainDataSender.QueueCommand(Commands.SystemHeartbeat);
        }

        /// <summary>
        /// Also called straight after the stirrer board is verified.
        /// </summary>
        private async Task SendStirrerHeartbeat()
        {
            await stirrerDataSender.QueueCommand(Commands.SystemHeartbeat);
        }

        /// <summary>
        /// Does nothing unless idle sampling is enabled. The started flag is set after
        /// StartAcquisition because StartAcquisition clears it, and setting it before would lose
        /// it. The idle period goes through the same ×1000 conversion: an idle period of 5 is sent
        /// as 5000.
        /// </summary>
        public async Task StartIdleSampling()
        {
            if (this.SystemInfo.IsIdleSamplingEnabled)
            {
                await StartAcquisition(SystemInfo.IdleSamplingPeriod);
                HardwareInfo.IsIdleSamplingStarted = true;
            }
        }

        /// <summary>
        /// Stops only when idle sampling is running. A normal or maintenance acquisition, which
        /// cleared the idle flag when it started, is left alone. When it does stop, StopAcquisition
        /// clears every sampling flag.
        /// </summary>
        public async Task StopIdleSampling()
        {
            if (HardwareInfo.IsIdleSamplingStarted)
            {
                await StopAcquisition();
            }
        }


        // Tempreature
        public async Task SetTemperature1Offset(double tempOffset)
        {
            // Each calibration setter sends its value as the command's only parameter through the
            // one-object overload. The setting handler calls them after updating the cached
            // CalibrationValues.
            await QueueCommand(Commands.SetTemperature1Offset, tempOffset);
        }

        public async Task SetTemperature1Gain(double tempGain)
        {
            await QueueCommand(Commands.SetTemperature1Gain, tempGain);
        }

        public async Task SetTemperature2Offset(double tempOffset)
        {
            await QueueCommand(Commands.SetTemperature2Offset, tempOffset);
        }

        public async Task SetTemperature2Gain(double tempGain)
        {
            await QueueCommand(Commands.SetTemperature2Gain, tempGain);
        }

        public async Task SetTemperature3Offset(double tempOffset)
        {
            await QueueCommand(Commands.SetTemperature3Offset, tempOffset);
        }

        public async Task SetTemperature3Gain(double tempGain)
        {
            await QueueCommand(Commands.SetTemperature3Gain, tempGain);
        }

        //Cooler Temp
        public async Task SetTemperature4Offset(double tempOffset)
        {
            // Temperature 4 uses the same single-parameter path as sensors 1 to 3.
            await QueueCommand(Commands.SetTemperature4Offset, tempOffset);
        }

        public async Task SetTemperature4Gain(double tempGain)
        {
            await QueueCommand(Commands.SetTemperature4Gain, tempGain);
        }

        // Pressure
        public async Task SetPressure1Offset(double presOffset)
        {
            // The pressure offsets and gains follow the same pattern, called from the Pressure
            // cases of the setting handler.
            await QueueCommand(Commands.SetPressure1Offset, presOffset);
        }

        public async Task SetPressure1Gain(double presGain)
        {
            await QueueCommand(Commands.SetPressure1Gain, presGain);
        }

        public async Task SetPressure2Offset(double presOffset)
        {
            await QueueCommand(Commands.SetPressure2Offset, presOffset);
        }

        public async Task SetPressure2Gain(double presGain)
        {
            await QueueCommand(Commands.SetPressure2Gain, presGain);
        }

        /// <summary>
        /// The main board's reply is handled by MainDataReceiver_CalibrationValuesReceived, which
        /// only logs it.
        /// </summary>
        public async Task GetCalibrationValues(DeviceType deviceType)
        {
            if (deviceType == DeviceType.Main || deviceType == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.GetCalibrationValues);
            }

            if (deviceType == DeviceType.Stirrer || deviceType == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.GetCalibrationValues);
            }
        }

        /// <summary>
        /// Sends the cached HardwareInfo.LogLevel as the enable command's integer parameter. A
        /// LogLevel setting change therefore reaches a board only the next time this method runs.
        /// </summary>
        public async Task EnableLogging(DeviceType device)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.EnableMessages, false, false, (int)this.HardwareInfo.LogLevel);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.EnableMessages, false, false, (int)this.HardwareInfo.LogLevel);
            }
        }

        /// <summary>
        /// Runs for each board right after verification, so boards start with messages off until
        /// EnableLogging turns them on.
        /// </summary>
        public async Task DisableLogging(DeviceType device)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.DisableMessages);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.DisableMessages);
            }
        }

        /// <summary>
        /// The flags are updated before the command is queued. With no period, the stored
        /// AcquisitionSamplingPeriod is used, which starts at 0. No stop is sent first, so a
        /// running acquisition just receives a new start.
        /// </summary>
        public async Task StartAcquisition(double? samplingPeriod = null, bool isMaintenanceSampling = false)
        {
            this.HardwareInfo.IsSamplingStarted = true;
            this.HardwareInfo.IsIdleSamplingStarted = false;
            HardwareInfo.IsMaintenanceSampling = isMaintenanceSampling;
            if (!samplingPeriod.HasValue)
            {
                samplingPeriod = SystemInfo.AcquisitionSamplingPeriod;
            }
            // The period is multiplied by 1000 and rounded to a whole number before sending. For
            // example, 0.25 becomes 250 and 0.1234 becomes 123.4, rounded to 123.
            await QueueCommand(Commands.StartPressureMonitor, (int)Math.Round((samplingPeriod.Value * 1000), 0));
        }

        /// <summary>
        /// Acts only while maintenance sampling is running; otherwise the new period is ignored.
        /// The stop clears the maintenance flag, and the start passes isMaintenanceSampling true to
        /// set it again.
        /// </summary>
        public async Task ReStartMaintenanceAcquisition(double samplePeriod)
        {
            if (HardwareInfo.IsMaintenanceSampling)
            {
                await StopAcquisition();
                await StartAcquisition(samplePeriod, true);
            }
        }

        /// <summary>
        /// Clears all three sampling flags, whatever mode was running, before the stop command is
        /// queued.
        /// </summary>
        public async Task StopAcquisition()
        {
            this.HardwareInfo.IsSamplingStarted = false;
            this.HardwareInfo.IsIdleSamplingStarted = false;
            HardwareInfo.IsMaintenanceSampling = false;
            await QueueCommand(Commands.StopPressureMonitor);
        }

        /// <summary>
        /// Falls back to idle sampling after stopping. If idle sampling is disabled, the board is
        /// left with no acquisition running.
        /// </summary>
        public async Task PauseMaintenanceSampling()
        {
            await StopAcquisition();
            await StartIdleSampling();
        }

        // Syringe
        public async Task GetSyringePosition(string device)
        {
            // The device is a text identifier sent as the command's only parameter. No receiver
            // event for syringe replies is subscribed here.
            await QueueCommand(Commands.GetSyringePosition, device);
        }

        public async Task GetSyringeErrorCode(string device)
        {
            await QueueCommand(Commands.GetSyringeErrorCode, device);
        }

        /// <summary>
        /// Parameters are sent as device, speed, volume, which is not this method's own argument
        /// order, and the call waits for completion.
        /// </summary>
        public async Task SyringePull(string device, double volume, int speed)
        {
            await QueueCommand(Commands.SyringePull, new object[] { device, speed, volume }, true);
        }

        /// <summary>
        /// Waits for completion; the parameters are device then speed.
        /// </summary>
        public async Task MoveSyringeToBottom(string device, int speed)
        {
            await QueueCommand(Commands.SyringeToBottom, new object[] { device, speed }, true);
        }

        public async Task MoveSyringeToTop(string device, int speed)
        {
            await QueueCommand(Commands.SyringeToTop, new object[] { device, speed }, true);
        }

        /// <summary>
        /// Here position comes before speed, unlike pull and push, where speed comes before volume.
        /// </summary>
        public async Task MoveSyringeToPosition(string device, int position, int speed)
        {
            await QueueCommand(Commands.SyringeToPosition, new object[] { device, position, speed }, true);
        }

        /// <summary>
        /// Both InitializeSyringe overloads send the same setup command and wait for completion;
        /// they differ only in whether the device goes out as text or as an integer.
        /// </summary>
        public async Task InitializeSyringe(string device)
        {
            await QueueCommand(Commands.SyringePumpSetup, device, true);
        }

        public async Task InitializeSyringe(SyringeDevice device)
        {
            // The syringe device to move is passed in as an int, not a string
            await QueueCommand(Commands.SyringePumpSetup, (int)device, true);
        }

        /// <summary>
        /// Same parameter order as SyringePull: device, speed, volume.
        /// </summary>
        public async Task SyringePush(string device, double volume, int speed)
        {
            await QueueCommand(Commands.SyringePush, new object[] { device, speed, volume }, true);
        }

        /// <summary>
        /// Does not wait for completion. PreHardwareDisconnect calls it with the device number as
        /// text.
        /// </summary>
        public async Task SyringeClearQueue(string device)
        {
            await QueueCommand(Commands.SyringeClearQueue, device);
        }

        /// <summary>
        /// The three valve moves and SetValveSpeed each send only the device text and do not wait.
        /// </summary>
        public async Task MoveValveToInput(string device)
        {
            await QueueCommand(Commands.SetValveToInput, device);
        }

        public async Task MoveValveToOutput(string device)
        {
            await QueueCommand(Commands.SetValveToOutput, device);
        }

        public async Task MoveValveToWaste(string device)
        {
            await QueueCommand(Commands.SetValveToWaste, device);
        }

        public async Task SetValveSpeed(string device)
        {
            await QueueCommand(Commands.SetValveSpeed, device);
        }

        // Temperature Monitoring
        // Cell is the same as temperature 1
        public async Task StartTemperature1Monitor()
        {
            // The started flag is set before queuing so that a later change to the period through
            // SetLocalUserSettingValue sends a new start with that period. The value sent is
            // SystemInfo's Temperature1SamplingPeriodInMs.
            this.HardwareInfo.IsTemperature1SamplingStarted = true;
            await QueueCommand(Commands.StartTemperature1Monitor, SystemInfo.Temperature1SamplingPeriodInMs);
        }

        // Mixing Tank Top is the same as temperature 2
        public async Task StartTemperature2Monitor()
        {
            // Same flag-then-queue pattern as temperature 1, with the temperature 2 period.
            this.HardwareInfo.IsTemperature2SamplingStarted = true;
            await QueueCommand(Commands.StartTemperature2Monitor, SystemInfo.Temperature2SamplingPeriodInMs);
        }

        // This is used for the ambient monitor
        public async Task StartTemperature3Monitor()
        {
            // Same pattern, with the temperature 3 period.
            this.HardwareInfo.IsTemperature3SamplingStarted = true;
            await QueueCommand(Commands.StartTemperature3Monitor, SystemInfo.Temperature3SamplingPeriodInMs);
        }

        // Peltier Cooler's Temperature
        public async Task StartTemperature4Monitor()
        {
            // Same pattern, with the temperature 4 period.
            this.HardwareInfo.IsTemperature4SamplingStarted = true;
            await QueueCommand(Commands.StartTemperature4Monitor, SystemInfo.Temperature4SamplingPeriodInMs);
        }

        public async Task StopTemperature1Monitor()
        {
            // With the flag cleared, later period changes no longer restart this monitor.
            this.HardwareInfo.IsTemperature1SamplingStarted = false;
            await QueueCommand(Commands.StopTemperature1Monitor);
        }

        public async Task StopTemperature2Monitor()
        {
            this.HardwareInfo.IsTemperature2SamplingStarted = false;
            await QueueCommand(Commands.StopTemperature2Monitor);
        }

        public async Task StopTemperature3Monitor()
        {
            this.HardwareInfo.IsTemperature3SamplingStarted = false;
            await QueueCommand(Commands.StopTemperature3Monitor);
        }

        public async Task StopTemperature4Monitor()
        {
            this.HardwareInfo.IsTemperature4SamplingStarted = false;
            await QueueCommand(Commands.StopTemperature4Monitor);
        }

        /// <summary>
        /// Records that the pump is on and the speed used, then sends the start. StopSolventPump
        /// clears only the on flag, so LastSolventPumpOnSpeed keeps the last speed.
        /// </summary>
        public async Task StartSolventPump(double speed)
        {
           this.HardwareInfo.HasSolventPumpBeenTurnedOn = true;
           this.HardwareInfo.LastSolventPumpOnSpeed = speed;
           await QueueCommand(Commands.StartSolventPump, speed);
        }

        public async Task StopSolventPump()
        {
            this.HardwareInfo.HasSolventPumpBeenTurnedOn = false;
            await QueueCommand(Commands.StopSolventPump);
        }

        /// <summary>
        /// Does not wait for completion.
        /// </summary>
        public async Task  OpenPurgeSolenoidValve()
        {
            await QueueCommand(Commands.OpenPurgeSolenoidValve);
        }

        /// <summary>
        /// The two flags pass through to the bool overload of QueueCommand. PreHardwareDisconnect
        /// sets both to true so the valve is closed before the queues are cleared.
        /// </summary>
        public async Task  ClosePurgeSolenoidValve(bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            await QueueCommand(Commands.ClosePurgeSolenoidValve, waitForCompletion, shouldWaitUntilQueueEmpty);
        }

        /// <summary>
        /// Passes the cached position. The null-conditional call skips raising the event when
        /// nobody has subscribed.
        /// </summary>
        private void OnValveStateChanged()
        {
            ValveStateChanged?.Invoke(this, HardwareInfo.InjectionValvePosition);
        }

        /// <summary>
        /// Queuing does not change HardwareInfo.InjectionValvePosition; that waits for the board's
        /// ack in MainDataSender_CommandAcked.
        /// </summary>
        public async Task InjectionValveToPositionA()
        {
            await QueueCommand(Commands.InjectionValveToPositionA);
        }

        public async Task InjectionValveToPositionB()
        {
            await QueueCommand(Commands.InjectionValveToPositionB);
        }

        /// <summary>
        /// Decides from the last acknowledged position: any value other than A goes to A, and A
        /// goes to B. Two toggles sent before the first ack both read the same cached position and
        /// send the same command.
        /// </summary>
        public async Task ToggleInjectionValve()
        {
            if (HardwareInfo.InjectionValvePosition != InjectionValvePosition.A)
            {
                await InjectionValveToPositionA();
            }
            else
            {
                await InjectionValveToPositionB();
            }
        }

        /// <summary>
        /// The backflush valve position is not cached and raises no event, unlike the injection
        /// valve.
        /// </summary>
        public async Task BackflushValveToRun()
        {
            await QueueCommand(Commands.BackflushValveToRun);
        }

        public async Task BackflushValveToBackflush()
        {
           await QueueCommand(Commands.BackflushValveToBackflush);
        }

        // Balance
        public async Task TareBalance()
        {
            // The literal true binds to the bool waitForCompletion overload rather than the
            // one-object overload, because bool needs no boxing conversion. So tare, zero and both
            // weight reads wait for completion and carry no parameters.
            await QueueCommand(Commands.TareBalance, true);
        }

        public async Task ZeroBalance()
        {
           await QueueCommand(Commands.ZeroBalance, true);
        }

        public async Task GetStableWeight()
        {
           await QueueCommand(Commands.GetStableWeight, true);
        }

        public async Task GetWeightImmediately()
        {
           await QueueCommand(Commands.GetWeightImmediately, true);
        }

        /// <summary>
        /// The flag is set before the start is queued, the same order as the other start methods.
        /// </summary>
        public async Task StartPercentWeighting()
        {
            HardwareInfo.HasPercentageWeightingStarted = true;
            await QueueCommand(Commands.StartPercentWeighting);
        }

        /// <summary>
        /// Clears the flag before the stop is queued.
        /// </summary>
        public async Task StopPercentWeighting()
        {
            HardwareInfo.HasPercentageWeightingStarted = false;
            await QueueCommand(Commands.StopPercentWeighting);
        }

        /// <summary>
        /// Waits for completion, like tare and zero.
        /// </summary>
        public async Task ResetBalance()
        {
            await QueueCommand(Commands.ResetBalance, true);
        }

        /// <summary>
        /// Also waits for completion, through the same bool overload.
        /// </summary>
        public async Task ResetAutoSampler()
        {
            await QueueCommand(Commands.ResetAutoSampler, true);
        }

        /// <summary>
        /// Sends X, Y and speed in that order. The caller decides whether to wait.
        /// </summary>
        public async Task MoveAutoSamplerXYPosition(int xPosition, int yPosition, int speed, bool shouldWaitForCompletion = false)
        {
            await QueueCommand(Commands.MoveAutoSamplerXY, new object[] { xPosition, yPosition, speed }, shouldWaitForCompletion);
        }

        public async Task MoveAutoSamplerXPosition(int position, int speed, bool shouldWaitForCompletion = false)
        {
            await QueueCommand(Commands.MoveAutoSamplerX, new object[] { position, speed }, shouldWaitForCompletion);
        }

        public async Task MoveAutoSamplerYPosition(int position, int speed, bool shouldWaitForCompletion = false)
        {
            await QueueCommand(Commands.MoveAutoSamplerY, new object[] { position, speed }, shouldWaitForCompletion);
        }

        /// <summary>
        /// Every higher-level autosampler move uses this method to raise or lower the needle.
        /// </summary>
        public async Task MoveAutoSamplerZPosition(int position, int speed, bool shouldWaitForCompletion = false)
        {
            await QueueCommand(Commands.MoveAutoSamplerZ, new object[] { position, speed }, shouldWaitForCompletion);
        }

        /// <summary>
        /// The autosampler version, error and position requests carry no parameters and do not
        /// wait. Only the position reply has a handler here, and that handler logs it.
        /// </summary>
        public async Task GetAutoSamplerVersion()
        {
            await QueueCommand(Commands.GetAutoSamplerVersion);
        }

        public async Task GetAutoSamplerErrorCode()
        {
            await QueueCommand(Commands.GetAutoSamplerError);
        }

        public async Task GetAutoSamplerPosition()
        {
            await QueueCommand(Commands.GetAutoSamplerPosition);
        }

        public async Task AutoSamplerClearQueue()
        {
            await QueueCommand(Commands.AutoSamplerClearQueue);
        }

        /// <summary>
        /// The heater setters each send a single value through the one-object overload. The setting
        /// handler calls them with values parsed from settings.
        /// </summary>
        public async Task SetHeaterSystemVoltage(int voltage)
        {
            await QueueCommand(Commands.SetHeaterSystemVoltage, voltage);
        }

        public async Task SetHeaterDutyCycle(int dutyCycle)
        {
            await QueueCommand(Commands.SetHeaterDutyCycle, dutyCycle);
        }

        public async Task SetHeaterKp(double kp)
        {
            await QueueCommand(Commands.SetHeaterKp, kp);
        }

        public async Task SetHeaterKi(double ki)
        {
            await QueueCommand(Commands.SetHeaterKi, ki);
        }

        public async Task SetHeaterKd(double kd)
        {
            await QueueCommand(Commands.SetHeaterKd, kd);
        }

        /// <summary>
        /// Goes through the one-parameter overload, which skips the Peltier/HTL check. The setting
        /// handler gates these calls on SystemInfo.HasPeltier instead.
        /// </summary>
        public async Task SetPeltierKp(double kp)
        {
            await QueueCommand(Commands.SetPeltierKp, kp);
        }

        public async Task SetPeltierKi(double ki)
        {
            await QueueCommand(Commands.SetPeltierKi, ki);
        }

        public async Task SetPeltierKd(double kd)
        {
            await QueueCommand(Commands.SetPeltierKd, kd);
        }

        /// <summary>
        /// The main board's reply is handled by MainDataReceiver_PidConstantsReceived, which only
        /// logs it.
        /// </summary>
        public async Task GetPidConstants(DeviceType deviceType)
        {
            if (deviceType == DeviceType.Main || deviceType == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.GetPidConstants);
            }

            if (deviceType == DeviceType.Stirrer || deviceType == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.GetPidConstants);
            }
        }

        /// <summary>
        /// If no HeaterSetPoint setting can be read, the heater is still started, without a
        /// setpoint being sent first.
        /// </summary>
        public async Task HeaterStart()
        {
            if (userSettingService.TryGetValue(UserSettingKey.HeaterSetPoint, out double setPoint))
            {
                // Send the setpoint before turning on the heater so that overshoot does not happen
                await SetHeaterSetPoint(setPoint);
            }
            await QueueCommand(Commands.HeaterStart);
        }

        public async Task HeaterStop()
        {
            await QueueCommand(Commands.HeaterStop);
        }

        public async Task SetHeaterSetPoint(double setPoint)
        {
            await QueueCommand(Commands.SetHeaterSetPoint, setPoint);
        }

        public async Task SetMaximumAcceptableTempDiff(double maximumAcceptableTempDiff)
        {
            await QueueCommand(Commands.SetMaximumAcceptableTempDiff, maximumAcceptableTempDiff);
        }

        /// <summary>
        /// The order is setpoint, then mode, then start.
        /// </summary>
        public async Task PeltierStart()
        {
            if (userSettingService.TryGetValue(UserSettingKey.PeltierSetPoint, out double setPoint))
            {
                // Send the setpoint before turning on the Peltier so that overshoot does not happen
                await SetPeltierSetPoint(setPoint);
            }

            // The stored PeltierMode is used only when the current user is a superuser and the
            // setting can be read. No user, any other user, or a missing setting sends mode 0. For
            // example, a non-superuser with a stored mode of 2 still starts in mode 0.
            User currentUser = currentUserProvider.GetCurrentUser();
            if (currentUser != null && currentUser.IsSuperuser && userSettingService.TryGetValue(UserSettingKey.PeltierMode, out int mode))
            {
                await SetPeltierMode(mode);
            }
            else
            {
                await SetPeltierMode(0);
            }

            // The start command has no parameters, so it passes the Peltier/HTL check and is
            // refused on an HTL system.
            await QueueCommand(Commands.PeltierStart);
        }

        public async Task PeltierStop()
        {
            await QueueCommand(Commands.PeltierStop);
        }

        public async Task SetPeltierSetPoint(double setPoint)
        {
            await QueueCommand(Commands.SetPeltierSetPoint, setPoint);
        }

        public async Task SetPeltierMode(int mode)
        {
            await QueueCommand(Commands.SetPeltierMode, mode);
        }

        /// <summary>
        /// A null sample, or a sample with no AutoSamplerPosition, falls back to vial position 1
        /// from the vial position service.
        /// </summary>
        public async Task MoveAutoSamplerToCurrentSample(Sample sample, bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            // Default to one if no sample
            AutoSamplerPosition position = sample?.AutoSamplerPosition ?? autoSamplerVialPositionService.GetAutoSamplerPosition(1);

            // The error is logged only when the fallback lookup also gives null. If any of the
            // three settings is missing, nothing moves and nothing is logged. The Z move to
            // needle-up is queued before the XY move.
            if (position != null)
            {
                if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleUpPosition, out int zTopPosition) &&
                    userSettingService.TryGetValue(UserSettingKey.AutoSamplerXYSpeeds, out int xySpeed) &&
                    userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
                {
                    await MoveAutoSamplerZPosition(zTopPosition, zSpeed, shouldWaitForCompletion);
                    await MoveAutoSamplerXYPosition(position.X, position.Y, xySpeed, shouldWaitForCompletion);
                }
            }
            else
            {
                loggingService.LogError("Autosampler position missing for current sample", true);
            }
        }

        /// <summary>
        /// Queues three moves in order: needle up, XY over the wash position, then needle down to
        /// the wash depth. All six settings must be readable; if any is missing, no move is queued
        /// and nothing is logged.
        /// </summary>
        public async Task MoveAutoSamplerToWash(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleUpPosition, out int zTopPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerWashNeedleXPosition, out int washXPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerWashNeedleYPosition, out int washYPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerWashNeedleDownPosition, out int washZPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerXYSpeeds, out int xySpeed) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
            {
                await MoveAutoSamplerZPosition(zTopPosition, zSpeed, shouldWaitForCompletion);
                await MoveAutoSamplerXYPosition(washXPosition, washYPosition, xySpeed, shouldWaitForCompletion);
                await MoveAutoSamplerZPosition(washZPosition, zSpeed, shouldWaitForCompletion);
            }
        }

        /// <summary>
        /// The position row's Id, the value of a method step's "Auto Sampler Position" option,
        /// comes in as text. Text that is not an integer and ids with no known position are both
        /// logged as errors, with the given text included.
        /// </summary>
        public async Task MoveAutoSamplerToVial(string position, bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            // int.TryParse with default styles accepts surrounding whitespace and a leading sign,
            // so " 12" selects position 12.
            if (int.TryParse(position, out int intPosition))
            {
                // Fetches the full position list on every call and takes the first entry whose Id
                // matches. List.Find returns null when none does, which leads to the 'does not
                // exist' log.
                AutoSamplerPosition pos = (await autoSamplerVialPositionService.GetAutoSamplerPositions()).Find(x => x.Id == intPosition);

                if (pos != null)
                {
                    if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleUpPosition, out int zTopPosition) &&
                        userSettingService.TryGetValue(UserSettingKey.AutoSamplerXYSpeeds, out int xySpeed) &&
                        userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
                    {
                        await MoveAutoSamplerZPosition(zTopPosition, zSpeed, shouldWaitForCompletion);
                        await MoveAutoSamplerXYPosition(pos.X, pos.Y, xySpeed, shouldWaitForCompletion);
                    }
                }
                else
                {
                    loggingService.LogError("Auto sampler position " + position + " does not exist", true);
                }

            }
            else
            {
                loggingService.LogError("Auto sampler position " + position + " could not be converted", true);
            }
        }

        /// <summary>
        /// Same needle-up-then-XY sequence as the string overload, without the lookup. It also
        /// moves nothing when a setting is missing.
        /// </summary>
        public async Task MoveAutoSamplerToVial(AutoSamplerPosition position, bool shouldWaitForCompletion = false)
        {
            if (position != null)
            {
                if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleUpPosition, out int zTopPosition) &&
                    userSettingService.TryGetValue(UserSettingKey.AutoSamplerXYSpeeds, out int xySpeed) &&
                    userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
                {
                    await MoveAutoSamplerZPosition(zTopPosition, zSpeed, shouldWaitForCompletion);
                    await MoveAutoSamplerXYPosition(position.X, position.Y, xySpeed, shouldWaitForCompletion);
                }
            }
            else
            {
                loggingService.LogError($"Auto sampler position {position} cannot be null", true);
            }
        }

        /// <summary>
        /// Needs only the up position and the Z speed, and returns silently if either is missing.
        /// </summary>
        public async Task AutoSamplerNeedleUp(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleUpPosition, out int zTopPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
            {
                await MoveAutoSamplerZPosition(zTopPosition, zSpeed, shouldWaitForCompletion);
            }
        }

        /// <summary>
        /// Lowers to AutoSamplerNeedleDownPosition, not the wash depth used by
        /// MoveAutoSamplerToWash.
        /// </summary>
        public async Task AutoSamplerNeedleDown(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false)
        {
            if (userSettingService.TryGetValue(UserSettingKey.AutoSamplerNeedleDownPosition, out int zVialPosition) &&
                userSettingService.TryGetValue(UserSettingKey.AutoSamplerZSpeeds, out int zSpeed))
            {
                await MoveAutoSamplerZPosition(zVialPosition, zSpeed, shouldWaitForCompletion);
            }
        }

        /// <summary>
        /// Routes by the argument; with All, the main board is queued and awaited first.
        /// </summary>
        public async Task GetMemoryUsage(DeviceType device)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.GetMemoryUsage);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.GetMemoryUsage);
            }
        }

        /// <summary>
        /// The command has no parameters, so the same command sent twice flips the periodic
        /// messages back.
        /// </summary>
        public async Task TogglePeriodicMemoryMessages(DeviceType device)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.TogglePeriodicMemoryMessages);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.TogglePeriodicMemoryMessages);
            }
        }

        /// <summary>
        /// Called from both Connected handlers; the reply to it decides verification while a
        /// verifying flag is set.
        /// </summary>
        public async Task GetBoardNumber(DeviceType device)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.GetBoardNumber);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.GetBoardNumber);
            }
        }

        /// <summary>
        /// Sends the number as the command's integer parameter with no wait. Verification is not
        /// repeated afterwards.
        /// </summary>
        public async Task SetBoardNumber(DeviceType device, int boardNumber)
        {
            if (device == DeviceType.Main || device == DeviceType.All)
            {
                await mainDataSender.QueueCommand(Commands.SetBoardNumber, false, false, boardNumber);
            }

            if (device == DeviceType.Stirrer || device == DeviceType.All)
            {
                await stirrerDataSender.QueueCommand(Commands.SetBoardNumber, false, false, boardNumber);
            }
        }

        /// <summary>
        /// Logs each received value as one entry. HardwareInfo.CalibrationValues is not updated
        /// from the reply, so the cache holds only values applied through SetLocalUserSettingValue.
        /// </summary>
        private void MainDataReceiver_CalibrationValuesReceived(object sender, CalibrationValuesReceivedEventArgs e)
        {
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature1Offset)} : {e.CalibrationValues.Temperature1Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature1Gain)} : {e.CalibrationValues.Temperature1Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature2Offset)} : {e.CalibrationValues.Temperature2Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature2Gain)} : {e.CalibrationValues.Temperature2Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature3Offset)} : {e.CalibrationValues.Temperature3Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature3Gain)} : {e.CalibrationValues.Temperature3Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature4Offset)} : {e.CalibrationValues.Temperature4Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Temperature4Gain)} : {e.CalibrationValues.Temperature4Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Pressure1Offset)} : {e.CalibrationValues.Pressure1Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Pressure1Gain)} : {e.CalibrationValues.Pressure1Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Pressure2Offset)} : {e.CalibrationValues.Pressure2Offset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.Pressure2Gain)} : {e.CalibrationValues.Pressure2Gain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.IvOutputOffset)} : {e.CalibrationValues.IvOutputOffset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.IvOutputGain)} : {e.CalibrationValues.IvOutputGain}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.StirrerHeaterTempOffset)} : {e.CalibrationValues.StirrerHeaterTempOffset}", true);
            loggingService.LogInfo($"{nameof(CalibrationValues.StirrerHeaterTempGain)} : {e.CalibrationValues.StirrerHeaterTempGain}", true);
            loggingService.LogInfo(nameof(CalibrationValues.SolventPumpSafetyPressureOffset) + ": " + e.CalibrationValues.SolventPumpSafetyPressureOffset, true);
            loggingService.LogInfo(nameof(CalibrationValues.SolventPumpSafetyPressureGain) + ": " + e.CalibrationValues.SolventPumpSafetyPressureGain, true);
        }

        /// <summary>
        /// The heater and stirrer heater constants are always logged. HardwareInfo.PidConstants is
        /// not updated from the reply.
        /// </summary>
        private void MainDataReceiver_PidConstantsReceived(object sender, PidConstantsReceivedEventArgs e)
        {
            loggingService.LogInfo($"{nameof(PidConstants.HeaterKp)} : {e.PidConstants.HeaterKp}", true);
            loggingService.LogInfo($"{nameof(PidConstants.HeaterKi)} : {e.PidConstants.HeaterKi}", true);
            loggingService.LogInfo($"{nameof(PidConstants.HeaterKd)} : {e.PidConstants.HeaterKd}", true);
            // Which optional set is logged depends on SystemInfo when the reply arrives: Peltier
            // constants on a Peltier system, HTL constants on an HTL system.
            if (SystemInfo.HasPeltier)
            {
                // HTL doesn't have the same constants
                loggingService.LogInfo($"{nameof(PidConstants.PeltierKp)} : {e.PidConstants.PeltierKp}", true);
                loggingService.LogInfo($"{nameof(PidConstants.PeltierKi)} : {e.PidConstants.PeltierKi}", true);
                loggingService.LogInfo($"{nameof(PidConstants.PeltierKd)} : {e.PidConstants.PeltierKd}", true);
            }
            loggingService.LogInfo($"{nameof(PidConstants.StirrerHeaterKp)} : {e.PidConstants.StirrerHeaterKp}", true);
            loggingService.LogInfo($"{nameof(PidConstants.StirrerHeaterKi)} : {e.PidConstants.StirrerHeaterKi}", true);
            loggingService.LogInfo($"{nameof(PidConstants.StirrerHeaterKd)} : {e.PidConstants.StirrerHeaterKd}", true);
            if (SystemInfo.HasHtl)
            {
                // Peltier doesn't have the same constants
                loggingService.LogInfo($"{nameof(PidConstants.HtlKp)} : {e.PidConstants.HtlKp}", true);
                loggingService.LogInfo($"{nameof(PidConstants.HtlKi)} : {e.PidConstants.HtlKi}", true);
                loggingService.LogInfo($"{nameof(PidConstants.HtlKd)} : {e.PidConstants.HtlKd}", true);
            }
        }

        /// <summary>
        /// Logs the reported X, Y and Z; no state is updated.
        /// </summary>
        private void MainDataReceiver_AutoSamplerPositionReceived(object sender, Position e)
        {
            loggingService.LogInfo($"{nameof(Position.X)} : {e.X}", true);
            loggingService.LogInfo($"{nameof(Position.Y)} : {e.Y}", true);
            loggingService.LogInfo($"{nameof(Position.Z)} : {e.Z}", true);
        }

        /// <summary>
        /// As with HeaterStart, a missing StirrerHeaterSetPoint setting still lets the start go
        /// out.
        /// </summary>
        public async Task StirrerHeaterStart()
        {
            if (userSettingService.TryGetValue(UserSettingKey.StirrerHeaterSetPoint, out double setPoint))
            {
                // Send the setpoint before turning on the heater so that overshoot does not happen
                await SetStirrerHeaterSetPoint(setPoint);
            }
            await QueueCommand(Commands.StirrerHeaterStart);
        }

        public async Task StirrerHeaterStop()
        {
            await QueueCommand(Commands.StirrerHeaterStop);
        }

        public async Task SetStirrerHeaterSetPoint(double setPoint)
        {
            await QueueCommand(Commands.SetStirrerHeaterSetPoint, setPoint);
        }

        public async Task SetStirrerHeaterSystemVoltage(int voltage)
        {
            await QueueCommand(Commands.SetStirrerHeaterSystemVoltage, voltage);
        }

        public async Task SetStirrerHeaterDutyCycle(int dutyCycle)
        {
            await QueueCommand(Commands.SetStirrerHeaterDutyCycle, dutyCycle);
        }

        public async Task SetStirrerHeaterKp(double kp)
        {
            await QueueCommand(Commands.SetStirrerHeaterKp, kp);
        }

        public async Task SetStirrerHeaterKi(double ki)
        {
            await QueueCommand(Commands.SetStirrerHeaterKi, ki);
        }

        public async Task SetStirrerHeaterKd(double kd)
        {
            await QueueCommand(Commands.SetStirrerHeaterKd, kd);
        }

        /// <summary>
        /// The flag is set before queuing, so a later period change through the setting handler
        /// sends a new start with the new period.
        /// </summary>
        public async Task StartStirrerHeaterTempMonitor()
        {
            HardwareInfo.IsStirrerHeaterTempSamplingStarted = true;
            await QueueCommand(Commands.StartStirrerHeaterTempMonitor, SystemInfo.StirrerHeaterTempSamplingPeriodInMs);
        }

        public async Task StopStirrerHeaterTempMonitor()
        {
            HardwareInfo.IsStirrerHeaterTempSamplingStarted = false;
            await QueueCommand(Commands.StopStirrerHeaterTempMonitor);
        }

        public async Task SetStirrerHeaterTempGain(double tempGain)
        {
            await QueueCommand(Commands.SetStirrerHeaterTempGain, tempGain);
        }

        public async Task SetStirrerHeaterTempOffset(double tempOffset)
        {
            await QueueCommand(Commands.SetStirrerHeaterTempOffset, tempOffset);
        }

        public async Task SetStirrerMotorSpeed(int motorSpeed)
        {
            await QueueCommand(Commands.SetStirrerMotorSpeed, motorSpeed);
        }

        /// <summary>
        /// Sends the motor number, then the offset. The setting handler calls it for motors 1 to 4
        /// with one fixed number per key.
        /// </summary>
        public async Task SetStirrerMotorOffset(int motor, int offset)
        {
            await QueueCommand(Commands.SetStirrerMotorOffset, new object[] { motor, offset });
        }

        public async Task StopAllStirrerMotors()
        {
            await QueueCommand(Commands.StopAllStirrerMotors);
        }

        /// <summary>
        /// Sends four separate start commands, for motors 1 to 4 in order, each awaited. Stopping
        /// uses a single command for all motors.
        /// </summary>
        public async Task StartAllStirrerMotors()
        {
            await StartStirrerMotor(1);
            await StartStirrerMotor(2);
            await StartStirrerMotor(3);
            await StartStirrerMotor(4);
        }

        public async Task StartStirrerMotor(int motorNumber)
        {
            await QueueCommand(Commands.StartStirrerMotor, motorNumber);
        }

        public async Task StopStirrerMotor(int motorNumber)
        {
            await QueueCommand(Commands.StopStirrerMotor, motorNumber);
        }

        public async Task GetStirrerCurrentDraw()
        {
            await QueueCommand(Commands.GetStirrerCurrentDraw);
        }

        /// <summary>
        /// Only starts when safety sampling is enabled. The started flag is set before the command
        /// is queued, as for the temperature monitors, so a period setting applied while the start
        /// is still waiting for its ack restarts the monitor with that period.
        /// </summary>
        public async Task StartSolventPumpSafety()
        {
            // When safety sampling is disabled, the started flag is left as it was and no command
            // is sent.
            if (SystemInfo.IsSolventPumpSafetySamplingEnabled)
            {
                HardwareInfo.IsSolventPumpSafetySamplingStarted = true;
                await QueueCommand(Commands.StartSolventPumpSafety, SystemInfo.SolventPumpSafetySamplingPeriodInMs);
            }
        }

        /// <summary>
        /// Unlike the start, the flag is cleared after the stop command is queued. The stop is sent
        /// whether or not safety sampling was enabled or started.
        /// </summary>
        public async Task StopSolventPumpSafety()
        {
            await QueueCommand(Commands.StopSolventPumpSafety);
            HardwareInfo.IsSolventPumpSafetySamplingStarted = false;
        }

        /// <summary>
        /// The start goes through the Peltier/HTL check and is refused on a Peltier system. Unlike
        /// PeltierStart, no mode is sent.
        /// </summary>
        public async Task HtlStart()
        {
            if (userSettingService.TryGetValue(UserSettingKey.HtlSetPoint, out double setPoint))
            {
                // Send the setpoint before turning on the HTL so that overshoot does not happen
                await SetHtlSetPoint(setPoint);
            }
            await QueueCommand(Commands.HtlStart);
        }

        public async Task HtlStop()
        {
            await QueueCommand(Commands.HtlStop);
        }

        public async Task SetHtlSetPoint(double setPoint)
        {
            await QueueCommand(Commands.SetHtlSetPoint, setPoint);
        }

        public async Task SetHtlSystemVoltage(int voltage)
        {
            await QueueCommand(Commands.SetHtlSystemVoltage, voltage);
        }

        public async Task SetHtlDutyCycle(int dutyCycle)
        {
            await QueueCommand(Commands.SetHtlDutyCycle, dutyCycle);
        }

        public async Task SetHtlKp(double kp)
        {
            await QueueCommand(Commands.SetHtlKp, kp);
        }

        public async Task SetHtlKi(double ki)
        {
            await QueueCommand(Commands.SetHtlKi, ki);
        }

        public async Task SetHtlKd(double kd)
        {
            await QueueCommand(Commands.SetHtlKd, kd);
        }

        /// <summary>
        /// The key text must match a UserSettingKey name exactly, because Enum.TryParse is called
        /// without ignoreCase; a numeric string also parses as an enum value. Unknown keys and
        /// values that fail to parse are dropped without a log. Being async void, the caller does
        /// not wait for the commands it sends.
        /// </summary>
        public override async void SetLocalUserSettingValue(string key, string value, bool hasOptionValues, UserSettingOptionValue optionValue)
        {
            // Numeric settings are read from value. Enable flags, PressureUnits and PeltierMode
            // are read from optionValue.Value.
            if (Enum.TryParse(key, out UserSettingKey keyAsEnum))
            {
                switch (keyAsEnum)
                {
                    // No action is needed: the autosampler move methods read these settings from
                    // userSettingService on every move, so nothing is cached or sent here.
                    case UserSettingKey.AutoSamplerNeedleDownPosition:
                    case UserSettingKey.AutoSamplerNeedleUpPosition:
                    case UserSettingKey.AutoSamplerWashNeedleDownPosition:
                    case UserSettingKey.AutoSamplerWashNeedleYPosition:
                    case UserSettingKey.AutoSamplerXYSpeeds:
                    case UserSettingKey.AutoSamplerZSpeeds:
                    case UserSettingKey.AutoSamplerWashNeedleXPosition:
                        break;
                    case UserSettingKey.Pressure1Gain:
                        // double.TryParse here uses the current culture, so the accepted decimal
                        // separator follows it. Each calibration case caches the value in
                        // HardwareInfo, then sends it.
                        if (double.TryParse(value, out double slope1))
                        {
                            HardwareInfo.CalibrationValues.Pressure1Gain = slope1;
                            await SetPressure1Gain(slope1);
                        }
                        break;
                    case UserSettingKey.Pressure2Gain:
                        if (double.TryParse(value, out double slope2))
                        {
                            HardwareInfo.CalibrationValues.Pressure2Gain = slope2;
                            await SetPressure2Gain(slope2);
                        }
                        break;
                    case UserSettingKey.Temperature1Gain:
                        if (double.TryParse(value, out double temperatureSlope1))
                        {
                            HardwareInfo.CalibrationValues.Temperature1Gain = temperatureSlope1;
                            await SetTemperature1Gain(temperatureSlope1);
                        }
                        break;
                    case UserSettingKey.Temperature1Offset:
                        if (double.TryParse(value, out double temperatureOffset1))
                        {
                            HardwareInfo.CalibrationValues.Temperature1Offset = temperatureOffset1;
                            await SetTemperature1Offset(temperatureOffset1);
                        }
                        break;
                    case UserSettingKey.Temperature2Gain:
                        if (double.TryParse(value, out double temperatureSlope2))
                        {
                            HardwareInfo.CalibrationValues.Temperature2Gain = temperatureSlope2;
                            await SetTemperature2Gain(temperatureSlope2);
                        }
                        break;
                    case UserSettingKey.Temperature2Offset:
                        if (double.TryParse(value, out double temperatureOffset2))
                        {
                            HardwareInfo.CalibrationValues.Temperature2Offset = temperatureOffset2;
                            await SetTemperature2Offset(temperatureOffset2);
                        }
                        break;
                    case UserSettingKey.Temperature3Gain:
                        if (double.TryParse(value, out double temperatureSlope3))
                        {
                            HardwareInfo.CalibrationValues.Temperature3Gain = temperatureSlope3;
                            await SetTemperature3Gain(temperatureSlope3);
                        }
                        break;
                    case UserSettingKey.Temperature3Offset:
                        if (double.TryParse(value, out double temperatureOffset3))
                        {
                            HardwareInfo.CalibrationValues.Temperature3Offset = temperatureOffset3;
                            await SetTemperature3Offset(temperatureOffset3);
                        }
                        break;
                    case UserSettingKey.Temperature4Gain:
                        if (double.TryParse(value, out double temperatureSlope4))
                        {
                            HardwareInfo.CalibrationValues.Temperature4Gain = temperatureSlope4;
                            await SetTemperature4Gain(temperatureSlope4);
                        }
                        break;
                    case UserSettingKey.Temperature4Offset:
                        if (double.TryParse(value, out double temperatureOffset4))
                        {
                            HardwareInfo.CalibrationValues.Temperature4Offset = temperatureOffset4;
                            await SetTemperature4Offset(temperatureOffset4);
                        }
                        break;
                    case UserSettingKey.Pressure1Offset:
                        if (double.TryParse(value, out double pressureOffset1))
                        {
                            HardwareInfo.CalibrationValues.Pressure1Offset = pressureOffset1;
                            await SetPressure1Offset(pressureOffset1);
                        }
                        break;
                    case UserSettingKey.Pressure2Offset:
                        if (double.TryParse(value, out double pressureOffset2))
                        {
                            HardwareInfo.CalibrationValues.Pressure2Offset = pressureOffset2;
                            await SetPressure2Offset(pressureOffset2);
                        }
                        break;
                    case UserSettingKey.IvOutputGain:
                        if (double.TryParse(value, out double ivOutputGain))
                        {
                            HardwareInfo.CalibrationValues.IvOutputGain = ivOutputGain;
                            // Note: this command sets output values which cannot be set, so no need to tell the firmware this
                        }
                        break;
                    case UserSettingKey.IvOutputOffset:
                        if (double.TryParse(value, out double ivOutputOffset))
                        {
                            HardwareInfo.CalibrationValues.IvOutputOffset = ivOutputOffset;
                            // Note: this command sets output values which cannot be set, so no need to tell the firmware this
                        }
                        break;
                    // Voltage and duty cycle must be whole numbers: "12.5" fails int.TryParse and
                    // is ignored. These values are sent but not cached.
                    case UserSettingKey.HeaterSystemVoltage:
                        if (int.TryParse(value, out int heaterSystemVoltage))
                        {
                            await SetHeaterSystemVoltage(heaterSystemVoltage);
                        }
                        break;
                    case UserSettingKey.HeaterDutyCycle:
                        if (int.TryParse(value, out int heaterDutyCycle))
                        {
                            await SetHeaterDutyCycle(heaterDutyCycle);
                        }
                        break;
                    case UserSettingKey.HeaterKp:
                        if (double.TryParse(value, out double heaterKp))
                        {
                            HardwareInfo.PidConstants.HeaterKp = heaterKp;
                            await SetHeaterKp(heaterKp);
                        }
                        break;
                    case UserSettingKey.HeaterKi:
                        if (double.TryParse(value, out double heaterKi))
                        {
                            HardwareInfo.PidConstants.HeaterKi = heaterKi;
                            await SetHeaterKi(heaterKi);
                        }
                        break;
                    case UserSettingKey.HeaterKd:
                        if (double.TryParse(value, out double heaterKd))
                        {
                            HardwareInfo.PidConstants.HeaterKd = heaterKd;
                            await SetHeaterKd(heaterKd);
                        }
                        break;
                    // Sent at once, even with the heater off. HeaterStart reads the setpoint again
                    // from userSettingService rather than from here.
                    case UserSettingKey.HeaterSetPoint:
                        if (double.TryParse(value, out double heaterSetPoint))
                        {
                            await SetHeaterSetPoint(heaterSetPoint);
                        }
                        break;
                    // Sent but not cached.
                    case UserSettingKey.MaximumAcceptableTempDiff:
                        if (double.TryParse(value, out double heaterMaximumAcceptableTempDiff))
                        {
                            await SetMaximumAcceptableTempDiff(heaterMaximumAcceptableTempDiff);
                        }
                        break;
                    // Applied only when SystemInfo reports a Peltier system. On an HTL system the
                    // value is parsed, then neither cached nor sent.
                    case UserSettingKey.PeltierKp:
                        if (double.TryParse(value, out double peltierKp) && SystemInfo.HasPeltier)
                        {
                            HardwareInfo.PidConstants.PeltierKp = peltierKp;
                            await SetPeltierKp(peltierKp);
                        }
                        break;
                    case UserSettingKey.PeltierKi:
                        if (double.TryParse(value, out double peltierKi) && SystemInfo.HasPeltier)
                        {
                            HardwareInfo.PidConstants.PeltierKi = peltierKi;
                            await SetPeltierKi(peltierKi);
                        }
                        break;
                    case UserSettingKey.PeltierKd:
                        if (double.TryParse(value, out double peltierKd) && SystemInfo.HasPeltier)
                        {
                            HardwareInfo.PidConstants.PeltierKd = peltierKd;
                            await SetPeltierKd(peltierKd);
                        }
                        break;
                    case UserSettingKey.PeltierSetPoint:
                        if (double.TryParse(value, out double peltierSetPoint) && SystemInfo.HasPeltier)
                        {
                            await SetPeltierSetPoint(peltierSetPoint);
                        }
                        break;
                    // Parsed from the option value ignoring case, so "PSI" matches
                    // PressureUnit.psi. Only SystemInfo changes; no command is sent.
                    case UserSettingKey.PressureUnits:
                        if (Enum.TryParse(optionValue.Value, true, out PressureUnit unit))
                        {
                            this.SystemInfo.PressureUnit = unit;
                        }
                        break;
                    // If idle sampling is running, StartIdleSampling sends a new start with the
                    // new period, with no stop first. Otherwise the period is only stored for the
                    // next start.
                    case UserSettingKey.IdleSamplingPeriod:
                        if (double.TryParse(value, out double idleSamplePeriod))
                        {
                            this.SystemInfo.IdleSamplingPeriod = idleSamplePeriod;
                            if (this.HardwareInfo.IsIdleSamplingStarted)
                            {
                                await StartIdleSampling();
                            }
                        }
                        break;
                    // A running monitor is restarted by sending its start again with the new
                    // period; a stopped one only has its period stored.
                    case UserSettingKey.Temperature1SamplingPeriod:
                        if (double.TryParse(value, out double tempSamplePeriod))
                        {
                            this.SystemInfo.Temperature1SamplingPeriod = tempSamplePeriod;

                            if (this.HardwareInfo.IsTemperature1SamplingStarted)
                            {
                                await StartTemperature1Monitor();
                            }
                        }
                        break;
                    // Enabling starts the monitor and disabling stops it right away, whether or
                    // not it was running, using the period SystemInfo holds at that moment.
                    case UserSettingKey.Temperature1SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out bool tempSampleEnabled))
                        {
                            this.SystemInfo.IsTemperature1SamplingEnabled = tempSampleEnabled;

                            if (tempSampleEnabled)
                            {
                                await StartTemperature1Monitor();
                            }
                            else
                            {
                                await StopTemperature1Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature2SamplingPeriod:
                        // The out variables tempSamplePeriod and tempSampleEnabled declared in the
                        // temperature 1 cases are reused here, because all switch sections share
                        // one scope.
                        if (double.TryParse(value, out tempSamplePeriod))
                        {
                            this.SystemInfo.Temperature2SamplingPeriod = tempSamplePeriod;

                            if (this.HardwareInfo.IsTemperature2SamplingStarted)
                            {
                                await StartTemperature2Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature2SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out tempSampleEnabled))
                        {
                            this.SystemInfo.IsTemperature2SamplingEnabled = tempSampleEnabled;

                            if (tempSampleEnabled)
                            {
                                await StartTemperature2Monitor();
                            }
                            else
                            {
                                await StopTemperature2Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature3SamplingPeriod:
                        if (double.TryParse(value, out tempSamplePeriod))
                        {
                            this.SystemInfo.Temperature3SamplingPeriod = tempSamplePeriod;

                            if (this.HardwareInfo.IsTemperature3SamplingStarted)
                            {
                                await StartTemperature3Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature3SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out tempSampleEnabled))
                        {
                            this.SystemInfo.IsTemperature3SamplingEnabled = tempSampleEnabled;

                            if (tempSampleEnabled)
                            {
                                await StartTemperature3Monitor();
                            }
                            else
                            {
                                await StopTemperature3Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature4SamplingPeriod:
                        if (double.TryParse(value, out tempSamplePeriod))
                        {
                            this.SystemInfo.Temperature4SamplingPeriod = tempSamplePeriod;

                            if (this.HardwareInfo.IsTemperature4SamplingStarted)
                            {
                                await StartTemperature4Monitor();
                            }
                        }
                        break;
                    case UserSettingKey.Temperature4SamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out tempSampleEnabled))
                        {
                            this.SystemInfo.IsTemperature4SamplingEnabled = tempSampleEnabled;

                            if (tempSampleEnabled)
                            {
                                await StartTemperature4Monitor();
                            }
                            else
                            {
                                await StopTemperature4Monitor();
                            }
                        }
                        break;
                    // Ignored on an HTL system. Otherwise the flag is stored, then PeltierStart or
                    // PeltierStop is called.
                    case UserSettingKey.PeltierEnabled:
                        if (bool.TryParse(optionValue.Value, out bool peltierEnabled) && SystemInfo.HasPeltier)
                        {
                            SystemInfo.PeltierEnabled = peltierEnabled;
                            if (peltierEnabled)
                            {
                                await PeltierStart();
                            }
                            else
                            {
                                await PeltierStop();
                            }
                        }
                        break;
                    // Stores and sends the mode. PeltierStart later picks its mode from the stored
                    // setting and the current user's role, not from SystemInfo.PeltierMode.
                    case UserSettingKey.PeltierMode:
                        if (int.TryParse(optionValue.Value, out int mode) && SystemInfo.HasPeltier)
                        {
                            SystemInfo.PeltierMode = mode;
                            await SetPeltierMode(mode);
                        }
                        break;
                    // Stores the flag, then starts or stops the heater. A start sends the stored
                    // setpoint first.
                    case UserSettingKey.HeaterEnabled:
                        if (bool.TryParse(optionValue.Value, out bool heaterEnabled))
                        {
                            this.SystemInfo.HeaterEnabled = heaterEnabled;
                            if (heaterEnabled)
                            {
                                await HeaterStart();
                            }
                            else
                            {
                                await HeaterStop();
                            }
                        }
                        break;
                    // Same store-then-start-or-stop pattern as the main heater.
                    case UserSettingKey.StirrerHeaterEnabled:
                        if (bool.TryParse(optionValue.Value, out bool stirrerHeaterEnabled))
                        {
                            this.SystemInfo.StirrerHeaterEnabled = stirrerHeaterEnabled;
                            if (stirrerHeaterEnabled)
                            {
                                await StirrerHeaterStart();
                            }
                            else
                            {
                                await StirrerHeaterStop();
                            }
                        }
                        break;
                    // Restarts the monitor with the new period only if it is running.
                    case UserSettingKey.StirrerHeaterTempSamplingPeriod:
                        if (double.TryParse(value, out double stirrerHeaterTempSamplingPeriod))
                        {
                            this.SystemInfo.StirrerHeaterTempSamplingPeriod = stirrerHeaterTempSamplingPeriod;
                            if (this.HardwareInfo.IsStirrerHeaterTempSamplingStarted)
                            {
                                await StartStirrerHeaterTempMonitor();
                            }
                        }
                        break;
                    case UserSettingKey.StirrerHeaterTempSamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out bool stirrerHeaterTempSamplingEnabled))
                        {
                            this.SystemInfo.IsStirrerHeaterTempSamplingEnabled = stirrerHeaterTempSamplingEnabled;
                            if (stirrerHeaterTempSamplingEnabled)
                            {
                                await StartStirrerHeaterTempMonitor();
                            }
                            else
                            {
                                await StopStirrerHeaterTempMonitor();
                            }
                        }
                        break;
                    case UserSettingKey.StirrerHeaterTempGain:
                        if (double.TryParse(value, out double stirrerHeaterTempGain))
                        {
                            HardwareInfo.CalibrationValues.StirrerHeaterTempGain = stirrerHeaterTempGain;
                            await SetStirrerHeaterTempGain(stirrerHeaterTempGain);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterTempOffset:
                        if (double.TryParse(value, out double stirrerHeaterTempOffset))
                        {
                            HardwareInfo.CalibrationValues.StirrerHeaterTempOffset = stirrerHeaterTempOffset;
                            await SetStirrerHeaterTempOffset(stirrerHeaterTempOffset);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterSystemVoltage:
                        if (int.TryParse(value, out int stirrerHeaterSystemVoltage))
                        {
                            await SetStirrerHeaterSystemVoltage(stirrerHeaterSystemVoltage);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterDutyCycle:
                        if (int.TryParse(value, out int stirrerHeaterDutyCycle))
                        {
                            await SetStirrerHeaterDutyCycle(stirrerHeaterDutyCycle);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterKp:
                        if (double.TryParse(value, out double stirrerHeaterKp))
                        {
                            HardwareInfo.PidConstants.StirrerHeaterKp = stirrerHeaterKp;
                            await SetStirrerHeaterKp(stirrerHeaterKp);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterKi:
                        if (double.TryParse(value, out double stirrerHeaterKi))
                        {
                            HardwareInfo.PidConstants.StirrerHeaterKi = stirrerHeaterKi;
                            await SetStirrerHeaterKi(stirrerHeaterKi);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterKd:
                        if (double.TryParse(value, out double stirrerHeaterKd))
                        {
                            HardwareInfo.PidConstants.StirrerHeaterKd = stirrerHeaterKd;
                            await SetStirrerHeaterKd(stirrerHeaterKd);
                        }
                        break;
                    case UserSettingKey.StirrerHeaterSetPoint:
                        if (double.TryParse(value, out double stirrerHeaterSetPoint))
                        {
                            await SetStirrerHeaterSetPoint(stirrerHeaterSetPoint);
                        }
                        break;
                    // Sent but not cached.
                    case UserSettingKey.StirrerDefaultMotorSpeed:
                        if (int.TryParse(value, out int stirrerMotorSpeed))
                        {
                            await SetStirrerMotorSpeed(stirrerMotorSpeed);
                        }
                        break;
                    // Each of the four offset keys maps to a fixed motor number, 1 to 4.
                    case UserSettingKey.StirrerMotor1Offset:
                        if (int.TryParse(value, out int stirrerMotor1Offset))
                        {
                            await SetStirrerMotorOffset(1, stirrerMotor1Offset);
                        }
                        break;
                    case UserSettingKey.StirrerMotor2Offset:
                        if (int.TryParse(value, out int stirrerMotor2Offset))
                        {
                            await SetStirrerMotorOffset(2, stirrerMotor2Offset);
                        }
                        break;
                    case UserSettingKey.StirrerMotor3Offset:
                        if (int.TryParse(value, out int stirrerMotor3Offset))
                        {
                            await SetStirrerMotorOffset(3, stirrerMotor3Offset);
                        }
                        break;
                    case UserSettingKey.StirrerMotor4Offset:
                        if (int.TryParse(value, out int stirrerMotor4Offset))
                        {
                            await SetStirrerMotorOffset(4, stirrerMotor4Offset);
                        }
                        break;
                    // Stored in SystemInfo only; no command is sent to a board.
                    case UserSettingKey.MaxSolventPumpSafetyPressureReading:
                        if (double.TryParse(value, out double maxSolventPumpSafetyPressure))
                        {
                            SystemInfo.MaxSolventPumpSafetyPressure = maxSolventPumpSafetyPressure;
                        }
                        break;
                    // Enabling goes through StartSolventPumpSafety, which checks the enabled flag
                    // set just before. Disabling sends the stop unconditionally.
                    case UserSettingKey.SolventPumpSafetySamplingEnabled:
                        if (bool.TryParse(optionValue.Value, out bool solventPumpSafetySamplingEnabled))
                        {
                            SystemInfo.IsSolventPumpSafetySamplingEnabled = solventPumpSafetySamplingEnabled;
                            if (solventPumpSafetySamplingEnabled)
                            {
                                await StartSolventPumpSafety();
                            }
                            else
                            {
                                await StopSolventPumpSafety();
                            }
                        }
                        break;
                    // Restarts safety sampling with the new period only while it is running.
                    case UserSettingKey.SolventPumpSafetySamplingPeriod:
                        if (double.TryParse(value, out double solventPumpSafetySamplingPeriod))
                        {
                            SystemInfo.SolventPumpSafetySamplingPeriod = solventPumpSafetySamplingPeriod;
                            if (HardwareInfo.IsSolventPumpSafetySamplingStarted)
                            {
                                await StartSolventPumpSafety();
                            }
                        }
                        break;
                    // The safety pressure gain and offset are cached only; unlike the other
                    // calibration values, no command is sent.
                    case UserSettingKey.SolventPumpSafetyPressureGain:
                        if (double.TryParse(value, out double solventPumpSafetyPressureGain))
                        {
                            HardwareInfo.CalibrationValues.SolventPumpSafetyPressureGain = solventPumpSafetyPressureGain;
                        }
                        break;
                    case UserSettingKey.SolventPumpSafetyPressureOffset:
                        if (double.TryParse(value, out double solventPumpSafetyPressureOffset))
                        {
                            HardwareInfo.CalibrationValues.SolventPumpSafetyPressureOffset = solventPumpSafetyPressureOffset;
                        }
                        break;
                    // Only cached; it reaches a board the next time EnableLogging runs.
                    case UserSettingKey.LogLevel:
                        if (Enum.TryParse(value, out LogLevel logLevel))
                        {
                            HardwareInfo.LogLevel = logLevel;
                        }
                        break;
                    case UserSettingKey.PeltierOrHtl:
                        if (Enum.TryParse(value, out PeltierHtl peltierHtl))
                        {
                            // When switching to HTL, the Peltier is stopped. In any other case, a
                            // stop is sent for the HTL. The stop goes out before the type changes,
                            // because QueueCommand refuses a command for the other type.

                            // Make sure both systems are turned off when this changes:
                            if (peltierHtl == PeltierHtl.HTL)
                            {
                                await PeltierStop();
                            }
                            else
                            {
                                await HtlStop();
                            }
                            // From here on, QueueCommand and the Peltier and HTL setting cases
                            // gate on the new type.
                            SystemInfo.PeltierHtl = peltierHtl;
                        }
                        break;
                    // The HTL cases apply only when SystemInfo reports an HTL system, mirroring
                    // the Peltier cases.
                    case UserSettingKey.HtlSetPoint:
                        if (double.TryParse(value, out double htlSetPoint) && SystemInfo.HasHtl)
                        {
                            await SetHtlSetPoint(htlSetPoint);
                        }
                        break;
                    // Stores the flag, then HtlStart sends the stored setpoint before starting, or
                    // HtlStop stops it.
                    case UserSettingKey.HtlEnabled:
                        if (bool.TryParse(optionValue.Value, out bool htlEnabled) && SystemInfo.HasHtl)
                        {
                            SystemInfo.HtlEnabled = htlEnabled;
                            if (htlEnabled)
                            {
                                await HtlStart();
                            }
                            else
                            {
                                await HtlStop();
                            }
                        }
                        break;
                    // Whole numbers only; sent but not cached.
                    case UserSettingKey.HtlSystemVoltage:
                        if (int.TryParse(value, out int htlSystemVoltage) && SystemInfo.HasHtl)
                        {
                             await SetHtlSystemVoltage(htlSystemVoltage);
                        }
                        break;
                    case UserSettingKey.HtlDutyCycle:
                        if (int.TryParse(value, out int htlDutyCycle) && SystemInfo.HasHtl)
                        {
                             await SetHtlDutyCycle(htlDutyCycle);
                        }
                        break;
                    // The HTL PID values are cached in HardwareInfo.PidConstants and then sent.
                    case UserSettingKey.HtlKp:
                        if (double.TryParse(value, out double htlKp) && SystemInfo.HasHtl)
                        {
                            HardwareInfo.PidConstants.HtlKp = htlKp;
                            await SetHtlKp(htlKp);
                        }
                        break;
                    case UserSettingKey.HtlKi:
                        if (double.TryParse(value, out double htlKi) && SystemInfo.HasHtl)
                        {
                            HardwareInfo.PidConstants.HtlKi = htlKi;
                            await SetHtlKi(htlKi);
                        }
                        break;
                    case UserSettingKey.HtlKd:
                        if (double.TryParse(value, out double htlKd) && SystemInfo.HasHtl)
                        {
                            HardwareInfo.PidConstants.HtlKd = htlKd;
                            await SetHtlKd(htlKd);
                        }
                        break;
                }
            }
        }
    }
}
