using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>The themed check box (a <see cref="LabeledBoolCheck"/> under the name forms use).</summary>
public sealed class CheckBox : LabeledBoolCheck
{
}

/// <summary>Themed push button.</summary>
public sealed class Button : System.Windows.Controls.Button, IFastAttachable<Button>
{
    /// <summary>
    /// Changing the flag reapplies chrome, so the zoom switches at once.
    /// </summary>
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(Button), new PropertyMetadata(true, (d, _) => ((Button)d).ApplyChrome()));

    private readonly ChromeProviderSupport _hooks;
    private readonly ThemePalette _palette = new();
    private readonly ScaleTransform _zoom = new(1, 1);

    public Button()
    {
        // The chrome template replaces the stock button look so ChromeButton.Apply's brushes are
        // shown.
        Template = ChromeButton.Template();
        LayoutTransform = _zoom;
        Cursor = System.Windows.Input.Cursors.Hand;
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        ApplyChrome();
    }

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty);
        set => SetValue(AllowUiZoomProperty, value);
    }

    /// <summary>Plain-text tooltip.</summary>
    public string? ToolTipText
    {
        // Returns null when the tooltip holds something other than a string.
        get => ToolTip as string;
        set => ToolTip = value;
    }

    /// <summary>Drawn in the selection colour.</summary>
    public bool IsAccent { get; set; }

    public Button Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    public void ApplyChrome()
    {
        // Returns until the constructor has assigned _hooks.
        if (_hooks is null)
            return;
        ChromeTheming.Resolve(_palette, _hooks);
        // The default (Enter) button is drawn like an accent button even when IsAccent is false.
        ChromeButton.Apply(this, _palette, IsAccent || IsDefault);
        var zoom = AllowUiZoom ? UiZoom.Snap((_hooks.Zoom ?? ChromeControl.Zoom ?? UiZoom.Current).Value) : 1.0;
        _zoom.ScaleX = _zoom.ScaleY = zoom;
    }
}

/// <summary>Themed drop-down list (not editable).</summary>
public sealed class ComboBox : ChromeControl, IFastAttachable<ComboBox>
{
    /// <summary>
    /// The wrapped stock combo box; this control only forwards its members and themes it.
    /// </summary>
    private readonly System.Windows.Controls.ComboBox _inner = new() { VerticalContentAlignment = VerticalAlignment.Center };

    public ComboBox()
    {
        _inner.Template = ChromeComboBox.Template();
        // Re-raised with this wrapper as the sender, so handlers see the themed control and not
        // the inner one.
        _inner.SelectionChanged += (_, e) => SelectionChanged?.Invoke(this, e);
        ComboDropDownSizer.Attach(_inner);
        // The wrapper does not take focus, so keyboard focus goes to the inner combo box.
        Focusable = false;
        Content = _inner;
        ApplyChrome();
    }

    public event SelectionChangedEventHandler? SelectionChanged;

    public IEnumerable? ItemsSource
    {
        get => _inner.ItemsSource;
        set => _inner.ItemsSource = value;
    }

    public ItemCollection Items => _inner.Items;

    public object? SelectedItem
    {
        get => _inner.SelectedItem;
        set => _inner.SelectedItem = value;
    }

    public int SelectedIndex
    {
        get => _inner.SelectedIndex;
        set => _inner.SelectedIndex = value;
    }

    public string? DisplayMemberPath
    {
        get => _inner.DisplayMemberPath;
        set => _inner.DisplayMemberPath = value;
    }

    public new ComboBox Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    protected override void OnApplyChrome()
    {
        var (fill, text) = InputChrome.Brushes(Palette);
        var selection = Palette.Brush(ThemeKeys.SelectionColor);
        var selectionText = ChromeSystemColors.ContrastOf(Palette, ThemeKeys.SelectionColor);
        _inner.Background = fill;
        _inner.Foreground = text;
        _inner.BorderBrush = InputChrome.BorderBrush(Palette);
        _inner.FontSize = Palette.FontSize;
        // Written into the inner box's own resources so its drop-down and stock item parts pick up
        // theme colours.
        ChromeSystemColors.ApplyWindowChrome(_inner.Resources, fill, text, InputChrome.BorderBrush(Palette), selection, selectionText);
        _inner.ItemContainerStyle = ChromeSystemColors.CreateComboBoxItemStyle(fill, text, selection, selectionText);
        ComboDropDownSizer.ApplyDropDownSurface(_inner, fill, text);
    }

