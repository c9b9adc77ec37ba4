using Fast.Chart.Axes;
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Charts;

/// <summary>How the calibration curve is fitted.</summary>
public enum CalibrationFit
{
    /// <summary>Straight-line fit.</summary>
    Linear,

    /// <summary>Quadratic fit.</summary>
    Quadratic,

    /// <summary>Average response factors.</summary>
    AverageResponseFactors,
}
