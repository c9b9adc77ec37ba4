using GrapeCity.Spreadsheet;
using Valrebex.Core.Infrastructure;

namespace Spreado.Navigation;

/// <summary>
/// Applies visibility markers to grid worksheets.
/// Cell A1 of a sheet containing the text "HIDE" (case-insensitive) marks the sheet
/// as conditionally hidden: rows whose column A cell is "HIDE" and columns whose row 1
/// cell is "HIDE" are hidden when <c>showAll</c> is <c>false</c>.
/// </summary>
public static class RowColumnVisibility
{
    private const int DefaultRowHeightPixels = 20;
    private const int DefaultColumnWidthPixels = 64;

    public static void Apply(IWorkbook workbook, bool showAll)
    {
        if (workbook == null)
            return;

        foreach (var worksheet in workbook.Worksheets)
        {
            // A failure on one sheet is logged and the remaining sheets are still processed.
            try
            {
                ApplySheet(worksheet, showAll);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }
    }

    private static void ApplySheet(IWorksheet worksheet, bool showAll)
    {
        // Sheets without the "HIDE" marker in A1 are never touched (so we
        // never reset any row/column the user may have hidden manually).
        if (!IsHideMarker(GetCellText(worksheet, 0, 0)))
            return;

        var usedRange = worksheet.UsedRange;
        if (usedRange == null)
            return;

        // Only rows and columns inside the used range are visited; a marker outside it has no
        // effect.
        for (var rowIndex = usedRange.Row; rowIndex <= usedRange.Row2; rowIndex++)
        {
            var rowMarked = IsHideMarker(GetCellText(worksheet, rowIndex, 0));
            // With showAll true every row in the used range is unhidden, including ones hidden by
            // hand on a marked sheet.
            var rowHidden = !showAll && rowMarked;
            var row = worksheet.Rows[rowIndex];
            // The value is assigned only when it differs, which avoids a write to the grid for
            // rows that already have the right state.
            if (row.Hidden != rowHidden)
                row.Hidden = rowHidden;
        }

        for (var columnIndex = usedRange.Column; columnIndex <= usedRange.Column2; columnIndex++)
        {
            var columnMarked = IsHideMarker(GetCellText(worksheet, 0, columnIndex));
            var columnHidden = !showAll && columnMarked;
            var column = worksheet.Columns[columnIndex];
            if (column.Hidden != columnHidden)
                column.Hidden = columnHidden;
        }
    }

    /// <summary>
    /// Restores default heights/widths on visible rows and columns whose size is 0.
    /// Hidden rows/columns are skipped so our own hide state is not affected.
    /// </summary>
    public static void RestoreZeroSizes(IWorkbook workbook)
    {
        if (workbook == null)
            return;

        foreach (var worksheet in workbook.Worksheets)
        {
            try
            {
                RestoreZeroSizesOnSheet(worksheet);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex);
            }
        }
    }

    private static void RestoreZeroSizesOnSheet(IWorksheet worksheet)
    {
        var usedRange = worksheet.UsedRange;
        if (usedRange == null)
            return;

        for (var rowIndex = usedRange.Row; rowIndex <= usedRange.Row2; rowIndex++)
        {
            var row = worksheet.Rows[rowIndex];
            // Hidden rows are skipped so rows hidden by Apply keep their hidden state, and only
            // heights of zero or less are reset.
            if (!row.Hidden && row.RowHeight <= 0)
                row.RowHeight = DefaultRowHeightPixels;
        }

        for (var columnIndex = usedRange.Column; columnIndex <= usedRange.Column2; columnIndex++)
        {
            var column = worksheet.Columns[columnIndex];
            if (!column.Hidden && column.ColumnWidth <= 0)
                column.ColumnWidth = DefaultColumnWidthPixels;
        }
    }

    private static string? GetCellText(IWorksheet worksheet, int row, int column)
    {
        return worksheet.Cells[row, column]?.Text;
    }

    private static bool IsHideMarker(string? text)
    {
        // Surrounding whitespace is ignored, so " hide " also counts as the marker.
        return string.Equals(text?.Trim(), "HIDE", StringComparison.OrdinalIgnoreCase);
    }
}
