/*
 * Model for a sample status that holds only a Name besides the inherited Id.
 */
namespace BelsaRio.InherentViscosity.Core.Models
{
    public class SampleStatus : BaseModel
    {
        public string Name { get; set; }
    }
}
