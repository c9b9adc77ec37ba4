/*
 * Builds, sizes and tears down the visual tree for the active sheet's pane layout: a grid of panes
 * in _paneContainer, plus per-pane scroll bars, split bars, bottom border lines and a bottom panel
 * holding the tab strip, a grip splitter and the first unfrozen horizontal scroll bar.
 * CreateControls fills the shared fields (_panes, the scroll bar and split bar arrays, the
 * _bottomGrid* fields) and sets ControlsCreated. ClearControls removes those elements and resets
 * the flag. MeasureOverride calls CreateControls lazily when the flag is false, derives each
 * pane's width and height with GetPaneWidth and GetPaneHeight, clamps them to the constraint,
 * pushes them to the view engine and the panes, then measures the pane container.
 * GetScrollBarShowMax works out the largest scroll position at which the last row or column still
 * fills the viewport.
 */
namespace GrapeCity.Wpf.SpreadSheet
{
    using GrapeCity.Wpf.SpreadSheet.CellType;
    using GrapeCity.Wpf.SpreadSheet.Controls;
    using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
    using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Shapes;

    /// <summary>
    /// Represents a BelnoRex component.
    /// </summary>
    /// <remarks>
    /// The <strong>BelnoRex</strong> inherits from <seealso cref="Control"/>.
    /// </remarks>
    public partial class BelnoRex
        : Control
        , Controls.GenericAdorner<ResizingLine>.IAdornerLayout
        , IBackgroundHoverManager
    {
        /// <summary>
        /// Creates rows, columns and layers of every cell.
        /// </summary>
        private void CreateControls()
        {
            // The workbook view supplies the show-scroll-bar and show-tabs flags and the locks
            // that decide which elements are built.
            var spreadView = this.WorkbookInternal;
            var sheet = spreadView.ActiveSheet;
            // With no active sheet nothing is built, yet both flags are set as if creation had
            // finished, so callers that check ControlsCreated do not retry until ClearControls
            // resets it.
            if (sheet is null)
            {
                RequiredUpdateView = false;
                ControlsCreated = true;
                return;
            }

            var handlerCollection = Children;

            // validate view data.
            var viewEngine = this.ViewEngine;
            // Layout data for this sheet must exist before the layout models below are read; the
            // column model later seeds each horizontal scroll bar's initial value.
            var viewData = viewEngine.GetOrCreateLayoutData(this, sheet);

            // initialize view data.
            var rowLm = viewData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
            var columnLm = viewData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);

            // get pane count.
            var layouts = sheet.LayoutManager;
            // The two pane counts give the dimensions of the pane grid, and of the scroll bar and
            // split bar arrays that follow.
            var verticalPaneCount = layouts.GetVerticalPaneCount();
            var horizontalPaneCount = layouts.GetHorizontalPaneCount();

            var skin = SpreadSkin;

            // function
            PaneType GetPaneType(int row, int col)
            {
                // Maps a grid position to its PaneType: the first row gives Top variants, the last
                // row gives Bottom variants, and middle rows give Left or Right. For a 2x2 grid,
                // (0,0) is TopLeft, (0,1) TopRight, (1,0) BottomLeft and (1,1) BottomRight. With a
                // single pane column, col 0 matches the Left test first, so row 0 yields TopLeft.
                if (row == 0)
                {
                    if (col == 0)
                        return PaneType.TopLeft;
                    else if (col == horizontalPaneCount - 1)
                        return PaneType.TopRight;
                    return PaneType.Top;
                }
                else if (row == verticalPaneCount - 1)
                {
                    if (col == 0)
                        return PaneType.BottomLeft;
                    else if (col == horizontalPaneCount - 1)
                        return PaneType.BottomRight;
                    return PaneType.Bottom;
                }
                else if (col == 0)
                    return PaneType.Left;
                else if (col == horizontalPaneCount - 1)
                    return PaneType.Right;

                System.Diagnostics.Debug.Fail("Must not be reach here.");
                return PaneType.None;
            }

            // pane cache
            var panes = new Pane[verticalPaneCount, horizontalPaneCount];

            // scrollbar cache
            SpreadScrollBar[] verticalScrollBars = spreadView.ShowVerticalScroll ? new SpreadScrollBar[verticalPaneCount] : null;
            // Each scroll bar array is allocated only when the workbook shows that bar, and later
            // code indexes it only under the same flag. Slots for frozen panes stay null.
            SpreadScrollBar[] horizontalScrollBars = spreadView.ShowHorizontalScroll ? new SpreadScrollBar[horizontalPaneCount] : null;
            SpreadScrollBar scroll = null;

            // split setting.
            bool withSpliter = !this.IsFrozen;
            // A frozen row or column above zero makes the first pane row or column frozen, so
            // verticalFrozenPane and horizontalFrozenPane (1 or 0) count the leading panes that
            // get no scroll bar. Split bars are built only when the sheet is not frozen.
            bool frozenHorizontalSplit = this.FrozenModelRow > 0;
            bool frozenVerticalSplit = this.FrozenModelColumn > 0;
            int verticalFrozenPane = frozenHorizontalSplit ? 1 : 0;
            int horizontalFrozenPane = frozenVerticalSplit ? 1 : 0;

            // create pane
            var paneChildCollection = this._paneContainer.Children;

            SplitBar[] hsvs = null;
            bool createdAnySpliter = false;

            // vertical splitter set.
            for (var pcsIndex = 0; pcsIndex < verticalPaneCount; pcsIndex++)
            {
                // scrollbar
                if (spreadView.ShowVerticalScroll && pcsIndex >= verticalFrozenPane)
                {
                    // One vertical scroll bar per unfrozen pane row, stored at that row's index
                    // and added straight to Children.
                    var s = new SpreadScrollBar(pcsIndex);
                    s.VerticalAlignment = VerticalAlignment.Stretch;
                    s.HorizontalAlignment = HorizontalAlignment.Left;
                    verticalScrollBars[pcsIndex] = s;
                    handlerCollection.Add(s);
                }

                // or real pane each columns.
                for (var pcsICol = 0; pcsICol < horizontalPaneCount; pcsICol++)
                {
                    // The view engine creates each pane from its type and grid position. Panes go
                    // into _paneContainer, not Children, and that container is measured as a whole
                    // in MeasureOverride.
                    var pane = viewEngine.CreatePane(GetPaneType(pcsIndex, pcsICol), pcsIndex, pcsICol, this);
                    panes[pcsIndex, pcsICol] = pane;

                    paneChildCollection.Add(pane);
                }
            }

            // horizontal splitter set
            if (withSpliter && verticalPaneCount > 1)
            {
                // One split bar for each boundary between adjacent pane rows, so there is one
                // fewer than the row count. These pass false as the third argument, where the
                // column split bars below pass true.
                var l = new SplitBar[verticalPaneCount - 1];
                for (int i = 0, r = verticalPaneCount - 1; i < r; i++)
                {
                    handlerCollection.Add(l[i] = new SplitBar(this, i, false, true));
                    createdAnySpliter = true;
                }

                // The loop above always runs at least once here, so the array is stored whenever
                // this block runs.
                if (createdAnySpliter)
                    _verticalSplitViewers = l;
            }

            // vertical splitter set
            if (horizontalPaneCount > 1)
            {
                // Allocated whenever there is more than one pane column, even when frozen. It is
                // stored only if a split bar is actually created below.
                hsvs = new SplitBar[horizontalPaneCount - 1];
            }

            // children line set.
            _bottomGridTopLines = new Line[horizontalPaneCount];
            // The flag is reused from here on to track column split bars only.
            createdAnySpliter = false;

            for (var hsIndex = 0; hsIndex <= horizontalPaneCount - 1; hsIndex++)
            {
                // bottom line:
                Line bottomLine;
                // A bottom line is made when horizontal scroll bars show, or when tabs show and
                // either the sheet is not frozen or the index is at most the frozen pane count.
                // Example: tabs only, frozen columns and 3 pane columns give lines at indices 0
                // and 1, and null at 2.
                if (spreadView.ShowHorizontalScroll || (spreadView.ShowSheetTabs && (withSpliter || !withSpliter && hsIndex <= horizontalFrozenPane)))
                {
                    bottomLine = new Line();
                    RenderOptions.SetEdgeMode(bottomLine, EdgeMode.Aliased);
                    bottomLine.Stroke = skin.AreaBorderBrush;
                    bottomLine.StrokeThickness = 1;

                    _bottomGridTopLines[hsIndex] = bottomLine;
                }
                else
                {
                    bottomLine = null;
                }

                // horizonal scrollbar:
                if (hsIndex >= horizontalFrozenPane)
                {
                    if (spreadView.ShowHorizontalScroll)
                    {
                        // Each unfrozen pane column gets a horizontal scroll bar whose starting
                        // value is the view index of the pane's first column. A negative index is
                        // complemented, so -4 becomes 3.
                        scroll = CreateHorizontalScrollBar(hsIndex);
                        var viewIndex = columnLm.GetViewIndex(layouts.GetPaneColumn(hsIndex));
                        scroll.Value = viewIndex < 0 ? ~viewIndex : viewIndex;
                        horizontalScrollBars[hsIndex] = scroll;
                    }

                    // Only columns after the first unfrozen one put their scroll bar and line
                    // straight into Children. The scroll bar and line at index
                    // horizontalFrozenPane are placed in the bottom panel further down instead.
                    if (hsIndex > horizontalFrozenPane)
                    {
                        if (spreadView.ShowHorizontalScroll)
                            handlerCollection.Add(scroll);

                        if (bottomLine != null)
                            handlerCollection.Add(bottomLine);
                    }
                }
                
                // vertical splitter for creating horizontal pane:
                if (withSpliter && hsIndex < horizontalPaneCount - 1)
                {
                    // Split bar between each pair of adjacent pane columns, added only when not
                    // frozen.
                    handlerCollection.Add(hsvs[hsIndex] = new SplitBar(this, hsIndex, true, true));
                    createdAnySpliter = true;
                }
            }

            if (createdAnySpliter)
                _horizontalSplitViewers = hsvs;


            // These fields are what MeasureOverride measures and what ClearControls removes.
            _panes = panes;
            _verticalScrollBars = verticalScrollBars;
            _horizontalScrollBars = horizontalScrollBars;

            // Add tab strip and SS left all pane scroll bar.
            if (spreadView.ShowSheetTabs | spreadView.ShowHorizontalScroll)
            {
                // The bottom grid has three columns (tab strip, grip splitter, scroll bar) and is
                // built only once. Later calls reuse it until RemoveTabStripBottomPanel drops it.
                var bottomGrid = this._bottomGrid;

                // _bottomGrid init in first CreateControls;
                if (bottomGrid is null)
                {
                    this._bottomGrid = bottomGrid = new Grid();
                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition()); // For tab strip
                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition()); // For grip spilter
                    bottomGrid.ColumnDefinitions.Add(new ColumnDefinition()); // For scroll bar

                    var bottomGridPanel = new StackPanel()
                    {
                        Background = Brushes.Transparent,
                        Cursor = Cursors.Arrow,
                        Orientation = Orientation.Vertical,
                    };

                    // Takes the line at index 0 or 1, the same index as the first unfrozen pane
                    // column, which is the one line the loop above did not add to Children.
                    var bottomGridTopLine = this._bottomGridTopLines[frozenVerticalSplit ? 1 : 0];
                    if (bottomGridTopLine != null)
                    {
                        // Sets the line to run horizontally at a half-pixel y offset from x 0.
                        bottomGridTopLine.X1 = 0d;
                        bottomGridTopLine.Y1 = bottomGridTopLine.Y2 = 0.5d;
                        bottomGridTopLine.HorizontalAlignment = HorizontalAlignment.Stretch;
                        bottomGridPanel.Children.Add(bottomGridTopLine);
                    }

                    bottomGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    bottomGridPanel.Children.Add(bottomGrid);

                    this._bottomGridTopLine = bottomGridTopLine;
                    // The stack panel places the top line above the grid and is the only element
                    // of the bottom area added to Children.
                    handlerCollection.Add(this._bottomGridPanel = bottomGridPanel);
                }

