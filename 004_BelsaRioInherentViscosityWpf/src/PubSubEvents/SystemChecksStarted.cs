using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// System Checks Started
    /// </summary>
    public class SystemChecksStarted : PubSubEvent
    {
    }
}
