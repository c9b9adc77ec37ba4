using System;
using System.Collections.Generic;
using System.Windows.Media;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

// The exact set of settings a viewer needs to paint one cell, resolved once per cell
// by the renderer. Immutable: a viewer never re-derives any of this.
//
// Value, ValueType, and Style.Format are the only inputs to FormatValue(); the resolved
// typeface, size and foreground never influence the formatted text.
public readonly struct CellRenderContext
{
    /// <summary>
    /// The explicit constructor lets the Zoom, RasterScale and ViewRow initializers run under
    /// object-initializer syntax. default(CellRenderContext) skips them, leaving Zoom 0,
    /// RasterScale 0 and ViewRow 0.
    /// </summary>
    public CellRenderContext()
    {
    }

    public object? Value { get; init; }
    public Type? ValueType { get; init; }
    public CellStyle? Style { get; init; }

    /// <summary>Optional snapshot of the column's values; null when none is supplied.
    /// Not part of <see cref="FormatValue"/>.</summary>
    public System.Collections.Generic.IReadOnlyList<object>? SourceList { get; init; }

    public required ThemePalette Palette { get; init; }
    public required TextRenderCache TextCache { get; init; }

    // Resolved typeface/size/foreground/alignment. These ride along on the context; they
    // are deliberately NOT inputs to FormatValue().
    public required Typeface Typeface { get; init; }
    public double FontSize { get; init; }
    public required Brush Foreground { get; init; }
    public HAlign HAlign { get; init; }
    public VAlign VAlign { get; init; }
    public double Rotation { get; init; }   // degrees
    public bool Wrap { get; init; }
    public double PaddingX { get; init; }
    public double PaddingY { get; init; }

    /// <summary>
    /// Cell zoom factor for this cell. Identity 1.0.
    /// </summary>
    public double Zoom { get; init; } = 1.0;

    /// <summary>
    /// Raster (device-pixel) scale used when building text for this cell. Identity 1.0.
    /// </summary>
    public double RasterScale { get; init; } = 1.0;

    /// <summary>
    /// The absolute content-space row this cell was resolved for. -1 = unstamped.
    /// </summary>
    public int ViewRow { get; init; } = -1;

    /// <summary>
    /// The single shared value->display-string seam. Pure -- Value, ValueType
    /// and Style.Format only, no Typeface/FontSize influence.
    /// </summary>
    public string FormatValue()
    {
        // Null always formats as empty, before any type test.
        if (Value is null) return string.Empty;
        // Non-finite double/float can never be a useful decimal rendering -- empty is the
        // honest display.
        if (Value is double d && !double.IsFinite(d)) return string.Empty;
        if (Value is float f && !float.IsFinite(f)) return string.Empty;
        // Color values get the shared hex format (#AARRGGBB), NOT the generic ToString() fallback.
        if (Value is FastColor || Value is System.Windows.Media.Color) return Fast.Grid.Viewers.ColorViewer.FormatHex(Value);
        // Style.Format only affects IFormattable values; other types ignore it. Non-finite numbers
        // have already returned empty, so the format never sees NaN or infinity.
        if (Style?.Format is { } fmt && Value is IFormattable formattable)
            return formattable.ToString(fmt, System.Globalization.CultureInfo.CurrentCulture);
        // The default double pattern keeps at most four decimals and drops trailing zeros. For
        // example, 3.14159 becomes "3.1416" and 2.0 becomes "2", using the current culture's
        // separator.
        return Value switch
        {
            double number => number.ToString("0.####"),           // CurrentCulture
            DateTime dt => dt.ToString("g"),
            _ => Value?.ToString() ?? string.Empty,
        };
    }
    /// <summary>
    /// The shared value->cell-text paint seam: builds a TextSpec from the given text and
    /// this context's resolved typeface/size/foreground/alignment/rotation/wrap/padding.
    /// </summary>
    public TextSpec TextSpec(string text, bool underline = false) => new(
        text, Typeface, FontSize, Foreground, HAlign, VAlign, Rotation, Wrap, PaddingX, PaddingY, underline);
}
