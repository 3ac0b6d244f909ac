/*
 * Wraps a user record for binding, and each of user name, password, role and active flag is saved
 * through the user service as soon as its value changes. Unlike the other wrappers, the
 * constructor assigns these through the public setters, so the save callback can run while the
 * wrapper is still being built.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Services;

namespace BelsaRio.InherentViscosity.Wpf.ViewModels.BindableEntities
{
    public class BindableUser : BindableBaseWithValidation
    {
        public User User { get; set; }
        public int UserId => User.Id;

        private readonly IUserService userService;

        private string userName;
        public string UserName
        {
            get { return userName; }
            set
            {
                SetProperty(ref userName, value, () =>
                {
                    User.UserName = userName;
                    userService.UpdateUser(User);
                });
            }
        }
        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value, () =>
                {
                    User.Password = password;
                    userService.UpdateUser(User);
                });
            }
        }

        private string role;
        public string Role
        {
            get { return role; }
            set
            {
                SetProperty(ref role, value, () =>
                {
                    User.Role = role;
                    userService.UpdateUser(User);
                });
            }
        }
        private bool isActive;
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                SetProperty(ref isActive, value, () =>
                {
                    User.IsActive = isActive;
                    userService.UpdateUser(User);
                });
            }
        }

        public BindableUser(User user, IUserService userService)
        {
            this.userService = userService;

            User = user;
            // Each setter compares against the field's default, which is null for the strings and
            // false for IsActive. Only values that differ from that default trigger a save, so an
            // inactive user is saved at most three times here.
            UserName = user.UserName;
            Role = user.Role;
            IsActive = user.IsActive;
            Password = user.Password;
        }
    }
}
