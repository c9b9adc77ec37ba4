/*
 * Shows every built-in pivot table style, and any custom ones, as small styled previews drawn into
 * a spreadsheet whose headers, tabs, gridlines and scrollbars are hidden, and turns mouse and
 * keyboard input into hover, selection and style actions. The constructor builds a fixed grid of 7
 * slots per row, each 68 by 56 pixels, under labelled light, medium and dark groups;
 * SynchorizeTableStyles rebuilds a custom group above them. IsHittestTable maps a pixel point back
 * to a slot and its style, and HitAtPoint then scrolls, draws the hover rectangle, sets the
 * tooltip and records the hovered style name. Actions leave through OnExecuteHoveredItem with the
 * NamedStyleModifyAction as sender, and handlers read ProcessingTableStyle to learn which style is
 * meant.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using ReportDesign.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ReportDesign.Controls
{
    using BorderLine = GrapeCity.Spreadsheet.BorderLine;
    using BorderLineStyle = GrapeCity.Spreadsheet.BorderLineStyle;
    internal partial class PivotStylesViewerControl : UserControl, INotifyPropertyChanged
    {
        const int CELLWIDTH = 80;
        /// <summary>
        /// Used below as a column index: column 50 is the right padding column, and every group
        /// label merge spans columns 0 to 50.
        /// </summary>
        const int CELLHEIGHT = 50;
        const int GROUP_LABEL_HEIGHT = 25;
        const int PADDING = 25;
        const int BORDER_THICKNESS = 4;
        /// <summary>
        /// Column 0 is the left margin, seven 7-column slots fill columns 1 to 49, and column 50 is
        /// padding.
        /// </summary>
        const int COULUMN_COUNT = 51;
        /// <summary>
        /// Inner cell sizes of one preview: two 4-pixel edges plus five 12-pixel columns make a
        /// 68-pixel slot, and two 4-pixel edges plus eight 6-pixel rows make a 56-pixel band.
        /// </summary>
        const int TABLE_COLUMN_WIDTH = 12;
        const int TABLE_ROW_HEIGHT = 6;
        const int DEFAULTHEIGHT = 560+235;

        /// <summary>
        /// Pixel height of one band of previews: 4 + 8 * 6 + 4, as sized by AddTableRowsColumn.
        /// </summary>
        const int TABLE_HEIGHT = 56;

        const int TABLE_ROW_COUNT = 8;
        const int TABLE_COULMN_COUNT = 5;
        const int FIRST_COLUMN_WIDTH = 20;
        const int MAX_ITEMS_PER_ROW = 7;
        /// <summary>
        /// Row count of the built-in layout alone; SynchorizeTableStyles trims the sheet back to it
        /// before rebuilding the custom group.
        /// </summary>
        const int SPREAD_DEFAULT_ROWCOUNT = 153;

        private readonly string KEY;

        /// <summary>
        /// Built-in style names indexed by enum value minus PivotStyleLight1; filled by the
        /// constructor and read by IsHittestTable and ProcessKeyDown.
        /// </summary>
        private string[] _builtInPivotTables;
        /// <summary>
        /// Custom style names in display order; entry i sits in row i / 7 and column i % 7 of the
        /// custom group.
        /// </summary>
        private List<string> _customPivotTables;
        private int _spreadHeight;
        /// <summary>
        /// Only UpdateStyle reads this flag; while it is false UpdateStyle returns at once.
        /// </summary>
        private bool _isDirty = false;

        /// <summary>
        /// Last pointer position handled by spread_MouseMove, so a repeat at the same spot is
        /// skipped; HitAtPoint and ProcessKeyDown refresh it so the move caused by a scroll or key
        /// is not taken as a new hover.
        /// </summary>
        private double _lastMouseX = -1;
        private double _lastMouseY = -1;
        /// <summary>
        /// Top-left corner, in spread pixels, of the slot HitAtPoint last highlighted; arrow-key
        /// moves start from it, and -1 means no slot has been hit yet.
        /// </summary>
        private int _lastX = -1;
        private int _lastY = -1;

        private IWorksheet _activeSheet
        {
            get
            {
                return spread.Workbook.ActiveSheet;
            }
        }

        /// <summary>
        /// Raised with a NamedStyleModifyAction boxed as the sender and empty event args; handlers
        /// read ProcessingTableStyle to find the style the action targets.
        /// </summary>
        public event EventHandler<EventArgs> OnExecuteHoveredItem;


        /// <summary>
        /// Hover outline: it is hit-testable, owns the context menu and tooltip, and takes keyboard
        /// focus whenever HitAtPoint highlights a slot.
        /// </summary>
        private Rectangle rectangle;
        /// <summary>
        /// Selection outline; IsHitTestVisible is off so it never blocks hover or clicks on the
        /// slot beneath it.
        /// </summary>
        private Rectangle selectionRectangle;

		/// <summary>
		/// Set after HitAtPoint scrolls, so spread_MouseMove ignores moves until
		/// container_MouseMove on the parent clears it.
		/// </summary>
		private bool safeScroll;

        public PivotStylesViewerControl()
        {
            this.InitializeComponent();
            this.DataContext = this;
            spread.AllowCellOverflow = false;
            spread.Cursor = Cursors.Arrow;
            // The sheet is made to look like a plain picture; scrolling is done by the outer
            // spreadScroll, driven by spread_PreviewMouseWheel and HitAtPoint.
            spread.ShowVerticalScroll = false;
            spread.ShowHorizontalScroll = false;
            spread.Workbook.ActiveSheet.ColumnHeader.RowCount = 0;
            spread.Workbook.ActiveSheet.RowHeader.ColumnCount = 0;
            spread.ShowSheetTabs = false;
            spread.Workbook.ActiveSheet.View.DisplayGridlines = false;
            spread.ShowVerticalScroll = false;
            KEY = Guid.NewGuid().ToString();
            spread.ViewMode = ViewMode.Fit;
            spread.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            rectangle = new Rectangle();
            rectangle.ContextMenuOpening += Rectangle_ContextMenuOpening;
            rectangle.ContextMenuClosing += Rectangle_ContextMenuClosing;
            grid.Children.Add(rectangle);
            selectionRectangle = new Rectangle();
            selectionRectangle.IsHitTestVisible = false;

            _builtInPivotTables = new string[84];
            _customPivotTables = new List<string>();

            grid.Children.Add(selectionRectangle);

            // Each item of this shared menu carries a NamedStyleModifyAction as CommandParameter,
            // which Rectangle_ContextMenuOpening uses to enable or disable it.
            rectangle.ContextMenu = HomeRibbonTabItem.GetNamedStyleMenu(new RoutedEventHandler(TableContextMenuItemClick), NameStyleMenuType.PivotTable);
            rectangle.MouseLeftButtonUp += Rectangle_MouseLeftButtonUp;
            rectangle.RequestBringIntoView += Rectangle_RequestBringIntoView;

            rectangle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            rectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            spreadScroll.IsContinueDirectionalEvent = true;


            // Row 0 gets zero height, so the visible layout starts with the light label in row 1.
            _activeSheet.RowCount = SPREAD_DEFAULT_ROWCOUNT;
            _activeSheet.Rows[0].RowHeight = 0;
            _activeSheet.ColumnCount = COULUMN_COUNT;
            // Each group is a label row followed by bands of 10 rows; light uses label row 1 and 5
            // bands in rows 2 to 51, medium label row 52 and bands in rows 53 to 92, dark label
            // row 93 and bands in rows 94 to 133.
            int light = 1;
            AddGroupRows(light , 5);
            int medium = light + 1 + 5 * (TABLE_ROW_COUNT + 2);
            AddGroupRows(medium , 4);
            int dark = medium + 1 + 4 * (TABLE_ROW_COUNT + 2);
            AddGroupRows(dark  , 4);

            // Column 0 is a 20-pixel margin; each AddTableRowsColumn call sizes a 7-column slot
            // starting at the given column, so the seven calls cover columns 1 to 49.
            _activeSheet.Columns[0].ColumnWidth = FIRST_COLUMN_WIDTH;
            AddTableRowsColumn(false  , 1);
            AddTableRowsColumn(false  , 8);
            AddTableRowsColumn(false  , 15);
            AddTableRowsColumn(false  , 22);
            AddTableRowsColumn(false  , 29);
            AddTableRowsColumn(false  , 36);
            AddTableRowsColumn(false, 43);
            _activeSheet.Columns[CELLHEIGHT].ColumnWidth = PADDING;

            // r1 and c1 are both 2, the first table column of the first slot; r2 tracks the first
            // table row of the current band and c2 the first table column of the current slot.
            int r1 = TABLE_ROW_COUNT - 6;
            int r2 = 2;
            int c1 = TABLE_ROW_COUNT - 6;

            // Slot 0 of the light group gets an unstyled preview in rows 3 to 10, columns 2 to 6;
            // it stands for no style, and IsHittestTable returns a null style for it.
            CreatePivotTable(new RangeReference(r2 + 1, c1, r2 + TABLE_ROW_COUNT, c1 + TABLE_COULMN_COUNT - 1), null);
            int c2 = c1 + MAX_ITEMS_PER_ROW;

            // Styles fill the grid in enum order; the first member of each group resets the
            // position to that group's first band and writes its merged, localized label.
            foreach (int index in Enum.GetValues(typeof(BuiltInPivotStyles)))
            {
                var styles = (BuiltInPivotStyles)index;

                if (styles == BuiltInPivotStyles.PivotStyleLight1)
                {
                    r2 = light + 2;
                    // Column 9 is the second slot, because slot 0 already holds the unstyled
                    // preview.
                    c2 = r1 + MAX_ITEMS_PER_ROW;
                    _activeSheet.Cells[light, 0, light, CELLHEIGHT].Merge(); // Light
                    _activeSheet.Cells[light, 0].Text = ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Light.Text");
                    _activeSheet.Cells[light, 0].Font.Name = "Calibri";
                }

                else if (styles == BuiltInPivotStyles.PivotStyleMedium1)
                {
                    r2 = medium + 2;
                    c2 = r1;
                    _activeSheet.Cells[medium, 0, medium, CELLHEIGHT].Merge();// Medium
                    _activeSheet.Cells[medium, 0].Text = ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Medium.Text");
                    _activeSheet.Cells[medium, 0].Font.Name = "Calibri";
                }

                else if (styles == BuiltInPivotStyles.PivotStyleDark1)
                {
                    r2 = dark + 2;
                    c2 = r1;
                    _activeSheet.Cells[dark, 0, dark, CELLHEIGHT].Merge();// Dark
                    _activeSheet.Cells[dark, 0].Text = ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Dark.Text");
                    _activeSheet.Cells[dark, 0].Font.Name = "Calibri";


                }

                // Stored relative to PivotStyleLight1, so the array position equals the
                // builtInIndex that IsHittestTable reports for the slot.
                _builtInPivotTables[index - (int)BuiltInPivotStyles.PivotStyleLight1] =
                    CreatePivotTable(new RangeReference(r2, c2, r2 + TABLE_ROW_COUNT - 1, c2 + TABLE_COULMN_COUNT - 1), _activeSheet.Workbook.TableStyles[styles]);

                // Column 44 is the first table column of the seventh slot; after it the next style
                // wraps to column 2 of the band 10 rows lower.
                if (c2 >= 44)
                {
                    c2 = r1;
                    r2 = r2 + TABLE_ROW_COUNT + 2;
                }
                else
                {
                    c2 = c2 + 7;
                }
            }
            newButtonText.Content = ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.NewPivotTableStyle.Text");
            clearButtonText.Content = ResourceHelper.GetString("Ribbon_Home_Editing_ClearFilter");

            SpreadHeight = DEFAULTHEIGHT;
        }

        /// <summary>
        /// Raises PropertyChanged on every set; SynchorizeTableStyles resets it to DEFAULTHEIGHT
        /// and then grows it when a custom group exists.
        /// </summary>
        public int SpreadHeight
        {
            get { return _spreadHeight; }
            set
            {
                _spreadHeight = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// A null property name tells WPF data binding that every property changed, so all bindings
        /// to this control refresh, not only SpreadHeight.
        /// </summary>
        public void NotifyChange()
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(null));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gives the label row a 25-pixel height and sizes rowCount bands after it. Example: index
        /// 52 and rowCount 4 make row 52 the label and start bands at rows 53, 63, 73 and 83.
        /// </summary>
        private void AddGroupRows(int index , int rowCount)
        {
            _activeSheet.Rows[index].RowHeight = GROUP_LABEL_HEIGHT;
            index++;
            for (int i = 0; i < rowCount; i++)
            {
                AddTableRowsColumn(true , index +  (TABLE_ROW_COUNT + 2) * i);
            }
        }

		/// <summary>
		/// Sizes one 10-row band (row true) or one 7-column slot (row false) that starts at index:
		/// a 4-pixel edge, eight 6-pixel rows or five 12-pixel columns, then another 4-pixel edge.
		/// Example: a band at row 2 gives row 2 = 4, rows 3 to 10 = 6, row 11 = 4, 56 pixels in
		/// all. insert only applies to bands and inserts 10 empty rows first.
		/// </summary>
		private void AddTableRowsColumn(bool row , int index, bool insert = false)
		{
			const int REST = 4;
			if (row)
			{
				if (insert)
				{
					_activeSheet.InsertRows(index, TABLE_ROW_COUNT + 2);
				}
				

				_activeSheet.Rows[index].RowHeight = REST;
				_activeSheet.Rows[index + 1, 0, index + TABLE_ROW_COUNT, 0].RowHeight = TABLE_ROW_HEIGHT;
				_activeSheet.Rows[index + TABLE_ROW_COUNT + 1].RowHeight = REST;
			}
			else
			{
				_activeSheet.Columns[index].ColumnWidth = REST;
				_activeSheet.Columns[0, index + 1, 0, index + TABLE_COULMN_COUNT].ColumnWidth = TABLE_COLUMN_WIDTH;
				_activeSheet.Columns[index + TABLE_COULMN_COUNT + 1].ColumnWidth = REST;
            }
        }

		/// <summary>
		/// While true, HitAtPoint leaves ProcessingTableStyle alone, so the style the open menu
		/// acts on stays fixed if the pointer moves.
		/// </summary>
		bool isContextMenuOpen = false;

        [Obfuscation(Exclude = true)]
        private void Rectangle_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            isContextMenuOpen = true;
            if (_hoveredTableStyle != null)
            {
                var menu = rectangle.ContextMenu;
                // Built-in styles may only be duplicated; Modify and Delete are enabled just for
                // custom styles.
                bool isBuiltIn = activeSheet.Workbook.TableStyles[_hoveredTableStyle].BuiltIn;

                {
                    if (menu != null)
                    {
                        foreach (var item in menu.Items)
                        {
                            var menuItem = item as MenuItem;
                            if (menuItem != null)
                            {
                                var param = menuItem.CommandParameter;

                                if (param is NamedStyleModifyAction)
                                {
                                    NamedStyleModifyAction namedStyleModifyAction = (NamedStyleModifyAction)param;

                                    switch (namedStyleModifyAction)
                                    {
                                        case NamedStyleModifyAction.Modify:
                                        case NamedStyleModifyAction.Delete:
                                            {
                                                menuItem.IsEnabled = !isBuiltIn;
                                            }
                                            break;
                                        case NamedStyleModifyAction.Duplicate:
                                            {
                                                menuItem.IsEnabled = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Over the no-style slot, or when nothing is hovered, Duplicate, Modify and Delete
                // are all disabled.
                var menu = rectangle.ContextMenu;
                if (menu != null)
                {
                    foreach (var item in menu.Items)
                    {
                        var menuItem = item as MenuItem;
                        if (menuItem != null)
                        {
                            var param = menuItem.CommandParameter;

                            if (param is NamedStyleModifyAction)
                            {
                                NamedStyleModifyAction namedStyleModifyAction = (NamedStyleModifyAction)param;

                                switch (namedStyleModifyAction)
                                {
                                    case NamedStyleModifyAction.Duplicate:
                                    case NamedStyleModifyAction.Modify:
                                    case NamedStyleModifyAction.Delete:
                                        {
                                            menuItem.IsEnabled = false;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Pins the menu's target to the style hovered when it opened.
            ProcessingTableStyle = _hoveredTableStyle;
        }

        [Obfuscation(Exclude = true)]
        private void Rectangle_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            isContextMenuOpen = false;
        }

        [Obfuscation(Exclude = true)]
        private void TableContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            NamedStyleModifyAction action = (NamedStyleModifyAction)(((MenuItem)sender).CommandParameter);

            OnExecuteHoveredItem?.Invoke(action, new EventArgs());
            ProcessingTableStyle = string.Empty;
        }

        public ContextMenu ItemContextMenu
        {
            get
            {
                return rectangle.ContextMenu;
            }
            set
            {
                rectangle.ContextMenu = value;
            }
        }

        /// <summary>
        /// Rebuilds the custom group from the workbook's styles: hides both outlines, resets the
        /// height, removes the rows the previous custom group added, then adds a preview for each
        /// qualifying style and grows SpreadHeight to fit.
        /// </summary>
        public void SynchorizeTableStyles(ITableStyles tableStyles)
        {
            selectionRectangle.Width = 0;
            selectionRectangle.Height = 0;
            rectangle.Width = 0;
            rectangle.Height = 0;
            SpreadHeight = DEFAULTHEIGHT;

            _customPivotTables.Clear();

            // Removes the custom label row and bands inserted by AddCustomPivotTable, leaving the
            // SPREAD_DEFAULT_ROWCOUNT rows of the built-in layout.
            _activeSheet.RemoveRows(1, _activeSheet.RowCount - SPREAD_DEFAULT_ROWCOUNT);

            // Only entries from position 158 of the collection onward are looked at, and only
            // those with ShowAsAvailablePivotTableStyle set get a preview.
            for (int i = 158; i < tableStyles.Count; i++)
            {
                if (tableStyles[i].ShowAsAvailablePivotTableStyle)
                {
                    AddCustomPivotTable(tableStyles[i]);
                }
            }

            int customHeight = 0;
            if (_customPivotTables.Count > 0)
            {
                // Example: 9 custom styles give 9 / 7 = 1.29, rounded up to 2 rows, so 25 + 2 * 56
                // = 137 pixels. Math.Max keeps at least one row for fewer than 7 styles.
                customHeight = GROUP_LABEL_HEIGHT + (int)Math.Ceiling(Math.Max(1, _customPivotTables.Count / (double)MAX_ITEMS_PER_ROW)) * (TABLE_HEIGHT);
            }

            if (customHeight > 0 )
            {
                // FIRST_COLUMN_WIDTH (20 pixels) is added on top of the custom group's height.
                SpreadHeight += FIRST_COLUMN_WIDTH;
                SpreadHeight += customHeight;
            }
        }

        /// <summary>
        /// Handles the wheel itself and scrolls the outer spreadScroll; one notch with Delta 120
        /// moves the view 40 pixels, upward for a positive Delta.
        /// </summary>
        private void spread_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            spreadScroll.ScrollToVerticalOffset(spreadScroll.VerticalOffset - e.Delta / 3);
        }

        private IWorksheet activeSheet
        {
            get
            {
                return spread.Workbook.ActiveSheet;
            }
        }

        /// <summary>
        /// Name of the style the next OnExecuteHoveredItem action targets; the New and Clear
        /// buttons and completed menu actions set it to an empty string.
        /// </summary>
        internal string ProcessingTableStyle
        {
            get;
            set;
        }

		/// <summary>
		/// Hover tracking: ignores moves right after a programmatic scroll and moves to the same
		/// point, then rechecks the slot under the pointer without scrolling.
		/// </summary>
		private void spread_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
            if (safeScroll)
            {
                return;
            }

            var pos = e.GetPosition(spread);

            if (_lastMouseX == pos.X && _lastMouseY == pos.Y)
            {
                return;
            }

            _lastMouseX = pos.X;
            _lastMouseY = pos.Y;

            // Cleared before the hit test; HitAtPoint sets it back to true only when a slot is
            // hit.
            IsTableMouseHover = false;
            HitAtPoint(pos, true );
		}

        /// <summary>
        /// While _isDirty is false nothing happens; otherwise the active cell's PivotTable is read
        /// inside a BeginUpdate and EndUpdate pair and the flag is cleared.
        /// </summary>
        internal void UpdateStyle()
        {
            if (!_isDirty)
            {
                return;
            }
            spread.Workbook.WorkbookSet.BeginUpdate();
            var _ = activeSheet.ActiveCell.PivotTable;
            spread.Workbook.WorkbookSet.EndUpdate();
            _isDirty = false;
        }

        /// <summary>
        /// The point (0, 0) is left of the 20-pixel margin, so the hit test fails and HitAtPoint
        /// only hides the hover rectangle; IsTableMouseHover is not changed.
        /// </summary>
        internal void ResetHoverStyle()
        {
            HitAtPoint(new Point(0, 0));
        }

        /// <summary>
        /// Moves the selection outline to the slot of tableStyle, enables the Clear button when the
        /// style has any formatted element, then runs HitAtPoint at that slot so it scrolls into
        /// view and, unless scrollOnly, gets the hover and focus too. A null style selects the
        /// no-style slot.
        /// </summary>
        public void SetSelection(ITableStyle tableStyle, bool scrollOnly = true)
        {
            int customHeight = 0;
            // 68 here is the slot width (4 + 5 * 12 + 4 pixels), used for horizontal offsets.
            int builtInHeight = 68;
            bool selected = false;
            if (_customPivotTables.Count > 0)
            {
                // Same height as in SynchorizeTableStyles without the extra 20 pixels; it is how
                // far the built-in groups are pushed down.
                customHeight = (int)Math.Ceiling(Math.Max(1, _customPivotTables.Count / (double )MAX_ITEMS_PER_ROW)) * (TABLE_HEIGHT) + GROUP_LABEL_HEIGHT;

                if ( tableStyle != null)
                {
                    int idx = -1;
                    for (int i = 0; i < _customPivotTables.Count; i++)
                    {
                        if (_customPivotTables[i] == tableStyle.Name)
                        {
                            idx = i;
                            break;
                        }
                    }

                    if (idx != -1)
                    {
                        // Example: the ninth custom style (idx 8) sits at x 20 + 1 * 68 = 88 and y
                        // 25 + 1 * 56 = 81.
                        selectionRectangle.Margin = new Thickness(FIRST_COLUMN_WIDTH + idx % MAX_ITEMS_PER_ROW * builtInHeight, (GROUP_LABEL_HEIGHT + (int)(idx / (double)MAX_ITEMS_PER_ROW) * TABLE_HEIGHT), 0, 0);
                        selected = true;
                    }
                }
            }

            if (!selected)
            {
                if (tableStyle == null)
                {
                    // The no-style slot is the first slot of the first light row, below the custom
                    // group.
                    selectionRectangle.Margin = new Thickness(20, GROUP_LABEL_HEIGHT + customHeight, 0, 0);
                }
                else
                {
                    // A custom style that is not in the custom list returns here, leaving the
                    // selection outline, its size and the Clear button unchanged.
                    if (!tableStyle.BuiltIn)
                    {
                        return;
                    }

                    int idx = -1;
                    // Matches by enum name; idx becomes the enum value itself, not an array
                    // position.
                    foreach (BuiltInPivotStyles index in Enum.GetValues(typeof(BuiltInPivotStyles)))
                    {
                        if (tableStyle.Name == Enum.GetName(typeof(BuiltInPivotStyles), index))
                        {
                            idx = (int)index;
                        }
                    }

                    if (idx == -1)
                    {
                        return;
                    }
                    else
                    {
                        const int LIGHTWHEIGHT = 305;
                        // Evaluates to 305 + 224 + 25 = 554, the offset used for the dark group.
                        int realDarkHeight = LIGHTWHEIGHT + 4 * TABLE_HEIGHT + GROUP_LABEL_HEIGHT;

                        int exctraIdx;

                        // Dark is tested first, then medium, then light; the first non-negative
                        // offset from a group's first member decides the group and the slot inside
                        // it.
                        if ((exctraIdx = idx - (int)BuiltInPivotStyles.PivotStyleDark1) >= 0)
                        {
                            selectionRectangle.Margin = new Thickness(FIRST_COLUMN_WIDTH + exctraIdx % MAX_ITEMS_PER_ROW * builtInHeight, realDarkHeight + customHeight + GROUP_LABEL_HEIGHT + (int)(exctraIdx / (double)MAX_ITEMS_PER_ROW) * TABLE_HEIGHT, 0, 0);
                        }
                        else if ((exctraIdx = idx - (int)BuiltInPivotStyles.PivotStyleMedium1) >= 0)
                        {
                            // Example: PivotStyleMedium1 with no custom group lands at x 20 and y
                            // 305 + 0 + 25 = 330.
                            selectionRectangle.Margin = new Thickness(FIRST_COLUMN_WIDTH + exctraIdx % MAX_ITEMS_PER_ROW * builtInHeight, LIGHTWHEIGHT + customHeight + GROUP_LABEL_HEIGHT + (int)(exctraIdx / (double)MAX_ITEMS_PER_ROW) * TABLE_HEIGHT, 0, 0);
                        }
                        else if ((exctraIdx = idx - (int)BuiltInPivotStyles.PivotStyleLight1) >= 0)
                        {
                            // Adding 1 skips the no-style slot at light position 0. Example:
                            // PivotStyleLight7 has offset 6, becomes 7, and lands at x 20, y
                            // customHeight + 25 + 56.
                            exctraIdx = exctraIdx + 1;
                            selectionRectangle.Margin = new Thickness(FIRST_COLUMN_WIDTH + exctraIdx % MAX_ITEMS_PER_ROW * builtInHeight, customHeight + GROUP_LABEL_HEIGHT + (int)(exctraIdx / (double)MAX_ITEMS_PER_ROW) * TABLE_HEIGHT, 0, 0);
                        }
                    }
                }
            }

			// One pixel more than a 68 by 56 slot in each direction.
			selectionRectangle.Width = builtInHeight + 1;
            selectionRectangle.Height = 57;

    		clearButton.IsEnabled = false;

            if (tableStyle != null)
            {
                // Clear stays enabled if any element type of the style has a non-null element with
                // formatting.
                foreach (TableStyleElementType type in Enum.GetValues(typeof(TableStyleElementType)))
                {
                    if (tableStyle[type] != null && tableStyle[type].HasFormat)
                    {
                        clearButton.IsEnabled = true;
                    }
                }
            }
            // Runs the hit test at the outline's top-left corner, which lies on the slot's
            // top-left corner.
            HitAtPoint(new Point(selectionRectangle.Margin.Left, selectionRectangle.Margin.Top), false, scrollOnly);

            selectionRectangle.Stroke = new SolidColorBrush(Colors.LightGray);
		}

        /// <summary>
        /// Shared by mouse hover, selection, keyboard moves and reset: returns false on a miss,
        /// leaving the hover rectangle hidden. On a hit it may scroll, and unless scrollOnly it
        /// draws the rectangle, focuses it, sets the tooltip, hover flag, hovered style and
        /// keyboard start point.
        /// </summary>
        private bool HitAtPoint(Point point, bool noScroll = false, bool scrollOnly = false)
		{
            // Always 0, so the adjustments made with it below leave the point and positions
            // unchanged.
            int blackRowHeight = 0;

			// The rectangle is hidden first, so a miss leaves nothing highlighted.
			rectangle.Stroke = new SolidColorBrush(Colors.Transparent);
            rectangle.Width = 0;
            rectangle.Height = 0;

            point.Y += blackRowHeight;

            rectangle.Focusable = false;


            if (!IsHittestTable(point , out int x, out int y, out var hoveredTable , out int builtInIndex))
            {
				return false;
			}

            if (!noScroll)
            {
                const int LAYOUT_MEDIUM_STYLE_VIRTUAL_HEIGHT = 249;
                // Evaluates to 249 + 4 * 56 + 25 = 498.
                const int LAYOUT_DARK_STYLE_VIRTUAL_HEIGHT = LAYOUT_MEDIUM_STYLE_VIRTUAL_HEIGHT + 4 * TABLE_HEIGHT + GROUP_LABEL_HEIGHT;

                // beginY is the top of the group holding the slot: 0 for a custom style, otherwise
                // the custom group's height plus a fixed offset for medium or dark.
                int tableY = y - blackRowHeight;
                int beginY = 0;
                if (hoveredTable == null || hoveredTable.BuiltIn)
                {
                    if (_customPivotTables.Count > 0)
                    {
                        beginY = GROUP_LABEL_HEIGHT + (int)(Math.Ceiling(_customPivotTables.Count / (double)MAX_ITEMS_PER_ROW)) * TABLE_HEIGHT;
                    }

                    if (builtInIndex >= BuiltInPivotStyles.PivotStyleMedium1 - BuiltInPivotStyles.PivotStyleLight1)
                    {
                        if (builtInIndex < BuiltInPivotStyles.PivotStyleDark1 - BuiltInPivotStyles.PivotStyleLight1)
                        {
                            beginY += LAYOUT_MEDIUM_STYLE_VIRTUAL_HEIGHT;
                        }
                        else
                            beginY += LAYOUT_DARK_STYLE_VIRTUAL_HEIGHT;
                    }
                }

				// Bottom edge of the 57-pixel highlight, in spread pixels.
				double placeAfterScroll = tableY + 57;
				// With scrollOnly the current offset is left out, so any slot whose bottom lies
				// below one viewport height counts as downward.
				double scrollY = spreadScroll.ActualHeight + (scrollOnly ? 0 : spreadScroll.VerticalOffset);

                bool downDirection = placeAfterScroll > scrollY;

				// Scrolls down just far enough to show the slot's bottom edge, or up to the top of
				// its group when that top is above the view.
				if (downDirection || beginY < spreadScroll.VerticalOffset)
				{
					// Scrolling moves content under a still pointer; setting safeScroll and
					// storing the current pointer position stops spread_MouseMove from taking that
					// as a new hover.
					safeScroll = true;
                    if (downDirection)
                    {
						spreadScroll.ScrollToVerticalOffset(tableY + 57 - spreadScroll.ActualHeight);

					}
                    else
                    {
						spreadScroll.ScrollToVerticalOffset(beginY);

					}

					Point position = Mouse.GetPosition(spread);

					_lastMouseX = position.X;
					_lastMouseY = position.Y;
				}
			}


			if (scrollOnly)
            {
                return true;
            }

            // Keyboard focus on the rectangle sends Enter and the arrow keys through the first
            // branch of ProcessKeyDown.
            rectangle.Margin = new Thickness(x , y - blackRowHeight , 0, 0);
            rectangle.Width = 69;
            rectangle.Height = 57;

            rectangle.Focusable = true;
            rectangle.Focus();
            Keyboard.Focus(rectangle);

            rectangle.Stroke = new SolidColorBrush(Colors.LightGray);

            IsTableMouseHover = true;

            // The tooltip is created once and reused for every later hover.
            if (rectangle.ToolTip == null)
            {
                rectangle.ToolTip = new EnhancedToolTip();
            }
            ToolTip toolTip = (ToolTip)rectangle.ToolTip;

            if (hoveredTable == null)
            {
                (toolTip).Content = ResourceHelper.GetString("TOOLTIP_TABLESTYLE_0");
                _hoveredTableStyle = null;
            }
            else
            {
                if (builtInIndex != -1)
                {
                    int mediumPosition = (int)BuiltInPivotStyles.PivotStyleMedium1 - (int)BuiltInPivotStyles.PivotStyleLight1;
                    int darkPosition = (int)BuiltInPivotStyles.PivotStyleDark1 - (int)BuiltInPivotStyles.PivotStyleLight1;
                    if (builtInIndex >= mediumPosition)
                    {
                        if (builtInIndex < darkPosition)
                        {
                            // Example: builtInIndex equal to mediumPosition + 2 shows the medium
                            // tooltip text followed by 3.
                            toolTip.Content = $"{ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Medium.ToolTip")} {builtInIndex + 1 - mediumPosition}";
                        }
                        else
                        {
                            toolTip.Content = $"{ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Dark.ToolTip")} {builtInIndex + 1 - darkPosition}";
                        }
                    }
                    else
                    {
                        toolTip.Content = ResourceHelper.GetString("Design.PivotTableStyles.QuickStyles.Light.ToolTip") + " " + (builtInIndex + 1);
                    }
                }
                else
                {
                    (toolTip).Content = hoveredTable.Name;
                }

                _hoveredTableStyle = hoveredTable.Name;
            }

            // Becomes the starting point for the next arrow-key move in ProcessKeyDown.
            _lastX = x;
            _lastY = y;

			// While the context menu is open the processing style stays pinned to the one it
			// opened for.
			if (!isContextMenuOpen)
			{
				ProcessingTableStyle = _hoveredTableStyle;
			}

			return true;
		}

        /// <summary>
        /// Maps a point in spread pixels to a slot: tableX and tableY return the slot's top-left
        /// corner, tableHovered its style (null for the no-style slot) and builtInIndex its
        /// _builtInPivotTables position, or -1. Returns false for margins, label gaps and empty
        /// slots.
        /// </summary>
        private bool IsHittestTable(Point point , out int tableX , out int tableY, out ITableStyle tableHovered, out int builtInIndex)
        {
            tableHovered = null;
            tableX = 0;
            tableY = 0;
            builtInIndex = -1;

            int beginMediumY = 0;

            bool isLight = false;

            tableX = FIRST_COLUMN_WIDTH;
            int builtInHeight = 68;
            // Only x from 20 up to 20 + 7 * 68 = 496 can hit a slot.
            if (point.X < 20 || point.X >= FIRST_COLUMN_WIDTH + MAX_ITEMS_PER_ROW * builtInHeight)
            {
                return false;
            }
            
            // Example: x 100 gives (100 - 20) / 68 = 1.17, so column 1 with tableX 88.
            int modifiedX = (int)(((point.X - 20) / builtInHeight));

            tableX = modifiedX * builtInHeight + FIRST_COLUMN_WIDTH;

            // When custom styles exist, their label and rows come first; point.Y is reduced by
            // what has been passed and tableY grows by it.
            if (_customPivotTables.Count > 0)
            {
                int cy = GROUP_LABEL_HEIGHT;

                if (point.Y < cy)
                {
                    return false;
                }

                point.Y -= cy;
                tableY += GROUP_LABEL_HEIGHT;
                // Math.Max keeps at least one 56-pixel row even with fewer than 7 custom styles.
                int customHeight = (int)Math.Ceiling(Math.Max(1, _customPivotTables.Count / (double)MAX_ITEMS_PER_ROW)) * TABLE_HEIGHT;
                if (point.Y < customHeight)
                {
                    int modifiedY = (int)((point.Y / 56));
                    tableY += modifiedY * TABLE_HEIGHT;
                    // Example: y 25 + 60 and column 2 give row 1, index 9, the tenth custom style;
                    // an index past the list is a miss.
                    int index = modifiedY * MAX_ITEMS_PER_ROW + modifiedX;

                    if (index >= _customPivotTables.Count)
                    {
                        return false;
                    }

                    tableHovered = activeSheet.Workbook.TableStyles[_customPivotTables[index]];
                    return true;
                }

               
                tableY += customHeight;
                point.Y -= customHeight;
            }
           
            if (tableHovered == null)
            {

                // Group heights without labels: light 5 rows (280 pixels), medium and dark 4 rows
                // (224) each.
                beginMediumY = 5 * TABLE_HEIGHT;

                var beginDarkY = beginMediumY + 4 * TABLE_HEIGHT;
                var beginFirstY = beginDarkY + 4 * TABLE_HEIGHT;

                int cy = GROUP_LABEL_HEIGHT;
                if (point.Y < cy)
                {
                    return false;
                }
                point.Y -= cy;
                tableY += GROUP_LABEL_HEIGHT;
				// Each label gap above the point is removed from point.Y and added to tableY, so
				// the row count below sees the bands packed without labels; a point inside a gap
				// is a miss.
				if (point.Y < beginMediumY)
				{
					isLight = true;
				}
				else if (point.Y >= beginMediumY && point.Y < beginMediumY + GROUP_LABEL_HEIGHT)
                {
                    return false;
                }
                else
                {
                    point.Y -= GROUP_LABEL_HEIGHT;
                    tableY += GROUP_LABEL_HEIGHT;

                    if (point.Y >= beginDarkY)
                    {
                        if (point.Y >= beginDarkY && point.Y < beginDarkY + GROUP_LABEL_HEIGHT)
                        {
                            return false;
                        }
                        point.Y -= GROUP_LABEL_HEIGHT;
                        tableY += GROUP_LABEL_HEIGHT;
                        if (point.Y >= beginFirstY)
                        {
                            if (point.Y >= beginFirstY && point.Y < beginFirstY + GROUP_LABEL_HEIGHT)
                            {
                                return false;
                            }
                            point.Y -= GROUP_LABEL_HEIGHT;
                            tableY += GROUP_LABEL_HEIGHT;
                        }
                    }
                }

                // Example with no custom group: y 91 becomes 66 after the light label, giving row
                // 1; with column 1 that is slot 8, tableY 81, and builtInIndex 7 after the
                // decrement.
                int modifiedY = (int)((point.Y / 56));

                tableY += modifiedY * TABLE_HEIGHT;

                int index = modifiedY * MAX_ITEMS_PER_ROW + modifiedX;

                // Slot 0 of the first light row is the no-style preview.
                if (index == 0)
                {
                    tableHovered = null;
                    return true;
                }

                // Removing the no-style slot makes light slots line up with _builtInPivotTables
                // positions.
                index--;

                // Slot numbers are counted across all groups, so a light point with a number this
                // large is an empty light slot and misses; for medium and dark the slot number is
                // reduced by 6 before it indexes _builtInPivotTables.
                if (index >= (int)BuiltInPivotStyles.PivotStyleMedium1 - (int)BuiltInPivotStyles.PivotStyleLight1)
                {
                    if (isLight)
                    {
                        return false;
                    }
                    index = index - 6;
                }

                // Slots past the last stored style are empty and miss.
                if (index >= _builtInPivotTables.Length)
                {
                    return false;
                }

                builtInIndex = index;
                tableHovered = activeSheet.Workbook.TableStyles[_builtInPivotTables[index]];
            }

            return true;
        }

        /// <summary>
        /// Raises PropertyChanged with a null name on every set; spread_MouseMove clears it and
        /// HitAtPoint sets it on a drawn hover.
        /// </summary>
        public bool IsTableMouseHover
        {
            get
            {
                return _isTableMouseHover;
            }
            set
            {
                _isTableMouseHover = value;
              

                NotifyChange();
            }
        }

		/// <summary>
		/// Adds one custom preview: clones the style into this control's workbook so it can be
		/// looked up there by name, creates the Custom label on the first call, adds a new band at
		/// the start of every row of 7, then draws the preview and stores its name.
		/// </summary>
		private void AddCustomPivotTable(ITableStyle tableStyle)
		{
			((TableStyle)tableStyle).Clone((GrapeCity.Spreadsheet.Workbook)spread.Workbook);

            if (_customPivotTables.Count == 0)
            {
                // A new row 0 pushes the layout down; the former zero-height row 0 becomes row 1
                // and is turned into the merged Custom label, and the new row 0 is given zero
                // height.
                _activeSheet.InsertRows(0, 1);
                _activeSheet.Rows[0].RowHeight = 0;
                _activeSheet.Rows[1].RowHeight = GROUP_LABEL_HEIGHT;
                _activeSheet.Cells[1, 0, 1, CELLHEIGHT].Merge();
                spread.Height += GROUP_LABEL_HEIGHT;
                _activeSheet.Cells[1, 0].Text = ResourceHelper.GetString("TableStylesViewer_Label_Custom");
                _activeSheet.Cells[1, 0].Font.Name = "Calibri";
            }

            int colHeight = MAX_ITEMS_PER_ROW;
			// Example: with 8 customs already shown, the next goes to column 1 * 7 + 2 = 9 and row
			// 1 * 10 + 3 = 13.
			var argColumn = _customPivotTables.Count % colHeight * colHeight + 2;
			var argRow = _customPivotTables.Count / colHeight * (TABLE_ROW_COUNT + 2) + 3;
            // The first style of each row of 7 inserts a 10-row band starting one row above its
            // table rows, which also pushes the built-in groups down.
            if (_customPivotTables.Count % colHeight == 0)
            {
				AddTableRowsColumn(true , argRow - 1 , true);
				spread.Height += 50;
			}

			_customPivotTables.Add(CreatePivotTable(new RangeReference(argRow , argColumn, argRow + TABLE_ROW_COUNT - 1, argColumn + TABLE_COULMN_COUNT - 1), tableStyle));
            NotifyChange();
        }

        /// <summary>
        /// Fills the range with tiny centred placeholder text, then, when a style is given, paints
        /// it element by element, and returns the style's name, or null when there is no style.
        /// </summary>
        private string CreatePivotTable(RangeReference range, ITableStyle tableStyle)
        {
            var resultRange = _activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2];


            // Font size 4 keeps the placeholder text small enough to fit the 12 by 6 pixel cells.
            _activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2].Text = "----";
            _activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2].Font.Size = 4;
            _activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2].Font.Name = "Calibri";
			_activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;
            _activeSheet.Cells[range.Row, range.Column, range.Row2, range.Column2].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;


            IWorksheet worksheet = _activeSheet;


            if (tableStyle != null)
            {
                TableStyle ts = (TableStyle)tableStyle;
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.WholeTable, range.Row, range.Column, range.Row2 , range.Column2);

                var r1 = range.Row;
                var r2 = range.Row2;
                var c1 = range.Column;
                var c2 = range.Column2;
                // Column stripes alternate first and second by their StripeSize until column c2;
                // each band is clipped with Math.Min. Example: sizes 2 and 2 over columns 2 to 6
                // paint first on 2 and 3, second on 4 and 5, first on 6.
                var c = c1 + ts[TableStyleElementType.FirstColumnStripe].StripeSize;
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstColumnStripe, r1, c1, r2, Math.Min(c2, c - 1));

                if (c <= c2)
                {
                    var temp = c + ts[TableStyleElementType.SecondColumnStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.SecondColumnStripe, r1, c, r2, Math.Min(c2, temp - 1));
                    c = temp;
                }

                if (c <= c2)
                {
                    var temp = c + ts[TableStyleElementType.FirstColumnStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstColumnStripe, r1, c, r2, Math.Min(c2, temp - 1));
                    c = temp;
                }

                if (c <= c2)
                {
                    var temp = c + ts[TableStyleElementType.SecondColumnStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.SecondColumnStripe, r1, c, r2, Math.Min(c2, temp - 1));
                    c = temp;
                }

                if (c <= c2)
                {
                    var temp = c + ts[TableStyleElementType.FirstColumnStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstColumnStripe, r1, c, r2, Math.Min(c2, temp - 1));
                }

                // Row stripes alternate the same way over up to eight bands, which covers all 8
                // rows when each stripe size is 1.
                var rb = r1 + ts[TableStyleElementType.FirstRowStripe].StripeSize;
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstRowStripe, r1, c1, Math.Min(r2, rb - 1), c2);

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.SecondRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.SecondRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                    rb = temp;
                }

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.FirstRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                    rb = temp;
                }

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.SecondRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.SecondRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                    rb = temp;
                }

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.FirstRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                    rb = temp;
                }

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.SecondRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.SecondRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                    rb = temp;
                }

                if (rb <= r2)
                {
                    var temp = rb + ts[TableStyleElementType.FirstRowStripe].StripeSize;
                    UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstRowStripe, rb, c1, Math.Min(r2, temp - 1), c2);
                }

                // Elements are applied in this order, so a later element's fill, font colour or
                // borders replace earlier ones on the cells it covers; the stripes above already
                // sit over WholeTable.
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.HeaderRow, range.Row, range.Column, range.Row, range.Column2);
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.FirstColumn, range.Row, range.Column, range.Row2, range.Column);
                // Subtotal1 is painted on the second and fifth table rows.
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.Subtotal1, range.Row + 1, range.Column, range.Row + 1, range.Column2);
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.Subtotal1, range.Row + 4, range.Column, range.Row + 4, range.Column2);
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.BlankRow, range.Row, range.Column, range.Row, range.Column);
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.LastColumn, range.Row, range.Column2, range.Row2, range.Column2);
                // In pivot styles TotalRow is the grand total row, as LastColumn is the grand total column.
                UpdateSettingPreview(worksheet, ts, TableStyleElementType.TotalRow, range.Row2, range.Column, range.Row2, range.Column2);
            }

            if ( tableStyle == null)
            {
                return null;
            }
            return tableStyle.Name;
        }

		/// <summary>
		/// Copies one element's formatting onto a cell range: its fill, its font colour unless
		/// empty or automatic, then its borders; parts the element leaves empty keep what earlier
		/// elements painted.
		/// </summary>
		private void UpdateSettingPreview(IWorksheet worksheet, TableStyle tableStyle, TableStyleElementType element, int r, int c, int r2, int c2)
		{
			var d = tableStyle[element].Formatting;

			if (!d.Fill.IsEmpty())
			{
				var fill = d.Fill;
				if (fill.HasGradientEffect)
				{
					// A gradient fill is rebuilt in the spread's workbook from the style's
					// gradient effect for this element before it is applied.
					fill = spread.Workbook.Styles.CreateGradientFill(tableStyle.GetGradientFillEffect(element));
				}
				worksheet.Cells[r, c, r2, c2].Interior.ApplyInterior(fill);
			    
			}

			if (!d.Font.Color.IsEmpty())
			{
                if (!d.Font.Color.IsAutoColor())
                {
					worksheet.Cells[r, c, r2, c2].Font.Color = d.Font.Color;
				}
			}

			UpdateBorderPreview(worksheet, d, r, c, r2, c2);
		}

		/// <summary>
		/// An Unspecified border leaves the cells untouched and None removes that edge; any other
		/// style is drawn as a thin line, coloured when the border has a colour that is neither
		/// empty nor automatic.
		/// </summary>
		private void UpdateBorderPreview(IWorksheet worksheet, BorderLine border, BordersIndex bordersIndex, int r, int c, int r2, int c2)
		{
			if (border.Style == BorderLineStyle.Unspecified)
			{
				return;
			}
			if (border.Style != BorderLineStyle.None)
			{
				if (!border.Color.IsEmpty())
				{
                    if (!border.Color.IsAutoColor())
                    {
						worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].Color = border.Color;
					}
				}

				worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].LineStyle = BorderLineStyle.Thin;
				return;
			}
			worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].LineStyle = BorderLineStyle.None;
		}

        /// <summary>
        /// Applies the four outer edges plus the inside horizontal and vertical lines of the
        /// element's border.
        /// </summary>
        private void UpdateBorderPreview(IWorksheet worksheet, DifferentialFormat differentialFormat, int r, int c, int r2, int c2)
		{
			var border = differentialFormat.Border;

			UpdateBorderPreview(worksheet, border.Top, BordersIndex.EdgeTop, r, c, r2, c2);
			UpdateBorderPreview(worksheet, border.Bottom, BordersIndex.EdgeBottom, r, c, r2, c2);
			UpdateBorderPreview(worksheet, border.Left, BordersIndex.EdgeLeft, r, c, r2, c2);
			UpdateBorderPreview(worksheet, border.Right, BordersIndex.EdgeRight, r, c, r2, c2);
			UpdateBorderPreview(worksheet, border.Horizontal, BordersIndex.InsideHorizontal, r, c, r2, c2);
			UpdateBorderPreview(worksheet, border.Vertical, BordersIndex.InsideVertical, r, c, r2, c2);
		}

        [Obfuscation(Exclude = true)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            spreadScroll.ScrollToTop();
            selectionRectangle.Focus();
        }

        [Obfuscation(Exclude = true)]
        private void newButton_Click(object sender, RoutedEventArgs e)
        {

            _hoveredTableStyle = null;
            ProcessingTableStyle = string.Empty;
            OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Duplicate, new EventArgs());
        }

        [Obfuscation(Exclude = true)]
        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            _hoveredTableStyle = null;
            ProcessingTableStyle = string.Empty;
            OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Apply, new EventArgs());
        }

        /// <summary>
        /// Keyboard handling in three cases: with the hover rectangle focused, Enter raises
        /// ApplyModify and arrows move on from the last hovered slot; on the buttons, Down or Up
        /// jumps into the grid; otherwise Enter or Escape raises None and arrows start from the
        /// selection outline.
        /// </summary>
        internal void ProcessKeyDown(object sender, KeyEventArgs e)
		{
			if (rectangle.IsFocused)
			{
				if (e.Key == Key.Enter)
				{
					OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.ApplyModify, new EventArgs());
                }

				// Storing the pointer position stops the mouse move that follows a key-driven
				// scroll from moving the hover.
				Point position = Mouse.GetPosition(spread);

				_lastMouseX = position.X;
				_lastMouseY = position.Y;
                e.Handled = true;
            }
			else if (clearButton.IsFocused || newButton.IsFocused)
			{
                if (e.Key == Key.Down)
                {
                    // Down leaves the buttons from Clear, or from New when Clear is disabled; it
                    // selects the first custom style, or the first built-in style if there is
                    // none.
                    if (clearButton.IsFocused || (!clearButton.IsEnabled && newButton.IsFocused))
                    {
                        e.Handled = true;
                        if (_customPivotTables.Count > 0)
                        {
                            SetSelection(activeSheet.Workbook.TableStyles[_customPivotTables[0]], false);
                        }
                        else
                        {
                            SetSelection(activeSheet.Workbook.TableStyles[_builtInPivotTables[0]], false);
                        }
                    }
                }

				// Up from New wraps to the last built-in style.
				if ( e.Key == Key.Up && newButton.IsFocused )
				{
					e.Handled = true;
                    SetSelection(activeSheet.Workbook.TableStyles[_builtInPivotTables[_builtInPivotTables.Length - 1]], false);
				}

                return;
			}
			else
			{
				if (e.Key == Key.Enter || e.Key == Key.Escape)
				{
					OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.None, new EventArgs());
				}

				// With nothing focused, navigation starts from the selection outline's corner.
				_lastX = (int)selectionRectangle.Margin.Left;
				_lastY = (int)selectionRectangle.Margin.Top;
				e.Handled = true;
			}

            // No slot has been hit yet, so there is no starting point for a move.
            if (_lastX == -1 || _lastY == -1)
            {
                return;
            }

            int cellWidth = 68;
            // 68 * 7 + 25 = 501, a point right of the last slot, used as the wrap target for Left.
            int maxX = cellWidth * 7 + GROUP_LABEL_HEIGHT;

            switch (e.Key)
            {
                case Key.Tab:
                    break;
                case Key.Up:
                    // Steps up one band at a time past misses such as label gaps; once _lastY
                    // falls below 56, the key is marked unhandled and passed to OnPreviewKeyDown.
                    while (!HitAtPoint(new Point(_lastX, _lastY - (TABLE_HEIGHT))))
                    {
                        _lastY -= TABLE_HEIGHT;

                        if (_lastY < (TABLE_HEIGHT))
                        {
                            e.Handled = false;
                            this.OnPreviewKeyDown(e);
                            return;
                        }
                    }
                    break;
                case Key.Left:
                    // Skips empty slots leftwards; below x 0 it wraps to 501, which misses, then
                    // 433, the seventh slot of the same row.
                    while (!HitAtPoint(new Point(_lastX - cellWidth, _lastY)))
                    {
                        _lastX -= cellWidth;

                        if (_lastX < 0)
                        {
                            _lastX = maxX;
                        }
                    }
                    break;
                case Key.Right:
                    // Skips empty slots rightwards; past 501 it wraps to 0, which misses, then 68,
                    // the first slot of the same row.
                    while (!HitAtPoint(new Point(_lastX + cellWidth, _lastY)))
                    {
                        _lastX += cellWidth;

                        if (_lastX > maxX)
                        {
                            _lastX = 0;
                        }
                    }
                    break;
                case Key.Down:
                    // Steps down past misses; once _lastY passes SpreadHeight the key is marked
                    // unhandled and passed to OnPreviewKeyDown.
                    while (!HitAtPoint(new Point(_lastX, _lastY + (TABLE_HEIGHT))))
                    {
                        _lastY += TABLE_HEIGHT;

                        if (_lastY > SpreadHeight)
                        {
                            e.Handled = false;
                            this.OnPreviewKeyDown(e);
                            return;
                        }
                    }
                    break;
                default:
                    // Other keys are left unhandled.
                    e.Handled = false;
                    return;
            }
        }

		public override void OnApplyTemplate()
		{
			// Handlers go on the parent: its mouse moves clear safeScroll, and its preview
			// key-downs drive the N and C shortcuts.
			Mouse.AddMouseMoveHandler(this.Parent , container_MouseMove);
			Keyboard.AddPreviewKeyDownHandler(this.Parent , OnPreviewParentKeyDown);
			base.OnApplyTemplate();
		}

		[Obfuscation(Exclude = true)]
		private void container_MouseMove(object sender, MouseEventArgs e)
		{
			safeScroll = false;
		}

		[Obfuscation(Exclude = true)]
		private void OnPreviewParentKeyDown(object sender, KeyEventArgs e)
		{
			// N runs New and C runs Clear; every key, these included, is then passed to
			// OnPreviewKeyDown.
			if (e.Key == Key.N)
			{
				e.Handled = true;
				this.newButton_Click(null, null);
			}
			else if (e.Key == Key.C)
			{
				e.Handled = true;
				this.clearButton_Click(null, null);
			}

            this.OnPreviewKeyDown(e);
		}

		private bool _isTableMouseHover = false;

		/// <summary>
		/// Name of the style under the hover rectangle; null over the no-style slot and after
		/// either button is used.
		/// </summary>
		private string _hoveredTableStyle;

        [Obfuscation(Exclude = true)]
        private void Rectangle_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        [Obfuscation(Exclude = true)]
        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessingTableStyle = _hoveredTableStyle;
            OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.ApplyModify, new EventArgs());
        }
    }
}
