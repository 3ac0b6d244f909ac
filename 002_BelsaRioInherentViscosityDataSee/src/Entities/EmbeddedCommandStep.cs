using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class EmbeddedCommandStep
    {
        public int Id { get; set; }
        public int SequenceValue { get; set; }
        public bool ShouldWaitForCompletion { get; set; }
        public int? EmbeddedCommandId { get; set; }
        public int EmbeddedCommandMethodId { get; set; }
        public virtual EmbeddedCommand EmbeddedCommand { get; set; }
        public virtual ICollection<EmbeddedCommandStepParameterValue> EmbeddedCommandStepParameterValues { get; set; }

        /// <summary>
        /// The parameter values keep the order they were stored in, which is the order of the
        /// command's parameters and so of the arguments sent to the board.
        /// </summary>
        public Core.Models.EmbeddedCommandStep ToModel()
        {
            return new Core.Models.EmbeddedCommandStep
            {
                Id = Id,
                SequenceValue = SequenceValue,
                ShouldWaitForCompletion = ShouldWaitForCompletion,
                EmbeddedCommandId = EmbeddedCommandId,
                EmbeddedCommandMethodId = EmbeddedCommandMethodId,
                EmbeddedCommand = EmbeddedCommand?.ToModel(),
                EmbeddedCommandStepParameterValues = (EmbeddedCommandStepParameterValues ?? new List<EmbeddedCommandStepParameterValue>()).OrderBy(x => x.Id).Select(x => x.ToModel()).ToList()
            };
        }
    }
}
