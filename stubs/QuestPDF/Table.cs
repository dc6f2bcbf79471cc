// Stand-in for the QuestPDF library (not served here): tables of constant and relative columns.
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Cells filled row by row, left to right. A row is as tall as its tallest cell and is never split;
/// the header row is drawn again at the top of each page the table goes on to.
/// </summary>
public sealed class TableDescriptor
{
    private readonly List<(float Constant, float Relative)> _columns = [];
    private readonly List<Container> _header = [], _cells = [];

    internal TableDescriptor() { }

    public void ColumnsDefinition(Action<TableColumnsDescriptor> define) => define(new TableColumnsDescriptor(_columns));

    public void Header(Action<TableHeaderDescriptor> compose) => compose(new TableHeaderDescriptor(_header));

    public IContainer Cell() => AddCell(_cells);

    internal static IContainer AddCell(List<Container> cells)
    {
        var cell = new Container();
        cells.Add(cell);
        return cell;
    }

    internal IEnumerable<Block> Layout(float width)
    {
        // Constant columns take their width; relative ones share what is left by their weights.
        float rest = Math.Max(0, width - _columns.Sum(c => c.Constant)), weights = _columns.Sum(c => c.Relative);
        var widths = _columns.Select(c => c.Constant + (weights > 0 ? rest * c.Relative / weights : 0)).ToArray();
        if (widths.Length == 0)
            yield break;

        Block? header = _header.Count > 0 ? Block.Stack(Rows(_header, widths).ToList()) : null;
        if (header != null)
            yield return header;
        foreach (var row in Rows(_cells, widths))
            yield return row with { Repeat = header };
    }

    private static IEnumerable<Block> Rows(List<Container> cells, float[] widths)
    {
        for (int i = 0; i < cells.Count; i += widths.Length)
        {
            var row = cells.Skip(i).Take(widths.Length)
                .Select((cell, j) => Block.Stack(cell.Blocks(widths[j]).ToList())).ToList();
            yield return new Block(widths.Sum(), row.Max(b => b.Height), (c, x, y) =>
            {
                for (int j = 0; j < row.Count; j++)
                {
                    row[j].Draw?.Invoke(c, x, y);
                    x += widths[j];
                }
            });
        }
    }
}

public sealed class TableColumnsDescriptor
{
    private readonly List<(float Constant, float Relative)> _columns;

    internal TableColumnsDescriptor(List<(float, float)> columns) => _columns = columns;

    /// <summary>A column of a fixed width in points.</summary>
    public void ConstantColumn(float width) => _columns.Add((width, 0));

    /// <summary>A column sharing the width left over by constant columns, in proportion to size.</summary>
    public void RelativeColumn(float size = 1) => _columns.Add((0, size));
}

public sealed class TableHeaderDescriptor
{
    private readonly List<Container> _cells;

    internal TableHeaderDescriptor(List<Container> cells) => _cells = cells;

    public IContainer Cell() => TableDescriptor.AddCell(_cells);
}
