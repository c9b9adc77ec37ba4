using System.Collections.Frozen;
using System.Linq;
using ClosedXML.Excel;

namespace Fast.Config;

/// <summary>
/// Builds its theme table from an .xlsx workbook. Row 1 of the first sheet lists theme names in column 2 onwards;
/// rows 2..N hold color keys in column 1. A cell's value can be encoded either as "#AARRGGBB" (FastColor) text
/// or as a plain Excel background-fill color.
/// </summary>
public sealed class XlsxThemeProvider : IThemeProvider
{
    private readonly FrozenDictionary<string, FrozenDictionary<string, FastColor>> _themes;
    private readonly List<string> _names;
    private string _current;

    public event Action? ThemeChanged;

    public XlsxThemeProvider(string xlsxPath, string? initialTheme = null)
    {
        using var wb = XlsxConfigBase.OpenWorkbook(xlsxPath);
        var sheet = wb.Worksheets.First();
        _names = XlsxConfigBase.ReadProfileNames(sheet);

        // ReadFillColor returns null for cells with neither hex text nor a fill, so those cells
        // never become keys.
        var raw = XlsxConfigBase.ReadTable(sheet, XlsxConfigBase.ReadFillColor);
        _themes = raw.ToFrozenDictionary(
            kv => kv.Key,
            kv => kv.Value.Where(e => e.Value.HasValue).ToFrozenDictionary(e => e.Key, e => e.Value!.Value, StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase);

        if (_names.Count == 0)
            throw new InvalidOperationException($"No themes found in '{xlsxPath}'.");
        _current = FastDefaults.Resolve(initialTheme, _names, "Light");
    }

    public IReadOnlyList<string> ThemeNames => _names;

    public string CurrentTheme => _current;

    public void SetTheme(string name)
    {
        var actual = _names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        // Plain equality is enough here, because both sides hold the spelling stored in _names.
        if (actual is null || actual == _current) return;
        _current = actual;
        ThemeChanged?.Invoke();
    }

    public bool TryGetColor(string key, out FastColor color)
    {
        if (_themes.TryGetValue(_current, out var theme) && theme.TryGetValue(key, out color))
            return true;
        // A miss in the current theme does not fall back to any other theme.
        color = default;
        return false;
    }

    /// <summary>Colour lookup against a specific theme rather than the active one.</summary>
    public bool TryGetColor(string themeName, string key, out FastColor color)
    {
        // themeName matches case-insensitively. An unknown theme returns false, the same as a
        // missing key.
        if (_themes.TryGetValue(themeName, out var theme) && theme.TryGetValue(key, out color))
            return true;
        color = default;
        return false;
    }
}
