using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>
/// Single node of a menu tree. The <see cref="MenuConverter"/> turns it into a native <see
/// cref="System.Windows.Controls.ContextMenu"/>. A node can be a command, a checkbox, a radio
/// button, a group header, a separator, or (command only) a submenu.
/// </summary>
public sealed class MenuEntry
{
    /// <summary>Node kind; defaults to a plain command.</summary>
    public MenuEntryKind Kind
    {
        // This defaults to the first enum member, which the summary above names as a plain
        // command.
        get;
        set;
    }

    /// <summary>Localization key; its translation replaces <see cref="Text"/> when one exists.</summary>
    public string? TextKey
    {
        get;
        set;
    }

    /// <summary>Emoji shown in the icon column.</summary>
    public string? Glyph
    {
        get;
        set;
    }

    /// <summary>Background colour behind the glyph.</summary>
    public Color? IconBackground
    {
        get;
        set;
    }

    /// <summary>Glyph colour.</summary>
    public Color? IconForeground
    {
        get;
        set;
    }

    /// <summary>Optional accent colour of the item text.</summary>
    public Color? ItemColor
    {
        get;
        set;
    }

    /// <summary>Right-aligned shortcut hint.</summary>
    public string? Gesture
    {
        get;
        set;
    }

    /// <summary>Bold header text.</summary>
    public bool IsBold
    {
        get;
        set;
    }

    /// <summary>Checked state for check/radio nodes (seed value when the node has a live source).</summary>
    public bool IsChecked
    {
        // For check and radio nodes with a live source, this is replaced on each refresh. Until
        // the first refresh it keeps the seed value.
        get;
        set;
    }

    /// <summary>Live enabled state: re-evaluated on every menu refresh.</summary>
    public Func<bool>? IsEnabledLive
    {
        get;
        set;
    }

    /// <summary>Live checked state for check/radio nodes: re-evaluated on every menu refresh.</summary>
    public Func<bool>? IsCheckedLive
    {
        get;
        set;
    }

    /// <summary>Radio group name.</summary>
    public string? RadioGroup
    {
        get;
        set;
    }

    /// <summary>Submenu column for wide menus.</summary>
    public int Column
    {
        get;
        set;
    }

    /// <summary>Executed on click for command nodes.</summary>
    public Action? Click
    {
        get;
        set;
    }

    /// <summary>Receives the new state for check nodes (and the chosen state of a radio).</summary>
    public Action<bool>? CheckedChanged
    {
        get;
        set;
    }

    /// <summary>Hover tooltip.</summary>
    public string? Tooltip
    {
        get;
        set;
    }

    /// <summary>Whether a submenu is attached (command nodes may nest).</summary>
    public bool HasSubmenu => Items.Count > 0;

    /// <summary>Submenu items (command nodes).</summary>
    public ObservableCollection<MenuEntry> Items
    {
        get;
    } = new();

    /// <summary>Whether the menu closes after this item is chosen (check nodes keep it open).</summary>
    public bool ClosesMenu { get; set; } = true;

    /// <summary>
    /// This defaults to empty rather than null, so ResolveText always has a string to fall back on.
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// This defaults to true, so an entry with no live source stays clickable.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>Re-evaluates the live state sources (enabled/checked) of this node and all submenus.</summary>
    internal void RefreshLiveState()
    {
        if (IsEnabledLive != null)
        {
            // When a live source is set, it overwrites IsEnabled on every refresh. Any value
            // assigned directly, including the Command factory's isEnabled argument, lasts only
            // until the next refresh.
            IsEnabled = IsEnabledLive();
        }

        // Only check and radio nodes take a live checked value, so a command with IsCheckedLive
        // set keeps its IsChecked unchanged. The `or` pattern applies only to Kind, so the null
        // test still guards both kinds.
        if (IsCheckedLive != null && Kind is MenuEntryKind.Check or MenuEntryKind.Radio)
        {
            IsChecked = IsCheckedLive();
        }

        // Refresh recurses depth-first through every submenu, so the tree must not contain a node
        // inside its own Items. Otherwise the recursion never ends.
        foreach (var sub in Items)
        {
            sub.RefreshLiveState();
        }
    }

    /// <summary>Separator node.</summary>
    public static MenuEntry Separator() => new() { Kind = MenuEntryKind.Separator };

    /// <summary>Bold non-clickable group header.</summary>
    public static MenuEntry Header(string text, string? textKey = null)
        => new() { Kind = MenuEntryKind.Header, Text = text, TextKey = textKey };

    /// <summary>Command node (optionally with a submenu by filling <see cref="Items"/> later).</summary>
    public static MenuEntry Command(
        string text,
        Action? click = null,
        string? textKey = null,
        string? glyph = null,
        string? gesture = null,
        Color? iconBackground = null,
        Color? iconForeground = null,
        bool isBold = false,
        bool isEnabled = true,
        Color? itemColor = null)
        => new()
        {
            Kind = MenuEntryKind.Command,
            Text = text,
            TextKey = textKey,
            Click = click,
            Glyph = glyph,
            Gesture = gesture,
            IconBackground = iconBackground,
            IconForeground = iconForeground,
            ItemColor = itemColor,
            IsBold = isBold,
            IsEnabled = isEnabled
        };

    /// <summary>Checkable option node.</summary>
    public static MenuEntry Check(
        string text,
        Action<bool>? changed = null,
        bool isChecked = false,
        string? textKey = null,
        string? glyph = null,
        Color? itemColor = null)
        => new()
        {
            Kind = MenuEntryKind.Check,
            Text = text,
            TextKey = textKey,
            CheckedChanged = changed,
            IsChecked = isChecked,
            Glyph = glyph,
            ItemColor = itemColor,
            ClosesMenu = false
        };

    /// <summary>Radio node; pass the shared <paramref name="group"/> name.</summary>
    public static MenuEntry Radio(
        string text,
        string group,
        Action<bool>? changed = null,
        bool isChecked = false,
        string? textKey = null,
        string? glyph = null)
        => new()
        {
            Kind = MenuEntryKind.Radio,
            Text = text,
            TextKey = textKey,
            RadioGroup = group,
            CheckedChanged = changed,
            IsChecked = isChecked,
            Glyph = glyph
        };

    /// <summary>Resolves the final display text against the language provider.</summary>
    internal string ResolveText(ILanguageProvider? languages)
    {
        var resolved = Text;
        // A whitespace-only key or a missing provider skips translation entirely, so Text is used
        // as it is.
        if (!string.IsNullOrWhiteSpace(TextKey) && languages != null)
        {
            // The null-or-whitespace test above is what makes the null-forgiving operator hold
            // here.
            var translated = languages.Translate(TextKey!);
            // An empty result, or one that equals the key exactly under ordinal comparison, counts
            // as no translation. In that case Text is kept. For example, with key "menu.open" and
            // result "menu.open", Text is shown.
            if (!string.IsNullOrEmpty(translated) && !string.Equals(translated, TextKey, StringComparison.Ordinal))
            {
                resolved = translated;
            }
        }

        // The mnemonic is stripped from the fallback text as well as from a translation.
        return MenuConverter.StripMnemonic(resolved);
    }
}
