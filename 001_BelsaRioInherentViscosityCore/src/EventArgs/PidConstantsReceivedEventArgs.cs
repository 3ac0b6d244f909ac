/*
 * Carries received PidConstants to event handlers; the constructor stores the given instance in a
 * settable property unchanged.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class PidConstantsReceivedEventArgs
    {
        public PidConstants PidConstants { get; set; }

        public PidConstantsReceivedEventArgs(PidConstants pidConstants)
        {
            PidConstants = pidConstants;
        }
    }
}
