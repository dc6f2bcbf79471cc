/*
 * Shows an order total and offers cash, card or cancel; each choice that closes the window sets
 * Confirmed first, so it can be read after the window closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ShopManager.Views;

public partial class PaymentWindow : Window
{
    public bool Confirmed { get; private set; }

    private decimal _total;

    public PaymentWindow(decimal total)
    {
        InitializeComponent();
        _total = total;
        TotalText.Text = $"TOTAL: {total:0.00}";
    }

    private void Cash_Click(object sender, RoutedEventArgs e)
    {
        if (!decimal.TryParse(CashBox.Text, out var cash))
        {
            // Unparseable text keeps the window open without setting Confirmed.
            ChangeText.Text = "Invalid amount";
            return;
        }

        // Example: total 12.50 and cash 20 give change 7.50; cash 10 gives -2.50 and is rejected.
        var change = cash - _total;
        // Cash short of the total also keeps the window open.
        if (change < 0)
        {
            ChangeText.Text = "Insufficient amount";
            return;
        }
        ChangeText.Text = $"Change: {change:0.00}";

        Confirmed = true;
        Close();
    }

    private void Card_Click(object sender, RoutedEventArgs e)
    {
        // Card payment confirms with no amount check.
        Confirmed = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Confirmed = false;
        Close();
    }
}
