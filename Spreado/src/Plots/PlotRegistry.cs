/*
 * Tracks live plot controls with their scopes and queues sample/compound pairs whose integration
 * changed. It then resets the cached signal revisions for those compounds and asks matching plots
 * to invalidate. Register and Unregister maintain a list of weak references. QueueCompoundScope
 * and NotifyIntegrationChanged feed a deduplicating pending set, which
 * TryProcessPendingInvalidations drains. One lock guards all shared state.
 */
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels;
using Spreado.Data;
using Spreado.Infrastructure;

namespace Spreado.Plots;

internal static class PlotRegistry
{
    /// <summary>
    /// Holds the plot weakly so registration alone does not keep a control alive; Scope decides
    /// which compound changes reach it.
    /// </summary>
    private readonly record struct PlotEntry(WeakReference<LazyPlotControl> Plot, ValrebexPlotScope Scope);

    private static readonly object Gate = new();
    private static readonly List<PlotEntry> Plots = [];
    /// <summary>
    /// Keys are trimmed (sample path, compound name) pairs, and the comparer collapses repeated
    /// notifications for one compound into a single entry.
    /// </summary>
    private static readonly HashSet<(string, string)> PendingCompoundScopes =
        new(CompoundScopeComparer.Instance);

    internal static void Register(LazyPlotControl plot, ValrebexPlotScope scope)
    {
        lock (Gate)
        {
            // Drops entries whose plot was collected, so the list does not grow when Unregister is
            // never called.
            PruneDeadEntries_NoLock();
            Plots.Add(new PlotEntry(new WeakReference<LazyPlotControl>(plot), scope));
        }
    }

    internal static void Unregister(LazyPlotControl plot)
    {
        lock (Gate)
        {
            // Walks backwards so RemoveAt does not shift unvisited entries, and removes every
            // entry for this plot as well as any whose target was collected.
            for (int i = Plots.Count - 1; i >= 0; i--)
            {
                if (!Plots[i].Plot.TryGetTarget(out var existing) || ReferenceEquals(existing, plot))
                {
                    Plots.RemoveAt(i);
                }
            }
        }
    }

    internal static void QueueCompoundScope(string sampleRelativePath, string compoundName)
    {
        if (string.IsNullOrWhiteSpace(sampleRelativePath) || string.IsNullOrWhiteSpace(compoundName))
        {
            return;
        }

        lock (Gate)
        {
            PendingCompoundScopes.Add((sampleRelativePath.Trim(), compoundName.Trim()));
        }
    }

    internal static void NotifyIntegrationChanged(Signal signal)
    {
        var compound = signal.Compound;
        var samplePath = compound?.Sample?.RelativeFilePath;
        var name = compound?.Analyte?.Name;
        // A signal without a compound, sample path or analyte name gives no key and is ignored.
        if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        lock (Gate)
        {
            PendingCompoundScopes.Add((samplePath.Trim(), name.Trim()));
        }
    }

    internal static bool TryProcessPendingInvalidations()
    {
        List<(string samplePath, string compoundName)> pending;
        lock (Gate)
        {
            if (PendingCompoundScopes.Count == 0)
            {
                return false;
            }

            // The set is copied and cleared under the lock, so pairs queued during processing wait
            // for the next call.
            pending = [.. PendingCompoundScopes];
            PendingCompoundScopes.Clear();
            PruneDeadEntries_NoLock();
        }

        bool changed = false;
        lock (Gate)
        {
            foreach (var (samplePath, compoundName) in pending)
            {
                InvalidateSignalCacheForCompound_NoLock(samplePath, compoundName);

                foreach (var entry in Plots)
                {
                    if (!entry.Plot.TryGetTarget(out var plot))
                    {
                        continue;
                    }

                    // The result becomes true only if at least one live plot in scope reports that
                    // it invalidated.
                    if (entry.Scope.MatchesCompound(samplePath, compoundName) &&
                        plot.TryInvalidatePlot())
                    {
                        changed = true;
                    }
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// Resets the result chromatogram and each non-deleted qualifier channel of the primary quant.
    /// Without a primary quant or qualifier list only the result signal is reset, and an unknown
    /// compound resets nothing.
    /// </summary>
    private static void InvalidateSignalCacheForCompound_NoLock(string samplePath, string compoundName)
    {
        var compound = BatchAccess.FindCompound(samplePath, compoundName);
        if (compound is null)
        {
            return;
        }

        InvalidateSignalCache(PlotData.FindResultChromatogramSignal(compound));
        foreach (var qualifier in BatchAccess.GetPrimaryQuant(compound)?.QualifierList?.Where(q => !q.IsDeleted)
                 ?? Array.Empty<Valrebex.Core.Models.Method.Qualifier>())
        {
            InvalidateSignalCache(compound.FindSignal(qualifier.Channel));
        }
    }

    private static void InvalidateSignalCache(Signal? signal)
    {
        if (signal is null)
        {
            return;
        }

        // A stored 0 counts as no cached value, so the next PlotRevision lookup recomputes the
        // revision from the signal's integrations.
        PlotSignalRevision.Touch(signal, 0);
    }

    private static void PruneDeadEntries_NoLock()
    {
        for (int i = Plots.Count - 1; i >= 0; i--)
        {
            if (!Plots[i].Plot.TryGetTarget(out _))
            {
                Plots.RemoveAt(i);
            }
        }
    }

    private sealed class CompoundScopeComparer : IEqualityComparer<(string, string)>
    {
        internal static CompoundScopeComparer Instance { get; } = new();

        /// <summary>
        /// Compound names match ignoring case, and paths go through PathHelper. The hash uses the
        /// normalized path so it follows the same path rules.
        /// </summary>
        public bool Equals((string, string) x, (string, string) y) =>
            PathHelper.PathsEqual(x.Item1, y.Item1) &&
            string.Equals(x.Item2, y.Item2, StringComparison.OrdinalIgnoreCase);

        public int GetHashCode((string, string) obj) =>
            HashCode.Combine(
                PathHelper.NormalizeRelativePath(obj.Item1)
                    .GetHashCode(StringComparison.OrdinalIgnoreCase),
                obj.Item2.GetHashCode(StringComparison.OrdinalIgnoreCase));
    }
}
