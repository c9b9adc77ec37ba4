/*
 * Backs the modeless dialog that picks a source table or range and a destination for a new pivot
 * table. When loaded, it fills its labels from resources, attaches the radio button handlers, and
 * then pre-fills the boxes from the active sheet's selection, tables and neighbouring non-empty
 * cells. Execute runs ValidateValue, which checks both boxes and rewrites them into command-ready
 * text, then closes the dialog and runs the create command. AttachToDialogWindow must run before
 * loading, because LoadResources sets the title through _designerDialog. OnClosing switches back
 * to the sheet that was active at load.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.Localization;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.Controls;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using System;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Constants = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Expression = GrapeCity.CalcEngine.Expression;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    internal partial class PivotTableCreationControl : UserControl, IDialogControl
    {
        private BelnoRex _spread;
        private ModelessWindow _designerDialog;
        /// <summary>
        /// Active sheet index recorded by InitData, so OnClosing can switch back if the active
        /// sheet changed while the dialog was open.
        /// </summary>
        private int _lastActiveSheetIndex;

        public PivotTableCreationControl(BelnoRex spread)
        {
            InitializeComponent();

            _spread = spread;
            // Both boxes hold reference text without a leading '=' and may hold structured table
            // references; ValidateValue still strips a leading '=' if the user types one.
            txtTableOrRange.StartWithEqualSign = txtLocation.StartWithEqualSign = false;
            txtTableOrRange.IncludeStructureObjectReference = txtLocation.IncludeStructureObjectReference = true;
        }

        /// <summary>
        /// Handlers are attached before InitData sets IsChecked, so the Checked handler runs for
        /// the initial choice and sets whether txtLocation is enabled.
        /// </summary>
        private void PivotTableCreate_Loaded(object sender, RoutedEventArgs e)
        {
            LoadResources();
            AddEvents();
            InitData();
        }

        private void LoadResources()
        {
            ResourceManager res = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableCreationControl", typeof(PivotTableCreationControl).Assembly);
            _designerDialog.Title = res.GetString("this.Text");
            lblSelectTableOrRange.Content = res.GetString("lblSelectTableOrRange.Text");
            lblTableOrRange.Content = res.GetString("lblTableOrRange.Text");
            lblChoosePlace.Content = res.GetString("lblChoosePlace.Text");
            rdoNewWorksheet.Content = res.GetString("rdoNewWorksheet.Text");
            rdoExistingWorksheet.Content = res.GetString("rdoExistingWorksheet.Text");
            lblLocation.Content = res.GetString("lblLocation.Text");
        }

        private void InitData()
        {
            txtTableOrRange.IncludeReferenceSource = true;
            Workbook workbook = (Workbook)_spread.Workbook;
            Worksheet sheet = workbook.ActiveSheet;
            _lastActiveSheetIndex = workbook.ActiveSheetIndex;
            Reference sourceReference = Reference.Empty;
            ITable activeTable = null;
            // With no selection, the active cell is the source if it lies inside the sheet,
            // together with any table that contains it.
            int selCount = sheet.View.SelectionCount;
            if (selCount == 0)
            {
                sheet.View.GetActiveCell(out int activeRow, out int activeColumn);
                if (activeRow >= 0 && activeRow < sheet.RowCount && activeColumn >= 0 && activeColumn < sheet.ColumnCount)
                {
                    sourceReference = new Reference(activeRow, activeColumn);
                    activeTable = sheet.Tables.Find(activeRow, activeColumn);
                }
            }
            else
            {
                // Selections are scanned in order, and the scan stops at the first one that
                // overlaps exactly one table, or several tables of which one is Active. If no
                // table is found, sourceReference is left as the last selection scanned.
                for (int index = 0; index < selCount; index++)
                {
                    sourceReference = sheet.View.GetSelection(index);
                    ITable[] tables = sheet.Tables.Query(sourceReference, true);
                    int count = tables.Length;
                    if (count > 0)
                    {
                        if (count == 1)
                        {
                            activeTable = tables[0];
                            break;
                        }

                        for (int tableIndex = 0; tableIndex < count; tableIndex++)
                        {
                            if (tables[tableIndex].Active)
                            {
                                activeTable = tables[tableIndex];
                                break;
                            }
                        }

                        if (activeTable != null)
                        {
                            break;
                        }
                    }
                }
            }

            // A workbook with protected structure cannot take a new sheet, so the new-worksheet
            // option is disabled and the existing-sheet option is chosen instead.
            rdoNewWorksheet.IsEnabled = !workbook.ProtectStructure;
            // A found table wins: its name becomes the source, and no range guessing is done.
            if (activeTable != null)
            {
                txtTableOrRange.Text = activeTable.Name;

                if (rdoNewWorksheet.IsEnabled)
                {
                    rdoNewWorksheet.IsChecked = true;
                }
                else
                {
                    rdoExistingWorksheet.IsChecked = true;
                }

                return;
            }

            // A one-cell source grows to the block of non-empty cells around it, unless
            // IsPivotTableAvailable returns true for that block, in which case it stays one cell.
            if (sourceReference.IsOneCell())
            {
                sheet.RefineAccessibleRangeReference(ref sourceReference);

                var bestRef = sheet.SelectNeighborNonEmptyCells(sourceReference.Row, sourceReference.Column, false);
                if (!PivotTableHelper.IsPivotTableAvailable(sheet, bestRef.Row, bestRef.Column, bestRef.Row2, bestRef.Column2))
                {
                    sourceReference = bestRef;
                }
            }

            // A negative Column becomes a whole-row span from 0 to ColumnCount. A negative row is
            // clamped only in the local used for the column search, not in sourceReference.
            var row = sourceReference.Row;
            var col2 = sourceReference.Column2;
            if (row < 0) row = 0;
            if (sourceReference.Column < 0)
            {
                sourceReference.Column = 0;
                col2 = sourceReference.Column2 = sheet.ColumnCount;
            }

            bool isPutOnNewWorksheet = false;
            var activeCell = sheet.ActiveCell;
            var activeCellRow = activeCell.Row;
            var activeCellCol = activeCell.Column;
            // When the active cell holds data, the right edge is pulled back to the last non-empty
            // column found before col2 + 1 in that row.
            if (!sheet.IsEmpty(activeCellRow, activeCellCol))
            {
                sourceReference.Column2 = sheet.PreviousNonEmptyColumnInRow(row, col2 + 1, false, false, true);
            }
            else
            {
                // When the active cell is empty, the checked range is its right neighbour and the
                // cell below that. If either holds data and a new sheet is allowed, both boxes
                // stay blank and new worksheet is chosen.
                if (!sheet.IsEmpty(activeCellRow, activeCellCol + 1, activeCellRow + 1, activeCellCol + 1) && rdoNewWorksheet.IsEnabled)
                {
                    rdoNewWorksheet.IsChecked = true;
                    return;
                }

                isPutOnNewWorksheet = true;
            }

            // If a merged region is found within the range, the range is replaced by the reference
            // FindMergedCell returns.
            var modeRng = sheet.Cells[sourceReference.Row, sourceReference.Column, sourceReference.Row2, sourceReference.Column2];
            if ((_spread.Workbook.ActiveSheet as Worksheet).LayoutManager.FindMergedCell(modeRng.Row, modeRng.Column, modeRng.Row2, modeRng.Column2, out Reference reference))
            {
                modeRng = _spread.Workbook.ActiveSheet.Cells[reference.Row, reference.Column, reference.Row2, reference.Column2];
            }

            string referenceAddress = null;
            if (modeRng != null)
            {
                // The address is written in the engine's current reference style and prefixed with
                // the sheet's reference source and '!'. The builder comes from a shared cache and
                // goes back through GetStringAndRelease.
                referenceAddress = modeRng.Address(true, true, _spread.Workbook.WorkbookSet.CalculationEngine.ReferenceStyle, false, new GrapeCity.CalcEngine.CellReference(0, 0), true);
                StringBuilder sb = StringBuilderCache.Acquire(16);
                FormulaEngine.UnparseReferenceSource(sheet, sb);
                sb.Append('!');
                sb.Append(referenceAddress);
                referenceAddress = StringBuilderCache.GetStringAndRelease(sb);
            }

            // If the active cell was empty, the address becomes the destination on the existing
            // sheet and the source box stays empty; otherwise it becomes the source.
            if (isPutOnNewWorksheet)
            {
                rdoExistingWorksheet.IsChecked = true;
                txtLocation.Text = referenceAddress;
            }
            else
            {
                txtTableOrRange.Text = referenceAddress;
                if (rdoNewWorksheet.IsEnabled)
                {
                    rdoNewWorksheet.IsChecked = true;
                }
                else
                {
                    rdoExistingWorksheet.IsChecked = true;
                }
            }
        }

        private void AddEvents()
        {
            rdoNewWorksheet.Checked += new RoutedEventHandler(RadioButton_CheckedChanged);
            rdoExistingWorksheet.Checked += new RoutedEventHandler(RadioButton_CheckedChanged);
        }

        private void RadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The assignment both enables the location box and serves as the test, so the box is
            // editable only while existing worksheet is checked, and it then gets focus with its
            // text selected.
            if (txtLocation.IsEnabled = (rdoExistingWorksheet.IsChecked ?? false))
            {
                ForcusModelessTextBox(txtLocation);
            }
        }

        private void ForcusModelessTextBox(FormulaSelection modelessTextBox, bool selectAllText = true)
        {
            modelessTextBox.Focus();
            if (selectAllText)
            {
                modelessTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Builds a Reference from the evaluated value's top-left and bottom-right corners and
        /// limits it to the active sheet's accessible range. The caller for the destination limits
        /// it again against the referenced sheet.
        /// </summary>
        private Reference GetReference(IValue value)
        {
            var reference = value.GetReference(null, 0);
            var topLeft = reference.TopLeft;
            var bottomRight = reference.BottomRight;
            var expRef = new Reference(topLeft.Row, topLeft.Column, bottomRight.Row, bottomRight.Column);
            (_spread.Workbook.ActiveSheet as Worksheet).RefineAccessibleRangeReference(ref expRef);
            return expRef;
        }

        ICommand IDialogControl.Command { get; set; }

        object IDialogControl.Value { get; set; }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // The dialog must be a ModelessWindow, or the cast throws. Its size is fixed at 460 by
            // 268 and kept as the minimum, with a resize grip.
            if (dialog is not null)
            {
                dialog.IgnoreActivateSheet = true;

                _designerDialog = (ModelessWindow)dialog;
                dialog.SizeToContent = SizeToContent.Manual;
                dialog.ResizeMode = ResizeMode.CanResizeWithGrip;
                dialog.Width = 460;
                dialog.Height = 268;
                dialog.MinWidth = 460;
                dialog.MinHeight = 268;
            }
        }

        bool IDialogControl.Execute()
        {
            // ValidateValue may rewrite srcReference to a table name or re-unparsed text and fills
            // destReference; destReference stays null when new worksheet is chosen.
            string srcReference = txtTableOrRange.Text.Trim();
            string destReference = null;
            if (!ValidateValue(ref srcReference, ref destReference))
            {
                return false;
            }

            var workbook = _spread.Workbook;
            var sheet = (Worksheet)workbook.ActiveSheet;
            var cmd = PivotTableCommand.CreatePivotTable(workbook, srcReference, destReference);
            // The dialog is closed before the command runs, and the result is the command's
            // Success.
            _designerDialog.Close();
            return _spread._spreadCommandManager.Execute(cmd).Success;
        }

        /// <summary>
        /// Returns false after showing a message and refocusing the faulty box, and in some
        /// destination cases closes the dialog. On true, both strings hold the normalized text.
        /// </summary>
        private bool ValidateValue(ref string srcReference, ref string destReference)
        {
            var workbook = (Workbook)_spread.Workbook;
            var sheet = (Worksheet)workbook.ActiveSheet;
            bool isA1Style = sheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1;
            ResourceManager res = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotTableCreationControl", typeof(PivotTableCreationControl).Assembly);
            string msg = res.GetString("SourceReferenceNotValid.Text");
            bool valid = true;
            Expression expression = null;
            // Source rules: empty is invalid, a leading '=' is stripped, and a table name is
            // accepted as typed. Anything else is parsed and evaluated at cell (0,0) and must
            // yield a range or an external area.
            if (string.IsNullOrEmpty(srcReference))
            {
                valid = false;
            }
            else
            {
                if (srcReference[0] == '=')
                {
                    srcReference = srcReference.Substring(1);
                }

                ITable table = sheet.Tables[srcReference];
                if (table == null)
                {
                    expression = sheet.ParseFormula(srcReference, 0, 0, isA1Style, true);
                    if (expression == null)
                    {
                        valid = false;
                    }
                    else
                    {
                        sheet.Evaluate(0, 0, expression, out IValue value, true);
                        if (value.ValueType is ValueType.RangeReference || value.ValueType is ValueType.ExternalArea)
                        {
                            Reference reference = GetReference(value);
                            // A single row cannot hold both a header and data, so it gets its own
                            // message.
                            if (reference.RowCount == 1)
                            {
                                msg = res.GetString("SourceReferenceRequire2Rows.Text");
                                valid = false;
                            }
                            else
                            {
                                Worksheet refSheet = (Worksheet)value.GetReferenceSource(null);
                                refSheet.RefineAccessibleRangeReference(ref reference);
                                var tables = refSheet.Tables.Query(reference, true);
                                ITable[] instSheetTables = tables;
                                // A range that matches the one overlapping table's left and right
                                // columns and bottom row, and starts at its header row or first
                                // data row, is replaced by the table name. For example, with a
                                // table at A1:C10 and its header in row 1, both A1:C10 and A2:C10
                                // become the table name.
                                if (instSheetTables.Length == 1)
                                {
                                    ITable firstTable = instSheetTables[0];
                                    var tableRange = firstTable.Range;
                                    int tableRow = tableRange.Row;
                                    int tableColumn = tableRange.Column;
                                    int tableRow2 = tableRange.Row2;
                                    int tableColumn2 = tableRange.Column2;
                                    if (reference.Column == tableColumn && reference.Row2 == tableRow2 && reference.Column2 == tableColumn2)
                                    {
                                        if (reference.Row == tableRow || reference.Row == firstTable.DataBodyRange.Row)
                                        {
                                            srcReference = firstTable.Name;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            valid = false;
                        }
                    }
                }
            }

            if (!valid)
            {
                MessageBox.Show(msg, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                ForcusModelessTextBox(txtTableOrRange);
                return false;
            }

            // In R1C1 style the parsed source is unparsed back to text; an accepted table name has
            // no expression and is kept as it is.
            if (!isA1Style && expression != null)
            {
                srcReference = sheet.UnparseFormula(expression, 0, 0, true);
            }

            expression = null;
            // The destination is checked only for the existing-worksheet option, and reuses the
            // same '=' stripping and parse-and-evaluate steps.
            if (rdoExistingWorksheet.IsChecked.HasValue && rdoExistingWorksheet.IsChecked.Value)
            {
                msg = res.GetString("DestinationReferenceNotValid.Text");
                destReference = txtLocation.Text.Trim();
                bool isDesignerDlgClosed = false;
                if (string.IsNullOrEmpty(destReference))
                {
                    valid = false;
                }
                else
                {
                    if (destReference[0] == '=')
                    {
                        destReference = destReference.Substring(1);
                    }

                    expression = sheet.ParseFormula(destReference, 0, 0, isA1Style, true);
                    if (expression == null)
                    {
                        valid = false;
                    }
                    else
                    {
                        sheet.Evaluate(0, 0, expression, out IValue value, true);
                        Worksheet refSheet = (Worksheet)value.GetReferenceSource(null);
                        // A referenced sheet whose ProtectionMode is not AllowAllEditableRange is
                        // rejected with the localized cell-locked message.
                        if (refSheet is not null && refSheet.ProtectionMode != ProtectionMode.AllowAllEditableRange)
                        {
                            msg = Localizer.Exceptions.GetLocalizedText("Worksheet.CellLocked");
                            valid = false;
                        }
                        else
                        {
                            if (value.ValueType is ValueType.RangeReference || value.ValueType is ValueType.ExternalArea)
                            {
                                Reference reference = GetReference(value);
                                refSheet.RefineAccessibleRangeReference(ref reference);
                                // The destination is treated as the top-left of a fixed 18-row by
                                // 3-column area; for example, C5 spans C5:E22. If that area passes
                                // the sheet's edge, the method returns false without a message.
                                int row = reference.Row;
                                int col = reference.Column;
                                int row2 = row + 18 - 1;
                                int col2 = col + 3 - 1;
                                if (row2 >= refSheet.RowCount || col2 >= refSheet.ColumnCount)
                                {
                                    return false;
                                }

                                var tables = refSheet.Tables.Query(new Reference(row, col, row2, col2), true);
                                // An overlapping table is an error that also closes the dialog.
                                // Existing data asks Yes/No: No closes the dialog and fails, and
                                // Yes keeps the destination.
                                if (tables.Length > 0)
                                {
                                    msg = string.Format(res.GetString("DestinationReferenceExistTable.Text"), refSheet.Name, tables[0].Name);
                                    valid = false;
                                    isDesignerDlgClosed = true;
                                }
                                else if (!refSheet.IsEmpty(row, col, row2, col2))
                                {
                                    msg = string.Format(res.GetString("DestinationReferenceOverwriteExistedData.Text"), refSheet.Name);
                                    if (MessageBox.Show(msg, Constants.DefaultDialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                                    {
                                        _designerDialog.Close();
                                        return false;
                                    }
                                }
                            }
                            else if (value.ValueType is ValueType.MultipleArea)
                            {
                                msg = res.GetString("DestinationReferenceNonAdjacentCells.Text");
                                valid = false;
                            }
                            else
                            {
                                valid = false;
                            }
                        }
                    }
                }

                if (!valid)
                {
                    MessageBox.Show(msg, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    ForcusModelessTextBox(txtLocation);
                    // isDesignerDlgClosed is set only by the table-overlap case, so only that
                    // warning also closes the dialog.
                    if (isDesignerDlgClosed)
                    {
                        _designerDialog.Close();
                    }
                    return false;
                }

                if (!isA1Style && expression != null)
                {
                    destReference = sheet.UnparseFormula(expression, 0, 0, true);
                }
            }

            // Last check on the final source text; the helper supplies its own message.
            bool contained = PivotTableHelper.CanCreatePivotCacheSource(workbook, srcReference, out string validateMessage);
            if (!contained)
            {
                MessageBox.Show(validateMessage, Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                ForcusModelessTextBox(txtTableOrRange);
                return false;
            }

            return true;
        }

        void IDialogControl.OnClosing()
        {
            var workbook = (Workbook)_spread.Workbook;
            // Any state other than new worksheet checked counts as existing, including a null
            // IsChecked.
            bool isOnExistingSheet = !rdoNewWorksheet.IsChecked.HasValue || !rdoNewWorksheet.IsChecked.Value;
            if (isOnExistingSheet && _lastActiveSheetIndex != workbook.ActiveSheetIndex)
            {
                workbook.Sheets[_lastActiveSheetIndex].Activate();
            }
        }

        public void OnShown()
        {
            ForcusModelessTextBox(txtTableOrRange);
        }

        /// <summary>
        /// Runs the same checks, with their messages and possible dialog closing, on fresh copies;
        /// the normalized strings are discarded.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            string srcReference = txtTableOrRange.Text.Trim();
            string destReference = null;
            return ValidateValue(ref srcReference, ref destReference);
        }
    }
}
