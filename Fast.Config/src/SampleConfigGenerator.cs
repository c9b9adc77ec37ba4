/*
 * Creates and maintains three sample configuration workbooks (themes, languages, layouts) in a
 * directory, writing each one fresh or, for themes and languages, merging sample content into a
 * file that already exists. The theme sheet is a grid with one key per row and one profile per
 * column from column 2; each cell holds a color as hex text with a matching fill. The language
 * sheet has a key column followed by groups of three columns (title, short title, tooltip) per
 * language. Merging edits the first worksheet in place and saves only when something changed.
 * Access or I/O failures during a merge are swallowed, so the existing file stays as it was.
 */
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;

namespace Fast.Config;

/// <summary>
/// Creates the sample theme, language and layout workbooks (theme colors as RGB hex per profile).
/// </summary>
public static partial class SampleConfigGenerator
{
    /// <summary>
    /// Theme and language files are regenerated when overwrite is set or the file is missing, and
    /// otherwise merged. The layout file is only ever generated: an existing one is left untouched
    /// unless overwrite is true.
    /// </summary>
    public static void EnsureAll(string directory, bool overwrite = false)
    {
        // Does nothing if the directory already exists, so the later saves always have a target
        // folder.
        Directory.CreateDirectory(directory);

        const string themePath = "Themes.xlsx";
        const string languagePath = "Languages.xlsx";
        const string layoutPath = "Layouts.xlsx";

        var themeFile = Path.Combine(directory, themePath);
        var languageFile = Path.Combine(directory, languagePath);
        var layoutFile = Path.Combine(directory, layoutPath);

        if (overwrite || !File.Exists(themeFile))
        {
            GenerateThemes(themeFile);
        }
        else
        {
            MergeMissingThemeKeys(themeFile);
        }

        if (overwrite || !File.Exists(languageFile))
        {
            GenerateLanguages(languageFile);
        }
        else
        {
            MergeMissingLanguageKeys(languageFile);
        }

        if (overwrite || !File.Exists(layoutFile))
        {
            GenerateLayouts(layoutFile);
        }
    }

    /// <summary>
    /// Builds a new workbook and replaces any file at path. Row 1 holds "Key" and the bold profile
    /// names from column 2 onward. Each sample row r goes to sheet row r + 2. Every row's Colors
    /// array must have an entry for each name, because the inner loop indexes it by column
    /// position.
    /// </summary>
    public static void GenerateThemes(string path)
    {
        string[] names = CanonicalThemeNames;
        var rows = ThemeColorRows();

        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Themes");
        sheet.Cell(1, 1).Value = "Key";
        for (var c = 0; c < names.Length; c++)
        {
            var header = sheet.Cell(1, c + 2);
            header.Value = names[c];
            header.Style.Font.Bold = true;
        }

        for (var r = 0; r < rows.Length; r++)
        {
            sheet.Cell(r + 2, 1).Value = rows[r].Key;
            for (var c = 0; c < names.Length; c++)
                WriteThemeColorCell(sheet.Cell(r + 2, c + 2), rows[r].Colors[c]);
        }

        sheet.Column(1).Width = 24;
        for (var c = 0; c < names.Length; c++)
            sheet.Column(c + 2).Width = 14;

        workbook.SaveAs(path);
    }

