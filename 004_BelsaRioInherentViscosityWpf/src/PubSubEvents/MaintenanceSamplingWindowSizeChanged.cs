/*
 * Prism pub-sub event carrying one int value to its subscribers.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class MaintenanceSamplingWindowSizeChanged: PubSubEvent<int>
    {
    }
}
