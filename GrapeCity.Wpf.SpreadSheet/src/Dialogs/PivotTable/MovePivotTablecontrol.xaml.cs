/*
 * Moves the pivot table under the active cell either to a new worksheet or to a location entered
 * in a formula-selection box. AttachToDialogWindow must run before Loaded, because the Loaded
 * handler sets the host window's title. Loaded then records the active sheet, finds the pivot
 * table, prefills its current address and checks the existing-worksheet option. IsValid, reached
 * through ValidateValue, parses and evaluates the location, checks that the table fits and whether
 * data would be overwritten, and may close the window itself; Execute does nothing. OnClosing
 * switches back to the originally active sheet unless the new-worksheet option is checked.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Expression = GrapeCity.CalcEngine.Expression;
using CellReference = GrapeCity.Spreadsheet.CellReference;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    internal partial class MovePivotTableControl : UserControl, IDialogControl
    {
        /// <summary>
        /// The pivot table found at the active cell in InitData; its location and table ranges
        /// drive every check in IsValid.
        /// </summary>
        private IPivotTable _pivotTable;
        /// <summary>
        /// Host window, set in AttachToDialogWindow; it stays null until then, so LoadResources and
        /// the closing paths in IsValid need the control to be attached first.
        /// </summary>
        private ModelessWindow _designerDialog;
        private BelnoRex _spread;
        /// <summary>
        /// Index of the sheet that was active when the dialog loaded, so OnClosing can switch back
        /// to it.
        /// </summary>
        private int _lastActiveSheetIndex;

        public MovePivotTableControl(BelnoRex spread)
        {
            this.InitializeComponent();

            _spread = spread;
            // The location box accepts a reference without a leading '='; IsValid strips one if it
            // is typed anyway.
            txtLocation.StartWithEqualSign = false;
        }

        private void MovePivotTableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadResources();
            // InitData runs before AddEvents, so checking the existing-worksheet option there does
            // not fire RadioButton_CheckedChanged and move the caret during load.
            this.InitData();

            AddEvents();
        }

        private void LoadResources()
        {
            // Strings come from the MovePivotTable resource set; IsValid loads the same set for
            // its messages.
            ResourceManager rm = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.MovePivotTable", typeof(MovePivotTableControl).Assembly);
            _designerDialog.Title = rm.GetString("this.Text");
            this.lblWorksheet.Content = rm.GetString("lblWorksheet.Text");
            this.rdoNewWorksheet.Content = rm.GetString("rdoNewWorksheet.Text");
            this.rdoExistingWorksheet.Content = rm.GetString("rdoExistingWorksheet.Text");
            this.lblLocation.Content = rm.GetString("lblLocation.Text");
        }

        private void AddEvents()
        {
            rdoNewWorksheet.Checked += RadioButton_CheckedChanged;
            rdoExistingWorksheet.Checked += RadioButton_CheckedChanged;
        }

        private void InitData()
        {
            Workbook workbook = (Workbook)_spread.Workbook;
            Worksheet sheet = workbook.ActiveSheet;
            _lastActiveSheetIndex = workbook.ActiveSheetIndex;
            int row, column;
            sheet.View.GetActiveCell(out row, out column);
            // The pivot table is looked up at the active cell, so the dialog expects that cell to
            // lie inside a pivot table.
            _pivotTable = sheet.Cells[row, column].PivotTable;
            WorksheetReference wsReference = _pivotTable.Location;
            // Turns the table's current location into text in the workbook's reference style, so
            // the box starts at the place where the table already is.
            string sDestination = UIHelper.GetAddress(wsReference, false, workbook.FormulaEngine.IsA1Reference);
            txtLocation.Text = sDestination;
            this.rdoExistingWorksheet.IsChecked = true;
        }

        private void RadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The location box is editable only for the existing-worksheet option; when it becomes
            // enabled, the caret goes to the end of the text rather than selecting it.
            this.txtLocation.IsEnabled = rdoExistingWorksheet.IsChecked == true;
            if (this.txtLocation.IsEnabled)
            {
                FocusModelessTextBox(this.txtLocation, false);
            }
        }

        /// <summary>
        /// Focuses the box, then either selects all of its text or places the caret after the last
        /// character through the inner formulaTextBox.
        /// </summary>
        private void FocusModelessTextBox(FormulaSelection modelessTextBox, bool selectAllText = true)
        {
            modelessTextBox.Focus();

            if (selectAllText)
            {
                (modelessTextBox as FormulaSelection).SelectAll();
            }
            else
            {
                (modelessTextBox as FormulaSelection).formulaTextBox.SelectionStart = modelessTextBox.Text.Length;
            }
        }

        /// <summary>
        /// Returns true when the move can proceed. For an existing sheet, destWorksheetReference is
        /// set to the destination's top-left cell; for a new sheet it stays Empty. Failures show a
        /// warning and refocus the box, and a protected workbook or a table that would not fit also
        /// closes the window.
        /// </summary>
        private bool IsValid(out WorksheetReference destWorksheetReference)
        {
            Workbook workbook = (Workbook)_spread.Workbook;
            Worksheet sheet = workbook.ActiveSheet;
            // Whether the text is parsed as A1 follows the calculation engine's reference style,
            // not the workbook flag that InitData uses.
            bool a1Reference = sheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1;

            ResourceManager rm = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.MovePivotTable", typeof(MovePivotTableControl).Assembly);
            Expression expression = null;
            string msg = null;
            string sDestination = null;
            bool valid = false;
            bool closeDialog = false;
            destWorksheetReference = WorksheetReference.Empty;
            if (rdoNewWorksheet.IsChecked == true)
            {
                // Any workbook lock blocks creating a new sheet: the protected-workbook message is
                // shown and the window closes.
                if (workbook.Locks != WorkbookLocks.None)
                {
                    valid = false;
                    msg = rm.GetString("WorkbookIsProtected.Text");
                    closeDialog = true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Default failure message for every existing-worksheet path that leaves valid
                // false without setting its own message.
                msg = rm.GetString("DestinationReferenceNotValid.Text");
                sDestination = txtLocation.Text.Trim();
                if (string.IsNullOrEmpty(sDestination))
                {
                    valid = false;
                }
                else
                {
                    if (sDestination[0] == '=')
                    {
                        sDestination = sDestination.Substring(1);
                    }
                    // Parsed relative to cell (0,0) of the active sheet; text that does not parse
                    // gives a null expression and the default message.
                    expression = sheet.ParseFormula(sDestination, 0, 0, a1Reference, true);
                }
                if (expression == null)
                {
                    valid = false;
                }
                else
                {
                    IValue value;
                    sheet.Evaluate(0, 0, expression, out value, true);
                    // The sheet the evaluated reference points into. A null, hidden or fully
                    // protected sheet, or a value that is empty, an error or not a reference,
                    // leaves valid false with the default message.
                    object referenceSource = value.GetReferenceSource(null);
                    Worksheet destinationSheet = (Worksheet)referenceSource;
                    if (destinationSheet != null && destinationSheet.Visible == SheetVisibility.Visible && destinationSheet.ProtectionMode != ProtectionMode.FullyProtect)
                    {
                        ValueType valueType = value.ValueType;
                        if (valueType == ValueType.Empty || valueType == ValueType.Error)
                        {
                            valid = false;
                        }
                        else if (valueType == ValueType.Reference || valueType == ValueType.MultipleReference)
                        {
                            // GetReference refined the range against the active sheet; it is
                            // refined again against the destination sheet, which may be a
                            // different sheet.
                            Reference destinationReference = GetReference(value);
                            destinationSheet.RefineAccessibleRangeReference(ref destinationReference);

                            // Only the top-left cell of the destination is used. The footprint
                            // takes its height from TableRange1, counting as one row when that is
                            // null, and its width from TableRange2.
                            IRange range1 = _pivotTable.TableRange1;
                            IRange range2 = _pivotTable.TableRange2;

                            var row = destinationReference.Row;
                            var column = destinationReference.Column;
                            // Example: destination row 5, column 2, a TableRange1 of 10 rows and a
                            // TableRange2 of 4 columns give endRow 14 and endColumn 5. On a sheet
                            // with 14 rows, endRow equals RowCount, so the table does not fit and
                            // the window closes.
                            var endRow = row + (range1 == null ? 0 : range1.RowCount - 1);
                            var endColumn = column + range2.ColumnCount - 1;
                            if (endRow >= destinationSheet.RowCount || endColumn >= destinationSheet.ColumnCount)
                            {
                                msg = string.Format(rm.GetString("PivotTable.DoesNotFitOnTheSheet"));
                                valid = false;
                                closeDialog = true;
                            }
                            else
                            {
                                // A move within the same sheet is handled here, before the general
                                // overwrite check.
                                if (_pivotTable.Location.Worksheet == destinationSheet)
                                {
                                    if (_pivotTable.Location.Range.Row == row)
                                    {
                                        // Same top-left cell: there is nothing to move, so the
                                        // window closes and false is returned without a warning.
                                        if (_pivotTable.Location.Range.Column == column)
                                        {
                                            _designerDialog.Close();
                                            return false;
                                        }
                                    }

                                    // TableRange2 is used when TableRange1 is null.
                                    IRange tableRange = _pivotTable.TableRange1;
                                    if (tableRange == null)
                                        tableRange = _pivotTable.TableRange2;
                                    Reference tableReference = new Reference(tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2);
                                    bool isTableRange = tableReference.Contains(row, column);
                                    // The condition reduces to "inside the current table, or the
                                    // target cell is empty". Either way the destination is
                                    // accepted at once, the window closes and the overwrite prompt
                                    // below is skipped, even if other footprint cells hold data.
                                    if (!isTableRange && destinationSheet.IsEmpty(row, column) || isTableRange)
                                    {
                                        destWorksheetReference = new WorksheetReference(destinationSheet, destinationReference.Row, destinationReference.Column);
                                        _designerDialog.Close();
                                        return true;
                                    }
                                }

                                // Any non-empty cell in the footprint triggers a Yes/No prompt
                                // that names the destination sheet. No closes the window and
                                // returns false; Yes falls through to accept the destination.
                                if (!destinationSheet.IsEmpty(row, column, endRow, endColumn))
                                {
                                    msg = string.Format(rm.GetString("DestinationReferenceOverwriteExistedData.Text"), destinationSheet.Name);
                                    if (System.Windows.MessageBox.Show(msg, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                                    {
                                        _designerDialog.Close();
                                        return false; 
                                    }
                                }

                                destWorksheetReference = new WorksheetReference(destinationSheet, destinationReference.Row, destinationReference.Column);
                                valid = true;
                            }
                        }
                    }
                }
            }

            // On failure the box is refocused with its text selected for correction; the window
            // closes only for a protected workbook or a table that does not fit.
            if (!valid)
            {
                System.Windows.MessageBox.Show(msg, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                this.FocusModelessTextBox(txtLocation, true);
                if (closeDialog)
                {
                    _designerDialog.Close();
                }
            }

            
            return valid;
        }

        /// <summary>
        /// Converts the evaluated range into a Reference from its top-left to its bottom-right
        /// cell, refined against the active sheet; IsValid reads only its Row and Column.
        /// </summary>
        private Reference GetReference(IValue value)
        {
            RangeReference autoFilterReference = value.GetReference(null);
            CellReference topLeft = autoFilterReference.TopLeft;
            CellReference bottomRight = autoFilterReference.BottomRight;
            Reference reference = new Reference(topLeft.Row, topLeft.Column, bottomRight.Row, bottomRight.Column);
            ((Worksheet)_spread.Workbook.ActiveSheet).RefineAccessibleRangeReference(ref reference);
            return reference;
        }

        #region IDialogControl members

        /// <summary>
        /// A null dialog leaves the control unattached. Otherwise the host is stored and allowed to
        /// resize with a grip, with 410 by 198 as both its starting and its minimum size.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                dialog.IgnoreActivateSheet = true;
                _designerDialog = ((ModelessWindow)dialog);
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.CanResizeWithGrip;
                dialog.Width = 410;
                dialog.Height = 198;
                dialog.MinWidth = 410;
                dialog.MinHeight = 198;
            }
        }

        /// <summary>
        /// Does no work; the dialog's outcome is decided entirely in ValidateValue.
        /// </summary>
        bool IDialogControl.Execute()
        {
            return true;
        }

        ICommand IDialogControl.Command { get; set; }
        object IDialogControl.Value { get; set; }

        /// <summary>
        /// Delegates to IsValid, which can close the window itself, so a false result may arrive
        /// with the dialog already closed.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            return IsValid(out WorksheetReference worksheetReference);
        }

        /// <summary>
        /// Switches back to the sheet recorded in InitData when it is no longer active, unless the
        /// new-worksheet option is checked; a null IsChecked counts as not checked.
        /// </summary>
        void IDialogControl.OnClosing()
        {
            Workbook workbook = (Workbook)_spread.Workbook;
            bool isNewSheet = rdoNewWorksheet.IsChecked.HasValue && rdoNewWorksheet.IsChecked.Value ? true : false;
            if (!isNewSheet && _lastActiveSheetIndex != workbook.ActiveSheetIndex)
            {
                workbook.Sheets[_lastActiveSheetIndex].Activate();
            }
        }

        void IDialogControl.OnShown()
        {
            // Focus lands in the location box with all of its text selected, ready for typing or
            // for picking a range.
            this.FocusModelessTextBox(txtLocation, true);
        }

        #endregion

    }

    /// <summary>
    /// Modeless host window that also acts as an IFormulaEditor.
    /// </summary>
    internal class MovePivotTableModelessWidow : ModelessWindow, IFormulaEditor
    {
        public MovePivotTableModelessWidow(BelnoRex spreadSheet, bool showApplyButton = false, bool showOkButton = true, bool showCancelButton = true, bool showCloseButton = false) : base(spreadSheet, showApplyButton, showOkButton, showCancelButton, showCloseButton)
        {
        }

        /// <summary>
        /// For a picked table, returns the table's pivot source expression for the given item
        /// specifiers and column span.
        /// </summary>
        Expression IFormulaEditor.GetTableSelectionExpression(GrapeCity.Spreadsheet.Table table, StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId)
        {
            return table.GetPivotTableSourceExpression(itemSpecifiers, fromColumnId, toColumnId);
        }
    }
}
