/*
 * Sends JSON command packets to an embedded board over a serial port and tracks each packet's
 * acknowledgement and optional completion response. Connect picks a COM port, either the saved
 * setting or a discovered port that is not the other board's saved port, makes up to four attempts
 * to open it, and saves the chosen port to user settings. QueueCommand puts each non-immediate
 * packet in a priority or regular queue, and SendNextCommand sends the head packet (priority
 * first) when no packet is in flight. SendCommand writes the packet, waits for its ack and, if
 * asked, its response, then hands it to ServiceCommandQueue, which dequeues it and starts the next
 * one. The receiver's event handlers fill ack, nack and response dictionaries keyed by command id,
 * which the wait loops poll and drain, and a shared cancellation token source stops those waits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using Newtonsoft.Json;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    /// <summary>
    /// The generic parameters are used only to type the injected port and receiver in the
    /// constructor; both are held and used through their interfaces.
    /// </summary>
    public class DataSender<T, I> : DeviceBasedCommon, IMainDataSender, IDataSender, IStirrerDataSender
        where T : ISerialPort where I : IDataReceiver
    {
        #region Properties
        /// <summary>
        /// Within this class it becomes true only in OnConnectedAndVerified, and Disconnect clears
        /// it; Connect returns at once while it is true, so a verified board is never reopened.
        /// </summary>
        public bool IsConnectedAndVerified { get; set; }
        /// <summary>
        /// False when no port object was given as well as when the port is closed.
        /// </summary>
        public bool IsConnected => serialPort?.IsOpen == true;

        private protected readonly ISerialPort serialPort;
        private protected readonly IUserSettingService userSettingService;
        private protected readonly IDataReceiver dataReceiver;
        private protected readonly IEmbeddedCommandService embeddedCommandService;

        private protected string comPort;
        /// <summary>
        /// The one queued packet currently in flight, or null when none is; immediate packets never
        /// occupy it, so they can be sent while a queued packet waits for its ack.
        /// </summary>
        private protected EmbeddedCommandPacket currentRunningCmd;

        /// <summary>
        /// Keyed by command id, not packet id, so it holds at most one pending response per
        /// command; TryAdd in the handler drops a second one that arrives before the first is
        /// removed.
        /// </summary>
        private protected ConcurrentDictionary<short, CommandResponse> commandResponses;
        /// <summary>
        /// The packet being sent stays at the head of its queue until ServiceCommandQueue dequeues
        /// it, so peeking the head always shows the in-flight or next packet.
        /// </summary>
        private protected ConcurrentQueue<EmbeddedCommandPacket> commandPackets;
        private protected ConcurrentQueue<EmbeddedCommandPacket> priorityCmdsToSend;

        /// <summary>
        /// Filled by the receiver's events and drained by WaitCommandAck; like responses, one entry
        /// per command id.
        /// </summary>
        private protected ConcurrentDictionary<short, CommandAck> commandsAcked;
        private protected ConcurrentDictionary<short, CommandNack> commandsNacked;

        /// <summary>
        /// Counts the in-flight packet too, since it is still at its queue head until serviced.
        /// </summary>
        private bool anyQueuedCommands => commandPackets.Count > 0 || priorityCmdsToSend.Count > 0;
        private bool anyOngoingCommands => currentRunningCmd != null;

        public event EventHandler Connected;
        public event EventHandler ConnectedAndVerified;
        public event EventHandler<short> CommandAcked;
        public event EventHandler<CommandFailedReceivedEventArgs> CommandFailedReceived;

        /// <summary>
        /// Replaced with a new source after each cancel rather than reset, because a cancelled
        /// source stays cancelled.
        /// </summary>
        private protected CancellationTokenSource waitForResponseCancellationToken = new CancellationTokenSource();
        #endregion

        /// <summary>
        /// The collections are created and the receiver events hooked before any call can queue a
        /// command.
        /// </summary>
        public DataSender(T serialPort, I dataReceiver, ILoggingService loggingService, IUserSettingService userSettingService, IEmbeddedCommandService embeddedCommandService) : base(loggingService)
        {
            this.serialPort = serialPort;
            this.dataReceiver = dataReceiver;
            this.userSettingService = userSettingService;
            this.embeddedCommandService = embeddedCommandService;

            SetupProperties();
            SetupEvents();
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription per event even if
        /// this runs again.
        /// </summary>
        private void SetupEvents()
        {
            dataReceiver.CommandAckReceived -= DataReceiver_CommandAckReceived;
            dataReceiver.CommandAckReceived += DataReceiver_CommandAckReceived;

            dataReceiver.CommandNackReceived -= DataReceiver_CommandNackReceived;
            dataReceiver.CommandNackReceived += DataReceiver_CommandNackReceived;

            dataReceiver.CommandResponseReceived -= DataReceiver_CommandResponseReceived;
            dataReceiver.CommandResponseReceived += DataReceiver_CommandResponseReceived;
        }

        /// <summary>
        /// Replaces every collection, which drops all queued packets and any stale acks, nacks and
        /// responses; used at construction, on cancel or disconnect, and after a port is opened.
        /// </summary>
        private void SetupProperties()
        {
            commandPackets = new ConcurrentQueue<EmbeddedCommandPacket>();
            priorityCmdsToSend = new ConcurrentQueue<EmbeddedCommandPacket>();
            commandsAcked = new ConcurrentDictionary<short, CommandAck>();
            commandsNacked = new ConcurrentDictionary<short, CommandNack>();
            commandResponses = new ConcurrentDictionary<short, CommandResponse>();
            currentRunningCmd = null;
        }

        public void Disconnect()
        {
            // The teardown below still runs when the port is already closed; only the log differs.
            if (!IsConnected)
            {
                LogInfo($"Hardware already disconnected.");
            }

            // Cancelling first lets any ack or response wait in progress stop before the
            // collections it polls are replaced.
            waitForResponseCancellationToken.Cancel();
            SetupProperties();
            IsConnectedAndVerified = false;
            ClosePort();
        }

        /// <summary>
        /// Like Disconnect, but the port stays open and IsConnectedAndVerified is left as it is; a
        /// SendCommand still waiting sees the cancel, installs a new token source and sends
        /// anything queued since.
        /// </summary>
        public void CancelOperation()
        {
            waitForResponseCancellationToken.Cancel();
            SetupProperties();
            if (IsConnected)
                LogInfo($"DataSender operation was canceled.");
            else
                LogInfo($"Hardware already disconnected.");
        }

        /// <summary>
        /// With isConnectedToWrongPort, the current port is marked as tried, the board is
        /// disconnected and a new port is searched for among the discovered ones.
        /// </summary>
        public async Task Connect(bool isConnectedToWrongPort = false)
        {
            if (IsConnectedAndVerified)
            {
                LogInfo("Board already connected.");
                return;
            }

            string secondDevicePort;
            // The other board's saved port is read so discovery can skip it; any other device type
            // ends the call without opening a port.
            if (deviceType == DeviceType.Main)
            {
                comPort = userSettingService.GetMainComPort();
                secondDevicePort = userSettingService.GetStirrerComPort();
            }
            else if (deviceType == DeviceType.Stirrer)
            {
                comPort = userSettingService.GetStirrerComPort();
                secondDevicePort = userSettingService.GetMainComPort();
            }
            else
            {
                LogError($"{deviceType} is not an expected device type.");
                return;
            }

            List<string> discoveredPorts = null;
            List<string> triedPorts = new List<string>();

            // Recording the current port as tried keeps discovery below from choosing it again.
            if (isConnectedToWrongPort)
            {
                triedPorts.Add(comPort);
                comPort = null;
                Disconnect();
            }

            // Discovery runs here only when no port is saved or the wrong-port flag cleared it;
            // otherwise the saved port is tried first and discovery waits until it fails.
            if (string.IsNullOrEmpty(comPort))
            {
                discoveredPorts = AnalyzerUtils.FindComPorts();

                if (discoveredPorts == null || discoveredPorts.Count == 0)
                {
                    LogInfo($"Could not find COM ports to connect to board.");
                    return;
                }

                // At most two ports are accepted, so with the other board's port excluded at most
                // one candidate remains.
                if (discoveredPorts.Count > 2)
                {
                    LogInfo($"Discovered too many Arduino COM ports.");
                    return;
                }

                if (!string.IsNullOrEmpty(secondDevicePort))
                {
                    // Example: discovered COM3 and COM4 with the other board saved on COM4 gives
                    // COM3; if only COM4 is found, the result is null and Connect stops.
                    comPort = discoveredPorts.Where(x => x != secondDevicePort).Where(x => !triedPorts.Any(y => y == x)).FirstOrDefault();
                    if (string.IsNullOrEmpty(comPort))
                    {
                        LogInfo($"Could not find COM port for board.");
                        return;
                    }
                }
                else
                {
                    comPort = discoveredPorts.Where(x => !triedPorts.Any(y => y == x)).FirstOrDefault();
                }

                // For the main board, the same port is saved as the solvent pump port too.
                if (deviceType == DeviceType.Main)
                {
                    await userSettingService.UpdateMainComPort(comPort);
                    await userSettingService.UpdateSolventPumpComPort(comPort);
                }
                else if (deviceType == DeviceType.Stirrer)
                {
                    await userSettingService.UpdateStirrerComPort(comPort);
                }
            }

            // A port left open but not verified is closed, so the attempt below opens it again.
            ClosePort();

            // Up to four attempts; after each failed one the code below moves to another untried
            // port before looping.
            int retries = 0;
            for (; retries < 4; retries++)
            {
                try
                {
                    LogInfo($"Trying to connect to board via {comPort}.");

                    if (!IsConnected)
                    {
                        // The port is recorded as tried before opening, so if opening throws, the
                        // next attempt picks a different port.
                        triedPorts.Add(comPort);
                        serialPort.Initialize(comPort);
                        this.OpenPort();
                        // Discarding both buffers and rebuilding the collections drops bytes and
                        // acks left from before this connection.
                        serialPort.DiscardInBuffer();
                        serialPort.DiscardOutBuffer();
                        SetupProperties();

                        await Task.Delay(2500);

                        LogInfo($"Connected to board via {comPort}.");
                        // Only Connected is raised here; IsConnectedAndVerified stays false until
                        // OnConnectedAndVerified is called.
                        OnConnected();
                        return;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Each failure is only logged; control falls through to choosing another port
                    // for the next attempt.
                    LogError(ex.Message);
                }
                catch (IOException ex)
                {
                    LogError(ex.Message);
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                }

                // Discovery happens here when the saved port was used first and then failed to
                // open.
                if (discoveredPorts == null)
                {
                    discoveredPorts = AnalyzerUtils.FindComPorts();
                    if (discoveredPorts.Count == 0)
                    {
                        LogInfo($"Could not find COM ports to connect to board.");
                        return;
                    }

                    if (discoveredPorts.Count > 2)
                    {
                        LogInfo($"Discovered too many Arduino COM ports.");
                        return;
                    }
                }

                // Example: main saved on COM3 fails, discovery finds COM3 and COM4, and the
                // stirrer is saved on COM4; COM3 is tried and COM4 is excluded, so no candidate is
                // left and Connect stops.
                if (!string.IsNullOrEmpty(secondDevicePort) && triedPorts.Count > 0)
                {
                    comPort = discoveredPorts.Where(x => x != secondDevicePort).Where(x => !triedPorts.Any(y => y == x)).FirstOrDefault();
                    if (string.IsNullOrEmpty(comPort))
                    {
                        LogInfo($"Could not find COM port for board.");
                        return;
                    }
                }
                else
                {
                    // Without a saved port for the other board, the first port not tried yet is
                    // taken.
                    comPort = discoveredPorts.Where(x => !triedPorts.Any(y => y == x)).FirstOrDefault();
                }

                // The new choice is saved before the next attempt, so a later Connect starts from
                // it even if this one ends early.
                if (deviceType == DeviceType.Main)
                {
                    await userSettingService.UpdateMainComPort(comPort);
                    await userSettingService.UpdateSolventPumpComPort(comPort);
                }
                else if (deviceType == DeviceType.Stirrer)
                {
                    await userSettingService.UpdateStirrerComPort(comPort);
                }
            }
        }

        /// <summary>
        /// The immediate and priority flags come from the command definition, so callers only
        /// choose whether to wait and whether to hold back while the queue is busy.
        /// </summary>
        public async Task QueueCommand(EmbeddedCommand command, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false, params object[] parameters)
        {
            await QueueCommand(command.CommandId, waitForCompletion, command.IsImmediateCmd, command.IsPriorityCmd, shouldWaitUntilQueueEmpty, parameters);
        }

        /// <summary>
        /// Builds a packet, queues it unless it is immediate, and starts sending if nothing is in
        /// flight; awaiting it can cover far more than this packet, as noted below.
        /// </summary>
        private async Task QueueCommand(short command, bool waitForCompletion = false, bool isImmediateCmd = false, bool isPriorityCmd = false, bool shouldWaitUntilQueueEmpty = false, params object[] parameters)
        {
            // With the port closed the command is dropped, not queued, and only an error is
            // logged.
            if (!serialPort.IsOpen)
            {
                string commandName = AnalyzerUtils.GetCommandName(command);
                LogError($"Hardware not connected yet. Tried running command: {command} --> {commandName}");
                return;
            }

            // Polls every 10 ms; because the in-flight packet stays at its queue head, this waits
            // while any queued packet is in flight.
            while (shouldWaitUntilQueueEmpty && (anyOngoingCommands && anyQueuedCommands))
            {
                await Task.Delay(10);
            }

            // The Guid tells apart packets with the same command id; ServiceCommandQueue compares
            // it to make sure it removes the packet that was sent.
            EmbeddedCommandPacket packet = new EmbeddedCommandPacket
            {
                Id = Guid.NewGuid(),
                IsImmediateCmd = isImmediateCmd,
                IsPriorityCmd = isPriorityCmd,
                Command = command,
                NotifyWhenDone = waitForCompletion,
                Parameters = parameters
            };

            // Immediate packets skip both queues and go out at once, even while a queued packet
            // awaits its ack.
            if (!isImmediateCmd)
            {
                if (isPriorityCmd)
                {
                    priorityCmdsToSend.Enqueue(packet);
                }
                else
                {
                    commandPackets.Enqueue(packet);
                }
            }

            // A cancel leaves the token source cancelled, so a fresh one is made before sending;
            // otherwise every wait would stop at once. Immediate commands need it too.
            if ((isImmediateCmd || !anyOngoingCommands) && waitForResponseCancellationToken.IsCancellationRequested)
            {
                waitForResponseCancellationToken = new CancellationTokenSource();
            }

            // A queued packet is sent now only if nothing is in flight; otherwise it goes out
            // later when the running packet is serviced and SendNextCommand runs.
            if (isImmediateCmd)
            {
                await SendCommand(packet);
            }
            else if (!anyOngoingCommands)
            {
                // SendCommand, ServiceCommandQueue and SendNextCommand await each other in a
                // chain, so this await returns only after every packet queued meanwhile has been
                // handled or the chain stops.
                await SendNextCommand();
            }
        }

        /// <summary>
        /// Peeks, never dequeues, so a packet stays queued while in flight; a regular packet goes
        /// out only when the priority queue is empty.
        /// </summary>
        private async Task SendNextCommand()
        {
            if (priorityCmdsToSend.Any())
            {
                if (priorityCmdsToSend.TryPeek(out EmbeddedCommandPacket packet))
                {
                    // Sends only when no packet is in flight, and claims that place at once, so
                    // two callers reaching this together do not both send the head packet.
                    if (Interlocked.CompareExchange(ref currentRunningCmd, packet, null) == null)
                    {
                        await SendCommand(packet);
                    }
                }
            }
            else if (commandPackets.Any() && commandPackets.TryPeek(out EmbeddedCommandPacket packet))
            {
                if (Interlocked.CompareExchange(ref currentRunningCmd, packet, null) == null)
                {
                    await SendCommand(packet);
                }
            }
        }

        /// <summary>
        /// Writes one packet, waits for its ack and optional response, then either services the
        /// queue or, after a cancel, restarts sending with a new token source.
        /// </summary>
        private async Task SendCommand(EmbeddedCommandPacket embeddedCommandPacket)
        {
            if (serialPort.IsOpen)
            {
                if (!embeddedCommandPacket.IsImmediateCmd)
                {
                    // Immediate packets are never stored here, so they never block or replace the
                    // queued packet in flight.
                    currentRunningCmd = embeddedCommandPacket;
                }
                this.WriteToSerialPort(embeddedCommandPacket);
                if (embeddedCommandPacket.Command != Commands.SystemHeartbeat.CommandId)
                    LogInfo($"{AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)} command sent.");
                else
                    LogTrace($"{AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)} command sent.");

                bool success = false;
                // ResetDevice is never waited on, so success stays false.
                if (embeddedCommandPacket.Command != Commands.ResetDevice.CommandId)
                {
                    // The ack must succeed before the response is waited on; the response wait
                    // runs only for packets queued with waitForCompletion.
                    success = await WaitCommandAck(embeddedCommandPacket);
                    if (success && embeddedCommandPacket.NotifyWhenDone)
                    {
                        LogInfo($"Waiting for {AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)} to finish.");
                        success &= await WaitCommandResponse(embeddedCommandPacket);
                    }
                }

                // A packet that failed or was not waited on is dequeued as well, while it is still
                // queued, so the commands behind it are still sent; the failure was reported above.
                bool isServiced = !waitForResponseCancellationToken.IsCancellationRequested
                    && (success || priorityCmdsToSend.Concat(commandPackets).Any(x => x.Id == embeddedCommandPacket.Id));
                if (!embeddedCommandPacket.IsImmediateCmd && !isServiced)
                {
                    // Cleared only while it still holds this packet; after a cancel another
                    // packet may already be in flight. A serviced packet is cleared once dequeued.
                    Interlocked.CompareExchange(ref currentRunningCmd, null, embeddedCommandPacket);
                }

                // Any cancel during the waits ends here: a new token source is made, and sending
                // restarts only for packets queued after the cancel, since the cancel replaced the
                // queues.
                if (waitForResponseCancellationToken.IsCancellationRequested)
                {
                    waitForResponseCancellationToken = new CancellationTokenSource();
                    if (anyQueuedCommands && !anyOngoingCommands)
                    {
                        await SendNextCommand();
                    }
                }
                else if (isServiced)
                {
                    try
                    {
                        await ServiceCommandQueue(embeddedCommandPacket);
                    }
                    finally
                    {
                        // Freed also when dequeuing throws, so later commands are still sent.
                        Interlocked.CompareExchange(ref currentRunningCmd, null, embeddedCommandPacket);
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms for up to 300000 ms (five minutes) for a response with the packet's
        /// command id, removes it, and returns true only if the board reported success.
        /// </summary>
        private async Task<bool> WaitCommandResponse(EmbeddedCommandPacket embeddedCommandPacket)
        {
            bool isSuccessful = false;
            try
            {
                // If the token is already cancelled, Task.Run throws TaskCanceledException before
                // the body runs, which the catch below turns into false.
                await Task.Run(async () =>
                {
                    var responseTimeout = 300000;

                    var sw = new System.Diagnostics.Stopwatch();
                    sw.Start();
                    while (!commandResponses.Any(x => x.Key == embeddedCommandPacket.Command) && sw.ElapsedMilliseconds < responseTimeout)
                    {
                        if (waitForResponseCancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        await Task.Delay(500);
                    }

                    // Removing the response consumes it, so the next packet with the same command
                    // id must wait for a new one.
                    if (!this.commandResponses.TryRemove(embeddedCommandPacket.Command, out var commandResponse))
                    {
                        var commandFailed = new CommandFailed()
                        {
                            Command = embeddedCommandPacket.Command,
                            Message = Commands.GetCmdErrorMessage(embeddedCommandPacket.Command) ?? $"No response received for command {embeddedCommandPacket.Command}."
                        };

                        LogError(commandFailed.Message);
                        OnCommandFailedReceived(commandFailed);
                    }
                    else if (!commandResponse.IsSuccessful)
                    {
                        var commandFailed = new CommandFailed()
                        {
                            Command = embeddedCommandPacket.Command,
                            Message = Commands.GetCmdErrorMessage(embeddedCommandPacket.Command) ?? $"Received response for command {embeddedCommandPacket.Command} --> {AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)}, but command has failed on embedded device."
                        };

                        LogError(commandFailed.Message);
                        OnCommandFailedReceived(commandFailed);
                    }
                    else
                    {
                        isSuccessful = true;
                        LogInfo($"{AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)} finished.");
                    }
                }, waitForResponseCancellationToken.Token);
            }
            catch (TaskCanceledException)
            {
                isSuccessful = false;
            }
            finally
            {
                // Any cancel forces false, even if a response had arrived, so SendCommand takes
                // its cancel path.
                if (waitForResponseCancellationToken.IsCancellationRequested)
                {
                    isSuccessful = false;
                    LogInfo($"Not waiting for {AnalyzerUtils.GetCommandName(embeddedCommandPacket.Command)} command as it was cancelled.");
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Allows up to five 2500 ms windows, polled every 50 ms, at most 12.5 s in all;
        /// SendCommand's write serves the first window and windows two to five each resend the
        /// packet.
        /// </summary>
        private async Task<bool> WaitCommandAck(EmbeddedCommandPacket packet)
        {
            bool isSuccessful = false;

            try
            {
                await Task.Run(async () =>
                {
                    var retryCount = 0;
                    var retryResponseTimeout = 2500;

                    var sw = new System.Diagnostics.Stopwatch();

                    var gotAck = false;
                    var commandName = AnalyzerUtils.GetCommandName(packet.Command);

                    while (retryCount < 5 && !gotAck)
                    {
                        if (retryCount > 0)
                        {
                            WriteToSerialPort(packet);
                            LogInfo($"{AnalyzerUtils.GetCommandName(packet.Command)} command sent ({retryCount}).");
                        }

                        sw.Restart();
                        while (sw.ElapsedMilliseconds < retryResponseTimeout)
                        {
                            // The ack is checked before the nack, so if both are pending for this
                            // command, the ack wins.
                            if (commandsAcked.TryRemove(packet.Command, out var ensureAckReceived))
                            {
                                OnCommandAcked(packet.Command);
                                gotAck = true;
                                isSuccessful = true;
                                break;
                            }
                            // A nack ends the current window early, and the next window resends,
                            // using one of the five tries.
                            if (commandsNacked.TryRemove(packet.Command, out var ensureNackReceived))
                            {
                                LogWarning($"Nack for command {packet.Command} --> {commandName}; Error: {ensureNackReceived.Error}");
                                break;
                            }
                            if (waitForResponseCancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                            await Task.Delay(50);
                        }

                        // A cancel stops the retries without counting a try, and no failure is
                        // reported below.
                        if (!waitForResponseCancellationToken.IsCancellationRequested)
                        {
                            retryCount++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (!gotAck && waitForResponseCancellationToken.IsCancellationRequested == false)
                    {
                        var commandFailed = new CommandFailed()
                        {
                            Command = packet.Command,
                            CommandName = commandName,
                            Message = Commands.GetCmdErrorMessage(packet.Command) ?? $"Failed to get an Ack for command {packet.Command} --> {commandName}"
                        };

                        LogError(commandFailed.Message);

                        // A heartbeat with no ack is logged but does not raise
                        // CommandFailedReceived.
                        if (packet.Command != Commands.SystemHeartbeat.CommandId)
                        {
                            OnCommandFailedReceived(commandFailed);
                        }
                    }
                }, waitForResponseCancellationToken.Token);
            }
            catch (TaskCanceledException)
            {
                isSuccessful = false;
            }
            finally
            {
                if (waitForResponseCancellationToken.IsCancellationRequested)
                {
                    isSuccessful = false;
                    LogInfo($"Not waiting for {AnalyzerUtils.GetCommandName(packet.Command)} command ack as it was cancelled.");
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Removes the finished packet from the head of its own queue, checks that it is the same
        /// packet by Id, then frees the in-flight place and starts the next send.
        /// </summary>
        private async Task ServiceCommandQueue(EmbeddedCommandPacket lastCmdSent)
        {
            if (!lastCmdSent.IsImmediateCmd)
            {
                // Example: priority P is sent while regular R waits; once P is acked, P is
                // dequeued here and SendNextCommand sends the next priority packet or, if none, R.
                if (lastCmdSent.IsPriorityCmd && !priorityCmdsToSend.IsEmpty)
                {
                    if (priorityCmdsToSend.TryDequeue(out var packet))
                    {
                        if (packet.Id != lastCmdSent.Id)
                        {
                            throw new Exception($"Priority cmd dequeuing ({packet.Command}) the wrong command ({lastCmdSent.Command}). Review queue/dequeue logic.");
                        }
                    }
                }
                else if (!lastCmdSent.IsPriorityCmd && !commandPackets.IsEmpty)
                {
                    if (commandPackets.TryDequeue(out var packet))
                    {
                        if (packet.Id != lastCmdSent.Id)
                        {
                            throw new Exception($"Regular cmd dequeuing ({packet.Command}) the wrong command ({lastCmdSent.Command}). Review queue/dequeue logic.");
                        }
                    }
                }
                else
                {
                    // Also thrown if the packet's queue was emptied, for example by
                    // SetupProperties; SendCommand's finally still frees the in-flight place.
                    throw new Exception($"Trying to dequeue ({lastCmdSent.Command}) when Command queues are empty. Review queue/dequeue logic.");
                }
            }

            // The place in flight is freed only now, so no caller sends the finished packet again.
            Interlocked.CompareExchange(ref currentRunningCmd, null, lastCmdSent);

            // An immediate packet dequeues nothing and never held the in-flight place, so it
            // starts no further send.
            if (!lastCmdSent.IsImmediateCmd && !anyOngoingCommands)
            {
                await SendNextCommand();
            }
        }

        /// <summary>
        /// Opening is skipped when the port is already open, so repeat calls do not fail on an open
        /// port.
        /// </summary>
        private protected void OpenPort()
        {
            if (!this.serialPort.IsOpen)
                this.serialPort.Open();
        }

        public void ClosePort()
        {
            if (IsConnected)
                serialPort.Close();
        }

        /// <summary>
        /// Serializes the whole packet with Json.NET and writes it as one newline-terminated line;
        /// write errors are logged, not thrown, so the ack wait simply times out and resends.
        /// </summary>
        private void WriteToSerialPort(EmbeddedCommandPacket packet)
        {
            try
            {
                var embeddedCommandJson = JsonConvert.SerializeObject(packet);
                LogTrace($"Sending: {embeddedCommandJson}");
                serialPort.Write(embeddedCommandJson + "\n");
            }
            catch (System.TimeoutException)
            {
                this.LogError("Serial port write timed out. Try power cycling system.");
            }
            catch (Exception ex)
            {
                this.LogError("Serial port write failed. Try power cycling system.");
                this.LogError(ex);
            }
        }

        /// <summary>
        /// TryAdd keeps the first unconsumed ack for a command id; another arriving before
        /// WaitCommandAck removes it is dropped.
        /// </summary>
        private void DataReceiver_CommandAckReceived(object sender, CommandAckReceivedEventArgs e)
        {
            commandsAcked.TryAdd(e.CommandAck.Command, e.CommandAck);
        }

        private void DataReceiver_CommandNackReceived(object sender, CommandNackReceivedEventArgs e)
        {
            commandsNacked.TryAdd(e.CommandNack.Command, e.CommandNack);
        }

        /// <summary>
        /// A response stays here until WaitCommandResponse removes it, so one that arrives with no
        /// wait running satisfies the next wait for that command id.
        /// </summary>
        private void DataReceiver_CommandResponseReceived(object sender, CommandResponseReceivedEventArgs e)
        {
            commandResponses.TryAdd(e.CommandResponse.Command, e.CommandResponse);
        }

        public void OnConnected()
        {
            // Null is passed as the event args.
            Connected?.Invoke(this, null);
        }

        public void OnConnectedAndVerified()
        {
            // The only place in this class that sets the flag to true; it is public so that the
            // code checking the board can mark the connection as verified.
            this.IsConnectedAndVerified = true;
            ConnectedAndVerified?.Invoke(this, null);
        }

        public void OnCommandFailedReceived(CommandFailed command)
        {
            CommandFailedReceived?.Invoke(this, new CommandFailedReceivedEventArgs(command));
        }

        /// <summary>
        /// Raised from inside WaitCommandAck's Task.Run, so handlers run on a thread-pool thread.
        /// </summary>
        private void OnCommandAcked(short commandId)
        {
            CommandAcked?.Invoke(this, commandId);
        }
    }
}
