/*
 * Create builds a filterable grid of Valrebex functions and workbook names above a WebBrowser that
 * shows the selected entry's help. The two sit in a split whose list height is stored in
 * AppSettings. The rows list is shared. It goes to the find panel together with the catalog
 * contents and a filter on name, kind, description or usage, and PanelContext reads it by selected
 * index. PanelContext keeps back/forward history and turns clicks on reference or built-in
 * function links in the help into in-panel navigation. It also holds the Ctrl+wheel zoom, which is
 * saved through a debounce timer, on grid unload, or when the shared persistence registry flushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Spreado.Design;
using Spreado.Functions.Metadata;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Builds the searchable Valrebex function and name reference tab: a grid over a help browser with
/// history, zoom and saved layout.
/// </summary>
internal static class SpreadDesignerValrebexFuncPanel
{
    /// <summary>
    /// Used when the saved height is below _minListHeight. For example, a saved 40 gives 180.
    /// </summary>
    private const double _defaultListHeight = 180d;
    private const double _minListHeight = 72d;
    private const double _minDetailsHeight = 72d;
    /// <summary>
    /// Zoom is kept in percent between 50 and 300 and moves 10 per wheel notch, so 100 becomes 110.
    /// </summary>
    private const double _minHtmlZoomPercent = 50d;
    private const double _maxHtmlZoomPercent = 300d;
    private const double _htmlZoomWheelStep = 10d;

    /// <summary>
    /// Each getter casts its row object to ValrebexReferenceInfo, so every grid row must be of that
    /// type.
    /// </summary>
    private static readonly IReadOnlyList<FastColumnDefinition> Catalog =
    [
        SpreadDesignerReferencePanel.Col(
            nameof(ValrebexReferenceInfo),
            nameof(ValrebexReferenceInfo.Name),
            "Name",
            120d,
            r => ((ValrebexReferenceInfo)r).Name,
            "Name",
            "Q.* function or workbook name"),
        SpreadDesignerReferencePanel.Col(
            nameof(ValrebexReferenceInfo),
            nameof(ValrebexReferenceInfo.Kind),
            "Kind",
            64d,
            r => ((ValrebexReferenceInfo)r).Kind,
            "Kind",
            "Function or named range"),
    ];

    internal static UIElement Create()
    {
        var contents = ReferenceCatalog.GetValrebexFunctionsAndNames();
        var rows = new List<ValrebexReferenceInfo>();
        var g = SpreadDesignerReferencePanel.CreateReferenceGrid();
        var webBrowser = new WebBrowser();
        var navigation = new SpreadDesignerReferenceListNavigation();
        var persistence = new SpreadDesignerReferenceTabPersistence(
            AppSettings.Settings.SpreadDesigner.ValrebexFunc);
        // PanelContext is built before the find panel so its handlers can be passed in. Its
        // constructor already shows the current selection.
        var panelContext = new PanelContext(g, rows, webBrowser, persistence, navigation);
        // The load and save callbacks read and write the list height. The minimum heights are
        // passed to the split for both panes.
        var bottom = SpreadDesignerReferenceHtml.CreatePersistentHorizontalSplit(
            g,
            webBrowser,
            LoadListHeight,
            SaveListHeight,
            minTopHeight: _minListHeight,
            minBottomHeight: _minDetailsHeight);

        return SpreadDesignerReferencePanel.CreateFindPanel(
            g,
            rows,
            Catalog,
            bottom,
            contents,
            (row, query) =>
                SpreadDesignerReferencePanel.ContainsText(row.Name, query)
                || SpreadDesignerReferencePanel.ContainsText(row.Kind, query)
                || SpreadDesignerReferencePanel.ContainsText(row.Description, query)
                || SpreadDesignerReferencePanel.ContainsText(row.Usage, query),
            panelContext.ShowSelectedReference,
            navigation,
            panelContext.GoBack,
            panelContext.GoForward);
    }

    private static double LoadListHeight()
    {
        var saved = AppSettings.Settings.SpreadDesigner.ValrebexFuncListHeight;
        // A saved height of 72 or more is used as is (250 gives 250). Anything lower falls back to
        // 180.
        return saved >= _minListHeight ? saved : _defaultListHeight;
    }

    private static void SaveListHeight(double height)
    {
        // Clamped first, so a drag to 30 is stored as 72.
        if (height < _minListHeight)
        {
            height = _minListHeight;
        }
        // Differences under half a unit return early without calling AppSettings.Save. For
        // example, stored 180 and new 180.3 does nothing.
        if (Math.Abs(AppSettings.Settings.SpreadDesigner.ValrebexFuncListHeight - height) < 0.5)
        {
            return;
        }

        AppSettings.Settings.SpreadDesigner.ValrebexFuncListHeight = height;
        AppSettings.Save();
    }

    /// <summary>Stateful handlers for the Valrebex Func tab.</summary>
    private sealed class PanelContext
    {
        private readonly global::Fast.Grid.GridControl _grid;
        private readonly IList<ValrebexReferenceInfo> _rows;
        private readonly WebBrowser _browser;
        private readonly SpreadDesignerReferenceTabPersistence _persistence;
        private readonly SpreadDesignerReferenceListNavigation _navigation;
        private readonly string _browserCachePath;
        private readonly System.Windows.Threading.DispatcherTimer _saveTimer;
        /// <summary>
        /// Names reached through built-in function help links. History uses this set to tell them
        /// from reference names, compared case-insensitively.
        /// </summary>
        private readonly HashSet<string> _builtInFunctionKeys = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// While true, ShowSelectedReference returns at once, so selection events raised by this
        /// class's own navigation do not redraw the browser or record history.
        /// </summary>
        private bool _suppressBrowserSync;
        /// <summary>
        /// Loaded from persistence. It is clamped only when changed by the wheel.
        /// </summary>
        private double _htmlZoomPercent;

        internal PanelContext(
            global::Fast.Grid.GridControl grid,
            IList<ValrebexReferenceInfo> rows,
            WebBrowser browser,
            SpreadDesignerReferenceTabPersistence persistence,
            SpreadDesignerReferenceListNavigation navigation)
        {
            _grid = grid;
            _rows = rows;
            _browser = browser;
            _persistence = persistence;
            _navigation = navigation;
            // A new GUID file per panel instance keeps two panels from overwriting each other's
            // HTML in the temp folder.
            _browserCachePath = Path.Combine(
                Path.GetTempPath(),
                "Valrebex",
                "ReferenceBrowser",
                $"{Guid.NewGuid():N}.html");
            _htmlZoomPercent = persistence.LoadHtmlZoomPercent();
            // Each ScheduleSave restarts this timer. SaveLayout therefore runs once, 350 ms after
            // the last zoom change, and Tick stops the timer so it fires only once.
            _saveTimer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Background,
                grid.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(350),
            };
            _saveTimer.Tick += (_, _) =>
            {
                _saveTimer.Stop();
                SaveLayout();
            };

            persistence.ApplyContentScale(grid);
            grid.Loaded += (_, _) => persistence.ApplyFieldWidths(_grid);
            HookPersistence();
            // Selection changes, mouse-up and key-up all lead to ShowSelectedReference.
            _grid.Selection.SelectionChanged += ShowSelectedReference;
            _grid.PreviewMouseUp += (_, _) => ShowSelectedReference();
            _grid.PreviewKeyUp += (_, _) => ShowSelectedReference();
            _browser.Navigating += OnBrowserNavigating;
            // Every Show loads a new document, so zoom is reapplied after each load.
            _browser.LoadCompleted += (_, _) => ApplyBrowserZoom();
            _browser.PreviewMouseWheel += OnBrowserPreviewMouseWheel;
            SpreadDesignerReferenceHtml.SubscribeLanguageChanged(_grid, RefreshHelpHtml);

            // Shows the initial selection, or an empty page when no row is selected.
            ShowSelectedReference();
        }

        internal void GoBack()
        {
            if (_navigation.TryGoBack(out var key) == false)
            {
                return;
            }

            // The programmatic scope makes ShowSelectedReference ignore selection events raised
            // while the history entry is shown, so moving through history adds no new entry.
            using (_navigation.BeginProgrammaticNavigation())
            {
                NavigateToHistoryKey(key);
            }
        }

        internal void GoForward()
        {
            if (_navigation.TryGoForward(out var key) == false)
            {
                return;
            }

            using (_navigation.BeginProgrammaticNavigation())
            {
                NavigateToHistoryKey(key);
            }
        }

        private void NavigateToHistoryKey(string key)
        {
            // A key opens built-in function help only when it came from a function link and no
            // grid row has that name now. Otherwise it is shown as a reference, including a null
            // key, which NavigateToReference ignores.
            if (key is not null && _builtInFunctionKeys.Contains(key) && FindVisibleRecordIndex(key) < 0)
            {
                NavigateToBuiltInFunction(key, recordHistory: false);
                return;
            }

            NavigateToReference(key, recordHistory: false);
        }

        internal void ShowSelectedReference()
        {
            if (_suppressBrowserSync || _navigation.IsProgrammatic)
            {
                return;
            }

            var info = TryGetSelected();
            // Only named rows are recorded. A null selection still reaches DisplayReference and
            // clears the browser.
            if (info?.Name is { } key)
            {
                _navigation.RecordNavigation(key);
            }

            DisplayReference(info);
        }

        private void RefreshHelpHtml()
        {
            DisplayReference(TryGetSelected());
        }

        private ValrebexReferenceInfo TryGetSelected()
        {
            var index = SpreadDesignerReferencePanel.GetSelectedRowIndex(_grid);
            // Returns null for -1 or for any index at or past the current row count.
            return index >= 0 && index < _rows.Count ? _rows[index] : null;
        }

        private void OnBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            var uri = e.Uri?.ToString();
            // Reference links are checked before function help links. A match cancels the
            // browser's own navigation and is shown in place, while other URLs navigate normally.
            if (ValrebexReferenceDescriptions.TryParseReferenceNameFromUrl(uri, out var referenceName))
            {
                e.Cancel = true;
                NavigateToReference(referenceName, recordHistory: true);
                return;
            }

            if (FunctionDocUrls.TryParseFunctionNameFromHelpUrl(uri, out var functionName))
            {
                e.Cancel = true;
                NavigateToBuiltInFunction(functionName, recordHistory: true);
            }
        }

        private void NavigateToBuiltInFunction(string functionName, bool recordHistory)
        {
            // The name is remembered even when history is not recorded, so later back/forward can
            // still route it to function help.
            _builtInFunctionKeys.Add(functionName);
            if (recordHistory)
            {
                _navigation.RecordNavigation(functionName);
            }

            // The finally block resets the flag even when the description lookup or Show throws.
            _suppressBrowserSync = true;
            try
            {
                var raw = Spreado.Functions.Metadata.FunctionDescriptions.GetDescription(functionName);
                var formatted = Spreado.Functions.Metadata.FunctionDescriptions.FormatReferenceDescription(
                    functionName,
                    raw);
                SpreadDesignerReferenceBrowserDisplay.Show(
                    _browser,
                    _browserCachePath,
                    SpreadDesignerReferenceHtml.WrapDocument(formatted, _browser));
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        private void NavigateToReference(string referenceName, bool recordHistory)
        {
            if (string.IsNullOrWhiteSpace(referenceName))
            {
                return;
            }

            if (recordHistory)
            {
                _navigation.RecordNavigation(referenceName);
            }

            _suppressBrowserSync = true;
            try
            {
                // SelectRow raises selection events. The flag and the programmatic scope both make
                // ShowSelectedReference skip them, so history is not recorded a second time.
                using (_navigation.BeginProgrammaticNavigation())
                {
                    var visibleRecord = FindVisibleRecordIndex(referenceName);
                    if (visibleRecord >= 0)
                    {
                        SpreadDesignerReferencePanel.SelectRow(_grid, visibleRecord, 0);
                    }
                    // Names not among the visible rows are still shown, as an entry whose kind,
                    // description and usage are empty.
                    var info = visibleRecord >= 0
                        ? _rows[visibleRecord]
                        : new ValrebexReferenceInfo(referenceName, string.Empty, string.Empty, string.Empty);
                    DisplayReference(info);
                }
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        /// <summary>
        /// Linear, case-insensitive scan in which the first match wins, returning -1 when absent.
        /// </summary>
        private int FindVisibleRecordIndex(string referenceName)
        {
            for (var i = 0; i < _rows.Count; i++)
            {
                if (string.Equals(_rows[i].Name, referenceName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private void DisplayReference(ValrebexReferenceInfo info)
        {
            // No selection gives empty HTML, which is still wrapped and written, so the old page
            // is replaced.
            var html = info is null
                ? string.Empty
                : ValrebexReferenceDescriptions.FormatReferenceDescription(info);
            SpreadDesignerReferenceBrowserDisplay.Show(
                _browser,
                _browserCachePath,
                SpreadDesignerReferenceHtml.WrapDocument(html, _browser));
        }

        private void ApplyBrowserZoom()
        {
            try
            {
                // Late-bound access to the HTML document. Any failure is swallowed and leaves the
                // zoom unapplied.
                dynamic document = _browser.Document;
                var zoom = SpreadDesignerReferenceHtml.ResolveEffectiveHtmlZoomPercent(_htmlZoomPercent);
                document.body.style.zoom = $"{zoom}%";
            }
            catch
            {
                // Navigating 直後は document が未初期化なことがある。
            }
        }

        private void OnBrowserPreviewMouseWheel(
            object sender,
            System.Windows.Input.MouseWheelEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift or a plain wheel scrolls
            // normally.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
            {
                return;
            }

            e.Handled = true;
            // Only the sign of Delta counts, one step per event. For example, at 300 a wheel up
            // stays 300, and at 50 a wheel down stays 50.
            var delta = e.Delta > 0 ? _htmlZoomWheelStep : -_htmlZoomWheelStep;
            _htmlZoomPercent = Math.Clamp(
                _htmlZoomPercent + delta,
                _minHtmlZoomPercent,
                _maxHtmlZoomPercent);
            ApplyBrowserZoom();
            ScheduleSave();
        }

        private void HookPersistence()
        {
            // The shared registry can call FlushPendingSave to save at once. On unload the layout
            // is saved and the registration removed.
            SpreadDesignerReferencePanelPersistence.Register(FlushPendingSave);
            _grid.Unloaded += (_, _) =>
            {
                SaveLayout();
                SpreadDesignerReferencePanelPersistence.Unregister(FlushPendingSave);
            };
        }

        private void ScheduleSave()
        {
            _saveTimer.Stop();
            _saveTimer.Start();
        }

        private void SaveLayout()
        {
            // When TrySave returns false, AppSettings.Save is not called.
            if (_persistence.TrySave(_grid, _htmlZoomPercent) == false)
            {
                return;
            }

            AppSettings.Save();
        }

        private void FlushPendingSave()
        {
            // Saves immediately without waiting for the timer. A timer already running is not
            // stopped.
            SaveLayout();
        }
    }
}
