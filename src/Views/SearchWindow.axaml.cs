/*
 * Lets the user pick a product: the list is loaded once, filtered by name on each search, and the
 * window closes returning the chosen Product, or null on cancel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ShopManager.Data;
using ShopManager.Models;

namespace ShopManager.Views
{
    public partial class SearchWindow : Window
    {
        private List<Product> _allProducts = new List<Product>();

        public SearchWindow()
        {
            InitializeComponent();
            // Loaded only here, so products added while the window is open do not appear.
            _allProducts = Database.GetProducts();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            string query = SearchBox.Text?.Trim().ToLower();
            // A blank or whitespace-only query clears the results instead of listing every
            // product.
            if (string.IsNullOrEmpty(query))
            {
                ResultsList.ItemsSource = null;
                return;
            }

            // Case-insensitive substring match, so "mil" finds "Milk".
            var results = _allProducts.Where(p =>
                p.Name.ToLower().Contains(query)).ToList();

            ResultsList.ItemsSource = results;
        }

        private void Result_DoubleClick(object sender, Avalonia.Input.TappedEventArgs e)
        {
            // With nothing selected, the window stays open.
            if (ResultsList.SelectedItem is Product p)
                Close(p);
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            if (ResultsList.SelectedItem is Product p)
                Close(p);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
            => Close(null);
    }
}
