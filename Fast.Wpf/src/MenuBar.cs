/*
 * Hosts a horizontal menu bar whose top-level headers are borders in a stack panel. The headers
 * come either from code, through BarBuilder and Items, or from XAML MenuItem children held in a
 * collapsed Menu that cannot be hit-tested. ApplyChrome is the central refresh: it picks the
 * theme, layout and zoom providers, copies any XAML items into the entry list, styles the chrome
 * and rebuilds the headers. Clicking a header opens a PopupMenu built from that entry's children.
 * While a flyout is open the bar is in menu mode, so hovering another header that has children
 * switches flyouts. The open flyout and its highlighted header are tracked together and cleared
 * together.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>Main menu / title bar host — collection or MenuItem tree, embedded chrome, zoom.</summary>
[ContentProperty(nameof(MenuItems))]
public sealed class MenuBar : UserControl, IFastAttachable<MenuBar>
{
    /// <summary>
    /// Changing this property re-runs ApplyChrome, so zoom takes effect at once.
    /// </summary>
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(MenuBar),
            new PropertyMetadata(true, (d, _) => { if (d is MenuBar b) b.ApplyChrome(); }));

    /// <summary>
    /// When true, the chrome is transparent and borderless, and zoom is applied to the header font
    /// size instead of the layout transform. Changing it re-runs ApplyChrome.
    /// </summary>
    public static readonly DependencyProperty IsTitleBarEmbeddedProperty =
        DependencyProperty.Register(nameof(IsTitleBarEmbedded), typeof(bool), typeof(MenuBar),
            new PropertyMetadata(false, (d, _) => { if (d is MenuBar b) b.ApplyChrome(); }));

    private readonly ThemePalette _palette;
    /// <summary>
    /// Installed once as the control's LayoutTransform; ApplyChrome only changes its scale.
    /// </summary>
    private readonly ScaleTransform _zoomTransform = new(1, 1);
    private readonly Border _chrome;
    private readonly StackPanel _itemsHost;
    /// <summary>Hidden host for <see cref="MenuBar.MenuItems"/> MenuItem trees; mirrored into headers.</summary>
    private readonly Menu _xamlMenu;
    private readonly ChromeProviderSupport _hooks;
    /// <summary>
    /// Top-level entries. Their change events drive header rebuilds, except during XAML sync.
    /// </summary>
    private readonly ObservableCollection<MenuEntry> _entries = [];

    /// <summary>
    /// The open flyout and the header shown as selected for it; OpenFlyout sets both, and closing
    /// clears both.
    /// </summary>
    private PopupMenu? _openMenu;
    private Border? _openHeader;
    /// <summary>
    /// Lets MouseEnter on another header open its flyout without a click while a flyout is open.
    /// </summary>
    private bool _menuMode;
    /// <summary>
    /// Set during SyncFromXamlMenus so each Clear or Add does not rebuild the headers; ApplyChrome
    /// rebuilds once afterwards.
    /// </summary>
    private bool _syncingXaml;

    /// <summary>
    /// Process-wide fallback providers; per-instance providers from Attach take precedence in
    /// ApplyChrome and in header text lookup.
    /// </summary>
    public static IThemeProvider? Themes { get; set; }
    public static ILanguageProvider? Languages { get; set; }
    public static ILayoutProvider? Layouts { get; set; }
    public static UiZoom? Zoom { get; set; }

    public MenuBar()
    {
        _palette = new ThemePalette();
        _itemsHost = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        _xamlMenu = new Menu { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        _chrome = new Border { BorderThickness = new Thickness(0, 0, 0, 1) };
        Focusable = false;
        LayoutTransform = _zoomTransform;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        _chrome.Child = _itemsHost;
        var host = new Grid();
        host.Children.Add(_xamlMenu);
        host.Children.Add(_chrome);
        Content = host;

        // ApplyChrome is handed to the hook helper as its refresh callback.
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _entries.CollectionChanged += OnEntriesChanged;

        // Statics can be set through Bind at any time, so they are resolved again when the control
        // loads.
        Loaded += (_, _) =>
        {
            _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);
            ApplyChrome();
        };
        // Unloading detaches the provider hooks and closes any open flyout, which also leaves menu
        // mode off.
        Unloaded += (_, _) =>
        {
            _hooks.Detach();
            CloseOpenMenu();
        };

        // Initial styling, so the bar has its brushes before it is loaded.
        ApplyChrome();
    }

    /// <summary>
    /// Rebuilds the headers after each code-side change to Items. It is skipped during XAML sync to
    /// avoid one rebuild per copied item.
    /// </summary>
    private void OnEntriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (_syncingXaml)
            return;
        RebuildHeaders();
    }

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty);
        set => SetValue(AllowUiZoomProperty, value);
    }

    public bool IsTitleBarEmbedded
    {
        get => (bool)GetValue(IsTitleBarEmbeddedProperty);
        set => SetValue(IsTitleBarEmbeddedProperty, value);
    }

    /// <summary>Code-built or synced menu tree.</summary>
    public ObservableCollection<MenuEntry> Items => _entries;

    /// <summary>
    /// Root <see cref="System.Windows.Controls.MenuItem"/> children — same XAML shape as <see cref="System.Windows.Controls.Menu.Items"/>.
    /// </summary>
    public ItemCollection MenuItems => _xamlMenu.Items;

    /// <summary>
    /// Only non-null arguments replace the statics, so a call can update one provider without
    /// clearing the others.
    /// </summary>
    internal static void Bind(IThemeProvider? themes = null, ILanguageProvider? languages = null, ILayoutProvider? layouts = null, UiZoom? zoom = null)
    {
        if (themes is not null) Themes = themes;
        if (languages is not null) Languages = languages;
        if (layouts is not null) Layouts = layouts;
        if (zoom is not null) Zoom = zoom;
        ChromeProviderSupport.NotifyProvidersChanged();
    }

    /// <summary>
    /// Sets per-instance providers, throws ArgumentNullException for null services, and returns the
    /// bar for chaining.
    /// </summary>
    public MenuBar Attach(FastServices services)
    {
        ArgumentNullException.ThrowIfNull(services);
        _hooks.Set(services.Themes, services.Languages, services.Layouts, services.Zoom);
        ApplyChrome();
        return this;
    }

    /// <summary>Builds the tree in code via <see cref="BarBuilder"/>.</summary>
    public MenuBar Build(Action<BarBuilder> configure)
    {
        ArgumentNullException.ThrowIfNull(configure);
        configure(new BarBuilder(this));
        RebuildHeaders();
        ApplyChrome();
        return this;
    }

    public void ApplyChrome()
    {
        _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);
        // Instance providers win over the statics; zoom falls back further to UiZoom.Current.
        var th = _hooks.Themes ?? Themes;
        var lay = _hooks.Layouts ?? Layouts;
        var zoom = _hooks.Zoom ?? Zoom ?? UiZoom.Current;
        if (th is not null) _palette.Theme = th;
        if (lay is not null) _palette.Layout = lay;
        _palette.Invalidate();
        // Runs before the headers are rebuilt, so XAML-declared items replace Items first.
        SyncFromXamlMenus();

        // Zoom is snapped; with AllowUiZoom off the factor is 1.
        var zoomFactor = AllowUiZoom ? UiZoom.Snap(zoom.Value) : 1;
        if (IsTitleBarEmbedded)
        {
            _chrome.Background = Brushes.Transparent;
            _chrome.BorderThickness = new Thickness(0);
            _chrome.BorderBrush = Brushes.Transparent;
            _zoomTransform.ScaleX = _zoomTransform.ScaleY = 1;
        }
        else
        {
            _chrome.Background = _palette.Brush("HeaderBackground");
            _chrome.BorderThickness = new Thickness(0, 0, 0, 1);
            _chrome.BorderBrush = _palette.Brush("BorderColor");
            // Non-embedded bars zoom by scaling the whole control, so a snapped zoom of 1.25
            // scales text, padding and margins by 1.25.
            _zoomTransform.ScaleX = _zoomTransform.ScaleY = zoomFactor;
        }

        RebuildHeaders();
    }

    private void SyncFromXamlMenus()
    {
        // With no XAML items, code-built entries are left untouched; with any, Items is replaced
        // on every ApplyChrome.
        if (_xamlMenu.Items.Count == 0)
            return;
        _syncingXaml = true;
        try
        {
            _entries.Clear();
            foreach (var raw in _xamlMenu.Items)
            {
                // Separators and MenuItems are copied. Any other item type is skipped, as is any
                // MenuItem the converter returns null for.
                if (raw is Separator)
                {
                    _entries.Add(MenuEntry.Separator());
                    continue;
                }
                if (raw is not MenuItem mi)
                    continue;
                var entry = MenuConverter.FromMenuItem(mi);
                if (entry is not null)
                    _entries.Add(entry);
            }
        }
        finally
        {
            // The flag is reset even if a conversion throws, so later code-side changes still
            // rebuild the headers.
            _syncingXaml = false;
        }
    }

    private void RebuildHeaders()
    {
        // Headers are recreated from scratch each time, so per-header state such as the hover
        // background does not survive a rebuild.
        _itemsHost.Children.Clear();
        var fg = _palette.Brush("Foreground");
        var hover = _palette.Brush("HoverOverlay");
        var sel = _palette.Brush("SelectionColor");
        var selFg = ChromeSystemColors.ContrastOf(_palette, "SelectionColor");
        // Embedded bars have no layout scaling, so zoom goes into the font size with a floor of
        // 11. A palette size of 12 at zoom 1.25 gives 15, and 8 at zoom 1 gives 11.
        var font = IsTitleBarEmbedded
            ? Math.Max(11, _palette.FontSize * (AllowUiZoom ? UiZoom.Snap((_hooks.Zoom ?? Zoom ?? UiZoom.Current).Value) : 1))
            : _palette.FontSize;
        var padX = IsTitleBarEmbedded ? 8d : 10d;

        foreach (var item in _entries)
        {
            if (item.Kind == MenuEntryKind.Separator)
            {
                // A separator is drawn as a one-pixel vertical line in the border colour.
                _itemsHost.Children.Add(new Border
                {
                    Width = 1,
                    Margin = new Thickness(4, 6, 4, 6),
                    Background = _palette.Brush("BorderColor"),
                    Opacity = 0.55
                });
                continue;
            }

            var header = CreateHeaderButton(item, fg, hover, sel, selFg, font, padX);
            _itemsHost.Children.Add(header);
        }
    }

    private Border CreateHeaderButton(MenuEntry item, Brush fg, Brush hover, Brush sel, Brush selFg, double font, double padX)
    {
        // Tag carries the entry. Vertical padding is tighter in embedded mode (2 instead of 4).
        var chrome = new Border
        {
            CornerRadius = new CornerRadius(4),
            Background = Brushes.Transparent,
            Padding = new Thickness(padX, IsTitleBarEmbedded ? 2 : 4, padX, IsTitleBarEmbedded ? 2 : 4),
            Margin = new Thickness(1, 0, 1, 0),
            Cursor = Cursors.Hand,
            VerticalAlignment = VerticalAlignment.Center,
            Tag = item
        };

        var text = new TextBlock
        {
            Text = item.ResolveText(_hooks.Languages ?? Languages ?? PopupMenu.Languages),
            Foreground = fg,
            FontSize = font,
            FontWeight = item.IsBold ? FontWeights.SemiBold : FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center
        };

        // With a glyph, the header becomes icon plus text in a horizontal panel;
        // SetHeaderForeground handles both shapes.
        if (!string.IsNullOrEmpty(item.Glyph))
        {
            var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            panel.Children.Add(new TextBlock
            {
                Text = item.Glyph,
                FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
                FontSize = font,
                Foreground = fg,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            } );
            panel.Children.Add(text);
            chrome.Child = panel;
        }
        else
            chrome.Child = text;

        // In menu mode, entering a different header that has children switches the flyout, while
        // leaf headers react only to clicks. The hover colour shows only outside menu mode.
        chrome.MouseEnter += (_, _) =>
        {
            if (_menuMode && _openHeader != chrome && item.Items.Count > 0)
                OpenFlyout(item, chrome);
            else if (!_menuMode)
                chrome.Background = hover;
        };
        // The open header keeps its selection background when the pointer leaves.
        chrome.MouseLeave += (_, _) =>
        {
            if (_openHeader != chrome)
                chrome.Background = Brushes.Transparent;
        };
        // Clicking the header whose flyout is open closes it. Otherwise the flyout opens, or a
        // leaf entry runs its Click.
        chrome.MouseLeftButtonUp += (_, e) =>
        {
            e.Handled = true;
            if (_openHeader == chrome && _openMenu?.IsOpen == true)
            {
                CloseOpenMenu();
                return;
            }
            OpenFlyout(item, chrome);
        };
        return chrome;
    }

    private void OpenFlyout(MenuEntry item, Border header)
    {
        // keepMode keeps menu mode on while one flyout replaces another.
        CloseOpenMenu(keepMode: true);
        // Leaf headers run Click only when enabled, and always end menu mode.
        if (item.Items.Count == 0)
        {
            if (item.IsEnabled)
                item.Click?.Invoke();
            _menuMode = false;
            return;
        }

        var menu = new PopupMenu
        {
            AllowUiZoom = AllowUiZoom
        };
        foreach (var child in item.Items)
            menu.Items.Add(child);

        // Ignored for a menu that is no longer current, which is the case when CloseOpenMenu
        // closed it after clearing _openMenu.
        menu.Closed += (_, _) =>
        {
            if (_openMenu != menu)
                return;
            _openMenu = null;
            if (_openHeader is not null)
            {
                _openHeader.Background = Brushes.Transparent;
                ResetHeaderForeground(_openHeader);
                _openHeader = null;
            }
            // Menu mode is cleared later, at Background priority, and only if no other flyout has
            // opened meanwhile. A flyout opened by the same input that closed this one therefore
            // keeps menu mode on.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_openMenu is null)
                    _menuMode = false;
            }), DispatcherPriority.Background);
        };

        header.Background = _palette.Brush("SelectionColor");
        SetHeaderForeground(header, ChromeSystemColors.ContrastOf(_palette, "SelectionColor"));
        _openHeader = header;
        _openMenu = menu;
        _menuMode = true;

        menu.Show(header);
    }

    /// <summary>
    /// Recolours the single TextBlock, or each TextBlock in a glyph panel; other child shapes are
    /// left unchanged.
    /// </summary>
    private static void SetHeaderForeground(Border header, Brush brush)
    {
        switch (header.Child)
        {
            case TextBlock tb:
                tb.Foreground = brush;
                break;
            case Panel panel:
                foreach (var child in panel.Children)
                {
                    if (child is TextBlock t)
                        t.Foreground = brush;
                }
                break;
        }
    }

    private void ResetHeaderForeground(Border header)
    {
        SetHeaderForeground(header, _palette.Brush("Foreground"));
    }

    /// <summary>
    /// _openMenu is cleared before Close so the menu's Closed handler sees it is no longer current
    /// and skips its own reset.
    /// </summary>
    private void CloseOpenMenu(bool keepMode = false)
    {
        var menu = _openMenu;
        _openMenu = null;
        if (_openHeader is not null)
        {
            _openHeader.Background = Brushes.Transparent;
            ResetHeaderForeground(_openHeader);
            _openHeader = null;
        }
        menu?.Close();
        if (!keepMode)
            _menuMode = false;
    }

    /// <summary>Builder for <see cref="MenuBar"/> tree.</summary>
    public sealed class BarBuilder
    {
        private readonly MenuBar _bar;
        internal BarBuilder(MenuBar bar) => _bar = bar;

        /// <summary>
        /// Builds the children on a temporary PopupMenu through its Builder, then copies them into
        /// a new entry. Adding the entry raises a collection change, so the headers rebuild on each
        /// call.
        /// </summary>
        public MenuEntry AddHeader(
            string text,
            Action<PopupMenu.Builder> configure,
            string? textKey = null,
            bool isBold = false)
        {
            var entry = new MenuEntry { Text = text, TextKey = textKey, IsBold = isBold };
            var flyout = new PopupMenu();
            var builder = new PopupMenu.Builder(flyout);
            configure(builder);
            foreach (var child in flyout.Items)
                entry.Items.Add(child);
            _bar._entries.Add(entry);
            return entry;
        }

        public void AddSeparator() => _bar._entries.Add(MenuEntry.Separator());
    }
}
