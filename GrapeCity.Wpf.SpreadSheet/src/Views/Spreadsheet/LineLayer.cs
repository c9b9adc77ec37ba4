/*
 * Keeps the border and gridline visuals for one viewport as a two-level canvas tree. The layer
 * holds one row presenter per row that owns lines, each row holds one cell presenter per column
 * that owns lines, and each cell presenter holds up to six line objects, one per border slot. A
 * top or bottom line is owned by the cell where it starts and may span columns to the right; a
 * left or right line is owned by its top cell and may span rows downward, so lookups walk left or
 * upward to find the owner. Draw hands a range to BorderLineLayoutEngine and then cuts lines
 * around merged ranges. Clear, Scroll and the merge pass remove lines by splitting a span into the
 * pieces before and after a range and moving the later piece to a new owner, while measure and
 * arrange position everything from the layout models minus the scroll offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet.Printing;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Children must hold only RowBorderPresenter instances in ascending RowIndex order, and each
    /// row's cells must be in ascending Column order. Every lookup below is a binary search over
    /// those lists and casts the children without checking, so inserting out of order or adding
    /// another element type breaks every find, split and clear.
    /// </summary>
    internal abstract class LineLayer : UILayer
    {
        /// <summary>
        /// HORIZONTAL/VERTICAL and DIAGONAL_UP/DIAGONAL_DOWN reuse the same values 0 and 1, so a
        /// value only has meaning together with the pair it was taken from.
        /// </summary>
        public const int HORIZONTAL = 0;
        public const int VERTICAL = 1;
        public const int DIAGONAL_UP = 0;
        public const int DIAGONAL_DOWN = 1;

        #region constructor

        public LineLayer(Viewport viewport)
            : base(viewport)
        {
            // With hit testing off, pointer input is not captured by the line visuals. Aliased
            // edge mode makes WPF render the line edges of this layer and its descendants without
            // anti-aliasing.
            IsHitTestVisible = false;
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        #endregion

        #region Object Model

        #region Clear

        /// <summary>
        /// Removes the line segments of a cell block by calling ClearCellInRange for each cell. The
        /// caller's whole block is passed as the split range, so a line crossing the block loses
        /// the whole crossed part in one split, and the piece beyond the block is moved to the
        /// first row or column after it.
        /// </summary>
        public override void Clear(int startRow, int startColumn, int endRow, int endColumn)
        {
            UIElementCollection children = Children;
            var count = children.Count;

            // The untouched bounds are kept as the split range, while the loop bounds below are
            // narrowed to rows that actually have presenters.
            var startRow0 = startRow;
            var startColumn0 = startColumn;
            var endRow0 = endRow;
            var endColumn0 = endColumn;

            // All splits in this call share one painting context. The layout engine's
            // StartPainting is matched by StopPainting only after the invalidation at the end, so
            // both stay paired even when there are no presenters.
            var paintingContext = new PaintingContext(Viewport);
            paintingContext.Viewport.BorderLayoutEngine.StartPainting();
            
          
            // With no row presenters nothing is split, but the layer is still invalidated.
            if (count != 0)
            {

                var rowPresenter = children[0] as RowBorderPresenter;

                if (rowPresenter != null)
                {
                    var startRowIndex = rowPresenter.RowIndex;

                    // Rows above the first presenter own no lines, so the loop starts no earlier
                    // than that presenter's row.
                    if (startRow < startRowIndex)
                    {
                        startRow = startRowIndex;
                    }
                    // startRowIndex is reused here for the last presenter's row; with a single
                    // presenter it stays at that presenter's row.
                    if (count > 1)
                    {
                        rowPresenter = children[count - 1] as RowBorderPresenter;
                        if (rowPresenter != null)
                        {
                            startRowIndex = rowPresenter.RowIndex;
                        }
                    }
                    // Example: presenters for rows 5..20 and Clear(0, 0, 100, 3) give startRow 5
                    // and endRow Math.Max(5, 20) = 20. Rows 5..20 are visited in columns 0..3,
                    // each call still using 0..100 as its row split range.
                    if (endRow > startRowIndex)
                    {
                        endRow = Math.Max(startRow, startRowIndex);
                    }
                }
                
                for (var row = startRow; row <= endRow; row++)
                {
                    for (var col = startColumn; col <= endColumn; col++)
                    {
                        ClearCellInRange(paintingContext, row, col, startRow0, startColumn0, endRow0, endColumn0);
                    }
                }

            }

            // The bool overload also walks every row presenter, invalidating its arrange and
            // resetting its IsDirty flag.
            InvalidateMeasure();
            InvalidateArrange(true);
            paintingContext.Viewport.BorderLayoutEngine.StopPainting();


        }
        #endregion

        #region DrawVerticalLines

        /// <summary>
        /// Redraws the lines of one row across columns column..column2. The old lines are cut
        /// first, and the size passed to Draw is int.MaxValue in both directions, so size places no
        /// limit on the drawn area.
        /// </summary>
        public void DrawVerticalLines(PaintingContext context, int row, int column, int column2)
        {
            Clear(row, column, row, column2);
            Draw(context, row, column, row, column2, new Size(int.MaxValue, int.MaxValue));
        }

        #endregion

        #region ClearVerticalLines

        /// <summary>
        /// Removes the vertical lines between adjacent cells of one row within column..column2 and
        /// then refreshes the border information of every line that meets those cut segments. Those
        /// lines are the horizontal lines above and below the row, the vertical lines in the
        /// neighbouring rows, and the row's own diagonals. Layout is invalidated at the end.
        /// </summary>
        public void ClearVerticalLines(PaintingContext context, int row, int column, int column2)
        {
            // split vertical border
            for (var c = column; c < column2; c++)
            {
                // Split index and range end are both row, so a line crossing the boundary between
                // c and c + 1 loses only its segment in this row. Example: a line over rows 2..9
                // split at row 5 keeps 2..4 at its owner and moves 6..9 to row 6. The same
                // boundary can be stored as the right slot of c or the left slot of c + 1, so both
                // are cut.
                SplitVerticalBorder(context, row, c, BordersIndex.EdgeRight, row, row);
                SplitVerticalBorder(context, row, c + 1, BordersIndex.EdgeLeft, row, row);
            }
            var rowModel = Viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var columnModel = Viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            // Neighbour rows are clamped to the cell row layout model, so for row 0 the first loop
            // covers only row 0, and for the last row the second loop stops at that row.
            var startRow = Math.Max(0, row - 1);
            var endRow = Math.Min(rowModel.Count - 1, row + 1);
            var startColumn = Math.Max(0, column - 1);
            var endColumn = Math.Min(columnModel.Count - 1, column2 + 1);

            // Bottom lines of the row above and of this row are re-read first, then top lines of
            // this row and the row below. The owner found may lie left of column0, so a line is
            // refreshed only when its span ends at or after column.
            for (var row0 = startRow; row0 <= row; row0++)
            {
                for (var column0 = column; column0 <= column2; column0++)
                {
                    int rowIndex, cellIndex;
                    if (FindFirstCellIndexContainsHorizontalBorder(row0, column0, BordersIndex.EdgeBottom, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeBottom];
                        if (combobLine.EndCol >= column)
                        {
                            // Every refreshed line in this method has IsGetCellBorder set to false
                            // immediately before GetBorderInformation is called with this method's
                            // context.
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                }
            }

            for (var row0 = row; row0 <= endRow; row0++)
            {
                for (var column0 = column; column0 <= column2; column0++)
                {
                    int rowIndex, cellIndex;
                    if (FindFirstCellIndexContainsHorizontalBorder(row0, column0, BordersIndex.EdgeTop, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeTop];
                        if (combobLine.EndCol >= column)
                        {
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                }
            }

            // Vertical lines in the row directly above are refreshed for the same column
            // boundaries, in both the right slot of column0 and the left slot of column0 + 1. The
            // owner found may start higher up, so EndRow must reach row - 1 before the line is
            // touched.
            if (row > 0)
            {
                for (var column0 = column; column0 < column2; column0++)
                {
                    int rowIndex, cellIndex;

                    if (FindFirstCellIndexContainsVerticalBorder(row - 1, column0, BordersIndex.EdgeRight, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeRight];
                        if (combobLine.EndRow >= row - 1)
                        {
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                    if (FindFirstCellIndexContainsVerticalBorder(row - 1, column0 + 1, BordersIndex.EdgeLeft, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeLeft];
                        if (combobLine.EndRow >= row - 1)
                        {
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                }
            }
            // The same refresh for the row directly below, skipped when row is the last row of the
            // cell layout model.
            if (row < rowModel.Count - 1)
            {
                for (var column0 = column; column0 < column2; column0++)
                {
                    int rowIndex, cellIndex;

                    if (FindFirstCellIndexContainsVerticalBorder(row + 1, column0, BordersIndex.EdgeRight, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeRight];
                        if (combobLine.EndRow >= row + 1)
                        {
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                    if (FindFirstCellIndexContainsVerticalBorder(row + 1, column0 + 1, BordersIndex.EdgeLeft, out rowIndex, out cellIndex))
                    {
                        var presenter = (CellBorderPresenter)((RowBorderPresenter)Children[rowIndex]).Children[cellIndex];
                        var combobLine = presenter[BordersIndex.EdgeLeft];
                        if (combobLine.EndRow >= row + 1)
                        {
                            combobLine.IsGetCellBorder = false;
                            combobLine.GetBorderInformation(context);
                        }
                    }
                }
            }

            // Diagonal lines of every cell in the row are refreshed; cells without a presenter or
            // without a diagonal are skipped.
            for (var column0 = column; column0 <= column2; column0++)
            {
                var presenter = FindCellPresenter(row, column0);
                if (presenter != null)
                {
                    var combobLine = presenter[BordersIndex.DiagonalDown];
                    if (combobLine != null)
                    {
                        combobLine.IsGetCellBorder = false;
                        combobLine.GetBorderInformation(context);
                    }
                    combobLine = presenter[BordersIndex.DiagonalUp];
                    if (combobLine != null)
                    {
                        combobLine.IsGetCellBorder = false;
                        combobLine.GetBorderInformation(context);
                    }
                }
            }

            
            InvalidateMeasure();
            InvalidateArrange(true);
        }

        #endregion

        #region Default properties

        #region Visible

        /// <summary>
        /// Draw checks this before doing any work, so a subclass that returns false gets an empty
        /// layer from every Draw call.
        /// </summary>
        internal virtual bool Visible
        {
            get { return true; }
        }

        #endregion

        #endregion


        #region Draw

        /// <summary>
        /// An empty range, with the start after the end in either direction, or a hidden layer
        /// draws nothing. Otherwise the border layout engine fills this layer for the range first.
        /// The merge pass runs afterwards and can only cut lines that already exist.
        /// </summary>
        public override void Draw(PaintingContext context, int startRow, int startColumn, int maxRow,
            int maxCol, Size availableSize)
        {
            if (startRow > maxRow || startColumn > maxCol || !Visible)
            {
                return;
            }
            BorderLineLayoutEngine.DrawBorderGridLine(this, context, startRow, startColumn, maxRow,
                maxCol, availableSize);
            ProcessMergeCell(context, startRow, startColumn, maxRow, maxCol);

        }

        #region ProcessMergeCell

        /// <summary>
        /// Manually merged ranges are processed first, then automatically merged ones; a null list
        /// is skipped.
        /// </summary>
        private void ProcessMergeCell(PaintingContext context, int startRow, int startCol, int maxRow, int maxCol)
        {
            var mergedCells = Viewport.DisplayMergedCells;
            if (mergedCells != null)
            {
                ProcessMergeCell(context, startRow, startCol, maxRow, maxCol, mergedCells);
            }
            mergedCells = Viewport.DisplayAutoMergedCells;
            if (mergedCells != null)
            {
                ProcessMergeCell(context,startRow,startCol,maxRow,maxCol,mergedCells);
            }
        }

        /// <summary>
        /// For every merge that intersects the drawn range, cuts the line segments that fall inside
        /// the merge. The merge is clipped to the viewport and the interior boundaries are split
        /// with the merge's row or column span as the split range. Diagonals are removed from every
        /// non-anchor cell. Finally, the anchor's diagonals are stretched to the merge's full
        /// extent.
        /// </summary>
        private void ProcessMergeCell(PaintingContext context, int startRow, int startCol, int maxRow, int maxCol, Reference[] displayMergeCells)
        {
            var viewport = Viewport;
            var startRowOfViewport = viewport.Row;
            var endRowOfViewport = viewport.Row2;
            var startColumnOfViewport = viewport.Column;
            var endColumnOfViewport = viewport.Column2;

            for (var j = 0; j < displayMergeCells.Length; j++)
            {
                var mergeRange = displayMergeCells[j];
                if (mergeRange.IsIntersected(startRow, startCol, maxRow, maxCol))
                {
                    // Clipping keeps only the visible part of the merge. Example: a merge over
                    // rows 2..40 in a viewport showing rows 10..30 is handled as rows 10..30.
                    var startRowOfMergedCells = Math.Max(mergeRange.Row, startRowOfViewport);
                    var endRowOfMergedCells = Math.Min(mergeRange.Row2, endRowOfViewport);
                    var startColumnOfMergedCells = Math.Max(mergeRange.Column, startColumnOfViewport);
                    var endColumnOfMergedCells = Math.Min(mergeRange.Column2, endColumnOfViewport);
                    // Three shapes follow: at least three clipped rows and three columns, at least
                    // three rows with at most two columns, and at most two rows. Example: rows
                    // 2..4 by columns 1..3 takes the first branch.
                    if (endRowOfMergedCells > startRowOfMergedCells + 1)
                    {
                        if (endColumnOfMergedCells > startColumnOfMergedCells + 1)
                        {
                            // The interior cells are cleared in one call whose split range is only
                            // the interior. For rows 2..4 and columns 1..3 this is cell (3, 2),
                            // whose four sides are all inside the merge.
                            Clear(startRowOfMergedCells + 1, startColumnOfMergedCells + 1, endRowOfMergedCells - 1, endColumnOfMergedCells - 1);
                            // Clearing the interior leaves the vertical boundaries inside the top
                            // and bottom rows. Each one is cut from both slots, with the merge's
                            // row span as the range. For columns 1..3 that is the right slots of
                            // columns 1 and 2 and the left slots of columns 2 and 3, in rows 2 and
                            // 4.
                            for (var col = startColumnOfMergedCells; col <= endColumnOfMergedCells; col++)
                            {
                                if (col < endColumnOfMergedCells)
                                {
                                    SplitVerticalBorder(context, startRowOfMergedCells, col, BordersIndex.EdgeRight, startRowOfMergedCells, endRowOfMergedCells);
                                    SplitVerticalBorder(context, endRowOfMergedCells, col, BordersIndex.EdgeRight, startRowOfMergedCells, endRowOfMergedCells);
                                }
                                if (col > startColumnOfMergedCells)
                                {
                                    SplitVerticalBorder(context, startRowOfMergedCells, col, BordersIndex.EdgeLeft, startRowOfMergedCells, endRowOfMergedCells);
                                    SplitVerticalBorder(context, endRowOfMergedCells, col, BordersIndex.EdgeLeft, startRowOfMergedCells, endRowOfMergedCells);
                                }
                            }
                            // Likewise, the horizontal boundaries inside the leftmost and
                            // rightmost columns are cut from both slots, with the merge's column
                            // span as the range.
                            for (var row = startRowOfMergedCells; row <= endRowOfMergedCells; row++)
                            {
                                if (row < endRowOfMergedCells)
                                {
                                    SplitHorizontalBorder(context, row, startColumnOfMergedCells, BordersIndex.EdgeBottom, startColumnOfMergedCells, endColumnOfMergedCells);
                                    SplitHorizontalBorder(context, row, endColumnOfMergedCells, BordersIndex.EdgeBottom, startColumnOfMergedCells, endColumnOfMergedCells);
                                }
                                if (row > startRowOfMergedCells)
                                {
                                    SplitHorizontalBorder(context, row, startColumnOfMergedCells, BordersIndex.EdgeTop, startColumnOfMergedCells, endColumnOfMergedCells);
                                    SplitHorizontalBorder(context, row, endColumnOfMergedCells, BordersIndex.EdgeTop, startColumnOfMergedCells, endColumnOfMergedCells);
                                }
                            }
                        }
                        else
                        {
                            // With at most two columns, the single vertical boundary is cut in
                            // every row, but only when there are exactly two columns. Each
                            // horizontal boundary between consecutive rows is cut in the first and
                            // last column, which are the same column when only one is visible.
                            for (var row = startRowOfMergedCells; row <= endRowOfMergedCells; row++)
                            {
                                if (endColumnOfMergedCells == startColumnOfMergedCells + 1)
                                {
                                    SplitVerticalBorder(context, row, startColumnOfMergedCells, BordersIndex.EdgeRight, startRowOfMergedCells, endRowOfMergedCells);
                                    SplitVerticalBorder(context, row, endColumnOfMergedCells, BordersIndex.EdgeLeft, startRowOfMergedCells, endRowOfMergedCells);
                                }
                                if (row > startRowOfMergedCells)
                                {
                                    SplitHorizontalBorder(context, row, startColumnOfMergedCells, BordersIndex.EdgeTop, startColumnOfMergedCells, endColumnOfMergedCells);
                                    SplitHorizontalBorder(context, row, endColumnOfMergedCells, BordersIndex.EdgeTop, startColumnOfMergedCells, endColumnOfMergedCells);
                                }
                                if (row < endRowOfMergedCells)
                                {
                                    SplitHorizontalBorder(context, row, startColumnOfMergedCells, BordersIndex.EdgeBottom, startColumnOfMergedCells, endColumnOfMergedCells);
                                    SplitHorizontalBorder(context, row, endColumnOfMergedCells, BordersIndex.EdgeBottom, startColumnOfMergedCells, endColumnOfMergedCells);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With at most two rows, the horizontal boundary between them is cut in
                        // every column when there are exactly two. Each vertical boundary between
                        // consecutive columns is cut in the first row and, if present, the second.
                        // A clipped single cell matches no condition here and cuts nothing.
                        for (var col = startColumnOfMergedCells; col <= endColumnOfMergedCells; col++)
                        {
                            if (endRowOfMergedCells == startRowOfMergedCells + 1)
                            {
                                SplitHorizontalBorder(context, startRowOfMergedCells, col, BordersIndex.EdgeBottom, startColumnOfMergedCells, endColumnOfMergedCells);
                                SplitHorizontalBorder(context, endRowOfMergedCells, col, BordersIndex.EdgeTop, startColumnOfMergedCells, endColumnOfMergedCells);
                            }
                            if (col > startColumnOfMergedCells)
                            {
                                SplitVerticalBorder(context, startRowOfMergedCells, col, BordersIndex.EdgeLeft, startRowOfMergedCells, endRowOfMergedCells);
                                if (endRowOfMergedCells == startRowOfMergedCells + 1)
                                {
                                    SplitVerticalBorder(context, endRowOfMergedCells, col, BordersIndex.EdgeLeft, startRowOfMergedCells, endRowOfMergedCells);
                                }
                            }
                            if (col < endColumnOfMergedCells)
                            {
                                SplitVerticalBorder(context, startRowOfMergedCells, col, BordersIndex.EdgeRight, startRowOfMergedCells, endRowOfMergedCells);
                                if (endRowOfMergedCells == startRowOfMergedCells + 1)
                                {
                                    SplitVerticalBorder(context, endRowOfMergedCells, col, BordersIndex.EdgeRight, startRowOfMergedCells, endRowOfMergedCells);
                                }
                            }
                        }
                    }
                    // Only the anchor, the merge's top-left cell, keeps its diagonals. When the
                    // anchor is clipped out of the viewport, every visible cell of the merge loses
                    // its diagonals.
                    for (var row = startRowOfMergedCells; row <= endRowOfMergedCells; row++)
                    {
                        for (var col = startColumnOfMergedCells; col <= endColumnOfMergedCells; col++)
                        {
                            if (row == mergeRange.Row && col == mergeRange.Column)
                            {
                                continue;
                            }
                            var presenter = FindCellPresenter(row, col);
                            if (presenter != null)
                            {
                                presenter[BordersIndex.DiagonalDown] = null;
                                presenter[BordersIndex.DiagonalUp] = null;
                            }
                        }
                    }
                }

                //设置合并单元格的右下边框区域
                var cellPresenter = FindCellPresenter(mergeRange.Row, mergeRange.Column);
                // This runs for every merge in the array, whether or not it intersected the drawn
                // range. The anchor's diagonal lines get the merge's full end row and column, so a
                // single line crosses the whole merged area. Assigning the same object back
                // through the indexer removes it from the presenter's children and adds it again.
                if (cellPresenter != null)
                {
                    var diagonalUpLine = cellPresenter[BordersIndex.DiagonalUp];
                    if (diagonalUpLine != null)
                    {
                        diagonalUpLine.EndRow = mergeRange.Row2;
                        diagonalUpLine.EndCol = mergeRange.Column2;
                        cellPresenter[BordersIndex.DiagonalUp] = diagonalUpLine;
                    }
                    var line = cellPresenter[BordersIndex.DiagonalDown];
                    if (line != null)
                    {
                        line.EndRow = mergeRange.Row2;
                        line.EndCol = mergeRange.Column2;
                        cellPresenter[BordersIndex.DiagonalDown] = line;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region MeasureOverride

        /// <summary>
        /// Before any row is measured, every cell presenter re-reads the border information of all
        /// its lines, bracketed by the layout engine's StartPainting and StopPainting. Each row is
        /// offered the full available width and its own height, so a row of height 20 in an
        /// 800-wide layer is measured at 800 by 20. The layer always reports the whole available
        /// size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var viewport = Viewport;
            var type = viewport.ViewportType;

            UIElementCollection children = Children;
            var layoutData = viewport.Spread.LayoutData;
            var rowModel = layoutData.GetRowLayoutModel(type);
            PaintingContext paintingContext = new PaintingContext(Viewport);
            paintingContext.Viewport.BorderLayoutEngine.StartPainting();

            for (int i = 0, length = children.Count; i < length; i++)
            {
                var rowPresenter = (RowBorderPresenter)children[i];
                var row = rowPresenter.RowIndex;
                
                UIElementCollection cellPresenters = rowPresenter.Children;
                for (var j = 0; j < cellPresenters.Count; j++)
                {
                    var cellPresenter = (CellBorderPresenter)cellPresenters[j];
                    cellPresenter.GetBorderInformation(paintingContext);
                }

                // rowModel[row] would not be a real row for the new-row presenter with index
                // int.MaxValue - 1, so the new-row height is used for it.
                var rowHeight = row == int.MaxValue - 1
                    ? viewport.Spread.GetNewRowHeight(viewport.GetMajorWorksheet())
                    : rowModel[row].Size;
                children[i].Measure(new Size(availableSize.Width, rowHeight));
            }
            paintingContext.Viewport.BorderLayoutEngine.StopPainting();
            return availableSize;
        }

        #endregion

        #region ArrangeOverride

        /// <summary>
        /// Rows are placed in layer coordinates. x is the start of the viewport's first column
        /// minus OffsetX, the same for every row; y is the row's start minus OffsetY, and the
        /// height comes from the row model. Example: a first column at 300 with OffsetX 20 and a
        /// row at 500 with OffsetY 40 give a rectangle at (280, 460).
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var viewport = Viewport;
            var type = viewport.ViewportType;
            var columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(type);
            var layoutModel = viewport.Spread.LayoutData.GetRowLayoutModel(type);
            
            var offsetX = viewport.OffsetX;
            var offsetY = viewport.OffsetY;
            var colIndex = viewport.Column;
            var layoutModelStart = columnModel.GetStartPostion(colIndex);
            layoutModelStart -= offsetX;
            UIElementCollection presenters = Children;
            var width = arrangeSize.Width;

            double y;
            double height;
            for (int i = 0, length = presenters.Count; i < length; i++)
            {
                var presenter = (RowBorderPresenter)presenters[i];
                var presenterRow = presenter.RowIndex;
                if (presenterRow == int.MaxValue - 1)
                {
                    var sheet = viewport.GetMajorWorksheet();
                    height = viewport.Spread.GetNewRowHeight(sheet);
                    if (sheet.DataManager.NewRowPosition == NewRowPosition.Top)
                    {
                        // At the top position the new row is placed one height above its
                        // origin; at the bottom it sits after the last row, or at 0 when there are no
                        // rows.
                        y = -height;
                    }
                    else
                    {
                        var rowCount = layoutModel.Count;
                        y = rowCount == 0 ? 0 : layoutModel.GetEndPostion(rowCount - 1);
                    }
                }
                else
                {
                    y = layoutModel.GetStartPostion(presenterRow, out height);
                }
                // The new-row position is shifted by the same vertical offset as the data rows.
                y -= offsetY;

                presenter.Arrange(new Rect(layoutModelStart, y, width, height));
            }

            return arrangeSize;
        }

        #endregion

        #region Scroll

        /// <summary>
        /// Updates the lines after the viewport's first and last index on one axis change from
        /// oldIndex..oldIndex2 to newIndex..newIndex2. Lines that left the view are cleared, and
        /// only what entered is drawn. offset is added to the scrolled pixel distance, and nothing
        /// new is drawn when the resulting width or height is not positive. Measure and arrange are
        /// invalidated in every branch.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2,
                                    bool isHorizontal, double offset = 0)
        {
            var viewport = Viewport;
            var type = viewport.ViewportType;
            var layoutData = viewport.Spread.LayoutData;

            // While any merged range is on screen, no incremental update is made: every presenter
            // is discarded and the whole viewport is drawn again, so the merge pass sees the
            // complete visible area.
            if ((viewport.DisplayMergedCells != null) || (viewport.DisplayAutoMergedCells != null))
            {
                Children.Clear();
                var startRow = viewport.Row;
                var startColumn = viewport.Column;
                var endRow = viewport.Row2;
                var endColumn = viewport.Column2;
                bool drawNewRow = false;
                var availableSize = new Size(double.MaxValue, double.MaxValue);

                var layoutModel = layoutData.GetRowLayoutModel(type);

                // Row -1 means the new row is shown above row 0, and Row2 equal to the row count
                // means it is shown after the last row. The new row is drawn with the reserved
                // index int.MaxValue - 1, before the data rows in the first case and after them in
                // the second.
                if (viewport.Row == -1)
                {
                    startRow = 0;

                    Draw(context, int.MaxValue - 1, startColumn, int.MaxValue - 1, endColumn, availableSize);
                }
                else if (viewport.Row2 == layoutModel.Count)
                {
                    endRow = layoutModel.Count - 1;

                    drawNewRow = true;
                }

                Draw(context, startRow, viewport.Column, endRow, viewport.Column2, availableSize);

                if (drawNewRow)
                {
                    Draw(context, int.MaxValue - 1, startColumn, int.MaxValue - 1, endColumn, availableSize);
                }
            }
            else if (isHorizontal)
            {
                int startRow = viewport.Row;
                int endRow = viewport.Row2;
                bool drawNewRow = false;
                // Only the cell viewport adjusts its row span for the new row; other viewport
                // types use Row and Row2 unchanged.
                if (type == ViewportType.Cell)
                {
                    if (startRow == -1)
                    {
                        startRow = 0;
                        drawNewRow = true;
                    }
                    else if (endRow == layoutData.GetRowLayoutModel(ViewportType.Cell).Count)
                    {
                        endRow--;
                        drawNewRow = true;
                    }
                }
                var worksheet = viewport.Worksheet;
                // True only when the new row is shown and positioned at the top. It decides
                // whether the new row's clearing and drawing happen before or after the data rows,
                // matching its place above or below them.
                bool topRowAtTop = drawNewRow &&
                                   worksheet.DataManager.NewRowPosition == NewRowPosition.Top;
                var columnModel = layoutData.GetColumnLayoutModel(type);

                var pixelOffset = offset;
                // A scroll to the left is a smaller first column, or the same first column with a
                // smaller last column; every other change is handled as a scroll to the right.
                if ((oldIndex > newIndex) || (oldIndex == newIndex && oldIndex2 > newIndex2))
                {
                    //scroll to left
                    double width;
                    if (newIndex != oldIndex)
                    {
                        // width is the pixel distance between the old and new first columns, or
                        // between the last columns when the first is unchanged, plus the extra
                        // pixel offset.
                        width = columnModel.GetDistance(newIndex, oldIndex) + pixelOffset;
                    }
                    else
                    {
                        width = columnModel.GetDistance(newIndex2, oldIndex2) + pixelOffset;
                    }
                    var scrollToIndex2 = columnModel.FindIndexBackward(Viewport.Column2, width, true);

                    //Clear the cell grid lines
                    //clear new row
                    if (drawNewRow && !topRowAtTop)
                    {
                        // Columns newIndex2 + 1..oldIndex2 left the view on the right and are
                        // cleared in every row, with that column block as the split range.
                        // Example: a view of 10..20 scrolled to 7..17 clears columns 18..20.
                        for (var col = newIndex2 + 1; col <= oldIndex2; col++)
                        {
                            ClearCellInRange(context, int.MaxValue - 1, col, int.MaxValue - 1, newIndex2 + 1, endRow, oldIndex2);
                        }
                    }
                    for (var row = startRow; row <= endRow; row++)
                    {
                        for (var col = newIndex2 + 1; col <= oldIndex2; col++)
                        {
                            ClearCellInRange(context, row, col, startRow, newIndex2 + 1, endRow, oldIndex2);
                        }
                    }
                    if (drawNewRow && topRowAtTop)
                    {
                        for (var col = newIndex2 + 1; col <= oldIndex2; col++)
                        {
                            ClearCellInRange(context, int.MaxValue - 1, col, int.MaxValue - 1, newIndex2 + 1, endRow, oldIndex2);
                        }
                    }

                    // The revealed columns newIndex..Math.Min(oldIndex - 1, newIndex2) are drawn.
                    // The cap stops a jump past the old view from drawing beyond the new last
                    // column: 10..20 to 7..17 draws 7..9, and 10..20 to 0..5 draws 0..5.
                    if (width > 0)
                    {
                        if (drawNewRow && topRowAtTop)
                        {
                            Draw(context, int.MaxValue - 1, newIndex, int.MaxValue - 1, Math.Min(oldIndex - 1, newIndex2),
                                  new Size(width, ActualHeight));
                        }

                        Draw(context, startRow, newIndex, endRow, Math.Min(oldIndex - 1, newIndex2), new Size(width, ActualHeight));

                        if (drawNewRow && !topRowAtTop)
                        {
                            Draw(context, int.MaxValue - 1, newIndex, int.MaxValue - 1, Math.Min(oldIndex - 1, newIndex2),
                       new Size(width, ActualHeight));
                        }
                    }
                }
                else
                {
                    //scroll to right
                    double width;
                    if (oldIndex != newIndex)
                    {
                        // As on the left side, the distance is measured between first columns, or
                        // between last columns when the first is unchanged, plus the pixel offset.
                        width = columnModel.GetDistance(oldIndex, newIndex) + pixelOffset;
                    }
                    else
                    {
                        width = columnModel.GetDistance(oldIndex2, newIndex2) + pixelOffset;
                    }

                    //Clear the cell grid lines
                    //clear new row
                    if (drawNewRow && topRowAtTop)
                    {
                        for (var col = oldIndex; col < newIndex; col++)
                        {
                            ClearCellInRange(context, int.MaxValue - 1, col, int.MaxValue - 1, oldIndex, endRow, newIndex - 1);
                        }
                    }
                    // Columns oldIndex..newIndex - 1 left the view on the left and are cleared in
                    // every row. Example: 10..20 to 13..23 clears columns 10..12.
                    for (var row = startRow; row <= endRow; row++)
                    {
                        for (var col = oldIndex; col < newIndex; col++)
                        {
                            ClearCellInRange(context, row, col, startRow, oldIndex, endRow, newIndex - 1);
                        }
                    }
                    if (drawNewRow && !topRowAtTop)
                    {
                        for (var col = oldIndex; col < newIndex; col++)
                        {
                            ClearCellInRange(context, int.MaxValue - 1, col, int.MaxValue - 1, oldIndex, endRow, newIndex - 1);
                        }
                    }
                    // Drawn columns start at Math.Max(oldIndex2 + 1, newIndex), so 10..20 to
                    // 13..23 draws 21..23, and a jump to 40..50 draws all of 40..50.
                    if (width > 0)
                    {

                        if (drawNewRow && topRowAtTop)
                        {
                            Draw(context, int.MaxValue - 1, Math.Max(oldIndex2 + 1, newIndex), int.MaxValue - 1, newIndex2,
                                  new Size(width, ActualHeight));
                        }

                        Draw(context, startRow, Math.Max(oldIndex2 + 1, newIndex), endRow, newIndex2, new Size(width, ActualHeight));
                        if (drawNewRow && !topRowAtTop)
                        {
                            Draw(context, int.MaxValue - 1, Math.Max(oldIndex2 + 1, newIndex), int.MaxValue - 1, newIndex2,
                          new Size(width, ActualHeight));
                        }
                    }
                }
            }
            else
            {
                //scroll vertically
                var layoutModel = layoutData.GetRowLayoutModel(type);
                var children = Children;
                var startColumn = viewport.Column;
                var endColumn = viewport.Column2;
                double pixelOffset = offset;

                // Same direction test as the horizontal case: a smaller first row, or the same
                // first row with a smaller last row, is a scroll toward the top.
                if ((oldIndex > newIndex) || (oldIndex == newIndex && oldIndex2 > newIndex2))
                {
                    //scroll toward top
                    double height;
                    if (oldIndex != newIndex)
                    {
                        height = layoutModel.GetDistance(newIndex, oldIndex) + pixelOffset;
                    }
                    else
                    {
                        height = layoutModel.GetDistance(newIndex2, oldIndex2) + pixelOffset;
                    }
                    //Clear the cell grid lines
                    if (children.Count != 0)
                    {
                        // Rows newIndex2 + 1..oldIndex2 left the view at the bottom.
                        // ClearEntireRow returns at once when that span is empty, and it is
                        // skipped when the layer has no rows.
                        ClearEntireRow(context, newIndex2 + 1, oldIndex2);
                    }
                    if (height > 0)
                    {
                        // newIndex2 is capped to the row just above the old top. That row is
                        // cleared across the viewport's columns, with itself as the split range,
                        // before rows newIndex..newIndex2 are drawn. Example: rows 10..30 to 7..27
                        // removes rows 28..30, clears row 9 and draws rows 7..9.
                        newIndex2 = Math.Min(oldIndex - 1, newIndex2);
                        for (var col = startColumn; col <= endColumn; col++)
                        {
                            ClearCellInRange(context, newIndex2, col, newIndex2, startColumn, newIndex2, endColumn);
                        }
                        Draw(context, newIndex, startColumn, newIndex2, endColumn, new Size(ActualWidth, height));
                    }
                }
                else
                {
                    //scroll toward buttom
                    double height;
                    if (oldIndex != newIndex)
                    {
                        height = layoutModel.GetDistance(oldIndex, newIndex) + pixelOffset;
                    }
                    else
                    {
                        height = layoutModel.GetDistance(oldIndex2, newIndex2) + pixelOffset;
                    }
                    //Clear the cell grid lines
                    if (children.Count != 0)
                    {
                        // Every row from the first presenter up to newIndex - 1 left the view at
                        // the top and is removed.
                        var row = ((RowBorderPresenter)children[0]).RowIndex;
                        ClearEntireRow(context, row, newIndex - 1);
                    }
                    if (height > 0)
                    {
                        // Drawing starts at Math.Max(oldIndex2 + 1, newIndex), and that first row
                        // is cleared first. Example: rows 10..30 to 13..33 clears row 31 and draws
                        // rows 31..33.
                        newIndex = Math.Max(oldIndex2 + 1, newIndex);
                        for (var col = startColumn; col <= endColumn; col++)
                        {
                            ClearCellInRange(context, newIndex, col, newIndex, startColumn, newIndex, endColumn);
                        }
                        // When the new row is shown and the new last index reaches the row count,
                        // data rows are drawn only up to newIndex2 - 1, and then the new row is
                        // drawn separately. If the first drawn row is already newIndex2, only the
                        // new row is drawn.
                        if (viewport.ShowNewRow &&
                            newIndex2 >= layoutModel.Count)
                        {
                            if (newIndex < newIndex2)
                            {
                                Draw(context, newIndex, startColumn, newIndex2 - 1, endColumn, new Size(ActualWidth, height));
                            }
                            Draw(context, int.MaxValue - 1, startColumn, int.MaxValue - 1, endColumn, new Size(ActualWidth, height));
                        }
                        else
                        {
                            Draw(context, newIndex, startColumn, newIndex2, endColumn, new Size(ActualWidth, height));
                        }
                    }
                }
            }

            InvalidateMeasure();
            InvalidateArrange(true);
        }

        /// <summary>
        /// With includeChildren, every row presenter is invalidated for arrange and its IsDirty
        /// flag is reset before the layer itself is invalidated.
        /// </summary>
        private void InvalidateArrange(bool includeChildren)
        {
            if (includeChildren)
            {
                var children = Children;
                for (var i = 0; i < children.Count; i++)
                {
                    var presenter = (RowBorderPresenter)children[i];
                    presenter.InvalidateArrange();
                    presenter.IsDirty = false;
                }
            }
            InvalidateArrange();
        }
        #endregion

        #region Subclass override

        /// <summary>
        /// The base implementation leaves the presenter untouched.
        /// </summary>
        internal virtual void BuildCellBorder(PaintingContext context, int row, int column, bool isLastRow, bool isLastCol, 
            ref CellBorderPresenter cellBorderPresenter)
        {
            // don't use now
            
        }

        #endregion

        #region Find
        /// <summary>
        /// Returns the index, within the row's presenter, of the last cell presenter whose Column
        /// is not greater than column. It returns -1 when the row has no presenter or every cell is
        /// to the right. Example: cells at columns 1, 4, 7 and column 5 give index 1; column 0
        /// gives -1.
        /// </summary>
        private int FindFirstCellBorderPresenterIndexByColumn(int row, int column)
        {
            var rowIndex = FindRowPresenter(row);
            if (rowIndex < 0)
            {
                return -1;
            }
            var cellPresenters = ((Canvas)Children[rowIndex]).Children;
            // binary search
            int low = 0;
            int high = cellPresenters.Count - 1;

            while (low <= high)
            {
                int mid = (low + high) / 2;
                int currentIndex;
                if ((currentIndex = ((CellBorderPresenter)cellPresenters[mid]).Column) <= column)
                {
                    if (mid == high || ((CellBorderPresenter)cellPresenters[mid + 1]).Column > column)
                    {
                        return mid;
                    }
                }
                if (column < currentIndex)
                {
                    high = mid - 1;
                }
                else
                {
                    low = mid + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the presenter that owns a top or bottom line that may cover column. Starting at
        /// the last cell at or left of column, it walks left to the nearest cell with a line in the
        /// slot. The span is not checked here, so callers compare EndCol themselves.
        /// </summary>
        protected bool FindFirstCellIndexContainsHorizontalBorder(int row, int column, BordersIndex bordersIndex, out int rowIndex,
            out int cellIndex)
        {
            cellIndex = FindFirstCellBorderPresenterIndexByColumn(row, column);
            rowIndex = -1;
            if (cellIndex != -1)
            {
                rowIndex = FindRowPresenter(row);
                var children = ((Canvas)Children[rowIndex]).Children;
                //query
                if (cellIndex != -1)
                {
                    var currentPresenter = (CellBorderPresenter)children[cellIndex];
                    ComboLine comboLine = null;
                    do
                    {
                        comboLine = ((CellBorderPresenter)children[cellIndex])[bordersIndex];
                        cellIndex--;
                    } while (comboLine == null && cellIndex >= 0);
                    if (comboLine != null)
                    {
                        // The loop leaves cellIndex one below the presenter it checked last, so it
                        // is restored here. When no owner exists, the loop ends with cellIndex -1
                        // and false is returned, while rowIndex still holds the row presenter's
                        // index.
                        cellIndex++;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the presenter that owns a left or right line that may cover row. It walks upward
        /// from row through the rows that have presenters until a cell at exactly column holds a
        /// line in the slot. The line's EndRow is not checked, so callers compare it themselves.
        /// </summary>
        protected bool FindFirstCellIndexContainsVerticalBorder(int row, int column, BordersIndex bordersIndex, out int rowIndex,
            out int cellIndex)
        {
            cellIndex = -1;
            rowIndex = -1;
            UIElementCollection children = Children;
            int childCount = children.Count;
            if (childCount == 0)
            {
                return false;
            }

            // The search never goes above the first row presenter; an empty layer returns false
            // with both outputs -1.
            var top = ((RowBorderPresenter)children[0]).RowIndex;
            for (; cellIndex == -1 && row >= top; row--)
            {
                rowIndex = FindRowPresenter(row);

                RowBorderPresenter rowPresenter;
                if (rowIndex < 0)
                {
                    // A missing row yields the complement of its insertion point. Stepping back
                    // one presenter jumps straight to the nearest row above that has one, and
                    // row-- then continues from there. Example: presenters for rows 3, 5, 8 and
                    // row 7 give insertion point 2, so row 5 is searched next.
                    rowIndex = ~rowIndex;
                    if (rowIndex > 0)
                    {
                        rowIndex--;
                        rowPresenter = (RowBorderPresenter)children[rowIndex];
                        row = rowPresenter.RowIndex;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {

                    rowPresenter = (RowBorderPresenter) children[rowIndex];
                }

                var cellEnumerator = rowPresenter.Children;

                // binary search
                int low = 0;
                int high = cellEnumerator.Count - 1;

                while (low <= high)
                {
                    int mid = (low + high) / 2;
                    int currentIndex;
                    if ((currentIndex = ((CellBorderPresenter) cellEnumerator[mid]).Column) == column)
                    {
                        if (((CellBorderPresenter) cellEnumerator[mid])[bordersIndex] != null)
                        {
                            cellIndex = mid;
                            return true;
                        }
                        // An exact column match without a line in the slot ends this row's binary
                        // search, just like a missing column, and the outer loop moves one row up.
                        low = int.MaxValue;
                        high = int.MinValue;
                    }
                    else if (column < currentIndex)
                    {
                        high = mid - 1;
                    }
                    else
                    {
                        low = mid + 1;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Binary search over row presenters by RowIndex. It returns the index when found,
        /// otherwise the bitwise complement of the insertion point. Example: rows 2, 5, 9 and row 6
        /// end with low 2 and return ~2, which is -3. An empty layer returns -1, the complement of
        /// insertion point 0.
        /// </summary>
        internal int FindRowPresenter(int rowIndex)
        {
            UIElementCollection children = Children;
            int childCount = children.Count;
            if (childCount == 0)
            {
                return -1;
            }
            // binary search

            int low = 0;
            int high = childCount - 1;

            int mid = (low + high)/2;

            do
            {
                int value = ((RowBorderPresenter) children[mid]).RowIndex;

                if (value < rowIndex)
                {
                    low = mid + 1;
                }
                else if (value == rowIndex)
                {
                    return mid;
                }
                else
                {
                    high = mid - 1;
                }
                mid = (low + high) >> 1;
            } while (low <= high);
            return ~low;
        }
        #endregion

        #region SplitBorder
        /// <summary>
        /// Cuts the left or right line covering (row, column) from row through rangeRow2. The
        /// earlier piece stays with the line's owner, and the later piece is moved to row rangeRow2
        /// + 1 in the same column, creating row and cell presenters if needed. The owner is dropped
        /// once it holds no line.
        /// </summary>
        internal void SplitVerticalBorder(PaintingContext context, int row, int column, BordersIndex bordersIndex, int rangeRow, int rangeRow2)
        {
            var viewport = Viewport;
            var viewportType = viewport.ViewportType;
            var columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(viewportType);
            var rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(viewportType);
            var offsetX = Viewport.OffsetX;
            var offsetY = Viewport.OffsetY;
            int rowIndex, cellIndex;
            FindFirstCellIndexContainsVerticalBorder(row, column, bordersIndex, out rowIndex, out cellIndex);

            if (cellIndex != -1)
            {
                var presenter = (Canvas)Children[rowIndex];
                var cellPresenter = (CellBorderPresenter)presenter.Children[cellIndex];
                var combobLine = cellPresenter[bordersIndex];
                // The owner found may be a higher row whose line ends before row; in that case
                // nothing is cut.
                if (combobLine.StartRow <= row && row <= combobLine.EndRow)
                {
                    ComboLine previousCombobLine, nextCombobline;
                    // The earlier piece keeps the original StartRow, so it belongs to the same
                    // presenter. The slot is emptied first, so a line with no surviving pieces
                    // simply disappears.
                    SplitComboLine(context, combobLine, row, out previousCombobLine, out nextCombobline, rangeRow2);
                    cellPresenter[bordersIndex] = null;
                    if (previousCombobLine != null)
                    {
                        cellPresenter[bordersIndex] = previousCombobLine;
                    }
                    if (nextCombobline != null)
                    {
                        // The later piece starts at rangeRow2 + 1, so it must be owned by that
                        // row's presenter in the same column. If such a presenter already holds a
                        // line in this slot, that line is kept and the piece is dropped.
                        var rowIndex2 = rangeRow2 + 1;
                        
                        //如果这行边线已存在，更新属性
                        var presenterRow2CellAlreadyExist = FindCellPresenter(rowIndex2, cellPresenter.Column);
                        if (presenterRow2CellAlreadyExist != null)
                        {
                            if (presenterRow2CellAlreadyExist[bordersIndex] == null)
                            {
                                presenterRow2CellAlreadyExist[bordersIndex] = nextCombobline;
                            }
                        }
                        else
                        {
                            var rowPresenterIndex = FindRowPresenter(rowIndex2);
                            RowBorderPresenter rowPresenter;
                            double topRow;
                            double leftRow;
                            if (rowPresenterIndex >= 0)
                            {
                                rowPresenter = (RowBorderPresenter)Children[rowPresenterIndex];
                                
                            }
                            else
                            {
                                

                                // A missing row presenter is created and positioned at the row's
                                // start and the viewport's first-column start, both less the
                                // scroll offsets. It is inserted at the complement index so that
                                // row order holds.
                                rowPresenter = new RowBorderPresenter(rowIndex2);
                                var top = rowModel.GetStartPostion(rowIndex2);
                                top -= offsetY;

                                var left = columnModel.GetStartPostion(Viewport.Column);
                                left -= offsetX;
                                Canvas.SetTop(rowPresenter, top);
                                Canvas.SetLeft(rowPresenter, left);
                                Children.Insert(~rowPresenterIndex, rowPresenter);
                            }
                            topRow = Canvas.GetTop((UIElement)rowPresenter);
                            leftRow = Canvas.GetLeft((UIElement)rowPresenter);
                            double x, y, width, height;


                            // The new cell is positioned relative to its row presenter and
                            // inserted after the last cell whose column is not greater, which
                            // keeps columns ascending. When there is no such cell the index is -1,
                            // so the cell goes first.
                            var cellPresenter2 = new CellBorderPresenter();
                            cellPresenter2.Column = cellPresenter.Column;
                            viewport.GetLayoutInfo(rowIndex2, cellPresenter.Column, out x, out y, out width, out height,0,0);


                            Canvas.SetTop(cellPresenter2, y - topRow);
                            Canvas.SetLeft(cellPresenter2, x - leftRow);
                            var index = FindFirstCellBorderPresenterIndexByColumn(rowIndex2, cellPresenter.Column);
                            cellPresenter2[bordersIndex] = nextCombobline;
                            rowPresenter.Children.Insert(index + 1, cellPresenter2);
                        }
                    }
                    if (!cellPresenter.IsNotEmpty())
                    {
                        presenter.Children.RemoveAt(cellIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts the top or bottom line covering (row, column) from column through rangeCol2. The
        /// earlier piece stays with the owner, and the later piece goes to a cell presenter at
        /// column rangeCol2 + 1 in the same row. A row without presenters, or with every cell right
        /// of column, is left untouched.
        /// </summary>
        internal void SplitHorizontalBorder(PaintingContext context, int row, int column, BordersIndex bordersIndex, int rangeCol, int rangeCol2)
        {
            var viewport = Viewport;
            var index = FindFirstCellBorderPresenterIndexByColumn(row, column);

            if (index < 0)
            {
                return;
            }
            var x = FindRowPresenter(row);
            var presenter = (Canvas)Children[x];
            var offsetX = viewport.OffsetX;
            var offsetY = viewport.OffsetY;

            double top1 = Canvas.GetTop(presenter);
            double left1 = Canvas.GetLeft(presenter);
            if (index != -1)
            {
                
                var cellPresenter = (CellBorderPresenter)presenter.Children[index];
                ComboLine combobLine = null;
                int i = index;
                //向左查找该边界单元格
                do
                {
                    combobLine = ((CellBorderPresenter)presenter.Children[i])[bordersIndex];
                    i--;
                } while (i >= 0 && combobLine == null);

                // The nearest line to the left may end before column, in which case nothing is
                // cut.
                if (combobLine != null && combobLine.StartCol <= column && column <= combobLine.EndCol)
                {
                    ComboLine previousCombobLine, nextCombobLine;
                    SplitComboLine(context, combobLine, column, out previousCombobLine, out nextCombobLine, rangeCol2);
                    // i ended one left of the owner, so ++i points back at it. The earlier piece
                    // keeps StartCol and stays there.
                    cellPresenter = (CellBorderPresenter)(presenter.Children[++i]);
                    cellPresenter[bordersIndex] = null;
                    if (previousCombobLine != null)
                    {
                        cellPresenter[bordersIndex] = previousCombobLine;
                    }
                    if (nextCombobLine != null)
                    {
                        
                        /**
                        涉及到合并单元格处理：
                        1.合并结束列为col2,添加col2+1列单元格时，由于已经考虑了合并单元格范围，故可略过带有临时边线的presenter添加；
                        2.如果合并结束列为col2,添加col2+1列单元格时，如果不在可视区域范围，则单独添加presenter。
                        3.存在先中间边界合并，再添加左侧临时边界
                        */
                        var presenterIndex = ((RowBorderPresenter)presenter).FindCellPresenterIndex(rangeCol2+1);
                        // If a presenter already exists at column rangeCol2 + 1, and the column
                        // lookup did not land on the row's last cell, the later piece replaces
                        // whatever that presenter holds in the slot.
                        if (index != presenter.Children.Count - 1 && presenterIndex >= 0)
                        {
                            var existingPresenter = (CellBorderPresenter)presenter.Children[presenterIndex];
                            //以start为起点的cell已经存在
                            if (existingPresenter.Column == nextCombobLine.StartCol)
                            {
                                existingPresenter[bordersIndex] = nextCombobLine;
                            }
                        }
                        //查找e =start处的位置（无法直接查找的原因：如果单独缺少这个presenter，需要添加）
                        else
                        {
                            // Example: cells at columns 1, 4, 9 and a piece starting at column 6
                            // give complement 2, then index 1, and the Insert at index + 1 places
                            // the new cell at position 2, between 4 and 9.
                            if (presenterIndex < 0)
                            {
                                index = ~presenterIndex;
                                //注意查询时会下移一行，此处需补偿回原来的行
                                index--;
                            }
                            var newPresenter = new CellBorderPresenter();
                            newPresenter.Column = nextCombobLine.StartCol;
                            newPresenter[bordersIndex] = nextCombobLine;

                            double x2, y2, width2, height2;
                            viewport.GetLayoutInfo(row, nextCombobLine.StartCol, out x2, out y2, out width2, out height2, 0, 0);

                            Canvas.SetTop(newPresenter, y2 - top1);
                            Canvas.SetLeft(newPresenter, x2 - left1);
                            presenter.Children.Insert(index + 1, newPresenter);
                        }
                    }
                    // The owner is removed from the row once all six slots are empty.
                    if (!cellPresenter.IsNotEmpty())
                        presenter.Children.RemoveAt(i);
                    }
            }
        }

        /// <summary>
        /// Splits a line at splitIndex so that the segments from splitIndex through endRangeIndex
        /// are dropped. Example: columns 2..10, split 5, range end 7 gives 2..4 and 8..10. Split 2
        /// with range end 3 gives only 4..10, and split 10 gives only 2..9. An output stays null
        /// when its piece would be empty.
        /// </summary>
        private void SplitComboLine(
            PaintingContext context, ComboLine comboLine, int splitIndex, out ComboLine previousComboLine, out ComboLine nextComboline, int endRangeIndex)
        {
            var bordersIndex = comboLine.BordersIndex;
            previousComboLine = null;
            nextComboline = null;
            int startIndex;
            int endIndex;
            // Top and bottom lines run along columns; left, right and both diagonals run along
            // rows.
            if (bordersIndex == BordersIndex.EdgeTop || bordersIndex == BordersIndex.EdgeBottom)
            {
                startIndex = comboLine.StartCol;
                endIndex = comboLine.EndCol;
                if (splitIndex < startIndex || splitIndex > endIndex)
                {
                    return;
                }
                // A line covering a single cell yields no pieces, so the caller's emptied slot
                // stays empty.
                if (endIndex == startIndex)
                {
                    return;
                }
                if (splitIndex != startIndex)
                {
                    previousComboLine = comboLine.Clone();
                    previousComboLine.StartCol = startIndex;
                    previousComboLine.EndCol = splitIndex - 1;

                }
                // The later piece exists only when the line extends past the range end; it starts
                // right after that end.
                if (splitIndex != endIndex && endRangeIndex < endIndex)
                {
                    nextComboline = comboLine.Clone();
                    nextComboline.StartCol = endRangeIndex + 1;
                    nextComboline.EndCol = endIndex;
                }
            }
            else
            {
                startIndex = comboLine.StartRow;
                endIndex = comboLine.EndRow;
                if (splitIndex < startIndex || splitIndex > endIndex)
                {
                    return;
                }
                if (endIndex == startIndex)
                {
                    return;
                }
                if (splitIndex != startIndex)
                {
                    previousComboLine = comboLine.Clone();
                    previousComboLine.StartRow = startIndex;
                    previousComboLine.EndRow = splitIndex - 1;
                }
                if (splitIndex != endIndex && endRangeIndex < endIndex)
                {
                    nextComboline = comboLine.Clone();
                    nextComboline.StartRow = endRangeIndex + 1;
                    nextComboline.EndRow = endIndex;
                }
            }
        }

        /// <summary>
        /// Exact binary search by Column within the row's presenter. Returns null when the row has
        /// no presenter or no cell presenter at that column.
        /// </summary>
        internal CellBorderPresenter FindCellPresenter(int row, int column)
        {
            var rowPresenterIndex = FindRowPresenter(row);
            if (rowPresenterIndex < 0)
            {
                return null;
            }

            var rowPresenter = (Canvas)Children[rowPresenterIndex];

            var cellEnumerator = rowPresenter.Children;

            // binary search
            int low = 0;
            int high = cellEnumerator.Count - 1;

            while (low <= high)
            {
                int mid = (low + high) / 2;
                int currentIndex;
                if ((currentIndex = (((CellBorderPresenter)cellEnumerator[mid]).Column)) == column)
                {
                    return (CellBorderPresenter)cellEnumerator[mid];
                }
                if (column < currentIndex)
                {
                    high = mid - 1;
                }
                else
                {
                    low = mid + 1;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every line segment touching one cell. The cell's diagonals go, and each of its
        /// four boundaries is cut through both slots that can hold it: the neighbour's facing side
        /// and the cell's own. The range makes each cut run through the whole block, and the row
        /// presenter is removed once it holds no cells.
        /// </summary>
        protected void ClearCellInRange(PaintingContext context, int row,int column,
            int rangeRow, int rangeCol, int rangeRow2, int rangeCol2)
        {
            var viewport = Viewport;
            var cellPresenter = FindCellPresenter(row, column);
            if (cellPresenter != null)
            {
                cellPresenter[BordersIndex.DiagonalDown] = null;
                cellPresenter[BordersIndex.DiagonalUp] = null;
            }
            // The top boundary can be stored as the bottom line of the row above, and the bottom
            // boundary as the top line of the row below. The sheet-edge checks skip neighbours
            // that do not exist.
            if (row > 0)
            {
                SplitHorizontalBorder(context, row - 1, column, BordersIndex.EdgeBottom, rangeCol, rangeCol2);
            }
            SplitHorizontalBorder(context, row, column, BordersIndex.EdgeBottom, rangeCol, rangeCol2);
            SplitHorizontalBorder(context, row, column, BordersIndex.EdgeTop, rangeCol, rangeCol2);
            if (row < viewport.Spread.ActiveSheet.RowCount - 1)
            {
                SplitHorizontalBorder(context, row + 1, column, BordersIndex.EdgeTop, rangeCol, rangeCol2);
            }
            // Likewise, the left boundary can live in the right slot of the column to the left,
            // and the right boundary in the left slot of the column to the right.
            SplitVerticalBorder(context, row, column, BordersIndex.EdgeRight, rangeRow, rangeRow2);
            SplitVerticalBorder(context, row, column, BordersIndex.EdgeLeft, rangeRow, rangeRow2);
            if (column > 0)
            {
                SplitVerticalBorder(context, row, column - 1, BordersIndex.EdgeRight, rangeRow, rangeRow2);

            }
            if (column < viewport.Spread.ActiveSheet.ColumnCount - 1)
            {
                SplitVerticalBorder(context, row, column + 1, BordersIndex.EdgeLeft, rangeRow, rangeRow2);

            }

            var rowPresenterIndex = FindRowPresenter(row);
            if (rowPresenterIndex >= 0)
            {
                var rowPresenter = (RowBorderPresenter)Children[rowPresenterIndex];
                
                if (rowPresenter.Children.Count == 0)
                {
                    
                    Children.RemoveAt(rowPresenterIndex);
                }
            }
        }

        /// <summary>
        /// Returns the cell presenter at exactly (row, column), or null; the search works like
        /// FindCellPresenter.
        /// </summary>
        private CellBorderPresenter FindCellPresenterIndex(int row, int column)
        {
            var rowPresenterIndex = FindRowPresenter(row);
            if (rowPresenterIndex < 0)
            {
                return null;
            }

            var rowPresenter = (Canvas)Children[rowPresenterIndex];

            var cellEnumerator = rowPresenter.Children;

            // binary search
            int low = 0;
            int high = cellEnumerator.Count - 1;

            while (low <= high)
            {
                int mid = (low + high) / 2;
                int currentIndex;
                if ((currentIndex = (((CellBorderPresenter)cellEnumerator[mid]).Column)) == column)
                {
                    return (CellBorderPresenter)cellEnumerator[mid];
                }
                if (column < currentIndex)
                {
                    high = mid - 1;
                }
                else
                {
                    low = mid + 1;
                }
            }
            return null;
        }
        /// <summary>
        /// Exact binary search by Column within the given row. Returns the index, or the complement
        /// of the insertion point when absent; an empty row returns -1.
        /// </summary>
        private int FindCellPresenterIndex(Canvas rowPresenter, int columnIndex)
        {
            UIElementCollection children = rowPresenter.Children;

            int childCount = children.Count;
            if (childCount == 0)
            {
                return -1;
            }
            // binary search

            int low = 0;
            int high = childCount - 1;

            int mid = (low + high) / 2;

            do
            {
                int value = ((CellBorderPresenter)children[mid]).Column;

                if (value < columnIndex)
                {
                    low = mid + 1;
                }
                else if (value == columnIndex)
                {
                    return mid;
                }
                else
                {
                    high = mid - 1;
                }
                mid = (low + high) >> 1;
            } while (low <= high);
            return ~low;
        }

        /// <summary>
        /// Removes the row presenters of fromRow..toRow. Each row's left and right lines are first
        /// cut over the whole row span, across the viewport's columns. A line owned by one of these
        /// rows, or by a row above, that continues past toRow is therefore moved to toRow + 1
        /// before its owner is discarded.
        /// </summary>
        private void ClearEntireRow(PaintingContext context, int fromRow, int toRow)
        {
            if (fromRow > toRow)
            {
                return;
            }
            {

                for (var row = fromRow; row <= toRow; row++)
                {
                    var rowPresenterIndex = FindRowPresenter(row);
                    if (rowPresenterIndex >= 0)
                    {
                        var startColumn = Viewport.Column;
                        var endColumn = Viewport.Column2;
                        var children = Children;
                        var rowPresenter = (RowBorderPresenter)children[rowPresenterIndex];
                        var childrenRowPresenter = rowPresenter.Children;
                        if (childrenRowPresenter.Count != 0)
                        {
                            Worksheet worksheet = Viewport.Spread.ActiveSheet;
                            for (var col = startColumn; col <= endColumn; col++)
                            {
                                SplitVerticalBorder(context, row, col, BordersIndex.EdgeLeft, fromRow, toRow);
                                SplitVerticalBorder(context, row, col, BordersIndex.EdgeRight, fromRow, toRow);
                            }
                        }
                        children.RemoveAt(rowPresenterIndex);
                    }
                }

            }
        }
        #endregion

        #region GetBorderLine
        /// <summary>
        /// Resolves one border line for the layout engine. A left or right boundary next to a
        /// column listed in the row's overflow data from the cells content layer gets
        /// BorderLine.NoLine; every other case is forwarded to the engine unchanged.
        /// </summary>
        internal static BorderLine GetBorderLine(PaintingContext context, BorderLayoutEngine borderLayoutEngine, Worksheet worksheet,
            IMergeCellSupport mergeCellSupport, IWorksheetNavigator visibleLayoutSupport, int viewRowIndex, int viewColumnIndex, int modelRowIndex, int modelColumnIndex,
           BordersIndex borderIndex, bool forLayout = false,
           BordersIndex layoutPositionIndex = BordersIndex.EdgeLeft)
        {
            var viewport = context.Viewport;
            var overflowData = viewport.CellsContentLayer.GetOverflowData(viewRowIndex);

            if ((borderIndex == BordersIndex.EdgeRight || borderIndex == BordersIndex.EdgeLeft) &&
                overflowData != null && overflowData.Count != 0)
            {
                // The column on the left side of the boundary is the one tested. The right border
                // of column 3 and the left border of column 4 both test column 3, and the left
                // border of column 0 tests nothing.
                var columnIndex = borderIndex == BordersIndex.EdgeRight ? viewColumnIndex: viewColumnIndex - 1;
                if (columnIndex >= 0 && overflowData.Contains(columnIndex))
                {
                    return BorderLine.NoLine;
                }
            }
            return borderLayoutEngine.GetBorderLine(worksheet, mergeCellSupport, visibleLayoutSupport, modelRowIndex, modelColumnIndex, borderIndex, forLayout,
                layoutPositionIndex);
        }
        #endregion

        #region Subclass

        #region RowBorderPresenter
        /// <summary>
        /// Canvas for one row, holding that row's cell presenters in ascending Column order.
        /// RowIndex int.MaxValue - 1 stands for the new row throughout the layer.
        /// </summary>
        internal class RowBorderPresenter : Canvas
        {
            internal RowBorderPresenter(int rowIndex)
            {
                RowIndex = rowIndex;
            }

            #region properties
            public int RowIndex { get; private set; }


            /// <summary>
            /// Set whenever the visual children of this row or of one of its cell presenters
            /// change; reset by the layer's InvalidateArrange(true).
            /// </summary>
            public bool IsDirty { get; set; }

            #endregion

            /// <summary>
            /// Each cell is measured at its own size. Cells of the new row get their column width
            /// and the new-row height, and ordinary rows use the viewport's cell layout. The row
            /// always reports the full constraint.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                var lineLayer = (LineLayer)Parent;
                var viewport = lineLayer.Viewport;
                var children = Children;
                int count = children.Count;
                var rowIndex = RowIndex;
                if (rowIndex == int.MaxValue - 1)
                {
                    var sheet = viewport.GetMajorWorksheet();
                    var newRowHeight = viewport.Spread.GetNewRowHeight(sheet);
                    var model = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
                    for (int i = 0; i < count; i++)
                    {
                        var cell = (CellBorderPresenter)children[i];
                        var column = cell.Column;

                        cell.Measure(new Size(model.GetSize(column), newRowHeight));
                    }
                }
                else
                {
                    double size, height;

                    for (int i = 0; i < count; i++)
                    {
                        var cell = (CellBorderPresenter)children[i];
                        var column = cell.Column;

                        double x, y;
                        // Measured against the argument order used in the other GetLayoutInfo
                        // calls of this class, the locals receive values out of name order: x gets
                        // the cell width and size gets its height. Measure therefore gets width by
                        // height.
                        viewport.GetLayoutInfo(rowIndex, column, out y, out height, out x, out size, 0, 0);

                        cell.Measure(new Size(x, size));
                    }
                }

                return constraint;
            }

            /// <summary>
            /// Cells are placed relative to the row. x is the column start minus the start of the
            /// viewport's first column, since the scroll offset was already applied when the row
            /// was arranged, and each cell spans its column width and the full row height.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                var lineLayer = (LineLayer)Parent;
                UIElementCollection cells = Children;

                var viewport = lineLayer.Viewport;
                var layoutData = viewport.Spread.LayoutData;
                var columnModel = layoutData.GetColumnLayoutModel(viewport.ViewportType);

                var colIndex = viewport.Column;
                var layoutModelStart = columnModel.GetStartPostion(colIndex);
                for (int i = 0, length = cells.Count; i < length; i++)
                {
                    var presenter = (CellBorderPresenter)cells[i];
                    var col = presenter.Column;
                    

                    double width;
                    var x = columnModel.GetStartPostion(col, out width);
                    double left = x - layoutModelStart;
                    ((UIElement)presenter).InvalidateArrange();
                    ((UIElement)presenter).Arrange(new Rect(left, 0, width, finalSize.Height));
                }

                return finalSize;
            }

            /// <summary>
            /// Any added or removed cell marks the row dirty.
            /// </summary>
            protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
            {
                IsDirty = true;
                base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            }

            /// <summary>
            /// Exact binary search by Column; returns the index, or the complement of the insertion
            /// point when absent. An empty row returns -1.
            /// </summary>
            internal int FindCellPresenterIndex(int cellColumn)
            {
                int childCount = Children.Count;
                if (childCount == 0)
                {
                    return -1;
                }

                // binary search
                int low = 0;
                int high = childCount - 1;

                int mid = (low + high) / 2;

                do
                {
                    var value = ((CellBorderPresenter)Children[mid]).Column;

                    if (value < cellColumn)
                    {
                        low = mid + 1;
                    }
                    else if (value == cellColumn)
                    {
                        return mid;
                    }
                    else
                    {
                        high = mid - 1;
                    }
                    mid = (low + high) >> 1;
                } while (low <= high);
                return ~low;
            }
        }
        #endregion

        #region CellBorderPresenter
        /// <summary>
        /// Canvas for one cell that owns up to six line objects, one per border slot. A slot holds
        /// the line itself, and that line is also a visual child of this presenter.
        /// </summary>
        internal sealed class CellBorderPresenter : Canvas
        {
            private ComboLine _topBorder;
            private ComboLine _leftBorder;
            private ComboLine _bottomBorder;
            private ComboLine _rightBorder;
            private ComboLine _upBorder;
            private ComboLine _downBorder;
            /// <summary>
            /// Sheet column of this cell; rows keep their cells sorted by this value.
            /// </summary>
            public int Column;


            /// <summary>
            /// Callers remove the presenter from its row as soon as this returns false.
            /// </summary>
            public bool IsNotEmpty()
            {
                return _topBorder != null
                       || _leftBorder != null
                       || _bottomBorder != null
                       || _rightBorder != null
                       || _upBorder != null
                       || _downBorder != null;
            }
            /// <summary>
            /// Slots other than the four edges and two diagonals read as null and ignore writes.
            /// </summary>
            public ComboLine this[BordersIndex borderIndex]
            {
                get
                {
                    switch (borderIndex)
                    {
                        case BordersIndex.EdgeLeft:
                            return _leftBorder;
                        case BordersIndex.EdgeTop:
                            return _topBorder;
                        case BordersIndex.EdgeBottom:
                            return _bottomBorder;
                        case BordersIndex.EdgeRight:
                            return _rightBorder;
                        case BordersIndex.DiagonalDown:
                            return _downBorder;
                        case BordersIndex.DiagonalUp:
                            return _upBorder;
                        default:
                            return null;
                    }
                }

                // Writing a slot removes the previous line from the visual children and adds the
                // new one, so each slot field and the children always agree. Writing null just
                // empties the slot.
                set
                {
                    switch (borderIndex)
                    {
                        case BordersIndex.EdgeTop:
                            {
                                if (_topBorder != null)
                                {
                                    Children.Remove(_topBorder);
                                }
                                _topBorder = value;
                                if (_topBorder != null)
                                {
                                    Children.Add(_topBorder);
                                }
                            }
                            break;
                        case BordersIndex.EdgeLeft:
                            {
                                if (_leftBorder != null)
                                {
                                    Children.Remove(_leftBorder);
                                }
                                _leftBorder = value;
                                if (_leftBorder != null)
                                {
                                    Children.Add(_leftBorder);
                                }
                            }
                            break;
                        case BordersIndex.EdgeBottom:
                            {
                                if (_bottomBorder != null)
                                {
                                    Children.Remove(_bottomBorder);
                                }
                                _bottomBorder = value;
                                if (_bottomBorder != null)
                                {
                                    Children.Add(_bottomBorder);
                                }
                            }
                            break;
                        case BordersIndex.EdgeRight:
                            {
                                if (_rightBorder != null)
                                {
                                    Children.Remove(_rightBorder);
                                }
                                _rightBorder = value;
                                if (_rightBorder != null)
                                {
                                    Children.Add(_rightBorder);
                                }
                            }
                            break;
                        case BordersIndex.DiagonalDown:
                            {
                                if (_downBorder != null)
                                {
                                    Children.Remove(_downBorder);
                                }
                                _downBorder = value;
                                if (_downBorder != null)
                                {
                                    Children.Add(_downBorder);
                                }
                            }
                            break;
                        case BordersIndex.DiagonalUp:
                            {
                                if (_upBorder != null)
                                {
                                    Children.Remove(_upBorder);
                                }
                                _upBorder = value;
                                if (_upBorder != null)
                                {
                                    Children.Add(_upBorder);
                                }
                            }
                            break;
                    }
                }
            }


            public void Empty()
            {
                Children.Clear();
            }
            /// <summary>
            /// Each edge line thicker than 2 adds one unit to the desired size on its axis.
            /// Example: a 64 by 20 constraint with thick top and bottom lines asks for 64 by 22.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                var width = constraint.Width;
                var height = constraint.Height;

                MeasureBorder(_topBorder, ref height);
                MeasureBorder(_bottomBorder, ref height);
                MeasureBorder(_leftBorder, ref width);
                MeasureBorder(_rightBorder, ref width);

                return new Size(width, height);
            }

            private void MeasureBorder(ComboLine border, ref double size)
            {
                if (border != null && BorderLayoutEngine.GetBorderLineData(border.BorderLine).Thickness > 2)
                {
                    size += 1;
                }
            }

            /// <summary>
            /// Expects to sit in a RowBorderPresenter inside a LineLayer, as the Parent casts
            /// assume. Every line is laid out with the current scroll offsets, redrawn and arranged
            /// over the whole cell rectangle.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {

                var parentCanvas = (Canvas)Parent;
                var lineLayer = (LineLayer)parentCanvas.Parent;
                var viewport = lineLayer.Viewport;

                Layout(viewport, viewport.OffsetX, viewport.OffsetY);

                InvalidateArrange(_leftBorder, finalSize);
                InvalidateArrange(_rightBorder, finalSize);
                InvalidateArrange(_topBorder, finalSize);
                InvalidateArrange(_bottomBorder, finalSize);
                InvalidateArrange(_upBorder, finalSize);
                InvalidateArrange(_downBorder, finalSize);

                return finalSize;
            }

            private void InvalidateArrange(ComboLine line, Size finalSize)
            {
                if (line != null)
                {
                    line.InvalidateVisual();
                    line.Arrange(new Rect(new Point(0, 0), finalSize));
                }
            }
            /// <summary>
            /// Lays out each present line against the viewport and its offsets, in a fixed slot
            /// order: bottom, right, up, down, left, top.
            /// </summary>
            internal void Layout(Viewport viewport, double offsetX, double offsetY)
            {
                if (_bottomBorder != null)
                {
                    _bottomBorder.Layout(viewport, offsetX, offsetY);
                }
                if (_rightBorder != null)
                {
                    _rightBorder.Layout(viewport, offsetX, offsetY);
                }
                if (_upBorder != null)
                {
                    _upBorder.Layout(viewport, offsetX, offsetY);
                }
                if (_downBorder != null)
                {
                    _downBorder.Layout(viewport, offsetX, offsetY);
                }
                if (_leftBorder != null)
                {
                    _leftBorder.Layout(viewport, offsetX, offsetY);
                }
                if (_topBorder != null)
                {
                    _topBorder.Layout(viewport, offsetX, offsetY);
                }

            }

            /// <summary>
            /// Line changes mark the owning row dirty once the presenter is attached to a row.
            /// </summary>
            protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
            {
                if (Parent != null)
                {
                    var rowPresenter = (RowBorderPresenter)Parent;
                    rowPresenter.IsDirty = true;
                }
                base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            }

            /// <summary>
            /// Refreshes each present line's border information in the same slot order as Layout.
            /// </summary>
            internal void GetBorderInformation(PaintingContext paintingContext)
            {
                if (_bottomBorder != null)
                {
                    _bottomBorder.GetBorderInformation(paintingContext);
                }
                if (_rightBorder != null)
                {
                    _rightBorder.GetBorderInformation(paintingContext);
                }
                if (_upBorder != null)
                {
                    _upBorder.GetBorderInformation(paintingContext);
                }
                if (_downBorder != null)
                {
                    _downBorder.GetBorderInformation(paintingContext);
                }
                if (_leftBorder != null)
                {
                    _leftBorder.GetBorderInformation(paintingContext);
                }
                if (_topBorder != null)
                {
                    _topBorder.GetBorderInformation(paintingContext);
                }

            }

        }
        #endregion

        #endregion

        #endregion
    }
}
