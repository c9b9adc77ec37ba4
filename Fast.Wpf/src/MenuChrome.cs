/*
 * Skins WPF Menu and ContextMenu trees with palette colours, sizes derived from the palette's cell
 * padding and font, and thin separators, and translates headers and tooltips through the TextKey
 * and TipKey attached properties. Apply styles the root, installs a separator style in its
 * resources, then hands the items to ApplyItems. ApplyItems walks them recursively, restyling each
 * MenuItem and giving every submenu its own highlight and separator resources. CreateItem builds
 * rows that carry keys and fallback text for Apply to translate, so Apply must run after items are
 * added. A single separator template is cached in a static field and shared by every separator
 * style built here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Fast.Wpf;

/// <summary>
/// Compact, theme-aligned menu chrome.
/// MenuItem headers are translated via <see cref="TextKeyProperty"/>.
/// </summary>
public static class MenuChrome
{
    public static readonly DependencyProperty TextKeyProperty =
        DependencyProperty.RegisterAttached("TextKey", typeof(string), typeof(MenuChrome), new());
    public static readonly DependencyProperty TipKeyProperty =
        DependencyProperty.RegisterAttached("TipKey", typeof(string), typeof(MenuChrome), new());
    public static readonly DependencyProperty ColumnProperty =
        DependencyProperty.RegisterAttached("Column", typeof(int), typeof(MenuChrome), new(0));
    public static readonly DependencyProperty FlattenProperty =
        DependencyProperty.RegisterAttached("Flatten", typeof(bool), typeof(MenuChrome), new(false));

    /// <summary>
    /// Built lazily by ThinSeparatorTemplate and then reused by every separator style.
    /// </summary>
    private static ControlTemplate? _thinSeparatorTemplate;

    public static void SetTextKey(DependencyObject element, string? value) => element.SetValue(TextKeyProperty, value);

    public static string? GetTextKey(DependencyObject element) => (string?)element.GetValue(TextKeyProperty);

    public static void SetTipKey(DependencyObject element, string? value) => element.SetValue(TipKeyProperty, value);

    public static string? GetTipKey(DependencyObject element) => (string?)element.GetValue(TipKeyProperty);

    public static void SetColumn(DependencyObject element, int value) => element.SetValue(ColumnProperty, value);

    public static int GetColumn(DependencyObject element) => (int)element.GetValue(ColumnProperty);

    public static void SetFlatten(DependencyObject element, bool value) => element.SetValue(FlattenProperty, value);

    public static bool GetFlatten(DependencyObject element) => (bool)element.GetValue(FlattenProperty);

    /// <summary>Applies dark menu chrome + <paramref name="languages"/> translations. <paramref name="fontSize"/> overrides palette FontSize.</summary>
    public static void Apply(ItemsControl root, ThemePalette palette, ILanguageProvider? languages, double? fontSize = null)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(palette);

        var font = fontSize ?? palette.FontSize;
        // Example: CellPaddingX 4 gives padX 6, and 20 clamps to 14. CellPaddingY 3 gives padY 4,
        // and 0 becomes 1 then clamps up to 2.
        var padX = Math.Clamp(palette.CellPaddingX + 2, 4.0, 14.0);
        var padY = Math.Clamp(palette.CellPaddingY + 1, 2.0, 10.0);
        // MinHeight = at least one optical line (matches AutoCompleteComboBox rows; avoids ~2px touching).
        var minHeight = Math.Max(palette.MinRowHeight, font + padY * 2 + 2);
        // Example: font 12 gives 13, while 20 clamps to 18. This size later replaces CreateItem's
        // fixed 14.
        var icon = Math.Clamp(font + 1, 12, 18);
        var bg = palette.Brush("Background");
        var fg = palette.Brush("Foreground");
        var border = palette.Brush("BorderColor");
        var lineSeparator = InputChrome.BorderBrush(palette);
        var selection = palette.Brush("SelectionColor");
        var selectionFg = ChromeSystemColors.ContrastOf(palette, "SelectionColor");
        Style? menuItemStyle = null;
        // Any exception from the lookup is swallowed, leaving menuItemStyle null, so row styles
        // are then built with no base style.
        try
        {
            menuItemStyle = root.TryFindResource(typeof(MenuItem)) as Style;
        }
        catch
        {
        }

        if (root is Menu top)
        {
            top.Background = palette.Brush("HeaderBackground");
            top.Foreground = fg;
            top.BorderBrush = border;
            top.FontSize = font;
            top.Padding = new(padX * 0.5, 0, padX * 0.5, 0);
            // The shared size scope lets every row and separator under this root line up on the
            // same icon column width.
            Grid.SetIsSharedSizeScope(top, true);
            ChromeSystemColors.ApplyMenuHighlight(top.Resources, selection, selectionFg, bg, fg);
        }
        else if (root is ContextMenu ctx)
        {
            ctx.Background = bg;
            ctx.Foreground = fg;
            ctx.BorderBrush = border;
            ctx.FontSize = font;
            ctx.Padding = new(0, padY * 0.5, 0, padY * 0.5);
            Grid.SetIsSharedSizeScope(ctx, true);
            ChromeSystemColors.ApplyMenuHighlight(ctx.Resources, selection, selectionFg, bg, fg);
        }

        // Separators that menus style through SeparatorStyleKey pick up the thin rule from these
        // root resources.
        root.Resources[MenuItem.SeparatorStyleKey] = CreateThinSeparatorStyle(lineSeparator, padX, padY);

        // A context menu has no menu bar, so all its rows get submenu chrome whatever their Role
        // reports.
        var forceSubmenuChrome = root is ContextMenu;
        ApplyItems(root.Items, languages, font, padX, padY, minHeight, icon, bg, fg, border, lineSeparator, selection,
            selectionFg, menuItemStyle, forceSubmenuChrome);
    }

    /// <summary>Thin separator between menu rows.</summary>
    public static Separator CreateSeparator()
    {
        var sep = new Separator();
        ApplyThinSeparator(sep, Brushes.Gray, 8, 4);
        return sep;
    }

    /// <summary>
    /// Rewrites every <see cref="MenuItem"/> with a fresh skinned style — the only reliable way to hide
    /// WPF's built-in top/sub highlight (template clone alone does not win for rows loaded on open).
    /// </summary>
    private static void ApplyItems(ItemCollection items, ILanguageProvider? languages, double font, double padX,
        double padY, double minHeight, double iconSize, Brush bg, Brush fg, Brush border, Brush separatorLine,
        Brush sel, Brush selectionFg, Style? defaultMenuItemStyle, bool forceSubmenuChrome)
    {
        // Placeholder Borders tagged "Fast.MenuSeparator" are swapped for real Separators by index
        // before the foreach, so the collection is not changed while it is being enumerated.
        for (var i = 0; i < items.Count; i++)
        {
            if (items[i] is Border { Tag: "Fast.MenuSeparator" })
                items[i] = CreateSeparator();
        }

        foreach (var node in items)
        {
            if (node is Separator tplSep)
            {
                // Covers both declared separators and the replacements above, which
                // CreateSeparator left grey. They are restyled here with the theme's line brush.
                ApplyThinSeparator(tplSep, separatorLine, padX, padY);
                continue;
            }

            if (node is not MenuItem item)
                continue;

            // True only for rows directly on a Menu bar. Recursive calls pass forceSubmenuChrome
            // true, so nested rows never count as top level.
            var topLevel = !forceSubmenuChrome && item.Role is MenuItemRole.TopLevelItem or MenuItemRole.TopLevelHeader;
            item.Style = ChromeSystemColors.CreateMenuItemStyle(defaultMenuItemStyle, bg, fg, sel, selectionFg, topLevel);
            item.BorderBrush = border;
            item.FontSize = font;
            item.MinHeight = minHeight;
            // WPF MenuItem default padding is ~8px horizontal; 2–6px dark style needs explicit fit.
            item.Padding = topLevel
                ? new(padX + 2, padY, padX + 2, padY)
                : new(padX + 4, padY + 1, padX + 10, padY + 1);

            var textKey = GetTextKey(item);
            if (!string.IsNullOrWhiteSpace(textKey))
            {
                // The fallback is the current string header, or the key itself when the header is
                // not a string. Non-string headers are left untouched either way.
                var fallback = item.Header as string ?? textKey!;
                var translated = T(languages, textKey!, fallback);
                if (item.Header is string)
                    item.Header = translated;
            }

            var tipKey = GetTipKey(item);
            if (!string.IsNullOrWhiteSpace(tipKey))
                item.ToolTip = T(languages, tipKey!, item.ToolTip as string ?? tipKey!);

            if (item.Icon is TextBlock icon)
            {
                icon.FontSize = iconSize;
                // Binding to the row's Foreground lets glyph icons follow whatever foreground the
                // row style sets, such as the highlight colours.
                icon.SetBinding(TextBlock.ForegroundProperty,
                    new System.Windows.Data.Binding(nameof(Control.Foreground)) { Source = item });
            }

            if (item.Items.Count > 0)
            {
                // Each submenu gets its own highlight resources and separator style, so its popup
                // rows and separators match the root.
                ChromeSystemColors.ApplyMenuHighlight(item.Resources, sel, selectionFg, bg, fg);
                item.Resources[MenuItem.SeparatorStyleKey] = CreateThinSeparatorStyle(separatorLine, padX, padY);
                ApplyItems(item.Items, languages, font, padX, padY, minHeight, iconSize, bg, fg, border, separatorLine, sel,
                    selectionFg, defaultMenuItemStyle, forceSubmenuChrome: true);
            }
        }
    }

    public static string T(ILanguageProvider? languages, string key, string fallback)
    {
        // Returns the fallback when no provider is given, when the key is blank, or when the
        // provider returns an empty string or the key itself (ordinal match). Example:
        // Translate("File.Open") returning "File.Open" yields the fallback.
        if (languages is null || string.IsNullOrWhiteSpace(key))
            return fallback;
        var translated = languages.Translate(key, LocalizedField.Title);
        return !string.IsNullOrEmpty(translated) && !string.Equals(translated, key, StringComparison.Ordinal)
            ? translated
            : fallback;
    }

    private static void ApplyThinSeparator(Separator sep, Brush line, double padX, double padY)
    {
        // The style and the local values below both apply. The local values take precedence over
        // the style's setters on this instance.
        sep.Style = CreateThinSeparatorStyle(line, padX, padY);
        sep.Background = Brushes.Transparent;
        sep.BorderBrush = line;
        sep.BorderThickness = new(0);
        // The vertical margin never drops below 4. Example: padY 2 gives 4, and padY 6 gives 6.
        sep.Margin = new(0, Math.Max(4, padY), 0, Math.Max(4, padY));
        sep.Padding = new(0, 2, padX, 2);
        sep.MinHeight = 0;
        sep.VerticalAlignment = VerticalAlignment.Center;
        sep.HorizontalAlignment = HorizontalAlignment.Stretch;
        sep.SnapsToDevicePixels = true;
        sep.Focusable = false;
    }

    private static Style CreateThinSeparatorStyle(Brush line, double padX, double padY)
    {
        var style = new Style(typeof(Separator));
        // OverridesDefaultStyle stops the theme's default Separator style from supplying its own
        // template and look.
        style.Setters.Add(new Setter(FrameworkElement.OverridesDefaultStyleProperty, true));
        // Every style gets the same cached template instance, while the brushes and padding differ
        // per style.
        style.Setters.Add(new Setter(Control.TemplateProperty, ThinSeparatorTemplate()));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, line));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0, 2, padX, 2)));
        style.Setters.Add(new Setter(FrameworkElement.MarginProperty,
            new Thickness(0, Math.Max(4, padY), 0, Math.Max(4, padY))));
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 0.0));
        style.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        style.Setters.Add(new Setter(UIElement.SnapsToDevicePixelsProperty, true));
        style.Setters.Add(new Setter(UIElement.FocusableProperty, false));
        return style;
    }

    /// <summary>Thin rule, column divider aligned with caption/detail Grid (not a full-row hairline).</summary>
    private static ControlTemplate ThinSeparatorTemplate()
    {
        if (_thinSeparatorTemplate is not null)
            return _thinSeparatorTemplate;

        var template = new ControlTemplate(typeof(Separator));

        var grid = new FrameworkElementFactory(typeof(Grid));
        grid.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        // Columns are added when each templated Grid loads, because the factory only sets values
        // and handlers on the elements it creates.
        grid.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(AddSeparatorColumns));

        var rule = new FrameworkElementFactory(typeof(Rectangle));
        // The 1px rule sits in column 1, after the auto-sized icon column, and its fill is bound
        // to the separator's BorderBrush, which carries the line colour.
        rule.SetValue(Grid.ColumnProperty, 1);
        rule.SetValue(FrameworkElement.HeightProperty, 1.0);
        rule.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        rule.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        rule.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        rule.SetValue(Shape.StretchProperty, Stretch.Fill);
        rule.SetBinding(Shape.FillProperty,
            new System.Windows.Data.Binding(nameof(Control.BorderBrush))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
            });
        grid.AppendChild(rule);

        template.VisualTree = grid;
        _thinSeparatorTemplate = template;
        return template;
    }

    private static void AddSeparatorColumns(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when a separator is re-shown. The count check keeps columns from
        // being added twice.
        if (sender is not Grid g || g.ColumnDefinitions.Count > 0)
            return;
        // Sharing the icon column's size group, within the root's shared size scope, makes the
        // rule start where row captions start.
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "MenuItemIconColumnGroup" });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    }

    /// <summary>Creates a menu row with a translatable caption, optional tooltip, glyph icon and shortcut text.</summary>
    public static MenuItem CreateItem(string textKey, string fallback, Action? click = null, string? tipKey = null,
        string? tipFallback = null, string? glyph = null, string? gesture = null)
    {
        // The header is only the fallback. Apply replaces it through TextKey once a language
        // provider is given.
        var item = new MenuItem { Header = fallback, InputGestureText = gesture };
        SetTextKey(item, textKey);
        if (!string.IsNullOrWhiteSpace(tipKey))
        {
            SetTipKey(item, tipKey);
            // The tooltip falls back to the caption text when no separate tip fallback is given.
            item.ToolTip = tipFallback ?? fallback;
        }

        if (!string.IsNullOrEmpty(glyph))
        {
            // The glyph renders in Segoe Fluent Icons, falling back to Segoe MDL2 Assets. Its size
            // and foreground are reset later by ApplyItems.
            item.Icon = new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }

        if (click is not null)
            item.Click += (_, _) => click();

        return item;
    }
}
