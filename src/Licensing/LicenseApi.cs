using System.Net.Http.Json;
using System.Text.Json;

namespace ShopManager;

/// <summary>
/// Talks to the cloud's /api endpoints. Network and parse errors throw to the caller.
/// </summary>
public static class LicenseApi
{
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// The cloud's base URL: the SHOPMANAGER_SERVER environment variable, else the cloud itself.
    /// </summary>
    public static string Server =>
        Environment.GetEnvironmentVariable("SHOPMANAGER_SERVER")?.TrimEnd('/') ?? "https://pos-cloud.example";

    public static async Task<JsonElement> Post(string endpoint, object payload)
    {
        using var response = await _http.PostAsJsonAsync($"{Server}/api/{endpoint}", payload);
        using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        return doc.RootElement.Clone();
    }
}
