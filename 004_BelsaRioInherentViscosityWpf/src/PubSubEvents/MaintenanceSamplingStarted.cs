/*
 * Prism pub-sub event with no payload; subscribers only learn it fired.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class MaintenanceSamplingStarted: PubSubEvent
    {
    }
}
