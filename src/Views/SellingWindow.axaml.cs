/*
 * Runs a point-of-sale screen: it lists products from the database and builds a basket of sale
 * lines from barcode scans, the search dialog or product buttons, then checks the basket out.
 * Scanned codes come from two event sources and are handed to the UI thread, looked up by barcode
 * and added to the basket. The basket collection is the shared state behind both the basket list
 * and the total text, and each change to it is followed by RefreshTotals. Paying opens a payment
 * dialog and records each line locally. It then clears the basket and tries a remote sync and a
 * network receipt print; if either of those fails, the sale is not undone.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ShopManager.Network;
using Avalonia.Threading;

namespace ShopManager.Views
{
    public partial class SellingWindow : Window
    {
        private List<Product> _products = new();
        private ObservableCollection<SaleItem> _basket = new();
        /// <summary>
        /// Uses the shared singleton instance rather than a per-window service.
        /// </summary>
        private readonly RemoteSyncService _syncService = RemoteSyncService.Instance;

        public SellingWindow()
        {
            InitializeComponent();
            LoadProducts();
            // Binding the observable collection lets adds, removes and Clear show in the basket
            // list without resetting ItemsSource.
            BasketList.ItemsSource = _basket;
            PhpBarcodePoller.BarcodeReceived += OnBarcodeReceived;
            // The barcode server may be absent, so it is subscribed only when present; both
            // sources use the same handler.
            if (Program.BarcodeServer != null)
                Program.BarcodeServer.BarcodeReceived += OnBarcodeReceived;
        }

        private void LoadProducts()
        {
            _products = Database.GetProducts();
            ProductsList.ItemsSource = _products;
        }

        private void OnBarcodeReceived(string barcode)
        {

            // Scanner events may be raised off the UI thread, so all work that touches controls is
            // queued onto the UI thread.
            Dispatcher.UIThread.Post(() =>
            {
                // Trim strips leading and trailing whitespace, and the Replace calls also remove
                // any CR or LF inside the string, so " 123\r\n" becomes "123".
                barcode = barcode.Trim().Replace("\r", "").Replace("\n", "");



                BarcodeBox.Text = barcode;

                var product = Database.GetProductByBarcode(barcode);

                if (product == null)
                {
                    ShowMessage("No product found for barcode:\n" + barcode);
                    return;
                }

                AddToBasket(product);
            });
        }

        private void AddToBasket(Product product)
        {
            // Lines are matched by ProductId, so scanning the same product three times gives one
            // line with Quantity 3 rather than three lines.
            var existing = _basket.FirstOrDefault(i => i.ProductId == product.Id);

            if (existing != null)
            {
                existing.Quantity++;
            }
            else
            {
                _basket.Add(new SaleItem
                {
                    ProductId = product.Id,
                    Name = product.Name,
                    UnitPrice = product.SellPriceIncVat,
                    Quantity = 1
                });
            }

            RefreshTotals();
        }


        private void RefreshTotals()
        {
            // Sums each line's Total and formats it to two decimals, so a sum of 7.5 shows as
            // "TOTAL: 7.50".
            var total = _basket.Sum(i => i.Total);
            TotalText.Text = $"TOTAL: {total:0.00}";
        }

        private void QuantityChanged(object sender, RoutedEventArgs e)
        {
            RefreshTotals();
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is SaleItem item)
            {
                _basket.Remove(item);
                RefreshTotals();
            }
        }

        private async void Pay_Click(object sender, RoutedEventArgs e)
        {
            if (_basket.Count == 0)
            {
                ShowMessage("Basket is empty.");
                return;
            }

            var total = _basket.Sum(i => i.Total);

            var paymentWindow = new PaymentWindow(total);
            await paymentWindow.ShowDialog(this);

            // Closing the payment dialog without confirming leaves the basket and the database
            // untouched.
            if (!paymentWindow.Confirmed)
                return;

            try
            {
                foreach (var item in _basket)
                {
                    // The recorded price and VAT rate come from the loaded product list, not from
                    // the line's UnitPrice. Lines whose product is not in that list are skipped.
                    var product = _products.FirstOrDefault(p => p.Id == item.ProductId);
                    if (product == null) continue;

                    Database.AddSale(
                        product.Id,
                        product.Name,
                        item.Quantity,
                        product.SellPriceIncVat,
                        product.OutputVatRate
                    );
                }

                // This is reached only if recording succeeded, so after an error the basket is
                // kept as it was. The basket is emptied before the sync is awaited, so a second
                // Pay or a scan meanwhile starts a new sale.
                var soldItems = _basket.ToList();
                _basket.Clear();
                RefreshTotals();

                try
                {
                    await _syncService.SyncNowAsync();
                }
                catch
                {
                    // Сеть/сервер недоступны — не блокируем локальную продажу
                }

                // ---------- ПЕЧАТЬ ЧЕКА ----------
                try
                {
                    string printerIp = Database.GetSetting("printer_ip");
                    string printerPortText = Database.GetSetting("printer_port");
                    int printerPort = 9100;
                    // TryParse sets the out value to 0 on failure, so the 9100 default is
                    // reassigned when the setting is missing or not a number.
                    if (!int.TryParse(printerPortText, out printerPort))
                        printerPort = 9100;

                    // A blank printer IP means no printing at all, with no message shown.
                    if (!string.IsNullOrWhiteSpace(printerIp))
                    {
                        // The snapshot taken before Clear is passed here, because the basket
                        // itself is already empty.
                        ShopManager.Services.ReceiptPrinter.PrintReceipt(
                            printerIp,
                            printerPort,
                            soldItems
                        );
                    }
                }
                catch
                {
                    // принтер может быть не настроен/выключен — не блокируем продажу
                }
                // ---------- КОНЕЦ ПЕЧАТИ ----------


                ShowMessage("Sale completed.");

                BarcodeBox.Text = "";
                BarcodeBox.Focus();
            }
            catch (Exception ex)
            {
                // Catches failures from recording the sales. Sync and printing errors never reach
                // this handler because they are caught above.
                ShowMessage("Error completing sale: " + ex.Message);
            }
        }

        private void CancelSale_Click(object sender, RoutedEventArgs e)
        {
            // An empty basket returns silently, without the cancellation message.
            if (_basket.Count == 0) return;

            _basket.Clear();
            RefreshTotals();
            BarcodeBox.Text = "";

            ShowMessage("Sale cancelled.");
        }

        private void AddProduct_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Product product)
            {
                AddToBasket(product);
            }
        }

        private async void ViewProduct_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Product product)
            {
                var window = new ProductDetailsWindow(product);
                await window.ShowDialog(this);
                // Reloads the product list after the dialog closes, whatever happened in it, so
                // the list shows current data.
                LoadProducts();
            }
        }

        private async void Product_DoubleClick(object sender, TappedEventArgs e)
        {

            // Acts on the list's selected item, not on the element that was tapped.
            if (ProductsList.SelectedItem is Product p)
            {
                var win = new EditProductWindow(p);
                // The dialog returns true only when the edit should be saved; the list is reloaded
                // in either case.
                if (await win.ShowDialog<bool>(this))
                    Database.UpdateProduct(win.EditedProduct);
                LoadProducts();
            }
        }

        private async void OpenSearch_Click(object sender, RoutedEventArgs e)
        {
            var search = new SearchWindow();
            var product = await search.ShowDialog<Product?>(this);

            if (product != null)
                AddToBasket(product);
        }

        private void ShowMessage(string message)
        {
            var win = new Window
            {
                Width = 320,
                Height = 150,
                Title = "Information",
                Content = new TextBlock
                {
                    Text = message,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
                }
            };

            // Opened with Show rather than ShowDialog, so callers carry on at once. In Pay_Click,
            // for example, the barcode box is cleared and focused while the message window is
            // still open.
            win.Show();
        }
    }
}
