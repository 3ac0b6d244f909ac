/*
 * Reads embedded command definitions: either the full list mapped to core models, or just the name
 * of the command whose Data field equals a given command code.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class EmbeddedCommandService : DbService, IEmbeddedCommandService
    {
        public EmbeddedCommandService(ILoggingService loggingService) : base(loggingService) { }

        #region Public

        public async Task<List<EmbeddedCommand>> GetEmbeddedCommands()
        {
            var db = GetDb();
            db.Configuration.LazyLoadingEnabled = true;

            // ToListAsync loads all rows first; ToModel then runs in memory on the loaded
            // entities.
            return (await db.EmbeddedCommands.ToListAsync()).Select(x => x.ToModel()).ToList();
        }

        public string GetCommandName(short command)
        {
            var db = GetDb();

            // Picks the first command whose Data matches; when none matches, GetCommandName
            // returns null.
            var embeddedCommand = db.EmbeddedCommands.Where((x) => x.Data == command)?.FirstOrDefault();
            
            return embeddedCommand?.Name;
        }

        #endregion
    }
}
