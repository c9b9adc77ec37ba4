/*
 * Draws a gallery of table style previews inside a spreadsheet control and turns pointer and
 * keyboard input over it into style actions. The constructor lays the sheet out as slots 68 units
 * wide and 50 high, seven to a band, and creates one small five-column table per built-in enum
 * value in Light, Medium and Dark sections. SynchorizeTableStyles adds a Custom section above them
 * from a workbook's style list. IsHittestTable maps a point back to a slot, and HitAtPoint uses it
 * to move the hover frame, tooltip and scroll position and to set the hovered and processing style
 * names. Clicks, context menu items, buttons and keys then raise OnExecuteHoveredItem with a
 * NamedStyleModifyAction as sender, while SetSelection places a separate selection frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using ReportDesign.Views;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Thickness = System.Windows.Thickness;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ReportDesign.Controls
{
    using BorderLine = GrapeCity.Spreadsheet.BorderLine;
    using BorderLineStyle = GrapeCity.Spreadsheet.BorderLineStyle;
  /// <summary>
  /// TableStylesViewerControl.xaml 的互動邏輯
  /// </summary>
  internal partial class TableStylesViewerControl : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Preview tables for custom styles in display order. Index i sits in band i / 7 and slot i %
    /// 7, and both SetSelection and IsHittestTable rely on that.
    /// </summary>
    private List<ITable> customTables;
    /// <summary>
    /// Built-in preview tables indexed by BuiltInTableStyles value. IsHittestTable turns a slot
    /// into this index and strips KEY from the table's style name to find the workbook style.
    /// </summary>
    private ITable[] builtInTables;
    /// <summary>
    /// Per-instance GUID text prefixed to the names of duplicated built-in styles. The copies then
    /// get names apart from the workbook's own styles, and the prefix can be removed again by its
    /// length.
    /// </summary>
    private readonly string KEY;
    private List<ITableStyle> tableStyles;
    /// <summary>
    /// True between ContextMenuOpening and ContextMenuClosing; while it is set, HitAtPoint leaves
    /// ProcessingTableStyle alone.
    /// </summary>
    private bool isContextMenuOpen;
    private bool _showHeaderRow;
    private bool _showTotalRow;
    private bool _showBandedRows;
    private bool _showBandedColumns;
    private bool _showFirstColumn;
    private bool _showLastColumn;
    /// <summary>
    /// Set by the Show* setters and cleared by UpdateStyle, which does nothing while it is false.
    /// </summary>
    private bool _isDirty;
    private int _spreadHeight;
    /// <summary>
    /// Name of the style under the hover frame, null for the no-style slot. Left clicks and the
    /// context menu read it.
    /// </summary>
    private string _hoveredTableStyle;
    private bool _isTableMouseHover;
    /// <summary>
    /// Set after HitAtPoint scrolls. spread_MouseMove ignores moves until the parent's mouse move
    /// handler clears it.
    /// </summary>
    private bool safeScroll;
    /// <summary>
    /// Hover frame laid over the grid. It holds focus for keyboard navigation and carries the
    /// tooltip and the context menu; it gets zero size when nothing is hovered.
    /// </summary>
    private Rectangle rectangle;
    /// <summary>
    /// Frame for the selected style. It is not hit-testable, so pointer input passes through to the
    /// spread and the hover frame.
    /// </summary>
    private Rectangle selectionRectangle;
    /// <summary>
    /// Last pointer position over the spread. A move event at the same spot is ignored, so a still
    /// mouse does not take hover back from the keyboard.
    /// </summary>
    private double _lastMouseX = -1.0;
    private double _lastMouseY = -1.0;
    /// <summary>
    /// Top-left of the last hovered slot in grid coordinates, or -1 until a slot is hit; arrow keys
    /// step from here.
    /// </summary>
    private int _lastX = -1;
    private int _lastY = -1;

    /// <summary>
    /// Raised with a NamedStyleModifyAction boxed as the sender instead of the control; the
    /// EventArgs carry nothing.
    /// </summary>
    public event EventHandler<EventArgs> OnExecuteHoveredItem;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged with a null name, which WPF bindings treat as all properties changed,
    /// so every bound property refreshes.
    /// </summary>
    public void NotifyChange()
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged((object) this, new PropertyChangedEventArgs((string) null));
    }

    private IWorksheet activeSheet => this.spread.Workbook.ActiveSheet;

    public int CELLWIDTH => 80;

    public int CELLHEIGHT => 50;

    public int LABELHEIGHT => 25;

    public int PADDING => 25;

    /// <summary>
    /// Size of the spacer rows and columns around each preview; 4 + 5 * 12 + 4 gives the 68-unit
    /// slot width used by the hit test.
    /// </summary>
    public int BORDERTHICKNESS => 4;

    private int TABLECOLUMNWIDTH { get; set; }

    private int TABLEROWHEIGHT { get; set; }

    private int DEFAULTHEIGHT { get; set; }

    private int TABLEROWCOUNT { get; set; }

    private int SPREAD_DEFAULT_ROWCOUNT { get; set; }

    private string SPECIAL_CHAR { get; set; }

    private int TABLEHEIGHT { get; set; }

    public TableStylesViewerControl()
    {
      // The control is its own binding source, so XAML can bind to SpreadHeight and
      // IsTableMouseHover, whose setters call NotifyChange.
      this.InitializeComponent();
      this.DataContext = (object) this;
      this.tableStyles = new List<ITableStyle>();
      // The sheet is shown as a fixed picture with no headers, tabs, gridlines or scroll bars;
      // scrolling is done by the surrounding spreadScroll.
      this.spread.AllowCellOverflow = false;
      this.spread.Cursor = Cursors.Arrow;
      this.spread.ShowVerticalScroll = false;
      this.spread.ShowHorizontalScroll = false;
      this.spread.Workbook.ActiveSheet.ColumnHeader.RowCount = 0;
      this.spread.Workbook.ActiveSheet.RowHeader.ColumnCount = 0;
      this.spread.ShowSheetTabs = false;
      this.spread.Workbook.ActiveSheet.View.DisplayGridlines = false;
      this.spread.ShowVerticalScroll = false;
      this.spread.ViewMode = GrapeCity.Wpf.SpreadSheet.ViewMode.Page;
      this.spread.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      // Hover frame; its context menu events keep isContextMenuOpen in step with the menu.
      this.rectangle = new Rectangle();
      this.rectangle.ContextMenuOpening += new ContextMenuEventHandler(this.Rectangle_ContextMenuOpening);
      this.rectangle.ContextMenuClosing += new ContextMenuEventHandler(this.Rectangle_ContextMenuClosing);
      this.KEY = Guid.NewGuid().ToString();
      this.grid.Children.Add((UIElement) this.rectangle);
      Rectangle rectangle = new Rectangle();
      rectangle.IsHitTestVisible = false;
      this.selectionRectangle = rectangle;
      this.grid.Children.Add((UIElement) this.selectionRectangle);
      // One entry per built-in enum value; IsHittestTable rejects any computed index at or beyond
      // this length.
      this.builtInTables = new ITable[60];
      this.customTables = new List<ITable>();
      this.ItemContextMenu = HomeRibbonTabItem.GetNamedStyleMenu(new RoutedEventHandler(this.TableContextMenuItemClick), NameStyleMenuType.Table);
      this.rectangle.MouseLeftButtonUp += new MouseButtonEventHandler(this.Rectangle_MouseLeftButtonUp);
      // Handling RequestBringIntoView stops the scroll viewer from jumping when HitAtPoint focuses
      // the frame; HitAtPoint does its own scrolling.
      this.rectangle.RequestBringIntoView += new RequestBringIntoViewEventHandler(this.Rectangle_RequestBringIntoView);
      this.rectangle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
      this.rectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
      this.spreadScroll.IsContinueDirectionalEvent = true;
      // Five 12-wide columns and six visible 7-high rows make a preview. With the 4-unit spacers a
      // band is 4 + 6 * 7 + 4 = 50, equal to TABLEHEIGHT, and each band takes TABLEROWCOUNT = 10
      // sheet rows.
      this.TABLECOLUMNWIDTH = 12;
      this.TABLEROWHEIGHT = 7;
      this.DEFAULTHEIGHT = 585;
      this.TABLEROWCOUNT = 10;
      // Layout of the 106 rows: row 0 is hidden and row 1 holds the Light label. Four 10-row bands
      // fill rows 2-41, the Medium label is row 42 and its four bands fill 43-82. The Dark label
      // is row 83, two bands fill 84-103, and row 104 is a trailing label-height row.
      this.SPREAD_DEFAULT_ROWCOUNT = 106;
      this.SPECIAL_CHAR = "_";
      this.TABLEHEIGHT = 50;
      this.activeSheet.RowCount = this.SPREAD_DEFAULT_ROWCOUNT;
      this._showHeaderRow = true;
      this._showTotalRow = false;
      this._showBandedRows = true;
      this._showFirstColumn = false;
      this._showLastColumn = false;
      this._showBandedColumns = false;
      // Column 0 is a 20-wide margin, seven slots of seven columns fill columns 1-49, and column
      // 50 is 25 wide. A slot starting at column c has spacers at c and c + 6 and its preview in c
      // + 1 to c + 5.
      this.activeSheet.ColumnCount = 51;
      this.activeSheet.Rows[0].RowHeight = 0;
      this.activeSheet.Rows[1].RowHeight = this.LABELHEIGHT;
      this.AddTableRowsColumn(true, 2);
      this.AddTableRowsColumn(true, 12);
      this.AddTableRowsColumn(true, 22);
      this.AddTableRowsColumn(true, 32);
      this.activeSheet.Rows[42].RowHeight = this.LABELHEIGHT;
      this.AddTableRowsColumn(true, 43);
      this.AddTableRowsColumn(true, 53);
      this.AddTableRowsColumn(true, 63);
      this.AddTableRowsColumn(true, 73);
      this.activeSheet.Rows[83].RowHeight = this.LABELHEIGHT;
      this.AddTableRowsColumn(true, 84);
      this.AddTableRowsColumn(true, 94);
      this.activeSheet.Rows[104].RowHeight = this.LABELHEIGHT;
      this.activeSheet.Columns[0].ColumnWidth = 20;
      this.AddTableRowsColumn(false, 1);
      this.AddTableRowsColumn(false, 8);
      this.AddTableRowsColumn(false, 15);
      this.AddTableRowsColumn(false, 22);
      this.AddTableRowsColumn(false, 29);
      this.AddTableRowsColumn(false, 36);
      this.AddTableRowsColumn(false, 43);
      this.activeSheet.Columns[50].ColumnWidth = (double) this.LABELHEIGHT;
      int row = 2;
      int column = 2;
      // Slot 0 of the first Light band holds a preview with no style, in rows 3-9 and columns 2-6,
      // just inside the spacers at row 2 and column 1.
      this.CreateTable(new Reference(row + 1, column, row + 7, column + 4), (ITableStyle) null);
      int slotColumn = column + 7;
      // Walks the built-in enum in value order and places each preview in the next slot. The first
      // style of each category resets the position to its section and writes that section's merged
      // label.
      foreach (int styleValue in Enum.GetValues(typeof (BuiltInTableStyles)))
      {
        switch ((BuiltInTableStyles) styleValue)
        {
          case BuiltInTableStyles.TableStyleLight1:
            // Light starts at slot 1 (column 9) because slot 0 holds the no-style preview.
            row = 3;
            slotColumn = 9;
            this.activeSheet.Cells[1, 0, 1, 50].Merge(false, true, false);
            this.activeSheet.Cells[1, 0].Text = ResourceHelper.GetString("TableStylesViewer_Label_Light", false);
            this.activeSheet.Cells[1, 0].Font.Name = "Calibri";
            break;
          case BuiltInTableStyles.TableStyleMedium1:
            row = 44;
            slotColumn = 2;
            this.activeSheet.Cells[42, 0, 42, 50].Merge(false, true, false);
            this.activeSheet.Cells[42, 0].Text = ResourceHelper.GetString("TableStylesViewer_Label_Medium", false);
            this.activeSheet.Cells[42, 0].Font.Name = "Calibri";
            break;
          case BuiltInTableStyles.TableStyleDark1:
            row = 85;
            slotColumn = 2;
            this.activeSheet.Cells[83, 0, 83, 50].Merge(false, true, false);
            this.activeSheet.Cells[83, 0].Text = ResourceHelper.GetString("TableStylesViewer_Label_Dark", false);
            this.activeSheet.Cells[83, 0].Font.Name = "Calibri";
            break;
        }
        // The preview is stored at the enum value and styled with the workbook style at that same
        // index.
        this.builtInTables[styleValue] = this.CreateTable(new Reference(row, slotColumn, row + 6, slotColumn + 4), this.activeSheet.Workbook.TableStyles[styleValue]);
        // After the seventh slot (column 44) the position wraps to column 2 of the band 10 rows
        // down. Light1 goes to column 9, Light6 to column 44, and Light7 wraps to row 13, column
        // 2.
        if (slotColumn >= 44)
        {
          slotColumn = 2;
          row += this.TABLEROWCOUNT;
        }
        else
          slotColumn += 7;
      }
      this.newButtonText.Content = (object) ResourceHelper.GetString("Ribbon_Table_NewTableStyle", false);
      this.clearButtonText.Content = (object) ResourceHelper.GetString("Ribbon_Home_Editing_ClearFilter", false);
      this.SpreadHeight = this.DEFAULTHEIGHT;
    }

    [Obfuscation(Exclude = true)]
    private void Rectangle_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) => e.Handled = true;

    /// <summary>
    /// A left click applies the hovered style: ProcessingTableStyle becomes the hovered name, null
    /// for the no-style slot, and ApplyModify is raised.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.ProcessingTableStyle = this._hoveredTableStyle;
      EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
      if (onExecuteHoveredItem == null)
        return;
      onExecuteHoveredItem((object) NamedStyleModifyAction.ApplyModify, new EventArgs());
    }

    /// <summary>
    /// Registered on Parent, so N and C anywhere inside it press the new and clear buttons without
    /// any check on modifiers. Every key, handled or not, is then passed on to OnPreviewKeyDown.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void OnPreviewParentKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.N)
      {
        e.Handled = true;
        this.newButton_Click((object) null, (RoutedEventArgs) null);
      }
      else if (e.Key == Key.C)
      {
        e.Handled = true;
        this.clearButton_Click((object) null, (RoutedEventArgs) null);
      }
      this.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Registered on Parent in OnApplyTemplate; clearing safeScroll here lets spread_MouseMove act
    /// again after a programmatic scroll.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void container_MouseMove(object sender, MouseEventArgs e) => this.safeScroll = false;

    /// <summary>
    /// Hooks the parent's mouse move and preview key down, so Parent must already be set when the
    /// template is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      Mouse.AddMouseMoveHandler((DependencyObject) this.Parent, new MouseEventHandler(this.container_MouseMove));
      Keyboard.AddPreviewKeyDownHandler((DependencyObject) this.Parent, new KeyEventHandler(this.OnPreviewParentKeyDown));
      base.OnApplyTemplate();
    }

    /// <summary>
    /// Each Show* setter only records the flag and marks the control dirty. UpdateStyle applies the
    /// flags to existing previews, and CreateTable and AddTableRowsColumn read them for new ones.
    /// </summary>
    internal bool ShowHeaderRow
    {
      get => this._showHeaderRow;
      set
      {
        if (this._showHeaderRow == value)
          return;
        this._showHeaderRow = value;
        this._isDirty = true;
      }
    }

    internal bool ShowTotalRow
    {
      get => this._showTotalRow;
      set
      {
        if (this._showTotalRow == value)
          return;
        this._showTotalRow = value;
        this._isDirty = true;
      }
    }

    internal bool ShowBandedRows
    {
      get => this._showBandedRows;
      set
      {
        if (this._showBandedRows == value)
          return;
        this._showBandedRows = value;
        this._isDirty = true;
      }
    }

    internal bool ShowBandedColumns
    {
      get => this._showBandedColumns;
      set
      {
        if (this._showBandedColumns == value)
          return;
        this._showBandedColumns = value;
        this._isDirty = true;
      }
    }

    internal bool ShowFirstColumn
    {
      get => this._showFirstColumn;
      set
      {
        if (this._showFirstColumn == value)
          return;
        this._showFirstColumn = value;
        this._isDirty = true;
      }
    }

    internal bool ShowLastColumn
    {
      get => this._showLastColumn;
      set
      {
        if (this._showLastColumn == value)
          return;
        this._showLastColumn = value;
        this._isDirty = true;
      }
    }

    /// <summary>
    /// Applies the Show* flags to every preview inside one BeginUpdate/EndUpdate batch. Stripe and
    /// first/last column flags go on each table, but row heights are shared by all tables in a
    /// band. They are therefore set only for the table in each band's leftmost slot, found by
    /// matching the column of Tables[0].
    /// </summary>
    internal void UpdateStyle()
    {
      if (!this._isDirty)
        return;
      this.spread.Workbook.WorkbookSet.BeginUpdate();
      int firstTableColumn = this.activeSheet.Tables[0].Range.Column;
      for (int index = 0; index < this.activeSheet.Tables.Count; ++index)
      {
        ITable table = this.activeSheet.Tables[index];
        table.ShowTableStyleColumnStripes = this._showBandedColumns;
        table.ShowTableStyleRowStripes = this._showBandedRows;
        table.ShowTableStyleFirstColumn = this._showFirstColumn;
        table.ShowTableStyleLastColumn = this._showLastColumn;
        if (table.Range.Column == firstTableColumn)
        {
          // One row of the header/first-data pair is visible, and one of the totals row and the
          // row above it. A preview keeps six visible rows and its band stays 50 high whatever the
          // flags.
          if (this._showHeaderRow)
          {
            this.activeSheet.Rows[table.Range.Row].RowHeight = this.TABLEROWHEIGHT;
            this.activeSheet.Rows[table.Range.Row + 1].RowHeight = 0;
          }
          else
          {
            this.activeSheet.Rows[table.Range.Row].RowHeight = 0;
            this.activeSheet.Rows[table.Range.Row + 1].RowHeight = this.TABLEROWHEIGHT;
          }
          if (this._showTotalRow)
          {
            this.activeSheet.Rows[table.TotalsRowRange.Row].RowHeight = this.TABLEROWHEIGHT;
            this.activeSheet.Rows[table.TotalsRowRange.Row - 1].RowHeight = 0;
          }
          else
          {
            this.activeSheet.Rows[table.TotalsRowRange.Row - 1].RowHeight = this.TABLEROWHEIGHT;
            this.activeSheet.Rows[table.TotalsRowRange.Row].RowHeight = 0;
          }
        }
      }
      this.spread.Workbook.WorkbookSet.EndUpdate();
      this._isDirty = false;
    }

    [Obfuscation(Exclude = true)]
    private void Rectangle_ContextMenuClosing(object sender, ContextMenuEventArgs e)
    {
      this.isContextMenuOpen = false;
    }

    /// <summary>
    /// The menu item's CommandParameter carries the NamedStyleModifyAction that is passed on as
    /// sender. With no subscriber, ProcessingTableStyle stays set.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void TableContextMenuItemClick(object sender, RoutedEventArgs e)
    {
      NamedStyleModifyAction page = (NamedStyleModifyAction) (sender as MenuItem).CommandParameter;
      EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
      if (onExecuteHoveredItem == null)
        return;
      onExecuteHoveredItem((object) page, new EventArgs());
      this.ProcessingTableStyle = string.Empty;
    }

    /// <summary>
    /// Items 0, 3, 4 and 5 are enabled from the hovered slot. All four are off for the no-style
    /// slot, and 3 and 5 are off for a built-in style, read from the workbook style of that name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void Rectangle_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      this.isContextMenuOpen = true;
      if (this._hoveredTableStyle != null)
      {
        ContextMenu contextMenu = this.rectangle.ContextMenu;
        (contextMenu.Items[0] as MenuItem).IsEnabled = true;
        bool buildIn = this.activeSheet.Workbook.TableStyles[this._hoveredTableStyle].BuiltIn;
        if ((object) contextMenu != null)
        {
          (contextMenu.Items[3] as MenuItem).IsEnabled = !buildIn;
          (contextMenu.Items[4] as MenuItem).IsEnabled = true;
          (contextMenu.Items[5] as MenuItem).IsEnabled = !buildIn;
        }
      }
      else
      {
        ContextMenu contextMenu = this.rectangle.ContextMenu;
        if (contextMenu != null)
        {
          (contextMenu.Items[0] as MenuItem).IsEnabled = false;
          (contextMenu.Items[3] as MenuItem).IsEnabled = false;
          (contextMenu.Items[4] as MenuItem).IsEnabled = false;
          (contextMenu.Items[5] as MenuItem).IsEnabled = false;
        }
      }
      // ProcessingTableStyle is fixed here and cleared once a menu item has run. HitAtPoint
      // leaves it alone while the menu is open.
      this.ProcessingTableStyle = this._hoveredTableStyle;
    }

    /// <summary>
    /// The context menu is held by the hover frame, so it opens over the hovered slot.
    /// </summary>
    public ContextMenu ItemContextMenu
    {
      get => this.rectangle.ContextMenu;
      set => this.rectangle.ContextMenu = value;
    }

    /// <summary>
    /// Rebuilds the Custom section from a style list. It hides both frames, deletes each custom
    /// preview and the style cloned for it, and removes the inserted rows so the sheet is back to
    /// SPREAD_DEFAULT_ROWCOUNT rows. Styles from index 158 on that are marked
    /// ShowAsAvailableTableStyle are then added in order.
    /// </summary>
    public void SynchorizeTableStyles(ITableStyles tableStyles)
    {
      this.selectionRectangle.Width = 0.0;
      this.selectionRectangle.Height = 0.0;
      this.rectangle.Width = 0.0;
      this.rectangle.Height = 0.0;
      this.SpreadHeight = this.DEFAULTHEIGHT;
      for (int index = 0; index < this.customTables.Count; ++index)
      {
        ((GrapeCity.Spreadsheet.Table) this.customTables[index]).TableStyle.Delete();
        this.customTables[index].Delete(true);
      }
      this.customTables.Clear();
      // Removes, from row 1 on, the rows AddTableStyle inserted for the Custom label and bands;
      // with no custom styles the count is 0.
      this.activeSheet.RemoveRows(1, this.activeSheet.RowCount - this.SPREAD_DEFAULT_ROWCOUNT);
      for (int index = 158; index < tableStyles.Count; ++index)
      {
        if (tableStyles[index].ShowAsAvailableTableStyle)
          this.AddTableStyle(tableStyles[index]);
      }
      // The control grows by 20 plus 50 per band of seven. For example, 9 custom styles make 2
      // bands, so SpreadHeight becomes DEFAULTHEIGHT + 20 + 100.
      int customBandsHeight = (int) Math.Ceiling((double) this.customTables.Count / 7.0) * this.TABLEHEIGHT;
      if (customBandsHeight <= 0)
        return;
      this.SpreadHeight += 20;
      this.SpreadHeight += customBandsHeight;
    }

    /// <summary>
    /// Builds one preview: a header table over the given 7-row, 5-column range with totals shown,
    /// every cell and the total filled with SPECIAL_CHAR, in 9-point Calibri aligned to the bottom.
    /// A built-in style is duplicated under KEY + name so the changes below touch only the copy.
    /// Other styles are looked up by name in the spread's workbook, so AddTableStyle must clone
    /// them there first. A null style gives an unstyled preview.
    /// </summary>
    private ITable CreateTable(Reference tableRange, ITableStyle tableStyle)
    {
      Reference range = new Reference(tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2);
      ITable tableObject = this.activeSheet.Cells[tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2].CreateTable(true, (string) null, (string) null);
      tableObject.ShowTotals = true;
      tableObject.ShowTableStyleColumnStripes = this._showBandedColumns;
      tableObject.ShowTableStyleRowStripes = this._showBandedRows;
      tableObject.ShowTableStyleFirstColumn = this._showFirstColumn;
      tableObject.ShowTableStyleLastColumn = this._showLastColumn;
      this.activeSheet.Range(range).Value = (object) this.SPECIAL_CHAR;
      tableObject.TotalsRowRange.Value = (object) this.SPECIAL_CHAR;
      tableObject.Range.Font.Size = 9.0;
      tableObject.Range.Font.Name = "Calibri";
      tableObject.Range.VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Bottom;
      ITableStyle iTableStyle;
      if (tableStyle != null && tableStyle.BuiltIn)
        tableObject.TableStyle = iTableStyle = this.activeSheet.Workbook.TableStyles[tableStyle.Name].Duplicate(this.KEY + tableStyle.Name);
      else
      {
        tableObject.TableStyle = tableStyle == null ? (ITableStyle) null : this.activeSheet.Workbook.TableStyles[tableStyle.Name];
        iTableStyle = tableObject.TableStyle;
      }
      // In each style element present and each border index looped, a border that is drawn is set
      // to Thin. Bold, italic, strikethrough and underline are removed, so the small preview shows
      // plain text and thin lines.
      if (iTableStyle != null)
      {
        for (int elementValue = 0; elementValue <= 14; ++elementValue)
        {
          if (elementValue != 1 && elementValue != 2)
          {
            TableStyleElementType elementType = (TableStyleElementType) elementValue;
            if (((ITableStyleElements) iTableStyle)[elementType] != null)
            {
              IBorders borders = ((ITableStyleElements) iTableStyle)[elementType].Borders;
              for (int borderValue = 5; borderValue <= 12; ++borderValue)
              {
                BordersIndex borderIndex = (BordersIndex) borderValue;
                if ((int) borders[borderIndex].LineStyle != 128 && borders[borderIndex].LineStyle != BorderLineStyle.None)
                  borders[borderIndex].LineStyle = BorderLineStyle.Thin;
              }
              IFont font = ((ITableStyleElements) iTableStyle)[elementType].Font;
              if (font.Bold)
                font.Bold = false;
              if (font.Italic)
                font.Italic = false;
              if (font.Strikethrough)
                font.Strikethrough = false;
              if (font.Underline != UnderlineStyle.None)
                font.Underline = UnderlineStyle.None;
            }
          }
        }
      }
      tableObject.ShowAutoFilter = false;
      // Each header gets a different number of trailing spaces so the five column names differ, as
      // table column headers must be distinct.
      tableObject.TableColumns[0].Header.Value = (object) this.SPECIAL_CHAR;
      tableObject.TableColumns[1].Header.Value = (object) (this.SPECIAL_CHAR + " ");
      tableObject.TableColumns[2].Header.Value = (object) (this.SPECIAL_CHAR + "  ");
      tableObject.TableColumns[3].Header.Value = (object) (this.SPECIAL_CHAR + "   ");
      tableObject.TableColumns[4].Header.Value = (object) (this.SPECIAL_CHAR + "    ");
      // The range now starts below the header row. Where the style's WholeTable top or bottom edge
      // is drawn, it is copied onto this range as a thin sheet border in the style's color.
      ++range.Row;
      if (tableStyle != null && (int) ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeBottom].LineStyle != 128 && ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeBottom].LineStyle != BorderLineStyle.None)
      {
        this.activeSheet.Range(range).Borders[BordersIndex.EdgeBottom].LineStyle = BorderLineStyle.Thin;
        this.activeSheet.Range(range).Borders[BordersIndex.EdgeBottom].Color = ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeBottom].Color;
      }
      if (tableStyle != null && (int) ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeTop].LineStyle != 128 && ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeTop].LineStyle != BorderLineStyle.None)
      {
        this.activeSheet.Range(range).Borders[BordersIndex.EdgeTop].LineStyle = BorderLineStyle.Thin;
        this.activeSheet.Range(range).Borders[BordersIndex.EdgeTop].Color = ((ITableStyleElements) tableStyle)[TableStyleElementType.WholeTable].Borders[BordersIndex.EdgeTop].Color;
      }
      return tableObject;
    }

    /// <summary>
    /// Every set raises NotifyChange, even when the value is the same.
    /// </summary>
    public int SpreadHeight
    {
      get => this._spreadHeight;
      set
      {
        this._spreadHeight = value;
        this.NotifyChange();
      }
    }

    /// <summary>
    /// Moves the selection frame to a style's slot by arithmetic that mirrors the layout rather
    /// than by hit testing. A custom style is found by name in customTables. Otherwise a null style
    /// selects the no-style slot, and a built-in one is found by matching its name to a
    /// BuiltInTableStyles name. A non-built-in style that is not a custom one leaves the frame
    /// where it was.
    /// </summary>
    public void SetSelection(ITableStyle tableStyle)
    {
      int customSectionHeight = 0;
      bool found = false;
      if (this.customTables.Count > 0)
      {
        // The Custom label plus its bands push every built-in slot down; for example, 8 custom
        // styles give 2 * 50 + 25 = 125.
        customSectionHeight = (int) Math.Ceiling((double) this.customTables.Count / 7.0) * this.TABLEHEIGHT + this.LABELHEIGHT;
        if (tableStyle != null)
        {
          int customIndex = -1;
          for (int index = 0; index < this.customTables.Count; ++index)
          {
            if (this.customTables[index].TableStyle.Name == tableStyle.Name)
            {
              customIndex = index;
              break;
            }
          }
          if (customIndex != -1)
          {
            // For example, customIndex 9 gives x = 20 + 2 * 68 = 156 and y = 25 + 1 * 50 = 75.
            this.selectionRectangle.Margin = new Thickness((double) (20 + customIndex % 7 * 68), (double) (this.PADDING + (int) ((double) customIndex / 7.0) * this.TABLEHEIGHT), 0.0, 0.0);
            found = true;
          }
        }
      }
      if (!found)
      {
        if (tableStyle == null)
        {
          this.selectionRectangle.Margin = new Thickness(20.0, (double) (this.LABELHEIGHT + customSectionHeight), 0.0, 0.0);
        }
        else
        {
          if (!tableStyle.BuiltIn)
            return;
          int styleValue = -1;
          foreach (int candidate in Enum.GetValues(typeof (BuiltInTableStyles)))
          {
            if (tableStyle.Name == Enum.GetName(typeof (BuiltInTableStyles), candidate))
              styleValue = candidate;
          }
          if (styleValue == -1)
            return;
          int darkSlot;
          // Offsets follow the built-in section tops: Dark at 475 (three 25-high labels and eight
          // 50-high bands), Medium at 250 (two labels and four bands), Light at 25. Style value 23
          // is Medium slot 2, placed at x = 156 and y = 250 plus the custom height.
          if ((darkSlot = styleValue - 49) >= 0)
          {
            this.selectionRectangle.Margin = new Thickness((double) (20 + darkSlot % 7 * 68), (double) (475 + customSectionHeight + (int) ((double) darkSlot / 7.0) * this.TABLEHEIGHT), 0.0, 0.0);
          }
          else
          {
            int mediumSlot;
            if ((mediumSlot = styleValue - 21) >= 0)
            {
              this.selectionRectangle.Margin = new Thickness((double) (20 + mediumSlot % 7 * 68), (double) (250 + customSectionHeight + (int) ((double) mediumSlot / 7.0) * this.TABLEHEIGHT), 0.0, 0.0);
            }
            else
            {
              int lightValue;
              if ((lightValue = styleValue) >= 0)
              {
                // Light slots are shifted by one because the no-style preview takes slot 0.
                int lightSlot = lightValue + 1;
                this.selectionRectangle.Margin = new Thickness((double) (20 + lightSlot % 7 * 68), (double) (this.LABELHEIGHT + customSectionHeight + (int) ((double) lightSlot / 7.0) * this.TABLEHEIGHT), 0.0, 0.0);
              }
            }
          }
        }
      }
      // 69 by 51, one more than the 68 by 50 slot in each direction.
      this.selectionRectangle.Width = 69.0;
      this.selectionRectangle.Height = 51.0;
      // The clear button is enabled only when some element of the selected style has a format.
      this.clearButton.IsEnabled = false;
      if (tableStyle != null)
      {
        foreach (TableStyleElementType enumValue in Enum.GetValues(typeof (TableStyleElementType)))
        {
          if (((ITableStyleElements) tableStyle)[enumValue] != null && ((ITableStyleElements) tableStyle)[enumValue].HasFormat)
            this.clearButton.IsEnabled = true;
        }
      }
      // Called with scrollOnly, so the selected slot is scrolled into view without moving the
      // hover frame.
      Point point = new Point(this.selectionRectangle.Margin.Left, this.selectionRectangle.Margin.Top);
      this.HitAtPoint(point, false, true);
      this.selectionRectangle.Stroke = new SolidColorBrush(Colors.LightGray);
    }

    /// <summary>
    /// Clones the style into the spread's workbook, where CreateTable finds it by name, and places
    /// its preview in the next Custom slot. The first call inserts the Custom label row at the top,
    /// and every seventh call opens a new band by inserting TABLEROWCOUNT rows. These insertions
    /// grow spread.Height by 25 and by 50.
    /// </summary>
    private void AddTableStyle(ITableStyle tableStyle)
    {
      ((GrapeCity.Spreadsheet.TableStyle) tableStyle).Clone((GrapeCity.Spreadsheet.Workbook) this.spread.Workbook);
      if (this.customTables.Count == 0)
      {
        this.activeSheet.InsertRows(0, 1);
        this.activeSheet.Rows[0].RowHeight = 0;
        this.activeSheet.Rows[1].RowHeight = this.LABELHEIGHT;
        this.activeSheet.Cells[1, 0, 1, 50].Merge(false, true, false);
        this.spread.Height += (double) this.LABELHEIGHT;
        this.activeSheet.Cells[1, 0].Text = ResourceHelper.GetString("TableStylesViewer_Label_Custom", false);
        this.activeSheet.Cells[1, 0].Font.Name = "Calibri";
      }
      // The slot column (2, 9, ..., 44) comes from the count. A later slot in a band reuses the
      // row of the previous custom preview, while a new band starts at count / 7 * 10 + 3. With 7
      // custom styles the eighth goes to row 13, column 2, after rows are inserted at 12.
      int column = this.customTables.Count % 7 * 7 + 2;
      int row = column != 2 ? this.customTables[this.customTables.Count - 1].Range.Row : this.customTables.Count / 7 * this.TABLEROWCOUNT + 3;
      if (this.customTables.Count % 7 == 0)
      {
        this.AddTableRowsColumn(true, row - 1, true);
        this.spread.Height += 50.0;
      }
      this.customTables.Add(this.CreateTable(new Reference(row, column, row + 6, column + 4), tableStyle));
      this.NotifyChange();
    }

    /// <summary>
    /// Sizes one slot's rows or columns from index, the slot's leading spacer. For rows it sets a
    /// spacer, eight 7-high rows of which the first pair and the last pair each show one row per
    /// the flags, and a closing spacer, ten rows in all; with insert those rows are inserted first.
    /// For columns it sets a spacer, five TABLECOLUMNWIDTH columns and a spacer.
    /// </summary>
    private void AddTableRowsColumn(bool row, int index, bool insert = false)
    {
      if (row)
      {
        if (insert)
          this.activeSheet.InsertRows(index, this.TABLEROWCOUNT);
        this.activeSheet.Rows[index].RowHeight = (double) this.BORDERTHICKNESS;
        this.activeSheet.Rows[index + 1, 0, index + 8, 0].RowHeight = (double) this.TABLEROWHEIGHT;
        if (this._showHeaderRow)
        {
          this.activeSheet.Rows[index + 1].RowHeight = (double) this.TABLEROWHEIGHT;
          this.activeSheet.Rows[index + 2].RowHeight = 0.0;
        }
        else
        {
          this.activeSheet.Rows[index + 1].RowHeight = 0.0;
          this.activeSheet.Rows[index + 2].RowHeight = (double) this.TABLEROWHEIGHT;
        }
        if (this._showTotalRow)
        {
          this.activeSheet.Rows[index + 7].RowHeight = 0.0;
          this.activeSheet.Rows[index + 8].RowHeight = (double) this.TABLEROWHEIGHT;
        }
        else
        {
          this.activeSheet.Rows[index + 7].RowHeight = (double) this.TABLEROWHEIGHT;
          this.activeSheet.Rows[index + 8].RowHeight = 0.0;
        }
        this.activeSheet.Rows[index + 9].RowHeight = (double) this.BORDERTHICKNESS;
      }
      else
      {
        this.activeSheet.Columns[index].ColumnWidth = (double) this.BORDERTHICKNESS;
        this.activeSheet.Columns[0, index + 1, 0, index + 5].ColumnWidth = (double) this.TABLECOLUMNWIDTH;
        this.activeSheet.Columns[index + 6].ColumnWidth = (double) this.BORDERTHICKNESS;
      }
    }

    /// <summary>
    /// Style name that OnExecuteHoveredItem receivers act on. It is null for the no-style slot and
    /// empty after the new or clear button or after a menu item runs.
    /// </summary>
    internal string ProcessingTableStyle { get; set; }

    /// <summary>
    /// Hover follows the pointer with noScroll set, so moving the mouse never scrolls.
    /// IsTableMouseHover is reset first and set again only when a slot is hit.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void spread_MouseMove(object sender, MouseEventArgs e)
    {
      if (this.safeScroll)
        return;
      Point position = e.GetPosition((IInputElement) this.spread);
      if (this._lastMouseX == position.X && this._lastMouseY == position.Y)
        return;
      this._lastMouseX = position.X;
      this._lastMouseY = position.Y;
      this.IsTableMouseHover = false;
      this.HitAtPoint(position, true);
    }

    public bool IsTableMouseHover
    {
      get => this._isTableMouseHover;
      set
      {
        this._isTableMouseHover = value;
        this.NotifyChange();
      }
    }

    /// <summary>
    /// Hides the hover frame, then hit tests the point in grid coordinates; a miss returns false
    /// with the frame hidden and the hovered name unchanged. On a hit it may scroll, and unless
    /// scrollOnly is set it moves the focused frame onto the slot, sets the tooltip and hovered
    /// name, and records _lastX/_lastY. Outside a context menu it also sets ProcessingTableStyle.
    /// </summary>
    private bool HitAtPoint(Point point, bool noScroll = false, bool scrollOnly = false)
    {
      int yOffset = 0;
      this.rectangle.Stroke = new SolidColorBrush(Colors.Transparent);
      this.rectangle.Width = 0.0;
      this.rectangle.Height = 0.0;
      point.Y += (double) yOffset;
      this.rectangle.Focusable = false;
      int x;
      int y;
      ITableStyle tableHovered;
      int builtInIndex;
      if (!this.IsHittestTable(point, out x, out y, out tableHovered, out builtInIndex))
        return false;
      if (!noScroll)
      {
        int slotTop = y - yOffset;
        int sectionTop = 0;
        // The section top is only needed for built-in slots and the no-style slot; a custom slot
        // keeps 0.
        if (tableHovered == null || tableHovered.BuiltIn)
        {
          // sectionTop is the top of the hovered item's section label. It is 0 for custom styles, and
          // for Light when no custom styles exist. Custom bands push it down, then 4 * 50 + 25
          // more reaches Medium, or 8 * 50 + 50 reaches Dark.
          if (this.customTables.Count > 0)
            sectionTop = this.LABELHEIGHT + (int) Math.Ceiling((double) this.customTables.Count / 7.0) * this.TABLEHEIGHT;
          if (builtInIndex >= 21)
          {
            if (builtInIndex < 49)
              sectionTop += 4 * this.TABLEHEIGHT + this.LABELHEIGHT * 1;
            else
              sectionTop += 8 * this.TABLEHEIGHT + this.LABELHEIGHT * 2;
          }
        }
        // With the frame the slot is 51 high. If its bottom is past the viewport, the slot is
        // scrolled so its bottom lines up: slot top 600 in a 400-high viewer gives offset 251. If
        // the section label is above the current offset, the viewer scrolls to the label. With
        // scrollOnly the viewport bottom is ActualHeight alone.
        double slotBottom = (double) (slotTop + 51);
        double actualHeight = this.spreadScroll.ActualHeight;
        double verticalOffset = scrollOnly ? 0.0 : this.spreadScroll.VerticalOffset;
        double viewportBottom = actualHeight + verticalOffset;
        bool belowViewport;
        if ((belowViewport = slotBottom > viewportBottom) || (double) sectionTop < this.spreadScroll.VerticalOffset)
        {
          // safeScroll and the stored pointer position keep spread_MouseMove from rehovering until
          // the pointer really moves over the parent.
          this.safeScroll = true;
          if (belowViewport)
            this.spreadScroll.ScrollToVerticalOffset((double) (slotTop + 51) - this.spreadScroll.ActualHeight);
          else
            this.spreadScroll.ScrollToVerticalOffset((double) sectionTop);
          Point mousePosition = Mouse.GetPosition((IInputElement) this.spread);
          this._lastMouseX = mousePosition.X;
          this._lastMouseY = mousePosition.Y;
        }
      }
      if (scrollOnly)
        return true;
      this.rectangle.Margin = new Thickness((double) x, (double) (y - yOffset), 0.0, 0.0);
      this.rectangle.Width = 69.0;
      this.rectangle.Height = 51.0;
      this.rectangle.Focusable = true;
      // Keyboard focus on the frame sends ProcessKeyDown into its frame branch.
      this.rectangle.Focus();
      Keyboard.Focus((IInputElement) this.rectangle);
      this.rectangle.Stroke = new SolidColorBrush(Colors.LightGray);
      this.IsTableMouseHover = true;
      ToolTip toolTip;
      if (this.rectangle.ToolTip == null)
      {
        EnhancedToolTip enhancedToolTip = new EnhancedToolTip();
        toolTip = enhancedToolTip;
        this.rectangle.ToolTip = (object) enhancedToolTip;
      }
      else
      {
        toolTip = (ToolTip) this.rectangle.ToolTip;
      }
      // A built-in style's tooltip numbers it from 1 within its category, so index 50 shows the
      // Dark text with 2; a custom style shows its name.
      if (tableHovered == null)
      {
        toolTip.Content = (object) ResourceHelper.GetString("TOOLTIP_TABLESTYLE_0", false);
        this._hoveredTableStyle = (string) null;
      }
      else if (builtInIndex != -1)
      {
        if (builtInIndex >= 49)
          toolTip.Content = (object) (ResourceHelper.GetString("TOOLTIP_TABLESTYLE_3", false) + (++builtInIndex - 49).ToString());
        else if (builtInIndex >= 21)
          toolTip.Content = (object) (ResourceHelper.GetString("TOOLTIP_TABLESTYLE_2", false) + (++builtInIndex - 21).ToString());
        else
          toolTip.Content = (object) (ResourceHelper.GetString("TOOLTIP_TABLESTYLE_1", false) + (++builtInIndex).ToString());
        this._hoveredTableStyle = tableHovered.Name;
      }
      else
      {
        toolTip.Content = (object) tableHovered.Name;
        this._hoveredTableStyle = tableHovered.Name;
      }
      this._lastX = x;
      this._lastY = y;
      if (!this.isContextMenuOpen)
        this.ProcessingTableStyle = this._hoveredTableStyle;
      return true;
    }

    /// <summary>
    /// Maps a grid point to a slot, with x required to fall in [20, 496), seven 68-wide columns
    /// from 20. Y is walked down the sections: the Custom label and bands when custom styles exist,
    /// then the Light label and four bands, the Medium label and four bands, and the Dark label and
    /// two bands. A point on a label returns false. tableX/tableY get the slot's top-left, built
    /// from the same label and band heights.
    /// </summary>
    private bool IsHittestTable(
      Point point,
      out int tableX,
      out int tableY,
      out ITableStyle tableHovered,
      out int builtInIndex)
    {
      tableHovered = (ITableStyle) null;
      tableX = 0;
      tableY = 0;
      builtInIndex = -1;
      bool inLight = false;
      int slotsLeft = 20;
      tableX = slotsLeft;
      if (point.X < (double) slotsLeft || point.X >= 496.0)
        return false;
      int slotColumn = (int) ((point.X - 20.0) / 68.0);
      int slotLeft = slotColumn * 68 + 20;
      tableX = slotLeft;
      if (this.customTables.Count > 0)
      {
        int customTop = 0;
        if (point.Y < (double) this.LABELHEIGHT)
          return false;
        point.Y -= (double) this.LABELHEIGHT;
        tableY = tableY + this.LABELHEIGHT;
        int customBandsHeight;
        // For example, with 9 custom styles the bands span 100. y = 100 is 75 after the label,
        // which is band 1, and x = 100 is column 1, giving index 8.
        if (point.Y < (double) (customBandsHeight = customTop + (int) Math.Ceiling((double) this.customTables.Count / 7.0) * this.TABLEHEIGHT))
        {
          int customBand = (int) (point.Y / (double) this.TABLEHEIGHT);
          tableY = tableY + customBand * this.TABLEHEIGHT;
          int index = customBand * 7 + slotColumn;
          if (index >= this.customTables.Count)
            return false;
          tableHovered = this.customTables[index].TableStyle;
          return true;
        }
        tableY = tableY + customBandsHeight;
        point.Y -= (double) customBandsHeight;
      }
      if (tableHovered == null)
      {
        int builtInTop = 0;
        if (point.Y < (double) this.LABELHEIGHT)
          return false;
        point.Y -= (double) this.LABELHEIGHT;
        tableY = tableY + this.LABELHEIGHT;
        int lightEnd;
        // Light spans 0-200 after its label. Beyond it, each label is subtracted from point.Y but
        // the band heights are not, so Medium falls in 200-400 and Dark in 400-500, and the band
        // index keeps counting across sections.
        if (point.Y < (double) (lightEnd = builtInTop + this.TABLEHEIGHT * 4))
        {
          inLight = true;
        }
        else
        {
          if (point.Y >= (double) lightEnd && point.Y < (double) (lightEnd + this.LABELHEIGHT))
            return false;
          point.Y -= (double) this.LABELHEIGHT;
          tableY = tableY + this.LABELHEIGHT;
          int mediumEnd;
          if (point.Y >= (double) (mediumEnd = lightEnd + this.TABLEHEIGHT * 4))
          {
            if (point.Y >= (double) mediumEnd && point.Y < (double) (mediumEnd + this.LABELHEIGHT))
              return false;
            point.Y -= (double) this.LABELHEIGHT;
            tableY = tableY + this.LABELHEIGHT;
            int darkEnd;
            if (point.Y >= (double) (darkEnd = mediumEnd + this.TABLEHEIGHT * 2))
            {
              if (point.Y >= (double) darkEnd && point.Y < (double) (darkEnd + this.LABELHEIGHT))
                return false;
              point.Y -= (double) this.LABELHEIGHT;
              tableY = tableY + this.LABELHEIGHT;
            }
          }
        }
        int bandIndex = (int) (point.Y / (double) this.TABLEHEIGHT);
        int bandTop = bandIndex * this.TABLEHEIGHT;
        tableY = tableY + bandTop;
        // Slot indexes count seven per band from the no-style slot 0. Light holds its 21 styles in
        // slots 1-21 and leaves 22-27 empty, so index 21 or more inside Light misses, and later
        // sections subtract those six. Medium's first slot 28 gives 28 - 1 - 6 = 21 and Dark's
        // first slot 56 gives 49.
        int slotIndex = bandIndex * 7 + slotColumn;
        if (slotIndex == 0)
        {
          tableHovered = (ITableStyle) null;
        }
        else
        {
          int styleValue;
          if ((styleValue = slotIndex - 1) >= 21)
          {
            if (inLight)
              return false;
            styleValue -= 6;
          }
          if (styleValue >= this.builtInTables.Length)
            return false;
          builtInIndex = styleValue;
          // The preview's style name is KEY plus the original name, so the prefix is removed to
          // look up the workbook's style.
          tableHovered = this.activeSheet.Workbook.TableStyles[this.builtInTables[styleValue].TableStyle.Name.Remove(0, this.KEY.Length)];
        }
      }
      return true;
    }

    /// <summary>
    /// Starts at the top of the gallery with focus on the selection frame, which is not the hover
    /// frame, so ProcessKeyDown begins in its last branch.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.spreadScroll.ScrollToTop();
      this.selectionRectangle.Focus();
    }

    /// <summary>
    /// Hover is cleared only when the pointer leaves at or below the viewer's height. HitAtPoint at
    /// (0, 0) misses because x is under 20, which hides the frame but keeps the hovered name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void Border_MouseLeave(object sender, MouseEventArgs e)
    {
      if (e.GetPosition((IInputElement) this).Y < this.spreadScroll.ActualHeight)
        return;
      this.HitAtPoint(new Point(0.0, 0.0));
    }

    /// <summary>
    /// Focus follows the pointer onto a button, which sends ProcessKeyDown into its button branch.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void Button_MouseEnter(object sender, MouseEventArgs e) => (sender as UIElement).Focus();

    /// <summary>
    /// Showing totals shrinks each table without totals to rows Row..Row+4, then turns totals on
    /// and fills the totals row with SPECIAL_CHAR. Hiding them turns totals off first and then
    /// sizes the table to Row..Row+5.
    /// </summary>
    private void ShowTotal(bool show)
    {
      if (show)
      {
        for (int index = 0; index < this.activeSheet.Tables.Count; ++index)
        {
          ITable table = this.activeSheet.Tables[index];
          if (!table.ShowTotals)
          {
            IRange range = table.Range;
            table.Resize(this.activeSheet.Range(new Reference(range.Row, range.Column, range.Row + 4, range.Column2)));
            this.activeSheet.Range(new Reference(range.Row + 5, range.Column, range.Row + 5, range.Column2));
            table.ShowTotals = true;
            if (table.TotalsRowRange != null)
              table.TotalsRowRange.Value = (object) this.SPECIAL_CHAR;
          }
        }
      }
      else
      {
        for (int index = 0; index < this.activeSheet.Tables.Count; ++index)
        {
          ITable table = this.activeSheet.Tables[index];
          if (table.ShowTotals)
          {
            IRange range = table.Range;
            table.ShowTotals = false;
            table.Resize(this.activeSheet.Range(new Reference(range.Row, range.Column, range.Row + 5, range.Column2)));
          }
        }
      }
    }

    /// <summary>
    /// The wheel is handled here and scrolls spreadScroll by a third of the delta, so a delta of
    /// 120 lowers the offset by 40, toward the top.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void spread_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      e.Handled = true;
      this.spreadScroll.ScrollToVerticalOffset(this.spreadScroll.VerticalOffset - (double) (e.Delta / 3));
    }

    /// <summary>
    /// Clears the hovered and processing names before raising Duplicate, so receivers see an empty
    /// name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void newButton_Click(object sender, RoutedEventArgs e)
    {
      this._hoveredTableStyle = (string) null;
      this.ProcessingTableStyle = string.Empty;
      EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
      if (onExecuteHoveredItem == null)
        return;
      onExecuteHoveredItem((object) NamedStyleModifyAction.Duplicate, new EventArgs());
    }

    /// <summary>
    /// Raises ApplyModify with an empty ProcessingTableStyle, unlike a click on a slot, which
    /// passes the hovered name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    private void clearButton_Click(object sender, RoutedEventArgs e)
    {
      this._hoveredTableStyle = (string) null;
      this.ProcessingTableStyle = string.Empty;
      EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
      if (onExecuteHoveredItem == null)
        return;
      onExecuteHoveredItem((object) NamedStyleModifyAction.ApplyModify, new EventArgs());
    }

    /// <summary>
    /// Handles keys in three focus states. With the hover frame focused, Enter raises ApplyModify
    /// and the arrows move from the last hovered slot. With the new or clear button focused, Down
    /// and Up jump into the gallery and nothing else runs. Otherwise Enter or Escape raise action
    /// -1 and the arrows start from the selection frame.
    /// </summary>
    internal void ProcessKeyDown(object sender, KeyEventArgs e)
    {
      if (this.rectangle.IsFocused)
      {
        if (e.Key == Key.Enter)
        {
          EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
          if (onExecuteHoveredItem != null)
            onExecuteHoveredItem((object) NamedStyleModifyAction.ApplyModify, new EventArgs());
        }
        // The recorded pointer position stops a still mouse from taking hover back after a key
        // moves it.
        Point position = Mouse.GetPosition((IInputElement) this.spread);
        this._lastMouseX = position.X;
        this._lastMouseY = position.Y;
        e.Handled = true;
      }
      else if (this.clearButton.IsFocused || this.newButton.IsFocused)
      {
        if (e.Key == Key.Down && (this.clearButton.IsFocused || !this.clearButton.IsEnabled && this.newButton.IsFocused))
        {
          e.Handled = true;
          // (30, 30) lies in the first slot: the first custom preview when custom styles exist,
          // otherwise the no-style slot.
          this.HitAtPoint(new Point(30.0, 30.0));
        }
        if (e.Key != Key.Up || !this.newButton.IsFocused)
          return;
        e.Handled = true;
        // Targets a point 25 above the bottom of the content; with no custom styles, 585 - 25 =
        // 560 falls in the second Dark band.
        this.HitAtPoint(new Point(30.0, (double) (this.SpreadHeight - this.PADDING)));
        return;
      }
      else
      {
        if (e.Key == Key.Enter || e.Key == Key.Escape)
        {
          EventHandler<EventArgs> onExecuteHoveredItem = this.OnExecuteHoveredItem;
          if (onExecuteHoveredItem != null)
            onExecuteHoveredItem((object) (NamedStyleModifyAction) (-1), new EventArgs());
        }
        this._lastX = (int) this.selectionRectangle.Margin.Left;
        this._lastY = (int) this.selectionRectangle.Margin.Top;
        e.Handled = true;
      }
      // -1 means no slot has been hovered yet, so the arrows do nothing.
      if (this._lastX == -1 || this._lastY == -1)
        return;
      // wrapX = 7 * 68 + 25 = 501 lies past the last slot; the Left search restarts from it, and
      // the Right search restarts from 0.
      int wrapX = 68 * 7 + this.PADDING;
      switch (e.Key)
      {
        case Key.Tab:
          break;
        // Tries the slot to the left and, on a miss, keeps stepping 68 left, wrapping from below 0
        // to wrapX, until a slot is hit. From x = 20 the try at -48 misses, _lastX becomes 501,
        // and the try at 433 hits slot 6 of the same band; empty slots are skipped the same way.
        case Key.Left:
          if (this.HitAtPoint(new Point((double) (this._lastX - 68), (double) this._lastY)))
            break;
          do
          {
            this._lastX -= 68;
            if (this._lastX < 0)
              this._lastX = wrapX;
          }
          while (!this.HitAtPoint(new Point((double) (this._lastX - 68), (double) this._lastY)));
          break;
        // Steps up one band height at a time until a slot is hit, crossing section labels and
        // empty slots. Once _lastY drops below the label height, the key goes back unhandled to
        // OnPreviewKeyDown and the search stops.
        case Key.Up:
          if (this.HitAtPoint(new Point((double) this._lastX, (double) (this._lastY - this.TABLEHEIGHT))))
            break;
          do
          {
            this._lastY -= this.TABLEHEIGHT;
            if (this._lastY < this.LABELHEIGHT)
            {
              e.Handled = false;
              this.OnPreviewKeyDown(e);
              break;
            }
          }
          while (!this.HitAtPoint(new Point((double) this._lastX, (double) (this._lastY - this.TABLEHEIGHT))));
          break;
        // Mirrors Left: from the last slot (x = 428) the tries at 496 and 564 miss, _lastX wraps
        // to 0, and the try at 68 hits slot 0.
        case Key.Right:
          if (this.HitAtPoint(new Point((double) (this._lastX + 68), (double) this._lastY)))
            break;
          do
          {
            this._lastX += 68;
            if (this._lastX > wrapX)
              this._lastX = 0;
          }
          while (!this.HitAtPoint(new Point((double) (this._lastX + 68), (double) this._lastY)));
          break;
        // Mirrors Up; once _lastY passes SpreadHeight, the key goes back unhandled to
        // OnPreviewKeyDown and the search stops.
        case Key.Down:
          if (this.HitAtPoint(new Point((double) this._lastX, (double) (this._lastY + this.TABLEHEIGHT))))
            break;
          do
          {
            this._lastY += this.TABLEHEIGHT;
            if (this._lastY > this.SpreadHeight)
            {
              e.Handled = false;
              this.OnPreviewKeyDown(e);
              break;
            }
          }
          while (!this.HitAtPoint(new Point((double) this._lastX, (double) (this._lastY + this.TABLEHEIGHT))));
          break;
        // Keys other than Tab and the arrows stay unhandled for other handlers.
        default:
          e.Handled = false;
          break;
      }
    }

    /// <summary>
    /// Hides the hover frame, because (0, 0) never hits a slot; the hovered name is kept.
    /// </summary>
    internal void ResetHoverStyle() => this.HitAtPoint(new Point(0.0, 0.0));

    /// <summary>
    /// A right press first moves hover to the pressed slot, so the context menu that opens next
    /// reads that slot's name. Inside the viewer height, a press that hits no slot returns without
    /// calling the base handler.
    /// </summary>
    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
      Point position = e.GetPosition((IInputElement) this.spread);
      if (position.Y <= this.spreadScroll.ActualHeight && !this.HitAtPoint(position))
        return;
      base.OnMouseRightButtonDown(e);
    }
  }
}
