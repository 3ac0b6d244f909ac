/*
 * Loads every setting group, with its settings and each setting's option values, in one eager
 * query and maps them to core models. Lazy loading is off, so the mapping reads only what the
 * Include brought in.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;
using CoreModels = BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
	public class UserSettingGroupService : DbService, IUserSettingGroupService
	{
		public UserSettingGroupService(ILoggingService loggingService)
			: base(loggingService)
		{
		}

		public async Task<List<CoreModels.UserSettingGroup>> GetUserSettingGroups()
		{
			var db = GetDb();
			db.Configuration.LazyLoadingEnabled = false;

			var results = await db.UserSettingGroups.Include(x => x.UserSettings.Select(y => y.UserSettingOptionValues)).ToListAsync();

			return results.Select(x => x.ToModel()).ToList();
		}
	}
}
