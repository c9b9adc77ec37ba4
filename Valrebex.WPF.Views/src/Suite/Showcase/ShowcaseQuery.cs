/*
 * Decides which samples, analytes and calibration brackets a showcase shows, from the loaded batch
 * and the shared selection and filter coordinators. ResolveSamples picks a source for the
 * ShowcaseSelection, drops deleted or file-less samples, applies the group and acq-key filters
 * unless the selection is Current, and sorts by acquisition time and then name. ResolveAnalytes
 * walks those samples' compounds and collects distinct analyte names in the order first seen.
 * ResolveBracketIndices maps samples to 0-based bracket indices through TryGetBracketIndex, which
 * falls back to quant bracket lookups through ResolveBracketedQuant.
 */
using System;
using System.Linq;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    internal static class ShowcaseQuery
    {
        public static System.Collections.Generic.IReadOnlyList<Sample> ResolveSamples(ShowcaseSelection selection)
        {
            // With no batch loaded the result is empty, and no coordinator is touched.
            if (ApplicationContext.Batch == null)
                return Array.Empty<Sample>();

            // Both filter coordinators are initialized before PassesFilter is used below.
            SampleGroupFilterCoordinator.EnsureInitialized();
            AcqKeyFilterCoordinator.EnsureInitialized();
            // Current ignores the main grid filter, All takes the whole batch, and Selected (the
            // default arm) respects the main grid filter.
            System.Collections.Generic.IEnumerable<Sample> source = selection switch
            {
                ShowcaseSelection.Current => BatchSampleSelection.ResolveFromCoordinator(respectMainGridFilter: false),
                ShowcaseSelection.All => ApplicationContext.Batch.Samples,
                _ => BatchSampleSelection.ResolveFromCoordinator(respectMainGridFilter: true),
            };
            var samples = source
                .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                .ToList();

            // Apply the sample-group filter and the acq-key filter independently.
            if (selection != ShowcaseSelection.Current)
            {
                // Current is exempt from these filters, so the current sample still shows even
                // when a filter hides it.
                samples = samples
                    .Where(SampleGroupFilterCoordinator.PassesFilter)
                    .Where(AcqKeyFilterCoordinator.PassesFilter)
                    .ToList();
            }

            // Samples with equal acquisition times are ordered by name without regard to case, so
            // "A1" comes before "b2".
            samples = samples
                .OrderBy(s => s.AcqDateTime)
                .ThenBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // When the selection yields nothing, fall back to the current sample.
            if (samples.Count == 0 && selection == ShowcaseSelection.Selected)
                return ResolveSamples(ShowcaseSelection.Current);

            return samples;
        }

        public static System.Collections.Generic.IReadOnlyList<(string Key, Analyte Analyte)> ResolveAnalytes(
            System.Collections.Generic.IReadOnlyList<Sample> samples,
            ShowcaseSelection selection)
        {
            CompoundGroupFilterCoordinator.EnsureInitialized();
            AcqKeyFilterCoordinator.EnsureInitialized();
            // Name of the current analyte; it drives Current and acts as the fallback when
            // Selected is empty.
            var preferred = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;
            // A null set means no name filter (All); an empty set (Current with no current
            // analyte) lets nothing through.
            System.Collections.Generic.HashSet<string> selectedKeys = selection switch
            {
                ShowcaseSelection.Selected =>
                    new System.Collections.Generic.HashSet<string>(
                        AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames
                            .Select(k => k.CompoundName)
                            .Where(n => !string.IsNullOrWhiteSpace(n)),
                        StringComparer.OrdinalIgnoreCase),

                // "Current" = the current analyte only; without one, no analytes are resolved.
                ShowcaseSelection.Current =>
                    !string.IsNullOrWhiteSpace(preferred)
                        ? new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
                          { preferred! }
                        : new System.Collections.Generic.HashSet<string>(),

                _ => null, // All: every analyte in the batch.
            };

            // If "Selected" yields nothing, use the current analyte instead of all analytes.
            if (selection == ShowcaseSelection.Selected && selectedKeys != null && selectedKeys.Count == 0
                && !string.IsNullOrWhiteSpace(preferred))
            {
                selectedKeys = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
                              { preferred! };
            }

            var analytes = new System.Collections.Generic.List<(string Key, Analyte Analyte)>();
            // Names are compared without regard to case, so the first spelling seen wins and
            // analytes keep their first-seen order across the sorted samples.
            var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sample in samples)
            {
                foreach (var compound in sample.CompoundList)
                {
                    if (compound.IsDeleted)
                        continue;
                    var key = compound.Analyte?.Name;
                    if (string.IsNullOrWhiteSpace(key))
                        continue;
                    if (selectedKeys != null && !selectedKeys.Contains(key))
                        continue;

                    // Both compound filters apply independently, except for "Current".
                    if (selection != ShowcaseSelection.Current &&
                        (!CompoundGroupFilterCoordinator.PassesFilter(compound)
                         || !AcqKeyFilterCoordinator.PassesFilter(compound)))
                        continue;

                    // Duplicates are removed only after filtering, so a compound that fails a
                    // filter in one sample can still be picked up from a later sample.
                    if (!seen.Add(key))
                        continue;
                    analytes.Add((key, compound.Analyte));
                }
            }
            return analytes;
        }

        public static System.Collections.Generic.IReadOnlyList<int> ResolveBracketIndices(ShowcaseSelection selection, int maxCount)
        {
            // A non-positive maxCount yields no indices.
            if (maxCount <= 0)
                return Array.Empty<int>();

            // All lists 0..maxCount-1 without looking at any sample.
            if (selection == ShowcaseSelection.All)
                return Enumerable.Range(0, maxCount).ToList();

            var samples = ResolveSamples(selection == ShowcaseSelection.Current
                ? ShowcaseSelection.Current
                : ShowcaseSelection.Selected);
            // A SortedSet gives distinct indices in ascending order. For example, brackets 2, 0, 2
            // and 5 with maxCount 3 yield [0, 2], because 5 is out of range.
            var indices = new System.Collections.Generic.SortedSet<int>();
            foreach (var sample in samples)
            {
                var resolved = TryGetBracketIndex(sample);
                if (resolved != null && resolved.Value >= 0 && resolved.Value < maxCount)
                    indices.Add(resolved.Value);
            }
            return indices.ToList();
        }

        public static System.Nullable<int> TryGetBracketIndex(Sample sample)
        {
            // Prefer the stored bracket index; otherwise look it up from the quant of the current
            // analyte, then from any compound. Returns the 0-based index.
            if (SampleBracketIndex.TryGetZeroBasedIndex(sample, out var index))
                return index;

            // The first pass only looks at compounds of the current analyte and stops after the
            // first one, even if it has no bracket; with no current analyte it tries every
            // compound.
            var preferred = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;
            foreach (var compound in sample.CompoundList)
            {
                if (compound.IsDeleted)
                    continue;
                if (!string.IsNullOrWhiteSpace(preferred)
                    && !string.Equals(compound.Analyte?.Name, preferred, StringComparison.OrdinalIgnoreCase))
                    continue;
                var quant = ResolveBracketedQuant(compound);
                var bracket = quant?.FindBracket(sample.RelativeFilePath);
                if (bracket != null)
                    return bracket.Index;
                if (!string.IsNullOrWhiteSpace(preferred))
                    break;
            }
            // Second pass: any non-deleted compound's bracket is used when the current analyte
            // gave none.
            foreach (var compound in sample.CompoundList)
            {
                if (compound.IsDeleted)
                    continue;
                var quant = ResolveBracketedQuant(compound);
                var bracket = quant?.FindBracket(sample.RelativeFilePath);
                if (bracket != null)
                    return bracket.Index;
            }
            return null;
        }

        public static Quant? ResolveBracketedQuant(Compound compound)
        {
            if (compound == null)
                return null;
            var result = compound.SelectedCandidate?.SelectedResult;
            // Order of preference: the quant of the selected candidate's selected result, then the
            // analyte's MSelectedQuant, then its first quant; null when none of these exists.
            return result?.Quant
                ?? compound.Analyte?.MSelectedQuant
                ?? compound.Analyte?.QuantList.FirstOrDefault();
        }

        /// <summary>
        /// Samples used for analyte discovery: they follow the main sample grid filters,
        /// not the sample selection.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<Sample> ResolveAnalyteDiscoverySamples()
        {
            if (ApplicationContext.Batch == null)
                return Array.Empty<Sample>();

            SampleGroupFilterCoordinator.EnsureInitialized();
            AcqKeyFilterCoordinator.EnsureInitialized();
            // Same cleanup, filters and ordering as ResolveSamples with All, but with no fallback
            // to the current sample when the list is empty.
            return ApplicationContext.Batch.Samples
                .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                .Where(SampleGroupFilterCoordinator.PassesFilter)
                .Where(AcqKeyFilterCoordinator.PassesFilter)
                .OrderBy(s => s.AcqDateTime)
                .ThenBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
