// Stand-in for the QuestPDF library (not served here): padding, alignment, columns, text and images.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public static class ContainerExtensions
{
    private static Container Slot(IContainer container) => (Container)container;

    /// <summary>Fills the container with a child slot whose blocks wrap turns into the container's.</summary>
    private static IContainer Wrap(IContainer container, Func<Container, float, IEnumerable<Block>> wrap)
    {
        var child = new Container();
        Slot(container).Set(width => wrap(child, width));
        return child;
    }

    public static IContainer PaddingVertical(this IContainer container, float value) =>
        Wrap(container, (child, width) =>
            [Block.Space(value), .. child.Blocks(width).Select(b => b.Below(value)), Block.Space(value)]);

    public static IContainer PaddingTop(this IContainer container, float value) =>
        Wrap(container, (child, width) => [Block.Space(value), .. child.Blocks(width).Select(b => b.Below(value))]);

    public static IContainer AlignCenter(this IContainer container) => Align(container, 0.5f);

    public static IContainer AlignRight(this IContainer container) => Align(container, 1);

    private static IContainer Align(IContainer container, float factor) =>
        Wrap(container, (child, width) =>
            child.Blocks(width).Select(b => b.Shift(Math.Max(0, width - b.Width) * factor, width)));

    public static void Column(this IContainer container, Action<ColumnDescriptor> compose)
    {
        var column = new ColumnDescriptor();
        compose(column);
        Slot(container).Set(column.Layout);
    }

    public static TextDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor(text ?? "");
        Slot(container).Set(descriptor.Layout);
        return descriptor;
    }

    /// <summary>An encoded image (PNG, JPEG), scaled to the available width with its aspect ratio kept.</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] data)
    {
        var descriptor = new ImageDescriptor(data);
        Slot(container).Set(descriptor.Layout);
        return descriptor;
    }

    public static void Table(this IContainer container, Action<TableDescriptor> compose)
    {
        var table = new TableDescriptor();
        compose(table);
        Slot(container).Set(table.Layout);
    }
}

/// <summary>Items stacked from top to bottom, with Spacing points between them.</summary>
public sealed class ColumnDescriptor
{
    private readonly List<Container> _items = [];
    private float _spacing;

    internal ColumnDescriptor() { }

    public void Spacing(float value) => _spacing = value;

    public IContainer Item()
    {
        var item = new Container();
        _items.Add(item);
        return item;
    }

    internal IEnumerable<Block> Layout(float width) =>
        _items.SelectMany((item, i) => i == 0 ? item.Blocks(width) : item.Blocks(width).Prepend(Block.Space(_spacing)));
}

/// <summary>Text in black, 12 points and regular weight unless set, wrapped by words to the width.</summary>
public sealed class TextDescriptor
{
    private readonly string _text;
    private float _size = 12, _align;
    private SKFontStyleWeight _weight = SKFontStyleWeight.Normal;

    internal TextDescriptor(string text) => _text = text;

    public TextDescriptor FontSize(float value) { _size = value; return this; }

    public TextDescriptor Bold() { _weight = SKFontStyleWeight.Bold; return this; }

    public TextDescriptor SemiBold() { _weight = SKFontStyleWeight.SemiBold; return this; }

    public TextDescriptor AlignCenter() { _align = 0.5f; return this; }

    /// <summary>One block per line, so long text can go on to the next page.</summary>
    internal IEnumerable<Block> Layout(float width)
    {
        var paint = Fonts.Paint(_weight, _size);
        float ascent = paint.FontMetrics.Ascent;
        foreach (var line in Lines(paint, width))
        {
            var block = new Block(paint.MeasureText(line), paint.FontSpacing,
                (c, x, y) => c.DrawText(line, x, y - ascent, paint));
            yield return _align == 0 ? block : block.Shift(Math.Max(0, width - block.Width) * _align, width);
        }
    }

    private IEnumerable<string> Lines(SKPaint paint, float width)
    {
        foreach (var paragraph in _text.Replace("\r", "").Split('\n'))
        {
            var line = "";
            foreach (var word in paragraph.Split(' '))
            {
                var next = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && paint.MeasureText(next) > width)
                {
                    yield return line;
                    next = word;
                }
                // A word wider than the whole line is broken between characters.
                while (next.Length > 1 && paint.MeasureText(next) > width)
                {
                    int n = next.Length - 1;
                    while (n > 1 && paint.MeasureText(next[..n]) > width)
                        n--;
                    yield return next[..n];
                    next = next[n..];
                }
                line = next;
            }
            yield return line;
        }
    }
}

/// <summary>An image drawn across the whole available width, as tall as its aspect ratio makes it.</summary>
public sealed class ImageDescriptor
{
    private readonly SKImage _image;

    internal ImageDescriptor(byte[] data) =>
        _image = SKImage.FromEncodedData(data) ?? throw new ArgumentException("The image data could not be decoded.", nameof(data));

    /// <summary>Scales the image to the available width, which is also what it does without this call.</summary>
    public ImageDescriptor FitWidth() => this;

    internal IEnumerable<Block> Layout(float width)
    {
        float height = width * _image.Height / _image.Width;
        yield return new Block(width, height, (c, x, y) => c.DrawImage(_image, SKRect.Create(x, y, width, height)));
    }
}
