using ShopManager.Data;

namespace ShopManager;

/// <summary>
/// Keeps the licence key that the server accepted.
/// </summary>
public static class LicenseStore
{
    public static void Save(string key) => Database.SetSetting("license_key", key);
}
