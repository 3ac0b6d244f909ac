/*
 * Stored form of a tray slot. ToModel copies the id, slot number and X/Y positions into a new core
 * model.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class AutoSamplerPosition
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public int X { get; set; }
        public int Y { get; set; }

        public Core.Models.AutoSamplerPosition ToModel()
        {
            return new Core.Models.AutoSamplerPosition
            {
                Id = Id,
                Position = Position,
                X = X,
                Y = Y
            };
        }
    }
}
