/*
 * Serves one fixed set of grid metrics under the single layout name "Default". Lookups hit a
 * static table and return the caller's fallback for any unknown key. Switching layout does
 * nothing, and no string values exist.
 */
using System.Collections.Frozen;

namespace Fast;

/// <summary>
/// Fixed fallback metrics - column width, row heights, cell padding and font sizes - used when
/// no layout set is loaded.
/// </summary>
public sealed class DefaultLayoutProvider : ILayoutProvider
{
    public IReadOnlyList<string> LayoutNames { get; } = new[] { "Default" };

    public string CurrentLayout => "Default";

    public void SetLayout(string name) { }

    /// <summary>
    /// Keys match exactly and case-sensitively, so "fontsize" misses and the fallback comes back
    /// instead.
    /// </summary>
    public double GetDouble(string key, double fallback) =>
        Values.TryGetValue(key, out var v) ? v : fallback;

    public string? GetString(string key) => null;

    /// <summary>
    /// Empty accessors drop every handler, which fits a layout that never changes.
    /// </summary>
    public event Action? LayoutChanged { add { } remove { } }

    private static readonly FrozenDictionary<string, double> Values =
        new Dictionary<string, double>
        {
            ["DefaultColumnWidth"] = 108,
            ["DefaultRowHeight"]   = 26,
            ["HeaderRowHeight"]    = 28,
            ["RowHeaderWidth"]     = 52,
            ["CellPaddingX"]       = 6,
            ["CellPaddingY"]       = 3,
            ["FontSize"]           = 13,
            ["HeaderFontSize"]     = 12.5,
            ["MinRowHeight"]       = 20,
        }.ToFrozenDictionary();
}
