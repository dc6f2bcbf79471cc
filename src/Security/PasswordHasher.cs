/*
 * Hashes new passwords with BCrypt and checks passwords against either BCrypt or SHA-256 hex
 * hashes.
 */
using System.Security.Cryptography;
using System.Text;

namespace ShopManager.Security;

public static class PasswordHasher
{
    public static string Hash(string password)
    {
        return BCrypt.Net.BCrypt.HashPassword(password);
    }

    public static bool Verify(string password, string storedHash)
    {
        // BCrypt hashes begin with a $2 version prefix, and anything else is treated as a SHA-256
        // hex digest.
        if (storedHash.StartsWith("$2", StringComparison.Ordinal))
            return BCrypt.Net.BCrypt.Verify(password, storedHash);
        return LegacySha256Hex(password) == storedHash;
    }

    private static string LegacySha256Hex(string password)
    {
        using var sha = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(password);
        var hash = sha.ComputeHash(bytes);
        // Produces uppercase hex, so a stored digest must be uppercase to match.
        return Convert.ToHexString(hash);
    }
}
