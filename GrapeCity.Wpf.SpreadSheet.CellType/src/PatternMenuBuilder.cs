/*
 * Fills a context menu from a PatternDefinition's groups. Items are walked in order, and each
 * top-level group is added once, when its range first covers an item, with a Separator between
 * groups. Items outside every top-level group get no entry. Inside a group, sub-groups alternate:
 * a top-level group's sub-group becomes a submenu headed by its Description, and that submenu's
 * own sub-groups are laid out inline after a "-" entry. Each ungrouped item becomes a clickable
 * entry wired to PatternItemClickHandler.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog;
using GrapeCity.Wpf.SpreadSheet.CellType;
using System.Windows.Controls;

internal class PatternMenuBuilder
{
    public static void AddGroupMenus(ContextMenu menu, PatternDefinition definition, TextBox editor)
    {
        List<int> addedGroups = new List<int>();
        for (int itemIndex = 0; itemIndex < definition.Items.Count; itemIndex++)
        {
            if (definition.Groups != null)
            {
                for (int i = 0; i < definition.Groups.Count; i++)
                {
                    // Ranges are accepted in either order, so a group matches whether
                    // StartItemIndex or EndItemIndex is the larger.
                    if(itemIndex>=definition.Groups[i].StartItemIndex 
                        && itemIndex<=definition.Groups[i].EndItemIndex
                        || itemIndex >= definition.Groups[i].EndItemIndex
                        && itemIndex <= definition.Groups[i].StartItemIndex)
                    {
                        if (!addedGroups.Contains(i))
                        {
                            addedGroups.Add(i);
                            if (menu.Items.Count > 0)
                                menu.Items.Add(new Separator());
                            AddGroupItems(menu.Items, definition.Items, definition.Groups[i], editor, false);
                        }
                    }
                }
            }
        }
    }

    private static void AddGroupItems(ItemCollection items, List<PatternItem> patternItems, PatternItemGroup group, TextBox editor, bool inner)
    {
        List<int> addedSubGroups = new List<int>();
        // The range is normalised and clamped to the item list, e.g. Start 5, End 2 with 4 items
        // gives 2..3.
        int startIndex = group.StartItemIndex<group.EndItemIndex?group.StartItemIndex:group.EndItemIndex;
        int endIndex = group.StartItemIndex>group.EndItemIndex?group.StartItemIndex:group.EndItemIndex;
        if (startIndex < 0)
            startIndex = 0;
        if (endIndex >= patternItems.Count)
            endIndex = patternItems.Count-1;
        for (int i = startIndex; i<=endIndex; i++)
        {
            bool isFound = false;
            for (int j = 0; j < group.SubGroups.Count; j++)
            {
                if(i>=group.SubGroups[j].StartItemIndex 
                    && i<=group.SubGroups[j].EndItemIndex
                    ||i>=group.SubGroups[j].EndItemIndex
                    && i<=group.SubGroups[j].StartItemIndex)
                {
                    isFound = true;
                    if (!addedSubGroups.Contains(j))
                    {
                        addedSubGroups.Add(j);
                        // inner is true inside a submenu, where a nested sub-group is added inline
                        // and recursed with inner false, so the next level down becomes a submenu
                        // again.
                        if (inner)
                        {
                            if (items.Count > 0)
                                items.Add(new MenuItem { Header = "-" });
                            AddGroupItems(items, patternItems, group.SubGroups[j], editor, false);
                        }
                        else
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.Header = group.SubGroups[j].Description;
                            items.Add(menuItem);
                            AddGroupItems(menuItem.Items, patternItems, group.SubGroups[j], editor, true);
                        }
                    }
                }
            }
            // Items covered by a sub-group are added through that sub-group's recursion, not here.
            if (!isFound)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = patternItems[i].Description;
                PatternItemClickHandler handler = new PatternItemClickHandler(editor, patternItems[i]);
                menuItem.Click += new System.Windows.RoutedEventHandler(handler.OnItemClick);
                items.Add(menuItem);
            }
        }
    }
}
