/*
 * Shows the workbook's named cell styles as a clickable gallery drawn inside a borderless
 * spreadsheet. GenerateCollection copies the styles from a source BelnoRex and groups them, custom
 * styles first and then built-in categories. Each group is laid out as a title row, rows of up to
 * six preview cells between thin spacer rows, and a separator row. While building, it records each
 * preview cell's row and column in CellPositionMap, the row order in _rowMaps, and the sum of row
 * heights in SpreadHeight, which sizes the spread. Mouse movement moves a hover rectangle onto a
 * preview cell and arrow keys move a selection rectangle through the same map; both are WPF shapes
 * placed over the grid by margin. Clicks, Enter, context-menu items and the new-style button store
 * the target style in ProcessingStyleName and raise OnExecuteHoveredItem with the requested
 * NamedStyleModifyAction as the sender.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using ReportDesign.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Color = GrapeCity.Spreadsheet.Color;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ReportDesign.Controls
{
    using BorderLine = GrapeCity.Spreadsheet.BorderLine;
    using BorderLineStyle = GrapeCity.Spreadsheet.BorderLineStyle;
    /// <summary>
    /// NamedStyleViewControl.xaml の相互作用ロジック
    /// </summary>
    internal partial class NamedStyleViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with a null property name each time IsStyleCellMouseOver is set, so bindings
        /// re-read every property of the control.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Carries the requested action in the sender argument, not the control: listeners cast
        /// sender to NamedStyleModifyAction and read ProcessingStyleName for the target style.
        /// Escape sends -1 as the action.
        /// </summary>
        public event EventHandler<EventArgs>? OnExecuteHoveredItem;
        /// <summary>
        /// Set once the gallery has been built; after that, GenerateCollection without a modified
        /// name rebuilds only when isSynced is true.
        /// </summary>
        internal bool isGenarated = false;
        /// <summary>
        /// Backing field for IsStyleCellMouseOver; true only while the pointer was last found over
        /// a preview cell, and it gates the left-click apply.
        /// </summary>
        private bool _isStyleCellMouseOver = false;
        /// <summary>
        /// Colour given to the bottom edge of each group separator row.
        /// </summary>
        private Color GROUP_SEPARATOR_BORER_COLOR = Color.FromArgb(0xE1, 0xDF, 0xDD);
        /// <summary>
        /// Stroke colour that makes the hover or selection rectangle visible; otherwise their
        /// strokes are set transparent.
        /// </summary>
        private System.Windows.Media.Color HOVER_COLOR = System.Windows.Media.Color.FromArgb(0xFF, 0xC5, 0xC5, 0xC5);

        /// <summary>
        /// Follows the mouse; it is hit-testable, so it receives right clicks and owns the style
        /// context menu.
        /// </summary>
        private Rectangle? hoverRect;
        /// <summary>
        /// Marks the keyboard or programmatic selection; it is never hit-tested, so the mouse still
        /// reaches the cells beneath it.
        /// </summary>
        private Rectangle? selRect;
        /// <summary>
        /// Row index to (column index to style name) for every preview cell, filled by
        /// CreateNamedStyleCell and read by hit testing and keyboard moves.
        /// </summary>
        private Dictionary<int, Dictionary<int, string>> _cellPositionMap = new Dictionary<int, Dictionary<int, string>>();
        /// <summary>
        /// Style under the pointer or the current selection; copied to ProcessingStyleName before
        /// an action is raised.
        /// </summary>
        private string? hoverStyleName;

        /// <summary>
        /// Pixel heights of generated rows. SpreadHeight sums every row inserted, e.g. a group of
        /// four styles adds 25 + 8 + 22 + 8 + 10 = 73.
        /// </summary>
        private const int GROUP_ROW_HEIGHT = 25;
        private const int GROUP_SEPARATOR_ROW_HEIGHT = 10;
        private const int CELL_HEIGHT = 22;
        /// <summary>
        /// Width of each style column; the even columns between them are TEMP_COL_WIDTH gaps.
        /// </summary>
        private const int CELL_WIDTH = 100;
        private const int TEMP_ROW_HEIGHT = 8;
        private const int TEMP_COL_WIDTH = 8;
        /// <summary>
        /// Preview cells per row; item i goes in column (i % 6) * 2 + 1, so i = 0 lands in column
        /// 1, i = 5 in column 11 and i = 6 in column 1 of the next row.
        /// </summary>
        private const int ITEMS_PER_ROW = 6;
        /// <summary>
        /// A rectangle is offset left and up by RECT_BORDER_WIDTH + OUT_BORDER_WIDTH = 4 pixels
        /// from its cell's corner.
        /// </summary>
        private const int RECT_BORDER_WIDTH = 3;
        private const int OUT_BORDER_WIDTH = 1;
        /// <summary>
        /// Spreadsheet columns that hold preview cells, the odd indexes 1 to 11; hit tests ignore
        /// every other column.
        /// </summary>
        private const int COL1 = 1;
        private const int COL2 = 3;
        private const int COL3 = 5;
        private const int COL4 = 7;
        private const int COL5 = 9;
        private const int COL6 = 11;
        private const int MAX_CELL_FONT_SIZE = 15;

        private const char ROWCOL_MAPKEY_SEP = '_';
        private const string ROWCOL_MAPKEY_FORMAT = "{0}_{1}";

        /// <summary>
        /// Name of the style an action applies to; OnExecuteHoveredItem handlers read it during the
        /// event, and some callers clear it right after raising.
        /// </summary>
        internal string? ProcessingStyleName { get; set; }
        /// <summary>
        /// Running total of inserted row heights during GenerateCollection, applied as the spread's
        /// height at the end.
        /// </summary>
        private int _spreadHeight;
        /// <summary>
        /// True between the hover rectangle's context menu opening and closing; while true, mouse
        /// moves reposition the hover rectangle without recolouring it.
        /// </summary>
        private bool isContextMenuOpen = false;
        /// <summary>
        /// Style reached by SetSelection or arrow keys; ProcessKeyDown starts each move from it.
        /// </summary>
        private string? _selStyleName;
        /// <summary>
        /// Sheet rows holding preview cells, in creation order, which is top to bottom; Up and Down
        /// step through this list by index.
        /// </summary>
        private readonly List<int> _rowMaps = new List<int>();

        private int SpreadHeight
        {
            get { return _spreadHeight; }
            set { _spreadHeight = value; }
        }

        /// <summary>
        /// The only sheet used; ResetSpread and all builders work on it.
        /// </summary>
        private IWorksheet activeSheet => spread.Workbook.ActiveSheet;
        /// <summary>
        /// Builds the spread view and the two overlay rectangles. hoverRect is added to the grid
        /// before selRect, so the selection rectangle is drawn above it.
        /// </summary>
        public NamedStyleViewControl()
        {
            InitializeComponent();
            AttachEvents();
            ResetSpread();

            hoverRect = new Rectangle();
            hoverRect.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            hoverRect.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // The menu's items route through NamedStyleMenuItem_Click;
            // Rectangle_ContextMenuOpening adjusts the menu each time it opens.
            hoverRect.ContextMenu = HomeRibbonTabItem.GetNamedStyleMenu(NamedStyleMenuItem_Click, NameStyleMenuType.Default);
            hoverRect.ContextMenuOpening += Rectangle_ContextMenuOpening;
            // A right click moves the hover to the cell under the pointer, so the hovered name
            // matches the cell that was clicked.
            hoverRect.MouseRightButtonUp += HoverRect_MouseRightButtonUp;
            hoverRect.ContextMenuClosing += Rectangle_ContextMenuClosing;

            grid.Children.Add(hoverRect);

            selRect = new Rectangle();
            selRect.IsHitTestVisible = false;
            grid.Children.Add(selRect);
        }

        /// <summary>
        /// Clears the spread and hides headers, gridlines, outline, sheet tabs and both scroll bars
        /// so the sheet looks like a flat panel; vertical scrolling goes through the surrounding
        /// scrollViewer instead.
        /// </summary>
        private void ResetSpread(GrapeCity.Core.Theme? theme = null)
        {
            spread.Reset();
            spread.ViewMode = ViewMode.Normal;
            spread.Cursor = Cursors.Arrow;
            activeSheet.RowHeader.Visible = activeSheet.ColumnHeader.Visible = false;
            spread.Workbook.ActiveSheet.View.DisplayGridlines = false;
            spread.Workbook.ActiveSheet.View.DisplayOutline = false;
            spread.ShowSheetTabs = false;
            spread.ShowVerticalScroll = false;
            spread.ShowHorizontalScroll = false;
        }

        /// <summary>
        /// Handles gallery keys. It first locates _selStyleName; with nothing selected no value
        /// matches, FirstOrDefault gives key 0 (the first title row, never a map key), so currRow
        /// stays null and currCol 0.
        /// </summary>
        internal void ProcessKeyDown(object? sender, KeyEventArgs e)
        {
            int currCol = 0;
            Dictionary<int, string>? currRow = null;
            var foundRow = CellPositionMap.FirstOrDefault(item => item.Value.FirstOrDefault(subItem => subItem.Value == _selStyleName).Value != null);
            int currRowKey = foundRow.Key;

            if (CellPositionMap.ContainsKey(currRowKey))
            {
                currRow = CellPositionMap[currRowKey];
                var item = currRow.FirstOrDefault(item => item.Value == _selStyleName);
                currCol = item.Key;
            }

            // Every key is marked handled, including keys that no case below matches.
            e.Handled = true;

            switch (e.Key)
            {
                // enter
                case Key.Enter:
                    // Enter on the new-style button behaves like N and starts a new style;
                    // anywhere else it applies the hovered style.
                    if (e.OriginalSource != null && e.OriginalSource as Button != null && (e.OriginalSource as Button)!.Name.Equals(btnNewStyleInfo.Name))
                    {
                        goto case Key.N;
                    }

                    ProcessingStyleName = hoverStyleName;
                    OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Apply, new EventArgs());
                    break;
                // ESC
                case Key.Escape:
                    // ProcessingStyleName is left unchanged here.
                    OnExecuteHoveredItem?.Invoke((NamedStyleModifyAction)(-1), new EventArgs());
                    e.Handled = true;
                    break;
                // 左
                case Key.Left:
                    // Left and Right stay within the row and wrap, stepping two columns: Left from
                    // column 1 goes to the row's last entry and Right from the last entry goes to
                    // the first, e.g. in a row of cells 1, 3, 5, Right from 5 reaches 1.
                    if (btnNewStyleInfo.IsFocused || currRow == null)
                    {
                        break;
                    }

                    var leftRow = currRow[currCol - 2 < 1 ? currRow.LastOrDefault().Key : currCol - 2];
                    SetSelection(leftRow);
                    break;
                // 上
                case Key.Up:
                    // Up from the first row (index 0) or with no selection (IndexOf gives -1)
                    // moves focus to the new-style button and clears the selection. Pressing Up
                    // again while the button has focus wraps to the last row, because prevIdx
                    // becomes _rowMaps.Count.
                    int prevIdx = _rowMaps.IndexOf(currRowKey);
                    if (prevIdx <= 0)
                    {
                        prevIdx = _rowMaps.Count;

                        if (Keyboard.FocusedElement != btnNewStyleInfo)
                        {
                            btnNewStyleInfo.Focus();
                            _selStyleName = hoverStyleName = null;
                            selRect.Stroke = new SolidColorBrush(Colors.Transparent);
                            break;
                        }
                    }

                    if (btnNewStyleInfo.IsFocused)
                    {
                        spread.Focus();
                    }

                    // An index into _rowMaps, not a sheet row.
                    int prevRowKey = prevIdx - 1;

                    var prevRow = this.CellPositionMap[this._rowMaps[prevRowKey]];

                    // Scroll to the top when the selected row is the top row.
                    if (prevRowKey == 0 && this.scrollViewer.VerticalOffset > 0)
                    {
                        this.scrollViewer.ScrollToTop();
                    }

                    // Keeps the same column when the target row has it; a shorter row falls back
                    // to its first entry.
                    var topRow = prevRow.ContainsKey(currCol) ? prevRow[currCol] : prevRow.FirstOrDefault().Value;
                    SetSelection(topRow);
                    break;
                // 右
                case Key.Right:
                    if (btnNewStyleInfo.IsFocused || currRow == null)
                    {
                        break;
                    }

                    var rightRow = currRow[currCol + 2 > currRow.LastOrDefault().Key ? currRow.FirstOrDefault().Key : currCol + 2];
                    SetSelection(rightRow);
                    break;
                // 下
                case Key.Down:
                    // Down from the last row moves focus to the new-style button and clears the
                    // selection; with no rows at all, Count - 1 is -1 and Down only focuses the
                    // button. With no selection IndexOf returns -1, so Down from the button
                    // reaches index 0, the first row.
                    int nextRowIdx = _rowMaps.IndexOf(currRowKey);
                    if (nextRowIdx >= _rowMaps.Count - 1)
                    {
                        btnNewStyleInfo.Focus();
                        _selStyleName = hoverStyleName = null;
                        selRect.Stroke = new SolidColorBrush(Colors.Transparent);
                        break;
                    }

                    if (btnNewStyleInfo.IsFocused)
                    {
                        spread.Focus();
                    }

                    var nextRow = this.CellPositionMap[this._rowMaps[nextRowIdx + 1]];
                    var bottomRow = nextRow.ContainsKey(currCol) ? nextRow[currCol] : nextRow.FirstOrDefault().Value;

                    SetSelection(bottomRow);
                    break;
                // N
                case Key.N:
                    // Listeners see Duplicate with a null ProcessingStyleName here, while the
                    // button's click handler sets it to an empty string.
                    hoverStyleName = null;
                    ProcessingStyleName = null;
                    OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Duplicate, new EventArgs());
                    break;
            }
        }

        /// <summary>
        /// A null property name tells WPF bindings that all properties of the control may have
        /// changed.
        /// </summary>
        public void NotifyChange()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Selects a style by name and moves selRect onto its cell; null or empty names return at
        /// once. With isDispatcherInvoke the cell position is read in a callback at ContextIdle
        /// priority, which runs after pending layout and render work.
        /// </summary>
        public void SetSelection(string styleName, bool isDispatcherInvoke = false)
        {
            if (string.IsNullOrEmpty(styleName))
            {
                return;
            }

            int row = 0;
            int col = 0;

            var item = CellPositionMap.FirstOrDefault(item => item.Value.FirstOrDefault(subItem => subItem.Value == styleName).Value != null);

            // For a name no cell shows, FirstOrDefault returns key 0, the first title row, which
            // is never in the map, so TryGetValue fails and the method returns.
            if ((row = item.Key) == -1 || !CellPositionMap.TryGetValue(row, out var col_styleMap))
            {
                return;
            }

            var subItem = col_styleMap.FirstOrDefault(item => item.Value == styleName);
            col = subItem.Key;
            // Both names are set, so Enter applies the selected style and arrow keys continue from
            // it.
            _selStyleName = hoverStyleName = styleName;

            if (isDispatcherInvoke)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    spread.GetCellAbsolutePosition(row, col, out double anchorX, out double anchorY);

                    UpdateSelectedRectangle(ref selRect, (int)anchorX, (int)anchorY, isInvalidate: true);
                }), DispatcherPriority.ContextIdle);
            }
            else
            {
                spread.GetCellAbsolutePosition(row, col, out double anchorX, out double anchorY);

                UpdateSelectedRectangle(ref selRect, (int)anchorX, (int)anchorY, isInvalidate: true);
            }
        }

        /// <summary>
        /// Lets later mouse moves give the hover rectangle a visible stroke again.
        /// </summary>
        private void Rectangle_ContextMenuClosing(object? sender, ContextMenuEventArgs e)
        {
            isContextMenuOpen = false;
        }

        /// <summary>
        /// The fifth menu item is disabled when the hovered style is the workbook's Normal style.
        /// The hovered name is copied to ProcessingStyleName here, so later pointer moves do not
        /// change the menu's target.
        /// </summary>
        private void Rectangle_ContextMenuOpening(object? sender, ContextMenuEventArgs e)
        {
            ((hoverRect!.ContextMenu)!.Items[4] as MenuItem)!.IsEnabled = (hoverStyleName != spread.Workbook.Styles[BuiltInStyle.Normal].Name);
            isContextMenuOpen = true;
            this.ProcessingStyleName = hoverStyleName;
        }

        /// <summary>
        /// Each menu item's CommandParameter holds its NamedStyleModifyAction. ProcessingStyleName
        /// is emptied only after the event returns, so handlers must read it while handling the
        /// event.
        /// </summary>
        private void NamedStyleMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            var modifyAction = (NamedStyleModifyAction)(sender as MenuItem)!.CommandParameter;
            this.OnExecuteHoveredItem?.Invoke(modifyAction, new EventArgs());
            this.ProcessingStyleName = string.Empty;
        }

        /// <summary>
        /// Fires on any left release in the control; only a release over a preview cell applies the
        /// hovered style.
        /// </summary>
        private void NamedStyleViewControl_MouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
        {
            if (!IsStyleCellMouseOver)
            {
                return;
            }

            this.ProcessingStyleName = hoverStyleName;
            this.OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Apply, new EventArgs());
        }

        private Dictionary<int, Dictionary<int, string>> CellPositionMap
        {
            get { return _cellPositionMap; }
            set { _cellPositionMap = value; }
        }

        /// <summary>
        /// Wires the mouse handlers; key input arrives through ProcessKeyDown and the parent
        /// preview hook added in OnApplyTemplate.
        /// </summary>
        private void AttachEvents()
        {
            this.MouseLeftButtonUp += NamedStyleViewControl_MouseLeftButtonUp;
            this.spread.MouseMove += Spread_MouseMove;
            this.spread.PreviewMouseWheel += Spread_PreviewMouseWheel;
        }

        /// <summary>
        /// Builds or refreshes the gallery from sourceSpread. With modifiedStyleName it syncs that
        /// one style and restyles its existing cell in place; otherwise it rebuilds the whole
        /// layout, and skips all work when the gallery already exists and isSynced is false.
        /// </summary>
        public void GenerateCollection(BelnoRex sourceSpread, bool isSynced = false, string modifiedStyleName = "")
        {
            lblNewCellStyle.Content = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_Styles_NamedStyleInfo_New", false);

            if (!string.IsNullOrEmpty(modifiedStyleName))
            {
                // Finds the cell showing the changed style so only it is redrawn; rows, map and
                // height stay as they are.
                var item = CellPositionMap.FirstOrDefault(item => item.Value.FirstOrDefault(subItem => subItem.Value == modifiedStyleName).Value != null);
                if (item.Key == -1) return;
                var col = CellPositionMap[item.Key].FirstOrDefault(item => item.Value == modifiedStyleName).Key;

                this.SyncStyles(sourceSpread, this.spread, styleName: modifiedStyleName);
                ApplyNamedStyleCell(item.Key, col, modifiedStyleName);
            }
            else
            {
                if (isGenarated)
                {
                    if (!isSynced)
                    {
                        return;
                    }

                    // A rebuild clears the spread first so old rows and styles do not remain.
                    ResetSpread();
                }

                spread.Workbook.ApplyTheme(sourceSpread.Workbook.Theme);
                // Dropping the cache makes GetBuiltStyles rescan this spread's built-in styles,
                // which the theme and sync may have changed.
                this._builtStyles = null;
                this.isGenarated = true;

                if (isSynced)
                {
                    // Runs before the merge below, so destination styles missing from the source
                    // are deleted first.
                    this.SyncStyles(sourceSpread, this.spread);
                }

                // Merge cell styles of sourceBook into thisBook.
                spread.Workbook.Styles.Merge(sourceSpread.Workbook, YesNoCancel.Yes);

                // Rows are rebuilt from zero. The 13 columns give six 100-pixel style columns (odd
                // indexes 1 to 11) separated by 8-pixel gaps at even indexes 0 to 10; column 12
                // keeps its default width.
                activeSheet.RowCount = 0;
                activeSheet.ColumnCount = 13;
                activeSheet.Columns[COL1].ColumnWidth = activeSheet.Columns[COL2].ColumnWidth = activeSheet.Columns[COL3].ColumnWidth = activeSheet.Columns[COL4].ColumnWidth = activeSheet.Columns[COL5].ColumnWidth = activeSheet.Columns[COL6].ColumnWidth = CELL_WIDTH;
                activeSheet.Columns[0].ColumnWidth = activeSheet.Columns[2].ColumnWidth = activeSheet.Columns[4].ColumnWidth = activeSheet.Columns[6].ColumnWidth = activeSheet.Columns[8].ColumnWidth = activeSheet.Columns[10].ColumnWidth = TEMP_COL_WIDTH;

                // Map, row list and height total are reset together, since CreateNamedStyleGroup
                // appends to all three.
                var styles = GetAllStyles(this.spread);
                CellPositionMap.Clear();
                this._rowMaps.Clear();
                SpreadHeight = 0;
                foreach (var style in styles)
                {
                    CreateNamedStyleGroup(style.Item1, style.Item2, style.Item3);
                }

                // Compares the old control height with the new total before it is applied.
                bool isChanged = spread.Height != this.SpreadHeight;
                spread.Height = this.SpreadHeight;

                // Applies height only if SpreadHeight is changed.
                if (!isSynced || !isChanged)
                {
                    return;
                }

                this.grid.Height = this.SpreadHeight + spread.Margin.Top;
            }
        }

        /// <summary>
        /// Mirrors sourceSpread's styles into spread. With a name, only that style is synced;
        /// otherwise every source style is synced, then every destination style whose name the
        /// source lacks is deleted.
        /// </summary>
        private void SyncStyles(BelnoRex sourceSpread, BelnoRex spread, string styleName = "")
        {
            if (!string.IsNullOrEmpty(styleName))
            {
                this.SyncStyle(sourceSpread, spread, styleName);
                return;
            }

            // Sync styles
            for (int i = 0; i < sourceSpread.Workbook.Styles.Count; i++)
            {
                this.SyncStyle(sourceSpread, spread, sourceSpread.Workbook.Styles[i].Name);
            }

            // Delete unnecessary in destination 
            List<IStyle?> toBeDeleteStyles = new List<IStyle?>();
            for (int i = 0; i < spread.Workbook.Styles.Count; i++)
            {
                var destinationStyle = spread.Workbook.Styles[i];
                if (destinationStyle != null && sourceSpread.Workbook.Styles[destinationStyle.Name] == null)
                {
                    toBeDeleteStyles.Add(destinationStyle);
                }
            }

            for (int i = 0; i < toBeDeleteStyles.Count; i++)
            {
                toBeDeleteStyles[i]?.Delete();
            }
        }

        /// <summary>
        /// Copies one style by name. A missing source style does nothing; a missing destination
        /// style is first added empty, then receives the source format and Include flags.
        /// </summary>
        private void SyncStyle(BelnoRex sourceSpread, BelnoRex spread, string styleName = "")
        {
            var sourceStyle = sourceSpread.Workbook.Styles[styleName];
            if (sourceStyle == null) return;

            var name = sourceStyle.Name;

            if (spread.Workbook.Styles[name] == null)
            {
                spread.Workbook.Styles.Add(name, null);
            }

            // The format is copied only when the source workbook has an active sheet; otherwise
            // only the Include flags below are copied.
            if (sourceSpread.Workbook.ActiveSheet != null)
            {
                var styleFormat = ((Styles)sourceSpread.Workbook.Styles).GetStyleFormat(sourceStyle);
                // Gradient fills are rebuilt through the destination workbook's styles from the
                // source gradient, rather than passing the source fill object across.
                if (styleFormat.Fill.HasGradientEffect)
                {
                    var gradient = ((Workbook)sourceSpread.Workbook).Styles.GetGradientEffect(styleFormat.Fill);
                    styleFormat.Fill = ((Workbook)spread.Workbook).Styles.CreateGradientFill(gradient);
                }

                // Delete built-in styles in advance because an exception occurs if built-in styles are modified.
                if (!sourceStyle.BuiltIn)
                {
                    var targetStyle = spread.Workbook.Styles[name];
                    if (targetStyle != null && targetStyle.BuiltIn)
                    {
                        targetStyle.Delete();
                    }
                }

                ((Styles)spread.Workbook.Styles).Modify(name, styleFormat, false);
            }

            // Looked up again after the possible delete and Modify above; if the style is still
            // absent, the flags are not copied.
            var targetNewStyle = spread.Workbook.Styles[name];
            if (targetNewStyle == null)
            {
                return;
            }

            // The Include flags decide which parts of the format the style applies to cells, and
            // they are copied separately from the format itself.
            targetNewStyle.IncludeNumber = sourceStyle.IncludeNumber;
            targetNewStyle.IncludeAlignment = sourceStyle.IncludeAlignment;
            targetNewStyle.IncludeFont = sourceStyle.IncludeFont;
            targetNewStyle.IncludeBorder = sourceStyle.IncludeBorder;
            targetNewStyle.IncludePatterns = sourceStyle.IncludePatterns;
            targetNewStyle.IncludeProtection = sourceStyle.IncludeProtection;
        }

        /// <summary>
        /// Appends one category at the sheet's bottom. For 8 styles from row 0: title row 0, spacer
        /// 1, styles 2, spacer 3, styles 4, spacer 5, separator 6; cells go to row 2 columns 1 to
        /// 11 and row 4 columns 1 and 3.
        /// </summary>
        private void CreateNamedStyleGroup(string category, List<BuiltInStyle> builtInStyles, List<string> customNames)
        {
            // Empty groups add no rows. For the custom group, builtInStyles holds Normal
            // placeholders and customNames holds the real names.
            if (builtInStyles.Count == 0) return;

            int row = activeSheet.RowCount;
            bool existsCustomNames = customNames.Count > 0;
            

            // Group title
            CreateGroupTitleRow(ref row, category);

            // Starts at the first row after the title; adding 2 per batch and subtracting 1 below
            // lands on each style row, past its spacer.
            int namedRow = row;

            // Add temporary rows
            for (int i = 0; i < builtInStyles.Count; i++)
            {
                if (i % ITEMS_PER_ROW == 0)
                {
                    // Named style
                    CreateTempRow(ref row);

                    activeSheet.InsertRows(row++, 1);
                    activeSheet.Rows[row - 1].RowHeight = CELL_HEIGHT;
                    SpreadHeight += CELL_HEIGHT;
                }

                if (i == builtInStyles.Count - 1)
                {
                    CreateTempRow(ref row);
                }
            }

            // Create Named Style Cells
            for (int i = 0; i < builtInStyles.Count; i++)
            {
                // Increase index to move row every required items
                if (i % ITEMS_PER_ROW == 0)
                {
                    namedRow += 2;
                }

                // Position of named style cell
                int col = (i % ITEMS_PER_ROW) * 2 + 1;

                // Custom names take precedence; built-in groups pass an empty list, so the name
                // comes from the workbook's style for that built-in entry.
                var styleName = !existsCustomNames || customNames[i] == null ? spread.Workbook.Styles[builtInStyles[i]].Name : customNames[i];
                CreateNamedStyleCell(namedRow - 1, col, styleName!);
            }

            // Group separator
            CreateGroupSeparatorRow(ref row);
        }

        /// <summary>
        /// Inserts a 25-pixel row, writes the category in column 0 in bold Calibri without fill,
        /// and merges the row across all columns.
        /// </summary>
        private void CreateGroupTitleRow(ref int row, string name)
        {
            activeSheet.InsertRows(row++, 1);
            IRange lineRange = activeSheet.Cells[row - 1, 0, row - 1, activeSheet.ColumnCount - 1];
            ApplyCellDefaultSettings(lineRange);
            lineRange.RowHeight = GROUP_ROW_HEIGHT;
            SpreadHeight += GROUP_ROW_HEIGHT;

            IRange titleCell = activeSheet.Cells[row - 1, 0];
            ApplyCellDefaultSettings(titleCell);
            titleCell.Text = name;
            titleCell.Font.Name = "Calibri";
            IRange range = activeSheet.Cells[row - 1, 0, row - 1, activeSheet.ColumnCount - 1];
            range.Interior.ApplyInterior(Fill.NoFill);
            ClearUnnecessaryStyle(range);
            range.Merge(false, true, false);
        }

        /// <summary>
        /// Inserts a 10-pixel merged row with borders, fill and font cleared, sets its top and
        /// bottom edges to no line, and gives the bottom edge GROUP_SEPARATOR_BORER_COLOR.
        /// </summary>
        private void CreateGroupSeparatorRow(ref int row)
        {
            // 区切りのための空行
            activeSheet.InsertRows(row++, 1);
            IRange groupSeparatorLineRange = activeSheet.Cells[row - 1, 0, row - 1, activeSheet.ColumnCount - 1];
            ClearCellStyle(groupSeparatorLineRange);
            groupSeparatorLineRange.Merge(false, true, false);
            groupSeparatorLineRange.RowHeight = GROUP_SEPARATOR_ROW_HEIGHT;
            SpreadHeight += GROUP_SEPARATOR_ROW_HEIGHT;
            groupSeparatorLineRange.Borders[BordersIndex.EdgeTop].LineStyle = BorderLineStyle.None;
            groupSeparatorLineRange.Borders[BordersIndex.EdgeBottom].LineStyle = BorderLineStyle.None;
            groupSeparatorLineRange.Borders[BordersIndex.EdgeBottom].Color = GROUP_SEPARATOR_BORER_COLOR;
        }

        /// <summary>
        /// Inserts an 8-pixel spacer row, cleared of borders, fill and font, and counts it into
        /// SpreadHeight.
        /// </summary>
        private void CreateTempRow(ref int row)
        {
            activeSheet.InsertRows(row++, 1);
            ClearCellStyle(activeSheet.Rows[row - 1]);
            activeSheet.Rows[row - 1].RowHeight = TEMP_ROW_HEIGHT;
            SpreadHeight += TEMP_ROW_HEIGHT;
            ApplyCellDefaultSettings(activeSheet.Rows[row - 1], true);
        }

        /// <summary>
        /// Records the cell in _rowMaps and CellPositionMap, then draws the preview. A second cell
        /// at the same row and column throws, since Dictionary.Add rejects duplicate keys. Defaults
        /// go on before the named style so the style overrides them, and ClearUnnecessaryStyle runs
        /// last to undo what it lists.
        /// </summary>
        private void CreateNamedStyleCell(int row, int col, string styleName)
        {
            IRange cell = activeSheet.Cells[row, col];
            cell.ColumnWidth = CELL_WIDTH;

            // Row key is first encountered.
            if (!_rowMaps.Contains(row))
            {
                _rowMaps.Add(row);
            }

            var colStyleMap = CellPositionMap.ContainsKey(row) ? CellPositionMap[row] : null;

            // First in the row
            if (colStyleMap == null)
            {
                colStyleMap = new Dictionary<int, string>();
                CellPositionMap.Add(row, colStyleMap);
            }

            colStyleMap.Add(col, styleName);

            cell.Text = styleName;
            ApplyCellDefaultSettings(cell, false);
            cell.ApplyStyle(styleName);
            ClearUnnecessaryStyle(cell);
        }

        /// <summary>
        /// Restyles an existing preview cell after a single-style sync, leaving the map and cell
        /// text untouched.
        /// </summary>
        private void ApplyNamedStyleCell(int row, int col, string styleName)
        {
            IRange cell = activeSheet.Cells[row, col];
            ApplyCellDefaultSettings(cell);
            cell.ApplyStyle(styleName);
            ClearUnnecessaryStyle(cell);
        }

        /// <summary>
        /// Resets a range to an 11-point, left-aligned, vertically centred, unwrapped, borderless
        /// font in the window text colour, with no italic, underline or strikethrough; isBold is
        /// true for titles and spacers and false for preview cells.
        /// </summary>
        private void ApplyCellDefaultSettings(IRange range, bool isBold = true)
        {
            range.Font.ApplyFont(Font.Empty);
            range.Font.Size = 11;
            range.WrapText = false;
            range.HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Left;
            range.VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
            range.Borders.ApplyBorder(GrapeCity.Spreadsheet.Border.NoBorder);
            range.Borders[BordersIndex.EdgeTop].LineStyle = BorderLineStyle.None;
            range.Borders[BordersIndex.EdgeBottom].LineStyle = BorderLineStyle.None;
            range.Orientation = 0;
            range.Font.Bold = isBold;
            range.Font.Strikethrough = false;
            range.Font.Italic = false;
            range.ShrinkToFit = false;
            range.Font.Underline = UnderlineStyle.None;
            range.Font.Color = Color.FromKnownColor(GrapeCity.Core.KnownColor.WindowText, 0);
        }

        /// <summary>
        /// Caps the font at 15 points and removes indent, rotation, super/subscript and diagonal
        /// borders, whatever the named style set; e.g. an 18-point style previews at 15.
        /// </summary>
        private void ClearUnnecessaryStyle(IRange range)
        {
            if (range.Font.Size > 15)
            {
                range.Font.Size = 15;
            }
            range.IndentLevel = 0;
            range.Orientation = 0;
            range.Font.Superscript = false;
            range.Font.Subscript = false;
            range.Borders[BordersIndex.DiagonalDown].LineStyle = BorderLineStyle.None;
            range.Borders[BordersIndex.DiagonalUp].LineStyle = BorderLineStyle.None;
        }

        /// <summary>
        /// Removes borders, fill and font formatting from a row or range.
        /// </summary>
        private void ClearCellStyle(IRange range)
        {
            range.Borders.ApplyBorder(GrapeCity.Spreadsheet.Border.NoBorder); ;
            range.Interior.ApplyInterior(Fill.NoFill);
            range.Font.ApplyFont(Font.Empty);
        }

        /// <summary>
        /// Returns groups as (category, built-in entries, names). Custom styles are searched from
        /// index BuiltInVisibleCount onward, each adding a Normal placeholder plus its own name.
        /// The custom group, when present, comes first, followed by the cached built-in groups.
        /// </summary>
        public List<Tuple<string, List<BuiltInStyle>, List<string>>> GetAllStyles(BelnoRex spread)
        {
            var styles = spread.Workbook.Styles;
            int count = styles.Count;
            var styleGroups = new List<Tuple<string, List<BuiltInStyle>, List<string>>>();
            var customStyles = new List<BuiltInStyle>();
            var customNames = new List<string>();
            string? cat = null;

            // Custom named styles must be processed first, and they must be positioned before the built-in styles.
            for (int i = ((Workbook)spread.Workbook).Styles.BuiltInVisibleCount; i < count; ++i)
            {
                var style = styles[i];

                if (style != null && !style.BuiltIn)
                {
                    if (cat == null)
                    {
                        // The category title is looked up once, at the first custom style.
                        cat = ReportDesign.Common.ResourceHelper.GetString("Dialog_Colors_Custom", false);
                    }

                    customStyles.Add(BuiltInStyle.Normal);
                    customNames.Add(style.Name);
                }
            }

            if (customNames.Count > 0)
            {
                styleGroups.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(cat!, customStyles, customNames));
            }

            styleGroups.AddRange(GetBuiltStyles(spread));
            return styleGroups;
        }

        /// <summary>
        /// Cache of the built-in groups; null means the next GetBuiltStyles call rebuilds it, which
        /// GenerateCollection forces before each full rebuild.
        /// </summary>
        private List<Tuple<string, List<BuiltInStyle>, List<string>>>? _builtStyles;
        /// <summary>
        /// Builds five built-in categories in fixed order, each keeping only styles that exist and
        /// are not hidden; categories left empty are omitted. Once cached, the list is returned as
        /// is and the spread argument is not read.
        /// </summary>
        private List<Tuple<string, List<BuiltInStyle>, List<string>>> GetBuiltStyles(BelnoRex spread)
        {
            if (_builtStyles == null)
            {
                _builtStyles = new List<Tuple<string, List<BuiltInStyle>, List<string>>>();
                var styles = spread.Workbook.Styles;
                var builtInStyles = new List<BuiltInStyle>();

                // 1
                string cat = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_NamedStyle_GoodBandNeutral", false);

                if (styles[BuiltInStyle.Normal] != null && !Styles.IsHidden(styles[BuiltInStyle.Normal]!))
                {
                    builtInStyles.Add(BuiltInStyle.Normal);
                }
                if (styles[BuiltInStyle.Bad] != null && !Styles.IsHidden(styles[BuiltInStyle.Bad]!))
                {
                    builtInStyles.Add(BuiltInStyle.Bad);
                }
                if (styles[BuiltInStyle.Good] != null && !Styles.IsHidden(styles[BuiltInStyle.Good]!))
                {
                    builtInStyles.Add(BuiltInStyle.Good);
                }
                if (styles[BuiltInStyle.Neutral] != null && !Styles.IsHidden(styles[BuiltInStyle.Neutral]!))
                {
                    builtInStyles.Add(BuiltInStyle.Neutral);
                }
                if (builtInStyles.Count > 0)
                {
                    _builtStyles.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(cat, builtInStyles, new List<string>()));
                    // A fresh list per category keeps the groups from sharing one list.
                    builtInStyles = new List<BuiltInStyle>();
                }

                // 2
                string dataModelCategory = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_NamedStyle_DataModel", false);

                if (styles[BuiltInStyle.Calculation] != null && !Styles.IsHidden(styles[BuiltInStyle.Calculation]!))
                {
                    builtInStyles.Add(BuiltInStyle.Calculation);
                }
                if (styles[BuiltInStyle.Check] != null && !Styles.IsHidden(styles[BuiltInStyle.Check]!))
                {
                    builtInStyles.Add(BuiltInStyle.Check);
                }
                if (styles[BuiltInStyle.Explanatory] != null && !Styles.IsHidden(styles[BuiltInStyle.Explanatory]!))
                {
                    builtInStyles.Add(BuiltInStyle.Explanatory);
                }
                if (styles[BuiltInStyle.Input] != null && !Styles.IsHidden(styles[BuiltInStyle.Input]!))
                {
                    builtInStyles.Add(BuiltInStyle.Input);
                }
                if (styles[BuiltInStyle.LinkedCell] != null && !Styles.IsHidden(styles[BuiltInStyle.LinkedCell]!))
                {
                    builtInStyles.Add(BuiltInStyle.LinkedCell);
                }
                if (styles[BuiltInStyle.Note] != null && !Styles.IsHidden(styles[BuiltInStyle.Note]!))
                {
                    builtInStyles.Add(BuiltInStyle.Note);
                }
                if (styles[BuiltInStyle.Output] != null && !Styles.IsHidden(styles[BuiltInStyle.Output]!))
                {
                    builtInStyles.Add(BuiltInStyle.Output);
                }
                if (styles[BuiltInStyle.WarningText] != null && !Styles.IsHidden(styles[BuiltInStyle.WarningText]!))
                {
                    builtInStyles.Add(BuiltInStyle.WarningText);
                }
                if (builtInStyles.Count > 0)
                {
                    _builtStyles.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(dataModelCategory, builtInStyles, new List<string>()));
                    builtInStyles = new List<BuiltInStyle>();
                }

                // 3
                string titlesHeadingsCategory = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_NamedStyle_TitlesHeadings", false);

                if (styles[BuiltInStyle.Heading1] != null && !Styles.IsHidden(styles[BuiltInStyle.Heading1]!))
                {
                    builtInStyles.Add(BuiltInStyle.Heading1);
                }
                if (styles[BuiltInStyle.Heading2] != null && !Styles.IsHidden(styles[BuiltInStyle.Heading2]!))
                {
                    builtInStyles.Add(BuiltInStyle.Heading2);
                }
                if (styles[BuiltInStyle.Heading3] != null && !Styles.IsHidden(styles[BuiltInStyle.Heading3]!))
                {
                    builtInStyles.Add(BuiltInStyle.Heading3);
                }
                if (styles[BuiltInStyle.Heading4] != null && !Styles.IsHidden(styles[BuiltInStyle.Heading4]!))
                {
                    builtInStyles.Add(BuiltInStyle.Heading4);
                }
                if (styles[BuiltInStyle.Title] != null && !Styles.IsHidden(styles[BuiltInStyle.Title]!))
                {
                    builtInStyles.Add(BuiltInStyle.Title);
                }
                if (styles[BuiltInStyle.Total] != null && !Styles.IsHidden(styles[BuiltInStyle.Total]!))
                {
                    builtInStyles.Add(BuiltInStyle.Total);
                }
                if (builtInStyles.Count > 0)
                {
                    _builtStyles.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(titlesHeadingsCategory, builtInStyles, new List<string>()));
                    builtInStyles = new List<BuiltInStyle>();
                }

                // 4
                string themedCellStylesCategory = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_NamedStyle_ThemedCellStyles", false);

                if (styles[BuiltInStyle.Accent1_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent1_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent1_20);
                }
                if (styles[BuiltInStyle.Accent2_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent2_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent2_20);
                }
                if (styles[BuiltInStyle.Accent3_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent3_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent3_20);
                }
                if (styles[BuiltInStyle.Accent4_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent4_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent4_20);
                }
                if (styles[BuiltInStyle.Accent5_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent5_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent5_20);
                }
                if (styles[BuiltInStyle.Accent6_20] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent6_20]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent6_20);
                }
                if (styles[BuiltInStyle.Accent1_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent1_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent1_40);
                }
                if (styles[BuiltInStyle.Accent2_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent2_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent2_40);
                }
                if (styles[BuiltInStyle.Accent3_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent3_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent3_40);
                }
                if (styles[BuiltInStyle.Accent4_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent4_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent4_40);
                }
                if (styles[BuiltInStyle.Accent5_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent5_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent5_40);
                }
                if (styles[BuiltInStyle.Accent6_40] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent6_40]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent6_40);
                }
                if (styles[BuiltInStyle.Accent1_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent1_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent1_60);
                }
                if (styles[BuiltInStyle.Accent2_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent2_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent2_60);
                }
                if (styles[BuiltInStyle.Accent3_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent3_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent3_60);
                }
                if (styles[BuiltInStyle.Accent4_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent4_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent4_60);
                }
                if (styles[BuiltInStyle.Accent5_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent5_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent5_60);
                }
                if (styles[BuiltInStyle.Accent6_60] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent6_60]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent6_60);
                }
                if (styles[BuiltInStyle.Accent1] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent1]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent1);
                }
                if (styles[BuiltInStyle.Accent2] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent2]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent2);
                }
                if (styles[BuiltInStyle.Accent3] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent3]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent3);
                }
                if (styles[BuiltInStyle.Accent4] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent4]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent4);
                }
                if (styles[BuiltInStyle.Accent5] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent5]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent5);
                }
                if (styles[BuiltInStyle.Accent6] != null && !Styles.IsHidden(styles[BuiltInStyle.Accent6]!))
                {
                    builtInStyles.Add(BuiltInStyle.Accent6);
                }
                if (builtInStyles.Count > 0)
                {
                    _builtStyles.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(themedCellStylesCategory, builtInStyles, new List<string>()));
                    builtInStyles = new List<BuiltInStyle>();
                }

                // 5
                string numberFormatCategory = ReportDesign.Common.ResourceHelper.GetString("Ribbon_Home_NamedStyle_NumberFormat", false);

                if (styles[BuiltInStyle.Comma] != null && !Styles.IsHidden(styles[BuiltInStyle.Comma]!))
                {
                    builtInStyles.Add(BuiltInStyle.Comma);
                }
                if (styles[BuiltInStyle.Comma0] != null && !Styles.IsHidden(styles[BuiltInStyle.Comma0]!))
                {
                    builtInStyles.Add(BuiltInStyle.Comma0);
                }
                if (styles[BuiltInStyle.Currency] != null && !Styles.IsHidden(styles[BuiltInStyle.Currency]!))
                {
                    builtInStyles.Add(BuiltInStyle.Currency);
                }
                if (styles[BuiltInStyle.Currency0] != null && !Styles.IsHidden(styles[BuiltInStyle.Currency0]!))
                {
                    builtInStyles.Add(BuiltInStyle.Currency0);
                }
                if (styles[BuiltInStyle.Percent] != null && !Styles.IsHidden(styles[BuiltInStyle.Percent]!))
                {
                    builtInStyles.Add(BuiltInStyle.Percent);
                }
                if (builtInStyles.Count > 0)
                {
                    _builtStyles.Add(new Tuple<string, List<BuiltInStyle>, List<string>>(numberFormatCategory, builtInStyles, new List<string>()));
                    builtInStyles = new List<BuiltInStyle>();
                }
            }

            return _builtStyles;
        }

        /// <summary>
        /// Takes the wheel from the spread and scrolls the outer scrollViewer by a third of the
        /// delta, e.g. a delta of 120 moves the offset 40 units toward the top.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void Spread_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.Delta / 3));
        }

        /// <summary>
        /// Moves the hover to the cell under the right click, with a visible stroke.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void HoverRect_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateSelectedItem(e.GetPosition(spread), true);
        }

        /// <summary>
        /// Starts a new style: Duplicate, with no hovered style and an empty ProcessingStyleName.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void btnNewStyleInfo_Click(object sender, RoutedEventArgs e)
        {
            this.hoverStyleName = null;
            ProcessingStyleName = string.Empty;
            OnExecuteHoveredItem?.Invoke(NamedStyleModifyAction.Duplicate, new EventArgs());
        }

        /// <summary>
        /// Clears the hover flag, then re-tests the pointer; while a context menu is open the
        /// rectangle moves without a visible stroke.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void Spread_MouseMove(object sender, MouseEventArgs e)
        {
            IsStyleCellMouseOver = false;
            UpdateSelectedItem(e.GetPosition(spread), !isContextMenuOpen);
        }

        /// <summary>
        /// Hides hoverRect by zeroing its size, then, if the point is on a preview cell, sets its
        /// tooltip to the style name, frames the cell and records the name. Off a cell,
        /// hoverStyleName keeps its last value, which Enter still applies.
        /// </summary>
        private void UpdateSelectedItem(Point location, bool isInvalidate = true)
        {
            hoverRect!.Stroke = new SolidColorBrush(Colors.Transparent);
            hoverRect.Width = 0;
            hoverRect.Height = 0;

            if (!IsHoverNamedStyleCell(location, out var anchorX, out var anchorY, out string? styleName))
            {
                return;
            }

            hoverRect.ToolTip = new EnhancedToolTip()
            {
                Content = styleName,
            };

            UpdateSelectedRectangle(ref hoverRect, anchorX, anchorY, isInvalidate);

            IsStyleCellMouseOver = true;
            this.hoverStyleName = styleName;
        }

        /// <summary>
        /// Hides the hover rectangle and sets both names to empty strings, not null.
        /// </summary>
        public void ClearHoverNamedStyle()
        {
            hoverRect!.Width = 0;
            hoverRect.Height = 0;
            hoverStyleName = string.Empty;
            ProcessingStyleName = string.Empty;
        }

        /// <summary>
        /// Places a rectangle by margin 4 pixels up and left of the cell corner, e.g. a cell at
        /// (108, 60) gives a margin of (104, 56), at a fixed 107 by 29 size. The hover colour is
        /// set only when isInvalidate is true; otherwise the stroke stays as it was. Focus then
        /// moves to the rectangle.
        /// </summary>
        private void UpdateSelectedRectangle(ref Rectangle? rectangle, int anchorX, int anchorY, bool isInvalidate = true)
        {
            rectangle!.Focusable = false;
            spread.Focusable = false;
            rectangle!.Margin = new System.Windows.Thickness()
            {
                Left = anchorX - (RECT_BORDER_WIDTH + OUT_BORDER_WIDTH),
                Top = anchorY - (RECT_BORDER_WIDTH + OUT_BORDER_WIDTH),
            };

            rectangle.Width = 107;
            rectangle.Height = 29;

            if (isInvalidate)
            {
                rectangle!.Stroke = new SolidColorBrush(HOVER_COLOR);
            }

            rectangle.Focusable = true;
            spread.Focusable = true;
            spread.Focus();
            rectangle.Focus();
            Keyboard.Focus(rectangle);
        }

        /// <summary>
        /// Every set raises PropertyChanged, even when the value does not change.
        /// </summary>
        private bool IsStyleCellMouseOver
        {
            get { return this._isStyleCellMouseOver; }
            set
            {
                this._isStyleCellMouseOver = value;
                NotifyChange();
            }
        }


        /// <summary>
        /// Maps a point in the spread to a preview cell. Only the six odd columns can match, and
        /// the row must be in CellPositionMap with that column filled, so gaps, title and spacer
        /// rows, and empty slots at the end of a short row return false with zeroed outputs.
        /// </summary>
        private bool IsHoverNamedStyleCell(Point point, out int anchorX, out int anchorY, out string? styleName)
        {
            spread.GetCellLocation(point, out int row, out int col);

            switch (col)
            {
                case COL1:
                case COL2:
                case COL3:
                case COL4:
                case COL5:
                case COL6:

                    var colStyleMap = CellPositionMap.ContainsKey(row) ? CellPositionMap[row] : null;

                    if (CellPositionMap.Count > 0 && colStyleMap != null && colStyleMap.ContainsKey(col))
                    {
                        spread.GetCellAbsolutePosition(row, col, out double x, out double y);
                        anchorX = (int)x;
                        anchorY = (int)y;
                        styleName = colStyleMap[col];
                        return true;
                    }
                    break;
            }
            styleName = null;
            anchorX = 0;
            anchorY = 0;
            return false;
        }

        /// <summary>
        /// Sees key presses on the parent first. Enter is marked handled so later handlers that
        /// skip handled events ignore it, and every key, Enter included, is passed to this
        /// control's own OnPreviewKeyDown.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void OnPreviewParentKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
            this.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Hooks OnPreviewParentKeyDown onto the parent when the template is applied, so keys
        /// pressed anywhere in the parent also reach this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Keyboard.AddPreviewKeyDownHandler(this.Parent, OnPreviewParentKeyDown);
            base.OnApplyTemplate();
        }
    }
}
