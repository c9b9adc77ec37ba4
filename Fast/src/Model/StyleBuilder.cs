namespace Fast.Model;

/// <summary>
/// Collects only the properties that are set, starting from CellStyle.Empty; each setter replaces
/// the immutable style with a modified copy.
/// </summary>
public sealed class StyleBuilder
{
    private CellStyle _style = CellStyle.Empty;

    public CellStyle Result => _style;

    public StyleBuilder Background(FastColor color)
    {
        _style = _style with { Background = color };

        return this;
    }

    public StyleBuilder Background(string hex) => Background(FastColor.FromHex(hex));

    public StyleBuilder Foreground(FastColor color)
    {
        _style = _style with { Foreground = color };

        return this;
    }

    public StyleBuilder Foreground(string hex) => Foreground(FastColor.FromHex(hex));

    public StyleBuilder Swatch(FastColor color)
    {
        _style = _style with { Swatch = color };

        return this;
    }

    public StyleBuilder Swatch(string hex) => Swatch(FastColor.FromHex(hex));

    /// <summary>Background and a matching contrast foreground.</summary>
    public StyleBuilder ContrastingBackground(FastColor color) =>
        Background(color).Foreground(color.ContrastForeground());

    public StyleBuilder ContrastingBackground(string hex) => ContrastingBackground(FastColor.FromHex(hex));

    public StyleBuilder FontFamily(string family)
    {
        _style = _style with { FontFamily = family };

        return this;
    }

    public StyleBuilder FontSize(double size)
    {
        _style = _style with { FontSize = size };

        return this;
    }

    public StyleBuilder Bold(bool bold = true)
    {
        _style = _style with { Bold = bold };

        return this;
    }

    public StyleBuilder Italic(bool italic = true)
    {
        _style = _style with { Italic = italic };

        return this;
    }

    public StyleBuilder Alignment(HAlign align)
    {
        _style = _style with { HAlign = align };

        return this;
    }

    public StyleBuilder VerticalAlignment(VAlign align)
    {
        _style = _style with { VAlign = align };

        return this;
    }

    /// <summary>
    /// Rotates the cell's content anti-clockwise (Excel's convention) by
    /// <paramref name="degrees"/>; only the content turns, the cell stays upright.
    /// </summary>
    public StyleBuilder Rotation(double degrees)
    {
        _style = _style with { Rotation = degrees };

        return this;
    }

    public StyleBuilder Wrap(bool wrap = true)
    {
        _style = _style with { WrapText = wrap };

        return this;
    }

    /// <summary>
    /// Sets a display format: a composite pattern (e.g. <c>"{0:C}"</c>,
    /// <c>"{0:d}"</c>). Rides through inheritance like any style (column format +
    /// per-cell <c>Bold().Format("{0:D}")</c> composition); see <see cref="CellStyle.Format"/>.
    /// </summary>
    public StyleBuilder Format(string format)
    {
        _style = _style with { Format = format };

        return this;
    }
}
