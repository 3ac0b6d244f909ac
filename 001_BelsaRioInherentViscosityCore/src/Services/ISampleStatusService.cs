/*
 * Looks up a SampleStatus synchronously by its integer id.
 */
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface ISampleStatusService
    {
        SampleStatus GetSampleStatusById(int id);
    }
}
