using System.ComponentModel;

namespace ShopManager.Models;

/// <summary>
/// One basket line. Quantity is edited in the basket, so it tells the list when it and Total
/// change.
/// </summary>
public class SaleItem : INotifyPropertyChanged
{
    private int _quantity;

    public event PropertyChangedEventHandler? PropertyChanged;

    public int ProductId { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal UnitPrice { get; set; }

    public int Quantity
    {
        get => _quantity;
        set
        {
            _quantity = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantity)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Total)));
        }
    }

    public decimal Total => UnitPrice * Quantity;
}
