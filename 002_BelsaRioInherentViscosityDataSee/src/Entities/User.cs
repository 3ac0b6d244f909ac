/*
 * Stores a user account and checks passwords against the stored form. HashPassword builds a salted
 * PBKDF2 string; HasPassword splits it and rehashes the given password with the stored salt and
 * iteration count. ToModel copies the account, stored password string included.
 */
using System;
using System.Security.Cryptography;

namespace BelsaRio.InherentViscosity.Data.Entities
{
    public class User
    {
        /// <summary>
        /// Used only when hashing; checking reads the count from the stored string, so changing it
        /// leaves older hashes verifiable.
        /// </summary>
        private const int PasswordIterations = 100000;

        public int Id { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The stored form of the password: "PBKDF2$iterations$salt$hash", a salted PBKDF2-SHA256
        /// hash in Base64 (see HashPassword). A value in any other form is a plain password stored
        /// before passwords were hashed.
        /// </summary>
        public string Password { get; set; }
        public string Role { get; set; }
        public bool IsActive { get; set; }

        public static string HashPassword(string password)
        {
            // The 16-byte salt gives 24 Base64 characters and the 32-byte hash 44; Base64 has no
            // '$', so the result always splits into four parts. A null password is hashed as the
            // empty string.
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, PasswordIterations, HashAlgorithmName.SHA256, 32);
            return $"PBKDF2${PasswordIterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        public bool HasPassword(string password)
        {
            // A null Password yields null parts and takes the plain comparison, which is true only
            // for a null password. Bad Base64 or iteration text in a PBKDF2 string throws
            // FormatException.
            var parts = Password?.Split('$');
            if (parts == null || parts.Length != 4 || parts[0] != "PBKDF2")
            {
                return Password == password;
            }

            var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Convert.FromBase64String(parts[2]), int.Parse(parts[1]), HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[3]));
        }

        public Core.Models.User ToModel()
        {
            return new Core.Models.User
            {
                Id = Id,
                UserName = UserName,
                Password = Password,
                Role = Role,
                IsActive = IsActive
            };
        }
    }
}
