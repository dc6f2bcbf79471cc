/*
 * Shows one product's stored fields, derived VAT and profit figures and its last stock-in record,
 * and lets permitted users edit, deactivate or print a barcode label for it. The constructor fills
 * the view and disables the edit, delete and print buttons when the current user's role is
 * "cashier". Edit and delete each pass an admin check first; edit saves the dialog's product,
 * replaces the field and reloads the view. Delete asks for confirmation, deactivates the product
 * and closes the window. Printing writes a small PDF label under the user profile, opens it
 * through the shell and reports the folder.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using System.Globalization;
using System;
using ShopManager.Security;

using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Avalonia.Media;
using System.Diagnostics;


namespace ShopManager.Views;

public partial class ProductDetailsWindow : Window
{
    /// <summary>
    /// Holds the product on display; it is replaced after a successful edit, so later delete and
    /// print actions use the edited values.
    /// </summary>
    private Product? _product;

    public ProductDetailsWindow(Product product)
    {
        InitializeComponent();
        _product = product;
        LoadProduct(_product);
        // The role comparison is exact and case-sensitive; with no current user or a different
        // role the buttons stay enabled, and the handlers still run their own admin check.
        if(Services.CurrentUser.User?.Role=="cashier")
        {
            EditProductButton.IsEnabled=false;
            DeleteProductButton.IsEnabled=false;
            PrintBarcodeButton.IsEnabled=false;

        }

    }

    private void LoadProduct(Product product)
    {
        NameBox.Text = product.Name;
        BarcodeBox.Text = product.Barcode ?? "";
        StockBox.Text = product.StockQuantity.ToString();

        CategoryBox.Text = Database.GetCategoryName(product.CategoryId);
        SupplierBox.Text = product.SupplierId.HasValue
            ? Database.GetSupplierName(product.SupplierId.Value)
            : "-";
         if (string.IsNullOrWhiteSpace(product.ExpiryDate))
           ExpiryDateBox.Text = "-";
         else
            ExpiryDateBox.Text = product.ExpiryDate;
        BuyPriceBox.Text =
            product.BuyPriceExVat.ToString("0.00");

        // Calculate SELL EX VAT
        decimal vatRate = GetVatRate(product.IsVatExempt);

        // The sell price is stored including VAT, so the ex-VAT price is derived from it: 115.00
        // at a 15 percent rate gives 115 / 1.15 = 100.00.
        decimal sellPriceExVat =
            vatRate == 0
            ? product.SellPriceIncVat
            : product.SellPriceIncVat / (1 + (vatRate / 100));

        SellPriceExVatBox.Text =
            sellPriceExVat.ToString("0.00");

        SellPriceIncVatBox.Text =
            product.SellPriceIncVat.ToString("0.00");

        // VAT
        decimal inputVat =
            product.IsVatExempt
            ? 0
            : product.BuyPriceExVat * vatRate / 100;

        // Output VAT is the VAT part of the sell price, 115.00 - 100.00 = 15.00 in the example;
        // exempt products show zero.
        decimal outputVat =
            product.IsVatExempt
            ? 0
            : product.SellPriceIncVat - sellPriceExVat;

        // Payable is output minus input VAT: a buy price of 80.00 at 15 percent gives input 12.00,
        // so 15.00 - 12.00 = 3.00; it goes negative when input VAT exceeds output VAT.
        decimal vatPayable =
            outputVat - inputVat;

        InputVatBox.Text =
            inputVat.ToString("0.00");

        OutputVatBox.Text =
            outputVat.ToString("0.00");

        VatPayableBox.Text =
            vatPayable.ToString("0.00");

        // Both prices are ex VAT, so the example gives 100.00 - 80.00 = 20.00 per unit.
        decimal profitPerUnit = sellPriceExVat - product.BuyPriceExVat;

        ProfitBox.Text = profitPerUnit.ToString("0.00");

        // A product that has no stock-in record yet gets a dash in both fields.
        var lastStock =
            Database.GetLastStockIn(product.Id);

        if (lastStock.HasValue)
        {
            LastStockInQtyText.Text =
                lastStock.Value.Quantity.ToString();

            LastStockInDateText.Text =
                lastStock.Value.StockInDate;
        }
        else
        {
            LastStockInQtyText.Text = "-";
            LastStockInDateText.Text = "-";
        }
    }

    /// <summary>
    /// Returns the VAT percentage: exempt products get 0 without reading settings, while others
    /// read the VAT_RATE setting, and a missing or unparsable value also yields 0, which makes the
    /// ex-VAT price equal the inc-VAT price and all VAT figures zero.
    /// </summary>
    private decimal GetVatRate(bool isVatExempt)
    {
        if (isVatExempt)
            return 0;

        var vatText = Database.GetSetting("VAT_RATE");

        // Invariant culture means a dot is read as the decimal separator whatever the machine's
        // locale, so "15.5" gives 15.5.
        if (!decimal.TryParse(
            vatText,
            NumberStyles.Any,
            CultureInfo.InvariantCulture,
            out decimal vatRate))
        {
            return 0;
        }

        return vatRate;
    }
    private async void Edit_Click(object? sender, RoutedEventArgs e)
    {

        // Returns early when the admin check fails, so no editor opens.
        if (!await AdminService.RequireAdminAsync(this)) return;   

        var editor = new EditProductWindow(_product);

        // A false result, such as a cancelled dialog, leaves both the database and the view
        // unchanged.
        var result = await editor.ShowDialog<bool>(this);

        if (!result)
            return;

        // The edit is saved first, then the field and the view are switched to it so they show
        // what was stored.
        Database.UpdateProduct(editor.EditedProduct);

        _product = editor.EditedProduct;

        LoadProduct(_product);
    }
    private async void Delete_Click(
        object? sender,
        RoutedEventArgs e)
    {
        if (!await AdminService.RequireAdminAsync(this)) return;
        // CONFIRM POPUP

        bool confirmed = false;

        // The confirmation dialog is built in code; only the Delete button sets the flag, so
        // closing it any other way counts as cancelling.
        var confirmWindow = new Window
        {
            Width = 360,
            Height = 180,
            Title = "Confirm Delete",
            WindowStartupLocation =
                WindowStartupLocation.CenterOwner
        };

        var text = new TextBlock
        {
            Text =
                "Are you sure you want to delete this product?\n\n" +
                "The product will be deactivated but all history will be kept.",
            Margin = new Avalonia.Thickness(10),
            TextWrapping = Avalonia.Media.TextWrapping.Wrap
        };

        var noButton = new Button
        {
            Content = "Cancel"
        };

        var yesButton = new Button
        {
            Content = "Delete",
            Foreground = Avalonia.Media.Brushes.DarkRed
        };

        noButton.Click += (_, _) =>
        {
            confirmWindow.Close(false);
        };

        yesButton.Click += (_, _) =>
        {
            // The flag is set before closing because the code after ShowDialog reads it, not the
            // dialog's result value.
            confirmed = true;

            confirmWindow.Close(true);
        };

        var bottom =
            new StackPanel
            {
                Orientation =
                    Avalonia.Layout.Orientation.Horizontal,
                HorizontalAlignment =
                    Avalonia.Layout.HorizontalAlignment.Right,
                Margin = new Avalonia.Thickness(10),
                Spacing = 10
            };

        bottom.Children.Add(noButton);
        bottom.Children.Add(yesButton);

        confirmWindow.Content =
            new StackPanel
            {
                Children =
        {
            text,
            bottom
        }
            };

        // Waits here until the confirmation window is closed.
        await confirmWindow.ShowDialog(this);

        if (!confirmed)
            return;

        // The product is deactivated by id rather than removed, and the window closes afterwards.
        Database.DeactivateProduct(_product!.Id);

        Close();
    }
    private void Close_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
    private async void PrintBarcode_Click(
        object? sender,
        RoutedEventArgs e)
    {
        //Check
        if (_product == null ||
                string.IsNullOrWhiteSpace(_product.Barcode))
                    return;
                // The check above ensures this barcode is neither null nor blank.
                string barcodeValue =
                _product.Barcode;

            var barcodeImage =
                ShopManager.Utils.BarcodeGenerator.GenerateCode128Png(barcodeValue);
        
            
        // Save PDF locally
            string folder =
            Path.Combine(
            Environment.GetFolderPath(
                    Environment.SpecialFolder.UserProfile),
                    "barcode_prints");

            // Creates the barcode_prints folder in the user profile on first use.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The name joins product name and barcode, and invalid file-name characters become
            // underscores, so "Milk/1L" with barcode 123 gives "Milk_1L_123.pdf".
            string fileName =
                _product.Name + "_" + barcodeValue + ".pdf";

            foreach (char invalid in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(invalid, '_');

            string path =
                Path.Combine(
                    folder,
                    fileName);
            //write pdf
            Document
                .Create(container =>
                {
                    container.Page(page =>
                    {
                        // QuestPDF's default unit is points, so this is a narrow 226 by 400 point
                        // label page.
                        page.Size(226, 400);

                        page.Margin(10);

                        page.Content().Column(col =>
                        {
                            col.Spacing(5);

                            col.Item().Text(_product.Name)
                                .Bold()
                                .FontSize(12)
                                .AlignCenter();

                            col.Item().Image(barcodeImage);

                            col.Item().Text(barcodeValue)
                                .FontSize(10)
                                .AlignCenter();

                            // The label shows the VAT-inclusive price with an "Rs" prefix and two
                            // decimals.
                            col.Item().Text(
                                    $"Rs {_product.SellPriceIncVat:0.00}")
                                .Bold()
                                .FontSize(14)
                                .AlignCenter();
                        });
                    });
                })
                .GeneratePdf(path);
      
            // OPEN PDF AUTOMATICALLY
            Process.Start(
                new
                ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true
                });

            // After the shell opens the PDF in the default viewer, a modal message tells the user
            // which folder holds the file.
            Window messageWindow =
                new Window
                {
                    Width = 420,
                    Height = 220,
                    Title = "Barcode Ready",
                    WindowStartupLocation =
                        WindowStartupLocation.CenterOwner
                };

            messageWindow.Content =
                new TextBlock
                {
                    Text =
                        $"Barcode generated successfully.\n\n" +
                        $"Saved to:\n{folder}\n\n" +
                        $"You can print it using your PDF viewer.",

                    Margin = new Avalonia.Thickness(15),
                    TextWrapping =
                        Avalonia.Media.TextWrapping.Wrap
                };

            await messageWindow.ShowDialog(this);
    }
}
