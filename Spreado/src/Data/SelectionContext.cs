using System.Runtime.CompilerServices;
using Valrebex.Core.MethodMatching;

namespace Spreado.Data;

/// <summary>
/// Holds the currently selected sample and analyte for the report template.
/// </summary>
internal static partial class SelectionContext
{
    // Report refreshes evaluate formulas on a background thread, so a selection
    // change on the UI thread (switching sample or analyte) can overwrite the
    // shared static fields mid-evaluation. Each refresh sets
    // BeginThreadOverride() and reads the ThreadStatic copy through the same
    // properties; ordinary requests keep reading the shared UI context and are
    // untouched. ThreadStatics are per-thread, so overlapping refreshes on
    // different threads cannot share one snapshot.
    [ThreadStatic] private static bool _threadOverrideActive;
    /// <summary>
    /// Each copy is meaningful only while _threadOverrideActive is set on the same thread.
    /// </summary>
    [ThreadStatic] private static string? _threadSamplePath;
    [ThreadStatic] private static string? _threadCompoundName;
    [ThreadStatic] private static string? _threadSmpKey;

    private sealed class ThreadOverrideScope : IDisposable
    {
        public void Dispose()
        {
            // Clearing the flag routes this thread back to the shared fields; the copies are
            // nulled so the next override cannot see stale values.
            _threadOverrideActive = false;
            _threadSamplePath = null;
            _threadCompoundName = null;
            _threadSmpKey = null;
        }
    }

    private static string? _samplePath;
    private static string? _compoundName;
    private static string? _smpKey;

    /// <summary>Relative path of the current sample.</summary>
    public static string? CurrentSampleRelativePath
    {
        // Writes follow the same routing, so a refresh that changes the selection alters only its
        // own thread's copy.
        get => _threadOverrideActive ? _threadSamplePath : _samplePath;
        set
        {
            if (_threadOverrideActive)
                _threadSamplePath = value;
            else
                _samplePath = value;
        }
    }

    /// <summary>Analyte name within the current sample.</summary>
    public static string? CurrentCompoundName
    {
        get => _threadOverrideActive ? _threadCompoundName : _compoundName;
        set
        {
            if (_threadOverrideActive)
                _threadCompoundName = value;
            else
                _compoundName = value;
        }
    }

    /// <summary>Current sample key (SMP key).</summary>
    public static string? CurrentSmpKey
    {
        get => _threadOverrideActive ? _threadSmpKey : _smpKey;
        set
        {
            if (_threadOverrideActive)
                _threadSmpKey = value;
            else
                _smpKey = value;
        }
    }

    /// <summary>
    /// Workbook file name (no path) of the report template.
    /// </summary>
    public static string? TemplateFileName { get; set; }

    /// <summary>
    /// Copies the active selection into this thread's override and routes all
    /// selection reads on this thread through it until the returned scope is
    /// disposed.
    /// </summary>
    public static IDisposable BeginThreadOverride()
    {
        // The three copies are taken before the flag is set, so no read on this thread can see a
        // half-filled override.
        _threadSamplePath = _samplePath;
        _threadCompoundName = _compoundName;
        _threadSmpKey = _smpKey;
        _threadOverrideActive = true;
        // Disposing the scope ends the override even when overrides were nested, because the flag
        // is a single bool and not a count.
        return new ThreadOverrideScope();
    }

    /// <summary>
    /// Resolves a sample path, substituting the active sample when the value is
    /// empty or the well-known <c>Q.CurrentSample</c> macro.
    /// </summary>
    public static string? ResolveSamplePath(string? path)
    {
        // Empty or whitespace input means "use the active sample", unlike
        // ResolveSamplePathFromArray, which returns null.
        if (string.IsNullOrWhiteSpace(path))
            return CurrentSampleRelativePath;

        var trimmed = path.Trim();
        if (IsCurrentSampleName(trimmed))
            return CurrentSampleRelativePath;

        return trimmed;
    }

    /// <summary>
    /// Resolves an analyte name, substituting the active analyte when the value
    /// is empty or the <c>Q.CurrentCompound</c> macro. Returns null when the
    /// normalized name is empty.
    /// </summary>
    public static string? ResolveCompoundName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return CurrentCompoundName;

        var trimmed = name.Trim();
        if (IsCurrentCompoundName(trimmed))
            return CurrentCompoundName;

        var normalized = AnalyteMatching.NormalizeAnalyteName(trimmed);
        // A name that normalizes to nothing yields null and not the active analyte.
        return normalized.Length == 0 ? null : normalized;
    }

    /// <summary>
    /// Array entries that are blank stay null, so empty cells in a range are not silently replaced
    /// by the active sample.
    /// </summary>
    public static string? ResolveSamplePathFromArray(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        var trimmed = path.Trim();
        if (IsCurrentSampleName(trimmed))
            return CurrentSampleRelativePath;

        return trimmed;
    }

    public static string? ResolveCompoundNameFromArray(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        var trimmed = name.Trim();
        if (IsCurrentCompoundName(trimmed))
            return CurrentCompoundName;

        var normalized = AnalyteMatching.NormalizeAnalyteName(trimmed);
        return normalized.Length == 0 ? null : normalized;
    }

    public static string? ResolveSmpKey(string? key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return CurrentSmpKey;

        var trimmed = key.Trim();
        if (IsCurrentSmpKeyName(trimmed))
            return CurrentSmpKey;

        return trimmed;
    }

    public static string? ResolveSmpKeyFromArray(string? key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return null;

        var trimmed = key.Trim();
        if (IsCurrentSmpKeyName(trimmed))
            return CurrentSmpKey;

        return trimmed;
    }

    /// <summary>
    /// Macro names match case-insensitively after trimming, so " q.currentsample " resolves too.
    /// </summary>
    private static bool IsCurrentSampleName(string value) =>
        string.Equals(value, "Q.CurrentSample", StringComparison.OrdinalIgnoreCase);

    private static bool IsCurrentCompoundName(string value) =>
        string.Equals(value, "Q.CurrentCompound", StringComparison.OrdinalIgnoreCase);

    private static bool IsCurrentSmpKeyName(string value) =>
        string.Equals(value, "Q.CurrentSmpKey", StringComparison.OrdinalIgnoreCase);
}
