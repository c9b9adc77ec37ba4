using System;
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Identity for a per-sample compound row: sample file plus analyte name.</summary>
internal readonly record struct CompoundRowKey(string SampleRelativeFilePath, string AnalyteName);

/// <summary>Case-insensitive ordinal equality for <see cref="CompoundRowKey" />.</summary>
internal sealed class CompoundRowKeyComparer : IEqualityComparer<CompoundRowKey>
{
    /// <summary>
    /// Stateless, so one shared instance serves every dictionary.
    /// </summary>
    public static CompoundRowKeyComparer Instance { get; } = new();

    public bool Equals(CompoundRowKey x, CompoundRowKey y) =>
        StringComparer.OrdinalIgnoreCase.Equals(x.SampleRelativeFilePath, y.SampleRelativeFilePath) &&
        StringComparer.OrdinalIgnoreCase.Equals(x.AnalyteName, y.AnalyteName);

    /// <summary>
    /// Hashes through the same case-insensitive comparer as Equals, so keys differing only in case
    /// land in the same bucket.
    /// </summary>
    public int GetHashCode(CompoundRowKey obj) => HashCode.Combine(
        StringComparer.OrdinalIgnoreCase.GetHashCode(obj.SampleRelativeFilePath),
        StringComparer.OrdinalIgnoreCase.GetHashCode(obj.AnalyteName));
}
