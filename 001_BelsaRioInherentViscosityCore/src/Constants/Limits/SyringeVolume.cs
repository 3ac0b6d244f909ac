/*
 * Syringe volume bounds as doubles, 0 to 12.5, so fractional volumes fit.
 */
namespace BelsaRio.InherentViscosity.Core.Constants.Limits;

public static class SyringeVolume
{
    public const double Min = 0;
    public const double Max = 12.5;
}
