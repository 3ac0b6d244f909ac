/*
 * One pressure reading of an injection: InjectionId links it, Order places it in the series, and
 * P1/P2 keep converted values beside their raw ADC counts. ToModel copies all seven fields.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class Measurement
    {
        public int Id { get; set; }
        public int InjectionId { get; set; }
        public int Order { get; set; }
        public double P1 { get; set; }
        public double P2 { get; set; }
        /// <summary>
        /// Raw counts are 16-bit signed, from -32768 to 32767.
        /// </summary>
        public short P1AdcCounts { get; set; }
        public short P2AdcCounts { get; set; }

        public Core.Models.Measurement ToModel()
        {
            return new Core.Models.Measurement
            {
                Id = Id,
                InjectionId = InjectionId,
                Order = Order,
                P1 = P1,
                P2 = P2,
                P1AdcCounts = P1AdcCounts,
                P2AdcCounts = P2AdcCounts
            };
        }
    }
}
