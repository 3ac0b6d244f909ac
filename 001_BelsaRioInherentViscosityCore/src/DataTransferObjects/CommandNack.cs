/*
 * Carries the code of a rejected command together with its error text.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class CommandNack
    {
        public short Command { get; set; }
        public string Error { get; set; }
    }
}
