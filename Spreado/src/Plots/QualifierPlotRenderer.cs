/*
 * Replaces the chart's peaks with every qualifier peak built for the compound, and shows peak
 * fills only when at least one peak was added.
 */
using Fast.Chart.Charts;
using Valrebex.Core.Models.Run;

namespace Spreado.Plots;

public static class QualifierPlotRenderer
{
    public static void ApplyAllQualifierPeakOverlays(AnalyteChromatogramChart chart, Compound compound)
    {
        chart.Peaks.Clear();
        foreach (var peak in PlotData.BuildAllQualifierPeaks(compound))
        {
            chart.Peaks.Add(peak);
        }

        chart.ShowPeakFills = chart.Peaks.Count > 0;
    }
}
