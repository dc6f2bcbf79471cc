using ShopManager.Models;

namespace ShopManager.Services;

/// <summary>
/// The built-in country list. The program prices in Rs for the Mauritius Revenue Authority, so
/// Mauritius comes first and is the default choice.
/// </summary>
public class CountryService
{
    public IReadOnlyList<Country> Countries { get; } = new List<Country>
    {
        Create("Mauritius", "MU", "MUR", "Rs", 15m),
        Create("South Africa", "ZA", "ZAR", "R", 15m),
        Create("India", "IN", "INR", "₹", 18m),
        Create("France", "FR", "EUR", "€", 20m),
        Create("United Kingdom", "GB", "GBP", "£", 20m),
        Create("Madagascar", "MG", "MGA", "Ar", 20m)
    };

    private static Country Create(string name, string iso, string currency, string symbol, decimal vat) => new()
    {
        Name = name,
        IsoCode = iso,
        Currency = new Currency { Code = currency, Symbol = symbol },
        VatRates = new List<VatRate> { new() { Name = "Standard", Rate = vat } }
    };
}
