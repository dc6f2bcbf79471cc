using System.Globalization;
using ShopManager.Data;

namespace ShopManager.Models;

public class Product
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public int StockQuantity { get; set; }
    public decimal BuyPriceExVat { get; set; }
    public decimal SellPriceIncVat { get; set; }
    public int CategoryId { get; set; }
    public int? SupplierId { get; set; }
    public string? ExpiryDate { get; set; }
    public bool IsVatExempt { get; set; }
    public bool IsActive { get; set; }
    public string CreatedAt { get; set; } = string.Empty;

    /// <summary>
    /// The VAT rate in percent inside the selling price: 0 for an exempt product, else the shop's
    /// VAT_RATE setting (0 when it is missing).
    /// </summary>
    public decimal OutputVatRate =>
        !IsVatExempt && decimal.TryParse(Database.GetSetting("VAT_RATE"), NumberStyles.Any, CultureInfo.InvariantCulture, out var rate)
            ? rate
            : 0;
}
