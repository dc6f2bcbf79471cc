/*
 * Lists the users from the database and reloads the list when the add-user dialog closes, whether
 * or not a user was added.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;

namespace ShopManager.Views;

public partial class UsersWindow : Window
{
    public UsersWindow()
    {
        InitializeComponent();
        UsersList.ItemsSource = Database.GetUsers();
    }

    private async void AddUser_Click(object? sender, RoutedEventArgs e)
    {
        await new AddUserWindow().ShowDialog(this);
        UsersList.ItemsSource = Database.GetUsers();
    }

    private void Close_Click(object? sender, RoutedEventArgs e) => Close();
}
