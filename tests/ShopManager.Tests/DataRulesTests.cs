/*
 * Tests three data rules, each on a database reset by the constructor: a sale's VAT is taken out
 * of its total, the sales periods run over whole calendar days, and a new barcode skips one that
 * is already taken.
 */
using Avalonia.Headless.XUnit;
using ShopManager.Data;
using Xunit;
using static ShopManager.Tests.ProductTests;
using static ShopManager.Tests.TestSetup;

namespace ShopManager.Tests;

/// <summary>
/// The data rules the windows rest on: sale VAT, the sales periods' day bounds and new barcodes.
/// </summary>
public class DataRulesTests
{
    public DataRulesTests() => Reset();

    [AvaloniaFact]
    public void SaleVat_IsInsideTheTotal_AndZeroWhenExempt()
    {
        Database.SetSetting("VAT_RATE", "15");
        var taxed = Seed("Taxed", "1");
        var exempt = Seed("Exempt", "2");
        // The flag is set before OutputVatRate is read on the next lines, so the exempt sale is
        // recorded with the rate that flag gives.
        exempt.IsVatExempt = true;

        Database.AddSale(taxed.Id, taxed.Name, 1, 115m, taxed.OutputVatRate);
        Database.AddSale(exempt.Id, exempt.Name, 3, 10m, exempt.OutputVatRate);

        var sales = Database.GetSalesToday().ToDictionary(s => s.ProductName);
        // With the rate at 15, a total of 115 holds 115 − 115 / 1.15 = 15 of VAT. The exempt sale
        // is 3 × 10 = 30, so the fourth argument is a unit price.
        Assert.Equal((115m, 15m), (sales["Taxed"].TotalPrice, sales["Taxed"].VatAmount));
        Assert.Equal((30m, 0m), (sales["Exempt"].TotalPrice, sales["Exempt"].VatAmount));
    }

    [AvaloniaFact]
    public void Periods_TakeWholeDays()
    {
        var product = Seed("Item", "1");
        var today = DateTime.Today;
        // Each pair sits one second on either side of a period bound: today 00:00:00 against
        // yesterday 23:59:59, and six days ago 00:00:00 against one second earlier.
        var times = new Dictionary<string, DateTime>
        {
            ["today-start"] = today,
            ["yesterday-end"] = today.AddSeconds(-1),
            ["six-days-ago"] = today.AddDays(-6),
            ["seven-days-ago-end"] = today.AddDays(-6).AddSeconds(-1)
        };
        foreach (var (name, when) in times)
        {
            Database.AddSale(product.Id, name, 1, 1m, 0m);
            // sold_at is overwritten after the insert so that each sale lands at its chosen
            // instant. Sales are found by product_name, which here holds the key of the time.
            Sql("UPDATE sales SET sold_at = $at WHERE product_name = $name", ("$at", when.ToString("yyyy-MM-dd HH:mm:ss")), ("$name", name));
        }

        Assert.Equal(new[] { "today-start" }, Database.GetSalesToday().Select(s => s.ProductName));
        Assert.Equal(new[] { "yesterday-end" }, Database.GetSalesYesterday().Select(s => s.ProductName));
        // The last 7 days are today and the six days before it, so the sale one second before the
        // start of the sixth day back is left out.
        Assert.Equal(new[] { "today-start", "yesterday-end", "six-days-ago" }, Database.GetSalesLast7Days().Select(s => s.ProductName));
        // The end date counts as a whole day: yesterday-end, at 23:59:59, is inside although the
        // end is yesterday at midnight.
        Assert.Equal(new[] { "yesterday-end", "six-days-ago" },
            Database.GetSalesBetween(today.AddDays(-6), today.AddDays(-1)).Select(s => s.ProductName));
    }

    [AvaloniaFact]
    public void NextBarcode_SkipsOneAlreadyTaken()
    {
        Seed("First", "A");
        Seed("Second", "SM00000003");
        // SM00000003 is already in use, so the expected next barcode is SM00000004.
        Assert.Equal("SM00000004", Database.GenerateNextBarcode());
    }
}
