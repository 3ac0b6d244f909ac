/*
 * Prism pub-sub event with no payload; subscribers only receive the notification.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class EmbeddedCmdMethodsUpdated: PubSubEvent
    {
    }
}
