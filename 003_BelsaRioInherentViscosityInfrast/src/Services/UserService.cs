/*
 * Manages stored user accounts: it lists them filtered by the current user's role, and creates,
 * deletes, updates and authenticates them. Each method opens its own context from the base class
 * and maps entities to core models with ToModel. Writes go through the base Save, which logs and
 * rethrows failures. Passwords are hashed by the entity type before storage and checked by its
 * HasPassword.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Providers;
using BelsaRio.InherentViscosity.Core.Services;

using CoreModels = BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
	public class UserService : DbService, IUserService
	{
		private readonly ICurrentUserProvider currentUserProvider;

		public UserService(
			ICurrentUserProvider currentUserProvider,
			ILoggingService loggingService)
			: base(loggingService)
		{
			this.currentUserProvider = currentUserProvider;
		}

		public async Task<List<CoreModels.User>> GetUsers()
		{
			var users = await GetDb().Users.OrderBy(x => x.UserName).ToListAsync();
			var currentUser = currentUserProvider.GetCurrentUser();

			// The full list is loaded and sorted by user name first, then filtered in memory. A
			// superuser sees every account and an admin sees the User and Admin roles. Anyone
			// else, or no signed-in user, sees only the User role.
			if (currentUser != null)
			{
				if (currentUser.IsSuperuser)
				{
					return users.Select(x => x.ToModel()).ToList();
				}
				else if (currentUser.IsAdmin)
				{
					return users.Where(x => x.Role == Roles.User || x.Role == Roles.Admin).Select(x => x.ToModel()).ToList();
				}
				else
				{
					return users.Where(x => x.Role == Roles.User).Select(x => x.ToModel()).ToList();
				}
			}

			return users.Where(x => x.Role == Roles.User).Select(x => x.ToModel()).ToList();
		}

		public async Task<CoreModels.User> CreateUser(CoreModels.User user)
		{
			var db = GetDb();
			var entity = db.Users.FirstOrDefault(x => x.UserName == user.UserName);

			// If the user name is already taken, nothing is added and the stored account is
			// returned as it is, with its own role and state.
			if (entity == null)
			{
				entity = new Data.Entities.User
				{
					UserName = user.UserName,
					Password = Data.Entities.User.HashPassword(user.Password),
					Role = user.Role,
					IsActive = true
				};

				db.Users.Add(entity);
				await Save(db);
			}

			return entity.ToModel();
		}

		public async Task DeleteUser(int userId)
		{
			var db = GetDb();
			var entity = db.Users.FirstOrDefault(x => x.Id == userId);

			// You aren't allowed to delete the Super User account
			if (entity != null && entity.UserName != "Superuser".ToLower())
			{
				db.Users.Remove(entity);
			}

			// Save runs even when nothing was removed, so an unknown id just saves no changes.
			await Save(db);
		}

		public CoreModels.User AuthenticateUser(CoreModels.User user)
		{
			var entity = GetDb().Users.FirstOrDefault(x => x.UserName == user.UserName);

			// Returns null for an unknown name, a wrong password or an inactive account, without
			// saying which.
			if (entity != null && user.UserName == entity.UserName && entity.HasPassword(user.Password) && entity.IsActive)
			{
				return entity.ToModel();
			}

			return null;
		}

		public async Task<CoreModels.User> UpdateUser(CoreModels.User user)
		{
			var db = GetDb();
			var entity = db.Users.FirstOrDefault(x => x.Id == user.Id);

			if (entity != null)
			{
				entity.UserName = user.UserName;
				// The model carries the stored hash back; any other value is a new password.
				if (user.Password != entity.Password)
				{
					entity.Password = Data.Entities.User.HashPassword(user.Password);
				}
				entity.Role = user.Role;
				entity.IsActive = user.IsActive;
			}

			// When no row matches the id, nothing changes, Save still runs and the result is null.
			await Save(db);

			return entity?.ToModel();
		}
	}
}
