/*
 * Carries the code of a command that was acknowledged.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class CommandAck
    {
        public short Command { get; set; }
    }
}
