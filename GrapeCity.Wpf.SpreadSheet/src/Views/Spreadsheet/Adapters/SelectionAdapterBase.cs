/*
 * Turns a mouse press, drag and release over the spreadsheet into selection callbacks for derived
 * adapters. StartCellSelecting first refines header hits for merged header cells. It then converts
 * the pane's view indices to model indices, records them as the anchor and the last hit, may
 * switch the active pane, and sets the selecting flag. ContinueCellSelecting refines each move the
 * same way, clamps header or out-of-range hits to the viewport or sheet edges, drops moves that
 * repeat the last hit, and passes the rest to ProcessContinueCellSelecting. StopCellSelecting
 * clears the flag before calling ProcessStopCellSelecting. Negative indices carry header hits as
 * the bitwise complement of the header index, and -1 stands for a whole row or column.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI.Models;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    /// <summary>
    /// Derived adapters plug in by overriding the hooks. The base versions do nothing or return
    /// false or null, except AdjustSelectionRange, which extends the far corner to a merged cell.
    /// </summary>
    internal abstract class SelectionAdapterBase
    {
        /// <summary>
        /// View row index that StartCellSelecting, ContinueCellSelecting and
        /// GetOriginalModelIndexes pass through without layout conversion. GetOriginalModelIndexes
        /// maps it to model row -1.
        /// </summary>
        private const int LastViewRowIndex = int.MaxValue - 1;
        /// <summary>
        /// When Viewport.Row equals this value, ContinueCellSelecting takes the frozen pane's first
        /// row or column from the layout manager instead of converting the viewport's first index.
        /// </summary>
        private const int OutOfViewIndex = -2;

        internal BelnoRex _spread;
        internal bool _isCellSelecting;
        /// <summary>
        /// Model indices of the press. A value of -1 means the press hit a header, so whole columns
        /// or rows are selected, and ContinueCellSelecting then keeps that axis at -1. The
        /// Contained and Intersected policies compare against them to choose which end of a merged
        /// header to snap to.
        /// </summary>
        internal int _startCellSelectingRow;
        internal int _startCellSelectingColumn;
        /// <summary>
        /// Model indices of the last hit forwarded to ProcessContinueCellSelecting. They start at
        /// the anchor, and a move that lands on the same cell is dropped.
        /// </summary>
        internal int _lastHitRow;
        internal int _lastHitColumn;
        /// <summary>
        /// Cell part of the last forwarded hit. It is only compared when
        /// IsMiddleCellChangeMouseBehavior is true.
        /// </summary>
        internal MousePositionOnCellPart _lastHistPositionOnCellPart;
        /// <summary>
        /// Modifier state is captured once at the press and is not updated while dragging.
        /// </summary>
        internal bool _isCtrlPress;
        internal bool _isShiftPress;

        protected SelectionAdapterMode _selectionMode;

        /// <summary>
        /// When true, ContinueCellSelecting also forwards a hit on the same cell if the mouse moved
        /// to another part of that cell.
        /// </summary>
        internal virtual bool IsMiddleCellChangeMouseBehavior
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Leaves _spread null, so Worksheet returns null and members that read _spread directly
        /// need it set first.
        /// </summary>
        internal SelectionAdapterBase()
        {
        }

        internal SelectionAdapterBase(BelnoRex spread)
        {
            _spread = spread;
        }

        /// <summary>
        /// Hook for adjusting the far corner of an extended selection. The base leaves the corner
        /// unchanged.
        /// </summary>
        protected virtual void AdjustExtendSelection(ref int row2, ref int column2)
        {
        }

        /// <summary>
        /// Extends the far corner to the bottom-right of a merged cell that contains it. For
        /// example, row2 4 and column2 2 inside a merge spanning rows 3-5 and columns 1-3 become 5
        /// and 3. A negative row2 or column2 (whole column or row) skips the lookup. Here row,
        /// column, startCellSelecting and clickCount are not read, but overrides use them.
        /// </summary>
        protected virtual void AdjustSelectionRange(GrapeCity.Spreadsheet.Worksheet worksheet, ref int row, ref int column, ref int row2, ref int column2, bool startCellSelecting, int clickCount = 1)
        {
            Reference rgn;
            if (row2 >= 0 && column2 >= 0 && worksheet.LayoutManager.FindMergedCell(row2, column2, out rgn))
            {
                row2 = rgn.Row2;
                column2 = rgn.Column2;
            }
        }

        internal GrapeCity.Spreadsheet.Worksheet Worksheet
        {
            get
            {
                return this._spread?.ActiveSheet;
            }
        }
        /// <summary>
        /// Returns the viewport of the active pane of the active sheet, or null when that pane does
        /// not exist.
        /// </summary>
        internal Viewport Viewport
        {
            get
            {
                BelnoRex spread = _spread;
                int row, column;
                spread.GetActivePane(spread.ActiveSheet, out row, out column);

                var pane = (SpreadsheetPane)spread.GetPane(row, column);
                if (pane == null)
                    return null;
                return pane.Viewport;
            }
        }

        /// <summary>
        /// Uses the pane named in info when both pane indices are non-negative and the pane exists.
        /// Otherwise it falls back to the active pane's viewport.
        /// </summary>
        private protected Viewport GetViewport(ConsumerInfo info)
        {
            if (info.PaneRow >= 0 && info.PaneColumn >= 0)
            {
                BelnoRex spread = _spread;
                var pane = (SpreadsheetPane)spread.GetPane(info.PaneRow, info.PaneColumn);
                if (pane != null)
                    return pane.Viewport;
            }

            return this.Viewport;
        }

        internal bool IsCellSelecting { get { return _isCellSelecting; } set { _isCellSelecting = value; } }
        internal SelectionAdapterMode SelectionAdapterMode { get { return this._selectionMode; } }

        /// <summary>
        /// Rewrites the current hit in info for header clicks under the given merge policy, after
        /// saving the unrefined hit in OriginalRow and OriginalColumn. A negative row is a
        /// column-header hit encoded as the complement of the header row, so -3 means header row 2.
        /// That row becomes -1 (whole column), and the column may snap to an edge of a merged
        /// header. Negative columns are treated the same way for the row header, and body-cell hits
        /// pass through unchanged.
        /// </summary>
        private void RefineMergedCellSelection(ConsumerInfo info, MergedCellSelectionPolicy selectionPolicy, bool start)
        {
            int currRow = info.CurrentRow;
            int currColumn = info.CurrentColumn;
            info.OriginalRow = currRow;
            info.OriginalColumn = currColumn;

            if (currRow < 0)
            {
                // Corner hit: both axes become -1, except int.MinValue, which is kept and later
                // makes StartCellSelecting return early.
                if (currColumn < 0)
                {
                    if (currRow > int.MinValue) info.CurrentRow = -1;
                    if (currColumn > int.MinValue) info.CurrentColumn = -1;
                    return;
                }

                if (currRow > int.MinValue)
                {
                    // Decodes the header row from its complement.
                    currRow = ~currRow;
                    info.CurrentRow = -1;

                    var viewport = this.Viewport;
                    // The column header is cast to a worksheet so its merged cells can be looked
                    // up. When the cast gives null, nothing snaps.
                    var worksheet = (GrapeCity.Spreadsheet.Worksheet)viewport.Worksheet.ColumnHeader;
                    if (worksheet != null)
                    {
                        BelnoRex spread = viewport.Spread;
                        // Header indices are view indices of the column-header layout. They are
                        // converted to model indices for the merge lookup, and the result is
                        // converted back.
                        LayoutModel rowLayout = spread.LayoutData.GetRowLayoutModel(ViewportType.ColumnHeader);
                        LayoutModel colLayout = spread.LayoutData.GetColumnLayoutModel(ViewportType.ColumnHeader);
                        switch (selectionPolicy)
                        {
                            case MergedCellSelectionPolicy.Ignore:
                                // nop
                                break;

                            case MergedCellSelectionPolicy.Default:
                                {
                                    // Default always snaps to the merge's first column, whatever
                                    // the drag direction.
                                    int modelRow = rowLayout.GetModelIndex(currRow);
                                    int modelColumn = colLayout.GetModelIndex(currColumn);
                                    if (worksheet.LayoutManager.FindMergedCell(modelRow, modelColumn, out var rgn))
                                    {
                                        currColumn = colLayout.GetViewIndex(rgn.Column);
                                        // A negative view index is complemented back to a
                                        // non-negative one.
                                        info.CurrentColumn = currColumn < 0 ? ~currColumn : currColumn;
                                    }
                                }
                                break;

                            case MergedCellSelectionPolicy.Contained:
                                {
                                    int modelRow = rowLayout.GetModelIndex(currRow);
                                    int modelColumn = colLayout.GetModelIndex(currColumn);
                                    if (worksheet.LayoutManager.FindMergedCell(modelRow, modelColumn, out var rgn))
                                    {
                                        // At the press, or when the anchor lies right of the
                                        // merge, take the merge's first column. Otherwise take its
                                        // last column, so the whole merge is covered.
                                        if (start || _startCellSelectingColumn > rgn.Column2)
                                        {
                                            currColumn = colLayout.GetViewIndex(rgn.Column);
                                            info.CurrentColumn = currColumn < 0 ? ~currColumn : currColumn;
                                        }
                                        else
                                        {
                                            currColumn = colLayout.GetViewIndex(rgn.Column2);
                                            // For the last column, a negative view index is
                                            // complemented and then reduced by one.
                                            info.CurrentColumn = currColumn < 0 ? ~currColumn - 1 : currColumn;
                                        }
                                    }
                                }
                                break;

                            case MergedCellSelectionPolicy.Intersected:
                                {
                                    // Intersected searches the whole header column, so a merge on
                                    // any header row that spans this column counts, not just the
                                    // clicked cell.
                                    int modelColumn = colLayout.GetModelIndex(currColumn);
                                    if (worksheet.LayoutManager.FindMergedCell(0, modelColumn, worksheet.RowCount - 1, modelColumn, out var rgn))
                                    {
                                        if (start || _startCellSelectingColumn > rgn.Column2)
                                        {
                                            currColumn = colLayout.GetViewIndex(rgn.Column);
                                            info.CurrentColumn = currColumn < 0 ? ~currColumn : currColumn;
                                        }
                                        else
                                        {
                                            currColumn = colLayout.GetViewIndex(rgn.Column2);
                                            info.CurrentColumn = currColumn < 0 ? ~currColumn - 1 : currColumn;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            else if (currColumn < 0)
            {
                // Row-header hit: the column is decoded, CurrentColumn becomes -1, and the row
                // snaps within the row header's merges using the same rules as the column branch.
                if (currColumn > int.MinValue)
                {
                    currColumn = ~currColumn;
                    info.CurrentColumn = -1;

                    var viewport = this.Viewport;
                    var worksheet = (GrapeCity.Spreadsheet.Worksheet)viewport.Worksheet.RowHeader;
                    if (worksheet != null)
                    {
                        BelnoRex spread = viewport.Spread;
                        LayoutModel rowLayout = spread.LayoutData.GetRowLayoutModel(ViewportType.RowHeader);
                        LayoutModel colLayout = spread.LayoutData.GetColumnLayoutModel(ViewportType.RowHeader);
                        switch (selectionPolicy)
                        {
                            case MergedCellSelectionPolicy.Ignore:
                                // nop
                                break;

                            case MergedCellSelectionPolicy.Default:
                                {
                                    int modelRow = rowLayout.GetModelIndex(currRow);
                                    int modelColumn = colLayout.GetModelIndex(currColumn);
                                    if (worksheet.LayoutManager.FindMergedCell(modelRow, modelColumn, out var rgn))
                                    {
                                        currRow = rowLayout.GetViewIndex(rgn.Row);
                                        info.CurrentRow = currRow < 0 ? ~currRow : currRow;
                                    }
                                }
                                break;

                            case MergedCellSelectionPolicy.Contained:
                                {
                                    int modelRow = rowLayout.GetModelIndex(currRow);
                                    int modelColumn = colLayout.GetModelIndex(currColumn);
                                    if (worksheet.LayoutManager.FindMergedCell(modelRow, modelColumn, out var rgn))
                                    {
                                        // Uses the anchor row the same way the column branch uses
                                        // the anchor column.
                                        if (start || _startCellSelectingRow > rgn.Row2)
                                        {
                                            currRow = rowLayout.GetViewIndex(rgn.Row);
                                            info.CurrentRow = currRow < 0 ? ~currRow : currRow;
                                        }
                                        else
                                        {
                                            currRow = rowLayout.GetViewIndex(rgn.Row2);
                                            info.CurrentRow = currRow < 0 ? ~currRow - 1 : currRow;
                                        }
                                    }
                                }
                                break;

                            case MergedCellSelectionPolicy.Intersected:
                                {
                                    int modelRow = rowLayout.GetModelIndex(currRow);
                                    // Searches the whole header row for a merge that covers this
                                    // row.
                                    if (worksheet.LayoutManager.FindMergedCell(modelRow, 0, modelRow, worksheet.ColumnCount - 1, out var rgn))
                                    {
                                        if (start || _startCellSelectingRow > rgn.Row2)
                                        {
                                            currRow = rowLayout.GetViewIndex(rgn.Row);
                                            info.CurrentRow = currRow < 0 ? ~currRow : currRow;
                                        }
                                        else
                                        {
                                            currRow = rowLayout.GetViewIndex(rgn.Row2);
                                            info.CurrentRow = currRow < 0 ? ~currRow - 1 : currRow;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Widens a whole-column range (row2 &lt; 0) that started in a column header, or a
        /// whole-row range that started in a row header, according to the spreadsheet's merge
        /// policy. First, the start is pulled back to the first column or row of the origin
        /// header's merge when it lies past it. Then the range takes the bounds of the region
        /// FindOverlapMergedCell returns for the full-height or full-width span, if that region is
        /// not empty. Default and Contained behave the same.
        /// </summary>
        internal static void RefineContinueCellSelecting(BelnoRex spread, GrapeCity.Spreadsheet.Worksheet worksheet, 
            int originalRow, int originalColumn, 
            ref int row, ref int column,
            ref int row2, ref int column2)
        {
            if (row2 < 0)
            {
                if (originalRow < 0)
                {
                    // Decodes the origin header row from its complement.
                    originalRow = ~originalRow;
                    GrapeCity.Spreadsheet.Worksheet rowHeaderWorksheet = (GrapeCity.Spreadsheet.Worksheet)worksheet.ColumnHeader;
                    Reference rgn;
                    switch (spread._mergedCellSelectionPolicy)
                    {
                        case MergedCellSelectionPolicy.Ignore:
                                // nop
                            break;

                        case MergedCellSelectionPolicy.Default:
                            // If the origin header cell is merged and the range starts right of
                            // the merge's first column, start at that first column.
                            if (rowHeaderWorksheet.LayoutManager.FindMergedCell(originalRow, originalColumn, out var originalRgn) && column > originalRgn.Column)
                                column = originalRgn.Column;

                            // The search spans all sheet rows between column and column2.
                            rgn = worksheet.LayoutManager.FindOverlapMergedCell(0, column, worksheet.RowCount - 1, column2);
                            if (!rgn.IsEmpty())
                            {
                                column = rgn.Column;
                                column2 = rgn.Column2;
                            }
                            break;

                        case MergedCellSelectionPolicy.Contained:
                            if (rowHeaderWorksheet.LayoutManager.FindMergedCell(originalRow, originalColumn, out originalRgn) && column > originalRgn.Column)
                                column = originalRgn.Column;

                            rgn = worksheet.LayoutManager.FindOverlapMergedCell(0, column, worksheet.RowCount - 1, column2);
                            if (!rgn.IsEmpty())
                            {
                                column = rgn.Column;
                                column2 = rgn.Column2;
                            }
                            break;

                        case MergedCellSelectionPolicy.Intersected:
                            // Intersected looks for the origin merge across the entire origin
                            // header column.
                            if (rowHeaderWorksheet.LayoutManager.FindMergedCell(0, originalColumn, rowHeaderWorksheet.RowCount - 1, originalColumn, out originalRgn) && column > originalRgn.Column)
                                column = originalRgn.Column;

                            rgn = worksheet.LayoutManager.FindOverlapMergedCell(0, column, worksheet.RowCount - 1, column2);
                            if (!rgn.IsEmpty())
                            {
                                column = rgn.Column;
                                column2 = rgn.Column2;
                            }
                            break;
                    }
                }
            }
            else if (column2 < 0 && originalColumn < 0)
            {
                // Only reached when the range covers whole rows and the drag started in a row
                // header.
                originalColumn = ~originalColumn;
                GrapeCity.Spreadsheet.Worksheet rowHeaderWorksheet = (GrapeCity.Spreadsheet.Worksheet)worksheet.RowHeader;
                Reference rgn;
                switch (spread._mergedCellSelectionPolicy)
                {
                    case MergedCellSelectionPolicy.Ignore:
                        // nop
                        break;

                    case MergedCellSelectionPolicy.Default:
                        if (rowHeaderWorksheet.LayoutManager.FindMergedCell(originalRow, originalColumn, out var originalRgn) && row > originalRgn.Row)
                            row = originalRgn.Row;

                        rgn = worksheet.LayoutManager.FindOverlapMergedCell(row, 0, row2, worksheet.ColumnCount - 1);
                        if (!rgn.IsEmpty())
                        {
                            row = rgn.Row;
                            row2 = rgn.Row2;
                        }
                        break;

                    case MergedCellSelectionPolicy.Contained:
                        if (rowHeaderWorksheet.LayoutManager.FindMergedCell(originalRow, originalColumn, out originalRgn) && row > originalRgn.Row)
                            row = originalRgn.Row;

                        rgn = worksheet.LayoutManager.FindOverlapMergedCell(row, 0, row2, worksheet.ColumnCount - 1);
                        if (!rgn.IsEmpty())
                        {
                            row = rgn.Row;
                            row2 = rgn.Row2;
                        }
                        break;

                    case MergedCellSelectionPolicy.Intersected:
                        // Intersected looks for the origin merge across the entire origin header
                        // row.
                        if (rowHeaderWorksheet.LayoutManager.FindMergedCell(originalRow, 0, originalRow, rowHeaderWorksheet.ColumnCount - 1, out originalRgn) && row > originalRgn.Row)
                            row = originalRgn.Row;

                        rgn = worksheet.LayoutManager.FindOverlapMergedCell(row, 0, row2, worksheet.ColumnCount - 1);
                        if (!rgn.IsEmpty())
                        {
                            row = rgn.Row;
                            row2 = rgn.Row2;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called on press. It refines the hit, converts it to model indices, records the anchor,
        /// activates the clicked pane and starts selecting.
        /// </summary>
        internal virtual void StartCellSelecting(ConsumerInfo info)
        {
            BelnoRex spread = _spread;

            MergedCellSelectionPolicy selectPolicy = spread._mergedCellSelectionPolicy;
            RefineMergedCellSelection(info, selectPolicy, true);

            int paneViewRow = info.CurrentRow, paneViewCol = info.CurrentColumn;
            // int.MinValue on either axis, left in place by RefineMergedCellSelection, ends the
            // press without starting a selection.
            if (paneViewRow < -1 || paneViewCol < -1)
                return;

            LayoutData layoutData = spread.LayoutData;
            LayoutModel rowLayout = layoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel colLayout = layoutData.GetColumnLayoutModel(ViewportType.Cell);

            int modelRow = -1, modelColumn = -1;

            Reference mergedCellReference = Reference.Empty;
            // Whole-column hit: only the column is converted, and -1 on both axes is a corner hit.
            if (paneViewRow == -1)
            {
                modelRow = -1;
                modelColumn = paneViewCol == -1 ? -1 : colLayout.GetModelIndex(paneViewCol);
            }
            else if (paneViewCol == -1)
            {
                // Whole-row hit: the row is converted unless it is LastViewRowIndex, which is kept
                // as the sentinel.
                modelRow = (paneViewRow == -1 || paneViewRow == LastViewRowIndex) ? paneViewRow : rowLayout.GetModelIndex(paneViewRow);
                modelColumn = -1;
            }
            else
            {
                // For a body cell, a merged cell under the hit moves the anchor to the merge's
                // top-left, first in view and then in model coordinates. If the model lookup
                // fails, the plain conversion below uses the view position reached so far.
                bool mergedCellResolved = false;
                Viewport viewport;
                if ((viewport = this.Viewport) != null &&
                    viewport.TryGetMergedCell(paneViewRow, paneViewCol, false, ref mergedCellReference))
                {
                    paneViewRow = mergedCellReference.Row;
                    paneViewCol = mergedCellReference.Column;
                    if (paneViewRow >= 0 && paneViewCol >= 0 && viewport.TryGetModelMergeCell(rowLayout.GetModelIndex(paneViewRow), colLayout.GetModelIndex(paneViewCol), false, ref mergedCellReference))
                    {
                        modelRow = mergedCellReference.Row;
                        modelColumn = mergedCellReference.Column;
                        mergedCellResolved = true;
                    }
                }

                if (!mergedCellResolved)
                {
                    modelRow = (paneViewRow == -1 || paneViewRow == LastViewRowIndex) ? paneViewRow : rowLayout.GetModelIndex(paneViewRow);
                    modelColumn = paneViewCol == -1 ? -1 : colLayout.GetModelIndex(paneViewCol);
                }
            }

            // The anchor and the last hit start out equal, so a following move onto the same cell
            // is dropped by ContinueCellSelecting.
            _lastHitRow = _startCellSelectingRow = modelRow;
            _lastHitColumn = _startCellSelectingColumn = modelColumn;

            _isShiftPress = info.IsShiftDown;
            _isCtrlPress = info.IsCtrlDown;

            //Set Clicked Pane As ActivePane
            GrapeCity.Spreadsheet.LayoutManager layoutManager = this.Worksheet.LayoutManager;
            int activePaneRow, activePaneColumn;
            // The active pane is read before switching, so the refresh below can tell whether the
            // press or OnAfterStartCellSelecting changed it.
            spread.GetActivePane(this.Worksheet, out activePaneRow, out activePaneColumn);
            // With frozen panes, the active pane is left as it is.
            if(!this.Worksheet.View.FreezePanes)
            {
                if (activePaneRow != info.PaneRow || activePaneColumn != info.PaneColumn)
                {
                    var prevPane = spread.GetPane(activePaneRow, activePaneColumn);
                    layoutManager.SetActivePane(info.PaneRow, info.PaneColumn);
                }
            }

            // Set before the hook and before the replay below, because ContinueCellSelecting
            // forwards hits only while this flag is true.
            _isCellSelecting = true;
            OnAfterStartCellSelecting(info);

            if (spread.ControlsCreated && !spread.IsEditing)
            {
                int activePaneRow2, activePaneColumn2;
                spread.GetActivePane(this.Worksheet, out activePaneRow2, out activePaneColumn2);
                // Only when the active pane changed, and not while editing, are the data
                // validation layers of both panes redrawn.
                if (activePaneRow != activePaneRow2 || activePaneColumn != activePaneColumn2)
                {
                    var viewEngine = spread.ViewEngine;

                    var prevPane = spread.GetPane(activePaneRow, activePaneColumn);
                    if (prevPane != null)
                        viewEngine.RefreshDataValidationLayer(prevPane, false);

                    var currPane = spread.GetPane(activePaneRow2, activePaneColumn2);
                    viewEngine.RefreshDataValidationLayer(currPane, false);
                }
            }

            // Under Contained and Intersected, the press is replayed at once as a move from the
            // unrefined hit. RefineMergedCellSelection, now called with start false, snaps to the
            // far edge of a merged header. For example, a header merged across columns 2-4 gives
            // anchor 2, and the replay reaches 4, so columns 2-4 are selected.
            if (info.CurrentRow != LastViewRowIndex && (selectPolicy == MergedCellSelectionPolicy.Contained || selectPolicy == MergedCellSelectionPolicy.Intersected))
            {
                info.CurrentRow = info.OriginalRow;
                info.CurrentColumn = info.OriginalColumn;
                ContinueCellSelecting(info);
            }
        }

        protected virtual void OnAfterStartCellSelecting(ConsumerInfo info)
        {
        }

        /// <summary>
        /// Called for each mouse move while dragging. It refines the hit with start false, turns it
        /// into model indices clamped to the viewport or sheet, and forwards it unless it repeats
        /// the last hit.
        /// </summary>
        internal virtual void ContinueCellSelecting(ConsumerInfo info)
        {
            BelnoRex spread = _spread;

            int currRow, currCol;
            var worksheet = spread.ActiveSheet;
            var viewport = this.Viewport;
            // With frozen panes, the bottom-right pane is used instead of the active one: index 1
            // on each split axis, otherwise 0.
            if (worksheet.View.FreezePanes)
            {
                int nR = worksheet.LayoutManager.GetVerticalPaneCount() > 1 ? 1 : 0;
                int nC = worksheet.LayoutManager.GetHorizontalPaneCount() > 1 ? 1 : 0;
                viewport = ((SpreadsheetPane)spread.GetPane(nR, nC)).Viewport;
            }

            MergedCellSelectionPolicy selectPolicy = spread._mergedCellSelectionPolicy;
            RefineMergedCellSelection(info, selectPolicy, false);

            currRow = info.CurrentRow;
            currCol = info.CurrentColumn;

            LayoutData layoutData = spread.LayoutData;
            LayoutModel rowLayout = layoutData.GetRowLayoutModel(viewport.ViewportType);
            LayoutModel colLayout = layoutData.GetColumnLayoutModel(viewport.ViewportType);

            // A hit above the cells while the anchor is a real row uses the viewport's last row
            // when the pointer is on the bottom side, and its first row otherwise.
            if (currRow < 0)
            {
                if (_startCellSelectingRow >= 0 && _startCellSelectingRow != LastViewRowIndex)
                {
                    if (worksheet.View.FreezePanes)
                    {
                        if (info.IsBottomSide)
                        {
                            currRow = rowLayout.GetModelIndex(viewport.Row2);
                        }
                        else
                        {
                            int viewRow;
                            // In the lower frozen pane, the top edge comes from the top pane's
                            // first row.
                            if (viewport.PaneRow == 1)
                            {
                                SpreadsheetPane topPane = (SpreadsheetPane)spread.GetPane(0, 0);
                                viewRow = topPane.Viewport.Row;
                            }
                            else
                            {
                                viewRow = viewport.Row;
                            }
                            currRow = rowLayout.GetModelIndex(viewRow);
                        }
                    }
                    else
                    {
                        int viewRow = info.IsBottomSide ? viewport.Row2 : viewport.Row;
                        // Out-of-range view rows are clamped to 0 and Count - 1 before conversion.
                        if (viewRow == -1) viewRow = 0;
                        else if (viewRow == rowLayout.Count) viewRow = rowLayout.Count - 1;
                        currRow = rowLayout.GetModelIndex(viewRow);
                    }
                }
            }
            else if (currRow != LastViewRowIndex)
            {
                if (_startCellSelectingRow >= 0)
                {
                    // Rows past the last visible index select up to the sheet's last row.
                    // LastViewRowIndex skips this branch and is passed on unchanged.
                    if (currRow > rowLayout.GetMaxVisibleIndex())
                        currRow = ((GrapeCity.Spreadsheet.WorksheetBase)worksheet).RowCount - 1;
                    else
                        currRow = rowLayout.GetModelIndex(currRow);

                    // While auto-scrolling in the lower frozen pane, the row cannot go above that
                    // pane's first row, unless that row is the split row itself. That first row
                    // comes from the viewport, or from the layout manager's pane 1 when the
                    // viewport row is OutOfViewIndex.
                    if (worksheet.View.FreezePanes && viewport.PaneRow == 1 && spread.AutoScrollManager.IsAutoScrolling)
                    {
                        int minRow = viewport.Row != OutOfViewIndex ? spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Row) : worksheet.LayoutManager.GetPaneRow(1);
                        if (minRow != worksheet.View.SplitRow && currRow < minRow)
                            currRow = minRow;
                    }
                }
                else
                {
                    // An anchor in a header (-1) keeps whole columns selected, so the row stays
                    // -1.
                    currRow = -1;
                }
            }

            // Columns follow the same rules as rows, without the LastViewRowIndex case.
            if (currCol < 0)
            {
                if (_startCellSelectingColumn >= 0)
                {
                    if (worksheet.View.FreezePanes)
                    {
                        if (info.IsRightSide)
                        {
                            currCol = colLayout.GetModelIndex(viewport.Column2);
                        }
                        else
                        {
                            int viewCol;
                            if (viewport.PaneColumn == 1)
                            {
                                SpreadsheetPane leftPane = (SpreadsheetPane)spread.GetPane(0, 0);
                                viewCol = leftPane.Viewport.Column;
                            }
                            else
                            {
                                viewCol = viewport.Column;
                            }
                            currCol = colLayout.GetModelIndex(viewCol);
                        }
                    }
                    else
                    {
                        // Without frozen panes, the viewport edge column is converted without
                        // clamping.
                        currCol = colLayout.GetModelIndex(info.IsRightSide ? viewport.Column2 : viewport.Column);
                    }
                }
            }
            else if (_startCellSelectingColumn >= 0)
            {
                // Columns beyond the sheet's last column are clamped to it.
                if (currCol > viewport.Worksheet.ColumnCount - 1)
                    currCol = worksheet.ColumnCount - 1;
                else
                    currCol = colLayout.GetModelIndex(currCol);

                if (worksheet.View.FreezePanes && viewport.PaneColumn == 1 && spread.AutoScrollManager.IsAutoScrolling)
                {
                    int minCol = viewport.Row != OutOfViewIndex ? spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewport.Column) : worksheet.LayoutManager.GetPaneColumn(1);
                    if (minCol != worksheet.View.SplitColumn && currCol < minCol)
                        currCol = minCol;
                }
            }
            else
            {
                currCol = -1;
            }

            // Drops a move that lands on the last hit. With IsMiddleCellChangeMouseBehavior, the
            // move must also be on the same cell part to be dropped.
            if (_lastHitRow == currRow && _lastHitColumn == currCol &&
                (!this.IsMiddleCellChangeMouseBehavior || this._lastHistPositionOnCellPart == info.MousePositionOnCell))
                return;

            // The last hit is updated whether or not a selection is in progress.
            _lastHitRow = currRow;
            _lastHitColumn = currCol;
            _lastHistPositionOnCellPart = info.MousePositionOnCell;

            if (_isCellSelecting)
            {
                // The hook receives the unrefined origin in model coordinates alongside the
                // refined hit.
                GetOriginalModelIndexes(info.OriginalRow, info.OriginalColumn, out int originalModelRow, out int originalModelColumn);
                ProcessContinueCellSelecting(currRow, currCol, originalModelRow, originalModelColumn, info.MousePositionOnCell);
            }
        }

        protected virtual void ProcessContinueCellSelecting(int modelRow, int modelColumn, int originalModelRow, int originalModelColumn, MousePositionOnCellPart mousePositionOnCell)
        {
        }

        /// <summary>
        /// Converts an unrefined view hit to model indices while keeping the header encoding. A
        /// negative row is decoded, converted through the column-header layout and complemented
        /// again: -3 becomes view row 2, then model row m, then ~m. LastViewRowIndex maps to -1,
        /// and negative columns use the row-header layout in the same way.
        /// </summary>
        private protected void GetOriginalModelIndexes(int originalViewRow, int originalViewColumn, out int originalRow, out int originalColumn)
        {
            LayoutData layoutData = _spread.LayoutData;

            if (originalViewRow < 0)
            {
                originalRow = layoutData.GetRowLayoutModel(ViewportType.ColumnHeader).GetModelIndex(~originalViewRow);
                originalRow = ~originalRow;
            }
            else if (originalViewRow == LastViewRowIndex)
            {
                originalRow = -1;
            }
            else
            {
                originalRow = layoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(originalViewRow);
            }

            if (originalViewColumn < 0)
            {
                originalColumn = layoutData.GetColumnLayoutModel(ViewportType.RowHeader).GetModelIndex(~originalViewColumn);
                originalColumn = ~originalColumn;
            }
            else
            {
                originalColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(originalViewColumn);
            }
        }


        /// <summary>
        /// Clears the flag before the hook, so moves that arrive during or after
        /// ProcessStopCellSelecting are no longer forwarded.
        /// </summary>
        internal void StopCellSelecting(ConsumerInfo consumerInfo)
        {
            _isCellSelecting = false;
            ProcessStopCellSelecting(consumerInfo);
        }

        protected virtual void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
        {
        }

        /// <summary>
        /// The base returns no cursor; overrides supply one.
        /// </summary>
        internal virtual Cursor GetCursor()
        {
            return null;
        }

        protected internal virtual bool IsAllowAfterLastColumn()
        {
            return false;
        }

        protected internal virtual bool IsAllowAfterLastRow()
        {
            return false;
        }
    }
}
