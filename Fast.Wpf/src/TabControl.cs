using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// Themed tab control: folder-style tabs (<see cref="FolderTabChrome"/>) on top of a rounded page
/// (<see cref="PageFrame"/>) whose border opens under the selected tab.
/// </summary>
public class TabControl : System.Windows.Controls.TabControl, IFastAttachable<TabControl>
{
    private readonly ThemePalette _palette = new();
    private readonly ChromeProviderSupport _hooks;

    public TabControl()
    {
        // The template is set before the first ApplyChrome. PageFrame stays null until
        // OnApplyTemplate runs, so the call there repeats ApplyChrome to colour the page border.
        Template = CreateTemplate();
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        ApplyChrome();
    }

    /// <summary>The page border under the tabs; the selected tab cuts its gap into it.</summary>
    public ContinuousRoundedBorder? PageFrame { get; private set; }

    public TabControl Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // "ContentPanel" must match the name given to the page in CreateTemplate. If the names
        // differ, PageFrame stays null and the page border never gets theme colours.
        PageFrame = GetTemplateChild("ContentPanel") as ContinuousRoundedBorder;
        ApplyChrome();
    }

    /// <summary>
    /// Items that are not tab items are wrapped in the themed TabItem, so they get the folder
    /// chrome and the resource-keyed colours.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride() => new TabItem();

    /// <summary>
    /// A stock TabItem is used as it is. ApplyChrome only touches this namespace's TabItem, so a
    /// stock tab gets no header translation and no resource-keyed colours.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item) => item is System.Windows.Controls.TabItem;

    /// <summary>Re-reads the theme: page, border and tab colours.</summary>
    public void ApplyChrome()
    {
        // Providers from attached services win over the static ChromeControl ones. When both are
        // null, the palette keeps its previous provider.
        if ((_hooks.Themes ?? ChromeControl.Themes) is { } themes)
            _palette.Theme = themes;
        if ((_hooks.Layouts ?? ChromeControl.Layouts) is { } layouts)
            _palette.Layout = layouts;
        // Invalidate runs even when no provider was reassigned, so colours are read again from the
        // current providers.
        _palette.Invalidate();
        Background = _palette.Brush(ThemeKeys.Background);
        Foreground = _palette.Brush(ThemeKeys.Foreground);
        BorderBrush = _palette.Brush(ThemeKeys.BorderColor);
        FontSize = _palette.FontSize;
        // The tab items bind to these keys with SetResourceReference, so updating the entries here
        // recolours every tab without touching each one.
        Resources[TabItem.SelectedBackgroundKey] = _palette.Brush(ThemeKeys.Background);
        Resources[TabItem.BackgroundKey] = _palette.Brush(ThemeKeys.HeaderBackground);
        Resources[TabItem.ForegroundKey] = _palette.Brush(ThemeKeys.HeaderForeground);
        var languages = _hooks.Languages ?? ChromeControl.Languages;
        foreach (var item in Items.OfType<TabItem>())
        {
            // The header changes only when the translation is non-empty and differs from the key.
            // Otherwise the current Header stays, including an earlier translation.
            if (!string.IsNullOrEmpty(item.HeaderKey) && languages?.Translate(item.HeaderKey, LocalizedField.Title) is { Length: > 0 } text && text != item.HeaderKey)
                item.Header = text;
        }

        // PageFrame is null until the template has been applied.
        if (PageFrame != null)
        {
            PageFrame.Background = Background;
            PageFrame.BorderBrush = BorderBrush;
        }
    }

    private static ControlTemplate CreateTemplate()
    {
        var template = new ControlTemplate(typeof(System.Windows.Controls.TabControl));
        var root = new FrameworkElementFactory(typeof(DockPanel));
        root.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        var strip = new FrameworkElementFactory(typeof(TabPanel)) { Name = "HeaderPanel" };
        strip.SetValue(DockPanel.DockProperty, Dock.Top);
        strip.SetValue(Panel.IsItemsHostProperty, true);
        // A ZIndex of 1 draws the strip above the page, so the selected tab, pulled down one
        // pixel, covers the page border.
        strip.SetValue(Panel.ZIndexProperty, 1);
        strip.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 2, 8, 0));
        strip.SetValue(System.Windows.Input.KeyboardNavigation.TabIndexProperty, 1);
        root.AppendChild(strip);

        var page = new FrameworkElementFactory(typeof(ContinuousRoundedBorder)) { Name = "ContentPanel" };
        page.SetValue(ContinuousRoundedBorder.BorderThicknessProperty, 1.0);
        page.SetValue(ContinuousRoundedBorder.CornerRadiusProperty, 6.0);
        page.SetValue(ContinuousRoundedBorder.GapEdgeProperty, Fast.Wpf.TabStripPlacement.Top);
        // PART_SelectedContentHost is the part name the base TabControl uses to host the selected
        // content.
        var content = new FrameworkElementFactory(typeof(ContentPresenter)) { Name = "PART_SelectedContentHost" };
        content.SetValue(ContentPresenter.ContentSourceProperty, "SelectedContent");
        // The control's Padding becomes the inner margin of the page.
        content.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(Control.PaddingProperty));
        page.AppendChild(content);
        root.AppendChild(page);

        template.VisualTree = root;
        return template;
    }
}

