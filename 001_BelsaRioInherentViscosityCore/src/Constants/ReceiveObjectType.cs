/*
 * Holds the string tags that name each kind of received object. They cover messages and
 * measurements, command acknowledgements, rejections, failures and completions, and hardware
 * readings such as temperature, balance weight, syringe position and stirrer current. The values
 * are camelCase, so any match made with == or a string switch depends on this exact spelling and
 * case.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public static class ReceiveObjectType
{
    public const string Message = "message";
    public const string Measurement = "measurement";
    public const string CommandIsDone = "commandIsDone";
    public const string CommandAck = "commandAck";
    public const string CommandNack = "commandNack";
    public const string Temperature = "temperature";
    public const string AutoSamplerVersion = "autoSamplerVersion";
    public const string SyringePosition = "syringePosition";
    public const string SyringeErrorCode = "syringeErrorCode";
    public const string AutoSamplerErrorCode = "autoSamplerErrorCode";
    public const string BalanceWeight = "balanceWeight";
    public const string CalibrationValues = "calibrationValues";
    public const string PidConstants = "pidConstants";
    public const string BoardNumber = "boardNumber";
    public const string StirrerCurrent = "stirrerCurrent";
    public const string SolventPumpSafety = "solventPumpSafety";
    public const string AutoSamplerPosition = "autoSamplerPosition";
    public const string CommandFailed = "commandFailed";
}
