namespace AgilentMHData;

/// <summary>
/// Outcome of one chromatogram probe: the number of chromatograms found (0 or 1), their point
/// count and trace, or the reason why none was found.
/// </summary>
public sealed record ChromatogramProbeResult(
    int ChromatogramCount,
    int PointCount,
    double[]? Times,
    double[]? Intensities,
    string? Error);
