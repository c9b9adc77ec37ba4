namespace Fast.Chart;

/// <summary>
/// Pure numeric core (Fast Cell Graph Chromatogram peak-metrics ledger defaults + SkiaSharp
/// <c>measure_area</c>): exact RT (apex X) and area of a boundary interval
/// over the sampled series, independent of rendering.
/// </summary>
public static class PeakMetrics
{
    /// <summary>MeasureUI-style peak labels: analyte? + one line each for area/height (Fast Cell Graph ~17px step).</summary>
    public const int LabelLineCount = 2;

    /// <summary>(ApexRt, Area) of the interval within the sampled data.</summary>
    public static (double ApexRt, double Area) Measure(double[] xs, double[] ys,
        double begX, double endX, double begB, double endB)
        => (ApexRt(xs, ys, begX, endX), Area(xs, ys, begX, endX, begB, endB));

    /// <summary>Peak apex (max Y) in [begX, endX], on the sampled data; 0 if no sample falls in the span (host skips the label).</summary>
    public static double ApexY(double[] xs, double[] ys, double begX, double endX)
    {
        // The span is inclusive on both ends: lo is the first sample at or after begX, and hi is
        // the last sample at or before endX.
        int lo = LowerBound(xs, begX);
        int hi = UpperBound(xs, endX) - 1;
        double apex = double.MinValue;
        for (int i = Math.Max(0, lo); i <= Math.Min(xs.Length - 1, hi); i++)
            if (ys[i] > apex) apex = ys[i];
        // double.MinValue marks "no sample seen", so an empty span reports 0.
        return apex == double.MinValue ? 0 : apex;
    }

    /// <summary>Extra data Y units so peak labels stay inside the plot rect (Fast Cell Graph / MeasureUI).</summary>
    public static double LabelMarginY(double ySpan, double plotHeightPx, double fontSizePx, int lineCount = LabelLineCount,
        double lineSpacing = 1.15, double gapPx = 4)
    {
        // For degenerate inputs the margin is 14% of the span, but at least one data unit.
        if (plotHeightPx < 1 || ySpan <= 0 || lineCount <= 0)
            return Math.Max(ySpan * 0.14, 1);
        double textH = lineCount * fontSizePx * lineSpacing + gapPx;
        // Two lines × 12 px × 1.15 + 4 px = 31.6 px. On a 316 px plot with a span of 1000, that is
        // 100 data units.
        return textH / plotHeightPx * ySpan;
    }

    /// <summary>RT of the interval apex: x at the maximum ARTIFICIAL Y over the
    /// SAMPLED data (SkiaSharp <c>sample_peak</c> — samples define apices,
    /// not an interpolated fine grid).</summary>
    public static double ApexRt(double[] xs, double[] ys, double begX, double endX)
    {
        int lo = LowerBound(xs, begX);
        int hi = UpperBound(xs, endX) - 1;
        // With no sample in the span, the RT is begX. On equal maxima the first sample wins
        // because the comparison is strict.
        double apexRt = begX;
        double apexY = double.MinValue;
        for (int i = Math.Max(0, lo); i <= Math.Min(xs.Length - 1, hi); i++)
            if (ys[i] > apexY)
            {
                apexY = ys[i];
                apexRt = xs[i];
            }
        return apexRt;
    }

    /// <summary>
    /// Trapezoid area of Y above the linear boundary baseline between the
    /// boundary points (SkiaSharp <c>measure_area</c> over sample points,
    /// framework-independently on the sampled series — end-to-end parity is
    /// integrator tolerance work).
    /// </summary>
    public static double Area(double[] xs, double[] ys, double begX, double endX, double begB, double endB)
    {
        // A zero-width or reversed interval, or fewer than two samples, gives area 0.
        if (endX <= begX || xs.Length < 2)
            return 0;
        double BaselineAt(double x) => begB + (endB - begB) * (x - begX) / (endX - begX);
        // Height above baseline at an arbitrary x via linear interpolation of
        // the artificial Y (matches Fast Cell Graph interpolating YValue between samples).
        double Height(double x)
        {
            double y = CurveYAt(xs, ys, x);
            // Dips below the baseline count as zero height and never subtract area.
            return Math.Max(0, y - BaselineAt(x));
        }
        int lo = LowerBound(xs, begX);
        int hi = UpperBound(xs, endX) - 1;
        // The split points are begX, the samples strictly inside, and endX, so boundaries between
        // samples are still integrated exactly to the edge.
        var splitXs = new List<double>(Math.Max(4, hi - lo + 3)) { begX };
        for (int i = Math.Max(0, lo); i <= Math.Min(xs.Length - 1, hi); i++)
            if (xs[i] > begX && xs[i] < endX)
                splitXs.Add(xs[i]);
        splitXs.Add(endX);
        double sum = 0;
        for (int i = 1; i < splitXs.Count; i++)
        {
            double x0 = splitXs[i - 1];
            double x1 = splitXs[i];
            // Trapezoid rule: heights 0 and 10 over a width of 2 add 10.
            sum += 0.5 * (Height(x0) + Height(x1)) * (x1 - x0);
        }
        return sum;
    }

