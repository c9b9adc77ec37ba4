/*
 * Provides one shared engine that builds the WPF layer stacks of spreadsheet viewports, works out
 * which rows and columns fit in each pane, and reports screen rectangles for named areas of the
 * control. SetupHeaderViewportLayer and SetupViewportLayers rebuild a viewport's layers from
 * scratch, based on the view mode and the sheet settings. GetOrCreateLayoutData caches one
 * LayoutData on the spread. Once controls exist, it fills that LayoutData through UpdatePaneHeight
 * and UpdatePaneWidth, which take away header and outline space via CalculateViewportHeight and
 * CalculateViewportWidth. GetBound and GetVisibleCount read live pane, scroll bar and viewport
 * state, so their results depend on layout having run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GrapeCity.Wpf.SpreadSheet.Controls;

using _RangeGroupDirection = GrapeCity.Spreadsheet.RangeGroupDirection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Wpf;
using ColumnGroup = GrapeCity.Spreadsheet.ColumnGroup;
using LayoutManager = GrapeCity.Spreadsheet.LayoutManager;
using Pane = GrapeCity.Wpf.SpreadSheet.Controls.Pane;
using PaneType = GrapeCity.Wpf.SpreadSheet.Controls.PaneType;
using RowGroup = GrapeCity.Spreadsheet.RowGroup;
using Style = GrapeCity.Spreadsheet.Style;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows;
using Point = System.Windows.Point;
using Thickness = System.Windows.Thickness;
using WindowsRectangle = System.Windows.Shapes.Rectangle;
using GrapeCity.Spreadsheet.Data.Validation;
using GrapeCity.Spreadsheet.Message;
using GrapeCity.Spreadsheet.Wpf.Accessibility;
using System.Windows.Automation.Peers;
using System.Reflection;
using GrapeCity.Windows.SpreadSheet.Windows;
using AccessibleStates = GrapeCity.Windows.SpreadSheet.Win32.AccessibleStates;
using AccessibleRole = GrapeCity.Windows.SpreadSheet.Win32.AccessibleRole;
using System.Windows.Interop;
using GrapeCity.Spreadsheet.Wpf.Controls;
using IViewPort = GrapeCity.Spreadsheet.Data.IViewPort;
using LayoutModel = GrapeCity.Spreadsheet.FarPoint.Model.LayoutModel;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Resize = GrapeCity.Spreadsheet.FarPoint.MessageData.Resize;
using ResizeMode = GrapeCity.Spreadsheet.FarPoint.UserInput.ResizeMode;
using Size = GrapeCity.Spreadsheet.FarPoint.Model.Size;
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    sealed class SpreadsheetViewEngine : IViewEngine
    {
        /// <summary>
        /// The single shared instance, created by the static constructor; the private constructor
        /// keeps other code from making more. UILayer falls back to it when its viewport is null or
        /// supplies no engine.
        /// </summary>
        internal static SpreadsheetViewEngine Instance;
        /// <summary>
        /// The same value 19 appears as a literal in CalculateViewportWidth and
        /// CalculateViewportHeight, where it is scaled by zoom for each outline level.
        /// </summary>
        internal const int OUTLINE_BUTTON_SIZE = 19;
        static SpreadsheetViewEngine()
        {
            Instance = new SpreadsheetViewEngine();
        }

        private SpreadsheetViewEngine()
        {
        }
        
        /// <summary>
        /// Returns the rectangle of the requested area in the spread's own coordinates, by
        /// translating the origin of the relevant pane, scroll bar, grid child or tab strip with
        /// TranslatePoint. index selects a pane, a tab or a row/column depending on the area.
        /// rowPaneIndex and columnPaneIndex are used only for Pane, Column and Row. Areas without a
        /// case, and tab strip areas whose control is not found in the bottom grid, yield
        /// Rect.Empty.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public Rect GetBound(BelnoRex spread, _SpreadsheetAreas spreadsheetAreas, int index = -1, int rowPaneIndex = 0, int columnPaneIndex = 0)
        {
            // A negative index, including the default -1, becomes pane 0 for pane lookups, but the
            // raw index is still passed on for tab strip buttons and for rows and columns.
            int paneIndex = index < 0 ? 0 : index;
            switch (spreadsheetAreas)
            {
                case _SpreadsheetAreas.Corner:
                    {
                        // The corner belongs to the top-left pane, so index plays no part here.
                        SpreadsheetPane pane = spread.GetPane(0, 0) as SpreadsheetPane;
                        return pane.GetBound(spreadsheetAreas, 0);
                    }
                case _SpreadsheetAreas.ColumnHeader:
                case _SpreadsheetAreas.HorizontalOutline:
                    {
                        // The column header and horizontal outline are read from pane row 0 of the
                        // chosen pane column, because GetPane takes the row pane first.
                        SpreadsheetPane pane = spread.GetPane(0, paneIndex) as SpreadsheetPane;
                        return pane.GetBound(spreadsheetAreas, 0);
                    }
                case _SpreadsheetAreas.RowHeader:
                case _SpreadsheetAreas.VerticalOutline:
                    {
                        // The row header and vertical outline are read from pane column 0 of the
                        // chosen pane row.
                        SpreadsheetPane pane = spread.GetPane(paneIndex, 0) as SpreadsheetPane;
                        return pane.GetBound(spreadsheetAreas, 0);
                    }
                // Spans from the top-left pane's origin to the bottom of the bottom grid and the
                // right edge of the first vertical scroll bar, so it takes in the panes, the
                // scroll bars and the grid holding the tab strip.
                case _SpreadsheetAreas.Window:
                    {
                        SpreadsheetPane rowPane = spread.GetPane(0, 0) as SpreadsheetPane;
                        Point ltPoint = rowPane.TranslatePoint(new Point(0, 0), spread);

                        Grid grid = spread.GetBottomGrid();
                        double maxY = grid.TranslatePoint(new Point(grid.ActualWidth, grid.ActualHeight), spread).Y;
                        ScrollBar v = spread.GetScrollBar(false, 0);
                        double maxX = v.TranslatePoint(new Point(v.RenderSize.Width, 0), spread).X;
                        return new Rect(ltPoint, new Point(maxX, maxY));
                    }
                case _SpreadsheetAreas.Panes:
                    {
                        SpreadsheetPane leftTopPane = spread.GetPane(0, 0) as SpreadsheetPane;
                        Point ltPoint = leftTopPane.TranslatePoint(new Point(0, 0), spread);
                        // GetPane takes the row pane first, so the vertical pane count is
                        // passed in that slot here and the horizontal count second, the same
                        // order used in GetOrCreateLayoutData.
                        SpreadsheetPane rightBottomPane = spread.GetPane(spread.WorkbookInternal.ActiveSheet.LayoutManager.GetVerticalPaneCount() - 1, spread.WorkbookInternal.ActiveSheet.LayoutManager.GetHorizontalPaneCount() - 1) as SpreadsheetPane;
                        // The far corner of the last pane closes the rectangle, so with two by two
                        // panes the result covers all four.
                        Point rbPoint = rightBottomPane
                            .TranslatePoint(new Point(rightBottomPane.ActualWidth, rightBottomPane.ActualHeight), spread);
                        return new Rect(ltPoint, rbPoint);
                    }
                // Uses both explicit pane indexes, while HorizontalPane and VerticalPane below fix
                // the other index at 0.
                case _SpreadsheetAreas.Pane:
                    {
                        SpreadsheetPane spreadsheetPane = spread.GetPane(rowPaneIndex, columnPaneIndex) as SpreadsheetPane;
                        Point point = spreadsheetPane.TranslatePoint(new Point(0, 0), spread);
                        return new Rect(point, spreadsheetPane.RenderSize);
                    }
                case _SpreadsheetAreas.HorizontalPane:
                    {
                        SpreadsheetPane spreadsheetPane = spread.GetPane(0, paneIndex) as SpreadsheetPane;
                        Point point = spreadsheetPane.TranslatePoint(new Point(0, 0), spread);
                        return new Rect(point, spreadsheetPane.RenderSize);
                    }
                case _SpreadsheetAreas.VerticalPane:
                    {
                        SpreadsheetPane spreadsheetPane = spread.GetPane(paneIndex, 0) as SpreadsheetPane;
                        Point point = spreadsheetPane.TranslatePoint(new Point(0, 0), spread);
                        return new Rect(point, spreadsheetPane.RenderSize);
                    }
                case _SpreadsheetAreas.TabStrip:
                case _SpreadsheetAreas.TabStripButton:
                case _SpreadsheetAreas.TabStripResizer:
                    {
                        // The bottom grid holds the tab strip and its splitter; the first child of
                        // the matching type is used.
                        Grid grid = spread.GetBottomGrid();
                        if (spreadsheetAreas == _SpreadsheetAreas.TabStripResizer)
                        {
                            for (int i = 0; i < grid.Children.Count; i++)
                            {
                                if (grid.Children[i] is GridSplitter splitter)
                                {
                                    Point point = splitter.TranslatePoint(new Point(0, 0), spread);
                                    return new Rect(point, splitter.RenderSize);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < grid.Children.Count; i++)
                            {
                                if (grid.Children[i] is TabStrip tabStrip)
                                {
                                    if (spreadsheetAreas == _SpreadsheetAreas.TabStrip)
                                    {
                                        Point point = tabStrip.TranslatePoint(new Point(0, 0), spread);
                                        return new Rect(point, tabStrip.RenderSize);
                                    }
                                    else
                                    {
                                        // TabStripButton hands the raw index to the tab strip, and
                                        // that index may still be -1.
                                        return tabStrip.GetBound(index);
                                    }
                                }
                            }
                        }
                    }
                    // Reached only when the searched child is missing, which leads to the
                    // Rect.Empty return.
                    break;
                case _SpreadsheetAreas.HorizontalScrollBars:
                    {
                        // There is one horizontal bar per pane column; the rectangle runs from the
                        // first bar's origin to the far corner of the last one. With three pane
                        // columns, bars 0 and 2 bound it.
                        ScrollBar scrollBar = spread.GetScrollBar(true, 0);
                        ScrollBar scrollBar2 = spread.GetScrollBar(true, spread.WorkbookInternal.ActiveSheet.LayoutManager.GetHorizontalPaneCount() - 1);
                        Point lt = scrollBar.TranslatePoint(new Point(0, 0), spread);
                        Point rb = scrollBar2.TranslatePoint(new Point(scrollBar2.ActualWidth, scrollBar2.ActualHeight), spread);

                        return new Rect(lt, rb);
                    }
                case _SpreadsheetAreas.HorizontalScrollBar:
                    {
                        ScrollBar scrollBar = spread.GetScrollBar(true, paneIndex);
                        Point point = scrollBar.TranslatePoint(new Point(0, 0), spread);
                        return new Rect(point, scrollBar.RenderSize);
                    }
                case _SpreadsheetAreas.VerticalScrollBars:
                    {
                        // Same span for vertical bars, with one bar per pane row.
                        ScrollBar scrollBar = spread.GetScrollBar(false, 0);
                        ScrollBar scrollBar2 = spread.GetScrollBar(false, spread.WorkbookInternal.ActiveSheet.LayoutManager.GetVerticalPaneCount() - 1);
                        Point lt = scrollBar.TranslatePoint(new Point(0, 0), spread);
                        Point rb = scrollBar2.TranslatePoint(new Point(scrollBar2.ActualWidth, scrollBar2.ActualHeight), spread);
                        return new Rect(lt, rb);
                    }
                case _SpreadsheetAreas.VerticalScrollBar:
                    {
                        ScrollBar verticalScrollBar = spread.GetScrollBar(false, paneIndex);
                        Point point = verticalScrollBar.TranslatePoint(new Point(0, 0), spread);
                        return new Rect(point, verticalScrollBar.RenderSize);
                    }
                case _SpreadsheetAreas.Column:
                case _SpreadsheetAreas.Row:
                    {
                        // Rows and columns are measured inside the given pane, and index is passed
                        // as the row or column number.
                        SpreadsheetPane spreadsheetPane = spread.GetPane(rowPaneIndex, columnPaneIndex) as SpreadsheetPane;
                        return spreadsheetPane.GetBound(spreadsheetAreas, index);
                    }
            }
            return Rect.Empty;
        }

        /// <summary>
        /// Rebuilds a header viewport's layers in add order. Content comes first, using a
        /// column-specific content layer for column headers, then grid lines and borders when
        /// gridlines are shown. In Normal mode, resizer, selection, merged-cell, table header and
        /// drag-drop layers follow. Other modes get only the merged-cell layer after the content
        /// and any grid lines and borders.
        /// </summary>
        internal void SetupHeaderViewportLayer(HeaderViewport viewport)
        {
            BelnoRex spreadSheet = viewport.Spread;
            ViewMode viewMode = viewport.Spread.ViewMode;
            bool isNormalViewMode = viewMode == ViewMode.Normal;

            // Clearing first lets repeated calls rebuild the stack rather than append duplicate
            // layers.
            viewport.ClearLayers();
            if (viewport is ColumnHeaderViewport)
            {
                viewport.AddLayer(new ColumnHeaderCellsContentLayer(viewport));
            }
            else
            {
                viewport.AddLayer(new HeaderCellsContentLayer(viewport));
            }

            if (viewport.Worksheet.View.DisplayGridlines)
            {
                viewport.AddLayer(new GridLineLayer(viewport));
                // Borders are dropped only in Print mode with a draft page setup. Because ||
                // short-circuits, the SubWorksheet and Owner casts run only in Print mode, and
                // they throw if the header's worksheet is not a SubWorksheet owned by a Worksheet.
                if (viewMode != ViewMode.Print || !((Worksheet)((SubWorksheet)viewport.Worksheet).Owner).PageSetup.Draft)
                    viewport.AddLayer(new BorderLayer(viewport));
            }

            MergedCellSelectionPolicy mergedCellSelectionPolicy = spreadSheet._mergedCellSelectionPolicy;

            // Created once so it can be placed at different positions below; hit testing is turned
            // off in Print mode.
            var mergedCellsContentLayer = new MergedCellsContentLayer(viewport);
            mergedCellsContentLayer.IsHitTestVisible = spreadSheet.ViewMode != ViewMode.Print;
            if (isNormalViewMode)
            {
                viewport.AddLayer(new HeaderResizerLayer(viewport, false));
                // The policy decides the add order: Simple adds selection before merged content,
                // and any other policy adds merged content first and selection after it.
                if (mergedCellSelectionPolicy == MergedCellSelectionPolicy.Simple)
                {
                    viewport.AddLayer(new HeaderSelectionLayer(viewport));
                    viewport.AddLayer(mergedCellsContentLayer);
                }
                else
                {
                    viewport.AddLayer(mergedCellsContentLayer);
                    viewport.AddLayer(new HeaderSelectionLayer(viewport));
                }

                // A second resizer layer, this time with the flag set, is added after selection
                // and merged content.
                viewport.AddLayer(new HeaderResizerLayer(viewport, true));

                if (viewport is ColumnHeaderViewport columnHeaderViewport)
                {
                    viewport.AddLayer(new TableHeaderLayer(viewport));
                }

                switch (viewport.ViewportType)
                {
                    case ViewportType.ColumnHeader:
                        // DragDropMode is a flag set, and each header type gets the drag layer
                        // only when its own bit is on; a mode with both bits enables the layer on
                        // both header types.
                        if ((spreadSheet.DragDropMode & DragDropMode.Column) != 0)
                        {
                            viewport.AddLayer(new DragDropRowColumnLayer(viewport));
                        }

                        break;
                    case ViewportType.RowHeader:
                        if ((spreadSheet.DragDropMode & DragDropMode.Row) != 0)
                        {
                            viewport.AddLayer(new DragDropRowColumnLayer(viewport));
                        }

                        break;
                }

            }
            else
            {
                viewport.AddLayer(mergedCellsContentLayer);
            }
        }

        /// <summary>
        /// Rebuilds a cell viewport's layers in add order. First come optional grid lines, hover,
        /// cell content, merged content and borders. In Normal mode, filter, table, selection,
        /// formula selection and data validation layers follow. Then come shapes and contextual
        /// layers, and editing for the Cell viewport type only. Modes other than Normal keep only
        /// grid lines, the two content layers and, unless printing a draft, borders and shapes.
        /// </summary>
        internal void SetupViewportLayers(Viewport viewport)
        {
            ViewMode viewMode = viewport.Spread.ViewMode;
            bool isNormalViewMode = viewMode == ViewMode.Normal;

            viewport.ClearLayers();
            Worksheet worksheet = viewport.Worksheet;
            if (worksheet.View.DisplayGridlines)
            {
                GridLineLayer layer = new GridLineLayer(viewport);
                viewport.AddLayer(layer);
            }

            if (isNormalViewMode)
            {
                viewport.AddLayer(new HoverCellLayer(viewport));
            }

            viewport.AddLayer(new CellsContentLayer(viewport));
            viewport.AddLayer(new MergedCellsContentLayer(viewport));
            

            // Draft printing leaves out borders here and shapes below; any mode other than Print
            // keeps both.
            if (viewMode != ViewMode.Print || !worksheet.PageSetup.Draft)
                viewport.AddLayer(new BorderLayer(viewport));

            if (isNormalViewMode)
            {
                viewport.AddLayer(new FilterLayer(viewport));
                viewport.AddLayer(new TableLayer(viewport));
                viewport.AddLayer(new SelectionLayer(viewport));
                viewport.AddLayer(new FormulaSelectionLayer(viewport));
                viewport.AddLayer(new DataValidationLayer(viewport));
            }

            if (viewMode != ViewMode.Print || !worksheet.PageSetup.Draft)
                viewport.AddLayer(new ShapesLayer(viewport));

            if (isNormalViewMode)
            {
                viewport.AddLayer(new ContextualLayer(viewport));

                // Only the Cell viewport type gets an editing layer; other viewport types get
                // none.
                if (viewport.ViewportType == ViewportType.Cell)
                {
                    viewport.AddLayer(new EditingLayer(viewport));
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the internal overload.
        /// </summary>
        LayoutData IViewEngine.GetOrCreateLayoutData(BelnoRex spread, Worksheet worksheet)
        {
            return GetOrCreateLayoutData(spread, worksheet);
        }
        /// <summary>
        /// Returns the spread's cached layout, creating and caching it on the first call. The
        /// worksheet argument only matters at creation: once a layout is cached, the same
        /// LayoutData comes back whatever sheet is passed. A new sheet or zoom takes effect only
        /// after _spreadLayout is set back to null.
        /// </summary>
        internal LayoutData GetOrCreateLayoutData(BelnoRex spread, Worksheet worksheet = null)
        {
            var ret = spread._spreadLayout;
            if (ret == null)
            {
                var sheet = worksheet ?? spread.WorkbookInternal.ActiveSheet;
                var maxLayoutColumnWidth = spread._maxLayoutColumnWidth;
                // A stored maximum column width of 0 means no limit and becomes double.MaxValue.
                var layoutData = new LayoutData(sheet, sheet.View.ZoomScale, maxLayoutColumnWidth == 0d ? double.MaxValue : maxLayoutColumnWidth);
                // Pane sizes come from live controls, so UpdatePaneHeight and UpdatePaneWidth are
                // not called here until the controls exist.
                if (spread.ControlsCreated)
                {
                    int rowPaneCount = sheet.LayoutManager.GetVerticalPaneCount();
                    int columnPaneCount = sheet.LayoutManager.GetHorizontalPaneCount();
                    for (int i = 0; i < rowPaneCount; i++)
                    {
                        // Pane rows are measured down the first pane column, and pane columns
                        // across the first pane row.
                        var pane = spread.GetPane(i, 0);
                        UpdatePaneHeight(layoutData, i, pane.ActualHeight);
                    }
                    for (int i = 0; i < columnPaneCount; i++)
                    {
                        var pane = spread.GetPane(0, i);
                        UpdatePaneWidth(layoutData, i, pane.ActualWidth);
                    }
                }
                // Stored before returning so later calls reuse it.
                spread._spreadLayout = layoutData;
                return layoutData;
            }
            else
                return ret;
        }
        /// <summary>
        /// Each pane is a SpreadsheetPane; GetBound, GetVisibleCount and RefreshDataValidationLayer
        /// cast panes back to this type.
        /// </summary>
        internal GrapeCity.Wpf.SpreadSheet.Controls.Pane CreatePane(PaneType type, int paneRow, int paneColumn, BelnoRex spread)
        {
            SpreadsheetPane pane = new SpreadsheetPane(type, paneRow, paneColumn, spread);
            return pane;
        }
        Pane IViewEngine.CreatePane(PaneType type, int paneRow, int paneColumn, BelnoRex spread)
        {
            return CreatePane(type, paneRow, paneColumn, spread);
        }

        /// <summary>
        /// Works out which column layout items fit in one pane column and stores them in
        /// DisplayColumnLayoutItems[paneColumn]. The usable width comes from
        /// CalculateViewportWidth, the first column from the layout manager, and the end of the run
        /// from FindIndex.
        /// </summary>
        public void UpdatePaneWidth(LayoutData layoutData, int paneColumn, double paneWidth)
        {
            var worksheet = layoutData.Worksheet;
            LayoutManager layoutManager = worksheet.LayoutManager;
            var layoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
            var constraint = CalculateViewportWidth(layoutData, paneColumn, paneWidth);
            // The pane's first column is clamped to the last sheet column, so a pane starting past
            // the end still measures from ColumnCount - 1, unlike the empty early return in
            // UpdatePaneHeight.
            var paneRowIndex = Math.Min(layoutManager.GetPaneColumn(paneColumn), worksheet.ColumnCount - 1);
            int viewIndex = layoutModel.GetViewIndex(paneRowIndex);
            // A negative result is the bitwise complement of a position, as with
            // Array.BinarySearch, and ~ recovers it: -4 becomes 3.
            if (viewIndex < 0)
            {
                viewIndex = ~viewIndex;
            }
            int index = layoutModel.FindIndex(viewIndex, constraint, true);
            // A negative FindIndex result is decoded and then stepped back by one: -6 becomes 5
            // and then 4, so the last item kept is the one before that position.
            if (index < 0)
            {
                index = ~index - 1;
            }
            // Counts the items from viewIndex to index inclusive, never below zero: viewIndex 2
            // and index 4 give 3 items, and index 1 gives 0 and an empty array.
            int fixedViewCount = Math.Max(0, index - viewIndex + 1);
            var visibleItems = new LayoutItem[fixedViewCount];
            layoutModel.CopyTo(visibleItems, 0, viewIndex, fixedViewCount);

            layoutData.DisplayColumnLayoutItems[paneColumn] = visibleItems;
        }

        /// <summary>
        /// Row counterpart of UpdatePaneWidth. It stores into DisplayRowLayoutItems[paneRow], with
        /// the space for column headers and column outlines removed.
        /// </summary>
        public void UpdatePaneHeight(LayoutData layoutData, int paneRow, double paneHeight)
        {
            var worksheet = layoutData.Worksheet;
            LayoutManager layoutManager = worksheet.LayoutManager;
            var layoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
            var constraint = CalculateViewportHeight(layoutData, paneRow, paneHeight);
            // A pane whose first row lies beyond the sheet gets an empty item array instead of
            // being clamped the way columns are.
            if (layoutManager.GetPaneRow(paneRow) >= worksheet.RowCount)
            {
                layoutData.DisplayRowLayoutItems[paneRow] = new LayoutItem[0];
                return;
            }
            var paneRowIndex = layoutManager.GetPaneRow(paneRow);
            int viewIndex = layoutModel.GetViewIndex(paneRowIndex);

            if (viewIndex < 0)
            {
                viewIndex = ~viewIndex;
            }

            // Uses the same complement decoding and inclusive count as UpdatePaneWidth.
            int index = layoutModel.FindIndex(viewIndex, constraint, true);
            if (index < 0)
            {
                index = ~index - 1;
            }
            int fixedViewCount = Math.Max(0, index - viewIndex + 1);
            var visibleItems = new LayoutItem[fixedViewCount];
            layoutModel.CopyTo(visibleItems, 0, viewIndex, fixedViewCount);

            layoutData.DisplayRowLayoutItems[paneRow] = visibleItems;
        }

        /// <summary>
        /// Only pane column 0 loses room to the row header and the row outline; other pane columns
        /// keep their full width. Width 500, header 40 and two outline levels at zoom 1.5 give 500
        /// - 40 - (2 * 28 + 3) = 401.
        /// </summary>
        public double CalculateViewportWidth(LayoutData layoutData, int paneColumn, double paneWidth)
        {
            double ret = paneWidth;

            if (paneColumn == 0)
            {
                var rowLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.RowHeader);
                ret = paneWidth - rowLayoutModel.TotalSize;

                int maxRowOutLine = layoutData.Worksheet.LayoutManager.RowOutline.MaxOutlineLevel;
                if (maxRowOutLine > 0)
                {
                    // The int cast truncates each level before multiplying, so zoom 1.5 yields 28
                    // per level rather than 28.5, and the 3 is added once however many levels
                    // exist.
                    ret -= maxRowOutLine * (int)(19 * layoutData.Zoom) + 3;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirror of CalculateViewportWidth: only pane row 0 subtracts the column header height and
        /// the column outline levels. Height 300 with a header of 20 and one level at zoom 1
        /// becomes 300 - 20 - 22 = 258.
        /// </summary>
        public double CalculateViewportHeight(LayoutData layoutData, int paneRow, double paneHeight)
        {
            double ret = paneHeight;
            
            if(paneRow == 0)
            {
                var columnLayoutModel = layoutData.GetRowLayoutModel(ViewportType.ColumnHeader);
                ret = paneHeight - columnLayoutModel.TotalSize;

                int maxColumnOutLine = layoutData.Worksheet.LayoutManager.ColumnOutline.MaxOutlineLevel;
                if (maxColumnOutLine > 0)
                {
                    ret -= maxColumnOutLine * (int)(19 * layoutData.Zoom) + 3;
                }
            }
            return ret;
        }
        /// <summary>
        /// Counts the columns (when isHorizontal) or rows visible in one pane column or pane row,
        /// counting the last one only when it is fully displayed. It scans the panes along the
        /// other axis and uses the first whose cell viewport, or else its header viewport, has
        /// created controls and a non-empty range. Returns 0 when no such viewport is found or a
        /// pane is missing.
        /// </summary>
        public int GetVisibleCount(BelnoRex spread, int paneIndex, bool isHorizontal)
        {
            // Forces a layout pass so the viewports have controls before they are read.
            if (!spread.ControlsCreated)
            {
                spread.UpdateLayout();
            }

            var worksheet = spread.ActiveSheet;
            SpreadsheetPane spreadsheetPane;
            Viewport viewport;
            var viewCount = 0;
            if (isHorizontal)
            {
                int horizontalPaneCount = worksheet.LayoutManager.GetVerticalPaneCount();
                for (int i = 0; i < horizontalPaneCount; i++)
                {
                    spreadsheetPane = (SpreadsheetPane)spread.GetPane(i, paneIndex);
                    if (spreadsheetPane == null)
                    {
                        return 0;
                    }
                    viewport = spreadsheetPane.Viewport;
                    if (viewport.IsControlsCreated &&
                        viewport.Row <= viewport.Row2 && viewport.Column <= viewport.Column2)
                    {
                        // Column 3 to Column2 10 gives 7, or 8 when column 10 is fully shown.
                        viewCount = viewport.Column2 - viewport.Column + (viewport.IsColumnFullDisplayed(viewport.Column2) ? 1 : 0);
                        break;
                    }
                    else
                    {
                        viewport = spreadsheetPane._columnHeader;
                        // Casting to object compares the reference directly, bypassing any
                        // overloaded equality operator.
                        if ((object)viewport != null && viewport.IsControlsCreated &&
                            viewport != null &&
                            viewport.Row <= viewport.Row2 && viewport.Column <= viewport.Column2)
                        {
                            viewCount = viewport.Column2 - viewport.Column + (viewport.IsColumnFullDisplayed(viewport.Column2) ? 1 : 0);
                            break;
                        }
                    }
                }
            }
            else
            {
                int verticalPaneCount = worksheet.LayoutManager.GetHorizontalPaneCount();
                for (int i = 0; i < verticalPaneCount; i++)
                {
                    spreadsheetPane = (SpreadsheetPane)spread.GetPane(paneIndex, i);
                    if (spreadsheetPane == null)
                    {
                        return 0;
                    }
                    viewport = spreadsheetPane.Viewport;
                    if (viewport.IsControlsCreated &&
                        (viewport.Row <= viewport.Row2 && viewport.Column <= viewport.Column2))
                    {
                        // Row 0 to Row2 20 gives 20, or 21 when row 20 is fully shown.
                        viewCount = viewport.Row2 - viewport.Row + (viewport.IsRowFullDisplayed(viewport.Row2) ? 1 : 0);
                        break;
                    }
                    else
                    {
                        viewport = spreadsheetPane._rowHeader;
                        if ((object)viewport != null && viewport.IsControlsCreated &&
                            viewport != null &&
                            (viewport.Row <= viewport.Row2 && viewport.Column <= viewport.Column2))
                        {
                            viewCount = viewport.Row2 - viewport.Row + (viewport.IsRowFullDisplayed(viewport.Row2) ? 1 : 0);
                            break;
                        }
                    }
                }
            }
            return viewCount;

        }

        /// <summary>
        /// Refresh the data validation layer and display the tooltip of data validation.
        /// </summary>
        public void RefreshDataValidationLayer(Pane pane, bool tooltipOnly)
        {
            // The cast throws for panes that are not a SpreadsheetPane.
            var spreadsheetPane = (SpreadsheetPane)pane;
            if (!tooltipOnly)
            {
                var viewport = spreadsheetPane.Viewport;
                var layer = viewport.DataValidationLayer;
                // When there is no data validation layer, the floating button sync is skipped too,
                // but the tooltip below is still shown.
                if (layer != null)
                {
                    layer.Refresh();
                    viewport.SyncDataValidationFloatingButton(true, false, false);
                }
            }

            // Shown in both modes; tooltipOnly only skips the layer refresh.
            spreadsheetPane.ShowDataValidationToolTip();
        }
    }
}
