/*
 * Lower and upper bounds for solvent pump speed, 0 and 500.
 */
namespace BelsaRio.InherentViscosity.Core.Constants.Limits;

public static class SolventPumpSpeed
{
    public const int Min = 0;
    public const int Max = 500;
}
