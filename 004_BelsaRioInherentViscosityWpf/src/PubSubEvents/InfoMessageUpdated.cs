/*
 * Prism pub-sub event that delivers one string to each subscriber.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class InfoMessageUpdated : PubSubEvent<string>
    {
    }
}
