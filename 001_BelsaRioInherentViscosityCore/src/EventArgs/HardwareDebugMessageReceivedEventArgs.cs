/*
 * Carries one HardwareDebugMessage, stored by the constructor in a property that stays settable.
 */
using System;
using BelsaRio.InherentViscosity.Core.DataTransferObjects;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class HardwareDebugMessageReceivedEventArgs
    {

        public HardwareDebugMessageReceivedEventArgs(HardwareDebugMessage hardwareDebugMessage)
        {
            // Stores the reference as given; null is accepted.
            HardwareDebugMessage = hardwareDebugMessage;
            
        }



        public HardwareDebugMessage HardwareDebugMessage
        {
            get;
            set;

        }

    }
}
