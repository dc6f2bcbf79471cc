namespace ShopManager.Models;

public class SaleRecord
{
    public string ProductName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal VatAmount { get; set; }
    public decimal TotalPrice { get; set; }
    public string SoldAt { get; set; } = string.Empty;
}
