/*
 * System states: Idle, solvent pump and ratio checks, linearity checks at 20 to 80 and then 20
 * again, method runs, analysis, statistics and NotConfigured.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum SystemState
{
    Idle,
    EnsureSolventPumpRunning,
    EnsureRatioStability,
    EnsureLinearityAt20,
    EnsureLinearityAt40,
    EnsureLinearityAt60,
    EnsureLinearityAt80,
    EnsureLinearityAt20_SecondTime,
    RunningPreInjectionMethod,
    RunningPostInjectionMethod,
    RunningLoadingMethod,
    RunAnalysis,
    CalculateSampleStatistics,
    NotConfigured
}