    /// <summary>Peak label: RT line + Area line (MeasureUI / Fast Cell Graph Peak.Description); analyte prepended when known.</summary>
    public static string LabelText(double rt, double area, ChartLocalization? loc = null) =>
        BuildLabel(PeakLabelContent.Area | PeakLabelContent.Rt, null, rt, area, loc) ?? string.Empty;

    /// <summary>Configurable peak label: analyte / RT / Area lines in fixed order, newline-joined (≤3 lines).</summary>
    public static string? BuildLabel(PeakLabelContent content, string? analyte, double rt, double area,
        ChartLocalization? loc = null)
    {
        if (content == PeakLabelContent.None)
            return null;
        var lines = new List<string>(3);
        // A blank analyte adds no line, so the Analyte flag alone returns null.
        if (content.HasFlag(PeakLabelContent.Analyte) && !string.IsNullOrWhiteSpace(analyte))
            lines.Add(analyte.Trim());
        if (content.HasFlag(PeakLabelContent.Rt))
        {
            var rtLabel = loc?.Translate("RT") ?? "RT";
            // The localized path uses "N3", which keeps trailing zeros and group separators. The
            // fallback "0.###" drops them.
            var rtVal = loc?.Number(rt, 3) ?? rt.ToString("0.###", System.Globalization.CultureInfo.CurrentCulture);
            lines.Add(rtLabel + " " + rtVal);
        }
        if (content.HasFlag(PeakLabelContent.Area))
        {
            var areaLabel = loc?.Translate("Area") ?? "Area";
            // With a localizer the area uses the axis format, so 2,500,000 prints as "2.5e+6".
            // Without one it is a plain integer.
            var areaVal = loc != null ? loc.AxisNumber(area, 0) : area.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
            lines.Add(areaLabel + " " + areaVal);
        }
        return lines.Count == 0 ? null : string.Join('\n', lines);
    }

    /// <summary>
    /// Bounding box of a width×height rectangle rotated by <paramref name="degrees"/>
    /// (SkiaSharp measure_area.hpp line 191 — the exact formula: both sides grow
    /// by w*|cos|+h*|sin|). Exact 0/180/90/270 cases keep layout tests stable.
    /// </summary>
    public static (float Width, float Height) RotatedSize(float width, float height, float degrees)
    {
        // The angle is folded into 0..360, so -90 becomes 270 and swaps the sides.
        float d = degrees % 360;
        if (d < 0) d += 360;
        if (d < 0.01f || Math.Abs(d - 180f) < 0.01f)
            return (width, height);
        if (Math.Abs(d - 90f) < 0.01f || Math.Abs(d - 270f) < 0.01f)
            return (height, width);
        // The raw degrees are safe here because |cos| and |sin| are the same for equivalent
        // angles. 100×20 at 45° gives about 84.85×84.85.
        float rad = degrees * (float)Math.PI / 180f;
        float c = MathF.Abs(MathF.Cos(rad));
        float s = MathF.Abs(MathF.Sin(rad));
        return (width * c + height * s, width * s + height * c);
    }

    /// <summary>Artificial-Y value at an arbitrary x (linear interpolation between samples).</summary>
    private static double CurveYAt(double[] xs, double[] ys, double x)
    {
        // An x at or before the first sample clamps to ys[0], and one past the last clamps to
        // ys[^1]. No extrapolation happens.
        int i = LowerBound(xs, x);
        if (i <= 0)
            return ys[0];
        if (i >= xs.Length)
            return ys[^1];
        double x0 = xs[i - 1];
        double x1 = xs[i];
        // Near-duplicate x values would make t blow up, so the right sample is used instead.
        if (x1 - x0 < 1e-15)
            return ys[i];
        double t = (x - x0) / (x1 - x0);
        return ys[i - 1] + (ys[i] - ys[i - 1]) * t;
    }

    /// <summary>First index with xs[i] &gt;= x (xs strictly ascending).</summary>
    private static int LowerBound(double[] xs, double x)
    {
        // xs must be ascending or the result is meaningless. It returns xs.Length when every
        // sample is below x.
        int lo = 0, hi = xs.Length;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (xs[mid] < x)
                lo = mid + 1;
            else
                hi = mid;
        }
        return lo;
    }

    /// <summary>First index with xs[i] &gt; x.</summary>
    private static int UpperBound(double[] xs, double x)
    {
        // This returns xs.Length when every sample is at or below x, so UpperBound - 1 is the last
        // index at or before x.
        int lo = 0, hi = xs.Length;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (xs[mid] <= x)
                lo = mid + 1;
            else
                hi = mid;
        }
        return lo;
    }
}
