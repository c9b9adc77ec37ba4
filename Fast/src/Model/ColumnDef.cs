using System.Collections.Generic;

namespace Fast.Model;

/// <summary>One column of a body, all dimensions independent.</summary>
public sealed class ColumnDef
{
    /// <summary>Primary id key for <c>SetColumnVisible(bool, string)</c>.</summary>
    public string? Key { get; set; }

    /// <summary>Full caption text.</summary>
    public string? Title { get; set; }

    /// <summary>Short caption text, preferred for the grid header.</summary>
    public string? ShortTitle { get; set; }

    /// <summary>Caption tooltip.</summary>
    public string? Tooltip { get; set; }

    /// <summary>
    /// Matches the external <b>Translation.json</b> <c>CaptionKey</c>; the
    /// section resolves the three caption strings before construction.
    /// </summary>
    public string? CaptionKey { get; set; }

    /// <summary>This column's caption, built from <see cref="Title"/>, <see cref="ShortTitle"/> and <see cref="Tooltip"/>.</summary>
    public Caption Caption
    {
        // Builds a new Caption on every read. A null Title is passed on as "", so a caller reading
        // Caption never sees a null title.
        get => new Caption(Title ?? "", ShortTitle, Tooltip);
        // Overwrites all three caption fields with whatever the new caption holds, null included,
        // and leaves CaptionKey untouched. A round trip through this property can therefore turn a
        // null Title into "".
        set
        {
            Title = value.Title;
            ShortTitle = value.ShortTitle;
            Tooltip = value.Tooltip;
        }
    }

    /// <summary>Text shown in the grid header: the short title if not blank, otherwise the title.</summary>
    public string? GridHeader => Fast.Caption.NonBlank(ShortTitle) ?? Fast.Caption.NonBlank(Title);

    /// <summary>
    /// Absolute pixel width, or <see langword="null"/> for no absolute width
    /// (then <see cref="RelativeWidth"/> applies, otherwise the factory
    /// default). The declared value becomes the live width at factory time.
    /// </summary>
    public double? Width { get; set; }

    /// <summary>
    /// Share of the view's width: each such column's share of the total relative
    /// weight times the view width replaces <see cref="Width"/> after every mode
    /// switch. May be combined with <see cref="Width"/> as a minimum width.
    /// </summary>
    public double? RelativeWidth { get; set; }

    /// <summary>Per-column style, overlaid under <see cref="CellDef.Style"/>.</summary>
    public CellStyle? Style { get; set; }

    /// <summary>Column-header style (joins the grid's header theme dictionary).</summary>
    public CellStyle? HeaderStyle { get; set; }

    /// <summary>Set when the column's cells all read one model property or field.</summary>
    public CellBinding? Binding { get; set; }

    /// <summary>ValueType is set by the section.</summary>
    public System.Type? ValueType { get; set; }

    /// <summary>Column default source list.</summary>
    public IReadOnlyList<object>? SourceList { get; set; }

    /// <summary>Makes all the column's content pieces read-only.</summary>
    public bool IsReadOnly { get; set; }

    /// <summary>Drawing boolean value as check boxes.</summary>
    public bool? EditableIndicator { get; set; }

    /// <summary>First row number shown in this column, or <see langword="null"/> for none.</summary>
    public int? RowNumberStart { get; set; }

    /// <summary>Shared size group the column's width belongs to.</summary>
    public string? SharedSizeGroup { get; set; }
}
