namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// This class represents a custom PubSubEvent that is published when a user selects the option to clear debug messages.
    /// It is used to notify all subscribers about the action of clearing debug messages.
    /// </summary>
    public class ClearDebugMessagesSelected : Prism.Events.PubSubEvent
    {
        /// <summary>
        /// The parameterless constructor for the ClearDebugMessagesSelected event.
        /// </summary>
        public ClearDebugMessagesSelected() { }
    }
}
