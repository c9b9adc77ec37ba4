/*
 * Keeps per-sample handles and derived data in process-wide concurrent dictionaries keyed by
 * normalized path, so repeated callers share one opened SampleIndex and catalog. GetSample
 * validates the sample, then opens it once through a Lazy with ExecutionAndPublication. A failed
 * or empty open is evicted so a later call can retry. Transition lists follow the same
 * lazy-and-evict pattern with a caller-supplied factory. Total signals are a plain store and
 * lookup, and Prefetch warms the sample cache in parallel while ignoring failures.
 */
using System.Collections.Concurrent;
using GalriRel;
using Valrebex.Shared.Core.Exceptions;
using Valrebex.Shared.Core.Types;

namespace AgilentMHData;

/// <summary>
/// Caches GalriRel.dll handles per sample so they are not rebuilt in
/// every call site. Each sample's SampleIndex and MRM series catalogue are
/// opened and built on first request and shared afterwards; transition lists
/// and total signal traces are cached by normalized sample path as well.
/// </summary>
internal static class AgilentIndexedDataCache
{
    /// <summary>
    /// Pairs the opened index with the catalog built from it, so both are published together or not
    /// at all.
    /// </summary>
    private sealed class OpenedSample
    {
        public OpenedSample(SampleIndex access, AgilentMrmSeriesCatalog catalog)
        {
            Access = access;
            Catalog = catalog;
        }

        internal SampleIndex Access { get; }

        internal AgilentMrmSeriesCatalog Catalog { get; }
    }

    /// <summary>
    /// Wrapping in Lazy means Open runs at most once per stored entry; if GetOrAdd races and
    /// creates extra Lazy instances, only the stored one is ever evaluated.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Lazy<OpenedSample>> Samples =
        new(StringComparer.OrdinalIgnoreCase);

    private static readonly ConcurrentDictionary<string, Lazy<IReadOnlyList<AgilentMrmTransition>>> Transitions =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// No Lazy here; CacheTotalSignal overwrites, so the last writer wins.
    /// </summary>
    private static readonly ConcurrentDictionary<TotalSignalKey, SignalPoints> TotalSignals = new();

