using System.Collections;
using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Historical Sample Selected
    /// </summary>
    /// <seealso cref="PubSubEvent" />
    public class HistoricalSampleSelected : PubSubEvent<IList>
    {
    }
}
