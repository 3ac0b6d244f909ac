/*
 * Bounds for a motor speed offset, symmetric around zero at 2.
 */
namespace BelsaRio.InherentViscosity.Core.Constants.Limits;

public static class MotorSpeedOffset
{
    public const int Min = -2;
    public const int Max = 2;
}
