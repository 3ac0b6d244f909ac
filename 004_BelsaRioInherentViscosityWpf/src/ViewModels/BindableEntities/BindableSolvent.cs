/*
 * Wraps a solvent record for binding, keeping its name, density at 25 °C and temperature
 * coefficient in fields that the constructor fills directly, so construction saves nothing. Each
 * setter writes a changed value into the wrapped solvent and saves it through the solvent service.
 * Only a name change also publishes the reloaded solvent list, so density and coefficient edits do
 * not notify listeners.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Wpf.PubSubEvents;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableSolvent : BindableBaseWithValidation
    {
        public Solvent Solvent { get; private set; }
        public int SolventId => Solvent.Id;

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // SetProperty skips the callback when the name is unchanged, so retyping the same
                // name neither saves nor publishes.
                SetProperty(ref name, value, () =>
                {
                    Solvent.Name = name;
                    solventService.UpdateSolvent(Solvent);
                    eventAggregator.GetEvent<SolventsUpdated>().Publish(solventService.GetSolvents());
                });
            }
        }
        private double densityAt25C;
        public double DensityAt25C
        {
            get { return densityAt25C; }
            set
            {
                // The double comparison is exact, so any numeric difference, however small,
                // triggers a save.
                SetProperty(ref densityAt25C, value, () =>
                {
                    Solvent.DensityAt25C = densityAt25C;
                    solventService.UpdateSolvent(Solvent);
                });
            }
        }
        private double temperatureCoefficient;
        public double TemperatureCoefficient
        {
            get { return temperatureCoefficient; }
            set
            {
                SetProperty(ref temperatureCoefficient, value, () =>
                {
                    Solvent.TemperatureCoefficient = temperatureCoefficient;
                    solventService.UpdateSolvent(Solvent);
                });
            }
        }

        private readonly ISolventService solventService;
        private readonly IEventAggregator eventAggregator;

        public BindableSolvent(Solvent solvent, ISolventService solventService, IEventAggregator eventAggregator)
        {
            this.solventService = solventService;
            this.eventAggregator = eventAggregator;

            Solvent = solvent;
            name = solvent.Name;
            densityAt25C = solvent.DensityAt25C;
            temperatureCoefficient = solvent.TemperatureCoefficient;
        }
    }
}
