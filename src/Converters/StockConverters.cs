using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace ShopManager.Converters;

/// <summary>
/// A stock value to a row background: out of stock (0 or less) is tinted grey, as the selling
/// legend shows it; any other stock leaves the row clear.
/// </summary>
public class StockAvailableConverter : IValueConverter
{
    protected static readonly IBrush OutOfStock = new SolidColorBrush(Color.Parse("#40808080"));
    protected static readonly IBrush LowStock = new SolidColorBrush(Color.Parse("#408B0000"));

    public virtual object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int stock && stock <= 0 ? OutOfStock : Brushes.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Also tints low stock (1 to 4, "less than 5") red, apart from out of stock.
/// </summary>
public class LowStockConverter : StockAvailableConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is int stock && stock > 0 && stock < 5 ? LowStock : base.Convert(value, targetType, parameter, culture);
}
