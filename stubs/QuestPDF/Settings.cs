// Stand-in for the QuestPDF library (not served here): global settings.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    /// <summary>Kept only so callers can set it; it changes nothing in the output.</summary>
    public static LicenseType? License { get; set; }
}