    /// <summary>
    /// Brings an existing theme workbook up to date without touching colors the user already set.
    /// First it appends a column for each canonical profile missing from the header and fills it
    /// from the sample rows. Then it appends a row for each sample key not yet present. Finally it
    /// repairs alternate row colors that equal the background.
    /// </summary>
    private static void MergeMissingThemeKeys(string path)
    {
        try
        {
            using var workbook = XlsxConfigBase.OpenWorkbookForEdit(path);
            var sheet = workbook.Worksheets.First();
            var profiles = XlsxConfigBase.ReadProfileNames(sheet);
            // With no profile headers, there are no columns to align sample colors with, so the
            // merge stops and even the alternate-row refresh is skipped.
            if (profiles.Count == 0)
            {
                return;
            }

            var rows = ThemeColorRows();
            // Maps each canonical profile name, ignoring case, to its position in the sample color
            // arrays. A user column header is matched to sample data through this map.
            var colorIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (var c = 0; c < CanonicalThemeNames.Length; c++)
            {
                colorIndex[CanonicalThemeNames[c]] = c;
            }

            var sampleRows = rows.ToDictionary(
                r => r.Key,
                r => r.Colors,
                StringComparer.OrdinalIgnoreCase);

            var changed = false;
            foreach (var name in CanonicalThemeNames)
            {
                if (profiles.Any(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                // A new profile column goes one past the last used column. For an empty sheet the
                // fallback of 1 places it in column 2.
                var col = (sheet.LastColumnUsed()?.ColumnNumber() ?? 1) + 1;
                var header = sheet.Cell(1, col);
                header.Value = name;
                header.Style.Font.Bold = true;
                sheet.Column(col).Width = 14;

                var ci = colorIndex[name];
                // Only rows whose key matches a sample key get a color in the new column. Blank or
                // unknown user keys stay empty, and so does a key whose sample array is too short
                // for this profile.
                var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
                for (var r = 2; r <= lastRow; r++)
                {
                    var key = sheet.Cell(r, 1).GetString();
                    if (string.IsNullOrWhiteSpace(key) || !sampleRows.TryGetValue(key, out var row) || ci >= row.Length)
                    {
                        continue;
                    }

                    WriteThemeColorCell(sheet.Cell(r, col), row[ci]);
                }

                // Adding the name keeps the profile list in step with the new column. The
                // row-appending loop below relies on that order.
                profiles.Add(name);
                changed = true;
            }

            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Row numbers are measured after the new columns are written, so keys are gathered
            // from the full current data range.
            var lastDataRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
            for (var r = 2; r <= lastDataRow; r++)
            {
                var key = sheet.Cell(r, 1).GetString();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    existing.Add(key);
                }
            }

            var nextRow = lastDataRow;
            // Missing sample keys are appended in sample order below the last used row. For
            // profile pi, the color goes into column pi + 2, so the profile list is treated as the
            // column order starting at column 2. Profiles that aren't canonical get no color.
            foreach (var (key, colors) in rows)
            {
                if (existing.Contains(key))
                {
                    continue;
                }

                nextRow++;
                sheet.Cell(nextRow, 1).Value = key;

                for (var pi = 0; pi < profiles.Count; pi++)
                {
                    if (!colorIndex.TryGetValue(profiles[pi], out var colorIdx) || colorIdx >= colors.Length)
                    {
                        continue;
                    }

                    WriteThemeColorCell(sheet.Cell(nextRow, pi + 2), colors[colorIdx]);
                }

                changed = true;
            }

            // Runs on every merge, even when no key or column was added, so repaired alternate
            // colors alone are enough to trigger a save.
            if (RefreshCollapsedAlternateRowColors(sheet))
            {
                changed = true;
            }

            if (changed)
            {
                workbook.SaveAs(path);
            }
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// On existing workbooks, gives each profile whose alternate row color equals its background
    /// the sample alternate row color.
    /// </summary>
    private static bool RefreshCollapsedAlternateRowColors(IXLWorksheet sheet)
    {
        // Builds the same case-insensitive profile-to-index map and key-to-colors lookup as the
        // merge, then pairs the Background row with the AlternateRowBackground row.
        var colorIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var c = 0; c < CanonicalThemeNames.Length; c++)
        {
            colorIndex[CanonicalThemeNames[c]] = c;
        }

        var sampleRows = ThemeColorRows().ToDictionary(
            r => r.Key,
            r => r.Colors,
            StringComparer.OrdinalIgnoreCase);

        return ApplyDistinctAlternate(
            sheet,
            "Background",
            "AlternateRowBackground",
            sampleRows,
            colorIndex);
    }

    /// <summary>
    /// Returns true if any cell was rewritten. It does nothing when the sample has no alternate key
    /// or either key row is missing from the sheet. A column is changed only when its header is a
    /// known profile, its primary cell has a readable fill, and its alternate cell has no readable
    /// fill or one whose R, G and B equal the primary's. Alpha is not compared. For example,
    /// Background F8FAF5 with AlternateRowBackground F8FAF5 is rewritten to that profile's sample
    /// alternate, while any differing alternate is kept.
    /// </summary>
    private static bool ApplyDistinctAlternate(
        IXLWorksheet sheet,
        string primaryKey,
        string alternateKey,
        Dictionary<string, string[]> sampleRows,
        Dictionary<string, int> colorIndex)
    {
        if (!sampleRows.TryGetValue(alternateKey, out var sampleAlternate))
        {
            return false;
        }

        var primaryRow = FindThemeKeyRow(sheet, primaryKey);
        var alternateRow = FindThemeKeyRow(sheet, alternateKey);
        if (primaryRow < 0 || alternateRow < 0)
        {
            return false;
        }

        var changed = false;
        var lastCol = sheet.LastColumnUsed()?.ColumnNumber() ?? 1;
        for (var c = 2; c <= lastCol; c++)
        {
            var profile = sheet.Cell(1, c).GetString();
            if (string.IsNullOrWhiteSpace(profile) ||
                !colorIndex.TryGetValue(profile, out var ci) ||
                ci >= sampleAlternate.Length)
            {
                continue;
            }

            var primaryColor = XlsxConfigBase.ReadFillColor(sheet.Cell(primaryRow, c));
            var alternateCell = sheet.Cell(alternateRow, c);
            var alternateColor = XlsxConfigBase.ReadFillColor(alternateCell);
            // A missing primary fill gives nothing to compare against. A distinct alternate is a
            // user choice, so both cases skip the cell.
            if (!primaryColor.HasValue ||
                (alternateColor.HasValue &&
                 (alternateColor.Value.R != primaryColor.Value.R ||
                  alternateColor.Value.G != primaryColor.Value.G ||
                  alternateColor.Value.B != primaryColor.Value.B)))
            {
                continue;
            }

            WriteThemeColorCell(alternateCell, sampleAlternate[ci]);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Returns the first data row, from row 2 down, whose column-1 text equals key ignoring case,
    /// or -1 when none matches. Row 1 is never searched, so a header cell can't be mistaken for a
    /// key.
    /// </summary>
    private static int FindThemeKeyRow(IXLWorksheet sheet, string key)
    {
        var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
        for (var r = 2; r <= lastRow; r++)
        {
            if (string.Equals(sheet.Cell(r, 1).GetString(), key, StringComparison.OrdinalIgnoreCase))
            {
                return r;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sample theme rows, one color per canonical profile in display order.
    /// </summary>
    private static (string Key, string[] Colors)[] ThemeColorRows() =>
    [
        ("Background",
            HexRow("FFFFFF", "F8FAF5", "FFFBF5", "FFFEF7", "F7FBFF", "FFFFFF", "1F2937", "1F2937", "1F2937", "1F2937", "1F2937")),
        ("Foreground",
            HexRow("3F2A2A", "1F2A1F", "3F2E1F", "3D2F0F", "1E2A3F", "1E293B", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6")),
        ("BorderColor",
            HexRow("F0DDE0", "D8E5D8", "EDE1D0", "EDE4C8", "D4E6F7", "E2E8F0", "374151", "4C1D24", "1F3D2A", "3B3158", "3F3A1F")),
        ("SelectionColor",
            HexRow("E11D48", "16A34A", "D97706", "CA8A04", "2563EB", "2563EB", "60A5FA", "F43F5E", "4ADE80", "A78BFA", "FBBF24")),
        ("HeaderBackground",
            HexRow("F8E8EB", "E6F0E6", "F5EDE0", "F8F1D9", "E8F1FC", "F1F5F9", "374151", "3F1D24", "1F3328", "2E2648", "3A3420")),
        ("HeaderForeground",
            HexRow("6B3A42", "2F4632", "5C4632", "5C4A1F", "2A4159", "475569", "D1D5DB", "FECDD3", "BBF7D0", "DDD6FE", "FDE68A")),
        ("CurrentCellColor",
            HexRow("BE123C", "15803D", "B45309", "A16207", "1D4ED8", "1E40AF", "93C5FD", "FB7185", "22C55E", "C4B5FD", "FCD34D")),
        ("EditBorderColor",
            HexRow("EA580C", "B45309", "DC2626", "DC2626", "EA580C", "EA580C", "FBBF24", "FBBF24", "FBBF24", "FBBF24", "F59E0B")),
        ("SortGlyphColor",
            HexRow("E11D48", "16A34A", "D97706", "CA8A04", "2563EB", "2563EB", "93C5FD", "FB7185", "4ADE80", "C4B5FD", "FCD34D")),
        ("SortNumberColor",
            HexRow("9F6B72", "5E735E", "9A7A5E", "8A7A4A", "5C7AA3", "64748B", "9CA3AF", "9CA3AF", "9CA3AF", "9CA3AF", "9CA3AF")),
        ("CheckBoxBorderColor",
            HexRow("9F6B72", "5E735E", "9A7A5E", "8A7A4A", "5C7AA3", "94A3B8", "6B7280", "6B7280", "6B7280", "6B7280", "6B7280")),
        ("GridBackground",
            HexRow("FFF5F7", "F1F7F1", "FDF8F1", "FFFDF4", "F0F7FF", "F8FAFC", "111827", "111827", "111827", "111827", "111827")),
        ("AlternateRowBackground",
            HexRow("F8F0F2", "EEF3EE", "F7F0E8", "F7F4E8", "EEF4FA", "F3F4F6", "18212F", "18212F", "18212F", "18212F", "18212F")),
        ("InputBackground",
            HexRow("FFFFFF", "F8FAF5", "FFFBF5", "FFFEF7", "F7FBFF", "FFFFFF", "2D2D30", "2D2D30", "2D2D30", "2D2D30", "2D2D30")),
        ("InputForeground",
            HexRow("3F2A2A", "1F2A1F", "3F2E1F", "3D2F0F", "1E2A3F", "1E293B", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6")),
        ("OverlayBackground",
            Same("D2282828")),
        ("OverlayForeground",
            Same("FFFFFF")),
        ("HoverOverlay",
            Same("28808080")),
        ("CaptionCloseBackground",
            Same("E81123")),
        ("CaptionCloseForeground",
            Same("FFFFFF")),
        ("MessageError",
            Same("D13438")),
        ("MessageWarning",
            Same("F1A10A")),
        ("LinkColor",
            HexRow("BE123C", "15803D", "B45309", "A16207", "1D4ED8", "0669C5", "93C5FD", "FB7185", "4ADE80", "C4B5FD", "FCD34D")),
        ("RatingColor",
            HexRow("CA8A04", "CA8A04", "D97706", "CA8A04", "CA8A04", "D4A017", "FBBF24", "FBBF24", "FBBF24", "FBBF24", "FBBF24")),
        ("Chart.SelectedPeakFill",
            Same("0000FF")),
        ("Chart.AcceptedPeak",
            Same("00FF00")),
        ("Chart.AlternatePeak",
            Same("FFFF00")),
        ("Chart.QuantTrace",
            Same("000000")),
        ("ChartColor1",
            Same("0000FF")),
        ("ChartColor2",
            Same("008000")),
        ("ChartColor3",
            Same("FFA500")),
        ("Chart.AutoIntegration",
            Same("000000")),
        ("Chart.ManualIntegration",
            Same("FF0000")),
        ("Chart.TooltipBackground",
            HexRow("F02D2D30", "F02D2D30", "F02D2D30", "F02D2D30", "F02D2D30", "F02D2D30", "E62A3441", "E62A3441", "E62A3441", "E62A3441", "E62A3441")),
        ("Chart.TooltipForeground",
            HexRow("FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6", "F3F4F6")),
        ("Chart.Positive",
            HexRow("2E7D32", "2E7D32", "2E7D32", "2E7D32", "2E7D32", "2E7D32", "78C882", "78C882", "78C882", "78C882", "78C882")),
        ("Chart.Negative",
            HexRow("C62828", "C62828", "C62828", "C62828", "C62828", "C62828", "F0786E", "F0786E", "F0786E", "F0786E", "F0786E")),
        ("Chart.Low",
            HexRow("1976D2", "1976D2", "1976D2", "1976D2", "1976D2", "1976D2", "64B5F6", "64B5F6", "64B5F6", "64B5F6", "64B5F6")),
        ("KeyReview.QualifiedFill",
            HexRow("C8E6C9", "C8E6C9", "C8E6C9", "C8E6C9", "C8E6C9", "C8E6C9", "1B4332", "1B4332", "1B4332", "1B4332", "1B4332")),
        ("KeyReview.ChosenFill",
            HexRow("BBDEFB", "BBDEFB", "BBDEFB", "BBDEFB", "BBDEFB", "BBDEFB", "1E3A5F", "1E3A5F", "1E3A5F", "1E3A5F", "1E3A5F")),
        ("KeyReview.EmptyFill",
            HexRow("FAFAFA", "FAFAFA", "FAFAFA", "FAFAFA", "FAFAFA", "FAFAFA", "1A2332", "1A2332", "1A2332", "1A2332", "1A2332")),
        ("KeyReview.FailFill",
            HexRow("FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "FFFFFF", "1F2937", "1F2937", "1F2937", "1F2937", "1F2937")),
        ("KeyReview.Concentration",
            HexRow("1565C0", "1565C0", "1565C0", "1565C0", "1565C0", "1565C0", "90CAF9", "90CAF9", "90CAF9", "90CAF9", "90CAF9")),
        ("KeyReview.Pass",
            HexRow("2E7D32", "2E7D32", "2E7D32", "2E7D32", "2E7D32", "2E7D32", "81C784", "81C784", "81C784", "81C784", "81C784")),
        ("KeyReview.Fail",
            HexRow("C62828", "C62828", "C62828", "C62828", "C62828", "C62828", "EF9A9A", "EF9A9A", "EF9A9A", "EF9A9A", "EF9A9A")),
        ("KeyReview.TooHigh",
            HexRow("E53935", "E53935", "E53935", "E53935", "E53935", "E53935", "FF5252", "FF5252", "FF5252", "FF5252", "FF5252")),
        ("KeyReview.Muted",
            HexRow("424242", "424242", "424242", "424242", "424242", "424242", "B0BEC5", "B0BEC5", "B0BEC5", "B0BEC5", "B0BEC5")),
    ];

    /// <summary>
    /// Returns its arguments unchanged; it exists so each row reads as a list of hex strings.
    /// </summary>
    private static string[] HexRow(params string[] colors) => colors;

    /// <summary>
    /// Repeats one color for all eleven positions, for keys whose sample value is the same in every
    /// profile.
    /// </summary>
    private static string[] Same(string color) =>
        HexRow(color, color, color, color, color, color, color, color, color, color, color);

    /// <summary>
    /// Fills the cell with the parsed RGB and ignores alpha, since the fill is set from R, G and B
    /// only. Opaque colors are stored as #RRGGBB text. Any other alpha keeps the value's full form
    /// from ToHex, so the stored text still carries the alpha.
    /// </summary>
    private static void WriteThemeColorCell(IXLCell cell, string color)
    {
        var parsed = FastColor.FromHex(color);
        cell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(parsed.R, parsed.G, parsed.B));
        cell.Value = parsed.A == 255 ? $"#{parsed.R:X2}{parsed.G:X2}{parsed.B:X2}" : parsed.ToHex();

        // Uses the 0.299/0.587/0.114 luma weights to choose readable text. For example, FFFFFF
        // gives 255 > 140, so black text; 1F2937 gives 0.299·31 + 0.587·41 + 0.114·55 ≈ 39.6, so
        // white text.
        var luminance = 0.299 * parsed.R + 0.587 * parsed.G + 0.114 * parsed.B;
        cell.Style.Font.FontColor = luminance > 140 ? XLColor.Black : XLColor.White;
    }

    /// <summary>
    /// Writes a fresh language workbook. Chrome rows come first, starting at row 2, and grid header
    /// rows follow on consecutive rows. All used columns get width 28.
    /// </summary>
    public static void GenerateLanguages(string path)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Languages");
        WriteLanguageHeaders(sheet);

        var lang = 2;
        foreach (var r in LanguageRows())
        {
            WriteChromeLanguageRow(sheet, lang, r.Key, r.En, r.Nl);
            lang++;
        }

        foreach (var g in GridHeaderRows())
        {
            WriteGridLanguageRow(sheet, lang, g);
            lang++;
        }

        sheet.Columns(1, LanguageColumnCount).Width = 28;
        workbook.SaveAs(path);
    }

    /// <summary>
    /// Key plus three columns each for en-US and nl-NL gives 7 columns, and every extra language
    /// adds three more. With two extra codes, for example, the count is 13.
    /// </summary>
    private static int LanguageColumnCount => 7 + ExtraLanguageCodes.Length * 3;

    /// <summary>
    /// Writes "Key" and then, for each language in order (en-US, nl-NL, then the extras), its
    /// Title, ShortTitle and Tooltip headers. The bold style is applied to the whole first row.
    /// </summary>
    private static void WriteLanguageHeaders(IXLWorksheet sheet)
    {
        sheet.Cell(1, 1).Value = "Key";
        var col = 2;
        string[] builtin = ["en-US", "nl-NL"];
        foreach (var code in builtin.Concat(ExtraLanguageCodes))
        {
            sheet.Cell(1, col++).Value = code + ".Title";
            sheet.Cell(1, col++).Value = code + ".ShortTitle";
            sheet.Cell(1, col++).Value = code + ".Tooltip";
        }

        sheet.Row(1).Style.Font.Bold = true;
    }

    /// <summary>
    /// Rewrites the header row including the extra language column groups.
    /// Returns true when any extra language group was missing.
    /// </summary>
    private static bool EnsureExtraLanguageHeaders(IXLWorksheet sheet)
    {
        // Checked before the header is rewritten: a code counts as present if any used header cell
        // starts with the code followed by a dot, ignoring case.
        var needsBackfill = ExtraLanguageCodes.Any(code =>
            !sheet.Row(1).CellsUsed().Any(c => c.GetString().StartsWith(code + ".", StringComparison.OrdinalIgnoreCase)));

        // Always rewrites the header, so headers for all languages are restored whether or not
        // backfill is needed.
        WriteLanguageHeaders(sheet);
        return needsBackfill;
    }

    private static void WriteExtraLanguageCells(
        IXLWorksheet sheet,
        int row,
        string key,
        string enTitle,
        string? enShort,
        string? enTip)
    {
        // Extra languages start at column 8, right after the nl-NL group, three columns per code
        // in ExtraLanguageCodes order. The tooltip cell goes through ExtraTitle with the tooltip
        // text, while the short cell uses ExtraShort.
        var col = 8;
        foreach (var code in ExtraLanguageCodes)
        {
            sheet.Cell(row, col++).Value = ExtraTitle(key, code, enTitle);
            sheet.Cell(row, col++).Value = ExtraShort(key, code, enShort);
            sheet.Cell(row, col++).Value = ExtraTitle(key, code, enTip);
        }
    }

    /// <summary>
    /// Chrome rows have only one text per language, so title and tooltip repeat it and the short
    /// form is produced by Caption.Abbreviate with a limit of 10.
    /// </summary>
    private static void WriteChromeLanguageRow(IXLWorksheet sheet, int row, string key, string en, string nl)
    {
        var enShort = Caption.Abbreviate(en, 10);
        var nlShort = Caption.Abbreviate(nl, 10);
        sheet.Cell(row, 1).Value = key;
        sheet.Cell(row, 2).Value = en;
        sheet.Cell(row, 3).Value = enShort;
        sheet.Cell(row, 4).Value = en;
        sheet.Cell(row, 5).Value = nl;
        sheet.Cell(row, 6).Value = nlShort;
        sheet.Cell(row, 7).Value = nl;
        WriteExtraLanguageCells(sheet, row, key, en, enShort, en);
    }

    /// <summary>
    /// Grid header rows supply their own short and tooltip texts. The tuple's field order differs
    /// from the column order, which groups all three English texts in columns 2 to 4 and all Dutch
    /// texts in columns 5 to 7.
    /// </summary>
    private static void WriteGridLanguageRow(
        IXLWorksheet sheet,
        int row,
        (string Key, string TitleEn, string TitleNl, string ShortEn, string ShortNl, string TipEn, string TipNl) grid)
    {
        sheet.Cell(row, 1).Value = grid.Key;
        sheet.Cell(row, 2).Value = grid.TitleEn;
        sheet.Cell(row, 3).Value = grid.ShortEn;
        sheet.Cell(row, 4).Value = grid.TipEn;
        sheet.Cell(row, 5).Value = grid.TitleNl;
        sheet.Cell(row, 6).Value = grid.ShortNl;
        sheet.Cell(row, 7).Value = grid.TipNl;
        WriteExtraLanguageCells(sheet, row, grid.Key, grid.TitleEn, grid.ShortEn, grid.TipEn);
    }

    /// <summary>
    /// Indexes existing keys to their rows, then appends any missing chrome and grid keys after the
    /// last used row. The shape it writes depends on the sheet. A sheet whose last used column is 7
    /// or more is treated as the extended layout: existing sample rows are compared and fully
    /// rewritten when they differ. Otherwise the sheet is treated as the three-column form (key,
    /// English, Dutch): existing rows are never changed and new rows get only those three cells.
    /// </summary>
    private static void MergeMissingLanguageKeys(string path)
    {
        try
        {
            using var workbook = XlsxConfigBase.OpenWorkbookForEdit(path);
            var sheet = workbook.Worksheets.First();

            var existing = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
            for (var r = 2; r <= lastRow; r++)
            {
                var key = sheet.Cell(r, 1).GetString();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    // If a key appears more than once, the later row wins.
                    existing[key] = r;
                }
            }

            var nextRow = lastRow;
            // With no used column the fallback of 3 keeps the sheet on the three-column path.
            var hasExtended = (sheet.LastColumnUsed()?.ColumnNumber() ?? 3) >= 7;
            // In the extended layout the header row is rewritten on every merge. A true result only means some extra
            // language group had no header yet, and then the column widths are reset as well.
            var changed = hasExtended && EnsureExtraLanguageHeaders(sheet);
            if (changed)
            {
                sheet.Columns(1, LanguageColumnCount).Width = 28;
            }

            foreach (var r in LanguageRows())
            {
                if (existing.TryGetValue(r.Key, out var row))
                {
                    // In the extended layout a sample key's whole row is restored to the generated
                    // text, so edits to those cells are replaced on the next merge.
                    if (hasExtended && ChromeLanguageRowDiffers(sheet, row, r.Key, r.En, r.Nl))
                    {
                        WriteChromeLanguageRow(sheet, row, r.Key, r.En, r.Nl);
                        changed = true;
                    }

                    continue;
                }

                nextRow++;
                // Recording the new row means a key that appears again later, for example in the
                // grid rows, is treated as existing rather than appended twice.
                existing[r.Key] = nextRow;
                changed = true;

                if (hasExtended)
                {
                    WriteChromeLanguageRow(sheet, nextRow, r.Key, r.En, r.Nl);
                    continue;
                }

                sheet.Cell(nextRow, 1).Value = r.Key;
                sheet.Cell(nextRow, 2).Value = r.En;
                sheet.Cell(nextRow, 3).Value = r.Nl;
            }

            foreach (var g in GridHeaderRows())
            {
                if (existing.TryGetValue(g.Key, out var row))
                {
                    if (hasExtended && GridLanguageRowDiffers(sheet, row, g))
                    {
                        WriteGridLanguageRow(sheet, row, g);
                        changed = true;
                    }

                    continue;
                }

                nextRow++;
                existing[g.Key] = nextRow;
                changed = true;

                if (hasExtended)
                {
                    WriteGridLanguageRow(sheet, nextRow, g);
                    continue;
                }

                sheet.Cell(nextRow, 1).Value = g.Key;
                sheet.Cell(nextRow, 2).Value = g.TitleEn;
                sheet.Cell(nextRow, 3).Value = g.TitleNl;
            }

            // Only saved when something changed. A header rewrite alone, with no missing groups,
            // stays in memory and is discarded.
            if (changed)
            {
                workbook.SaveAs(path);
            }
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }
    }

    /// <summary>
    /// Recomputes the same abbreviations WriteChromeLanguageRow writes and compares columns 1 to 7
    /// with ordinal, case-sensitive equality. Only when those all match does it go on to the extra
    /// language cells, so any difference in case or spacing counts as changed.
    /// </summary>
    private static bool ChromeLanguageRowDiffers(IXLWorksheet sheet, int row, string key, string en, string nl)
    {
        var enShort = Caption.Abbreviate(en, 10);
        var nlShort = Caption.Abbreviate(nl, 10);
        if (sheet.Cell(row, 1).GetString() != key ||
            sheet.Cell(row, 2).GetString() != en ||
            sheet.Cell(row, 3).GetString() != enShort ||
            sheet.Cell(row, 4).GetString() != en ||
            sheet.Cell(row, 5).GetString() != nl ||
            sheet.Cell(row, 6).GetString() != nlShort ||
            sheet.Cell(row, 7).GetString() != nl)
        {
            return true;
        }

        return ExtraLanguageCellsDiffer(sheet, row, key, en, enShort, en);
    }

    /// <summary>
    /// Compares columns 1 to 7 against the grid tuple in the same column order WriteGridLanguageRow
    /// uses. It then checks the extra language cells with the English title, short and tooltip
    /// texts, as in the write path.
    /// </summary>
    private static bool GridLanguageRowDiffers(
        IXLWorksheet sheet,
        int row,
        (string Key, string TitleEn, string TitleNl, string ShortEn, string ShortNl, string TipEn, string TipNl) g)
    {
        if (sheet.Cell(row, 1).GetString() != g.Key ||
            sheet.Cell(row, 2).GetString() != g.TitleEn ||
            sheet.Cell(row, 3).GetString() != g.ShortEn ||
            sheet.Cell(row, 4).GetString() != g.TipEn ||
            sheet.Cell(row, 5).GetString() != g.TitleNl ||
            sheet.Cell(row, 6).GetString() != g.ShortNl ||
            sheet.Cell(row, 7).GetString() != g.TipNl)
        {
            return true;
        }

        return ExtraLanguageCellsDiffer(sheet, row, g.Key, g.TitleEn, g.ShortEn, g.TipEn);
    }
}