                if (spreadView.ShowSheetTabs)
                {
                    var tabStrip = this._tabStrip;
                    if (tabStrip is null)
                    {
                        // The tab strip is created once, goes in grid column 0, and takes its font
                        // from SetTabStripFont.
                        this._tabStrip = tabStrip = new TabStrip(this);
                        tabStrip.HorizontalAlignment = HorizontalAlignment.Stretch;
                        SetTabStripFont(tabStrip);
                        tabStrip.SetValue(Grid.ColumnProperty, 0);
                        bottomGrid.Children.Add(tabStrip);
                    }
                }

                // Runs on every call, not only when the tab strip is first created, so the tab
                // strip layout is refreshed each time controls are rebuilt.
                UpdateTabStripLayout();

                if (spreadView.ShowHorizontalScroll)
                {
                    // The first unfrozen horizontal scroll bar is moved into grid column 2. The
                    // loop above created it because ShowHorizontalScroll is true here.
                    var d = horizontalScrollBars[frozenVerticalSplit ? 1 : 0];
                    d.SetValue(Grid.ColumnProperty, 2);

                    // Pactch.
                    if (!IsFrozen && horizontalPaneCount > 1)
                        d.Margin = new Thickness(0d, 0d, 1d, 0d);

                    bottomGrid.Children.Add(d);
                }

