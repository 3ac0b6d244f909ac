namespace BelsaRio.InherentViscosity.Core.Constants;

/// <summary>
/// Heater duty cycle in percent; the numeric value is the percentage itself.
/// </summary>
public enum HeaterDutyCycles
{
    DUTYCYLE_25 = 25,
    DUTYCYLE_50 = 50,
    DUTYCYLE_75 = 75,
    DUTYCYLE_100 = 100
}
