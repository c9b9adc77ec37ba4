/*
 * Builds the Gen Func reference tab: a searchable grid of built-in spreadsheet functions above a
 * WebBrowser that shows the selected function's formatted HTML description. Create wires the grid,
 * browser, history navigation and layout persistence into a PanelContext, then passes them to the
 * shared find panel with a filter over name, category and description. Grid selection,
 * Back/Forward and clicked documentation links all end in DisplayFunction. DisplayFunction
 * rewrites SpreadNet function links to in-app URLs before the page is shown. List height, field
 * widths and HTML zoom are loaded from AppSettings and saved back to it.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Suite;
using Spreado.Design;
using Spreado.Functions.Metadata;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Gen Func tab: table of Spread functions and SpreadNet descriptions.
/// </summary>
internal static partial class SpreadDesignerGenFuncPanel
{
    /// <summary>
    /// Fallback list height, used when the stored height is unset or below _minListHeight.
    /// </summary>
    private const double _defaultListHeight = 180d;
    private const double _minListHeight = 72d;
    private const double _minDetailsHeight = 72d;
    /// <summary>
    /// Ctrl+wheel zoom range and step, in percent: each notch moves the zoom by 10, clamped to
    /// 50–300.
    /// </summary>
    private const double _minHtmlZoomPercent = 50d;
    private const double _maxHtmlZoomPercent = 300d;
    private const double _htmlZoomWheelStep = 10d;

    /// <summary>
    /// Matches an href whose value starts with /spreadnet in any case and contains /Function. Group
    /// 2 captures the letters, digits, underscores and dots right after the first /Function, so
    /// href="/spreadnet/ref/FunctionSUM" yields SUM.
    /// </summary>
    [GeneratedRegex(
        @"href=""(/spreadnet[^""]*?/Function([A-Za-z0-9_.]+)[^""]*)""",
        RegexOptions.IgnoreCase)]
    private static partial Regex SpreadNetFunctionHrefRegex();

    internal static UIElement Create(BelnoRex spread)
    {
        // rows is the full catalogue handed to the find panel. rowList starts empty, and the same
        // list object goes to both PanelContext and CreateFindPanel, so selected grid indexes are
        // resolved against whatever that list holds.
        IReadOnlyList<FunctionInfo> rows = ReferenceCatalog.GetBuiltInFunctions(spread);
        List<FunctionInfo> rowList = new();
        GridControl grid = SpreadDesignerReferencePanel.CreateReferenceGrid();
        WebBrowser browser = new();
        SpreadDesignerReferenceListNavigation navigation = new();
        // Persistence is bound to the GenFunc settings section, so this tab's widths, scale and
        // zoom are stored apart from other reference tabs.
        SpreadDesignerReferenceTabPersistence persistence = new(AppSettings.Settings.SpreadDesigner.GenFunc);
        PanelContext panel = new PanelContext(grid, rowList, browser, persistence, navigation);
        // The split reads its initial list height through LoadListHeight and reports changes
        // through SaveListHeight.
        UIElement listAndDetails = SpreadDesignerReferenceHtml.CreatePersistentHorizontalSplit(
            grid,
            browser,
            LoadListHeight,
            SaveListHeight,
            _minListHeight,
            _minDetailsHeight);

        return SpreadDesignerReferencePanel.CreateFindPanel(
            grid,
            rowList,
            Catalog,
            listAndDetails,
            rows,
            (row, query) =>
                SpreadDesignerReferencePanel.ContainsText(row.Name, query) ||
                SpreadDesignerReferencePanel.ContainsText(row.Category, query) ||
                SpreadDesignerReferencePanel.ContainsText(row.Description, query),
            panel.ShowSelectedFunction,
            navigation,
            panel.GoBack,
            panel.GoForward);
    }

    /// <summary>
    /// Rewrites every matching href to the in-app URL for the captured function name, keeping the
    /// rest of the HTML unchanged.
    /// </summary>
    private static string RewriteDocLinksForInAppNavigation(string html)
    {
        // Null or empty HTML is returned as is; Regex.Replace would throw on null.
        if (string.IsNullOrEmpty(html))
        {
            return html;
        }

        return SpreadNetFunctionHrefRegex().Replace(
            html,
            match =>
            {
                string functionName = match.Groups[2].Value;
                string inAppUrl = FunctionDocUrls.BuildInAppFunctionUrl(functionName);
                return $@"href=""{inAppUrl}""";
            });
    }

    /// <summary>
    /// A stored height below 72, including an unset 0, falls back to 180; for example, 50 loads as
    /// 180 and 200 loads as 200.
    /// </summary>
    private static double LoadListHeight()
    {
        double height = AppSettings.Settings.SpreadDesigner.GenFuncListHeight;
        return height >= _minListHeight ? height : _defaultListHeight;
    }

    /// <summary>
    /// Heights below 72 are raised to 72 before being stored, so the value read back by
    /// LoadListHeight is always accepted.
    /// </summary>
    private static void SaveListHeight(double height)
    {
        if (height < _minListHeight)
        {
            height = _minListHeight;
        }

        // Skips the settings write when the change is under half a unit; for example, stored 180.2
        // and new 180.6 differ by 0.4, so nothing is saved.
        if (System.Math.Abs(AppSettings.Settings.SpreadDesigner.GenFuncListHeight - height) < 0.5)
        {
            return;
        }

        AppSettings.Settings.SpreadDesigner.GenFuncListHeight = height;
        AppSettings.Save();
    }

    /// <summary>
    /// Grid columns: Name at width 110 and Cat at width 72. Each getter casts the row object to
    /// FunctionInfo.
    /// </summary>
    private static readonly IReadOnlyList<FastColumnDefinition> Catalog =
        new FastColumnDefinition[]
        {
            SpreadDesignerReferencePanel.Col(
                nameof(FunctionInfo), nameof(FunctionInfo.Name), "Name", 110, r => ((FunctionInfo)r).Name,
                "Name", "Spreadsheet function name"),
            SpreadDesignerReferencePanel.Col(
                nameof(FunctionInfo), nameof(FunctionInfo.Category), "Cat", 72, r => ((FunctionInfo)r).Category,
                "Category", "Function category"),
        };

    /// <summary>
    /// Holds the state that the grid, browser, history and persistence event handlers share for one
    /// panel instance.
    /// </summary>
    private sealed class PanelContext
    {
        private readonly GridControl _grid;
        private readonly IList<FunctionInfo> _rows;
        private readonly WebBrowser _browser;
        private readonly SpreadDesignerReferenceTabPersistence _persistence;
        private readonly SpreadDesignerReferenceListNavigation _navigation;
        /// <summary>
        /// Temp file per panel under %TEMP%\Valrebex\ReferenceBrowser, named by a GUID in N format
        /// (32 hex digits), so separate panels do not share a file.
        /// </summary>
        private readonly string _browserCachePath;
        /// <summary>
        /// Debounces layout saves triggered by Ctrl+wheel zoom.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _saveTimer;
        /// <summary>
        /// True only while NavigateToFunction runs, so row selections it makes do not re-enter
        /// ShowSelectedFunction.
        /// </summary>
        private bool _suppressBrowserSync;
        /// <summary>
        /// Current HTML zoom in percent. It starts from the persisted value and is clamped to
        /// 50–300 only when changed with the wheel.
        /// </summary>
        private double _htmlZoomPercent;

        internal PanelContext(
            GridControl grid,
            IList<FunctionInfo> rows,
            WebBrowser browser,
            SpreadDesignerReferenceTabPersistence persistence,
            SpreadDesignerReferenceListNavigation navigation)
        {
            _grid = grid;
            _rows = rows;
            _browser = browser;
            _persistence = persistence;
            _navigation = navigation;
            _browserCachePath = Path.Combine(
                Path.GetTempPath(),
                "Valrebex",
                "ReferenceBrowser",
                $"{Guid.NewGuid():N}.html");
            _htmlZoomPercent = persistence.LoadHtmlZoomPercent();
            // Background priority on the grid's dispatcher runs the tick on the UI thread after
            // pending input and render work.
            _saveTimer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Background,
                grid.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(350),
            };
            // Stopping inside the tick makes the timer one-shot: each ScheduleSave leads to a
            // single SaveLayout.
            _saveTimer.Tick += (_, _) =>
            {
                _saveTimer.Stop();
                SaveLayout();
            };

            persistence.ApplyContentScale(grid);
            // Field widths are applied when the grid raises Loaded, not at construction.
            grid.Loaded += (_, _) => persistence.ApplyFieldWidths(_grid);
            HookPersistence();

            // Selection change, mouse-up and key-up all refresh the browser, so a single click may
            // render the same description more than once.
            _grid.Selection.SelectionChanged += ShowSelectedFunction;
            _grid.PreviewMouseUp += (_, _) => ShowSelectedFunction();
            _grid.PreviewKeyUp += (_, _) => ShowSelectedFunction();
            _browser.Navigating += OnBrowserNavigating;
            _browser.LoadCompleted += (_, _) => ApplyBrowserZoom();
            _browser.PreviewMouseWheel += OnBrowserPreviewMouseWheel;
            SpreadDesignerReferenceHtml.SubscribeLanguageChanged(grid, RefreshHelpHtml);
            // Initial render. With no valid selection, this shows an empty document.
            ShowSelectedFunction();
        }

        /// <summary>
        /// Steps back in history. The programmatic scope plus recordHistory false keeps the step
        /// from adding a new history entry or being re-handled as a user selection.
        /// </summary>
        internal void GoBack()
        {
            if (!_navigation.TryGoBack(out string? functionName))
            {
                return;
            }

            using IDisposable _ = _navigation.BeginProgrammaticNavigation();
            NavigateToFunction(functionName!, recordHistory: false);
        }

        internal void GoForward()
        {
            if (!_navigation.TryGoForward(out string? functionName))
            {
                return;
            }

            using IDisposable _ = _navigation.BeginProgrammaticNavigation();
            NavigateToFunction(functionName!, recordHistory: false);
        }

        /// <summary>
        /// Handles user-driven selection only. Calls made while NavigateToFunction or Back/Forward
        /// are selecting a row return early, so the history is not recorded twice.
        /// </summary>
        internal void ShowSelectedFunction()
        {
            if (_suppressBrowserSync || _navigation.IsProgrammatic)
            {
                return;
            }

            FunctionInfo? row = TryGetSelected();
            // A missing selection records no history but still renders, which clears the browser.
            if (row?.Name is not null)
            {
                _navigation.RecordNavigation(row.Name);
            }

            DisplayFunction(row?.Name, row?.Description);
        }

        /// <summary>
        /// Re-renders the current selection when the language changes, without touching history.
        /// </summary>
        private void RefreshHelpHtml()
        {
            FunctionInfo? row = TryGetSelected();
            DisplayFunction(row?.Name, row?.Description);
        }

        private FunctionInfo? TryGetSelected()
        {
            int index = SpreadDesignerReferencePanel.GetSelectedRowIndex(_grid);
            // Returns null both for no selection (index -1) and for an index that no longer fits
            // the row list.
            if (index < 0 || index >= _rows.Count)
            {
                return null;
            }

            return _rows[index];
        }

        private void OnBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Only URLs that FunctionDocUrls parses as function help are intercepted; any other
            // navigation proceeds.
            if (!FunctionDocUrls.TryParseFunctionNameFromHelpUrl(e.Uri?.ToString(), out string? functionName))
            {
                return;
            }

            // The browser navigation is cancelled and replaced by selecting the function in the
            // grid and rendering its description.
            e.Cancel = true;
            NavigateToFunction(functionName!, recordHistory: true);
        }

        private void NavigateToFunction(string functionName, bool recordHistory)
        {
            // Blank names are ignored, so no history entry or selection change happens for them.
            if (string.IsNullOrWhiteSpace(functionName))
            {
                return;
            }

            if (recordHistory)
            {
                _navigation.RecordNavigation(functionName);
            }

            // Set before SelectRow, and reset in finally even on failure, so selection events
            // raised by SelectRow are ignored by ShowSelectedFunction.
            _suppressBrowserSync = true;
            try
            {
                using IDisposable _ = _navigation.BeginProgrammaticNavigation();
                // A name absent from the row list leaves the grid selection as is but still
                // renders the description.
                int visibleIndex = FindVisibleRecordIndex(functionName);
                if (visibleIndex >= 0)
                {
                    SpreadDesignerReferencePanel.SelectRow(_grid, visibleIndex);
                }

                // The FunctionDescriptions text is preferred. The row's own Description is used
                // only when that text is empty and the row was found.
                string? body = FunctionDescriptions.GetDescription(functionName);
                if (string.IsNullOrEmpty(body) &&
                    visibleIndex >= 0 &&
                    visibleIndex < _rows.Count)
                {
                    body = _rows[visibleIndex].Description;
                }

                DisplayFunction(functionName, body);
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first match, so "sum" finds a row named
        /// SUM; returns -1 when nothing matches.
        /// </summary>
        private int FindVisibleRecordIndex(string functionName)
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                if (string.Equals(_rows[i].Name, functionName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        private void DisplayFunction(string? functionName, string? descriptionHtml)
        {
            // No function name gives an empty body. A null description is formatted as an empty
            // string.
            string body = string.IsNullOrWhiteSpace(functionName)
                ? string.Empty
                : FunctionDescriptions.FormatReferenceDescription(functionName!, descriptionHtml ?? string.Empty);

            // Rewritten after formatting, so links produced by FormatReferenceDescription are
            // converted too.
            body = RewriteDocLinksForInAppNavigation(body);

            SpreadDesignerReferenceBrowserDisplay.Show(_browser, _browserCachePath,
                SpreadDesignerReferenceHtml.WrapDocument(body, _browser));
        }

        /// <summary>
        /// Runs after each page load, because a freshly loaded document does not carry the previous
        /// CSS zoom.
        /// </summary>
        private void ApplyBrowserZoom()
        {
            try
            {
                // The DOM is reached through dynamic dispatch. Any failure, such as a missing
                // document or body, is swallowed and leaves the page at its current zoom.
                dynamic? document = _browser.Document;
                double zoom = SpreadDesignerReferenceHtml.ResolveEffectiveHtmlZoomPercent(_htmlZoomPercent);
                document.body.style.zoom = $"{zoom}%";
            }
            catch
            {
            }
        }

        private void OnBrowserPreviewMouseWheel(
            object sender,
            System.Windows.Input.MouseWheelEventArgs e)
        {
            // Requires Control alone: Ctrl+Shift or no modifier lets the wheel scroll normally.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
            {
                return;
            }

            // Marking the event handled stops the browser from also scrolling. The step sign
            // follows the wheel direction, e.g. 295 + 10 clamps to 300 and 55 − 10 gives 50.
            e.Handled = true;
            double delta = e.Delta > 0 ? _htmlZoomWheelStep : -_htmlZoomWheelStep;
            _htmlZoomPercent = System.Math.Clamp(
                _htmlZoomPercent + delta,
                _minHtmlZoomPercent,
                _maxHtmlZoomPercent);
            ApplyBrowserZoom();
            // Zoom is saved through the debounce timer, so a burst of wheel notches produces one
            // save 350 ms after the last one.
            ScheduleSave();
        }

        /// <summary>
        /// Registers for shared save requests, then on Unloaded saves the layout and unregisters
        /// the handler.
        /// </summary>
        private void HookPersistence()
        {
            SpreadDesignerReferencePanelPersistence.Register(OnPersistenceSaveRequested);
            _grid.Unloaded += (_, _) =>
            {
                SaveLayout();
                SpreadDesignerReferencePanelPersistence.Unregister(OnPersistenceSaveRequested);
            };
        }

        private void ScheduleSave()
        {
            // Stop then Start restarts the interval, so each call pushes the pending save back by
            // 350 ms.
            _saveTimer.Stop();
            _saveTimer.Start();
        }

        private void SaveLayout()
        {
            // AppSettings is written to disk only when TrySave reports true.
            if (_persistence.TrySave(_grid, _htmlZoomPercent))
            {
                AppSettings.Save();
            }
        }

        private void OnPersistenceSaveRequested()
        {
            SaveLayout();
        }
    }
}
