using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.Models.Run;

namespace Spreado.Plots;

/// <summary>
/// The Q.VSample plot: the total-signal traces of a sample over its whole run, titled with the
/// sample name.
/// </summary>
internal static class SampleTicChartBuilder
{
    /// <summary>
    /// Null when the sample's data file gives no trace.
    /// </summary>
    internal static ChartControl? TryBuild(Sample sample, VSamplePlotOptions options, int renderWidth, int renderHeight)
    {
        var traces = SampleTicTraces.Resolve(sample, scan: true, sim: true, msms: true);
        if (traces.Count == 0)
        {
            return null;
        }

        var chart = new SampleChromatogramChart
        {
            ShowLegend = false,
            AllowManualIntegration = false,
            AllowPeakNavigation = false,
            Title = string.IsNullOrWhiteSpace(sample.Name) ? sample.RelativeFilePath : sample.Name,
        };

        // Each trace is a Total series, so the chart's full range is that of the run.
        foreach (var trace in traces)
        {
            (double[] x, double[] y) = PlotData.SignalPointsToArrays(trace.Points);
            chart.Series.Add(new ChartSeries
            {
                X = x,
                Y = y,
                Name = trace.Name,
                Role = SignalRole.Total,
                StrokeWidth = 1.2f,
            });
        }

        PlotData.ApplyPlotLayout(chart, options.Layout, options.HideAxis, "Retention time", "Response");
        if (SampleTicTraces.TryGetFullRunXRange(sample, out double xMin, out double xMax))
        {
            chart.FixedXRange = (xMin, xMax);
        }

        ChartControl control = ChartPngExport.Wrap(chart, renderWidth, renderHeight);
        CompoundPlotRenderer.PrepareChartForPngExport(control, renderWidth, renderHeight);
        return control;
    }
}
