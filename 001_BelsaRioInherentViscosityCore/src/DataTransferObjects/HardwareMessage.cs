/*
 * Log line from the embedded side, with a type code, time, source and text.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class HardwareMessage
    {
        public int MessageType { get; set; }
        public long Time { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Both strings zero-pad Time to eight digits and trim Message, so Message must be set
        /// before either is read. With Time 42, Source "Pump" and Message " ok ", they give
        /// "00000042\tPump: ok" and "From Embedded Pump: 00000042 ok".
        /// </summary>
        public string LongMessageString => $"{Time:00000000}\t{(Source != "" ? Source + ": " : "")}{Message.Trim()}";
        public string LogFileMessageString => $"From Embedded{(!string.IsNullOrEmpty(Source) ? $" {Source}: " : ": ")}{Time:00000000} {Message.Trim()}";
        /// <summary>
        /// Type codes map as 0 trace, 1 debug, 2 info and 4 error; any other code, such as 3,
        /// matches none.
        /// </summary>
        public bool IsTraceMessage => MessageType == 0;
        public bool IsInfoMessage => MessageType == 2;
        public bool IsDebugMessage => MessageType == 1;
        public bool IsErrorMessage => MessageType == 4;
    }
}