    /// <summary>
    /// Passes 0.45 and the arrow cursor to the base dimming used while disabled.
    /// </summary>
    protected override void ApplyDisabledLook() => DimWhenDisabled(0.45, System.Windows.Input.Cursors.Arrow);
}

/// <summary>Themed progress bar (selection colour on the input fill).</summary>
public sealed class ProgressBar : System.Windows.Controls.ProgressBar, IFastAttachable<ProgressBar>
{
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(ProgressBar), new PropertyMetadata(true, (d, _) => ((ProgressBar)d).ApplyChrome()));

    private readonly ChromeProviderSupport _hooks;
    private readonly ThemePalette _palette = new();

    public ProgressBar()
    {
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        ApplyChrome();
    }

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty);
        set => SetValue(AllowUiZoomProperty, value);
    }

    public ProgressBar Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    public void ApplyChrome()
    {
        // Returns until the constructor has assigned _hooks.
        if (_hooks is null)
            return;
        ChromeTheming.Resolve(_palette, _hooks);
        Foreground = _palette.Brush(ThemeKeys.SelectionColor);
        Background = InputChrome.Brushes(_palette).Background;
        BorderBrush = InputChrome.BorderBrush(_palette);
        // Only the height scales (ScaleX stays 1), so the bar's width still follows layout while
        // its thickness follows zoom.
        LayoutTransform = AllowUiZoom ? new ScaleTransform(1, UiZoom.Snap((_hooks.Zoom ?? ChromeControl.Zoom ?? UiZoom.Current).Value)) : Transform.Identity;
    }
}

/// <summary>Themed grid splitter (border colour, selection colour while dragged).</summary>
public sealed class GridSplitter : System.Windows.Controls.GridSplitter, IFastAttachable<GridSplitter>
{
    private readonly ChromeProviderSupport _hooks;
    private readonly ThemePalette _palette = new();

    public GridSplitter()
    {
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        // The palette holds the brushes from the last ApplyChrome, so a drag shows the current
        // theme's selection colour and ending it restores the border colour.
        DragStarted += (_, _) => Background = _palette.Brush(ThemeKeys.SelectionColor);
        DragCompleted += (_, _) => Background = _palette.Brush(ThemeKeys.BorderColor);
        ApplyChrome();
    }

    public GridSplitter Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    public void ApplyChrome()
    {
        // Returns until the constructor has assigned _hooks.
        if (_hooks is null)
            return;
        ChromeTheming.Resolve(_palette, _hooks);
        Background = _palette.Brush(ThemeKeys.BorderColor);
    }
}

/// <summary>Resolves a palette from per-instance providers, else the class statics.</summary>
internal static class ChromeTheming
{
    /// <summary>
    /// A per-instance provider wins over the ChromeControl static; when both are null the palette
    /// keeps its earlier theme or layout. Invalidate runs either way.
    /// </summary>
    public static void Resolve(ThemePalette palette, ChromeProviderSupport hooks)
    {
        if ((hooks.Themes ?? ChromeControl.Themes) is { } themes)
            palette.Theme = themes;
        if ((hooks.Layouts ?? ChromeControl.Layouts) is { } layouts)
            palette.Layout = layouts;
        palette.Invalidate();
    }
}

/// <summary>Binds the providers of a <see cref="FastServices"/> to every themed control class at once.</summary>
public static class Chrome
{
    public static void Bind(FastServices services)
    {
        // A null argument throws before any class static is changed.
        ArgumentNullException.ThrowIfNull(services);
        ChromeControl.Bind(services.Themes, services.Languages, services.Layouts, services.Zoom);
        MenuBar.Bind(services.Themes, services.Languages, services.Layouts, services.Zoom);
        StatusBarStrip.Bind(services.Themes, services.Languages, services.Layouts, services.Zoom);
        // ShellFrame takes no language provider.
        ShellFrame.Bind(services.Themes, services.Layouts, services.Zoom);
        PopupMenu.Bind(services.Themes, services.Languages, services.Layouts, services.Zoom);
        ToolBarStripHost.Settings = services.Settings;
    }
}
