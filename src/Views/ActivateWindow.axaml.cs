/*
 * Dialog that sends an entered license key with this machine's id to the license server. On an
 * "activated" reply it stores the returned shop id, the device id and the API token as settings,
 * clears the trial flag, refreshes an owning main window and relaunches the program. Rejections
 * and errors appear in small modal message windows.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using System.Diagnostics;

namespace ShopManager.Views;

public partial class ActivateWindow : Window
{
    public ActivateWindow()
    {
        InitializeComponent();
    }

private async void Activate_Click(object sender, RoutedEventArgs e)
{
    var licenseBox = this.FindControl<TextBox>("LicenseBox");
    if (licenseBox == null)
    {
        await ShowMessage("Activation form error.");
        return;
    }

    // Surrounding whitespace is trimmed, so a pasted key with stray spaces is still sent cleanly.
    // Null text stays null and is rejected below.
    string licenseKey = licenseBox.Text?.Trim();
    if (string.IsNullOrEmpty(licenseKey))
    {
        await ShowMessage("Please enter a license key.");
        return;
    }

    try
    {
        var result = await LicenseApi.Post("license_activate.php", new {
            license_key = licenseKey,
            device_uid = MachineId.Get()
        });

        string status = result.GetProperty("status").GetString();
        // Only the exact status "activated" counts. Any other reply is reported as an invalid key.
        if (status == "activated")
        {
            // Save shop link
            string shopUid = result.GetProperty("shop_uid").GetString();
            string apiToken = result.GetProperty("api_token").GetString();
            Database.SetSetting("shop_uid", shopUid);
            // The stored device id is the same MachineId value sent in the request.
            Database.SetSetting("device_uid", MachineId.Get());
            Database.SetSetting("api_token", apiToken);
            
            TrialInfo.IsTrial = false;
            // The trial banner is refreshed only when this dialog's owner is a MainWindow.
            // Otherwise the flag change alone is kept.
            if (Owner is MainWindow mainWin)
            {
                mainWin.RefreshTrialStatus();
            }

            this.Close();
            // The confirmation stays on screen for the given milliseconds, here 3000, or three
            // seconds, before the restart begins.
            await ShowTemporaryMessage("License activated successfully.", 3000);
            
            // Force restart main app
            RestartApplication();
            
        }
        else
        {
            await ShowMessage("Invalid license key.");
        }
    }
    catch (Exception ex)
    {
        // Network errors and missing reply properties both end here, and the exception message is
        // shown to the user.
        await ShowMessage($"Activation failed: {ex.Message}");
    }
}

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private async Task ShowMessage(string message)
    {
        var dialog = new Window 
        {
            Width = 300, 
            Height = 150, 
            Title = "Activation",
            Content = new TextBlock 
            { 
                Text = message, 
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            }
        };
        await dialog.ShowDialog(this);
    }
    
    /// <summary>
    /// The window is shown without an owner and closed after the delay. Awaiting this method holds
    /// the caller until it has closed.
    /// </summary>
    private async Task ShowTemporaryMessage(string message, int milliseconds)
    {
        var dialog = new Window
        {
            Width = 300,
            Height = 150,
            Title = "Activation",
            CanResize = false,
            WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterScreen,
            Content = new TextBlock
            {
                Text = message,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            }
        };
        dialog.Show();
        await Task.Delay(milliseconds);
        dialog.Close();
    }
    
    /// <summary>
    /// The new process starts from the current executable's path. The exit with code 0 runs even if
    /// the path was empty or the launch failed, so the current program always ends here.
    /// </summary>
    private void RestartApplication()
    {
        // Launch a new instance of the application
        try
        {
            string exePath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exePath))
            {
                Process.Start(exePath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Restart failed: {ex.Message}");
        }

        // Exit the current application
        Environment.Exit(0);
    }
}
