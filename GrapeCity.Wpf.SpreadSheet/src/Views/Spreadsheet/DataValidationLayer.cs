/*
 * Draws data-validation markers over invalid cells in one spreadsheet viewport. Without a template
 * the markers are red circles or red or green corner triangles; with a template they are elements
 * loaded from it and bound to a DataValidationContext. Draw walks the sheet's InvalidCells list,
 * adds one child for each marker inside the viewport range, and records that entry's position in
 * _paintedIndexes, so Children[i] pairs with _paintedIndexes[i]. MeasureOverride rebuilds the
 * markers while _controlCreated is false, and it then sizes each child and ArrangeOverride places
 * it from that pairing. A separate active-cell indicator is appended to Children, tracked by
 * _activeIndicatorIndex, and driven by the edit-error and tooltip methods.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    // show a red round to indicate that the data is invalid
    sealed class DataValidationLayer : CellsLayer
    {
        // Margin from the bounds of the cell when drawing the triangle
        private const int EXCEL_EXTEND_WIDTH_DV = 6;
        /// <summary>
        /// Extra vertical margin around the cell; GetExtends uses it only for the red circle style.
        /// </summary>
        private const int EXCEL_EXTEND_HEIGHT_DV = 3;
        /// <summary>
        /// Upper bound, in pixels, on a triangle's side; smaller cells shrink the triangle to one
        /// less than their smaller dimension.
        /// </summary>
        private const int TRIANGLE_SIDE_WIDTH = 6;

        public DataValidationLayer(Viewport viewport)
            : base(viewport)
        {
            // Created here so Clear, Draw and the layout passes can use the list without null
            // checks.
            this._paintedIndexes = new List<int>();
        }

        /// <summary>
        /// Positions in InvalidCells of the markers drawn so far, kept in the same order as the
        /// children that were added for them.
        /// </summary>
        List<int> _paintedIndexes = null;
        /// <summary>
        /// Position in Children of the active-cell indicator, or -1 when none is shown; the next
        /// two fields hold the model cell it was built for.
        /// </summary>
        private int _activeIndicatorIndex = -1;
        private int _activeIndicatorRow = -1;
        private int _activeIndicatorColumn = -1;
        /// <summary>
        /// Set once MeasureOverride has rebuilt the markers; while it is set Draw returns at once,
        /// and Clear resets it.
        /// </summary>
        private bool _controlCreated = false;
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            // Markers already built for this layout are not built again; Clear must run first for
            // a new set to be drawn.
            if (_controlCreated) return;
            var paintedIndexes = _paintedIndexes;
            var viewport = Viewport;
            var spread = viewport.Spread;
            var worksheet = viewport.Worksheet;
            spread.GetActivePane(worksheet, out int paneRow, out int paneColumn);
            // True when this viewport is the sheet's active pane; templated markers for
            // direct-editing errors are shown only there.
            bool currentPane = viewport.PaneRow == paneRow && viewport.PaneColumn == paneColumn;
            // With frozen panes and no template, the range grows by one row or column toward the
            // split. For example, with SplitRow 3, a frozen pane covering rows 0..2 also scans row
            // 3, and a pane starting at row 3 also scans row 2.
            if (worksheet.View.FreezePanes && spread.DataValidationTemplate == null)
            {
                var splitRow = worksheet.View.SplitRow;
                if (splitRow > 0)
                {
                    if (row2 < splitRow) row2++;
                    else if (row >= splitRow) row--;
                }

                var splitColumn = worksheet.View.SplitColumn;
                if (splitColumn > 0)
                {
                    if (column2 < splitColumn) column2++;
                    else if (column >= splitColumn) column--;
                }
            }
            // UI data carries the invalid-cell list and the matching contexts; without it there is
            // nothing to draw.
            var data = WorksheetUIData.Get(spread, worksheet);
            if (data == null) return;

            var excludedCells = data.InvalidCells;
            if (excludedCells != null)
            {
                var exceptMergedCell = default(Reference);
                bool isMergeCell = false;
                var layoutManager = worksheet.LayoutManager;
                var type = viewport.ViewportType;
                var template = spread.DataValidationTemplate;
                var dataValidationStyle = spread.DataValidationStyle;
                for (int i = 0; i < excludedCells.Length; i++)
                {
                    // A negative row means the row is hidden, and the real index is its bitwise
                    // complement; for example, -3 becomes 2 and -1 becomes 0. Columns use the same
                    // encoding.
                    var rowIndex = excludedCells[i].Row;
                    bool rowIsHide = rowIndex < 0;
                    if (rowIsHide) rowIndex = ~rowIndex;

                    var columnIndex = excludedCells[i].Column;
                    bool columnIsHide = columnIndex < 0;
                    if (columnIsHide) columnIndex = ~columnIndex;

                    // The merged-range lookup lets a marker be drawn when its merged area reaches
                    // into the range even though the cell itself lies outside it.
                    isMergeCell = viewport.TryGetMergedCell(rowIndex, columnIndex, false, ref exceptMergedCell);
                    if (row <= rowIndex && rowIndex <= row2 &&
                        column <= columnIndex && columnIndex <= column2 ||
                        (isMergeCell && exceptMergedCell.IsIntersected(row, column, row2, column2)))
                    {
                        //draw default redround
                        if (template == null)
                        {
                            Shape shape;
                            // Only the two triangle styles produce polygons; any other style falls
                            // to the default and produces a circle outline.
                            switch (dataValidationStyle)
                            {
                                case DataValidationStyle.RedTriangle:
                                    shape = new Polygon() { Fill = Brushes.Red };
                                    break;
                                case DataValidationStyle.GreenTriangle:
                                    shape = new Polygon() { Fill = Brushes.Green };
                                    break;
                                default:
                                    shape = new Ellipse()
                                    {
                                        StrokeThickness = 2,
                                        Stroke = Brushes.Red,
                                    };
                                    // The ellipse path records its index itself and skips the
                                    // shared code below, so it never gets the aliased edge mode.
                                    Children.Add(shape);
                                    paintedIndexes.Add(i);
                                    continue;
                            }
                            // Aliased edge mode turns off anti-aliasing, which keeps the edges of
                            // these few-pixel triangles crisp.
                            RenderOptions.SetEdgeMode(shape, EdgeMode.Aliased);
                            Children.Add(shape);
                        }
                        else
                        {
                            // DataValidationContexts is indexed in step with InvalidCells, so
                            // entry i describes the same cell as excludedCells[i].
                            var ctx = data.DataValidationContexts[i];
                            // Nothing is added here, so no index is recorded and the pairing of
                            // Children and _paintedIndexes stays intact.
                            if (ctx == null || ctx.IsDirectEditingException && !currentPane)
                                continue;
                            // A hidden row or column still counts as shown when the cell's merged
                            // range spans the drawn rows or columns.
                            if (isMergeCell && (rowIsHide || columnIsHide))
                            {
                                if (rowIsHide && exceptMergedCell.Row <= row2 && exceptMergedCell.Row2 >= row) rowIsHide = false;
                                if (columnIsHide && exceptMergedCell.Column <= column2 && exceptMergedCell.Column2 >= column) columnIsHide = false;
                            }

                            // Every marker gets a fresh instance of the template's content;
                            // content that is not a FrameworkElement is skipped.
                            FrameworkElement visual = template.LoadContent() as FrameworkElement;
                            if (visual == null) continue;

                            // Because && binds tighter than ||, the context is bound whenever the
                            // column is visible, or when a hidden row is the selected new row
                            // carrying a direct-editing error. Binding is deferred to ContextIdle,
                            // so it happens after the pending layout work.
                            if (rowIsHide && Spread.IsNewRowSelected && ctx.IsDirectEditingException || !columnIsHide)
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    visual.DataContext = ctx;
                                }), DispatcherPriority.ContextIdle);
                            else
                                visual.DataContext = null;
                            Children.Add(visual);
                        }
                        // Triangles and templated visuals record their index here, right after
                        // their child was added.
                        paintedIndexes.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the polygon with a right triangle whose square corner is at the top-right of a
        /// size-by-size box. The 0.5 offsets start the points half a pixel in.
        /// </summary>
        private void GenerateRedTriangle(Polygon polygon, double size)
        {
            var points = polygon.Points;
            points.Clear();
            points.Add(new Point(0.5, 0.5));
            points.Add(new Point(size, 0.5));
            points.Add(new Point(size, size));
        }

        /// <summary>
        /// The same triangle mirrored, with its square corner at the top-left of the box.
        /// </summary>
        private void GenerateGreenTriangle(Polygon polygon, double size)
        {
            var points = polygon.Points;
            points.Clear();
            points.Add(new Point(0.5, 0.5));
            points.Add(new Point(size, 0.5));
            points.Add(new Point(0.5, size));
        }

        /// <summary>
        /// No per-cell drawing happens, and the method returns false for every cell; all markers
        /// come from Draw over the invalid-cell list.
        /// </summary>
        protected override bool DrawCell(RowControlPresenter rowContentPresenter, int rowIndex, int columnIndex, PaintingContext paintingContext)
        {
            return false;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            //get the indexes of the invalidate cells from UI data
            Viewport v = Viewport;
            var spread = v.Spread;
            var worksheet = v.Worksheet;
            WorksheetUIData data = WorksheetUIData.Get(spread, worksheet);
            // Without UI data, no markers are measured and the full constraint is returned.
            if (data == null) return constraint;

            // A template forces the style to -1, which matches neither triangle case below, so
            // templated children only get Measure.
            var dataValidationStyle = spread.DataValidationTemplate == null ? spread.DataValidationStyle : (DataValidationStyle)(-1);
            var children = Children;
            var excludedCells = data.InvalidCells;
            // Markers are rebuilt only when invalid cells exist and none have been built since the
            // last Clear. The build covers the viewport's whole current range, with no size limit.
            if (excludedCells != null && !_controlCreated)
            {
                var paintingContext = new PaintingContext(v);
                UIElement selected = null;
                // The old indicator is noted before Children.Clear so that it can be rebuilt after
                // the markers are drawn again.
                if (_activeIndicatorIndex >= 0) selected = Children[_activeIndicatorIndex];
                this._paintedIndexes.Clear();
                Children.Clear();
                _activeIndicatorIndex = -1;
                _activeIndicatorRow = -1;
                _activeIndicatorColumn = -1;
                Draw(paintingContext, v.Row, v.Column, v.Row2, v.Column2, new Size(double.MaxValue, double.MaxValue));
                // ShowActiveIndicator appends the indicator after the new markers, so marker
                // positions still start at 0.
                if (selected != null)
                {
                    worksheet.View.GetActiveCell(out int activeRow, out int activeColumn);
                    ShowActiveIndicator();
                }
                _controlCreated = true;
            }
            else if (excludedCells == null)
            {
                // With no invalid cells, no indexes are kept, so the loop below measures nothing.
                _paintedIndexes.Clear();
            }

            GetExtends(spread, out int top, out int left, out int bottom, out int right);
            var row = v.Row;
            var column = v.Column;
            var rows = v.DisplayRowLayoutItems;
            var rowCount = rows.Length;
            var cols = v.DisplayColumnLayoutItems;
            var colCount = cols.Length;
            var exceptMergedCell = default(Reference);
            int newRowIndex = -1;
            // When the sheet is bound to data that allows adding rows, the new row sits at 0 or at
            // RowCount. Its marker is never treated as hidden.
            if (worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew)
            {
                newRowIndex = worksheet.DataManager.NewRowPosition == NewRowPosition.Top ? 0 : worksheet.RowCount;
            }
            // i walks Children and _paintedIndexes together; index points back into InvalidCells.
            for (int i = 0, s = _paintedIndexes.Count; i < s; i++)
            {
                var index = _paintedIndexes[i];

                var rowIndex = excludedCells[index].Row;
                bool rowIsHide = rowIndex < 0;
                if (rowIsHide) rowIndex = ~rowIndex;
                if (rowIndex == newRowIndex) rowIsHide = false;

                var columnIndex = excludedCells[index].Column;
                bool columnIsHide = columnIndex < 0;
                if (columnIsHide) columnIndex = ~columnIndex;

                double width, height;
                // A merged cell is measured over its whole span. Otherwise a hidden row or column
                // gives 0, and a visible one uses the displayed layout item when it is on screen
                // or the layout model's size when it is not.
                if (v.TryGetMergedCell(rowIndex, columnIndex, false, ref exceptMergedCell))
                {
                    height = v.GetVector(exceptMergedCell.Row, exceptMergedCell.Row2, false, row, 0, out _);
                    width = v.GetVector(exceptMergedCell.Column, exceptMergedCell.Column2, true, column, 0, out _);
                }
                else
                {
                    if (rowIsHide) height = 0;
                    else
                    {
                        var rowViewIndex = rowIndex - row;
                        height = rowViewIndex >= 0 && rowViewIndex < rowCount ? rows[rowViewIndex].Size : spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetSize(rowIndex);
                    }

                    if (columnIsHide) width = 0;
                    else
                    {
                        var columnViewIndex = columnIndex - column;
                        width = columnViewIndex >= 0 && columnViewIndex < colCount ? cols[columnViewIndex].Size : spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetSize(columnIndex);
                    }

                }
                double length;
                switch (dataValidationStyle)
                {
                    case DataValidationStyle.RedTriangle:
                        // For example, a 64-by-20 cell gives min(19, 6) = 6, and a 64-by-4 cell
                        // gives 3.
                        length = Math.Min((Math.Min(width, height) - 1), TRIANGLE_SIDE_WIDTH);
                        this.GenerateRedTriangle((Polygon)children[i], length);
                        break;
                    case DataValidationStyle.GreenTriangle:
                        length = Math.Min((Math.Min(width, height) - 1), TRIANGLE_SIDE_WIDTH);
                        this.GenerateGreenTriangle((Polygon)children[i], length);
                        break;
                }
                children[i].Measure(new Size(width, height));

            }
            return constraint;
        }

        /// <summary>
        /// Places each marker relative to its cell's layout, then places the active indicator over
        /// the active cell.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Viewport v = Viewport;
            var spread = v.Spread;
            var worksheet = v.Worksheet;
            var columnModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var rowModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            WorksheetUIData data = WorksheetUIData.Get(spread, worksheet);
            // Without UI data the markers are left unarranged.
            if (data == null) return arrangeSize;

            var dataValidationStyle = spread.DataValidationTemplate == null ? spread.DataValidationStyle : (DataValidationStyle)(-1);
            GetExtends(spread, out int top, out int left, out int bottom, out int right);
            var children = Children;
            var excludedCells = data.InvalidCells;
            var paintedIndexes = this._paintedIndexes;
            int newRowIndex = -1;
            if (worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew)
            {
                newRowIndex = worksheet.DataManager.NewRowPosition == NewRowPosition.Top ? 0 : worksheet.RowCount;
            }
            var row = v.Row;
            var column = v.Column;
            for (int i = 0, s = paintedIndexes.Count; i < s; i++)
            {
                var index = paintedIndexes[i];

                var rowIndex = excludedCells[index].Row;
                bool rowIsHide = rowIndex < 0;
                if (rowIsHide) rowIndex = ~rowIndex;
                if (rowIndex == newRowIndex) rowIsHide = false;

                var columnIndex = excludedCells[index].Column;
                bool columnIsHide = columnIndex < 0;
                if (columnIsHide) columnIndex = ~columnIndex;

                // Gets the cell's position and size within the viewport; the size may be replaced
                // below for merged or hidden cells.
                v.GetCellLayout(rowIndex, columnIndex, out double x, out double y, out double cWidth, out double cHeight, false, false);

                // With a template, the visual covers exactly the cell's own layout; without one,
                // merged spans and hidden zero sizes apply as in MeasureOverride.
                if (spread.DataValidationTemplate == null)
                {
                    var exceptMergedCell = Reference.Empty;
                    if (v.TryGetMergedCell(rowIndex, columnIndex, false, ref exceptMergedCell))
                    {
                        cHeight = v.GetVector(exceptMergedCell.Row, exceptMergedCell.Row2, false, row, 0, out _);
                        cWidth = v.GetVector(exceptMergedCell.Column, exceptMergedCell.Column2, true, column, 0, out _);

                    }
                    else
                    {
                        if (rowIsHide) cHeight = 0;
                        if (columnIsHide) cWidth = 0;
                    }
                }
                double length;
                switch (dataValidationStyle)
                {
                    case DataValidationStyle.RedTriangle:
                        length = Math.Min(Math.Min(cWidth, cHeight) - 1, TRIANGLE_SIDE_WIDTH);
                        // The minimum goes negative when a side is 0, for example min(-1, 6) = -1,
                        // so it is clamped before the Rect is built.
                        if (length < 0) length = 0;//defend against reporting errors
                        // The red triangle sits in the top-right corner, one pixel in from the
                        // right edge.
                        children[i].Arrange(new Rect(x + cWidth - (length + 1), y, length, length));
                        break;
                    case DataValidationStyle.GreenTriangle:
                        length = Math.Min(Math.Min(cWidth, cHeight) - 1, TRIANGLE_SIDE_WIDTH);
                        if (length < 0) length = 0;
                        // The green triangle sits at the cell's top-left corner.
                        children[i].Arrange(new Rect(x, y, length, length));
                        break;
                    default:
                        // Circles and templated visuals get the cell rectangle grown by the
                        // extents. For a circle on a cell at (100, 40) sized 64 by 20, that gives
                        // Rect(93, 36, 76, 26).
                        children[i].Arrange(new Rect(x - left, y - top, cWidth + left + right, cHeight + top + bottom));
                        break;
                }

            }
            if (_activeIndicatorIndex >= 0)
            {
                var activeIndicatorCell = children[_activeIndicatorIndex] as FrameworkElement;
                worksheet.View.GetActiveCell(out int activeRow, out int activeColumn);
                // For a merged cell, the indicator anchors to the merged range's top-left cell.
                if (worksheet.LayoutManager.FindMergedCell(activeRow, activeColumn, out Reference cell))
                {
                    activeRow = cell.Row;
                    activeColumn = cell.Column;
                }
                GetDisplayIndexes(activeRow, activeColumn, out int viewActiveRow, out int viewActiveColumn, out bool isStayAtLeft);
                v.GetCellLayout(viewActiveRow, viewActiveColumn, out double x, out double y, out double wh, out double ht, false, false);
                // When GetDisplayIndexes reports stay-at-left, the indicator is shifted one cell
                // width to the left of the chosen cell.
                activeIndicatorCell.Arrange(new Rect(isStayAtLeft ? x - wh : x, y, wh, ht));
            }
            return arrangeSize;
        }

        /// <summary>
        /// Puts the active indicator's context into or out of the edit-error state and updates the
        /// spread's edit-error fields. It returns true only when an edit error message existed and
        /// the error is being removed (state false, removeEditing true).
        /// </summary>
        internal bool UpdateEditError(bool state, bool removeEditing)
        {
            if (state && _activeIndicatorIndex < 0)
            {
                // A new indicator is created only for the error state; clearing works only on one
                // that already exists.
                ShowActiveIndicator();
            }
            var result = false;
            DataValidationContext ctx = null;
            if (_activeIndicatorIndex >= 0)
            {
                ctx = ((FrameworkElement)Children[_activeIndicatorIndex]).DataContext as DataValidationContext;
                if (ctx != null)
                {
                    if (state)
                        ctx.EditingErrorException = Viewport.Spread.editErrorException;
                    else if (removeEditing)
                        ctx.RestoreInvalidState();

                    // When the value is unchanged, it is flipped and restored, so the setter still
                    // sees two real changes and any change handling it performs runs again.
                    if (ctx.IsEditError != state)
                        ctx.IsEditError = state;
                    else
                    {
                        bool origState = ctx.IsEditError;
                        ctx.IsEditError = !origState;
                        ctx.IsEditError = origState;
                    }
                }
            }

            // This check must run before the message is cleared below, or it could never be true.
            if (removeEditing && !string.IsNullOrEmpty(Viewport.Spread.editErrorException) && !state)
            {
                result = true;
            }
            this.Viewport.Spread.isEditingError = state;
            if (!state)
                this.Viewport.Spread.editErrorException = null;
            return result;
        }

        internal override void Refresh()
        {
            // The markers are dropped and _controlCreated is reset, so the next measure pass
            // rebuilds them from current data.
            Clear();
            InvalidateMeasure();
        }

        /// <summary>
        /// Resets every piece of shared state, including the indicator index; the indicator element
        /// itself goes away with Children.Clear.
        /// </summary>
        internal void Clear()
        {
            _activeIndicatorIndex = -1;
            Children.Clear();
            _paintedIndexes.Clear();
            _controlCreated = false;
        }

        /// <summary>
        /// Range clears are ignored; markers are only removed as a whole through Clear().
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2)
        {

        }

        /// <summary>
        /// After a scroll the markers are rebuilt for the new visible rows or columns, and the
        /// other axis keeps the viewport's current range.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0.0)
        {
            Clear();
            var v = Viewport;
            if (isHorizontal) Draw(context, v.Row, newIndex, v.Row2, newIndex2, new Size(double.MaxValue, double.MaxValue));
            else Draw(context, newIndex, v.Column, newIndex2, v.Column2, new Size(double.MaxValue, double.MaxValue));
            InvalidateMeasure();
        }

        /// <summary>
        /// Extents that Arrange adds to a marker's cell rectangle. A template gets 0 on all sides;
        /// RedCircle gets left 7, right 5, top 4 and bottom 2; other styles get 0 left and top and
        /// 1 right and bottom.
        /// </summary>
        private void GetExtends(BelnoRex spread, out int top, out int left, out int bottom, out int right)
        {
            var template = spread.DataValidationTemplate;
            if (template != null)
            {
                left = right = top = bottom = 0;//fill whole cell
                return;
            }
            var style = spread.DataValidationStyle;
            switch (style)
            {
                case DataValidationStyle.RedCircle:
                    left = EXCEL_EXTEND_WIDTH_DV + 1;
                    right = EXCEL_EXTEND_WIDTH_DV- 1;
                    top = EXCEL_EXTEND_HEIGHT_DV +1;
                    bottom = EXCEL_EXTEND_HEIGHT_DV - 1;
                    break;
                default:
                    left = top = 0;
                    right = bottom = 1;
                    break;
            }
        }

        /// <summary>
        /// Builds the indicator for the sheet's active cell. If one already exists for that same
        /// cell, it is kept.
        /// </summary>
        internal void ShowActiveIndicator()
        {
            Spread.ActiveSheet.View.GetActiveCell(out int activeRow, out int activeColumn);
            if (_activeIndicatorIndex >= 0)
            { 
                if (activeRow == _activeIndicatorRow && activeColumn == _activeIndicatorColumn)
                {
                    return;
                }
                Children.RemoveAt(_activeIndicatorIndex);
                _activeIndicatorIndex = -1;
                _activeIndicatorRow = -1;
                _activeIndicatorColumn = -1;
            }
            // Each call loads a new copy of the template's content.
            var visual = Spread.DataValidationTemplate.LoadContent() as FrameworkElement;
            if (visual != null)
            {
                var uIData = WorksheetUIData.Get(Spread, Spread.ActiveSheet, false);
                var dataValidation = Spread.ActiveSheet.DataValidations[activeRow, activeColumn];
                DataValidationContext context = null;
                // A pending edit error message takes priority over the cell's validation rule;
                // with neither, no indicator is added.
                if (!string.IsNullOrEmpty(Spread.editErrorException))
                {
                    context = new DataValidationContext(Spread.ActiveSheet, activeRow, activeColumn, Spread.editErrorException);
                }
                else if (dataValidation != null)
                {
                    context = new DataValidationContext(Spread.ActiveSheet, activeRow, activeColumn, dataValidation, uIData != null && Viewport.Spread.isEditingError, false, true);
                }
                else
                {
                    return;
                }
                // Children.Add returns the new child's position, which is kept for later lookup
                // and removal.
                _activeIndicatorIndex = Children.Add(visual);
                _activeIndicatorRow = activeRow;
                _activeIndicatorColumn = activeColumn;
                Dispatcher.BeginInvoke(new Action(() => visual.DataContext = context), DispatcherPriority.ContextIdle);
            }
        }

        private void GetDisplayIndexes(int modelActiveRow, int modelActiveColumn, out int viewActiveRow, out int viewActiveColumn, out bool isStayAtLeft)
        {
            isStayAtLeft = false;
            var rowLayoutModel = Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var colLayoutModel = Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            viewActiveRow = rowLayoutModel.GetViewIndex(modelActiveRow);
            viewActiveColumn = colLayoutModel.GetViewIndex(modelActiveColumn);
            if (viewActiveColumn < 0 || viewActiveRow < 0 || viewActiveRow < Viewport.Row || viewActiveColumn < Viewport.Column)
            {
                Worksheet.LayoutManager.FindMergedCell(modelActiveRow, modelActiveColumn, out Reference exceptMergedCell);
                var viewIndex = viewActiveRow;
                var columnIndex = viewActiveColumn;
                // A negative view index is complemented to get a view position, as with the
                // hidden-cell encoding.
                if (viewIndex < 0)
                {
                    viewIndex = ~viewIndex;
                    viewActiveRow = viewIndex;
                }
                else if (viewActiveRow < Viewport.Row && rowLayoutModel.GetModelIndex(Viewport.Row) <= exceptMergedCell.Row2)
                    viewActiveRow = Viewport.Row;

                if (columnIndex < 0)
                {
                    columnIndex = ~columnIndex;
                    var modelIndex = colLayoutModel.GetModelIndex(columnIndex);
                    // If the column at that position belongs to the same merged range, it is used;
                    // otherwise the column before it is used. At column 0 there is none before, so
                    // isStayAtLeft tells Arrange to shift the indicator left.
                    if (exceptMergedCell.Column <= modelIndex && modelIndex <= exceptMergedCell.Column2)
                        viewActiveColumn = columnIndex;
                    else
                    {
                        isStayAtLeft = columnIndex == 0;
                        viewActiveColumn = Math.Max(columnIndex - 1, 0);
                    }
                }
                else if (viewActiveColumn < Viewport.Column && colLayoutModel.GetModelIndex(Viewport.Column) <= exceptMergedCell.Column2)
                    viewActiveColumn = Viewport.Column;
            }
        }

        /// <summary>
        /// Removes the indicator element and resets its tracking fields. Unless keepEditState is
        /// set, it also clears the spread's editing-error flag.
        /// </summary>
        internal void HideActiveIndicator(bool keepEditState = false)
        {
            if (_activeIndicatorIndex >= 0)
            {
                Children.RemoveAt(_activeIndicatorIndex);
            }
            _activeIndicatorIndex = -1;
            _activeIndicatorRow = -1;
            _activeIndicatorColumn = -1;

            if(!keepEditState)
                Viewport.Spread.isEditingError = false;
        }

        /// <summary>
        /// Hides the indicator's tooltip by clearing IsFocused on its context; nothing happens when
        /// no indicator or context exists.
        /// </summary>
        internal void HideToolTip()
        {
            if (_activeIndicatorIndex >= 0)
            {
                var element = Children[_activeIndicatorIndex] as FrameworkElement;
                if (element != null)
                {
                    var context = element.DataContext as DataValidationContext;
                    if (context != null)
                    {
                        context.IsFocused = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the tooltip again by setting IsFocused on the indicator's context.
        /// </summary>
        internal void ReShowTooltip()
        {
            if (_activeIndicatorIndex >= 0)
            {
                var element = Children[_activeIndicatorIndex] as FrameworkElement;
                if (element != null)
                {
                    var context = element.DataContext as DataValidationContext;
                    if (context != null)
                    {
                        context.IsFocused = true;
                    }
                }
            }
        }
    }
}
