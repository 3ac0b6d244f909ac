/*
 * Wash kinds: before the samples, after the samples, or an additional wash.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum WashSampleType
{
    PreSamplesWash,
    PostSamplesWash,
    AdditionalWash
}
