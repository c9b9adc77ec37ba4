namespace Fast.Model;

/// <summary>
/// Edits one cell definition in place; the definition is fetched or created once in the
/// constructor, so every call on this builder changes the same cell.
/// </summary>
public sealed class CellBuilder
{
    private readonly GridModel _model;
    private readonly int _row, _col;
    private readonly CellDef _def;

    public CellBuilder(GridModel model, int row, int col)
    {
        _model = model;
        _row = row;
        _col = col;
        _def = _model.GetOrCreateCell(row, col);
    }

    public CellBuilder Value(object? value)
    {
        _def.Value = value;
        _def.HasValue = true;
        return this;
    }

    /// <summary>
    /// Stores a value under a data key and displays it in this cell,
    /// clearing any binding the cell had.
    /// </summary>
    public CellBuilder Data(string key, object? value)
    {
        // The value goes both into the shared data entries and into the cell, and the binding is
        // dropped so the cell shows this literal value rather than a bound one.
        _model.SetDataEntry(key, value);
        _def.Binding = null;
        _def.Value = value;
        _def.HasValue = true;
        return this;
    }

    /// <summary>
    /// Binds this cell's displayed/edited value to an object-graph data key.
    /// A non-null <paramref name="index"/> is expanded per item by list binding groups.
    /// </summary>
    public CellBuilder Bind(string key, string propertyName, int? index = null)
    {
        _def.Binding = new CellBinding(key, propertyName, index);
        return this;
    }

    public CellBuilder Bind(string key, int index, string propertyName) =>
        Bind(key, propertyName, index);

    public CellBuilder Style(Action<StyleBuilder> configure)
    {
        var sb = new StyleBuilder();
        configure(sb);
        // The new settings are merged over the existing style, so repeated Style calls accumulate
        // instead of replacing earlier properties.
        _def.Style = CellStyle.Merge(sb.Result, _def.Style);
        return this;
    }

    public CellBuilder Rotation(double degrees) => Style(s => s.Rotation(degrees));

    public CellBuilder Span(int rowSpan, int colSpan)
    {
        // The merge is recorded on the model, anchored at this builder's row and column; span
        // values are passed through unchanged.
        _model.AddMerge(_row, _col, rowSpan, colSpan);
        return this;
    }

    /// <summary>
    /// Marks this cell as an editable choice source. The list may be empty
    /// (an intentionally closed dropdown).
    /// </summary>
    public CellBuilder SourceList(IEnumerable<object?> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // A list that is already read-only is kept as the same instance, so later changes to it
        // stay visible; any other sequence is copied once here.
        _def.SourceList = items as IReadOnlyList<object?> ?? [.. items];
        return this;
    }

    /// <summary>Typed convenience for <see cref="SourceList(IEnumerable{object?})"/>.</summary>
    public CellBuilder SourceList<T>(IEnumerable<T> items) =>
        SourceList(items.Cast<object?>());

    public CellBuilder ReadOnly(bool readOnly = true)
    {
        _def.IsReadOnly = readOnly;
        return this;
    }
}
