using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// App-wide chart chrome colours set by the host (saved item colours). Null keeps the theme's own
/// colour. ChartTheme applies them on every rebuild; NotifyChanged makes every chart rebuild.
/// </summary>
public static class ChartChromeOverrides
{
    public static SKColor? PlotBackground { get; set; }
    public static SKColor? AxisLine { get; set; }
    public static SKColor? AxisLabel { get; set; }
    public static SKColor? TitleBackground { get; set; }
    public static SKColor? SelectedPeakFill { get; set; }
    public static SKColor? AcceptedPeakFill { get; set; }
    public static SKColor? AlternatePeakFill { get; set; }
    public static SKColor? AutoIntegration { get; set; }
    public static SKColor? ManualIntegration { get; set; }
    public static SKColor? QuantTrace { get; set; }
    public static SKColor[]? QualifierTraces { get; set; }

    public static event Action? Changed;

    public static void NotifyChanged() => Changed?.Invoke();
}
