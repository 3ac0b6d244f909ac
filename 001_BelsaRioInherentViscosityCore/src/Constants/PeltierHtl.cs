/*
 * Chooses Peltier, HTL or Off as the active option.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum PeltierHtl
{
    Peltier,
    HTL,
    Off
}
