/*
 * Computes a revision number for a plot so callers can tell whether its data changed. The number
 * combines the workbook settings revision with the latest integration modification ticks of the
 * signals the plot shows. GetForKind picks the overlay, and GetForCompound maps that overlay to a
 * set of signals. GetSignalRevision then reads a cached value from PlotSignalRevision, or derives
 * one from peaks and integrations and caches it.
 */
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Design;
using Spreado.Functions.Visual;

namespace Spreado.Plots;

internal static class PlotRevision
{
    internal static long GetForKind(PlotKind kind, string? samplePath, string? compoundName, int overlay)
    {
        // Sample plots follow only the settings revision, while compound and qualifier plots take
        // the larger of it and their compound revision. Calibration always uses overlay 0, and
        // unknown kinds give 0.
        return kind switch
        {
            PlotKind.Sample => VSampleWorkbookSettings.Revision,
            PlotKind.Compound => Math.Max(
                VSampleWorkbookSettings.Revision,
                GetForCompound(samplePath, compoundName, overlay)),
            PlotKind.Qualifier => Math.Max(
                VSampleWorkbookSettings.Revision,
                GetForCompound(samplePath, compoundName, overlay)),
            PlotKind.Calibration => Math.Max(
                VSampleWorkbookSettings.Revision,
                GetForCompound(samplePath, compoundName, overlay: 0)),
            _ => 0
        };
    }

    internal static long GetForCompound(string? samplePath, string? compoundName, int overlay)
    {
        var compound = BatchAccess.FindCompound(samplePath, compoundName);
        if (compound is null)
        {
            return 0;
        }

        // Overlay 0 covers only the result chromatogram, and 1 adds every non-deleted qualifier.
        // Any other value selects a single qualifier with the result chromatogram.
        return overlay switch
        {
            0 => GetSignalRevision(PlotData.FindResultChromatogramSignal(compound)),
            1 => GetCompoundChromatogramRevision(compound, includeAllQualifiers: true),
            _ => GetQualifierOverlayRevision(compound, overlay)
        };
    }

    private static long GetQualifierOverlayRevision(Compound compound, int overlay)
    {
        // Positive overlays map to index overlay − 1 (3 → 2), and negative ones to |overlay| − 1
        // (−1 → 0). Only 0 gives a negative index, which falls back to the result chromatogram.
        int qualifierIndex = overlay <= 0 ? Math.Abs(overlay) - 1 : overlay - 1;
        if (qualifierIndex < 0)
        {
            return GetCompoundChromatogramRevision(compound, includeAllQualifiers: false);
        }

        return Math.Max(
            GetSignalRevision(PlotData.FindQualifierSignal(compound, qualifierIndex)),
            GetSignalRevision(PlotData.FindResultChromatogramSignal(compound)));
    }

    private static long GetCompoundChromatogramRevision(Compound compound, bool includeAllQualifiers)
    {
        long revision = GetSignalRevision(PlotData.FindResultChromatogramSignal(compound));
        if (!includeAllQualifiers)
        {
            return revision;
        }

        foreach (var qualifier in BatchAccess.GetPrimaryQuant(compound)?.QualifierList?.Where(q => !q.IsDeleted)
                 ?? Array.Empty<Qualifier>())
        {
            revision = Math.Max(revision, GetSignalRevision(compound.FindSignal(qualifier.Channel)));
        }

        return revision;
    }

    private static long GetSignalRevision(Signal? signal)
    {
        if (signal is null)
        {
            return 0;
        }

        // A nonzero stored value wins. Zero means nothing is stored, so a signal without
        // integration data is rescanned on every call.
        long explicitRevision = PlotSignalRevision.Get(signal);
        if (explicitRevision != 0)
        {
            return explicitRevision;
        }

        long revision = 0;
        foreach (var peak in signal.PeakList)
        {
            if (peak.IsDeleted)
            {
                continue;
            }

            // For example, a peak with manual ticks 500 and auto ticks 700, plus a list
            // integration at 600, gives 700, which is then stored.
            revision = Math.Max(revision, GetIntegrationRevision(peak.ManualIntegration));
            revision = Math.Max(revision, GetIntegrationRevision(peak.AutoIntegration));
        }

        foreach (var integration in signal.IntegrationList)
        {
            if (integration.IsDeleted)
            {
                continue;
            }

            revision = Math.Max(revision, integration.ModifiedUtcTicks);
        }

        if (revision != 0)
        {
            PlotSignalRevision.Touch(signal, revision);
        }

        return revision;
    }

    private static long GetIntegrationRevision(Integration? integration)
    {
        return integration is null || integration.IsDeleted
            ? 0
            : integration.ModifiedUtcTicks;
    }
}
