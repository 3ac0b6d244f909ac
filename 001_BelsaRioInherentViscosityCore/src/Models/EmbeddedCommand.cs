using BelsaRio.InherentViscosity.Core.Constants;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// A command the boards understand: its wire id, target board and queueing flags, and the
    /// parameters a method step can give it.
    /// </summary>
    public class EmbeddedCommand : BaseModel
    {
        public string Name { get; set; }
        public short CommandId { get; set; }
        public DeviceType DeviceType { get; set; }
        public bool IsPriorityCmd { get; set; }
        public bool IsImmediateCmd { get; set; }
        public string ErrorMessage { get; set; }
        public List<EmbeddedCommandParameter> EmbeddedCommandParameters { get; set; } = new List<EmbeddedCommandParameter>();
    }
}
