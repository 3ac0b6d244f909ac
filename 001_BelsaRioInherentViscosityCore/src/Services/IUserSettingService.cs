/*
 * Reads and updates user settings keyed by UserSettingKey, with dedicated accessors for the main,
 * stirrer and solvent pump COM ports and for idle sampling, the viscosity calculation method, the
 * solvent in use and the Peltier or HTL choice. Updates and the full list are asynchronous; single
 * reads are synchronous.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IUserSettingService
    {
        Task UpdateSolventPumpComPort(string comPort);

        Task UpdateMainComPort(string comPort);

        Task UpdateStirrerComPort(string comPort);

        string GetMainComPort();

        string GetStirrerComPort();

        string GetSolventPumpComPort();

        Task<List<UserSetting>> GetUserSettings();

        UserSetting GetUserSetting(UserSettingKey userSettingKey);

        /// <summary>
        /// Follows the try pattern: the bool result reports success and the value is delivered as
        /// the caller's type T through the out parameter.
        /// </summary>
        bool TryGetValue<T>(UserSettingKey userSettingKey, out T value);

        bool IsIdleSamplingEnabled();

        Task UpdateUserSettingValue(UserSettingKey userSettingKey, string value);

        Task UpdateUserSettingValue(UserSetting userSetting);
        
        string GetViscosityCalculationMethod();

        Solvent GetSolventBeingUsed();

        PeltierHtl GetPeltierOrHtlSetting();
    }
}
