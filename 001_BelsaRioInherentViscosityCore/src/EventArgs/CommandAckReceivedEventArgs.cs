/*
 * Carries a received CommandAck to event handlers; the constructor stores the given instance in a
 * settable property.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class CommandAckReceivedEventArgs
    {
        public CommandAckReceivedEventArgs(CommandAck commandAck)
        {
            CommandAck = commandAck;
        }

        public CommandAck CommandAck { get; set; }
    }
}
