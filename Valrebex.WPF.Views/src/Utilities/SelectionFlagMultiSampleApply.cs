/*
 * Wraps the setters of selection-flag columns in a grid column catalog. After the original setter
 * writes the edited row, the wrapper repeats the same flag change on the matching compound in
 * every other sample of a multi-sample selection. Peers are found by analyte name and acquisition
 * key, results by trimmed quant key, and peaks through each peer's selected candidate and result.
 * Changes go through ResultSelectionService and PeakSelectionService, so the catalog must be
 * wrapped before its setters are used for edits to spread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Services;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// When a multi-selection exists in the SAMPLES grid, applies selection-flag
    /// edits to all selected rows (matching by analyte name + ACQ key).
    /// </summary>
    internal static class SelectionFlagMultiSampleApply
    {
        /// <summary>
        /// Replaces Setter in place on each column that has a setter and a selection-flag key.
        /// Other columns are left untouched.
        /// </summary>
        public static void WrapCatalog(List<FastColumnDefinition> catalog)
        {
            foreach (FastColumnDefinition column in catalog)
            {
                if (column.Setter is null) { continue; }
                if (!IsSelectionFlag(column.Key)) { continue; }

                FastFieldKey key = column.Key;
                // The old setter is copied to a local because reading column.Setter inside the
                // lambda would reach the wrapper itself and recurse.
                Action<object, object> inner = column.Setter;

                column.Setter = (row, value) =>
                {
                    inner(row, value);

                    // Values that are not bool, such as null, only go through the original setter.
                    if (value is not bool flag) { return; }

                    ApplyToSelectedSamples(row, key, flag);
                };
            }
        }

        /// <summary>
        /// Source object names compare case-insensitively and property names ordinally. Result keys
        /// take ResultSelected and ResultRejected, and Peak or Compound.Peak keys take PeakSelected
        /// and PeakRejected.
        /// </summary>
        private static bool IsSelectionFlag(FastFieldKey key)
        {
            if (string.Equals(key.SourceObjectName, "Result", StringComparison.OrdinalIgnoreCase))
            {
                return string.Equals(key.PropertyName, "ResultSelected", StringComparison.Ordinal)
                    || string.Equals(key.PropertyName, "ResultRejected", StringComparison.Ordinal);
            }

            return (string.Equals(key.SourceObjectName, "Compound.Peak", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(key.SourceObjectName, "Peak", StringComparison.OrdinalIgnoreCase))
                    && (string.Equals(key.PropertyName, "PeakSelected", StringComparison.Ordinal)
                        || string.Equals(key.PropertyName, "PeakRejected", StringComparison.Ordinal));
        }

        private static void ApplyToSelectedSamples(object row, FastFieldKey key, bool flag)
        {
            HashSet<Sample> selectedSamples = BatchSampleSelection.ResolveFromCoordinator(true);
            // With one or no selected sample the edited row was already handled by the original
            // setter, so there is nothing to spread.
            if (selectedSamples.Count <= 1) { return; }

            Compound? rowCompound = ResultGridRecordCompounds.TryGetCompound(row);
            Result? rowResult = ResultGridRecordCompounds.TryGetResult(row);
            if (rowCompound?.Analyte is null) { return; }

            string analyteName = rowCompound.Analyte.Name;
            // A null acquisition key becomes empty so it matches peers whose key is also null,
            // which FindMatchingCompound normalizes the same way.
            string acqKey = rowCompound.Analyte.AcqKey ?? string.Empty;
            Sample rowSample = rowCompound.Sample;
            // An empty quant key makes FindMatchingResult fall back to each peer's selected
            // result.
            string qntKey = rowResult?.Quant?.QntKey?.Trim() ?? string.Empty;

            PeakSelectionService peakSelectionService = new PeakSelectionService(null);
            ResultSelectionService resultSelectionService = new ResultSelectionService();

            foreach (Sample sample in selectedSamples)
            {
                if (rowSample is not null && (ReferenceEquals(sample, rowSample) || string.Equals(sample.RelativeFilePath, rowSample.RelativeFilePath, StringComparison.OrdinalIgnoreCase)))
                {
                    continue; // Already written by the field's own setter.
                }

                Compound? peerCompound = FindMatchingCompound(sample, analyteName, acqKey);
                if (peerCompound is null) { continue; }

                if (string.Equals(key.PropertyName, "ResultSelected", StringComparison.Ordinal))
                {
                    Result? peerResult = FindMatchingResult(peerCompound, qntKey);
                    if (peerResult is not null)
                    {
                        // Setting pins the result. Clearing unpins it only if it is currently
                        // selected, so unselected peers are left alone.
                        if (flag)
                        {
                            resultSelectionService.Pin(peerResult);
                        }
                        else if (peerResult.IsSelected)
                        {
                            resultSelectionService.ClearPin(peerResult);
                        }
                    }
                }
                else if (string.Equals(key.PropertyName, "ResultRejected", StringComparison.Ordinal))
                {
                    Result? peerResult = FindMatchingResult(peerCompound, qntKey);
                    // The service is called only when the peer's state differs from the new flag.
                    if (peerResult is not null && peerResult.IsRejected != flag)
                    {
                        if (flag) { resultSelectionService.Reject(peerResult); }
                        else { resultSelectionService.Unreject(peerResult); }
                    }
                }
                else if (string.Equals(key.PropertyName, "PeakSelected", StringComparison.Ordinal))
                {
                    Peak? peerPeak = ResolvePeerPeak(peerCompound);
                    if (peerPeak is not null)
                    {
                        if (flag)
                        {
                            // Pinning targets the peer's resolved peak, while clearing works on
                            // the whole compound. Neither runs when the peer has no resolvable
                            // peak.
                            peakSelectionService.Pin(peerPeak, null);
                        }
                        else
                        {
                            peakSelectionService.ClearPin(peerCompound);
                        }
                    }
                }
                else if (string.Equals(key.PropertyName, "PeakRejected", StringComparison.Ordinal))
                {
                    // Peak rejection is stored on the candidate, so it needs no peak lookup.
                    Candidate? peerCandidate = peerCompound.SelectedCandidate;
                    if (peerCandidate is not null && peerCandidate.IsRejected != flag)
                    {
                        if (flag) { peakSelectionService.Reject(peerCandidate); }
                        else { peakSelectionService.Unreject(peerCandidate); }
                    }
                }
            }
        }

        private static Compound? FindMatchingCompound(Sample sample, string analyteName, string acqKey)
        {
            // Takes the first non-deleted compound with the same analyte name and key, ignoring
            // case. A null key on either side counts as empty.
            return sample.CompoundList.FirstOrDefault(c => !c.IsDeleted &&
                string.Equals(c.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(c.Analyte?.AcqKey ?? string.Empty, acqKey, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// With no quant key it returns the selected result, or else the first non-deleted one.
        /// With a key it returns the first non-deleted result whose trimmed quant key matches
        /// ignoring case, for example " q1 " for "Q1". When none matches, it falls back to the
        /// selected result if that is not deleted, and otherwise returns null.
        /// </summary>
        private static Result? FindMatchingResult(Compound compound, string qntKey)
        {
            Candidate? candidate = compound.SelectedCandidate;
            if (candidate is null) { return null; }

            if (qntKey.Length == 0)
            {
                Result? selected = candidate.SelectedResult;
                if (selected is not null && !selected.IsDeleted) { return selected; }
                return candidate.ResultList.FirstOrDefault(r => !r.IsDeleted);
            }

            foreach (Result result in candidate.ResultList)
            {
                if (result.IsDeleted || result.Quant is null) { continue; }
                if (string.Equals(result.Quant.QntKey?.Trim() ?? string.Empty, qntKey, StringComparison.OrdinalIgnoreCase))
                {
                    return result;
                }
            }

            Result? fallback = candidate.SelectedResult;
            return fallback is not null && !fallback.IsDeleted ? fallback : null;
        }

        /// <summary>
        /// Gives null when any link is missing: the candidate, its selected result, or that
        /// result's signal.
        /// </summary>
        private static Peak? ResolvePeerPeak(Compound compound)
        {
            Candidate? candidate = compound.SelectedCandidate;
            if (candidate is null) { return null; }

            Signal? signal = candidate.SelectedResult?.Signal;
            if (signal is null) { return null; }

            return candidate[signal];
        }
    }
}
