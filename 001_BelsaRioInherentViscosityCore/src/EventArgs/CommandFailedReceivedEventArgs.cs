/*
 * Carries a received CommandFailed to event handlers; the constructor stores the given instance in
 * a settable property.
 */
using BelsaRio.InherentViscosity.Core.DataTransferObjects;
using System;

namespace BelsaRio.InherentViscosity.Core.EventArgs
{
    public class CommandFailedReceivedEventArgs
    {
        public CommandFailedReceivedEventArgs(CommandFailed commandFailed)
        {
            CommandFailed = commandFailed;
        }

        public CommandFailed CommandFailed { get; set; }
    }
}
