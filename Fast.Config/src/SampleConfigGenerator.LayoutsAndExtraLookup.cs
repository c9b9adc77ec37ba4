/*
 * Writes a sample "Layouts" workbook of size presets with ClosedXML, and resolves localized titles
 * and short captions for keys in the Extra and ExtraShorts tables. LangIndex maps a language code
 * to one of six translation fields, and an unknown code, absent key or empty translation yields
 * the caller's fallback.
 */
namespace Fast.Config;

public static partial class SampleConfigGenerator {
    /// <summary>Named per-kind size presets (Compact / Standard / Spacious).</summary>
    public static void GenerateLayouts(string path) {
        (string Key, double Compact, double Standard, double Spacious)[] rows = {
            ("DefaultColumnWidth", 80, 100, 130), ("DefaultRowHeight", 20, 24, 32), ("HeaderRowHeight", 22, 26, 34),
            ("RowHeaderWidth", 40, 48, 60), ("CellPaddingX", 3, 5, 8), ("CellPaddingY", 1, 2, 4),
            ("FontSize", 11.5, 13, 14.5), ("HeaderFontSize", 11.5, 13, 14.5), ("MinRowHeight", 16, 18, 22),
        };
        using var wb = new ClosedXML.Excel.XLWorkbook();
        var ws = wb.Worksheets.Add("Layouts");
        ws.Cell(1, 1).Value = "Key"; ws.Cell(1, 2).Value = "Compact"; ws.Cell(1, 3).Value = "Standard"; ws.Cell(1, 4).Value = "Spacious";
        ws.Row(1).Style.Font.Bold = true;
        // Data starts at row 2 because row 1 holds the bold header, so rows[0]
        // ("DefaultColumnWidth", 80, 100, 130) lands in row 2.
        for (var i = 0; i < rows.Length; i++) {
            ws.Cell(i + 2, 1).Value = rows[i].Key;
            ws.Cell(i + 2, 2).Value = rows[i].Compact; ws.Cell(i + 2, 3).Value = rows[i].Standard; ws.Cell(i + 2, 4).Value = rows[i].Spacious;
        }
        ws.Column(1).Width = 24; ws.Columns(2, 4).Width = 12;
        wb.SaveAs(path);
    }

    internal static string ExtraTitle(string key, string lang, string fallback) {
        if (Extra.TryGetValue(key, out var p)) {
            // Index -1, from any code not listed, selects null, which falls through to the
            // fallback.
            var v = LangIndex(lang) switch { 0 => p.De, 1 => p.Fr, 2 => p.Es, 3 => p.It, 4 => p.ZhHans, 5 => p.ZhHant, _ => null };
            if (!string.IsNullOrEmpty(v)) { return v; }
        }
        return fallback;
    }

    internal static string ExtraShort(string key, string lang, string fallback) {
        if (ExtraShorts.TryGetValue(key, out var p)) {
            var v = LangIndex(lang) switch { 0 => p.De, 1 => p.Fr, 2 => p.Es, 3 => p.It, 4 => p.ZhHans, 5 => p.ZhHant, _ => null };
            if (!string.IsNullOrEmpty(v)) { return v; }
        }
        // Without a short form, the title is abbreviated to 10 only when it differs from the
        // fallback, so the fallback itself is returned unshortened.
        var title = ExtraTitle(key, lang, fallback);
        return string.Equals(title, fallback, StringComparison.Ordinal) ? fallback : Caption.Abbreviate(title, 10);
    }

    /// <summary>
    /// Matching is exact and case-sensitive.
    /// </summary>
    private static int LangIndex(string lang) => lang switch { "de-DE" => 0, "fr-FR" => 1, "es-ES" => 2, "it-IT" => 3, "zh-Hans" => 4, "zh-Hant" => 5, _ => -1 };
}
