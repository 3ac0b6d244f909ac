/*
 * Holds the display names of embedded command parameters as string constants. Several names carry
 * their unit inside the string: millilitres for syringe volume, seconds for time and measurement
 * period, and degrees Celsius for the set point. Changing a unit therefore changes the string
 * value itself.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public class EmbeddedCommandParameters
{
    public const string AutoSamplerPosition = "Auto Sampler Position";
    public const string SyringeDevice = "Syringe Device";
    public const string SyringeSpeed = "Syringe Speed";
    public const string SyringePosition = "Syringe Position";
    public const string SyringeVolume = "Syringe Volume (mL)";
    public const string Time = "Time (seconds)";
    public const string SolventPumpSpeed = "Pump Speed";
    public const string MeasurementPeriod = "Measurement Period (seconds)";
    public const string MotorNumber = "Motor Number";
    public const string MotorSpeed = "Motor Speed";
    public const string SetPoint = "Set Point °C";
}
