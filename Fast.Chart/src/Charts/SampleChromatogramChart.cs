/*
 * A chromatogram chart whose constructor sets retention-time and response axis titles, turns peak
 * fills and manual integration off, and turns hover highlighting on. Left clicks and cursor hints
 * first look for a peak or label hit whose Tag is non-null; such a hit raises PeakNavigated, and
 * otherwise control falls through to the base chart. The full X range is replaced by the span of
 * the first Total series that has more than one point.
 */
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Charts;

/// <summary>
/// Sample chromatogram: hover highlight, click-to-navigate,
/// X range over the total-signal endpoints.
/// </summary>
public sealed class SampleChromatogramChart : ChromatogramChart
{
    /// <summary>X range follows the Total signal.</summary>
    public bool FullXFromTotalSignal { get; set; } = true;

    public bool AllowPeakNavigation { get; set; } = true;

    /// <summary>Raised when a tagged peak or its label is clicked.</summary>
    public event Action<PeakIntegration>? PeakNavigated;

    public SampleChromatogramChart()
    {
        XAxis.Title = "Retention time";
        XAxis.Unit = "min";
        YAxis.Title = "Response";
        YAxis.Unit = "counts";

        ShowPeakFills = false;
        AllowManualIntegration = false;
        HighlightPeakOnHover = true;
    }

    protected override void OnPlotLeftDown(SKPoint p, bool ctrl)
    {
        if (AllowPeakNavigation)
        {
            var hit = HitPeakOrLabel(p);
            // Only tagged peaks navigate; a hit without a Tag is handled like a click on empty
            // plot, through the base class.
            if (hit is not null && hit.Tag is not null)
            {
                PeakNavigated?.Invoke(hit);
                // Returning here keeps the base class from also acting on the navigating click.
                return;
            }
        }

        base.OnPlotLeftDown(p, ctrl);
    }

    protected override ChartCursor PlotCursorHint(SKPoint p)
    {
        // While dragging, the cross cursor is returned without any hit test.
        if (IsPointerDragging)
            return ChartCursor.Cross;
        if (AllowPeakNavigation)
        {
            var sel = HitPeakOrLabel(p);
            if (sel is not null && sel.Tag is not null)
                return ChartCursor.Hand;
        }

        return base.PlotCursorHint(p);
    }

    protected override (double xMin, double xMax, double yMin, double yMax) ComputeFullRange()
    {
        var (xMin, xMax, yMin, yMax) = base.ComputeFullRange();
        // When the option is off or an X range is fixed, the base range is kept; the Y range
        // always comes from the base.
        if (!FullXFromTotalSignal || FixedXRange.HasValue)
            return (xMin, xMax, yMin, yMax);

        // Total signal only — endpoints are its first and last X values.
        ChartSeries? total = null;
        foreach (var s in Series)
        {
            if (s.Role == SignalRole.Total && s.Count > 1)
            {
                total = s;
                break;
            }
        }

        if (total is null)
            return (xMin, xMax, yMin, yMax);

        xMin = total.X[0];
        xMax = total.X[total.Count - 1];
        // A near-zero span is widened by 0.5 on each side; for example, endpoints of 2.0 and 2.0
        // become 1.5 and 2.5.
        if (xMax - xMin < 1e-12)
        {
            xMin -= 0.5;
            xMax += 0.5;
        }

        return (xMin, xMax, yMin, yMax);
    }
}
