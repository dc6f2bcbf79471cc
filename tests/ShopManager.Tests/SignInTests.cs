/*
 * Walks through first run, shop setup, sign-in, role limits, user management, settings and help on
 * headless windows, checking both the controls and the stored users and settings. CreateAdmin and
 * SignIn drive the real windows and are shared with other test classes, so a test that needs an
 * administrator or a dashboard gets one the way a user would. SignIn returns the MainWindow found
 * after clicking Sign In.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using ShopManager.Data;
using ShopManager.Security;
using ShopManager.Views;
using Xunit;
using static ShopManager.Tests.TestSetup;

namespace ShopManager.Tests;

/// <summary>
/// First run, shop setup, sign-in, users, settings and help, each from its window.
/// </summary>
public class SignInTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so Reset runs before each one.
    /// </summary>
    public SignInTests() => Reset();

    /// <summary>
    /// The administrator as the first-run window creates it.
    /// </summary>
    public static void CreateAdmin(string email = "admin@shop.example", string password = "secret1")
    {
        // Fills the email, the password and a matching confirmation, so every first-run check
        // passes.
        var window = Show(new CreateAdminWindow());
        window.EmailBox.Text = email;
        window.PasswordBox.Text = password;
        window.ConfirmBox.Text = password;
        Click(window, "Create Administrator");
    }

    public static MainWindow SignIn(string email, string password)
    {
        var login = Show(new UserLoginWindow());
        login.EmailBox.Text = email;
        login.PasswordBox.Text = password;
        Click(login, "Sign In");
        return Window<MainWindow>();
    }

    [AvaloniaFact]
    public void FirstRun_ChecksInput_ThenCreatesAdminAndOpensShopSetup()
    {
        var window = Show(new CreateAdminWindow());
        // Checks run in order: email first, then a password of at least 6 characters (12345 has
        // 5), then the confirmation match.
        Click(window, "Create Administrator");
        Assert.Equal("Email is required.", window.ErrorText.Text);

        window.EmailBox.Text = "admin@shop.example";
        window.PasswordBox.Text = "12345";
        Click(window, "Create Administrator");
        Assert.Equal("Password must be at least 6 characters.", window.ErrorText.Text);

        window.PasswordBox.Text = "secret1";
        window.ConfirmBox.Text = "secret2";
        Click(window, "Create Administrator");
        Assert.Equal("Passwords do not match.", window.ErrorText.Text);

        window.ConfirmBox.Text = "secret1";
        Click(window, "Create Administrator");
        // The first user is stored with the admin role, and the window hands over to shop setup
        // and hides itself.
        Assert.True(AdminService.AdminExists());
        Assert.True(AdminService.VerifyPassword("secret1"));
        Assert.Equal("admin", Database.GetActiveUserByEmail("admin@shop.example")!.Role);
        Assert.True(Window<ShopSetupWindow>().IsVisible);
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void ShopSetup_RequiresEveryField_ThenSavesAndOpensSignIn()
    {
        var window = Show(new ShopSetupWindow());
        // The currency follows the chosen country. The default shows MUR, and the second entry
        // switches to ZAR with symbol R and stores the country as ZA.
        Assert.Equal("MUR", window.CurrencyCodeText.Text);
        Click(window, "Save & Continue");
        Assert.Contains("All fields are mandatory.", Messages());

        foreach (var box in new[] { window.ShopNameBox, window.CompanyBox, window.VatBox, window.BrnBox, window.LicenseBox, window.BusinessTypeBox, window.AddressBox })
            box.Text = "My Shop";
        window.CountryComboBox.SelectedIndex = 1;
        Assert.Equal("ZAR", window.CurrencyCodeText.Text);
        Assert.Equal("R", window.CurrencySymbolText.Text);

        // An out-of-range VAT rate is refused before anything is saved, so the shop is still not
        // set up.
        window.VatRateBox.Text = "150";
        Click(window, "Save & Continue");
        Assert.Contains("VAT rate must be between 0 and 100.", Messages());
        Assert.False(Database.HasShopSetup());

        window.VatRateBox.Text = "15";
        Click(window, "Save & Continue");
        Assert.True(Database.HasShopSetup());
        Assert.Equal("ZA", Database.GetSetting("Country"));
        Assert.Equal("15", Database.GetSetting("VAT_RATE"));
        Assert.True(Window<UserLoginWindow>().IsVisible);
    }

    [AvaloniaFact]
    public void SignIn_WrongPasswordRefused_AdminSeesDashboard()
    {
        CreateAdmin();
        var login = Show(new UserLoginWindow());
        login.EmailBox.Text = "admin@shop.example";
        // A wrong password shows an error and opens no dashboard. The later upper-case email still
        // signs in, so the email match ignores case.
        login.PasswordBox.Text = "wrong";
        Click(login, "Sign In");
        Assert.True(login.ErrorText.IsVisible);
        Assert.Empty(Desktop.Windows.OfType<MainWindow>());

        var main = SignIn("ADMIN@shop.example", "secret1");
        Assert.Equal("Logged in as: admin (Administrator)", main.LoggedUserText.Text);
        Assert.True(main.UsersButton.IsVisible);
    }

    [AvaloniaFact]
    public void Roles_CashierAndManagerLoseButtons()
    {
        // Users are inserted straight into the database with hashed passwords, skipping the user
        // form.
        foreach (var role in new[] { "cashier", "manager" })
            Database.AddUser(new Models.User { Name = role, Email = role + "@shop.example", PasswordHash = PasswordHasher.Hash("pass123"), Role = role, IsActive = true, CreatedAt = "2026-01-01 00:00:00" });

        var cashier = SignIn("cashier@shop.example", "pass123");
        var visible = new[] { "ProductsButton", "SellingButton", "SearchButton", "HelpButton" };
        // Only dashboard buttons with the dash class are checked, and a cashier sees exactly the
        // four named ones.
        foreach (var button in cashier.GetLogicalDescendants().OfType<Button>().Where(b => b.Classes.Contains("dash")))
            Assert.Equal(visible.Contains(button.Name), button.IsVisible);

        // A manager keeps stock-in and remote data but loses users and settings.
        var manager = SignIn("manager@shop.example", "pass123");
        Assert.False(manager.UsersButton.IsVisible);
        Assert.False(manager.SettingsButton.IsVisible);
        Assert.True(manager.StockInButton.IsVisible);
        Assert.True(manager.RemoteDataButton.IsVisible);
    }

    [AvaloniaFact]
    public void SwitchUser_ClosesDashboardAfterSignIn()
    {
        CreateAdmin();
        var first = SignIn("admin@shop.example", "secret1");

        Click(first, "Switch User");
        var login = Window<UserLoginWindow>();
        login.EmailBox.Text = "admin@shop.example";
        login.PasswordBox.Text = "secret1";
        Click(login, "Sign In");

        // The old dashboard stays open until the new sign-in succeeds, and a different MainWindow
        // then replaces it.
        Assert.False(first.IsVisible);
        Assert.True(Window<MainWindow>().IsVisible);
        Assert.NotSame(first, Window<MainWindow>());
    }

    [AvaloniaFact]
    public void Users_AddCashier_ListedAndCanSignIn()
    {
        CreateAdmin();
        var users = Show(new UsersWindow());
        Click(users, "Add User");
        var add = Window<AddUserWindow>();
        // An empty form is refused. Role index 2 is cashier, which the dashboard label shows after
        // signing in.
        Click(add, "Create User");
        Assert.Equal("All fields are required.", add.ErrorText.Text);

        add.NameBox.Text = "Cara";
        add.EmailBox.Text = "cara@shop.example";
        add.PasswordBox.Text = "till123";
        add.RoleBox.SelectedIndex = 2;
        Click(add, "Create User");

        Assert.Contains(users.UsersList.Items.Cast<Models.User>(), u => u.Name == "Cara" && u.Role == "cashier");
        Assert.Equal("Logged in as: cashier (Cara)", SignIn("cara@shop.example", "till123").LoggedUserText.Text);
    }

    [AvaloniaFact]
    public void Settings_ShowsShop_SavesPrinter_EditsBehindAdminPassword()
    {
        // The admin password is set with surrounding spaces and is typed the same way at the
        // prompt later.
        CreateAdmin(password: " secret1 ");
        Database.SetSetting("ShopName", "Corner Shop");
        Database.SetSetting("Country", "MU");
        Database.SetSetting("VAT_RATE", "15");
        var settings = Show(new SettingsWindow());
        Assert.Equal("Corner Shop", settings.ShopNameBox.Text);
        Assert.Equal("MUR (Rs)", settings.CurrencyBox.Text);
        // Without a shop_uid the shop id reads Not activated. Once it is set, the id is shown and
        // a QR image is rendered.
        Assert.Equal("Not activated", settings.ShopIdBox.Text);
        settings.Close();

        Database.SetSetting("shop_uid", "SHOP-42");
        settings = Show(new SettingsWindow());
        Assert.Equal("SHOP-42", settings.ShopIdBox.Text);
        Assert.NotNull(settings.QrImage.Source);

        settings.PrinterIpBox.Text = "127.0.0.1";
        settings.PrinterPortBox.Text = "9101";
        // Printer settings save without asking for the admin password.
        Click(settings, "Save Printer Settings");
        Assert.Equal("9101", Database.GetSetting("printer_port"));

        Click(settings, "Edit");
        var admin = Window<AdminLoginWindow>();
        admin.PasswordBox.Text = "nope";
        Click(admin, "OK");
        // Editing the business info needs the admin password, and a wrong one keeps the prompt
        // open with its message.
        Assert.Equal("Incorrect password.", admin.ErrorText.Text);
        admin.PasswordBox.Text = " secret1 ";
        Click(admin, "OK");

        var edit = Window<EditBusinessInfoWindow>();
        foreach (var box in new[] { edit.CompanyBox, edit.VatBox, edit.BrnBox, edit.LicenseBox, edit.BusinessTypeBox, edit.AddressBox })
            box.Text = "x";
        edit.ShopNameBox.Text = "Big Shop";
        Click(edit, "Save");
        // Saving the edit refreshes the shop name shown in the settings window, which is still
        // open.
        Assert.Equal("Big Shop", settings.ShopNameBox.Text);
    }

    [AvaloniaFact]
    public void Help_OpensGuide()
    {
        var main = Show(new MainWindow());
        // The help button opens the guide window, which the test identifies by its heading.
        Click(main, "❓ Help");
        var help = Window<HelpWindow>();
        Assert.Contains(help.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "ShopManager – Help Guide");
    }
}
