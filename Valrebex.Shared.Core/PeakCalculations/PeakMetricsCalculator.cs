namespace Valrebex.Shared.Core.PeakCalculations;

/// <summary>Measured values of one integrated peak.</summary>
/// <param name="CenterX">Time of the peak's apex above the baseline.</param>
/// <param name="Area">Area between the trace and the baseline, trapezoid rule.</param>
/// <param name="Height">Height of the apex above the baseline.</param>
public sealed record PeakMetrics(double CenterX, double Area, double Height);

/// <summary>
/// Measures a peak from its boundaries: the baseline runs straight from (begX, begB) to
/// (endX, endB), and the trace is taken between the boundaries with its values at them
/// interpolated.
/// </summary>
public sealed class PeakMetricsCalculator
{
    public static PeakMetricsCalculator Instance { get; } = new();

    /// <summary>Null when the window is empty or reversed, or the trace has fewer than two points.</summary>
    public PeakMetrics? Calculate(double[] xs, double[] ys, double begX, double endX, double begB, double endB)
    {
        int n = Math.Min(xs.Length, ys.Length);
        if (n < 2 || !(endX > begX))
            return null;

        double Baseline(double x) => begB + (endB - begB) * (x - begX) / (endX - begX);
        double Trace(double x)
        {
            if (x <= xs[0]) return ys[0];
            if (x >= xs[n - 1]) return ys[n - 1];
            int i = Array.BinarySearch(xs, 0, n, x);
            if (i >= 0) return ys[i];
            i = ~i;
            return ys[i - 1] + (ys[i] - ys[i - 1]) * (x - xs[i - 1]) / (xs[i] - xs[i - 1]);
        }

        // The boundaries and every sample strictly between them, in time order.
        var points = new List<double> { begX };
        for (int i = 0; i < n; i++)
            if (xs[i] > begX && xs[i] < endX)
                points.Add(xs[i]);
        points.Add(endX);

        double area = 0, apexX = begX, apexHeight = double.NegativeInfinity;
        double prevX = begX, prevH = Trace(begX) - Baseline(begX);
        foreach (double x in points)
        {
            double h = Trace(x) - Baseline(x);
            area += (x - prevX) * (h + prevH) / 2;
            if (h > apexHeight)
            {
                apexHeight = h;
                apexX = x;
            }
            prevX = x;
            prevH = h;
        }

        return new PeakMetrics(apexX, area, apexHeight);
    }
}
