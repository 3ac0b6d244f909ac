/*
 * Reads and stores per-injection measurements through DbService contexts that have lazy loading
 * off. The reads eagerly include measurements, convert them to models and return them sorted by
 * Order. Writes copy the models into new entities and save them in one call.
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
    public class MeasurementService : DbService, IMeasurementService
    {
        public MeasurementService(ILoggingService loggingService) : base(loggingService) { }

        public List<Measurement> GetMeasurements(int injectionId)
        {
            var db = GetDb(enableLazyLoading: false);
            db.Configuration.LazyLoadingEnabled = false;
            var injection = db.Injections.Include(x => x.Measurements).FirstOrDefault(x => x.Id == injectionId)?.ToModel();

            if (injection == null)
            {
                // A missing injection is treated as a caller error here, while the sample-based
                // overload returns an empty list instead.
                throw new ArgumentException($"No injection found for {nameof(injectionId)}={injectionId}");
            }

            return injection.Measurements.OrderBy(x => x.Order).ToList();
        }

        public List<Measurement> GetMeasurements(int sampleId, bool isFirstInjection)
        {
            var db = GetDb(enableLazyLoading: false);
            db.Configuration.LazyLoadingEnabled = false;

            // The injections are ordered by DateTime, and Skip(0) or Skip(1) selects the first or
            // the second injection of the sample. For a sample with only one injection, asking for
            // the second one yields null.
            var injection = db.Injections
                .Include(x => x.Measurements)
                .Where(x => x.SampleId == sampleId)
                .OrderBy(x => x.DateTime)
                .Skip(isFirstInjection ? 0 : 1)
                .Take(1)
                .FirstOrDefault()?.ToModel();

            if (injection == null)
            {
                return new List<Measurement>();
            }

            return injection.Measurements.OrderBy(x => x.Order).ToList();
        }

        public async Task CreateMeasurements(List<Measurement> measurements)
        {
            var entities = new List<Data.Entities.Measurement>();
            // Only these six fields are copied. Any other field on the model, such as its id, is
            // not copied.
            measurements.ForEach(x => entities.Add(new Data.Entities.Measurement
            {
                InjectionId = x.InjectionId,
                Order = x.Order,
                P1 = x.P1,
                P2 = x.P2,
                P1AdcCounts = x.P1AdcCounts,
                P2AdcCounts = x.P2AdcCounts
            }));

            var db = GetDb(enableLazyLoading: false);
            db.Measurements.AddRange(entities);
            // An empty input list still calls Save, with nothing added.
            await Save(db);
        }
    }
}
