namespace BelsaRio.InherentViscosity.Core.Models
{
    /// <summary>
    /// A vial slot of the auto sampler tray: its number and the X/Y motor positions it sits at.
    /// </summary>
    public class AutoSamplerPosition : BaseModel
    {
        public int Position { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
