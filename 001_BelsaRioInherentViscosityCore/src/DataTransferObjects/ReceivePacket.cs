/*
 * Pairs an untyped object with a string that names its type.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class ReceivePacket
    {
        public string ObjectType { get; set; }
        public object Object { get; set; }
    }
}
