/*
 * Edits one HeaderCellDef in place through chained calls; GridModelFluent's HeaderCell and
 * RowHeaderCell create or fetch the definition, run the configure action and raise the change
 * afterward.
 */
namespace Fast.Model;

public sealed class HeaderCellBuilder
{
    private readonly HeaderCellDef _def;

    public HeaderCellBuilder(HeaderCellDef def)
    {
        _def = def;
    }

    public HeaderCellBuilder Text(string text)
    {
        _def.Text = text;
        return this;
    }

    public HeaderCellBuilder Span(int rowSpan, int colSpan)
    {
        // Values below one become one, e.g. Span(0, 3) stores RowSpan 1 and ColSpan 3.
        _def.RowSpan = Math.Max(1, rowSpan);
        _def.ColSpan = Math.Max(1, colSpan);
        return this;
    }

    public HeaderCellBuilder Style(Action<StyleBuilder> configure)
    {
        var sb = new StyleBuilder();
        configure(sb);
        _def.Style = CellStyle.Merge(sb.Result, _def.Style);
        return this;
    }

    /// <summary>Rotates the header cell's content anti-clockwise (Excel's convention); see the column/cell equivalents.</summary>
    public HeaderCellBuilder Rotation(double degrees) => Style(s => s.Rotation(degrees));
}
