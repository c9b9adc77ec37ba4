/*
 * Builds a status bar control that wraps a WPF StatusBar, lets callers add named text panes,
 * springs and separators, and recolors, resizes and scales every item through ApplyChrome. Panes
 * are kept in a name-keyed map so SetText and SetToolTip can reach them later, while items added
 * straight to Items are picked up by ApplyChrome or by SetText's fallback scan. Theme, layout and
 * zoom come from per-instance providers set by Attach, falling back to static ones set by Bind.
 * BindWindowTitle mirrors a window's Title into a leading pane, whose change subscription is
 * dropped on Unloaded and restored on Loaded.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf
{
    /// <summary>
    /// Themed <see cref="StatusBar"/> with named panes, springs and separators.
    /// Providers can be attached per instance or bound statically via <c>Bind()</c>.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public sealed class StatusBarStrip : UserControl, IFastAttachable<StatusBarStrip>
    {
        /// <summary>
        /// Created in the constructor with ApplyChrome as its callback; its Themes, Layouts and
        /// Zoom take precedence over the static properties when ApplyChrome resolves providers.
        /// </summary>
        private readonly ChromeProviderSupport _hooks;
        /// <summary>
        /// Receives the resolved providers in ApplyChrome and supplies the font size and the named
        /// brushes used for every item.
        /// </summary>
        private readonly ThemePalette _palette = new();
        /// <summary>
        /// Assigned as the control's LayoutTransform, so changing its scales in ApplyChrome zooms
        /// the whole strip, pane text included; it starts at 1:1.
        /// </summary>
        private readonly ScaleTransform _zoomTransform = new(1, 1);
        private readonly StatusBar _bar = new();
        /// <summary>
        /// Ordinal comparison makes pane names case-sensitive, so "Status" and "status" are
        /// separate panes.
        /// </summary>
        private readonly Dictionary<string, TextBlock> _panes = new(StringComparer.Ordinal);

        /// <summary>
        /// Defaults to true, so the strip follows the effective UI zoom unless a caller opts out.
        /// </summary>
        public static readonly DependencyProperty AllowUiZoomProperty =
            DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(StatusBarStrip),
                new PropertyMetadata(true));

        /// <summary>
        /// These three are set together by BindWindowTitle and cleared together by
        /// UnbindWindowTitle; the Loaded and Unloaded handlers act only when all three are
        /// non-null.
        /// </summary>
        private Window? _titleBoundWindow;
        private DependencyPropertyDescriptor? _titleDescriptor;
        private EventHandler? _titleChangedHandler;

        public StatusBarStrip()
        {
            // The status bar shows information only and should not take keyboard focus away from
            // the window's controls.
            Focusable = false;
            LayoutTransform = _zoomTransform;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Content = _bar;
            _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
            Loaded += (_, _) =>
            {
                // Providers bound statically after construction are picked up here, before the
                // title is resynced and chrome is applied.
                _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);
                if (_titleBoundWindow is not null && _titleDescriptor is not null && _titleChangedHandler is not null)
                {
                    // Removing before adding keeps a single subscription even if Loaded fires
                    // again without an Unloaded between, and the direct call that follows syncs a
                    // title that changed while the control was unloaded.
                    _titleDescriptor.RemoveValueChanged(_titleBoundWindow, _titleChangedHandler);
                    _titleDescriptor.AddValueChanged(_titleBoundWindow, _titleChangedHandler);
                    _titleChangedHandler(null, EventArgs.Empty);
                }
                ApplyChrome();
            };
            Unloaded += (_, _) =>
            {
                // Unloaded drops the provider hooks and the title subscription but keeps the bound
                // window, so a later Loaded can hook it again.
                _hooks.Detach();
                if (_titleBoundWindow is not null && _titleDescriptor is not null && _titleChangedHandler is not null)
                {
                    _titleDescriptor.RemoveValueChanged(_titleBoundWindow, _titleChangedHandler);
                }
            };
            // Applies theme and zoom at once, so a strip that is never loaded still has themed
            // colors.
            ApplyChrome();
        }

        /// <summary>
        /// When <c>false</c>, the <see cref="LayoutTransform"/> is fixed at
        /// <c>1.0</c> regardless of the effective UI zoom value.
        /// </summary>
        public bool AllowUiZoom
        {
            get => (bool)GetValue(AllowUiZoomProperty);
            set => SetValue(AllowUiZoomProperty, value);
        }

        /// <summary>Direct access to inner <see cref="StatusBarItem"/> collection.</summary>
        public System.Windows.Controls.ItemCollection Items => _bar.Items;

        /// <summary>The inner StatusBar — exposed so callers can attach extra
        /// styling or set properties directly.</summary>
        public StatusBar StatusBar => _bar;

        // --- Static twin: bind providers once at app startup. ---
        internal static void Bind(
            IThemeProvider? themes = null,
            ILanguageProvider? languages = null,
            ILayoutProvider? layouts = null,
            UiZoom? zoom = null)
        {
            // Only non-null arguments replace a static provider, so Bind(zoom: z) changes the zoom
            // and leaves an earlier theme binding as it was.
            if (themes is not null)
            {
                Themes = themes;
            }
            if (languages is not null)
            {
                Languages = languages;
            }
            if (layouts is not null)
            {
                Layouts = layouts;
            }
            if (zoom is not null)
            {
                Zoom = zoom;
            }

            ChromeProviderSupport.NotifyProvidersChanged();
        }

        public StatusBarStrip Attach(FastServices services)
        {
            ArgumentNullException.ThrowIfNull(services);

            // Providers set here override the static ones for this instance only; ApplyChrome runs
            // right away so the change shows without waiting for Loaded.
            _hooks.Set(services.Themes, services.Languages, services.Layouts, services.Zoom);
            ApplyChrome();
            return this;
        }

        /// <summary>
        /// Shared by every instance; ApplyChrome uses each one only when the instance has no
        /// provider of its own.
        /// </summary>
        public static IThemeProvider? Themes { get; set; }
        public static ILanguageProvider? Languages { get; set; }
        public static ILayoutProvider? Layouts { get; set; }
        public static UiZoom? Zoom { get; set; }

        /// <summary>
        /// Adds a pane to the bar. Pane is stored in the pane map keyed by
        /// <paramref name="name"/> and addressable via <see cref="SetText"/>.
        /// </summary>
        public TextBlock AddPane(string name, string initialText = "", bool stretch = false, bool alignRight = false, string? toolTip = null)
        {
            // This guard also ensures name has at least one character, which IsValidElementName
            // depends on when it reads name[0].
            ArgumentException.ThrowIfNullOrWhiteSpace(name);

            // WPF rejects element names that are not identifiers, so a name like "line-count"
            // leaves Name empty; the pane still works through the map entry, but ApplyChrome's
            // name-based refresh skips it.
            TextBlock textBlock = new()
            {
                Name = IsValidElementName(name) ? name : "",
                Text = initialText,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = toolTip,
            };

            StatusBarItem item = new()
            {
                Content = textBlock,
                Padding = new Thickness(6, 0, 6, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
            };

            // StatusBar lays its items out in a DockPanel, so the Dock attached property decides
            // which edge the pane sticks to.
            if (alignRight)
            {
                item.HorizontalAlignment = HorizontalAlignment.Right;
                DockPanel.SetDock(item, Dock.Right);
            }
            else
            {
                DockPanel.SetDock(item, Dock.Left);
            }

            if (stretch)
            {
                item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            }

            _bar.Items.Add(item);
            // Reusing a name replaces the map entry, so SetText then reaches only the newest pane
            // while the older one stays in the bar.
            _panes[name] = textBlock;

            ApplyChrome();
            return textBlock;
        }

        /// <summary>
        /// Inserts an expander / spring that fills the remaining horizontal
        /// space. Only useful when at least one pane is right-aligned (so the
        /// spring has something on the right to push).
        /// </summary>
        public void AddSpring()
        {
            // NaN width means automatic sizing, letting the item take the space its alignment and
            // the panel give it instead of a fixed width.
            StatusBarItem spring = new()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Width = double.NaN,
            };
            // The transparent Border with MinWidth 8 keeps at least 8 units of gap even when there
            // is no space left to fill.
            spring.Content = new Border
            {
                Background = Brushes.Transparent,
                MinWidth = 8,
            };
            spring.Padding = new Thickness(0);
            spring.Margin = new Thickness(0);
            // ApplyChrome looks for this tag to tell springs apart from panes and separators.
            spring.Tag = "spring";

            _bar.Items.Add(spring);
            ApplyChrome();
        }

        /// <summary>
        /// Adds a thin vertical separator between panes, colored from the
        /// active theme.
        /// </summary>
        public void AddSeparator(bool alignRight = false)
        {
            // A 1-wide item with only a right border of 1 draws as a single vertical line; the
            // gray border is replaced with the theme's BorderColor brush in ApplyChrome.
            StatusBarItem sep = new()
            {
                Width = 1,
                Margin = new Thickness(4, 3, 4, 3),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = Brushes.Gray,
                Padding = new Thickness(0),
                Tag = "separator",
            };

            if (alignRight)
            {
                sep.HorizontalAlignment = HorizontalAlignment.Right;
                DockPanel.SetDock(sep, Dock.Right);
            }
            else
            {
                DockPanel.SetDock(sep, Dock.Left);
            }

            _bar.Items.Add(sep);
            ApplyChrome();
        }

        /// <summary>Update the text of a named pane.</summary>
        public void SetText(string name, string text)
        {
            // Unknown names end as a silent no-op: neither the map lookup nor the scan below
            // matches, and nothing is thrown.
            if (_panes.TryGetValue(name, out TextBlock? block))
            {
                block.Text = text;
                return;
            }

            // Fallback: a pane added directly to Items bypasses AddPane, so walk
            // the StatusBarItems collection and set the matching child TextBlock.
            foreach (object item in _bar.Items)
            {
                if (item is StatusBarItem sbi &&
                    sbi.Content is TextBlock tb &&
                    string.Equals(tb.Name, name, StringComparison.Ordinal))
                {
                    tb.Text = text;
                    _panes[name] = tb; // cache for next time
                    return;
                }
            }
        }

        /// <summary>Update the tooltip of a named pane.</summary>
        public void SetToolTip(string name, string toolTip)
        {
            // Unlike SetText there is no scan of Items, so a pane absent from the map keeps its
            // tooltip unchanged.
            if (_panes.TryGetValue(name, out TextBlock? block))
            {
                block.ToolTip = toolTip;
            }
        }

        /// <summary>
        /// Wires the strip's title pane to <paramref name="window"/>'s
        /// <c>Title</c> dependency property. If a pane keyed "__WindowTitle"
        /// already exists it's reused; otherwise a new semibold pane is
        /// inserted at the start, followed by a separator.
        /// </summary>
        public void BindWindowTitle(Window window)
        {
            ArgumentNullException.ThrowIfNull(window);
            // Unbinding first drops any earlier window's subscription and removes its title pane
            // and separator, so repeated calls leave one title pane.
            UnbindWindowTitle();

            if (_panes.ContainsKey("__WindowTitle"))
            {
                // Pane already exists — update its text and bind.
                SetText("__WindowTitle", window.Title ?? "");
                _titleBoundWindow = window;
                HookTitle(window);
                return;
            }

            TextBlock titleBlock = new()
            {
                Name = "WindowTitleStatus",
                Text = window.Title ?? "",
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 8, 0),
            };

            StatusBarItem wrapper = new()
            {
                Content = titleBlock,
            };

            StatusBarItem sep = new()
            {
                Width = 1,
                Margin = new Thickness(0, 2, 8, 2),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = Brushes.Gray,
                Padding = new Thickness(0),
                Tag = "separator",
            };

            // Both inserts go to index 0, so the second pushes the first along and the result
            // reads title pane then separator, ahead of the existing items.
            _bar.Items.Insert(0, sep);
            _bar.Items.Insert(0, wrapper);
            // The pane is keyed by the constant titleTag, not by its element name, so HookTitle's
            // handler finds it with SetText(titleTag, ...).
            _panes[titleTag] = titleBlock;
            _titleBoundWindow = window;
            HookTitle(window);
            ApplyChrome();
        }

        /// <summary>Remove the title pane created by <see cref="BindWindowTitle"/>.</summary>
        public void UnbindWindowTitle()
        {
            if (_titleBoundWindow is not null && _titleDescriptor is not null && _titleChangedHandler is not null)
            {
                _titleDescriptor.RemoveValueChanged(_titleBoundWindow, _titleChangedHandler);
            }

            _titleBoundWindow = null;
            _titleDescriptor = null;
            _titleChangedHandler = null;

            // The pane is removed from the map whether or not a window was bound, so this also
            // drops a pane registered under the title key by other means.
            if (_panes.Remove(titleTag, out TextBlock? titleBlock))
            {
                for (int i = _bar.Items.Count - 1; i >= 0; i--)
                {
                    if (_bar.Items[i] is StatusBarItem sbi && sbi.Content == titleBlock)
                    {
                        // After RemoveAt(i), the item that followed now sits at index i; with
                        // [title, separator, paneA], removing index 0 leaves the separator at 0,
                        // and it is removed too.
                        _bar.Items.RemoveAt(i);
                        // Also pull the trailing separator if there is one.
                        if (i < _bar.Items.Count &&
                            _bar.Items[i] is StatusBarItem sep &&
                            sep.Tag as string == "separator")
                        {
                            _bar.Items.RemoveAt(i);
                        }

                        break;
                    }
                }
            }
        }

        private void HookTitle(Window window)
        {
            // The handler captures window, so it keeps updating from the window it was created
            // for.
            _titleChangedHandler = (_, _) => SetText(titleTag, window.Title ?? "");
            _titleDescriptor = DependencyPropertyDescriptor.FromProperty(Window.TitleProperty, typeof(Window));
            _titleDescriptor?.AddValueChanged(window, _titleChangedHandler);
            // Calling the handler once copies the current title into the pane, because
            // AddValueChanged reports only later changes.
            _titleChangedHandler(null, EventArgs.Empty);
        }

        public void ApplyChrome()
        {
            // Static providers are handed to the hooks again on every call, so ones bound after
            // construction or loading still apply.
            _hooks.ResolveFromStatics(Themes, Languages, Layouts, Zoom);

            IThemeProvider? themes = _hooks.Themes ?? Themes;
            ILayoutProvider? layouts = _hooks.Layouts ?? Layouts;
            // Zoom falls back from the instance hook to the static property to UiZoom.Current.
            UiZoom? zoom = _hooks.Zoom ?? Zoom ?? UiZoom.Current;

            if (themes is not null)
            {
                _palette.Theme = themes;
            }

            if (layouts is not null)
            {
                _palette.Layout = layouts;
            }

            // Invalidate runs before the font size and brushes are read, so provider changes show
            // up in the values below.
            _palette.Invalidate();

            // The bar uses one point less than the palette font, but never below 11: a palette
            // size of 13 gives 12, and 11 gives 11 rather than 10.
            double baseFont = Math.Max(11.0, _palette.FontSize - 1.0);
            SolidColorBrush background = _palette.Brush("HeaderBackground");
            SolidColorBrush foreground = _palette.Brush("HeaderForeground");
            SolidColorBrush border = _palette.Brush("BorderColor");

            _bar.Background = background;
            _bar.Foreground = foreground;
            _bar.BorderBrush = border;
            _bar.FontSize = baseFont;
            _bar.Padding = new Thickness(10, 2, 8, 2);

            // Colors and font are set on every StatusBarItem, so items added directly to Items
            // also follow the theme on the next ApplyChrome.
            foreach (object child in _bar.Items)
            {
                if (child is not StatusBarItem sbi)
                {
                    continue;
                }

                sbi.Background = background;
                sbi.Foreground = foreground;
                sbi.FontSize = baseFont;

                if (sbi.Content is TextBlock tb)
                {
                    tb.Foreground = foreground;
                    tb.FontSize = baseFont;

                    // Refresh pane map in case a pane was added directly to Items.
                    if (!string.IsNullOrEmpty(tb.Name))
                    {
                        // Any named TextBlock found in the bar is added to the map, so SetText and
                        // SetToolTip can reach it; the title pane also gets a second entry under
                        // its element name.
                        _panes[tb.Name] = tb;
                    }
                }
                else if (object.Equals(sbi.Tag, "separator") ||
                         (sbi.Content is null && sbi.BorderThickness.Right > 0))
                {
                    sbi.BorderBrush = border;
                    sbi.Background = background;
                }
                else if (object.Equals(sbi.Tag, "spring"))
                {
                    if (sbi.Content is Border bSpring)
                    {
                        bSpring.Background = Brushes.Transparent;
                    }
                }
            }

            // With AllowUiZoom off the scale is fixed at 1.0; otherwise the zoom value is passed
            // through UiZoom.Snap before both axes are set.
            double zoomValue = AllowUiZoom ? UiZoom.Snap(zoom!.Value) : 1.0;
            _zoomTransform.ScaleX = zoomValue;
            _zoomTransform.ScaleY = zoomValue;
        }

        /// <summary>
        /// Accepts a leading letter or underscore followed by letters, digits or underscores:
        /// "Status1" and "_pane" pass, while "1st" and "line-count" fail.
        /// </summary>
        private static bool IsValidElementName(string name)
        {
            if (!(char.IsLetter(name[0]) || name[0] == '_'))
            {
                return false;
            }
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Key for the window title pane in the map, used by BindWindowTitle, HookTitle's handler
        /// and UnbindWindowTitle.
        /// </summary>
        private const string titleTag = "__WindowTitle";
    }
}
