/*
 * Holds the current user in memory and raises UserChange on every SetCurrentUser call, passing the
 * new value even when it is null or the same user.
 */
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Core.Providers;
using System;

namespace BelsaRio.InherentViscosity.Infrastructure.Providers
{
    public class CurrentUserProvider : ICurrentUserProvider
    {
        /// <summary>
        /// Stays null until SetCurrentUser is first called, so GetCurrentUser can return null.
        /// </summary>
        private User CurrentUser { get; set; }

        public CurrentUserProvider() { }

        public event EventHandler<User> UserChange;

        public void SetCurrentUser(User user)
        {
            CurrentUser = user;
            UserChange?.Invoke(this, user);
        }

        public User GetCurrentUser() => CurrentUser;
    }
}
