/*
 * Builds the Names reference tab of the spreadsheet report designer: a prefix toolbar on top, then
 * a find panel over a grid of Valrebex names, with an HTML detail pane in a browser below a
 * persistent splitter. Create wires the grid, the shared rows list, the browser, settings
 * persistence and navigation history into a PanelContext. PanelContext keeps the detail pane in
 * step with the grid selection and turns links clicked in the pane into jumps inside this panel.
 * Insert, copy, value refresh and detail display all read the rows list by the grid's selected row
 * index. Pane height, column widths and zoom are written to AppSettings, and zoom saves are
 * delayed by a timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet;
using Fast.Grid;
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Suite;
using Spreado.Design;
using NameInfo = Spreado.Design.NameInfo;
using Spreado.Functions.Metadata;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Reference names panel for the spreadsheet report designer.
/// </summary>
internal static class SpreadDesignerNamesPanel
{
    /// <summary>
    /// There are four columns. The Value column is computed whenever rows are bound, from the
    /// current sample path and analyte compound, so it shows stale values until AttachValueRefresh
    /// rebinds. With no compound selected, the compound name passed is null.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyList<FastColumnDefinition> Catalog =
    [
        SpreadDesignerReferencePanel.Col(nameof(NameInfo), nameof(NameInfo.Source), "Src", 72, r => ((NameInfo)r).Source,
            "Source", "Valrebex object this property belongs to"),
        SpreadDesignerReferencePanel.Col(nameof(NameInfo), nameof(NameInfo.Property), "Prop", 120, r => ((NameInfo)r).Property,
            "Property", "Property name inserted into formulas"),
        SpreadDesignerReferencePanel.Col(nameof(NameInfo), "Value", "Value", 110, r =>
        {
            var info = (NameInfo)r;
            return ReferenceNameValueFormatter.Format(info,
                SampleSelectionCoordinator.Current.CurrentRelativePath,
                AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName);
        }, "Value", "Live value for the current sample and analyte"),
        SpreadDesignerReferencePanel.Col(nameof(NameInfo), nameof(NameInfo.Description), "Tip", 160, r => ((NameInfo)r).Description,
            "Description", "What this property means")
    ];

    /// <summary>
    /// Column 0 is Source. When the selected cell is in this column, insert and copy include the
    /// source prefix.
    /// </summary>
    private const int _sourceFieldIndex = 0;
    /// <summary>
    /// Used whenever the saved pane height is below _minDescriptionHeight, which includes a first
    /// launch where nothing is saved.
    /// </summary>
    private const double _defaultDescriptionHeight = 180;
    private const double _minGridHeight = 72;
    private const double _minDescriptionHeight = 72;
    /// <summary>
    /// Ctrl+wheel zoom moves in steps of 10 and is clamped to 50–300 percent.
    /// </summary>
    private const double _minHtmlZoomPercent = 50;
    private const double _maxHtmlZoomPercent = 300;
    private const double _htmlZoomWheelStep = 10;

    /// <summary>Creates the names grid with a sample-bound value column and HTML detail pane.</summary>
    internal static UIElement Create(BelnoRex spread)
    {
        // all is the full catalog and rows starts empty. Both go to the find panel, and every
        // index-based lookup reads rows.
        IReadOnlyList<NameInfo> all = ReferenceCatalog.GetValrebexNames();
        List<NameInfo> rows = [];
        GridControl grid = SpreadDesignerReferencePanel.CreateReferenceGrid();
        WebBrowser browser = new();
        SpreadDesignerReferenceListNavigation navigation = new();
        // Settings are read from and written to the Names section of the SpreadDesigner settings.
        SpreadDesignerReferenceTabPersistence persistence = new(AppSettings.Settings.SpreadDesigner.Names);
        // The constructor subscribes to grid selection and browser events, so it must run before
        // the grid is shown.
        PanelContext context = new(grid, rows, all, browser, persistence, navigation);

        AttachInsertHandlers(grid, rows, spread);
        AttachValueRefresh(grid, rows);

        // The splitter reads its bottom height through LoadDescriptionHeight and writes it back
        // through SaveDescriptionHeight, which clamps it to the minimum.
        UIElement split = SpreadDesignerReferenceHtml.CreatePersistentHorizontalSplitWithSizedBottom(
            grid,
            browser,
            LoadDescriptionHeight,
            SaveDescriptionHeight,
            _minGridHeight,
            _minDescriptionHeight);

        DockPanel dock = new();
        UIElement prefixBar = CreatePrefixBar(spread);
        // The prefix bar is docked to the top. The find panel is added last, so a DockPanel with
        // its default LastChildFill gives it the remaining space.
        DockPanel.SetDock(prefixBar, Dock.Top);
        dock.Children.Add(prefixBar);
        // The match predicate tests source, property, description, the formatted help HTML, the
        // live value and the full prefixed insert text. A query therefore also finds rows by their
        // current value or by the text that would be inserted.
        dock.Children.Add(SpreadDesignerReferencePanel.CreateFindPanel(
            grid,
            rows,
            Catalog,
            split,
            all,
            (r, q) => SpreadDesignerReferencePanel.ContainsText(r.Source, q)
                      || SpreadDesignerReferencePanel.ContainsText(r.Property, q)
                      || SpreadDesignerReferencePanel.ContainsText(r.Description, q)
                      || SpreadDesignerReferencePanel.ContainsText(
                          ValrebexNameDescriptions.FormatHelp(r.Source, r.Property, r.Description),
                          q)
                      || SpreadDesignerReferencePanel.ContainsText(
                          ReferenceNameValueFormatter.Format(r,
                              SampleSelectionCoordinator.Current.CurrentRelativePath,
                              AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName),
                          q)
                      || SpreadDesignerReferencePanel.ContainsText(r.GetInsertText(includeSourcePrefix: true), q),
            context.ShowSelectedReference,
            navigation,
            context.GoBack,
            context.GoForward));
        // Renders the detail pane once at startup, either for the current selection or as the
        // empty placeholder page.
        context.ShowSelectedReference();
        return dock;
    }

    /// <summary>
    /// Refreshes names whose insert text reflects the active sample row, analyte compound, or SMP selection.
    /// </summary>
    private static void AttachValueRefresh(GridControl grid, IList<NameInfo> rows)
    {
        // Rebinds the whole rows list against Catalog, so every Value cell is recomputed with the
        // current selections.
        void Refresh()
            => SpreadDesignerReferencePanel.BindRows(grid, rows, Catalog);

        // The SMP coordinator is not read by the Value getter shown here, but its changes still
        // trigger a rebind.
        SampleSelectionCoordinator.Current.SelectionChanged += (_, _) => Refresh();
        AnalyteQuantSelectionCoordinator.Current.SelectionChanged += (_, _) => Refresh();
        SmpKeySelectionCoordinator.Current.SelectionChanged += (_, _) => Refresh();
    }

    /// <summary>
    /// Holds the panel's per-instance state and links grid selection, the history list, the browser
    /// page and layout saving. Jumps made from code raise _suppressBrowserSync and a programmatic
    /// navigation scope, so the grid's selection events do not record history or redraw while a row
    /// is being selected.
    /// </summary>
    private sealed class PanelContext
    {
        private readonly GridControl _grid;
        private readonly IList<NameInfo> _rows;
        private readonly IReadOnlyList<NameInfo> _allRows;
        private readonly WebBrowser _browser;
        private readonly SpreadDesignerReferenceTabPersistence _persistence;
        private readonly SpreadDesignerReferenceListNavigation _navigation;
        /// <summary>
        /// Each instance writes its HTML to its own file under the temp folder, named by a GUID in
        /// N format (32 hex digits without hyphens).
        /// </summary>
        private readonly string _browserCachePath = Path.Combine(Path.GetTempPath(), "Valrebex", "ReferenceBrowser", $"{Guid.NewGuid():N}.html");
        /// <summary>
        /// Used as a debounce: each ScheduleSave restarts it, and it saves once after 350 ms with
        /// no further changes.
        /// </summary>
        private readonly DispatcherTimer _saveTimer;

        /// <summary>
        /// Raised while a Navigate method selects a row or renders HTML, so ShowSelectedReference
        /// ignores the selection events that this causes.
        /// </summary>
        private bool _suppressBrowserSync;
        private double _htmlZoomPercent;

        internal PanelContext(
            GridControl grid,
            IList<NameInfo> rows,
            IReadOnlyList<NameInfo> allRows,
            WebBrowser browser,
            SpreadDesignerReferenceTabPersistence persistence,
            SpreadDesignerReferenceListNavigation navigation)
        {
            _grid = grid;
            _rows = rows;
            _allRows = allRows;
            _browser = browser;
            _persistence = persistence;
            _navigation = navigation;
            _htmlZoomPercent = persistence.LoadHtmlZoomPercent();
            _saveTimer = new DispatcherTimer(DispatcherPriority.Background, grid.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(350)
            };
            // The timer stops itself before saving, so it fires once for each burst of changes.
            _saveTimer.Tick += (_, _) =>
            {
                _saveTimer.Stop();
                SaveLayout();
            };

            persistence.ApplyContentScale(grid);
            // Column widths are applied on Loaded, after the grid has its columns laid out.
            // Content scale is applied right away.
            _grid.Loaded += (_, _) => persistence.ApplyFieldWidths(_grid);
            HookPersistence();

            // Mouse-up and key-up also refresh, so clicking or pressing keys on a row that is
            // already selected still updates the pane.
            _grid.Selection.SelectionChanged += ShowSelectedReference;
            _grid.PreviewMouseUp += (_, _) => ShowSelectedReference();
            _grid.PreviewKeyUp += (_, _) => ShowSelectedReference();

            _browser.Navigating += OnBrowserNavigating;
            // Each load replaces the document, so the zoom style has to be set again on the new
            // body.
            _browser.LoadCompleted += (_, _) => ApplyBrowserZoom();
            _browser.PreviewMouseWheel += OnBrowserPreviewMouseWheel;
            SpreadDesignerReferenceHtml.SubscribeLanguageChanged(_grid, RefreshHelpHtml);
        }

        internal void GoBack()
        {
            if (!_navigation.TryGoBack(out string? key))
                return;

            // The programmatic scope and recordHistory: false keep the jump from adding an entry,
            // so moving back does not grow the history.
            using (_navigation.BeginProgrammaticNavigation())
                NavigateToKey(key!, recordHistory: false);
        }

        internal void GoForward()
        {
            if (!_navigation.TryGoForward(out string? key))
                return;

            using (_navigation.BeginProgrammaticNavigation())
                NavigateToKey(key!, recordHistory: false);
        }

        internal void ShowSelectedReference()
        {
            // Returns early during code-driven jumps. Otherwise the row selection made by
            // NavigateToName would record a second history entry and redraw the pane.
            if (_suppressBrowserSync || _navigation.IsProgrammatic)
                return;

            NameInfo? info = TryGetSelected();
            if (info is not null)
                _navigation.RecordNavigation(NameKey(info));
            DisplayName(info);
        }

        /// <summary>
        /// Called on a language change. It redraws the current selection without touching history.
        /// </summary>
        private void RefreshHelpHtml()
            => DisplayName(TryGetSelected());

        private NameInfo? TryGetSelected()
        {
            int row = SpreadDesignerReferencePanel.GetSelectedRowIndex(_grid);
            // Guards against indexes that are no longer valid, for example after filtering has
            // shortened rows.
            return row < 0 || row >= _rows.Count ? null : _rows[row];
        }

        private void OnBrowserNavigating(object? sender, NavigatingCancelEventArgs e)
        {
            string? url = e.Uri?.ToString();
            if (ValrebexReferenceDescriptions.TryParseNameFromUrl(url, out string source, out string property))
            {
                // Links to names and functions are cancelled and shown in this panel instead of
                // loading in the browser. Name links are tested first, then Valrebex functions,
                // then built-in help links; any other URL navigates normally.
                e.Cancel = true;
                NavigateToName(source, property, recordHistory: true);
                return;
            }

            if (ValrebexReferenceDescriptions.TryParseReferenceNameFromUrl(url, out string functionName))
            {
                e.Cancel = true;
                NavigateToValrebexFunction(functionName, recordHistory: true);
                return;
            }

            // URLs matching none of the three patterns are left alone and load in the browser as
            // usual.
            if (!FunctionDocUrls.TryParseFunctionNameFromHelpUrl(url, out string builtInName))
                return;

            e.Cancel = true;
            NavigateToBuiltInFunction(builtInName, recordHistory: true);
        }

        /// <summary>Jumps to a qualified name or API function entry in this panel.</summary>
        private void NavigateToKey(string key, bool recordHistory)
        {
            // Examples: a key "X.Y" whose X is a known source becomes a name jump. "Q.Area" always
            // fails the split and goes to a Valrebex function. A key with no dot, such as "SUM",
            // goes to the built-in branch.
            if (TrySplitNameKey(key, out string source, out string property))
            {
                NavigateToName(source, property, recordHistory);
                return;
            }

            // Reached only when the key is not a known name; any dotted key or one starting with
            // "Q." is treated as a Valrebex function, and everything else is a built-in function.
            if (key.StartsWith("Q.", StringComparison.OrdinalIgnoreCase)
                || key.Contains('.'))
            {
                NavigateToValrebexFunction(key, recordHistory);
                return;
            }

            NavigateToBuiltInFunction(key, recordHistory);
        }

        private void NavigateToName(string source, string property, bool recordHistory)
        {
            if (recordHistory)
                _navigation.RecordNavigation(ValrebexNameDescriptions.FormatQualifiedName(source, property));

            _suppressBrowserSync = true;
            try
            {
                using (_navigation.BeginProgrammaticNavigation())
                {
                    // Visible rows are searched first so the grid can select the row. A name
                    // hidden by the filter falls back to the full catalog. Failing that, an entry
                    // is built from its summary, so the pane always shows something.
                    int index = FindVisibleRecordIndex(source, property);
                    if (index >= 0)
                        SpreadDesignerReferencePanel.SelectRow(_grid, index, _sourceFieldIndex);

                    NameInfo info = index >= 0
                        ? _rows[index]
                        : FindCatalogName(source, property)
                          ?? new NameInfo(source, property, ValrebexNameDescriptions.GetSummary(source, property));
                    DisplayName(info);
                }
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        private void NavigateToValrebexFunction(string functionName, bool recordHistory)
        {
            if (recordHistory)
                _navigation.RecordNavigation(functionName);

            _suppressBrowserSync = true;
            try
            {
                // The lookup ignores case. An unknown function shows only a title header with an
                // empty body.
                ValrebexReferenceInfo? info = ReferenceCatalog.GetValrebexFunctionsAndNames()
                    .FirstOrDefault(item => string.Equals(item.Name, functionName, StringComparison.OrdinalIgnoreCase));
                string html = info is null
                    ? FunctionDescriptions.WithFunctionTitleHeader(functionName, string.Empty)
                    : ValrebexReferenceDescriptions.FormatReferenceDescription(info);
                ShowHtml(html);
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        private void NavigateToBuiltInFunction(string functionName, bool recordHistory)
        {
            if (recordHistory)
                _navigation.RecordNavigation(functionName);

            _suppressBrowserSync = true;
            try
            {
                string description = FunctionDescriptions.GetDescription(functionName);
                string html = FunctionDescriptions.FormatReferenceDescription(functionName, description);
                ShowHtml(html);
            }
            finally
            {
                _suppressBrowserSync = false;
            }
        }

        /// <summary>
        /// Returns the first case-insensitive match. The index refers to rows, not to the full
        /// catalog.
        /// </summary>
        private int FindVisibleRecordIndex(string source, string property)
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                if (IsSameName(_rows[i], source, property))
                    return i;
            }

            return -1;
        }

        private NameInfo? FindCatalogName(string source, string property)
        {
            foreach (NameInfo info in _allRows)
            {
                if (IsSameName(info, source, property))
                    return info;
            }

            return null;
        }

        private static bool IsSameName(NameInfo row, string source, string property)
            => string.Equals(row.Source, source, StringComparison.OrdinalIgnoreCase)
               && string.Equals(row.Property, property, StringComparison.OrdinalIgnoreCase);

        private void DisplayName(NameInfo? info)
        {
            // With no selection the body is empty, and the wrapper receives "Select an item
            // above." as its placeholder text.
            string html = info is null
                ? string.Empty
                : ValrebexNameDescriptions.FormatHelp(info.Source, info.Property, info.Description);
            ShowHtml(html);
        }

        /// <summary>
        /// Every display overwrites the same per-instance cache file.
        /// </summary>
        private void ShowHtml(string body)
            => SpreadDesignerReferenceBrowserDisplay.Show(
                _browser,
                _browserCachePath,
                SpreadDesignerReferenceHtml.WrapDocument(body, _browser, "Select an item above."));

        private void ApplyBrowserZoom()
        {
            try
            {
                // Reaches the browser's document through dynamic. Any failure, such as the
                // document not being ready, is swallowed.
                dynamic document = _browser.Document!;
                // The stored percentage is resolved to an effective value before it is written to
                // body.style.zoom.
                double zoom = SpreadDesignerReferenceHtml.ResolveEffectiveHtmlZoomPercent(_htmlZoomPercent);
                document.body.style.zoom = $"{zoom}%";
            }
            catch
            {
                // Document not ready yet; LoadCompleted will retry.
            }
        }

        private void OnBrowserPreviewMouseWheel(object? sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Only a bare Ctrl counts; Ctrl+Shift with the wheel does not zoom. Handled stops the
            // browser from scrolling as well.
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
                return;

            e.Handled = true;
            // For example, 100 percent plus one wheel notch up gives 110. At 300, further notches
            // up stay at 300.
            double delta = e.Delta > 0 ? _htmlZoomWheelStep : -_htmlZoomWheelStep;
            _htmlZoomPercent = Math.Clamp(_htmlZoomPercent + delta, _minHtmlZoomPercent, _maxHtmlZoomPercent);
            ApplyBrowserZoom();
            ScheduleSave();
        }

        private void HookPersistence()
        {
            // Registering lets a shared save pass flush this panel's layout. On unload the layout
            // is saved one last time and the callback is removed.
            SpreadDesignerReferencePanelPersistence.Register(SaveLayout);
            _grid.Unloaded += (_, _) =>
            {
                SaveLayout();
                SpreadDesignerReferencePanelPersistence.Unregister(SaveLayout);
            };
        }

        private void ScheduleSave()
        {
            _saveTimer.Stop();
            _saveTimer.Start();
        }

        private void SaveLayout()
        {
            // Settings are written to storage only when TrySave reports that something was saved.
            if (!_persistence.TrySave(_grid, _htmlZoomPercent, 1))
                return;

            AppSettings.Save();
        }

        /// <summary>
        /// Built once per type from every catalog source plus "BatchInfo", ignoring case. Only
        /// these sources let a dotted key be read as a name.
        /// </summary>
        private static readonly HashSet<string> _knownSources = new(
            ReferenceCatalog.GetValrebexNames()
                .Select(row => row.Source)
                .Append("BatchInfo"),
            StringComparer.OrdinalIgnoreCase);

        private static string NameKey(NameInfo info)
            => ValrebexNameDescriptions.FormatQualifiedName(info.Source, info.Property);

        private static bool TrySplitNameKey(string key, out string source, out string property)
        {
            source = string.Empty;
            property = string.Empty;
            // The dot must have text on both sides, so ".X", "X." and "X" all fail.
            int dot = key.IndexOf('.');
            if (dot <= 0 || dot >= key.Length - 1)
                return false;

            // Keys with a "Q." prefix are never names, even if a source called Q existed.
            if (key.StartsWith("Q.", StringComparison.OrdinalIgnoreCase))
                return false;

            // The key is split at its first dot, so "A.B.C" gives source "A" and property "B.C".
            source = key[..dot];
            property = key[(dot + 1)..];
            return _knownSources.Contains(source);
        }
    }

    /// <summary>Returns the saved detail-pane height, or the default for first launch.</summary>
    private static double LoadDescriptionHeight()
    {
        double saved = AppSettings.Settings.SpreadDesigner.NamesDescriptionHeight;
        // For example, a saved 0 gives 180, while a saved 72 is kept as it is.
        return saved >= _minDescriptionHeight ? saved : _defaultDescriptionHeight;
    }

    /// <summary>Persists the detail-pane height from the grid splitter.</summary>
    private static void SaveDescriptionHeight(double height)
    {
        // Heights are clamped to the minimum. Changes under half a pixel are ignored, which avoids
        // rewriting settings for splitter jitter.
        if (height < _minDescriptionHeight)
            height = _minDescriptionHeight;

        if (Math.Abs(AppSettings.Settings.SpreadDesigner.NamesDescriptionHeight - height) < 0.5)
            return;

        AppSettings.Settings.SpreadDesigner.NamesDescriptionHeight = height;
        AppSettings.Save();
    }

    /// <summary>Inserts the selected reference name into the formula editor.</summary>
    private static void AttachInsertHandlers(GridControl grid, IList<NameInfo> rows, BelnoRex spread)
    {
        grid.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // Only a double-click inserts. Marking the event handled stops the grid from handling
            // that click itself.
            if (e.ClickCount != 2)
                return;

            InsertSelectedName(grid, rows, spread);
            e.Handled = true;
        };

        grid.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                InsertSelectedName(grid, rows, spread);
                e.Handled = true;
                return;
            }

            // Only a bare Ctrl+C copies. The copied text follows the same prefix rule as insert.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CopySelectionToClipboard(grid, rows);
                e.Handled = true;
            }
        };
    }

    private static void InsertSelectedName(GridControl grid, IList<NameInfo> rows, BelnoRex spread)
    {
        if (!TryGetSelectedName(grid, rows, out NameInfo? info, out bool includeSourcePrefix)
            || info is null)
            return;

        SpreadDesignerCellInsert.InsertText(spread, info.GetInsertText(includeSourcePrefix));
    }

    private static void CopySelectionToClipboard(GridControl grid, IList<NameInfo> rows)
    {
        if (!TryGetSelectedName(grid, rows, out NameInfo? info, out bool includeSourcePrefix)
            || info is null)
            return;

        Clipboard.SetText(info.GetInsertText(includeSourcePrefix));
    }

    private static bool TryGetSelectedName(
        GridControl grid,
        IList<NameInfo> rows,
        out NameInfo? info,
        out bool includeSourcePrefix)
    {
        info = null;
        includeSourcePrefix = false;

        int row = SpreadDesignerReferencePanel.GetSelectedRowIndex(grid);
        if (row < 0 || row >= rows.Count)
            return false;

        info = rows[row];
        // The source prefix is included only when the selected column is Source.
        includeSourcePrefix = SpreadDesignerReferencePanel.GetSelectedColumnIndex(grid) == _sourceFieldIndex;
        return true;
    }

    /// <summary>Toolbar shortcuts for common SMP property path prefixes.</summary>
    private static UIElement CreatePrefixBar(BelnoRex spread)
    {
        WrapPanel panel = new()
        {
            Margin = new Thickness(0, 0, 0, 2)
        };
        // The Clear button carries null insert text. It gets an explicit tooltip because the
        // fallback would read just "Insert ".
        panel.Children.Add(CreatePrefixButton("Clear", null, spread, "Clear the active cell"));

        foreach (PropertyPathPrefixes.Button button in PropertyPathPrefixes.NavigationButtons)
            panel.Children.Add(CreatePrefixButton(button.Label, button.InsertText, spread, button.ToolTip));

        return panel;
    }

    private static Button CreatePrefixButton(
        string label,
        string? insertText,
        BelnoRex spread,
        string? toolTip = null)
    {
        Button button = new()
        {
            Content = label,
            MinHeight = 24,
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(0, 0, 4, 4),
            ToolTip = toolTip ?? "Insert " + insertText
        };
        // Each click passes the button's fixed text, or null for Clear, to the spreadsheet's cell
        // insert.
        button.Click += (_, _) => SpreadDesignerCellInsert.InsertText(spread, insertText);
        return button;
    }
}
