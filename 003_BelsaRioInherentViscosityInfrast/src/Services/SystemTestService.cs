/*
 * Records runs of named system tests and answers queries about the latest run and the latest
 * passing run. Each new record stores the current local time and a per-name run number one above
 * the count of earlier records with that name.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using Ent = BelsaRio.InherentViscosity.Data.Contexts;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class SystemTestService : DbService, ISystemTestService
    {
        public SystemTestService(ILoggingService loggingService) : base(loggingService) { }

        public async Task<SystemTest> CreateSystemTest(string name, bool hasPassed)
        {
            var db = this.GetDb();
            // With two earlier records of the same name, the new record's Count is 3.
            var entity = new Data.Entities.SystemTest
            {
                Name = name,
                LastRan = DateTime.Now,
                HasPassed = hasPassed,
                Count = db.SystemTests.Where(x => x.Name == name).Count() + 1, //We add one to the test count so the lead count is sensible to users
            };
            db.SystemTests.Add(entity);

            await this.Save(db);

            return entity.ToModel();
        }

        public SystemTest GetLatestSystemTest(string name)
        {
            // Takes the newest run by LastRan whether it passed or failed; null when the name has
            // no runs.
            return this
                .GetDb()
                .SystemTests
                .OrderByDescending(x => x.LastRan)
                .Where(x => x.Name == name)
                .FirstOrDefault()
                ?.ToModel();
        }

        public DateTime? SystemTestLastRan(string name)
        {
            // The cast to a nullable DateTime lets FirstOrDefault return null, not
            // DateTime.MinValue, when no passing run exists.
            return this
                .GetDb()
                .SystemTests
                .OrderByDescending(x => x.LastRan)
                .Where(x => x.Name == name)
                .Where(x => x.HasPassed)
                .Select(x => (DateTime?)x.LastRan)
                .FirstOrDefault();
        }
    }
}
