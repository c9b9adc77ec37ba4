using System;
using System.Windows;
using System.Windows.Media;
using Fast.Model;

namespace Fast.Grid.Viewers;

/// <summary>Fallback viewer: FormatValue text + TextSpec + HAlign/VAlign/AllowWrap.</summary>
public sealed class TextViewer : ICellViewer
{
    /// <summary>Fallback for any value without a more specific viewer (except RowNumber).</summary>
    public bool CanRender(Type valueType, object? value) =>
        value is not RowNumber && TypeUtil.Strip(valueType) != typeof(RowNumber);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        string text = ctx.FormatValue();
        if (text.Length == 0) return;
        bounds = IdentityColorPaint.ApplySwatch(dc, bounds, ctx);
        bool autoWrap = ShouldAutoWrap(bounds, ctx, text);
        var spec = ctx.TextSpec(text) with { Wrap = autoWrap, VAlign = ctx.VAlign };
        ctx.TextCache.Draw(dc, bounds, in spec);
    }

    /// <summary>
    /// Tall cells (2+ grids) wrap the cell value even when the column base height is a single line.
    /// </summary>
    private static bool ShouldAutoWrap(Rect bounds, CellRenderContext ctx, string text)
    {
        // An explicit wrap setting always wins.
        if (ctx.Wrap) return true;
        if (text.Length == 0) return false;

        double innerW = System.Math.Max(0, bounds.Width - 2 * ctx.PaddingX);
        double innerH = System.Math.Max(0, bounds.Height - 2 * ctx.PaddingY);
        // Cells 4 units or less inside never wrap.
        if (innerW <= 4 || innerH <= 4) return false;

        double oneLine = ctx.TextCache.Measure("Ag", ctx.Typeface, ctx.FontSize).Height;
        // Wrapping starts only when at least about 1.6 lines fit, so single-line rows stay
        // unwrapped.
        if (innerH < oneLine * 1.6) return false;

        if (text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0)
            return true;

        var measured = ctx.TextCache.Measure(text, ctx.Typeface, ctx.FontSize);
        // The 0.5 tolerance stops rounding noise from wrapping text that just fits.
        return measured.Width > innerW + 0.5;
    }

    public Size MeasureContent(CellRenderContext ctx) =>
        IdentityColorPaint.Measure(ctx.TextCache.Measure(ctx.FormatValue(), ctx.Typeface, ctx.FontSize), ctx);
}
