using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Resolves which <see cref="Result"/> a flattened result-grid row represents, independent of the
/// compound's additive syncs.
/// </summary>
/// <remarks>
/// Flattens the old results-summary surface (retired in the details-only result area, #99): candidate
/// prefilter caches <see cref="Compound.SelectedCandidate"/> while one Quant leaf is selected, but a Get
/// All Quants grid still enumerates every live <see cref="Result"/>. Row display and field reads
/// must use this resolver - not <see cref="Compound.SelectedCandidate"/> directly - so every already-run
/// Quant result can show without changing selection semantics or saved intent. Mirrors the lazy result
/// materialization the retired
/// per-row results-summary provider used (then <c>ResultSummaryRowControl.ResultFor</c>): materialize the
/// candidate's default results on demand, then fall back to the compound's first live result.
/// </remarks>
internal static class ResultGridDisplayResult
{
    /// <summary>
    /// Display-only resolver that can materialize missing Quant results, but never changes selection.
    /// </summary>
    public static Result? Resolve(Compound? compound, bool ensureResults = false)
    {
        // Deleted compounds show no result even if results remain on their candidates.
        if (compound is null || compound.IsDeleted)
        {
            return null;
        }

        if (ensureResults)
        {
            // Materialization runs only when a service provider and assignment service exist;
            // without them resolution continues with whatever results already exist.
            ServiceProvider.TryCurrent?.MethodItemAssignmentService?.EnsureResultsForDisplay(compound);
        }

        return ResolveWithoutEnsure(compound);
    }

    /// <summary>
    /// Resolves without materializing first, and materializes missing results only when nothing resolved.
    /// </summary>
    public static Result? ResolveOrEnsure(Compound compound)
    {
        // Materializing is the costlier path, so it is tried only when the plain read finds
        // nothing.
        return Resolve(compound) ?? Resolve(compound, ensureResults: true);
    }

    /// <summary>
    /// Resolves the exact result for a Quant-specific row.
    /// </summary>
    public static Result? ResolveForQuant(Compound compound, Quant quant, bool ensureResults = false)
    {
        if (compound is null || compound.IsDeleted)
        {
            return null;
        }

        if (ensureResults)
        {
            ServiceProvider.TryCurrent?.MethodItemAssignmentService?.EnsureResultsForDisplay(compound);
        }

        if (quant is not null)
        {
            // Both references are checked because a candidate's result list can hold results whose
            // compound or quant differs from this row's.
            var result = ActiveCandidate(compound)?.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Compound, compound) && ReferenceEquals(r.Quant, quant));
            if (result is not null)
            {
                return result;
            }
        }

        // A quant with no matching live result falls back to the general resolution, so the row
        // may show another quant's result rather than nothing.
        return ResolveWithoutEnsure(compound);
    }

    /// <summary>
    /// Resolves the visible row record, falling back to the compound when no concrete result exists.
    /// </summary>
    public static object ResolveRowRecord(Compound compound, Quant? quant = null)
    {
        var result = quant is null ? Resolve(compound, ensureResults: true) : ResolveForQuant(compound, quant, ensureResults: true);
        // With no result the compound itself is the row record, so callers must handle either
        // type.
        return (object?)result ?? compound;
    }

    /// <summary>
    /// Read-side result resolver: selected live result, collapsed recorded-run fallback, else first live.
    /// </summary>
    private static Result? ResolveWithoutEnsure(Compound compound)
    {
        // Order: selected live result, then the collapsed recorded-run result, then the first live
        // result; each must be undeleted and belong to this compound.
        var selected = compound.SelectedCandidate?.SelectedResult;
        if (selected is not null && !selected.IsDeleted && ReferenceEquals(selected.Compound, compound))
        {
            return selected;
        }

        var collapsed = DetailsGridResultRow.ResolveCollapsedDisplayResult(compound);
        if (collapsed is not null && !collapsed.IsDeleted && ReferenceEquals(collapsed.Compound, compound))
        {
            return collapsed;
        }

        return FirstLiveResult(compound);
    }

    /// <summary>
    /// First live result of the active candidate - the pre-selection display target for a compound that
    /// has not materialized its default results yet.
    /// </summary>
    private static Result? FirstLiveResult(Compound compound)
    {
        var candidate = ActiveCandidate(compound);
        return candidate?.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Compound, compound));
    }

    private static Candidate? ActiveCandidate(Compound compound)
    {
        // With no selected candidate, the first undeleted candidate stands in; this never changes
        // the compound's selection.
        return compound.SelectedCandidate ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
    }
}
