/*
 * Names a method and holds its list of EmbeddedCommandStep items; the list property is virtual.
 */
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class EmbeddedCommandMethod : BaseModel
    {
        public string Name { get; set; }

        public virtual List<EmbeddedCommandStep> EmbeddedCommandSteps { get; set; }
    }
}
