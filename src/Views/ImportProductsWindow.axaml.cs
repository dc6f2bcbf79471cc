/*
 * Lets the user pick a CSV file, previews up to its first 100 data rows in a grid, and then
 * imports every data row as a new active product. ChooseFile_Click loads the preview, and only
 * when that succeeds does it store the path in _currentCsvPath and enable the import button.
 * Import_Click rereads that file from disk and maps columns by position, not by header name. Each
 * bad row is counted, logged to the console and skipped without stopping the rest, and a modal
 * summary is shown before the window closes with a true result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using ShopManager.Data;
using ShopManager.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ShopManager.Views;

public partial class ImportProductsWindow : Window
{
    /// <summary>
    /// Path of the file whose preview loaded without error; it is null until then or after a failed
    /// load, and Import_Click checks it again.
    /// </summary>
    private string? _currentCsvPath;

    public ImportProductsWindow()
    {
        InitializeComponent();
    }

    private async void ChooseFile_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Select CSV file",
            AllowMultiple = false
        };

        dialog.Filters.Add(new FileDialogFilter
        {
            Name = "CSV files",
            Extensions = new List<string> { "csv" }
        });

        // ShowAsync yields the chosen paths, or null or an empty array when the user cancels, in
        // which case nothing changes.
        var result = await dialog.ShowAsync(this);

        if (result == null || result.Length == 0)
            return;

        var path = result[0];

        // Shown before loading so the user sees which file was picked; it is replaced by the error
        // text if loading fails.
        FilePathText.Text = path;

        try
        {
            LoadPreview(path);
            // Set only after LoadPreview returns, so a file that failed to preview can never be
            // imported.
            _currentCsvPath = path;
            ImportButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            FilePathText.Text = "Failed to load CSV: " + ex.Message;
            ImportButton.IsEnabled = false;
            _currentCsvPath = null;
        }
    }

    /// <summary>
    /// Builds a DataTable whose columns come from the header line and fills it with at most 100
    /// following lines, each split on plain commas; it throws when the file has no lines, which the
    /// caller turns into an error message.
    /// </summary>
    private void LoadPreview(string filePath)
    {
        var lines = File.ReadAllLines(filePath);
        if (lines.Length == 0)
            throw new Exception("CSV file is empty.");

        var headers = lines[0].Split(',');

        var table = new DataTable();
        PreviewGrid.Columns.Clear();
        // Inside this loop table.Columns.Count is read before the matching table.Columns.Add, so
        // each binding index equals the new column's position: for headers "Name,Price" the grid
        // columns bind ItemArray[0] and ItemArray[1].
        foreach (var header in headers)
        {
            // Each grid column shows its cell of the row, under the CSV header's name.
            PreviewGrid.Columns.Add(new DataGridTextColumn { Header = header.Trim(), Binding = new Avalonia.Data.Binding($"Row.ItemArray[{table.Columns.Count}]") });
            table.Columns.Add(header.Trim());
        }

        var previewLines = lines.Skip(1).Take(100);

        foreach (var line in previewLines)
        {
            var cells = line.Split(',');
            var row = table.NewRow();

            // Cells past the header count are dropped and missing trailing cells stay empty, so
            // short or long lines still fit the table.
            for (var i = 0; i < headers.Length && i < cells.Length; i++)
                row[i] = cells[i];

            table.Rows.Add(row);
        }

        PreviewGrid.ItemsSource = table.DefaultView;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Reads the whole file again and processes every line after the header, so the import is not
    /// limited to the 100 previewed rows.
    /// </summary>
    private async void Import_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_currentCsvPath) || !File.Exists(_currentCsvPath))
        {
            await ShowInfo("No CSV file selected.");
            return;
        }

        int imported = 0;
        int skipped = 0;

        var lines = File.ReadAllLines(_currentCsvPath);

        // A file holding only the header line is reported as empty too.
        if (lines.Length < 2)
        {
            await ShowInfo("CSV file is empty.");
            return;
        }

        // Starts at 1 to skip the header line; blank lines are passed over without counting as
        // skipped rows.
        for (int rowIndex = 1; rowIndex < lines.Length; rowIndex++)
        {
            var line = lines[rowIndex];
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var cells = line.Split(',');

            try
            {
                // A line with fewer than eight cells throws IndexOutOfRangeException here, which
                // the catch below counts as a skipped row; the ninth cell, the expiry date, is
                // optional.
                var name = cells[0].Trim();
                var barcode = cells[1].Trim();
                var categoryName = cells[2].Trim();
                var supplierCode = cells[3].Trim();
                var buyPriceText = cells[4].Trim();
                var sellPriceText = cells[5].Trim();
                var stockText = cells[6].Trim();
                var vatExemptText = cells[7].Trim();
                var expiryDateText = cells.Length > 8 ? cells[8].Trim() : "";

                if (string.IsNullOrWhiteSpace(name))
                    throw new Exception("Missing product name");

                // Prices parse with the invariant culture, so the decimal separator is a dot;
                // negative prices are not rejected here, unlike stock.
                if (!decimal.TryParse(buyPriceText,
                                      NumberStyles.Any,
                                      CultureInfo.InvariantCulture,
                                      out var buyPrice))
                    throw new Exception("Invalid buy price");

                if (!decimal.TryParse(sellPriceText,
                                      NumberStyles.Any,
                                      CultureInfo.InvariantCulture,
                                      out var sellPrice))
                    throw new Exception("Invalid sell price");

                // Stock parses with the current culture and must be zero or more.
                if (!int.TryParse(stockText, out var stock) || stock < 0)
                    throw new Exception("Invalid stock");

                // Only the exact text "1" marks a product VAT exempt; anything else, including
                // "true" or an empty cell, means not exempt.
                var isVatExempt = vatExemptText == "1";

                // A missing expiry date is stored as an empty string, not null; a given one must
                // match yyyy-MM-dd exactly, so a month written without its leading zero fails.
                string? expiryDate = "";

                if (!string.IsNullOrWhiteSpace(expiryDateText))
                {
                    if (!DateTime.TryParseExact(expiryDateText,
                                                "yyyy-MM-dd",
                                                CultureInfo.InvariantCulture,
                                                DateTimeStyles.None,
                                                out var parsedExpiry))
                    {
                        throw new Exception("Invalid expiry date");
                    }

                    expiryDate = parsedExpiry.ToString("yyyy-MM-dd");
                }

                // These lookups run after the expiry date is checked, so a skipped row creates no record.
                var categoryId = Database.GetOrCreateCategory(categoryName);
                int? supplierId = null;

                if (!string.IsNullOrWhiteSpace(supplierCode))
                {
                    supplierId = Database.GetOrCreateSupplier(supplierCode);
                }

                // An empty barcode cell gets a barcode from GenerateNextBarcode instead.
                if (string.IsNullOrWhiteSpace(barcode))
                {
                    barcode = Database.GenerateNextBarcode();
                }

                // CreatedAt is stored as UTC text in "yyyy-MM-dd HH:mm:ss" form.
                var product = new Product
                {
                    Name = name,
                    Barcode = barcode,
                    BuyPriceExVat = buyPrice,
                    SellPriceIncVat = sellPrice,
                    StockQuantity = stock,
                    IsVatExempt = isVatExempt,
                    CategoryId = categoryId,
                    SupplierId = supplierId,
                    ExpiryDate = expiryDate,
                    IsActive = true,
                    CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                };

                Database.AddProduct(product);
                imported++;
            }
            catch (Exception ex)
            {
                skipped++;

                Console.WriteLine($"Row {rowIndex + 1} skipped:");
                Console.WriteLine("Data: " + line);
                Console.WriteLine("Reason: " + ex.Message);
                Console.WriteLine("------------");
            }
        }

        // ShowInfo is awaited, so this window stays open until the user closes the summary.
        await ShowInfo($"Import finished.\n\n" +
                       $"Imported: {imported}\n" +
                       $"Skipped: {skipped}");

        // Close(true) hands true as the dialog result to whatever awaited ShowDialog on this
        // window.
        Close(true);
    }

    /// <summary>
    /// Shows the message in a small modal window owned by this one and completes when that window
    /// is closed.
    /// </summary>
    private async Task ShowInfo(string message)
    {
        var win = new Window
        {
            Width = 380,
            Height = 180,
            Title = "Import result",
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };

        await win.ShowDialog(this);
    }
}
