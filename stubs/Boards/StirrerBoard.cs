// Stand-in for the stirrer board's firmware (a device: four stirrer motors and a heater), so the
// program's own code can run its jobs here. Put it where App.RegisterTypes puts SerialPort for
// IStirrerSerialPort. It answers GetBoardNumber with (int)DeviceType.Stirrer, which is what makes
// HardwareService mark it ConnectedAndVerified.
using System.Collections.Generic;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Stubs.Boards
{
    public class StirrerBoard : SimulatedBoard, IStirrerSerialPort
    {
        public const double HeaterTemperature = 40.0;

        /// <summary>Current draw in A: IdleCurrent plus MotorCurrent per running motor.</summary>
        public const double IdleCurrent = 0.05, MotorCurrent = 0.3;

        private readonly HashSet<int> runningMotors = new HashSet<int>();

        public StirrerBoard() : base((int)DeviceType.Stirrer)
        {
        }

        /// <summary>Motors (1 to 4) started and not stopped.</summary>
        public IReadOnlyCollection<int> RunningMotors { get { lock (Sync) return new List<int>(runningMotors); } }

        protected override void HandleCommand(ReceivedCommand command)
        {
            var id = command.Command;
            if (id == Commands.StartStirrerMotor.CommandId)
                runningMotors.Add((int)Number(command, 0));
            else if (id == Commands.StopStirrerMotor.CommandId)
                runningMotors.Remove((int)Number(command, 0));
            else if (id == Commands.StopAllStirrerMotors.CommandId)
                runningMotors.Clear();
            else if (id == Commands.GetStirrerCurrentDraw.CommandId)
                Reply("stirrerCurrent", IdleCurrent + MotorCurrent * runningMotors.Count);
            else if (id == Commands.StartStirrerHeaterTempMonitor.CommandId)
                StartStream("heater", "temperature", (int)Number(command, 0),
                    () => new TemperatureDto { Temperature = HeaterTemperature, DeviceName = "StirrerTempMonitor" });
            else if (id == Commands.StopStirrerHeaterTempMonitor.CommandId)
                StopStream("heater");
        }

        protected override void OnReset()
        {
            runningMotors.Clear();
        }
    }
}
