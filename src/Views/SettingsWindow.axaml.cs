/*
 * Fills the settings window's fields from stored settings when it is built: business details,
 * printer address, country with currency and VAT rate, and the shop identifier with a QR code of
 * it for scanner pairing. Editing business details first needs an admin check, then opens a modal
 * editor, and the fields are reloaded only if the editor returns true. The printer address and
 * port are written straight back when saved.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using QRCoder;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Services;
using ShopManager.Security;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ShopManager.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        // This must run before the loaders so the named controls they fill already exist.
        InitializeComponent();
        LoadSettings();
        LoadLocalization();
        LoadScannerPairing();
    }

    private void LoadSettings()
    {
        ShopNameBox.Text = Database.GetSetting("ShopName") ?? "";
        CompanyBox.Text = Database.GetSetting("Company") ?? "";
        VatBox.Text = Database.GetSetting("VAT") ?? "";
        BrnBox.Text = Database.GetSetting("BRN") ?? "";
        LicenseBox.Text = Database.GetSetting("License") ?? "";
        BusinessTypeBox.Text = Database.GetSetting("BusinessType") ?? "";
        AddressBox.Text = Database.GetSetting("Address") ?? "";
        PrinterIpBox.Text = Database.GetSetting("printer_ip") ?? "";
        // Without a stored port the box shows 9100.
        PrinterPortBox.Text = Database.GetSetting("printer_port") ?? "9100";
    }


    private void LoadLocalization()
    {
        var countryIso = Database.GetSetting("Country");
        var vatRateStr = Database.GetSetting("VAT_RATE");

        if (string.IsNullOrWhiteSpace(countryIso))
        {
            CountryBox.Text = "Not set";
            CurrencyBox.Text = "-";
            VatRateBox.Text = "-";
            return;
        }

        var countryService = new CountryService();
        // Matches on the exact ISO code; if none matches, the raw code is shown and the currency
        // becomes "-".
        var country = countryService.Countries.FirstOrDefault(c => c.IsoCode == countryIso);

        if (country == null)
        {
            CountryBox.Text = countryIso;
            CurrencyBox.Text = "-";
        }
        else
        {
            CountryBox.Text = country.Name;
            CurrencyBox.Text = $"{country.Currency.Code} ({country.Currency.Symbol})";
        }

        // The VAT rate is shown whether or not the country code matched a known country.
        VatRateBox.Text = string.IsNullOrWhiteSpace(vatRateStr) ? "-" : vatRateStr;
    }

    private void LoadScannerPairing()
    {
        string uid = Database.GetSetting("shop_uid");

        if (string.IsNullOrWhiteSpace(uid))
        {
            ShopIdBox.Text = "Not activated";
            return;
        }

        ShopIdBox.Text = uid;
        // The QR code is only built once a shop identifier exists, so an unactivated shop shows no
        // image.
        QrImage.Source = GenerateQr(uid);
    }

    private Bitmap GenerateQr(string text)
    {
        var generator = new QRCodeGenerator();
        // Error-correction level Q lets a scanner recover the code with roughly a quarter of it
        // damaged.
        var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        var pngQr = new PngByteQRCode(data);
        var bytes = pngQr.GetGraphic(20); // pixels per module

        using var ms = new MemoryStream(bytes);
        return new Bitmap(ms); // Avalonia can open the PNG stream
    }

    private async void Edit_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        bool ok = await AdminService.RequireAdminAsync(this);
        if (!ok) return;

        var edit = new EditBusinessInfoWindow();
        bool saved = await edit.ShowDialog<bool>(this);

        // Only the business fields are reloaded; country, VAT rate and pairing stay as first
        // shown.
        if (saved)
            LoadSettings();   // reload fresh values
    }

    private void Close_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }

    private async Task ShowError(string message)
    {
        // A fixed-size modal window with the message centred; awaiting it finishes when the user
        // closes it.
        var win = new Window
        {
            Width = 300,
            Height = 140,
            Title = "Error",
            Content = new TextBlock
            {
                Text = message,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            }
        };

        await win.ShowDialog(this);
    }

    private void SavePrinter_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Values are trimmed before saving. A null port box saves 9100, but an empty one saves an
        // empty string.
        Database.SetSetting("printer_ip", PrinterIpBox.Text?.Trim() ?? "");
        Database.SetSetting("printer_port", PrinterPortBox.Text?.Trim() ?? "9100");
    }
}
