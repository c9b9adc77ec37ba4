using System.Windows;
using Fast.Chart;
using Fast.Chart.Charts;

namespace Spreado.Plots
{
    /// <summary>
    /// Calibration-live-chart PNG export. Sizes the host to the target size,
    /// resets zoom (which re-applies the scale, matching the on-screen chart)
    /// and measures and arranges it at that size.
    /// </summary>
    public static class CalibrationPlotRenderer
    {
        public static void PrepareChartForPngExport(ChartControl host, int width, int height)
        {
            // The size is set before the zoom reset, so the scale it re-applies matches the export
            // size and not the on-screen one.
            host.Width = width;
            host.Height = height;

            if (host.Chart is CalibrationCurveChart calibrationChart)
            {
                // Only calibration charts are reset here. Other chart types keep their current
                // zoom.
                calibrationChart.ResetZoom();
            }

            var size = new Size(width, height);
            host.Measure(size);
            host.Arrange(new Rect(0, 0, width, height));
        }
    }
}
