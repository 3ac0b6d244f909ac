/*
 * Lists device targets, with All and None besides the single devices.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum DeviceType
{
    Main,
    SolventPump,
    Stirrer,
    All,
    None,
    LegacyStirrer
}
