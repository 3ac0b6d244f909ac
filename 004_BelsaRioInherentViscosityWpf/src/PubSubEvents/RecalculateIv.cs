using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Signal to Recalculate IV
    /// </summary>
    public class RecalculateIv: PubSubEvent<bool>
    {
    }
}
