/*
 * Reads and writes the application's settings, each stored as a string under a UserSettingKey.
 * Reads go through GetUserSetting, which throws for an unknown key, and through TryGetValue, which
 * converts the string to a typed value and reports failure instead of throwing. The typed getters
 * fall back to defaults. Writes find the setting, store the new string, save, and only then tell
 * the notifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;

using CoreModels = BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
	public class UserSettingService : DbService, IUserSettingService
	{
		private readonly ISolventService solventService;
		private readonly IUserSettingNotifier userSettingNotifier;

		public UserSettingService(ISolventService solventService, ILoggingService loggingService, IUserSettingNotifier userSettingNotifier)
			: base(loggingService)
		{
			this.userSettingNotifier = userSettingNotifier;
			this.solventService = solventService;
		}

		public async Task<List<CoreModels.UserSetting>> GetUserSettings()
		{
			var db = GetDb();
			db.Configuration.LazyLoadingEnabled = false;

			// Hidden settings are left out of this list, but GetUserSetting below still finds them
			// by key.
			var results = await db.UserSettings.Where(x => !x.IsHidden).Include(x => x.UserSettingOptionValues).ToListAsync();
			return results.Select(x => x.ToModel()).ToList();
		}

		private void OnUserSettingChanged(CoreModels.UserSetting userSetting)
		{
			userSettingNotifier.OnUserSettingChanged(userSetting);
		}

		public CoreModels.UserSetting GetUserSetting(UserSettingKey userSettingKey)
		{
			CoreModels.UserSetting userSetting = null;
			string userSettingKeyAsString = userSettingKey.ToString();

			// Keys are stored as the enum member's name, so the lookup compares against its
			// ToString form.
			userSetting = GetDb().UserSettings.Include(x => x.UserSettingOptionValues).FirstOrDefault(x => x.Key == userSettingKeyAsString)?.ToModel();

			if (userSetting == null)
			{
				throw new ArgumentException(string.Format("No UserSetting found with key {0}", userSettingKey), nameof(userSettingKey));
			}

			return userSetting;
		}

		public async Task UpdateUserSettingValue(CoreModels.UserSetting userSetting)
		{
			// The model's key must name a UserSettingKey member. Otherwise the error is only
			// logged: nothing is saved and no exception reaches the caller.
			if (Enum.TryParse(userSetting.Key, out UserSettingKey userSettingKey))
			{
				await UpdateUserSettingValue(userSettingKey, userSetting.Value);
			}
			else
			{
				loggingService.LogError(string.Format("Unable to parse UserSettingKey instance from {0}", userSetting.Key), logToUI: false);
			}
		}

		public async Task UpdateUserSettingValue(UserSettingKey userSettingKey, string value)
		{
			// This first lookup throws ArgumentException for an unknown key before any context is
			// opened. A second context then loads the row that will be changed.
			int userSettingId = GetUserSetting(userSettingKey).Id;

			var db = GetDb();
			var userSetting = db.UserSettings.Include(x => x.UserSettingOptionValues).FirstOrDefault(x => x.Id == userSettingId);
			userSetting.Value = value;

			await Save(db);
			// Subscribers are told only after Save succeeds, since a failed save rethrows before
			// this line.
			OnUserSettingChanged(userSetting.ToModel());
		}

		public async Task UpdateMainComPort(string comPort)
		{
			await UpdateUserSettingValue(UserSettingKey.MainComPort, comPort);
		}

		public async Task UpdateSolventPumpComPort(string comPort)
		{
			await UpdateUserSettingValue(UserSettingKey.SolventPumpComPort, comPort);
		}

		public async Task UpdateStirrerComPort(string comPort)
		{
			await UpdateUserSettingValue(UserSettingKey.StirrerComPort, comPort);
		}

		public bool TryGetValue<T>(UserSettingKey userSettingKey, out T value)
		{
			value = default(T);
			Type type = typeof(T);

			try
			{
				var userSetting = GetUserSetting(userSettingKey);

				// Enums are read with Enum.Parse. Other types use their TypeDescriptor converter;
				// for example, "true" becomes a bool true and "3" becomes an int 3.
				if (type.IsEnum)
				{
					value = (T)Enum.Parse(type, userSetting.Value);
				}
				else
				{
					value = (T)TypeDescriptor.GetConverter(type).ConvertFromString(userSetting.Value);
				}

				return true;
			}
			catch (Exception)
			{
				// Any failure, such as an unknown key or an unconvertible value, gives false with
				// value left at default(T).
				return false;
			}
		}

		public bool IsIdleSamplingEnabled()
		{
			bool idleSampling;

			if (!this.TryGetValue(UserSettingKey.IdleSamplingEnabled, out idleSampling))
			{
				return false;
			}

			return idleSampling;
		}

		public string GetViscosityCalculationMethod()
		{
			string viscCalculationMethod;

			if (!this.TryGetValue(UserSettingKey.ViscosityCalculationMethod, out viscCalculationMethod))
			{
				// An unreadable setting gives an empty string, not null; the com port getters
				// below do the same.
				return string.Empty;
			}

			return viscCalculationMethod;
		}

		public string GetMainComPort()
		{
			string mainComPortValue;

			if (!this.TryGetValue(UserSettingKey.MainComPort, out mainComPortValue))
			{
				return string.Empty;
			}

			return mainComPortValue;
		}

		public string GetStirrerComPort()
		{
			string stirrerComPortValue;

			if (!this.TryGetValue(UserSettingKey.StirrerComPort, out stirrerComPortValue))
			{
				return string.Empty;
			}

			return stirrerComPortValue;
		}

		public string GetSolventPumpComPort()
		{
			string solventPumpComPortValue;

			if (!this.TryGetValue(UserSettingKey.SolventPumpComPort, out solventPumpComPortValue))
			{
				return string.Empty;
			}

			return solventPumpComPortValue;
		}

		public CoreModels.Solvent GetSolventBeingUsed()
		{
			CoreModels.Solvent solvent = null;
			int selectedSolventIdValue;

			// Returns null when the stored id can't be read; otherwise the solvent service
			// supplies the result for that id.
			if (this.TryGetValue(UserSettingKey.SolventBeingUsed, out selectedSolventIdValue))
			{
				solvent = solventService.GetSolvent(selectedSolventIdValue);
			}

			return solvent;
		}

		public PeltierHtl GetPeltierOrHtlSetting()
		{
			// The result of TryGetValue is ignored, so a failed read gives default(PeltierHtl),
			// the enum's zero value.
			TryGetValue(UserSettingKey.PeltierOrHtl, out PeltierHtl peltierOrHtl);
			return peltierOrHtl;
		}
	}
}
