/*
 * Renders charts off screen and checks them by sampling pixels. Draw paints a chart into a 600 ×
 * 400 bitmap, and the chart's own XToPx and YToPx map data values to the pixel to read, so each
 * check follows the chart's axis scaling. AssertNear compares colours channel by channel within a
 * tolerance and ignores alpha. Other tests drive pointer events and the local calibration fit
 * without looking at pixels.
 */
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Tests;

public class ChartDrawingTests
{
    private const int Width = 600, Height = 400;

    private static SKBitmap Draw(ChartBase chart)
    {
        var bitmap = new SKBitmap(Width, Height);
        using var canvas = new SKCanvas(bitmap);
        chart.Draw(canvas, new SKRect(0, 0, Width, Height));
        return bitmap;
    }

    /// <summary>
    /// The default tolerance of 40 allows for antialiased line edges; checks of empty background
    /// use 5.
    /// </summary>
    private static void AssertNear(SKColor expected, SKColor actual, int tolerance = 40)
    {
        Assert.True(Math.Abs(expected.Red - actual.Red) <= tolerance
                    && Math.Abs(expected.Green - actual.Green) <= tolerance
                    && Math.Abs(expected.Blue - actual.Blue) <= tolerance,
            $"expected about {expected}, got {actual}");
    }

    [Fact]
    public void CalibrationCurveChart_DrawsTheFittedLineThroughTheGivenLevels()
    {
        var chart = new CalibrationCurveChart { Fit = CalibrationFit.Linear, ShowPointLabels = false };
        foreach (var (c, r) in new[] { (1.0, 12.0), (2.0, 22.0), (3.0, 32.0), (4.0, 42.0), (5.0, 52.0) })
            chart.AddLevel(c, r);

        using var bitmap = Draw(chart);

        // The levels lie on y = 10x + 2, so a linear fit gives 10 × 3.5 + 2 = 37.
        Assert.Equal(37.0, chart.CurveY(3.5), 9);
        var onCurve = bitmap.GetPixel((int)Math.Round(chart.XToPx(3.5)), (int)Math.Round(chart.YToPx(37.0)));
        AssertNear(chart.Theme.MainSignal, onCurve);
        var offCurve = bitmap.GetPixel((int)Math.Round(chart.XToPx(3.5)), (int)Math.Round(chart.YToPx(20.0)));
        AssertNear(chart.Theme.PlotBackground, offCurve, 5);
    }

    [Fact]
    public void ChromatogramChart_DrawsTheSignalAndFillsTheIntegratedPeak()
    {
        double[] x = [.. Enumerable.Range(0, 201).Select(i => 4.0 + i * 0.01)];
        // A Gaussian peak at t = 5.0 rising 5000 above a flat 100, sampled every 0.01 from 4.0 to
        // 6.0; the integrated peak spans 4.8 to 5.2 with baseline 100 at both ends.
        double[] y = [.. x.Select(t => 100 + 5000 * Math.Exp(-Math.Pow((t - 5.0) / 0.08, 2)))];
        var chart = new AnalyteChromatogramChart().AddSignal(x, y, "m/z 150").AddPeak(4.8, 5.2, 100, 100);

        using var bitmap = Draw(chart);

        var apex = bitmap.GetPixel((int)Math.Round(chart.XToPx(5.0)), (int)Math.Round(chart.YToPx(5100)));
        AssertNear(chart.Theme.QuantTrace, apex);
        // Inside the peak, between the baseline and the trace: the selected-peak fill over the plot.
        var filled = bitmap.GetPixel((int)Math.Round(chart.XToPx(5.0)), (int)Math.Round(chart.YToPx(2000)));
        var fill = chart.Theme.SelectedPeakFill;
        var background = chart.Theme.PlotBackground;
        // Alpha-blends one fill channel over the background channel; for example, alpha 64 on fill
        // 255 over background 0 gives 64.
        byte Mix(byte f, byte b) => (byte)((f * fill.Alpha + b * (255 - fill.Alpha)) / 255);
        AssertNear(new SKColor(Mix(fill.Red, background.Red), Mix(fill.Green, background.Green), Mix(fill.Blue, background.Blue)), filled, 12);
        // Beside the peak, above the trace: nothing drawn.
        AssertNear(background, bitmap.GetPixel((int)Math.Round(chart.XToPx(4.3)), (int)Math.Round(chart.YToPx(2000))), 5);
    }

