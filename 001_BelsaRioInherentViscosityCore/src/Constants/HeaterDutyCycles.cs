/*
 * Heater duty cycles in quarter steps, each value equal to its percentage.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum HeaterDutyCycles
{
    DUTYCYCLE_25 = 25,
    DUTYCYCLE_50 = 50,
    DUTYCYCLE_75 = 75,
    DUTYCYCLE_100 = 100
}
