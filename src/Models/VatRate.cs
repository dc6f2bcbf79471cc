namespace ShopManager.Models;

public sealed class VatRate
{
    public string Name { get; init; } = string.Empty;
    public decimal Rate { get; init; }
}
