/*
 * Builds the WPF context-menu entries for an auto-filter column drop-down: sort ascending and
 * descending, the number, text and date filter submenus, a filter-by-color or sort-by-color
 * submenu, and a clear-filter entry. Each Add method creates MenuItem objects, attaches command
 * objects that carry the auto-filter (or its Sort) and the column index, and appends them to the
 * ContextMenu it is given, so the order in which a caller invokes the methods is the order of the
 * entries in the menu. Before adding entries, the filter methods inspect the column's active
 * Filter, and the sort methods inspect the Sort fields, to decide which entries get a check mark.
 * Nothing is stored between calls; the only pieces the methods share are the label resource
 * manager, the five-entry cap and GetSortObject.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UI = GrapeCity.Wpf.SpreadSheet.UI;
using Color = GrapeCity.Spreadsheet.Color;
using Border = System.Windows.Controls.Border;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    /// <summary>
    /// Has no instance members; every method is static and builds its menu content from its
    /// arguments alone, so the same helper can serve any worksheet or table filter.
    /// </summary>
    class AutoFilterHelper
    {
        /// <summary>
        /// Caps how many swatches or icons each color section lists directly; further values are
        /// reached through a More item. Example: seven fills including one no-fill entry leave six
        /// real fills, which is over five, so five swatches are shown followed by More.
        /// </summary>
        const int MAX_NUMBER_IN_POPUP = 5;

        /// <summary>
        /// Returns a new 50 by 15 Border with a one-unit gray outline and no child. A fresh
        /// instance is built on every call because a WPF element can have only one visual parent.
        /// </summary>
        static Border GenerateSubMenuItem()
        {
            Border border = new Border();
            border.Width = 50;
            border.Height = 15;
            border.BorderThickness = new Thickness(1);
            border.BorderBrush = Brushes.Gray;
            return border;
        }

        /// <summary>
        /// Builds a section label for the color submenus. Hit testing and focus are turned off, so
        /// the mouse and keyboard pass over the label and it cannot run anything; the bold,
        /// left-aligned text and the negative left margin of 25 set it apart from the selectable
        /// entries beneath it. A new item is returned on every call, so each section gets its own
        /// element.
        /// </summary>
        static MenuItem GenerateSubMenuItemHeader()
        {
            MenuItem item = new MenuItem();
            item.Margin = new Thickness(-25, 0, 0, 0);
            item.HorizontalAlignment = HorizontalAlignment.Left;
            item.HorizontalContentAlignment = HorizontalAlignment.Left;
            item.FontWeight = FontWeights.Bold;
            item.IsHitTestVisible = false;
            item.Focusable = false;
            return item;
        }

        /// <summary>
        /// Shortcut to the resource manager that supplies the localized labels used throughout this
        /// class; lookups are by keys such as ContextMenu.Equals or ContextMenu.NoFill.
        /// </summary>
        static System.Resources.ResourceManager FilterContextMenuResource => UI.ResourceManagers.FilterContextMenu;

        /// <summary>
        /// Hands the column's candidate data and its currently active filter to the editor, which
        /// fills its candidate list from them. Only filterData and autoFilter.ActiveFilter reach
        /// the editor; filterData is not reassigned here even though it is passed by ref.
        /// </summary>
        internal static void AddAutoFilter(Worksheet worksheet, ref FilterData filterData, AutoFilterEditor autoFilterEditor, AutoFilterColumn autoFilter)
        {
            var activeFilter = autoFilter.ActiveFilter;
            autoFilterEditor.SetCandidateItems(filterData, activeFilter);
        }

        /// <summary>
        /// Chooses the Sort that sort commands act on. When the filter belongs to a Table that has
        /// its own Sort, the table's Sort is used; otherwise, including when the table's Sort is
        /// null, the filter's own Sort is returned. AddSortItem and the sort-by-color branch of
        /// AddColorItem both go through here, so they read and change the same sort state.
        /// </summary>
        internal static Sort GetSortObject(AutoFilter autoFilter)
        {
            var table = autoFilter.Container as Table;
            if (table != null && table.Sort != null)
            {
                return table.Sort;
            }
            return autoFilter.Sort;
        }

        /// <summary>
        /// Adds the two top entries of the drop-down, sort ascending and sort descending, and
        /// shades the icon of whichever order a value sort already applies to this column. The
        /// labels depend on the column's data type, and isOffice2016Black selects the dark-theme
        /// images.
        /// </summary>
        internal static void AddSortItem(Worksheet worksheet, AutoFilter autoFilter, FilterData filterData, ContextMenu contextMenu, int filterColumnIndex, bool isOffice2016Black)
        {
            // Highlight colors for the icon of the order already in effect: a light gray fill with
            // a darker gray outline. They are applied further down, and only after a matching sort
            // field is found.
            var btnBackground = System.Windows.Media.Color.FromRgb(197, 197, 197);
            var btnBorderBrushColor = System.Windows.Media.Color.FromRgb(150, 150, 150);

            // The images sit inside Borders rather than being used as Icon directly, so the border
            // can receive a background and outline later without replacing the image.
            Border ascendingBorder = new Border();
            Border desendingBorder = new Border();
            // The two branches differ only in the image names and in SnapsToDevicePixels, which is
            // set only for the default images.
            if (isOffice2016Black)
            {
                ascendingBorder.Child = new Image() { Source = SR.GetImage("SortBlackAscending.png") };
                desendingBorder.Child = new Image() { Source = SR.GetImage("SortBlackDescending.png") };
            }
            else
            {
                ascendingBorder.Child = new Image() { SnapsToDevicePixels = true, Source = SR.GetImage("SortAscending.png") };
                desendingBorder.Child = new Image() { SnapsToDevicePixels = true, Source = SR.GetImage("SortDescending.png") };
            }

            string sortAscending;
            string sortingDescending;
            // Only Text and Date have their own wording. Every other FilterDataType value falls to
            // the default number labels, so a new data type gets the number wording unless a case
            // is added for it.
            switch (filterData.Type)
            {
                case FilterDataType.Text:
                    sortAscending = FilterContextMenuResource.GetString("ContextMenu.SortAscendingText");
                    sortingDescending = FilterContextMenuResource.GetString("ContextMenu.SortDescendingText");
                    break;
                case FilterDataType.Date:
                    sortAscending = FilterContextMenuResource.GetString("ContextMenu.SortAscendingDate");
                    sortingDescending = FilterContextMenuResource.GetString("ContextMenu.SortDescendingDate");
                    break;
                default:
                    sortAscending = FilterContextMenuResource.GetString("ContextMenu.SortAscendingNumber");
                    sortingDescending = FilterContextMenuResource.GetString("ContextMenu.SortDescendingNumber");
                    break;
            }

            // Both sort entries and the highlight scan below share this sort object and column
            // index.
            var sortObject = GetSortObject(autoFilter);
            var sortColumnIndex = filterColumnIndex;
            // For a table-hosted filter, the table's first column plus the filter column index
            // gives the sheet column, and subtracting the sort range's first column turns that
            // into an offset within the sort range. Example: a table starting at column 4 with
            // filter column 2 and a sort range starting at column 3 gives 4 + 2 - 3 = 3. Outside a
            // table the filter column index is used unchanged.
            var table = autoFilter.Container as Table;
            if (table != null)
            {
                sortColumnIndex = table.Range.Column + filterColumnIndex - sortObject.Range.Column;
            }

            // The two commands are identical except for the order; both receive true and
            // SortOrientation.Top, so only ascending and descending differ between them.
            var headerAse = new MenuItem() { Header = new AccessTextControl(sortAscending), Icon = ascendingBorder };
            headerAse.Command = new RangeSortCommand(sortObject, sortColumnIndex, SortOrder.Ascending, true, SortOrientation.Top);
            contextMenu.Items.Add(headerAse);

            var headerDes = new MenuItem() { Header = new AccessTextControl(sortingDescending), Icon = desendingBorder };
            headerDes.Command = new RangeSortCommand(sortObject, sortColumnIndex, SortOrder.Descending, true, SortOrientation.Top);
            contextMenu.Items.Add(headerDes);

            // The Sort is read through its ISortFields view. The null-conditional Count makes a
            // null sort object skip the highlight scan, because a null int? compared with 0 is
            // false.
            ISortFields sortFields = sortObject;
            if (sortFields?.Count > 0)
            {
                var range = sortObject.Range;
                var fieldCount = sortFields.Count;
                // Walks the sort fields in order and stops at the first value sort on this column,
                // so at most one of the two icons is shaded even when several fields name the
                // column.
                for (var i = 0; i < fieldCount; i++)
                {
                    // Fields keyed outside the sort range are ignored. Example: a range starting
                    // at column 5 with 3 columns accepts key columns 5 to 7 (offsets 0 to 2); a
                    // key at column 8 gives offset 3 and is skipped.
                    var offset = sortFields[i].Key.Column - range.Column;
                    if (offset < 0 || offset >= range.ColumnCount) continue;

                    var sortField = sortFields[i] as SortField;
                    // Only a field that sorts on cell values counts here. A color or icon sort on
                    // the same column leaves both icons plain, because those sorts are shown by
                    // the sort-by-color submenu instead.
                    if (sortField.Key == sortColumnIndex && sortField.SortOn == SortOn.Value)
                    {
                        // Any order other than Ascending shades the descending icon.
                        if (sortField.Order == SortOrder.Ascending)
                        {
                            ascendingBorder.Background = new SolidColorBrush(btnBackground);
                            ascendingBorder.BorderBrush = new SolidColorBrush(btnBorderBrushColor);
                            ascendingBorder.BorderThickness = new Thickness(1);
                        }
                        else
                        {
                            desendingBorder.Background = new SolidColorBrush(btnBackground);
                            desendingBorder.BorderBrush = new SolidColorBrush(btnBorderBrushColor);
                            desendingBorder.BorderThickness = new Thickness(1);
                        }
                        // Ends the scan after the first match, so later fields for the same column
                        // cannot shade the other icon as well.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Number Filters submenu and checks the entry that describes the column's
        /// active filter. The header is also checked whenever a filter kind is recognised. Each
        /// comparison entry opens the custom auto-filter dialog preset to one comparison type, Top
        /// 10 opens its own dialog, and the two average entries apply a dynamic filter directly
        /// without any dialog. When ignoreIsChecked is true, the active filter is not examined and
        /// nothing is checked.
        /// </summary>
        internal static void AddNumberFilter(Worksheet worksheet, AutoFilter autoFilter, ContextMenu contextMenu, int columnindex, string columnText, Filter activeFilter, bool ignoreIsChecked)
        {
            var header = new FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NumberFilter")) };
            var ischecked = false;
            // The switch below sets at most one of these flags, and each flag later becomes the
            // IsChecked value of its own entry.
            bool isTop10 = false, isAbove = false, isBelow = false, isSpecificEqual = false, isGreaterThan = false, isGreaterThanOrEqualTo = false, isLessThan = false, isLessThanOrEqualTo = false, isBetween = false, isNotEqualTo = false, isCustom = false;
            if (!ignoreIsChecked)
            {
                // A null filter, or any filter type not listed here (a color filter, for
                // instance), matches no case and leaves every entry and the header unchecked.
                switch (activeFilter)
                {
                    case MultiValuesFilter mvFilter:
                        // A value list counts as one specific value when its date groups, text
                        // items and the blank choice add up to exactly one. Example: one text item
                        // and no blanks gives 1 and checks Equals; two text items, or one item
                        // plus blanks, gives 2 and checks Custom Filter.
                        if((mvFilter.DateGroupItemCount + mvFilter.TextItemCount + (mvFilter.FilterByBlank ? 1 : 0)) == 1)
                        {
                            isSpecificEqual = true;
                        }
                        else
                        {
                            isCustom = true;
                        }
                        ischecked = true;
                        break;
                    // Any Top 10 filter checks the Top 10 entry, whatever its direction or count.
                    case Top10Filter top10:
                        isTop10 = true;
                        ischecked = true;
                        break;
                    // Only the two average types are recognised here. Any other dynamic type, such
                    // as a date period, sets no flag and leaves ischecked false, so neither the
                    // header nor any entry is checked.
                    case DynamicFilter dFilter:
                        switch (dFilter.Type)
                        {
                            case DynamicFilterType.AboveAverage:
                                isAbove = true;
                                ischecked = true;
                                break;
                            case DynamicFilterType.BelowAverage:
                                isBelow = true;
                                ischecked = true;
                                break;
                        }
                        break;
                    case CustomFilter cFilter:
                        // Two criteria mean Between only when one operator is >= and the other is
                        // <=, in either order. Example: >= 10 with <= 20 checks Between; > 10 with
                        // < 20, or >= 10 with >= 20, checks Custom Filter.
                        if (cFilter.Criteria2.Operator != CustomFilterOperator.NoneOp)
                        {
                            var op1 = cFilter.Criteria1.Operator;
                            var op2 = cFilter.Criteria2.Operator;
                            if ((op1 == CustomFilterOperator.GreaterThanOrEqual && op2 == CustomFilterOperator.LessThanOrEqual)
                                || (op2 == CustomFilterOperator.GreaterThanOrEqual && op1 == CustomFilterOperator.LessThanOrEqual))
                            {
                                isBetween = true;
                            }
                            else
                            {
                                isCustom = true;
                            }
                        }
                        else
                        {
                            // With a single criterion, the operator maps one-to-one onto an entry.
                            // Any operator without its own entry, such as a text-pattern operator,
                            // falls through to Custom Filter.
                            switch (cFilter.Criteria1.Operator)
                            {
                                case CustomFilterOperator.Equal:
                                    // A text value that is a wildcard pattern is not plain
                                    // equality, so it jumps to the default case and checks Custom
                                    // Filter instead of Equals. Numeric values, and text without
                                    // wildcards, check Equals.
                                    var tValue = cFilter.Criteria1.Value;
                                    if (tValue.ValueType == PrimitiveValueType.Text)
                                    {
                                        var txt = tValue.GetText(null, true);
                                        var isWildcard = Wildcard.IsWildcardPattern(txt);
                                        if (isWildcard) goto default;
                                    }
                                    isSpecificEqual = true;
                                    break;
                                case CustomFilterOperator.GreaterThan:
                                    isGreaterThan = true;
                                    break;
                                case CustomFilterOperator.GreaterThanOrEqual:
                                    isGreaterThanOrEqualTo = true;
                                    break;
                                case CustomFilterOperator.LessThan:
                                    isLessThan = true;
                                    break;
                                case CustomFilterOperator.LessThanOrEqual:
                                    isLessThanOrEqualTo = true;
                                    break;
                                case CustomFilterOperator.NotEqual:
                                    isNotEqualTo = true;
                                    break;
                                default:
                                    isCustom = true;
                                    break;
                            }
                        }
                        // Every custom filter marks the header checked, since each path through
                        // the inner switch sets exactly one flag.
                        ischecked = true;
                        break;
                }
            }
            // Entries are added in menu order, with separators dividing equality, comparisons, Top
            // 10 and averages, and the custom filter. Each dialog entry receives the column index,
            // columnText and a CustomAutoFilterType; the final false argument is the same for all
            // of them.
            var itemValue = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            itemValue.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Equal, columnText, false);
            itemValue.CommandParameter = null;
            itemValue.IsChecked = isSpecificEqual;
            header.Items.Add(itemValue);

            var itemEqual = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotEqual")) };
            itemEqual.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.NotEqual, columnText, false);
            itemEqual.IsChecked = isNotEqualTo;
            header.Items.Add(itemEqual);

            // Separators carry no command and are skipped by keyboard navigation, so they only
            // group the entries visually.
            header.Items.Add(new Separator());

            var itemGreaterThan = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThan")) };
            itemGreaterThan.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.GreaterThan, columnText, false);
            itemGreaterThan.IsChecked = isGreaterThan;
            header.Items.Add(itemGreaterThan);

            var itemGreaterThanOrEqualTo = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThanOrEqualTo")) };
            itemGreaterThanOrEqualTo.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.GreaterThanOrEqual, columnText, false);
            itemGreaterThanOrEqualTo.IsChecked = isGreaterThanOrEqualTo;
            header.Items.Add(itemGreaterThanOrEqualTo);

            var itemLessThan = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThan")) };
            itemLessThan.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.LessThan, columnText, false);
            itemLessThan.IsChecked = isLessThan;
            header.Items.Add(itemLessThan);

            var itemLessThanOrEqualTo = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThanOrEqualTo")) };
            itemLessThanOrEqualTo.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.LessThanOrEqual, columnText, false);
            itemLessThanOrEqualTo.IsChecked = isLessThanOrEqualTo;
            header.Items.Add(itemLessThanOrEqualTo);

            // Between uses the same dialog as the single comparisons, preset to
            // CustomAutoFilterType.Between; the detection above checks it only for a >= and <=
            // pair.
            var itemBetween = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Between")) };
            itemBetween.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Between, columnText, false);
            itemBetween.IsChecked = isBetween;
            header.Items.Add(itemBetween);

            header.Items.Add(new Separator());

            // Top 10 opens its own dialog rather than the custom filter dialog and does not take
            // columnText.
            var itemTop10 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Top10")) };
            itemTop10.Command = new Top10AutoFilterDialogCommand(worksheet, autoFilter, columnindex);
            itemTop10.IsChecked = isTop10;
            header.Items.Add(itemTop10);

            // Above and below average apply their dynamic filter as soon as they are chosen,
            // through InputFilterCommand. They pass EqualsOp and null as their remaining
            // arguments, the same as the date period entries.
            var itemAboveAverage = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.AboveAverage")) };
            itemAboveAverage.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.AboveAverage, AutoFilterOperator.EqualsOp, null);
            itemAboveAverage.IsChecked = isAbove;
            header.Items.Add(itemAboveAverage);

            var itemBelowAverage = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.BelowAverage")) };
            itemBelowAverage.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.BelowAverage, AutoFilterOperator.EqualsOp, null);
            itemBelowAverage.IsChecked = isBelow;
            header.Items.Add(itemBelowAverage);

            header.Items.Add(new Separator());

            // Custom Filter opens the general dialog; it is the entry checked for any filter the
            // more specific entries cannot describe.
            var itemCustom = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.CustomFilter")) };
            itemCustom.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.CustomFilter, columnText, false);
            itemCustom.IsChecked = isCustom;
            header.Items.Add(itemCustom);

            // In this method the header is checked exactly when one of its entries is, because
            // every branch that sets ischecked also sets one flag.
            header.IsChecked = ischecked;
            contextMenu.Items.Add(header);
        }

        /// <summary>
        /// Builds the Text Filters submenu. Only value lists and custom filters are recognised, so
        /// a Top 10 or dynamic filter on the column leaves everything unchecked. Every entry here
        /// opens the custom filter dialog preset to one comparison type; no entry applies a filter
        /// directly.
        /// </summary>
        public static void AddTextFilter(Worksheet worksheet, AutoFilter autoFilter, ContextMenu contextMenu, int columnindex, string columnText, Filter activeFilter, bool ignoreIsChecked)
        {
            var ischecked = false;
            // Begins With, Ends With, Contains and Does Not Contain have no operator of their own;
            // they are recognised below from asterisks in an Equal or NotEqual text value.
            bool isSpecificEqual = false, isContains = false, isBeginsWith = false, isEndsWith = false, isCustom = false, isNotContains = false, isNotEqualTo = false;

            if (!ignoreIsChecked)
            {
                switch (activeFilter)
                {
                    // Same single-value rule as the number submenu: exactly one item among date
                    // groups, text items and blanks checks Equals, and anything more checks Custom
                    // Filter.
                    case MultiValuesFilter mvFilter:
                        if((mvFilter.DateGroupItemCount + mvFilter.TextItemCount + (mvFilter.FilterByBlank ? 1 : 0)) == 1)
                        {
                            isSpecificEqual = true;
                        }
                        else
                        {
                            isCustom = true;
                        }
                        ischecked = true;
                        break;
                    case CustomFilter cFilter:
                        // Two criteria always check Custom Filter here; unlike the number and date
                        // submenus, this submenu has no Between entry to match them against.
                        if (cFilter.Criteria2.Operator == CustomFilterOperator.NoneOp)
                        {
                            var criteria1 = cFilter.Criteria1;
                            switch (criteria1.Operator)
                            {
                                // Text is classified by leading and trailing asterisks only. The
                                // leading star is removed first, then a trailing star, and what
                                // remains decides the entry. Examples: "*abc*" gives Contains,
                                // "abc*" gives Begins With, "*abc" gives Ends With and "abc" gives
                                // Equals. Other pattern characters are not examined, so "a?c"
                                // checks Equals.
                                case CustomFilterOperator.Equal:
                                    var tValue = cFilter.Criteria1.Value;
                                    if (tValue.ValueType == PrimitiveValueType.Text)
                                    {
                                        var txt = tValue.GetText(null, true);
                                        var containsStar = txt.StartsWith("*");
                                        if (containsStar)
                                        {
                                            txt = txt.Remove(0, 1);
                                        }
                                        var endsWithStar = txt.EndsWith("*");
                                        if (endsWithStar)
                                        {
                                            // The trailing star is tested only after the leading
                                            // one has been removed, so a single "*" is not counted
                                            // twice.
                                            txt = txt.Remove(txt.Length - 1, 1);
                                        }
                                        // If nothing is left once the stars are gone, the value is
                                        // treated as plain equality. Example: "*" loses its only
                                        // character to the first removal, so the trailing test
                                        // sees an empty string and fails; "**" loses both
                                        // characters; either way Equals is checked.
                                        if (txt != string.Empty)
                                        {
                                            if (endsWithStar && containsStar)
                                            {
                                                isContains = true;
                                            }
                                            else if (endsWithStar)
                                            {
                                                isBeginsWith = true;
                                            }
                                            else if (containsStar)
                                            {
                                                isEndsWith = true;
                                            }
                                            else
                                            {
                                                isSpecificEqual = true;
                                            }
                                        }
                                        else
                                        {
                                            isSpecificEqual = true;
                                        }
                                    }
                                    else
                                    {
                                        // Non-text values, such as numbers, check Equals directly.
                                        isSpecificEqual = true;
                                    }
                                    break;
                                // Not-equal text is stripped the same way, but only the both-stars
                                // form has its own entry. "*abc*" checks Does Not Contain, while
                                // "abc*", "*abc", "abc" and values that are empty after stripping
                                // all check Does Not Equal.
                                case CustomFilterOperator.NotEqual:
                                    var nValue = cFilter.Criteria1.Value;
                                    if (nValue.ValueType == PrimitiveValueType.Text)
                                    {
                                        var txt = nValue.GetText(null, true);
                                        var containsStar = txt.StartsWith("*");
                                        if (containsStar)
                                        {
                                            txt = txt.Remove(0, 1);
                                        }
                                        var endsWithStar = txt.EndsWith("*");
                                        if (endsWithStar)
                                        {
                                            txt = txt.Remove(txt.Length - 1, 1);
                                        }
                                        if (txt != string.Empty)
                                        {
                                            if (endsWithStar && containsStar)
                                            {
                                                isNotContains = true;
                                            }
                                            else
                                            {
                                                isNotEqualTo = true;
                                            }
                                        }
                                        else
                                        {
                                            isNotEqualTo = true;
                                        }
                                    }
                                    else
                                    {
                                        isNotEqualTo = true;
                                    }
                                    break;
                                // Operators such as greater-than have no entry in this submenu and
                                // check Custom Filter.
                                default:
                                    isCustom = true;
                                    break;
                            }
                        }
                        else
                        {
                            isCustom = true;
                        }
                        // The header is checked for every custom filter, matching the single flag
                        // each path above sets.
                        ischecked = true;
                        break;
                }
            }
            // The header is created only after detection finishes, and its check is applied last,
            // after all entries have been added.
            var header = new FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.TextFilter")) };
            var itemValue = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            itemValue.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Equal, columnText, false);
            itemValue.IsChecked = isSpecificEqual;
            header.Items.Add(itemValue);

            var itemEqual = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotEqual")) };
            itemEqual.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.NotEqual, columnText, false);
            itemEqual.IsChecked = isNotEqualTo;
            header.Items.Add(itemEqual);

            header.Items.Add(new Separator());

            // Begins With and Ends With open the dialog preset to their own comparison types; the
            // trailing or leading asterisk seen during detection is not passed in here.
            var itemBeginsWith = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.BeginsWith")) };
            itemBeginsWith.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.BeginsWith, columnText, false);
            itemBeginsWith.IsChecked = isBeginsWith;
            header.Items.Add(itemBeginsWith);

            var itemEndsWith = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.EndsWith")) };
            itemEndsWith.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.EndsWith, columnText, false);
            itemEndsWith.IsChecked = isEndsWith;
            header.Items.Add(itemEndsWith);

            header.Items.Add(new Separator());

            var itemContains = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Contains")) };
            itemContains.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Contains, columnText, false);
            itemContains.IsChecked = isContains;
            header.Items.Add(itemContains);

            // Does Not Contain pairs with the both-stars NotEqual case above; the other NotEqual
            // forms all map to Does Not Equal.
            var itemNotConatins = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotContains")) };
            itemNotConatins.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.DoesNotContain, columnText, false);
            itemNotConatins.IsChecked = isNotContains;
            header.Items.Add(itemNotConatins);

            header.Items.Add(new Separator());

            var itemCustom = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.CustomFilter")) };
            itemCustom.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.CustomFilter, columnText, false);
            itemCustom.IsChecked = isCustom;
            header.Items.Add(itemCustom);

            // As in the number submenu, the header is checked exactly when one entry is checked.
            header.IsChecked = ischecked;
            contextMenu.Items.Add(header);
        }
        /// <summary>
        /// Builds the Date Filters submenu. Equals, Before, After and Between open the custom
        /// filter dialog; the relative periods, from Tomorrow through Year to Date, and the fixed
        /// quarters and months apply a dynamic filter directly. The quarters and months sit in a
        /// nested All Dates in the Period submenu whose own check follows allDates. As in the other
        /// submenus, ignoreIsChecked set to true skips all detection.
        /// </summary>
        public static void AddDateFilter(Worksheet worksheet, AutoFilter autoFilter, ContextMenu contextMenu, int columnindex, string columnText, Filter activeFilter, bool ignoreIsChecked)
        {
            var header = new FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DateFilter")) };
            var ischecked = false;
            // One flag per entry. allDates is set together with any quarter or month flag, so the
            // nested header is checked as well as the entry inside it.
            bool isCustom = false,
                isEqualTo = false,

                dTomorrow = false,
                dToday = false,
                dYesterday = false,
                dNextWeek = false,
                dThisWeek = false,
                dLastWeek = false,
                dNextMonth = false,
                dThisMonth = false,
                dLastMonth = false,
                dNextQuarter = false,
                dThisQuarter = false,
                dLastQuarter = false,
                dNextYear = false,
                dThisYear = false,
                dLastYear = false,
                dYTD = false,

                dQ1 = false,
                dQ2 = false,
                dQ3 = false,
                dQ4 = false,
                dM1 = false,
                dM2 = false,
                dM3 = false,
                dM4 = false,
                dM5 = false,
                dM6 = false,
                dM7 = false,
                dM8 = false,
                dM9 = false,
                dM10 = false,
                dM11 = false,
                dM12 = false,

                allDates = false,

                isBetween = false,
                isAfter = false,
                isBefore = false;
            if (!ignoreIsChecked)
            {
                switch (activeFilter)
                {
                    // ischecked is set before the type switch and cleared again in its default
                    // case. A dynamic type with no entry in this submenu, such as above average,
                    // therefore leaves the submenu unchecked.
                    case DynamicFilter dFilter:
                        ischecked = true;
                        switch (dFilter.Type)
                        {
                            case DynamicFilterType.Tomorrow:
                                dTomorrow = true;
                                break;
                            case DynamicFilterType.Today:
                                dToday = true;
                                break;
                            case DynamicFilterType.Yesterday:
                                dYesterday = true;
                                break;
                            case DynamicFilterType.NextWeek:
                                dNextWeek = true;
                                break;
                            case DynamicFilterType.ThisWeek:
                                dThisWeek = true;
                                break;
                            case DynamicFilterType.LastWeek:
                                dLastWeek = true;
                                break;
                            case DynamicFilterType.NextMonth:
                                dNextMonth = true;
                                break;
                            case DynamicFilterType.ThisMonth:
                                dThisMonth = true;
                                break;
                            case DynamicFilterType.LastMonth:
                                dLastMonth = true;
                                break;
                            case DynamicFilterType.NextQuarter:
                                dNextQuarter = true;
                                break;
                            case DynamicFilterType.ThisQuarter:
                                dThisQuarter = true;
                                break;
                            case DynamicFilterType.LastQuarter:
                                dLastQuarter = true;
                                break;
                            case DynamicFilterType.NextYear:
                                dNextYear = true;
                                break;
                            case DynamicFilterType.ThisYear:
                                dThisYear = true;
                                break;
                            case DynamicFilterType.LastYear:
                                dLastYear = true;
                                break;
                            case DynamicFilterType.YearToDate:
                                dYTD = true;
                                break;

                            // Fixed quarters and months belong to the nested submenu, so they also
                            // set allDates. Example: a March filter checks M3, the All Dates in
                            // the Period header and, through ischecked, the Date Filters header.
                            case DynamicFilterType.Quarter1:
                                dQ1 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.Quarter2:
                                dQ2 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.Quarter3:
                                dQ3 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.Quarter4:
                                dQ4 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.January:
                                dM1 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.February:
                                dM2 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.March:
                                dM3 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.April:
                                dM4 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.May:
                                dM5 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.June:
                                dM6 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.July:
                                dM7 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.August:
                                dM8 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.September:
                                dM9 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.October:
                                dM10 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.November:
                                dM11 = true;
                                allDates = true;
                                break;
                            case DynamicFilterType.December:
                                dM12 = true;
                                allDates = true;
                                break;
                            default:
                                ischecked = false;
                                break;
                        }
                        break;
                    case MultiValuesFilter mvFilter:
                        // Stricter than the number and text rule: only a list with exactly one
                        // text item and no date groups checks Equals, and blanks are not counted.
                        // Example: one text item plus blanks still checks Equals, while a single
                        // date group, or blanks alone, checks Custom Filter.
                        if (mvFilter.DateGroupItemCount == 0 && mvFilter.TextItemCount == 1)
                        {
                            isEqualTo = true;
                        }
                        else
                        {
                            isCustom = true;
                        }
                        ischecked = true;
                        break;
                    case CustomFilter cFilter:
                        // Same Between rule as the number submenu: a >= and <= pair in either
                        // order checks Between, and any other pair checks Custom Filter.
                        if (cFilter.Criteria2.Operator != CustomFilterOperator.NoneOp)
                        {
                            var op1 = cFilter.Criteria1.Operator;
                            var op2 = cFilter.Criteria2.Operator;
                            if ((op1 == CustomFilterOperator.GreaterThanOrEqual && op2 == CustomFilterOperator.LessThanOrEqual)
                                || (op2 == CustomFilterOperator.GreaterThanOrEqual && op1 == CustomFilterOperator.LessThanOrEqual))
                            {
                                isBetween = true;
                            }
                            else
                            {
                                isCustom = true;
                            }
                        }
                        else
                        {
                            var criteria1 = cFilter.Criteria1;
                            switch (criteria1.Operator)
                            {
                                // Same wildcard test as the number submenu: wildcard text goes to
                                // Custom Filter, and any other value checks Equals.
                                case CustomFilterOperator.Equal:
                                    var tValue = cFilter.Criteria1.Value;
                                    if (tValue.ValueType == PrimitiveValueType.Text)
                                    {
                                        var txt = tValue.GetText(null, true);
                                        var isWildcard = Wildcard.IsWildcardPattern(txt);
                                        if (isWildcard) goto default;
                                    }
                                    isEqualTo = true;
                                    break;
                                // Less-than maps to Before and greater-than maps to After; the
                                // or-equal forms have no entry and fall to Custom Filter.
                                case CustomFilterOperator.LessThan:
                                    isBefore = true;
                                    break;
                                case CustomFilterOperator.GreaterThan:
                                    isAfter = true;
                                    break;
                                // Not-equal sets no flag, so no entry is checked, although
                                // ischecked below still checks the submenu header.
                                case CustomFilterOperator.NotEqual:
                                    break;
                                default:
                                    isCustom = true;
                                    break;
                            }
                        }
                        ischecked = true;
                        break;
                }
            }
            // The order here is Equals, then Before, After and Between, then the relative periods,
            // then the nested quarters and months, and finally Custom Filter.
            var itemEqualTo = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            itemEqualTo.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Equal, columnText, false);
            itemEqualTo.IsChecked = isEqualTo;
            header.Items.Add(itemEqualTo);

            header.Items.Add(new Separator());
            
            // Before and After reuse the LessThan and GreaterThan dialog types, so the dialog
            // itself offers the same comparisons as the number submenu.
            var itemBefore = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Before")) };
            itemBefore.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.LessThan, columnText, false);
            itemBefore.IsChecked = isBefore;
            header.Items.Add(itemBefore);

            var itemAfter = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.After")) };
            itemAfter.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.GreaterThan, columnText, false);
            itemAfter.IsChecked = isAfter;
            header.Items.Add(itemAfter);

            var itemBetween = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Between")) };
            itemBetween.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.Between, columnText, false);
            itemBetween.IsChecked = isBetween;
            header.Items.Add(itemBetween);

            header.Items.Add(new Separator());

            // Each period entry passes its own DynamicFilterType together with the same EqualsOp
            // and null arguments. The separators group day, week, month, quarter and year periods,
            // with Year to Date on its own.
            var itemTomorrow = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Tomorrow")) };
            itemTomorrow.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Tomorrow, AutoFilterOperator.EqualsOp, null);
            itemTomorrow.IsChecked = dTomorrow;
            header.Items.Add(itemTomorrow);

            var itemToday = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Today")) };
            itemToday.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Today, AutoFilterOperator.EqualsOp, null);
            itemToday.IsChecked = dToday;
            header.Items.Add(itemToday);

            var itemYesterday = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Yesterday")) };
            itemYesterday.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Yesterday, AutoFilterOperator.EqualsOp, null);
            itemYesterday.IsChecked = dYesterday;
            header.Items.Add(itemYesterday);

            header.Items.Add(new Separator());

            var itemNextWeek = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextWeek")) };
            itemNextWeek.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.NextWeek, AutoFilterOperator.EqualsOp, null);
            itemNextWeek.IsChecked = dNextWeek;
            header.Items.Add(itemNextWeek);

            var itemThisWeek = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisWeek")) };
            itemThisWeek.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.ThisWeek, AutoFilterOperator.EqualsOp, null);
            itemThisWeek.IsChecked = dThisWeek;
            header.Items.Add(itemThisWeek);

            var itemLastWeek = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastWeek")) };
            itemLastWeek.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.LastWeek, AutoFilterOperator.EqualsOp, null);
            itemLastWeek.IsChecked = dLastWeek;
            header.Items.Add(itemLastWeek);

            header.Items.Add(new Separator());

            var itemNextMonth = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextMonth")) };
            itemNextMonth.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.NextMonth, AutoFilterOperator.EqualsOp, null);
            itemNextMonth.IsChecked = dNextMonth;
            header.Items.Add(itemNextMonth);

            var itemThisMonth = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisMonth")) };
            itemThisMonth.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.ThisMonth, AutoFilterOperator.EqualsOp, null);
            itemThisMonth.IsChecked = dThisMonth;
            header.Items.Add(itemThisMonth);

            var itemLastMonh = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastMonth")) };
            itemLastMonh.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.LastMonth, AutoFilterOperator.EqualsOp, null);
            itemLastMonh.IsChecked = dLastMonth;
            header.Items.Add(itemLastMonh);

            header.Items.Add(new Separator());

            var itemNextQuarter = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextQuarter")) };
            itemNextQuarter.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.NextQuarter, AutoFilterOperator.EqualsOp, null);
            itemNextQuarter.IsChecked = dNextQuarter;
            header.Items.Add(itemNextQuarter);

            var itemThisQuarter = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisQuarter")) };
            itemThisQuarter.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.ThisQuarter, AutoFilterOperator.EqualsOp, null);
            itemThisQuarter.IsChecked = dThisQuarter;
            header.Items.Add(itemThisQuarter);

            var itemLastQuarter = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastQuarter")) };
            itemLastQuarter.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.LastQuarter, AutoFilterOperator.EqualsOp, null);
            itemLastQuarter.IsChecked = dLastQuarter;
            header.Items.Add(itemLastQuarter);

            header.Items.Add(new Separator());

            var itemNextYear = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextYear")) };
            itemNextYear.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.NextYear, AutoFilterOperator.EqualsOp, null);
            itemNextYear.IsChecked = dNextYear;
            header.Items.Add(itemNextYear);

            var itemThisYear = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisYear")) };
            itemThisYear.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.ThisYear, AutoFilterOperator.EqualsOp, null);
            itemThisYear.IsChecked = dThisYear;
            header.Items.Add(itemThisYear);

            var itemLastYear = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastYear")) };
            itemLastYear.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.LastYear, AutoFilterOperator.EqualsOp, null);
            itemLastYear.IsChecked = dLastYear;
            header.Items.Add(itemLastYear);

            header.Items.Add(new Separator());

            // Year to Date is applied the same way as the other periods; only its group differs.
            var itemYTD = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.YearToDate")) };
            itemYTD.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.YearToDate, AutoFilterOperator.EqualsOp, null);
            itemYTD.IsChecked = dYTD;
            header.Items.Add(itemYTD);

            header.Items.Add(new Separator());

            // This nested header has no command. It only groups the quarter and month entries, and
            // its check mark comes from allDates rather than from any single entry.
            var allDatesHeader = new FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.AllDatesInThePeroid")), IsChecked = allDates};
            header.Items.Add(allDatesHeader);

            // Quarter and month entries are added to the nested header, not to the Date Filters
            // header; one separator divides the four quarters from the twelve months.
            var itemQ1 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q1")) };
            itemQ1.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Quarter1, AutoFilterOperator.EqualsOp, null);
            itemQ1.IsChecked = dQ1;
            allDatesHeader.Items.Add(itemQ1);

            var itemQ2 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q2")) };
            itemQ2.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Quarter2, AutoFilterOperator.EqualsOp, null);
            itemQ2.IsChecked = dQ2;
            allDatesHeader.Items.Add(itemQ2);

            var itemQ3 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q3")) };
            itemQ3.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Quarter3, AutoFilterOperator.EqualsOp, null);
            itemQ3.IsChecked = dQ3;
            allDatesHeader.Items.Add(itemQ3);

            var itemQ4 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q4")) };
            itemQ4.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.Quarter4, AutoFilterOperator.EqualsOp, null);
            itemQ4.IsChecked = dQ4;
            allDatesHeader.Items.Add(itemQ4);

            allDatesHeader.Items.Add(new Separator());

            // The resource keys M1 to M12 pair with January to December in order, and each dMn
            // flag above follows the same numbering.
            var itemM1 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M1")) };
            itemM1.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.January, AutoFilterOperator.EqualsOp, null);
            itemM1.IsChecked = dM1;
            allDatesHeader.Items.Add(itemM1);

            var itemM2 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M2")) };
            itemM2.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.February, AutoFilterOperator.EqualsOp, null);
            itemM2.IsChecked = dM2;
            allDatesHeader.Items.Add(itemM2);

            var itemM3 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M3")) };
            itemM3.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.March, AutoFilterOperator.EqualsOp, null);
            itemM3.IsChecked = dM3;
            allDatesHeader.Items.Add(itemM3);

            var itemM4 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M4")) };
            itemM4.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.April, AutoFilterOperator.EqualsOp, null);
            itemM4.IsChecked = dM4;
            allDatesHeader.Items.Add(itemM4);

            var itemM5 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M5")) };
            itemM5.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.May, AutoFilterOperator.EqualsOp, null);
            itemM5.IsChecked = dM5;
            allDatesHeader.Items.Add(itemM5);

            var itemM6 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M6")) };
            itemM6.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.June, AutoFilterOperator.EqualsOp, null);
            itemM6.IsChecked = dM6;
            allDatesHeader.Items.Add(itemM6);

            var itemM7 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M7")) };
            itemM7.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.July, AutoFilterOperator.EqualsOp, null);
            itemM7.IsChecked = dM7;
            allDatesHeader.Items.Add(itemM7);

            var itemM8 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M8")) };
            itemM8.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.August, AutoFilterOperator.EqualsOp, null);
            itemM8.IsChecked = dM8;
            allDatesHeader.Items.Add(itemM8);

            var itemM9 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M9")) };
            itemM9.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.September, AutoFilterOperator.EqualsOp, null);
            itemM9.IsChecked = dM9;
            allDatesHeader.Items.Add(itemM9);

            var itemM10 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M10")) };
            itemM10.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.October, AutoFilterOperator.EqualsOp, null);
            itemM10.IsChecked = dM10;
            allDatesHeader.Items.Add(itemM10);

            var itemM11 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M11")) };
            itemM11.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.November, AutoFilterOperator.EqualsOp, null);
            itemM11.IsChecked = dM11;
            allDatesHeader.Items.Add(itemM11);

            var itemM12 = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M12")) };
            itemM12.Command = new InputFilterCommand(worksheet, autoFilter, columnindex, DynamicFilterType.December, AutoFilterOperator.EqualsOp, null);
            itemM12.IsChecked = dM12;
            allDatesHeader.Items.Add(itemM12);

            // This separator belongs to the outer header and sets Custom Filter apart after the
            // nested submenu.
            header.Items.Add(new Separator());

            var itemCustom = new MenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.CustomFilter")) };
            itemCustom.Command = new CustomerAutoFilterDialogCommand(worksheet, autoFilter, columnindex, CustomAutoFilterType.CustomFilter, columnText, false);
            itemCustom.IsChecked = isCustom;
            header.Items.Add(itemCustom);

            // Unlike the number and text submenus, a checked header here need not have a checked
            // entry: a single not-equal date criterion checks the header and leaves every entry
            // plain.
            header.IsChecked = ischecked;
            contextMenu.Items.Add(header);
        }

        /// <summary>
        /// Builds one submenu with up to three sections: cell fills, font colors and
        /// conditional-format icons. It becomes filter by color when isFilter is true and sort by
        /// color otherwise. Each array supplies the values offered as swatches or icons, and each
        /// index argument is zero or more when its array includes the no-fill, automatic or no-icon
        /// entry; that entry is shown as a text item rather than a swatch. autoFilterContainer is
        /// read only in the sort branch, to build the Custom Sort command.
        /// </summary>
        internal static void AddColorItem(bool isFilter, Worksheet worksheet, AutoFilter autoFilter, ContextMenu contextMenu, int filterColumnindex, Fill[] fills, int noFillIndex, Color[] fontColors, int emptyColorIndex, CfIcon[] icons, int noIconIndex, BelnoRex belnoRex, object autoFilterContainer)
        {
            // sharedObjects turns fills, colors and icons into brushes and image sources for the
            // swatches. It comes from belnoRex, which is also passed to each More command.
            var sharedObjects = belnoRex.SharedObjects;

            var item = new FilterContextMenuItem();

            // Size passed to GetCfIconImageSource for every icon swatch, in both branches.
            const int size = 15;
            var workbook = worksheet.Workbook;

            // A non-negative index only tells whether an empty-style entry exists. The loops below
            // recognise and skip such entries by value, not by this index, and the flags decide
            // whether the text item and the More threshold account for them.
            var noFill = noFillIndex >= 0;
            var noFont = emptyColorIndex >= 0;
            var noIcon = noIconIndex >= 0;

            // Records whether a section has already been added, so the second and third sections
            // get a separator before their label while the first does not. The sections always
            // appear in the order fill, font, icon.
            bool isMenuItemAdd = false;
            if (isFilter)
            {
                // A color filter applies either to fill or to font, depending on ByFillColor, so
                // at most one of the two sections can show a checked entry. The submenu header is
                // checked whenever any color filter is active.
                var colorFilter = autoFilter[filterColumnindex].ActiveFilter as ColorFilter;
                var hasColorFilter = colorFilter != null;
                var isFill = hasColorFilter && colorFilter.ByFillColor;
                var isFont = hasColorFilter && !colorFilter.ByFillColor;
                item.Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.FilterByColor"));
                item.IsChecked = hasColorFilter;
                // A fill section appears when there is more than one fill to choose from, or when
                // the column is already filtered by fill so the current choice stays reachable.
                // Example: a single-entry fills array with no fill filter gives no section; the
                // same array under an active fill filter shows it.
                if (fills != null && (fills.Length > 1 || isFill))
                {
                    var header = GenerateSubMenuItemHeader();
                    header.Header = UI.ResourceManagers.FilterContextMenu.GetString("ColorFilter.byCellLabel");

                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);
                    var exist = false;
                    // Counts real fills, leaving out the no-fill entry, to decide whether a More
                    // item is needed. Example: six fills including a no-fill entry gives 5, which
                    // is not over the cap, so there is no More; seven fills including a no-fill
                    // entry gives 6 and adds More.
                    var existMore = (fills.Length - (noFill ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                    {
                        var count = 0;
                        var entryCount = fills.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            // count rises only for swatches actually added, so no-fill entries
                            // skipped by continue do not take up any of the five places.
                            if (count == MAX_NUMBER_IN_POPUP) break;
                            var fill = fills[i];
                            if (fill.IsNoFill())
                            {
                                continue;
                            }

                            var menuItem = new ColorMenuItem();
                            if (isFill)
                            {
                                // A swatch is checked when the active fill filter matches it in
                                // this workbook; exist records that the active fill is among the
                                // visible swatches.
                                menuItem.IsChecked = colorFilter.Fill.IsMatch(workbook, ref fills[i]);
                            }
                            if (menuItem.IsChecked) exist = true;
                            menuItem.Background = sharedObjects.GetBrush(ref fill);

                            item.Items.Add(menuItem);

                            // Choosing a swatch filters the column by that fill through
                            // RangeFilterCommand.
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, fill);
                            count++;
                        }

                        //No fill
                        if (noFill)
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.NoFill") };
                            menuItem.IsChecked = isFill && colorFilter.Fill.IsNoFill();
                            if (menuItem.IsChecked) exist = true;
                            item.Items.Add(menuItem);
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, Fill.NoFill);
                        }

                        //More colors
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreCellColors") };
                            more.Command = new MoreColorsCommand<Fill>(belnoRex, autoFilter, filterColumnindex, fills, true, (isFill) ? colorFilter.Fill : fills[0], noFillIndex, FilterContextMenuResource.GetString("ContextMenu.NoFill"));
                            more.IsChecked = isFill && !exist;
                            item.Items.Add(more);
                        }
                    }
                }
                // Same visibility rule as the fill section, applied to font colors and a
                // font-color filter.
                if (fontColors != null && (fontColors.Length > 1 || isFont))
                {
                    var header = GenerateSubMenuItemHeader();
                    header.Header = UI.ResourceManagers.FilterContextMenu.GetString("ColorFilter.byFontLabel");
                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);

                    var exist = false;
                    {
                        var existMore = (fontColors.Length - (noFont ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                        var count = 0;
                        var entryCount = fontColors.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            if (count == MAX_NUMBER_IN_POPUP) break;
                            var font = fontColors[i];
                            // Automatic colors are skipped in the loop; the Automatic text item
                            // below represents them instead.
                            if (font.IsAutoColor())
                            {
                                continue;
                            }
                            var menuItem = new ColorMenuItem();
                            menuItem.Background = new SolidColorBrush(sharedObjects.GetColor(ref font));
                            item.Items.Add(menuItem);
                            if (isFont)
                            {
                                // The filter's font color is converted to an ARGB color with the
                                // workbook's color manager, and that value is compared with each
                                // swatch entry. The conversion is repeated for every swatch.
                                var filterColor = workbook.WorkbookSet.ColorManager.ToArgbColor(workbook, colorFilter.FontColor);
                                menuItem.IsChecked = filterColor.Equals(font);
                            }
                            if (menuItem.IsChecked) exist = true;
                            // Choosing a font swatch filters the column by that font color through
                            // RangeFilterCommand.
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, font);

                            count++;
                        }
                        //Automatic
                        if (noFont || (fontColors.Length == 0 && isFont))
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.Automatic") };
                            menuItem.IsChecked = isFont && colorFilter.FontColor.IsNoDefinedColor();
                            if (menuItem.IsChecked) exist = true;
                            item.Items.Add(menuItem);
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, Color.Auto);
                        }

                        //More colors
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreFontColors") };
                            more.Command = new MoreColorsCommand<Color>(belnoRex, autoFilter, filterColumnindex, fontColors, true, (isFont) ? colorFilter.FontColor : fontColors[0], emptyColorIndex, FilterContextMenuResource.GetString("ContextMenu.Automatic"));
                            more.IsChecked = isFont && !exist;
                            item.Items.Add(more);
                        }
                    }
                }
                // Icon filters are a separate Filter type, read independently of the color filter
                // above; the icon section follows the same visibility rule as fills and fonts.
                var iconFilter = autoFilter[filterColumnindex].ActiveFilter as IconFilter;
                var isFilteredByIcon = (iconFilter != null);
                if (icons != null && (icons.Length > 1 || isFilteredByIcon))
                {
                    // ORs in the icon state so the header is also checked for an icon filter,
                    // without clearing a check already set by a color filter.
                    item.IsChecked |= isFilteredByIcon;
                    var header = GenerateSubMenuItemHeader();
                    header.Header = FilterContextMenuResource.GetString("IconFilter.Label");

                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);
                    var existMore = (icons.Length - (noIcon ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                    {
                        var exist = false;
                        var existCount = 0;
                        var entryCount = icons.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            // As in the fill and font loops, NoIcon entries are skipped without
                            // counting, so up to five real icons are shown even when a NoIcon
                            // entry appears early in the list.
                            if (existCount == MAX_NUMBER_IN_POPUP) break;

                            var value = icons[i];
                            if (value == CfIcon.NoIcon)
                            {
                                continue;
                            }

                            // In this branch existCount counts icons shown, not matches; whether
                            // the active icon is among them is tracked by exist.
                            existCount++;
                            var menuItem = new ColorMenuItem();
                            // Icons are drawn as image brushes, and IsCfIcon marks the item as an
                            // icon entry rather than a color swatch.
                            menuItem.Background = new ImageBrush(sharedObjects.GetCfIconImageSource(size, ref value));
                            menuItem.IsCfIcon = true;
                            item.Items.Add(menuItem);
                            if (isFilteredByIcon)
                            {
                                if (iconFilter.Icon.Equals(value))
                                {
                                    exist = true;
                                    menuItem.IsChecked = true;
                                }
                            }
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, value);
                        }
                        //No icon
                        if (noIcon || (icons.Length == 0 && isFilteredByIcon))
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.NoIcon") };
                            menuItem.IsChecked = isFilteredByIcon && iconFilter.Icon.Equals(CfIcon.NoIcon);
                            if (menuItem.IsChecked) exist = true;
                            item.Items.Add(menuItem);
                            menuItem.Command = new RangeFilterCommand(autoFilter, filterColumnindex, CfIcon.NoIcon);
                        }

                        //More
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreCellIcons") };
                            more.Command = new MoreColorsCommand<CfIcon>(belnoRex, autoFilter, filterColumnindex, icons, true, (isFilteredByIcon) ? iconFilter.Icon : icons[0], noIconIndex, FilterContextMenuResource.GetString("ContextMenu.NoIcon"));
                            // Checked when an icon filter is active but neither a visible icon nor
                            // No Icon matched it.
                            more.IsChecked = !exist && isFilteredByIcon;
                            item.Items.Add(more);
                        }
                    }
                }

                // When no section qualifies, the submenu stays in the menu but is disabled. The
                // sort branch never reaches this state, because it always adds Custom Sort.
                if (item.Items.Count == 0)
                {
                    item.IsEnabled = false;
                }
            }
            else
            {
                // In the sort branch, check marks come from the sort fields on this column rather
                // than from a filter. A column can carry several color or icon sort fields at
                // once, so several entries in a section can be checked together.
                item.Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.SortByColor"));
                var sortObject = GetSortObject(autoFilter);
                var sort = sortObject as ISort;
                var isFill = false;
                var isFont = false;
                var isIcon = false;
                // One list per sort kind, holding this column's fields in their sort order; the
                // sections below compare their entries against these lists.
                var fillSorts = new List<ISortField>();
                var fontSorts = new List<ISortField>();
                var iconSorts = new List<ISortField>();
                if (sortObject.Count > 0)
                {
                    var range = sortObject.Range;
                    for (int i = 0, len = sortObject.Count; i < len; i++)
                    {
                        var offset = sort.SortFields[i].Key.Column - range.Column;
                        // Fields keyed outside the sort range are skipped, as in AddSortItem.
                        if (offset < 0 || offset >= range.ColumnCount) continue;

                        // The remaining fields are kept only if they sit on this column, compared
                        // as sheet columns. Example: a filter range starting at column 3 with
                        // filterColumnindex 2 matches fields keyed on column 5.
                        if (sort.SortFields[i].Key.Column == filterColumnindex + autoFilter.Range.Column)
                        {
                            // Each matching field is filed by what it sorts on; value sorts match
                            // no case and are handled by AddSortItem instead.
                            switch (sort.SortFields[i].SortOn)
                            {
                                case SortOn.CellColor:
                                    isFill = true;
                                    fillSorts.Add(sort.SortFields[i]);
                                    break;
                                case SortOn.FontColor:
                                    isFont = true;
                                    fontSorts.Add(sort.SortFields[i]);
                                    break;
                                case SortOn.Icon:
                                    isIcon = true;
                                    iconSorts.Add(sort.SortFields[i]);
                                    break;
                            }
                        }
                    }

                    // The header is checked when the column has at least one fill, font or icon
                    // sort field.
                    item.IsChecked = isFill || isFont || isIcon;
                }
                // Same visibility rule as the filter branch, with an existing fill sort field
                // taking the place of an active fill filter.
                if (fills != null && (fills.Length > 1 || isFill))
                {
                    // existCount counts fill sort fields matched by a visible entry, including No
                    // Fill below. Comparing it with fillSorts.Count afterwards shows whether some
                    // sort fill has no visible entry.
                    var existCount = 0;

                    var header = GenerateSubMenuItemHeader();
                    header.Header = FilterContextMenuResource.GetString("ContextMenu.SortByCellColor");

                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);
                    var existMore = (fills.Length - (noFill ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                    {
                        var count = 0;
                        var entryCount = fills.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            if (count == MAX_NUMBER_IN_POPUP) break;
                            var fill = fills[i];
                            if (fill.IsNoFill())
                            {
                                continue;
                            }

                            var menuItem = new ColorMenuItem();
                            if (isFill)
                            {
                                for (int k = 0, kLen = fillSorts.Count; k < kLen; k++)
                                {
                                    // Each sort field's fill is converted to ARGB before being
                                    // compared with the entry. The first match checks the entry
                                    // and ends the inner search, so an entry is counted once even
                                    // if two fields share its fill.
                                    var sortFill = ((SortField)fillSorts[k]).Fill;
                                    if (workbook.WorkbookSet.ColorManager.ToArgb(workbook, ref sortFill).Equals(fill))
                                    {
                                        menuItem.IsChecked = true;
                                        existCount++;
                                        break;
                                    }
                                }
                            }
                            menuItem.Background = sharedObjects.GetBrush(ref fill);

                            item.Items.Add(menuItem);

                            // Choosing a swatch builds an ascending, SortOrientation.Top sort on
                            // that fill for this column.
                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, fill, SortOrder.Ascending, true, SortOrientation.Top);
                            count++;
                        }

                        //No fill
                        if (noFill || (existCount == 0 && isFill))
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.NoFill") };
                            if (isFill)
                            {
                                for (int k = 0, kLen = fillSorts.Count; k < kLen; k++)
                                {
                                    // It is checked when a fill sort field has no pattern and an
                                    // automatic color, which also adds one to existCount.
                                    var interior = fillSorts[k].SortOnValue as IInterior;
                                    if (interior.Pattern == InteriorPattern.None)
                                    {
                                        if (interior.Color.IsAutoColor())
                                        {
                                            menuItem.IsChecked = true;
                                            existCount++;
                                            break;
                                        }
                                    }
                                }
                            }
                            item.Items.Add(menuItem);

                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, Fill.NoFill, SortOrder.Ascending, true, SortOrientation.Top);
                        }

                        //More colors
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreCellColors") };
                            more.Command = new MoreColorsCommand<Fill>(belnoRex, autoFilter, filterColumnindex, fills, false, (isFill) ? ((SortField)fillSorts[0]).Fill : fills[0], noFillIndex, FilterContextMenuResource.GetString("ContextMenu.NoFill"));
                            // Checked when some fill sort field still lacks a checked entry.
                            // Example: three fill sort fields, two matched by swatches and none by
                            // No Fill, leave existCount at 2, below 3, so More is checked.
                            more.IsChecked = isFill && existCount < fillSorts.Count;
                            item.Items.Add(more);
                        }
                    }
                }
                // Same layout for font colors, matched against the font-color sort fields.
                if (fontColors != null && (fontColors.Length > 1 || isFont))
                {
                    var existCount = 0;

                    var header = GenerateSubMenuItemHeader();
                    header.Header = FilterContextMenuResource.GetString("ContextMenu.SortByFontColor");

                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);
                    var existMore = (fontColors.Length - (noFont ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                    {
                        var count = 0;
                        // When noFont is set, the loop covers every array entry except the last;
                        // undefined colors met anywhere in the loop are still skipped by the test
                        // below.
                        var entryCount = noFont ? fontColors.Length - 1 : fontColors.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            if (count == MAX_NUMBER_IN_POPUP) break;
                            var font = fontColors[i];
                            if (font.IsNoDefinedColor())
                            {
                                continue;
                            }
                            var menuItem = new ColorMenuItem();
                            menuItem.Background = new SolidColorBrush(sharedObjects.GetColor(ref font));
                            if (isFont)
                            {
                                for (int j = 0, jLen = fontSorts.Count; j < jLen; j++)
                                {
                                    // Font sort values are compared with the entry as stored,
                                    // without the ARGB conversion used for fills.
                                    if (fontSorts[j].SortOnValue.Equals(font))
                                    {
                                        menuItem.IsChecked = true;
                                        existCount++;
                                        break;
                                    }
                                }
                            }
                            item.Items.Add(menuItem);

                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, font, SortOrder.Ascending, true, SortOrientation.Top);
                            count++;
                        }
                        //Automatic
                        if (noFont || (existCount == 0 && isFont))
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.Automatic") };
                            if (isFont)
                            {
                                for (int j = 0, jLen = fontSorts.Count; j < jLen; j++)
                                {
                                    if (((Color)fontSorts[j].SortOnValue).IsNoDefinedColor())
                                    {
                                        menuItem.IsChecked = true;
                                        existCount++;
                                        break;
                                    }
                                }
                            }
                            item.Items.Add(menuItem);

                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, Color.Auto, SortOrder.Ascending, true, SortOrientation.Top);
                        }

                        //More colors
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreFontColors") };
                            more.Command = new MoreColorsCommand<Color>(belnoRex, autoFilter, filterColumnindex, fontColors, false, (isFont) ? (Color)fontSorts[0].SortOnValue : fontColors[0], emptyColorIndex, FilterContextMenuResource.GetString("ContextMenu.Automatic"));
                            // Checked when the font sort fields outnumber the entries checked for
                            // them.
                            more.IsChecked = isFont && existCount < fontSorts.Count;
                            item.Items.Add(more);
                        }
                    }
                }
                // Same layout for icons, matched against the icon sort fields; the five-entry cap
                // is enforced by existCount2 while existCount keeps counting matches.
                if (icons != null && (icons.Length > 1 || isIcon))
                {
                    var existCount = 0;

                    var header = GenerateSubMenuItemHeader();
                    header.Header = FilterContextMenuResource.GetString("ContextMenu.SortByIcon");

                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                    item.Items.Add(header);
                    var existMore = (icons.Length - (noIcon ? 1 : 0)) > MAX_NUMBER_IN_POPUP;
                    {
                        // Controls only the five-entry cap, separately from existCount, which
                        // counts matches. As in the filter branch, NoIcon entries are skipped
                        // without taking one of the five places.
                        var existCount2 = 0;
                        var entryCount = icons.Length;
                        for (var i = 0; i < entryCount; i++)
                        {
                            if (existCount2 == MAX_NUMBER_IN_POPUP) break;
                            var icon = icons[i];
                            if (icon == CfIcon.NoIcon)
                            {
                                continue;
                            }
                            existCount2++;
                            var menuItem = new ColorMenuItem();
                            menuItem.Background = new ImageBrush(sharedObjects.GetCfIconImageSource(size, ref icon));
                            menuItem.IsCfIcon = true;
                            item.Items.Add(menuItem);
                            if (isIcon)
                            {
                                for (int j = 0, jLen = iconSorts.Count; j < jLen; j++)
                                {
                                    // Each icon is checked by the first sort field whose value
                                    // equals it, and existCount rises once per checked icon.
                                    if (iconSorts[j].SortOnValue.Equals(icon))
                                    {
                                        menuItem.IsChecked = true;
                                        existCount++;
                                        break;
                                    }
                                }
                            }
                            // Choosing an icon builds an ascending, SortOrientation.Top sort on
                            // that icon for this column.
                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, icon, SortOrder.Ascending, true, SortOrientation.Top);
                        }
                        //No icon
                        if (noIcon || (existCount == 0 && isIcon))
                        {
                            var menuItem = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.NoIcon") };
                            if (isIcon)
                            {
                                for (int j = 0, jLen = iconSorts.Count; j < jLen; j++)
                                {
                                    if (iconSorts[j].SortOnValue.Equals(CfIcon.NoIcon))
                                    {
                                        menuItem.IsChecked = true;
                                        existCount++;
                                        break;
                                    }
                                }
                            }
                            item.Items.Add(menuItem);
                            menuItem.Command = new RangeSortCommand(sortObject, filterColumnindex, CfIcon.NoIcon, SortOrder.Ascending, true, SortOrientation.Top);
                        }

                        //More
                        if (existMore)
                        {
                            var more = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.MoreCellIcons") };
                            more.Command = new MoreColorsCommand<CfIcon>(belnoRex, autoFilter, filterColumnindex, icons, false, (isIcon) ? (CfIcon)iconSorts[0].SortOnValue : icons[0], noIconIndex, FilterContextMenuResource.GetString("ContextMenu.NoIcon"));
                            // Checked when the icon sort fields outnumber the entries checked for
                            // them.
                            more.IsChecked = isIcon && existCount < iconSorts.Count;
                            item.Items.Add(more);
                        }
                    }
                }
                // Custom Sort is always added at the end of the sort submenu. Its command is built
                // from the container's name, with the first flag true for a worksheet and false
                // for a table; if the container is neither, the item has no command.
                var custum = new MenuItem() { Header = FilterContextMenuResource.GetString("ContextMenu.CustomSort") };
                if (autoFilterContainer is Worksheet)
                {
                    var worksheet2 = (Worksheet)autoFilterContainer;
                    custum.Command = new CustomSortCommand(belnoRex, worksheet2.Name, true, true);
                }
                else if (autoFilterContainer is Table)
                {
                    var table2 = (Table)autoFilterContainer;
                    custum.Command = new CustomSortCommand(belnoRex, table2.Name, false, true);
                }

                // Items exist only if some section was added, so this adds a single separator
                // before Custom Sort; with no sections, Custom Sort stands alone.
                if (item.Items.Count > 0)
                {
                    if (isMenuItemAdd)
                    {
                        item.Items.Add(new Separator());
                    }
                    else
                    {
                        isMenuItemAdd = true;
                    }
                }
                item.Items.Add(custum);
            }

            // Both branches append their single submenu to the context menu here.
            contextMenu.Items.Add(item);
        }
        /// <summary>
        /// Adds the clear-filter entry, labelled by formatting the resource text with columnText.
        /// With no active filter on the column, the entry is disabled with the disabled image;
        /// otherwise it runs RangeFilterCommand through the overload that takes a flag instead of a
        /// value.
        /// </summary>
        public static void AddClearFilter(AutoFilter autofilter, ContextMenu contextMenu, int columnindex, string columnText)
        {
            var header = new MenuItem()
            {
                Header = new AccessTextControl(String.Format(FilterContextMenuResource.GetString("ContextMenu.ClearMenuStrip"), columnText))
            };

            // The column's FilterCount decides the state; a count of 0 means there is nothing to
            // clear.
            var item = autofilter[columnindex];
            var count = item.FilterCount;
            if (count == 0)
            {
                header.Icon = new Image() { Source = SR.GetImage("DisableClearFilter.png") };
                header.IsEnabled = false;
            }
            else
            {
                header.Icon = new Image() { Source = SR.GetImage("EnableClearFilter.png") };
                // No command is attached in the disabled case, so only this branch can act on the
                // filter.
                header.Command = new RangeFilterCommand(autofilter, columnindex, true);
            }
            contextMenu.Items.Add(header);
        }
    }
}
