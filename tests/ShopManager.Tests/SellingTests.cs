using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using PosCloud;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Network;
using ShopManager.Views;
using Xunit;
using static ShopManager.Tests.ProductTests;
using static ShopManager.Tests.TestSetup;

namespace ShopManager.Tests;

/// <summary>
/// Selling, paying, syncing, receipts, sales history and remote data, each from its window.
/// </summary>
public class SellingTests
{
    /// <summary>
    /// One shared client serves every post to the scan server and the cloud.
    /// </summary>
    private static readonly HttpClient Http = new();

    public SellingTests() => Reset();

    /// <summary>
    /// Takes a snapshot of the basket rows bound to the list at the moment of the call.
    /// </summary>
    private static List<SaleItem> Basket(SellingWindow window) => window.BasketList.Items.Cast<SaleItem>().ToList();

    private static void AddRow(SellingWindow window, string name)
    {
        // Finds the Add button whose row is bound to the product with the given name and raises
        // its click, the same as tapping it. The button has to be in the visual tree already.
        var button = window.ProductsList.GetVisualDescendants().OfType<Button>()
            .First(b => b.Content as string == "Add" && (b.DataContext as Product)?.Name == name);
        button.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>
    /// The settings an activated shop has, so the cloud takes its sales and queued barcodes.
    /// </summary>
    private static string LinkShop()
    {
        // Eight hex characters of a new GUID keep each shop id distinct, so cloud counts are not
        // mixed with those of earlier runs.
        string shop = "shop-" + Guid.NewGuid().ToString("N")[..8];
        Database.SetSetting("shop_uid", shop);
        Database.SetSetting("device_uid", "device-1");
        Database.SetSetting("api_token", "token-1");
        return shop;
    }

    private static Task<RemoteSalesSummary> CloudSummary(string shop) =>
        new RemoteQueryService().GetSalesSummaryAsync(shop, "device-1", "token-1");

    /// <summary>
    /// Counts the sales rows whose synced flag is still 0.
    /// </summary>
    private static long Unsynced() => (long)Sql("SELECT COUNT(*) FROM sales WHERE synced = 0")!;

    /// <summary>
    /// Exports the shown sales to the desktop and reads the PDF's text back.
    /// </summary>
    private static async Task<string> ExportedText(SalesHistoryWindow history)
    {
        // The desktop folder is emptied first so that exactly one SalesReport PDF exists after the
        // export, which lets Single find it.
        var desktop = Path.Combine(Home, "Desktop");
        if (Directory.Exists(desktop))
            Directory.Delete(desktop, true);
        Directory.CreateDirectory(desktop);
        Click(history, "Export PDF");
        string pdf = Directory.GetFiles(desktop, "SalesReport_*.pdf").Single();
        // With -layout, pdftotext keeps each table row on one line and writes the text to standard
        // output, ending each page with a form feed.
        var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{pdf}\" -") { RedirectStandardOutput = true })!;
        return await pdftotext.StandardOutput.ReadToEndAsync();
    }

    [AvaloniaFact]
    public void Products_ShowStockAndPrice_LowAndOutOfStockTinted()
    {
        Seed("Plenty", "1", stock: 10);
        Seed("Few", "2", stock: 3);
        Seed("None", "3", stock: 0);
        var window = Show(new SellingWindow());

        // Product rows are picked out as Borders bound to a Product with padding 6, keyed by name.
        // Stock 10 stays transparent, while stock 3 and stock 0 get two different tints.
        var rows = window.ProductsList.GetLogicalDescendants().OfType<Border>().Where(b => b.DataContext is Product && b.Padding == new Thickness(6))
            .ToDictionary(b => ((Product)b.DataContext!).Name, b => ((ISolidColorBrush)b.Background!).Color);
        Assert.Equal(Colors.Transparent, rows["Plenty"]);
        Assert.Equal(Color.Parse("#408B0000"), rows["Few"]);
        Assert.Equal(Color.Parse("#40808080"), rows["None"]);
        var texts = window.ProductsList.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("10", texts);
        // The default sell price of 115 is shown as 115.0.
        Assert.Contains("115.0", texts);
    }

    [AvaloniaFact]
    public void Basket_AddSearchQuantityRemoveAndCancel()
    {
        Seed("Tea", "11", sell: 2.5m);
        Seed("Coffee", "12", sell: 4m);
        var window = Show(new SellingWindow());
        // Adding Tea twice raises one line to quantity 2 instead of adding a second line: 2 × 2.50
        // = 5.00.
        AddRow(window, "Tea");
        AddRow(window, "Tea");
        Assert.Equal(2, Assert.Single(Basket(window)).Quantity);
        Assert.Equal("TOTAL: 5.00", window.TotalText.Text);

        Click(window, "Search Product");
        var search = Window<SearchWindow>();
        search.SearchBox.Text = "cof";
        Click(search, "Search");
        search.ResultsList.SelectedIndex = 0;
        Click(search, "Select");
        Assert.Equal(new[] { "Tea", "Coffee" }, Basket(window).Select(i => i.Name));

        // The last quantity box belongs to the Coffee row. Setting it to 3 gives 3 × 4.00 = 12.00,
        // and the total becomes 5 + 12 = 17.00 once the dispatcher jobs run the update.
        var quantity = window.BasketList.GetLogicalDescendants().OfType<TextBox>().Last();
        quantity.Text = "3";
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.Equal(12m, Basket(window)[1].Total);
        Assert.Equal("TOTAL: 17.00", window.TotalText.Text);

        // The first X removes the Tea line, leaving only Coffee's 12.00.
        Click(window.BasketList, "X");
        Assert.Equal("TOTAL: 12.00", window.TotalText.Text);
        Click(window, "Cancel Sale");
        Assert.Empty(Basket(window));
        Assert.Contains("Sale cancelled.", Messages());
    }

    [AvaloniaFact]
    public void DoubleClickAndDetails_EditProductAndKeepTheEdit()
    {
        SignInTests.CreateAdmin();
        Seed("Honey", "71", sell: 9m);
        var window = Show(new SellingWindow());
        window.ProductsList.SelectedIndex = 0;
        // Double-tapping a row opens the editor with no admin prompt, while the Details route goes
        // through Approve. Both edits show up in the selling list.
        DoubleTap(window.ProductsList);

        var editor = Window<EditProductWindow>();
        editor.SellPriceBox.Text = "9.50";
        Click(editor, "Save");
        Assert.Equal(9.5m, Database.GetProductByBarcode("71")!.SellPriceIncVat);
        Assert.Equal(9.5m, window.ProductsList.Items.Cast<Product>().Single().SellPriceIncVat);

        Click(window.ProductsList, "Details");
        var details = Window<ProductDetailsWindow>();
        Click(details, "✏️ Edit Product");
        Approve();
        editor = Window<EditProductWindow>();
        editor.SellPriceBox.Text = "10";
        Click(editor, "Save");
        Click(details, "Close");
        Assert.Equal(10m, window.ProductsList.Items.Cast<Product>().Single().SellPriceIncVat);
    }

    [AvaloniaFact]
    public async Task Barcodes_FromScanServerAndCloudQueue_FillBasket()
    {
        Seed("Milk", "5001");
        // Starting and stopping a listener on port 0 gets a free port from the OS, which the scan
        // server then binds.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new BarcodeServer();
        server.Start(port);
        // The BarcodeServer property is set through reflection so the selling window, opened next,
        // can find this server.
        typeof(Program).GetProperty(nameof(Program.BarcodeServer))!.SetValue(null, server);
        var window = Show(new SellingWindow());

        // The scan server starts listening in the background, so the first post may come too early.
        for (int i = 0; ; i++)
        {
            try
            {
                // The box is expected to show just 5001 and the product is found, so the trailing
                // CR LF in the posted value must be stripped.
                await Http.PostAsync($"http://127.0.0.1:{port}/scan", new FormUrlEncodedContent(new Dictionary<string, string> { ["barcode"] = "5001\r\n" }));
                break;
            }
            catch (HttpRequestException) when (i < 100)
            {
                await Task.Delay(50);
            }
        }
        await Until(() => Basket(window).Count == 1);
        Assert.Equal("5001", window.BarcodeBox.Text);

        // Barcodes queued in the cloud for the linked shop also reach the open window. A known one
        // adds to the existing line, and an unknown one shows a message.
        string shop = LinkShop();
        await Http.PostAsync($"{LicenseApi.Server}/app/barcode.php", new FormUrlEncodedContent(new Dictionary<string, string> { ["shop_uid"] = shop, ["barcode"] = "5001" }));
        await Until(() => Basket(window).Single().Quantity == 2);

        await Http.PostAsync($"{LicenseApi.Server}/app/barcode.php", new FormUrlEncodedContent(new Dictionary<string, string> { ["shop_uid"] = shop, ["barcode"] = "999" }));
        await Until(() => Messages().Contains("No product found for barcode:\n999"));
    }

    [AvaloniaFact]
    public async Task Pay_RecordsSalesLowersStockSyncsAndPrintsReceipt()
    {
        string shop = LinkShop();
        var printer = new PrinterStandIn(0);
        printer.Start();
        Database.SetSetting("printer_ip", "127.0.0.1");
        Database.SetSetting("printer_port", printer.Port.ToString());
        Database.SetSetting("VAT_RATE", "15");
        Seed("Juice", "21", stock: 10, sell: 23m);
        var window = Show(new SellingWindow());

        // Paying is refused while the basket is empty, and cancelling the payment window stores no
        // sale.
        Click(window, "Pay");
        Assert.Contains("Basket is empty.", Messages());

        AddRow(window, "Juice");
        AddRow(window, "Juice");
        Click(window, "Pay");
        var payment = Window<PaymentWindow>();
        // Two Juice at 23.00 make 46.00. Paying 40 is short, and paying 50 gives 4.00 change.
        Assert.Equal("TOTAL: 46.00", payment.TotalText.Text);
        Click(payment, "Cancel");
        Assert.Empty(Database.GetSalesToday());

        Click(window, "Pay");
        payment = Window<PaymentWindow>();
        payment.CashBox.Text = "lots";
        Click(payment, "Cash");
        Assert.Equal("Invalid amount", payment.ChangeText.Text);
        payment.CashBox.Text = "40";
        Click(payment, "Cash");
        Assert.Equal("Insufficient amount", payment.ChangeText.Text);
        Assert.True(payment.IsVisible);
        payment.CashBox.Text = "50";
        Click(payment, "Cash");
        Assert.Equal("Change: 4.00", payment.ChangeText.Text);

        // Completing the sale runs in the background. It stores one sale with VAT 46 − 46 / 1.15 =
        // 6.00, lowers stock from 10 to 8, syncs to the cloud and prints exactly one receipt.
        await Until(() => Messages().Contains("Sale completed."));
        Assert.Empty(Basket(window));
        var sale = Assert.Single(Database.GetSalesToday());
        Assert.Equal((2, 46m, 6m), (sale.Quantity, sale.TotalPrice, sale.VatAmount));
        Assert.Equal(8, Database.GetProductByBarcode("21")!.StockQuantity);
        Assert.Equal(0, Unsynced());
        Assert.Equal(1, (await CloudSummary(shop)).Transactions);
        Assert.Contains("Juice  2  46.00", Assert.Single(printer.Receipts));
        printer.Stop();
    }

    [AvaloniaFact]
    public async Task AutoSync_SendsUnsyncedSalesOnce()
    {
        string shop = LinkShop();
        var product = Seed("Cake", "31");
        Database.AddSale(product.Id, product.Name, 1, 10m, 0m);
        Database.AddSale(product.Id, product.Name, 2, 10m, 0m);
        // The second sale has its local_sale_uid cleared. Sync must still send it, and the later
        // SyncNowAsync must resend neither sale, which leaves 2 transactions worth 1 × 10 + 2 × 10
        // = 30.
        Sql("UPDATE sales SET local_sale_uid = NULL WHERE quantity = 2");

        new RemoteSyncService().StartAutoSync(TimeSpan.FromMinutes(5));
        await Until(() => Unsynced() == 0);
        await new RemoteSyncService().SyncNowAsync();

        var summary = await CloudSummary(shop);
        Assert.Equal((2, 30m), (summary.Transactions, summary.TotalSales));
    }

    [AvaloniaFact]
    public async Task RemoteData_NeedsLinkedShop_ThenFetchesSummary()
    {
        var main = Show(new MainWindow());
        Click(main, "📡 Remote Data");
        // Without the shop settings, the remote data window does not open and a message explains
        // why.
        Assert.Contains("Remote access is not configured on this device.", Messages());

        LinkShop();
        var product = Seed("Pie", "41");
        // One sale of 2 × 11.50 = 23.00. With 15 passed in, the expected VAT total is 23 − 23 /
        // 1.15 = 3.00.
        Database.AddSale(product.Id, product.Name, 2, 11.5m, 15m);
        await new RemoteSyncService().SyncNowAsync();

        Click(main, "📡 Remote Data");
        var remote = Window<RemoteDataWindow>();
        // Both dates are set to today so the range covers the sale just synced.
        remote.FromDatePicker.SelectedDate = DateTimeOffset.Now;
        remote.ToDatePicker.SelectedDate = DateTimeOffset.Now;
        Click(remote, "📡 Fetch Remote Data");
        await Until(() => remote.TransactionsText.Text == "Transactions: 1");
        Assert.Equal("Total Sales: 23.00", remote.TotalSalesText.Text);
        Assert.Equal("VAT Total: 3.00", remote.VatTotalText.Text);
    }

    [AvaloniaFact]
    public async Task SalesHistory_PeriodsAndExportOfTheShownList()
    {
        var product = Seed("Soup", "51");
        Database.AddSale(product.Id, product.Name, 1, 7m, 0m);
        // Moving the sale back one day puts it in Yesterday and the last seven days but not in
        // Today, which the period buttons then show.
        Sql("UPDATE sales SET sold_at = datetime(sold_at, '-1 days')");
        var history = Show(new SalesHistoryWindow());
        Assert.Equal("Last 7 Days Total: 7.00", history.TotalSalesText.Text);

        Click(history, "Today");
        Assert.Equal("No sales for Today.", history.TotalSalesText.Text);
        // Exporting an empty list is refused with a message.
        Click(history, "Export PDF");
        Assert.Contains("No sales available to export.", Messages());

        Click(history, "Yesterday");
        Assert.Equal("Yesterday Total: 7.00", history.TotalSalesText.Text);

        // The export follows the period currently shown, here Yesterday.
        string text = await ExportedText(history);
        Assert.Contains("Period: Yesterday", text);
        Assert.Contains("Soup", text);
        Assert.Contains("TOTAL SALES: 7.00", text);
    }

    [AvaloniaFact]
    public async Task SalesHistory_LongReportCarriesRowsOverPages()
    {
        var product = Seed("Bun", "61");
        // Sixty rows do not fit on one page. More than one form feed in the text means the PDF has
        // at least two pages, and every row still appears.
        for (int i = 0; i < 60; i++)
            Database.AddSale(product.Id, $"Bun {i:D2}", 1, 1m, 0m);
        var history = Show(new SalesHistoryWindow());

        string text = await ExportedText(history);
        Assert.True(text.Count(c => c == '\f') > 1);
        Assert.All(Enumerable.Range(0, 60), i => Assert.Contains($"Bun {i:D2}", text));
    }
}
