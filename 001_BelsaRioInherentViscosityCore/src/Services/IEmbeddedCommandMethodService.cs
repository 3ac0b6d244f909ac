/*
 * Manages embedded command methods: creating one by name, duplicating, updating, deleting and
 * listing them. Lookups are synchronous and may return null; they work by id, by name or by user
 * setting key. Writes are asynchronous. The id and name overloads differ only by parameter type,
 * so an int argument selects the id lookup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Services;

public interface IEmbeddedCommandMethodService
{
    EmbeddedCommandMethod? GetEmbeddedCommandMethod(UserSettingKey userSettingKey);

    Task<EmbeddedCommandMethod> CreateEmbeddedCommandMethod(string methodName);
    EmbeddedCommandMethod? GetEmbeddedCommandMethod(int methodId);
    EmbeddedCommandMethod? GetEmbeddedCommandMethod(string name);
    List<EmbeddedCommandMethod> GetEmbeddedCommandMethods();
    Task<EmbeddedCommandMethod> DuplicateEmbeddedCommandMethod(int embeddedCommandMethodId);
    Task UpdateEmbeddedCommandMethod(EmbeddedCommandMethod embeddedCommandMethod);
    Task DeleteEmbeddedCommandMethod(int embeddedCmdMethodId);
}
