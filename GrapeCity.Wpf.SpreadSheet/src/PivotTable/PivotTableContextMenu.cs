/*
 * Builds and runs the right-click menus shown over pivot table cells in the spreadsheet control.
 * Two menu instances are created on first use, cached in static fields and reused, with
 * PlacementTarget reset to the current BelnoRex on every request. Creation builds a tree of items
 * whose Name and Tag come from MenuNames and related enums, then AttachEvents hooks one shared
 * click handler to the leaf items. Each time a menu opens, UpdateMenuState reads the active cell's
 * pivot table, field, item, cell type and sheet protection and sets each item's visibility,
 * enabled state, check marks and headers; separators named "Separator_" plus a menu name follow
 * their item. The click handler switches on the clicked item's Name to build a command, a dialog
 * or a built-in UI command, then runs the dialog first, otherwise the command, otherwise the UI
 * command.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.API.PivotTables;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.PivotTable
{
    /// <summary>
    /// Context menu for pivot table cells. All building and click handling is static, so each
    /// instance carries only its items, its PlacementTarget and its PropertyChanged subscribers.
    /// </summary>
    internal class PivotTableContextMenu:FilterContextMenu,INotifyPropertyChanged
    {
        /// <summary>
        /// Name given to the field list window when it is created from the menu, and the name
        /// GetWindow searches for to find that window again.
        /// </summary>
        internal const string FIELD_LIST_FORM_NAME = "FieldListForm";
        /// <summary>
        /// Prefix for named separators; GetSeparatorName appends a MenuNames value so SetVisible
        /// can find the separator that belongs to an item.
        /// </summary>
        private const string SEPARATOR_PREFIX = "Separator_";
        /// <summary>
        /// Relative folder passed to SR.GetImage; each icon is this folder combined with the menu
        /// key plus ".ico".
        /// </summary>
        private const string ICON_BASE_PATH = "Icons\\PivotTableContextMenu";
        /// <summary>
        /// Cached menu for general pivot table cells, built by Create on first request.
        /// </summary>
        private static PivotTableContextMenu _pivotTableContextMenu;
        /// <summary>
        /// Cached menu for pivot fields and items, built by CreatePivotItemContextMenu on first
        /// request.
        /// </summary>
        private static PivotTableContextMenu _pivotItemContextMenu;

        /// <summary>
        /// Localized strings for headers and messages; resource keys match MenuNames value names or
        /// the literal keys used below.
        /// </summary>
        private static ResourceManager StringResource
        {
            get=>ResourceManagers.PivotTableContextMenu;
        }

        /// <summary>
        /// Returns one of the two cached menus, building it on the first call. Because the instance
        /// is shared, callers get the same object every time, and PlacementTarget is the only
        /// per-call state set here; the open and click code read the spread back from it.
        /// </summary>
        public static PivotTableContextMenu GeneratePivotTableContextMenu(BelnoRex spread, IPivotTable pivotTable,IPivotItem pivotItem,bool isItemMenu)
        {
            if (isItemMenu)
            {
                if(_pivotItemContextMenu == null)
                {
                    _pivotItemContextMenu = CreatePivotItemContextMenu();
                }

                _pivotItemContextMenu.PlacementTarget = spread;
                return _pivotItemContextMenu;
            }
            else
            {
                if (_pivotTableContextMenu == null)
                {
                    _pivotTableContextMenu = Create();
                }

                _pivotTableContextMenu.PlacementTarget = spread;
                return _pivotTableContextMenu;
            }
        }

        /// <summary>
        /// Builds the general menu: the shared top section without FormatNumber, a separator named
        /// for PivotTableOptions, then the options and field list entries. AttachEvents must come
        /// last because it walks only the items present when it runs.
        /// </summary>
        private static PivotTableContextMenu Create()
        {
            // The Name set here is a plain identifier; open-time and click logic switch on the
            // child item names, not on this one.
            PivotTableContextMenu m = new PivotTableContextMenu();
            m.Name = "MainMenuPivotTable";
            var items = m.Items;
            // Passing false for addFormatNumber by default leaves FormatNumber out of this menu.
            GenerateSharedMenu(ref items, StringResource);
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.PivotTableOptions) });
            GenerateSharedMenu2(ref items, StringResource);
            AttachEvents(m);
            return m;
        }

        /// <summary>
        /// Builds the field and item menu. Most groups are preceded by a separator named for their
        /// first item, so SetVisible can hide the separator together with that item when it is not
        /// applicable to the clicked cell.
        /// </summary>
        private static PivotTableContextMenu CreatePivotItemContextMenu()
        {
            PivotTableContextMenu m = new PivotTableContextMenu();
            var resource = StringResource;
            m.Name = "MainMenuPivotField";
            var items = m.Items;
            // true here adds the FormatNumber item to the shared top section.
            GenerateSharedMenu(ref items, StringResource, true);
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.Sort) });
            items.Add(GenerateSortMenu(resource));
            items.Add(GenerateFilterMenu(resource));
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.Subtotal) });
            // The header's placeholder is filled with an empty string only as a start;
            // UpdateMenuState writes the field caption into it each time the menu opens.
            items.Add(new MenuItem { Header = new AccessTextControl(string.Format(resource.GetString("Subtotal"), "")), Name = "Subtotal", Tag = MenuNames.Subtotal });
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.ExpandCollapse) });
            items.Add(GenerateExpandCollapseMenu(resource));
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.Group) });
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("Group")), Icon = new System.Windows.Controls.Image { Source = GrapeCity.Wpf.SpreadSheet.Utilities.SR.GetImage(Path.Combine(ICON_BASE_PATH, "Group.ico")) }, Name = "Group", Tag = MenuNames.Group});
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("Ungroup")), Icon = new System.Windows.Controls.Image { Source = GrapeCity.Wpf.SpreadSheet.Utilities.SR.GetImage(Path.Combine(ICON_BASE_PATH, "Ungroup.ico")) }, Name = "Ungroup", Tag = MenuNames.Ungroup });
            // Two named separators sit together before the Move group: Separator_Remove follows
            // the Remove item through SetVisible, while Separator_RemoveValues is set by the
            // RemoveValues case so that at most one line shows.
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.Remove) });
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.RemoveValues) });
            items.Add(GenerateMoveMenu(resource));
            // Like Subtotal, the placeholder is filled with the field caption or name on open.
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(string.Format(resource.GetString("Remove"), "")), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, "Remove.ico")) }, Name = "Remove", Tag = MenuNames.Remove});
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("RemoveValues")), Name = "RemoveValues", Tag = MenuNames.RemoveValues });
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.RemoveGrandTotal) });
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("RemoveGrandTotal")), Name = "RemoveGrandTotal", Tag = MenuNames.RemoveGrandTotal });
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.SummarizeBy) });
            // The Summarize By and Show Values As groups share one separator named for
            // SummarizeBy.
            items.Add(GenerateSummarizeValuesByMenu(resource));
            items.Add(GenerateShowValuesAsMenu(resource));
            items.Add(new System.Windows.Controls.Separator { Name = GetSeparatorName(MenuNames.FieldSettings)});
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("FieldSettings")), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, "FieldSettings.ico")) }, Name = "FieldSettings", Tag = MenuNames.FieldSettings });
            items.Add(new System.Windows.Controls.MenuItem { Header = new AccessTextControl(resource.GetString("ValueFieldSettings")), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, "ValueFieldSettings.ico")) }, Name = "ValueFieldSettings", Tag = MenuNames.ValueFieldSettings });
            // Options and field list entries end both menus.
            GenerateSharedMenu2(ref items, StringResource);
            AttachEvents(m);

            return m;
        }

        /// <summary>
        /// Adds Copy, FormatCells, optionally FormatNumber, Refresh and DeletePivotTable in that
        /// order. An unnamed separator goes before Refresh and another before DeletePivotTable;
        /// having no name, SetVisible never hides them.
        /// </summary>
        private static void GenerateSharedMenu(ref System.Windows.Controls.ItemCollection items, ResourceManager textResource, bool addFormatNumber = false)
        {
            MenuNames[] menuName = new[] { MenuNames.Copy, MenuNames.FormatCells, MenuNames.FormatNumber, MenuNames.Refresh, MenuNames.DeletePivotTable };
            foreach (MenuNames name in menuName)
            {
                if(name == MenuNames.Refresh || name == MenuNames.DeletePivotTable)
                {
                    items.Add(new Separator());
                }

                // When addFormatNumber is false the FormatNumber pass adds nothing and the loop
                // moves on to Refresh.
                if(name == MenuNames.FormatNumber)
                {
                    
                    if (addFormatNumber)
                    {                       
                        string key = name.ToString();
                        // FormatNumber is added without an icon, unlike the other shared items
                        // except DeletePivotTable.
                        items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key, Tag = name});
                        continue;
                    }                    
                }
                else
                {
                    string key = name.ToString();
                    // DeletePivotTable gets no icon; every other item here loads ICON_BASE_PATH
                    // combined with its key plus ".ico", e.g. Refresh loads Refresh.ico from that
                    // folder.
                    items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Icon = name == MenuNames.DeletePivotTable ? null : new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH , key + ".ico")) }, Name = key, Tag = name });
                }
            }
        }

        /// <summary>
        /// Adds PivotTableOptions without an icon, then both ShowFieldList and HideFieldList;
        /// UpdateMenuState later shows only the one that matches whether the field list window is
        /// visible.
        /// </summary>
        private static void GenerateSharedMenu2(ref System.Windows.Controls.ItemCollection items, ResourceManager textResource)
        {
            
            MenuNames[] menuName = new[] { MenuNames.PivotTableOptions, MenuNames.ShowFieldList, MenuNames.HideFieldList };
            
            foreach (MenuNames name in menuName)
            {
                if (name == MenuNames.PivotTableOptions)
                {
                    string key = name.ToString();
                    items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key, Tag = name });
                }
                else
                {
                    string key = name.ToString();
                    items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, key + ".ico")) }, Name = key, Tag = name });
                }
            }
        }

        /// <summary>
        /// Builds the Sort submenu: ascending, descending, a separator, then More Sort Options. The
        /// headers set here are replaced on open by UpdateStateSortMenu with text chosen by the
        /// field's data type.
        /// </summary>
        private static MenuItem GenerateSortMenu(ResourceManager textResource)
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("Sort")), Name = "Sort", Tag = MenuNames.Sort};
            var items = group.Items;
            MenuNames[] menuName = new[] { MenuNames.SortASC, MenuNames.SortDES, MenuNames.MoreSortOptions };
            foreach (MenuNames name in menuName)
            {
                if(name == MenuNames.MoreSortOptions)
                {
                    items.Add(new Separator());
                }

                string key = name.ToString();
                // MoreSortOptions still gets an Image, but its Source is null, so it shows no
                // picture.
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Icon = new System.Windows.Controls.Image { Source = name == MenuNames.MoreSortOptions ? null : SR.GetImage(Path.Combine(ICON_BASE_PATH, key + ".ico")) }, Name = key, Tag = name });
            }

            return group;
        }

        /// <summary>
        /// Builds the Filter submenu in this order: Clear Filter, separator, Keep Only Selected,
        /// Hide Selected, separator, Top 10, Label Filters, Value Filters. The Clear Filter header
        /// placeholder is filled with the field caption on open.
        /// </summary>
        private static MenuItem GenerateFilterMenu(ResourceManager textResource)
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("Filter")), Name = "Filter", Tag = MenuNames.Filter };
            var items = group.Items;
            items.Add(new MenuItem { Header = new AccessTextControl(string.Format(textResource.GetString("ClearFilter"), "")), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, "ClearFilter.ico")) }, Name = "ClearFilter", Tag = MenuNames.ClearFilter });
            MenuNames[] menuName = new[] { MenuNames.KeepOnlySelectedItems, MenuNames.HideSelectedItems, MenuNames.Top10, MenuNames.LabelFilters, MenuNames.ValueFilters };
            foreach (MenuNames name in menuName)
            {
                // Separators are inserted before KeepOnlySelectedItems and before Top10, giving
                // three groups.
                if (name == MenuNames.KeepOnlySelectedItems || name == MenuNames.Top10)
                {
                    items.Add(new Separator());
                }

                string key = name.ToString();
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key, Tag = name });
            }

            return group;
        }

        /// <summary>
        /// Builds the Expand/Collapse submenu with exactly five fixed children: four items with
        /// icons and a trailing separator. UpdateMenuState relies on this count, keeping indices 0
        /// to 4 and rebuilding everything after them on each open.
        /// </summary>
        private static MenuItem GenerateExpandCollapseMenu(ResourceManager textResource)
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("ExpandCollapse")), Name = "ExpandCollapse", Tag = MenuNames.ExpandCollapse };
            var items = group.Items;
            MenuNames[] menuName = new[] { MenuNames.Expand, MenuNames.Collapse, MenuNames.ExpandEntireField, MenuNames.CollapseEntireField };
            foreach (MenuNames name in menuName)
            {
                string key = name.ToString();
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Icon = new System.Windows.Controls.Image { Source = SR.GetImage(Path.Combine(ICON_BASE_PATH, key + ".ico")) }, Name = key, Tag = name });
                // The separator after the last fixed item divides the fixed entries from the
                // per-field Expand To and Collapse To entries added at open time.
                if(name==MenuNames.CollapseEntireField)
                {
                    items.Add(new Separator());
                }
            }

            return group;
        }

        /// <summary>
        /// Builds the Move submenu with every possible move entry. All headers start empty and the
        /// group itself has no Tag; UpdateStateMoveMenu decides on open which entries show and
        /// writes their text.
        /// </summary>
        private static MenuItem GenerateMoveMenu(ResourceManager textResource)
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("Move")), Name = "Move"};
            var items = group.Items;
            MenuNames[] menuName = new[] { MenuNames.MoveValueToBeginning, MenuNames.MoveValueUp, MenuNames.MoveValueDown, MenuNames.MoveValueEnd,
                MenuNames.MoveFieldToBeginning, MenuNames.MoveFieldUp, MenuNames.MoveFieldDown, MenuNames.MoveFieldLeft, MenuNames.MoveFieldRight,
                MenuNames.MoveFieldEnd, MenuNames.MoveFiledToColumns, MenuNames.MoveFiledToRows};
            foreach (MenuNames name in menuName)
            {
                MenuNames menuItemName = name;
                switch (menuItemName)
                {
                    // A single separator splits the in-place moves from the moves to another area;
                    // UpdateStateMoveMenu hides it for page fields.
                    case MenuNames.MoveFiledToColumns:
                        items.Add(new Separator());
                        break;
                }

                
                // Each child's Tag is its MenuNames value; UpdateStateMoveMenu casts Tag back to
                // MenuNames, so every MenuItem in this submenu needs one.
                items.Add(new MenuItem { Header = new AccessTextControl(""), Name = menuItemName.ToString(), Tag = menuItemName });
            }

            return group;
        }

        /// <summary>
        /// Sets visibility, enabled state and header of each Move child for the clicked field.
        /// Field moves are limited by the field's position among the fields of its own area, item
        /// moves by PivotTableHelper.IsMoveable, and headers come from the resource key named by
        /// the Tag, formatted with the field source name or item caption.
        /// </summary>
        private static void UpdateStateMoveMenu(ItemCollection items, ResourceManager textResource,
            PivotCellType pivotCellType, IPivotField pivotField, IPivotItem pivotItem,bool isOneCell)
        {
            PivotFieldOrientation orientation = pivotField.Orientation;
            IPivotTable pivotTable = pivotField.PivotTable;
            int count;
            // count is the number of fields in the field's area; Data, None and any other
            // orientation fall back to the row field count. It sets the last valid position, count
            // - 1.
            switch (orientation)
            {
                case PivotFieldOrientation.Column:
                    count = pivotTable.ColumnFields.Count;
                    break;
                case PivotFieldOrientation.Page:
                    count = pivotTable.PageFields.Count;
                    break;
                default:
                    count = pivotTable.RowFields.Count;
                    break;
            }

            bool isPageField = orientation == PivotFieldOrientation.Page;
            bool isColumnField = orientation == PivotFieldOrientation.Column;
            bool isRowField = orientation == PivotFieldOrientation.Row;
            var index = pivotField.Position;
            var dataField = pivotTable.DataPivotField;
            // True when this field sits at the same orientation and position as the data pivot
            // field, that is, the clicked header is the values field itself; it then gets
            // value-specific resource keys.
            var dataFieldMove = pivotField != null && dataField != null && dataField.Orientation == pivotField.Orientation && pivotField.Position == dataField.Position;
            // Item-level moves are offered only for an item header outside the page area that is
            // not the values field.
            bool isItemHeader = pivotItem != null && !isPageField && !dataFieldMove;
            // Page fields laid out OverThenDown use Left and Right moves instead of Up and Down.
            bool isPageOrderV = isPageField && pivotTable.PageFieldOrder == Order.OverThenDown;

            // 判断动态值移动能力
            bool isValueMovable = false;
            bool isValueMoveToBack = false;
            // Item mobility is computed only for a single selected cell that is not a subtotal;
            // otherwise both flags stay false and the item move entries are disabled.
            if(isItemHeader&&(pivotCellType!=PivotCellType.Subtotal&& pivotCellType != PivotCellType.CustomSubtotal)&&isOneCell)
            {
                PivotTableHelper.IsMoveable(pivotItem, out isValueMovable, out isValueMoveToBack);
            }

            foreach (var item in items)
            {
                var menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    
                    // Starts as the Tag's enum name, which is also the resource key; some cases
                    // below swap in another key.
                    var name = ((MenuNames)(menuItem.Tag)).ToString();
                    var fieldName = pivotField.SourceName;
                    bool visible = true;
                    switch ((MenuNames)(menuItem.Tag))
                    {
                        // Item moves toward the front are enabled by the first flag from
                        // IsMoveable, and the header uses the item caption instead of the field
                        // name.
                        case MenuNames.MoveValueToBeginning:
                        case MenuNames.MoveValueUp:
                            visible = isItemHeader;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                menuItem.IsEnabled = isValueMovable;
                                fieldName = pivotItem.Caption;
                            }
                            break;
                        // Item moves toward the back use the second flag from IsMoveable.
                        case MenuNames.MoveValueDown:
                        case MenuNames.MoveValueEnd:
                            visible = isItemHeader;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                menuItem.IsEnabled = isValueMoveToBack;
                                fieldName = pivotItem.Caption;
                            }
                            break;
                        // Always shown; disabled when the field is already at position 0.
                        case MenuNames.MoveFieldToBeginning:
                            menuItem.IsEnabled = index != 0;
                            if (dataFieldMove)
                            {
                                name = "MoveValuesToBeginning";
                            }
                            break;
                        // Up is shown only for column fields, or page fields not laid out
                        // OverThenDown, that are not the values field; it borrows the MoveValueUp
                        // resource text.
                        case MenuNames.MoveFieldUp:
                            visible = !isRowField && !dataFieldMove && !isPageOrderV;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                name = MenuNames.MoveValueUp.ToString();
                                menuItem.IsEnabled = index != 0;
                            }
                            break;
                        // Down is the counterpart of Up: disabled at the last position. Example:
                        // position 2 of three column fields gives 2 == 3 - 1, so it is disabled.
                        case MenuNames.MoveFieldDown:
                            visible = !isRowField && !dataFieldMove && !isPageOrderV;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                name = MenuNames.MoveValueDown.ToString();
                                menuItem.IsEnabled = index != count - 1;
                            }
                            break;
                        // Left and Right replace Up and Down for row fields, the values field and
                        // OverThenDown page fields. Example: row field at position 0 of three row
                        // fields gets Left disabled and Right enabled, since 0 != 2.
                        case MenuNames.MoveFieldLeft:
                            visible = isRowField || dataFieldMove || isPageOrderV;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                menuItem.IsEnabled = index != 0;
                                if (dataFieldMove)
                                {
                                    name = "MoveValuesToLeft";
                                }
                            }
                            break;
                        case MenuNames.MoveFieldRight:
                            visible = isRowField || dataFieldMove || isPageOrderV;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible)
                            {
                                if (dataFieldMove)
                                {
                                    name = "MoveValuesToRight";
                                }
                                menuItem.IsEnabled = index != count - 1;
                            }
                            break;
                        // Always shown; disabled at the last position of the area.
                        case MenuNames.MoveFieldEnd:
                            menuItem.IsEnabled = index != count - 1;
                            if (dataFieldMove)
                            {
                                name = "MoveValuesToEnd";
                            }
                            break;
                        // To Rows is offered only for a column field, To Columns only for a row
                        // field; page fields get neither.
                        case MenuNames.MoveFiledToRows:
                            visible = isColumnField;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible && dataFieldMove)
                            {
                                name = "MoveValuesToRows";
                            }
                            break;
                        case MenuNames.MoveFiledToColumns:
                            visible = isRowField;
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            if (visible && dataFieldMove)
                            {
                                name = "MoveValuesColumns";
                            }
                            break;
                    }

                    // Hidden entries keep their old header. For the values field the resource text
                    // is used unformatted; otherwise its placeholder gets the field source name
                    // or, for item moves, the item caption.
                    if (visible)
                    {
                        menuItem.Header = new AccessTextControl(dataFieldMove ? textResource.GetString(name) : string.Format(textResource.GetString(name), fieldName));
                    }
                }
                else
                {
                    Separator sep = item as Separator;
                    if (sep!=null)
                    {
                        // The submenu's one separator is hidden for page fields, since the
                        // area-change moves below it are hidden for them too.
                        sep.Visibility = isPageField ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Builds Summarize Values By. The two arrays are index-aligned: menuName[i] gives the item
        /// name and resource key while consolidationFunctions[i] is stored as its Tag, e.g. index 2
        /// is SummarizeByAverage with Average. A new entry must be added at the same index in both.
        /// </summary>
        private static MenuItem GenerateSummarizeValuesByMenu(ResourceManager textResource)
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("SummarizeBy")), Name = "SummarizeBy" };
            var items = group.Items;
            MenuNames[] menuName = new[] { MenuNames.SummarizeBySum, MenuNames.SummarizeByCount, MenuNames.SummarizeByAverage,
                MenuNames.SummarizeByMax, MenuNames.SummarizeByMin, MenuNames.SummarizeByProduct};
            ConsolidationFunction[] consolidationFunctions = new[]
            {
                ConsolidationFunction.Sum,
                ConsolidationFunction.Count,
                ConsolidationFunction.Average,
                ConsolidationFunction.Max,
                ConsolidationFunction.Min,
                ConsolidationFunction.Product
            };
            for (int i = 0, size = menuName.Length; i < size; i++)
            {
                MenuNames name = menuName[i];
                string key = name.ToString();
                // Checkable so the open-time code can tick the field's current function.
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key, IsCheckable = true, Tag = consolidationFunctions[i] });
            }

            items.Add(new Separator());
            {
                string key = "SummarizeByMoreOptions";
                // More Options has no Tag; the click handler matches it by Name and opens the
                // value field settings dialog.
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key});
            }

            return group;
        }

        /// <summary>
        /// Builds Show Values As with one item per calculation. Each item's Name is the enum
        /// value's name, which the click handler depends on when it parses the name back into a
        /// PivotFieldCalculation for the calculations that need a dialog.
        /// </summary>
        private static MenuItem GenerateShowValuesAsMenu(ResourceManager textResource, string basePath = "PivotTable.")
        {
            FilterContextMenuItem group = new FilterContextMenuItem { Header = new AccessTextControl(textResource.GetString("ShowValuesAs")), Name = "ShowValuesAs" };
            var items = group.Items;
            PivotFieldCalculation[] menuName = new[] { PivotFieldCalculation.NoCalculation, PivotFieldCalculation.PercentOfTotal,
                PivotFieldCalculation.PercentOfColumn,PivotFieldCalculation.PercentOfRow,PivotFieldCalculation.PercentOf, PivotFieldCalculation.PercentOfParentRow,
                PivotFieldCalculation.PercentOfParentColumn,PivotFieldCalculation.PercentOfParent,PivotFieldCalculation.DifferenceFrom,PivotFieldCalculation.PercentDifferenceFrom,
                PivotFieldCalculation.RunningTotal,PivotFieldCalculation.PercentRunningTotal,PivotFieldCalculation.RankAscending,
                PivotFieldCalculation.RankDescending, PivotFieldCalculation.Index};
            foreach (PivotFieldCalculation name in menuName)
            {
                string key = name.ToString();
                // Tag holds the calculation so UpdateStateShowValueAsMenu can tick the one the
                // field currently uses.
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key, Tag = name});
            }

            items.Add(new Separator());
            {
                string key = "ShowValueAsMoreOptions";
                // Like the summarize group, the More Options entry has no Tag and is matched by
                // Name.
                items.Add(new MenuItem { Header = new AccessTextControl(textResource.GetString(key)), Name = key });
            }

            return group;
        }


        /// <summary>
        /// Example: MenuNames.Sort gives "Separator_Sort", the name set on the separator before the
        /// Sort item.
        /// </summary>
        private static string GetSeparatorName(MenuNames menuName)
        {
            return SEPARATOR_PREFIX + menuName.ToString();
        }

        /// <summary>
        /// Finds the owning menu from a clicked item: a top-level item's Parent is the menu; a
        /// submenu child's Parent is its group, whose Parent is the menu. Items here are nested at
        /// most one level deep.
        /// </summary>
        private static PivotTableContextMenu GetContextMenu(MenuItem item)
        {
            var parent = item.Parent;
            PivotTableContextMenu contextMenu = parent as PivotTableContextMenu;
            if(contextMenu!=null)
            {
                return contextMenu;
            }

            return ((System.Windows.Controls.MenuItem)item.Parent).Parent as PivotTableContextMenu;
        }

        /// <summary>
        /// Hooks the shared click handler to top-level items without children and to the direct
        /// children of submenu items; group headers themselves get no handler. Removing before
        /// adding keeps exactly one subscription per item even if this runs twice.
        /// </summary>
        private static void AttachEvents(PivotTableContextMenu contextMenu)
        {
            var items = contextMenu.Items;
            foreach(var item in items)
            {
                MenuItem menu = item as MenuItem;
                if(menu!=null)
                {
                    if(menu.HasItems)
                    {
                        var childItems = menu.Items;
                        foreach(var childItem in childItems)
                        {
                            MenuItem childMenu = childItem as MenuItem;
                            if(childMenu!=null)
                            {
                                childMenu.Click -= PivotFiledMenuItem_Click;
                                childMenu.Click += PivotFiledMenuItem_Click;
                            }
                        }
                    }
                    else
                    {
                        menu.Click -= PivotFiledMenuItem_Click;
                        menu.Click += PivotFiledMenuItem_Click;
                    }
                }
            }
        }

        /// <summary>
        /// The state refresh runs before the base class raises Opened, so listeners see the updated
        /// items.
        /// </summary>
        protected override void OnOpened(RoutedEventArgs e)
        {
            UpdateMenuState(e);
            base.OnOpened(e);
        }

        /// <summary>
        /// Recomputes every top-level item for the active cell. visible and enabled are shared
        /// across loop passes, so a case that does not assign them reuses the previous item's
        /// values; the RemoveValues case reads the previous value on purpose. enabled is applied
        /// only to visible items at the end of each pass.
        /// </summary>
        private void UpdateMenuState(RoutedEventArgs e)
        {
            // The event source is the menu itself; its PlacementTarget is the spread set by
            // GeneratePivotTableContextMenu.
            var source = e.Source as PivotTableContextMenu;
            BelnoRex spread = source.PlacementTarget as BelnoRex;
            var worksheet = ((Workbook)spread.Workbook).ActiveSheet;
            var activeCell = spread.Workbook.ActiveSheet.ActiveCell;
            var pivotTable = activeCell.PivotTable;
            // When the active cell is outside any pivot table, the menu is left as it was last
            // configured.
            if (spread == null || pivotTable == null) { return; }
            var unprotectSheet = worksheet.ProtectionMode == ProtectionMode.None;
            // unprotectSheet needs no protection at all, while unprotectItem also allows a
            // protected sheet whose Locks value has the 8192 bit clear.
            var unprotectItem = worksheet.ProtectionMode == ProtectionMode.None || ((int)worksheet.Locks & 8192) == 0;
            var resource = StringResource;
            var pivotField = activeCell.PivotField;
            var pivotItem = activeCell.PivotItem;
            var pivotCell = activeCell.PivotCell;
            var items = source.Items;
            var pivotCellType = pivotCell.PivotCellType;
            var fieldOrientation = pivotField != null ? pivotField.Orientation : PivotFieldOrientation.None;
            bool isValueCell = pivotCellType == PivotCellType.Value;
            bool isValueField = pivotCellType == PivotCellType.DataPivotField;
            var dataField = pivotTable.DataPivotField;
            // True when the clicked field is the values field; it decides between field-level and
            // values-level wording and visibility below.
            var dataFieldMove = pivotField != null && dataField != null && dataField.Orientation == fieldOrientation && pivotField.Position == dataField.Position;
            var isGrandHeader = pivotCellType == PivotCellType.GrandTotal;
            var isSubtotalCell = pivotCellType == PivotCellType.Subtotal || pivotCellType == PivotCellType.CustomSubtotal;

            bool visible = false;
            bool enabled = true;

            // 动态排序判断基础条件
            bool enableSort = false;
            var view = worksheet.View;
            int selectionCount = view.SelectionCount;
            if (selectionCount == 0)
            {
                enableSort = true;
            }
            else if (selectionCount == 1)
            {
                enableSort = view.GetSelection(0).IsOneCell();
            }
            else
            {
                enableSort = false;
            }

            foreach (var item in items)
            {
                var menuItem = item as MenuItem;
                if(menuItem!=null)
                {
                    string name = menuItem.Name;
                    Visibility visibility;
                    switch(name)
                    {
                        // Because && binds tighter than ||, Move shows for the values field, any
                        // page field, or a non-data field clicked on an item, field header,
                        // subtotal or data field cell.
                        case "Move":
                            // 菜单显示条件
                            visible = isValueField || fieldOrientation == PivotFieldOrientation.Page || fieldOrientation != PivotFieldOrientation.Data && 
                                (pivotCellType == PivotCellType.PivotItem || pivotCellType == PivotCellType.PivotField || isSubtotalCell || pivotCellType == PivotCellType.DataField);

                            SetVisible(menuItem, MenuNames.Move, visible? Visibility.Visible:Visibility.Collapsed);
                            if (!visible) { break; }
                            menuItem.Header = new AccessTextControl(resource.GetString(isValueField ? "MoveValuesTo" : "Move"));
                            // A page field can only be moved when there is more than one page
                            // field.
                            enabled = unprotectItem && (fieldOrientation != PivotFieldOrientation.Page || pivotTable.PageFields.Count > 1);
                            // enableSort is passed as the one-cell flag, so item moves also need a
                            // single cell.
                            UpdateStateMoveMenu(menuItem.Items, resource, pivotCellType, pivotField, pivotItem, enableSort);
                            break;
                        case "Filter":
                            // Filter shows only for row and column fields clicked on an item,
                            // field header, subtotal or data field cell.
                            switch (pivotCellType)
                            {
                                case PivotCellType.PivotItem:
                                case PivotCellType.Subtotal:
                                case PivotCellType.DataField:
                                case PivotCellType.PivotField:
                                case PivotCellType.CustomSubtotal:
                                    visible = fieldOrientation == PivotFieldOrientation.Row || fieldOrientation == PivotFieldOrientation.Column;
                                    break;
                                default:
                                    visible = false;
                                    break;
                            }
                            SetVisible(menuItem, MenuNames.Filter, visible? Visibility.Visible:Visibility.Collapsed);
                            if (!visible) { break; }
                            UpdateStateFilterMenu(menuItem.Items, pivotField, pivotCellType);
                            enabled = unprotectItem;
                            break;
                        case "FormatNumber":
                            // Format Number shows on value cells and on data fields.
                            menuItem.Visibility = isValueCell || pivotField != null && pivotField.Orientation == PivotFieldOrientation.Data ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "ExpandCollapse":
                            // Hidden for the values field, grand totals, and fields outside rows
                            // and columns.
                            SetVisible(menuItem, MenuNames.ExpandCollapse,!dataFieldMove&&!isGrandHeader && pivotField != null &&(pivotField.Orientation== PivotFieldOrientation.Row|| pivotField.Orientation == PivotFieldOrientation.Column) 
                                ? Visibility.Visible : Visibility.Collapsed);
                            if(!menuItem.IsVisible) { break; }
                            // Disabled on subtotal cells; the submenu is then left unchanged,
                            // including any old Expand To entries.
                            enabled = unprotectItem && !isSubtotalCell;
                            if (!enabled) { break; }
                            var subItems = menuItem.Items;
                            int count = subItems.Count;
                            // Removes entries from the end down to index 5, keeping the four fixed
                            // items and their separator, and unhooks each removed item's click
                            // handler before dropping it.
                            for (int i = count - 1; i >= 5; i--)
                            {
                                var oldItem = (MenuItem)subItems[i];
                                oldItem.Click -= PivotFiledMenuItem_Click;
                                subItems.RemoveAt(i);
                            }
                            if (pivotField == null)
                            {
                                break;
                            }

                            // Lists every field in the clicked field's area. Fields positioned
                            // after the current one get Expand To, the rest, including the field
                            // itself, get Collapse To. Example: row fields at positions 0, 1 and 2
                            // with the current at 1 gives Collapse To for 0 and 1 and Expand To
                            // for 2.
                            var pivotFields = pivotField.Orientation == PivotFieldOrientation.Row ? pivotTable.RowFields : pivotTable.ColumnFields;
                            count = pivotFields.Count;
                            for (int i = 0; i < count; i++)
                            {
                                IPivotField fieldItem = pivotFields[i];
                                MenuNames menuName = fieldItem.Position > pivotField.Position ?
                                    MenuNames.ExpandTo : MenuNames.CollapseTo;
                                string key = menuName.ToString();
                                // Tag holds the target field name that the click handler passes to
                                // DrillToPivotField. The entries are disabled when the area has
                                // one field or the sheet is protected in any way.
                                var menu = new MenuItem { Header = string.Format(resource.GetString(key), fieldItem.Name), Name = key, Tag = fieldItem.Name,
                                    IsEnabled = count != 1 && worksheet.ProtectionMode == ProtectionMode.None,
                                };
                                // These items are created after AttachEvents ran, so each needs
                                // its own handler here.
                                menu.Click += PivotFiledMenuItem_Click;
                                subItems.Add(menu);

                            }
                            break;
                        case "SummarizeBy":
                            // Summarize By is for data fields only.
                            visibility = pivotField != null && pivotField.Orientation == PivotFieldOrientation.Data
                                ? Visibility.Visible : Visibility.Collapsed;
                            SetVisible(menuItem, MenuNames.SummarizeBy, visibility);
                            if (visibility != Visibility.Visible) break;
                            // Calculated fields cannot change their summary function, so the group
                            // is disabled for them.
                            enabled = unprotectSheet && !pivotTable.PivotFields[pivotField.Index].IsCalculated;
                            if (!enabled) { break; }
                            ConsolidationFunction function = pivotField.Function;
                            // Automatic is ticked as Sum, since no item is tagged Automatic.
                            if (function == ConsolidationFunction.Automatic)
                            {
                                function = ConsolidationFunction.Sum;
                            }

                            foreach (var child in menuItem.Items)
                            {
                                var subMenu = child as MenuItem;
                                if (subMenu != null)
                                {
                                    object tag = subMenu.Tag;
                                    if (tag is ConsolidationFunction)
                                    {
                                        ConsolidationFunction tagFunc = (ConsolidationFunction)tag;
                                        // Items whose Tag is not a ConsolidationFunction, such as
                                        // More Options, are skipped.
                                        subMenu.IsChecked = tagFunc == function;
                                    }
                                }
                            }

                            break;
                        case "ShowValuesAs":
                            // Show Values As is hidden on grand total cells even for data fields.
                            visibility = pivotField != null && pivotField.Orientation == PivotFieldOrientation.Data
                                    && pivotCellType != PivotCellType.GrandTotal ? Visibility.Visible : Visibility.Collapsed;
                            SetVisible(menuItem, MenuNames.ShowValuesAs, visibility);
                            if (visibility != Visibility.Visible) { break; }
                            enabled = unprotectSheet;
                            UpdateStateShowValueAsMenu(menuItem.Items, pivotField);
                            break;
                        case "Subtotal":
                            // Subtotal shows for non-values row and column fields outside grand
                            // totals; the header gets the caption, or the name when the caption is
                            // null.
                            SetVisible(menuItem, MenuNames.Subtotal, !dataFieldMove && pivotField != null && !isGrandHeader && (pivotField.Orientation == PivotFieldOrientation.Row 
                                || pivotField.Orientation == PivotFieldOrientation.Column) ? Visibility.Visible : Visibility.Collapsed);
                            if (menuItem.Visibility != Visibility.Visible) { break; }
                            menuItem.Header = new AccessTextControl(string.Format(resource.GetString(menuItem.Name), pivotField.Caption ?? pivotField.Name));
                            // Checkable only while the field has no subtotals, and checked while
                            // it has some. WPF does not toggle a non-checkable item on click, so
                            // the click handler alone decides the new state.
                            menuItem.IsCheckable = pivotField.Subtotals == ConsolidationFunction.None;
                            menuItem.IsChecked = pivotField.Subtotals != ConsolidationFunction.None;
                            break;
                        case "Group":
                            // Group and Ungroup both follow the same CanGroup test on the clicked
                            // cell.
                            visible = FarPoint.Win.Spread.PivotTableHelper.CanGroup(pivotCell);
                            enabled = unprotectSheet;
                            SetVisible(menuItem, MenuNames.Group, visible ? Visibility.Visible : Visibility.Collapsed);
                            break;
                        case "Ungroup":
                            visible = FarPoint.Win.Spread.PivotTableHelper.CanGroup(pivotCell);
                            enabled = unprotectSheet;
                            SetVisible(menuItem, MenuNames.Ungroup, visible ? Visibility.Visible : Visibility.Collapsed);
                            break;
                        case "Remove":
                            // Remove hides for the values field header, grand totals, cells
                            // without a field, and value cells whose field is the values field.
                            visible = !isValueField && pivotField != null && !isGrandHeader && !(isValueCell && dataFieldMove);
                            SetVisible(menuItem, MenuNames.Remove, visible ? Visibility.Visible : Visibility.Collapsed);
                            if(visible)
                            {
                                menuItem.Header = new AccessTextControl(string.Format(resource.GetString(menuItem.Name), (pivotField.Caption ?? pivotField.Name)));
                            }
                            enabled = unprotectSheet;
                            break;
                        case "RemoveValues":
                            // Holds the previous pass's visible value. In the item menu the Remove
                            // item comes just before this one, so this is Remove's visibility.
                            var visb= visible;
                            visible = isValueField || (pivotCellType == PivotCellType.DataField && pivotTable.ColumnFields.Count == 1
                            && dataField!=null && dataField.Orientation == PivotFieldOrientation.Column);
                            menuItem.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                            enabled = unprotectSheet;
                            // 更新相应的分割线显示
                            var sep = (Separator)source.Items.Cast<Control>().FirstOrDefault(control => control?.Name == GetSeparatorName(MenuNames.RemoveValues));
                            sep.Visibility = visible&&!visb ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "RemoveGrandTotal":
                            // Remove Grand Total appears only on grand total cells.
                            SetVisible(menuItem, MenuNames.RemoveGrandTotal, pivotCellType == PivotCellType.GrandTotal ?
                                Visibility.Visible : Visibility.Collapsed);
                            visible = menuItem.Visibility == Visibility.Visible;
                            enabled = unprotectSheet;
                            break;
                        case "FieldSettings":
                            // Field Settings covers non-data fields, Value Field Settings covers
                            // data fields and the values field; a cell shows at most one of them.
                            menuItem.Visibility = !dataFieldMove &&!isGrandHeader && pivotField != null && fieldOrientation != PivotFieldOrientation.Data ? 
                                Visibility.Visible : Visibility.Collapsed;
                            enabled = unprotectItem;
                            break;
                        case "ValueFieldSettings":
                            menuItem.Visibility = dataFieldMove || (pivotField != null && pivotField.Orientation == PivotFieldOrientation.Data) ?
                                Visibility.Visible : Visibility.Collapsed;
                            enabled = unprotectItem;
                            break;
                        case "ShowFieldList":
                            // Show Field List appears when no field list window exists or it is
                            // not visible; Hide Field List is its exact opposite.
                            var fieldWindow = GetWindow(FIELD_LIST_FORM_NAME);
                            menuItem.Visibility = (fieldWindow == null || fieldWindow.Visibility != Visibility.Visible) ?
                                Visibility.Visible : Visibility.Collapsed;
                            enabled = unprotectItem;
                            break;
                        case "HideFieldList":
                            fieldWindow = GetWindow(FIELD_LIST_FORM_NAME);
                            menuItem.Visibility = (fieldWindow != null && fieldWindow.Visibility == Visibility.Visible) ?
                                Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "Sort":
                            // Sort shows for row, column and data fields, never on grand totals.
                            if(fieldOrientation == PivotFieldOrientation.Row || fieldOrientation == PivotFieldOrientation.Column || fieldOrientation == PivotFieldOrientation.Data)
                            {
                                visible = true;
                            }
                            else
                            {
                                visible = false;
                            }

                            visible = visible && pivotCellType!=PivotCellType.GrandTotal;
                            SetVisible(menuItem, MenuNames.Sort, visible ? Visibility.Visible : Visibility.Collapsed);
                            if(!visible) { break; }
                            // Sorting from a value cell that lies in a subtotal row is disabled.
                            if (pivotCellType == PivotCellType.Value && PivotTableHelper.BelongToSubtotal(pivotTable, activeCell.Row))
                            {
                                enabled = false;
                            }
                            else
                            {
                                // On a data field cell, Sort is disabled when the table has only
                                // one data field.
                                enabled = unprotectItem && !(pivotCellType == PivotCellType.DataField && pivotTable.DataFields.Count == 1) ;
                            }

                            if (!enabled) { break; }
                            UpdateStateSortMenu(menuItem.Items, pivotField, pivotCellType, enableSort);
                            break;
                        case "Copy":
                            enabled = true;
                            break;
                        case "PivotTableOptions":
                            enabled = unprotectItem;
                            menuItem.Visibility = unprotectItem ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "FormatCells":
                            // unlock needs a sheet that is not of type Host and has at least one
                            // row and one column. Beyond that, a sheet with protection and locked
                            // cells needs the 4 bit of Locks clear.
                            var unprotectCell = !unprotectSheet && worksheet.ContainsLockedCell();
                            var unlock = worksheet != null && worksheet.Type != WorksheetType.Host && worksheet.RowCount > 0 && worksheet.ColumnCount > 0;
                            enabled = unlock && (!unprotectCell || worksheet.ProtectionMode == ProtectionMode.None || ((int)worksheet.Locks & 4) == 0);
                            break;
                        // Refresh, DeletePivotTable, FormatNumber and the rest not listed need an
                        // unprotected sheet.
                        default:
                            enabled = unprotectSheet;
                            break;
                    }

                    // Hidden items keep whatever IsEnabled they had before.
                    if (menuItem.Visibility == Visibility.Visible)
                    { menuItem.IsEnabled = enabled; }
                }
            }

            // Raised with a null property name, which INotifyPropertyChanged listeners treat as
            // all properties changed.
            NotifyChange();
        }

        /// <summary>
        /// Points an existing field list window at the given pivot table and makes it visible if
        /// collapsed. Nothing happens when no window with that name exists, since only the click
        /// handler creates one.
        /// </summary>
        internal static void ShowFieldListWindow(IPivotTable pivotTable)
        {
            var dlgFiledList = GetWindow(PivotTableContextMenu.FIELD_LIST_FORM_NAME);
            if(dlgFiledList!=null)
            {
                DesignerDialog designDialog = dlgFiledList as DesignerDialog;
                if (designDialog!=null)
                {
                    PivotTableFields fields=designDialog.DialogControl as PivotTableFields;
                    if (fields != null)
                    {
                        fields.SetPivotTable(pivotTable);
                    }
                }

                if (dlgFiledList.Visibility == Visibility.Collapsed)
                {
                    dlgFiledList.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Collapses the field list window rather than closing it, so ShowFieldListWindow can bring
        /// it back; the menu's Hide Field List closes it instead.
        /// </summary>
        internal static void HideFieldListWindow()
        {
            var dlgFiledList = GetWindow(PivotTableContextMenu.FIELD_LIST_FORM_NAME);
            if (dlgFiledList!=null && dlgFiledList.Visibility == Visibility.Visible)
            {
                dlgFiledList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes the Filter submenu for the clicked field. Entries are matched by their
        /// MenuNames Tag; separators are skipped.
        /// </summary>
        private static void UpdateStateFilterMenu(ItemCollection items,IPivotField pivotField, PivotCellType pivotCellType)
        {
            PivotFieldDataType pivotFieldDataType = GetDataType(pivotField);
            foreach (var item in items)
            {
                var menuItem = item as MenuItem;

                if(menuItem!=null)
                {
                    var name = ((MenuNames)menuItem.Tag);
                    switch (name)
                    {
                        case MenuNames.ClearFilter:
                            IPivotFilter labelFilter, valueFilter;
                            // Clear Filter is enabled when the field has a label filter, a value
                            // filter or any hidden items, and its header names the field caption.
                            FarPoint.Win.Spread.PivotTableHelper.GetFilters(pivotField, out labelFilter, out valueFilter);
                            menuItem.IsEnabled = labelFilter != null || valueFilter != null || pivotField.HiddenItems.Count > 0;
                            menuItem.Header = new AccessTextControl(string.Format(StringResource.GetString("ClearFilter"), pivotField.Caption));
                            break;
                        case MenuNames.KeepOnlySelectedItems:
                        case MenuNames.HideSelectedItems:
                            // Keep Only and Hide Selected are disabled on subtotal, custom
                            // subtotal and field header cells, and enabled on every other cell
                            // type.
                            bool isMulCellsSe = pivotCellType == PivotCellType.Subtotal || pivotCellType == PivotCellType.PivotField
                                || pivotCellType == PivotCellType.CustomSubtotal
                                ? false : true;

                            menuItem.IsEnabled = isMulCellsSe;
                            break;
                        case MenuNames.LabelFilters:
                            bool dateFields = pivotFieldDataType == PivotFieldDataType.Date;
                            // Date fields show the DateFilters text; the entry's Name and Tag stay
                            // LabelFilters, so the click handler is the same.
                            menuItem.Header = new AccessTextControl(string.Format(StringResource.GetString(dateFields ? "DateFilters" : "LabelFilters")));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Ticks the field's current calculation and disables the calculations that work against
        /// other fields or items when the table has no real row or column fields.
        /// </summary>
        private static void UpdateStateShowValueAsMenu( ItemCollection items, IPivotField pivotField)
        {
            // 添加非表格元素处理逻辑
            var pivotTable = pivotField.PivotTable;
            var rowFieldsCount = pivotTable.RowFields.Count;
            var columnFieldsCount = pivotTable.ColumnFields.Count;
            var dataField = pivotTable.DataPivotField;
            // isNontTable is true when there are no row and no column fields, or the only field in
            // rows or columns is the values field itself. Example: one row field that is the data
            // pivot field on rows and no column fields gives true.
            var isNontTable = !((rowFieldsCount != 0 || columnFieldsCount != 0) &&
                !(rowFieldsCount == 1 && columnFieldsCount == 0 && dataField != null && dataField.Orientation == PivotFieldOrientation.Row) && 
                !(rowFieldsCount == 0 && columnFieldsCount == 1 && dataField != null && dataField.Orientation == PivotFieldOrientation.Column));

            foreach (var item in items)
            {
                var menuItem = item as MenuItem;

                if (menuItem != null)
                {
                    var tag = menuItem.Tag;
                    if (tag is PivotFieldCalculation)
                    {
                        PivotFieldCalculation tagFun = (PivotFieldCalculation)tag;

                        menuItem.IsChecked = pivotField.Calculation == tagFun;
                    }

                    switch (menuItem.Name)
                    {
                        case "PercentOf":
                        case "PercentOfParent":
                        case "DifferenceFrom":
                        case "RankDescending":
                        case "PercentDifferenceFrom":
                        case "RunningTotal":
                        case "PercentRunningTotal":
                        case "RankAscending":
                            // These calculations open a settings dialog on click that needs base
                            // fields, so they are disabled for such tables; all others stay
                            // enabled.
                            menuItem.IsEnabled = !isNontTable;
                            break;
                        default:
                            menuItem.IsEnabled = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to PivotTableHelper to classify the field as number, date or other; used for
        /// sort and filter wording.
        /// </summary>
        private static PivotFieldDataType GetDataType(IPivotField pivotField)
        {
            return PivotTableHelper.GetDataType(pivotField);
        }

        /// <summary>
        /// Sets the Sort submenu's headers and enabled state. Text comes from the FilterContextMenu
        /// resources rather than this menu's own resources.
        /// </summary>
        private static void UpdateStateSortMenu(ItemCollection items, IPivotField pivotField, PivotCellType pivotCellType,bool isOneCell)
        {
            PivotFieldDataType pivotFieldDataType = GetDataType(pivotField);
            var resource = ResourceManagers.FilterContextMenu;
            foreach (var item in items)
            {
                var menuItem = item as MenuItem;

                if (menuItem != null)
                {
                    var name = ((MenuNames)menuItem.Tag);
                    switch(name)
                    {
                        case MenuNames.SortASC:
                        case MenuNames.SortDES:
                            menuItem.IsEnabled = isOneCell;
                            // Values, data fields and the values field header always read as
                            // numbers. Otherwise the field data type picks the key: e.g. ascending
                            // on a row field of dates gives "ContextMenu.SortAscendingDate", and a
                            // type other than number or date gives the Text key.
                            bool valueText = pivotField.Orientation == PivotFieldOrientation.Data || pivotCellType == PivotCellType.Value || pivotCellType== PivotCellType.DataPivotField;
                            var key = name == MenuNames.SortASC ? valueText ? "ContextMenu.SortAscendingNumber" :
                                pivotFieldDataType == PivotFieldDataType.Number ? "ContextMenu.SortAscendingNumber" : pivotFieldDataType == PivotFieldDataType.Date ? 
                                "ContextMenu.SortAscendingDate" : "ContextMenu.SortAscendingText" :
                                valueText ? "ContextMenu.SortDescendingNumber" : pivotFieldDataType == PivotFieldDataType.Number ? "ContextMenu.SortDescendingNumber" :
                                pivotFieldDataType == PivotFieldDataType.Date ? "ContextMenu.SortDescendingDate" : "ContextMenu.SortDescendingText";
                            menuItem.Header = new AccessTextControl(resource.GetString(key));
                            break;
                        case MenuNames.MoreSortOptions:
                            // More Sort Options needs a single cell and is disabled on a data
                            // field cell whose field has Data orientation.
                            menuItem.IsEnabled = isOneCell && (pivotCellType != PivotCellType.DataField || 
                                 (pivotField != null && !(pivotField.Orientation==PivotFieldOrientation.Data)));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets an item's visibility and, when the item sits directly on a PivotTableContextMenu,
        /// gives the same visibility to the separator named after menuName. Submenu items have no
        /// named separators, so only the item changes for them.
        /// </summary>
        private static void SetVisible(MenuItem item, MenuNames menuName, Visibility visibility = Visibility.Visible)
        {
            item.Visibility = visibility;
            PivotTableContextMenu ptContextMenu = item.Parent as PivotTableContextMenu;
            // 如果是一级菜单
            if (ptContextMenu != null)
            {
                var separatorName = GetSeparatorName(menuName);
                var controlItems = ptContextMenu.Items.Cast<Control>();
                // The null-conditional keeps items with no Control value from breaking the name
                // match; FirstOrDefault gives null when the menu has no such separator.
                var separator = controlItems.FirstOrDefault(
                    b => b?.Name == separatorName
                )as Separator;
                if(separator!=null)
                {
                    separator.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Raised at the end of each open so bindings on this menu re-read their values.
        /// </summary>
        internal void NotifyChange()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Warns and returns true when the active sheet has any protection; callers then stop
        /// before creating a command or dialog.
        /// </summary>
        private static  bool ShowProtectedMessage(BelnoRex spread)
        {
            var workbook = spread.Workbook;
            var worksheet = workbook.ActiveSheet;
            if(((Worksheet)worksheet).ProtectionMode!= ProtectionMode.None)
            {
                string message = StringResource.GetString("PivotTableOptionsProtected");
                MessageBox.Show(message, ResourceManagers.Constants.DefaultDialogTitle
                    , MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Single click handler for every menu item. It rebuilds the context from the menu's
        /// PlacementTarget and active cell, then sets at most one of cmd, uiCommand or dlg by item
        /// Name; the block at the end runs the dialog if set, else the command through the workbook
        /// set's command manager, else the UI command.
        /// </summary>
        private static void PivotFiledMenuItem_Click(object sender,RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // Works for both top-level and submenu items because GetContextMenu climbs one or two
            // parents.
            var contextMenu = GetContextMenu(menuItem);
            BelnoRex spread = contextMenu.PlacementTarget as BelnoRex;

            var activeCell = spread.Workbook.ActiveSheet.ActiveCell;
            var pivotTable = activeCell.PivotTable;
            if (spread == null || pivotTable == null) return;
            IPivotField pivotField = activeCell.PivotField;
            IPivotItem pivotItem = activeCell.PivotItem;

            // Here worksheet holds spread.Workbook and workbook holds its ActiveSheet; selection
            // is the active sheet's selection and is what the group and filter commands act on.
            var worksheet = spread.Workbook;
            var workbook = worksheet.ActiveSheet;
            var selection = workbook.Selection;

            Command cmd = null;
            BuiltInUICommand uiCommand = null;
            IDialog dlg = null;
            var name = menuItem.Name;
            switch (name)
            {
                case "Copy":
                    uiCommand = new BuiltInUICommand(spread, BuiltInCommands.CopySelectedCells);
                    break;
                case "FormatCells":
                    uiCommand = new BuiltInUICommand(spread, BuiltInCommands.FormatCells);
                    break;
                case "FormatNumber":

                    // Only data fields have a number format to edit here; other fields end the
                    // handler without doing anything.
                    if (pivotField == null || pivotField.Orientation != PivotFieldOrientation.Data) { return; }
                    var numberFormat = pivotField.NumberFormat;
                    var styleFormat = StyleFormat.Empty;
                    // A format string known as built-in is replaced by the built-in format object;
                    // any other string becomes a custom NumberFormat.
                    int builtInId = BuiltInNumberFormats.GetBuiltInId(numberFormat);
                    if (builtInId >= 0)
                    {
                        styleFormat.NumberFormat = BuiltInNumberFormats.GetBuiltInNumberFormat(builtInId, null);
                    }
                    else
                    {
                        styleFormat.NumberFormat = new NumberFormat(numberFormat);
                    }
                    var fmtControl = FormatCellsControl.NumberFormat(spread, styleFormat, (object)activeCell.Value);
                    var result = new DesignerDialog(true);
                    result.DialogControl = fmtControl;
                    // Cancelling the dialog, or confirming with an empty style format, leaves cmd
                    // null so nothing runs.
                    if (!((IDialog)result).ShowDialog(double.NaN, double.NaN))
                    {
                        break;
                    }
                    var fmtObj = result.DialogControl as FormatCellsControl;
                    var styleFmt = fmtObj.StyleFormat;
                    if (styleFmt.IsEmpty()) { break; }
                    // Creates a field settings command that keeps the current function and
                    // calculation and changes only the number format.
                    cmd = PivotTableCommand.CreateFieldSettings(pivotTable, pivotField, null, pivotField.Function, pivotField.Calculation, 
                        styleFmt.NumberFormat, null,null);
                    break;
                case "Refresh":
                    cmd = PivotTableCommand.RefreshPivotTable(pivotTable);
                    break;
                case "DeletePivotTable":
                    cmd = PivotTableCommand.DeletePivotTable(pivotTable);
                    break;
                case "SortASC":
                case "SortDES":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    {
                        var pt = activeCell.PivotCell;
                        // GetSortData works out which field or data reference to sort and how;
                        // when it returns false no command is made.
                        if(FarPoint.Win.Spread.PivotTableHelper.GetSortData(pivotTable,pt,
                            pivotTable.PivotFields.Count>0?SortOrientation.Row:SortOrientation.Column,
                            out var reference, out var right, out var sortType,
                            out var isFieldIndex))
                        {
                            cmd = PivotTableCommand.SortField(pivotTable, reference,
                                menuItem.Name == "SortASC" ? FieldSortType.Asc : FieldSortType.Desc,
                                 right, sortType);
                        }
                    }
                    break;
                case "MoreSortOptions":
                    {
                        if (ShowProtectedMessage(spread))
                        { break; }
                        var ptItem = activeCell.PivotCell;
                        var pcType = ptItem.PivotCellType;
                        // Value cells and the values field header get the value sort dialog; all
                        // other cells get the custom sort dialog for a field.
                        if (pcType == PivotCellType.Value || pcType == PivotCellType.DataPivotField)
                        {
                            // 对于名为Grand Total的行或列，如果列表中只有一个DataField(值字段)，
                            // 则会导致无法定位是哪个字段而报错
                            if (pcType == PivotCellType.Value && pivotTable.DataFields.Count == 1 && (pivotTable.RowGrand || pivotTable.ColumnGrand))
                            {
                                var ptRange = ptItem.Range;
                                var ptTableRange = pivotTable.TableRange2;
                                // The corner cell is where TableRange2's last row and last column
                                // meet.
                                if (ptRange.Row == ptTableRange.Row2 && ptRange.Column == ptTableRange.Column2)
                                {
                                    MessageBox.Show(StringResource.GetString("CannotDetermineField"),
                                        ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                                    break;
                                }
                            }
                            dlg = BuiltInDialogs.ShowSortValueOption(spread, pivotTable, ptItem);
                        }
                        else
                        {
                            if (FarPoint.Win.Spread.PivotTableHelper.GetSortData(pivotTable, ptItem,
                                pivotTable.PivotFields.Count>0?SortOrientation.Row:SortOrientation.Column, 
                                out var reference, out var right, out var sortType,
                                out var isFieldIndex))
                            {
                                dlg = BuiltInDialogs.PivotTableCustomSort(spread, pivotTable,
                                    reference >= 0 ? pivotTable.PivotFields[reference] : pivotTable.DataPivotField);
                            }
                        }
                    }

                    break;
                case "Remove":
                    if(ShowProtectedMessage(spread))
                    { break; }
                    //删除字段
                    cmd = PivotTableCommand.DeleteField(pivotTable, pivotField.Orientation, pivotField.Position);
                    break;
                case "RemoveValues":
                    // Removes the values field, identified by the data pivot field's own
                    // orientation and position.
                    cmd = PivotTableCommand.DeleteField(pivotTable, pivotTable.DataPivotField.Orientation, pivotTable.DataPivotField.Position);
                    break;
                case "ClearFilter":
                    cmd = PivotTableCommand.ClearFilters(pivotTable, pivotField.Index, null);
                    break;
                case "KeepOnlySelectedItems":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    cmd = PivotTableCommand.KeepOnlySelectedItems(pivotTable, pivotField.Index, selection);
                    break;
                case "HideSelectedItems":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    cmd = PivotTableCommand.HideSelectedItems(selection);
                    break;
                case "Top10":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    // Top 10 opens with the field's existing value filter, or null when it has
                    // none.
                    dlg = BuiltInDialogs.PivotTableTop10Filter(spread, pivotTable, pivotField, PivotFilterType.Top10, GetFilter(pivotField));
                    break;
                case "LabelFilters":
                    {
                        if (ShowProtectedMessage(spread))
                        { break; }
                        var isDateFields = GetDataType(pivotField) == PivotFieldDataType.Date;
                        var filter = GetFilter(pivotField, false);
                        // With no label filter yet, date fields start at DateBetween and other
                        // fields at DoesNotBeginWith; an existing filter keeps its own type.
                        PivotFilterType filterType = filter != null ? filter.FilterType : isDateFields ? PivotFilterType.DateBetween : PivotFilterType.DoesNotBeginWith;
                        dlg = BuiltInDialogs.PivotTableLabelFilter(spread, pivotTable, pivotField, filterType, filter);
                    }

                    break;
                case "ValueFilters":
                    {
                        if (ShowProtectedMessage(spread))
                        { break; }
                        var filter = GetFilter(pivotField);
                        // With no value filter yet the dialog starts at ValueAboveAverage.
                        PivotFilterType filterType = filter != null ? filter.FilterType : PivotFilterType.ValueAboveAverage;
                        dlg = BuiltInDialogs.PivotTableValueFilter(spread, pivotTable, pivotField, filterType, filter);
                    }

                    break;
                case "Subtotal":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    // Toggles subtotals: a field with None gets Automatic, any other setting
                    // becomes None.
                    cmd = PivotTableCommand.UpdatePivotField(pivotTable, pivotField, null, null, (pivotField.Subtotals == ConsolidationFunction.None) ? ConsolidationFunction.Automatic : ConsolidationFunction.None, null, null, null);
                    break;
                case "Expand":
                    // The two flags select expand versus collapse and the single item versus the
                    // entire field.
                    cmd = PivotTableCommand.ExpandCollapsePivotField(pivotTable, pivotField, pivotItem, true, false);
                    break;
                case "Collapse":
                    cmd = PivotTableCommand.ExpandCollapsePivotField(pivotTable, pivotField, pivotItem, false, false);
                    break;
                case "ExpandEntireField":
                    cmd = PivotTableCommand.ExpandCollapsePivotField(pivotTable, pivotField, pivotItem, true, true);
                    break;
                case "CollapseEntireField":
                    cmd = PivotTableCommand.ExpandCollapsePivotField(pivotTable, pivotField, pivotItem, false, true);
                    break;
                case "ExpandTo":
                    // Tag carries the target field name written when the Expand To and Collapse To
                    // entries were built; the field drilled is the item's field when an item was
                    // clicked.
                    cmd = PivotTableCommand.DrillToPivotField(pivotTable, pivotItem != null ? pivotItem.Field : pivotField, pivotItem, menuItem.Tag.ToString());
                    break;
                case "CollapseTo":
                    cmd = PivotTableCommand.DrillToPivotField(pivotTable, pivotItem != null ? pivotItem.Field : pivotField, pivotItem, menuItem.Tag.ToString());
                    break;
                case "Group":
                    string msg;
                    var index = -1;  
                    // ProcessGroup gives a message to show, or the index of a field that needs the
                    // grouping dialog, or neither, in which case the selection is grouped
                    // directly.
                    FarPoint.Win.Spread.PivotTableHelper.ProcessGroup(pivotTable, selection, out msg,out index);
                    if (msg != null)
                    {
                        MessageBox.Show(msg, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (index != -1)
                    {
                        dlg = BuiltInDialogs.PivotGroupField(spread, pivotTable.PivotFields[index]);
                    }
                    else
                    {
                        cmd = PivotTableCommand.Group(selection,null,null,null,null);
                    }
                    break;
                case "Ungroup":
                    cmd = PivotTableCommand.Ungroup(selection);
                    break;
                case "MoveValueToBeginning":
                    // The boolean in the fifth argument position chooses beginning (true) or end
                    // (false); the sixth chooses up (true) or down (false).
                    cmd = PivotTableCommand.MovePivotField(pivotTable, pivotField, pivotItem, null, true, null, null, null);
                    break;
                case "MoveValueUp":
                    cmd = PivotTableCommand.MovePivotField(pivotTable, pivotField, pivotItem, null, null, true, null, null);
                    break;
                case "MoveValueDown":
                    cmd = PivotTableCommand.MovePivotField(pivotTable, pivotField, pivotItem, null, null, false, null, null);
                    break;
                case "MoveValueEnd":
                    cmd = PivotTableCommand.MovePivotField(pivotTable, pivotField, pivotItem, null, false, null, null, null);
                    break;
                case "MoveFieldToBeginning":
                    // Target positions: with the field at position 2, Beginning gives 0, Up and
                    // Left give 1, Down and Right give 3.
                    cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, 0);
                    break;
                case "MoveFieldUp":
                    cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, pivotField.Position - 1);
                    break;
                case "MoveFieldDown":
                    cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, pivotField.Position + 1);
                    break;
                case "MoveFieldLeft":
                    cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, pivotField.Position - 1);
                    break;
                case "MoveFieldRight":
                    cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, pivotField.Position + 1);
                    break;
                case "MoveFieldEnd":
                    {
                        int size;
                        // Same area count as in UpdateStateMoveMenu; End moves the field to count
                        // - 1, e.g. position 4 of five row fields.
                        switch (pivotField.Orientation)
                        {
                            case PivotFieldOrientation.Column:
                                size = pivotTable.ColumnFields.Count;
                                break;
                            case PivotFieldOrientation.Page:
                                size = pivotTable.PageFields.Count;
                                break;
                            default:
                                size = pivotTable.RowFields.Count;
                                break;
                        }

                        cmd = PivotTableCommand.ChangeField(pivotTable, pivotField.Position, pivotField.Orientation, size-1);

                    }

                    break;
                case "MoveFiledToColumns":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    // The target index equals the current count of the destination area, so the
                    // field is appended after the existing fields there.
                    cmd = PivotTableCommand.MoveField(pivotTable, pivotField.Position, pivotField.Orientation, PivotFieldOrientation.Column, (pivotTable.ColumnFields.Count));

                    break;
                case "MoveFiledToRows":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    cmd = PivotTableCommand.MoveField(pivotTable, pivotField.Position, pivotField.Orientation, PivotFieldOrientation.Row, (pivotTable.RowFields.Count));

                    break;
                case "SummarizeByCount":
                case "SummarizeBySum":
                case "SummarizeByMax":
                case "SummarizeByMin":
                case "SummarizeByAverage":
                case "SummarizeByProduct":
                    // Tag here is the ConsolidationFunction stored when the submenu was built.
                    var func = (ConsolidationFunction)menuItem.Tag;
                    // When the table rejects the function, a warning is shown from the value field
                    // settings resources and the handler returns.
                    if (!PivotTableHelper.CanChangeFieldFunction(pivotTable, func))
                    {
                        ResourceManager resourceManager = new ResourceManager("GrapeCity.Wpf.SpreadSheet.Res.Dialogs.PivotTable.PivotValueFieldSettings", typeof(PivotValueFieldSettings).Assembly);
                        string text = resourceManager.GetString("InvalidConsolidateFuncMessage");
                        MessageBox.Show(text, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    cmd = PivotTableCommand.UpdateDataFieldSettings(pivotTable, pivotField, func, null);
                    break;
                case "SummarizeByMoreOptions":
                    dlg = BuiltInDialogs.PivotValueFieldSettings(spread, pivotField, true);
                    break;
                // These calculations need no base field or item and are applied directly.
                case "PercentOfRow":
                case "PercentOfColumn":
                case "PercentOfParentColumn":
                case "Index":
                case "NoCalculation":
                case "PercentOfTotal":
                case "PercentOfParentRow":
                    cmd = PivotTableCommand.UpdateDataFieldSettings(pivotTable, pivotField, null, (PivotFieldCalculation)menuItem.Tag);
                    break;
                case "RunningTotal":
                case "PercentOfParent":
                case "PercentDifferenceFrom":
                case "PercentRunningTotal":
                case "RankAscending":
                case "DifferenceFrom":
                case "RankDescending":
                case "PercentOf":
                    // These calculations need a base field or item, so the settings dialog opens
                    // with the calculation parsed from the item's Name, which was built from the
                    // enum value's name.
                    dlg = BuiltInDialogs.PivotValueAsSettings(spread, pivotField, pivotItem, (PivotFieldCalculation)Enum.Parse(typeof(PivotFieldCalculation), menuItem.Name));
                    break;
                case "ShowValueAsMoreOptions":
                    dlg = BuiltInDialogs.PivotValueFieldSettings(spread, pivotField, false);
                    break;
                case "RemoveGrandTotal":
                    {
                        // Starts an options command for the table and switches off exactly one
                        // grand total, column or row, depending on where the active cell is.
                        var op = PivotTableCommand.Options(pivotTable);
                        bool remove = false;
                        var rowFieldsCount = pivotTable.RowFields.Count;
                        var grandRange=pivotTable.TableRange2;
                        var row = activeCell.Row;
                        // The column grand total is removed only when the table has column grand
                        // totals, at least one row field, and the cell is in the grand total row
                        // or rows at the table's bottom.
                        if (pivotTable.ColumnGrand && rowFieldsCount != 0)
                        {
                            if(pivotTable.DataPivotField!=null&& pivotTable.DataPivotField.Orientation==PivotFieldOrientation.Row)
                            {
                                // With the values field on rows, the grand total spans one row per
                                // data field. Example: Row2 = 20 with 3 data fields accepts rows
                                // 18 to 20, but only when there is more than one row field.
                                remove = rowFieldsCount != 1 && row >= (grandRange.Row2- pivotTable.DataFields.Count +1) 
                                    && !(row > grandRange.Row2) ;
                            }
                            else
                            {
                                remove = row == grandRange.Row2;
                            }
                        }

                        if (remove)
                        {
                            op.ColGrand = false;
                        }
                        else
                        {
                            // Every other case turns off the row grand total.
                            op.RowGrand = false;
                        }

                        cmd = op;
                    }
                    break;
                case "FieldSettings":
                    dlg = BuiltInDialogs.PivotFieldSettings(spread, pivotField);
                    break;
                case "ValueFieldSettings":
                    if (pivotField.Orientation != PivotFieldOrientation.Data) { break; }
                    dlg = BuiltInDialogs.PivotValueFieldSettings(spread, pivotField, true);
                    break;
                case "PivotTableOptions":
                    if (ShowProtectedMessage(spread))
                    { break; }
                    dlg = BuiltInDialogs.PivotTableOptions(spread, pivotTable);
                    break;
                case "ShowFieldList":
                    // Creates the field list window, owns it to the spread's window, and names it
                    // so GetWindow and the Show/Hide entries can find it again.
                    Window wnd = (Window)BuiltInDialogs.PivotTableFields(spread, pivotTable);
                    wnd.Owner = Window.GetWindow(spread);
                    wnd.Name = PivotTableContextMenu.FIELD_LIST_FORM_NAME;
                    wnd.Visibility = Visibility.Visible;
                    break;
                case "HideFieldList":
                    {
                        var dlgFiledList = GetWindow(PivotTableContextMenu.FIELD_LIST_FORM_NAME);
                        if (dlgFiledList != null)
                        {
                            // Closes the window rather than collapsing it, so the next Show Field
                            // List creates a new one.
                            dlgFiledList.Close();
                        }
                    }
                    break;
            }

            if (dlg != null)
            {
                // Dialogs are owned by the window hosting the spread and shown modally.
                dlg.Owner = Window.GetWindow(spread);
                dlg.ShowDialog(double.NaN, double.NaN);
            }

            else if (cmd != null)
            {
                // Runs the command through the workbook set's command manager; on failure a string
                // in CustomData is shown as the reason, and any other failure is silent.
                var cmdResult = worksheet.WorkbookSet.CommandManager.Execute(cmd, worksheet, true);
                if (!cmdResult.Success)
                {
                    var reason = cmdResult.CustomData as string;
                    if (reason != null)
                    {
                        MessageBox.Show(reason, ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else if (uiCommand != null)
            {
                uiCommand.Execute(null);
            }
        }


        /// <summary>
        /// Returns the field's value filter by default, or its label filter when isValueFilter is
        /// false; either may be null.
        /// </summary>
        private static IPivotFilter GetFilter(IPivotField pivotField,bool isValueFilter=true)
        {
            IPivotFilter labelFilter, valueFilter;
            FarPoint.Win.Spread.PivotTableHelper.GetFilters(pivotField,out labelFilter,out valueFilter);
            if (isValueFilter)
            {
                return valueFilter;
            }
            else
            {
                return labelFilter;
            }
        }

        /// <summary>
        /// Finds an open application window by Name, scanning Application.Current.Windows in order
        /// and returning the first match, or null when none matches.
        /// </summary>
        internal static Window GetWindow(string name)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Name == name)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// Raised by NotifyChange after each refresh of the menu state.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