    [Fact]
    public void ChromeOverrides_RecolourTheTraceOfAChartAlreadyShown()
    {
        double[] x = [0, 1, 2, 3, 4], y = [0, 10, 20, 30, 40];
        var chart = new AnalyteChromatogramChart().AddSignal(x, y);
        int repaints = 0;
        chart.NeedsRepaint += () => repaints++;
        try
        {
            // The overrides are static and shared by every chart, so the finally block resets them
            // to keep other tests unaffected.
            ChartChromeOverrides.QuantTrace = SKColors.Red;
            ChartChromeOverrides.NotifyChanged();

            using var bitmap = Draw(chart);
            // NotifyChanged must reach the chart created earlier, which raises NeedsRepaint.
            Assert.True(repaints > 0);
            AssertNear(SKColors.Red, bitmap.GetPixel((int)Math.Round(chart.XToPx(2)), (int)Math.Round(chart.YToPx(20))));
        }
        finally
        {
            ChartChromeOverrides.QuantTrace = null;
            ChartChromeOverrides.NotifyChanged();
        }
    }

    [Fact]
    public void ChromatogramChart_DraggingAQualifierPeakEndKeepsTheBaselineUnderItsOwnTrace()
    {
        double[] x = [4.0, 5.0, 6.0];
        // The peak belongs to series 1, the qualifier trace at 1000, while the quant trace sits at
        // 10.
        var chart = new AnalyteChromatogramChart()
            .AddSignal(x, [10, 10, 10], "quant")
            .AddSignal(x, [1000, 1000, 1000], "qualifier", SignalRole.Qualifier)
            .AddPeak(4.5, 5.5, 500, 500, seriesIndex: 1);
        using var bitmap = Draw(chart);

        // Grabs the peak's start point and drags it to 4.6 and a response of 800.
        chart.OnPointerDown(new SKPoint(chart.XToPx(4.5), chart.YToPx(500)), ChartPointerButton.Left, false);
        chart.OnPointerMove(new SKPoint(chart.XToPx(4.6), chart.YToPx(800)));
        chart.OnPointerUp(new SKPoint(chart.XToPx(4.6), chart.YToPx(800)), ChartPointerButton.Left);

        // The baseline follows the pointer to about 800 instead of snapping to the quant trace;
        // the range absorbs pixel rounding.
        Assert.InRange(chart.Peaks[0].BegBaseline, 790, 810);
    }

    [Theory]
    // Three levels of y = x² + x + 1 (the excluded level would pull the curve far off).
    [InlineData(CalibrationFit.Quadratic, false, new[] { 1.0, 2.0, 4.0 }, new[] { 3.0, 7.0, 21.0 }, 3.0, 13.0)]
    // One level: any fit becomes the mean response factor, through the origin.
    [InlineData(CalibrationFit.Linear, false, new[] { 2.0, 2.0 }, new[] { 4.0, 6.0 }, 4.0, 10.0)]
    // Average response factors skip the blank (C = 0): factors 2 and 3 give slope 2.5.
    [InlineData(CalibrationFit.AverageResponseFactors, false, new[] { 0.0, 1.0, 2.0 }, new[] { 7.0, 2.0, 6.0 }, 2.0, 5.0)]
    // Through the origin: slope Σxy / Σx² = 14 / 5.
    [InlineData(CalibrationFit.Linear, true, new[] { 1.0, 2.0 }, new[] { 2.0, 6.0 }, 1.0, 2.8)]
    public void CalibrationCurveChart_LocalFitFollowsItsFallbackRules(CalibrationFit fit, bool throughOrigin,
        double[] concentrations, double[] responses, double at, double expected)
    {
        var chart = new CalibrationCurveChart { Fit = fit, ForceThroughOrigin = throughOrigin };
        for (int i = 0; i < concentrations.Length; i++)
            chart.AddLevel(concentrations[i], responses[i]);
        // An excluded level far off the curve is added to every case; the expected values only
        // hold if the fit leaves it out.
        chart.AddLevel(3.0, 1000.0, excluded: true);

        // Nothing is drawn here, so the fit is computed explicitly before CurveY is read.
        chart.RecomputeFit();

        // Worked values: quadratic 3² + 3 + 1 = 13; one level gives factors 2 and 3, averaging
        // 2.5, so 2.5 × 4 = 10; average factors give 2.5 × 2 = 5; through the origin 2.8 × 1 =
        // 2.8.
        Assert.Equal(expected, chart.CurveY(at), 9);
    }
}
