/*
 * Modal prompt that checks an admin password with AdminService. On success it keeps the password
 * and closes with true; cancel closes with false.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ShopManager.Security;

namespace ShopManager.Views;

public partial class AdminLoginWindow : Window
{
    /// <summary>
    /// Holds the entered password only after it passes verification; otherwise it stays empty.
    /// </summary>
    public string Password { get; private set; } = "";

    public AdminLoginWindow()
    {
        InitializeComponent();
        ErrorText.IsVisible = false;
    }

    private void Ok_Click(object? sender, RoutedEventArgs e)
    {
        ErrorText.IsVisible = false;

        var pass = PasswordBox.Text ?? "";
        if (string.IsNullOrWhiteSpace(pass))
        {
            ErrorText.Text = "Please enter your password.";
            ErrorText.IsVisible = true;
            PasswordBox.Focus();
            return;
        }

        if (!AdminService.VerifyPassword(pass))
        {
            ErrorText.Text = "Incorrect password.";
            ErrorText.IsVisible = true;
            // Selects the rejected text so the next keystroke replaces it.
            PasswordBox.SelectAll();
            PasswordBox.Focus();
            return;
        }

        Password = pass;
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);
}
