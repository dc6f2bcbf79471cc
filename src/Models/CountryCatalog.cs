/*
 * Immutable country descriptions that pair an ISO code with a currency and a list of VAT rates;
 * the init-only properties default to empty values rather than null.
 */
namespace ShopManager.Models;

public sealed class Country
{
    public string Name { get; init; } = string.Empty;
    public string IsoCode { get; init; } = string.Empty;
    public Currency Currency { get; init; } = new();
    public IReadOnlyList<VatRate> VatRates { get; init; } = new List<VatRate>();
}

public sealed class Currency
{
    public string Code { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;
}
