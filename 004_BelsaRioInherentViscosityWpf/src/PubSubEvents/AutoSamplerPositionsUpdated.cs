using BelsaRio.InherentViscosity.Core.Models;
using Prism.Events;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Updates the autosampler positions.
    /// </summary>
    public class AutoSamplerPositionsUpdated : PubSubEvent<List<AutoSamplerPosition>>
    {
    }
}
