/*
 * Avalonia window code-behind that only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace ShopManager.Views
{
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
