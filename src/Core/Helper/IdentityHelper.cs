/*
 * Hashes each password with a fresh random salt and checks a password against a stored hash
 * string.
 */
using System.Security.Cryptography;

namespace Core.Helper
{
    // Salted password hashes (PBKDF2-SHA256): "iterations.salt.hash", salt and hash in Base64.
    public static class IdentityHelper
    {
        /// <summary>
        /// Changing these values affects only new hashes, because verification reads the iteration
        /// count and hash length from each stored string.
        /// </summary>
        const int Iterations = 100_000, SaltSize = 16, HashSize = 32;

        public static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
            return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
        }

        public static bool VerifyHashedPassword(string? hashedPassword, string? password)
        {
            var parts = hashedPassword?.Split('.');
            // A null, malformed or non-numeric stored value, or a null password, is a failed check
            // rather than an exception.
            if (parts == null || parts.Length != 3 || password == null || !int.TryParse(parts[0], out int iterations))
                return false;
            try
            {
                byte[] salt = Convert.FromBase64String(parts[1]), hash = Convert.FromBase64String(parts[2]);
                // FixedTimeEquals takes the same time wherever the bytes first differ.
                return CryptographicOperations.FixedTimeEquals(hash, Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, hash.Length));
            }
            catch (FormatException)
            {
                // Bad Base64 in the salt or hash part counts as a mismatch.
                return false;
            }
        }
    }
}
