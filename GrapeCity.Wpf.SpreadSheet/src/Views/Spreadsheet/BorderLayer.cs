/*
 * Builds the WPF border pieces for worksheet cells one cell at a time, storing each piece in a
 * CellBorderPresenter slot keyed by edge or diagonal. For each cell, BuildCellBorder reads the
 * resolved line for each side through GetBorderLine and clears the slot when there is no line.
 * Otherwise it sends straight edges to BuildStraightBorder and diagonals to BuildDiagonal.
 * BuildStraightBorder checks the same edge of the preceding cell, the lines crossing at their
 * shared corner, and any diagonals beside the edge. When these allow it, it lengthens a piece
 * already held in this layer's child canvases instead of adding a new one. A run only grows when
 * the cell before it along the line was built earlier.
 */
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using SpreadUI = GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet.Printing;
using PrintViewportType = GrapeCity.Spreadsheet.Printing.ViewportType;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Layer that turns cell border formatting into line pieces, using the line lookup and child
    /// canvases it inherits from LineLayer.
    /// </summary>
    internal class BorderLayer : LineLayer
    {
        public BorderLayer(Viewport viewport) : base(viewport)
        {
            Background = Brushes.Transparent; // transparent background so this layer is hit-tested, for row/column resizing.
        }

        /// <summary>
        /// Fills or clears the border slots of one cell; cellBorderPresenter is created on first
        /// need and may stay null when the cell has no lines. With diagonalOnly set, the four
        /// straight edges are left untouched and only the two diagonal slots are refreshed. Left
        /// and top edges are handled for every cell, but right and bottom edges only when isLastCol
        /// or isLastRow is set. Each shared grid line is therefore requested from the cell to its
        /// right or below, except on the outer edge.
        /// </summary>
        internal void BuildCellBorder(PaintingContext context, int row, int column, bool isLastRow, bool isLastCol, ref CellBorderPresenter? cellBorderPresenter, bool diagonalOnly)
        {
            var viewport = this.Viewport;
            var sheet = viewport.Worksheet;
            int rightMostRowIndex = sheet!.RowCount - 1;
            int rightMostColIndex = sheet.ColumnCount - 1;
            var layoutManager = sheet.LayoutManager;

            var borderLayoutEngine = context.Viewport.BorderLayoutEngine;
            var viewportType = context.Viewport.ViewportType;
            var splitLayoutData = context.Spread.LayoutData;
            var rowsModel = splitLayoutData.GetRowLayoutModel(viewportType);
            var colsModel = splitLayoutData.GetColumnLayoutModel(viewportType);
            var layoutRow = rowsModel.GetModelIndex(row);
            var layoutColumn = colsModel.GetModelIndex(column);

            ViewportData viewportData = context.ViewportData; // for printing

            #region preprocess getting border line phase
            // Each edge below follows one rule: an empty or no-line style clears the slot, and a
            // real line is built. The slot is also cleared when BuildStraightBorder reports that
            // no new piece was stored for this cell.
            if (!diagonalOnly)
            {
                // left border line
                var leftBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(leftBorderLine.Style))
                {
                    // A merged edge leaves no piece of its own, so this cell's slot is cleared.
                    if (!BuildStraightBorder(context, row, column, BordersIndex.EdgeLeft, ref cellBorderPresenter) && cellBorderPresenter != null)
                    {
                        cellBorderPresenter[BordersIndex.EdgeLeft] = null;
                    }
                }
                else
                {
                    // Clearing matters when a presenter is reused: a line removed since the last
                    // build would otherwise stay in the slot.
                    if (cellBorderPresenter != null)
                    {
                        cellBorderPresenter[BordersIndex.EdgeLeft] = null;
                    }
                }
                // right border line
                if (isLastCol)
                {
                    // Only the last column builds a right edge, because every other cell's right
                    // edge is the next cell's left edge, which that cell builds itself.
                    var rightBorderLineOf1stInvisibleCell = GetBorderLine(context, borderLayoutEngine, sheet!, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                    if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(rightBorderLineOf1stInvisibleCell.Style))
                    {
                        if (!BuildStraightBorder(context, row, column, BordersIndex.EdgeRight, ref cellBorderPresenter) && cellBorderPresenter != null)
                        {
                            cellBorderPresenter[BordersIndex.EdgeRight] = null;
                        }
                    }
                    else
                    {
                        if (cellBorderPresenter != null)
                        {
                            cellBorderPresenter[BordersIndex.EdgeRight] = null;
                        }
                    }
                }
                // top border line
                var topBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(topBorderLine.Style))
                {
                    if (!BuildStraightBorder(context, row, column, BordersIndex.EdgeTop, ref cellBorderPresenter) && cellBorderPresenter != null)
                    {
                        cellBorderPresenter[BordersIndex.EdgeTop] = null;
                    }
                }
                else
                {
                    if (cellBorderPresenter != null)
                    {
                        cellBorderPresenter[BordersIndex.EdgeTop] = null;
                    }
                }
                // bottom border line
                if (isLastRow)
                {
                    // Only the last row builds a bottom edge, for the same reason: inner bottom
                    // edges are built as the next row's top edge.
                    var bottomBorderLineOf1stInvisibleCell = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                    if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(bottomBorderLineOf1stInvisibleCell.Style))
                    {
                        if (!BuildStraightBorder(context, row, column, BordersIndex.EdgeBottom, ref cellBorderPresenter) && cellBorderPresenter != null)
                        {
                            cellBorderPresenter[BordersIndex.EdgeBottom] = null;
                        }
                    }
                    else
                    {
                        if (cellBorderPresenter != null)
                        {
                            cellBorderPresenter[BordersIndex.EdgeBottom] = null;
                        }
                    }
                }
            }
            // diagonal up border line
            var diagonalUpLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
            // Diagonals are handled even when diagonalOnly is set. They never merge across cells,
            // so each cell with a diagonal gets its own piece.
            if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(diagonalUpLine.Style))
            {
                BuildDiagonal(context, row, column, ref cellBorderPresenter, isUp: true);
            }
            else
            {
                if (cellBorderPresenter != null)
                {
                    cellBorderPresenter[BordersIndex.DiagonalUp] = null;
                }
            }
            // diagonal down border line
            var diagonalDownLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
            if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(diagonalDownLine.Style))
            {
                BuildDiagonal(context, row, column, ref cellBorderPresenter, isUp: false);
            }
            else
            {
                if (cellBorderPresenter != null)
                {
                    cellBorderPresenter[BordersIndex.DiagonalDown] = null;
                }
            }
            #endregion
        }

        /// <summary>
        /// Default entry point from the base layer; it always rebuilds the straight edges together
        /// with the diagonals.
        /// </summary>
        internal override void BuildCellBorder(PaintingContext context, int row, int column, bool isLastRow, bool isLastCol, ref CellBorderPresenter? cellBorderPresenter)
        {
            BuildCellBorder(context, row, column, isLastRow, isLastCol, ref cellBorderPresenter, diagonalOnly: false);
        }

        /// <summary>
        /// Builds one diagonal piece, up or down, that spans exactly the given cell. The line is
        /// looked up again here, so the method also works when called without a prior check, and
        /// does nothing when the style is empty or no-line.
        /// </summary>
        private void BuildDiagonal(PaintingContext context, int row, int column, ref CellBorderPresenter? cellBorderPresenter, bool isUp)
        {
            // A row or column of -1 is the out-of-range marker used for neighbours beyond the
            // sheet edge; no piece is built for such a cell.
            if (row == -1 || column == -1)
            {
                return;
            }
            var viewport = this.Viewport;
            // Here the sheet comes from the viewport's worksheet, as in the other methods.
            var sheet = viewport.Worksheet!;
            var layoutManager = sheet.LayoutManager;

            var borderLayoutEngine = context.Viewport.BorderLayoutEngine;
            var viewportType = context.Viewport.ViewportType;
            var splitLayoutData = context.Spread.LayoutData;
            var rowsModel = splitLayoutData.GetRowLayoutModel(viewportType);
            var colsModel = splitLayoutData.GetColumnLayoutModel(viewportType);
            var layoutRow = rowsModel.GetModelIndex(row);
            var layoutColumn = colsModel.GetModelIndex(column);

            ViewportData viewportData = context.ViewportData; // for printing

            #region preprocess getting border line phase
            BorderLine diagonalLine;
            if (isUp)
            {
                diagonalLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
            }
            else
            {
                diagonalLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
            }
            // The presenter is created only once there is a line to store, so cells without
            // borders keep a null presenter.
            if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(diagonalLine.Style))
            {
                if (cellBorderPresenter == null)
                {
                    cellBorderPresenter = new CellBorderPresenter();
                }
                // The new piece is placed in its slot before its properties are set; the slot
                // holds the same object, so later assignments still reach it.
                var diagonalBorder = BorderLineLayoutEngine.CreateComBoLine(this.Viewport.Spread, diagonalLine);
                cellBorderPresenter[isUp ? BordersIndex.DiagonalUp : BordersIndex.DiagonalDown] = diagonalBorder;
                diagonalBorder.IsDiagonal = true;
                diagonalBorder.BordersIndex = isUp ? BordersIndex.DiagonalUp : BordersIndex.DiagonalDown;
                // Diagonals cover a single cell: start and end row are both row, and start and end
                // column are both column.
                diagonalBorder.StartRow = diagonalBorder.EndRow = row;
                diagonalBorder.StartCol = diagonalBorder.EndCol = column;
                var color = diagonalLine.Color;
                // An automatic color follows the sheet's gridline color index. For any index other
                // than 64 or 30, the index minus 8 is turned into an indexed color and then into
                // ARGB by the workbook's color manager. For 64 or 30, black is used.
                if (color.IsAutoColor())
                {
                    if (sheet.View.GridlineColorIndex != 64 && sheet.View.GridlineColorIndex != 30)
                    {
                        var autoGridlineColor = GrapeCity.Spreadsheet.Color.FromIndexedColor(sheet.View.GridlineColorIndex - 8, 0.0);
                        autoGridlineColor = sheet.Workbook.WorkbookSet.ColorManager.ToArgbColor(sheet.Workbook, autoGridlineColor);
                        diagonalBorder.Color = Spread.SharedObjects.GetBrush(ref autoGridlineColor);
                    }
                    else
                    {
                        diagonalBorder.Color = Brushes.Black;
                    }
                }
                else
                {
                    // An explicit color is turned into a brush through the spread's shared
                    // objects, as the gridline color is above.
                    diagonalBorder.Color = viewport.Spread.SharedObjects.GetBrush(ref color);
                }
            }
            #endregion
        }

        /// <summary>
        /// Builds or extends the piece for one straight edge of one cell. It returns true only when
        /// a new one-cell piece was stored in cellBorderPresenter. It returns false when the edge
        /// was joined onto an existing piece, or when the edge has no line. Callers clear the slot
        /// on false, so a joined edge is drawn once, by the piece it extended.
        /// </summary>
        private bool BuildStraightBorder(PaintingContext context, int row, int column, BordersIndex bordersIndex, ref CellBorderPresenter? cellBorderPresenter)
        {
            var viewport = this.Viewport;
            var sheet = viewport.Worksheet;
            var layoutManager = sheet.LayoutManager;

            var borderLayoutEngine = context.Viewport.BorderLayoutEngine;
            var viewportType = context.Viewport.ViewportType;
            var splitLayoutData = context.Spread.LayoutData;
            var rowsModel = splitLayoutData.GetRowLayoutModel(viewportType);
            var colsModel = splitLayoutData.GetColumnLayoutModel(viewportType);
            var layoutRow = rowsModel.GetModelIndex(row);
            var layoutColumn = colsModel.GetModelIndex(column);

            ViewportData viewportData = context.ViewportData; // for printing
            // tradBorderLine is this cell's line for the requested edge; everything gathered below
            // is compared against it.
            var tradBorderLine = GetBorderLine(context, borderLayoutEngine, sheet!, viewport, viewportData, row, column, layoutRow, layoutColumn, bordersIndex, false, BordersIndex.EdgeLeft);

            // All neighbour lines start as NoLine, so an edge kind not listed in the switch leaves
            // them empty and never allows a join.
            var previousCellBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var leadingCrossBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var trailingCrossBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var leadingDiagonalDownBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var leadingDiagonalUpBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var trailingDiagonalDownBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
            var trailingDiagonalUpBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;

            // Layout indices for the neighbours come from the viewport data's navigator, so they
            // follow the layout order rather than plain index arithmetic.
            IWorksheetNavigator navigator = viewportData;
            int safePReOrderLayoutRow = navigator.PreviousRow(viewport.Worksheet, layoutRow);
            int safePReOrderLayoutColumn = navigator.PreviousColumn(viewport.Worksheet, layoutColumn);
            int safeNextOrderLayoutRow = navigator.NextRow(viewport.Worksheet, layoutRow);
            int safeNextOrderLayoutColumn = navigator.NextColumn(viewport.Worksheet, layoutColumn);

            // Sheet-index neighbours become -1 at the first row or column, and past the last
            // visible index of the row or column model.
            var safePreviousRow = row > 0 ? row - 1 : -1;
            var safePreviousColumn = column > 0 ? column - 1 : -1;
            var safeNextRow = row < rowsModel.GetMaxVisibleIndex() ? row + 1 : -1;
            var safeNextColumn = column < colsModel.GetMaxVisibleIndex() ? column + 1 : -1;
            switch (bordersIndex)
            {
                // Top edge: the previous piece is the top edge of the cell to the left. The
                // crossing lines are the left edges of the cell above and of this cell, which meet
                // at the shared top-left corner. The diagonals checked are those of the cell above
                // and of this cell, on both sides of the edge.
                case BordersIndex.EdgeTop:
                    // Column 0 has no cell to its left, so nothing can be joined there.
                    if (column == 0) previousCellBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
                    else previousCellBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safePreviousColumn, layoutRow, safePReOrderLayoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    leadingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safePreviousRow, column, safePReOrderLayoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    trailingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    leadingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safePreviousRow, column, safePReOrderLayoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    leadingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safePreviousRow, column, safePReOrderLayoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    trailingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    trailingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    break;
                // Bottom edge: the previous piece is the bottom edge of the cell to the left. The
                // crossing lines are the left edges of this cell and of the cell below. The
                // diagonals checked are those of this cell and of the cell below.
                case BordersIndex.EdgeBottom:
                    if (column == 0) previousCellBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
                    else previousCellBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, layoutManager, row, safePreviousColumn, layoutRow, safePReOrderLayoutColumn, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                    leadingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    trailingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safeNextRow, column, safeNextOrderLayoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    leadingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    leadingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    trailingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safeNextRow, column, safeNextOrderLayoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    trailingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safeNextRow, column, safeNextOrderLayoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    break;
                // Left edge: the previous piece is the left edge of the cell above. The crossing
                // lines are the top edges of the cell to the left and of this cell. The diagonals
                // checked are those of the cell to the left and of this cell.
                case BordersIndex.EdgeLeft:
                    if (row == 0) previousCellBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
                    else previousCellBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, layoutManager, safePreviousRow, column, safePReOrderLayoutRow, layoutColumn, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    leadingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safePreviousColumn, layoutRow, safePReOrderLayoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    trailingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    leadingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safePreviousColumn, layoutRow, safePReOrderLayoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    leadingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safePreviousColumn, layoutRow, safePReOrderLayoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    trailingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    trailingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    break;
                // Right edge: the previous piece is the right edge of the cell above. The crossing
                // lines are the top edges of this cell and of the cell to the right. The diagonals
                // checked are those of this cell and of the cell to the right.
                case BordersIndex.EdgeRight:
                    if (row == 0) previousCellBorderLine = GrapeCity.Spreadsheet.BorderLine.NoLine;
                    else previousCellBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, safePreviousRow, column, safePReOrderLayoutRow, layoutColumn, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                    leadingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    trailingCrossBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safeNextColumn, layoutRow, safeNextOrderLayoutColumn, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    leadingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    leadingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, column, layoutRow, layoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    trailingDiagonalDownBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safeNextColumn, layoutRow, safeNextOrderLayoutColumn, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    trailingDiagonalUpBorderLine = GetBorderLine(context, borderLayoutEngine, sheet, viewport, viewportData, row, safeNextColumn, layoutRow, safeNextOrderLayoutColumn, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    break;
            }
            // A join needs no diagonal in either cell beside the edge, and the static CanLink must
            // accept the previous line and this one. A diagonal touching the edge therefore always
            // starts a new piece.
            bool stretch = SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(leadingDiagonalDownBorderLine.Style)
                && SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(leadingDiagonalUpBorderLine.Style)
                && SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(trailingDiagonalUpBorderLine.Style)
                && SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(trailingDiagonalDownBorderLine.Style)
                && SpreadUI.BorderLayoutEngine.CanLink(ref previousCellBorderLine, ref tradBorderLine);
            if (stretch)
            {
                // The engine's CanLink then also weighs the leading crossing line at the joint, so
                // a line crossing the corner can still split the run.
                stretch = borderLayoutEngine.CanLink(leadingCrossBorderLine, previousCellBorderLine, tradBorderLine);
            }

            // To join, the piece holding the previous cell's edge is found in this layer's child
            // canvases, and its end is moved one cell further. The join is dropped when the lookup
            // fails or the piece does not end right before this cell.
            if (stretch) // maximize line stretch effect
            {
                switch (bordersIndex)
                {
                    case BordersIndex.EdgeTop:
                    case BordersIndex.EdgeBottom:
                        // A negative layer or presenter index means no piece holding the previous
                        // cell's horizontal edge was found, so a new piece is built instead.
                        FindFirstCellIndexContainsHorizontalBorder(row, column, bordersIndex, out int horizontalLayerIndex, out int horizontalPresenterIndex);
                        if (horizontalLayerIndex < 0 || horizontalPresenterIndex < 0) { stretch = false; break; }
                        // Children of this layer are canvases, and their children are cell
                        // presenters; the two indices address one presenter inside one canvas.
                        var tradComboLine = (CellBorderPresenter)((System.Windows.Controls.Canvas)base.Children[horizontalLayerIndex]).Children[horizontalPresenterIndex];
                        var comboLine = tradComboLine[bordersIndex];
                        // Example: a top border across columns 3 to 5 of one row. Column 3 gets a
                        // new piece 3..3. At column 4 the piece ends at 3, which equals 4 - 1, so
                        // it becomes 3..4. At column 5 it becomes 3..5.
                        if (comboLine.EndCol != column - 1) { stretch = false; break; }
                        comboLine.EndCol = column;
                        break;
                    case BordersIndex.EdgeLeft:
                    case BordersIndex.EdgeRight:
                        FindFirstCellIndexContainsVerticalBorder(row, column, bordersIndex, out int verticalLayerIndex, out int verticalPresenterIndex);
                        if (verticalLayerIndex < 0 || verticalPresenterIndex < 0) { stretch = false; break; }
                        var tradComboLine2 = (CellBorderPresenter)((System.Windows.Controls.Canvas)base.Children[verticalLayerIndex]).Children[verticalPresenterIndex];
                        var comboLine2 = tradComboLine2[bordersIndex];
                        // Same adjacency rule downward: a piece ending at row - 1 is extended to
                        // row. A gap, such as a hidden row between the pieces, prevents the join.
                        if (comboLine2.EndRow != row - 1) { stretch = false; break; }
                        comboLine2.EndRow = row;
                        break;
                }
            }
            // The edge now belongs to the extended piece, so false is returned and the caller
            // clears this cell's slot.
            if (stretch)
            {
                return false;
            }

            // No join was possible, so this cell starts its own piece covering only this cell;
            // later cells along the line may extend it.
            if (!SpreadUI.BorderLayoutEngine.IsEmptyOrNoLine(tradBorderLine.Style))
            {
                var border = BorderLineLayoutEngine.CreateComBoLine(this.Viewport.Spread, tradBorderLine);
                border.BordersIndex = bordersIndex;
                border.StartRow = row;
                border.EndRow = row;
                border.StartCol = column;
                border.EndCol = column;

                // The presenter is created lazily, only once a piece actually has to be stored.
                if (cellBorderPresenter == null)
                {
                    cellBorderPresenter = new CellBorderPresenter();
                }
                cellBorderPresenter[bordersIndex] = border;
                return true;
            }
            // No line on this edge: nothing is stored, and the caller clears the slot.
            return false;
        }
    }
}
