using Spreado.Functions.Visual;
using Spreado.Infrastructure;

namespace Spreado.Plots;

/// <summary>
/// What a plot cell shows: its kind, sample, compound and overlay. The registry uses it to find the
/// plots that a changed compound affects.
/// </summary>
internal readonly record struct ValrebexPlotScope(PlotKind Kind, string? SamplePath, string? CompoundName, int Overlay)
{
    /// <summary>
    /// Sample plots match every compound of their sample; the other kinds match only their own
    /// compound. Paths compare as PathHelper does, names ignoring case.
    /// </summary>
    internal bool MatchesCompound(string samplePath, string compoundName)
    {
        if (!PathHelper.PathsEqual(SamplePath!, samplePath))
            return false;

        return Kind == PlotKind.Sample
               || string.Equals(CompoundName?.Trim(), compoundName?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
