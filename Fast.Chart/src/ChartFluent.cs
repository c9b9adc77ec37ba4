using Fast.Chart.Axes;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// Fluent host for SignalView-grade configuration: every returns the chart so
/// <c>.WithTitle("PXRD").WithXAxis(...).AddSignal(...).AddPeak(...)</c> reads
/// as a builder chain.
/// </summary>
public static class ChartFluent
{
    /// <summary>
    /// Each method mutates the chart and returns the same instance. The generic T keeps the
    /// concrete type, so a chain can still reach type-specific calls such as AddPeak.
    /// </summary>
    public static T WithTitle<T>(this T chart, string? title, bool show = true) where T : ChartBase
    {
        chart.Title = title;
        chart.ShowTitle = show;
        return chart;
    }

    /// <summary>Big faint corner label (MeasureUI cornerLabel): doubles as the chart title.</summary>
    public static T WithCornerLabel<T>(this T chart, string label) where T : ChartBase
    {
        chart.CornerLabel = label;
        return chart;
    }

    public static T WithLegend<T>(this T chart, bool show = true) where T : ChartBase
    {
        chart.ShowLegend = show;
        return chart;
    }

    /// <summary>
    /// Only non-null arguments are applied, so omitted values keep their current setting and a null
    /// title cannot clear one.
    /// </summary>
    public static T WithXAxis<T>(this T chart, string? title = null, string? unit = null,
        AxisLabelStyle? labelStyle = null, int? maxTicks = null, bool? visible = null) where T : ChartBase
    {
        Apply(chart.XAxis, title, unit, labelStyle, maxTicks, visible);
        return chart;
    }

    public static T WithYAxis<T>(this T chart, string? title = null, string? unit = null,
        AxisLabelStyle? labelStyle = null, int? maxTicks = null, bool? visible = null) where T : ChartBase
    {
        Apply(chart.YAxis, title, unit, labelStyle, maxTicks, visible);
        return chart;
    }

    private static void Apply(AxisOptions axis, string? title, string? unit, AxisLabelStyle? labelStyle,
        int? maxTicks, bool? visible)
    {
        if (title != null) axis.Title = title;
        if (unit != null) axis.Unit = unit;
        if (labelStyle is { } style) axis.LabelStyle = style;
        if (maxTicks is { } ticks) axis.MaxTicks = ticks;
        if (visible is { } on) axis.Visible = on;
    }

    public static T WithFixedXRange<T>(this T chart, double min, double max) where T : ChartBase
    {
        chart.FixedXRange = (min, max);
        return chart;
    }

    public static T WithFixedYRange<T>(this T chart, double min, double max) where T : ChartBase
    {
        chart.FixedYRange = (min, max);
        return chart;
    }

    public static T WithSurface<T>(this T chart, ChartSurfaceMode mode) where T : ChartBase
    {
        chart.Surface = mode;
        return chart;
    }

    /// <summary>
    /// Cell-sized presentation of the SAME chart instance (CSV preview cell,
    /// lookup grid): 120px hover zone, tight margins, no title/legend, 1px
    /// axes (CsvPreviewCell/CellGraph style guide).
    /// </summary>
    public static T AsCompactCell<T>(this T chart, Action<CompactCellOptions>? configure = null) where T : ChartBase
    {
        // Surface is set before the callback runs, and configure edits chart.Compact in place. A
        // null callback only switches the mode.
        chart.Surface = ChartSurfaceMode.CompactCell;
        configure?.Invoke(chart.Compact);
        return chart;
    }

    public static T AddIndicator<T>(this T chart, string text, IndicatorTone tone, string? tooltip = null)
        where T : ChartBase
    {
        // Indicators are appended in call order, and duplicates are allowed.
        chart.Indicators.Add(new QualityIndicator { Text = text, Tone = tone, Tooltip = tooltip });
        return chart;
    }

    /// <summary>Raw bool sugar over the tone model.</summary>
    public static T AddIndicator<T>(this T chart, string text, bool positive, string? tooltip = null)
        where T : ChartBase
        => AddIndicator(chart, text, positive ? IndicatorTone.Positive : IndicatorTone.Negative, tooltip);

    public static T AddSignal<T>(this T chart, double[] x, double[] y, string name = "",
        SignalRole role = SignalRole.Quant, SKColor? color = null, float strokeWidth = 1.6f,
        bool dashed = false, SeriesKind kind = SeriesKind.Line, int cycleIndex = 0) where T : ChartBase
    {
        // The arrays are stored by reference, not copied, so later writes to x or y change what is
        // drawn.
        chart.Series.Add(new ChartSeries
        {
            X = x, Y = y, Name = name, Role = role, Color = color,
            StrokeWidth = strokeWidth, Dashed = dashed, Kind = kind, CycleIndex = cycleIndex
        });
        return chart;
    }

    /// <summary>
    /// Integration area: a geometric filled trapezoid between two boundary
    /// points on a linear baseline, clipped to the data (Fast Cell Graph
    /// Chromatogram.FillRegion adds the baseline points themselves). A boundary
    /// outside the data simply does not draw itself (report QA_Finish_boundary
    /// wins) — no boundary is ever estimated here.
    /// </summary>
    public static T AddPeak<T>(this T chart, double begX, double endX, double begBaseline, double endBaseline,
        bool manual = false, PeakFillKind? fill = null, int seriesIndex = 0, string? label = null)
        where T : Fast.Chart.Charts.ChromatogramChart
    {
        // An explicit fill wins. Otherwise manual peaks default to Manual and automatic ones to
        // SelectedPeak. The boundaries are stored as given.
        chart.Peaks.Add(new PeakIntegration
        {
            BegX = begX, EndX = endX, BegBaseline = begBaseline, EndBaseline = endBaseline,
            Kind = manual ? IntegrationKind.Manual : IntegrationKind.Automatic,
            Fill = fill ?? (manual ? PeakFillKind.Manual : PeakFillKind.SelectedPeak),
            SeriesIndex = seriesIndex, Label = label
        });
        return chart;
    }

    public static CalibrationCurveChart AddLevel(this CalibrationCurveChart chart, double concentration,
        double response, string label = "", bool excluded = false)
    {
        // Levels are appended in call order, and AllowToggle keeps its default of true.
        chart.Points.Add(new CalibrationPoint { Concentration = concentration, Response = response, Label = label, Excluded = excluded });
        return chart;
    }

    /// <summary>Quantification sample guide: a dashed line at the sample response
    /// (and optionally at its concentration) — SkiaSharp <c>sample_conc_lines</c>.</summary>
    public static CalibrationCurveChart WithSampleGuide(this CalibrationCurveChart chart, double response,
        double? concentration = null, SKColor? color = null)
    {
        // Each call overwrites all three values, so omitting the concentration clears one set
        // earlier.
        chart.SampleGuideResponse = response;
        chart.SampleGuideConcentration = concentration;
        chart.SampleGuideColor = color;
        return chart;
    }
}
