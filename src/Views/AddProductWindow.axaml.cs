using System.Globalization;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;

namespace ShopManager.Views;

/// <summary>
/// The product form. Its values are read by the caller after it closes with true.
/// </summary>
public partial class AddProductWindow : Window
{
    public string ProductName { get; private set; } = "";
    public string Barcode { get; private set; } = "";
    public int Stock { get; private set; }
    public decimal BuyPriceExVat { get; private set; }
    public decimal SellPriceIncVat { get; private set; }
    public int CategoryId { get; private set; }
    public int? SupplierId { get; private set; }
    public string ExpiryDate { get; private set; } = "";
    public bool IsVatExempt { get; private set; }

    public AddProductWindow()
    {
        InitializeComponent();
        CategoryBox.ItemsSource = Database.GetCategories();
        SupplierBox.ItemsSource = Database.GetSuppliers();
    }

    private void Save_Click(object? sender, RoutedEventArgs e)
    {
        ErrorText.IsVisible = false;
        var expiry = (ExpiryDateBox.Text ?? "").Trim();

        // Checks stop at the first failure. Prices use a dot as the decimal separator, as the CSV
        // import reads them.
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            ShowError("Product name is required.");
            return;
        }
        if (!int.TryParse(StockBox.Text, out var stock) || stock < 0)
        {
            ShowError("Stock must be a whole number of 0 or more.");
            return;
        }
        if (!decimal.TryParse(BuyPriceBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var buy) || buy < 0 ||
            !decimal.TryParse(SellPriceBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var sell) || sell < 0)
        {
            ShowError("Please enter valid prices.");
            return;
        }
        if (CategoryBox.SelectedItem is not Category category)
        {
            ShowError("Please select a category.");
            return;
        }
        if (expiry != "" && !DateTime.TryParseExact(expiry, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            ShowError("Expiry date must be yyyy-MM-dd.");
            return;
        }

        ProductName = NameBox.Text.Trim();
        Barcode = (BarcodeBox.Text ?? "").Trim();
        Stock = stock;
        BuyPriceExVat = buy;
        SellPriceIncVat = sell;
        CategoryId = category.Id;
        SupplierId = (SupplierBox.SelectedItem as Supplier)?.Id;
        ExpiryDate = expiry;
        IsVatExempt = VatExemptBox.IsChecked == true;
        Close(true);
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.IsVisible = true;
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);
}
