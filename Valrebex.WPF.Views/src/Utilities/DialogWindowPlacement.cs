/*
 * Restores and saves a dialog window's size, position and state, keyed by a name in the
 * application's form settings. Register loads the geometry at once and saves it again when the
 * window closes. Load adds a grid-configuration caption action at most once per window. It then
 * reads the saved geometry, falls back to a per-name default size centered on the owner when the
 * saved size is too small, clamps the result to the virtual screen and applies it. Save stores the
 * restore bounds of a maximized or minimized window, so the normal-state geometry is what gets
 * kept.
 */
using System;
using System.ComponentModel;
using Fast.Wpf;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Restores and persists dialog/editor window geometry.
/// </summary>
internal static class DialogWindowPlacement {
    /// <summary>
    /// Per-window flag marking that the caption action was already handled, so repeated Load calls
    /// do not add a second caption button.
    /// </summary>
    private static readonly System.Windows.DependencyProperty HasGridConfigCaptionActionProperty =
        System.Windows.DependencyProperty.RegisterAttached(
            "HasGridConfigCaptionAction",
            typeof(bool),
            typeof(DialogWindowPlacement),
            new System.Windows.PropertyMetadata(false));
    /// <summary>
    /// Registers load-on-construction and save-on-closing behavior.
    /// </summary>
    public static void Register(System.Windows.Window window, string name) {
        Load(window, name);
        // The handler captures the window and name, so the same settings key used for loading is
        // written back on close.
        window.Closing += (_, _) => Save(window, name);
    }

    /// <summary>
    /// Loads a window position or applies a manual centered fallback.
    /// </summary>
    public static void Load(System.Windows.Window window, string name) {
        // In the designer, nothing is read or changed, including the caption action.
        if (DesignUtils.IsInDesignMode)
            return;
        EnsureGridConfigurationCaptionAction(window);
        var position = AppSettings.FormSettings[name];
        var startupLocation = System.Windows.WindowStartupLocation.Manual;
        // A saved width or height under 100 counts as having no usable entry, for example a width
        // of 0 with the name "GridEditor" gives 960 by 620.
        if (position.Width < 100 || position.Height < 100) {
            (position.Width, position.Height) = name switch {
                "SelectBatchDialog" => (1000, 640.0),
                "AddSamplesDialog" => (1000, 640.0),
                "SelectMethodDialog" => (1000, 640.0),
                "GridEditor" => (960, 620.0),
                "PlotFieldSettings" => (960, 620.0),
                "HtmlFieldSettings" => (960, 620.0),
                "GridConfiguration" => (960, 780.0),
                "SpreadDesignerDefineImportDialog" => (1000, 300.0),
                "SpreadDesignerDefineReportDialog" => (1000, 400.0),
                "SpreadDesignerDefineExportDialog" => (1000, 400.0),
                "SpreadDesignerAddSheetDialog" => (560, 520.0),
                "ColorEditor" => (1200, 800.0),
                "FormatEditor" => (720, 640.0),
                "SampleExtraction" => (900, 520.0),
                "AppendMethodConflict" => (720, 480.0),
                "AppendWorkbookConflict" => (560, 420.0),
                "RemoveSamples" => (860, 480.0),
                "RecoveryBatchPrompt" => (720, 420.0),
                _ => (800, 600.0)
            };
            // Only fallback sizes are centered on the owner; saved geometry keeps the Manual
            // placement.
            startupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }
        // With a screen height of 1080, Top 900 and Height 620, Top becomes 460.
        ClampToVirtualScreen(position);
        window.WindowStartupLocation = startupLocation;
        Apply(window, position);
    }

    /// <summary>
    /// Saves the current or restored window position.
    /// </summary>
    public static void Save(System.Windows.Window window, string name) {
        // True for both Maximized and Minimized, where Left/Top/Width/Height do not describe the
        // normal-state bounds.
        var restored = window.WindowState != System.Windows.WindowState.Normal;
        // Minimized is stored as Normal, so a reopened dialog never starts minimized.
        var savedState = window.WindowState is System.Windows.WindowState.Normal
            or System.Windows.WindowState.Maximized
            ? window.WindowState
            : System.Windows.WindowState.Normal;
        var position = new FormSizeAndPosition {
            Left = restored ? window.RestoreBounds.Left : window.Left,
            Top = restored ? window.RestoreBounds.Top : window.Top,
            Width = restored ? window.RestoreBounds.Width : window.Width,
            Height = restored ? window.RestoreBounds.Height : window.Height,
            WindowState = (int)savedState
        };
        AppSettings.FormSettings[name] = position;
        AppSettings.FormSettings.Save();
    }
    private static void EnsureGridConfigurationCaptionAction(System.Windows.Window window) {
        // Returns early once the flag is set; because the catch below leaves it unset, a failed
        // attempt is retried on the next Load.
        if ((bool)window.GetValue(HasGridConfigCaptionActionProperty))
            return;
        try {
            // Designer surfaces get no caption action but are still flagged so the check is not
            // repeated.
            if (Report.Designer.SpreadDesignerTheme.IsDesignerSurface(window)) {
                window.SetValue(HasGridConfigCaptionActionProperty, true);
                return;
            }
            // An existing ShellFrame content is reused; otherwise a shell is installed into the
            // window first.
            var shell = window.Content as ShellFrame ?? FastAppServices.InstallShell(window);
            shell.AddCaptionAction("\uE713", "Grid configuration",
                () => GridConfigurationWindow.ShowOrFocus(window));
            window.SetValue(HasGridConfigCaptionActionProperty, true);
        } catch {
        }
    }
    private static void Apply(System.Windows.Window window, FormSizeAndPosition position) {
        // Bounds are assigned in Normal state so they set the normal geometry, and a saved
        // Maximized state is reapplied afterwards.
        window.WindowState = System.Windows.WindowState.Normal;
        window.Left = position.Left;
        window.Top = position.Top;
        window.Width = position.Width;
        window.Height = position.Height;
        // Rejects stored integers outside the enum; a stored Minimized value leaves the window
        // Normal.
        if (Enum.IsDefined(typeof(System.Windows.WindowState), position.WindowState)) {
            var state = (System.Windows.WindowState)position.WindowState;
            if (state is System.Windows.WindowState.Normal or System.Windows.WindowState.Maximized)
                window.WindowState = state;
        }
    }

    private static void ClampToVirtualScreen(FormSizeAndPosition position) {
        if (position.Top + position.Height > System.Windows.SystemParameters.VirtualScreenHeight) {
            position.Top = System.Windows.SystemParameters.VirtualScreenHeight - position.Height;
        }
        if (position.Left + position.Width > System.Windows.SystemParameters.VirtualScreenWidth) {
            position.Left = System.Windows.SystemParameters.VirtualScreenWidth - position.Width;
        }
        // Runs after the far-edge checks, so a window larger than the screen is pinned at 0
        // without being resized.
        if (position.Top < 0) {
            position.Top = 0;
        }
        if (position.Left < 0) {
            position.Left = 0;
        }
    }
}
