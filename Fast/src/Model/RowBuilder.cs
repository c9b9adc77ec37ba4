namespace Fast.Model;

public sealed class RowBuilder
{
    private readonly RowDef _def;

    public RowBuilder(GridModel model, int index)
    {
        // The row definition is created when absent; this builder edits it in place.
        _def = model.GetOrCreateRow(index);
    }

    public RowBuilder Height(double height)
    {
        _def.Height = height;
        return this;
    }

    /// <summary>Shortcut: replaces the <see cref="RowDef.HeaderText"/> in the row header.</summary>
    public RowBuilder Header(string text)
    {
        _def.HeaderText = text;
        return this;
    }

    /// <summary>
    /// Binds this row's automatic body cells to an object-graph data key.
    /// </summary>
    public RowBuilder Bind(string key, string propertyName, int? index = null)
    {
        _def.Binding = new CellBinding(key, propertyName, index);
        return this;
    }

    public RowBuilder Style(Action<StyleBuilder> configure)
    {
        var sb = new StyleBuilder();
        configure(sb);
        // New settings are merged over the row's existing style, not replacing it.
        _def.Style = CellStyle.Merge(sb.Result, _def.Style);
        return this;
    }
}
