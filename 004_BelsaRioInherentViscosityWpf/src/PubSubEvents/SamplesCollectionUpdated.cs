using Prism.Events;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Absorbance Sample Collection has been updated.
    /// Intended to alert Moa absorbance graph that it needs to be 
    /// regenerated if the absorbance sample is discarded.
    /// </summary>
    public class SamplesCollectionUpdated : PubSubEvent<string>
    {
    }
}
