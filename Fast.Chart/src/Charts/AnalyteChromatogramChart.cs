namespace Fast.Chart.Charts;

/// <summary>
/// Analyte chromatogram: a <see cref="ChromatogramChart"/> with retention time (min)
/// on x and response (counts) on y.
/// </summary>
public sealed class AnalyteChromatogramChart : ChromatogramChart
{
    public AnalyteChromatogramChart()
    {
        // These are constructor defaults; the titles and units can still be overwritten after
        // construction.
        XAxis.Title = "Retention time";
        XAxis.Unit = "min";
        YAxis.Title = "Response";
        YAxis.Unit = "counts";
    }
}
