/*
 * Captures sample and compound selection as paths and names when a scope opens, then on Dispose
 * re-resolves them against the current batch and pushes them back through the two coordinators
 * under the shared Sender. Sample selection is restored first. Compound selection is restored only
 * when the current compound has moved to a different sample than the one selected at capture.
 * Callers wrap plot edit code in Preserve() with a using block so Dispose runs after the gesture.
 */
namespace Valrebex.WPF.Views.Utilities;

using System.Linq;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;

/// <summary>
/// Keeps workbench navigation from following plot edit gestures (chart clicks, rubber-band fills).
/// The sample selection in place before the gesture is restored unless the caller
/// explicitly navigates afterward.
/// </summary>
internal static class ChartEditNavigation
{
    /// <summary>
    /// Sender for plot-driven coordinator updates; review controls must treat this as external navigation.
    /// </summary>
    public static object Sender { get; } = new();

    /// <summary>
    /// Captures sample and compound selection before plot code runs; restores selection state on dispose.
    /// </summary>
    public static IDisposable Preserve() => new Scope();

    private sealed class Scope : IDisposable
    {
        /// <summary>
        /// Stored as relative paths rather than Sample objects so that Dispose can look them up
        /// again in whatever batch is loaded then. The set is case-insensitive to match FindSample.
        /// </summary>
        private readonly string? _currentSamplePath;
        private readonly HashSet<string> _selectedSamplePaths;
        private readonly AnalyteQuantSelectionCoordinator.AnalyteQuantSelection? _analyteQuant;
        private readonly (string SamplePath, string CompoundName)? _compoundName;
        private readonly HashSet<(string SamplePath, string CompoundName)> _selectedCompounds;
        private bool _disposed;

        public Scope()
        {
            var samples = SampleSelectionCoordinator.Current;
            _currentSamplePath = samples.CurrentRelativePath;
            _selectedSamplePaths = samples.SelectedRelativePaths
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var analytes = AnalyteQuantSelectionCoordinator.Current;
            _analyteQuant = analytes.CurrentAnalyteQuant;
            _compoundName = analytes.CurrentCompoundName;
            _selectedCompounds = analytes.SelectedCompoundNames.ToHashSet();
        }

        public void Dispose()
        {
            // Dispose is idempotent, so a second call never pushes a stale snapshot over later
            // navigation.
            if (_disposed)
                return;

            _disposed = true;

            // The timing scope covers both restore steps.
            using var _ = Logging.Performance("Restore navigation");

            RestoreSampleSelection();
            RestoreAnalyteSelectionIfSampleDrifted();
        }

        private void RestoreSampleSelection()
        {
            // Paths that no longer resolve, or that resolve to deleted samples, are dropped. The
            // current sample is then added to the set so it is always one of the selected samples.
            var current = FindSample(_currentSamplePath);
            var selected = new HashSet<Sample>();
            foreach (var path in _selectedSamplePaths)
            {
                var sample = FindSample(path);
                if (sample is not null)
                    selected.Add(sample);
            }

            if (current is not null)
                selected.Add(current);

            // Nothing resolved. Selection is cleared only if the snapshot itself was empty and the
            // gesture introduced a selection. If the snapshot held paths that have since vanished,
            // the coordinator is left untouched rather than cleared.
            if (selected.Count == 0)
            {
                var coordinator = SampleSelectionCoordinator.Current;
                if (string.IsNullOrWhiteSpace(_currentSamplePath)
                    && _selectedSamplePaths.Count == 0
                    && (coordinator.SelectedRelativePaths.Count > 0
                        || !string.IsNullOrWhiteSpace(coordinator.CurrentRelativePath)))
                {
                    SampleSelectionCoordinator.Current.SetSelection(Sender, [], null);
                }

                return;
            }

            SampleSelectionCoordinator.Current.SetSelection(Sender, selected, current);
        }

        /// <summary>
        /// Chart "Edit" selects an analyte on another sample so users can start integration; filled panes
        /// stay on the starting sample, but compound selection follows the clicked row. If the compound moved
        /// off the starting sample, restore the pre-edit compound selection.
        /// </summary>
        private void RestoreAnalyteSelectionIfSampleDrifted()
        {
            // With no current compound at capture there is no reference sample, so compound
            // selection is left wherever the gesture put it.
            if (_compoundName is not { } startedCompound)
                return;

            var currentDuringPreserve = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            // If the compound is still on the starting sample (compared case-insensitively), the
            // click-driven compound selection is kept. A null current compound counts as drift and
            // falls through to the restore.
            if (currentDuringPreserve is { } before
                && string.Equals(before.SampleRelativeFilePath, startedCompound.SamplePath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var compounds = new HashSet<Compound>();
            foreach (var (samplePath, compoundName) in _selectedCompounds)
            {
                var compound = FindCompound(samplePath, compoundName);
                if (compound is not null)
                    compounds.Add(compound);
            }

            // The starting compound is added so the selected set always contains the compound
            // passed as current. It stays null if that compound was deleted or its sample is gone.
            var startedCompoundRecord = FindCompound(startedCompound.SamplePath, startedCompound.CompoundName);
            if (startedCompoundRecord is not null)
                compounds.Add(startedCompoundRecord);

            // If nothing resolves, it returns without touching the coordinator, so an empty
            // selection is never pushed.
            if (compounds.Count == 0)
                return;

            // The result is chosen in this order. First, if a quant was captured, the result
            // matching its QntKey on the target candidate. Otherwise the candidate's own selected
            // result. The target candidate is the compound's selected candidate, or else its first
            // non-deleted one. The result may end up null.
            Result? result = null;
            var targetCandidate = startedCompoundRecord?.SelectedCandidate
                ?? startedCompoundRecord?.CandidateList.FirstOrDefault(c => !c.IsDeleted);

            if (_analyteQuant is { } analyteQuant)
            {
                if (targetCandidate is not null)
                    result = AnalyteQuantSelectionCoordinator.FindResultByQntKey(targetCandidate, analyteQuant.QntKey);
            }

            result ??= targetCandidate?.SelectedResult;

            AnalyteQuantSelectionCoordinator.Current.SetSelection(
                Sender,
                compounds,
                startedCompoundRecord,
                result);
        }

        /// <summary>
        /// Blank paths and a missing batch both yield null. Deleted samples are skipped, and the
        /// first case-insensitive path match wins.
        /// </summary>
        private static Sample? FindSample(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            var batch = ApplicationContext.Batch;
            if (batch is null)
                return null;

            return batch.Samples.FirstOrDefault(s =>
                !s.IsDeleted
                && string.Equals(s.RelativeFilePath, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Linear scan over all batch compounds. A missing batch scans an empty list, and the first
        /// non-deleted compound matching both sample path and analyte name is returned.
        /// </summary>
        private static Compound? FindCompound(string samplePath, string compoundName)
        {
            if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(compoundName))
                return null;

            foreach (Compound compound in ApplicationContext.Batch?.Compounds ?? new ItemList<Compound>())
            {
                if (compound.IsDeleted)
                    continue;

                if (!string.Equals(compound.Sample?.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (!string.Equals(compound.Analyte?.Name, compoundName, StringComparison.OrdinalIgnoreCase))
                    continue;

                return compound;
            }

            return null;
        }
    }
}
