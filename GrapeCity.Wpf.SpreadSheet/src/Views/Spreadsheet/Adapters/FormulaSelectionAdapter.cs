/*
 * Turns mouse cell selection on the spreadsheet into range references that are typed into the
 * formula being edited. The base adapter drives three hooks. OnAfterStartCellSelecting runs on
 * press and ProcessContinueCellSelecting runs while dragging; both feed
 * ContinueFormulaCellChoosing. ProcessStopCellSelecting ends the gesture.
 * ContinueFormulaCellChoosing orders and normalizes the range, turns it into a reference item, and
 * hands it to the formula editor connector. It also keeps Spread.FormulaChoosingRanges in step
 * with that item. The isMouseDragChoosing flag links the calls: once it is set, later calls
 * replace the last inserted reference instead of adding a new one.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class FormulaSelectionAdapter : SelectionAdapterBase
    {
        /// <summary>
        /// False at the start of each gesture. ContinueFormulaCellChoosing sets it true at its end,
        /// and a Shift-click on an appending parameter sets it early. While it is true, Input
        /// replaces the reference and the last entry of FormulaChoosingRanges is swapped out.
        /// </summary>
        private bool isMouseDragChoosing=false;

        /// <summary>
        /// Passed unchanged as the modeless argument of every Input call below.
        /// </summary>
        internal bool _isModelessMode = false;

        public FormulaSelectionAdapter(BelnoRex spread)
            : base(spread)
        {
        }

        /// <summary>
        /// Yields null when _spread is null, because of the null-conditional access.
        /// </summary>
        internal FormulaSelectionFeature FormulaSelectionFeature
        {
            get
            {
                return this._spread?.FormulaSelectionFeauture;
            }
        }

        /// <summary>
        /// Ends range choosing and clears the drag flag so the next press starts a fresh reference.
        /// If editing is still going on in the viewport's main sheet, that sheet is the working
        /// sheet and panes are not frozen, the active pane is set back to the pane that holds the
        /// editor.
        /// </summary>
        protected override void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
        {
            FormulaEditorConnector.StopChoosingRangeReference();
            isMouseDragChoosing = false;

            var viewport = this.Viewport;
            var spread = _spread;
            if (spread.IsEditing)
            {
                var currentWorksheet = viewport.GetMajorWorksheet();
                if (currentWorksheet == spread.WorkingWorksheet && !currentWorksheet.View.FreezePanes)
                    currentWorksheet.LayoutManager.SetActivePane(spread.EditingPaneRow, spread.EditingPaneColumn);
            }
        }

        /// <summary>
        /// The start and current cells are copied into locals because AdjustSelectionRange takes
        /// them by ref. The base fields _startCellSelectingRow and _startCellSelectingColumn
        /// therefore keep the original anchor for later drag steps.
        /// </summary>
        protected override void ProcessContinueCellSelecting(int modelRow, int modelColumn, int originalModelRow, int originalModelColumn, MousePositionOnCellPart mousePositionOnCell)
        {
            int startCellSelectingRow = _startCellSelectingRow, startCellSelectingColumn = _startCellSelectingColumn;
            int currentRow = modelRow, currentColumn = modelColumn;
            AdjustSelectionRange(Worksheet, ref startCellSelectingRow, ref startCellSelectingColumn, ref currentRow, ref currentColumn, false, 1);
            // An adjusted row of 2147483646 is mapped to a real row: the last row when new rows go
            // after the data, otherwise row 0.
            if (currentRow == 2147483646)
            {
                if (Worksheet.DataManager.NewRowPosition == NewRowPosition.AfterData)
                {
                    currentRow = Worksheet.RowCount - 1;
                }
                else
                {
                    currentRow = 0;
                }
            }

            ContinueFormulaCellChoosing(startCellSelectingRow, startCellSelectingColumn, currentRow, currentColumn, originalModelRow, originalModelColumn, false);
        }

        /// <summary>
        /// Runs on mouse press. It resets the drag flag and _suspendStopAppendingMode before
        /// deciding whether this press extends an existing reference.
        /// </summary>
        protected override void OnAfterStartCellSelecting(ConsumerInfo info)
        {
            FormulaEditorConnector.StartChoosingRangeReference();
            isMouseDragChoosing = false;
            this.FormulaEditorConnector._suspendStopAppendingMode = false;
            // Returns right after range choosing was started, without inserting any reference.
            if (info.CurrentRow == 2147483646)
            {
                return;
            }
            // Shift without Ctrl extends the parameter being appended. The anchor moves to the
            // stored RowMain/ColumnMain, and setting the drag flag makes the coming call replace
            // that parameter's reference instead of inserting a new one.
            if (!_isCtrlPress && _isShiftPress)
            {
                RangeReference prevChoosingRange = RangeReference.Empty;
                var param = FormulaEditorConnector._appendingParamInfo;
                int row = param.RowMain, column = param.ColumnMain;
                if ((row != -1 || column != -1) && param.IsAppending)
                {
                    isMouseDragChoosing = true;

                    _startCellSelectingRow = param.RowMain;
                    _startCellSelectingColumn = param.ColumnMain;

                    FormulaEditorConnector.StopChoosingRangeReference();
                }
            }
            else
            {
                // Any other key combination clears the appending clear location (-1).
                FormulaEditorConnector._appendingParamInfo.AppendingClearLocation = -1;
            }

            var spread = _spread;
            var layoutData = spread.LayoutData;
            var modelInLayout = layoutData.GetRowLayoutModel(ViewportType.Cell);
            // Original hit positions are layout indexes. Only non-negative ones are mapped to
            // model indexes; -1 values for headers or whole rows/columns pass through unchanged.
            var originalRow = info.OriginalRow;
            if (originalRow >= 0)
                originalRow = modelInLayout.GetModelIndex(originalRow);
            var modelInLayout2 = layoutData.GetColumnLayoutModel(ViewportType.Cell);
            var originalColumn = info.OriginalColumn;
            if (originalColumn >= 0)
                originalColumn = modelInLayout2.GetModelIndex(originalColumn);
            var startCellSelectingRow = _startCellSelectingRow;
            int currentRow = _lastHitRow;
            var startCellSelectingColumn = _startCellSelectingColumn;
            var currentColumn = _lastHitColumn;
            AdjustSelectionRange(this.Worksheet, ref startCellSelectingRow, ref startCellSelectingColumn, ref currentRow, ref currentColumn, true, info.ClickCount);

            // In row mode every column value becomes -1, giving whole-row references; column mode
            // does the same with rows. A press with no row (or column) hit inserts nothing.
            if (_selectionMode == SelectionAdapterMode.Row)
            {
                currentColumn = startCellSelectingColumn = originalColumn = -1;
                if (startCellSelectingRow == -1)
                    return;
            }
            else if (_selectionMode == SelectionAdapterMode.Column)
            {
                currentRow = startCellSelectingRow = originalRow = -1;
                if (startCellSelectingColumn == -1)
                    return;
            }

            // The last argument is true unless Shift is held. In the drag branch of
            // ContinueFormulaCellChoosing, Input gets its negation.
            ContinueFormulaCellChoosing(startCellSelectingRow, startCellSelectingColumn, currentRow, currentColumn, originalRow, originalColumn, !_isShiftPress);
        }

        /// <summary>
        /// Builds a reference for the range from (startCellSelectingRow, startCellSelectingCol) to
        /// (row, column) and sends it to the editor. The original start values are kept separately
        /// from the normalized copies because they are stored later as the appending anchor.
        /// </summary>
        internal void ContinueFormulaCellChoosing(int startCellSelectingRow, int startCellSelectingCol, int row, int column, int originalRow, int originalColumn, bool startCellSelecting)
        {
            var spread = _spread;
            var activeSheet = spread.ActiveSheet;

            
            RangeReference choosingRange = RangeReference.Empty;

            if (_selectionMode == SelectionAdapterMode.Row)
            {
                startCellSelectingCol = column = originalColumn = -1;
                if (row == -1)
                    return;
            }
            else if (_selectionMode == SelectionAdapterMode.Column)
            {
                startCellSelectingRow = row = originalRow = -1;
                if (column == -1)
                    return;
            }

            int startCellSelectingRow1 = startCellSelectingRow, startCellSelectingColumn1 = startCellSelectingCol, row1 = row, column1 = column;
            bool asRelative = spread.FormulaSelectionFeauture.FormulaEditorConnector.Editor.FormulaAsRelative;
            // not response when is new row cell
            if (startCellSelectingRow1 == 2147483646)
                return;

            // Make sure it is in range
            if (row1 < 0)
            {
                // A negative end row turns the start row into -1 as well, so the range covers
                // whole columns; negative columns work the same way for rows.
                startCellSelectingRow1 = -1;
                row1 = -1;
            }
            if (column1 < 0)
            {
                startCellSelectingColumn1 = -1;
                column1 = -1;
            }
            
            // Swaps so start is not after end. For example, start (5,3) and end (2,1) become start
            // (2,1) and end (5,3).
            if (startCellSelectingColumn1 > column1)
            {
                var t = startCellSelectingColumn1;
                startCellSelectingColumn1 = column1;
                column1 = t;
            }
            if (startCellSelectingRow1 > row1)
            {
                var t = startCellSelectingRow1;
                startCellSelectingRow1 = row1;
                row1 = t;
            }

            // Refine range
            if (row1 >= 0 && column1 >= 0 && startCellSelectingRow1 >= 0 && startCellSelectingColumn1 >= 0)
            {
                Reference mergedRange;
                if (activeSheet.LayoutManager.FindMergedCell(startCellSelectingRow1, startCellSelectingColumn1, row1, column1, out mergedRange))
                {
                    startCellSelectingRow1 = mergedRange.Row;
                    startCellSelectingColumn1 = mergedRange.Column;
                    row1 = mergedRange.Row2;
                    column1 = mergedRange.Column2;

                    Reference mergedRange1;
                    if (activeSheet.LayoutManager.FindMergedCell(startCellSelectingRow1, startCellSelectingColumn1, out mergedRange1) && mergedRange1.Equals(mergedRange))
                    {
                        startCellSelectingRow1 = row1 = mergedRange1.Row;
                        startCellSelectingColumn1 = column1 = mergedRange1.Column;
                    }
                }
            }
            else
            {
                // Ranges with a whole-row or whole-column side are refined by the base class using
                // the original hit position.
                SelectionAdapterBase.RefineContinueCellSelecting(spread, activeSheet, originalRow, originalColumn, ref startCellSelectingRow1, ref startCellSelectingColumn1, ref row1, ref column1);
            }

            // With no start row, a range that also has no end column becomes whole rows from 0 to
            // row1 (or to the last row). Otherwise it becomes whole columns, where -1 bounds
            // default to 0 and ColumnCount-1. If both counts are zero, the range stays Empty. Each
            // form is relative on its own axis only when FormulaAsRelative is set; otherwise it is
            // absolute.
            if (startCellSelectingRow1 == -1)
            {
                if (column1 == -1 && activeSheet.RowCount > 0)
                {
                    choosingRange = new RangeReference(0, -1, asRelative ? CellRelation.Row : CellRelation.None, row1 == -1 ? activeSheet.RowCount - 1 : row1, -1, asRelative ? CellRelation.Row : CellRelation.None);
                }
                else if (activeSheet.ColumnCount > 0)
                {
                    choosingRange = new RangeReference(-1, startCellSelectingColumn1 == -1 ? 0 : startCellSelectingColumn1, asRelative ? CellRelation.Column : CellRelation.None, -1, column1 == -1 ? activeSheet.ColumnCount - 1 : column1, asRelative ? CellRelation.Column : CellRelation.None);
                }
            }
            else if (startCellSelectingColumn1 == -1)
            {
                choosingRange = new RangeReference(startCellSelectingRow1, -1, asRelative ? CellRelation.Row : CellRelation.None, row1, -1, asRelative ? CellRelation.Row : CellRelation.None);
            }
            else
            {
                choosingRange = new RangeReference(startCellSelectingRow1, startCellSelectingColumn1, asRelative ? CellRelation.Both : CellRelation.None, row1, column1, asRelative ? CellRelation.Both : CellRelation.None);
            }

            // Finds the active cell of the sheet being edited, which is the base cell for the
            // formula text. On the new row, the row is RowCount or -1 according to NewRowPosition,
            // and the column comes from the stored new-row anchor.
            Worksheet currentSheet = spread.WorkingWorksheet ?? activeSheet;
            int currentRow, currentColumn;
            if (currentSheet == spread.ActiveSheet)
            {
                if (spread.IsNewRowSelected)
                {
                    currentRow = currentSheet.DataManager.NewRowPosition == NewRowPosition.AfterData ? currentSheet.RowCount : -1;
                    currentColumn = spread._newRowAnchorColumn;
                }
                else
                {
                    currentSheet.View.GetActiveCell(out currentRow, out currentColumn);
                }
            }
            else
            {
                var currentUIData = WorksheetUIData.Get(spread, currentSheet, true);
                if (currentUIData.IsNewRowSelected)
                {
                    currentRow = currentSheet.DataManager.NewRowPosition == NewRowPosition.AfterData ? currentSheet.RowCount : -1;
                    currentColumn = currentUIData.NewRowAnchorColumn;
                }
                else
                {
                    currentSheet.View.GetActiveCell(out currentRow, out currentColumn);
                }
            }

            IReferenceSource referenceSource;
            // A null source means no sheet is passed to formula building. That happens only when
            // reference sources are off and the range lies on the sheet being edited.
            if (FormulaEditorConnector.IncludeReferenceSource)
            {
                referenceSource = activeSheet;
            }
            else
            {
                referenceSource = (activeSheet ==spread.WorkingWorksheet ? null : activeSheet);
            }

            // Appending means Ctrl without Shift. Otherwise, when an appending parameter is active
            // and no source is known yet, the source and start offset come from the selection
            // items.
            bool isAppending = _isCtrlPress && !_isShiftPress;
            if (!isAppending && FormulaEditorConnector._appendingParamInfo.IsAppending)
            {
                var formulaSelectionItems = FormulaSelectionFeature.FormulaSelectionItems;
                if (referenceSource == null && formulaSelectionItems != null && formulaSelectionItems.Count > 0)
                {
                    int source = -1;
                    // The loop runs from the end and never breaks. Each match overwrites the
                    // earlier one, so the lowest-index matching item wins.
                    for (int i = formulaSelectionItems.Count - 1; i >= 0; i--)
                    {
                        var item = formulaSelectionItems[i];
                        if (FormulaEditorConnector.IsAppendingParam(item, false) && item.StartSource != null)
                        {
                            referenceSource = item.StartSource;
                            source = item.Offset;
                        }
                    }
                    if (source != -1)
                        FormulaEditorConnector._appendingParamInfo.AppendingStartLocation = source;
                }
            }

            // After this step referenceSource is either null or the active sheet.
            if (referenceSource != null &&  referenceSource != spread.ActiveSheet)
            {
                referenceSource = spread.ActiveSheet;
            }

            // RefineSelectingRange may change choosingRange in place; its return value is the
            // range used to build the text.
            var adjustRange = FormulaEditorConnector.RefineSelectingRange(activeSheet, ref choosingRange);

            FormulaSelectionItem selectionItem = null;

            // anchor reference
            selectionItem = FormulaEditorConnector.ChangeRangeReferenceToAnchorReference(ref choosingRange,CellRelation.Both);

            // Item kinds are tried in order: an anchor reference, then a table structured
            // reference, then plain formula text. The table lookup uses the range's top-left cell,
            // with -1 taken as 0, so whole rows or columns find a table at row or column 0.
            if (selectionItem == null && FormulaEditorConnector.IncludeStructureObjectReference)
            {
                int row2 = choosingRange.Row == -1 ? 0 : choosingRange.Row;
                int column2 = choosingRange.Column == -1 ? 0 : choosingRange.Column;

                var table = activeSheet.Tables.Find(row2, column2);
                if (table != null)
                    selectionItem = FormulaEditorConnector.GetTableFormulaSelectionItem(adjustRange, spread, activeSheet, table, currentRow, currentColumn,spread.IsModelessSelecting);
            }

            if (selectionItem == null)
            {
                string formula = spread.FormulaSelectionFeauture.ParseRangeToFormula(adjustRange, referenceSource, null, currentRow, currentColumn);
                // The item's sheet is null when the range is on the sheet being edited.
                selectionItem = new FormulaSelectionItem(activeSheet == spread.WorkingWorksheet ? null : activeSheet, null, adjustRange, formula);
            }

            List<Reference> formulaChoosingRanges = FormulaSelectionFeature.Spread.FormulaChoosingRanges;
            // A new, non-drag reference clears the highlighted ranges unless Ctrl-appending, then
            // adds its range and inserts the text, appending when isAppending. A drag step
            // replaces the last inserted reference and the last highlighted range instead.
            if (!isMouseDragChoosing)
            {
                if (!isAppending)
                {
                    formulaChoosingRanges.Clear();
                }
                formulaChoosingRanges.Add(selectionItem.Range);
                FormulaEditorConnector.Input(selectionItem, isAppending, true, _isModelessMode);
            }
            else
            {
                FormulaEditorConnector.Input(selectionItem, false, !startCellSelecting, _isModelessMode,true);

                if (formulaChoosingRanges.Count > 0)
                {
                    formulaChoosingRanges.RemoveAt(formulaChoosingRanges.Count - 1);
                }
                formulaChoosingRanges.Add(selectionItem.Range);
            }

            if (!isMouseDragChoosing)
            {
                LayoutModel row1LayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                LayoutModel col1LayoutMode = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                // Stores the anchor that a later Shift-click reads. An unselected axis (-1) falls
                // back to the first model index in the layout, or to the last row or column when
                // the layout is empty.
                FormulaEditorConnector._appendingParamInfo.RowMain = (startCellSelectingRow == -1 ? (row1LayoutModel.Count == 0 ? activeSheet.RowCount - 1 : row1LayoutModel.GetModelIndex(0)) : startCellSelectingRow);
                FormulaEditorConnector._appendingParamInfo.ColumnMain = (startCellSelectingCol == -1 ? (col1LayoutMode.Count == 0 ? activeSheet.ColumnCount - 1 : col1LayoutMode.GetModelIndex(0)) : startCellSelectingCol);
            }

            // Marks the gesture as dragging, so later ProcessContinueCellSelecting calls replace
            // this reference instead of adding new ones.
            FormulaEditorConnector.StopChoosingRangeReference();
            isMouseDragChoosing = true;
        }

        /// <summary>
        /// Reached through FormulaSelectionFeature, so it depends on _spread being set.
        /// </summary>
        private FormulaEditorConnector FormulaEditorConnector
        {
            get
            {
                return this.FormulaSelectionFeature.FormulaEditorConnector;
            }
        }
    }
}
