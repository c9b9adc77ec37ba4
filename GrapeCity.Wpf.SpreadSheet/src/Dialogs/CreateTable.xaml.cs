/*
 * Lets the user confirm or edit a range reference and turns it into a table on the active sheet.
 * The constructor fills the reference box with the selection's address, switching to the merged
 * range FindMergedCell reports when there is one, and scrolls that range to the centre of the
 * active pane. Execute evaluates the text with the workbook's calculation engine. It rejects null
 * results, arrays, errors, non-references, other sheets, empty references and overlaps with
 * existing tables, each time with a warning and refocusing the box. Otherwise it runs a
 * TableActionsCommand through the command manager. OnShown sets the spreadsheet's ProcessingAction
 * to ModifyTable, and OnClosing sets it back to None.
 */
using System.Windows.Controls;

using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Spreadsheet.Commands;
using System.Windows.Input;
using System;
using System.Resources;
using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.CalcEngine;
using CellReference = GrapeCity.Spreadsheet.CellReference;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// CreateTable.xaml 的交互逻辑
    /// </summary>
    internal partial class CreateTable : UserControl, IDialogControl
    {
        BelnoRex _spread;
        ModelessWindow _designerDialog;

        public CreateTable(BelnoRex spread, bool header = false)
        {
            InitializeComponent();

            this.LocalizeComponent();
            ckbHasHeader.IsChecked = header;
            _spread = spread;

            // Configures the reference box to produce non-relative addresses with no sheet prefix,
            // and stops the user from changing the source sheet.
            fsRefer.FormulaAsRelative = false;
            fsRefer.IncludeReferenceSource = false;
            fsRefer.CanChangeReferenceSource = false;
            fsRefer.IsAppendingMode = true;

            IRange selection = _spread.Workbook.ActiveSheet.Selection;
            Reference mergedRef;
            // When FindMergedCell reports merged cells within the selection's bounds, the
            // selection is replaced by the range it returns in mergedRef.
            if ((_spread.Workbook.ActiveSheet as Worksheet)!.LayoutManager.FindMergedCell(
                       selection.Row, selection.Column, selection.Row2, selection.Column2,
                       out mergedRef))
                selection = _spread.Workbook.ActiveSheet.Cells[mergedRef.Row, mergedRef.Column, mergedRef.Row2, mergedRef.Column2];

            if (selection != null)
                fsRefer.Text = "=" + selection.Address(true, true, spread.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle, false, new CellReference(0, 0), true);

            int row, column;
            _spread.ActiveSheet.LayoutManager.GetActivePane(out row, out column);

            _spread.ScrollToRange(row, column, selection.Row, selection.Column, selection.Row2, selection.Column2, ScrollMode.Center);
        }

        private ResourceManager resourceManager => UI.ResourceManagers.CreateTable;

        private ResourceManager spreadContextMenuResourceManager => UI.ResourceManagers.SpreadContextMenu;

        private void LocalizeComponent()
        {
            this.tblRefer.Content = this.resourceManager.GetString("CreateTableControl_LabelRefer");

            this.ckbHasHeader.Content = this.resourceManager.GetString("CreateTableControl_CheckBoxHasHeader");
        }

        #region IDialogControl

        public ICommand? Command { get; set; }

        public object? Value { get; set; }

        public void AttachToDialogWindow(DesignerDialogBase dialog)
        {
            this._designerDialog = (ModelessWindow)dialog;
            dialog.Title = this.resourceManager.GetString("CreateTableControl_Title");

            // Setting each size and its minimum together makes the starting size the smallest
            // allowed. Manual sizing keeps the window from resizing itself to its content.
            dialog.Width = dialog.MinWidth = 290;
            dialog.Height = dialog.MinHeight = 180;
            dialog.SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Returns true once the table command has been submitted, even when it reports failure.
        /// Every rejected input returns false through FocusReference.
        /// </summary>
        public bool Execute()
        {
            IEvaluationContext context = _spread.Workbook.WorkbookSet.CalculationEngine.EvaluationContext;
            Reference selection = Reference.Empty;
            if (!string.IsNullOrEmpty(fsRefer.Text)) {
                // Every '=' in the text is removed, not only the leading one. The rest is
                // evaluated against the active sheet with base cell (0, 0).
                var refNow = _spread.Workbook.WorkbookSet.CalculationEngine.Evaluate(fsRefer.Text.Replace("=", ""), _spread.Workbook.ActiveSheet, new CellReference(0, 0));
                if (refNow != null) {
                    // An array result is rejected with the multiple-selection warning before any
                    // reference checks.
                    if (refNow.ValueType == CalcEngine.ValueType.Array) {
                        MessageBox.Show(
                            this.resourceManager.GetString("CreateTableControl_Warning_MultipleSelection"),
                            this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return FocusReference();
                    }
                    if (refNow.ValueType != CalcEngine.ValueType.Error) {
                        if (refNow.ValueType == CalcEngine.ValueType.Datasource
                            || refNow.ValueType == CalcEngine.ValueType.RangeReference) {
                            // A reference with no source sheet counts as the active sheet; a
                            // reference to any other sheet is rejected.
                            if (refNow.GetReferenceSource(context) == _spread.Workbook.ActiveSheet || refNow.GetReferenceSource(context) == null) {
                                // Only the primary area of the evaluated reference is used for the
                                // table.
                                selection = (Reference)refNow.GetReference(context, (int)ReferenceIndexes.Primary);
                            }
                            else {
                                MessageBox.Show(
                                    this.resourceManager.GetString("CreateTableControl_Warning_NotTableSheet"),
                                    this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                return FocusReference();
                            }

                            // Catches references that evaluate without error but resolve to an
                            // empty Reference.
                            if (selection.IsEmpty()) {
                                MessageBox.Show(
                                    this.resourceManager.GetString("CreateTableControl_Warning_ReferenceInvalid"),
                                    this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);

                                return FocusReference();
                            }
                        }
                        else {
                            MessageBox.Show(
                           this.resourceManager.GetString("CreateTableControl_Warning_NotFormula"),
                           this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                           MessageBoxButton.OK,
                           MessageBoxImage.Warning);

                            return FocusReference();
                        }
                    }
                    else {
                        // A missing range reference gets its own message; any other error falls
                        // back to the generic invalid-reference warning.
                        if ((CalcError)refNow.GetError(context) == CalcError.MissingRangeReference) {
                            MessageBox.Show(
                                this.resourceManager.GetString("CreateTableControl_Warning_MissingRangeReference"),
                                this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            return FocusReference();
                        }
                        else {
                            MessageBox.Show(
                                this.resourceManager.GetString("CreateTableControl_Warning_ReferenceInvalid"),
                                this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                            return FocusReference();
                        }
                    }

                    // Any existing table that Query finds within the chosen bounds blocks
                    // creation.
                    var tablesCol = (_spread.Workbook.ActiveSheet.Tables as Tables)!.Query(selection.Row, selection.Column, selection.Row2, selection.Column2);
                    if (tablesCol.Length != 0) {
                        MessageBox.Show(
                            this.resourceManager.GetString("CreateTableControl_Warning_OverlapTable"),
                            this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        return FocusReference();
                    }

                    // An unchecked or indeterminate checkbox maps to No, so header detection is
                    // never left as a guess.
                    var hasHeader = this.ckbHasHeader.IsChecked == true ? YesNoGuess.Yes : YesNoGuess.No;
                    var ws = _spread.Workbook.ActiveSheet as Worksheet;
                    // The new table uses the workbook's default table style.
                    var command = TableActionsCommand.Create(ws!, selection, hasHeader, ws!.Workbook.DefaultTableStyle.Name);
                    command.IsUIAction = true;
                    var result = ws.WorkbookSet.CommandManager.Execute(command, ws.Workbook);
                    // A failed command with no CustomData shows no message, and both outcomes fall
                    // through to return true.
                    if (!result.Success && result.CustomData != null) {
                        MessageBox.Show(
                            result.CustomData.ToString(),
                            this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    // Brings the owner window forward once the table command has run.
                    this._designerDialog!.Owner.Activate();
                    return true;
                }

                // Reached when Evaluate returns null for non-empty text.
                MessageBox.Show(
                    this.resourceManager.GetString("CreateTableControl_Warning_NotFormula"),
                    this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return FocusReference();
            }
            // Reached when the reference box is empty; repeats the FocusReference steps inline.
            MessageBox.Show(
                this.resourceManager.GetString("CreateTableControl_Warning_ReferenceInvalid"),
                this.spreadContextMenuResourceManager.GetString("WarningMessage.MessageTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            fsRefer.Focus();
            this.fsRefer.SelectAll();
            return false;
        }

        /// <summary>
        /// Shared exit for rejected input: refocuses the box, selects its text so the user can
        /// retype it, and returns false.
        /// </summary>
        private bool FocusReference()
        {
            fsRefer.Focus();
            this.fsRefer.SelectAll();
            return false;
        }

        public void OnClosing()
        {
            // Clears the ModifyTable state that OnShown set.
            this._spread.ProcessingAction = ProcessingAction.None;
        }

        public void OnShown()
        {
            fsRefer.Focus();
            this.fsRefer.SelectAll();
            // Marks the spreadsheet as modifying a table while the dialog is open; OnClosing
            // resets it.
            this._spread.ProcessingAction = ProcessingAction.ModifyTable;
        }

        public bool ValidateValue()
        {
            // Always passes, because all reference checks run inside Execute.
            return true;
        }
        #endregion
    }
}
