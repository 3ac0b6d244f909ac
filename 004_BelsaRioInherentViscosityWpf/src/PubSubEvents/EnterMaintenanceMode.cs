/*
 * Prism pub-sub event whose subscribers receive a single bool payload.
 */
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    public class EnterMaintenanceMode: PubSubEvent<bool>
    {
    }
}
