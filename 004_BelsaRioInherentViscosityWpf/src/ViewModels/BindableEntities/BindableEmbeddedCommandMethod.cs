/*
 * Wraps an embedded command method for binding and exposes its name and its steps as bindable step
 * wrappers. Renaming saves the method through the method service and publishes an event with no
 * payload so listeners can reload. The step and parameter value services are not used here
 * directly. They are passed down to each step wrapper, which is built from the method's steps in
 * ascending SequenceValue order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Events;
using Prism.Mvvm;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableEmbeddedCommandMethod : BindableBase
    {
        public EmbeddedCommandMethod EmbeddedCommandMethod { get; set; }
        public int Id => EmbeddedCommandMethod.Id;

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // The save runs on a thread-pool task. It is skipped when the new name equals the
                // stored one or is empty, so clearing the text leaves the stored name unchanged.
                SetProperty(ref name, value, async () =>
                {
                    await Task.Run(async () =>
                    {
                        if (name != EmbeddedCommandMethod.Name && !string.IsNullOrEmpty(name))
                        {
                            EmbeddedCommandMethod.Name = name;
                            await embeddedCmdMethodService.UpdateEmbeddedCommandMethod(EmbeddedCommandMethod);
                            eventAggregator.GetEvent<EmbeddedCmdMethodsUpdated>().Publish();
                        }
                    });
                });
            }
        }

        private ObservableCollection<BindableEmbeddedCommandStep> embeddedCommandSteps;
        public ObservableCollection<BindableEmbeddedCommandStep> EmbeddedCommandSteps
        {
            get { return embeddedCommandSteps; }
            set { SetProperty(ref embeddedCommandSteps, value); }
        }

        private readonly IEmbeddedCommandMethodService embeddedCmdMethodService;
        private readonly IEmbeddedCommandStepService embeddedCmdStepService;
        private readonly IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService;
        private readonly IEventAggregator eventAggregator;

        public BindableEmbeddedCommandMethod(EmbeddedCommandMethod embeddedCommandMethod,
                                       IEmbeddedCommandMethodService embeddedCmdMethodService,
                                       IEmbeddedCommandStepService embeddedCmdStepService,
                                       IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService,
                                       IEventAggregator eventAggregator)
        {
            EmbeddedCommandMethod = embeddedCommandMethod;
            // Name is assigned through its setter before the services are stored. The callback
            // then finds the name equal to the stored one, or empty, and saves nothing.
            Name = embeddedCommandMethod.Name;

            this.embeddedCmdMethodService = embeddedCmdMethodService;
            this.embeddedCmdStepService = embeddedCmdStepService;
            this.embeddedCmdStepParamValueService = embeddedCmdStepParamValueService;
            this.eventAggregator = eventAggregator;

            PopulateEmbeddedCmdSteps();
        }

        private void PopulateEmbeddedCmdSteps()
        {
            if (EmbeddedCommandMethod.EmbeddedCommandSteps != null)
            {
                // A null step list gives an empty collection rather than null, so bindings always
                // have a collection to show.
                EmbeddedCommandSteps = new ObservableCollection<BindableEmbeddedCommandStep>(EmbeddedCommandMethod.EmbeddedCommandSteps.OrderBy(x => x.SequenceValue).Select(x => new BindableEmbeddedCommandStep(x, embeddedCmdStepService, embeddedCmdStepParamValueService, eventAggregator)).ToList());
            }
            else
            {
                EmbeddedCommandSteps = new ObservableCollection<BindableEmbeddedCommandStep>();
            }
        }
    }
}
