namespace Valrebex.Shared.Core.Types;

/// <summary>
/// A chromatogram: times and responses paired by index, times ascending. Instances are shared, so
/// callers leave the arrays unchanged.
/// </summary>
public sealed class SignalPoints
{
    public SignalPoints(double[] xs, double[] ys)
    {
        Xs = xs;
        Ys = ys;
    }

    public double[] Xs { get; }

    public double[] Ys { get; }

    /// <summary>Number of complete (x, y) pairs.</summary>
    public int PointCount => Math.Min(Xs.Length, Ys.Length);

    /// <summary>
    /// The response at <paramref name="x"/>, linear between the neighbouring points and held at the
    /// first or last point outside the trace; NaN when there are no points.
    /// </summary>
    public double InterpolateY(double x)
    {
        int n = PointCount;
        if (n == 0)
            return double.NaN;
        if (x <= Xs[0])
            return Ys[0];
        if (x >= Xs[n - 1])
            return Ys[n - 1];

        int i = Array.BinarySearch(Xs, 0, n, x);
        if (i >= 0)
            return Ys[i];
        i = ~i;
        double x0 = Xs[i - 1], x1 = Xs[i];
        return x1 == x0 ? Ys[i] : Ys[i - 1] + (Ys[i] - Ys[i - 1]) * (x - x0) / (x1 - x0);
    }
}
