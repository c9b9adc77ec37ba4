/*
 * Draws axis decorations on a Skia canvas: grid lines, tick marks, tick labels, titles and "×10"
 * exponent markers, using the view range and data-to-pixel mappings from an IChartRenderContext.
 * DrawFull and DrawCompact fetch ticks from each axis's resolved tick provider and skip any tick
 * that maps more than half a pixel outside the plot rectangle. Each returns the tick sets' shared
 * exponents, which the caller then passes to DrawExponentMarkers. DrawCompact also returns the
 * X-axis line position, which DrawCompactPlotFrame and DrawExponentMarkers accept. The caller's
 * paint is restyled and recoloured here and left in that state.
 */
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Axes;

internal static class AxisRenderer
{
    /// <summary>
    /// Takes the widest Y tick label for the current Y view range, with a floor of 20, so an empty
    /// label set still yields 20 rather than 0.
    /// </summary>
    public static float MeasureYLabelWidth(IChartRenderContext ctx, SKFont font, AxisOptions yAxis)
    {
        var ticks = yAxis.ResolveTickProvider().GetTicks(ctx.ViewYMin, ctx.ViewYMax, yAxis.MaxTicks, ctx.Localization);
        float w = 0;
        foreach (var label in ticks.Labels)
            w = Math.Max(w, font.MeasureText(label));
        return Math.Max(w, 20);
    }

    /// <summary>
    /// An axis's exponent stays null when that axis is hidden, so no marker is drawn for it later.
    /// </summary>
    public static (int? xExponent, int? yExponent) DrawFull(
        IChartRenderContext ctx, SKCanvas canvas, SKFont font, SKPaint paint, AxisOptions xAxis, AxisOptions yAxis)
    {
        int? xExp = null;
        int? yExp = null;
        var theme = ctx.Theme;
        var plot = ctx.PlotRect;
        // Both stroke paints are created and disposed here; antialiasing is off so the 1-px lines
        // stay sharp.
        using var gridLine = new SKPaint { IsAntialias = false, Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = theme.GridLine };
        using var tickLine = new SKPaint { IsAntialias = false, Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = theme.AxisLine };
        paint.Style = SKPaintStyle.Fill;

        if (xAxis.Visible)
        {
            var xTicks = xAxis.ResolveTickProvider().GetTicks(ctx.ViewXMin, ctx.ViewXMax, xAxis.MaxTicks, ctx.Localization);
            xExp = xTicks.SharedExponent;
            paint.Color = theme.Foreground;
            for (int i = 0; i < xTicks.Ticks.Length; i++)
            {
                float px = ctx.XToPx(xTicks.Ticks[i]);
                // The half-pixel tolerance keeps edge ticks lost to float error; for example, a
                // tick that maps to plot.Right + 0.3 is still drawn.
                if (px < plot.Left - 0.5f || px > plot.Right + 0.5f)
                    continue;
                canvas.DrawLine(px, plot.Top, px, plot.Bottom, gridLine);
                canvas.DrawLine(px, plot.Bottom, px, plot.Bottom + 4, tickLine);
                // Ascent and descent come from the font metrics; this baseline places the bottom
                // of the label's descent one line spacing below the end of the 4 px tick.
                canvas.DrawText(xTicks.Labels[i], px, plot.Bottom + 4 + font.Spacing - font.Metrics.Descent, SKTextAlign.Center, font, paint);
            }

            var xTitle = xAxis.TitleWithUnit;
            if (xTitle is not null)
            {
                paint.Color = theme.Foreground;
                // The title baseline sits one descent above the bottom of the X axis strip, so
                // descenders stay inside the strip.
                canvas.DrawText(xTitle, plot.MidX, ctx.XAxisStrip.Bottom - font.Metrics.Descent, SKTextAlign.Center, font, paint);
            }
        }

        if (yAxis.Visible)
        {
            var yTicks = yAxis.ResolveTickProvider().GetTicks(ctx.ViewYMin, ctx.ViewYMax, yAxis.MaxTicks, ctx.Localization);
            yExp = yTicks.SharedExponent;
            paint.Color = theme.Foreground;
            for (int i = 0; i < yTicks.Ticks.Length; i++)
            {
                float py = ctx.YToPx(yTicks.Ticks[i]);
                if (py < plot.Top - 0.5f || py > plot.Bottom + 0.5f)
                    continue;
                canvas.DrawLine(plot.Left, py, plot.Right, py, gridLine);
                canvas.DrawLine(plot.Left - 4, py, plot.Left, py, tickLine);
                // Labels are right-aligned 6 px left of the plot, which leaves 2 px clear of the 4
                // px tick; adding half the cap height centres capital letters on the grid line.
                canvas.DrawText(yTicks.Labels[i], plot.Left - 6, py + font.Metrics.CapHeight / 2, SKTextAlign.Right, font, paint);
            }

            var yTitle = yAxis.TitleWithUnit;
            if (yTitle is not null)
            {
                paint.Color = theme.Foreground;
                // Save and Restore bracket the translate and rotate, so drawing after the title is
                // not rotated.
                canvas.Save();
                // The rotation origin is half a line spacing plus 2 right of the strip's left
                // edge, at the plot's vertical middle; after -90° the title reads bottom to top,
                // centred there.
                float cx = ctx.YAxisStrip.Left + font.Spacing / 2 + 2;
                canvas.Translate(cx, plot.MidY);
                canvas.RotateDegrees(-90);
                canvas.DrawText(yTitle, 0, font.Metrics.CapHeight / 2, SKTextAlign.Center, font, paint);
                canvas.Restore();
            }
        }

        return (xExp, yExp);
    }

