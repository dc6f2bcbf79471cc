/*
 * Shows a remote sales summary for one shop and device: the fetch button sends the stored
 * identifiers, the token and an optional date range to RemoteQueryService, then writes the three
 * totals into text blocks, or shows the exception message instead.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Network;

namespace ShopManager.Views
{
    public partial class RemoteDataWindow : Window
    {
        private readonly RemoteQueryService _remoteService = new();
        private readonly string _shopUid;
        private readonly string _deviceUid;
        private readonly string _apiToken;

        public RemoteDataWindow(string shopUid, string deviceUid, string apiToken)
        {
            InitializeComponent();

            _shopUid = shopUid;
            _deviceUid = deviceUid;
            _apiToken = apiToken;

            FetchButton.Click += Fetch_Click;
        }

        private async void Fetch_Click(object? sender, RoutedEventArgs e)
        {
            ErrorText.IsVisible = false;
            // Keeping the button disabled until the finally block stops repeated clicks from
            // starting overlapping requests.
            FetchButton.IsEnabled = false;

            try
            {
                // An unselected picker yields null, so either bound can be left open; Date drops
                // the time of day.
                DateTime? from = FromDatePicker.SelectedDate?.Date;
                DateTime? to = ToDatePicker.SelectedDate?.Date;

                Console.WriteLine("SHOP UID: " + _shopUid);
                Console.WriteLine("DEVICE UID: " + _deviceUid);
                // Only whether a token exists is printed, never its value.
                Console.WriteLine("TOKEN: " + (string.IsNullOrEmpty(_apiToken) ? "(none)" : "***"));

                var summary = await _remoteService.GetSalesSummaryAsync(
                    _shopUid,
                    _deviceUid,
                    _apiToken,
                    from,
                    to);

                TransactionsText.Text = $"Transactions: {summary.Transactions}";
                // The 0.00 format always shows two decimals, so 1234.5 appears as 1234.50.
                TotalSalesText.Text = $"Total Sales: {summary.TotalSales:0.00}";
                VatTotalText.Text = $"VAT Total: {summary.VatTotal:0.00}";
            }
            catch (Exception ex)
            {
                // Totals from an earlier successful fetch stay on screen beside the error, because
                // nothing clears them.
                ErrorText.Text = ex.Message;
                ErrorText.IsVisible = true;
            }
            finally
            {
                FetchButton.IsEnabled = true;
            }
        }

        private void Close_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
