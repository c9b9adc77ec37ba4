using Fast.Chart.Axes;

namespace Fast.Chart;

/// <summary>
/// Per-axis presentation. Ranges are resolved by the chart each frame (fixed /
/// explicit range, or the leaf's own data range) with margins and optional
/// negative-floor clamp; ticks come from <see cref="ResolveTickProvider"/>.
/// </summary>
public sealed class AxisOptions
{
    public bool Visible { get; set; } = true;
    public string? Title { get; set; }
    public string? Unit { get; set; }
    public AxisLabelStyle LabelStyle { get; set; }
    public int MaxTicks { get; set; } = 6;
    public IAxisTickProvider? TickProvider { get; set; }

    /// <summary>
    /// An empty title yields null even when a unit is set. Title "Time" with Unit "min" gives "Time
    /// [min]".
    /// </summary>
    public string? TitleWithUnit =>
        string.IsNullOrEmpty(Title) ? null :
        string.IsNullOrEmpty(Unit) ? Title : $"{Title} [{Unit}]";

    /// <summary>Explicit provider, else the label style's default (Heckbert / scientific).</summary>
    public IAxisTickProvider ResolveTickProvider() => TickProvider
        ?? (LabelStyle == AxisLabelStyle.ScientificMantissa
            ? ScientificMantissaTickProvider.Instance
            : HeckbertTickProvider.Instance);
}
