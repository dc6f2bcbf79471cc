/*
 * Lets the user view, add and delete categories in a window whose list is filled from Database.
 * Adding and deleting each write through Database and then query it again to redisplay the list.
 * Deletion is refused when nothing is selected or when products still use the category. Results
 * and errors appear in small pop-up windows built in code.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;
using System.Collections.Generic;

namespace ShopManager.Views
{
    public partial class CategoriesWindow : Window
    {
        private List<Category> _categories = new();

        public CategoriesWindow()
        {
            InitializeComponent();
            LoadCategories();
        }

        private void LoadCategories()
        {
            // The list control is bound to the same list instance this field holds.
            _categories = Database.GetCategories();
            CategoriesList.ItemsSource = _categories;
        }

        private void Refresh()
        {
            // Clearing the source first makes the list drop its old items before the newly queried
            // list is bound.
            CategoriesList.ItemsSource = null;
            CategoriesList.ItemsSource = Database.GetCategories();
        }

        private void Add_Click(object? sender, RoutedEventArgs e)
        {
            // Null, empty or whitespace-only input is ignored; otherwise the name is stored
            // trimmed, so "  Tools " becomes "Tools".
            if (string.IsNullOrWhiteSpace(NewCategoryBox.Text))
                return;

            try
            {
                Database.AddCategory(NewCategoryBox.Text.Trim());
                // The box is cleared only after the insert succeeds, so on error the typed name
                // stays.
                NewCategoryBox.Text = "";
                Refresh();
            }
            catch (System.Exception ex)
            {
                // The exception message is shown in a dialog owned by this window; the call is not
                // awaited, so the handler returns at once.
                new Window
                {
                    Width = 300,
                    Height = 150,
                    Title = "Error",
                    Content = new TextBlock
                    {
                        Text = ex.Message,
                        TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                        Margin = new Avalonia.Thickness(10)
                    }
                }.ShowDialog(this);
            }
        }

        private void Close_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void DeleteCategory_Click(object? sender, RoutedEventArgs e)
        {
            if (CategoriesList.SelectedItem is not Category category)
            {
                ShowMessage("Please select a category.");
                return;
            }

            // A category still referenced by products is kept, and the user is told why.
            if (Database.CategoryHasProducts(category.Id))
            {
                ShowMessage("This category cannot be deleted because products are using it.");
                return;
            }

            Database.DeleteCategory(category.Id);
            LoadCategories();
            ShowMessage("Category deleted.");
        }

        private void ShowMessage(string message)
        {
            var window = new Window
            {
                Width = 320,
                Height = 150,
                Title = "Information",
                Content = new TextBlock
                {
                    Text = message,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
                }
            };

            // Show opens the message without an owner and without blocking, so this window stays
            // usable.
            window.Show();
        }
    }
}
