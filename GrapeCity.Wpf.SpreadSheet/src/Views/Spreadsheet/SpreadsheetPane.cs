/*
 * Builds and runs one pane of a WPF spreadsheet grid. The constructor creates a cell Viewport and,
 * depending on the pane's position, header viewports, a sheet corner and outline controls.
 * MeasureOverride and ArrangeOverride stack outlines, headers and the viewport using one
 * LayoutInfo from PrepareLayout. Mouse input goes to an InteractionConsumer chosen in OnMouseDown:
 * UpdateConsumerInfo maps pointer positions to view rows and columns, OnMouseMove decides on
 * auto-scrolling, and OnMouseUp or CancelProcessingConsumer ends the gesture. Scrolling, edit
 * completion and the data validation tooltip work with sibling panes through the owning BelnoRex
 * control, which supplies layout models, panes and the active sheet.
 */
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
    using System.Windows.Shapes;
    using T = global::GrapeCity.Spreadsheet;
    using UI = global::GrapeCity.Wpf.SpreadSheet.UI;
    using CellTypes = global::GrapeCity.Wpf.SpreadSheet.CellType;

    /// <summary>
    /// One pane of the grid. It owns a Viewport and, depending on its PaneType, optional header
    /// viewports, a sheet corner and outline controls, and it adds all of them to its own Children.
    /// Members inherited from Controls.Pane, such as PaneType, PaneRow, PaneColumn and Spread,
    /// locate the pane inside the grid that the BelnoRex control keeps.
    /// </summary>
    internal class SpreadsheetPane : Controls.Pane
    {
        const int LEVEL_COLUMN_WIDTH = 19;
        /// <summary>
        /// Sentinel that UpdateConsumerInfo stores as ConsumerInfo.CurrentRow when the pointer is
        /// over the add-new row of a data-bound sheet. StartInteractionConsumer compares against it
        /// to decide whether a right click falls inside the new-row selection.
        /// </summary>
        const int NEW_ROW_INDEX = int.MaxValue - 1;

        /// <summary>
        /// Created only for a TopLeft pane when both headers are shown; in print view it is also
        /// left out when the page setup is in draft mode. Otherwise it stays null, and most code
        /// reaches it through the null-conditional operator.
        /// </summary>
        internal Controls.SheetCorner _sheetCorner;
        /// <summary>
        /// Assigned only in the constructor, and only for TopLeft, Top and TopRight panes whose
        /// column header sheet passes IsDisplayColumnHeader. Many layout and border decisions test
        /// it for null to tell whether the pane has a column header.
        /// </summary>
        internal ColumnHeaderViewport _columnHeader;
        /// <summary>
        /// Assigned only in the constructor, and only for TopLeft, Left and BottomLeft panes whose
        /// row header sheet passes IsDisplayRowHeader.
        /// </summary>
        internal RowHeaderViewport _rowHeader;
        /// <summary>
        /// The cell area. The constructor always creates it, so the other members use it without
        /// null checks.
        /// </summary>
        internal Viewport Viewport;
        /// <summary>
        /// The top outline sits over the columns and the left outline beside the rows.
        /// UpdateTopOutline and UpdateLeftOutline create and remove them as outline availability
        /// changes, so either one can become null between layout passes.
        /// </summary>
        private Controls.Outline _topOutline;
        private Controls.Outline _leftOutline;
        /// <summary>
        /// Separator lines drawn across the outline bands to continue the viewport's border in
        /// frozen layouts. MeasureOutlineFrozenLines creates them lazily, and each is removed
        /// together with its outline.
        /// </summary>
        private Line _topOutlineVerticalLine;
        private Line _leftOutlineHorizontalLine;
        /// <summary>
        /// Set together by StartInteractionConsumer and cleared together by
        /// FinishInteractionConsumer and CancelProcessingConsumer. A non-null consumer means a
        /// mouse gesture is in progress; IsPreventCancellingAction, OnQueryCursor and OnMouseMove
        /// all read this state.
        /// </summary>
        private InteractionConsumer _interactionConsumer;
        private ConsumerInfo _consumerInfo;
        /// <summary>
        /// Taken once from the control at construction and returned by OnQueryCursor whenever no
        /// running consumer supplies its own cursor.
        /// </summary>
        private Cursor _excelSelectionCursor;

        /// <summary>
        /// Builds the pane's children in a fixed order. The viewport is added first, and in a WPF
        /// panel later children render above earlier ones, so headers, outlines and the corner draw
        /// over it. Header layers are set up only after the headers exist, because the column
        /// header's table header layer is attached to the viewport's table layer.
        /// </summary>
        public SpreadsheetPane(
            Controls.PaneType type, int paneRow, int paneColumn, BelnoRex spread)
            : base(type, spread)
        {
            _excelSelectionCursor = spread.GetDefaultCursor();

            T.Worksheet worksheet = spread.WorkbookInternal.ActiveSheet;
            T.LayoutManager layoutManager = worksheet.LayoutManager;
            SpreadsheetViewEngine viewEngine = (SpreadsheetViewEngine)spread.ViewEngine;
            this.PaneRow = paneRow;
            this.PaneColumn = paneColumn;

            // The view engine installs the viewport's rendering layers before any header viewport
            // is created.
            var viewport = new Viewport(spread, this, worksheet);
            viewEngine.SetupViewportLayers(viewport);
            var background = spread.LayoutData.Background;
            if (background != null)
            {
                // A SolidColorBrush or an already frozen brush is assigned as it is. Any other
                // brush is cloned, so this viewport gets its own modifiable copy instead of
                // sharing the instance held by the layout data.
                if (background is SolidColorBrush || background.IsFrozen)
                    viewport.Background = background;
                else
                    viewport.Background = background.Clone();
            }

            this.Viewport = viewport;
            this.Children.Add(viewport);

            // The pane's position decides which headers it gets. TopLeft gets both, Top and
            // TopRight only a column header, Left and BottomLeft only a row header. Any other pane
            // type falls through the switch and gets neither.
            switch (type)
            {
                case Controls.PaneType.TopLeft:
                    {
                        var columnHeaderWorksheet = worksheet.ColumnHeader;
                        bool displayColumnHeader = IsDisplayColumnHeader(columnHeaderWorksheet);
                        if (displayColumnHeader)
                            this.Children.Add(this._columnHeader = new ColumnHeaderViewport(spread, this, worksheet));

                        var rowHeaderWorksheet = worksheet.RowHeader;
                        bool displayRowHeader = IsDisplayRowHeader(rowHeaderWorksheet);
                        if (displayRowHeader)
                            this.Children.Add(this._rowHeader = new RowHeaderViewport(spread, this, worksheet));

                        if (displayColumnHeader && displayRowHeader)
                        {
                            // In print view the corner is skipped when PageSetup.Draft is true. In
                            // every other view mode it is added whenever both headers are shown.
                            if (spread.ViewMode != ViewMode.Print || worksheet.PageSetup.Draft == false)
                                this.Children.Add(this._sheetCorner = new Controls.SheetCorner(spread));
                        }
                        break;
                    }

                case Controls.PaneType.Top:
                case Controls.PaneType.TopRight:
                    {
                        var columnHeaderWorksheet = worksheet.ColumnHeader;
                        bool displayColumnHeader = IsDisplayColumnHeader(columnHeaderWorksheet);
                        if (displayColumnHeader)
                            this.Children.Add(this._columnHeader = new ColumnHeaderViewport(spread, this, worksheet));
                        break;
                    }

                case Controls.PaneType.Left:
                case Controls.PaneType.BottomLeft:
                    {
                        var rowHeaderWorksheet = worksheet.RowHeader;
                        bool displayRowHeader = IsDisplayRowHeader(rowHeaderWorksheet);
                        if (displayRowHeader)
                            this.Children.Add(this._rowHeader = new RowHeaderViewport(spread, this, worksheet));
                        break;
                    }
            }

            // Outline controls are created after the headers, because each Controls.Outline is
            // told whether the neighbouring header exists: the row header for the top outline, the
            // column header for the left one.
            this.UpdateOutlineControls(worksheet);

            if (this._columnHeader != null)
            {
                viewEngine.SetupHeaderViewportLayer(this._columnHeader);
                // When the viewport has a TableLayer, the column header's TableHeaderLayer is
                // attached to it; viewports without a table layer skip this through the
                // null-conditional operator.
                viewport.GetLayer<TableLayer>()?.AttachHeaderLayer(_columnHeader.GetLayer<TableHeaderLayer>());
            }

            if (this._rowHeader != null)
            {
                viewEngine.SetupHeaderViewportLayer(this._rowHeader);
            }

            switch (this.PaneType)
            {
                case Controls.PaneType.TopLeft:
                case Controls.PaneType.Left:
                case Controls.PaneType.BottomLeft:
                    Spread.ActiveSheet.LayoutManager.GetHorizontalPaneCount();
                    break;

                case Controls.PaneType.Bottom:
                    break;

                case Controls.PaneType.BottomRight:
                    break;
            }
            // In print view the pane lets its children draw outside its bounds.
            if (spread.ViewMode == ViewMode.Print)
            {
                ClipToBounds = false;
            }
        }

        /// <summary>
        /// Returns true only when the owning workbook view shows headings, the column header sheet
        /// is visible, it has at least one row, and its row axis visibility does not report rows 0
        /// through RowCount - 1 as filled. Because of short-circuit evaluation, RowCount &gt; 0 is
        /// checked first, so IsFilled is never called with an end index of -1.
        /// </summary>
        internal static bool IsDisplayColumnHeader(T.SubWorksheet columnHeaderWorksheet)
        {
            return ((T.Worksheet)columnHeaderWorksheet).Owner.View.DisplayHeadings &&
                   columnHeaderWorksheet.Visible &&
                   columnHeaderWorksheet.RowCount > 0 &&
                   !((T.Worksheet)columnHeaderWorksheet).LayoutManager.GetRowAxisVisibility().IsFilled(0, columnHeaderWorksheet.RowCount - 1);
        }

        /// <summary>
        /// Mirror of IsDisplayColumnHeader for the row header sheet. It checks ColumnCount and the
        /// column axis visibility, and also never calls IsFilled with an end index of -1.
        /// </summary>
        internal static bool IsDisplayRowHeader(T.SubWorksheet rowHeaderWorksheet)
        {
            return ((T.Worksheet)rowHeaderWorksheet).Owner.View.DisplayHeadings &&
                   rowHeaderWorksheet.Visible &&
                   rowHeaderWorksheet.ColumnCount > 0 &&
                   !((T.Worksheet)rowHeaderWorksheet).LayoutManager.GetColumnAxisVisibility().IsFilled(0, rowHeaderWorksheet.ColumnCount - 1);
        }

        /// <summary>
        /// Compares this pane's PaneRow and PaneColumn with the active pane that the control
        /// reports for the viewport's worksheet. It is recomputed on each read, so it reflects pane
        /// activation done elsewhere.
        /// </summary>
        public bool IsActivePane
        {
            get
            {
                T.Worksheet worksheet = this.Viewport.Worksheet;
                int paneRow, paneColumn;
                this.Spread.GetActivePane(worksheet, out paneRow, out paneColumn);
                return paneRow == this.PaneRow && paneColumn == this.PaneColumn;
            }
        }

        /// <summary>
        /// Adds the column outline control when the layout manager reports an outline for
        /// IsOutlineAvailable(false) and none exists yet. When no outline is available, the control
        /// is removed together with its vertical separator line, so the line never outlives its
        /// outline. Repeated calls with an unchanged state do nothing.
        /// </summary>
        void UpdateTopOutline(T.Worksheet worksheet)
        {
            T.LayoutManager layoutManager = worksheet.LayoutManager;
            if (layoutManager.IsOutlineAvailable(false))
            {
                if (this._topOutline == null)
                    this.Children.Add(this._topOutline = new Controls.Outline(layoutManager.ColumnOutline, true, this, this._rowHeader != null));
            }
            else
            {
                if (this._topOutline != null)
                {
                    this.Children.Remove(this._topOutline);
                    this._topOutline = null;

                    if (_topOutlineVerticalLine != null)
                    {
                        this.Children.Remove(this._topOutlineVerticalLine);
                        this._topOutlineVerticalLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateTopOutline for the row outline, using IsOutlineAvailable(true). The new
        /// outline is told whether a column header exists, and removing the outline also removes
        /// the horizontal separator line.
        /// </summary>
        void UpdateLeftOutline(T.Worksheet worksheet)
        {
            T.LayoutManager layoutManager = worksheet.LayoutManager;
            if (layoutManager.IsOutlineAvailable(true))
            {
                if (this._leftOutline == null)
                    this.Children.Add(this._leftOutline = new Controls.Outline(layoutManager.RowOutline, false, this, this._columnHeader != null));
            }
            else
            {
                if (this._leftOutline != null)
                {
                    this.Children.Remove(this._leftOutline);
                    this._leftOutline = null;

                    if (_leftOutlineHorizontalLine != null)
                    {
                        this.Children.Remove(this._leftOutlineHorizontalLine);
                        this._leftOutlineHorizontalLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every measure and from the pane size calculations. When the sheet view has
        /// DisplayOutline off, no outline control is created or removed here. Top outlines are only
        /// handled for TopLeft, Top and TopRight panes, and left outlines for TopLeft, Left and
        /// BottomLeft panes.
        /// </summary>
        private void UpdateOutlineControls(T.Worksheet worksheet)
        {
            if (worksheet.View.DisplayOutline)
            {
                switch (this.PaneType)
                {
                    case Controls.PaneType.None:
                    case Controls.PaneType.Right:
                        break;
                    case Controls.PaneType.TopLeft:
                        UpdateTopOutline(worksheet);
                        UpdateLeftOutline(worksheet);
                        break;
                    case Controls.PaneType.Top:
                    case Controls.PaneType.TopRight:
                        UpdateTopOutline(worksheet);
                        break;
                    case Controls.PaneType.Left:
                    case Controls.PaneType.BottomLeft:
                        UpdateLeftOutline(worksheet);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the rectangle of one area of this pane, with its origin translated into BelnoRex
        /// coordinates. Header and outline areas start at the element's own origin and reach to the
        /// pane's right or bottom edge. Column and Row take a model index, map it to a view index
        /// and measure it from the first column or row shown in this pane. A missing outline, an
        /// index with no view slot, or an unlisted area gives Rect.Empty.
        /// </summary>
        internal Rect GetBound(_SpreadsheetAreas spreadsheetAreas, int index = 0)
        {
            switch (spreadsheetAreas)
            {
                case _SpreadsheetAreas.Corner:
                {
                    Point pt = this._sheetCorner.TranslatePoint(new Point(0, 0), this.Spread);
                    return new Rect(pt, this._sheetCorner.RenderSize);
                }

                case _SpreadsheetAreas.ColumnHeader:
                {
                    Point pt = this._columnHeader.TranslatePoint(new Point(0, 0), this.Spread);
                    double bottom = this._columnHeader.TranslatePoint(
                        new Point(0, this._columnHeader.ActualHeight), this).Y;
                    double right = TranslatePoint(new Point(ActualWidth, 0), this.Spread).X;
                    return new Rect(pt, new Point(right, bottom));
                }

                case _SpreadsheetAreas.RowHeader:
                {
                    Point pt = this._rowHeader.TranslatePoint(new Point(0, 0), this.Spread);
                    double right = this._rowHeader.TranslatePoint(
                        new Point(this._rowHeader.ActualWidth, 0), this).X;
                    double bottom = TranslatePoint(new Point(0, ActualHeight), this.Spread).Y;
                    return new Rect(pt, new Point(right, bottom));
                }

                case _SpreadsheetAreas.HorizontalOutline:
                {
                    if (this._topOutline == null)
                        return Rect.Empty;

                    Point pt = this._topOutline.TranslatePoint(new Point(0, 0), this.Spread);
                    double bottom = this._topOutline.TranslatePoint(
                        new Point(0, this._topOutline.ActualHeight), this).Y;
                    double right = TranslatePoint(new Point(ActualWidth, 0), this.Spread).X;
                    return new Rect(pt, new Point(right, bottom));
                }

                case _SpreadsheetAreas.VerticalOutline:
                {
                    if (this._leftOutline == null)
                        return Rect.Empty;

                    Point pt = this._leftOutline.TranslatePoint(new Point(0, 0), this.Spread);
                    double right = this._leftOutline.TranslatePoint(
                        new Point(this._leftOutline.ActualWidth, 0), this).X;
                    double bottom = TranslatePoint(new Point(0, ActualHeight), this.Spread).Y;
                    return new Rect(pt, new Point(right, bottom));
                }

                case _SpreadsheetAreas.Column:
                {
                    LayoutData layoutData = Spread.LayoutData;
                    LayoutModel columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                    index = columnLayoutModel.GetViewIndex(index);
                    // A negative view index means the column has no displayed slot, so there is no
                    // rectangle to return.
                    if (index < 0)
                        return Rect.Empty;

                    // The left offset is the distance from the pane's first visible column to the
                    // target column. Example: a target starting at 300 in a pane whose first
                    // column starts at 200 gives 100 pixels into the column header.
                    int leftColumnIndex = columnLayoutModel.GetLeftColumnViewIndex(PaneColumn);
                    double left = columnLayoutModel.GetStartPostion(index) -
                                  columnLayoutModel.GetStartPostion(leftColumnIndex);
                    Point pt = this._columnHeader.TranslatePoint(new Point(left, 0), Spread);
                    Point pt2 = this._columnHeader.TranslatePoint(
                        new Point(left + columnLayoutModel[index].Size, ActualHeight), Spread);
                    return new Rect(pt, pt2);
                }

                case _SpreadsheetAreas.Row:
                {
                    LayoutData layoutData = Spread.LayoutData;
                    LayoutModel rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                    index = rowLayoutModel.GetViewIndex(index);
                    if (index < 0)
                        return Rect.Empty;

                    int firstRowIndex = rowLayoutModel.GetTopRowViewIndex(PaneRow);
                    // Same scheme as the Column case on the vertical axis. Example: a row starting
                    // at 180 in a pane whose first row starts at 120 is placed 60 pixels down the
                    // row header.
                    double top = rowLayoutModel.GetStartPostion(index) -
                                 rowLayoutModel.GetStartPostion(firstRowIndex);
                    Point pt = this._rowHeader.TranslatePoint(new Point(0, top), Spread);
                    Point pt2 = this._rowHeader.TranslatePoint(
                        new Point(this.ActualWidth, top + rowLayoutModel[index].Size), Spread);

                    return new Rect(pt, pt2);
                }

                default:
                    return Rect.Empty;
            }
        }

        /// <summary>
        /// Refreshes the viewport and every optional child that exists. The validation tooltip is
        /// shown again only when this is the active pane. Finally the measure is invalidated, so
        /// the next layout pass runs MeasureOverride, which also re-syncs outline controls.
        /// </summary>
        internal override void Refresh()
        {
            this.Viewport.Refresh();

            if (this._columnHeader != null)
                this._columnHeader.Refresh();
            if (this._rowHeader != null)
                this._rowHeader.Refresh();

            if (this._topOutline != null)
                this._topOutline.Refresh();
            if (this._leftOutline != null)
                this._leftOutline.Refresh();

            this._sheetCorner?.Refresh();

            if (IsActivePane)
            {
                ShowDataValidationToolTip();
            }

            InvalidateMeasure();
        }

        /// <summary>
        /// With forSelectionCellOnly true, only the viewport is invalidated, and includeContent is
        /// forced to false. Otherwise the corner and both headers also redraw their selection
        /// highlight, always without content.
        /// </summary>
        internal void InvalidateSelection(bool includeContent, bool forSelectionCellOnly = false)
        {
            this.Viewport.InvalidateSelection(forSelectionCellOnly ? false : includeContent);
            if (forSelectionCellOnly == false)
            {
                this._sheetCorner?.Refresh();
                this._columnHeader?.InvalidateSelection(false);
                this._rowHeader?.InvalidateSelection(false);
            }
        }

        /// <summary>
        /// Shape events go directly to the viewport's shapes layer; the headers do not show shapes.
        /// </summary>
        internal void DrawingObjectChanged(T.Drawing.ShapeEventArgs e)
        {
            this.Viewport.ShapesLayer.DrawingObjectChanged(e);
        }

        /// <summary>
        /// A null drawing object refreshes the whole shapes layer and every selection. A Shape
        /// invalidates only that shape, and a ChartObject hides the adorner. Any other drawing
        /// object type is ignored.
        /// </summary>
        internal void InvalidateDrawingObject(T.Drawing.DrawingObject drawingObject)
        {
            if (drawingObject == null)
            {
                this.Viewport.ShapesLayer.Refresh();
                this.Viewport.Spread.InvalidateSelections(false);
            }
            else if (drawingObject is T.Drawing.Shape shape)
            {
                this.Viewport.ShapesLayer.Invalidate(shape);
            }
            else if (drawingObject is T.Charts.ChartObject)
            {
                this.Viewport.ShapesLayer.ShowAdorner(false);
            }
        }

        /// <summary>
        /// The content refresh is skipped only when category is exactly the combined Action, Print
        /// and Header flags; any other value refreshes rows row..row2 and columns column..column2
        /// in the viewport. A negative column also refreshes those rows in the row header, and a
        /// negative row refreshes those columns in the column header. Separately, any category with
        /// the Action or Selection bit set redraws the corner and the headers' selection.
        /// </summary>
        internal void Invalidate(int row, int column, int row2, int column2, T.UI.ActionCategory category)
        {
            if (category != (T.UI.ActionCategory.Action | T.UI.ActionCategory.Print | T.UI.ActionCategory.Header))
            {
                this.Viewport.Refresh(row, column, row2, column2, category);
                if (column < 0)
                    this._rowHeader?.Refresh(row, -1, row2, -1, category);
                if (row < 0)
                    this._columnHeader?.Refresh(-1, column, -1, column2, category);
            }

            if (((int)category & ((int)T.UI.ActionCategory.Action | (int)T.UI.ActionCategory.Selection)) != 0)
            {
                _sheetCorner?.Refresh();
                this._columnHeader?.InvalidateSelection(false);
                this._rowHeader?.InvalidateSelection(false);
            }
        }

        /// <summary>
        /// Ignores the constraint from the parent and measures against the pane's own Width and
        /// Height, then returns that same size. The pane's size therefore has to be set explicitly
        /// before layout. Children are measured in order: viewport, column header, row header,
        /// outlines, then separator lines.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            availableSize = new Size(Width, Height);
            // Outline controls are synced first, because whether they exist changes the space that
            // GetOutlineSpacing and PrepareLayout reserve.
            UpdateOutlineControls(Viewport.Worksheet);
            var leftOutline = _leftOutline;
            var topOutline = _topOutline;
            GetOutlineSpacing(availableSize, leftOutline, topOutline, out double leftOutlineWidth, out double topOutlineHeight);
            var rowHeader = _rowHeader;
            var columnHeader = _columnHeader;

            var layoutInfo = PrepareLayout(availableSize, leftOutline, topOutline, leftOutlineWidth, topOutlineHeight, out int paneOffsetX, out int paneOffsetY);

            // Only the TopLeft pane gives its outlines the size of the header corner, that is, the
            // row header width by the column header height.
            if (topOutline != null && PaneType == Controls.PaneType.TopLeft)
            {
                topOutline.CornerSize = new Size(layoutInfo.rowHeaderWidth, layoutInfo.columnHeaderHeight);
            }
            if (leftOutline != null && PaneType == Controls.PaneType.TopLeft)
            {
                leftOutline.CornerSize = new Size(layoutInfo.rowHeaderWidth, layoutInfo.columnHeaderHeight);
            }
            
            BelnoRex spread = Spread;
            var workbook = spread.WorkbookInternal;
            var activeSheet = spread.ActiveSheet;
            var lm = activeSheet.LayoutManager;
            // Subtracting one from each pane count gives the index of the last pane in that
            // direction; the border rules below compare PaneColumn and PaneRow against these
            // indexes.
            int horizontalVisiblePaneCount = lm.GetHorizontalPaneCount() - 1;
            int verticalVisiblePaneCount = lm.GetVerticalPaneCount() - 1;
            bool freezePanes = activeSheet.View.FreezePanes;

            Size desiredSize;
            if (spread.ViewMode == ViewMode.Print)
            {
                Viewport.BorderThickness = new Thickness();
            }
            else
            {
                // Left border: only for the first pane column when there is no row header. Top
                // border: only for the first pane row when there is no column header. Right
                // border: for frozen panes or the last pane column. Bottom border: if sheet tabs
                // or the horizontal scrollbar show, only frozen panes above the last row get one;
                // otherwise frozen panes or the last row do. Example: one unfrozen pane with both
                // headers and tabs shown gives Thickness(0, 0, 1, 0).
                Viewport.BorderThickness = new Thickness(
                    rowHeader != null || PaneColumn > 0 ? 0 : 1,
                    columnHeader != null || PaneRow > 0 ? 0 : 1,
                    freezePanes || PaneColumn == horizontalVisiblePaneCount ? 1 : 0,
                    (workbook.ShowSheetTabs || workbook.ShowHorizontalScroll ? freezePanes && PaneRow < verticalVisiblePaneCount : freezePanes || PaneRow == verticalVisiblePaneCount) ? 1 : 0);
            }

            desiredSize = new Size(layoutInfo.viewportWidth, layoutInfo.viewportHeight);
            Viewport.InvalidateMeasure();
            // Row == -2 is checked before UpdateRowColumn here and in several other methods.
            // UpdateRowColumn computes the visible row and column range from the size about to be
            // used, so Measure sees a computed range.
            if (Viewport.Row == -2)
                Viewport.UpdateRowColumn(desiredSize);
            Viewport.Measure(desiredSize);

            if (columnHeader != null)
            {
                if (spread.ViewMode == ViewMode.Print)
                {
                    columnHeader.BorderThickness = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // The column header gets a left border under the same rule as the viewport, a
                    // right border only between frozen pane columns, and always a bottom border
                    // against the cells.
                    columnHeader.BorderThickness = new Thickness(
                        rowHeader != null || PaneColumn > 0 ? 0 : 1,
                        0,
                        freezePanes && PaneColumn < horizontalVisiblePaneCount ? 1 : 0,
                        1);
                }
                desiredSize = new Size(layoutInfo.viewportWidth, layoutInfo.columnHeaderHeight);
                columnHeader.InvalidateMeasure();
                if (columnHeader.Row == -2)
                    columnHeader.UpdateRowColumn(desiredSize);
                columnHeader.Measure(desiredSize);
            }

            if (rowHeader != null)
            {
                if (spread.ViewMode == ViewMode.Print)
                {
                    rowHeader.BorderThickness = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // The row header always gets a right border against the cells, a top border
                    // under the viewport's rule, and a bottom border only between frozen pane
                    // rows.
                    rowHeader.BorderThickness = new Thickness(
                        0,
                        columnHeader != null || PaneRow > 0 ? 0 : 1,
                        1,
                        freezePanes && PaneRow < verticalVisiblePaneCount ? 1 : 0);
                }
                desiredSize = new Size(layoutInfo.rowHeaderWidth, layoutInfo.viewportHeight);
                rowHeader.InvalidateMeasure();
                if (rowHeader.Row == -2)
                    rowHeader.UpdateRowColumn(desiredSize);
                rowHeader.Measure(desiredSize);
            }

            // When the viewport shows at least one column, the top outline is measured over the
            // whole pane. With an empty column range (Column greater than Column2) it only spans
            // the row header width. Without a row header it is not measured in that case.
            if (topOutline != null)
            {
                if (Viewport.Column <= Viewport.Column2)
                {
                    topOutline.Measure(availableSize);
                }
                else if (rowHeader != null)
                {
                    topOutline.Measure(new Size(rowHeader.DesiredSize.Width, availableSize.Height));
                }
            }

            if (leftOutline != null)
            {
                // Mirror of the top outline rule. With an empty row range the left outline only
                // spans the column header's height.
                if (Viewport.Row <= Viewport.Row2)
                {
                    leftOutline.Measure(availableSize);
                }
                else if (columnHeader != null)
                {
                    leftOutline.Measure(new Size(availableSize.Width, columnHeader.DesiredSize.Height));
                }
            }

            // The first pane row tells the control how to attach the table header layer for the
            // next pane row. It passes true exactly when this pane's row range is empty (Row2 <
            // Row).
            if (PaneRow == 0)
            {
                if (Viewport.Row2 < Viewport.Row)
                {
                    spread.AttachTableHeaderLayer(PaneRow + 1, true);
                }
                else
                {
                    spread.AttachTableHeaderLayer(PaneRow + 1, false);
                }
            }

            // Separator lines are placed last, because they depend on the viewport border
            // thickness set above and on the outlines' desired sizes.
            MeasureOutlineFrozenLines(layoutInfo, ref availableSize);

            return availableSize;
        }

        /// <summary>
        /// Creates a separator line with the skin's area border brush and aliased edges, so the
        /// thin stroke is drawn without anti-aliasing. The line is added to Children at once, so
        /// callers only keep a reference to it and set its coordinates.
        /// </summary>
        private Line CreateOutlineFrozenLine(double thickness)
        {
            var line = new Line();
            line.StrokeThickness = thickness;
            line.Stroke = Spread.SpreadSkin.AreaBorderBrush;
            RenderOptions.SetEdgeMode(line, EdgeMode.Aliased);
            this.Children.Add(line);
            return line;
        }

        /// <summary>
        /// Keeps one vertical line across the top outline band and one horizontal line across the
        /// left outline band, each continuing a viewport border. The vertical line exists only in
        /// the first pane row of a frozen sheet with a split column: on the right edge in pane
        /// column 0 when that border is drawn, otherwise on the left edge. If neither border is
        /// drawn, it is removed.
        /// </summary>
        private void MeasureOutlineFrozenLines(LayoutInfo layoutInfo, ref Size availableSize)
        {
            var worksheet = Viewport.Worksheet;
            Line line;
            if (_topOutline != null && PaneRow == 0 && worksheet.View.SplitColumn > 0 && worksheet.View.FreezePanes)
            {
                line = _topOutlineVerticalLine;
                if (PaneColumn == 0 && this.Viewport.BorderThickness.Right != 0)
                {
                    if (line == null)
                        _topOutlineVerticalLine = line = CreateOutlineFrozenLine(this.Viewport.BorderThickness.Right);
                    // Placed half a stroke inside the edge so it lines up with the viewport
                    // border. Example: viewportX 40, viewportWidth 200 and thickness 1 give X =
                    // 239.5.
                    line.X1 = line.X2 = layoutInfo.viewportX + layoutInfo.viewportWidth - line.StrokeThickness / 2;
                    line.Y1 = 0;
                    // Runs from the pane top down through the outline band and the column header,
                    // including the 3-pixel gap below the outline that columnHeaderDisplayHeight
                    // contains.
                    line.Y2 = _topOutline.DesiredSize.Height + layoutInfo.columnHeaderDisplayHeight;
                    line.Measure(availableSize);
                }
                else if (this.Viewport.BorderThickness.Left != 0)
                {
                    if (line == null)
                        _topOutlineVerticalLine = line = CreateOutlineFrozenLine(this.Viewport.BorderThickness.Left);
                    line.X1 = line.X2 = layoutInfo.viewportX + line.StrokeThickness / 2;
                    line.Y1 = 0;
                    line.Y2 = _topOutline.DesiredSize.Height + layoutInfo.columnHeaderDisplayHeight;
                    line.Measure(availableSize);
                }
                else
                {
                    if (line != null)
                    {
                        Children.Remove(line);
                        _topOutlineVerticalLine = null;
                    }
                }
            }

            // Only pane column 0 gets the horizontal line. In pane row 0 it follows the viewport's
            // bottom border when that is drawn; otherwise it follows the top border. If neither is
            // drawn, the line is removed.
            if (_leftOutline != null && PaneColumn == 0)
            {
                line = _leftOutlineHorizontalLine;
                if (PaneRow == 0 && this.Viewport.BorderThickness.Bottom != 0)
                {
                    if (line == null)
                        _leftOutlineHorizontalLine = line = CreateOutlineFrozenLine(this.Viewport.BorderThickness.Bottom);
                    line.X1 = 0;
                    line.X2 = _leftOutline.DesiredSize.Width + layoutInfo.rowHeaderDisplayWidth;
                    // Example: viewportY 50, viewportHeight 300 and thickness 1 put the line at Y
                    // = 349.5, half a stroke inside the bottom edge.
                    line.Y1 = line.Y2 = layoutInfo.viewportY + layoutInfo.viewportHeight - line.StrokeThickness / 2;
                    line.Measure(availableSize);
                }
                else if (this.Viewport.BorderThickness.Top != 0)
                {
                    if (line == null)
                        _leftOutlineHorizontalLine = line = CreateOutlineFrozenLine(this.Viewport.BorderThickness.Top);
                    line.X1 = 0;
                    line.X2 = _leftOutline.DesiredSize.Width + layoutInfo.rowHeaderDisplayWidth;
                    line.Y1 = line.Y2 = layoutInfo.viewportY + line.StrokeThickness / 2;
                    line.Measure(availableSize);
                }
                else
                {
                    if (line != null)
                    {
                        Children.Remove(line);
                        _leftOutlineHorizontalLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the thickness of each outline band, or 0 when that outline is absent. Only the
        /// second size from GetOutlineButtonSize is kept; the first goes into a throwaway local.
        /// </summary>
        private void GetOutlineSpacing(
            Size availableSize, Controls.Outline leftOutline, Controls.Outline topOutline,
            out double leftOutlineWidth, out double topOutlineHeight)
        {
            double height;
            if (leftOutline == null)
            {
                leftOutlineWidth = 0;
            }
            else
            {
                leftOutline.GetOutlineButtonSize(false, out height/*dummy*/, out leftOutlineWidth);
            }

            if (topOutline == null)
            {
                topOutlineHeight = 0;
            }
            else
            {
                topOutline.GetOutlineButtonSize(true, out height/*dummy*/, out topOutlineHeight);
            }
        }

        /// <summary>
        /// Geometry for one layout pass, shared by MeasureOverride, ArrangeOverride and
        /// MeasureOutlineFrozenLines. The "Display" sizes add the 3-pixel gap beside an outline to
        /// the plain header size.
        /// </summary>
        private struct LayoutInfo
        {
            public double rowHeaderLeftMargin;
            public double columnHeaderTopMargin;
            public double columnHeaderHeight;
            public double columnHeaderDisplayHeight;
            public double rowHeaderWidth;
            public double rowHeaderDisplayWidth;
            /// <summary>
            /// viewportX and viewportY are the viewport's pane-local origin. They can be pulled
            /// back by the pane offset, so they may be smaller than the space taken by outlines and
            /// headers.
            /// </summary>
            public double viewportY;
            public double viewportHeight;
            public double viewportX;
            public double viewportWidth;
        }

        /// <summary>
        /// Computes layout from the given size, the outline thicknesses and the header sizes. The
        /// pane's scroll offsets are capped at the size of the pane's first row or column, and set
        /// to 0 when that row or column has no view index. Example: top outline 16, column header
        /// 20 plus gap 3, offsetY 5 gives viewportY = 16 + 23 - 5 = 34, so a 300-pixel pane leaves
        /// a viewport height of 266.
        /// </summary>
        private LayoutInfo PrepareLayout(
            Size arrangeSize,
            Controls.Outline leftOutline, Controls.Outline topOutline, double leftOutlineWidth, double topOutlineHeight,
            out int paneOffsetX, out int paneOffsetY)
        {
            LayoutInfo layoutInfo;
            Controls.PaneType paneType = this.PaneType;
            ColumnHeaderViewport columnHeader = this._columnHeader;
            RowHeaderViewport rowHeader = this._rowHeader;
            LayoutModel rowModel = this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnModel = this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            paneOffsetY = this.Viewport.Worksheet.LayoutManager.GetScaledPaneOffsetY(this.PaneRow);
            int paneRowIndex = this.Viewport.Worksheet.LayoutManager.GetPaneRow(this.PaneRow);
            paneRowIndex = rowModel.GetViewIndex(paneRowIndex);
            if (paneRowIndex < 0)
                paneOffsetY = 0;
            else
                paneOffsetY = Math.Min(paneOffsetY, (int)rowModel.GetSize(paneRowIndex));

            paneOffsetX = this.Viewport.Worksheet.LayoutManager.GetScaledPaneOffsetX(this.PaneColumn);
            int paneColumnIndex = this.Viewport.Worksheet.LayoutManager.GetPaneColumn(this.PaneColumn);
            paneColumnIndex = columnModel.GetViewIndex(paneColumnIndex);
            if (paneColumnIndex < 0)
                paneOffsetX = 0;
            else
                paneOffsetX = Math.Min(paneOffsetX, (int)columnModel.GetSize(paneColumnIndex));

            // A 3-pixel gap separates each header from the outline next to it; it is 0 when that
            // outline is absent.
            layoutInfo.rowHeaderLeftMargin = leftOutline == null ? 0 : 3;
            layoutInfo.columnHeaderTopMargin = topOutline == null ? 0 : 3;

            // Header sizes are the full TotalSize of the header layout models and do not depend on
            // the available size.
            layoutInfo.columnHeaderHeight = columnHeader == null ? 0 :
                this.Spread.LayoutData.GetRowLayoutModel(ViewportType.ColumnHeader).TotalSize;
            layoutInfo.columnHeaderDisplayHeight =
                layoutInfo.columnHeaderHeight + layoutInfo.columnHeaderTopMargin;

            layoutInfo.rowHeaderWidth = rowHeader == null ? 0 : this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.RowHeader).TotalSize;
            layoutInfo.rowHeaderDisplayWidth = layoutInfo.rowHeaderWidth + layoutInfo.rowHeaderLeftMargin;

            // Subtracting the pane offset moves the viewport up so that a partly scrolled first
            // row starts above the visible area; the clip set in ArrangeOverride then hides the
            // part above.
            layoutInfo.viewportY = topOutlineHeight + layoutInfo.columnHeaderDisplayHeight - paneOffsetY;
            // Math.Max keeps the size from going negative when outlines and headers take more than
            // the pane's height; the width is handled the same way.
            layoutInfo.viewportHeight = Math.Max(0, arrangeSize.Height - layoutInfo.viewportY);

            layoutInfo.viewportX = leftOutlineWidth + layoutInfo.rowHeaderDisplayWidth - paneOffsetX;
            layoutInfo.viewportWidth = Math.Max(0, arrangeSize.Width - layoutInfo.viewportX);
            return layoutInfo;
        }

        /// <summary>
        /// Places the children using the same PrepareLayout result as the measure pass: outlines
        /// along the left and top edges, headers next to them, the viewport at (viewportX,
        /// viewportY), and the corner where the headers meet. The headers and the viewport get
        /// clips that hide content scrolled past the pane offset. Afterwards the scrollbars are
        /// told the visible size.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var leftOutline = _leftOutline;
            var topOutline = _topOutline;
            GetOutlineSpacing(arrangeSize, leftOutline, topOutline, out double leftOutlineWidth, out double topOutlineHeight);
            var columnHeader = _columnHeader;
            var rowHeader = _rowHeader;

            var layoutInfo = PrepareLayout(arrangeSize, leftOutline, topOutline, leftOutlineWidth, topOutlineHeight, out int paneOffsetX, out int paneOffsetY);

            var layoutManager = Spread.ActiveSheet.LayoutManager;
            if (leftOutline != null)
            {
                // The left outline starts below the top outline band and its gap, and covers the
                // column header plus the viewport height.
                double freezedPositionY = topOutlineHeight + layoutInfo.columnHeaderTopMargin;

                leftOutline.Arrange(new Rect(0, freezedPositionY, leftOutlineWidth, layoutInfo.viewportHeight + layoutInfo.columnHeaderHeight));
                // Separator lines get the whole pane as their arrange rectangle, because
                // MeasureOutlineFrozenLines already set their coordinates in pane space.
                _leftOutlineHorizontalLine?.Arrange(new Rect(new Point(), arrangeSize));
            }

            if (topOutline != null)
            {
                double freezedPositionX = leftOutlineWidth + layoutInfo.rowHeaderLeftMargin;

                topOutline.Arrange(new Rect(freezedPositionX, 0, layoutInfo.viewportWidth + layoutInfo.rowHeaderWidth, topOutlineHeight));
                _topOutlineVerticalLine?.Arrange(new Rect(new Point(), arrangeSize));
            }

            if (rowHeader != null)
            {
                Rect headerRect = new Rect(leftOutlineWidth + layoutInfo.rowHeaderLeftMargin,
                    layoutInfo.viewportY,
                    layoutInfo.rowHeaderWidth,
                    layoutInfo.viewportHeight);

                // The row header clip starts at x = -1, one pixel outside the header. Its top is
                // paneOffsetY, or -1 when there is no column header and no offset. Example: offset
                // 0 with a column header gives a clip starting at (-1, 0).
                Rect clipRect = new Rect(new Point(-1, (columnHeader != null ? (double)paneOffsetY : (paneOffsetY != 0 ? paneOffsetY : -1))),
                    new Point(headerRect.Width, layoutInfo.viewportHeight));
                rowHeader.Clip = new RectangleGeometry(clipRect);
                rowHeader.Arrange(headerRect);
            }

            if (columnHeader != null)
            {
                Rect headerRect = new Rect(
                    layoutInfo.viewportX,
                    topOutlineHeight + layoutInfo.columnHeaderTopMargin,
                    layoutInfo.viewportWidth,
                    layoutInfo.columnHeaderHeight);

                // Mirror of the row header clip. The left edge is paneOffsetX, or -1 when there is
                // no row header and no offset, and the top edge is always -1.
                Rect clipRect = new Rect(
                    new Point((double)(rowHeader != null ? paneOffsetX : (paneOffsetX != 0 ? paneOffsetX : -1)), -1),
                    new Point(layoutInfo.viewportWidth, headerRect.Height));
                columnHeader.Clip = new RectangleGeometry(clipRect);
                columnHeader.Arrange(headerRect);
            }

            var worksheet = Viewport.GetMajorWorksheet();

            // In print view without printed headings, the clip is one pixel wider on each side: -1
            // where the offset is 0, and +1 on the far width and height. With headings, or outside
            // print view, the clip runs exactly from the offset to the viewport size.
            if (Spread.ViewMode == ViewMode.Print)
            {
                if (worksheet.PageSetup.PrintHeadings)
                {
                    Viewport.Clip = new RectangleGeometry(new Rect(new Point(paneOffsetX, paneOffsetY), new Point(layoutInfo.viewportWidth, layoutInfo.viewportHeight)));
                }
                else
                {
                    Viewport.Clip = new RectangleGeometry(new Rect(new Point(paneOffsetX != 0 ? paneOffsetX : -1, paneOffsetY != 0 ? paneOffsetY : -1), new Point(layoutInfo.viewportWidth + 1, layoutInfo.viewportHeight + 1)));
                }
            }
            else
            {
                Viewport.Clip = new RectangleGeometry(new Rect(new Point(paneOffsetX, paneOffsetY), new Point(layoutInfo.viewportWidth, layoutInfo.viewportHeight)));
            }
            Viewport.Arrange(new Rect(layoutInfo.viewportX, layoutInfo.viewportY, layoutInfo.viewportWidth, layoutInfo.viewportHeight));
            Viewport.SyncDataValidationFloatingButton(true, false, true);

            // The scrollbars receive the visible size minus the part of the first row or column
            // already scrolled out. Example: viewport width 400 with offsetX 15 reports 385.
            Spread.SynchronizeScrollBar(this.PaneColumn, layoutInfo.viewportWidth - paneOffsetX, true);
            Spread.SynchronizeScrollBar(this.PaneRow, layoutInfo.viewportHeight - paneOffsetY, false);

            Controls.SheetCorner sheetCorner = this._sheetCorner;
            if (sheetCorner != null)
            {
                // The corner takes exactly the row header width by the column header height, after
                // the outline bands and their gaps.
                sheetCorner.Arrange(new Rect(leftOutlineWidth + layoutInfo.rowHeaderLeftMargin, topOutlineHeight + layoutInfo.columnHeaderTopMargin, layoutInfo.rowHeaderWidth, layoutInfo.columnHeaderHeight));
            }

            return arrangeSize;
        }

        /// <summary>
        /// Runs only for cell viewports. Once the visible range is computed, the first pane row
        /// syncs the horizontal scrollbar and the first pane column syncs the vertical one, each
        /// only when that scrollbar is shown and the pane can scroll that way. After that the
        /// validation tooltip is refreshed if this is the active pane.
        /// </summary>
        internal override void OnAfterArranged()
        {
            var viewport = this.Viewport;
            if (viewport.ViewportType == ViewportType.Cell)
            {
                var localSize = viewport.RenderSize;
                BelnoRex spread = this.Spread;
                T.Worksheet worksheet = spread.ActiveSheet;
                T.WorksheetView view = worksheet.View;

                int paneRow = this.PaneRow;
                int paneColumn = this.PaneColumn;

                if (viewport.Row != -2)
                {
                    if (paneRow == 0 && spread.WorkbookInternal.ShowHorizontalScroll && IsHorizontalScrollable)
                    {
                        // When a frozen first pane row shows no rows, the render size of the pane
                        // below (pane row 1, same column) is used for the scrollbar instead.
                        if (viewport.Row > viewport.Row2 && view.FreezePanes && view.SplitRow > 0)
                        {
                            var pane = (SpreadsheetPane)spread.GetPane(1, paneColumn);
                            if (pane != null) localSize = pane.Viewport.RenderSize;
                        }
                        spread.SynchronizeScrollBar(paneColumn, localSize.Width - viewport.PaneOffsetX, true);
                    }

                    if (paneColumn == 0 && spread.WorkbookInternal.ShowVerticalScroll && IsVerticalScrollable)
                    {
                        // In the same way, a frozen first pane column with no visible columns uses
                        // the render size of pane column 1 in the same row.
                        if (viewport.Column > viewport.Column2 && view.FreezePanes && view.SplitColumn > 0)
                        {
                            var pane = (SpreadsheetPane)spread.GetPane(paneRow, 1);
                            if (pane != null) localSize = pane.Viewport.RenderSize;
                        }
                        spread.SynchronizeScrollBar(paneRow, localSize.Height - viewport.PaneOffsetY, false);
                    }
                }

                spread.GetActivePane(worksheet, out int row, out int column);
                if (paneRow == row && paneColumn == column)
                {
                    ShowDataValidationToolTip();
                }
            }
        }

		/// <summary>
		/// Both tooltip methods act only if the viewport has a DataValidationLayer; without one
		/// they do nothing.
		/// </summary>
		internal override void HideToolTip()
		{
			var layer = this.Viewport.GetLayer<DataValidationLayer>();
			layer?.HideToolTip();
		}

		internal override void ReShowTooltip()
		{
			var layer = this.Viewport.GetLayer<DataValidationLayer>();
			layer?.ReShowTooltip();
		}

        /// <summary>
        /// Decides whether this pane shows the input-message tooltip for the active cell. If
        /// another worksheet is being worked on, the tooltip is cleared. The deciding pane is the
        /// editing pane while editing and the active pane otherwise. The active cell is moved to
        /// the top-left of its merged range. When a DataValidationTemplate is set, the layer's
        /// indicator is shown or hidden instead of a tooltip.
        /// </summary>
        internal void ShowDataValidationToolTip()
        {
            var spread = Spread;
            var worksheet = spread.ActiveSheet;
            if (spread.WorkingWorksheet != null && spread.WorkingWorksheet != worksheet)
            {
                spread.ShowTooltip(null, null, TooltipType.Others);
                return;
            }
            int paneRow;
            int paneColumn;
            if (Spread.IsEditing)
            {
                paneRow = spread.EditingPaneRow;
                paneColumn = spread.EditingPaneColumn;
            }
            else
            {
                spread.GetActivePane(worksheet, out paneRow, out paneColumn);
            }

            bool isActivePane = this.PaneRow == paneRow && this.PaneColumn == paneColumn;
            worksheet.View.GetActiveCell(out int row, out int column);
            T.Reference mergedCell;
            if (worksheet.LayoutManager.FindMergedCell(row, column, out mergedCell))
            {
                row = mergedCell.Row;
                column = mergedCell.Column;
            }
            LayoutModel rowLayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            int viewRowIndex = rowLayoutModel.GetViewIndex(row);

            bool visibleColumn = false;
            LayoutModel columnLayoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            int viewColumnIndex = columnLayoutModel.GetViewIndex(column);
            // A negative column view index is complemented into a usable index, for example ~(-4)
            // = 3, and visibleColumn becomes true. The tooltip then starts at the column's left
            // edge instead of its centre.
            if (viewColumnIndex < 0)
            {
                viewColumnIndex = ~viewColumnIndex;
                visibleColumn = true;
            }

            // No validation is looked up while the add-new row is selected, so that row never
            // shows an input message.
            T.DataValidation dataValidation = spread.IsNewRowSelected ? null : worksheet.DataValidations[row, column];

            // The hide branch applies to any pane that is not the deciding pane. It also applies
            // to the deciding pane when there is no edit error and either the cell has no
            // validation, or its validation has no input message to show and no template is set.
            if (!isActivePane || string.IsNullOrEmpty(spread.editErrorException) &&
                (dataValidation == null || (!dataValidation.ShowInput || string.IsNullOrEmpty(dataValidation.InputMessage)) && spread.DataValidationTemplate == null))
            {
                // With a template, the indicator is hidden and the tooltip is left untouched.
                // Without one, only the deciding pane clears the tooltip, so other panes do not
                // erase it.
                if (spread.DataValidationTemplate != null)
                {
                    DataValidationLayer layer = this.Viewport.GetLayer<DataValidationLayer>();
                    layer?.HideActiveIndicator(true);
                    return;
                }
                if (isActivePane)
                    spread.ShowTooltip(null, null, TooltipType.Others);
            }
            else
            {
                var layer = this.Viewport.GetLayer<DataValidationLayer>();
                // With a template, the indicator is shown when the cell has validation or an edit
                // error exists. Otherwise execution continues to the positioned tooltip.
                if (spread.DataValidationTemplate != null && layer != null && (dataValidation != null || !string.IsNullOrEmpty(spread.editErrorException)))
                {
                    layer.ShowActiveIndicator();
                    return;
                }

                if (viewRowIndex < 0)
                    viewRowIndex = ~viewRowIndex;

                double startPosition, startPosition2, width, height;
                Viewport.GetCellLayout(viewRowIndex, viewColumnIndex, out startPosition, out startPosition2, out width, out height);
                Point translatePointPosition = this.Viewport.TranslatePoint(new Point(), spread);

                // The horizontal anchor is the viewport's left edge in control coordinates plus
                // the cell start, plus half the cell width unless visibleColumn is set, rounded
                // away from zero. Example: viewport at 40.5, cell start 100, width 64 gives 100 +
                // round(72.5) = 173.
                if (visibleColumn)
                    startPosition += Math.Round(translatePointPosition.X, MidpointRounding.AwayFromZero);
                else
                    startPosition += Math.Round(translatePointPosition.X + width / 2, MidpointRounding.AwayFromZero);

                // The tooltip sits 6 pixels below the cell's bottom edge; the vertical value is
                // not rounded.
                startPosition2 += translatePointPosition.Y + height + 6;

                spread.ShowTooltip(dataValidation?.InputTitle, dataValidation?.InputMessage, TooltipType.Others, startPosition, startPosition2);
            }
        }

        /// <summary>
        /// Acts only for the active pane, and only when its arrange is valid, so a pending layout
        /// pass is not forced from here.
        /// </summary>
        internal void UpdateActivePaneState()
        {
            if (this.IsActivePane && this.IsArrangeValid)
            {
                UpdateActivePaneStateCore();
            }
        }

        /// <summary>
        /// Refreshes the validation tooltip. Then, if the BelnoRex control has keyboard focus,
        /// copies the preferred IME state, sentence mode and conversion mode from the display
        /// element of the active cell, or of its merged range's anchor, to the current input
        /// method, as long as that element asks for a specific state. Last, the control's own
        /// preferred conversion mode is reset to DoNotCare.
        /// </summary>
        private void UpdateActivePaneStateCore()
        {
            ShowDataValidationToolTip();

			BelnoRex spread = this.Spread;
            if (Keyboard.FocusedElement == spread)
            {
                var layoutData = spread.LayoutData;

                DependencyObject targetElement = null;
                Viewport viewport = this.Viewport;
                viewport.Worksheet.View.GetActiveCell(out int viewRow, out int viewColumn);
                T.Reference mergedCell = new T.Reference();
                if (viewport.TryGetModelMergeCell(viewRow, viewColumn, false, ref mergedCell))
                {
                    viewRow = layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(mergedCell.Row);
                    viewColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(mergedCell.Column);
                    // Returns early when the merged range's anchor row or column has no view
                    // index. Because this return is inside the focus check, the conversion mode
                    // reset at the end is skipped too.
                    if (viewRow < 0 || viewColumn < 0)
                        return;
                    targetElement = viewport.MergedCellsContentLayer.GetCellDisplayElement(viewRow, viewColumn);
                }
                else
                {
                    viewRow = layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(viewRow);
                    viewColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(viewColumn);
                    // The same early return applies to an unmerged active cell whose row or column
                    // is not displayed.
                    if (viewRow < 0 || viewColumn < 0)
                        return;
                    targetElement = viewport.CellsContentLayer.GetCellDisplayElement(viewRow, viewColumn);
                }

                if (IsInputMethodEnabled)
                {
                    InputMethod inputMethod = InputMethod.Current;

                    if (targetElement != null)
                    {
                        InputMethodState inputMethodState = InputMethod.GetPreferredImeState(targetElement);
                        if (inputMethodState != InputMethodState.DoNotCare)
                        {
                            ImeConversionModeValues preferredImeConversionMode = InputMethod.GetPreferredImeConversionMode(targetElement);
                            ImeSentenceModeValues preferredImeSentenceMode = InputMethod.GetPreferredImeSentenceMode(targetElement);
                            inputMethod.ImeState = inputMethodState;
                            inputMethod.ImeSentenceMode = preferredImeSentenceMode;
                            inputMethod.ImeConversionMode = preferredImeConversionMode;
                        }
                    }
                }
            }

            ImeConversionModeValues cmv = InputMethod.GetPreferredImeConversionMode(spread);
            if (cmv != ImeConversionModeValues.DoNotCare)
            {
                InputMethod.SetPreferredImeConversionMode(spread, ImeConversionModeValues.DoNotCare);
            }

        }

        /// <summary>
        /// Snaps a proposed split position to the nearest boundary between columns (horizontal) or
        /// rows in this pane. The point is converted to viewport coordinates, the item under it is
        /// found starting from the viewport's first visible index, and offset is the layout size
        /// from that first index through the hit item. The result is converted back to pane
        /// coordinates.
        /// </summary>
        internal override double RefineSplitingPoint(bool isHorizontal, Point position)
        {
            Point originalPosition = position;
            BelnoRex spread = this.Spread;
            LayoutModel model = isHorizontal ? spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                                             : spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            double offset;
            if (model.Count > 0)
            {
                position = TranslatePoint(position, this.Viewport);
                double a = isHorizontal ? position.X : position.Y;
                int viewIndex = isHorizontal ? this.Viewport.Column : this.Viewport.Row;

                int viewIndex2 = model.FindIndex(viewIndex, a, true);
                if (viewIndex2 < 0) viewIndex2 = ~viewIndex2;
                offset = model.GetSize(viewIndex, viewIndex2);
                // When the point lies at or before offset and more than half the hit item is past
                // the point, one item size is subtracted, which picks the nearer edge. Example:
                // 50-pixel columns, offset 150, point 120: 30 exceeds 25, so offset becomes 100.
                if (a <= offset)
                {
                    double itemSize = model[viewIndex2].Size;
                    if ((offset - a) > itemSize / 2)
                        offset -= itemSize;
                }
                else if (!isHorizontal)
                {
                    // Below the last row of a data-bound sheet that allows new rows, a point more
                    // than half a new-row height past the end snaps to the bottom of the add-new
                    // row.
                    var worksheet = spread.ActiveSheet;
                    if (worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew)
                    {
                        double newRowHeight = spread.GetNewRowHeight(worksheet);
                        if ((a - offset) > newRowHeight / 2)
                            offset += newRowHeight;
                    }
                }
            }
            else
            {
                offset = 0;
            }

            // Adding back the difference between the original and translated points returns the
            // result in the pane's coordinates. When there are no items the point was never
            // translated, so the difference is 0 and the result is 0.
            if (isHorizontal)
            {
                offset += originalPosition.X - position.X;
            }
            else
            {
                offset += originalPosition.Y - position.Y;
            }

            return offset;
        }

        internal int GetViewportColumn2()
        {
            return Viewport.Column2;
        }

        internal int GetViewportRow2()
        {
            return Viewport.Row2;
        }

        /// <summary>
        /// Scrolls this pane so that newViewIndex becomes its first visible row or column,
        /// following scrollMode, and reports the index and pixel offset actually used through the
        /// ref parameters. Returns false without scrolling when the target is already shown
        /// (Nearest, Center) or when a scrolling pane would move into the frozen area; newViewIndex
        /// then holds the index that stays first. Otherwise it scrolls, requests an arrange and
        /// refreshes the active pane state at ContextIdle priority.
        /// </summary>
        protected internal override bool Scroll(bool isHorizontal, ref int newViewIndex, ref double offset, ScrollMode scrollMode = ScrollMode.TopLeft)
        {
            BelnoRex spread = this.Spread;
            Viewport viewport = this.Viewport;
            T.Worksheet worksheet = viewport.Worksheet;
            T.WorksheetView view = worksheet.View;
            // If the visible range is still uncomputed and cannot be computed from the current
            // render size, the target becomes the pane's stored first row or column. Layout is
            // then scheduled and true is returned without scrolling.
            if (viewport.Row == -2)
            {
                viewport.UpdateRowColumn(viewport.RenderSize);
                if (viewport.Row == -2)
                {
                    if (isHorizontal)
                        newViewIndex = worksheet.LayoutManager.GetPaneColumn(viewport.PaneColumn);
                    else
                        newViewIndex = worksheet.LayoutManager.GetPaneRow(viewport.PaneRow);

                    InvalidateArrange();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateActivePaneStateCore();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    return true;
                }
            }

            bool showNewRow = viewport.ShowNewRow;
            int newIndex = -1;

            // In Nearest mode, a target that is already fully displayed does not scroll;
            // newViewIndex is set back to the current first index.
            if (scrollMode == ScrollMode.Nearest)
            {
                if (isHorizontal)
                {
                    if (viewport.IsColumnFullDisplayed(newViewIndex))
                    {
                        newViewIndex = viewport.Column;
                        return false;
                    }
                }
                else
                {
                    if (viewport.IsRowFullDisplayed(newViewIndex))
                    {
                        newViewIndex = viewport.Row;
                        return false;
                    }
                }
            }

            // With frozen panes, TopLeft scrolling of a pane after the split cannot move before
            // the split. When the target lies before SplitColumn and the pane already starts
            // exactly at SplitColumn with no offset, newViewIndex becomes the split column's view
            // index and false is returned.
            if (scrollMode == ScrollMode.TopLeft && view.FreezePanes)
            {
                LayoutData layoutData = Spread.LayoutData;
                if (isHorizontal)
                {
                    LayoutModel columnLayout = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                    if (columnLayout.GetModelIndex(newViewIndex) < view.SplitColumn &&
                        PaneColumn > 0 &&
                        worksheet.LayoutManager.GetScaledPaneOffsetX(viewport.PaneColumn) == 0 &&
                        worksheet.LayoutManager.GetPaneColumn(viewport.PaneColumn) == view.SplitColumn)
                    {
                        int index = columnLayout.GetViewIndex(view.SplitColumn);
                        // A split column with no view slot gives a negative index, which is
                        // complemented before use.
                        if (index < 0) index = ~index;
                        newViewIndex = index;
                        return false;
                    }
                }
                else
                {
                    LayoutModel rowLayout = layoutData.GetRowLayoutModel(ViewportType.Cell);
                    if (rowLayout.GetModelIndex(newViewIndex) < view.SplitRow &&
                        PaneRow > 0 &&
                        worksheet.LayoutManager.GetScaledPaneOffsetY(viewport.PaneRow) == 0 &&
                        worksheet.LayoutManager.GetPaneRow(viewport.PaneRow) == view.SplitRow)
                    {
                        int index = rowLayout.GetViewIndex(view.SplitRow);
                        if (index < 0) index = ~index;
                        newViewIndex = index;
                        return false;
                    }
                }
            }

            // displayArea is the viewport's desired size changed along the scroll axis by the
            // requested offset minus the current pane offset, and never below 0. Example: desired
            // width 400, offset 10, current offset 4 gives 406.
            Size displayArea = new Size(
                Math.Max(0, viewport.DesiredSize.Width + (isHorizontal ? offset - viewport.PaneOffsetX : 0)),
                Math.Max(0, viewport.DesiredSize.Height + (isHorizontal ? 0 : offset - viewport.PaneOffsetY)));

            // Center mode returns false when the target already lies between the first and last
            // shown index, or is a fully displayed last index. Otherwise it moves back from the
            // target by half of the remaining space, so the item lands near the middle, and then
            // continues as TopLeft.
            if (scrollMode == ScrollMode.Center)
            {
                int tempIndex;
                if (isHorizontal)
                {
                    tempIndex = viewport.Column2;
                    if (newViewIndex >= viewport.Column)
                    {
                        if (newViewIndex < tempIndex || (newViewIndex == tempIndex && viewport.IsColumnFullDisplayed(newViewIndex)))
                        {
                            newViewIndex = viewport.Column;
                            return false;
                        }
                    }
                }
                else
                {
                    tempIndex = viewport.Row2;
                    if (newViewIndex >= viewport.Row)
                    {
                        if (newViewIndex < tempIndex || (newViewIndex == tempIndex && viewport.IsRowFullDisplayed(newViewIndex)))
                        {
                            newViewIndex = viewport.Row;
                            return false;
                        }
                    }
                }

                // Index 0 cannot move back, so it scrolls as TopLeft unchanged. Example: item 30
                // pixels in a 330-pixel viewport gives vs = 150, and FindIndexBackward walks 150
                // pixels back from the previous index.
                if (newViewIndex > 0)
                {
                    LayoutModel model = isHorizontal ? Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                                                     : Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    double vs = model.GetSize(newViewIndex);
                    double ws = isHorizontal ? viewport.ActualWidth : viewport.ActualHeight;
                    if (vs < ws)
                    {
                        vs = (ws - vs) / 2;
                        newViewIndex = model.FindIndexBackward(newViewIndex - 1, vs, true);

                        // With frozen panes, a centred start before the split row or column is
                        // raised to the split's view index, so the scrolling pane never starts
                        // inside the frozen area.
                        if (view.FreezePanes)
                        {
                            int scrollSplitPane = (isHorizontal ? view.SplitColumn : view.SplitRow);
                            if (scrollSplitPane > 0 && scrollSplitPane > model.GetModelIndex(newViewIndex))
                            {
                                scrollSplitPane = model.GetViewIndex(scrollSplitPane);
                                if (scrollSplitPane < 0) scrollSplitPane = ~scrollSplitPane;
                                newViewIndex = scrollSplitPane;
                            }
                        }
                    }
                }
                scrollMode = ScrollMode.TopLeft;
            }

            // Both modes ask Viewport.CalculateDisplayRange for the new first index
            // (newViewIndex), the far end (newIndex) and whether the add-new row shows; only the
            // last argument differs, false for TopLeft and true for Nearest. The outputs for the
            // other axis all go into the same local.
            switch (scrollMode)
            {
                case ScrollMode.TopLeft:
                {
                    if (isHorizontal)
                    {
                        int index;
                        Viewport.CalculateDisplayRange(spread, worksheet, viewport, viewport.Row, newViewIndex, displayArea,
                            PaneRow, PaneColumn, out index, out newViewIndex, out index, out newIndex, out showNewRow, false);
                    }
                    else
                    {
                        int index;
                        Viewport.CalculateDisplayRange(spread, worksheet, viewport, newViewIndex, viewport.Column, displayArea,
                            PaneRow, PaneColumn, out newViewIndex, out index, out newIndex, out index, out showNewRow, false);
                    }
                    break;
                }

                case ScrollMode.Nearest:
                {
                    if (isHorizontal)
                    {
                        int index;
                        Viewport.CalculateDisplayRange(spread, worksheet, viewport, viewport.Row, newViewIndex, displayArea,
                            PaneRow, PaneColumn, out index, out newViewIndex, out index, out newIndex, out showNewRow, true);
                    }
                    else
                    {
                        int index;
                        Viewport.CalculateDisplayRange(spread, worksheet, viewport, newViewIndex, viewport.Column, displayArea,
                            PaneRow, PaneColumn, out newViewIndex, out index, out newIndex, out index, out showNewRow, true);
                        // In vertical Nearest mode the two indexes are swapped when the first is
                        // larger, so newViewIndex always holds the smaller one.
                        if (newViewIndex > newIndex)
                        {
                            int temp = newIndex;
                            newIndex = newViewIndex;
                            newViewIndex = temp;
                        }
                    }
                    break;
                }
            }

            ScrollTopLeft(newViewIndex, newIndex, isHorizontal, showNewRow, offset);
            // For a positive offset on the last item, the offset is limited so the last item, plus
            // the add-new row when shown, does not scroll further than needed. Example: last row
            // 40 with 30 available gives at most 10; a 40-pixel row with 50 available and no new
            // row sets the offset to 0.
            if (offset > 0)
            {
                LayoutModel model = isHorizontal ? Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)
                                                 : Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                if (newViewIndex == model.Count - 1)
                {
                    double totalSize = model[newViewIndex].Size + (showNewRow ? Spread.GetNewRowHeight(Spread.ActiveSheet) : 0);
                    double availableSize = isHorizontal ? viewport.DesiredSize.Width - viewport.PaneOffsetX : viewport.DesiredSize.Height - viewport.PaneOffsetY;
                    if (totalSize > availableSize)
                        offset = Math.Min(offset, (int)(showNewRow ? totalSize : totalSize - availableSize));
                    else if (showNewRow)
                        offset = Math.Min(offset, (int)model[newViewIndex].Size);
                    else
                        offset = 0;
                }
            }

            // Layout is re-run and the active pane state is refreshed later, at ContextIdle
            // priority, after the new range has been arranged.
            InvalidateArrange();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateActivePaneStateCore();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);

            return true;
        }

        /// <summary>
        /// Moves the headers, outlines and viewport to the new first index. A horizontal index at
        /// or past the sheet's column count is ignored, and a vertical index at or past the row
        /// count is ignored; one more row is allowed while the add-new row shows. The header along
        /// the scroll axis scrolls; the other header only redraws its selection layer and its
        /// merged-cell content.
        /// </summary>
        private void ScrollTopLeft(int newIndex, int newIndex2, bool isHorizontal, bool showNewRow, double offset)
        {
            Viewport viewport = this.Viewport;

            if (isHorizontal)
            {
                if (newIndex >= viewport.Worksheet.ColumnCount)
                    return;

                _columnHeader?.Scroll(_columnHeader.Column, _columnHeader.Column2, newIndex, newIndex2, true, false);
                if (_rowHeader != null)
                {
                    _rowHeader.SelectionLayer?.Refresh();
                    var layer = _rowHeader.MergedCellsContentLayer;
                    if (layer != null)
                    {
                        var ctx = new PaintingContext(_rowHeader);
                        _rowHeader.UpdateDisplayMergedCells(ctx, true);
                        layer.Refresh();
                        // The merged-cell layer is refreshed and then drawn again over the row
                        // header's current range with an unbounded size.
                        layer.Draw(ctx, _rowHeader.Row, _rowHeader.Column, _rowHeader.Row2, _rowHeader.Column2, new Size(Double.MaxValue, Double.MaxValue));
                    }
                }
                _topOutline?.SetLocation(newIndex);
            }
            else
            {
                if (newIndex >= (showNewRow ? viewport.Worksheet.RowCount + 1 : viewport.Worksheet.RowCount))
                    return;

                _rowHeader?.Scroll(_rowHeader.Row, _rowHeader.Row2, newIndex, newIndex2, false, showNewRow);

                var headerViewport = _columnHeader;
                headerViewport?.SelectionLayer?.Refresh();
                if (headerViewport != null)
                {
                    var layer = headerViewport.MergedCellsContentLayer;
                    if (layer != null)
                    {
                        var ctx = new PaintingContext(headerViewport);
                        headerViewport.UpdateDisplayMergedCells(ctx, true);
                        layer.Refresh();
                        layer.Draw(ctx, headerViewport.Row, headerViewport.Column, headerViewport.Row2, headerViewport.Column2, new Size(Double.MaxValue, Double.MaxValue));
                    }
                }

                _leftOutline?.SetLocation(newIndex);

            }

            viewport.Scroll(
                isHorizontal ? viewport.Column : viewport.Row,
                isHorizontal ? viewport.Column2 : viewport.Row2,
                newIndex, newIndex2, isHorizontal, showNewRow, offset);

            // If this pane owns the corner, only the corner is invalidated. Otherwise, a pane
            // below the first row invalidates the top-left pane's corner when that pane's viewport
            // shows no rows or no columns.
            if (this._sheetCorner != null)
            {
                this._sheetCorner.InvalidateVisual();
                return;
            }

            if (PaneRow > 0)
            {
                var topLeftSpreadSheetPane = (SpreadsheetPane)this.Spread.GetPane(0, 0);
                Viewport topLeftViewport = topLeftSpreadSheetPane.Viewport;
                if (topLeftViewport.Row > topLeftViewport.Row2 || topLeftViewport.Column > topLeftViewport.Column2)
                {
                    topLeftSpreadSheetPane._sheetCorner?.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Key events go to the shapes layer only while the worksheet has selected drawing objects;
        /// otherwise this pane does nothing with them.
        /// </summary>
        internal override void ProcessPreviewKeyDown(KeyEventArgs e)
        {
            var viewport = Viewport;
            T.Worksheet worksheet = viewport.Worksheet;

            if (worksheet.Drawing.ContainsSelectedDrawingObjects)
                viewport.ShapesLayer.ProcessPreviewKeyDown(e);
        }

        internal override void ProcessPreviewKeyUp(KeyEventArgs e)
        {
            var viewport = Viewport;
            T.Worksheet worksheet = viewport.Worksheet;

            if (worksheet.Drawing.ContainsSelectedDrawingObjects)
                viewport.ShapesLayer.ProcessPreviewKeyUp(e);
        }

        /// <summary>
        /// Refreshes the header selection layer of the column header in every pane of the grid, not
        /// only in this one; panes without a column header are skipped.
        /// </summary>
        private void InvalidateColumnHeaderSelection()
        {
            var layoutManager = Spread.ActiveSheet.LayoutManager;
            int vc = layoutManager.GetVerticalPaneCount();
            int hc = layoutManager.GetHorizontalPaneCount();
            for (int r = 0; r < vc; r++)
            {
                for (int c = 0; c < hc; c++)
                {
                    var pane = (SpreadsheetPane)this.Spread.GetPane(r, c);
                    pane._columnHeader?.HeaderSelectionLayer.Refresh();
                }
            }
        }

        /// <summary>
        /// Same walk over all panes as InvalidateColumnHeaderSelection, refreshing row header
        /// selection layers instead.
        /// </summary>
        private void InvalidateRowHeaderSelection()
        {
            var layoutManager = Spread.ActiveSheet.LayoutManager;
            int vc = layoutManager.GetVerticalPaneCount();
            int hc = layoutManager.GetHorizontalPaneCount();
            for (int r = 0; r < vc; r++)
            {
                for (int c = 0; c < hc; c++)
                {
                    var pane = (SpreadsheetPane)this.Spread.GetPane(r, c);
                    pane._rowHeader?.HeaderSelectionLayer.Refresh();
                }
            }
        }

        /// <summary>
        /// After the viewport starts editing, header selection in all panes is redrawn according to
        /// the drag-drop mode, and every outline control is disabled until StopEditing enables them
        /// again. Column headers refresh when the Column flag is set. Row headers refresh when Row
        /// is set without Column, or when Column is combined with any other flag. Each refresh is
        /// triggered only if this pane has the matching header.
        /// </summary>
        internal override bool StartEditing(object parameter, Point? mousePos)
        {
            if (this.Viewport.StartEditing(parameter, mousePos))
            {
                var spread = this.Spread;
                DragDropMode dragDropMode = spread._dragDropMode;
                bool columnMode = (dragDropMode & DragDropMode.Column) != 0;
                bool rowMode = (dragDropMode & DragDropMode.Row) != 0;

                if (columnMode && this._columnHeader != null)
                    InvalidateColumnHeaderSelection();

                if ((columnMode && dragDropMode != DragDropMode.Column) || (!columnMode && rowMode))
                {
                    if (this._rowHeader != null)
                        InvalidateRowHeaderSelection();
                }

                SetOutlineEnable(false, spread);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the editing sheet and cell before StopEditingInternal runs, then decides whether
        /// the cell's invalid-data mark can be removed. A Normal result runs the cell's data
        /// validation again. A Restore result counts as valid when the new row is selected or the
        /// cell has no validation, and updates the layer's edit error. Only Normal and Restore go
        /// on to enable the outlines again.
        /// </summary>
        internal override StopEditingResult StopEditing(bool cancel, bool changeSelections, bool arrayFormula)
        {
            var spread = this.Spread;
            var sheet = spread.WorkingWorksheet ?? spread.ActiveSheet;
            int row = spread.ModelEditingRow;
            int column = spread.ModelEditingColumn;

            StopEditingResult result = StopEditingInternal(this.Spread, cancel, changeSelections, arrayFormula);
            bool dataValidationResult = false;

            switch (result)
            {
                case StopEditingResult.Normal:
                    // A negative row, which is the add-new row, counts as not valid, so no mark is
                    // removed for it.
                    dataValidationResult = (row >= 0 ? sheet.DataValidations.Execute(row, column, null).IsValid : false);
                    break;

                case StopEditingResult.Restore:
                {
					dataValidationResult = spread.IsNewRowSelected || (sheet.DataValidations[row, column] == null);
                    var layer = this.Viewport.GetLayer<DataValidationLayer>();
                    layer?.UpdateEditError(false, dataValidationResult);
					break;
                }

                default:
                    return result;
            }

            SetOutlineEnable(true, this.Spread);
            if (dataValidationResult)
            {
				var worksheetUiData = UI.WorksheetUIData.Get(spread, sheet);
				if (worksheetUiData != null)
				{
					int r = row;
					if (spread.IsNewRowSelected)
						r = sheet.DataManager.NewRowPosition == T.NewRowPosition.Top ? 0 : sheet.RowCount;
					if (worksheetUiData.RemoveInvalidCell(r, column))
					{
						worksheetUiData.InvalidateLayout();
						spread.RefreshDataValidationLayer();
					}
				}
            }
            return result;
        }

        /// <summary>
        /// Ends cell editing and reports how it ended. Restore comes from a cancel or from the cell
        /// type's CancelCommand. Cancel comes from a null or error command, or from a new-row value
        /// that fails validation. Normal means an edit command was created and then run. A command
        /// path runs it, removes the editing control and invalidates the cell; a Restore path
        /// removes the control and invalidates a range around the cell; early Cancel returns do
        /// neither.
        /// </summary>
        internal static StopEditingResult StopEditingInternal(
            BelnoRex spread, bool cancel, bool changeSelections, bool arrayFormula)
        {
            var result = StopEditingResult.Normal;

            var sheet = spread.WorkingWorksheet ?? spread.ActiveSheet;
            int row = spread.ModelEditingRow;
            int column = spread.ModelEditingColumn;
            // Uses the formula bar when no in-cell editing control exists; the formula bar itself
            // is never removed later.
            FrameworkElement editingControl = spread.EditingControl ?? spread.FormulaBar;

            T.Commands.Command command = null;
            bool callSetEditingControl = false;
            int invalidationRow2 = -1, invalidationRow = -1, invalidationColumn2 = -1, invalidationColumn = -1;
            if (cancel)
            {
                result = StopEditingResult.Restore;
                command = null;

                int oldRow = spread.EditingRow;
                int oldColumn = spread.EditingColumn;
                // On cancel, the invalidated range is the editing cell widened by one row and one
                // column on each side, as far as the layout models allow. Example: cell (0, 5) in
                // a 100-row sheet gives rows 0..1 and columns 4..6.
                invalidationRow = invalidationRow2 = oldRow;
                invalidationColumn = invalidationColumn2 = oldColumn;

                LayoutModel rowLayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                if (oldRow > 0)
                    --invalidationRow;
                if (invalidationRow2 < rowLayoutModel.Count - 1)
                    ++invalidationRow2;
                LayoutModel columnLayoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                if (invalidationColumn > 0)
                    --invalidationColumn;
                if (invalidationColumn2 < columnLayoutModel.Count - 1)
                    ++invalidationColumn2;

                // With a template, the data validation layer is refreshed only when the edit error
                // actually changed for the active sheet.
                if (spread.DataValidationTemplate != null)
                {
                    if (UpdateEditingError(spread, sheet, oldRow, oldColumn, true))
                    {
                        spread.RefreshDataValidationLayer();
                    }
                }
                callSetEditingControl = true;
            }
            else
            {
                T.Reference mergedCell = T.Reference.Empty;
                // Merged cells are committed through their top-left cell.
                if (row >= 0 && sheet.LayoutManager.FindMergedCell(row, column, out mergedCell))
                {
                    row = mergedCell.Row;
                    column = mergedCell.Column;
                }
                CellData cellData;
                // Row -1 during editing is the add-new row. Its value is committed with a
                // NewDataRowCellEditCommand over the new-row selection's columns when
                // changeSelections is set, and over the single edited column otherwise.
                if (spread.IsEditing && row == -1)
                {
                    cellData = spread.GetNewRowCellData(column);
                    var cellType = cellData != null && cellData.CellType != null ? cellData.CellType : spread.WorkbookInternal.UniversalCellType;
                    var editingData = cellType.GetEditingValue(sheet, row, column, editingControl);
                    int column1, column2;
                    if (changeSelections)
                    {
                        column1 = spread._newRowSelection.Column;
                        column2 = spread._newRowSelection.Column2;
                    }
                    else
                    {
                        column1 = column2 = column;
                    }
                    bool execute = true;
                    // For a bound column, the value is first converted to the data column's type,
                    // using the original text and number format, before validation.
                    if (sheet.DataManager.IsColumnBound(column))
                    {
                        global::GrapeCity.CalcEngine.CellValue cv = new global::GrapeCity.CalcEngine.CellValue();
                        cv.SetValue(editingData.Value);
                        editingData.Value = T.Commands.CellEditCommand.TryCorrectValueByColumnType(sheet, cv,
                            sheet.DataManager.GetDataColumnType(column), editingData.OriginalTex, editingData.NumberFormatId);
                    }
                    if (spread.DataValidationTemplate != null)
                    {
                        string invalidMessage;
                        // A value the data manager rejects is recorded as an invalid cell at the
                        // new row's position, the active pane's validation layer is refreshed, and
                        // nothing is committed.
                        if (!sheet.DataManager.IsValidValue(row, column, editingData.Value, out invalidMessage))
                        {
                            var worksheetUiData = UI.WorksheetUIData.Get(spread, spread.ActiveSheet);
                            if (worksheetUiData != null)
                            {
                                int r = sheet.DataManager.NewRowPosition == T.NewRowPosition.Top ? 0 : sheet.RowCount;
                                worksheetUiData.AddInvalidEdtitingCell(r, column, invalidMessage);
                                spread.GetActivePane(sheet, out int paneRow, out int paneColumn);
                                var pane = spread.GetPane(paneRow, paneColumn)
                                    as SpreadsheetPane;
                                pane.Viewport.GetLayer<DataValidationLayer>().Refresh();
                            }
                            execute = false;
                        }
                    }

                    if (execute)
                    {
                        command = new UI.Commands.NewDataRowCellEditCommand(
                            (UI.WpfWorksheet)sheet, column1, column2, editingData);

                        result = StopEditingResult.Normal;
                    }
                    else
                    {
                        command = null;
                        result = StopEditingResult.Cancel;
                    }
                }
                else
                {
                    cellData = LayoutData.CreateCellDataFromModelIndexes(sheet, row, column, false);
                    var curCellType = cellData != null && cellData.CellType != null ? cellData.CellType : spread.WorkbookInternal.UniversalCellType;
                    T.Commands.Command c = curCellType.GetEditingCommand(
                            sheet, changeSelections ? ~row : row, changeSelections ? ~column : column, arrayFormula, cellData, editingControl);

                    if (c == CellTypes.CellTypeBase.CancelCommand)
                    {
                        result = StopEditingResult.Restore;
                        command = null;
                        callSetEditingControl = true;
                        var layoutData = spread.LayoutData;
                        // An unmerged cell invalidates only its own view cell. A merged cell
                        // invalidates its whole range, converted from model to view indexes.
                        if (mergedCell.IsEmpty())
                        {
                            invalidationRow = layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(row);
                            if (invalidationRow < 0) invalidationRow = ~invalidationRow;
                            invalidationRow2 = invalidationRow;

                            invalidationColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(column);
                            if (invalidationColumn < 0) invalidationColumn = ~invalidationColumn;
                            invalidationColumn2 = invalidationColumn;
                        }
                        else
                        {
                            invalidationRow = mergedCell.Row;
                            invalidationRow2 = mergedCell.Row2;
                            invalidationColumn = mergedCell.Column;
                            invalidationColumn2 = mergedCell.Column2;
                            layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndexes(ref invalidationRow, ref invalidationRow2);
                            layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndexes(ref invalidationColumn, ref invalidationColumn2);
                        }
                    }
                    else if (c == null)
                    {
                        return StopEditingResult.Cancel;
                    }
                    else if (c is CellTypes.ErrorUICommand error)
                    {
                        // The error command runs against the workbook. If editing happened on
                        // another sheet, that sheet is activated and the view and layout are
                        // rebuilt before Cancel is returned.
                        error.Execute(sheet.Workbook);
                        if (sheet != spread.ActiveSheet)
                        {
                            ((T.ISheet)sheet).Activate();
                            spread.UpdateView(true);
                            spread.UpdateLayout();
                        }
                        return StopEditingResult.Cancel;
                    }
                    else
                    {
                        result = StopEditingResult.Normal;
                        command = c;
                    }
                }
            }

            if (command != null)
            {
                // The old editing cell is read before SetEditingControl(-1, -1, null) is called,
                // and is invalidated with the Data category after the command runs.
                int oldRow = spread.EditingRow;
                int oldColumn = spread.EditingColumn;
                spread.SetEditingControl(-1, -1, null);
                if (sheet.WorkbookSet.CommandManager.Execute(command).Success &&
                    UpdateEditingError(spread, sheet, oldRow, oldColumn, false) && spread.DataValidationTemplate != null)
                {
                    spread.RefreshDataValidationLayer();
                }

                // Any editing control other than the formula bar is detached: taken out of a
                // hosting Panel, which is then collapsed, or removed from the control itself.
                if (editingControl != null && editingControl != spread.FormulaBar)
                {
                    var parent = editingControl.Parent;
                    if (parent is Panel panel)
                    {
                        panel.Children.Remove(editingControl);
                        panel.Visibility = Visibility.Collapsed;
                    }
                    else if (parent == spread)
                    {
                        spread.RemoveControls(editingControl);
                    }
                }
                spread.Invalidate(sheet, oldRow, oldColumn, oldRow, oldColumn, false,
                    T.UI.ActionCategory.Data);
            }
            else if (callSetEditingControl)
            {
                if (editingControl != null && editingControl != spread.FormulaBar)
                {
                    var parent = editingControl.Parent;
                    if (parent is Panel panel)
                    {
                        panel.Children.Remove(editingControl);
                        panel.Visibility = Visibility.Collapsed;
                    }
                    else if (parent == spread)
                    {
                        spread.RemoveControls(editingControl);
                    }
                }

                spread.SetEditingControl(-1, -1, null);

                // If the cancelled edit was on another sheet, that sheet is activated again after
                // PostponeUpdateView is turned off, and layout is updated.
                if (sheet != spread.ActiveSheet)
                {
                    spread.PostponeUpdateView = false;
                    ((T.ISheet)sheet).Activate();
                    spread.UpdateLayout();
                }

                // Only a range that is not inverted is invalidated.
                if (invalidationRow <= invalidationRow2 && invalidationColumn <= invalidationColumn2)
                    spread.Invalidate(sheet, invalidationRow, invalidationColumn,
                        invalidationRow2, invalidationColumn2, false,
                        T.UI.ActionCategory.Data);
            }

            return result;
        }

        /// <summary>
        /// Updates the edit error on the active pane's data validation layer only when the editing
        /// sheet is the active sheet and the control has created its panes, and returns the layer's
        /// result. In any other case it returns false.
        /// </summary>
        private static bool UpdateEditingError(BelnoRex spread, T.Worksheet editingWorksheet, int currentEditingRow, int currentEditingColumn,  bool isEditingErrorOnly)
        {
            if (spread.ActiveSheet == editingWorksheet && spread.ControlsCreated)
            {
                spread.GetActivePane(editingWorksheet, out int paneRow, out int paneColumn);
				return (spread.GetPane(paneRow, paneColumn)
					as SpreadsheetPane).Viewport.DataValidationLayer.UpdateEditError(false, true);
			}
			return false;
		}

        /// <summary>
        /// Enables or disables the outline controls of every pane. Before the control has created
        /// its panes it does nothing.
        /// </summary>
        internal static void SetOutlineEnable(bool enable, BelnoRex spread)
        {
            if (spread.ControlsCreated)
            {
                var lm = spread.ActiveSheet.LayoutManager;
                for (int paneRow = 0, vcnt = lm.GetVerticalPaneCount(); paneRow < vcnt; paneRow++)
                {
                    for (int paneColumn = 0, hcnt = lm.GetHorizontalPaneCount(); paneColumn < hcnt; paneColumn++)
                    {
                        var pane = (SpreadsheetPane)spread.GetPane(paneRow, paneColumn);
                        pane._leftOutline?.SetEnable(enable);
                        pane._topOutline?.SetEnable(enable);
                    }
                }
            }
		}

		/// <summary>
		/// Adds the top outline band and its 3-pixel header gap to a worksheet height. The outline
		/// is measured against 10000 by 10000, so its natural height is used. Example: outline 16
		/// and sheet 400 give 419; with no outline the height is returned unchanged.
		/// </summary>
		internal override double CalculatePaneHeight(double worksheetHeight)
        {
            UpdateOutlineControls(Viewport.Worksheet);
            var topOutline = _topOutline;
            if (topOutline != null)
            {
                topOutline.Measure(new Size(10000, 10000));
                return topOutline.DesiredSize.Height + 3 + worksheetHeight;
            }
            return worksheetHeight;
        }

        /// <summary>
        /// Mirror of CalculatePaneHeight for the left outline's width. Example: outline 16 and
        /// sheet 600 give 619.
        /// </summary>
        internal override double CalculatePaneWidth(double worksheetWidth)
        {
            UpdateOutlineControls(Viewport.Worksheet);
            var leftOutline = _leftOutline;
            if (leftOutline != null)
            {
                leftOutline.Measure(new Size(10000, 10000));
                return leftOutline.DesiredSize.Width + 3 + worksheetWidth;
            }
            return worksheetWidth;
        }

        /// <summary>
        /// Converts a pane point into viewport coordinates. When the viewport has no rendered area,
        /// it falls back to the column header and then the row header, shifting by that header's
        /// height or width so that the header lies at negative coordinates, as it does above or
        /// left of a viewport. Example: 5 pixels below the top of a 20-pixel column header gives Y
        /// = -15. With nothing rendered, the point is returned unchanged.
        /// </summary>
        private Point TranslatePointToViewport(Point p)
        {
            var viewport = this.Viewport;
            var viewportSize = viewport.RenderSize;
            if (viewportSize.Height > 0 && viewportSize.Width > 0)
            {
                return TranslatePoint(p, viewport);
            }

            var columnHeaderViewport = this._columnHeader;
            var columnHeaderSize = columnHeaderViewport == null ? new Size() : columnHeaderViewport.RenderSize;
            if (columnHeaderSize.Height > 0 && columnHeaderSize.Width > 0)
            {
                p = TranslatePoint(p, columnHeaderViewport);
                p.Y -= _columnHeader.ActualHeight;
                return p;
            }

            var rowHeaderViewport = this._rowHeader;
            var rowHeaderSize = rowHeaderViewport == null ? new Size() : rowHeaderViewport.RenderSize;
            if (rowHeaderSize.Width > 0 && rowHeaderSize.Height > 0)
            {
                p = TranslatePoint(p, rowHeaderViewport);
                p.X -= _rowHeader.ActualWidth;
                return p;
            }

            return p;
        }

        /// <summary>
        /// Returns true when the pointer is over empty space rather than over cells: past the last
        /// displayed column or row, left of the row header, above the column header, or when
        /// nothing in the pane has any size. The reference element is the corner when only it has a
        /// size, else the viewport, else a header shifted as in TranslatePointToViewport.
        /// </summary>
        internal override bool IsGrayArea(MouseEventArgs e)
        {
            var viewport = Viewport;
            Size viewportSize = viewport.RenderSize;
            if (viewportSize.Width == 0 && viewportSize.Height == 0)
                viewportSize = viewport.DesiredSize;

            var rowHeaderViewport = _rowHeader;
            Size rowHeaderSize = rowHeaderViewport == null ? new Size() : rowHeaderViewport.RenderSize;
            var columnHeaderViewport = _columnHeader;
            Size columnHeaderSize = columnHeaderViewport == null ? new Size() : columnHeaderViewport.RenderSize;
            Size cornerSize = _sheetCorner == null ? new Size() : _sheetCorner.RenderSize;

            Point viewportLocalPoint;
            if (viewportSize.Height == 0 && viewportSize.Width == 0 && cornerSize.Width > 0 && cornerSize.Height > 0)
            {
                viewportLocalPoint = e.GetPosition(_sheetCorner);
            }
            else if (viewportSize.Height > 0 && viewportSize.Width > 0)
            {
                viewportLocalPoint = e.GetPosition(viewport);
            }
            else if (columnHeaderSize.Height > 0 && columnHeaderSize.Width > 0)
            {
                viewportLocalPoint = e.GetPosition(_columnHeader);
                viewportLocalPoint.Y -= _columnHeader.ActualHeight;
            }
            else if (rowHeaderSize.Width > 0 && rowHeaderSize.Height > 0)
            {
                viewportLocalPoint = e.GetPosition(_rowHeader);
                viewportLocalPoint.X -= _rowHeader.ActualWidth;
            }
            else
            {
                return true;
            }

            // Points further left than the row header or higher than the column header are outside
            // the grid. Example: a 40-pixel row header and x = -45 count as gray.
            if (viewportLocalPoint.X < -rowHeaderSize.Width || viewportLocalPoint.Y < -columnHeaderSize.Height)
            {
                return true;
            }

            if (viewport.Row == -2)
            {
                viewport.UpdateRowColumn(viewportSize);
            }

            var spread = Spread;
            LayoutData layoutData = spread.LayoutData;
            if (viewportLocalPoint.X >= 0)
            {
                if (viewportSize.Height > 0 && viewportSize.Width > 0)
                {
                    int viewIndex, viewIndex2;
                    viewIndex = viewport.Column;
                    viewIndex2 = viewport.Column2;
                    // Anything at or past the summed width of the displayed columns is gray, and
                    // so is an empty column range.
                    if (viewIndex > viewIndex2 || viewportLocalPoint.X >= layoutData.GetColumnLayoutModel(ViewportType.Cell).GetSize(viewIndex, viewIndex2))
                        return true;
                }
                else if (columnHeaderSize.Height > 0 && columnHeaderSize.Width > 0)
                {
                    int viewIndex, viewIndex2;
                    viewIndex = columnHeaderViewport.Column;
                    viewIndex2 = columnHeaderViewport.Column2;
                    if (viewIndex > viewIndex2 || viewportLocalPoint.X >= layoutData.GetColumnLayoutModel(ViewportType.Cell).GetSize(viewIndex, viewIndex2))
                        return true;
                }
            }

            if (viewportLocalPoint.Y >= 0)
            {
                if (viewportSize.Height > 0 && viewportSize.Width > 0)
                {
                    int viewIndex, viewIndex2;
                    viewIndex = viewport.Row;
                    viewIndex2 = viewport.Row2;
                    if (viewIndex > viewIndex2)
                        return true;
                    double totalSize = layoutData.GetRowLayoutModel(ViewportType.Cell).GetSize(viewIndex, viewIndex2);
                    var worksheet = viewport.GetMajorWorksheet();
                    // On a data-bound sheet that allows new rows, the add-new row's height also
                    // counts as cell area, so a point over that row is not gray.
                    if (worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew)
                        totalSize += spread.GetNewRowHeight(worksheet);
                    if (viewportLocalPoint.Y > totalSize)
                        return true;
                }
                else if (rowHeaderSize.Width > 0 && rowHeaderSize.Height > 0)
                {
                    int viewIndex, viewIndex2;
                    viewIndex = rowHeaderViewport.Row;
                    viewIndex2 = rowHeaderViewport.Row2;
                    double totalSize = layoutData.GetRowLayoutModel(ViewportType.Cell).GetSize(viewIndex, viewIndex2);
                    var worksheet = viewport.GetMajorWorksheet();
                    if (worksheet.IsBindingData() && worksheet.DataManager.DataAllowAddNew)
                        totalSize += spread.GetNewRowHeight(worksheet);
                    if (viewIndex > viewIndex2 || viewportLocalPoint.Y > totalSize)
                        return true;
                }
            }

            return false;
        }

        internal override bool InsideEditingArea(MouseEventArgs mouseEvent)
        {
            return this.Viewport.EditingLayer.InsideEditingArea(mouseEvent);
        }

        /// <summary>
        /// True while this pane runs an interaction, or when another pane holds mouse capture and
        /// reports true. Checking captured != this keeps the method from calling itself on its own
        /// capture.
        /// </summary>
        protected internal override bool IsPreventCancellingAction()
        {
            if (this._interactionConsumer != null)
                return true;

            var captured = Mouse.Captured as Controls.Pane;
            if (captured != null && captured != this && captured.IsPreventCancellingAction())
                return true;

            return false;
        }

        /// <summary>
        /// Picks the InteractionConsumer for a mouse press, in this order. A running interaction
        /// gets the press first. Presses inside another control instance are swallowed. A consumer
        /// provider under the pointer may stop editing and supplies the consumer. Gray area is
        /// ignored. While editing or selecting for a formula, a provider or the formula selection
        /// layer may supply one. Otherwise the selection layer does, after editing is stopped.
        /// Right clicks may open the context menu instead.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.Handled) return;

            var spread = this.Spread;
            bool isModelessSelecting = spread.IsModelessSelecting;

            var viewport = Viewport;
            bool processRightClick = false;
            // A press without the left button is either a right click, ignored during modeless
            // selection, or another button, which is only marked handled while editing.
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    if (isModelessSelecting)
                        return;
                    processRightClick = true;
                }
                else
                {
                    e.Handled = spread.IsEditing;
                    return;
                }
            }
            T.Worksheet worksheet = spread.WorkbookInternal.ActiveSheet;

            if (worksheet.Drawing.ContainsSelectedDrawingObjects)
                spread.InvalidateSelections();

            ConsumerInfo info = null;
            var consumer = this._interactionConsumer;
            if (consumer != null)
            {
                consumer.ProcessMouseDown(e);

                e.Handled = true;
                return;
            }

            // check if click on other spread's control
            object orgSrc = e.OriginalSource;
            var visualElement = orgSrc as DependencyObject;
            if (visualElement != null && TreeHelper.FindVisualParrent<BelnoRex>(visualElement) != spread)
            {
                e.Handled = true;
                return;
            }

            // finish starts true for right clicks, so their consumers end on the press itself
            // instead of waiting for mouse up.
            bool finish = processRightClick;
            Point currentMousePoint = e.GetPosition(this);
            bool triggerVolatileCellsAfterFinished = false;

            IConsumerProvider provider = TreeHelper.FindParent<IConsumerProvider>(orgSrc);
            if (provider != null)
            {
                if (provider.ShouldStopEditing(spread, e))
                {
                    var r = spread.StopCellEditing();
                    // If stopping the edit gives Normal or Cancel, the press is consumed. Any
                    // other result continues, and if the left button is already released, the
                    // press is treated as finished.
                    if (r == StopEditingResult.Normal || r == StopEditingResult.Cancel)
                    {
                        e.Handled = true;
                        return;
                    }

                    triggerVolatileCellsAfterFinished = true;
                    if (!processRightClick && Mouse.LeftButton == MouseButtonState.Released)
                    {
                        e.Handled = true;
                        finish = true;
                    }
                }

                consumer = provider.GetConsumer(e);
                if (consumer != null)
                {
                    if (!finish)
                        finish = consumer.ShouldFinishedByMouseDown(e);
                    StartInteractionConsumer(e, consumer, info, viewport, worksheet, currentMousePoint,
                        triggerVolatileCellsAfterFinished, processRightClick, finish);
                    return;
                }
            }

            if (IsGrayArea(e))
                return;

            bool isEditing = spread.IsEditing;
            // A formula bar that is editing without an editor also sends the press through this
            // branch.
            if (isEditing || isModelessSelecting || (spread.FormulaBar != null && spread.FormulaBar.IsEditingWithoutEditor))
            {
                // Not repeated: the comment in the code explains the right-click suppression.
                if (processRightClick && spread.FormulaSelectionFeauture.InputableRange)
                {
                    // Suppress right-click process while formula bar is in ModeELess mode
                    e.Handled = true;
                    return;
                }

                FormulaSelectionLayer feLayer;

                if (orgSrc is IConsumerProvider)
                {
                    if (((IConsumerProvider)orgSrc).ShouldStopEditing(spread, e))
                    {
                        var r = spread.StopCellEditing(false, false, false, false, true, false, true);
                        if (r == StopEditingResult.Normal || r == StopEditingResult.Cancel)
                        {
                            e.Handled = true;
                            return;
                        }

                        if (!processRightClick && Mouse.LeftButton == MouseButtonState.Released)
                        {
                            e.Handled = true;
                            finish = true;
                        }
                    }
                    consumer = ((IConsumerProvider)orgSrc).GetConsumer(e);
                }
                else if ((feLayer = viewport.GetLayer<FormulaSelectionLayer>()) != null)
                {
                    consumer = feLayer.GetConsumer(e);
                }

                if (consumer != null)
                {
                    StartInteractionConsumer(e, consumer, info, viewport, worksheet, currentMousePoint,
                        triggerVolatileCellsAfterFinished, processRightClick, finish);
                    return;
                }
            }

            // from Normal cell area
            bool selectionLayerEnabled = false;

            // With a provider that does not let the selection layer handle right clicks, a right
            // click only opens the context menu.
            bool showContextMenu = processRightClick && provider != null && !provider.IsAllowSelectionLayerHandleRightClick();
            if (!showContextMenu)
            {
                SelectionLayer selectionLayer = viewport.SelectionLayer as SelectionLayer;
                if (selectionLayer != null)
                {
                    consumer = selectionLayer.GetConsumer(e);
                    selectionLayerEnabled = true;
                }
            }

            if (isEditing)
            {
                // If the control decides to keep editing for this press, nothing else happens.
                if (spread.IsKeepEditing(e))
                    return;

                // A single left or right click while editing raises the worksheet's cell click for
                // the model cell under the pointer, before the edit is stopped.
                info = new ConsumerInfo(currentMousePoint, e.ChangedButton, e.ClickCount);
                UpdateConsumerInfo(currentMousePoint, consumer, info);

                if (worksheet != null && info != null && e.ClickCount == 1 && (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
                {
                    int cellRow, cellCol;
                    Viewport.GetModelIndex(spread, info.CurrentRow, info.CurrentColumn, worksheet, out cellRow, out cellCol);
                    worksheet.OnCellClick(cellRow, cellCol);
                }

                var r = spread.StopCellEditing();
                if (r == StopEditingResult.Normal || r == StopEditingResult.Cancel)
                {
                    e.Handled = true;
                    return;
                }

                if (selectionLayerEnabled)
                {
                    // When TreeHelper.IsBelongTo reports false, the consumer is taken from the
                    // selection layer of the pane the control returns for this viewport's pane
                    // position, after updating the control's layout if it has not created its
                    // panes yet.
                    if (!TreeHelper.IsBelongTo(this.Spread, this.Viewport))
                    {
                        if (!this.Spread.ControlsCreated)
                            this.Spread.UpdateLayout();
                        var targetPane = (SpreadsheetPane)spread.GetPane(this.Viewport.PaneRow, this.Viewport.PaneColumn);
                        viewport = targetPane.Viewport; // for right clicking on float table header layer, CurrentRow/CurrentColumn will be the pane which is clicked, but mouse down processing are happened upon selection layer of active pane
                        var activeSheetSelectionLayer = viewport.SelectionLayer as SelectionLayer; // null when right-clicking on frozen area while formula bar is in edit mode
                        if (activeSheetSelectionLayer != null)
                            consumer = activeSheetSelectionLayer.GetConsumer(e);
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
                triggerVolatileCellsAfterFinished = true;
                if (!processRightClick && Mouse.LeftButton == MouseButtonState.Released)
                {
                    e.Handled = true;
                    finish = true;
                }
            }

            // The context menu opens at the pointer position in control coordinates, and no
            // consumer starts.
            if (showContextMenu)
            {
                this.Spread.OnContextMenu(e.GetPosition(this.Spread));
                return;
            }

            StartInteractionConsumer(e, consumer, info, viewport, worksheet, currentMousePoint,
                triggerVolatileCellsAfterFinished, processRightClick, finish);
        }

        /// <summary>
        /// Starts the given consumer; a null consumer does nothing. On a right click over a cell in
        /// the current selection, or in the new-row selection when that row is selected, the
        /// context menu opens instead. Otherwise the consumer is stored and started; it either
        /// finishes at once, opening the context menu afterwards for a right click, or the pane
        /// captures the mouse so that moves and the release come back to this pane.
        /// </summary>
        private void StartInteractionConsumer(
            MouseButtonEventArgs e, InteractionConsumer consumer, ConsumerInfo info, Viewport viewport, T.Worksheet worksheet,
            Point currentMousePoint, bool triggerVolatileCellsAfterFinished, bool processRightClick, bool finish)
        {
            if (consumer == null)
                return;

            var spread = this.Spread;
            if (info == null)
            {
                info = new ConsumerInfo(currentMousePoint, e.ChangedButton, e.ClickCount);
                UpdateConsumerInfo(currentMousePoint, consumer, info);
            }
            // The volatile-cell flag is set even on existing info, so whether editing was just
            // stopped always reaches the consumer.
            info.TriggerVolatileCellsAfterFinished = triggerVolatileCellsAfterFinished;

            // Selected shapes are deselected when the consumer asks for it, before it starts
            // processing.
            if (worksheet.Drawing.ContainsSelectedDrawingObjects && consumer.ShouldDeselectDrawingObjects())
                viewport.ShapesLayer.DeselectAll();

            if (processRightClick && consumer.IsRequiredCellPosition)
            {
                int row = info.CurrentRow;
                // View indexes are mapped to model indexes only when they are not negative, so
                // header sentinels stay negative when compared with the selection.
                if (row >= 0)
                    row = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(row);

                int column = info.CurrentColumn;
                if (column >= 0)
                    column = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(column);
                if (spread.IsNewRowSelected == false)
                {
                    var view = spread.ActiveSheet.View;
                    if (view.IsBelongToSelection(row, column))
                    {
                        spread.OnContextMenu(e.GetPosition(spread));
                        return;
                    }
                }
                else if (row == NEW_ROW_INDEX)
                {
                    T.Reference newRange = spread._newRowSelection;
                    if (newRange.Column <= column && column <= newRange.Column2)
                    {
                        spread.OnContextMenu(e.GetPosition(spread));
                        return;
                    }
                }
            }

            // ProcessingAction is set only once the control has created its panes;
            // FinishInteractionConsumer and CancelProcessingConsumer set it back to None.
            if (spread.ControlsCreated)
                spread.ProcessingAction = ProcessingAction.Others;
            _interactionConsumer = consumer;
            _consumerInfo = info;
            consumer.StartMouseProcessing(info);

            if (finish)
            {
                consumer.OnFinishedByMouseDown(e);
                FinishInteractionConsumer(null);
                if (processRightClick)
                    this.Spread.OnContextMenu(e.GetPosition(this.Spread));
            }
            else
                CaptureMouse();

            e.Handled = true;
        }

        /// <summary>
        /// Uses the running consumer's cursor if it supplies one and marks the query handled;
        /// otherwise it shows the default selection cursor without handling the event.
        /// </summary>
        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            var interactionConsumer = _interactionConsumer;
            var cursor = interactionConsumer?.GetCursor();
            if (cursor != null)
            {
                e.Cursor = cursor;
                e.Handled = true;
            }
            else
            {
                e.Cursor = _excelSelectionCursor;
            }
        }

        /// <summary>
        /// Does nothing unless the calculation engine reports volatile cells. Those cells are
        /// recalculated; if that reports a change, every pane's viewport is refreshed. The UI
        /// manager is then notified of a data change either way.
        /// </summary>
        internal override void RefreshVolatileCells()
        {
            BelnoRex spread = Spread;
            T.Workbook workbook = spread.WorkbookInternal;
            T.CalculationEngine calculationEngine = ((T.WorkbookBase)workbook).WorkbookSet.CalculationEngine;

            if (calculationEngine.IsVolatileCellsAvailable_ReCheck())
            {
                T.Worksheet worksheet = workbook.ActiveSheet;
                int horizontalVisiblePaneCount = worksheet.LayoutManager.GetHorizontalPaneCount();
                int verticalVisiblePaneCount = worksheet.LayoutManager.GetVerticalPaneCount();

                T.Reference[] oldDisplayRanges = new T.Reference[horizontalVisiblePaneCount * verticalVisiblePaneCount];
                int index = 0;
                for (int r = 0; r < verticalVisiblePaneCount; r++)
                {
                    for (int c = 0; c < horizontalVisiblePaneCount; c++)
                    {
                        var pane = (SpreadsheetPane)spread.GetPane(r, c);
                        Viewport viewport = pane.Viewport;
                        oldDisplayRanges[index] = new T.Reference(viewport.Row, viewport.Column, viewport.Row2, viewport.Column2);

                        index++;
                    }
                }

                if (calculationEngine.TriggerVolatileCells())
                {
                    index = 0;
                    for (int r = 0; r < verticalVisiblePaneCount; r++)
                    {
                        for (int c = 0; c < horizontalVisiblePaneCount; c++)
                        {
                            SpreadsheetPane pane = (SpreadsheetPane)spread.GetPane(r, c);
                            pane.Viewport.Refresh(false);
                            index++;
                        }
                    }
                }
                worksheet.WorkbookSet.UIManager?.NotifyDataChanged();
            }
        }

        /// <summary>
        /// Turns a pane point into the ConsumerInfo fields a consumer reads: the view row and
        /// column under the pointer, whether it is past the right or bottom of the panes, which
        /// half of the cell it is in, plus the pane position, modifier keys and raw position. Row
        /// and column are computed only when the consumer needs a cell position; the other fields
        /// are always set.
        /// </summary>
        private void UpdateConsumerInfo(
            Point currentMousePoint, InteractionConsumer interactionConsumer, ConsumerInfo consumerInfo)
        {
            if (interactionConsumer == null) return;

            if (interactionConsumer.IsRequiredCellPosition)
            {
                int newCurrentRow = -1;
                int newCurrentColumn = -1;
                bool mousePositionIsLeftSideOfCell = false;
                bool mousePositionIsTopSideOfCell = false;
                bool isRightSide = false;
                bool isBottomSide = false;
                var spread = this.Spread;
                var viewport = Viewport;
                Size viewportSize = viewport.RenderSize;
                if (viewport.Row == -2)
                {
                    viewport.UpdateRowColumn(viewportSize);
                }

                T.Worksheet worksheet = viewport.Worksheet;
                T.WorksheetView view = worksheet.View;
                T.LayoutManager layoutManager = worksheet.LayoutManager;
                T.Worksheet majorWorksheet = viewport.GetMajorWorksheet();

                LayoutData layoutData = spread.LayoutData;
                Point viewportLocalPoint = TranslatePointToViewport(currentMousePoint);

                // The pointer is over cell rows when it is at or below the pane offset, or in any
                // pane row after the first. Otherwise it is over the column header or the area
                // above, which the else branch handles.
                if (viewportLocalPoint.Y >= viewport.PaneOffsetY || viewport.PaneRow > 0)
                {
                    bool allowAfterLastRow = interactionConsumer.IsAllowAfterLastRow();
                    // Points below the viewport count only when the consumer allows positions
                    // after the last row. Otherwise the frozen-pane branch below picks an anchor
                    // pane.
                    if (allowAfterLastRow || viewportLocalPoint.Y <= viewportSize.Height)
                    {
                        bool bindingData = majorWorksheet.IsBindingData() && majorWorksheet.DataManager.DataAllowAddNew;
                        LayoutModel rowModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                        int index = viewport.Row;
                        double y = viewportLocalPoint.Y;
                        int verticalVisiblePaneCount = layoutManager.GetVerticalPaneCount();
                        // With frozen row panes, a point below the first pane row is measured in
                        // the last pane row, and a point above a lower pane is measured in pane
                        // row 0, so a drag continues across the freeze line.
                        if (majorWorksheet.View.FreezePanes && verticalVisiblePaneCount > 1)
                        {
                            if (viewport.PaneRow == 0)
                            {
                                if (viewportLocalPoint.Y > viewport.RenderSize.Height)
                                {
                                    var pane = spread.GetPane(verticalVisiblePaneCount - 1, viewport.PaneColumn);
                                    index = ((SpreadsheetPane)pane).Viewport.Row;
                                    y = TranslatePoint(currentMousePoint, ((SpreadsheetPane)pane).Viewport).Y;
                                    isBottomSide = true;
                                }
                            }
                            else if (viewport.PaneRow > 0 && viewportLocalPoint.Y < 0)
                            {
                                var pane = spread.GetPane(0, viewport.PaneColumn);
                                index = ((SpreadsheetPane)pane).Viewport.Row;
                                y = TranslatePoint(currentMousePoint, ((SpreadsheetPane)pane).Viewport).Y;
                            }
                        }
                        // The new-row sentinel is used for a bound sheet whose new row is at the
                        // bottom when the viewport starts at or after the row count, or there are
                        // no rows.
                        if ((rowModel.Count == 0 || viewport.Row == rowModel.Count) && bindingData && viewportLocalPoint.Y <= viewportSize.Height &&
                            majorWorksheet.DataManager.NewRowPosition == T.NewRowPosition.Bottom)
                        {
                            newCurrentRow = NEW_ROW_INDEX;
                        }
                        else
                        {
                            // If the start index is already past the last row, the row count
                            // itself is used; otherwise FindIndex searches from the start index
                            // using the pointer's y.
                            if (index >= rowModel.Count && (bindingData || allowAfterLastRow || y < 0))
                                newCurrentRow = rowModel.Count;
                            else
                                newCurrentRow = rowModel.FindIndex(index, y, (bindingData || allowAfterLastRow || y < 0) == false);

                            // On bound data, a result before the first row with a top new row, or
                            // past the last row with a bottom new row, becomes the new-row
                            // sentinel.
                            if (bindingData)
                            {
                                if ((newCurrentRow < 0 && majorWorksheet.DataManager.NewRowPosition == T.NewRowPosition.Top) ||
                                    (newCurrentRow >= rowModel.Count && majorWorksheet.DataManager.NewRowPosition == T.NewRowPosition.Bottom))
                                {
                                    newCurrentRow = NEW_ROW_INDEX;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside the viewport with frozen panes, the row is searched in an anchor
                        // viewport. That is this pane row's last pane column, or the bottom-right
                        // pane when the point is below this pane or the anchor shows no cells.
                        // With a single pane row and visible cells it is this viewport.
                        if (view.FreezePanes)
                        {
                            int verticalVisiblePaneCount = layoutManager.GetVerticalPaneCount();
                            Viewport anchorPaneViewport;
                            if (verticalVisiblePaneCount > 1 || !viewport.ContainsVisibleCell())
                            {
                                anchorPaneViewport = ((SpreadsheetPane)spread.GetPane(viewport.PaneRow, layoutManager.GetHorizontalPaneCount() - 1)).Viewport;
                                if (viewportLocalPoint.Y > viewport.RenderSize.Height || !anchorPaneViewport.ContainsVisibleCell())
                                {
                                    anchorPaneViewport = ((SpreadsheetPane)spread.GetPane(layoutManager.GetVerticalPaneCount() - 1, layoutManager.GetHorizontalPaneCount() - 1)).Viewport;
                                }
                            }
                            else
                            {
                                anchorPaneViewport = viewport;
                            }

                            Point pointP = TranslatePoint(currentMousePoint, anchorPaneViewport.Pane);
                            Point pointC = anchorPaneViewport == viewport ? viewportLocalPoint : ((SpreadsheetPane)spread.GetPane(anchorPaneViewport.PaneRow, anchorPaneViewport.PaneColumn)).TranslatePointToViewport(pointP);
                            if (pointC.Y < anchorPaneViewport.RenderSize.Height)
                            {
                                // In the first pane row, a consumer that brings back the top-left
                                // area and has not scrolled there yet targets the split row while
                                // the lower panes are scrolled away from it.
                                if (this.PaneRow == 0 && interactionConsumer.IsAutoShowTopLeftViewport && consumerInfo.ScrolledToTop == false)
                                {
                                    int splitRow = view.SplitRow;
                                    if (layoutManager.GetPaneRow(1) != splitRow || layoutManager.GetPaneOffsetY(1) != 0)
                                    {
                                        newCurrentRow = layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(splitRow);
                                    }
                                    else
                                    {
                                        newCurrentRow = layoutData.GetRowLayoutModel(ViewportType.Cell).FindIndex(anchorPaneViewport.Row, pointC.Y, true);
                                    }
                                }
                                else
                                {
                                    newCurrentRow = layoutData.GetRowLayoutModel(ViewportType.Cell).FindIndex(anchorPaneViewport.Row, pointC.Y, true);
                                }

                                if (anchorPaneViewport != viewport)
                                {
                                    isBottomSide = viewportLocalPoint.Y >= viewport.RenderSize.Height;
                                }
                            }
                            else
                            {
                                isBottomSide = true;
                            }
                        }
                        else
                        {
                            isBottomSide = true;
                        }
                    }
                    // mousePositionIsTopSideOfCell is true when the pointer is past the vertical
                    // midpoint of the hit row. Example: bounds Y 100 and height 20 with the
                    // pointer at 115 give 15 > 10, so true.
                    if (newCurrentRow >= 0)
                    {
                        Rect bounds = viewport.GetRangeBounds(new T.Reference(newCurrentRow, viewport.Column, newCurrentRow, viewport.Column), false);
                        mousePositionIsTopSideOfCell = viewportLocalPoint.Y - bounds.Y > bounds.Height / 2;
                    }
                }
                else
                {
                    // Above the cells: over the column header the row becomes the complement of
                    // the header row index, for example header row 0 gives -1, unless merged-cell
                    // selection is ignored, which gives -1. Above the header the row is
                    // Int32.MinValue.
                    bool rowFromHeader = false;
                    if (_columnHeader != null)
                    {
                        Point p = TranslatePoint(currentMousePoint, _columnHeader);
                        if (p.Y < 0)
                        {
                            newCurrentRow = Int32.MinValue;
                            rowFromHeader = true;
                        }
                        else if (p.Y < _columnHeader.ActualHeight)
                        {
                            if (spread._mergedCellSelectionPolicy != MergedCellSelectionPolicy.Ignore)
                            {
                                newCurrentRow = ~layoutData.GetRowLayoutModel(ViewportType.ColumnHeader).FindIndex(0, p.Y, true);
                            }
                            else
                            {
                                newCurrentRow = -1;
                            }
                            rowFromHeader = true;
                        }
                    }

                    // Outside the header with frozen rows, if the lower panes sit exactly at the
                    // split or the frozen rows have no view range, pane row 0 gives -1 and lower
                    // panes step back from their first row by the distance above.
                    if (!rowFromHeader && view.FreezePanes)
                    {
                        int row1, row2;
                        row1 = view.SplitRow;
                        int navigatedRowViewIndex = worksheet.LayoutManager.GetPaneRow(1);
                        row2 = navigatedRowViewIndex - 1;
                        if (row1 > 0)
                        {
                            if ((navigatedRowViewIndex == row1 && worksheet.LayoutManager.GetPaneOffsetY(1) == 0) ||
                                !layoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndexes(ref row1, ref row2))
                            {
                                // VFP does not process mouse drag while cursor is on virtual floating pane
                                if (viewport.PaneRow == 0)
                                {
                                    newCurrentRow = -1;
                                }
                                else
                                {
                                    int anchorRow = viewport.Row;
                                    newCurrentRow = (anchorRow == 0 ? 0 : layoutData.GetRowLayoutModel(ViewportType.Cell).FindIndexBackward(anchorRow - 1, -viewportLocalPoint.Y, false));
                                }
                            }
                        }
                    }
                }

                // calculate column...
                // process like row...
                if (viewportLocalPoint.X >= viewport.PaneOffsetX || viewport.PaneColumn > 0)
                {
                    bool allowAfterLastColumn = interactionConsumer.IsAllowAfterLastColumn();
                    if (allowAfterLastColumn || viewportLocalPoint.X <= viewportSize.Width)
                    {
                        LayoutModel columnLayout = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                        int index = viewport.Column;
                        double x = viewportLocalPoint.X;
                        int horizontalVisiblePaneCount = layoutManager.GetHorizontalPaneCount();
                        // With frozen column panes, a point past the first pane column is measured
                        // in the last pane column, and a point left of a later pane is measured in
                        // pane column 0.
                        if (majorWorksheet.View.FreezePanes && horizontalVisiblePaneCount > 1)
                        {
                            if (viewport.PaneColumn == 0)
                            {
                                if (viewportLocalPoint.X > viewport.RenderSize.Width)
                                {
                                    var pane = spread.GetPane(viewport.PaneRow, horizontalVisiblePaneCount - 1);
                                    index = ((SpreadsheetPane)pane).Viewport.Column;
                                    x = TranslatePoint(currentMousePoint, ((SpreadsheetPane)pane).Viewport).X;
                                    isRightSide = true;
                                }
                            }
                            else if (viewport.PaneColumn > 0 && viewportLocalPoint.X < 0)
                            {
                                var pane = spread.GetPane(viewport.PaneRow, 0);
                                index = ((SpreadsheetPane)pane).Viewport.Column;
                                x = TranslatePoint(currentMousePoint, ((SpreadsheetPane)pane).Viewport).X;
                            }
                        }
                        // As for rows, when the start index is past the last column the column
                        // count is used; otherwise FindIndex searches from the viewport's first
                        // column.
                        if (index >= columnLayout.Count && (allowAfterLastColumn || x < 0))
                            newCurrentColumn = columnLayout.Count;
                        else
                            newCurrentColumn = columnLayout.FindIndex(index, x, (allowAfterLastColumn || x < 0) == false);
                    }
                    else
                    {
                        if (view.FreezePanes)
                        {
                            int horizontalVisiblePaneCount = layoutManager.GetHorizontalPaneCount();
                            Viewport anchorPaneViewport;
                            if (horizontalVisiblePaneCount > 1 || !viewport.ContainsVisibleCell())
                            {
                                anchorPaneViewport = ((SpreadsheetPane)spread.GetPane(layoutManager.GetVerticalPaneCount() - 1, viewport.PaneColumn)).Viewport;
                                if (viewportLocalPoint.X > viewport.RenderSize.Width || !anchorPaneViewport.ContainsVisibleCell())
                                {
                                    anchorPaneViewport = ((SpreadsheetPane)spread.GetPane(layoutManager.GetVerticalPaneCount() - 1, layoutManager.GetHorizontalPaneCount() - 1)).Viewport;
                                }
                            }
                            else
                            {
                                anchorPaneViewport = viewport;
                            }

                            Point pointP = TranslatePoint(currentMousePoint, anchorPaneViewport.Pane);
                            Point pointC = anchorPaneViewport == viewport ? viewportLocalPoint : ((SpreadsheetPane)spread.GetPane(anchorPaneViewport.PaneRow, anchorPaneViewport.PaneColumn)).TranslatePointToViewport(pointP);
                            if (pointC.X < anchorPaneViewport.RenderSize.Width)
                            {
                                if (this.PaneColumn == 0 && interactionConsumer.IsAutoShowTopLeftViewport && consumerInfo.ScrolledToLeft == false)
                                {
                                    int splitColumn = view.SplitColumn;
                                    if (layoutManager.GetPaneColumn(1) != splitColumn || layoutManager.GetPaneOffsetX(1) != 0)
                                    {
                                        newCurrentColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(splitColumn);
                                    }
                                    else
                                    {
                                        newCurrentColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).FindIndex(anchorPaneViewport.Column, pointC.X, true);
                                    }
                                }
                                else
                                {
                                    newCurrentColumn = layoutData.GetColumnLayoutModel(ViewportType.Cell).FindIndex(anchorPaneViewport.Column, pointC.X, true);
                                }

                                if (anchorPaneViewport != viewport)
                                {
                                    isRightSide = viewportLocalPoint.X >= viewport.RenderSize.Width;
                                }
                            }
                            else
                            {
                                isRightSide = true;
                            }
                        }
                        else
                        {
                            isRightSide = true;
                        }
                    }

                    // mousePositionIsLeftSideOfCell is true when the pointer is past the
                    // horizontal midpoint of the hit column. Example: bounds X 0 and width 64 with
                    // the pointer at 40 give true.
                    if (newCurrentColumn >= 0)
                    {
                        Rect bounds = viewport.GetRangeBounds(new T.Reference(viewport.Row, newCurrentColumn, viewport.Row, newCurrentColumn), false);
                        mousePositionIsLeftSideOfCell = viewportLocalPoint.X - bounds.X > bounds.Width / 2;
                    }
                }
                else
                {
                    // Left of the cells: over the row header the column becomes the complement of
                    // the header column index, or -1 when merged-cell selection is ignored; left
                    // of the header it is Int32.MinValue.
                    bool columnFromHeader = false;
                    if (_rowHeader != null)
                    {
                        Point p = TranslatePoint(currentMousePoint, _rowHeader);
                        if (p.X < 0)
                        {
                            newCurrentColumn = Int32.MinValue;
                            columnFromHeader = true;
                        }
                        else if (p.X < _rowHeader.ActualWidth)
                        {
                            if (spread._mergedCellSelectionPolicy != MergedCellSelectionPolicy.Ignore)
                            {
                                newCurrentColumn = ~layoutData.GetColumnLayoutModel(ViewportType.RowHeader).FindIndex(0, p.X, true);
                            }
                            else
                            {
                                newCurrentColumn = -1;
                            }
                            columnFromHeader = true;
                        }
                    }
                    // Outside the row header with frozen columns, the same rules as for rows give
                    // -1 in pane column 0 or step back from a later pane's first column.
                    if (!columnFromHeader && view.FreezePanes)
                    {
                        int column1, column2;
                        column1 = view.SplitColumn;
                        int navigatedColumnViewIndex = worksheet.LayoutManager.GetPaneColumn(1);
                        column2 = navigatedColumnViewIndex - 1;
                        if (column1 > 0)
                        {
                            if ((navigatedColumnViewIndex == column1 && worksheet.LayoutManager.GetPaneOffsetX(1) == 0) ||
                                !layoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndexes(ref column1, ref column2))
                            {
                                // VFP does not process mouse drag while cursor is on virtual floating pane
                                if (viewport.PaneColumn == 0)
                                {
                                    newCurrentColumn = -1;
                                }
                                else
                                {
                                    int anchorColumn = viewport.Column;
                                    newCurrentColumn = (anchorColumn == 0 ? 0 : layoutData.GetColumnLayoutModel(ViewportType.Cell).FindIndexBackward(anchorColumn - 1, -viewportLocalPoint.X, false));
                                }
                            }
                        }
                    }
                }

                consumerInfo.CurrentRow = newCurrentRow;
                consumerInfo.CurrentColumn = newCurrentColumn;
                consumerInfo.IsRightSide = isRightSide;
                consumerInfo.IsBottomSide = isBottomSide;
                // The two flags map to 1 through 4: neither gives 1, left only 2, top only 3, both
                // 4. Example: left true and top false give 2.
                consumerInfo.MousePositionOnCell = (MousePositionOnCellPart)((mousePositionIsLeftSideOfCell ? mousePositionIsTopSideOfCell ? 4 : 2 : mousePositionIsTopSideOfCell ? 3 : 1));
            }

            // These fields are written even when the consumer needs no cell position.
            consumerInfo.PaneRow = this.PaneRow;
            consumerInfo.PaneColumn = this.PaneColumn;
            consumerInfo.IsShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            consumerInfo.IsCtrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            consumerInfo.MousePosition = currentMousePoint;
        }

        /// <summary>
        /// Stops auto-scroll, finishes any running consumer using the release position so it sees
        /// the final cell, releases capture and marks the event handled. After that the hover cell
        /// is updated unless the pointer is over gray area, shapes are deselected if the finished
        /// consumer asked for it, and view or layout updates requested during the gesture are
        /// applied.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            var interactionConsumer = _interactionConsumer;
            // Read before FinishInteractionConsumer clears the consumer, because the deselect step
            // at the end needs it.
            bool disableHoverCell = interactionConsumer != null &&
                                    interactionConsumer.ShouldDeselectDrawingObjects();

            Spread.AutoScrollManager.Stop();
            if (interactionConsumer != null)
            {
                FinishInteractionConsumer(e);
            }
            else
            {
                Spread.ProcessingAction = ProcessingAction.None;
            }

            ReleaseMouseCapture();
            e.Handled = true;

            var viewport = Viewport;
            var spread = Spread;
            var hoverCellLayer = viewport.HoverCellLayer;
            if (hoverCellLayer != null)
            {
                var hoverCellBackground = spread.HoverCellBackground;
                if (hoverCellBackground != null && !IsGrayArea(e))
                    hoverCellLayer.UpdateHoverCell(e.GetPosition(viewport), false);
            }

            if (disableHoverCell && spread.WorkbookInternal.ActiveSheet.Drawing.ContainsSelectedDrawingObjects)
            {
                var shapesLayer = viewport.ShapesLayer;
                shapesLayer.DeselectAll();
            }

            // A pending view update triggers a full invalidate and layout; otherwise a pending
            // layout request only invalidates layout.
            if (Spread.RequiredUpdateView)
            {
                Spread.Invalidate(false, false); // Update whole Viewport for rerendering merged cell. 
                Spread.UpdateLayout();
            }
            else if (Spread.RequireUpdateLayout)
            {
                Spread.InvalidateLayout();
            }
        }

        /// <summary>
        /// Clears the stored consumer and info before telling the consumer, so anything called
        /// during FinishMouseProcessing sees no running interaction. With a mouse event, the info
        /// is recomputed at the release point; with null, as in finish-on-press, the press-time
        /// info is used. Mouse.UpdateCursor then re-queries the cursor, which falls back to the
        /// selection cursor.
        /// </summary>
        private void FinishInteractionConsumer(MouseButtonEventArgs e)
        {
            var info = _consumerInfo;
            var consumer = _interactionConsumer;

            _interactionConsumer = null;
            _consumerInfo = null;
            this.Spread.ProcessingAction = ProcessingAction.None;

            if (e != null)
            {
                UpdateConsumerInfo(e.GetPosition(this), consumer, info);
            }

            consumer.FinishMouseProcessing(info);

            Mouse.UpdateCursor();
        }

        /// <summary>
        /// During an interaction, recomputes ConsumerInfo when the pointer's change from the press
        /// position differs from info.MouseMovedDistance. It then either starts auto-scroll, when
        /// the pointer is beyond an edge the pane can scroll past, or stops it and lets the
        /// consumer handle the move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            var info = this._consumerInfo;
            if (info != null)
            {
                var newPoint = e.GetPosition(this);
                var delta = newPoint - info.MousePosition;
                if (delta != info.MouseMovedDistance)
                {
                    var consumer = _interactionConsumer;
                    this.UpdateConsumerInfo(newPoint, consumer, info);

                    var spread = this.Spread;
                    var viewport = this.Viewport;
                    Size viewportSize = viewport.RenderSize;

                    if (viewport.Column > viewport.Column2 || viewport.Row > viewport.Row2) // when viewport is not arranged properly, only headers occupy the given area
                    {
                        if (this._columnHeader != null)
                            viewportSize.Width = this._columnHeader.ActualWidth;
                        if (this._rowHeader != null)
                            viewportSize.Height = this._rowHeader.ActualHeight;
                    }

                    Point newPoint2 = e.GetPosition(viewport);
                    var worksheet = viewport.Worksheet;
                    bool freezedPane = worksheet.View.FreezePanes;
                    // Pane offsets count as 0 until the viewport's range has been computed.
                    int paneOffsetX = this.Viewport.Row == -2 ? 0 : this.Viewport.PaneOffsetX;
                    int paneOffsetY = this.Viewport.Row == -2 ? 0 : this.Viewport.PaneOffsetY;
                    double eventX = newPoint2.X - paneOffsetX;
                    double eventY = newPoint2.Y - paneOffsetY;
                    bool allowAutoScrollX = false;
                    bool allowAutoScrollY = false;

                    var view = worksheet.View;
                    // Left edge: with a frozen split column, auto-scroll starts only when the
                    // scrolling panes are away from the split, the frozen columns have a view
                    // range, and the drag comes from a later pane or from one that already
                    // scrolled. Without a split it starts only if something lies to the left:
                    // first column above 0 or a non-zero offset.
                    if (eventX < 0)
                    {
                        if (view.FreezePanes && view.SplitColumn > 0)
                        {
                            int horizontalFrozenViewportIndex = (worksheet.LayoutManager.GetPaneColumn(1));
                            int frozenColumn = horizontalFrozenViewportIndex - 1;
                            int splitColumn = view.SplitColumn;
                            if ((horizontalFrozenViewportIndex != splitColumn || worksheet.LayoutManager.GetPaneOffsetX(1) != 0) &&
                                spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndexes(ref splitColumn, ref frozenColumn) &&
                                ((info.CurrentColumn < 0 && (viewport.PaneColumn > 0 || info.ScrolledToLeft)) || (info.CurrentColumn >= 0 && viewport.PaneColumn > 0)))
                            {
                                allowAutoScrollX = true;
                            }
                        }
                        else if (viewport.Column > 0 || paneOffsetX > 0)
                        {
                            allowAutoScrollX = true;
                        }
                    }
                    else if (eventX >= viewportSize.Width - paneOffsetX)
                    {
                        // Right edge with a split: in pane column 0, a consumer that brings back
                        // the top-left area scrolls every scrolling pane back to the split column
                        // the first time. Auto-scroll then starts only when the pointer is also
                        // past the last pane column; later pane columns always allow it.
                        if (view.FreezePanes && view.SplitColumn > 0)
                        {
                            if (this.PaneColumn == 0)
                            {
                                T.LayoutManager lm = worksheet.LayoutManager;
                                if (consumer.IsAutoShowTopLeftViewport && info.ScrolledToLeft == false)
                                {
                                    info.ScrolledToLeft = true;
                                    int splitColumn = view.SplitColumn;
                                    if (info.CurrentColumn >= 0)
                                    {
                                        if (lm.GetPaneColumn(1) != splitColumn || lm.GetPaneOffsetX(1) != 0)
                                        {
                                            int splitRow = view.SplitRow;
                                            for (int r = splitRow > 0 ? 1 : 0, rCount = lm.GetVerticalPaneCount(); r < rCount; r++)
                                            {
                                                spread.ScrollToCell(r, 1, -1, splitColumn, ScrollMode.TopLeft);
                                            }
                                        }
                                    }
                                }

                                var columnHeaderPane = spread.GetPane(this.PaneRow, lm.GetHorizontalPaneCount() - 1);
                                if (e.GetPosition(columnHeaderPane).X >= columnHeaderPane.RenderSize.Width)
                                {
                                    allowAutoScrollX = true;
                                }
                            }
                            else
                            {
                                allowAutoScrollX = true;
                            }
                        }
                        else
                        {
                            // Unsplit: auto-scroll right while columns remain after the last
                            // displayed one, or, in pane column 1 of a frozen sheet or in any
                            // unfrozen sheet, while the displayed columns are wider than the
                            // viewport.
                            double width = viewport.RenderSize.Width;
                            LayoutModel columnLayoutModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                            bool needDisplayExtraColumn = false;
                            if (freezedPane && viewport.PaneColumn == 1 || !freezedPane)
                            {
                                if (columnLayoutModel.GetSize(viewport.Column, viewport.Column2) > width)
                                {
                                    needDisplayExtraColumn = true;
                                }
                            }

                            if (viewport.Column2 < columnLayoutModel.Count - 1 ||
                                needDisplayExtraColumn && columnLayoutModel.GetSize(viewport.Column2) > width - columnLayoutModel.GetSize(viewport.Column, viewport.Column2))
                                allowAutoScrollX = true;
                        }
                    }
                    else
                    {
                        // Inside the viewport, the first frozen pane column keeps auto-scrolling
                        // after info.ScrolledToLeft is set while pane column 1 does not start at
                        // the split column.
                        if (worksheet.View.FreezePanes && this.PaneColumn == 0 &&
                            info.ScrolledToLeft && worksheet.LayoutManager.GetPaneColumn(1) != worksheet.View.SplitColumn)
                        {
                            allowAutoScrollX = true;
                        }
                    }

                    // Rows follow the same rules as columns on the vertical axis, using SplitRow,
                    // pane row indexes and ScrolledToTop.
                    if (eventY < 0)
                    {
                        if (view.FreezePanes && view.SplitRow > 0)
                        {
                            int verticalFrozenViewportIndex = (worksheet.LayoutManager.GetPaneRow(1));
                            int frozenRow = verticalFrozenViewportIndex - 1;
                            int splitRow = view.SplitRow;
                            if ((verticalFrozenViewportIndex != splitRow || worksheet.LayoutManager.GetPaneOffsetY(1) != 0) &&
                                spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndexes(ref splitRow, ref frozenRow) &&
                                ((info.CurrentRow < 0 && (viewport.PaneRow > 0 || info.ScrolledToTop)) || (info.CurrentRow >= 0 && viewport.PaneRow > 0)))
                            {
                                allowAutoScrollY = true;
                            }
                        }
                        else if (viewport.Row > 0 || paneOffsetY > 0)
                        {
                            allowAutoScrollY = true;
                        }
                    }
                    else if (eventY >= viewportSize.Height - paneOffsetY)
                    {
                        if (view.FreezePanes && view.SplitRow > 0)
                        {
                            if (this.PaneRow == 0)
                            {
                                T.LayoutManager lm = worksheet.LayoutManager;
                                if (consumer.IsAutoShowTopLeftViewport && info.ScrolledToTop == false)
                                {
                                    info.ScrolledToTop = true;
                                    int splitRow = view.SplitRow;
                                    if (info.CurrentRow >= 0)
                                    {
                                        if (lm.GetPaneRow(1) != splitRow || lm.GetPaneOffsetY(1) != 0)
                                        {
                                            int splitColumn = view.SplitColumn;
                                            for (int c = splitColumn > 0 ? 1 : 0, cCount = lm.GetHorizontalPaneCount(); c < cCount; c++)
                                            {
                                                spread.ScrollToCell(1, c, splitRow, -1, ScrollMode.TopLeft);
                                            }
                                        }
                                    }
                                }

                                var rowHeaderPane = spread.GetPane(lm.GetVerticalPaneCount() - 1, this.PaneColumn);
                                if (e.GetPosition(rowHeaderPane).Y >= rowHeaderPane.RenderSize.Height)
                                    allowAutoScrollY = true;
                            }
                            else
                            {
                                allowAutoScrollY = true;
                            }
                        }
                        else
                        {
                            LayoutModel rowLayoutModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                            double height = viewport.RenderSize.Height;
                            bool needDisplayExtraRow = false;
                            // The extra-row check is skipped while the viewport shows the add-new
                            // row.
                            if (!viewport.ShowNewRow)
                            {
                                if (freezedPane && viewport.PaneRow == 1 || !freezedPane)
                                {
                                    if (rowLayoutModel.GetSize(viewport.Row, viewport.Row2) > height)
                                    {
                                        needDisplayExtraRow = true;
                                    }
                                }
                            }

                            if (viewport.Row2 < rowLayoutModel.Count - 1 ||
                                needDisplayExtraRow && rowLayoutModel.GetSize(viewport.Row2) > height - rowLayoutModel.GetSize(viewport.Row, viewport.Row2))
                                allowAutoScrollY = true;
                        }
                    }
                    else
                    {
                        if (worksheet.View.FreezePanes && this.PaneRow == 0 &&
                            info.ScrolledToTop && worksheet.LayoutManager.GetPaneRow(1) != worksheet.View.SplitRow)
                        {
                            allowAutoScrollY = true;
                        }
                    }

                    // Auto-scroll starts only along an axis the consumer allows. The consumer's
                    // permissions are copied into info, and the auto-scroll manager calls
                    // OnAutoScrolled on each tick.
                    if ((allowAutoScrollX && consumer.IsAllowHorizontalScroll) ||
                        (allowAutoScrollY && consumer.IsAllowVerticalScroll))
                    {
                        info.IsAllowAutoHorizontalScroll = consumer.IsAllowHorizontalScroll;
                        info.IsAllowAutoVerticalScroll = consumer.IsAllowVerticalScroll;
                        spread.AutoScrollManager.Start(viewport, info, OnAutoScrolled);
                    }
                    else
                    {
                        spread.AutoScrollManager.Stop();
                        consumer.ProcessingMouse(info);
                    }
                }
            }
        }

        /// <summary>
        /// One auto-scroll tick. With frozen panes the scrolling pane (1, 1) drives the scroll,
        /// using 0 on an axis that has a single pane; otherwise the pane that started the
        /// interaction drives it. Its first row and column move by info.IncreaseRows and
        /// info.IncreaseColumns in view space, kept between the split and the sheet size. Sibling
        /// panes sharing that row or column scroll to match, then the driving pane scrolls and the
        /// consumer gets DoScrollTick.
        /// </summary>
        internal void OnAutoScrolled(ConsumerInfo info)
        {
            BelnoRex spread = this.Spread;
            T.Worksheet worksheet = spread.ActiveSheet;

            T.LayoutManager layoutManager = worksheet.LayoutManager;
            int horizontalVisiblePaneCount = layoutManager.GetHorizontalPaneCount();
            int verticalVisiblePaneCount = layoutManager.GetVerticalPaneCount();

            bool freezePanes = worksheet.View.FreezePanes;
            int paneRow2 = freezePanes ? (verticalVisiblePaneCount > 1 ? 1 : 0) : info.PaneRow;
            int paneColumn2 = freezePanes ? (horizontalVisiblePaneCount > 1 ? 1 : 0) : info.PaneColumn;

            Viewport viewport = ((SpreadsheetPane)spread.GetPane(paneRow2, paneColumn2)).Viewport;

            LayoutModel rowModel = spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
            LayoutModel columnModel = spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);

            int paneOffsetX = viewport.PaneOffsetX;
            int paneOffsetY = viewport.PaneOffsetY;

            int paneRow = layoutManager.GetPaneRow(paneRow2);
            int viewIndex = rowModel.GetViewIndex(paneRow);
            if (viewIndex < 0)
                viewIndex = ~viewIndex;
            // Example: first row at view index 10 with IncreaseRows -3 gives view 7, converted
            // back to a model index. A result below SplitRow in a lower frozen pane is raised to
            // SplitRow, and a result past the last row is lowered to RowCount - 1.
            int modelIndex = rowModel.GetModelIndex(Math.Max(0, viewIndex + info.IncreaseRows));
            if (modelIndex != paneRow)
            {
                int min = (freezePanes && paneRow2 > 0) ? worksheet.View.SplitRow : 0;
                if (modelIndex < min)
                    modelIndex = min;
                else if (modelIndex >= worksheet.RowCount)
                    modelIndex = worksheet.RowCount - 1;
            }

            int paneColumn = layoutManager.GetPaneColumn(paneColumn2);
            int viewIndex2 = columnModel.GetViewIndex(paneColumn);
            if (viewIndex2 < 0)
                viewIndex2 = ~viewIndex2;
            int modelIndex2 = columnModel.GetModelIndex(Math.Max(0, viewIndex2 + info.IncreaseColumns));
            if (modelIndex2 != paneColumn)
            {
                int min = (freezePanes && paneColumn2 > 0) ? worksheet.View.SplitColumn : 0;
                if (modelIndex2 < min)
                    modelIndex2 = min;
                else if (modelIndex2 >= worksheet.ColumnCount)
                    modelIndex2 = worksheet.ColumnCount - 1;
            }

            // Other panes in the driving pane row scroll to the new first row while keeping their
            // own first column; a frozen first pane column is skipped when a split column exists.
            if (horizontalVisiblePaneCount > 1 && modelIndex != paneRow)
            {
                int minPane = (freezePanes && worksheet.View.SplitColumn > 0) ? 1 : 0;
                for (int c = minPane; c < horizontalVisiblePaneCount; c++)
                {
                    if (c != paneColumn2)
                        spread.ScrollToCell(paneRow2, c, modelIndex, layoutManager.GetPaneColumn(c), ScrollMode.TopLeft, true);
                }
            }

            // Likewise, other panes in the driving pane column take the new first column, skipping
            // a frozen first pane row.
            if (verticalVisiblePaneCount > 1 && modelIndex2 != paneColumn)
            {
                int minPane = (freezePanes && worksheet.View.SplitRow > 0) ? 1 : 0;
                for (int r = minPane; r < verticalVisiblePaneCount; r++)
                {
                    if (r != paneRow2)
                        spread.ScrollToCell(r, paneColumn2, layoutManager.GetPaneRow(r), modelIndex2, ScrollMode.TopLeft, true);
                }
            }

            // The driving pane also scrolls when only an offset remains. The last two arguments
            // are true for an axis with no movement, and the consumer's tick runs only when a
            // scroll happened.
            if (modelIndex != paneRow || modelIndex2 != paneColumn || paneOffsetX > 0 || paneOffsetY > 0)
            {
                spread.ScrollToCell(paneRow2, paneColumn2, modelIndex, modelIndex2,
                    ScrollMode.TopLeft, info.IncreaseColumns == 0, info.IncreaseRows == 0);

                this._interactionConsumer.DoScrollTick(info);
            }
        }

        /// <summary>
        /// Drops a running interaction without calling the consumer's finish method, unlike
        /// FinishInteractionConsumer, and also stops auto-scroll and releases capture.
        /// </summary>
        internal void CancelProcessingConsumer()
        {
            if (this._interactionConsumer != null)
            {
                this._interactionConsumer = null;
                this._consumerInfo = null;
                this.Spread.ProcessingAction = ProcessingAction.None;
                this.Spread.AutoScrollManager.Stop();
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The getter never returns null: a missing value is replaced by an empty array on first
        /// read, and assigning null only resets it to that empty array on the next read.
        /// </summary>
        internal T.Table[] OnHeaderTables
        {
            get { return _onHeaderTables ?? (_onHeaderTables = Array.Empty<T.Table>()); }
            set { _onHeaderTables = value; }
        }

        internal T.Table ShowingOnHeaderTable
        {
            get { return _showingOnHeaderTable; }
            set
            {
                if (_showingOnHeaderTable != value)
                    _showingOnHeaderTable = value;
            }
        }

        /// <summary>
        /// When the pane is removed from a parent and is no longer inside it, the viewport's data
        /// validation layer is cleared, if there is one.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (oldParent != null)
            {
                if (!this.IsDescendantOf(oldParent))
                {
                    var dataValidationLayer = this.Viewport.GetLayer<DataValidationLayer>();
                    dataValidationLayer?.Clear();
                }
            }
        }

        private T.Table[] _onHeaderTables;
        private T.Table _showingOnHeaderTable;
    }
}
