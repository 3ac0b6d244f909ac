/*
 * Raises typed events for data received from the hardware: command acknowledgements, rejections,
 * failures and responses, messages, calibration values, PID constants and temperature readings,
 * plus a board number passed as a plain int. ProcessData takes no arguments and returns nothing,
 * so its results reach callers only through these events.
 */
using System;
using BelsaRio.InherentViscosity.Core.EventArgs;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IDataReceiver
{
    event EventHandler<CommandFailedReceivedEventArgs> CommandFailedReceived;
    event EventHandler<CommandAckReceivedEventArgs> CommandAckReceived;
    event EventHandler<CommandNackReceivedEventArgs> CommandNackReceived;
    event EventHandler<CommandResponseReceivedEventArgs> CommandResponseReceived;
    event EventHandler<HardwareMessageReceivedEventArgs> MessageReceived;
    event EventHandler<CalibrationValuesReceivedEventArgs> CalibrationValuesReceived;
    event EventHandler<PidConstantsReceivedEventArgs> PidConstantsReceived;
    event EventHandler<TemperatureDataReceivedEventArgs> TemperatureDataReceived;

    event EventHandler<int> BoardNumberReceived;

    void ProcessData();
}
