/*
 * Copies sheets from a workbook file into a target spread. ImportFromFile loads the file into a
 * fresh BelnoRex with the Valrebex functions registered. ImportSheets copies each source sheet,
 * optionally filtered by name, either under a unique new name or into a same-named target sheet,
 * depending on the conflict policy. CopySheet moves cells, sizes and page setup, and
 * FinalizeImport recalculates and then runs the callback. Other helpers list visible user sheets
 * and build unique names.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Design;
using Spreado.Functions.Registration;
using Spreado.Navigation;
using Spreado.Workbooks;

namespace Spreado.Reporting.Import;

public static class WorkbookSheetImporter
{
    /// <summary>
    /// Returns false when the file does not load or either workbook is null. It returns true after
    /// the sheets are imported and the callback has run.
    /// </summary>
    public static bool ImportFromFile(
        BelnoRex targetSpread,
        string importPath,
        SheetImportConflictPolicy conflictPolicy,
        Action afterImport = null,
        IReadOnlyCollection<string> sheetNames = null)
    {
        var sourceSpread = new BelnoRex();
        // The functions are registered on the source spread before the file is loaded.
        FunctionRegistration.RegisterValrebexFunctions(sourceSpread);
        if (!WorkbookIO.TryLoadSafe(sourceSpread, importPath))
        {
            return false;
        }

        var targetWorkbook = targetSpread.Workbook;
        var sourceWorkbook = sourceSpread.Workbook;
        if (targetWorkbook == null || sourceWorkbook == null)
        {
            return false;
        }

        ImportSheets(targetWorkbook, sourceWorkbook, conflictPolicy, sheetNames);
        FinalizeImport(targetSpread, afterImport);
        return true;
    }

    public static IReadOnlyList<string> ListVisibleSheetNames(string importPath)
    {
        // Returns an empty list for a blank or missing path, or when loading fails.
        if (string.IsNullOrWhiteSpace(importPath) || !File.Exists(importPath))
        {
            return Array.Empty<string>();
        }

        var sourceSpread = new BelnoRex();
        FunctionRegistration.RegisterValrebexFunctions(sourceSpread);
        if (!WorkbookIO.TryLoadSafe(sourceSpread, importPath) || sourceSpread.Workbook == null)
        {
            return Array.Empty<string>();
        }

        return ListVisibleSheetNames(sourceSpread.Workbook);
    }

    public static IReadOnlyList<string> ListVisibleSheetNames(IWorkbook workbook)
    {
        return workbook.Worksheets
            .Where(IsUserSheet)
            .Select(worksheet => worksheet.Name)
            .ToList();
    }

    public static bool IsUserSheet(IWorksheet worksheet)
    {
        // Only sheets that are fully visible count. The sheet named "ValrebexSettings", matched in
        // any case, is excluded.
        return worksheet.Visible == SheetVisibility.Visible
               && !string.Equals(worksheet.Name, "ValrebexSettings", StringComparison.OrdinalIgnoreCase);
    }

    public static string GetUniqueSheetName(string sheetName, IEnumerable<string> existingNames)
    {
        // A HashSet that is passed in is used as-is with its own comparer, and ImportSheets passes
        // a case-insensitive one. Otherwise a case-insensitive set is built. For example, "Data"
        // with "Data" and "Data 1" present gives "Data 2".
        var existingSet = existingNames as HashSet<string> ?? existingNames.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!existingSet.Contains(sheetName))
        {
            return sheetName;
        }

        var i = 1;
        var candidate = $"{sheetName} {i}";
        while (existingSet.Contains(candidate))
        {
            candidate = $"{sheetName} {++i}";
        }

        return candidate;
    }

    /// <summary>
    /// If a matching sheet exists and replaceExisting is set, that sheet is returned uncleared. If
    /// it exists but replaceExisting is not set, a new sheet is added under a unique name. If none
    /// exists, a sheet is added under preferredName.
    /// </summary>
    public static IWorksheet GetOrAddWorksheet(IWorkbook workbook, string preferredName, bool replaceExisting)
    {
        var existing = workbook.Worksheets.FirstOrDefault(
            worksheet => string.Equals(worksheet.Name, preferredName, StringComparison.OrdinalIgnoreCase));

        if (existing != null && replaceExisting)
        {
            return existing;
        }

        var targetName = existing == null
            ? preferredName
            : GetUniqueSheetName(preferredName, workbook.Worksheets.Select(worksheet => worksheet.Name));

        return workbook.Worksheets.Add(targetName);
    }

    public static void ImportSheets(
        IWorkbook targetWorkbook,
        IWorkbook sourceWorkbook,
        SheetImportConflictPolicy conflictPolicy,
        IReadOnlyCollection<string> sheetNames = null)
    {
        // Name checks ignore case, both for conflicts and for the optional sheet filter. A null
        // filter imports every source sheet.
        var existingNames = targetWorkbook.Worksheets.Select(ws => ws.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var sheetFilter = sheetNames == null
            ? null
            : sheetNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var sourceSheet in sourceWorkbook.Worksheets.ToList())
        {
            if (sheetFilter != null && !sheetFilter.Contains(sourceSheet.Name))
            {
                continue;
            }

            var sourceName = sourceSheet.Name;
            // With Rename, a clashing sheet gets a numbered name. Under any other policy, a target
            // sheet with the same name is reused and its contents are overwritten by CopySheet.
            var targetName = conflictPolicy == SheetImportConflictPolicy.Rename
                ? GetUniqueSheetName(sourceName, existingNames)
                : sourceName;

            var targetSheet = targetWorkbook.Worksheets.FirstOrDefault(
                ws => string.Equals(ws.Name, targetName, StringComparison.OrdinalIgnoreCase));

            if (targetSheet == null)
            {
                targetSheet = targetWorkbook.Worksheets.Add(targetName);
            }

            CopySheet(sourceSheet, targetSheet);
            // Adding the name keeps later Rename choices from colliding with sheets added earlier
            // in this loop.
            existingNames.Add(targetName);
        }
    }

    public static void CopySheet(IWorksheet sourceSheet, IWorksheet targetSheet)
    {
        // The whole target is cleared first, so a reused sheet keeps nothing from before.
        targetSheet.Cells.Clear(ManipulationOptions.All);

        var usedRange = sourceSheet.UsedRange;
        if (usedRange != null)
        {
            // The used range is pasted at the same row and column, so addresses match the source.
            // Widths and heights are then copied only for the columns and rows inside that range.
            usedRange.Copy(
                targetSheet.Cells[usedRange.Row, usedRange.Column],
                ManipulationOptions.All);

            for (var column = usedRange.Column; column <= usedRange.Column2; column++)
            {
                targetSheet.Columns[column].ColumnWidth = sourceSheet.Columns[column].ColumnWidth;
            }

            for (var row = usedRange.Row; row <= usedRange.Row2; row++)
            {
                targetSheet.Rows[row].RowHeight = sourceSheet.Rows[row].RowHeight;
            }
        }

        CopyPageSetup(sourceSheet, targetSheet);
    }

    private static void CopyPageSetup(IWorksheet sourceSheet, IWorksheet targetSheet)
    {
        var source = sourceSheet.PageSetup;
        var target = targetSheet.PageSetup;

        target.Orientation = source.Orientation;
        target.FitToPages = source.FitToPages;
        target.FitToPagesWide = source.FitToPagesWide;
        target.FitToPagesTall = source.FitToPagesTall;
        target.CenterHeader = source.CenterHeader;
        target.CenterFooter = source.CenterFooter;
        target.LeftHeader = source.LeftHeader;
        target.LeftFooter = source.LeftFooter;
        target.RightHeader = source.RightHeader;
        target.RightFooter = source.RightFooter;
        target.CenterHorizontally = source.CenterHorizontally;
        target.CenterVertically = source.CenterVertically;
        target.PaperSize = source.PaperSize;
        target.LeftMargin = source.LeftMargin;
        target.RightMargin = source.RightMargin;
        target.TopMargin = source.TopMargin;
        target.BottomMargin = source.BottomMargin;
        target.HeaderMargin = source.HeaderMargin;
        target.FooterMargin = source.FooterMargin;
        target.PrintGridlines = source.PrintGridlines;
        target.Zoom = source.Zoom;

        // The print area and print titles are copied only when the names match case-insensitively,
        // so a renamed sheet keeps its own.
        if (!string.Equals(sourceSheet.Name, targetSheet.Name, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        target.PrintArea = source.PrintArea;
        target.PrintTitleRows = source.PrintTitleRows;
        target.PrintTitleColumns = source.PrintTitleColumns;
    }

    private static void FinalizeImport(BelnoRex spread, Action afterImport)
    {
        var workbook = spread.Workbook;
        if (workbook == null)
        {
            return;
        }

        // Recalculation runs between the two RowColumnVisibility.Apply calls, with true before and
        // false after. afterImport runs last.
        RowColumnVisibility.Apply(workbook, true);
        workbook.Calculate();
        RowColumnVisibility.Apply(workbook, false);
        afterImport?.Invoke();
    }
}
