/*
 * Main menu window of the shop app. On construction it shows the logged-in user, hides buttons
 * according to that user's role and shows the trial or licensed status. Each button click opens
 * another window, either modelessly with Show or as a dialog owned by this window. The remote data
 * button first reads three settings from the database and opens the remote window only when all
 * three are present. Switching user waits for the login dialog to close and then closes this
 * window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Services;

namespace ShopManager.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        if (CurrentUser.User != null)
            LoggedUserText.Text = $"Logged in as: {CurrentUser.User.Role} ({CurrentUser.User.Name})";
        else
            LoggedUserText.Text = "Logged in as: unknown";
        // These run after InitializeComponent because they set properties on controls it creates.
        ApplyRolePermissions();
        UpdateTrialUI();
    }

    private void Products_Click(object sender, RoutedEventArgs e)
    {
        // Show returns at once, so several product windows can be open alongside this one.
        new ProductsWindow().Show();
    }

    private void Selling_Click(object sender, RoutedEventArgs e)
    {
        new SellingWindow().Show();
    }

    private async void SalesHistory_Click(object sender, RoutedEventArgs e)
    {
        // ShowDialog blocks input to this window until the history dialog closes.
        await new SalesHistoryWindow().ShowDialog(this);
    }

    private async void OpenSearch_Click(object sender, RoutedEventArgs e)
    {
        await new SearchWindow().ShowDialog(this);
    }

    private void StockIn_Click(object sender, RoutedEventArgs e)
    {
        new StockInWindow().Show();
    }
    private void Suppliers_Click(object sender, RoutedEventArgs e)
    {
        new SuppliersWindow().Show();
    }
    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        new SettingsWindow().Show();
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
        new HelpWindow().ShowDialog(this);
    }

    private async void Users_Click(object sender, RoutedEventArgs e)
    {
        await new UsersWindow().ShowDialog(this);
    }

    private async void RemoteData_Click(object sender, RoutedEventArgs e)
    {
        // The settings are read on each click, so values stored after this window opened are used.
        string shopUid = Database.GetSetting("shop_uid");
        string deviceUid = Database.GetSetting("device_uid");
        string token = Database.GetSetting("api_token");

        // Whitespace-only values count as missing, and if any one is missing only the error dialog
        // appears.
        if (string.IsNullOrWhiteSpace(shopUid) || string.IsNullOrWhiteSpace(deviceUid) || string.IsNullOrWhiteSpace(token))
        {
            await ShowErrorAsync("Remote access is not configured on this device.");
            return;
        }

        var win = new RemoteDataWindow(shopUid, deviceUid, token);
        await win.ShowDialog(this);
    }

    private async System.Threading.Tasks.Task ShowErrorAsync(string message)
    {
        // A plain window built in code serves as a 320 by 150 message box that wraps the text.
        var win = new Window
        {
            Width = 320, Height = 150, Title = "Error",
            Content = new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center }
        };
        await win.ShowDialog(this);
    }

    private void Categories_Click(object sender, RoutedEventArgs e)
    {
        new CategoriesWindow().ShowDialog(this);
    }

    private async void OpenActivateWindow(object sender, RoutedEventArgs e)
    {
        await new ActivateWindow().ShowDialog(this);
    }

    // Update UI from TrialInfo
    public void UpdateTrialUI()
    {
        // With IsTrial true and DaysLeft 5, the footer reads "Trial — 5 day(s) remaining" and the
        // Activate button is shown. Otherwise the button is hidden.
        if (TrialInfo.IsTrial)
        {
            TrialFooterText.Text = $"Trial — {TrialInfo.DaysLeft} day(s) remaining";
            ActivateButton.IsVisible = true;
        }
        else
        {
            TrialFooterText.Text = "Licensed ✔";
            ActivateButton.IsVisible = false;
        }
    }

    /// <summary>
    /// Public entry point that re-reads TrialInfo and redraws the footer.
    /// </summary>
    public void RefreshTrialStatus()
    {
        UpdateTrialUI();
    }

    private void ApplyRolePermissions()
    {
        // With no user set nothing is hidden, so every button stays visible.
        if (CurrentUser.User == null) return;

        // Lower-casing makes "Cashier" match "cashier". A role other than the three listed hides
        // nothing.
        var role = CurrentUser.User.Role.ToLower();

        if (role == "cashier")
        {
            // Cashiers lose every button listed here.
            CategoriesButton.IsVisible = false;
            StockInButton.IsVisible = false;
            SalesHistoryButton.IsVisible = false;
            SuppliersButton.IsVisible = false;
            UsersButton.IsVisible       = false;
            SettingsButton.IsVisible    = false;
            RemoteDataButton.IsVisible  = false;
        }
        else if (role == "manager")
        {
            // Managers lose only user management and settings.
            UsersButton.IsVisible    = false;
            SettingsButton.IsVisible = false;
        }
        else if (role == "admin")
        {
            // Admin can see everything — no restrictions
        }
    }

    private async void SwitchUser_Click(object sender, RoutedEventArgs e)
    {
        // Awaiting keeps this window open until the login dialog closes, whatever its outcome.
        await new UserLoginWindow().ShowDialog(this);

        Close();
    }
    private void UpdateUserDisplay()
    {
        // With no user set, the label keeps its current text.
        if (CurrentUser.User == null)
            return;

        LoggedUserText.Text =
            $"Logged as: {CurrentUser.User.Name} " +
            $"({CurrentUser.User.Role})";
    }
}