    internal static string NormalizePath(string dataFilePath)
    {
        // Blank input comes back unchanged rather than throwing from GetFullPath.
        if (string.IsNullOrWhiteSpace(dataFilePath)) return dataFilePath;
        return Path.GetFullPath(dataFilePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// GetDataAccess and GetIndexedDataAccess return the same cached SampleIndex.
    /// </summary>
    internal static SampleIndex GetDataAccess(string dataFilePath) => GetSample(dataFilePath).Access;

    internal static SampleIndex GetIndexedDataAccess(string dataFilePath) => GetSample(dataFilePath).Access;

    internal static AgilentMrmSeriesCatalog GetSeriesCatalog(string dataFilePath) => GetSample(dataFilePath).Catalog;

    internal static void Prefetch(IReadOnlyList<string> filePaths, int maxDegreeOfParallelism = 0)
    {
        if (filePaths is null || filePaths.Count == 0) return;

        // Paths are deduplicated after normalization and case-insensitively, so "x.d" and "X.D\"
        // warm one sample.
        var distinct = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var normalized = new List<string>(filePaths.Count);
        foreach (var path in filePaths)
        {
            if (string.IsNullOrWhiteSpace(path)) continue;
            var full = NormalizePath(path);
            if (distinct.Add(full)) normalized.Add(full);
        }

        if (normalized.Count == 0) return;

        // A single path runs inline without Parallel.ForEach.
        if (normalized.Count == 1)
        {
            TryPrefetch(normalized[0]);
            return;
        }

        // Default is ProcessorCount-1, clamped to 2..8: 4 cores give 3, 1 core gives 2, 16 cores
        // give 8.
        var parallelism = maxDegreeOfParallelism > 0
            ? maxDegreeOfParallelism
            : Math.Min(8, Math.Max(2, Environment.ProcessorCount - 1));

        Parallel.ForEach(
            normalized,
            new ParallelOptions { MaxDegreeOfParallelism = parallelism },
            TryPrefetch);
    }

    /// <summary>
    /// Samples without indexed data are skipped instead of letting GetSample throw, and all
    /// exceptions are swallowed so one bad sample does not abort the parallel loop.
    /// </summary>
    private static void TryPrefetch(string path)
    {
        try
        {
            if (!IndexedDataConverter.HasIndexedDataForSample(path))
                return;

            GetSample(path);
        }
        catch
        {
        }
    }

    private static OpenedSample GetSample(string dataFilePath)
    {
        var path = NormalizePath(dataFilePath);

        // Validation and the indexed-data check run on every call, including cache hits, before
        // the dictionary lookup.
        IndexedDataConverter.EnsureMsScanBinValid(path);
        if (!IndexedDataConverter.HasIndexedDataForSample(path))
            throw new MissingIndexedDataException(path);

        var lazy = Samples.GetOrAdd(path, p => new Lazy<OpenedSample>(() => Open(p), LazyThreadSafetyMode.ExecutionAndPublication));

        OpenedSample sample;
        try
        {
            sample = lazy.Value;
        }
        catch
        {
            // Lazy in this mode caches a thrown exception, so the entry is removed or the path
            // would fail forever. The key-value overload removes it only if it still holds this
            // same Lazy, leaving a newer entry from another thread in place.
            Samples.TryRemove(new KeyValuePair<string, Lazy<OpenedSample>>(path, lazy));
            throw;
        }

        // Open returns null when SampleIndex.TryOpen fails; that result is evicted and reported as
        // missing data.
        if (sample is null)
        {
            Samples.TryRemove(new KeyValuePair<string, Lazy<OpenedSample>>(path, lazy));
            throw new MissingIndexedDataException(path);
        }
        return sample;
    }

    internal static IReadOnlyList<AgilentMrmTransition> GetTransitions(
        string dataFilePath,
        Func<string, IReadOnlyList<AgilentMrmTransition>> factory)
    {
        var key = NormalizePath(dataFilePath);
        var lazy = Transitions.GetOrAdd(
            key,
            static (k, f) => new Lazy<IReadOnlyList<AgilentMrmTransition>>(
                () => f(k) ?? Array.Empty<AgilentMrmTransition>(),
                LazyThreadSafetyMode.ExecutionAndPublication),
            factory);
        try
        {
            return lazy.Value;
        }
        catch
        {
            // Same eviction as GetSample: a failing factory is retried on the next call rather
            // than rethrowing a cached exception.
            Transitions.TryRemove(new KeyValuePair<string, Lazy<IReadOnlyList<AgilentMrmTransition>>>(key, lazy));
            throw;
        }
    }

    internal static bool TryGetCachedTotalSignal(
        string dataFilePath,
        AgilentAcquisitionMode mode,
        bool restrictToFileKind,
        out SignalPoints points)
    {
        // The key also holds the mode and the flag, so the same path with a different mode or flag
        // has its own entry.
        var key = new TotalSignalKey(NormalizePath(dataFilePath), mode, restrictToFileKind);
        return TotalSignals.TryGetValue(key, out points);
    }

    internal static SignalPoints CacheTotalSignal(
        string dataFilePath,
        AgilentAcquisitionMode mode,
        bool restrictToFileKind,
        SignalPoints points)
    {
        var key = new TotalSignalKey(NormalizePath(dataFilePath), mode, restrictToFileKind);
        // Replaces any existing entry and returns the same points so callers can cache and use
        // them in one expression.
        TotalSignals[key] = points;
        return points;
    }

    /// <summary>
    /// The third component holds the restrictToFileKind argument.
    /// </summary>
    private readonly record struct TotalSignalKey(string Path, AgilentAcquisitionMode Mode, bool UseMrmWildcard);

    private static OpenedSample? Open(string path)
    {
        var access = SampleIndex.TryOpen(path);
        if (access is null) return null;
        // The catalog is built from the opened index before the pair is published.
        var catalog = AgilentMrmSeriesCatalog.Build(access);
        return new OpenedSample(access, catalog);
    }
}
