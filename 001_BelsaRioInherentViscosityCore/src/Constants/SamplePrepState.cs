/*
 * Sample preparation steps, listed from NotStarted through balance, weighing and capping to
 * Completed.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum SamplePrepState
{
    NotStarted,
    ClearBalance,
    Zero,
    PlaceEmptyVial,
    EnsureEmptyVialPlaced,
    Tare,
    SampleWeigh,
    AddStirBarAndCap,
    Completed
}
