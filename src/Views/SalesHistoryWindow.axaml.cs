/*
 * Shows sale records for a chosen period in a grid with their total, and can write the shown list
 * to a PDF on the desktop. Each Load method fetches a list from Database and hands it, with a text
 * label, to UpdateGrid, which binds the list and stores the label in _periodLabel. The PDF export
 * reads the list back from the grid and reuses _periodLabel, so it always matches the period
 * loaded last.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuestPDF.Fluent;
using ShopManager.Reports;

namespace ShopManager.Views;

public partial class SalesHistoryWindow : Window
{
    /// <summary>
    /// Label of the most recently loaded period, reused as the report's period text.
    /// </summary>
    private string _periodLabel = "";

    public SalesHistoryWindow()
    {
        InitializeComponent();

        // The default view is the last 7 days, loaded whenever the window raises Opened.
        Opened += (_, _) => LoadLast7Days();
        TodayButton.Click += (_, _) => LoadToday();
        YesterdayButton.Click += (_, _) => LoadYesterday();
        SevenDaysButton.Click += (_, _) => LoadLast7Days();
        MonthButton.Click += (_, _) => LoadMonth();
        CustomButton.Click += (_, _) => LoadCustom();

        ExportPdfButton.Click += ExportPdf_Click;
        PrintButton.Click += Print_Click;
    }

    private void LoadToday()
    {
        var list = Database.GetSalesToday();
        UpdateGrid(list, "Today");
    }

    private void LoadYesterday()
    {
        var list = Database.GetSalesYesterday();
        UpdateGrid(list, "Yesterday");
    }

    private void LoadLast7Days()
    {
        var list = Database.GetSalesLast7Days();
        UpdateGrid(list, "Last 7 Days");
    }

    private void LoadMonth()
    {
        var list = Database.GetSalesThisMonth();
        UpdateGrid(list, "This Month");
    }

    private void LoadCustom()
    {
        // .Date drops the time part, so both bounds are whole days.
        DateTime? from = FromDatePicker.SelectedDate?.Date;
        DateTime? to = ToDatePicker.SelectedDate?.Date;

        // If either picker is empty, the click does nothing and the grid keeps its previous list
        // and label.
        if (from == null || to == null) return;

        var list = Database.GetSalesBetween(from.Value, to.Value);
        UpdateGrid(list, $"{from:yyyy-MM-dd} → {to:yyyy-MM-dd}");
    }

    private void UpdateGrid(List<SaleRecord> sales, string label)
    {
        // Reset
        _periodLabel = label;
        // Clearing ItemsSource first makes the grid rebind even if the same list instance is
        // passed again.
        SalesGrid.ItemsSource = null;
        SalesGrid.ItemsSource = sales;

        if (sales.Count == 0)
        {
            TotalSalesText.Text = "No sales for " + label + ".";
            return;
        }

        // For sales of 2.50 and 7.25 loaded as Today, this shows "Today Total: 9.75".
        decimal total = sales.Sum(s => s.TotalPrice);
        TotalSalesText.Text = $"{label} Total: {total:0.00}";
    }

    // ---------------------------------------------------------
    // PDF GENERATION
    // ---------------------------------------------------------
    private async void ExportPdf_Click(object sender, RoutedEventArgs e)
    {
        // Null when nothing has been bound yet, which leads to the message below.
        var list = SalesGrid.ItemsSource as List<SaleRecord>;

        if (list == null || list.Count == 0)
        {
            await ShowInfo("No sales available to export.");
            return;
        }

        // A timestamp down to the second gives each export its own file name, unless two exports
        // fall within the same second.
        string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            $"SalesReport_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");

        var document = new SalesReportPdf(list, _periodLabel);
        document.GeneratePdf(path);

        await ShowInfo($"PDF report saved to:\n{path}");
    }

    // ---------------------------------------------------------
    // PRINT (basic)
    // ---------------------------------------------------------
    private async void Print_Click(object sender, RoutedEventArgs e)
    {
        await ShowInfo("Print feature will be implemented next.");
    }

    private async System.Threading.Tasks.Task ShowInfo(string message)
    {
        var win = new Window
        {
            Width = 360,
            Height = 160,
            Title = "Information",
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            }
        };

        // Awaiting ShowDialog makes the caller resume only after the user closes the message
        // window.
        await win.ShowDialog(this);
    }
}
