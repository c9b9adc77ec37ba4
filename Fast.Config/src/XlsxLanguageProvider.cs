using System.Collections.Frozen;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Immutable;
using ClosedXML.Excel;

namespace Fast.Config;

/// <summary>
/// Builds its string table from an .xlsx workbook. Row 1 of the first sheet lists language names in column 2 onwards
/// (so the user can add or remove languages without touching code); rows 2..N hold translation keys in column 1.
/// </summary>
public sealed class XlsxLanguageProvider : ILanguageProvider
{
    private readonly string _xlsxPath;
    /// <summary>
    /// Assigned by LoadFromWorkbook, which the constructor always calls first.
    /// </summary>
    private FrozenDictionary<string, FrozenDictionary<string, LocalizedText>> _languages = null!;
    private List<string> _codes;
    private string _current = "";

    public event Action? LanguageChanged;

    public XlsxLanguageProvider(string xlsxPath, string? initialLanguage = null)
    {
        _xlsxPath = xlsxPath;
        // Throws if the file can't be opened or has no language columns, so a constructed provider
        // always has at least one code.
        LoadFromWorkbook();
        _current = FastDefaults.Resolve(initialLanguage, _codes, FastDefaults.LanguageCandidates);
    }

    /// <summary>
    /// Re-reads the xlsx file in place, keeping the currently selected language when that language still exists —
    /// otherwise falls back the same way the constructor does. Raises <see cref="LanguageChanged"/> only when the
    /// available language list or the active language actually changes, so an unchanged file costs nothing downstream.
    /// </summary>
    public void Reload()
    {
        var oldCodes = _codes;
        var oldCurrent = _current;

        LoadFromWorkbook();
        // Resolving against the previous choice keeps that choice when it survives the reload.
        _current = FastDefaults.Resolve(oldCurrent, _codes, FastDefaults.LanguageCandidates);
        // Both lists come from dictionary keys and hold no duplicates, so equal counts plus an
        // empty one-way difference mean the same set. Order-only changes and case-only renames
        // count as unchanged, and edited translations alone never raise the event.
        if (oldCodes.Count != _codes.Count || oldCodes.Except(_codes, StringComparer.OrdinalIgnoreCase).Any() ||
            !string.Equals(oldCurrent, _current, StringComparison.OrdinalIgnoreCase))
        {
            LanguageChanged?.Invoke();
        }
    }

    private void LoadFromWorkbook()
    {
        using var wb = XlsxConfigBase.OpenWorkbook(_xlsxPath);
        var sheet = wb.Worksheets.First();

        _languages = ReadLocalizedTable(sheet);
        // The order follows the frozen dictionary's enumeration, which is not guaranteed to match
        // column order.
        _codes = [.. _languages.Keys];

        if (_codes.Count == 0)
            throw new InvalidOperationException($"No languages found in '{_xlsxPath}'.");
    }

    public IReadOnlyList<string> LanguageCodes => _codes;
    public string CurrentLanguage => _current;

    public void SetLanguage(string code)
    {
        var actual = _codes.FirstOrDefault(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
        // The stored spelling is kept, so "EN" selects "en". An unknown code, or the current one
        // again, raises nothing.
        if (actual is null || actual == _current) return;
        _current = actual;
        LanguageChanged?.Invoke();
    }

    public string Translate(string key, LocalizedField field = LocalizedField.Title)
    {
        // A missing language or key yields the key itself, so untranslated entries show their key.
        if (!_languages.TryGetValue(_current, out var lang) || !lang.TryGetValue(key, out var text))
            return key;
        return field switch
        {
            LocalizedField.ShortTitle => string.IsNullOrEmpty(text.ShortTitle) ? text.Title : text.ShortTitle,
            LocalizedField.Tooltip => string.IsNullOrEmpty(text.Tooltip) ? text.Title : text.Tooltip,
            _ => text.Title,
        };
    }

    public bool TryGetText(string key, out LocalizedText text)
    {
        if (_languages.TryGetValue(_current, out var lang) && lang.TryGetValue(key, out text))
            return true;
        // Every field falls back to the key, matching what Translate returns for a miss.
        text = new LocalizedText(key, key, key);
        return false;
    }

    // ── xlsx parsing ─────────────────────────────────────────────────────────

    /// <summary>
    /// Columns are named "&lt;code&gt;" for the title and optionally "&lt;code&gt;.shorttitle" / "&lt;code&gt;.tooltip"
    /// for the extra fields. Row keys remain flat; only the column header encodes the field.
    /// </summary>
    private static FrozenDictionary<string, FrozenDictionary<string, LocalizedText>> ReadLocalizedTable(IXLWorksheet sheet)
    {
        var langColumns = ReadLanguageColumns(sheet);   // [(code, field, col)]

        var tempTable = new Dictionary<string, Dictionary<string, LocalizedText>>(StringComparer.OrdinalIgnoreCase);
        foreach (var (code, _, _) in langColumns)
        {
            // The title, short-title and tooltip columns for one code share a single map.
            if (!tempTable.ContainsKey(code))
                tempTable[code] = new Dictionary<string, LocalizedText>(StringComparer.OrdinalIgnoreCase);
        }

        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (var row = 2; row <= lastRow; row++)
        {
            var key = sheet.Cell(row, 1).GetString().Trim();
            if (string.IsNullOrEmpty(key)) continue;

            foreach (var col in langColumns)
            {
                // Values are not trimmed, so whitespace-only cells are stored as typed.
                var val = sheet.Cell(row, col.col).GetString();
                if (string.IsNullOrEmpty(val)) continue;

                var langMap = tempTable[col.code];
                // A key's fields merge across that language's columns, so the order of the columns
                // doesn't matter.
                if (!langMap.TryGetValue(key, out var existing))
                    existing = new LocalizedText(key, key, key) with { ShortTitle = "", Tooltip = "" };
                langMap[key] = col.field switch
                {
                    LocalizedField.ShortTitle => existing with { ShortTitle = val },
                    LocalizedField.Tooltip => existing with { Tooltip = val },
                    _ => existing with { Title = val },
                };
            }
        }

        // Freeze to immutable dictionaries for thread-safe concurrent reads
        return tempTable.ToFrozenDictionary(
            kv => kv.Key,
            kv => kv.Value.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase);
    }

    private static List<(string code, LocalizedField field, int col)> ReadLanguageColumns(IXLWorksheet sheet)
    {
        var result = new List<(string, LocalizedField, int)>();
        var last = sheet.LastColumnUsed()?.ColumnNumber() ?? 1;
        for (var col = 2; col <= last; col++)
        {
            var header = sheet.Cell(1, col).GetString().Trim();
            if (string.IsNullOrEmpty(header)) continue;

            if (header.Contains('.'))
            {
                // The split is at the last dot, so "zh.Hans.tooltip" gives code "zh.Hans". An
                // unrecognised suffix still splits: "zh.Hans" alone becomes code "zh" with the
                // title field.
                var dot = header.LastIndexOf('.');
                var code = header[..dot].Trim();
                // Suffixes match in any case, so "de.Tip" is a tooltip column.
                var suffix = header[(dot + 1)..].Trim().ToLowerInvariant();
                var field = suffix switch
                {
                    "shorttitle" or "short" => LocalizedField.ShortTitle,
                    "tooltip" or "tip" => LocalizedField.Tooltip,
                    _ => LocalizedField.Title
                };
                result.Add((code, field, col));
            }
            else
            {
                // A plain column header is the language code and holds the title.
                result.Add((header, LocalizedField.Title, col));
            }
        }
        return result;
    }

}
