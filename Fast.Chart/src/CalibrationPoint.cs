using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// One calibration level: concentration/response pair, optionally excluded
/// from the fit (and toggleable by the user when allowed).
/// </summary>
public sealed class CalibrationPoint
{
    public required double Concentration { get; init; }
    public required double Response { get; init; }
    /// <summary>
    /// The pair itself is init-only, and only the exclusion state and label can change later.
    /// </summary>
    public bool Excluded { get; set; }
    public SKColor? Color { get; init; }
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Points can be toggled unless a point opts out.
    /// </summary>
    public bool AllowToggle { get; init; } = true;
}
