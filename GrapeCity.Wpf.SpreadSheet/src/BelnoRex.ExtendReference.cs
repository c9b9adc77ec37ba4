/*
 * Part of the spreadsheet control: it exposes pane, scroll bar and editing-state helpers, and it
 * works out how a directional range extension changes a selection reference. ExtendReference takes
 * the current range, an anchor cell and a direction, and first expands a -1 row or column into the
 * sheet's full bounds. It then adjusts the range for merged cells. Next it either steps one
 * layout-model cell through ExtendNextCellPrev or ExtendNextCellNext, or jumps to a data edge
 * found by the worksheet's non-empty searches while skipping indices absent from the layout model.
 * Finally it snaps the result to merged cells and turns full spans back into -1 with adjusted
 * CellRelation flags. The viewport index properties read and write the active pane through the
 * active sheet's LayoutManager, so each setter keeps the other axis's current pane.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using Reference = GrapeCity.Spreadsheet.Reference;
using GrapeCity.CalcEngine;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Provides a grid-like Control to display tabular data.
    /// </summary>
    public partial class BelnoRex : System.Windows.Controls.Control,
        GrapeCity.Wpf.SpreadSheet.Controls.GenericAdorner<ResizingLine>.IAdornerLayout,
        GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverManager
    {
        /// <summary>
        /// Hidden from IntelliSense. Delegates to the active pane's Viewport; only a
        /// SpreadsheetPane has one, and only once the controls exist.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void GetCellAbsolutePosition(int row, int column, out double x, out double y)
        {
            if (ControlsCreated)
            {
                var activePane = GetActivePane() as SpreadsheetPane;
                if (activePane != null)
                {
                    Viewport viewport = activePane.Viewport;
                    viewport.GetCellAbsolutePosition(row, column, out x, out y);
                    return;
                }
            }

            // Fallback when no controls or no SpreadsheetPane are available, so both out values
            // are still assigned and callers receive (0, 0) rather than an error.
            x = 0;
            y = 0;
        }

        /// <summary>
        /// Index selects the pane's scroll bar within the horizontal or vertical array; an index
        /// outside the array throws.
        /// </summary>
        internal SpreadScrollBar GetScrollBar(bool isHorizontal, int index)
        {
            return isHorizontal ? _horizontalScrollBars[index] : _verticalScrollBars[index];
        }
        internal Grid GetBottomGrid()
        {
            return _bottomGrid;
        }

        internal PaneContainer GetPaneContainer()
        {
            return _paneContainer;
        }

        internal bool IsDropDownOpened { get; set; }

        /// <summary>
        /// Counts come straight from the active sheet's LayoutManager on each read, so they follow
        /// pane splits without caching.
        /// </summary>
        internal int RowViewportCount => ActiveSheet.LayoutManager.GetVerticalPaneCount();

        internal int ColumnViewportCount => ActiveSheet.LayoutManager.GetHorizontalPaneCount();

        /// <summary>
        /// The getter asks for both pane coordinates and discards the row; the setter passes the
        /// current row pane so only the column pane changes.
        /// </summary>
        internal int ActiveColumnViewport
        {
            get
            {
                ActiveSheet.LayoutManager.GetActivePane(out int row, out int column);
                return column;
            }
            set => ActiveSheet.LayoutManager.SetActivePane(ActiveRowViewport, value);
        }

        internal int ActiveRowViewport
        {
            get
            {
                ActiveSheet.LayoutManager.GetActivePane(out int row, out int column);
                return row;
            }
            // Mirror of ActiveColumnViewport: the current column pane is read first and passed
            // back, so only the row pane moves.
            set => ActiveSheet.LayoutManager.SetActivePane(value, ActiveColumnViewport);
        }

        [System.ComponentModel.DefaultValue(true)]
        internal bool VerticalScrollable { get; set; }

        [System.ComponentModel.DefaultValue(true)]
        internal bool HorizontalScrollable { get; set; }

public bool IsEditing => EditingControl != null;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true for any non-None
        /// ProcessingAction, for modeless selection, or when a tab strip exists and is editing its
        /// name.
        /// </summary>
        public bool IsProcessing => ProcessingAction != ProcessingAction.None || IsModelessSelecting || _tabStrip != null && _tabStrip.IsEditing;

        public ProcessingAction ProcessingAction
        {
    get
            {
                // An open editor overrides whatever was stored, so the getter can report Editing
                // while _processingAction holds another value; the setter does not clear the
                // editor.
                if (EditingControl != null)
                    return ProcessingAction.Editing;

                return _processingAction;
            }
            set => _processingAction = value;
        }

        /// <summary>
        /// True when an edit is open and FormulaSelectionFeauture.InputableRange allows range
        /// input, or during modeless selection regardless of editing.
        /// </summary>
        public bool IsFormulaSelecting => IsEditing && FormulaSelectionFeauture.InputableRange || IsModelessSelecting;

        /// <summary>
        /// Moves one edge of the span [index, index2] one layout-model position toward lower
        /// indices. When anchorIndex lies past index (or the span is one cell) the start grows
        /// backward; otherwise the end shrinks, and if it passes the start the two are swapped.
        /// mergeIndex..mergeIndex2 is the perpendicular span used to look up merged cells.
        /// </summary>
        private void ExtendNextCellPrev(int anchorIndex, LayoutModel layoutModel, ref int index, ref int index2, bool isHorizontal, GrapeCity.Spreadsheet.LayoutManager layoutManager, int mergeIndex, int mergeIndex2)
        {
            // Example: span 3..7 with anchor 7 moves the start, giving 2..7; with anchor 3 it
            // moves the end, giving 3..6.
            bool isAnchorOnIndex = index == index2 || anchorIndex > index;
            int baseIndex = isAnchorOnIndex ? index : index2;
            if (layoutManager != null)
            {
                if (isHorizontal)
                {
                    // If the moving edge sits inside a merge across the perpendicular span,
                    // stepping starts from the merge's first column (or row), so the whole merge
                    // is skipped in one step.
                    if (layoutManager.FindMergedCell(mergeIndex, baseIndex, mergeIndex2, baseIndex, out Reference mergedRange))
                    {
                        baseIndex = mergedRange.Column;
                    }
                }
                else
                {
                    if (layoutManager.FindMergedCell(baseIndex, mergeIndex, baseIndex, mergeIndex2, out Reference mergedRange))
                    {
                        baseIndex = mergedRange.Row;
                    }
                }
            }

            // A negative view index means the model index is absent from the layout model; its
            // complement is the view position where it would fall, so the decrement below lands on
            // the previous position present in the model.
            baseIndex = layoutModel.GetViewIndex(baseIndex);
            if (baseIndex < 0)
            {
                baseIndex = ~baseIndex;
            }

            baseIndex--;

            // Growing the start: at view position 0 there is nothing earlier, so index stays
            // unchanged.
            if (isAnchorOnIndex)
            {
                if (baseIndex >= 0)
                {
                    index = layoutModel.GetModelIndex(baseIndex);
                }

                return;
            }

            // Shrinking the end: the new end is kept when it is still at or after the start.
            baseIndex = layoutModel.GetModelIndex(baseIndex);
            if (baseIndex >= index)
            {
                index2 = baseIndex;
                return;
            }

            // The end crossed below the start, so the old start becomes the end and the stepped
            // position becomes the start.
            int temp = index;

            index = baseIndex;
            index2 = temp;
        }

        /// <summary>
        /// Forward counterpart of ExtendNextCellPrev. The end grows when the span is one cell or
        /// anchorIndex equals the start; otherwise the start shrinks forward, swapping with the end
        /// if it passes it. Example: 3..7 with anchor 3 becomes 3..8; with anchor 7 it becomes
        /// 4..7.
        /// </summary>
        private void ExtendNextCellNext(int anchorIndex, LayoutModel layoutModel, ref int index, ref int index2, bool isHorizontal, GrapeCity.Spreadsheet.LayoutManager layoutManager, int mergeIndex, int mergeIndex2)
        {
            bool isAnchorOnIndex = index == index2 || anchorIndex == index;
            int baseIndex = isAnchorOnIndex ? index2 : index;
            if (layoutManager != null)
            {
                if (isHorizontal)
                {
                    // Merged lookups run only for a non-negative perpendicular start; a hit moves
                    // the edge to the merge's last column (or row), so the step clears the merge.
                    if (mergeIndex >= 0 && layoutManager.FindMergedCell(mergeIndex, baseIndex, mergeIndex2, baseIndex, out Reference mergedRange))
                    {
                        baseIndex = mergedRange.Column2;
                    }
                }
                else
                {
                    if (mergeIndex >= 0 && layoutManager.FindMergedCell(baseIndex, mergeIndex, baseIndex, mergeIndex2, out Reference mergedRange))
                    {
                        baseIndex = mergedRange.Row2;
                    }
                }
            }

            // For an index absent from the model, the complement is already the next position in
            // the model, so only an index that is present is incremented.
            baseIndex = layoutModel.GetViewIndex(baseIndex);
            if (baseIndex < 0)
            {
                baseIndex = ~baseIndex;
            }
            else
            {
                baseIndex++;
            }

            // Past the last position in the layout model the end cannot grow, so index2 is left as
            // is.
            if (isAnchorOnIndex)
            {
                if (baseIndex < layoutModel.Count)
                {
                    index2 = layoutModel.GetModelIndex(baseIndex);
                }

                return;
            }

            // The shrunken start is kept while it does not pass the end; otherwise the old end
            // becomes the start and the stepped position becomes the end.
            baseIndex = layoutModel.GetModelIndex(baseIndex);
            if (baseIndex <= index2)
            {
                index = baseIndex;
                return;
            }

            int temp = index2;
            index2 = baseIndex;
            index = temp;
        }

        /// <summary>
        /// Returns the range after extending reference in direction from the anchor cell (baseRow,
        /// baseCol). With nextCell set it moves one cell; otherwise it jumps to the next data
        /// boundary along the anchor's row or column. Row or column -1 in the input and in the
        /// result stands for the full span of that axis.
        /// </summary>
        internal GrapeCity.CalcEngine.RangeReference ExtendReference(ExpandDirection direction, GrapeCity.CalcEngine.RangeReference reference, int baseRow, int baseCol, bool nextCell)
        {
            // When the anchor is on the new-row selection, vertical extension returns that
            // selection unchanged; only Left and Right go on to the normal path.
            if (_isNewRowSelected && baseRow == _newRowSelection.Row)
            {
                if (direction != ExpandDirection.Left && direction != ExpandDirection.Right)
                    return (GrapeCity.CalcEngine.RangeReference)_newRowSelection;
            }

            Worksheet sheet = ActiveSheet;
            GrapeCity.Spreadsheet.LayoutManager layoutManager = sheet.LayoutManager;
            WorksheetView view = ActiveSheet.View;
            LayoutData layoutData = LayoutData;
            LayoutModel rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel colLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
            
            // A negative anchor index is clamped to 0 so it can be used as a real index in the
            // searches and merge lookups below.
            if (baseCol < 0)
            {
                baseCol = 0;
            }
            if (baseRow < 0)
            {
                baseRow = 0;
            }

            int row = reference.Row;
            int col = reference.Column;
            int lastRow = reference.Row2;
            int lastCol = reference.Column2;

            // -1 means every row (or column); it is expanded to 0..Count-1 here so the arithmetic
            // below works on concrete bounds and is collapsed again at the end.
            if (row == -1)
            {
                row = 0;
                lastRow = sheet.RowCount - 1;
            }
            if (col == -1)
            {
                col = 0;
                lastCol = sheet.ColumnCount - 1;
            }

            Reference[] mergedCells = null;
            // mergedCells is filled with the merges that intersect the current range; all of the
            // merge handling below runs only when there is at least one.
            if (row != int.MaxValue - 1 && layoutManager.FindMergedCell(row, col, lastRow, lastCol, ref mergedCells))
            {
                // When the anchor itself is inside a merge, it is snapped to a merge edge and the
                // range is widened to keep the whole merge.
                if (layoutManager.FindMergedCell(baseRow, baseCol, out Reference mergedRange))
                {
                    switch (direction)
                    {
                        // Down from below the merge's top row moves the anchor to its bottom row,
                        // and lastRow grows to reach it.
                        case ExpandDirection.Down:
                            if (baseRow > mergedRange.Row)
                            {
                                baseRow = mergedRange.Row2;
                                if (lastRow < baseRow)
                                {
                                    lastRow = baseRow;
                                }
                            }
                            break;
                        // Up from above the merge's bottom row snaps the anchor to the bottom row
                        // if the range already ends there, otherwise to the top row, and extends
                        // row up to it.
                        case ExpandDirection.Up:
                            if (baseRow < mergedRange.Row2)
                            {
                                baseRow = mergedRange.Row2 == reference.Row2 ? mergedRange.Row2 : mergedRange.Row;
                                if (row > baseRow)
                                {
                                    row = baseRow;
                                }
                            }
                            break;
                        // Left mirrors Up on columns: the anchor keeps the merge's right edge only
                        // when the range ends there, otherwise it takes the left edge.
                        case ExpandDirection.Left:
                            if (baseCol < mergedRange.Column2)
                            {
                                baseCol = mergedRange.Column2 == reference.Column2 ? mergedRange.Column2 : mergedRange.Column;
                                if (col > baseCol)
                                {
                                    col = baseCol;
                                }
                            }
                            break;
                        case ExpandDirection.Right:
                            if (baseCol > mergedRange.Column)
                            {
                                baseCol = mergedRange.Column2;
                                if (lastCol < baseCol)
                                {
                                    lastCol = baseCol;
                                }
                            }
                            break;
                    }
                }

                // Each intersecting merge is checked in turn along the direction's axis.
                switch (direction)
                {
                    case ExpandDirection.Up:
                    case ExpandDirection.Down:
                        for (int i = 0; i < mergedCells.Length; i++)
                        {
                            Reference item = mergedCells[i];
                            // The whole range lies within this merge's rows, so it is collapsed to
                            // one row: Up keeps the top and Down keeps the bottom; no further
                            // merges are checked.
                            if (row >= item.Row && lastRow <= item.Row2)
                            {
                                if (direction == ExpandDirection.Up)
                                {
                                    lastRow = row;
                                }
                                else
                                {
                                    row = lastRow;
                                }

                                break;
                            }

                            // An anchor inside a merge but below its first row is moved to the
                            // merge edge that matches the reference's edge. Up tries the bottom
                            // edge first and Down tries the top edge first.
                            if (item.Row < baseRow && baseRow <= item.Row2)
                            {
                                if (direction == ExpandDirection.Up)
                                {
                                    if (item.Row2 == reference.Row2)
                                    {
                                        baseRow = item.Row2;
                                    }
                                    else if (item.Row == reference.Row)
                                    {
                                        baseRow = item.Row;
                                    }
                                }
                                else
                                {
                                    if (item.Row == reference.Row)
                                    {
                                        baseRow = item.Row;
                                    }
                                    else if (item.Row2 == reference.Row2)
                                    {
                                        baseRow = item.Row2;
                                    }
                                }
                            }
                        }
                        break;
                    case ExpandDirection.Left:
                    case ExpandDirection.Right:
                        for (int i = 0; i < mergedCells.Length; i++)
                        {
                            Reference item = mergedCells[i];
                            // Column counterpart of the row check above: a range inside one
                            // merge's columns collapses to a single column.
                            if (col >= item.Column && lastCol <= item.Column2)
                            {
                                if (direction == ExpandDirection.Left)
                                {
                                    lastCol = col;
                                }
                                else
                                {
                                    col = lastCol;
                                }

                                break;
                            }

                            if (item.Column < baseCol && baseCol <= item.Column2)
                            {
                                if (direction == ExpandDirection.Left)
                                {
                                    if (item.Column2 == reference.Column2)
                                    {
                                        baseCol = item.Column2;
                                    }
                                    else if (item.Column == reference.Column)
                                    {
                                        baseCol = item.Column;
                                    }
                                }
                                else
                                {
                                    if (item.Column == reference.Column)
                                    {
                                        baseCol = item.Column;
                                    }
                                    else if (item.Column2 == reference.Column2)
                                    {
                                        baseCol = item.Column2;
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // Single-cell step: the helpers receive the anchor, the layout model for the axis
            // being changed, and the perpendicular bounds for their own merge lookups.
            if (nextCell)
            {
                switch (direction)
                {
                    case ExpandDirection.Up:
                        ExtendNextCellPrev(baseRow, rowLayoutModel, ref row, ref lastRow, false, layoutManager, col, lastCol);
                        break;
                    case ExpandDirection.Down:
                        ExtendNextCellNext(baseRow, rowLayoutModel, ref row, ref lastRow, false, layoutManager, col, lastCol);
                        break;
                    case ExpandDirection.Left:
                        ExtendNextCellPrev(baseCol, colLayoutModel, ref col, ref lastCol, true, layoutManager, row, lastRow);
                        break;
                    case ExpandDirection.Right:
                        ExtendNextCellNext(baseCol, colLayoutModel, ref col, ref lastCol, true, layoutManager, row, lastRow);
                        break;
                }
            }
            else
            {
                // Jump mode: the moving edge travels to the next data boundary in the anchor's row
                // or column, and the layout model is used to step over indices absent from it.
                switch (direction)
                {
                    case ExpandDirection.Left:
                        if (colLayoutModel.Count > 0)
                        {
                            // Nothing is done when the range already spans every column, unless
                            // the anchor is in column 0.
                            if (col != 0 || lastCol != sheet.ColumnCount - 1 || baseCol == 0)
                            {
                                // anchor here holds the moving edge, not the fixed cell: the start
                                // when the anchor is on the last column, otherwise the end.
                                int anchor = baseCol == lastCol ? col : lastCol;
                                int findIndex = Math.Max(0, baseRow);
                                // The search runs along the anchor's row from the moving edge; its
                                // boolean arguments are switched inside the loop to change how the
                                // next search behaves.
                                int findCol = sheet.PreviousNonEmptyColumnInRow(findIndex, anchor, true, false, true);

                                // Repeats until findCol is present in the layout model. The
                                // complement of a negative view index gives the model position
                                // next to the missing column, and that column is taken directly
                                // when it holds data before the edge; otherwise the search is run
                                // again from findCol.
                                while (true)
                                {
                                    if (findCol < 0)
                                    {
                                        findCol = 0;
                                    }

                                    int viewCol = colLayoutModel.GetViewIndex(findCol);
                                    if (viewCol >= 0)
                                    {
                                        break;
                                    }

                                    // At column 0 with nothing earlier, the first column in the
                                    // model at or after it is taken and the loop ends.
                                    if (findCol <= 0)
                                    {
                                        viewCol = ~viewCol;
                                        findCol = colLayoutModel.GetModelIndex(viewCol);
                                        break;
                                    }

                                    viewCol = ~viewCol;
                                    if (viewCol >= 0)
                                    {
                                        int modelCol = colLayoutModel.GetModelIndex(viewCol);
                                        if (modelCol < anchor)
                                        {
                                            if (sheet.IsEmpty(findIndex, modelCol))
                                            {
                                                findCol = sheet.PreviousNonEmptyColumnInRow(findIndex, findCol, false, false, true);
                                            }
                                            else
                                            {
                                                findCol = modelCol;
                                            }
                                            continue;
                                        }

                                        if (modelCol == anchor)
                                        {
                                            findCol = sheet.PreviousNonEmptyColumnInRow(findIndex, findCol, false, false, true);
                                            continue;
                                        }
                                    }

                                    findCol = sheet.PreviousNonEmptyColumnInRow(findIndex, findCol, true, false, true);
                                }

                                // The result lies left of the start, so the range now runs from
                                // findCol to the fixed edge. Example: columns 2..9 with anchor 9
                                // and data found at 0 gives 0..9.
                                if (findCol < col)
                                {
                                    int temp = anchor == col ? lastCol : col;

                                    if (findCol <= temp)
                                    {
                                        col = findCol;
                                        lastCol = temp;
                                    }
                                    else
                                    {
                                        col = temp;
                                        lastCol = findCol;
                                    }
                                }
                                else if (findCol >= baseCol)
                                {
                                    // The result lies between the anchor and the old end, so the
                                    // range shrinks. Example: 2..9 with anchor 2 and data at 5
                                    // gives 2..5.
                                    lastCol = findCol;
                                }
                            }
                        }
                        break;
                    // Up is the row version of Left: the search runs down the anchor's column, and
                    // the same loop moves onto rows present in the layout model.
                    case ExpandDirection.Up:
                        if (rowLayoutModel.Count > 0)
                        {
                            if (row != 0 || lastRow != sheet.RowCount - 1 || baseRow == 0)
                            {
                                // anchor again names the moving edge: the start when the anchor is
                                // on the last row, otherwise the end.
                                int anchor = baseRow == lastRow ? row : lastRow;
                                int findIndex = Math.Max(0, baseCol);
                                int findRow = sheet.PreviousNonEmptyRowInColumn(findIndex, anchor, true);
                                while (true)
                                {
                                    if (findRow < 0)
                                    {
                                        findRow = 0;
                                    }

                                    int viewRow = rowLayoutModel.GetViewIndex(findRow);
                                    if (viewRow >= 0)
                                    {
                                        break;
                                    }

                                    if (findRow <= 0)
                                    {
                                        viewRow = ~viewRow;
                                        findRow = rowLayoutModel.GetModelIndex(viewRow);
                                        break;
                                    }

                                    viewRow = ~viewRow;

                                    if (viewRow >= 0)
                                    {
                                        int modelRow = rowLayoutModel.GetModelIndex(viewRow);
                                        if (modelRow < anchor)
                                        {
                                            if (sheet.IsEmpty(modelRow, findIndex))
                                            {
                                                findRow = sheet.PreviousNonEmptyRowInColumn(findIndex, findRow, false);
                                            }
                                            else
                                            {
                                                findRow = modelRow;
                                            }
                                            continue;
                                        }

                                        if (modelRow == anchor)
                                        {
                                            findRow = sheet.PreviousNonEmptyRowInColumn(findIndex, findRow, false);
                                            continue;
                                        }
                                    }

                                    findRow = sheet.PreviousNonEmptyRowInColumn(findIndex, findRow, true);
                                }

                                // Grow upward past the start, or else shrink the end down toward
                                // the anchor, exactly as the Left case does for columns.
                                if (findRow < row)
                                {
                                    int temp = anchor == row ? lastRow : row;
                                    if (findRow <= temp)
                                    {
                                        row = findRow;
                                        lastRow = temp;
                                    }
                                    else
                                    {
                                        row = temp;
                                        lastRow = findRow;
                                    }
                                }
                                else if (findRow >= baseRow)
                                {
                                    lastRow = findRow;
                                }
                            }
                        }
                        break;
                    // Right jumps the moving edge forward along the anchor's row.
                    case ExpandDirection.Right:
                        if (colLayoutModel.Count > 0)
                        {
                            // Skipped when the range already spans every column, unless the anchor
                            // is on the last column.
                            if (col != 0 || lastCol != sheet.ColumnCount - 1 || baseCol == sheet.ColumnCount - 1)
                            {
                                // The moving edge is the end when the anchor sits on the start,
                                // otherwise the start.
                                int anchor = baseCol == col ? lastCol : col;
                                int findIndex = Math.Max(0, baseRow);
                                int findCol = sheet.NextNonEmptyColumnInRow(findIndex, anchor, true, true);
                                int viewCol;

                                // viewCol leaves the loop holding a model column, not a view
                                // index; each exit assigns a column number to it.
                                while (true)
                                {
                                    if (findCol < 0)
                                    {
                                        findCol = sheet.ColumnCount - 1;
                                    }

                                    // A column present in the layout model ends the search, with
                                    // that column as the result.
                                    viewCol = colLayoutModel.GetViewIndex(findCol);
                                    if (viewCol >= 0)
                                    {
                                        viewCol = findCol;
                                        break;
                                    }

                                    // For a column absent from the model, the complement is the
                                    // next position in the model; modelCol first takes the column
                                    // just before it.
                                    viewCol = ~viewCol;
                                    int modelCol = colLayoutModel.GetModelIndex(viewCol - 1);

                                    if (viewCol < colLayoutModel.Count)
                                    {
                                        // If that earlier column lies before the edge, at or past
                                        // findCol, or is empty, the next column in the model is
                                        // used instead, followed by a further search when it is
                                        // empty too.
                                        if (modelCol < anchor || modelCol >= findCol || sheet.IsEmpty(findIndex, modelCol))
                                        {
                                            modelCol = colLayoutModel.GetModelIndex(viewCol);
                                            if (sheet.IsEmpty(findIndex, modelCol))
                                            {
                                                modelCol = sheet.NextNonEmptyColumnInRow(findIndex, modelCol, false, true);
                                            }
                                        }
                                    }

                                    // A candidate past the edge, or a failed (-1) search, is fed
                                    // back into the loop; -1 becomes the last column on the next
                                    // pass.
                                    if (modelCol < 0 || modelCol > anchor)
                                    {
                                        findCol = modelCol;
                                        continue;
                                    }

                                    // At the last sheet column the result is the last column in
                                    // the model before the insertion position.
                                    if (findCol >= sheet.ColumnCount - 1)
                                    {
                                        viewCol--;
                                        viewCol = colLayoutModel.GetModelIndex(viewCol);
                                        break;
                                    }

                                    // Otherwise the search moves on from findCol; if it finds
                                    // nothing, the previous column in the model is used when it
                                    // lies past the edge, and -1 is stored otherwise.
                                    modelCol = sheet.NextNonEmptyColumnInRow(findIndex, findCol, true, true);
                                    if (modelCol == -1)
                                    {
                                        viewCol--;
                                        modelCol = colLayoutModel.GetModelIndex(viewCol);
                                        if (modelCol > anchor)
                                        {
                                            findCol = modelCol;
                                        }
                                        else
                                        {
                                            findCol = -1;
                                        }
                                    }
                                    else
                                    {
                                        findCol = modelCol;
                                    }
                                }

                                // Growing past the end: the range runs from the fixed edge to the
                                // result. Example: 2..4 with anchor 2 and data at 8 gives 2..8.
                                if (viewCol > lastCol)
                                {
                                    int temp = anchor == col ? lastCol : col;
                                    if (temp <= viewCol)
                                    {
                                        col = temp;
                                        lastCol = viewCol;
                                    }
                                    else
                                    {
                                        col = viewCol;
                                        lastCol = temp;
                                    }
                                }
                                else if (viewCol <= baseCol)
                                {
                                    // The result is at or before the anchor, so the start moves to
                                    // it and the range shrinks toward the anchor.
                                    col = viewCol;
                                }
                            }
                        }
                        break;
                    // Down is the row version of Right: it searches down the anchor's column and
                    // uses the row layout model.
                    case ExpandDirection.Down:
                        if (rowLayoutModel.Count > 0)
                        {
                            if (row != 0 || lastRow != sheet.RowCount - 1 || baseRow == sheet.RowCount - 1)
                            {
                                // The moving edge is the end when the anchor sits on the start
                                // row, otherwise the start.
                                int anchor = baseRow == row ? lastRow : row;
                                int findIndex = Math.Max(0, baseCol);
                                int findRow = sheet.NextNonEmptyRowInColumn(findIndex, anchor, true);
                                int viewRow;

                                while (true)
                                {
                                    if (findRow < 0)
                                    {
                                        findRow = sheet.RowCount - 1;
                                    }

                                    viewRow = rowLayoutModel.GetViewIndex(findRow);
                                    if (viewRow >= 0)
                                    {
                                        viewRow = findRow;
                                        break;
                                    }

                                    viewRow = ~viewRow;
                                    int modelRow = rowLayoutModel.GetModelIndex(viewRow - 1);

                                    if (viewRow < rowLayoutModel.Count)
                                    {
                                        if (modelRow < anchor || modelRow >= findRow || sheet.IsEmpty(modelRow, findIndex))
                                        {
                                            modelRow = rowLayoutModel.GetModelIndex(viewRow);
                                            if (sheet.IsEmpty(modelRow, findIndex))
                                            {
                                                modelRow = sheet.NextNonEmptyRowInColumn(findIndex, modelRow, false);
                                            }
                                        }
                                    }

                                    if (modelRow < 0 || modelRow > anchor)
                                    {
                                        findRow = modelRow;
                                        continue;
                                    }

                                    if (findRow >= sheet.RowCount - 1)
                                    {
                                        viewRow--;
                                        viewRow = rowLayoutModel.GetModelIndex(viewRow);
                                        break;
                                    }

                                    modelRow = sheet.NextNonEmptyRowInColumn(findIndex, findRow, true);
                                    if (modelRow < 0)
                                    {
                                        viewRow--;
                                        modelRow = rowLayoutModel.GetModelIndex(viewRow);
                                        if (modelRow > anchor)
                                        {
                                            findRow = modelRow;
                                        }
                                        else
                                        {
                                            findRow = -1;
                                        }
                                    }
                                    else
                                    {
                                        findRow = modelRow;
                                    }
                                }

                                // Same grow-or-shrink rule as Right, applied to rows.
                                if (viewRow > lastRow)
                                {
                                    int temp = anchor == row ? lastRow : row;
                                    if (temp <= viewRow)
                                    {
                                        row = temp;
                                        lastRow = viewRow;
                                    }
                                    else
                                    {
                                        row = viewRow;
                                        lastRow = temp;
                                    }
                                }
                                else if (viewRow <= baseRow)
                                {
                                    row = viewRow;
                                }
                            }
                        }
                        break;
                }
            }

            // After the move, a range that intersects a merge is normalised so that it never cuts
            // through a merge.
            if (row != int.MaxValue - 1 && layoutManager.FindMergedCell(row, col, lastRow, lastCol, out Reference mergedCell))
            {
                Reference mergedRange = Reference.Empty;
                bool isTopLeft = layoutManager.FindMergedCell(row, col, out mergedRange);
                // A range that is exactly the merge starting at its top-left cell collapses to
                // that top-left cell.
                if (isTopLeft && row == mergedRange.Row && col == mergedRange.Column && lastRow == mergedRange.Row2 && lastCol == mergedRange.Column2)
                {
                    lastRow = mergedRange.Row;
                    lastCol = mergedRange.Column;
                }
                else if (!isTopLeft || !mergedRange.Equals(mergedCell))
                {
                    // Otherwise, when the top-left cell is in no merge or in a different one, the
                    // range is replaced by the intersecting merge found by the lookup.
                    row = mergedCell.Row;
                    lastRow = mergedCell.Row2;
                    col = mergedCell.Column;
                    lastCol = mergedCell.Column2;
                }
            }

            // The relation flags of both corners are adjusted below, and full spans are turned
            // back into -1 to match the input convention.
            CellRelation r1 = reference.TopLeft.Relation, r2 = reference.BottomRight.Relation;
            if (direction == ExpandDirection.Up || direction == ExpandDirection.Down)
            {
                // Vertical moves that cover every row: if every column is covered as well, the
                // columns become -1 and AbsoluteRow is cleared; otherwise the rows become -1 and
                // AbsoluteColumn is cleared.
                if (row == 0 && lastRow == sheet.RowCount - 1)
                {
                    if (col == 0 && lastCol == sheet.ColumnCount - 1)
                    {
                        col = lastCol = -1;
                        r1 &= ~CellRelation.AbsoluteRow;
                        r2 &= ~CellRelation.AbsoluteRow;
                    }
                    else
                    {
                        row = lastRow = -1;
                        r1 &= ~CellRelation.AbsoluteColumn;
                        r2 &= ~CellRelation.AbsoluteColumn;
                    }
                }
                else if ((r1 & CellRelation.AbsoluteRow) != 0 && (r1 & CellRelation.AbsoluteColumn) == 0)
                {
                    // A partial vertical range that came from a -1 row and has only AbsoluteRow
                    // set gains AbsoluteColumn on both corners.
                    if (reference.TopLeft.Row == -1)
                    {
                        r1 |= CellRelation.AbsoluteColumn;
                        r2 |= CellRelation.AbsoluteColumn;
                    }
                }
            }
            else if (col == 0 && lastCol == sheet.ColumnCount - 1)
            {
                // Horizontal moves that cover every column: the columns become -1. When the rows
                // are also full, AbsoluteColumn is added if AbsoluteRow was set.
                if (row == 0 && lastRow == sheet.RowCount - 1)
                {
                    col = lastCol = -1;
                    if ((r1 & CellRelation.AbsoluteRow) != 0)
                    {
                        r1 |= CellRelation.AbsoluteColumn;
                        r2 |= CellRelation.AbsoluteColumn;
                    }
                }
                else
                {
                    // Columns become -1 while the rows stay concrete, and AbsoluteRow is dropped
                    // from both corners.
                    col = lastCol = -1;
                    r1 &= ~CellRelation.AbsoluteRow;
                    r2 &= ~CellRelation.AbsoluteRow;

                }
            }
            else if (row == 0 && lastRow == sheet.RowCount - 1)
            {
                // A horizontal move that covers every row stores -1 rows. If the source did not
                // use -1 rows and had any flag set, both corners are reduced to AbsoluteRow only.
                row = lastRow = -1;
                if (reference.TopLeft.Row != -1 && r1 != CellRelation.None)
                {
                    r1 = CellRelation.AbsoluteRow;
                    r2 = CellRelation.AbsoluteRow;
                }
            }
            else if ((r1 & (CellRelation.AbsoluteRow | CellRelation.AbsoluteColumn)) != 0)
            {
                // For a plain range, any absolute flag on the top-left corner makes both corners
                // fully absolute.
                r1 = CellRelation.AbsoluteRow | CellRelation.AbsoluteColumn;
                r2 = CellRelation.AbsoluteRow | CellRelation.AbsoluteColumn;
            }

            // The result uses the possibly -1 bounds and the adjusted flags; the input reference
            // itself is left unchanged.
            return new GrapeCity.CalcEngine.RangeReference(row, col, r1, lastRow, lastCol, r2);
        }
    }
}
