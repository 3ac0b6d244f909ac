using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Clear Haiku Messages selected.
    /// </summary>
    public class ClearMessagesSelected: PubSubEvent
    {
    }
}
