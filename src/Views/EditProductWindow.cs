using System.Globalization;
using ShopManager.Models;

namespace ShopManager.Views;

/// <summary>
/// The product form filled from a product; after Save, EditedProduct is that product (same Id)
/// with the form's values.
/// </summary>
public class EditProductWindow : AddProductWindow
{
    private readonly Product _product;

    public EditProductWindow(Product product)
    {
        _product = product;
        Title = "Edit Product";
        NameBox.Text = product.Name;
        BarcodeBox.Text = product.Barcode;
        StockBox.Text = product.StockQuantity.ToString();
        BuyPriceBox.Text = product.BuyPriceExVat.ToString("0.00", CultureInfo.InvariantCulture);
        SellPriceBox.Text = product.SellPriceIncVat.ToString("0.00", CultureInfo.InvariantCulture);
        CategoryBox.SelectedItem = CategoryBox.Items.OfType<Category>().FirstOrDefault(c => c.Id == product.CategoryId);
        SupplierBox.SelectedItem = SupplierBox.Items.OfType<Supplier>().FirstOrDefault(s => s.Id == product.SupplierId);
        ExpiryDateBox.Text = product.ExpiryDate;
        VatExemptBox.IsChecked = product.IsVatExempt;
    }

    public Product EditedProduct => new()
    {
        Id = _product.Id,
        Name = ProductName,
        Barcode = Barcode,
        StockQuantity = Stock,
        BuyPriceExVat = BuyPriceExVat,
        SellPriceIncVat = SellPriceIncVat,
        CategoryId = CategoryId,
        SupplierId = SupplierId,
        ExpiryDate = ExpiryDate,
        IsVatExempt = IsVatExempt,
        IsActive = _product.IsActive,
        CreatedAt = _product.CreatedAt
    };
}
