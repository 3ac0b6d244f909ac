/*
 * Prism pub-sub event that hands each subscriber one bool value.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class GuidedSampleWeighingStatusChanged: PubSubEvent<bool>
    {
    }
}
