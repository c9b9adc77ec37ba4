namespace Fast.Chart;

/// <summary>
/// ScientificMantissa switches an axis to mantissa labels plus a shared exponent marker.
/// </summary>
public enum AxisLabelStyle
{
    Standard = 0,
    ScientificMantissa = 1,
}

public enum CursorReadoutCorner
{
    TopRight = 0,
    TopLeft = 1,
}

public enum IndicatorEdge
{
    Right = 0,
    TopLeft = 1,
}

public enum IndicatorTone
{
    WithinLimits = 0,
    PositiveError = 1,
    NegativeError = 2,
    Positive = WithinLimits,
    Negative = 3,
}

public enum IntegrationKind
{
    Auto = 0,
    Manual = 1,
    Automatic = Auto,
}

public enum PeakFillKind
{
    None = 0,
    SelectedRt = 1,
    Accepted = 2,
    Alternate = 3,
    SelectedPeak = SelectedRt,
    Manual = 4,
    /// <summary>A peak marked in its FillColor under another series' trace (for example a compound on a TIC).</summary>
    Underline = 5,
}

/// <summary>
/// These are flags, so values combine. For example, Analyte | Area = 3.
/// </summary>
[Flags]
public enum PeakLabelContent
{
    None = 0,
    Analyte = 1,
    Area = 2,
    Rt = 4,
}

/// <summary>
/// LineAndMarkers draws both a line and markers in StabilityCurveChart.
/// </summary>
public enum SeriesKind
{
    Line = 0,
    Markers = 1,
    LineAndMarkers = 2,
}

public enum SignalRole
{
    Quant = 0,
    Qualifier = 1,
    Overlay = 2,
    /// <summary>
    /// SampleChromatogramChart takes its full X range from a Total series.
    /// </summary>
    Total = 3,
    /// <summary>A main trace drawn in its own colour (or the palette colour of its CycleIndex).</summary>
    Primary = 4,
    /// <summary>A reference trace drawn in the palette colour of its CycleIndex.</summary>
    BaselineReference = 5,
}

public enum TooltipPlacement
{
    NearPointer = 0,
    BottomCenter = 1,
}
