/*
 * Looks up an embedded command parameter by name, which may return null. It also updates a single
 * parameter and updates the auto-sampler position parameter from a list of positions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IEmbeddedCommandParameterService
{
    EmbeddedCommandParameter? GetEmbeddedCommandParameter(string parameterName);
    Task UpdateEmbeddedCommandParameter(EmbeddedCommandParameter embeddedCommandParameter);
    Task UpdateAutoSamplerPositionParameter(List<AutoSamplerPosition> positions);
}
