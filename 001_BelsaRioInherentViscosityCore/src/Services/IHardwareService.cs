/*
 * Declares the asynchronous control surface for the instrument hardware: connecting, resetting and
 * logging per DeviceType, queuing embedded commands, and driving syringes, valves, the solvent
 * pump, balance, heaters, Peltier, stirrer, autosampler and HTL. Every operation returns a Task,
 * and several accept waitForCompletion or shouldWaitUntilQueueEmpty flags that default to false.
 * Hardware and system descriptions are exposed as settable properties, and an event delivers
 * InjectionValvePosition values to subscribers.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.EventArgs;
using BelsaRio.InherentViscosity.Core.Models;
using System;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IHardwareService
    {
        /// <summary>
        /// Both properties have setters, so the objects they hold can be replaced from outside the
        /// implementation.
        /// </summary>
        HardwareInfo HardwareInfo { get; set; }

        SystemInfo SystemInfo { get; set; }

        /// <summary>
        /// The handler argument is the InjectionValvePosition itself rather than an EventArgs
        /// subclass, so subscribers read the position directly.
        /// </summary>
        event EventHandler<InjectionValvePosition> ValveStateChanged;

        /// <summary>
        /// Connection, reset and logging calls take a DeviceType, so one service addresses several
        /// devices by that value.
        /// </summary>
        Task Connect(DeviceType device);

        Task Disconnect(DeviceType device);

        Task ResetDevice(DeviceType device);

        /// <summary>
        /// The three QueueCommand overloads differ only in arguments: none, one object, or an
        /// object array. Both flags default to false, so a call that omits them asks for neither
        /// kind of waiting.
        /// </summary>
        Task QueueCommand(EmbeddedCommand command, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task QueueCommand(EmbeddedCommand command, object parameter, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task QueueCommand(EmbeddedCommand command, object[] parameters, bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task StartIdleSampling();

        Task StopIdleSampling();

        /// <summary>
        /// samplingPeriod is nullable and defaults to null, so callers may omit it, while
        /// ReStartMaintenanceAcquisition requires a value.
        /// </summary>
        Task StartAcquisition(double? samplingPeriod = null, bool isMaintenanceSampling = false);

        Task StopAcquisition();

        Task ReStartMaintenanceAcquisition(double samplingPeriod);

        Task PauseMaintenanceSampling();

        Task EnableLogging(DeviceType device);

        Task DisableLogging(DeviceType device);

        /// <summary>
        /// Each of the four temperature channels and two pressure channels has a separate offset
        /// setter and gain setter taking a double.
        /// </summary>
        Task SetTemperature1Offset(double tempOffset);

        Task SetTemperature1Gain(double tempGain);

        Task SetTemperature2Offset(double tempOffset);

        Task SetTemperature2Gain(double tempGain);

        Task SetTemperature3Offset(double tempOffset);

        Task SetTemperature3Gain(double tempGain);

        Task SetTemperature4Offset(double tempOffset);

        Task SetTemperature4Gain(double tempGain);

        Task SetPressure1Offset(double presOffset);

        Task SetPressure1Gain(double presGain);

        Task SetPressure2Offset(double presOffset);

        Task SetPressure2Gain(double presGain);

        /// <summary>
        /// This call and the syringe, balance and autosampler getters return a Task with no result,
        /// so the values are not handed back through the call itself.
        /// </summary>
        Task GetCalibrationValues(DeviceType deviceType);

        /// <summary>
        /// Syringe and syringe valve operations identify the syringe by a string rather than a
        /// DeviceType; volumes are doubles, while positions and speeds are ints.
        /// </summary>
        Task GetSyringePosition(string device);

        Task GetSyringeErrorCode(string device);

        Task InitializeSyringe(string device);

        Task SyringePull(string device, double volume, int speed);

        Task MoveSyringeToBottom(string device, int speed);

        Task MoveSyringeToTop(string device, int speed);

        Task MoveSyringeToPosition(string device, int position, int speed);

        Task SyringePush(string device, double volume, int speed);

        Task SyringeClearQueue(string device);

        Task MoveValveToInput(string device);

        Task MoveValveToOutput(string device);

        Task MoveValveToWaste(string device);

        Task SetValveSpeed(string device);

        /// <summary>
        /// Monitors are numbered 1 to 4, matching the four temperature calibration channels.
        /// </summary>
        Task StartTemperature1Monitor();

        Task StartTemperature2Monitor();

        Task StartTemperature3Monitor();

        Task StartTemperature4Monitor();

        Task StopTemperature1Monitor();

        Task StopTemperature2Monitor();

        Task StopTemperature3Monitor();

        Task StopTemperature4Monitor();

        Task StartSolventPump(double speed);

        Task StopSolventPump();

        Task OpenPurgeSolenoidValve();

        /// <summary>
        /// Unlike OpenPurgeSolenoidValve, closing the purge valve accepts the same two waiting
        /// flags as QueueCommand.
        /// </summary>
        Task ClosePurgeSolenoidValve(bool waitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task ToggleInjectionValve();

        Task InjectionValveToPositionA();

        Task InjectionValveToPositionB();

        Task BackflushValveToRun();

        Task BackflushValveToBackflush();

        Task ResetBalance();

        Task TareBalance();

        Task ZeroBalance();

        Task GetStableWeight();

        Task GetWeightImmediately();

        Task StartPercentWeighting();

        Task StopPercentWeighting();

        /// <summary>
        /// Voltage and duty cycle setters take ints, while the PID gains and set points take
        /// doubles; the stirrer heater and HTL groups below follow the same split.
        /// </summary>
        Task SetHeaterSystemVoltage(int voltage);

        Task SetHeaterDutyCycle(int dutyCycle);

        Task SetHeaterKp(double kp);

        Task SetHeaterKi(double ki);

        Task SetHeaterKd(double kd);

        Task SetPeltierKp(double kp);

        Task SetPeltierKi(double ki);

        Task SetPeltierKd(double kd);

        /// <summary>
        /// PID constants are requested per DeviceType rather than per heater.
        /// </summary>
        Task GetPidConstants(DeviceType deviceType);

        /// <summary>
        /// Sets the maximum acceptable temperature difference.
        /// </summary>
        Task SetMaximumAcceptableTempDiff(double maximumAcceptableTempDiff);

        Task SetHeaterSetPoint(double setPoint);

        Task HeaterStart();

        Task HeaterStop();

        Task SetPeltierSetPoint(double setPoint);

        Task PeltierStart();

        Task PeltierStop();

        /// <summary>
        /// Autosampler axis moves take int positions and speed, and each can optionally wait for
        /// completion; the XY form moves both axes in one call.
        /// </summary>
        Task MoveAutoSamplerXYPosition(int xPosition, int yPosition, int speed, bool shouldWaitForCompletion = false);

        Task MoveAutoSamplerXPosition(int position, int speed, bool shouldWaitForCompletion = false);

        Task MoveAutoSamplerYPosition(int position, int speed, bool shouldWaitForCompletion = false);

        Task MoveAutoSamplerZPosition(int position, int speed, bool shouldWaitForCompletion = false);

        Task GetAutoSamplerVersion();

        Task GetAutoSamplerErrorCode();

        Task GetAutoSamplerPosition();

        Task ResetAutoSampler();

        /// <summary>
        /// Vial targets can be given as a string or an AutoSamplerPosition; only the string
        /// overload also takes shouldWaitUntilQueueEmpty.
        /// </summary>
        Task MoveAutoSamplerToCurrentSample(Sample sample, bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task MoveAutoSamplerToVial(string position, bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task MoveAutoSamplerToVial(AutoSamplerPosition position, bool shouldWaitForCompletion = false);

        Task MoveAutoSamplerToWash(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task AutoSamplerNeedleUp(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task AutoSamplerNeedleDown(bool shouldWaitForCompletion = false, bool shouldWaitUntilQueueEmpty = false);

        Task AutoSamplerClearQueue();

        /// <summary>
        /// Memory and board number calls are addressed per DeviceType like Connect.
        /// </summary>
        Task GetMemoryUsage(DeviceType device);

        Task TogglePeriodicMemoryMessages(DeviceType device);

        Task GetBoardNumber(DeviceType device);

        Task SetBoardNumber(DeviceType device, int boardNumber);

        Task StirrerHeaterStart();

        Task StirrerHeaterStop();

        Task SetStirrerHeaterSetPoint(double setPoint);

        Task SetStirrerHeaterSystemVoltage(int voltage);

        Task SetStirrerHeaterDutyCycle(int dutyCycle);

        Task SetStirrerHeaterKp(double kp);

        Task SetStirrerHeaterKi(double ki);

        Task SetStirrerHeaterKd(double kd);

        Task StartStirrerHeaterTempMonitor();

        Task StopStirrerHeaterTempMonitor();

        Task SetStirrerHeaterTempGain(double tempGain);

        Task SetStirrerHeaterTempOffset(double tempOffset);

        Task SetStirrerMotorSpeed(int motorSpeed);

        Task StartAllStirrerMotors();

        Task StopAllStirrerMotors();

        /// <summary>
        /// Individual stirrer motors are selected by an int number, and SetStirrerMotorOffset pairs
        /// a motor number with its offset.
        /// </summary>
        Task StartStirrerMotor(int motorNumber);

        Task SetStirrerMotorOffset(int motor, int offset);

        Task StopStirrerMotor(int motorNumber);

        Task GetStirrerCurrentDraw();

        Task StartSolventPumpSafety();

        Task StopSolventPumpSafety();

        Task HtlStart();

        Task HtlStop();

        Task SetHtlSetPoint(double setPoint);

        Task SetHtlSystemVoltage(int voltage);

        Task SetHtlDutyCycle(int dutyCycle);

        Task SetHtlKp(double kp);

        Task SetHtlKi(double ki);

        Task SetHtlKd(double kd);
    }
}
