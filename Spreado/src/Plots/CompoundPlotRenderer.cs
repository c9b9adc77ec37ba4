using System.Windows;
using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.Models.Run;

namespace Spreado.Plots;

/// <summary>Native compound-sheet chart rendering and PNG export preparation.</summary>
public static class CompoundPlotRenderer
{
    /// <summary>
    /// Shows the original integration peaks of the result chromatogram
    /// together with the original auto-integration overlay.
    /// </summary>
    public static void ApplyOriginalIntegrationOverlays(AnalyteChromatogramChart chart, Compound compound)
    {
        Signal? signal = PlotData.FindResultChromatogramSignal(compound);
        // When the compound has no result chromatogram, the chart's existing peaks and overlay
        // flags are kept.
        if (signal == null)
        {
            return;
        }

        // Clearing first keeps peaks from an earlier compound or call from piling up.
        chart.Peaks.Clear();
        foreach (PeakIntegration peak in PlotData.BuildPeaks(signal, true, 0, true, null))
        {
            chart.Peaks.Add(peak);
        }

        // Peak fills stay off when no peaks were built, while the auto-integration overlay is
        // always switched on.
        chart.ShowPeakFills = chart.Peaks.Count > 0;
        chart.ShowOriginalAutoOverlay = true;
    }

    /// <summary>
    /// Export preparation: sizes the host, resets zoom, then measures
    /// and arranges at the target size so the off-screen image matches the
    /// export size with fresh auto-ranges.
    /// </summary>
    public static void PrepareChartForPngExport(ChartControl host, int width, int height)
    {
        host.Width = width;
        host.Height = height;

        // Every ChartBase is reset, so auto-ranges are worked out fresh at the export size.
        if (host.Chart is ChartBase chartBase)
        {
            chartBase.ResetZoom();
        }

        var size = new Size(width, height);
        host.Measure(size);
        host.Arrange(new Rect(0, 0, width, height));
    }
}
