namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// Name is what the user picks; Value is what is sent to the board.
    /// </summary>
    public class EmbeddedCommandParameterOptionValue : BaseModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
