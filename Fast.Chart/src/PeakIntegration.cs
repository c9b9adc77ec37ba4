using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// A peak/integration interval: a trapezoid between two boundary points on
/// linear baselines, drawn as a geometric filled polygon (Fast Cell Graph
/// FillRegion analog). FillColor null uses the theme's auto/manual color.
/// </summary>
public sealed class PeakIntegration
{
    public required double BegX { get; set; }
    public required double EndX { get; set; }
    public required double BegBaseline { get; set; }
    public required double EndBaseline { get; set; }
    public IntegrationKind Kind { get; set; }
    public PeakFillKind Fill { get; set; }
    public SKColor? FillColor { get; set; }
    /// <summary>Reset-overlay auto fill: non-flat cards recolor it with QuantTrace (Fast Cell Graph
    /// Chromatogram ResetOverlay) when the chromatogram color changes.</summary>
    public bool IsOriginalAutoOverlay { get; set; }
    /// <summary>
    /// Overlap-duplicate pairs the integrator resolves only once per boundary
    /// pair (Z_Integrate removing earlier duplicate peaks): overlays of
    /// different qualifier series must not each draw their own copy.
    /// </summary>
    public int SeriesIndex { get; set; }
    public string? Label { get; set; }
    public object? Tag { get; set; }

    /// <summary>Linear baseline value at <paramref name="x"/>.</summary>
    public double BaselineAt(double x)
    {
        // A zero-width or reversed interval returns BegBaseline and avoids dividing by zero.
        if (EndX <= BegX)
            return BegBaseline;
        // t is not clamped, so an x outside [BegX, EndX] extrapolates the line. For example, BegX
        // 1, EndX 3 and baselines 10→20 give 15 at x = 2 and 25 at x = 4.
        double t = (x - BegX) / (EndX - BegX);
        return BegBaseline + (EndBaseline - BegBaseline) * t;
    }
}
