/*
 * Reads and rewrites embedded command parameters and their option values using database contexts
 * obtained from DbService. A parameter is looked up by name for reading. Updates replace its whole
 * option list: the old option rows are deleted and saved, then new rows built from the incoming
 * data are attached and saved again. The auto-sampler variant does the same for the parameter
 * named by the EmbeddedCommandParameters.AutoSamplerPosition constant, building its options from
 * sampler positions.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class EmbeddedCommandParameterService : DbService, IEmbeddedCommandParameterService
    {
        public EmbeddedCommandParameterService(ILoggingService loggingService) : base(loggingService) { }

        /// <summary>
        /// Returns null when no parameter has this name; with several matches the first row the
        /// query yields is taken, since no order is given.
        /// </summary>
        public EmbeddedCommandParameter GetEmbeddedCommandParameter(string parameterName)
        {
            var db = this.GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            return db
                .EmbeddedCommandParameters
                .Where(x => x.Name == parameterName)
                .FirstOrDefault()?.ToModel();
        }

        public async Task UpdateEmbeddedCommandParameter(EmbeddedCommandParameter embeddedCommandParameter)
        {
            var db = this.GetDb();
            // Lazy loading lets the entity's option-value collection be read from the database
            // when it is first used below.
            db.Configuration.LazyLoadingEnabled = true;

            // Expects a row with this Id, as the result is used without a null check.
            var entity = db
                .EmbeddedCommandParameters
                .Where(x => x.Id == embeddedCommandParameter.Id)
                .FirstOrDefault();

            entity.Name = embeddedCommandParameter.Name;
            entity.Type = embeddedCommandParameter.Type;
            entity.HasOptionValues = embeddedCommandParameter.HasOptionValues;

            db
                .EmbeddedCommandParameterOptionValues
                .RemoveRange(entity.EmbeddedCommandParameterOptionValues);

            // The deletions are saved before any new option is added, so the stored list ends up
            // holding only the incoming values.
            await this.Save(db);

            embeddedCommandParameter.EmbeddedCommandParameterOptionValues.ForEach(x =>
            {
                // Adding to the tracked entity's collection makes the next save insert the row
                // linked to this parameter.
                entity.EmbeddedCommandParameterOptionValues.Add(new Data.Entities.EmbeddedCommandParameterOptionValue
                {
                    Name = x.Name,
                    Value = x.Value
                });
            });

            await this.Save(db);
        }

        public async Task UpdateAutoSamplerPositionParameter(List<AutoSamplerPosition> positions)
        {
            var db = this.GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            var entity = db
                .EmbeddedCommandParameters
                .Where(x => x.Name == EmbeddedCommandParameters.AutoSamplerPosition)
                .FirstOrDefault();

            db
                .EmbeddedCommandParameterOptionValues
                .RemoveRange(entity.EmbeddedCommandParameterOptionValues);

            await this.Save(db);

            // Each position becomes one option whose Name is the position's text and whose Value
            // is its Id's text.
            positions.ForEach(x =>
            {
                entity.EmbeddedCommandParameterOptionValues.Add(new Data.Entities.EmbeddedCommandParameterOptionValue
                {
                    Name = x.Position.ToString(),
                    Value = x.Id.ToString()
                });
            });

            await this.Save(db);
        }
    }
}
