/*
 * Adds no members to IDataSender; its own type lets it be requested separately.
 */
namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IStirrerDataSender : IDataSender
    {
    }
}
