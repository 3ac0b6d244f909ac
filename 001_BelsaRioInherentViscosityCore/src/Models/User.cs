/*
 * User account with a name, password, role string and active flag. Every role check requires
 * IsActive, so an inactive user reports false for all of them.
 */
using BelsaRio.InherentViscosity.Core.Constants;

namespace BelsaRio.InherentViscosity.Core.Models
{
    public class User : BaseModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
        public bool IsActive { get; set; }
        public bool IsSuperuser => Role == Roles.SuperUser && IsActive;
        public bool IsAdmin => Role == Roles.Admin && IsActive;
        public bool IsUser => Role == Roles.User && IsActive;
        /// <summary>
        /// True for an active user whose role is Admin or SuperUser.
        /// </summary>
        public bool IsAdvancedUser => (IsAdmin || IsSuperuser) && IsActive;

        
        public User()
        {

        }

        /// <summary>
        /// Role stays null and IsActive stays false here, so every role check is false until those
        /// are set.
        /// </summary>
        public User(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
