/*
 * A temperature value together with the name of its device.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class TemperatureDto
    {
        public double Temperature { get; set; }
        public string DeviceName { get; set; }
    }
}
