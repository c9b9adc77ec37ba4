namespace Fast.Model;

/// <summary>
/// Edits one column definition in place, creating it at the index when absent; width and style
/// changes also reach the other columns of its shared-size group.
/// </summary>
public sealed class ColumnBuilder
{
    private readonly GridModel _model;
    private readonly int _index;
    private readonly ColumnDef _def;

    public ColumnBuilder(GridModel model, int index)
    {
        _model = model;
        _index = index;
        _def = _model.GetOrCreateColumn(index);
    }

    /// <summary>The index this builder targets (the existing index when addressed by key).</summary>
    public int Index => _index;

    public ColumnBuilder Key(string key)
    {
        _def.Key = key;
        return this;
    }

    public ColumnBuilder Title(string text)
    {
        _def.Title = text;
        // A shorthand is derived only when none is set yet, so an explicit ShortTitle survives
        // later Title calls.
        if (Fast.Caption.NonBlank(_def.ShortTitle) is null)
        {
            string d = Fast.Caption.Abbreviate(text, 10);
            // A derived shorthand equal to the full title adds nothing and is stored as null.
            _def.ShortTitle = string.Equals(d, text, StringComparison.Ordinal) ? null : d;
        }
        return this;
    }

    /// <summary>
    /// Gives the column a separate shorthand for display in condensed
    /// contexts (tiling). Independent of the full <see cref="Title(string)"/> title.
    /// </summary>
    public ColumnBuilder ShortTitle(string text)
    {
        _def.ShortTitle = Fast.Caption.NonBlank(text);
        return this;
    }

    /// <summary>
    /// Sets the column's tooltip text. A blank string clears it.
    /// </summary>
    public ColumnBuilder Tooltip(string text)
    {
        _def.Tooltip = Fast.Caption.NonBlank(text);
        return this;
    }

    /// <summary>
    /// Declares the whole caption in one statement: full title, optional short title
    /// (defaulted via <see cref="Caption.Abbreviate(string, int)"/> when omitted), and
    /// optional tooltip (defaulting to the title). Any shorthand equal to the title
    /// is not stored.
    /// </summary>
    public ColumnBuilder Caption(string title, string? shortTitle = null, string? tooltip = null)
    {
        // With neither shorthand nor tooltip given the caption is completed from the title alone;
        // otherwise any missing part defaults to a 10-character abbreviation or to the title
        // itself.
        _def.Caption = shortTitle is null && tooltip is null
            ? Fast.Caption.Complete(title, null)
            : new Fast.Caption(title, shortTitle ?? Fast.Caption.Abbreviate(title, 10), tooltip ?? title);
        // A shorthand identical to the title is dropped, so condensed display falls back to the
        // title.
        if (string.Equals(_def.ShortTitle, _def.Title, StringComparison.Ordinal))
            _def.ShortTitle = null;
        return this;
    }

    public ColumnBuilder Caption(Fast.Caption caption)
    {
        _def.Caption = caption;
        return this;
    }

    /// <summary>
    /// Declares the column's caption from localized text.
    /// </summary>
    public ColumnBuilder Caption(LocalizedText text) => Caption(Fast.Caption.FromLocalized(text));

    public ColumnBuilder CaptionKey(string key)
    {
        _def.CaptionKey = key;
        return this;
    }

    /// <summary>
    /// Assigns or clears a shared-size group. Whitespace-only and empty values
    /// normalize to null; other values are trimmed.
    /// </summary>
    public ColumnBuilder SharedSizeGroup(string? group)
    {
        // Blank values become null before trimming, so "  " clears the group while " a " stores
        // "a".
        _def.SharedSizeGroup = Fast.Caption.NonBlank(group)?.Trim();
        return this;
    }

    public ColumnBuilder Width(double width)
    {
        _def.Width = width;
        // A fixed width replaces any relative sizing; leaving the weight set would leave two
        // conflicting width rules on the column.
        _def.RelativeWidth = null;
        // Same-width contract: a group is one width, whatever the order of the
        // Width/RelativeWidth calls.
        foreach (int g in _model.GetSharedGroupColumns(_index))
        {
            // The column itself is skipped because it was already set above.
            if (g == _index)
                continue;
            ColumnDef other = _model.GetOrCreateColumn(g);
            other.Width = width;
            other.RelativeWidth = null;
        }
        return this;
    }

    /// <summary>
    /// Sizes the column so its width share relative to other relative columns equals
    /// <paramref name="weight"/>. <paramref name="minWidth"/> is the floor the column
    /// keeps when resizing the viewport.
    /// </summary>
    public ColumnBuilder RelativeWidth(double weight = 1d, double minWidth = 4d)
    {
        // The weight has a small positive floor, so zero or negative weights still leave the
        // column a share; for example a weight of 0 becomes 0.0001.
        _def.RelativeWidth = Math.Max(0.0001, weight);
        // Under relative sizing Width holds the minimum width, never less than 4; a minWidth of 2
        // becomes 4.
        _def.Width = Math.Max(4d, minWidth);
        // Same-width contract: the group's other members take the same sizing.
        foreach (int g in _model.GetSharedGroupColumns(_index))
        {
            if (g == _index)
                continue;
            ColumnDef other = _model.GetOrCreateColumn(g);
            other.RelativeWidth = _def.RelativeWidth;
            other.Width = _def.Width;
        }
        return this;
    }

