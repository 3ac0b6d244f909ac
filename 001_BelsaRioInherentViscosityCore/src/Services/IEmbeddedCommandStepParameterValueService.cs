/*
 * Asynchronously updates a single embedded command step parameter value.
 */
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IEmbeddedCommandStepParameterValueService
{
    Task UpdateEmbeddedCommandStepParamValue(
        EmbeddedCommandStepParameterValue embeddedCommandStepParameterValue);
}
