/*
 * Draws the contents of the viewport's merged-cell blocks (explicit merges first, then auto-merged
 * ones) as one child element per background, content or selection layer, so each block is painted
 * as a single area. Draw builds the children and records which child indexes hold backgrounds and
 * which hold content. Each child carries the block's position in the combined explicit-then-auto
 * list, and MeasureOverride, ArrangeOverride and the element lookups map that position back to the
 * block's range. Scroll keeps the children when the visible block list is unchanged and only
 * re-arranges them. Clear, Refresh and a changed block list discard the children so that the next
 * Draw rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet {
    /// <summary>
    /// Children are never painted in OnRender; every visual is a child element sized and placed
    /// from the merged block it belongs to.
    /// </summary>
    internal sealed class MergedCellsContentLayer : CellsContentLayer {
        /// <summary>
        /// The explicit and auto-merged blocks from the last Draw, in that order; null means
        /// nothing is drawn, which Refresh and Scroll test.
        /// </summary>
        private List<Reference>? _displayMergedCells;
        /// <summary>
        /// Positions in Children of content elements (cell content and conditional-format visuals),
        /// in ascending order.
        /// </summary>
        private List<int>? _cellContentIndexes;
        /// <summary>
        /// Positions in Children of background elements, including selection backgrounds, in
        /// ascending order.
        /// </summary>
        private List<int>? _cellBackgroundIndexes;

        public MergedCellsContentLayer(Viewport viewport) : base(viewport) {
        }

        /// <summary>
        /// All three lists are nulled together, so a null _displayMergedCells also means the index
        /// lists must not be read.
        /// </summary>
        private void ResetLocalVariables() {
            _displayMergedCells = null;
            _cellContentIndexes = null;
            _cellBackgroundIndexes = null;
        }

        /// <summary>
        /// Does nothing unless something was drawn, so refreshing an empty layer skips the base
        /// work.
        /// </summary>
        internal override void Refresh() {
            if (_displayMergedCells != null) {
                ResetLocalVariables();
                base.Refresh();
            }
        }

        /// <summary>
        /// Any overlap between the cleared range and any drawn block discards every child, not just
        /// the hit block, because child indexes are positions in the whole block list.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2) {
            var displayCellContents = _displayMergedCells;
            if (displayCellContents != null) {
                for (int i = 0, iCount = displayCellContents.Count; i < iCount; i++) {
                    if (displayCellContents[i].IsIntersected(row, column, row2, column2)) {
                        ResetLocalVariables();
                        Children.Clear();
                        InvalidateVisual();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Merged blocks are painted within their own bounds, so text overflow into neighbouring
        /// cells is not offered here.
        /// </summary>
        private protected sealed override bool IsSupportedCellOverflow() => false;

        /// <summary>
        /// Compares the blocks now visible against the ones last drawn. When they match entry for
        /// entry, only the scroll offsets changed and a re-arrange is enough; otherwise the
        /// children are rebuilt.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0) {
            var vp = this.Viewport;
            var autoMergedCells = vp.DisplayAutoMergedCells;
            var mergedCells = vp.DisplayMergedCells;
            var lastMergedCells = _displayMergedCells;
            if (lastMergedCells != null) {

                // Example: 2 explicit and 3 auto-merged blocks give 5, which must equal the stored
                // count before any entry is compared.
                int iCount = (mergedCells?.Length ?? 0) + (autoMergedCells?.Length ?? 0);
                if (iCount == lastMergedCells.Count) {

                    // Once the explicit blocks match, the method returns only when there is no
                    // auto-merged part. Otherwise the auto-merged entries are compared below.
                    if (mergedCells != null) {
                        // The first stored entries hold the explicit blocks because Draw adds them
                        // before the auto-merged ones.
                        for (int i = 0; i < mergedCells.Length; i++) {
                            if (!lastMergedCells[i].Equals(ref mergedCells[i])) goto LABEL_NOT_EQUALS;
                        }
                        if (autoMergedCells == null) {
                            InvalidateArrange();
                            return;
                        }
                    }

                    // Auto-merged entries start in the stored list after the explicit ones, hence
                    // the offset.
                    if (autoMergedCells != null) {
                        int offset2 = mergedCells == null ? 0 : mergedCells.Length;
                        for (int i = 0; i < autoMergedCells.Length; i++) {
                            if (!autoMergedCells[i].Equals(lastMergedCells[offset2 + i])) goto LABEL_NOT_EQUALS;
                        }
                        InvalidateArrange();
                        return;
                    }
                }

            }

        // Also reached when nothing was drawn before, when the count differs, or when both arrays
        // are null while old blocks are stored; the last case clears the children and resets the
        // lists below.
        LABEL_NOT_EQUALS:
            if (lastMergedCells != null) {
                Children.Clear();
            }

            // Draw returns early while children exist, so they must be cleared above before this
            // redraw. The unbounded size lets every block be drawn.
            if (mergedCells != null || autoMergedCells != null) {
                Draw(context, vp.Row, vp.Column, vp.Row2, vp.Column2, new Size(double.MaxValue, double.MaxValue));
            } else {
                ResetLocalVariables();
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Builds every merged block's children in one pass. The layer is rebuilt only after its
        /// children have been cleared.
        /// </summary>
        internal override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize, GrapeCity.Spreadsheet.Worksheet? editingWorksheet) {
            context._editingWorksheet = editingWorksheet;
            var children = Children;
            // Existing children mean the current blocks are already drawn; Scroll and Clear empty
            // Children when a rebuild is needed.
            if (children.Count != 0) return;
            // Without clearing, the 2 lists will be null.
            var displayCellContents = _displayMergedCells;
            if (displayCellContents != null) {
                displayCellContents.Clear();
                _cellContentIndexes!.Clear();
                _cellBackgroundIndexes!.Clear();
            } else {
                displayCellContents = new List<Reference>();
                _cellContentIndexes = new List<int>();
                _cellBackgroundIndexes = new List<int>();
            }
            var viewport = this.Viewport;
            // Explicit blocks take child indexes starting at 0.
            var mergedCells = viewport.DisplayMergedCells;
            if (mergedCells != null) {
                Draw(context, mergedCells, 0);
                displayCellContents.AddRange(mergedCells);
            }
            // Auto-merged blocks continue the numbering after the explicit ones. Example: 4
            // explicit blocks make the first auto-merged block index 4.
            int startIndex = mergedCells != null ? mergedCells.Length : 0;
            mergedCells = viewport.DisplayAutoMergedCells;
            if (mergedCells != null) {
                Draw(context, mergedCells, startIndex);
                displayCellContents.AddRange(mergedCells);
            }
            // With no blocks at all, the lists are dropped so that a null _displayMergedCells
            // keeps meaning nothing is drawn.
            if (displayCellContents.Count == 0) {
                ResetLocalVariables();
                return;
            }
            _displayMergedCells = displayCellContents;
        }



        /// <summary>
        /// Appends the children for one array of blocks, tagging each with startIndex plus the
        /// block's array position. Each block is painted from the data of its top-left cell, and
        /// every added child's position goes into the matching index list.
        /// </summary>
        private void Draw(PaintingContext context, Reference[] mergedCells, int startIndex) {
            var vp = this.Viewport;
            var vpType = vp.ViewportType;
            bool isCell = vpType != ViewportType.Corner;
            bool isNotRowHeader = vpType != ViewportType.RowHeader;
            var spread = vp.Spread;
            // Selection backgrounds are drawn only outside the corner viewport, when the whole
            // merged cell is selected as a unit, and not in print view.
            bool drawSelection = isCell && spread._mergedCellSelectionPolicy == MergedCellSelectionPolicy.WholeCell && spread.ViewMode != ViewMode.Print;
            Worksheet owner;
            LayoutData? ld;
            if (drawSelection) {
                // The owner and layout data are only read when drawSelection is true, so the null
                // placeholders in the else branch are never used.
                owner = (Worksheet)((Worksheet)vp.Worksheet).Owner!;
                ld = spread.LayoutData;
            } else {
                owner = null!;
                ld = null;
            }
            var mergedCellSelectionBrush = new SolidColorBrush(vp.Spread.SpreadSkin.DefaultSelectionBorderColor);

            var viewportData = context.ViewportData;

            var children = Children;
            var cellContentIndexes = _cellContentIndexes!;
            var cellBackgroundIndexes = _cellBackgroundIndexes!;

            // Positions continue from the current child count, so the second call (auto-merged
            // blocks) records positions after the first call's children.
            int childrenIndex = children.Count;

            for (int i = 0; i < mergedCells.Length; i++) {
                int index = startIndex + i;
                int viewRow = mergedCells[i].Row;
                int viewColumn = mergedCells[i].Column;
                // Only the block's top-left cell supplies data, format and cell type for the whole
                // block.
                var celldata = viewportData[viewRow, viewColumn];
                var celltype = celldata?.CellType ?? context.DefaultCellType;
                // A block without cell data gets only a default background, and only when a normal
                // or hover brush exists.
                if (celldata == null) {
                    var background = DrawDefaultCellBackground(context, viewRow, viewColumn, index);
                    if (background != null) {
                        children.Add(background);
                        cellBackgroundIndexes.Add(childrenIndex);
                        childrenIndex++;
                    }
                } else {
                    // Image values with no function visualizer fall back to the image visualizer.
                    var visualizer = celldata.CellFormat.FunctionVisualizer;
                    if (visualizer == null && celldata.Value is CellImage) {
                        visualizer = ImageVisualizer.Default;
                    }

                    // isShowCell is set only for a visual visualizer whose IsShowCell rejects the
                    // value. In that case the visualizer paints the block instead of the cell
                    // type, and in every other case the cell type paints it.
                    bool isVisualizer = visualizer != null && visualizer.IsVisual;
                    bool isShowCell = isVisualizer && !visualizer!.IsShowCell(celldata.Value);
                    if (!isVisualizer || !isShowCell) {
                        // When the cell type paints no background, non-corner viewports still get
                        // a background in the spread's background brush, while the corner gets the
                        // default cell background.
                        var background = celltype.PaintBackground(context, viewRow, viewColumn, celldata);
                        if (background == null) {
                            if (isCell) {
                                var headerMergedCellBackground = new HeaderMergedCellBackground(vp, viewRow, viewColumn, isNotRowHeader, vp.Spread.Background, null);
                                headerMergedCellBackground.SetIndex(index);
                                background = headerMergedCellBackground;
                            } else {
                                background = DrawDefaultCellBackground(context, viewRow, viewColumn, index);
                            }
                        } else {
                            // Elements that already carry an index are re-tagged; others are
                            // wrapped so that every child exposes the block index that Measure and
                            // Arrange read.
                            if (background is IndexedControlPresenter icp) {
                                icp.SetIndex(index);
                            } else {
                                background = IndexedControlPresenter.Wrap(background, index);
                            }
                        }
                        if (background != null) {
                            children.Add(background);
                            cellBackgroundIndexes.Add(childrenIndex);
                            childrenIndex++;
                        }

                        // Data bars and icon sets are added as content children. When the cell
                        // shows only the conditional format, continue skips the cell content and
                        // also the selection background below for this block.
                        if (celldata.CellFormatInternal.DatabarRule != null || celldata.CellFormatInternal.IconSetRule != null) {
                            var cfVisualizer = new CfVisualizer(context, celldata);
                            cfVisualizer.SetIndex(index);
                            children.Add(cfVisualizer);
                            cellContentIndexes.Add(childrenIndex);
                            childrenIndex++;
                            if (celldata.ShowCfOnly()) {
                                continue;
                            }
                        }

                        // The context is told which cell is being painted before PaintContent
                        // runs.
                        context._viewRow = viewRow;
                        context._viewColumn = viewColumn;
                        var content = celltype.PaintContent(context, viewRow, viewColumn, celldata);
                        if (content != null) {
                            if (content is GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverSupport hc) {
                                hc.HoverManager = context.HoverManager;
                            }
                            if (content is IIndexedControlPresenter icp) {
                                icp.SetIndex(index);
                            } else {
                                content = IndexedControlPresenter.Wrap(content, index);
                            }
                            // Clipping keeps content inside the size Measure gives the merged
                            // block.
                            content.ClipToBounds = true;
                            children.Add(content);
                            cellContentIndexes.Add(childrenIndex);
                            childrenIndex++;
                        }
                    }
                    // The visualizer path draws a background and content the same way, with the
                    // background from the visualizer when it supports one and otherwise from the
                    // workbook's universal cell type.
                    if (isShowCell) {
                        if (visualizer is FunctionVisualizer fv) {
                            UIElement background;
                            if (fv.IsBackgroundSupported) {
                                background = fv.PaintBackground(context, celldata);
                            } else {
                                background = UniversalCellType.FromWorkbook(context.Workbook).PaintBackground(context, viewRow, viewColumn, celldata, false);
                            }
                            if (background != null) {
                                if (background is IndexedControlPresenter icp) {
                                    icp.SetIndex(index);
                                } else {
                                    background = IndexedControlPresenter.Wrap(background, index);
                                }
                                children.Add(background);
                                cellBackgroundIndexes.Add(childrenIndex);
                                childrenIndex++;
                            }

                            context._viewRow = viewRow;
                            context._viewColumn = viewColumn;
                            UIElement content = fv.PaintContent(context, celldata);
                            if (content != null) {
                                if (content is GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverSupport hc) {
                                    hc.HoverManager = context.HoverManager;
                                }
                                if (content is IIndexedControlPresenter icp) {
                                    icp.SetIndex(index);
                                } else {
                                    content = IndexedControlPresenter.Wrap(content, index);
                                }
                                content.ClipToBounds = true;
                                children.Add(content);
                                cellContentIndexes.Add(childrenIndex);
                                childrenIndex++;
                            }

                        }
                    }
                    // In the column header the test is whether any cell in the block's column is
                    // selected; otherwise it is the row.
                    if (drawSelection) {
                        var isColumnSelected = vpType == ViewportType.ColumnHeader ?
                            HeaderSelectionLayer.IsAnyCellInColumnSelected(spread, owner, ld!, viewColumn, true, out var isColumnPaintedWithoutEntireColumn) :
                            HeaderSelectionLayer.IsAnyCellInRowSelected(spread, owner, ld!, viewRow, true, out isColumnPaintedWithoutEntireColumn);
                        if (isColumnSelected) {
                            var isSelected = false;
                            // The block is marked selected only for a single selection that spans
                            // every row (or every column in the row header) and contains the
                            // block's first column (or row), converted from view to model index.
                            if (owner.View.SelectionCount == 1) {
                                var selection = owner.View.GetSelection(0);
                                if (isNotRowHeader) {
                                    if (selection.Row == 0 && selection.RowCount == owner.RowCount && selection.Contains(0, ld!.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewColumn))) {
                                        isSelected = true;
                                    }
                                } else {
                                    if (selection.Column == 0 && selection.ColumnCount == owner.ColumnCount && selection.Contains(ld!.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(viewRow), 0)) {
                                        isSelected = true;
                                    }
                                }

                            }
                            // The fill uses the header selection colour when the out value reports
                            // painting without an entire-column selection, and the default
                            // selection background otherwise; the border uses the skin's selection
                            // border colour.
                            var mergedCellSelectionBackground = new HeaderMergedCellSelectionBackground(vp, viewRow, viewColumn, isNotRowHeader, isSelected, isColumnPaintedWithoutEntireColumn ? spread.SpreadSkin.DefaultSelectionHeaderBackgroundColor : spread.SpreadSkin.DefaultSelectionBackground, mergedCellSelectionBrush);
                            mergedCellSelectionBackground.SetIndex(index);
                            children.Add(mergedCellSelectionBackground);
                            cellBackgroundIndexes.Add(childrenIndex);
                            childrenIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the background element of the block that holds the cell, unwrapping a presenter to
        /// its first child, and returns null when that element is not a CellBackground.
        /// </summary>
        internal override CellBackground? FindCellBackgroundHoverSupport(int viewRow, int viewColumn) {
            var element = GetCellElement(viewRow, viewColumn, true);
            if (element is CellBackground cellBackground) return cellBackground;
            if (element is IndexedControlPresenter iecp) {
                element = iecp.Children[0];
                if (element is CellBackground cellBG2) return cellBG2;
            }
            return null;
        }

        /// <summary>
        /// Returns null when neither a normal-style brush nor a hover brush exists, so no
        /// background child is added.
        /// </summary>
        private UIElement? DrawDefaultCellBackground(PaintingContext context, int row, int column, int mergedCellIndex) {
            var normalBrush = context.Spread.NormalStyleBrush;
            var hoverBrush = context.HoverCellBackground;
            if (normalBrush != null || hoverBrush != null) {
                var background = new CellBackground(Viewport, row, column, normalBrush, hoverBrush);
                background.SetIndex(mergedCellIndex);
                return background;
            }
            return null;
        }

        /// <summary>
        /// Backgrounds pass zero reductions and content passes 1, but those values only apply in
        /// the corner viewport; header viewports compute their own border insets. The full
        /// constraint is always returned.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            var cellBackgroundIndexes = _cellBackgroundIndexes;
            if (cellBackgroundIndexes != null && cellBackgroundIndexes.Count > 0) {
                Measure(cellBackgroundIndexes, 0, 0);
            }
            var cellContentIndexes = _cellContentIndexes;
            if (cellContentIndexes != null && cellContentIndexes.Count > 0) {
                Measure(cellContentIndexes, 1, 1);
            }
            return constraint;
        }

        /// <summary>
        /// Measures each listed child to its block's span taken from the layout models, minus
        /// insets for header borders and gridlines.
        /// </summary>
        private void Measure(List<int> childrenIndexes, int reduceWidth, int reduceHeight) {
            var autoMergedCells = Viewport.DisplayAutoMergedCells;
            var displayMergedCells = Viewport.DisplayMergedCells;
            var modelAutoMergedCells = Viewport.ModelAutoMergedCells;
            var modelMergedCells = Viewport.ModelMergedCells;
            // Child indexes at or beyond the explicit count belong to auto-merged blocks.
            int offset = modelMergedCells != null ? modelMergedCells.Length : 0;

            var vp = this.Viewport;
            var vpType = vp.ViewportType;
            bool isCell = vpType != ViewportType.Corner;
            var worksheet = isCell ? (Worksheet)((Worksheet)vp.Worksheet).Owner! : vp.Worksheet;
            bool isColumnHeader = vpType == ViewportType.ColumnHeader;
            var ld = vp.Spread.LayoutData;
            var rowLM = ld.GetRowLayoutModel(vpType);
            var columnLM = ld.GetColumnLayoutModel(vpType);
            bool isNormalMode = Spread.ViewMode == ViewMode.Normal;
            var children = Children;
            for (int i = 0, iCount = childrenIndexes.Count; i < iCount; i++) {
                var child = children[childrenIndexes[i]];
                int index = ((IIndexedControlPresenter)child).Index;
                // The switch to the auto-merged arrays is never undone. That relies on the index
                // lists holding every explicit child before any auto-merged child, as Draw adds
                // them.
                if (index >= offset) {
                    index -= offset;
                    displayMergedCells = autoMergedCells;
                    modelMergedCells = modelAutoMergedCells;
                }
                var mergedCell = displayMergedCells[index];
                // The span covers the block's first to last view column or row, as given by the
                // layout model.
                var width = columnLM.GetSize(mergedCell.Column, mergedCell.Column2);
                var height = rowLM.GetSize(mergedCell.Row, mergedCell.Row2);
                if (isCell) {// Not corner.
                    if (isColumnHeader) {
                        var visibility = isNormalMode ? worksheet.LayoutManager.GetColumnAxisVisibility() : null;
                        int columnIndex = modelMergedCells[index].Column;
                        // Column header, normal view: when the visibility over the column just
                        // before the block's first model column is not empty, 2 is taken off, plus
                        // 1 more past view column 0. Example: width 100 at view column 3 becomes
                        // 97.
                        if (isNormalMode && !visibility!.IsEmpty(Math.Max(0, columnIndex - 1), columnIndex)) {
                            width = Math.Max(0, width - (2 + (mergedCell.Column > 0 ? 1 : 0)));
                        }
                        // A width already reduced to 0 stays 0. Otherwise 1 is taken off, or 3
                        // when the visibility after the block's last model column is not empty.
                        // Example: 97 becomes 94.
                        if (width != 0) {
                            int columnIndex2 = modelMergedCells[index].Column2;
                            if (!isNormalMode || visibility!.IsEmpty(columnIndex2, Math.Min(columnIndex2 + 1, worksheet.ColumnCount - 1))) {
                                width--;
                            } else {
                                width = Math.Max(0, width - 3); // Border 2 + gridline 1.
                            }
                        }
                        // The column header always gives up one unit of height. The row header
                        // branch below mirrors this logic with rows and takes one unit of width
                        // instead.
                        height--;
                    } else {// Row header.
                        // Unlike the column case, the row axis visibility is read even outside
                        // normal view, though its checks only run in normal view.
                        var visibility = worksheet.LayoutManager.GetRowAxisVisibility();
                        int rowIndex = modelMergedCells[index].Row;
                        if (isNormalMode && !visibility!.IsEmpty(Math.Max(0, rowIndex - 1), rowIndex)) {
                            height = Math.Max(0, height - (2 + (mergedCell.Row > 0 ? 1 : 0)));
                        }
                        if (height != 0) {
                            int rowIndex2 = modelMergedCells[index].Row2;
                            if (!isNormalMode || visibility!.IsEmpty(rowIndex2, Math.Min(rowIndex2 + 1, worksheet.RowCount - 1))) {
                                height--;
                            } else {
                                height = Math.Max(0, height - 3); // Border 2 + gridline 1.
                            }
                        }
                        width--;
                    }
                } else {
                    // The corner viewport uses only the reductions passed by MeasureOverride.
                    width -= reduceWidth;
                    height -= reduceHeight;
                }
                // Sizes are clamped at 0 because the reductions can exceed a narrow span.
                child.Measure(new Size(Math.Max(0, width), Math.Max(0, height)));
            }
        }

        /// <summary>
        /// Places every child at its block's start position, shifted by the viewport's virtual
        /// offsets and, in normal view, by the same leading inset Measure took off.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize) {
            var vp = this.Viewport;
            var displayMergedCells = vp.DisplayMergedCells;
            var autoMergedCells = this.Viewport.DisplayAutoMergedCells;
            // With no blocks, there is nothing to place.
            if (displayMergedCells == null && autoMergedCells == null) return arrangeSize;

            bool isNormalMode = Spread.ViewMode == ViewMode.Normal;
            var modelMergedCells = this.Viewport.ModelMergedCells;
            // Arrange uses the same split as Measure, which is correct only because Children holds
            // all explicit children before the auto-merged ones.
            int offset = modelMergedCells != null ? modelMergedCells.Length : 0;
            var modelAutoMergedCells = this.Viewport.ModelAutoMergedCells;


            var vpType = vp.ViewportType;
            bool isCell = vpType != ViewportType.Corner;
            var worksheet = (isCell ? (Worksheet)((Worksheet)vp.Worksheet).Owner! : vp.Worksheet);
            bool isColumnHeader = vpType == ViewportType.ColumnHeader;

            var ld = vp.Spread.LayoutData;
            var rowLM = ld.GetRowLayoutModel(vpType);
            var columnLM = ld.GetColumnLayoutModel(vpType);

            double vo1 = vp.VirtualRowOffset;
            double vo2 = vp.VirtualColumnOffset;
            var children = Children;
            for (int i = 0, iCount = children.Count; i < iCount; i++) {
                var child = children[i];
                int index = ((IIndexedControlPresenter)child).Index;
                if (index >= offset) {
                    index -= offset;
                    displayMergedCells = autoMergedCells;
                    modelMergedCells = modelAutoMergedCells;
                }
                var mergedCell = displayMergedCells[index];

                // Example: a block column starting at 150 with a virtual column offset of 40 is
                // placed at 110.
                double left = columnLM.GetStartPostion(mergedCell.Column) - vo2;
                double top = rowLM.GetStartPostion(mergedCell.Row) - vo1;

                // The shift matches Measure's leading reduction, so a child measured 3 narrower at
                // view column 3 starts 3 further right (110 becomes 113).
                if (isNormalMode && isCell) {// Not corner.
                    if (isColumnHeader) {
                        var visibility = worksheet.LayoutManager.GetColumnAxisVisibility();
                        int columnIndex = modelMergedCells![index].Column;
                        if (!visibility.IsEmpty(Math.Max(0, columnIndex - 1), columnIndex)) {
                            left += 2 + (mergedCell.Column > 0 ? 1 : 0);
                        }
                    } else {
                        var visibility = worksheet.LayoutManager.GetRowAxisVisibility();
                        int rowIndex = modelMergedCells![index].Row;
                        if (!visibility.IsEmpty(Math.Max(0, rowIndex - 1), rowIndex)) {
                            top += 2 + (mergedCell.Row > 0 ? 1 : 0);
                        }
                    }
                }

                // Each child keeps the desired size Measure gave it.
                var size = child.DesiredSize;
                child.Arrange(new Rect(left, top, size.Width, size.Height));
            }
            return arrangeSize;
        }

        /// <summary>
        /// Painting is left to the child elements; the layer itself draws nothing.
        /// </summary>
        protected override void OnRender(DrawingContext dc) {
            //Do not paint;
        }

        /// <summary>
        /// Searches explicit blocks first, then auto-merged ones numbered after them, and returns
        /// the first element found.
        /// </summary>
        private DependencyObject? GetCellElement(int activeRow, int activeColumn, bool isBackground) {
            var displayMergedCells = this.Viewport.DisplayMergedCells;
            if (displayMergedCells != null) {
                var element = GetCellDisplayElement(activeRow, activeColumn, displayMergedCells, 0, isBackground);
                if (element != null) return element;
            }
            int index = displayMergedCells != null ? displayMergedCells.Length : 0;
            displayMergedCells = this.Viewport.DisplayAutoMergedCells;
            if (displayMergedCells != null) {
                return GetCellDisplayElement(activeRow, activeColumn, displayMergedCells, index, isBackground);
            }
            return null;
        }

        /// <summary>
        /// Returns the content element of the merged block that contains the cell, or null.
        /// </summary>
        internal DependencyObject? GetCellDisplayElement(int activeRow, int activeColumn) {
            return GetCellElement(activeRow, activeColumn, false);
        }

        /// <summary>
        /// Reads the index lists filled by the last Draw. A block that contains the cell but has no
        /// child in the chosen list does not end the search; later blocks are still tried.
        /// </summary>
        private UIElement? GetCellDisplayElement(int activeRow, int activeColumn, Reference[] mergedCells, int startIndex, bool isBackground = false) {
            var children = Children;
            for (int i = 0, iCount = mergedCells.Length; i < iCount; i++) {
                if (mergedCells[i].Contains(activeRow, activeColumn)) {
                    int index = i + startIndex;
                    var childrenIndexes = isBackground ? _cellBackgroundIndexes! : _cellContentIndexes!;
                    for (int j = 0, jCount = childrenIndexes.Count; j < jCount; j++) {
                        var child = children[childrenIndexes[j]];
                        // The first child with the block index is returned. For backgrounds that
                        // is the cell background, because Draw adds it before the selection
                        // background.
                        if (((IIndexedControlPresenter)child).Index == index) {
                            // Wrapped elements are unwrapped to the cell presenter they hold.
                            if (child is IndexedControlWrapper icw) {
                                return icw.CellPresenter;
                            }
                            return child;
                        }
                    }
                }
            }
            return null;
        }
    }
}
