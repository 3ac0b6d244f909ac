/*
 * Carries a received TemperatureDto to event handlers; the constructor stores the given instance
 * in a settable property unchanged.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class TemperatureDataReceivedEventArgs
    {
        public TemperatureDataReceivedEventArgs(TemperatureDto temperatureDto)
        {
            TemperatureDto = temperatureDto;
        }

        public TemperatureDto TemperatureDto { get; set; }
    }
}
