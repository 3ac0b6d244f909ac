/*
 * Creates and reads injection records tied to a sample; creation and listing by sample id are
 * asynchronous, while lookup by injection id is synchronous.
 */
using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IInjectionService
    {
        Task<Injection> CreateInjection(int sampleId, string name, int injectionNumber, string user);

        Injection GetInjection(int injectionId);

        Task<List<Injection>> GetAllInjections(int sampleId);
    }
}
