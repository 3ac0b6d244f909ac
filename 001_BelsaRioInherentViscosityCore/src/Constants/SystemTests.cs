/*
 * Names of the two system tests, as compile-time string constants.
 */
namespace BelsaRio.InherentViscosity.Core.Constants
{
    public class SystemTests
    {
        public const string LinearityTest = "Linearity";
        public const string RatioStabilityTest = "Ratio Stability";
    }
}
