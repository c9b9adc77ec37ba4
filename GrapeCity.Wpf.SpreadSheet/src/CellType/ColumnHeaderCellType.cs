/*
 * Paints column header cells and, when an AutoFilter sits in the header, adds a filter button at
 * the right edge of the header. The constructor decides whether a button is needed for the painted
 * cell. MeasureOverride and ArrangeOverride then split the width between the button and the base
 * header content.
 */
using System;
using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    internal sealed class ColumnHeaderCellType : HeaderCellType
    {
        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData celldata)
        {
            var columnHeader = new ColumnHeaderDisplayControl(paintingContext, row, column, celldata);
            // Each column header shows the column-selection cursor.
            columnHeader.Cursor = SpreadCursors.GetCursor(SpreadCursorType.SelectColumn);
            return columnHeader;
        }

        internal sealed class ColumnHeaderDisplayControl : HeaderCellType.HeaderDisplayControl
        {
            /// <summary>
            /// Width and height of the filter button; layout also subtracts this amount from the
            /// header width.
            /// </summary>
            private const int SIZE = 17;

            private Views.Spreadsheet.FilterButton _filterButton;

            public ColumnHeaderDisplayControl(PaintingContext paintingContext, int viewRow, int viewColumn, CellData celldata)
                : base(paintingContext, celldata)
            {
                BelnoRex spread = paintingContext.Spread;
                Worksheet worksheet = spread.ActiveSheet;

                var filter = worksheet.AutoFilter;
                // No button is shown in print view, and one appears only for a filter whose range
                // has row -1.
                if (filter != null && spread.ViewMode != ViewMode.Print)
                {
                    var r = filter.Range;
                    if (r.Row == -1)
                    {
                        // A button goes only on the last view row, and only when its model row is
                        // also the last row of the viewport's worksheet. Any other row gets -1 and
                        // is skipped.
                        int row = paintingContext.RowLayoutModel.Count != viewRow + 1 ? -1 : paintingContext.RowLayoutModel.GetModelIndex(viewRow);
                        if (row >= 0 && (row + 1) == paintingContext.Viewport.Worksheet.RowCount)
                        {
                            int column = r.Column;
                            // From here viewColumn holds the model column, which is checked
                            // against the filter range and passed to the button. For example, a
                            // range over columns 2 to 5 gives buttons for model columns 2 through
                            // 5.
                            viewColumn = paintingContext.ColumnLayoutModel.GetModelIndex(viewColumn);
                            if (column <= viewColumn
                                && viewColumn <= r.Column2)
                            {
                                bool show, isMultiPage;
                                SortOrder order;
                                FilterLayer.GetFilteringAndSortingMode(filter, viewColumn, out show, out isMultiPage,
                                    out order);

                                _filterButton = new Wpf.SpreadSheet.Views.Spreadsheet.FilterButton(spread, worksheet, filter, -1, viewColumn, show, isMultiPage, order, celldata);
                                _filterButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                                // Right alignment keeps the button at the right edge, even though
                                // it is arranged across the whole cell.
                                _filterButton.Height = _filterButton.Width = SIZE;
                                _filterButton.Margin = new Thickness(1, 1, 2, 1);
                                this.Children.Add(_filterButton);
                            }
                        }
                    }
                }
            }

            protected override Size MeasureOverride(Size availableSize)
            {
                if (_filterButton != null)
                {
                    _filterButton.Measure(availableSize);
                    Thickness thickness = _filterButton.Margin;
                    // The base content is measured with the remaining width, for example 64 - 17 +
                    // 1 + 2 = 50, and at zero size when the result is not positive. The full
                    // available size is returned either way.
                    var width = availableSize.Width - SIZE + thickness.Left + thickness.Right;
                    if (width > 0)
                    {
                        base.MeasureOverride(new Size(width, availableSize.Height));
                    }
                    else
                    {
                        base.MeasureOverride(new Size());
                    }

                    return availableSize;
                }
                else
                {
                    return base.MeasureOverride(availableSize);
                }
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                if (_filterButton != null)
                {
                    // The button is given the whole cell and is placed by its alignment and
                    // margin.
                    _filterButton.Arrange(new Rect(new Point(), finalSize));
                    Thickness thickness = _filterButton.Margin;
                    var width = finalSize.Width - SIZE + thickness.Left + thickness.Right;
                    if (width > 0)
                    {
                        base.ArrangeOverride(new Size(width, finalSize.Height));
                    }
                    else
                    {
                        base.MeasureOverride(new Size());
                    }

                    return finalSize;
                }
                else
                {
                    return base.ArrangeOverride(finalSize);
                }
            }
        }
    }
}
