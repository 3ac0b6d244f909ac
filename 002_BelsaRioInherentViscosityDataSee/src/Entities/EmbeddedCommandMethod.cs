/*
 * A stored, named sequence of command steps, with ToModel turning it and its steps into core
 * models.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class EmbeddedCommandMethod
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<EmbeddedCommandStep> EmbeddedCommandSteps { get; set; }

        /// <summary>
        /// Steps are sorted by SequenceValue, and the stable sort keeps ties in collection order. A
        /// null collection gives no steps.
        /// </summary>
        public Core.Models.EmbeddedCommandMethod ToModel()
        {
            return new Core.Models.EmbeddedCommandMethod
            {
                Id = Id,
                Name = Name,
                EmbeddedCommandSteps = (EmbeddedCommandSteps ?? new List<EmbeddedCommandStep>()).OrderBy(x => x.SequenceValue).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
