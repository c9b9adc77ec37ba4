/*
 * Lets the user type a new range for an existing spreadsheet table and resizes the table to it.
 * The constructor fills the formula box with the table's current address. AttachToDialogWindow
 * fixes the window size, and OnShown scrolls the table into view and puts the spread into
 * ModifyTable processing mode; OnClosing sets the mode back to None. Execute evaluates the typed
 * text with the calculation engine and checks the result step by step. It either resizes the table
 * through the workbook set's command manager or shows a warning and reselects the box.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Resources;

using Windows = System.Windows;
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// ResizeTable.xaml 的交互逻辑
    /// </summary>
    internal partial class ResizeTable : UserControl, IDialogControl
    {
        public ResizeTable(BelnoRex spread, ITable table)
        {
            this.InitializeComponent();
            LocalizeComponent();
            this._spread = spread;
            this._table = table;
            if (this._table != null)
            {
                // The address is written in the calculation engine's current reference style with
                // a leading "=". Execute evaluates the text against the same origin cell (0, 0),
                // so the prefilled text evaluates back to the table's own range.
                this.fsRefer.Text = "=" + table.Range.Address(true, true, _spread.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle, false, new GrapeCity.Spreadsheet.CellReference(0, 0), true);
            }

            fsRefer.FormulaAsRelative = false;
            fsRefer.IncludeReferenceSource = false;
            fsRefer.CanChangeReferenceSource = false;
        }
        private ModelessWindow _designerDialog;
        private BelnoRex _spread;
        private ITable _table;


        #region 资源和多语言支持
        /// <summary>
        /// Dialog-specific texts come from this manager; every warning box takes its title from the
        /// shared context-menu manager below.
        /// </summary>
        private ResourceManager resourceManager => ResourceManagers.ResizeTable;
        private ResourceManager spreadContextMenuResourceManager => ResourceManagers.SpreadContextMenu;

        /// <summary>
        /// 本地化组件
        /// </summary>
        private void LocalizeComponent()
        {
            this.lblSelectRange.Content = this.resourceManager.GetString("ResizeTableControl_lblSelectRange");
            this.lblNote.Text = this.resourceManager.GetString("ResizeTableControl_lblNote");
            this.lblNoteContent.Text = this.resourceManager.GetString("ResizeTableControl_lblNoteContent");
        }

        #endregion

        #region IDialogControl 成员

        public System.Windows.Input.ICommand Command { get; set; }

        public object Value { get; set; }

        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // The cast requires the host to be a ModelessWindow; any other DesignerDialogBase
            // throws InvalidCastException here.
            this._designerDialog = (ModelessWindow)dialog;
            dialog.Title = this.resourceManager.GetString("ResizeTableControl_Title");
            // Width and MinWidth get the same value, and so do Height and MinHeight, so the window
            // can grow but never shrink below its opening size.
            dialog.Width
                = dialog.MinWidth
                = 345;

            dialog.Height
                = dialog.MinHeight
                = 180;
            dialog.SizeToContent = SizeToContent.Manual;
        }


        /// <summary>
        /// Returns true only when the typed range equals the table's range or the resize command
        /// succeeds. Every other path shows one warning, refocuses and selects the formula box, and
        /// returns false. ValidateValue always passes, so all checks happen here.
        /// </summary>
        public bool Execute()
        {
            GrapeCity.Spreadsheet.IRange range = this._table.Range;
            GrapeCity.Spreadsheet.Reference userRange = GrapeCity.Spreadsheet.Reference.Empty;
            IEvaluationContext ctx = this._spread.Workbook.WorkbookSet.CalculationEngine.EvaluationContext;
            // Every "=" in the text is removed, not only the leading one, before the text is
            // evaluated on the active sheet.
            IValue ret = _spread.Workbook.WorkbookSet.CalculationEngine.Evaluate(this.fsRefer.Text.Replace("=", ""),
                _spread.Workbook.ActiveSheet, new GrapeCity.Spreadsheet.CellReference(0, 0));
            if (ret != null)
            {
                // An Array result is rejected with the multiple-selection warning at the bottom of
                // this method.
                if (ret.ValueType != ValueType.Array)
                {
                    if (ret.ValueType == ValueType.Error)
                    {
                        var error = ret.GetError(ctx);
                        // Only a #NAME? error gets its own warning. Other error kinds leave
                        // userRange empty, so they fall through to the ReferenceInvalid warning.
                        if (error == CalcError.Name)
                        {
                            System.Windows.MessageBox.Show(
                                this.resourceManager.GetString("ResizeTableControl_Warning_MissingRangeReference"),
                                this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            this.fsRefer.Focus();
                            this.fsRefer.SelectAll();
                            return false;
                        }
                    }
                    else if (ret.ValueType == ValueType.Reference || ret.ValueType == ValueType.Sqref)
                    {
                        IReferenceSource refLoc = ret.GetReferenceSource(ctx);
                        // A null source is accepted. A reference to any sheet other than the
                        // active one is refused.
                        if (refLoc != null && refLoc != this._spread.Workbook.ActiveSheet)
                        {
                            System.Windows.MessageBox.Show(
                                this.resourceManager.GetString("ResizeTableControl_Warning_NotTableSheet"),
                                this.spreadContextMenuResourceManager.GetString("WarmingMessage.MessageTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            this.fsRefer.Focus();
                            this.fsRefer.SelectAll();
                            return false;
                        }
                        // Only the first area of the result is used (index 0).
                        userRange = (GrapeCity.Spreadsheet.Reference)ret.GetReference(ctx, 0);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(
                            this.resourceManager.GetString("ResizeTableControl_Warning_NotFormula"),
                            this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        this.fsRefer.Focus();
                        this.fsRefer.SelectAll();
                        return false;
                    }

                    if (!userRange.IsEmpty())
                    {
                        // A row of -1 is widened to span rows 0 through the sheet's last row
                        // index, so the comparisons below work on concrete bounds. The column
                        // check below does the same for columns.
                        if (userRange.Row == -1)
                        {
                            userRange.Row = 0;
                            userRange.Row2 = _spread.Workbook.ActiveSheet.Rows.Row2;
                        }

                        if (userRange.Column == -1)
                        {
                            userRange.Column = 0;
                            userRange.Column2 = _spread.Workbook.ActiveSheet.Columns.Column2;
                        }

                        // Collects the tables the requested range touches. More than one hit
                        // blocks the resize with the overlap warning.
                        ITable[] ts = (_spread.Workbook.ActiveSheet.Tables as Tables).Query(userRange.Row, userRange.Column,
                            userRange.Row2, userRange.Column2, true);
                        // A rectangle intersection test between the old and new ranges. Example:
                        // table rows 0–4 and columns 0–2 against a request for rows 0–9 and
                        // columns 0–3 gives 0≤3, 2≥0, 0≤9 and 4≥0, so the request passes.
                        if (range.Column <= userRange.Column2 && range.Column2 >= userRange.Column && range.Row <= userRange.Row2 && range.Row2 >= userRange.Row)
                        {
                            // The new range must start on the table's current first row; a range
                            // that moves it gets the RangeNotWork warning.
                            if (range.Row == userRange.Row)
                            {
                                // An unchanged range counts as success without running any
                                // command.
                                if (range.Row2 == userRange.Row2 && range.Column == userRange.Column && range.Column2 == userRange.Column2)
                                {
                                    return true;
                                }

                                if (ts.Length <= 1)
                                {
                                    Table t = this._table as Table;
                                    Worksheet worksheet = this._table.Worksheet as Worksheet;
                                    // The resize runs as a TableActionsCommand through the command
                                    // manager, not by changing the table directly. A failed result
                                    // shows the InvalidRange warning.
                                    GrapeCity.Spreadsheet.Commands.TableActionsCommand cmd = new GrapeCity.Spreadsheet.Commands.TableActionsCommand(t, userRange);
                                    if (worksheet.WorkbookSet.CommandManager.Execute(cmd, worksheet.Workbook,
                                        true).Success)
                                    {
                                        return true;
                                    }

                                    System.Windows.MessageBox.Show(
                                        this.resourceManager.GetString("ResizeTableControl_Warning_InvalidRange"),
                                        this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(
                                        this.resourceManager.GetString("ResizeTableControl_Warning_OverlapTable"),
                                        this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                }

                            }
                            else
                            {
                                System.Windows.MessageBox.Show(
                                    this.resourceManager.GetString("ResizeTableControl_Warning_RangeNotWork"),
                                    this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(
                                this.resourceManager.GetString("ResizeTableControl_Warning_InvalidRange"),
                                this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show(
                            this.resourceManager.GetString("ResizeTableControl_Warning_ReferenceInvalid"),
                            this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(
                        this.resourceManager.GetString("ResizeTableControl_Warning_MultipleSelection"),
                        this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(
                    this.resourceManager.GetString("ResizeTableControl_Warning_NotFormula"),
                    this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

            }
            // Shared exit for every warning branch that did not return early.
            this.fsRefer.Focus();
            this.fsRefer.SelectAll();
            return false;
        }

        public void OnClosing()
        {
            this._spread.ProcessingAction = ProcessingAction.None;
        }

        public void OnShown()
        {
            this.fsRefer.Focus();
            this.fsRefer.SelectAll();
            int activeRow, activeColumn;
            (_spread.Workbook.ActiveSheet as Worksheet).LayoutManager.GetActivePane(out activeRow, out activeColumn);
            _spread.ScrollToRange(activeRow, activeColumn, _table.Range.Row, _table.Range.Column, _table.Range.Row2, _table.Range.Column2, ScrollMode.Center);
            // The spread stays in ModifyTable mode while the dialog is open; OnClosing resets it
            // to None.
            _spread.ProcessingAction = ProcessingAction.ModifyTable;
        }

        public bool ValidateValue()
        {
            return true;
        }

        #endregion
    }
}
