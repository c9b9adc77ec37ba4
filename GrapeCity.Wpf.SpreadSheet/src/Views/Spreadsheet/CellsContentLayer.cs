/*
 * Paints the content of one viewport's cells as WPF elements grouped by row. Each row gets a
 * RowContentPresenter: FillPresenter holds backgrounds, ConditionalFormattingPresenter holds data
 * bars and icons, and ValuePresenter holds cell content, each child keyed by view column. In a
 * cells viewport, Draw first clears overflow text now outside the visible columns. It then paints
 * overflow coming from the left, lets the base layer paint the visible cells through the DrawCell
 * override, paints overflow coming from the right, and finally paints the new row. The shared
 * PaintingContext carries the overflow flag that switches DrawCell to text-only painting.
 */
using GrapeCity.Wpf.SpreadSheet.CellType;
using static GrapeCity.Wpf.SpreadSheet.CellType.HeaderCellType;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Spreadsheet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.CalcEngine;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class CellsContentLayer : CellsLayer
    {
        /// <summary>
        /// Sentinel view row for the extra new row; Draw hands it to the base layer and DrawCell
        /// recognizes it by equality.
        /// </summary>
        private const int NewRowViewIndex = int.MaxValue - 1;
        /// <summary>
        /// Model row given to the cell type and stored in the context while the new row is painted,
        /// in place of a real model row.
        /// </summary>
        private const int NewRowModelIndex = -1;

        public CellsContentLayer(Viewport viewport) :
            base(viewport)
        {
        }

        /// <summary>
        /// Each row gets a RowContentPresenter so fill, conditional formatting and value elements
        /// live in separate child collections.
        /// </summary>
        protected override RowControlPresenter CreateRowControlPresenter(int index)
        {
            return new RowContentPresenter(index);
        }

        /// <summary>
        /// Finds the row presenter by view row; null also when the row has no presenter or its
        /// ValuePresenter is null.
        /// </summary>
        internal OverflowData GetOverflowData(int rowIndex)
        {
            var children = Children;
            int index = GetControlIndex(children, rowIndex);
            if (index >= 0)
            {
                var child = children[index];
                var rowControlPresenter = ((RowContentPresenter)child).ValuePresenter;
                if (rowControlPresenter != null)
                {
                    return rowControlPresenter.GetOverflowData();//可能返回null
                }
            }
            return null;
        }

        /// <summary>
        /// Per-cell entry point used by the base layer and by DrawOverflow; returns whether
        /// anything was added. Cells covered by an overlay and cells with no data are skipped.
        /// While overflow is being painted, the context flag makes the private overload paint text
        /// only.
        /// </summary>
        protected override bool DrawCell(RowControlPresenter rowPresenter, int rowIndex, int columnIndex, PaintingContext paintingContext)
        {
            if (paintingContext.HasOverlayCell(rowIndex, columnIndex))
            {
                return false;
            }

            CellData data = paintingContext.ViewportData[rowIndex, columnIndex];
            if (data == null || data == CellData.Empty)
            {
                return false;
            }

            return DrawCell(paintingContext, rowPresenter, columnIndex, data, paintingContext._paintingOverflow);
        }

        /// <summary>
        /// Paints one cell into the row presenter's three child collections. Returns true when an
        /// element was added or a data bar or icon counts as drawn. A cell whose value is a
        /// CellImage and which has no visualizer gets ImageVisualizer.Default. With drawTextOnly,
        /// backgrounds and conditional formatting elements are skipped, but content is still added.
        /// </summary>
        private bool DrawCell(PaintingContext context, RowControlPresenter rowPresenter, int columnIndex, CellData cellData, bool drawTextOnly)
        {
            bool isDraw = false;
            var rowContentPresenter = (RowContentPresenter)rowPresenter;

            var cellType = cellData.CellType;
            if (cellType == null)
            {
                cellType = context.DefaultCellType;
            }
            var functionVisualizer = cellData.CellFormat.FunctionVisualizer;
            if (functionVisualizer == null && cellData.Value is GrapeCity.CalcEngine.CellImage)
            {
                functionVisualizer = ImageVisualizer.Default;
            }
            var normal = functionVisualizer == null || !functionVisualizer.IsVisual;
            // Example: a visual visualizer whose IsShowCell returns false gives normal = false and
            // isShowCell = true, so only the visualizer block at the end runs. If IsShowCell
            // returns true, isShowCell is false and the cell type paints as for a plain value.
            var isShowCell = !normal && !functionVisualizer.IsShowCell(cellData.Value);

            var rowIndex = rowPresenter.Index;



            if (normal || !isShowCell)
            {
                if (!drawTextOnly)
                {
                    var cellBackground = cellType.PaintBackground(context, rowIndex, columnIndex, cellData);
                    if (cellBackground != null)
                    {
                        AddIndexedChild(rowContentPresenter.FillPresenter.Children, cellBackground, columnIndex);
                        isDraw = true;
                    }
                }

                UIElement cellContent;
                // The new row has no model row, so it is painted with model row -1 and gets no
                // conditional formatting.
                if (rowIndex == NewRowViewIndex)
                {
                    // The context's view row and column are updated before each PaintContent call;
                    // here the row is the model index -1 rather than the sentinel.
                    context._viewRow = NewRowModelIndex;
                    context._viewColumn = columnIndex;
                    cellContent = cellType.PaintContent(context, NewRowModelIndex, columnIndex, cellData);
                    var backgroundHover = cellContent as IBackgroundHoverSupport;
                    if (backgroundHover != null)
                    {
                        backgroundHover.HoverManager = context.HoverManager;
                    }
                }
                else
                {
                    var databarRule = cellData.CellFormatInternal.DatabarRule;
                    // Icon sets are ignored for rotated text; data bars apply at any rotation.
                    var iconSetRule = cellData.CellFormatInternal.Format.Alignment.TextRotation == 0 ? cellData.CellFormatInternal.IconSetRule : null;

                    if (databarRule != null || iconSetRule != null)
                    {
                        // A data bar always gets a CfVisualizer; an icon set rule gets one only
                        // when the resolved icon set is above None. isDraw is set even when
                        // drawTextOnly suppresses the element.
                        if (databarRule != null || (IconSet)cellData.CellFormatInternal.Icon.IconSet > IconSet.None)
                        {
                            if (!drawTextOnly)
                            {
                                var cfControl = new CfVisualizer(context, cellData);
                                AddIndexedChild(rowContentPresenter.ConditionalFormattingPresenter.Children, cfControl, columnIndex);
                            }
                            isDraw = true;
                        }

                        // When the rule shows only the bar or icon, the cell's value is not
                        // painted at all.
                        if (cellData.ShowCfOnly())
                        {
                            return isDraw;
                        }
                    }

                    context._viewRow = rowIndex;
                    context._viewColumn = columnIndex;
                    cellContent = cellType.PaintContent(context, rowIndex, columnIndex, cellData);
                }

                // Content that supports background hover gets the shared hover manager before it
                // is added.
                if (cellContent != null)
                {
                    var hoverSupport = cellContent as IBackgroundHoverSupport;
                    if (hoverSupport != null)
                    {
                        hoverSupport.HoverManager = context.HoverManager;
                    }
                    AddIndexedChild(rowContentPresenter.ValuePresenter.Children, cellContent, columnIndex);

                    isDraw = true;
                }
            }

            // If the visualizer is not a FunctionVisualizer, nothing is painted on this path and
            // false is returned.
            if (isShowCell)
            {
                var visualizer = functionVisualizer as FunctionVisualizer;
                if (visualizer != null)
                {
                    UIElement background;
                    // Visualizers without their own background fall back to the workbook's
                    // UniversalCellType background; drawTextOnly is not consulted on this path.
                    if (visualizer.IsBackgroundSupported)
                    {
                        background = visualizer.PaintBackground(context, cellData);
                    }
                    else
                    {
                        background = UniversalCellType.FromWorkbook(context.Workbook).PaintBackground(context, rowIndex, columnIndex, cellData, false);
                    }

                    if (background != null)
                    {
                        AddIndexedChild(rowContentPresenter.FillPresenter.Children, background, columnIndex);
                        isDraw = true;
                    }

                    context._viewRow = rowIndex;
                    context._viewColumn = columnIndex;
                    var content = visualizer.PaintContent(context, cellData);
                    if (content != null)
                    {
                        var hoverSupport = content as IBackgroundHoverSupport;
                        if (hoverSupport != null)
                        {
                            hoverSupport.HoverManager = context.HoverManager;
                        }
                        AddIndexedChild(rowContentPresenter.ValuePresenter.Children, content, columnIndex);
                        isDraw = true;
                    }
                }
            }

            return isDraw;
        }

        /// <summary>
        /// Removes the elements for view columns column..column2 from every row presenter in the
        /// given presenter. For each row, it then redraws the vertical grid lines and borders that
        /// the row's overflow text covered, and drops that overflow data. A negative
        /// GetControlIndex result is read as the complement of an insertion position: from moves to
        /// the first element after column, and to moves to the last element before column2.
        /// Example: elements at columns 2, 5 and 8 with a clear of 3..7 give from = 1 and to = 1,
        /// so only column 5's element goes.
        /// </summary>
        internal override void ClearRowPresenter(IndexedControlPresenter rowContentPresenter, int column, int column2)
        {
            var rowPresenters = rowContentPresenter.Children;
            for (int rpi = 0, len = rowPresenters.Count; rpi < len; rpi++)
            {
                var rowPresenter = (RowControlPresenter)(rowPresenters[rpi]);
                var cells = rowPresenter.Children;
                var cellCount = cells.Count;
                if (cellCount > 0)
                {
                    var from = GetControlIndex(cells, column);
                    int to;
                    // A single column that has an element needs no second search.
                    if (from >= 0 && column == column2)
                    {
                        to = from;
                    }
                    else
                    {
                        if (from < 0)
                        {
                            from = ~from;
                        }
                        to = GetControlIndex(cells, column2);
                        if (to < 0)
                        {
                            to = ~to - 1;
                        }
                    }

                    var removeCount = to - from + 1;
                    // Nothing lay inside the range; the row is still remeasured.
                    if (removeCount > 0)
                    {
                        rowPresenter.Children.RemoveRange(from, removeCount);
                    }
                    else
                    {
                        rowPresenter.InvalidateMeasure();
                    }


                    int rindex = rowPresenter.Index;
                    // The overflow data is looked up by this row's index in this layer's Children.
                    // Border painting is bracketed by StartPainting and StopPainting around the
                    // loop.
                    OverflowData oldOverflows = GetOverflowData(rindex);
                    if (oldOverflows != null)
                    {
                        var paintingContext = new PaintingContext(Viewport);
                        paintingContext.Viewport.BorderLayoutEngine.StartPainting();
                        for (int i = 0; i < oldOverflows.Count; i++)
                        {
                            var or = oldOverflows[i];
                            Viewport.GridLineLayer?.DrawVerticalLines(paintingContext, rindex, or.Column, or.Column2);
                            Viewport.BorderLayer?.DrawVerticalLines(paintingContext, rindex, or.Column, or.Column2);
                        }

                        oldOverflows.Clear();
                        paintingContext.Viewport.BorderLayoutEngine.StopPainting();
                    }
                }
            }
        }

        /// <summary>
        /// The normal-style brush is painted in OnRender, so the layer is invalidated to refill the
        /// new visible range before the base layer scrolls the rows.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            if (Viewport.Spread.NormalStyleBrush != null)
            {
                this.InvalidateVisual();
            }
            base.Scroll(context, oldIndex, oldIndex2, newIndex, newIndex2, isHorizontal, offset: 0);
        }

        /// <summary>
        /// Fills the area of the visible rows and columns with the normal-style brush. A row or
        /// column range whose start is past its end gives zero size, and no brush means no fill.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var viewport = this.Viewport;
            var brush = viewport.Spread.NormalStyleBrush;
            if (brush != null)
            {
                var viewportType = viewport.ViewportType;
                var layoutData = viewport.Spread.LayoutData;
                var w = viewport.Column <= viewport.Column2
                    ? layoutData.GetColumnLayoutModel(viewportType).GetSize(viewport.Column, viewport.Column2)
                    : 0;
                var h = viewport.Row <= viewport.Row2
                    ? layoutData.GetRowLayoutModel(viewportType).GetSize(viewport.Row, viewport.Row2)
                    : 0;
                dc.DrawRectangle(brush, null, new Rect(0, 0, w, h));
            }
        }

        /// <summary>
        /// Hook for subclasses; while it returns true, Draw clears stale overflow outside the
        /// visible columns.
        /// </summary>
        private protected virtual bool IsSupportedCellOverflow() => true;

        /// <summary>
        /// Passes the worksheet being edited, or null when not editing; the overload stores it in
        /// the context.
        /// </summary>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            var editingWs = Spread.IsEditing ? Spread.WorkingWorksheet : null;
            Draw(context, row, column, row2, column2, availableSize, editingWs);
        }

        /// <summary>
        /// Only a cells viewport, and not a call for the new row itself, takes the overflow path;
        /// other viewports go straight to the base layer.
        /// </summary>
        internal virtual void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize, Worksheet editingWorksheet)
        {
            context._editingWorksheet = editingWorksheet;

            var viewport = Viewport;
            var viewportType = viewport.ViewportType;
            if (viewportType == ViewportType.Cell && row != NewRowViewIndex)
            {
                var children = this.Children;
                int c1 = viewport.Column;
                int c2 = viewport.Column2;
                // Last column view index, so c2 < colCount means columns exist to the right of the
                // viewport.
                var colCount = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).Count - 1;



                if (IsSupportedCellOverflow())
                {
                    for (var r = row; r <= row2; r++)
                    {
                        var ri = GetControlIndex(children, r);
                        if (ri >= 0)
                        {
                            var oldOverflows = ((RowContentPresenter)children[ri]).ValuePresenter.GetOverflowData();
                            if (oldOverflows != null)
                            {
                                OverflowData.OverflowRange intersectRange;
                                var size = new Size(double.MaxValue, double.MaxValue);
                                // Overflow parts intersecting columns 0..c1-1 or c2+1..colCount
                                // are off screen: grid lines there are redrawn and those cells
                                // cleared.
                                if (c1 > 0)
                                {
                                    intersectRange = oldOverflows.GetIntersectedRange(0, c1 - 1);
                                    if (!intersectRange.IsEmpty())
                                    {
                                        viewport.GridLineLayer.Draw(context, r, intersectRange.Column, r, intersectRange.Column2, size);
                                        Clear(r, intersectRange.Column, r, intersectRange.Column2);
                                    }
                                }

                                if (c2 < colCount)
                                {
                                    intersectRange = oldOverflows.GetIntersectedRange(c2 + 1, colCount);
                                    if (!intersectRange.IsEmpty())
                                    {
                                        viewport.GridLineLayer.Draw(context, r, intersectRange.Column, r, intersectRange.Column2, size);
                                        Clear(r, intersectRange.Column, r, intersectRange.Column2);
                                    }
                                }
                            }
                        }
                    }
                }

                // The new row is requested as one row past the last row. row2 is pulled back so
                // the base draw covers only real rows, and the new row is drawn separately with
                // the sentinel index.
                var isShowNewRow = viewport.ShowNewRow && row2 == Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).Count;
                if (isShowNewRow)
                {
                    row2--;
                }

                if (c1 > 0)
                {
                    // Searches backward from the first visible column for text overflowing in from
                    // the left.
                    DrawOverflow(context, c1, row, row2, false);
                }

                base.Draw(context, row, column, row2, column2, availableSize);

                if (c2 < colCount)
                {
                    // Searches forward from the last visible column for text overflowing in from
                    // the right.
                    DrawOverflow(context, c2, row, row2, true);
                }

                if (isShowNewRow)
                {
                    base.Draw(context, NewRowViewIndex,
                        column, NewRowViewIndex, column2, availableSize);
                }
            }
            else
            {
                base.Draw(context, row, column, row2, column2, availableSize);
            }
        }

        /// <summary>
        /// For each row, searches the model from viewColumn's model column for the nearest
        /// non-empty cell, backward or forward as requested, and paints its text. The context's
        /// overflow flag is set for the duration, which makes DrawCell paint text only. A row
        /// presenter is inserted into Children only once something is painted for that row; until
        /// then ri holds the complement of its insertion position.
        /// </summary>
        private void DrawOverflow(PaintingContext context, int viewColumn, int row, int row2, bool forward)
        {
            var ws = context.WorksheetInternal;
            var layoutManager = ws.LayoutManager;

            var children = this.Children;
            var layoutData = this.Viewport.Spread.LayoutData;
            var colModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
            var rowModel = layoutData.GetRowLayoutModel(ViewportType.Cell);

            var vd = context.ViewportData;
            int modelCol = colModel.GetModelIndex(viewColumn);
            var backPO = context._paintingOverflow;
            context._paintingOverflow = true;

            int mc;
            for (int r = row; r <= row2; r++)
            {
                RowControlPresenter rowpre;
                int ri;
                rowpre = GetOrCreateRowPresenter(children, r, null, out ri);

                int modelRow = rowModel.GetModelIndex(r);
                int c = modelCol;
                // Loops only while the found cell has no view index; each such pass moves c by one
                // column and searches again from there.
                while (true)
                {
                    int viewCol;
                    if (forward)
                    {
                        mc = ws.NextNonEmptyCell(modelRow, c);
                        // If IsMergedCellAvailable accepts the span between c and the found cell,
                        // that cell is painted with CellData.Empty instead of its own data, and
                        // the row ends.
                        if (mc >= 0 && layoutManager.IsMergedCellAvailable(modelRow, c, modelRow, mc))
                        {
                            viewCol = colModel.GetViewIndex(mc);
                            // No view index for the found cell: stop without painting.
                            if (viewCol < 0)
                            {
                                break;
                            }
                                
                            if (ri < 0)
                            {
                                ri = ~ri;
                                children.Insert(ri, rowpre);
                            }

                            DrawCell(context, rowpre, viewCol, CellData.Empty, true);
                            break;
                        }
                    }
                    else
                    {
                        mc = ws.PreviousNonEmptyCell(modelRow, c);
                        if (mc >= 0 && layoutManager.IsMergedCellAvailable(modelRow, mc, modelRow, c))
                        {
                            viewCol = colModel.GetViewIndex(mc);
                            if (viewCol < 0)
                            {
                                break;
                            }

                            if (ri < 0)
                            {
                                ri = ~ri;
                                children.Insert(ri, rowpre);
                            }

                            DrawCell(context, rowpre, viewCol, CellData.Empty, true);
                            break;
                        }
                    }

                    // No non-empty cell in that direction.
                    if (mc < 0)
                    {
                        break;
                    }
                        
                    viewCol = colModel.GetViewIndex(mc);
                    if (viewCol >= 0)
                    {
                        // A null entry in the viewport data ends this row without painting.
                        var data = vd[r, viewCol];
                        if (data == null)
                        {
                            break;
                        }

                        if (ri < 0)
                        {
                            ri = ~ri;
                            children.Insert(ri, rowpre);
                        }

                        // Goes through the override, which skips overlay and empty cells and
                        // paints text only because of the overflow flag.
                        DrawCell(rowpre, r, viewCol, context);
                        break;
                    }
                    else
                    {
                        if (forward)
                        {
                            ++c;
                        }
                        else
                        {
                            --c;
                        }
                    }
                }
            }

            // Restores the caller's flag value rather than clearing it.
            context._paintingOverflow = backPO;
        }

        /// <summary>
        /// Returns the element shown at the view position, unwrapped from IndexedControlWrapper;
        /// null when the row or the column has no element.
        /// </summary>
        internal DependencyObject GetCellDisplayElement(int viewRow, int viewColumn)
        {
            var children = this.Children;
            var rowIndex = GetControlIndex(children, viewRow);
            if (rowIndex >= 0)
            {
                var rowPresenter = (RowControlPresenter)children[rowIndex];
                var overflowPresenter = ((RowContentPresenter)rowPresenter).ValuePresenter;
                children = overflowPresenter.Children;
                var colIndex = GetControlIndex(children, viewColumn);//显示元素只存储在ValuePresenter里
                if (colIndex >= 0)
                {
                    var cell = children[colIndex];
                    if (cell is IndexedControlWrapper indexedControlWrapper)
                    {
                        return indexedControlWrapper.CellPresenter;
                    }
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup on FillPresenter, returning the element only when it is a CellBackground.
        /// </summary>
        internal virtual CellBackground FindCellBackgroundHoverSupport(int viewRow, int viewColumn)
        {
            var children = this.Children;
            var rowIndex = GetControlIndex(children, viewRow);
            if (rowIndex >= 0)
            {
                var rowPresenter = (RowControlPresenter)children[rowIndex];
                var fillPresenter = ((RowContentPresenter)rowPresenter).FillPresenter;
                children = fillPresenter.Children;
                var colIndex = GetControlIndex(children, viewColumn);
                if (colIndex >= 0)
                {
                    var cell = children[colIndex];
                    UIElement wrappedCell;
                    if (cell is IndexedControlWrapper indexedControlWrapper)
                    {
                        wrappedCell = indexedControlWrapper.CellPresenter;
                    }
                    else
                    {
                        wrappedCell = cell;
                    }

                    if (wrappedCell is CellBackground cellBackground)
                    {
                        return cellBackground;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when any row with a ValuePresenter still needs arranging; every child is cast to
        /// RowContentPresenter.
        /// </summary>
        internal bool ContainsInvalidArrangeOverflowRows()
        {
            var children = base.Children;
            for (int i = 0, len = children.Count; i < len; ++i)
            {
                var rowPresenter = (RowContentPresenter)children[i];
                if (rowPresenter.ValuePresenter != null && !rowPresenter.IsArrangeValid)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Header variant: the empty OnRender drops the normal-style background fill.
    /// </summary>
    internal class HeaderCellsContentLayer : CellsContentLayer
    {
        public HeaderCellsContentLayer(Viewport viewport) :
            base(viewport)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
        }
    }

    internal sealed class ColumnHeaderCellsContentLayer : HeaderCellsContentLayer
    {
        public ColumnHeaderCellsContentLayer(Viewport viewport) : base(viewport)
        {
        }

        /// <summary>
        /// Hides the value elements for view columns index..index2 in the given header row, turning
        /// columns into child positions with the same complement rule as ClearRowPresenter.
        /// Example: elements at columns 1 and 4 with a request for 2..3 give ~1 for both ends, so
        /// nothing is hidden. A request for 0..3 gives positions 0..0, which hides column 1's
        /// element.
        /// </summary>
        internal void HideColumnHeader(int rowIndex, int index, int index2)
        {
            var rowPresenter = (RowContentPresenter)base.Children[GetControlIndex(base.Children, rowIndex)];
            if (rowPresenter.IsValueAvailable())
            {
                var control = rowPresenter.ValuePresenter;
                if (index == index2)
                {
                    index = index2 = GetControlIndex(control.Children, index);
                }
                else
                {
                    index = GetControlIndex(control.Children, index);
                    index2 = GetControlIndex(control.Children, index2);
                }
                // Both ends fell into the same gap between elements, or the single column has no
                // element.
                if (index < 0 && index == index2)
                {
                    return;
                }
                index = index < 0 ? ~index : index;
                index2 = index2 < 0 ? ~index2 - 1 : index2;
                rowPresenter.HideRange(index, index2);
                
            }
        }

        /// <summary>
        /// Restores the header text of the row; does nothing if the row has no presenter.
        /// </summary>
        internal void ShowColumnHeader(int rowIndex)
        {
            var index = GetControlIndex(base.Children, rowIndex);
            if (index >= 0)
            {
                var rowPresenter = base.Children[index] as RowContentPresenter;
                rowPresenter.ShowColumnHeader();
            }
        }
    }
}
