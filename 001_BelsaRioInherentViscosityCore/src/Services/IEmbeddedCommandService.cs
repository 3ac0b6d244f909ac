/*
 * Lists embedded commands asynchronously and maps a short command code to its name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IEmbeddedCommandService
{
    Task<List<EmbeddedCommand>> GetEmbeddedCommands();
    string GetCommandName(short command);
}
