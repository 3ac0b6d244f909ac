/*
 * Sets and returns the current user, with a UserChange event that carries a User.
 */
using System;
using BelsaRio.InherentViscosity.Core.Models;

namespace BelsaRio.InherentViscosity.Core.Providers;

public interface ICurrentUserProvider
{
    event EventHandler<User> UserChange;
    
    void SetCurrentUser(User user);
    User GetCurrentUser();
}
