/*
 * Drives a ribbon tab that edits one spreadsheet table, the one named by tableName on the active
 * worksheet of the main window's spread. From the tab the user can rename the table, resize it,
 * convert it to a range, toggle its style options, and apply, edit, duplicate or delete table
 * styles through the styles viewer. Most edits go through TableActionsCommand or TableStyleCommand
 * run by the workbook set's CommandManager, and accepted edits set MainWindow.IsDirtied. Callers
 * set tableName before calling SetControlEnable, which ends in InitControlState; the checkbox
 * handlers are attached only once the tab has loaded.
 */
using ReportDesign.Common;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Fluent;
using TableStylesViewerControl = ReportDesign.Controls.TableStylesViewerControl;
using System.Collections.Generic;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.ComponentModel;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for TableRibbonTabItem.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class TableRibbonTabItem : RibbonTabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the name of the table the tab acts on, and each handler looks the table up again
        /// on the active sheet. SetControlEnable and UpdateTableName return early when it is null
        /// or empty, while the option handlers test only for null.
        /// </summary>
        internal string tableName;

        /// <summary>
        /// Resolved again on every access through the window that hosts this tab. The tab must sit
        /// inside a MainWindow, or this access throws instead of returning null.
        /// </summary>
        private BelnoRex Spread { get { return (Window.GetWindow(this) as MainWindow).MainSpread; } }
        public TableRibbonTabItem()
        {
            // InitializeResource writes to controls that InitializeComponent creates from the
            // markup, so it must run second.
            InitializeComponent();
            InitializeResource();
        }
        #region EVENT ATTACH
        /// <summary>
        /// Passing true adds the Checked and Unchecked handlers for the header, total, banded-row,
        /// first-column, last-column and banded-column boxes; passing false removes handlers from
        /// the same boxes. The only call here is from Loaded, with true.
        /// </summary>
        private void AttachEvents(bool attached = true)
        {
            if (attached)
            {
                ckbHeaderRow.Checked += ckbHeaderRow_Checked;
                ckbHeaderRow.Unchecked += ckbHeaderRow_Unchecked;

                ckbTotalRow.Checked += ckbTotalRow_Checked;
                ckbTotalRow.Unchecked += ckbTotalRow_Unchecked;

                ckbBandedRows.Checked += ckbBandedRows_Checked;
                ckbBandedRows.Unchecked += ckbBandedRows_Unchecked;

                ckbFirstColumn.Checked += ckbFirstColumn_Checked;
                ckbFirstColumn.Unchecked += ckbFirstColumn_Unchecked;

                ckbLastColumn.Checked += ckbLastColumn_Checked;
                ckbLastColumn.Unchecked += ckbLastColumn_Unchecked;

                ckbBandedColumns.Checked += ckbBandedColumns_Checked;
                ckbBandedColumns.Unchecked += ckbBandedColumns_Unchecked;
            }
            else
            {
                ckbHeaderRow.Checked -= ckbBandedRows_Checked;
                ckbHeaderRow.Unchecked -= ckbBandedRows_Unchecked;

                ckbTotalRow.Checked -= ckbTotalRow_Checked;
                ckbTotalRow.Unchecked -= ckbTotalRow_Unchecked;

                ckbBandedRows.Checked -= ckbBandedRows_Checked;
                ckbBandedRows.Unchecked -= ckbBandedRows_Unchecked;

                ckbFirstColumn.Checked -= ckbFirstColumn_Checked;
                ckbFirstColumn.Unchecked -= ckbFirstColumn_Unchecked;

                ckbLastColumn.Checked -= ckbLastColumn_Checked;
                ckbLastColumn.Unchecked -= ckbLastColumn_Unchecked;

                ckbBandedColumns.Checked -= ckbBandedColumns_Checked;
                ckbBandedColumns.Unchecked -= ckbBandedColumns_Unchecked;
            }
        }
        #endregion
        /// <summary>
        /// Unlike Spread, this returns null rather than throwing when the host is not a MainWindow,
        /// but every caller below dereferences the result straight away.
        /// </summary>
        private MainWindow MainWindow { get { return Window.GetWindow(this) as MainWindow; } }

        /// <summary>
        /// Fills group headers, labels and tooltips with localized strings from ResourceHelper. A
        /// tooltip's title and text are set only when the tooltip from the markup is a ScreenTip;
        /// any other tooltip object is left as it is. The quick-styles tooltip takes its text from
        /// the table styles title key, not from a key of its own.
        /// </summary>
        private void InitializeResource()
        {
            this.rgbProperties.Header = ResourceHelper.GetString("Ribbon_Table_Properties");
            this.rgbProperties.ToolTip = new EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_Table_Properties") };
            this.tblTableName.Content = ResourceHelper.GetString("Ribbon_Table_Properties_TableName");
            if (this.tbTableName.ToolTip is ScreenTip screenTip03)
            {
                screenTip03.Title = ResourceHelper.GetString("Ribbon_Table_Properties_TableName_Tooltip_Title");
                screenTip03.Text = ResourceHelper.GetString("Ribbon_Table_Properties_TableName_Tooltip_Text");
            }
            this.btnResizeTable.Header = ResourceHelper.GetString("Ribbon_Table_Properties_ResizeTable");
            if (this.btnResizeTable.ToolTip is ScreenTip screenTip01)
            {
                screenTip01.Title = ResourceHelper.GetString("Ribbon_Table_Properties_ResizeTable_Tooltip_Title");
                screenTip01.Text = ResourceHelper.GetString("Ribbon_Table_Properties_ResizeTable_Tooltip_Text");
            }
            this.btnConvertToRange.Header = ResourceHelper.GetString("Ribbon_Table_Properties_ConvertToRange");
            if (this.btnConvertToRange.ToolTip is ScreenTip screenTip02)
            {
                screenTip02.Title = ResourceHelper.GetString("Ribbon_Table_Properties_ConvertToRange_Tooltip_Title");
                screenTip02.Text = ResourceHelper.GetString("Ribbon_Table_Properties_ConvertToRange_Tooltip_Text");
            }
            this.rgbTableStyleOptions.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions");
            this.ckbHeaderRow.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_HeaderRow");
            if (this.ckbHeaderRow.ToolTip is ScreenTip ckbHeaderRowToolTip)
            {
                ckbHeaderRowToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_HeaderRow_Tooltip_Title");
                ckbHeaderRowToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_HeaderRow_Tooltip_Text");
            }
            this.ckbTotalRow.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_TotalRow");
            if (this.ckbTotalRow.ToolTip is ScreenTip ckbTotalRowToolTip)
            {
                ckbTotalRowToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_TotalRow_Tooltip_Title");
                ckbTotalRowToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_TotalRow_Tooltip_Text");
            }
            this.ckbBandedRows.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedRows");
            if (this.ckbBandedRows.ToolTip is ScreenTip ckbBandedRowsToolTip)
            {
                ckbBandedRowsToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedRows_Tooltip_Title");
                ckbBandedRowsToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedRows_Tooltip_Text");
            }
            this.ckbFirstColumn.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FirstColumn");
            if (this.ckbFirstColumn.ToolTip is ScreenTip ckbFirstColumnToolTip)
            {
                ckbFirstColumnToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FirstColumn_Tooltip_Title");
                ckbFirstColumnToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FirstColumn_Tooltip_Text");
            }
            this.ckbLastColumn.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_LastColumn");
            if (this.ckbLastColumn.ToolTip is ScreenTip ckbLastColumnToolTip)
            {
                ckbLastColumnToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_LastColumn_Tooltip_Title");
                ckbLastColumnToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_LastColumn_Tooltip_Text");
            }
            this.ckbBandedColumns.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedColumns");
            if (this.ckbBandedColumns.ToolTip is ScreenTip ckbBandedColumnsToolTip)
            {
                ckbBandedColumnsToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedColumns_Tooltip_Title");
                ckbBandedColumnsToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_BandedColumns_Tooltip_Text");
            }
            this.ckbFilterButton.Header = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FilterButton");
            if (this.ckbFilterButton.ToolTip is ScreenTip ckbFilterButtonToolTip)
            {
                ckbFilterButtonToolTip.Title = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FilterButton_Tooltip_Title");
                ckbFilterButtonToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyleOptions_FilterButton_Tooltip_Text");
            }
            this.grpTableStyles.Header = ResourceHelper.GetString("Ribbon_Table_TableStyles");
            this.btnTableStyle.Header = ResourceHelper.GetString("Ribbon_Table_QuickStyles");
            if (this.btnTableStyle.ToolTip is ScreenTip btnTableStyleToolTip)
            {
                btnTableStyleToolTip.Title = ResourceHelper.GetString("Ribbon_Table_QuickStyles_Tooltip_Title");
                btnTableStyleToolTip.Text = ResourceHelper.GetString("Ribbon_Table_TableStyles_Title");
            }
            this.rgbUtils.Header = ResourceHelper.GetString("Ribbon_Home_Tools");
        }
        #region TableStyle
        /// <summary>
        /// Raised by the styles viewer, with sender carrying a NamedStyleModifyAction instead of a
        /// control, so the cast in the switch throws for any other sender. The style is looked up
        /// by the viewer's ProcessingTableStyle name. Both drop-downs close first, so the gallery
        /// popup is no longer open when a dialog or message box appears. Each branch returns on its
        /// own, and an action with no case does nothing past the lookup.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void tableStylesViewerControl_OnItemExecute(object sender, EventArgs e)
        {
            this.btnTableStyle.IsDropDownOpen = false;
            this.grpTableStyles.IsDropDownOpen = false;

            // Indexing the style collection by name can give null. Duplicate handles that case;
            // Delete and SetAsDefault use the value as it is.
            ITableStyle tableStyle = this.MainWindow.MainSpread.Workbook.TableStyles[this.tableStylesViewerControl.ProcessingTableStyle];

            switch ((NamedStyleModifyAction)sender)
            {
                case NamedStyleModifyAction.Modify:
                    // Edits the existing style in place through the built-in dialog. The workbook
                    // is marked dirty and the viewer resynchronized only when the dialog returns
                    // true.
                    if (BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, tableStyle, false).ShowDialog(double.NaN, double.NaN))
                    {
                        this.MainWindow.IsDirtied = true;
                        this.tableStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                    }
                    return;
                case NamedStyleModifyAction.Duplicate:
                    // With a source style, the dialog is opened on it with the third argument
                    // true; without one, it gets null and false. Only a confirmed dialog
                    // resynchronizes the viewer and marks the workbook dirty.
                    if ((tableStyle == null ?
                        BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, null, false) :
                        BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, tableStyle, true))
                        .ShowDialog(double.NaN, double.NaN))
                    {
                        this.tableStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                        this.MainWindow.IsDirtied = true;
                    }
                    return;
                case NamedStyleModifyAction.Delete:
                    // The style's name is formatted into the confirmation text, so this branch
                    // needs a style that exists. Only a Yes answer deletes it, refreshes the
                    // gallery and marks the workbook dirty.
                    if (MessageBox.Show(
                        string.Format(ResourceHelper.GetString("CONFIRM_MSG_DELETE_TABLESTYLE"), tableStyle.Name),
                        ResourceHelper.GetString("Message_Title"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning)
                    == MessageBoxResult.Yes)
                    {
                        tableStyle.Delete();
                        this.tableStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                        this.MainWindow.IsDirtied = true;
                    }
                    return;
                case NamedStyleModifyAction.SetAsDefault:
                    // Assigns the workbook default directly, not through the CommandManager, and
                    // leaves the viewer as it is.
                    this.Spread.Workbook.DefaultTableStyle = tableStyle;
                    this.MainWindow.IsDirtied = true;
                    return;
                case NamedStyleModifyAction.ApplyModify:
                case NamedStyleModifyAction.Apply:
                    // Collects every table that the query finds for each selected range. A table
                    // reached by two overlapping selections is added once per selection.
                    var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                    var selectionList = ws.View.GetSelections();
                    List<Table> tableList = new();
                    for (int i = 0; i < selectionList.Length; i++)
                    {
                        var cr = selectionList[i];
                        var tables = ws.Tables.Query(cr.Row, cr.Column, cr.Row2, cr.Column2, true);
                        foreach (var table in tables)
                            tableList.Add(table);
                    }
                    // A missing style is passed on as an empty name instead of null.
                    var tableStyleName = tableStyle != null ? tableStyle.Name : string.Empty;
                    // ApplyModify maps to TableStyleCommand.Replace and plain Apply maps to
                    // TableStyleCommand.Apply. Both get the same table array and name.
                    var useXmlSpace =
                        (NamedStyleModifyAction)sender != NamedStyleModifyAction.Apply
                        ? TableStyleCommand.Replace(tableList.ToArray(), tableStyleName)
                        : TableStyleCommand.Apply(tableList.ToArray(), tableStyleName);
                    // All collected tables change in one execution. The workbook is marked dirty
                    // whatever the returned result says.
                    var result = ws.WorkbookSet.CommandManager.Execute(useXmlSpace, ws.Workbook, true);
                    this.MainWindow.IsDirtied = true;
                    return;
            }
        }

        /// <summary>
        /// Refreshes the gallery from the workbook's current style collection after styles change
        /// somewhere else.
        /// </summary>
        internal void UpdateTableStyle()
        {
            this.tableStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
        }

        #endregion TableStyle

        #region ApplyTableStyle
        /// <summary>
        /// Sets the style on every table the query finds for each selected range, by plain
        /// assignment with no command and no dirty flag.
        /// </summary>
        private void ApplyTableStyle(ITableStyle tableStyle)
        {
            var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
            var selections = ws.View.GetSelections();
            foreach (var cr in selections)
            {
                var tables = ws.Tables.Query(cr.Row, cr.Column, cr.Row2, cr.Column2, true);
                foreach (var table in tables)
                {
                    table.TableStyle = tableStyle;
                }
            }
        }
        #endregion ApplyTableStyle

        /// <summary>
        /// The early returns leave every control as it was when there is no name or the name no
        /// longer resolves on the active sheet.
        /// </summary>
        public void SetControlEnable(bool enable)
        {
            if (string.IsNullOrEmpty(this.tableName))
                return;

            var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
            var t = ws.Tables[this.tableName];
            if (t == null)
                return;

            this.tbTableName.IsEnabled = enable;
            this.btnResizeTable.IsEnabled = enable;
            // Showing headers needs a row to move into, so the box stays enabled while headers are
            // shown or while a row remains above or below. Example: headers off and the table
            // spanning row 0 to the sheet's last row gives false.
            ckbHeaderRow.IsEnabled = enable && (t.ShowHeaders || t.Range.Row > 0 || t.Range.Row2 < Spread.Workbook.ActiveSheet.RowCount - 1);
            // A total row needs a spare row below, unless totals are already shown and can be
            // turned off. Example: with RowCount 200, a table ending at row 199 with no totals
            // disables the box, while one ending at 198 keeps it.
            if (t.Range.Row2 < Spread.Workbook.ActiveSheet.RowCount - 1 || (t.Range.Row2 == Spread.Workbook.ActiveSheet.RowCount - 1 && t.ShowTotals))
                ckbTotalRow.IsEnabled = enable;
            else
                ckbTotalRow.IsEnabled = false;
            this.ckbBandedRows.IsEnabled = enable;
            this.ckbFirstColumn.IsEnabled = enable;
            this.ckbLastColumn.IsEnabled = enable;
            this.ckbBandedColumns.IsEnabled = enable;
            // The filter button box is only enabled while headers are shown.
            this.ckbFilterButton.IsEnabled = enable && t.ShowHeaders;
            // Keeps the caller's value, because enable is reused below for the convert-to-range
            // test alone.
            var optionsEnable = enable;
            if (enable)
            {
                // Every selection must lie inside exactly one table, overlap it, not equal its
                // whole range, and hold both of its corners within it. Example: a table on rows
                // 0–9 and columns 0–3 with selection rows 1–2, columns 1–2 keeps the button
                // enabled; selecting the whole table or a range over two tables disables it. The
                // loop stops at the first selection that fails, and with no selections enable
                // stays true.
                var selections = ws.View.GetSelections();
                for (int i = 0; i < selections.Length; i++)
                {
                    var cr = selections[i];
                    var tbl = ws.Tables.Query(cr.Row, cr.Column, cr.Row2, cr.Column2, true);
                    enable = enable && tbl.Length == 1 && !tbl[0].Range.IntersectWith(ref cr).IsEmpty() && !tbl[0].Range.Equals(cr) && tbl[0].Range.Contains(cr.Row, cr.Column) && tbl[0].Range.Contains(cr.Row2, cr.Column2);
                    if (!enable)
                        break;
                }
            }
            this.btnConvertToRange.IsEnabled = enable;
            // The name box and option boxes follow the enable value from before the selection test.
            this.InitControlState(optionsEnable);
        }

        /// <summary>
        /// With true it copies the table's name and option flags into the controls; with false it
        /// clears them. The true branch does not check the lookup, so tableName must resolve, as
        /// SetControlEnable ensures before calling. Setting IsChecked raises Checked or Unchecked
        /// once handlers are attached. In the true branch each value equals the table's own, so
        /// those handlers find nothing to change and run no command.
        /// </summary>
        public void InitControlState(bool enable)
        {
            if (enable)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                this.tbTableName.Text = t.Name;
                ckbHeaderRow.IsChecked = t.ShowHeaders;
                ckbTotalRow.IsChecked = t.ShowTotals;
                ckbBandedRows.IsChecked = t.ShowTableStyleRowStripes;
                ckbFirstColumn.IsChecked = t.ShowTableStyleFirstColumn;
                ckbLastColumn.IsChecked = t.ShowTableStyleLastColumn;
                ckbBandedColumns.IsChecked = t.ShowTableStyleColumnStripes;
                ckbFilterButton.IsChecked = t.ShowAutoFilterDropDown;
            }
            else
            {
                this.tbTableName.Text = string.Empty;
                ckbHeaderRow.IsChecked = false;
                ckbTotalRow.IsChecked = false;
                ckbBandedRows.IsChecked = false;
                ckbFirstColumn.IsChecked = false;
                ckbLastColumn.IsChecked = false;
                ckbBandedColumns.IsChecked = false;
                ckbFilterButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows the name of the first table under the sheet's current selection. It returns
        /// quietly when there is no sheet, no selection or no table, and it leaves tableName as it
        /// was.
        /// </summary>
        internal void TableNameToControl()
        {
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;

            var currentSelection = sheet.Selection;
            if (currentSelection == null)
                return;

            var ts = Spread.Workbook.ActiveSheet.Tables as Tables;
            var tables = ts.Query(currentSelection.Row, currentSelection.Column, currentSelection.Row2, currentSelection.Column2, true);
            if (tables.Length == 0)
                return;

            this.tbTableName.Text = tables[0].Name;
        }

        /// <summary>
        /// Returns true when the typed name is accepted, including when it equals the current name
        /// or updateData is false. An empty, invalid or already used name shows a warning,
        /// refreshes the spread, puts the current name back in the box and returns false.
        /// </summary>
        public bool UpdateTableName(bool updateData)
        {
            if (string.IsNullOrEmpty(this.tableName))
                return false;

            var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
            var t = ws.Tables[this.tableName];
            if (t == null)
                return false;

            // The name must be non-empty and valid under the calculation engine's reference style
            // for the active sheet.
            if (!string.IsNullOrEmpty(this.tbTableName.Text) && Workbook.IsValidName(this.tbTableName.Text, this.Spread.Workbook.ActiveSheet, this.Spread.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle))
            {
                var sheet = this.Spread.Workbook.ActiveSheet as Worksheet;
                var tbl = sheet.Tables[this.tbTableName.Text];
                // The name must not be a defined workbook name, and no other table on the active
                // sheet may have it. A table found with the current table's own name passes, so
                // retyping the same name is accepted.
                if (this.Spread.Workbook.Names[this.tbTableName.Text, null] == null && (tbl == null || tbl.Name == this.tableName))
                {
                    if (updateData && t.Name != this.tbTableName.Text)
                    {
                        // tableName takes the new text before the rename command runs. IsDirtied
                        // is set only when the command reports success.
                        this.tableName = tbTableName.Text;
                        var command = new TableActionsCommand(t as Table, this.tableName);
                        var result = sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
                        if (result.Success)
                        {
                            this.MainWindow.IsDirtied = true;
                        }
                    }
                    return true;
                }
                else
                {
                    MessageBox.Show(ResourceHelper.GetString("Ribbon_Table_Properties_UniqueName"), ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show(ResourceHelper.GetString("Ribbon_Table_Properties_InvalidName"), ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            this.Spread.Refresh();
            this.tbTableName.Text = t.Name;

            return false;
        }

        #region Event Handler
        #region TableTabItem
        /// <summary>
        /// Attaching here rather than in the constructor matters because the handlers reach the
        /// spread through the hosting window, and Window.GetWindow finds that window only once the
        /// tab is in a window's tree. The gallery is synchronized before the handlers are attached.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void tableTabItem_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.tableStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
            // Attach Events
            AttachEvents(true);
        }
        #endregion TableTabItemktbInfo
        #region Table Properties

        /// <summary>
        /// Opens the resize dialog modelessly for the current table, and hooks its Closed event so
        /// focus goes back to the main window afterwards. The click is marked handled even when no
        /// table name is set.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnResizeTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                IDialog dlg = BuiltInDialogs.ResizeTable(Spread, ((Worksheet)this.Spread.Workbook.ActiveSheet).Tables[this.tableName]);
                ((Window)dlg).Closed += new EventHandler(TableReSize_Closed);
                dlg.Show(double.NaN, double.NaN);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Activates the window that SpreadUtility reports for the spread, so the designer regains
        /// focus after the resize dialog closes.
        /// </summary>
        private void TableReSize_Closed(object sender, EventArgs e)
        {
            ((Window)SpreadUtility.GetDesignMainWindow(Spread)).Activate();
        }
        #endregion Table Properties

        #region Table Options
        /// <summary>
        /// Runs the show-headers command only when the table lacks headers, and returns early
        /// otherwise, before the viewer is updated. On failure it reports the error and unchecks
        /// the box. That raises the Unchecked handler, which finds headers still off and only
        /// clears the viewer's header-row flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbHeaderRow_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowHeaders)
                    return;

                var command = new TableActionsCommand(t, TableActions.ShowHeaders, true);
                var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                if (!result.Success)
                {
                    ProcessError(result);
                    this.ckbHeaderRow.IsChecked = false;
                    e.Handled = true;
                    return;
                }
            }
            this.tableStylesViewerControl.ShowHeaderRow = true;
            e.Handled = true;
        }


        /// <summary>
        /// Shows the command's CustomData text as a warning when it is present and non-empty. Focus
        /// goes back to the spread in every case.
        /// </summary>
        private void ProcessError(CommandResult result)
        {
            if (result.CustomData != null)
            {
                string message = result.CustomData.ToString();
                if (!string.IsNullOrEmpty(message))
                {
                    MessageBox.Show(message, ResourceHelper.GetString("SpreadDesigner"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            Keyboard.Focus(Spread);
        }

        /// <summary>
        /// Unlike the other handlers, this one does not check tableName for null before the lookup.
        /// The hide command runs only while headers are shown, and its result is not checked; the
        /// viewer's header flag is cleared in every case.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbHeaderRow_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Worksheet work = (Worksheet)this.Spread.Workbook.ActiveSheet;
            ITable table = work.Tables[tableName];

            if (table.ShowHeaders)
            {
                if (table != null && table.ShowHeaders)
                {
                    var command = new TableActionsCommand(table as Table, TableActions.ShowHeaders, false);
                    var result = work.WorkbookSet.CommandManager.Execute(command, work.Workbook, true);
                }
                e.Handled = true;
            }

            this.tableStylesViewerControl.ShowHeaderRow = false;
        }

        /// <summary>
        /// Same pattern as the header row: skip when totals already show, and on failure report,
        /// then uncheck. The uncheck reaches ckbTotalRow_Unchecked, which sees totals still off and
        /// returns before touching the viewer.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbTotalRow_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];

                if (t.ShowTotals)
                    return;

                var command = new TableActionsCommand(t, TableActions.ShowTotals, true);
                var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                if (!result.Success)
                {
                    ProcessError(result);
                    this.ckbTotalRow.IsChecked = false;
                    e.Handled = true;
                    return;
                }
            }
            this.tableStylesViewerControl.ShowTotalRow = true;
            e.Handled = true;
        }

        /// <summary>
        /// When totals are already hidden it returns early, so the viewer's total-row flag is not
        /// cleared on that path.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbTotalRow_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                if (!ws.Tables[this.tableName].ShowTotals)
                {
                    e.Handled = true;
                    return;
                }
                var command = new TableActionsCommand(ws.Tables[this.tableName], TableActions.ShowTotals, false);
                ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
            }
            this.tableStylesViewerControl.ShowTotalRow = false;
            e.Handled = true;
        }

        /// <summary>
        /// Sets row stripes through a command only when the table's flag differs from the box, then
        /// mirrors the box into the viewer so gallery previews match. The command result is not
        /// checked, and the viewer flag is set even when no table name is set. The first-column,
        /// last-column and banded-column handlers below follow this same pattern.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbBandedRows_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (!t.ShowTableStyleRowStripes)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleRowStripes, true);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }

            this.tableStylesViewerControl.ShowBandedRows = true;
            e.Handled = true;
        }

        /// <summary>
        /// Mirror of the checked handler: the command runs only while stripes are on, and the
        /// viewer flag is cleared in every case.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbBandedRows_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowTableStyleRowStripes)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleRowStripes, false);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }

            this.tableStylesViewerControl.ShowBandedRows = false;
            e.Handled = true;
        }

        /// <summary>
        /// Compares against ShowTableStyleFirstColumn before running the command, so repeated
        /// checks do nothing to the table.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbFirstColumn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (!t.ShowTableStyleFirstColumn)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleFirstColumn, true);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            this.tableStylesViewerControl.ShowFirstColumn = true;
            e.Handled = true;
        }

        /// <summary>
        /// Turns the first-column emphasis off only when it is on, then clears the matching viewer
        /// flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbFirstColumn_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowTableStyleFirstColumn)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleFirstColumn, false);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            this.tableStylesViewerControl.ShowFirstColumn = false;
            e.Handled = true;
        }

        /// <summary>
        /// Same compare-then-command pattern, for the last-column emphasis.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbLastColumn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (!t.ShowTableStyleLastColumn)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleLastColumn, true);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            this.tableStylesViewerControl.ShowLastColumn = true;
            e.Handled = true;
        }

        /// <summary>
        /// Clears the last-column emphasis when set; the viewer flag follows the box whatever the
        /// table's state was.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbLastColumn_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowTableStyleLastColumn)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleLastColumn, false);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            this.tableStylesViewerControl.ShowLastColumn = false;
            e.Handled = true;
        }

        /// <summary>
        /// Same compare-then-command pattern, for column stripes.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbBandedColumns_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (!t.ShowTableStyleColumnStripes)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleColumnStripes, true);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }

            this.tableStylesViewerControl.ShowBandedColumns = true;
            e.Handled = true;
        }

        /// <summary>
        /// Turns column stripes off when on, then clears the viewer's banded-columns flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbBandedColumns_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowTableStyleColumnStripes)
                {
                    var command = new TableActionsCommand(t, TableActions.ShowTableStyleColumnStripes, false);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            this.tableStylesViewerControl.ShowBandedColumns = false;
            e.Handled = true;
        }

        /// <summary>
        /// TableActions.FilterButton is compared against ShowAutoFilterDropDown. This handler
        /// leaves the styles viewer untouched.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbFilterButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (!t.ShowAutoFilterDropDown)
                {
                    var command = new TableActionsCommand(t, TableActions.FilterButton, true);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Hides the filter drop-downs only when they are shown; the command result is not checked.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void ckbFilterButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var t = ws.Tables[this.tableName];
                if (t.ShowAutoFilterDropDown)
                {
                    var command = new TableActionsCommand(t, TableActions.FilterButton, false);
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
                }
            }
            e.Handled = true;
        }
        #endregion Table Options

        #region Table Styles
        /// <summary>
        /// Prepares the gallery for the first table found under any selection. It copies that
        /// table's option flags into the viewer so the previews render as they would on it,
        /// rebuilds the previews, clears any hover preview and highlights the table's current
        /// style. A table must lie under the selection, because activeTable is dereferenced without
        /// a check.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnTableStyle_DropDownOpened(object sender, System.EventArgs e)
        {
            // Treats a missing style element the same as one without formatting.
            bool HasFormat(ITableStyleElement t) { return t != null && t.HasFormat; }
            var sheet = (Worksheet)this.MainWindow.MainSpread.Workbook.ActiveSheet;
            var selections = sheet.View.GetSelections();
            ITable activeTable = null;
            for (int i = 0; i < selections.Length; i++)
            {
                var cr = selections[i];
                var tables = sheet.Tables.Query(cr.Row, cr.Column, cr.Row2, cr.Column2, true);
                if (tables.Length > 0)
                {
                    activeTable = tables[0];
                    break;
                }
            }
            ITableStyle defaultTableStyle = activeTable.TableStyle;
            this.tableStylesViewerControl.ShowBandedColumns = activeTable.ShowTableStyleColumnStripes;
            this.tableStylesViewerControl.ShowBandedRows = activeTable.ShowTableStyleRowStripes;
            this.tableStylesViewerControl.ShowFirstColumn = activeTable.ShowTableStyleFirstColumn;
            this.tableStylesViewerControl.ShowLastColumn = activeTable.ShowTableStyleLastColumn;
            this.tableStylesViewerControl.ShowHeaderRow = activeTable.ShowHeaders;
            this.tableStylesViewerControl.ShowTotalRow = activeTable.ShowTotals;
            this.tableStylesViewerControl.UpdateStyle();
            tableStylesViewerControl.ResetHoverStyle();
            this.tableStylesViewerControl.SetSelection(activeTable.TableStyle);
            if (defaultTableStyle != null &&
                !HasFormat(defaultTableStyle[TableStyleElementType.WholeTable]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.FirstRowStripe]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.SecondRowStripe]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.FirstColumnStripe]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.SecondColumnStripe]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.LastColumn]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.FirstColumn]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.FirstHeaderCell]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.LastHeaderCell]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.FirstTotalCell]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.LastTotalCell]) &&
                !HasFormat(defaultTableStyle[TableStyleElementType.PivotFieldButton]))
            {
                HasFormat(defaultTableStyle[TableStyleElementType.PivotFieldButtonFocused]);
            }
        }
        #endregion Table Styles
        #region Table Tools
        /// <summary>
        /// The confirmation defaults to Yes; any other answer returns before changing anything. The
        /// single-argument TableActionsCommand is run on the current table, and focus goes back to
        /// the spread even when no table name is set.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnConvertToRange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = MessageBox.Show(ResourceHelper.GetString("Ribbon_Table_ConvertToRangeMessage"), ResourceHelper.GetString("SpreadMessageBox_Caption"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result != MessageBoxResult.Yes)
            {  
                return;
            }
            if (this.tableName != null)
            {
                var ws = (Worksheet)this.Spread.Workbook.ActiveSheet;
                var command = new TableActionsCommand(ws.Tables[this.tableName]);
                ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook, true);
            }
            Keyboard.Focus(Spread);
        }
        #endregion Table Tools

        #region TableNameTextBox

        /// <summary>
        /// Only Enter is swallowed; every other key reaches the name box as usual.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void tbTableName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // キーフォーカスを戻さないとスペルチェック機能が無限ループする
                Keyboard.Focus(Spread);
            }
        }
        /// <summary>
        /// Commits the typed name with updateData set to true. A rejected or failed rename moves
        /// focus back to the spread, while an accepted one leaves focus where it is.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void tbTableName_OnExecute(object sender, EventArgs e)
        {
            if (!UpdateTableName(true))
            {
                Keyboard.Focus(Spread);
                return;
            }
        }
        /// <summary>
        /// テーブルスタイルボタン上でキーを押したときに、過剰な反応を防止する
        /// 過剰な反応：リアルタイムプレビュー更新を起こすこと。
        /// </summary>
        /// <param name="sender">ドロップダウンボタン</param>
        /// <param name="e">キーイベント</param>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnTableStyle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Hands both the sender and the event to the viewer, which decides which keys to
            // handle.
            tableStylesViewerControl.ProcessKeyDown(sender, e);
        }

        #endregion
        #endregion Event Handler
        /// <summary>
        /// Declared for INotifyPropertyChanged; none of the handlers in this class raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
