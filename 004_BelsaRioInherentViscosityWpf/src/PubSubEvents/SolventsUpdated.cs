using BelsaRio.InherentViscosity.Core.Models;
using Prism.Events;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Wpf.PubSubEvents
{
    /// <summary>
    /// Updates the solvents.
    /// </summary>
    public class SolventsUpdated : PubSubEvent<List<Solvent>>
    {
    }
}
