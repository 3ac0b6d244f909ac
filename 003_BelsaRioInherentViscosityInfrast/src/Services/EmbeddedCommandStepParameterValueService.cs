/*
 * Overwrites only the Value of one stored embedded command step parameter value, found by Id, and
 * saves it.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
    public class EmbeddedCommandStepParameterValueService : DbService, IEmbeddedCommandStepParameterValueService
    {
        public EmbeddedCommandStepParameterValueService(ILoggingService loggingService) : base(loggingService) { }

        public async Task UpdateEmbeddedCommandStepParamValue(EmbeddedCommandStepParameterValue embeddedCommandStepParameterValue)
        {
            var db = this.GetDb();
            // A row with this Id must exist, since the result is used without a null check; other
            // fields of the incoming model are ignored.
            var entity = db.EmbeddedCommandStepParameterValues.Where(x => x.Id == embeddedCommandStepParameterValue.Id).FirstOrDefault();

            entity.Value = embeddedCommandStepParameterValue.Value;

            await this.Save(db);
        }
    }
}
