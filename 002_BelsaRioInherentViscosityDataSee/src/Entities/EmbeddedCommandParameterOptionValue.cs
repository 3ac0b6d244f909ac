/*
 * A stored option of a parameter, pairing the label with the value sent. ToModel copies these and
 * drops the parent key.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class EmbeddedCommandParameterOptionValue
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Foreign key to the owning parameter; the core model has no counterpart.
        /// </summary>
        public int EmbeddedCommandParameterId { get; set; }

        public Core.Models.EmbeddedCommandParameterOptionValue ToModel()
        {
            return new Core.Models.EmbeddedCommandParameterOptionValue
            {
                Id = Id,
                Name = Name,
                Value = Value
            };
        }
    }
}
