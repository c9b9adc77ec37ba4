/*
 * Defines the spreadsheet's built-in UI commands as static SpreadCommand fields, and the Register*
 * methods that bind keyboard gestures to them on a SpreadCommandManager. Each command pairs a
 * can-execute predicate with an execute handler; both receive the command parameter and the
 * BelnoRex instance. Most handlers read the active sheet's view (active cell, selections, panes),
 * build a model-level command object for sorting, filtering, styling, clipboard, range, row/column
 * or shape actions, and run it through the workbook set's CommandManager. Navigation and selection
 * handlers split two ways: while the formula editor accepts cell references, or modeless selection
 * is on, moves go through the FormulaEditorConnector; otherwise the sheet's active cell and
 * selection change. In the second path the row value int.MaxValue - 1 stands for the new data row.
 * Several handlers first commit the cell edit and give up on the action if that commit is
 * cancelled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.API.PivotTables;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.Number;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.UI.Events;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using SpreadCommand = GrapeCity.Wpf.SpreadSheet.UI.Commands.SpreadCommand;
using Constants = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Builtin commands
    /// </summary>
    /// <seealso cref="GrapeCity.Wpf.SpreadSheet.BuiltInCommands" />
    public static class BuiltInCommands
    {
        #region common methods

        /// <summary>
        /// Sorts the selection, the table or the pivot table that contains the active cell.
        /// </summary>
        public static readonly SpreadCommand SortSelection =
            new SpreadCommand(
                nameof(SortSelection), AutoSortAvailableCanExecute, SortSelectionCommandExecute);

        /// <summary>
        /// Applies a filter to the selection.
        /// </summary>
        public static readonly SpreadCommand ApplyFilterSelection =
            new SpreadCommand(
                nameof(ApplyFilterSelection), AutoFilterAvailableCanExecute, ApplyFilterSelectionCommandExecute);

        /// <summary>
        /// Reapplies the sort and the filter that contain the active cell.
        /// </summary>
        public static readonly SpreadCommand ReApplySortFilterSelection =
            new SpreadCommand(
                nameof(ReApplySortFilterSelection), ReApplySortFilterAvailableCanExecute, ReApplySortFilterCommandExecute);

        /// <summary>
        /// Clears the sort and the filter that contain the active cell.
        /// </summary>
        public static readonly SpreadCommand ClearSortFilterSelection =
            new SpreadCommand(
                nameof(ClearSortFilterSelection), SortFilterAvailableCanExecute, ClearSortFilterCommandExecute);

        /// <summary>
        /// Clears the filter of the column that contains the active cell.
        /// </summary>
        public static readonly SpreadCommand ClearFilterSelection =
            new SpreadCommand(
                nameof(ClearFilterSelection), ClearFilterAvailableCanExecute, ClearFilterCommandExecute);

        /// <summary>
        /// Checks whether a custom sort is available.
        /// </summary>
        public static readonly SpreadCommand CheckCustomSortAvailability =
            new SpreadCommand(
                nameof(CheckCustomSortAvailability), CustomSortFilterAvailableCanExecute, DoNothingExecute);

        /// <summary>
        /// Checks whether an auto filter is available.
        /// </summary>
        public static readonly SpreadCommand CheckAutoFilterAvailability =
            new SpreadCommand(
                nameof(CheckAutoFilterAvailability), AutoFilterAvailableCanExecute, DoNothingExecute);

        /// <summary>
        /// Checks whether an auto filter and a sort are available.
        /// </summary>
        public static readonly SpreadCommand CheckAutoFilterAndSortAvailability;

        /// <summary>
        /// Starts editing the name of the active worksheet.
        /// </summary>
        public static readonly SpreadCommand EditWorksheetName =
            new SpreadCommand(
                nameof(EditWorksheetName), EditWorksheetNameCanExecute, EditWorksheetNameCommandExecute);

        /// <summary>
        /// Empty handler shared by the Check*Availability commands, whose whole use is their
        /// CanExecute predicate: callers can ask whether a custom sort or an auto filter is
        /// available without anything being run when the command fires.
        /// </summary>
        private static void DoNothingExecute(object parameter, BelnoRex spread)
        { }

        /// <summary>
        /// Renaming needs an active sheet, visible sheet tabs and no processing in progress; under
        /// those conditions it is allowed when workbook protection is disabled, or when the
        /// workbook is protected but its Locks flags do not include Structure.
        /// </summary>
        private static bool EditWorksheetNameCanExecute(object parameter, BelnoRex spread)
        {
            if (spread.ActiveSheet != null
                && spread.ShowSheetTabs
                && !spread.IsProcessing)
            {
                var workbook = spread.WorkbookInternal;
                // Locks is tested as a bit set: a protected workbook whose locks leave the
                // Structure bit clear still gives (Locks & Structure) == 0 and allows renaming;
                // once Structure is set, the predicate falls through to false.
                if (workbook.Protection == ProtectionMode.Disabled ||
                    (workbook.Locks & Locks.Structure) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only switches the sheet tab strip into edit mode; the StopSheetTabEditing command, gated
        /// by CanStopOrCancelSheetTabEditing, later ends it with or without accepting the typed
        /// name.
        /// </summary>
        private static void EditWorksheetNameCommandExecute(object parameter, BelnoRex spread)
        {
            spread.StartSheetTabEditing();
        }

        /// <summary>
        /// Pivot cells are checked before anything else, so a pivot table never reaches the auto
        /// filter test; sorting is refused on grand total and subtotal label cells and allowed on
        /// every other pivot cell type.
        /// </summary>
        private static bool AutoSortAvailableCanExecute(object parameter, BelnoRex spread)
        {
            var activeCell = spread.ActiveSheet.ActiveCell;
            // ActiveCell may be null, so the null-conditional keeps a sheet without an active cell
            // on the non-pivot path.
            if (activeCell?.PivotCell != null)
            {
                var pivotCellType = activeCell.PivotCell.PivotCellType;
                if (pivotCellType == PivotCellType.ColumnGrandTotal
                    || pivotCellType == PivotCellType.RowGrandTotal
                    || pivotCellType == PivotCellType.SubtotalLabel)
                    return false;

                return true;
            }

            // The out value is thrown away here; only whether the selection can be tied to a
            // single table or to the sheet filter decides availability.
            AutoFilter atuoFilter;
            return TryGetAutoFilterFromSelection(spread, out atuoFilter);
        }

        /// <summary>
        /// Custom sort on a pivot table is limited to column label, row label, data field and data
        /// label cells, and only for a one-by-one selection; for example, selecting two row-label
        /// cells disables it. Outside a pivot table the auto filter rules decide.
        /// </summary>
        private static bool CustomSortFilterAvailableCanExecute(object parameter, BelnoRex spread)
        {
            var workingWorksheet = spread.ActiveSheet;
            var selection = workingWorksheet.View.GetSelection(0);
            var activeCell = workingWorksheet.ActiveCell;
            var pivotCell = activeCell?.PivotCell;
            if (pivotCell != null)
            {
                var pivotCellType = pivotCell.PivotCellType;
                // Both the cell type and the single-cell selection must hold; a correct cell type
                // with a wider selection still returns false.
                return (pivotCellType == PivotCellType.ColumnLabels || pivotCellType == PivotCellType.RowLabels
                                                                    || pivotCellType == PivotCellType.DataField ||
                                                                    pivotCellType == PivotCellType.DataLabels)
                       && selection.RowCount == 1 && selection.ColumnCount == 1;
            }

            return AutoFilterAvailableCanExecute(parameter, spread);
        }

        /// <summary>
        /// The first selection is narrowed to the sheet's accessible range before it is tested
        /// against pivot tables, so a selection that reaches past the usable area is judged only on
        /// its refined part.
        /// </summary>
        private static bool AutoFilterAvailableCanExecute(object parameter, BelnoRex spread)
        {
            var workingWorksheet = spread.ActiveSheet;
            var selection = workingWorksheet.View.GetSelection(0);
            workingWorksheet.RefineAccessibleRangeReference(ref selection);
            var row = selection.Row;
            var column = selection.Column;
            // Any overlap between the refined selection and a pivot table disables auto filter and
            // sort; the pivot path of the sort command is reached only through
            // AutoSortAvailableCanExecute.
            if (PivotTableHelper.IsPivotTableAvailable(workingWorksheet, row, column, selection.Row2, selection.Column2))
                return false;

            workingWorksheet.View.GetActiveCell(out row, out column);

            AutoFilter autoFilter;
            return TryGetAutoFilterFromSelection(spread, out autoFilter);
        }

        /// <summary>
        /// Picks the sort target in a fixed priority: the table holding the active cell, then the
        /// sheet's auto filter, then the pivot table under the active cell, and only then the plain
        /// selection. The parameter is either a SortOrder or a SortOn value that asks for sorting
        /// by the active cell's fill, font color or icon.
        /// </summary>
        private static void SortSelectionCommandExecute(object parameter, BelnoRex spread)
        {
            var worksheet = spread.ActiveSheet;
            var range = worksheet.View.GetSelection(0);
            var autoFilter = worksheet.AutoFilter;
            worksheet.View.GetActiveCell(out var row, out var col);
            // The table is found from the active cell, not from the selection, so a selection that
            // spans beyond a table still sorts that table when the active cell is inside it.
            var tse = worksheet.Tables.Find(row, col);

            ICommand command;
            if (tse != null)
            {
                // The active cell's rendered style is captured because SortOn sorts take their key
                // color or icon from it; for a plain SortOrder it is ignored by
                // GetRangeSortCommand.
                worksheet.Workbook.Styles.GetRenderStyle(worksheet, row, col, 0, out var activeCellformat);
                // The field index is relative to the table's sort range: a sort range starting at
                // column 3 with the active cell in column 5 gives index 2. Passing a null
                // worksheet makes GetRangeSortCommand build the command from the table's Sort
                // object.
                command = GetRangeSortCommand(tse.Sort, parameter, col - tse.Sort.Range.Column,
                    worksheet: null,
                    filterOwnerIsWorksheet: false,
                    activeCellformat: activeCellformat,
                    range: default);
            }
            else if (autoFilter != null && (worksheet.View.SelectionCount == 0 || range.IsOneCell() || range.Equals(autoFilter.Range)) && autoFilter.Range.Contains(row, col))
            {
                // This branch runs when the active cell is inside the sheet filter range and the
                // selection is empty, a single cell, or exactly the filter range; any other
                // selection falls through to the plain-range branch.
                worksheet.Workbook.Styles.GetRenderStyle(worksheet, row, col, 0, out var activeCellformat);
                // The index is relative to the auto filter range, and the filter's own Sort object
                // carries the sort state.
                command = GetRangeSortCommand(autoFilter.Sort, parameter, col - autoFilter.Range.Column,
                    worksheet: null,
                    filterOwnerIsWorksheet: true,
                    activeCellformat: activeCellformat,
                    range: default);
            }
            else if (parameter is SortOrder
                     && worksheet.ActiveCell != null
                     && worksheet.ActiveCell.PivotTable is { } pivotTable
                     && worksheet.ActiveCell.PivotCell is { } pivotCell)
            {
                // Pivot sorting is only built for a SortOrder parameter; a SortOn request on a
                // pivot cell matches no branch that builds a command. GetPivotTableSortCommand can
                // return null, which leaves nothing to run.
                command = GetPivotTableSortCommand(pivotTable, isAsc: (SortOrder)parameter == SortOrder.Ascending, pivotCell, out _, out _, out _);
            }
            else if (PivotTableHelper.IsPivotTableAvailable(worksheet, range.Row, range.Column, range.Row2, range.Column2))
            {
                // The selection overlaps a pivot table but no pivot sort could be set up from the
                // active cell, so no command is built and nothing runs.
                command = null;
            }
            else
            {
                worksheet.Workbook.Styles.GetRenderStyle(worksheet, row, col, 0, out var activeCellformat);
                // Plain selection: the index is relative to the selection's first column, e.g. a
                // selection over columns 2 to 6 with the active cell in column 4 gives 2. Sort is
                // null and worksheet plus range are passed, so the command is built from the
                // range.
                command = GetRangeSortCommand(null, parameter, col - range.Column,
                    worksheet: worksheet,
                    filterOwnerIsWorksheet: false,
                    activeCellformat: activeCellformat,
                    range: range);
            }

            // The built command is run straight through ICommand.Execute rather than the workbook
            // CommandManager; a null command from any branch means nothing happens.
            command?.Execute(null);
        }

        /// <summary>
        /// Orientation is horizontal when the pivot table has row fields and vertical otherwise.
        /// GetSortData fills the field index, data field position and sort type for the chosen
        /// cell; these outs are handed back to the caller. When no sort data is found the method
        /// returns null and the outs hold whatever GetSortData set.
        /// </summary>
        internal static PivotTableSortCommand GetPivotTableSortCommand(IPivotTable pivotTable, bool isAsc, IPivotCell pivotCell, out int sortFieldIndex, out int dataFieldPosition, out SortType sortType)
        {
            var findSortData = FarPoint.Win.Spread.PivotTableHelper.GetSortData(pivotTable, pivotCell, pivotTable.RowFields.Count > 0 ? SortOrientation.Horizontal : SortOrientation.Vertical, out sortFieldIndex, out dataFieldPosition, out sortType, out var _);
            if (findSortData)
            {
                // The command is built against the workbook reached through the pivot cell's
                // range, and the boolean direction is mapped onto FieldSortType.Ascending or
                // Descending.
                return new PivotTableSortCommand(pivotCell.Range.Worksheet.Workbook, pivotTable, sortFieldIndex, isAsc ? FieldSortType.Ascending : FieldSortType.Descending, dataFieldPosition, sortType);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the relative column is negative or the parameter is neither SortOrder
        /// nor SortOn. A non-null sort means sorting through that Sort object; a null sort with a
        /// worksheet and range means sorting the bare range.
        /// </summary>
        private static RangeSortCommand GetRangeSortCommand(Sort sort, object parameter, int sortRelativeColumnIndex,
            bool filterOwnerIsWorksheet = true,
            CfExecutedResult activeCellformat = default,
            Worksheet worksheet = null, Reference range = default)
        {
            RangeSortCommand cmd = null;
            // A negative index means the active cell lies left of the sort range: with the range
            // starting at column 3 and the active cell in column 1, the index is -2 and no command
            // is built.
            if (sortRelativeColumnIndex >= 0)
            {
                if (parameter is SortOrder sortOrder)
                {
                    // With a worksheet and a null sort the range constructor is used; in every
                    // other SortOrder case the Sort object is used, including the table and filter
                    // branches where the worksheet is null.
                    if (worksheet != null)
                    {
                        if (sort != null)
                            cmd = new RangeSortCommand(sort, sortRelativeColumnIndex, sortOrder);
                        else
                            cmd = new RangeSortCommand(worksheet, range, sortRelativeColumnIndex, sortOrder);
                    }
                    else
                        cmd = new RangeSortCommand(sort, sortRelativeColumnIndex, sortOrder);
                }
                else if (parameter is SortOn)
                {
                    // SortOn picks the key from the rendered style the caller captured: the fill
                    // for CellColor, the font color for FontColor, and the icon for CellIcon. Any
                    // other SortOn value matches no case and leaves the result null.
                    SortOn sortOn = (SortOn)parameter;
                    var format = activeCellformat.Format;
                    switch (sortOn)
                    {
                        case SortOn.CellColor:
                            if (sort != null)
                                cmd = new RangeSortCommand(sort, sortRelativeColumnIndex, format.Fill);
                            else
                                cmd = new RangeSortCommand(worksheet, range, sortRelativeColumnIndex, format.Fill);
                            break;
                        case SortOn.FontColor:
                            if (sort != null)
                                cmd = new RangeSortCommand(sort, sortRelativeColumnIndex, format.Font.Color);
                            else
                                cmd = new RangeSortCommand(worksheet, range, sortRelativeColumnIndex, format.Font.Color);
                            break;
                        case SortOn.CellIcon:
                            if (sort != null)
                                cmd = new RangeSortCommand(sort, sortRelativeColumnIndex, activeCellformat.Icon);
                            else
                                cmd = new RangeSortCommand(worksheet, range, sortRelativeColumnIndex, activeCellformat.Icon);
                            break;
                    }
                }
            }

            // Null here tells the caller there is nothing to execute; SortSelectionCommandExecute
            // calls it through a null-conditional.
            return cmd;
        }

        /// <summary>
        /// Applies or sets up filtering. When the active cell lies in a table, the table's auto
        /// filter and its whole range replace the sheet filter and the selection. An int parameter
        /// filters by the active cell: 0 by its displayed text, 1 by its fill, 2 by its font color,
        /// 3 by its icon. Any other int returns without action, and a non-int parameter builds the
        /// command from the filter, sheet and range alone.
        /// </summary>
        private static void ApplyFilterSelectionCommandExecute(object parameter, BelnoRex spread)
        {
            var sheet = spread.ActiveSheet;
            var range = sheet.View.GetSelection(0);
            sheet.View.GetActiveCell(out var row, out var col);
            var tse = sheet.Tables.Find(row, col);
            AutoFilter autoFilter;
            // The table range replaces the user's selection, so filtering always covers the whole
            // table no matter how little of it is selected.
            if (tse != null)
            {
                autoFilter = tse.AutoFilter;
                range = tse.Range;
            }
            else
            {
                autoFilter = sheet.AutoFilter;
            }

            RangeFilterCommand command;

            // The rendered style is read only in the int branch, because only the by-color and
            // by-icon criteria need it.
            if (parameter is int type)
            {
                sheet.Workbook.Styles.GetRenderStyle(sheet, row, col, 0, out var activeCellformat);
                var format = activeCellformat.Format;
                AutoFilterOperator op;
                object criteria;
                int field;
                switch (type)
                {
                    case 0:
                        op = AutoFilterOperator.Equal;
                        string text = sheet.Cells[row, col].Text;
                        // The criterion is an equality on the displayed text: a cell showing 42
                        // gives the criterion string =42, with the AutoFilterOperator.Equal
                        // operator.
                        criteria = $"{"="}{text}";
                        break;
                    case 1:
                        op = AutoFilterOperator.Color;
                        criteria = format.Fill;
                        break;
                    case 2:
                        op = AutoFilterOperator.FontColor;
                        // A font color equal to the workbook's Normal style font color is sent as
                        // Color.Auto, so cells in the default font color are filtered as automatic
                        // color rather than by their concrete value.
                        criteria = !format.Font.Color.Equals(sheet.Workbook.Styles.NormalStyle.Font.Color) ? format.Font.Color : Color.Auto;
                        break;
                    case 3:
                        op = AutoFilterOperator.Icon;
                        criteria = activeCellformat.Icon;
                        break;
                    default:
                        return;
                }
                // The field is relative to the existing filter's range when that range overlaps
                // the target range, and relative to the target range otherwise. For example, a
                // filter range starting at column 2 with the active cell in column 5 gives field
                // 3.
                field = autoFilter != null
                        && autoFilter.Range.Overlaps(range.Row, range.Column, range.Row2, range.Column2)
                    ? col - autoFilter.Range.Column
                    : col - range.Column;
                command = new RangeFilterCommand(autoFilter, sheet, range,
                    field,
                    criteria1: criteria,
                    autoFilterOperator: op, criteria2: null);
            }
            else
            {
                // The three-argument form carries no field or criteria; it is built for any
                // non-int parameter, including null.
                command = new RangeFilterCommand(autoFilter, sheet, range);
            }

            command?.Execute(null);
        }

        /// <summary>
        /// Runs only when TryGetSortFilterFromActiveCell finds a filter that is filtering or has
        /// sort fields. The one-argument RangeFilterCommand constructor is the form used here for
        /// reapplying.
        /// </summary>
        private static void ReApplySortFilterCommandExecute(object parameter, BelnoRex spread)
        {
            if (TryGetSortFilterFromActiveCell(spread, out var autoFilter))
            {
                var command = new RangeFilterCommand(autoFilter);
                command.Execute(null);
            }
        }

        /// <summary>
        /// Clearing checks the pivot table first: when the active cell lies in one, its filters are
        /// cleared through a PivotTableCommand run by the workbook CommandManager. Otherwise the
        /// table or sheet filter found from the active cell is cleared.
        /// </summary>
        private static void ClearSortFilterCommandExecute(object parameter, BelnoRex spread)
        {
            Worksheet workingWorksheet = spread.ActiveSheet;
            var workbook = workingWorksheet.Workbook;
            var activeCell = workingWorksheet.ActiveCell;
            var pivotTable = activeCell?.PivotTable;
            Command command;
            if (pivotTable != null)
            {
                // -1 is passed where a field index would go.
                command = PivotTableCommand.ClearFilters(pivotTable, -1, null);
                workbook.WorkbookSet.CommandManager.Execute(command, workbook);
            }
            else if (TryGetSortFilterFromActiveCell(spread, out var autoFilter))
            {
                // -1 takes the place of the column field index that ClearFilterCommandExecute
                // passes for a single column; the command runs directly, not through the
                // CommandManager.
                var filterCommand = new RangeFilterCommand(autoFilter, -1, true);
                filterCommand.Execute(null);
            }
        }

        /// <summary>
        /// Clears the filter on the active cell's column of the found filter; the field is the
        /// active column minus the filter range's first column, e.g. range from column 1 and active
        /// column 4 gives field 3.
        /// </summary>
        private static void ClearFilterCommandExecute(object parameter, BelnoRex spread)
        {
            if (TryGetSortFilterFromActiveCell(spread, out var autoFilter))
            {
                var sheet = spread.ActiveSheet;
                sheet.View.GetActiveCell(out var row, out var col);
                // When the parameter is null or false, ClearFilterAvailableCanExecute has already
                // made sure the active cell is inside the filter range; for other parameters no
                // such check is made here.
                var command = new RangeFilterCommand(autoFilter, col - autoFilter.Range.Column, true);
                command.Execute(null);
            }
        }

        /// <summary>
        /// Reapplying is refused inside pivot tables even when SortFilterAvailableCanExecute would
        /// accept a filtered pivot, since the reapply handler only works with table and sheet auto
        /// filters.
        /// </summary>
        private static bool ReApplySortFilterAvailableCanExecute(object parameter, BelnoRex spread)
        {
            return spread.ActiveSheet.ActiveCell?.PivotTable == null && SortFilterAvailableCanExecute(parameter, spread);
        }

        /// <summary>
        /// Scans the collection from the last field to the first and returns at the first filtered
        /// one; an empty collection gives false.
        /// </summary>
        private static bool IsFiltered(IPivotFields pivotFields)
        {
            // The loop counts from Count down to 1 and indexes with i - 1, so the indexer is
            // zero-based: with three fields it reads indices 2, 1 and 0.
            for (var i = pivotFields.Count; i > 0; i--)
            {
                if (PivotTableHelper.IsFiltered(pivotFields[i - 1]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether there is any sort or filter state to clear at the active cell. For pivot
        /// tables, page fields alone enable it, as does any filtered row or column field. For table
        /// and sheet filters, active filtering or at least one sort entry enables it.
        /// </summary>
        private static bool SortFilterAvailableCanExecute(object parameter, BelnoRex spread)
        {
            Worksheet workingWorksheet = spread.ActiveSheet;
            var activeCell = workingWorksheet.ActiveCell;
            var pivotTable = activeCell?.PivotTable;
            if (pivotTable != null)
            {
                // Page fields count as filter state just by existing, even when no page item is
                // excluded.
                return pivotTable.PageFields.Count > 0 || IsFiltered(pivotTable.RowFields) || IsFiltered(pivotTable.ColumnFields);
            }

            if (TryGetSortFilterFromActiveCell(spread, out var autoFilter))
            {
                // For a table, the sort count is read from the table's own Sort, while a sheet
                // filter uses the filter's Sort.
                var table = autoFilter.Container as Table;
                if (table != null)
                    return autoFilter.FilterMode || table.Sort.Count > 0;
                return autoFilter.FilterMode || autoFilter.Sort.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// With a null or false parameter the answer is per column: the active cell must lie in the
        /// filter range and its column must be filtering according to FilterLayer. Any other
        /// parameter, such as true or a non-bool value, only needs some sort or filter state to
        /// exist.
        /// </summary>
        private static bool ClearFilterAvailableCanExecute(object parameter, BelnoRex spread)
        {
            if (TryGetSortFilterFromActiveCell(spread, out var autoFilter))
            {
                if (parameter == null || parameter is bool fieldReference && !fieldReference)
                {
                    spread.ActiveSheet.View.GetActiveCell(out var row, out var col);
                    var range = autoFilter.Range;
                    if (range.Contains(row, col))
                    {
                        // The absolute active column is passed, and only the filtering flag
                        // decides; the sort outputs are read but not used.
                        FilterLayer.GetFilteringAndSortingMode(autoFilter, col, out var filtering, out var sort, out var sortOrder);
                        return filtering;
                    }
                }
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers the auto filter of the table under the active cell, but only if that filter is
        /// filtering or the table has sort fields. Otherwise it tests the sheet's auto filter the
        /// same way. That sheet filter is tested no matter where the active cell is, and the out
        /// value is null whenever false is returned.
        /// </summary>
        private static bool TryGetSortFilterFromActiveCell(BelnoRex spread, out AutoFilter filter)
        {
            var sheet = spread.ActiveSheet;
            // A null active sheet returns false before any view access.
            if (sheet == null)
            {
                filter = null;
                return false;
            }
            sheet.View.GetActiveCell(out var row, out var col);
            var table = sheet.Tables.Find(row, col);
            // The assignment inside the condition sets the out value even when the following test
            // fails; it is then overwritten by the sheet-filter check or the final null.
            if (table != null && (filter = table.AutoFilter) != null)
            {
                // A table counts when its filter is filtering or its Sort has at least one sort
                // field through the ISort view; a table with an idle filter and no sort falls
                // through to the sheet filter.
                if (filter.FilterMode || table.Sort != null && ((ISort)table.Sort).SortFields.Count > 0)
                    return true;
            }
            if ((filter = sheet.AutoFilter) != null)
            {
                if (filter.FilterMode || filter.Sort != null && ((ISort)filter.Sort).SortFields.Count > 0)
                    return true;
            }
            // Reached when neither filter qualifies; the out value is reset so callers never see
            // an idle filter.
            filter = null;
            return false;
        }

        /// <summary>
        /// Ties the selection to a filter context. A selection touching more than one table fails.
        /// A selection lying wholly inside one table yields that table's filter. A selection
        /// touching no table yields the sheet filter, even when that filter is null. For example, a
        /// selection half inside a table fails, since it touches one table but is not contained in
        /// it.
        /// </summary>
        private static bool TryGetAutoFilterFromSelection(BelnoRex spread, out AutoFilter autoFilter)
        {
            var sheet = spread.ActiveSheet;
            // An empty sheet, with zero rows or columns, has no selection to test and fails
            // straight away.
            if (sheet != null && sheet.ColumnCount != 0 && sheet.RowCount != 0)
            {
                var selection = sheet.View.GetSelection(0);
                // The selection must be in normal order, with its start at or before its end on
                // both axes; otherwise it fails.
                if (selection.Column <= selection.Column2 && selection.Row <= selection.Row2)
                {
                    // The final true argument is passed through to Tables.Query; its meaning is
                    // not shown here.
                    var relatedTables = sheet.Tables.Query(selection.Row, selection.Column, selection.Row2,
                        selection.Column2, true);
                    if (relatedTables.Length <= 1)
                    {
                        if (relatedTables.Length == 1)
                        {
                            // Both corners must lie inside the one table, so the whole selection
                            // is contained in it; touching the table only partly fails.
                            if (relatedTables[0].Range.Contains(selection.Row, selection.Column) && relatedTables[0].Range.Contains(selection.Row2, selection.Column2))
                            {
                                autoFilter = relatedTables[0].AutoFilter;
                                return true;
                            }
                        }
                        else
                        {
                            // No table touched: returns true even when the sheet has no auto
                            // filter, so callers that need a filter object must check it for null.
                            autoFilter = sheet.AutoFilter;
                            return true;
                        }
                    }
                }
            }

            // Reached for an empty sheet, a reversed selection, several tables, or a selection
            // partly inside one table.
            autoFilter = null;
            return false;
        }
        #endregion

        #region EditCellMode commands and shortcuts registering

        /// <summary>
        /// Parameter values attached to the editing shortcuts. Several public fields
        /// (EditActiveCell, InsertCurrentTime, InsertCurrentDate, CopyValueFromCellAbove,
        /// CopyFormulaFromCellAbove, Backspace, ShowSubEditor) all refer to the same
        /// StartCellEditingCommand.Instance, so the bound parameter is what tells these gestures
        /// apart.
        /// </summary>
        internal const int EDIT_CELL_TIME = 1;
        internal const int EDIT_CELL_DATE = 2;
        internal const int EDIT_CELL_COPY_VALUE_ABOVE = 3;
        internal const int EDIT_CELL_COPY_FORMULA_ABOVE = 4;
        internal const int EDIT_CELL_SHOW_SUBEDITOR = 5;

        /// <summary>
        /// Starts editing the active cell.
        /// </summary>
        public static readonly SpreadCommand EditActiveCell = StartCellEditingCommand.Instance;

        /// <summary>
        /// Inserts the current time into the active cell.
        /// </summary>
        public static readonly SpreadCommand InsertCurrentTime = StartCellEditingCommand.Instance;

        /// <summary>
        /// Inserts the current date into the active cell.
        /// </summary>
        public static readonly SpreadCommand InsertCurrentDate = StartCellEditingCommand.Instance;

        /// <summary>
        /// Copies the value from the cell above the active cell.
        /// </summary>
        public static readonly SpreadCommand CopyValueFromCellAbove = StartCellEditingCommand.Instance;

        /// <summary>
        /// Copies the formula from the cell above the active cell.
        /// </summary>
        public static readonly SpreadCommand CopyFormulaFromCellAbove = StartCellEditingCommand.Instance;

        /// <summary>
        /// Cancels the cell editing.
        /// </summary>
        public static readonly SpreadCommand CancelEditing =
            new SpreadCommand(
                nameof(CancelEditing), CanCancelEditing, ProcessCancelEditing);

        /// <summary>
        /// Clears the contents, formats and drawing objects of the selection.
        /// </summary>
        public static readonly SpreadCommand ClearAll =
            new SpreadCommand(
                nameof(ClearAll), CanDelete, ProcessClearAll);

        /// <summary>
        /// Clears the formats of the selection.
        /// </summary>
        public static readonly SpreadCommand ClearFormat =
            new SpreadCommand(
                nameof(ClearFormat), CanDelete, ProcessClearFormat);

        /// <summary>
        /// Deletes the contents of the selection.
        /// </summary>
        public static readonly SpreadCommand Delete =
            new SpreadCommand(
                nameof(Delete), CanDelete, ProcessDelete, GetDeleteCommand);

        /// <summary>
        /// Starts editing the active cell with an empty content.
        /// </summary>
        public static readonly SpreadCommand Backspace = StartCellEditingCommand.Instance;

        /// <summary>
        /// Enters the editing data into all selected cells.
        /// </summary>
        public static readonly SpreadCommand EnterSameDataInMultipleCells =
            new SpreadCommand(
                nameof(EnterSameDataInMultipleCells), CanEnterSameDataInMultipleCells, ProcessEnterSameDataInMultipleCells);

        /// <summary>
        /// Shows the sub editor of the active cell.
        /// </summary>
        public static readonly SpreadCommand ShowSubEditor = StartCellEditingCommand.Instance;

        /// <summary>
        /// Stops the cell editing.
        /// </summary>
        public static readonly SpreadCommand StopEditing =
            new SpreadCommand(
                nameof(StopEditing), CanStopEditing, ProcessStopEditing);

        /// <summary>
        /// Stops editing the sheet tab name.
        /// </summary>
        public static readonly SpreadCommand StopSheetTabEditing =
            new SpreadCommand(
                nameof(StopSheetTabEditing), CanStopOrCancelSheetTabEditing, ProcessStopSheetTabEditing);

        /// <summary>
        /// Binds the editing gestures; bindings that share the single edit-starting command differ
        /// only in key and CommandParameter, and F2 and Backspace carry no parameter at all.
        /// </summary>
        internal static void RegisterCellEditModeShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(EditActiveCell, new KeyGesture(Key.F2)));
            // Ctrl+Shift+semicolon and Ctrl+semicolon go to the same command instance and are told
            // apart by EDIT_CELL_TIME versus EDIT_CELL_DATE.
            commandManager.RegisterInputBinding(new InputBinding(InsertCurrentTime, new KeyGesture(Key.OemSemicolon, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = EDIT_CELL_TIME });
            commandManager.RegisterInputBinding(new InputBinding(InsertCurrentDate, new KeyGesture(Key.OemSemicolon, ModifierKeys.Control)) { CommandParameter = EDIT_CELL_DATE });
            commandManager.RegisterInputBinding(new InputBinding(CopyValueFromCellAbove, new KeyGesture(Key.OemQuotes, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = EDIT_CELL_COPY_VALUE_ABOVE });
            commandManager.RegisterInputBinding(new InputBinding(CopyFormulaFromCellAbove, new KeyGesture(Key.OemQuotes, ModifierKeys.Control)) { CommandParameter = EDIT_CELL_COPY_FORMULA_ABOVE });
            commandManager.RegisterInputBinding(new InputBinding(CancelEditing, new KeyGesture(Key.Escape)));
            commandManager.RegisterInputBinding(new InputBinding(ClearAll, new KeyGesture(Key.Clear)));
            // The Clear key is registered for both ClearAll and ClearFormat with the same gesture.
            commandManager.RegisterInputBinding(new InputBinding(ClearFormat, new KeyGesture(Key.Clear)));
            commandManager.RegisterInputBinding(new InputBinding(Delete, new KeyGesture(Key.Delete)));
            commandManager.RegisterInputBinding(new InputBinding(Backspace, new KeyGesture(Key.Back)));
            commandManager.RegisterInputBinding(new InputBinding(EnterSameDataInMultipleCells, new KeyGesture(Key.Enter, ModifierKeys.Control)));
            // Alt+Down reuses the edit-starting command, with EDIT_CELL_SHOW_SUBEDITOR as its
            // parameter.
            commandManager.RegisterInputBinding(new InputBinding(ShowSubEditor, new KeyGesture(Key.Down, ModifierKeys.Alt)) { CommandParameter = EDIT_CELL_SHOW_SUBEDITOR });
        }

        /// <summary>
        /// Escape is blocked while IsPreventCancellingAction holds; during formula reference
        /// selection, a request carrying MouseEventArgs is also refused, so a mouse action during
        /// reference picking does not cancel the edit.
        /// </summary>
        private static bool CanCancelEditing(object parameter, BelnoRex spread)
        {
            return !spread.IsPreventCancellingAction() && (!spread.IsFormulaSelecting || !(parameter is MouseEventArgs));
        }

        /// <summary>
        /// Same guards as cancelling, plus an edit must be in progress.
        /// </summary>
        private static bool CanStopEditing(object parameter, BelnoRex spread)
        {
            return spread.IsEditing && !spread.IsPreventCancellingAction() && (!spread.IsFormulaSelecting || !(parameter is MouseEventArgs));
        }

        /// <summary>
        /// Gates both stopping and cancelling sheet-tab renaming: the tab strip must exist and be
        /// in edit mode.
        /// </summary>
        private static bool CanStopOrCancelSheetTabEditing(object parameter, BelnoRex spread)
        {
            return spread.TabStrip != null && spread.TabStrip.IsEditing;
        }

        /// <summary>
        /// Escape has two uses: while editing it ends the edit with the second argument true, the
        /// cancelling form; otherwise it ends the worksheet's clipboard copy state.
        /// </summary>
        private static void ProcessCancelEditing(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing)
            {
                // Compared with ProcessStopEditing, which passes (false, false), only the second
                // argument differs here.
                spread.StopCellEditing(false, true);
            }
            else
            {
                spread.StopClipboardCopyingWorksheet(true);
            }
        }

        /// <summary>
        /// Ends the edit with (false, false), the same call the move handlers use to commit before
        /// moving.
        /// </summary>
        private static void ProcessStopEditing(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing)
            {
                spread.StopCellEditing(false, false);
            }
        }

        /// <summary>
        /// Only a boxed true accepts the new sheet name; false, null or any non-bool parameter
        /// discards it.
        /// </summary>
        private static void ProcessStopSheetTabEditing(object parameter, BelnoRex spread)
        {
            var accept = false;
            if (parameter is bool)
                accept = (bool)parameter;
            spread.StopSheetTabEditing(accept, false);
        }

        /// <summary>
        /// Supplied to the Delete command as an extra factory. A GraphicFrame hosting a chart gives
        /// a chart delete command. A shape array holding exactly one chart shape also gives a chart
        /// delete; any other shape array gives a ShapeActionsCommand that deletes all of them.
        /// Other parameters give null.
        /// </summary>
        internal static Command GetDeleteCommand(object parameter, BelnoRex spread)
        {
            if (parameter is GrapeCity.Spreadsheet.Drawing.GraphicFrame frame
                && frame.GraphicObject is ChartObject chart)
            {
                return ChartCommand.Delete(chart);
            }
            else if (parameter is GrapeCity.Spreadsheet.Drawing.Shape[] shapes)
            {
                // The one-element chart case is cast down to GraphicFrame to reach its
                // ChartObject; two shapes, even if both are charts, take the generic shape-delete
                // path.
                return shapes.Length == 1 && shapes[0].Type == ShapeType.Chart
                    ? ChartCommand.Delete((ChartObject)((GrapeCity.Spreadsheet.Drawing.GraphicFrame)shapes[0]).GraphicObject)
                    : new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.Delete);
            }

            return null;
        }

        /// <summary>
        /// Delete, ClearAll and ClearFormat share this gate: no processing in progress and an
        /// active sheet with at least one row and one column.
        /// </summary>
        private static bool CanDelete(object parameter, BelnoRex spread)
        {
            return CanModifyCellContent(spread);
        }

        /// <summary>
        /// With the new data row selected, only its editing data between the selection's columns is
        /// emptied; sheet cells are untouched. Otherwise, on a protected sheet with locked cells a
        /// message is shown and nothing changes. When allowed, contents are deleted with the
        /// default options and the active pane's volatile cells are refreshed afterwards.
        /// </summary>
        private static void ProcessDelete(object parameter, BelnoRex spread)
        {
            if (spread.IsNewRowSelected)
            {
                var column = spread._newRowSelection.Column;
                var column2 = spread._newRowSelection.Column2;
                spread.StopClipboardCopyingWorksheet(true);
                // The new-row cells are set to CellType.EditingData.Empty through the workbook
                // CommandManager, and the method returns before the protection check, which
                // applies to sheet cells only.
                var command = new NewDataRowCellEditCommand((WpfWorksheet)spread.ActiveSheet, column, column2,
                    CellType.EditingData.Empty);
                var workbook = spread.WorkbookInternal;
                workbook.WorkbookSet.CommandManager.Execute(command, workbook);

                return;
            }

            Worksheet workingWorksheet = spread.ActiveSheet;
            // Protection is checked only when its mode is not Disabled; a protected sheet whose
            // ContainsLockedCell reports false still deletes.
            if (workingWorksheet.ProtectionMode != ProtectionMode.Disabled && workingWorksheet.ContainsLockedCell())
            {
                MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("ChangeLockedCell"),
                    Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ProcessDelete(spread, ManipulationOptions.Default);
            // Refreshing happens after the delete so the active pane recomputes volatile cells
            // against the cleared values; GetPane may return null, hence the null-conditional.
            workingWorksheet.LayoutManager.GetActivePane(out var viewRow, out var viewColumn);
            var pane = spread.GetPane(viewRow, viewColumn);
            pane?.RefreshVolatileCells();
        }

        /// <summary>
        /// Shared by delete, clear-all and clear-format, which differ only in the options passed:
        /// Default, All or Formats. Every selection area is included, and a lone active cell
        /// becomes a one-cell reference when there is no selection.
        /// </summary>
        private static void ProcessDelete(BelnoRex spread, ManipulationOptions manipulationOptions)
        {
            var sheet = spread.ActiveSheet;
            var selections = sheet.View.GetSelections(false);
            // GetSelections may return null or an empty array; both cases fall back to the active
            // cell, e.g. active cell (4, 2) becomes the range (4, 2)-(4, 2).
            if (selections == null || selections.Length == 0)
            {
                sheet.View.GetActiveCell(out var row, out var col);
                selections = new Reference[1] { new Reference(row, col, row, col) };
            }

            // The clipboard copy state is ended before the range changes.
            spread.StopClipboardCopyingWorksheet(true);
            var workbook = spread.WorkbookInternal;
            var command = new RangeActionsCommand(sheet, selections, manipulationOptions);
            workbook.WorkbookSet.CommandManager.Execute(command, workbook);
        }

        /// <summary>
        /// Clears cell contents and formats with All, then handles drawing objects. Selected
        /// drawing objects are deleted through a ShapeActionsCommand; with no drawing object
        /// selected, the sheet selection is cleared with All once more. The same protection guard
        /// as Delete applies.
        /// </summary>
        private static void ProcessClearAll(object parameter, BelnoRex spread)
        {
            Worksheet workingWorksheet = spread.ActiveSheet;
            if (workingWorksheet.ProtectionMode != ProtectionMode.Disabled && workingWorksheet.ContainsLockedCell())
            {
                MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("ChangeLockedCell"),
                    Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ProcessDelete(spread, ManipulationOptions.All);
            if (workingWorksheet.Drawing.ContainsSelectedDrawingObjects)
            {
                var shapes = workingWorksheet.Drawing.GetProcessingDrawingObjects();
                // The shape command receives a clone of the processing array, a separate array of
                // the same shapes, so the drawing's own array is not shared with the command.
                ShapeActionsCommand command = new ShapeActionsCommand((GrapeCity.Spreadsheet.Drawing.Shape[])shapes.Clone(), ShapeActionsCommand.Actions.Delete);
                spread.WorkbookInternal.WorkbookSet.CommandManager.Execute(command, spread.WorkbookInternal);
            }
            else
                workingWorksheet.Selection.Clear(ManipulationOptions.All);
        }

        /// <summary>
        /// Same guard and path as Delete, but with the Formats option, so only formatting is
        /// removed.
        /// </summary>
        private static void ProcessClearFormat(object parameter, BelnoRex spread)
        {
            Worksheet workingWorksheet = spread.ActiveSheet;
            if (workingWorksheet.ProtectionMode != ProtectionMode.Disabled && workingWorksheet.ContainsLockedCell())
            {
                MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("ChangeLockedCell"),
                    Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ProcessDelete(spread, ManipulationOptions.Formats);
        }

        /// <summary>
        /// Ctrl+Enter is only meaningful during an edit; it then commits the value to the selection
        /// rather than to the active cell alone.
        /// </summary>
        private static bool CanEnterSameDataInMultipleCells(object parameter, BelnoRex spread)
        {
            return spread.IsEditing;
        }

        private static void ProcessEnterSameDataInMultipleCells(object parameter, BelnoRex spread)
        {
            // The third argument is true here, unlike the plain stop; array-formula entry makes
            // the same call but also sets the fourth argument.
            spread.StopCellEditing(false, false, true, false, true);
        }
        #endregion

        #region formatting commands and shortcuts registering

        /// <summary>
        /// Changes the font name, size or color, the fill or a font property of the selection.
        /// </summary>
        public static readonly SpreadCommand FontCommand =
            new SpreadCommand(
                nameof(FontCommand), PreventProcessingWhileEditingCell, ProcessChangeFont);

        /// <summary>
        /// Applies the bold font style to the selection.
        /// </summary>
        public static readonly SpreadCommand FontBoldCommand =
            new SpreadCommand(
                nameof(FontBoldCommand), PreventProcessingWhileEditingCell, ProcessChangeFontBold);

        /// <summary>
        /// Applies the italic font style to the selection.
        /// </summary>
        public static readonly SpreadCommand FontItalicCommand =
            new SpreadCommand(
                nameof(FontItalicCommand), PreventProcessingWhileEditingCell, ProcessChangeFontItalic);

        /// <summary>
        /// Toggles the underline of the selection.
        /// </summary>
        public static readonly SpreadCommand FontUnderlineCommand =
            new SpreadCommand(
                nameof(FontUnderlineCommand), PreventProcessingWhileEditingCell, ProcessChangeFontUnderline);

        /// <summary>
        /// Aligns the selected cells.
        /// </summary>
        public static readonly SpreadCommand AlignCells =
            new SpreadCommand(
                nameof(AlignCells), PreventProcessingWhileEditingCell, ProcessAlignCells);

        /// <summary>
        /// Wraps the text of the selected cells.
        /// </summary>
        public static readonly SpreadCommand WrapText =
            new SpreadCommand(
                nameof(WrapText), PreventProcessingWhileEditingCell, ProcessWrapText);

        /// <summary>
        /// Changes the indent level of the selected cells.
        /// </summary>
        public static readonly SpreadCommand InsertIndent =
            new SpreadCommand(
                nameof(InsertIndent), PreventProcessingWhileEditingCell, ProcessIndentLevel);

        /// <summary>
        /// Changes the number of pages the active sheet is fitted to when printing.
        /// </summary>
        public static readonly SpreadCommand PagesCommand =
            new SpreadCommand(
                nameof(PagesCommand), CanDoPagesAction, ProcessChangePagesSetting);

        /// <summary>
        /// Applies a bold font style.
        /// </summary>
        public static readonly SpreadCommand Bold =
            new SpreadCommand(
                nameof(Bold), CanApplyFormatting, ProcessApplyFormatting);

        /// <summary>
        /// Applies an italic font style.
        /// </summary>
        public static readonly SpreadCommand Italic =
            new SpreadCommand(
                nameof(Italic), CanApplyFormatting, ProcessApplyFormatting);

        /// <summary>
        /// Applies an underline.
        /// </summary>
        public static readonly SpreadCommand Underscoring =
            new SpreadCommand(
                nameof(Underscoring), CanApplyFormatting, ProcessApplyFormatting);

        /// <summary>
        /// Applies a strikethrough.
        /// </summary>
        public static readonly SpreadCommand Strikethrough =
            new SpreadCommand(
                nameof(Strikethrough), CanApplyFormatting, ProcessApplyFormatting);

        /// <summary>
        /// Shows the format cells dialog.
        /// </summary>
        public static readonly SpreadCommand FormatCells =
            new SpreadCommand(
                nameof(FormatCells), CanFormatCells, ProcessFormatCells);

        /// <summary>
        /// Gate for the font, alignment, wrap and indent commands: only an edit in progress blocks
        /// them. Unlike CanApplyFormatting, a selected new data row is allowed.
        /// </summary>
        private static bool PreventProcessingWhileEditingCell(object parameter, BelnoRex spread)
        {
            return !spread.IsEditing;
        }

        /// <summary>
        /// The parameter is forwarded as-is; FormatOption.Alignment tells StyleActionsCommand how
        /// to read it.
        /// </summary>
        private static void ProcessAlignCells(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(parameter, spread, FormatOption.Alignment);
        }

        private static void ProcessWrapText(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(parameter, spread, FormatOption.WrapText);
        }

        /// <summary>
        /// Parses a setting of the form name,value where the value's first space-separated token is
        /// the page count. For example "cmbWidth,2 pages" splits into cmbWidth and "2 pages", reads
        /// 2, and sets FitToPagesWide to 2. A non-string parameter, a missing comma, a non-numeric
        /// first token or an unknown name changes nothing.
        /// </summary>
        private static void ProcessChangePagesSetting(object parameter, BelnoRex spread)
        {
            if (!(parameter is string setting))
                return;

            var parts = setting.Split(',');
            if (parts.Length < 2)
                return;

            // Only the first token after the comma is parsed, so any text following the number is
            // ignored.
            var values = parts[1].Split(' ');
            if (!int.TryParse(values[0], out var pages))
                return;

            // The page count is written straight to the active sheet's PageSetup, not through the
            // CommandManager.
            switch (parts[0])
            {
                case "cmbWidth":
                    ((Worksheet)spread.Workbook.ActiveSheet).PageSetup.FitToPagesWide = pages;
                    break;
                case "cmbHeight":
                    ((Worksheet)spread.Workbook.ActiveSheet).PageSetup.FitToPagesTall = pages;
                    break;
            }
        }

        /// <summary>
        /// Routes the parameter by type. A string, double or Color changes the font through
        /// FormatOption.Font, a Fill changes the fill, and a Tuple&lt;string, object&gt; sets a
        /// single font property. Any other type does nothing.
        /// </summary>
        private static void ProcessChangeFont(object parameter, BelnoRex spread)
        {
            if (parameter is string || parameter is double || parameter is GrapeCity.Spreadsheet.Color)
                ProcessApplyFormatting(parameter, spread, FormatOption.Font);
            else if (parameter is GrapeCity.Spreadsheet.Fill)
                ProcessApplyFormatting(parameter, spread, FormatOption.Fill);
            else if (parameter is Tuple<string, object>)
                ProcessApplyFormatting(parameter, spread, FormatOption.FontProperty);
        }

        /// <summary>
        /// The command parameter is ignored and a fixed Bold style is sent with the default Font
        /// option; the italic handler below works the same way with Italic.
        /// </summary>
        private static void ProcessChangeFontBold(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(GrapeCity.Spreadsheet.FontStyle.Bold, spread);
        }

        private static void ProcessChangeFontItalic(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(GrapeCity.Spreadsheet.FontStyle.Italic, spread);
        }

        /// <summary>
        /// Toggles from the active cell only: no underline becomes Single, and any other underline
        /// style, whatever it is, becomes None. The result is applied to the whole selection.
        /// </summary>
        private static void ProcessChangeFontUnderline(object parameter, BelnoRex spread)
        {
            var underline = spread.ActiveSheet.ActiveCell.Font.Underline == UnderlineStyle.None
                ? UnderlineStyle.Single
                : UnderlineStyle.None;
            ProcessApplyFormatting(underline, spread);
        }

        private static void ProcessIndentLevel(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(parameter, spread, FormatOption.Indent);
        }

        /// <summary>
        /// Each style has two gestures (Ctrl+digit and Ctrl+letter) bound to the same command with
        /// the same parameter, which ProcessApplyFormatting passes on unchanged.
        /// </summary>
        internal static void RegisterFormattingShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(Bold, new KeyGesture(Key.D2, ModifierKeys.Control)) { CommandParameter = GrapeCity.Spreadsheet.FontStyle.Bold });
            commandManager.RegisterInputBinding(new InputBinding(Bold, new KeyGesture(Key.B, ModifierKeys.Control)) { CommandParameter = GrapeCity.Spreadsheet.FontStyle.Bold });
            commandManager.RegisterInputBinding(new InputBinding(Italic, new KeyGesture(Key.D3, ModifierKeys.Control)) { CommandParameter = GrapeCity.Spreadsheet.FontStyle.Italic });
            commandManager.RegisterInputBinding(new InputBinding(Italic, new KeyGesture(Key.I, ModifierKeys.Control)) { CommandParameter = GrapeCity.Spreadsheet.FontStyle.Italic });
            commandManager.RegisterInputBinding(new InputBinding(Underscoring, new KeyGesture(Key.D4, ModifierKeys.Control)) { CommandParameter = UnderlineStyle.Single });
            commandManager.RegisterInputBinding(new InputBinding(Underscoring, new KeyGesture(Key.U, ModifierKeys.Control)) { CommandParameter = UnderlineStyle.Single });
            commandManager.RegisterInputBinding(new InputBinding(Strikethrough, new KeyGesture(Key.D5, ModifierKeys.Control)) { CommandParameter = GrapeCity.Spreadsheet.FontStyle.Strikethrough });
            // Ctrl+1 carries no parameter, so ProcessFormatCells opens the dialog on the most
            // recently used tab.
            commandManager.RegisterInputBinding(new InputBinding(FormatCells, new KeyGesture(Key.D1, ModifierKeys.Control)));
        }

        /// <summary>
        /// Bold, Italic, Underscoring and Strikethrough are refused on the new data row as well as
        /// while editing.
        /// </summary>
        private static bool CanApplyFormatting(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && !spread.IsEditing;
        }

        /// <summary>
        /// Handler used by the Bold, Italic, Underscoring and Strikethrough commands; it always
        /// uses FormatOption.Font, so the bound FontStyle or UnderlineStyle parameter decides what
        /// changes.
        /// </summary>
        internal static void ProcessApplyFormatting(object parameter, BelnoRex spread)
        {
            ProcessApplyFormatting(parameter, spread, FormatOption.Font);
        }

        /// <summary>
        /// All style changes go through a StyleActionsCommand executed by the workbook set's
        /// CommandManager against the sheet's workbook.
        /// </summary>
        internal static void ProcessApplyFormatting(object parameter, BelnoRex spread, FormatOption formatOption = FormatOption.Font)
        {
            Worksheet sheet = spread.ActiveSheet;
            var command = new StyleActionsCommand(parameter, spread.ActiveSheet, formatOption);
            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
        }

        /// <summary>
        /// The format dialog needs no active edit, no selected new row, and a sheet that can be
        /// modified.
        /// </summary>
        private static bool CanFormatCells(object parameter, BelnoRex spread)
        {
            return !spread.IsEditing && !spread.IsNewRowSelected && CanModifyCellContent(spread);
        }

        /// <summary>
        /// Builds the dialog's starting format from the style common to the selection's rows and
        /// columns, then opens the Format Cells dialog. The Tuple parameter can choose the tab or a
        /// number format index. When the dialog is accepted, the resulting format and merge choice
        /// are applied through a FormatCellsActionCommand.
        /// </summary>
        private static void ProcessFormatCells(object parameter, BelnoRex spread)
        {
            var selection = spread.Workbook.ActiveSheet.Selection;
            var format = GrapeCity.Spreadsheet.Styles.GetCommonStyle(spread.Workbook.ActiveSheet as Worksheet,
                selection.Row, selection.Column, selection.Row2, selection.Column2, out bool? useNormalFont, false);
            // When GetCommonStyle reports that the Normal font is in use, the workbook's Normal
            // style font replaces the common font before the dialog sees it.
            if (useNormalFont.GetValueOrDefault())
                format.Font = ((Workbook)spread.Workbook).Styles.NormalStyle.Font;

            IDialog dialog;
            // Item2 of the tuple selects the mode: a FormatCellsTabs value opens that tab, an int
            // opens the Number tab at that format index, and anything else, including no tuple,
            // opens the recent tab.
            var commandParameter = parameter as Tuple<ICommand, object>;
            if (commandParameter != null && commandParameter.Item2 is FormatCellsTabs tab)
            {
                dialog = BuiltInDialogs.FormatCells(spread, selection, format, tab, 0, null, false);
            }
            else if (commandParameter != null && commandParameter.Item2 is int numberFormatIndex)
            {
                dialog = BuiltInDialogs.FormatCells(spread, selection, format, FormatCellsTabs.Number, numberFormatIndex, null, false);
            }
            else
            {
                // Only this default branch sets the dialog's owner window.
                dialog = BuiltInDialogs.FormatCells(spread, selection, format, spread.FormatCellsRecentTab, 0, null, false);
                dialog.Owner = System.Windows.Window.GetWindow(spread);
            }

            // The dialog is shown with NaN coordinates, and changes are applied only when
            // ShowDialog returns true.
            if (dialog != null && dialog.ShowDialog(double.NaN, double.NaN))
            {
                var designerDialog = dialog as DesignerDialog;
                var formatCellsControl = designerDialog.DialogControl as FormatCellsControl;
                var newFormat = (StyleFormat)dialog.Value;
                // IsMergedCell is nullable: a value means the user changed merging, so the command
                // runs even when the returned format is empty; null with an empty format applies
                // nothing.
                if (!newFormat.IsEmpty() || formatCellsControl.IsMergedCell.HasValue)
                {
                    Worksheet sheet = spread.ActiveSheet;
                    var command = new FormatCellsActionCommand(newFormat, spread.ActiveSheet, formatCellsControl.IsMergedCell);
                    sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
                }
            }
        }
        #endregion

        #region formulas commands and shortcuts registering

        /// <summary>
        /// Enters the editing formula as an array formula.
        /// </summary>
        public static readonly SpreadCommand EnterArrayFormula =
            new SpreadCommand(
                nameof(EnterArrayFormula), CanEnterArrayFormula, ProcessEnterArrayFormula);

        /// <summary>
        /// Inserts a sum of the selected cells.
        /// </summary>
        public static readonly SpreadCommand AutoSumSelectedCells =
            new SpreadCommand(
                nameof(AutoSumSelectedCells), CanAutoSumSelectedCells, ProcessAutoSumSelectedCells);

        /// <summary>
        /// Calculates all worksheets, or only the active worksheet when the parameter is <c>true</c>.
        /// </summary>
        public static readonly SpreadCommand CalculateWorksheets =
            new SpreadCommand(
                nameof(CalculateWorksheets), CanCalculateWorksheets, ProcessCalculateWorksheets);

        /// <summary>
        /// F9 recalculates everything; Shift+F9 carries true, which ProcessCalculateWorksheets
        /// reads as active sheet only.
        /// </summary>
        internal static void RegisterFormulasShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(EnterArrayFormula, new KeyGesture(Key.Enter, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(AutoSumSelectedCells, new KeyGesture(Key.OemPlus, ModifierKeys.Alt)));
            commandManager.RegisterInputBinding(new InputBinding(CalculateWorksheets, new KeyGesture(Key.F9)));
            commandManager.RegisterInputBinding(new InputBinding(CalculateWorksheets, new KeyGesture(Key.F9, ModifierKeys.Shift)) { CommandParameter = true });
        }

        /// <summary>
        /// Array formulas can only be entered while editing, and not on the new data row.
        /// </summary>
        private static bool CanEnterArrayFormula(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && spread.IsEditing;
        }

        private static void ProcessEnterArrayFormula(object parameter, BelnoRex spread)
        {
            // Same call as multi-cell entry except that the fourth argument is true.
            spread.StopCellEditing(false, false, true, true, true);
        }

        private static bool CanAutoSumSelectedCells(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && !spread.IsEditing;
        }

        /// <summary>
        /// Builds an automatic SUM through the CommandManager. When the command answers with
        /// StartEditing, an edit starts with an equals sign put before the returned text: text such
        /// as SUM(B2:B9) opens the editor with =SUM(B2:B9). Other results leave the sheet as the
        /// command left it.
        /// </summary>
        private static void ProcessAutoSumSelectedCells(object parameter, BelnoRex spread)
        {
            Worksheet sheet = spread.ActiveSheet;
            var command = AutoSumCommand.Create(sheet, BuiltinFunction.Sum, true);
            var result = sheet.WorkbookSet.CommandManager.Execute(command, spread.WorkbookInternal);
            // Result text is used only when CommandAction is StartEditing; any other result ends
            // the handler.
            if (result.CommandAction == CommandActions.StartEditing)
                spread.StartCellEditing("=" + result.Value.Text);
        }

        private static bool CanCalculateWorksheets(object parameter, BelnoRex spread)
        {
            return !spread.IsEditing;
        }

        /// <summary>
        /// With a true parameter, only the active sheet is calculated through IWorksheet.Calculate
        /// and volatile cells are not triggered. For a false, null or non-bool parameter, volatile
        /// cells are triggered first and then the whole engine calculates, so the same pass
        /// recomputes them.
        /// </summary>
        private static void ProcessCalculateWorksheets(object parameter, BelnoRex spread)
        {
            var calculationEngine = spread.WorkbookInternal.WorkbookSet.CalculationEngine;
            if (parameter is bool activeSheetOnly && activeSheetOnly)
            {
                ((IWorksheet)spread.ActiveSheet).Calculate();
                return;
            }

            calculationEngine.TriggerVolatileCells();
            calculationEngine.Calculate();
        }
        #endregion

        #region general commands and shortcuts registering

        /// <summary>
        /// Copies the selected cells or drawing objects to the clipboard.
        /// </summary>
        public static readonly SpreadCommand CopySelectedCells =
            new SpreadCommand(
                nameof(CopySelectedCells), CanCopyCutSelectedCells, ProcessCopyCutSelectedCells)
            { IncludeShapes = true };

        /// <summary>
        /// Cuts the selected cells or drawing objects to the clipboard.
        /// </summary>
        public static readonly SpreadCommand CutSelectedCells =
            new SpreadCommand(
                nameof(CutSelectedCells), CanCopyCutSelectedCells, ProcessCopyCutSelectedCells)
            { IncludeShapes = true };

        /// <summary>
        /// Pastes the clipboard content.
        /// </summary>
        public static readonly SpreadCommand PasteContentFromClipboard =
            new SpreadCommand(
                nameof(PasteContentFromClipboard), CanPasteContentFromClipboard, ProcessPasteContentFromClipboard)
            { IncludeShapes = true };

        /// <summary>
        /// Brings the selected drawing objects to the front.
        /// </summary>
        public static readonly SpreadCommand ShapeBringToFront =
            new SpreadCommand(
                nameof(ShapeBringToFront), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Brings the selected drawing objects forward.
        /// </summary>
        public static readonly SpreadCommand ShapeBringForward =
            new SpreadCommand(
                nameof(ShapeBringForward), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Sends the selected drawing objects to the back.
        /// </summary>
        public static readonly SpreadCommand ShapeSendToBack =
            new SpreadCommand(
                nameof(ShapeSendToBack), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Sends the selected drawing objects backward.
        /// </summary>
        public static readonly SpreadCommand ShapeSendBackward =
            new SpreadCommand(
                "ShapeSendBackward ", CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Groups the selected drawing objects.
        /// </summary>
        public static readonly SpreadCommand ShapeGroup =
            new SpreadCommand(
                nameof(ShapeGroup), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Ungroups the selected drawing objects.
        /// </summary>
        public static readonly SpreadCommand ShapeUnGroup =
            new SpreadCommand(
                nameof(ShapeUnGroup), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Regroups the selected drawing objects.
        /// </summary>
        public static readonly SpreadCommand ShapeReGroup =
            new SpreadCommand(
                nameof(ShapeReGroup), CanDoShapeAction, ProcessShapeActionsCommand);

        /// <summary>
        /// Copy and cut share one handler, so the true parameter on Ctrl+X is the only thing that
        /// makes it cut.
        /// </summary>
        internal static void RegisterGeneralShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(CopySelectedCells, new KeyGesture(Key.C, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(CutSelectedCells, new KeyGesture(Key.X, ModifierKeys.Control)) { CommandParameter = true });
            commandManager.RegisterInputBinding(new InputBinding(PasteContentFromClipboard, new KeyGesture(Key.V, ModifierKeys.Control)));
        }

        private static bool CanCopyCutSelectedCells(object parameter, BelnoRex spread)
        {
            return CanModifyCellContent(spread);
        }

        /// <summary>
        /// Page-fit and shape commands are never disabled by their gate; their handlers decide what
        /// to do.
        /// </summary>
        private static bool CanDoPagesAction(object parameter, BelnoRex spread)
        {
            return true;
        }

        private static bool CanDoShapeAction(object parameter, BelnoRex spread)
        {
            return true;
        }

        /// <summary>
        /// Works on the drawing's processing objects, and does nothing when there are none. An
        /// Actions parameter builds that action. Ungroup is the exception: it takes the selected
        /// drawing objects instead. A ZOrderCommand parameter builds a z-order change. The command
        /// always receives a copy of the array.
        /// </summary>
        private static void ProcessShapeActionsCommand(object parameter, BelnoRex spread)
        {
            var sheet = (Worksheet)spread.Workbook.ActiveSheet;
            var drawing = sheet.Drawing;
            var shapes = drawing.GetProcessingDrawingObjects();
            if (shapes != null)
            {
                ShapeActionsCommand command = null;
                if (parameter is ShapeActionsCommand.Actions action)
                {
                    // Ungroup takes SelectedDrawingObjects rather than the processing set, so the
                    // groups the user selected are the ones that get split.
                    if (action == ShapeActionsCommand.Actions.Ungroup)
                        shapes = drawing.SelectedDrawingObjects;
                    // ArrayHelper.Clone copies all the elements from index 0, so later changes to
                    // the drawing's arrays do not reach the queued command.
                    command = new ShapeActionsCommand(ArrayHelper.Clone(shapes, 0, shapes.Length), action);
                }
                else if (parameter is ZOrderCommand zOrder)
                {
                    command = ShapeActionsCommand.ZOrder(ArrayHelper.Clone(shapes, 0, shapes.Length), zOrder);
                }

                sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
            }
        }

        /// <summary>
        /// On the new data row, the anchor column's formula, or its text when there is no formula,
        /// goes to the system clipboard as plain text; the clipboard is cleared when that cell has
        /// no data. Selected drawing objects are copied or cut as shapes. Otherwise cells are
        /// copied through ClipboardCopyCommand.
        /// </summary>
        private static void ProcessCopyCutSelectedCells(object parameter, BelnoRex spread)
        {
            // Cutting needs a boxed true; the Ctrl+C binding has no parameter and copies.
            var isCut = parameter is bool cut && cut;
            // The isCut flag is not consulted on the new-row path, so cutting there places text on
            // the clipboard without clearing the cell.
            if (spread.IsNewRowSelected)
            {
                var cellData = spread.GetNewRowCellData(spread._newRowAnchorColumn, false);
                if (cellData == null)
                {
                    System.Windows.Clipboard.Clear();
                    return;
                }

                // A formula is preferred over text: a cell holding =A1+1 puts that formula on the
                // clipboard, while a plain value puts its text as formatted for the workbook.
                System.Windows.Clipboard.SetText(string.IsNullOrEmpty(cellData.Formula) ? cellData.GetText(spread.Workbook) : cellData.Formula);
                return;
            }

            Worksheet sheet = spread.ActiveSheet;
            // Drawing objects take priority over cells; while any are selected, the cell range is
            // not copied.
            if (sheet.Drawing.ContainsSelectedDrawingObjects)
            {
                Command shapeCommand;
                if (isCut)
                    shapeCommand = new ClipboardCutShapeCommand(sheet);
                else
                    shapeCommand = new ClipboardCopyShapeCommand();
                sheet.WorkbookSet.CommandManager.Execute(shapeCommand, sheet.Workbook);
                return;
            }

            var view = sheet.View;
            Reference range;
            // With no selection the active cell becomes a one-cell range, e.g. (7, 3)-(7, 3).
            if (view.SelectionCount == 0)
            {
                view.GetActiveCell(out var row, out var col);
                range = new Reference(row, col, row, col);
            }
            else
            {
                range = view.GetSelection(0);
                // A cut whose range cuts through a merged cell without covering it is refused: the
                // clipboard copy state is ended and a message is shown.
                if (isCut && sheet.LayoutManager.IsIntersectedButNotOverlapMergedCell(range.Row, range.Column, range.Row2, range.Column2))
                {
                    spread.StopClipboardCopyingWorksheet(true);
                    MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("InvalidMergedCellAction"),
                        Constants.DefaultDialogTitle);
                    return;
                }
            }

            // Copy works with one selection range, or the active cell when nothing is selected.
            // Several ranges give a message.
            if (sheet.View.SelectionCount <= 1)
            {
                // All manipulation options are copied, and isCut tells the command whether the
                // source is to be moved.
                var command = new ClipboardCopyCommand(sheet, range.Row, range.Column, range.Row2, range.Column2, ManipulationOptions.All, isCut);
                sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
                return;
            }

            // Reached when more than one selection area exists.
            MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("InvalidMultipleSelectionsAction"),
                Constants.DefaultDialogTitle);
        }

        private static bool CanPasteContentFromClipboard(object parameter, BelnoRex spread)
        {
            return CanModifyCellContent(spread);
        }

        /// <summary>
        /// Shared gate for copy, cut, paste and delete: no processing in progress, and an active
        /// sheet with at least one row and one column.
        /// </summary>
        internal static bool CanModifyCellContent(BelnoRex spread)
        {
            if (!spread.IsProcessing)
            {
                var sheet = spread.ActiveSheet;
                if (sheet != null && sheet.ColumnCount > 0 && sheet.RowCount > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Three paths. When a copy source workbook exists and the new row is not selected, a UI
        /// paste runs with the options from the parameter. On the new data row, a new-row paste
        /// runs and the new-row selection is reset to the pasted columns. Otherwise exactly one
        /// selection area is required, and either a shape paste or a full paste runs.
        /// </summary>
        private static void ProcessPasteContentFromClipboard(object parameter, BelnoRex spread)
        {
            // A ManipulationOptions parameter narrows the paste; anything else, including null,
            // means All.
            var options = parameter is ManipulationOptions manipulationOptions ? manipulationOptions : ManipulationOptions.All;
            Worksheet sheet = spread.ActiveSheet;
            var view = sheet.View;
            // The "as" cast gives null when nothing was copied inside the workbook set or the copy
            // source is not a WpfWorkbook, and pasting then falls to the other paths.
            var copyingWorkbook = sheet.WorkbookSet.CopyingWorkbook as WpfWorkbook;
            Command command;
            if (copyingWorkbook != null && !spread.IsNewRowSelected)
            {
                var pasteCommand = ClipboardPasteCommand.Paste(sheet, options);
                pasteCommand.IsUIAction = true;
                command = pasteCommand;
            }
            else if (spread.IsNewRowSelected)
            {
                // The new-row paste starts at the new-row selection's first column; its result
                // decides the new selection, and the method returns without reaching the shared
                // Execute at the end.
                var newRowCommand = new NewDataRowClipboardPasteCommand((WpfWorksheet)sheet, 0, 0, spread._newRowSelection.Column);
                var result = sheet.WorkbookSet.CommandManager.Execute(newRowCommand, sheet.Workbook);
                // The new-row selection is updated only when the paste succeeded and reported at
                // least one selection, e.g. a three-column paste from column 2 selects new-row
                // columns 2 to 4.
                if (result.Success && result.SelectionLength != 0)
                {
                    var selection = result.GetSelection(0);
                    spread.SelectNewRow(selection.Column, selection.Column2);
                }
                return;
            }
            else
            {
                // Without an internal copy source, zero or several selection areas make the paste
                // do nothing.
                if (view.SelectionCount != 1)
                    return;

                if (sheet.Drawing.ContainsSelectedDrawingObjects)
                {
                    command = new ClipboardPasteShapeCommand(sheet, (string)null);
                }
                else
                {
                    // On this path the options from the parameter are not used; the paste always
                    // uses All.
                    var pasteCommand = ClipboardPasteCommand.Paste(sheet, ManipulationOptions.All);
                    pasteCommand.IsUIAction = true;
                    command = pasteCommand;
                }
            }

            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
        }

        private static bool CanClearContents(object parameter, BelnoRex spread)
        {
            return CanModifyCellContent(spread);
        }

        /// <summary>
        /// Clears only contents, using the Default options, and only when the sheet selection is
        /// not empty.
        /// </summary>
        private static void ProcessClearContents(object parameter, BelnoRex spread)
        {
            Worksheet sheet = spread.ActiveSheet;
            if (sheet.Selection.Count > 0)
                sheet.Selection.Clear(ManipulationOptions.Default);
        }
        #endregion

        #region grid operations commands and shortcuts registering

        /// <summary>
        /// Hides or unhides the selected rows or columns.
        /// </summary>
        public static readonly SpreadCommand HideUnhideRowsColumns =
            new SpreadCommand(
                nameof(HideUnhideRowsColumns), CanHideUnhideRowsColumns, ProcessHideUnhideRowsColumns);

        /// <summary>
        /// The four gestures carry 0 to 3, which ProcessHideUnhideRowsColumns maps to hide or
        /// unhide, and to one of two values of the command's boolean argument.
        /// </summary>
        internal static void RegisterGridOperations(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(HideUnhideRowsColumns, new KeyGesture(Key.D0, ModifierKeys.Control)) { CommandParameter = 0 });
            commandManager.RegisterInputBinding(new InputBinding(HideUnhideRowsColumns, new KeyGesture(Key.D9, ModifierKeys.Control)) { CommandParameter = 1 });
            commandManager.RegisterInputBinding(new InputBinding(HideUnhideRowsColumns, new KeyGesture(Key.D0, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = 2 });
            commandManager.RegisterInputBinding(new InputBinding(HideUnhideRowsColumns, new KeyGesture(Key.D9, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = 3 });
        }

        private static bool CanHideUnhideRowsColumns(object parameter, BelnoRex spread)
        {
            return !spread.IsEditing;
        }

        /// <summary>
        /// Builds a row or column hide/unhide command over every selection area. 0 and 1 hide, and
        /// 2 and 3 unhide; the boolean argument is true for the 0-key gestures and false for the
        /// 9-key ones.
        /// </summary>
        private static void ProcessHideUnhideRowsColumns(object parameter, BelnoRex spread)
        {
            Command command = null;
            Worksheet sheet = spread.ActiveSheet;
            var selections = sheet.View.GetSelections(false);
            // The parameter must be a boxed int; a null or other type makes the unboxing cast
            // throw, and values outside 0 to 3 build no command.
            switch ((int)parameter)
            {
                case 0:
                    command = new RowColumnActionsCommand(RowColumnActionsCommand.Actions.Hide, true, sheet, selections);
                    break;
                case 1:
                    command = new RowColumnActionsCommand(RowColumnActionsCommand.Actions.Hide, false, sheet, selections);
                    break;
                case 2:
                    command = new RowColumnActionsCommand(RowColumnActionsCommand.Actions.Unhide, true, sheet, selections);
                    break;
                case 3:
                    command = new RowColumnActionsCommand(RowColumnActionsCommand.Actions.Unhide, false, sheet, selections);
                    break;
            }

            if (command != null)
                sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
        }
        #endregion

        #region move commands and shortcuts registering

        /// <summary>
        /// Moves the active cells one step to the left.
        /// </summary>
        public static readonly SpreadCommand MoveLeft =
            new SpreadCommand(
                nameof(MoveLeft), CanMoveLeft, ProcessMoveLeft);

        /// <summary>
        /// Moves the active cells one step to the right.
        /// </summary>
        public static readonly SpreadCommand MoveRight =
            new SpreadCommand(
                nameof(MoveRight), CanMoveRight, ProcessMoveRight);

        /// <summary>
        /// Moves the active cells one step downwards.
        /// </summary>
        public static readonly SpreadCommand MoveDown =
            new SpreadCommand(
                nameof(MoveDown), CanMoveDown, ProcessMoveDown);

        /// <summary>
        /// Moves the active cells one step upwards.
        /// </summary>
        public static readonly SpreadCommand MoveUp =
            new SpreadCommand(
                nameof(MoveUp), CanMoveUp, ProcessMoveUp);

        /// <summary>
        /// Moves the active cells leftwards to the next cell with data.
        /// </summary>
        public static readonly SpreadCommand MoveLastCellLeft =
            new SpreadCommand(
                nameof(MoveLastCellLeft), CanMoveLastCellLeft, ProcessMoveLastCellLeft);

        /// <summary>
        /// Moves the active cells rightwards to the next cell with data.
        /// </summary>
        public static readonly SpreadCommand MoveLastCellRight =
            new SpreadCommand(
                nameof(MoveLastCellRight), CanMoveLastCellRight, ProcessMoveLastCellRight);

        /// <summary>
        /// Moves the active cells upwards to the next cell with data.
        /// </summary>
        public static readonly SpreadCommand MoveLastCellUp =
            new SpreadCommand(
                nameof(MoveLastCellLeft), CanMoveLastCellUp, ProcessMoveLastCellUp);

        /// <summary>
        /// Moves the active cells downwards to the next cell with data.
        /// </summary>
        public static readonly SpreadCommand MoveLastCellDown =
            new SpreadCommand(
                nameof(MoveLastCellDown), CanMoveLastCellDown, ProcessMoveLastCellDown);

        /// <summary>
        /// Moves the active cells downwards by a screen.
        /// </summary>
        public static readonly SpreadCommand MoveDownByScreen =
            new SpreadCommand(
                "MoveDownByPage", CanMoveDownByPage, ProcessMoveDownByPage);

        /// <summary>
        /// Moves the active cells upwards by a screen.
        /// </summary>
        public static readonly SpreadCommand MoveUpByScreen =
            new SpreadCommand(
                "MoveUpByPage", CanMoveUpByPage, ProcessMoveUpByPage);

        /// <summary>
        /// Moves the active cells to the first cell which has data in the same row.
        /// </summary>
        public static readonly SpreadCommand MoveToFirstCellInRow =
            new SpreadCommand(
                nameof(MoveToFirstCellInRow), CanMoveToFirstCellInRow, ProcessMoveToFirstCellInRow);

        /// <summary>
        /// Moves the active cells to the last cell which has data in the row.
        /// </summary>
        public static readonly SpreadCommand MoveToLastCellInRow =
            new SpreadCommand(
                nameof(MoveToLastCellInRow), CanMoveToLastCellInRow, ProcessMoveToLastCellInRow);

        /// <summary>
        /// Select the active cell.
        /// </summary>
        public static readonly SpreadCommand SelectActiveCell =
            new SpreadCommand(
                "SelectAciveCell", CanSelectActiveCell, ProcessSelectActiveCell);

        /// <summary>
        /// Scrolls the current view to display the active cell in the center of the view.
        /// This command does not change the selection.
        /// </summary>
        public static readonly SpreadCommand ShowActiveCell =
            new SpreadCommand(
                nameof(ShowActiveCell), CanShowActiveCell, ProcessShowActiveCell);

        /// <summary>
        /// Moves the active cell.
        /// </summary>
        public static readonly SpreadCommand MoveActiveCell =
            new SpreadCommand(
                nameof(MoveActiveCell), CanMoveActiveCell, ProcessMoveActiveCell);

        /// <summary>
        /// Moves the active cells rightwards by a screen.
        /// </summary>
        public static readonly SpreadCommand MoveRightByScreen;

        /// <summary>
        /// Moves the active cells leftwards by a screen.
        /// </summary>
        public static readonly SpreadCommand MoveLeftByScreen;

        /// <summary>
        /// Moves the active cells rightwards to the edge of the data.
        /// </summary>
        public static readonly SpreadCommand MoveRightDataEdge;

        /// <summary>
        /// Moves the active cells leftwards to the edge of the data.
        /// </summary>
        public static readonly SpreadCommand MoveLeftDataEdge;

        /// <summary>
        /// Moves the active cells downwards to the edge of the data.
        /// </summary>
        public static readonly SpreadCommand MoveDownDataEdge;

        /// <summary>
        /// Moves the active cells upwards to the edge of the data.
        /// </summary>
        public static readonly SpreadCommand MoveUpDataEdge;

        /// <summary>
        /// Moves the active cells to the first cell of the sheet.
        /// </summary>
        public static readonly SpreadCommand MoveToFirstCell;

        /// <summary>
        /// Moves the active cells to the last cell of the sheet.
        /// </summary>
        public static readonly SpreadCommand MoveToLastCell;

        /// <summary>
        /// Enter, Shift+Enter, Tab and Shift+Tab send an ExpandDirection to MoveActiveCell.
        /// Ctrl+period sends none, which moves the active cell within a multi-cell selection
        /// through AutoIn.
        /// </summary>
        internal static void RegisterNavigationShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(MoveLeft, new KeyGesture(Key.Left)));
            commandManager.RegisterInputBinding(new InputBinding(MoveRight, new KeyGesture(Key.Right)));
            commandManager.RegisterInputBinding(new InputBinding(MoveDown, new KeyGesture(Key.Down)));
            commandManager.RegisterInputBinding(new InputBinding(MoveUp, new KeyGesture(Key.Up)));
            commandManager.RegisterInputBinding(new InputBinding(MoveLastCellLeft, new KeyGesture(Key.Left, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(MoveLastCellRight, new KeyGesture(Key.Right, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(MoveLastCellDown, new KeyGesture(Key.Down, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(MoveLastCellUp, new KeyGesture(Key.Up, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(MoveDownByScreen, new KeyGesture(Key.PageDown)));
            commandManager.RegisterInputBinding(new InputBinding(MoveUpByScreen, new KeyGesture(Key.PageUp)));
            commandManager.RegisterInputBinding(new InputBinding(MoveToFirstCellInRow, new KeyGesture(Key.Home)));
            commandManager.RegisterInputBinding(new InputBinding(MoveToLastCellInRow, new KeyGesture(Key.End)));
            commandManager.RegisterInputBinding(new InputBinding(SelectActiveCell, new KeyGesture(Key.Back, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ShowActiveCell, new KeyGesture(Key.Back, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(MoveActiveCell, new KeyGesture(Key.Enter)) { CommandParameter = ExpandDirection.Down });
            commandManager.RegisterInputBinding(new InputBinding(MoveActiveCell, new KeyGesture(Key.Enter, ModifierKeys.Shift)) { CommandParameter = ExpandDirection.Up });
            commandManager.RegisterInputBinding(new InputBinding(MoveActiveCell, new KeyGesture(Key.Tab, ModifierKeys.Shift)) { CommandParameter = ExpandDirection.Left });
            commandManager.RegisterInputBinding(new InputBinding(MoveActiveCell, new KeyGesture(Key.Tab)) { CommandParameter = ExpandDirection.Right });
            commandManager.RegisterInputBinding(new InputBinding(MoveActiveCell, new KeyGesture(Key.OemPeriod, ModifierKeys.Control)));
        }

        /// <summary>
        /// Makes a cell active and selects it. The row int.MaxValue - 1 selects the new data row at
        /// the given column. Any other row snaps to the top-left of a merged cell, raises leave and
        /// enter notifications, and replaces all selections with the cell or its merged area. It
        /// optionally scrolls to the cell with ScrollMode.Nearest.
        /// </summary>
        private static void SetNewActiveCell(BelnoRex spread, int activeRow, int activeColumn, bool scrollToCell)
        {
            // WorkingWorksheet, when set, takes precedence over the active sheet, so the sheet an
            // edit was on is the one updated.
            var sheet = spread.WorkingWorksheet ?? spread.ActiveSheet;
            if (activeRow == int.MaxValue - 1)
            {
                spread.SelectNewRow(activeColumn, activeColumn);
                if (scrollToCell)
                {
                    int viewRow;
                    int viewColumn;
                    spread.GetActivePane(sheet, out viewRow, out viewColumn);
                    // The new row is scrolled to row -1 when it sits at the top and to RowCount
                    // when it sits at the bottom, just outside the data rows.
                    spread.ScrollToCell(viewRow, viewColumn,
                        sheet.DataManager.NewRowPosition == NewRowPosition.Top ? -1 : sheet.RowCount, activeColumn,
                        ScrollMode.Nearest);
                }
            }
            else
            {
                // Leaving the new-row state comes first, so the rest of the method works on
                // ordinary sheet cells.
                spread.IsNewRowSelected = false;
                var initialized = spread.ControlsCreated;
                var sheetView = sheet.View;
                bool containsMergedCell;
                Reference newMergeRange;
                // A target inside a merged area is moved to the area's top-left: a merge over rows
                // 4 to 6 and columns 1 to 3 turns a request for (5, 2) into active cell (4, 1),
                // with selection (4, 1)-(6, 3).
                if (containsMergedCell = sheet.LayoutManager.FindMergedCell(activeRow, activeColumn, out newMergeRange))
                {
                    activeRow = newMergeRange.Row;
                    activeColumn = newMergeRange.Column;
                }

                // Leave and enter notifications are only raised once the controls are created.
                if (initialized)
                {
                    sheetView.GetActiveCell(out var oldRow, out var oldCol);
                    // A true result from OnLeaveCell cancels the move before any selection is
                    // touched.
                    if (spread.OnLeaveCell(oldRow, oldCol, activeRow, activeColumn))
                        return;
                }

                // All selections are cleared before the new active cell is set, so at most one
                // selection area exists afterwards.
                sheetView.ClearSelections(false);
                sheetView.SetActiveCell(activeRow, activeColumn, false, false);
                if (initialized)
                    spread.OnEnterCell(activeRow, activeColumn);
                // The merged case passes initialized && !scrollToCell as AddSelection's fifth
                // argument, while the single-cell case passes initialized alone.
                if (containsMergedCell)
                    sheetView.AddSelection(activeRow, activeColumn, newMergeRange.Row2, newMergeRange.Column2, initialized && !scrollToCell, false);
                else
                    sheetView.AddSelection(activeRow, activeColumn, activeRow, activeColumn, initialized, false);

                if (scrollToCell)
                {
                    sheet.LayoutManager.GetActivePane(out var viewRow, out var viewColumn);
                    spread.ScrollToCell(viewRow, viewColumn, activeRow, activeColumn, ScrollMode.Nearest);
                }
            }
        }


        /// <summary>
        /// Arrow keys work when no edit is in progress and nothing prevents cancelling, or when the
        /// formula editor is at a point where arrow keys pick a cell reference.
        /// </summary>
        private static bool CanMoveLeft(object parameter, BelnoRex spread)
        {
            return (!spread.IsEditing && !spread.IsPreventCancellingAction()) || IsAcceptMoveFormula(spread);
        }
        /// <summary>
        /// A formula edit accepts key moves only when the cursor is at a place that can take a
        /// reference (InputableRange) and the editor accepts key moves; a pending prevent-cancel
        /// state refuses both.
        /// </summary>
        private static bool IsAcceptMoveFormula(BelnoRex spread)
        {
            if (spread.IsPreventCancellingAction())
                return false;

            return spread.FormulaSelectionFeauture.InputableRange &&
                    spread.FormulaSelectionFeauture.IsAcceptKeyMove;
        }
        /// <summary>
        /// An edit that cannot take a reference is committed first, and a Cancel result ends the
        /// move. During reference entry the edit stays open and the move changes the reference
        /// instead.
        /// </summary>
        private static void ProcessMoveLeft(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var isInputableRange = isEditing && formulaSelection.InputableRange;

            if (isEditing && !isInputableRange)
            {
                if (spread.StopCellEditing(false, false) == StopEditingResult.Cancel)
                    return;
            }

            ProcessMoveOneCell(Direction.Left, spread, true);
        }

        /// <summary>
        /// Right and Up use exactly the rules of Left; Down has its own.
        /// </summary>
        private static bool CanMoveRight(object parameter, BelnoRex spread)
        {
            return CanMoveLeft(parameter, spread);
        }

        private static void ProcessMoveRight(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var isInputableRange = isEditing && formulaSelection.InputableRange;

            if (isEditing && !isInputableRange)
            {
                if (spread.StopCellEditing(false, false) == StopEditingResult.Cancel)
                    return;
            }

            ProcessMoveOneCell(Direction.Right, spread, true);
        }

        /// <summary>
        /// Unlike the other arrows, Down does not check IsPreventCancellingAction when no edit is
        /// in progress. While editing it is allowed for a reference move or when the triggering key
        /// is Enter.
        /// </summary>
        private static bool CanMoveDown(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing)
            {
                if (IsAcceptMoveFormula(spread))
                    return true;

                var keyEventArgs = parameter as KeyEventArgs;
                return keyEventArgs != null && keyEventArgs.Key == Key.Enter;
            }

            return true;
        }

        /// <summary>
        /// Same commit-then-move pattern as the other arrow handlers.
        /// </summary>
        private static void ProcessMoveDown(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var isInputableRange = isEditing && formulaSelection.InputableRange;

            if (isEditing && !isInputableRange)
            {
                if (spread.StopCellEditing(false, false) == StopEditingResult.Cancel)
                    return;
            }

            ProcessMoveOneCell(Direction.Down, spread, true);
        }

        /// <summary>
        /// Moves one cell when nextCell is true, or jumps as Ctrl+arrow does when it is false.
        /// During reference entry or modeless selection, the connector moves the reference cell.
        /// Otherwise the active cell, or the new-row anchor column, is adjusted by
        /// AdjustRangeReference and made active without scrolling. The view is then scrolled to the
        /// result.
        /// </summary>
        private static void ProcessMoveOneCell(Direction direction, BelnoRex spread, bool nextCell)
        {
            int viewRow, viewColumn;
            var activeCell = RangeReference.Empty;
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var inputableRangeInFormulaSelection = isEditing && formulaSelection.InputableRange;
            // Modeless selection behaves like reference entry even when no cell edit is in
            // progress.
            var handleModelessSelection = inputableRangeInFormulaSelection || spread.IsModelessSelecting;

            if (handleModelessSelection)
            {
                var connector = formulaSelection.FormulaEditorConnector;
                // The pane is looked up from the cell's position, since the reference cell can sit
                // in a different frozen pane than the active cell.
                activeCell = connector.AdjustAppendingCell(direction, nextCell);
                spread.ActiveSheet.LayoutManager.GetPane(activeCell.Row, activeCell.Column, out viewRow,
                    out viewColumn);
            }
            else
            {
                var workbook = spread.WorkbookInternal.ActiveSheet;
                int oldViewRow, oldViewColumn;
                spread.GetActivePane(workbook, out oldViewRow, out oldViewColumn);
                int modelRow, modelColumn;
                if (spread.IsNewRowSelected)
                {
                    // The new row is given the int.MaxValue - 1 sentinel so AdjustRangeReference
                    // and SetNewActiveCell treat it as the new data row.
                    modelRow = int.MaxValue - 1;
                    modelColumn = spread._newRowAnchorColumn;
                }
                else
                {
                    workbook.View.GetActiveCell(out modelRow, out modelColumn);
                }

                var current = new RangeReference(modelRow, modelColumn, modelRow, modelColumn);
                activeCell = spread.AdjustRangeReference(direction, current, modelRow, modelColumn, nextCell);

                // An empty result means no move is possible, for example at the sheet edge, and
                // nothing changes.
                if (activeCell.IsEmpty())
                    return;

                // Scrolling is done at the end of this method, so SetNewActiveCell is told not to
                // scroll.
                SetNewActiveCell(spread, activeCell.Row, activeCell.Column, false);
                spread.GetActivePane(workbook, out viewRow, out viewColumn);
                // When the move crosses into another pane, such as over a freeze line, the data
                // validation layer is refreshed for the new pane.
                if (oldViewRow != viewRow || oldViewColumn != viewColumn)
                    spread.RefreshDataValidationLayer(true);
            }
            if (activeCell.IsEmpty())
                return;

            // While the new row is selected, the scroll target is RowCount, the new row's position
            // below the data, and the selections are redrawn.
            if (spread.IsNewRowSelected && !handleModelessSelection)
            {
                spread.ScrollToCell(viewRow, viewColumn, spread.ActiveSheet.RowCount, activeCell.Column);
                spread.InvalidateSelections();
            }
            else
            {
                spread.ScrollToCell(viewRow, viewColumn, activeCell.Row, activeCell.Column);
            }
        }

        private static bool CanMoveUp(object parameter, BelnoRex spread)
        {
            return CanMoveLeft(parameter, spread);
        }

        private static void ProcessMoveUp(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var isInputableRange = isEditing && formulaSelection.InputableRange;

            if (isEditing && !isInputableRange)
            {
                if (spread.StopCellEditing(false, false) == StopEditingResult.Cancel)
                    return;
            }

            ProcessMoveOneCell(Direction.Up, spread, true);
        }

        /// <summary>
        /// Ctrl+Up is always allowed from the new data row so the user can leave it, while
        /// Ctrl+Down is refused there.
        /// </summary>
        private static bool CanMoveLastCellUp(object parameter, BelnoRex spread)
        {
            return spread.IsNewRowSelected || CanMoveLastCell(Direction.Up, spread);
        }

        /// <summary>
        /// Outside formula selection, Ctrl+Up on the new row commits any edit and returns to the
        /// sheet's active cell. It gives up if the edit is still open after the commit attempt.
        /// </summary>
        private static void ProcessMoveLastCellUp(object parameter, BelnoRex spread)
        {
            if (spread.IsNewRowSelected && !spread.IsFormulaSelecting)
            {
                if (spread.IsEditing)
                {
                    spread.StopCellEditing(false, false);
                    // IsEditing still true after StopCellEditing means the commit did not happen,
                    // so the new row stays selected.
                    if (spread.IsEditing)
                        return;
                }
                // Deselecting restores the sheet's own active cell, which is then scrolled into
                // view in the active pane.
                spread.DeselectNewRow();
                spread.InvalidateSelections();
                int viewRow, viewColumn;
                spread.ActiveSheet.LayoutManager.GetActivePane(out viewRow, out viewColumn);
                int row, column;
                spread.ActiveSheet.View.GetActiveCell(out row, out column);
                spread.ScrollToCell(viewRow, viewColumn, row, column);
                return;
            }

            // A false nextCell makes ProcessMoveOneCell jump to the data edge instead of moving
            // one cell.
            ProcessMoveOneCell(Direction.Up, spread, false);
        }

        private static bool CanMoveLastCellDown(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && CanMoveLastCell(Direction.Down, spread);
        }

        private static void ProcessMoveLastCellDown(object parameter, BelnoRex spread)
        {
            ProcessMoveOneCell(Direction.Down, spread, false);
        }

        private static bool CanMoveLastCellLeft(object parameter, BelnoRex spread)
        {
            return CanMoveLastCell(Direction.Left, spread);
        }

        private static void ProcessMoveLastCellLeft(object parameter, BelnoRex spread)
        {
            ProcessMoveOneCell(Direction.Left, spread, false);
        }

        private static bool CanMoveLastCellRight(object parameter, BelnoRex spread)
        {
            return CanMoveLastCell(Direction.Right, spread);
        }

        private static void ProcessMoveLastCellRight(object parameter, BelnoRex spread)
        {
            ProcessMoveOneCell(Direction.Right, spread, false);
        }

        /// <summary>
        /// Ctrl+arrow is allowed when no edit is in progress or the formula editor takes key moves;
        /// the direction does not change the answer.
        /// </summary>
        private static bool CanMoveLastCell(Direction direction, BelnoRex spread)
        {
            return !spread.IsEditing || IsAcceptMoveFormula(spread);
        }

        /// <summary>
        /// PageUp/PageDown are refused when a cancel is being prevented, and PageDown is also
        /// refused on the new row. During reference entry the pane comes from the reference cell's
        /// main row and column, or from the active cell when they are -1 (unset). Otherwise the
        /// active pane is used. The test compares the pane's top row and its visible row count with
        /// the sheet bounds.
        /// </summary>
        private static bool CanMoveByPage(BelnoRex spread, bool down)
        {
            if (spread.IsPreventCancellingAction()
                || down && spread.IsNewRowSelected)
                return false;
            var activeSheet = spread.WorkbookInternal.ActiveSheet;
            var layoutManager = activeSheet.LayoutManager;
            int viewRow, viewColumn;
            if ((spread.IsEditing && spread.FormulaSelectionFeauture.InputableRange) || spread.IsModelessSelecting)
            {
                var info = spread.FormulaSelectionFeauture.FormulaEditorConnector._appendingParamInfo;
                int row, col;
                if (info.RowMain != -1 && info.ColumnMain != -1)
                {
                    row = info.RowMain;
                    col = info.ColumnMain;
                }
                else
                {
                    activeSheet.View.GetActiveCell(out row, out col);
                }
                layoutManager.GetPane(row, col, out viewRow, out viewColumn);
            }
            else
            {
                layoutManager.GetActivePane(out viewRow, out viewColumn);
            }
            var paneRow = layoutManager.GetPaneRow(viewRow);
            var viewCount = spread.ViewEngine.GetVisibleCount(spread, viewRow, false);

            if (down)
            {
                // Down fails when no row is visible or the screen already reaches the end: top row
                // 90 with 15 visible rows in a 100-row sheet gives 105 >= 100, so false.
                if (viewCount == 0 || paneRow + viewCount >= activeSheet.RowCount)
                    return false;
            }
            else if (viewCount <= 0 || paneRow == 0)
                return false;

            return true;
        }

        private static bool CanMoveDownByPage(object parameter, BelnoRex spread)
        {
            return CanMoveByPage(spread, true);
        }

        private static bool CanMoveUpByPage(object parameter, BelnoRex spread)
        {
            return CanMoveByPage(spread, false);
        }

        private static void ProcessMoveDownByPage(object parameter, BelnoRex spread)
        {
            ProcessMoveByPage(spread, true);
        }

        private static void ProcessMoveUpByPage(object parameter, BelnoRex spread)
        {
            ProcessMoveByPage(spread, false);
        }

        /// <summary>
        /// Commits a non-formula edit first and stops if that is cancelled. ScrollOneScreen then
        /// computes the new top row and active cell. Pixel scrolling gets at least one row of
        /// progress. When the top row changes, the pane is repositioned and either the formula
        /// reference cell or the active cell moves to the computed cell.
        /// </summary>
        private static void ProcessMoveByPage(BelnoRex spread, bool down)
        {
            if (spread.IsEditing && !spread.IsFormulaSelecting)
            {
                if (spread.StopCellEditing(false, false) == StopEditingResult.Cancel)
                    return;
            }
            var activeSheet = spread.WorkbookInternal.ActiveSheet;
            var layoutManager = activeSheet.LayoutManager;
            layoutManager.GetActivePane(out var viewRow, out var viewColumn);
            // The old top row is recorded so a move that does not change the top row can be
            // detected afterwards.
            var oldTopRow = layoutManager.GetPaneRow(viewRow);

            ScrollOneScreen(down ? ExpandDirection.Down : ExpandDirection.Up, spread, out var topRow,
                out var leftColumn, out int modelActiveRow, out int modelActiveColumn);

            // In pixel scroll mode a screen step can leave the top row unchanged; the top then
            // moves by one visible row so each key press has an effect.
            if (oldTopRow == topRow && spread.VerticalScrollMode == VerticalScrollMode.Pixel)
            {
                var layoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                // GetViewIndex returns a negative value for a row that is not in the view list;
                // its bitwise complement gives the nearest view position, a pattern used
                // throughout these methods.
                var index = layoutModel.GetViewIndex(oldTopRow);
                if (index < 0)
                    index = ~index;
                if (down && index < layoutModel.Count - 1)
                    topRow = layoutModel.GetModelIndex(index + 1);
                else if (!down && index > 0)
                    topRow = layoutModel.GetModelIndex(index - 1);
            }

            // When the top row is unchanged, nothing scrolls and the active cell stays put.
            if (oldTopRow != topRow)
            {
                if (activeSheet.View.FreezePanes)
                {
                    var splitRow = activeSheet.View.SplitRow;
                    // With frozen panes, a target at or below the split row is handled in the
                    // lower pane (viewRow 1).
                    if (splitRow > 0 && modelActiveRow >= splitRow)
                        viewRow = 1;
                }
                layoutManager.SetPaneRow(viewRow, topRow);
                spread.ScrollToCell(viewRow, viewColumn, topRow, -1, ScrollMode.TopLeft);
                // During formula selection only the appended reference cell moves; the sheet's
                // active cell, which is the cell being edited, stays put.
                if (spread.IsFormulaSelecting)
                {
                    spread.FormulaSelectionFeauture.FormulaEditorConnector.AppendingOneCell(modelActiveRow, modelActiveColumn);
                }
                else
                {
                    SetNewActiveCell(spread, modelActiveRow, modelActiveColumn, false);
                }
            }
        }

        /// <summary>
        /// Computes where a one-screen scroll ends up, without changing the view. The outputs are
        /// the pane's new top row, its new left column and the new active cell in model
        /// coordinates. Row and column layout models map model indices to view positions of visible
        /// cells. All the distance arithmetic is done in view positions and converted back with
        /// GetModelIndex.
        /// </summary>
        private static void ScrollOneScreen(ExpandDirection direction, BelnoRex spread,
            out int newTopRow, out int newLeftColumn, out int newModelActiveRow, out int newModelActiveColumn)
        {
            var sheet = spread.WorkbookInternal.ActiveSheet;
            var sheetView = sheet.View;
            var layoutManager = sheet.LayoutManager;
            var layoutData = spread.LayoutData;
            var connector = spread.FormulaSelectionFeauture.FormulaEditorConnector;
            int activeCol;

            // Both active outputs start at -1 so that, when formula selection gives no main cell,
            // the sheet's active cell is used.
            newModelActiveColumn = newModelActiveRow = -1;
            if (spread.IsFormulaSelecting)
            {
                var lastSelectionItem = spread.FormulaSelectionFeauture.GetLastAppendingItem();
                var formulaEditorConnector = connector;
                var param = formulaEditorConnector._appendingParamInfo;
                // When the reference being appended has no main row or column yet, both are taken
                // from the start of the last appended range. That range is turned absolute first
                // when the editor does not use relative references.
                if (lastSelectionItem != null)
                {
                    var range = lastSelectionItem.Range;
                    if (!connector.Editor.FormulaAsRelative)
                        range = range.ToAbsolute();

                    if (param.RowMain == -1)
                        param.RowMain = range.Row;
                    if (param.ColumnMain == -1)
                        param.ColumnMain = range.Column;
                }

                newModelActiveRow = param.RowMain;
                newModelActiveColumn = param.ColumnMain;
            }

            if (newModelActiveRow == -1)
                sheetView.GetActiveCell(out newModelActiveRow, out newModelActiveColumn);

            layoutManager.GetActivePane(out var viewRow, out var viewColumn);
            int oldModelRow;
            switch (direction)
            {
                case ExpandDirection.Up:
                    // When the active pane is the frozen top pane, the scroll acts on the lower
                    // pane (viewRow 1) and the active row starts at that pane's top row.
                    if (viewRow == 0 && sheetView.FreezePanes && sheetView.SplitRow > 0)
                    {
                        newModelActiveRow = oldModelRow = layoutManager.GetPaneRow(viewRow = 1);
                    }
                    else
                    {
                        oldModelRow = layoutManager.GetPaneRow(viewRow);
                    }

                    var cellRowModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                    // The viewport height of the pane, taken from its actual height, is the pixel
                    // size of one screen for the backward search.
                    var viewportHeight = spread.ViewEngine.CalculateViewportHeight(layoutData, viewRow,
                        spread.GetPane(viewRow, 0).ActualHeight);

                    oldModelRow = cellRowModel.GetViewIndex(oldModelRow);
                    if (oldModelRow < 0)
                        oldModelRow = ~oldModelRow;
                    // With the new row selected, an old top equal to Count means the screen starts
                    // at the new row; the search steps back one row and subtracts the new row's
                    // height from the available space.
                    if (spread.IsNewRowSelected && oldModelRow == cellRowModel.Count)
                    {
                        oldModelRow--;
                        viewportHeight -= spread.GetNewRowHeight(sheet);
                    }
                    // The backward search starts from the row just above the old top and fills one
                    // viewport height upwards, giving the new top as a view position.
                    newTopRow = cellRowModel.FindIndexBackward(oldModelRow - 1, viewportHeight);
                    newTopRow = cellRowModel.GetModelIndex(newTopRow);
                    // In the lower frozen pane, the top row cannot go above the split row.
                    if (viewRow > 0 && sheet.View.FreezePanes && sheet.View.SplitRow > 0 && newTopRow < sheet.View.SplitRow)
                        newTopRow = sheet.View.SplitRow;

                    var viewTopRow = cellRowModel.GetViewIndex(newTopRow);
                    if (viewTopRow < 0)
                        viewTopRow = ~viewTopRow;
                    newModelActiveRow = cellRowModel.GetViewIndex(newModelActiveRow);
                    if (newModelActiveRow < 0)
                        newModelActiveRow = ~newModelActiveRow;
                    // The active row moves by the same number of view positions as the top row:
                    // old top at view 40, new top 20, and active at 45 gives 45 + (20 - 40) = 25.
                    var distance = newModelActiveRow + (viewTopRow - oldModelRow);
                    // A negative result is clamped to the new top, or left at the current active
                    // position when the top is already 0.
                    if (distance < 0)
                    {
                        if (viewTopRow > 0)
                            distance = viewTopRow;
                        else
                            distance = newModelActiveRow;
                    }
                    else
                    {
                        // An active position below the last row that fits the new screen is reset
                        // to the new top.
                        var bottomRow = cellRowModel.FindIndex(viewTopRow, viewportHeight);
                        if (distance > bottomRow)
                            distance = viewTopRow;
                    }
                    newModelActiveRow = cellRowModel.GetModelIndex(distance);
                    newLeftColumn = layoutManager.GetPaneColumn(viewColumn);
                    // As a final guard, an active row above the new top in model order is raised
                    // to the top.
                    if (newModelActiveRow < newTopRow)
                    {
                        newModelActiveRow = newTopRow;
                        return;
                    }
                    break;
                case ExpandDirection.Down:
                    cellRowModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                    // Same lower-pane switch as the Up case when scrolling down from a frozen top
                    // pane.
                    if (viewRow == 0 && sheetView.FreezePanes && sheetView.SplitRow > 0)
                    {
                        newModelActiveRow = oldModelRow = layoutManager.GetPaneRow(viewRow = 1);
                    }
                    else
                    {
                        oldModelRow = layoutManager.GetPaneRow(viewRow);
                    }
                    var farthestRowToScroll = cellRowModel.GetViewIndex(oldModelRow);
                    if (farthestRowToScroll < 0)
                        farthestRowToScroll = ~farthestRowToScroll;
                    var oldViewRow = farthestRowToScroll;
                    var visibleCount = spread.ViewEngine.GetVisibleCount(spread, viewRow, false);
                    // The new top is the old top plus the visible row count, capped at the last
                    // view position, or at Count itself when the new row is selected so the screen
                    // can reach it.
                    farthestRowToScroll = Math.Min(farthestRowToScroll + visibleCount, spread.IsNewRowSelected ? cellRowModel.Count : cellRowModel.Count - 1);
                    // A position of Count has no model row, so RowCount stands for the new row's
                    // position.
                    if (farthestRowToScroll < cellRowModel.Count)
                        newTopRow = cellRowModel.GetModelIndex(farthestRowToScroll);
                    else
                        newTopRow = sheet.RowCount;

                    int newRow, oldRow;
                    newRow = oldRow = cellRowModel.GetViewIndex(newModelActiveRow);
                    if (newRow < 0)
                        newRow = ~newRow;
                    // The active row moves by the same amount as the top: old top at view 10 with
                    // 20 visible gives new top 30, and an active row at view 15 becomes 35.
                    newRow = newRow + (farthestRowToScroll - oldViewRow);
                    // When the shifted row lands above the new top, or the old active row was
                    // already below the old screen, the active row is set to the new top.
                    if (newRow < farthestRowToScroll || oldRow > oldViewRow + visibleCount)
                        newRow = farthestRowToScroll;
                    // The final view position is capped at the last visible row, so a screen past
                    // the last row still leaves a real active row.
                    newRow = Math.Min(newRow, cellRowModel.Count - 1);
                    newModelActiveRow = cellRowModel.GetModelIndex(newRow);
                    newLeftColumn = layoutManager.GetPaneColumn(viewColumn);
                    if (newModelActiveRow < newTopRow)
                    {
                        newModelActiveRow = newTopRow;
                        return;
                    }
                    break;
                // Mirrors the Up case along columns: frozen left panes are skipped, a backward
                // search fills one viewport width, and the active column is moved by the same
                // rule.
                case ExpandDirection.Left:
                    if (viewColumn == 0 && sheetView.FreezePanes && sheetView.SplitColumn > 0)
                    {
                        newModelActiveColumn = activeCol = layoutManager.GetPaneColumn(viewColumn = 1);
                    }
                    else
                    {
                        activeCol = layoutManager.GetPaneColumn(viewColumn);
                    }

                    var cellColumnModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                    var screenWidth = spread.ViewEngine.CalculateViewportWidth(layoutData, viewColumn,
                        spread.GetPane(0, viewColumn).ActualWidth);

                    activeCol = cellColumnModel.GetViewIndex(activeCol);
                    if (activeCol < 0)
                        activeCol = ~activeCol;
                    newLeftColumn = cellColumnModel.FindIndexBackward(activeCol, screenWidth);
                    // When the columns between the new left column and the old one are narrower
                    // than the screen, one more column is taken in so the screen is filled.
                    if (newLeftColumn > 0 && newLeftColumn < activeCol)
                    {
                        if (cellColumnModel.GetSize(newLeftColumn, activeCol - 1) < screenWidth)
                            newLeftColumn--;
                    }
                    newLeftColumn = cellColumnModel.GetModelIndex(newLeftColumn);

                    // In the right frozen pane, the left column cannot fall before the split
                    // column.
                    if (viewColumn > 0 && sheetView.FreezePanes)
                    {
                        var pos = sheetView.SplitColumn;
                        if (newLeftColumn < pos)
                            newLeftColumn = pos;
                    }
                    newModelActiveColumn = cellColumnModel.GetViewIndex(newModelActiveColumn);
                    if (newModelActiveColumn < 0)
                        newModelActiveColumn = ~newModelActiveColumn;
                    // The active column is searched back from its own view position over one
                    // screen width, independently of the left-column result; the same narrow-fill
                    // step applies.
                    int tmp = newModelActiveColumn;
                    newModelActiveColumn = cellColumnModel.FindIndexBackward(newModelActiveColumn, screenWidth);
                    if (newModelActiveColumn > 0 && newModelActiveColumn < tmp)
                    {
                        if (cellColumnModel.GetSize(newModelActiveColumn, tmp - 1) < screenWidth)
                            newModelActiveColumn--;
                    }
                    newModelActiveColumn = cellColumnModel.GetModelIndex(newModelActiveColumn);
                    newTopRow = layoutManager.GetPaneRow(viewRow);
                    // As in the row cases, an active column left of the new left column is clamped
                    // to it.
                    if (newModelActiveColumn < newLeftColumn)
                    {
                        newModelActiveColumn = newLeftColumn;
                        return;
                    }
                    break;
                case ExpandDirection.Right:
                    cellColumnModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                    if (viewColumn == 0 && sheetView.FreezePanes && sheetView.SplitColumn > 0)
                    {
                        newModelActiveColumn = activeCol = layoutManager.GetPaneColumn(viewColumn = 1);
                    }
                    else
                    {
                        // When the pane's left column is hidden, its complement gives the next
                        // visible column, which is used as the start if it exists.
                        activeCol = layoutManager.GetPaneColumn(viewColumn);
                        var modelIndex = cellColumnModel.GetViewIndex(activeCol);
                        if (modelIndex < 0)
                        {
                            modelIndex = ~modelIndex;
                            if (modelIndex < cellColumnModel.Count)
                                activeCol = cellColumnModel.GetModelIndex(modelIndex);
                        }
                    }

                    visibleCount = spread.ViewEngine.GetVisibleCount(spread, viewColumn, true);
                    // The new left column is the start column plus the visible column count, added
                    // directly on model indices.
                    newLeftColumn = activeCol + visibleCount;

                    var prevCol = cellColumnModel.GetViewIndex(newModelActiveColumn);
                    if (prevCol < 0)
                        prevCol = ~prevCol;
                    // The active column moves by the visible count in view positions and is capped
                    // at Count - 1.
                    newModelActiveColumn = Math.Min(cellColumnModel.GetModelIndex(prevCol + visibleCount), cellColumnModel.Count - 1);
                    newTopRow = layoutManager.GetPaneRow(viewRow);
                    if (newModelActiveColumn < newLeftColumn)
                    {
                        newModelActiveColumn = newLeftColumn;
                        return;
                    }
                    break;
                // Any other direction leaves the pane at row 0 and column 0 and the active outputs
                // as they were set above.
                default:
                    newTopRow = newLeftColumn = 0;
                    break;
            }
        }

        /// <summary>
        /// Home is refused during an edit unless key moves are accepted. While editing or selecting
        /// modelessly, the column tested is the reference's main column, or the editing column when
        /// that is -1. Otherwise it is the active cell's view column; a negative, hidden value
        /// always allows the move. Home is refused only when already in the first view column.
        /// </summary>
        private static bool CanMoveToFirstCellInRow(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing && !IsAcceptMoveFormula(spread))
                return false;

            int column = -1;
            if (spread.IsEditing || spread.IsModelessSelecting)
            {
                if (spread.FormulaSelectionFeauture.InputableRange)
                    column = spread.FormulaSelectionFeauture.FormulaEditorConnector._appendingParamInfo.ColumnMain;
                if (column == -1)
                    column = spread.EditingColumn;
            }
            else
            {
                int activeRow;
                int activeColumn;
                int activeViewRow;

                // Only the fourth output, the view column, is used to decide.
                GetActiveCell(spread, out activeRow, out activeColumn, out activeViewRow, out column);
                if (column < 0)
                    return true;
            }

            return column > 0;
        }

        /// <summary>
        /// During reference entry the connector moves the reference to the row's first cell and the
        /// view scrolls there. Otherwise the active cell goes to the first visible column. In the
        /// right frozen pane that is the split column, or the first visible column after it.
        /// SetNewActiveCell then scrolls to it.
        /// </summary>
        private static void ProcessMoveToFirstCellInRow(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var inputableRangeInFormulaSelection = isEditing && formulaSelection.InputableRange;
            var handleModelessSelection = inputableRangeInFormulaSelection || spread.IsModelessSelecting;
            if (handleModelessSelection)
            {
                var connector = formulaSelection.FormulaEditorConnector;
                var current = connector.MoveToFirstOrLastCellInRow(false);
                spread.ActiveSheet.LayoutManager.GetPane(current.Row, current.Column, out var activeViewRow, out var activeViewColumn);

                // On the new row, scrolling targets RowCount, the new row's position, and the
                // selections are redrawn.
                if (spread.IsNewRowSelected)
                {
                    spread.ScrollToCell(activeViewRow, activeViewColumn, spread.ActiveSheet.RowCount, current.Column);
                    spread.InvalidateSelections();
                }
                else
                {
                    spread.ScrollToCell(activeViewRow, activeViewColumn, current.Row, current.Column);
                }
            }
            else
            {
                int activeRow;
                int activeViewColumn;
                int activeViewRow;
                int activeColumn;

                // activeRow can be the new-row sentinel, in which case SetNewActiveCell below
                // keeps the new row selected at the new column.
                GetActiveCell(spread, out activeRow, out activeColumn, out activeViewRow, out activeViewColumn);

                var layoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                var sheet = spread.ActiveSheet;
                if (sheet.View.FreezePanes)
                {
                    sheet.LayoutManager.GetActivePane(out var viewRow, out var viewColumn);
                    if (viewColumn > 0)
                    {
                        // The split column is the first column of the right pane; when it is
                        // hidden, the next visible column is used.
                        activeColumn = sheet.View.SplitColumn;
                        var viewIndex = layoutModel.GetViewIndex(activeColumn);
                        if (viewIndex < 0)
                        {
                            viewIndex = ~viewIndex;
                            activeColumn = layoutModel.GetModelIndex(viewIndex);
                        }
                    }
                    else
                    {
                        // Without frozen panes, or in the left pane, the first visible column is
                        // the target.
                        activeColumn = layoutModel.GetModelIndex(0);
                    }
                }
                else
                {
                    activeColumn = layoutModel.GetModelIndex(0);
                }
                SetNewActiveCell(spread, activeRow, activeColumn, true);
            }
        }

        /// <summary>
        /// End is refused only when the checked column is already the last view position, Count - 1
        /// of the column layout model.
        /// </summary>
        private static bool CanMoveToLastCellInRow(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing && !IsAcceptMoveFormula(spread))
                return false;

            int column = -1;
            if (spread.IsEditing || spread.IsModelessSelecting)
            {
                if (spread.FormulaSelectionFeauture.InputableRange)
                    column = spread.FormulaSelectionFeauture.FormulaEditorConnector._appendingParamInfo.ColumnMain;
                if (column == -1)
                    column = spread.EditingColumn;
            }
            else
            {
                int activeRow;
                int activeColumn;
                int activeViewRow;

                GetActiveCell(spread, out activeRow, out activeColumn, out activeViewRow, out column);
                if (column < 0)
                    return true;
            }

            return column < spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).Count - 1;
        }

        /// <summary>
        /// Same structure as Home: the connector moves to the last cell in the row, or the active
        /// cell goes to the last visible column, with no frozen-pane adjustment.
        /// </summary>
        private static void ProcessMoveToLastCellInRow(object parameter, BelnoRex spread)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var inputableRangeInFormulaSelection = isEditing && formulaSelection.InputableRange;
            var handleModelessSelection = inputableRangeInFormulaSelection || spread.IsModelessSelecting;
            if (handleModelessSelection)
            {
                var connector = formulaSelection.FormulaEditorConnector;
                var current = connector.MoveToFirstOrLastCellInRow(true);
                spread.ActiveSheet.LayoutManager.GetPane(current.Row, current.Column, out var activeViewRow, out var activeViewColumn);

                if (spread.IsNewRowSelected)
                {
                    spread.ScrollToCell(activeViewRow, activeViewColumn, spread.ActiveSheet.RowCount, current.Column);
                    spread.InvalidateSelections();
                }
                else
                {
                    spread.ScrollToCell(activeViewRow, activeViewColumn, current.Row, current.Column);
                }
            }
            else
            {
                int activeRow;
                int activeViewColumn;
                int activeViewRow;
                int activeColumn;

                GetActiveCell(spread, out activeRow, out activeColumn, out activeViewRow, out activeViewColumn);

                var layoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                // The last view position maps to the last visible column, so hidden columns at the
                // end are skipped.
                var viewIndex = layoutModel.Count - 1;
                activeColumn = layoutModel.GetModelIndex(viewIndex);
                SetNewActiveCell(spread, activeRow, activeColumn, true);
            }
        }

        private static bool CanSelectActiveCell(object parameter, BelnoRex spread)
        {
            return !spread.IsEditing;
        }

        /// <summary>
        /// Selects one cell given as a WorksheetReference or found by hit-testing a Visual. Without
        /// either, it reselects the current active cell or the new row. A reference on the active
        /// sheet also sets the active pane unless panes are frozen. A negative row means the new
        /// data row, which is selected only when the sheet is bound and allows adding rows. Shapes
        /// are deactivated at the end.
        /// </summary>
        private static void ProcessSelectActiveCell(object parameter, BelnoRex spread)
        {
            int row = -1, column = -1;

            // Pane indices default to 0 so that, without frozen panes, a parameter that gives none
            // resets the active pane to the first pane.
            var oldViewRow = 0;
            var oldViewColumn = 0;
            // Scrolling is kept only for the fallback case, reselecting the existing active cell;
            // a given reference turns it off.
            var scroll = true;
            var sheet = spread.ActiveSheet;

            WorksheetReference reference;
            if (parameter is WorksheetReference worksheetReference)
            {
                reference = worksheetReference;
                // For a WorksheetReference, Range.Row2 and Range.Column2 are used as the pane
                // indices.
                if (!sheet.View.FreezePanes)
                {
                    oldViewRow = reference.Range.Row2;
                    oldViewColumn = reference.Range.Column2;
                }
            }
            else if (parameter is System.Windows.Media.Visual dependencyObject)
                reference = spread.GetCell(dependencyObject, new Point(double.NaN, double.NaN), ViewportType.Cell, true, out oldViewRow, out oldViewColumn);
            else
                reference = default;

            // A reference to another sheet, or none at all, skips this block and reselects the
            // current active cell.
            if (sheet != null && sheet == reference.Worksheet)
            {
                if (!sheet.View.FreezePanes)
                {
                    sheet.LayoutManager.SetActivePane(oldViewRow, oldViewColumn);
                }
                row = reference.Range.Row;
                column = reference.Range.Column;

                if (row < 0)
                {
                    // A negative row selects the new row only when the bound sheet allows adding;
                    // otherwise the request is ignored.
                    if (sheet.IsBindingData() && sheet.DataManager.DataAllowAddNew)
                    {
                        scroll = false;
                        spread.SelectNewRow(column, column);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // A normal row leaves the new-row state and is made active without scrolling.
                    scroll = false;
                    spread.IsNewRowSelected = false;
                }
            }

            // The new row keeps the sentinel and its anchor column; otherwise the sheet's active
            // cell is reselected.
            if (row < 0)
            {
                if (spread.IsNewRowSelected)
                {
                    row = int.MaxValue - 1;
                    column = spread._newRowAnchorColumn;
                }
                else
                    sheet.View.GetActiveCell(out row, out column);
            }

            // Deactivating shapes comes after the cell is selected, so keyboard focus goes back to
            // cells.
            SetNewActiveCell(spread, row, column, scroll);

            spread.DeActiveShapes();
        }

        private static bool CanShowActiveCell(object parameter, BelnoRex spread)
        {
            return true;
        }

        /// <summary>
        /// Centers the active cell in the active pane without touching the selection.
        /// </summary>
        private static void ProcessShowActiveCell(object parameter, BelnoRex spread)
        {
            var sheet = spread.ActiveSheet;
            sheet.LayoutManager.GetActivePane(out int viewRow, out int viewColumn);
            sheet.View.GetActiveCell(out int row, out int col);
            spread.ScrollToCell(viewRow, viewColumn, row, col, ScrollMode.Center);
        }

        private static bool CanMoveActiveCell(object parameter, BelnoRex spread)
        {
            return !spread.IsPreventCancellingAction();
        }

        /// <summary>
        /// Enter and Tab. Any edit is committed first, and the move stops unless that returns
        /// Success. With a single cell selected, or a one-column new-row selection, the cell moves
        /// like an arrow key. Otherwise the active cell moves inside the selection, or along the
        /// new row's columns. Finally the view scrolls to the result.
        /// </summary>
        private static void ProcessMoveActiveCell(object parameter, BelnoRex spread)
        {
            if (spread.IsEditing)
            {
                if (spread.StopCellEditing(false, false) != StopEditingResult.Success)
                    return;
                // When the edit was on another sheet, that sheet is activated again before moving.
                if (spread.WorkingWorksheet != null && spread.WorkingWorksheet != spread.ActiveSheet)
                    spread.WorkingWorksheet.Activate();

                // Without created controls the layout is updated so the move can rely on it.
                if (!spread.ControlsCreated)
                    spread.UpdateLayout();
            }

            var activeSheet = spread.ActiveSheet;
            var sheetView = activeSheet.View;
            sheetView.GetActiveCell(out var oldRow, out var oldCol);
            var isNewRowSelected = spread.IsNewRowSelected;
            // A one-column new-row selection, or a single-cell sheet selection, moves cell by
            // cell; any wider selection moves within itself.
            var updateByCell = isNewRowSelected && spread._newRowSelection.Column == spread._newRowSelection.Column2 ||
                               !isNewRowSelected && sheetView.IsSelectSingleCell();
            int activeRow, activeCol;
            if (parameter is ExpandDirection)
            {
                switch ((ExpandDirection)parameter)
                {
                    case ExpandDirection.Down:
                        // Enter on a single new-row cell at the bottom does nothing, since there
                        // is no row below it.
                        if (isNewRowSelected && updateByCell && activeSheet.DataManager.NewRowPosition == NewRowPosition.Bottom)
                            return;
                        if (updateByCell)
                            ProcessMoveDown(parameter, spread);
                        else if (isNewRowSelected)
                            spread.MoveNewRowAnchorColumn(Direction.Right);
                        else
                            sheetView.MoveActiveCell(MoveDirection.Down, false, false, true);
                        break;
                    case ExpandDirection.Up:
                        // Shift+Enter does nothing when the new row sits at the top, whether or
                        // not a single cell is selected.
                        if (isNewRowSelected && activeSheet.DataManager.NewRowPosition == NewRowPosition.Top)
                            return;
                        if (updateByCell)
                            ProcessMoveUp(parameter, spread);
                        else if (isNewRowSelected)
                            spread.MoveNewRowAnchorColumn();
                        else
                            sheetView.MoveActiveCell(MoveDirection.Up, false, false, true);
                        break;
                    case ExpandDirection.Left:
                        if (updateByCell)
                        {
                            var table = !spread.IsNewRowSelected
                                ? activeSheet.Tables.Find(oldRow, oldCol)
                                : null;

                            // Inside a table, Tab and Shift+Tab move by column within the table on
                            // any row other than a shown totals row. For example, a table on rows
                            // 2 to 10 with totals moves by column on rows 2 to 9, while row 10
                            // falls through to a plain move.
                            if (table != null && (table.Range.Row2 > oldRow || !table.ShowTotals))
                            {
                                sheetView.MoveActiveCell(MoveDirection.PreviousColumn, true, false, true);
                                break;
                            }

                            ProcessMoveLeft(parameter, spread);
                        }
                        else if (isNewRowSelected)
                            spread.MoveNewRowAnchorColumn(Direction.Left);
                        else
                            sheetView.MoveActiveCell(MoveDirection.PreviousColumn, false, false, true);
                        break;
                    case ExpandDirection.Right:
                        if (updateByCell)
                        {
                            var table = !spread.IsNewRowSelected
                                ? activeSheet.Tables.Find(oldRow, oldCol)
                                : null;

                            if (table != null && (table.Range.Row2 > oldRow || !table.ShowTotals))
                            {
                                // The third MoveActiveCell argument, true when the sheet's UI data
                                // reports invalid cells, is passed only for the Tab direction.
                                var uiData = WorksheetUIData.Get(spread, activeSheet, false);
                                sheetView.MoveActiveCell(MoveDirection.NextColumn, true, uiData != null && uiData.HasInvalideCells, true);
                                break;
                            }

                            ProcessMoveRight(parameter, spread);
                        }
                        else if (isNewRowSelected)
                            spread.MoveNewRowAnchorColumn(Direction.Right);
                        else
                            sheetView.MoveActiveCell(MoveDirection.NextColumn, false, false, true);
                        break;
                }
            }
            else if (!updateByCell)
            {
                // With no direction, as for Ctrl+period, the active cell moves among the
                // selection's corners through AutoIn; a single-cell selection does nothing.
                sheetView.MoveActiveCell(MoveDirection.AutoIn, false, false, true);
            }
            // The four values from GetActiveCell are passed to ScrollToCell in the same order; the
            // names reused for them are not the earlier old positions.
            spread.GetActiveCell(out activeRow, out activeCol, out oldRow, out oldCol);
            spread.ScrollToCell(activeRow, activeCol, oldRow, oldCol);
        }

        /// <summary>
        /// Returns the active cell in model and view coordinates. On the new row the row is the
        /// sentinel and the view row is the sentinel as well, not converted. View positions from
        /// GetViewIndex can be negative for hidden rows or columns.
        /// </summary>
        private static void GetActiveCell(BelnoRex spread, out int activeRow, out int activeColumn, out int activeViewRow, out int activeViewColumn)
        {
            if (spread.IsNewRowSelected)
            {
                activeRow = int.MaxValue - 1;
                activeColumn = spread._newRowAnchorColumn;

                activeViewColumn = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(activeColumn);
                activeViewRow = activeRow;
                return;
            }

            var sheetView = spread.WorkbookInternal.ActiveSheet.View;
            sheetView.GetActiveCell(out activeRow, out activeColumn);
            activeViewColumn = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(activeColumn);
            activeViewRow = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(activeRow);
        }
        #endregion

        #region number formatting commands and shortcuts registering

        /// <summary>
        /// Parameter values bound to the number-format shortcuts; ProcessApplyCellFormat passes
        /// them unchanged to StyleActionsCommand with FormatOption.NumberFormat.
        /// </summary>
        const int GENERAL_FORMAT = 0;
        const int CURRENCY_FORMAT = 8;
        const int PERCENTAGE_FORMAT = 9;
        const int SCIENTIFIC_FORMAT = 11;
        const int DATE_FORMAT = 15;
        const int TIME_FORMAT = 18;
        const int NUMBER_FORMAT = 4;

        /// <summary>
        /// Formats cells as a general format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats"/> value to the parameter.
        /// To specify a predefined format, you can set the index of <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats"/> to the parameter.
        /// </summary>
        public static readonly SpreadCommand GeneralFormat =
            new SpreadCommand(
                nameof(GeneralFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a currency format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.Currency"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand CurrencyFormat =
            new SpreadCommand(
                nameof(CurrencyFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a percentage format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.Percentage"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand PercentageFormat =
            new SpreadCommand(
                nameof(PercentageFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a scientific format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.Scientific"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand ScientificFormat =
            new SpreadCommand(
                nameof(ScientificFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a date format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.LongDate"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand DateFormat =
            new SpreadCommand(
                nameof(DateFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a time format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.Time24"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand TimeFormat =
            new SpreadCommand(
                nameof(TimeFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Formats cells as a number format.
        /// This command has <see cref="NumberFormat"/> parameter.
        /// To process a custom format, you can set a <see cref="GrapeCity.Spreadsheet.NumberFormat"/>, <see cref="Format"/> or <see cref="GrapeCity.Spreadsheet.PredefinedNumberFormats.Number"/> value to the parameter.
        /// </summary>
        public static readonly SpreadCommand NumberFormat =
            new SpreadCommand(
                nameof(NumberFormat), CanApplyCellFormat, ProcessApplyCellFormat);

        /// <summary>
        /// Applies a built-in cell style.
        /// </summary>
        public static readonly SpreadCommand ApplyBuiltInCellStyle =
            new SpreadCommand(
                nameof(NumberFormat), CanApplyBuiltInCellStyle, ProcessApplyBuiltInCellStyle);

        /// <summary>
        /// Each shortcut binds a different format command to Ctrl+Shift with a digit or the tilde
        /// key; all of them share one handler, so the bound parameter alone decides the format.
        /// </summary>
        internal static void RegisterNumberFormattingShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(GeneralFormat, new KeyGesture(Key.OemTilde, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = GENERAL_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(CurrencyFormat, new KeyGesture(Key.D4, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = CURRENCY_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(PercentageFormat, new KeyGesture(Key.D5, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = PERCENTAGE_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(ScientificFormat, new KeyGesture(Key.D6, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = SCIENTIFIC_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(DateFormat, new KeyGesture(Key.D3, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = DATE_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(TimeFormat, new KeyGesture(Key.D2, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = TIME_FORMAT });
            commandManager.RegisterInputBinding(new InputBinding(NumberFormat, new KeyGesture(Key.D1, ModifierKeys.Control | ModifierKeys.Shift)) { CommandParameter = NUMBER_FORMAT });
        }

        /// <summary>
        /// The parameter must be an int, a PredefinedNumberFormats value or a NumberFormat; a null
        /// parameter disables the command, so firing it without one does nothing.
        /// </summary>
        private static bool CanApplyCellFormat(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && !spread.IsEditing && (parameter is int || parameter is PredefinedNumberFormats || parameter is GrapeCity.Spreadsheet.NumberFormat);
        }

        /// <summary>
        /// A BuiltInStyle parameter is required, outside editing and the new row.
        /// </summary>
        private static bool CanApplyBuiltInCellStyle(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && !spread.IsEditing && parameter is BuiltInStyle;
        }

        /// <summary>
        /// Every number-format command runs this same StyleActionsCommand with
        /// FormatOption.NumberFormat; the parameter carries the actual format.
        /// </summary>
        private static void ProcessApplyCellFormat(object parameter, BelnoRex spread)
        {
            Worksheet activeSheet = spread.ActiveSheet;
            var command = new StyleActionsCommand(parameter, activeSheet, FormatOption.NumberFormat);
            activeSheet.WorkbookSet.CommandManager.Execute(command, activeSheet.Workbook);
        }

        private static void ProcessApplyBuiltInCellStyle(object parameter, BelnoRex spread)
        {
            Worksheet sheet = spread.ActiveSheet;
            // The type is checked again because Execute can be called without going through
            // CanExecute.
            if (parameter is BuiltInStyle)
            {
                var index = (BuiltInStyle)parameter;
                var command = new StyleActionsCommand(parameter, sheet, FormatOption.CellStyle);
                // A failed command shows StyleNotFound, filled with the localized name taken from
                // BuiltInStyleNames at the style's enum value.
                if (!sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook).Success)
                    MessageBox.Show(
                        string.Format(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Strings.GetString("StyleNotFound"),
                            spread.WorkbookInternal.WorkbookSet.LanguagePackage.BuiltInStyleNames[(int)index]),
                        Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        #endregion

        #region selection commands and shortcuts registering

        /// <summary>
        /// Extends the selection one cell to the right.
        /// </summary>
        public static readonly SpreadCommand ExtendOneCellRightSelection =
            new SpreadCommand(
                nameof(ExtendOneCellRightSelection), CanExtendOneCellRightSelection, ProcessExtendOneCellRightSelection);

        /// <summary>
        /// Extends the selection one cell to the left.
        /// </summary>
        public static readonly SpreadCommand ExtendOneCellLeftSelection =
            new SpreadCommand(
                nameof(ExtendOneCellLeftSelection), CanExtendOneCellLeftSelection, ProcessExtendOneCellLeftSelection);

        /// <summary>
        /// Extends the selection one cell upwards.
        /// </summary>
        public static readonly SpreadCommand ExtendOneCellUpSelection =
            new SpreadCommand(
                nameof(ExtendOneCellUpSelection), CanExtendOneCellUpSelection, ProcessExtendOneCellUpSelection);

        /// <summary>
        /// Extends the selection one cell downwards.
        /// </summary>
        public static readonly SpreadCommand ExtendOneCellDownSelection =
            new SpreadCommand(
                nameof(ExtendOneCellDownSelection), CanExtendOneCellDownSelection, ProcessExtendOneCellDownSelection);

        /// <summary>
        /// Extends the selection rightwards to the last cell with data.
        /// </summary>
        public static readonly SpreadCommand ExtendLastCellRightSelection =
            new SpreadCommand(
                nameof(ExtendLastCellRightSelection), CanExtendLastCellRightSelection, ProcessExtendLastCellRightSelection);

        /// <summary>
        /// Extends the selection leftwards to the last cell with data.
        /// </summary>
        public static readonly SpreadCommand ExtendLastCellLeftSelection =
            new SpreadCommand(
                nameof(ExtendLastCellLeftSelection), CanExtendLastCellLeftSelection, ProcessExtendLastCellLeftSelection);

        /// <summary>
        /// Extends the selection upwards to the last cell with data.
        /// </summary>
        public static readonly SpreadCommand ExtendLastCellUpSelection =
            new SpreadCommand(
                nameof(ExtendLastCellUpSelection), CanExtendLastCellUpSelection, ProcessExtendLastCellUpSelection);

        /// <summary>
        /// Extends the selection downwards to the last cell with data.
        /// </summary>
        public static readonly SpreadCommand ExtendLastCellDownSelection =
            new SpreadCommand(
                nameof(ExtendLastCellDownSelection), CanExtendLastCellDownSelection, ProcessExtendLastCellDownSelection);

        /// <summary>
        /// Selects an entire row in the sheet that contains a selection.
        /// </summary>
        public static readonly SpreadCommand SelectEntireRow =
            new SpreadCommand(
                nameof(SelectEntireRow), CanSelectEntireRow, ProcessSelectEntireRow);

        /// <summary>
        /// Selects an entire column in the sheet that contains a selection.
        /// </summary>
        public static readonly SpreadCommand SelectEntireColumn =
            new SpreadCommand(
                nameof(SelectEntireColumn), CanSelectEntireColumn, ProcessSelectEntireColumn);

        /// <summary>
        /// Selects an entire table in the sheet that contains a selection.
        /// Selects an entire worksheet if the sheet doesn't contain a table or a active cell is in the header row in a table.
        /// </summary>
        public static readonly SpreadCommand SelectEntireTableOrWorksheet =
            new SpreadCommand(
                nameof(SelectEntireTableOrWorksheet), CanSelectEntireTableOrWorksheet, ProcessSelectEntireTableOrWorksheet);

        /// <summary>
        /// Extends the selection downwards by a screen.
        /// </summary>
        public static readonly SpreadCommand ExtendOneScreenDownSelection =
            new SpreadCommand(
                nameof(ExtendOneScreenDownSelection), CanExtendOneScreenSelection, ProcessExtendOneScreenSelection);

        /// <summary>
        /// Extends the selection upwards by a screen.
        /// </summary>
        public static readonly SpreadCommand ExtendOneScreenUpSelection =
            new SpreadCommand(
                nameof(ExtendOneScreenUpSelection), CanExtendOneScreenSelection, ProcessExtendOneScreenSelection);

        /// <summary>
        /// Extends the selection leftwards by a screen.
        /// </summary>
        public static readonly SpreadCommand ExtendOneScreenLeftSelection =
            new SpreadCommand(
                nameof(ExtendOneScreenLeftSelection), CanExtendOneScreenSelection, ProcessExtendOneScreenSelection);

        /// <summary>
        /// Extends the selection rightwards by a screen.
        /// </summary>
        public static readonly SpreadCommand ExtendOneScreenRightSelection =
            new SpreadCommand(
                nameof(ExtendOneScreenRightSelection), CanExtendOneScreenSelection, ProcessExtendOneScreenSelection);

        /// <summary>
        /// The four screen-extend commands share one handler, so each binding carries its
        /// ExpandDirection as the parameter; the other extend commands encode their direction in
        /// their own handlers.
        /// </summary>
        internal static void RegisterSelectionShortcuts(SpreadCommandManager commandManager)
        {
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneCellRightSelection, new KeyGesture(Key.Right, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneCellLeftSelection, new KeyGesture(Key.Left, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneCellUpSelection, new KeyGesture(Key.Up, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneCellDownSelection, new KeyGesture(Key.Down, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendLastCellRightSelection, new KeyGesture(Key.Right, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendLastCellLeftSelection, new KeyGesture(Key.Left, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendLastCellUpSelection, new KeyGesture(Key.Up, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendLastCellDownSelection, new KeyGesture(Key.Down, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(SelectEntireRow, new KeyGesture(Key.Space, ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(SelectEntireColumn, new KeyGesture(Key.Space, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(SelectEntireTableOrWorksheet, new KeyGesture(Key.Space, ModifierKeys.Control | ModifierKeys.Shift)));
            commandManager.RegisterInputBinding(new InputBinding(SelectEntireTableOrWorksheet, new KeyGesture(Key.A, ModifierKeys.Control)));
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneScreenDownSelection, new KeyGesture(Key.PageDown, ModifierKeys.Shift)) { CommandParameter = ExpandDirection.Down });
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneScreenUpSelection, new KeyGesture(Key.PageUp, ModifierKeys.Shift)) { CommandParameter = ExpandDirection.Up });
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneScreenLeftSelection, new KeyGesture(Key.PageUp, ModifierKeys.Shift | ModifierKeys.Alt)) { CommandParameter = ExpandDirection.Left });
            commandManager.RegisterInputBinding(new InputBinding(ExtendOneScreenRightSelection, new KeyGesture(Key.PageDown, ModifierKeys.Shift | ModifierKeys.Alt)) { CommandParameter = ExpandDirection.Right });
        }

        /// <summary>
        /// Extending is allowed when no edit is in progress, during a formula key move, or on the
        /// new row while editing outside formula selection; the direction and the oneCell flag do
        /// not change the answer.
        /// </summary>
        private static bool CanExtendSelection(BelnoRex spread, ExpandDirection direction, bool oneCell)
        {
            // The last case lets Shift+arrow widen a new-row selection even while a new-row cell
            // is being edited.
            return !spread.IsEditing || IsAcceptMoveFormula(spread) || (!spread.IsFormulaSelecting && spread.IsNewRowSelected);
        }

        /// <summary>
        /// Extends the selection, or the formula reference being appended, one cell or to the data
        /// edge. It then works out which row and column edge just moved so that edge can be
        /// scrolled into view. The anchor, the main cell or the active cell, stays fixed; the edge
        /// farther from it is the one that moves.
        /// </summary>
        private static void ProcessExtendSelection(BelnoRex spread, ExpandDirection direction, bool nextCell)
        {
            var formulaSelection = spread.FormulaSelectionFeauture;
            var isEditing = spread.IsEditing;
            var inputableRangeInFormulaSelection = isEditing && formulaSelection.InputableRange;
            // Reference entry and modeless selection both extend the appended reference through
            // the connector, leaving the sheet selection alone.
            var handleModelessSelection = inputableRangeInFormulaSelection || spread.IsModelessSelecting;
            var worksheet = spread.ActiveSheet;
            var view = worksheet.View;
            var extendRow = -1;
            var extendColumn = -1;

            int viewRow, viewColumn;
            RangeReference updated;
            if (handleModelessSelection)
            {
                var connector = formulaSelection.FormulaEditorConnector;
                var result = connector.ExtendAppendingCell(direction, nextCell, out var previous);
                var row = connector._appendingParamInfo.RowMain;
                // Edge tracking only applies when the anchor row is on the previous range's top or
                // bottom. A whole-column range spanning rows 0 to RowCount - 1 is skipped for Left
                // and Right, since no row edge moves.
                if (row == previous.Row || row == previous.Row2)
                {
                    // update last say appended last cell
                    if (direction == ExpandDirection.Down || direction == ExpandDirection.Up ||
                        previous.Row != 0 || previous.Row2 != worksheet.RowCount - 1)
                    {
                        if (direction == ExpandDirection.Down)
                        {
                            // Down: anchor row 5 and previous range rows 2 to 5 give result 3 to
                            // 5; since 2 < 3 and 3 < 5, the shrinking top 3 is tracked. Previous
                            // range 5 to 7 gives 5 to 8, and the growing bottom 8 is tracked.
                            extendRow = (previous.Row < result.Row || view.IsWholeRow(ref previous)) && result.Row < row
                                ? result.Row
                                : result.Row2;
                        }
                        else if (direction == ExpandDirection.Up)
                        {
                            // Up: anchor 5 and previous 5 to 9 give 5 to 8; since 9 > 8 and 8 > 5,
                            // the shrinking bottom 8 is tracked. Previous 3 to 5 gives 2 to 5, and
                            // the top 2 is tracked.
                            extendRow = previous.Row2 > result.Row2 && result.Row2 > row ? result.Row2 : result.Row;
                        }
                        else
                        {
                            // For Left and Right, whichever row edge changed is tracked, the top
                            // when it differs and the bottom otherwise.
                            extendRow = previous.Row != result.Row ? result.Row : result.Row2;
                        }
                    }
                }

                var column = connector._appendingParamInfo.ColumnMain;
                // Columns follow the same rules as rows, with Right and Left in place of Down and
                // Up.
                if (column == previous.Column || column == previous.Column2)
                {
                    // update last say appended last cell
                    if (direction == ExpandDirection.Right || direction == ExpandDirection.Left ||
                        previous.Column != 0 || previous.Column2 != worksheet.ColumnCount - 1)
                    {
                        if (direction == ExpandDirection.Right)
                        {
                            extendColumn = (previous.Column < result.Column || view.IsWholeColumn(ref previous)) &&
                                           result.Column < column
                                ? result.Column
                                : result.Column2;
                        }
                        else if (direction == ExpandDirection.Left)
                        {
                            extendColumn = previous.Column2 > result.Column2 && result.Column2 > column
                                ? result.Column2
                                : result.Column;
                        }
                        else
                        {
                            extendColumn = previous.Column != result.Column ? result.Column : result.Column2;
                        }
                    }
                }

                worksheet.LayoutManager.GetActivePane(out viewRow, out viewColumn);
                // A missing row edge falls back to the pane's top row; the pane's left column is
                // only used when the row edge was set and the column edge was not.
                if (extendRow < 0)
                    extendRow = worksheet.LayoutManager.GetPaneRow(viewRow);
                else if (extendColumn < 0)
                    extendColumn = worksheet.LayoutManager.GetPaneColumn(viewColumn);

                // The connector's result is used only for the emptiness check below; the sheet
                // selection is not changed on this path.
                updated = result;
            }
            else
            {
                int activeRow;
                int activeCol;
                RangeReference current;
                if (spread.IsNewRowSelected)
                {
                    // On the new row the current range is the new-row selection, anchored at the
                    // new-row anchor column, and selection index 0 is used.
                    current = (RangeReference)spread._newRowSelection;
                    activeRow = current.Row;
                    activeCol = spread._newRowAnchorColumn;
                    viewColumn = 0;
                }
                else
                {
                    // viewColumn holds the active selection's index here and is only later
                    // reassigned to the pane column.
                    worksheet.View.GetActiveCell(out activeRow, out activeCol);
                    viewColumn = view.ActiveCellIndex;
                    current = (RangeReference)view.GetSelection(viewColumn);
                }

                // ExtendReference returns the sentinel row when the extended range moves into the
                // new row.
                updated = spread.ExtendReference(direction, current, activeRow, activeCol, nextCell);
                // A Column of -1 selects the whole new row, columns 0 to ColumnCount - 1;
                // otherwise the returned columns are selected.
                if (updated.Row == int.MaxValue - 1)
                {
                    // moved to new row.
                    if (updated.Column == -1)
                        spread.SelectNewRow(0, worksheet.ColumnCount - 1);
                    else
                        spread.SelectNewRow(updated.Column, updated.Column2);
                    spread.InvalidateSelections();
                }
                else
                    view.ModifySelection(updated.Row, updated.Column, updated.Row2, updated.Column2, viewColumn);

                // The sheet selection uses the same edge-tracking rules as the reference path,
                // with the active cell as the anchor.
                if (activeRow == current.Row || activeRow == current.Row2)
                {
                    // update last say appended last cell
                    if (direction == ExpandDirection.Down || direction == ExpandDirection.Up ||
                        current.Row != 0 || current.Row2 != worksheet.RowCount - 1)
                    {
                        if (direction == ExpandDirection.Down)
                        {
                            extendRow = (current.Row < updated.Row || view.IsWholeRow(ref current)) && updated.Row < activeRow
                                ? updated.Row
                                : updated.Row2;
                        }
                        else if (direction == ExpandDirection.Up)
                        {
                            extendRow = current.Row2 > updated.Row2 && updated.Row2 > activeRow
                                ? updated.Row2
                                : updated.Row;
                        }
                        else
                        {
                            extendRow = current.Row != updated.Row ? updated.Row : updated.Row2;
                        }
                    }
                }

                if (activeCol == current.Column || activeCol == current.Column2)
                {
                    // update last say appended last cell
                    if (direction == ExpandDirection.Right || direction == ExpandDirection.Left ||
                        current.Column != 0 || current.Column2 != worksheet.ColumnCount - 1)
                    {
                        if (direction == ExpandDirection.Right)
                        {
                            extendColumn = (current.Column < updated.Column || view.IsWholeColumn(ref current)) &&
                                           updated.Column < activeCol
                                ? updated.Column
                                : updated.Column2;
                        }
                        else if (direction == ExpandDirection.Left)
                        {
                            extendColumn = current.Column2 > updated.Column2 && updated.Column2 > activeCol
                                ? updated.Column2
                                : updated.Column;
                        }
                        else
                        {
                            extendColumn = current.Column != updated.Column ? updated.Column : updated.Column2;
                        }
                    }
                }

                // The tracked edge scrolls in the active pane, so viewRow and viewColumn now name
                // a pane, not a selection.
                worksheet.LayoutManager.GetActivePane(out viewRow, out viewColumn);
                if (extendRow < 0)
                    extendRow = worksheet.LayoutManager.GetPaneRow(viewRow);
                else if (extendColumn < 0)
                    extendColumn = worksheet.LayoutManager.GetPaneColumn(viewColumn);
            }

            // An empty result skips scrolling; on the sheet path the selection has already been
            // modified by this point.
            if (updated.IsEmpty())
                return;


            // With frozen panes, an edge at or past the split scrolls the second pane, and an edge
            // in the second pane cannot go above or left of the split.
            if (worksheet.View.FreezePanes)
            {
                if (viewRow == 0)
                {
                    var pos = worksheet.View.SplitRow;
                    if (pos > 0 && extendRow >= pos)
                        viewRow = 1;
                }
                else if (extendRow >= 0 && extendRow < worksheet.View.SplitRow)
                {
                    extendRow = worksheet.View.SplitRow;
                }

                if (viewColumn == 0)
                {
                    var pos = worksheet.View.SplitColumn;
                    if (pos > 0 && extendColumn >= pos)
                        viewColumn = 1;
                }
                else if (extendColumn >= 0 && extendColumn < worksheet.View.SplitColumn)
                {
                    extendColumn = worksheet.View.SplitColumn;
                }
            }

            // Scrolling happens only when both edges are known, and only along the axis of
            // movement; the other coordinate is set to -1 before ScrollToCell.
            if (extendRow >= 0 && extendColumn >= 0)
            {
                if (direction == ExpandDirection.Down || direction == ExpandDirection.Up)
                    extendColumn = -1;
                else
                    extendRow = -1;
                spread.ScrollToCell(viewRow, viewColumn, extendRow, extendColumn);
            }
        }

        /// <summary>
        /// The wrappers below fix a direction, with true for one-cell Shift+arrow extends and false
        /// for Ctrl+Shift+arrow data-edge extends.
        /// </summary>
        private static bool CanExtendOneCellRightSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Right, true);
        }

        private static void ProcessExtendOneCellRightSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Right, true);
        }

        private static bool CanExtendOneCellLeftSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Left, true);
        }

        private static void ProcessExtendOneCellLeftSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Left, true);
        }

        private static bool CanExtendOneCellUpSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Up, true);
        }

        private static void ProcessExtendOneCellUpSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Up, true);
        }

        private static bool CanExtendOneCellDownSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Down, true);
        }

        private static void ProcessExtendOneCellDownSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Down, true);
        }

        private static bool CanExtendLastCellRightSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Right, false);
        }

        private static void ProcessExtendLastCellRightSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Right, false);
        }

        private static bool CanExtendLastCellLeftSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Left, false);
        }

        private static void ProcessExtendLastCellLeftSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Left, false);
        }

        private static bool CanExtendLastCellUpSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Up, false);
        }

        private static void ProcessExtendLastCellUpSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Up, false);
        }

        private static bool CanExtendLastCellDownSelection(object parameter, BelnoRex spread)
        {
            return CanExtendSelection(spread, ExpandDirection.Down, false);
        }

        private static void ProcessExtendLastCellDownSelection(object parameter, BelnoRex spread)
        {
            ProcessExtendSelection(spread, ExpandDirection.Down, false);
        }

        /// <summary>
        /// Whole rows: rows true and columns false keep the selected rows and widen them to every
        /// column.
        /// </summary>
        private static bool CanSelectEntireRow(object parameter, BelnoRex spread)
        {
            return CanSelectEntire(spread, true, false);
        }

        private static void ProcessSelectEntireRow(object parameter, BelnoRex spread)
        {
            ProcessSelectEntire(spread, true, false);
        }

        /// <summary>
        /// Whole columns: columns true widens the selected columns over every row.
        /// </summary>
        private static bool CanSelectEntireColumn(object parameter, BelnoRex spread)
        {
            return CanSelectEntire(spread, false, true);
        }

        private static void ProcessSelectEntireColumn(object parameter, BelnoRex spread)
        {
            ProcessSelectEntire(spread, false, true);
        }

        /// <summary>
        /// Table-or-sheet selection is allowed whenever no edit is in progress.
        /// </summary>
        private static bool CanSelectEntireTableOrWorksheet(object parameter, BelnoRex spread)
        {
            return CanSelectEntire(spread, true, true);
        }

        /// <summary>
        /// Calls ProcessSelectEntire with both flags, skipping the table steps of
        /// ProcessSelectEntireTableOrWorksheet.
        /// </summary>
        private static void ProcessSelectEntireWorksheet(object parameter, BelnoRex spread)
        {
            ProcessSelectEntire(spread, true, true);
        }

        /// <summary>
        /// Ctrl+A and Ctrl+Shift+Space grow the selection in steps. Inside a table, a selection
        /// that overlaps but differs from the body becomes the body. A selection that overlaps but
        /// differs from the whole table becomes the table. Otherwise ProcessSelectEntire picks the
        /// data region or the sheet.
        /// </summary>
        private static void ProcessSelectEntireTableOrWorksheet(object parameter, BelnoRex spread)
        {
            var worksheet = spread.ActiveSheet;
            var view = worksheet.View;
            view.GetActiveCell(out var row, out var col);
            var table = worksheet.Tables.Find(row, col);
            // The edit is stopped before the selection changes; its result is not checked.
            if (spread.IsEditing)
                spread.StopCellEditing(false, false);

            if(table != null)
            {
                int viewColumn = view.ActiveCellIndex;
                var selection = view.GetSelection(viewColumn);
                // rhs is 1 when the table shows headers and cfs is 1 when it shows totals, and the
                // body drops those rows: a table on rows 1 to 10 with both has body rows 2 to 9.
                int rhs = table.ShowHeaders ? 1 : 0;
                int cfs = table.ShowTotals ? 1 : 0;
                var tableRange = table.Range;
                var refInBody = new Reference(tableRange.Row + rhs, tableRange.Column, tableRange.Row2 - cfs, tableRange.Column2);
                // The first press inside a table selects the body; repeating it, with the body now
                // selected, moves to the next branch and selects the whole table.
                if (!selection.Equals(refInBody) && selection.IsOverlapped(refInBody.Row, refInBody.Column, refInBody.Row2, refInBody.Column2))
                {
                    view.ModifySelection(refInBody.Row, refInBody.Column, refInBody.Row2, refInBody.Column2, viewColumn);
                }
                else if (!selection.Equals(tableRange) && selection.IsOverlapped(tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2))
                {
                    view.ModifySelection(tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2, viewColumn);
                }
                else
                    ProcessSelectEntire(spread, true, true);
            }
            else
                ProcessSelectEntire(spread, true, true);
        }

        private static bool CanSelectEntire(BelnoRex spread, bool rows, bool columns)
        {
            return !spread.IsEditing;
        }

        /// <summary>
        /// With both flags, an existing whole-sheet selection is left alone. Otherwise the
        /// non-empty region around the active cell is selected, or the whole sheet when that region
        /// is one cell or already selected. For example, data in rows 0 to 4 and columns 0 to 2 is
        /// selected first, and the whole sheet on the next call. With one flag the selection is
        /// widened across that axis.
        /// </summary>
        private static void ProcessSelectEntire(BelnoRex spread, bool rows, bool columns)
        {
            var worksheet = spread.ActiveSheet;
            var view = worksheet.View;
            var viewColumn = view.ActiveCellIndex;
            var selection = view.GetSelection(viewColumn);
            var row = selection.Row;
            var row2 = selection.Row2;
            var col = selection.Column;
            var col2 = selection.Column2;
            // The flag is computed before the edit is stopped, from the IsEditing value at entry.
            var selectEntireTableOrWorksheet = rows && columns && !spread.IsEditing;
            if (spread.IsEditing)
                spread.StopCellEditing(false, false);

            if (selectEntireTableOrWorksheet)
            {
                if (selection.Row == 0 && selection.Column == 0 && selection.Column2 == worksheet.ColumnCount - 1 &&
                    selection.Row2 == worksheet.RowCount - 1)
                    return;
                view.GetActiveCell(out var rw, out var col3);
                // The neighbouring non-empty cells give the current data region around the active
                // cell.
                var neighbors = worksheet.SelectNeighborNonEmptyCells(rw, col3);
                if (neighbors.IsOneCell() || neighbors.Equals(selection))
                {
                    row = col = 0;
                    row2 = worksheet.RowCount - 1;
                    col2 = worksheet.ColumnCount - 1;
                }
                else
                {
                    row = neighbors.Row;
                    col = neighbors.Column;
                    row2 = neighbors.Row2;
                    col2 = neighbors.Column2;
                }
            }
            else
            {
                if (columns)
                {
                    row = 0;
                    row2 = worksheet.RowCount - 1;
                }
                else if (rows)
                {
                    col = 0;
                    col2 = worksheet.ColumnCount - 1;
                }
                else
                {
                    // Neither flag set is not a valid request and throws.
                    throw new InvalidOperationException();
                }
            }

            // The result replaces the active selection in place, keeping other selection areas.
            view.ModifySelection(row, col, row2, col2, viewColumn);
        }

        private static bool CanExtendOneScreenSelection(object parameter, BelnoRex spread)
        {
            return !spread.IsNewRowSelected && !spread.IsEditing;
        }

        /// <summary>
        /// The parameter must be an ExpandDirection, since it is unboxed directly. The screen size
        /// is the viewport height or width of the active pane. When panes are frozen and the active
        /// pane is the first one on that axis, the following pane is used. ExtendOneScreenSelection
        /// moves one edge of the selection by that size, and the result then replaces the active
        /// selection.
        /// </summary>
        private static void ProcessExtendOneScreenSelection(object parameter, BelnoRex spread)
        {
            var direction = (ExpandDirection)parameter;
            var worksheet = spread.ActiveSheet;
            var view = worksheet.View;
            var viewColumn = view.ActiveCellIndex;
            var selection = view.GetSelection(viewColumn);

            int viewRow;
            int viewColumn2;
            worksheet.LayoutManager.GetActivePane(out viewRow, out viewColumn2);
            var pane = (SpreadsheetPane)spread.GetPane(viewRow, viewColumn2);
            view.GetActiveCell(out var row, out var col);
            switch (direction)
            {
                case ExpandDirection.Down:
                case ExpandDirection.Up:
                    // A frozen top pane is swapped for the lower pane, whose viewport is the part
                    // that scrolls.
                    if (worksheet.View.FreezePanes && viewRow == 0)
                        pane = (SpreadsheetPane)spread.GetPane(++viewRow, viewColumn2);
                    ExtendOneScreenSelection(spread, false, pane.Viewport.ActualHeight, row, col, ref selection, direction == ExpandDirection.Down);
                    break;
                case ExpandDirection.Left:
                case ExpandDirection.Right:
                    if (worksheet.View.FreezePanes && viewColumn2 == 0)
                        pane = (SpreadsheetPane)spread.GetPane(viewRow, ++viewColumn2);
                    ExtendOneScreenSelection(spread, true, pane.Viewport.ActualWidth, row, col, ref selection, direction == ExpandDirection.Right);
                    break;
            }

            // The selection is applied after ExtendOneScreenSelection has already scrolled the
            // view.
            view.ModifySelection(selection.Row, selection.Column, selection.Row2, selection.Column2, viewColumn);
        }

        /// <summary>
        /// Moves one edge of the selection by one screen and scrolls by one screen. Moving forward,
        /// when the active cell is at the far end of a multi-cell selection the near edge moves,
        /// and otherwise the far edge grows. Backward is the mirror case. Min and Max keep the
        /// edges in order, so a selection can flip past its anchor and still end up ordered.
        /// </summary>
        private static void ExtendOneScreenSelection(BelnoRex spread, bool isHorizontal, double screenSize, int activeRow, int activeCol, ref Reference selection, bool forward)
        {
            var layoutModel = isHorizontal
                ? spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                : spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            if (forward)
            {
                bool changeFirst;
                int spanCell;
                if (isHorizontal)
                {
                    // changeFirst marks an active cell at the far edge; with a single cell it is
                    // false, so the far edge moves.
                    changeFirst = activeCol == selection.Column2 && !selection.IsOneCell();
                    spanCell = changeFirst ? selection.Column : selection.Column2;
                }
                else
                {
                    changeFirst = activeRow == selection.Row2 && !selection.IsOneCell();
                    spanCell = changeFirst ? selection.Row : selection.Row2;
                }
                // A hidden edge is complemented, which already gives the next visible position; a
                // visible edge steps one past itself, and at the last position nothing changes.
                var scrollPos = layoutModel.GetViewIndex(spanCell);
                if (scrollPos < 0)
                    scrollPos = ~scrollPos;
                else
                {
                    scrollPos++;
                    if (scrollPos >= layoutModel.Count)
                        return;
                }
                // FindIndex gives the view position one screen size beyond the start.
                var pos = layoutModel.FindIndex(scrollPos, screenSize);
                if (isHorizontal)
                {
                    if (changeFirst)
                    {
                        // Rows 10 to 20 with the active row at 20 and a target of 35 give Row =
                        // min(20, 35) = 20 and Row2 = max(20, 35) = 35, so the selection becomes
                        // 20 to 35, anchored at the active row; columns work the same way.
                        selection.Column = Math.Min(selection.Column2, layoutModel.GetModelIndex(pos));
                        selection.Column2 = Math.Max(selection.Column2, layoutModel.GetModelIndex(pos));
                    }
                    else
                        selection.Column2 = layoutModel.GetModelIndex(pos);
                }
                else
                {
                    if (changeFirst)
                    {
                        selection.Row = Math.Min(selection.Row2, layoutModel.GetModelIndex(pos));
                        selection.Row2 = Math.Max(selection.Row2, layoutModel.GetModelIndex(pos));
                    }
                    else
                        selection.Row2 = layoutModel.GetModelIndex(pos);
                }
            }
            else
            {
                bool changeSecond;
                int spanCell;
                if (isHorizontal)
                {
                    // Backward, changeSecond marks an active cell at the near edge of a multi-cell
                    // selection, so the far edge moves.
                    changeSecond = activeCol == selection.Column && !selection.IsOneCell();
                    spanCell = changeSecond ? selection.Column2 : selection.Column;
                }
                else
                {
                    changeSecond = activeRow == selection.Row && !selection.IsOneCell();
                    spanCell = changeSecond ? selection.Row2 : selection.Row;
                }

                var scrollPos = layoutModel.GetViewIndex(spanCell);
                if (scrollPos < 0)
                    scrollPos = ~scrollPos;
                // The search starts one position before the moving edge; at position 0 there is
                // nothing before it and the selection is left unchanged.
                if ((scrollPos = scrollPos - 1) < 0)
                    return;
                var pos = layoutModel.FindIndexBackward(scrollPos, screenSize);
                if (isHorizontal)
                {
                    if (changeSecond)
                    {
                        // Rows 10 to 20 with the active row at 10 and a target of 2 give Row2 =
                        // max(10, 2) = 10 and Row = min(10, 2) = 2, so the selection becomes 2 to
                        // 10.
                        selection.Column2 = Math.Max(selection.Column, layoutModel.GetModelIndex(pos));
                        selection.Column = Math.Min(selection.Column, layoutModel.GetModelIndex(pos));
                    }
                    else
                        selection.Column = layoutModel.GetModelIndex(pos);
                }
                else
                {
                    if (changeSecond)
                    {
                        selection.Row2 = Math.Max(selection.Row, layoutModel.GetModelIndex(pos));
                        selection.Row = Math.Min(selection.Row, layoutModel.GetModelIndex(pos));
                    }
                    else
                        selection.Row = layoutModel.GetModelIndex(pos);
                }
            }
            var sheetData = spread.ActiveSheet;
            var layoutManager = sheetData.LayoutManager;
            layoutManager.GetActivePane(out var viewRow, out var viewColumn);
            // The scroll direction comes from the axis and sense: horizontal forward is Right,
            // horizontal backward is Left, vertical forward is Down, and vertical backward is Up.
            var direction = isHorizontal ? forward ? ExpandDirection.Right : ExpandDirection.Left : forward ? ExpandDirection.Down : ExpandDirection.Up;
            // Only the new top row and left column from ScrollOneScreen are used; its active-cell
            // outputs are ignored because the selection was already computed.
            ScrollOneScreen(direction, spread, out var row, out var col, out var modelActiveRow, out var modelActiveColumn);
            // With frozen panes, the second pane on the scrolled axis is scrolled to the new
            // top-left without setting the pane row; otherwise the pane row is set first and then
            // scrolled.
            if (sheetData.View.FreezePanes)
            {
                if (viewRow == 0 && !isHorizontal)
                    viewRow++;
                else if (viewColumn == 0 & isHorizontal)
                    viewColumn++;
                spread.ScrollToCell(viewRow, viewColumn, row, col, ScrollMode.TopLeft);
            }
            else
            {
                layoutManager.SetPaneRow(viewRow, row);
                spread.ScrollToCell(viewRow, viewColumn, row, col, ScrollMode.TopLeft);
            }
        }
        #endregion
    }
}
