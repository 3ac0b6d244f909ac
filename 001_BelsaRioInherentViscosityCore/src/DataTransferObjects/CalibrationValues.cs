/*
 * Holds an offset and a gain for each measured channel: four temperatures, two pressures, the IV
 * output, the stirrer heater temperature and the solvent pump safety pressure. It is a plain
 * settable container with no logic, and HardwareInfo carries one instance of it. Every value is a
 * double that defaults to 0 on construction, so a channel left unset reads as zero offset and zero
 * gain.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class CalibrationValues
    {
        public double Temperature1Offset { get; set; }
        public double Temperature1Gain { get; set; }
        public double Temperature2Offset { get; set; }
        public double Temperature2Gain { get; set; }
        public double Temperature3Offset { get; set; }
        public double Temperature3Gain { get; set; }
        public double Temperature4Offset { get; set; }
        public double Temperature4Gain { get; set; }

        public double Pressure1Offset { get; set; }
        public double Pressure1Gain { get; set; }
        public double Pressure2Offset { get; set; }
        public double Pressure2Gain { get; set; }

        public double IvOutputOffset { get; set; }
        public double IvOutputGain { get; set; }

        public double StirrerHeaterTempOffset { get; set; }
        public double StirrerHeaterTempGain { get; set; }

        public double SolventPumpSafetyPressureOffset { get; set; }
        public double SolventPumpSafetyPressureGain { get; set; }
    }
}
