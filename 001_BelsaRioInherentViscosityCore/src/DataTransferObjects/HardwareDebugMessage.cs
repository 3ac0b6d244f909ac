/*
 * Holds a timestamped debug message and formats it as a log line.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class HardwareDebugMessage
    {
        public long Time { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }



        /// <summary>
        /// Time 42 renders as 00000042; an empty Source omits its prefix.
        /// </summary>
        public string LongMessageString { get { return Environment.NewLine + Time.ToString("00000000") + "\t" + (Source != "" ? Source + ": " : "") + Message; } }
    }
}
