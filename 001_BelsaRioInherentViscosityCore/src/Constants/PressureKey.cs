/*
 * Keys naming the two pressures, P1 and P2.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum PressureKey
{
    P1,
    P2
}
