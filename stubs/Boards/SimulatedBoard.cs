// Stand-in for the firmware of the analyzer's boards (a device), so the program's own
// HardwareService, DataSender, DataReceiver and InherentViscosityAnalyzer can run their jobs here.
// This file is the wire protocol both boards share:
// - Write takes newline-terminated JSON packets {"Command":id,"Parameters":[..]|null,"NotifyWhenDone":b}.
//   Every packet gets one commandAck (ResetDevice 0x1006 gets none: DataSender never waits for
//   it), then the command's own reply if it has one, then commandIsDone when NotifyWhenDone.
// - Replies are lines {"objectType":"<tag>","object":<payload>}. One background thread hands them
//   out one at a time: it moves the next line where ReadTo finds it and raises DataReceived once,
//   and only raises the next one after the handlers return. Nothing is raised inside Write, so a
//   handler that writes (DataSender does) cannot re-enter itself.
// - Streams (measurement, temperature, ...) are made by a second background thread, every period.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelsaRio.InherentViscosity.Stubs.Boards
{
    /// <summary>One packet as it reached a board.</summary>
    public sealed class ReceivedCommand
    {
        public ReceivedCommand(short command, string[] parameters, bool notifyWhenDone, string json)
        {
            Command = command;
            Parameters = parameters;
            NotifyWhenDone = notifyWhenDone;
            Json = json;
            Name = typeof(Commands).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(EmbeddedCommand))
                .Select(f => (EmbeddedCommand)f.GetValue(null))
                .FirstOrDefault(c => c.CommandId == command)?.Name;
        }

        public short Command { get; }

        /// <summary>Catalogue name from Core's Commands, or null for an unknown id.</summary>
        public string Name { get; }

        /// <summary>
        /// Each parameter as invariant text, the same whether it was sent as a number or a string:
        /// 100, 100.0 and "100" all read "100". Empty when the packet had none or null.
        /// </summary>
        public IReadOnlyList<string> Parameters { get; }

        public bool NotifyWhenDone { get; }

        /// <summary>The packet line exactly as written.</summary>
        public string Json { get; }

        public override string ToString() => $"{Name ?? "?"} (0x{Command:X4}) [{string.Join(", ", Parameters)}]{(NotifyWhenDone ? " notify" : "")}";
    }

    /// <summary>
    /// The protocol both boards share. A board answers its own commands in HandleCommand; anything
    /// it does not know is only acked (and reported done when asked).
    /// </summary>
    public abstract class SimulatedBoard : ISerialPort
    {
        private static readonly ConstructorInfo eventArgsConstructor = typeof(SerialDataReceivedEventArgs)
            .GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(SerialData) }, null);

        /// <summary>Guards all board state; subclasses take it for their own state too.</summary>
        protected readonly object Sync = new object();

        private readonly List<(string Tag, string Line)> outbox = new List<(string, string)>();
        private readonly Queue<string> readable = new Queue<string>();
        private readonly List<ReceivedCommand> received = new List<ReceivedCommand>();
        private readonly Dictionary<string, Periodic> streams = new Dictionary<string, Periodic>();
        private readonly StringBuilder input = new StringBuilder();
        private readonly Stopwatch uptime = Stopwatch.StartNew();
        private bool isOpen;
        private int generation;

        protected SimulatedBoard(int boardNumber)
        {
            BoardNumber = boardNumber;
        }

        public event SerialDataReceivedEventHandler DataReceived;

        public string PortName { get; private set; }

        public bool IsOpen { get { lock (Sync) return isOpen; } }

        /// <summary>The characters of the lines ReadTo can take now, each with its newline.</summary>
        public int BytesToRead { get { lock (Sync) return readable.Sum(x => x.Length + 1); } }

        /// <summary>How long ReadTo waits for a line before TimeoutException (the real port: 1000).</summary>
        public int ReadTimeoutMs { get; set; } = 1000;

        /// <summary>
        /// Every stream period asked for is multiplied by this (at least 1 ms), so a test can run
        /// the host's sampling faster without changing its settings. 1 = as asked.
        /// </summary>
        public double PeriodScale { get; set; } = 1.0;

        /// <summary>Answer to GetBoardNumber; SetBoardNumber changes it.</summary>
        public int BoardNumber { get; set; }

        /// <summary>Answer to GetCalibrationValues; the Set...Gain/Offset commands change it.</summary>
        public CalibrationValues CalibrationValues { get; } = new CalibrationValues
        {
            Temperature1Gain = 1, Temperature2Gain = 1, Temperature3Gain = 1, Temperature4Gain = 1,
            Pressure1Gain = 1, Pressure2Gain = 1, IvOutputGain = 1, StirrerHeaterTempGain = 1,
            SolventPumpSafetyPressureGain = 1,
        };

        /// <summary>Answer to GetPidConstants; the Set...Kp/Ki/Kd commands change it.</summary>
        public PidConstants PidConstants { get; } = new PidConstants
        {
            HeaterKp = 2, HeaterKi = 0.5, HeaterKd = 0.1, PeltierKp = 2, PeltierKi = 0.5, PeltierKd = 0.1,
            StirrerHeaterKp = 2, StirrerHeaterKi = 0.5, StirrerHeaterKd = 0.1, HtlKp = 2, HtlKi = 0.5, HtlKd = 0.1,
        };

        /// <summary>Every packet that reached this board, in order (a copy).</summary>
        public IReadOnlyList<ReceivedCommand> ReceivedCommands { get { lock (Sync) return received.ToArray(); } }

        public void ClearReceivedCommands()
        {
            lock (Sync) received.Clear();
        }

        /// <summary>Waits until at least count packets with this id have reached the board.</summary>
        public bool WaitForCommand(short commandId, int timeoutMs = 10000, int count = 1)
        {
            var deadline = uptime.ElapsedMilliseconds + timeoutMs;
            lock (Sync)
            {
                while (received.Count(c => c.Command == commandId) < count)
                {
                    var left = deadline - uptime.ElapsedMilliseconds;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(Sync, (int)left);
                }
                return true;
            }
        }

        #region ISerialPort

        public void Initialize(string portName)
        {
            PortName = portName;
        }

        public void Open()
        {
            lock (Sync)
            {
                if (isOpen)
                    return;
                isOpen = true;
                var myGeneration = ++generation;
                new Thread(() => DispatchLoop(myGeneration)) { IsBackground = true, Name = GetType().Name + " dispatch" }.Start();
                new Thread(() => ClockLoop(myGeneration)) { IsBackground = true, Name = GetType().Name + " clock" }.Start();
            }
        }

        /// <summary>Stops the streams and drops unread lines; other board state is kept.</summary>
        public void Close()
        {
            lock (Sync)
            {
                isOpen = false;
                streams.Clear();
                outbox.Clear();
                readable.Clear();
                input.Clear();
                Monitor.PulseAll(Sync);
            }
        }

        public string ReadTo(string v)
        {
            var deadline = uptime.ElapsedMilliseconds + ReadTimeoutMs;
            lock (Sync)
            {
                while (readable.Count == 0)
                {
                    if (!isOpen)
                        throw new InvalidOperationException("The port is closed.");
                    var left = deadline - uptime.ElapsedMilliseconds;
                    if (left <= 0)
                        throw new TimeoutException("The operation has timed out.");
                    Monitor.Wait(Sync, (int)left);
                }
                return readable.Dequeue();
            }
        }

        public void Write(string v)
        {
            var lines = new List<string>();
            lock (Sync)
            {
                if (!isOpen)
                    throw new InvalidOperationException("The port is closed.");
                input.Append(v);
                var text = input.ToString();
                var end = text.LastIndexOf('\n');
                if (end < 0)
                    return;
                input.Remove(0, end + 1);
                lines.AddRange(text.Substring(0, end).Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0));
            }

            foreach (var line in lines)
                Receive(line);
        }

        public void DiscardInBuffer()
        {
            lock (Sync)
            {
                outbox.Clear();
                readable.Clear();
            }
        }

        public void DiscardOutBuffer()
        {
            lock (Sync) input.Clear();
        }

        #endregion

        #region For the boards

        /// <summary>Handles a board's own command, called under Sync after the ack was queued.</summary>
        protected abstract void HandleCommand(ReceivedCommand command);

        /// <summary>ResetDevice: back to power-on state, called under Sync after the streams stopped.</summary>
        protected abstract void OnReset();

        /// <summary>Queues one reply line.</summary>
        protected void Reply(string tag, object payload)
        {
            lock (Sync)
            {
                outbox.Add((tag, JsonConvert.SerializeObject(new { objectType = tag, @object = payload })));
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>
        /// Sends a line with this tag every periodMs (scaled by PeriodScale) until StopStream; a
        /// second start under the same key changes the period; 0 or less stops it.
        /// </summary>
        protected void StartStream(string key, string tag, int periodMs, Func<object> payload)
        {
            lock (Sync)
            {
                if (periodMs <= 0)
                {
                    streams.Remove(key);
                    return;
                }
                var period = Math.Max(1, (int)Math.Round(periodMs * PeriodScale));
                streams[key] = new Periodic { Tag = tag, PeriodMs = period, NextDueMs = uptime.ElapsedMilliseconds + period, Payload = payload };
            }
        }

        protected void StopStream(string key)
        {
            lock (Sync) streams.Remove(key);
        }

        /// <summary>Drops lines with this tag that were queued but not yet handed to the host.</summary>
        protected void DropQueued(string tag)
        {
            lock (Sync) outbox.RemoveAll(x => x.Tag == tag);
        }

        protected bool IsStreaming(string key)
        {
            lock (Sync) return streams.ContainsKey(key);
        }

        protected long UptimeMs => uptime.ElapsedMilliseconds;

        protected static double Number(ReceivedCommand command, int index, double fallback = 0)
        {
            return command.Parameters.Count > index &&
                double.TryParse(command.Parameters[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? value : fallback;
        }

        protected static string Text(ReceivedCommand command, int index, string fallback = "")
        {
            return command.Parameters.Count > index ? command.Parameters[index] : fallback;
        }

        #endregion

        private sealed class Periodic
        {
            public string Tag;
            public int PeriodMs;
            public long NextDueMs;
            public Func<object> Payload;
        }

        private void Receive(string line)
        {
            JObject packet;
            try
            {
                using var reader = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None };
                packet = JObject.Load(reader);
            }
            catch (JsonException)
            {
                // Not a packet; the firmware ignores it too.
                return;
            }

            var id = packet.Value<short?>("Command") ?? -1;
            var parameters = (packet["Parameters"] as JArray)?.Select(ParameterText).ToArray() ?? new string[0];
            var command = new ReceivedCommand(id, parameters, packet.Value<bool?>("NotifyWhenDone") ?? false, line);

            lock (Sync)
            {
                received.Add(command);
                Monitor.PulseAll(Sync);

                if (id == Commands.ResetDevice.CommandId)
                {
                    streams.Clear();
                    outbox.Clear();
                    OnReset();
                    return;
                }

                Reply("commandAck", new { Command = id });
                if (!HandleCommon(command))
                    HandleCommand(command);
                if (command.NotifyWhenDone)
                    Reply("commandIsDone", new { Command = id, IsSuccessful = true });
            }
        }

        private static string ParameterText(JToken token)
        {
            return token is JValue value
                ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) ?? "null"
                : token.ToString(Formatting.None);
        }

        /// <summary>Commands both boards answer the same way (DeviceType.All in the catalogue).</summary>
        private bool HandleCommon(ReceivedCommand command)
        {
            var id = command.Command;
            if (id == Commands.GetBoardNumber.CommandId)
                Reply("boardNumber", BoardNumber);
            else if (id == Commands.SetBoardNumber.CommandId)
                BoardNumber = (int)Number(command, 0, BoardNumber);
            else if (id == Commands.GetCalibrationValues.CommandId)
                Reply("calibrationValues", CalibrationValues);
            else if (id == Commands.GetPidConstants.CommandId)
                Reply("pidConstants", PidConstants);
            else if (id == Commands.GetMemoryUsage.CommandId)
                Reply("message", new { MessageType = 2, Time = UptimeMs, Source = "Memory", Message = "Free memory: 2048 bytes" });
            else if (Setters.TryGetValue(id, out var set))
                set(this, Number(command, 0));
            else
                return false;
            return true;
        }

        private static readonly Dictionary<short, Action<SimulatedBoard, double>> Setters = new Dictionary<short, Action<SimulatedBoard, double>>
        {
            [Commands.SetPressure1Offset.CommandId] = (b, x) => b.CalibrationValues.Pressure1Offset = x,
            [Commands.SetPressure1Gain.CommandId] = (b, x) => b.CalibrationValues.Pressure1Gain = x,
            [Commands.SetPressure2Offset.CommandId] = (b, x) => b.CalibrationValues.Pressure2Offset = x,
            [Commands.SetPressure2Gain.CommandId] = (b, x) => b.CalibrationValues.Pressure2Gain = x,
            [Commands.SetTemperature1Offset.CommandId] = (b, x) => b.CalibrationValues.Temperature1Offset = x,
            [Commands.SetTemperature1Gain.CommandId] = (b, x) => b.CalibrationValues.Temperature1Gain = x,
            [Commands.SetTemperature2Offset.CommandId] = (b, x) => b.CalibrationValues.Temperature2Offset = x,
            [Commands.SetTemperature2Gain.CommandId] = (b, x) => b.CalibrationValues.Temperature2Gain = x,
            [Commands.SetTemperature3Offset.CommandId] = (b, x) => b.CalibrationValues.Temperature3Offset = x,
            [Commands.SetTemperature3Gain.CommandId] = (b, x) => b.CalibrationValues.Temperature3Gain = x,
            [Commands.SetTemperature4Offset.CommandId] = (b, x) => b.CalibrationValues.Temperature4Offset = x,
            [Commands.SetTemperature4Gain.CommandId] = (b, x) => b.CalibrationValues.Temperature4Gain = x,
            [Commands.SetStirrerHeaterTempOffset.CommandId] = (b, x) => b.CalibrationValues.StirrerHeaterTempOffset = x,
            [Commands.SetStirrerHeaterTempGain.CommandId] = (b, x) => b.CalibrationValues.StirrerHeaterTempGain = x,
            [Commands.SetHeaterKp.CommandId] = (b, x) => b.PidConstants.HeaterKp = x,
            [Commands.SetHeaterKi.CommandId] = (b, x) => b.PidConstants.HeaterKi = x,
            [Commands.SetHeaterKd.CommandId] = (b, x) => b.PidConstants.HeaterKd = x,
            [Commands.SetPeltierKp.CommandId] = (b, x) => b.PidConstants.PeltierKp = x,
            [Commands.SetPeltierKi.CommandId] = (b, x) => b.PidConstants.PeltierKi = x,
            [Commands.SetPeltierKd.CommandId] = (b, x) => b.PidConstants.PeltierKd = x,
            [Commands.SetStirrerHeaterKp.CommandId] = (b, x) => b.PidConstants.StirrerHeaterKp = x,
            [Commands.SetStirrerHeaterKi.CommandId] = (b, x) => b.PidConstants.StirrerHeaterKi = x,
            [Commands.SetStirrerHeaterKd.CommandId] = (b, x) => b.PidConstants.StirrerHeaterKd = x,
            [Commands.SetHtlKp.CommandId] = (b, x) => b.PidConstants.HtlKp = x,
            [Commands.SetHtlKi.CommandId] = (b, x) => b.PidConstants.HtlKi = x,
            [Commands.SetHtlKd.CommandId] = (b, x) => b.PidConstants.HtlKd = x,
        };

        private bool Running(int myGeneration) => isOpen && generation == myGeneration;

        private void DispatchLoop(int myGeneration)
        {
            // DataReceiver ignores the args; the real type has only an internal constructor.
            var args = (SerialDataReceivedEventArgs)eventArgsConstructor?.Invoke(new object[] { SerialData.Chars });
            while (true)
            {
                lock (Sync)
                {
                    while (Running(myGeneration) && outbox.Count == 0)
                        Monitor.Wait(Sync);
                    if (!Running(myGeneration))
                        return;
                    readable.Enqueue(outbox[0].Line);
                    outbox.RemoveAt(0);
                    Monitor.PulseAll(Sync);
                }

                try
                {
                    DataReceived?.Invoke(this, args);
                }
                catch (Exception)
                {
                    // A throwing handler must not stop the board; the real port swallows it too.
                }
            }
        }

        private void ClockLoop(int myGeneration)
        {
            while (true)
            {
                long wait = 20;
                lock (Sync)
                {
                    if (!Running(myGeneration))
                        return;
                    var now = uptime.ElapsedMilliseconds;
                    foreach (var stream in streams.Values.ToList())
                    {
                        if (stream.NextDueMs <= now)
                        {
                            Reply(stream.Tag, stream.Payload());
                            stream.NextDueMs += stream.PeriodMs;
                            // A late tick is not caught up with a burst.
                            if (stream.NextDueMs <= now)
                                stream.NextDueMs = now + stream.PeriodMs;
                        }
                        wait = Math.Min(wait, stream.NextDueMs - now);
                    }
                }
                Thread.Sleep((int)Math.Max(1, wait));
            }
        }
    }
}
