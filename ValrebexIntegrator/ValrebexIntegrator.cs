namespace ValrebexIntegrator;

/// <summary>A detected peak: begin and end time and the baseline value at each.</summary>
public sealed record DetectedPeak(double BegX, double BegB, double EndX, double EndB);

/// <summary>
/// Peak detection on a sampled chromatogram. The trace is smoothed, its background level and noise
/// are estimated, and each stretch that rises clearly above the background becomes one or more
/// peaks: its feet are followed down to the nearest minima, and it is split at every valley that
/// lies clearly below both neighbouring apexes. The baseline of a peak runs between the smoothed
/// trace values at its two boundaries. One instance keeps its work buffers, so it is used by one
/// thread at a time.
/// </summary>
public class ValrebexIntegrator
{
    /// <summary>Fewer points than this hold no peak.</summary>
    private const int MinPoints = 5;
    /// <summary>Half-width of the moving-average smoothing window, in points.</summary>
    private const int SmoothHalfWidth = 2;
    /// <summary>A peak must rise this many noise units above the background...</summary>
    private const double SignalToNoise = 5;
    /// <summary>...and at least this fraction of the trace's highest rise.</summary>
    private const double MinRelativeHeight = 0.01;
    /// <summary>Fraction of the points taken as lying on the background.</summary>
    private const double BackgroundQuantile = 0.1;

    private double[] _smoothed = [];
    private double[] _work = [];

    /// <summary>Peaks in time order; empty for a trace too short or without peaks.</summary>
    public IReadOnlyList<DetectedPeak> DetectPeaks(double[] xs, double[] ys)
    {
        int n = Math.Min(xs?.Length ?? 0, ys?.Length ?? 0);
        if (n < MinPoints)
            return [];

        double[] s = Smooth(ys!, n);
        double level = Quantile(s, n, BackgroundQuantile);
        double highest = s[0];
        for (int k = 1; k < n; k++)
            highest = Math.Max(highest, s[k]);
        double rise = highest - level;
        double minHeight = Math.Max(SignalToNoise * Noise(ys!, n), MinRelativeHeight * rise);
        if (!(rise > 0) || !(minHeight > 0))
            return [];

        var peaks = new List<DetectedPeak>();
        int previousEnd = 0;
        int i = 0;
        while (i < n)
        {
            if (s[i] - level < minHeight)
            {
                i++;
                continue;
            }

            // A stretch above the threshold, widened down both flanks to the nearest minima.
            int begin = i, end = i;
            while (end + 1 < n && s[end + 1] - level >= minHeight)
                end++;
            while (begin > previousEnd && s[begin - 1] <= s[begin])
                begin--;
            while (end + 1 < n && s[end + 1] <= s[end])
                end++;

            foreach ((int b, int e) in Split(s, begin, end, minHeight))
                if (e - b >= 2)
                    peaks.Add(new DetectedPeak(xs![b], s[b], xs[e], s[e]));

            previousEnd = end;
            i = end + 1;
        }

        return peaks;
    }

    /// <summary>
    /// Splits a stretch at the valleys that lie at least <paramref name="minHeight"/> below the
    /// lower of the two apexes around them; shallower dips stay inside one peak.
    /// </summary>
    private static List<(int Begin, int End)> Split(double[] s, int begin, int end, double minHeight)
    {
        var parts = new List<(int, int)>();
        int partBegin = begin;
        int apex = -1, valley = -1;
        for (int k = begin + 1; k < end; k++)
        {
            bool isMax = s[k] > s[k - 1] && s[k] >= s[k + 1];
            if (!isMax)
                continue;
            if (apex < 0)
            {
                apex = k;
                continue;
            }

            valley = apex;
            for (int v = apex + 1; v < k; v++)
                if (s[v] < s[valley])
                    valley = v;

            if (Math.Min(s[apex], s[k]) - s[valley] >= minHeight)
            {
                parts.Add((partBegin, valley));
                partBegin = valley;
                apex = k;
            }
            else if (s[k] > s[apex])
            {
                apex = k;
            }
        }

        parts.Add((partBegin, end));
        return parts;
    }

    private double[] Smooth(double[] ys, int n)
    {
        if (_smoothed.Length < n)
            _smoothed = new double[n];
        for (int i = 0; i < n; i++)
        {
            int lo = Math.Max(0, i - SmoothHalfWidth), hi = Math.Min(n - 1, i + SmoothHalfWidth);
            double sum = 0;
            for (int k = lo; k <= hi; k++)
                sum += ys[k];
            _smoothed[i] = sum / (hi - lo + 1);
        }
        return _smoothed;
    }

    /// <summary>
    /// Noise as the robust spread of point-to-point differences (median absolute deviation, scaled
    /// to a standard deviation of one point).
    /// </summary>
    private double Noise(double[] ys, int n)
    {
        EnsureWork(n);
        for (int i = 0; i < n - 1; i++)
            _work[i] = ys[i + 1] - ys[i];
        double median = Median(_work, n - 1);
        for (int i = 0; i < n - 1; i++)
            _work[i] = Math.Abs(_work[i] - median);
        return 1.4826 * Median(_work, n - 1) / Math.Sqrt(2);
    }

    private double Quantile(double[] values, int n, double q)
    {
        EnsureWork(n);
        Array.Copy(values, _work, n);
        Array.Sort(_work, 0, n);
        return _work[(int)Math.Floor(q * (n - 1))];
    }

    private static double Median(double[] values, int n)
    {
        Array.Sort(values, 0, n);
        return n % 2 == 1 ? values[n / 2] : (values[n / 2 - 1] + values[n / 2]) / 2;
    }

    private void EnsureWork(int n)
    {
        if (_work.Length < n)
            _work = new double[n];
    }
}
