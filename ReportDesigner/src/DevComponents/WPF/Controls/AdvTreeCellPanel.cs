/*
 * Lays out the cells of a tree row so that the first column absorbs the node's indent plus the
 * width of sibling elements placed in earlier grid columns of the same grid row. On the first
 * measure it computes a first-cell offset. It measures those siblings, clips the ones too wide for
 * the first column, and stores a negative panel offset equal to the indent plus their widths.
 * MeasureCell pushes the first cell right by the offset, and ArrangeOverride pulls the whole panel
 * left through its margin. The cached offset is reset to NaN when the first column's width, the
 * data context or the visual style changes, so the next measure recomputes it. Horizontal
 * scrolling re-translates those siblings and re-sizes a contained selection box.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class AdvTreeCellPanel : AdvCellPanel
    {
        /// <summary>
        /// Height reported by the last MeasureOverride pass, kept for other code in the assembly to
        /// read.
        /// </summary>
        internal double MeasuredHeight { get; private set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SetTransformsForHorizontalOffset();
            // After a visual style change the first-cell offset is cleared so that the next
            // measure recomputes it under the new style.
            VisualStyleManager.VisualStyleChanged.AddHandler(new WeakEventHandler<EventArgs>(HandleVisualStyleChanged));
        }

        /// <summary>
        /// NaN in _FirstCellOffset means "not computed yet" and triggers a recalculation on the
        /// next measure; NaN in _PanelOffset means the margin has never been set by this panel.
        /// </summary>
        double _FirstCellOffset = double.NaN;
        double _PanelOffset = double.NaN;
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Once an offset exists, the left margin is forced back to it whenever something else
            // has changed it. For example, an indent of 16 plus a 12-wide glyph gives a left
            // margin of -28.
            if (Margin.Left != _PanelOffset && !double.IsNaN(_PanelOffset))
                Margin = new Thickness(_PanelOffset, 0, 0, 0);
            
            return base.ArrangeOverride(finalSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // CalculateFirstCellOffset can return early and leave the value at NaN, for example
            // when the row is not yet connected, so the calculation is retried on each measure
            // until it succeeds.
            if (double.IsNaN(_FirstCellOffset))
                CalculateFirstCellOffset();
            
            Size size = base.MeasureOverride(availableSize);
            MeasuredHeight = size.Height;
            return size;
        }

        /// <summary>
        /// Rows that have no definitions, or that carry their own definitions instead of the
        /// table's columns, keep their starting position unadjusted.
        /// </summary>
        protected override void AdjustStartingPositionForNonPinnedCells(ref double left)
        {
            // Do not adjust if custom column definitions are being used.
            if (this.ParentRow.CellDefinitions == null ||
                this.ParentRow.CellDefinitions != this.ParentRow.ParentTable.ColumnDefinitions)
                return;
            base.AdjustStartingPositionForNonPinnedCells(ref left);
        }

        protected override void MeasureCell(AdvCellControl cell, double measureHeight, int visibleIndex)
        {
            // The margin is reset before the offset is re-added, so the offset is applied to the
            // cell's base margin and does not stack on an already adjusted one across measure
            // passes.
            cell.ClearValue(MarginProperty);
            // Only the visible cell at index 0 that belongs to the first column (the leftmost
            // left-pinned column, or else the first unpinned one) is shifted. A NaN offset fails
            // the "> 0" test, so nothing shifts before the offset is computed.
            if (visibleIndex == 0 && _FirstCellOffset > 0 && cell.CellDefinition == GetFirstColumnDefinition())
            {
                // Since cell will add additional margin to move the cell to the right we need to account
                // for that here.
                Thickness m = cell.Margin;
                cell.SetCurrentValue(MarginProperty, new Thickness(m.Left + _FirstCellOffset, m.Top, m.Right, m.Bottom));
            }
            base.MeasureCell(cell, measureHeight, visibleIndex);
        }

        protected override void HandleColumnPixelWidthChanged(object sender, ColumnEventArgs e)
        {
            base.HandleColumnPixelWidthChanged(sender, e);
            // Width changes raised while this panel is itself measuring are ignored, so they do
            // not discard the offset being used.
            if (Measuring)
                return;
            // A null column is treated as a change to all columns; otherwise only a width change
            // on the first column, when it is not virtualized, forces a recalculation.
            if (e.Column == null)
            {
                ResetFirstCellPositioning();
            }
            else
            {
                if (e.Column.IsColumnVirtualized ||
                    e.Column != GetFirstColumnDefinition())
                    return;
                ResetFirstCellPositioning();
            }
        }

        protected override void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A purely vertical scroll leaves the horizontal translation unchanged, so the
            // siblings are only re-translated when the horizontal offset moves.
            if(e.HorizontalChange != 0)
                SetTransformsForHorizontalOffset();
            base.HandleScrollChanged(sender, e);
        }

        protected override void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new data item can have a different indent and different sibling content, so the
            // offset is recomputed.
            ResetFirstCellPositioning();
            base.HandleDataContextChanged(sender, e);
        }

        private void ResetFirstCellPositioning()
        {
            _FirstCellOffset = double.NaN;
        }

        // This method tries to find the amount of space required for the column with the tree so that it can add
        // additional padding/margin to account for cell lines on the left and indenting required for the tree nodes.
        private void CalculateFirstCellOffset()
        {
            // The calculation needs the sibling elements in a parent Grid and a connected row that
            // has definitions; otherwise it leaves the offset at NaN.
            Grid g = Parent as Grid;
            if (g == null || ParentRow == null || !ParentRow.IsConnected || ParentRow.CellDefinitions == null)
                return;

            double pinnedWidth = 0;
            ColumnDefinition firstColumn = GetFirstColumnDefinition();
            if (firstColumn != null)
            {
                pinnedWidth = firstColumn.PixelWidth;
                // A column without a resolved pixel width is treated as infinitely wide, so
                // neither the clipping below nor the final Math.Min cap limits anything.
                if (double.IsNaN(pinnedWidth))
                    pinnedWidth = double.PositiveInfinity;
            }
            else
                firstColumn = null;

            // Despite its name, "column" holds the panel's grid row; siblings count only if they
            // share that row, sit in a grid column left of the panel, and span one row and one
            // column.
            int column = Grid.GetRow(this);
            int rightMostColumn = Grid.GetColumn(this);
            double indent = ((AdvTreeNode)ParentRow).TreeIndent;

            // Holds one slot per grid column to the left of the panel, each recording the widest
            // sibling measured in that column.
            double[] maxWidths = new double[rightMostColumn];
            foreach (FrameworkElement child in g.Children)
            {
                if (child == this || child.Visibility == Visibility.Collapsed || Grid.GetRow(child) != column || Grid.GetRowSpan(child) > 1)
                    continue;

                int columnIndex = Grid.GetColumn(child);
                if (columnIndex >= rightMostColumn || Grid.GetColumnSpan(child) > 1)
                    continue;

                // Measuring with unbounded size gives each sibling's natural width.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double childWidth = child.DesiredSize.Width;
                if (childWidth > 0)
                {
                    double left = child.TranslatePoint(new Point(0, 0), g).X;
                    // The room left is the first column width minus the sibling's x position in
                    // the grid, the indent and the column's right padding, floored at 0. With
                    // width 100, x 20, indent 16 and padding 4, 60 remains: a 12-wide child is
                    // unclipped, and an 80-wide child is clipped to 60 by the row height. With no
                    // first column the room is 0.
                    double width = firstColumn != null ? Math.Max(0, pinnedWidth - left - indent - firstColumn.Padding.Right) : 0;
                    if (width > childWidth)
                        child.ClearValue(Grid.ClipProperty);
                    else
                    {
                        child.Clip = new System.Windows.Media.RectangleGeometry() { Rect = new Rect(0, 0, width, ParentRow.ActualHeight) };
                    }
                }
                // Siblings that are collapsed or skipped leave their slot at 0, so only the widest
                // visible element per column adds to the total.
                maxWidths[columnIndex] = Math.Max(maxWidths[columnIndex], childWidth);
            }

            // For example, indent 16 plus a 12-wide glyph and a 14-wide check box in separate
            // columns gives 42.
            double extraWidth = indent + maxWidths.Sum();

            // The negative margin slides the panel left over the indent and sibling columns, and
            // the first cell is then pushed right by the offset to make room for them.
            _PanelOffset = -extraWidth;

            double gridLineWidth = firstColumn != null && firstColumn.ParentCollection.ShowGridLines ? firstColumn.GridLineWidth : 0;

            // The shift is capped at the first column's width less its grid line. For example, an
            // extra width of 42 with a column width of 30 and a 1-pixel line gives 29.
            _FirstCellOffset = Math.Min(extraWidth, pinnedWidth - gridLineWidth);
        }

        private void HandleVisualStyleChanged(object sender, EventArgs e)
        {
            ResetFirstCellPositioning();
        }

        /// <summary>
        /// Only rows that use the table's own column definitions are translated.
        /// </summary>
        private void SetTransformsForHorizontalOffset()
        {
            Grid g = Parent as Grid;
            if (g == null || ParentRow == null || !ParentRow.IsConnected)
                return;

            ColumnDefinitionCollection columns = ParentRow.CellDefinitions;
            if (columns == null || ParentRow.ParentTable.ColumnDefinitions != columns)
                return;

            double scrollOffset = ParentRow.ParentTable.ScrollViewer != null ? ParentRow.ParentTable.ScrollViewer.HorizontalOffset : 0;

            // If there are pinned columns do not use horizontal offset on whole row but only in the non-pinned part of the cells.
            ColumnDefinition first = columns.Where(c => c.Pin == ColumnPin.Left).FirstOrDefault();
            
            // When any column is pinned left, the row is not translated as a whole, so the
            // siblings get a null transform and stay in place.
            if (first != null)
                scrollOffset = 0;

            int column = Grid.GetRow(this);
            int rightMostColumn = Grid.GetColumn(this);

            // A null transform at zero scroll removes any translation applied by an earlier
            // scroll.
            TranslateTransform t = scrollOffset > 0 ? new TranslateTransform(-scrollOffset, 0) : null;

            foreach (FrameworkElement child in g.Children)
            {
                if (child == this || child.Visibility == Visibility.Collapsed || Grid.GetRow(child) != column || Grid.GetRowSpan(child) > 1)
                    continue;

                if (Grid.GetColumn(child) >= rightMostColumn || Grid.GetColumnSpan(child) > 1)
                    continue;

                child.RenderTransform = t;
            }

            AdvTreeNode node = (AdvTreeNode)ParentRow;
            if (node.ParentTree.SelectionBoxType != AdvTreeSelectionBoxType.Contained)
                return;

            FrameworkElement boxContainer = node.SelectionBoxContainer;
            if (boxContainer == null)
                return;

            // With no pinned columns, the right margin subtracts the widths of virtualized
            // columns. For example, a scroll of 50 with one 80-wide virtualized column gives 51 -
            // 80 = -29 and a margin of (-50, 0, -29, 0).
            double widthOffset = scrollOffset + 1;
            if (first == null)
            {
                foreach (ColumnDefinition c in columns)
                {
                    if (c.IsColumnVirtualized)
                        widthOffset -= c.PixelWidth;
                }
            }

            boxContainer.Margin = new Thickness(-scrollOffset, 0, widthOffset, 0);
        }

        private ColumnDefinition GetFirstColumnDefinition()
        {
            // Returns the first left-pinned definition, otherwise the first unpinned one, and null
            // if neither exists.
            ColumnDefinition firstColumn = ParentRow.CellDefinitions.Where(c => c.Pin == ColumnPin.Left).FirstOrDefault();
            if (firstColumn == null)
                firstColumn = ParentRow.CellDefinitions.Where(c => c.Pin == ColumnPin.NotPinned).FirstOrDefault();
            return firstColumn;
        }
    }
}
