using SkiaSharp;

namespace Fast.Chart.Core;

/// <summary>
/// Advanced options used by <see cref="ChartSurfaceMode.CompactCell"/> (dashboard sparklines)
/// and surface mixing. Ignored in <see cref="ChartSurfaceMode.Bare"/> and
/// <see cref="ChartSurfaceMode.Card"/>.
/// </summary>
public sealed class CompactCellOptions
{
    /// <summary>Inset from the control edge when <see cref="ChartSurfaceMode.CompactCell"/>.</summary>
    public float ContentPadX { get; set; }
    public float ContentPadY { get; set; }

    /// <summary>Paper within the plot border above the data when <see cref="ShowAxes"/>.</summary>
    public float PlotTopInset { get; set; }

    /// <summary>Right plot margin so the last bar is not flush with the border.</summary>
    public float PlotRightInset { get; set; }

    /// <summary>Font size override used by <see cref="ResolveFontSize"/>.</summary>
    public float? FontSize { get; set; }

    /// <summary>
    /// When true, the measurements reserve a band for each axis that has a TitleWithUnit.
    /// </summary>
    public bool ShowAxisTitles { get; set; }

    /// <summary>Lay out y and x axis strips around the plot.</summary>
    public bool ShowAxes { get; set; } = true;

    /// <summary>Left category column when <see cref="ShowAxes"/> is true.</summary>
    public float YAxisWidth { get; set; } = 30;

    /// <summary>Bottom tick band when <see cref="ShowAxes"/> is true.</summary>
    public float XAxisHeight { get; set; } = 14;

    /// <summary>Gap between the left y-tick labels and the y-axis title.</summary>
    public float YLabelGap { get; set; } = 3;

    /// <summary>
    /// Resolve the y tick-label font size from control bounds height.
    /// Falls back to <paramref name="boundsHeight"/> * 0.10 clamped to [7, 8] when
    /// <see cref="FontSize"/> is null.
    /// </summary>
    public float ResolveFontSize(float boundsHeight)
        => FontSize ?? Math.Max(7, Math.Min(8, boundsHeight * 0.10f));

    /// <summary>
    /// Measure the y-axis left margin width for the given view range and localization.
    /// </summary>
    public float MeasureYAxisWidth(SKFont font, AxisOptions yAxis, double yMin, double yMax, ChartLocalization? loc)
    {
        if (!yAxis.Visible)
        {
            return 0;
        }

        // The width comes from fixed sample strings rather than the actual tick labels, so the
        // margin does not change as the view range changes.
        float digits = Math.Max(font.MeasureText("999", null), font.MeasureText("-9.9", null));
        float ticksW = digits + YLabelGap + 2;

        // The title band is about one cap height plus 2 px. The result is never below 14 px, with
        // or without a title.
        if (ShowAxisTitles && yAxis.TitleWithUnit is not null)
        {
            // vertical title rotated 90 deg
            float titleBand = Math.Max(font.Metrics.CapHeight, font.Size * 0.85f) + 2;
            return Math.Max(14, ticksW + titleBand);
        }

        return Math.Max(14, ticksW);
    }

    /// <summary>
    /// Measure the x-axis bottom margin height.
    /// </summary>
    public float MeasureXAxisHeight(SKFont font, AxisOptions xAxis)
    {
        if (!xAxis.Visible)
        {
            return 0;
        }

        var fontMetrics = font.Metrics;
        // Ascent is negative, so Descent minus Ascent is one line height. The band is that height
        // plus 0.2 em and 1 px.
        float spacing = 0.2f * font.Size - fontMetrics.Ascent + fontMetrics.Descent + 1;
        if (ShowAxisTitles && xAxis.TitleWithUnit is not null)
        {
            // The title line sits 1.45 em below the axis instead of 0.2 em, and the band is at
            // least 2.5 em tall.
            float titleSpacing = 1.45f * font.Size - fontMetrics.Ascent + fontMetrics.Descent + 1;
            return Math.Max(2.5f * font.Size, Math.Max(spacing, titleSpacing));
        }

        // Never shorter than one em.
        return Math.Max(font.Size, spacing);
    }

