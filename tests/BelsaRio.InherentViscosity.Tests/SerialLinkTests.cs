/*
 * Drives DataReceiver and DataSender against TestPort, an in-memory IMainSerialPort. Each line
 * written is recorded and answered at once through Answer. Arrive queues incoming lines and raises
 * DataReceived once, and the receiver then reads with ReadTo until the queue is empty and ReadTo
 * throws TimeoutException. Packets are JSON with an objectType and a Command number. The tests
 * check which commands are acked or reported failed, and which command the sender writes last.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Infrastructure.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The serial link to a board that every hardware job runs through: DataReceiver reading the
    /// board's packets and DataSender's command queue, over a port that hands over what the test
    /// gives it. No database.
    /// </summary>
    public class SerialLinkTests
    {
        /// <summary>
        /// Packet("commandAck", 0x0050) gives {"objectType":"commandAck","object":{"Command":80}};
        /// the doubled braces are escapes.
        /// </summary>
        private static string Packet(string tag, short command) => $"{{\"objectType\":\"{tag}\",\"object\":{{\"Command\":{command}}}}}";

        [Fact]
        public void Receiver_HandlesEveryPacketThatArrivedWithOneDataReceivedEvent()
        {
            var port = new TestPort();
            var receiver = new DataReceiver<IMainSerialPort>(new LoggingService(), port);
            var acked = new List<short>();
            receiver.CommandAckReceived += (_, e) => acked.Add(e.CommandAck.Command);
            port.Open();

            // Both packets arrive under one event, so the second ack is recorded only if the
            // receiver keeps reading after the first.
            port.Arrive(Packet("commandAck", 0x0050), Packet("commandAck", 0x0051));

            Assert.Equal(new short[] { 0x0050, 0x0051 }, acked);
        }

        [Fact]
        public async Task Sender_SendsTheNextQueuedCommand_AfterOneThatFailed()
        {
            var port = new TestPort();
            var logging = new LoggingService();
            var receiver = new DataReceiver<IMainSerialPort>(logging, port);
            var sender = new DataSender<IMainSerialPort, IMainDataReceiver>(port, receiver, logging, null, null);
            var failed = new List<short>();
            sender.CommandFailedReceived += (_, e) => failed.Add(e.CommandFailed.Command);
            // The board refuses StartSolventPump on every try and acks anything else.
            port.Answer = line =>
            {
                // Reads the Command field of the written line, so the sender is expected to write
                // JSON with Command at the top level.
                var command = JObject.Parse(line).Value<short>("Command");
                return new[] { Packet(command == Commands.StartSolventPump.CommandId ? "commandNack" : "commandAck", command) };
            };
            port.Open();

            // The refused start is reported through CommandFailedReceived. The stop queued after
            // it still has to be written.
            await sender.QueueCommand(Commands.StartSolventPump, false, false, 100);
            await sender.QueueCommand(Commands.StopSolventPump);

            Assert.Equal(new[] { Commands.StartSolventPump.CommandId }, failed);
            // Written.Last() is the final line the sender wrote, without its newline.
            Assert.Equal(Commands.StopSolventPump.CommandId, JObject.Parse(port.Written.Last()).Value<short>("Command"));
        }

        [Fact]
        public async Task Sender_SendsLaterCommands_AfterACancelledWaitIsReportedDone()
        {
            // Every written command is acked at once with its own number.
            var port = new TestPort { Answer = line => new[] { Packet("commandAck", JObject.Parse(line).Value<short>("Command")) } };
            var logging = new LoggingService();
            var receiver = new DataReceiver<IMainSerialPort>(logging, port);
            var sender = new DataSender<IMainSerialPort, IMainDataReceiver>(port, receiver, logging, null, null);
            var moveQueued = new TaskCompletionSource<Task>();
            // The user cancels once the pull is acked, while it waits for its done, and the next
            // step queues a waited move.
            sender.CommandAcked += (_, command) =>
            {
                if (command == Commands.SyringePull.CommandId)
                {
                    sender.CancelOperation();
                    moveQueued.SetResult(sender.QueueCommand(Commands.MoveAutoSamplerZ, true));
                }
            };
            // A done packet carries the command number and IsSuccessful.
            string Done(short command) => $"{{\"objectType\":\"commandIsDone\",\"object\":{{\"Command\":{command},\"IsSuccessful\":true}}}}";
            port.Open();

            var pull = sender.QueueCommand(Commands.SyringePull, true);
            // The move task exists only after the ack handler has run.
            var move = await moveQueued.Task;
            port.Arrive(Done(Commands.SyringePull.CommandId));
            // Record.ExceptionAsync awaits the pull whatever it ends with, cancelled or not,
            // without failing the test.
            await Record.ExceptionAsync(() => pull);
            port.Arrive(Done(Commands.MoveAutoSamplerZ.CommandId));
            await Record.ExceptionAsync(() => move);
            // This stop reaches the port only if the sender went on after the cancelled wait, as
            // the final assertion checks.
            await sender.QueueCommand(Commands.StopSolventPump);

            Assert.Equal(Commands.StopSolventPump.CommandId, JObject.Parse(port.Written.Last()).Value<short>("Command"));
        }

        /// <summary>A port whose incoming lines are the ones Arrive gives, raised with one DataReceived event.</summary>
        private sealed class TestPort : IMainSerialPort
        {
            private readonly Queue<string> lines = new Queue<string>();

            public event SerialDataReceivedEventHandler DataReceived;

            /// <summary>The lines the board answers a written packet with.</summary>
            public Func<string, string[]> Answer { get; set; } = line => new string[0];

            public List<string> Written { get; } = new List<string>();

            public bool IsOpen { get; private set; }

            /// <summary>
            /// Each line counts one extra byte for the terminator that ReadTo reads up to.
            /// </summary>
            public int BytesToRead => lines.Sum(x => x.Length + 1);

            public void Initialize(string portName) { }

            public void Open() => IsOpen = true;

            public void Close() => IsOpen = false;

            /// <summary>
            /// An empty queue throws TimeoutException, as a read on a real port times out.
            /// </summary>
            public string ReadTo(string v) => lines.Count > 0 ? lines.Dequeue() : throw new TimeoutException();

            public void Write(string v)
            {
                // The newline is trimmed so that Written holds bare JSON for the assertions.
                Written.Add(v.TrimEnd('\n'));
                // Answers arrive before Write returns, so the receiver handles them inside the
                // sender's write.
                Arrive(Answer(v));
            }

            /// <summary>
            /// Drops every line not yet read.
            /// </summary>
            public void DiscardInBuffer() => lines.Clear();

            public void DiscardOutBuffer() { }

            public void Arrive(params string[] packets)
            {
                foreach (var packet in packets)
                    lines.Enqueue(packet);
                DataReceived?.Invoke(this, null);
            }
        }
    }
}
