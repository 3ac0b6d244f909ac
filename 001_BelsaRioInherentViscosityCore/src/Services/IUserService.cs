/*
 * Offers asynchronous listing, creation, update and deletion by id of users, plus a synchronous
 * AuthenticateUser that takes and returns a User.
 */
using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IUserService
    {
        Task<List<User>> GetUsers();
        Task<User> CreateUser(User user);
        Task<User> UpdateUser(User user);
        Task DeleteUser(int userId);
        User AuthenticateUser(User user);
    }
}