    /// <summary>
    /// Compact layout draws both axes whatever their Visible flag says. It draws no tick marks and
    /// uses thinner, translucent grid lines, and it draws titles only when ShowAxisTitles is set
    /// and the axis has a title.
    /// </summary>
    public static (int? xExponent, int? yExponent, float xAxisLineY) DrawCompact(
        IChartRenderContext ctx,
        SKCanvas canvas,
        SKFont font,
        SKPaint paint,
        AxisOptions xAxis,
        AxisOptions yAxis,
        CompactCellOptions compact)
    {
        var theme = ctx.Theme;
        var plot = ctx.PlotRect;
        var strip = ctx.XAxisStrip;
        var yStrip = ctx.YAxisStrip;

        // Alpha 110 of 255 makes the grid lines less than half opaque.
        using var gridLine = new SKPaint { IsAntialias = false, Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f, Color = theme.GridLine.WithAlpha(110) };
        paint.Style = SKPaintStyle.Fill;
        paint.Color = theme.Foreground;

        bool hasXTitle = compact.ShowAxisTitles && xAxis.TitleWithUnit is not null;
        bool hasYTitle = compact.ShowAxisTitles && yAxis.TitleWithUnit is not null;

        // Y tick labels are right-aligned a fixed gap to the left of the plot.
        float yLabelRight = plot.Left - compact.YLabelGap;
        var m = font.Metrics;

        // Keep the X-axis line on the plot, then centre digits and title inside the reserved slot.
        float xAxisLineY = plot.Bottom;
        // Metrics.Ascent is negative, so subtracting it moves the baseline down. With size 10 and
        // ascent -9, the baseline is bottom + 2 + 9, so glyph tops start 0.2 font sizes below the
        // axis line.
        float xLabelBaseline = xAxisLineY + 0.2f * font.Size - m.Ascent;
        float xTitleBaseline = 0;

        if (hasXTitle)
            xTitleBaseline = xAxisLineY + 1.45f * font.Size - m.Ascent;

        var xTicks = xAxis.ResolveTickProvider().GetTicks(ctx.ViewXMin, ctx.ViewXMax, xAxis.MaxTicks, ctx.Localization);
        for (int i = 0; i < xTicks.Ticks.Length; i++)
        {
            float px = ctx.XToPx(xTicks.Ticks[i]);
            if (px < plot.Left - 0.5f || px > plot.Right + 0.5f)
                continue;
            canvas.DrawLine(px, plot.Top, px, xAxisLineY, gridLine);
            canvas.DrawText(xTicks.Labels[i], px, xLabelBaseline, SKTextAlign.Center, font, paint);
        }

        if (hasXTitle)
        {
            float titleY = xTitleBaseline > 0
                ? xTitleBaseline
                : xAxisLineY + 1.45f * font.Size - m.Ascent;
            // The title is centred on the X strip's middle rather than the plot's, unlike in
            // DrawFull.
            canvas.DrawText(xAxis.TitleWithUnit!, strip.MidX, titleY, SKTextAlign.Center, font, paint);
        }

        var yTicks = yAxis.ResolveTickProvider().GetTicks(ctx.ViewYMin, ctx.ViewYMax, yAxis.MaxTicks, ctx.Localization);
        for (int i = 0; i < yTicks.Ticks.Length; i++)
        {
            float py = ctx.YToPx(yTicks.Ticks[i]);
            if (py < plot.Top - 0.5f || py > plot.Bottom + 0.5f)
                continue;
            canvas.DrawLine(plot.Left, py, plot.Right, py, gridLine);
            // Half the cap height down minus half the descent up centres the label's visible
            // glyphs on the grid line.
            float baseline = py + font.Metrics.CapHeight * 0.5f - font.Metrics.Descent * 0.5f;
            canvas.DrawText(yTicks.Labels[i], yLabelRight, baseline, SKTextAlign.Right, font, paint);
        }

        if (hasYTitle)
        {
            canvas.Save();
            // The rotation origin sits half a cap height plus 1 right of the Y strip's left edge,
            // tighter than DrawFull's half line spacing plus 2.
            float cx = yStrip.Left + font.Metrics.CapHeight * 0.5f + 1f;
            canvas.Translate(cx, plot.MidY);
            canvas.RotateDegrees(-90);
            canvas.DrawText(yAxis.TitleWithUnit!, 0, font.Metrics.CapHeight * 0.5f, SKTextAlign.Center, font, paint);
            canvas.Restore();
        }

        // The exponents are returned whether or not the titles were drawn; xAxisLineY here always
        // equals plot.Bottom.
        return (xTicks.SharedExponent, yTicks.SharedExponent, xAxisLineY);
    }

