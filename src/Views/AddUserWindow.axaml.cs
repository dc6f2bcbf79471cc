/*
 * Collects a new user's name, email, password and role from a form and saves the user as active.
 * Blank fields show an inline error and keep the window open; otherwise the password is hashed and
 * the record is stored before the window closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using ShopManager.Security;
using System;

namespace ShopManager.Views;

public partial class AddUserWindow : Window
{
    public AddUserWindow() => InitializeComponent();

    private void Create_Click(object? sender, RoutedEventArgs e)
    {
        // Clears any error from an earlier attempt so only the current result shows.
        ErrorText.IsVisible = false;

        var name = (NameBox.Text ?? "").Trim();
        var email = (EmailBox.Text ?? "").Trim();
        // The password is not trimmed, so its surrounding spaces are hashed, but a whitespace-only
        // password still fails the check below.
        var password = PasswordBox.Text ?? "";
        // Role is the text of the chosen ComboBoxItem, or empty if nothing is selected.
        var role = (RoleBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";

        if (string.IsNullOrWhiteSpace(name) ||
            string.IsNullOrWhiteSpace(email) ||
            string.IsNullOrWhiteSpace(password) ||
            string.IsNullOrWhiteSpace(role))
        {
            ShowError("All fields are required.");
            return;
        }

        var user = new User
        {
            Name = name,
            Email = email,
            PasswordHash = PasswordHasher.Hash(password),
            Role = role,
            IsActive = true,
            CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
        };

        Database.AddUser(user);
        Close();
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close();

    private void ShowError(string msg)
    {
        ErrorText.Text = msg;
        ErrorText.IsVisible = true;
    }
}
