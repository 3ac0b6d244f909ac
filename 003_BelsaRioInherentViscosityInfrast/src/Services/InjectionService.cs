/*
 * Reads and creates injection records through the context that DbService supplies, turning each
 * entity into a core model with ToModel. Every query turns lazy loading off, so related
 * measurements appear only where they are eagerly included.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class InjectionService : DbService, IInjectionService
    {
        public InjectionService(ILoggingService loggingService) : base(loggingService) { }

        public Injection GetInjection(int injectionId)
        {
            // Returns null when no injection has this id. Measurements are not included here.
            return GetDb(enableLazyLoading: false).Injections.FirstOrDefault(x => x.Id == injectionId)?.ToModel();
        }

        public async Task<List<Injection>> GetAllInjections(int sampleId)
        {
            // Include loads the measurements because lazy loading is off. Ordering by DateTime
            // puts the earliest injection first, which is the same order MeasurementService uses
            // to pick a sample's first or second injection.
            var injections = await GetDb(enableLazyLoading: false).Injections.Include(x => x.Measurements)
                                                                    .Where(x => x.SampleId == sampleId)
                                                                    .OrderBy(x => x.DateTime)
                                                                    .ToListAsync();

            return injections.Select(x => x.ToModel()).ToList();
        }

        public async Task<Injection> CreateInjection(int sampleId, string name, int injectionNumber, string user)
        {
            Data.Entities.Injection injection = new Data.Entities.Injection
            {
                DateTime = DateTime.Now,
                SampleId = sampleId,
                Name = name,
                User = user,
                InjectionNumber = injectionNumber
            };

            var db = GetDb(enableLazyLoading: false);
            db.Injections.Add(injection);
            await Save(db);

            // The model is built after Save so that it reflects the entity as it stands once the
            // save completes.
            return injection.ToModel();
        }
    }
}
