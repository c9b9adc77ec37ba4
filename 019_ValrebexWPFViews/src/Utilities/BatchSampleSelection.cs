using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Maps the coordinator's selected relative paths back to batch samples.
/// </summary>
internal static class BatchSampleSelection
{
    public static HashSet<Sample> ResolveFromCoordinator(bool allowMultipleSelectedSamples)
    {
        IReadOnlySet<string> selectedPaths = SampleSelectionCoordinator.Current.SelectedRelativePaths;
        List<Sample> matching = ApplicationContext.Batch.Samples
            .Where(s => !string.IsNullOrWhiteSpace(s.RelativeFilePath)
                && selectedPaths.Contains(s.RelativeFilePath))
            .ToList();

        // In multi-select mode every selected sample is returned, in batch order, with no
        // preference for the current one.
        if (allowMultipleSelectedSamples)
        {
            return matching.ToHashSet();
        }

        // In single mode the current sample wins if it is among the selected ones. The comparison
        // ignores case, while Contains above uses the set's own comparer.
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

        // With no current match, the earliest-acquired selected sample is returned, so the result
        // is stable.
        Sample fallback = matching.MinBy(s => s.AcqDateTime);
        return fallback is null ? new HashSet<Sample>() : [fallback];
    }
}
