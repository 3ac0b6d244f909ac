/*
 * Result of a reflash run; Success is true only when ExitCode is zero.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.DomainObjects
{
    public class ReflashResponse
    {
        public bool Success => ExitCode == 0;
        public int ExitCode { get; set; }
        public Exception Exception { get; set; }

    }
}
