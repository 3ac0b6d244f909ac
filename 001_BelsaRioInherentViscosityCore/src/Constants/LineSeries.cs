/*
 * Names chart line series: two pressures, P1 and P2, and a ratio.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum LineSeries
{
    P1,
    P2,
    Ratio
}
