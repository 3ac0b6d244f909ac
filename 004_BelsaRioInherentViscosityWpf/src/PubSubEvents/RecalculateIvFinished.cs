using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Signals that the Recalc IV is finished
    /// </summary>
    public class RecalculateIvFinished: PubSubEvent
    {
    }
}
