/*
 * Lays out a PDF sales report with QuestPDF: a centered title, the period and generation time, a
 * six-column table with one row per sale, and a right-aligned grand total. The caller supplies the
 * sales list and a period label, and QuestPDF calls Compose when it generates the document.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using ShopManager.Models;

namespace ShopManager.Reports;

public class SalesReportPdf : IDocument
{
    private readonly List<SaleRecord> _sales;
    private readonly string _period;

    public SalesReportPdf(List<SaleRecord> sales, string period)
    {
        _sales = sales;
        _period = period;
    }

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            page.Margin(30);

            // Header
            page.Header()
                .Text("SHOP MANAGER – SALES REPORT")
                .SemiBold().FontSize(20)
                .AlignCenter();

            // Content
            page.Content().PaddingVertical(15).Column(col =>
            {
                col.Item().Text($"Period: {_period}");
                col.Item().Text($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}");

                col.Item().PaddingVertical(10);

                col.Item().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Date gets a fixed 120 points, Product takes all the width left over, and
                        // the four numeric columns are fixed at 50, 70, 70 and 80.
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                        columns.ConstantColumn(50);
                        columns.ConstantColumn(70);
                        columns.ConstantColumn(70);
                        columns.ConstantColumn(80);
                    });

                    // Header cells repeat at the top of each page when the table runs over several
                    // pages.
                    table.Header(header =>
                    {
                        header.Cell().Text("Date").SemiBold();
                        header.Cell().Text("Product").SemiBold();
                        header.Cell().Text("Qty").SemiBold();
                        header.Cell().Text("Unit").SemiBold();
                        header.Cell().Text("VAT").SemiBold();
                        header.Cell().Text("Total").SemiBold();
                    });

                    // Cells fill left to right, so each sale must add exactly six cells in column
                    // order, or every later row shifts.
                    foreach (var r in _sales)
                    {
                        table.Cell().Text(r.SoldAt);
                        table.Cell().Text(r.ProductName);
                        table.Cell().Text(r.Quantity.ToString());
                        // Money values print with two decimals, so 3.5 shows as 3.50.
                        table.Cell().Text(r.UnitPrice.ToString("0.00"));
                        table.Cell().Text(r.VatAmount.ToString("0.00"));
                        table.Cell().Text(r.TotalPrice.ToString("0.00"));
                    }
                });

                col.Item().PaddingTop(15);

                // Sums TotalPrice over the list, giving 0.00 when it is empty, rather than
                // recomputing from unit price and quantity.
                col.Item()
                    .AlignRight()
                    .Text($"TOTAL SALES: {_sales.Sum(s => s.TotalPrice):0.00}")
                    .SemiBold()
                    .FontSize(14);
            });
        });
    }
}
