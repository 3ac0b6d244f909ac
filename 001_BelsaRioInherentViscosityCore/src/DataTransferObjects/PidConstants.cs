/*
 * Holds proportional, integral and derivative gains for four control loops: heater, Peltier,
 * stirrer heater and HTL. It is a settable container with no logic, every gain defaults to 0, and
 * HardwareInfo carries one instance of it.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class PidConstants
    {
        public double HeaterKp { get; set; }
        public double HeaterKi { get; set; }
        public double HeaterKd { get; set; }
        public double PeltierKp { get; set; }
        public double PeltierKi { get; set; }
        public double PeltierKd { get; set; }
        public double StirrerHeaterKp { get; set; }
        public double StirrerHeaterKi { get; set; }
        public double StirrerHeaterKd { get; set; }
        public double HtlKp { get; set; }
        public double HtlKi { get; set; }
        public double HtlKd { get; set; }
    }
}
