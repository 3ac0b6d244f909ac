/*
 * Wraps one EmbeddedCommandStep model for data binding and writes edits back through the step
 * service. The sequence value and method id are read straight from the model. The wait flag and
 * command id go through SetProperty with async callbacks that save the model when it differs from
 * the new value. Changing the command id also swaps in the step the service returns and rebuilds
 * the parameter value wrappers from that step's parameter values.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    /// <summary>
    /// A bindable that wraps the Embedded Command Step model.
    /// </summary>
    public class BindableEmbeddedCommandStep: BindableBase
    {
        private readonly IEmbeddedCommandStepService embeddedCmdStepService;
        private readonly IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService;
        private readonly IEventAggregator eventAggregator;

        private bool shouldWaitForCompletion;
        private int? embeddedCommandId;
        private ObservableCollection<BindableEmbeddedCommandStepParameterValue> embeddedCmdStepParamValues;

        public EmbeddedCommandStep EmbeddedCommandStep { get; set; }

        public int SequenceValue
        {
            get
            {
                return EmbeddedCommandStep.SequenceValue;
            }
        }

        public bool ShouldWaitForCompletion
        {
            // Reads the model, so the backing field only serves as SetProperty's baseline for
            // detecting a change.
            get { return EmbeddedCommandStep.ShouldWaitForCompletion; }
            set
            {
                SetProperty(ref shouldWaitForCompletion, value, async () => {
                    // The callback runs only when SetProperty saw a new value; this extra check
                    // against the model skips the service call when they already agree, as during
                    // construction.
                    if (EmbeddedCommandStep.ShouldWaitForCompletion != shouldWaitForCompletion)
                    {
                        EmbeddedCommandStep.ShouldWaitForCompletion = shouldWaitForCompletion;
                        await embeddedCmdStepService.UpdateEmbeddedCommandStep(EmbeddedCommandStep);
                    }
                });
            }
        }

        public int? EmbeddedCommandId
        {
            get { return embeddedCommandId; }
            set
            {
                SetProperty(ref embeddedCommandId, value, async () => {
                    if (EmbeddedCommandStep.EmbeddedCommandId != embeddedCommandId)
                    {
                        EmbeddedCommandStep.EmbeddedCommandId = embeddedCommandId;
                        // The returned step replaces the wrapped model, so later reads and the
                        // rebuilt parameter list use the saved version.
                        EmbeddedCommandStep = await embeddedCmdStepService.UpdateEmbeddedCommandStep(EmbeddedCommandStep);

                        PopulateEmbeddedCmdStepParamValues();
                    }
                });
            }
        }

        public int EmbeddedCommandMethodId
        { 
            get
            {
                return EmbeddedCommandStep.EmbeddedCommandMethodId;
            }
        }


        public ObservableCollection<BindableEmbeddedCommandStepParameterValue> EmbeddedCmdStepParamValues
        {
            get
            {
                return embeddedCmdStepParamValues;
            }
            set
            {
                SetProperty(ref embeddedCmdStepParamValues, value);
            }
        }


        public BindableEmbeddedCommandStep(EmbeddedCommandStep embeddedCommandStep, IEmbeddedCommandStepService embeddedCmdStepService, 
            IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService, IEventAggregator eventAggregator)
        {
            EmbeddedCommandStep = embeddedCommandStep;
            // These setters run before the services are assigned; each callback finds the model
            // already equal to the value, so no service call is made yet.
            ShouldWaitForCompletion = EmbeddedCommandStep.ShouldWaitForCompletion;
            EmbeddedCommandId = EmbeddedCommandStep.EmbeddedCommandId;

            this.embeddedCmdStepService = embeddedCmdStepService;
            this.embeddedCmdStepParamValueService = embeddedCmdStepParamValueService;
            this.eventAggregator = eventAggregator;

            // With no command id, the parameter collection stays null.
            if (EmbeddedCommandStep.EmbeddedCommandId.HasValue)
            {
                PopulateEmbeddedCmdStepParamValues();
            }
        }

        private void PopulateEmbeddedCmdStepParamValues()
        {
            // Each parameter value gets its own wrapper sharing this step's value service and
            // event aggregator; assigning a new collection notifies bindings.
            EmbeddedCmdStepParamValues = new ObservableCollection<BindableEmbeddedCommandStepParameterValue>(
                EmbeddedCommandStep.EmbeddedCommandStepParameterValues.Select(x => new BindableEmbeddedCommandStepParameterValue(x, embeddedCmdStepParamValueService, eventAggregator)).ToList()
            );
        }
    }
}
