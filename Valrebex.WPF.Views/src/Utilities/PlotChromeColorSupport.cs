/*
 * Copies the saved item colors into the global chart chrome overrides and then signals a change.
 * Optional colors (axis, axis label, title background) use an alpha of 0 to mean "no override" and
 * become null. Required colors (peak fills, integration lines, traces) treat an alpha of 0 as
 * fully opaque, so they always produce a visible color.
 */
using SkiaSharp;
using Valrebex.Core.Configuration;
using Valrebex.Core.Configuration.Settings;
using Fast.Chart;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Applies saved <see cref="ItemColorSettings"/> to Skia chromatogram chrome resolvers.
/// </summary>
internal static class PlotChromeColorSupport
{
    internal static void ApplyFromSettings()
    {
        var itemColors = AppSettings.Settings.ItemColors;
        // The plot background override is always cleared, whatever the settings hold.
        ChartChromeOverrides.PlotBackground = null;
        ChartChromeOverrides.AxisLine = OptionalSkColor(itemColors.PlotAxis);
        // When the axis label color has alpha 0, the axis line color is used for labels, or null
        // if that is also 0.
        ChartChromeOverrides.AxisLabel = OptionalSkColor(itemColors.PlotAxisLabel) ?? OptionalSkColor(itemColors.PlotAxis);
        ChartChromeOverrides.TitleBackground = OptionalSkColor(itemColors.PlotTitleBackground);
        ChartChromeOverrides.SelectedPeakFill = ToSk(itemColors.SelectedQuantResultPeak);
        ChartChromeOverrides.AcceptedPeakFill = ToSk(itemColors.IdentifiedQuantPeak);
        ChartChromeOverrides.AlternatePeakFill = ToSk(itemColors.AlternativeQuantPeak);
        ChartChromeOverrides.AutoIntegration = ToSk(itemColors.IntegrationLine);
        ChartChromeOverrides.ManualIntegration = ToSk(itemColors.ManualIntegrationLine);
        ChartChromeOverrides.QuantTrace = ToSk(itemColors.ChromatogramTraceQuant);
        ChartChromeOverrides.QualifierTraces =
        [
            ToSk(itemColors.ChromatogramTraceQ1),
            ToSk(itemColors.ChromatogramTraceQ2),
            ToSk(itemColors.ChromatogramTraceQ3),
            ToSk(itemColors.ChromatogramTraceQ4)
        ];
        // Called once, after every override has been assigned.
        ChartChromeOverrides.NotifyChanged();
    }

    private static SKColor ToSk(System.Drawing.Color color)
        => new(color.R, color.G, color.B, color.A == 0 ? (byte)255 : color.A);

    private static SKColor? OptionalSkColor(System.Drawing.Color color)
        => color.A == 0 ? null : new SKColor(color.R, color.G, color.B, color.A);
}
