/*
 * Creates, reads, updates, deletes and reorders embedded command steps. A step is created either
 * from a method id and a sequence value, or from a step object plus a method id. Deletion returns
 * a list of steps. UpdateSequenceOrder takes the moving step with its old and new sequence values
 * and returns the method. The lookup and the update may yield null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IEmbeddedCommandStepService
{
    Task<EmbeddedCommandStep> CreateEmbeddedCommandStep(int embeddedCommandMethodId, int sequenceValue);
    Task<EmbeddedCommandStep> CreateEmbeddedCommandStep(EmbeddedCommandStep embeddedCmdStep, int embeddedCmdMethodId);
    EmbeddedCommandStep? GetEmbeddedCommandStep(int embeddedCmdStepId);
    Task<EmbeddedCommandStep?> UpdateEmbeddedCommandStep(EmbeddedCommandStep embeddedCommandStep);
    Task<List<EmbeddedCommandStep>> DeleteEmbeddedCommandStep(int embeddedCmdStepId);
    Task<EmbeddedCommandMethod> UpdateSequenceOrder(EmbeddedCommandStep commandStepThatIsMoving, int oldSequenceValue,
        int newSequenceValue);
}
