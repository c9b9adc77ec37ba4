namespace Valrebex.Shared.Core.Types;

/// <summary>One integrated peak: its begin and end times and the baseline at each of them.</summary>
public sealed class PeakValues
{
    public double BegX { get; set; }
    public double BegB { get; set; }
    public double EndX { get; set; }
    public double EndB { get; set; }
}
