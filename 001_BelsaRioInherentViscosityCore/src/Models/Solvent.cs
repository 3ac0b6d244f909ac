namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// The density at 25 °C and its temperature coefficient drive the density correction of the
    /// concentration.
    /// </summary>
    public class Solvent : BaseModel
    {
        public string Name { get; set; }
        public double DensityAt25C { get; set; }
        public double TemperatureCoefficient { get; set; }
    }
}
