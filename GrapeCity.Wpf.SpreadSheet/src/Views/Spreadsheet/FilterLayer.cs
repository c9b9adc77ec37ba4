/*
 * Shows the autofilter drop-down buttons over a spreadsheet viewport. FilterLayer reads the
 * worksheet's AutoFilter, maps its header row and columns from model indexes to view indexes, and
 * keeps one AutoFilterControl child for a filter whose mapped range meets the visible range,
 * adding, removing or refreshing controls on Draw and Scroll. Each AutoFilterControl holds a
 * FilterButton for every filter column that is both in the filter range and visible, and places
 * the buttons at the bottom-right of their header cells. A FilterButton opens a context menu below
 * itself, either from an ancestor provider or built from the column's filter data, and keeps
 * Pressed true while it is open. The per-column filtering and sorting state comes from the shared
 * static GetFilteringAndSortingMode, which both AutoFilterControl paths call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Layer of one viewport whose only state is its AutoFilterControl children, reconciled against
    /// the sheet's AutoFilter on each Draw and on each scroll of a Cell viewport.
    /// </summary>
    class FilterLayer : UILayer
    {
        /// <summary>
        /// Hands the viewport to UILayer and adds no state of its own.
        /// </summary>
        public FilterLayer(Viewport viewport) : base(viewport)
        {   }


        /// <summary>
        /// Returns a list of zero or one filter: the sheet's AutoFilter, when its header row and at
        /// least one of its columns map to view indexes and that mapped range meets the given view
        /// rectangle. The arguments are view indexes, so the filter's model row and columns are
        /// converted first. With intersecting set to false, IsOverlapped is used instead of
        /// IsIntersected.
        /// </summary>
        protected List<AutoFilter> GetAutoFilters(int viewRow, int viewColumn, int viewRow2, int viewColumn2, bool intersecting = true)
        {
            Viewport vp = Viewport;

            Worksheet sheet = vp.Worksheet;

            AutoFilter autoFilter = sheet.AutoFilter;

            List<AutoFilter> l = new List<AutoFilter>();

            if (autoFilter is not null)
            {
                LayoutData layout = vp.Spread.LayoutData;

                Reference autoFilterRange = autoFilter.Range;

                // A negative result means the header row has no view index, and the list stays
                // empty.
                int vr = layout.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(autoFilterRange.Row);

                if (vr >= 0)
                {
                    int ac = autoFilterRange.Column, ac2 = autoFilterRange.Column2;

                    // GetViewIndexes rewrites ac and ac2 in place as view indexes and returns
                    // false when the columns do not map, which also leaves the list empty.
                    if (layout.GetColumnLayoutModel(ViewportType.Cell).GetViewIndexes(ref ac, ref ac2))
                    {
                        // The rebuilt range covers only the header row in view coordinates, so a
                        // viewport showing filtered rows below the header, but not the header row
                        // itself, gets no filter.
                        autoFilterRange = new Reference(vr, ac, vr, ac2);

                        if (
                            (intersecting && autoFilterRange.IsIntersected(viewRow, viewColumn, viewRow2, viewColumn2))
                            ||
                            (!intersecting && autoFilterRange.IsOverlapped(viewRow, viewColumn, viewRow2, viewColumn2))
                            )
                        {
                            l.Add(autoFilter);
                        }
                    }
                }
            }
            return l;
        }


        /// <summary>
        /// Converts the cleared view rectangle back to model indexes and removes each
        /// AutoFilterControl whose filter model range intersects it; other children stay. The loop
        /// runs backwards so that RemoveAt does not shift children that have not been visited yet.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2)
        {
            Viewport vp = Viewport;

            LayoutModel rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            // AutoFilter ranges are stored as model indexes, so the view indexes passed in must be
            // converted before they are compared.
            row = rowLayout.GetModelIndex(row);
            row2 = rowLayout.GetModelIndex(row2);

            column = colLayout.GetModelIndex(column);
            column2 = colLayout.GetModelIndex(column2);

            for (int i = base.Children.Count - 1; i >= 0; i--)
            {
                if (base.Children[i] is AutoFilterControl auto)
                {
                    // 오른쪽 테이블에 이동 후, 오토필터 없어지는 문제 begin
                    if (auto.AutoFilter.Range.IsIntersected(row, column, row2, column2))
                    {
                        // 오른쪽 테이블에 이동 후, 오토필터 없어지는 문제 end
                        base.Children.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the painting context and the rectangle it is given: it always reconciles against
        /// the whole viewport, vp.Row to vp.Row2 and vp.Column to vp.Column2, in intersecting mode.
        /// </summary>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            Viewport vp = Viewport;

            LayoutModel rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            var newFilterArr = this.GetAutoFilters(vp.Row, vp.Column, vp.Row2, vp.Column2, true);

            this.UpdateAutoFilterCollection(newFilterArr);
        }


        /// <summary>
        /// Reconciles the children with the wanted filters by comparing Range values. It first
        /// removes each control whose range is no longer wanted and calls OnScrolled on each
        /// control it keeps, so that control rebuilds its buttons if the visible columns changed.
        /// It then adds a new AutoFilterControl for each wanted range that no child has yet, and
        /// finally requests an arrange. Because matching goes by Range, a filter whose range
        /// changed gets a fresh control.
        /// </summary>
        private void UpdateAutoFilterCollection(List<AutoFilter> newAutoFilters)
        {
            Viewport vp = Viewport;

            // With nothing shown and nothing wanted, there is nothing to reconcile, and no arrange
            // pass is requested.
            if (base.Children.Count == 0 && newAutoFilters.Count == 0)
            {
                return;
            }

            int cnt = base.Children.Count;

            // Walks backwards so that removals do not skip children.
            for (int i = cnt - 1; i >= 0; i--)
            {
                if (
                    base.Children[i] is AutoFilterControl
                    )
                {
                    AutoFilterControl auto = base.Children[i] as AutoFilterControl;

                    bool isFound = false;

                    for (int j = 0, jmax = newAutoFilters.Count; j < jmax; j++)
                    {
                        if (auto.AutoFilter.Range.Equals(newAutoFilters[j].Range))
                        {
                            isFound = true;

                            break;
                        }
                    }

                    if (!isFound)
                    {
                        base.Children.RemoveAt(i);
                    }
                    else
                    {
                        auto.OnScrolled();
                    }
                }
            }


            // Runs after the removal pass, so Children here holds only the kept controls plus
            // those added in earlier iterations; two entries with equal ranges therefore produce a
            // single control.
            for (int i = 0, imax = newAutoFilters.Count; i < imax; i++)
            {
                bool isFound = false;

                AutoFilter newAuto = newAutoFilters[i];

                for (int j = 0, jmax = base.Children.Count; j < jmax; j++)
                {
                    if (
                        base.Children[j] is AutoFilterControl
                        )
                    {
                        AutoFilterControl auto = base.Children[j] as AutoFilterControl;

                        if (auto.AutoFilter.Range.Equals(newAuto.Range))
                        {
                            isFound = true;

                            break;
                        }
                    }
                }

                if (!isFound)
                {
                    AutoFilterControl autoFcontrol = new AutoFilterControl(newAuto, vp);

                    base.Children.Add(autoFcontrol);
                }
            }

            // Requested even when no child was added or removed, because the kept controls are
            // positioned against the viewport's current first row and column.
            this.InvalidateArrange();
        }

        /// <summary>
        /// Reports, for one sheet model column, whether that column has an active filter and
        /// whether it is a sort key, and with which order. The column is first turned into an
        /// offset inside the filter range: with a filter starting at column 3, columnIndex 5 reads
        /// autoFilter[2]. A filter whose container is a Table reads the table's Sort; any other
        /// filter reads its own. The defaults are false, false and Ascending.
        /// </summary>
        internal static void GetFilteringAndSortingMode(AutoFilter autoFilter, int columnIndex, out bool isFiltering, out bool isSorting, out SortOrder sortOrder)
        {
            isFiltering = false;
            isSorting = false;
            sortOrder = SortOrder.Ascending;

            int index = columnIndex - autoFilter.Range.Column;
            AutoFilterColumn autoFilterColumn = autoFilter[index];

            if (autoFilterColumn.ActiveFilter != null)
            {
                isFiltering = true;
            }

            ISort sort;

            if (autoFilter.Container is Table t)
            {
                sort = t.Sort;
            }
            else
            {
                sort = autoFilter.Sort;
            }

            // Sort keys are checked only when the sort runs by columns; any other orientation
            // returns with isSorting still false. The first sort field whose key column matches
            // sets the order, so a column listed twice reports its first entry.
            if (sort is not null && ((Sort)sort).Count > 0)
            {
                int colIndex;

                if (sort.Orientation == SortOrientation.Columns)
                {
                    colIndex = columnIndex;
                }
                else
                {
                    return;
                }

                for (int i = 0, max = sort.SortFields.Count; i < max; i++)
                {
                    ISortField sortField = sort.SortFields[i];

                    // Key.Column is compared with the sheet model column, not with the offset
                    // inside the filter range.
                    int keyIndex = sortField.Key.Column;

                    if (keyIndex == colIndex)
                    {
                        isSorting = true;

                        sortOrder = sortField.Order;

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only a Cell viewport reconciles its filters, using the new first and last view indexes
        /// on the scrolled axis and the current viewport indexes on the other. A ColumnHeader
        /// viewport only rearranges on horizontal scroll. Row-header scrolling and any other
        /// viewport type do nothing.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            Viewport viewPort = this.Viewport;
            switch (viewPort.ViewportType)
            {
                case ViewportType.Cell:
                    var newFilterArr = isHorizontal ?
                        this.GetAutoFilters(viewPort.Row, newIndex, viewPort.Row2, newIndex2, true) :
                        this.GetAutoFilters(newIndex, viewPort.Column, newIndex2, viewPort.Column2, true)
                        ;
                    UpdateAutoFilterCollection(newFilterArr);
                    break;
                case ViewportType.ColumnHeader:
                    if (isHorizontal)
                    {
                        this.InvalidateArrange();
                    }
                    break;
                // eventhough "row changed", autofilterlayer need not to draw
                case ViewportType.RowHeader:
                    break;
            }
        }

        /// <summary>
        /// Places each visible AutoFilterControl over its filter's header row and columns, in
        /// coordinates relative to the viewport's first row and column. A filter that starts in the
        /// viewport's first column therefore lands at x = 0.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Viewport vp = this.Viewport;

            LayoutModel rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(this.Viewport.ViewportType);
            LayoutModel colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(this.Viewport.ViewportType);

            int topRow = vp.Row, leftCol = vp.Column;

            // y0 holds the horizontal origin, the start of the first visible column, and x0 the
            // vertical one, the start of the top row; the Rect below subtracts them in that way.
            double y0 = colLayout.GetStartPostion(leftCol), x0 = rowLayout.GetStartPostion(topRow);

            foreach (var child in base.Children)
            {
                if (child is AutoFilterControl autoFilter && autoFilter.IsVisible)
                {
                    // Indexes for drawing
                    int rm = autoFilter.RowModelIndex;

                    int rv = autoFilter.ColumnModelIndex,
                        rv2 = autoFilter.ColumnModelIndex2;

                    int r = autoFilter.RowModelIndex2;

                    // A control is not arranged in this pass when its header row is negative or
                    // when its row or its column span has no view index.
                    if (rm >= 0 && autoFilter.GetDisplayingRowViewIndexes(rowLayout, ref rm, ref r) && colLayout.GetViewIndexes(ref rv, ref rv2))
                    {
                        // The width is the size GetSize reports for view columns rv to rv2, and
                        // the height is that of the header row.
                        Rect rect = new Rect(colLayout.GetStartPostion(rv) - y0, rowLayout.GetStartPostion(rm) - x0, colLayout.GetSize(rv, rv2), rowLayout.GetSize(rm, r));

                        autoFilter.Arrange(rect);
                    }
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Virtual so that derived layers can give a different answer; this layer always returns
        /// true.
        /// </summary>
        internal virtual bool ClearHoverCellWhenMouseMove
        {
            get
            {
                return true;
            }
        }
    } // end of class


    /// <summary>
    /// Drop-down button for one filter column. Row is the header model row and Column the sheet
    /// model column. Pressed is set while its menu is open and reset when the menu closes or when
    /// no menu is produced.
    /// </summary>
    class FilterButton : Button
    {
        /// <summary>
        /// Passed to GetFilterData as its item limit when the built-in menu is made.
        /// </summary>
        internal const int MAXIMUM_ITEMS = 1000;

        /// <summary>
        /// Upper bounds for the measured size; MeasureOverride clamps each one to the space
        /// offered.
        /// </summary>
        internal const int BUTTON_WIDTH = 17;
        internal const int BUTTON_HEIGHT = 17;
        internal const int BUTTON_AWAY_BOTTOM = 1;
        internal const int BUTTON_AWAY_RIGHT = 0;

        /// <summary>
        /// Non-null from the moment DropDown opens a menu until ContextMenuClosed, or a second
        /// DropDown call, clears it.
        /// </summary>
        private ContextMenu _contextMenu;
        private BelnoRex _spread;
        private Worksheet _worksheet;
        private AutoFilter _autoFilter;
        private CellData _filterHeaderCellData;
        /// <summary>
        /// When set, mouse-up runs this command with the button as its parameter, and mouse-down
        /// returns before the built-in drop-down.
        /// </summary>
        internal System.Windows.Input.ICommand _dropdownCommand;

        internal bool IsSubtotalTable { get; set;}

        /// <summary>
        /// Like the three dependency properties after it, this is registered with no metadata, so
        /// it starts at its type's default value.
        /// </summary>
        public static readonly DependencyProperty IsFilteringProperty = DependencyProperty.Register(nameof(IsFiltering), typeof(bool), typeof(FilterButton));
        public bool IsFiltering
        {
            get { return (bool)GetValue(IsFilteringProperty); }
            set { SetValue(IsFilteringProperty, value); }
        }

        public static readonly DependencyProperty IsSortingProperty = DependencyProperty.Register(nameof(IsSorting), typeof(bool), typeof(FilterButton));
        public bool IsSorting
        {
            get { return (bool)GetValue(IsSortingProperty); }
            set { SetValue(IsSortingProperty, value); }
        }

        public static readonly DependencyProperty SortingOrderProperty = DependencyProperty.Register(nameof(SortingOrder), typeof(SortOrder), typeof(FilterButton));
        public SortOrder SortingOrder
        {
            get { return (SortOrder)GetValue(SortingOrderProperty); }
            set { SetValue(SortingOrderProperty, value); }
        }

        public static readonly DependencyProperty PressedProperty = DependencyProperty.Register(nameof(Pressed), typeof(bool), typeof(FilterButton));
        public bool Pressed
        {
            get { return (bool)GetValue(PressedProperty); }
            set { SetValue(PressedProperty, value); }
        }

        /// <summary>
        /// Gives the button its own default style key, so WPF looks up a FilterButton style rather
        /// than the Button one.
        /// </summary>
        static FilterButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterButton), new FrameworkPropertyMetadata(typeof(FilterButton)));
        }

        public Int32 Column { get; set; }

        public Int32 Row { get; set; }

        /// <summary>
        /// Command form: _autoFilter stays null and Row and Column stay 0, and a non-null command
        /// makes mouse-down return before the built-in drop-down.
        /// </summary>
        public FilterButton(BelnoRex spread, Worksheet worksheet, System.Windows.Input.ICommand dropdownCommand)
        {
            this._spread = spread;
            this._worksheet = worksheet;
            this._dropdownCommand = dropdownCommand;
        }

        /// <summary>
        /// Used by AutoFilterControl for each visible filter column, with the state that
        /// GetFilteringAndSortingMode reports for that column.
        /// </summary>
        public FilterButton(BelnoRex spread, Worksheet worksheet, AutoFilter autoFilter, int row, int column, bool isFiltering = false, bool isSorting = false, SortOrder sortOrder = SortOrder.Ascending, CellData filterHeaderCellData = null)
        {
            this._spread = spread;

            this.Column = column;

            this.Row = row;

            this._worksheet = worksheet;

            this._autoFilter = autoFilter;

            this.IsFiltering = isFiltering;

            this.IsSorting = isSorting;

            this.SortingOrder = sortOrder;

            this._filterHeaderCellData = filterHeaderCellData;
        }

        /// <summary>
        /// Never asks for more than 17 by 17, and asks for less when the constraint is smaller.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(Math.Min(constraint.Width, BUTTON_WIDTH), Math.Min(constraint.Height, BUTTON_HEIGHT));
        }

        /// <summary>
        /// While the spread is in modeless selection, the release is swallowed and mouse capture is
        /// let go. Otherwise a command that can execute receives this button. Without such a
        /// command, mouse-up does nothing here, and the menu is opened from OnMouseDown instead.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this._spread != null && this._spread.IsModelessSelecting == true)
            {
                this.ReleaseMouseCapture();

                e.Handled = true;

                return; // spread.button-usercontrol 팝업 표시 방해 방지, aDialogBox aFilterDialogBox
            }

            if (this._dropdownCommand != null && this._dropdownCommand.CanExecute(this))
            {
                this.ReleaseMouseCapture();

                this._dropdownCommand.Execute(this);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Stops cell editing, then tab-strip editing, returns early for command buttons and for a
        /// busy spread, deselects shapes in the active pane, and opens the menu only on a real left
        /// press. Every path marks the event handled except the three early returns after editing
        /// has stopped.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this._spread != null && this._spread.IsModelessSelecting == true)
            {
                e.Handled = true;
                
                return; // spread.button-usercontrol 팝업 표시 방해 방지, aDialogBox aFilterDialogBox
            }
            //자동필터를 눌렀을 때 포커스를 최상단으로 조정해주는 작업(마우스 드래그에도 동일하게 동작)
            UILayer myLayer = TreeHelper.FindVisualParrent<UILayer>(this);


            // The menu path continues only when stopping cell editing does not report Cancel.
            if (_spread.StopCellEditing(false, false, false, false, true, false, true) != StopEditingResult.Cancel)
            {
                if (this._spread.ProcessingAction == ProcessingAction.EditingTabStrip)
                {
                    // TFS Case: 541557에대해서 수정합니다.
                    if (!this._spread.StopSheetTabEditing(false, false))
                    {
                        return;
                    }
                }

                if (this._dropdownCommand != null) return;

                // 직접 오토필터 드랍다운 눌러도 이전 선택된 도형 선택 유지되던 문제 수정
                if (this._spread.IsProcessing)
                {
                    return;
                }

                Worksheet ws = this._spread.ActiveSheet;

                // 직접 오토필터 드랍다운 눌러도 이전 선택된 도형 선택 유지되던 문제 수정
                if (ws.Drawing.ContainsSelectedDrawingObjects)
                {
                    // Shapes are deselected in the sheet's active pane, which can differ from the
                    // pane that holds this button.
                    ws.LayoutManager.GetActivePane(out int rowPaneIndex, out int colPaneIndex);
                    SpreadsheetPane sp = this._spread.GetPane(rowPaneIndex, colPaneIndex) as SpreadsheetPane;
                    sp?.Viewport.ShapesLayer?.DeselectAll();
                }

                // Checks the live state of the left button as well as the button that changed.
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left && System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed) // 아래 dispatcher 타고 다시 호출되지 않도록!
                {
                    // The menu may open when the header row is 0 or above, or when the sheet has
                    // any rows.
                    if (this.Row >= 0 || this._worksheet.RowCount > 0)
                    {
                        FilterButton button = null;

                        // Under a BelnoRex in the visual tree, the button opens its own menu
                        // directly. Otherwise, if the layer found earlier sits under one, a
                        // delegate run through the layer's dispatcher at ContextIdle priority
                        // finds the matching button by filter, Row and Column among that layer's
                        // AutoFilterControls and opens its menu.
                        BelnoRex spread = TreeHelper.FindVisualParrent<BelnoRex>(this);

                        if (spread != null)
                        {
                            button = this;
                        }
                        else if (myLayer != null)
                        {
                            spread = TreeHelper.FindVisualParrent<BelnoRex>(myLayer);

                            if (spread != null)
                            {
                                myLayer.Dispatcher.Invoke(new Action(delegate ()
                                {
                                    foreach (UIElement child in myLayer.Children)
                                    {
                                        if (child is AutoFilterControl auto && auto.AutoFilter == this._autoFilter)
                                        {
                                            foreach (UIElement autoFilterChild in auto.Children)
                                            {
                                                if (autoFilterChild is FilterButton filterButton && filterButton.Row == this.Row && filterButton.Column == this.Column)
                                                {
                                                    filterButton.Pressed = true;
                                                    filterButton.DropDown();
                                                }
                                            }

                                            // Only the first control that holds this filter is
                                            // searched.
                                            break;
                                        }
                                    }
                                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                            }
                        }

                        if (button != null)
                        {
                            // Pressed is set before DropDown so the button shows as pressed while
                            // the menu opens; DropDown resets it when no menu comes back.
                            button.Pressed = true;

                            button.DropDown();
                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Returns the last index when the last fill reports IsNoFill, and -1 otherwise; earlier
        /// entries are not examined. Null or empty input also gives -1.
        /// </summary>
        private int GetNoFillIndex(Fill[] fills)
        {
            if (fills != null)
            {
                int cnt = fills.Length;
                int i = cnt;
                if (cnt > 0 && fills[i - 1].IsNoFill())
                {
                    return i - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same rule as GetNoFillIndex, applied to font colours: the last index when the last
        /// colour IsAutoColor, else -1, including for null or empty input.
        /// </summary>
        private int GetEmptyColorIndex(GrapeCity.Spreadsheet.Color[] fontColors)
        {
            int cnt = fontColors != null ? fontColors.Length : 0;

            if (fontColors != null && cnt > 0 && fontColors[cnt - 1].IsAutoColor())
            {
                return cnt - 1;
            }

            return -1;
        }

        /// <summary>
        /// Scans every icon and returns the position of the first NoIcon, or -1 for null, empty or
        /// no match.
        /// </summary>
        private int GetNoIconIndex(CfIcon[] icons)
        {
            if (icons != null)
            {
                for (int i = 0, imax = icons.Length; i < imax; i++)
                {
                    CfIcon icon = icons[i];

                    if (icon == CfIcon.NoIcon)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds the built-in menu for this button's column. The column's offset in the filter
        /// range selects the AutoFilterColumn, whose filter data (at most MAXIMUM_ITEMS items)
        /// feeds the helpers. They are called in this order: sort items, colour items with false, a
        /// separator, clear filter, colour items with true, the text, number or date section for
        /// the data type, another separator, and the search editor.
        /// </summary>
        internal virtual GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenu GenerateFilterContextMenu()
        {
            AutoFilter autoFilter = this._autoFilter;

            // colIndex is the offset of this column inside the filter range; the same offset
            // indexes autoFilter in every helper call below.
            int colIndex = this.Column - autoFilter.Range.Column;

            AutoFilterColumn afColumn = autoFilter[this.Column - autoFilter.Range.Column];

            var metadata = afColumn.GetFilterData(false, MAXIMUM_ITEMS);
            
            FilterData.DateTimeItem[] data = metadata.DateValues;

            Filter filter = afColumn.ActiveFilter;

            Fill[] fills = metadata.Fills;
            GrapeCity.Spreadsheet.Color[] fontColors = metadata.FontColors;
            CfIcon[] icons = metadata.Icons;
            int noFillIndex = this.GetNoFillIndex(fills);
            int emptyColorIndex = GetEmptyColorIndex(fontColors);
            int noIconIndex = this.GetNoIconIndex(icons);

            FilterDataType filterType = metadata.Type;

            GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenu cm = new GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenu();

            var spread = this._spread;
            // Helpers and the title use the spread's active sheet, not _worksheet.
            var sheet = this._spread.ActiveSheet;

            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddSortItem(sheet, autoFilter, metadata, cm, colIndex, false);

            var shared = spread.SharedObjects;
            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddColorItem(false, sheet, autoFilter, cm, colIndex,
                fills, noFillIndex, fontColors, emptyColorIndex, icons, noIconIndex, spread, autoFilter.Container);

            cm.Items.Add(
                                       new Separator()
                                   );

            // Title for the clear-filter and type sections. Without a header row (row below zero),
            // it comes from SuperHelper using the stored header cell data. Otherwise it is the
            // header cell's text, or, when that is empty, SuperHelper's column title wrapped in
            // parentheses, so a result of Col becomes (Col).
            int rowIdx = autoFilter.Range.Row;
            string title;
            if (rowIdx < 0)
            {
                title = SuperHelper.GetColumnFilterTitle(sheet, this.Column, _filterHeaderCellData);
            }
            else
            {
                title = sheet.Cells[rowIdx, this.Column].Text;

                if (string.IsNullOrEmpty(title))
                {
                    title = "(" + SuperHelper.GetColumnFilterTitle(sheet, this.Column, null) + ")";
                }
            }

            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddClearFilter(autoFilter, cm, colIndex, title);

            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddColorItem(true, sheet, autoFilter, cm, colIndex,
                fills, noFillIndex, fontColors, emptyColorIndex, icons, noIconIndex, spread, this._autoFilter.Container);

            // Filer Editor
            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterEditor editor = new GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterEditor(spread);
            // Runs before the switch, whose helpers read editor.IsChecked after this call has been
            // given the editor and the metadata by ref.
            GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddAutoFilter(sheet, ref metadata, editor, autoFilter[colIndex]);

            // Any other data type adds no type-specific section.
            switch (filterType)
            {
                case FilterDataType.Text:
                    GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddTextFilter(sheet, autoFilter, cm, colIndex, title, filter, editor.IsChecked);
                    break;
                case FilterDataType.Number:
                    GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddNumberFilter(sheet, autoFilter, cm, colIndex, title, filter, editor.IsChecked);
                    break;
                case FilterDataType.Date:
                    GrapeCity.Wpf.SpreadSheet.Controls.AutoFilterHelper.AddDateFilter(sheet, autoFilter, cm, colIndex, title, filter, editor.IsChecked);
                    break;
            }

            cm.Items.Add(
                                       new Separator()
                                       );

            var miEditor = new GrapeCity.Wpf.SpreadSheet.Controls.SearchMenuItem();

            // The editor's command targets this column offset; it is assigned after the editor has
            // already been passed to the calls above.
            editor.Command = new RangeFilterCommand(autoFilter, colIndex, false);

            miEditor.Header = editor;

            cm.Items.Add(miEditor);

            return cm;
        }


        /// <summary>
        /// A provider found between this button and the nearest UILayer supplies the menu; the
        /// built-in filter menu is built only when there is none.
        /// </summary>
        private ContextMenu GetContextMenu()
        {
            // Is exist at ListImplactedBehavior(Plugin) 
            GrapeCity.Wpf.SpreadSheet.CellTypes.IContextMenuProvider provider = this.FindContextMenuProviderAncestor(this);
            if (provider != null)
            {
                return provider.GetContextMenu();
            }

            return GenerateFilterContextMenu();
        }

        /// <summary>
        /// Walks the visual parents, starting with the element itself, and stops at the first
        /// UILayer, so a provider above the layer is never used. Returns null when none is met.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.CellTypes.IContextMenuProvider FindContextMenuProviderAncestor(DependencyObject child)
        {
            for (; child != null; child = VisualTreeHelper.GetParent(child))
            {
                if (child is UILayer)
                {
                    break;
                }

                if (child is GrapeCity.Wpf.SpreadSheet.CellTypes.IContextMenuProvider provider)
                {
                    return provider;
                }
            }
            return null;
        }



        /// <summary>
        /// Acts as a toggle. If a menu reference is still held, it is dropped and nothing opens, so
        /// the next call opens a fresh menu. Otherwise the menu gets a width of 275, is attached
        /// below this button, subscribes ContextMenuClosed and opens; a null menu resets Pressed.
        /// </summary>
        private void DropDown()
        {
            if (this._contextMenu != null)
            {
                this._contextMenu = null;

                return;
            }

            if ((this._contextMenu = GetContextMenu()) != null)
            {
                this._contextMenu.Width = 275;

                base.ContextMenu = this._contextMenu;

                this._contextMenu.PlacementTarget = this;

                this._contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

                // Each new menu gets its own Closed subscription, and that handler clears Pressed
                // and the held reference.
                this._contextMenu.Closed += new RoutedEventHandler(this.ContextMenuClosed);

                this._contextMenu.IsOpen = true;
            }
            else
            {
                this.Pressed = false;
            }
        }

        /// <summary>
        /// Places the button at the bottom of a row with a gap of 1. With rowY 100, rowHeight 20
        /// and a desired height of 17, y = 100 + 20 - 17 - 1 = 102. A row shorter than the desired
        /// height plus 1, for example 15, gives height 15 at y = rowY.
        /// </summary>
        internal void Layout(double rowY, double rowHeight, out double y, out double height)
        {
            height = base.DesiredSize.Height;
            if (rowHeight >= height + 1)
            {
                y = rowY + rowHeight - height - 1;
            }
            else
            {
                height = rowHeight;
                y = rowY;
            }
        }

        /// <summary>
        /// Also calls InvalidateSelections4DragDrop on the spread, when one is set.
        /// </summary>
        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            this.Pressed = false;

            this._contextMenu = null;

            this._spread?.InvalidateSelections4DragDrop();
        }
    }

    // 230722 부터 추가된 autofiltercontrol
    class AutoFilterControl : Panel
    {
        /// <summary>
        /// The filter this panel shows, set once by the constructor. The virtual index properties
        /// below read its range and give -1 when it is null, and derived classes can override them.
        /// </summary>
        internal virtual AutoFilter AutoFilter { get; }

        internal virtual int RowModelIndex
        {
            get
            {
                if (this.AutoFilter == null)
                {
                    return -1;
                }

                return this.AutoFilter.Range.Row;
            }
        }

        /// <summary>
        /// The header is one row, so the last row equals the first.
        /// </summary>
        internal virtual int RowModelIndex2
        {
            get
            {
                return this.RowModelIndex;
            }
        }

        internal virtual int ColumnModelIndex
        {
            get
            {
                if (this.AutoFilter == null)
                {
                    return -1;
                }

                return this.AutoFilter.Range.Column;
            }
        }

        internal virtual int ColumnModelIndex2
        {
            get
            {
                if (this.AutoFilter == null)
                {
                    return -1;
                }

                return this.AutoFilter.Range.Column2;
            }
        }

        /// <summary>
        /// Rewrites the header rows as view indexes in place and returns false when they do not
        /// map; FilterLayer arranges the control only on true.
        /// </summary>
        internal virtual bool GetDisplayingRowViewIndexes(LayoutModel rowLayout, ref int rvi1, ref int rvi2)
        {
            rvi1 = this.RowModelIndex;
            rvi2 = this.RowModelIndex2;
            return rowLayout.GetViewIndexes(ref rvi1, ref rvi2);
        }

        /// <summary>
        /// Stores the filter and builds the buttons for its visible columns straight away.
        /// </summary>
        internal AutoFilterControl(AutoFilter autoFilter, Viewport viewport)
        {
            this.AutoFilter = autoFilter;

            Init(autoFilter, viewport);
        }


        /// <summary>
        /// The view column span the current buttons were built for. OnScrolled compares it with a
        /// fresh GetPaintingRange to decide whether to rebuild; an empty span is stored as 0 and
        /// -1.
        /// </summary>
        private int _displayViewIndex, _displayViewIndex2;
        private Viewport _viewport;

        /// <summary>
        /// For derived classes, which must call Init themselves.
        /// </summary>
        private protected AutoFilterControl()
        {        }

        /// <summary>
        /// Records the viewport and, for a non-null filter, stores the painting span and adds one
        /// FilterButton for each view column in it, looking up each column's state by its model
        /// index. An empty span (0 to -1) adds none. Init does not remove existing children;
        /// OnScrolled clears them before calling it.
        /// </summary>
        private protected void Init(AutoFilter autoFilter, Viewport viewport)
        {
            this._viewport = viewport;

            if (autoFilter is not null)
            {
                GetPaintingRange(out int ac, out int ac2);

                _displayViewIndex = ac;

                _displayViewIndex2 = ac2;

                int row = autoFilter.Range.Row;

                LayoutModel layout = this._viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

                for (; ac <= ac2; ac++)
                {
                    // Buttons keep model columns, and ArrangeFilterButtons maps them back to view
                    // columns.
                    int mac = layout.GetModelIndex(ac);

                    FilterLayer.GetFilteringAndSortingMode(autoFilter, mac, out bool isFiltering, out bool isSorting, out SortOrder sortOrder);

                    FilterButton button = new FilterButton(viewport.Spread, viewport.Worksheet, autoFilter, row, mac, isFiltering, isSorting, sortOrder);

                    base.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// Rebuilds every button only when the painting span changed. For example, filter view
        /// columns 3 to 6 with a viewport moving from 3..6 to 5..8 change the span to 5..6, so two
        /// buttons are rebuilt. An arrange is requested in every case.
        /// </summary>
        internal void OnScrolled()
        {
            this.GetPaintingRange(out int c, out int c2);

            // FilterLayer에서, AutoFilter.Range와 Viewport와 오버랩되지 않으면,
            // AutoFilterControl 인스턴스 생성되지 않으므로,
            // AutoFilter.Range, Viewport, autofilter control 다 교차해야 AutofilterControl 생성 방지.
            // TFS case: 568263, Case ID: 224103040002229
            if (c != _displayViewIndex || c2 != this._displayViewIndex2)
            {
                base.Children.Clear();
                Init(this.AutoFilter, this._viewport);
                base.InvalidateMeasure();
            }

            base.InvalidateArrange();
        }

        /// <summary>
        /// The model range that GetViewRange maps; virtual so that derived controls can paint a
        /// different range.
        /// </summary>
        private protected virtual Reference GetModelRange()
        {
            return this.AutoFilter.Range;
        }

        /// <summary>
        /// Converts both spans with the layouts for this viewport's own type, and returns
        /// Reference.Empty when either span has no view index.
        /// </summary>
        private protected Reference GetViewRange()
        {
            Reference modelRange = this.GetModelRange();

            LayoutData layout = this._viewport.Spread.LayoutData;

            ViewportType caller = _viewport.ViewportType;

            int c = modelRange.Column, c2 = modelRange.Column2, r = modelRange.Row, r2 = modelRange.Row2;

            if (layout.GetColumnLayoutModel(caller).GetViewIndexes(ref c, ref c2) && layout.GetRowLayoutModel(caller).GetViewIndexes(ref r, ref r2))
            {
                return new Reference(r, c, r2, c2);
            }

            return Reference.Empty;
        }

        // H8: 환경 설정에 개체 보기 설정=> range의 view index를 constrain 사용
        private protected void GetPaintingRange(out int c, out int c2)
        {
            // Visible columns come from this viewport when it is a Cell viewport, and otherwise
            // from its pane's Viewport, so header viewports use the same columns.
            int leftViewIndex, leftViewIndex2;

            if (this._viewport.ViewportType == ViewportType.Cell)
            {
                leftViewIndex = this._viewport.Column;
                leftViewIndex2 = this._viewport.Column2;
            }
            else
            {
                leftViewIndex = this._viewport.Pane.Viewport.Column;
                leftViewIndex2 = this._viewport.Pane.Viewport.Column2;
            }

            Reference viewRange = this.GetViewRange();

            // An empty view range gives c = 0 and c2 = -1, so loops from c to c2 run zero times.
            if (viewRange.IsEmpty())
            {
                c = 0;
                c2 = -1;
            }
            else
            {
                // Otherwise the span is the intersection of the visible and filter view columns:
                // visible 5..8 and filter 3..6 give 5..6. Disjoint spans give c > c2 and also
                // produce no buttons.
                c = Math.Max(leftViewIndex, viewRange.Column);
                c2 = Math.Min(leftViewIndex2, viewRange.Column2);
            }
        }

        /// <summary>
        /// The desired size is the filter's column span by the header row, in this viewport's view
        /// units. It is Size.Empty when the header row is negative or either span has no view
        /// index.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Viewport vp = this._viewport;

            LayoutModel rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(vp.ViewportType);
            LayoutModel colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(vp.ViewportType);

            int rowMIdx = this.RowModelIndex, rowMIdx2 = this.RowModelIndex2, colMIdx = this.ColumnModelIndex, colMIdx2 = this.ColumnModelIndex2;

            if (this.RowModelIndex >= 0)
            {
                if (rowLayout.GetViewIndexes(ref rowMIdx, ref rowMIdx2) && colLayout.GetViewIndexes(ref colMIdx, ref colMIdx2))
                {
                    return new Size(colLayout.GetSize(colMIdx, colMIdx2), rowLayout.GetSize(rowMIdx, rowMIdx2));
                }
            }

            return Size.Empty;
        }

        // activepane이 아닌 pane에도 autofilter button 그리게 수정
        protected void ArrangeFilterButtons(LayoutModel colLayout, double firstRowHeight)
        {
            // Places each button whose column is visible in this viewport at the right edge of its
            // column, near the bottom of the header row, relative to this panel, whose origin is
            // the filter's first visible column.
            Viewport vp = this._viewport;

            int colIndex = vp.Column, colIndex2 = vp.Column2, colMIdx = this.ColumnModelIndex, colMIdx2 = this.ColumnModelIndex2;

            // After this call, colMIdx is the filter's first view column and serves as the panel's
            // left origin.
            if (colLayout.GetViewIndexes(ref colMIdx, ref colMIdx2))
            {
                int marginRight = 1;
                int marginBottom = 2;
                for (int i = 0, imax = base.Children.Count; i < imax; i++)
                {
                    if (base.Children[i] is FilterButton filterButton)
                    {
                        // A negative view index, or one outside this viewport's columns, leaves
                        // that button unarranged.
                        int colVIdx = colLayout.GetViewIndex(filterButton.Column);

                        if (colVIdx >= 0 && colVIdx >= colIndex && colVIdx <= colIndex2)
                        {
                            // excel에서 aa열 28.38로 autofilter 버튼 상당히 잘리는 발견한 문제 수정 begin
                            double size = Math.Min(Math.Min(colLayout.GetEndPostion(colVIdx) - colLayout.GetStartPostion(colVIdx), 17), Math.Min(firstRowHeight, 17));

                            // The button side is the smallest of column width, header height and
                            // 17. x is the size from the filter's first view column through the
                            // button's column, minus the side and a margin of 1; y leaves a margin
                            // of 2 above the row bottom and is never below 0. With 60-wide columns
                            // and a 20-high row, the side is 17, y = 1, and in the second column x
                            // = 120 - 17 - 1 = 102.
                            Rect rect = new Rect(colLayout.GetSize(colMIdx, colVIdx) - size - marginRight, Math.Max(firstRowHeight - size - marginBottom, 0), size, size);
                            // excel에서 aa열 28.38로 autofilter 버튼 상당히 잘리는 발견한 문제 수정 end

                            filterButton.Arrange(rect);
                        }
                    }
                }
            }
        }


        // All autofiltered columns(include hidden autofilter) are displayed arrow that form filter in first row.
        protected override Size ArrangeOverride(Size finalSize)
        {
            return this.ArrangeAutoFilter(finalSize);
        }

        /// <summary>
        /// Uses RowModelIndex for both ends, so only the header row's height is handed to
        /// ArrangeFilterButtons. Nothing is arranged when the header row or the filter columns do
        /// not map, and finalSize is returned unchanged in every case.
        /// </summary>
        protected Size ArrangeAutoFilter(Size finalSize)
        {
            Viewport vp = this._viewport;

            LayoutModel rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(vp.ViewportType);
            LayoutModel colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(vp.ViewportType);

            int rowMIdx = this.RowModelIndex, rowMIdx2 = this.RowModelIndex,
                colL = this.ColumnModelIndex, colR = this.ColumnModelIndex2;

            if (rowMIdx >= 0 && rowLayout.GetViewIndexes(ref rowMIdx, ref rowMIdx2) &&
                colLayout.GetViewIndexes(ref colL, ref colR))
            {
                ArrangeFilterButtons(colLayout, rowLayout.GetSize(rowMIdx));

            }

            return finalSize;
        }

        /// <summary>
        /// Removes only the FilterButton children, walking backwards so removals do not skip
        /// entries.
        /// </summary>
        private void ClearFilterButtons()
        {
            int cnt = base.Children.Count;

            for (int i = cnt - 1; i >= 0; i--)
            {
                if (base.Children[i] is FilterButton)
                {
                    base.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// With no filter, this removes the FilterButton children. Otherwise it appends buttons the
        /// way Init does, reading the current filtering and sorting state for each column in the
        /// painting span.
        /// </summary>
        internal void UpdateFilterButtonsCollection()
        {
            if (this.AutoFilter == null)
            {
                ClearFilterButtons();

                return;
            }

            GetPaintingRange(out int columnIndex, out int columnIndex2);

            // Columns are mapped with the Cell layout even in header viewports, as Init does.
            LayoutModel layout = this._viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            for (; columnIndex <= columnIndex2; columnIndex++)
            {
                int idx = layout.GetModelIndex(columnIndex);

                FilterLayer.GetFilteringAndSortingMode(this.AutoFilter, idx, out bool isFiltering, out bool isSorting, out SortOrder sortOrder);

                FilterButton button = new FilterButton(this._viewport.Spread, this._viewport.Worksheet, this.AutoFilter, this.RowModelIndex, idx, isFiltering, isSorting, sortOrder);

                base.Children.Add(button);
            }
        }
    }
}
