/*
 * Creates, lists, updates and deletes auto-sampler positions asynchronously. The one synchronous
 * lookup takes a position number and may return null, while deletion takes an id instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IAutoSamplerVialPositionService
{
    Task<AutoSamplerPosition> CreateAutoSamplerPosition();
    AutoSamplerPosition? GetAutoSamplerPosition(int position);
    Task<List<AutoSamplerPosition>> GetAutoSamplerPositions();
    Task UpdateAutoSamplerPosition(AutoSamplerPosition autoSamplerPosition);
    Task DeleteAutoSamplerPosition(int id);
}
