/*
 * Shows a grid of batch samples and lets chart cells in it be edited by mouse. The rows come from
 * the current sample selection plus extra samples picked by the toolbar overlay flags in _overlay,
 * sorted by acquisition time and passed to _host. After the rows are set, the current cell moves
 * to the navigator's sample. Coordinator, filter and data events lead to a full reload, a value
 * refresh or a plain grid refresh. Settings are loaded under a view user name, and nothing is
 * saved until the first LoadViewSettings has finished.
 */
using Fast;
using Fast.Chart;
using Fast.Grid;
using Fast.Wpf;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Extensions;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Utilities.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Valrebex.WPF.Views
{
    public partial class SampleGridDetailsView : BaseView
    {
        /// <summary>
        /// Wraps GridControl for layout, rows and catalog; its ViewUserName is the key for every
        /// layout, navigation and overlay store lookup below.
        /// </summary>
        readonly FastGridHost _host;
        /// <summary>
        /// The same instance is registered as the grid's editor and read through LastCreated by the
        /// mouse handlers, so they can reach the editor that StartEdit has just built.
        /// </summary>
        readonly SampleTicCellEditorFactory _ticEditorFactory = new();
        /// <summary>
        /// Loaded can fire more than once for the same view; this flag limits the automatic
        /// LoadData to the first time.
        /// </summary>
        bool _initialLoadDone;
        /// <summary>
        /// Set only while LoadViewSettings runs, so that applying loaded settings does not save
        /// them back.
        /// </summary>
        bool _suspendPersistence;
        /// <summary>
        /// Starts true and is cleared only at the end of LoadViewSettings, so SaveGridSettings
        /// writes nothing before settings have been loaded once.
        /// </summary>
        bool _isInitializing = true;
        GridToolBarOverlaySettings _overlay = new();
        public SampleGridDetailsView() : this(string.Empty) { }

        public SampleGridDetailsView(string title) : base(title)
        {
            // GridControl exists only after InitializeComponent, so the host, registrations and
            // row settings must follow it.
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(GridControl, "SampleGridDetailsView",
                FastSampleDetailsCatalog.Create(), () => Window.GetWindow(this), title);
            GridControl.Registry.RegisterViewer(new SampleTicCellViewer());
            GridControl.Registry.RegisterEditor(_ticEditorFactory);
            GridControl.Model.Config.RowHeightMode = RowHeightMode.MaxRowsInViewport;
            GridControl.Model.Config.MaxVisibleRows = 10;
            AttachTicEditTriggers();
            FastAppServices.Attach(ToolBarHost.Strip);
            ApplyNavigationDefaults();
            // The handler is removed on Unloaded, and Loaded removes it before adding it again, so
            // repeated Loaded events never leave two subscriptions.
            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            Unloaded += (_, _) => FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            Loaded += (_, _) =>
            {
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
                FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
                if (_initialLoadDone)
                    return;
                _initialLoadDone = true;
                LoadData();
            };
        }

        /// <summary>
        /// Tunnelling Preview handlers record the current cell before the grid's own handling of
        /// the press, so TryStart can tell a press on the already current cell from one that only
        /// moves the selection.
        /// </summary>
        void AttachTicEditTriggers()
        {
            FastChartHoverCursor.Attach(GridControl);
            CellRef beforeDown = default;
            GridControl.PreviewMouseLeftButtonDown += (_, _) => beforeDown = GridControl.Selection.Current;
            GridControl.PreviewMouseRightButtonDown += (_, _) => beforeDown = GridControl.Selection.Current;

            // Starts an edit only for a plain single click, with no Ctrl or Shift, that is not on
            // a chart element and not during an edit or resize, and only when the current cell
            // holds a SampleTicCell; it returns true only if an editor was created and took the
            // press.
            bool TryStart(MouseButtonEventArgs e, bool isRight)
            {
                if (e.OriginalSource is ChartControl)
                    return false;
                if (e.ClickCount != 1)
                    return false;
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    return false;
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    return false;
                if (GridControl.IsEditing)
                    return false;
                if (GridControl.IsResizing)
                    return false;
                CellRef current = GridControl.Selection.Current;
                if (current.Row < 0 || current.Column < 0)
                    return false;
                // Converts the visible row to a model record; a negative result or a column past
                // ColumnCount means there is no cell value to read.
                int rec = GridControl.Model.ViewToModelRow(current.Row);
                if (rec < 0 || current.Column >= GridControl.Model.ColumnCount)
                    return false;
                if (GridControl.Model.GetCellValue(rec, current.Column) is not SampleTicCell ticCell)
                    return false;
                // Unless the cell asks for immediate edit, the press must land on the cell that
                // was current before it, so a first click only selects and a later single click
                // starts editing.
                bool immediate = FastLayoutLive.ImmediateEdit(ticCell);
                if (!immediate)
                {
                    if (current.Row != beforeDown.Row || current.Column != beforeDown.Column)
                        return false;
                }

                // Converts the cell rectangle to GridControl coordinates; fixed rows and columns
                // do not scroll, so their scroll offset is zero. Example: zoom 2, row header 40,
                // cell X 100, ScrollX 30 gives left = 80 + 140 = 220.
                double zoom = GridControl.Zoom;
                Rect cellRect = GridControl.Engine.GetCellRect(current.Row, current.Column);
                double seX = current.Column < GridControl.Model.EffectiveFixedColumns ? 0 : GridControl.ScrollX;
                double seY = current.Row < GridControl.Model.EffectiveFixedRows ? 0 : GridControl.ScrollY;
                var screenRect = new Rect(
                    GridControl.Engine.RowHeaderTotalWidth * zoom + (cellRect.X - seX) * zoom,
                    GridControl.Engine.HeaderHeight * zoom + (cellRect.Y - seY) * zoom,
                    cellRect.Width * zoom,
                    cellRect.Height * zoom);
                // Shrinks the rectangle by 5 on each side, so a 100-wide cell accepts clicks only
                // across its inner 90 and presses near the border are left to the grid.
                screenRect.Inflate(-5, -5);
                if (!screenRect.Contains(e.GetPosition(GridControl)))
                    return false;
                // Mouse capture is released and selection drag is suppressed before StartEdit, so
                // the press does not go on as a drag-select once the editor exists.
                GridControl.ReleaseMouseCapture();
                GridControl.SuppressSelectionDrag();
                GridControl.StartEdit();
                if (GridControl.IsEditing)
                {
                    // The factory's last created editor is taken as the one StartEdit just built;
                    // if editing did not start or none exists, the press is left to the grid.
                    SampleTicCellEditor? editor = _ticEditorFactory.LastCreated;
                    if (editor is not null)
                    {
                        // Updates layout first, so the new editor element is measured and placed
                        // before the press is forwarded at its pointer position.
                        GridControl.UpdateLayout();
                        editor.ForwardMouseDown(e);
                        // Clearing ContextMenu stops the grid's context menu from opening for the
                        // right press the editor took.
                        if (isRight)
                            GridControl.ContextMenu = null;
                        e.Handled = true;
                        return true;
                    }
                }

                return false;
            }

            // handledEventsToo makes TryStart run even when the grid has already marked the press
            // handled.
            GridControl.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((_, e) => TryStart(e, false)),
                handledEventsToo: true);
            GridControl.AddHandler(MouseRightButtonDownEvent, new MouseButtonEventHandler((_, e) => TryStart(e, true)),
                handledEventsToo: true);
            // While a chart editor is active, a move outside the chart (OriginalSource is not a
            // chart) is forwarded only if the chart has the mouse captured or a pointer drag is
            // running, so a drag goes on past the chart's edge; the Ctrl state is passed along.
            GridControl.AddHandler(MouseMoveEvent, new MouseEventHandler((_, e) =>
            {
                if (!GridControl.IsEditing || GridControl.IsResizing)
                    return;
                SampleTicCellEditor? editor = _ticEditorFactory.LastCreated;
                if (editor is null)
                    return;
                if (editor.Element is not ChartControl chart)
                    return;
                if (e.OriginalSource is ChartControl)
                    return;
                if (!chart.IsMouseCaptured && chart.Chart is not ChartBase { IsPointerDragging: true })
                    return;
                editor.ForwardMouseMove(e.GetPosition(chart), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
                e.Handled = true;
            }), handledEventsToo: true);
            // Releases outside the chart go to the active chart editor so it can finish a drag
            // that began inside it; releases on the chart itself reach it directly.
            GridControl.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((_, e) =>
            {
                if (!GridControl.IsEditing || GridControl.IsResizing)
                    return;
                SampleTicCellEditor? editor = _ticEditorFactory.LastCreated;
                if (editor is null)
                    return;
                if (editor.Element is not ChartControl)
                    return;
                if (e.OriginalSource is ChartControl)
                    return;
                editor.ForwardMouseButtonUp(e);
                e.Handled = true;
            }), handledEventsToo: true);
            // Same forwarding as the left button, so a right-button drag is ended the same way.
            GridControl.AddHandler(MouseRightButtonUpEvent, new MouseButtonEventHandler((_, e) =>
            {
                if (!GridControl.IsEditing || GridControl.IsResizing)
                    return;
                SampleTicCellEditor? editor = _ticEditorFactory.LastCreated;
                if (editor is null)
                    return;
                if (editor.Element is not ChartControl)
                    return;
                if (e.OriginalSource is ChartControl)
                    return;
                editor.ForwardMouseButtonUp(e);
                e.Handled = true;
            }), handledEventsToo: true);
        }

        /// <summary>
        /// Takes effect only while loaded and only if a stored overlay exists for this view user
        /// name; the new flags are applied before LoadData, which reads them.
        /// </summary>
        void OnOverlaySettingsChanged()
        {
            if (!IsLoaded)
                return;
            if (!FastToolbarOverlayStore.TryLoad(_host.ViewUserName, "SampleGridDetailsView",
                    out GridToolBarOverlaySettings? overlay) || overlay is null)
                return;
            ApplyToolBarOverlay(overlay);
            LoadData();
        }

        /// <summary>
        /// A saved layout's navigation, normalized first, takes priority; the built-in navigation
        /// for this view is used only when no layout is stored.
        /// </summary>
        void ApplyNavigationDefaults()
        {
            string viewUserName = _host.ViewUserName;
            if (FastLayoutStore.TryLoad(viewUserName, "SampleGridDetailsView", out FastLayoutDocument? saved))
            {
                saved.Normalize();
                saved.Navigation.ApplyTo(GridControl);
                return;
            }

            FastGridNavigation.FromBuiltIn("SampleGridDetailsView", viewUserName).ApplyTo(GridControl);
        }

        /// <summary>
        /// The same five handlers are added when add is true and removed when it is false, so the
        /// two branches must stay paired.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleNavigationChanged;
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnCompoundSelectionChanged;
                CompoundGroupFilterCoordinator.FilterChanged += OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged += OnAcqKeyFilterChanged;
            }
            else
            {
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleNavigationChanged;
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnCompoundSelectionChanged;
                CompoundGroupFilterCoordinator.FilterChanged -= OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged -= OnAcqKeyFilterChanged;
            }
        }

        /// <summary>
        /// A filter change leaves the row set alone; it cancels any edit and redraws.
        /// </summary>
        void OnCompoundGroupFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
                return;
            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        void OnAcqKeyFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
                return;
            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        /// <summary>
        /// Ignored while not loaded or when CoordinatorSelfOrigin.ShouldSkip rejects the sender for
        /// this view and grid; otherwise it only cancels editing and redraws.
        /// </summary>
        void OnCompoundSelectionChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
                return;
            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        /// <summary>
        /// Nothing is done while a cell is being edited. A chart-domain commit only refreshes
        /// values in place; any other change runs the full navigation path and may rebuild the
        /// rows. The work runs inside the TimeChartCommitUi scope.
        /// </summary>
        void DataChanged(object? sender)
        {
            using (CoordinatorSelfOrigin.TimeChartCommitUi("Sample details", sender))
            {
                if (GridControl.IsEditing)
                    return;
                if (CoordinatorSelfOrigin.IsChartDomainCommit(sender))
                {
                    _host.RefreshValues(true);
                    return;
                }

                OnSampleNavigationChanged(sender, EventArgs.Empty);
            }
        }

        void OnSampleNavigationChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
                return;

            // The edit is cancelled before the gate check, so an open editor closes even when the
            // grid does not follow the new sample.
            this.CancelGridEditMode();
            if (!GridNavigationGate.CanFollowSample(sender, this, GridControl))
                return;
            LoadData();
        }

        void LoadData()
        {
            this.CancelGridEditMode();
            // With both CurrentSample and Selection off, the grid is emptied and no Overlay flags
            // are changed.
            if (!_overlay.CurrentSample && !_overlay.Selection)
            {
                SetItems([]);
                return;
            }

            HashSet<Sample> selectedSamples = BatchSampleSelection.ResolveFromCoordinator(_overlay.Selection);

            // CurrentSample keeps only the first element the set enumerates, which need not be the
            // earliest acquired.
            if (_overlay.CurrentSample && selectedSamples.Count > 0)
            {
                Sample primary = selectedSamples.First();
                selectedSamples = [primary];
            }

            // Every batch sample's Overlay flag is cleared, then only the extra samples are set,
            // so a selected sample stays false unless it is also picked as an extra.
            foreach (Sample sample in ApplicationContext.Batch.Samples)
                sample.Overlay = false;

            // Adding extras to the HashSet drops any that are already selected. Example: selection
            // {S5} with PrevSample and NextBlank gives {S5, S4, first blank after S5}.
            foreach (Sample sample in GetOverlaySamples(selectedSamples))
            {
                sample.Overlay = true;
                selectedSamples.Add(sample);
            }

            SetItems(selectedSamples.OrderBy(s => s.AcqDateTime).ToHashSet());
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the view's own name as the user name.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? "SampleGridDetailsView"
                : settingsPrefix);

            _suspendPersistence = true;
            try
            {
                _host.LoadLayout();

                // Without a stored overlay, the flags come from the built-in sample details
                // layout.
                if (!FastToolbarOverlayStore.TryLoad(_host.ViewUserName, "SampleGridDetailsView",
                        out GridToolBarOverlaySettings? overlay) || overlay is null)
                {
                    overlay = BuiltInLayoutApplication.ToolBarOverlay(BuiltInLayouts.SampleDetailsLayout);
                }

                ApplyToolBarOverlay(overlay);
                ToolBarHost.Initialize(_host.ViewUserName, "SampleGridDetailsView");
            }
            finally
            {
                // Runs in finally, so saving is enabled again even if loading throws;
                // _isInitializing is cleared here for good.
                _suspendPersistence = false;
                _isInitializing = false;
            }
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            // Renames the stored settings key, then reinitializes the toolbar under the new name
            // so its later saves use it.
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? "SampleGridDetailsView"
                : newTitle);
            ToolBarHost.Initialize(_host.ViewUserName, "SampleGridDetailsView");
        }

        public override void SaveViewSettings()
        {
            SaveGridSettings();
        }

        /// <summary>
        /// Returns an empty set, meaning no dose filtering, for null or blank input. Example: "
        /// low, High ,,mid" gives {low, High, mid}, compared case-insensitively.
        /// </summary>
        HashSet<string> GetDoseNameFilter()
        {
            string raw = _overlay.DoseNames?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(raw))
                return [];
            return raw
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks extra samples around the first selected sample, using its index in the batch
        /// sorted by acquisition time. Extras may include selected samples, except where the
        /// all-cals and curve-point branches exclude them. If the primary is not in the batch, the
        /// index is -1: Prev and Next add nothing, backward searches find nothing, and forward
        /// searches scan from the start.
        /// </summary>
        HashSet<Sample> GetOverlaySamples(HashSet<Sample> selectedSamples)
        {
            var extra = new HashSet<Sample>();
            if (selectedSamples.Count == 0)
                return extra;

            List<Sample> orderedSamples = ApplicationContext.Batch.Samples.OrderBy(s => s.AcqDateTime).ToList();
            Sample primary = selectedSamples.First();
            int index = orderedSamples.IndexOf(primary);

            if (_overlay.PrevSample && index > 0)
                extra.Add(orderedSamples[index - 1]);
            if (_overlay.NextSample && index >= 0 && index < orderedSamples.Count - 1)
                extra.Add(orderedSamples[index + 1]);
            if (_overlay.SampleName)
                SampleSmpKeyInclude.AddSameKeySamples(extra, primary, orderedSamples, selectedSamples);
            if (_overlay.PrevBlank)
            {
                Sample? prevBlank = FindSampleOfType(orderedSamples, index, SampleType.Blank, false);
                if (prevBlank is not null)
                    extra.Add(prevBlank);
            }

            if (_overlay.NextBlank)
            {
                Sample? nextBlank = FindSampleOfType(orderedSamples, index, SampleType.Blank, true);
                if (nextBlank is not null)
                    extra.Add(nextBlank);
            }

            if (_overlay.PrevQc)
            {
                Sample? prevQc = FindSampleOfType(orderedSamples, index, SampleType.Qc, false);
                if (prevQc is not null)
                    extra.Add(prevQc);
            }

            if (_overlay.NextQc)
            {
                Sample? nextQc = FindSampleOfType(orderedSamples, index, SampleType.Qc, true);
                if (nextQc is not null)
                    extra.Add(nextQc);
            }

            HashSet<string> doseFilter = GetDoseNameFilter();
            // AllCals and LowCal/HighCal are exclusive. AllCals adds every Cal-category sample
            // that is not selected, narrowed by dose name only when the filter is non-empty.
            if (_overlay.AllCals)
            {
                IEnumerable<Sample> cals = orderedSamples.Where(s =>
                    s.GetSampleAnalysisCategory() == SampleType.Cal && !selectedSamples.Contains(s));
                if (doseFilter.Count > 0)
                    cals = cals.Where(s => doseFilter.Contains(Dose.GetEffectiveSampleDoseName(s)));
                foreach (Sample sample in cals)
                    extra.Add(sample);
            }
            else
            {
                // Low and high calibration samples need the navigator compound; without one,
                // neither is added.
                Compound? compound = ResultCalibrationRows.TryGetNavigatorCompound();
                if (compound is not null)
                {
                    if (_overlay.LowCal)
                    {
                        Sample? low = ResultCalibrationRows.FindCurveFittingCalibrationSample(compound, orderedSamples,
                            primary, lowest: true, doseFilter);
                        if (low is not null)
                            extra.Add(low);
                    }

                    if (_overlay.HighCal)
                    {
                        Sample? high = ResultCalibrationRows.FindCurveFittingCalibrationSample(compound, orderedSamples,
                            primary, lowest: false, doseFilter);
                        if (high is not null)
                            extra.Add(high);
                    }
                }
            }

            if (_overlay.CurvePoints)
            {
                Compound? compound = ResultCalibrationRows.TryGetNavigatorCompound();
                if (compound is not null)
                {
                    // If the compound's calibration paths cannot be read, the set is empty and no
                    // sample is added; a null path is matched as "".
                    if (!ResultCalibrationRows.TryGetResponsesCalibrationRelativePaths(
                            compound, out HashSet<string> curvePaths))
                        curvePaths = [];

                    foreach (Sample sample in orderedSamples)
                    {
                        if (selectedSamples.Contains(sample))
                            continue;
                        if (curvePaths.Contains(sample.RelativeFilePath ?? ""))
                            extra.Add(sample);
                    }
                }
            }

            return extra;
        }

        /// <summary>
        /// Returns the nearest sample of the given category strictly before or after currentIndex,
        /// or null. Example: index 3 forward checks 4, 5 and so on to the end.
        /// </summary>
        static Sample? FindSampleOfType(List<Sample> orderedSamples, int currentIndex, SampleType type, bool forward)
        {
            if (forward)
            {
                for (int i = currentIndex + 1; i < orderedSamples.Count; i++)
                {
                    if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                        return orderedSamples[i];
                }
            }
            else
            {
                for (int i = currentIndex - 1; i >= 0; i--)
                {
                    if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                        return orderedSamples[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the grid layout, the toolbar layout and a copy of the overlay flags, but not
        /// while loading or before the first LoadViewSettings.
        /// </summary>
        void SaveGridSettings()
        {
            if (_suspendPersistence || _isInitializing)
                return;
            _host.SaveLayout();
            ToolBarHost.SaveLayout();
            FastToolbarOverlayStore.Save(_host.ViewUserName, "SampleGridDetailsView",
                CaptureToolBarOverlay());
        }

        void SetItems(HashSet<Sample> items)
        {
            // The catalog's method source lists are refreshed before the rows are set.
            RefreshTypeDoseSourceLists();
            SetItemsCore(items);
        }

        void RefreshTypeDoseSourceLists()
        {
            FastSampleDetailsCatalog.RefreshMethodSourceLists(_host.Catalog);
        }

        void SetItemsCore(HashSet<Sample> items)
        {
            var ordered = items.OrderBy(x => x.AcqDateTime).ToList();
            // The current column is read before SetRows and clamped into range: -1 becomes 0, and
            // 12 with 8 columns becomes 7; with no columns it is 0.
            int currentColumn = Math.Clamp(GridControl.Selection.Current.Column, 0,
                Math.Max(0, GridControl.Model.ColumnCount - 1));

            _host.SetRows(ordered);

            if (_host.Rows.Count > 0)
            {
                // A row index of -1 becomes row 0, so some row is always current once rows exist.
                int recordIndex = FindRecordIndexForNavigatorSample(ordered);
                if (recordIndex < 0)
                    recordIndex = 0;
                // The current cell is set inside the gate's SuppressPublish scope for this grid,
                // so this programmatic move is not handled as a user navigation.
                using (GridNavigationGate.SuppressPublish(GridControl))
                {
                    GridControl.Selection.SetCurrent(new CellRef(recordIndex, currentColumn));
                }
            }
        }

        /// <summary>
        /// Finds the navigator's current sample by relative path, ignoring case. With a blank path
        /// or no match it returns 0 if there are rows and -1 if there are none.
        /// </summary>
        static int FindRecordIndexForNavigatorSample(IReadOnlyList<Sample> ordered)
        {
            string path = SampleSelectionCoordinator.Current.CurrentRelativePath;
            if (string.IsNullOrWhiteSpace(path))
                return ordered.Count > 0 ? 0 : -1;

            for (int i = 0; i < ordered.Count; i++)
            {
                if (string.Equals(ordered[i].RelativeFilePath, path, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return ordered.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Captures the overlay flags for saving through the catalog's Clone.
        /// </summary>
        GridToolBarOverlaySettings CaptureToolBarOverlay() =>
            FastOverlayOptionCatalog.Clone(_overlay);

        /// <summary>
        /// Replaces _overlay with a clone of the given settings; LoadData and GetOverlaySamples
        /// read the new flags on their next run.
        /// </summary>
        void ApplyToolBarOverlay(GridToolBarOverlaySettings settings) =>
            _overlay = FastOverlayOptionCatalog.Clone(settings);
    }
}
