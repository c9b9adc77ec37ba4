using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// A themed toolbar row: an optional header caption, icon buttons, labels, checks, separators and
/// any other control, wrapped when the row is too narrow.
/// </summary>
public sealed class ToolBarStrip : UserControl, IFastAttachable<ToolBarStrip>
{
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(ToolBarStrip),
            new PropertyMetadata(true, (d, _) => ((ToolBarStrip)d).ApplyChrome()));

    private readonly ChromeProviderSupport _hooks;
    private readonly ThemePalette _palette = new();
    private readonly ScaleTransform _zoom = new(1, 1);
    private readonly WrapPanel _row = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock _header = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 10, 0), FontWeight = FontWeights.SemiBold };
    private readonly List<(FrameworkElement Element, string? Key, string Fallback)> _texts = new();
    private readonly List<System.Windows.Controls.Button> _icons = new();
    private readonly List<Border> _separators = new();
    private string? _headerKey;
    private string? _headerFallback;

    public ToolBarStrip()
    {
        Focusable = false;
        LayoutTransform = _zoom;
        Padding = new Thickness(2);
        _header.Visibility = Visibility.Collapsed;
        _row.Children.Add(_header);
        Content = _row;
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        ApplyChrome();
    }

    /// <summary>Builds the element for <see cref="AddCheck"/> (caption, checked, change callback); null uses a <see cref="LabeledBoolCheck"/>.</summary>
    public static Func<string, bool, Action<bool>?, FrameworkElement>? CheckFactory { get; set; }

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty);
        set => SetValue(AllowUiZoomProperty, value);
    }

    /// <summary>Localization key of the header caption at the start of the row.</summary>
    public string? HeaderKey
    {
        get => _headerKey;
        set
        {
            _headerKey = value;
            ApplyChrome();
        }
    }

    /// <summary>Header caption used when the key has no translation.</summary>
    public string? HeaderFallback
    {
        get => _headerFallback;
        set
        {
            _headerFallback = value;
            ApplyChrome();
        }
    }

    public ToolBarStrip Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    /// <summary>Adds an icon button (a Segoe MDL2 glyph) with a localized tooltip.</summary>
    public System.Windows.Controls.Button AddIcon(string glyph, string textKey, string tooltip, Action click)
    {
        var button = ChromeButton.Create(glyph, _palette);
        button.MinWidth = 28;
        button.Padding = new Thickness(4, 2, 4, 2);
        button.Margin = new Thickness(1, 0, 1, 0);
        button.FontFamily = new FontFamily("Segoe MDL2 Assets");
        button.Click += (_, _) => click();
        _texts.Add((button, textKey, tooltip));
        _icons.Add(button);
        _row.Children.Add(button);
        ApplyChrome();
        return button;
    }

    public TextBlock AddLabel(string textKey, string text)
    {
        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 4, 0) };
        _texts.Add((label, textKey, text));
        _row.Children.Add(label);
        ApplyChrome();
        return label;
    }

    /// <summary>
    /// Adds a check built by <see cref="CheckFactory"/>; <paramref name="changed"/> gets every new state.
    /// A <paramref name="toolTip"/> (localized by <paramref name="toolTipKey"/>) is shown on hover.
    /// </summary>
    public FrameworkElement AddCheck(string textKey, string text, bool isChecked, Action<bool>? changed,
        string? toolTipKey = null, string? toolTip = null)
    {
        var caption = Translate(textKey, text);
        FrameworkElement check;
        if (CheckFactory is { } factory)
        {
            check = factory(caption, isChecked, changed);
        }
        else
        {
            var box = new LabeledBoolCheck { Text = caption, IsChecked = isChecked };
            if (changed is not null)
                box.IsCheckedChanged += (_, _) => changed(box.IsChecked);
            check = box;
        }

        check.Margin = new Thickness(4, 0, 4, 0);
        check.VerticalAlignment = VerticalAlignment.Center;
        if (toolTip is not null)
            check.ToolTip = Translate(toolTipKey ?? string.Empty, toolTip);
        _row.Children.Add(check);
        return check;
    }

    public void AddSeparator()
    {
        var line = new Border { Width = 1, Margin = new Thickness(6, 3, 6, 3), VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 16 };
        _separators.Add(line);
        _row.Children.Add(line);
        ApplyChrome();
    }

    public void AddControl(UIElement control) => _row.Children.Add(control);

    /// <summary>Re-reads theme, language and zoom.</summary>
    public void ApplyChrome()
    {
        if (_hooks is null)
            return;
        ChromeTheming.Resolve(_palette, _hooks);
        _zoom.ScaleX = _zoom.ScaleY = AllowUiZoom ? UiZoom.Snap((_hooks.Zoom ?? ChromeControl.Zoom ?? UiZoom.Current).Value) : 1.0;
        Background = _palette.Brush(ThemeKeys.HeaderBackground);
        Foreground = _palette.Brush(ThemeKeys.HeaderForeground);
        FontSize = _palette.FontSize;
        var header = string.IsNullOrEmpty(_headerKey) ? _headerFallback : Translate(_headerKey, _headerFallback ?? _headerKey);
        _header.Text = header ?? string.Empty;
        _header.Visibility = string.IsNullOrEmpty(header) ? Visibility.Collapsed : Visibility.Visible;
        foreach (var (element, key, fallback) in _texts)
        {
            var text = string.IsNullOrEmpty(key) ? fallback : Translate(key, fallback);
            if (element is TextBlock label)
                label.Text = text;
            else
                element.ToolTip = text;
        }

        foreach (var icon in _icons)
        {
            ChromeButton.Apply(icon, _palette, false);
            icon.Background = Brushes.Transparent;
            icon.BorderBrush = Brushes.Transparent;
        }

        foreach (var line in _separators)
            line.Background = _palette.Brush(ThemeKeys.BorderColor);
    }

    private string Translate(string key, string fallback)
    {
        var languages = _hooks?.Languages ?? ChromeControl.Languages;
        var text = languages?.Translate(key, LocalizedField.Title);
        return string.IsNullOrEmpty(text) || text == key ? fallback : text;
    }
}

