using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// One line-ish series. The arrays are held by reference — a live signal is a
/// view over the host's storage, not a copy (small data lives here instead).
/// </summary>
public sealed class ChartSeries
{
    /// <summary>
    /// Only the reference is init-only. Writes into the host's array show up on the next draw.
    /// </summary>
    public required double[] X { get; init; }
    public required double[] Y { get; init; }
    public string Name { get; set; } = string.Empty;
    /// <summary>Null resolves from theme (main / QuantTrace / qualifier cycle).</summary>
    public SKColor? Color { get; set; }
    public float StrokeWidth { get; set; } = 1.6f;
    public bool Dashed { get; set; }
    public bool VisibleInLegend { get; set; } = true;
    public SeriesKind Kind { get; set; }
    /// <summary>Resolves Auto colors when <see cref="Color"/> is null.</summary>
    public SignalRole Role { get; set; }
    public int CycleIndex { get; set; }

    /// <summary>
    /// The shorter array sets the count, so mismatched X/Y lengths never index past either array.
    /// </summary>
    public int Count => Math.Min(X.Length, Y.Length);
}
