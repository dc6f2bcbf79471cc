using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace ShopManager.Views;

public class AddSupplierWindow : Window
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox NameBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox ContactBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox PhoneBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox EmailBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBox AddressBox;
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal global::Avalonia.Controls.TextBlock ErrorText;
    public string SupplierName => NameBox.Text?.Trim() ?? "";
    public string ContactName => ContactBox.Text?.Trim() ?? "";
    public string Phone => PhoneBox.Text?.Trim() ?? "";
    public string Email => EmailBox.Text?.Trim() ?? "";
    public string Address => AddressBox.Text?.Trim() ?? "";

    public AddSupplierWindow()
    {
        InitializeComponent();
    }

    private void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(SupplierName))
        {
            ErrorText.Text = "Supplier name is required.";
            ErrorText.IsVisible = true;
            return;
        }
        Close(true);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) => Close(false);

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
        var nameScope = this.FindNameScope();
        NameBox = nameScope?.Find<global::Avalonia.Controls.TextBox>("NameBox");
        ContactBox = nameScope?.Find<global::Avalonia.Controls.TextBox>("ContactBox");
        PhoneBox = nameScope?.Find<global::Avalonia.Controls.TextBox>("PhoneBox");
        EmailBox = nameScope?.Find<global::Avalonia.Controls.TextBox>("EmailBox");
        AddressBox = nameScope?.Find<global::Avalonia.Controls.TextBox>("AddressBox");
        ErrorText = nameScope?.Find<global::Avalonia.Controls.TextBlock>("ErrorText");
    }
}
