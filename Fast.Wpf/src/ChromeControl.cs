/*
 * Applies theme, layout, language and UI zoom to derived controls, taking each provider from the
 * instance first and the class statics second. The zoom is applied as one shared ScaleTransform on
 * the control's layout, and every ScrollBar found inside is given the inverse scale so it keeps
 * its normal size. A ChromeProviderSupport instance owns the event subscriptions and calls
 * ApplyChrome whenever a provider or the static set changes. Subscriptions are made on Loaded and
 * dropped on Unloaded. ChromeMenuItem builds a MenuItem control template in code once and caches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// Business-control base. Global themes, languages, layouts, and the UI-zoom
/// <i>capability</i> are provided by class bindings
/// (<see cref="ChromeControl.Bind"/>); <see cref="BindProviders"/> stores explicit
/// per-instance overrides. <see cref="ZoomTransform"/> is the zoom policy's render target.
/// </summary>
public abstract class ChromeControl : UserControl, IFastAttachable<ChromeControl>
{
    /// <summary>
    /// Defaults to true; any change reruns ApplyChrome, which switches the transform between the
    /// snapped zoom and 1.0.
    /// </summary>
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(
            nameof(AllowUiZoom),
            typeof(bool),
            typeof(ChromeControl),
            new PropertyMetadata(defaultValue: true, static (d, _) =>
            {
                if (d is ChromeControl control)
                    control.ApplyChrome();
            }));

    /// <summary>
    /// One instance for the control's lifetime, mutated in place by ApplyChrome, so anything
    /// holding ZoomTransform always sees the current scale.
    /// </summary>
    private readonly ScaleTransform _zoomTransform = new(1.0, 1.0);
    /// <summary>
    /// Holds the per-instance providers and their event subscriptions; its callback is ApplyChrome.
    /// </summary>
    private readonly ChromeProviderSupport _hooks;
    /// <summary>
    /// Loaded can fire more than once, so this flag keeps LayoutUpdated subscribed at most once.
    /// </summary>
    private bool _layoutHooked;

    protected ChromeControl()
    {
        // ChromeControl is a styling/layout hook for its authored Content, not an
        // interactive widget: its outer UserControl frame would otherwise capture
        // keyboard focus before the content can. Non-focusable keeps Tab
        // focus semantics honest without touching the derived control libraries.
        //
        // The transform stays attached from construction.
        Focusable = false;
        LayoutTransform = _zoomTransform;
        // Built with this control's Dispatcher so provider events raised on other threads are
        // marshalled back before ApplyChrome runs.
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        Loaded += (_, _) =>
        {
            // Fills only provider slots that are still null, so values from BindProviders survive.
            // It also re-subscribes after a previous Unloaded.
            _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);
            ApplyChrome();
            // ScrollBar chrome is often discovered only after this ChromeControl enters
            // the live visual tree, can be rebuilt by virtualization, and can change
            // its applied chrome AFTER the first compensation pass. Content swaps also
            // need a layout pass before the new ScrollBars exist.
            // Keep zoom state immutable and compensation idempotent: one Loaded-priority
            // pass after load plus cheap post-layout checks while Loaded cover that
            // lifecycle without a standing animation/timer.
            Dispatcher.BeginInvoke(new Action(() => CompensateScrollBarZoom(_zoomTransform.ScaleX)), DispatcherPriority.Loaded);
            if (!_layoutHooked)
            {
                LayoutUpdated += OnLayoutUpdatedCompensateScrollBars;
                _layoutHooked = true;
            }
        };
        // Drops the layout handler and every provider subscription, so long-lived providers stop
        // calling back into a control that is out of the tree.
        Unloaded += (_, _) =>
        {
            if (_layoutHooked)
            {
                LayoutUpdated -= OnLayoutUpdatedCompensateScrollBars;
                _layoutHooked = false;
            }
            // The provider fields stay set, so the next Loaded re-subscribes to the same
            // providers.
            _hooks.Detach();
        };
    }

    /// <summary>
    /// Runs after every layout pass. It stays cheap because CompensateScrollBarZoom skips bars that
    /// already carry the target scale.
    /// </summary>
    private void OnLayoutUpdatedCompensateScrollBars(object? sender, EventArgs e) =>
        CompensateScrollBarZoom(_zoomTransform.ScaleX);

    /// <summary>
    /// Called by ApplyChrome after Palette and the zoom transform are updated and before the
    /// ScrollBars are compensated.
    /// </summary>
    protected abstract void OnApplyChrome();

    protected ThemePalette Palette { get; } = new();

    /// <summary>
    /// The effective zoom scale transform. Derived controls may read this
    /// transform, but should not replace or freeze it.
    /// </summary>
    protected ScaleTransform ZoomTransform => _zoomTransform;

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty)!;
        set => SetValue(AllowUiZoomProperty, value);
    }

    /// <summary>
    /// Class-wide providers shared by all instances; they are used where an instance has no
    /// provider of its own.
    /// </summary>
    public static IThemeProvider? Themes { get; set; }

    public static ILanguageProvider? Languages { get; set; }

    public static ILayoutProvider? Layouts { get; set; }

    public static UiZoom? Zoom { get; set; }

    /// <summary>
    /// Only non-null arguments overwrite the statics, so Bind(zoom: z) leaves the themes, languages
    /// and layouts untouched. The notification makes every attached instance rerun ApplyChrome on
    /// its own dispatcher.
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
    /// Set unhooks the previous providers before storing these. ApplyChrome then runs at once
    /// rather than waiting for a provider event.
    /// </summary>
    protected void BindProviders(IThemeProvider themes, ILanguageProvider languages, ILayoutProvider layouts, UiZoom zoom)
    {
        _hooks.Set(themes, languages, layouts, zoom);
        ApplyChrome();
    }

    /// <summary>
    /// Returns this so the call can be chained; a null services argument throws.
    /// </summary>
    public ChromeControl Attach(FastServices services)
    {
        ArgumentNullException.ThrowIfNull(services);
        BindProviders(services.Themes, services.Languages, services.Layouts, services.Zoom);
        return this;
    }

    /// <summary>
    /// Per-instance providers win over the statics. Palette keeps its previous provider when both
    /// are null. Zoom falls back to UiZoom.Current, so it is never null. With AllowUiZoom false the
    /// scale is 1.0 whatever the zoom value, and the ScrollBars are reset to Identity.
    /// </summary>
    public virtual void ApplyChrome()
    {
        _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);
        var themes = _hooks.Themes ?? Themes;
        var layouts = _hooks.Layouts ?? Layouts;
        var zoom = _hooks.Zoom ?? Zoom ?? UiZoom.Current;
        if (themes is not null) Palette.Theme = themes;
        if (layouts is not null) Palette.Layout = layouts;
        Palette.Invalidate();
        var effectiveZoom = AllowUiZoom ? UiZoom.Snap(zoom.Value) : 1.0;
        _zoomTransform.ScaleX = effectiveZoom;
        _zoomTransform.ScaleY = effectiveZoom;
        OnApplyChrome();
        CompensateScrollBarZoom(effectiveZoom);
    }

    /// <summary>
    /// Counter-scales each ScrollBar. For zoom 1.25 the target is 0.8, so a bar inside the
    /// 1.25-scaled content renders at 1.25 × 0.8 = 1.0. A zoom at or below 0.000001, including zero
    /// or a negative value, uses 1.0 and avoids dividing by zero.
    /// </summary>
    private void CompensateScrollBarZoom(double zoom)
    {
        var target = zoom > 0.000001 ? 1.0 / zoom : 1.0;
        foreach (var scrollBar in EnumerateVisualDescendants<ScrollBar>(this))
        {
            // Skips bars already at the target, so repeated LayoutUpdated calls don't assign a new
            // transform, invalidate layout and keep the pass looping.
            if (scrollBar.LayoutTransform is ScaleTransform transform
                && Math.Abs(transform.ScaleX - target) < 0.000000001
                && Math.Abs(transform.ScaleY - target) < 0.000000001)
            {
                continue;
            }

            // A target of 1.0 uses the shared Identity transform instead of allocating a
            // ScaleTransform.
            scrollBar.LayoutTransform = Math.Abs(target - 1.0) < 0.000000001
                ? Transform.Identity
                : new ScaleTransform(target, target);
        }
    }

    /// <summary>
    /// Lazy depth-first, pre-order walk of the visual tree. Matches nested inside other matches are
    /// also yielded. Content hosted in a Popup sits in a separate visual tree and is not reached.
    /// </summary>
    private static IEnumerable<T> EnumerateVisualDescendants<T>(DependencyObject root)
        where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is T typed)
                yield return typed;

            foreach (var descendant in EnumerateVisualDescendants<T>(child))
                yield return descendant;
        }
    }

    /// <summary>
    /// Returns the fallback for a null or empty key, when no language provider exists, or when the
    /// translation is empty. A translation equal to the key (ordinal comparison) also counts as
    /// missing: key "Save" returning "Save" yields the fallback. The lookup always uses
    /// LocalizedField.Title.
    /// </summary>
    protected string Translate(string key, string fallback)
    {
        if (string.IsNullOrEmpty(key))
            return fallback;
        var languages = _hooks.Languages ?? Languages;
        if (languages is null)
            return fallback;
        var translated = languages.Translate(key, LocalizedField.Title);
        return !string.IsNullOrEmpty(translated)
            && !string.Equals(translated, key, StringComparison.Ordinal)
                ? translated
                : fallback;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Only IsEnabled changes reach ApplyDisabledLook; the base handler runs first so normal
        // property behaviour is kept.
        if (ReferenceEquals(e.Property, IsEnabledProperty))
            ApplyDisabledLook();
    }

    protected virtual void ApplyDisabledLook()
    {
        // Derived controls may handle IsEnabled themselves; DimWhenDisabled provides the
        // flat opacity + cursor treatment for anything that wants the same dim read.
    }

    /// <summary>
    /// Enabled gives opacity 1.0 and enabledCursor, or Hand when that is null. Disabled gives
    /// disabledOpacity (0.45 by default) and the Arrow cursor.
    /// </summary>
    protected void DimWhenDisabled(double disabledOpacity = 0.45, Cursor? enabledCursor = null)
    {
        Opacity = IsEnabled ? 1.0 : disabledOpacity;
        Cursor = IsEnabled ? enabledCursor ?? Cursors.Hand : Cursors.Arrow;
    }
}

/// <summary>Shared dark chrome menu-row template for library MenuItems.</summary>
internal static class ChromeMenuItem
{
    /// <summary>
    /// Built on the first SubmenuTemplate call and returned unchanged afterwards.
    /// </summary>
    private static ControlTemplate? _submenuTemplate;

    /// <summary>
    /// The root Grid holds the row Border "Bd" and the submenu popup "PART_Popup". The row has
    /// columns for the icon, header, gesture text and a submenu arrow, and triggers hide or show
    /// parts by item state.
    /// </summary>
    public static ControlTemplate SubmenuTemplate()
    {
        if (_submenuTemplate is not null) return _submenuTemplate;

        var cp = new ControlTemplate(typeof(MenuItem));

        // Root: the menu row plus its submenu popup.
        var root = new FrameworkElementFactory(typeof(Grid));
        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "Bd";
        border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
        // Row visuals bind to the templated MenuItem, so styles and setters on the item drive the
        // row's look.
        border.SetBinding(Border.BackgroundProperty, Templated(nameof(MenuItem.Background)));
        border.SetBinding(Border.BorderBrushProperty, Templated(nameof(MenuItem.BorderBrush)));
        border.SetBinding(Border.BorderThicknessProperty, Templated(nameof(MenuItem.BorderThickness)));
        border.SetBinding(Border.PaddingProperty, Templated(nameof(MenuItem.Padding)));

        var rowGrid = new FrameworkElementFactory(typeof(Grid));
        // A FrameworkElementFactory cannot add ColumnDefinitions, so AddRowColumns creates the
        // columns when each row Grid loads.
        rowGrid.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(AddRowColumns));

        var icon = new FrameworkElementFactory(typeof(ContentPresenter));
        icon.Name = "Icon";
        icon.SetValue(Grid.ColumnProperty, 0);
        icon.SetValue(FrameworkElement.WidthProperty, 20.0);
        icon.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
        icon.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        icon.SetBinding(ContentPresenter.ContentProperty, Templated(nameof(MenuItem.Icon)));
        icon.SetBinding(TextElement.ForegroundProperty, Templated(nameof(MenuItem.Foreground)));

        var header = new FrameworkElementFactory(typeof(ContentPresenter));
        header.Name = "HeaderHost";
        header.SetValue(Grid.ColumnProperty, 1);
        header.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // Lets an underscore in the header text mark the access key.
        header.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        header.SetBinding(ContentPresenter.ContentProperty, Templated(nameof(MenuItem.Header)));
        header.SetBinding(ContentPresenter.ContentTemplateProperty, Templated(nameof(MenuItem.HeaderTemplate)));
        header.SetBinding(TextElement.ForegroundProperty, Templated(nameof(MenuItem.Foreground)));

        var gesture = new FrameworkElementFactory(typeof(TextBlock));
        gesture.Name = "InputGestureText";
        gesture.SetValue(Grid.ColumnProperty, 2);
        gesture.SetValue(FrameworkElement.MarginProperty, new Thickness(16, 0, 0, 0));
        gesture.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        gesture.SetValue(UIElement.OpacityProperty, 0.85);
        gesture.SetBinding(TextBlock.TextProperty, Templated(nameof(MenuItem.InputGestureText)));
        gesture.SetBinding(TextBlock.ForegroundProperty, Templated(nameof(MenuItem.Foreground)));

        var arrow = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path));
        arrow.Name = "SubmenuArrow";
        arrow.SetValue(Grid.ColumnProperty, 3);
        arrow.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 0, 0, 0));
        arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        arrow.SetValue(FrameworkElement.WidthProperty, 5.0);
        arrow.SetValue(FrameworkElement.HeightProperty, 8.0);
        arrow.SetValue(System.Windows.Shapes.Path.DataProperty, Geometry.Parse("M 0,0 L 5,4 L 0,8 Z"));
        arrow.SetValue(System.Windows.Shapes.Shape.StretchProperty, System.Windows.Media.Stretch.Uniform);
        // Hidden by default; the HasItems trigger shows the arrow only on items with children.
        arrow.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        arrow.SetBinding(System.Windows.Shapes.Shape.FillProperty, Templated(nameof(MenuItem.Foreground)));

        rowGrid.AppendChild(icon);
        rowGrid.AppendChild(header);
        rowGrid.AppendChild(gesture);
        rowGrid.AppendChild(arrow);
        border.AppendChild(rowGrid);

        var popup = new FrameworkElementFactory(typeof(Popup));
        // MenuItem looks up its submenu popup by this part name. IsOpen is bound TwoWay so a close
        // made by the popup flows back into IsSubmenuOpen.
        popup.Name = "PART_Popup";
        popup.SetValue(Popup.PlacementProperty, PlacementMode.Right);
        popup.SetValue(Popup.AllowsTransparencyProperty, true);
        popup.SetValue(UIElement.FocusableProperty, false);
        popup.SetBinding(Popup.IsOpenProperty, Templated(nameof(MenuItem.IsSubmenuOpen), BindingMode.TwoWay));

        var popupBorder = new FrameworkElementFactory(typeof(Border));
        popupBorder.Name = "SubMenuBorder";
        popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        popupBorder.SetValue(Border.PaddingProperty, new Thickness(2));
        popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        popupBorder.SetBinding(Border.BackgroundProperty, Templated(nameof(MenuItem.Background)));
        popupBorder.SetBinding(Border.BorderBrushProperty, Templated(nameof(MenuItem.BorderBrush)));

        var stack = new FrameworkElementFactory(typeof(StackPanel));
        stack.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
        // Child MenuItems are generated into this panel inside the popup.
        stack.SetValue(Panel.IsItemsHostProperty, true);
        popupBorder.AppendChild(stack);
        popup.AppendChild(popupBorder);

        root.AppendChild(border);
        root.AppendChild(popup);
        cp.VisualTree = root;

        // Collapse the gesture cell when there is no accelerator text so such rows
        // do not keep dead padding.
        var gestureNull = new Trigger { Property = MenuItem.InputGestureTextProperty, Value = null! };
        gestureNull.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, targetName: "InputGestureText"));
        cp.Triggers.Add(gestureNull);
        var gestureEmpty = new Trigger { Property = MenuItem.InputGestureTextProperty, Value = string.Empty };
        gestureEmpty.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed, targetName: "InputGestureText"));
        cp.Triggers.Add(gestureEmpty);
        var hasItems = new Trigger { Property = ItemsControl.HasItemsProperty, Value = true };
        hasItems.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, targetName: "SubmenuArrow"));
        cp.Triggers.Add(hasItems);
        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        // Dims the whole item to 0.45, the same default DimWhenDisabled uses.
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
        cp.Triggers.Add(disabled);

        _submenuTemplate = cp;
        return cp;
    }

    /// <summary>
    /// Loaded can fire again for the same Grid, so an existing column set is left alone to avoid
    /// duplicates. The shared size group aligns icon widths across items only where an ancestor
    /// enables Grid.IsSharedSizeScope. The star column gives the header the remaining width.
    /// </summary>
    private static void AddRowColumns(object sender, RoutedEventArgs e)
    {
        if (sender is not Grid grid || grid.ColumnDefinitions.Count > 0) return;
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "MenuItemIconColumnGroup" });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // gesture
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); // submenu arrow
    }

    /// <summary>
    /// Binds to the named property of the templated parent; one-way unless a mode is passed.
    /// </summary>
    private static Binding Templated(string path, BindingMode mode = BindingMode.OneWay) =>
        new(path) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Mode = mode };
}
