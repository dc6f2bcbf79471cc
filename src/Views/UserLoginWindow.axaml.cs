/*
 * Signs a user in: the trimmed email finds an active user, the typed password is checked against
 * that user's stored hash, and on a match the session starts, the main window opens and this one
 * closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Security;

namespace ShopManager.Views;

public partial class UserLoginWindow : Window
{
    public UserLoginWindow() => InitializeComponent();

    private void Login_Click(object? sender, RoutedEventArgs e)
    {
        // Hides the message from an earlier failed attempt before this attempt is checked.
        ErrorText.IsVisible = false;

        var user = Database.GetActiveUserByEmail((EmailBox.Text ?? "").Trim());
        // An unknown email and a wrong password give the same message.
        if (user == null || !PasswordHasher.Verify(PasswordBox.Text ?? "", user.PasswordHash))
        {
            ErrorText.Text = "Incorrect email or password.";
            ErrorText.IsVisible = true;
            return;
        }

        UserSession.Login(user.Id, user.Name, user.Role);
        new MainWindow().Show();
        Close();
    }
}
