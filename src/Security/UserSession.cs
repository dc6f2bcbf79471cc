/*
 * Holds the signed-in user's id, name and role in static properties that the whole process shares
 * until Logout resets them.
 */
namespace ShopManager.Security;

public static class UserSession
{
    public static int UserId { get; private set; }
    public static string Name { get; private set; } = "";
    public static string Role { get; private set; } = "";

    /// <summary>
    /// A Login with an id of zero or less leaves the session counted as logged out.
    /// </summary>
    public static bool IsLoggedIn => UserId > 0;

    public static void Login(int id, string name, string role)
    {
        UserId = id;
        Name = name;
        Role = role;
    }

    public static void Logout()
    {
        UserId = 0;
        Name = "";
        Role = "";
    }

    public static bool IsAdmin() => Role == "admin";
    public static bool IsManager() => Role == "manager";
    public static bool IsCashier() => Role == "cashier";
}
