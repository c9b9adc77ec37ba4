/*
 * Shows a short-lived zoom-percentage badge over the active registered window each time UiZoom
 * raises OverlayRequested. Attach registers each window once, subscribes to that event on first
 * use, and keeps SuppressLocalOverlays set while any window is registered. Closing the last
 * registered window clears the flag. Each Host inserts its badge into its window's content tree,
 * shows it at full opacity, holds it for 700 ms, then fades it out with a 60 ms timer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fast.Wpf;

public static class UiZoomOverlay {
    private static readonly List<Host> Hosts = [];
    private static bool _hooked;

    public static void Attach(Window window) {
        ArgumentNullException.ThrowIfNull(window);
        // Repeat calls for the same window return here, so its Closed and Loaded handlers are not
        // added twice.
        if (Hosts.Any(h => h.Window == window)) {
            return;
        }

        EnsureHook();
        UiZoom.Current.SuppressLocalOverlays = true;
        Host host = new(window);
        Hosts.Add(host);
        window.Closed += OnWindowClosed;
        if (window.IsLoaded) {
            host.EnsureBadge();
        } else {
            // The handler stays subscribed, so a later Loaded runs EnsureBadge again, which
            // returns early once the badge has a parent.
            window.Loaded += (_, _) => host.EnsureBadge();
        }
    }

    private static void EnsureHook() {
        // The flag limits the subscription to one; it is not removed when the last window closes.
        if (_hooked) {
            return;
        }

        _hooked = true;
        UiZoom.Current.OverlayRequested += OnOverlayRequested;
    }

    private static void OnWindowClosed(object? sender, EventArgs e) {
        if (sender is not Window window) {
            return;
        }

        window.Closed -= OnWindowClosed;
        // Walking backwards lets RemoveAt drop entries without skipping the one that shifts into
        // the freed index.
        for (int i = Hosts.Count - 1; i >= 0; i--) {
            if (Hosts[i].Window == window) {
                Hosts[i].Dispose();
                Hosts.RemoveAt(i);
            }
        }

        if (Hosts.Count == 0) {
            UiZoom.Current.SuppressLocalOverlays = false;
        }
    }

    private static void OnOverlayRequested() {
        // Only the first registered window that is both active and loaded gets the badge; if none
        // qualifies, nothing is shown.
        Hosts.FirstOrDefault(h => h.Window.IsActive && h.Window.IsLoaded)?.Show();
    }

    private sealed class Host {
        private readonly TextBlock _label = new() { FontSize = 15, FontWeight = FontWeights.SemiBold };
        private readonly Border _badge;
        private readonly DispatcherTimer _fadeTimer = new() { Interval = TimeSpan.FromMilliseconds(60) };
        private double _opacity;

        public Host(Window window) {
            Window = window;
            _badge = new Border {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(6),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false,
                Child = _label,
            };
            Panel.SetZIndex(_badge, int.MaxValue);
            ApplyTheme();
            _fadeTimer.Tick += (_, _) => {
                // A step of 0.08 per 60 ms tick reaches zero on the 13th tick, about 780 ms after
                // fading starts, and then the badge collapses.
                _opacity = Math.Max(0, _opacity - 0.08);
                _badge.Opacity = _opacity;
                if (_opacity <= 0) {
                    _fadeTimer.Stop();
                    _badge.Visibility = Visibility.Collapsed;
                }
            };
        }

        public Window Window { get; }

        public void ApplyTheme() {
            // ChromeControl.Themes takes precedence over ShellFrame.Themes; if both are null, the
            // palette keeps its current theme but is still invalidated.
            if (ChromeControl.Themes != null) {
                Palette.Theme = ChromeControl.Themes;
            } else if (ShellFrame.Themes != null) {
                Palette.Theme = ShellFrame.Themes;
            }
            Palette.Invalidate();
            _badge.Background = Palette.Brush("OverlayBackground");
            _label.Foreground = Palette.Brush("OverlayForeground");
        }

        public void EnsureBadge() {
            if (_badge.Parent != null) {
                return;
            }

            if (Window.Content is ShellFrame frame) {
                frame.AddOverlay(_badge);
            } else if (Window.Content is Grid grid) {
                // A grid with no definitions still has one implicit row and column, so the span is
                // at least 1 and covers the whole grid.
                int rows = Math.Max(1, grid.RowDefinitions.Count);
                int columns = Math.Max(1, grid.ColumnDefinitions.Count);
                Grid.SetRow(_badge, 0);
                Grid.SetColumn(_badge, 0);
                Grid.SetRowSpan(_badge, rows);
                Grid.SetColumnSpan(_badge, columns);
                grid.Children.Add(_badge);
            } else if (Window.Content is Panel panel) {
                panel.Children.Add(_badge);
            } else {
                // Content is cleared before it is re-added because an element can have only one
                // logical parent.
                Grid overlayHost = new();
                if (Window.Content is UIElement content) {
                    Window.Content = null;
                    overlayHost.Children.Add(content);
                }
                overlayHost.Children.Add(_badge);
                Window.Content = overlayHost;
            }
        }

        public void Show() {
            EnsureBadge();
            ApplyTheme();
            // The zoom factor becomes a rounded percentage, for example 1.25 gives "125%".
            _label.Text = $"{(int)Math.Round(UiZoom.Current.Value * 100)}%";
            _opacity = 1;
            _badge.Opacity = 1;
            _badge.Visibility = Visibility.Visible;
            _fadeTimer.Stop();
            // Any fade already in progress stops, and the 700 ms one-shot timer restarts it, so
            // the badge holds at full opacity before it fades.
            DispatcherTimer restart = new() { Interval = TimeSpan.FromMilliseconds(700) };
            restart.Tick += (_, _) => {
                restart.Stop();
                _fadeTimer.Start();
            };
            restart.Start();
        }

        public void Dispose() {
            _fadeTimer.Stop();
            // The badge is removed only when its parent is a Panel, which covers every parent
            // EnsureBadge creates apart from ShellFrame.AddOverlay.
            if (_badge.Parent is Panel panel) {
                panel.Children.Remove(_badge);
            }
        }
    }

    private static readonly ThemePalette Palette = new();
}
