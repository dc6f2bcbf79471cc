// Stand-in for the QuestPDF library (not served here): documents, pages and PDF output through SkiaSharp.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>A document composed by a delegate instead of an IDocument class.</summary>
public sealed class Document : IDocument
{
    private readonly Action<IDocumentContainer> _compose;

    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    public static Document Create(Action<IDocumentContainer> compose) => new(compose);

    public void Compose(IDocumentContainer container) => _compose(container);
}

public static class DocumentExtensions
{
    /// <summary>Lays out every page set of the document and writes it as a PDF file at path.</summary>
    public static void GeneratePdf(this IDocument document, string path)
    {
        var pages = new PageList();
        document.Compose(pages);
        using var stream = File.Create(path);
        using var pdf = SKDocument.CreatePdf(stream);
        foreach (var page in pages)
            page.Render(pdf);
        pdf.Close();
    }

    private sealed class PageList : List<PageDescriptor>, IDocumentContainer
    {
        public void Page(Action<PageDescriptor> compose)
        {
            var page = new PageDescriptor();
            compose(page);
            Add(page);
        }
    }
}

/// <summary>
/// A page set: its size (A4 unless set), margin, a header drawn at the top of every page and the
/// content, which goes on to further pages when it passes the bottom margin.
/// </summary>
public sealed class PageDescriptor
{
    private float _width = 595, _height = 842, _margin;
    private readonly Container _header = new(), _content = new();

    internal PageDescriptor() { }

    public void Size(float width, float height, Unit unit = Unit.Point)
    {
        float scale = unit == Unit.Millimetre ? 72 / 25.4f : 1;
        _width = width * scale;
        _height = height * scale;
    }

    /// <summary>The same margin, in points, on all four sides.</summary>
    public void Margin(float value) => _margin = value;

    public IContainer Header() => _header;

    public IContainer Content() => _content;

    internal void Render(SKDocument pdf)
    {
        float width = _width - 2 * _margin, bottom = _height - _margin, y = 0;
        var header = Block.Stack(_header.Blocks(width).ToList());
        SKCanvas canvas = null!;
        bool pageEmpty = true;

        void NewPage()
        {
            canvas = pdf.BeginPage(_width, _height);
            header.Draw?.Invoke(canvas, _margin, _margin);
            y = _margin + header.Height;
            pageEmpty = true;
        }

        NewPage();
        foreach (var block in _content.Blocks(width))
        {
            if (y + block.Height > bottom && !pageEmpty)
            {
                // Space that does not fit is dropped rather than carried over.
                if (block.Draw == null)
                    continue;
                pdf.EndPage();
                NewPage();
                if (block.Repeat is { } repeat)
                {
                    repeat.Draw?.Invoke(canvas, _margin, y);
                    y += repeat.Height;
                }
            }
            block.Draw?.Invoke(canvas, _margin, y);
            y += block.Height;
            pageEmpty = false;
        }
        pdf.EndPage();
    }
}
