/*
 * Implements a WPF sort dialog body that lets the user build an ordered list of sort levels over a
 * worksheet range, an existing sort, an auto filter or a table, and then applies them. Each level
 * is a CustomSortItem holding indices into the column names, the sort-on captions and an order
 * list, plus the fill, font color or icon chosen for color and icon sorts. The constructors store
 * the target and build the caption arrays. InitializeOrientation then fills a lazily populated
 * per-column FilterData cache, the column names and the first levels, loading fields from a
 * matching existing sort. Button, key and combobox handlers edit the levels and call
 * SynchronizeSortItem, which reads that cache through GetFilterColumnData to pick order lists and
 * default colors; Execute validates the levels and runs them as one RangeMultiSortCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using Color = GrapeCity.Spreadsheet.Color;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// CustomSortControl.xaml 的相互作用逻辑
    /// </summary>
    internal partial class CustomSortControl : UserControl, IDialogControl, INotifyPropertyChanged
    {
        #region Custom Sort Item

        /// <summary>
        /// Names the part of a level that changed when SynchronizeSortItem is called; only Column
        /// and SortOn trigger recalculation, while Order falls through to a plain change
        /// notification.
        /// </summary>
        public enum ChangeState
        {
            Column,
            SortOn,
            Order
        }

        /// <summary>
        /// One row of the dialog, i.e. one sort level. SortBySelectedIndex indexes the column names
        /// (-1 means no column), SortOnSelectedIndex indexes SORT_ON (0 values, 1 cell color, 2
        /// font color, 3 icon), SortOrderSelectedIndex indexes SortOrderList, and SourceItem holds
        /// the chosen Fill, Color or CfIcon for color and icon sorts. The backing fields are public
        /// so the outer control can set them without raising notifications.
        /// </summary>
        public class CustomSortItem : INotifyPropertyChanged
        {
            #region field

            private readonly String _SORTBY;
            private readonly String _THENBY;
            private readonly String _AUTOMATIC;
            private readonly String _NOCELLCOLOR;
            private readonly String _NOICON;

            #endregion
            #region constructor

            public CustomSortItem()
            {
                // Localized captions are read once per item so the computed properties below can
                // return them without further resource lookups.
                _SORTBY = ResourceManagers.CustomSort.GetString("SortBy");
                _THENBY = ResourceManagers.CustomSort.GetString("ThenBy");
                _AUTOMATIC = ResourceManagers.CustomSort.GetString("Order_Automatic");
                _NOCELLCOLOR = ResourceManagers.CustomSort.GetString("Order_NoCellColor");
                _NOICON = ResourceManagers.CustomSort.GetString("Order_NoCellICon");
            }

            #endregion
            #region method

            /// <summary>
            /// Builds a new level from a column's FilterData and the caption arrays. Known data
            /// selects column 0 and the order list matching the type (Text uses AZ, Number uses LS,
            /// Date uses ON); any other known type leaves SortOrderList unassigned. Sort-on and
            /// order start at index 0 and no source item is chosen.
            /// </summary>
            public static CustomSortItem CreateInstance(FilterData data, string[] SORTON, string[] AZ, string[] LS, string[] ON)
            {
                if (data.Type != FilterDataType.Unknown)
                {
                    var item = new CustomSortItem();
                    item.SortBySelectedIndex = 0;

                    // The switch also records the data type in _dataType, which
                    // SynchronizeSortItem later compares against the column's current type to
                    // decide whether the order list must be replaced.
                    switch (item._dataType = data.Type)
                    {
                        case FilterDataType.Text:
                            item.SortOrderList = AZ; break;
                        case FilterDataType.Number:
                            item.SortOrderList = LS; break;
                        case FilterDataType.Date:
                            item.SortOrderList = ON; break;
                    }
                    item.SortOnSelectedIndex = 0;
                    item.SortOrderSelectedIndex = 0;
                    item.SourceItem = null;
                    return item;
                }
                else
                {
                    // Unknown data means no column can be preselected, so SortBySelectedIndex is
                    // -1 and the A-to-Z list is shown; Execute refuses to run while any level
                    // keeps -1.
                    return new CustomSortItem() { SortOrderList = AZ, SortBySelectedIndex = -1, SortOnSelectedIndex = 0, SortOrderSelectedIndex = 0 };
                }
            }

            #endregion

            #region dataType

            /// <summary>
            /// Data type the current SortOrderList was chosen for; SynchronizeSortItem updates it
            /// whenever it swaps the list for a values sort.
            /// </summary>
            public FilterDataType _dataType;

            #endregion
            #region SORTBYTHENBY

            /// <summary>
            /// Caption for the row's leading label: the first level shows the "sort by" text, every
            /// later level the "then by" text. The flag it reads is kept up to date by
            /// CustomSortItems_CollectionChanged.
            /// </summary>
            public String SORTBYTHENBY
            {
                get
                {
                    return _isFirstItemOfList ? _SORTBY : _THENBY;
                }
            }

            #endregion
            #region IsFirstItemOfList

            public bool _isFirstItemOfList;
            public bool IsFirstItemOfList
            {
                get
                {
                    return this._isFirstItemOfList;
                }
                set
                {
                    this._isFirstItemOfList = value;
                    // NotifyChange raises PropertyChanged with a null name, which WPF treats as
                    // "all properties changed", so dependent read-only values such as SORTBYTHENBY
                    // are refreshed too.
                    this.NotifyChange();
                }
            }
            #endregion

            #region SortOnSelectedIndex

            /// <summary>
            /// Position in SORT_ON and ENUM_SORTON; the same 0–3 numbering is used by every switch
            /// in this control and by Execute to choose the command overload.
            /// </summary>
            public int _sortOnSelectedIndex;
            public int SortOnSelectedIndex
            {
                get { return _sortOnSelectedIndex; }
                set
                {
                    _sortOnSelectedIndex = value;
                    this.NotifyChange();
                }
            }
            #endregion
            #region SortOrderSelectedIndex

            /// <summary>
            /// Execute maps this index through ENUM_SORTORDER, so 0 becomes Ascending and 1
            /// Descending; for color and icon levels 0 is the "on top" entry of TOP_BOTTM.
            /// </summary>
            public int _sortOrderSelectedIndex;
            public int SortOrderSelectedIndex
            {
                get
                {
                    return _sortOrderSelectedIndex;
                }
                set
                {
                    _sortOrderSelectedIndex = value;
                    this.NotifyChange();
                }
            }
            #endregion
            #region SortBySelectedIndex

            /// <summary>
            /// The backing field is written directly by LoadSortData and read directly by
            /// HasHeaderCheckbox_Click, bypassing the notification the setter raises.
            /// </summary>
            public int _sortBySelectedIndex;
            public int SortBySelectedIndex
            {
                get
                {
                    return _sortBySelectedIndex;
                }
                set
                {
                    _sortBySelectedIndex = value;
                    this.NotifyChange();
                }
            }

            #endregion
            #region SortOrderList

            /// <summary>
            /// Captions shown in the order combobox; replaced by SynchronizeSortItem whenever the
            /// sort-on choice or the column's data type changes.
            /// </summary>
            public string[] _sortOrderList;
            public string[] SortOrderList
            {
                get
                {
                    return _sortOrderList;
                }
                set
                {
                    _sortOrderList = value;
                    this.NotifyChange();
                }
            }
            #endregion

            #region SourceItem

            /// <summary>
            /// Fill for a cell color level, Color for a font color level, CfIcon for an icon level;
            /// null or a "none" sentinel counts as empty in isEmptySourceItem.
            /// </summary>
            public object _sourceItem;
            public object SourceItem
            {
                get
                {
                    return _sourceItem;
                }
                set
                {
                    _sourceItem = value;
                    this.NotifyChange();
                }
            }
            #endregion

            #region SelectedSortConditionContent

            /// <summary>
            /// True when nothing visible is selected: null, the no-fill fill, an undefined color or
            /// the no-icon value.
            /// </summary>
            private bool isEmptySourceItem
            {
                get
                {
                    if (SourceItem == null
                        || SourceItem is Fill && (Fill)SourceItem == Fill.NoFill
                        || SourceItem is Color && ((Color)SourceItem).IsNoDefinedColor()
                        || SourceItem is CfIcon && ((CfIcon)SourceItem).IsNoIcon()
                        )
                        return true;
                    return false;
                }
            }

            /// <summary>
            /// Text displayed in place of a swatch when the source item is empty, and an empty
            /// string otherwise. The caption depends on the sort-on index: 1 gives "no cell color",
            /// 2 gives "automatic", and 0, 3 or any other value give "no icon".
            /// </summary>
            public string SelectedSortConditionContent
            {
                get
                {
                    if (!isEmptySourceItem)
                        return string.Empty;
                    switch (SortOnSelectedIndex)
                    {
                        case 0:
                        default:
                            return _NOICON;
                        case 1:
                            return _NOCELLCOLOR;
                        case 2:
                            return _AUTOMATIC;
                    }
                }
            }
            /// <summary>
            /// Tells the template what to draw: 0 for an empty selection, 2 for an icon and 1 for
            /// any other non-empty item, i.e. a fill or a color. The else belongs to the inner if.
            /// </summary>
            public int SelectionIsColor
            {
                get
                {
                    if (!isEmptySourceItem)
                        if (SourceItem is CfIcon)
                            return 2;
                        else
                            return 1;
                    return 0;
                }
            }
            #endregion

            #region IsPopupShown

            /// <summary>
            /// Plain auto-property with no notification of its own; every handler that changes it
            /// calls NotifyChange afterwards so the popup binding updates.
            /// </summary>
            public bool IsPopupShown { get; set; }

            #endregion

            #region PropertyChange

            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyChange()
            {
                PropertyChangedEventHandler h = this.PropertyChanged;
                if (h != null)
                    h(this, new PropertyChangedEventArgs(null));
            }

            #endregion
        }

        /// <summary>
        /// Collection of levels whose order is the sort priority. It carries its own SelectedIndex
        /// with a separate PropertyChange event, independent of the collection change notifications
        /// inherited from ObservableCollection.
        /// </summary>
        public class CustomSortItemList : ObservableCollection<CustomSortItem>
        {
            private int _selectedIndex;
            public int SelectedIndex
            {
                get
                {
                    return this._selectedIndex;
                }
                set
                {
                    this._selectedIndex = value;
                    this.NotifyChange();
                }
            }

            #region PropertyChange

            public event PropertyChangedEventHandler PropertyChange;

            public void NotifyChange()
            {
                PropertyChangedEventHandler h = this.PropertyChange;
                if (h != null)
                    h(this, new PropertyChangedEventArgs(null));
            }

            #endregion
        }

        #endregion
        #region CustomSortControl

        #region SORT_BY

        /// <summary>
        /// Sort-on captions in the same order as ENUM_SORTON, so a combobox index can be used
        /// directly as an ENUM_SORTON index.
        /// </summary>
        public string[] SORT_ON { get; set; }

        #endregion
        #region CustomSortItems

        /// <summary>
        /// Levels bound to listView1; index 0 is the primary sort key, and Execute passes true for
        /// the first level only.
        /// </summary>
        public CustomSortItemList CustomSortItems { get; set; }

        #endregion

        #region ColumnSource
        /// <summary>
        /// Names shown in the "sort by" combobox. Index i corresponds to _filterColumnDatas[i] and
        /// to a level's SortBySelectedIndex. UpdateColumnSource assigns the backing field directly,
        /// so callers must raise NotifyChange themselves to refresh the binding.
        /// </summary>
        private string[] _columnSource;
        public string[] ColumnSource
        {
            get
            {
                return _columnSource;
            }
            set
            {
                _columnSource = value;
                this.NotifyChange();
            }
        }
        #endregion

        #region SORTBYTHENBYMAXWIDTH

        /// <summary>
        /// Width reserved for the "sort by"/"then by" label column; zero until UserControl_Loaded
        /// measures both captions.
        /// </summary>
        public double _sortByThenByMaxWidth = 0;
        public double SORTBYTHENBYMAXWIDTH
        {
            get
            {
                return this._sortByThenByMaxWidth;
            }
        }
        #endregion

        #region PropertyChange

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with a null name for the whole control, which is the DataContext,
        /// so every binding on it, including ColumnSource and SORTBYTHENBYMAXWIDTH, is re-read.
        /// </summary>
        public void NotifyChange()
        {
            PropertyChangedEventHandler h = this.PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(null));
        }

        #endregion

        #region constructor



        /// <summary>
        /// Sorts a plain range with no existing sort, case-insensitive and top to bottom. Each
        /// public constructor forwards to the internal one and only then updates the header
        /// checkbox, because the checkbox and the fields it reads exist only after that constructor
        /// has run.
        /// </summary>
        public CustomSortControl(Worksheet worksheet, BelnoRex spread, Reference range)
            : this(worksheet, range, null, spread, null, false, SortOrientation.ByColumn, null)
        {
            UpdateHeaderCheckboxEnabled();
        }

        /// <summary>
        /// Uses the auto filter's range and its Sort settings; with an auto filter the header
        /// checkbox ends up checked but disabled.
        /// </summary>
        public CustomSortControl(Worksheet worksheet, BelnoRex spread, AutoFilter sourceFilter)
            : this(worksheet,sourceFilter.Range, sourceFilter.Sort, spread, sourceFilter, sourceFilter.Sort.MatchCase, sourceFilter.Sort.Orientation)
        {
            UpdateHeaderCheckboxEnabled();
        }

        public CustomSortControl(Worksheet worksheet, BelnoRex spread, Sort sort)
            : this(worksheet, sort.Range, sort, spread, null, sort.MatchCase, sort.Orientation)
        {
            UpdateHeaderCheckboxEnabled();
        }

        /// <summary>
        /// Uses the table's range and Sort; the table is passed so column names come from the
        /// table's columns.
        /// </summary>
        public CustomSortControl(Worksheet worksheet, BelnoRex spread, Table table)
            : this(worksheet, table.Range, table.Sort, spread, null, table.Sort.MatchCase, table.Sort.Orientation, table)
        {
            UpdateHeaderCheckboxEnabled();
        }

        /// <summary>
        /// The header option is editable only for a plain range or sort that spans more than one
        /// row and is sorted top to bottom. Tables and auto filters have their header fixed, and
        /// left-to-right sorts have no header row.
        /// </summary>
        private void UpdateHeaderCheckboxEnabled()
        {
            HasHeaderCheckbox.IsEnabled = _table == null && _autoFilter == null && _range.RowCount > 1 && _sortOrientation != SortOrientation.ByRow;
        }

        /// <summary>
        /// A disabled checkbox counts as unchecked whatever it displays, so for tables, auto
        /// filters and row sorts GetFilterColumnData, UpdateColumnSource and Execute treat the
        /// range as having no header row to skip.
        /// </summary>
        private bool GetHeaderCheckboxCheckedState()
        {
            return HasHeaderCheckbox.IsEnabled ? HasHeaderCheckbox.IsChecked.GetValueOrDefault() : false;
        }
        #region field

        /// <summary>
        /// Cache of filter data per sort key: one entry per column, or per row for left-to-right
        /// sorts. InitializeOrientation fills every slot with one shared empty Unknown instance,
        /// and GetFilterColumnData replaces slots on first use.
        /// </summary>
        private FilterData[] _filterColumnDatas;



        /// <summary>
        /// Spreadsheet view whose selection and active cell are adjusted by UpdateSpreadSelection
        /// and which is passed to the color pickers.
        /// </summary>
        private BelnoRex _spread;

        private Sort _sort;

        private Reference _range;

        private Worksheet _worksheet;

        private AutoFilter _autoFilter;

        private Table _table;

        private bool _isCaseSensative;

        private SortOrientation _sortOrientation;

        private Visibility _listviewScrollBar = Visibility.Collapsed;

        /// <summary>
        /// Dialog hosting this control, set in AttachToDialogWindow and used as owner of the
        /// options dialog.
        /// </summary>
        private DesignerDialogBase _containingDialog;

        /// <summary>
        /// Font color used as the source item and as the only picker entry when a column's filter
        /// data is Unknown.
        /// </summary>
        private readonly Color DEFAULTFONTCOLOR;

        private readonly Fill DEFAULTFILLCOLOR;

        #endregion

        /// <summary>
        /// Central constructor. The fields must be stored before InitializeOrientation, which reads
        /// _range, _sortOrientation and _sort, and InitializeComponent must run before it because
        /// it uses listView1 and the column headers.
        /// </summary>
        internal CustomSortControl
            (
            Worksheet worksheet,
            Reference range,
            Sort sort,
            BelnoRex spread,
            AutoFilter autofilter,
            bool isCaseSensative,
            SortOrientation sortOrientation,
            Table table = null
            )
        {
            // Added before InitializeComponent, so the entry is already in the control's resources
            // while the component is loaded.
            Resources.Add("ConverterProvider", new object[] { spread.SharedObjects, 22 });
            // The font family depends on the current culture's LCID; UserControl_Loaded measures
            // the label captions with the same font.
            this.FontFamily = new FontFamily(CultureInfo.CurrentCulture.LCID == 1041 ? "Yu Gothic UI" : "Calibri");
            this._sort = sort;
            this._spread = spread;
            this._autoFilter = autofilter;
            this._table = table;
            this._isCaseSensative = isCaseSensative;
            this._sortOrientation = sortOrientation;
            this._worksheet = worksheet;
            this._range = range;

            // The handler is attached before any level is added, so the first level added by
            // InitializeOrientation is already flagged as first.
            CustomSortItems = new CustomSortItemList();

            CustomSortItems.CollectionChanged += CustomSortItems_CollectionChanged;

            // Caption order must match ENUM_SORTON below and the 0–3 cases used throughout the
            // control.
            SORT_ON = new string[]{
                    ResourceManagers.CustomSort.GetString("SortOn_CellValues"),
                    ResourceManagers.CustomSort.GetString("SortOn_CellColor"),
                    ResourceManagers.CustomSort.GetString("SortOn_FontColor"),
                    ResourceManagers.CustomSort.GetString("SortOn_ConditionalFormattingIcon")
                };


            // Order captions for cell color, font color and icon levels, where a level places the
            // chosen item on top or at the bottom.
            TOP_BOTTM = new string[]{
                    ResourceManagers.CustomSort.GetString("Order_OnTop"),
                    ResourceManagers.CustomSort.GetString("Order_OnBottom")
                };


            LEFT_RIGHT = new string[]{
                    ResourceManagers.CustomSort.GetString("Order_OnLeft"),
                    ResourceManagers.CustomSort.GetString("Order_OnRight")
                };

            // Index 0 (smallest to largest) maps to Ascending through ENUM_SORTORDER, index 1 to
            // Descending; A_Z and OLD_NEW follow the same layout.
            LARGE_SMALL = new string[]{
                    ResourceManagers.CustomSort.GetString("Order_SmallestToLargest"),
                    ResourceManagers.CustomSort.GetString("Order_LargestToSmallest")
                };


            A_Z = new string[]{
                    ResourceManagers.CustomSort.GetString("Order_AZ"),
                    ResourceManagers.CustomSort.GetString("Order_ZA")
                };


            OLD_NEW = new string[]{
                    ResourceManagers.CustomSort.GetString("Order_OldNew"),
                    ResourceManagers.CustomSort.GetString("Older_NewOld")
                };

            // Parallel to SORT_ON: Execute converts SortOnSelectedIndex to a SortOn value through
            // this array.
            ENUM_SORTON = new[] { SortOn.Text, SortOn.CellColor, SortOn.FontColor, SortOn.ConditionalFormattingIcon };



            ENUM_SORTORDER = new[] { SortOrder.Ascending, SortOrder.Descending };


            // Read once here and added to the fixed margin whenever the vertical scrollbar is
            // visible in the column width calculations.
            SCROLLBARWIDTH = SystemParameters.VerticalScrollBarWidth;

            InitializeComponent();

            // Builds the filter data cache, the column names and the initial levels, loading
            // fields from _sort when it has any in the same orientation.
            InitializeOrientation(true);
            // Checked for auto filters, tables and sorts whose Header is Yes;
            // GetHeaderCheckboxCheckedState still ignores it while the checkbox is disabled.
            HasHeaderCheckbox.IsChecked = autofilter != null ||
                table != null ||
                this._sort != null && this._sort.Header == YesNoGuess.Yes;

            // Reflects the header choice in the spreadsheet selection; UpdateSpreadSelection does
            // nothing for auto filters and tables.
            UpdateSpreadSelection(HasHeaderCheckbox.IsChecked.GetValueOrDefault());

            AddLevelButtonText.Text = ResourceManagers.CustomSort.GetString("AddLevel");
            DeleteLevelButtonText.Text = ResourceManagers.CustomSort.GetString("DeleteLevel");
            CopyLevelButtonText.Text = ResourceManagers.CustomSort.GetString("CopyLevel");
            OptionsButton.Content = ResourceManagers.CustomSort.GetString("Option");
            HasHeaderCheckbox.Content = ResourceManagers.CustomSort.GetString("MyDataHasHeaders");
            listview_Order.Header = ResourceManagers.CustomSort.GetString("OrderHeader");
            listview_SortOn.Header = ResourceManagers.CustomSort.GetString("SortOnHeader");
            MoveUpButton.ToolTip = new EnhancedToolTip() { Content = ResourceManagers.CustomSort.GetString("MoveUpTooltip") };
            MoveDownButton.ToolTip = new EnhancedToolTip() { Content = ResourceManagers.CustomSort.GetString("MoveDownTooltip") };
            DEFAULTFILLCOLOR = new Fill(Color.FromKnownColor(GrapeCity.Core.KnownColor.White));
            DEFAULTFONTCOLOR = Color.FromKnownColor(GrapeCity.Core.KnownColor.Black);

            // Delete removes the selected level and Ctrl+Up or Ctrl+Down reorder it, from anywhere
            // inside the control.
            KeyDown += OnButtonKeyDown;
            // All bindings resolve against this control, so ColumnSource, CustomSortItems and the
            // caption arrays are bound by name.
            DataContext = this;
        }


        /// <summary>
        /// Delete is not marked handled and keeps routing; the Ctrl combinations reuse the move
        /// button handlers and are marked handled so the list does not also move its selection.
        /// </summary>
        private void OnButtonKeyDown(object sender, KeyEventArgs e)
        {
            #region Del Key
            if (e.Key == Key.Delete)
            {
                DeleteSelectedItem();
            }
            #endregion Del Key

            #region CTRL UP OR DOWN
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.Up)
                {
                    MoveUpButton_Click(null, null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    MoveDownButton_Click(null, null);
                    e.Handled = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Keeps IsFirstItemOfList true only on index 0 so the first row reads "sort by". An insert
        /// at 0 makes the new item first and demotes the old one now at 1; a removal at 0 promotes
        /// the new head; a move to index 0 or 1 covers the one-step moves done by the up and down
        /// buttons. After a Move there are at least two items, so temp[1] exists.
        /// </summary>
        private void CustomSortItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CustomSortItemList temp = sender as CustomSortItemList;
            if (temp != null && temp.Count > 0)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Covers inserting at 0 and appending the second item; in both cases item
                        // 0 is first and item 1, if present, is not.
                        if (e.NewStartingIndex == 0 || e.NewStartingIndex == 1)
                        {
                            temp[0].IsFirstItemOfList = true;
                            if (temp.Count > 1)
                            {
                                temp[1].IsFirstItemOfList = false;
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (e.OldStartingIndex == 0)
                        {
                            temp[0].IsFirstItemOfList = true;
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        break;
                    case NotifyCollectionChangedAction.Move:
                        if (e.NewStartingIndex == 0 || e.NewStartingIndex == 1)
                        {
                            temp[0].IsFirstItemOfList = true;
                            temp[1].IsFirstItemOfList = false;
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the filter data for sort key index, reading the worksheet only when the cached
        /// entry is Unknown or force is set, so an Unknown result is retried on every call. Index
        /// -1 yields a fresh empty instance. With an enabled, checked header the first row is
        /// dropped: for a range of rows 4–10 and columns 2–5, index 1 in a top-to-bottom sort reads
        /// column 3 over rows 5–10.
        /// </summary>
        private FilterData GetFilterColumnData(int index, bool force = false)
        {
            if (index == -1)
                return FilterData.CreateEmpty();
            var range = this._range;
            if (this.GetHeaderCheckboxCheckedState())
                range = new Reference(this._range.Row + 1, this._range.Column, this._range.Row2, range.Column2);

            // With an auto filter the data comes from the filter column at the same index instead
            // of the worksheet.
            if (this._filterColumnDatas[index].Type == FilterDataType.Unknown || force)
                if (this._autoFilter == null)
                {
                    if (_sortOrientation == SortOrientation.ByRow)
                        this._filterColumnDatas[index] = AutoFilterColumn.GetFilterData(this._worksheet, range.Row + index, range.Column, range.Column2, Int32.MaxValue);
                    else
                        this._filterColumnDatas[index] = AutoFilterColumn.GetFilterData(this._worksheet, range.Column + index, range.Row, range.Row2, Int32.MaxValue, true);

                }
                else
                {
                    this._filterColumnDatas[index] = this._autoFilter[index].GetFilterData(false, Int32.MaxValue);
                }
            return _filterColumnDatas[index];
        }

        /// <summary>
        /// Rebuilds state for the current orientation: sizes the cache and name array by columns,
        /// or rows for left-to-right sorts, resets every cache slot to Unknown and recomputes the
        /// names. At construction one level is created or the existing sort is loaded. After an
        /// orientation change the same number of blank levels replaces the old ones, since their
        /// indices no longer apply.
        /// </summary>
        private void InitializeOrientation(bool isInitControl = false)
        {
            var worksheet = this._worksheet;
            var range = this._range;
            switch (this._sortOrientation)
            {
                default:
                    this._filterColumnDatas = new FilterData[range.ColumnCount];
                    var unknown = FilterData.CreateEmpty();
                    this._columnSource = new string[range.ColumnCount];
                    for (int i = 0; i < this._filterColumnDatas.Length; i++)
                        this._filterColumnDatas[i] = unknown;
                    UpdateColumnSource();

                    break;
                case SortOrientation.ByRow:

                    this._filterColumnDatas = new FilterData[range.RowCount];
                    unknown = FilterData.CreateEmpty();
                    this._columnSource = new string[range.RowCount];
                    for (int i = 0; i < this._filterColumnDatas.Length; i++)
                        this._filterColumnDatas[i] = unknown;
                    UpdateColumnSource();

                    break;
            }
            // At construction the list is still empty, so one level is created; later calls keep
            // the level count the user had.
            var count = isInitControl ? 1 : CustomSortItems.Count;

            var selectedIndex = this.listView1.SelectedIndex;

            CustomSortItems.Clear();

            // Existing sort fields are loaded only at construction and only when their orientation
            // matches; if none of them fall inside the range a blank level is added so the list is
            // never empty.
            if (this._sort != null && this._sort.SortFields.Count > 0 && this._sort.Orientation == this._sortOrientation && isInitControl)
            {
                LoadSortData(this._sort);
                if (CustomSortItems.Count == 0)
                    CustomSortItems.Add(this.CreateCustomSortItem());
            }
            else
            {
                for (int i = 0; i < count; i++)
                    CustomSortItems.Add(this.CreateCustomSortItem());
            }

            // Keeps the previous selection position, or selects the first level when nothing was
            // selected, as at construction.
            this.listView1.SelectedIndex = selectedIndex != -1 ? selectedIndex : 0;

        }

        /// <summary>
        /// Computes the names shown in the "sort by" combobox. A range with Row -1 is a
        /// whole-column selection and is expanded to all worksheet rows; Column -1 is expanded to
        /// all columns. Left-to-right sorts list rows as the localized "Row" caption plus the
        /// 1-based row number, so row index 4 becomes that caption followed by 5.
        /// </summary>
        private void UpdateColumnSource()
        {
            var worksheet = this._worksheet;
            var hasHeaderChecked = this.GetHeaderCheckboxCheckedState();

            Reference originalRange;
            bool isSelectedRow = false;
            if (this._range.Row == -1)
            {
                isSelectedRow = true;
                originalRange = new Reference(0, this._range.Column, worksheet.RowCount - 1, this._range.Column2);
            }
            else if (this._range.Column == -1)
            {
                originalRange = new Reference(this._range.Row, 0, this._range.Row2, worksheet.ColumnCount - 1);
            }
            else
            {
                originalRange = this._range;
            }

            string[] source = null;
            switch (this._sortOrientation)
            {
                case SortOrientation.ByRow:
                    source = new string[originalRange.RowCount];
                    var srcStr = ResourceManagers.CustomSort.GetString("Row");
                    listview_Column.Header = srcStr; // Localize Column header content
                    for (int i = originalRange.Row; i <= originalRange.Row2; i++)
                        source[i - originalRange.Row] = srcStr + (i + 1).ToString();
                    break;
                default:
                    source = new string[originalRange.ColumnCount];
                    srcStr = ResourceManagers.CustomSort.GetString("Column");
                    listview_Column.Header = srcStr;
                    string title;
                    int headerRow = originalRange.Row;
                    for (int i = originalRange.Column; i <= originalRange.Column2; i++)
                    {
                        // For whole-column selections or without an active header the name comes
                        // from the table column or from SuperHelper.GetColumnFilterTitle.
                        if (isSelectedRow || !hasHeaderChecked)
                        {
                            if (this._table != null)
                                title = this._table[i - _table.Range.Column].Name;
                            else
                                title = SuperHelper.GetColumnFilterTitle(worksheet, i, null);
                        }
                        else
                        {
                            // With an active header the header cell's text is used; e.g. for
                            // columns 3–5 whose header cell in column 4 reads "Qty", source[1] is
                            // "Qty". An empty header cell falls back to the table column name, or
                            // to the generated title in parentheses.
                            title = worksheet.Cells[headerRow, i].Text;
                            if (string.IsNullOrEmpty(title))
                            {
                                if (this._table != null)
                                    title = this._table[i - _table.Range.Column].Name;
                                else if (this._autoFilter != null || hasHeaderChecked)
                                    title = "(" + SuperHelper.GetColumnFilterTitle(worksheet, i, null) + ")";
                                else
                                    title = SuperHelper.GetColumnFilterTitle(worksheet, i, null);
                            }
                        }
                        source[i - originalRange.Column] = title;
                    }


                    break;
            }

            // Assigns the field without notification; HasHeaderCheckbox_Click raises NotifyChange
            // afterwards to refresh the binding.
            this._columnSource = source;
        }





        #endregion

        #region IDialogControl

        public ICommand Command { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Always accepts; the real checks on missing and duplicate levels happen in Execute, which
        /// can refuse to close by returning false.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        #endregion

        #region resize

		private readonly double SCROLLBARWIDTH;

        [Obfuscation(Exclude = true)]
		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double x = 20.0 + (_listviewScrollBar == Visibility.Visible ? SCROLLBARWIDTH : 0);
            listview_Column.Width = (listView1.ActualWidth - x) / 3;
            listview_SortOn.Width = (listView1.ActualWidth - x) / 3;
            listview_Order.Width = (listView1.ActualWidth - x) / 3 + 18;
            buttonPanel.Width = (listView1.ActualWidth - x);
        }
        #endregion

        #region Sort

        /// <summary>
        /// Turns the fields of an existing sort into levels. Column keys are made relative to the
        /// table range when there is a table, otherwise to the sort range; for example key column 7
        /// with a range starting at column 5 gives index 2, and keys outside the range are skipped.
        /// Levels are placed by their 1-based priority and the gaps left by skipped fields are
        /// dropped, so priorities 1, 2, 3 with field 2 skipped give two levels in order 1, 3.
        /// </summary>
        public void LoadSortData(Sort sort)
        {
            CustomSortItem[] comboBoxItems = new CustomSortItem[sort.Count];
            var defaultWorldsheetRange = sort.Range;
            if (_table != null)
                defaultWorldsheetRange = _table.Range;
            for (int i = 0; i < sort.Count; ++i)
            {
                ISortField item = sort.SortFields[i];
                int columnIndex;
                if (sort.Orientation == SortOrientation.ByColumn)
                {
                    columnIndex = item.Key.Column - defaultWorldsheetRange.Column;
                    if (columnIndex < 0)
                        continue;
                    if (columnIndex >= defaultWorldsheetRange.ColumnCount)
                        continue;
                }
                else
                {
                    columnIndex = item.Key.Row - sort.Range.Row;
                }
                var customItem = CustomSortItem.CreateInstance(GetFilterColumnData(columnIndex), this.SORT_ON, this.A_Z, this.LARGE_SMALL, this.OLD_NEW);
                // Set through the field so no notification fires while the level is not yet in the
                // list.
                customItem._sortBySelectedIndex = columnIndex;

                switch (item.SortOn)
                {
                    case SortOn.Text:
                        customItem.SortOnSelectedIndex = 0;
                        // SynchronizeSortItem sets the order list and a default source item for
                        // the sort-on type; the stored fill, color or icon assigned after it
                        // replaces that default.
                        SynchronizeSortItem(ChangeState.SortOn, customItem, true);
                        break;
                    case SortOn.CellColor:
                        customItem.SortOnSelectedIndex = 1;
                        SynchronizeSortItem(ChangeState.SortOn, customItem, true);
                        customItem.SourceItem = ((SortField)item).Fill;
                        break;
                    case SortOn.FontColor:
                        customItem.SortOnSelectedIndex = 2;
                        SynchronizeSortItem(ChangeState.SortOn, customItem, true);
                        customItem.SourceItem = ((SortField)item).FontColor;
                        break;
                    case SortOn.ConditionalFormattingIcon:
                        customItem.SortOnSelectedIndex = 3;
                        SynchronizeSortItem(ChangeState.SortOn, customItem, true);
                        customItem.SourceItem = ((SortField)item).Icon;
                        break;
                }
                // Written after synchronization, which resets the order index to 0; an Order of 0
                // maps to index 0 and any other value to 1.
                customItem._sortOrderSelectedIndex = (byte)item.Order == 0 ? 0 : 1;
                comboBoxItems[item.Priority - 1] = customItem;
            }
            for (int i = 0; i < comboBoxItems.Length; i++)
            {
                if (comboBoxItems[i] != null)
                    this.CustomSortItems.Add(comboBoxItems[i]);
            }

        }

        [Obfuscation(Exclude = true)]
        private void comboBox_SortBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts on the selected level rather than the sender's row;
            // DropDown_PreviewMouseLeftButtonDown selects the clicked row first so the two match.
            // A change from one entry to another resets dependent values once the control has
            // loaded, while the initial binding, which adds without removing, does not.
            CustomSortItem currentItem = this.listView1.SelectedItem as CustomSortItem;
            SynchronizeSortItem(ChangeState.Column, currentItem, e.RemovedItems.Count == e.AddedItems.Count ? _isUsercontrolLoaded : false);
        }

        [Obfuscation(Exclude = true)]
        private void comboBox_SortOn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentItem = this.listView1.SelectedItem as CustomSortItem;
            SynchronizeSortItem(ChangeState.SortOn, currentItem, e.RemovedItems.Count == e.AddedItems.Count ? _isUsercontrolLoaded : false);
        }

        /// <summary>
        /// Brings a level's order list and source item in line with its column and sort-on choice.
        /// Returns at once while _shouldIgnoreSynchronization is set. On a column change, clearing
        /// the column resets sort-on to values; for a values sort the order index is kept; for a
        /// color or icon sort the level is left untouched if the new column still contains the
        /// chosen item.
        /// </summary>
        private void SynchronizeSortItem(ChangeState state, CustomSortItem sortItem, bool resetIndex = true)
        {
            if (this._shouldIgnoreSynchronization)
                return;
            int sortByIndex = sortItem.SortBySelectedIndex;
            sortItem.IsPopupShown = false;
            if (state == ChangeState.Column)
            {
                if (sortByIndex == -1)
                {
                    sortItem.SortOnSelectedIndex = 0;
                }
                else
                {
                    switch (sortItem.SortOnSelectedIndex)
                    {
                        case 0: resetIndex = false; break;
                        case 1:
                            // If the new column's cell fills still include the current fill, the
                            // user's choice stays valid and nothing else changes; the font color
                            // and icon cases below do the same.
                            if (Array.Exists(GetFilterColumnData(sortItem.SortBySelectedIndex, false).Fills, x => x.Equals(sortItem._sourceItem)))
                                return;
                            break;
                        case 2:
                            if (Array.Exists(GetFilterColumnData(sortItem.SortBySelectedIndex).FontColors, x => x.Equals(sortItem._sourceItem)))
                                return;
                            break;
                        case 3:
                            var icons = GetFilterColumnData(sortItem.SortBySelectedIndex).Icons;
                            if (Array.Exists(icons, x => x.Equals(sortItem._sourceItem)))
                                return;
                            break;
                    }
                }
            }

            if (state == ChangeState.Column || state == ChangeState.SortOn)
            {
                    Fill[] fills = null;
                    Color[] fontColors = null;
                    var FilterData = GetFilterColumnData(sortByIndex);
                    // Without a column there is no data to inspect, so values sorts get A-to-Z and
                    // color or icon sorts get the top/bottom list, both starting at the first
                    // entry.
                    if (sortByIndex == -1)
                    {
                        sortItem.SortOrderList = sortItem.SortOnSelectedIndex == 0 ?
                            A_Z : TOP_BOTTM;
                        sortItem.SortOrderSelectedIndex = 0;
                    }
                    fills = FilterData.Fills;
                    fontColors = FilterData.FontColors;

                    switch (sortItem.SortOnSelectedIndex)
                    {
                        case 0:
                            var selectedIndex = sortItem.SortOrderSelectedIndex;
                            // The list is replaced when sort-on itself changed or the column's
                            // data type differs from the one the list was chosen for, e.g. moving
                            // from a text column to a number column swaps A-to-Z for
                            // smallest-to-largest.
                            if (state == ChangeState.SortOn || FilterData.Type != sortItem._dataType)
                            {
                                sortItem._dataType = FilterData.Type;
                                switch (FilterData.Type)
                                {
                                    case FilterDataType.Text:
                                        sortItem.SortOrderList = A_Z; break;
                                    case FilterDataType.Number:
                                        sortItem.SortOrderList = LARGE_SMALL; break;
                                    case FilterDataType.Date:
                                        sortItem.SortOrderList = OLD_NEW; break;
                                }
                            }
                            // Restores the order index read before the list may have been
                            // replaced, keeping the user's ascending or descending choice.
                            if (!resetIndex)
                                sortItem.SortOrderSelectedIndex = selectedIndex;
                            break;
                        case 1:
                            sortItem.SortOrderList = TOP_BOTTM;
                            // Unknown data yields the no-fill entry. Otherwise, when resetting,
                            // the default is no fill if the column's fill list ends with no fill,
                            // else its first fill: [red, blue, no fill] gives no fill, while [red,
                            // blue] gives red.
                            if (FilterData.Type == FilterDataType.Unknown)
                                sortItem.SourceItem = Fill.NoFill;
                            else if (resetIndex)
                                sortItem.SourceItem = fills != null && fills.Length > 0 ?
                                    (fills[fills.Length - 1].IsNoFill() ? Fill.NoFill : fills[0]) : Fill.NoFill;
                            break;
                        case 2:
                            sortItem.SortOrderList = TOP_BOTTM;
                            // Same rule for font colors, with Color.Auto standing for an undefined
                            // last color and DEFAULTFONTCOLOR used when the data is Unknown.
                            if (FilterData.Type == FilterDataType.Unknown)
                                sortItem.SourceItem = DEFAULTFONTCOLOR;
                            else if (resetIndex)
                                sortItem.SourceItem = fontColors != null && fontColors.Length > 0 ?
                                    (fontColors[fontColors.Length - 1].IsNoDefinedColor() ? Color.Auto : fontColors[0]) : Color.Auto;
                            break;
                        case 3:
                            sortItem.SortOrderList = TOP_BOTTM;
                            if (FilterData.Type == FilterDataType.Unknown)
                                sortItem.SourceItem = CfIcon.NoIcon;
                            else if (resetIndex)
                            {
                                CfIcon[] icons = GetFilterColumnData(sortByIndex).Icons;
                                // Icons follow the same rule: no icon when the list is null, empty
                                // or ends with the no-icon value, otherwise the first icon.
                                sortItem.SourceItem =
                                    (icons == null || icons.Length == 0 || icons[icons.Length - 1].Equals(CfIcon.NoIcon)) ?
                                    CfIcon.NoIcon : GetFilterColumnData(sortByIndex).Icons[0];
                            }
                            break;
                    }
                    // A new sort-on choice starts at the first order entry; a column change keeps
                    // the current order.
                    if (resetIndex && state == ChangeState.SortOn)
                        sortItem.SortOrderSelectedIndex = 0;
            }
            sortItem.NotifyChange();
        }

        /// <summary>
        /// Order captions for color and icon levels (on top, on bottom), assigned by
        /// SynchronizeSortItem.
        /// </summary>
        private string[] TOP_BOTTM;



        private string[] LEFT_RIGHT;



        private string[] LARGE_SMALL;



        private string[] A_Z;



        private string[] OLD_NEW;

        /// <summary>
        /// Parallel to SORT_ON and indexed by SortOnSelectedIndex in Execute.
        /// </summary>
        private SortOn[] ENUM_SORTON;

        /// <summary>
        /// Index 0 is Ascending, index 1 Descending, matching the first and second entry of every
        /// order caption list.
        /// </summary>
        private SortOrder[] ENUM_SORTORDER;

        /// <summary>
        /// Creates a blank level, preselecting the only column when the range has exactly one and
        /// its data is known. With cloneItem, copies column and sort-on, synchronizes to get the
        /// matching order list, then copies order and source item; that order matters because
        /// synchronization resets the order index to 0 and replaces the source item.
        /// </summary>
        private CustomSortItem CreateCustomSortItem(CustomSortItem cloneItem = null)
        {
            var item = CustomSortItem.CreateInstance(_columnSource.Length == 1 ? this.GetFilterColumnData(0) :FilterData.CreateEmpty() ,this.SORT_ON, this.A_Z, this.LARGE_SMALL, this.OLD_NEW);
            if (cloneItem != null)
            {
                item.SortBySelectedIndex = cloneItem.SortBySelectedIndex;
                item.SortOnSelectedIndex = cloneItem.SortOnSelectedIndex;
                this.SynchronizeSortItem(ChangeState.SortOn, item, true);
                item.SortOrderSelectedIndex = cloneItem.SortOrderSelectedIndex;
                item.SourceItem = cloneItem.SourceItem;
            }

            return item;
        }

        /// <summary>
        /// Inserts a blank level just below the selection and selects it; with level 1 selected the
        /// new level goes to 2. With items but no selection, Math.Max turns -1+1 into 0, so the
        /// level is inserted at the top and becomes selected.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void AddLevelButton_Click(object sender, RoutedEventArgs e)
        {
      
            if (listView1.HasItems)
            {
                this.CustomSortItems.Insert(Math.Max(listView1.SelectedIndex + 1, 0), this.CreateCustomSortItem());
                this.listView1.SelectedIndex++;
            }
            else
            {
                this.CustomSortItems.Add(this.CreateCustomSortItem());
                this.listView1.SelectedIndex = 0;
            }
            ScrollIntoSelectionSafely();
        }

        [Obfuscation(Exclude = true)]
        private void DeleteLevelButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItem();
        }

        /// <summary>
        /// Removes the selected level and selects the row now at the same position, clamped to the
        /// last one: deleting index 2 of three selects index 1, and deleting the only level leaves
        /// the selection at -1.
        /// </summary>
        private void DeleteSelectedItem()
        {
            int delPosition = listView1.SelectedIndex;
            if (listView1.HasItems &&listView1.SelectedIndex != -1 )
            {
                
                this.CustomSortItems.RemoveAt(listView1.SelectedIndex);
                
            }
            listView1.SelectedIndex = Math.Min(Math.Max(delPosition, 0), CustomSortItems.Count - 1);
            ScrollIntoSelectionSafely();
        }

        /// <summary>
        /// Inserts a copy of the selected level directly below it and moves the selection onto the
        /// copy; with no selection the inserted item is blank and placed at the top.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void CopyLevelButton_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.HasItems)
            {
                this.CustomSortItems.Insert(listView1.SelectedIndex + 1, this.CreateCustomSortItem(listView1.SelectedItem as CustomSortItem));
            }

            this.listView1.SelectedIndex++;
            ScrollIntoSelectionSafely();
        }

        [Obfuscation(Exclude = true)]
        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Move receives the old index and then the decremented one, so index 2 moves to 1, and
            // the selection follows the moved level.
            int index = listView1.SelectedIndex;
            if (index <= 0)
                return;
            this.CustomSortItems.Move(index, --index);
            this.listView1.SelectedIndex = index;
            ScrollIntoSelectionSafely();
        }

        [Obfuscation(Exclude = true)]
        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Disallows moving the last level or moving with nothing selected; otherwise index 1
            // moves to 2 and the selection follows.
            int index = listView1.SelectedIndex;
            if (index < 0 || index == listView1.Items.Count - 1)
                return;

            this.CustomSortItems.Move(index, ++index);
            this.listView1.SelectedIndex = index;
            ScrollIntoSelectionSafely();
        }

        /// <summary>
        /// While true, SynchronizeSortItem returns immediately; set around scrolling and while the
        /// header option reloads bindings.
        /// </summary>
        bool _shouldIgnoreSynchronization;

        /// <summary>
        /// Scrolls the selected level into view with synchronization suppressed, so any combobox
        /// change handlers reached during ScrollIntoView make no changes. If the list itself had
        /// focus, focus moves to the selected row's container so keyboard use continues there; the
        /// container is null when not generated and is then skipped.
        /// </summary>
        private void ScrollIntoSelectionSafely()
        {
            this._shouldIgnoreSynchronization = true;
            listView1.ScrollIntoView(listView1.SelectedItem);
            this._shouldIgnoreSynchronization = false;
            if (listView1.IsFocused)
            {
                var itemUI = listView1.ItemContainerGenerator.ContainerFromIndex(listView1.SelectedIndex) as UIElement;
                if (itemUI != null)
                    itemUI.Focus();
            }
        }

        [Obfuscation(Exclude = true)]
        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current case sensitivity, whether the sort is left to right, and whether
            // an auto filter or table is attached.
            IDialogControl optionContrl = new CustomSortOptionControl(this._isCaseSensative, this._sortOrientation == SortOrientation.ByRow, this._autoFilter != null || this._table != null);
            var dialog = new DesignerDialog(true);
            dialog.DialogControl = optionContrl;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bool isChanged = false;

            if (this._containingDialog != null)
            {
                ((IDialog)dialog).Owner = this._containingDialog;
            }

            var option = (CustomSortOptionControl)optionContrl;
            if (((IDialog)dialog).ShowDialog(double.NaN, double.NaN))
            {
                // isChanged is assigned first in the condition, so it always records whether the
                // orientation changed, even when only case sensitivity differs.
                if (((isChanged = this._sortOrientation != (((CustomSortOptionControl)optionContrl).IsSortTopToBottom ? SortOrientation.ByColumn : SortOrientation.ByRow)) ||
                    this._isCaseSensative != option.IsCaseSensitive))
                {
                    this._isCaseSensative = option.IsCaseSensitive;
                    if (option.IsSortTopToBottom)
                        this._sortOrientation = SortOrientation.ByColumn;
                    else
                    {
                        this._sortOrientation = SortOrientation.ByRow;
                        // Left-to-right sorts never skip a header row, so the spreadsheet
                        // selection is reset to the full range.
                        UpdateSpreadSelection(false);
                    }
                    UpdateHeaderCheckboxEnabled();
                    // Only an orientation change rebuilds the cache, names and levels; a
                    // case-sensitivity change alone keeps the levels.
                    if (isChanged)
                        InitializeOrientation();
                }
            }
        }


        #endregion

        #region sortItem button status

        [Obfuscation(Exclude = true)]
        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUpDownButtonStatus();
        }

        private void UpdateUpDownButtonStatus()
        {
            // Down is enabled for any selected level except the last and Up for any except the
            // first, matching the guards in the move handlers.
            this.MoveDownButton.IsEnabled = listView1.SelectedIndex >= 0 && listView1.SelectedIndex != listView1.Items.Count - 1;
            this.MoveUpButton.IsEnabled = listView1.SelectedIndex > 0;
        }

        #endregion

        #region IDialogControl

        /// <summary>
        /// Keeps the host dialog for use as owner of the options dialog and sets its localized
        /// title.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            this._containingDialog = dialog;
            dialog.Title = ResourceManagers.CustomSort.GetString("Sort");
        }

        /// <summary>
        /// Applies the levels. Each level must have a column, and no two may share column and
        /// sort-on, plus the same source item for color and icon sorts; two value levels on column
        /// 2 produce a warning naming _columnSource[2]. Any failure shows a warning and returns
        /// false so the dialog stays open.
        /// </summary>
        public bool Execute()
        {
            CustomSortItem[] items = this.CustomSortItems.ToArray();
            for (int i = 0; i < items.Length; i++)
            {
                int sortBy = items[i].SortBySelectedIndex;
                if (sortBy < 0)
                {
                    MessageBox.Show(ResourceManagers.CustomSort.GetString("CustomSort_Dup_Missing_SortBy"),
                        ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
                if (Array.FindAll(items, x =>
                            x.SortBySelectedIndex == sortBy &&
                            x.SortOnSelectedIndex == items[i].SortOnSelectedIndex &&
                            (x.SortOnSelectedIndex == 0 || x._sourceItem.Equals(items[i]._sourceItem))
                        ).Length > 1)
                {
                    string messageString;
                    switch (items[i].SortOnSelectedIndex)
                    {
                        case 3:
                            messageString = ResourceManagers.CustomSort.GetString("CustomSort_Dup_WarningMessage_Icon");
                            break;
                        case 0:
                            messageString = ResourceManagers.CustomSort.GetString("CustomSort_Dup_WarningMessage_Value");
                            break;
                        default:
                            messageString = ResourceManagers.CustomSort.GetString("CustomSort_Dup_WarningMessage_Color");
                            break;
                    }
                    MessageBox.Show(string.Format(messageString, _columnSource[sortBy]),
                        ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }


            // Without levels an existing sort is cleared through the single-argument
            // RangeSortCommand and the dialog closes.
            if (items.Length == 0)
            {
                if (this._sort != null)
                {
                    var clearCommand = new RangeSortCommand(this._sort);
                    clearCommand.Execute(null);
                }
                return true;
            }
            var sort = default(Sort);
            Reference filterdataRange = Reference.Empty;
            // An auto filter with its own Sort takes precedence and its range is used to offset
            // column indices; otherwise the table range, if any, provides the offset and the
            // control's own sort is used.
            if (this._autoFilter != null && (sort = this._autoFilter.Sort) != null)
            {
                filterdataRange = this._autoFilter.Range;
            }
            else
            {
                if (this._table != null)
                    filterdataRange = this._table.Range;
                sort = this._sort;
            }

            
            int count = items.Length;
            RangeSortCommand[] commands;
            // At this point count is at least one; the extra final slot holds a command that
            // carries the range or sort, case sensitivity, orientation and header choice alongside
            // the per-level commands.
            if (count > 0)
            {
                commands = new RangeSortCommand[count + 1];
                if (this._sort != null)
                {
                    commands[count] = new RangeSortCommand(
                        this._worksheet,
                        this._sort, this._isCaseSensative, this._sortOrientation,
                        this.GetHeaderCheckboxCheckedState());
                }
                else
                {
                    commands[count] = new RangeSortCommand(
                        this._worksheet,
                        this._range, this._isCaseSensative, this._sortOrientation,
                        this.GetHeaderCheckboxCheckedState());
                }
            }
            else
            {
                commands = new RangeSortCommand[count];
            }
            RangeSortCommand command;
            if (sort != null)
                for (int i = 0; i < count; i++)
                {
                    command = null;
                    var sortBy = items[i].SortBySelectedIndex;
                    var sourceItem = items[i].SourceItem;

                    int columnIndex = sortBy;
                    // Level indices count from the filter or table range, so they are shifted to
                    // the sort range: filter range column 3, sort range column 1 and level index 2
                    // give 4.
                    if (!filterdataRange.IsEmpty())
                        columnIndex = sortBy + filterdataRange.Column - sort.Range.Column;

                    switch (ENUM_SORTON[items[i].SortOnSelectedIndex])
                    {
                        case SortOn.Text:
                            // The true flag is passed for the first level only.
                            command = new RangeSortCommand(
                                sort, columnIndex, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], i == 0, this._sortOrientation);
                            break;
                        case SortOn.CellColor:
                            command = new RangeSortCommand(
                                sort, columnIndex, sourceItem != null ? (Fill)sourceItem : Fill.NoFill, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], i == 0, this._sortOrientation);
                            break;
                        case SortOn.FontColor:
                            command = new RangeSortCommand(
                                sort, columnIndex, sourceItem == null ? Color.Auto : (Color)sourceItem, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], i == 0, this._sortOrientation);
                            break;
                        case SortOn.ConditionalFormattingIcon:
                            command = new RangeSortCommand(
                                sort, columnIndex, sourceItem != null ? (CfIcon)sourceItem : CfIcon.NoIcon, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], i == 0, this._sortOrientation);
                            break;
                    }
                    commands[i] = command;
                }
            else
                for (int i = 0; i < count; i++)
                {
                    command = null;
                    var sortBy = items[i].SortBySelectedIndex;
                    var sourceItem = items[i].SourceItem;
                    switch (ENUM_SORTON[items[i].SortOnSelectedIndex])
                    {
                        case SortOn.Text:
                            command = new RangeSortCommand(
                                this._worksheet, this._range, sortBy,
                                ENUM_SORTORDER[items[i].SortOrderSelectedIndex], SortOrientation.ByColumn);
                            break;
                        case SortOn.CellColor:
                            command = new RangeSortCommand(
                                this._worksheet, this._range, sortBy, sourceItem != null ? (Fill)sourceItem : Fill.NoFill, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], SortOrientation.ByColumn);
                            break;
                        case SortOn.FontColor:
                            command = new RangeSortCommand(
                                this._worksheet, this._range, sortBy, sourceItem == null ? Color.Auto : (Color)sourceItem, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], SortOrientation.ByColumn);
                            break;
                        case SortOn.ConditionalFormattingIcon:
                            command = new RangeSortCommand(
                                this._worksheet, this._range, sortBy, sourceItem != null ? (CfIcon)sourceItem : CfIcon.NoIcon, ENUM_SORTORDER[items[i].SortOrderSelectedIndex], SortOrientation.ByColumn);
                            break;
                    }
                    commands[i] = command;
                }

            // All per-level commands and the final command are executed together by one multi-sort
            // command.
            var multiSortCommand = new RangeMultiSortCommand(commands);
            if (multiSortCommand != null)
                multiSortCommand.Execute(null);
            return true;
        }
        #endregion

        #region toggleButton

        [Obfuscation(Exclude = true)]
        private void ToggleGrid_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closes the picker popup of the selected level and refreshes its bindings.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void btnIconPicker_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                (listView1.SelectedItem as CustomSortItem).IsPopupShown = false;
                (listView1.SelectedItem as CustomSortItem).NotifyChange();
            }
        }

        /// <summary>
        /// Opens or closes the picker popup of the selected level. The picker is found by name in
        /// the row's template according to sort-on, and the current source item is located in the
        /// column's list. That lookup gives -1 when the item is absent and 0 when the list or item
        /// is null. The picker is initialized with that list before the popup flag is toggled.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void TogglePopupButton_Click(object sender, RoutedEventArgs e)
        {
            var item = listView1.SelectedItem as CustomSortItem;
            var sortBy = item.SortBySelectedIndex;
            var sortOn = item.SortOnSelectedIndex;
            var filterdata = this.GetFilterColumnData(sortBy);
            var content = ((sender as FrameworkElement).TemplatedParent) as ContentControl;
            ColorPickerControl popup = null;
            switch (sortOn)
            {
                case 1:
                    popup = content.Template.FindName("cpCellColor", content) as ColorPickerControl;
                    var fill = ((CustomSortItem)content.DataContext).SourceItem;
                    int fillIndex =
                        filterdata.Fills != null && fill != null ?
                        Array.IndexOf(filterdata.Fills, fill) : 0;
                    InitCellColorPicker(popup, filterdata.Fills, fillIndex);
                    break;
                case 2:
                    popup = content.Template.FindName("cpFontColor", content) as ColorPickerControl;
                    var fontColor = ((CustomSortItem)content.DataContext).SourceItem;
                    int @fontColorIndex =
                        filterdata.FontColors != null && fontColor != null ?
                        Array.IndexOf(filterdata.FontColors, fontColor) : 0;

                    InitFontColorPicker(popup, filterdata.FontColors, fontColorIndex);

                    break;
                case 3:
                    popup = content.Template.FindName("cpCfIcon", content) as ColorPickerControl;
                    var cfIcon = ((CustomSortItem)content.DataContext).SourceItem;
                    int cfIconIndex =
                        filterdata.Icons != null && cfIcon != null ?
                        Array.IndexOf(filterdata.Icons, cfIcon) : 0;

                    InitCfPicker(popup, filterdata.Icons == null || filterdata.Icons.Length == 0 ? new CfIcon[] { CfIcon.NoIcon } : filterdata.Icons, cfIconIndex);
                    break;
            }
            item.IsPopupShown = !item.IsPopupShown;

            item.NotifyChange();
        }

        /// <summary>
        /// Sets up the cell color picker. An empty list becomes a single no-fill entry, selected,
        /// in 3 columns. Otherwise the grid width is the number of fills clamped to 1–5, or, when
        /// no fill is present, the number of other fills clamped to 3–5. For example 7 fills
        /// without no fill give 5 columns and a width of max(78, 130) = 130; 3 fills including no
        /// fill give 3 columns.
        /// </summary>
        private void InitCellColorPicker(ColorPickerControl colorPicker, Fill[] colorSources, int selectedIndex)
        {
            int noFillIndex;
            int col;
            if (colorSources == null || colorSources.Length == 0)
            {
                selectedIndex = 0;
                noFillIndex = 0;
                col = 3;
                colorSources = new Fill[] { Fill.NoFill };
            }
            else
            {
                noFillIndex = Array.FindIndex(colorSources, x => x == Fill.NoFill);
                col = 0;
                if (noFillIndex < 0)
                {
                    col = Math.Max(1, Math.Min(5, colorSources.Length));
                }
                else
                {
                    col = Math.Max(3, Math.Min(5, colorSources.Length - 1));
                }
            }

            colorPicker.Initialize(
                    this._spread,
                    colorSources.Cast<Object>().ToArray(),
                    false,
                    col, 26, 18, 3, 3, 0, 0,
                     noFillIndex,
                    Math.Max(78, col * 26), 24, ResourceManagers.CustomSort.GetString("Order_NoCellColor"),
                    selectedIndex
                    , false, false, false, true);
        }

        /// <summary>
        /// Same layout rules as the cell color picker, with Color.Auto as the special entry and one
        /// column when the list is empty.
        /// </summary>
        private void InitFontColorPicker(ColorPickerControl colorPicker, GrapeCity.Spreadsheet.Color[] colorSources, int selectedIndex)
        {
            int autoColorIndex;
            int col;
            if (colorSources == null || colorSources.Length == 0)
            {
                selectedIndex = 0;
                autoColorIndex = 0;
                col = 1;
                colorSources = new GrapeCity.Spreadsheet.Color[] { GrapeCity.Spreadsheet.Color.Auto };
            }
            else
            {
                autoColorIndex = Array.FindIndex(colorSources, x => x.Equals(GrapeCity.Spreadsheet.Color.Auto));
                col = 0;
                if (autoColorIndex < 0)
                {
                    col = Math.Max(1, Math.Min(5, colorSources.Length));
                }
                else
                {
                    col = Math.Max(3, Math.Min(5, colorSources.Length - 1));
                }
            }
            colorPicker.Initialize(
                this._spread,
                colorSources.Cast<Object>().ToArray(),
                false,
                col, 26, 18, 3, 3, 0, 0,
                 autoColorIndex,
                 Math.Max(78, col * 26), 24, ResourceManagers.CustomSort.GetString("Order_Automatic"),
                selectedIndex
                , false, false, false, true);
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first visual descendant of type T, or null when there is none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is T)
                {

                    return (T)child;
                }
                var childItem = FindVisualChild<T>(child);
                if (childItem != null)
                    return childItem;
            }
            return null;
        }

        [Obfuscation(Exclude = true)]
        private void listView1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = FindVisualChild<ScrollViewer>(this.listView1);
            // There is no event that fires when the visibility of the scroll bars changes, so it is checked here.
            if (this._listviewScrollBar != scrollViewer.ComputedVerticalScrollBarVisibility)
            {
                // Recomputes the column widths with the same formula as UserControl_SizeChanged; a
                // 400-wide list with a scrollbar 17 wide gives 121 per column and 139 for the
                // order column.
                this._listviewScrollBar = scrollViewer.ComputedVerticalScrollBarVisibility;
                var x = 20.0 + (_listviewScrollBar == Visibility.Visible ? SCROLLBARWIDTH : 0);
                listview_Column.Width = (listView1.ActualWidth - x) / 3;
                listview_SortOn.Width = (listView1.ActualWidth - x) / 3;
                listview_Order.Width = (listView1.ActualWidth - x) / 3 + 18;
                buttonPanel.Width = (listView1.ActualWidth - x);
            }
        }

        /// <summary>
        /// Same column rules as the other pickers for conditional formatting icons, with the
        /// no-icon value as the special entry and its own item height and minimum width.
        /// </summary>
        private void InitCfPicker(ColorPickerControl colorPicker, CfIcon[] colorSources, int selectedIndex)
        {
            int noIconIndex;
            int col;

            if (colorSources == null || colorSources.Length == 0)
            {
                selectedIndex = 0;
                noIconIndex = 0;
                col = 1;
                colorSources = new CfIcon[] { CfIcon.NoIcon };
            }
            else
            {
                noIconIndex = Array.FindIndex(colorSources, x => x.Equals(CfIcon.NoIcon));
                col = 0;
                if (noIconIndex < 0)
                {
                    col = Math.Max(1, Math.Min(5, colorSources.Length));
                }
                else
                {
                    col = Math.Max(3, Math.Min(5, colorSources.Length - 1));
                }
            }
            colorPicker.Initialize(
                this._spread,
                colorSources.Cast<Object>().ToArray(),
                false,
                col, 26, 22, 3, 3, 0, 0,
                 noIconIndex,
                 Math.Max(101, col * 26), 24, ResourceManagers.CustomSort.GetString("Order_NoCellICon"),
                selectedIndex
                , false, false, false, true);
        }

        /// <summary>
        /// Stores the picked font color in the selected level and closes its popup.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void FontColor_OnColorSelected(object sender, EventArgs e)
        {
            ColorPickerControl popup = sender as ColorPickerControl;
            if (popup != null)
            {
                var item = listView1.SelectedItem as CustomSortItem;
                item.IsPopupShown = false;
                item.SourceItem = popup.SelectedColorSource;
                item.NotifyChange();
            }
        }

        /// <summary>
        /// Recomputes the column names and re-reads every cache entry already loaded, because the
        /// data rows shift by one; Unknown entries stay lazy. Column indices are saved before
        /// NotifyChange refreshes all bindings, including ColumnSource, and written back
        /// afterwards. With synchronization suppressed, a checked header then moves color and icon
        /// levels whose item is no longer present to the column's first item.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void HasHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                UpdateColumnSource();
                for (int i = 0; i < this._filterColumnDatas.Length; i++)
                {
                    if (_filterColumnDatas[i].Type != FilterDataType.Unknown)
                        _filterColumnDatas[i] = this.GetFilterColumnData(i, true);
                }
            }

            this._shouldIgnoreSynchronization = true;
            var arr = new int[this.CustomSortItems.Count];
            for (int i = 0; i < this.CustomSortItems.Count; i++)
            {
                arr[i] = this.CustomSortItems[i]._sortBySelectedIndex;
            }
            this.NotifyChange();
            for (int i = 0; i < this.CustomSortItems.Count; i++)
            {
                var item = this.CustomSortItems[i];
                item.SortBySelectedIndex = arr[i];
                // Only color and icon levels with a column are re-checked, and only when the
                // header is now checked; a level keeps its item if it is still present or the
                // refreshed list is empty.
                if (checkbox.IsChecked.GetValueOrDefault() && item.SortOnSelectedIndex > 0 && item.SortBySelectedIndex >= 0)
                {
                    switch (item.SortOnSelectedIndex)
                    {
                        case 1:
                            var filterData = GetFilterColumnData(item._sortBySelectedIndex);
                            if (filterData.Fills.Contains((Fill)item._sourceItem) ||
                                filterData.Fills.Length == 0)
                                continue;
                            item.SourceItem = filterData.Fills[0];
                            break;
                        case 2:
                            filterData = GetFilterColumnData(item._sortBySelectedIndex);
                            if (filterData.FontColors.Contains((Color)item._sourceItem) ||
                                filterData.FontColors.Length == 0)
                                continue;
                            item.SourceItem = filterData.FontColors[0];
                            break;
                        case 3:
                            filterData = GetFilterColumnData(item._sortBySelectedIndex);
                            if (filterData.Icons.Contains((CfIcon)item._sourceItem) ||
                                filterData.Icons.Length == 0)
                                continue;
                            item.SourceItem = filterData.Icons[0];
                            break;
                    }
                }
            }
            // The selection is updated last, and synchronization re-enabled only after all levels
            // are consistent again.
            UpdateSpreadSelection(this.GetHeaderCheckboxCheckedState());
            this._shouldIgnoreSynchronization = false;
        }

        /// <summary>
        /// For plain ranges, selects the data rows, excluding the header row when it is used, and
        /// moves an active cell above the last row to the first selected row. For rows 2–9 with the
        /// active cell on row 5, a header moves it to row 3 and selects rows 3–9; without a header
        /// it moves to row 2. Auto filters and tables are left alone.
        /// </summary>
        private void UpdateSpreadSelection(bool hasHeaderChecked)
        {
            if (this._autoFilter != null || _table != null)
                return;
            int activeRow, activeColumn;
            this._spread.ActiveSheet.View.GetActiveCell(out activeRow, out activeColumn);
            if (hasHeaderChecked)
            {
                if (activeRow < _range.Row2)
                    this._spread.ActiveSheet.View.SetActiveCell(_range.Row + 1, activeColumn);
                this._spread.ActiveSheet.View.ModifySelection(_range.Row + 1, _range.Column, _range.Row2, _range.Column2);
            }
            else
            {
                if (activeRow < _range.Row2)
                    this._spread.ActiveSheet.View.SetActiveCell(_range.Row, activeColumn);
                this._spread.ActiveSheet.View.ModifySelection(_range.Row, _range.Column, _range.Row2, _range.Column2);
            }
        }

        [Obfuscation(Exclude = true)]
        private void CellColor_OnColorSelected(object sender, EventArgs e)
        {
            ColorPickerControl popup = sender as ColorPickerControl;
            if (popup != null)
            {
                // Finds the level through the popup's DataContext rather than the list selection,
                // then stores the picked fill and closes the popup.
                var item = popup.GetParentOrSelf<Popup>().DataContext as CustomSortItem;
                item.IsPopupShown = false;
                item.SourceItem = popup.SelectedColorSource;
                item.NotifyChange();
            }
        }

        [Obfuscation(Exclude = true)]
        private void ToggleGridCFIcon_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the flag when the popup closes by itself; no notification is raised here.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void ToggledPopup_Closed(object sender, EventArgs e)
        {
            (listView1.SelectedItem as CustomSortItem).IsPopupShown = false;
        }

        /// <summary>
        /// False until the control is loaded; the combobox handlers pass resetIndex false before
        /// that, so values set while loading an existing sort are not overwritten by initial
        /// binding events.
        /// </summary>
        bool _isUsercontrolLoaded = false;
        /// <summary>
        /// Sizes the host dialog: width is the three level buttons plus the header checkbox plus
        /// 220, height 280, and both are also the minimums. It then measures the "sort by" and
        /// "then by" captions in the control's font and stores the wider one plus 15, e.g. 40 and
        /// 52 give 67, before letting the dialog be resized.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region initial ui

            var container = this.GetParentOrSelf<DesignerDialogBase>();
            container.SizeToContent = SizeToContent.Manual;
            var containerWidth = AddLevelButton.ActualWidth + DeleteLevelButton.ActualWidth + CopyLevelButton.ActualWidth + HasHeaderCheckbox.ActualWidth + 220;
            container.Width = containerWidth;
            container.Height = 280;
            container.MinWidth = containerWidth;
            container.MinHeight = 280;

            var ft = new FormattedText(ResourceManagers.CustomSort.GetString("SortBy"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, Brushes.Black, new NumberSubstitution(), 1);
            var sortByWidth = ft.Width + 15;
            ft = new FormattedText(ResourceManagers.CustomSort.GetString("ThenBy"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, Brushes.Black, new NumberSubstitution(), 1);
            var thenByWidth = ft.Width + 15;
            this._sortByThenByMaxWidth = Math.Max(sortByWidth, thenByWidth);
            this.NotifyChange();
            container.ResizeMode = ResizeMode.CanResize;
            _isUsercontrolLoaded = true;

            #endregion
        }


        #endregion

        #region toggle-click-event

        /// <summary>
        /// Opens the picker for the level owning the clicked button, found through its CustomButton
        /// ancestor rather than the selection. Unknown column data shows a single no-fill or
        /// default font color entry, and an empty list or missing item gives index 0.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void DropDownPopupButton_Checked(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).GetVisualParentOrSelf<CustomButton>().DataContext as CustomSortItem;

            var sortBy = item.SortBySelectedIndex;
            var sortOn = item.SortOnSelectedIndex;
            var filterdata = this.GetFilterColumnData(sortBy);
            var content = ((sender as FrameworkElement).TemplatedParent) as ContentControl;
            ColorPickerControl popup = null;
            switch (sortOn)
            {
                case 1:
                    popup = content.Template.FindName("cpCellColor", content) as ColorPickerControl;
                    var fill = ((CustomSortItem)content.DataContext).SourceItem;
                    int fillIndex = filterdata.Fills != null && filterdata.Fills.Length != 0 && fill != null ?
                        Array.IndexOf(filterdata.Fills, fill) : 0;
                    InitCellColorPicker(popup, filterdata.Type != FilterDataType.Unknown ? filterdata.Fills : new Fill[] { Fill.NoFill }, fillIndex);
                    break;
                case 2:
                    popup = content.Template.FindName("cpFontColor", content) as ColorPickerControl;
                    var fontColor = ((CustomSortItem)content.DataContext).SourceItem;
                    int @fontColorIndex =
                        filterdata.FontColors != null && filterdata.FontColors.Length != 0 && fontColor != null ?
                        Array.IndexOf(filterdata.FontColors, fontColor) : 0;

                    InitFontColorPicker(popup, filterdata.Type != FilterDataType.Unknown ? filterdata.FontColors : new Color[] { this.DEFAULTFONTCOLOR }, fontColorIndex);
                    break;
                case 3:
                    popup = content.Template.FindName("cpCfIcon", content) as ColorPickerControl;
                    var cfIcon = ((CustomSortItem)content.DataContext).SourceItem;
                    int cfIconIndex =
                        filterdata.Icons != null && filterdata.Icons.Length != 0 && cfIcon != null ?
                        Array.IndexOf(filterdata.Icons, cfIcon) : 0;

                    InitCfPicker(popup, filterdata.Icons == null || filterdata.Icons.Length == 0 ? new CfIcon[] { CfIcon.NoIcon } : filterdata.Icons, cfIconIndex);
                    break;
            }
            item.IsPopupShown = true;

            item.NotifyChange();
        }

        /// <summary>
        /// Closes the selected level's popup and refreshes its bindings.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void DropDownPopupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var item = listView1.SelectedItem as CustomSortItem;
            item.IsPopupShown = false;
            item.NotifyChange();
        }

        [Obfuscation(Exclude = true)]
        private void DropDownPopupButton_KeyDown(object sender, KeyEventArgs e)
        {
            // simulates mouse-click on TogglePopupButton with F4-key or escape-key.
            var toggleSortOnPopupButton = sender as TogglePopupButton;
            // The key may come from the toggle button itself or from an element containing one,
            // which is then searched in the visual tree.
            if (toggleSortOnPopupButton != null || (toggleSortOnPopupButton = FindVisualChild<TogglePopupButton>(sender as FrameworkElement)) != null)
            {
                if (e.Key == Key.F4)
                {
                    if (toggleSortOnPopupButton.IsChecked == false)
                        DropDownPopupButton_Checked(sender, null);
                    else if (toggleSortOnPopupButton.IsChecked == true)
                        DropDownPopupButton_Unchecked(sender, null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape) // emulates popup closing when pressing escape-key
                         if (toggleSortOnPopupButton.IsChecked == true)
                    {
                        DropDownPopupButton_Unchecked(sender, null);
                        e.Handled = true;
                    }

            }
        }

        /// <summary>
        /// Selects the row containing the pressed element before its dropdown reacts, so handlers
        /// that read listView1.SelectedItem act on that row. The local function walks visual
        /// parents up to the enclosing ListViewItem.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void DropDown_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Implements without current item highlighting when editing.
            ListViewItem GetAncestorOfType(FrameworkElement child)
            {
                var parent = VisualTreeHelper.GetParent(child);
                if (parent != null && !(parent is ListViewItem))
                    return GetAncestorOfType(parent as FrameworkElement);
                return parent as ListViewItem;
            }

            var contentSource = sender as FrameworkElement;
            if (contentSource != null)
            {
                ListViewItem item = GetAncestorOfType(contentSource);
                int index = item != null ? listView1.ItemContainerGenerator.IndexFromContainer(item) : -1;
                if (index != -1)
                {
                    this.listView1.SelectedIndex = index;
                }

            }
        }
        #endregion

        #region IDialogControl event handling

        /// <summary>
        /// Puts the spreadsheet selection back on the full range, header row included, for plain
        /// ranges.
        /// </summary>
        public void OnClosing()
        {
            UpdateSpreadSelection(false);
        }

        public void OnShown()
        {

        }
        #endregion
        #endregion
    }
}
