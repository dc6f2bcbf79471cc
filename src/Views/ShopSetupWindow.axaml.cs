/*
 * Collects a shop's first-time setup details, shows the chosen country's currency, checks every
 * input, stores the values as settings and then replaces this window with the login window. The
 * country list is loaded once at construction, and each selection change refreshes the currency
 * labels. Save runs validation, storage and navigation in that order and stops at the first failed
 * check. Each failed check moves focus to the faulty input and opens a modal error dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Services;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls.ApplicationLifetimes;

namespace ShopManager.Views
{
    public partial class ShopSetupWindow : Window
    {
        private readonly CountryService _countryService = new();
        private List<Country> _countries = new();

        public ShopSetupWindow()
        {
            InitializeComponent();
            // LoadCountries uses controls created by InitializeComponent, so it must run after it.
            LoadCountries();
        }

        private void LoadCountries()
        {
            // A local list is kept so the combo box and the index-0 lookup below read the same
            // items.
            _countries = _countryService.Countries.ToList();

            CountryComboBox.ItemsSource = _countries;

            // Explicit sync
            CountryComboBox.SelectedIndex = 0;

            // Calling UpdateCurrency directly fills the labels for the first country without
            // relying on the selection event, and the count check avoids indexing an empty list.
            if (_countries.Count > 0)
            {
                UpdateCurrency(_countries[0]);
            }
        }

        private void Country_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // A null or non-Country selection, such as after the list is cleared, leaves the
            // currency labels as they were.
            if (CountryComboBox.SelectedItem is not Country c)
                return;

            UpdateCurrency(c);
        }

        private void UpdateCurrency(Country country)
        {
            CurrencyCodeText.Text = country.Currency.Code;
            CurrencySymbolText.Text = country.Currency.Symbol;
        }

        private bool TryGetVatRate(out decimal vatRate)
        {
            vatRate = 0m;
            if (string.IsNullOrWhiteSpace(VatRateBox.Text))
            {
                VatRateBox.Focus();
                ShowBlockingError("VAT rate is required.");
                return false;
            }

            // decimal.TryParse uses the current culture, so whether "20.5" or "20,5" is accepted
            // depends on the machine's locale.
            if (!decimal.TryParse(VatRateBox.Text, out vatRate))
            {
                VatRateBox.Focus();
                ShowBlockingError("VAT rate must be a valid number.");
                return false;
            }

            // Both bounds are inclusive: 0 and 100 pass, while -1 and 100.01 fail.
            if (vatRate < 0m || vatRate > 100m)
            {
                VatRateBox.Focus();
                ShowBlockingError("VAT rate must be between 0 and 100.");
                return false;
            }

            return true;
        }

        private bool Fail(Control control)
        {
            control.Focus();
            ShowBlockingError("All fields are mandatory.");
            return false;
        }

        /// <summary>
        /// As async void, callers do not wait for the dialog to close, so a validator returns false
        /// at once while the modal dialog stays open over this window.
        /// </summary>
        private async void ShowBlockingError(string message)
        {
            var dialog = new Window
            {
                Width = 360,
                Height = 150,
                Title = "Validation error",
                Content = new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center}
            };

            await dialog.ShowDialog(this);
        }

        private void Save_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (!ValidateInputs(out var country, out var vatRate))
                return;

            SaveToDatabase(country, vatRate);

            // The window switch only happens under the classic desktop lifetime; the login window
            // is made MainWindow and shown before this window closes.
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
               {
                var loginWindow = new UserLoginWindow();
                desktop.MainWindow = loginWindow;
                loginWindow.Show();
                Close();
               }
        }

        private bool ValidateInputs(out Country selectedCountry, out decimal vatRate)
        {
            selectedCountry = null!;
            vatRate = 0m;

            // Checks run in field order and stop at the first blank one, so at most one dialog
            // opens and focus lands on the earliest missing entry.
            if (string.IsNullOrWhiteSpace(ShopNameBox.Text)) return Fail(ShopNameBox);
            if (string.IsNullOrWhiteSpace(CompanyBox.Text)) return Fail(CompanyBox);
            if (string.IsNullOrWhiteSpace(VatBox.Text)) return Fail(VatBox);
            if (string.IsNullOrWhiteSpace(BrnBox.Text)) return Fail(BrnBox);
            if (string.IsNullOrWhiteSpace(LicenseBox.Text)) return Fail(LicenseBox);
            if (string.IsNullOrWhiteSpace(BusinessTypeBox.Text)) return Fail(BusinessTypeBox);
            if (string.IsNullOrWhiteSpace(AddressBox.Text)) return Fail(AddressBox);

            if (CountryComboBox.SelectedItem is not Country country)
            {
                ShowBlockingError("Please select a country.");
                return false;
            }

            // The VAT rate is checked only after all text fields and the country have passed.
            if (!TryGetVatRate(out vatRate))
                return false;

            selectedCountry = country;
            return true;
        }

        private void SaveToDatabase(Country country, decimal vatRate)
        {
            // The ! operators depend on ValidateInputs having already rejected null or blank text.
            Database.SetSetting("ShopName", ShopNameBox.Text!.Trim());
            Database.SetSetting("Company", CompanyBox.Text!.Trim());
            Database.SetSetting("VAT", VatBox.Text!.Trim());
            Database.SetSetting("BRN", BrnBox.Text!.Trim());
            Database.SetSetting("License", LicenseBox.Text!.Trim());
            Database.SetSetting("BusinessType", BusinessTypeBox.Text!.Trim());
            Database.SetSetting("Address", AddressBox.Text!.Trim());

            Database.SetSetting("Country", country.IsoCode);
            // ToString also uses the current culture, so a rate of 20.5 may be stored as "20,5" on
            // some locales.
            Database.SetSetting("VAT_RATE", vatRate.ToString());
        }
    }
}
