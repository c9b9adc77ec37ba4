/*
 * Code-behind for the Data ribbon tab, which drives the main window's spreadsheet control. It
 * fills in the tab's captions and tooltips from resources, then hooks the buttons to protecting
 * the workbook structure, grouping and ungrouping rows, columns or pivot items, showing and hiding
 * outline detail, and sorting. Each action reaches the spreadsheet through the Spread property,
 * which looks up the hosting MainWindow on every access. The group and ungroup handlers end by
 * calling UpdateOutlineButtons, so the outline buttons' enabled states follow the sheet after each
 * change.
 */
using System.Windows;
using System.Windows.Input;
using FarPoint.Win.Spread;
using Fluent;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.PivotTables;
using static GrapeCity.Wpf.SpreadSheet.BuiltInCommands;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using ReportDesign.Common;
using ReportDesign.Controls;
using ReportDesign.Dialogs;

using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using PivotTableHelper = GrapeCity.Spreadsheet.PivotTables.PivotTableHelper;

namespace ReportDesign.Views
{
    /// <summary>
    /// DataRibbonTabItem.xaml 的交互逻辑
    /// </summary>
    [System.ComponentModel.DesignTimeVisibleAttribute(false)]
    internal partial class DataRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// InitializeComponent must run first: it creates the named XAML elements (grpDataTools,
        /// btnGroup and the rest) that the two later calls write to, and those references would
        /// still be null before it.
        /// </summary>
        public DataRibbonTabItem()
        {
            InitializeComponent();
            InitializeResource();
            InitializeCommandBinding();
        }
        
        #region Helpers

        /// <summary>
        /// Looks up the hosting window again on every access instead of caching it, so the tab only
        /// works while it sits inside a MainWindow.
        /// </summary>
        GrapeCity.Wpf.SpreadSheet.BelnoRex Spread
        { get { return ((MainWindow)Window.GetWindow(this)).MainSpread; } }

        MainWindow MWindow
        { get { return (MainWindow)Window.GetWindow(this); } }

        #endregion

        /// <summary>
        /// Group headers get an EnhancedToolTip carrying the same text as the header. Most buttons
        /// get a newly built ScreenTip that replaces any tooltip declared in XAML, but
        /// btnValidation keeps its XAML ScreenTip and only has its title and text set.
        /// </summary>
        private void InitializeResource()
        {
            this.grpDataTools.Header = ResourceHelper.GetString("Ribbon_Data_DataTools");
            this.grpDataTools.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Data_DataTools") };
            this.btnValidation.Header = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation_Text");
            // The as-cast yields null when the XAML tooltip is not a ScreenTip; the check below
            // then leaves that tooltip untouched instead of throwing.
            var screenTip = this.btnValidation.ToolTip as ScreenTip;
            if (screenTip != null)
            {

                screenTip.Title = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation_Title");
                screenTip.Text = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation_ToolTip");
            }
            this.setValidation.Header = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation");
            this.setCirclesInvalid.Header = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation_CircleInvalid");
            this.clearCirclesInvalid.Header = ResourceHelper.GetString("Ribbon_Data_DataTools_DataValidation_ClearCircles");

            this.grpProtect.Header = ResourceHelper.GetString("Ribbon_Data_Protect_Title");
            this.grpProtect.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Data_Protect_Title") };
            this.btnProtectSheet.Header = ResourceHelper.GetString("Ribbon_Data_Protect_ProtectWorkbook_Tooltip_Title");
            this.btnProtectSheet.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Protect_ProtectWorkbook_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Protect_ProtectWorkbook_Tooltip_Title") };

            this.grpSort.Header = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Title");
            this.grpSort.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Title") };
            this.btnSortASC.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Protect_SortASC_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Protect_SortASC_Tooltip_Title") };
            this.btnSortDES.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Protect_SortDES_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Protect_SortDES_Tooltip_Title") };
            this.btnSort.Header = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Title");
            this.btnSort.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Protect_Sort_Tooltip_Title") };

            this.grpOutline.Header = ResourceHelper.GetString("Ribbon_Data_Group_Outline");
            this.grpOutline.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Data_Group_Outline") };
            this.btnGroup.Header = ResourceHelper.GetString("Ribbon_Data_Group_Tooltip_Title");
            this.btnGroup.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Group_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Group_Tooltip_Title") };
            this.btnUnGroup.Header = ResourceHelper.GetString("Ribbon_Data_Ungroup_Tooltip_Title");
            this.btnUnGroup.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_Ungroup_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_Ungroup_Tooltip_Title") };
            this.btnShowDetail.Header = ResourceHelper.GetString("Ribbon_Data_ShowDetail_Tooltip_Title");
            this.btnShowDetail.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_ShowDetail_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_ShowDetail_Tooltip_Title") };
            this.btnHideDetail.Header = ResourceHelper.GetString("Ribbon_Data_HideDetail_Tooltip_Title");
            this.btnHideDetail.ToolTip = new ScreenTip() { Text = ResourceHelper.GetString("Ribbon_Data_HideDetail_Tooltip_Text"), Title = ResourceHelper.GetString("Ribbon_Data_HideDetail_Tooltip_Title") };
        }

