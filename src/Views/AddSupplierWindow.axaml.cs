using System;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace ShopManager.Views;

public partial class AddSupplierWindow : Window
{
    public string SupplierName => NameBox.Text?.Trim() ?? "";
    public string ContactName => ContactBox.Text?.Trim() ?? "";
    public string Phone => PhoneBox.Text?.Trim() ?? "";
    public string Email => EmailBox.Text?.Trim() ?? "";
    public string Address => AddressBox.Text?.Trim() ?? "";

    public AddSupplierWindow()
    {
        InitializeComponent();
    }

    private void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(SupplierName))
        {
            ErrorText.Text = "Supplier name is required.";
            ErrorText.IsVisible = true;
            return;
        }
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);
}