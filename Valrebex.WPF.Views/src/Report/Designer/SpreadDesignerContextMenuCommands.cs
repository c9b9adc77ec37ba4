/*
 * Implements the spreadsheet designer's context-menu actions: clearing, inserting and deleting
 * cells, rows and columns, sizing and hiding rows and columns, opening the format dialog, and
 * activating or deleting sheets. Most edits go through Run, which unprotects the design spread,
 * executes the change inside the context's workbook update, marks the document changed and reports
 * any exception in a message box. Cell insert and delete first measure the sheet's used bounds. A
 * selection that covers the whole vertical extent becomes a column operation, and one that covers
 * the whole horizontal extent becomes a row operation. Otherwise each area is clipped to the used
 * range and shifted, starting with the lowest area. Header menus call the Prepare…HeaderSelection
 * methods first to get the span that the row and column commands receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using Spreado.Workbooks;
using Valrebex.WPF.Views.Report.View;

namespace Valrebex.WPF.Views.Report.Designer {
    internal static class SpreadDesignerContextMenuCommands {
        internal static void ClearContents(SpreadDesignerContext context) {
            Run(context, () => {
                if (TryGetSelectionRange(context, out var range)) {
                    // The null-forgiving operator holds because TryGetSelectionRange sets range
                    // whenever it returns true.
                    range!.Clear(ManipulationOptions.ClearContents);
                }
            });
        }

        /// <summary>
        /// Alias kept so the cell-menu entry and the selection command share one implementation.
        /// </summary>
        internal static void InsertCells(SpreadDesignerContext context) => InsertSelection(context);

        internal static void InsertSelection(SpreadDesignerContext context) {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;

            var sel = ws.Selection;
            if (sel == null)
                return;

            // hasUsed is false when the sheet has no used range or only a single blank cell; the
            // bounds then default to the whole sheet.
            bool hasUsed = TryGetUsedBounds(ws, out int usedFirstRow, out int usedLastRow, out int usedFirstCol, out int usedLastCol);

            // The column check runs before the row check, so a selection covering both extents,
            // such as the whole sheet, inserts columns. Example: with used rows 2..10, an area
            // B1:C16 (rows 0..15) covers rows 2..10, so columns 1..2 are inserted whole.
            if (TryGetFullColumnSpan(ws, sel, usedFirstRow, usedLastRow, hasUsed, out var colSpan)) {
                InsertColumns(context, colSpan);
                return;
            }

            if (TryGetFullRowSpan(ws, sel, usedFirstCol, usedLastCol, hasUsed, out var rowSpan)) {
                InsertRows(context, rowSpan);
                return;
            }

            Run(context, () => {
                bool inserted = false;
                // Areas are snapshotted with ToList before any change and handled from the lowest
                // starting row upward, so shifting one area down does not move areas that are
                // still waiting to be processed.
                foreach (var area in EnumerateAreas(sel).OrderByDescending(a => a.Row).ToList()) {
                    // Areas outside the used range are skipped and partly overlapping ones are
                    // trimmed. Example: used A1:D10 (rows 0..9, cols 0..3) and area B5:F20 (rows
                    // 4..19, cols 1..5) give an insert over rows 4..9, cols 1..3.
                    if (!TryClipToUsed(area, hasUsed, usedFirstRow, usedLastRow, usedFirstCol, usedLastCol, out int firstRow, out int lastRow, out int firstColumn, out int lastColumn))
                        continue;

                    ws.Cells[firstRow, firstColumn, lastRow, lastColumn]
                        .Insert(InsertShiftDirection.Down, InsertFormatOrigin.FromLeftOrAbove);
                    inserted = true;
                }

                if (!inserted && !hasUsed)
                    sel.Insert(InsertShiftDirection.Down, InsertFormatOrigin.FromLeftOrAbove);
            });
        }

        internal static void DeleteCells(SpreadDesignerContext context) => DeleteSelection(context);

        internal static void DeleteSelection(SpreadDesignerContext context) {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;

            var sel = ws.Selection;
            if (sel == null)
                return;

            bool hasUsed = TryGetUsedBounds(ws, out int usedFirstRow, out int usedLastRow, out int usedFirstCol, out int usedLastCol);

            // Same precedence as insertion: full-height selections delete whole columns before
            // full-width selections are considered for whole rows.
            if (TryGetFullColumnSpan(ws, sel, usedFirstRow, usedLastRow, hasUsed, out var colSpan)) {
                DeleteColumns(context, colSpan);
                return;
            }

            if (TryGetFullRowSpan(ws, sel, usedFirstCol, usedLastCol, hasUsed, out var rowSpan)) {
                DeleteRows(context, rowSpan);
                return;
            }

            Run(context, () => {
                bool deleted = false;
                // Deleting from the lowest area first keeps the row positions of higher areas
                // valid while cells below them shift up.
                foreach (var area in EnumerateAreas(sel).OrderByDescending(a => a.Row).ToList()) {
                    if (!TryClipToUsed(area, hasUsed, usedFirstRow, usedLastRow, usedFirstCol, usedLastCol, out int firstRow, out int lastRow, out int firstColumn, out int lastColumn))
                        continue;

                    ws.Cells[firstRow, firstColumn, lastRow, lastColumn]
                        .Delete(DeleteShiftDirection.Up);
                    deleted = true;
                }

                if (!deleted && !hasUsed)
                    sel.Delete(DeleteShiftDirection.Up);
            });
        }

        internal static void FormatCells(SpreadDesignerContext context) {
            var spread = context.DesignSpread;
            // The format command is looked up under two names, and the method does nothing if
            // neither name resolves.
            var cmd = SpreadDesignerUiCommands.GetNamedCommand(spread, "FormatCellCommand")
                ?? SpreadDesignerUiCommands.GetNamedCommand(spread, "FormatCell");
            if (cmd == null)
                return;
            // The spread gets focus before the command runs.
            spread.Focus();
            cmd.Execute(null);
        }

        /// <summary>
        /// Keeps the current selection when its rows form one gap-free block that contains the
        /// clicked row. Example: rows 3..5 selected and row 4 clicked returns RowSpan(3, 3). A
        /// click on row 7 instead selects row 7 across all columns and returns RowSpan(7, 1).
        /// </summary>
        internal static RowSpan PrepareRowHeaderSelection(SpreadDesignerContext context, int clickedRow) {
            ReportWorkbookProtection.Unprotect(context.DesignSpread);

            var rowSelection = context.ActiveSheet?.Selection;
            if (rowSelection != null &&
                TryGetContiguousSelectedRows(rowSelection, clickedRow, out int firstRow, out int rowCount)) {
                return new RowSpan(firstRow, rowCount);
            }

            var newSpan = new RowSpan(clickedRow, 1);
            SelectFullRows(context, newSpan);
            return newSpan;
        }

        /// <summary>
        /// The row range is inclusive, so the last row is StartRow + Count - 1; Count 2 from row 4
        /// gives rows 4..5.
        /// </summary>
        internal static void InsertRows(SpreadDesignerContext context, RowSpan span) => Run(context, () => {
            context.ActiveSheet?.Rows[span.StartRow, span.StartRow + span.Count - 1]
                .Insert(InsertShiftDirection.Auto, InsertFormatOrigin.FromLeftOrAbove);
        });

        internal static void DeleteRows(SpreadDesignerContext context, RowSpan span) => Run(context, () => {
            context.ActiveSheet?.Rows[span.StartRow, span.StartRow + span.Count - 1]
                .Delete(DeleteShiftDirection.Auto);
        });

        /// <summary>
        /// Clears every column of the spanned rows, from column 0 through the sheet's last column
        /// index.
        /// </summary>
        internal static void ClearRows(SpreadDesignerContext context, RowSpan span) => Run(context, () => {
            context.ActiveSheet?.Cells[
                    span.StartRow,
                    0,
                    span.StartRow + span.Count - 1,
                    LastColumnIndex(context)]
                .Clear(ManipulationOptions.ClearContents);
        });

        internal static void SetRowHeight(SpreadDesignerContext context, RowSpan span) {
            // Falls back to 20 when no sheet is active, and the dialog opens with that value.
            double curH = context.ActiveSheet?.Rows[span.StartRow].RowHeight ?? 20;
            if (!TryPromptDouble("Row height (points)", curH, context.OwnerWindow, out double value))
                return;

            Run(context, () => {
                // The entered value is rounded to whole points, for example 14.6 becomes 15, and
                // every row in the span gets the same height.
                int pt = (int)Math.Round(value);
                for (int r = span.StartRow; r < span.StartRow + span.Count; r++)
                    context.ActiveSheet!.Rows[r].RowHeight = pt;
            });
        }

        internal static void HideRows(SpreadDesignerContext context, RowSpan span) => Run(context, () => {
            for (int r = span.StartRow; r < span.StartRow + span.Count; r++)
                context.ActiveSheet!.Rows[r].Hidden = true;
        });

        /// <summary>
        /// Ignores any span and unhides every row of the active sheet, one row at a time up to
        /// RowCount.
        /// </summary>
        internal static void UnhideRows(SpreadDesignerContext context) => Run(context, () => {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;
            int n = ws.RowCount;
            for (int r = 0; r < n; r++)
                ws.Rows[r].Hidden = false;
        });

        /// <summary>
        /// Column counterpart of PrepareRowHeaderSelection. For example, with columns 1..2 and 4
        /// selected, a click on column 2 does not find one gap-free block, so only column 2 is
        /// selected and returned.
        /// </summary>
        internal static ColSpan PrepareColumnHeaderSelection(SpreadDesignerContext context, int clickedColumn) {
            ReportWorkbookProtection.Unprotect(context.DesignSpread);

            var colSel = context.ActiveSheet?.Selection;
            if (colSel != null &&
                TryGetContiguousSelectedColumns(colSel, clickedColumn, out int firstCol, out int colCount)) {
                return new ColSpan(firstCol, colCount);
            }

            var newSpan = new ColSpan(clickedColumn, 1);
            SelectFullColumns(context, newSpan);
            return newSpan;
        }

        internal static void InsertColumns(SpreadDesignerContext context, ColSpan span) => Run(context, () => {
            context.ActiveSheet?.Columns[span.StartColumn, span.StartColumn + span.Count - 1]
                .Insert(InsertShiftDirection.Auto, InsertFormatOrigin.FromLeftOrAbove);
        });

        internal static void DeleteColumns(SpreadDesignerContext context, ColSpan span) => Run(context, () => {
            context.ActiveSheet?.Columns[span.StartColumn, span.StartColumn + span.Count - 1]
                .Delete(DeleteShiftDirection.Auto);
        });

        /// <summary>
        /// Clears all rows of the spanned columns, from row 0 through the sheet's last row index.
        /// </summary>
        internal static void ClearColumns(SpreadDesignerContext context, ColSpan span) => Run(context, () => {
            context.ActiveSheet?.Cells[
                    0,
                    span.StartColumn,
                    LastRowIndex(context),
                    span.StartColumn + span.Count - 1]
                .Clear(ManipulationOptions.ClearContents);
        });

        internal static void SetColumnWidth(SpreadDesignerContext context, ColSpan span) {
            // Falls back to 64 when no sheet is active.
            double curW = context.ActiveSheet?.Columns[span.StartColumn].ColumnWidth ?? 64;
            if (!TryPromptDouble("Column width (points)", curW, context.OwnerWindow, out double value))
                return;

            Run(context, () => {
                int pt = (int)Math.Round(value);
                for (int c = span.StartColumn; c < span.StartColumn + span.Count; c++)
                    context.ActiveSheet!.Columns[c].ColumnWidth = pt;
            });
        }

        internal static void HideColumns(SpreadDesignerContext context, ColSpan span) => Run(context, () => {
            for (int c = span.StartColumn; c < span.StartColumn + span.Count; c++)
                context.ActiveSheet!.Columns[c].Hidden = true;
        });

        /// <summary>
        /// Unhides every column of the active sheet, whatever was selected.
        /// </summary>
        internal static void UnhideColumns(SpreadDesignerContext context) => Run(context, () => {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;
            int n = ws.ColumnCount;
            for (int c = 0; c < n; c++)
                ws.Columns[c].Hidden = false;
        });

        /// <summary>
        /// A blank or unresolved sheet name leaves the active sheet unchanged.
        /// </summary>
        internal static void ActivateSheet(SpreadDesignerContext context, SpreadHitInfo hit) {
            var sheetName = ResolveSheetName(context, hit);
            if (!string.IsNullOrWhiteSpace(sheetName)) {
                ActivateSheetByName(context, sheetName!);
            }
        }

        internal static string? ResolveSheetName(SpreadDesignerContext context, SpreadHitInfo hit) {
            return ResolveSheet(context, hit)?.Name;
        }

        /// <summary>
        /// The target sheet is activated and the UI flushed before the confirmation appears. No is
        /// the default button, and any answer other than Yes cancels.
        /// </summary>
        internal static void DeleteSheet(SpreadDesignerContext context, string? sheetName) {
            if (string.IsNullOrWhiteSpace(sheetName))
                return;

            ActivateSheetByName(context, sheetName);
            FlushSpreadUi(context);

            var quoted = "'" + sheetName + "'";
            if (MessageBox.Show(
                    context.OwnerWindow,
                    $"Permanently delete worksheet {quoted}?",
                    "Delete Sheet",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) != MessageBoxResult.Yes) {
                return;
            }

            Run(context, () => {
                var wb = context.Workbook;
                if (wb == null)
                    return;
                // Deletion of the only remaining worksheet is refused with an information message.
                if (wb.Worksheets.Count <= 1) {
                    MessageBox.Show(
                        context.OwnerWindow,
                        "A workbook must contain at least one worksheet.",
                        "Valrebex",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                wb.Worksheets[sheetName].Delete();
            });
        }

        private static void ActivateSheetByName(SpreadDesignerContext context, string sheetName) {
            var wb = context.Workbook;
            if (wb == null)
                return;

            // The spread is unprotected before the sheet switch is made.
            ReportWorkbookProtection.Unprotect(context.DesignSpread);
            ReportViewStateStore.TryActivateSheet(wb, sheetName);
        }

        /// <summary>
        /// UpdateLayout forces a layout pass. The synchronous Invoke of an empty delegate at Render
        /// priority then waits until the dispatcher has handled its pending work of that priority
        /// or higher, so a following modal dialog appears over a repainted sheet.
        /// </summary>
        internal static void FlushSpreadUi(SpreadDesignerContext context) {
            var spread = context.DesignSpread;
            spread.UpdateLayout();
            spread.Dispatcher.Invoke(static () => { }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Resolution order: the hit's sheet name, then its sheet index if it is within the
        /// worksheet count, then the active sheet. With no workbook the active sheet is returned
        /// directly.
        /// </summary>
        private static IWorksheet? ResolveSheet(SpreadDesignerContext context, SpreadHitInfo hit) {
            var wb = context.Workbook;
            if (wb == null)
                return context.ActiveSheet;

            if (!string.IsNullOrWhiteSpace(hit.SheetName)) {
                try {
                    return wb.Worksheets[hit.SheetName!];
                } catch (ArgumentException) {
                    // Hit sheet name is stale or unavailable; fall through to sheet index resolution.
                }
            }

            if (hit.SheetIndex >= 0 && hit.SheetIndex < wb.Worksheets.Count)
                return wb.Worksheets[hit.SheetIndex];

            return context.ActiveSheet;
        }

        /// <summary>
        /// The spread is unprotected before the change, and MarkDocumentChanged is reached only if
        /// the action returns without throwing. Any exception is shown as an error message with no
        /// owner window instead of propagating.
        /// </summary>
        private static void Run(SpreadDesignerContext context, Action action) {
            try {
                ReportWorkbookProtection.Unprotect(context.DesignSpread);
                context.RunInWorkbookUpdate(action);
                context.MarkDocumentChanged();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Valrebex", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Collects every row touched by any area into a set, with Row2 as the inclusive end. The
        /// set is gap-free when max - min + 1 equals its size: {2,3,4} gives 4 - 2 + 1 = 3, which
        /// passes, while {2,4} gives 3 against 2 and fails.
        /// </summary>
        private static bool TryGetContiguousSelectedRows(IRange selection, int clickedRow, out int firstRow, out int rowCount) {
            firstRow = 0;
            rowCount = 0;

            var rows = new HashSet<int>();
            var areas = selection.Areas;
            if (areas.Count > 0) {
                for (int i = 0; i < areas.Count; i++) {
                    IRange range = areas[i];
                    for (int r = range.Row; r <= range.Row2; r++)
                        rows.Add(r);
                }
            }
            else {
                for (int r = selection.Row; r <= selection.Row2; r++)
                    rows.Add(r);
            }

            if (rows.Count == 0 || !rows.Contains(clickedRow))
                return false;

            int min = rows.Min();
            int max = rows.Max();
            if (max - min + 1 != rows.Count)
                return false;

            firstRow = min;
            rowCount = rows.Count;
            return true;
        }

        /// <summary>
        /// Selects the span across every column, from column 0 to the last column index.
        /// </summary>
        private static void SelectFullRows(SpreadDesignerContext context, RowSpan span) {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;

            int lastColumn = LastColumnIndex(context);
            ws.Cells[span.StartRow, 0, span.StartRow + span.Count - 1, lastColumn].Select();
        }

        /// <summary>
        /// Same test as the row version, applied to Column..Column2 of each area.
        /// </summary>
        private static bool TryGetContiguousSelectedColumns(IRange selection, int clickedColumn, out int firstColumn, out int columnCount) {
            firstColumn = 0;
            columnCount = 0;

            var cols = new HashSet<int>();
            var areas = selection.Areas;
            if (areas.Count > 0) {
                for (int i = 0; i < areas.Count; i++) {
                    IRange range = areas[i];
                    for (int c = range.Column; c <= range.Column2; c++)
                        cols.Add(c);
                }
            }
            else {
                for (int c = selection.Column; c <= selection.Column2; c++)
                    cols.Add(c);
            }

            if (cols.Count == 0 || !cols.Contains(clickedColumn))
                return false;

            int min = cols.Min();
            int max = cols.Max();
            if (max - min + 1 != cols.Count)
                return false;

            firstColumn = min;
            columnCount = cols.Count;
            return true;
        }

        /// <summary>
        /// Selects the span down every row, from row 0 to the last row index.
        /// </summary>
        private static void SelectFullColumns(SpreadDesignerContext context, ColSpan span) {
            var ws = context.ActiveSheet;
            if (ws == null)
                return;

            int lastRow = LastRowIndex(context);
            ws.Cells[0, span.StartColumn, lastRow, span.StartColumn + span.Count - 1].Select();
        }

        /// <summary>
        /// Returns false when there is no active sheet or selection, and range then stays null.
        /// </summary>
        private static bool TryGetSelectionRange(SpreadDesignerContext context, out IRange? range) {
            range = null;
            var ws = context.ActiveSheet;
            if (ws == null)
                return false;
            var sel = ws.Selection;
            if (sel == null)
                return false;
            range = sel;
            return true;
        }

        /// <summary>
        /// When Areas is empty the selection itself is treated as the only area, so every selection
        /// yields at least one range.
        /// </summary>
        private static IEnumerable<IRange> EnumerateAreas(IRange selection) {
            if (selection.Areas.Count > 0) {
                for (int areaIndex = 0; areaIndex < selection.Areas.Count; areaIndex++)
                    yield return selection.Areas[areaIndex];
            } else {
                yield return selection;
            }
        }

        /// <summary>
        /// Every area must cover the sheet's vertical extent, and a single area that does not makes
        /// the result false. The union of their columns must also have no gaps. Column +
        /// ColumnCount is an exclusive end, so the loop covers the area's columns exactly.
        /// </summary>
        private static bool TryGetFullColumnSpan(
            IWorksheet worksheet,
            IRange selection,
            int usedFirstRow,
            int usedLastRow,
            bool hasUsed,
            out ColSpan span) {

            span = default;
            var columns = new SortedSet<int>();
            foreach (var area in EnumerateAreas(selection)) {
                if (!SpansVerticalExtent(worksheet, area, usedFirstRow, usedLastRow, hasUsed))
                    return false;
                for (int c = area.Column; c < area.Column + area.ColumnCount; c++)
                    columns.Add(c);
            }

            if (columns.Count == 0)
                return false;

            int min = columns.Min();
            int max = columns.Max();
            if (max - min + 1 != columns.Count)
                return false;

            span = new ColSpan(min, columns.Count);
            return true;
        }

        /// <summary>
        /// Mirror of TryGetFullColumnSpan: each area must cover the horizontal extent, and the
        /// union of rows must have no gaps.
        /// </summary>
        private static bool TryGetFullRowSpan(
            IWorksheet worksheet,
            IRange selection,
            int usedFirstCol,
            int usedLastCol,
            bool hasUsed,
            out RowSpan span) {

            span = default;
            var rows = new SortedSet<int>();
            foreach (var area in EnumerateAreas(selection)) {
                if (!SpansHorizontalExtent(worksheet, area, usedFirstCol, usedLastCol, hasUsed))
                    return false;
                for (int r = area.Row; r < area.Row + area.RowCount; r++)
                    rows.Add(r);
            }

            if (rows.Count == 0)
                return false;

            int min = rows.Min();
            int max = rows.Max();
            if (max - min + 1 != rows.Count)
                return false;

            span = new RowSpan(min, rows.Count);
            return true;
        }

        /// <summary>
        /// The out bounds are first set to the whole sheet, so callers get usable values even when
        /// this returns false. Math.Max keeps them at 0 when a sheet reports no rows or columns.
        /// </summary>
        private static bool TryGetUsedBounds(IWorksheet worksheet, out int firstRow, out int lastRow, out int firstColumn, out int lastColumn) {
            firstRow = 0;
            lastRow = Math.Max(0, worksheet.RowCount - 1);
            firstColumn = 0;
            lastColumn = Math.Max(0, worksheet.ColumnCount - 1);

            var used = worksheet.UsedRange;
            if (used == null || IsTrivialEmptyUsedRange(used))
                return false;

            firstRow = used.Row;
            lastRow = used.Row2;
            firstColumn = used.Column;
            lastColumn = used.Column2;
            return true;
        }

        /// <summary>
        /// A used range larger than one cell always counts as real content. A single cell counts as
        /// empty only when it has no formula and its text is blank. Comparing HasFormula with !=
        /// true treats both false and null as no formula.
        /// </summary>
        private static bool IsTrivialEmptyUsedRange(IRange used) {
            int rowSpan = used.Row2 - used.Row + 1;
            int colSpan = used.Column2 - used.Column + 1;
            if (rowSpan * colSpan > 1)
                return false;

            return used.Cells[0, 0].HasFormula != true &&
                   string.IsNullOrWhiteSpace(used.Cells[0, 0].Text);
        }

        /// <summary>
        /// True when the area runs from row 0 to the sheet's last row, or, if a used range exists,
        /// when it covers every used row. Example: with 100 rows, rows 0..99 pass; with used rows
        /// 5..20, rows 3..25 also pass.
        /// </summary>
        private static bool SpansVerticalExtent(
            IWorksheet worksheet,
            IRange area,
            int usedFirstRow,
            int usedLastRow,
            bool hasUsed) {
            int lastRow = area.Row + area.RowCount - 1;
            if (area.Row <= 0 && lastRow >= worksheet.RowCount - 1)
                return true;

            return hasUsed && area.Row <= usedFirstRow && lastRow >= usedLastRow;
        }

        /// <summary>
        /// Horizontal counterpart: full sheet width, or, if a used range exists, every used column.
        /// </summary>
        private static bool SpansHorizontalExtent(
            IWorksheet worksheet,
            IRange area,
            int usedFirstCol,
            int usedLastCol,
            bool hasUsed) {
            int lastCol = area.Column + area.ColumnCount - 1;
            if (area.Column <= 0 && lastCol >= worksheet.ColumnCount - 1)
                return true;

            return hasUsed && area.Column <= usedFirstCol && lastCol >= usedLastCol;
        }

        /// <summary>
        /// Without a used range the area is returned unchanged. Otherwise it is intersected with
        /// the used bounds, and false means the intersection is empty, for example area rows 12..15
        /// against used rows 0..9.
        /// </summary>
        private static bool TryClipToUsed(
            IRange area,
            bool hasUsed,
            int usedFirstRow,
            int usedLastRow,
            int usedFirstCol,
            int usedLastCol,
            out int firstRow,
            out int lastRow,
            out int firstColumn,
            out int lastColumn) {

            firstRow = area.Row;
            lastRow = area.Row + area.RowCount - 1;
            firstColumn = area.Column;
            lastColumn = area.Column + area.ColumnCount - 1;

            if (!hasUsed)
                return true;

            firstRow = Math.Max(firstRow, usedFirstRow);
            lastRow = Math.Min(lastRow, usedLastRow);
            firstColumn = Math.Max(firstColumn, usedFirstCol);
            lastColumn = Math.Min(lastColumn, usedLastCol);
            return firstRow <= lastRow && firstColumn <= lastColumn;
        }

        /// <summary>
        /// With no active sheet the count defaults to 1, so the index is 0. Math.Max also keeps an
        /// empty sheet at 0.
        /// </summary>
        private static int LastRowIndex(SpreadDesignerContext context) {
            int n = context.ActiveSheet?.RowCount ?? 1;
            return Math.Max(0, n - 1);
        }

        private static int LastColumnIndex(SpreadDesignerContext context) {
            int n = context.ActiveSheet?.ColumnCount ?? 1;
            return Math.Max(0, n - 1);
        }

        /// <summary>
        /// value keeps the current figure when the dialog is cancelled. ShowDialog returns a
        /// nullable bool, and only an explicit true counts as accepted.
        /// </summary>
        private static bool TryPromptDouble(string title, double current, Window owner, out double value) {
            value = current;
            var dlg = new SpreadDesignerMeasurementDialog(title, current) {
                Owner = owner
            };
            if (dlg.ShowDialog() != true)
                return false;
            value = dlg.Value;
            return true;
        }
    }
}
