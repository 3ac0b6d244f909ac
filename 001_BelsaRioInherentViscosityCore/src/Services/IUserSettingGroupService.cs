/*
 * Asynchronously retrieves the full list of user setting groups.
 */
using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IUserSettingGroupService
    {
        Task<List<UserSettingGroup>> GetUserSettingGroups();
    }
}
