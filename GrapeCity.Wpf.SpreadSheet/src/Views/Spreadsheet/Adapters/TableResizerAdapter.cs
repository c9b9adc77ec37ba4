/*
 * Drives dragging of a table's resize handle. Each move computes a proposed table range, stores it
 * on the spreadsheet and marks the action as table modification; release turns that range into a
 * table command. A move resizes either rows or columns, never both, depending on which axis the
 * pointer has moved further from the table's bottom-right corner in laid-out size.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class TableResizerAdapter : SelectionAdapterBase
    {
        TableResizer _tableResizer;

        /// <summary>
        /// A move to another part of the same cell yields a new proposal, because the part decides
        /// which cell boundary is targeted.
        /// </summary>
        internal override bool IsMiddleCellChangeMouseBehavior
        {
            get
            {
                return true;
            }
        }

        public TableResizerAdapter(BelnoRex spread, TableResizer tableResizer) : base (spread)
        {
            _tableResizer = tableResizer;
        }

        /// <summary>
        /// Returns null when the pointer is on the table's bottom-right corner, true (columns) when
        /// it is on the corner's row, and false (rows) when it is on the corner's column. Otherwise
        /// it measures the span between corner and pointer, excluding the corner when the pointer
        /// lies beyond it, and picks columns when width is at least height. For example, corner row
        /// 10, column 5 and pointer row 12, column 9 compare rows 11-12 with columns 6-9.
        /// </summary>
        bool? IsHorizontalResizing(int modelRow, int modelColumn)
        {
            GrapeCity.Spreadsheet.Table table = _tableResizer.SourceTable;
            Reference rng = table.Range;
            int r1 = rng.Row2;
            int c1 = rng.Column2;
            int r2 = modelRow;
            int c2 = modelColumn;
            if (r2 == r1)
            {
                if (c2 == c1)
                {
                    return null;
                }
                return true;
            }
            if (c2 == c1)
            {
                return false;
            }

            if (r1 > r2)
                Utils.Swap(ref r1, ref r2);
            else
                r1++;

            if (c1 > c2)
                Utils.Swap(ref c1, ref c2);
            else
                c1++;

            BelnoRex spread = _spread;
            ViewportType viewportType = this.Viewport.ViewportType;
            LayoutModel rowLayout = spread.LayoutData.GetRowLayoutModel(viewportType);
            LayoutModel colLayout = spread.LayoutData.GetColumnLayoutModel(viewportType);

            double height = 0;
            // A span that cannot be mapped to view indices counts as size 0.
            if (rowLayout.GetViewIndexes(ref r1, ref r2))
                height = rowLayout.GetSize(r1, r2);

            double width = 0;
            if (colLayout.GetViewIndexes(ref c1, ref c2))
                width = colLayout.GetSize(c1, c2);

            return width >= height;
        }

        /// <summary>
        /// Builds the proposed range from the pointer. Here r1 and r2 hold the table's first and
        /// last column, and c1 and c2 its first and last row.
        /// </summary>
        protected override void ProcessContinueCellSelecting(int modelRow, int modelColumn, int originalModelRow, int originalModelColumn, MousePositionOnCellPart mousePositionOnCell)
        {
            GrapeCity.Spreadsheet.Table sourceTable = _tableResizer.SourceTable;
            Reference tableRange = sourceTable.Range;

            BelnoRex spread = _spread;
            spread.InvalidateTableResizer();

            int r1 = tableRange.Column;
            int c1 = tableRange.Row;
            int r2 = tableRange.Column2;
            int c2 = tableRange.Row2;

            // A pointer in the top or left part of a cell targets the boundary before it. For
            // example, TopLeft on row 5, column 3 becomes 4 and 2, while BottomRight keeps the
            // cell.
            switch (mousePositionOnCell)
            {
                case MousePositionOnCellPart.TopLeft:
                    modelRow--;
                    modelColumn--;
                    break;
                case MousePositionOnCellPart.TopRight:
                    modelRow--;
                    break;
                case MousePositionOnCellPart.BottomLeft:
                    modelColumn--;
                    break;
            }
            // Clamps to the first sheet row and column.
            if (modelRow < 0)
            {
                modelRow = 0;
            }
            if (modelColumn < 0)
            {
                modelColumn = 0;
            }

            // On the corner itself (null), the proposal equals the current table range.
            bool? horizontalAllow = IsHorizontalResizing(modelRow, modelColumn);
            if (true == horizontalAllow)
            {
                // The new last column never precedes the first column, so at least one column
                // remains.
                r2 = Math.Max(modelColumn, tableRange.Column);
            }
            else if (false == horizontalAllow)
            {
                // The new last row never precedes the first data row. For example, a table
                // starting at row 2 with headers shown, and the pointer on row 1, gives last row
                // 3.
                c2 = Math.Max(modelRow, sourceTable.ShowHeaders ? tableRange.Row + 1 : tableRange.Row);
            }

            // The values passed are the first row, first column, last row and last column.
            spread.TableResizingRange = new RangeReference(c1, r1, c2, r2);
            spread.ResizingTable = sourceTable;
            spread.ProcessingAction = ProcessingAction.ModifyTable;
        }

        /// <summary>
        /// Turns the proposed range into a table command on release. It always clears the resize
        /// state, and refreshes volatile cells only if a command ran.
        /// </summary>
        protected override void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
        {
            Viewport viewport;

            bool actionResult = false;
            viewport = this.Viewport;
            BelnoRex spread = viewport.Spread;
            Reference resizingRange = spread.TableResizingRange;
            if (!resizingRange.IsEmpty())
            {
                GrapeCity.Spreadsheet.Table table = _tableResizer.SourceTable;
                Reference tableRange = table.Range;
                GrapeCity.Spreadsheet.Worksheet worksheet  = ((ITable)table).Worksheet as GrapeCity.Spreadsheet.Worksheet;
                CommandResult commandResult = default(CommandResult);

                // A row change is checked first; a column change applies only when the last row is
                // unchanged.
                if (resizingRange.Row2 != tableRange.Row2)
                {
                    // deltaRow is the new row count. For example, first row 2 and new last row 6
                    // give 5, or 6 when shrinking a table that shows totals.
                    int deltaRow = resizingRange.Row2 - tableRange.Row + 1;
                    if (resizingRange.Row2 < tableRange.Row2 && table.ShowTotals)
                        deltaRow++;

                    // Nothing is done when the count equals the table's current row count.
                    if (deltaRow != tableRange.RowCount)
                    {
                        LayoutModel rowLayoutModel = spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
                        int newLastRow = tableRange.Row + deltaRow;
                        // A negative view index for the new last row, or for the row right after
                        // it when that row exists, stops the resize with a warning.
                        if (rowLayoutModel.GetViewIndex(tableRange.Row + deltaRow - 1) < 0 ||
                            (newLastRow < worksheet.RowCount - 1 && rowLayoutModel.GetViewIndex(newLastRow) < 0))
                        {
                            MessageBox.Show(UI.ResourceManagers.ResizeTable.GetString("ResizeTableControl_Warning_AdjacentHiddenRow"), 
                                UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            // Columns stay as they are, and deltaRow gives the new row count.
                            TableActionsCommand command = new TableActionsCommand(table, tableRange.Column, tableRange.Column2, deltaRow); 
                            commandResult = worksheet.WorkbookSet.CommandManager.Execute(command, worksheet.Workbook, true);
                            actionResult = true;
                        }
                    }
                }
                else if (resizingRange.Column2 != tableRange.Column2)
                {
                    // Passes -1 as the row count, with a last column that never precedes the first
                    // column.
                    TableActionsCommand command = new TableActionsCommand(table, tableRange.Column, Math.Max(tableRange.Column, resizingRange.Column2), -1);
                    commandResult = worksheet.WorkbookSet.CommandManager.Execute(command, worksheet.Workbook, true);
                    actionResult = true;
                }

                // A failed command may carry its message as a string in CustomData, which is shown
                // to the user.
                if (actionResult && !commandResult.Success && commandResult.CustomData is string message)
                {
                    MessageBox.Show(message, UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            spread.ResetTableResizeState();
            if (actionResult)
            {
                spread.RefreshVolatileCells(consumerInfo.PaneRow, consumerInfo.PaneColumn);
            }
        }

        /// <summary>
        /// Diagonal resize cursor while this adapter handles the drag.
        /// </summary>
        internal override Cursor GetCursor()
        {
            return Cursors.SizeNWSE;
        }
    }
}
