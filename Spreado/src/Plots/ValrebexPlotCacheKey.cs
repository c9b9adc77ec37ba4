/*
 * Generated record equality compares all seven fields, so any differing field gives a distinct
 * cache key.
 */
using Spreado.Functions.Visual;

namespace Spreado.Plots
{
    internal readonly record struct ValrebexPlotCacheKey(
        long Generation,
        PlotKind Kind,
        string SamplePath,
        string CompoundName,
        int Overlay,
        bool HideAxis,
        long IntegrationRevision);
}
