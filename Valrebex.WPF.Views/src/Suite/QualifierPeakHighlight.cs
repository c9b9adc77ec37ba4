using System;
using System.Linq;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Resolves the qualifier peak to highlight on a compound's selected candidate and, when the
/// correlated qualifier integration is degenerate, the best overlapping qualifier peak scored
/// against the candidate apex.
/// Pure and side-effect free.
/// </summary>
internal static class QualifierPeakHighlight
{
    /// <summary>Resolves the qualifier peak the match reported for this compound's selected candidate.</summary>
    public static Peak ResolveSelected(Peak correlated, Compound compound, Signal qualifierSignal)
    {
        if (HasUsableIntegration(correlated))
            return correlated;

        Candidate? candidate = compound?.SelectedCandidate;
        if (candidate != null)
        {
            // The candidate's indexer may yield null for this signal, which the usability check
            // rejects.
            Peak? cached = candidate[qualifierSignal];
            if (HasUsableIntegration(cached))
                return cached!;
        }

        // Last resort is the first live, selected peak on the signal that has a usable
        // integration; null when none qualifies.
        return qualifierSignal.PeakList.FirstOrDefault(p => !p.IsDeleted && p.IsSelected && HasUsableIntegration(p));
    }

    /// <summary>
    /// The peak for a quant signal's chromatogram on the selected candidate:
    /// the candidate's own peak for that signal when integrated, otherwise a candidate peak
    /// on the same signal or on an equivalent channel. Null when there is no usable peak.
    /// </summary>
    public static Peak ResolveOverlayQuantPeak(Compound compound, Signal quantSignal)
    {
        Candidate? candidate = compound?.SelectedCandidate;
        if (candidate == null || quantSignal == null)
            return null;

        Peak own = candidate[quantSignal];
        // Repeats the deletion check that HasUsableIntegration already makes; a deleted own peak
        // falls through to the candidate's other peaks.
        if (own != null && !own.IsDeleted && HasUsableIntegration(own))
            return own;

        // The first match in PeakList order wins, whether by the same signal instance or an
        // equivalent channel.
        foreach (Peak peak in candidate.PeakList)
        {
            if (peak.IsDeleted || peak.Signal == null || !HasUsableIntegration(peak))
                continue;
            if (ReferenceEquals(peak.Signal, quantSignal))
                return peak;
            if (quantSignal.Channel != null && peak.Signal.Channel != null
                && SiblingQuantResolver.ChannelsEquivalent(peak.Signal.Channel, quantSignal.Channel))
                return peak;
        }

        return null;
    }

    /// <summary>
    /// The qualifier peak whose integration overlaps the candidate's quantifier integration,
    /// scored by apex distance to the candidate peak's apex.
    /// Null on no usable driver/integration or no overlap. A single overlap is taken as is.
    /// The window is resolved from the quantifier peak the driving signal maps to on the candidate.
    /// </summary>
    public static Peak ResolveBestCorrelated(Signal qualifierSignal, Compound compound, Signal quantSignal)
    {
        Peak driverPeak = compound.SelectedCandidate?[quantSignal];
        if (driverPeak == null || driverPeak.IsDeleted || driverPeak.CurrentIntegration is not { } integration)
            return null;
        // The 1e-12 margin rejects zero-width or reversed windows, e.g. BegX 2.5 and EndX 2.5
        // return null.
        if (double.IsNaN(integration.BegX) || double.IsNaN(integration.EndX)
            || integration.EndX <= integration.BegX + 1e-12)
            return null;

        // Because reversed windows are rejected above, lo and hi equal BegX and EndX here.
        double lo = Math.Min(integration.BegX, integration.EndX);
        double hi = Math.Max(integration.BegX, integration.EndX);
        // refRt can be NaN when the driver has no Time; every distance is then NaN and the first
        // overlapping peak is taken.
        double refRt = PeakApexRt(driverPeak);

        System.Collections.Generic.List<Peak> overlapping = null;
        foreach (Peak peak in qualifierSignal.PeakList)
        {
            if (peak.IsDeleted)
                continue;
            Integration pi = peak.CurrentIntegration;
            if (pi == null || double.IsNaN(pi.BegX) || double.IsNaN(pi.EndX)
                || pi.EndX <= pi.BegX + 1e-12)
                continue;
            // Half-open overlap test: a qualifier integration that only touches the window edge
            // (BegX == hi or EndX == lo) is not counted.
            if (pi.BegX >= hi || pi.EndX <= lo)
                continue;
            (overlapping ??= new System.Collections.Generic.List<Peak>()).Add(peak);
        }
        if (overlapping == null)
            return null;

        // Peaks with no Time and no usable bounds score NaN; under OrderBy's default comparer NaN
        // sorts first, so such a peak can win a tie-free ordering.
        return overlapping.Count switch
        {
            0 => null,
            1 => overlapping[0],
            _ => overlapping.OrderBy(p => Math.Abs(PeakApexRt(p) - refRt)).First()
        };
    }

    /// <summary>True when <paramref name="peak"/> exists and carries a usable (non-degenerate) integration.</summary>
    public static bool HasUsableIntegration(Peak peak)
    {
        if (peak == null || peak.IsDeleted)
            return false;
        if (peak.CurrentIntegration is not { } integration)
            return false;
        return !double.IsNaN(integration.BegX) && !double.IsNaN(integration.EndX)
            && integration.EndX > integration.BegX + 1e-12;
    }

    /// <summary>
    /// A peak's retention for distance scoring: its Time when set, otherwise the midpoint of
    /// its current integration, else NaN.
    /// </summary>
    private static double PeakApexRt(Peak peak)
    {
        if (!double.IsNaN(peak.Time))
            return peak.Time;
        // Example: BegX 4.0 and EndX 5.0 give 4.5 when Time is NaN.
        if (peak.CurrentIntegration is { } integration
            && !double.IsNaN(integration.BegX) && !double.IsNaN(integration.EndX))
            return 0.5 * (integration.BegX + integration.EndX);
        return double.NaN;
    }
}
