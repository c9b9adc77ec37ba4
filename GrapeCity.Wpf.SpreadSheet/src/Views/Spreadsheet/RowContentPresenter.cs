/*
 * Lays out one spreadsheet row as stacked layers: a fill layer, a conditional-formatting layer
 * created on first request, and a value layer, all measured and arranged over the same rectangle.
 * The value layer places each cell child at its column's x position. When the viewport allows it,
 * the value layer also widens text wider than its column into neighbouring columns, using
 * CalculateOverflowSize to find how far it may spread before the next occupied child or a merged
 * range on the row. The column spans covered this way are kept in an OverflowData object, and
 * their vertical grid lines and border lines are cleared for the row after each arrange pass. The
 * nested layers find their Viewport and CellsLayer one level further up the tree than a plain row
 * presenter, because they sit inside a RowContentPresenter.
 */
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Keeps its layers in a fixed Children order: fill first, conditional formatting next when it
    /// exists, values last. The lazy getters insert at positions that keep this order whichever
    /// layer is created first; for example, a fill layer created after the conditional-formatting
    /// layer goes in at 0 and pushes the latter to 1.
    /// </summary>
    class RowContentPresenter : RowControlPresenter
    {
        /// <summary>
        /// Each field stays null until its layer is created, and the Is...Available methods test
        /// these fields directly.
        /// </summary>
        SubRowContentPresenter _fillPresenter;
        RowControlPresenter _cfPresenter;
        OverflowSubRowControlPresenter _valuePresenter;

        /// <summary>
        /// After construction only the fill and value layers exist; the conditional-formatting
        /// layer waits for its first request. The value layer clips to its bounds, so children
        /// widened by overflow are cut off at the row's edges.
        /// </summary>
        public RowContentPresenter(int index) : base(index)
        {
            var children = Children;
            children.Add(_fillPresenter = new SubRowContentPresenter(index));
            children.Add(_valuePresenter = new OverflowSubRowControlPresenter(index));
            _valuePresenter.ClipToBounds = true;
        }

        /// <summary>
        /// Returns the fill layer, creating it and inserting it at position 0 if it is absent so
        /// that it stays first in Children.
        /// </summary>
        internal RowControlPresenter FillPresenter
        {
            get
            {
                var presenter = _fillPresenter;
                if (presenter == null)
                {
                    presenter = new SubRowContentPresenter(this.Index);
                    Children.Insert(0, presenter);
                    return _fillPresenter = presenter;
                }
                return presenter;
            }
        }

        /// <summary>
        /// Lets callers test for the fill layer without going through FillPresenter, which would
        /// create it.
        /// </summary>
        internal bool IsFillAvailable()
        {
            return _fillPresenter != null;
        }

        /// <summary>
        /// Read by CalculateOverflowSize for the row's last value child: true keeps that child from
        /// spreading right, false lets it reach the last column of the layout model.
        /// </summary>
        internal bool IsLastCellNotOverFlow { get; set; }

        /// <summary>
        /// Created on first access with clipping on. It is inserted at index 1 when a fill layer
        /// exists and at 0 otherwise, so it follows the fill layer and precedes the value layer.
        /// </summary>
        internal RowControlPresenter ConditionalFormattingPresenter
        {
            get
            {
                var presenter = _cfPresenter;
                if (presenter == null)
                {
                    presenter = new SubRowContentPresenter(this.Index);
                    presenter.ClipToBounds = true;
                    Children.Insert(_fillPresenter != null ? 1 : 0, presenter);
                    return _cfPresenter = presenter;
                }
                return presenter;
            }
        }

        /// <summary>
        /// Reports whether the conditional-formatting layer exists without creating it.
        /// </summary>
        internal bool IsDataBarAvailable()
        {
            return _cfPresenter != null;
        }

        /// <summary>
        /// When created here it is appended, so value content stays last in Children.
        /// </summary>
        internal OverflowSubRowControlPresenter ValuePresenter
        {
            get
            {
                var presenter = _valuePresenter;
                if (presenter == null)
                {
                    presenter = new OverflowSubRowControlPresenter(this.Index);
                    Children.Add(presenter);
                    return _valuePresenter = presenter;
                }
                return presenter;
            }
        }

        internal bool IsValueAvailable()
        {
            return _valuePresenter != null;
        }

        /// <summary>
        /// Passes the row index on to every existing layer, so their children and their merged-cell
        /// checks refer to the same row.
        /// </summary>
        public override void SetIndex(int index)
        {
            base.SetIndex(index);

            _fillPresenter?.SetIndex(index);
            _cfPresenter?.SetIndex(index);
            _valuePresenter?.SetIndex(Index);
        }

        /// <summary>
        /// Each layer gets the full row constraint and sizes its own cells per column, and the row
        /// claims the whole constraint as its size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _fillPresenter?.Measure(constraint);
            _cfPresenter?.Measure(constraint);
            _valuePresenter?.Measure(constraint);
            return constraint;
        }

        /// <summary>
        /// Every layer is arranged over the same rectangle at the row's origin, so the layers
        /// overlap exactly and each one computes its cell x positions itself. Sealed, so subclasses
        /// cannot change this stacking.
        /// </summary>
        sealed protected override Size ArrangeOverride(Size arrangeSize)
        {
            var rect = new Rect(new Point(), arrangeSize);
            _fillPresenter?.Arrange(rect);
            _cfPresenter?.Arrange(rect);
            _valuePresenter?.Arrange(rect);
            return arrangeSize;
        }

        /// <summary>
        /// Forwards to the value layer; the arguments are positions in its Children, not column
        /// numbers.
        /// </summary>
        internal void HideRange(int controlIndex, int controlIndex2)
        {
            _valuePresenter.HideRange(controlIndex, controlIndex2);
        }

        /// <summary>
        /// ShowRange with its default arguments of -1 makes every value child visible again.
        /// </summary>
        internal void ShowColumnHeader()
        {
            _valuePresenter.ShowRange();
        }

        /// <summary>
        /// A layer whose parent is a RowContentPresenter rather than a CellsLayer.
        /// </summary>
        public class SubRowContentPresenter : RowControlPresenter
        {
            public SubRowContentPresenter(int index) : base(index)
            {
            }

            internal sealed override Viewport Viewport
            {
                // Walks from the RowContentPresenter to its CellsLayer and then to the Viewport;
                // the casts throw if the layer is hosted anywhere else.
                get { return (Viewport)((FrameworkElement)((FrameworkElement)Parent).Parent).Parent; }
            }

            internal sealed override CellsLayer CellsLayer
            {
                get { return (CellsLayer)((RowControlPresenter)Parent).Parent; }
            }
        }

        /// <summary>
        /// The value layer: places cell children at their columns and works out how far text
        /// overflows into neighbouring columns.
        /// </summary>
        public sealed class OverflowSubRowControlPresenter : SubRowContentPresenter
        {
            /// <summary>
            /// Result of the latest arrange pass; null when no child spans more than one column.
            /// </summary>
            OverflowData _overflowData;

            public OverflowSubRowControlPresenter(int index) : base(index)
            {
            }

            /// <summary>
            /// Returns the ranges from the most recent arrange, or null.
            /// </summary>
            internal OverflowData GetOverflowData()
            {
                return this._overflowData;
            }

            /// <summary>
            /// Makes the base MeasureOverride measure each child one unit narrower and shorter than
            /// its cell, matching the reduced rectangles ArrangeOverride gives cells that do not
            /// overflow.
            /// </summary>
            private protected override int GetReduceSize()
            {
                return 1;
            }

            /// <summary>
            /// Unlike the base arrange, this pass rebuilds the overflow ranges from scratch each
            /// time and clears grid lines and borders wherever a cell spills over.
            /// </summary>
            protected override Size ArrangeOverride(Size arrangeSize)
            {
                var children = Children;
                int count = children.Count;
                if (count == 0)
                    return arrangeSize;

                OverflowData overflowData = null;
                var viewport = Viewport;
                LayoutItem[] displayColumnLayoutItems = viewport.DisplayColumnLayoutItems;
                ViewportType viewportType = viewport.ViewportType;
                var spreadSheet = viewport.Spread;
                LayoutModel columnLayoutModel = spreadSheet.LayoutData.GetColumnLayoutModel(viewportType);
                int rowIndex = Index;
                // Overflow is worked out only for rows other than Int32.MaxValue - 1, only in the
                // default viewport type, and only when the sheet enables cell overflow; otherwise
                // cells are just placed.
                bool allowOverflow = rowIndex != Int32.MaxValue - 1 && viewportType == ViewportType.Default && spreadSheet.AllowCellOverflow;
                double offsetX = viewport.VirtualColumnOffset;
                int startIndex = viewport.Column;
                int endIndex = displayColumnLayoutItems.Length;

                for (int index = 0; index < count; index++)
                {
                    UIElement child = children[index];

                    double cellWidth, cellX;
                    int columnIndex = ((IIndexedControlPresenter)child).Index;

                    // Columns outside the displayed span take their layout item from the model,
                    // others from the cached display items. An item covers a block of equal-width
                    // columns, so x = block start - offsetX + (column - block's first column) *
                    // width; for example, a block starting at column 4 at x 200 with width 50 puts
                    // column 6 at 300 - offsetX.
                    if (columnIndex < startIndex || columnIndex >= endIndex)
                    {
                        LayoutItem layoutItem = columnLayoutModel[columnIndex];
                        cellWidth = layoutItem.Size;
                        cellX = layoutItem.BlockStartPosition - offsetX + (columnIndex - layoutItem.Index) * cellWidth;
                    }
                    else
                    {
                        int i = columnIndex - startIndex;
                        cellWidth = displayColumnLayoutItems[i].Size;
                        cellX = displayColumnLayoutItems[i].BlockStartPosition - offsetX + (columnIndex - displayColumnLayoutItems[i].Index) * cellWidth;
                    }

                    // Cells are first placed one unit narrower and shorter than their slot; the
                    // full width is kept for a cell that later spills to the right.
                    double fullCellWidth = cellWidth;
                    cellWidth = cellWidth - 1.0;
                    double cellWidth2 = arrangeSize.Height - 1.0;
                    child.Arrange(new Rect(cellX, 0.0, cellWidth, cellWidth2));

                    if (allowOverflow)
                    {
                        // overflow
                        if (child is ICellOverflow overflowChild)
                        {
                            switch (overflowChild.Overflow)
                            {
                                case CellOverflow.Overflow:
                                    double desiredVisualWidth = overflowChild.DesiredSize.Width;

                                    // Text that fits in the reduced width keeps the placement
                                    // above.
                                    if (desiredVisualWidth <= cellWidth)
                                        continue;

                                    int extendLeftColumn, extendRightColumn;
                                    double extendLeftWidth, extendRightWidth;

                                    // Right-aligned text grows leftwards, centered text splits the
                                    // excess evenly between both sides, and any other alignment
                                    // grows rightwards. Example: with a cell width of 63 and a
                                    // desired width of 150, centered text asks for 43.5 on each
                                    // side.
                                    switch (overflowChild.TextAlignment)
                                    {
                                        case TextAlignment.Right:
                                            extendRightWidth = 0;
                                            extendRightColumn = columnIndex;
                                            extendLeftWidth = CalculateOverflowSize(children, columnIndex, index, desiredVisualWidth - cellWidth, columnLayoutModel, true, out extendLeftColumn);
                                            break;
                                        case TextAlignment.Center:
                                            desiredVisualWidth = (desiredVisualWidth - cellWidth) / 2.0;
                                            extendLeftWidth = CalculateOverflowSize(children, columnIndex, index, desiredVisualWidth, columnLayoutModel, true, out extendLeftColumn);
                                            extendRightWidth = CalculateOverflowSize(children, columnIndex, index, desiredVisualWidth, columnLayoutModel, false, out extendRightColumn);
                                            break;
                                        default:
                                            extendLeftColumn = columnIndex;
                                            extendRightWidth = CalculateOverflowSize(children, columnIndex, index, desiredVisualWidth - cellWidth, columnLayoutModel, false, out extendRightColumn);
                                            extendLeftWidth = 0;
                                            break;
                                    }

                                    // Neither side could extend because neighbouring children or
                                    // merged cells block it, so the normal placement stands.
                                    if (extendLeftWidth == 0 && extendRightWidth == 0)
                                        continue;

                                    // A side that does not extend gets a negative extension equal
                                    // to the child's border on that side, which moves that edge of
                                    // the rectangle inwards by the border thickness.
                                    if (extendLeftWidth == 0)
                                    {
                                        extendLeftWidth = -overflowChild.BorderThickness.Left;
                                    }
                                    if (extendRightWidth == 0)
                                    {
                                        extendRightWidth = -overflowChild.BorderThickness.Right;
                                    }
                                    else
                                    {
                                        // Spilling to the right restores the full column width,
                                        // dropping the one-unit reduction.
                                        cellWidth = fullCellWidth;
                                    }
                                    child.InvalidateArrange();
                                    // This Arrange overload also receives the cell's own x and
                                    // width, apart from the widened rectangle.
                                    overflowChild.Arrange(new Rect(cellX - extendLeftWidth, 0, cellWidth + extendLeftWidth + extendRightWidth, cellWidth2), cellX, cellWidth);
                                    overflowChild.ExtendColumn = extendLeftColumn;
                                    overflowChild.ExtendColumn2 = extendRightColumn;

                                    // A range is recorded only when it covers more than one
                                    // column; equal bounds mean the text stayed inside its own
                                    // column.
                                    if (extendRightColumn <= extendLeftColumn)
                                        continue;

                                    if (overflowData == null)
                                    {
                                        overflowData = new OverflowData();
                                    }
                                    overflowData.Add(extendLeftColumn, extendRightColumn);
                                    break;
                                // TopMost children report their own visual rectangle. A
                                // non-negative X extends rightwards from this column and a
                                // negative X extends leftwards, with the column span found by
                                // width in the layout model. These children are not re-arranged;
                                // only their span is recorded.
                                case CellOverflow.TopMost:
                                    var visualRect = overflowChild.VisualRect;
                                    desiredVisualWidth = visualRect.Width;

                                    if (desiredVisualWidth > cellWidth)
                                    {
                                        int index1, index2;
                                        if (visualRect.X >= 0)
                                        {
                                            index1 = columnIndex;
                                            index2 = columnLayoutModel.FindIndex(columnIndex, desiredVisualWidth, true);
                                        }
                                        else
                                        {
                                            index2 = columnIndex;
                                            index1 = columnLayoutModel.FindIndexBackward(columnIndex, desiredVisualWidth, true);
                                        }

                                        if (index2 > index1)
                                        {
                                            if (overflowData == null)
                                            {
                                                overflowData = new OverflowData();
                                            }
                                            overflowData.Add(index1, index2);
                                        }
                                    }
                                    break;
                                case CellOverflow.None:
                                default:
                                    break;
                            }
                        }
                    }
                }

                // Stored even when null, so spans from an earlier pass are dropped.
                this._overflowData = overflowData;
                if (overflowData != null)
                {
                    // For every recorded span, vertical grid lines and border lines are cleared on
                    // this row, between StartPainting and StopPainting on the viewport's border
                    // layout engine.
                    PaintingContext paintContext = new PaintingContext(Viewport);
                    paintContext.Viewport.BorderLayoutEngine.StartPainting();
                    for (int i = 0; i < overflowData.Count; i++)
                    {
                        OverflowData.OverflowRange overflowRange = overflowData[i];
                        viewport.GridLineLayer?.ClearVerticalLines(paintContext, rowIndex, overflowRange.Column, overflowRange.Column2);
                        viewport.BorderLayer?.ClearVerticalLines(paintContext, rowIndex, overflowRange.Column, overflowRange.Column2);
                    }
                    paintContext.Viewport.BorderLayoutEngine.StopPainting();
                }

                return arrangeSize;
            }

            /// <summary>
            /// Returns how much width the text may take beyond its own column in one direction, and
            /// sets extendIndex to the farthest column it reaches; a true rightToLeft means
            /// extending towards lower columns. The limit is the column next to the neighbouring
            /// child in Children, treated as the nearest occupied cell, and merged ranges on this
            /// row can pull it back further. The result then shrinks to what visualWidth needs.
            /// </summary>
            internal double CalculateOverflowSize(UIElementCollection rowValueChildren, int columnIndex, int cellElementIndex, double visualWidth, LayoutModel columnLayoutModel, bool rightToLeft, out int extendIndex)
            {
                double borderWidth;
                int step;
                var parent = (RowContentPresenter)Parent;
                var isLastCellNotOverFlow = parent.IsLastCellNotOverFlow;

                if (rightToLeft)
                {
                    // Column 0 has nothing to its left.
                    if (columnIndex == 0)
                    {
                        extendIndex = columnIndex;
                        return 0;
                    }
                    borderWidth = 0;
                    step = -1;
                    // With no earlier child the text may reach column 0. Otherwise it stops one
                    // column right of the previous child, and for a PlainTextCell neighbour its
                    // right border plus one is held as borderWidth.
                    if (cellElementIndex == 0)
                    {
                        extendIndex = 0;
                    }
                    else
                    {
                        if (rowValueChildren[cellElementIndex - 1] is PlainTextCell plainTextCell)
                        {
                            extendIndex = plainTextCell.Index + 1;
                            borderWidth = plainTextCell.BorderThickness.Right + 1;
                        }
                        else
                        {
                            extendIndex = ((IIndexedControlPresenter)rowValueChildren[cellElementIndex - 1]).Index + 1;
                        }
                    }
                    // Display merged cells are checked first; if they already pull the limit back
                    // to this column, the auto-merged check is skipped.
                    if (extendIndex != columnIndex)
                    {
                        var viewport = Viewport;
                        var mergedCells = viewport.DisplayMergedCells;
                        if (mergedCells != null)
                        {
                            this.TruncateWithRightMergedCells(this.Index, columnIndex, ref extendIndex, mergedCells);
                            if (columnIndex == extendIndex)
                                goto mergedChecked;
                        }
                        mergedCells = viewport.DisplayAutoMergedCells;
                        if (mergedCells != null)
                        {
                            this.TruncateWithRightMergedCells(this.Index, columnIndex, ref extendIndex, mergedCells);
                        }
                    }
                }
                else
                {
                    // A column at or past the model's column count cannot extend.
                    int maxIndex = columnLayoutModel.Count;
                    if (columnIndex >= maxIndex)
                    {
                        extendIndex = columnIndex;
                        return 0;
                    }
                    borderWidth = 0;
                    step = 1;
                    int index = cellElementIndex + 1;
                    // For the last child the limit is either its own column, when
                    // IsLastCellNotOverFlow is set, or the model's last column.
                    if (index == rowValueChildren.Count)
                    {
                        if (isLastCellNotOverFlow)
                        {
                            extendIndex = columnIndex;
                        }
                        else
                        {
                            extendIndex = maxIndex - 1;
                        }
                    }
                    else
                    {
                        if (rowValueChildren[index] is PlainTextCell plainTextCell)
                        {
                            extendIndex = plainTextCell.Index - 1;
                            borderWidth = plainTextCell.BorderThickness.Left + 1;
                        }
                        else
                        {
                            extendIndex = ((IIndexedControlPresenter)rowValueChildren[index]).Index - 1;
                        }
                    }
                    if (extendIndex != columnIndex)
                    {
                        var viewport = Viewport;
                        var mergedCells = viewport.DisplayMergedCells;
                        if (mergedCells != null)
                        {
                            this.TruncateWithLeftMergedCells(this.Index, columnIndex, ref extendIndex, mergedCells);
                            if (columnIndex == extendIndex)
                                goto mergedChecked;
                        }
                        mergedCells = viewport.DisplayAutoMergedCells;
                        if (mergedCells != null)
                        {
                            this.TruncateWithLeftMergedCells(this.Index, columnIndex, ref extendIndex, mergedCells);
                        }
                    }
                }
                mergedChecked:
                if (columnIndex != extendIndex)
                {
                    if (step > 0)
                    {
                        // Rightwards: start at the next column and take the nearer of the limit
                        // and the column FindIndex gives for visualWidth, complementing a negative
                        // result back to an index. borderWidth keeps the neighbour's border only
                        // when that limit is reached; otherwise 1 is used. Example: text at column
                        // 2, limit 5, visualWidth 87; if FindIndex gives 4 and GetSize(3, 4) gives
                        // 128, then 127 >= 87, extendIndex becomes 4 and 127 is returned.
                        columnIndex += 1;
                        var extendColumn = Math.Min(extendIndex, columnLayoutModel.FindIndex(columnIndex, visualWidth, true));
                        if (extendColumn < 0)
                            extendColumn = ~extendColumn;
                        var extendWidth = columnLayoutModel.GetSize(columnIndex, extendColumn);
                        if (borderWidth == 0 || extendColumn != extendIndex)
                            borderWidth = 1;
                        if (extendWidth - borderWidth >= visualWidth)
                        {
                            extendIndex = extendColumn;
                        }
                        else
                        {
                            // Not enough room: extendIndex moves one column past the found column,
                            // but never past the limit.
                            extendIndex = Math.Min(extendIndex, extendColumn + 1);
                        }
                        extendWidth -= borderWidth;
                        return extendWidth;
                    }
                    else
                    {
                        // Leftwards mirrors the right case using FindIndexBackward and Max; here
                        // borderWidth is taken off the returned width only when the space
                        // suffices.
                        columnIndex -= 1;
                        var extendColumn = Math.Max(extendIndex, columnLayoutModel.FindIndexBackward(columnIndex, visualWidth, true));
                        var extendWidth = columnLayoutModel.GetSize(extendColumn, columnIndex);
                        if (borderWidth == 0 || extendColumn != extendIndex)
                            borderWidth = 1;
                        if (extendWidth - borderWidth >= visualWidth)
                        {
                            extendIndex = extendColumn;
                            extendWidth -= borderWidth;
                        }
                        else
                        {
                            extendIndex = Math.Max(extendIndex, extendColumn - 1);
                        }
                        return extendWidth;
                    }
                }

                return 0;
            }

            /// <summary>
            /// For each merged range covering this row that ends left of columnIndex, raises
            /// extendIndex to just right of the range, so left-going overflow never enters it.
            /// Example: merged columns 3-5, text at column 8, limit 0, so the limit becomes 6.
            /// </summary>
            void TruncateWithRightMergedCells(int viewRowIndex, int columnIndex, ref int extendIndex, GrapeCity.Spreadsheet.Reference[] mergedCells)
            {
                for (int i = 0; i < mergedCells.Length; i++)
                {
                    var mergedCell = mergedCells[i];
                    if (mergedCell.Row <= viewRowIndex && viewRowIndex <= mergedCell.Row2)
                    {
                        if (columnIndex > mergedCell.Column2 && extendIndex <= mergedCell.Column2)
                        {
                            extendIndex = mergedCell.Column2 + 1;
                        }
                    }
                }
            }

            /// <summary>
            /// Mirror case: a merged range on this row that starts right of columnIndex lowers
            /// extendIndex to just left of it. Example: text at column 2, merged columns 6-9, limit
            /// 20, so the limit becomes 5.
            /// </summary>
            void TruncateWithLeftMergedCells(int viewRowIndex, int columnIndex, ref int extendIndex, GrapeCity.Spreadsheet.Reference[] mergedCells)
            {
                for (int i = 0; i < mergedCells.Length; i++)
                {
                    var mergedCell = mergedCells[i];
                    if (mergedCell.Row <= viewRowIndex && viewRowIndex <= mergedCell.Row2)
                    {
                        if (columnIndex < mergedCell.Column && extendIndex >= mergedCell.Column)
                        {
                            extendIndex = mergedCell.Column - 1;
                        }
                    }
                }
            }
        }
    }
}
