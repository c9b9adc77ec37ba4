/*
 * Builds the grid's right-click popup menu in three parts. First come the clipboard, select-all
 * and fill commands. Next come any items added by the grid's AugmentContextMenu callback. Last, if
 * the model config enables it, come row and column insert and delete commands. Clipboard and fill
 * actions are queued on the dispatcher instead of running inside the menu click. Select all and
 * the row and column commands run directly.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Fast.Wpf;

namespace Fast.Grid;

/// <summary>Context menu for the grid. Custom items via <see cref="GridControl.AugmentContextMenu"/>.</summary>
public static class ContextMenuFactory
{
    /// <summary>
    /// Queues the action without waiting at ApplicationIdle priority, so it runs only after the
    /// dispatcher has worked through pending higher-priority work, not within the click handler
    /// that triggered it.
    /// </summary>
    private static void AfterMenu(GridControl grid, Action action)
    {
        grid.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }

    public static PopupMenu Build(GridControl grid, ILanguageProvider lang)
    {
        var model = grid.Model;
        // The current cell is read once, when the menu is built, and every row and column lambda
        // below uses this captured value.
        var current = grid.Selection.Current;

        return PopupMenu.Build(b =>
        {
            b.Add("Cut",            () => AfterMenu(grid, () => ClipboardService.Cut(grid)), "Cut", glyph: "\uE8C6",       gesture: "Ctrl+X", iconForeground: Color.FromRgb(245, 158, 11));
            b.Add("Copy",           () => AfterMenu(grid, () => ClipboardService.Copy(grid, withHeaders: false)), "Copy", glyph: "\uE8C8",      gesture: "Ctrl+C", iconForeground: Color.FromRgb(59, 130, 246));
            b.Add("Copy headers",   () => AfterMenu(grid, () => ClipboardService.Copy(grid, withHeaders: true)), "CopyWithHeaders", glyph: "\uE8C8", gesture: "Ctrl+Shift+C");
            b.Add("Copy image",     () => AfterMenu(grid, () => ClipboardService.CopyAsImage(grid)), "CopyAsImage", glyph: "\uE91B", iconForeground: Color.FromRgb(14, 165, 233));
            b.Add("Paste",          () => AfterMenu(grid, () => ClipboardService.Paste(grid)), "Paste", glyph: "\uE77F",     gesture: "Ctrl+V", iconForeground: Color.FromRgb(34, 197, 94));
            b.Add("Select all",     grid.Selection.SelectAll, "SelectAll", glyph: "\uE8B3", gesture: "Ctrl+A", iconForeground: Color.FromRgb(139, 92, 246));
            b.AddSeparator();
            b.Add("Fill down",      () => AfterMenu(grid, () => FillService.FillDown(grid)), "FillDown", glyph: "\uE74B",   gesture: "Ctrl+D", iconForeground: Color.FromRgb(20, 184, 166));
            b.Add("Increment down", () => AfterMenu(grid, () => FillService.IncrementDown(grid)), "IncrementDown", glyph: "\uE8EF", gesture: "Ctrl+I", iconForeground: Color.FromRgb(249, 115, 22));
            // Custom items land after the fill commands and before the optional row and column
            // section. A null callback adds nothing.
            grid.AugmentContextMenu?.Invoke(b, grid);
            if (grid.Model.Config.ContextMenuRowColumnManipulation)
            {
                b.AddSeparator();
                // Rows go through ViewToModelRow, so the insert is placed relative to the model
                // row behind the visible row. "Below" inserts at that model index plus one.
                // Columns use current.Column with no mapping.
                b.Add("Insert row above", () => model.InsertRow(model.ViewToModelRow(current.Row)), "InsertRowAbove", glyph: "\uE710");
                b.Add("Insert row below", () => model.InsertRow(model.ViewToModelRow(current.Row) + 1), "InsertRowBelow", glyph: "\uE710");
                b.Add("Insert column left", () => model.InsertColumn(current.Column), "InsertColumnLeft", glyph: "\uE710");
                b.Add("Insert column right", () => model.InsertColumn(current.Column + 1), "InsertColumnRight", glyph: "\uE710");
                b.AddSeparator();
                // Removes the model row behind the captured view row.
                b.Add("Delete row", () => model.DeleteRow(model.ViewToModelRow(current.Row)), "DeleteRow", glyph: "\uE74D", iconForeground: Color.FromRgb(239, 68, 68));
                b.Add("Delete column", () => model.DeleteColumn(current.Column), "DeleteColumn", glyph: "\uE74D", iconForeground: Color.FromRgb(239, 68, 68));
            }
        });
    }
}
