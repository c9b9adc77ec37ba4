/*
 * Builds the option panels of the grid configuration window and decides which editor tab is
 * showing. The layout and interaction panels are made of option strips whose callbacks push edits
 * through ApplyAppearanceChange or write _appearance and call OnTargetChanged, while
 * SyncGridOptionChecks copies overlay values back into the strips under the appearance and records
 * hosts. Picking a field in the selected or available fields grid, or on the active surface, sets
 * _activeField. The editor then shows the field configuration tab when that field has HTML,
 * super-cell or chart parameters, and the grid tab otherwise. For chart fields the switch can be
 * delayed by a timer of the system double-click length, so a click or drag on the chart finishes
 * first. Tab choices are saved into _editorUi and static session fields and read back by
 * RestoreEditorTabs, and the _loading flag turns off saving and tab switching while the code
 * itself is changing state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Fast;
using Fast.Chart;
using Fast.Dock.Layout;
using Fast.Grid;
using Fast.Wpf;
using Valrebex.Data;
using Valrebex.WPF.Views.Utilities;
using TabControl = Fast.Wpf.TabControl;
using TabItem = Fast.Wpf.TabItem;

namespace Valrebex.WPF.Views.Suite
{
    public partial class GridConfigurationWindow : Window
    {
        /// <summary>
        /// Builds the Layout pane from three stacked strips: row height mode, freeze panes and
        /// replicated columns. Every edit goes through ApplyAppearanceChange, and each strip's
        /// Changed event re-syncs the overlay checks so the other strips stay consistent.
        /// </summary>
        private ScrollViewer BuildLayoutPanel()
        {
            FloatingOptionStrip heights = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceRowHeight", "Row height")
            };
            FastAppServices.Attach(heights);
            // When the stored text names no RowHeightMode member, including null or empty, it is
            // treated as "Identical" so the Identical check starts ticked.
            string rowMode = _appearance.RowHeightMode;
            if (!Enum.TryParse<RowHeightMode>(rowMode, ignoreCase: true, out _))
                rowMode = "Identical";
            // Each callback ignores v and writes its own fixed mode string; the three checks are
            // registered as one exclusive group below.
            heights.AddCheck("RowHeightIdentical",
                DialogChrome.T("Dialog.RowHeightIdentical", "Identical row height"),
                rowMode == "Identical",
                v => ApplyAppearanceChange(a => a.RowHeightMode = "Identical"));
            heights.AddCheck("RowHeightVariable",
                DialogChrome.T("Dialog.RowHeightVariable", "Variable row height"),
                rowMode == "Variable",
                v => ApplyAppearanceChange(a => a.RowHeightMode = "Variable"));
            heights.AddCheck("RowHeightMaxRows",
                DialogChrome.T("Dialog.RowHeightMaxRows", "Fit max visible rows"),
                rowMode == "MaxRowsInViewport",
                v => ApplyAppearanceChange(a => a.RowHeightMode = "MaxRowsInViewport"));
            heights.SetExclusiveGroup("RowHeightMode",
                "RowHeightIdentical",
                "RowHeightVariable",
                "RowHeightMaxRows");
            // The shown value is clamped to at least 1, so a stored 0 displays as 1; the box
            // itself accepts 1 to 500.
            heights.AddNumber("MaxVisibleRows",
                DialogChrome.T("Dialog.MaxVisibleRows", "Max visible rows"),
                Math.Max(1, _appearance.MaxVisibleRows),
                v => ApplyAppearanceChange(a => a.MaxVisibleRows = v),
                DialogChrome.T("Dialog.MaxVisibleRowsTip",
                    "How many rows share the viewport when using Fit max visible rows"),
                min: 1,
                max: 500,
                width: 48);
            // Called once here for the initial state and again on every Changed, so the
            // max-visible-rows box is visible only while the fit-max-rows check is ticked.
            SyncRowHeightVisibility(heights);
            // After an edit in this strip, overlay checks are re-read into all strips first, then
            // box visibility is re-evaluated because the mode may have just changed.
            heights.Changed += () =>
            {
                SyncGridOptionChecks();
                SyncRowHeightVisibility(heights);
            };

            FloatingOptionStrip freeze = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceFreeze", "Freeze panes"),
                Margin = new Thickness(0, 6, 0, 0)
            };
            FastAppServices.Attach(freeze);
            // A negative stored count displays as 0; a null max leaves the box without an upper
            // bound.
            freeze.AddNumber("FixedRows",
                DialogChrome.T("Dialog.FixedRows", "Fixed rows"),
                Math.Max(0, _appearance.FixedRows),
                v => ApplyAppearanceChange(a => a.FixedRows = v),
                DialogChrome.T("Dialog.FixedRowsTip", "Number of body rows frozen at the top"),
                min: 0,
                max: null,
                width: 48);
            freeze.AddNumber("FixedColumns",
                DialogChrome.T("Dialog.FixedColumns", "Fixed columns"),
                Math.Max(0, _appearance.FixedColumns),
                v => ApplyAppearanceChange(a => a.FixedColumns = v),
                DialogChrome.T("Dialog.FixedColumnsTip", "Number of body columns frozen at the left"),
                min: 0,
                max: null,
                width: 48);
            freeze.Changed += () => SyncGridOptionChecks();

            FloatingOptionStrip replicated = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceRepeatingColumns", "Replicated columns"),
                Margin = new Thickness(0, 6, 0, 0)
            };
            FastAppServices.Attach(replicated);
            // The stored mode is normalized before comparing, so the two checks are matched
            // against the normalized text rather than the raw stored value.
            string mode = RepeatingColumnGroupModes.Normalize(_appearance.RepeatingColumnGroupMode);
            replicated.AddCheck("RepeatingGroupBySource",
                DialogChrome.T("Dialog.RepeatingGroupBySource", "Group by Source"),
                mode == "BySource",
                v => ApplyAppearanceChange(a => a.RepeatingColumnGroupMode = "BySource"),
                DialogChrome.T("Dialog.RepeatingGroupBySourceTip",
                    "Order expanded columns by instance (Q1 all fields, then Q2…; Use+Conc per dose)"));
            replicated.AddCheck("RepeatingGroupByProperty",
                DialogChrome.T("Dialog.RepeatingGroupByProperty", "Group by Property"),
                mode == "ByProperty",
                v => ApplyAppearanceChange(a => a.RepeatingColumnGroupMode = "ByProperty"),
                DialogChrome.T("Dialog.RepeatingGroupByPropertyTip",
                    "Order expanded columns by property (all Actuals across Qn, then Diffs…; all Use then Conc)"));
            replicated.SetExclusiveGroup("RepeatingColumnGroupMode",
                "RepeatingGroupBySource",
                "RepeatingGroupByProperty");
            // The stored maximum is normalized before display; the box enforces a minimum of 1 and
            // has no upper bound.
            replicated.AddNumber("MaxRepeatingColumns",
                DialogChrome.T("Dialog.MaxRepeatingColumns", "Maximum count"),
                RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(_appearance.MaxRepeatingColumns),
                v => ApplyAppearanceChange(a => a.MaxRepeatingColumns = v),
                DialogChrome.T("Dialog.MaxRepeatingColumnsTip",
                    "Maximum number of replicated instances (qualifier slots, dose bands, …)"),
                min: 1,
                max: null,
                width: 48);
            replicated.Changed += () => SyncGridOptionChecks();

            // The three strips stack in this order, and the whole column scrolls through
            // WrapOptionsScroll.
            StackPanel panel = new StackPanel { Margin = new Thickness(0, 2, 0, 2) };
            panel.Children.Add(heights);
            panel.Children.Add(freeze);
            panel.Children.Add(replicated);
            return WrapOptionsScroll(panel);
        }

        /// <summary>
        /// Builds the Interaction pane. Its three checks write straight to _appearance and call
        /// OnTargetChanged, unlike the layout strips, which go through ApplyAppearanceChange.
        /// </summary>
        private ScrollViewer BuildInteractionPanel()
        {
            // The content id serves as the untranslated caption, which ResolveOptionsContentId
            // also accepts as a stored tab name.
            FloatingOptionStrip strip = new FloatingOptionStrip
            {
                Caption = DialogChrome.T("Dialog.AppearanceInteraction", InteractionContentId)
            };
            FastAppServices.Attach(strip);
            strip.AddCheck("IsReadOnly",
                DialogChrome.T("Dialog.ReadOnly", "Read only"),
                _appearance.IsReadOnly,
                v =>
                {
                    _appearance.IsReadOnly = v;
                    OnTargetChanged();
                },
                DialogChrome.T("Dialog.ReadOnlyTip",
                    "Prevent editing any cell in this grid (selection and copy still work)"));
            strip.AddCheck("AllowRowDragReorder",
                DialogChrome.T("Dialog.AllowRowDragReorder", "Move rows"),
                _appearance.AllowRowDragReorder,
                v =>
                {
                    _appearance.AllowRowDragReorder = v;
                    OnTargetChanged();
                },
                DialogChrome.T("Dialog.AllowRowDragReorderTip",
                    "Drag selected row headers to reorder rows (disabled while a sort is active)"));
            strip.AddCheck("AllowColumnDragReorder",
                DialogChrome.T("Dialog.AllowColumnDragReorder", "Move columns"),
                _appearance.AllowColumnDragReorder,
                v =>
                {
                    _appearance.AllowColumnDragReorder = v;
                    OnTargetChanged();
                },
                DialogChrome.T("Dialog.AllowColumnDragReorderTip",
                    "Drag selected column headers to reorder columns (disabled while a sort is active)"));
            // OnTargetChanged is wired to the strip's Changed event in addition to each check
            // callback.
            strip.Changed += OnTargetChanged;
            return WrapOptionsScroll(strip);
        }

        /// <summary>
        /// Wraps option content in a top-aligned vertical scroller. Horizontal scrolling is
        /// disabled so content is laid out to the pane width, and the 2-unit right padding keeps it
        /// off the scroll bar.
        /// </summary>
        private static ScrollViewer WrapOptionsScroll(object content)
        {
            ScrollViewer scroll = new ScrollViewer { Content = content };
            scroll.VerticalAlignment = VerticalAlignment.Top;
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scroll.Padding = new Thickness(0, 0, 2, 0);
            return scroll;
        }

        /// <summary>
        /// Reads the strip's own check state, so the result follows the current tick rather than
        /// the stored appearance value.
        /// </summary>
        private static void SyncRowHeightVisibility(FloatingOptionStrip heights)
        {
            bool maxRows = heights.GetChecked("RowHeightMaxRows");
            heights.SetOptionVisibility("MaxVisibleRows", maxRows);
        }

        /// <summary>
        /// Copies the current overlay values into every option strip found under the Appearance and
        /// Records hosts. _loading is held for the duration so code that checks it, such as
        /// PersistEditorUiState and tab switching, skips work triggered by these programmatic
        /// updates; finally clears it even if a strip throws.
        /// </summary>
        private void SyncGridOptionChecks()
        {
            _loading = true;
            try
            {
                foreach (FloatingOptionStrip strip in
                    EnumerateOptionStrips(AppearanceHost.Content as DependencyObject)
                        .Concat(EnumerateOptionStrips(RecordsHost.Content as DependencyObject)))
                {
                    // Options come from the catalog for the bound view class, and each strip is
                    // offered every option.
                    foreach (FastOverlayOption option in FastOverlayOptionCatalog.ForView(_boundViewClass))
                    {
                        // Every text option is filled from DoseNames, with null shown as an empty
                        // string.
                        if (option.IsText)
                        {
                            strip.SetText(option.Key, _overlay.DoseNames ?? "");
                            continue;
                        }

                        // Check options the strip does not contain are skipped, so each strip
                        // updates only the checks it owns.
                        if (!strip.TryGetCheck(option.Key, out _))
                            continue;
                        strip.SetChecked(option.Key, FastOverlayOptionCatalog.GetBool(_overlay, option.Key));
                    }
                }
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Recursively yields option strips under root, descending only through ScrollViewer
        /// content and Panel children. A found strip is not searched further, and other containers
        /// are not entered. For example, ScrollViewer to StackPanel to three strips yields all
        /// three in child order.
        /// </summary>
        private static IEnumerable<FloatingOptionStrip> EnumerateOptionStrips(DependencyObject root)
        {
            if (root == null)
                yield break;

            if (root is FloatingOptionStrip strip)
            {
                yield return strip;
                yield break;
            }

            if (root is ScrollViewer scroll && scroll.Content is DependencyObject content)
            {
                foreach (FloatingOptionStrip child in EnumerateOptionStrips(content))
                    yield return child;
                yield break;
            }

            if (root is Panel panel)
            {
                foreach (DependencyObject child in panel.Children.OfType<DependencyObject>())
                {
                    foreach (FloatingOptionStrip nested in EnumerateOptionStrips(child))
                        yield return nested;
                }
            }
        }

        /// <summary>
        /// Restores the options pane and the field segment tab from _editorUi; the main tab is not
        /// changed here.
        /// </summary>
        private void RestoreEditorTabs()
        {
            string restoreOptionsTab = _editorUi.GridOptionsTab;
            SelectOptionsPane(ResolveOptionsContentId(restoreOptionsTab));
            SelectFieldSegmentTab(_editorUi.FieldOptionsTab);
        }

        /// <summary>
        /// Maps a stored tab name to a content id, accepting the id itself, the fallback title or
        /// the localized title in any letter case. Anything else, including null or the appearance
        /// id, resolves to AppearanceContentId.
        /// </summary>
        private static string ResolveOptionsContentId(string stored)
        {
            if (MatchesOptionsTab(stored, HeadersContentId, "Dialog.AppearanceHeaders", HeadersContentId))
                return HeadersContentId;
            if (MatchesOptionsTab(stored, LayoutContentId, "Dialog.AppearanceLayout", LayoutContentId))
                return LayoutContentId;
            if (MatchesOptionsTab(stored, InteractionContentId, "Dialog.AppearanceInteraction", InteractionContentId))
                return InteractionContentId;
            if (MatchesOptionsTab(stored, NavigationContentId, "Dialog.Navigation", NavigationContentId))
                return NavigationContentId;
            if (MatchesOptionsTab(stored, RecordsContentId, "Dialog.Records", RecordsContentId))
                return RecordsContentId;
            return AppearanceContentId;
        }

        /// <summary>
        /// Null or whitespace never matches; the localized title is looked up on each call, so it
        /// follows the current UI language.
        /// </summary>
        private static bool MatchesOptionsTab(string stored, string contentId, string titleKey, string titleFallback)
        {
            if (string.IsNullOrWhiteSpace(stored))
                return false;
            return string.Equals(stored, contentId, StringComparison.OrdinalIgnoreCase)
                || string.Equals(stored, titleFallback, StringComparison.OrdinalIgnoreCase)
                || string.Equals(stored, DialogChrome.T(titleKey, titleFallback), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps the field configuration tab present only while at least one field has parameters.
        /// When none has, the selection moves to the grid tab first (also when nothing is
        /// selected), and then the field tab is removed, the active field cleared and "Grid"
        /// recorded as the main tab in both the editor state and the session static.
        /// </summary>
        private void SyncFieldConfigTabAvailability()
        {
            bool any = _fields.Exists(HasFieldParameters);
            bool has = MainTabs.Items.Contains(FieldConfigTab);
            if (any)
            {
                if (!has)
                    MainTabs.Items.Add(FieldConfigTab);
                return;
            }

            if (ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab) || MainTabs.SelectedItem == null)
                MainTabs.SelectedItem = GridConfigTab;
            if (has)
                MainTabs.Items.Remove(FieldConfigTab);
            _activeField = null;
            InvalidateFieldOptionsPanel();
            _editorUi.MainTab = "Grid";
            s_sessionMainTab = "Grid";
        }

        private void SelectFieldSegmentTab(string header)
        {
            SelectTabByHeader(FieldSegmentTabs, header);
        }

        /// <summary>
        /// Falls back to the appearance tool when contentId is unknown or null, and does nothing if
        /// neither tool exists; the tool is both selected and activated.
        /// </summary>
        private void SelectOptionsPane(string contentId)
        {
            LayoutTool tool = FindTool(contentId) ?? FindTool(AppearanceContentId);
            if (tool == null)
                return;
            tool.IsSelected = true;
            tool.IsActive = true;
        }

        /// <summary>
        /// Saves tab state into _editorUi. It is skipped while _loading so programmatic selection
        /// changes do not overwrite saved state. Checked sources are sorted for a stable order. The
        /// main tab is always copied to the session static, but the options-tab statics change only
        /// for non-blank values, so a missing pane keeps the last session choice.
        /// </summary>
        private void PersistEditorUiState()
        {
            if (_loading)
                return;
            _editorUi.MainTab = ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab) ? "Field" : "Grid";
            _editorUi.GridOptionsTab = CurrentOptionsTabId();
            _editorUi.FieldOptionsTab = CurrentTabHeader(FieldSegmentTabs);
            _editorUi.CheckedSources = _checkedSources.OrderBy(s => s).ToList();
            s_sessionMainTab = _editorUi.MainTab;
            if (!string.IsNullOrWhiteSpace(_editorUi.GridOptionsTab))
                s_sessionGridOptionsTab = _editorUi.GridOptionsTab;
            if (!string.IsNullOrWhiteSpace(_editorUi.FieldOptionsTab))
                s_sessionFieldOptionsTab = _editorUi.FieldOptionsTab;
        }

        /// <summary>
        /// State is saved first, and the field options panel is refreshed only when the field tab
        /// is the one now selected.
        /// </summary>
        private void OnMainTabsSelectionChanged(object sender, EventArgs e)
        {
            PersistEditorUiState();
            if (ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab))
                RefreshFieldOptionsPanel();
        }

        /// <summary>
        /// Prefers the selected options tool in the fields dock; if none is selected, the first
        /// options tool in layout order is used. The result is null when there is no layout or no
        /// options tool.
        /// </summary>
        private string CurrentOptionsTabId()
        {
            LayoutTool tab = FieldsDock.Layout?.Descendents().OfType<LayoutTool>()
                .FirstOrDefault(t => t.IsSelected && IsOptionsContentId(t.ContentId));
            if (tab?.ContentId == null)
                tab = FieldsDock.Layout?.Descendents().OfType<LayoutTool>()
                    .FirstOrDefault(t => IsOptionsContentId(t.ContentId));
            return tab?.ContentId;
        }

        private static bool IsOptionsContentId(string contentId)
        {
            return contentId == AppearanceContentId
                || contentId == HeadersContentId
                || contentId == LayoutContentId
                || contentId == InteractionContentId
                || contentId == RecordsContentId
                || contentId == NavigationContentId;
        }

        /// <summary>
        /// Returns null when nothing is selected or the selection is not a TabItem; otherwise the
        /// header's text form, which may also be null.
        /// </summary>
        private static string CurrentTabHeader(TabControl tabs)
        {
            TabItem item = tabs.SelectedItem as TabItem;
            if (item == null)
                return null;
            return item.Header?.ToString();
        }

        /// <summary>
        /// Matches either the header text or HeaderKey, ignoring case, and the first match wins.
        /// SelectedIndex is set only when it differs, which avoids a redundant selection change.
        /// Blank headers, empty controls and no match leave the selection as it is.
        /// </summary>
        private static void SelectTabByHeader(TabControl tabs, string header)
        {
            if (string.IsNullOrWhiteSpace(header) || tabs.Items.Count == 0)
                return;
            for (int i = 0; i < tabs.Items.Count; i++)
            {
                TabItem item = tabs.Items[i] as TabItem;
                if (string.Equals(item?.Header?.ToString(), header, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item?.HeaderKey, header, StringComparison.OrdinalIgnoreCase))
                {
                    if (tabs.SelectedIndex != i)
                        tabs.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Full handling when the user selects a field row/cell.
        /// </summary>
        private void OnSelectedFieldChanged()
        {
            // The grid's current row index is mapped onto the Sel fields sorted by Order. A
            // negative or out-of-range row gives null, which clears the active field and, by
            // ShouldOpenFieldTabFromFieldsGrid, brings back the grid tab.
            List<FieldRow> rows = _fields.Where(f => f.Sel).OrderBy(f => f.Order).ToList();
            CellRef cur = SelectedFieldsGrid.Selection.Current;
            FieldRow row = cur.Row >= 0 && cur.Row < rows.Count ? rows[cur.Row] : null;
            _activeField = row;
            if (ShouldOpenFieldTabFromFieldsGrid(SelectedFieldsGrid, row, cur.Column))
                SelectEditorTabForActiveField();
        }

        private void OnAvailableFieldChanged()
        {
            // Available rows are fields that are selected or come from a checked source, sorted by
            // source name and then header. An out-of-range row returns early and leaves
            // _activeField unchanged.
            List<FieldRow> rows = _fields
                .Where(f => f.Sel || _checkedSources.Contains(f.SourceObjectName))
                .OrderBy(f => f.SourceObjectName).ThenBy(f => f.Header).ToList();
            CellRef cur = AvailableFieldsGrid.Selection.Current;
            if (cur.Row < 0 || cur.Row >= rows.Count)
                return;
            FieldRow row = rows[cur.Row];
            _activeField = row;
            if (ShouldOpenFieldTabFromFieldsGrid(AvailableFieldsGrid, row, cur.Column))
                SelectEditorTabForActiveField();
        }

        /// <summary>
        /// Returns true for no field or a field without parameters, so the grid tab comes back, and
        /// true when the field tab is already selected, so it retargets. Otherwise a field with
        /// parameters opens its tab only from the FieldRow.Value column. For example, a click in
        /// another column of a chart field while the grid tab shows does nothing, and if that
        /// column is missing (-1) the tab never opens this way.
        /// </summary>
        private bool ShouldOpenFieldTabFromFieldsGrid(GridControl grid, FieldRow field, int column)
        {
            if (field == null)
                return true;
            if (!HasFieldParameters(field))
                return true;
            if (ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab))
                return true;

            int valueCol = grid.Model.FindColumnIndex("FieldRow.Value");
            return valueCol >= 0 && column == valueCol;
        }

        /// <summary>
        /// Syncs _activeField and the qualifier slot from the active surface cell, moving the
        /// selected-fields grid cursor without triggering tab logic.
        /// </summary>
        private void SelectActiveFieldFromSurfaceQuiet()
        {
            // The previous slot is kept so that a slot-only change on the same field can still
            // refresh values.
            int? previousSlot = _surfaceQualifierSlot;
            _surfaceQualifierSlot = null;
            if (FastSurfaceSelection.ActiveField is not FastFieldKey cellKey)
            {
                _activeField = null;
                return;
            }

            FastFieldKey key = cellKey;
            // The slot comes from the expansion first, then from parsing the property name;
            // otherwise it stays null.
            if (RepeatingFieldExpansion.TryGetQualifierSlotIndex(key, out int slot))
                _surfaceQualifierSlot = slot;
            else if (TryParseQualifierSlot(key.PropertyName, out int parsed))
                _surfaceQualifierSlot = parsed;

            FastFieldKey canon = RepeatingFieldExpansion.ToCanonical(key);
            List<FieldRow> rows = _fields.Where(f => f.Sel).OrderBy(f => f.Order).ToList();
            // A Sel row is preferred so the grid cursor can follow it; a field that is not among
            // them becomes active without moving the grid.
            int idx = rows.FindIndex(r => FieldKeyMatchesSurface(r.Key, key, canon));
            if (idx < 0)
            {
                _activeField = _fields.FirstOrDefault(f => FieldKeyMatchesSurface(f.Key, key, canon));
                return;
            }
            // Same field with the cursor already on it: values are refreshed only when the slot
            // changed, for example when moving from slot 1 to slot 2 of the same repeated field.
            if (ReferenceEquals(rows[idx], _activeField) &&
                SelectedFieldsGrid.Selection.Current.Row == idx)
            {
                if (previousSlot != _surfaceQualifierSlot)
                    RefreshFieldValues(true);
                return;
            }

            // The previous _loading value is restored rather than cleared, so a call inside an
            // outer load keeps the outer flag, while tab switching that checks _loading stays off
            // as the cursor moves.
            bool loading = _loading;
            _loading = true;
            try
            {
                SelectedFieldsGrid.Selection.SetCurrent(new CellRef(idx, 0));
                _activeField = rows[idx];
            }
            finally
            {
                _loading = loading;
            }
        }

        /// <summary>
        /// Matches directly, against the canonical surface key, or canonical to canonical, so an
        /// expanded instance key finds its base field row.
        /// </summary>
        private static bool FieldKeyMatchesSurface(
            FastFieldKey fieldKey,
            FastFieldKey surfaceKey,
            FastFieldKey surfaceCanon)
        {
            if (fieldKey.Equals(surfaceKey) || fieldKey.Equals(surfaceCanon))
                return true;
            return RepeatingFieldExpansion.ToCanonical(fieldKey).Equals(surfaceCanon);
        }

        /// <summary>
        /// A field counts as having parameters when it carries HTML, a super cell, or a chart kind
        /// with chart data; this test decides whether the field tab exists and opens.
        /// </summary>
        private static bool HasFieldParameters(FieldRow field)
        {
            return field.Html != null ||
                   field.SuperCell != null ||
                   field != null && field.ChartKind != FastChartFieldKind.None && field.Chart != null;
        }

        /// <summary>
        /// Ignored while _loading. With deferChartFields and an active chart field, the switch is
        /// postponed by the timer, unless that field's options already show, so a double-click or
        /// drag on the chart can finish. Any other call cancels a pending deferral and applies the
        /// tab at once.
        /// </summary>
        private void SelectEditorTabForActiveField(bool deferChartFields = false)
        {
            if (_loading)
                return;

            if (deferChartFields && _activeField is FieldRow chartDeferField &&
                chartDeferField.ChartKind != FastChartFieldKind.None)
            {
                if (IsAlreadyShowingFieldOptions(_activeField))
                    return;
                ScheduleDeferredChartFieldTab();
                return;
            }

            CancelDeferredChartFieldTab();
            ApplyEditorTabForActiveField();
        }

        /// <summary>
        /// True only when the field tab is selected, its panel is built, and it was built for the
        /// same HTML object, or for the same chart object and kind. Comparison is by reference, so
        /// a new but equal chart object counts as different.
        /// </summary>
        private bool IsAlreadyShowingFieldOptions(FieldRow field)
        {
            if (!ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab) || !_fieldOptionsBuilt)
                return false;
            if (field.Html != null)
                return ReferenceEquals(_fieldOptionsHtml, field.Html);
            return field.Chart != null
                && ReferenceEquals(_fieldOptionsChart, field.Chart)
                && _fieldOptionsKind == field.ChartKind;
        }

        /// <summary>
        /// Switching tabs may take keyboard focus. If focus was in another window, it is handed
        /// back after the switch at Input priority, but only when that element is still visible and
        /// enabled.
        /// </summary>
        private void ApplyEditorTabForActiveField()
        {
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            Window ownerWindow = focused == null ? null : Window.GetWindow(focused);
            bool external = ownerWindow != null && !ReferenceEquals(ownerWindow, this);

            if (_activeField != null && HasFieldParameters(_activeField))
                ShowFieldConfigTabFor(_activeField);
            else
            {
                HideFieldConfigTab();
                ShowGridConfigTab();
            }

            if (external && focused is IInputElement focusedEl)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (focusedEl is UIElement uie && uie.IsVisible && uie.IsEnabled)
                        Keyboard.Focus(focusedEl);
                }), DispatcherPriority.Input);
        }

        /// <summary>
        /// The timer is created once and reused. The handler is removed before it is added so it
        /// stays attached once, and Stop then Start restarts the countdown, so repeated calls push
        /// the switch to one double-click interval after the latest call.
        /// </summary>
        private void ScheduleDeferredChartFieldTab()
        {
            if (_deferredChartFieldTabTimer == null)
                _deferredChartFieldTabTimer = new DispatcherTimer();
            _deferredChartFieldTabTimer.Tick -= OnDeferredChartFieldTabTick;
            _deferredChartFieldTabTimer.Tick += OnDeferredChartFieldTabTick;
            _deferredChartFieldTabTimer.Interval =
                TimeSpan.FromMilliseconds(GetSystemDoubleClickTimeMs());
            _deferredChartFieldTabTimer.Stop();
            _deferredChartFieldTabTimer.Start();
        }

        /// <summary>
        /// Cancels while loading. While the chart interaction is busy, it re-polls at 50 ms instead
        /// of switching. Otherwise it stops the timer, re-reads the active field from the surface
        /// in case the cell moved, and applies the tab unless that chart field's options already
        /// show.
        /// </summary>
        private void OnDeferredChartFieldTabTick(object sender, EventArgs e)
        {
            if (_loading)
            {
                CancelDeferredChartFieldTab();
                return;
            }

            if (IsChartInteractionBusy())
            {
                if (_deferredChartFieldTabTimer != null)
                {
                    // The shorter interval stays on the timer until ScheduleDeferredChartFieldTab
                    // sets the double-click interval again.
                    _deferredChartFieldTabTimer.Interval =
                        TimeSpan.FromMilliseconds(50);
                    _deferredChartFieldTabTimer.Start();
                }
                return;
            }

            CancelDeferredChartFieldTab();
            SelectActiveFieldFromSurfaceQuiet();
            if (_activeField is FieldRow done && done.ChartKind != FastChartFieldKind.None &&
                IsAlreadyShowingFieldOptions(_activeField))
                return;

            ApplyEditorTabForActiveField();
        }

        /// <summary>
        /// Busy means the left or right mouse button is down anywhere, or the active grid's editor
        /// is a chart control that has mouse capture or an active pointer drag. Any surface other
        /// than a grid counts as idle.
        /// </summary>
        private static bool IsChartInteractionBusy()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed ||
                Mouse.RightButton == MouseButtonState.Pressed)
                return true;
            if (FastSurfaceSelection.ActiveSurface is not GridControl grid)
                return false;
            if (grid.ActiveEditor?.Element is ChartControl chartCtl)
            {
                if (chartCtl.IsMouseCaptured)
                    return true;
                if (chartCtl.Chart is ChartBase chartBase && chartBase.IsPointerDragging)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the timer and detaches the handler; the timer object is kept for reuse.
        /// </summary>
        private void CancelDeferredChartFieldTab()
        {
            if (_deferredChartFieldTabTimer == null)
                return;
            _deferredChartFieldTabTimer.Stop();
            _deferredChartFieldTabTimer.Tick -= OnDeferredChartFieldTabTick;
        }

        /// <summary>
        /// Uses the Win32 double-click time; a zero or negative result, or an exception from the
        /// call, gives 500 ms.
        /// </summary>
        private static int GetSystemDoubleClickTimeMs()
        {
            try
            {
                int ms = (int)GetDoubleClickTime();
                return ms > 0 ? ms : 500;
            }
            catch
            {
                return 500;
            }
        }

        /// <summary>
        /// Does nothing while loading or for a field without parameters, and first makes sure the
        /// tab exists. If the panel already shows this field, only the headers and values refresh.
        /// Otherwise the panel is invalidated and either the tab is selected or, when it already
        /// is, RefreshFieldOptionsPanel is called directly.
        /// </summary>
        private void ShowFieldConfigTabFor(FieldRow field)
        {
            if (_loading || !HasFieldParameters(field))
                return;
            if (!MainTabs.Items.Contains(FieldConfigTab))
                MainTabs.Items.Add(FieldConfigTab);
            if (!ReferenceEquals(_activeField, field))
                _activeField = field;
            if (IsAlreadyShowingFieldOptions(field))
            {
                RefreshMainTabHeaders();
                RefreshFieldValues(true);
                PersistEditorUiState();
                return;
            }
            InvalidateFieldOptionsPanel();
            if (!ReferenceEquals(MainTabs.SelectedItem, FieldConfigTab))
                MainTabs.SelectedItem = FieldConfigTab;
            else
                RefreshFieldOptionsPanel();
            PersistEditorUiState();
        }

        /// <summary>
        /// Selects the grid tab and invalidates the field panel so a later field selection rebuilds
        /// it; this is skipped while loading.
        /// </summary>
        private void ShowGridConfigTab()
        {
            if (_loading)
                return;
            if (!ReferenceEquals(MainTabs.SelectedItem, GridConfigTab))
                MainTabs.SelectedItem = GridConfigTab;
            InvalidateFieldOptionsPanel();
            RefreshMainTabHeaders();
            PersistEditorUiState();
        }
    }
}
