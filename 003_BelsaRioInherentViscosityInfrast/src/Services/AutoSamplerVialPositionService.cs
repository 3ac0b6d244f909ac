/*
 * Keeps autosampler positions in the database and hands them out as core models, fetching a
 * context from GetDb for each call and persisting through Save. Deletion clears the position from
 * every sample that points at it before removing the row. Updates copy Position, X and Y onto the
 * row found by Id.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Entities;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class AutoSamplerVialPositionService : DbService, IAutoSamplerVialPositionService
    {
        public AutoSamplerVialPositionService(ILoggingService loggingService) : base(loggingService)
        {

        }

        public async Task<Core.Models.AutoSamplerPosition> CreateAutoSamplerPosition()
        {
            var db = GetDb();
            // New positions are numbered one past the highest number in use, so positions 1 to 3
            // give Position 4, and a deletion does not make a number repeat.
            var maxPosition = db.AutoSamplerPositions.Max(x => (int?)x.Position) ?? 0;
            var position = new Data.Entities.AutoSamplerPosition
            {
                Position = maxPosition + 1,
            };
            db.AutoSamplerPositions.Add(position);
            await Save(db);
            return position.ToModel();
        }

        public Core.Models.AutoSamplerPosition GetAutoSamplerPosition(int position)
        {
            // Looks up by position number, not by Id, and returns null when no row has that
            // number.
            return GetDb().AutoSamplerPositions.Where(x => x.Position == position).FirstOrDefault()?.ToModel();
        }

        public async Task<List<Core.Models.AutoSamplerPosition>> GetAutoSamplerPositions()
        {
            // Sorting runs in the query, while the ToModel mapping runs in memory once the rows
            // are loaded.
            return (await GetDb().AutoSamplerPositions
                .OrderBy(x => x.Position)
                .ToListAsync())
                .Select(x => x.ToModel())
                .ToList();
        }

        public async Task DeleteAutoSamplerPosition(int autoSamplerPositionId)
        {
            var db = GetDb();
            // Samples holding this position get a null key before the row is removed, so both
            // changes go out in the same Save and no sample is left pointing at a deleted
            // position.
            db.Samples.Where(x => x.AutoSamplerPositionId == autoSamplerPositionId).ToList().ForEach(x => x.AutoSamplerPositionId = null);
            var dbAutoSamplerPosition = db.AutoSamplerPositions.Where(x => x.Id == autoSamplerPositionId).FirstOrDefault();
            db.AutoSamplerPositions.Remove(dbAutoSamplerPosition);
            await Save(db);
        }

        public async Task UpdateAutoSamplerPosition(Core.Models.AutoSamplerPosition autoSamplerPosition)
        {
            var db = GetDb();
            // The row is found by Id, so Position itself can be renumbered here.
            var dbAutoSamplerPosition = db.AutoSamplerPositions.Where(x => x.Id == autoSamplerPosition.Id).FirstOrDefault();
            dbAutoSamplerPosition.Position = autoSamplerPosition.Position;
            dbAutoSamplerPosition.X = autoSamplerPosition.X;
            dbAutoSamplerPosition.Y = autoSamplerPosition.Y;

            await Save(db);
        }
    }
}
