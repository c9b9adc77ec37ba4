namespace Fast.Model;

/// <summary>One row of a body.</summary>
public sealed class RowDef
{
    /// <summary>
    /// Absolute pixel height, or <see langword="null"/> for automatic height.
    /// The declared value becomes the live height at factory time.
    /// </summary>
    public double? Height { get; set; }

    /// <summary>Per-row style, overlaid between column and cell style.</summary>
    public CellStyle? Style { get; set; }

    /// <summary>Set when the row's cells all read one model property or field.</summary>
    public CellBinding? Binding { get; set; }

    /// <summary>
    /// Text of the grid's fixed data-row header cell for this row, or
    /// <see langword="null"/> for the blank cell.
    /// </summary>
    public string? HeaderText { get; set; }
}
