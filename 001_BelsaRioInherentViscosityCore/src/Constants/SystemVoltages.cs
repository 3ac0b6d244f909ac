/*
 * Supported supply voltages, each value equal to its volts: 120 and 240.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum SystemVoltages
{
    VOLTAGE_120 = 120,
    VOLTAGE_240 = 240
}
