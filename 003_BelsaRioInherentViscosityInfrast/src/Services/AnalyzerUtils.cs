/*
 * Static helpers for a viscosity analyzer: they convert between total sample weight and polymer
 * weight, turn raw ADC counts into calibrated pressures, decide whether shift-based system tests
 * must run again, check solvent pump pressure and ratio stability windows, and derive relative,
 * inherent and intrinsic viscosity from two injections. The class has no fields, so calls share
 * nothing but their arguments, the clock, WMI and the deployment info. Viscosity flows from
 * trimmed averages of baseline and plateau ratios, to their quotient, through a density-based
 * concentration correction, and into a SampleStatistic. One overload reads live AnalyzerInfo lists
 * and the other replays a stored Sample. RecalculateSampleStatistics repeats only the final
 * formulas from stored relative viscosities, and the count helpers give the baseline, transition
 * and plateau segment lengths that the windows assume.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public static class AnalyzerUtils
    {
        /// <summary>
        /// Scales totalWeight by the share left after percentSolids. For example, 200 with 95 gives
        /// 100 - 95 = 5, and 200 * 5 / 100 = 10. GetTotalSampleWeightFromPercentSolids reverses
        /// this step.
        /// </summary>
        public static double GetPolymerWeightFromPercentSolids(double totalWeight, double percentSolids)
        {
            var percentSolvent = 100 - percentSolids;
            return totalWeight * percentSolvent / 100.0;
        }

        /// <summary>
        /// Reverses GetPolymerWeightFromPercentSolids by dividing by the same share: 10 with 95
        /// gives 100 / 5 = 20, and 10 * 20 = 200. A percentSolids of 100 makes the divisor 0.0, so
        /// the result is infinite rather than an exception, because the arithmetic is in double.
        /// </summary>
        public static double GetTotalSampleWeightFromPercentSolids(double polymerWeight, double percentSolids)
        {
            var percentSolvent = 100 - percentSolids;
            var solutionFactor = 100 / percentSolvent;
            return polymerWeight * solutionFactor;
        }

        /// <summary>
        /// Returns the literal "Debug" unless the application is network-deployed. In that case it
        /// returns "v" followed by the deployment's current version string.
        /// </summary>
        public static string GetAppVersion()
        {
            string versionInfo = "Debug";

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                versionInfo = "v" + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }

            return versionInfo;
        }

        /// <summary>
        /// Looks up a command's display name by reflecting over the public fields of Commands. Each
        /// field is read with GetValue(null), so each one must be static, and each is cast to
        /// EmbeddedCommand, so a field of any other type throws. The first field whose CommandId
        /// matches supplies the name, and an unmatched id returns null.
        /// </summary>
        public static string GetCommandName(short command)
        {
            Type type = typeof(Commands);
            FieldInfo[] fields = type.GetFields();

            var result = fields.Select(x => (EmbeddedCommand)x.GetValue(null))
                               .Where(x => x.CommandId == command)
                               .Select(x => x.Name).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of value with SHA-256 and writes each byte as two lowercase hex
        /// digits. The 32-byte digest therefore always becomes a 64-character string.
        /// </summary>
        public static string GetSha256(string value)
        {
            StringBuilder sb = new StringBuilder();

            using (SHA256 hash = SHA256.Create())
            {
                Encoding enc = Encoding.UTF8;
                byte[] result = hash.ComputeHash(enc.GetBytes(value));

                // The "x2" format pads single-digit bytes, so a byte of 10 becomes "0a" rather
                // than "a" and every byte keeps its two-character slot.
                foreach (byte b in result)
                    sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Queries WMI for every serial port and keeps the DeviceID of each one whose PNPDeviceID
        /// contains the fixed vendor string. The list is in WMI enumeration order and is empty when
        /// nothing matches.
        /// </summary>
        public static List<string> FindComPorts()
        {
            SelectQuery query = new SelectQuery("SELECT * FROM Win32_SerialPort");
            using ManagementObjectSearcher search = new ManagementObjectSearcher(new ManagementScope(), query);
            using ManagementObjectCollection ports = search.Get();
            var portNames = new List<string>();

            // The searcher and the collection are disposed at the end of the method through the
            // using declarations, after the loop has copied out the names it needs.
            foreach (ManagementObject port in ports)
            {
                if (port["PNPDeviceID"].ToString().Contains("VID_2341")) {
                    portNames.Add(port["DeviceID"].ToString());
                }
            }

            return portNames;
        }

        /// <summary>
        /// Runs the same WMI query and filter as FindComPorts but stops at the first match. When
        /// several matching devices exist, which one it returns depends on WMI enumeration order.
        /// It returns null when none match.
        /// </summary>
        public static string FindComPort()
        {

            SelectQuery query = new SelectQuery("SELECT * FROM Win32_SerialPort");
            using ManagementObjectSearcher search = new ManagementObjectSearcher(new ManagementScope(), query);
            using ManagementObjectCollection ports = search.Get();

            foreach (ManagementObject port in ports)
            {
                if (port["PNPDeviceID"].ToString().Contains("VID_2341"))
                {
                    return port["DeviceID"].ToString();
                }
            }

            return null;
        }

        public static bool ShouldRunRatioStabilityTest(DateTime? lastRanDateTime, AnalyzerInfo analyzerInfo)
        {
            // Returns false only when the test has run since the current shift started and neither
            // AlwaysRunRatioStabilityCheck nor IsRunningSystemTestsStandalone is set. In every
            // other case, a test that never ran included, it returns true.
            if ((lastRanDateTime != null && HasRanSinceShiftStarted(lastRanDateTime.Value, analyzerInfo)) && 
                    !analyzerInfo.AlwaysRunRatioStabilityCheck && !analyzerInfo.IsRunningSystemTestsStandalone)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same rule as ShouldRunRatioStabilityTest, except that the override flag is
        /// AlwaysRunLinearityCheck. A null lastRanDateTime, either override flag, or a last run
        /// before the current shift began all give true.
        /// </summary>
        public static bool ShouldRunLinearityTest(DateTime? lastRanDateTime, AnalyzerInfo analyzerInfo) {

            if ((lastRanDateTime != null && HasRanSinceShiftStarted(lastRanDateTime.Value, analyzerInfo)) &&
                    !analyzerInfo.AlwaysRunLinearityCheck && !analyzerInfo.IsRunningSystemTestsStandalone)
            {
                return false;
            }

            return true;
        }

        private static bool HasRanSinceShiftStarted(DateTime lastRanDateTime, AnalyzerInfo analyzerInfo) 
        { 
            // A shift starts each day at the reset time; before that time of day the current shift
            // is the one that started yesterday. With a 06:00 reset, at 10:00 a run at 07:00 today
            // counts, but one at 05:00 today or 22:00 yesterday does not; at 03:00 a run at 22:00
            // yesterday counts. The comparison uses local DateTime.Now.
            var shiftStarted = DateTime.Now.Date + analyzerInfo.SystemTestsResetTime;
            if (shiftStarted > DateTime.Now)
                shiftStarted = shiftStarted.AddDays(-1);
            // The comparison is inclusive, so a run stamped exactly at the shift start counts as
            // already run in this shift.
            if (lastRanDateTime >= shiftStarted) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The pump counts as running only if none of the last
        /// NumberOfMeasurementsToEnsureSolventPumpIsRunning readings of P1 or of P2 falls below
        /// TransducerMaxPsi * SolventPumpOnThreshold / 100. For example, a 500 psi transducer with
        /// a threshold of 10 needs every checked reading at 50 psi or above.
        /// </summary>
        public static bool IsSolventPumpRunning(List<Measurement> solventPumpMeasurements, SystemInfo systemInfo)
        {
            // When the list is shorter than the required count this is negative, and Math.Max
            // clamps it to 0 so every measurement is checked. With an empty list Any finds
            // nothing, and both flags come out true.
            var startIndex = solventPumpMeasurements.Count - systemInfo.NumberOfMeasurementsToEnsureSolventPumpIsRunning;

            var isP1Running = !solventPumpMeasurements.Select(x => x.P1)
                                                      .Skip(Math.Max(0, startIndex))
                                                      .Any(x => x < (systemInfo.TransducerMaxPsi * systemInfo.SolventPumpOnThreshold / 100));

            var isP2Running = !solventPumpMeasurements.Select(x => x.P2)
                                                      .Skip(Math.Max(0, startIndex))
                                                      .Any(x => x < (systemInfo.TransducerMaxPsi * systemInfo.SolventPumpOnThreshold / 100));

            return isP1Running && isP2Running;
        }

        /// <summary>
        /// Scales the signed counts by a fixed factor and the transducer's full scale to get a raw
        /// pressure, then applies the gain and offset for the chosen channel. A key other than P1
        /// or P2 gets no calibration at all. For example, 0 counts yields just the channel offset.
        /// </summary>
        public static double GetPressure(short adcCounts, PressureKey pressureKey, CalibrationValues calibrationValues, SystemInfo systemInfo)
        {
            var pressure = ((double)(adcCounts) * 0.00015259021896696422 / 5) * systemInfo.TransducerMaxPsi;

            if (pressureKey == PressureKey.P1)
            {
                pressure = (pressure * calibrationValues.Pressure1Gain) + calibrationValues.Pressure1Offset;
            }
            else if (pressureKey == PressureKey.P2)
            {
                pressure = (pressure * calibrationValues.Pressure2Gain) + calibrationValues.Pressure2Offset;
            }

            // Calibration is applied before the unit scaling, so gains and offsets are always in
            // the pre-conversion unit. When the configured unit is kPa, the whole calibrated value
            // is then multiplied by the fixed factor.
            if (systemInfo.PressureUnit == PressureUnit.kPa)
            {
                pressure *= 6.8947572932;
            }

            return pressure;
        }

        /// <summary>
        /// Uses the same count scaling as GetPressure, but with MaxSolventPumpSafetyPressure as the
        /// full scale and the safety sensor's own gain and offset. The same kPa scaling follows.
        /// </summary>
        public static double GetSolventPumpSafetyPressure(short adcCounts, CalibrationValues calibrationValues, SystemInfo systemInfo)
        {
            var pressure = (((double)adcCounts) * 0.00015259021896696422 / 5) * systemInfo.MaxSolventPumpSafetyPressure;

            pressure = (pressure * calibrationValues.SolventPumpSafetyPressureGain) + calibrationValues.SolventPumpSafetyPressureOffset;
            
            if (systemInfo.PressureUnit == PressureUnit.kPa)
            {
                pressure *= 6.8947572932;
            }

            return pressure;
        }

        /// <summary>
        /// Computes viscosity results for the current run from the live injection and baseline
        /// lists held in AnalyzerInfo. Each list is copied with ToList once, so the several LINQ
        /// passes below all see the same snapshot. The first-injection list must hold baseline,
        /// transition and plateau segments in that order. Average throws if a trimmed window ends
        /// up empty.
        /// </summary>
        public static SampleStatistic CalculateSampleStatistics(SystemInfo systemInfo, HardwareInfo hardwareInfo, AnalyzerInfo analyzerInfo)
        {
            var firstInjectionMeasurements = analyzerInfo.FirstInjectionMeasurements.ToList();
            var secondInjectionMeasurements = analyzerInfo.SecondInjectionMeasurements.ToList();
            var firstInjectionBaselineMeasurements = analyzerInfo.FirstInjectionBaselineMeasurements.ToList();
            var secondInjectionBaselineMeasurements = analyzerInfo.SecondInjectionBaselineMeasurements.ToList();

            // Trimmed-window size: round(N * percent / 100), with the remainder split evenly
            // between both ends. For example, 60 plateau points at 80% keep 48 and skip 6 at each
            // end. Math.Round rounds halves to even, so 25 at 50% keeps 12 and skips 6, which
            // drops 6 low and 7 high.
            var numberOfPlateauMeasurementsToUse = (int)(Math.Round(systemInfo.NumberOfPlateauMeasurements * systemInfo.PercentOfPlateauUsedInCalculation / 100.0));
            var numberToSkipPlateau = (systemInfo.NumberOfPlateauMeasurements - numberOfPlateauMeasurementsToUse) / 2;

            // Picks the plateau segment by position, after the baseline and transition segments.
            // It sorts that segment by P2 and averages the middle measurements.
            var avgP2AtPlateau1 = firstInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                .OrderBy(x => x.P2)
                                                                .Skip(numberToSkipPlateau)
                                                                .Take(numberOfPlateauMeasurementsToUse)
                                                                .Average(x => x.P2);
            // In rapid-fire mode the second injection's list has no baseline segment, so its
            // plateau starts right after the transition measurements. Otherwise the same offset as
            // the first injection applies.
            var avgP2AtPlateau2 = analyzerInfo.IsRapidFireMode ?
                                      secondInjectionMeasurements.Skip(systemInfo.NumberOfTransitionMeasurements)
                                                                 .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                 .OrderBy(x => x.P2)
                                                                 .Skip(numberToSkipPlateau)
                                                                 .Take(numberOfPlateauMeasurementsToUse)
                                                                 .Average(x => x.P2) :
                                      secondInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                 .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                 .OrderBy(x => x.P2)
                                                                 .Skip(numberToSkipPlateau)
                                                                 .Take(numberOfPlateauMeasurementsToUse)
                                                                 .Average(x => x.P2);

            // Trimming ranks measurements by P2, not by Ratio. The averaged ratios therefore
            // belong to the measurements with mid-range P2, and that set can differ from the
            // ratios that would be trimmed by their own value.
            var avgRatioAtPlateau1 = firstInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                    .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                    .OrderBy(x => x.P2)
                                                                    .Skip(numberToSkipPlateau)
                                                                    .Take(numberOfPlateauMeasurementsToUse)
                                                                    .Average(x => x.Ratio);
            var avgRatioAtPlateau2 = analyzerInfo.IsRapidFireMode ?
                                        secondInjectionMeasurements.Skip(systemInfo.NumberOfTransitionMeasurements)
                                                                   .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                   .OrderBy(x => x.P2)
                                                                   .Skip(numberToSkipPlateau)
                                                                   .Take(numberOfPlateauMeasurementsToUse)
                                                                   .Average(x => x.Ratio) :
                                        secondInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                   .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                   .OrderBy(x => x.P2)
                                                                   .Skip(numberToSkipPlateau)
                                                                   .Take(numberOfPlateauMeasurementsToUse)
                                                                   .Average(x => x.Ratio);

            // Applies the same trim arithmetic to the separate baseline lists. It uses the
            // configured NumberOfBaselineMeasurements even when a baseline list holds a different
            // count.
            var numberOfBaselineMeasurementsToUse = (int)(Math.Round(systemInfo.NumberOfBaselineMeasurements * systemInfo.PercentOfBaselineUsedInCalculation / 100.0));
            var numberToSkipBaseline = (systemInfo.NumberOfBaselineMeasurements - numberOfBaselineMeasurementsToUse) / 2;

            var avgBaseline1 = firstInjectionBaselineMeasurements.OrderBy(x => x.P2)
                                                                 .Skip(numberToSkipBaseline)
                                                                 .Take(numberOfBaselineMeasurementsToUse)
                                                                 .Average(x => x.Ratio);
            // Outside classic mode both injections share the first baseline. Only classic mode
            // computes a separate second-injection baseline.
            var avgBaseline2 = avgBaseline1;

            if (analyzerInfo.IsClassicMode)
            {
                avgBaseline2 = secondInjectionBaselineMeasurements.OrderBy(x => x.P2)
                                                                  .Skip(numberToSkipBaseline)
                                                                  .Take(numberOfBaselineMeasurementsToUse)
                                                                  .Average(x => x.Ratio);
            }

            // Relative viscosity is plateau ratio divided by baseline ratio. A baseline average of
            // 0 gives an infinite or NaN value rather than an exception.
            var kd1 = avgRatioAtPlateau1 / avgBaseline1;
            var kd2 = avgRatioAtPlateau2 / avgBaseline2;

            // Both injections use the second injection sample's concentration. Value throws if
            // ActualConcentration is null.
            var concentration1 = analyzerInfo.SecondInjectionSample.ActualConcentration.Value;
            // Density correction multiplies the concentration by density at oven temperature over
            // density at ambient temperature, where each density is DensityAt25C *
            // exp(-coefficient * (T - 25)). For example, with a coefficient of 0.001, ambient 25
            // and oven 35, the ratio is exp(-0.01) ≈ 0.990, so 0.5 becomes about 0.495. The
            // density cancels out, so only the coefficient and the temperatures matter.
            if (analyzerInfo.IsDensityCorrectionEnabled)
            {
                var p1 = analyzerInfo.SolventBeingUsed.DensityAt25C * Math.Exp(-1 * analyzerInfo.SolventBeingUsed.TemperatureCoefficient * (analyzerInfo.SecondInjectionSample.AmbientTemperature.Value - 25.0));
                var p2 = analyzerInfo.SolventBeingUsed.DensityAt25C * Math.Exp(-1 * analyzerInfo.SolventBeingUsed.TemperatureCoefficient * (analyzerInfo.SecondInjectionSample.OvenTemperature.Value - 25.0));
                concentration1 = concentration1 * p2 / p1;
            }

            // Inherent viscosity is ln(kd) / c. For example, kd 1.2 and c 0.5 give 0.1823 / 0.5 ≈
            // 0.365 before IvOutputGain and IvOutputOffset are applied.
            var iv1 = Math.Log(kd1) / concentration1;
            iv1 = (iv1 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;
            var iv2 = Math.Log(kd2) / concentration1;
            iv2 = (iv2 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;

            // Intrinsic viscosity is sqrt(2(kd - 1 - ln kd)) / c. For kd 1.2 and c 0.5 that is
            // sqrt(2 * 0.0177) / 0.5 ≈ 0.376. The root's argument is zero at kd 1 and otherwise
            // positive for kd > 0. A kd of 0 or below makes the logarithm undefined and the result
            // NaN.
            var iv_intr1 = Math.Sqrt(2 * (kd1 - 1 - Math.Log(kd1))) / concentration1;
            iv_intr1 = (iv_intr1 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;
            var iv_intr2 = Math.Sqrt(2 * (kd2 - 1 - Math.Log(kd2))) / concentration1;
            iv_intr2 = (iv_intr2 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;

            // SolventBeingUsed is read with null-conditional access for the stored fields. The
            // density branch above reads it directly, so that branch needs a solvent set.
            var sampleStatistic = new SampleStatistic()
            {
                SampleId = analyzerInfo.SecondInjectionSample.Id,
                AverageBaseline1 = avgBaseline1,
                AverageBaseline2 = avgBaseline2,
                AveragePlateau1 = avgRatioAtPlateau1,
                AveragePlateau2 = avgRatioAtPlateau2,
                RelativeViscosity1 = kd1,
                RelativeViscosity2 = kd2,
                InherentViscosity1 = iv1,
                InherentViscosity2 = iv2,
                IntrinsicViscosity1 = iv_intr1,
                IntrinsicViscosity2 = iv_intr2,
                AverageP2AtPlateau1 = avgP2AtPlateau1,
                AverageP2AtPlateau2 = avgP2AtPlateau2,
                P2AtPlateau1ExceededMaxTransducer = avgP2AtPlateau1 > (systemInfo.TransducerMaxPsi * systemInfo.MaximumPercentageP2OfMaxTransducerValueAtPleateau),
                P2AtPlateau2ExceededMaxTransducer = avgP2AtPlateau2 > (systemInfo.TransducerMaxPsi * systemInfo.MaximumPercentageP2OfMaxTransducerValueAtPleateau),
                ConcentrationAtAnalysis = concentration1,
                DensityAt25C = analyzerInfo.SolventBeingUsed?.DensityAt25C,
                TemperatureCoefficient = analyzerInfo.SolventBeingUsed?.TemperatureCoefficient,
                SolventName = analyzerInfo.SolventBeingUsed?.Name,
                IvOutputGain = hardwareInfo.CalibrationValues.IvOutputGain,
                IvOutputOffset = hardwareInfo.CalibrationValues.IvOutputOffset,
            };

            return sampleStatistic;
        }

        /// <summary>
        /// Recomputes a statistic for a stored sample, using its first and last injections as the
        /// two injections. A sample with a single injection uses it for both. It returns null when
        /// either injection is missing, for example when Injections is empty.
        /// </summary>
        public static SampleStatistic CalculateSampleStatistics(Sample sample, AnalyzerInfo analyzerInfo, SystemInfo systemInfo, HardwareInfo hardwareInfo)
        {
            var firstInjection = sample.Injections.FirstOrDefault();
            var firstInjectionMeasurements = firstInjection?.Measurements.ToList();
            var secondInjection = sample.Injections.LastOrDefault();
            var secondInjectionMeasurements = secondInjection?.Measurements.ToList();
            
            if (firstInjectionMeasurements != null && secondInjectionMeasurements != null)
            {
                // Outside classic mode the stored baselines are reused as they are, and a missing
                // second baseline falls back to the first. This mirrors the shared baseline in the
                // live overload.
                var averageBaseline1 = sample.SampleStatistic.AverageBaseline1;
                var averageBaseline2 = sample.SampleStatistic.AverageBaseline2 ?? sample.SampleStatistic.AverageBaseline1;

                if (analyzerInfo.IsClassicMode)
                {
                    // In classic mode the baselines are rebuilt from the leading
                    // NumberOfBaselineMeasurements of each injection's own measurement list. The
                    // live overload reads separate baseline lists instead.
                    var firstInjectionBaselineList = firstInjectionMeasurements.Take(systemInfo.NumberOfBaselineMeasurements).ToList();
                    var secondInjectionBaselineList = secondInjectionMeasurements.Take(systemInfo.NumberOfBaselineMeasurements).ToList();

                    var numberOfBaselineMeasurementsToUse = (int)(Math.Round(systemInfo.NumberOfBaselineMeasurements * systemInfo.PercentOfBaselineUsedInCalculation / 100.0));
                    var numberToSkipBaseline = (systemInfo.NumberOfBaselineMeasurements - numberOfBaselineMeasurementsToUse) / 2;

                    averageBaseline1 = firstInjectionBaselineList.OrderBy(x => x.P2)
                                                                              .Skip(numberToSkipBaseline)
                                                                              .Take(numberOfBaselineMeasurementsToUse)
                                                                              .Average(x => x.Ratio);
                    averageBaseline2 = averageBaseline1;

                    if (analyzerInfo.IsClassicMode)
                    {
                        averageBaseline2 = secondInjectionBaselineList.OrderBy(x => x.P2)
                                                                                         .Skip(numberToSkipBaseline)
                                                                                         .Take(numberOfBaselineMeasurementsToUse)
                                                                                         .Average(x => x.Ratio);
                    }
                }

                // The plateau windows and the P2-based trimming match the live overload step for
                // step, so replaying the same measurements gives the same plateau averages.
                var numberOfPlateauMeasurementsToUse = (int)(Math.Round(systemInfo.NumberOfPlateauMeasurements * systemInfo.PercentOfPlateauUsedInCalculation / 100.0));
                var numberToSkipPlateau = (systemInfo.NumberOfPlateauMeasurements - numberOfPlateauMeasurementsToUse) / 2;

                var averageP2AtPlateau1 = firstInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                    .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                    .OrderBy(x => x.P2)
                                                                    .Skip(numberToSkipPlateau)
                                                                    .Take(numberOfPlateauMeasurementsToUse)
                                                                    .Average(x => x.P2);

                var averageP2AtPlateau2 = analyzerInfo.IsRapidFireMode ?
                                              secondInjectionMeasurements.Skip(systemInfo.NumberOfTransitionMeasurements)
                                                                        .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                        .OrderBy(x => x.P2)
                                                                        .Skip(numberToSkipPlateau)
                                                                        .Take(numberOfPlateauMeasurementsToUse)
                                                                        .Average(x => x.P2) :
                                              secondInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                        .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                        .OrderBy(x => x.P2)
                                                                        .Skip(numberToSkipPlateau)
                                                                        .Take(numberOfPlateauMeasurementsToUse)
                                                                        .Average(x => x.P2);

                var averagePlateau1 = firstInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                                  .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                                  .OrderBy(x => x.P2)
                                                                                  .Skip(numberToSkipPlateau)
                                                                                  .Take(numberOfPlateauMeasurementsToUse)
                                                                                  .Average(x => x.Ratio);

                var averagePlateau2 = analyzerInfo.IsRapidFireMode ?
                                                             secondInjectionMeasurements.Skip(systemInfo.NumberOfTransitionMeasurements)
                                                                                       .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                                       .OrderBy(x => x.P2)
                                                                                       .Skip(numberToSkipPlateau)
                                                                                       .Take(numberOfPlateauMeasurementsToUse)
                                                                                       .Average(x => x.Ratio) :
                                                             secondInjectionMeasurements.Skip(systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements)
                                                                                       .Take(systemInfo.NumberOfPlateauMeasurements)
                                                                                       .OrderBy(x => x.P2)
                                                                                       .Skip(numberToSkipPlateau)
                                                                                       .Take(numberOfPlateauMeasurementsToUse)
                                                                                       .Average(x => x.Ratio);

                var kd1 = averagePlateau1 / averageBaseline1;
                var kd2 = averagePlateau2 / averageBaseline2;

                // The cast throws if ActualConcentration is null.
                var concentration1 = (double)sample.ActualConcentration;
                // This writes solvent details into the sample's existing statistic, not only into
                // the returned one, and only when none were stored yet. Later recalculations
                // therefore keep the solvent first recorded rather than whatever is current.
                if (analyzerInfo.IsDensityCorrectionEnabled && string.IsNullOrEmpty(sample.SampleStatistic.SolventName) && analyzerInfo.SolventBeingUsed != null)
                {
                    sample.SampleStatistic.SolventName = analyzerInfo.SolventBeingUsed.Name;
                    sample.SampleStatistic.DensityAt25C = analyzerInfo.SolventBeingUsed.DensityAt25C;
                    sample.SampleStatistic.TemperatureCoefficient = analyzerInfo.SolventBeingUsed.TemperatureCoefficient;
                }

                // Do density corrections only when all data are not null
                if (sample.SampleStatistic.DensityAt25C != null && sample.SampleStatistic.TemperatureCoefficient != null)
                {
                    if (sample.OvenTemperature != null && sample.AmbientTemperature != null)
                    {
                        var p1 = sample.SampleStatistic.DensityAt25C.Value * Math.Exp(-1 * sample.SampleStatistic.TemperatureCoefficient.Value * ((double)sample.AmbientTemperature - 25.0));
                        var p2 = sample.SampleStatistic.DensityAt25C.Value * Math.Exp(-1 * sample.SampleStatistic.TemperatureCoefficient.Value * ((double)sample.OvenTemperature - 25.0));
                        concentration1 = concentration1 * p2 / p1;
                    }
                }

                // Calibration uses the gain and offset passed in through hardwareInfo now, not the
                // ones stored with the sample. The returned IvOutputGain and IvOutputOffset record
                // the values actually applied.
                var iv1 = Math.Log(kd1) / concentration1;
                iv1 = (iv1 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;
                var iv_intr1 = Math.Sqrt(2 * (kd1 - 1 - Math.Log(kd1))) / concentration1;
                iv_intr1 = (iv_intr1 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;

                var iv2 = Math.Log(kd2) / concentration1;
                iv2 = (iv2 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;
                var iv_intr2 = Math.Sqrt(2 * (kd2 - 1 - Math.Log(kd2))) / concentration1;
                iv_intr2 = (iv_intr2 * hardwareInfo.CalibrationValues.IvOutputGain) + hardwareInfo.CalibrationValues.IvOutputOffset;

                var sampleStatistic = new SampleStatistic()
                {
                    SampleId = sample.Id,
                    AverageBaseline1 = averageBaseline1,
                    AverageBaseline2 = averageBaseline2,
                    AveragePlateau1 = averagePlateau1,
                    AveragePlateau2 = averagePlateau2,
                    RelativeViscosity1 = kd1,
                    RelativeViscosity2 = kd2,
                    InherentViscosity1 = iv1,
                    InherentViscosity2 = iv2,
                    IntrinsicViscosity1 = iv_intr1,
                    IntrinsicViscosity2 = iv_intr2,
                    AverageP2AtPlateau1 = averageP2AtPlateau1,
                    AverageP2AtPlateau2 = averageP2AtPlateau2,
                    P2AtPlateau1ExceededMaxTransducer = averageP2AtPlateau1 > (systemInfo.TransducerMaxPsi * systemInfo.MaximumPercentageP2OfMaxTransducerValueAtPleateau),
                    P2AtPlateau2ExceededMaxTransducer = averageP2AtPlateau2 > (systemInfo.TransducerMaxPsi * systemInfo.MaximumPercentageP2OfMaxTransducerValueAtPleateau),
                    ConcentrationAtAnalysis = concentration1,
                    DensityAt25C = sample.SampleStatistic.DensityAt25C,
                    TemperatureCoefficient = sample.SampleStatistic.TemperatureCoefficient,
                    SolventName = sample.SampleStatistic.SolventName,
                    IvOutputGain = hardwareInfo.CalibrationValues.IvOutputGain,
                    IvOutputOffset = hardwareInfo.CalibrationValues.IvOutputOffset,
                };

                return sampleStatistic;
            }

            return null;
        }

        /// <summary>
        /// Measures the spread of the linearity set means as a percentage of their midpoint. For
        /// example, min 1.00 and max 1.02 give 0.02 / 1.01 * 100 ≈ 1.98%. The sets count as linear
        /// only if this is strictly below MaxPercentDiffBtwLinearitySets.
        /// </summary>
        public static bool IsLinearAcrossSets(AnalyzerInfo analyzerInfo, SystemInfo systemInfo)
        {
            var minRatio = analyzerInfo.LinearityStatistic.LinearityRatioMeans.Min(x => x);
            var maxRatio = analyzerInfo.LinearityStatistic.LinearityRatioMeans.Max(x => x);
            var percentDiff = (maxRatio - minRatio) / ((minRatio + maxRatio) / 2.0) * 100;
            var isLinear = percentDiff < systemInfo.MaxPercentDiffBtwLinearitySets;
            return isLinear;
        }

        /// <summary>
        /// Judges the linearity measurements at IndexOfLinearityMeasurement by sliding a window of
        /// RatioStabilityWindowSize over the tail of the list, one measurement at a time. Each
        /// window mean is compared with the first window's mean, and the overall min-max spread of
        /// the tail is also checked. It returns a LinearitySet whose HasPassed holds the verdict.
        /// </summary>
        public static LinearitySet IsLinearitySetStable(AnalyzerInfo analyzerInfo, SystemInfo systemInfo)
        {
            var movingAveragesP1 = new List<double>();
            var movingAveragesP2 = new List<double>();
            var movingAveragesRatio = new List<double>();

            var stabilityMeasurements = analyzerInfo.LinearityMeasurements[analyzerInfo.IndexOfLinearityMeasurement].ToList();
            // The tail starts NumberOfWindowsToEnsureRatioStability positions before the last full
            // window. For example, 40 measurements, a window of 25 and 10 windows give a start of
            // 5, and the windows begin at indices 5 through 14. If the list is too short the start
            // is negative, and Skip treats it as 0.
            var startOfAdditionalWindows = stabilityMeasurements.Count - analyzerInfo.RatioStabilityWindowSize - systemInfo.NumberOfWindowsToEnsureRatioStability;

            // Each window mean sorts the values, skips the lowest 5 and averages the next 15,
            // which means sorted ranks 6 to 20. With a window of 25 that drops exactly 5 at each
            // end. With a window of 20 or fewer it keeps 15 or fewer values, and a window of 5 or
            // fewer leaves nothing, so Average throws.
            var baselineRatioMean = stabilityMeasurements.Select(x => x.Ratio)
                                                         .Skip(startOfAdditionalWindows)
                                                         .Take(analyzerInfo.RatioStabilityWindowSize)
                                                         .OrderBy(x => x)
                                                         .Skip(5)
                                                         .Take(15)
                                                         .Average();

            // The first iteration (i = 0) covers the same measurements as the baseline window. Its
            // ratio mean therefore equals the baseline and adds no difference.
            for (var i = 0; i < systemInfo.NumberOfWindowsToEnsureRatioStability; i++)
            {
                var p1 = stabilityMeasurements.Select(x => x.P1)
                                             .Skip(i + startOfAdditionalWindows)
                                             .Take(analyzerInfo.RatioStabilityWindowSize)
                                             .OrderBy(x => x)
                                             .Skip(5)
                                             .Take(15)
                                             .Average();
                movingAveragesP1.Add(p1);

                var p2 = stabilityMeasurements.Select(x => x.P2)
                                             .Skip(i + startOfAdditionalWindows)
                                             .Take(analyzerInfo.RatioStabilityWindowSize)
                                             .OrderBy(x => x)
                                             .Skip(5)
                                             .Take(15)
                                             .Average();
                movingAveragesP2.Add(p2);

                var ratio = stabilityMeasurements.Select(x => x.Ratio)
                                                 .Skip(i + startOfAdditionalWindows)
                                                 .Take(analyzerInfo.RatioStabilityWindowSize)
                                                 .OrderBy(x => x)
                                                 .Skip(5)
                                                 .Take(15)
                                                 .Average();
                movingAveragesRatio.Add(ratio);
            }

            // Both deviations are taken relative to the baseline mean. For example, a baseline of
            // 1.000 and window means from 0.998 to 1.003 give 0.2% and 0.3%.
            var percentDiffMin = Math.Abs(movingAveragesRatio.Min() - baselineRatioMean) / baselineRatioMean * 100;
            var percentDiffMax = Math.Abs(movingAveragesRatio.Max() - baselineRatioMean) / baselineRatioMean * 100;
            // Unlike the windows, the min and max cover every measurement from the start index to
            // the end of the list. In the 40-measurement example that includes index 39, which no
            // window reaches.
            var maxRatio = stabilityMeasurements.Select(x => x.Ratio).Skip(startOfAdditionalWindows).Max();
            var minRatio = stabilityMeasurements.Select(x => x.Ratio).Skip(startOfAdditionalWindows).Min();
            var percentDiffRatio = Math.Abs(maxRatio - minRatio) / minRatio * 100;

            // HasPassed needs all three percentages strictly below their limits. The same
            // window-deviation limit applies to both the min and the max difference.
            var linearitySet = new LinearitySet()
            {
                Date = DateTime.Now,
                P1Mean = movingAveragesP1.Average(),
                P2Mean = movingAveragesP2.Average(),
                RatioMean = movingAveragesRatio.Average(),
                PercentDiffMinMeanToBaseline = percentDiffMin,
                PercentDiffMaxMeanToBaseline = percentDiffMax,
                PercentDiffRatioMinMax = percentDiffRatio,
                HasPassed = percentDiffRatio < systemInfo.PercentDifferenceBetweenMinAndMaxMeasurements && percentDiffMax < systemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow && percentDiffMin < systemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow
            };

            return linearitySet;
        }

        /// <summary>
        /// Runs the same sliding-window check as IsLinearitySetStable on RatioStabilityMeasurements
        /// instead of one linearity set, with the same window, trim and pass rules.
        /// </summary>
        public static LinearitySet IsRatioStable(AnalyzerInfo analyzerInfo, SystemInfo systemInfo)
        {
            var movingAveragesP1 = new List<double>();
            var movingAveragesP2 = new List<double>();
            var movingAveragesRatio = new List<double>();

            var stabilityMeasurements = analyzerInfo.RatioStabilityMeasurements.ToList();
            var startOfAdditionalWindows = stabilityMeasurements.Count - analyzerInfo.RatioStabilityWindowSize - systemInfo.NumberOfWindowsToEnsureRatioStability;

            var baselineRatioMean = stabilityMeasurements.Select(x => x.Ratio)
                                                         .Skip(startOfAdditionalWindows)
                                                         .Take(analyzerInfo.RatioStabilityWindowSize)
                                                         .OrderBy(x => x)
                                                         .Skip(5)
                                                         .Take(15)
                                                         .Average();
            
            for (var i = 0; i < systemInfo.NumberOfWindowsToEnsureRatioStability; i++)
            {
                var p1 = stabilityMeasurements.Select(x => x.P1)
                                             .Skip(i + startOfAdditionalWindows)
                                             .Take(analyzerInfo.RatioStabilityWindowSize)
                                             .OrderBy(x => x)
                                             .Skip(5)
                                             .Take(15)
                                             .Average();
                movingAveragesP1.Add(p1);

                var p2 = stabilityMeasurements.Select(x => x.P2)
                                              .Skip(i + startOfAdditionalWindows)
                                              .Take(analyzerInfo.RatioStabilityWindowSize)
                                              .OrderBy(x => x)
                                              .Skip(5)
                                              .Take(15)
                                              .Average();
                movingAveragesP2.Add(p2);

                var ratio = stabilityMeasurements.Select(x => x.Ratio)
                                                 .Skip(i + startOfAdditionalWindows)
                                                 .Take(analyzerInfo.RatioStabilityWindowSize)
                                                 .OrderBy(x => x)
                                                 .Skip(5)
                                                 .Take(15)
                                                 .Average();
                movingAveragesRatio.Add(ratio);
            }

            // Math.Abs wraps the whole quotient here, so the percentages stay non-negative even
            // when the baseline mean or the minimum ratio is negative.
            var percentDiffMin = Math.Abs((movingAveragesRatio.Min() - baselineRatioMean) / baselineRatioMean) * 100;
            var percentDiffMax = Math.Abs((movingAveragesRatio.Max() - baselineRatioMean) / baselineRatioMean) * 100;
            var maxRatio = stabilityMeasurements.Select(x => x.Ratio).Skip(startOfAdditionalWindows).Max();
            var minRatio = stabilityMeasurements.Select(x => x.Ratio).Skip(startOfAdditionalWindows).Min();
            var percentDiffRatio = Math.Abs((maxRatio - minRatio) / minRatio) * 100;

            var linearitySet = new LinearitySet()
            {
                Date = DateTime.Now,
                P1Mean = movingAveragesP1.Average(),
                P2Mean = movingAveragesP2.Average(),
                RatioMean = movingAveragesRatio.Average(),
                PercentDiffRatioMinMax = percentDiffRatio,
                PercentDiffMinMeanToBaseline = percentDiffMin,
                PercentDiffMaxMeanToBaseline = percentDiffMax,
                HasPassed = percentDiffRatio < systemInfo.PercentDifferenceBetweenMinAndMaxMeasurements && percentDiffMax < systemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow && percentDiffMin < systemInfo.PercentageAdditionalWindowsAreWithinBaselineWindow
            };

            return linearitySet;
        }

        /// <summary>
        /// Updates the sample's existing statistic in place and returns the same sample. It resets
        /// the concentration, reapplies density correction when a solvent name is stored, and
        /// recomputes both viscosity pairs from the stored RelativeViscosity1 and
        /// RelativeViscosity2.
        /// </summary>
        public static Sample RecalculateSampleStatistics(Sample sample)
        {
            // ActualConcentration, and the two temperatures when a solvent name is set, must be
            // non-null, or their casts throw. DensityAt25C and TemperatureCoefficient must also
            // hold values whenever SolventName is non-null.
            sample.SampleStatistic.ConcentrationAtAnalysis = (double)sample.ActualConcentration;
            if (sample.SampleStatistic.SolventName != null)
            {
                var p1 = sample.SampleStatistic.DensityAt25C.Value * Math.Exp(-1 * sample.SampleStatistic.TemperatureCoefficient.Value * ((double)sample.AmbientTemperature - 25.0));
                var p2 = sample.SampleStatistic.DensityAt25C.Value * Math.Exp(-1 * sample.SampleStatistic.TemperatureCoefficient.Value * ((double)sample.OvenTemperature - 25.0));
                sample.SampleStatistic.ConcentrationAtAnalysis = sample.SampleStatistic.ConcentrationAtAnalysis * p2 / p1;
            }

            // IvOutputGain and IvOutputOffset are not applied here. After this call the
            // viscosities are the uncalibrated formulas, unlike those written by
            // CalculateSampleStatistics.
            sample.SampleStatistic.InherentViscosity1 = Math.Log(sample.SampleStatistic.RelativeViscosity1) / sample.SampleStatistic.ConcentrationAtAnalysis;
            sample.SampleStatistic.IntrinsicViscosity1 = Math.Sqrt(2 * (sample.SampleStatistic.RelativeViscosity1 - 1 - Math.Log(sample.SampleStatistic.RelativeViscosity1))) / sample.SampleStatistic.ConcentrationAtAnalysis;

            sample.SampleStatistic.InherentViscosity2 = Math.Log(sample.SampleStatistic.RelativeViscosity2) / sample.SampleStatistic.ConcentrationAtAnalysis;
            sample.SampleStatistic.IntrinsicViscosity2 = Math.Sqrt(2 * (sample.SampleStatistic.RelativeViscosity2 - 1 - Math.Log(sample.SampleStatistic.RelativeViscosity2))) / sample.SampleStatistic.ConcentrationAtAnalysis;

            return sample;
        }

        /// <summary>
        /// The first injection spans baseline, transition and plateau segments, the same layout the
        /// plateau windows skip through. For example, 30 + 20 + 60 = 110.
        /// </summary>
        public static int GetFullFirstInjectionMeasurementCount(SystemInfo systemInfo)
        {
            return systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements + systemInfo.NumberOfPlateauMeasurements;
        }

        /// <summary>
        /// The second injection adds a plateau-to-baseline segment after the same three segments.
        /// For example, 30 + 20 + 60 + 25 = 135.
        /// </summary>
        public static int GetFullSecondInjectionMeasurementCount(SystemInfo systemInfo)
        {
            return systemInfo.NumberOfBaselineMeasurements + systemInfo.NumberOfTransitionMeasurements + systemInfo.NumberOfPlateauMeasurements + systemInfo.NumberOfPlateauToBaselineMeasurements;
        }
    }
}
