/*
 * Holds a P1/P2 pair; Ratio divides P2 by P1 in double arithmetic.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class MeasurementDto
    {
        public short P1 { get; set; }
        public short P2 { get; set; }

        public double Ratio => P2 / (double)P1;
    }
}
