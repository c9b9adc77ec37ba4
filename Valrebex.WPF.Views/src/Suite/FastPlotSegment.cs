namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// One part of a composed chart title, peak label or summary: the value of
/// <see cref="PropertyName"/> on <see cref="SourceObjectName"/>, with an optional header and format.
/// </summary>
public sealed class FastPlotSegment
{
    public string SourceObjectName { get; set; } = string.Empty;

    public string PropertyName { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public bool AddLineBreakBefore { get; set; }

    public bool WordWrap { get; set; }

    /// <summary>Default (catalog) header shown before the value.</summary>
    public string? Header { get; set; }

    public bool UseCustomHeader { get; set; }

    public string? AltTitle { get; set; }

    public string? FormatString { get; set; }

    /// <summary>The custom header when it is switched on (even when empty), else the default header.</summary>
    public string EffectiveHeader => UseCustomHeader ? AltTitle ?? string.Empty : Header ?? string.Empty;
}

/// <summary>
/// One quality indicator shown on a chart cell (for example R² or the maximum residual), keyed by
/// <see cref="Key"/>.
/// </summary>
public sealed class FastIndicatorSegment
{
    public string Key { get; set; } = string.Empty;

    public bool Enabled { get; set; } = true;

    public string? Header { get; set; }

    public bool UseCustomHeader { get; set; }

    public string? AltTitle { get; set; }

    public string? FormatString { get; set; }

    /// <summary>Display order; negative means not yet ordered.</summary>
    public int Order { get; set; } = -1;

    public string EffectiveHeader => UseCustomHeader ? AltTitle ?? string.Empty : Header ?? string.Empty;
}
