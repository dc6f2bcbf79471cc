/*
 * Lets the user edit seven business settings. The constructor fills each text box from the
 * Database settings store, and a missing setting shows as an empty box. Save validates every box,
 * writes the trimmed values back under the same keys and closes with true. Cancel closes with
 * false and writes nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;

namespace ShopManager.Views;

public partial class EditBusinessInfoWindow : Window
{
    public EditBusinessInfoWindow()
    {
        InitializeComponent();
        // This must follow InitializeComponent, which loads the layout that holds the named boxes
        // being filled.
        LoadData();
    }

    private void LoadData()
    {
        ShopNameBox.Text = Database.GetSetting("ShopName") ?? "";
        CompanyBox.Text = Database.GetSetting("Company") ?? "";
        VatBox.Text = Database.GetSetting("VAT") ?? "";
        BrnBox.Text = Database.GetSetting("BRN") ?? "";
        LicenseBox.Text = Database.GetSetting("License") ?? "";
        BusinessTypeBox.Text = Database.GetSetting("BusinessType") ?? "";
        AddressBox.Text = Database.GetSetting("Address") ?? "";
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first blank box, so only that box gets focus and
    /// one error dialog appears. Text that is only whitespace counts as blank.
    /// </summary>
    private bool ValidateInputs()
    {
        if (string.IsNullOrWhiteSpace(ShopNameBox.Text))
            return Fail(ShopNameBox);

        if (string.IsNullOrWhiteSpace(CompanyBox.Text))
            return Fail(CompanyBox);

        if (string.IsNullOrWhiteSpace(VatBox.Text))
            return Fail(VatBox);

        if (string.IsNullOrWhiteSpace(BrnBox.Text))
            return Fail(BrnBox);

        if (string.IsNullOrWhiteSpace(LicenseBox.Text))
            return Fail(LicenseBox);

        if (string.IsNullOrWhiteSpace(BusinessTypeBox.Text))
            return Fail(BusinessTypeBox);

        if (string.IsNullOrWhiteSpace(AddressBox.Text))
            return Fail(AddressBox);

        return true;
    }

    /// <summary>
    /// Always returns false, so a caller can write return Fail(box).
    /// </summary>
    private bool Fail(Control control)
    {
        control.Focus();
        ShowError("All fields are mandatory.");
        return false;
    }

    /// <summary>
    /// Because this is async void, the caller does not wait. Fail returns false at once while the
    /// modal dialog is still open over this window.
    /// </summary>
    private async void ShowError(string message)
    {
        var dialog = new Window
        {
            Width = 360,
            Height = 150,
            Title = "Validation error",
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            }
        };

        await dialog.ShowDialog(this);
    }

    private void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (!ValidateInputs())
            return;

        // Validation already rejected null and blank text, so Trim cannot fail here. Trimming
        // happens only on save.
        Database.SetSetting("ShopName", ShopNameBox.Text.Trim());
        Database.SetSetting("Company", CompanyBox.Text.Trim());
        Database.SetSetting("VAT", VatBox.Text.Trim());
        Database.SetSetting("BRN", BrnBox.Text.Trim());
        Database.SetSetting("License", LicenseBox.Text.Trim());
        Database.SetSetting("BusinessType", BusinessTypeBox.Text.Trim());
        Database.SetSetting("Address", AddressBox.Text.Trim());

        // The true result lets a caller awaiting this window tell a save from a cancel.
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }
}
