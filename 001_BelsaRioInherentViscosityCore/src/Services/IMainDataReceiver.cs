/*
 * Extends IDataReceiver with typed events for decoded readings: measurement data, autosampler
 * version, error code and position, syringe position and error code, balance weight and solvent
 * pump safety.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IMainDataReceiver : IDataReceiver
    {
        event EventHandler<EventArgs.MeasurementDataReceivedEventArgs> MeasurementDataReceived;

        event EventHandler<string> AutoSamplerVersionReceived;

        event EventHandler<string> AutoSamplerErrorCodeReceived;

        event EventHandler<Position> AutoSamplerPositionReceived;

        /// <summary>
        /// Syringe values arrive as ints, the balance weight as a double and the pump safety value
        /// as a short.
        /// </summary>
        event EventHandler<int> SyringePositionReceived;

        event EventHandler<int> SyringeErrorCodeReceived;

        event EventHandler<double> BalanceWeightReceived;

        event EventHandler<short> SolventPumpSafetyReceived;
    }
}
