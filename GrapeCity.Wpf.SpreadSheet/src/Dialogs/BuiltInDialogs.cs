/*
 * Builds the dialogs and context menus of the BelnoRex spreadsheet control. Each factory creates a
 * content control from the spread or its active sheet, puts it in a ModelessWindow or a
 * DesignerDialog, sets the title, owner or placement where needed, and returns it as IDialog
 * without showing it. The modeless factories also store the new window in spread.ModelessWindow,
 * but only while that property is still null, so the first stored window stays there. Where no
 * range is given, the conditional formatting factories collect every selection of the active view
 * and fall back to the active cell. Sort and two chart factories first check tables, pivot cells,
 * the auto filter, an existing sort or the current chart, and return null when their conditions
 * fail.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager;
using GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable;
using GrapeCity.Wpf.SpreadSheet.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Charts;
using System.Windows.Threading;
using FarPoint.Win.Spread;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.API.PivotTables;
using GrapeCity.Wpf.SpreadSheet.Dialog;
using System.Windows.Controls.Primitives;
using System.Printing;
using GrapeCity.Wpf.SpreadSheet.UI.SparklineImpl;
using GrapeCity.Wpf.SpreadSheet.UI.Localizations;
using GrapeCity.Spreadsheet.Drawing;
using PivotTableHelper = GrapeCity.Spreadsheet.PivotTables.PivotTableHelper;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Stateless factory class. The one piece of outside state its methods write is the spread's
    /// ModelessWindow property, which each modeless factory fills only when it is empty.
    /// </summary>
    public static class BuiltInDialogs
    {
        /// <summary>
        /// Wraps the name manager control in a ModelessWindow built with the same four boolean
        /// flags that most modeless dialogs below use. No owner or title is set here.
        /// </summary>
        public static IDialog NameManager(BelnoRex spread)
        {
            //对话框内容
            var control = new NameManagerControl(spread);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            //对话框内容放在窗口里
            window.DialogControl = control;

            // The window is stored only when no modeless window is recorded yet. If one is already
            // stored, this window is still returned to the caller, but spread.ModelessWindow keeps
            // pointing at the earlier one. The same check follows every ModelessWindow factory
            // below.
            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;

        }

        /// <summary>
        /// Define a defined conditional format dialog.
        /// </summary>
        /// <param name="spread">BelnoRex.</param>
        /// <param name="createRule">This parameter specifies whether to create the rule instead of displaying the delete dialog.</param>
        /// <param name="formatcoditionalType">This parameter specifies the dialog type after pressing this parameter.</param>
        /// <param name="cellValueOperator">This parameter specifies the dialog type associated with FormatConditionType.CellValue. </param>
        /// <param name="isPercent">This parameter specifies the dialog type associated with FormatConditionType.Rank or FormatConditionType.Average.</param>
        /// <param name="topBottom">This parameter specifies the dialog type associated with FormatConditionType.Rank or FormatConditionType.Average.</param>
        /// <param name="isAbove">This parameter specifies true to set format for all cells above average; otherwise, false to set format for all cells below average.</param>
        /// <param name="selectedRuleCategory">This parameter specifies the selected rule type in the New Formatting Rule dialog.</param>
        /// <param name="formatStyleIndex">This parameter specifies the preset number format in the case that the formatCenditionoperator is FormatConditionType.IconSets.</param>
        /// <returns>A dialog that defines conditional formats.</returns>
        public static IDialog ConditionalFormatting(BelnoRex spread, bool createRule = false, FormatConditionType formatcoditionalType = FormatConditionType.CellValue, FormatConditionOperator cellValueOperator = FormatConditionOperator.Greater, bool isPercent = false, TopBottom topBottom = TopBottom.Top, bool isAbove = true, int selectedRuleCategory = 0, int formatStyleIndex = 0)
        {
            // The control stays null when the switch below has no case for the requested type or
            // operator, and that null leads to the fallback at the end of the method.
            IDialogControl control = null;
            ModelessWindow window;
            var sheet = spread.ActiveSheet;
            var view = sheet.View;
            var activeRef = view.GetSelection(0);
            // Every selected range of the active view becomes one Reference, so the chosen rule
            // applies to a multi-area selection as a whole. Two selections give an array of two
            // references, in selection index order.
            int selCount = view.SelectionCount;
            Reference[] refrencsArr;
            if (selCount > 0)
            {
                refrencsArr = new Reference[selCount];
                for (int i = 0; i < selCount; i++)
                {
                    refrencsArr[i] = view.GetSelection(i);
                }
            }
            else
            {
                int activeRow, activeColumn;
                view.GetActiveCell(out activeRow, out activeColumn);
                // GetActiveCell can report -1 for a row or column. Each -1 is replaced by 0 so the
                // one-cell reference stays inside the sheet; for example an active cell of (-1, 3)
                // becomes the cell at row 0, column 3.
                if (activeRow == -1)
                    activeRow = 0;
                if (activeColumn == -1)
                    activeColumn = 0;
                refrencsArr = new Reference[1];
                // Start and end are the same cell, so this reference covers exactly one cell.
                refrencsArr[0] = new Reference(activeRow, activeColumn, activeRow, activeColumn);
            }

            // When createRule is set, the type-specific dialogs are skipped, and
            // selectedRuleCategory and formatStyleIndex go straight to the New Formatting Rule
            // dialog.
            if (createRule)
            {
                return NewConditionalFormattingRule(spread, sheet, refrencsArr, null, selectedRuleCategory, formatStyleIndex);
            }
            else
            {
                // The window is created before the switch so that each case can set its own
                // localized title. If no case picks a control, this window is dropped and the
                // fallback builds a new one.
                window = new ModelessWindow(spread, false, true, true, false);
                switch (formatcoditionalType)
                {
                    // isAbove is passed to the control and also picks the title, so the text the
                    // user sees matches the rule being built.
                    case FormatConditionType.Average:
                        control = new AverageRuleFormatControl(spread, refrencsArr, isAbove);
                        if (isAbove)
                        {
                            window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_AboveAverage");
                        }
                        else
                        {
                            window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_BelowAverage");
                        }
                        break;
                    case FormatConditionType.CellValue:
                        // Only Between, Equals, Greater and Less have quick dialogs. Any other
                        // operator leaves control null and ends in the generic New Formatting Rule
                        // dialog.
                        switch (cellValueOperator)
                        {
                            case FormatConditionOperator.Between:
                                control = new CellValueRuleFormatControl(spread, refrencsArr, FormatConditionOperator.Between);
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_Between");
                                break;
                            case FormatConditionOperator.Equals:
                                control = new CellValueRuleFormatControl(spread, refrencsArr, FormatConditionOperator.Equals);
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_EqualsTo");
                                break;
                            case FormatConditionOperator.Greater:
                                control = new CellValueRuleFormatControl(spread, refrencsArr, FormatConditionOperator.Greater);
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_GreaterThan");
                                break;
                            case FormatConditionOperator.Less:
                                control = new CellValueRuleFormatControl(spread, refrencsArr, FormatConditionOperator.Less);
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_LessThan");
                                break;
                        }
                        break;
                    // The text rule dialog always starts with the contains-text operator, whatever
                    // other text operators the control may offer.
                    case FormatConditionType.ContainsText:
                        control = new TextRulelFormatControl(spread, ContainsOperator.ContainsText, refrencsArr);
                        window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_TextThatContains");
                        break;
                    case FormatConditionType.TimePeriod:
                        control = new DateOccurringFormatControl(spread, refrencsArr);
                        window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_ADateOccurring");
                        break;
                    // topBottom and isPercent together pick one of four titles: top items, top
                    // percent, bottom items or bottom percent. Both values are also passed to the
                    // control, so it counts or ranks the same way.
                    case FormatConditionType.RankTop:
                        control = new Top10RuleFormatControl(spread, refrencsArr, isPercent, topBottom);
                        if (topBottom == TopBottom.Top)
                        {
                            if (!isPercent)
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_Top10Items");
                            else
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_TopPercent10");
                        }
                        else
                        {
                            if (!isPercent)
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_Bottom10Items");
                            else
                                window.Title = ResourceManagers.ConditionalFormatting.GetString("TopBottomMenuItem_BottomPercent10");
                        }
                        break;
                    // The UniqueValues condition type opens the duplicate values control, and its
                    // title comes from the duplicate-values resource key.
                    case FormatConditionType.UniqueValues:
                        control = new DuplicateValuesFormatControl(spread, refrencsArr);
                        window.Title = ResourceManagers.ConditionalFormatting.GetString("HighlightCellsMenuItem_DuplicateValues");
                        break;
                    default:
                        break;
                }
                // The window is stored in ModelessWindow and given its content only when a control
                // was chosen, so an unused window is never stored.
                if (control != null)
                {
                    if (spread.ModelessWindow == null)
                    {
                        spread.ModelessWindow = window;
                    }

                    window.DialogControl = control;
                    return window;
                }
            }

            // Fallback for any type or operator without a case above. Category and style index are
            // passed as 0 here, so in this path the caller's selectedRuleCategory and
            // formatStyleIndex have no effect.
            return NewConditionalFormattingRule(spread, sheet, refrencsArr, null, 0, 0);
        }

        /// <summary>
        /// Opens the New or Edit Formatting Rule dialog. A non-null rule means an existing rule is
        /// edited, which changes only the title here and the data given to the control. A null
        /// references array is rebuilt from the active view, in the same way ConditionalFormatting
        /// builds it.
        /// </summary>
        internal static IDialog NewConditionalFormattingRule(BelnoRex spread, Worksheet worksheet, Reference[] references, ICfRuleData rule = null, int selectedRuleCategory = 0, int formatStyleIndex = 0)
        {
            IDialogControl control = null;
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            // The selection is always read from the view of spread.ActiveSheet.
            var view = spread.ActiveSheet.View;
            var ruleData = rule;
            if (references == null)
            {
                var activeRef = view.GetSelection(0);
                int selCount = view.SelectionCount;
                if (selCount > 0)
                {
                    references = new Reference[selCount];
                    for (int i = 0; i < selCount; i++)
                    {
                        references[i] = view.GetSelection(i);
                    }
                }
                else
                {
                    int activeRow, activeColumn;
                    view.GetActiveCell(out activeRow, out activeColumn);
                    if (activeRow == -1)
                        activeRow = 0;
                    if (activeColumn == -1)
                        activeColumn = 0;
                    references = new Reference[1];
                    references[0] = new Reference(activeRow, activeColumn, activeRow, activeColumn);
                }
            }
            var range = spread.ActiveSheet.Range(references);
            // The integer category is cast to FormattingRuleCategory without a range check, so an
            // out-of-range value reaches the control as an undefined enum value.
            control = new NewFormattingRuleControl(spread, ruleData, references, (FormattingRuleCategory)selectedRuleCategory, formatStyleIndex);

            // Only the presence of rule decides between the edit title and the new title.
            if (ruleData != null)
            {
                window.Title = ResourceManagers.ConditionalFormatting.GetString("EditFormattingRuleDialog_Title");
            }
            else
            {
                window.Title = ResourceManagers.ConditionalFormatting.GetString("NewFormattingRuleDialog_Title");
            }
            window.DialogControl = control;

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Opens the rule manager. This is the one ModelessWindow here whose first constructor flag
        /// is true; the other flags match the usual pattern.
        /// </summary>
        public static IDialog FormatConditinalManager(BelnoRex spread)
        {
            IDialogControl control = null;
            ModelessWindow window = new ModelessWindow(spread, true, true, true, false);
            control = new ConditionalFormatingRuleManagerControl(spread);
            window.Title = ResourceManagers.ConditionalFormatting.GetString("ConditionalFormatingRuleManagerControl.Title");

            window.DialogControl = control;

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Picks which sort dialog to open. name is looked up as a sheet name when isWorksheet is
        /// true, or as a table name otherwise. Depending on the selection, the result is a table
        /// sort, a pivot sort, an auto filter sort, an existing sort or a plain range sort, or null
        /// when none applies.
        /// </summary>
        public static IDialog Sort(BelnoRex spread, string name, bool isWorksheet = true, bool isFromContextMenu = false)
        {
            #region Check whether has table range.
            var sheets = spread.WorkbookInternal.Sheets;
            // FindResource returns a Worksheet, a Table or null. A worksheet hit can still end in
            // the table branch further down, because findResource is replaced when the selection
            // lies in a table.
            object findResource = FindResource((IWorksheets)sheets, name, isWorksheet);
            if (findResource is Worksheet worksheet)
            {
                // A call from the context menu skips every selection check and goes straight to
                // the auto filter sort below.
                bool sortAutoFilter = isFromContextMenu;
                if (!isFromContextMenu)
                {
                    // The sort dialog works on one range only, so a multi-area selection returns
                    // null and no dialog opens.
                    if (worksheet.View.SelectionCount > 1)//Sort dialog can't support multiple range.
                        return null;
                    var activeRef = worksheet.View.GetSelection(0);
                    int activeRow, activeColumn;
                    if (!activeRef.Equals(Reference.Empty))
                    {
                        // Tables are queried over the bounds of the first selection. Two or more
                        // tables return null, because one sort cannot cover several tables.
                        // Exactly one table makes the table branch open at the end of the method.
                        var tables = worksheet.Tables.Query(activeRef.Row, activeRef.Column, activeRef.Row2, activeRef.Column2, true);
                        if (tables.Length > 1)
                            return null;
                        if (tables.Length == 1)
                        {
                            findResource = tables[0];
                        }
                        else
                        {
                            //Check whether has active cell in pivot table.
                            var activeCell = worksheet.ActiveCell;
                            // With no table in the selection, an active cell inside a pivot table
                            // opens a pivot sort dialog instead. ActiveCell may be null, and then
                            // the conditional access gives a null pivot cell.
                            var pivotCell = activeCell?.PivotCell;
                            if (pivotCell != null)
                            {
                                // GetPivotSortDialog builds only DesignerDialog instances or
                                // returns null, so this cast keeps its result unchanged.
                                var dialog = GetPivotSortDialog(spread, activeCell, pivotCell);
                                return dialog as DesignerDialog;
                            }

                            worksheet.View.GetActiveCell(out activeRow, out activeColumn);
                            Reference autoFilterRange;
                            var autoFilter = worksheet.AutoFilter;
                            if (autoFilter != null)
                            {
                                autoFilterRange = autoFilter.Range;
                                // The auto filter sort is used when the selection is one cell
                                // inside an auto filter range exactly two rows high, or when the
                                // selection overlaps the auto filter range anywhere. For example,
                                // with a filter over rows 4 to 5, one selected cell on row 5
                                // matches the first test.
                                if ((activeRef.IsOneCell() && autoFilterRange.IsIntersected(activeRow, activeColumn) &&
                                     autoFilterRange.RowCount == 2) || activeRef.IsOverlapped(autoFilterRange.Row, autoFilterRange.Column, autoFilterRange.Row2, autoFilterRange.Column2))
                                {
                                    sortAutoFilter = true;
                                }
                            }

                            if (!sortAutoFilter)
                            {
                                //If has existing sort ,selected one is same as sort cached ,open sort setting dialog directly.
                                var sort = worksheet.Sort;
                                if (sort != null)
                                {
                                    // The variable that held the auto filter range now holds the
                                    // stored sort's range. Only the value assigned here is
                                    // compared.
                                    autoFilterRange = sort.Range;
                                    if (autoFilterRange.Equals(activeRef))
                                    {
                                        var control = new CustomSortControl(worksheet, spread, sort);
                                        var wind = new DesignerDialog(true) { DialogControl = control };
                                        return wind;
                                    }
                                }

                                // The default case: a new custom sort over the one selected range.
                                var cc = new CustomSortControl(worksheet, spread, activeRef);
                                var dig = new DesignerDialog(true) { DialogControl = cc };
                                return dig;
                            }
                        }
                    }
                    else
                    {
                        //Check whether the active cell is in a table.
                        worksheet.View.GetActiveCell(out activeRow, out activeColumn);
                        // With an empty selection, only the active cell decides. Exactly one table
                        // at that cell makes the table branch handle the sort.
                        var tables = worksheet.Tables.Query(activeRow, activeColumn, activeRow, activeColumn, true);
                        if (tables.Length == 1)
                        {
                            findResource = tables[0];
                        }
                        else
                        {
                            var autoFilter = worksheet.AutoFilter;
                            if (autoFilter != null)
                            {
                                // activeRef is replaced by the auto filter range. The auto filter
                                // sort is chosen only when the active cell lies in that range and
                                // the range is exactly two rows high. Otherwise the code goes on
                                // to the one-cell custom sort.
                                activeRef = worksheet.AutoFilter.Range;
                                if (activeRef.IsIntersected(activeRow, activeColumn))
                                {
                                    activeRef = worksheet.AutoFilter.Range;
                                    if (activeRef.RowCount == 2)
                                        sortAutoFilter = true;
                                }
                            }

                            // The one-cell reference is built from the active cell, because the
                            // empty selection gives no range.
                            if (!sortAutoFilter)
                            {
                                var c = new CustomSortControl(worksheet, spread, new Reference(activeRow, activeColumn, activeRow, activeColumn));
                                var d = new DesignerDialog(true) { DialogControl = c };
                                return d;
                            }
                        }
                    }
                }

                // Reached from the context menu or from the auto filter tests above. With no auto
                // filter on the sheet, this path returns null even when isFromContextMenu is true.
                if (sortAutoFilter)
                {
                    var autoFilter = worksheet.AutoFilter;
                    if (autoFilter != null)
                    {
                        IDialogControl control = new CustomSortControl(worksheet, spread, autoFilter);
                        var window = new DesignerDialog(true) { DialogControl = control };
                        return window;
                    }
                    return null;
                }
            }

            //Open sort dialog.
            if (findResource is Table table)
            {
                // Reached when name was a table name, or when the worksheet checks replaced
                // findResource with the single table found. The table's Worksheet is cast to the
                // concrete Worksheet type the control expects.
                IDialogControl control = new CustomSortControl((Worksheet)table.Worksheet, spread, table);
                var window = new DesignerDialog(true) { DialogControl = control };
                return window;
            }

            #endregion
            // Also reached when name matched neither a sheet nor a table.
            return null;
        }

        /// <summary>
        /// Picks a pivot sort dialog for the cell. Only fields oriented as row, column or data
        /// qualify; a cell with no field maps to None and gets null. Headers and subtotals open the
        /// sort-by-value dialog. Items and grand totals open the custom sort for the field that
        /// GetSortData resolves.
        /// </summary>
        static IDialog GetPivotSortDialog(BelnoRex spread, IRange activeCell, IPivotCell pivotCell)
        {
            var pivotTable = activeCell.PivotTable;
            var type = pivotCell.PivotCellType;
            int fieldIndex;
            int itemIndex;
            SortType sortType;
            var field = pivotCell.PivotField;
            var orient = field?.Orientation ?? PivotFieldOrientation.None;
            if (orient == PivotFieldOrientation.Row || orient == PivotFieldOrientation.Column
                                                    || orient == PivotFieldOrientation.Data)
            {
                switch (type)
                {
                    case PivotCellType.FieldHeader:
                    case PivotCellType.FieldItem:
                    case PivotCellType.Grand:
                    case PivotCellType.GrandTotal:
                    case PivotCellType.Subtotal:
                        // FieldHeader and Subtotal cells both lead to the sort-by-value dialog,
                        // with one exception checked below for headers.
                        if (type == PivotCellType.FieldHeader || type == PivotCellType.Subtotal)
                        {
                            if (type == PivotCellType.FieldHeader)
                            {
                                // With exactly one data field and a row or column grand total
                                // shown, a header cell in the bottom-right corner of TableRange2
                                // gets no dialog. For example, if TableRange2 ends at row 20,
                                // column 5, a header at (20, 5) returns null.
                                if (pivotTable.DataFields.Count == 1 && (pivotTable.RowGrand || pivotTable.ColumnGrand))
                                {
                                    var cellRange = pivotCell.Range;
                                    var fullRange = pivotTable.TableRange2;
                                    if (cellRange.Row == fullRange.Row2 && cellRange.Column == fullRange.Column2)
                                        return null;
                                }
                            }
                            return ShowSortValueOption(spread, pivotTable, pivotCell);
                        }
                        // FieldItem, Grand and GrandTotal cells ask GetSortData for the field to
                        // sort. The orientation is Row when the table has any row field, otherwise
                        // Column. A negative fieldIndex means the data field, so DataPivotField is
                        // used. A failed lookup leaves the switch and returns null.
                        bool clockwise;
                        if (PivotTableHelper.GetSortData(pivotTable, pivotCell, pivotTable.RowFields.Count > 0 ? SortOrientation.Row : SortOrientation.Column, out fieldIndex, out itemIndex, out sortType, out clockwise))
                            return PivotTableCustomSort(spread, pivotTable, fieldIndex >= 0 ? pivotTable.PivotFields[fieldIndex] : pivotTable.DataPivotField);
                        break;
                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a sheet by name when isWs is true, otherwise a table by name. Sheets are searched
        /// in index order and the first match returns, so when sheets share a table name, the table
        /// on the lowest sheet index wins. No match returns null.
        /// </summary>
        static object FindResource(IWorksheets worksheets, string findName, bool isWs)
        {
            if (isWs)
            {
                // The indexer result is cast to the concrete Worksheet class that callers test
                // for.
                var worksheet = (Worksheet)worksheets[findName];
                if (worksheet != null)
                {
                    return worksheet;
                }
            }
            else
            {
                for (int i = 0; i < worksheets.Count; i++)
                {
                    var table = (Table)worksheets[i].Tables[findName];
                    if (table != null)
                    {
                        return table;
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// The data validation control is tied to the active cell of the active sheet. applyAll is
        /// passed through to it unchanged. The owner is the WPF window that holds the spread.
        /// </summary>
        public static IDialog DataValidation(BelnoRex spread, bool applyAll)
        {
            int row, column;
            spread.ActiveSheet.View.GetActiveCell(out row, out column);
            var control = new GrapeCity.Wpf.SpreadSheet.Dialog.DataValidationDialog(spread, row, column, applyAll);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.Owner = Window.GetWindow(spread);
            window.DialogControl = control;

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// Define a method that create a page setup dialog.
        /// </summary>
        /// <param name="spread">BelnoRex.</param>
        /// <param name="ativeTab">object.</param>
        /// <returns>
        /// A Dialog.
        /// </returns>
        public static IDialog PageSetup(BelnoRex spread, PageSetupTab ativeTab = PageSetupTab.Page, bool isPrint = false)
        {
            // The PrintDialog is never shown. It is created only to read its PrintQueue, which the
            // page setup control receives as its starting printer.
            PrintDialog dlg = new PrintDialog();
            PrintQueue defaultPrinterName = dlg.PrintQueue;
            //对话框内容
            var control = new PageSetupControl(spread, defaultPrinterName, ativeTab, isPrint);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            // Page setup keeps focus in the window instead of returning it to the sheet, as the
            // chart, table and pivot creation dialogs also do.
            window.FocusOnWorkingSheet = false;
            window.Owner = Window.GetWindow(spread);
            window.DialogControl = control;

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// The picture is set as the control's Value before the control goes into the window, so
        /// its format settings are present when the window takes the content.
        /// </summary>
        internal static IDialog FormatPicture(BelnoRex spread, IGraphic picture)
        {
            //对话框内容
            var control = new FormatPictureControl();
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.Owner = Window.GetWindow(spread);
            control.Value = picture;
            window.DialogControl = control;

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// A null range defaults to the current selection of the active sheet. The common style of
        /// that area becomes the starting format for every tab.
        /// </summary>
        public static IDialog FormatCells(BelnoRex spread, IRange range = null, FormatCellsTabs activeTab = FormatCellsTabs.Number)
        {
            if (range == null)
                range = spread.ActiveSheet.Selection;

            // GetCommonStyle reports through a nullable flag whether the area uses the default
            // style. Only a true value replaces the font with the workbook's Normal style font.
            // Null or false keeps the font GetCommonStyle returned.
            var styleFormat = Styles.GetCommonStyle(spread.ActiveSheet, range.Row, range.Column, range.Row2, range.Column2, out var isDefultStyle, false);
            if (isDefultStyle != null)
            {
                if (isDefultStyle.Value)
                {
                    styleFormat.Font = ((Workbook)spread.Workbook).Styles.NormalStyle.Font;
                }
            }
            var control = new FormatCellsControl(spread, range, styleFormat, activeTab);
            //风格窗口
            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// Creates or edits a table style. duplicate and pivotTable are passed to the control
        /// unchanged; the owner is the spread's window.
        /// </summary>
        public static IDialog TableStyle(BelnoRex spread, ITableStyle tableStyle, bool duplicate = false, bool pivotTable = false)
        {
            var window = new DesignerDialog(true)
            {
                DialogControl = new TableStyleDialogControl(spread, tableStyle, duplicate, pivotTable),
                Owner = Window.GetWindow(spread)
            };
            return window;
        }

        /// <summary>
        /// The pivot options control goes into a DesignerDialog with no owner set here.
        /// </summary>
        public static IDialog PivotTableOptions(BelnoRex spread, IPivotTable pivotTable)
        {
            var styleControl = new PivotTableOptions(spread, pivotTable);

            var window = new DesignerDialog(true)
            {
                DialogControl = styleControl,
            };

            return window;
        }

        /// <summary>
        /// A non-zero numFmtCategory is used only when the Number tab is active. For example,
        /// category 3 with the Font tab takes the second constructor, and the category is ignored.
        /// isTable reaches only the second constructor.
        /// </summary>
        public static IDialog FormatCells(BelnoRex spread, IRange range, StyleFormat styleFormat, FormatCellsTabs activeTab = FormatCellsTabs.Number, int numFmtCategory = 0, object cellValue = null, bool isTable = false)
        {
            FormatCellsControl control = null;
            if (numFmtCategory != 0 && activeTab == FormatCellsTabs.Number)
                control = new FormatCellsControl(spread, range, styleFormat, numFmtCategory, cellValue);
            else
                control = new FormatCellsControl(spread, range, styleFormat, activeTab, cellValue: cellValue, isTable: isTable);

            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// activeFirstTab is passed to the value field settings control, which decides which tab
        /// opens first.
        /// </summary>
        public static IDialog PivotValueFieldSettings(BelnoRex spread, IPivotField field, bool activeFirstTab = true)
        {
            var control = new PivotValueFieldSettings(spread, field, activeFirstTab);

            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// Opens the show-values-as settings for one data field, with the chosen calculation and
        /// the base item given by pivotItem.
        /// </summary>
        internal static IDialog PivotValueAsSettings(BelnoRex spread, IPivotField field, IPivotItem pivotItem, PivotFieldCalculation calculation)
        {
            var control = new PivotValueAsSettings(spread, field, pivotItem, calculation);

            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// The field list dialog hides the standard button panel, so it has no OK or Cancel row at
        /// the bottom. It is owned by the spread's window.
        /// </summary>
        public static IDialog PivotTableFields(BelnoRex spread, IPivotTable pvTable)
        {
            var view = new PivotTableFields(spread, pvTable);

            DesignerDialog window = new DesignerDialog(true)
            {
                DialogControl = view,
            };

            window.buttonPanel.Visibility = Visibility.Collapsed;
            window.Owner = Window.GetWindow(spread);
            return window;
        }

        public static IDialog PivotFieldSettings(BelnoRex spread, IPivotField pivotField)
        {
            var control = new PivotFieldSettings(spread, pivotField);

            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// The grouping dialog for one pivot field, in a plain DesignerDialog.
        /// </summary>
        public static IDialog PivotGroupField(BelnoRex spread, IPivotField pivotField)
        {
            var control = new PivotGroupField(spread, pivotField);

            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// This overload builds the control from the style alone, with no range.
        /// </summary>
        public static IDialog FormatCells(BelnoRex spread, StyleFormat styleFormat, FormatCellsTabs activeTab = FormatCellsTabs.Number)
        {
            var control = new FormatCellsControl(spread, styleFormat);
            //风格窗口
            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// Opens Format Cells on the Font tab. isFontTabOnly is passed to the control and limits
        /// the dialog to that tab.
        /// </summary>
        internal static IDialog FormatCells(BelnoRex spread, IRange range, StyleFormat styleFormat, bool isFontTabOnly, object cellValue = null)
        {
            var control = new FormatCellsControl(spread, range, styleFormat, FormatCellsTabs.Font, cellValue: cellValue, isFontTabOnly: isFontTabOnly);
            //风格窗口
            var window = new DesignerDialog(true)
            {
                DialogControl = control,
            };

            return window;
        }

        /// <summary>
        /// Builds the extended picker for colors, icons or fills. The runtime type of
        /// preSelectedItem picks the converter and the empty value: Color uses Color.Empty, CfIcon
        /// uses NoIcon, and any other value uses Fill.NoFill. A null preSelectedItem matches
        /// neither test and takes the fill branch.
        /// </summary>
        internal static DesignerDialog MoreColors<T>(BelnoRex spread, T[] colors, bool isFilter, T preSelectedItem, int specialItemIndex, FilterSortBaseCommand command, string specialText = "")
        {
            var window = new DesignerDialog(false);
            if (preSelectedItem is Color)
            {
                //显示颜色界面
                var control = new MoreColorControl(spread.SharedObjects.BrushConverter, isFilter, preSelectedItem, specialItemIndex >= 0, Color.Empty, command, specialText);
                // The special item at specialItemIndex is removed from the grid. A non-negative
                // index also sets the control flag passed in the constructor, so that item is
                // presented separately.
                control.InitColorPicker(spread, RemoveSpecialItem(colors, specialItemIndex));
                window.DialogControl = control;
            }
            else if (preSelectedItem is CfIcon)
            {
                // Icons are shown through a CFIconConverter that gets the spread's shared objects,
                // while the other branches use converters the shared objects already hold.
                var control = new MoreColorControl(new CFIconConverter() { SharedObject = spread.SharedObjects }, isFilter, preSelectedItem, specialItemIndex >= 0, CfIcon.NoIcon, command, specialText);
                control.InitColorPicker(spread, RemoveSpecialItem(colors, specialItemIndex));
                window.DialogControl = control;
            }
            else
            {
                var control = new MoreColorControl(spread.SharedObjects.FillConverter, isFilter, preSelectedItem, specialItemIndex >= 0, Fill.NoFill, command, specialText);

                control.InitColorPicker(spread, RemoveSpecialItem(colors, specialItemIndex));
                window.DialogControl = control;
            }

            // Returns a copy with the item at specialIndex removed, in two copies around the gap.
            // For [a, b, c, d] and index 1, a is copied, then c and d, giving [a, c, d]. Index 0
            // skips the first copy and index 3 skips the second. A null array, a negative index or
            // an empty array comes back unchanged.
            T[] RemoveSpecialItem(T[] items, int specialIndex)
            {
                if (items != null && specialIndex >= 0)
                {
                    int count = items.Length;
                    if (count > 0)
                    {
                        var result = new T[count - 1];
                        if (specialIndex >= 1)
                            Array.Copy(items, 0, result, 0, specialIndex);

                        if (specialIndex < count - 1)
                            Array.Copy(items, specialIndex + 1, result, specialIndex, count - specialIndex - 1);

                        return result;
                    }
                }

                return items;
            }

            return window;
        }


        /// <summary>
        /// Define a method that create a Defined Name dialog.
        /// </summary>
        /// <param name="spread">BelnoRex.</param>
        /// <param name="definedName">Defined named reference.</param>
        /// <param name="contextCell">Contextual cell.</param>
        /// <param name="range">Range.</param>
        /// <returns>
        /// A Dialog.
        /// </returns>
        public static IDialog DefinedName(BelnoRex spread, IName definedName, CellReference contextCell, IRange range = null)
        {
            // Public entry point that narrows the named object to IName before calling the shared
            // builder below.
            return DefinedNameForm(spread, definedName, contextCell, range);
        }

        /// <summary>
        /// Shared builder for the define-name dialog. objectNamed is typed as object and passed to
        /// the control as given. An empty contextCell is replaced by the active cell of the
        /// workbook's active sheet, so formulas in the dialog always have a cell to resolve
        /// against.
        /// </summary>
        internal static IDialog DefinedNameForm(BelnoRex spread, object objectNamed, CellReference contextCell, IRange range = null)
        {
            if (contextCell.IsEmpty())
            {
                int activeRow, activeColumn;
                spread.WorkbookInternal.ActiveSheet.View.GetActiveCell(out activeRow, out activeColumn);
                contextCell = new CellReference(activeRow, activeColumn);
            }

            var control = new DefineNameControl(spread, objectNamed, contextCell, range);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Define a method that create a context menu which is associated with BelnoRex.
        /// </summary>
        /// <param name="spread">BelnoRex.</param>
        /// <param name="onExecutedCommand">ICommand.</param>
        /// <returns>
        /// A ContextMenu.
        /// </returns>
        public static ContextMenu ContextMenu(BelnoRex spread, ICommand onExecutedCommand)
        {
            // The menu has no target object. Placing it on the spread makes it open relative to
            // the control.
            var ctxmenu = new SpreadContextMenu(spread, null, onExecutedCommand);
            ctxmenu.PlacementTarget = spread;
            return ctxmenu;
        }

        public static ContextMenu ContextMenu(BelnoRex spread, object target, ICommand onExecutedCommand)
        {
            // Same as the overload above, with a target object passed to the menu.
            var ctxmenu = new SpreadContextMenu(spread, target, onExecutedCommand);
            ctxmenu.PlacementTarget = spread;
            return ctxmenu;
        }

        /// <summary>
        /// Define a method that create a resize dialog.
        /// </summary>
        /// <param name="spread">BelnoRex.</param>
        /// <param name="table">A selected Table.</param>
        /// <returns>
        /// A Dialog.
        /// </returns>

        public static IDialog ResizeTable(BelnoRex spread, ITable table)
        {
            // The resize dialog for the given table, owned by the spread's window.
            var control = new ResizeTable(spread, table);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Uses the PivotTableCreationModelessWidow subclass instead of the plain ModelessWindow,
        /// with the same flags. Focus stays in the dialog instead of returning to the sheet.
        /// </summary>
        public static IDialog CreatePivotTable(BelnoRex spread)
        {
            var worksheet = spread.Workbook.ActiveSheet as Worksheet;

            //对话框内容
            var control = new PivotTableCreationControl(spread);
            //风格窗口
            ModelessWindow window = new PivotTableCreationModelessWidow(spread, false, true, true, false);
            window.FocusOnWorkingSheet = false;
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// Same structure as pivot table creation, with the move control and its own window
        /// subclass.
        /// </summary>
        internal static IDialog MovePivotTable(BelnoRex spread)
        {
            var worksheet = spread.Workbook.ActiveSheet as Worksheet;

            //对话框内容
            var control = new MovePivotTableControl(spread);
            //风格窗口
            ModelessWindow window = new MovePivotTableModelessWidow(spread, false, true, true, false);
            window.FocusOnWorkingSheet = false;
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// hasHeader starts as false and is set from the selection at the view's active cell index.
        /// It stays false when the active sheet is not a Worksheet or has no selection. The value
        /// is only a starting choice passed to the control.
        /// </summary>
        public static IDialog CreateTable(BelnoRex spread)
        {
            var worksheet = spread.Workbook.ActiveSheet as Worksheet;
            bool hasHeader = false;
            if (worksheet != null)
            {
                var view = worksheet.View;
                if (view.SelectionCount > 0)
                {
                    var activeRef = view.GetSelection(view.ActiveCellIndex);
                    hasHeader = worksheet.HasHeaders(activeRef.Row, activeRef.Column, activeRef.Row2, activeRef.Column2);
                }
            }

            //对话框内容
            var control = new CreateTable(spread, hasHeader);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.FocusOnWorkingSheet = false;
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// Opens only when exactly one drawing object is selected and that object is a chart. Any
        /// other selection, or a sheet where drawing objects are not available, returns null.
        /// </summary>
        public static IDialog ChartSelectDataSource(BelnoRex spread)
        {
            var worksheet = spread.Workbook.ActiveSheet as Worksheet;
            if (worksheet.IsDrawingObjectAvailable() && worksheet.Drawing.SelectedDrawingObjectCount == 1 && worksheet.Drawing.SelectedDrawingObjects[0].Type == ShapeType.Chart)
            {
                //对话框内容
                var control = new ChartSelectDataSource(spread);
                //风格窗口
                ModelessWindow window = new ModelessWindow(spread, false, false, false, false);
                window.FocusOnWorkingSheet = true;
                window.DialogControl = control;
                // All constructor flags are false here, unlike the other modeless dialogs, and
                // focus goes back to the sheet. The spread's window is set as both ParentWindow
                // and Owner.
                window.ParentWindow = window.Owner = Window.GetWindow(spread);

                if (spread.ModelessWindow == null)
                {
                    spread.ModelessWindow = window;
                }

                return window;
            }
            return null;
        }

        public static IDialog InsertChart(BelnoRex spread, GrapeCity.Spreadsheet.Charts.ChartType chartType = GrapeCity.Spreadsheet.Charts.ChartType.ClusteredBarDefault)
        {
            // A null chart makes the control insert a new chart of chartType. ChangeChartType
            // below passes the existing chart instead.
            var control = new InsertChart(spread, null, chartType);
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.FocusOnWorkingSheet = false;
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// Returns null when the workbook has no active chart. With changeSeries set, the control
        /// starts at SeriesDefault instead of the chart's current type, so a single series can be
        /// given a different type.
        /// </summary>
        public static IDialog ChangeChartType(BelnoRex spread, bool changeSeries = false)
        {
            var chart = spread.Workbook.ActiveChart;
            if (chart != null)
            {
                var type = changeSeries ? GrapeCity.Spreadsheet.Charts.ChartType.SeriesDefault : chart.ChartType;
                var control = new InsertChart(spread, chart, type);
                ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
                window.FocusOnWorkingSheet = false;
                window.DialogControl = control;
                window.ParentWindow = window.Owner = Window.GetWindow(spread);

                if (spread.ModelessWindow == null)
                {
                    spread.ModelessWindow = window;
                }
                return window;
            }
            return null;
        }

        /// <summary>
        /// Opens the move chart control. The header test mirrors CreateTable, but its result is not
        /// passed to MoveChart.
        /// </summary>
        public static IDialog MoveChart(BelnoRex spread)
        {
            var worksheet = spread.Workbook.ActiveSheet as Worksheet;
            bool hasHeader = false;
            if (worksheet != null)
            {
                var view = worksheet.View;
                if (view.SelectionCount > 0)
                {
                    var activeRef = view.GetSelection(view.ActiveCellIndex);
                    hasHeader = worksheet.HasHeaders(activeRef.Row, activeRef.Column, activeRef.Row2, activeRef.Column2);
                }
            }

            //对话框内容
            var control = new MoveChart(spread);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.FocusOnWorkingSheet = false;
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }
            return window;
        }

        /// <summary>
        /// The hidden-and-empty-cell settings control gets only the chart; the spread is used for
        /// the window and its owner.
        /// </summary>
        internal static IDialog HiddenAndEmptyCell(BelnoRex spread, IChart chart)
        {
            var control = new HiddenAndEmptyCellSettings(chart);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Edits one series of the chart. The spread is passed to the control as well as to the
        /// window.
        /// </summary>
        internal static IDialog EditSeries(BelnoRex spread, IChart chart, ISeries series)
        {
            var control = new EditSeries(spread, chart, series);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// Edits the axis labels of the series. Like HiddenAndEmptyCell, the control gets no
        /// reference to the spread.
        /// </summary>
        internal static IDialog AxisLabels(BelnoRex spread, IChart chart, ISeries series)
        {
            var control = new AxisLabels(chart, series);
            //风格窗口
            ModelessWindow window = new ModelessWindow(spread, false, true, true, false);
            window.DialogControl = control;
            window.Owner = Window.GetWindow(spread);

            if (spread.ModelessWindow == null)
            {
                spread.ModelessWindow = window;
            }

            return window;
        }

        /// <summary>
        /// A DesignerDialog centered on the spread's window, built for the pivot cell that
        /// GetPivotSortDialog sent here. The three pivot filter factories below use the same window
        /// setup.
        /// </summary>
        internal static IDialog ShowSortValueOption(BelnoRex spread, IPivotTable pivotTable, IPivotCell pivotCell)
        {
            var control = new PivotTableSortByValue(spread, pivotTable, pivotCell);

            var window = new DesignerDialog(true)
            {
                Owner = Window.GetWindow(spread),
                DialogControl = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            return window;
        }

        /// <summary>
        /// Custom sort for one pivot field. GetPivotSortDialog passes the data pivot field when no
        /// real field index was found.
        /// </summary>
        internal static IDialog PivotTableCustomSort(BelnoRex spread, IPivotTable pivotTable, IPivotField field)
        {
            var control = new PivotTableCustomSort(spread, pivotTable, field);

            var window = new DesignerDialog(true)
            {
                Owner = Window.GetWindow(spread),
                DialogControl = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            return window;
        }

        /// <summary>
        /// filterType and the existing filter, which may describe the current settings, are passed
        /// unchanged to the value filter control.
        /// </summary>
        internal static IDialog PivotTableValueFilter(BelnoRex spread, IPivotTable pivotTable, IPivotField field, PivotFilterType filterType, IPivotFilter filter)
        {
            var control = new PivotTableValueFilter(spread, pivotTable, field, filterType, filter);

            var window = new DesignerDialog(true)
            {
                Owner = Window.GetWindow(spread),
                DialogControl = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            return window;
        }

        /// <summary>
        /// The top-10 filter uses the same parameters and window setup as the value filter.
        /// </summary>
        internal static IDialog PivotTableTop10Filter(BelnoRex spread, IPivotTable pivotTable, IPivotField field, PivotFilterType filterType, IPivotFilter filter)
        {
            var control = new PivotTableTop10Filter(spread, pivotTable, field, filterType, filter);

            var window = new DesignerDialog(true)
            {
                Owner = Window.GetWindow(spread),
                DialogControl = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            return window;
        }

        /// <summary>
        /// The label filter uses the same parameters and window setup as the value filter.
        /// </summary>
        internal static IDialog PivotTableLabelFilter(BelnoRex spread, IPivotTable pivotTable, IPivotField field, PivotFilterType filterType, IPivotFilter filter)
        {
            var control = new PivotTableLabelFilter(spread, pivotTable, field, filterType, filter);

            var window = new DesignerDialog(true)
            {
                Owner = Window.GetWindow(spread),
                DialogControl = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            return window;
        }

        /// <summary>
        /// Print preview.
        /// </summary>
        /// <param name="spread">BelnoRex</param>
        /// <param name="sheetIndex">The index of the worksheet that prepares to print.- 1 means print the actived worksheet .</param>
        /// <param name="printSettings">PrintSettings</param>
        /// <returns>A dialog object.</returns>
        public static IDialog PrintPreview(BelnoRex spread, int sheetIndex = -1, PrintSettings printSettings = null)
        {
            // A negative sheetIndex means the active sheet and is passed on as a null worksheet.
            // An index past the end returns null with no preview; for example, with 3 sheets,
            // index 3 returns null and index 2 previews sheets[2].
            var sheets = spread.WorkbookInternal.Sheets;
            if (sheetIndex >= 0)
            {
                if (sheetIndex >= sheets.Count)
                    return null;
            }
            // A new Printer is built for each call, and the dialog comes from its PrintPreview
            // method, not from a window built here.
            var printer = new Printer(spread);
            //default.
            return printer.PrintPreview(sheetIndex < 0 ? null : (Worksheet)sheets[sheetIndex], printSettings);
        }
    }
}
