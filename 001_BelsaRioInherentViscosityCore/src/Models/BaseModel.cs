/*
 * Abstract base class that gives each derived model an integer Id.
 */
namespace BelsaRio.InherentViscosity.Core.Models
{
    public abstract class BaseModel
    {
        public int Id { get; set; }
    }
}
