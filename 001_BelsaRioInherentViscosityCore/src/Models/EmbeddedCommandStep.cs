/*
 * One step of an embedded command method. It carries a SequenceValue, a flag for waiting on
 * completion, an optional EmbeddedCommand reference with a nullable id, the owning method id and
 * its parameter values.
 */
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class EmbeddedCommandStep : BaseModel
    {
        public int SequenceValue { get; set; }
        public bool ShouldWaitForCompletion { get; set; }
        public int? EmbeddedCommandId { get; set; }
        public int EmbeddedCommandMethodId { get; set; }
        public EmbeddedCommand EmbeddedCommand { get; set; }
        public List<EmbeddedCommandStepParameterValue> EmbeddedCommandStepParameterValues { get; set; }
    }
}
