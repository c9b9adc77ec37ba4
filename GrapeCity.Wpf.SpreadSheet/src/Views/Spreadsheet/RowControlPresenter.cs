/*
 * Lays out one row's cell children side by side: each child's Index is its column, and its width
 * and x position come from the viewport's displayed column items when the column is in view, and
 * from the column layout model otherwise. Subclasses change measuring through GetReduceSize and
 * GetNegativeIndexCellWidth, and HideRange and ShowRange switch child visibility by position in
 * Children.
 */
using System;
using System.Linq;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    class RowControlPresenter : IndexedControlPresenter
    {
        public RowControlPresenter(int index) : base(index)
        {
        }

        /// <summary>
        /// Expects the row to sit directly in a CellsLayer whose parent is the Viewport; nested
        /// layers override this.
        /// </summary>
        internal virtual Viewport Viewport
        {
            get { return (Viewport)((CellsLayer)Parent).Parent; }
        }

        internal virtual CellsLayer CellsLayer
        {
            get { return (CellsLayer)Parent; }
        }

        /// <summary>
        /// Width used when measuring children with a negative column index; 0 here.
        /// </summary>
        private protected virtual int GetNegativeIndexCellWidth()
        {
            return 0;
        }

        /// <summary>
        /// Taken off both the width and the height that each child is measured with; 0 here.
        /// </summary>
        private protected virtual int GetReduceSize()
        {
            return 0;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var children = Children;
            int count = children.Count;
            if (count > 0)
            {
                var viewport = Viewport;
                int viewportColumn = viewport.Column;
                var columnLayoutItems = viewport.DisplayColumnLayoutItems;
                int columnEndIndex = columnLayoutItems.Length;
                LayoutModel columnLayoutModel = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
                double reduceWidth = GetReduceSize();
                double measuredHeight = constraint.Height - reduceWidth;
                for (int index = 0; index < count; index++)
                {
                    var child = children[index];
                    int columnIndex = ((IIndexedControlPresenter)child).Index;
                    // A negative column uses GetNegativeIndexCellWidth, a column outside the
                    // displayed span uses the model, and any other column uses the display item
                    // offset by viewport.Column. Example: with a viewport starting at column 10,
                    // column 12 uses display item 2.
                    double cellWidth = columnIndex < 0 ? GetNegativeIndexCellWidth() : (columnIndex < viewportColumn || columnIndex >= columnEndIndex) ? columnLayoutModel[columnIndex].Size : columnLayoutItems[columnIndex - viewportColumn].Size;
                    child.Measure(new Size(cellWidth - reduceWidth, measuredHeight));
                }
            }
            return constraint;
        }

        /// <summary>
        /// Children get the full cell width and row height here, without the reduction used in
        /// measuring.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var children = Children;
            int count = children.Count;
            if (count > 0)
            {
                var viewport = Viewport;
                var columnLayoutItems = viewport.DisplayColumnLayoutItems;
                LayoutModel columnLayoutModel = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
                double offsetX = viewport.VirtualColumnOffset;
                double cellHeight = arrangeSize.Height;
                int startIndex = viewport.Column;
                int endIndex = columnLayoutItems.Length;
                for (int index = 0; index < count; index++)
                {
                    var child = children[index];
                    double cellWidth, cellX;
                    int columnIndex = ((IIndexedControlPresenter)child).Index;
                    if (columnIndex < startIndex || columnIndex >= endIndex)
                    {
                        LayoutItem layoutItem = columnLayoutModel[columnIndex];
                        cellWidth = layoutItem.Size;
                        cellX = layoutItem.BlockStartPosition - offsetX + (columnIndex - layoutItem.Index) * cellWidth;
                    }
                    else
                    {
                        LayoutItem layoutItem = columnLayoutItems[columnIndex - startIndex];
                        cellWidth = layoutItem.Size;
                        cellX = layoutItem.BlockStartPosition - offsetX + (columnIndex - layoutItem.Index) * cellWidth;
                    }
                    child.Arrange(new Rect(cellX, 0, cellWidth, cellHeight));
                }
            }
            return arrangeSize;
        }

        /// <summary>
        /// index and index2 are inclusive positions in Children, and index2 is clamped to the last
        /// child.
        /// </summary>
        internal void HideRange(int index, int index2)
        {
            if (Children.Count > 0)
            {
                for (int i = index, maxIndex = Math.Min(index2, Children.Count - 1); i <= maxIndex; i++)
                {
                    Children[i].Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// An index of -1 shows every child; any other index shows the inclusive range, with index2
        /// clamped to the last child.
        /// </summary>
        internal void ShowRange(int index = -1, int index2 = -1)
        {
            if (Children.Count > 0)
            {
                if (index == -1)
                {
                    for (int i = 0, count = Children.Count; i < count; i++)
                    {
                        Children[i].Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    for (int i = index, maxIndex = Math.Min(index2, Children.Count - 1); i <= maxIndex; i++)
                    {
                        Children[i].Visibility = Visibility.Visible;
                    }
                }
            }
        }
    }
}
