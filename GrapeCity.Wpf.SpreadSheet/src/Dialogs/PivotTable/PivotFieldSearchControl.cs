/*
 * Filters a pivot field list by the text typed into a search box, setting each PivotFieldItem's
 * Visible flag by wildcard-matching its caption and swapping the list for a "no matches" panel
 * when nothing matches. OnApplyTemplate fetches the template parts, and the Loaded and Unloaded
 * handlers attach and detach the search box handlers, so those handlers rely on the template
 * having been applied first. The last typed text is kept so the filter can be reapplied later. For
 * keyboard navigation the search box and the list are two stops, numbered 0 and 1, and Tab and the
 * arrow keys move between them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.Controls;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// The template must supply each of these named parts with the stated type, because the results
    /// of the casts are used later without null checks.
    /// </summary>
    [TemplatePart(Name = "ListFields", Type = typeof(ListBox))]
    [TemplatePart(Name = "SearchTextBox", Type = typeof(SearchTextBox))]
    [TemplatePart(Name = "NotMatch", Type = typeof(Label))]
    [TemplatePart(Name = "NotMatchControl", Type = typeof(Border))]
    internal sealed class PivotFieldSearchControl : Control
    {
        private SearchTextBox _searchTextBox;

        /// <summary>
        /// Raw text from the last TextChanged event, which the parameterless
        /// UpdatePivotFieldItemCollection reapplies.
        /// </summary>
        private string _lastText;

        private Label _txtNotMatch;

        private Border _notMatchControl;

        /// <summary>
        /// Every item in this list box is cast to PivotFieldItem throughout the class.
        /// </summary>
        internal ListBox ListFields { get; set; }

        internal SearchTextBox SearchTextBox => _searchTextBox;

        static PivotFieldSearchControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotFieldSearchControl), new FrameworkPropertyMetadata(typeof(PivotFieldSearchControl)));
        }

        public PivotFieldSearchControl()
        {
            DefaultStyleKey = typeof(PivotFieldSearchControl);
            // The control itself takes no tab stop; OnGotFocus passes focus on to the search box
            // instead.
            IsTabStop = false;
#pragma warning disable WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
            // Loaded and Unloaded can each fire more than once, so search box handlers are added
            // on load and removed on unload to keep exactly one subscription.
            Loaded += LoadedInternal;
            Unloaded += UnloadedInternal;
#pragma warning restore WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
        }

        private void UnloadedInternal(object sender, RoutedEventArgs e)
        {
#pragma warning disable WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
            _searchTextBox.KeyDown -= SearchTextBox_KeyDown;
#pragma warning restore WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
            _searchTextBox.PreviewMouseRightButtonUp -= SearchTextBox_PreviewMouseRightButtonUp;
            _searchTextBox.TextChanged -= SearchTextBox_TextChanged;
            _searchTextBox.SearchCanceled -= SearchTextBox_SearchCanceled;

        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            _searchTextBox.Focus();
            base.OnGotFocus(e);
        }

        private void SearchTextBox_SearchCanceled(object sender, RoutedEventArgs e)
        {
            ClearSearch();
        }

        private void LoadedInternal(object sender, RoutedEventArgs e)
        {
#pragma warning disable WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
            _searchTextBox.KeyDown += SearchTextBox_KeyDown;
#pragma warning restore WPF9002 // The same event handler instance is being subscribed to more than once for the same event.
            _searchTextBox.PreviewMouseRightButtonUp += SearchTextBox_PreviewMouseRightButtonUp;
            _searchTextBox.TextChanged += SearchTextBox_TextChanged;
            _searchTextBox.SearchCanceled += SearchTextBox_SearchCanceled;
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt-key combinations (Key.System) and Enter are swallowed here, while Escape empties
            // the search text and keeps focus in the box.
            if (e.Key == Key.System)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                _searchTextBox.ClearText();
                _searchTextBox.Focus();
            }
        }

        private void SearchTextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release as handled stops it from routing on to anything
            // else.
            e.Handled = true;
        }

        /// <summary>
        /// Makes every item visible again and hides the no-match panel, then removes and re-adds
        /// the items in the same order so the ListBox rebuilds its item containers with the updated
        /// Visible values.
        /// </summary>
        private void ClearSearch()
        {
            ListFields.Visibility = Visibility.Visible;
            _notMatchControl.Visibility = Visibility.Collapsed;
            List<PivotFieldItem> lst = new List<PivotFieldItem>();
            for (int i = 0; i < ListFields.Items.Count; i++)
            {
                PivotFieldItem fieldItem = (PivotFieldItem)ListFields.Items[i];
                fieldItem.Visible = Visibility.Visible;
                lst.Add(fieldItem);
            }

            ListFields.Items.Clear();
            for (int i = 0; i < lst.Count; i++)
            {
                ListFields.Items.Add(lst[i]);
            }
        }

        /// <summary>
        /// Reapplies the stored search text; when none has been typed, the items are left as they
        /// are.
        /// </summary>
        internal void UpdatePivotFieldItemCollection()
        {
            UpdatePivotFieldItemCollection(_lastText);
        }

        private void UpdatePivotFieldItemCollection(string keyword)
        {
            // Blank or whitespace-only input leaves the current item visibility unchanged.
            if (string.IsNullOrWhiteSpace(keyword))
            {
                keyword = null;
                return;
            }
            keyword = keyword.Trim().ToLowerInvariant();
            // Plain text becomes a contains-match: "sal" turns into "*sal*". Text that is already
            // a wildcard pattern, such as "s?l", or a lone "~" is used as it is.
            string pattern = CalcEngine.Wildcard.IsWildcardPattern(keyword) || keyword == "~" ? keyword : "*" + keyword + "*";
            // The pattern is parsed into tokens once, before the loop, so every caption is tested
            // against the same tokens.
            CalcEngine.WildcardToken[] tokens = pattern == null ? null : CalcEngine.Wildcard.ParseTokens(pattern, false);
            List<PivotFieldItem> lst = new List<PivotFieldItem>();
            bool isMatch = false;
            for (int i = 0; i < ListFields.Items.Count; i++)
            {
                PivotFieldItem item = (PivotFieldItem)ListFields.Items[i];

                // Captions are compared using the current culture with case ignored.
                if (CalcEngine.Wildcard.IsMatch(tokens, item.Caption, false, 0, StringComparison.CurrentCultureIgnoreCase))
                {
                    item.Visible = Visibility.Visible;
                    isMatch = true;
                }
                else
                {
                    item.Visible = Visibility.Collapsed;
                }
                lst.Add(item);
            }

            // Only when at least one caption matched are the items re-added and the list shown;
            // otherwise the list is hidden, the no-match panel is shown, and every item keeps its
            // collapsed flag.
            if (isMatch && lst.Count > 0)
            {
                ListFields.Items.Clear();
                for (int i = 0; i < lst.Count; i++)
                {
                    ListFields.Items.Add(lst[i]);
                }
                ListFields.Visibility = Visibility.Visible;
                _notMatchControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                ListFields.Visibility = Visibility.Collapsed;
                _notMatchControl.Visibility = Visibility.Visible;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _searchTextBox = GetTemplateChild("SearchTextBox") as SearchTextBox;
            // Hides the search-type selector and loads the watermark and the no-match message from
            // the filter menu resources.
            _searchTextBox.SearchTypeVisibility = Visibility.Collapsed;
            _searchTextBox.WatermarkText = UI.ResourceManagers.FilterContextMenu.GetString("ContextMenuTree.Search");
            _notMatchControl = GetTemplateChild("NotMatchControl") as Border;
            _txtNotMatch = GetTemplateChild("NotMatch") as Label;
            _txtNotMatch.Content = UI.ResourceManagers.FilterContextMenu.GetString("ContextMenuTree.NoMatches");
            _notMatchControl.Visibility = Visibility.Collapsed;
            ListFields = GetTemplateChild("ListFields") as ListBox;
        }

        /// <summary>
        /// Empty text resets the list, whereas whitespace-only text is not empty and reaches
        /// UpdatePivotFieldItemCollection, which returns early, so for "  " the previous filter
        /// stays in place.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            _lastText = _searchTextBox.Text;

            if (string.IsNullOrEmpty(_lastText))
            {
                ClearSearch();
                return;
            }

            UpdatePivotFieldItemCollection(_lastText);

        }
        /// <summary>
        /// Raises the  <see cref="E:System.Windows.ContentElement.KeyDown" /> event with this object as the sender.
        /// </summary>
        /// <param name="e">The event data that is passed along with the <see cref="E:System.Windows.ContentElement.KeyDown" /> event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Handles the keys the search box did not consume. e.Handled becomes true only when a
            // stop actually took focus, so otherwise the key keeps routing to the parent.
            if (!e.Handled)
            {
                KeyEventArgs keyEventArgs = e;
                switch (keyEventArgs.Key)
                {
                    case Key.Tab:
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                        {
                            e.Handled = SelectNextItem(false);
                        }
                        else
                        {
                            e.Handled = SelectNextItem(true);
                        }
                        break;
                    case Key.Up:
                    case Key.Left:
                        e.Handled = SelectNextItem(false);
                        break;
                    case Key.Down:
                    case Key.Right:
                        e.Handled = SelectNextItem(true);
                        break;
                }
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Entering the control going forward focuses the list; entering it backward does nothing.
        /// </summary>
        internal void SelectChildElement(bool forward)
        {
            if (forward)
            {
                ListFields.Focus();
            }
        }

        private bool SelectNextItem(bool forward)
        {
            // Two focus stops: 0 is the search box and 1 is the list. For example, going forward
            // from the search box tries the list, which qualifies only if it is enabled and has a
            // visible item; if not, the index moves to 2 and the method returns false. Going
            // backward with focus outside starts from 2, so it tries the list first and then the
            // search box.
            int count = 2;
            int focusIndex = GetFocusedItemIndex();
            if (focusIndex == -1 && !forward)
            {
                focusIndex = count;
            }
            int selectIndex = focusIndex;
            do
            {
                // Going backward from the search box reaches -1, which ends the loop and returns
                // false.
                selectIndex += (forward ? 1 : -1);
                //search textbox
                if (selectIndex == 0 && SearchTextBox.IsEnabled)
                {
                    SearchTextBox.IsFromKeyboard = true;
                    SearchTextBox.Focus();
                    return true;
                }
                //list
                if (selectIndex == 1 && ListFields.IsEnabled && IsExistVisibleItem())
                {
                    ListFields.Focus();
                    return true;
                }
            } while (selectIndex > 0 && selectIndex < count);
            return false;
        }

        /// <summary>
        /// Returns true as soon as any item is marked Visible, so a list whose items are all
        /// filtered out is skipped as a focus stop.
        /// </summary>
        private bool IsExistVisibleItem()
        {
            for (int i = 0; i < ListFields.Items.Count; i++)
            {
                if (((PivotFieldItem)ListFields.Items[i]).Visible == Visibility.Visible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when keyboard focus is inside the search box, 1 when it is inside the list,
        /// and -1 otherwise.
        /// </summary>
        private int GetFocusedItemIndex()
        {
            if (ElementTreeHelper.IsKeyboardFocusWithin(SearchTextBox))
                return 0;
            if (ElementTreeHelper.IsKeyboardFocusWithin(ListFields))
                return 1;
            return -1;
        }
        /// <summary>
        /// The left mouse button up event of the <see cref="PivotFieldSearchControl"/> instance.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance of <see cref="MouseButtonEventArgs"/>.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The release is marked handled after the base call, so containers above do not react
            // to clicks inside this control.
            e.Handled = true;
        }
    }
}
