/*
 * Pairs a command code with a flag saying whether it succeeded.
 */
#nullable enable

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class CommandResponse
    {
        public short Command { get; set; }

        public bool IsSuccessful { get; set; }
    }
}