    /// <summary>
    /// Sets the column's value type as a typed fact: <see cref="RowNumber"/> renders
    /// as the consecutive row index, and numeric types default to right alignment
    /// (text alignment wins; see <see cref="CellAlign"/>). Unset by default — the
    /// grid never infers types from values.
    /// </summary>
    public ColumnBuilder Type(Type valueType)
    {
        _def.ValueType = valueType;
        // An explicit alignment wins over the type's default.
        if (_def.Style?.HAlign is not null)
            return this;
        HAlign align = CellAlign.For(valueType, null);
        // Left is the plain default, so only types with a different default alignment add a style
        // entry.
        if (align != HAlign.Left)
        {
            Style(s => s.Alignment(align));
        }
        return this;
    }

    /// <summary>Generic convenience for <see cref="Type(Type)"/>: a row-number column is
    /// <c>Type&lt;RowNumber&gt;()</c>.</summary>
    public ColumnBuilder Type<T>() => Type(typeof(T));

    /// <summary>
    /// Declares the column shows the consecutive row number, optionally <paramref name="start"/>ing at a value other than 1. Forces read-only; an explicit alignment wins over the right-aligned default.
    /// </summary>
    public ColumnBuilder RowNumber(int start = 1)
    {
        _def.ValueType = typeof(RowNumber);
        _def.RowNumberStart = start;
        _def.IsReadOnly = true;
        // Right alignment is applied only when no alignment exists yet, so an earlier explicit
        // alignment is kept.
        if (_def.Style?.HAlign is null)
        {
            AlignRight();
        }
        return this;
    }

    public ColumnBuilder ReadOnly(bool readOnly = true)
    {
        _def.IsReadOnly = readOnly;
        return this;
    }

    /// <summary>
    /// Per-column override for the top-right editable indicator.
    /// <see langword="true"/> forces the indicator on, <see langword="false"/>
    /// suppresses it, <see langword="null"/> (default) restores grid-wide
    /// <see cref="GridConfig.ShowEditableIndicatorDefault"/> behavior.
    /// </summary>
    public ColumnBuilder EditableIndicator(bool? editable)
    {
        _def.EditableIndicator = editable;
        return this;
    }

    /// <summary>
    /// Binds this column's automatic cells to an object-graph data key. Cells with a
    /// non-null <paramref name="index"/> are expanded per item by list binding groups.
    /// </summary>
    public ColumnBuilder Bind(string key, string propertyName, int? index = null)
    {
        _def.Binding = new CellBinding(key, propertyName, index);
        return this;
    }

    public ColumnBuilder Bind(string key, int index, string propertyName) =>
        Bind(key, propertyName, index);

    public ColumnBuilder Style(Action<StyleBuilder> configure)
    {
        var sb = new StyleBuilder();
        configure(sb);
        _def.Style = CellStyle.Merge(sb.Result, _def.Style);
        // A change to a shared column applies to every column of its group.
        _model.ApplySharedColumnStyle(_index, sb.Result);
        return this;
    }

    public ColumnBuilder HeaderStyle(Action<StyleBuilder> configure)
    {
        var sb = new StyleBuilder();
        configure(sb);
        _def.HeaderStyle = CellStyle.Merge(sb.Result, _def.HeaderStyle);
        return this;
    }

    /// <summary>
    /// Rotates the content of the column's cells <paramref name="degrees"/> anti-clockwise
    /// (Excel's convention). Only the content turns; the cell stays the normal upright cell.
    /// </summary>
    public ColumnBuilder Rotation(double degrees) => Style(s => s.Rotation(degrees));

    /// <summary>
    /// Rotates the content of the column's header cell <paramref name="degrees"/> anti-clockwise
    /// (Excel's convention). Only the content turns; the header cell itself stays upright.
    /// </summary>
    public ColumnBuilder HeaderRotation(double degrees) => HeaderStyle(s => s.Rotation(degrees));

    /// <summary>
    /// Makes this column's automatic cells left-aligned. Alignment is expressed as
    /// persistent style (inherits to rows/columns/cells), not an IGridHost call.
    /// </summary>
    public ColumnBuilder AlignLeft() => Style(s => s.Alignment(HAlign.Left));

    public ColumnBuilder AlignCenter() => Style(s => s.Alignment(HAlign.Center));

    public ColumnBuilder AlignRight() => Style(s => s.Alignment(HAlign.Right));

    /// <summary>
    /// Sets a display format for this column's values: a composite pattern
    /// (e.g. <c>"{0:C}"</c>); see <see cref="CellStyle.Format"/>.
    /// </summary>
    public ColumnBuilder Format(string format) => Style(s => s.Format(format));

    /// <summary>
    /// Marks every automatic cell of this column as an editable choice source.
    /// See <see cref="CellBuilder.SourceList(IEnumerable{object?})"/>.
    /// </summary>
    public ColumnBuilder SourceList(IEnumerable<object?> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // A list that is already read-only is kept by reference; other sequences are copied once
        // here.
        _def.SourceList = items as IReadOnlyList<object?> ?? [.. items];
        return this;
    }

    /// <summary>Typed convenience for <see cref="SourceList(IEnumerable{object?})"/>.</summary>
    public ColumnBuilder SourceList<T>(IEnumerable<T> items) =>
        SourceList(items.Cast<object?>());
}
