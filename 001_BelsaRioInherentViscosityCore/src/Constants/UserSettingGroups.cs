/*
 * Holds the display names of user setting groups as string constants. They cover system and
 * pre-check settings, sample execution, solvent pump, Peltier, HTL, heater, auto sampler,
 * calibration, sample prep, temperature sensor, heater stirrer and miscellaneous settings. Each
 * value is a spaced title that differs from its constant name, so any comparison must use the
 * string value, not the identifier.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public class UserSettingGroups
{
    public const string SystemSettings = "System Settings";
    public const string SystemPreCheckSettings = "System PreCheck Settings";
    public const string SampleExecutionSettings = "Sample Execution Settings";
    public const string SolventPumpSettings = "Solvent Pump Settings";
    public const string PeltierSettings = "Peltier Settings";
    public const string HtlSettings = "HTL Settings";
    public const string HeaterSettings = "Heater Settings";
    public const string AutoSamplerSettings = "Auto Sampler Settings";
    public const string CalibrationSettings = "Calibration Settings";
    public const string SamplePrepSettings = "Sample Prep Settings";
    public const string TemperatureSensorSettings = "Temperature Sensor Settings";
    public const string HeaterStirrerSettings = "Heater Stirrer Settings"; 
    public const string MiscellaneousSettings = "Miscellaneous Settings";
}
