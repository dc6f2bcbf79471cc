using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;

namespace ShopManager.Views;

public partial class SuppliersWindow : Window
{
    public SuppliersWindow()
    {
        InitializeComponent();
        SuppliersList.ItemsSource = Database.GetSuppliers();
    }

    private async void AddSupplier_Click(object? sender, RoutedEventArgs e)
    {
        var dialog = new AddSupplierWindow();
        if (!await dialog.ShowDialog<bool>(this))
            return;

        Database.AddSupplier(dialog.SupplierName, dialog.ContactName, dialog.Phone, dialog.Email, dialog.Address);
        SuppliersList.ItemsSource = Database.GetSuppliers();
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();
}
