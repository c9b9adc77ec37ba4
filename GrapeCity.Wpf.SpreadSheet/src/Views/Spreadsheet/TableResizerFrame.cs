/*
 * Shows the feedback for a table resize in progress. A green-bordered rectangle covers the
 * proposed range. When the proposed range shrinks the table along one axis, a semi-transparent
 * white rectangle covers the part of the table that would be dropped. MeasureOverride rebuilds
 * both children on every pass, and ArrangeOverride places them relative to the panel's origin
 * using the view bounds of the ranges. Subtract computes the dropped part, and the same test
 * decides whether that part sits to the right of or below the border.
 */
using System.CodeDom;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using GcReference = GrapeCity.Spreadsheet.Reference;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class TableResizerFrame : System.Windows.Controls.Panel
    {
        const int BORDER_THICKNESS = 3;
        /// <summary>
        /// Set by TableLayer during its measure and read by its arrange; not used inside this
        /// panel.
        /// </summary>
        internal Rect Bounds { get; set; }
        private GrapeCity.CalcEngine.RangeReference _tableResizingRange;
        private GrapeCity.Spreadsheet.Table _resizingTable;
        private Viewport _viewport;
        /// <summary>
        /// Exists only when Subtract returns a non-empty range, and ArrangeOverride touches it only
        /// under that same condition.
        /// </summary>
        private Rectangle _blurringTableRect;
        private Rectangle _rectangle;

        public TableResizerFrame(GrapeCity.Spreadsheet.Table table, CalcEngine.RangeReference tableResizingRange, Viewport viewport)
        {
            _tableResizingRange = tableResizingRange;
            _resizingTable = table;
            _viewport = viewport;
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are recreated on every measure, so the fields always point at the current
            // pass's rectangles.
            if (Children.Count != 0)
            {
                Children.Clear();
            }

            // The border is created first, so _rectangle exists whenever ArrangeOverride runs.
            CreateSizingBorders(_tableResizingRange);
            CreateTableBluring(Subtract(_resizingTable.Range, (GcReference)_tableResizingRange));

            foreach (FrameworkElement child in Children)
            {
                child.Measure(availableSize);
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Viewport viewport = _viewport;

            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
            LayoutModel colModel = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
            int row = _tableResizingRange.Row;
            int row2 = _tableResizingRange.Row2;
            int column = _tableResizingRange.Column;
            int column2 = _tableResizingRange.Column2;
            // Nothing is arranged when the resize range has no view indexes on either axis.
            if (colModel.GetViewIndexes(ref column, ref column2) && rowModel.GetViewIndexes(ref row, ref row2))
            {
                 Rect calcSpread = viewport.GetRangeBounds(new GrapeCity.Spreadsheet.Reference(row, column, row2, column2), true);
                var v = SelectionLayer.ADJUST_SIZE_SELECTION_BORDER;
                // The border covers the resize range plus the selection-border adjustment,
                // starting at the panel's origin.
                _rectangle.Arrange(new Rect(0, 0, calcSpread.Width + v, calcSpread.Height + v));
               
                GcReference reference = Subtract(_resizingTable.Range, (GcReference)_tableResizingRange);
                if (!reference.Equals(GcReference.Empty))
                {
                    int row_diff = reference.Row;
                    int row2_diff = reference.Row2;
                    int column_diff = reference.Column;
                    int column2_diff = reference.Column2;
                    if (colModel.GetViewIndexes(ref column_diff, ref column2_diff) && rowModel.GetViewIndexes(ref row_diff, ref row2_diff))
                    {
                        Rect extraSpread = viewport.GetRangeBounds(new GrapeCity.Spreadsheet.Reference(row_diff, column_diff, row2_diff, column2_diff), true);
                        // Equal last rows means the columns shrank, so the dropped part sits to
                        // the right of the border. Otherwise it sits below. For example, a border
                        // 120 wide puts the dropped columns at x = 120 + v.
                        if (_resizingTable.Range.Row2 == _tableResizingRange.Row2)
                        {
                            _blurringTableRect.Arrange(new Rect(calcSpread.Width + v, 0, extraSpread.Width, extraSpread.Height + v)); // the end column of calcSpread
                        }
                        else
                        {
                            _blurringTableRect.Arrange(new Rect(0, calcSpread.Height + v, extraSpread.Width + v, extraSpread.Height));
                        }
                    }
                }
            }

            return base.ArrangeOverride(finalSize);
        }

        private void CreateTableBluring(GcReference reference)
        {
            if (!reference.Equals(GcReference.Empty))
            {
                // The overlay is 100/255 opaque white and not hit-testable, so pointer input
                // passes through to the cells.
                SolidColorBrush blurBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 255, 255));
                _blurringTableRect = new Rectangle() { IsHitTestVisible = false };
                _blurringTableRect.Fill = blurBrush;
                Children.Add(_blurringTableRect);
            }
        }

        /// <summary>
        /// Returns the part of table r1 left outside resize range r2 when r2 shrinks it along one
        /// axis only. For example, table rows 2-10 and columns 1-5 with r2 over columns 1-3 gives
        /// rows 2-10 and columns 4-5. With r2 over rows 2-7, it gives rows 8-10 and columns 1-5.
        /// Shrinking both axes, or not shrinking, gives Empty.
        /// </summary>
        private GcReference Subtract(GcReference r1, GcReference r2)
        {
            if (r2.Row2 < r1.Row2 || r2.Column2 < r1.Column2)
            {
                if (r1.Row2 == r2.Row2)// expand column
                {
                    return new GcReference(r1.Row, r2.Column2 + 1, r1.Row2, r1.Column2);
                }
                else if(r1.Column2 == r2.Column2)// expand row
                {
                    return new GcReference(r2.Row2 + 1, r1.Column, r1.Row2, r1.Column2);
                }
            }

            return GcReference.Empty;
        }

        /// <summary>
        /// The border rectangle has a 3-thick green stroke and no fill.
        /// </summary>
        private void CreateSizingBorders(CalcEngine.RangeReference regRange)
        {
            SolidColorBrush borderBrush = Brushes.Green;

            _rectangle = new Rectangle()
            {
                StrokeThickness = BORDER_THICKNESS,
                Stroke = borderBrush
            };

            Children.Add(_rectangle);
        }

    }
}
