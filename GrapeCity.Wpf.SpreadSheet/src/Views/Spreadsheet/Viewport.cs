/*
 * Displays one pane's rectangular window of a worksheet as a WPF panel made of stacked UILayer
 * children, and keeps those layers in step with scrolling, edits and layout changes. The top-left
 * view indices (Row, Column) come from the pane's first model row and column through
 * UpdateRowColumn, or from Scroll. The measure pass then derives the last displayed indices (Row2,
 * Column2, ShowNewRow) through CalculateDisplayRange and paints every layer once through Draw.
 * After that, Refresh repaints a category-filtered sub-range, Scroll shifts layers in place or
 * falls back to a full redraw, and Refresh(bool) drops the created state so the next measure
 * redraws everything. Merged and auto-merged ranges are cached as parallel view-index and
 * model-index arrays that the layers, the floating dropdown button adorner and the printing merge
 * lookup all read.
 */
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    using GrapeCity.Wpf.SpreadSheet.CellTypes;
    using GrapeCity.Wpf.SpreadSheet.Controls;
    using GrapeCity.Wpf.SpreadSheet.UI;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using UIReference = GrapeCity.Spreadsheet.Reference;

    /// <summary>
    /// A panel whose Children are all expected to be UILayer instances, because every loop in this
    /// class casts each child to UILayer. It also arranges the shared dropdown button and
    /// resizing-line adorners, and answers merged-cell queries for printing.
    /// </summary>
    internal class Viewport : Panel, GenericAdorner<FilterButton>.IAdornerLayout, GenericAdorner<ResizingLine>.IAdornerLayout, GrapeCity.Spreadsheet.Printing.IMergeCellSupport
    {
        /// <summary>
        /// A sentinel for Row meaning the top-left cell has not been computed. OnRender,
        /// IsRowFullDisplayed and GetCurrentRow call UpdateRowColumn when they see it,
        /// MeasureOverride returns early and ArrangeOverride returns an empty size. It is -2 rather
        /// than -1 because -1 already stands for the top new-row slot and for whole-row requests in
        /// Refresh.
        /// </summary>
        internal const int INVALID_ROW = -2;
        /// <summary>
        /// A pseudo row index passed to layers' Clear and Draw to address the data-binding new row
        /// instead of a real view row. It sits far above any real row count, so Refresh can tell it
        /// apart from ordinary rows with a single equality test.
        /// </summary>
        internal const int NEW_DATA_ROW = int.MaxValue - 1;
        internal const string NEW_ROW_TEXT = "*";

        private BelnoRex _spread;
        private protected SpreadsheetPane _spreadsheetPane;
        /// <summary>
        /// Merged ranges overlapping the displayed area, in view indices. Entry i describes the
        /// same range as _modelMergedCells[i] in model indices, and UpdateSpanCells keeps the two
        /// arrays index-aligned. Null means no merged cell is displayed; an empty array is never
        /// stored.
        /// </summary>
        private UIReference[] _displayMergedCells;
        private UIReference[] _modelMergedCells;
        /// <summary>
        /// Auto-merged ranges built by UpdateDisplayMergedCells, in view indices and parallel to
        /// _modelAutoMergedCells. Row-direction spans come first and column-direction spans follow,
        /// and both arrays are null when the worksheet reports none.
        /// </summary>
        private UIReference[] _displayAutoMergedCells;
        private UIReference[] _modelAutoMergedCells;
        private GrapeCity.Spreadsheet.Worksheet _worksheet;
        /// <summary>
        /// Filled lazily by the EditingLayer property from the first EditingLayer child found.
        /// </summary>
        private EditingLayer _editingLayer;
        /// <summary>
        /// Created on first access of GridlineStroke from the grid layer's colour and then reused.
        /// Nothing in this class resets it.
        /// </summary>
        private Pen _gridlineStroke;
        /// <summary>
        /// The size measured for the layers, which is the available size minus the border and, for
        /// cell viewports, capped at the content size. ArrangeOverride and ArrangeWithoutCell
        /// arrange the layers in a rectangle of this size.
        /// </summary>
        private Size _layerSize;
        /// <summary>
        /// Cached horizontal and vertical pane offsets in whole units. A value of -1 means stale.
        /// MeasureOverride sets both to -1 at the start of every measure, and the PaneOffsetX and
        /// PaneOffsetY getters recompute them.
        /// </summary>
        private int _paneOffsetX;
        private int _paneOffsetY;
        private int _row;
        private int _column;
        /// <summary>
        /// Cached layout start positions of Row and Column. Any negative value means stale, and the
        /// Row and Column setters store -1 so the next read of OffsetY or OffsetX recomputes it.
        /// </summary>
        private double _offsetY;
        private double _offsetX;
        /// <summary>
        /// Becomes true once MeasureOverride has painted all layers, or has handled a zero-size
        /// measure. Refresh(bool) sets it back to false, so the next measure repaints from scratch.
        /// Partial refreshes and incremental scrolling only act while it is true.
        /// </summary>
        private bool _createdChildControls;
        internal DropdownPopup _dropdownPopup;
        /// <summary>
        /// The single dropdown-button adorner reused for both list data validation and table total
        /// rows. SyncDataValidationFloatingButton creates it, Refresh(bool) removes it from the
        /// pane, and its element's Tag holds the current suggestion list.
        /// </summary>
        internal GenericAdorner<FilterButton> _dvFilterButton;
        internal Size cachedMeasureSize = Size.Empty;
        /// <summary>
        /// Shared by every PaintingContext built on this viewport. Each painting pass brackets its
        /// layer draws between StartPainting and StopPainting on this engine.
        /// </summary>
        private GrapeCity.Spreadsheet.UI.BorderLayoutEngine _borderLayoutEngine;

        /// <summary>
        /// Row is set to INVALID_ROW so the first measure waits for UpdateRowColumn. _offsetX is
        /// set to -1 so OffsetX is computed lazily; _offsetY is already reset by the Row setter.
        /// </summary>
        public Viewport(BelnoRex spread, SpreadsheetPane spreadsheetPane, GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            this._spread = spread;
            this._spreadsheetPane = spreadsheetPane;
            this._worksheet = worksheet;
            this.Cursor = spread.GetDefaultCursor();
            this.Focusable = false;
            this.Row = INVALID_ROW;
            this._offsetX = -1;

            // In print view the viewport is only rendered, so it is excluded from hit testing and
            // receives no mouse input.
            if (spread.ViewMode == ViewMode.Print)
            {
                this.IsHitTestVisible = false;
            }

            // 1 / DpiScaleX is the size of one physical pixel in device-independent units. At 150%
            // scaling DpiScaleX is 1.5, so the border engine receives about 0.667.
            double scale = VisualTreeHelper.GetDpi(this).DpiScaleX;
            this._borderLayoutEngine = new GrapeCity.Spreadsheet.UI.BorderLayoutEngine(worksheet, 1 / scale, false, false);
        }

        /// <summary>
        /// Converts a point in this pane into coordinates relative to the top-left pane. The
        /// heights of all panes above in the same pane column and the widths of all panes to the
        /// left in the same pane row are added. For pane (1,1), with pane (0,1) 100 high and pane
        /// (1,0) 80 wide, (10,10) becomes (90,110).
        /// </summary>
        internal Point MapTopSpreadPoint(Point point)
        {
            int column = this._spreadsheetPane.PaneColumn;
            int row = this._spreadsheetPane.PaneRow;
            for (int r = 0; r < row; r++)
            {
                point.Y += ((FrameworkElement)this._spread.GetPane(r, column)).ActualHeight;
            }
            for (int c = 0; c < column; c++)
            {
                point.X += ((FrameworkElement)this._spread.GetPane(row, c)).ActualWidth;
            }
            return point;
        }

        public Thickness BorderThickness { get; set; }

        public SpreadsheetPane Pane
        {
            get
            {
                return this._spreadsheetPane;
            }
        }

        public bool IsControlsCreated
        {
            get
            {
                return this._createdChildControls;
            }
        }

        internal GrapeCity.Spreadsheet.UI.BorderLayoutEngine BorderLayoutEngine
        {
            get
            {
                return this._borderLayoutEngine;
            }
        }

        public CellsContentLayer CellsContentLayer { get; private set; }

        public FilterLayer FilterLayer { get; private set; }

        /// <summary>
        /// Recomputes the top-left view indices from the pane's first model row and column. When
        /// the view index is hidden, the next visible one is used. Once the layers exist, the
        /// displayed range for renderSize is recomputed as well.
        /// </summary>
        internal void UpdateRowColumn(Size renderSize)
        {
            var viewportType = this.ViewportType;
            var spread = _spread;
            var majorWorksheet = this.GetMajorWorksheet();
            var worksheet = this.Worksheet;
            int rowCount = worksheet.RowCount;

            // rowCount becomes the last valid model row index. It stays one past the last row only
            // for a data-bound sheet that adds new rows at the bottom, where that extra index is
            // the new-row slot. Column headers also lose the extra slot.
            if (viewportType == ViewportType.ColumnHeader ||
                !majorWorksheet.IsBindingData() ||
                !majorWorksheet.DataManager.DataAllowAddNew ||
                majorWorksheet.DataManager.NewRowPosition != GrapeCity.Spreadsheet.NewRowPosition.Bottom)
            {
                rowCount--;
            }
            // A column header has a single header row, so its pane row is 0. Other viewports clamp
            // the pane's first model row to the limit computed above.
            int paneRow = viewportType == ViewportType.ColumnHeader ? 0 : Math.Min(majorWorksheet.LayoutManager.GetPaneRow(this.PaneRow), rowCount);
            int row;
            // For cell and row-header viewports bound to data that allows adding rows, the clamp
            // limit grows by one more.
            if (IsDataBinding(viewportType, worksheet))
            {
                var dataManager = GetDataManager(viewportType, worksheet);
                if (dataManager.DataAllowAddNew)
                {
                    rowCount++;
                }
            }
            if (paneRow > rowCount)
            {
                paneRow = rowCount;
            }
            if (viewportType == ViewportType.ColumnHeader)
                row = 0;
            else
            {
                LayoutModel layoutModel = spread.LayoutData.GetRowLayoutModel(viewportType);
                row = layoutModel.GetViewIndex(paneRow);
            }
            this.Row = row < 0 ? ~row : row;
            // The row variable is reused for the column index from here on. A row-header viewport
            // has a single header column, so its column is 0.
            if (viewportType == ViewportType.RowHeader)
                row = 0;
            else
            {
                LayoutModel layoutModel = spread.LayoutData.GetColumnLayoutModel(viewportType);
                // Unlike rows, columns are always clamped to the last real column, because there
                // is no new-column slot.
                int paneColumn = Math.Min(majorWorksheet.LayoutManager.GetPaneColumn(this.PaneColumn), majorWorksheet.ColumnCount - 1);
                row = layoutModel.GetViewIndex(paneColumn);
            }
            this.Column = row < 0 ? ~row : row;
            // Before the first Draw, the measure pass computes the range itself, so only created
            // viewports refresh Row2, Column2 and ShowNewRow here.
            if (_createdChildControls)
            {
                int startRow, startColumn, endRow, endColumn;
                bool showNewRow;
                Viewport.CalculateDisplayRange(spread, majorWorksheet, this, this.Row, this.Column, renderSize, PaneRow, PaneColumn, out startRow, out startColumn, out endRow, out endColumn, out showNewRow);
                this.Row2 = endRow;
                this.Column2 = endColumn;
                this.ShowNewRow = showNewRow;
            }
        }

        /// <summary>
        /// Selects which row and column layout models this viewport reads. The base class is a cell
        /// viewport, and header viewports override it.
        /// </summary>
        internal virtual ViewportType ViewportType
        {
            get { return ViewportType.Cell; }
        }

        public DataValidationLayer DataValidationLayer { get; private set; }

        public GridLineLayer GridLineLayer { get; private set; }

        public BorderLayer BorderLayer { get; private set; }

        public FormulaSelectionLayer FormulaSelectionLayer { get; private set; }

        public UILayer SelectionLayer { get; private set; }

        public ShapesLayer ShapesLayer { get; private set; }

        public TableLayer TableLayer { get; private set; }

        public HoverCellLayer HoverCellLayer { get; set; }

        public ContextualLayer ContextualLayer { get; set; }

        public MergedCellsContentLayer MergedCellsContentLayer { get; private set; }

        /// <summary>
        /// Records the layer in the typed property matching its runtime type; the first matching
        /// case wins. The layer is then appended to Children, so the order of AddLayer calls
        /// decides both z-order and the order in which Draw, Refresh and Scroll visit layers.
        /// </summary>
        internal virtual void AddLayer(UILayer layer)
        {
            switch (layer)
            {
                case FormulaSelectionLayer f:
                    this.FormulaSelectionLayer = f;
                    break;
                case GridLineLayer p:
                    this.GridLineLayer = p;
                    break;
                case BorderLayer b:
                    this.BorderLayer = b;
                    // In print view, when the page setup prints neither gridlines nor headings,
                    // the border layer stops clipping so borders may extend past the viewport
                    // bounds. A SubWorksheet takes its page setup from its owner sheet.
                    if (Spread.ViewMode == ViewMode.Print)
                    {
                        GrapeCity.Spreadsheet.Printing.IPageSetup pageSetup;
                        var sw = Worksheet as GrapeCity.Spreadsheet.SubWorksheet;
                        if (sw != null)
                            pageSetup = ((GrapeCity.Spreadsheet.Worksheet)sw.Owner).PageSetup;
                        else
                            pageSetup = Worksheet.PageSetup;
                        // Leaving the switch here keeps the border layer's default clipping.
                        if (pageSetup.PrintGridlines || pageSetup.PrintHeadings) break;
                        b.ClipToBounds = false;
                    }
                    break;
                case SelectionLayer l:
                    this.SelectionLayer = l;
                    break;
                case HeaderSelectionLayer hsl:
                    this.SelectionLayer = hsl;
                    break;
                case DataValidationLayer dl:
                    this.DataValidationLayer = dl;
                    break;
                case MergedCellsContentLayer mml:
                    this.MergedCellsContentLayer = mml;
                    break;
                case CellsContentLayer ccl:
                    this.CellsContentLayer = ccl;
                    break;
                case TableLayer sl:
                    this.TableLayer = sl;
                    break;
                case FilterLayer fl:
                    this.FilterLayer = fl;
                    break;
                case ShapesLayer shl:
                    this.ShapesLayer = shl;
                    break;
                case HoverCellLayer hcl:
                    this.HoverCellLayer = hcl;
                    break;
                case ContextualLayer ctl:
                    this.ContextualLayer = ctl;
                    break;
            }
            // Layers of any type are added, including those with no typed property. Those still
            // take part in the Draw, Refresh and Scroll loops.
            this.Children.Add(layer);
        }

        /// <summary>
        /// Only Children are removed; the typed layer properties are replaced only when AddLayer is
        /// called again with a layer of that type.
        /// </summary>
        internal void ClearLayers()
        {
            this.Children.Clear();
        }

        internal GrapeCity.Spreadsheet.Worksheet Worksheet
        {
            get { return this._worksheet; }
        }

        /// <summary>
        /// Computes how far the pane's first row is scrolled into itself, but only when the
        /// viewport's top row is that same model row; otherwise the offset is 0. The value is
        /// capped at the row height and rounded half away from zero. For example, with a 20-high
        /// row, a scaled offset of 7.5 gives 8 and an offset of 30 gives 20.
        /// </summary>
        internal int PaneOffsetY
        {
            get
            {
                if (this._paneOffsetY == -1)
                {
                    LayoutModel layoutModel = this.Spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                    int row = this.Row;
                    int modelIndex = layoutModel.GetModelIndex(row);
                    var layoutManager = this.Worksheet.LayoutManager;
                    int paneRow = this.PaneRow;
                    // Compares model indices, so a hidden first pane row, whose top view row maps
                    // to a different model row, yields an offset of 0.
                    if (modelIndex == layoutManager.GetPaneRow(paneRow))
                    {
                        this._paneOffsetY = (int)Math.Round(Math.Min(layoutModel.GetSize(row), (double)layoutManager.GetScaledPaneOffsetY(paneRow)), MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        this._paneOffsetY = 0;
                    }
                }
                return this._paneOffsetY;
            }
        }

        /// <summary>
        /// The horizontal counterpart of PaneOffsetY, working from the column layout model and the
        /// pane's scaled X offset.
        /// </summary>
        internal int PaneOffsetX
        {
            get
            {
                if (this._paneOffsetX == -1)
                {
                    LayoutModel layoutModel = this.Spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                    int column = this.Column;
                    int modelIndex = layoutModel.GetModelIndex(column);
                    var layoutManager = this.Worksheet.LayoutManager;
                    int paneColumn = this.PaneColumn;
                    if (modelIndex == layoutManager.GetPaneColumn(paneColumn))
                    {
                        this._paneOffsetX = (int)Math.Round(Math.Min(layoutModel.GetSize(column), (double)layoutManager.GetScaledPaneOffsetX(paneColumn)), MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        this._paneOffsetX = 0;
                    }
                }
                return this._paneOffsetX;
            }
        }

        /// <summary>
        /// The first displayed view row. Setting it marks the cached OffsetY stale. INVALID_ROW
        /// here forces the next render or measure to recompute the displayed window.
        /// </summary>
        public int Row
        {
            get
            {
                return this._row;
            }
            protected set
            {
                this._row = value;
                this._offsetY = -1;
            }
        }

        /// <summary>
        /// The layout position that maps to y = 0 in this viewport. For any negative Row, the
        /// new-row height is returned negated, so a new row drawn at -height above row 0 lands at
        /// the top edge.
        /// </summary>
        public double VirtualRowOffset
        {
            get
            {
                int row = this.Row;
                if (row >= 0)
                {
                    LayoutModel layoutModel = _spread.LayoutData.GetRowLayoutModel(this.ViewportType);
                    return (layoutModel.GetStartPostion(row));
                }
                else
                {
                    return -(_spread.GetNewRowHeight(Worksheet));
                }
            }
        }
        /// <summary>
        /// Same idea as VirtualRowOffset for columns, but read from the layout model on every call
        /// instead of the OffsetX cache.
        /// </summary>
        public double VirtualColumnOffset
        {
            get
            {
                LayoutModel layoutModel = _spread.LayoutData.GetColumnLayoutModel(this.ViewportType);
                return (layoutModel.GetStartPostion(this.Column));
            }
        }
        public int Column
        {
            get
            {
                return this._column;
            }
            protected set
            {
                this._column = value;
                this._offsetX = -1;
            }
        }

        /// <summary>
        /// The last displayed view row, inclusive; a value below Row means no rows are shown. When
        /// ShowNewRow is true it can equal the row model's Count, which is the bottom new-row slot.
        /// </summary>
        public int Row2
        {
            get;
            protected set;
        }

        public int Column2
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns the cached start position of Column. A negative cache is refilled from the
        /// column layout model first.
        /// </summary>
        public double OffsetX
        {
            get
            {
                double x = this._offsetX;
                if (x < 0)
                {
                    return this._offsetX = this.Spread.LayoutData.GetColumnLayoutModel(this.ViewportType).GetStartPostion(this.Column);
                }
                return x;
            }
        }

        /// <summary>
        /// The offset that also accounts for a partially scrolled first pane column. For example, a
        /// Column starting at 300 with PaneOffsetX 12 gives 312.
        /// </summary>
        public double RenderOffsetX
        {
            get
            {
                return OffsetX + this.PaneOffsetX;
            }
        }

        public double OffsetY
        {
            get
            {
                double y = this._offsetY;
                if (y < 0)
                {
                    return this._offsetY = this.Spread.LayoutData.GetRowLayoutModel(this.ViewportType).GetStartPostion(this.Row);
                }
                return y;
            }
        }

        public double RenderOffsetY
        {
            get
            {
                return this.OffsetY + this.PaneOffsetY;
            }
        }

        public SpreadsheetViewEngine ViewEngine
        {
            get { return (SpreadsheetViewEngine)_spread.ViewEngine; }
        }

        public BelnoRex Spread
        {
            get { return this._spread; }
        }

        /// <summary>
        /// A cell viewport checks its own sheet. A row-header viewport's sheet is a SubWorksheet
        /// whose Owner carries the data binding. Any other type, such as a column header, counts as
        /// unbound.
        /// </summary>
        private static bool IsDataBinding(ViewportType viewportType, GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            switch (viewportType)
            {
                case ViewportType.Cell:
                    break;
                case ViewportType.RowHeader:
                    worksheet = (GrapeCity.Spreadsheet.Worksheet)((GrapeCity.Spreadsheet.SubWorksheet)worksheet).Owner;
                    break;
                default:
                    return false;
            }
            return worksheet.IsBindingData();
        }

        /// <summary>
        /// Uses the same sheet mapping as IsDataBinding and returns null for other viewport types.
        /// Callers reach it only after IsDataBinding or ShowNewRow has established binding.
        /// </summary>
        private static GrapeCity.Spreadsheet.Data.DataManager GetDataManager(ViewportType viewportType, GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            switch (viewportType)
            {
                case ViewportType.Cell:
                    break;
                case ViewportType.RowHeader:
                    worksheet = (GrapeCity.Spreadsheet.Worksheet)((GrapeCity.Spreadsheet.SubWorksheet)worksheet).Owner;
                    break;
                default:
                    return null;
            }
            return worksheet.DataManager;
        }

        /// <summary>
        /// Paints the background only over the displayed rows, columns and new row rather than the
        /// whole panel, and then draws the area border. A zero-width or zero-height viewport paints
        /// nothing.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var rs = this.RenderSize;

            if (rs.Height <= 0 || rs.Width <= 0)
                return;

            int row = this.Row;
            // Rendering can happen before a measure has set the window, so the top-left indices
            // are computed from the render size on demand.
            if (row == Viewport.INVALID_ROW)
            {
                this.UpdateRowColumn(rs);
                row = this.Row;
            }
            int row2 = this.Row2;

            int column = this.Column;
            int column2 = this.Column2;

            if (row <= row2 && column <= column2)
            {
                var spread = this.Spread;
                ViewportType viewportType = this.ViewportType;
                var ld = spread.LayoutData;
                double width = ld.GetColumnLayoutModel(viewportType).GetSize(column, column2);
                double height = ld.GetRowLayoutModel(viewportType).GetSize(row, row2);

                if (this.ShowNewRow)
                {
                    height += spread.GetNewRowHeight(this.Worksheet);
                }

                // Print view leaves the background transparent. Otherwise the fallback order is
                // the panel's own Background, then the spread's normal style brush, then the
                // system window brush.
                if (spread.ViewMode != ViewMode.Print)
                {
                    Brush background = this.Background ?? spread.NormalStyleBrush ?? SystemColors.WindowBrush;
                    dc.DrawRectangle(background, null, new Rect(0, 0, width, height));
                }
                // Passing false realigns a tiled background to the scroll offset without
                // invalidating the visual again, which avoids a render loop.
                this.UpdateBackground(false);
            }
            this.RenderBorder(dc);
        }

        /// <summary>
        /// Draws the area border lines with the skin's stroke, each centred half a thickness inside
        /// the edge. For example, a top thickness of 1 draws at y = 0.5, and a right thickness of 2
        /// on a 200-wide viewport draws at x = 199. Nothing is drawn before the layers exist or in
        /// print view.
        /// </summary>
        private protected void RenderBorder(DrawingContext dc)
        {
            if (!this.IsControlsCreated)
                return;

            var spread = this.Spread;
            if (spread.ViewMode == ViewMode.Print) return;

            var rs = this.RenderSize;
            int rowStart = this.Row;
            int rowEnd = this.Row2;
            var viewport = this.ViewportType;
            var ld = spread.LayoutData;
            double height = rs.Height;
            double rowLayoutSize = rowStart > rowEnd ? 0 : ld.GetRowLayoutModel(viewport).GetSize(rowStart, rowEnd);
            if (this.ShowNewRow)
            {
                rowLayoutSize += spread.GetNewRowHeight(this.Worksheet);
            }
            // The top and left lines stop where the content ends when it is shorter than the
            // panel, so they do not run across empty space.
            double cacheHeight = Math.Min(height, rowLayoutSize);
            int colStart = this.Column;
            int colEnd = this.Column2;
            double width = rs.Width;
            double colLayoutSize = colStart > colEnd ? 0 : ld.GetColumnLayoutModel(viewport).GetSize(colStart, colEnd);
            double cacheWidth = Math.Min(width, colLayoutSize);

            Thickness borderThickness = this.BorderThickness;

            Pen borderPen = spread.SpreadSkin.AreaBorderStroke;

            double dist = borderThickness.Top;
            if (dist > 0)
            {
                dist /= 2;
                dc.DrawLine(borderPen, new Point(0, dist), new Point(cacheWidth, dist));
            }
            dist = borderThickness.Left;
            if (dist > 0)
            {
                dist /= 2;
                dc.DrawLine(borderPen, new Point(dist, 0), new Point(dist, cacheHeight));
            }
            dist = borderThickness.Right;
            if (dist > 0)
            {
                // A cell viewport always draws its right edge full height. A header draws it only
                // when its columns fit within the width, and then only as tall as its rows.
                if (viewport == ViewportType.Cell || colLayoutSize <= width)
                {
                    dist = rs.Width - dist / 2;
                    dc.DrawLine(borderPen, new Point(dist, 0), new Point(dist, viewport == ViewportType.Cell ? rs.Height : cacheHeight));
                }
            }
            dist = borderThickness.Bottom;
            // The bottom line is drawn only when all displayed rows, including the new row, fit
            // within the height.
            if (dist > 0 && rowLayoutSize <= height)
            {
                dist = rs.Height - dist / 2;
                dc.DrawLine(borderPen, new Point(0, dist), new Point(viewport == ViewportType.Cell ? rs.Width : cacheWidth, dist));
            }
        }

        public int PaneColumn { get { return this._spreadsheetPane.PaneColumn; } }

        public int PaneRow { get { return this._spreadsheetPane.PaneRow; } }

        internal virtual ViewportData CreateViewportData()
        {
            var spread = _spread;
            var worksheet = this.Worksheet;
            if (spread.ViewMode == ViewMode.Print)
            {
                GrapeCity.Spreadsheet.Printing.IPageSetup pageSetup = worksheet.PageSetup;
                // In print view the viewport data is limited to the currently displayed range;
                // otherwise it gets an empty reference.
                return new PrintingViewportData(worksheet, spread, this.BorderLayoutEngine, new UIReference(this.Row, this.Column, this.Row2, this.Column2));
            }
            return new ViewportData(worksheet, spread, this.BorderLayoutEngine, UIReference.Empty);
        }

        /// <summary>
        /// Repaints the layers for a view range after a change of the given category. The range is
        /// clamped to the window and widened for text overflow and merged cells. Before the layers
        /// exist, only a DisplayAreaAfterMeasure request has an effect, and it resets the grid
        /// layer. Every painting branch ends with InvalidateMeasure so the layers re-measure.
        /// </summary>
        internal void Refresh(int row, int column, int row2, int column2, GrapeCity.Spreadsheet.UI.ActionCategory category)
        {
            if (_createdChildControls)
            {
                PaintingContext context;
                int p1, p2, p3, p4, column1, columnEnd;
                Size availableSize = new Size(double.MaxValue, double.MaxValue);
                var worksheet = this.Worksheet;

                // A request for the new row itself paints just that slot across the given columns
                // through the layer loop below.
                if (this.ShowNewRow && row == Viewport.NEW_DATA_ROW)
                {
                    p1 = p2 = row;
                    p3 = column1 = column;
                    p4 = columnEnd = column2;
                    context = new PaintingContext(this);
                }
                else
                {
                    // A row of -1 asks for whole columns, so the range becomes row 0 through Row2;
                    // a column of -1 likewise means whole rows. IntersectWith later raises the
                    // start to the first displayed index.
                    if (row == -1)
                    {
                        row = 0;
                        row2 = this.Row2;
                    }
                    if (column == -1)
                    {
                        column = 0;
                        column2 = this.Column2;
                    }
                    // When the range reaches the last rows, the new row is repainted by a
                    // recursive call. A bottom new row occupies view index Row2, so row2 is pulled
                    // back to exclude it. For example, with Row2 = 20, a request for 18..20
                    // repaints the new row and leaves 18..19.
                    if (this.ShowNewRow && row2 + 1 >= this.Row2)
                    {
                        var dataManager1 = Viewport.GetDataManager(this.ViewportType, worksheet);
                        this.Refresh(Viewport.NEW_DATA_ROW, column, Viewport.NEW_DATA_ROW, column2, category);
                        if (dataManager1.NewRowPosition != GrapeCity.Spreadsheet.NewRowPosition.Top && row2 == this.Row2)
                            row2--;
                    }
                    // A range wholly outside the displayed rows changes nothing visible. Only the
                    // post-measure category still resets the gridlines.
                    if (row > this.Row2 || row2 < this.Row)
                    {
                        if (category == GrapeCity.Spreadsheet.UI.ActionCategory.DisplayAreaAfterMeasure)
                            this.GridLineLayer.Refresh();
                        return;
                    }

                    int oldColumn = column;
                    int oldColumn2 = column2;
                    // The original columns are kept because text-overflow ranges are matched
                    // against the unclamped request.
                    this.IntersectWith(ref row, ref column, ref row2, ref column2);

                    context = new PaintingContext(this);

                    // These are exact matches. A pure data-validation change needs no repaint
                    // here, and a pure shape change only refreshes the shapes layer.
                    switch (category)
                    {
                        case GrapeCity.Spreadsheet.UI.ActionCategory.DataValidation:
                            return;
                        case GrapeCity.Spreadsheet.UI.ActionCategory.Shape:
                            this.ShapesLayer?.Refresh();
                            return;
                    }

                    // After a measure, only gridlines and borders are recalculated and redrawn for
                    // the range, between the border engine's start and stop painting calls.
                    if (category == GrapeCity.Spreadsheet.UI.ActionCategory.DisplayAreaAfterMeasure)
                    {
                        var gridlineLayer = this.GridLineLayer;
                        if (gridlineLayer != null)
                        {
                            context.Viewport.BorderLayoutEngine.StartPainting();
                            CalcHelper.EnsureCalculated(worksheet, row, column, row2, column2);
                            gridlineLayer.Refresh();
                            gridlineLayer.Draw(context, row, column, row2, column2, availableSize);
                            var borderLayer = this.BorderLayer;
                            if (borderLayer != null)
                            {
                                borderLayer.Clear(row, column, row2, column2);
                                borderLayer.Draw(context, row, column, row2, column2, availableSize);
                            }
                            context.Viewport.BorderLayoutEngine.StopPainting();
                        }
                        return;
                    }
                    else if ((category & GrapeCity.Spreadsheet.UI.ActionCategory.Shape) != 0)
                    {
                        // When the shape flag is combined with others, shapes are refreshed first
                        // and the flag is removed. If only Selection remains, the selection path
                        // below replaces any content repaint.
                        this.ShapesLayer?.Refresh();
                        category &= ~GrapeCity.Spreadsheet.UI.ActionCategory.Shape;
                        if (category == GrapeCity.Spreadsheet.UI.ActionCategory.Selection)
                        {
                            this.InvalidateSelection(Spread.IsCustomizedSelectionBackground());
                            return;
                        }
                    }

                    column1 = column;
                    columnEnd = column2;
                    var cellsContentLayer = this.CellsContentLayer;

                    // If overflow arrangement is stale for any row, a partial repaint cannot place
                    // spilling text correctly. The whole viewport is reset instead, keeping Row.
                    if ((category & (GrapeCity.Spreadsheet.UI.ActionCategory.RelayoutPlus | GrapeCity.Spreadsheet.UI.ActionCategory.StringFormat)) != 0 &&
                        cellsContentLayer.ContainsInvalidArrangeOverflowRows())
                    {
                        this.Refresh(false);
                        return;
                    }

                    // Text spilling from a cell in these rows into the requested columns forces
                    // its source and spill columns to be redrawn too. For example, requested
                    // column 5 with text overflowing from column 2 to column 6 widens the range to
                    // columns 2..6.
                    for (int r = row; r <= row2; r++)
                    {
                        var overflowData = cellsContentLayer.GetOverflowData(r);
                        if (overflowData != null)
                        {
                            var intersectRange = overflowData.GetIntersectedRange(oldColumn, oldColumn2);
                            if (!intersectRange.IsEmpty())
                            {
                                if (column1 > intersectRange.Column)
                                    column1 = intersectRange.Column;
                                if (columnEnd < intersectRange.Column2)
                                    columnEnd = intersectRange.Column2;
                            }
                        }
                    }

                    // After widening, the range may still fall entirely outside the displayed
                    // columns, and then nothing is drawn.
                    if (column1 > Column2 || columnEnd < Column)
                        return;

                    if (!this._createdChildControls)
                        return;

                    // Formulas are brought up to date with a margin of two rows and columns on
                    // every side, clamped to the sheet. For example, rows 0..10 of a 100-row sheet
                    // calculate rows 0..12.
                    CalcHelper.EnsureCalculated(worksheet, Math.Max(0, row - 2), Math.Max(0, column1 - 2), Math.Min(worksheet.RowCount - 1, row2 + 2), Math.Min(worksheet.ColumnCount - 1, columnEnd + 2));

                    // Changes to validation, headers or merges can move the active cell's dropdown
                    // button. Table header cells are redrawn only when both the Table and Header
                    // flags are set.
                    if ((category & (GrapeCity.Spreadsheet.UI.ActionCategory.DataValidation | GrapeCity.Spreadsheet.UI.ActionCategory.Header | GrapeCity.Spreadsheet.UI.ActionCategory.Merge)) != 0)
                    {
                        this.SyncDataValidationFloatingButton(true, false, true);

                        if ((category & (GrapeCity.Spreadsheet.UI.ActionCategory.Table | GrapeCity.Spreadsheet.UI.ActionCategory.Header)) == (GrapeCity.Spreadsheet.UI.ActionCategory.Table | GrapeCity.Spreadsheet.UI.ActionCategory.Header))
                        {
                            this.InvalidateTableHeader(row, column, row2, column2);
                        }
                    }

                    // Dropping the cached suggestion list makes the next button sync treat the
                    // active cell as changed.
                    if (this._dvFilterButton != null)
                    {
                        _dvFilterButton.Element.Tag = null;
                    }

                    // p1..p4 is the range used for line layers (gridlines and borders). It can
                    // grow to cover whole merged blocks, while row..columnEnd stays the content
                    // range.
                    p1 = row;
                    p2 = row2;
                    p3 = column1;
                    p4 = columnEnd;
                    // For merge changes, the range is united with every displayed merged block so
                    // old and new merge outlines are both repainted. The result is then clipped to
                    // the displayed end, and the content range widens only within the displayed
                    // window.
                    if ((category & GrapeCity.Spreadsheet.UI.ActionCategory.Merge) != 0)
                    {
                        if (_displayMergedCells != null && this.UnionWithMergedCells(ref p1, ref p3, ref p2, ref p4))
                        {
                            p2 = Math.Min(p2, Row2);
                            p4 = Math.Min(p4, Column2);
                            if (column1 > p3)
                                column1 = Math.Max(p3, Column);
                            if (columnEnd < p4)
                                columnEnd = Math.Min(p4, Column2);
                            if (row > p1)
                                row = Math.Max(p1, Row);
                            if (row2 < p2)
                                row2 = Math.Min(p2, Row2);
                        }

                        // The merged-cell arrays are rebuilt because the merge layout may have
                        // changed, and the merged content layer is reset before the layer loop
                        // draws it again.
                        this.UpdateDisplayMergedCells(context, true);

                        this.MergedCellsContentLayer.Refresh();

                    }
                    else if (this._displayMergedCells != null && this.IsIntersectWithDisplayMergedCells(row, column, row2, column2))
                    {
                        // A non-merge change that touches a displayed merged block rebuilds the
                        // arrays so the block's content is redrawn as a unit.
                        this.UpdateDisplayMergedCells(context, true);
                        this.MergedCellsContentLayer.Refresh();
                    }
                    else
                    {
                        // Otherwise the span arrays are kept and only the auto-merge data is
                        // refreshed.
                        this.UpdateDisplayMergedCells(context, false);
                    }

                }
                // All layer draws in one refresh share a single border painting session.
                context.Viewport.BorderLayoutEngine.StartPainting();

                var children = this.Children;
                for (int i = 0, count = children.Count; i < count; i++)
                {
                    var layer = (UILayer)children[i];
                    // Line layers are cleared over the merge-widened range, but draw only within
                    // the displayed rows. For the new row, they clear and draw just that slot.
                    if (layer is LineLayer)
                    {
                        if (p1 == Viewport.NEW_DATA_ROW)
                        {
                            layer.Clear(Viewport.NEW_DATA_ROW, p3, Viewport.NEW_DATA_ROW, p4);
                            layer.Draw(context, Viewport.NEW_DATA_ROW, p3, Viewport.NEW_DATA_ROW, p4, availableSize);
                            continue;
                        }
                        else
                        {
                            layer.Clear(p1, p3, p2, p4);
                            layer.Draw(context, Math.Max(p1, Row), p3, Math.Min(p2, Row2), p4, availableSize);
                        }
                    }
                    else if (layer is DataValidationLayer)
                    {
                        // The data-validation layer is refreshed only for validation changes, and
                        // only when the sheet's UI data has invalid cells and reports that it
                        // processed some within the range.
                        if ((category & (GrapeCity.Spreadsheet.UI.ActionCategory.DataValidation)) == 0)
                        {
                            continue;
                        }

                        var worksheetUIData = GrapeCity.Wpf.SpreadSheet.UI.WorksheetUIData.Get(this.Spread, worksheet, false);

                        if (worksheetUIData == null || !worksheetUIData.HasInvalideCells || !worksheetUIData.ProcessInvalidCells(row, column1, row2, columnEnd, false))
                        {
                            continue;
                        }

                        layer.Refresh();
                    }
                    else
                    {
                        // Every other layer is cleared and redrawn over the content range,
                        // including the overflow widening.
                        layer.Clear(row, column1, row2, columnEnd);
                        layer.Draw(context, row, column1, row2, columnEnd, availableSize);
                    }
                }

                context.Viewport.BorderLayoutEngine.StopPainting();

                // A relayout that also touches headers redraws the column header's top resizer
                // layer when that layer is empty.
                if ((category & (GrapeCity.Spreadsheet.UI.ActionCategory.RelayoutPlus | GrapeCity.Spreadsheet.UI.ActionCategory.Header)) == (GrapeCity.Spreadsheet.UI.ActionCategory.RelayoutPlus | GrapeCity.Spreadsheet.UI.ActionCategory.Header))
                {
                    this.InvalidateOnTopHeaderResizerLayer();
                }
                // After a selection change, the hover highlight is recomputed at the current mouse
                // position, which the selection may have covered. This only happens when a hover
                // background is configured.
                if ((category & GrapeCity.Spreadsheet.UI.ActionCategory.Selection) != 0)
                {
                    var hoverCellLayer = this.HoverCellLayer;
                    if (hoverCellLayer != null)
                    {
                        var background = Spread.HoverCellBackground;
                        if (background != null)
                        {
                            hoverCellLayer.UpdateHoverCell(Mouse.GetPosition(this), true);
                        }
                    }
                }
                this.InvalidateMeasure();
            }
            else
            {
                // Not-yet-created viewports only reset their gridlines after a measure. The real
                // painting happens in the next Draw.
                if (category == GrapeCity.Spreadsheet.UI.ActionCategory.DisplayAreaAfterMeasure)
                    this.GridLineLayer.Refresh();
            }
        }

        /// <summary>
        /// Redraws every table overlapping the range over the table's full range, so a header
        /// change repaints the whole table styling consistently.
        /// </summary>
        private void InvalidateTableHeader(int row, int column, int row2, int column2)
        {
            if (this.TableLayer != null)
            {
                var context = new PaintingContext(this);

                var worksheet = this.Worksheet;
                foreach (var table in worksheet.Tables.Query(row, column, row2, column2, true))
                {
                    var range = table.Range;

                    this.TableLayer.Clear(range.Row, range.Column, range.Row2, range.Column2);
                    this.TableLayer.Draw(context, range.Row, range.Column, range.Row2, range.Column2, new Size(double.MaxValue, double.MaxValue));
                }
            }
        }

        /// <summary>
        /// A null resizer layer makes the null-conditional count null, which is not equal to 0, so
        /// only an existing but empty layer is drawn. Drawing also requires the header viewport to
        /// have a valid, non-empty row range.
        /// </summary>
        private void InvalidateOnTopHeaderResizerLayer()
        {
            var colHeaderViewport = this.Pane._columnHeader;

            if (colHeaderViewport != null)
            {
                var resizerLayer = colHeaderViewport.HeaderResizerLayerOnTop;
                if (resizerLayer?.Children.Count == 0)
                {
                    var row = colHeaderViewport.Row;
                    var row2 = colHeaderViewport.Row2;
                    if (row != Viewport.INVALID_ROW && row <= row2)
                    {
                        var context = new PaintingContext(colHeaderViewport);
                        resizerLayer.Draw(context, row, colHeaderViewport.Column, row2, colHeaderViewport.Column2, new Size(double.MaxValue, double.MaxValue));
                    }
                }
            }
        }

        /// <summary>
        /// Discards all painted content so the next measure runs Draw again. With updateRowColumn
        /// true, Row becomes INVALID_ROW and the top-left is recomputed too. A viewport that never
        /// painted only has its Row reset.
        /// </summary>
        internal void Refresh(bool updateRowColumn = true)
        {
            if (updateRowColumn)
            {
                this.Row = Viewport.INVALID_ROW;
            }
            if (_createdChildControls)
            {
                var cs = Children;

                for (int i = 0, count = cs.Count; i < count; i++)
                {
                    ((UILayer)cs[i]).Refresh();
                }

                // Clearing the flag and the explicit merge arrays makes the next MeasureOverride
                // take the first-draw path, which rebuilds them. The dropdown adorner is removed
                // from the pane, and the next sync creates a new one.
                this._createdChildControls = false;

                this._modelMergedCells = this._displayMergedCells = null;
                if (this._dvFilterButton != null)
                {
                    this.Pane.RemoveAdorner(this._dvFilterButton);
                    this._dvFilterButton = null;
                }

                this.InvalidateMeasure();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Finds the last displayed row and column that fit availableSize from a start row and
        /// column. It also decides whether the data-binding new row is shown. In nearest mode it
        /// instead picks a start that brings a target beyond the current end fully into view, as
        /// close to the bottom or right edge as possible. Negative search results are bitwise
        /// complements meaning the search ran past the last index, and they are converted before
        /// returning.
        /// </summary>
        internal static void CalculateDisplayRange(BelnoRex spread, GrapeCity.Spreadsheet.Worksheet worksheet, Viewport viewport, int row, int column, Size availableSize, int paneRow, int paneColumn, out int startRow, out int startColumn, out int endRow, out int endColumn, out bool showNewRow, bool nearest = false)
        {
            ViewportType viewportType;
            // Without a viewport, the cell layout models are used and nearest mode is turned off,
            // since nearest mode reads the viewport's current Row2 and Column2.
            if (viewport != null)
            {
                viewportType = viewport.ViewportType;
            }
            else
            {
                viewportType = ViewportType.Cell;
                nearest = false;
            }
            var ld = spread.LayoutData;
            var rowModel = ld.GetRowLayoutModel(viewportType);
            var columnModel = ld.GetColumnLayoutModel(viewportType);

            GrapeCity.Spreadsheet.Data.DataManager dataManager;
            // The new row starts as shown whenever binding allows adding rows. The searches below
            // clear it when its slot does not fit.
            if (Viewport.IsDataBinding(viewportType, worksheet))
            {
                dataManager = Viewport.GetDataManager(viewportType, worksheet);
                showNewRow = dataManager.DataAllowAddNew;
            }
            else
            {
                dataManager = null;
                showNewRow = false;
            }

            if (nearest)
            {
                // A target at or past the current last row scrolls down. h2 is the height left
                // after the target row, using the new-row height when the target is the new-row
                // slot at index Count.
                if (row >= viewport.Row2)
                {
                    double h2 = availableSize.Height - (showNewRow && row == rowModel.Count ? spread.GetNewRowHeight(worksheet) : rowModel[row].Size);
                    // A target that alone fills the height becomes both start and end. The new row
                    // stays shown only if the target is the new-row slot itself.
                    if (h2 <= 0)
                    {
                        startRow = endRow = row;
                        if (endRow < rowModel.Count)
                        {
                            showNewRow = false;
                        }
                    }
                    else
                    {
                        if (row == 0)
                        {
                            // Scrolling to row 0 starts at row 0, or at -1 when the new row sits
                            // on top, so the top slot stays in view.
                            startRow = (showNewRow && dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Top) ? -1 : 0;
                        }
                        else
                        {
                            if (showNewRow && dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Bottom)
                            {
                                // With a bottom new row, the backward search may run past the
                                // first row; its complement is taken and capped at the target.
                                startRow = rowModel.FindIndexBackward(row - 1, h2, false);
                                if (startRow < 0)
                                {
                                    startRow = ~startRow;
                                }
                                if (startRow > row)
                                {
                                    startRow = row;
                                }
                            }
                            else
                            {
                                startRow = Math.Min(row, rowModel.FindIndexBackward(row - 1, h2, true));
                            }

                            var view = worksheet.View;
                            // In a scrolling pane below frozen rows, the start may not move above
                            // the split row. It jumps to the split row's view index, or to the
                            // next visible row when that row is hidden, clamped to the last row
                            // unless a bottom new row exists.
                            if (paneRow > 0 && view.FreezePanes)
                            {
                                int splitRow = view.SplitRow;
                                if (splitRow > 0)
                                {
                                    var mIndex = rowModel.GetModelIndex(startRow);
                                    if (splitRow > mIndex)
                                    {
                                        startRow = rowModel.GetViewIndex(splitRow);
                                        if (startRow < 0)
                                        {
                                            if (showNewRow && dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Bottom)
                                            {
                                                startRow = ~startRow;
                                            }
                                            else
                                            {
                                                startRow = Math.Min(~startRow, rowModel.Count - 1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // If the rows from start to target are taller than the space left, the
                        // start moves one row later. For example, with 20-high rows and h2 = 50, a
                        // start three rows back spans 60, so it advances by one.
                        if (rowModel.GetDistance(startRow, row) > h2)
                        {
                            startRow++;
                        }

                        // With a bottom new row, an end that runs past the last row is
                        // complemented to Count, the new-row slot. An end inside the model means
                        // the new row does not fit.
                        if (showNewRow && dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Bottom)
                        {
                            endRow = rowModel.FindIndex(startRow, availableSize.Height, false);
                            if (endRow < 0)
                            {
                                endRow = ~endRow;
                            }
                            if (endRow < rowModel.Count)
                            {
                                showNewRow = false;
                            }
                        }
                        else
                        {
                            endRow = rowModel.FindIndex(startRow, availableSize.Height, true);
                        }
                    }

                }
                else
                {
                    // A target above the current end scrolls up or stays, so it simply becomes the
                    // start and the end is searched forward.
                    startRow = row;
                    endRow = rowModel.FindIndex(row, availableSize.Height, !showNewRow);
                    if (showNewRow)
                    {
                        if (endRow < 0)
                        {
                            endRow = ~endRow;
                        }
                        if (endRow < rowModel.Count)
                        {
                            showNewRow = false;
                        }
                    }
                }

                if (column >= viewport.Column2)
                {
                    // Columns follow the same plan as rows, without a new-column slot. A target
                    // column wider than the width is shown alone.
                    double scaleScrollingIndex = availableSize.Width - columnModel[column].Size;
                    if (scaleScrollingIndex <= 0)
                    {
                        startColumn = endColumn = column;
                    }
                    else
                    {
                        // The search walks backward from the column before the target with the
                        // width left after the target, and never starts after the target.
                        startColumn = (column == 0) ? 0 : Math.Min(column, columnModel.FindIndexBackward(column - 1, scaleScrollingIndex, true));

                        var view = worksheet.View;
                        // The start of a scrolling pane to the right of frozen columns is held at
                        // the split column.
                        if (paneColumn > 0 && view.FreezePanes)
                        {
                            int splitColumn = view.SplitColumn;
                            if (splitColumn > 0)
                            {
                                int mIndex = columnModel.GetModelIndex(startColumn);
                                if (splitColumn > mIndex)
                                {
                                    startColumn = columnModel.GetViewIndex(splitColumn);
                                    if (startColumn < 0)
                                    {
                                        startColumn = Math.Min(~startColumn, columnModel.Count - 1);
                                    }
                                }
                            }
                        }
                        if (columnModel.GetDistance(startColumn, column) > scaleScrollingIndex)
                        {
                            startColumn++;
                        }
                        endColumn = columnModel.FindIndex(startColumn, availableSize.Width, true);
                    }
                }
                else
                {
                    // A target column before the current end simply becomes the start.
                    startColumn = column;
                    endColumn = columnModel.FindIndex(column, availableSize.Width, true);
                }
            }
            else
            {
                // Outside nearest mode the window starts exactly at row and column, and only the
                // end indices are searched.
                startRow = row;
                endRow = rowModel.FindIndex(row, availableSize.Height, !showNewRow);
                if (showNewRow)
                {
                    if (endRow < 0)
                    {
                        endRow = ~endRow;
                    }
                    if (endRow < rowModel.Count)
                    {
                        showNewRow = false;
                    }
                }

                startColumn = column;
                endColumn = columnModel.FindIndex(column, availableSize.Width, true);
            }

            // Any remaining negative result means the search passed the last index; complementing
            // and subtracting one gives that last index. For example, ~50 becomes 49.
            if (endRow < 0)
            {
                endRow = ~endRow - 1;
            }
            if (endColumn < 0)
            {
                endColumn = ~endColumn - 1;
            }

            // A non-positive size produces an empty window, with the end one before the requested
            // start.
            if (availableSize.Width <= 0)
            {
                endColumn = column - 1;
            }

            if (availableSize.Height <= 0)
            {
                endRow = row - 1;
            }

            // The sheet's UI data can cap how far the view extends.
            var wud = GrapeCity.Wpf.SpreadSheet.UI.WorksheetUIData.Get(spread, worksheet, false);
            if (wud != null)
            {
                if (endRow > wud.MaxViewRow)
                {
                    endRow = wud.MaxViewRow;
                }

                if (endColumn > wud.MaxViewColumn)
                {
                    endColumn = wud.MaxViewColumn;
                }
            }
        }

        /// <summary>
        /// Redraws the selection layer and, on request, the cells' content and merged content for
        /// the displayed window. It returns false when the window is not computed or cannot be
        /// drawn, so callers skip their follow-up work.
        /// </summary>
        internal bool RefreshSelection(bool includeContent)
        {
            int row = this.Row;
            int row2 = this.Row2;
            if (row > Viewport.INVALID_ROW)
            {
                var selectionLayer = this.SelectionLayer;
                // There must be at least one displayed row and column with non-negative ends.
                if (row <= row2 && row2 >= 0 && this.Column2 >= 0)
                {
                    PaintingContext context = null;
                    bool drawNewRow = this.ShowNewRow;
                    Size availableSize = new Size(double.MaxValue, double.MaxValue);

                    if (selectionLayer != null)
                    {
                        selectionLayer.Refresh();
                        // Content is redrawn only for cell viewports: cell content for the window,
                        // then the merged layer. The span arrays are rebuilt first so merged cells
                        // draw in their current shape.
                        if (includeContent && this.ViewportType == ViewportType.Cell)
                        {
                            this.CellsContentLayer.Refresh();
                            context = new PaintingContext(this);
                            UpdateDisplayMergedCells(context, true);

                            if (drawNewRow)
                            {
                                var dataManager = GetDataManager(this.ViewportType, this.Worksheet);
                                // A top new row is drawn as its own slot and rows then start at 0.
                                // A bottom new row is excluded from the main range and drawn after
                                // it.
                                if (dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Top)
                                {
                                    row = 0;
                                    this.CellsContentLayer.Draw(context, Viewport.NEW_DATA_ROW, Column, Viewport.NEW_DATA_ROW, Column2, availableSize);
                                    drawNewRow = false;
                                }
                                else
                                {
                                    row2--;
                                }
                            }
                            this.CellsContentLayer.Draw(context, row, Column, row2, Column2, new Size(double.MaxValue, double.MaxValue));
                            if (drawNewRow)
                            {
                                this.CellsContentLayer.Draw(context, Viewport.NEW_DATA_ROW, Column, Viewport.NEW_DATA_ROW, Column2, availableSize);
                            }
                        }
                    }
                    else
                    {
                        includeContent = false;
                    }

                    // Header viewports always redraw their merged layer. Cell viewports redraw it
                    // only together with content.
                    if (includeContent || this.ViewportType != ViewportType.Cell)
                    {
                        var mergedLayer = this.MergedCellsContentLayer;
                        if (mergedLayer != null)
                        {
                            mergedLayer.Refresh();

                            int column = this.Column;
                            int column2 = this.Column2;
                            if (column <= column2)
                            {
                                if (context == null)
                                {
                                    context = new PaintingContext(this);
                                    UpdateDisplayMergedCells(context, true);
                                }
                                mergedLayer.Draw(context, row, column, row2, column2, this.RenderSize);
                            }
                        }
                    }

                }
                else if (row == 0 && row2 == -1 || this.Column == 0 && this.Column2 == -1)
                {
                    // A window measured with zero height (0..-1) or zero width still has a
                    // selection layer to reset.
                    if (selectionLayer != null)
                    {
                        selectionLayer.Refresh();
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// After a successful selection redraw, the dropdown button is resynced. The active-cell
        /// indicator is hidden outside the active pane, and tables update their header display.
        /// </summary>
        internal void InvalidateSelection(bool includeContent)
        {
            if (this.RefreshSelection(includeContent))
            {
                this.SyncDataValidationFloatingButton(true, false, true);
                if (!this.Pane.IsActivePane)
                {
                    this.DataValidationLayer?.HideActiveIndicator(true);
                }
                this.TableLayer?.UpdateShowingTableOnHeader();
            }
        }

        /// <summary>
        /// Grows the range to the bounding box of itself and every displayed merged block, not only
        /// the overlapping ones, and reports whether anything grew. For example, (5,5)-(5,5) with
        /// merges (3,4)-(6,4) and (10,1)-(10,2) becomes (3,1)-(10,5).
        /// </summary>
        private bool UnionWithMergedCells(ref int row, ref int column, ref int row2, ref int column2)
        {
            bool changed = false;
            foreach (var dispC in this._displayMergedCells)
            {
                if (row > dispC.Row)
                {
                    row = dispC.Row;
                    changed = true;
                }
                if (column > dispC.Column)
                {
                    column = dispC.Column;
                    changed = true;
                }
                if (row2 < dispC.Row2)
                {
                    row2 = dispC.Row2;
                    changed = true;
                }
                if (column2 < dispC.Column2)
                {
                    column2 = dispC.Column2;
                    changed = true;
                }

            }
            return changed;
        }

        /// <summary>
        /// Clamps the range to the displayed window. With no overlap the result is inverted, so
        /// callers check overlap first.
        /// </summary>
        private void IntersectWith(ref int row, ref int column, ref int row2, ref int column2)
        {
            column = Math.Max(column, this.Column);
            column2 = Math.Min(column2, this.Column2);
            row = Math.Max(row, this.Row);
            row2 = Math.Min(row2, this.Row2);
        }
        /// <summary>
        /// An inclusive rectangle overlap test against each displayed merged block, in view
        /// indices.
        /// </summary>
        private bool IsIntersectWithDisplayMergedCells(int row, int column, int row2, int column2)
        {
            foreach (var dispC in this._displayMergedCells)
            {
                if (row2 >= dispC.Row && row <= dispC.Row2 && column2 >= dispC.Column && column <= dispC.Column2)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Optionally rebuilds the explicit merged arrays for the current window, then feeds the
        /// displayed merged blocks and the merged cells found in the four strips beside the window
        /// into a local merged-cell storage. For cell viewports it also rebuilds the auto-merged
        /// arrays and pushes them to the painting context.
        /// </summary>
        internal void UpdateDisplayMergedCells(PaintingContext context, bool reupdateSpanCells)
        {
            // Span cells are re-queried only on request and only once a window exists.
            if (reupdateSpanCells && this.Row != INVALID_ROW)
            {
                this.UpdateSpanCells(context);
            }

            var storage = new GrapeCity.Spreadsheet.Storages.MergedCellStorage(32);
            var displayCells = this._displayMergedCells;
            if (displayCells != null)
            {
                for (int i = 0; i < displayCells.Length; i++)
                {
                    storage.Merge(ref displayCells[i]);
                }
            }

            int r1 = this.Row;
            int r2 = this.Row2;
            int c1 = this.Column;
            int c2 = this.Column2;

            var worksheet = this.Worksheet;
            var worksheetLM = worksheet.LayoutManager;
            int columnCount = worksheet.ColumnCount;
            int rowCount = worksheet.RowCount;

            // Merged cells lying left of, right of, above and below the displayed rectangle are
            // looked up strip by strip. Each strip is skipped when the window already touches that
            // sheet edge.
            if (c1 > 0)
            {
                this.AddModelMergedCells2DisplayMergedCells(worksheetLM, r1, 0, r2, c1 - 1, storage);
            }
            if (c2 + 1 < columnCount)
            {
                this.AddModelMergedCells2DisplayMergedCells(worksheetLM, r1, c2 + 1, r2, columnCount, storage);
            }

            if (r1 > 0)
            {
                this.AddModelMergedCells2DisplayMergedCells(worksheetLM, 0, c1, r1 - 1, c2, storage);
            }
            if (r2 + 1 < rowCount)
            {
                this.AddModelMergedCells2DisplayMergedCells(worksheetLM, r2 + 1, c1, rowCount - 1, c2, storage);
            }

            var viewportType = this.ViewportType;
            if (viewportType == GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell)
            {
                // The bottom new-row slot is not a sheet row, so it is excluded from the
                // auto-merge query.
                if (this.ShowNewRow)
                {
                    r2--;
                }

                var layoutModel = this.Spread.LayoutData.GetRowLayoutModel(viewportType);
                var columnLayoutModel = this.Spread.LayoutData.GetColumnLayoutModel(viewportType);
                var tsheetView = worksheet.View;

                // With frozen panes, a window that ends before the split is extended one model
                // column or row past its end. The complement and clamp give the next visible
                // index. For example, with SplitColumn 5 and a last column at model 3, the end
                // becomes the view index of model 4.
                if (tsheetView.FreezePanes)
                {
                    int splitColumn = tsheetView.SplitColumn;
                    if (splitColumn > 0)
                    {
                        var index = columnLayoutModel.GetModelIndex(c2);
                        if (splitColumn > index)
                        {
                            c2 = columnLayoutModel.GetViewIndex(index + 1);
                            if (c2 < 0)
                            {
                                c2 = Math.Min(~c2, columnLayoutModel.Count - 1);
                            }
                        }
                    }

                    splitColumn = tsheetView.SplitRow;
                    if (splitColumn > 0)
                    {
                        var index = layoutModel.GetModelIndex(r2);
                        if (splitColumn > index)
                        {
                            r2 = layoutModel.GetViewIndex(index + 1);
                            if (r2 < 0)
                            {
                                r2 = Math.Min(~r2, layoutModel.Count - 1);
                            }
                        }
                    }
                }

                // The auto-merge query works in model indices. The first rowMergedCount results
                // are row-direction spans on one row, and the rest are column-direction spans in
                // one column.
                var autoMergedCells = worksheet.ProcessAutoMergedCells_ReCheck(layoutModel.GetModelIndex(r1), columnLayoutModel.GetModelIndex(c1), layoutModel.GetModelIndex(r2), columnLayoutModel.GetModelIndex(c2), true, out int rowMergedCount);
                if (autoMergedCells != null)
                {
                    var autoMCcount = autoMergedCells.Count;
                    var displayAutoMergedCells = new List<UIReference>();
                    var modelAutoMergedCells = new List<UIReference>();

                    int i = 0;
                    // A row-direction span is kept only if its row is visible and some of its
                    // columns are; it becomes a one-row display range.
                    for (; i < rowMergedCount; i++)
                    {
                        int index = autoMergedCells[i].Row;
                        r1 = layoutModel.GetViewIndex(index);
                        if (r1 >= 0)
                        {
                            c1 = autoMergedCells[i].Column;
                            c2 = autoMergedCells[i].Column2;
                            if (columnLayoutModel.GetViewIndexes(ref c1, ref c2))
                            {
                                displayAutoMergedCells.Add(new UIReference(r1, c1, r1, c2));
                                modelAutoMergedCells.Add(autoMergedCells[i]);
                            }
                        }
                    }
                    // A column-direction span is kept only if its column is visible and some of
                    // its rows are; it becomes a one-column display range.
                    for (; i < autoMCcount; i++)
                    {
                        int index = autoMergedCells[i].Column;
                        c1 = columnLayoutModel.GetViewIndex(index);
                        if (c1 >= 0)
                        {
                            r1 = autoMergedCells[i].Row;
                            r2 = autoMergedCells[i].Row2;
                            if (layoutModel.GetViewIndexes(ref r1, ref r2))
                            {
                                displayAutoMergedCells.Add(new UIReference(r1, c1, r2, c1));
                                modelAutoMergedCells.Add(autoMergedCells[i]);
                            }
                        }
                    }

                    // The display and model lists stay index-aligned and are handed to the
                    // viewport data for the layers.
                    this._modelAutoMergedCells = modelAutoMergedCells.ToArray();
                    this._displayAutoMergedCells = displayAutoMergedCells.ToArray();
                    context.ViewportData.UpdateMergedCellsData(this._displayAutoMergedCells, this._modelAutoMergedCells);

                }
                else
                {
                    this._displayAutoMergedCells = null;
                    this._modelAutoMergedCells = null;
                }
            }
        }

        /// <summary>
        /// Converts every merged cell that the layout manager finds in the region to view indices
        /// and adds it to the storage. A cell is skipped when GetViewIndexes reports no visible
        /// rows or no visible columns for it.
        /// </summary>
        private void AddModelMergedCells2DisplayMergedCells(GrapeCity.Spreadsheet.LayoutManager layoutManager, int row, int column, int row2, int column2, GrapeCity.Spreadsheet.Storages.MergedCellStorage mergedCellStorage)
        {
            UIReference[] merged_cells = null;
            if (layoutManager.FindMergedCell(row, column, row2, column2, ref merged_cells))
            {
                var ld = this.Spread.LayoutData;
                var rowLayoutModel = ld.GetRowLayoutModel(ViewportType.Cell);
                var columnLayoutModel = ld.GetColumnLayoutModel(ViewportType.Cell);
                for (int i = 0; i < merged_cells.Length; i++)
                {
                    var viewRow = merged_cells[i].Row;
                    var viewRow2 = merged_cells[i].Row2;
                    if (rowLayoutModel.GetViewIndexes(ref viewRow, ref viewRow2))
                    {
                        var viewColumn = merged_cells[i].Column;
                        var viewColumn2 = merged_cells[i].Column2;
                        if (columnLayoutModel.GetViewIndexes(ref viewColumn, ref viewColumn2))
                        {
                            mergedCellStorage.Merge(viewRow, viewColumn, viewRow2, viewColumn2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _displayMergedCells and _modelMergedCells from the merged cells overlapping the
        /// displayed window. The window bounds are converted to model indices for the query, and
        /// the results are converted back to view indices.
        /// </summary>
        private void UpdateSpanCells(PaintingContext context)
        {
            int row2 = this.Row2;
            int column2 = this.Column2;

            // An empty window has no merged cells, so both arrays are cleared.
            if (row2 < 0 || column2 < 0)
            {
                _modelMergedCells = this._displayMergedCells = null;
                return;
            }

            var merged_cells = GrapeCity.CalcEngine.EmptyArray<UIReference>.Instance;
            var rowLayoutModel = context.RowLayoutModel;
            var columnLayoutModel = context.ColumnLayoutModel;
            int startRow = rowLayoutModel.GetModelIndex(this.Row);
            // The bottom new-row slot at index Count is not a model row, so the query stops at the
            // row before it.
            if (this.ShowNewRow && row2 == rowLayoutModel.Count)
            {
                row2--;
            }
            int endRow = rowLayoutModel.GetModelIndex(row2);
            int startColumn = columnLayoutModel.GetModelIndex(this.Column);
            int endColumn = columnLayoutModel.GetModelIndex(column2);

            context.WorksheetInternal.LayoutManager.FindMergedCell(startRow, startColumn, endRow, endColumn, ref merged_cells);

            var length = merged_cells.Length;
            if (length > 0)
            {
                UIReference[] modelMergedCells = null;
                var index = 0;
                for (int i = 0; i < length; i++)
                {
                    var r1 = merged_cells[i].Row;
                    var r2 = merged_cells[i].Row2;
                    // Results are converted in place and compacted. modelMergedCells is cloned
                    // just before the first write, so it keeps the original model ranges while
                    // merged_cells becomes view ranges. Blocks without visible rows or columns are
                    // dropped by not advancing index.
                    if (rowLayoutModel.GetViewIndexes(ref r1, ref r2))
                    {
                        if (modelMergedCells == null)
                        {
                            modelMergedCells = GrapeCity.CalcEngine.ArrayHelper.Clone<UIReference>(merged_cells);
                        }

                        merged_cells[index].Row = r1;
                        merged_cells[index].Row2 = r2;

                        var c1 = merged_cells[i].Column;
                        var c2 = merged_cells[i].Column2;
                        if (columnLayoutModel.GetViewIndexes(ref c1, ref c2))
                        {
                            if (modelMergedCells == null)
                            {
                                modelMergedCells = GrapeCity.CalcEngine.ArrayHelper.Clone<UIReference>(merged_cells);
                            }

                            merged_cells[index].Column = c1;
                            merged_cells[index].Column2 = c2;
                            // Moves the kept model entry down to the same slot as its display
                            // entry, keeping the arrays parallel.
                            if (index != i)
                            {
                                modelMergedCells[index] = modelMergedCells[i];
                            }
                            index++;
                        }
                    }
                }

                // If every block is hidden, null is stored rather than an empty array.
                if (index == 0)
                {
                    this._modelMergedCells = this._displayMergedCells = null;
                    return;
                }

                // Both arrays are trimmed to the kept count. For example, three merges with the
                // middle one hidden leave two entries, with model[1] taken from model[2].
                if (index != length)
                {
                    Array.Resize<UIReference>(ref merged_cells, index);
                    Array.Resize<UIReference>(ref modelMergedCells, index);
                }

                this._displayMergedCells = merged_cells;
                this._modelMergedCells = modelMergedCells;

                context.ViewportData.UpdateMergedCellsData(merged_cells, modelMergedCells);
            }
            else
            {
                this._modelMergedCells = this._displayMergedCells = null;
            }
        }

        #region IAdornerLayout

        /// <summary>
        /// Places the shared dropdown button just right of the active cell, or of its merged block.
        /// Special anchoring applies when the active column is hidden or is the last column. The
        /// button is sized square from the row layout and clipped against a clipped viewport. An
        /// adorner that is not this viewport's button keeps finalSize.
        /// </summary>
        Size GenericAdorner<FilterButton>.IAdornerLayout.Arrange(FilterButton element, Size finalSize)
        {
            // When arrange is not valid and the panel is not inside the spread's visual tree,
            // positions cannot be computed, so the size is left unchanged.
            if (!this.IsArrangeValid && !this.IsDescendantOf(this.Spread))
                return finalSize;

            if (this._dvFilterButton != null && element == this._dvFilterButton.Element && this.Row != INVALID_ROW)
            {
                Point actualP;
                int row = 0;
                int col = 0;

                var rowWidth = 0d;

                var ld = this.Spread.LayoutData;
                var rowLayoutModel = ld.GetRowLayoutModel(ViewportType.Cell);
                var columnLayoutModel = ld.GetColumnLayoutModel(ViewportType.Cell);
                var worksheet = this._worksheet;
                worksheet.View.GetActiveCell(out int activeRow, out int activeColumn);

                var mIndex = int.MaxValue;
                // A merged active cell is positioned from its anchor. mIndex becomes the view
                // index of the block's last column, or its complement when that column is hidden;
                // it stays int.MaxValue when the cell is not merged.
                var findMergedCell = worksheet.LayoutManager.FindMergedCell(activeRow, activeColumn, out GrapeCity.Spreadsheet.Reference mergedCell);

                if (findMergedCell)
                {
                    activeRow = mergedCell.Row;
                    activeColumn = mergedCell.Column;

                    mIndex = columnLayoutModel.GetViewIndex(mergedCell.Column2);
                }

                var viewRowIndex = rowLayoutModel.GetViewIndex(activeRow);
                // A hidden active row leaves nothing to attach the button to, so it is given zero
                // size.
                if (viewRowIndex < 0)
                {
                    return new Size();
                }
                row = viewRowIndex;

                bool forceAnchorRight = false;
                bool forceAnchorLeft = false;
                int viewColumnIndex = columnLayoutModel.GetViewIndex(activeColumn);
                if (viewColumnIndex < 0)
                {
                    viewColumnIndex = ~viewColumnIndex;
                    // A hidden active column that sorts after every visible column has no
                    // on-screen neighbour, so the button gets zero size.
                    if (viewColumnIndex == columnLayoutModel.Count)
                    {
                        return new Size();
                    }

                    // A hidden active column before the first visible one anchors the button at
                    // the left edge of view column 0. For a merged block, the merge end decides
                    // whether to anchor there, to stick inside the last column, or to follow the
                    // block's last visible column.
                    if (viewColumnIndex == 0)
                    {
                        if (!findMergedCell)
                        {
                            forceAnchorRight = true;
                        }
                        else if (mIndex < 0)
                        {
                            mIndex = ~mIndex;
                            if (mIndex <= viewColumnIndex)
                            {
                                forceAnchorRight = true;
                            }
                            else if (viewColumnIndex == columnLayoutModel.Count - 1)
                            {
                                forceAnchorLeft = true;
                            }
                        }
                        else if (mIndex != int.MaxValue)
                        {
                            viewColumnIndex = mIndex;
                        }
                    }
                    else
                    {
                        // A hidden column elsewhere falls back to the previous visible column,
                        // unless the merged block extends to or past the insertion point.
                        if (mIndex < 0)
                        {
                            mIndex = ~mIndex - 1;
                            if (viewColumnIndex > mIndex)
                            {
                                viewColumnIndex--;
                            }
                        }
                        else if (mIndex == int.MaxValue)
                        {
                            viewColumnIndex--;
                        }
                    }
                }
                else if (viewColumnIndex == columnLayoutModel.Count - 1)
                {
                    // On the last visible column there is no room to the right, so the button is
                    // pulled inside the cell.
                    forceAnchorLeft = true;
                }
                else if (mIndex != int.MaxValue)
                {
                    // A visible merged cell puts the button after the block's last visible column.
                    viewColumnIndex = mIndex < 0 ? ~mIndex - 1 : mIndex;
                }

                col = viewColumnIndex;

                // x and rowWidth are the left edge and width of the chosen cell. The merged lookup
                // is skipped when the active cell is not merged, so col is used as a single cell.
                this.GetCellLayout(row, col, out double x, out double y, out rowWidth, out double rowHeight, false, !findMergedCell);
                double height = rowLayoutModel.GetSize(row);
                Rect clipBounds;
                var pane = this.Pane;
                actualP = this.TranslatePoint(new Point(), pane);

                y += actualP.Y;
                // The element works out its vertical start and square size from the row position,
                // which is made relative to the pane, and the row height.
                element.Layout(y, height, out double arrangeStartY, out double buttonWidth);
                element.Width = element.Height = rowHeight = buttonWidth;
                var maxVisibleColumn = columnLayoutModel.GetMaxVisibleIndex();
                // The final arrange position is x + rowWidth. Anchoring left subtracts the button
                // width so it sits inside the right edge, and anchoring right subtracts the cell
                // width so the button starts at the cell's left edge.
                if (forceAnchorLeft)
                {
                    x -= buttonWidth;
                }
                else if (forceAnchorRight)
                {
                    x -= rowWidth;
                }
                x += actualP.X;

                var clip = this.Clip;
                clipBounds = clip == null ? Rect.Empty : clip.Bounds;
                // The button's clip is the Xor of two rectangles. One is shifted down when the
                // button is in the first row and the viewport is clipped from the top; the other
                // is shifted right when the button sits just left of the first column and the
                // viewport is clipped from the left.
                if (!clipBounds.IsEmpty)
                {
                    var geometry1 = new RectangleGeometry(new Rect(0, 0, buttonWidth, buttonWidth));
                    var geometry2 = new RectangleGeometry(new Rect(0, 0, buttonWidth, buttonWidth));
                    if (row == this.Row && clipBounds.Y > 0)
                    {
                        var decHeight = buttonWidth - (height - clipBounds.Y) + 1;
                        geometry1 = new RectangleGeometry(new Rect(0, decHeight <= 0 ? 0 : decHeight, buttonWidth, buttonWidth));
                    }

                    if (col + 1 == this.Column && clipBounds.X > 0)
                    {
                        geometry2 = new RectangleGeometry(new Rect(clipBounds.X, 0, buttonWidth, buttonWidth));
                    }
                    element.Clip = new CombinedGeometry(GeometryCombineMode.Xor, geometry1, geometry2);
                }
                else
                {
                    element.Clip = null;
                }
                element.InvalidateMeasure();
                element.Arrange(new Rect(x + rowWidth, arrangeStartY, buttonWidth, buttonWidth));
                return new Size(buttonWidth, buttonWidth);
            }
            return finalSize;
        }

        Size GenericAdorner<ResizingLine>.IAdornerLayout.Arrange(ResizingLine element, Size finalSize)
        {
            element.InvalidateMeasure();
            // A resizing line is pinned to x = 0 in a row-header viewport and to y = 0 in a
            // column-header viewport, and uses its own coordinates otherwise.
            element.Arrange(new Rect(this.ViewportType == GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.RowHeader ? 0 : element.X, this.ViewportType == GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.ColumnHeader ? 0 : element.Y, element.Width, element.Height));
            return element.DesiredSize;
        }
        #endregion
        /// <summary>
        /// Maps a model span to view indices. A hidden start moves to the next visible index and a
        /// hidden end to the previous one. The span counts as visible if it is non-empty, starts no
        /// later than the displayed end, and either its start (anchor) or its end (non-anchor) is
        /// at or after the displayed start. For example, model rows 3..6 with displayed rows 5..20
        /// fail when anchored and pass when not.
        /// </summary>
        private bool IsRangeVisible(LayoutModel layoutModel, int modelIndex, int modelIndex2, bool anchor, bool isRow)
        {
            int vi1 = layoutModel.GetViewIndex(modelIndex);
            if (vi1 < 0)
            {
                vi1 = ~vi1;
            }
            if (vi1 > (isRow ? this.Row2 : Column2))
            {
                return false;
            }
            int vi2 = layoutModel.GetViewIndex(modelIndex2);
            if (vi2 < 0)
            {
                vi2 = ~vi2 - 1;
            }
            if (vi1 <= vi2 && (anchor ? vi1 >= (isRow ? Row : Column) : vi2 >= (isRow ? Row : Column)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks rows and then columns, each with its own rule. AbsoluteCell tests the cell's own
        /// view index. The merged variants test the merged block containing the cell, by its first
        /// index or by any overlap, and skipViewportBoundaries disables only that block test.
        /// </summary>
        public bool IsCellVisible(int row, int column, CellVisibleType rowsVisibility, CellVisibleType columnsVisibility, bool skipViewportBoundaries = false)
        {
            // A Row of -1 means the merged lookup has not run yet. INVALID_ROW means it ran and
            // found no merge, which lets the column check reuse the row check's lookup.
            UIReference mergedCell = new UIReference(-1, 0, 0, 0);

            var ld = this.Spread.LayoutData;
            var rowModel = ld.GetRowLayoutModel(ViewportType.Cell);
            switch (rowsVisibility)
            {
                case CellVisibleType.AbsoluteCell:
                    int viewIndex = rowModel.GetViewIndex(row);
                    if (viewIndex < this.Row || viewIndex > this.Row2)
                    {
                        return false;
                    }
                    break;
                // Merged rules apply only when merged cells are displayed at all; otherwise, or
                // when the cell is not merged, the absolute rule is used.
                case CellVisibleType.AnchorMergedCell:
                    if (this._displayMergedCells != null)
                    {
                        if (this._worksheet.LayoutManager.FindMergedCell(row, column, out mergedCell))
                        {
                            if (!skipViewportBoundaries && !IsRangeVisible(rowModel, mergedCell.Row, mergedCell.Row2, true, true))
                                return false;
                        }
                        else
                        {
                            mergedCell = new UIReference(Viewport.INVALID_ROW, 0, 0, 0);
                            goto case CellVisibleType.AbsoluteCell;
                        }
                    }
                    else
                    {
                        goto case CellVisibleType.AbsoluteCell;
                    }
                    break;
                case CellVisibleType.MergedCell:
                    if (this._displayMergedCells != null)
                    {
                        if (this._worksheet.LayoutManager.FindMergedCell(row, column, out mergedCell))
                        {
                            if (!skipViewportBoundaries && !IsRangeVisible(rowModel, mergedCell.Row, mergedCell.Row2, false, true))
                                return false;
                        }
                        else
                        {
                            mergedCell = new UIReference(Viewport.INVALID_ROW, 0, 0, 0);
                            goto case CellVisibleType.AbsoluteCell;
                        }
                    }
                    else
                    {
                        goto case CellVisibleType.AbsoluteCell;
                    }
                    break;
            }

            var columnModel = ld.GetColumnLayoutModel(ViewportType.Cell);
            switch (columnsVisibility)
            {
                case CellVisibleType.AbsoluteCell:
                    int viewIndex = columnModel.GetViewIndex(column);
                    if (viewIndex < this.Column || viewIndex > this.Column2)
                    {
                        return false;
                    }
                    break;
                case CellVisibleType.AnchorMergedCell:
                    // The column check looks the merged block up only if the row check did not,
                    // and it falls back to the absolute rule for unmerged cells.
                    if (this._displayMergedCells == null || (mergedCell.Row == -1 && !this._worksheet.LayoutManager.FindMergedCell(row, column, out mergedCell)) || mergedCell.Row < 0)
                    {
                        goto case CellVisibleType.AbsoluteCell;
                    }
                    return skipViewportBoundaries || IsRangeVisible(columnModel, mergedCell.Column, mergedCell.Column2, true, false);
                case CellVisibleType.MergedCell:
                    if (this._displayMergedCells == null || (mergedCell.Row == -1 && !this._worksheet.LayoutManager.FindMergedCell(row, column, out mergedCell)) || mergedCell.Row < 0)
                    {
                        goto case CellVisibleType.AbsoluteCell;
                    }
                    return skipViewportBoundaries || IsRangeVisible(columnModel, mergedCell.Column, mergedCell.Column2, false, false);
            }

            return true;
        }

        /// <summary>
        /// Shows, repositions or hides the shared dropdown button for the active cell. It covers
        /// list validation with an in-cell dropdown and cells on a table's total row. It returns
        /// false only when the validation button already belongs to the same cell and no reset was
        /// asked for, which tells callers to re-measure the adorner. Sheets of other kinds are left
        /// untouched and report true.
        /// </summary>
        internal bool SyncDataValidationFloatingButton(bool resetCurrent, bool recreateSuggestionList, bool keepEditErrorState = false)
        {
            int paneRow, paneColumn;
            GrapeCity.Spreadsheet.Worksheet worksheet = this._worksheet;
            if (((GrapeCity.Spreadsheet.ISheet)worksheet).Type != GrapeCity.Spreadsheet.WorksheetType.Worksheet)
            {
                return true;
            }
            BelnoRex belnoRex = this.Spread;
            // While editing, the editing pane is treated as active, because the button must follow
            // the editor.
            if (belnoRex.IsEditing)
            {
                paneRow = belnoRex.EditingPaneRow;
                paneColumn = belnoRex.EditingPaneColumn;
            }
            else
            {
                belnoRex.GetActivePane(worksheet, out paneRow, out paneColumn);
            }
            bool isActive = PaneRow == paneRow && PaneColumn == paneColumn;
            // Clears the validation edit-error state unless the caller keeps it or an edit is in
            // progress.
            if (!keepEditErrorState && !belnoRex.IsEditing && this.DataValidationLayer != null)
            {
                this.DataValidationLayer.UpdateEditError(false, false);
            }

            // With the new row selected, or in print view, there is no active sheet cell to
            // decorate, so control falls through to hiding the button.
            if (!belnoRex.IsNewRowSelected && belnoRex.ViewMode != ViewMode.Print)
            {
                worksheet.View.GetActiveCell(out int row, out int column);
                if (row >= 0 && column >= 0)
                {
                    int mergedColumn2 = column;
                    GrapeCity.Spreadsheet.Reference merged_cell;
                    if (worksheet.LayoutManager.FindMergedCell(row, column, out merged_cell))
                    {
                        row = merged_cell.Row;
                        column = merged_cell.Column;
                        mergedColumn2 = merged_cell.Column2;
                    }

                    // The active row must be visible, and the viewport must be the active pane.
                    // Frozen panes with a split column are an exception, since the merged cell may
                    // span into another pane.
                    if (this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(row) >= 0 &&
                        (isActive || (worksheet.View.FreezePanes && worksheet.View.SplitColumn != 0)))
                    {
                        var cdv = worksheet.DataValidations[row, column] as GrapeCity.Spreadsheet.BuiltInDataValidation;
                        if (cdv != null)
                        {
                            if (cdv.InCellDropdown && cdv.Type == GrapeCity.Spreadsheet.DataValidationType.List)
                            {
                                // The button is placed against the column after the merge's last
                                // column. It is shown only if that column is at least partly
                                // visible here; viewport bounds are skipped.
                                mergedColumn2 = GetDataValidationDisplayColumn(mergedColumn2);
                                if (mergedColumn2 >= 0 && IsCellVisible(row, mergedColumn2, CellVisibleType.AnchorMergedCell, CellVisibleType.MergedCell, true))
                                {
                                    DataValidationDropDownCommand dvDropDownCommand = new DataValidationDropDownCommand(this);
                                    GenericAdorner<FilterButton> fbButton = this._dvFilterButton;
                                    // The adorner is created once and then reused, only being made
                                    // visible again.
                                    if (fbButton == null)
                                    {
                                        FilterButton element = new FilterButton(belnoRex, worksheet, dvDropDownCommand);
                                        element.Focusable = false;
                                        element.Cursor = Cursors.Arrow;
                                        var pane = this.Pane;
                                        this._dvFilterButton = fbButton = new GenericAdorner<FilterButton>(pane, this, element, true);
                                        pane.AddAdorner(fbButton);
                                    }
                                    else if (fbButton.Visibility != Visibility.Visible)
                                    {
                                        fbButton.Visibility = Visibility.Visible;
                                    }
                                    var fb = fbButton.Element;
                                    fb._dropdownCommand = dvDropDownCommand;
                                    fb.IsSubtotalTable = false;

                                    // Tag caches the suggestion list for one cell. It is reset
                                    // when asked, or when the active cell changed or no list
                                    // exists, and rebuilt only when recreateSuggestionList is
                                    // true.
                                    var list = (GrapeCity.Spreadsheet.DataValidationSuggestionList)fb.Tag;
                                    if (resetCurrent || list == null || list.Row != row || list.Column != column)
                                    {
                                        if (recreateSuggestionList)
                                        {
                                            list = cdv.GetSuggestionList(row, column);
                                            fb.Tag = list;
                                        }
                                        else
                                        {
                                            fb.Tag = null;
                                        }

                                        // NaN width and height let the button size itself again.
                                        // Measures are invalidated so the adorner's Arrange
                                        // repositions it.
                                        fb.Width = fb.Height = double.NaN;
                                        fb.InvalidateMeasure();
                                        fbButton.InvalidateMeasure();
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without validation, a cell on the last row of a table that shows
                            // totals gets the subtotal dropdown through the same adorner.
                            var table = worksheet.Tables.Find(row, column);
                            if (table != null && table.ShowTotals)
                            {
                                if (table.Range.Row2 == row)
                                {
                                    mergedColumn2 = GetDataValidationDisplayColumn(mergedColumn2);
                                    if (mergedColumn2 >= 0 && IsCellVisible(row, mergedColumn2, CellVisibleType.AnchorMergedCell, CellVisibleType.MergedCell, true))
                                    {
                                        TableSubtotalDropDownCommand subtotalDropDownCommand = new TableSubtotalDropDownCommand(this);
                                        GenericAdorner<FilterButton> fbButton = this._dvFilterButton;
                                        if (fbButton == null)
                                        {
                                            FilterButton element = new FilterButton(belnoRex, worksheet, subtotalDropDownCommand);
                                            element.Focusable = false;
                                            element.Cursor = Cursors.Arrow;
                                            var pane = this.Pane;
                                            this._dvFilterButton = fbButton = new GenericAdorner<FilterButton>(pane, this, element, true);
                                            pane.AddAdorner(fbButton);
                                        }
                                        else if (fbButton.Visibility != Visibility.Visible)
                                        {
                                            fbButton.Visibility = Visibility.Visible;
                                        }
                                        var fb = fbButton.Element;
                                        fb._dropdownCommand = subtotalDropDownCommand;
                                        fb.IsSubtotalTable = true;
                                        fb.Width = fb.Height = double.NaN;
                                        fb.InvalidateMeasure();
                                        fbButton.InvalidateMeasure();
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every path that does not show a button collapses any existing one.
            if (this._dvFilterButton != null)
            {
                this._dvFilterButton.Visibility = Visibility.Collapsed;
            }

            return true;
        }

        /// <summary>
        /// Returns the model index of the column just right of the given column in view order. A
        /// hidden column maps to the next visible one, or to the last visible one when none
        /// follows, and the last visible column maps to itself. For example, with model columns
        /// 0,1,3 visible, 1 gives 3, hidden 2 gives 3, and 3 gives 3.
        /// </summary>
        private int GetDataValidationDisplayColumn(int column)
        {
            var ld = this.Spread.LayoutData;
            var columnLayoutModel = ld.GetColumnLayoutModel(ViewportType.Cell);

            int viewIndex = columnLayoutModel.GetViewIndex(column);
            if (viewIndex < 0)
            {
                viewIndex = ~viewIndex;
                if (viewIndex == columnLayoutModel.Count)
                {
                    return columnLayoutModel.GetModelIndex(viewIndex - 1);
                }
                else
                {
                    return columnLayoutModel.GetModelIndex(viewIndex);
                }
            }
            else
            {
                if (viewIndex < columnLayoutModel.Count - 1)
                {
                    return columnLayoutModel.GetModelIndex(viewIndex + 1);
                }
            }
            return column;
        }

        /// <summary>
        /// Whether the data-binding new row falls inside the displayed window. It is set from
        /// CalculateDisplayRange results, and by vertical Scroll.
        /// </summary>
        internal bool ShowNewRow { get; private set; }

        /// <summary>
        /// Paints every layer for a freshly computed window. MeasureOverride calls it when the
        /// layers do not exist yet. Header viewports with no rows or columns to show fall back to
        /// drawing only their resizer layer, and the new row is drawn before or after the main
        /// range depending on its position.
        /// </summary>
        private void Draw(Size availableSize)
        {
            int row = this.Row;
            int column = this.Column;
            int row2, column2;
            bool showNewRow;
            var worksheet = this.Worksheet;
            var viewportType = this.ViewportType;

            // The size passed in is the full measure size, and the start indices come back
            // unchanged because nearest mode is off.
            Viewport.CalculateDisplayRange(this._spread, worksheet, this, row, column, availableSize, this.PaneRow, this.PaneColumn, out row, out column, out row2, out column2, out showNewRow);
            this.Row2 = row2;
            this.Column2 = column2;
            this.ShowNewRow = showNewRow;

            CalcHelper.EnsureCalculated(worksheet, row, column, row2, column2);

            var context = new PaintingContext(this);
            context.Viewport.BorderLayoutEngine.StartPainting();

            var headerViewport = this as HeaderViewport;
            if (headerViewport != null)
                headerViewport.ShowHeaderResizerOnly = false;

            // With a new row, Row >= Row2 means only the new-row slot is displayed. For example,
            // Row = Row2 = Count shows just the bottom new row.
            bool shouldDrawNewRowOnly = showNewRow ? (row >= row2) : (row > row2);

            if (shouldDrawNewRowOnly)
            {
                if (viewportType == ViewportType.RowHeader)
                {
                    headerViewport.ShowHeaderResizerOnly = true;
                }
                else
                {
                    if (showNewRow)
                        DrawNewRow(context);
                    return;
                }
            }

            // No displayed columns leaves a cell viewport nothing to paint. A column header still
            // shows its resizers.
            bool shouldDrawNewColumnOnly = column > column2;
            if (shouldDrawNewColumnOnly)
            {
                if (viewportType == ViewportType.ColumnHeader)
                {
                    headerViewport.ShowHeaderResizerOnly = true;
                }
                else
                {
                    return;
                }
            }

            if (shouldDrawNewRowOnly || shouldDrawNewColumnOnly)
            {
                switch (viewportType)
                {
                    case ViewportType.ColumnHeader:
                        if (shouldDrawNewColumnOnly)
                        {
                            var columnHeaderViewport = this as ColumnHeaderViewport;
                            columnHeaderViewport.HeaderResizerLayer.Draw(context, row, column, row2, column, availableSize);
                        }
                        break;
                    case ViewportType.RowHeader:
                        if (shouldDrawNewRowOnly)
                        {
                            var rowHeaderViewport = this as RowHeaderViewport;
                            // A row header with only the new row shows a top slot before the
                            // resizers and a bottom slot after them.
                            if (showNewRow && worksheet.DataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Top)
                            {
                                this.DrawNewRow(context);
                                showNewRow = false;
                            }

                            rowHeaderViewport.HeaderResizerLayer.Draw(context, row, column, row, column2, availableSize);
                            if (showNewRow)
                                this.DrawNewRow(context);
                        }
                        break;
                }
            }
            else
            {
                // The merged arrays are rebuilt for the new window before any layer draws, since
                // layers read them through the painting context.
                this.UpdateDisplayMergedCells(context, true);
                if (showNewRow)
                {
                    var dataManager = GetDataManager(viewportType, worksheet);
                    // A top new row is drawn first and rows then start at 0. A bottom new row is
                    // removed from the main range and drawn after all layers.
                    if (dataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Top)
                    {
                        DrawNewRow(context);
                        row = 0;
                        showNewRow = false;
                    }
                    else
                    {
                        row2--;
                    }
                }

                var cs = this.Children;
                for (int i = 0, count = cs.Count; i < count; i++)
                {
                    ((UILayer)cs[i]).Draw(context, row, column, row2, column2, availableSize);
                }

                if (showNewRow)
                    DrawNewRow(context);
            }
            context.Viewport.BorderLayoutEngine.StopPainting();

            // Positions the dropdown button for the new window without discarding its cached
            // suggestion list.
            this.SyncDataValidationFloatingButton(false, false, true);
        }

        /// <summary>
        /// Paints the new-row slot across the displayed columns: gridlines, then header resizer and
        /// selection for row headers or borders otherwise, then cell content.
        /// </summary>
        private void DrawNewRow(PaintingContext context)
        {
            int column = this.Column;
            int column2 = this.Column2;
            var availableSize = new Size(double.MaxValue, double.MaxValue);

            this.GridLineLayer?.Draw(context, NEW_DATA_ROW, column, NEW_DATA_ROW, column2, availableSize);

            if (this.ViewportType == ViewportType.RowHeader)
            {
                var rowHeaderViewport = (RowHeaderViewport)this;
                rowHeaderViewport.HeaderResizerLayer.Draw(context, NEW_DATA_ROW, column, NEW_DATA_ROW, column2, availableSize);
                rowHeaderViewport.HeaderSelectionLayer.Draw(context, NEW_DATA_ROW, column, NEW_DATA_ROW, column2, availableSize);
            }
            else
            {
                this.BorderLayer.Draw(context, NEW_DATA_ROW, column, NEW_DATA_ROW, column2, availableSize);
            }

            this.CellsContentLayer.Draw(context, NEW_DATA_ROW, column, NEW_DATA_ROW, column2, availableSize);
        }

        #region IMergedCell

        /// <summary>
        /// The merged-range arrays exposed for the painting and printing interfaces. Any of them
        /// can be null when no such range is displayed.
        /// </summary>
        public UIReference[] DisplayMergedCells
        {
            get { return this._displayMergedCells; }
        }

        public UIReference[] ModelMergedCells
        {
            get { return this._modelMergedCells; }
        }

        public UIReference[] DisplayAutoMergedCells
        {
            get { return this._displayAutoMergedCells; }
        }

        public UIReference[] ModelAutoMergedCells
        {
            get { return this._modelAutoMergedCells; }
        }

        /// <summary>
        /// A linear search of the displayed merged blocks, then optionally the auto-merged ones, in
        /// view indices. The first block containing the cell wins.
        /// </summary>
        public bool TryGetMergedCell(int row, int column, bool includeAutoMergedCells, ref UIReference mergedCell)
        {
            var displayMergedCells = this._displayMergedCells;
            if (displayMergedCells != null)
            {
                for (int i = 0; i < displayMergedCells.Length; i++)
                {
                    if (displayMergedCells[i].Contains(row, column))
                    {
                        mergedCell = displayMergedCells[i];
                        return true;
                    }
                }
            }
            if (includeAutoMergedCells && this._displayAutoMergedCells != null)
            {
                displayMergedCells = this._displayAutoMergedCells;
                for (int i = 0; i < displayMergedCells.Length; i++)
                {
                    if (displayMergedCells[i].Contains(row, column))
                    {
                        mergedCell = displayMergedCells[i];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The model-index counterpart of TryGetMergedCell, searching the parallel model arrays.
        /// </summary>
        internal bool TryGetModelMergeCell(int modelRow, int modelColumn, bool includeAutoMergedCells, ref GrapeCity.Spreadsheet.Reference mergeCell)
        {
            UIReference[] mergedCells = _modelMergedCells;

            if (mergedCells != null)
            {
                for (int i = 0; i < mergedCells.Length; i++)
                {
                    if (mergedCells[i].Contains(modelRow, modelColumn))
                    {
                        mergeCell = mergedCells[i];
                        return true;
                    }
                }

            }
            if (includeAutoMergedCells && (mergedCells = this._modelAutoMergedCells) != null)
            {
                for (int i = 0; i < mergedCells.Length; i++)
                {
                    if (mergedCells[i].Contains(modelRow, modelColumn))
                    {
                        mergeCell = mergedCells[i];
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the layout-space top-left of the cell, or of its merged anchor when the cell
        /// lies in a displayed merged block. The viewport offset is not subtracted.
        /// </summary>
        public void GetCellAbsolutePosition(int row, int column, out double x, out double y)
        {
            UIReference mergedCell = new UIReference();
            if (this.TryGetMergedCell(row, column, false, ref mergedCell))
            {
                this.GetPosition(mergedCell.Row, mergedCell.Column, out x, out y);
            }
            else
            {
                this.GetPosition(row, column, out x, out y);
            }
        }

        /// <summary>
        /// Returns the cell's rectangle relative to the viewport's virtual offsets, and true when
        /// it is a merged block. Cells outside the window look up merges in the layout manager by
        /// model index, and cells inside use the displayed arrays. Unmerged rows of -1 and at or
        /// past the row count are laid out as the top and bottom new row.
        /// </summary>
        public bool GetCellLayout(int row, int column, out double x, out double y, out double width, out double height, bool collapseToViewport = false, bool skipMergedCell = false)
        {
            UIReference mergedCell;
            bool isMerged;
            if (skipMergedCell)
            {
                mergedCell = new UIReference();
                isMerged = false;
            }
            else if (row < this.Row || row > this.Row2 || column < this.Column || column > this.Column2)
            {
                // Outside the window, the displayed merged arrays may not cover the cell. The
                // merge is found by model index and mapped back to view indices.
                var ld = this.Spread.LayoutData;
                var rowLM = ld.GetRowLayoutModel(ViewportType.Cell);
                var colLM = ld.GetColumnLayoutModel(ViewportType.Cell);
                if (isMerged = this.Worksheet.LayoutManager.FindMergedCell(rowLM.GetModelIndex(row), colLM.GetModelIndex(column), out mergedCell))
                {
                    row = mergedCell.Row;
                    column = mergedCell.Column;
                    var row2 = mergedCell.Row2;
                    var column2 = mergedCell.Column2;
                    colLM.GetViewIndexes(ref column, ref column2);
                    rowLM.GetViewIndexes(ref row, ref row2);
                    mergedCell = new UIReference(row, column, row2, column2);
                }
            }
            else
            {
                mergedCell = new UIReference();
                isMerged = this.TryGetMergedCell(row, column, false, ref mergedCell);
            }
            if (isMerged)
            {
                int row2, column2;
                if (collapseToViewport)
                {
                    var worksheetView = this.Worksheet.View;
                    // With frozen panes and collapseToViewport, a merged block crossing the split
                    // is cut at the split so its rectangle stays on one side. For example, view
                    // rows 3..8 with the split at view row 5 give rows 3..4.
                    if (worksheetView.FreezePanes)
                    {
                        row = mergedCell.Row;
                        column = mergedCell.Column;
                        row2 = mergedCell.Row2;
                        column2 = mergedCell.Column2;
                        int splitRow = worksheetView.SplitRow;
                        if (splitRow > 0)
                        {
                            splitRow = this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(splitRow);
                            if (splitRow < 0)
                            {
                                splitRow = ~splitRow;
                            }
                            if (row < splitRow && row2 >= splitRow)
                            {
                                row2 = splitRow - 1;
                            }
                        }
                        int splitColumn = worksheetView.SplitColumn;
                        if (splitColumn > 0)
                        {
                            splitColumn = this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(splitColumn);
                            if (splitColumn < 0)
                            {
                                splitColumn = ~splitColumn;
                            }
                            if (column < splitColumn && column2 >= splitColumn)
                            {
                                column2 = splitColumn - 1;
                            }
                        }

                        height = this.GetVector(row, row2, false, this.Row, VirtualRowOffset, out y);
                        width = this.GetVector(column, column2, true, this.Column, VirtualColumnOffset, out x);
                        return true;
                    }
                }
                height = this.GetVector(mergedCell.Row, mergedCell.Row2, false, this.Row, VirtualRowOffset, out y);
                width = this.GetVector(mergedCell.Column, mergedCell.Column2, true, this.Column, VirtualColumnOffset, out x);
                return true;
            }

            var rowItems = this.DisplayRowLayoutItems;
            int index = this.Row;
            // Rows inside the window use the pane's cached display layout items; rows outside fall
            // back to the row layout model.
            if (row < index || row >= (index + rowItems.Length))
            {
                if (row == -1)
                {
                    height = this.Spread.GetNewRowHeight(Worksheet);
                    y = -height;
                }
                else
                {
                    var layoutModel = Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    if (row >= layoutModel.Count)
                    {
                        height = Spread.GetNewRowHeight(Worksheet);
                        // The bottom new row starts where the last row ends, or at 0 when there
                        // are no rows.
                        y = layoutModel.Count == 0 ? 0d : layoutModel.GetEndPostion(layoutModel.Count - 1);
                    }
                    else
                    {
                        y = layoutModel.GetStartPostion(row, out height);
                    }
                    y = y - VirtualRowOffset;
                }
            }
            else
            {
                int i = row - index;
                height = rowItems[i].Size;
                // A display item describes a block of equal-size rows. The position is the block
                // start plus the row's offset within the block. For example, Index 10, block start
                // 200 and size 20 give row 13 at 260, minus the virtual offset.
                y = rowItems[i].BlockStartPosition + (row - rowItems[i].Index) * height - VirtualRowOffset;
            }

            var columnItems = this.DisplayColumnLayoutItems;
            int index2 = this.Column;
            if (column < index2 || column >= (index2 + columnItems.Length))
            {
                var layoutModel = Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                x = layoutModel.GetStartPostion(column, out width);
                x = x - VirtualColumnOffset;
            }
            else
            {
                int i = column - index2;
                width = columnItems[i].Size;
                x = columnItems[i].BlockStartPosition + (column - columnItems[i].Index) * width - VirtualColumnOffset;
            }

            // False tells callers that the rectangle is a single cell.
            return false;
        }

        /// <summary>
        /// True when the window holds at least one row and one column.
        /// </summary>
        internal bool ContainsVisibleCell()
        {
            return this.Row <= this.Row2 && this.Column <= this.Column2;
        }

        /// <summary>
        /// Maps a viewport point to view indices counted from Row and Column. With a new row shown,
        /// a point past the last row becomes the new-row slot at Count instead of a complement.
        /// </summary>
        public void GetCellLocation(Point position, out int row, out int column)
        {
            var spread = this.Spread;
            if (this.ShowNewRow)
            {
                row = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).FindIndex(Row, position.Y, false);
                if (row < 0)
                {
                    row = ~row;
                }
            }
            else
            {
                row = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).FindIndex(Row, position.Y, true);
            }
            column = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).FindIndex(Column, position.X, true);
        }

        /// <summary>
        /// The same block arithmetic as GetCellLayout, but in layout space and without subtracting
        /// the viewport offset.
        /// </summary>
        private void GetPosition(int row, int column, out double x, out double y)
        {
            var items = this.DisplayColumnLayoutItems;
            int index = column - this.Column;
            LayoutItem item = index >= 0 && index < items.Length ? items[index] : this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)[column];
            x = item.BlockStartPosition + (column - item.Index) * item.Size;
            items = this.DisplayRowLayoutItems;
            index = row - this.Row;
            item = (index >= 0 && index < items.Length) ? items[index] : this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell)[row];
            y = item.BlockStartPosition + (row - item.Index) * item.Size;
        }

        /// <summary>
        /// Returns the length spanned by index..index2 along one axis and, through offset, where
        /// index starts relative to viewportVirtualOffset. If the first item's block ends before
        /// index2, the end comes from index2's item. For example, in a 20-wide block starting at
        /// 100 with Index 5, indices 6..8 give an offset of 120 and a length of 60.
        /// </summary>
        public double GetVector(int index, int index2, bool isHorizontal, int viewportIndex, double viewportVirtualOffset, out double offset)
        {
            LayoutItem item;
            int tempIndex = index - viewportIndex;
            if (isHorizontal)
            {
                var columnItems = this.DisplayColumnLayoutItems;
                item = tempIndex >= 0 && tempIndex < columnItems.Length ? columnItems[tempIndex] : this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)[index];
            }
            else
            {
                var rowItems = this.DisplayRowLayoutItems;
                item = tempIndex >= 0 && tempIndex < rowItems.Length ? rowItems[tempIndex] : this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell)[index];
            }

            double size = item.Size;
            if (index == index2)
            {
                offset = item.BlockStartPosition + ((index - item.Index) * size) - viewportVirtualOffset;
                return size;
            }
            int index1 = item.Index;
            double p1 = item.BlockStartPosition;
            offset = p1 + ((index - index1) * size);
            double length;
            if (item.Index2 < index2)
            {
                tempIndex = index2 - viewportIndex;
                if (isHorizontal)
                {
                    var columnItems = this.DisplayColumnLayoutItems;
                    item = tempIndex >= 0 && tempIndex < columnItems.Length ? columnItems[tempIndex] : this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell)[index2];
                }
                else
                {
                    var rowItems = this.DisplayRowLayoutItems;
                    item = tempIndex >= 0 && tempIndex < rowItems.Length ? rowItems[tempIndex] : this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell)[index2];
                }
                index1 = item.Index;
                p1 = item.BlockStartPosition;
                size = item.Size;
            }
            length = p1 + ((index2 - index1 + 1) * size);
            length -= offset;
            offset = offset - viewportVirtualOffset;

            return length;
        }

        /// <summary>
        /// A column-header viewport has its own header row items; other viewports use the items of
        /// their pane row.
        /// </summary>
        public LayoutItem[] DisplayRowLayoutItems
        {
            get
            {
                if (this.ViewportType == ViewportType.ColumnHeader)
                {
                    return this.Spread.LayoutData.ColumnHeaderDisplayRowLayoutItems;
                }
                return this.Spread.LayoutData.DisplayRowLayoutItems[this.PaneRow];
            }
        }

        /// <summary>
        /// A row-header viewport has its own header column items; other viewports use the items of
        /// their pane column.
        /// </summary>
        public LayoutItem[] DisplayColumnLayoutItems
        {
            get
            {
                if (this.ViewportType == ViewportType.RowHeader)
                {
                    return this.Spread.LayoutData.RowHeaderDisplayColumnLayoutItems;
                }
                return this.Spread.LayoutData.DisplayColumnLayoutItems[this.PaneColumn];
            }
        }

        #endregion

        /// <summary>
        /// Every path returns the full available size, so the panel fills its slot. A first measure
        /// after Refresh paints all layers and may attach the active editor. Later measures only
        /// recalculate formulas and re-measure the layers at the content-capped size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var spread = this.Spread;
            var worksheet = this.Worksheet;
            // Pane offsets are recomputed on each measure because scrolling within the first row
            // or column can change them.
            this._paneOffsetY = -1;
            this._paneOffsetX = -1;

            // Until UpdateRowColumn sets the top-left, nothing is painted. A zero dimension still
            // records an empty range by setting the end one before the start.
            if (this.Row == Viewport.INVALID_ROW)
            {
                if (availableSize.Width <= 0)
                {
                    this.Column2 = this.Column - 1;
                }
                if (availableSize.Height <= 0)
                {
                    this.Row2 = this.Row - 1;
                }
                return availableSize;
            }

            // A zero-size viewport gets an empty range and counts as created, so no Draw happens
            // until Refresh resets it.
            if (availableSize.Width <= 0 || availableSize.Height <= 0)
            {
                int row = this.Row;
                int column = this.Column;
                int row2, column2;
                bool showNewRow;
                Viewport.CalculateDisplayRange(spread, worksheet, this, row, column, availableSize, this.PaneRow, this.PaneColumn, out row, out column, out row2, out column2, out showNewRow);
                this.Row2 = row2;
                this.Column2 = column2;
                this.ShowNewRow = showNewRow;
                this._createdChildControls = true;
                return availableSize;
            }

            // Pending calculation work is flushed before painting, so layers draw up-to-date
            // values.
            worksheet.WorkbookSet.CalculationEngine.FinalizePendingQueue_ReCheck(false, true);

            var borderThickness = this.BorderThickness;
            // Layers sit inside the border, so each side's thickness is removed from the size.
            var availableSize2 = new Size(availableSize.Width - borderThickness.Left - borderThickness.Right, availableSize.Height - borderThickness.Top - borderThickness.Bottom);

            if (this._createdChildControls)
            {
                CalcHelper.EnsureCalculated(this.Worksheet, this.Row, this.Column, this.Row2, this.Column2);
            }

            if (!this._createdChildControls)
            {
                this.Draw(availableSize);

                this._createdChildControls = true;

                // If a cell edit is under way in this pane, the editor, whether detached or
                // parented directly to the spread, is moved into this viewport's editing layer,
                // because the layers were just rebuilt.
                if (spread.IsEditing && worksheet == spread.WorkingWorksheet && this.ViewportType == ViewportType.Cell)
                {
                    int paneRow = spread.EditingPaneRow;
                    int paneColumn = spread.EditingPaneColumn;
                    if (this.PaneRow == paneRow && this.PaneColumn == paneColumn)
                    {

                        var editingControl = spread.EditingControl;
                        bool containCtrl = false;
                        if (editingControl.Parent == null || (containCtrl = spread.Contains(editingControl)))
                        {
                            if (containCtrl)
                            {
                                spread.RemoveControls(editingControl);
                            }

                            this.EditingLayer.AttachEditingControl(editingControl);
                        }
                    }
                }
            }

            // Cell layers are capped at the size of the displayed content. For example, 500
            // available against 320 of columns gives a 320-wide layer, and an empty window gives
            // 0.
            if (this.ViewportType == ViewportType.Cell)
            {
                var ld = spread.LayoutData;
                if (Column <= Column2)
                {
                    availableSize2.Width = Math.Min(availableSize2.Width, ld.GetColumnLayoutModel(ViewportType.Cell).GetSize(Column, Column2));
                }
                else
                {
                    availableSize2.Width = 0;
                }

                if (Row <= Row2)
                {
                    double rowLayoutSize = ld.GetRowLayoutModel(ViewportType.Cell).GetSize(Row, Row2);
                    if (ShowNewRow)
                    {
                        rowLayoutSize += spread.GetNewRowHeight(worksheet);
                    }
                    availableSize2.Height = Math.Min(availableSize2.Height, rowLayoutSize);
                }
                else
                {
                    availableSize2.Height = 0;
                }
            }

            this._layerSize = availableSize2;
            this.MeasureLayers(availableSize2);

            return availableSize;
        }

        /// <summary>
        /// Measures every layer at the same size; subclasses may override it.
        /// </summary>
        private protected virtual void MeasureLayers(Size layerSize)
        {
            var cs = this.Children;
            for (int i = 0, count = cs.Count; i < count; i++)
            {
                ((UILayer)cs[i]).Measure(layerSize);
            }
        }

        /// <summary>
        /// Cell viewports use their own sheet. Header viewports use the owner of their
        /// SubWorksheet, which holds the data and layout for the sheet.
        /// </summary>
        internal GrapeCity.Spreadsheet.Worksheet GetMajorWorksheet()
        {
            switch (this.ViewportType)
            {
                case ViewportType.Cell:
                    return this.Worksheet;
                default:
                    return (GrapeCity.Spreadsheet.Worksheet)((GrapeCity.Spreadsheet.SubWorksheet)this.Worksheet).Owner;
            }
        }

        /// <summary>
        /// Arranges a viewport that shows no cell. Only selection, content and gridlines are
        /// placed, and a sheet with no columns or rows reports zero in that dimension. With no rows
        /// but a new row, the height is the new-row height.
        /// </summary>
        private protected virtual Size ArrangeWithoutCell(Size finalSize)
        {
            var worksheet = this.Worksheet;
            var borderThickness = this.BorderThickness;
            var finalRect = new Rect(new Point(borderThickness.Left, borderThickness.Top), _layerSize);
            if (this.SelectionLayer != null)
            {
                this.VerticalAlignment = VerticalAlignment.Top;
                this.HorizontalAlignment = HorizontalAlignment.Left;
                this.SelectionLayer.Arrange(finalRect);
            }
            if (this.CellsContentLayer != null)
            {
                this.CellsContentLayer.Arrange(finalRect);
            }
            if (this.GridLineLayer != null)
            {
                this.GridLineLayer.Arrange(finalRect);
            }

            return new Size(worksheet.ColumnCount != 0 ? finalSize.Width : 0, worksheet.RowCount != 0 ? finalSize.Height : (this.ShowNewRow ? this.Spread.GetNewRowHeight(this.Worksheet) : 0));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int row = this.Row;

            // An uncomputed window arranges nothing. A window with no cells uses the reduced
            // arrangement.
            if (row == Viewport.INVALID_ROW)
            {
                return new Size();
            }
            else if (row > this.Row2 || this.Column > this.Column2)
            {
                return this.ArrangeWithoutCell(finalSize);
            }

            if (finalSize.Width <= 0 || finalSize.Height <= 0)
            {
                return new Size();
            }

            var borderThickness = this.BorderThickness;
            var finalRect = new Rect(new Point(borderThickness.Left, borderThickness.Top), _layerSize);

            this.ArrangeLayers(finalRect);

            return finalSize;
        }

        /// <summary>
        /// Gridlines are arranged after every other layer. The tiled background is then realigned,
        /// and with detect on, it invalidates the visual when the window reaches the last row or
        /// column.
        /// </summary>
        private protected virtual void ArrangeLayers(Rect finalRect)
        {
            var cs = this.Children;
            for (int i = 0, count = cs.Count; i < count; i++)
            {
                var e = (UILayer)cs[i];
                if (!(e is GridLineLayer))
                {
                    e.Arrange(finalRect);
                }
            }

            if (this.GridLineLayer != null)
            {
                this.GridLineLayer.Arrange(finalRect);
            }

            this.UpdateBackground(true);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Moves the active cell one step for an arrow key, not below 0, and reports whether the
        /// key was an arrow.
        /// </summary>
        private bool DoActionByKey(KeyEventArgs e)
        {
            this.Worksheet.View.GetActiveCell(out int activeRow, out int activeColumn);

            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        activeRow = Math.Max(0, activeRow -= 1);
                        break;
                    case Key.Down:
                        activeRow = Math.Min(Worksheet.RowCount, activeRow += 1);
                        break;
                    case Key.Left:
                        activeColumn = Math.Max(0, activeColumn -= 1);
                        break;
                    case Key.Right:
                        activeColumn = Math.Min(Worksheet.ColumnCount, activeColumn += 1);
                        break;
                }

                this.Worksheet.View.SetActiveCell(activeRow, activeColumn, false, false);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts editing the cell under the event source or mouse. It first activates that cell,
        /// or selects the new row for row -1, and redirects to the owning pane's viewport when
        /// needed.
        /// </summary>
        internal bool StartEditing(object parameter, Point? mousePos)
        {
            var spread = this.Spread;
            var re = parameter as RoutedEventArgs;
            if (re != null && re.Source is Visual sourceVisual)
            {
                Point oPos;
                // An explicit position wins. Mouse events are measured against the nearest
                // enclosing viewport of this spread. Anything else gets NaN so GetCell locates the
                // cell from the source alone.
                if (mousePos != null)
                {
                    oPos = (Point)mousePos;
                }
                else if (re is MouseEventArgs m)
                {
                    var vp = TreeHelper.FindVisualParrent<Viewport>(sourceVisual);
                    if (vp == null || TreeHelper.FindVisualParrent<BelnoRex>(sourceVisual) != spread)
                    {
                        oPos = new Point(Double.NaN, Double.NaN);
                    }
                    else
                    {
                        oPos = m.GetPosition(vp);
                    }
                }
                else
                {
                    oPos = new Point(Double.NaN, Double.NaN);
                }

                GrapeCity.Spreadsheet.WorksheetReference cell = spread.GetCell(sourceVisual, oPos, this.ViewportType, false, out int editingPaneRow, out int editingPaneColumn);

                if (cell.Worksheet != null)
                {
                    GrapeCity.Spreadsheet.Worksheet worksheet = (GrapeCity.Spreadsheet.Worksheet)cell.Worksheet;
                    GrapeCity.Spreadsheet.Reference range = cell.Range;
                    // With frozen panes, a merged cell is edited in the layout manager's active
                    // pane rather than in the pane found under the point.
                    if (worksheet.View.FreezePanes)
                    {
                        GrapeCity.Spreadsheet.Reference merged_cell;
                        if (worksheet.LayoutManager.FindMergedCell(range.Row, range.Column, out merged_cell))
                        {
                            worksheet.LayoutManager.GetActivePane(out editingPaneRow, out editingPaneColumn);
                        }
                    }
                    if (range.Row == -1)
                    {
                        spread.SelectNewRow(range.Column, range.Column, -1);
                    }
                    else
                    {
                        worksheet.View.GetActiveCell(out int activeRow, out int activeColumn);
                        if (activeRow != range.Row || activeColumn != range.Column)
                        {
                            worksheet.Cells[range.Row, range.Column].Activate();
                        }
                    }
                    // controlsCreated holds true when the spread's controls are not yet created.
                    // Then the layout is brought up first so the target pane's viewport exists
                    // before editing is delegated to it.
                    bool controlsCreated = !spread.ControlsCreated;
                    if (controlsCreated || worksheet.View.FreezePanes)
                    {
                        if (controlsCreated)
                            spread.UpdateLayout();
                        return ((SpreadsheetPane)spread.GetPane(editingPaneRow, editingPaneColumn)).Viewport.StartEditingCore(parameter);
                    }
                }
            }

            return this.StartEditingCore(parameter);
        }

        /// <summary>
        /// After the editing layer accepts the edit, the edited cell's displayed content is cleared
        /// and redrawn with the worksheet passed to the layer. A merged cell goes through the
        /// merged layer, and the whole merged layer is redrawn when the clear emptied it.
        /// </summary>
        private bool StartEditingCore(object parameter)
        {
            if (this.EditingLayer.StartEditing(parameter))
            {
                int index;
                PaintingContext context = new PaintingContext(this);
                BelnoRex spread = this.Spread;
                if (spread.IsNewRowSelected)
                {
                    index = Viewport.NEW_DATA_ROW;
                }
                else
                {
                    index = spread.EditingRow;
                }
                int column = spread.EditingColumn;

                GrapeCity.Spreadsheet.Worksheet worksheet = this.Worksheet;
                // The new row is never a merged cell, so it skips the merge check.
                if (index != Viewport.NEW_DATA_ROW && worksheet.LayoutManager.IsMergedCellAvailable(index, column, index, column))
                {
                    var layer = this.MergedCellsContentLayer;
                    if (layer.Children.Count != 0)
                    {
                        layer.Clear(index, column, index, column);

                        if (layer.Children.Count == 0)
                        {
                            context.ViewportData.UpdateMergedCellsData(_displayMergedCells, _modelMergedCells);
                            layer.Draw(context, this.Row, this.Column, this.Row2, this.Column2, new Size(double.MaxValue, double.MaxValue), worksheet);
                        }
                    }
                }
                else
                {
                    var cellsContentLayer = this.CellsContentLayer;
                    cellsContentLayer.Clear(index, column, index, column);

                    cellsContentLayer.Draw(context, index, column, index, column, new Size(double.MaxValue, double.MaxValue), worksheet);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the row lies inside the window and is not cut off. The last row must fit
        /// within ActualHeight counting from Row, and the first row must not be partly scrolled
        /// away. For example, ten 20-high rows are 200, which does not fit in 190.
        /// </summary>
        public bool IsRowFullDisplayed(int row)
        {
            if (this.Row == Viewport.INVALID_ROW)
            {
                this.UpdateRowColumn(this.RenderSize);
            }
            int r1 = this.Row;
            if (row < r1)
                return false;
            int r2 = this.Row2;
            if (row > r2)
                return false;

            if (row == r2)
            {
                var rowModel = this.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                // When the last displayed index is the new-row slot, its height replaces a model
                // row height in the sum.
                if (r2 == rowModel.Count)
                {
                    var _h1 = r1 == r2 ? 0 : rowModel.GetSize(r1, r2 - 1);
                    return _h1 + this.Spread.GetNewRowHeight(this.Worksheet) <= this.ActualHeight;
                }
                return (rowModel.GetSize(r1, r2) <= this.ActualHeight);
            }

            if (row == r1)
            {
                if (this.PaneOffsetY > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The column counterpart of IsRowFullDisplayed, compared against ActualWidth and
        /// PaneOffsetX.
        /// </summary>
        public bool IsColumnFullDisplayed(int column)
        {
            if (this.Row == Viewport.INVALID_ROW)
            {
                this.UpdateRowColumn(this.RenderSize);
            }
            int c1 = this.Column;
            if (column < c1)
                return false;
            int c2 = this.Column2;
            if (column > c2)
                return false;

            if (column == c2)
            {
                var columnModel = this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                return (columnModel.GetSize(c1, c2) <= this.ActualWidth);
            }

            if (column == c1)
            {
                if (this.PaneOffsetX > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps an unfrozen tiled background aligned with the scrolled content. It shifts the
        /// brush by the scroll offset modulo the tile size; for example, OffsetX 250 with a
        /// 100-wide tile gives -50. With detect on, reaching the last row or column invalidates the
        /// visual, and it returns true so callers can skip their own invalidation.
        /// </summary>
        private bool UpdateBackground(bool detect = true)
        {
            var background = this.Background;
            if (background != null)
            {
                var tile = background as TileBrush;
                if (tile != null && !background.IsFrozen)
                {
                    var ld = Spread.LayoutData;
                    var viewport = tile.Viewport;
                    double x = -(this.OffsetX % viewport.Width);
                    double y = -(this.OffsetY % viewport.Height);
                    // When both shifts are zero the transform is removed; otherwise an existing
                    // TranslateTransform is updated in place.
                    if (x == 0 && y == 0)
                    {
                        background.Transform = null;
                    }
                    else
                    {
                        var translateTransform = background.Transform as TranslateTransform;
                        if (translateTransform != null)
                        {
                            if (translateTransform.X != x)
                            {
                                translateTransform.X = x;
                            }
                            if (translateTransform.Y != y)
                            {
                                translateTransform.Y = y;
                            }
                        }
                        else
                        {
                            translateTransform = new TranslateTransform(x, -y);
                            background.Transform = translateTransform;
                        }
                    }

                    if (detect)
                    {
                        if (this.Row2 == ld.GetRowLayoutModel(ViewportType.Cell).Count - 1 ||
                            this.Column2 == ld.GetColumnLayoutModel(ViewportType.Cell).Count - 1)
                        {
                            this.InvalidateVisual();
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the window to newIndex..newIndex2 along one axis. Layers are shifted in place when
        /// the new window overlaps enough of the old one; otherwise everything is repainted through
        /// Refresh(false). An empty new window changes nothing.
        /// </summary>
        internal void Scroll(int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, bool showNewRow, double offset = 0)
        {
            if (newIndex > newIndex2)
            {
                return;
            }

            // An empty old window has nothing to reuse, so the new range is stored and a full
            // repaint follows.
            if (oldIndex > oldIndex2)
            {
                if (isHorizontal)
                {
                    this.Column = newIndex;
                    this.Column2 = newIndex2;
                }
                else
                {
                    this.Row = newIndex;
                    this.Row2 = newIndex2;
                }
                this.Refresh(false);
                return;
            }

            int middleIndex;

            if (isHorizontal)
            {
                middleIndex = (Column + Column2) / 2;
                this.Column = newIndex;
                this.Column2 = newIndex2;
            }
            else
            {
                middleIndex = (Row + Row2) / 2;
                this.Row = newIndex;
                this.Row2 = newIndex2;
                // Only vertical scrolling can change the new row's visibility.
                this.ShowNewRow = showNewRow;
            }

            // If the new window no longer covers the old window's midpoint, too much changed for
            // an incremental shift. For example, with old 10..30 (midpoint 20), 15..35 shifts in
            // place but 25..45 repaints.
            var needReCalculate = (newIndex > middleIndex || newIndex2 < middleIndex);

            if (this._createdChildControls)
            {
                var viewportType = this.ViewportType;
                if (needReCalculate)
                {
                    this.Refresh(false);
                }
                else
                {
                    var headerViewport = this as HeaderViewport;
                    if (headerViewport != null)
                        headerViewport.ShowHeaderResizerOnly = false;
                    // Same empty-window handling as Draw. Header viewports fall back to showing
                    // only resizers, and a cell viewport with nothing left returns early.
                    bool shouldDrawNewRowOnly = showNewRow ? (this.Row >= Row2) : (this.Row > Row2);

                    if (shouldDrawNewRowOnly)
                    {
                        if (this.ViewportType == ViewportType.RowHeader)
                        {
                            headerViewport.ShowHeaderResizerOnly = true;
                        }
                        else
                        {
                            if (!showNewRow)
                                return;
                        }
                    }

                    bool shouldDrawNewColumnOnly = this.Column > Column2;
                    if (shouldDrawNewColumnOnly)
                    {
                        if (this.ViewportType == ViewportType.ColumnHeader)
                        {
                            headerViewport.ShowHeaderResizerOnly = true;
                        }
                        else
                        {
                            return;
                        }
                    }

                    if (!needReCalculate)
                    {
                        // When scrolling back, if a window starting at the new index would not
                        // reach the old start, no cells are shared, so it repaints.
                        if (newIndex < oldIndex)
                        {
                            var layoutModel = isHorizontal ? this.Spread.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell) : this.Spread.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                            int index2 = layoutModel.FindIndex(newIndex, (isHorizontal ? this.ActualWidth : this.ActualHeight), true);
                            needReCalculate = index2 < oldIndex;
                        }
                    }

                    if (needReCalculate)
                    {
                        this.Refresh(false);
                    }
                    else
                    {
                        GrapeCity.Spreadsheet.Worksheet worksheet = this.Worksheet;
                        CalcHelper.EnsureCalculated(worksheet, this.Row, this.Column, this.Row2, this.Column2);
                        var context = new PaintingContext(this);
                        context.Viewport.BorderLayoutEngine.StartPainting();
                        // Merged arrays are rebuilt for the new window before each layer shifts
                        // its content.
                        this.UpdateDisplayMergedCells(context, true);

                        var cs = this.Children;
                        for (int i = 0, count = cs.Count; i < count; i++)
                        {
                            ((UILayer)cs[i]).Scroll(context, oldIndex, oldIndex2, newIndex, newIndex2, isHorizontal, offset);
                        }

                        if (shouldDrawNewRowOnly | shouldDrawNewColumnOnly)
                        {
                            switch (viewportType)
                            {
                                case ViewportType.ColumnHeader:
                                    if (shouldDrawNewColumnOnly)
                                    {
                                        var columnHeaderViewport = this as ColumnHeaderViewport;
                                        columnHeaderViewport.HeaderResizerLayer.Draw(context, Row, this.Column, this.Row2, this.Column2, new Size(int.MaxValue, int.MaxValue));
                                    }
                                    break;
                                case ViewportType.RowHeader:
                                    if (shouldDrawNewRowOnly)
                                    {
                                        var rowHeaderViewport = this as RowHeaderViewport;
                                        rowHeaderViewport.HeaderResizerLayer.Draw(context, Row, this.Column, this.Row2, this.Column2, new Size(int.MaxValue, int.MaxValue));
                                    }
                                    break;
                            }
                        }
                        this.InvalidateMeasure();

                        context.Viewport.BorderLayoutEngine.StopPainting();
                        // Cell viewports skip the extra invalidation when UpdateBackground already
                        // invalidated.
                        if (this.ViewportType != ViewportType.Cell || !this.UpdateBackground(true))
                        {
                            this.InvalidateVisual();
                        }
                    }
                }

                // A false result means the button stayed on the same cell, but scrolling moved
                // that cell, so the adorner is re-measured.
                if (!this.SyncDataValidationFloatingButton(true, false, true))
                {
                    this._dvFilterButton?.InvalidateMeasure();
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Hover highlighting runs only with a computed window, a hover layer that is not
            // suspended, and a configured hover brush. Pointing at a filter layer that asks for
            // it, or at the pane's gray area, clears the highlight.
            if (this.Row != INVALID_ROW && this.HoverCellLayer != null && !this.HoverCellLayer.SuspendPaintHover)
            {
                var background = this.Spread.HoverCellBackground;
                if (background != null)
                {
                    Visual visual = e.OriginalSource as Visual;
                    if (visual != null)
                    {
                        var layer = TreeHelper.FindVisualParrent<UILayer>(visual);
                        if (layer is FilterLayer filterLayer && filterLayer.ClearHoverCellWhenMouseMove)
                        {
                            this.HoverCellLayer.ClearHoverCell();
                            return;
                        }
                    }
                    var pane = this.Pane;
                    if (pane.IsGrayArea(e))
                    {
                        this.HoverCellLayer.ClearHoverCell();
                        return;
                    }
                    this.HoverCellLayer.UpdateHoverCell(e.GetPosition(this), false);
                }
            }
        }

        /// <summary>
        /// Every point inside the bounds counts as a hit, so the panel receives mouse input even
        /// where no background is painted.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.ProcessMouseDown(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (Row != INVALID_ROW)
            {
                var hoverCellLayer = this.HoverCellLayer;
                if (hoverCellLayer != null)
                {
                    var background = this.Spread.HoverCellBackground;
                    if (background != null)
                    {
                        hoverCellLayer.ClearHoverCell();
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks in the viewport. A single left or right click raises the cell-click event
        /// for the clicked cell or its merged anchor. A double left click without Ctrl on the
        /// active cell starts editing, unless handlers cancel or take it.
        /// </summary>
        internal void ProcessMouseDown(MouseButtonEventArgs e)
        {
            // A source that consumes this event takes precedence over cell handling.
            var cp = e.OriginalSource as IConsumerProvider;
            if (cp != null && cp.IsConsummerAvailable(e))
                return;
            var spread = this.Spread;
            // A stale viewport that is no longer arranged forwards the click to its pane's current
            // viewport, if that one is arranged.
            if (!this.IsArrangeValid)
            {
                Viewport paneViewport = ((SpreadsheetPane)spread.GetPane(this.PaneRow, this.PaneColumn)).Viewport;
                if (paneViewport != this && paneViewport.IsArrangeValid)
                    paneViewport.ProcessMouseDown(e);
                return;
            }
            // Clicks are ignored while editing, during modeless selection, and in the pane's gray
            // area.
            if (spread.IsEditing || spread.IsModelessSelecting || Pane.IsGrayArea(e))
                return;
            var viewportType = this.ViewportType;
            if ((e.ClickCount == 1 && e.ChangedButton == MouseButton.Left) || e.ChangedButton == MouseButton.Right)
            {
                var worksheet = this._worksheet;
                var p = e.GetPosition(this);
                this.TranslateCellPosition(p, out int row, out int column);
                if (worksheet != null)
                {
                    if (viewportType == ViewportType.Cell)
                    {
                        Viewport.GetModelIndex(spread, row, column, worksheet, out int modelRow, out int modelColumn);
                        worksheet.OnCellClick(modelRow, modelColumn);
                    }
                }
            }
            if (e.ClickCount == 2 && e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && viewportType == ViewportType.Cell)
            {
                Point p = e.GetPosition(this);

                this.TranslateCellPosition(p, out int row, out int column);

                Viewport.GetModelIndex(spread, row, column, this._worksheet, out int modelRow, out int modelColumn);

                // A double click starts editing only on the current target: the new row's anchor
                // column, or the active cell. Otherwise the event is marked handled without
                // editing.
                if (spread.IsNewRowSelected)
                {
                    if (column != spread._newRowAnchorColumn)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    var worksheet = this._worksheet;
                    worksheet.View.GetActiveCell(out int currentRow, out int currentColumn);
                    if (currentRow != modelRow || currentColumn != modelColumn)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                int modelColumnIndex = spread.LayoutData.GetColumnLayoutModel(viewportType).GetModelIndex(column);
                var layoutModel = spread.LayoutData.GetRowLayoutModel(viewportType);
                // A negative row is a complement from the hit test. With a new row shown, a
                // complement equal to Count is the new-row slot, which is selected and put into
                // editing; other negative rows do nothing.
                if (row < 0)
                {
                    if (this.ShowNewRow)
                    {
                        row = ~row;
                        if (row == layoutModel.Count)
                        {
                            if (this.Worksheet.OnBeforeDoubleClick(modelRow, modelColumn))
                                return;

                            spread.SelectNewRow(modelColumnIndex, modelColumnIndex, -1);

                            if (spread.StartCellEditing(null, null))
                            {
                                e.Handled = true;
                            }
                        }
                    }
                    return;
                }

                var mousePos = e.GetPosition(this);

                // The worksheet's before-double-click handler can cancel editing, and a
                // mouse-aware visual under the pointer can handle the double click itself.
                if (this.Worksheet.OnBeforeDoubleClick(modelRow, modelColumn))
                    return;

                if (e.OriginalSource is DependencyObject oriSource)
                {
                    var mouseSupport = TreeHelper.FindVisualParrent<IMouseSupport>(oriSource);
                    if (mouseSupport != null)
                    {
                        if (mouseSupport.OnDoubleClick(e))
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }

                if (spread.StartCellEditing(e, mousePos))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Converts view indices to the model indices of the cell, or of its merged anchor. A
        /// complemented view row is first turned back into a view index, and a negative view column
        /// is complemented directly. For example, ~5 is treated as view row 5.
        /// </summary>
        internal static void GetModelIndex(BelnoRex spread, int viewRow, int viewColumn, GrapeCity.Spreadsheet.Worksheet worksheet, out int modelRow, out int modelColumn)
        {
            if (viewRow < 0)
            {
                viewRow = ~viewRow;
            }
            modelRow = viewRow;
            modelColumn = viewColumn;

            if (viewRow >= 0)
            {
                modelRow = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(viewRow);
            }
            else
            {
                modelRow = ~viewRow;
            }

            if (viewColumn >= 0)
            {
                modelColumn = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(viewColumn);
            }
            else
            {
                modelColumn = ~viewColumn;
            }

            if (worksheet.LayoutManager.FindMergedCell(modelRow, modelColumn, out GrapeCity.Spreadsheet.Reference mergedCell))
            {
                modelRow = mergedCell.Row;
                modelColumn = mergedCell.Column;
            }
        }

        /// <summary>
        /// Hit-tests a viewport point against the layout models, counting from Row and Column.
        /// Points past the last row or column come back as complements.
        /// </summary>
        internal void TranslateCellPosition(Point position, out int row, out int column)
        {
            var layoutDescriptor = _spread.LayoutData;
            row = layoutDescriptor.GetRowLayoutModel(ViewportType.Cell).FindIndex(Row, position.Y, true);
            column = layoutDescriptor.GetColumnLayoutModel(ViewportType.Cell).FindIndex(Column, position.X, true);
        }

        internal EditingLayer EditingLayer
        {
            get
            {
                var layer = this._editingLayer;
                if (layer == null)
                {
                    return this._editingLayer = this.GetLayer<EditingLayer>();
                }
                return layer;
            }
        }

        /// <summary>
        /// Returns the first child of type T, or null when there is none.
        /// </summary>
        internal T GetLayer<T>() where T : UILayer
        {
            var cs = this.Children;
            for (int i = 0, count = cs.Count; i < count; i++)
            {
                var layer = (UILayer)cs[i] as T;
                if (layer != null)
                {
                    return layer;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Computes a view range's rectangle relative to this viewport. Whole rows or columns are
        /// marked by -1, reversed ends are swapped, and the truncatable option limits the result to
        /// one index beyond each displayed edge so very large ranges stay small. For example, with
        /// rows 10..30 displayed, rows 0..100 become 9..31.
        /// </summary>
        internal Rect GetRangeBounds(UIReference viewRange, bool truncatable)
        {
            var worksheet = this.Worksheet;
            var viewportType = this.ViewportType;
            var layoutModel = this._spread.LayoutData.GetRowLayoutModel(viewportType);
            var columnLayoutModel = this._spread.LayoutData.GetColumnLayoutModel(viewportType);
            int rows = layoutModel.Count;
            int columns = columnLayoutModel.Count;
            int currentStart = viewRange.Row;
            int currentStart2 = viewRange.Column;
            int currentEnd = viewRange.Row2;
            int currentEnd2 = viewRange.Column2;

            double x, width, y, height;

            // A start of -1 expands to the view indices of the sheet's first and last row (or
            // column).
            if (currentStart == -1)
            {
                currentStart = layoutModel.GetViewIndex(0);
                currentEnd = layoutModel.GetViewIndex(worksheet.RowCount - 1);
            }
            else if (currentStart > currentEnd && currentEnd >= 0)
            {
                var temp = currentStart;
                currentStart = currentEnd;
                currentEnd = temp;
            }

            if (currentStart2 == -1)
            {
                currentStart2 = columnLayoutModel.GetViewIndex(0);
                currentEnd2 = columnLayoutModel.GetViewIndex(worksheet.ColumnCount - 1);
            }
            else if (currentStart2 > currentEnd2 && currentEnd2 >= 0)
            {
                var temp = currentStart2;
                currentStart2 = currentEnd2;
                currentEnd2 = temp;
            }

            if (truncatable)
            {
                if (currentStart < this.Row)
                    currentStart = Math.Max(this.Row - 1, 0);
                // The end may stop at the bottom new-row slot, index rows, only when a new row is
                // shown below the data.
                if (currentEnd > this.Row2)
                    currentEnd = Math.Min(this.Row2 + 1, (this.ShowNewRow && worksheet.DataManager.NewRowPosition != GrapeCity.Spreadsheet.NewRowPosition.Top) ? rows : (rows - 1));
                if (currentStart2 < this.Column)
                    currentStart2 = Math.Max(this.Column - 1, 0);
                if (currentEnd2 > this.Column2)
                    currentEnd2 = Math.Min(this.Column2 + 1, columns - 1);
            }


            // An inverted range keeps the start position with zero size.
            if (currentStart2 > currentEnd2)
            {
                x = columnLayoutModel.GetStartPostion(currentStart2, out width);
                width = 0;
            }
            else if (currentStart2 == currentEnd2)
            {
                x = columnLayoutModel.GetStartPostion(currentStart2, out width);
            }
            else
            {
                x = columnLayoutModel.GetStartPostion(currentStart2);
                width = columnLayoutModel.GetEndPostion(currentEnd2) - x;
            }

            if (currentStart > currentEnd)
            {
                y = layoutModel.GetStartPostion(currentStart, out height);
                height = 0;
            }
            else if (currentStart == rows)
            {
                // A start equal to the row count is the bottom new-row slot, placed after the last
                // row with the new-row height.
                y = (currentStart == 0 ? 0 : layoutModel.GetEndPostion(currentStart - 1));
                height = this.Spread.GetNewRowHeight(this.GetMajorWorksheet());
            }
            else if (currentStart == -1)
            {
                // A start of -1 here is the top new row, placed above row 0.
                height = this.Spread.GetNewRowHeight(this.GetMajorWorksheet());
                y = -height;
            }
            else if (currentStart == currentEnd)
            {
                y = layoutModel.GetStartPostion(currentStart, out height);
            }
            else
            {
                y = layoutModel.GetStartPostion(currentStart);
                height = layoutModel.GetEndPostion(currentEnd) - y;
            }

            // Positions are relative to OffsetX and OffsetY only; the pane's partial-scroll
            // offsets are not included.
            x -= this.OffsetX;
            y -= this.OffsetY;

            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Turns a drawing anchor (model row and column plus offsets) into a layout-space position.
        /// Offsets are scaled by the zoom percentage; for example, a ZoomScale of 150 multiplies
        /// them by 1.5. Each offset is capped at its cell's size.
        /// </summary>
        internal void GetLocation(GrapeCity.Spreadsheet.Drawing.AnchorPoint anchorPoint, bool fromPreRowColumn, out double x, out double y)
        {
            var rowLayoutModel = this._spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var columnLayoutModel = this._spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            double zoomFactor = this.Worksheet.View.ZoomScale / 100;

            int rowViewIndex = rowLayoutModel.GetViewIndex(anchorPoint.Row);
            double rowOffset = anchorPoint.RowOffset * zoomFactor;
            double size;

            // For a hidden anchor row, fromPreRowColumn pins the point to the end of the previous
            // visible row. Otherwise an offset of -1 puts it one unit above the next visible row.
            if (rowViewIndex < 0)
            {
                if (fromPreRowColumn)
                {
                    rowViewIndex = ~rowViewIndex - 1;
                    if (rowViewIndex >= 0)
                    {
                        rowOffset = rowLayoutModel.GetSize(rowViewIndex);
                    }
                }
                else
                {
                    rowOffset = -1;
                    rowViewIndex = ~rowViewIndex;
                }
            }

            // A hidden anchor row before every visible row resolves to y = 0.
            if (rowViewIndex < 0)
            {
                y = 0;
            }
            else
            {
                y = rowLayoutModel.GetStartPostion(rowViewIndex, out size);
                y += Math.Min(size, rowOffset);
            }

            int colViewIndex = columnLayoutModel.GetViewIndex(anchorPoint.Column);
            double colOffset = anchorPoint.ColumnOffset * zoomFactor;

            if (colViewIndex < 0)
            {
                if (fromPreRowColumn)
                {
                    colViewIndex = ~colViewIndex - 1;
                    // A hidden anchor column before every visible column puts x at 0.
                    if (colViewIndex < 0)
                    {
                        x = 0;
                        return;
                    }
                    colOffset = columnLayoutModel.GetSize(colViewIndex);
                }
                else
                {
                    colOffset = -1;
                    colViewIndex = ~colViewIndex;
                }
            }

            x = columnLayoutModel.GetStartPostion(colViewIndex, out size);
            x += Math.Min(size, colOffset);

        }

        /// <summary>
        /// Indexes the explicit merged cells first and continues into the auto-merged ones. For
        /// example, with three explicit entries, index 4 returns auto entry 1. An index out of
        /// range returns an empty reference.
        /// </summary>
        internal GrapeCity.Spreadsheet.Reference GetModelMergedCell(int index, bool includeAutoMergedCells)
        {
            UIReference[] _m_c;
            int commonCount;

            if ((_m_c = this._modelMergedCells) != null)
            {
                commonCount = _m_c.Length;
                if (index >= 0 && index < commonCount)
                {
                    return _m_c[index];
                }
            }
            else
            {
                commonCount = 0;
            }
            if (includeAutoMergedCells && (_m_c = this._modelAutoMergedCells) != null)
            {
                index -= commonCount;
                if (index >= 0 && index < _m_c.Length)
                {
                    return _m_c[index];
                }
            }
            return GrapeCity.Spreadsheet.Reference.Empty;
        }

        internal bool IsActived
        {
            get
            {
                // A viewport detached from a spread counts as active; otherwise its pane indices
                // must match the spread's active viewport.
                return this._spread == null || (this._spread.ActiveColumnViewport == this.PaneColumn && this._spread.ActiveRowViewport == this.PaneRow);
            }
        }

        public Pen GridlineStroke
        {
            get
            {
                // The pen is cached only once a grid layer exists. Before that, null is returned
                // and nothing is cached.
                if (this._gridlineStroke == null)
                {
                    var gridLayer = this.GridLineLayer;
                    if (gridLayer == null)
                    {
                        return null;
                    }
                    var pen = new Pen(gridLayer._gridlineColor, 1);
                    this._gridlineStroke = pen;
                }
                return this._gridlineStroke;
            }
        }

        /// <summary>
        /// The displayed window in view indices.
        /// </summary>
        public UIReference LimitedBorderArea
        {
            get
            {
                return new UIReference(this.Row, this.Column, Row2, Column2);
            }
        }

        /// <summary>
        /// Selects how IsCellVisible treats merged cells along one axis.
        /// </summary>
        public enum CellVisibleType
        {
            /// <summary>
            /// The cell's own view index must lie inside the window.
            /// </summary>
            AbsoluteCell = 0,
            /// <summary>
            /// The merged block's first row or column must be displayed.
            /// </summary>
            AnchorMergedCell,
            /// <summary>
            /// Any part of the merged block must be displayed.
            /// </summary>
            MergedCell
        }

        #region sheetView

        /// <summary>
        /// Returns a cell's layout rectangle shifted by the given offsets. NEW_DATA_ROW is placed
        /// above row 0 for a top new row and after the last row otherwise, and negative rows or
        /// columns give zero position and size in that dimension.
        /// </summary>
        internal void GetLayoutInfo(int row, int column, out double x, out double y, out double width, out double height, double offsetX, double offsetY)
        {
            var spread = this.Spread;
            var ld = spread.LayoutData;
            var columnLayoutModel = ld.GetColumnLayoutModel(this.ViewportType);
            var rowLayoutModel = ld.GetRowLayoutModel(this.ViewportType);
            if (row > -1)
            {
                if (row == Viewport.NEW_DATA_ROW)
                {
                    var worksheet = this.GetMajorWorksheet();
                    height = spread.GetNewRowHeight(worksheet);
                    if (worksheet.DataManager.NewRowPosition == GrapeCity.Spreadsheet.NewRowPosition.Top)
                    {
                        y = -height;
                    }
                    else
                    {
                        int viewRow = rowLayoutModel.Count;
                        y = viewRow == 0 ? 0 : rowLayoutModel.GetEndPostion(viewRow - 1);
                    }
                }
                else
                {
                    y = rowLayoutModel.GetStartPostion(row, out height);
                }
            }
            else
            {
                y = 0;
                height = 0;
            }
            if (column > -1)
            {
                x = columnLayoutModel.GetStartPostion(column, out width);
            }
            else
            {
                x = 0;
                width = 0;
            }

            x = x - offsetX;
            y = y - offsetY;
        }

        /// <summary>
        /// Returns the displayed view row under the point. A point above the window returns ~Row
        /// and one below returns ~(Row2 + 1). For example, with rows 5..15 displayed, y = -3 gives
        /// ~5, which is -6.
        /// </summary>
        internal int GetCurrentRow(Point currentPosition)
        {
            int rowIndex = this.Row;
            if (rowIndex == Viewport.INVALID_ROW)
            {
                this.UpdateRowColumn(this.RenderSize);
                rowIndex = this.Row;
            }
            if (currentPosition.Y < 0)
            {
                return ~rowIndex;
            }

            int currentPosIndex = this.Spread.LayoutData.GetRowLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).FindIndex(rowIndex, currentPosition.Y, true);
            if (currentPosIndex < rowIndex)
            {
                return ~rowIndex;
            }

            rowIndex = this.Row2;
            if (currentPosIndex > rowIndex)
            {
                return ~(rowIndex + 1);
            }

            return currentPosIndex;
        }

        /// <summary>
        /// The column counterpart of GetCurrentRow. Unlike it, it does not recompute an uncomputed
        /// window.
        /// </summary>
        internal int GetCurrentColumn(Point currentPosition)
        {
            int columnIndex = this.Column;
            if (currentPosition.X < 0)
            {
                return ~columnIndex;
            }
            int currentPosIndex = this.Spread.LayoutData.GetColumnLayoutModel(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType.Cell).FindIndex(columnIndex, currentPosition.X, true);
            if (currentPosIndex < columnIndex)
            {
                return ~columnIndex;
            }

            columnIndex = this.Column2;
            if (currentPosIndex > columnIndex)
            {
                return ~(columnIndex + 1);
            }

            return currentPosIndex;
        }
        #endregion

        /// <summary>
        /// Explicit merges from the layout manager are reported first and flagged as not auto. A
        /// cell found only through this viewport's cached model arrays, which include the
        /// auto-merged ones, is flagged as auto-merged.
        /// </summary>
        bool GrapeCity.Spreadsheet.Printing.IMergeCellSupport.FindMergedCell(GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, out GrapeCity.Spreadsheet.Reference mergedCell, out bool isAutoMergeCell)
        {
            var lm = worksheet.LayoutManager;
            isAutoMergeCell = false;
            if (lm.FindMergedCell(row, column, out mergedCell))
                return true;
            else
            {
                if (this.TryGetModelMergeCell(row, column, true, ref mergedCell))
                {
                    isAutoMergeCell = true;
                    return true;
                }
            }
            return false;
        }
    }
}
