/*
 * Builds the gridlines of a spreadsheet viewport as ComboLine entries held in CellBorderPresenter
 * objects, and paints the viewport background when the workbook's normal style has a fill.
 * BuildCellBorder is called per cell and hands each edge whose own border is empty to
 * BuildStraightBorder. That method either stretches the line already stored for the preceding cell
 * or adds a new one-cell line to the presenter. UpdateSettings sets the background, the visibility
 * and the shared _gridlineColor brush that every new line copies, and Refresh runs it before the
 * base refresh. Measure and arrange give the whole area to a background fill and align patterned
 * brushes to the cell grid.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.CellType;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Derives from LineLayer, from which Viewport, Children, GetBorderLine and the
    /// FindFirstCellIndex helpers used below are inherited.
    /// </summary>
    class GridLineLayer : LineLayer
    {
        /// <summary>
        /// Brush copied into every gridline ComboLine created here and set only by
        /// UpdateGridlineColor: either a frozen brush built from the sheet's indexed gridline color
        /// or a stock black or light-gray brush.
        /// </summary>
        internal Brush _gridlineColor;

        public GridLineLayer(Viewport viewport) : base(viewport)
        {
            // Gridlines are decoration only, so the layer takes no hit tests and mouse input
            // reaches the elements beneath it.
            this.IsHitTestVisible = false;

            // Background, visibility and gridline color must be set before the first build,
            // because each new line copies _gridlineColor when it is created.
            UpdateSettings();
        }

        void UpdateGridlineColor()
        {
            Viewport vp = this.Viewport;
            Worksheet worksheet = vp.Worksheet;
            WorksheetView view = worksheet.View;

            // A custom color applies only when the view turns off the default color and the index
            // is not 64; every other case falls through to the stock brushes at the end.
            if (!view.DefaultGridlineColor)
            {
                int clr = worksheet.View.GridlineColorIndex;
                if (clr != 64)
                {
                    GrapeCity.Spreadsheet.Color color = GrapeCity.Spreadsheet.Color.FromIndexedColor(clr - 8, 0.0);
                    // The solid fill carries the chosen color as its foreground with white behind
                    // it, and the shared object cache turns that fill into a brush.
                    Fill fill = new Fill(PatternType.Solid, color, GrapeCity.Spreadsheet.Color.FromArgb(255, 255, 255));
                    _gridlineColor = Spread.SharedObjects.RequireBrush(ref fill);
                    // A frozen brush cannot be modified, which lets WPF skip change tracking and
                    // use it across threads.
                    _gridlineColor.Freeze();

                    return;
                }
            }

            // Print view mode draws black gridlines; every other mode uses light gray.
            _gridlineColor = vp.Spread.ViewMode == ViewMode.Print ? Brushes.Black : Brushes.LightGray;
        }

        /// <summary>
        /// Decides whether one edge of the cell at view position (row, column) needs a gridline.
        /// Returns false when the edge is joined to the line already stored for the previous cell
        /// in the same direction, whose end is then moved to this cell. Otherwise it stores a new
        /// one-cell gridline in cellBorderPresenter, creating the presenter if it is null, and
        /// returns true.
        /// </summary>
        bool BuildStraightBorder(PaintingContext context, int row, int column, BordersIndex bordersIndex, ref CellBorderPresenter cellBorderPresenter)
        {
            Viewport vp = this.Viewport;
            // currentBorderLine and bafore hold the two perpendicular edges meeting at the corner
            // where this edge starts, bafore2 to bafore5 the diagonals of the cells at that
            // corner, and bafter the same edge of the preceding cell. All start as NoLine.
            BorderLine currentBorderLine = BorderLine.NoLine;

            BorderLine bafore = BorderLine.NoLine;
            BorderLine bafore2 = BorderLine.NoLine;
            BorderLine bafore3 = BorderLine.NoLine;
            BorderLine bafore4 = BorderLine.NoLine;
            BorderLine bafore5 = BorderLine.NoLine;

            BorderLine bafter = BorderLine.NoLine;

            // True means this edge may be merged into an existing line; each check below can only
            // clear it.
            bool skipDrawingGridline = true;
            Worksheet worksheet = vp.Worksheet;
            BorderLayoutEngine borderLayoutEngine = context.Viewport.BorderLayoutEngine;
            ViewportType viewportType = context.Viewport.ViewportType;
            // Layout models map view positions to model indexes, and the navigator then gives the
            // model index of the neighboring row or column on each side.
            LayoutModel rowLayoutModel = context.Spread.LayoutData.GetRowLayoutModel(viewportType);
            LayoutModel columnLayoutModel = context.Spread.LayoutData.GetColumnLayoutModel(viewportType);
            int rowIndex = rowLayoutModel.GetModelIndex(row);
            int columnIndex = columnLayoutModel.GetModelIndex(column);
            IWorksheetNavigator worksheetNavigator = context.ViewportData;
            int lastRowIndex = worksheetNavigator.PreviousRow(worksheet, rowIndex);
            int lastColumnIndex = worksheetNavigator.PreviousColumn(worksheet, columnIndex);
            int nextRowIndex = worksheetNavigator.NextRow(worksheet, rowIndex);
            int nextColumnIndex = worksheetNavigator.NextColumn(worksheet, columnIndex);          
            ViewportData data = context.ViewportData;
            // Neighbors in view coordinates are -1 when they fall outside. At row 0, row0 is -1,
            // and when row equals the maximum visible index, rowLoop is -1 instead of row + 1.
            int row0 = row > 0 ? row - 1 : -1;
            int column0 = column > 0 ? column - 1 : -1;
            int rowLoop = row < rowLayoutModel.GetMaxVisibleIndex() ? row + 1 : -1;
            int columnLoop = column < columnLayoutModel.GetMaxVisibleIndex() ? column + 1 : -1;

            switch (bordersIndex)
            {
                case BordersIndex.EdgeTop:
                    {
                        // In the first column there is no earlier line to extend, so a new
                        // gridline is always started.
                        if (column == 0)
                        {
                            bafter = BorderLine.Empty;
                            skipDrawingGridline = false;
                        }
                        else
                        {
                            // bafter is the top edge of the cell to the left.
                            bafter = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column0, rowIndex, lastColumnIndex, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        }

                        //后面跟中间
                        currentBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row0, column, lastRowIndex, columnIndex, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        //当前格
                        bafore = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);

                        //往左下 后中
                        bafore2 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row0, column, lastRowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右下 后中
                        bafore3 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row0, column, lastRowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);

                        //往左下 前中
                        bafore4 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右下 前中
                        bafore5 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                        break;
                    }

                // Same shape as the top edge, but the corner is the bottom-left one, so the
                // vertical edges and diagonals of this row and of rowLoop are read.
                case BordersIndex.EdgeBottom:
                    {
                        if (column == 0)
                        {
                            bafter = BorderLine.Empty;
                            skipDrawingGridline = false;
                        }
                        else
                        {
                            bafter = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column0, rowIndex, lastColumnIndex, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                        }

                        //当前格 中
                        currentBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        //右边 后格
                        bafore = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, rowLoop, column, nextRowIndex, columnIndex, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);

                        //往左下 当前中
                        bafore2 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右下 当前中
                        bafore3 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);

                        //往左
                        bafore4 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, rowLoop, column, nextRowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右
                        bafore5 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, rowLoop, column, nextRowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                        break;
                    }
                // Vertical edges run downward, so bafter is the right edge of the row above, and
                // the corner checked is the top-right one, shared with columnLoop.
                case BordersIndex.EdgeRight:
                    {
                        // In this case, row 0 sets bafter to Empty without clearing the flag, so
                        // whether the edge joins is left to the checks below.
                        if (row == 0)
                        {
                            bafter = BorderLine.Empty;
                        }
                        else
                        {
                            bafter = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row0, column, lastRowIndex, columnIndex, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                        }
                        //当前格 中
                        currentBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        //上边 后格
                        bafore = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, columnLoop, rowIndex, nextColumnIndex, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);

                        //往左下 当前中
                        bafore2 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右下 当前中
                        bafore3 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);

                        //往左
                        bafore4 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, columnLoop, rowIndex, nextColumnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        //往右
                        bafore5 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, columnLoop, rowIndex, nextColumnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                        break;
                    }
                case BordersIndex.EdgeLeft:
                    {

                        // In the first row there is nothing above to extend, so a new gridline is
                        // always started.
                        if (row == 0)
                        {
                            bafter = BorderLine.Empty;
                            skipDrawingGridline = false;
                        }
                        else
                        {
                            bafter = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row0, column, lastRowIndex, columnIndex, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        }

                        // The top edges of the left neighbor and of this cell meet at the top-left
                        // corner; column0 is -1 in the first column.
                        currentBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column0, rowIndex, lastColumnIndex, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        //当前格 中
                        bafore = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);

                        bafore2 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column0, rowIndex, lastColumnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        bafore3 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column0, rowIndex, lastColumnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);

                        bafore4 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                        bafore5 = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);

                        break;
                    }
            }

            // Joining requires every diagonal at the corner to be empty or no line and the
            // previous edge to equal NoLine exactly. Any drawn diagonal or border there starts a
            // new segment.
            if (skipDrawingGridline)
            {
                skipDrawingGridline = BorderLayoutEngine.IsEmptyOrNoLine(bafore3.Style) && BorderLayoutEngine.IsEmptyOrNoLine(bafore5.Style) &&
                    BorderLayoutEngine.IsEmptyOrNoLine(bafore4.Style) && BorderLayoutEngine.IsEmptyOrNoLine(bafore2.Style) &&
                    bafter.Equals(BorderLine.NoLine);
            }

            if (skipDrawingGridline)
            {
                // Finally, the two crossing edges must pass the border engine's CanLink test with
                // NoLine for the run to continue past the corner.
                skipDrawingGridline = borderLayoutEngine.CanLink(currentBorderLine, bafore, BorderLine.NoLine);
            }

            if (skipDrawingGridline)
            {
                ComboLine comboLine;

                switch (bordersIndex)
                {
                    case BordersIndex.EdgeTop:
                    case BordersIndex.EdgeBottom:
                        {
                            // Searches the presenters for the one holding this edge's current
                            // horizontal line; a negative value in either output means none was
                            // found.
                            FindFirstCellIndexContainsHorizontalBorder(row, column, bordersIndex, out var foundRowIndex, out var foundColumnIndex);
                            if (foundRowIndex < 0 || foundColumnIndex < 0)
                            {
                                skipDrawingGridline = false;
                            }
                            else
                            {
                                // Children holds one Canvas per row, each holding
                                // CellBorderPresenter objects, so the two indexes select the
                                // presenter that owns the line.
                                var prevRowPresenter = (System.Windows.Controls.Canvas)Children[foundRowIndex];
                                var prevColumnPresenter = (CellBorderPresenter)prevRowPresenter.Children[foundColumnIndex];

                                comboLine = prevColumnPresenter[bordersIndex];
                                // Only a line ending at the previous column is contiguous. For
                                // example, a line spanning columns 2 to 4 becomes 2 to 5 when
                                // column is 5, while a gap leaves it alone and a new line is
                                // started.
                                if (comboLine.EndCol == column - 1)
                                    comboLine.EndCol = column;
                                else
                                    skipDrawingGridline = false;
                            }

                            break;
                        }

                    case BordersIndex.EdgeLeft:
                    case BordersIndex.EdgeRight:
                        {
                            // Same search for vertical lines.
                            FindFirstCellIndexContainsVerticalBorder(row, column, bordersIndex, out var foundRowIndex, out var foundColumnIndex);
                            if (foundRowIndex < 0 || foundColumnIndex < 0)
                            {
                                skipDrawingGridline = false;
                            }
                            else
                            {
                                var prevRowPresenter = (System.Windows.Controls.Canvas)Children[foundRowIndex];
                                var prevColumnPresenter = (CellBorderPresenter)prevRowPresenter.Children[foundColumnIndex];

                                comboLine = prevColumnPresenter[bordersIndex];
                                // Same rule downward: a line ending at row - 1 is lengthened by
                                // one row.
                                if (comboLine.EndRow == row - 1)
                                    comboLine.EndRow = row;
                                else
                                    skipDrawingGridline = false;
                            }
                            break;
                        }
                }
            }

            // Merged: nothing is added, and the caller's presenter is left unchanged.
            if (skipDrawingGridline)
            {
                return false;
            }

            // New gridline covering only this cell's edge; later cells may stretch it through the
            // merge branch above.
            var line = BorderLineLayoutEngine.CreateComBoLine(this.Viewport.Spread, BorderLine.NoLine);

            line.Color = _gridlineColor;
            line.IsGridLine = true;
            line.BordersIndex = bordersIndex;
            line.StartRow = row;
            line.EndRow = row;
            line.StartCol = column;
            line.EndCol = column;

            // The presenter is created on demand, so cells without gridlines need none, and the
            // ref parameter hands the new one back to the caller.
            if (cellBorderPresenter == null)
            {
                cellBorderPresenter = new CellBorderPresenter();
            }

            cellBorderPresenter[bordersIndex] = line;

            return true;

        }

        /// <summary>
        /// Returns true only when one line has style None and the other is empty or no line. For
        /// example, None beside None returns IsEmptyOrNoLine(None), while two lines that both have
        /// other styles return false.
        /// </summary>
        static bool ShouldPaintGridLine(BorderLine borderLine, BorderLine neighborBorderLine)
        {
            if (borderLine.Style == BorderLineStyle.None || neighborBorderLine.Style == BorderLineStyle.None)
            {
                if (borderLine.Style == BorderLineStyle.None)
                {
                    return BorderLayoutEngine.IsEmptyOrNoLine(neighborBorderLine.Style);
                }
                else
                {
                    return BorderLayoutEngine.IsEmptyOrNoLine(borderLine.Style);
                }
            }

            return false;
        }

        /// <summary>
        /// Called per cell. Each shared edge is handled once: left and top edges are built for
        /// every cell, but right and bottom edges only for the last column and last row, which
        /// close the grid. An edge with its own border style, neither empty nor no line, gets no
        /// gridline.
        /// </summary>
        internal override void BuildCellBorder(PaintingContext context, int row, int column, bool isLastRow, bool isLastCol, ref CellBorderPresenter cellBorderPresenter)
        {
            Viewport vp = this.Viewport;
            Worksheet worksheet = vp.Worksheet;
            BorderLayoutEngine borderLayoutEngine = context.Viewport.BorderLayoutEngine;
            ViewportType viewportType = context.Viewport.ViewportType;
            LayoutModel rowLayoutModel = context.Spread.LayoutData.GetRowLayoutModel(viewportType);
            LayoutModel columnLayoutModel = context.Spread.LayoutData.GetColumnLayoutModel(viewportType);
            int rowIndex = rowLayoutModel.GetModelIndex(row);
            int columnIndex = columnLayoutModel.GetModelIndex(column);
            ViewportData data = context.ViewportData;

            var leftBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex,
                BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
            // The bool returned by BuildStraightBorder is not needed here, because any new line
            // reaches the caller through the ref presenter.
            if (BorderLayoutEngine.IsEmptyOrNoLine(leftBorderLine.Style))
            {
                BuildStraightBorder(context, row, column, BordersIndex.EdgeLeft, ref cellBorderPresenter);
            }

            if (isLastCol)
            {
                var rightBorderline = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex,
                                BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                if (BorderLayoutEngine.IsEmptyOrNoLine(rightBorderline.Style))
                {
                    BuildStraightBorder(context, row, column, BordersIndex.EdgeRight, ref cellBorderPresenter);
                }
            }

            var topBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex,
                            BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
            if (BorderLayoutEngine.IsEmptyOrNoLine(topBorderLine.Style))
            {
                BuildStraightBorder(context, row, column, BordersIndex.EdgeTop, ref cellBorderPresenter);
            }

            if (isLastRow)
            {
                var bottomBorderLine = GetBorderLine(context, borderLayoutEngine, worksheet, vp, data, row, column, rowIndex, columnIndex,
                               BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                if (BorderLayoutEngine.IsEmptyOrNoLine(bottomBorderLine.Style))
                {
                    BuildStraightBorder(context, row, column, BordersIndex.EdgeBottom, ref cellBorderPresenter);
                }
            }
        }

        internal override bool Visible
        {
            // Non-cell viewports always show the layer; the cell area follows the sheet's
            // DisplayGridlines setting.
            get { return this.Viewport.ViewportType != ViewportType.Cells || this.Viewport.Worksheet.View.DisplayGridlines; }
        }

        void UpdateSettings()
        {
            Viewport vp = this.Viewport;
            if (vp.ViewportType == ViewportType.Cells)
            {

                // A fill on the workbook's normal style makes the layer the cell-area background.
                // Its brush is used and the layer stays visible even when gridlines are off. This
                // branch returns before UpdateGridlineColor, so _gridlineColor keeps its previous
                // value.
                Fill fill = this.Viewport.Worksheet.Workbook.Styles.NormalStyle.Fill;
                bool hasFill = fill.PatternType != PatternType.None;
                if (hasFill)
                {
                    Background = Spread.SharedObjects.GetBrush(ref fill);
                    Visibility = Visibility.Visible;

                    return;
                }
            }

            // Without that fill, visibility follows Visible, the background is cleared and the
            // gridline color is recomputed from the view.
            Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;

            this.Background = null;
            this.UpdateGridlineColor();
        }

        internal override void Refresh()
        {
            // Settings run first so the base refresh sees the current background, visibility and
            // gridline color; InvalidateVisual then forces a repaint.
            UpdateSettings();
            base.Refresh();
            this.InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Viewport vp = this.Viewport;
            // With a normal-style fill the layer claims all the size it is offered so its
            // background covers the viewport; otherwise the base layer measures.
            if (vp.ViewportType == ViewportType.Cells)
            {
                Fill fill = vp.Worksheet.Workbook.Styles.NormalStyle.Fill;
                bool hasFill = fill.PatternType != PatternType.None;
                if (hasFill)
                {
                    return availableSize;
                }
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Viewport vp = this.Viewport;
            if (vp.ViewportType == ViewportType.Cells)
            {
                Fill fill = vp.Worksheet.Workbook.Styles.NormalStyle.Fill;
                bool hasFill = fill.PatternType != PatternType.None;
                if (hasFill)
                {
                    // Only patterns from Gray75 to StripeDiagonalUp are aligned. The viewport must
                    // show at least one row and one column, checked by Row <= Row2 and Column <=
                    // Column2.
                    if (fill.PatternType >= PatternType.Gray75 && fill.PatternType <= PatternType.StripeDiagonalUp)
                    {
                        if (this.Background is DrawingBrush drawingBrush && vp.Row <= vp.Row2 && vp.Column <= vp.Column2)
                        {
                            // The pattern is anchored to the absolute position of the first shown
                            // cell so it lines up with the cell grid, not with the layer's corner.
                            this.Viewport.GetCellAbsolutePosition(vp.Row, vp.Column, out double x, out double y);
                            var alignedDrawingBrush = CellBackground.AlignPatternBrush(drawingBrush, x, y);
                            // The brush is reassigned only when alignment returned a different
                            // object, which avoids a needless property change.
                            if (alignedDrawingBrush != drawingBrush)
                                this.Background = alignedDrawingBrush;
                        }
                    }

                    // As in measure, a background fill takes the full arranged size instead of the
                    // base layout.
                    return arrangeSize;
                }
            }

            return base.ArrangeOverride(arrangeSize);
        }
    }
}
