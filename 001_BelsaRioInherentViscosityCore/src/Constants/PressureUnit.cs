/*
 * Pressure units psi and kPa; the member names are lowercase as written.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum PressureUnit
{
    psi,
    kPa
}
