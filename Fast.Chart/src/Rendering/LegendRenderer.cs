/*
 * Draws the series legend as a rounded box in the plot's top-right corner, 8 px in from the edges,
 * with a solid or dashed line swatch and a name on each row. MeasureBox repeats the same size
 * arithmetic to return that box without drawing, so the two methods must change together. At most
 * 12 entries are listed; after that a muted "+ N more..." row is added and counted in both the
 * width and the height.
 */
using System.Linq;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Rendering;

internal static class LegendRenderer
{
    public static void Draw(IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint,
        IReadOnlyList<(string Name, SKColor Color, bool Dashed)> entries)
    {
        if (entries.Count is 0)
        {
            return;
        }

        var theme = ctx.Theme;
        var plot = ctx.PlotRect;
        // With 15 entries, 12 rows are drawn plus one row reading "+ 3 more...", so the box holds
        // 13 rows.
        var liveCount = entries.Count > 12;
        var showCount = liveCount ? 12 : entries.Count;
        var h = font.Spacing + 2f;
        var maxNameW = 0f;
        for (var i = 0; i < showCount; i++)
        {
            maxNameW = Math.Max(maxNameW, font.MeasureText(entries[i].Name));
        }

        if (liveCount)
        {
            maxNameW = Math.Max(maxNameW, font.MeasureText($"+ {entries.Count - 12} more..."));
        }

        const float swatchW = 18f;
        const float pad = 8f;
        // The width is the widest name plus the 18 px swatch and 8 px of padding on each side; the
        // height is one (spacing + 2) row per line plus 8 px.
        var w = maxNameW + pad + swatchW + pad;
        var total = (showCount + (liveCount ? 1 : 0)) * h + pad;
        var box = new SKRect(plot.Right - w - 8, plot.Top + 8, plot.Right - 8, plot.Top + 8 + total);
        paint.Color = theme.LegendBackground;
        canvas.DrawRoundRect(box, 4, 4, paint);
        // The border, swatch and dash objects are created per call and disposed on return; only
        // the caller's paint is reused, for the fill and the text.
        using var border = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 1f, Color = theme.AxisLine };
        canvas.DrawRoundRect(box, 4, 4, border);
        using var swatchPaint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2f };
        using var dashEffect = SKPathEffect.CreateDash([4f, 3f], 0);
        // The first row's centre is half the padding plus half a row below the top, so the 8 px
        // padding is split evenly above and below the rows.
        var cy = box.Top + pad * 0.5f + h / 2f;
        for (var i = 0; i < showCount; i++)
        {
            var (name, color, dashed) = entries[i];
            swatchPaint.Color = color;
            // PathEffect is reset for solid entries because one swatch paint serves every row.
            swatchPaint.PathEffect = dashed ? dashEffect : null;
            canvas.DrawLine(box.Left + 6, cy, box.Left + 6 + swatchW, cy, swatchPaint);
            paint.Color = theme.Foreground;
            canvas.DrawText(name, box.Left + 6 + swatchW + 4, cy + font.Metrics.CapHeight / 2f, SKTextAlign.Left, font, paint);
            cy += h;
        }

        if (liveCount)
        {
            paint.Color = theme.MutedForeground;
            canvas.DrawText($"+ {entries.Count - 12} more...", box.Left + 6 + swatchW + 4, cy + font.Metrics.CapHeight / 2f, SKTextAlign.Left, font, paint);
        }
    }

    /// <summary>
    /// Returns null when there are no entries, matching Draw, which then draws nothing.
    /// </summary>
    public static SKRect? MeasureBox(IChartRenderContext ctx, SKFont font,
        IReadOnlyList<(string Name, SKColor Color, bool Dashed)> entries)
    {
        if (entries.Count is 0)
        {
            return null;
        }

        var plot = ctx.PlotRect;
        var liveCount = entries.Count > 12;
        var showCount = liveCount ? 12 : entries.Count;
        var h = font.Spacing + 2f;
        const float swatchW = 18f;
        const float pad = 8f;
        var maxNameW = 0f;
        for (var i = 0; i < showCount; i++)
        {
            maxNameW = Math.Max(maxNameW, font.MeasureText(entries[i].Name));
        }

        if (liveCount)
        {
            maxNameW = Math.Max(maxNameW, font.MeasureText($"+ {entries.Count - 12} more..."));
        }

        var w = maxNameW + pad + swatchW + pad;
        var total = (showCount + (liveCount ? 1 : 0)) * h + pad;
        return new SKRect(plot.Right - w - 8, plot.Top + 8, plot.Right - 8, plot.Top + 8 + total);
    }
}
