/*
 * Turns newline-terminated JSON packets from a serial port into typed .NET events. The constructor
 * subscribes to the port's DataReceived event. Each notification runs ProcessData, which reads
 * whole lines, screens them with IsJsonObject and deserializes each one into a ReceivePacket.
 * ProcessJsonObject then picks a Process method by the packet's ObjectType. That method converts
 * the loosely typed payload with GetDeserializedObject and hands it to an On method, which may log
 * and then invokes the event synchronously. The only shared state is the serialPort field.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Services;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    /// <summary>
    /// Reads the newline-terminated JSON packets waiting on the serial port, routes each by its
    /// objectType field, and raises the matching typed event. Any exception during parsing, routing
    /// or a handler is logged, never rethrown.
    /// </summary>
    public class DataReceiver<T> : DeviceBasedCommon, IMainDataReceiver, IStirrerDataReceiver where T : ISerialPort

    {
        /// <summary>
        /// Set once in the constructor and read by both the DataReceived handler and ProcessData,
        /// so every read comes from the port whose event this instance subscribed to.
        /// </summary>
        private readonly ISerialPort serialPort;

        /// <summary>
        /// Raised after the ack is logged: at trace level for the heartbeat command and at info
        /// level for every other command.
        /// </summary>
        public event EventHandler<CommandAckReceivedEventArgs> CommandAckReceived;

        public event EventHandler<CommandNackReceivedEventArgs> CommandNackReceived;

        public event EventHandler<CommandResponseReceivedEventArgs> CommandResponseReceived;

        public event EventHandler<CommandFailedReceivedEventArgs> CommandFailedReceived;

        public event EventHandler<HardwareMessageReceivedEventArgs> MessageReceived;

        public event EventHandler<MeasurementDataReceivedEventArgs> MeasurementDataReceived;

        public event EventHandler<CalibrationValuesReceivedEventArgs> CalibrationValuesReceived;

        public event EventHandler<PidConstantsReceivedEventArgs> PidConstantsReceived;

        public event EventHandler<TemperatureDataReceivedEventArgs> TemperatureDataReceived;

        /// <summary>
        /// From here down, the events carry the bare converted payload (a string, number or
        /// Position) rather than an EventArgs wrapper.
        /// </summary>
        public event EventHandler<string> AutoSamplerVersionReceived;

        public event EventHandler<string> AutoSamplerErrorCodeReceived;

        public event EventHandler<Position> AutoSamplerPositionReceived;

        public event EventHandler<int> SyringePositionReceived;

        public event EventHandler<int> SyringeErrorCodeReceived;

        public event EventHandler<double> BalanceWeightReceived;

        public event EventHandler<int> BoardNumberReceived;

        public event EventHandler<double> StirrerCurrentReceived;

        /// <summary>
        /// Carries a 16-bit value, so its payload must fit in the range -32768 to 32767 to be
        /// converted at all.
        /// </summary>
        public event EventHandler<Int16> SolventPumpSafetyReceived;


        /// <summary>
        /// The logging service goes to the base class, which supplies the LogError, LogInfo and
        /// LogTrace calls used throughout.
        /// </summary>
        public DataReceiver(ILoggingService loggingService, T serialPort):base(loggingService)

        {
            this.serialPort = serialPort;
            serialPort.DataReceived -= SerialPort_DataReceived;
            // From here on, parsing and every event below run on whatever thread the port raises
            // DataReceived on.
            serialPort.DataReceived += SerialPort_DataReceived;
        }

        private void SerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // A notification that arrives while the port is closed is ignored, so nothing tries to
            // read a closed port.
            if (serialPort.IsOpen)
            {
                ProcessData();
            }
        }

        public void ProcessData()
        {
            // Checked again because ProcessData is public and can be called without going through
            // the DataReceived handler. Lines are read until the buffer is empty, because several
            // packets can arrive together and raise a single DataReceived event.
            while (serialPort.IsOpen && serialPort.BytesToRead > 0)
            {
                // Starts empty so the general catch can still print the line, as an empty string,
                // when ReadTo itself throws before assigning it.
                string line = string.Empty;
                try
                {
                    // ReadTo blocks until a newline or the port's read timeout, and the returned
                    // text excludes the newline.
                    line = serialPort.ReadTo("\n");
                    // Lines that fail the check are dropped without logging and the loop moves on.
                    // An example is a blank line left by a stray newline.
                    if (IsJsonObject(line))
                    {
                        // The packet's Object property stays loosely typed here. Each Process
                        // method converts it to its own type later.
                        var receivePacket = JsonConvert.DeserializeObject<ReceivePacket>(line);
                        // ProcessJsonObject catches its own exceptions, handler exceptions
                        // included, so those never reach the catch blocks below and never end the
                        // loop.
                        ProcessJsonObject(receivePacket);
                    }
                }
                catch (TimeoutException exception)
                {
                    LogError("Serial port read timed out. Try power cycling system.");
                    LogError(exception);
                    // A line still without its newline waits for the next DataReceived event.
                    break;
                }
                catch (Exception exception)
                {
                    // Bad JSON and other non-timeout failures are logged with the raw line, and
                    // the loop goes on with the next buffered line.
                    LogError("Invalid JSON " + line);
                    LogError(exception);
                }
            }
        }

        /// <summary>
        /// A cheap screen, not a parser. It needs a leading '{' or '[' and equal counts of each
        /// bracket pair, counting brackets inside string values too. For example, {"a":1} gives 1
        /// and 1 and passes, while {"a":{"b":1} gives 2 and 1 and fails. {"a":"x} passes with 1 and
        /// 1, then fails to deserialize and is logged by the caller.
        /// </summary>
        private bool IsJsonObject(string data)
        {
            // Trimming affects only this local copy, so a trailing carriage return left by
            // ReadTo("\n") doesn't block the StartsWith test. The caller still deserializes the
            // untrimmed line.
            data = data.Trim();
            var openCurly = data.Where(x => x == '{').Count();
            var closeCurly = data.Where(x => x == '}').Count();
            var openingBracket = data.Where(x => x == '[').Count();
            var closingBracket = data.Where(x => x == ']').Count();
            if (data.StartsWith("{") || data.StartsWith("["))
            {
                if (openCurly == closeCurly && openingBracket == closingBracket)
                {
                    return true;
                }
            }
            return false;
        }

        private void ProcessJsonObject(ReceivePacket receivePacket)
        {
            try
            {
                // Each recognised ObjectType goes to exactly one Process method. Types without a
                // case hit the default and are dropped without logging or any event.
                switch (receivePacket.ObjectType)
                {
                    case ReceiveObjectType.Measurement:
                        ProcessMeasurement(receivePacket);
                        break;

                    case ReceiveObjectType.CalibrationValues:
                        ProcessCalibrationValues(receivePacket);
                        break;

                    case ReceiveObjectType.PidConstants:
                        ProcessPidConstants(receivePacket);
                        break;

                    case ReceiveObjectType.Message:
                        ProcessMessage(receivePacket);
                        break;

                    case ReceiveObjectType.CommandFailed:
                        ProcessCommandFailed(receivePacket);
                        break;

                    case ReceiveObjectType.CommandIsDone:
                        ProcessCommandResponse(receivePacket);
                        break;

                    case ReceiveObjectType.CommandAck:
                        ProcessCommandAck(receivePacket);
                        break;

                    case ReceiveObjectType.CommandNack:
                        ProcessCommandNack(receivePacket);
                        break;
                                        
                    case ReceiveObjectType.Temperature:
                        ProcessTemperature(receivePacket);
                        break;

                    case ReceiveObjectType.AutoSamplerVersion:
                        ProcessAutoSamplerVersion(receivePacket);
                        break;

                    case ReceiveObjectType.SyringePosition:
                        ProcessSyringePosition(receivePacket);
                        break;

                    case ReceiveObjectType.SyringeErrorCode:
                        ProcessSyringeErrorCode(receivePacket);
                        break;

                    case ReceiveObjectType.AutoSamplerErrorCode:
                        ProcessAutoSamplerErrorCode(receivePacket);
                        break;

                    case ReceiveObjectType.AutoSamplerPosition:
                        ProcessAutoSamplerPosition(receivePacket);
                        break;

                    case ReceiveObjectType.BalanceWeight:
                        ProcessBalanceWeight(receivePacket);
                        break;

                    case ReceiveObjectType.BoardNumber:
                        ProcessBoardNumber(receivePacket);
                        break;

                    case ReceiveObjectType.StirrerCurrent:
                        ProcessStirrerCurrent(receivePacket);
                        break;
                    case ReceiveObjectType.SolventPumpSafety:
                        ProcessSolventPumpSafety(receivePacket);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                // Unlike the catch in ProcessData, this logs only the exception and not the raw
                // line that carried the packet.
                LogError(exception);
            }
        }

        /// <summary>
        /// Converts by a round trip. The loosely typed payload, such as a JSON token or a boxed
        /// primitive, is written back to JSON text and read again as TObject. For example, a
        /// payload of 42 becomes "42" and then the int 42. A JSON null yields null for reference
        /// types and throws for value types such as int, which ProcessJsonObject's catch logs.
        /// </summary>
        private TObject GetDeserializedObject<TObject>(object jsonObject)
        {
            return JsonConvert.DeserializeObject<TObject>(JsonConvert.SerializeObject(jsonObject)); 
        }

        private void ProcessTemperature(ReceivePacket receivePacket)
        {


            var temperature = GetDeserializedObject<TemperatureDto>(receivePacket.Object);
            // This is the only processor that tests for null. A packet whose payload is JSON null
            // therefore raises no temperature event.
            if (temperature != null)
            {
                OnTemperatureDataReceived(new TemperatureDataReceivedEventArgs(temperature));
            }
        }

        private void ProcessMeasurement(ReceivePacket receivePacket)
        {
            // No null test here: a JSON null payload reaches the event args as null.
            var measurement = GetDeserializedObject<MeasurementDto>(receivePacket.Object);
            OnMeasurementDataReceived(new MeasurementDataReceivedEventArgs(measurement));
        }

        private void ProcessCalibrationValues(ReceivePacket receivePacket)
        {
            var calibrationValues = GetDeserializedObject<CalibrationValues>(receivePacket.Object);
            OnCalibrationValuesReceived(new CalibrationValuesReceivedEventArgs(calibrationValues));
        }

        private void ProcessPidConstants(ReceivePacket receivePacket)
        {
            var pidConstants = GetDeserializedObject<Core.DataTransferObjects.PidConstants>(receivePacket.Object);
            OnPidConstantsReceived(new PidConstantsReceivedEventArgs(pidConstants));
        }

        private void ProcessCommandAck(ReceivePacket receivePacket)
        {
            var commandAck = GetDeserializedObject<CommandAck>(receivePacket.Object);
            OnCommandAckReceived(new CommandAckReceivedEventArgs(commandAck));
        }

        private void ProcessCommandNack(ReceivePacket receivePacket)
        {
            var commandNack = GetDeserializedObject<CommandNack>(receivePacket.Object);
            OnCommandNackReceived(new CommandNackReceivedEventArgs(commandNack));
        }

        private void ProcessCommandResponse(ReceivePacket receivePacket)
        {
            var commandResponse = GetDeserializedObject<CommandResponse>(receivePacket.Object);
            OnCommandResponseReceived(new CommandResponseReceivedEventArgs(commandResponse));
        }

        private void ProcessCommandFailed(ReceivePacket receivePacket)
        {
            var commandFailed = GetDeserializedObject<CommandFailed>(receivePacket.Object);
            OnCommandFailedReceived(new CommandFailedReceivedEventArgs(commandFailed));
        }

        private void ProcessMessage(ReceivePacket receivePacket)
        {
            var message = GetDeserializedObject<HardwareMessage>(receivePacket.Object);
            OnMessageReceived(new HardwareMessageReceivedEventArgs(message));
        }

    
        private void ProcessSyringePosition(ReceivePacket receivePacket)
        {
            // A JSON null or non-numeric payload throws during conversion, so no syringe position
            // event is raised for that packet.
            var syringePosition = GetDeserializedObject<int>(receivePacket.Object);
            OnSyringePositionReceived(syringePosition);
        }

        private void ProcessSyringeErrorCode(ReceivePacket receivePacket)
        {
            var errorCode = GetDeserializedObject<int>(receivePacket.Object);
            OnSyringeErrorCodeReceived(errorCode);
        }


        private void ProcessAutoSamplerVersion(ReceivePacket receivePacket)
        {
            // Reference type, so a JSON null payload is passed on to subscribers as null.
            var version = GetDeserializedObject<string>(receivePacket.Object);
            OnAutoSamplerVersionReceived(version);
        }

        private void ProcessAutoSamplerErrorCode(ReceivePacket receivePacket)
        {
            var errorCode = GetDeserializedObject<string>(receivePacket.Object);
            OnAutoSamplerErrorCodeReceived(errorCode);
        }

        private void ProcessAutoSamplerPosition(ReceivePacket receivePacket)
        {
            // Position is converted the same way as the DTOs, so its JSON field names must match
            // what Json.NET maps onto that type.
            var position = GetDeserializedObject<Position>(receivePacket.Object);
            OnAutoSamplerPositionReceived(position);
        }

        private void ProcessBalanceWeight(ReceivePacket receivePacket)
        {
            // Balance weight and stirrer current use double, so an integer payload such as 5
            // converts to 5.0.
            var weight = GetDeserializedObject<double>(receivePacket.Object);
            OnBalanceWeightReceived(weight);
        }

        private void ProcessBoardNumber(ReceivePacket receivePacket)
        {
            var boardNumber = GetDeserializedObject<int>(receivePacket.Object);
            OnBoardNumberReceived(boardNumber);
        }

        private void ProcessStirrerCurrent(ReceivePacket receivePacket)
        {
            var reading = GetDeserializedObject<double>(receivePacket.Object);
            OnStirrerCurrentReceived(reading);
        }

        private void ProcessSolventPumpSafety(ReceivePacket receivePacket)
        {
            // A value outside the Int16 range, for example 40000, makes the conversion throw.
            // ProcessJsonObject logs that and raises no event.
            var adcValue = GetDeserializedObject<Int16>(receivePacket.Object);
            OnSolventPumpSafetyReceived(adcValue);
        }

        protected void OnCommandAckReceived(CommandAckReceivedEventArgs e)
        {
            // Reads e.CommandAck.Command, so a null ack payload throws here, before any event is
            // raised, and the throw is logged by ProcessJsonObject.
            if (e.CommandAck.Command != Commands.SystemHeartbeat.CommandId)
            {
                LogInfo(AnalyzerUtils.GetCommandName(e.CommandAck.Command) + " command ack received.");
            }
            else
            {
                LogTrace(AnalyzerUtils.GetCommandName(e.CommandAck.Command) + " command ack received.");
            }

            // Invoked synchronously on the reading thread, so a slow subscriber delays reading of
            // the next buffered line. With no subscribers, the null-conditional call does nothing.
            CommandAckReceived?.Invoke(this, e);
        }

        protected void OnCommandNackReceived(CommandNackReceivedEventArgs e)
        {
            // Nacks are always logged at info level and are not filtered by command the way acks
            // are.
            LogInfo(AnalyzerUtils.GetCommandName(e.CommandNack.Command) + " command nack received.");
            CommandNackReceived?.Invoke(this, e);
        }

        protected void OnCommandResponseReceived(CommandResponseReceivedEventArgs e)
        {
            // IsSuccessful only chooses the log wording. The same CommandResponseReceived event is
            // raised in both cases.
            if (e.CommandResponse.IsSuccessful)
            {
                LogInfo(AnalyzerUtils.GetCommandName(e.CommandResponse.Command) + " command successful response received.");
            }
            else
            {
                LogInfo(AnalyzerUtils.GetCommandName(e.CommandResponse.Command) + " command failed response received.");
            }

            CommandResponseReceived?.Invoke(this, e);
        }

        protected void OnCommandFailedReceived(CommandFailedReceivedEventArgs e)
        {
            // Separate from a CommandIsDone response that reports failure: this comes from its own
            // packet type and has its own event.
            LogInfo(AnalyzerUtils.GetCommandName(e.CommandFailed.Command) + " command failed received.");
            CommandFailedReceived?.Invoke(this, e);
        }

        /// <summary>
        /// This and the raisers below it don't log. They only pass the args on to subscribers, and
        /// do nothing when there are none.
        /// </summary>
        protected void OnMessageReceived(HardwareMessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        protected void OnMeasurementDataReceived(MeasurementDataReceivedEventArgs e)
        {
            MeasurementDataReceived?.Invoke(this, e);
        }

        protected void OnCalibrationValuesReceived(CalibrationValuesReceivedEventArgs e)
        {
            CalibrationValuesReceived?.Invoke(this, e);
        }

        protected void OnPidConstantsReceived(PidConstantsReceivedEventArgs e)
        {
            PidConstantsReceived?.Invoke(this, e);
        }

        protected void OnTemperatureDataReceived(TemperatureDataReceivedEventArgs e)
        {
            TemperatureDataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Passes the version string through unchanged, including null when the packet's payload
        /// was JSON null.
        /// </summary>
        protected void OnAutoSamplerVersionReceived(string version)
        {
            AutoSamplerVersionReceived?.Invoke(this, version);
        }

        protected void OnAutoSamplerErrorCodeReceived(string errorCode)
        {
            AutoSamplerErrorCodeReceived?.Invoke(this, errorCode);
        }

        protected void OnAutoSamplerPositionReceived(Position position)
        {
            AutoSamplerPositionReceived?.Invoke(this, position);
        }

        /// <summary>
        /// Value-type payloads such as this one can't be null here, because a null payload already
        /// failed during conversion.
        /// </summary>
        protected void OnSyringePositionReceived(int syringePosition)
        {
            SyringePositionReceived?.Invoke(this, syringePosition);
        }

        protected void OnSyringeErrorCodeReceived(int errorCode)
        {
            SyringeErrorCodeReceived?.Invoke(this, errorCode);
        }

        protected void OnBalanceWeightReceived(double balanceWeight)
        {
            BalanceWeightReceived?.Invoke(this, balanceWeight);
        }

        protected void OnBoardNumberReceived(int boardNumber)
        {
            BoardNumberReceived?.Invoke(this, boardNumber);
        }

        protected void OnStirrerCurrentReceived(double stirrerCurrent)
        {
            StirrerCurrentReceived?.Invoke(this, stirrerCurrent);
        }

        /// <summary>
        /// The value arrives already range-checked by the Int16 conversion in
        /// ProcessSolventPumpSafety.
        /// </summary>
        protected void OnSolventPumpSafetyReceived(Int16 adcValue)
        {
            SolventPumpSafetyReceived?.Invoke(this, adcValue);
        }
    }
}
