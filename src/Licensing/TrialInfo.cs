namespace ShopManager;

/// <summary>
/// The licence state that App's check leaves for the windows.
/// </summary>
public static class TrialInfo
{
    public static bool IsTrial { get; set; }
    public static int DaysLeft { get; set; }
}
