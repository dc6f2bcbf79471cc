// Stand-in for the QuestPDF library (not served here): the layout model behind the fluent calls.
using System.Collections.Concurrent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF;

/// <summary>
/// A piece of laid-out content that is never split across pages. Draw paints it with its top-left
/// corner at (x, y); a block without Draw is empty space. Repeat is drawn first when the block
/// opens a new page (a table's header row).
/// </summary>
internal sealed record Block(float Width, float Height, Action<SKCanvas, float, float>? Draw = null, Block? Repeat = null)
{
    public static Block Space(float height) => new(0, height);

    /// <summary>Moves the drawing right by dx and makes the block as wide as width.</summary>
    public Block Shift(float dx, float width) =>
        this with { Width = width, Draw = Draw == null ? null : (c, x, y) => Draw(c, x + dx, y) };

    /// <summary>Puts space above what is drawn first on a new page, so padding comes back there too.</summary>
    public Block Below(float space) =>
        this with { Repeat = Repeat == null ? Space(space) : Stack([Space(space), Repeat]) };

    /// <summary>One block made of several drawn top to bottom.</summary>
    public static Block Stack(List<Block> blocks) =>
        new(blocks.Aggregate(0f, (m, b) => Math.Max(m, b.Width)), blocks.Sum(b => b.Height), (c, x, y) =>
        {
            foreach (var b in blocks)
            {
                b.Draw?.Invoke(c, x, y);
                y += b.Height;
            }
        });
}

/// <summary>A slot whose content is laid out, at a given width, into blocks from top to bottom.</summary>
internal sealed class Container : IContainer
{
    private Func<float, IEnumerable<Block>>? _layout;

    public void Set(Func<float, IEnumerable<Block>> layout) => _layout = layout;

    public IEnumerable<Block> Blocks(float width) => _layout?.Invoke(width) ?? [];
}

internal static class Fonts
{
    private static readonly ConcurrentDictionary<SKFontStyleWeight, SKTypeface> Faces = new();

    /// <summary>Black text of the default family (DejaVu Sans through fontconfig) at the weight and size.</summary>
    public static SKPaint Paint(SKFontStyleWeight weight, float size) => new()
    {
        Typeface = Faces.GetOrAdd(weight, w => w == SKFontStyleWeight.Normal ? SKTypeface.Default
            : SKTypeface.FromFamilyName(null, w, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright) ?? SKTypeface.Default),
        TextSize = size,
        Color = SKColors.Black,
        IsAntialias = true,
    };
}
