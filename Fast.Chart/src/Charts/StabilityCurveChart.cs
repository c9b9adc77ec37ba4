/*
 * Plots injection responses from the first series and computes that series' Y mean and sample
 * standard deviation afresh on each use, with no caching. ComputeFullRange widens an automatic Y
 * range to cover ±3.4σ and, optionally, zero. DrawContent draws the mean and σ bands beneath the
 * series lines and markers. HitTest reports the injection number, the Y value and the z-score of
 * the first point within 6 px of the pointer.
 */
using Fast.Chart.Axes;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Charts;

/// <summary>
/// Labeled injection-area curve: mean line (x̄), ±1/2/3σ dashed lines, hit-test for exact values.
/// </summary>
public sealed class StabilityCurveChart : ChartBase
{
    public bool ShowStdDevLines { get; set; } = true;

    public bool ShowMeanLine { get; set; } = true;

    /// <summary>When true, Y range always includes 0 (auto range only).</summary>
    public bool AutoZoomFromZero { get; set; } = true;

    public StabilityCurveChart()
    {
        XAxis.Title = "Injection";
        YAxis.Title = "Response";
        YAxis.LabelStyle = AxisLabelStyle.ScientificMantissa;
    }

    /// <summary>
    /// An empty or missing series yields (0, 0). The n-1 divisor is clamped to 1, so a single point
    /// gives std 0 rather than NaN. For Y = 2, 4, 6, the mean is 4, varSum is 8 and std is sqrt(8 /
    /// 2) = 2.
    /// </summary>
    private (double Mean, double Std) Stats()
    {
        var s = Series.FirstOrDefault();
        if (s is null || s.Count == 0)
            return (0, 0);

        var n = s.Count;
        double sum = 0;
        for (int i = 0; i < n; i++)
            sum += s.Y[i];
        var mean = sum / n;

        double varSum = 0;
        for (int i = 0; i < n; i++)
        {
            var d = s.Y[i] - mean;
            varSum += d * d;
        }

        var std = Math.Sqrt(varSum / Math.Max(1, n - 1));
        return (mean, std);
    }

    protected override (double xMin, double xMax, double yMin, double yMax) ComputeFullRange()
    {
        var (xMin, xMax, yMin, yMax) = base.ComputeFullRange();

        if (FixedYRange is null)
        {
            if (ShowStdDevLines)
            {
                var (mean, std) = Stats();
                // Using 3.4σ rather than 3σ leaves room for the ±3σ lines and their labels; for
                // mean 100 and std 5, the range covers at least 83 to 117.
                yMin = Math.Min(yMin, mean - 3.4 * std);
                yMax = Math.Max(yMax, mean + 3.4 * std);
            }

            if (AutoZoomFromZero)
                yMin = Math.Min(0, yMin);
        }

        return (xMin, xMax, yMin, yMax);
    }

    protected override void DrawContent(SKCanvas canvas)
    {
        // Bands are drawn before the series so the data lies on top of them.
        if (ShowStdDevLines || ShowMeanLine)
            DrawBands(canvas);

        foreach (var s in Series)
        {
            var col = ResolveSeriesColor(s);
            // LineAndMarkers passes both checks and gets a line and markers.
            if (s.Kind != SeriesKind.Markers)
                DrawSeriesLine(canvas, s, col, s.StrokeWidth, s.Dashed);
            if (s.Kind != SeriesKind.Line)
                DrawMarkers(canvas, s, col, 3.5f);
        }
    }

    private void DrawBands(SKCanvas canvas)
    {
        var (mean, std) = Stats();
        // With std 0 but the mean line enabled, the method continues and draws only the mean line.
        if (std <= 0 && !ShowMeanLine)
            return;

        using var font = new SKFont(SKTypeface.Default, FontSize - 2, 1, 0);
        using var line = new SKPaint { IsAntialias = false, Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
        using var text = new SKPaint { IsAntialias = true };
        using var dash = SKPathEffect.CreateDash([5, 4], 0);

        // Draws a full-width horizontal line with a right-aligned label 3 px above it, and skips
        // lines outside the plot vertically. Each call reuses the shared paints, resetting their
        // colour and dash effect.
        void H(double y, SKColor color, string label, bool dashed)
        {
            float py = YToPx(y);
            if (py < PlotRect.Top || py > PlotRect.Bottom)
                return;

            line.Color = color;
            line.PathEffect = dashed ? dash : null;
            canvas.DrawLine(PlotRect.Left, py, PlotRect.Right, py, line);
            text.Color = color;
            canvas.DrawText(label, PlotRect.Right - 4, py - 3, SKTextAlign.Right, font, text);
        }

        if (ShowMeanLine)
            H(mean, Theme.MutedForeground, "x̄", false);

        if (ShowStdDevLines && std > 0)
        {
            var pos = Theme.PositiveIndicator;
            // The ±2σ lines take the colour halfway between the positive and negative indicator
            // colours.
            var mid = ChartTheme.Blend(Theme.PositiveIndicator, Theme.NegativeIndicator, 0.5);
            var neg = Theme.NegativeIndicator;
            H(mean + std, pos, "+1σ", true);
            H(mean - std, pos, "-1σ", true);
            H(mean + 2 * std, mid, "+2σ", true);
            H(mean - 2 * std, mid, "-2σ", true);
            H(mean + 3 * std, neg, "+3σ", true);
            H(mean - 3 * std, neg, "-3σ", true);
        }
    }

    protected override string? HitTest(SKPoint hp)
    {
        var s = Series.FirstOrDefault();
        if (s is null)
            return null;

        // Points are scanned in series order, and the first one inside a 6 px box around the
        // pointer wins.
        for (int i = 0; i < s.Count; i++)
        {
            float cx = XToPx(s.X[i]), cy = YToPx(s.Y[i]);
            if (Math.Abs(hp.X - cx) <= 6 && Math.Abs(hp.Y - cy) <= 6)
            {
                var (mean, std) = Stats();
                // With zero spread, the z-score is reported as 0 instead of dividing by zero.
                var z = std > 0 ? (s.Y[i] - mean) / std : 0;
                return $"{Localization.Translate("Injection", LocalizedField.Title)} {Localization.Number(s.X[i], 0)}\nY: {Localization.AxisNumber(s.Y[i], 2)}\n{Localization.Number(z, 2)} σ";
            }
        }

        return null;
    }
}
