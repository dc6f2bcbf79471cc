/*
 * Validates an email and password, then stores the account twice: once through AdminService and
 * once as an active "admin" user with a hashed password. It then opens shop setup if none exists,
 * or the main window otherwise, and closes itself.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Security;
using System;

namespace ShopManager.Views;

public partial class CreateAdminWindow : Window
{
    public CreateAdminWindow()
    {
        InitializeComponent();
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        // Clears the previous attempt's message so only a new failure is shown.
        ErrorText.IsVisible = false;

        string email = EmailBox.Text?.Trim() ?? "";
        // Passwords are not trimmed, so spaces count toward the six-character minimum.
        string pass = PasswordBox.Text ?? "";
        string confirm = ConfirmBox.Text ?? "";

        if (string.IsNullOrWhiteSpace(email))
        {
            ShowError("Email is required.");
            EmailBox.Focus();
            return;
        }

        if (pass.Length < 6)
        {
            ShowError("Password must be at least 6 characters.");
            PasswordBox.Focus();
            return;
        }

        // Exact, case-sensitive comparison.
        if (pass != confirm)
        {
            ShowError("Passwords do not match.");
            ConfirmBox.Focus();
            return;
        }

        // Nothing is stored until all three checks pass.
        AdminService.CreateAdmin(email, pass);

        // Also create normal admin user entry
        Database.AddUser(new User
        {
            Name = "Administrator",
            Email = email,
            PasswordHash = PasswordHasher.Hash(pass),
            Role = "admin",
            IsActive = true,
            CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
        });

        if (!Database.HasShopSetup())
            new ShopSetupWindow().Show();
        else
            new MainWindow().Show();

        // Runs after the next window is shown.
        Close();
    }

    private void ShowError(string msg)
    {
        ErrorText.Text = msg;
        ErrorText.IsVisible = true;
    }
}