        /// <summary>
        /// Each binding is added to the button that uses it. A button whose CommandTarget is unset
        /// starts the routed command at itself, so its own binding is the one that handles the
        /// command.
        /// </summary>
        private void InitializeCommandBinding()
        {
            btnProtectSheet.CommandBindings.Add(
                new CommandBinding(DesignerCommands.ProtectSheet, ProcessProtectSheet, CanProtectSheet)
            );
            btnProtectSheet.Command = DesignerCommands.ProtectSheet;

            btnGroup.CommandBindings.Add(
                new CommandBinding(DesignerCommands.GroupDesigner, ProcessGroup, CanGroup)
            );
            btnGroup.Command = DesignerCommands.GroupDesigner;

            // btnUnGroup carries the same command as btnGroup but its own binding, so clicking it
            // runs ProcessUnGroup. Both buttons share the CanGroup check.
            btnUnGroup.CommandBindings.Add(
                new CommandBinding(DesignerCommands.GroupDesigner, ProcessUnGroup, CanGroup)
            );
            btnUnGroup.Command = DesignerCommands.GroupDesigner;
        }

        /// <summary>
        /// Opens the outline settings dialog modally over the current spread; its result is not
        /// read.
        /// </summary>
        private void grpOutline_LauncherClick(object sender, RoutedEventArgs e)
        {
            var control = new OutlineSettingControl(Spread);
            var win = new DialogWindow
            {
                Title = ResourceHelper.GetString("Ribbon_Settings"),
                DialogControl = control
            };
            win.ShowDialog();
        }

        #region ProtectSheet

        /// <summary>
        /// When the structure is protected, it first tries Unprotect() with no input. If that
        /// succeeds, the method returns at once, so no dialog opens and the dirty flag and checked
        /// state below are not touched. Otherwise a dialog opens in protect or unprotect mode.
        /// </summary>
        private void ProcessProtectSheet(object sender, ExecutedRoutedEventArgs e)
        {
            bool isProtected;
            if (Spread.Workbook.ProtectStructure)
            {
                isProtected = true;
                if (Spread.Workbook.Unprotect())
                {
                    return;
                }
            }
            else
            {
                isProtected = false;
            }

            var dialog = new DialogWindow();
            // isProtected tells the control which operation the dialog performs, and it also picks
            // which resource title is shown.
            var control = new ProtectStructureControl(Spread, isProtected);
            if (isProtected)
            {
                dialog.Title = ResourceHelper.GetString("ProtectStructureControl.UnprotectTitle");
            }
            else
            {
                dialog.Title = ResourceHelper.GetString("ProtectStructureControl.Title");
            }
            dialog.DialogControl = control;
            // The checked state is synced before the dialog opens, so the button reflects the
            // current protection even if the user cancels.
            this.btnProtectSheet.IsChecked = !(((GrapeCity.Spreadsheet.Workbook)Spread.Workbook).Protection == ProtectionMode.None);
            var result = dialog.ShowDialog();
            // ShowDialog returns a bool?. Both false and null count as cancel here, leaving the
            // window's dirty flag unchanged.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            MWindow.IsDirtied = true;
            // Protection is read again after the dialog because the control may have changed it.
            // Any mode other than ProtectionMode.None shows the button as checked.
            this.btnProtectSheet.IsChecked = !(((GrapeCity.Spreadsheet.Workbook)Spread.Workbook).Protection == ProtectionMode.None);
        }

