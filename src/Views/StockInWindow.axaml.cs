/*
 * Lists the products from the database, takes one selected product and a positive quantity, and
 * writes the raised stock back. The window closes with true after a save or false on cancel, and
 * bad input shows a message instead.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using System.Collections.Generic;

namespace ShopManager.Views;

public partial class StockInWindow : Window
{
    private List<Product> _products = new();

    public StockInWindow()
    {
        InitializeComponent();
        LoadProducts();
    }

    private void LoadProducts()
    {
        _products = Database.GetProducts();
        ProductsList.ItemsSource = _products;
    }

    private void AddStock_Click(object? sender, RoutedEventArgs e)
    {
        // Clears any earlier message so only the current failure shows.
        ErrorText.IsVisible = false;

        if (ProductsList.SelectedItem is not Product product)
        {
            ShowError("Please select a product.");
            return;
        }

        // Rejects text that is not a number, as well as zero and negatives.
        if (!int.TryParse(QuantityBox.Text, out int quantity) || quantity <= 0)
        {
            ShowError("Please enter a valid quantity.");
            return;
        }

        // The new total uses the StockQuantity loaded when the window opened: 5 in stock plus 3
        // writes 8.
        Database.UpdateStock(product.Id, product.StockQuantity + quantity);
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
