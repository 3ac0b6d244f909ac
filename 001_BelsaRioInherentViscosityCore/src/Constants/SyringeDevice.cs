/*
 * Two syringes numbered from 1, so the default value 0 names neither.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum SyringeDevice
{
    Injection = 1,
    SamplePrep = 2
}
