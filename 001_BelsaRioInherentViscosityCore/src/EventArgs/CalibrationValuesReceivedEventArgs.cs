/*
 * Carries a received CalibrationValues object to event handlers; the constructor stores it, and
 * the property stays settable afterwards.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class CalibrationValuesReceivedEventArgs
    {
        public CalibrationValues CalibrationValues { get; set; }

        public CalibrationValuesReceivedEventArgs(CalibrationValues calibrationValues)
        {
            CalibrationValues = calibrationValues;
        }
    }
}
