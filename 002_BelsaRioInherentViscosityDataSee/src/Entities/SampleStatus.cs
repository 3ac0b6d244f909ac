/*
 * A named sample status row; ToModel copies its Id and Name into the core model.
 */
namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class SampleStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public Core.Models.SampleStatus ToModel()
        {
            return new Core.Models.SampleStatus
            {
                Id = Id,
                Name = Name
            };
        }
    }
}
