/*
 * Applies shared appearance and translations to dialog-like windows: zoom as a layout scale, the
 * layout font size, Fast scroll bar styling, disabling the Ctrl+wheel zoom of Fast controls, and
 * translated titles, buttons and a few labels. Apply is the entry point; an attached flag marks a
 * window as processed, so later calls take the lighter Refresh path and the ContentRendered
 * handler is attached once. The first Apply subscribes RefreshAll to zoom, layout, language and
 * theme change events, and RefreshAll re-runs Apply over the open windows. Exceptions in these
 * passes are caught so they do not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valrebex.WPF.Views.Report.Designer;
using Valrebex.WPF.Views.Suite;
using Fast;
using Fast.Wpf;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Applies suite zoom, font size, scroll bars and translations to dialog windows.
/// </summary>
public static class DialogChrome
{
    /// <summary>
    /// Attached bool set on a window after its first full Apply and read to route later calls to
    /// Refresh.
    /// </summary>
    private static readonly DependencyProperty AppliedProperty =
        DependencyProperty.RegisterAttached(
            "DialogChromeApplied", typeof(bool), typeof(DialogChrome), new PropertyMetadata(false));

    /// <summary>
    /// Remembers a button's translation key, because after translation its Content no longer
    /// matches the English caption used to look the key up.
    /// </summary>
    private static readonly DependencyProperty ButtonKeyProperty =
        DependencyProperty.RegisterAttached(
            "DialogButtonKey", typeof(string), typeof(DialogChrome), new PropertyMetadata(null));

    /// <summary>
    /// Maps English button captions, compared ignoring case after trimming, to translation keys.
    /// </summary>
    private static readonly Dictionary<string, string> ButtonKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["OK"] = "Dialog.OK",
        ["Yes"] = "Dialog.Yes",
        ["No"] = "Dialog.No",
        ["Cancel"] = "Dialog.Cancel",
        ["Open"] = "Dialog.Open",
        ["Refresh"] = "Dialog.Refresh",
        ["Explore"] = "Dialog.Explore",
        ["Add"] = "Dialog.Add",
        ["Apply"] = "Dialog.Apply",
        ["Close"] = "Dialog.Close",
        ["Continue"] = "Dialog.Continue",
        ["Create"] = "Dialog.Create",
        ["Save"] = "Dialog.Save",
        ["Copy info"] = "Dialog.CopyInfo",
        ["Website"] = "Dialog.Website"
    };

    /// <summary>
    /// Set once the change events are subscribed, so EnsureHooks attaches each handler only one
    /// time; the subscriptions are never removed in this class.
    /// </summary>
    private static bool _hooks;

    /// <summary>
    /// Returns the translation unless it is empty or equal to the key, which counts as
    /// untranslated; for example, if Translate("Dialog.Save") returns "Dialog.Save", the caller's
    /// fallback "Save" is returned.
    /// </summary>
    public static string T(string key, string fallback)
    {
        FastAppServices.Initialize();
        var translated = FastAppServices.Languages.Translate(key);
        if (!string.IsNullOrEmpty(translated)
            && !string.Equals(translated, key, StringComparison.Ordinal))
            return translated;
        return fallback;
    }

    public static void Apply(Window window)
    {
        if (window == null || !IsChromeTarget(window))
            return;
        try
        {
            EnsureHooks();
            // A window that was already processed only gets Refresh, so a second Apply does not
            // add another ContentRendered handler.
            if (Equals(window.GetValue(AppliedProperty), true))
            {
                Refresh(window);
                return;
            }

            window.SetValue(AppliedProperty, true);
            ApplyZoomAndLayout(window);
            SuppressFastUiZoom(window);
            ApplyFastScrollBars(window);
            LocalizeChrome(window);

            // Runs the tree-walking passes again after the content has rendered, to reach elements
            // present by then; zoom and font size are not reapplied here.
            window.ContentRendered += (_, _) =>
            {
                try { SuppressFastUiZoom(window); ApplyFastScrollBars(window); LocalizeChrome(window); }
                catch { /* ignore */ }
            };
        }
        catch { /* ignore chrome sync failures */ }
    }

    public static void RefreshAll()
    {
        if (Application.Current == null)
            return;
        // The window list is copied before looping; Apply still rechecks IsChromeTarget, so a
        // flagged window that no longer qualifies is skipped.
        foreach (var w in Application.Current.Windows.OfType<Window>().ToList())
        {
            try
            {
                if (Equals(w.GetValue(AppliedProperty), true) || IsChromeTarget(w))
                    Apply(w);
            }
            catch { /* ignore */ }
        }
    }

    private static void EnsureHooks()
    {
        if (_hooks)
            return;
        _hooks = true;
        FastAppServices.Initialize();
        FastAppServices.Zoom.Changed += RefreshAll;
        FastAppServices.Layouts.LayoutChanged += RefreshAll;
        FastAppServices.Languages.LanguageChanged += RefreshAll;
        FastAppServices.Themes.ThemeChanged += RefreshAll;
    }

    private static void Refresh(Window window)
    {
        ApplyZoomAndLayout(window);
        SuppressFastUiZoom(window);
        ApplyFastScrollBars(window);
        LocalizeChrome(window);
    }

    private static bool IsChromeTarget(Window window)
    {
        var name = window.GetType().Name;

        // The two excluded names are checked first, so they are never chrome targets even if a
        // later rule would match them.
        if (name == "MainWindow" || name == "StartupProgressWindow")
            return false;

        if (name.Contains("Dialog", StringComparison.Ordinal))
            return true;

        if (name == "FastSettingsWindow" ||
            name == "GridConfigurationWindow" ||
            name == "CopyProgressDialog" ||
            name == "IndexedDataConversionProgressDialog" ||
            name == "DebugDataWindow")
            return true;

        // Any other window qualifies when it has an owner and is hidden from the taskbar, for
        // example an owned tool window with ShowInTaskbar set to false.
        return window.Owner != null && !window.ShowInTaskbar;
    }

    private static void ApplyZoomAndLayout(Window window)
    {
        FastAppServices.Initialize();
        var zoom = Fast.UiZoom.Snap(FastAppServices.Zoom.Value);
        if (window.Content is FrameworkElement fe)
        {
            // Reusing an existing ScaleTransform keeps repeated refreshes from stacking scales;
            // any other kind of LayoutTransform on the content is replaced.
            if (fe.LayoutTransform is ScaleTransform st)
            {
                st.ScaleX = zoom;
                st.ScaleY = zoom;
            }
            else
                fe.LayoutTransform = new ScaleTransform(zoom, zoom);
        }

        // The font size comes from the layout value "FontSize", with 13 passed to GetDouble as the
        // default.
        window.FontSize = FastAppServices.Layouts.GetDouble("FontSize", 13);
    }

    private static void ApplyFastScrollBars(Window window)
    {
        // Styling is applied both to the window and to its root content element.
        ScrollBarChrome.ApplyTo(window);
        if (window.Content is FrameworkElement fe)
            ScrollBarChrome.ApplyTo(fe);
    }

    /// <summary>
    /// Fast controls use Ctrl+wheel for their own UI zoom. Dialogs turn that off so that
    /// only the dialog's own zoom applies.
    /// </summary>
    private static void SuppressFastUiZoom(Window window)
    {
        foreach (var child in EnumerateLogicalAndVisual(window))
        {
            switch (child)
            {
                case Fast.Grid.GridControl grid:
                    grid.AllowUiZoom = false;
                    break;
                case Fast.Tree.TreeControl tree:
                    tree.AllowUiZoom = false;
                    break;
                case Fast.Chart.ChartControl chart:
                    chart.AllowUiZoom = false;
                    break;
                case Fast.Wpf.ChromeControl chrome:
                    chrome.AllowUiZoom = false;
                    break;
                case Fast.Wpf.ProgressBar progress:
                    progress.AllowUiZoom = false;
                    break;
                case Fast.Wpf.ButtonBar buttonBar:
                    buttonBar.AllowUiZoom = false;
                    break;
                case Fast.Wpf.ToolBarStrip toolBar:
                    toolBar.AllowUiZoom = false;
                    break;
                case Fast.Wpf.MenuBar menuBar:
                    menuBar.AllowUiZoom = false;
                    break;
                case Fast.Wpf.StatusBarStrip statusBar:
                    statusBar.AllowUiZoom = false;
                    break;
                // Context menus are themed here instead of having zoom turned off, except when
                // SpreadDesignerTheme.IsDesignerSurface reports the window as a designer surface.
                case ContextMenu contextMenu:
                    if (!SpreadDesignerTheme.IsDesignerSurface(window))
                        ContextMenuStrip.Theme(contextMenu);
                    break;
            }
        }
    }

    private static void LocalizeChrome(Window window)
    {
        // The title is handled first, then the walk translates Buttons and TextBlocks; other
        // element types are ignored.
        LocalizeTitle(window);

        foreach (var child in EnumerateLogicalAndVisual(window))
        {
            switch (child)
            {
                case System.Windows.Controls.Button button:
                    LocalizeButton(button);
                    break;
                case TextBlock textBlock:
                    LocalizeLabeledText(textBlock);
                    break;
            }
        }
    }

    private static void LocalizeTitle(Window window)
    {
        // Known dialog types get a translation key plus a fixed English fallback; every other type
        // yields a null key and keeps its current title.
        var (key, fallback) = window.GetType().Name switch
        {
            "FastSettingsWindow" => ("Dialog.Appearance", "Appearance"),
            "GridConfigurationWindow" => (null, window.Title),
            "SelectMethodDialog" => ("Dialog.LoadOrImportMethod", "Load / Import Method"),
            "SelectBatchDialog" => ("Dialog.SelectBatch", "Select Batch"),
            "SaveBatchDialog" => ("Dialog.SaveBatch", "Save Batch"),
            "CopySamplesDialog" => ("Dialog.CopySamples", "Copy Samples"),
            "AddSamplesDialog" => ("Dialog.AddSamples", "Add Samples"),
            "SampleExtractionDialog" => ("Dialog.SampleExtraction", "Sample metadata extraction"),
            "ColorSelectionDialog" => ("Dialog.Color", "Color"),
            "ColorEditorDialog" => ("Dialog.ColorEditor", "Color editor"),
            "FormatEditorDialog" => ("Dialog.FormatEditor", "Formats"),
            "CopyProgressDialog" => ("Dialog.CopyProgress", "Copy progress"),
            "IndexedDataConversionProgressDialog" => ("Dialog.IndexedConversion", "Converting sample data"),
            "AboutDialog" => ("Dialog.About", "About"),
            "LicenseDialog" => ("Dialog.License", "Instrument license"),
            "ResetUserDataDialog" => ("Dialog.ResetUserDataTitle", "Reset Valrebex data"),
            "AppendMethodConflictDialog" => ("Dialog.AddAnalytes", "Add analytes"),
            "AppendWorkbookConflictDialog" => ("Dialog.ReplaceOrSkipWorkbooks", "Replace or keep report templates"),
            "RemoveSamplesDialog" => ("Dialog.RemoveSamples", "Remove samples"),
            "RecoveryProgressDialog" => ("Dialog.RecoveryProgressTitle", "Creating recovery batch"),
            "CrashReportDialog" => ("Dialog.CrashReportTitle", "Valrebex crashed"),
            "CrashBatchReasonDialog" => ("Dialog.CrashBatchReasonTitle", "Create crash batch"),
            "RecoveryBatchPromptDialog" => ("Dialog.RecoveryPromptTitle", "Recovery batches"),
            _ => (null, window.Title)
        };

        // A blank fallback also stops the update, so a mapped type whose title would otherwise
        // become empty is left as is.
        if (key is null || string.IsNullOrWhiteSpace(fallback))
            return;
        window.Title = T(key, fallback);
    }

    private static void LocalizeButton(System.Windows.Controls.Button button)
    {
        // On the first pass the caption is looked up and its key is stored; later passes reuse the
        // stored key even though Content now holds translated text, e.g. "  Cancel " trims to
        // "Cancel", maps to "Dialog.Cancel" and is passed to T.
        if (button.GetValue(ButtonKeyProperty) is not string key)
        {
            // Buttons whose Content is not a string, or whose caption is not in ButtonKeys, are
            // left untouched.
            if (button.Content is not string content || !ButtonKeys.TryGetValue(content.Trim(), out key))
                return;
            button.SetValue(ButtonKeyProperty, key);
        }

        // Maps each key back to its English caption, so a missing translation restores the
        // original wording.
        var fallback = key switch
        {
            "Dialog.OK" => "OK",
            "Dialog.Yes" => "Yes",
            "Dialog.No" => "No",
            "Dialog.Cancel" => "Cancel",
            "Dialog.Open" => "Open",
            "Dialog.Refresh" => "Refresh",
            "Dialog.Explore" => "Explore",
            "Dialog.Add" => "Add",
            "Dialog.Apply" => "Apply",
            "Dialog.Close" => "Close",
            "Dialog.Continue" => "Continue",
            "Dialog.Create" => "Create",
            "Dialog.Save" => "Save",
            "Dialog.CopyInfo" => "Copy info",
            "Dialog.Website" => "Website",
            _ => key
        };
        button.Content = T(key, fallback);
    }

    private static void LocalizeLabeledText(TextBlock textBlock)
    {
        var raw = textBlock.Text;
        // Empty text returns here even for a TextBlock already tagged, so it stays empty.
        if (string.IsNullOrEmpty(raw))
            return;

        var text = raw.Trim();

        // Same pattern as buttons: the Tag carries the English label under a "DialogChrome:"
        // prefix, so a translated TextBlock is still recognized on later passes.
        var key = textBlock.Tag as string;
        if (key?.StartsWith("DialogChrome:", StringComparison.Ordinal) == true)
        {
            var label = key["DialogChrome:".Length..];
            textBlock.Text = T(label, label);
            return;
        }

        // Only these four captions are translated, with the English word used as both the key and
        // the fallback.
        if (text is not ("Theme" or "Layout" or "Language" or "Zoom"))
            return;

        textBlock.Tag = "DialogChrome:" + text;
        textBlock.Text = T(text, text);
    }

    private static IEnumerable<DependencyObject> EnumerateLogicalTree(DependencyObject root)
    {
        yield return root;
        // Depth-first with each parent before its children; logical children that are not
        // DependencyObjects, such as string content, are skipped.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            foreach (var nested in EnumerateLogicalTree(child))
                yield return nested;
        }
    }

    private static IEnumerable<DependencyObject> EnumerateLogicalAndVisual(DependencyObject root)
    {
        yield return root;

        // Skip(1) drops the root that EnumerateLogicalTree yields first, since it was already
        // returned above.
        foreach (var child in EnumerateLogicalTree(root).Skip(1))
            yield return child;
    }
}
