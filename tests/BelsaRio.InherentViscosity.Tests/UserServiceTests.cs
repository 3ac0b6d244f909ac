/*
 * Runs IUserService on a fresh database seeded with admin, user and superuser accounts. It covers
 * authentication by name and password, creation, update, deactivation and deletion. It also covers
 * the user list, which GetUsers filters by the role of CurrentUserProvider's current user. One
 * test opens a DataContext directly to check how passwords are stored.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Data.Contexts;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Log in and manage users, through IUserService and the current user.</summary>
    public class UserServiceTests
    {
        [Fact]
        public async Task CreatedAndSeededUsers_AuthenticateOnlyWithTheirOwnPassword()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();

            // The seeded accounts log in with their own name as password.
            var admin = services.UserService.AuthenticateUser(new User("admin", "admin"));
            Assert.True(admin.IsAdmin);
            Assert.True(services.UserService.AuthenticateUser(new User("user", "user")).IsUser);
            // A wrong password or an unknown name gives null, not an exception.
            Assert.Null(services.UserService.AuthenticateUser(new User("admin", "user")));
            Assert.Null(services.UserService.AuthenticateUser(new User("nobody", "admin")));

            var created = await services.UserService.CreateUser(new User("operator", "secret") { Role = "User" });
            // A created user gets a stored Id and is active.
            Assert.True(created.Id > 0);
            Assert.True(created.IsActive);
            Assert.Equal(created.Id, services.UserService.AuthenticateUser(new User("operator", "secret")).Id);
            // A second user of the same name is not added; the stored one comes back.
            Assert.Equal(created.Id, (await services.UserService.CreateUser(new User("operator", "other") { Role = "Admin" })).Id);

            // A new password is taken; the stored one (a hash) comes back with the user unchanged.
            created.Password = "changed";
            // The returned user carries the stored hash, so the role change below sends that hash
            // back and the password stays "changed".
            created = await services.UserService.UpdateUser(created);
            created.Role = "Admin";
            await services.UserService.UpdateUser(created);
            Assert.True(services.UserService.AuthenticateUser(new User("operator", "changed")).IsAdmin);
            Assert.Null(services.UserService.AuthenticateUser(new User("operator", "secret")));

            // An inactive user fails to log in even with the right password.
            created.IsActive = false;
            await services.UserService.UpdateUser(created);
            Assert.Null(services.UserService.AuthenticateUser(new User("operator", "changed")));

            // No password is stored as typed; one stored so before hashing still logs in.
            using var db = new DataContext();
            // Every stored password starts with "PBKDF2$" and none equals the typed text.
            Assert.DoesNotContain(db.Users.ToList(), x => x.Password == x.UserName || x.Password == "changed" || !x.Password.StartsWith("PBKDF2$"));
            db.Users.Single(x => x.UserName == "user").Password = "plain";
            db.SaveChanges();
            Assert.True(services.UserService.AuthenticateUser(new User("user", "plain")).IsUser);
        }

        [Fact]
        public async Task GetUsers_ShowsOnlyTheRolesTheCurrentUserMayManage_AndTheSuperuserCannotBeDeleted()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            await services.UserService.CreateUser(new User("operator", "secret") { Role = "User" });

            async Task<string[]> NamesSeenBy(User currentUser)
            {
                services.CurrentUserProvider.SetCurrentUser(currentUser);
                return (await services.UserService.GetUsers()).Select(x => x.UserName).ToArray();
            }

            // With no current user, the list is the same as a User-role user sees: admin and
            // superuser are left out.
            Assert.Equal(new[] { "operator", "user" }, await NamesSeenBy(null));
            Assert.Equal(new[] { "operator", "user" }, await NamesSeenBy(services.UserService.AuthenticateUser(new User("user", "user"))));
            Assert.Equal(new[] { "admin", "operator", "user" }, await NamesSeenBy(services.UserService.AuthenticateUser(new User("admin", "admin"))));
            // A user built in memory with the Superuser role is enough to see every account.
            Assert.Equal(new[] { "admin", "operator", "superuser", "user" }, await NamesSeenBy(new User { Role = "Superuser", IsActive = true }));

            var all = await services.UserService.GetUsers();
            // The superuser delete leaves the account in place, while the operator is removed.
            await services.UserService.DeleteUser(all.Single(x => x.UserName == "superuser").Id);
            await services.UserService.DeleteUser(all.Single(x => x.UserName == "operator").Id);

            Assert.Equal(new[] { "admin", "superuser", "user" }, (await services.UserService.GetUsers()).Select(x => x.UserName));
        }
    }
}
