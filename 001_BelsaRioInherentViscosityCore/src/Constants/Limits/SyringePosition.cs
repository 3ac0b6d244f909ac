/*
 * Lower and upper bounds for syringe position, 0 and 3,000.
 */
namespace BelsaRio.InherentViscosity.Core.Constants.Limits;

public static class SyringePosition
{
    public const int Min = 0;
    public const int Max = 3_000;
}
