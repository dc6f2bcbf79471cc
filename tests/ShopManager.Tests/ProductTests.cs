/*
 * Drives the product screens through Avalonia's headless platform: it clicks buttons by caption
 * and fills text boxes, then checks both the controls and the database. The constructor runs Reset
 * before each test. Seed, DoubleTap and Approve are static helpers that other test classes reuse,
 * so changing their defaults changes those tests too. Seed writes straight to the database, while
 * windows opened by the code under test are reached through Window, and the text the user was
 * shown is checked through Messages.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using QuestPDF.Fluent;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Reports;
using ShopManager.Views;
using Xunit;
using static ShopManager.Tests.TestSetup;

namespace ShopManager.Tests;

/// <summary>
/// Products, import, search, categories, suppliers and stock, each from its window.
/// </summary>
public class ProductTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one and every test
    /// starts from the state it sets up itself.
    /// </summary>
    public ProductTests() => Reset();

    /// <summary>
    /// Every seeded product goes into the General category, created on first use, and is active
    /// with no expiry. The defaults give stock 10, buy 80 ex VAT and sell 115 inc VAT, and the VAT
    /// figures in the details test rely on them.
    /// </summary>
    public static Product Seed(string name, string barcode, int stock = 10, decimal buy = 80m, decimal sell = 115m, int? supplierId = null)
    {
        Database.AddProduct(new Product
        {
            Name = name, Barcode = barcode, StockQuantity = stock, BuyPriceExVat = buy, SellPriceIncVat = sell,
            CategoryId = Database.GetOrCreateCategory("General"), SupplierId = supplierId, ExpiryDate = "",
            IsActive = true, CreatedAt = "2026-01-01 00:00:00"
        });
        // The product is read back by barcode so the returned object carries the Id the database
        // assigned, which later calls such as UpdateStock need. Barcodes passed in must therefore
        // be unique within a test.
        return Database.GetProductByBarcode(barcode)!;
    }

    /// <summary>
    /// Raises the double-tap routed event directly on the control with a null source argument,
    /// standing in for a real double click on the list.
    /// </summary>
    public static void DoubleTap(Control control) =>
        control.RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null!));

    /// <summary>
    /// Fills and confirms the admin password prompt that the last action opened. The default
    /// matches the password CreateAdmin sets.
    /// </summary>
    public static void Approve(string password = "secret1")
    {
        var admin = Window<AdminLoginWindow>();
        admin.PasswordBox.Text = password;
        Click(admin, "OK");
    }

    [AvaloniaFact]
    public void NewProduct_RefusesBadInput_GeneratesBlankBarcode()
    {
        var products = Show(new ProductsWindow());
        // Validation stops at the first failing check, in this order: stock, then prices, then
        // expiry date. Each failure keeps the form open with its own message.
        Click(products, "➕ New Product");
        var form = Window<AddProductWindow>();
        form.NameBox.Text = "Milk";
        form.StockBox.Text = "-1";
        Click(form, "Save");
        Assert.Equal("Stock must be a whole number of 0 or more.", form.ErrorText.Text);

        form.StockBox.Text = "12";
        form.BuyPriceBox.Text = "20";
        form.SellPriceBox.Text = "abc";
        Click(form, "Save");
        Assert.Equal("Please enter valid prices.", form.ErrorText.Text);

        form.SellPriceBox.Text = "28.75";
        form.CategoryBox.SelectedIndex = 0;
        // February 30 has the yyyy-MM-dd shape but is not a real day, so it is refused; 2027-02-28
        // then passes.
        form.ExpiryDateBox.Text = "2027-02-30";
        Click(form, "Save");
        Assert.Equal("Expiry date must be yyyy-MM-dd.", form.ErrorText.Text);

        form.ExpiryDateBox.Text = "2027-02-28";
        Click(form, "Save");

        // The barcode box is never filled, so the saved product gets a generated barcode that
        // starts with SM.
        var milk = Assert.Single(products.ProductsList.Items.Cast<Product>());
        Assert.Equal(("Milk", 12, 28.75m, "2027-02-28"), (milk.Name, milk.StockQuantity, milk.SellPriceIncVat, milk.ExpiryDate));
        Assert.StartsWith("SM", milk.Barcode);
    }

    [AvaloniaFact]
    public void Details_ShowVatFiguresStockInSupplierAndExpiry()
    {
        // With VAT at 15 and the seeded prices: sell ex VAT is 115 / 1.15 = 100.00, input VAT is
        // 80 × 0.15 = 12.00, output VAT is 115 − 100 = 15.00, payable is 15 − 12 = 3.00, and
        // profit is 100 − 80 = 20.00.
        Database.SetSetting("VAT_RATE", "15");
        int supplier = Database.AddSupplier("Dairy Ltd", "", "", "", "");
        var product = Seed("Cheese", "111", supplierId: supplier);
        // Raising stock from the seeded 10 to 25 is expected to show a last stock-in quantity of
        // 15, the difference. The empty expiry shows as a dash.
        Database.UpdateStock(product.Id, 25);

        var products = Show(new ProductsWindow());
        products.ProductsList.SelectedIndex = 0;
        DoubleTap(products.ProductsList);
        var details = Window<ProductDetailsWindow>();

        Assert.Equal("100.00", details.SellPriceExVatBox.Text);
        Assert.Equal("12.00", details.InputVatBox.Text);
        Assert.Equal("15.00", details.OutputVatBox.Text);
        Assert.Equal("3.00", details.VatPayableBox.Text);
        Assert.Equal("20.00", details.ProfitBox.Text);
        Assert.Equal("15", details.LastStockInQtyText.Text);
        Assert.Equal("Dairy Ltd", details.SupplierBox.Text);
        Assert.Equal("-", details.ExpiryDateBox.Text);
    }

    [AvaloniaFact]
    public void Details_EditAndDelete_AskAdminPassword()
    {
        SignInTests.CreateAdmin();
        var product = Seed("Bread", "222");
        var details = Show(new ProductDetailsWindow(product));

        // A wrong password keeps the prompt open with its error shown, so the second Approve
        // answers that same prompt before the editor opens.
        Click(details, "✏️ Edit Product");
        Approve("wrong");
        Assert.True(Window<AdminLoginWindow>().ErrorText.IsVisible);
        Approve();
        var editor = Window<EditProductWindow>();
        Assert.Equal("Bread", editor.NameBox.Text);
        editor.NameBox.Text = "Brown Bread";
        Click(editor, "Save");
        Assert.Equal("Brown Bread", details.NameBox.Text);
        Assert.Equal("Brown Bread", Database.GetProductByBarcode("222")!.Name);

        // Deleting needs the admin password and then a confirmation, found as the newest desktop
        // window. Only after both does the row go and the details window hide.
        Click(details, "🗑 Delete Product");
        Approve();
        Click(Desktop.Windows.Last(), "Delete");
        Assert.False(details.IsVisible);
        Assert.Null(Database.GetProductByBarcode("222"));
        Assert.Empty(Database.GetProducts());
    }

    [AvaloniaFact]
    public async Task PrintBarcode_WritesLabelPdfAndOpensIt()
    {
        // A fake xdg-open script, made executable and put at the front of PATH, writes the path it
        // was given into opened.txt. This lets the test check that the label PDF is handed to the
        // desktop opener.
        var bin = Directory.CreateDirectory(Path.Combine(Home, "bin")).FullName;
        File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"$HOME/opened.txt\"\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));

        var details = Show(new ProductDetailsWindow(Seed("Tea", "333")));
        Click(details, "🖨 Print Barcode");

        // The label is saved under barcode_prints as name_barcode.pdf. Opening it happens in the
        // background, hence the wait on opened.txt.
        string pdf = Path.Combine(Home, "barcode_prints", "Tea_333.pdf");
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        Assert.Contains(Messages(), m => m.StartsWith("Barcode generated successfully."));
        await Until(() => File.Exists(Path.Combine(Home, "opened.txt")));
        Assert.Equal(pdf, File.ReadAllText(Path.Combine(Home, "opened.txt")).Trim());
    }

    [AvaloniaFact]
    public void LabelPdf_RendersBarcodeLabel()
    {
        string path = Path.Combine(Home, "label.pdf");
        // Renders the label document on its own, with no window, and checks that QuestPDF writes a
        // PDF for a seeded product.
        new ProductBarcodeLabelPdf(Seed("Jam", "444")).GeneratePdf(path);
        Assert.StartsWith("%PDF", File.ReadAllText(path));
    }

    [AvaloniaFact]
    public void Cashier_CannotChangeProducts()
    {
        // A cashier session is expected to disable every button that creates, imports, deletes,
        // edits or prints products.
        Security.UserSession.Login(5, "Cara", "cashier");
        var products = Show(new ProductsWindow());
        Assert.False(products.NewProductButton.IsEnabled || products.ImportCsvButton.IsEnabled || products.DeleteProductButton.IsEnabled);
        var details = Show(new ProductDetailsWindow(Seed("Salt", "555")));
        Assert.False(details.EditProductButton.IsEnabled || details.DeleteProductButton.IsEnabled || details.PrintBarcodeButton.IsEnabled);
    }

    [AvaloniaFact]
    public async Task ImportCsv_PreviewsColumns_ImportsGoodRowsSkipsBad()
    {
        // Six data rows follow the header. Rice has no barcode and Water has no expiry field, and
        // both import. The last four each break one rule (no name, non-numeric buy price, negative
        // stock, expiry not in yyyy-MM-dd), so the result is 2 imported and 4 skipped.
        string csv = Path.Combine(Home, "products.csv");
        File.WriteAllLines(csv, new[]
        {
            "Name,Barcode,Category,Supplier,Buy,Sell,Stock,VatExempt,Expiry",
            "Rice,,Grocery,ACME,40.5,55,20,0,2027-05-01",
            "Water,900,Drinks,,10,15,30,1",
            ",901,Grocery,,1,2,3,0",
            "Oil,902,Grocery,,x,2,3,0",
            "Flour,903,Grocery,,1,2,-3,0",
            "Eggs,904,Grocery,,1,2,3,0,01/05/2027"
        });
        // Every open-file dialog now returns this CSV path, so Choose CSV File loads it without a
        // real dialog.
        PickedFile.Use(csv);

        var products = Show(new ProductsWindow());
        Click(products, "📥 Import CSV");
        var import = Window<ImportProductsWindow>();
        Click(import, "📂 Choose CSV File");
        // Loading runs asynchronously. The Import button enables only once the preview is filled,
        // with one column per header and one row per data line.
        await Until(() => import.ImportButton.IsEnabled);
        Assert.Equal(new object[] { "Name", "Barcode", "Category", "Supplier", "Buy", "Sell", "Stock", "VatExempt", "Expiry" },
            import.PreviewGrid.Columns.Select(c => c.Header));
        Assert.Equal(6, import.PreviewGrid.ItemsSource!.Cast<object>().Count());

        Click(import, "Import");
        Assert.Contains("Import finished.\n\nImported: 2\nSkipped: 4", Messages());
        // Closing the result message and running the pending dispatcher jobs lets the products
        // window reload its list before it is checked.
        Desktop.Windows.Last().Close();
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.Equal(new[] { "Rice", "Water" }, products.ProductsList.Items.Cast<Product>().Select(p => p.Name));
        var rice = Database.GetProducts().Single(p => p.Name == "Rice");
        Assert.Equal(("Grocery", "ACME", "2027-05-01"), (Database.GetCategoryName(rice.CategoryId), Database.GetSupplierName(rice.SupplierId!.Value), rice.ExpiryDate));
        // Rice's blank barcode is replaced by a generated SM code. Its Grocery category and ACME
        // supplier did not exist before, so the import created them by name.
        Assert.StartsWith("SM", rice.Barcode);
        Assert.True(Database.GetProductByBarcode("900")!.IsVatExempt);
    }

    [AvaloniaFact]
    public void Search_FindsByPartOfName_WithPriceAndStock()
    {
        // Search matches part of the name regardless of case, so juice finds Apple Juice but not
        // Bananas. The result row shows name, sell price and stock, in that order.
        Seed("Apple Juice", "601", stock: 7, sell: 2.5m);
        Seed("Bananas", "602");
        var search = Show(new SearchWindow());
        search.SearchBox.Text = "juice";
        Click(search, "Search");

        var texts = search.ResultsList.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Equal(new[] { "Apple Juice", "2.5", "7" }, texts);
    }

    [AvaloniaFact]
    public void Categories_AddDuplicateAndDeleteRules()
    {
        var window = Show(new CategoriesWindow());
        int count = window.CategoriesList.ItemCount;
        // Blank input adds nothing, since only Toys raises the count by one. The lower-case
        // duplicate is refused, and deleting with no selection asks for one.
        window.NewCategoryBox.Text = "  ";
        Click(window, "Add");
        window.NewCategoryBox.Text = "Toys";
        Click(window, "Add");
        Assert.Equal(count + 1, window.CategoriesList.ItemCount);

        window.NewCategoryBox.Text = "toys";
        Click(window, "Add");
        Assert.Contains("The category \"toys\" already exists.", Messages());

        Click(window, "Delete Category");
        Assert.Contains("Please select a category.", Messages());

        // Soap is seeded into General, which blocks deleting that category; the unused Toys is
        // then removed and the count returns to where it began.
        Seed("Soap", "701");
        window.CategoriesList.SelectedItem = window.CategoriesList.Items.Cast<Category>().Single(c => c.Name == "General");
        Click(window, "Delete Category");
        Assert.Contains("This category cannot be deleted because products are using it.", Messages());

        window.CategoriesList.SelectedItem = window.CategoriesList.Items.Cast<Category>().Single(c => c.Name == "Toys");
        Click(window, "Delete Category");
        Assert.DoesNotContain(Database.GetCategories(), c => c.Name == "Toys");
        Assert.Equal(count, window.CategoriesList.ItemCount);
    }

    [AvaloniaFact]
    public void Suppliers_AddRequiresName_ThenListed()
    {
        var window = Show(new SuppliersWindow());
        Click(window, "Add Supplier");
        var add = Window<AddSupplierWindow>();
        // Saving with no name is refused, and a name and phone are enough for the supplier to be
        // listed.
        Click(add, "Save");
        Assert.Equal("Supplier name is required.", add.ErrorText.Text);

        add.NameBox.Text = "Fresh Farms";
        add.PhoneBox.Text = "5555";
        Click(add, "Save");
        var supplier = Assert.Single(window.SuppliersList.Items.Cast<Supplier>());
        Assert.Equal(("Fresh Farms", "5555"), (supplier.Name, supplier.Phone));
    }

    [AvaloniaFact]
    public void StockIn_ChecksInput_RaisesStockAndRecordsStockIn()
    {
        // No selection and a zero quantity are both refused. Adding 5 to the seeded 12 gives 17,
        // and the stock-in record keeps the 5.
        var product = Seed("Rice", "801", stock: 12);
        var window = Show(new StockInWindow());
        Click(window, "Add Stock");
        Assert.Equal("Please select a product.", window.ErrorText.Text);

        window.ProductsList.SelectedIndex = 0;
        window.QuantityBox.Text = "0";
        Click(window, "Add Stock");
        Assert.Equal("Please enter a valid quantity.", window.ErrorText.Text);

        window.QuantityBox.Text = "5";
        Click(window, "Add Stock");
        Assert.Equal(17, Database.GetProductByBarcode("801")!.StockQuantity);
        Assert.Equal(5, Database.GetLastStockIn(product.Id)!.Value.Quantity);
    }
}
