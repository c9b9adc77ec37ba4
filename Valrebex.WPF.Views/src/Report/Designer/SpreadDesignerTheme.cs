using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Report.Designer
{
    /// <summary>Applies a light theme to the report spread designer windows: stamps light brushes into the window-local resources, pins the hosted grids to a light theme view and switches the system title bar to light.</summary>
    /// <remarks>The localized <c>SystemColors.*Key</c> entries that the designer controls bind to resolve through the window-local resources stamped here. <see cref="LightTheme" /> reads the <c>Light</c> flavor of the shared workbook theme first and falls back to the default theme provider.</remarks>
    internal static class SpreadDesignerTheme
    {
        /// <summary>
        /// Shared by every ColorOf lookup; only its built-in keys are read here, so the stamped
        /// light tones never depend on the workbook theme.
        /// </summary>
        static readonly Fast.DefaultThemeProvider DefaultColors = new Fast.DefaultThemeProvider();

        /// <summary>
        /// DWM attribute id for immersive dark mode; writing 0 to it asks for the light title bar.
        /// </summary>
        const int DwmWaUseImmersiveDarkMode = 20;

        /// <summary>The exact designer namespace; prefix matching would include unrelated hosts.</summary>
        const string DesignerNamespace = "Valrebex.WPF.Views.Report.Designer";

        /// <summary>The classic designer window lives outside that namespace.</summary>
        const string DesignerMainWindowFullName = "ReportDesign.Views.MainWindow";

        /// <summary>
        /// Built lazily on first use so the app theme services are initialized before the view
        /// wraps them; the view is then reused for every grid.
        /// </summary>
        static Fast.IThemeProvider? _lightTheme;

        /// <summary>Light view of the shared themes: the workbook's <c>Light</c> flavor first, the default theme provider for the rest.</summary>
        internal static Fast.IThemeProvider LightTheme
        {
            get
            {
                // Not locked; this is only expected to run on the UI thread, where a second
                // initialization cannot interleave.
                if (_lightTheme == null)
                {
                    FastAppServices.Initialize();
                    _lightTheme = new LightThemeView(FastAppServices.Themes);
                }

                return _lightTheme;
            }
        }

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

        /// <summary>True when the window or one of its owners is a designer window.</summary>
        internal static bool IsDesignerSurface(Window? window)
        {
            if (window == null)
            {
                return false;
            }

            if (IsDesignerType(window.GetType()))
            {
                return true;
            }

            // Dialogs owned by a designer window, directly or through a chain of owners, count as
            // designer surfaces too.
            for (Window? owner = window.Owner; owner != null; owner = owner.Owner)
            {
                if (IsDesignerType(owner.GetType()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Matches the type or one of its base types by name, so the designer types need not be referenced from this assembly.</summary>
        internal static bool IsDesignerType(Type type)
        {
            for (Type? current = type; current != null; current = current.BaseType)
            {
                // Namespace is compared exactly, so types in nested namespaces below the designer
                // namespace do not match.
                if (string.Equals(current.FullName, "Fluent.RibbonWindow", StringComparison.Ordinal) ||
                    string.Equals(current.FullName, DesignerMainWindowFullName, StringComparison.Ordinal) ||
                    string.Equals(current.Namespace, DesignerNamespace, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        internal static void Apply(global::System.Windows.Window? window)
        {
            if (window == null)
            {
                return;
            }

            // Resources are stamped before Background and Foreground are read, because Brush looks
            // them up in this same dictionary.
            StampLightResources(window.Resources);
            // Fluent ribbon windows keep their own background and foreground; only the resources
            // and the title bar are changed there.
            if (!FluentRibbonExceptionGuard.IsFluentRibbonWindow(window))
            {
                window.Background = Brush("AppSurfaceBackgroundBrush", window.Resources);
                window.Foreground = Brush("AppSurfaceForegroundBrush", window.Resources);
            }

            // Only grids already in the logical tree are reached; grids created later must call
            // PinGrid themselves.
            PinDescendantGrids(window);
            ApplyLightTitleBar(window);

            // Without a handle yet the title bar cannot be changed, so apply it again once the window has one.
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
            {
                window.SourceInitialized += OnDesignerSourceInitialized;
            }
        }

        static void OnDesignerSourceInitialized(object? sender, global::System.EventArgs e)
        {
            if (sender is not Window window)
            {
                return;
            }

            // Unsubscribed first so the handler runs once per window and holds no lasting
            // reference to it.
            window.SourceInitialized -= OnDesignerSourceInitialized;
            ApplyLightTitleBar(window);
        }

        /// <summary>Pins every <see cref="Fast.Grid.GridControl" /> in the logical tree to the light theme view.</summary>
        static void PinDescendantGrids(DependencyObject root)
        {
            if (root is Fast.Grid.GridControl grid)
            {
                PinGrid(grid);
            }

            // Logical children include strings and other non-visual content, so only
            // DependencyObject children are walked.
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                PinDescendantGrids(child);
            }
        }

        /// <summary>Pins one grid to the light theme view; also usable for grids realized after the window was themed.</summary>
        internal static void PinGrid(Fast.Grid.GridControl grid)
        {
            ArgumentNullException.ThrowIfNull(grid);

            // Every grid gets the same cached light view instance.
            grid.Palette.Theme = LightTheme;

            // Toggling ShowOuterBorder to true and back makes the grid rebuild its border with the
            // new palette. When there was no local value (null), the local value is cleared again
            // instead of leaving true set, so inherited or styled values still apply.
            bool? outerBorder = grid.ShowOuterBorder;
            grid.ShowOuterBorder = true;
            if (outerBorder == null)
            {
                grid.ClearValue(Fast.Grid.GridControl.ShowOuterBorderProperty);
            }
            else
            {
                grid.ShowOuterBorder = outerBorder;
            }

            // Redraws so the new palette shows without waiting for the next change.
            grid.Refresh();
        }

        static void StampLightResources(ResourceDictionary resources)
        {
            // Each tone comes from the default theme provider when it knows the key; the hex bytes
            // are used only when it does not.
            Color background = ColorOf("Background", 0xFF, 0xFF, 0xFF);
            Color foreground = ColorOf("Foreground", 0x0F, 0x17, 0x2A);
            Color controlBorder = ColorOf("BorderColor", 0xE2, 0xE8, 0xF0);
            Color secondaryHeader = ColorOf("HeaderBackground", 0xF1, 0xF5, 0xF9);
            Color headerText = ColorOf("HeaderForeground", 0x33, 0x41, 0x55);
            Color footer = ColorOf("GridBackground", 0xF8, 0xFA, 0xFC);
            Color selection = ColorOf("SelectionColor", 0x3B, 0x82, 0xF6);
            Color checkBoxBorder = ColorOf("CheckBoxBorderColor", 0x94, 0xA3, 0xB8);
            Color alternateRow = ColorOf("AlternateRowBackground", 0xF3, 0xF4, 0xF6);
            Color inputBackground = ColorOf("InputBackground", 0xFF, 0xFF, 0xFF);
            Color inputForeground = ColorOf("InputForeground", 0x0F, 0x17, 0x2A);

            // Fixed light chrome tones that have no theme key.
            var disabledButtonFill = Color.FromRgb(0xE6, 0xE6, 0xE6);
            var disabledButtonText = Color.FromRgb(0x7A, 0x7A, 0x7A);
            var disabledButtonBorder = Color.FromRgb(0xBF, 0xBF, 0xBF);
            // Mixing 18% toward white: with the fallback selection 0x3B,0x82,0xF6 red becomes
            // round(59 + 196 * 0.18) = 94 (0x5E).
            var accentHover = MixToward(selection, Colors.White, 0.18);
            var accentPressed = MixToward(selection, Colors.Black, 0.22);
            // Alpha 0x22 (34 of 255, about 13%) gives a faint tint of the accent over any surface.
            Color accentSubtle = Color.FromArgb(0x22, selection.R, selection.G, selection.B);
            var accentHighlightText = Colors.White; // white text on the saturated accent fill

            // Shared frozen brushes are stamped under several keys; frozen brushes cannot be
            // changed afterwards, so one key's brush cannot be altered through another.
            SolidColorBrush backgroundBrush = Frozen(background);
            SolidColorBrush foregroundBrush = Frozen(foreground);
            SolidColorBrush borderBrush = Frozen(controlBorder);
            SolidColorBrush selectionBrush = Frozen(selection);
            SolidColorBrush accentSelectionBrush = Frozen(accentHighlightText);

            Fast.Wpf.ChromeSystemColors.ApplyWindowChrome(resources, backgroundBrush, foregroundBrush, borderBrush, selectionBrush, accentSelectionBrush);

            // Templates that bind the localized SystemColors keys directly.
            Set(resources, SystemColors.ControlLightBrushKey, backgroundBrush);
            Set(resources, SystemColors.ControlLightLightBrushKey, backgroundBrush);
            Set(resources, SystemColors.GrayTextBrushKey, Frozen(disabledButtonText));
            // Inactive selection is the accent mixed 55% toward white, so it stays visible but
            // lighter than the active selection.
            Set(resources, SystemColors.InactiveSelectionHighlightBrushKey, Frozen(MixToward(selection, Colors.White, 0.55)));
            Set(resources, SystemColors.InactiveSelectionHighlightTextBrushKey, Frozen(Colors.Black));
            Set(resources, SystemColors.MenuHighlightBrushKey, selectionBrush);

            Set(resources, "AppAccentBrush", selectionBrush);
            Set(resources, "AppAccentHoverBrush", Frozen(accentHover));
            Set(resources, "AppAccentPressedBrush", Frozen(accentPressed));
            Set(resources, "AppAccentSubtleBackgroundBrush", Frozen(accentSubtle));

            // MenuItem chrome.
            Set(resources, "AppMenuBackgroundBrush", Frozen(footer));
            Set(resources, "AppMenuForegroundBrush", foregroundBrush);
            Set(resources, "AppMenuCheckedForegroundBrush", Frozen(Colors.Black));
            Set(resources, "AppMenuCheckmarkBrush", Frozen(accentPressed));
            Set(resources, "AppMenuCheckmarkBackgroundBrush", Frozen(accentSubtle));
            Set(resources, "AppMenuSelectionBackgroundBrush", selectionBrush);        // MenuItem.Highlighted
            Set(resources, "AppMenuSelectionForegroundBrush", accentSelectionBrush);
            Set(resources, "AppMenuDisabledForegroundBrush", Frozen(disabledButtonText));
            Set(resources, "AppMenuBorderBrush", borderBrush);
            Set(resources, "AppMenuSeparatorBrush", borderBrush);

            // Surface, control and button chrome.
            Set(resources, "AppSurfaceBackgroundBrush", backgroundBrush);
            Set(resources, "AppSurfaceForegroundBrush", foregroundBrush);
            Set(resources, "AppControlBackgroundBrush", backgroundBrush);
            Set(resources, "AppControlForegroundBrush", foregroundBrush);
            Set(resources, "AppControlBorderBrush", borderBrush);
            Set(resources, "AppButtonBackgroundBrush", backgroundBrush);
            Set(resources, "AppButtonForegroundBrush", foregroundBrush);
            Set(resources, "AppButtonBorderBrush", borderBrush);
            Set(resources, "AppButtonHoverBackgroundBrush", Frozen(alternateRow));
            Set(resources, "AppButtonPressedBackgroundBrush", Frozen(secondaryHeader));
            Set(resources, "AppButtonDisabledBackgroundBrush", Frozen(disabledButtonFill));
            Set(resources, "AppButtonDisabledForegroundBrush", Frozen(disabledButtonText));
            Set(resources, "AppButtonDisabledBorderBrush", Frozen(disabledButtonBorder));

            Set(resources, "AppButtonAccentForegroundBrush", accentSelectionBrush);

            Set(resources, "AppCheckBoxBackgroundBrush", backgroundBrush);
            Set(resources, "AppCheckBoxForegroundBrush", foregroundBrush);
            Set(resources, "AppCheckBoxBorderBrush", Frozen(checkBoxBorder));
            Set(resources, "AppCheckBoxGlyphBrush", selectionBrush);

            Set(resources, "AppPanelBackgroundBrush", Frozen(secondaryHeader));  // .fthm HeaderBackground
            Set(resources, "AppPanelForegroundBrush", Frozen(headerText));       // .fthm HeaderForeground
            Set(resources, "AppPanelBorderBrush", borderBrush);
            Set(resources, "AppToolBarBackgroundBrush", Frozen(secondaryHeader));
            Set(resources, "AppToolBarForegroundBrush", Frozen(headerText));
            Set(resources, "AppToolBarBorderBrush", borderBrush);

            // Tab headers use the panel tone so the tab strip stays distinct from the page area.
            Set(resources, "AppTabItemBackgroundBrush", Frozen(secondaryHeader));
            Set(resources, "AppTabItemForegroundBrush", foregroundBrush);
            Set(resources, "AppTabItemBorderBrush", borderBrush);
            Set(resources, "AppTabItemSelectedBackgroundBrush", backgroundBrush);
            Set(resources, "AppTabItemSelectedForegroundBrush", foregroundBrush);
            Set(resources, "AppTabItemHoverBackgroundBrush", Frozen(alternateRow));

            Set(resources, "AppInputBackgroundBrush", Frozen(inputBackground));
            Set(resources, "AppInputForegroundBrush", Frozen(inputForeground));
            Set(resources, "AppInputBorderBrush", Frozen(checkBoxBorder));

            // Fixed light scroll bar tones.
            Set(resources, "Fast.ScrollBar.Background", Frozen(Colors.Transparent));
            // Fixed greys, the same whatever the theme provider returns.
            Set(resources, "Fast.ScrollBar.Foreground", Frozen(Color.FromRgb(0x88, 0x88, 0x88)));
            Set(resources, "Fast.ScrollBar.Thumb", Frozen(Color.FromRgb(0xA8, 0xA8, 0xA8)));
            Set(resources, "Fast.ScrollBar.ThumbHover", Frozen(Color.FromRgb(0x8A, 0x8A, 0x8A)));
            Set(resources, "Fast.ScrollBar.TrackHover", Frozen(Color.FromArgb(0x14, 0x00, 0x00, 0x00)));
            Set(resources, "Fast.ScrollBar.Grip", Frozen(Color.FromRgb(0x4A, 0x4A, 0x4A)));
        }

        /// <summary>Switches the system title bar of the window to the light mode; does nothing while the window has no handle.</summary>
        static void ApplyLightTitleBar(Window window)
        {
            try
            {
                // Any interop or DWM failure is swallowed below; the title bar then stays as the
                // system drew it.
                var hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                var light = 0;
                // The HRESULT is not checked; systems without this attribute simply keep the
                // default title bar.
                DwmSetWindowAttribute(hwnd, DwmWaUseImmersiveDarkMode, ref light, sizeof(int));
            }
            catch
            {
            }
        }

        /// <summary>Theme value from the default theme provider, or the given color when the key is unknown.</summary>
        static Color ColorOf(string key, byte r, byte g, byte b)
        {
            var theme = DefaultColors;
            // FastColor is copied channel by channel, alpha included, into a WPF Color.
            return theme.TryGetColor(key, out var c)
                ? Color.FromArgb(c.A, c.R, c.G, c.B)
                : Color.FromRgb(r, g, b);
        }

        static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            // Freezing is for cross-thread use and lower change-tracking cost; a brush that cannot
            // be frozen is returned unfrozen.
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        static void Set(ResourceDictionary resources, object key, object value) => resources[key] = value;

        static Brush Brush(string key, ResourceDictionary resources) =>
            resources[key] as Brush ?? global::System.Windows.Media.Brushes.White;

        /// <summary>Moves <paramref name="from" /> toward <paramref name="toward" /> by <paramref name="amount" /> (clamped to 0..1) and keeps the alpha of <paramref name="from" />.</summary>
        static Color MixToward(Color from, Color toward, double amount)
        {
            // Amount is clamped first, so values outside 0..1 give from (0) or toward (1) and
            // never overshoot.
            amount = System.Math.Clamp(amount, 0.0, 1.0);
            // Rounded and clamped before the byte cast so the result stays in 0..255.
            byte Mix(byte a, byte b) => (byte)System.Math.Clamp(System.Math.Round(a + (b - a) * amount), 0, 255);
            return Color.FromArgb(from.A, Mix(from.R, toward.R), Mix(from.G, toward.G), Mix(from.B, toward.B));
        }

        /// <summary>Fixed <c>Light</c> theme view: the workbook's Light flavor when it has one, the default theme provider otherwise.</summary>
        sealed class LightThemeView : Fast.IThemeProvider
        {
            readonly Fast.Config.XlsxThemeProvider? _xlsx;
            readonly string _name;

            public LightThemeView(Fast.IThemeProvider source)
            {
                _name = "Light";
                ThemeNames = new[] { _name };

                // Only use the workbook provider when it actually has a Light flavor.
                _xlsx = source is Fast.Config.XlsxThemeProvider xlsxSource && xlsxSource.ThemeNames.Any(n => string.Equals(n, _name, StringComparison.OrdinalIgnoreCase))
                    ? xlsxSource
                    : null;
            }

            public IReadOnlyList<string> ThemeNames { get; }

            public string CurrentTheme => _name;

            /// <summary>Static Light; flavor switching belongs to the workbook theme service.</summary>
            public void SetTheme(string name)
            {
            }

            /// <summary>
            /// The view never changes, so subscriptions are ignored and the event never fires.
            /// </summary>
            public event global::System.Action? ThemeChanged { add { } remove { } }

            public bool TryGetColor(string key, out Fast.FastColor color) =>
                _xlsx != null && _xlsx.TryGetColor(_name, key, out color)
                || Fallback.TryGetColor(key, out color);

#pragma warning disable IDE0069
            private static readonly Fast.DefaultThemeProvider Fallback = new();
#pragma warning restore IDE0069
        }
    }
}
