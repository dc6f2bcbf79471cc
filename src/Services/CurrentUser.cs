using ShopManager.Models;
using ShopManager.Security;

namespace ShopManager.Services;

/// <summary>
/// The signed-in user as the windows read it; UserSession keeps the session itself.
/// </summary>
public static class CurrentUser
{
    public static User? User =>
        UserSession.IsLoggedIn
            ? new User { Id = UserSession.UserId, Name = UserSession.Name, Role = UserSession.Role }
            : null;
}
