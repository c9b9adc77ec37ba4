/*
 * Arranges the spreadsheet control's panes, scroll bars, split bars, bottom grid panel and editing
 * control, and keeps each pane's scroll bar in step with that pane's scroll position.
 * SynchronizeScrollBar sets the bar's range and value. In item mode these are item indexes. In
 * pixel mode they are pixel positions divided by the small-change step times zoom. It calls
 * UpdateScrollBarLargeChange only once the range is non-degenerate, because the thumb size depends
 * on Maximum and Minimum. ArrangeOverride has two layouts: a frozen layout with fixed panes, and a
 * split layout with one scroll bar and split viewer per split. Both read pane sizes from
 * GetPaneSizes.
 */
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Spreadsheet;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet
{
    public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout, IBackgroundHoverManager
    {
        #region ScrollBar
        /// <summary>
        /// Sets the page size (LargeChange) and thumb length for one pane's scroll bar. In item
        /// mode the page is the visible item count. In pixel mode it is the pixel span of the
        /// visible items, minus the part of the first item already scrolled past, divided by small
        /// change times zoom. Example: 5 visible columns spanning 500 px, a 20 px offset, small
        /// change 10 and zoom 1 give (500 - 20) / 10 = 48 steps. The caller must set Minimum and
        /// Maximum first, because the thumb length is derived from them.
        /// </summary>
        private void UpdateScrollBarLargeChange(SpreadScrollBar scrollBar, int paneIndex, bool isHorizontal, double viewportSize)
        {
            // A count of zero or less takes the else branch at the end, which only handles an
            // oversized first item or refreshes the thumb.
            int visibleCount = ViewEngine.GetVisibleCount(this, paneIndex, isHorizontal);
            if (visibleCount > 0)
            {
                double trackSize;

                if (isHorizontal)
                {
                    if (HorizontalScrollMode == HorizontalScrollMode.Pixel)
                    {
                        LayoutModel columnModel = LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                        int column = columnModel.GetViewIndex(ActiveSheet.LayoutManager.GetPaneColumn(paneIndex));
                        // A negative view index is turned back into a usable index by bitwise
                        // complement, so -3 becomes 2; the same pattern recurs throughout this
                        // file.
                        if (column < 0)
                            column = ~column;

                        // On the last column there is no following span, so one page is the
                        // smaller of the viewport and that column's own width.
                        if (column == columnModel.Count - 1)
                        {
                            scrollBar.LargeChange = Math.Min(viewportSize, columnModel.GetSize(column)) / (HorizontalScrollBarSmallChange * LayoutData.Zoom);
                        }
                        else
                        {
                            // The pane's pixel offset is capped at the first column's width, so
                            // the subtracted part never exceeds the column it belongs to.
                            double leftWidth = Math.Min(ActiveSheet.LayoutManager.GetScaledPaneOffsetX(paneIndex), columnModel.GetSize(column));
                            scrollBar.LargeChange = (columnModel.GetDistance(column, column + visibleCount) - leftWidth) / (HorizontalScrollBarSmallChange * LayoutData.Zoom);
                        }
                    }
                    else
                    {
                        scrollBar.LargeChange = visibleCount;
                    }
                }
                else
                {
                    if (VerticalScrollMode == VerticalScrollMode.Pixel)
                    {
                        LayoutModel rowModel = LayoutData.GetRowLayoutModel(ViewportType.Cell);
                        int row = rowModel.GetViewIndex(ActiveSheet.LayoutManager.GetPaneRow(paneIndex));
                        if (row < 0)
                            row = ~row;


                        if (row == rowModel.Count - 1)
                        {
                            scrollBar.LargeChange = Math.Min(viewportSize, rowModel[row].Size) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                        }
                        else
                        {
                            // isex is true when the sheet is data-bound and the visible range runs
                            // past the last row, i.e. into the extra new-row area.
                            bool isex = ActiveSheet.IsBindingData() && row + visibleCount > rowModel.Count;
                            // Here the complemented index points one past the last row. Only the
                            // new-row case assigns a page, equal to the new row's height;
                            // otherwise LargeChange keeps its previous value.
                            if (row == rowModel.Count)
                            {
                                if (isex)
                                    scrollBar.LargeChange = GetNewRowHeight(ActiveSheet) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                            }
                            else if (isex)
                            {
                                // When the visible range runs into the new-row area, the page
                                // covers everything from this row to the end of the model.
                                scrollBar.LargeChange = (rowModel.TotalSize - rowModel.GetStartPostion(row)) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                            }
                            else
                            {
                                // The same partial-offset rule as for columns: the scrolled-past
                                // part of the top row is capped at that row's height.
                                double topHeight = Math.Min(ActiveSheet.LayoutManager.GetScaledPaneOffsetY(paneIndex), rowModel.GetSize(row));
                                scrollBar.LargeChange = (rowModel.GetDistance(row, row + visibleCount) - topHeight) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                            }
                        }
                    }
                    else
                    {
                        scrollBar.LargeChange = visibleCount;
                    }
                }

                // Thumb length is LargeChange / (Maximum - Minimum + 1) * track length. For
                // example, 48 / (199 - 0 + 1) * 300 px = 72 px. It is not touched while the thumb
                // is dragged, so its size stays fixed under the pointer.
                trackSize = isHorizontal ? scrollBar.Track.ActualWidth : scrollBar.Track.ActualHeight;
                if (trackSize > 0 && !scrollBar.IsThumbDragging)
                {
                    scrollBar.ViewportSize = scrollBar.LargeChange / (scrollBar.Maximum - scrollBar.Minimum + 1) * trackSize;
                }
            }
            else
            {
                // With no visible items in pixel mode, the page is shrunk to the viewport only
                // when the pane's first item is larger than the viewport. The early return then
                // skips the thumb update; a smaller item leaves LargeChange and the thumb
                // unchanged.
                if ((isHorizontal && HorizontalScrollMode == HorizontalScrollMode.Pixel) || (!isHorizontal && VerticalScrollMode == VerticalScrollMode.Pixel))
                {
                    LayoutModel model = isHorizontal ? LayoutData.GetColumnLayoutModel(ViewportType.Cell) : LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    int index = model.GetViewIndex(isHorizontal ? ActiveSheet.LayoutManager.GetPaneColumn(paneIndex) : ActiveSheet.LayoutManager.GetPaneRow(paneIndex));
                    if (index < 0)
                        index = ~index;
                    double size = model[index].Size;
                    if (size > viewportSize)
                    {
                        scrollBar.LargeChange = viewportSize / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                        return;
                    }
                }
                else
                {
                    // In item mode with nothing visible, LargeChange keeps its old value and only
                    // the thumb length is recomputed from it.
                    double trackSize = isHorizontal ? scrollBar.Track.ActualWidth : scrollBar.Track.ActualHeight;
                    if (trackSize > 0 && !scrollBar.IsThumbDragging)
                    {
                        scrollBar.ViewportSize = scrollBar.LargeChange / (scrollBar.Maximum - scrollBar.Minimum + 1) * trackSize;
                    }
                }
            }
        }

        /// <summary>
        /// Brings one pane's scroll bar in line with the layout: range, degenerate-range handling,
        /// page size and current value. It returns without changes for a negative viewport, a
        /// missing bar, or a track that has no length yet. All property writes happen with
        /// IgnoreChanged raised.
        /// </summary>
        internal void SynchronizeScrollBar(int paneIndex, double viewportSize, bool isHorizontal)
        {
            if (viewportSize < 0)
                return;

            // The null-conditional access lets this run before the scroll bar arrays exist, and a
            // null entry also ends the call.
            SpreadScrollBar scrollBar = isHorizontal ? _horizontalScrollBars?[paneIndex] : _verticalScrollBars?[paneIndex];
            if (scrollBar == null)
                return;

            double trackSize = isHorizontal ? scrollBar.Track.ActualWidth : scrollBar.Track.ActualHeight;
            // A zero track length means the bar has not been laid out yet, so no thumb size can be
            // computed.
            if (trackSize == 0)
                return;

            LayoutData layoutData = LayoutData;
            Worksheet sheet = layoutData.Worksheet;
            LayoutManager layout = sheet.LayoutManager;
            WorksheetView view = sheet.View;
            IViewEngine engine = ViewEngine;

            LayoutModel viewModel = isHorizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);

            double totalSize = viewModel.TotalSize;
            // On a data-bound sheet the vertical extent also includes the new-row height, so that
            // row can be scrolled into view.
            if (!isHorizontal && sheet.IsBindingData())
            {
                totalSize += GetNewRowHeight(sheet);
            }

            // maximum is the scrollable pixel distance; zero or less means the content fits and
            // the range is collapsed below.
            double maximum = totalSize - viewportSize;
            int paneTopModelColumn = viewModel.GetViewIndex(isHorizontal ? layout.GetPaneColumn(paneIndex) : layout.GetPaneRow(paneIndex));
            // In item mode the scroll value is simply the view index of the pane's first row or
            // column.
            double paneTopViewColumn = paneTopModelColumn < 0 ? ~paneTopModelColumn : paneTopModelColumn;

            // The frozen boundary is the split row or column when panes are frozen, otherwise 0,
            // and is then converted to a view index.
            int frozenModelColumn = sheet.View.FreezePanes ? (isHorizontal ? sheet.View.SplitColumn : sheet.View.SplitRow) : 0;
            frozenModelColumn = viewModel.GetViewIndex(frozenModelColumn);
            if (frozenModelColumn < 0)
                frozenModelColumn = ~frozenModelColumn;
            // With no frozen items and a data-bound new row placed at the top, the boundary
            // becomes -1. Pixel positions below are then measured from that index.
            if (frozenModelColumn == 0 && sheet.IsBindingData() && sheet.DataManager.DataAllowAddNew && sheet.DataManager.NewRowPosition == NewRowPosition.Top)
            {
                frozenModelColumn = -1;
            }

            if (isHorizontal)
            {
                if (HorizontalScrollMode == HorizontalScrollMode.Pixel)
                {
                    // The pixel-mode value adds three things: the start of the frozen boundary,
                    // the distance from it to the pane's first column, and the partial offset into
                    // that column. The sum is divided into steps. Example: 0 + 300 + 15 px with
                    // step 10 and zoom 1 gives 31.5.
                    int leftWidth = layout.GetScaledPaneOffsetX(paneIndex);
                    int col = layout.GetPaneColumn(paneIndex);
                    col = viewModel.GetViewIndex(col);
                    // When the pane column has no view index, the partial offset is dropped rather
                    // than capped.
                    if (col < 0)
                        leftWidth = 0;
                    else
                        leftWidth = Math.Min(leftWidth, (int)viewModel[col].Size);

                    paneTopViewColumn = (viewModel.GetStartPostion(frozenModelColumn) + (viewModel.GetDistance(frozenModelColumn, (int)paneTopViewColumn) + leftWidth)) / (HorizontalScrollBarSmallChange * LayoutData.Zoom);
                }
            }
            else
            {
                if (VerticalScrollMode == VerticalScrollMode.Pixel)
                {
                    // The vertical counterpart of the horizontal pixel value, using the pane's
                    // row, its Y offset and the row model.
                    int topHeight = layout.GetScaledPaneOffsetY(paneIndex);
                    int row = layout.GetPaneRow(paneIndex);
                    row = viewModel.GetViewIndex(row);
                    if (row < 0)
                        topHeight = 0;
                    else
                        topHeight = Math.Min(topHeight, (int)viewModel[row].Size);
                    paneTopViewColumn = (viewModel.GetStartPostion(frozenModelColumn) + (viewModel.GetDistance(frozenModelColumn, (int)paneTopViewColumn) + topHeight)) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                }
            }

            // IgnoreChanged is saved and raised around all the property writes below. The old
            // value is restored rather than cleared, so an outer caller's setting survives.
            bool oldIgnoreChanged = scrollBar.IgnoreChanged;
            scrollBar.IgnoreChanged = true;
            double minimum;
            // For frozen panes after the first, the range starts at the frozen split's view index,
            // so those panes cannot scroll back into the frozen area.
            if (view.FreezePanes && isHorizontal && paneIndex > 0 && view.SplitColumn > 0)
            {
                int xcol = view.SplitColumn;
                xcol = viewModel.GetViewIndex(xcol);
                minimum = xcol < 0 ? ~xcol : xcol;
            }
            else if (view.FreezePanes && !isHorizontal && paneIndex > 0 && view.SplitRow > 0)
            {
                int xrow = view.SplitRow;
                xrow = viewModel.GetViewIndex(xrow);
                minimum = xrow < 0 ? ~xrow : xrow;
            }
            else
            {
                minimum = 0;
            }

            // When everything fits, Maximum sits just 1e-12 above Minimum, keeping the range
            // strictly positive, and the thumb fills the whole track.
            if (maximum <= 0)
            {
                scrollBar.Minimum = minimum;
                scrollBar.Maximum = scrollBar.Minimum + 1e-12;
                scrollBar.ViewportSize = trackSize;
            }
            else
            {
                double displayMinimum = minimum;
                // displayMaximum never drops below displayMinimum. In pixel mode it is recomputed
                // from the pixel extent below.
                double displayMaximum = Math.Max(displayMinimum, GetScrollBarShowMax(scrollBar, sheet, viewportSize));
                if (isHorizontal)
                {
                    if (HorizontalScrollMode == HorizontalScrollMode.Pixel)
                    {
                        // Pixel mode converts the minimum item index into steps and floors it. The
                        // dropped fraction is added back to maximum in pixels. Example: start 95
                        // px, step 10 gives coefficient 9.5 and minimum 9, and maximum 1000 grows
                        // to 1005. Then displayMaximum = ceil(100.5 + 9 - 9.5) = 100.
                        double coefficient = viewModel.GetStartPostion((int)displayMinimum) / (HorizontalScrollBarSmallChange * LayoutData.Zoom);
                        displayMinimum = minimum = Math.Floor(coefficient);
                        maximum += (coefficient - displayMinimum) * (HorizontalScrollBarSmallChange * LayoutData.Zoom);
                        displayMaximum = Math.Max(displayMinimum, Math.Ceiling(maximum / (HorizontalScrollBarSmallChange * LayoutData.Zoom) + displayMinimum - coefficient));
                    }
                }
                else
                {
                    if (VerticalScrollMode == VerticalScrollMode.Pixel)
                    {
                        double coefficient = viewModel.GetStartPostion((int)displayMinimum) / (VerticalScrollBarSmallChange * LayoutData.Zoom);
                        displayMinimum = minimum = Math.Floor(coefficient);
                        maximum += (coefficient - displayMinimum) * (VerticalScrollBarSmallChange * LayoutData.Zoom);
                        displayMaximum = Math.Max(displayMinimum, Math.Ceiling(maximum / (VerticalScrollBarSmallChange * LayoutData.Zoom) + displayMinimum - coefficient));
                    }
                }
                scrollBar.Minimum = minimum;
                // If rounding collapsed the range, the bar is treated like the content-fits case:
                // Maximum is just above Minimum and the thumb fills the track.
                if (displayMaximum == displayMinimum)
                {
                    double newMaximum = displayMinimum + 1e-12;
                    scrollBar.Maximum = newMaximum;
                    scrollBar.ViewportSize = trackSize;
                }
                else
                {
                    scrollBar.Maximum = displayMaximum;
                    // LargeChange is set only after Maximum, because the thumb length computed
                    // inside reads the new range.
                    UpdateScrollBarLargeChange(scrollBar, paneIndex, isHorizontal, viewportSize);
                }
            }

            // The value is not written during a thumb drag, so the sync does not fight the user's
            // drag.
            if (!scrollBar.IsThumbDragging)
            {
                scrollBar.Value = paneTopViewColumn;
            }

            scrollBar.IgnoreChanged = oldIgnoreChanged;
        }
        #endregion

        #region IAdornerLayout

        #region Adorner
        /// <summary>
        /// Returns an empty size until the child controls exist or when either bound is zero. It
        /// returns the bounds unchanged when there is no workbook or active sheet. Otherwise it
        /// lays everything out with _suspendLayout raised, and the finally block restores it.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (!ControlsCreated)
                return default(Size);
            if (arrangeBounds.Width == 0 || arrangeBounds.Height == 0)
                return default(Size);

            Workbook wb = WorkbookInternal;
            if (wb == null)
                return arrangeBounds;
            Worksheet sheet = wb.ActiveSheet;
            if (sheet == null)
                return arrangeBounds;

            bool oldSuspendLayout = _suspendLayout;
            try
            {
                _suspendLayout = true;
                IViewEngine rootAdorner = ViewEngine;
                LayoutData layout = rootAdorner.GetOrCreateLayoutData(this, null);

                LayoutManager layoutManager = sheet.LayoutManager;

                #region pane frozen row and col
                double finalHeight = arrangeBounds.Height;
                double finalWidth = arrangeBounds.Width;

                double margineLeft = Margin.Left;
                double margineTop = Margin.Top;

                bool hasBottomScrollBar = wb.ShowHorizontalScroll;
                bool hasRightScrollBar = wb.ShowVerticalScroll;

                // A frozen row or column selects index 1 in the scroll bar arrays; without
                // freezing, index 0 is used.
                bool freezedRow = FrozenModelRow > 0;
                bool freezedColumn = FrozenModelColumn > 0;

                int freezedRowFlg = freezedRow ? 1 : 0;
                int freezedColumnFlg = freezedColumn ? 1 : 0;

                // These reads use DesiredSize, so they rely on the children having been measured
                // before this arrange pass.
                double rightScrollBarWidth = hasRightScrollBar ? _verticalScrollBars[freezedRowFlg].DesiredSize.Width : 0;
                double bottomGridHeight = _bottomGridPanel?.DesiredSize.Height ?? 0;


                // paneWCutRight is the x where the vertical scroll bar starts, 3 px left of the
                // bar's width from the right edge.
                double paneWCutRight = finalWidth - rightScrollBarWidth - 3;

                double bottomScrollBarHeight = hasBottomScrollBar ? _horizontalScrollBars[freezedColumnFlg].DesiredSize.Height : 0;
                // The horizontal space reserved for the vertical scroll bar is its width plus 6
                // px, or nothing when the bar is hidden.
                double vtScrollBarLeft = hasRightScrollBar ? 6 + rightScrollBarWidth : 0;

                // hRightWidth and vtLowerHeight bound the pane area: the full size minus the
                // vertical bar strip on the right and the bottom grid at the bottom.
                double hRightWidth = finalWidth - vtScrollBarLeft;
                double vtLowerHeight = finalHeight - bottomGridHeight;



                int splitRowCnt, splitColumnCnt;
                var paneViewer = _panes;

                var isFreeze = IsFrozen;
                double x, y;
                double paneHeight, paneWidth;

                // Frozen layout: at most one frozen row band and one frozen column band, so at
                // most a 2 x 2 grid of panes.
                if (isFreeze)
                {
                    splitRowCnt = freezedRow ? 1 : 0;
                    splitColumnCnt = freezedColumn ? 1 : 0;

                    GetPaneSizes(splitRowCnt + 1, splitColumnCnt + 1, out double[] rowHeights, out double[] columnWidths);
                    x = 0;
                    y = 0;

                    //scrollbar of data
                    double scrollbarHeight = Math.Max(0,
                        finalHeight
                        - y -
                        bottomGridHeight - 2);

                    // In frozen mode one vertical bar spans from the top to just above the bottom
                    // grid, beside every pane row.
                    if (hasRightScrollBar)
                    {
                        _verticalScrollBars[freezedRowFlg].Arrange(new Rect(paneWCutRight, y + 2, rightScrollBarWidth,
                            scrollbarHeight));
                    }

                    // pane 1
                    paneHeight = rowHeights[0];

                    // y moves below the first pane plus 1 px, placing the horizontal split line at
                    // the frozen row boundary.
                    if (paneHeight > 0)
                        y += paneHeight + 1;

                    //bottom grid
                    if (_bottomGridPanel != null)
                    {
                        // The bottom grid takes the full width minus the vertical scroll bar
                        // strip, and the top line's X1 is set to the same width.
                        paneWidth = Math.Max(0, finalWidth - vtScrollBarLeft - x);

                        if (_bottomGridTopLine != null)
                            _bottomGridTopLine.X1 = paneWidth;

                        _bottomGridPanel.Arrange(new Rect(x,
                            finalHeight
                            - bottomGridHeight, paneWidth, bottomGridHeight));
                    }

                    paneWidth = columnWidths[0];

                    // In frozen mode the split viewers are arranged as 1 px lines at the frozen
                    // boundaries.
                    if (_verticalSplitViewers != null)
                        _verticalSplitViewers[0].Arrange(new Rect(0, y, paneWCutRight - 3, 1));
                    if (_horizontalSplitViewers != null)
                    {
                        _horizontalSplitViewers[0].Arrange(new Rect(paneWidth + 2, 0, 1,
                            hasRightScrollBar ? scrollbarHeight + 2 : 0));
                    }

                    y = 0;
                    // Fixed panes use GetPaneHeight and GetPaneWidth. The last row and column take
                    // whatever space remains. Example: vtLowerHeight 600 and a 200 px frozen pane
                    // leave 400 px for the lower pane.
                    for (int row = 0; row <= splitRowCnt; row++)
                    {
                        paneHeight = row == splitRowCnt ? vtLowerHeight - y : GetPaneHeight(row);
                        x = 0;
                        for (int col = 0; col <= splitColumnCnt; col++)
                        {
                            paneWidth = col == splitColumnCnt ? hRightWidth - x : GetPaneWidth(col);
                            var cell = paneViewer[row, col];
                            cell.X = x;
                            cell.Y = y;
                            // Sizes are clamped at zero because the remaining space can go
                            // negative when the control is smaller than the frozen panes.
                            cell.Width = Math.Max(0, paneWidth);
                            cell.Height = Math.Max(0, paneHeight);
                            x += paneWidth;
                        }

                        y += paneHeight;
                    }
                }
                else
                {
                    x = 0;
                    y = 0;
                    // Split layout: the number of split rows and columns equals the lengths of the
                    // split viewer arrays, giving one more pane than splits on each axis.
                    splitRowCnt = _verticalSplitViewers == null ? 0 : _verticalSplitViewers.Length;
                    splitColumnCnt = _horizontalSplitViewers == null ? 0 : _horizontalSplitViewers.Length;

                    GetPaneSizes(splitRowCnt + 1, splitColumnCnt + 1, out double[] rowHeights, out double[] columnWidths);

                    // Each split row gets its own vertical scroll bar (inset 2 px top and bottom)
                    // followed by a 3 px split viewer. y then advances 4 px past the viewer.
                    for (int row = 0; row < splitRowCnt; row++)
                    {
                        double paneHeight0 = rowHeights[row];
                        if (hasRightScrollBar)
                        {
                            _verticalScrollBars[row].Arrange(new Rect(paneWCutRight, y + 2, rightScrollBarWidth,
                                Math.Max(0, paneHeight0 - 4 - (row == 0 ? y : 0))));
                        }

                        y += paneHeight0;
                        // A split viewer that lies at or below the pane area's bottom gets zero
                        // height, which hides it.
                        _verticalSplitViewers[row].Arrange(new Rect(0, y + 1, finalWidth,
                            y >= vtLowerHeight ? 0 : 3));
                        y += 4;
                    }


                    if (hasRightScrollBar)
                    {
                        // The last vertical bar fills the space from the last split down to just
                        // above the bottom grid.
                        _verticalScrollBars[splitRowCnt].Arrange(new Rect(paneWCutRight, y + 2, rightScrollBarWidth,
                            Math.Max(0, finalHeight - y - bottomGridHeight - 2)));
                    }

                    // arrange horizontal scrollbar
                    SpreadScrollBar[] hScrollBarList = this._horizontalScrollBars;
                    if (_bottomGridPanel != null || _horizontalSplitViewers != null)
                    {
                        double bottomGridWidthLimit;
                        double rightGridWidth;

                        // Without column splits, the bottom grid spans the whole width left of the
                        // vertical scroll bar strip.
                        if (splitColumnCnt == 0)
                        {
                            bottomGridWidthLimit = Math.Max(0, finalWidth - vtScrollBarLeft - x);
                            if (_bottomGridPanel != null)
                            {
                                _bottomGridPanel.MaxWidth = bottomGridWidthLimit;
                                _bottomGridPanel.Arrange(new Rect(x,
                                    finalHeight - bottomGridHeight, bottomGridWidthLimit, bottomGridHeight));
                            }
                        }
                        else
                        {
                            // With column splits, the bottom grid is limited to the first pane
                            // column's width. Horizontal scroll bars for later columns share its
                            // strip.
                            double columnWidth = columnWidths[0];
                            bottomGridWidthLimit = rightGridWidth = columnWidth;

                            double bottomGridY1;
                            double hScrollBarY1;

                            if (_bottomGridPanel != null)
                            {
                                _bottomGridPanel.MaxWidth = rightGridWidth;
                                _bottomGridPanel.Arrange(new Rect(x,
                                    finalHeight - bottomGridHeight, rightGridWidth, bottomGridHeight));

                                // The grid's top is read back in control coordinates after
                                // arranging it. The horizontal bars are centred vertically in the
                                // grid's strip. Example: top 580, height 20, bar 17 give 581 + (20
                                // - 1 - 17) / 2 = 582.
                                Point bottomGridPosInView = _bottomGridPanel.TranslatePoint(new Point(0, 0), this);
                                bottomGridY1 = bottomGridPosInView.Y + 1;

                                hScrollBarY1 = bottomGridY1 + (_bottomGridPanel.ActualHeight - 1 - bottomScrollBarHeight) / 2;
                            }
                            else
                            {
                                bottomGridY1 = hScrollBarY1 = 0;
                            }

                            //horizontalSplitBar
                            x += 1 + columnWidth;
                            // For each middle pane column this places the preceding split viewer,
                            // a 4 px gap, then a horizontal scroll bar inset 2 px on each side of
                            // the column width.
                            for (int col = 1; col < splitColumnCnt; col++)
                            {
                                _horizontalSplitViewers[col - 1].Arrange(new Rect(x + 1, 0,
                                    x >= hRightWidth ? 0 : 3, finalHeight));
                                x += 4;

                                columnWidth = columnWidths[col];

                                if (hasBottomScrollBar)
                                    hScrollBarList[col].Arrange(new Rect(x + 2, hScrollBarY1,
                                        Math.Max(0, columnWidth - 4),
                                        bottomScrollBarHeight));

                                x += columnWidth;
                            }

                            // The last split viewer is shown only while it lies left of the
                            // vertical scroll bar; otherwise it is arranged into an empty rect.
                            if (x < paneWCutRight - 3)
                            {
                                _horizontalSplitViewers[splitColumnCnt - 1].Arrange(new Rect(x, 0,
                                    x >= hRightWidth ? 0 : 3, arrangeBounds.Height));
                            }
                            else
                            {
                                _horizontalSplitViewers[splitColumnCnt - 1].Arrange(default(Rect));
                            }
                            x += 5;


                            // The last horizontal scroll bar runs from after the last split to the
                            // vertical scroll bar strip, clamped at zero width.
                            var rightScrollBarRect = new Rect(x,
                                hScrollBarY1,
                                Math.Max(0, finalWidth - x - vtScrollBarLeft),
                                bottomScrollBarHeight);

                            if (hasBottomScrollBar)
                            {
                                hScrollBarList[splitColumnCnt].Arrange(rightScrollBarRect);
                            }

                            // The line above the last bar is indexed by split count. It runs from
                            // 2 px left of the bar to the bar's right edge at the grid's top, and
                            // is arranged over the whole control.
                            var gridLine = _bottomGridTopLines[splitColumnCnt];
                            if (gridLine != null)
                            {
                                gridLine.X1 = x - 2;
                                gridLine.X2 = rightScrollBarRect.Right;
                                gridLine.Y1 = gridLine.Y2 = bottomGridY1;
                                gridLine.Arrange(new Rect(new Point(), arrangeBounds));
                            }

                        }
                        // The shared top line ends where the bottom grid's width limit ends.
                        if (_bottomGridTopLine != null)
                        {
                            _bottomGridTopLine.X1 = bottomGridWidthLimit;
                        }
                    }

                    y = 0;
                    for (int row = 0; row <= splitRowCnt; row++)
                    {
                        // Split panes are spaced 4 px apart (3 px split viewer plus 1 px). The
                        // last row and column take the space that remains, clamped at zero.
                        paneHeight = row == splitRowCnt ? finalHeight - bottomGridHeight - y : rowHeights[row];
                        x = 0;
                        for (int col = 0; col <= splitColumnCnt; col++)
                        {
                            paneWidth = col == splitColumnCnt ? finalWidth - vtScrollBarLeft - x : columnWidths[col];
                            if (paneWidth < 0)
                                paneWidth = 0;
                            if (paneHeight < 0)
                                paneHeight = 0;
                            var cell = paneViewer[row, col];
                            cell.X = x;
                            cell.Y = y;
                            cell.Width = paneWidth;
                            cell.Height = paneHeight;
                            x += paneWidth + 3 + 1;
                        }

                        y += paneHeight + 3 + 1;
                    }
                }

                // The pane container covers the area left of the vertical bar strip and above the
                // bottom grid, clamped at zero.
                _paneContainer.Arrange(new Rect(0, 0, Math.Max(0, hRightWidth), Math.Max(vtLowerHeight, 0)));

                // A tab scroll requested earlier is carried out here, after the layout sizes are
                // known, and then cleared.
                if (_pendingShowActiveSheet)
                {
                    ShowActiveSheetTab();
                    _pendingShowActiveSheet = false;
                }

                // Structure status is refreshed during processing, except when the processing is
                // tab strip editing.
                if (IsProcessing && ProcessingAction != ProcessingAction.EditingTabStrip)
                {
                    UpdateStructureStatus(false, true);
                }

                // The editing control is arranged 10 px beyond the right and bottom edges, outside
                // the visible bounds.
                if (EditingControl != null && Children.Contains(EditingControl))
                {
                    EditingControl.Arrange(new Rect(finalWidth + 10, finalHeight + 10,
                        EditingControl.Width,
                        EditingControl.Height));
                }

                #endregion
            }
            finally
            {
                _suspendLayout = oldSuspendLayout;
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Scrolls the tab strip so the active sheet's tab is shown; it does nothing while there is
        /// no tab strip.
        /// </summary>
        internal void ShowActiveSheetTab()
        {
            TabStrip tabStrip = _tabStrip;
            if (tabStrip != null)
            {
                tabStrip.ScrollToSheetTab(_tabStrip.GetSheetTabIndex(WorkbookInternal.ActiveSheet));
            }
        }

        /// <summary>
        /// Each row's height comes from the first non-null pane in that row, and each column's
        /// width from the first non-null pane in that column. A row or column without any pane
        /// keeps 0.
        /// </summary>
        private void GetPaneSizes(int paneRowCount, int paneColumnCount, out double[] heights, out double[] widths)
        {
            heights = new double[paneRowCount];
            widths = new double[paneColumnCount];
            for (int i = 0; i < paneRowCount; i++)
            {
                for (int j = 0; j < paneColumnCount; j++)
                {
                    Pane pane = GetPane(i, j);
                    if (pane != null)
                    {
                        heights[i] = pane.Height;
                        break;
                    }
                }
            }
            for (int i = 0; i < paneColumnCount; i++)
            {
                for (int j = 0; j < paneRowCount; j++)
                {
                    Pane pane = GetPane(j, i);
                    if (pane != null)
                    {
                        widths[i] = pane.Width;
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Scrolls the active pane to the nearest position that shows the active cell. When the new
        /// row is selected, the target row is -1 for a top new row, or RowCount (one past the last
        /// row) otherwise, using the stored anchor column.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ScrollToActiveCell()
        {
            Worksheet activeSheet = ActiveSheet;
            activeSheet.LayoutManager.GetActivePane(out int paneRow, out int paneColumn);
            if (_isNewRowSelected)
            {
                ScrollToCell(paneRow, paneColumn,
                    activeSheet.DataManager.NewRowPosition == NewRowPosition.Top ? -1 : activeSheet.RowCount,
                    _newRowAnchorColumn, ScrollMode.Nearest, false, false);
            }
            else
            {
                activeSheet.View.GetActiveCell(out int row, out int col);
                ScrollToCell(paneRow, paneColumn, row, col, ScrollMode.Nearest, false, false);
            }
        }

        #endregion

    }
}
