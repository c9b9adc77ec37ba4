/*
 * Builds a checkable list of the distinct values in a filtered column and turns the user's choices
 * into filter criteria. Text values, a blank entry and dates grouped by year, month and day (and
 * by hour, minute and second when any date carries a time) come from a FilterData. A search box,
 * refreshed 500 ms after typing stops, narrows the list. UpdateFilterCollection rebuilds the
 * shared _filterItems list on every refresh, and that list, with _lastText, _indexes and
 * _selectedItemIndex, is what the OK handler reads. OnOKClick fills either a RangeFilterCommand or
 * a PivotTableFilterCommand and then closes the hosting ContextMenu. The data must be supplied
 * through SetCandidateItems or UpdateDataInfo before the template is applied, and the template
 * must be applied before Loaded, because both steps read parts and data without null checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Core;
using GrapeCity.Wpf.SpreadSheet.Res;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [TemplatePart(Name = "ItemsPresenter", Type = typeof(TreeView))]
    [TemplatePart(Name = "OKButon", Type = typeof(Button))]
    [TemplatePart(Name = "CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "SearchTextBox", Type = typeof(SearchTextBox))]
    internal sealed class AutoFilterEditor : Control
    {
        #region definition
        /// <summary>
        /// The flat list bound to the tree. After a rebuild it may hold a header item at index 0
        /// ("All" or "Select all search results"), an AddCurrentFilterItem at index 1 (multi-select
        /// search only), value items after them and, possibly, a BlankFilterItem at the end. Date
        /// items keep their finer levels in Children.
        /// </summary>
        private AutoFilterItemCollection _filterItems;
        /// <summary>
        /// The source of Texts, DateValues, the Blanks flag and the date formatter. It is
        /// dereferenced without a null check by UpdateFilterCollection, OnApplyTemplate and
        /// TextChanged.
        /// </summary>
        private FilterData _filterData;
        /// <summary>
        /// The filter already on the column, kept by SetCandidateItems. A null filter does not
        /// clear it, so it carries over until another MultiValuesFilter replaces it.
        /// </summary>
        private MultiValuesFilter _multiValueFilter;
        private CustomFilter _customFilter;
        /// <summary>
        /// True when the column's current filter is not a MultiValuesFilter. In that case
        /// valuesIsChecked leaves values unchecked whenever no multi-value filter is present.
        /// </summary>
        private bool _isOtherTypeFiltering;
        private SearchTextBox _searchTextBox;
        /// <summary>
        /// Debounces typing. Each text change restarts it, and OnTimer rebuilds the list once the
        /// user has paused for 500 ms.
        /// </summary>
        private DispatcherTimer _textChangeTimer;
        /// <summary>
        /// The search text as of the last rebuild. When it is empty, the criterion builders treat
        /// index 0 of _filterItems as the "All" header.
        /// </summary>
        private string _lastText;
        /// <summary>
        /// The owning control. It is the owner of the message box and gets focus back when the menu
        /// closes.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Bitmap of FilterData text indexes supplied by UpdateDataInfo. In index mode a null value
        /// means that no item is singled out.
        /// </summary>
        private IndexBitmap _indexes = null;
        /// <summary>
        /// Recomputed on every rebuild from the count of DateValues. It also decides, in
        /// OnApplyTemplate, whether the search-type chooser is shown.
        /// </summary>
        private bool _hasDate;
        /// <summary>
        /// Set during a rebuild as soon as any date has a non-zero time of day. It makes the date
        /// tree go down to seconds and adds time parts to the search types and to the date
        /// criteria.
        /// </summary>
        private bool _hasTime;

        #endregion

        #region properties
        private System.Resources.ResourceManager FilterContextMenuResource
        {
            get
            {
                return UI.ResourceManagers.FilterContextMenu;
            }
        }

        /// <summary>
        /// Template parts. They stay null until OnApplyTemplate assigns them.
        /// </summary>
        private TreeView ItemsPresenter { get; set; }
        private StackPanel MaximumItems { get; set; }

        private TextBlock NoResult { get; set; }

        private Button OKButton { get; set; }

        /// <summary>
        /// Internal so that callers can move focus to it through SelectChildElement.
        /// </summary>
        internal Button CancelButton { get; set; }
        /// <summary>
        /// OnOKClick checks the runtime type of this command. A RangeFilterCommand or a
        /// PivotTableFilterCommand is filled and executed; any other command only leads to the menu
        /// being closed.
        /// </summary>
        internal System.Windows.Input.ICommand Command { get; set; }
        /// <summary>
        /// Which date part a keyword is matched against. UpdateDataInfo resets it to None, and the
        /// search-type combo box sets it.
        /// </summary>
        internal SearchType SearchType { get; set; }

        internal SearchTextBox SearchTextBox { get { return _searchTextBox; } }

        /// <summary>
        /// Raised to true when the existing filter matches a listed text, date or blank value, or
        /// when UpdateDataInfo receives indexes without the multi-select option. Only
        /// UpdateDataInfo sets it back to false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(AutoFilterEditor), new PropertyMetadata(false));
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        internal IndexBitmap CheckedIndexes { get { return _indexes; } }

        private CheckBox chkSelectMultipleItems { get; set; }

        /// <summary>
        /// True means check-box mode, where OK collects every checked item. False means
        /// single-choice mode, where OK uses the selected tree item and the rebuild checks at most
        /// one value.
        /// </summary>
        public static readonly DependencyProperty IsSelectMultipleItemsProperty = DependencyProperty.Register("SelectMultipleItems", typeof(bool), typeof(AutoFilterEditor), new PropertyMetadata(false));
        public bool SelectMultipleItems
        {
            get { return (bool)GetValue(IsSelectMultipleItemsProperty); }
            set { SetValue(IsSelectMultipleItemsProperty, value); }
        }

        private StackPanel pnlSelectMultiItems { get; set; }

        /// <summary>
        /// Controls whether the multi-select panel is visible. It also chooses the text of the
        /// header item, "ContextMenu.All" when shown and "ContextMenu.SelectAll" otherwise.
        /// </summary>
        public static readonly DependencyProperty IsShowSelectMultipleItemsProperty = DependencyProperty.Register("ShowSelectMultipleItems", typeof(bool), typeof(AutoFilterEditor), new PropertyMetadata(false));
        public bool ShowSelectMultipleItems
        {
            get { return (bool)GetValue(IsShowSelectMultipleItemsProperty); }
            set { SetValue(IsShowSelectMultipleItemsProperty, value); }
        }

        #endregion

        #region constructor
        static AutoFilterEditor()
        {
            // Points the default style key at this type so that the theme style for
            // AutoFilterEditor is used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoFilterEditor), new FrameworkPropertyMetadata(typeof(AutoFilterEditor)));
        }

        /// <summary>
        /// Creates the debounce timer and the item collection. Its all-checked and all-unchecked
        /// events re-evaluate the OK button. The template-part events are attached in Loaded rather
        /// than here because the parts do not exist yet.
        /// </summary>
        public AutoFilterEditor(BelnoRex spread)
        {
            _spread = spread;
            DefaultStyleKey = typeof(AutoFilterEditor);
            IsTabStop = false;
            _textChangeTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 500), DispatcherPriority.Background, OnTimer, Dispatcher);
            // The DispatcherTimer constructor that takes a callback starts the timer, so it is
            // stopped right away. Only typing in the search box should start it.
            _textChangeTimer.Stop();
            _filterItems = new AutoFilterItemCollection();
            _filterItems.AllItemUnchecked += OnAllFilterItemUnchecked;
            _filterItems.AllItemChecked += OnAllFilterItemChecked;
            SelectMultipleItems = true;
            ShowSelectMultipleItems = false;
            Loaded += AutoFilterEditor2_Loaded;
            Unloaded += AutoFilterEditor2_Unloaded;
        }

        /// <summary>
        /// Sets up the pivot-table path. It stores the data and the index bitmap, clears the search
        /// type, rebuilds the list with no keyword, and then applies the multi-select options and
        /// the OK state.
        /// </summary>
        internal void UpdateDataInfo(FilterData filterData, IndexBitmap indexes, bool showSelectMultiOption, bool allowMultipleSelect)
        {
            _filterData = filterData;
            _indexes = indexes;
            SearchType = SearchType.None;
            UpdateFilterCollection(null);
            // This is set after the first rebuild, so that rebuild still uses the previous mode
            // (false on a new editor). Later rebuilds from Loaded, typing or search-type changes
            // take each item's check state from the index bitmap.
            _findByIndex = true;
            ShowSelectMultipleItems = showSelectMultiOption;
            SelectMultipleItems = allowMultipleSelect;
            // The panel is null until the template is applied. OnApplyTemplate sets the same
            // visibility once the panel exists.
            if (pnlSelectMultiItems != null)
            {
                pnlSelectMultiItems.Visibility = ShowSelectMultipleItems ? Visibility.Visible : Visibility.Collapsed;
            }
            UpdateOkButtonState();
            // When the multi-select option is shown, the flag always starts false. Otherwise it
            // reflects whether a bitmap of indexes was passed in.
            if (ShowSelectMultipleItems)
            {
                IsChecked = false;
            }
            else
            {
                IsChecked = indexes != null;
            }
        }

        /// <summary>
        /// Detaches exactly the handlers that Loaded attaches, so a menu that is reopened does not
        /// run each handler twice.
        /// </summary>
        private void AutoFilterEditor2_Unloaded(object sender, RoutedEventArgs e)
        {
            _searchTextBox.KeyDown -= SearchTextBox_KeyDown;
            _searchTextBox.PreviewMouseRightButtonUp -= SearchTextBox_PreviewMouseRightButtonUp;
            _searchTextBox.TextChanged -= SearchTextBox_TextChanged;
            _searchTextBox.SearchCanceled -= SearchTextBox_SearchCanceled;
            _searchTextBox.SearchTypeChanged -= _searchTextBox_SearchTypeChanged;
            ItemsPresenter.KeyDown -= ItemsPresenter_KeyDown;
            ItemsPresenter.GotFocus -= ItemsPresenter_GotFocus;
        }
        /// <summary>
        /// Rebuilds with whatever text the box holds once the search has been cancelled.
        /// </summary>
        private void SearchTextBox_SearchCanceled(object sender, RoutedEventArgs e)
        {
            UpdateFilterAndButton();
        }

        /// <summary>
        /// Attaches the handlers for the search box and the tree, then rebuilds from the current
        /// search text. _searchTextBox and ItemsPresenter must already have been resolved by
        /// OnApplyTemplate.
        /// </summary>
        private void AutoFilterEditor2_Loaded(object sender, RoutedEventArgs e)
        {
            _searchTextBox.KeyDown += SearchTextBox_KeyDown;
            _searchTextBox.PreviewMouseRightButtonUp += SearchTextBox_PreviewMouseRightButtonUp;
            _searchTextBox.TextChanged += SearchTextBox_TextChanged;
            _searchTextBox.SearchCanceled += SearchTextBox_SearchCanceled;
            _searchTextBox.SearchTypeChanged += _searchTextBox_SearchTypeChanged;
            ItemsPresenter.KeyDown += ItemsPresenter_KeyDown;
            ItemsPresenter.GotFocus += ItemsPresenter_GotFocus;
            UpdateFilterAndButton();
        }

        /// <summary>
        /// When true, UpdateFilterCollection decides each text item's check state from _indexes and
        /// _selectedItemIndex instead of from the current filter. Only UpdateDataInfo sets it.
        /// </summary>
        private bool _findByIndex;

        /// <summary>
        /// Handles both Checked and Unchecked of the multi-select box. It keeps the user's current
        /// pick in _selectedItemIndex so that the rebuilt list shows the same choice in the other
        /// mode. The mode being switched to is taken as the negation of SelectMultipleItems as it
        /// stands when the handler runs.
        /// </summary>
        private void ChkSelectMultipleItems_Checked(object sender, RoutedEventArgs e)
        {
            _lastText = _searchTextBox.Text;
            _selectedItemIndex = -1;
            bool selectMultipleItems = !SelectMultipleItems;
            bool isOtherSearch = !string.IsNullOrEmpty(_lastText);
            if (_filterItems != null && _filterItems.Count > 0)
            {
                // Switching to multi-select. While searching, the selected item's FilterDataIndex
                // is kept, and both -1 (nothing selected) and -2 (header selected) become 0.
                if (selectMultipleItems)
                {
                    if (isOtherSearch)
                    {
                        _selectedItemIndex = Math.Max(0, GetSelectedIndex(selectMultipleItems));
                    }
                    else
                    {
                        // Switching to multi-select with no search. An indeterminate "All" header
                        // means only some values are checked. Exactly one checked value keeps its
                        // index, two or more give -2, and none leaves -1. A header that is fully
                        // checked or unchecked gives -2.
                        AutoFilterItem selectAll = _filterItems[0];
                        if (selectAll.IsChecked == null)
                        {
                            for (int i = 1, count = _filterItems.Count; i < count; i++)
                            {
                                if (_filterItems[i].IsChecked == true)
                                {
                                    if (_selectedItemIndex != -1)
                                    {
                                        _selectedItemIndex = -2;
                                        break;
                                    }
                                    else
                                    {
                                        _selectedItemIndex = _filterItems[i].FilterDataIndex;
                                    }
                                }
                            }
                        }
                        else
                        {
                            _selectedItemIndex = -2;
                        }
                    }
                }
                else
                {
                    // Switching to single-select. During a search the selection is only carried
                    // over when an index bitmap was supplied; without a search it always is.
                    if (isOtherSearch)
                    {
                        if (_indexes != null)
                        {
                            _selectedItemIndex = GetSelectedIndex(selectMultipleItems);
                        }
                    }
                    else
                    {
                        _selectedItemIndex = GetSelectedIndex(selectMultipleItems);
                    }
                }
            }
            UpdateFilterAndButton();
        }

        /// <summary>
        /// Carries a choice across a mode switch. -1 means none, -2 means every value (the header),
        /// and a value of 0 or more is one FilterData text index. TextChanged resets it to -1.
        /// </summary>
        private int _selectedItemIndex = -1;
        /// <summary>
        /// Selects the item at the given position among the tree's top-level items and scrolls it
        /// into view. UpdateLayout runs first so that the item containers are generated, because
        /// ContainerFromItem returns null for items that have no container yet.
        /// </summary>
        private void SetSelectedItem(int index)
        {
            TreeView item = ItemsPresenter;
            item.UpdateLayout();
            if (item.Items.Count > 0)
            {
                object dataItem = item.Items[index];
                TreeViewItem container = (TreeViewItem)item.ItemContainerGenerator.ContainerFromItem(dataItem);
                if (container != null)
                {
                    container.IsSelected = true;
                    container.BringIntoView();
                }
            }
        }

        /// <summary>
        /// When the tree gains focus with nothing selected, focus moves to the first item's
        /// container so that arrow keys and Space act on an item straight away.
        /// </summary>
        private void ItemsPresenter_GotFocus(object sender, RoutedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView != null && treeView.SelectedItem == null && treeView.Items.Count > 0)
            {
                TreeViewItem item = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(treeView.Items[0]);
                item.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the search part chosen in the combo box. It shows a matching watermark and
        /// rebuilds the list, because the keyword is then matched against a different part of each
        /// date.
        /// </summary>
        private void _searchTextBox_SearchTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                object searchType = comboBox.SelectedValue;
                if (searchType is SearchType element)
                {
                    SearchType = element;
                    switch (element)
                    {
                        case SearchType.All:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchAll");
                            break;
                        case SearchType.Year:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchYear");
                            break;
                        case SearchType.Month:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchMonth");
                            break;
                        case SearchType.Date:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchDate");
                            break;
                        case SearchType.Hour:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchHour");
                            break;
                        case SearchType.Minute:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchMinute");
                            break;
                        case SearchType.Second:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchSecond");
                            break;
                        default:
                            _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.Search");
                            break;
                    }
                    UpdateFilterAndButton();
                }
            }
        }

        /// <summary>
        /// Enter confirms like the OK button. Space flips the selected item's check state, and an
        /// indeterminate (null) state counts as unchecked, so it becomes checked.
        /// </summary>
        private void ItemsPresenter_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Handled)
            {
                TreeView itemsPresenter = sender as TreeView;
                if (itemsPresenter != null)
                {
                    switch (e.Key)
                    {
                        case Key.Enter:
                            OnOKClick();
                            break;
                        case Key.Space:
                            {
                                var selectedItem = itemsPresenter.SelectedItem as AutoFilterItem;
                                if (selectedItem != null)
                                {
                                    if (selectedItem.IsChecked.GetValueOrDefault())
                                    {
                                        selectedItem.IsChecked = false;
                                    }
                                    else
                                    {
                                        selectedItem.IsChecked = true;
                                    }
                                    e.Handled = true;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Key.System is marked handled so that Alt combinations typed in the box go no further.
        /// Enter confirms the filter and is marked handled as well.
        /// </summary>
        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                OnOKClick();
            }
        }

        /// <summary>
        /// Marking the preview right-button release as handled stops it from reaching the search
        /// box.
        /// </summary>
        private void SearchTextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Records the data and classifies the filter currently on the column before rebuilding. A
        /// MultiValuesFilter is kept for matching values. A CustomFilter, or any other filter type,
        /// sets _isOtherTypeFiltering. A null filter clears that flag but leaves the earlier stored
        /// filters in place.
        /// </summary>
        internal void SetCandidateItems(FilterData filterData, Filter filter)
        {
            _filterData = filterData;
            if (filter != null)
            {
                MultiValuesFilter multiValueFilter = filter as MultiValuesFilter;
                if (multiValueFilter != null)
                {
                    _multiValueFilter = multiValueFilter;
                    _isOtherTypeFiltering = false;
                }
                else
                {
                    CustomFilter customFilter = filter as CustomFilter;
                    if (customFilter != null)
                    {
                        _customFilter = customFilter;
                        _isOtherTypeFiltering = true;
                    }
                    else
                    {
                        _isOtherTypeFiltering = true;
                    }
                }
            }
            else
            {
                _isOtherTypeFiltering = false;
            }
            UpdateFilterCollection(null);
        }

        /// <summary>
        /// Reads a time pattern to find out whether hours are shown on a 12-hour clock and how the
        /// AM/PM designator is written. For example, "h:mm:ss tt" gives hour24Mode false and amPM
        /// "tt", while "HH:mm:ss" gives true and null.
        /// </summary>
        private void ParseHourInfo(string s, out string amPM, out bool hour24Mode)
        {
            amPM = null;
            hour24Mode = true;
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            int n = s.Length;
            // A pattern of one character is a standard format specifier, not a custom pattern.
            // Only "t" or "T" is mapped here, to a full designator, and the 24-hour default stays.
            if (n == 1)
            {
                if (s == "t" || s == "T")
                {
                    amPM = "tt";
                }
                return;
            }

            int tc = 0;
            for (int i = 0; i < n; i++)
            {
                char ch = s[i];
                switch (ch)
                {
                    case 't':
                        tc++;
                        break;
                    case 'h':
                        hour24Mode = false;
                        break;
                    // Quoted literals are skipped so that letters inside them do not count as 'h'
                    // or 't'. A backslash inside the quotes also skips the character after it.
                    case '\'':
                    case '\"':
                        char endQuote = s[i];
                        ++i;
                        while (i < n)
                        {
                            if (s[i] == '\\')
                            {
                                ++i;
                            }
                            else if (s[i] == endQuote)
                            {
                                break;
                            }
                            ++i;
                        }
                        break;
                }
            }

            // One 't' in the pattern means the one-letter designator and more than one means the
            // full designator. Each 't' outside quotes anywhere in the pattern adds to the count.
            if (tc > 0)
            {
                amPM = (tc == 1) ? "t" : "tt";
            }
        }

        /// <summary>
        /// Rebuilds _filterItems in place for a keyword. Date nodes come first, then up to 1000
        /// text items, then the blank item, and last the header items inserted at the front. The
        /// tree is then rebound and an item is selected in single-select mode.
        /// </summary>
        private void UpdateFilterCollection(string keyword)
        {
            // Decides the starting check state of a value. With a keyword, every match starts
            // checked. With a multi-value filter, a string is matched case-insensitively against
            // its text items, an empty string follows FilterByBlank, and a DateTime is tested
            // against its date groups. Values of other types start unchecked. Without that filter
            // the result is the inverse of _isOtherTypeFiltering.
            bool valuesIsChecked(MultiValuesFilter filter, object value)
            {
                if (!string.IsNullOrEmpty(keyword))
                {
                    return true;
                }
                if (filter != null)
                {
                    if (value is string s)
                    {
                        if (string.IsNullOrEmpty(s))
                        {
                            return filter.FilterByBlank;
                        }
                        for (int i = 0, count = filter.TextItemCount; i < count; i++)
                        {
                            if (filter.GetTextItem(i).Equals(s, StringComparison.OrdinalIgnoreCase))
                            {
                                IsChecked = true;
                                return true;
                            }
                        }
                        return false;
                    }
                    else if (value is DateTime v)
                    {
                        for (int i = 0, count = filter.DateGroupItemCount; i < count; i++)
                        {
                            if (filter.GetDateGroupItem(i).IsMatched(v))
                            {
                                IsChecked = true;
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else
                {
                    return !_isOtherTypeFiltering;
                }
                return false;
            }

            AutoFilterItemCollection list = _filterItems;
            // Change notifications are suspended while the list is cleared and refilled, so the
            // all-checked and all-unchecked events do not fire for each item. They are resumed
            // just before the tree is rebound.
            list.SuspendItemPropertyChanged();
            list.Clear();
            bool allItemIsChecked = true;

            FilterData.DateTimeItem[] dates = _filterData.DateValues;
            int dateCount = (dates != null) ? dates.Length : 0;
            _hasDate = (dateCount > 0);

            MultiValuesFilter filter = _multiValueFilter;
            // A blank or whitespace keyword becomes null. Any other keyword is trimmed and
            // lower-cased before it is turned into a pattern.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                keyword = null;
            }
            else
            {
                keyword = keyword.Trim().ToLowerInvariant();
            }
            bool hasKeyword = !string.IsNullOrEmpty(keyword);
            // A plain keyword is wrapped as "*keyword*" so that it matches anywhere in a value;
            // "app" becomes "*app*" and matches "Apple". A keyword that already has wildcards, or
            // is exactly "~", is used as it is.
            string key = hasKeyword ? (Wildcard.IsWildcardPattern(keyword) || keyword == "~" ? keyword : "*" + keyword + "*") : null;
            WildcardToken[] tokens = key == null ? null : Wildcard.ParseTokens(key, false);
            SearchType searchType = SearchType;
            // Ends up in ItemsPresenter.Tag and records the deepest date level reached by the
            // search: 0 month, 1 day, 2 hour, 3 minute, 4 or 5 second.
            int selectedDateItemIndex = -1;

            // Text and blank items are listed only without a keyword, or when the search type is
            // All, None or Year (which falls to default). Searching by month, day or time part
            // lists dates only and presets the level recorded in Tag.
            bool needAllSearch = false;
            if (hasKeyword)
            {
                switch (searchType)
                {
                    case Controls.SearchType.Month:
                        selectedDateItemIndex = 0;
                        break;
                    case Controls.SearchType.Date:
                        selectedDateItemIndex = 1;
                        break;
                    case Controls.SearchType.Hour:
                        selectedDateItemIndex = 2;
                        break;
                    case Controls.SearchType.Minute:
                        selectedDateItemIndex = 3;
                        break;
                    case Controls.SearchType.Second:
                        selectedDateItemIndex = 5;
                        break;
                    case Controls.SearchType.All:
                    default:
                        needAllSearch = true;
                        break;
                }
            }
            else
            {
                needAllSearch = true;
            }

            if (_hasDate)
            {
                string yearFormat = "yyyy";
                string dayFormat = "dd";
                string monthFormat = "MMMM";
                string hourFormat = "hh";
                string minuteFormat = ":mm";
                string secoundFormat = ":ss";
                // One date with a non-zero time of day is enough to switch the whole tree to the
                // time levels.
                foreach (FilterData.DateTimeItem item in dates)
                {
                    if (item.Value.TimeOfDay != TimeSpan.Zero)
                    {
                        _hasTime = true;
                        break;
                    }
                }

                // Takes the day and year formats from the culture patterns. For a MonthDayPattern
                // of "MMMM d", 'd' is at 5 and 'M' at 0, so Substring(5) gives "d". A lone "d"
                // would be read as the short-date standard specifier, so it becomes "d ". For "d
                // MMMM" the result is Substring(0, 2), which is "d ".
                DateTimeFormatInfo info = _filterData.DateTimeFormatter.Culture.DateTimeFormat;
                if (info != null)
                {
                    int index = info.MonthDayPattern.IndexOf("d");
                    int len = info.MonthDayPattern.IndexOf("M");
                    dayFormat = (len < 0) ? "%d" :
                        ((index > len) ? info.MonthDayPattern.Substring(index) : info.MonthDayPattern.Substring(0, len - index));
                    if (dayFormat == "d")
                    {
                        dayFormat = "d ";
                    }
                    // The year format comes from the part of YearMonthPattern beside the month.
                    // For "MMMM yyyy" that is "yyyy". For the Japanese calendar it is the long
                    // date pattern with the month-day pattern removed, which leaves the era and
                    // year.
                    index = info.YearMonthPattern.IndexOf("y");
                    len = info.YearMonthPattern.IndexOf("M");
                    yearFormat = info.Calendar is JapaneseCalendar ? info.LongDatePattern.Replace(info.MonthDayPattern, "") :
                        (len < 0) ? "yyyy" :
                        ((index > len) ? info.YearMonthPattern.Substring(index) : info.YearMonthPattern.Substring(0, len - index));
                    string amPM;
                    bool hour24Mode;
                    // Builds the hour label from the long time pattern. For "h:mm:ss tt" it
                    // becomes "hh tt", and for "HH:mm:ss" it stays "HH".
                    ParseHourInfo(info.LongTimePattern, out amPM, out hour24Mode);
                    hourFormat = (hour24Mode ? "HH" : "hh") + (string.IsNullOrEmpty(amPM) ? string.Empty : " " + amPM);
                }

                // Each date is rendered once per tree level. Minutes and seconds carry a leading
                // colon, so a time of 10:05:09 gives ":05" and ":09".
                for (int i = 0; i < dateCount; i++)
                {
                    FilterData.DateTimeItem dateItem = dates[i];
                    DateTime date = dateItem.Value;
                    string yearValue = date.ToString(yearFormat, info);
                    string monthValue = date.ToString(monthFormat, info);
                    string dayValue = date.ToString(dayFormat, info);
                    string hourValue = date.ToString(hourFormat, info);
                    string minuteValue = date.ToString(minuteFormat, info);
                    string secoundValue = date.ToString(secoundFormat, info);

                    // With a keyword, a date is kept only if it matches. A chosen search type
                    // tests only that part, in the check after the switch. All or None tests the
                    // parts from finest to coarsest and skips the date when none of them matches.
                    if (hasKeyword)
                    {
                        string formatForMatchCriteria = null;
                        switch (searchType)
                        {
                            case Controls.SearchType.Year:
                                formatForMatchCriteria = yearFormat;
                                break;
                            case Controls.SearchType.Month:
                                formatForMatchCriteria = monthFormat;
                                break;
                            case Controls.SearchType.Date:
                                formatForMatchCriteria = dayFormat;
                                break;
                            case Controls.SearchType.Hour:
                                formatForMatchCriteria = hourFormat;
                                break;
                            case Controls.SearchType.Minute:
                                formatForMatchCriteria = minuteFormat;
                                break;
                            case Controls.SearchType.Second:
                                formatForMatchCriteria = secoundFormat;
                                break;
                            case Controls.SearchType.None:
                            case Controls.SearchType.All:
                                // Finer parts are tested first, and Math.Max keeps the deepest
                                // level matched by any date so far. A match on the second sets 4
                                // directly. A match on the year alone keeps the date but raises no
                                // level.
                                if (_hasTime)
                                {
                                    if (Wildcard.IsMatch(tokens, secoundValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {//second
                                        selectedDateItemIndex = 4;
                                    }
                                    else if (Wildcard.IsMatch(tokens, minuteValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    { //minute
                                        selectedDateItemIndex = Math.Max(3, selectedDateItemIndex);
                                    }
                                    else if (Wildcard.IsMatch(tokens, hourValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {//hour
                                        selectedDateItemIndex = Math.Max(2, selectedDateItemIndex);
                                    }
                                    else if (Wildcard.IsMatch(tokens, dayValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {//day
                                        selectedDateItemIndex = Math.Max(1, selectedDateItemIndex);
                                    }
                                    else if (Wildcard.IsMatch(tokens, monthValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    { //month
                                        selectedDateItemIndex = Math.Max(0, selectedDateItemIndex);
                                    }
                                    else if (Wildcard.IsMatch(tokens, yearValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {//year
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (Wildcard.IsMatch(tokens, dayValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        selectedDateItemIndex = Math.Max(1, selectedDateItemIndex);
                                    }
                                    else if (Wildcard.IsMatch(tokens, monthValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        selectedDateItemIndex = Math.Max(0, selectedDateItemIndex);
                                    }
                                    else if (!Wildcard.IsMatch(tokens, yearValue.ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        continue;
                                    }
                                }
                                break;
                        }

                        //check the selected date part is matched with the searching text
                        if (formatForMatchCriteria != null && !Wildcard.IsMatch(tokens, date.ToString(formatForMatchCriteria, info).ToLowerInvariant(), false, 0, StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }
                    }

                    // Nodes are found by their display text at each level, so dates that share a
                    // year, month or day share those ancestor nodes. Only the leaf (day, or second
                    // when times exist) gets the index into DateValues and a check state.
                    AutoFilterItem year = GetOrCreateItem(list, yearValue, null, DateTimeGrouping.Year);
                    AutoFilterItem month = GetOrCreateItem(year.Children, monthValue, year, DateTimeGrouping.Month, 1);
                    AutoFilterItem day = GetOrCreateItem(month.Children, dayValue, month, DateTimeGrouping.Day, 2);
                    if (!_hasTime)
                    {
                        day.FilterDataIndex = i;
                        day.IsChecked = valuesIsChecked(filter, date);
                    }
                    else
                    {
                        AutoFilterItem hour = GetOrCreateItem(day.Children, hourValue, day, DateTimeGrouping.Hour, 3);
                        AutoFilterItem minute = GetOrCreateItem(hour.Children, minuteValue, hour, DateTimeGrouping.Minute, 4);
                        AutoFilterItem second = GetOrCreateItem(minute.Children, secoundValue, minute, DateTimeGrouping.Second, 5);
                        second.FilterDataIndex = i;
                        second.IsChecked = valuesIsChecked(filter, date);
                    }
                }

                // When the search matched a day or coarser and only one year node remains, a
                // single month under it sets the level to 1, otherwise to 0.
                if (selectedDateItemIndex <= 1 && (list.Count == 1))
                {
                    if (list[0].Children.Count == 1)
                    {
                        selectedDateItemIndex = 1;
                    }
                    else
                    {
                        selectedDateItemIndex = 0;
                    }
                }
            }

            string[] texts = _filterData.Texts;
            bool checkedIsValid = true;
            bool uncheckedIsValid = true;
            var customFilter = _customFilter;
            // True when the column's custom filter is a single Contains criterion whose value is
            // either not a primitive value or is a string made of one space. In that case every
            // listed text starts checked and the editor's IsChecked flag is raised.
            var inValidValue = customFilter != null &&
                               customFilter.Criteria1.Operator != CustomFilterOperator.NotUsed &&
                               customFilter.Criteria2.Operator == CustomFilterOperator.NotUsed &&
                               customFilter.Criteria1.Operator == CustomFilterOperator.Contains &&
                               (!(customFilter.Criteria1.Value is IPrimitiveValue primitiveValue1) ||
                                (primitiveValue1.ValueType == PrimitiveValueType.String &&
                                 primitiveValue1.GetText(null, true).Equals(" ")));

            // A snapshot of the mode. In single-select mode at most one text item is checked in
            // index mode, and unCheckedItemIndex records the list position of the first checked
            // item so that it can be selected later.
            bool hadExceptedItems = SelectMultipleItems;
            int unCheckedItemIndex = -1;
            if (needAllSearch)
            {
                if (inValidValue)
                {
                    // At most 1000 texts are ever listed. The MaximumItems notice in the template
                    // tells the user when more exist.
                    int count = Math.Min(1000, texts.Length);
                    for (int i = 0; i < count; i++)
                    {
                        var text = texts[i];
                        if (!hasKeyword || Wildcard.IsMatch(tokens, text, false, 0, StringComparison.CurrentCultureIgnoreCase))
                        {
                            var item = new AutoFilterItem
                            {
                                IsChecked = true,
                                DisplayText = text,
                                Criterion = text,
                                FilterDataIndex = i
                            };
                            list.Add(item);
                        }
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].IsChecked = true;
                    }
                }
                else
                {
                    // In index mode, a carried-over choice replaces the supplied bitmap. -2 drops
                    // it, so every value counts as checked in multi-select mode, and an index of 0
                    // or more becomes a bitmap holding only that bit.
                    IndexBitmap indexes = _indexes;
                    var hasFilter = string.IsNullOrEmpty(keyword);
                    if (_findByIndex)
                    {
                        if (_selectedItemIndex == -2)
                        {
                            indexes = null;
                        }
                        else if (_selectedItemIndex != -1)
                        {
                            indexes = new IndexBitmap();
                            indexes.Set(_selectedItemIndex);
                        }
                    }
                    for (int i = 0, count = Math.Min(1000, texts.Length); i < count; i++)
                    {
                        string text = texts[i];
                        // In index mode empty texts are left out, because blanks are shown only
                        // through the separate blank item.
                        if (_findByIndex && string.IsNullOrEmpty(text))
                        {
                            continue;
                        }

                        if (hasKeyword && !Wildcard.IsMatch(tokens, text, false, 0, StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }
                        bool isChecked = false;
                        if (_findByIndex)
                        {
                            // In multi-select mode an item is checked when there is no bitmap,
                            // when its bit is set, or when there is a keyword and no carried
                            // choice. For example, with bits {2} and no search, only text 2 is
                            // checked; with a search and no choice, every match is checked.
                            if (hadExceptedItems)
                            {
                                if (indexes == null || indexes.Get(i) || (_selectedItemIndex == -1 && !hasFilter))
                                {
                                    isChecked = true;
                                }
                            }
                            else
                            {
                                // In single-select mode only the first text whose bit is set gets
                                // checked. Once its position is recorded, later matches stay
                                // unchecked.
                                if (unCheckedItemIndex == -1)
                                {
                                    if (indexes != null && indexes.Get(i))
                                    {
                                        isChecked = true;
                                    }
                                }
                            }
                        }
                        else if (allItemIsChecked && (valuesIsChecked(filter, text)))
                        {
                            isChecked = true;
                        }
                        string displayText = text;
                        AutoFilterItem filterItem = new AutoFilterItem
                        {
                            IsChecked = isChecked,
                            DisplayText = displayText,
                            Criterion = text,
                            FilterDataIndex = i,
                        };
                        list.Add(filterItem);
                        if (isChecked && !hadExceptedItems)
                        {
                            if (unCheckedItemIndex == -1)
                            {
                                unCheckedItemIndex = list.Count - 1;
                            }
                        }
                        checkedIsValid &= isChecked;
                        uncheckedIsValid = uncheckedIsValid && !isChecked;
                    }
                }
            }
            // The blank entry is added when the data has blanks and either no keyword is set or
            // the localized "Blanks" label matches it. It starts checked while searching, when no
            // filter is active, or when blanks are already filtered in, either through
            // FilterByBlank or a NotEqual-to-empty custom criterion.
            if (needAllSearch && _filterData.Blanks)
            {
                if (!hasKeyword || Wildcard.IsMatch(tokens, FilterContextMenuResource.GetString("ContextMenu.Blanks"), false, 0, StringComparison.CurrentCultureIgnoreCase))
                {
                    var blankItem = new BlankFilterItem();
                    list.Add(blankItem);
                    var isBlankFiltered = (filter != null && filter.FilterByBlank) ||
                                          (_customFilter != null &&
                                           _customFilter.Criteria2.Operator == CustomFilterOperator.NotUsed &&
                                           _customFilter.Criteria1.Operator == CustomFilterOperator.NotEqual &&
                                           _customFilter.Criteria1.Value.ValueType == PrimitiveValueType.Empty
                                          );
                    blankItem.IsChecked = hasKeyword || (filter == null && !_isOtherTypeFiltering) || isBlankFiltered;
                    IsChecked |= isBlankFiltered || inValidValue;
                }
            }

            // Header items are added only when there is no keyword or at least one match. Without
            // a keyword an "All" item is inserted. With a keyword in multi-select mode, "Select
            // all search results" goes at 0 and the AddCurrentFilterItem at 1. With a keyword in
            // single-select mode no header is added.
            if (list.Count > 0 || !hasKeyword)
            {
                if (string.IsNullOrEmpty(keyword))
                {
                    string all;
                    AutoFilterItem allItem;
                    all = FilterContextMenuResource.GetString(ShowSelectMultipleItems ? "ContextMenu.All" : "ContextMenu.SelectAll");
                    allItem = new AutoFilterItem { IsChecked = false, DisplayText = all, Criterion = all };
                    // The header's tri-state comes from the top-level items. The first item sets
                    // it, and the first later item that disagrees makes it null and stops the
                    // scan. Checks of true, true, false give true and then null; all false gives
                    // false.
                    for (int i = 0, count = list.Count; i < count; i++)
                    {
                        var item = list[i];
                        if ((i == 0) && (item.Criterion != AddCurrentFilterItem.Default))
                        {
                            allItem.IsChecked = item.IsChecked;
                        }
                        else if (item.IsChecked == true)
                        {
                            if (allItem.IsChecked == false)
                            {
                                allItem.IsChecked = null;
                                break;
                            }
                            allItem.IsChecked = true;
                        }
                        else
                        {
                            if (allItem.IsChecked == true)
                            {
                                allItem.IsChecked = null;
                                break;
                            }
                            allItem.IsChecked = false;
                        }
                    }
                    list.Insert(0, allItem);
                }
                else if (SelectMultipleItems)
                {
                    string selectAllSearchText;
                    AutoFilterItem selectAllSearchItem;
                    selectAllSearchText = FilterContextMenuResource.GetString("ContextMenu.SelectAllSearchResults");
                    selectAllSearchItem = new AutoFilterItem { IsChecked = true, DisplayText = selectAllSearchText, Criterion = selectAllSearchText };
                    // With a carried choice only part of the results is meant, so the header
                    // starts indeterminate rather than checked.
                    if (_selectedItemIndex >= 0)
                    {
                        selectAllSearchItem.IsChecked = null;
                    }
                    list.Insert(0, selectAllSearchItem);

                    // The criterion builders and OnOKClick find this item by checking index 1 for
                    // AddCurrentFilterItem.Default.
                    AutoFilterItem filterCurrentItem = new AddCurrentFilterItem();
                    list.Insert(1, filterCurrentItem);
                }
            }
            list.ResumeItemPropertyChanged();
            if (ItemsPresenter != null)
            {
                // The source is cleared before it is set again because the collection instance
                // never changes. Assigning the same instance again would not make the tree
                // regenerate its items.
                ItemsPresenter.Tag = selectedDateItemIndex;
                ItemsPresenter.ItemsSource = null;
                ItemsPresenter.ItemsSource = list;
                if (list.Count > 0)
                {
                    ItemsPresenter.Visibility = Visibility.Visible;
                    NoResult.Visibility = Visibility.Collapsed;
                    // In single-select mode the recorded position was taken before the headers
                    // were inserted. Without a keyword the "All" item shifts it by one, so a match
                    // at position 2 becomes 3. With a keyword no header is added. When nothing was
                    // checked, the first entry is selected.
                    if (!SelectMultipleItems)
                    {
                        if (unCheckedItemIndex != -1)
                        {
                            SetSelectedItem(hasKeyword ? unCheckedItemIndex : unCheckedItemIndex + 1);
                        }
                        else
                        {
                            SetSelectedItem(0);
                        }
                    }
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the tree's layout space while the "no
                    // matches" text is shown.
                    ItemsPresenter.Visibility = Visibility.Hidden;
                    NoResult.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// A predicate that keeps an item when its display text, or any descendant's display text,
        /// contains the last search text case-insensitively. Any object that is not an
        /// AutoFilterItem is rejected, and an empty search keeps everything.
        /// </summary>
        private bool FilterBySearchText(object obj)
        {
            AutoFilterItem item = obj as AutoFilterItem;
            if (item == null)
            {
                return false;
            }
            string searchText = _lastText?.ToLower();
            if (string.IsNullOrEmpty(searchText))
            {
                return true;
            }
            if (item.DisplayText.ToLower().Contains(searchText))
            {
                return true;
            }
            int count = item.Children.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (FilterBySearchText(item.Children[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // Stopping first makes each pause in typing cause one rebuild instead of one per
            // interval.
            _textChangeTimer.Stop();
            UpdateFilterAndButton();
        }

        /// <summary>
        /// Takes a snapshot of the search text before rebuilding, because the OK-time criterion
        /// builders read _lastText to tell whether index 0 is the "All" header.
        /// </summary>
        internal void UpdateFilterAndButton()
        {
            _lastText = _searchTextBox.Text;
            UpdateFilterCollection(_lastText);
            UpdateOkButtonState();
        }

        /// <summary>
        /// In multi-select mode OK is enabled while any item, headers included, is checked or
        /// indeterminate. In single-select mode it depends only on whether a tree item is selected.
        /// Before the template is applied nothing is done.
        /// </summary>
        private void UpdateOkButtonState()
        {
            if (OKButton != null)
            {
                if (SelectMultipleItems)
                {
                    if (_filterItems != null)
                    {
                        for (int i = 0, count = _filterItems.Count; i < count; i++)
                        {
                            if (_filterItems[i].IsChecked != false)
                            {
                                OKButton.IsEnabled = true;
                                return;
                            }
                        }
                    }
                    OKButton.IsEnabled = false;
                }
                else
                {
                    OKButton.IsEnabled = (ItemsPresenter.SelectedItem != null);
                }
            }
        }
        /// <summary>
        /// Raised by the collection when its items become all unchecked or all checked, which are
        /// the cases that change whether OK can be used.
        /// </summary>
        private void OnAllFilterItemUnchecked(object sender, EventArgs e)
        {
            UpdateOkButtonState();
        }

        private void OnAllFilterItemChecked(object sender, EventArgs e)
        {
            UpdateOkButtonState();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Resolves the named parts and sets their text from resources. The date search chooser
            // is shown only if a rebuild before this found dates, and it gets the time parts only
            // if times were found. _filterData must already be set because IsMaximumItems is read
            // here. Parts fetched with a cast throw if they are missing from the template; parts
            // fetched with "as" become null.
            base.OnApplyTemplate();
            _searchTextBox = GetTemplateChild("SearchTextBox") as SearchTextBox;
            if (_hasDate)
            {
                _searchTextBox.SearchTypeVisibility = Visibility.Visible;
                if (_hasTime)
                {
                    _searchTextBox.AvailableSearchTypes = new Dictionary<SearchType, string>
                    {
                        {SearchType.All,FilterContextMenuResource.GetString("ContextMenuTree.All") },
                        {SearchType.Year,FilterContextMenuResource.GetString("ContextMenuTree.Year") },
                        {SearchType.Month,FilterContextMenuResource.GetString("ContextMenuTree.Month") },
                        {SearchType.Date,FilterContextMenuResource.GetString("ContextMenuTree.Date") },
                        {SearchType.Hour,FilterContextMenuResource.GetString("ContextMenuTree.Hour") },
                        {SearchType.Minute,FilterContextMenuResource.GetString("ContextMenuTree.Minute") },
                        {SearchType.Second,FilterContextMenuResource.GetString("ContextMenuTree.Second") }
                    };
                }
                else
                {
                    _searchTextBox.AvailableSearchTypes = new Dictionary<SearchType, string>
                    {
                        {SearchType.All,FilterContextMenuResource.GetString("ContextMenuTree.All") },
                        {SearchType.Year,FilterContextMenuResource.GetString("ContextMenuTree.Year") },
                        {SearchType.Month,FilterContextMenuResource.GetString("ContextMenuTree.Month") },
                        {SearchType.Date,FilterContextMenuResource.GetString("ContextMenuTree.Date") }
                    };
                }
                _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.SearchAll");
            }
            else
            {
                _searchTextBox.SearchTypeVisibility = Visibility.Collapsed;
                _searchTextBox.WatermarkText = FilterContextMenuResource.GetString("ContextMenuTree.Search");
            }
            ItemsPresenter = GetTemplateChild("ItemsPresenter") as TreeView;
            MaximumItems = (StackPanel)GetTemplateChild("MaximumItems");
            // Clicking the "not all items showing" notice explains the 1000-item cap in a message
            // box.
            MaximumItems.MouseLeftButtonUp += MaximumItems_MouseLeftButtonUp;
            MaximumItems.Visibility = _filterData.IsMaximumItems ? Visibility.Visible : Visibility.Collapsed;

            ((TextBlock)GetTemplateChild("MaximumItems_Text")).Text = UI.ResourceManagers.FilterContextMenu.GetString("NotAllItemsShowing");
            NoResult = GetTemplateChild("NoResult") as TextBlock;
            NoResult.Text = FilterContextMenuResource.GetString("ContextMenuTree.NoMatches");

            pnlSelectMultiItems = GetTemplateChild("pnlSelectMultiItems") as StackPanel;
            if (pnlSelectMultiItems != null)
            {
                pnlSelectMultiItems.Visibility = ShowSelectMultipleItems ? Visibility.Visible : Visibility.Collapsed;
            }
            chkSelectMultipleItems = GetTemplateChild("chkSelectMultipleItems") as CheckBox;
            if (chkSelectMultipleItems != null)
            {
                chkSelectMultipleItems.Content = UI.ResourceManagers.FilterContextMenu.GetString("Checkbox.MultiSelectOption");
                // Both Checked and Unchecked go to the same handler, which works out the new mode
                // itself.
                chkSelectMultipleItems.Checked += ChkSelectMultipleItems_Checked;
                chkSelectMultipleItems.Unchecked += ChkSelectMultipleItems_Checked;
            }

            OKButton = GetTemplateChild("OKButton") as Button;
            CancelButton = GetTemplateChild("CancelButton") as Button;

            if (OKButton != null)
            {
                // IsDefault lets Enter trigger OK when focus is on a control that does not handle
                // Enter itself.
                OKButton.IsDefault = true;
                OKButton.Click += (a, b) => { OnOKClick(); };
            }
            if (CancelButton != null)
            {
                CancelButton.Content = GrapeCity.Wpf.SpreadSheet.Core.SR<ResourceStrings>.GetString("Cancel");
                CancelButton.Click += (a, b) => { OnCancelClick(); };
            }
        }

        /// <summary>
        /// Shows the cap in the current culture's group format, for example "1,000", with the
        /// spreadsheet's window as the owner.
        /// </summary>
        private void MaximumItems_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string message = UI.ResourceManagers.FilterContextMenu.GetString("NotAllItemsShowing.Message");
            string text = string.Format(message, 1000.ToString("#,###"));
            MessageBox.Show(Window.GetWindow(_spread), text, UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            e.Handled = true;
        }
        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            // Does nothing when the data is empty or before the template exists. Otherwise it
            // drops any carried choice and restarts the timer, so the list is rebuilt only 500 ms
            // after the last keystroke.
            if (_filterData.Type == AutoFilterDataType.Empty || OKButton == null)
            {
                return;
            }
            _selectedItemIndex = -1;
            _textChangeTimer.Stop();
            _textChangeTimer.Start();
        }

        /// <summary>
        /// Tab and Shift+Tab, and the arrow keys, move focus between the search box, the tree, OK
        /// and Cancel. An arrow key already handled by the tree or the search box never gets here.
        /// The event is marked handled only when focus actually moved.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                        {
                            e.Handled = SelectNextItem(true);
                            break;
                        }
                        e.Handled = SelectNextItem(false);
                        break;
                    case Key.Right:
                    case Key.Down:
                        e.Handled = SelectNextItem(true);
                        break;
                    case Key.Left:
                    case Key.Up:
                        e.Handled = SelectNextItem(false);
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Lets a caller bring focus into the editor from outside: forward lands on the tree,
        /// backward on Cancel.
        /// </summary>
        internal void SelectChildElement(bool forward)
        {
            if (forward)
            {
                ItemsPresenter.Focus();
            }
            else
            {
                CancelButton.Focus();
            }
        }

        /// <summary>
        /// The four focus stops are numbered 0 for the search box, 1 for the tree, 2 for OK and 3
        /// for Cancel, and disabled stops are skipped. With nothing focused, backward starts from 4
        /// and reaches Cancel first. There is no wrap-around: stepping forward from Cancel reaches
        /// 4 and the method returns false. From the tree, forward with OK disabled skips 2 and
        /// focuses Cancel.
        /// </summary>
        private bool SelectNextItem(bool forward)
        {
            var count = 4;
            int index = GetFocusedItemIndex();
            if (index == -1 && !forward)
            {
                index = count;
            }
            var focusIndex = index;
            do
            {
                focusIndex += forward ? 1 : -1;
                if (focusIndex == 0 && SearchTextBox.IsEnabled)
                {
                    SearchTextBox.IsFromKeyboard = true;
                    SearchTextBox.Focus();
                    return true;
                }
                if (focusIndex == 1 && ItemsPresenter.IsEnabled)
                {
                    ItemsPresenter.Focus();
                    return true;
                }
                if (focusIndex == 2 && OKButton.IsEnabled)
                {
                    OKButton.Focus();
                    return true;
                }
                if (focusIndex == 3 && CancelButton.IsEnabled)
                {
                    CancelButton.Focus();
                    return true;
                }
            } while (focusIndex > 0 && focusIndex < count);
            return false;
        }

        /// <summary>
        /// The search box and the tree are composite controls, so focus anywhere inside them
        /// counts. The two buttons must have focus themselves. -1 means none of the four has focus.
        /// </summary>
        private int GetFocusedItemIndex()
        {
            if (ElementTreeHelper.IsKeyboardFocusWithin(SearchTextBox))
            {
                return 0;
            }
            if (ElementTreeHelper.IsKeyboardFocusWithin(ItemsPresenter))
            {
                return 1;
            }
            if (ElementTreeHelper.IsFocused(OKButton))
            {
                return 2;
            }
            if (ElementTreeHelper.IsFocused(CancelButton))
            {
                return 3;
            }
            return -1;
        }
        /// <summary>
        /// The release is marked handled after the base call so that it does not bubble out of the
        /// editor.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = true;
        }

        /// <summary>
        /// True when every listed value is checked, counting a date node only if all its leaves are
        /// checked, while the blank item is unchecked and, without a search, the "All" header is
        /// not checked. OnOKClick then uses a "&lt;&gt;" not-equal filter. For example, A and B
        /// checked with Blanks unchecked gives true.
        /// </summary>
        private bool IsWholeItemsIsChecked()
        {
            if (_filterItems == null || _filterItems.Count == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(_lastText))
            {
                if (_filterItems[0].IsChecked.GetValueOrDefault())
                {
                    return false;
                }
            }
            int count = _filterItems.Count;
            if (_filterItems[count - 1].Criterion == BlankFilterItem.Blank)
            {
                if (_filterItems[count - 1].IsChecked.GetValueOrDefault())
                {
                    return false;
                }
                count--;
            }
            // Starting at 1 skips the header. The trailing blank item was already excluded by
            // lowering count.
            for (int i = 1; i < count; i++)
            {
                if (!FilterItemIschecked(_filterItems[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A leaf counts by its own state, with null meaning unchecked. A node with children counts
        /// only if every descendant leaf is checked.
        /// </summary>
        private bool FilterItemIschecked(AutoFilterItem autoFilterItem)
        {
            if (autoFilterItem.Children.Count == 0)
            {
                return autoFilterItem.IsChecked.GetValueOrDefault();
            }
            for (int i = autoFilterItem.Children.Count, j = 0; j < i; j++)
            {
                if (!FilterItemIschecked(autoFilterItem.Children[j]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the list of texts to filter on, with "" standing for blanks. Null means no text
        /// restriction. When AddCurrentFilterItem is checked, it starts from the current filter's
        /// texts (or every data text when there is none) and applies the visible items' states as
        /// additions and removals. Otherwise it takes the checked top-level items directly.
        /// </summary>
        private object[] GetTextFilterCriterion()
        {
            if (_filterItems == null || _filterItems.Count == 0)
            {
                return null;
            }
            if (string.IsNullOrEmpty(_lastText))
            {
                // With no search, a checked "All" header means that every text passes.
                if (_filterItems[0].IsChecked.GetValueOrDefault())
                {
                    return null;
                }
            }

            List<string> s = new List<string>();
            bool hasAddCurrentFilterItem = _filterItems.Count > 1 && _filterItems[1].Criterion == AddCurrentFilterItem.Default;
            bool isFilterCurrentItemIsChecked = hasAddCurrentFilterItem && _filterItems[1].IsChecked.GetValueOrDefault();
            if (isFilterCurrentItemIsChecked)
            {
                bool filterBlank = false;
                bool noSearch;
                // With an existing multi-value filter, the search results change that filter's
                // values. Without one, every data text is the starting point, so only unchecked
                // results can change the set.
                if (_multiValueFilter != null)
                {
                    noSearch = false;
                    for (int i = 0, count = _multiValueFilter.TextItemCount; i < count; i++)
                    {
                        s.Add(_multiValueFilter.GetTextItem(i));
                    }
                    if (_multiValueFilter.FilterByBlank)
                    {
                        s.Add(string.Empty);
                        filterBlank = true;
                    }
                }
                else
                {
                    noSearch = true;
                    string[] texts = _filterData.Texts;
                    for (int i = 0, count = texts.Length; i < count; i++)
                    {
                        s.Add(texts[i]);
                    }
                    if (_filterData.Blanks)
                    {
                        s.Add(string.Empty);
                        filterBlank = true;
                    }
                }

                int itemCount = _filterItems.Count;
                for (int i = 2, n = itemCount; i < n; i++)
                {
                    // Only top-level leaves are text or blank items. Date nodes have children and
                    // belong to GetDateFilterCriterion.
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count == 0)
                    {
                        int filterDataIndex = -1;
                        // A checked blank adds "" if it is not already present, and an unchecked
                        // blank removes it if it is.
                        if (_filterItems[i].Criterion == BlankFilterItem.Blank)
                        {
                            if (_filterItems[i].IsChecked.GetValueOrDefault() && !filterBlank)
                            {
                                s.Add(string.Empty);
                            }
                            else if (_filterItems[i].IsChecked == false && filterBlank)
                            {
                                s.Remove(string.Empty);
                            }
                        }
                        else if (noSearch)
                        {//search all values, so '_filterItems[i].IsChecked' is valid.
                            // The starting set holds every text, so only an unchecked result
                            // matters. Its first case-insensitive match is removed.
                            if (_filterItems[i].IsChecked == false)
                            {
                                for (int j = 0, m = s.Count; j < m; j++)
                                {
                                    if (s[j].Equals(_filterItems[i].Criterion.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        filterDataIndex = j;
                                        break;
                                    }
                                }
                                if (filterDataIndex != -1)
                                {
                                    s.RemoveAt(filterDataIndex);
                                }
                            }
                        }
                        else
                        {
                            // The starting set is the filter's values. A checked result is added
                            // if it is missing, and an unchecked one is removed if present, both
                            // by case-insensitive comparison.
                            for (int j = 0, m = s.Count; j < m; j++)
                            {
                                if (s[j].Equals(_filterItems[i].Criterion.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    filterDataIndex = j;
                                    break;
                                }
                            }
                            if (_filterItems[i].IsChecked.GetValueOrDefault())
                            {
                                if (filterDataIndex == -1)
                                {
                                    s.Add(_filterItems[i].Criterion.ToString());
                                }
                            }
                            else if (filterDataIndex != -1)
                            {
                                s.RemoveAt(filterDataIndex);
                            }
                        }
                    }
                }
            }
            else
            {
                int itemCount = _filterItems.Count;
                // The blank item, when present, is always last, so it is handled first and then
                // left out of the loop.
                if (_filterItems[itemCount - 1].Criterion == BlankFilterItem.Blank)
                {
                    if (_filterItems[itemCount - 1].IsChecked.GetValueOrDefault())
                    {
                        s.Add(string.Empty);
                    }
                    itemCount--;
                }

                // Skips the header, and also the AddCurrentFilterItem when it is present but
                // unchecked.
                int n = hasAddCurrentFilterItem ? 2 : 1;
                for (int i = n, m = itemCount; i < m; i++)
                {
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count == 0)
                    {
                        if (_filterItems[i].IsChecked.GetValueOrDefault())
                        {
                            s.Add(_filterItems[i].Criterion.ToString());
                        }
                    }
                }
            }
            // An empty selection gives null, the same value that means no text restriction.
            object[] texts2 = s.Count > 0 ? s.ToArray() : null;
            return texts2;
        }

        /// <summary>
        /// Builds the bitmap of text indexes for the pivot-table path. Null means that every item
        /// is visible. When AddCurrentFilterItem is checked, it starts from a copy of _indexes (or
        /// all bits set) and applies the visible items' states; otherwise it holds only the checked
        /// items.
        /// </summary>
        private IndexBitmap GetIndexs()
        {
            if (_filterItems == null || _filterItems.Count == 0)
            {
                return null;
            }
            bool allItemIsChecked = _filterItems[0].IsChecked.GetValueOrDefault();
            if (string.IsNullOrEmpty(_lastText))
            {
                if (allItemIsChecked)
                {
                    return null;
                }
            }
            bool hasAddCurrentFilterItem = _filterItems.Count > 1 && _filterItems[1].Criterion == AddCurrentFilterItem.Default;
            bool isFilterCurrentItemIsChecked = hasAddCurrentFilterItem && _filterItems[1].IsChecked.GetValueOrDefault();
            // Only the AddCurrentFilterItem branch replaces this empty bitmap with a seeded one.
            IndexBitmap indexes = new IndexBitmap();
            if (isFilterCurrentItemIsChecked)
            {
                if (_indexes != null)
                {
                    indexes = _indexes.Clone();
                }
                else
                {
                    indexes = new IndexBitmap();
                    string[] texts = _filterData.Texts;
                    for (int i = 0, count = texts.Length; i < count; i++)
                    {
                        indexes.Set(i);
                    }
                }

                int itemCount = _filterItems.Count;
                int n = 2;
                for (int i = n, m = itemCount; i < m; i++)
                {
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count == 0)
                    {
                        if (_filterItems[i].IsChecked.GetValueOrDefault())
                        {
                            indexes.Set(_filterItems[i].FilterDataIndex);
                        }
                        else
                        {
                            indexes.Clear(_filterItems[i].FilterDataIndex);
                        }
                    }
                }

            }
            else
            {
                int itemCount = _filterItems.Count;
                string[] texts = _filterData.Texts;
                int n = hasAddCurrentFilterItem ? 2 : 1;
                if (!string.IsNullOrEmpty(_lastText))
                {
                    // During a search where every text matched and all are checked, an empty
                    // bitmap comes back, and OnOKClick then executes nothing. For example, 5 texts
                    // all matching "a" give 7 items with n = 2, and 7 - 2 = 5.
                    if (allItemIsChecked && texts.Length == itemCount - n)//mean that all items are searched and these items are checked.
                    {
                        return new IndexBitmap();
                    }
                }
                for (int i = n, m = itemCount; i < m; i++)
                {
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count == 0)
                    {
                        if (_filterItems[i].IsChecked.GetValueOrDefault())
                        {
                            indexes.Set(_filterItems[i].FilterDataIndex);
                        }
                    }
                }
            }
            return indexes;
        }

        /// <summary>
        /// Builds the date groups to filter on, or null for none. When AddCurrentFilterItem is
        /// checked and a multi-value filter exists, it first lists each data date that the filter
        /// already matches and then merges the tree's checks into that sorted list. Otherwise it
        /// gathers the checked leaves of every date node that is not fully unchecked.
        /// </summary>
        private DateGroupItem[] GetDateFilterCriterion()
        {
            if (!_hasDate || (_filterItems == null || _filterItems.Count == 0))
            {
                return null;
            }
            if (string.IsNullOrEmpty(_lastText))
            {
                if (_filterItems[0].IsChecked.GetValueOrDefault())
                {
                    return null;
                }
            }
            bool hasAddCurrentFilterItem = _filterItems.Count > 1 && _filterItems[1].Criterion == AddCurrentFilterItem.Default;
            bool isFilterCurrentItemIsChecked = hasAddCurrentFilterItem && _filterItems[1].IsChecked.GetValueOrDefault();
            List<DateGroupItem> result = new List<DateGroupItem>();
            if (isFilterCurrentItemIsChecked && _multiValueFilter != null)
            {
                for (int h = 0, t = _filterData.DateValues.Length; h < t; h++)
                {
                    DateTime dateValue = _filterData.DateValues[h].Value;
                    for (int i = 0, count = _multiValueFilter.DateGroupItemCount; i < count; i++)
                    {
                        if (_multiValueFilter.GetDateGroupItem(i).IsMatched(dateValue))
                        {
                            // Leaves exist at second level when times are present and at day level
                            // otherwise, so the seed entries use the same granularity as the
                            // leaves they will be compared with.
                            if (_hasTime)
                            {
                                result.Add(new DateGroupItem(DateTimeGrouping.Second, dateValue.Year, dateValue.Month, dateValue.Day, dateValue.Hour, dateValue.Minute, dateValue.Second));
                            }
                            else
                            {
                                result.Add(new DateGroupItem(DateTimeGrouping.Day, dateValue.Year, dateValue.Month, dateValue.Day, 0, 0, 0));
                            }
                            break;
                        }
                    }
                }
                // SearchDateTimeGroup relies on binary search over CompareTo order, so the seed
                // list must be sorted before any merge.
                result.Sort();

                int itemCount = _filterItems.Count;
                if (_filterItems[itemCount - 1].Criterion == BlankFilterItem.Blank)
                {
                    itemCount--;
                }
                int n = 2;
                for (int i = n, m = itemCount; i < m; i++)
                {
                    // Only top-level nodes with children are dates. Text and blank leaves are
                    // skipped here.
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count > 0)
                    {
                        AutoFilterItemToFilterCriteria(_filterItems[i], ref result, true);
                    }
                }
            }
            else
            {
                int itemCount = _filterItems.Count;
                if (_filterItems[itemCount - 1].Criterion == BlankFilterItem.Blank)
                {
                    itemCount--;
                }
                int n = hasAddCurrentFilterItem ? 2 : 1;
                for (int i = n, m = itemCount; i < m; i++)
                {
                    if (_filterItems[i].Parent == null && _filterItems[i].Children.Count > 0)
                    {
                        // If all item is unchecked, do not add these items in filter items.
                        if (_filterItems[i].IsChecked != false)
                        {
                            AutoFilterItemToFilterCriteria(_filterItems[i], ref result);
                        }
                    }

                }
            }
            if (result.Count <= 0)
            {
                return null;
            }
            else
            {
                return result.ToArray();
            }
        }

        /// <summary>
        /// Binary search by CompareTo over a sorted list. It returns the index of an equal item, or
        /// else the bitwise complement of the insertion point. In [a, c], looking for b ends with l
        /// = 1 and returns ~1 = -2, and ~(-2) gives back 1 for the insert.
        /// </summary>
        private int SearchDateTimeGroup(DateGroupItem item, List<DateGroupItem> collection)
        {
            int n = collection.Count;
            if (n == 0)
            {
                return -1;
            }

            int l = 0;
            int r = n - 1;
            while (l <= r)
            {
                int mid = (l + r) >> 1;

                DateGroupItem key = collection[mid];
                int comp = key.CompareTo(item);
                if (comp == 0)
                {
                    return mid;
                }
                else if (comp < 0)
                {
                    l = mid + 1;
                }
                else
                {
                    r = mid - 1;
                }
            }
            return ~l;
        }

        /// <summary>
        /// Walks a date node down to its leaves; each leaf's FilterDataIndex points into
        /// DateValues. In adding-current mode a checked leaf is inserted at its sorted position
        /// when absent and an unchecked leaf is removed when present, so the list stays sorted. In
        /// the other mode checked leaves are simply appended.
        /// </summary>
        private void AutoFilterItemToFilterCriteria(AutoFilterItem autoFilterItem, ref List<DateGroupItem> result, bool isAddingCurrent = false)
        {
            if (isAddingCurrent)
            {
                if (autoFilterItem.Children.Count == 0)
                {
                    FilterData.DateTimeItem dateTimeData = _filterData.DateValues[autoFilterItem.FilterDataIndex];
                    DateTime dateTimeValue = dateTimeData.Value;
                    DateGroupItem newDateItem;
                    if (_hasTime)
                    {
                        newDateItem = new DateGroupItem(DateTimeGrouping.Day, dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day,
                                                        dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second);
                    }
                    else
                    {
                        newDateItem = new DateGroupItem(DateTimeGrouping.Day, dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day, 0, 0, 0);
                    }

                    int index = SearchDateTimeGroup(newDateItem, result);
                    if (autoFilterItem.IsChecked.GetValueOrDefault())
                    {
                        if (index < 0)
                        {
                            result.Insert(~index, newDateItem);
                        }
                    }
                    else if (index >= 0)
                    {
                        result.RemoveAt(index);
                    }
                }
                else
                {
                    for (int i = autoFilterItem.Children.Count, t = 0; t < i; t++)
                    {
                        AutoFilterItemToFilterCriteria(autoFilterItem.Children[t], ref result, true);
                    }
                }
            }
            else
            {
                if (autoFilterItem.Children.Count == 0)
                {
                    if (autoFilterItem.IsChecked.GetValueOrDefault())
                    {
                        FilterData.DateTimeItem dateTimeData = _filterData.DateValues[autoFilterItem.FilterDataIndex];
                        DateTime dateTimeValue = dateTimeData.Value;
                        if (_hasTime)
                        {
                            result.Add(new DateGroupItem(DateTimeGrouping.Day, dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day,
                                                        dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second));
                        }
                        else
                        {
                            result.Add(new DateGroupItem(DateTimeGrouping.Day, dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day, 0, 0, 0));
                        }
                    }
                }
                else
                {
                    for (int i = autoFilterItem.Children.Count, t = 0; t < i; t++)
                    {
                        AutoFilterItemToFilterCriteria(autoFilterItem.Children[t], ref result);
                    }
                }
            }

        }

        /// <summary>
        /// Runs only while OK is enabled. For a range filter, a full selection of values without
        /// blanks becomes "&lt;&gt;". Any other selection becomes a Values filter with text and
        /// date criteria, and a criterion that covers every data value is replaced by null. In
        /// every case that does not return early, the menu is closed afterwards.
        /// </summary>
        private void OnOKClick()
        {
            if (!OKButton.IsEnabled)
            {
                return;
            }

            if (Command is RangeFilterCommand rangeFilterCommand)
            {
                bool addCurrentFilterItemIsChecked = _filterItems.Count > 1 && _filterItems[1].Criterion == AddCurrentFilterItem.Default
                                     && _filterItems[1].IsChecked.GetValueOrDefault();
                bool wholeItemIsChecked = false;
                // When the current filter is added to, or the column has a non-value filter, the
                // whole-selection shortcut is never tried.
                if (!addCurrentFilterItemIsChecked && !_isOtherTypeFiltering)
                {
                    wholeItemIsChecked = IsWholeItemsIsChecked();
                }
                if (wholeItemIsChecked)
                {
                    rangeFilterCommand.AutoFilterOperator = AutoFilterOperator.NotEqual;
                    rangeFilterCommand.ValueFilterCreteria = "<>";
                    rangeFilterCommand.ValueFilterCreteria2 = null;
                }
                else
                {
                    rangeFilterCommand.AutoFilterOperator = AutoFilterOperator.Values;
                    var valueFilterCreteria1 = GetTextFilterCriterion();
                    var valueFilterCreteria2 = GetDateFilterCriterion();

                    // Adding to the current filter with nothing to add or remove closes the menu
                    // without executing the command.
                    if (addCurrentFilterItemIsChecked && valueFilterCreteria1 == null && valueFilterCreteria2 == null)
                    {
                        CloseMenu();
                        return;
                    }
                    rangeFilterCommand.ValueFilterCreteria = valueFilterCreteria1;
                    rangeFilterCommand.ValueFilterCreteria2 = valueFilterCreteria2;

                    // The text criterion covers every value when its length equals the text count
                    // plus one for blanks. With 3 texts and blanks present, 4 entries are needed.
                    bool textValuesChecked = valueFilterCreteria1 != null &&
                                             valueFilterCreteria1.Length ==
                                             _filterData.Texts.Length + (_filterData.Blanks ? 1 : 0);
                    bool dateValuesChecked = valueFilterCreteria2 != null &&
                                             valueFilterCreteria2.Length == _filterData.DateValues?.Length;
                    bool isTextOrBlank = _filterData.Texts.Length > 0 || _filterData.Blanks;
                    // The nulling depends on the kinds of data. Mixed text and date data clears
                    // both criteria only when both are complete. Text-only data clears the text
                    // criterion, and date-only data clears the date criterion.
                    if (isTextOrBlank)
                    {
                        if (_hasDate)
                        {
                            if (textValuesChecked && dateValuesChecked)
                            {
                                rangeFilterCommand.ValueFilterCreteria = null;
                                rangeFilterCommand.ValueFilterCreteria2 = null;
                            }
                        }
                        else
                        {
                            if (textValuesChecked)
                            {
                                rangeFilterCommand.ValueFilterCreteria = null;
                            }
                        }
                    }
                    else if (_hasDate)
                    {
                        if (dateValuesChecked)
                        {
                            rangeFilterCommand.ValueFilterCreteria2 = null;
                        }
                    }
                }
                rangeFilterCommand.Execute(null);
            }
            else if (Command is PivotTableFilterCommand pivotTableRangeFilterCommand)
            {
                if (SelectMultipleItems)
                {
                    // A null bitmap means every item is visible, and an empty bitmap means nothing
                    // is executed. The command runs only when an earlier bitmap existed or the new
                    // one is non-null.
                    IndexBitmap indexes = GetIndexs();
                    if (indexes == null || !indexes.IsEmpty())
                    {
                        pivotTableRangeFilterCommand._visibleItemsList = indexes;
                        if (_indexes != null || pivotTableRangeFilterCommand._visibleItemsList != null)
                        {
                            ((System.Windows.Input.ICommand)pivotTableRangeFilterCommand).Execute(null);
                        }
                    }
                }
                else
                {
                    AutoFilterItem selectedItem = ItemsPresenter.SelectedItem as AutoFilterItem;
                    if (selectedItem != null)
                    {
                        // In single-select mode the selected item's data index is sent. Without a
                        // search, position 0 is the "All" header, which is sent as -1.
                        int itemIndex = selectedItem.FilterDataIndex;
                        if (string.IsNullOrEmpty(_lastText))
                        {
                            if (ItemsPresenter.Items.IndexOf(selectedItem) == 0)
                            {
                                itemIndex = -1;
                            }
                        }
                        pivotTableRangeFilterCommand._itemIndex = itemIndex;
                        pivotTableRangeFilterCommand._selectMultiItems = false;
                        ((System.Windows.Input.ICommand)pivotTableRangeFilterCommand).Execute(null);
                    }
                }
            }
            CloseMenu();
        }

        /// <summary>
        /// Maps the selected tree item to a choice code. The header gives -2 when switching to
        /// single-select or while searching, and -1 when switching to multi-select without a
        /// search. Any other item gives its FilterDataIndex, and having no selection gives -1.
        /// </summary>
        private int GetSelectedIndex(bool selectMultipleItems)
        {
            AutoFilterItem selectedItem = ItemsPresenter.SelectedItem as AutoFilterItem;
            if (selectedItem != null)
            {
                bool isOtherSearch = !string.IsNullOrEmpty(_lastText);
                var selectAllItem = (selectMultipleItems || !isOtherSearch) && (_filterItems != null && _filterItems.Count > 0) ? _filterItems[0] : null;
                if (selectAllItem != null && selectedItem == selectAllItem)
                {
                    if (!selectMultipleItems || isOtherSearch)
                    {
                        return -2;
                    }
                    return -1;
                }
                return selectedItem.FilterDataIndex;
            }
            return -1;
        }

        private void OnCancelClick()
        {
            CloseMenu();
        }

        /// <summary>
        /// Closes the ContextMenu that hosts the editor, if one is found, and always hands focus
        /// back to the spreadsheet control.
        /// </summary>
        private void CloseMenu()
        {
            ContextMenu contextMenu = GetParent<ContextMenu>(this);
            if (contextMenu != null)
            {
                contextMenu.IsOpen = false;
            }
            _spread.Focus();
        }

        /// <summary>
        /// Climbs logical parents through FrameworkElement.Parent. It returns the element itself
        /// when it already matches, and null when the chain ends or reaches a parent that is not a
        /// FrameworkElement.
        /// </summary>
        private static T GetParent<T>(FrameworkElement element) where T : FrameworkElement
        {
            while (element != null)
            {
                if (element is T)
                {
                    return element as T;
                }
                element = element.Parent as FrameworkElement;
            }
            return default(T);
        }

        /// <summary>
        /// Returns the child with exactly this display text (ordinal comparison), or appends a new
        /// one linked to parent with the given grouping and depth. Two dates in the same year
        /// therefore share one year node, while a new month under that year gets a new level-1
        /// child.
        /// </summary>
        internal static AutoFilterItem GetOrCreateItem(AutoFilterItemCollection list, string key, AutoFilterItem parent, DateTimeGrouping grouping, int level = 0)
        {
            for (int i = 0, count = list.Count; i < count; i++)
            {
                if (list[i].DisplayText.Equals(key))
                {
                    return list[i];
                }
            }
            var item = new AutoFilterItem(parent)
            {
                DisplayText = key,
                Criterion = key,
                DateTimeGroup = grouping,
                Level = level
            };
            list.Add(item);
            return item;
        }
        #endregion
    }
}
