/*
 * The stored text value one step gives one parameter. ToModel copies the keys and the parameter's
 * model when that was loaded.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class EmbeddedCommandStepParameterValue
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public int EmbeddedCommandStepId { get; set; }
        public int EmbeddedCommandParameterId { get; set; }
        public virtual EmbeddedCommandParameter EmbeddedCommandParameter { get; set; }

        /// <summary>
        /// When the parameter navigation is not loaded, the model's EmbeddedCommandParameter is
        /// null and only EmbeddedCommandParameterId identifies it.
        /// </summary>
        public Core.Models.EmbeddedCommandStepParameterValue ToModel()
        {
            return new Core.Models.EmbeddedCommandStepParameterValue
            {
                Id = Id,
                Value = Value,
                EmbeddedCommandStepId = EmbeddedCommandStepId,
                EmbeddedCommandParameterId = EmbeddedCommandParameterId,
                EmbeddedCommandParameter = EmbeddedCommandParameter?.ToModel()
            };
        }
    }
}
