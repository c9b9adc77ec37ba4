/*
 * Decides how a cell's identity color (Style.Swatch) appears under IdentityColorDisplay.Current.
 * It can be a fill, a chip to the left of the content, or, for bool cells, a halo, a swatch beside
 * the checkbox or a background. Viewers call ApplySwatch before drawing their content and draw
 * into the rect it returns, and Measure adds the same reserved width. ContentBounds gives that
 * rect without drawing, for hit tests. Throughout, a color with alpha 0 counts as absent and a
 * zoom of 0 or less is treated as 1.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Config;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid.Viewers;

/// <summary>
/// Paints entity identity color from <see cref="CellStyle.Swatch"/> per Options (swatch / checkbox / background).
/// </summary>
internal static class IdentityColorPaint
{
    /// <summary>
    /// Chip side and gap, in units at zoom 1; together they reserve 16 × zoom, for example 24 at
    /// zoom 1.5.
    /// </summary>
    public const double SwatchSize = 10;
    public const double SwatchGap = 6;

    public static bool UseChip => IdentityColorDisplay.Current.UseSwatch;
    public static bool UseCheckboxHalo => IdentityColorDisplay.Current.CheckboxMode == CheckboxIdentityMode.Halo;
    public static bool UseCheckboxSwatch => IdentityColorDisplay.Current.CheckboxMode == CheckboxIdentityMode.Swatch;
    public static bool UseCheckboxBackground => IdentityColorDisplay.Current.CheckboxMode == CheckboxIdentityMode.Background;

    public static bool IsBoolCell(Type? valueType, object? value = null) =>
        value is bool || TypeUtil.Strip(valueType) == typeof(bool);

    /// <summary>Effective fill for the cell rect (explicit background wins; else identity per display mode).</summary>
    public static FastColor? FillColor(CellStyle? style, Type? valueType = null, object? value = null)
    {
        // An explicit non-transparent background always wins over the identity color.
        if (style?.Background is { } bg && bg.A > 0)
            return bg;
        if (style?.Swatch is not { } sw || sw.A == 0)
            return null;
        // Bool cells get the identity fill only in the Background checkbox mode; other cells
        // follow UseBackground.
        if (IsBoolCell(valueType, value))
            return UseCheckboxBackground ? sw : null;
        return IdentityColorDisplay.Current.UseBackground ? sw : null;
    }

    public static Brush? FillBrush(CellStyle? style, ThemePalette palette, Type? valueType = null, object? value = null)
    {
        if (FillColor(style, valueType, value) is not { } color)
            return null;
        return palette.BrushOf(color);
    }

    public static bool HasSwatch(CellRenderContext ctx)
    {
        if (ctx.Style?.Swatch is not { } sw || sw.A == 0) return false;
        // Bool cells show a swatch only in the Swatch checkbox mode; other cells follow UseChip.
        if (IsBoolCell(ctx.ValueType, ctx.Value))
            return UseCheckboxSwatch;
        return UseChip;
    }

    public static Rect ContentBounds(Rect bounds, CellRenderContext ctx)
    {
        // Bool cells keep their full bounds because their swatch sits beside the checkbox rather
        // than at the left edge.
        if (!HasSwatch(ctx) || IsBoolCell(ctx.ValueType, ctx.Value)) return bounds;
        double zoom = ctx.Zoom > 0 ? ctx.Zoom : 1;
        double reserved = (SwatchSize + SwatchGap) * zoom;
        return new Rect(bounds.X + reserved, bounds.Y, System.Math.Max(0, bounds.Width - reserved), bounds.Height);
    }

    public static Rect ApplySwatch(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (!HasSwatch(ctx) || ctx.Style?.Swatch is not { } sw) return bounds;
        double zoom = ctx.Zoom > 0 ? ctx.Zoom : 1;
        double size = SwatchSize * zoom;
        double x = bounds.X + ctx.PaddingX;
        // The chip starts at the left padding and is centered vertically, with corners rounded by
        // 2 × zoom.
        double y = bounds.Y + (bounds.Height - size) / 2;
        dc.DrawRoundedRectangle(ctx.Palette.BrushOf(sw), null, new Rect(x, y, size, size), 2 * zoom, 2 * zoom);
        return ContentBounds(bounds, ctx);
    }

    public static void ApplyCheckboxSwatch(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (!HasSwatch(ctx) ||
            !TryGetCheckboxSwatchRect(bounds, ctx.HAlign, ctx.PaddingX, ctx.Zoom, out var rect) ||
            ctx.Style?.Swatch is not { } sw)
            return;

        double zoom = ctx.Zoom > 0 ? ctx.Zoom : 1;
        dc.DrawRoundedRectangle(ctx.Palette.BrushOf(sw), null, rect, 2 * zoom, 2 * zoom);
    }

    public static bool TryGetCheckboxSwatchRect(Rect bounds, HAlign hAlign, double paddingX, double zoom, out Rect swatchRect)
    {
        swatchRect = default;
        double scale = zoom > 0 ? zoom : 1;
        if (!BoolCheckRender.TryGetVisualRect(bounds, hAlign, paddingX, scale, out var visualRect))
            return false;

        double size = SwatchSize * scale;
        // The swatch sits one scaled gap to the right of the checkbox visual and is centered
        // vertically; no rect exists when BoolCheckRender yields no visual rect.
        swatchRect = new Rect(visualRect.Right + SwatchGap * scale, bounds.Y + (bounds.Height - size) / 2, size, size);
        return true;
    }

    public static Size Measure(Size content, CellRenderContext ctx)
    {
        if (!HasSwatch(ctx)) return content;
        double zoom = ctx.Zoom > 0 ? ctx.Zoom : 1;
        double chip = (SwatchSize + SwatchGap) * zoom;
        // Content 40×14 at zoom 1 with a swatch becomes 56×14; the height is at least the chip
        // size.
        return new Size(content.Width + chip, System.Math.Max(content.Height, SwatchSize * zoom));
    }

    public static Brush? HaloBrush(CellRenderContext ctx)
    {
        // Returns a brush only in Halo mode with a visible swatch; the cell type is not checked
        // here.
        if (!UseCheckboxHalo || ctx.Style?.Swatch is not { } sw || sw.A == 0)
            return null;
        return ctx.Palette.BrushOf(sw);
    }
}
