/*
 * Turns mouse presses and drags on the worksheet into selections on the sheet view. On press,
 * OnAfterStartCellSelecting lets the virtual AdjustSelectionRange reshape the hit range. It then
 * adds a selection for Ctrl, extends from the active cell for Shift, or replaces all selections
 * for a plain click, and finally moves the active cell with leave and enter notifications. While
 * dragging, ProcessContinueCellSelecting passes the hit cell through the virtual
 * AdjustExtendSelection and then ExtendSelection, which stretches the active selection from the
 * active cell. On release, ProcessStopCellSelecting may run DeSelect and then fires the sheet's
 * selection change.
 */
using System;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Models;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Controls;
using GrapeCity.Wpf.SpreadSheet.UI.Controls.Spreadsheet.Wides;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Events;
using System.Windows.Input;
using GRWF = GrapeCity.Wpf.SpreadSheet.Utilities;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Extensions;
using static System.Collections.Specialized.BitVector32;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class WorksheetSelectionAdapter : SelectionAdapterBase
    {
        /// <summary>
        /// Row index reported for the new-row line. A press on it selects only that line, and Ctrl
        /// or Shift presses on it are ignored.
        /// </summary>
        private const int NewRowIndex = int.MaxValue - 1;

        /// <summary>
        /// Source of the mouse-down event; when it is an IMouseDownIconCommand that can run, it is
        /// executed after the press has been handled.
        /// </summary>
        private object _originalSource;

        public WorksheetSelectionAdapter(BelnoRex spread, object eventOriginalSource = null)
            : base(spread)
        {
            _originalSource = eventOriginalSource;
        }

        /// <summary>
        /// Expands -1 bounds into full sheet spans. For example, row -1 with columns 3 to 5 on a
        /// 100-row sheet gives rows 0 to 99 and columns 3 to 5. The result is the range later
        /// passed to NotifyUISelection.
        /// </summary>
        private GrapeCity.Spreadsheet.Reference CreateRefineRange(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, int row2, int column2)
        {
            GrapeCity.Spreadsheet.Reference range;
            if (row == -1)
            {
                if (column == -1)
                    range = new GrapeCity.Spreadsheet.Reference(0, 0, worksheet.RowCount - 1, worksheet.ColumnCount - 1);
                else
                    range = new GrapeCity.Spreadsheet.Reference(0, column, worksheet.RowCount - 1, column2);
            }
            else if (column == -1)
                range = new GrapeCity.Spreadsheet.Reference(row, 0, row2, worksheet.ColumnCount - 1);
            else
                range = new GrapeCity.Spreadsheet.Reference(row, column, row2, column2);
            return range;
        }

        protected override void OnAfterStartCellSelecting(ConsumerInfo info)
        {
            var viewport = GetViewport(info);
            var worksheet = this.Worksheet;
            var view = worksheet.View;
            var spread = this._spread;
            // The range runs from the pressed cell to the last hit cell before the virtual
            // adjustment reshapes it.
            int row = _startCellSelectingRow, row2 = _lastHitRow;
            int column = _startCellSelectingColumn, column2 = _lastHitColumn;
            AdjustSelectionRange(worksheet, ref row, ref column, ref row2, ref column2, true, info.ClickCount);
            // Modifier keys count only for the left button; a press with any other button and Ctrl
            // held is handled as a plain click.
            bool control = info.MouseButton == System.Windows.Input.MouseButton.Left && _isCtrlPress;
            bool shift = info.MouseButton == System.Windows.Input.MouseButton.Left && _isShiftPress;
            GrapeCity.Spreadsheet.Reference range = GrapeCity.Spreadsheet.Reference.Empty;
            bool isSelectNewRow = false;
            if (control)
            {
                // Control key
                if (spread.IsNewRowSelected || row == NewRowIndex)
                {
                    return;
                }
                view.AddSelection(row, column, row2, column2);
                range = CreateRefineRange(worksheet, row, column, row2, column2);
                worksheet.View.ActiveCellIndex = view.SelectionCount - 1;
            }
            else if (shift)
            {
                // Shift
                if (spread.IsNewRowSelected || row == NewRowIndex)
                {
                    return;
                }
                int originalRow;
                int originalColumn;
                // Shift extends from the active cell and returns at once, so the active cell and
                // the leave and enter notifications below are left alone.
                GetOriginalModelIndexes(info.OriginalRow, info.OriginalColumn, out originalRow, out originalColumn);
                ExtendSelection(row2, column2, originalRow, originalColumn);
                return;
            }
            else
            {
                // Left Click
                if (info.CurrentRow == NewRowIndex)
                {
                    int modelColumn;
                    // A negative column means the new row's header was pressed. The whole width is
                    // selected, and the model column of the viewport's first visible column is
                    // passed along.
                    if (column < 0)
                    {
                        modelColumn = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Column);
                        column = 0;
                        column2 = worksheet.ColumnCount - 1;
                    }
                    else
                    {
                        modelColumn = column;
                    }
                    spread.SelectNewRow(column, column2, modelColumn);
                    spread.InvalidateSelections();
                    return;
                }
                // The previous new-row state is kept because the active row computed below depends
                // on it.
                isSelectNewRow = spread.IsNewRowSelected;
                spread.IsNewRowSelected = false;
                view.ClearSelections();
                int startRow = row;
                int startCol = column;
                int endRow = row2;
                int endCol = column2;

                bool isWholeRow;
                // isWholeRow is set when row is -1 and isWholeColumn when column is -1; each
                // expands that dimension to the full sheet before the merge lookup.
                if (isWholeRow = row == -1)
                {
                    startRow = 0;
                    endRow = worksheet.RowCount - 1;
                }
                bool isWholeColumn;
                if (isWholeColumn = column == -1)
                {
                    startCol = 0;
                    endCol = worksheet.ColumnCount - 1;
                }
                var mergeCellsLayoutManager = worksheet.LayoutManager;
                // If the range overlaps a merged cell, the selection takes that merged cell's four
                // bounds instead.
                var mergeRange = mergeCellsLayoutManager.FindOverlapMergedCell(startRow, startCol, endRow, endCol);
                if (!mergeRange.IsEmpty())
                {
                    startRow = mergeRange.Row;
                    endRow = mergeRange.Row2;
                    startCol = mergeRange.Column;
                    endCol = mergeRange.Column2;
                }
                view.AddSelection(startRow, startCol, endRow, endCol);
                range = CreateRefineRange(worksheet, startRow, startCol, endRow, endCol);
                // For a header press, when the cell at the pressed index and index 0 lies in a
                // merged cell spanning across the line, the active index walks past each such
                // merged cell. If it runs off the sheet it wraps to 0, and it is then kept no
                // lower than the first visible index of the viewport.
                if ((isWholeRow || isWholeColumn) && mergeCellsLayoutManager.FindMergedCell(Math.Max(0, row), Math.Max(0, column), out var merge))
                {
                    if (isWholeColumn && merge.RowCount > 1)
                    {
                        var max = worksheet.ColumnCount;
                        do
                        {
                            column = merge.Column2 + 1;
                        } while (column < max && mergeCellsLayoutManager.FindMergedCell(row, column, out merge) && merge.RowCount > 1);
                        if (column >= max)
                        {
                            column = 0;
                        }
                        // A viewport row of -2 marks the paged footer area, where the pane's own
                        // first column is used instead of a layout index.
                        var min = viewport.Row == -2 ? worksheet.LayoutManager.GetPaneColumn(viewport.PaneColumn) :
                            spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Column);
                        if (column < min)
                        {
                            column = min;
                        }
                    }
                    else if (isWholeRow && merge.ColumnCount > 1)
                    {
                        var max = worksheet.RowCount;
                        do
                        {
                            row = merge.Row2 + 1;
                        } while (row < max && mergeCellsLayoutManager.FindMergedCell(row, column, out merge) && merge.ColumnCount > 1);
                        if (row >= max)
                        {
                            row = 0;
                        }
                        var min = viewport.Row == -2 ? worksheet.LayoutManager.GetPaneRow(viewport.PaneRow) :
                            spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Row);
                        if (row < min)
                        {
                            row = min;
                        }
                    }
                }
                worksheet.View.ActiveCellIndex = view.SelectionCount - 1;
            }
            #region 获取选中的单元格的Modle坐标 
            // With frozen panes, a press that leaves the row or column unset in the
            // AreaPosition.Right pane borrows the viewport of the AreaPosition.None pane, but only
            // when that viewport shows at least one row or column.
            if (worksheet.View.FreezePanes)
            {
                if (row == -1 && viewport.PaneRow == AreaPosition.Right)
                {
                    var currentViewportCpoy = ((SpreadsheetPane)spread.GetPane(AreaPosition.None, viewport.PaneColumn)).Viewport;
                    if (currentViewportCpoy != null && currentViewportCpoy.Row >= 0 && currentViewportCpoy.Row <= currentViewportCpoy.Row2)
                    {
                        viewport = currentViewportCpoy;
                    }
                }
                if (column == -1 && viewport.PaneColumn == AreaPosition.Right)
                {
                    var currentViewportCpoy = ((SpreadsheetPane)spread.GetPane(viewport.PaneRow, AreaPosition.None)).Viewport;
                    if (currentViewportCpoy != null && currentViewportCpoy.Column >= 0 && currentViewportCpoy.Column <= currentViewportCpoy.Column2)
                    {
                        viewport = currentViewportCpoy;
                    }
                }
            }
            // Row -1 means no row was chosen yet, so the active row comes from the viewport's top
            // visible row, turned into a model index through the cell row layout.
            if (row == -1)
            {
                var layoutModelRow = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                int layoutModelRowCount = layoutModelRow.Count;
                // After leaving a selected new row, a viewport row equal to the layout count maps
                // to the last laid-out row, or to -1 when nothing is laid out.
                if (isSelectNewRow)
                {
                    if (viewport.Row == -2)//New row in the Paged area(the footer)
                    {
                        row = worksheet.LayoutManager.GetPaneRow(viewport.PaneRow);
                        if (row == worksheet.RowCount)
                        {
                            row = layoutModelRowCount == 0 ? -1 : layoutModelRow.GetModelIndex(layoutModelRowCount - 1);
                        }
                    }
                    else
                    {
                        row = (viewport.Row == layoutModelRowCount) ?
                            layoutModelRowCount == 0 ? -1 : layoutModelRow.GetModelIndex(layoutModelRowCount - 1) :
                            layoutModelRow.GetModelIndex(viewport.Row);
                    }
                }
                else
                {
                    if (viewport.Row == -2)//New row in the Paged area(the footer)
                    {
                        row = worksheet.LayoutManager.GetPaneRow(viewport.PaneRow);
                    }
                    else
                    {
                        // A viewport row at or past the end of the layout is stepped back one
                        // before lookup, and a result equal to RowCount falls back to the last
                        // laid-out row.
                        row = viewport.Row;
                        if (row >= layoutModelRow.Count)
                        {
                            row--;
                        }
                        row = layoutModelRow.GetModelIndex(row);
                    }
                    if (row == worksheet.RowCount)
                    {
                        row = layoutModelRowCount == 0 ? -1 : layoutModelRow.GetModelIndex(layoutModelRowCount - 1);
                    }
                }
            }
            if (column == -1)
            {
                // Column -1 takes the model index of the viewport's first visible column.
                column = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Column);
            }
            // If only one index was found, the other takes the sheet's last row or last column.
            if (row < 0 && column >= 0)
            {
                row = worksheet.RowCount - 1;
            }
            else if (column < 0 && row >= 0)
            {
                column = worksheet.ColumnCount - 1;
            }
            #endregion
            #region 通知选中单元格
            // The active cell moves only for a cell inside the sheet, and only when it differs
            // from the current one.
            if(row >= 0 && column >= 0)
            {
                worksheet.View.GetActiveCell(out var r, out var c);
                if(r != row || c != column)
                {
                    int r2 = row, c2 = column;
                    // The target snaps to the top-left cell of a merged cell containing it.
                    if(worksheet.LayoutManager.FindMergedCell(row, column, out var merge))
                    {
                        r2 = merge.Row;
                        c2 = merge.Column;
                    }
                    // A true result from OnLeaveCell cancels the move, and the processing state,
                    // UI notification and icon command below are skipped.
                    if (spread.OnLeaveCell(r, c, r2, c2))
                    {
                        return;
                    }
                    worksheet.View.SetActiveCell(r2, c2);
                    spread.OnEnterCell(r2, c2);
                }
            }
            #endregion
            // ProcessingAction stays Selecting until ProcessStopCellSelecting resets it.
            spread.ProcessingAction = ProcessingAction.Selecting;
            view.NotifyUISelection(range.Row, range.Column, range.Row2, range.Column2);
            if(_originalSource is IMouseDownIconCommand com && com.CanExecute(info))
            {
                com.Execute(spread);
            }
        }

        protected override void ProcessContinueCellSelecting(int modelRow, int modelColumn,
            int originalRow, int originalColumn, MousePositionOnCellPart mousePositionOnCell)
        {
            // The virtual adjustment may pin the hit cell first; for example,
            // TableSelectionAdapter pins it to table bounds.
            this.AdjustExtendSelection(ref modelRow, ref modelColumn);
            ExtendSelection(modelRow, modelColumn, originalRow, originalColumn);
        }

        /// <summary>
        /// The active cell is the fixed corner and the given cell is the moving one, and the active
        /// selection is rewritten in place. For example, active cell (2,3) and hit (5,1) give rows
        /// 2 to 5 and columns 1 to 3.
        /// </summary>
        private void ExtendSelection(int row, int column, int originalRow, int originalColumn)
        {
            // In the new row only the column span changes. It runs between the anchor column and
            // the hit column and is redrawn only when it differs. A hit with column -1 there
            // changes nothing.
            if (row == NewRowIndex) //new row is selected
            {
                if (column != -1) //select full rows by clicking row headers
                {
                    BelnoRex spread = _spread;
                    int endColumn = spread._newRowAnchorColumn;
                    if (column > endColumn) GrapeCity.Spreadsheet.Utils.Swap(ref column, ref endColumn);

                    if (column != spread._newRowSelection.Column || endColumn != spread._newRowSelection.Column2)
                    {
                        spread._newRowSelection = new GrapeCity.Spreadsheet.Reference(NewRowIndex, column, NewRowIndex, endColumn);
                        spread.InvalidateSelections();
                    }
                    return;
                }
            }
            else
            {
                var activeSheet = this.Worksheet;
                var view = activeSheet.View;
                int row2, column2;
                // On a sheet with no rows or no columns, the fixed corner comes from the pressed
                // cell, with -1 on the empty dimension.
                if (activeSheet.RowCount == 0 || activeSheet.ColumnCount == 0)
                {
                    if (activeSheet.RowCount == 0)
                    {
                        row2 = -1;
                        column2 = _startCellSelectingColumn;
                    }
                    else
                    {
                        row2 = _startCellSelectingRow;
                        column2 = -1;
                    }
                }
                else
                {
                    view.GetActiveCell(out row2, out column2);
                }
                // A negative hit row or column sets both ends to -1, the value for every row or
                // column.
                if (row < 0)
                {
                    row = -1;
                    row2 = -1;
                }
                if (column < 0)
                {
                    column = -1;
                    column2 = -1;
                }

                if (row >= 0 && row > row2) GrapeCity.Spreadsheet.Utils.Swap(ref row, ref row2);
                if (column >= 0 && column > column2) GrapeCity.Spreadsheet.Utils.Swap(ref column, ref column2);

                // When the fixed corner and the pressed cell both have real indexes, the range
                // takes what FindMergedCell reports for it. Otherwise the shared
                // RefineContinueCellSelecting helper settles the bounds.
                if (row2 >= 0 && column2 >= 0 && _startCellSelectingRow >= 0 && _startCellSelectingColumn >= 0)
                {
                    if (activeSheet.LayoutManager.FindMergedCell(row, column, row2, column2, out var r))
                    {
                        row = r.Row;
                        column = r.Column;
                        row2 = r.Row2;
                        column2 = r.Column2;
                    }
                }
                else
                {
                    GRWF.SelectionAdapterBase.RefineContinueCellSelecting(_spread, activeSheet, originalRow, originalColumn, ref row,
                        ref column, ref row2, ref column2);
                }
                // ModifySelection rewrites the selection at the active index rather than adding a
                // new one.
                view.ModifySelection(row, column, row2, column2, activeSheet.View.ActiveCellIndex, true);
            }
        }

        protected override void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
        {
            // DeSelect is skipped while the new row is selected; a true result means selections
            // changed and must be redrawn.
            var spread = _spread;
            if (!spread.IsNewRowSelected && DeSelect())
            {
                spread.InvalidateSelections();
            }
            var worksheet = Worksheet;
            worksheet.FireSelectionChange();
            // Volatile cells are refreshed only when the consumer asks for it, using the
            // consumer's pane.
            if (consumerInfo.TriggerVolatileCellsAfterFinished)
            {
                spread.RefreshVolatileCells(consumerInfo.PaneRow, consumerInfo.PaneColumn);
            }
            spread.ProcessingAction = ProcessingAction.None;
            spread.UpdateStructureStatus(true, true);
        }
        /// <summary>
        /// Return the mouse down selection range
        /// </summary>
        internal virtual GrapeCity.Spreadsheet.Reference GetStartCellSeletingRange()
        {
            // Example: a start row of -1 with start column 4 gives rows 0 to RowCount-1 in column
            // 4.
            var ws = this.Worksheet;
            int row = _startCellSelectingRow == -1 ? 0 : _startCellSelectingRow;
            int row2 = _startCellSelectingRow == -1 ? ws.RowCount - 1 : _startCellSelectingRow;
            int column = _startCellSelectingColumn == -1 ? 0 : _startCellSelectingColumn;
            int column2 = _startCellSelectingColumn == -1 ? ws.ColumnCount - 1 : _startCellSelectingColumn;
            return new GrapeCity.Spreadsheet.Reference(row, column, row2, column2);
        }
        /// <summary>
        /// Acts only when there are at least two selections. It looks for a selection other than
        /// the active one that overlaps the pressed range and intersects the active range, then
        /// passes the pressed cell and the active range to view.Deselect. The first success stops
        /// the search. Returns true when something was deselected, so the caller redraws.
        /// </summary>
        private bool DeSelect()
        {
            var worksheet = this.Worksheet;
            var view = worksheet.View;
            var viewport = this.Viewport;
            int selectionCount = view.SelectionCount;
            if (selectionCount > 1)
            {
                bool needInvalidateCells = false;
                view.GetActiveCell(out var activeRow0, out var activeColumn0);
                var mouseDownRange = GetStartCellSeletingRange();
                int row = mouseDownRange.Row;
                int row2 = mouseDownRange.Row2;
                int column = mouseDownRange.Column;
                int column2 = mouseDownRange.Column2;
                var activeRange = view.GetSelection(view.ActiveCellIndex);
                int activeRow = activeRange.Row, activeColumn = activeRange.Column, activeRow2 = activeRange.Row2, activeColumn2 = activeRange.Column2;
                for (int i = 0; i < selectionCount; i++)
                {
                    var sel = view.GetSelection(i);
                    if (i != view.ActiveCellIndex && sel.Overlaps(row, column, row2, column2) &&
                        sel.IsIntersected(activeRow, activeColumn, activeRow2, activeColumn2))
                    {
                        if (view.Deselect(_startCellSelectingRow, _startCellSelectingColumn, activeRow, activeColumn, activeRow2, activeColumn2, false))
                        {
                            needInvalidateCells = true;
                            break;
                        }
                    }
                }

                if (needInvalidateCells)
                {
                    view.GetActiveCell(out var activeRow1, out var activeColumn1);
                    // If no selection is left, one is recreated at the active cell or its merged
                    // cell, so the view is not left without a selection.
                    if (view.SelectionCount == 0)
                    {
                        if (worksheet.LayoutManager.FindMergedCell(activeRow1, activeColumn1, out var mergeRange))
                        {
                            view.AddSelection(mergeRange.Row, mergeRange.Column, mergeRange.Row2, mergeRange.Column2);
                        }
                        else
                        {
                            view.AddSelection(activeRow1, activeColumn1, activeRow1, activeColumn1);
                        }
                        view.ActiveCellIndex = 0;
                    }
                    // When the active cell moved, the data validation indicators are refreshed and
                    // that cell is redrawn. The viewport read at entry hides its indicator if the
                    // Viewport property now returns another one.
                    if (activeRow1 != activeRow0 || activeColumn1 != activeColumn0)
                    {
                        if (viewport != this.Viewport)
                        {
                            viewport.DataValidationLayer?.HideActiveIndicator(false);
                        }
                        this.Viewport.SyncDataValidationFloatingButton(true, false, false);
                        ((WpfUIManager)worksheet.WorkbookSet.UIManager).InvalidateCell(worksheet, activeRow1, activeColumn1, activeRow1, activeColumn1);
                    }
                    worksheet.FireSelectionChange();
                }
                return needInvalidateCells;
            }
            return false;
        }
    }
}
