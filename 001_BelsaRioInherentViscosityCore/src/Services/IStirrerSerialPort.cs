/*
 * Adds no members to ISerialPort; its own type lets it be requested separately.
 */
namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IStirrerSerialPort : ISerialPort
    {
    }
}
