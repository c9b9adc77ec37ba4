/*
 * Builds, shows and dismisses a themed WPF popup menu whose entries are collected by a nested
 * fluent builder and redrawn from scratch each time the menu opens. Show and ShowAsSubmenu each
 * follow the same sequence: create the popup once, refresh live entry state, rebuild the visual
 * tree from the current theme, layout and zoom providers, then place it in screen coordinates or
 * fall back to a fixed placement. Hovering a row with children starts a short timer that opens a
 * child PopupMenu. Each menu tracks at most one open child, and closing a menu closes its child
 * first. All open menus, submenus included, share one static list. Window-level class handlers and
 * application deactivation read that list to dismiss everything on an outside click, Escape or
 * focus loss. Clicking a row toggles check or radio state or runs its action, and either closes
 * all menus or redraws the open one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Fast.Config;

namespace Fast.Wpf
{
    /// <summary>
    /// Popup menu styled by the active theme: grouped columns, separators, headers, icons, check marks,
    /// keyboard shortcut hints and submenus, styled by the process-wide providers set via <see cref="Attach"/>.
    /// Build entries with <see cref="Build"/> or attach one to any element with <see cref="BindContext"/>.
    /// </summary>
    /// <example><code>
    /// PopupMenu menu = PopupMenu.Build(b =>
    /// {
    ///     b.Add("Copy", () => Copy(), gesture: "Ctrl+C");
    ///     b.AddSeparator();
    ///     b.AddCheck("Word wrap", on => WordWrap = on, isChecked: true);
    ///     b.AddSubMenu("Export", sub =&gt; sub.Add("JSON…", () => ExportJson()));
    /// });
    /// menu.BindContext(myTextBox);  // right-click shows it
    /// </code></example>
    public sealed class PopupMenu : IFastAttachable<PopupMenu>
    {
        /// <summary>
        /// Attached form of the zoom opt-in flag, settable on any DependencyObject through
        /// SetAllowUiZoom and GetAllowUiZoom; it defaults to true.
        /// </summary>
        public static readonly DependencyProperty AllowUiZoomProperty =
            DependencyProperty.RegisterAttached(
                "AllowUiZoom",
                typeof(bool),
                typeof(PopupMenu),
                new PropertyMetadata(true));

        // Never relies on a rendered emoji glyph: every artwork must be a vector glyph we control.
        private static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");
        /// <summary>
        /// Every PopupMenu currently shown, submenus included. OpenPopup adds to it; Close and the
        /// popup's Closed handler remove from it. The global input handlers and CloseAll read it to
        /// decide whether and what to dismiss.
        /// </summary>
        private static readonly List<PopupMenu> s_open = new();
        /// <summary>
        /// Remembers which menu BindContext attached to an element, so binding a different menu
        /// later can unhook the previous menu's right-click handler.
        /// </summary>
        private static readonly DependencyProperty AttachedMenuProperty =
            DependencyProperty.RegisterAttached(
                "AttachedMenu",
                typeof(PopupMenu),
                typeof(PopupMenu),
                new PropertyMetadata(null));

        /// <summary>
        /// Entries in display order. The Builder appends to this list directly, and OpenSubmenu
        /// copies a parent entry's children into a new submenu's list.
        /// </summary>
        private readonly List<MenuEntry> _items = new();
        /// <summary>
        /// Re-pointed at the current theme and layout providers and invalidated on every
        /// RebuildVisual, so brushes and sizes follow provider changes between openings.
        /// </summary>
        private readonly ThemePalette _palette = new();

        /// <summary>
        /// Null until EnsurePopup runs on the first Show; it is then reused for every later opening
        /// of this menu.
        /// </summary>
        private Popup? _popup;
        /// <summary>
        /// Outer rounded border; its child is swapped for a freshly built panel on every rebuild,
        /// and hit testing measures pointer positions against it.
        /// </summary>
        private Border? _chrome;
        /// <summary>
        /// Always the chrome's current child, so RebuildVisual can clear the old panel before
        /// replacing it.
        /// </summary>
        private FrameworkElement? _panelHost;
        /// <summary>
        /// The single submenu opened from this menu, or null; opening another submenu or hovering a
        /// plain row closes it first.
        /// </summary>
        private PopupMenu? _openChild;
        /// <summary>
        /// Delay timer for opening a hovered submenu; it, the pending entry and the pending row are
        /// set together in ScheduleOpenSubmenu and cleared together in CancelSubmenuTimer.
        /// </summary>
        private DispatcherTimer? _submenuTimer;
        private MenuEntry? _pendingSubmenu;
        private FrameworkElement? _pendingRow;
        /// <summary>
        /// Set only on submenus to the parent entry that opened them, so OpenSubmenu can tell when
        /// the same entry's submenu is already showing.
        /// </summary>
        private MenuEntry? _ownerItem;
        /// <summary>
        /// Scale last applied to the chrome: the snapped UI zoom, or 1.0 when this menu opts out.
        /// </summary>
        private double _zoom = 1.0;
        /// <summary>
        /// Re-entrancy guard: setting IsOpen false raises the popup's Closed handler, and closing
        /// children can cascade back here, so a second Close during one close returns immediately.
        /// </summary>
        private bool _isClosing;
        /// <summary>
        /// Class handlers cannot be unregistered, so this flag makes sure they and the deactivation
        /// handler are installed only once per process.
        /// </summary>
        private static bool s_inputHooked;

        /// <summary>Process-wide theme provider shared by menus and context menus; set via <see cref="Attach"/>.</summary>
        public static IThemeProvider? Themes { get; set; }

        /// <summary>Process-wide language provider for <c>textKey</c> resolution.</summary>
        public static ILanguageProvider? Languages { get; set; }

        /// <summary>Process-wide layout provider for measure/radius/spacing.</summary>
        public static ILayoutProvider? Layouts { get; set; }

        /// <summary>Process-wide UI zoom, applied to menus whose <see cref="AllowUiZoom"/> is true.</summary>
        public static UiZoom? Zoom { get; set; }

        /// <summary>Whether this menu is scaled by the UI zoom. Opt out for compact chromes.</summary>
        public bool AllowUiZoom { get; set; } = true;

        public static void SetAllowUiZoom(DependencyObject element, bool value)
            => element.SetValue(AllowUiZoomProperty, value);

        public static bool GetAllowUiZoom(DependencyObject element)
            => (bool)element.GetValue(AllowUiZoomProperty);

        /// <summary>Default entries (<see cref="Builder.Add"/>, <see cref="Builder.AddCheck"/>, etc.), displayed in order.</summary>
        public IList<MenuEntry> Items => _items;

        /// <summary>Open/closed state of the underlying popup.</summary>
        public bool IsOpen => _popup?.IsOpen == true;

        /// <summary>Raised when the popup closes (by any trigger).</summary>
        public event EventHandler? Closed;

        /// <summary>Sets one or more of the process-wide theme/language/layout/zoom sources and notifies listeners.</summary>
        internal static void Bind(
            IThemeProvider? themes = null,
            ILanguageProvider? languages = null,
            ILayoutProvider? layouts = null,
            UiZoom? zoom = null)
        {
            // Only non-null arguments replace the current provider, so a caller can swap the theme
            // alone and keep the existing language, layout and zoom sources.
            if (themes is not null) Themes = themes;
            if (languages is not null) Languages = languages;
            if (layouts is not null) Layouts = layouts;
            if (zoom is not null) Zoom = zoom;
            ChromeProviderSupport.NotifyProvidersChanged();
        }

        public PopupMenu Attach(FastServices services)
        {
            ArgumentNullException.ThrowIfNull(services);
            // Unlike Bind, this assigns all four static providers as given, nulls included, so the
            // change affects every menu in the process and not just this instance.
            Themes = services.Themes;
            Languages = services.Languages;
            Layouts = services.Layouts;
            Zoom = services.Zoom;
            return this;
        }

        /// <summary>
        /// Creates a popup whose items are defined by the configure callback, styled by the active theme.
        /// </summary>
        public static PopupMenu Build(Action<Builder> configure)
        {
            // The builder writes entries straight into the new menu's item list while configure
            // runs; nothing is created on screen until Show.
            ArgumentNullException.ThrowIfNull(configure);
            var menu = new PopupMenu();
            var builder = new Builder(menu);
            configure(builder);
            return menu;
        }

        /// <summary>
        /// Shows the menu on right-click of the target element.
        /// </summary>
        public void BindContext(FrameworkElement target)
        {
            ArgumentNullException.ThrowIfNull(target);
            // Unhooks whatever menu was bound to this element before, so only one menu responds to
            // its right-click.
            if (target.GetValue(AttachedMenuProperty) is PopupMenu previous)
                target.MouseRightButtonUp -= previous.OnTargetRightClick;
            // Removing before adding keeps a repeated BindContext with the same menu from
            // subscribing twice; removing a handler that isn't subscribed does nothing.
            target.MouseRightButtonUp -= OnTargetRightClick;
            target.MouseRightButtonUp += OnTargetRightClick;
            target.SetValue(AttachedMenuProperty, this);
        }

        private void OnTargetRightClick(object? sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement element) return;
            // Marking the event handled stops later handlers that ignore handled events from
            // reacting to the same right-click.
            e.Handled = true;
            // The point is relative to the clicked element, and Show uses it as a RelativePoint
            // offset, so the menu's top-left appears at the cursor.
            var point = e.GetPosition(element);
            Show(element, point);
        }

        /// <summary>
        /// Shows the popup near <paramref name="placementTarget"/>'s bottom-left edge by default,
        /// or at an explicit point relative to its top-left when provided. The rendered surface is
        /// rebuilt immediately before placement so remeasured dimensions are used.
        /// </summary>
        public void Show(UIElement placementTarget, Point? relativePoint = null)
        {
            ArgumentNullException.ThrowIfNull(placementTarget);
            // The order matters: RebuildVisual returns early until EnsurePopup has created the
            // chrome, and live enabled or checked state must be refreshed before the rows that
            // display it are built.
            EnsurePopup();
            RefreshLiveState();
            RebuildVisual();
            // An explicit point places the top-left at that offset from the target's top-left; for
            // example, a click at (40, 12) inside the element opens the menu there.
            if (relativePoint is { } p)
            {
                _popup!.PlacementTarget = placementTarget;
                _popup.Placement = PlacementMode.RelativePoint;
                _popup.HorizontalOffset = p.X;
                _popup.VerticalOffset = p.Y;
            }
            else if (!TryPlaceBelowAligned(placementTarget))
            {
                // Fallback used when screen mapping is unavailable: WPF's Bottom placement with a
                // 2 DIP gap under the target.
                _popup!.PlacementTarget = placementTarget;
                _popup.Placement = PlacementMode.Bottom;
                _popup.HorizontalOffset = 0;
                _popup.VerticalOffset = 2;
            }
            OpenPopup();
        }

        /// <summary>
        /// Places the popup with its top-left on the target's BOTTOM-left, derived in screen space
        /// from its actual realized geometry.
        /// Declines (returns false) when the target isn't rendered yet, so the caller can fall back
        /// to the fixed-offset placement.
        /// </summary>
        private bool TryPlaceBelowAligned(UIElement placementTarget)
        {
            if (placementTarget is not FrameworkElement target || _popup is null) return false;
            // A hidden target or one with no height yet has no bottom edge to align to, so the
            // method declines and Show uses the fallback.
            if (!target.IsVisible || target.RenderSize.Height <= 0) return false;

            // Map the anchor to device-independent screen units.
            if (!TryGetScreenDip(target, new Point(0, target.RenderSize.Height), out var anchorDip)) return false;
            // Absolute placement with no target treats the offsets as screen coordinates; for
            // example, an anchor at DIP (200, 333) puts the menu at (200, 335), 2 DIPs below the
            // edge.
            _popup.PlacementTarget = null;
            _popup.Placement = PlacementMode.Absolute;
            _popup.HorizontalOffset = anchorDip.X;
            _popup.VerticalOffset = anchorDip.Y + 2;
            return true;
        }

        /// <summary>
        /// Same sequence as Show, but anchored to the hovered parent row and never at a
        /// caller-supplied point.
        /// </summary>
        internal void ShowAsSubmenu(UIElement placementTarget)
        {
            EnsurePopup();
            RefreshLiveState();
            RebuildVisual();
            if (!TryPlaceSubmenuAligned(placementTarget))
            {
                // Fallback when screen mapping fails: WPF's Right placement beside the row, with
                // the same 2 right and 4 up offsets as the aligned path.
                _popup!.PlacementTarget = placementTarget;
                _popup.Placement = PlacementMode.Right;
                _popup.HorizontalOffset = 2;
                _popup.VerticalOffset = -4;
            }
            OpenPopup();
        }

        /// <summary>
        /// Places a submenu with its top-left OUTSIDE the hovered parent row's right edge, in screen
        /// space, so it never overlaps the parent menu's own cells.
        /// </summary>
        private bool TryPlaceSubmenuAligned(UIElement placementTarget)
        {
            if (placementTarget is not FrameworkElement target || _popup is null) return false;
            // A row with no width yet has no right edge, so placement falls back to
            // PlacementMode.Right.
            if (!target.IsVisible || target.RenderSize.Width <= 0) return false;

            // See TryPlaceBelowAligned: anchor mapped to device-independent screen units.
            if (!TryGetScreenDip(target, new Point(target.RenderSize.Width, 0), out var anchorDip)) return false;
            _popup.PlacementTarget = null;
            _popup.Placement = PlacementMode.Absolute;
            _popup.HorizontalOffset = anchorDip.X + 2;
            _popup.VerticalOffset = anchorDip.Y - 4;
            return true;
        }

        private static bool TryGetScreenDip(Visual visual, Point localPoint, out Point dipPoint)
        {
            dipPoint = default;
            try
            {
                // PointToScreen returns physical device pixels, which still have to be converted
                // for Absolute popup offsets.
                var devicePt = visual.PointToScreen(localPoint);
                var source = PresentationSource.FromVisual(visual);
                if (source?.CompositionTarget == null) return false;
                // TransformFromDevice undoes the monitor's DPI scaling; at 150 percent, device
                // point (300, 500) becomes about (200, 333.3).
                dipPoint = source.CompositionTarget.TransformFromDevice.Transform(devicePt);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false; // visual detached / no presentation source
            }
        }

        private void OpenPopup()
        {
            if (_popup is null) return;
            // The Contains check keeps a menu that is reopened while already listed from appearing
            // twice in the shared list.
            if (!s_open.Contains(this)) s_open.Add(this);
            // Hooks are installed lazily on the first menu opening rather than at startup.
            EnsureGlobalInputHooks();
            _popup.IsOpen = true;
        }

        public void Close()
        {
            // Returns at once if this menu is already in the middle of closing.
            if (_isClosing) return;
            _isClosing = true;
            try
            {
                // The pending timer is cancelled first so a late tick cannot open a submenu on a
                // closing menu; the child closes next so the whole chain below this menu goes down
                // with it.
                CancelSubmenuTimer();
                CloseChild();
                if (_popup is not null) _popup.IsOpen = false;
                // The Closed handler also removes this menu; removing an entry that is already
                // gone from a List does nothing.
                s_open.Remove(this);
            }
            finally
            {
                _isClosing = false;
            }
        }

        /// <summary>Closes every open menu (global dismissal: outside click or app deactivation).</summary>
        public static void CloseAll()
        {
            // Iterates over a snapshot because each Close removes itself and its children from
            // s_open during the loop.
            foreach (var menu in s_open.ToArray()) menu.Close();
        }

        private void RefreshLiveState()
        {
            // Only this menu's own entries; a submenu's entries are refreshed when that submenu is
            // shown through ShowAsSubmenu.
            foreach (var item in _items) item.RefreshLiveState();
        }

        private void EnsurePopup()
        {
            // The popup and chrome are created once and reused for every later opening.
            if (_popup is not null) return;

            _chrome = new Border
            {
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6),
                SnapsToDevicePixels = true,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 18,
                    ShadowDepth = 4,
                    Opacity = 0.35,
                    Direction = 270,
                    Color = Colors.Black
                }
            };
            // Placeholder panel only; the first RebuildVisual replaces it with the real column
            // layout.
            _panelHost = new StackPanel();
            _chrome.Child = _panelHost;

            // StaysOpen true stops the popup from closing itself on outside clicks, leaving
            // dismissal to the global handlers. AllowsTransparency lets the rounded corners and
            // shadow blend with what is behind and lets the Fade animation take effect.
            _popup = new Popup
            {
                AllowsTransparency = true,
                StaysOpen = true,
                PopupAnimation = PopupAnimation.Fade,
                Child = _chrome
            };

            // Runs for every close, whatever triggered it: the child is closed, the list entry
            // removed, then subscribers notified, which for a submenu clears its parent's
            // _openChild.
            _popup.Closed += (_, _) =>
            {
                CloseChild();
                s_open.Remove(this);
                Closed?.Invoke(this, EventArgs.Empty);
            };
        }

        private static void EnsureGlobalInputHooks()
        {
            // Set before registering so the registration cannot happen twice even if this method
            // is reached again.
            if (s_inputHooked) return;
            s_inputHooked = true;

            // Registered once for every Window.
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent,
                new MouseButtonEventHandler(OnAnyWindowPreviewMouseDown), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(OnAnyWindowPreviewKeyDown), handledEventsToo: true);

            // Without a current Application, the deactivation dismissal is simply not installed.
            var app = System.Windows.Application.Current;
            if (app is not null)
            {
                app.Deactivated += (_, _) =>
                {
                    if (s_open.Count > 0) CloseAll();
                };
            }
        }

        private static void OnAnyWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (s_open.Count == 0) return;
            if (e.Key != Key.Escape) return;
            // Escape closes every open menu and submenu level at once, not just the innermost, and
            // the handled flag keeps the window from also acting on that Escape.
            CloseAll();
            e.Handled = true;
        }

        private static void OnAnyWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (s_open.Count == 0) return;
            // Clicks inside any open menu, within its small tolerance, leave all menus open.
            if (IsPointerOverAnyOpenMenu(e)) return;
            // Clicks on a MenuBar or anything inside it are left for the bar to handle instead of
            // closing the menus.
            if (FindAncestor<MenuBar>(e.OriginalSource as DependencyObject) is not null) return;
            CloseAll();
        }

        private static T? FindAncestor<T>(DependencyObject? start) where T : class
        {
            // Walks up from the clicked element and returns the nearest ancestor of type T, or
            // null when the root is reached.
            for (var node = start; node is not null; node = Parent(node))
            {
                if (node is T match) return match;
            }
            return null;
        }

        /// <summary>
        /// Visual nodes prefer their visual parent and fall back to the logical one; non-visual
        /// content elements only have a logical parent.
        /// </summary>
        private static DependencyObject? Parent(DependencyObject node)
            => node is Visual ? VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
                              : LogicalTreeHelper.GetParent(node);

        private static bool IsPointerOverAnyOpenMenu(MouseEventArgs? e = null)
        {
            foreach (var menu in s_open)
            {
                // Menus that are listed but not currently showing are skipped.
                if (menu._chrome is not null && menu.IsOpen)
                {
                    // Prefer the event's own position over the current mouse position.
                    Point p;
                    if (e is not null)
                    {
                        try
                        {
                            // Mapping into a chrome that cannot receive the position throws; that
                            // menu is skipped and the rest are still checked.
                            p = e.GetPosition(menu._chrome);
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Without an event, the current mouse position is read relative to the
                        // chrome.
                        p = Mouse.GetPosition(menu._chrome);
                    }

                    // Small tolerance around the chrome's bounds.
                    if (p.X >= -2 && p.Y >= -2 && p.X <= menu._chrome.ActualWidth + 2
                        && p.Y <= menu._chrome.ActualHeight + 2)
                        return true;
                }
            }

            return false;
        }

        private void RebuildVisual()
        {
            // Nothing can be built before EnsurePopup has created the chrome and its host.
            if (_chrome is null || _panelHost is null) return;

            // An unset provider leaves the palette on its previous source instead of clearing it.
            if (Themes is not null) _palette.Theme = Themes;
            if (Layouts is not null) _palette.Layout = Layouts;
            _palette.Invalidate();

            // An opted-in menu takes the zoom provider, or UiZoom.Current when none is set, and
            // snaps its value; an opted-out menu always uses 1.0.
            _zoom = AllowUiZoom ? UiZoom.Snap((Zoom ?? UiZoom.Current).Value) : 1.0;
            // LayoutTransform, unlike RenderTransform, is part of measuring, so the popup window
            // grows and shrinks with the scaled content.
            _chrome.LayoutTransform = new ScaleTransform(_zoom, _zoom);

            var background = _palette.Brush("Background");
            var borderBrush = InputChrome.BorderBrush(_palette);
            var fg = _palette.Brush("Foreground");
            var sel = _palette.Brush("SelectionColor");
            var selFg = ChromeSystemColors.ContrastOf(_palette, "SelectionColor");
            var muted = CreateMutedBrush(fg);
            var separatorColor = InputChrome.BorderBrush(_palette);

            _chrome.Background = background;
            _chrome.BorderBrush = borderBrush;

            // The old panel's children are cleared before the new panel replaces it.
            if (_panelHost is Panel oldPanel) oldPanel.Children.Clear();

            var columns = BuildColumns(_items, fg, muted, sel, selFg, separatorColor, background);
            _chrome.Child = columns;
            _panelHost = columns;
        }

        private FrameworkElement BuildColumns(
            IList<MenuEntry> items,
            Brush fg,
            Brush muted,
            Brush sel,
            Brush selFg,
            Brush sep,
            Brush bg)
        {
            var maxCol = 0;
            // Negative column numbers count as column 0, both here and when entries are grouped
            // below.
            foreach (var item in items) maxCol = Math.Max(maxCol, Math.Max(0, item.Column));
            // With every entry in column 0, a plain stack is returned with no grid and no
            // dividers.
            if (maxCol == 0) return BuildColumnStack(items, fg, muted, sel, selFg, sep, bg);

            var grid = new Grid();
            // interleave with a divider column between each group
            for (var c = 0; c <= maxCol; c++)
            {
                // Group c goes in grid column 2c and its divider in 2c-1; a highest column of 2
                // makes five grid columns, with groups at 0, 2 and 4 and dividers at 1 and 3.
                if (c > 0) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            for (var c = 0; c <= maxCol; c++)
            {
                var gridCol = c * 2;
                if (c > 0)
                {
                    var token = new Border { Width = 1, Margin = new Thickness(4, 4, 4, 4), Background = sep, Opacity = 0.5 };
                    Grid.SetColumn(token, gridCol - 1);
                    grid.Children.Add(token);
                }

                // Each group keeps the entries' original order; a column number with no entries
                // still gets an empty stack of minimum width.
                var column = items.Where(i => Math.Max(0, i.Column) == c).ToList();
                // Only this group's list is passed down as the siblings, so radio groups are
                // resolved within one column.
                var stack = BuildColumnStack(column, fg, muted, sel, selFg, sep, bg);
                Grid.SetColumn(stack, gridCol);
                grid.Children.Add(stack);
            }

            return grid;
        }

        private StackPanel BuildColumnStack(IList<MenuEntry> items, Brush fg, Brush muted, Brush sel, Brush selFg, Brush sep, Brush bg)
        {
            // Minimum width of 168 keeps short labels from producing a narrow menu.
            var stack = new StackPanel { MinWidth = 168 };
            foreach (var item in items)
            {
                switch (item.Kind)
                {
                    // Separators and headers are passive and never take part in hover or
                    // activation; every other kind becomes an interactive row.
                    case MenuEntryKind.Separator:
                        stack.Children.Add(CreateSeparator(sep));
                        continue;
                    case MenuEntryKind.Header:
                        stack.Children.Add(CreateHeader(item, muted));
                        continue;
                    default:
                        stack.Children.Add(CreateRow(item, items, fg, muted, sel, selFg, bg));
                        break;
                }
            }

            return stack;
        }

        /// <summary>
        /// Hit testing is off, so hovering or clicking the line does nothing.
        /// </summary>
        private static FrameworkElement CreateSeparator(Brush line) => new Border
        {
            Height = 1,
            Margin = new Thickness(10, 5, 10, 5),
            Background = line,
            Opacity = 0.55,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            SnapsToDevicePixels = true,
            IsHitTestVisible = false
        };

        /// <summary>
        /// The header is 1.5 points smaller than the row font but never below 10; a 13 point
        /// palette gives 11.5 and an 11 point palette gives 10.
        /// </summary>
        private FrameworkElement CreateHeader(MenuEntry item, Brush muted) => new TextBlock
        {
            Text = item.ResolveText(Languages),
            Foreground = muted,
            FontSize = Math.Max(10, _palette.FontSize - 1.5),
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(12, 8, 12, 4),
            IsHitTestVisible = false
        };

        private FrameworkElement CreateRow(
            MenuEntry item,
            IList<MenuEntry> siblings,
            Brush fg,
            Brush muted,
            Brush sel,
            Brush selFg,
            Brush bg)
        {
            var font = _palette.FontSize;
            // Vertical padding is the palette's cell padding plus 1, clamped to 3 through 8, and
            // the row is at least 28 tall; with font 13 and padding 4, 13 + 10 + 4 = 27 rounds up
            // to the 28 floor, while font 16 and padding 8 give 36.
            var padY = Math.Clamp(_palette.CellPaddingY + 1, 3, 8);
            var minH = Math.Max(28, font + padY * 2 + 4);

            // The entry is kept in Tag, and disabled rows are drawn at 42 percent opacity with the
            // arrow cursor.
            var chrome = new Border
            {
                CornerRadius = new CornerRadius(5),
                Background = Brushes.Transparent,
                Padding = new Thickness(6, padY, 8, padY),
                MinHeight = minH,
                Margin = new Thickness(1, 0, 1, 0),
                Cursor = item.IsEnabled ? Cursors.Hand : Cursors.Arrow,
                Tag = item,
                Opacity = item.IsEnabled ? 1.0 : 0.42,
                ToolTip = string.IsNullOrWhiteSpace(item.Tooltip) ? null : item.Tooltip
            };

            var grid = new Grid();
            // icon | label | gesture | submenu
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var iconHost = CreateIconHost(item, fg, sel, selFg);
            Grid.SetColumn(iconHost, 0);
            grid.Children.Add(iconHost);

            var label = new TextBlock
            {
                Text = item.ResolveText(Languages),
                Foreground = fg,
                FontSize = font,
                FontWeight = item.IsBold ? FontWeights.SemiBold : FontWeights.Normal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 12, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);

            // Rows that open a submenu show the chevron instead of a shortcut hint.
            if (!string.IsNullOrWhiteSpace(item.Gesture) && !item.HasSubmenu)
            {
                var gesture = new TextBlock
                {
                    Text = item.Gesture,
                    Foreground = muted,
                    FontSize = Math.Max(10, font - 1),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(16, 0, 4, 0)
                };
                Grid.SetColumn(gesture, 2);
                grid.Children.Add(gesture);
            }

            if (item.HasSubmenu)
            {
                // Right-pointing triangle, drawn as a path so it needs no font glyph.
                var chevron = new Path
                {
                    Data = Geometry.Parse("M 0,0 L 5,4 L 0,8 Z"),
                    Fill = muted,
                    Width = 5,
                    Height = 8,
                    Stretch = Stretch.Uniform,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 2, 0)
                };
                Grid.SetColumn(chevron, 3);
                grid.Children.Add(chevron);
            }

            chrome.Child = grid;

            // Disabled rows return before any handler is attached, so they never highlight, open
            // submenus or activate; they stay hit-testable so their tooltip can still appear.
            if (!item.IsEnabled)
            {
                chrome.IsHitTestVisible = true;
                return chrome;
            }

            // Hovering highlights the row and either schedules its submenu or closes any submenu
            // opened from another row.
            chrome.MouseEnter += (_, _) =>
            {
                chrome.Background = sel;
                label.Foreground = selFg;
                ApplyHoverForeground(iconHost, selFg, item, hovered: true);
                if (item.HasSubmenu) ScheduleOpenSubmenu(item, chrome);
                else CloseChild();
            };
            // Leaving only cancels a pending submenu open; a submenu that is already open stays
            // open while the pointer moves into it.
            chrome.MouseLeave += (_, _) =>
            {
                chrome.Background = Brushes.Transparent;
                label.Foreground = fg;
                ApplyHoverForeground(iconHost, fg, item, hovered: false);
                CancelSubmenuTimer();
            };
            // Activation happens on release of the left button, and the event is marked handled.
            chrome.MouseLeftButtonUp += (_, e) =>
            {
                if (!item.IsEnabled) return;
                e.Handled = true;
                Activate(item, siblings, chrome);
            };

            return chrome;
        }

        /// <summary>
        /// On hover, recolors a glyph icon that has no background of its own, and any path icon,
        /// to the given brush. Other icons keep their own colors.
        /// </summary>
        private static void ApplyHoverForeground(FrameworkElement iconHost, Brush color, MenuEntry item, bool hovered)
        {
            // Only Border hosts are recolored; the swatch host is a ColorSwatch and keeps its
            // color.
            if (iconHost is not Border box) return;

            // Glyphs on a tinted square are left alone so they keep the contrast color chosen for
            // that square.
            if (box.Child is TextBlock text && !item.IconBackground.HasValue)
                text.Foreground = color;

            if (box.Child is Path path)
                path.Fill = color;
            // Halo (CheckHalo host) and ColorSwatch swatches have their own fixed colors: unchanged.
        }

        private FrameworkElement CreateIconHost(MenuEntry item, Brush fg, Brush sel, Brush selFg)
        {
            // Check entry with itemColor: check box over a colored halo.
            if (item.Kind == MenuEntryKind.Check && item.ItemColor is { A: > 0 } halo)
                return CreateHaloCheckHost(item, halo);

            // Solid color swatch (legacy: ItemColor alone makes the icon the color itself)
            if (item.Kind == MenuEntryKind.Command && item.ItemColor is { A: > 0 } swatch
                && string.IsNullOrEmpty(item.Glyph) && item.IconBackground == null)
                return CreateSwatchHost(swatch);

            // A checked check entry shows a filled square with a mark, and a checked radio shows
            // an outlined ring with a dot; an unchecked one shows an empty slot, or falls through
            // to its glyph if it has one.
            if (item.Kind is MenuEntryKind.Check or MenuEntryKind.Radio)
            {
                if (item.IsChecked)
                {
                    // Check indicator
                    var host = new Border
                    {
                        Width = 22,
                        Height = 22,
                        CornerRadius = new CornerRadius(5),
                        Background = item.Kind == MenuEntryKind.Radio ? Brushes.Transparent : sel,
                        BorderBrush = sel,
                        BorderThickness = item.Kind == MenuEntryKind.Radio ? new Thickness(1.5) : new Thickness(0),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    if (item.Kind == MenuEntryKind.Check)
                    {
                        host.Child = new TextBlock
                        {
                            Text = "\uE73E",
                            FontFamily = IconFont,
                            FontSize = 12,
                            Foreground = selFg,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    }
                    else
                    {
                        host.Child = new Ellipse
                        {
                            Width = 8,
                            Height = 8,
                            Fill = sel,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    }

                    return host;
                }

                // An unchecked check or radio entry without a glyph still keeps a 22 by 22 slot so
                // its label lines up.
                if (string.IsNullOrEmpty(item.Glyph))
                    return new Border { Width = 22, Height = 22 };
            }

            // No icon: keep an empty slot so labels line up.
            if (string.IsNullOrEmpty(item.Glyph) && item.IconBackground is null)
                return new Border { Width = 22, Height = 22 };

            // Glyph in a soft tinted rounded square — visual weight without heavy borders.
            var box = new Border
            {
                Width = 22,
                Height = 22,
                CornerRadius = new CornerRadius(5),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                SnapsToDevicePixels = true
            };
            // On a tinted square, the glyph uses the explicit icon foreground, or otherwise a
            // color contrasting with the square, and is drawn at 12 points instead of 14.
            if (item.IconBackground is { } bgColor)
            {
                box.Background = new SolidColorBrush(bgColor);
                var contrastFg = item.IconForeground is { } ic
                    ? (Brush)new SolidColorBrush(ic)
                    : ChromeSystemColors.ContrastOf(box.Background);
                box.Child = new TextBlock
                {
                    Text = item.Glyph ?? string.Empty,
                    FontFamily = IconFont,
                    FontSize = 12,
                    Foreground = contrastFg,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }
            else
            {
                // Glyph sits directly on the row.
                box.Background = Brushes.Transparent;
                box.Child = new TextBlock
                {
                    Text = item.Glyph ?? string.Empty,
                    FontFamily = IconFont,
                    FontSize = 14,
                    Foreground = item.IconForeground is { } ic ? (Brush)new SolidColorBrush(ic) : fg,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }

            return box;
        }

        /// <summary>
        /// Check entry with <see cref="MenuEntry.ItemColor"/>: a check box drawn over a colored halo
        /// applied by <see cref="CheckHalo"/>.
        /// </summary>
        private FrameworkElement CreateHaloCheckHost(MenuEntry item, Color halo)
        {
            // Takes the first brush of the input chrome pair as the fill of the small check box.
            var (fillBrush, _) = InputChrome.Brushes(_palette);
            var companionBorder = _palette.Brush("CheckBoxBorderColor");
            // The element only shows the entry's state; with hit testing off, clicks reach the
            // row. Its own zoom stays at 1 while the menu's layout transform scales it with
            // everything else.
            var check = new BoolCheckElement
            {
                Width = 16,
                Height = 16,
                IsChecked = item.IsChecked,
                IsHitTestVisible = false,
                HAlign = HAlign.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Zoom = 1,
                CheckBackground = fillBrush,
                CheckForeground = ChromeSystemColors.ContrastOf(fillBrush),
                CheckBorderBrush = companionBorder
            };

            var host = new Border
            {
                Child = check,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                SnapsToDevicePixels = true
            };

            CheckHalo.Apply(host, halo, 2);

            return host;
        }

        /// <summary>
        /// A 12 by 12 swatch indented 5 DIPs from the left of the icon slot.
        /// </summary>
        private static FrameworkElement CreateSwatchHost(Color color) => new ColorSwatch
        {
            Swatch = color,
            Width = 12,
            Height = 12,
            Margin = new Thickness(5, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };

        private void Activate(MenuEntry item, IList<MenuEntry> siblings, FrameworkElement row)
        {
            // Clicking a submenu row opens its submenu at once, without the hover delay.
            if (item.HasSubmenu)
            {
                OpenSubmenu(item, row);
                return;
            }

            // ClosesMenu closes the whole chain, parent menus included, before the state change or
            // action runs.
            if (item.ClosesMenu) CloseAll();

            switch (item.Kind)
            {
                case MenuEntryKind.Check:
                    // The state flips before the callback runs, so the callback receives the new
                    // value.
                    item.IsChecked = !item.IsChecked;
                    item.CheckedChanged?.Invoke(item.IsChecked);
                    // When the menu stays open, it is rebuilt so the new check mark shows.
                    if (!item.ClosesMenu) RefreshOpenVisual();
                    break;
                case MenuEntryKind.Radio:
                    // Only radio entries in the same column list with an ordinally equal group are
                    // touched; the clicked one becomes checked, the rest unchecked, and callbacks
                    // fire only on an actual change. With A checked, clicking B reports false to A
                    // and true to B; clicking B again reports nothing.
                    foreach (var other in siblings)
                    {
                        if (other.Kind != MenuEntryKind.Radio) continue;
                        if (!string.Equals(other.RadioGroup, item.RadioGroup, StringComparison.Ordinal)) continue;
                        var newState = ReferenceEquals(other, item);
                        if (other.IsChecked != newState)
                        {
                            other.IsChecked = newState;
                            other.CheckedChanged?.Invoke(other.IsChecked);
                        }
                    }

                    if (!item.ClosesMenu) RefreshOpenVisual();
                    break;
                default:
                    // Plain command entries run their click action, if any.
                    item.Click?.Invoke();
                    break;
            }
        }

        /// <summary>Rebuilds the open menu's visual after item state changes (e.g. toggled check mark).</summary>
        public void RefreshOpenVisual()
        {
            // Does nothing while the menu is closed; the next Show rebuilds anyway.
            if (!IsOpen) return;
            RebuildVisual();
        }

        private void ScheduleOpenSubmenu(MenuEntry item, FrameworkElement row)
        {
            // Each hover restarts the delay and replaces any pending target with a new 120 ms
            // timer.
            CancelSubmenuTimer();
            _pendingSubmenu = item;
            _pendingRow = row;
            _submenuTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
            _submenuTimer.Tick += (_, _) =>
            {
                // The pending values are copied first because CancelSubmenuTimer clears them.
                var pending = _pendingSubmenu;
                var pendingRow = _pendingRow;
                CancelSubmenuTimer();
                if (pending is null || pendingRow is null) return;
                OpenSubmenu(pending, pendingRow);
            };
            _submenuTimer.Start();
        }

        private void CancelSubmenuTimer()
        {
            if (_submenuTimer is null) return;
            _submenuTimer.Stop();
            _submenuTimer = null;
            _pendingSubmenu = null;
            _pendingRow = null;
        }

        private void OpenSubmenu(MenuEntry item, FrameworkElement row)
        {
            // If this entry's submenu is already open, nothing happens, so repeated hovers or
            // clicks do not reopen it.
            if (_openChild is not null && ReferenceEquals(_openChild._ownerItem, item) && _openChild.IsOpen) return;

            CloseChild();
            // A new child is built on every opening and inherits this menu's zoom opt-in. The
            // child's list holds the same entry objects, so toggles made inside it persist on the
            // parent entry.
            var child = new PopupMenu
            {
                AllowUiZoom = AllowUiZoom,
                _ownerItem = item
            };

            foreach (var sub in item.Items) child._items.Add(sub);

            child.Closed += (_, _) =>
            {
                // Cleared only when the closing child is still the current one, so a replaced
                // child closing late cannot clear its successor.
                if (ReferenceEquals(_openChild, child)) _openChild = null;
            };

            _openChild = child;
            child.ShowAsSubmenu(row);
        }

        private void CloseChild()
        {
            _openChild?.Close();
            _openChild = null;
        }

        private static Brush CreateMutedBrush(Brush fg)
        {
            // A solid foreground keeps its color at alpha 160 of 255, discarding its own alpha;
            // any other brush kind is returned unchanged.
            if (fg is SolidColorBrush solid) return new SolidColorBrush(Color.FromArgb(160, solid.Color.R, solid.Color.G, solid.Color.B));
            return fg;
        }

        /// <summary>Fluent entry configuration for <see cref="PopupMenu.Build"/> and submenus.</summary>
        public sealed class Builder
        {
            private readonly PopupMenu _menu;
            /// <summary>
            /// Column given to every entry added after it; it starts at 0 and changes only through
            /// Column.
            /// </summary>
            private int _column;

            internal Builder(PopupMenu menu) => _menu = menu;

            public PopupMenu Menu => _menu;

            /// <summary>Switches the column that subsequent entries are added to.</summary>
            public Builder Column(int column)
            {
                // Negative column numbers are clamped to 0.
                _column = Math.Max(0, column);
                return this;
            }

            // Glyph - the leading icon column (Fluent icon glyph).
            public MenuEntry Add(string text, Action? click = null, string? textKey = null, string? glyph = null,
                string? gesture = null, Color? iconBackground = null, Color? iconForeground = null, bool isBold = false,
                bool isEnabled = true, Func<bool>? isEnabledLive = null, Color? itemColor = null)
            {
                var entry = MenuEntry.Command(text, click, textKey, glyph, gesture, iconBackground, iconForeground, isBold,
                    isEnabled, itemColor);
                entry.Column = _column;
                // The optional live predicate is stored on the entry next to the fixed enabled
                // flag.
                entry.IsEnabledLive = isEnabledLive;
                _menu._items.Add(entry);
                return entry;
            }

            public MenuEntry AddCheck(string text, Action<bool>? changed = null, bool isChecked = false,
                string? textKey = null, string? glyph = null, Func<bool>? isCheckedLive = null, Color? itemColor = null)
            {
                var entry = MenuEntry.Check(text, changed, isChecked, textKey, glyph, itemColor);
                entry.Column = _column;
                entry.IsCheckedLive = isCheckedLive;
                _menu._items.Add(entry);
                return entry;
            }

            public MenuEntry AddRadio(string text, string group, Action<bool>? changed = null, bool isChecked = false,
                string? textKey = null, string? glyph = null, Func<bool>? isCheckedLive = null)
            {
                var entry = MenuEntry.Radio(text, group, changed, isChecked, textKey, glyph);
                entry.Column = _column;
                entry.IsCheckedLive = isCheckedLive;
                _menu._items.Add(entry);
                return entry;
            }

            public void AddSeparator()
            {
                var entry = MenuEntry.Separator();
                entry.Column = _column;
                _menu._items.Add(entry);
            }

            public void AddHeader(string text, string? textKey = null)
            {
                var entry = MenuEntry.Header(text, textKey);
                entry.Column = _column;
                _menu._items.Add(entry);
            }

            public MenuEntry AddSubMenu(string text, Action<Builder> configure, string? textKey = null, string? glyph = null)
            {
                var entry = MenuEntry.Command(text, null, textKey, glyph);
                entry.Column = _column;
                // A temporary menu serves only to collect the nested builder's entries, which are
                // then moved onto the parent entry; it is never shown, and its builder starts
                // again at column 0.
                var sub = new PopupMenu();
                var subBuilder = new Builder(sub);
                configure(subBuilder);
                foreach (var child in sub._items) entry.Items.Add(child);
                _menu._items.Add(entry);
                return entry;
            }
        }
    }
}
