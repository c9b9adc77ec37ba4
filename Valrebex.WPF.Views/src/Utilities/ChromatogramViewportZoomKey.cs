namespace Valrebex.WPF.Views.Utilities;

using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;

/// <summary>
/// Builds the saved Fast.Chart viewport keys for chromatogram plots: a fixed plot key and a key
/// per signal shape.
/// </summary>
/// <remarks>
/// <see cref="Signal"/> is a class, so it cannot join a record as-is; it is reduced to a shape key
/// (a hash of its Y values) cached per instance.
/// </remarks>
internal static class ChromatogramViewportZoomKey
{
    /// <summary>
    /// Shared by every chromatogram plot, so they all map to one saved viewport.
    /// </summary>
    internal const string PlotKey = "Chromatogram";

    internal static string PlotKeyFactory(object _) => PlotKey;

    /// <summary>
    /// Binds <see cref="FromSignal"/> to a resolver that extracts the signal from the plot record.
    /// </summary>
    internal static Func<object, string> ForSignal(Func<object, Signal?> resolveSignal) =>
        record => FromSignal(resolveSignal(record));

    /// <summary>
    /// Returns null for a missing signal or one with no points, meaning no shape key can be made.
    /// </summary>
    internal static string? FromSignal(Signal? signal)
    {
        if (signal is null)
            return null;

        var points = signal.SignalPoints;
        if (points is null || points.PointCount <= 0)
            return null;

        // A cached key is reused only while the point count is unchanged; Y values edited in place
        // with the same count keep the old key.
        if (Cache.TryGetValue(signal, out var cached) && cached.PointCount == points.PointCount)
            return cached.Key;

        // Only the Y values are hashed, and through their raw bits, so -0.0 and 0.0 or different
        // NaN payloads give different keys; two signals with equal Ys share a key.
        var hash = new HashCode();
        for (var i = 0; i < points.PointCount; i++)
            hash.Add(BitConverter.DoubleToInt64Bits(points.Ys[i]));

        // Prefix, unit separator, then the hash as eight hex digits, e.g. a hash of 255 gives
        // "chrom\x1F000000FF".
        var key = $"chrom\x1F{hash.ToHashCode():X8}";

        // Remove before Add because ConditionalWeakTable.Add throws when the key is already
        // present.
        Cache.Remove(signal);
        Cache.Add(signal, new CacheEntry(points.PointCount, key));
        return key;
    }

    /// <summary>
    /// Weak keys let a Signal be collected along with its cache entry.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Signal, CacheEntry> Cache = new();

    private sealed record CacheEntry(int PointCount, string Key);
}
