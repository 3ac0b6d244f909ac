/*
 * Peltier operating modes: cool only, heat only, both, or off.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum PeltierModes
{
    CoolOnly,
    HeatOnly,
    HeatAndCool,
    Off
}
