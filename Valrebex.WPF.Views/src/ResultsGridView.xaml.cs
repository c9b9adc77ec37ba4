/*
 * Shows a grid of analyte results for a set of batch samples and keeps that grid in step with the
 * shared sample and analyte/quant selection coordinators. A load runs in four steps. It resolves
 * which samples to show from the toolbar overlay settings and the coordinators, then adds
 * neighbouring, blank, QC and calibration samples. Next it filters their compounds and binds one
 * or more rows per compound. Finally it restores the current row and publishes the selection.
 * Coordinator, filter and data-change events trigger reloads or row moves. Several flags guard
 * these handlers against reentrancy and against a grid move echoing back as a new selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using Fast.Grid;
using Fast.Wpf;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Services.Interfaces;
using Valrebex.WPF.Views.Extensions;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Utilities.Configuration;

namespace Valrebex.WPF.Views;

public partial class ResultsGridView : BaseView
{
    /// <summary>
    /// Lists the analyte names of the rows currently bound. Choosing a name moves the grid's
    /// current row to the first row of that analyte.
    /// </summary>
    private readonly AutoCompleteComboBox _compoundSelectionBox = new AutoCompleteComboBox
    {
        Width = 100
    };

    /// <summary>
    /// Owns the row list, the column catalog and the persisted layout for this grid. Most methods
    /// read `_host.Rows` to map grid positions back to compounds and results.
    /// </summary>
    private readonly FastGridHost _host;
    /// <summary>
    /// The editor factories are kept as fields so the edit triggers below can ask each one for the
    /// editor it created last.
    /// </summary>
    private readonly SampleTicCellEditorFactory _ticEditorFactory = new();
    private readonly AnalyteChromCellEditorFactory _analyteEditorFactory = new();
    private readonly IstdChromCellEditorFactory _istdEditorFactory = new();
    private readonly QualifierChromCellEditorFactory _qualifierEditorFactory = new();
    private readonly CalibrationCurveCellEditorFactory _curveEditorFactory = new();
    /// <summary>
    /// Set on the first Loaded so later Loaded events do not reload. It is cleared again when the
    /// acquisition key filter changes while the view is unloaded.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// True while LoadViewSettings applies stored settings, so SaveGridSettings writes nothing back
    /// during that time.
    /// </summary>
    private bool _suspendPersistence;
    private HashSet<Compound> _items = new();
    /// <summary>
    /// The active toolbar overlay options. They decide which sample modes are on (current,
    /// selection, all) and which extra samples are overlaid.
    /// </summary>
    private GridToolBarOverlaySettings _overlay = new();

    /// <summary>
    /// Overlay samples flagged on the previous load. It is null until the first load that reaches
    /// the overlay step, which then clears the flag on every batch sample.
    /// </summary>
    private HashSet<Sample> _lastOverlaySamples;
    /// <summary>
    /// Starts at -1, so the first EnsureQualifierCatalog call rebuilds the catalog whenever the
    /// resolved slot count differs from -1.
    /// </summary>
    private int _qualifierSlotCount = -1;
    /// <summary>
    /// Stays true until LoadViewSettings finishes, and SaveGridSettings does nothing while it is
    /// set.
    /// </summary>
    private bool _isInitializing = true;
    /// <summary>
    /// Set while this view moves the grid's current row itself. The mouse and key handlers then
    /// skip NotifySelectionChanged, so the move is not re-published as a user selection.
    /// </summary>
    private bool _suspendGridSelectionNotification;

    public ResultsGridView(string title) : base(title)
    {
        // App services are initialized before InitializeComponent, so the XAML-created controls
        // can use them.
        FastAppServices.Initialize();
        InitializeComponent();

        _host = new FastGridHost(
            GridControl,
            "ResultsGridView",
            FastResultsCatalog.Create(),
            () => Window.GetWindow(this), title);

        GridControl.Registry.RegisterViewer(new SampleTicCellViewer());
        GridControl.Registry.RegisterViewer(new AnalyteChromCellViewer());
        GridControl.Registry.RegisterViewer(new IstdChromCellViewer());
        GridControl.Registry.RegisterViewer(new QualifierChromCellViewer());
        GridControl.Registry.RegisterViewer(new CalibrationCurveCellViewer());
        GridControl.Registry.RegisterEditor(_ticEditorFactory);
        GridControl.Registry.RegisterEditor(_analyteEditorFactory);
        GridControl.Registry.RegisterEditor(_istdEditorFactory);
        GridControl.Registry.RegisterEditor(_qualifierEditorFactory);
        GridControl.Registry.RegisterEditor(_curveEditorFactory);
        // The lambdas are read when a trigger fires, so each one gets the editor instance created
        // most recently rather than the one that existed at construction.
        FastChartCellEditTriggers.Attach(GridControl,
            () => _ticEditorFactory.LastCreated,
            () => _analyteEditorFactory.LastCreated,
            () => _istdEditorFactory.LastCreated,
            () => _qualifierEditorFactory.LastCreated,
            () => _curveEditorFactory.LastCreated);
        FastChromChartContextMenu.Attach(GridControl);

        // Navigation defaults are applied before any data is bound, so the first rebind already
        // uses the stored or built-in navigation.
        ApplyNavigationDefaults();
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.AddIcon("\uE894", "ToolBar.ZeroResponse", "Set responses to zero", Zero);
        ToolBarHost.Strip.AddIcon("\uE7A7", "ToolBar.RestoreSignal", "Restore signal: remove manual integrations on the whole signal",
            RestoreSignal);
        ToolBarHost.Strip.AddIcon("\uE718", "ToolBar.PinCurrentQuant", "Pin result selection: keep this row's quant selected for the analyte",
            PinCurrentQuant);
        ToolBarHost.Strip.AddIcon("\uE72C", "ToolBar.RestoreCurrentQuant", "Clear result pin: restore automatic quant selection",
            RestoreCurrentQuant);
        ToolBarHost.Strip.AddIcon("\uE10B", "ToolBar.ApproveAnalyte", "Approve analyte", ApproveCompound);
        ToolBarHost.Strip.AddSeparator();

        ToolBarHost.Strip.AddIcon("\uE71C", "ToolBar.ShowOnlySelectedPerKey",
            "Show only the selected sample per sample key", ToggleSelectedForSmpKeyFilter);
        ToolBarHost.Strip.AddSeparator();
        ToolBarHost.Strip.AddControl(_compoundSelectionBox);
        // Passing true for handledEventsToo lets this handler run even when the grid marks the
        // mouse-up as handled. Clicks inside the grid still publish the selection.
        GridControl.AddHandler(
            UIElement.MouseLeftButtonUpEvent,
            new MouseButtonEventHandler((_, _) =>
            {
                if (!_suspendGridSelectionNotification)
                    NotifySelectionChanged();
            }),
            true);
        GridControl.PreviewKeyUp += (_, _) =>
        {
            if (!_suspendGridSelectionNotification)
                NotifySelectionChanged();
        };
        _compoundSelectionBox.SelectionChanged += OnCompoundSelectionBoxSelectionChanged;
        FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
        FastSurfaceSelection.LayoutReloadRequested += OnLayoutReloadRequested;
        // Unloaded drops the static event subscriptions, so an unloaded view no longer reacts to
        // overlay or layout changes.
        Unloaded += (_, _) =>
        {
            FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            FastSurfaceSelection.LayoutReloadRequested -= OnLayoutReloadRequested;
        };

        // Handlers are removed and then added again, so a view that is reloaded after Unloaded
        // gets exactly one subscription. The data itself loads only on the first Loaded, and again
        // after an acquisition key filter change that came while the view was unloaded.
        Loaded += (_, _) =>
        {
            FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            FastSurfaceSelection.LayoutReloadRequested -= OnLayoutReloadRequested;
            FastSurfaceSelection.LayoutReloadRequested += OnLayoutReloadRequested;
            if (_initialLoadDone)
                return;
            _initialLoadDone = true;
            LoadData();
        };
    }

    /// <summary>
    /// Only acts while loaded. It reloads the stored overlay for this view's user name and applies
    /// a copy of it before reloading the data. If no overlay is stored, or it reads as null, the
    /// current overlay stays as it is.
    /// </summary>
    private void OnOverlaySettingsChanged()
    {
        if (!IsLoaded)
            return;
        if (!FastToolbarOverlayStore.TryLoad(_host.ViewUserName, nameof(ResultsGridView), out var overlay) ||
            overlay == null)
            return;
        ApplyToolBarOverlay(overlay);
        LoadData();
    }

    /// <summary>
    /// The class name must match exactly, but the view user name is compared ignoring case. Only
    /// the qualifier slot count is re-evaluated, which rebuilds the column catalog when that count
    /// changed.
    /// </summary>
    private void OnLayoutReloadRequested(string viewUserName, string viewClassName)
    {
        if (!string.Equals(viewClassName, nameof(ResultsGridView), StringComparison.Ordinal))
            return;
        if (!string.Equals(_host.ViewUserName, viewUserName, StringComparison.OrdinalIgnoreCase))
            return;
        EnsureQualifierCatalog();
    }

    /// <summary>
    /// A stored layout is normalized first and its navigation settings are applied. If no layout is
    /// stored, the built-in navigation for this view and user is applied instead.
    /// </summary>
    private void ApplyNavigationDefaults()
    {
        var layoutUser = _host.ViewUserName;
        if (FastLayoutStore.TryLoad(layoutUser, nameof(ResultsGridView), out var doc))
        {
            doc.Normalize();
            doc.Navigation.ApplyTo(GridControl);
            return;
        }

        FastGridNavigation.FromBuiltIn(nameof(ResultsGridView), layoutUser).ApplyTo(GridControl);
    }

    /// <summary>
    /// Each row's analyte name comes from its result's quant analyte, falling back to the
    /// compound's analyte. Names are compared ignoring case, and only the first matching row
    /// becomes current.
    /// </summary>
    private void OnCompoundSelectionBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_compoundSelectionBox.SelectedItem is not string name)
            return;

        for (var rowIndex = 0; rowIndex < _host.Rows.Count; rowIndex++)
        {
            var itemCompound = ResultGridRecordCompounds.TryGetCompound(_host.Rows[rowIndex]);
            var itemName = ResultGridRecordCompounds.TryGetResult(_host.Rows[rowIndex])
                               ?.Quant?.Analyte?.Name
                           ?? itemCompound?.Analyte?.Name;
            if (!string.Equals(itemName, name, StringComparison.OrdinalIgnoreCase))
                continue;

            // Keeps the current column within range. With zero columns, Math.Max(0, -1) is 0 and
            // Clamp(x, 0, 0) yields column 0.
            var column = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
            FastGridRowMap.SetCurrentModelRow(GridControl, rowIndex, column);
            NotifySelectionChanged();
            break;
        }
    }

    /// <summary>
    /// Publishes the grid's current state to the coordinators. An open chart editor takes
    /// precedence over the grid row for both the compound and the result. The sample and the quant
    /// are synced first. Then the analyte/quant coordinator receives every selected row's compound
    /// along with the current compound and result. Finally the grid is refreshed.
    /// </summary>
    private void NotifySelectionChanged()
    {
        if (_suspendGridSelectionNotification)
            return;

        var currentCompound = TryGetChartEditorCompound() ?? GetCurrentItem();
        if (currentCompound != null)
            TryPublishSampleForCompound(currentCompound);
        var currentResult = TryGetChartEditorResult() ?? GetSelectedResult();
        if (currentResult != null)
            ResultGridQuantSelectionSync.TrySyncSelectedQuant(currentResult, true);
        // The coordinator update and the navigation-history record run only if the gate allows
        // publishing for this grid. That lets SuppressPublish scopes elsewhere block them.
        GridNavigationGate.TryPublishResult(GridControl, () =>
        {
            var itemsForCoordinator = GetSelectedItems();
            AnalyteQuantSelectionCoordinator.Current.SetSelection(
                GridControl,
                itemsForCoordinator,
                currentCompound,
                currentResult);
            BatchUiNavigationService.RecordCurrentNavigationStateIfChanged();
        });

        GridControl.Refresh();
    }

    /// <summary>
    /// Publishes the sample that owns the current compound. A deleted sample, or one without a
    /// relative path, publishes nothing.
    /// </summary>
    private void TryPublishSampleForCompound(Compound compound)
    {
        GridNavigationGate.TryPublishSample(GridControl, () =>
        {
            var sampleOfCurrentChromatogram = compound.Sample;
            if (sampleOfCurrentChromatogram.IsDeleted ||
                string.IsNullOrWhiteSpace(sampleOfCurrentChromatogram.RelativeFilePath))
                return;

            // The selected rows' samples come first. If no row yields a sample, the samples
            // already selected in the coordinator are looked up by path, ignoring case and
            // skipping deleted samples.
            var selectedSamples = GetSelectedSamplesFromGrid();
            if (selectedSamples.Count == 0)
                foreach (var path in SampleSelectionCoordinator.Current.SelectedRelativePaths)
                {
                    var s = ApplicationContext.Batch.Samples.FirstOrDefault(sample =>
                        !sample.IsDeleted && string.Equals(sample.RelativeFilePath, path,
                            StringComparison.OrdinalIgnoreCase));
                    if (s != null)
                        selectedSamples.Add(s);
                }

            // Adds the current compound's sample when no selected sample has the same path
            // (ignoring case), so the published current sample is always part of the published
            // set.
            if (!selectedSamples.Any(s => string.Equals(s.RelativeFilePath, sampleOfCurrentChromatogram.RelativeFilePath,
                    StringComparison.OrdinalIgnoreCase)))
                selectedSamples.Add(sampleOfCurrentChromatogram);

            SampleSelectionCoordinator.Current.SetSelection(GridControl, selectedSamples, sampleOfCurrentChromatogram);
        });
    }

    /// <summary>
    /// Maps each selected model row to its compound's sample. Rows outside `_host.Rows` and rows
    /// without a compound are skipped, and the HashSet removes duplicates when several rows share a
    /// sample.
    /// </summary>
    private HashSet<Sample> GetSelectedSamplesFromGrid()
    {
        var samples = new HashSet<Sample>();
        foreach (var row in EnumerateSelectedRowIndices())
        {
            if (row < 0 || row >= _host.Rows.Count)
                continue;
            var sample = ResultGridRecordCompounds.TryGetCompound(_host.Rows[row])?.Sample;
            if (sample != null)
                samples.Add(sample);
        }

        return samples;
    }

    /// <summary>
    /// Adds or removes the same five handlers. Each add needs a matching remove, or the
    /// coordinators and batch data would keep calling an unused view.
    /// </summary>
    public override void SubscribeEvents(bool add)
    {
        if (add)
        {
            SampleSelectionCoordinator.Current.SelectionChanged += Navigator_Changed;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnResultNavigationChanged;
            CompoundGroupFilterCoordinator.FilterChanged += OnCompoundGroupFilterChanged;
            AcqKeyFilterCoordinator.FilterChanged += OnAcqKeyFilterChanged;
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
        }
        else
        {
            SampleSelectionCoordinator.Current.SelectionChanged -= Navigator_Changed;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnResultNavigationChanged;
            CompoundGroupFilterCoordinator.FilterChanged -= OnCompoundGroupFilterChanged;
            AcqKeyFilterCoordinator.FilterChanged -= OnAcqKeyFilterChanged;
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }
    }

    /// <summary>
    /// Ignored while unloaded or during a load, because LoadData would skip the reentrant call
    /// anyway.
    /// </summary>
    private void OnCompoundGroupFilterChanged(object sender, EventArgs e)
    {
        if (!IsLoaded || _isLoadingData)
            return;
        LoadData();
    }

    private void OnAcqKeyFilterChanged(object sender, EventArgs e)
    {
        // Clearing the flag lets the next Loaded run a full load that picks up the new filter.
        if (!IsLoaded)
            _initialLoadDone = false;
        if (!IsLoaded || _isLoadingData)
            return;
        LoadData();
    }

    /// <summary>
    /// Runs a full load without preserving the cell selection.
    /// </summary>
    internal void RefreshFromCompoundGroupFilter() => LoadData();

    /// <summary>
    /// The using scope from TimeChartCommitUi spans the whole handler, including any reload.
    /// Changes are ignored while unloaded, during a load, or while a persisted position is being
    /// restored.
    /// </summary>
    private void DataChanged(object sender)
    {
        using var _ = CoordinatorSelfOrigin.TimeChartCommitUi("Results", sender);
        if (!IsLoaded || _isLoadingData || _suppressNavigatorChangedDuringRestoration)
            return;

        // A chart-domain commit made while an editor is open refreshes values in place and does
        // not rebind, so the editor stays open. Otherwise the grid reloads, keeping the cell
        // selection. Selection publishing is suppressed during that reload so it does not start a
        // new navigation round.
        if (CoordinatorSelfOrigin.IsChartDomainCommit(sender))
        {
            if (GridControl.IsEditing)
            {
                _host.RefreshValues();
                GridControl.InvalidateVisual();
                return;
            }

            _suppressSelectionPublishOnLoad = true;
            try
            {
                LoadData(preserveCellSelection: true);
            }
            finally
            {
                _suppressSelectionPublishOnLoad = false;
            }
            return;
        }

        // For any other change during editing, values are refreshed without committing the editor,
        // so the user's pending edit is not applied by a background data change.
        if (GridControl.IsEditing)
        {
            _host.RefreshValues(commitEditor: false);
            GridControl.InvalidateVisual();
            return;
        }

        LoadData(preserveCellSelection: true);
    }

    /// <summary>
    /// The guards run in order: reentrancy and restoration, then loaded state, then self-originated
    /// changes while editing, then the navigation gate. Only a change that passes all of them
    /// cancels an open edit and reloads.
    /// </summary>
    private void Navigator_Changed(object sender, EventArgs e)
    {
        if (_isLoadingData || _suppressNavigatorChangedDuringRestoration)
            return;
        if (!IsLoaded)
            return;
        if (GridControl.IsEditing && CoordinatorSelfOrigin.IsChartDomainCommit(sender))
            return;
        if (GridControl.IsEditing && CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
            return;
        if (!GridNavigationGate.CanFollowSample(sender, this, GridControl))
            return;
        if (GridControl.IsEditing && !CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
            this.CancelGridEditMode();
        LoadData();
    }

    /// <summary>
    /// Moves the grid to the coordinator's analyte/quant without reloading rows. When the gate
    /// refuses to follow, an edit not started by this view is cancelled and the grid is only
    /// redrawn.
    /// </summary>
    private void OnResultNavigationChanged(object sender, EventArgs e)
    {
        if (_isLoadingData || _suppressNavigatorChangedDuringRestoration)
            return;
        if (!IsLoaded || _host.Rows.Count == 0)
            return;
        if (GridControl.IsEditing && CoordinatorSelfOrigin.IsChartDomainCommit(sender))
            return;
        if (GridControl.IsEditing && CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
        {
            GridControl.InvalidateVisual();
            return;
        }
        if (!GridNavigationGate.CanFollowResult(sender, this, GridControl))
        {
            if (GridControl.IsEditing && !CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
                this.CancelGridEditMode();
            GridControl.InvalidateVisual();
            return;
        }

        if (GridControl.IsEditing && !CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
            this.CancelGridEditMode();
        // The flag keeps the row move from firing NotifySelectionChanged through the grid
        // handlers. The finally clears it even if the move throws.
        _suspendGridSelectionNotification = true;
        try
        {
            ApplyCoordinatorSelectionToGrid();
        }
        finally
        {
            _suspendGridSelectionNotification = false;
        }
        GridControl.InvalidateVisual();
    }

    /// <summary>
    /// Reads the qualifier slot count from the live layout and rebuilds the column catalog only
    /// when that count changed since the last call.
    /// </summary>
    private void EnsureQualifierCatalog()
    {
        var desired = RepeatingFieldExpansion.ResolveDisplayQualifierSlotCount(
            FastLayoutLive.GetOrLoad(_host.ViewUserName, nameof(ResultsGridView)));
        if (desired == _qualifierSlotCount)
            return;
        _qualifierSlotCount = desired;
        _host.ReplaceCatalog(FastResultsCatalog.Create(desired));
    }

    /// <summary>
    /// Set for the duration of a LoadData call. Event handlers check it to avoid starting a nested
    /// load.
    /// </summary>
    private bool _isLoadingData;
    /// <summary>
    /// Set while a chart-commit reload runs. SetItems then rebinds and restores the row but
    /// publishes no selection.
    /// </summary>
    private bool _suppressSelectionPublishOnLoad;
    /// <summary>
    /// Read by SetItems to decide whether to capture the cell selection before rebinding. LoadData
    /// sets it only for the length of one call.
    /// </summary>
    private bool _preserveCellSelection;
    /// <summary>
    /// Runs at most one load at a time: a call made during a load returns at once. The previous
    /// preserve flag is restored in finally, so a failing load leaves both flags as they were.
    /// </summary>
    private void LoadData(bool preserveCellSelection = false)
    {
        if (_isLoadingData)
            return;
        _isLoadingData = true;
        var previousPreserve = _preserveCellSelection;
        _preserveCellSelection = preserveCellSelection;
        try
        {
            LoadDataInternal();
        }
        finally
        {
            _preserveCellSelection = previousPreserve;
            _isLoadingData = false;
        }
    }

    /// <summary>
    /// The catalog is brought in line with the layout and both filter coordinators are initialized
    /// before any sample or compound is read.
    /// </summary>
    private void LoadDataInternal()
    {
        EnsureQualifierCatalog();
        CompoundGroupFilterCoordinator.EnsureInitialized();
        AcqKeyFilterCoordinator.EnsureInitialized();

        // With none of the three sample modes on, the grid is cleared and nothing else runs.
        if (!_overlay.CurrentSample && !_overlay.Selection && !_overlay.AllSamples)
        {
            using (SelectionUpdateBatch.Begin())
            {
                SetItems(new HashSet<Compound>());
            }
            return;
        }

        var resolvedSamples = ResolveSelectedSamples(out var persistedSample);

        if (resolvedSamples.Count == 0)
        {
            using (SelectionUpdateBatch.Begin())
            {
                SetItems(new HashSet<Compound>());
            }
            return;
        }

        var overlaySamples = GetOverlaySamples(resolvedSamples);

        // Overlay flags are changed only when the overlay set differs from the last one. The first
        // time, every batch sample is cleared. After that, only samples that dropped out are
        // cleared. Current overlay samples are then set, and a copy of the set is kept.
        if (_lastOverlaySamples == null || !_lastOverlaySamples.SetEquals(overlaySamples))
        {
            if (_lastOverlaySamples == null)
                foreach (var sample in ApplicationContext.Batch.Samples)
                    sample.Overlay = false;
            else
                foreach (var sample in _lastOverlaySamples)
                    if (!overlaySamples.Contains(sample))
                        sample.Overlay = false;

            foreach (var sample in overlaySamples)
                sample.Overlay = true;

            _lastOverlaySamples = new HashSet<Sample>(overlaySamples);
        }

        // The rows come from the union of the resolved and overlay samples.
        var allSamples = new HashSet<Sample>(resolvedSamples);
        foreach (var sample in overlaySamples)
            allSamples.Add(sample);

        // Compounds are made available for each sample before CompoundList is read below. Without
        // the load-data service this step is skipped.
        var ds = ServiceProvider.TryCurrent?.LoadSampleDataService;
        if (ds != null)
            foreach (var sample in allSamples)
                ds.EnsureCompoundsForSample(sample);

        CompoundAverageRetentionTimeCalculator.UpdateFromCoordinatorSelection();

        HashSet<string> analyteNameFilter = null;
        // When overlay samples are added to a selection, rows are limited to analytes present in
        // the resolved samples (ignoring case). For example, if the selection holds only X and Y,
        // an overlaid calibration sample shows X and Y but not Z. An empty set means no limit.
        if (!_overlay.AllSamples && overlaySamples.Count > 0)
        {
            analyteNameFilter = resolvedSamples
                .SelectMany(s => s.CompoundList)
                .Where(c => !c.IsDeleted && !string.IsNullOrEmpty(c.Analyte?.Name))
                .Select(c => c.Analyte.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (analyteNameFilter.Count == 0)
                analyteNameFilter = null;
        }

        var items = allSamples
            .SelectMany(sample => sample.CompoundList)
            .Where(c =>
            {
                if (c.IsDeleted)
                    return false;
                if (analyteNameFilter != null)
                {
                    var name = c.Analyte?.Name;
                    return name != null && analyteNameFilter.Contains(name);
                }

                return true;
            })
            .ToHashSet();

        // Analyte-group mode expands the set with related compounds found among all shown samples,
        // before the group, acquisition key and sample key filters are applied.
        if (_overlay.AnalyteGroup)
            items = AnalyteGroupInclude.Expand(items, allSamples.SelectMany(s => s.CompoundList));

        var includedItems = items
            .Where(CompoundGroupFilterCoordinator.PassesFilter)
            .Where(AcqKeyFilterCoordinator.PassesFilter)
            .Where(SelectedForSmpKeyFilterCoordinator.PassesFilter)
            .ToHashSet();

        // The batch scope and the suppressed navigation record cover the persisted-sample
        // selection, the rebind and the row restore. The exit call runs in finally even when
        // binding throws.
        using (SelectionUpdateBatch.Begin())
        {
            BatchUiNavigationService.EnterSuppressNavigationRecord();
            try
            {
                // The persisted sample is pushed to the coordinator only when the coordinator has
                // no selection of its own.
                if (persistedSample != null && SampleSelectionCoordinator.Current.SelectedRelativePaths.Count == 0)
                    SampleSelectionCoordinator.Current.SetSelection(
                        this,
                        new HashSet<Sample> { persistedSample },
                        persistedSample);

                SetItems(includedItems);
                TryRestorePersistedNavigationOnLoad();
            }
            finally
            {
                BatchUiNavigationService.ExitSuppressNavigationRecord();
            }
        }

        // Refreshes the other result navigation UI after the grid holds its new rows.
        ResultNavigationUi.RefreshAll();
    }

    /// <summary>
    /// A pending navigation position is consumed first. Otherwise, if a restore is pending, the
    /// flag is cleared before the history is read, so the restore runs once. Returns true when a
    /// position was applied.
    /// </summary>
    private bool TryRestorePersistedNavigationOnLoad()
    {
        if (BatchUiNavigationService.TryConsumePendingNavigationPosition(out var pending) && pending != null)
        {
            BatchUiNavigationService.EnterSuppressLayoutRestore();
            try
            {
                ApplyPersistedSampleCompound(pending);
            }
            finally
            {
                BatchUiNavigationService.ExitSuppressLayoutRestore();
            }

            return true;
        }

        if (!BatchUiNavigationService.IsRestorePending)
            return false;

        BatchUiNavigationService.ClearRestorePending();
        var batch = ApplicationContext.Batch?.BatchInfo;
        var history = batch?.Values.NavigationHistory;
        if (history == null || history.Count == 0)
            return false;

        // An out-of-range index falls back to the last entry and is written back. With 3 entries
        // and a stored index of 5, index 2 is used and saved.
        var index = batch.Values.NavigationHistoryIndex;
        if (index < 0 || index >= history.Count)
            index = history.Count - 1;
        batch.Values.NavigationHistoryIndex = index;

        BatchUiNavigationService.EnterSuppressLayoutRestore();
        try
        {
            ApplyPersistedSampleCompound(history[index]);
        }
        finally
        {
            BatchUiNavigationService.ExitSuppressLayoutRestore();
        }

        return true;
    }

    /// <summary>
    /// When the layout service restores a layout for this position, it is asked to restore the
    /// position itself, and the method returns. Otherwise the sample is matched by trimmed path,
    /// ignoring case, and selected. The compound row is then chosen, with navigation recording and
    /// navigator-change handling suppressed.
    /// </summary>
    internal void ApplyPersistedSampleCompound(SampleCompoundPosition p)
    {
        if (BatchUiNavigationService.TryRestoreLayoutForNavigation(p, this))
        {
            BatchUiNavigationService.RequestRestoreFromPersistedPosition(p);
            return;
        }

        BatchUiNavigationService.EnterSuppressNavigationRecord();
        _suppressNavigatorChangedDuringRestoration = true;
        try
        {
            var sample = ApplicationContext.Batch.Samples.FirstOrDefault(s =>
                string.Equals((s.RelativeFilePath ?? string.Empty).Trim(), (p.SampleRelativeFilePath ?? string.Empty).Trim(),
                    StringComparison.OrdinalIgnoreCase));
            if (sample == null)
                return;

            // The coordinator selection is set only when its current path differs, so restoring
            // the same sample raises no change.
            if (!string.Equals(SampleSelectionCoordinator.Current.CurrentRelativePath, sample.RelativeFilePath,
                    StringComparison.OrdinalIgnoreCase))
                SampleSelectionCoordinator.Current.SetSelection(this, new HashSet<Sample> { sample }, sample);

            if (!string.IsNullOrWhiteSpace(p.AnalyteName))
                ApplyCompoundSelectionForSample(sample, p.AnalyteName);
        }
        finally
        {
            _suppressNavigatorChangedDuringRestoration = false;
            BatchUiNavigationService.ExitSuppressNavigationRecord();
        }
    }

    /// <summary>
    /// Returns the first loaded ResultsGridView among all views, or null when none is loaded.
    /// </summary>
    public static ResultsGridView TryFindLoadedResultsGrid()
    {
        return AllViews.OfType<ResultsGridView>().FirstOrDefault(v => v.IsLoaded);
    }

    /// <summary>
    /// Set while a persisted position is applied. The data-change and navigation handlers then
    /// ignore the coordinator changes that this method causes itself.
    /// </summary>
    private bool _suppressNavigatorChangedDuringRestoration;

    /// <summary>
    /// If no row matches, the grid falls back to row 0 without publishing, so that fallback does
    /// not overwrite the coordinators. Only a row actually found is published.
    /// </summary>
    private void ApplyCompoundSelectionForSample(Sample sample, string analyteName)
    {
        if (_host.Rows.Count == 0)
            return;

        var column = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
        var row = FindResultRowIndex(sample.RelativeFilePath, analyteName);
        var restoredRow = row >= 0;
        if (!restoredRow)
            row = 0;

        _suspendGridSelectionNotification = true;
        try
        {
            using (GridNavigationGate.SuppressPublish(GridControl))
                FastGridRowMap.SetCurrentModelRow(GridControl, row, column);
        }
        finally
        {
            _suspendGridSelectionNotification = false;
        }

        if (restoredRow)
            NotifySelectionChanged();
    }

    /// <summary>
    /// An empty prefix uses the class name as the view user name. A missing or unreadable overlay
    /// file falls back to the built-in compound grid overlay. The finally clears both persistence
    /// flags, which enables SaveGridSettings.
    /// </summary>
    public override void LoadViewSettings(string settingsPrefix)
    {
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(ResultsGridView) : settingsPrefix);
        _suspendPersistence = true;
        try
        {
            _host.LoadLayout();
            if (!TryLoadToolBarOverlay(out var overlay) || overlay == null)
                overlay = BuiltInLayoutApplication.ToolBarOverlay(BuiltInLayouts.CompoundGridLayout);
            ApplyToolBarOverlay(overlay);
            ToolBarHost.Initialize(_host.ViewUserName, nameof(ResultsGridView));
        }
        finally
        {
            _suspendPersistence = false;
            _isInitializing = false;
        }
    }

    /// <summary>
    /// Renames the stored settings to the new title, falling back to the class name, and
    /// re-initializes the toolbar under that name.
    /// </summary>
    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(ResultsGridView) : newTitle);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(ResultsGridView));
    }

    public override void SaveViewSettings()
    {
        SaveGridSettings();
    }

    /// <summary>
    /// Rows are ordered by sample acquisition time, then analyte name. The combo box gets the
    /// distinct non-blank names in that order. The analyte to keep current comes from the
    /// coordinator, or else from the persisted navigation position.
    /// </summary>
    private void SetItems(HashSet<Compound> compounds)
    {
        _items = compounds;
        var ordered = compounds.OrderBy(x => x.Sample.AcqDateTime).ThenBy(x => x.Analyte?.Name).ToList();
        _compoundSelectionBox.ItemsSource = ordered
            .Select(c => c.Analyte?.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct()
            .ToList();
        var selectedName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.Item2;
        if (string.IsNullOrWhiteSpace(selectedName))
            selectedName = GetPersistedNavigationPosition()?.AnalyteName;
        var selectedColumn = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
        var rowRecords = ExpandToResultRows(ordered);
        // When preserving, the cell selection is captured before SetRows replaces the rows, so it
        // can be restored after the rebind.
        var preservedFocus = _preserveCellSelection
            ? FastGridRowMap.CaptureCellSelection(GridControl)
            : (FastGridRowMap.CellSelectionSnapshot?)null;
        var restoredRow = -1;
        _suspendGridSelectionNotification = true;
        try
        {
            _host.SetRows(rowRecords);
            if (_host.Rows.Count > 0)
            {
                restoredRow = FindResultRowIndexForSelection(selectedName);
                // With no matching row, row 0 becomes current. The check below can then skip
                // publishing, according to IsAutomaticFirstRowFallback.
                var rowForCurrent = restoredRow < 0 ? 0 : restoredRow;
                using (GridNavigationGate.SuppressPublish(GridControl))
                    FastGridRowMap.RestoreAfterRebind(GridControl, preservedFocus, rowForCurrent, selectedColumn);
            }
        }
        finally
        {
            _suspendGridSelectionNotification = false;
        }

        if (ResultGridNavigationSupport.IsAutomaticFirstRowFallback(selectedName, restoredRow))
            return;
        if (_suppressSelectionPublishOnLoad)
            return;
        // When the grid has a selection, it is published. Otherwise, if the coordinator already
        // holds analyte names, the coordinator re-raises its own selection through the gate
        // instead of taking one from the grid.
        if (_host.Rows.Count > 0 && GridControl.Selection.Ranges.Count > 0)
        {
            NotifySelectionChanged();
            return;
        }

        if (AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames.Count > 0)
        {
            GridNavigationGate.TryPublishResult(GridControl, () =>
                AnalyteQuantSelectionCoordinator.Current.NotifySelectionChanged(GridControl));
            return;
        }

        NotifySelectionChanged();
    }

    /// <summary>
    /// Without the all-assays option, each compound gives one row record. With it, each non-deleted
    /// quant of the analyte gives one row, and a compound without quants is added as itself. The
    /// capacity of twice the compound count is only an initial size.
    /// </summary>
    private List<object> ExpandToResultRows(IReadOnlyList<Compound> ordered)
    {
        var allAssays = _overlay.AllAssays;
        var assignmentService = ServiceProvider.TryCurrent?.MethodItemAssignmentService;
        var rows = new List<object>(ordered.Count * 2);
        foreach (var compound in ordered)
        {
            assignmentService?.EnsureResultsForDisplay(compound);
            var preferred = compound.SelectedCandidate ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
            if (!allAssays)
            {
                rows.Add(ResultGridDisplayResult.ResolveRowRecord(compound));
                continue;
            }

            var quants = compound.Analyte?.QuantList
                             ?.Where(q => !q.IsDeleted)
                             .ToList()
                         ?? new List<Quant>();
            if (quants.Count == 0)
            {
                rows.Add(compound);
                continue;
            }

            // Display only; never persist or re-point Analyte.Quant here (transient expansion).

            preferred ??= compound.SelectedCandidate
                          ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);

            // Quants follow their order in the analyte's QuantList, with ties broken by QntKey
            // ignoring case and treating null as empty.
            foreach (var quant in quants
                         .OrderBy(q => QuantSortKey(compound, q))
                         .ThenBy(q => q.QntKey ?? "", StringComparer.OrdinalIgnoreCase))
                rows.Add(ResultGridDisplayResult.ResolveRowRecord(compound, quant));
        }

        return rows;
    }

    /// <summary>
    /// Returns the quant's index in its analyte's QuantList, or int.MaxValue when the quant, the
    /// list or the index is missing, so unknown quants sort last.
    /// </summary>
    private static int QuantSortKey(Compound compound, Quant quant)
    {
        var list = compound.Analyte?.QuantList;
        if (quant == null || list == null || list.Count == 0)
            return int.MaxValue;
        var index = list.IndexOf(quant);
        return index >= 0 ? index : int.MaxValue;
    }

    /// <summary>
    /// Moves the current row to the coordinator's selection inside a SuppressPublish scope, keeping
    /// the current column. When no row matches, the current row stays where it is.
    /// </summary>
    private void ApplyCoordinatorSelectionToGrid()
    {
        if (_host.Rows.Count == 0)
            return;

        var row = FindResultRowIndexForSelection();
        if (row < 0)
            return;

        var column = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
        using (GridNavigationGate.SuppressPublish(GridControl))
            FastGridRowMap.SetCurrentModelRow(GridControl, row, column);
    }

    /// <summary>
    /// Returns -1 when there are no rows, no sample path or no analyte in that sample. It returns 0
    /// when no analyte name resolves at all. The sample path is taken from the coordinator, then
    /// the persisted position, then the coordinator's current compound.
    /// </summary>
    private int FindResultRowIndexForSelection(string preservedAnalyteName = null)
    {
        if (_host.Rows.Count == 0)
            return -1;

        var analyteName = ResultGridNavigationSupport.ResolveAnalyteNameForSelectionRestore(preservedAnalyteName);
        if (string.IsNullOrWhiteSpace(analyteName))
            return 0;

        var samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath ??
                         GetPersistedNavigationPosition()?.SampleRelativeFilePath ??
                         AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.Item1;
        if (string.IsNullOrWhiteSpace(samplePath))
            return -1;

        var analyteNameInSample = ResultGridNavigationSupport.ResolveAnalyteNameInSample(samplePath, analyteName);
        if (string.IsNullOrWhiteSpace(analyteNameInSample))
            return -1;

        return FindResultRowIndex(samplePath, analyteNameInSample);
    }

    /// <summary>
    /// First finds the first non-deleted batch compound for the sample path and analyte (ignoring
    /// case) and asks for its preferred result. Pass 0 accepts only a row holding that exact result
    /// object. Pass 1 accepts the first row for the sample and analyte. Returns -1 when neither
    /// pass matches.
    /// </summary>
    private int FindResultRowIndex(string samplePath, string analyteName)
    {
        Result preferredResult = null;
        foreach (var c in ApplicationContext.Batch.Compounds)
        {
            if (c.IsDeleted || !string.Equals(c.Sample.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                continue;
            if (!string.Equals(c.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase))
                continue;
            preferredResult = ResultGridNavigationSupport.ResolveCoordinatorPreferredResult(c);
            break;
        }

        for (var pass = 0; pass < 2; pass++)
        {
            for (var rowIndex = 0; rowIndex < _host.Rows.Count; rowIndex++)
            {
                var record = _host.Rows[rowIndex];
                var compound = ResultGridRecordCompounds.TryGetCompound(record);
                if (compound == null || string.IsNullOrWhiteSpace(compound.Sample.RelativeFilePath) ||
                    !string.Equals(compound.Sample.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!string.Equals(compound.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase))
                    continue;

                var rowResult = ResultGridRecordCompounds.TryGetResult(record);
                if (pass == 0 && preferredResult != null &&
                    !ReferenceEquals(rowResult, preferredResult) && !(preferredResult == null && rowResult == null))
                    continue;
                if (pass == 0 || pass == 1)
                    return rowIndex;
            }
        }

        return -1;
    }

    /// <summary>
    /// Collects the distinct compounds behind the selected model rows, skipping out-of-range rows
    /// and rows without a compound.
    /// </summary>
    private HashSet<Compound> GetSelectedItems()
    {
        var compounds = new HashSet<Compound>();
        foreach (var row in EnumerateSelectedRowIndices())
        {
            if (row < 0 || row >= _host.Rows.Count)
                continue;
            var compound = ResultGridRecordCompounds.TryGetCompound(_host.Rows[row]);
            if (compound != null)
                compounds.Add(compound);
        }

        return compounds;
    }

    /// <summary>
    /// Deleted and null analytes are excluded, and the HashSet removes duplicates when several rows
    /// share an analyte.
    /// </summary>
    internal HashSet<Analyte> GetSelectedAnalytes()
    {
        return GetSelectedItems()
            .Select(c => c.Analyte)
            .Where(a => a is not null && !a.IsDeleted)
            .ToHashSet();
    }

    private Compound GetCurrentItem()
    {
        return ResultGridRecordCompounds.TryGetCompound(GetCurrentRowRecord());
    }

    private Result GetSelectedResult()
    {
        return ResultGridRecordCompounds.TryGetResult(GetCurrentRowRecord());
    }

    private Compound TryGetChartEditorCompound() => ChartEditSelection.TryGetEditorCompound(GridControl);

    private Result TryGetChartEditorResult() => ChartEditSelection.TryGetEditorResult(GridControl);

    private object GetCurrentRowRecord() => FastGridRowMap.GetCurrentRecord(GridControl);

    private IEnumerable<int> EnumerateSelectedRowIndices() => FastGridRowMap.EnumerateSelectedModelRows(GridControl);

    /// <summary>
    /// Saves nothing during initialization or while settings are being applied. Otherwise it saves
    /// the grid layout, the toolbar layout and the overlay file, in that order.
    /// </summary>
    private void SaveGridSettings()
    {
        if (_suspendPersistence || _isInitializing)
            return;

        _host.SaveLayout();
        ToolBarHost.SaveLayout();
        SaveToolBarOverlay(CaptureToolBarOverlay());
    }

    /// <summary>
    /// Each toolbar action cancels an open edit first and reloads with the cell selection kept, but
    /// only when the action reports that it changed something.
    /// </summary>
    private void Zero()
    {
        this.CancelGridEditMode();
        if (!GridChartSelectionActions.Zero(GridControl))
            return;
        LoadData(preserveCellSelection: true);
    }

    private void RestoreSignal()
    {
        this.CancelGridEditMode();
        if (!GridChartSelectionActions.RestoreSignals(GridControl))
            return;
        LoadData(preserveCellSelection: true);
    }

    private void PinCurrentQuant()
    {
        this.CancelGridEditMode();
        if (!GridChartSelectionActions.PinResults(GridControl))
            return;
        LoadData(preserveCellSelection: true);
    }

    private void RestoreCurrentQuant()
    {
        this.CancelGridEditMode();
        if (!GridChartSelectionActions.ClearResultPins(GridControl))
            return;
        LoadData(preserveCellSelection: true);
    }

    private void ApproveCompound()
    {
        this.CancelGridEditMode();
        if (!GridChartSelectionActions.ApproveCompounds(GridControl))
            return;
        LoadData(preserveCellSelection: true);
    }

    /// <summary>
    /// Flips the shared filter flag and reloads without preserving the cell selection, because the
    /// row set may change a lot.
    /// </summary>
    private void ToggleSelectedForSmpKeyFilter()
    {
        this.CancelGridEditMode();
        SelectedForSmpKeyFilterCoordinator.Enabled = !SelectedForSmpKeyFilterCoordinator.Enabled;
        LoadData();
    }

    /// <summary>
    /// All-samples mode takes every non-deleted batch sample with a path that passes the
    /// acquisition key filter. Otherwise the coordinator's selection is used. Current-sample mode
    /// keeps the single sample with the earliest AcqDateTime.
    /// </summary>
    private HashSet<Sample> ResolveSelectedSamples(out Sample persistedSample)
    {
        persistedSample = null;
        if (_overlay.AllSamples)
        {
            AcqKeyFilterCoordinator.EnsureInitialized();
            return ApplicationContext.Batch.Samples
                .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                .Where(AcqKeyFilterCoordinator.PassesFilter)
                .ToHashSet();
        }

        var selectedSamples = BatchSampleSelection.ResolveFromCoordinator(_overlay.Selection);

        if (_overlay.CurrentSample && selectedSamples.Count > 0)
        {
            var newestSample = selectedSamples.OrderBy(s => s.AcqDateTime).First();
            selectedSamples = new HashSet<Sample> { newestSample };
        }

        // With nothing selected, the persisted navigation sample is tried. If it is still empty,
        // current-sample mode returns the empty set, and other modes fall back to all eligible
        // batch samples.
        if (selectedSamples.Count == 0)
        {
            var persistedSamplePath = GetPersistedCurrentSamplePath();
            if (!string.IsNullOrWhiteSpace(persistedSamplePath))
            {
                persistedSample = ApplicationContext.Batch.Samples.FirstOrDefault(s =>
                    !string.IsNullOrWhiteSpace(s.RelativeFilePath) &&
                    s.RelativeFilePath.Equals(persistedSamplePath, StringComparison.OrdinalIgnoreCase));
                if (persistedSample != null)
                    selectedSamples.Add(persistedSample);
            }

            if (selectedSamples.Count == 0 && _overlay.CurrentSample)
                return selectedSamples;

            if (selectedSamples.Count == 0)
                selectedSamples = ApplicationContext.Batch.Samples
                    .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                    .Where(AcqKeyFilterCoordinator.PassesFilter)
                    .ToHashSet();
        }

        // The acquisition key filter is applied to the result in every path except the early empty
        // return.
        return selectedSamples.Where(AcqKeyFilterCoordinator.PassesFilter).ToHashSet();
    }

    /// <summary>
    /// Splits the comma-separated dose names, trimming them and dropping empty entries. For
    /// example, " a, B,,c " gives {a, B, c}, matched ignoring case. Blank input gives an empty set,
    /// which means no dose filter.
    /// </summary>
    private HashSet<string> GetDoseNameFilter()
    {
        var raw = _overlay.DoseNames?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(raw))
            return new HashSet<string>();
        return raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Overlay samples are picked around the earliest selected sample in acquisition order. With
    /// batch order [A, B, C] and primary B at index 1, the Prev and Next options add A and C.
    /// Nothing is added in all-samples mode or for an empty selection.
    /// </summary>
    private HashSet<Sample> GetOverlaySamples(HashSet<Sample> selectedSamples)
    {
        var overlay = new HashSet<Sample>();

        if (selectedSamples.Count == 0 || _overlay.AllSamples)
            return overlay;

        var orderedSamples = ApplicationContext.Batch.Samples.OrderBy(s => s.AcqDateTime).ToList();
        var primarySample = selectedSamples.OrderBy(s => s.AcqDateTime).First();
        var index = orderedSamples.IndexOf(primarySample);

        if (_overlay.PrevSample && index > 0)
            overlay.Add(orderedSamples[index - 1]);

        if (_overlay.NextSample && index >= 0 && index < orderedSamples.Count - 1)
            overlay.Add(orderedSamples[index + 1]);

        if (_overlay.SampleName)
            SampleSmpKeyInclude.AddSameKeySamples(overlay, primarySample, orderedSamples, selectedSamples);

        if (_overlay.PrevBlank)
        {
            var blank = FindPreviousSampleOfType(orderedSamples, index, SampleType.Blank);
            if (blank != null)
                overlay.Add(blank);
        }

        if (_overlay.NextBlank)
        {
            var blank = FindNextSampleOfType(orderedSamples, index, SampleType.Blank);
            if (blank != null)
                overlay.Add(blank);
        }

        if (_overlay.PrevQc)
        {
            var qc = FindPreviousSampleOfType(orderedSamples, index, SampleType.QC);
            if (qc != null)
                overlay.Add(qc);
        }

        if (_overlay.NextQc)
        {
            var qc = FindNextSampleOfType(orderedSamples, index, SampleType.QC);
            if (qc != null)
                overlay.Add(qc);
        }

        // The dose filter narrows calibration picks both in all-cals mode and for the low and high
        // curve-fitting calibration lookups.
        var doseFilter = GetDoseNameFilter();

        // All-cals mode adds every standard not already selected, and excludes the low/high
        // calibration options in the else branch.
        if (_overlay.AllCals)
        {
            var cals = orderedSamples.Where(s =>
                s.GetSampleAnalysisCategory() == SampleType.Standard && !selectedSamples.Contains(s));
            if (doseFilter.Count > 0)
                cals = cals.Where(s => doseFilter.Contains(Dose.GetEffectiveSampleDoseName(s)));
            foreach (var cal in cals)
                overlay.Add(cal);
        }
        else
        {
            var evaluatedCompound = ResultCalibrationRows.TryGetNavigatorCompound();
            if (evaluatedCompound != null)
            {
                if (_overlay.LowCal)
                {
                    var lowCal = ResultCalibrationRows.FindCurveFittingCalibrationSample(
                        evaluatedCompound, orderedSamples, primarySample, true, doseFilter);
                    if (lowCal != null)
                        overlay.Add(lowCal);
                }

                if (_overlay.HighCal)
                {
                    var highCal = ResultCalibrationRows.FindCurveFittingCalibrationSample(
                        evaluatedCompound, orderedSamples, primarySample, false, doseFilter);
                    if (highCal != null)
                        overlay.Add(highCal);
                }
            }
        }

        // Adds samples that the navigator compound's calibration responses reference by path,
        // skipping selected ones. If that lookup fails, the set is empty and nothing is added.
        if (_overlay.CurvePoints)
        {
            var evaluatedCompound = ResultCalibrationRows.TryGetNavigatorCompound();
            if (evaluatedCompound != null)
            {
                if (!ResultCalibrationRows.TryGetResponsesCalibrationRelativePaths(evaluatedCompound,
                        out var curveSamplePaths))
                    curveSamplePaths = new HashSet<string>();
                foreach (var sample in orderedSamples)
                    if (!selectedSamples.Contains(sample))
                        if (curveSamplePaths.Contains(sample.RelativeFilePath ?? ""))
                            overlay.Add(sample);
            }
        }

        // Overlay samples pass the same acquisition key filter as the selection.
        return overlay.Where(AcqKeyFilterCoordinator.PassesFilter).ToHashSet();
    }

    /// <summary>
    /// Scans backward from just before currentIndex and returns the nearest sample of the category,
    /// or null. For currentIndex 0 or -1, the loop does not run.
    /// </summary>
    private static Sample FindPreviousSampleOfType(List<Sample> orderedSamples, int currentIndex, SampleType type)
    {
        for (var i = currentIndex - 1; i >= 0; i--)
            if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                return orderedSamples[i];
        return null;
    }

    /// <summary>
    /// Scans forward from just after currentIndex and returns the nearest sample of the category,
    /// or null. A currentIndex of -1 starts the scan at the first sample.
    /// </summary>
    private static Sample FindNextSampleOfType(List<Sample> orderedSamples, int currentIndex, SampleType type)
    {
        for (var i = currentIndex + 1; i < orderedSamples.Count; i++)
            if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                return orderedSamples[i];
        return null;
    }

    /// <summary>
    /// Returns a copy, so the saved settings are separate from the live `_overlay`.
    /// </summary>
    private GridToolBarOverlaySettings CaptureToolBarOverlay()
    {
        return FastOverlayOptionCatalog.Clone(_overlay);
    }

    /// <summary>
    /// Stores a copy, so later changes to the caller's object do not change the active overlay.
    /// </summary>
    private void ApplyToolBarOverlay(GridToolBarOverlaySettings settings)
    {
        _overlay = FastOverlayOptionCatalog.Clone(settings);
    }

    /// <summary>
    /// The overlay file path is the layout file path with "-FastLayout-" replaced by
    /// "-FastToolbarOverlay-", so both files sit side by side under the same view user name.
    /// </summary>
    private string GetOverlayFilePath()
    {
        return FastLayoutStore.GetFilePath(_host.ViewUserName, nameof(ResultsGridView))
            .Replace("-FastLayout-", "-FastToolbarOverlay-", StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns false when the file is missing, cannot be read or parsed, or holds JSON null. The
    /// caller then uses the built-in overlay.
    /// </summary>
    private bool TryLoadToolBarOverlay(out GridToolBarOverlaySettings settings)
    {
        settings = null;
        var file = GetOverlayFilePath();
        if (!System.IO.File.Exists(file))
            return false;

        try
        {
            var json = System.IO.File.ReadAllText(file);
            settings = JsonSerializer.Deserialize<GridToolBarOverlaySettings>(json, _overlayJsonOptions);
            return settings != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Creates the folder as needed. Any exception while writing is caught and dropped, so a failed
    /// save raises nothing to the caller.
    /// </summary>
    private void SaveToolBarOverlay(GridToolBarOverlaySettings settings)
    {
        try
        {
            var file = GetOverlayFilePath();
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, JsonSerializer.Serialize(settings, _overlayJsonOptions));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Camel-case names with indentation, shared by the overlay reader and writer so both use the
    /// same property names.
    /// </summary>
    private static readonly JsonSerializerOptions _overlayJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    };

    private string GetPersistedCurrentSamplePath()
    {
        return GetPersistedNavigationPosition()?.SampleRelativeFilePath;
    }

    /// <summary>
    /// Returns the history entry at the stored index, or the last entry when that index is out of
    /// range. It returns null when there is no batch or no history.
    /// </summary>
    private static SampleCompoundPosition GetPersistedNavigationPosition()
    {
        var batch = ApplicationContext.Batch?.BatchInfo;
        if (batch == null) return null;
        var history = batch.Values.NavigationHistory;
        if (history == null || history.Count == 0)
            return null;
        var index = batch.Values.NavigationHistoryIndex;
        if (index < 0 || index >= history.Count)
            index = history.Count - 1;
        return history[index];
    }

    /// <summary>Appends a bookmark from the resolved coordinator sample and compound.</summary>
    public static bool TryAddBookmarkFromCurrentSelection(out string failureMessage)
    {
        return BatchUiNavigationService.TryAppendBookmarkFromCurrentCoordinators(out failureMessage);
    }
}