    /// <summary>Left (Y) and bottom (X) plot spines.</summary>
    public static void DrawCompactPlotFrame(SKCanvas canvas, SKPaint paint, SKRect plot, float xAxisLineY)
    {
        // Only the stroke style and width are set; the line colour is whatever the caller left on
        // paint.
        paint.Style = SKPaintStyle.Stroke;
        paint.StrokeWidth = 0.8f;
        // The left spine ends at xAxisLineY rather than plot.Bottom, so it meets the bottom spine
        // where the X axis line is drawn.
        canvas.DrawLine(plot.Left, plot.Top, plot.Left, xAxisLineY, paint);
        canvas.DrawLine(plot.Left, xAxisLineY, plot.Right, xAxisLineY, paint);
    }

    /// <summary>
    /// A marker is drawn only for a visible axis whose exponent is non-null and non-zero. The Y
    /// marker sits one line spacing below the plot top and 4 px in; the X marker sits at the left
    /// end of the X axis line.
    /// </summary>
    public static void DrawExponentMarkers(
        IChartRenderContext ctx,
        SKCanvas canvas,
        SKFont font,
        SKPaint paint,
        AxisOptions xAxis,
        AxisOptions yAxis,
        int? xExponent,
        int? yExponent,
        float? xAxisLineY = null)
    {
        var plot = ctx.PlotRect;

        paint.Color = ctx.Theme.Foreground;
        paint.Style = SKPaintStyle.Fill;

        // Markers use the axis text font, drawn as "×10" + superscript exponent.
        float yMarkerY = plot.Top + font.Spacing;
        if (yAxis.Visible && yExponent is { } yExp && yExp != 0)
        {
            DrawExponentMarker(canvas, font, paint, plot.Left + 4, yMarkerY, yExp);
            yMarkerY += font.Spacing * 0.85f;
        }

        if (xAxis.Visible && xExponent is { } xExp && xExp != 0)
        {
            // ×10^n sits at the left end of the X-axis line, just above it.
            float baseline = (xAxisLineY ?? plot.Bottom) - 2;
            DrawExponentMarker(canvas, font, paint, plot.Left + 4, baseline, xExp);
        }
    }

    /// <summary>
    /// The exponent is drawn after the measured width of "×10" so the two read as one token.
    /// </summary>
    private static void DrawExponentMarker(SKCanvas canvas, SKFont font, SKPaint paint, float x, float y, int exponent)
    {
        canvas.DrawText("×10", x, y, SKTextAlign.Left, font, paint);
        float coeffWidth = font.MeasureText("×10");
        // The superscript font is 72% of the base size and is owned and disposed here; its
        // baseline is raised 0.38 font sizes. At size 10, the exponent is drawn at 7.2 and raised
        // 3.8.
        using var expFont = new SKFont(font.Typeface, font.Size * 0.72f, 1, 0);
        canvas.DrawText(exponent.ToString(), x + coeffWidth, y - font.Size * 0.38f, SKTextAlign.Left, expFont, paint);
    }
}
