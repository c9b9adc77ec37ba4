/*
 * Turns WPF MenuItem and ContextMenu item trees into MenuEntry objects, reading each item's bound
 * values at the moment of conversion. FromMenuItem recurses through submenus and drops collapsed
 * items. It wires actions that call back into the source item's command or Click event, and
 * inlines submenus marked for flattening as a group header followed by their items. Header text is
 * taken from several header shapes and stripped of access-key underscores. Enabled state and text
 * are computed once per conversion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Fast.Wpf;

/// <summary>
/// Converts XAML <see cref="MenuItem"/> trees into the portable <see cref="MenuEntry"/> model.
/// </summary>
public static class MenuConverter
{
    /// <summary>Builds a <see cref="PopupMenu"/> from the ItemCollection of a XAML ContextMenu.</summary>
    public static PopupMenu FromContextMenu(ContextMenu source, object? dataContext = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        // A supplied data context is set on the ContextMenu before conversion, so item bindings
        // refresh against it.
        if (dataContext is not null)
            source.DataContext = dataContext;

        var popup = new PopupMenu();
        // Only separators and MenuItems are taken; see TryAdd.
        foreach (var raw in source.Items)
            TryAdd(popup.Items, raw);

        return popup;
    }

    /// <summary>Converts a single <see cref="MenuItem"/> subtree (refreshes bindings first).</summary>
    public static MenuEntry? FromMenuItem(MenuItem source)
    {
        ArgumentNullException.ThrowIfNull(source);

        // Force binding targets (Header, Command, Visibility) so converters like
        // StringFormat and bool-to-Visibility resolve against DataContext.
        RefreshBindings(source);

        // Collapsed items return null, which callers skip, so their whole subtree is dropped.
        if (source.Visibility == Visibility.Collapsed)
            return null;

        var text = HeaderText(source.Header);
        var cmd = source.Command;
        var param = source.CommandParameter;
        // Enabled state combines IsEnabled with CanExecute evaluated now; an item without a
        // command counts as executable.
        var canExecute = cmd is null || cmd.CanExecute(param);
        var enabled = source.IsEnabled && canExecute;
        // Negative columns are clamped to 0.
        var column = Math.Max(0, MenuChrome.GetColumn(source));

        // Checkable items become check entries with no children, gesture or plain tooltip.
        // Toggling one writes IsChecked back to the source and then runs the command if it can
        // execute.
        if (source.IsCheckable)
        {
            var entry = MenuEntry.Check(
                text,
                on =>
                {
                    source.IsChecked = on;
                    if (cmd is not null && cmd.CanExecute(param))
                        cmd.Execute(param);
                },
                source.IsChecked);
            entry.IsEnabled = enabled;
            entry.Column = column;
            ApplyLocalization(entry, source);
            return entry;
        }

        // Without a command, the action raises MenuItem.ClickEvent on the source, so Click
        // handlers on the XAML item still run. The entry is bold when FontWeight is SemiBold or
        // heavier.
        var entry0 = MenuEntry.Command(
            text,
            () =>
            {
                if (cmd is not null)
                {
                    if (cmd.CanExecute(param))
                        cmd.Execute(param);
                }
                else
                    source.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent, source));
            },
            isEnabled: enabled,
            isBold: source.FontWeight >= FontWeights.SemiBold);
        entry0.Column = column;

        if (!string.IsNullOrEmpty(source.InputGestureText))
            entry0.Gesture = source.InputGestureText;

        // The tooltip is taken from a string, or from a ToolTip whose content is a string; other
        // tooltip content is ignored.
        if (source.ToolTip is string ttip && ttip.Length > 0)
            entry0.Tooltip = ttip;
        else if (source.ToolTip is ToolTip tt && tt.Content is string s && s.Length > 0)
            entry0.Tooltip = s;

        ApplyLocalization(entry0, source);

        foreach (var raw in source.Items)
        {
            if (raw is Separator)
            {
                // Skip a redundant separator directly above a flattened submenu so its
                // header acts as the section divider.
                if (!NextIsFlattenedSubmenu(source.Items, raw))
                    entry0.Items.Add(MenuEntry.Separator());
            }
            else if (raw is MenuItem child)
            {
                if (MenuChrome.GetFlatten(child) && child.Items.Count >= 0)
                {
                    // Inline this submenu's entries into the parent instead of nesting them.
                    var childColumn = Math.Max(0, MenuChrome.GetColumn(child));
                    // A group header is added only if the submenu has header text or a text key.
                    // The submenu's items all take its column, overriding their own.
                    var groupTitle = HeaderText(child.Header);
                    if (!string.IsNullOrWhiteSpace(groupTitle) || !string.IsNullOrWhiteSpace(MenuChrome.GetTextKey(child)))
                    {
                        var groupHeader = MenuEntry.Header(groupTitle, MenuChrome.GetTextKey(child));
                        groupHeader.Column = childColumn;
                        entry0.Items.Add(groupHeader);
                    }

                    // An empty flattened submenu still shows a disabled placeholder, so its group
                    // stays visible.
                    if (child.Items.Count == 0)
                    {
                        var ph = MenuEntry.Command("(Empty)", null, textKey: "Menu.Empty", isBold: false, isEnabled: false);
                        ph.Column = childColumn;
                        entry0.Items.Add(ph);
                    }
                    else
                    {
                        foreach (var nested in child.Items)
                        {
                            if (nested is Separator)
                            {
                                var separator = MenuEntry.Separator();
                                separator.Column = childColumn;
                                entry0.Items.Add(separator);
                            }
                            else if (nested is MenuItem nestedMi)
                            {
                                var converted = FromMenuItem(nestedMi);
                                if (converted is not null)
                                {
                                    converted.Column = childColumn;
                                    entry0.Items.Add(converted);
                                }
                            }
                        }
                    }
                }
                else
                {
                    var nested = FromMenuItem(child);
                    if (nested is not null)
                        entry0.Items.Add(nested);
                }
            }
        }

        return entry0;
    }

    /// <summary>
    /// Looks past consecutive separators to the next item. For [A, Sep, Sep, FlatB], both
    /// separators get true and are skipped; a trailing separator gets false.
    /// </summary>
    private static bool NextIsFlattenedSubmenu(ItemCollection items, object separator)
    {
        var index = items.IndexOf(separator);
        for (var i = index + 1; i < items.Count; i++)
        {
            if (items[i] is Separator)
                continue;
            return items[i] is MenuItem mi && MenuChrome.GetFlatten(mi);
        }
        return false;
    }

    private static void ApplyLocalization(MenuEntry entry, MenuItem source)
    {
        // TextKey is always overwritten, possibly with null.
        entry.TextKey = MenuChrome.GetTextKey(source);

        var tipKey = MenuChrome.GetTipKey(source);
        if (string.IsNullOrWhiteSpace(tipKey))
            return;

        // The fallback order is the existing tooltip, then a string ToolTip, then the key itself.
        // A blank key leaves the tooltip as it is.
        var languages = MenuBar.Languages ?? PopupMenu.Languages;
        var fallback = entry.Tooltip ?? source.ToolTip as string ?? tipKey;
        entry.Tooltip = MenuChrome.T(languages, tipKey, fallback);
    }

    private static void TryAdd(IList<MenuEntry> target, object raw)
    {
        if (raw is Separator)
        {
            target.Add(MenuEntry.Separator());
            return;
        }
        if (raw is MenuItem mi)
        {
            var converted = FromMenuItem(mi);
            if (converted is not null)
                target.Add(converted);
        }
    }

    /// <summary>Updates Header / Command bindings (and the Visibility the converter sees).</summary>
    private static void RefreshBindings(MenuItem mi)
    {
        // UpdateTarget pulls the current source values into the item so the checks in FromMenuItem
        // see them. Visibility is refreshed for both single bindings and multi-bindings.
        BindingOperations.GetBindingExpression(mi, HeaderedItemsControl.HeaderProperty)?.UpdateTarget();
        BindingOperations.GetBindingExpression(mi, MenuItem.CommandProperty)?.UpdateTarget();
        BindingOperations.GetBindingExpression(mi, UIElement.VisibilityProperty)?.UpdateTarget();
        BindingOperations.GetMultiBindingExpression(mi, UIElement.VisibilityProperty)?.UpdateTarget();
        BindingOperations.GetBindingExpression(mi, UIElement.IsEnabledProperty)?.UpdateTarget();
        BindingOperations.GetBindingExpression(mi, MenuItem.IsCheckedProperty)?.UpdateTarget();
    }

    /// <summary>
    /// Every header shape goes through StripMnemonic; unknown objects use ToString.
    /// </summary>
    internal static string HeaderText(object? header) => header switch
    {
        null => string.Empty,
        string s => StripMnemonic(s),
        AccessText at => StripMnemonic(at.Text ?? string.Empty),
        TextBlock tb => StripMnemonic(tb.Text ?? string.Empty),
        _ => StripMnemonic(header.ToString() ?? string.Empty)
    };

    internal static string StripMnemonic(string text)
    {
        // Text without underscores is returned unchanged.
        if (string.IsNullOrEmpty(text) || text.IndexOf('_') < 0)
            return text;

        var sb = new System.Text.StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] != '_')
            {
                sb.Append(text[i]);
                continue;
            }

            // A doubled underscore yields one literal underscore, and a single one is dropped:
            // "_File" becomes "File" and "Save__As" becomes "Save_As".
            if (i + 1 < text.Length && text[i + 1] == '_')
            {
                sb.Append('_');
                i++;
            }
        }
        return sb.ToString();
    }
}
