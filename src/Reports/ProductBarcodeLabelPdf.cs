/*
 * Builds one 80 by 40 millimetre label page for a single product, with everything centred in one
 * column. The page shows the product name on top, a Code128 barcode image made from the product's
 * barcode string, and that same string as text underneath. QuestPDF calls Compose when the
 * document is generated.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using ShopManager.Models;
using ShopManager.Utils;

namespace ShopManager.Reports;

/// <summary>
/// PDF 80x40 mm: этикетка товара — название, код (Code128), текст штрихкода под кодом.
/// </summary>
public class ProductBarcodeLabelPdf : IDocument
{
    private readonly Product _product;

    public ProductBarcodeLabelPdf(Product product)
    {
        _product = product;
    }

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Size(80, 40, Unit.Millimetre);
            // No unit is given, so the margin is 5 points rather than millimetres.
            page.Margin(5);

            page.Content().Column(col =>
            {
                col.Item().AlignCenter().Text(_product.Name)
                    .SemiBold().FontSize(9);

                col.Item().PaddingVertical(3);

                byte[] png = BarcodeGenerator.GenerateCode128Png(_product.Barcode);
                col.Item().AlignCenter().Image(png).FitWidth();

                col.Item().PaddingTop(2);

                col.Item().AlignCenter().Text(_product.Barcode)
                    .FontSize(8);
            });
        });
    }
}
