/*
 * Carries a received MeasurementDto to event handlers, exposed as MeasurementData; the constructor
 * stores the given instance as is.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class MeasurementDataReceivedEventArgs
    {
        public MeasurementDataReceivedEventArgs(MeasurementDto measurementData)
        {
            MeasurementData = measurementData;
        }

        public MeasurementDto MeasurementData { get; set; }
    }
}
