/*
 * Overlays one worksheet table in a viewport and turns its edges into mouse zones. There are thin
 * move strips on all four sides and selector strips along the top and left, sized from the table's
 * first and last visible row and column. OnRender recomputes those sizes through CalculateParts
 * and paints them as transparent, hit-testable rectangles. OnQueryCursor compares the pointer with
 * the strips, sets the cursor and stores a SelectionMode, which GetConsumer reads on the next
 * press to build a selection consumer or return none. In cell viewports it also hosts a
 * TableResizer, placed in the bottom-right corner during arrange.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class TableControl : AutoFilterControl, IConsumerProvider
    {
        /// <summary>
        /// Caps for the strip thickness computed in CalculateParts: selector strips are at most 25
        /// thick and move strips at most 1.
        /// </summary>
        private const double MAX_WIDTH_ROW_SELECTOR = 25;
        private const double MAX_HEIGHT_COLUMN_SELECTOR = 25;
        private const double MAX_SIZE_MOVE_SELECTOR = 1;

        /// <summary>
        /// Created only for cell viewports, so it stays null elsewhere and every use checks for
        /// null.
        /// </summary>
        private TableResizer _tableResizer;
        /// <summary>
        /// Sizes of the table's first and last row and column from the latest OnRender; a side
        /// whose row or column has no view index gets 0, which switches off that side's strips.
        /// </summary>
        private double _firstRowHeight;
        private double _firstColumnWidth;
        private double _lastRowHeight;
        private double _lastColumnWidth;

        /// <summary>
        /// Move-strip thickness per side, 0 or 1 after CalculateParts truncates to int.
        /// </summary>
        private double _moveLeftPart;
        private double _moveTopPart;
        private double _moveRightPart;
        private double _moveBottomPart;

        /// <summary>
        /// Selector-strip thickness along the left edge (row selection) and top edge (column
        /// selection).
        /// </summary>
        private double _rowSelectorWidth;
        private double _columnSelectorHeight;

        internal GrapeCity.Spreadsheet.Table Source { get; set; }

        internal override GrapeCity.Spreadsheet.AutoFilter AutoFilter => Source.AutoFilter;
        internal override int RowModelIndex => Source.Range.Row;
        internal override int RowModelIndex2 => Source.Range.Row2;
        internal override int ColumnModelIndex => Source.Range.Column;
        internal override int ColumnModelIndex2 => Source.Range.Column2;
        internal Viewport Viewport { get; set; }
        /// <summary>
        /// Written by OnQueryCursor and read by GetConsumer, so a press acts on the zone found by
        /// the most recent cursor query.
        /// </summary>
        internal TableSelection SelectionMode { get; set; }

        internal TableControl(GrapeCity.Spreadsheet.Table source, Viewport viewport)
        {
            Source = source;
            Viewport = viewport;
            // Gives the base class the table's AutoFilter and the viewport; the base uses them to
            // build filter buttons over the model range exposed by the overrides above.
            Init(source.AutoFilter, viewport);
            if(viewport.ViewportType == ViewportType.Cell)
            {
                _tableResizer = new TableResizer(source, viewport);
                Children.Add(_tableResizer);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Filter buttons are arranged only while the table shows its drop-downs.
            if (Source.ShowAutoFilterDropDown)
            {
                ArrangeAutoFilter(finalSize);
            }

            if (_tableResizer != null)
            {
                // The handle scales with worksheet zoom: at ZoomScale 150 it is 4 * 150 / 100 = 6
                // units square. With finalSize 200 x 100 it lands at (193, 93), one unit inside
                // the bottom-right corner.
                var size = 4 * (Source.Worksheet as GrapeCity.Spreadsheet.Worksheet).View.ZoomScale / 100d;
                _tableResizer?.Arrange(new Rect(finalSize.Width - size - 1, finalSize.Height - size - 1, size, size));
            }
            return finalSize;
        }

        internal virtual void SyncUIWithSource()
        {
            // Clearing Children also drops the resizer, so it is added back before the filter
            // buttons are rebuilt.
            Children.Clear();
            if (_tableResizer != null)
            {
                Children.Add(_tableResizer);
            }
            UpdateFilterButtonsCollection();
        }

        /// <summary>
        /// Derives the strip sizes from the four edge sizes. For example, a first column 64 wide
        /// gives a row selector of round(64 / 5) = 13, under the cap of 25, and a left move strip
        /// of min(round(13 / 8), 1) = 1. A first column 4 wide gives a selector of 1 and a move
        /// strip of round(0.125) = 0. Math.Round uses banker's rounding, so a halfway value goes to
        /// the even integer.
        /// </summary>
        private void CalculateParts(double left, double top, double right, double bottom)
        {
            _firstColumnWidth = left;
            _firstRowHeight = top;
            _lastColumnWidth = right;
            _lastRowHeight = bottom;

            if (_firstColumnWidth > 0)
            {
                _rowSelectorWidth = (int)Math.Min(Math.Round(_firstColumnWidth / 5), MAX_WIDTH_ROW_SELECTOR);
                _moveLeftPart = (int)Math.Min(Math.Round(_rowSelectorWidth / 8), MAX_SIZE_MOVE_SELECTOR);
            }
            else
            {
                _rowSelectorWidth = _moveLeftPart = 0;
            }
            if (_firstRowHeight > 0)
            {
                _columnSelectorHeight = (int)Math.Min(Math.Round(_firstRowHeight / 5), MAX_HEIGHT_COLUMN_SELECTOR);
                _moveTopPart = (int)Math.Min(Math.Round(_columnSelectorHeight / 8), MAX_SIZE_MOVE_SELECTOR);
            }
            else
            {
                _columnSelectorHeight = _moveTopPart = 0;
            }
            if (_lastColumnWidth > 0)
            {
                // The right and bottom move strips come straight from the last column and row
                // size, truncated by the int cast, so a last column 0.5 wide gives 0.
                _moveRightPart = (int)Math.Min(_lastColumnWidth, MAX_SIZE_MOVE_SELECTOR);
            }
            else
            {
                _moveRightPart = 0;
            }
            if (_lastRowHeight > 0)
            {
                _moveBottomPart = (int)Math.Min(_lastRowHeight, MAX_SIZE_MOVE_SELECTOR);
            }
            else
            {
                _moveBottomPart = 0;
            }
        }

        /// <summary>
        /// Chooses the consumer for a press. A running modeless selection with an active adapter
        /// mode reuses the spread's adapter on the formula layer. A formula selection gets a
        /// table-aware formula adapter. Otherwise the zone stored in SelectionMode decides, and
        /// null means the press is not consumed here.
        /// </summary>
        InteractionConsumer IConsumerProvider.GetConsumer(MouseButtonEventArgs e)
        {
            var spread = Viewport.Spread;
            UILayer layer;
            SelectionAdapterBase selectionAdapter;
            if (spread.IsModelessSelecting && spread.ModelessAdapter.SelectionAdapterMode != ModelessSelectionAdapterMode.None)
            {
                selectionAdapter = spread.ModelessAdapter;
                layer = Viewport.FormulaSelectionLayer;
            }
            else if (spread.IsFormulaSelecting)
            {
                layer = Viewport.FormulaSelectionLayer;
                selectionAdapter = new TableFormulaSelectionAdapter(spread, this);
            }
            else
            {
                if (SelectionMode == TableSelection.None)
                {
                    return null;
                }

                // Create move selection only if it is right click and the click position is not containted in the selected range
                if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Pressed)
                {
                    // Maps the click point to a model row and column in the cell layout, which the
                    // Row and Column modes use.
                    var p = e.GetPosition(Viewport);
                    Worksheet worksheet = Viewport.Worksheet;
                    WorksheetView view = worksheet.View;
                    LayoutModel rowModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    LayoutModel colModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                    int rowViewIndex = rowModel.FindIndex(Viewport.Row, p.Y, true);
                    int colViewIndex = colModel.FindIndex(Viewport.Column, p.X, true);
                    int rowModelIndex = rowModel.GetModelIndex(rowViewIndex);
                    int colModelIndex = colModel.GetModelIndex(colViewIndex);

                    // The hit area is the table body: with headers and totals on, a table over
                    // rows 10-20 gives rows 11-19. Row and Column modes then narrow it to the
                    // clicked row or column, while Whole keeps the full body.
                    var hitableRow = Source.ShowHeaders ? RowModelIndex + 1 : RowModelIndex;
                    var hitableCol = ColumnModelIndex;
                    var hitableRow2 = Source.ShowTotals ? RowModelIndex2 - 1 : RowModelIndex2;
                    var hitableCol2 = ColumnModelIndex2;

                    switch (SelectionMode)
                    {
                        case TableSelection.Move:
                            //just move
                            break;
                        case TableSelection.Row:
                            hitableRow = hitableRow2 = rowModelIndex;
                            break;
                        case TableSelection.Column:
                            hitableCol = hitableCol2 = colModelIndex;
                            break;
                    }

                    if (SelectionMode != TableSelection.Move)
                    {
                        // If any existing selection overlaps the hit area, no consumer is returned
                        // and the current selection is left as it is. Move mode skips this check.
                        for (int i = 0, count = view.SelectionCount; i < count; i++)
                        {
                            if (view.GetSelection(i).Overlaps(hitableRow, hitableCol, hitableRow2, hitableCol2))
                            {
                                return null;
                            }
                        }
                    }
                }

                layer = Viewport.SelectionLayer;
                selectionAdapter = new TableSelectionAdapter(spread, this);
            }

            return new TableSelectionConsumer(layer, selectionAdapter);
        }

        bool IConsumerProvider.ShouldStopEditing(BelnoRex spread, MouseButtonEventArgs e)
        {
            // Editing is stopped only when the formula-selection feature cannot take a range as
            // input.
            return spread.IsEditing && !spread.FormulaSelectionFeauture.InputableRange;
        }

        bool IConsumerProvider.IsConsummerAvailable(MouseButtonEventArgs e)
        {
            return true;
        }

        bool IConsumerProvider.IsAllowSelectionLayerHandleRightClick()
        {
            // Returns false, so this provider does not let the selection layer handle right
            // clicks.
            return false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var viewport = Viewport;

            // Uses this viewport's own layout models, unlike GetConsumer, which always uses the
            // cell layout.
            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
            LayoutModel colModel = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);

            int rowViewIndex = rowModel.GetViewIndex(RowModelIndex);
            int colViewIndex = colModel.GetViewIndex(ColumnModelIndex);
            int rowViewIndex2 = rowModel.GetViewIndex(RowModelIndex2);
            int colViewIndex2 = colModel.GetViewIndex(ColumnModelIndex2);

            // A negative view index, meaning the row or column is not in the layout, is passed as
            // size 0.
            CalculateParts(colViewIndex >= 0 ? colModel.GetSize(colViewIndex) : 0, rowViewIndex >= 0 ? rowModel.GetSize(rowViewIndex) : 0, colViewIndex2 >= 0 ? colModel.GetSize(colViewIndex2) : 0, rowViewIndex2 >= 0 ? rowModel.GetSize(rowViewIndex2) : 0);

            Size size = RenderSize;

            double renderHeight = size.Height;
            double renderWidth = size.Width;

            // The transparent fill exists only for hit testing; WPF hit-tests a transparent brush
            // but not a null one. The top and left move strips lie inside these selector
            // rectangles, so they need no rectangles of their own.
            if (_firstRowHeight > 0)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, renderWidth, _columnSelectorHeight));
            }
            if (_firstColumnWidth > 0)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, _rowSelectorWidth, renderHeight));
            }
            if (_lastRowHeight > 0)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, renderHeight - _moveBottomPart, renderWidth, _moveBottomPart));
            }
            if (_lastColumnWidth > 0)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(renderWidth - _moveRightPart, 0, _moveRightPart, renderHeight));
            }
        }

        /// <summary>
        /// Classifies the pointer using the strip sizes from the last OnRender, checking in
        /// priority order: move strips, then top-left corner (Whole), top strip (Column), left
        /// strip (Row), else None. For example, the point (0.5, 5) with a left move strip of 1
        /// gives Move when dragging is allowed, and Row otherwise.
        /// </summary>
        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            if (Source.Worksheet == null)
            {
                return;
            }
            var spread = Viewport.Spread;
            var p = e.GetPosition(this);
            double renderWidth = ActualWidth;
            double renderHeight = ActualHeight;
            bool containSelectedDrawing = false;
            containSelectedDrawing = spread.ActiveSheet.Drawing.ContainsSelectedDrawingObjects;
            // Move is offered only for the active table, when the spread is not processing, range
            // drag-drop is enabled and no drawing object is selected.
            if (Source.Active && !spread.IsProcessing && (spread._dragDropMode & DragDropMode.Range) != 0 && !containSelectedDrawing)
            {
                if ((p.Y <= _moveTopPart && _firstRowHeight > 0) || (p.Y >= renderHeight - _moveBottomPart && _lastRowHeight > 0) || (p.X <= _moveLeftPart && _firstColumnWidth > 0) || (p.X >= renderWidth - _moveRightPart && _lastColumnWidth > 0))
                {
                    e.Handled = true;
                    e.Cursor = SpreadCursors.GetCursor(SpreadCursorType.Move);
                    SelectionMode = TableSelection.Move;
                    return;
                }
            }

            if (p.Y <= _columnSelectorHeight && _firstRowHeight > 0)
            {
                if (p.X <= _rowSelectorWidth && _firstColumnWidth > 0)
                {
                    e.Handled = true;

                    e.Cursor = SpreadCursors.GetCursor(SpreadCursorType.TableSelectAll);
                    SelectionMode = TableSelection.Whole;
                    return;
                }
                else
                {
                    e.Handled = true;
                    e.Cursor = SpreadCursors.GetCursor(SpreadCursorType.SelectColumn);
                    SelectionMode = TableSelection.Column;
                    return;
                }
            }
            if (p.X <= _rowSelectorWidth && _firstColumnWidth > 0)
            {
                e.Handled = true;
                e.Cursor = SpreadCursors.GetCursor(SpreadCursorType.SelectRow);

                SelectionMode = TableSelection.Row;
                return;
            }

            SelectionMode = TableSelection.None;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // While a table is being modified the control is invisible to hit testing, so the
            // pointer reaches whatever lies beneath it.
            if (Viewport.Spread.ProcessingAction == ProcessingAction.ModifyTable)
            {
                return null;
            }

            return base.HitTestCore(hitTestParameters);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            HoverCellLayer hoverLayer = Viewport.HoverCellLayer;
            if (hoverLayer != null)
            {
                // Hover-cell painting is suspended while the pointer is over the table and
                // restored on leave. On leave the hover cell is recomputed at the pointer position
                // in viewport coordinates.
                hoverLayer.SuspendPaintHover = true;
                hoverLayer.ClearHoverCell();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            HoverCellLayer hoverLayer = Viewport.HoverCellLayer;
            if (hoverLayer != null)
            {
                hoverLayer.SuspendPaintHover = false;
                hoverLayer.UpdateHoverCell(e.GetPosition(Viewport), false);
            }
        }
    }

}
