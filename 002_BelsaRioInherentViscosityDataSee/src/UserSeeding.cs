/*
 * Seeds three users with lowercase user names, but only while no user holds the Superuser role.
 * Each seed is added only if its user name is not already taken, and its password is replaced by
 * the User.HashPassword result before it is staged.
 */
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;

using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Seeding
{
	public static class UserSeeding
	{
		public static void ReconcileSeededUsers(DataContext context)
		{

			// Does the Superuser Profile Exist
			if (!context.Users.Any(x => x.Role == "Superuser"))
			{
				User[] seedUsers = GetUsers();

				foreach (User seedUser in seedUsers)
				{
					if (context.Users.Where(x => x.UserName == seedUser.UserName).FirstOrDefault() == null)
					{
						// Passwords are stored hashed, as UserService stores them.
						seedUser.Password = User.HashPassword(seedUser.Password);
						context.Users.Add(seedUser);
					}
				}
			}
		}

		/// <summary>
		/// Passwords here are plain text; ReconcileSeededUsers hashes them in place on these fresh
		/// instances.
		/// </summary>
		public static User[] GetUsers()
		{
			User[] users =
			{
				new User
				{

					UserName = "Superuser".ToLower(),
					Password = "<SUPERUSER_PASSWORD>",
					Role = "Superuser",
					IsActive = true
				},
				new User
				{

					UserName = "Admin".ToLower(),
					Password = "Admin".ToLower(),
					Role = "Admin",
					IsActive = true
				},
				new User
				{
					UserName = "User".ToLower(),
					Password = "User".ToLower(),
					Role = "User",
					IsActive = true
				}
			};
			return users;
		}

	}
}
