namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// The value a method step gives one parameter of its command, held as text.
    /// </summary>
    public class EmbeddedCommandStepParameterValue : BaseModel
    {
        public string Value { get; set; }
        public int EmbeddedCommandStepId { get; set; }
        public int EmbeddedCommandParameterId { get; set; }
        public EmbeddedCommandParameter EmbeddedCommandParameter { get; set; }
    }
}
