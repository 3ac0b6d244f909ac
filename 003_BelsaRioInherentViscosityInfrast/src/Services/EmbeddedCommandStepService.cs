/*
 * Stores and edits the ordered steps of an embedded command method, converting between database
 * entities and core models. It gets its database context from GetDb on the DbService base and
 * writes changes with Save. The create methods save the new step and then reload it through
 * GetEmbeddedCommandStep. The update and delete methods load, change and save the step within one
 * context. SequenceValue numbers the steps within their method, and both deleting and reordering
 * shift the other steps so that the numbers stay in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    /// <summary>
    /// Embedded command step service.
    /// </summary>
    public class EmbeddedCommandStepService : DbService, IEmbeddedCommandStepService
    {
        public EmbeddedCommandStepService(ILoggingService loggingService) : base(loggingService) { }

        /// <inheritdoc />
        public async Task<Core.Models.EmbeddedCommandStep> CreateEmbeddedCommandStep(int embeddedCommandMethodId, int sequenceValue)
        {
            // Only the owning method and the position are set, so the new step starts with no
            // command and no parameter values.
            var embeddedCommandStep = new Data.Entities.EmbeddedCommandStep
            {
                EmbeddedCommandMethodId = embeddedCommandMethodId,
                SequenceValue = sequenceValue
            };
            var db = GetDb(false);
            db.EmbeddedCommandSteps.Add(embeddedCommandStep);

            await Save(db);

            // The step is reloaded by Id after saving, so the caller gets the model that
            // GetEmbeddedCommandStep builds and not the tracked entity.
            return GetEmbeddedCommandStep(embeddedCommandStep.Id);
        }

        /// <inheritdoc />
        public async Task<Core.Models.EmbeddedCommandStep> CreateEmbeddedCommandStep(Core.Models.EmbeddedCommandStep embeddedCmdStep, int embeddedCmdMethodId)
        {
            var newEmbeddedCmdStep = new Data.Entities.EmbeddedCommandStep
            {
                EmbeddedCommandMethodId = embeddedCmdMethodId,
                SequenceValue = embeddedCmdStep.SequenceValue,
                EmbeddedCommandId = embeddedCmdStep.EmbeddedCommandId,
                ShouldWaitForCompletion = embeddedCmdStep.ShouldWaitForCompletion,
                EmbeddedCommandStepParameterValues = new List<Data.Entities.EmbeddedCommandStepParameterValue>()
            };

            // Each parameter value is copied into a new entity in the new step's collection, so
            // all of them are stored by the same Save as the step.
            embeddedCmdStep.EmbeddedCommandStepParameterValues.ToList().ForEach(x =>
            {
                newEmbeddedCmdStep.EmbeddedCommandStepParameterValues.Add(new Data.Entities.EmbeddedCommandStepParameterValue
                {
                    EmbeddedCommandStepId = x.EmbeddedCommandStepId,
                    EmbeddedCommandParameterId = x.EmbeddedCommandParameterId,
                    Value = x.Value
                });
            });

            var db = GetDb(false);
            db.EmbeddedCommandSteps.Add(newEmbeddedCmdStep);

            await Save(db);

            return GetEmbeddedCommandStep(newEmbeddedCmdStep.Id);
        }

        /// <inheritdoc />
        public Core.Models.EmbeddedCommandStep GetEmbeddedCommandStep(int embeddedCmdStepId)
        {
            // Returns null when no step has the given Id.
            return GetDb(true).EmbeddedCommandSteps.FirstOrDefault(x => x.Id == embeddedCmdStepId)?.ToModel();
        }

        /// <inheritdoc />
        public async Task<Core.Models.EmbeddedCommandStep> UpdateEmbeddedCommandStep(Core.Models.EmbeddedCommandStep embeddedCommandStep)
        {
            var db = GetDb(true);
            var embeddedCmdStep = db.EmbeddedCommandSteps.FirstOrDefault(x => x.Id == embeddedCommandStep.Id);
            // Changing the command makes the existing parameter values belong to the old command's
            // parameters, so they are removed before the new command is assigned.
            if (embeddedCmdStep.EmbeddedCommandId != embeddedCommandStep.EmbeddedCommandId)
            {
                db.EmbeddedCommandStepParameterValues.RemoveRange(embeddedCmdStep.EmbeddedCommandStepParameterValues);
            }

            embeddedCmdStep.SequenceValue = embeddedCommandStep.SequenceValue;
            embeddedCmdStep.ShouldWaitForCompletion = embeddedCommandStep.ShouldWaitForCompletion;
            embeddedCmdStep.EmbeddedCommandId = embeddedCommandStep.EmbeddedCommandId;
            embeddedCmdStep.EmbeddedCommandMethodId = embeddedCommandStep.EmbeddedCommandMethodId;

            await Save(db);

            // The step is read again after the first save so that the check below looks at the
            // saved command assignment.
            embeddedCmdStep = db.EmbeddedCommandSteps.FirstOrDefault(x => x.Id == embeddedCommandStep.Id);

            // When a command is set and the step has no parameter values, either because they were
            // just removed or because there were never any, one value with no Value set is added
            // for each of the command's parameters.
            if (embeddedCmdStep.EmbeddedCommandId != null && embeddedCmdStep.EmbeddedCommandStepParameterValues.Count == 0 && embeddedCmdStep.EmbeddedCommand.EmbeddedCommandParameters != null &&
                embeddedCmdStep.EmbeddedCommand.EmbeddedCommandParameters.Count != embeddedCmdStep.EmbeddedCommandStepParameterValues.Count)
            {
                embeddedCmdStep.EmbeddedCommand.EmbeddedCommandParameters.ToList().ForEach(x =>
                {
                    db.EmbeddedCommandStepParameterValues.Add(new Data.Entities.EmbeddedCommandStepParameterValue
                        {EmbeddedCommandStepId = embeddedCmdStep.Id, EmbeddedCommandParameterId = x.Id});
                });
            }

            // A second save is needed because the parameter values are added only after the first
            // save has stored the new command assignment.
            await Save(db);

            return embeddedCmdStep.ToModel();
        }

        /// <inheritdoc />
        public async Task<List<Core.Models.EmbeddedCommandStep>> DeleteEmbeddedCommandStep(int embeddedCmdStepId)
        {
            var db = GetDb(true);
            var embeddedCmdStep = db.EmbeddedCommandSteps.FirstOrDefault(x => x.Id == embeddedCmdStepId);
            db.EmbeddedCommandSteps.Remove(embeddedCmdStep);

            await Save(db);

            // The removed entity's EmbeddedCommandMethodId is still read here to find the
            // remaining steps of the same method in their current order.
            var embeddedCmdSteps = db.EmbeddedCommandSteps
                .Where(x => x.EmbeddedCommandMethodId == embeddedCmdStep.EmbeddedCommandMethodId)
                .OrderBy(x => x.SequenceValue)
                .ToList();

            // Renumbers the remaining steps from 1 without gaps, so sequences 1, 2, 4 left after
            // deleting 3 become 1, 2, 3.
            for (var i = 0; i < embeddedCmdSteps.Count(); i++)
            {
                embeddedCmdSteps[i].SequenceValue = i + 1;
            }

            await Save(db);
            return embeddedCmdSteps.Select(x => x.ToModel()).ToList();
        }

        /// <inheritdoc />
        public async Task<Core.Models.EmbeddedCommandMethod> UpdateSequenceOrder(Core.Models.EmbeddedCommandStep commandStepThatIsMoving, int oldSequenceValue, int newSequenceValue)
        {
            var db = GetDb(true);
            // When oldSequenceValue equals newSequenceValue, the else branch runs with an empty
            // range, so only the moving step is assigned and its value does not change.
            var valueIsDecreasing = oldSequenceValue > newSequenceValue;
            var embeddedCmdMethod = db.EmbeddedCommandMethods.FirstOrDefault(x => x.Id == commandStepThatIsMoving.EmbeddedCommandMethodId);
            if (valueIsDecreasing)
            {
                // Moving from 4 to 2 bumps the steps at 2 and 3 up to 3 and 4, which frees slot 2.
                embeddedCmdMethod.EmbeddedCommandSteps.Where(x => x.SequenceValue < oldSequenceValue && x.SequenceValue >= newSequenceValue).ToList().ForEach(x =>
                {
                    x.SequenceValue += 1;
                });
            }
            else
            {
                // Moving from 2 to 4 drops the steps at 3 and 4 to 2 and 3, which frees slot 4.
                embeddedCmdMethod.EmbeddedCommandSteps.Where(x => x.SequenceValue > oldSequenceValue && x.SequenceValue <= newSequenceValue).ToList().ForEach(x =>
                {
                    x.SequenceValue -= 1;
                });
            }


            // Both ranges leave out oldSequenceValue, so the moving step is not shifted above and
            // only gets its new position here.
            embeddedCmdMethod.EmbeddedCommandSteps.FirstOrDefault(x => x.Id == commandStepThatIsMoving.Id).SequenceValue = newSequenceValue;
            await Save(db);

            return embeddedCmdMethod?.ToModel();
        }
    }
}
