namespace Fast.Chart;

/// <summary>
/// One top-left info item on a cell chart (RT pass / fail badge). Text is
/// prebuilt (pipeline / RT lines joined with '\n'); the host renders it
/// exactly like a cell-graph quality text.
/// </summary>
public sealed class QualityIndicator
{
    public required string Text { get; init; }
    /// <summary>
    /// A Tone left unset takes the enum's zero value.
    /// </summary>
    public IndicatorTone Tone { get; init; }
    public string? Tooltip { get; init; }
}
