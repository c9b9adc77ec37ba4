/*
 * Makes worksheet mouse selections follow the bounds of a table. A row pick spans the table's
 * columns, and a column pick steps between the table's data rows, its full rows and the sheet
 * column. A whole pick covers the table's width, and move mode takes the entire table range. On
 * mouse down the adapter calls AdjustTableSelectionRange, stores the returned
 * TableColumnSelectingMode in a field and gives that mode to AdjustExtendSelection during the
 * drag, so the mouse-down step must run first. In move mode, and when the drag step returns false,
 * the worksheet adapter's own rule runs instead.
 */
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Extensions;
using System;
using System.Windows;
using GRWF = GrapeCity.Wpf.SpreadSheet.Utilities;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class TableSelectionAdapter : WorksheetSelectionAdapter
    {
        /// <summary>
        /// Bound to one table control for the adapter's lifetime; its SelectionMode and Source are
        /// read fresh on every call, so a change in either takes effect on the next mouse event.
        /// </summary>
        TableControl _tableControl;
        /// <summary>
        /// Chosen on mouse down by AdjustSelectionRange and read while dragging by
        /// AdjustExtendSelection; in move mode it is not reassigned and keeps its previous value.
        /// </summary>
        TableColumnSelectingMode _tableColumnSelectingMode;

        internal TableSelection TableSelectionMode => this._tableControl.SelectionMode;
        internal GrapeCity.Spreadsheet.Reference TableRange => this._tableControl.Source.Range;

        public TableSelectionAdapter(BelnoRex spread, TableControl tableControl)
            : base(spread)
        {
            _tableControl = tableControl;
        }

        protected override void AdjustSelectionRange(GrapeCity.Spreadsheet.Worksheet worksheet,
            ref int row, ref int column, ref int row2, ref int column2,
            bool startCellSelecting, int clickCount = 1)
        {
            // Outside move mode the table reshapes the range and the returned mode is kept for the
            // drag; in move mode the worksheet rule applies, passing a click count of one.
            if (_tableControl.SelectionMode != TableSelection.Move)
            {
                _tableColumnSelectingMode = this._tableControl.AdjustTableSelectionRange(this._spread, 
                    ref row, ref column, ref row2, ref column2, startCellSelecting);
            }
            else
            {
                base.AdjustSelectionRange(worksheet, ref row, ref column, ref row2, ref column2, startCellSelecting, 1);
            }
        }

        protected override void AdjustExtendSelection(ref int row2, ref int column2)
        {
            // The table rule returns false in move mode and for a column pick whose mode is None,
            // and only then does the base extension run.
            if (!this._tableControl.AdjustExtendSelection(this._tableColumnSelectingMode, ref row2, ref column2))
            {
                base.AdjustExtendSelection(ref row2, ref column2);
            }
        }
        /// <summary>
        /// Reshapes the mouse-down range by table mode, so that DeSelect tests other selections
        /// against the area a table click actually covers rather than the single pressed cell.
        /// </summary>
        internal override GrapeCity.Spreadsheet.Reference GetStartCellSeletingRange()
        {
            var table = this._tableControl.Source;
            var ws = this.Worksheet;
            var view = ws.View;
            var range = table.Range;
            // The base range already turns a -1 start row or column into the full sheet span.
            var selectRange = base.GetStartCellSeletingRange();
            int row = selectRange.Row, row2 = selectRange.Row2, column = selectRange.Column, column2 = selectRange.Column2;
            switch(this._tableControl.SelectionMode)
            {
                case TableSelection.Row:
                    // A row pick keeps the pressed rows and widens the columns to the table's
                    // first and last column.
                    column = range.Column;
                    column2 = range.Column2;
                    break;
                case TableSelection.Column:
                    // Top and bottom skip the header and totals rows when they are shown; for
                    // example, a table on rows 4 to 10 with both shown gives data rows 5 to 9.
                    if (table.ShowHeaders || table.ShowTotals)
                    {
                        int top = range.Row + (table.ShowHeaders ? 1 : 0);
                        int bottom = range.Row2 + (table.ShowTotals ? -1 : 0);
                        bool isDataOnly = false;
                        // If any current selection is exactly the data rows of the pressed
                        // columns, the range becomes the full table rows. Otherwise it is the data
                        // rows only. This matches the two-step toggle the mouse-down rule applies.
                        for (int i = 0, count = view.SelectionCount; i < count; i++)
                        {
                            selectRange = view.GetSelection(i);
                            if(selectRange.Equals(new GrapeCity.Spreadsheet.Reference(top, column, bottom, column2)))
                            {
                                row = range.Row;
                                row2 = range.Row2;
                                isDataOnly = true;
                                break;
                            }
                        }
                        if(!isDataOnly)
                        {
                            row = top;
                            row2 = bottom;
                        }
                    }
                    else
                    {
                        // With no header or totals row, only the bottom moves to the table's last
                        // row; the top stays at the pressed row.
                        row2 = range.Row2;
                    }
                    break;
                case TableSelection.Whole:
                    // Whole works like Column, but the data-row test and the resulting range cover
                    // every table column.
                    if(table.ShowHeaders || table.ShowTotals)
                    {
                        int top = range.Row + (table.ShowHeaders ? 1 : 0);
                        int bottom = range.Row2 + (table.ShowTotals ? -1 : 0);
                        bool isDataOnly = false;
                        for (int i = 0, count = view.SelectionCount; i < count; i++)
                        {
                            selectRange = view.GetSelection(i);
                            if (selectRange.Equals(new GrapeCity.Spreadsheet.Reference(top, range.Column, bottom, range.Column2)))
                            {
                                row = range.Row;
                                row2 = range.Row2;
                                isDataOnly = true;
                                break;
                            }
                        }
                        if (!isDataOnly)
                        {
                            row = top;
                            row2 = bottom;
                        }
                    }
                    else
                    {
                        row2 = range.Row2;
                    }
                    column = range.Column;
                    column2 = range.Column2;
                    break;
                case TableSelection.Move:
                    // Move mode always reports the entire table range, whatever was pressed.
                    row = range.Row;
                    column = range.Column;
                    row2 = range.Row2;
                    column2 = range.Column2;
                    break;
            }
            return new GrapeCity.Spreadsheet.Reference(row, column, row2, column2);
        }
    }
    /// <summary>
    /// Extension methods that hold the table selection rules; each reads the table control's Source
    /// and SelectionMode and writes the adjusted bounds back through its ref parameters.
    /// </summary>
    internal static class TableAdapterExtensions
    {
        /// <summary>
        /// Drag rule for a column pick that started on a header. DataOnly stops the drag row at the
        /// last data row, TableColumn stops it at the table's last row, and SheetColumn sets -1,
        /// the value the selection code reads as every row. Any other mode or pick returns false so
        /// the caller applies its own rule. column2 is never changed here.
        /// </summary>
        internal static bool AdjustTableHeaderExtendSelection(this TableControl tableControl, TableColumnSelectingMode tableColumnSelectingMode,
            ref int row2, ref int column2)
        {
            var table = tableControl.Source;
            var range = table.Range;
            var tableSelecting = tableControl.SelectionMode;
            if (tableSelecting == TableSelection.Column)
            {
                switch (tableColumnSelectingMode)
                {
                    case TableColumnSelectingMode.DataOnly:
                        // With totals shown the drag row is one above the table's last row; for
                        // example, 9 for a table ending at row 10.
                        row2 = range.Row2 - (table.ShowTotals ? 1 : 0);
                        break;
                    case TableColumnSelectingMode.TableColumn:
                        row2 = range.Row2;
                        break;
                    case TableColumnSelectingMode.SheetColumn:
                        row2 = -1;
                        break;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Adjusts the mouse's current row and column while dragging. Row picks pin the column to
        /// the table's last column. Column picks set the row from the mouse-down mode. Whole picks
        /// pin both to the table's bottom-right corner, or to the last data row when the mode is
        /// DataOnly. Returns true when it set the values, and false in move mode or when a column
        /// pick has mode None.
        /// </summary>
        internal static bool AdjustExtendSelection(this TableControl tableControl, TableColumnSelectingMode tableColumnSelectingMode,
            ref int row2, ref int column2)
        {
            var table = tableControl.Source;
            var range = table.Range;
            var tableMode = tableControl.SelectionMode;
            switch (tableMode)
            {
                case TableSelection.Row:
                    column2 = range.Column2;
                    break;
                case TableSelection.Column:
                    switch (tableColumnSelectingMode)
                    {
                        case TableColumnSelectingMode.DataOnly:
                            row2 = range.Row2 - (table.ShowTotals ? 1 : 0);
                            break;
                        case TableColumnSelectingMode.TableColumn:
                            row2 = range.Row2;
                            break;
                        case TableColumnSelectingMode.SheetColumn:
                            // -1 makes ExtendSelection take every row of the dragged columns.
                            row2 = -1;
                            break;
                        case TableColumnSelectingMode.None:
                        default:
                            return false;
                    }
                    break;
                case TableSelection.Whole:
                    // Any whole-pick mode other than DataOnly, None included, runs the drag to the
                    // table's last row and column.
                    if (tableColumnSelectingMode != TableColumnSelectingMode.DataOnly)
                    {
                        row2 = range.Row2;
                        column2 = range.Column2;
                    }
                    else
                    {
                        row2 = range.Row2 - (table.ShowTotals ? 1 : 0);
                        column2 = range.Column2;
                    }
                    break;
                case TableSelection.Move:
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Header-press variant of the column rule that cycles three steps. The first press takes
        /// the data rows only. If the data rows are already selected, it takes the full table
        /// column. If the full table column or the whole sheet column is already selected, it takes
        /// SheetColumn. For SheetColumn, for any pick other than Column and for a table without
        /// header or totals rows, the bounds are left untouched and continueCallAdjustBase tells
        /// the caller to run the worksheet rule.
        /// </summary>
        internal static TableColumnSelectingMode AdjustTableHeaderSelectionRange(this TableControl tableControl, BelnoRex spread,
            ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, bool formulaChoosing,
            out bool continueCallAdjustBase, bool isDoubleClick = false)
        {
            var table = tableControl.Source;
            var range = table.Range;
            var ws = spread.ActiveSheet;
            var view = ws.View;
            TableColumnSelectingMode tableColumnSelectingMode = TableColumnSelectingMode.None;
            continueCallAdjustBase = false;
            var tableSelecting = tableControl.SelectionMode;
            if (tableSelecting == TableSelection.Column)
            {
                if (table.ShowHeaders || table.ShowTotals)
                {
                    // A double click goes straight to the sheet-column step without looking at the
                    // current selection.
                    if(isDoubleClick)
                    {
                        tableColumnSelectingMode = TableColumnSelectingMode.SheetColumn;
                        continueCallAdjustBase = true;
                    }
                    else
                    {
                        int top = range.Row + (table.ShowHeaders ? 1 : 0);
                        int bottom = range.Row2 + (table.ShowTotals ? -1 : 0);
                        bool isDataOnly = false;
                        // While a formula is being built, the last appended formula reference
                        // takes the place of the view selection, and it is used only when it is
                        // the sole formula selection item.
                        if (formulaChoosing)
                        {
                            var request = spread.FormulaSelectionFeauture;
                            var items = spread.FormulaSelectionFeauture.FormulaSelectionItems;
                            FormulaSelectionItem lastAppendingItem = request.GetLastAppendingItem();
                            if (startCellSelecting)
                            {
                                if(items.Count == 1 && lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    // The expected reference reuses the last range's own relation
                                    // values, so the test turns on its rows and column alone.
                                    if (lastRange.Equals(new CalcEngine.RangeReference(top, column, lastRange.TopLeft.Relation, 
                                        bottom, column, lastRange.BottomRight.Relation)))
                                    {
                                        row = range.Row;
                                        row2 = range.Row2;
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                    else if (lastRange.Equals(new CalcEngine.RangeReference(range.Row, column, lastRange.TopLeft.Relation, 
                                        range.Row2, column, lastRange.BottomRight.Relation)) ||
                                        lastRange.Equals(new CalcEngine.RangeReference(0, column,
                                        lastRange.TopLeft.Relation, ws.RowCount - 1, column,
                                        lastRange.BottomRight.Relation)))
                                    {
                                        tableColumnSelectingMode = TableColumnSelectingMode.SheetColumn;
                                        continueCallAdjustBase = true;
                                    }
                                }
                            }
                            else
                            {
                                // On later calls in the same formula pick, the rows come from the
                                // last reference. A full sheet column stays on the sheet step;
                                // anything else is treated as the table-column step with those
                                // rows.
                                if (items.Count == 1 && lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    row = lastRange.Row;
                                    row2 = lastRange.Row2;
                                    if (row == 0 && row2 == ws.RowCount - 1)
                                    {
                                        tableColumnSelectingMode = TableColumnSelectingMode.SheetColumn;
                                        continueCallAdjustBase = true;
                                    }
                                    else
                                    {
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside formula entry, the first view selection that matches a known
                            // step decides the next one. For example, with table rows 4 to 10,
                            // header and totals shown, and column 6, a selection of rows 5 to 9 in
                            // column 6 yields rows 4 to 10 and TableColumn. A selection of rows 4
                            // to 10, or 0 to RowCount-1, yields SheetColumn.
                            for (int i = 0, count = view.SelectionCount; i < count; i++)
                            {
                                var r = view.GetSelection(i);
                                if (r.Equals(new GrapeCity.Spreadsheet.Reference(top, column, bottom, column)))
                                {
                                    row = range.Row;
                                    row2 = range.Row2;
                                    tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                    isDataOnly = true;
                                    break;
                                }
                                else if (r.Equals(new GrapeCity.Spreadsheet.Reference(range.Row, column, range.Row2, column)) ||
                                    r.Equals(new GrapeCity.Spreadsheet.Reference(0, column, ws.RowCount - 1, column)))
                                {
                                    tableColumnSelectingMode = TableColumnSelectingMode.SheetColumn;
                                    continueCallAdjustBase = true;
                                    break;
                                }
                            }
                        }
                        // With no match and no sheet step this is a first press, which selects
                        // from the top to the bottom data row with mode DataOnly.
                        if (!isDataOnly && !continueCallAdjustBase)
                        {
                            row = top;
                            row2 = bottom;
                            tableColumnSelectingMode = TableColumnSelectingMode.DataOnly;
                        }
                    }
                }
                else
                {
                    continueCallAdjustBase = true;
                }
            }
            else
            {
                continueCallAdjustBase = true;
            }
            return tableColumnSelectingMode;
        }
        /// <summary>
        /// Mouse-down rule the adapter uses for every mode but move. It reshapes the four bounds in
        /// place and returns the mode the drag will keep. Its column and whole picks have only two
        /// steps, data rows then full table rows, and it has no flag to hand control back to the
        /// caller.
        /// </summary>
        internal static TableColumnSelectingMode AdjustTableSelectionRange(this TableControl tableControl, BelnoRex spread,
            ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, bool formulaChoosing = false)
        {
            TableColumnSelectingMode tableColumnSelectingMode = TableColumnSelectingMode.None;
            var table = tableControl.Source;
            var ws = spread.ActiveSheet;
            var view = ws.View;
            var range = table.Range;
            var tableSelecting = tableControl.SelectionMode;
            switch (tableSelecting)
            {
                case TableSelection.Row:
                    // Row picks return mode None, so the drag step only pins the column.
                    column = range.Column;
                    column2 = range.Column2;
                    break;
                case TableSelection.Column:
                    if (table.ShowHeaders || table.ShowTotals)
                    {
                        int top = range.Row + (table.ShowHeaders ? 1 : 0);
                        int bottom = range.Row2 + (table.ShowTotals ? -1 : 0);
                        bool isDataOnly = false;
                        // At the start of a formula pick, the last appended reference is matched
                        // against the data rows of the pressed column, with no check on the number
                        // of formula items.
                        if (formulaChoosing)
                        {
                            var request = spread.FormulaSelectionFeauture;
                            var items = spread.FormulaSelectionFeauture.FormulaSelectionItems;
                            FormulaSelectionItem lastAppendingItem = request.GetLastAppendingItem();
                            if (startCellSelecting)
                            {
                                if (lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    if (lastRange.Equals(new CalcEngine.RangeReference(top, column, lastRange.TopLeft.Relation,
                                        bottom, column, lastRange.BottomRight.Relation)))
                                    {
                                        row = range.Row;
                                        row2 = range.Row2;
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                }
                            }
                            else
                            {
                                // Later calls keep the last reference's rows when it lies in the
                                // pressed column, starts at the table's first row or first data
                                // row, and ends at its last row or last data row.
                                if (lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    if (lastRange.Column == column &&
                                        (lastRange.Row == range.Row || lastRange.Row == top) &&
                                        (lastRange.Row2 == range.Row2 || lastRange.Row2 == bottom))
                                    {
                                        row = lastRange.Row;
                                        row2 = lastRange.Row2;
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The first view selection equal to the data rows of the pressed
                            // column switches the range to the full table rows and stops the loop.
                            for (int i = 0, count = view.SelectionCount; i < count; i++)
                            {
                                var r = view.GetSelection(i);
                                if (r.Equals(new GrapeCity.Spreadsheet.Reference(top, column, bottom, column)))
                                {
                                    row = range.Row;
                                    row2 = range.Row2;
                                    tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                    isDataOnly = true;
                                    break;
                                }
                            }
                        }
                        // Without a match the range is the data rows and the drag keeps to them
                        // through DataOnly.
                        if (!isDataOnly)
                        {
                            row = top;
                            row2 = bottom;
                            tableColumnSelectingMode = TableColumnSelectingMode.DataOnly;
                        }
                    }
                    else
                    {
                        // With no header or totals row the column spans the table's full height
                        // and the mode stays None, so dragging falls back to the base rule.
                        row = range.Row;
                        row2 = range.Row2;
                    }
                    break;
                case TableSelection.Whole:
                    // Whole picks follow the same two steps across the table's full width; here
                    // the formula start check also requires a single formula item.
                    if (table.ShowHeaders || table.ShowTotals)
                    {
                        int top = range.Row + (table.ShowHeaders ? 1 : 0);
                        int bottom = range.Row2 + (table.ShowTotals ? -1 : 0);
                        bool isDataOnly = false;
                        if(formulaChoosing)
                        {
                            var request = spread.FormulaSelectionFeauture;
                            var items = spread.FormulaSelectionFeauture.FormulaSelectionItems;
                            FormulaSelectionItem lastAppendingItem = request.GetLastAppendingItem();
                            if (startCellSelecting)
                            {
                                if (items.Count == 1 && lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    if (lastRange.Equals(new CalcEngine.RangeReference(top, range.Column, lastRange.TopLeft.Relation,
                                        bottom, range.Column2, lastRange.BottomRight.Relation)))
                                    {
                                        row = range.Row;
                                        row2 = range.Row2;
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                }
                            }
                            else
                            {
                                if (lastAppendingItem != null)
                                {
                                    var lastRange = lastAppendingItem.Range;
                                    if (lastRange.Column == range.Column && lastRange.Column2 == range.Column2 &&
                                        (lastRange.Row == range.Row || lastRange.Row == top) &&
                                        (lastRange.Row2 == range.Row2 || lastRange.Row2 == bottom))
                                    {
                                        row = lastRange.Row;
                                        row2 = lastRange.Row2;
                                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                        isDataOnly = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0, count = view.SelectionCount; i < count; i++)
                            {
                                // The match here needs a selection covering the data rows of every
                                // table column.
                                if (view.GetSelection(i).Equals(new GrapeCity.Spreadsheet.Reference(top, range.Column, bottom, range.Column2)))
                                {
                                    row = range.Row;
                                    row2 = range.Row2;
                                    tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                                    isDataOnly = true;
                                    break;
                                }
                            }
                        }
                        if (!isDataOnly)
                        {
                            tableColumnSelectingMode = TableColumnSelectingMode.DataOnly;
                            row = top;
                            row2 = bottom;
                        }
                    }
                    else
                    {
                        // Without header or totals rows only the bottom moves to the table's last
                        // row, and TableColumn makes the drag pin to the table's last row and
                        // column.
                        row2 = range.Row2;
                        tableColumnSelectingMode = TableColumnSelectingMode.TableColumn;
                    }
                    column = range.Column;
                    column2 = range.Column2;
                    break;
                case TableSelection.Move:
                    // Move returns the whole table with mode None, so the drag rule returns false.
                    row = range.Row;
                    column = range.Column;
                    row2 = range.Row2;
                    column2 = range.Column2;
                    break;
            }
            return tableColumnSelectingMode;
        }
    }
}
