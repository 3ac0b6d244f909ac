/*
 * Extends IDataReceiver with an event carrying stirrer current readings as doubles.
 */
using System;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IStirrerDataReceiver : IDataReceiver
    {
        event EventHandler<double> StirrerCurrentReceived;
    }
}
