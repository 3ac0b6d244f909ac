/*
 * Wraps one auto-sampler position record for data binding, keeping editable Position, X and Y
 * copies in private fields. Each setter writes its changed value into the wrapped record, saves
 * that record through the vial position service, then publishes the full reloaded list of
 * positions so subscribers can rebuild from it. The constructor fills the fields directly rather
 * than through the setters, so building the wrapper saves and publishes nothing.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableAutoSamplerPosition : BindableBaseWithValidation
    {
        public AutoSamplerPosition AutoSamplerPosition { get; set; }
        public int Id => AutoSamplerPosition.Id;
        private int position;
        public int Position
        {
            get { return position; }
            set
            {
                // SetProperty runs the callback only when the new value differs from the field, so
                // assigning the same number causes no save or publish. The async callback is not
                // awaited by the setter, which returns before the update finishes.
                SetProperty(ref position, value, async () =>
                {
                    AutoSamplerPosition.Position = position;
                    await autoSamplerVialPositionService.UpdateAutoSamplerPosition(AutoSamplerPosition);
                    // The position list is fetched only after the update has been awaited, so the
                    // published list already contains this edit.
                    eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Publish(await autoSamplerVialPositionService.GetAutoSamplerPositions());
                });
            }
        }
        private int x;
        public int X
        {
            get { return x; }
            set
            {
                SetProperty(ref x, value, async () =>
                {
                    AutoSamplerPosition.X = x;
                    await autoSamplerVialPositionService.UpdateAutoSamplerPosition(AutoSamplerPosition);
                    eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Publish(await autoSamplerVialPositionService.GetAutoSamplerPositions());
                });
            }
        }
        private int y;
        public int Y
        {
            get { return y; }
            set
            {
                SetProperty(ref y, value, async () =>
                {
                    AutoSamplerPosition.Y = y;
                    await autoSamplerVialPositionService.UpdateAutoSamplerPosition(AutoSamplerPosition);
                    eventAggregator.GetEvent<AutoSamplerPositionsUpdated>().Publish(await autoSamplerVialPositionService.GetAutoSamplerPositions());
                });
            }
        }

        private readonly IAutoSamplerVialPositionService autoSamplerVialPositionService;
        private readonly IEventAggregator eventAggregator;

        public BindableAutoSamplerPosition(AutoSamplerPosition autoSamplerPosition,
                                           IAutoSamplerVialPositionService autoSamplerVialPositionService,
                                           IEventAggregator eventAggregator)
        {
            this.autoSamplerVialPositionService = autoSamplerVialPositionService;
            this.eventAggregator = eventAggregator;

            AutoSamplerPosition = autoSamplerPosition;
            position = autoSamplerPosition.Position;
            x = autoSamplerPosition.X;
            y = autoSamplerPosition.Y;
        }
    }
}
