using System.Runtime.CompilerServices;

namespace Fast;

/// <summary>An inclusive rectangular cell range given by its two corner cells. The corners can
/// come in any order - range math normalizes to the bounding box.</summary>
public readonly record struct GridRange(int Row1, int Col1, int Row2, int Col2)
{
    /// <summary>
    /// Corners may come in any order, so every range test uses these normalized edges rather than
    /// Row1/Col1/Row2/Col2.
    /// </summary>
    public int Top => Math.Min(Row1, Row2);
    public int Bottom => Math.Max(Row1, Row2);
    public int Left => Math.Min(Col1, Col2);
    public int Right => Math.Max(Col1, Col2);

    /// <summary>True when cell <paramref name="row"/>, <paramref name="col"/> lies within this
    /// range.</summary>
    public bool Contains(int row, int col) =>
        row >= Top && row <= Bottom && col >= Left && col <= Right;

    /// <summary>True when this range overlaps <paramref name="other"/> (at least one shared
    /// cell).</summary>
    public bool Intersects(GridRange other) =>
        Top <= other.Bottom && Bottom >= other.Top &&
        Left <= other.Right && Right >= other.Left;

    /// <summary>The smallest range that contains both this range and <paramref name="other"/>.
    /// Matches Excel's Range.Union semantics: the result is simply the bounding box, so any cells
    /// between the two arguments are included even when the inputs are disjoint.</summary>
    public GridRange Union(GridRange other) =>
        new(Math.Min(Top, other.Top), Math.Min(Left, other.Left),
            Math.Max(Bottom, other.Bottom), Math.Max(Right, other.Right));

    /// <summary>The up-to-four rectangles covering this range minus <paramref name="cut"/> -
    /// above, below, left and right of the overlap. Empty when <paramref name="cut"/> covers this
    /// range entirely; the cut region itself is never part of the result.</summary>
    public IEnumerable<GridRange> Except(GridRange cut)
    {
        // With no overlap, the whole range comes back unchanged as the only piece.
        if (!Intersects(cut)) { yield return this; yield break; }
        // The overlap clipped to this range; the side pieces below use only its rows.
        var top = Math.Max(Top, cut.Top);
        var bottom = Math.Min(Bottom, cut.Bottom);
        var left = Math.Max(Left, cut.Left);
        var right = Math.Min(Right, cut.Right);
        // Top and bottom bands span the full width and the left and right bands only the overlap
        // rows, so no cell is yielded twice. For (0,0)-(9,9) minus (3,3)-(5,5): (0,0)-(2,9),
        // (6,0)-(9,9), (3,0)-(5,2), (3,6)-(5,9).
        if (top > Top) yield return new GridRange(Top, Left, top - 1, Right);
        if (bottom < Bottom) yield return new GridRange(bottom + 1, Left, Bottom, Right);
        if (left > Left) yield return new GridRange(top, Left, bottom, left - 1);
        if (right < Right) yield return new GridRange(top, right + 1, bottom, Right);
    }

    /// <summary>
    /// The two cells need not be ordered; the range normalizes them.
    /// </summary>
    public static GridRange FromCells(CellRef a, CellRef b) =>
        new(a.Row, a.Column, b.Row, b.Column);

    /// <summary>A single-cell range.</summary>
    public static GridRange Single(CellRef c) => new(c.Row, c.Column, c.Row, c.Column);
}

/// <summary>A stored merged-cell entry: anchored at the top-left cell of the merge; any other
/// cell that falls inside the span is considered covered by the merge.</summary>
public readonly record struct MergedRange(int Row, int Column, int RowSpan, int ColSpan)
{
    /// <summary>
    /// Spans count cells, so a span of 1 covers only the anchor row or column. For example, Row 2
    /// with RowSpan 3 covers rows 2-4.
    /// </summary>
    public GridRange ToRange() =>
        new(Row, Column, Row + RowSpan - 1, Column + ColSpan - 1);

    public bool Contains(int row, int col) => ToRange().Contains(row, col);
}

/// <summary>The active column-header sort: which column, and which direction. Toggling flips the
/// direction, Excel-style.</summary>
public sealed record SortDescriptor(int ColumnIndex, bool Ascending)
{
    /// <summary>
    /// `with` returns a new record on the same column; this instance keeps its direction.
    /// </summary>
    public SortDescriptor Toggled() => this with { Ascending = !Ascending };
}
