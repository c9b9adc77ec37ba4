/*
 * Works out which batch samples an action should cover, starting from the paths selected in the
 * sample selection coordinator. ResolveSelected turns those paths into samples and, in single
 * mode, narrows them to one. ResolveFromCoordinator then drops samples that fail the grid filters
 * or lack signals. If nothing is left, it falls back as its options say. With no batch loaded, the
 * result is an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

internal static class BatchSampleSelection
{
    /// <summary>
    /// The coordinator's selected samples. respectMainGridFilter keeps those the Samples grid's group and
    /// acq-key filters pass; requireNonEmptySignals keeps those with signals loaded. When that leaves none,
    /// includeDefaultWhenEmpty falls back to the current sample (else the earliest acquired one) and
    /// fallbackToAll to every sample of the batch.
    /// </summary>
    public static HashSet<Sample> ResolveFromCoordinator(bool allowMultipleSelectedSamples = true,
        bool respectMainGridFilter = false, bool requireNonEmptySignals = false,
        bool includeDefaultWhenEmpty = false, bool fallbackToAll = false)
    {
        if (ApplicationContext.Batch is null)
            return new HashSet<Sample>();

        HashSet<Sample> samples = ResolveSelected(allowMultipleSelectedSamples);
        if (respectMainGridFilter)
        {
            // Both filter coordinators are initialized before use, and a sample must pass the
            // group filter and the acq-key filter to stay.
            SampleGroupFilterCoordinator.EnsureInitialized();
            AcqKeyFilterCoordinator.EnsureInitialized();
            samples.RemoveWhere(s => !SampleGroupFilterCoordinator.PassesFilter(s) || !AcqKeyFilterCoordinator.PassesFilter(s));
        }
        if (requireNonEmptySignals)
            samples.RemoveWhere(s => !HasSignals(s));
        if (samples.Count > 0)
            return samples;

        // Fallback candidates skip deleted samples and samples without a path, but the grid
        // filters are not applied to them.
        IEnumerable<Sample> candidates = ApplicationContext.Batch.Samples
            .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath)
                && (!requireNonEmptySignals || HasSignals(s)));
        // fallbackToAll is checked first, so it wins over includeDefaultWhenEmpty when both are
        // set.
        if (fallbackToAll)
            return candidates.ToHashSet();
        if (includeDefaultWhenEmpty)
        {
            string currentPath = SampleSelectionCoordinator.Current.CurrentRelativePath;
            // Prefers the sample whose path matches the current one case-insensitively. Otherwise
            // it takes the earliest AcqDateTime; MinBy yields null when there are no candidates.
            Sample? fallback = candidates.FirstOrDefault(s => string.Equals(s.RelativeFilePath, currentPath, StringComparison.OrdinalIgnoreCase))
                ?? candidates.MinBy(s => s.AcqDateTime);
            if (fallback is not null)
                return [fallback];
        }
        // With neither fallback producing a sample, the emptied selection set is returned.
        return samples;
    }

    /// <summary>
    /// A sample counts as having signals when some non-deleted compound holds at least one
    /// non-deleted signal.
    /// </summary>
    private static bool HasSignals(Sample sample)
        => sample.CompoundList.Any(c => !c.IsDeleted && c.SignalList.Any(signal => !signal.IsDeleted));

    private static HashSet<Sample> ResolveSelected(bool allowMultipleSelectedSamples)
    {
        IReadOnlySet<string> selectedPaths = SampleSelectionCoordinator.Current.SelectedRelativePaths;
        // Deleted samples are not excluded here, and path matching follows whatever comparer the
        // selected path set uses.
        List<Sample> matching = ApplicationContext.Batch.Samples
            .Where(s => !string.IsNullOrWhiteSpace(s.RelativeFilePath)
                && selectedPaths.Contains(s.RelativeFilePath))
            .ToList();

        if (allowMultipleSelectedSamples)
        {
            return matching.ToHashSet();
        }

        // In single mode, the selected sample at the current path wins. Otherwise the earliest
        // acquired selected sample is chosen.
        string currentPath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        if (!string.IsNullOrWhiteSpace(currentPath))
        {
            HashSet<Sample> exactCurrent = matching
                .Where(s => string.Equals(
                    s.RelativeFilePath,
                    currentPath,
                    StringComparison.OrdinalIgnoreCase))
                .ToHashSet();

            if (exactCurrent.Count > 0)
            {
                return exactCurrent;
            }
        }

        if (matching.Count == 0)
        {
            return new HashSet<Sample>();
        }

        Sample fallback = matching.MinBy(s => s.AcqDateTime);
        // The result holds at most one sample.
        return fallback is null ? new HashSet<Sample>() : [fallback];
    }
}
