namespace Fast.Model;

/// <summary>One cell of a header element: its content and optional span.</summary>
public sealed class HeaderCellDef
{
    public string? Text { get; set; }
    public CellStyle? Style { get; set; }
    /// <summary>
    /// Spans default to 1, meaning the cell covers only its own row and column.
    /// </summary>
    public int RowSpan { get; set; } = 1;
    public int ColSpan { get; set; } = 1;
}
