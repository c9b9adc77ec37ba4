namespace Fast.Model;

/// <summary>
/// All properties are nullable so that null means "not set by this layer" and lets a lower layer
/// show through in Merge.
/// </summary>
public sealed record CellStyle
{
    public FastColor? Background { get; init; }
    public FastColor? Foreground { get; init; }
    public FastColor? Swatch { get; init; }
    public string? FontFamily { get; init; }
    public double? FontSize { get; init; }
    public bool? Bold { get; init; }
    public bool? Italic { get; init; }
    public HAlign? HAlign { get; init; }
    public VAlign? VAlign { get; init; }
    public double? Rotation { get; init; }
    public bool? WrapText { get; init; }
    public string? Format { get; init; }

    public static readonly CellStyle Empty = new();

    /// <summary>
    /// Property-wise overlay: each set value in high wins, and each null falls back to low.
    /// Example: high {Bold=true}, low {Bold=false, FontSize=12} gives {Bold=true, FontSize=12}.
    /// </summary>
    public static CellStyle Merge(CellStyle? high, CellStyle? low)
    {
        if (high is null)
        {
            // Never returns null. With both layers null the result is the shared Empty instance.
            return low ?? Empty;
        }

        if (low is null)
        {
            // Returns the high instance itself rather than a copy. Sharing it is harmless because
            // init-only properties cannot change after construction.
            return high;
        }

        return new CellStyle
        {
            Background = high.Background ?? low.Background,
            Foreground = high.Foreground ?? low.Foreground,
            Swatch     = high.Swatch ?? low.Swatch,
            FontFamily = high.FontFamily ?? low.FontFamily,
            FontSize   = high.FontSize ?? low.FontSize,
            Bold       = high.Bold ?? low.Bold,
            Italic     = high.Italic ?? low.Italic,
            HAlign     = high.HAlign ?? low.HAlign,
            VAlign     = high.VAlign ?? low.VAlign,
            Rotation   = high.Rotation ?? low.Rotation,
            WrapText   = high.WrapText ?? low.WrapText,
            Format     = high.Format ?? low.Format,
        };
    }

    /// <summary>
    /// Resolves the effective style of a cell, layered from lower to higher
    /// precedence: row, column, <b>shared parameter values</b>, then cell.
    /// <see cref="CellStyle.Empty"/> layers are transparent, so an empty cell is exactly the
    /// inherited style.
    /// </summary>
    public static CellStyle Resolve(CellStyle? cell, CellStyle? sharedParameterCell, CellStyle? column, CellStyle? row) =>
        Merge(cell, Merge(sharedParameterCell, Merge(column, row)));

    /// <summary>Two-layer (column, row) form of <see cref="Resolve(CellStyle?, CellStyle?, CellStyle?, CellStyle?)"/>.</summary>
    public static CellStyle Resolve(CellStyle? cell, CellStyle? column, CellStyle? row) =>
        Merge(cell, Merge(column, row));
}
