/*
 * Builds the flat row list for a details grid, in which each item is either a Compound shown as
 * one row or a DetailsGridResultRow that pins one Result of that compound. Expand walks the
 * compounds in the given order and, depending on allQuantRows, emits one row per compound or one
 * row per non-deleted Quant. An optional cache keyed by (compound, result) lets repeated Expand
 * calls return the same row objects, and entries the latest call did not produce are pruned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// Details grid row bound to a specific <see cref="Result"/> within a compound (Quant, IS, …).
    /// </summary>
    internal sealed class DetailsGridResultRow : IResultGridRecord
    {
        /// <summary>
        /// The pair is fixed at construction and both properties are get-only, so showing a
        /// different result for the compound needs a new row.
        /// </summary>
        public DetailsGridResultRow(Compound compound, Result result)
        {
            Compound = compound;
            Result = result;
        }

        public Compound Compound { get; }

        public Result Result { get; }

        public Result? TryGetResult() => Result;

        public Compound? TryGetCompound() => Compound;

        /// <summary>
        /// Replaces each compound row with one row per Quant result (or the compound itself for compound-only entries).
        /// </summary>
        public static List<object> Expand(IReadOnlyList<Compound> ordered, bool allQuantRows)
            => Expand(ordered, allQuantRows, null);

        /// <summary>
        /// Expands compounds into result rows. Pass a <paramref name="rowCache"/> to reuse row instances
        /// across refreshes (keyed by compound + result); entries not used by this call are removed.
        /// </summary>
        public static List<object> Expand(
            IReadOnlyList<Compound> ordered,
            bool allQuantRows,
            Dictionary<(Compound Compound, Result Result), DetailsGridResultRow>? rowCache)
        {
            var list = new List<object>(ordered.Count * 2);
            // usedKeys exists only when a cache is passed; it records every key handed out in this
            // call so the pruning step at the end can drop the rest.
            var usedKeys = rowCache != null ? new HashSet<(Compound Compound, Result Result)>() : null;
            // When there is no current provider the results are not ensured, and the expansion
            // uses whatever results the compounds already hold.
            var methodAssignment = Valrebex.Services.ServiceProvider.TryCurrent?.MethodItemAssignmentService;

            foreach (var compound in ordered)
            {
                methodAssignment?.EnsureResultsForDisplay(compound);
                if (!allQuantRows)
                {
                    AddCollapsedCompoundRow(list, compound, rowCache, usedKeys);
                    continue;
                }

                var quants = compound.Analyte?.QuantList?.Where(q => !q.IsDeleted).ToList() ?? new List<Quant>();
                var candidate = compound.SelectedCandidate ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
                // Compounds with zero or one active quant stay a single compound row, so only
                // compounds with two or more active quants are split into result rows.
                if (quants.Count == 0)
                {
                    list.Add(compound);
                    continue;
                }

                if (quants.Count == 1)
                {
                    list.Add(compound);
                    continue;
                }

                if (candidate == null)
                {
                    methodAssignment?.EnsureResultsForDisplay(compound);
                    candidate = compound.SelectedCandidate
                        ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
                }

                // Quants are ordered by their position in the analyte's QuantList, then by QntKey
                // ignoring case; for example, quants at positions 2 and 0 come out as 0 then 2,
                // and quants missing from the list sort last by key.
                foreach (var quant in quants.OrderBy(q => QuantSortKey(compound, q)).ThenBy(q => q.QntKey ?? "", StringComparer.OrdinalIgnoreCase))
                {
                    var result = ResultGridDisplayResult.ResolveForQuant(compound, quant);
                    // A quant with no resolvable result adds the compound itself in its place, so
                    // the same compound can appear more than once in the list.
                    if (result == null)
                    {
                        list.Add(compound);
                        continue;
                    }

                    list.Add(CreateOrGetRow(compound, result, rowCache, usedKeys));
                }
            }

            if (rowCache != null && usedKeys != null)
            {
                // The stale keys are copied with ToList before removal because a Dictionary cannot
                // be changed while its key collection is being enumerated.
                foreach (var key in rowCache.Keys.Where(k => !usedKeys.Contains(k)).ToList())
                    rowCache.Remove(key);
            }

            return list;
        }

        /// <summary>
        /// In collapsed mode only a compound whose selected candidate has two or more non-deleted
        /// results gets a DetailsGridResultRow; no selected candidate, a single result or no
        /// resolved result keeps the plain compound.
        /// </summary>
        private static void AddCollapsedCompoundRow(
            List<object> list,
            Compound compound,
            Dictionary<(Compound Compound, Result Result), DetailsGridResultRow>? rowCache,
            HashSet<(Compound Compound, Result Result)>? usedKeys)
        {
            var candidate = compound.SelectedCandidate;
            if (candidate == null)
            {
                list.Add(compound);
                return;
            }

            var results = candidate.ResultList.Where(q => !q.IsDeleted).ToList();
            if (results.Count <= 1)
            {
                list.Add(compound);
                return;
            }

            var result = ResultGridDisplayResult.Resolve(compound, true);
            if (result == null)
            {
                list.Add(compound);
                return;
            }

            list.Add(CreateOrGetRow(compound, result, rowCache, usedKeys));
        }

        /// <summary>
        /// Result shown when a compound has multiple quant results but the details grid is showing one row per compound.
        /// </summary>
        internal static Result? ResolveCollapsedDisplayResult(Compound compound)
        {
            var candidate = compound.SelectedCandidate;
            if (candidate == null)
                return null;

            var results = candidate.ResultList.Where(r => !r.IsDeleted).ToList();
            if (results.Count == 0)
                return null;

            if (results.Count == 1)
                return results[0];

            // With several results the coordinator's preferred result wins, then the candidate's
            // SelectedResult, then the first non-deleted result.
            return ResultGridNavigationSupport.ResolveCoordinatorPreferredResult(compound)
                ?? candidate.SelectedResult
                ?? results[0];
        }

        private static DetailsGridResultRow CreateOrGetRow(
            Compound compound,
            Result result,
            Dictionary<(Compound Compound, Result Result), DetailsGridResultRow>? rowCache,
            HashSet<(Compound Compound, Result Result)>? usedKeys)
        {
            // Without a cache every call makes a fresh row, so row identity changes on each
            // Expand.
            if (rowCache == null)
                return new DetailsGridResultRow(compound, result);

            var key = (compound, result);
            // Tuple keys compare each element with its Equals, so the same compound and result
            // pair returns the same row instance across calls.
            if (!rowCache.TryGetValue(key, out var row))
            {
                row = new DetailsGridResultRow(compound, result);
                rowCache[key] = row;
            }

            usedKeys?.Add(key);
            return row;
        }

        /// <summary>
        /// Sorts Quants by their position in <see cref="Analyte.QuantList"/>.
        /// Falls back to <see cref="int.MaxValue"/> for Quants not in the list.
        /// </summary>
        private static int QuantSortKey(Compound compound, Quant? quant)
        {
            // For a QuantList of [A, B, C], C returns 2; a null quant, a null or empty list, or a
            // quant not found returns int.MaxValue so it sorts after every listed quant.
            var quantList = compound.Analyte?.QuantList;
            if (quant == null || quantList == null || quantList.Count == 0)
                return int.MaxValue;
            var idx = quantList.IndexOf(quant);
            return idx >= 0 ? idx : int.MaxValue;
        }
    }
}
