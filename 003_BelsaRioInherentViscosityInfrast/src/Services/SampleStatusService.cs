/*
 * Finds the sample status row with the given id in the database and converts it to a model,
 * returning null when no row matches.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System.Linq;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class SampleStatusService : DbService, ISampleStatusService
    {
        public SampleStatusService(ILoggingService loggingService) : base(loggingService)
        {
        }

        public SampleStatus GetSampleStatusById(int id)
        {
            return GetDb(false).SampleStatus.FirstOrDefault(x => x.Id == id)?.ToModel();
        }
    }
}
