/*
 * Names the three axes a chart can use: ratio, pressure and X.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum ChartAxis
{
    Ratio,
    Pressure,
    X
}
