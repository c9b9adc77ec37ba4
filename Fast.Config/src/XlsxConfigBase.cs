using System.IO;
using ClosedXML.Excel;

namespace Fast.Config;

/// <summary>
/// Shared base for the languages and themes xlsx providers — both open their workbook as shared-read and parse the
/// same "profile names live in column 2 onward, rows below key each translation" shape, so that reading lives here
/// instead of being duplicated in each provider.
/// </summary>
internal static class XlsxConfigBase
{
    /// <summary>Opens the workbook for read-only use, leaving the file itself open for concurrent writes.</summary>
    public static XLWorkbook OpenWorkbook(string xlsxPath)
    {
        // The stream is disposed when this method returns, so the workbook has to have read
        // everything it needs during construction.
        using var stream = OpenReadStream(xlsxPath);
        return new XLWorkbook(stream);
    }

    /// <summary>
    /// Like <see cref="OpenWorkbook"/>, but owns its own in-memory copy so it never holds the file open — use this
    /// when the caller may need to write back to the same file afterwards, which a workbook backed by the
    /// original <see cref="FileStream"/> directly would lock for its whole lifetime.
    /// </summary>
    public static XLWorkbook OpenWorkbookForEdit(string xlsxPath)
    {
        using var stream = OpenReadStream(xlsxPath);
        // Not disposed here: the returned workbook is built on it, and being in memory it holds no
        // file handle.
        var memory = new MemoryStream();
        stream.CopyTo(memory);
        // CopyTo leaves the position at the end; without the rewind the workbook would start
        // reading past the last byte.
        memory.Position = 0;
        return new XLWorkbook(memory);
    }

    /// <summary>
    /// Opens the underlying file for read-only access that doesn't block another process writing to it —
    /// <see cref="FileShare.ReadWrite"/> lets the file be read while the user edits it in Excel.
    /// </summary>
    public static FileStream OpenReadStream(string xlsxPath) =>
        new(xlsxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

    /// <summary>Every non-empty column from 2 onward in the header row, each one a profile name.</summary>
    public static List<string> ReadProfileNames(IXLWorksheet sheet)
    {
        var names = new List<string>();
        // An empty sheet gives 1, so the loop below never runs and the list comes back empty.
        var last = sheet.LastColumnUsed()?.ColumnNumber() ?? 1;
        for (var col = 2; col <= last; col++)
        {
            var name = sheet.Cell(1, col).GetString().Trim();
            if (!string.IsNullOrEmpty(name))
                names.Add(name);
        }
        return names;
    }

    /// <summary>
    /// Reads every row with a non-empty key as key → (profile → value), returning one sub-dictionary per profile
    /// name from <see cref="ReadProfileNames"/>. <paramref name="readValue"/> decides what counts as a value for one
    /// cell — returning null skips it, which is how blank cells end up missing rather than holding a default.
    /// </summary>
    public static Dictionary<string, Dictionary<string, T>> ReadTable<T>(
        IXLWorksheet sheet, Func<IXLCell, T?> readValue)
    {
        // Profile names match case-insensitively. Two headers that differ only in case share one
        // sub-dictionary, and the later column wins for each key.
        var result = new Dictionary<string, Dictionary<string, T>>(StringComparer.OrdinalIgnoreCase);
        var profiles = ReadProfileNames(sheet);
        foreach (var profile in profiles)
            result[profile] = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (var row = 2; row <= lastRow; row++)
        {
            var key = sheet.Cell(row, 1).GetString().Trim();
            // Rows with a blank key are skipped, and a repeated key overwrites the values from the
            // earlier row.
            if (string.IsNullOrEmpty(key)) continue;

            for (var i = 0; i < profiles.Count; i++)
            {
                var value = readValue(sheet.Cell(row, i + 2));
                if (value is not null)
                    result[profiles[i]][key] = value;
            }
        }
        return result;
    }

    /// <summary>
    /// A cell's color, decoded from whichever encoding it actually uses — a #AARRGGBB hex text or a plain Excel
    /// cell fill. Null when the cell uses neither.
    /// </summary>
    public static FastColor? ReadFillColor(IXLCell cell)
    {
        var text = cell.GetString().Trim();
        // Hex text is tried first and wins over any fill. Text that fails to parse still falls
        // through to the fill.
        if (text.StartsWith('#'))
        {
            try { return FastColor.FromHex(text); } catch { /* not a valid hex literal — fall through to the fill */ }
        }

        var fill = cell.Style.Fill;
        // With no fill pattern, any stored background colour is ignored.
        if (fill.PatternType == XLFillPatternValues.None) return null;
        var background = fill.BackgroundColor;
        // Theme and indexed colours are not resolved here; only explicit colours yield a value.
        if (background.ColorType != XLColorType.Color) return null;
        var rgb = background.Color;
        return FastColor.FromArgb(rgb.A, rgb.R, rgb.G, rgb.B);
    }
}
