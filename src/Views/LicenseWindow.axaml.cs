/*
 * Activates a license key typed by the user: the key and a machine identifier are posted to
 * license_activate.php, and when the reply reports the status "activated" the key is saved and the
 * main window replaces this one. Any other reply only logs its error text and leaves this window
 * open for another try.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ShopManager.Views;

public partial class LicenseWindow : Window
{
    public LicenseWindow()
    {
        InitializeComponent();
    }

    private async void ActivateLicense_Click(object sender, RoutedEventArgs e)
    {
        var key = LicenseKeyBox.Text;

        // An empty or whitespace key is ignored without any message.
        if (string.IsNullOrWhiteSpace(key))
            return;

        var ok = await ActivateAsync(key);

        if (ok)
        {
            var main = new MainWindow();
            main.Show();
            Close();
        }
    }

    /// <summary>
    /// Returns true only when the reply's status property is the string "activated"; an error
    /// property is logged but otherwise treated like any other failure.
    /// </summary>
    private async Task<bool> ActivateAsync(string key)
    {
        var machineId = MachineId.Get();

        Console.WriteLine("MachineID: " + machineId);

        var response = await LicenseApi.Post("license_activate.php", new
        {
            machineId = machineId,
            licenseKey = key
        });

        Console.WriteLine(response.ToString());

        if (response.TryGetProperty("status", out var status) && status.GetString() == "activated")
        {
            Console.WriteLine("License activated.");
            LicenseStore.Save(key);
            return true;
        }

        if (response.TryGetProperty("error", out var error))
        {
            var err = error.GetString();
            Console.WriteLine("License error: " + err);
        }

        return false;
    }
}
