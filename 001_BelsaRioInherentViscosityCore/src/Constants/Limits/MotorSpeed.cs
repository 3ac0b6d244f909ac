/*
 * Lower and upper bounds for motor speed, 4 and 10.
 */
namespace BelsaRio.InherentViscosity.Core.Constants.Limits;

public static class MotorSpeed
{
    public const int Min = 4;
    public const int Max = 10;
}
