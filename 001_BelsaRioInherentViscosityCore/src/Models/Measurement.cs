namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// One pressure sample of an injection: P1 and P2 in the pressure unit, with the raw counts
    /// they came from.
    /// </summary>
    public class Measurement : BaseModel
    {
        public int InjectionId { get; set; }
        public int Order { get; set; }
        public double P1 { get; set; }
        public double P2 { get; set; }
        public short P1AdcCounts { get; set; }
        public short P2AdcCounts { get; set; }

        /// <summary>
        /// Floating division, so P1 of zero gives Infinity or NaN rather than throwing.
        /// </summary>
        public double Ratio => P2 / P1;
    }
}
