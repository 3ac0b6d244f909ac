/*
 * Drives the program's hardware services end to end against MainBoard and StirrerBoard objects
 * that record every command packet they receive and answer with readings. Each test builds a Rig:
 * a fresh database, both boards streaming at a quarter of their periods, and one ProgramServices
 * over them, connected through the same COM-port settings start-up uses. Tests act through the
 * services or the analyzer, then wait with Until or Within for board state, events or info
 * messages, and fail with the last 30 messages when a deadline passes. Sent and Last read each
 * board's ReceivedCommands to check which commands went out, in what order, with which parameters
 * and whether they asked to be notified.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Stubs.Boards;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// The hardware jobs (start-up, live read-outs, run the queue, sample prep, instrument panel,
    /// system checks, maintenance controls and the balance commands of sample weighing) run
    /// through the program's own services, wired as App.RegisterTypes wires them, with the boards
    /// stand-in where the serial ports go and the COM-port settings naming it.
    /// </summary>
    public class HardwareJobTests
    {
        [Fact]
        public async Task Connect_VerifiesBothBoards_AcksTheHeartbeat_PushesTheSettings_AndDisconnectClosesBoth()
        {
            using var rig = new Rig();
            var s = rig.S;
            // Handlers may run off the test thread, so concurrent queues collect what they see.
            // The sender is kept so each ack can be tied to its board.
            var acked = new ConcurrentQueue<(object, short)>();
            s.MainDataSender.CommandAcked += (o, id) => acked.Enqueue((o, id));
            s.StirrerDataSender.CommandAcked += (o, id) => acked.Enqueue((o, id));
            var valve = new ConcurrentQueue<InjectionValvePosition>();
            s.HardwareService.ValveStateChanged += (_, e) => valve.Enqueue(e);
            var temperatures = new ConcurrentQueue<TemperatureDto>();
            s.MainDataReceiver.TemperatureDataReceived += (_, e) => temperatures.Enqueue(e.TemperatureDto);
            // The offset is set before connecting so that it is among the settings pushed during
            // Connect. Until then the gain in HardwareInfo is still 0.
            await rig.Set(UserSettingKey.Pressure2Offset, "0.5");
            Assert.Equal(0, s.HardwareService.HardwareInfo.CalibrationValues.Pressure1Gain);

            await rig.Connect();

            // The port names come from the COM-port settings that Rig.Connect writes.
            Assert.Equal(("SIM-MAIN", "SIM-STIRRER"), (rig.Main.PortName, rig.Stirrer.PortName));
            Assert.True(s.MainDataSender.IsConnectedAndVerified && s.StirrerDataSender.IsConnectedAndVerified);
            // Each board: verified through its board number, then the heartbeat (acked) and messages off.
            var verifying = new[] { Commands.GetBoardNumber.CommandId, Commands.SystemHeartbeat.CommandId, Commands.DisableMessages.CommandId };
            // Distinct keeps first occurrences in order, so on each board the three commands must
            // first have arrived in this order. Heartbeats repeated later do not count twice.
            Assert.All(new SimulatedBoard[] { rig.Main, rig.Stirrer }, b => Assert.Equal(verifying, b.ReceivedCommands.Select(x => x.Command).Where(verifying.Contains).Distinct()));
            // There is exactly one valve-to-A command during connect, matching the single
            // ValveStateChanged event below.
            Assert.Equal(1, rig.Main.ReceivedCommands.Count(x => x.Command == Commands.InjectionValveToPositionA.CommandId));
            Assert.Contains((s.MainDataSender, Commands.SystemHeartbeat.CommandId), acked);
            Assert.Contains((s.StirrerDataSender, Commands.SystemHeartbeat.CommandId), acked);
            Assert.Equal(InjectionValvePosition.A, Assert.Single(valve));

            // The settings were pushed: calibration to the board and to HardwareInfo, monitors started.
            Assert.Equal((1.0, 0.5), (rig.Main.CalibrationValues.Pressure1Gain, rig.Main.CalibrationValues.Pressure2Offset));
            var calibration = s.HardwareService.HardwareInfo.CalibrationValues;
            Assert.Equal((1.0, 0.5, 1.0), (calibration.Pressure1Gain, calibration.Pressure2Offset, calibration.IvOutputGain));
            // Last reads the latest start of each kind, so a monitor restarted during connect is
            // judged by its final period.
            Assert.Equal(new[] { "10000", "10000", "10000", "10000", "100", "100" }, new[] { Commands.StartTemperature1Monitor, Commands.StartTemperature2Monitor, Commands.StartTemperature3Monitor,
                Commands.StartTemperature4Monitor, Commands.StartSolventPumpSafety, Commands.StartPressureMonitor }.Select(c => Last(rig.Main, c).Parameters.Single()));
            Assert.Equal("7", Last(rig.Stirrer, Commands.SetStirrerMotorSpeed).Parameters.Single());
            // The offsets go to motors 1 to 4 in order, one command each, with the motor as the
            // first parameter.
            Assert.Equal(new[] { "1", "2", "3", "4" }, rig.Stirrer.ReceivedCommands.Where(x => x.Command == Commands.SetStirrerMotorOffset.CommandId).Select(x => x.Parameters[0]));
            // Readings arrive periodically, so the test waits for one. The DeviceName ties the
            // reading to monitor 1.
            await rig.Until(() => temperatures.Any(x => x.DeviceName == "Temp1Monitor"), 30, "a Temp1 reading");
            Assert.Equal(MainBoard.Temperature1, temperatures.First(x => x.DeviceName == "Temp1Monitor").Temperature);

            // A monitor switched off stays off when its period changes; a change of the cooling
            // type stops the unit of the old type. The last command shows the ones before it arrived.
            await rig.Set(UserSettingKey.StirrerHeaterTempSamplingEnabled, "True");
            Assert.True(rig.Stirrer.WaitForCommand(Commands.StartStirrerHeaterTempMonitor.CommandId));
            // The lists are cleared so that Sent below shows only what the following setting
            // changes produce.
            rig.Main.ClearReceivedCommands();
            rig.Stirrer.ClearReceivedCommands();
            await rig.Set(UserSettingKey.Temperature1SamplingEnabled, "False");
            await rig.Set(UserSettingKey.StirrerHeaterTempSamplingEnabled, "False");
            await rig.Set(UserSettingKey.Temperature1SamplingPeriod, 5);
            await rig.Set(UserSettingKey.StirrerHeaterTempSamplingPeriod, 5);
            await rig.Set(UserSettingKey.PeltierOrHtl, (int)PeltierHtl.HTL);
            await rig.Set(UserSettingKey.Temperature2SamplingPeriod, 5);
            Assert.True(rig.Main.WaitForCommand(Commands.StartTemperature2Monitor.CommandId));
            Assert.True(rig.Stirrer.WaitForCommand(Commands.StopStirrerHeaterTempMonitor.CommandId));
            // Period 5 goes out as 5000. The disabled Temperature1 monitor and stirrer heater
            // monitor get a stop but no restart for their new periods.
            Assert.Equal(new[] { "Stop Temperature1 Monitor []", "Stop Peltier []", "Start Temperature2 Monitor [5000]" }, Sent(rig.Main));
            Assert.Equal(new[] { "Stop Stirrer Heater Temp Monitor []" }, Sent(rig.Stirrer));

            // Cleared so that only the commands Disconnect sends before closing the ports remain.
            rig.Main.ClearReceivedCommands();
            await s.HardwareService.Disconnect(DeviceType.All);

            Assert.False(rig.Main.IsOpen || rig.Stirrer.IsOpen || s.MainDataSender.IsConnectedAndVerified || s.StirrerDataSender.IsConnectedAndVerified);
            Assert.True(Last(rig.Main, Commands.ClosePurgeSolenoidValve).NotifyWhenDone);
            // Both syringe queues are cleared, syringe 1 and then syringe 2.
            Assert.Equal(new[] { "1", "2" }, rig.Main.ReceivedCommands.Where(x => x.Command == Commands.SyringeClearQueue.CommandId).Select(x => x.Parameters[0]));
            Assert.Contains(rig.Main.ReceivedCommands, x => x.Command == Commands.AutoSamplerClearQueue.CommandId);
        }

        [Fact]
        public async Task MaintenanceControls_EachKindOfCommandReachesTheBoard_AndItsReplyComesBackAsTheEvent()
        {
            using var rig = new Rig();
            var (s, hw) = (rig.S, rig.S.HardwareService);
            await rig.Connect();
            // Watch keeps only the first event of each kind, so later replies of the same kind are
            // ignored.
            var syringe = Watch<int>(h => s.MainDataReceiver.SyringePositionReceived += h);
            var weights = new ConcurrentQueue<double>();
            s.MainDataReceiver.BalanceWeightReceived += (_, w) => weights.Enqueue(w);
            var mainNumber = Watch<int>(h => s.MainDataReceiver.BoardNumberReceived += h);
            var stirrerNumber = Watch<int>(h => s.StirrerDataReceiver.BoardNumberReceived += h);
            var version = Watch<string>(h => s.MainDataReceiver.AutoSamplerVersionReceived += h);
            var current = Watch<double>(h => s.StirrerDataReceiver.StirrerCurrentReceived += h);
            var measurements = new ConcurrentQueue<MeasurementDto>();
            s.MainDataReceiver.MeasurementDataReceived += (_, e) => measurements.Enqueue(e.MeasurementData);

            // Syringe "1" is moved to 1500, and the board's reply to GetSyringePosition must
            // report that same number.
            await hw.MoveSyringeToPosition("1", 1500, 3);
            await hw.GetSyringePosition("1");
            Assert.Equal(1500, await rig.Within(syringe, 20, "syringe position"));

            await hw.TareBalance();
            await hw.StartPercentWeighting();
            // At least three readings are collected, so a rising pair can be checked after the
            // stop.
            await rig.Until(() => weights.Count >= 3, 20, "percent weighting readings");
            await hw.StopPercentWeighting();
            // WaitForCommand with 10000 confirms that the stop actually reached the board.
            Assert.True(rig.Main.WaitForCommand(Commands.StopPercentWeighting.CommandId, 10000));
            // Percent-weighting readings grow: the first is positive and the second is larger.
            Assert.True(weights.First() > 0 && weights.Skip(1).First() > weights.First());
            // A distinctive weight lets the stable-weight reply be picked out among the earlier
            // percent readings.
            rig.Main.BalanceWeight = 12.3456;
            await hw.GetStableWeight();
            await rig.Until(() => weights.Contains(12.3456), 20, "stable weight");

            await hw.GetBoardNumber(DeviceType.All);
            // Each board answers with its own number, which equals its DeviceType value, so the
            // two replies can be told apart.
            Assert.Equal((int)DeviceType.Main, await rig.Within(mainNumber, 20, "main board number"));
            Assert.Equal((int)DeviceType.Stirrer, await rig.Within(stirrerNumber, 20, "stirrer board number"));
            await hw.GetAutoSamplerVersion();
            Assert.Equal("Stand-in autosampler 1.0", await rig.Within(version, 20, "auto sampler version"));
            await hw.StartStirrerMotor(1);
            await hw.StartStirrerMotor(3);
            await hw.GetStirrerCurrentDraw();
            // Two motors are running, so the current is the idle current plus two motor currents,
            // compared to 6 decimals.
            Assert.Equal(StirrerBoard.IdleCurrent + 2 * StirrerBoard.MotorCurrent, await rig.Within(current, 20, "stirrer current"), 6);
            Assert.Equal(new[] { 1, 3 }, rig.Stirrer.RunningMotors.OrderBy(x => x));

            // Maintenance sampling streams the pressures of the pump speed set until it is stopped.
            await hw.StartSolventPump(200);
            // The pump is set to 200 first. BaselineCounts(200) gives the P1 and P2 counts the
            // board reports at that speed.
            await hw.StartAcquisition(0.06, isMaintenanceSampling: true);
            Assert.True(hw.HardwareInfo.IsMaintenanceSampling);
            var (p1, p2) = MainBoard.BaselineCounts(200);
            await rig.Until(() => measurements.Count(x => x.P1 == p1) >= 20, 30, "maintenance measurements");
            // P1 must match exactly, while P2 may differ by up to the board's noise.
            Assert.Contains(measurements, x => x.P1 == p1 && Math.Abs(x.P2 - p2) <= rig.Main.NoiseCounts);
            await hw.StopAcquisition();
            // Stopping switches the board's pressure monitor off and clears the maintenance flag.
            await rig.Until(() => !rig.Main.IsPressureMonitorOn && !hw.HardwareInfo.IsMaintenanceSampling, 10, "sampling stopped");
            // The first delay lets in-flight readings land. The count must then hold still for 500
            // ms, which shows the stream has stopped.
            await Task.Delay(300, TestContext.Current.CancellationToken);
            var stopped = measurements.Count;
            await Task.Delay(500, TestContext.Current.CancellationToken);
            Assert.Equal(stopped, measurements.Count);
        }

        [Fact]
        public async Task SystemChecks_PassOnTheBoardsData_WriteRowsAndCsv_AndLinearityRunsAgainWithRatioStabilitySkipped()
        {
            using var rig = new Rig();
            var analyzer = rig.S.InherentViscosityAnalyzer;
            await rig.Set(UserSettingKey.NumberOfWindowsToEnsureRatioStability, 10);
            await rig.Set(UserSettingKey.SystemTestsResetTime, "00:00:00");
            // Linearity results go to CsvFolder, and csv below joins it with a backslash the way
            // the program does.
            await rig.Set(UserSettingKey.LinearityCSVResultsPath, rig.CsvFolder);
            await rig.Connect();
            var ratio = Results(h => analyzer.RatioStabilityCheckCompleted += h);
            var linearity = Results(h => analyzer.LinearityCheckCompleted += h);
            var csv = rig.CsvFolder + @"\LinearityResults.csv";

            // With false, only ratio stability runs, so no linearity result appears.
            await analyzer.RunSystemTests(false);
            // Idle state with the pump at 0 marks the end of the check, so the next run starts
            // from rest.
            await rig.Until(() => ratio.Count == 1 && analyzer.AnalyzerInfo.CurrentState == SystemState.Idle && rig.Main.PumpSpeed == 0, 60, "ratio stability check");
            Assert.Empty(linearity);

            // With true, ratio stability runs again and linearity follows. The CSV file appearing
            // shows its row was written.
            await analyzer.RunSystemTests(true);
            await rig.Until(() => linearity.Count == 1 && File.Exists(csv), 120, "linearity check");
            Assert.All(ratio.Concat(linearity), x => Assert.True(x.IsSuccessful, x.Message));
            // Skip(1) drops the earliest pump start. The remaining starts step through 100, 150,
            // 200 and 250 and then return to 100.
            Assert.Equal(new[] { 100.0, 150, 200, 250, 100 }, rig.Main.ReceivedCommands.Where(x => x.Command == Commands.StartSolventPump.CommandId).Skip(1).Select(x => double.Parse(x.Parameters[0], CultureInfo.InvariantCulture)));
            Assert.Equal(2, File.ReadAllLines(csv).Length);
            using (var db = new DataContext())
            {
                // Sorted by name and then Count: one passed linearity row and two passed
                // ratio-stability rows, numbered 1 and 2, one from each run.
                Assert.Equal(new[] { ("Linearity", true, 1), ("Ratio Stability", true, 1), ("Ratio Stability", true, 2) },
                    db.SystemTests.OrderBy(x => x.Name).ThenBy(x => x.Count).ToList().Select(x => (x.Name, x.HasPassed, x.Count)));
                var statistic = db.LinearityStatistics.Single().ToModel();
                Assert.True(statistic.HasPassed);
                Assert.Equal((1.0, 0.0), (statistic.P1Gain, statistic.P1Offset));
                Assert.All(statistic.GetLinearitySets(), x => Assert.Equal(MainBoard.BaselineRatio, x.RatioMean, 3));
                // Speed4 runs at 250 and Speed1 at 100, so P1 scales with pump speed: 250 / 100 =
                // 2.5.
                Assert.Equal(2.5, statistic.Speed4.P1Mean / statistic.Speed1.P1Mean, 3);
                Assert.StartsWith($"{statistic.Id},", File.ReadAllLines(csv)[1]);
            }

            // With the reset time at 00:00 a sample run skips ratio stability (ShouldRunRatioStabilityTest);
            // linearity is told to run. CalculateLinearity leaves the statistic null, so this run starts its own.
            await rig.Set(UserSettingKey.AlwaysRunLinearityCheck, "True");
            // With no ready samples, the run still performs linearity and then reports the empty
            // queue.
            await analyzer.RunAllSamples();
            await rig.Until(() => linearity.Count == 2, 120, "second linearity check");
            Assert.True(linearity.Last().IsSuccessful, linearity.Last().Message);
            Assert.Equal(2, ratio.Count);
            Assert.Contains("Skipping ratio stability check.", rig.Messages);
            Assert.Contains("There are no ready samples.", rig.Messages);
            // The completion event alone does not show that the row has been written, so the file
            // is polled.
            await rig.Until(() => File.ReadAllLines(csv).Length == 3, 20, "the second CSV row");
            using (var db = new DataContext())
            {
                // Two passed linearity rows, but still only 2 ratio-stability rows, which confirms
                // the skip.
                Assert.Equal((2, 2), (db.SystemTests.Count(x => x.Name == "Linearity" && x.HasPassed), db.SystemTests.Count(x => x.Name == "Ratio Stability")));
                // ToList comes before Last because LINQ to Entities does not support Last.
                var second = db.LinearityStatistics.OrderBy(x => x.Id).ToList().Last();
                Assert.True(second.HasPassed);
                Assert.Equal((DateTime.Today, 1.0), (second.Date.Date, second.P1Gain));
                Assert.StartsWith($"{second.Id},", File.ReadAllLines(csv)[2]);
                Assert.Equal((MainBoard.BaselineRatio, MainBoard.BaselineRatio), (Math.Round(second.Speed1.RatioMean, 3), Math.Round(second.Speed5.RatioMean, 3)));
            }
        }

        [Fact]
        public async Task SampleRun_AcquiresTwoInjections_AndStoresTheRelativeAndInherentViscosityOfTheBoardsData()
        {
            using var rig = new Rig();
            var s = rig.S;
            rig.Main.RaisedSampleCount = 150;
            // Injection 1 stores 25 + 20 + 40 = 85 measurements (baseline, transition and
            // plateau). Injection 2 also stores the 10 plateau-to-baseline measurements, for 95.
            foreach (var (key, value) in new[] { (UserSettingKey.NumberOfBaselineMeasurements, 25), (UserSettingKey.NumberOfTransitionMeasurements, 20),
                (UserSettingKey.NumberOfPlateauMeasurements, 40), (UserSettingKey.NumberOfPlateauToBaselineMeasurements, 10) })
                await rig.Set(key, value);
            await rig.Set(UserSettingKey.SampleCSVResultsPath, rig.CsvFolder);
            // The concentration 0.5 is the divisor in the inherent-viscosity check below, ln(kd) /
            // 0.5.
            await rig.Set(UserSettingKey.DefaultConcentration, "0.5");
            await rig.Set(UserSettingKey.PreInjectionMethod, await rig.Method("Pre", Step(Commands.OpenPurgeSolenoidValve)));
            // The empty third value is left for the program to compute, and it reaches the board
            // as 3.125 on SyringePull.
            await rig.Set(UserSettingKey.FirstLoadingMethod, await rig.Method("Load 1", Step(Commands.SyringePullHalfCalcVolume, false, "1", "3", "")));
            await rig.Set(UserSettingKey.SecondLoadingMethod, await rig.Method("Load 2", Step(Commands.SetValveToInput, false, "1")));
            await rig.Set(UserSettingKey.PostInjectionMethod, await rig.Method("Post", Step(Commands.ClosePurgeSolenoidValve)));
            var sample = await s.SampleService.CreateSample("PET 1");
            // Both system checks passed in this shift, so the run goes straight to the sample.
            await s.SystemTestService.CreateSystemTest("Ratio Stability", hasPassed: true);
            await s.SystemTestService.CreateSystemTest("Linearity", hasPassed: true);
            await rig.Connect();
            // The lambda adapts the analyzer's handler to the EventHandler<EventArgs> that Watch
            // expects.
            var completed = Watch<EventArgs>(h => s.InherentViscosityAnalyzer.SampleAnalysisCompleted += (o, e) => h(o, e));

            await s.InherentViscosityAnalyzer.RunAllSamples();
            await rig.Within(completed, 120, "sample analysis");

            // The board counts two injections for the one sample.
            Assert.Equal(2, rig.Main.InjectionCount);
            Assert.Equal(new[] { "1", "3", "3.125" }, Last(rig.Main, Commands.SyringePull).Parameters);
            await rig.Until(() => s.InherentViscosityAnalyzer.AnalyzerInfo.CurrentState == SystemState.Idle, 20, "idle after the post-injection method");
            using var db = new DataContext();
            var stored = db.Samples.Single(x => x.Id == sample.Id);
            Assert.Equal(SampleStatuses.Completed, stored.SampleStatus.Name);
            // ToList comes first so that the tuples are built in memory, because LINQ to Entities
            // cannot construct value tuples.
            Assert.Equal(new[] { (1, 85), (2, 95) }, db.Injections.Where(x => x.SampleId == sample.Id).OrderBy(x => x.InjectionNumber).ToList().Select(x => (x.InjectionNumber, x.Measurements.Count)));
            var statistic = stored.SampleStatistic;
            var kd = rig.Main.Kd;
            // The relative viscosity equals the board's Kd to 3 decimals, and the inherent
            // viscosity follows as ln(relative) / concentration, within 0.005.
            Assert.Equal((kd, kd), (Math.Round(statistic.RelativeViscosity1, 3), Math.Round(statistic.RelativeViscosity2, 3)));
            Assert.Equal(Math.Log(kd) / 0.5, statistic.InherentViscosity1, 0.005);
            Assert.Equal(Math.Log(kd) / 0.5, statistic.InherentViscosity2, 0.005);
            // The sample CSV name ends with "_" followed by the sample id.
            var written = Assert.Single(rig.CsvFiles());
            Assert.EndsWith($"_{sample.Id}.csv", written);
            Assert.StartsWith($"{sample.Id},PET 1,", File.ReadAllLines(written)[1]);
        }

        [Fact]
        public async Task Methods_SendTheirStepsInOrderAndWait_CancelStopsThePump_AndSamplePrepAdvancesTheQueue()
        {
            using var rig = new Rig();
            var (s, analyzer) = (rig.S, rig.S.InherentViscosityAnalyzer);
            await rig.Connect();

            var steps = await rig.Method("Steps", Step(Commands.StartSolventPump, false, "120"), Step(Commands.OpenPurgeSolenoidValve, true),
                Step(Commands.StartStirrerMotor, false, "2"), Step(Commands.Delay, false, "0.2"), Step(Commands.SetValveToInput, false, "1"));
            // Cleared after the method is built, so Sent shows only what ExecuteMethod sends.
            rig.Main.ClearReceivedCommands();
            await analyzer.ExecuteMethod(s.EmbeddedCommandMethodService.GetEmbeddedCommandMethod(steps), null);
            // The first and the last step always wait; in between only where the step says so.
            Assert.Equal(new[] { "Start Solvent Pump [120] notify", "Open Purge Solenoid Valve [] notify", "Move Valve to Input [1] notify" }, Sent(rig.Main));
            // Stirrer commands go to the stirrer board, so the motor start shows up only in its
            // list.
            Assert.Equal("Start Stirrer Motor [2]", Sent(rig.Stirrer).Last());
            Assert.Equal(120.0, rig.Main.PumpSpeed);
            Assert.Equal(new[] { 2 }, rig.Stirrer.RunningMotors);

            // Cancelled during its wait step: a cancel while a waited command is in flight still makes
            // DataSender.ServiceCommandQueue throw into ExecuteMethod (an open fault).
            var slow = await rig.Method("Slow", Step(Commands.StartSolventPump, false, "150"), Step(Commands.Delay, false, "3"), Step(Commands.OpenPurgeSolenoidValve));
            var canceled = Watch<EventArgs>(h => analyzer.OperationCanceled += (o, e) => h(o, e));
            rig.Main.ClearReceivedCommands();
            // Not awaited yet, so the test can cancel while the method is running.
            var running = analyzer.ExecuteMethod(s.EmbeddedCommandMethodService.GetEmbeddedCommandMethod(slow), null);
            await rig.Until(() => rig.Messages.Contains("Slow method is waiting for 3 seconds."), 20, "the wait step");
            Assert.Equal(150, rig.Main.PumpSpeed);
            await analyzer.CancelOperation();
            await rig.Within(canceled, 30, "cancel");
            await running;
            // A cancel is followed by a shutdown sequence, and syringe 2's initialize marks the
            // end of it.
            await rig.Until(() => Sent(rig.Main).Contains("Initialize Syringe [2] notify"), 20, "the syringes initialized");
            var sent = Sent(rig.Main);
            Assert.Equal(0, rig.Main.PumpSpeed);
            // The step after the wait never went out.
            Assert.DoesNotContain(sent, x => x.StartsWith(Commands.OpenPurgeSolenoidValve.Name));
            // Subset ignores order and any extra commands, and checks only that each cleanup
            // command was sent.
            Assert.Subset(sent.ToHashSet(), new HashSet<string> { "Stop Solvent Pump []", "Auto Sampler Clear Queue []", "Syringe Clear Queue [1]",
                "Syringe Clear Queue [2]", "Initialize Syringe [1] notify" });
            Assert.False(analyzer.AnalyzerInfo.IsRunningAMethod);

            // Sample prep: prep init, then the prep method for each queued sample, then the completed method.
            await rig.Set(UserSettingKey.SamplePrepEnabled, "True");
            // Two samples are queued before prep, and each should pass through the prep method
            // once.
            var queued = new[] { await s.SampleService.CreateSample("A"), await s.SampleService.CreateSample("B") };
            await rig.Set(UserSettingKey.SamplePrepInitMethod, await rig.Method("Prep init", Step(Commands.StartStirrerMotor, false, "1")));
            await rig.Set(UserSettingKey.SamplePrepMethod, await rig.Method("Prep", Step(Commands.SetValveToInput, false, "2")));
            await rig.Set(UserSettingKey.SamplePrepCompletedMethod, await rig.Method("Prep done", Step(Commands.StopAllStirrerMotors)));
            var prepped = 0;
            // Interlocked is used because the event may fire off the test thread.
            analyzer.QueuedSamplePrepped += (_, _) => System.Threading.Interlocked.Increment(ref prepped);
            var prepCompleted = Watch<EventArgs>(h => analyzer.SamplePrepCompleted += (o, e) => h(o, e));
            rig.Main.ClearReceivedCommands();
            await analyzer.RunSamplePrepInit();
            await rig.Within(prepCompleted, 60, "sample prep");
            Assert.Equal(2, prepped);
            // The prep method's valve move goes out once per queued sample. The init and completed
            // steps go to the stirrer board, so the main board sees only these two.
            Assert.Equal(new[] { "Move Valve to Input [2] notify", "Move Valve to Input [2] notify" }, Sent(rig.Main));
            // The completed method stopped every stirrer motor, including motor 1 started by init.
            Assert.Empty(rig.Stirrer.RunningMotors);
            using var db = new DataContext();
            // Prep leaves each queued sample in Dissolving.
            Assert.Equal(new[] { SampleStatuses.Dissolving, SampleStatuses.Dissolving }, queued.Select(x => db.Samples.Find(x.Id).SampleStatus.Name));

            // With no completed method set, sample prep still reports itself completed.
            await rig.Set(UserSettingKey.SamplePrepCompletedMethod, 0);
            var third = await s.SampleService.CreateSample("C");
            // A new Watch is needed because the earlier task has already completed and would not
            // wait again.
            prepCompleted = Watch<EventArgs>(h => analyzer.SamplePrepCompleted += (o, e) => h(o, e));
            await analyzer.RunSamplePrepInit();
            await rig.Within(prepCompleted, 60, "sample prep without a completed method");
            Assert.Contains("Sample prep completed method not set.", rig.Messages);
            Assert.Equal(SampleStatuses.Dissolving, (await s.SampleService.GetSampleWithInjectionMeasurements(third.Id)).SampleStatus.Name);
        }

        [Fact]
        public async Task MethodStep_MovesTheAutoSamplerToTheVialItsOptionNames_AfterPositionsAreEdited()
        {
            using var rig = new Rig();
            var s = rig.S;
            var positions = s.AutoSamplerVialPositionService;
            // As UserSettingsViewModel does: remove vial 1, add two positions, give the first of them
            // number 1 and each its own place; the options follow. Vial 1's option value is now its
            // row id 21, which is also the new vial 21's number.
            await positions.DeleteAutoSamplerPosition(1);
            var vial1 = await positions.CreateAutoSamplerPosition();
            (vial1.Position, vial1.X, vial1.Y) = (1, 111, 222);
            await positions.UpdateAutoSamplerPosition(vial1);
            var vial21 = await positions.CreateAutoSamplerPosition();
            (vial21.X, vial21.Y) = (2121, 2121);
            await positions.UpdateAutoSamplerPosition(vial21);
            // The position options are rebuilt from the current positions only after all the
            // edits.
            await s.EmbeddedCommandParameterService.UpdateAutoSamplerPositionParameter(await positions.GetAutoSamplerPositions());
            // The option is found by its displayed name "1", and its value is the row id.
            var option = s.EmbeddedCommandParameterService.GetEmbeddedCommandParameter("Auto Sampler Position").EmbeddedCommandParameterOptionValues.Single(x => x.Name == "1");
            var method = await rig.Method("To vial 1", Step(Commands.MoveAutoSamplerToPosition, false, option.Value));
            await rig.Connect();

            rig.Main.ClearReceivedCommands();
            await s.InherentViscosityAnalyzer.ExecuteMethod(s.EmbeddedCommandMethodService.GetEmbeddedCommandMethod(method), null);

            Assert.Equal((vial1.Id, 21), (int.Parse(option.Value), vial21.Position));
            // Z moves before XY. The coordinates 111 and 222 belong to the edited vial 1, not to
            // vial 21 at 2121.
            Assert.Equal(new[] { "Move Auto Sampler Z [2150, 3] notify", "Move Auto Sampler XY [111, 222, 3] notify" }, Sent(rig.Main));
        }

        /// <summary>
        /// The tuple matches Rig.Method's step shape, and the values go to the command's parameters
        /// in order.
        /// </summary>
        private static (EmbeddedCommand, bool, string[]) Step(EmbeddedCommand command, bool wait = false, params string[] values) => (command, wait, values);

        /// <summary>
        /// Takes the latest packet of that command, so a command sent repeatedly is judged by its
        /// final parameters. It throws if none arrived.
        /// </summary>
        private static ReceivedCommand Last(SimulatedBoard board, EmbeddedCommand command) => board.ReceivedCommands.Last(x => x.Command == command.CommandId);

        /// <summary>The packets a board got but heartbeats, as "Name [parameters]" and " notify" when NotifyWhenDone.</summary>
        private static List<string> Sent(SimulatedBoard board) => board.ReceivedCommands.Where(x => x.Command != Commands.SystemHeartbeat.CommandId)
            .Select(x => $"{x.Name} [{string.Join(", ", x.Parameters)}]{(x.NotifyWhenDone ? " notify" : "")}").ToList();

        /// <summary>
        /// Completes with the first event's argument, and TrySetResult ignores any later ones.
        /// RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread that
        /// raised the event.
        /// </summary>
        private static Task<T> Watch<T>(Action<EventHandler<T>> subscribe)
        {
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((_, e) => source.TrySetResult(e));
            return source.Task;
        }

        /// <summary>
        /// Keeps every result rather than only the first, so counts across several runs can be
        /// checked.
        /// </summary>
        private static ConcurrentQueue<SystemChecksResult> Results(Action<EventHandler<Core.EventArgs.SystemChecksResultEventArgs>> subscribe)
        {
            var results = new ConcurrentQueue<SystemChecksResult>();
            subscribe((_, e) => results.Enqueue(e.SystemChecksResult));
            return results;
        }

        /// <summary>A fresh database, both boards (streams 4 times faster) and the program's services over them.</summary>
        private sealed class Rig : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor, so the database and both boards
            /// already exist when ProgramServices is built.
            /// </summary>
            public readonly TestDatabase Database = TestDatabase.Fresh();
            public readonly MainBoard Main = new MainBoard { PeriodScale = 0.25 };
            public readonly StirrerBoard Stirrer = new StirrerBoard { PeriodScale = 0.25 };
            public readonly ProgramServices S;
            private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

            public Rig()
            {
                S = new ProgramServices(Main, Stirrer);
                // Info messages are kept for asserts and for the failure text produced by Until.
                S.LoggingService.SendInfoMessage += (_, m) => messages.Enqueue(m);
            }

            public string CsvFolder => Path.Combine(Database.Folder, "results");

            public IReadOnlyCollection<string> Messages => messages;

            /// <summary>Files written in CsvFolder (the program joins with '\', on Linux part of the name).</summary>
            public string[] CsvFiles() => Directory.GetFiles(Database.Folder, "*", SearchOption.AllDirectories)
                .Where(x => x.StartsWith(CsvFolder + @"\") || x.StartsWith(CsvFolder + Path.DirectorySeparatorChar)).ToArray();

            /// <summary>
            /// The invariant culture keeps values such as 0.5 written with a dot, whatever the
            /// machine's culture.
            /// </summary>
            public Task Set(UserSettingKey key, object value) =>
                S.UserSettingService.UpdateUserSettingValue(key, Convert.ToString(value, CultureInfo.InvariantCulture));

            /// <summary>Connects both boards as the program's start-up does and waits until the settings are pushed.</summary>
            public async Task Connect()
            {
                // These are the port names the board objects answer to, and they are set before
                // Connect reads them.
                await Set(UserSettingKey.MainComPort, "SIM-MAIN");
                await Set(UserSettingKey.StirrerComPort, "SIM-STIRRER");
                await S.HardwareService.Connect(DeviceType.All);
                await Until(() => S.MainDataSender.IsConnectedAndVerified && S.StirrerDataSender.IsConnectedAndVerified, 30, "both boards verified");
                // The pressure monitor being on and a stirrer offset having arrived show that the
                // settings push has reached both boards.
                await Until(() => Main.IsPressureMonitorOn && Stirrer.ReceivedCommands.Any(x => x.Command == Commands.SetStirrerMotorOffset.CommandId), 60, "the settings pushed");
                // Until neither board has got a command (but heartbeats) for a second.
                var count = -1;
                // The assignment inside the condition compares the previous total with the new
                // one. Because count starts at -1, at least one one-second wait always happens,
                // and the loop ends after a full second with no new commands.
                while (count != (count = Sent(Main).Count + Sent(Stirrer).Count))
                    await Task.Delay(1000);
            }

            /// <summary>A method made as the method builder makes it; returns its id.</summary>
            public async Task<int> Method(string name, params (EmbeddedCommand Command, bool Wait, string[] Values)[] steps)
            {
                var method = await S.EmbeddedCommandMethodService.CreateEmbeddedCommandMethod(name);
                var commands = await S.EmbeddedCommandService.GetEmbeddedCommands();
                // SequenceValue starts at 1. Parameters beyond the given values get null through
                // ElementAtOrDefault.
                for (var i = 0; i < steps.Length; i++)
                {
                    // The command is matched to its database row by CommandId, because the step
                    // stores that row's Id.
                    var command = commands.Single(x => x.CommandId == steps[i].Command.CommandId);
                    await S.EmbeddedCommandStepService.CreateEmbeddedCommandStep(new EmbeddedCommandStep
                    {
                        SequenceValue = i + 1,
                        EmbeddedCommandId = command.Id,
                        ShouldWaitForCompletion = steps[i].Wait,
                        EmbeddedCommandStepParameterValues = command.EmbeddedCommandParameters
                            .Select((x, j) => new EmbeddedCommandStepParameterValue { EmbeddedCommandParameterId = x.Id, Value = steps[i].Values.ElementAtOrDefault(j) }).ToList(),
                    }, method.Id);
                }
                return method.Id;
            }

            public async Task Until(Func<bool> condition, int seconds, string what)
            {
                // UtcNow is used so that a local clock shift does not move the deadline.
                var deadline = DateTime.UtcNow.AddSeconds(seconds);
                while (!condition())
                {
                    if (DateTime.UtcNow > deadline)
                        Assert.Fail($"No {what} within {seconds} s. Last messages:\n{string.Join("\n", messages.TakeLast(30))}");
                    await Task.Delay(20);
                }
            }

            public async Task<T> Within<T>(Task<T> task, int seconds, string what)
            {
                // Completion is polled rather than awaited with a timeout, so an event that never
                // comes fails with the same message text.
                await Until(() => task.IsCompleted, seconds, what);
                return await task;
            }

            public void Dispose()
            {
                try
                {
                    // The wait is bounded at 30 s so that a stuck disconnect cannot hang disposal,
                    // and finally still closes both boards and disposes the database.
                    S.HardwareService.Disconnect(DeviceType.All).Wait(TimeSpan.FromSeconds(30));
                }
                finally
                {
                    Main.Close();
                    Stirrer.Close();
                    Database.Dispose();
                }
            }
        }
    }
}
