using System.Windows;
using System.Windows.Media;

namespace Fast.Grid;

/// <summary>Paints one kind of cell value.</summary>
public interface ICellViewer
{
    /// <summary>True when this viewer paints values of <paramref name="valueType"/> (or this <paramref name="value"/>).</summary>
    bool CanRender(Type valueType, object? value);

    void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx);

    /// <summary>The logical size the value needs, for auto-fit.</summary>
    Size MeasureContent(CellRenderContext ctx);
}

/// <summary>Creates the in-place editor for one kind of cell value.</summary>
public interface ICellEditorFactory
{
    bool CanEdit(Type valueType, object value, IReadOnlyList<object> sourceList);

    ICellEditor Create();
}

/// <summary>What the selection spans.</summary>
public enum SelectionKind
{
    None,
    Cells,
    Rows,
    Columns,
    All
}

/// <summary>A star rating of 0 to 5, shown as stars and edited as a number.</summary>
public sealed record Rating(int Stars)
{
    public override string ToString() => Stars.ToString(System.Globalization.CultureInfo.CurrentCulture);
}
