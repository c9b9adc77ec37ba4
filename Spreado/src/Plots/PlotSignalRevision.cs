/*
 * Stores an explicit revision per signal in a weak table, so entries vanish with their signals.
 * Touch creates or overwrites an entry, and Get returns 0 for a null or unknown signal.
 */
using System.Runtime.CompilerServices;
using Valrebex.Core.Models.Run;

namespace Spreado.Plots;

internal static class PlotSignalRevision
{
    private sealed class RevisionEntry
    {
        public long Ticks;
    }

    private static readonly ConditionalWeakTable<Signal, RevisionEntry> Entries = new();

    internal static void Touch(Signal signal, long ticks)
    {
        Entries.GetOrCreateValue(signal).Ticks = ticks;
    }

    internal static long Get(Signal signal)
    {
        if (signal is null)
        {
            return 0;
        }

        return Entries.TryGetValue(signal, out var entry) ? entry.Ticks : 0;
    }
}
