using System.Windows;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

/// <summary>
/// Logical (unzoomed) geometry of a grid: column x, view-row y, header band sizes, and the cells
/// a viewport shows. Offsets are prefix sums rebuilt lazily after <see cref="Invalidate"/>.
/// </summary>
public sealed class GridLayoutEngine
{
    private readonly GridModel _model;
    private readonly ThemePalette _palette;
    private double[]? _colX;
    private double[]? _rowY;
    private double? _globalRowHeightOverride;

    public GridLayoutEngine(GridModel model, ThemePalette palette)
    {
        _model = model;
        _palette = palette;
        _model.Changed += Invalidate;
    }

    /// <summary>One height for every row that has none of its own (null uses the theme layout default).</summary>
    public double? GlobalRowHeightOverride
    {
        get => _globalRowHeightOverride;
        set
        {
            _globalRowHeightOverride = value;
            Invalidate();
        }
    }

    /// <summary>Logical size of the body area the grid last rendered.</summary>
    public double ViewportWidthLogical { get; private set; }

    public double ViewportHeightLogical { get; private set; }

    /// <summary>Total height of the column header rows.</summary>
    public double HeaderHeight => GetHeaderRowsSpanHeight(0, _model.ColumnHeaderRows);

    /// <summary>Total width of the row header columns.</summary>
    public double RowHeaderTotalWidth => GetRowHeaderColsSpanWidth(0, _model.RowHeaderColumns);

    /// <summary>Forgets the cached offsets; call after sizes or dimensions changed outside the model's events.</summary>
    public void Invalidate()
    {
        _colX = null;
        _rowY = null;
    }

    public void SetViewportWidthLogical(double width) => ViewportWidthLogical = Math.Max(0, width);

    public void SetViewportHeightLogical(double height) => ViewportHeightLogical = Math.Max(0, height);

    public double GetColWidth(int col)
    {
        if (col < 0 || col >= _model.ColumnCount)
            return 0;
        return Math.Max(0, _model.GetColumn(col)?.Width ?? _palette.DefaultColumnWidth);
    }

    /// <summary>Height of a view row: its own height, else the global override, else the layout default.</summary>
    public double GetRowHeight(int viewRow)
    {
        if (viewRow < 0 || viewRow >= _model.RowCount)
            return 0;
        var own = _model.GetRow(_model.ViewToModelRow(viewRow))?.Height;
        return Math.Max(0, own ?? _globalRowHeightOverride ?? _palette.DefaultRowHeight);
    }

    /// <summary>Left edge of a column relative to the body; a column past the end gives the total width.</summary>
    public double GetColX(int col)
    {
        var x = _colX ??= PrefixSums(_model.ColumnCount, GetColWidth);
        return x[Math.Clamp(col, 0, x.Length - 1)];
    }

    /// <summary>Top edge of a view row relative to the body; a row past the end gives the total height.</summary>
    public double GetRowY(int viewRow)
    {
        var y = _rowY ??= PrefixSums(_model.RowCount, GetRowHeight);
        return y[Math.Clamp(viewRow, 0, y.Length - 1)];
    }

    public double TotalWidth => GetColX(_model.ColumnCount);

    public double TotalHeight => GetRowY(_model.RowCount);

    public Rect GetCellRect(int viewRow, int col) =>
        new(GetColX(col), GetRowY(viewRow), GetColWidth(col), GetRowHeight(viewRow));

    public Rect GetRangeRect(GridRange range)
    {
        var x = GetColX(range.Left);
        var y = GetRowY(range.Top);
        return new Rect(x, y, Math.Max(0, GetColX(range.Right + 1) - x), Math.Max(0, GetRowY(range.Bottom + 1) - y));
    }

    /// <summary>The rect of the cell, grown to its merge, and the view range it covers.</summary>
    public (Rect, GridRange) GetEffectiveCellRect(int viewRow, int col)
    {
        var range = _model.GetEffectiveViewRange(viewRow, col);
        return (GetRangeRect(range), range);
    }

    /// <summary>Top of a column header row within the header band.</summary>
    public double HeaderRowY(int headerRow) => GetHeaderRowsSpanHeight(0, headerRow);

    public double GetHeaderRowsSpanHeight(int start, int count)
    {
        var sum = 0.0;
        for (var r = start; r < start + count; r++)
            sum += _model.ColumnHeaderRowHeights.TryGetValue(r, out var h) ? h : _palette.HeaderRowHeight;
        return sum;
    }

    /// <summary>Left of a row header column within the row header band.</summary>
    public double RowHeaderColX(int headerCol) => GetRowHeaderColsSpanWidth(0, headerCol);

    public double GetRowHeaderColsSpanWidth(int start, int count)
    {
        var sum = 0.0;
        for (var c = start; c < start + count; c++)
            sum += _model.RowHeaderColumnWidths.TryGetValue(c, out var w) ? w : _palette.RowHeaderWidth;
        return sum;
    }

    /// <summary>The view rows and columns that intersect the logical window at (<paramref name="x"/>, <paramref name="y"/>).</summary>
    public (int firstRow, int lastRow, int firstCol, int lastCol) GetVisibleRange(double x, double y, double width, double height)
    {
        var (firstCol, lastCol) = Span(_model.ColumnCount, GetColX, x, width);
        var (firstRow, lastRow) = Span(_model.RowCount, GetRowY, y, height);
        return (firstRow, lastRow, firstCol, lastCol);
    }

    /// <summary>The view row at a logical body y (clamped to the rows; -1 with no rows).</summary>
    public int RowAt(double y) => IndexAt(_model.RowCount, GetRowY, y);

    /// <summary>The column at a logical body x (clamped to the columns; -1 with no columns).</summary>
    public int ColAt(double x) => IndexAt(_model.ColumnCount, GetColX, x);

    private static double[] PrefixSums(int count, Func<int, double> size)
    {
        var sums = new double[count + 1];
        for (var i = 0; i < count; i++)
            sums[i + 1] = sums[i] + size(i);
        return sums;
    }

    private static (int First, int Last) Span(int count, Func<int, double> edge, double start, double length)
    {
        if (count == 0)
            return (0, -1);
        var first = IndexAt(count, edge, start);
        var last = first;
        while (last + 1 < count && edge(last + 1) < start + length)
            last++;
        return (first, last);
    }

    private static int IndexAt(int count, Func<int, double> edge, double position)
    {
        if (count == 0)
            return -1;
        // Binary search over the prefix sums for the last edge at or before the position.
        int lo = 0, hi = count - 1;
        while (lo < hi)
        {
            var mid = (lo + hi + 1) / 2;
            if (edge(mid) <= position)
                lo = mid;
            else
                hi = mid - 1;
        }

        return lo;
    }
}
