/*
 * Replaces the spreadsheet's built-in right-click menus with menus built for the area that was
 * clicked. Three static fields hold the attached spread, context and window. Attach clears any
 * earlier attachment before hooking the new spread, and Detach unhooks it and clears all three
 * fields. On each right click the handler hit-tests the click and builds a fresh menu. Each item
 * calls a command method with the context, and the menu is placed on the event args.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// The designer's own right-click menus: cells, row headers, column headers and sheet tabs each get
/// a menu of <see cref="SpreadDesignerContextMenuCommands"/> in place of the spreadsheet's built-in
/// one. One designer spread is attached at a time.
/// </summary>
internal static class SpreadDesignerContextMenus
{
    private static BelnoRex? _spread;
    private static SpreadDesignerContext? _context;
    private static Window? _designerWindow;

    internal static void Attach(BelnoRex spread, SpreadDesignerContext context, Window designerWindow)
    {
        // Unhooks the previous spread first, so a second Attach never leaves two spreads writing
        // into the same static fields.
        Detach();
        _spread = spread;
        _context = context;
        _designerWindow = designerWindow;
        spread.BeforeRightClick += OnBeforeRightClick;
        EnsureBuiltinMenusDisabled();
    }

    internal static void Detach()
    {
        if (_spread != null)
        {
            _spread.BeforeRightClick -= OnBeforeRightClick;
        }

        _spread = null;
        _context = null;
        _designerWindow = null;
    }

    /// <summary>
    /// The designer window can turn its built-in menus back on (for example when it reloads its
    /// surface), so this runs again whenever the window is customized or activated.
    /// </summary>
    internal static void EnsureBuiltinMenusDisabled()
    {
        // Without an attached window there is nothing to disable.
        if (_designerWindow != null)
        {
            SpreadDesignerReflection.DisableBuiltinContextMenus(_designerWindow);
        }
    }

    private static void OnBeforeRightClick(object sender, BeforeRightClickEventArgs e)
    {
        // The fields are null after Detach, and the event args are then left untouched.
        if (_spread == null || _context == null)
        {
            return;
        }

        // An area the hit test cannot place keeps the built-in menu.
        ContextMenu? menu = SpreadDesignerHitTest.TryGet(e, _spread) is { } hit ? CreateMenu(_context, hit) : null;
        // Leaving ContextMenu unset when no menu was built keeps whatever the spreadsheet put
        // there.
        if (menu != null)
        {
            e.ContextMenu = menu;
        }
    }

    private static ContextMenu? CreateMenu(SpreadDesignerContext context, SpreadHitInfo hit)
    {
        var menu = new ContextMenu();
        switch (hit.Area)
        {
            case SpreadHitArea.Viewport:
            case SpreadHitArea.Corner:
                Add(menu, "Clear contents", () => SpreadDesignerContextMenuCommands.ClearContents(context));
                Add(menu, "Insert...", () => SpreadDesignerContextMenuCommands.InsertCells(context));
                Add(menu, "Delete...", () => SpreadDesignerContextMenuCommands.DeleteCells(context));
                menu.Items.Add(new Separator());
                Add(menu, "Format cells...", () => SpreadDesignerContextMenuCommands.FormatCells(context));
                return menu;
            case SpreadHitArea.RowHeader:
            {
                // The span is computed once, when the menu is built. Every item captures that same
                // span, so a selection change after the menu opens does not alter what the items
                // act on.
                RowSpan span = SpreadDesignerContextMenuCommands.PrepareRowHeaderSelection(context, hit.Row);
                Add(menu, "Insert", () => SpreadDesignerContextMenuCommands.InsertRows(context, span));
                Add(menu, "Delete", () => SpreadDesignerContextMenuCommands.DeleteRows(context, span));
                Add(menu, "Clear contents", () => SpreadDesignerContextMenuCommands.ClearRows(context, span));
                menu.Items.Add(new Separator());
                Add(menu, "Row height...", () => SpreadDesignerContextMenuCommands.SetRowHeight(context, span));
                Add(menu, "Hide", () => SpreadDesignerContextMenuCommands.HideRows(context, span));
                // Unhide takes only the context, not the clicked span.
                Add(menu, "Unhide", () => SpreadDesignerContextMenuCommands.UnhideRows(context));
                return menu;
            }
            case SpreadHitArea.ColumnHeader:
            {
                ColSpan span = SpreadDesignerContextMenuCommands.PrepareColumnHeaderSelection(context, hit.Column);
                Add(menu, "Insert", () => SpreadDesignerContextMenuCommands.InsertColumns(context, span));
                Add(menu, "Delete", () => SpreadDesignerContextMenuCommands.DeleteColumns(context, span));
                Add(menu, "Clear contents", () => SpreadDesignerContextMenuCommands.ClearColumns(context, span));
                menu.Items.Add(new Separator());
                Add(menu, "Column width...", () => SpreadDesignerContextMenuCommands.SetColumnWidth(context, span));
                Add(menu, "Hide", () => SpreadDesignerContextMenuCommands.HideColumns(context, span));
                Add(menu, "Unhide", () => SpreadDesignerContextMenuCommands.UnhideColumns(context));
                return menu;
            }
            case SpreadHitArea.Tab:
            {
                // The sheet name is resolved when the menu opens, and Delete uses that name.
                // Activate is handed the hit itself.
                string? sheetName = SpreadDesignerContextMenuCommands.ResolveSheetName(context, hit);
                Add(menu, "Activate", () => SpreadDesignerContextMenuCommands.ActivateSheet(context, hit));
                Add(menu, "Delete sheet", () => SpreadDesignerContextMenuCommands.DeleteSheet(context, sheetName));
                return menu;
            }
            // Other hit areas return no menu, which leaves the built-in one in place.
            default:
                return null;
        }
    }

    /// <summary>
    /// Each click runs the action built when the menu was created, with the context captured at
    /// that time rather than the current static field.
    /// </summary>
    private static void Add(ContextMenu menu, string header, Action action)
    {
        var item = new MenuItem { Header = header };
        item.Click += (_, _) => action();
        menu.Items.Add(item);
    }
}
