/*
 * Wraps a window's existing content in a self-drawn chrome. Install moves the window's content
 * into a ShellFrame body under a caption bar that holds an icon, a title, an optional menu and
 * caption buttons. AttachHost switches the window to WindowStyle.None with a WindowChrome, so the
 * window still drags and resizes natively. ApplyChrome is the one full refresh: it takes theme,
 * layout and zoom from the per-frame hooks or the static providers, rescales every caption size by
 * the snapped zoom, repaints the brushes and pushes caption height and corner radius to the
 * WindowChrome. Window events and the two dependency properties feed into it or into the narrower
 * Sync methods, and a frame never given a host leaves its caption buttons inert.
 */
namespace Fast.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shell;

    using Fast.Config;

    // The WPF desktop-app shell: a window frame wrapping a custom caption. WPF's own WindowChrome owns the native
    // caption chrome (resize hit-testing included) while the window is WindowStyle=None, so the caption scales with
    // the UI zoom. Chrome colors are resolved through ThemePalette and the bound theme/layout providers.
    public sealed class ShellFrame : UserControl, IFastAttachable<ShellFrame>
    {
        /// <summary>
        /// Unzoomed caption height used when there is no menu; ApplyChrome switches to 30 when
        /// MenuContent is set, so only the constructor and AttachHost's first WindowChrome use this
        /// value directly.
        /// </summary>
        private const double BaseCaptionHeight = 24;
        private const double BaseCaptionButtonWidth = 40;
        private const double BaseIconSize = 14;
        private const double BaseCaptionGlyphSize = 10;
        /// <summary>
        /// Visual corner radius of the outer border and title bar; the WindowChrome gets the
        /// separate WindowChromeCornerRadius of 10. Both drop to 0 while maximized.
        /// </summary>
        private const double CornerRadiusValue = 8;
        private const double BorderThicknessValue = 1;
        private const double WindowChromeCornerRadius = 10;
        /// <summary>
        /// Private attached flag set on a Window by Install; together with the Content check it
        /// makes a second Install on the same window return the existing frame instead of nesting a
        /// new one.
        /// </summary>
        private static readonly DependencyProperty InstalledProperty = DependencyProperty.RegisterAttached(
            "Installed",
            typeof(bool),
            typeof(ShellFrame),
            new PropertyMetadata(false));

        public static readonly DependencyProperty MenuContentProperty = DependencyProperty.Register(
            nameof(MenuContent),
            typeof(UIElement),
            typeof(ShellFrame),
            new PropertyMetadata(null, OnMenuContentChanged));

        public static readonly DependencyProperty TitlePlacementProperty = DependencyProperty.Register(
            nameof(TitlePlacement),
            typeof(ShellTitlePlacement),
            typeof(ShellFrame),
            new PropertyMetadata(ShellTitlePlacement.BeforeMenu, OnTitlePlacementChanged));

        /// <summary>
        /// Resolves named brushes and the font size from whatever theme and layout ApplyChrome last
        /// assigned; it must be invalidated after each reassignment before brushes are read.
        /// </summary>
        private readonly ThemePalette _palette;
        /// <summary>
        /// Holds the theme, layout and zoom for this frame and gets ApplyChrome as its change
        /// callback; ApplyChrome prefers its values over the statics.
        /// </summary>
        private readonly ChromeProviderSupport _hooks;
        private readonly Border _outer;
        private readonly Grid _root;
        private readonly Border _titleBar;
        private readonly DockPanel _titleContent;
        private readonly StackPanel _leading;
        private readonly ContentPresenter _menuHost;
        private readonly Image _icon;
        private readonly TextBlock _title;
        private readonly Border _titleMenuSeparator;
        private readonly StackPanel _captionButtons;
        /// <summary>
        /// Only the buttons added through AddCaptionAction; minimize, maximize and close are kept
        /// in their own fields and restyled separately.
        /// </summary>
        private readonly List<System.Windows.Controls.Button> _captionActions;
        private readonly ContentPresenter _body;
        private readonly System.Windows.Controls.Button _minButton;
        private readonly System.Windows.Controls.Button _maxButton;
        private readonly System.Windows.Controls.Button _closeButton;
        /// <summary>
        /// Null until AttachHost runs, which only Install does; every host-dependent method checks
        /// it, so an unhosted frame ignores caption clicks and title, icon and state sync.
        /// </summary>
        private Window? _host;

        public ShellFrame()
        {
            _palette = new ThemePalette();
            _outer = new Border { BorderThickness = new Thickness(BorderThicknessValue), CornerRadius = new CornerRadius(CornerRadiusValue), SnapsToDevicePixels = true, UseLayoutRounding = true };
            _root = new Grid();
            _titleBar = new Border { Height = BaseCaptionHeight, SnapsToDevicePixels = true };
            _titleContent = new DockPanel();
            _leading = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 0, 0) };
            _menuHost = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 8, 0) };
            _icon = new Image { Width = BaseIconSize, Height = BaseIconSize, Margin = new Thickness(10, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center, Stretch = Stretch.Uniform };
            _title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 8, 0) };
            _titleMenuSeparator = new Border { Width = 1, Margin = new Thickness(4, 4, 8, 4), VerticalAlignment = VerticalAlignment.Stretch, MinHeight = 12, Visibility = Visibility.Collapsed };
            _captionButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            _captionActions = new List<System.Windows.Controls.Button>();
            _body = new ContentPresenter();

            Focusable = false;

            // ApplyChrome is passed as a lambda because it reads instance fields that are all
            // assigned before any provider change can fire.
            _hooks = new ChromeProviderSupport(Dispatcher, () => ApplyChrome());

            _minButton = CreateCaptionButton("\uE921", "Minimize");
            _maxButton = CreateCaptionButton("\uE922", "Maximize");
            _closeButton = CreateCaptionButton("\uE8BB", "Close");

            _closeButton.Click += (_, _) => _host?.Close();
            _minButton.Click += (_, _) => { if (_host is not null) _host.WindowState = WindowState.Minimized; };
            _maxButton.Click += (_, _) => ToggleMaximize();

            // Run before the title bar is assembled so _leading already holds the icon and title
            // when it is docked.
            RebuildLeading();

            DockPanel.SetDock(_leading, Dock.Left);
            DockPanel.SetDock(_captionButtons, Dock.Right);
            _captionButtons.Children.Add(_minButton);
            _captionButtons.Children.Add(_maxButton);
            _captionButtons.Children.Add(_closeButton);
            _titleContent.Children.Add(_leading);
            _titleContent.Children.Add(_captionButtons);
            // Added last, so with DockPanel's default LastChildFill it fills the gap between the
            // leading block and the buttons; a Transparent brush (unlike a null one) is
            // hit-testable, so clicks in that gap reach OnTitleBarMouseDown.
            _titleContent.Children.Add(new Border { Background = Brushes.Transparent });
            _titleBar.Child = _titleContent;
            _titleBar.MouseLeftButtonDown += OnTitleBarMouseDown;

            // The Auto row sizes to _titleBar, whose Height ApplyChrome sets, and the star row
            // gives the body everything below it.
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_titleBar, 0);
            Grid.SetRow(_body, 1);
            _root.Children.Add(_titleBar);
            _root.Children.Add(_body);
            _outer.Child = _root;
            Content = _outer;
            // Initial rounded corners for an unhosted frame; ApplyChrome replaces these with 0
            // when the host is maximized.
            _titleBar.CornerRadius = new CornerRadius(CornerRadiusValue, CornerRadiusValue, 0, 0);
            RoundedClip.ApplyTo(_titleBar, new CornerRadius(CornerRadiusValue, CornerRadiusValue, 0, 0));
            RoundedClip.ApplyTo(_outer, CornerRadiusValue);

            // Providers are resolved again on load because the statics may have been set or
            // replaced after construction.
            Loaded += (_, _) =>
            {
                _hooks.ResolveFromStatics(Themes, null, Layouts, Zoom);
                ApplyChrome();
            };

            // Detaching on unload stops provider changes from reaching a frame that is no longer
            // in the tree; Loaded resolves them again if it is shown later.
            Unloaded += (_, _) => _hooks.Detach();
        }

        public UIElement? MenuContent
        {
            get => (UIElement?)GetValue(MenuContentProperty);
            set => SetValue(MenuContentProperty, value);
        }

        public ShellTitlePlacement TitlePlacement
        {
            get => (ShellTitlePlacement)GetValue(TitlePlacementProperty);
            set => SetValue(TitlePlacementProperty, value);
        }

        /// <summary>
        /// Idempotent per window: a window already marked Installed whose Content is still a
        /// ShellFrame gets that frame back unchanged.
        /// </summary>
        public static ShellFrame Install(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            if (window.GetValue(InstalledProperty) is true && window.Content is ShellFrame existing)
                return existing;

            // Content that is not a UIElement (for example a plain string) becomes null here and
            // is not carried into the body.
            var original = window.Content as UIElement;
            // The content is detached from the window first because a WPF element can have only
            // one logical parent; assigning it to the body while the window still held it would
            // throw.
            window.Content = null;
            var frame = new ShellFrame();
            frame._body.Content = original;
            // The host is attached before the frame becomes window content, so the first
            // ApplyChrome already sees the window's state, title and icon.
            frame.AttachHost(window);
            window.Content = frame;
            window.SetValue(InstalledProperty, true);
            return frame;
        }

        public static ShellFrame Install(Window window, UIElement menuContent)
        {
            var frame = Install(window);
            // A null menu leaves any existing MenuContent in place rather than clearing it.
            if (menuContent is not null)
                frame.MenuContent = menuContent;

            return frame;
        }

        // Every ShellFrame consults these when resolving provider + zoom chains; Bind sets them and raises the change
        // signal once.
        public static IThemeProvider? Themes { get; set; }

        public static ILayoutProvider? Layouts { get; set; }

        public static UiZoom? Zoom { get; set; }

        /// <summary>
        /// Only non-null arguments replace the current statics, so Bind(zoom: z) keeps the existing
        /// theme and layout providers; the change notification is raised even when all three
        /// arguments are null.
        /// </summary>
        internal static void Bind(IThemeProvider? themes = null, ILayoutProvider? layouts = null, UiZoom? zoom = null)
        {
            if (themes is not null)
                Themes = themes;
            if (layouts is not null)
                Layouts = layouts;
            if (zoom is not null)
                Zoom = zoom;

            ChromeProviderSupport.NotifyProvidersChanged();
        }

        // Explicit service set for this frame.
        public ShellFrame Attach(FastServices services)
        {
            ArgumentNullException.ThrowIfNull(services);
            // Passes null for the same second slot that ResolveFromStatics also leaves null.
            _hooks.Set(services.Themes, null, services.Layouts, services.Zoom);
            ApplyChrome();
            return this;
        }

        // Overlays are appended to the chrome root spanning both rows, never into _body, so they cover the title bar
        // too. IsHitTestVisible/Visibility stay the caller's job — this only guarantees placement + z-order.
        public void AddOverlay(UIElement overlay)
        {
            ArgumentNullException.ThrowIfNull(overlay);
            // An overlay that already has a logical parent is ignored rather than moved, so
            // calling this twice with the same element adds it once.
            if (overlay is FrameworkElement fe && fe.Parent is not null)
                return;

            Grid.SetRow(overlay, 0);
            Grid.SetRowSpan(overlay, 2);
            // Int32.MaxValue puts the overlay above the title bar and body regardless of insertion
            // order; overlays added later at the same z-index still stack above earlier ones
            // because ties fall back to child order.
            Panel.SetZIndex(overlay, int.MaxValue);
            _root.Children.Add(overlay);
        }

        public System.Windows.Controls.Button AddCaptionAction(string glyph, string toolTip, Action? click = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(glyph);
            // A null tool tip becomes an empty string.
            var button = CreateCaptionButton(glyph, toolTip ?? "");
            if (click is not null)
                button.Click += (_, _) => click();

            _captionActions.Add(button);
            // Each new action is inserted at the current index of minimize, so actions keep their
            // call order to the left of the system buttons: starting from [min, max, close],
            // adding A gives [A, min, max, close] and then adding B gives [A, B, min, max, close].
            var minimizeIndex = _captionButtons.Children.IndexOf(_minButton);
            if (minimizeIndex < 0)
                _captionButtons.Children.Add(button);
            else
                _captionButtons.Children.Insert(minimizeIndex, button);

            // Runs the full refresh so the new button gets the zoomed size, brushes and hover
            // template straight away instead of its unzoomed defaults.
            ApplyChrome();
            return button;
        }

        public void ApplyChrome()
        {
            _hooks.ResolveFromStatics(Themes, null, Layouts, Zoom ?? UiZoom.Current);

            // Each value falls back from the frame's own hook to the static provider; zoom falls
            // back once more to UiZoom.Current, so it is never null here.
            var themes = _hooks.Themes ?? Themes;
            var layouts = _hooks.Layouts ?? Layouts;
            var zoom = _hooks.Zoom ?? Zoom ?? UiZoom.Current;
            if (themes is not null)
                _palette.Theme = themes;
            if (layouts is not null)
                _palette.Layout = layouts;
            _palette.Invalidate();

            // Snap the zoom before multiplying.
            var zoomValue = UiZoom.Snap(zoom.Value);
            // Example with a snapped zoom of 1.25: with a menu 30 × 1.25 = 37.5, and Math.Round's
            // default to-even rounding gives 38; without a menu 24 × 1.25 = 30.
            var captionHeight = Math.Round((MenuContent is null ? BaseCaptionHeight : 30) * zoomValue);
            var captionButtonWidth = Math.Round(BaseCaptionButtonWidth * zoomValue);
            var iconSize = Math.Round(BaseIconSize * zoomValue);
            // The glyph never drops below 9: at a zoom of 0.8 the base 10 would give 8, so 9 is
            // used.
            var captionGlyphSize = Math.Max(9, Math.Round(BaseCaptionGlyphSize * zoomValue));

            // No rounded corners when maximized.
            var maximized = _host?.WindowState == WindowState.Maximized;
            var cornerRadius = maximized ? 0 : CornerRadiusValue;
            var titleCornerRadius = maximized ? 0 : WindowChromeCornerRadius;

            var headerBrush = _palette.Brush("HeaderBackground");
            var captionForeground = _palette.Brush("HeaderForeground");
            var borderBrush = _palette.Brush("BorderColor");
            var selectionBrush = _palette.Brush("SelectionColor");
            var documentBackground = _palette.Brush("Background");

            // An active window gets the selection color as its border and an inactive one the
            // plain border color; SyncActiveChrome repeats only this step on activation changes.
            _outer.BorderBrush = (_host?.IsActive ?? false) ? selectionBrush : borderBrush;
            _outer.Background = Brushes.Transparent;
            _root.Background = documentBackground;
            // The window background is painted too, so the area behind the rounded, clipped
            // corners shows the document color rather than the window default.
            if (_host is not null) _host.Background = documentBackground;
            _outer.CornerRadius = new CornerRadius(cornerRadius);
            RoundedClip.ApplyTo(_outer, cornerRadius);
            _titleBar.CornerRadius = new CornerRadius(cornerRadius, cornerRadius, 0, 0);
            RoundedClip.ApplyTo(_titleBar, new CornerRadius(cornerRadius, cornerRadius, 0, 0));
            _titleBar.Background = headerBrush;
            _titleBar.Height = captionHeight;

            _title.Foreground = captionForeground;
            // One point below the palette font size, scaled, with an 11-point floor: a font size
            // of 12 at zoom 1 gives 11.
            _title.FontSize = Math.Max(11, (_palette.FontSize - 1) * zoomValue);
            _title.Margin = new Thickness(0, 0, Math.Round(6 * zoomValue), 0);
            _menuHost.Margin = new Thickness(Math.Round(2 * zoomValue), 0, Math.Round(6 * zoomValue), 0);
            _titleMenuSeparator.Margin = new Thickness(Math.Round(4 * zoomValue), Math.Round(4 * zoomValue), Math.Round(8 * zoomValue), Math.Round(4 * zoomValue));
            _titleMenuSeparator.Background = borderBrush;
            // The leading inset uses the unzoomed icon size as its base, so it is 14 at zoom 1 and
            // grows with the zoom.
            _leading.Margin = new Thickness(Math.Round(BaseIconSize * zoomValue), 0, 0, 0);
            _icon.Width = iconSize;
            _icon.Height = iconSize;
            _icon.Margin = new Thickness(0, 0, Math.Round(8 * zoomValue), 0);

            var hoverOverlay = _palette.Brush("HoverOverlay");
            var closeBackground = _palette.Brush("CaptionCloseBackground");
            var closeForeground = _palette.Brush("CaptionCloseForeground");
            foreach (var button in _captionActions)
                ApplyCaptionButtonChrome(button, headerBrush, captionForeground, borderBrush, false, captionButtonWidth, captionHeight, captionGlyphSize, hoverOverlay, closeBackground, closeForeground);
            ApplyCaptionButtonChrome(_minButton, headerBrush, captionForeground, borderBrush, false, captionButtonWidth, captionHeight, captionGlyphSize, hoverOverlay, closeBackground, closeForeground);
            ApplyCaptionButtonChrome(_maxButton, headerBrush, captionForeground, borderBrush, false, captionButtonWidth, captionHeight, captionGlyphSize, hoverOverlay, closeBackground, closeForeground);
            // Only the close button gets true, which selects its own hover background and
            // foreground in the template.
            ApplyCaptionButtonChrome(_closeButton, headerBrush, captionForeground, borderBrush, true, captionButtonWidth, captionHeight, captionGlyphSize, hoverOverlay, closeBackground, closeForeground);

            SyncMaximizeGlyph();
            SyncIcon();
            SyncTitle();
            SyncEmbeddedMenuChrome();
            // The WindowChrome gets the same rounded caption height as the visual title bar, so
            // the native drag region and the drawn strip stay the same size.
            SyncWindowChrome(captionHeight, titleCornerRadius);
        }

        private static void OnMenuContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ShellFrame frame)
                return;

            // The incoming element is taken off any previous parent first, because setting it as
            // _menuHost.Content while another element still owns it would throw.
            if (e.NewValue is UIElement incoming)
                DisconnectFromVisualParent(incoming);

            frame._menuHost.Content = e.NewValue;
            // Marking the menu hit-test-visible in chrome lets its clicks reach the menu instead
            // of being treated by WindowChrome as caption drags.
            if (e.NewValue is UIElement newValue)
                WindowChrome.SetIsHitTestVisibleInChrome(newValue, true);
            frame.RebuildLeading();
            frame.SyncEmbeddedMenuChrome();
            frame.ApplyChrome();
        }

        private static void OnTitlePlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ShellFrame frame)
                return;

            frame.RebuildLeading();
            frame.SyncTitle();
            frame.ApplyChrome();
        }

        /// <summary>
        /// Rebuilds the leading strip from scratch with the icon always first. Without a menu only
        /// the title follows. BeforeMenu puts the menu host and then the title, Hidden shows only
        /// the menu host, and any other placement shows title, separator, then menu host.
        /// </summary>
        private void RebuildLeading()
        {
            _leading.Children.Clear();
            _leading.Children.Add(_icon);

            if (MenuContent is null)
            {
                _title.Visibility = Visibility.Visible;
                _titleMenuSeparator.Visibility = Visibility.Collapsed;
                _leading.Children.Add(_title);
                return;
            }

            switch (TitlePlacement)
            {
                case ShellTitlePlacement.BeforeMenu:
                    _title.Visibility = Visibility.Visible;
                    _titleMenuSeparator.Visibility = Visibility.Collapsed;
                    _leading.Children.Add(_menuHost);
                    _leading.Children.Add(_title);
                    break;
                case ShellTitlePlacement.Hidden:
                    _title.Visibility = Visibility.Collapsed;
                    _titleMenuSeparator.Visibility = Visibility.Collapsed;
                    _leading.Children.Add(_menuHost);
                    break;
                default:
                    _title.Visibility = Visibility.Visible;
                    _titleMenuSeparator.Visibility = Visibility.Visible;
                    _leading.Children.Add(_title);
                    _leading.Children.Add(_titleMenuSeparator);
                    _leading.Children.Add(_menuHost);
                    break;
            }
        }

        /// <summary>
        /// Uses the logical Parent and clears only the slot that really holds this element, so a
        /// parent whose content is a different element is left untouched.
        /// </summary>
        private static void DisconnectFromVisualParent(UIElement element)
        {
            if (element is not FrameworkElement child)
                return;

            switch (child.Parent)
            {
                case Panel panel:
                    panel.Children.Remove(child);
                    break;
                case Decorator { Child: UIElement decoratorChild }:
                    if (ReferenceEquals(decoratorChild, element))
                        ((Decorator)child.Parent).Child = null;
                    break;
                case ContentControl { Content: UIElement contentControlValue }:
                    if (ReferenceEquals(contentControlValue, element))
                        ((ContentControl)child.Parent).Content = null;
                    break;
                case ContentPresenter { Content: UIElement contentPresenterValue }:
                    if (ReferenceEquals(contentPresenterValue, element))
                        ((ContentPresenter)child.Parent).Content = null;
                    break;
                case Border border when ReferenceEquals(border.Child, element):
                    border.Child = null;
                    break;
            }
        }

        private void SyncEmbeddedMenuChrome()
        {
            // Only a MenuBar gets the embedded caption settings; any other UIElement is shown as
            // given.
            if (_menuHost.Content is not MenuBar menuBar)
                return;

            menuBar.IsTitleBarEmbedded = true;
            menuBar.AllowUiZoom = true;
            menuBar.Margin = new Thickness(0);
            menuBar.Visibility = Visibility.Visible;
            menuBar.ApplyChrome();
            WindowChrome.SetIsHitTestVisibleInChrome(menuBar, true);
        }

        // Host wiring: OS non-client removal (WindowStyle=None), WPF's own WindowChrome as the chrome contract, plus the
        // shared work-area clamp + resize-handle behaviors.
        private void AttachHost(Window window)
        {
            _host = window;
            window.WindowStyle = WindowStyle.None;
            // CanResize is set explicitly because the native resize borders and the WindowChrome
            // ResizeBorderThickness only act on a resizable window.
            window.ResizeMode = ResizeMode.CanResize;
            // Installs a WindowChrome with base values right away, so the window has a caption
            // region even before ApplyChrome computes the zoomed height at the end of this method.
            SyncWindowChrome(BaseCaptionHeight, WindowChromeCornerRadius);
            MaximizeWorkArea.Attach(window);
            WindowResizeHitTest.Attach(window);
            // Activation changes only repaint the border brush through SyncActiveChrome rather
            // than running the full refresh.
            window.Activated += (_, _) => SyncActiveChrome();
            window.Deactivated += (_, _) => SyncActiveChrome();
            // A state change can add or remove the maximized layout, so both the glyph and the
            // full chrome are redone; SyncMaximizeGlyph also sets the outer border thickness,
            // which ApplyChrome does not.
            window.StateChanged += (_, _) =>
            {
                SyncMaximizeGlyph();
                ApplyChrome();
            };
            // Title and Icon are observed through property descriptors because Window raises no
            // change events for them. The handlers are removed when the window closes.
            EventHandler onTitleChanged = (_, _) => SyncTitle();
            EventHandler onIconChanged = (_, _) => SyncIcon();
            var titleDescriptor = DependencyPropertyDescriptor.FromProperty(Window.TitleProperty, typeof(Window));
            var iconDescriptor = DependencyPropertyDescriptor.FromProperty(Window.IconProperty, typeof(Window));
            titleDescriptor?.AddValueChanged(window, onTitleChanged);
            iconDescriptor?.AddValueChanged(window, onIconChanged);
            // The descriptors are unhooked on Closed because AddValueChanged keeps the handlers,
            // and with them this frame, reachable for as long as the window is.
            window.Closed += (_, _) =>
            {
                titleDescriptor?.RemoveValueChanged(window, onTitleChanged);
                iconDescriptor?.RemoveValueChanged(window, onIconChanged);
            };

            _hooks.ResolveFromStatics(Themes, null, Layouts, Zoom ?? UiZoom.Current);
            ApplyChrome();
        }

        /// <summary>
        /// A lighter refresh than ApplyChrome: it reloads only the theme and recomputes only the
        /// outer border brush.
        /// </summary>
        private void SyncActiveChrome()
        {
            if (_host is null)
                return;

            var themes = _hooks.Themes ?? Themes;
            if (themes is not null)
                _palette.Theme = themes;
            _palette.Invalidate();
            _outer.BorderBrush = _host.IsActive ? _palette.Brush("SelectionColor") : _palette.Brush("BorderColor");
        }

        private void SyncWindowChrome(double captionHeight, double cornerRadius)
        {
            if (_host is null)
                return;

            // Reuses the window's existing WindowChrome when one is set, so repeated calls update
            // a single instance.
            var windowChrome = WindowChrome.GetWindowChrome(_host) ?? new WindowChrome();
            windowChrome.CaptionHeight = captionHeight;
            windowChrome.CornerRadius = new CornerRadius(cornerRadius);
            windowChrome.GlassFrameThickness = new Thickness(0);
            // A 6-pixel band along each edge stays a native resize area even though the window has
            // no system border.
            windowChrome.ResizeBorderThickness = new Thickness(6);
            // With the system caption buttons off, the drawn minimize, maximize and close buttons
            // are the only caption controls.
            windowChrome.UseAeroCaptionButtons = false;
            WindowChrome.SetWindowChrome(_host, windowChrome);
        }

        private void SyncTitle()
        {
            if (_host is null)
                return;

            _title.Text = _host.Title ?? "";
        }

        private void SyncIcon()
        {
            // With no host or no icon, the image is collapsed so it takes no room in the leading
            // strip.
            if (_host?.Icon is null)
            {
                _icon.Source = null;
                _icon.Visibility = Visibility.Collapsed;
                return;
            }

            _icon.Source = _host.Icon;
            _icon.Visibility = Visibility.Visible;
        }

        private void SyncMaximizeGlyph()
        {
            var isMaximized = _host?.WindowState == WindowState.Maximized;
            // Shows one glyph and the "Restore" tool tip while maximized, and the other glyph with
            // "Maximize" otherwise.
            _maxButton.Content = isMaximized ? "\uE923" : "\uE922";
            _maxButton.ToolTip = isMaximized ? "Restore" : "Maximize";

            // No rounded corners/border chrome when maximized.
            if (_host is not null)
            {
                // This is the only place the outer border thickness changes: none while maximized,
                // 1 otherwise.
                _outer.BorderThickness = isMaximized ? new Thickness(0) : new Thickness(BorderThicknessValue);
                var cornerRadius = isMaximized ? 0 : CornerRadiusValue;
                _outer.CornerRadius = new CornerRadius(cornerRadius);
                RoundedClip.ApplyTo(_outer, cornerRadius);
            }
        }

        private void ToggleMaximize()
        {
            if (_host is null)
                return;

            // Any state other than Maximized, including Minimized, goes to Maximized.
            _host.WindowState = _host.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_host is null || e.ChangedButton != MouseButton.Left)
                return;

            // Clicks that start inside the menu or any caption button are left to those controls,
            // so they neither toggle maximize nor start a window drag.
            if (e.OriginalSource is DependencyObject source
                && (IsInsideMenu(source) || IsInsideCaptionButtons(source)))
            {
                return;
            }

            // A double-click toggles maximize and is marked handled, so it does not start a drag
            // as well.
            if (e.ClickCount == 2)
            {
                ToggleMaximize();
                e.Handled = true;
                return;
            }

            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer down
                // by the time it runs; the empty catch swallows any exception it raises.
                _host.DragMove();
            }
            catch
            {
            }
        }

        private bool IsInsideCaptionButtons(DependencyObject source)
        {
            // Walks the visual parents up to the root; buttons added through AddCaptionAction are
            // children of _captionButtons, so the panel check covers them as well.
            for (var current = source; current is not null; current = VisualTreeHelper.GetParent(current))
            {
                if (ReferenceEquals(current, _captionButtons)
                    || ReferenceEquals(current, _minButton)
                    || ReferenceEquals(current, _maxButton)
                    || ReferenceEquals(current, _closeButton))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsInsideMenu(DependencyObject source)
        {
            // With no menu there is nothing to match, so the tree walk is skipped.
            if (_menuHost.Content is null)
                return false;

            for (var current = source; current is not null; current = VisualTreeHelper.GetParent(current))
            {
                // Matching either the presenter or its content treats a click anywhere inside the
                // menu's visual subtree as a menu click.
                if (ReferenceEquals(current, _menuHost) || ReferenceEquals(current, _menuHost.Content))
                    return true;
            }

            return false;
        }

        private static System.Windows.Controls.Button CreateCaptionButton(string glyph, string tip)
        {
            // Width, height and font size here are only the unzoomed starting values;
            // ApplyCaptionButtonChrome replaces them on every ApplyChrome.
            var button = new System.Windows.Controls.Button
            {
                Content = glyph,
                Width = BaseCaptionButtonWidth,
                Height = BaseCaptionHeight,
                // Icon font first, MDL2 as fallback.
                FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets"),
                FontSize = BaseCaptionGlyphSize,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                Focusable = false,
                Cursor = Cursors.Hand,
                ToolTip = tip,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            // Without this, WindowChrome treats the button's area as caption, so a click would
            // start a drag instead of reaching the button.
            WindowChrome.SetIsHitTestVisibleInChrome(button, true);
            return button;
        }

        private static void ApplyCaptionButtonChrome(
            System.Windows.Controls.Button button,
            Brush background,
            Brush foreground,
            Brush border,
            bool isClose,
            double width,
            double height,
            double glyphSize,
            Brush hoverOverlay,
            Brush closeBackground,
            Brush closeForeground)
        {
            button.Width = width;
            button.Height = height;
            button.FontSize = glyphSize;
            button.Background = Brushes.Transparent;
            button.Foreground = foreground;
            button.BorderBrush = border;
            // Rest stays transparent to match the caption strip; hover fills (close uses its own background/foreground).
            button.Template = CaptionButtonTemplate(isClose, hoverOverlay, closeBackground, closeForeground);
            // Stores the close or header brush on the button; nothing else in this class reads
            // Tag.
            button.Tag = isClose ? closeBackground : background;
        }

        private static ControlTemplate CaptionButtonTemplate(bool isClose, Brush hoverOverlay, Brush closeBackground, Brush closeForeground)
        {
            var template = new ControlTemplate(typeof(System.Windows.Controls.Button));
            var visualTree = new FrameworkElementFactory(typeof(Border));
            visualTree.Name = "Bd";
            // The rest background is transparent, so the header brush behind the buttons shows
            // through until the hover trigger fills it.
            visualTree.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            visualTree.SetValue(FrameworkElement.SnapsToDevicePixelsProperty, true);

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            visualTree.AppendChild(presenter);
            template.VisualTree = visualTree;

            var hoverTrigger = new Trigger { Property = IsMouseOverProperty, Value = true };
            if (isClose)
            {
                hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, closeBackground) { TargetName = "Bd" });
                // No TargetName, so this sets the button's own Foreground, which the
                // ContentPresenter's glyph inherits while the pointer is over the close button.
                hoverTrigger.Setters.Add(new Setter(ForegroundProperty, closeForeground));
            }
            else
            {
                hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, hoverOverlay) { TargetName = "Bd" });
            }
            template.Triggers.Add(hoverTrigger);
            return template;
        }
    }
}
