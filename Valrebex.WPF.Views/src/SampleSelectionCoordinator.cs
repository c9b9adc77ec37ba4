/*
 * Holds one process-wide sample selection, keyed by relative file path compared without regard to
 * case, plus one current path. SetSelection replaces both and calls NotifySelectionChanged only
 * when either differs. That method updates the compound average retention times before raising
 * SelectionChanged. The private constructor, run once for Current, points the retention-time
 * calculator's sample source at this selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Shared multi-select coordinator for <see cref="Sample"/> keyed by
    /// <see cref="Sample.RelativeFilePath"/>; several views subscribe to follow the selection.
    /// </summary>
    public sealed class SampleSelectionCoordinator
    {
        public static SampleSelectionCoordinator Current { get; } = new();

        public IReadOnlySet<string> SelectedRelativePaths { get; private set; }
            = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public string CurrentRelativePath { get; private set; }

        private SampleSelectionCoordinator()
        {
            // The average retention time runs over the selected samples, or all when none is selected.
            CompoundAverageRetentionTimeCalculator.SelectedSamples = () => BatchSampleSelection.ResolveFromCoordinator(fallbackToAll: true);
        }

        public event EventHandler SelectionChanged;

        public void NotifySelectionChanged(object sender)
        {
            SelectionUpdateBatch.Notify(nameof(SampleSelectionCoordinator), sender, () =>
            {
                CompoundAverageRetentionTimeCalculator.UpdateFromCoordinatorSelection();
                SelectionChanged?.Invoke(sender, EventArgs.Empty);
            });
        }

        public void SetSelection(object sender, HashSet<Sample> samples, Sample currentSample = null)
        {
            // Samples without a path are dropped, and samples sharing a path in any letter case
            // collapse to the earliest acquired one. The key keeps the path spelling of the first
            // sample seen in the group.
            var byPath = samples
                .Where(s => !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                .GroupBy(s => s.RelativeFilePath, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderBy(s => s.AcqDateTime).First(),
                    StringComparer.OrdinalIgnoreCase);

            var paths = new HashSet<string>(byPath.Keys, StringComparer.OrdinalIgnoreCase);
            var current = currentSample?.RelativeFilePath;

            string newCurrent;
            // The requested current sample wins only if its path survived the filter. Otherwise
            // the earliest acquired sample's path is chosen, or null when nothing is selected. For
            // example, A.d at 10:00 and B.d at 08:00 with no current sample gives B.d.
            if (!string.IsNullOrWhiteSpace(current) && paths.Contains(current))
                newCurrent = current;
            else
                newCurrent = byPath
                    .OrderBy(kv => kv.Value.AcqDateTime)
                    .Select(kv => kv.Key)
                    .FirstOrDefault();

            // The set comparison ignores case but the current path comparison is ordinal, so a
            // change only in the current path's letter case still raises the event.
            var changed = !SelectedRelativePaths.SetEquals(paths) || CurrentRelativePath != newCurrent;
            SelectedRelativePaths = paths;
            CurrentRelativePath = newCurrent;

            if (changed)
                NotifySelectionChanged(sender);
        }
    }
}