    /// <summary>Distance from the x-axis line to tick labels (alignment constant).</summary>
    public static float XAxisLineOffset(float fontSize) => fontSize * 2.0f;

    /// <summary>
    /// Vertical gap from the axis line to the x tick labels.
    /// </summary>
    public static float XTickLabelDrop(float fontSize) => fontSize * 0.6f;
}

/// <summary>Immutable measurement inputs for arranging chart regions.</summary>
internal readonly struct ChartLayoutRequest
{
    public required SKRect Bounds { get; init; }
    public required ChartSurfaceMode Surface { get; init; }
    public required CompactCellOptions Compact { get; init; }
    public int TitleLines { get; init; }
    public float TitleLineHeight { get; init; }
    public float TickLabelHeight { get; init; }
    public bool XAxisVisible { get; init; }
    public bool XAxisTitled { get; init; }
    public bool YAxisVisible { get; init; }
    public bool YAxisTitled { get; init; }
    public float YLabelsWidth { get; init; }
    public float CompactYAxisWidth { get; init; }
    public float CompactXAxisHeight { get; init; }
}

/// <summary>Resolved plot + strip geometry for one chart layout pass.</summary>
internal readonly struct ChartLayoutResult
{
    public SKRect PlotRect { get; init; }
    public SKRect XAxisStrip { get; init; }
    public SKRect YAxisStrip { get; init; }
    public SKRect TitleRect { get; init; }
    public float ContentLeft { get; init; }
}

