/*
 * Snapshot of hardware state: which sampling modes and channels are running, the solvent pump's
 * on-state and last speed, and the injection valve position. It also holds the last temperature
 * readings, calibration values and PID constants. Several flags are given explicit false or 0
 * initial values, and the same values also follow from the language defaults. The last readings
 * are nullable, so null stands for a reading that has never been stored and is kept apart from a
 * real 0.
 */
using BelsaRio.InherentViscosity.Core.Constants;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class HardwareInfo
    {
        public LogLevel LogLevel { get; set; }
        public bool IsSamplingStarted { get; set; } = false;
        public bool IsIdleSamplingStarted { get; set; } = false;
        public bool IsMaintenanceSampling { get; set; } = false;
        public bool IsTemperature1SamplingStarted { get; set; }
        public bool IsTemperature2SamplingStarted { get; set; }
        public bool IsTemperature3SamplingStarted { get; set; }
        public bool IsTemperature4SamplingStarted { get; set; }
        public bool IsStirrerHeaterTempSamplingStarted { get; set; }
        public bool HasSolventPumpBeenTurnedOn { get; set; } = false;
        public double LastSolventPumpOnSpeed { get; set; } = 0;
        public bool HasPercentageWeightingStarted { get; set; } = false;
        public bool IsSolventPumpSafetySamplingStarted { get; set; } = false;
        public InjectionValvePosition InjectionValvePosition { get; set; }

        public double? LastTemp1Reading { get; set; }
        public double? LastTemp2Reading { get; set; }
        public double? LastTemp3Reading { get; set; }
        public double? LastTemp4Reading { get; set; }

        /// <summary>
        /// True only while sampling is running and neither idle nor maintenance sampling is set,
        /// for example Started=true, Idle=false, Maintenance=false.
        /// </summary>
        public bool IsAnalysisSampling => IsSamplingStarted && !IsIdleSamplingStarted && !IsMaintenanceSampling;
        public CalibrationValues CalibrationValues { get; set; }
        public PidConstants PidConstants { get; set; }
    }
}
