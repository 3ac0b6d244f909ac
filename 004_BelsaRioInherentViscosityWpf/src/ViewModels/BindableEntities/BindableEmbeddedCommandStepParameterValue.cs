/*
 * Wraps one parameter value of an embedded command step, entered either as free text checked by
 * the base class or as a choice from option values. Typed text is validated on every set but saved
 * only through the lost-focus command, and only when no errors remain; otherwise it reverts to the
 * last saved text. Choosing an option saves at once. For the auto-sampler position parameter, the
 * wrapper listens for position updates and rebuilds its option list on the UI thread, keeping the
 * previous choice when its value still exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Commands;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableEmbeddedCommandStepParameterValue : BindableBaseWithValidation
    {
        public EmbeddedCommandStepParameterValue EmbeddedCmdStepParamValue { get; set; }
        public DelegateCommand ValueTextBoxLostFocus { get; set; }
        public string Name { get; }

        private readonly IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Holds the last value known to be stored, which OnValueTextBoxLostFocus restores when the
        /// edit has errors.
        /// </summary>
        private string savedValue;
        private string paramValue;
        public string Value
        {
            get { return paramValue; }
            set
            {
                // Validation runs against the parameter's name before the field changes, so the
                // errors already exist when bindings are notified.
                ValidateParameterValue(Name, value, "Value");
                SetProperty(ref paramValue, value);
            }
        }

        public bool HasOptionValues => EmbeddedCmdStepParamValue.EmbeddedCommandParameter.HasOptionValues;

        private EmbeddedCommandParameterOptionValue selectedEmbeddedCmdParamValue;
        public EmbeddedCommandParameterOptionValue SelectedEmbeddedCmdParamValue
        {
            get { return selectedEmbeddedCmdParamValue; }
            set
            {
                SetProperty(ref selectedEmbeddedCmdParamValue, value, async () =>
                {
                    // The chosen option's Value becomes the parameter value, and a null selection
                    // gives a null Value. Either way it is saved without waiting for the
                    // lost-focus command.
                    Value = selectedEmbeddedCmdParamValue?.Value;
                    EmbeddedCmdStepParamValue.Value = paramValue;
                    await embeddedCmdStepParamValueService.UpdateEmbeddedCommandStepParamValue(EmbeddedCmdStepParamValue);
                });
            }
        }

        private ObservableCollection<EmbeddedCommandParameterOptionValue> embeddedCmdParamValueOptions;
        public ObservableCollection<EmbeddedCommandParameterOptionValue> EmbeddedCmdParamValueOptions
        {
            get { return embeddedCmdParamValueOptions; }
            set { SetProperty(ref embeddedCmdParamValueOptions, value); }
        }

        public BindableEmbeddedCommandStepParameterValue(EmbeddedCommandStepParameterValue embeddedCmdStepParamValue,
                                                         IEmbeddedCommandStepParameterValueService embeddedCmdStepParamValueService,
                                                         IEventAggregator eventAggregator)
        {
            EmbeddedCmdStepParamValue = embeddedCmdStepParamValue;
            Name = EmbeddedCmdStepParamValue.EmbeddedCommandParameter.Name;

            embeddedCmdParamValueOptions = new ObservableCollection<EmbeddedCommandParameterOptionValue>(EmbeddedCmdStepParamValue.EmbeddedCommandParameter.EmbeddedCommandParameterOptionValues);
            paramValue = EmbeddedCmdStepParamValue.Value;
            savedValue = paramValue;

            this.embeddedCmdStepParamValueService = embeddedCmdStepParamValueService;
            this.eventAggregator = eventAggregator;

            // An option is preselected only when the stored value is non-empty and the parameter
            // has options; if nothing matches, FirstOrDefault leaves the selection null. A
            // successful match runs the selection callback, which saves the same value again.
            if (embeddedCmdStepParamValue.Value != "" && embeddedCmdStepParamValue.EmbeddedCommandParameter.HasOptionValues)
            {
                SelectedEmbeddedCmdParamValue = EmbeddedCmdParamValueOptions.Where(x => x.Value == embeddedCmdStepParamValue.Value).FirstOrDefault();
            }

            ValueTextBoxLostFocus = new DelegateCommand(() =>
            {
                OnValueTextBoxLostFocus();
            });

            SetupEvents();
        }

        private void SetupEvents()
        {
            if (EmbeddedCmdStepParamValue.EmbeddedCommandParameter.Name == EmbeddedCommandParameters.AutoSamplerPosition)
            {
                // ThreadOption.UIThread makes Prism run the handler on the UI thread, where
                // replacing the bound collection below must happen.
                eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Subscribe(UpdateEmbeddedCmdParamValueOptions, ThreadOption.UIThread);
            }
        }

        private void UpdateEmbeddedCmdParamValueOptions(List<AutoSamplerPosition> autoSamplerPositions)
        {
            string previousValue = SelectedEmbeddedCmdParamValue?.Value;
            var newOptions = new List<EmbeddedCommandParameterOptionValue>();

            // Each position becomes an option that displays its Position number and stores its Id.
            // For example, a record with Id 7 and Position 3 shows "3" and saves "7".
            autoSamplerPositions.ForEach(x => newOptions.Add(
                new EmbeddedCommandParameterOptionValue()
                {
                    Id = x.Id,
                    Name = x.Position.ToString(),
                    Value = x.Id.ToString()
                }));

            EmbeddedCmdParamValueOptions = new ObservableCollection<EmbeddedCommandParameterOptionValue>(newOptions);
            // Matching on the previous value keeps the user's choice when that Id is still
            // present. If that position was removed, the selection becomes null, and the selection
            // setter's callback may then save the parameter.
            SelectedEmbeddedCmdParamValue = EmbeddedCmdParamValueOptions.Where(x => x.Value == previousValue).FirstOrDefault();
        }

        private void OnValueTextBoxLostFocus()
        {
            // With errors, the text reverts to savedValue, which runs validation again on that
            // value, and nothing is saved.
            if (HasErrors)
            {
                Value = savedValue;
                return;
            }

            savedValue = paramValue;

            EmbeddedCmdStepParamValue.Value = paramValue;
            // The update call is not awaited, so the command returns before the save completes.
            embeddedCmdStepParamValueService.UpdateEmbeddedCommandStepParamValue(EmbeddedCmdStepParamValue);

            ClearErrors("Value");
        }
    }
}
