/*
 * Protects admin actions with one stored admin account whose password is kept as a BCrypt hash in
 * the database. RequireAdminAsync shows the login dialog, then checks the typed password through
 * VerifyPassword.
 */
using Avalonia.Controls;
using ShopManager.Views;
using BCrypt.Net;
using ShopManager.Data;
using System.Threading.Tasks;

namespace ShopManager.Security;

public static class AdminService
{
    public static bool AdminExists()
    {
        return Database.AdminExists();
    }

    public static void CreateAdmin(string email, string password)
    {
        string hash = BCrypt.Net.BCrypt.HashPassword(password);
        Database.CreateAdmin(email, hash);
    }

    public static bool VerifyPassword(string password)
    {
        string? hash = Database.GetAdminPasswordHash();
        // With no admin stored there is nothing to compare against, so every password fails.
        if (hash == null) return false;
        return BCrypt.Net.BCrypt.Verify(password, hash);
    }

    public static async Task<bool> RequireAdminAsync(Window owner)
    {
        var login = new AdminLoginWindow();
        bool result = await login.ShowDialog<bool>(owner);
        if (!result) return false;
        return VerifyPassword(login.Password);
    }
}
