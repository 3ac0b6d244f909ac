namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    /// <summary>
    /// The auto sampler's axis positions as the main board reports them.
    /// </summary>
    public class Position
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
    }
}