/// <summary>
/// Shared layout for all chart surface modes.
/// </summary>
internal static class ChartLayoutEngine
{
    public static ChartLayoutResult Arrange(in ChartLayoutRequest req)
    {
        var bounds = req.Bounds;
        float l = bounds.Left, t = bounds.Top, r = bounds.Right, b = bounds.Bottom;
        var compact = req.Compact;

        switch (req.Surface)
        {
            case ChartSurfaceMode.Bare:
                // Bare: the plot fills the bounds. The strips and title stay default empty rects,
                // so the axis-strip hit tests never match.
                return new() { PlotRect = bounds };
            case ChartSurfaceMode.CompactCell:
                if (compact.ShowAxes)
                {
                    l += compact.ContentPadX;
                    t += compact.ContentPadY;
                    r -= compact.ContentPadX;
                    b -= compact.ContentPadY;
                    var title = SKRect.Empty;
                    if (req.TitleLines > 0)
                    {
                        float th = req.TitleLines * req.TitleLineHeight;
                        title = new SKRect(l, t, r, t + th);
                        // There is a 2 px gap below the title here; Card uses 4 px.
                        t += th + 2;
                    }

                    // Priority: a positive option value, then a positive measured request value,
                    // otherwise the option value as it stands. The X height follows the same rule.
                    float yAxW = compact.YAxisWidth > 0 ? compact.YAxisWidth
                        : req.CompactYAxisWidth > 0 ? req.CompactYAxisWidth : compact.YAxisWidth;
                    float xAxH = compact.XAxisHeight > 0 ? compact.XAxisHeight
                        : req.CompactXAxisHeight > 0 ? req.CompactXAxisHeight : compact.XAxisHeight;
                    var plot = new SKRect(
                        l + yAxW,
                        t + compact.PlotTopInset,
                        r - compact.PlotRightInset,
                        b - xAxH);
                    // The Y strip runs from below the title to the plot bottom, so it covers the
                    // top inset as well.
                    var yAxis = new SKRect(l, t, l + yAxW, plot.Bottom);
                    // The X strip reaches r, past PlotRightInset.
                    var xAxis = new SKRect(plot.Left, plot.Bottom, r, b);
                    return new ChartLayoutResult
                    {
                        PlotRect = plot,
                        YAxisStrip = yAxis,
                        XAxisStrip = xAxis,
                        TitleRect = title,
                        ContentLeft = l,
                    };
                }

                // Without axes, the plot fills the padded area below any title.
                l += compact.ContentPadX;
                t += compact.ContentPadY;
                r -= compact.ContentPadX;
                b -= compact.ContentPadY;
                var titleRect = SKRect.Empty;
                if (req.TitleLines > 0)
                {
                    float th = req.TitleLines * req.TitleLineHeight;
                    titleRect = new SKRect(l, t, r, t + th);
                    t += th + 2;
                }

                return new ChartLayoutResult
                {
                    PlotRect = new SKRect(l, t, r, b),
                    TitleRect = titleRect,
                    ContentLeft = l,
                };
            default:
                // ChartSurfaceMode.Card
                var cardTitle = SKRect.Empty;
                if (req.TitleLines > 0)
                {
                    float th = req.TitleLines * req.TitleLineHeight;
                    cardTitle = new SKRect(l, t, r, t + th);
                    t += th + 4;
                }

                float xBand = req.TickLabelHeight;
                // Example with TickLabelHeight 12: 12 + 6 = 18 px, or 30 px with a title. A hidden
                // axis keeps 4 px.
                float xAxisH = req.XAxisVisible
                    ? xBand + 6 + (req.XAxisTitled ? xBand : 0)
                    : 4;
                // The Y title column is one tick-label height plus 2 px wide, and it is used only
                // when the axis is both visible and titled.
                float yAxisW = req.YAxisVisible && req.YAxisTitled ? xBand + 2 : 0;
                // The measured label width plus 8 px, or 4 px when the Y axis is hidden.
                float yTicksH = req.YAxisVisible ? req.YLabelsWidth + 8 : 4;
                var yStrip = new SKRect(l, t, l + yAxisW + yTicksH, b - xAxisH);
                var xStrip = new SKRect(l + yAxisW + yTicksH, b - xAxisH, r - 6, b);
                // The plot starts 2 px below the title band and keeps a 6 px right margin, the
                // same as the X strip.
                var cardPlot = new SKRect(yStrip.Right, t + 2, r - 6, xStrip.Top);
                return new ChartLayoutResult
                {
                    PlotRect = cardPlot,
                    XAxisStrip = xStrip,
                    YAxisStrip = yStrip,
                    TitleRect = cardTitle,
                    ContentLeft = l,
                };
        }
    }

    /// <summary>
    /// Vertical space the series fills for the given surface mode
    /// (excluding padding and, in <see cref="ChartSurfaceMode.CompactCell"/> with axes, the x-axis band).
    /// </summary>
    public static float EstimatePlotHeight(
        SKRect bounds,
        ChartSurfaceMode surface,
        CompactCellOptions compact,
        float xAxisHeight = 0f)
    {
        if (bounds.Height <= 0)
        {
            // With no height yet, a nominal 80 is returned.
            return 80;
        }

        // A positive measured height takes precedence over the option value.
        float xAxH = xAxisHeight > 0 ? xAxisHeight : compact.XAxisHeight;
        // Example (CompactCell with axes): height 100, pad 4, x band 14, top inset 2 gives 100 - 8
        // - 14 - 2 = 76. Card is estimated as 65% of the height, not through Arrange.
        return surface switch
        {
            ChartSurfaceMode.CompactCell when compact.ShowAxes
                => Math.Max(8, bounds.Height - compact.ContentPadY * 2f - xAxH - compact.PlotTopInset),
            ChartSurfaceMode.CompactCell
                => Math.Max(8, bounds.Height - compact.ContentPadY * 2f),
            ChartSurfaceMode.Bare => bounds.Height,
            _ => Math.Max(8, bounds.Height * 0.65f),
        };
    }
}