/// <summary>
/// Holds a view's <see cref="ToolBarStrip"/> and remembers, per view, whether the strip is shown.
/// </summary>
public sealed class ToolBarStripHost : UserControl
{
    /// <summary>Where hosts keep their state; bound by the application (null keeps it for the session only).</summary>
    public static IAppSettings? Settings { get; set; }

    private string? _settingsKey;

    public ToolBarStripHost()
    {
        Content = Strip;
        Focusable = false;
    }

    public ToolBarStrip Strip { get; } = new();

    /// <summary>Whether the strip is shown; <see cref="UpdateStripVisibility"/> applies it.</summary>
    public bool ShowToolBar { get; set; } = true;

    /// <summary>Shows or hides the strip as <see cref="ShowToolBar"/> says.</summary>
    public void UpdateStripVisibility() => Strip.Visibility = ShowToolBar ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Binds the host to a view's settings (user name of the view, else its class) and restores
    /// <see cref="ShowToolBar"/>; with nothing stored it is <paramref name="defaultShowToolBar"/> (null: shown).
    /// </summary>
    public void Initialize(string settingsPrefix, string viewClassName, bool? defaultShowToolBar = null)
    {
        _settingsKey = $"ToolBar.{(string.IsNullOrWhiteSpace(settingsPrefix) ? viewClassName : settingsPrefix)}.Visible";
        string? stored = Settings?.GetString(_settingsKey);
        ShowToolBar = string.IsNullOrEmpty(stored) ? defaultShowToolBar ?? true : stored != "false";
        UpdateStripVisibility();
    }

    /// <summary>Stores <see cref="ShowToolBar"/> under the key given to <see cref="Initialize"/>.</summary>
    public void SaveLayout()
    {
        if (_settingsKey is not null)
            Settings?.SetString(_settingsKey, ShowToolBar ? "true" : "false");
    }
}
