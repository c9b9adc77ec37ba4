/*
 * Reads and writes workbook-level and worksheet-level defined names that serve as text settings
 * and flags. The text setter escapes quotes by doubling them and the text reader undoes that, so a
 * value round-trips through the quoted formula form. The boolean setters keep a name only while it
 * is true, so the readers treat a missing name as false. The sheet-name helpers list visible
 * worksheets, or only those whose worksheet-level flag is set.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;

namespace Spreado.Design;

/// <summary>
/// Named range helpers for Spreado wizard and functions.
/// Workbook-level text names are stored as <c>=&quot;text&quot;</c>; boolean names hold <c>True</c>
/// and are removed when false. Worksheet-level internal names use the same boolean rule.
/// </summary>
public static class NamedRanges
{
    public static string GetWorkbookText(IWorkbook workbook, string name)
    {
        if (workbook == null)
            return string.Empty;

        // Strips the surrounding quotes and then collapses doubled quotes, so a stored "a""b"
        // becomes a"b; a null workbook, name entry or refers-to gives an empty string.
        var refersTo = workbook.Names[name, null]?.GetRefersTo(-1, 1)?.Trim('"') ?? string.Empty;
        return refersTo.Replace("\"\"", "\"");
    }

    public static bool GetWorkbookBool(IWorkbook workbook, string name) =>
        string.Equals(GetWorkbookText(workbook, name), "True", StringComparison.OrdinalIgnoreCase);

    public static bool GetWorksheetBool(IWorksheet worksheet, string name) =>
        string.Equals(worksheet?.Names[name, null]?.GetRefersTo(-1, 1), "True", StringComparison.OrdinalIgnoreCase);

    public static void SetWorkbookText(IWorkbook workbook, string name, object value)
    {
        if (workbook.Worksheets.Count < 1)
            return;

        var escaped = $"{value}".Replace("\"", "\"\"");
        var formula = $"=\"{escaped}\"";
        var existing = workbook.Names[name, null]?.GetRefersTo(-1, 1);
        // Skips the write when the name already holds this value in quoted or unquoted form: value
        // a"b escapes to a""b and matches either "a""b" or a""b.
        if (existing == $"\"{escaped}\"" || existing == escaped)
            return;

        if (workbook.Names[name, null] == null)
            workbook.Names.Add(name, formula);
        else
            workbook.Names[name, null]?.SetRefersTo(-1, -1, formula);
    }

    public static void SetWorkbookBool(IWorkbook workbook, string name, bool value)
    {
        var existing = workbook.Names[name, null];
        // False is stored as absence, so clearing deletes the name, and clearing a missing name
        // does nothing.
        if (!value)
        {
            existing?.Delete();
            return;
        }

        if (existing == null)
        {
            workbook.Names.Add(name, "True");
            return;
        }

        // A null refers-to counts as not True and is rewritten; True in any letter case is left as
        // it is.
        if (string.Equals(existing.GetRefersTo(-1, 1) ?? "False", "True", StringComparison.OrdinalIgnoreCase))
            return;

        existing.SetRefersTo(-1, -1, "True");
    }

    public static void SetWorksheetBool(IWorksheet worksheet, string name, bool value)
    {
        var existing = worksheet.Names[name, null];
        if (!value)
        {
            existing?.Delete();
            return;
        }

        if (existing == null)
        {
            worksheet.Names.Add(name, "True");
            return;
        }

        if (string.Equals(existing.GetRefersTo(-1, 1) ?? "False", "True", StringComparison.OrdinalIgnoreCase))
            return;

        existing.SetRefersTo(-1, -1, "True");
    }

    public static string[] GetVisibleSheetNames(IWorkbook workbook) =>
        workbook.Worksheets
            .Where(ws => ws.Visible == SheetVisibility.Visible)
            .Select(ws => ws.Name)
            .ToArray();

    public static string[] GetConfiguredSheetNames(IWorkbook workbook, string worksheetFlagName) =>
        workbook.Worksheets
            .Where(ws => ws.Visible == SheetVisibility.Visible)
            .Where(ws => GetWorksheetBool(ws, worksheetFlagName))
            .Select(ws => ws.Name)
            .ToArray();
}
