/*
 * Keeps one row presenter per drawn row, ordered by row index, with each row presenter holding
 * cell controls ordered by column index, and sizes and places them from the viewport's row layout.
 * Draw and Scroll get or reuse row presenters through GetOrCreateRowPresenter, let the derived
 * DrawCell fill cells, and add a row as a child only once it holds drawn content; Clear removes
 * rows or cell ranges. GetControlIndex's binary search, used throughout, needs children to stay
 * sorted by Index. Index 2147483646 marks the new-row presenter, which sorts after ordinary rows,
 * is cached in a field, and is measured and placed after them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal abstract class CellsLayer : UILayer
    {
        public CellsLayer(Viewport viewport) : base(viewport)
        {
        }

        /// <summary>
        /// A row start that is not found becomes the next child after it, and a row end that is not
        /// found becomes the last child before it. Example: children indexed 3, 5, 8 with rows 4..7
        /// give i = 1 and i2 = 1, so only row 5 is touched. A negative row means every row, and a
        /// negative column removes whole row presenters instead of cell ranges.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2)
        {
            var children = Children;
            int i, i2;

            if (row < 0)
            {
                foreach (RowControlPresenter rcp in Children)
                    ClearRowPresenter(rcp, column, column2);
                return;
            }

            i = GetControlIndex(children, row);
            if (i < 0)
            {
                i = ~i;
                // The start lies past every child, so there is nothing to clear.
                if (i == children.Count)
                    return;
                i2 = GetControlIndex(children, row2);
            }
            else if (row == row2)
                i2 = i;
            else
                i2 = GetControlIndex(children, row2);

            // When no child falls in the range, i2 ends below i, so the loop runs zero times and
            // rcc is not positive.
            if (i2 < 0)
                i2 = ~i2 - 1;

            if (column < 0)
            {
                int rcc = i2 - i + 1;
                if (rcc > 0)
                    Children.RemoveRange(i, rcc);
            }
            else
            {
                for (int j = i; j <= i2; j++)
                {
                    var rcp = (RowControlPresenter)children[j];
                    ClearRowPresenter(rcp, column, column2);
                }
            }
        }

        /// <summary>
        /// Set by GetOrCreateRowPresenter on the first request for the new row and cleared by
        /// Refresh.
        /// </summary>
        RowControlPresenter _newRowControlPresenter;
        /// <summary>
        /// True only when the last child has the new-row index; this relies on that index sorting
        /// after every ordinary row.
        /// </summary>
        internal bool ShowNewRow
        {
            get
            {
                var children = Children;
                int count = children.Count;
                return count != 0 && ((RowControlPresenter)children[count - 1]).Index == 2147483646;
            }
        }

        internal override void Refresh()
        {
            base.Refresh();
            _newRowControlPresenter = null;
        }

        /// <summary>
        /// Each ordinary row is measured at the full width and its row height. The height comes
        /// from the displayed layout items when Index - Row falls within them, and otherwise from
        /// the row layout model. The trailing new row gets GetNewRowHeight of the worksheet, using
        /// the owner worksheet for a SubWorksheet. The method returns the whole constraint.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            var spread = Viewport;
            int row = spread.Row;
            LayoutItem[] rowLayoutItems = spread.DisplayRowLayoutItems;
            int itemCount = rowLayoutItems.Length;
            double width = constraint.Width;
            double height = constraint.Height;
            var children = Children;
            int count = children.Count;

            bool showNewRow = ShowNewRow;
            if (showNewRow)
                count--;

            for (int i = 0; i < count; i++)
            {
                var rowContentPresenter = (RowControlPresenter)children[i];
                int viewRowIndex = rowContentPresenter.Index - row;
                rowContentPresenter.Measure(new System.Windows.Size(
                    width, 
                    viewRowIndex >= 0 && viewRowIndex < itemCount ? rowLayoutItems[viewRowIndex].Size : 
                    spread.Spread.LayoutData.GetRowLayoutModel(spread.ViewportType).GetSize(rowContentPresenter.Index)));
            }
            if (showNewRow)
            {
                var rcp = (RowControlPresenter)children[count];
                var worksheet = spread.Worksheet;
                var sheet = worksheet as SubWorksheet;
                if (sheet != null)
                    worksheet = (GrapeCity.Spreadsheet.Worksheet)sheet.Owner;
                rcp.Measure(new System.Windows.Size(width, Spread.GetNewRowHeight(worksheet)));
            }
            return constraint;
        }

        /// <summary>
        /// Each layout item covers a block of equal-height rows starting at layoutItem.Index.
        /// Example: a block starting at row 10 at position 200 with size 20 puts row 13 at 200 + 3
        /// * 20 = 260, minus VirtualRowOffset.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            var spread = Viewport;
            LayoutItem[] rowLayoutItems = spread.DisplayRowLayoutItems;
            int viewRowCount = rowLayoutItems.Length;
            var rowModel = spread.Spread.LayoutData.GetRowLayoutModel(spread.ViewportType);
            var virtualRowOffset = spread.VirtualRowOffset;
            double width = arrangeSize.Width;
            int viewIndex = spread.Row;
            var children = Children;
            int count = children.Count;
            bool showNewRow = ShowNewRow;
            if (showNewRow)
                count--;

            int modelIndex = -1;
            double size = 0, position = 0;

            for (int i = 0; i < count; i++)
            {
                var rcp = (RowControlPresenter)children[i];
                modelIndex = rcp.Index;
                int viewIndex2 = modelIndex - viewIndex;
                LayoutItem layoutItem;
                if (viewIndex2 >= 0 && viewIndex2 < viewRowCount)
                {
                    layoutItem = rowLayoutItems[viewIndex2];
                    size = layoutItem.Size;
                    position = layoutItem.BlockStartPosition - virtualRowOffset + (modelIndex - layoutItem.Index) * size;
                    rcp.Arrange(new Rect(0, position, width, size));
                    continue;
                }
                // Rows outside the displayed items fall back to the row layout model; rows past
                // its Count are collapsed to zero height at the top.
                if (modelIndex < rowModel.Count)
                {
                    layoutItem = rowModel[modelIndex];
                    size = layoutItem.Size;
                    position = layoutItem.BlockStartPosition - virtualRowOffset + (modelIndex - layoutItem.Index) * size;
                    rcp.Arrange(new Rect(0, position, width, size));
                    continue;
                }

                rcp.Arrange(new Rect(0, 0, width, 0));
                continue;
            }
            // The new row goes where the last arranged row ends (position + size), plus
            // rowModel.GetDistance from the next row to Count. With no ordinary rows, it goes at
            // the model's end position. It is arranged at its desired size.
            if (showNewRow)
            {
                var rcp = (RowControlPresenter)children[count];
                if (modelIndex >= 0)
                {
                    position += size;
                    if ((modelIndex = modelIndex + 1) < rowModel.Count)
                        position += rowModel.GetDistance(modelIndex, rowModel.Count);
                }
                else
                    position = rowModel.GetEndPostion(rowModel.Count) - virtualRowOffset;
                var ds = rcp.DesiredSize;
                rcp.Arrange(new Rect(0, position, ds.Width, ds.Height));
            }

            return arrangeSize;
        }

        protected abstract bool DrawCell(RowControlPresenter rowContentPresenter, int rowIndex, int columnIndex, PaintingContext paintingContext);

        /// <summary>
        /// Columns stop at the first one that uses up the available width. Example: width 100 with
        /// column sizes 40, 40, 40 leaves -20 after the third column, so column2 becomes that
        /// column.
        /// </summary>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            double height = availableSize.Height;
            double width = availableSize.Width;
            var rowModel = context.RowLayoutModel;
            var columnModel = context.ColumnLayoutModel;
            double[] widths = new double[column2 - column + 1];
            for (int j = column; j <= column2; j++)
            {
                if ((width -= (widths[j - column] = columnModel[j].Size)) <= 0)
                {
                    column2 = j;
                    break;
                }
            }

            var children = Children;
            RowControlPresenter rcp = null;

            // The new row is drawn on its own, and it is appended to the end of children only
            // after one of its cells draws something.
            if (row == 2147483646)
            {
                int index;

                rcp = GetOrCreateRowPresenter(children, row, rcp, out index);

                bool added = false;
                for (int j = column; j <= column2; j++)
                {
                    if(DrawCell(rcp, row, j, context) && !added)
                    {
                        added = true;
                        if(index < 0)
                        {
                            index = ~index;
                            children.Insert(index, rcp);
                        }
                    }
                }

                return;
            }

            // Rows stop once their heights from the context's row model use up the available
            // height; the row that crosses the limit is still drawn.
            for (; row <= row2 && height > 0; row++)
            {
                int index;

                rcp = GetOrCreateRowPresenter(children, row, rcp, out index);

                bool added = false;
                for (int j = column; j <= column2; j++)
                {
                    if (DrawCell(rcp, row, j, context) && !added)
                        added = true;
                }
                // Only presenters with at least one drawn cell are inserted, at the sorted
                // position from the binary search, so empty rows leave no child.
                if(added)
                {
                    if (index < 0)
                    {
                        index = ~index;
                        children.Insert(index, rcp);
                    }
                }
                // A presenter that drew nothing and is not a child stays in rcp. It is then passed
                // as the default for the next row, which re-indexes it instead of creating
                // another.
                if(added || index >= 0)
                    rcp = null;

                var li = rowModel[row];
                height -= li.Size;
            }
        }

        /// <summary>
        /// The child gets the index, and is wrapped in IndexedControlWrapper when it is not an
        /// IIndexedControlPresenter. It then replaces any child with that index or is inserted in
        /// sorted place.
        /// </summary>
        protected void AddIndexedChild(UIElementCollection children, UIElement child, int index)
        {
            var indexedPresenter = child as IIndexedControlPresenter;
            if (indexedPresenter != null)
                indexedPresenter.SetIndex(index);
            else
                child = new IndexedControlWrapper(child, index);
            int rowControlIndex = GetControlIndex(children, index);
            if (rowControlIndex < 0)
                rowControlIndex = ~rowControlIndex;
            else
                children.RemoveAt(rowControlIndex);
            children.Insert(rowControlIndex, child);
        }

        /// <summary>
        /// Uses the same bounds as Clear, applied to cells by column. Example: cells at 2 and 4
        /// with range 5..6 give index 2, index2 1 and count 0.
        /// </summary>
        internal virtual void ClearRowPresenter(IndexedControlPresenter rowPresenter, int column, int column2)
        {
            if (rowPresenter.Children.Count > 0)
            {
                int index = GetControlIndex(rowPresenter.Children, column);
                if (index < 0)
                    index = ~index;

                int index2 = GetControlIndex(rowPresenter.Children, column2);
                if (index2 < 0)
                    index2 = ~index2 - 1;
                int count = index2 - index + 1;
                rowPresenter.Children.RemoveRange(index, count);
            }
        }

        private protected RowControlPresenter GetOrCreateRowPresenter(UIElementCollection children, int viewRowIndex, RowControlPresenter @default, out int rowControlIndex)
        {
            RowControlPresenter rowPresenter;
            // A cached new-row presenter with a parent is treated as the last child; otherwise its
            // insertion point is the end.
            if (viewRowIndex == 2147483646)
            {
                rowPresenter = _newRowControlPresenter;
                if (rowPresenter == null)
                {
                    if (@default != null)
                    {
                        @default.SetIndex(2147483646);
                        rowPresenter = @default;
                    }
                    else
                    {
                        rowPresenter = CreateRowControlPresenter(2147483646);
                    }
                    _newRowControlPresenter = rowPresenter;
                    rowControlIndex = ~children.Count;
                }
                else if (rowPresenter.Parent != null)
                    rowControlIndex = children.Count - 1;
                else
                    rowControlIndex = ~children.Count;

                return rowPresenter;
            }

            rowControlIndex = GetControlIndex(children, viewRowIndex);
            if (rowControlIndex < 0)
            {
                if (@default != null)
                {
                    @default.SetIndex(viewRowIndex);
                    rowPresenter = @default;
                }
                else
                    rowPresenter = CreateRowControlPresenter(viewRowIndex);
            }
            else
                rowPresenter = (RowControlPresenter)children[rowControlIndex];

            return rowPresenter;
        }

        protected virtual RowControlPresenter CreateRowControlPresenter(int index)
        {
            return new RowControlPresenter(index);
        }

        /// <summary>
        /// 获取rowPresenter在InternalChildren中的索引位置
        /// </summary>
        public static int GetControlIndex(UIElementCollection children, int viewIndex)
        {
            // Binary search from the middle that returns the matching position, or, like
            // Array.BinarySearch, the complement of the insertion point; an empty collection gives
            // ~0. In the loop, left + right >> 1 is (left + right) >> 1, because + binds tighter
            // than >>.
            int left = 0;
            int count = children.Count;
            int right = count - 1;
            count >>= 1;
            if (right < 0 || (count > right && ((IIndexedControlPresenter)children[count]).Index < viewIndex))
                return ~(right + 1);

            int value;
            do
            {
                value = ((IIndexedControlPresenter)children[count]).Index;
                if (value < viewIndex)
                    left = count + 1;
                else if (value == viewIndex)
                    return count;
                else
                    right = count - 1;
            }
            while ((count = left + right >> 1) >= left);
            return ~left;
        }

        /// <summary>
        /// Horizontal scrolls redraw the displayed rows over the new columns, and vertical scrolls
        /// redraw the new rows over the displayed columns. Sizes of double.MaxValue switch off
        /// Draw's width and height cut-off.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            Refresh();

            var spread = Viewport;

            if (isHorizontal)
            {
                if (spread.ShowNewRow)
                {
                    // Drawing the new row first is harmless, because its index keeps it sorted
                    // after rows 0 through Row2.
                    if (Worksheet.DataManager.NewRowPosition == NewRowPosition.Top)
                    {
                        Draw(context, 2147483646, newIndex, 2147483646, newIndex2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        int row = spread.Row2;
                        if (row >= 0)
                        {
                            Draw(context, 0, newIndex, row, newIndex2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        }
                    }
                    else
                    {
                        // The range's last index is left out, as row2 - 1, and the new row is
                        // drawn after the other rows.
                        int row = spread.Row;
                        var row2 = spread.Row2;
                        if (row < row2)
                        {
                            Draw(context, row, newIndex, row2 - 1, newIndex2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        }
                        Draw(context, 2147483646, newIndex, 2147483646, newIndex2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                    }
                }
                else
                    Draw(context, spread.Row, newIndex, spread.Row2, newIndex2, new System.Windows.Size(double.MaxValue, double.MaxValue));
            }
            else
            {
                if (spread.ShowNewRow)
                {
                    var column = spread.Column;
                    var column2 = spread.Column2;
                    if (Worksheet.DataManager.NewRowPosition == NewRowPosition.Top)
                    {
                        Draw(context, 2147483646, column, 2147483646, column2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        if (newIndex2 >= 0)
                        {
                            Draw(context, 0, column, newIndex2, column2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        }
                    }
                    else
                    {
                        if (newIndex < newIndex2)
                        {
                            Draw(context, newIndex, column, newIndex2 - 1, column2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                        }
                        Draw(context, 2147483646, column, 2147483646, column2, new System.Windows.Size(double.MaxValue, double.MaxValue));
                    }
                }
                else
                    Draw(context, newIndex, spread.Column, newIndex2, spread.Column2, new System.Windows.Size(double.MaxValue, double.MaxValue));
            }
        }
    }
}
