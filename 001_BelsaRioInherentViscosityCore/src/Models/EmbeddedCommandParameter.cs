using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// Type is the .NET type name of the value, for example "System.Int32".
    /// </summary>
    public class EmbeddedCommandParameter : BaseModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool HasOptionValues { get; set; }
        public List<EmbeddedCommandParameterOptionValue> EmbeddedCommandParameterOptionValues { get; set; } = new List<EmbeddedCommandParameterOptionValue>();
    }
}
