/*
 * Specialises the range drag for a table's rows or columns. When the drop cell lies inside the
 * table and the target lines up with the table's first column or first row, it builds a
 * TableActionsCommand that moves the grabbed table rows or columns; otherwise the base range
 * command is used. The table control replaces the worksheet as the drag's consumer object, and
 * TableSelection tells the border painter whether rows or columns are dragged.
 */
#region Using

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes;
using GrapeCity.Spreadsheet.Drawing;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    class TableDragCellRangeAdapter : DragCellRangeAdapter
    {
        private TableControl _tableControl;
        private bool _isRow;

        /// <summary>
        /// Table drags are always plain range moves, never fills; isRow selects row or column
        /// moving.
        /// </summary>
        public TableDragCellRangeAdapter(BelnoRex spread, TableControl tableControl, bool isRow)
            :base(spread,DragDropMode.Range,false)
        {
            _tableControl = tableControl;
            _isRow = isRow;
        }

        internal override TableSelection TableSelection => _isRow ? TableSelection.Row : TableSelection.Column;

        protected override Command CreateActionCommand(Reference sourceRange, Reference targetRange, int currentRow, int currentCol)
        {
            TableControl tableControl = _tableControl;
            Table table = tableControl.Source;
            Reference tableRange = table.Range;
            BelnoRex spread = _spread;
            // The table path needs the raw pointer cell inside the table; any other drop falls
            // back to the base command.
            if (tableRange.Contains(currentRow, currentCol))
            {
                TableSelection tableSelection = this.TableSelection;
                bool isRow = tableSelection == TableSelection.Row;
                if (isRow)
                {
                    // Rows move inside the table only when the target starts at the table's first
                    // column, so a target shifted sideways does not count as a row move.
                    if (currentRow >= tableRange.Row
                        && currentRow <= tableRange.Row2
                        && targetRange.Column == tableRange.Column)
                    {
                        int target = sourceRange.Row;
                        int dest;
                        // A drop on a cell's lower half inserts after that row: the next view row
                        // is mapped back to a model index, so hidden rows are skipped. Example:
                        // pointer on view row 7, lower half, gives the model index of view row 8.
                        if (_lastHistPositionOnCellPart == MousePositionOnCellPart.BottomLeft
                            || _lastHistPositionOnCellPart == MousePositionOnCellPart.BottomRight)
                        {
                            var rowLayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                            var viewIndex = rowLayoutModel.GetViewIndex(currentRow);
                            dest = rowLayoutModel.GetModelIndex(viewIndex + 1);
                        }
                        else
                        {
                            dest = currentRow;
                        }
                        int source = sourceRange.RowCount;
                        // Arguments: the table, first source row, destination row, number of rows
                        // moved, and true for rows.
                        var command = new TableActionsCommand(tableControl.Source, target, dest, source, true, ManipulationOptions.All, RangeActionsCommand.Actions.Move);
                        command.IsUIAction = true;
                        return command;
                    }
                }
                else
                {
                    if (currentCol >= tableRange.Column
                        && currentCol <= tableRange.Column2
                        && targetRange.Row == tableRange.Row)
                    {
                        int target = sourceRange.Column;
                        int dest;
                        // For columns, the right half of the pointer cell places the drop after
                        // that column, found through the next view column.
                        if (_lastHistPositionOnCellPart == MousePositionOnCellPart.BottomRight
                            || _lastHistPositionOnCellPart == MousePositionOnCellPart.TopRight)
                        {
                            var colLayoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                            var viewIndex = colLayoutModel.GetViewIndex(currentCol);
                            dest = colLayoutModel.GetModelIndex(viewIndex + 1);
                        }
                        else
                        {
                            dest = currentCol;
                        }
                        int source = sourceRange.ColumnCount;
                        // Same as the row command but with columns and false for the row flag.
                        var command = new TableActionsCommand(tableControl.Source, target, dest, source, false, ManipulationOptions.All, RangeActionsCommand.Actions.Move);
                        command.IsUIAction = true;
                        return command;
                    }
                }
            }
            return base.CreateActionCommand(sourceRange, targetRange, currentRow, currentCol);
        }

        /// <summary>
        /// DraggingBorderInfo receives the table control instead of the worksheet.
        /// </summary>
        internal override object ConsumerObject => _tableControl;
    }
}
