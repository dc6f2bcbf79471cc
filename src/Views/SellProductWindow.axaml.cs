/*
 * A dialog that checks a typed quantity against a product's stock, records the sale through
 * Database.AddSale and closes with true, leaving the quantity in QuantityToSell; Cancel closes
 * with false. Callers should use the product constructor, since the parameterless one leaves
 * _product null and every sale attempt then shows an error.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;

namespace ShopManager.Views;

public partial class SellProductWindow : Window
{
    private Product _product;

    public int QuantityToSell { get; private set; }

    public SellProductWindow()
    {
        InitializeComponent();
    }

    public SellProductWindow(Product product) : this()
    {
        _product = product;
        ProductNameText.Text = product.Name;
        AvailableStockText.Text = product.StockQuantity.ToString();
    }

    private void Sell_Click(object? sender, RoutedEventArgs e)
    {
        // Clears any error left over from an earlier attempt.
        ErrorText.IsVisible = false;

        if (_product == null)
        {
            ShowError("No product selected.");
            return;
        }

        if (!int.TryParse(QuantityBox.Text, out int quantity) || quantity <= 0)
        {
            ShowError("Enter a valid quantity.");
            return;
        }

        // With 5 in stock, a quantity of 5 passes and 6 is rejected.
        if (quantity > _product.StockQuantity)
        {
            ShowError("Not enough stock available.");
            return;
        }

        Database.AddSale(
            _product.Id,
            _product.Name,
            quantity,
            _product.SellPriceIncVat,
            _product.OutputVatRate);

        // Set only after the sale is recorded, so a caller seeing a true result can read it.
        QuantityToSell = quantity;
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.IsVisible = true;
    }
}
