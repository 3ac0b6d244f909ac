/*
 * A solvent with a required density at 25 °C and temperature coefficient; ToModel copies all four
 * fields, and SampleStatistic stores its own nullable copies of both values.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class Solvent
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double DensityAt25C { get; set; }
        public double TemperatureCoefficient { get; set; }

        public Core.Models.Solvent ToModel()
        {
            return new Core.Models.Solvent
            {
                Id = Id,
                Name = Name,
                DensityAt25C = DensityAt25C,
                TemperatureCoefficient = TemperatureCoefficient
            };
        }
    }
}
