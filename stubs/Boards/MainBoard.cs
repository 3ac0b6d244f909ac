// Stand-in for the main board's firmware (a device: solvent pump, valves, syringes, pressure
// transducers P1/P2, temperatures, balance, auto sampler), so the program's own code can run its
// jobs here. Put it where App.RegisterTypes puts SerialPort for IMainSerialPort.
//
// Pressure model (counts; the host reads psi = counts / 32767.5 * TransducerMaxPsi):
//   P1 = CountsPerPumpSpeed * speed (speed from the last StartSolventPump, 0 after StopSolventPump)
//   P2 = P1 * BaselineRatio, times Kd while an injection runs, plus a tiny fixed pattern of
//        NoiseCounts (+n, 0, -n, 0, ...).
// So P2/P1 is the same at every speed and steady, and the analyzer finds relative viscosity Kd and
// IV = ln(Kd) / c (gain 1, offset 0). With the seeded settings (TransducerMaxPsi 5, pump-on
// threshold 3 % = 983 counts, plateau limit 85 % = 27852 counts, speeds 100..250):
//   speed 100: P1 4000, P2 2000 (plateau 2400 with Kd 1.2); speed 250: P1 10000, P2 5000.
// An injection starts when the injection valve moves to the other position (0x0070 / 0x0071) and
// lasts RaisedSampleCount pressure samples or until the valve moves again. A move only injects
// when some command other than heartbeats and valve moves reached the board since the last
// injection (the loop was loaded again). In the Classic scheme the analyzer moves the valve back at
// the end of injection 1 with nothing in between, which only ends the raise; in RapidFire the
// second loading method must send the main board at least one command (a Delay-only method sends
// none) for the second injection to inject. A move to where the valve already is does nothing.
using System;
using System.Collections.Generic;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Stubs.Boards
{
    public class MainBoard : SimulatedBoard, IMainSerialPort
    {
        /// <summary>P1 counts per unit of pump speed: speed 100 (seeded 20 %) gives 4000 counts.</summary>
        public const double CountsPerPumpSpeed = 40;

        /// <summary>P2/P1 outside injections.</summary>
        public const double BaselineRatio = 0.5;

        public const double Temperature1 = 25.0, Temperature2 = 25.0, Temperature3 = 22.5, Temperature4 = 25.0;

        /// <summary>Full syringe stroke in steps (SyringeToBottom).</summary>
        public const int SyringeBottom = 3000;

        private readonly Dictionary<short, Action<ReceivedCommand>> handlers;
        private readonly Dictionary<string, int> syringePositions = new Dictionary<string, int>();
        private double pumpSpeed;
        private InjectionValvePosition valve = InjectionValvePosition.A;
        private bool loadedSinceInjection = true;
        private int raisedSamplesLeft;
        private int injectionCount;
        private long sampleCount;
        private double balanceWeight;
        private Position autoSampler = new Position();

        public MainBoard() : base((int)DeviceType.Main)
        {
            handlers = new Dictionary<short, Action<ReceivedCommand>>
            {
                [Commands.StartPressureMonitor.CommandId] = x => StartStream("pressure", "measurement", (int)Number(x, 0), NextPressureSample),
                [Commands.StopPressureMonitor.CommandId] = x => { StopStream("pressure"); DropQueued("measurement"); },
                [Commands.StartSolventPump.CommandId] = x => pumpSpeed = Math.Max(0, Number(x, 0)),
                [Commands.StopSolventPump.CommandId] = x => pumpSpeed = 0,
                [Commands.InjectionValveToPositionA.CommandId] = x => MoveValve(InjectionValvePosition.A),
                [Commands.InjectionValveToPositionB.CommandId] = x => MoveValve(InjectionValvePosition.B),
                [Commands.StartTemperature1Monitor.CommandId] = x => StartTemperature(1, Temperature1, x),
                [Commands.StartTemperature2Monitor.CommandId] = x => StartTemperature(2, Temperature2, x),
                [Commands.StartTemperature3Monitor.CommandId] = x => StartTemperature(3, Temperature3, x),
                [Commands.StartTemperature4Monitor.CommandId] = x => StartTemperature(4, Temperature4, x),
                [Commands.StopTemperature1Monitor.CommandId] = x => StopStream("temperature1"),
                [Commands.StopTemperature2Monitor.CommandId] = x => StopStream("temperature2"),
                [Commands.StopTemperature3Monitor.CommandId] = x => StopStream("temperature3"),
                [Commands.StopTemperature4Monitor.CommandId] = x => StopStream("temperature4"),
                [Commands.StartSolventPumpSafety.CommandId] = x => StartStream("safety", "solventPumpSafety", (int)Number(x, 0), () => (short)Math.Min(short.MaxValue, pumpSpeed * 20)),
                [Commands.StopSolventPumpSafety.CommandId] = x => StopStream("safety"),
                [Commands.TareBalance.CommandId] = x => balanceWeight = 0,
                [Commands.ZeroBalance.CommandId] = x => balanceWeight = 0,
                [Commands.ResetBalance.CommandId] = x => balanceWeight = 0,
                [Commands.GetStableWeight.CommandId] = x => Reply("balanceWeight", Math.Round(balanceWeight, 4)),
                [Commands.GetWeightImmediately.CommandId] = x => Reply("balanceWeight", Math.Round(balanceWeight, 4)),
                // While percent weighting is on the weight rises 0.1 g every 200 ms.
                [Commands.StartPercentWeighting.CommandId] = x => StartStream("balance", "balanceWeight", 200, () => Math.Round(balanceWeight += 0.1, 4)),
                [Commands.StopPercentWeighting.CommandId] = x => StopStream("balance"),
                [Commands.SyringePumpSetup.CommandId] = x => syringePositions[Text(x, 0)] = 0,
                [Commands.SyringeToTop.CommandId] = x => syringePositions[Text(x, 0)] = 0,
                [Commands.SyringeToBottom.CommandId] = x => syringePositions[Text(x, 0)] = SyringeBottom,
                [Commands.SyringeToPosition.CommandId] = x => syringePositions[Text(x, 0)] = (int)Number(x, 1),
                [Commands.GetSyringePosition.CommandId] = x => Reply("syringePosition", syringePositions.TryGetValue(Text(x, 0), out var p) ? p : 0),
                [Commands.GetSyringeErrorCode.CommandId] = x => Reply("syringeErrorCode", 0),
                [Commands.MoveAutoSamplerXY.CommandId] = x => { autoSampler.X = (int)Number(x, 0); autoSampler.Y = (int)Number(x, 1); },
                [Commands.MoveAutoSamplerX.CommandId] = x => autoSampler.X = (int)Number(x, 0),
                [Commands.MoveAutoSamplerY.CommandId] = x => autoSampler.Y = (int)Number(x, 0),
                [Commands.MoveAutoSamplerZ.CommandId] = x => autoSampler.Z = (int)Number(x, 0),
                [Commands.ResetAutoSampler.CommandId] = x => autoSampler = new Position(),
                [Commands.GetAutoSamplerPosition.CommandId] = x => Reply("autoSamplerPosition", new Position { X = autoSampler.X, Y = autoSampler.Y, Z = autoSampler.Z }),
                [Commands.GetAutoSamplerError.CommandId] = x => Reply("autoSamplerErrorCode", "0"),
                [Commands.GetAutoSamplerVersion.CommandId] = x => Reply("autoSamplerVersion", "Stand-in autosampler 1.0"),
            };
        }

        /// <summary>Factor on P2/P1 while an injection runs: the relative viscosity the analyzer should find.</summary>
        public double Kd { get; set; } = 1.2;

        /// <summary>
        /// Pressure samples an injection lasts. At least the transition + plateau counts
        /// (seeded 50 + 500) plus a margin for the valve command's trip; when a test shrinks those
        /// counts and runs several samples in RapidFire, set it to about transition + plateau.
        /// </summary>
        public int RaisedSampleCount { get; set; } = 600;

        /// <summary>Size of the fixed P2 pattern +n, 0, -n, 0 (0 = none).</summary>
        public int NoiseCounts { get; set; } = 1;

        public double PumpSpeed { get { lock (Sync) return pumpSpeed; } }

        public InjectionValvePosition InjectionValvePosition { get { lock (Sync) return valve; } }

        /// <summary>Valve moves that injected so far.</summary>
        public int InjectionCount { get { lock (Sync) return injectionCount; } }

        /// <summary>Samples left in the running injection (0 = baseline).</summary>
        public int RaisedSamplesLeft { get { lock (Sync) return raisedSamplesLeft; } }

        public bool IsPressureMonitorOn => IsStreaming("pressure");

        public double BalanceWeight
        {
            get { lock (Sync) return balanceWeight; }
            set { lock (Sync) balanceWeight = value; }
        }

        /// <summary>P1 and P2 counts for the pump speed now, outside an injection.</summary>
        public static (short P1, short P2) BaselineCounts(double pumpSpeed)
        {
            var p1 = Clamp(CountsPerPumpSpeed * pumpSpeed);
            return (p1, Clamp(p1 * BaselineRatio));
        }

        protected override void HandleCommand(ReceivedCommand command)
        {
            var isValve = command.Command == Commands.InjectionValveToPositionA.CommandId || command.Command == Commands.InjectionValveToPositionB.CommandId;
            if (!isValve && command.Command != Commands.SystemHeartbeat.CommandId)
                loadedSinceInjection = true;

            if (handlers.TryGetValue(command.Command, out var handle))
                handle(command);
        }

        protected override void OnReset()
        {
            pumpSpeed = 0;
            valve = InjectionValvePosition.A;
            raisedSamplesLeft = 0;
            loadedSinceInjection = true;
        }

        private void MoveValve(InjectionValvePosition to)
        {
            if (valve == to)
                return;
            valve = to;
            if (loadedSinceInjection)
            {
                loadedSinceInjection = false;
                raisedSamplesLeft = RaisedSampleCount;
                injectionCount++;
            }
            else
            {
                raisedSamplesLeft = 0;
            }
        }

        private object NextPressureSample()
        {
            var (p1, p2) = BaselineCounts(pumpSpeed);
            if (p1 > 0)
            {
                var factor = raisedSamplesLeft > 0 ? Kd : 1.0;
                var noise = (sampleCount % 4) switch { 0 => NoiseCounts, 2 => -NoiseCounts, _ => 0 };
                p2 = Clamp(p1 * BaselineRatio * factor + noise);
            }
            if (raisedSamplesLeft > 0)
                raisedSamplesLeft--;
            sampleCount++;
            return new { P1 = p1, P2 = p2 };
        }

        private void StartTemperature(int n, double temperature, ReceivedCommand command)
        {
            StartStream("temperature" + n, "temperature", (int)Number(command, 0),
                () => new TemperatureDto { Temperature = temperature, DeviceName = $"Temp{n}Monitor" });
        }

        private static short Clamp(double counts) => (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(counts)));
    }
}
