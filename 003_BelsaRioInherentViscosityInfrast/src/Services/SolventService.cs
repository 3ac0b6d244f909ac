/*
 * Manages solvent records: lookup by Id, listing, creation under a fixed placeholder name, updates
 * and deletion. Creation refuses a second solvent named "New Solvent" by sending a UI message and
 * returning null, so a fresh solvent must be renamed through UpdateSolvent before another can be
 * created.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class SolventService : DbService, ISolventService
    {
        public SolventService(ILoggingService loggingService) : base(loggingService) { }

        public Solvent GetSolvent(int id)
        {
            // Returns null when no solvent has this Id.
            return GetDb().Solvents.FirstOrDefault(x => x.Id == id)?.ToModel();
        }

        public async Task<Solvent> CreateSolvent()
        {
            var solvent = new Data.Entities.Solvent
            {
                Name = "New Solvent",
            };

            var db = GetDb();
            // If a solvent named "New Solvent" already exists, this finds it and the call returns
            // null instead of adding a second one.
            var sol = db.Solvents.FirstOrDefault(x => x.Name == solvent.Name);

            if (sol == null)
            {
                db.Solvents.Add(solvent);
                await this.Save(db);
                return solvent.ToModel();
            }
            else
            {
                this.loggingService.SendUIMessage("Cannot have duplicate solvent names.");
                return null;
            }
        }

        public async Task DeleteSolvent(Solvent solvent)
        {
            var db = GetDb(true);

            var entity = db.Solvents.FirstOrDefault(x => x.Id == solvent.Id);

            // A solvent already removed leaves nothing to delete.
            if (entity != null)
                db.Solvents.Remove(entity);

            // The save still runs when no matching row was found.
            await this.Save(db);
        }

        public List<Solvent> GetSolvents()
        {
            // AsEnumerable pulls the rows into memory so ToModel runs in .NET code rather than
            // being translated into a database query.
            return GetDb().Solvents.AsEnumerable().Select(x => x.ToModel()).ToList();
        }

        public async Task<Solvent> UpdateSolvent(Solvent solvent)
        {
            var db = GetDb();

            var entity = db.Solvents.FirstOrDefault(x => x.Id == solvent.Id);
            // When no row has this Id, nothing is saved and null is returned.
            if (entity != null)
            {
                entity.Name = solvent.Name;
                entity.DensityAt25C = solvent.DensityAt25C;
                entity.TemperatureCoefficient = solvent.TemperatureCoefficient;
                await this.Save(db);
            }

            return entity?.ToModel();
        }
    }
}