                if (spreadView.ShowSheetTabs & spreadView.ShowHorizontalScroll)
                {
                    // The bottom grid survives between calls, so this search keeps a second grid
                    // splitter from being added on a rebuild.
                    bool hasSplitter = false;
                    for (var i = 0; i < bottomGrid.Children.Count; i++)
                    {
                        if (bottomGrid.Children[i] is GridSplitter)
                        {
                            hasSplitter = true;
                            break;
                        }
                    }

                    if (!hasSplitter)
                    {
                        // A 28-wide splitter in column 1 resizes the tab strip against the scroll
                        // bar through its drag handlers. A text block of dots, rotated 90 degrees
                        // and not hit-testable, sits over it as a grip so drags still reach the
                        // splitter.
                        var tabStripGridSplitter = new GridSplitter()
                        {
                            Cursor = SpreadCursors.GetCursor(SpreadCursorType.HResizeSplit),
                            Background = Background,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Width = 28d,
                        };

                        var gripDotTextBlock = new TextBlock()
                        {
                            IsHitTestVisible = false,
                        };

                        tabStripGridSplitter.SetValue(Grid.ColumnProperty, 1);
                        tabStripGridSplitter.DragDelta += this.TabStripGridSplitter_DragDelta;
                        tabStripGridSplitter.DragStarted += this.TabStripGridSplitter_DragStarted;
                        tabStripGridSplitter.DragCompleted += this.TabStripGridSplitter_DragCompleted;

                        gripDotTextBlock.SetValue(Grid.ColumnProperty, 1);
                        gripDotTextBlock.Text = "...";
                        gripDotTextBlock.FontSize = 14d;
                        gripDotTextBlock.RenderTransformOrigin = new Point(.5d, .5d);
                        gripDotTextBlock.RenderTransform = new RotateTransform()
                        {
                            Angle = 90,
                        };
                        gripDotTextBlock.TextAlignment = TextAlignment.Center;
                        gripDotTextBlock.Width = gripDotTextBlock.Height = 28d;
                        gripDotTextBlock.IsHitTestVisible = false;

                        bottomGrid.Children.Add(tabStripGridSplitter);
                        bottomGrid.Children.Add(gripDotTextBlock);

                        this._tabStripGridSplitter = tabStripGridSplitter;
                    }
                }
                else
                {
                    // Without both tabs and a horizontal scroll bar, the splitter field is
                    // cleared.
                    this._tabStripGridSplitter = null;
                }
            }

            var tab = this._tabStrip;
            if (tab is not null)
            {
                // The new-sheet button is turned off when the workbook structure is locked or the
                // view is view-only. Nothing here turns it back on.
                if (((spreadView.Locks & GrapeCity.Spreadsheet.Records.WorkBookLocks.Structure_Locked) != 0) ||
                    this.ViewMode == ViewMode.ViewOnly)
                {
                    tab.NewSheetEnabled = false;
                }
            }

            // Creation is complete: MeasureOverride skips CreateControls until ClearControls
            // resets ControlsCreated.
            RequiredUpdateView = false;
            ControlsCreated = true;
        }

        /// <summary>
        /// Connects, or with isAttach false disconnects, the table layer of every pane in row
        /// paneRow to the table header layer in the column header of the top pane in the same
        /// column. It acts only when frozen rows exist and paneRow is below the vertical pane
        /// count. Panes that are not SpreadsheetPane, or that lack a column header viewport, are
        /// skipped.
        /// </summary>
        internal void AttachTableHeaderLayer(int paneRow, bool isAttach = true)
        {
            var sheet = this.ActiveSheet;
            if (sheet is null)
                return;

            var layouts = sheet.LayoutManager;
            int hpc = layouts.GetHorizontalPaneCount();
            int vpc = layouts.GetVerticalPaneCount();

            // not begin freeze first.
            if (this.FrozenModelRow > 0 && paneRow < vpc)
            {
                for (int paneCol = 0; paneCol < hpc; paneCol++)
                {
                    if (this.GetPane(0, paneCol) is SpreadsheetPane firstPane &&
                        firstPane._columnHeader is ColumnHeaderViewport csChview)
                    {
                        if (this.GetPane(paneRow, paneCol) is SpreadsheetPane pane)
                            pane.Viewport.GetLayer<TableLayer>()?.AttachHeaderLayer(isAttach ? csChview.GetLayer<TableHeaderLayer>() : null);
                    }
                }
            }
        }

        /// <summary>
        /// Creates horizontal scrollbar by index.
        /// </summary>
        /// <remarks>
        /// The index of pane(1..n)
        /// </remarks>
        /// <param name="c">index of pane(1..n)</param>
        private SpreadScrollBar CreateHorizontalScrollBar(int c)
        {
            // The index is kept by the scroll bar as its PaneIndex, which GetScrollBarShowMax uses
            // to find the matching pane and layout model.
            var sScrollBar = new SpreadScrollBar(c);
            sScrollBar.Orientation = Orientation.Horizontal;
            sScrollBar.HorizontalAlignment = HorizontalAlignment.Stretch;
            sScrollBar.VerticalAlignment = VerticalAlignment.Center;

            return sScrollBar;
        }

        private void RemoveTabStripBottomPanel()
        {
            // Removes the bottom panel and drops every reference into it, so the next
            // CreateControls rebuilds the grid, tab strip and grip splitter from scratch.
            if (this._bottomGridPanel is not null)
            {
                this.Children.Remove(this._bottomGridPanel);
                this._bottomGridPanel = null;
                this._bottomGridTopLine = null;
                this._bottomGrid = null;
                this._tabStrip = null;
                this._tabStripGridSplitter = null;
            }
        }

        /// <summary>
        /// Clears all visual elements in the BelnoRex control.
        /// </summary>
        private void ClearControls()
        {
            // Does nothing unless controls were created. Keyboard focus is recorded before
            // elements are removed and restored at the end.
            if (ControlsCreated)
            {
                bool hasFocus = this.IsKeyboardFocusWithin;

                this._formulaBarWorksheet = null;
                var handlerCollection = this.Children;

                RemoveTabStripBottomPanel();

                var ssbs = this._horizontalScrollBars;
                if (ssbs != null)
                {
                    // Index 0 is skipped here and for the top lines below; the first unfrozen
                    // scroll bar and its top line sat in the bottom panel removed just above.
                    for (int i = 1; i < ssbs.Length; i++)
                        handlerCollection.Remove(ssbs[i]);
                    
                    this._horizontalScrollBars = null;
                }

                var tgls = this._bottomGridTopLines;
                if (tgls != null)
                {
                    for (int i = 1; i < tgls.Length; i++)
                        handlerCollection.Remove(tgls[i]);

                    this._bottomGridTopLines = null;
                }

                var shvl = this._horizontalSplitViewers;
                if (shvl != null)
                {
                    for (var i = 0; i < shvl.Length; i++)
                        handlerCollection.Remove(shvl[i]);

                    this._horizontalSplitViewers = null;
                }

                ssbs = this._verticalScrollBars;
                if (ssbs != null)
                {
                    for (var i = 0; i < ssbs.Length; i++)
                        handlerCollection.Remove(ssbs[i]);

                    this._verticalScrollBars = null;
                }

                shvl = this._verticalSplitViewers;
                if (shvl != null)
                {
                    for (var i = 0; i < shvl.Length; i++)
                        handlerCollection.Remove(shvl[i]);

                    this._verticalSplitViewers = null;
                }

                var paneChildCollection = this._paneContainer.Children;

                var panes = this._panes;
                // Every pane is removed from the pane container by walking both dimensions of the
                // stored grid.
                for (int i = 0, ic_i = panes.GetLength(0); i < ic_i; i++)
                {
                    for (int j = 0, ic_j = panes.GetLength(1); j < ic_j; j++)
                    {
                        paneChildCollection.Remove(panes[i, j]);
                    }
                }
                this._panes = null;
                // The processing action is reset and ControlsCreated cleared, so the next measure
                // pass rebuilds everything.
                _processingAction = ProcessingAction.None;

                ControlsCreated = false;

                // Focus was inside the control before its children were removed, so it is given
                // back to the control itself.
                if (hasFocus)
                    Focus();
            }
        }

        /// <summary>
        /// Get pane width.
        /// </summary>
        /// <param name="paneColumn">Index of pane column(0..Pacn count - 1)</param>
        /// <returns>Pane width</returns>
        internal double GetPaneWidth(int paneColumn)
        {
            // Only the left pane of a sheet with frozen columns is derived from the layout; every
            // other case uses the layout manager's width scaled by zoom.
            var sheet = this.ActiveSheet;
            if (IsFrozen)
            {
                var firstDataColumn = FrozenModelColumn;
                if (firstDataColumn > 0 && paneColumn == 0)
                {
                    var lm = LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                    // Example: first unfrozen column 3 gives view index 3, decremented to 2; with
                    // 64-wide columns its end is 192. If the pane starts at column 0 nothing is
                    // subtracted, and a 40-wide row header makes 232 before CalculatePaneWidth.
                    var beforeBorderViewIndex = lm.GetViewIndex(firstDataColumn);
                    if (beforeBorderViewIndex < 0)
                        beforeBorderViewIndex = ~beforeBorderViewIndex;

                    // Steps back to the last column before the freeze border; if that goes below
                    // zero, the width before headers is 0.
                    beforeBorderViewIndex--;
                    double pos = beforeBorderViewIndex < 0 ? 0d : lm.GetEndPostion(beforeBorderViewIndex);

                    var paneColumnIndex = sheet.LayoutManager.GetPaneColumn(0);
                    // When the pane's first column is not 0, the start of that column is
                    // subtracted so only the visible frozen part counts. View index 0 starts at 0,
                    // so it is skipped.
                    if (paneColumnIndex != 0)
                    {
                        beforeBorderViewIndex = lm.GetViewIndex(paneColumnIndex);
                        if (beforeBorderViewIndex < 0)
                            beforeBorderViewIndex = ~beforeBorderViewIndex;
                        if (beforeBorderViewIndex > 0)
                            pos -= lm.GetStartPostion(beforeBorderViewIndex);
                    }

                    // The subtraction can go negative, so it is clamped to zero before the row
                    // header width is added.
                    if (pos < 0d) pos = 0d;

                    if (sheet.View.DisplayHeadings && sheet.RowHeader.Visible == true)
                        pos += LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.RowHeader).TotalSize;

                    var pane = GetPane(0, paneColumn);
                    return pane.CalculatePaneWidth(pos);
                }
            }

            // Default path: the layout manager's stored width, multiplied by the zoom factor.
            return sheet.LayoutManager.GetPaneWidth(paneColumn) * LayoutData.Zoom;
        }

        /// <summary>
        /// Get pane height.
        /// </summary>
        /// <param name="paneRow">Index of pane row(0..pane count - 1)</param>
        /// <returns>Pane height</returns>
        internal double GetPaneHeight(int paneRow)
        {
            // Mirrors GetPaneWidth for rows: only the top pane of a sheet with frozen rows is
            // derived from the row layout plus the visible column header height, and every other
            // case uses the layout manager's height times zoom.
            var sheet = this.ActiveSheet;
            if (IsFrozen)
            {
                var firstDataRow = this.FrozenModelRow;
                if (firstDataRow > 0 && paneRow == 0)
                {
                    var lm = LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                    var beforeBorderViewIndex = lm.GetViewIndex(firstDataRow);
                    if (beforeBorderViewIndex < 0)
                        beforeBorderViewIndex = ~beforeBorderViewIndex;

                    // Moves to the last row before the freeze border; if that goes below zero, the
                    // height before headers is 0.
                    beforeBorderViewIndex--;
                    double pos = beforeBorderViewIndex < 0 ? 0d : lm.GetEndPostion(beforeBorderViewIndex);

                    var paneRowIndex = sheet.LayoutManager.GetPaneRow(0);
                    if (paneRowIndex != 0)
                    {
                        beforeBorderViewIndex = lm.GetViewIndex(paneRowIndex);
                        if (beforeBorderViewIndex < 0)
                            beforeBorderViewIndex = ~beforeBorderViewIndex;
                        if (beforeBorderViewIndex > 0)
                            pos -= lm.GetStartPostion(beforeBorderViewIndex);
                    }

                    if (pos < 0d) pos = 0d;

                    if (sheet.View.DisplayHeadings && sheet.ColumnHeader.Visible == true)
                        pos += LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.ColumnHeader).TotalSize;

                    return GetPane(paneRow, 0).CalculatePaneHeight(pos);
                }
            }

            return sheet.LayoutManager.GetPaneHeight(paneRow) * LayoutData.Zoom;
        }

        /// <summary>
        /// Re-measures the resizing line and places it at its own X and Y with its desired size.
        /// The desired size is returned, not finalSize.
        /// </summary>
        Size Controls.GenericAdorner<ResizingLine>.IAdornerLayout.Arrange(ResizingLine element, Size finalSize)
        {
            element.InvalidateMeasure();
            element.Arrange(new Rect(new Point(element.X, element.Y), element.DesiredSize));
            return element.DesiredSize;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // An unbounded or NaN constraint is replaced by the minimum size so the width and
            // height arithmetic below stays finite. The constraint itself is returned as the
            // desired size.
            if (double.IsNaN(constraint.Width) || double.IsInfinity(constraint.Width)) constraint.Width = MIN_WIDTH;
            if (double.IsNaN(constraint.Height) || double.IsInfinity(constraint.Height)) constraint.Height = MIN_HEIGHT;

            var spreadView = this.WorkbookInternal;
            var activeSheet = spreadView == null ? null : spreadView.ActiveSheet;
            if (activeSheet != null)
            {
                // invalidate layout
                if (this._spreadLayout != null)
                {
                    // Once a layout exists, a repeat measure with the same constraint and controls
                    // already built returns at once, skipping the whole re-layout.
                    if (this._measuredSize == constraint && ControlsCreated)
                        return constraint;

                    this.InvalidateLayout();
                }

                this._measuredSize = constraint;

                // Create controls if not created yet.
                if (!ControlsCreated)
                    CreateControls();

                
                var isFrozen = this.IsFrozen;

                // module.
                var viewEngine = ViewEngine;
                var viewData = LayoutData;

                var layouts = activeSheet.LayoutManager;
                var panes = this._panes;

                int horizontalPaneCount = layouts.GetHorizontalPaneCount();
                int verticalPaneCount = layouts.GetVerticalPaneCount();
                bool hasHorizontalScrollbar = spreadView.ShowHorizontalScroll;
                bool hasVerticalScrollbar = spreadView.ShowVerticalScroll;

                bool frozenHorizontalSplit = this.FrozenModelRow > 0;
                bool frozenVerticalSplit = this.FrozenModelColumn > 0;
                int frozenHorizontalRow = frozenHorizontalSplit ? 1 : 0;

                var hscrollbar = this._horizontalScrollBars;
                var vscrollbar = this._verticalScrollBars;

                // Measure spliter executing:
                if (!isFrozen)
                {
                    // only update when layout has pane count being bigger than 1.
                    if (verticalPaneCount > 1)
                    {
                        // Split bar arrays exist only when the sheet is not frozen and the pane
                        // count is above one, which matches these guards.
                        for (int i = 0; i < this._verticalSplitViewers.Length; i++)
                            this._verticalSplitViewers[i].Measure(constraint);
                    }

                    if (horizontalPaneCount > 1)
                    {
                        for (int i = 0; i < this._horizontalSplitViewers.Length; i++)
                            this._horizontalSplitViewers[i].Measure(constraint);
                    }
                }

                // Measure right vertical scrollbar:
                double sizeBetweenHoriontalScrollbarAndVerticalScrollbar;
                if (hasVerticalScrollbar)
                {
                    // Frozen pane rows have null scroll bar slots, hence the null-conditional
                    // call.
                    for (int i = 0; i < verticalPaneCount; i++)
                        vscrollbar[i]?.Measure(constraint);

                    // NOTE: Get this value must before bottomGrid.Measure, there desired size width wull convert.
                    sizeBetweenHoriontalScrollbarAndVerticalScrollbar = vscrollbar[frozenHorizontalRow].DesiredSize.Width;
                }
                else
                {
                    sizeBetweenHoriontalScrollbarAndVerticalScrollbar = 0d;
                }

                var bottomGrid = this._bottomGridPanel;

                // Measures bottom MainGrid Panel(Tab, bottom scrollbars grid)
                if (bottomGrid != null)
                    bottomGrid?.Measure(constraint);

                // horizontal scrollbar:
                double widthOfHorizontalGrip = hasVerticalScrollbar ? System.Math.Max(0d, constraint.Width - sizeBetweenHoriontalScrollbarAndVerticalScrollbar - 6d) : constraint.Width;
                // Width budget for the panes is the constraint minus the vertical scroll bar and 6
                // when that bar shows. Infinite widths are left to be resolved later; finite ones
                // accumulate into totalWidth.
                double totalWidth = 0d;
                double[] paneWidths = new double[horizontalPaneCount];

                for (int paneColumn = 0; paneColumn < horizontalPaneCount; paneColumn++)
                {
                    double paneWidth = GetPaneWidth(paneColumn);
                    if (!double.IsInfinity(paneWidth))
                    {
                        // Each pane adds 3 for a gap when not frozen, plus 3 for a following pane.
                        // Example: budget 500, not frozen, two 300-wide panes: the first gives
                        // 306, which fits, so totalWidth becomes 303. The second gives 606, over
                        // budget, so it is cut to 197 and totalWidth becomes 500.
                        if (totalWidth + paneWidth + (isFrozen ? 0 : 3) + (paneColumn < horizontalPaneCount - 1 ? 3 : 0) > widthOfHorizontalGrip)
                        {
                            paneWidth = System.Math.Max(0d, widthOfHorizontalGrip - totalWidth - ((!isFrozen && paneColumn < horizontalPaneCount - 1) ? 3 : 0));
                            totalWidth = widthOfHorizontalGrip;
                        }
                        else
                        {
                            totalWidth += paneWidth;
                            if (!isFrozen)
                                totalWidth += 3;
                        }
                    }

                    paneWidths[paneColumn] = paneWidth;

                    if (hasHorizontalScrollbar)
                        hscrollbar[paneColumn]?.Measure(constraint);
                }

                // Height budgeting starts from the bottom panel's measured height, which is why
                // that panel is measured before this point.
                double heightOfBottomGrip = bottomGrid != null ? bottomGrid.DesiredSize.Height : 0d;
                double heightOfVerticalGrip = heightOfBottomGrip;
                double widthOfRightmost = hasVerticalScrollbar ? 6d + sizeBetweenHoriontalScrollbarAndVerticalScrollbar : 0d;

                // row resetting
                for (int paneRow = 0; paneRow < verticalPaneCount; paneRow++)
                {
                    // Rows follow the same clamping as columns. An infinite height takes whatever
                    // is left after the bottom panel and any rows already placed.
                    var paneHeight = GetPaneHeight(paneRow);
                    if (double.IsInfinity(paneHeight))
                    {
                        paneHeight = System.Math.Max(0d, constraint.Height - heightOfVerticalGrip);
                    }
                    else if (heightOfVerticalGrip + paneHeight + (isFrozen ? 0 : 3) + (paneRow < verticalPaneCount - 1 ? 3 : 0) > constraint.Height)
                    {
                        paneHeight = System.Math.Max(0d, constraint.Height - heightOfVerticalGrip - ((!isFrozen && paneRow < verticalPaneCount - 1) ? 3 : 0));
                        heightOfVerticalGrip = constraint.Height;
                    }
                    else
                    {
                        heightOfVerticalGrip += paneHeight;
                        if (!isFrozen)
                            heightOfVerticalGrip += 3;
                    }

                    // Update pane_height
                    viewEngine.UpdatePaneHeight(viewData, paneRow, paneHeight);

                    // column reseting
                    for (int paneColumn = 0; paneColumn < horizontalPaneCount; paneColumn++)
                    {
                        double paneWidth = paneWidths[paneColumn];
                        if (double.IsInfinity(paneWidth))
                        {
                            // An infinite width takes the space left after the finite panes and
                            // the right strip. Example: constraint 800, totalWidth 300 and a right
                            // strip of 23 give 477.
                            paneWidth = System.Math.Max(0d, constraint.Width - totalWidth - widthOfRightmost);
                        }

                        viewEngine.UpdatePaneWidth(viewData, paneColumn, paneWidth);

                        var pane = panes[paneRow, paneColumn];
                        pane.Width = paneWidth;
                        pane.Height = paneHeight;
                    }
                }

                // _painting is true only while the calculation engine's pending queue is finalized
                // and the pane container is measured.
                this._painting = true;

                activeSheet.WorkbookSet.CalculationEngine.FinalizePendingQueue_ReCheck(true, true);

                // Panes are measured in the space left after the right strip and the bottom panel,
                // clamped at zero.
                this._paneContainer.Measure(new Size(
                    Math.Max(0d, constraint.Width - widthOfRightmost),
                    Math.Max(0d, constraint.Height - heightOfBottomGrip)));

                this._painting = false;

                // Refresh range edit after Measure since the font size might be changed after zoom.
                if (this.IsEditing || this.IsModelessSelecting)
                {
                    // Formula range highlighting is refreshed after the measure because zoom can
                    // change the font size.
                    if (this.FormulaSelectionFeauture.InputableRange)
                    {
                        this.FormulaSelectionFeauture.FormulaEditorConnector.Highlight(false);
                    }
                }
            }

            if (!this.IsEditing)
            {
                // The formula bar is synced on every measure while not editing, even when there is
                // no active sheet.
                this.SyncFormulaBar(activeSheet);
            }

            return constraint;
        }

        #region UI Events

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            // A new render size makes the bottom panel re-measure and, when its grid exists, the
            // tab strip re-layout.
            if (this._bottomGridPanel != null)
            {
                this._bottomGridPanel.InvalidateMeasure();
                if (this._bottomGrid != null)
                    UpdateTabStripLayout();
            }

            base.OnRenderSizeChanged(sizeInfo);
        }

        #endregion UI Events

        #region Internal scroll bars
        /// <summary>
        /// Gets the maximum value of this SpreadScrollBar.
        /// </summary>
        /// <param name="scrollBar">The scroll bar.</param>
        /// <param name="worksheet">The worksheet being scrolled.</param>
        /// <param name="viewportSize">The size of the viewport.</param>
        /// <returns>The maximum scroll position.</returns>
        private double GetScrollBarShowMax(SpreadScrollBar scrollBar, GrapeCity.Spreadsheet.Worksheet worksheet, double viewportSize)
        {
            // Returns the scroll position at which the last row or column still fills the
            // viewport. A viewport with no size gives 0.
            if (viewportSize <= 0d)
                return 0d;

            var paneIndex = scrollBar.PaneIndex;
            var isHorizontal = scrollBar.IsHorizontal;
            Views.LayoutModel layoutModel;
            Pane pane;
            if (isHorizontal)
            {
                layoutModel = this.LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                pane = this.GetPane(0, paneIndex);
            }
            else
            {
                layoutModel = this.LayoutData.GetRowLayoutModel(Views.Spreadsheet.ViewportType.Cell);
                pane = this.GetPane(paneIndex, 0);
            }

            // Vertical bars on a data-bound sheet that allows adding rows count one extra slot for
            // the new-row line, so viewportMax becomes Count rather than Count - 1.
            bool addNewRow = !isHorizontal && worksheet.IsBindingData() &&
                worksheet.DataManager.DataAllowAddNew;

            var viewportMax = addNewRow ? layoutModel.Count : layoutModel.Count - 1;
            if (viewportMax <= 0)
                return 0d;

            // Space left after the last item. If the last item alone is larger than the viewport,
            // its own index is returned: a final 80-high row in a 70-high viewport gives that
            // row's index.
            var sizeRemaining = viewportSize
                - (addNewRow ? this.GetNewRowHeight(worksheet) : layoutModel.GetSize(viewportMax));
            if (sizeRemaining < 0)
                return viewportMax;

            // With a new-row line, its height was subtracted first; the last real row is then
            // subtracted the same way.
            if (addNewRow)
            {
                viewportMax--;
                if (viewportMax <= 0)
                    return 0d;

                sizeRemaining -= layoutModel.GetSize(viewportMax);
                if (sizeRemaining < 0)
                    return viewportMax;
            }

            // Searches backward from the item before the last for the first index that fits in the
            // remaining space.
            var scrollPosition = layoutModel.FindIndexBackward(viewportMax - 1, sizeRemaining, true);

            // With frozen panes, a pane after the first cannot scroll back past the split row or
            // column.
            if (paneIndex > 0 && worksheet.View.FreezePanes)
            {
                var modelSplit = isHorizontal ? worksheet.View.SplitColumn : worksheet.View.SplitRow;
                if (modelSplit > 0)
                {
                    var viewSplit = layoutModel.GetViewIndex(modelSplit);
                    if (scrollPosition < viewSplit) scrollPosition = viewSplit;
                }
            }

            // If the items from the chosen position to the end (plus any new-row line) overflow
            // the viewport, the position moves forward by one.
            var lastViewSize = layoutModel.GetSize(scrollPosition, viewportMax);
            if (addNewRow)
                lastViewSize += GetNewRowHeight(worksheet);

            if (lastViewSize > viewportSize)
                scrollPosition++;

            return scrollPosition;
        }
        #endregion Internal scroll bars
    }
}