        /// <summary>
        /// Protect is always available; whether to protect or unprotect is decided inside
        /// ProcessProtectSheet.
        /// </summary>
        private void CanProtectSheet(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Group Operation

        /*
         * Group
         */
        private void ProcessGroup(object sender, ExecutedRoutedEventArgs e)
        {
            // Despite its name, spread holds the active sheet, not the spreadsheet control.
            var spread = Spread.Workbook.ActiveSheet;
            var range = spread.Selection;
            var pivot = spread.ActiveCell.PivotTable;
            var isPivot = pivot != null;
            if (isPivot)
            {
                string errorMsg;
                int fieldIndex;
                // The full name is needed because the PivotTableHelper alias above points to the
                // GrapeCity type. The helper reports one of three outcomes: an error message, a
                // field index for the field-grouping dialog, or -1 meaning the selection can be
                // grouped directly.
                FarPoint.Win.Spread.PivotTableHelper.ProcessGroup(pivot, range, out errorMsg, out fieldIndex);
                if (errorMsg != null)
                {
                    MessageBox.Show(errorMsg, ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (fieldIndex != -1)
                {
                    // The pivot field grouping dialog is owned by the spread's window so it stays
                    // modal over it.
                    var group = BuiltInDialogs.PivotGroupField(Spread, pivot.PivotFields[fieldIndex]);
                    group.Owner = Window.GetWindow(Spread);
                    group.ShowDialog();
                }
                else
                {
                    // Pivot grouping goes through the workbook set's command manager with the
                    // workbook as context, not by editing the pivot directly.
                    var command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.Group(range);
                    spread.Workbook.WorkbookSet.CommandManager.Execute(command, spread.Workbook);
                }
            }
            else if (range.Areas.Count > 1)
            {
                // Outline grouping works on a single rectangle, so a selection of several areas
                // only raises a warning.
                MessageBox.Show(ResourceHelper.GetString("Multiple_Select_Warning"), ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (((range.ColumnCount == spread.ColumnCount) && (range.RowCount < spread.RowCount))
                || spread.ColumnCount == 0)
            {
                // The selection spans every column but not every row, so it is treated as whole
                // rows: false plus a row span groups rows. For example, on a sheet of 100 rows and
                // 20 columns, selecting full-width rows 5 to 9 gives ColumnCount 20 == 20 and
                // RowCount 5 < 100, so rows 5..9 are grouped. A sheet with zero columns also lands
                // here, because this check comes first.
                var command = new RowColumnActionsCommand(false, (Worksheet)spread, range.Rows.Row, range.Rows.Row2);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else if (((range.RowCount == spread.RowCount) && (range.ColumnCount < spread.ColumnCount)) ||
                spread.RowCount == 0)
            {
                // The mirror case: full-height columns, or a sheet with zero rows, group the
                // column span, with true marking columns.
                var command = new RowColumnActionsCommand(true, (Worksheet)spread, range.Columns.Column, range.Columns.Column2);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else
            {
                // A partial block, or the whole sheet, cannot tell rows from columns, so the user
                // chooses in a dialog. The false flag puts the dialog in group mode;
                // ProcessUnGroup passes true.
                var win = new DialogWindow();
                var control = new OutlineRowColumnChoice(Spread, false);
                win.Title = ResourceHelper.GetString("OutlineRowColumnChoice.Title");
                win.DialogControl = control;
                win.ShowDialog();
            }

            // Read after the command, because grouping may have changed the outline and the pivot
            // cell under the active cell.
            UpdateOutlineButtons(Spread, (Worksheet)spread, isPivot);
        }

        /// <summary>
        /// The outline buttons: Show and Hide Detail are useful only while some outline exists (a
        /// maximum outline level of 0 in both directions means there is none). Outside a pivot
        /// table, Group stays enabled; inside one, it follows whether the active pivot cell can be
        /// grouped. In a pivot, Ungroup mirrors Group; elsewhere it depends on an outline existing.
        /// </summary>
        internal void UpdateOutlineButtons(GrapeCity.Wpf.SpreadSheet.BelnoRex spread, Worksheet sheet, bool isPivot)
        {
            bool hasOutline = sheet.LayoutManager.GetMaxOutlineLevel(true) != 0 || sheet.LayoutManager.GetMaxOutlineLevel(false) != 0;
            btnGroup.IsEnabled = !isPivot || PivotTableHelper.CanGroup(spread.ActiveSheet.ActiveCell.PivotCell);
            btnUnGroup.IsEnabled = isPivot ? btnGroup.IsEnabled : hasOutline;
            btnShowDetail.IsEnabled = hasOutline;
            btnHideDetail.IsEnabled = hasOutline;
        }

        /// <summary>
        /// The MWindow test comes first so that the &amp;&amp; stops before Spread is read when
        /// there is no host window, since Spread would then dereference null. When the sheet has
        /// both rows and columns, the first clause alone enables the button. The other two clauses
        /// only matter when a count is zero, e.g. RowCount 0 and ColumnCount 10 with a selection 10
        /// columns wide.
        /// </summary>
        private void CanGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((MWindow != null) && (Spread != null))
            {
                var spread = Spread.Workbook.ActiveSheet;
                if (spread != null)
                {
                    var range = spread.Selection;
                    if (range != null)
                    {
                        var rowCount = spread.RowCount;
                        var colCount = spread.ColumnCount;
                        if ((rowCount > 0 && colCount > 0) ||
                            (range.RowCount <= rowCount && range.ColumnCount == colCount) ||
                            (range.RowCount == rowCount && range.ColumnCount <= colCount))
                        {
                            e.CanExecute = true;
                            return;
                        }
                    }
                }
            }
            e.CanExecute = false;
        }

        /*
         * Ungroup
         */
        private void ProcessUnGroup(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike grouping, the pivot path sends the Ungroup command straight away, without a
            // helper check or a field dialog.
            var range = Spread.Workbook.ActiveSheet.Selection;
            var sheet = (Worksheet)Spread.Workbook.ActiveSheet;
            var isPivot = sheet.ActiveCell.PivotTable != null;
            if (isPivot)
            {
                var command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.Ungroup(range);
                sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook);
            }
            else if (range.Areas.Count > 1)
            {
                MessageBox.Show(ResourceHelper.GetString("Multiple_Select_Warning"), ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (range.RowCount < Spread.Workbook.ActiveSheet.RowCount &&
                range.ColumnCount == Spread.Workbook.ActiveSheet.ColumnCount)
            {
                // The trailing false is the only argument that differs from the matching grouping
                // call, and it selects ungrouping for the row span. There is no zero-column
                // fallback here, so such sheets fall through to the dialog.
                var command = new RowColumnActionsCommand(false, sheet, range.Rows.Row, range.Rows.Row2, false);
                sheet.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else if (range.RowCount == Spread.Workbook.ActiveSheet.RowCount &&
                 range.ColumnCount < Spread.Workbook.ActiveSheet.ColumnCount)
            {
                var command = new RowColumnActionsCommand(true, sheet, range.Columns.Column, range.Columns.Column2, false);
                sheet.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else
            {
                var win = new DialogWindow();
                var control = new OutlineRowColumnChoice(Spread, true);
                win.Title = ResourceHelper.GetString("OutlineRowColumnChoice.TitleUnGroup");
                win.DialogControl = control;
                win.ShowDialog();
            }

            // The active sheet is read again after the command so the button states reflect the
            // outline as it is now.
            UpdateOutlineButtons(Spread, (Worksheet)Spread.Workbook.ActiveSheet, isPivot);
        }

        /*
         * Hide Detail
         */
        private void btnHideDetail_Click(object sender, RoutedEventArgs e)
        {
            // A missing or multi-area selection is ignored silently here, whereas grouping shows a
            // warning.
            var spread = Spread.Workbook.ActiveSheet;
            var range = spread.Selection;
            if (range == null || range.Areas.Count != 1)
            {
                return;
            }

            // True when the selection covers every column, meaning full-width rows. On a 20-column
            // sheet that needs Column 0 and Column2 19.
            var isWholeColumnSelected = range.Column == 0 && range.Column2 == spread.ColumnCount - 1;
            var isWholeRowSelected = range.Row == 0 && range.Row2 == spread.RowCount - 1;
            if (isWholeColumnSelected && !isWholeRowSelected)
            {
                // Full-width rows: only the row span is passed, with -1 for both column bounds.
                var command = new RowColumnActionsCommand((Worksheet)spread, range.Rows.Row, -1, range.Rows.Row2, -1);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else if (isWholeRowSelected && !isWholeColumnSelected)
            {
                // Full-height columns: only the column span is passed, with -1 for both row
                // bounds.
                var command = new RowColumnActionsCommand((Worksheet)spread, -1, range.Columns.Column, -1, range.Columns.Column2);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else
            {
                // A partial block, or the whole sheet, passes both spans.
                var command = new RowColumnActionsCommand((Worksheet)spread, range.Rows.Row, range.Columns.Column, range.Rows.Row2, range.Columns.Column2);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
        }

        /*
         * Show Detail
         */
        private void btnShowDetail_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors btnHideDetail_Click branch for branch. Each command gets an extra trailing
            // false, which separates showing detail from hiding it.
            var spread = Spread.Workbook.ActiveSheet;
            var range = spread.Selection;
            if (range == null || range.Areas.Count != 1)
            {
                return;
            }

            var isWholeColumnSelected = range.Column == 0 && range.Column2 == spread.ColumnCount - 1;
            var isWholeRowSelected = range.Row == 0 && range.Row2 == spread.RowCount - 1;
            if (isWholeColumnSelected && !isWholeRowSelected)
            {
                var command = new RowColumnActionsCommand((Worksheet)spread, range.Rows.Row, -1, range.Rows.Row2, -1, false);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else if (!isWholeColumnSelected && isWholeRowSelected)
            {
                var command = new RowColumnActionsCommand((Worksheet)spread, -1, range.Columns.Column, -1, range.Columns.Column2, false);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
            else
            {
                var command = new RowColumnActionsCommand((Worksheet)spread, range.Rows.Row, range.Columns.Column, range.Rows.Row2, range.Columns.Column2, false);
                spread.Workbook.WorkbookSet.CommandManager.Execute(command, null);
            }
        }

        #endregion

        #region Sort

        /*
         * Sort
         */
        private void btnSortASC_Click(object sender, RoutedEventArgs e)
        {
            // The CanExecute guard makes the button do nothing, with no message, when the
            // selection cannot be sorted.
            if (!SortSelection.CanExecute(SortOrder.Ascending, Spread))
            {
                return;
            }

            SortSelection.Execute(SortOrder.Ascending, Spread);
        }

        private void btnSortDES_Click(object sender, RoutedEventArgs e)
        {
            if (!SortSelection.CanExecute(SortOrder.Descending, Spread))
            {
                return;
            }

            SortSelection.Execute(SortOrder.Descending, Spread);
        }

        private void btnSort_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is built for the active sheet by name. The null-conditional call skips
            // showing it when the factory returns null.
            var sort = BuiltInDialogs.Sort(Spread, Spread.Workbook.ActiveSheet.Name, true, false);
            sort?.ShowDialog();

        }

        #endregion
    }
}
