using Valrebex.Core.Models.Run;
using Valrebex.Services.Interfaces;
using Valrebex.Shared.Core.PeakCalculations;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Services;

/// <summary>Measures integrated peaks: area, height, apex time, widths and symmetry.</summary>
public sealed class PeakIntegrationService(ModelFactory factory) : IPeakIntegrationService
{
    public void StoreOriginalIntegration(Peak peak) => PeakIntegrationTracker.BeginManualOverride(peak, factory);

    public void Integrate(Peak peak, bool isManual)
    {
        Integration? integration = peak.CurrentIntegration;
        if (integration is null)
            return;
        Measure(integration, peak.Signal?.SignalPoints);
        if (isManual)
            PeakIntegrationTracker.RecordManual(peak);
    }

    /// <summary>
    /// Measures between BegX and EndX above the straight baseline from (BegX, BegB) to (EndX, EndB):
    /// area by the trapezoid rule, height and time at the apex, the largest signal, the full widths
    /// at 50 % and 5 % of the height, and the tailing factor at 5 % (full width over twice the
    /// front half-width). A missing baseline point is taken on the trace.
    /// </summary>
    public static void Measure(Integration integration, SignalPoints? points)
    {
        integration.Area = integration.Height = integration.Time = integration.MaxSignal = double.NaN;
        integration.FwAt50 = integration.FwAt5 = integration.Symmetry = double.NaN;
        if (points is null || points.PointCount < 2 || !(integration.EndX > integration.BegX))
            return;

        double begX = integration.BegX, endX = integration.EndX;
        if (double.IsNaN(integration.BegB))
            integration.BegB = points.InterpolateY(begX);
        if (double.IsNaN(integration.EndB))
            integration.EndB = points.InterpolateY(endX);
        double begB = integration.BegB, endB = integration.EndB;
        PeakMetrics? metrics = PeakMetricsCalculator.Instance.Calculate(points.Xs, points.Ys, begX, endX, begB, endB);
        if (metrics is null)
            return;
        integration.Area = metrics.Area;
        integration.Height = metrics.Height;
        integration.Time = metrics.CenterX;

        // The boundaries and every point between them, with the height above the baseline.
        var xs = new List<double> { begX };
        xs.AddRange(points.Xs.Take(points.PointCount).Where(x => x > begX && x < endX));
        xs.Add(endX);
        double[] ys = xs.Select(points.InterpolateY).ToArray();
        double[] hs = xs.Select((x, i) => ys[i] - (begB + (endB - begB) * (x - begX) / (endX - begX))).ToArray();
        integration.MaxSignal = ys.Max();

        int apex = Array.IndexOf(hs, hs.Max());
        if (!(metrics.Height > 0))
            return;
        (double left50, double right50) = Crossings(xs, hs, apex, 0.5 * metrics.Height);
        (double left5, double right5) = Crossings(xs, hs, apex, 0.05 * metrics.Height);
        integration.FwAt50 = right50 - left50;
        integration.FwAt5 = right5 - left5;
        double front = xs[apex] - left5;
        integration.Symmetry = front > 0 ? integration.FwAt5 / (2 * front) : double.NaN;
    }

    /// <summary>Where the peak falls to the level on each side of the apex, interpolated; the boundary when it never does.</summary>
    private static (double Left, double Right) Crossings(List<double> xs, double[] hs, int apex, double level)
    {
        double left = xs[0], right = xs[^1];
        for (int i = apex; i > 0; i--)
            if (hs[i - 1] <= level)
            {
                left = Interpolate(xs[i - 1], hs[i - 1], xs[i], hs[i], level);
                break;
            }

        for (int i = apex; i < xs.Count - 1; i++)
            if (hs[i + 1] <= level)
            {
                right = Interpolate(xs[i], hs[i], xs[i + 1], hs[i + 1], level);
                break;
            }

        return (left, right);
    }

    private static double Interpolate(double x0, double h0, double x1, double h1, double level) =>
        h1 == h0 ? x0 : x0 + (level - h0) * (x1 - x0) / (h1 - h0);
}
