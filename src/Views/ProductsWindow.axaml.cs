/*
 * Shows the product list from the database and lets the user open details, add, deactivate and
 * import products through modal dialogs. The constructor disables the add, import and delete
 * buttons for cashier users before the list loads. After each change the list is reloaded from
 * Database through RefreshProducts. Failed adds and missing selections are reported in a small
 * message window built by ShowInfo.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Security;
using System.Threading.Tasks;

namespace ShopManager.Views;

public partial class ProductsWindow : Window
{
    public ProductsWindow()
{
    InitializeComponent();
    // Runs before LoadProducts, so the cashier restrictions are in place before the list first
    // appears.
    ApplyRolePermissions();
    LoadProducts();
}

private void ApplyRolePermissions()
{
    if (Services.CurrentUser.User == null)
        return;

    // Lowercasing makes the match case-insensitive, so "Cashier" and "CASHIER" both count; any
    // other role keeps every button enabled.
    var role = Services.CurrentUser.User.Role.ToLower();

    if (role == "cashier")
    {
        NewProductButton.IsEnabled = false;
        ImportCsvButton.IsEnabled = false;
        DeleteProductButton.IsEnabled = false;
    }
}

    private void LoadProducts()
    {
        ProductsList.ItemsSource = Database.GetProducts();
    }


    private void RefreshProducts()
    {
        // Clearing ItemsSource first makes the list rebind even if GetProducts returns the same
        // collection object.
        ProductsList.ItemsSource = null;
        ProductsList.ItemsSource = Database.GetProducts();
    }

    private void ProductsList_DoubleTapped(object sender, RoutedEventArgs e)
    {
        if (ProductsList.SelectedItem is not Product product)
            return;

        var window = new ProductDetailsWindow(product);
        window.ShowDialog(this);
    }


    private async void NewProduct_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AddProductWindow();
        var result = await dialog.ShowDialog<bool>(this);

        if (!result)
            return;

        // A blank or whitespace-only barcode from the dialog is replaced by a generated one;
        // otherwise the entered value is kept as typed.
        var barcode = string.IsNullOrWhiteSpace(dialog.Barcode)
            ? Database.GenerateNextBarcode()
            : dialog.Barcode;

        var newProduct = new Product
        {
            Name = dialog.ProductName,
            StockQuantity = dialog.Stock,
            BuyPriceExVat = dialog.BuyPriceExVat,
            SellPriceIncVat = dialog.SellPriceIncVat,
            CategoryId = dialog.CategoryId,
            SupplierId = dialog.SupplierId,
            Barcode = barcode,
            ExpiryDate = dialog.ExpiryDate,
            IsVatExempt = dialog.IsVatExempt,
            IsActive = true,
            CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
        };

        // If AddProduct throws, the refresh is skipped and the exception message is shown, so the
        // list stays as it was.
        try
        {
            Database.AddProduct(newProduct);
            RefreshProducts();
        }
        catch (Exception ex)
        {
            await ShowInfo("Failed to add product:\n\n" + ex.Message);
        }
    }

    private async void DeleteProduct_Click(object sender, RoutedEventArgs e)
    {
        var selected = ProductsList.SelectedItem;

        if (selected is not Product product)
        {
            await ShowInfo("Please select a product first.");
            return;
        }

        // The admin check runs only after a product is selected, so the user is never prompted for
        // nothing.
        if (!await AdminService.RequireAdminAsync(this))
        {
            return;
        }

        Database.DeactivateProduct(product.Id);

        RefreshProducts();
    }


    private async Task ShowInfo(string message)
    {
        var dialog = new Window
        {
            Width = 360,
            Height = 170,
            Title = "Information",
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };

        await dialog.ShowDialog(this);
    }


    private async void ImportCsv_Click(object sender, RoutedEventArgs e)
    {
        var importWindow = new ImportProductsWindow();
        await importWindow.ShowDialog(this);
        // Refreshes whether or not the import window changed anything.
        RefreshProducts();
    }

}