/// <summary>A folder tab of <see cref="TabControl"/>.</summary>
public class TabItem : System.Windows.Controls.TabItem
{
    internal static readonly object BackgroundKey = new();
    internal static readonly object SelectedBackgroundKey = new();
    internal static readonly object ForegroundKey = new();

    /// <summary>Localization key of the header; the tab control shows its translation when there is one.</summary>
    public string? HeaderKey { get; set; }

    public TabItem()
    {
        Template = CreateTemplate();
        // The tab is pulled one pixel over the page so its tails meet the page border.
        Margin = new Thickness(0, 0, 2, -1);
        SetResourceReference(BackgroundProperty, BackgroundKey);
        SetResourceReference(ForegroundProperty, ForegroundKey);
    }

    protected override void OnSelected(RoutedEventArgs e)
    {
        base.OnSelected(e);
        // The selected tab takes the page background and rises above its neighbours, so it reads
        // as part of the page.
        SetResourceReference(BackgroundProperty, SelectedBackgroundKey);
        Panel.SetZIndex(this, 1);
    }

    protected override void OnUnselected(RoutedEventArgs e)
    {
        base.OnUnselected(e);
        SetResourceReference(BackgroundProperty, BackgroundKey);
        // An unselected tab returns to the header background and the base z-order.
        Panel.SetZIndex(this, 0);
    }

    private static ControlTemplate CreateTemplate()
    {
        var template = new ControlTemplate(typeof(System.Windows.Controls.TabItem));
        var chrome = new FrameworkElementFactory(typeof(FolderTabChrome));
        chrome.SetValue(FolderTabChrome.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        chrome.SetValue(FolderTabChrome.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
        chrome.SetValue(FolderTabChrome.BorderThicknessProperty, 1.0);
        chrome.SetValue(FolderTabChrome.CornerRadiusProperty, 6.0);
        chrome.SetValue(FolderTabChrome.ScoopRadiusProperty, 4.0);
        chrome.SetValue(FolderTabChrome.PlacementProperty, Fast.Wpf.TabStripPlacement.Top);
        // Only the selected tab is drawn as joined to the page, because connection follows
        // IsSelected.
        chrome.SetValue(FolderTabChrome.IsFolderConnectedProperty, new TemplateBindingExtension(IsSelectedProperty));
        var header = new FrameworkElementFactory(typeof(ContentPresenter));
        header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
        header.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        header.SetValue(FrameworkElement.MarginProperty, new Thickness(10, 4, 10, 5));
        header.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        header.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        chrome.AppendChild(header);
        template.VisualTree = chrome;
        return template;
    }
}
