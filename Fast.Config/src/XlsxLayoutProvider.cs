/*
 * Reads named layouts from the first sheet of an xlsx workbook once, at construction, as raw
 * strings per layout and key, then lets callers switch the active layout and read its values.
 * Blank cells are left out of the table, so they read as missing. GetDouble parses lazily and
 * caches each result per layout, while GetString returns the raw text.
 */
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Fast.Config;

/// <summary>
/// Builds its layout table from an .xlsx workbook. Row 1 of the first sheet lists layout names in column 2 onwards;
/// rows 2..N hold metric keys in column 1. Values are raw strings — callers parse them as doubles or read them
/// as strings.
/// </summary>
public sealed class XlsxLayoutProvider : ILayoutProvider
{
    private readonly Dictionary<string, Dictionary<string, string>> _layouts;
    private readonly List<string> _names;
    private string _current;

    public event Action? LayoutChanged;

    /// <summary>
    /// A null entry records a missing or unparsable value, so it is not parsed again; entries stay
    /// valid because the table never changes after construction.
    /// </summary>
    private readonly Dictionary<(string Layout, string Key), double?> _doubleCache = new();

    public XlsxLayoutProvider(string xlsxPath, string? initialLayout = null)
    {
        using var wb = XlsxConfigBase.OpenWorkbook(xlsxPath);
        var sheet = wb.Worksheets.First();
        _names = XlsxConfigBase.ReadProfileNames(sheet);
        _layouts = XlsxConfigBase.ReadTable(sheet, c =>
        {
            var value = c.GetString();
            return string.IsNullOrEmpty(value) ? null : value;
        });

        if (_names.Count == 0)
            throw new InvalidOperationException($"No layouts found in '{xlsxPath}'.");
        _current = FastDefaults.Resolve(initialLayout, _names, "Compact");
    }

    public IReadOnlyList<string> LayoutNames => _names;
    public string CurrentLayout => _current;

    public void SetLayout(string name)
    {
        var actual = _names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        // An unknown name or the current one does nothing and raises no event. A match keeps the
        // header's own casing.
        if (actual is null || actual == _current) return;
        _current = actual;
        LayoutChanged?.Invoke();
    }

    public double GetDouble(string key, double fallback)
    {
        if (!_doubleCache.TryGetValue((_current, key), out var cached))
        {
            // Invariant culture means "1.5" parses the same on any machine, while "1,5" fails and
            // yields the fallback.
            cached = _layouts.TryGetValue(_current, out var layout) && layout.TryGetValue(key, out var raw)
                     && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var val)
                ? val : null;
            _doubleCache[(_current, key)] = cached;
        }
        return cached ?? fallback;
    }

    public string? GetString(string key)
        => _layouts.TryGetValue(_current, out var layout) && layout.TryGetValue(key, out var raw) ? raw : null;
}
