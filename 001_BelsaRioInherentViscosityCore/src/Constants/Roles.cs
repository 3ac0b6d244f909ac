/*
 * Role name strings as compile-time constants, so they can be used in attributes and switch
 * labels.
 */
namespace BelsaRio.InherentViscosity.Core.Constants
{
    public class Roles
    {
        public const string SuperUser = "Superuser";
        public const string Admin = "Admin";
        public const string User = "User";
    }
}
