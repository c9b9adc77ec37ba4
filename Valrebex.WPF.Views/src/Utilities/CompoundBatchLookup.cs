/*
 * Builds two case-insensitive indexes keyed by sample relative file path plus analyte name, using
 * CompoundRowKeyComparer. CompoundBatchLookup maps each key to a compound from a sequence and
 * skips deleted compounds. CompoundGridRowIndexLookup maps each key to a position in a list of
 * grid records, and also maps analyte name alone to a position. Both skip items whose sample path
 * or analyte name is null or blank, and both keep the first item seen for a key.
 */
using System;
using System.Collections.Generic;
using Valrebex.Core;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Maps (sample, analyte) keys to compounds in a batch with minimal re-scans.</summary>
internal sealed class CompoundBatchLookup(IEnumerable<Compound> compounds)
{
    /// <summary>
    /// Filled once from the constructor argument. The sequence is enumerated only here, so a later
    /// change to a compound's sample or analyte does not re-key the entry.
    /// </summary>
    private readonly Dictionary<CompoundRowKey, Compound> _byRowKey = BuildIndex(compounds);

    private static Dictionary<CompoundRowKey, Compound> BuildIndex(IEnumerable<Compound> compounds)
    {
        var lookup = new Dictionary<CompoundRowKey, Compound>(CompoundRowKeyComparer.Instance);

        foreach (var compound in compounds)
        {
            if (compound.IsDeleted)
            {
                continue;
            }

            var sample = compound.Sample?.RelativeFilePath;
            var analyte = compound.Analyte?.Name;
            if (string.IsNullOrWhiteSpace(sample) || string.IsNullOrWhiteSpace(analyte))
            {
                continue;
            }

            // TryAdd keeps the earlier entry. For example, paths "A.d" and "a.d" with the same
            // analyte collide under the comparer, and the second compound is dropped.
            lookup.TryAdd(new CompoundRowKey(sample, analyte), compound);
        }

        return lookup;
    }

    /// <summary>
    /// Returns null when no non-deleted compound with a non-blank key was indexed under this pair.
    /// </summary>
    public Compound Find(string sampleRelativeFilePath, string analyteName) =>
        _byRowKey.TryGetValue(new CompoundRowKey(sampleRelativeFilePath, analyteName), out var compound)
            ? compound
            : null;
}

/// <summary>Indexes compound-bearing grid record positions for fast follow and reload resolution.</summary>
internal sealed class CompoundGridRowIndexLookup
{
    private readonly Dictionary<CompoundRowKey, int> _byRowKey;
    private readonly Dictionary<string, int> _byAnalyteName;

    public CompoundGridRowIndexLookup(System.Collections.Generic.IList<object> records)
    {
        // Count is read once and serves as both the initial capacity and the loop bound.
        var capacity = records.Count;
        _byRowKey = new Dictionary<CompoundRowKey, int>(capacity, CompoundRowKeyComparer.Instance);
        _byAnalyteName = new Dictionary<string, int>(capacity, StringComparer.OrdinalIgnoreCase);

        for (var index = 0; index < capacity; index++)
        {
            // A record without a compound is skipped, but it still occupies its position, so the
            // stored values stay indexes into the original records list.
            var compound = ResultGridRecordCompounds.TryGetCompound(records[index]);
            if (compound == null)
            {
                continue;
            }

            var sample = compound.Sample?.RelativeFilePath;
            var analyte = compound.Analyte?.Name;
            if (string.IsNullOrWhiteSpace(sample) || string.IsNullOrWhiteSpace(analyte))
            {
                continue;
            }

            var key = new CompoundRowKey(sample, analyte);
            _byRowKey.TryAdd(key, index);
            // The analyte-only index keeps the first record across all samples. For example,
            // analyte "X" at records 3 and 7 maps to 3.
            _byAnalyteName.TryAdd(analyte, index);
        }
    }

    /// <summary>
    /// Returns -1 when no record carries this sample and analyte pair.
    /// </summary>
    public int FindRecordIndex(string sampleRelativeFilePath, string analyteName) =>
        _byRowKey.TryGetValue(new CompoundRowKey(sampleRelativeFilePath, analyteName), out var index)
            ? index
            : -1;

    public int FindRecordIndexByAnalyteName(string analyteName) =>
        _byAnalyteName.TryGetValue(analyteName, out var index)
            ? index
            : -1;
}
