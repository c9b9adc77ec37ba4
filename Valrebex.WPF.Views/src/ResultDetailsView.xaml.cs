/*
 * Builds and maintains a grid of compound results for the samples chosen by the overlay toolbar
 * settings, and keeps it in step with the sample and analyte/quant navigation coordinators.
 * LoadDataCore resolves the included samples and then their compounds filtered by analyte name. It
 * marks the samples' Overlay flags, orders compounds by acquisition time and analyte name, expands
 * them into row records and rebinds the grid while restoring the selection. Navigation,
 * data-change and filter events reload or refresh the grid, while mouse-up and key-up in the grid
 * publish the current compound's sample and quant back to the coordinators. A depth counter with a
 * captured cell selection brackets refreshes, so nested reloads restore the selection once at the
 * outermost end and incoming navigation is ignored meanwhile.
 */
using Fast.Grid;
using Fast;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Services.Interfaces;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Utilities.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valrebex.WPF.Views.Extensions;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views
{
    public partial class ResultDetailsView : BaseView
    {
        /// <summary>
        /// Wraps GridControl with the column catalog and layout persistence; its Rows list is the
        /// record source that every row-index lookup in this view reads.
        /// </summary>
        private readonly Valrebex.WPF.Views.Suite.FastGridHost _host;

        /// <summary>
        /// Lets only the first Loaded event load data; later Loaded events only re-attach the
        /// static event handlers.
        /// </summary>
        private bool _initialLoadDone;
        /// <summary>
        /// While true, DataChanged and both navigation handlers return without doing anything.
        /// </summary>
        private bool _isLoadingData;
        /// <summary>
        /// Set during LoadViewSettings so SaveGridSettings writes nothing while the layout is being
        /// loaded.
        /// </summary>
        private bool _suspendPersistence;
        /// <summary>
        /// Set while RestoreSelectionAndItems rebinds rows; the mouse-up and key-up handlers skip
        /// OnGridQuantRowActivated while it is true.
        /// </summary>
        private bool _suspendGridSelectionNotification;
        /// <summary>
        /// When true, RestoreSelectionAndItems captures the grid's cell selection before rebinding
        /// and passes it to RestoreAfterRebind.
        /// </summary>
        private bool _preserveCellSelection;
        /// <summary>
        /// Nesting depth of Begin/EndDataRefreshSelectionHold; above zero, incoming sample and
        /// result navigation events are ignored.
        /// </summary>
        private int _dataRefreshDepth;
        /// <summary>
        /// Cell selection captured when the hold depth goes from 0 to 1, restored and cleared when
        /// it returns to 0.
        /// </summary>
        private ResultGridCellSelection.Snapshot? _refreshSelection;
        /// <summary>
        /// Each editor factory is kept in a field so the registered instance is also the one whose
        /// LastCreated editor the edit triggers read.
        /// </summary>
        private readonly Valrebex.WPF.Views.Suite.SampleTicCellEditorFactory _ticEditorFactory = new Valrebex.WPF.Views.Suite.SampleTicCellEditorFactory();
        private readonly Valrebex.WPF.Views.Suite.AnalyteChromCellEditorFactory _analyteEditorFactory = new Valrebex.WPF.Views.Suite.AnalyteChromCellEditorFactory();
        private readonly Valrebex.WPF.Views.Suite.IstdChromCellEditorFactory _istdEditorFactory = new Valrebex.WPF.Views.Suite.IstdChromCellEditorFactory();
        private readonly Valrebex.WPF.Views.Suite.QualifierChromCellEditorFactory _qualifierEditorFactory = new Valrebex.WPF.Views.Suite.QualifierChromCellEditorFactory();
        private readonly Valrebex.WPF.Views.Suite.CalibrationCurveCellEditorFactory _curveEditorFactory = new Valrebex.WPF.Views.Suite.CalibrationCurveCellEditorFactory();
        /// <summary>
        /// Compounds behind the current rows, replaced on each rebind.
        /// </summary>
        private HashSet<Compound> _items = new HashSet<Compound>();
        /// <summary>
        /// True until LoadViewSettings finishes; blocks row activation handling and
        /// SaveGridSettings until then.
        /// </summary>
        private bool _isInitializing = true;
        /// <summary>
        /// Key under which layout, overlay and toolbar settings are stored; falls back to the class
        /// name when no title is given.
        /// </summary>
        private string _viewUserName = "ResultDetailsView";
        /// <summary>
        /// Current overlay toolbar settings; almost every sample and compound resolution step reads
        /// these flags.
        /// </summary>
        private GridToolBarOverlaySettings _overlay = new GridToolBarOverlaySettings();
        /// <summary>
        /// Starts at -1 so the first EnsureQualifierCatalog call replaces the catalog, unless the
        /// resolved slot count is also -1.
        /// </summary>
        private int _qualifierSlotCount = -1;

        /// <summary>
        /// Delegates with an empty title, which gives the default settings key "ResultDetailsView".
        /// </summary>
        public ResultDetailsView()
            : this(string.Empty)
        {
        }

        public ResultDetailsView(string title)
            : base(title)
        {
            _viewUserName = string.IsNullOrWhiteSpace(title) ? "ResultDetailsView" : title;
            FastAppServices.Initialize();
            InitializeComponent();
            // The catalog created here has no slot count; EnsureQualifierCatalog replaces it once
            // a qualifier slot count has been resolved from the layout.
            _host = new Valrebex.WPF.Views.Suite.FastGridHost(
                GridControl,
                "ResultDetailsView",
                Valrebex.WPF.Views.Suite.Catalogs.FastResultDetailsCatalog.Create(),
                () => Window.GetWindow(this),
                title);
            // Viewers for the five chart cell kinds are registered here; the matching editors come
            // from the factory fields.
            GridControl.Registry.RegisterViewer(new Valrebex.WPF.Views.Suite.SampleTicCellViewer());
            GridControl.Registry.RegisterViewer(new Valrebex.WPF.Views.Suite.AnalyteChromCellViewer());
            GridControl.Registry.RegisterViewer(new Valrebex.WPF.Views.Suite.IstdChromCellViewer());
            GridControl.Registry.RegisterViewer(new Valrebex.WPF.Views.Suite.QualifierChromCellViewer());
            GridControl.Registry.RegisterViewer(new Valrebex.WPF.Views.Suite.CalibrationCurveCellViewer());
            GridControl.Registry.RegisterEditor(_ticEditorFactory);
            GridControl.Registry.RegisterEditor(_analyteEditorFactory);
            GridControl.Registry.RegisterEditor(_istdEditorFactory);
            GridControl.Registry.RegisterEditor(_qualifierEditorFactory);
            GridControl.Registry.RegisterEditor(_curveEditorFactory);
            GridControl.Model.Config.RowHeightMode = Fast.RowHeightMode.MaxRowsInViewport;
            GridControl.Model.Config.MaxVisibleRows = 5;
            // The lambdas read LastCreated each time a trigger fires, so the editor most recently
            // created by each factory is used rather than one captured now.
            Valrebex.WPF.Views.Suite.FastChartCellEditTriggers.Attach(
                GridControl,
                () => _ticEditorFactory.LastCreated,
                () => _analyteEditorFactory.LastCreated,
                () => _istdEditorFactory.LastCreated,
                () => _qualifierEditorFactory.LastCreated,
                () => _curveEditorFactory.LastCreated);
            Valrebex.WPF.Views.Suite.FastChromChartContextMenu.Attach(GridControl);
            Valrebex.WPF.Views.Suite.FastAppServices.Attach(ToolBarHost.Strip);
            // Each toolbar button routes through RunSelectionAction with a
            // GridChartSelectionActions delegate.
            ToolBarHost.Strip.AddIcon("\uE894", "ToolBar.ZeroResponse", "Set responses to zero",
                () => Zero());
            ToolBarHost.Strip.AddIcon("\uE7A7", "ToolBar.RestoreSignal", "Restore signal: remove manual integrations on the whole signal",
                () => RestoreSignal());
            ToolBarHost.Strip.AddIcon("\uE718", "ToolBar.PinCurrentQuant", "Pin current quant: keep this row's quant selected for the analyte",
                () => PinCurrentQuant());
            ToolBarHost.Strip.AddIcon("\uE10B", "ToolBar.ApproveAnalyte", "Approve analyte",
                () => ApproveCompound());
            // Uses _viewUserName as set from the title; LoadViewSettings may change the key later
            // without calling this again.
            ApplyNavigationDefaults();
            // Passing true for handledEventsToo makes the handler run even when the grid has
            // already marked the mouse-up as handled.
            GridControl.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((_, _) =>
            {
                if (!_suspendGridSelectionNotification)
                {
                    OnGridQuantRowActivated();
                }
            }), true);
            // Any key release, including arrow keys that move the current cell, counts as a row
            // activation.
            GridControl.PreviewKeyUp += (_, _) =>
            {
                if (!_suspendGridSelectionNotification)
                {
                    OnGridQuantRowActivated();
                }
            };
            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            FastSurfaceSelection.LayoutReloadRequested += OnLayoutReloadRequested;
            // The static events would keep this view alive and reacting after it leaves the tree,
            // so they are detached on Unloaded.
            Unloaded += (_, _) =>
            {
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
                FastSurfaceSelection.LayoutReloadRequested -= OnLayoutReloadRequested;
            };
            Loaded += (_, _) =>
            {
                // Removing before adding keeps exactly one subscription whether Loaded follows the
                // constructor's subscription or a previous Unloaded.
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
                FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
                FastSurfaceSelection.LayoutReloadRequested -= OnLayoutReloadRequested;
                FastSurfaceSelection.LayoutReloadRequested += OnLayoutReloadRequested;
                if (_initialLoadDone)
                {
                    return;
                }
                _initialLoadDone = true;
                LoadData(false);
            };
        }

        /// <summary>
        /// Reacts to a global overlay change only while loaded; if no overlay is stored for this
        /// view's key, the current settings and rows stay as they are.
        /// </summary>
        private void OnOverlaySettingsChanged()
        {
            if (!IsLoaded)
            {
                return;
            }

            if (FastToolbarOverlayStore.TryLoad(_viewUserName, "ResultDetailsView", out var overlay) && overlay != null)
            {
                ApplyToolBarOverlay(overlay);
                LoadData(false);
            }
        }

        /// <summary>
        /// Only requests for this class and this view's key (case-insensitive) are handled; only
        /// the catalog is rebuilt, and only if the qualifier slot count changed.
        /// </summary>
        private void OnLayoutReloadRequested(string viewUserName, string viewClassName)
        {
            if (!string.Equals(viewClassName, "ResultDetailsView", StringComparison.Ordinal))
            {
                return;
            }

            if (!string.Equals(_viewUserName, viewUserName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            EnsureQualifierCatalog();
        }

        /// <summary>
        /// A stored layout is normalized before its navigation settings are applied; without one,
        /// the built-in navigation for this view and key is used.
        /// </summary>
        private void ApplyNavigationDefaults()
        {
            if (FastLayoutStore.TryLoad(_viewUserName, "ResultDetailsView", out var layout))
            {
                layout!.Normalize();
                layout.Navigation.ApplyTo(GridControl);
                return;
            }

            Valrebex.WPF.Views.Suite.FastGridNavigation.FromBuiltIn("ResultDetailsView", _viewUserName)
                .ApplyTo(GridControl);
        }

        /// <summary>
        /// Used by LoadViewSettings to obtain overlay defaults when no overlay is stored for the
        /// key.
        /// </summary>
        private ViewLayoutConfig? ResolveBuiltInLayout() =>
            BuiltInLayoutApplication.Resolve("ResultDetailsView", _viewUserName);

        /// <summary>
        /// Add and remove calls must be paired: adding twice makes each handler run twice per
        /// event.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleNavigationChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnResultNavigationChanged;
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
                CompoundGroupFilterCoordinator.FilterChanged += OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged += OnAcqKeyFilterChanged;
            }
            else
            {
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleNavigationChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnResultNavigationChanged;
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
                CompoundGroupFilterCoordinator.FilterChanged -= OnCompoundGroupFilterChanged;
                AcqKeyFilterCoordinator.FilterChanged -= OnAcqKeyFilterChanged;
            }
        }

        /// <summary>
        /// A filter change cancels any open cell edit and refreshes the grid; the row set itself is
        /// not rebuilt here.
        /// </summary>
        private void OnCompoundGroupFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        private void OnAcqKeyFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            this.CancelGridEditMode();
            GridControl.Refresh();
        }

        /// <summary>
        /// The early return happens before the hold starts, so no matching End call is needed
        /// there; every path inside the try restores the selection in finally.
        /// </summary>
        private void DataChanged(object? sender)
        {
            using (Valrebex.WPF.Views.Utilities.CoordinatorSelfOrigin.TimeChartCommitUi("Result details", sender))
            {
                if (!IsLoaded || _isLoadingData)
                {
                    return;
                }

                BeginDataRefreshSelectionHold();
                try
                {
                    // A commit from a chart domain while a cell editor is open only refreshes
                    // values and repaints; without an open editor it reloads all rows.
                    if (Valrebex.WPF.Views.Utilities.CoordinatorSelfOrigin.IsChartDomainCommit(sender))
                    {
                        if (GridControl.IsEditing)
                        {
                            _host.RefreshValues();
                            GridControl.InvalidateVisual();
                            return;
                        }

                        LoadData(true);
                        return;
                    }

                    // Other changes during editing refresh values with commitEditor false, leaving
                    // the editor's pending state alone instead of reloading rows under it.
                    if (GridControl.IsEditing)
                    {
                        _host.RefreshValues(commitEditor: false);
                        GridControl.InvalidateVisual();
                        return;
                    }

                    LoadData(true);
                }
                finally
                {
                    EndDataRefreshSelectionHold();
                }
            }
        }

        /// <summary>
        /// Ignores events during loading or while this view holds a refresh, so selections it
        /// publishes itself are not echoed back as reloads.
        /// </summary>
        private void OnSampleNavigationChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || _isLoadingData || _dataRefreshDepth > 0)
            {
                return;
            }

            if (CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
            {
                return;
            }

            // A chart-domain commit must not cancel the cell editor that produced it, so it is
            // dropped while editing.
            if (GridControl.IsEditing && CoordinatorSelfOrigin.IsChartDomainCommit(sender))
            {
                return;
            }

            // The edit is cancelled before the gate is asked, so a refused follow still leaves the
            // grid out of edit mode.
            this.CancelGridEditMode();
            if (!GridNavigationGate.CanFollowSample(sender, this, GridControl))
            {
                return;
            }

            LoadData(CoordinatorSelfOrigin.IsChartDomainCommit(sender));
        }

        /// <summary>
        /// Same guard sequence as OnSampleNavigationChanged, except that a refused follow still
        /// refreshes the grid so its display matches the new selection.
        /// </summary>
        private void OnResultNavigationChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || _isLoadingData || _dataRefreshDepth > 0)
            {
                return;
            }

            if (CoordinatorSelfOrigin.ShouldSkip(sender, this, GridControl))
            {
                return;
            }

            if (GridControl.IsEditing && CoordinatorSelfOrigin.IsChartDomainCommit(sender))
            {
                return;
            }

            this.CancelGridEditMode();
            if (!GridNavigationGate.CanFollowResult(sender, this, GridControl))
            {
                GridControl.Refresh();
                return;
            }

            LoadData(CoordinatorSelfOrigin.IsChartDomainCommit(sender));
        }

        /// <summary>
        /// Publishes the compound under the cursor, preferring the compound of an open chart editor
        /// over the current row's record. The hold keeps the published selections from coming back
        /// in as reloads.
        /// </summary>
        private void OnGridQuantRowActivated()
        {
            if (_isInitializing)
            {
                return;
            }

            var current = TryGetChartEditorCompound() ?? GetCurrentItem();
            if (current is null)
            {
                return;
            }

            BeginDataRefreshSelectionHold();
            try
            {
                // The sample is published before the result, so the sample coordinator already
                // points at this compound's sample when the result selection goes out.
                TryPublishSampleForCompound(current);
                var currentResult = TryGetChartEditorResult() ?? GetSelectedResult();
                if (currentResult is not null)
                {
                    ResultGridQuantSelectionSync.TrySyncSelectedQuant(currentResult, moveCursor: true);
                }

                GridNavigationGate.TryPublishResult(GridControl, () =>
                {
                    // With no selected rows the current compound alone becomes the selection, so
                    // the coordinator never receives an empty set together with a current
                    // compound.
                    var selectedCompounds = GetSelectedCompounds();
                    if (selectedCompounds.Count == 0)
                    {
                        selectedCompounds.Add(current);
                    }

                    AnalyteQuantSelectionCoordinator.Current.SetSelection(
                        GridControl, selectedCompounds, current, currentResult);
                });

                GridControl.Refresh();
            }
            finally
            {
                EndDataRefreshSelectionHold();
            }
        }

        /// <summary>
        /// Deleted samples and samples without a relative file path are not published; the
        /// navigation code in this view matches samples by that path.
        /// </summary>
        private void TryPublishSampleForCompound(Compound compound)
        {
            GridNavigationGate.TryPublishSample(GridControl, () =>
            {
                var sample = compound.Sample;
                if (sample.IsDeleted || string.IsNullOrWhiteSpace(sample.RelativeFilePath))
                {
                    return;
                }

                SampleSelectionCoordinator.Current.SetSelection(
                    GridControl, new HashSet<Sample> { sample }, sample);
            });
        }

        /// <summary>
        /// Indices outside the current rows and records without a compound are skipped; rows
        /// sharing a compound, such as several quants of one analyte, add it once.
        /// </summary>
        private HashSet<Compound> GetSelectedCompounds()
        {
            var compounds = new HashSet<Compound>();
            foreach (var row in EnumerateSelectedRowIndices())
            {
                if (row < 0 || row >= _host.Rows.Count) continue;
                var compound = ResultGridRecordCompounds.TryGetCompound(_host.Rows[row]);
                if (compound is not null)
                {
                    compounds.Add(compound);
                }
            }

            return compounds;
        }

        /// <summary>
        /// Only the outermost Begin captures the selection, so nested holds keep the state from
        /// before the first change.
        /// </summary>
        private void BeginDataRefreshSelectionHold()
        {
            if (_dataRefreshDepth == 0)
            {
                _refreshSelection = ResultGridCellSelection.Capture(GridControl);
            }

            _dataRefreshDepth++;
        }

        /// <summary>
        /// Extra End calls at depth zero do nothing. Example: RunSelectionAction at depth 1 calls
        /// LoadData and a nested hold goes to 2; the nested End returns at 1, and the outer End
        /// restores the snapshot.
        /// </summary>
        private void EndDataRefreshSelectionHold()
        {
            if (_dataRefreshDepth <= 0)
            {
                return;
            }

            _dataRefreshDepth--;
            if (_dataRefreshDepth > 0)
            {
                return;
            }

            if (_refreshSelection is { } holdSelection)
            {
                ResultGridCellSelection.TryRestore(GridControl, _host.Rows, holdSelection);
            }

            _refreshSelection = null;
        }

        /// <summary>
        /// The catalog is checked first so columns match the qualifier slot count before rows are
        /// bound. With no included samples, every Overlay flag is cleared and an empty grid is
        /// bound.
        /// </summary>
        private void LoadDataCore()
        {
            EnsureQualifierCatalog();
            var includedSamples = ResolveIncludedSamples();
            if (includedSamples.Count == 0)
            {
                UpdateSampleOverlayFlags(new HashSet<Sample>(), new HashSet<Compound>());
                RestoreSelectionAndItems(new List<Compound>(), new List<object>());
                return;
            }

            var compounds = ResolveCompoundsForSamples(includedSamples);
            UpdateSampleOverlayFlags(includedSamples, compounds);

            // Rows follow acquisition time, then analyte name; a compound without an analyte has a
            // null name and sorts first within its time.
            var ordered = compounds
                .OrderBy(c => c.Sample.AcqDateTime)
                .ThenBy(c => c.Analyte?.Name)
                .ToList();

            RestoreSelectionAndItems(ordered, ExpandToResultRows(ordered));
        }

        /// <summary>
        /// Re-reading the layout on every load lets a changed qualifier slot count rebuild the
        /// catalog; an unchanged count costs only the layout lookup.
        /// </summary>
        private void EnsureQualifierCatalog()
        {
            var layout = Valrebex.WPF.Views.Suite.FastLayoutLive.GetOrLoad(_viewUserName, "ResultDetailsView");
            var slotCount = Valrebex.WPF.Views.Suite.RepeatingFieldExpansion.ResolveDisplayQualifierSlotCount(layout);
            if (slotCount == _qualifierSlotCount)
            {
                return;
            }

            _qualifierSlotCount = slotCount;
            _host.ReplaceCatalog(
                Valrebex.WPF.Views.Suite.Catalogs.FastResultDetailsCatalog.Create(slotCount));
        }

        /// <summary>
        /// AllSamples overrides every other sample flag. Otherwise the result is the union of the
        /// current, selected, neighbouring or calibration and curve-point samples, with duplicates
        /// collapsed by the set.
        /// </summary>
        private HashSet<Sample> ResolveIncludedSamples()
        {
            var includedSamples = new HashSet<Sample>();
            if (_overlay.AllSamples)
            {
                foreach (var sample in ApplicationContext.Batch.Samples.Where(s => !s.IsDeleted))
                {
                    includedSamples.Add(sample);
                }

                return includedSamples;
            }

            if (_overlay.CurrentSample)
            {
                var current = ResolveNavigatorSample();
                if (current is not null)
                {
                    includedSamples.Add(current);
                }
            }

            if (_overlay.Selected)
            {
                foreach (var sample in BatchSampleSelection.ResolveFromCoordinator(true))
                {
                    includedSamples.Add(sample);
                }
            }

            // CollectOverlaySamples checks its own overlay flags, so it is called unconditionally.
            foreach (var sample in CollectOverlaySamples())
            {
                includedSamples.Add(sample);
            }

            if (_overlay.CurvePoints)
            {
                foreach (var sample in ResolveCurvePointSamples())
                {
                    includedSamples.Add(sample);
                }
            }

            return includedSamples;
        }

        /// <summary>
        /// Filters compounds of every included sample by analyte name, then optionally adds the
        /// internal standards those compounds use.
        /// </summary>
        private HashSet<Compound> ResolveCompoundsForSamples(HashSet<Sample> samples)
        {
            var compounds = new HashSet<Compound>();
            var compoundNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var resultAnalyteFilter = ResolveResultAnalyteNameFilter();

            foreach (var sample in samples)
            {
                UnionCompounds(compounds, GetCompoundsFromSample(sample, resultAnalyteFilter), compoundNames);
            }

            // Internal standards are added after filtering, so they appear even when their analyte
            // names are outside the name filter.
            if (_overlay.Istd)
            {
                UnionCompounds(compounds, ResolveIstdCompounds(compounds), compoundNames);
            }

            return compounds;
        }

        /// <summary>
        /// Returns null for no filter. Precedence: AllCompounds, then the coordinator's selected
        /// names (falling back to the navigator name), then the navigator name alone. An empty set
        /// also leaves every compound in, because GetCompoundsFromSample only filters on a
        /// non-empty set.
        /// </summary>
        private HashSet<string>? ResolveResultAnalyteNameFilter()
        {
            if (_overlay.AllCompounds)
            {
                return null;
            }

            if (_overlay.Selection)
            {
                var selected = AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames
                    .Select(x => x.CompoundName)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                return selected.Count > 0
                    ? WithSameAnalyteGroup(selected)
                    : WithSameAnalyteGroup(ResolveNavigatorCompoundNameFilter());
            }

            if (_overlay.CurrentCompound)
            {
                return WithSameAnalyteGroup(ResolveNavigatorCompoundNameFilter());
            }

            var navigator = ResolveNavigatorCompoundNameFilter();
            // With no navigator name this returns null, so the grid shows all compounds of the
            // included samples.
            return navigator.Count > 0 ? WithSameAnalyteGroup(navigator) : WithSameAnalyteGroup(null);
        }

        /// <summary>
        /// Null passes through unchanged, so an unfiltered request stays unfiltered even with
        /// AnalyteGroup on.
        /// </summary>
        private HashSet<string>? WithSameAnalyteGroup(HashSet<string>? names)
        {
            if (!_overlay.AnalyteGroup || names is null)
            {
                return names;
            }

            var batch = ApplicationContext.Batch;
            if (batch is null)
            {
                return names;
            }

            return AnalyteGroupInclude.ExpandNames(names, batch.Compounds);
        }

        /// <summary>
        /// Without AllAssays each compound gives one row record. With it, each non-deleted quant of
        /// the analyte gives its own row, and a compound with no live quants is added as the
        /// Compound object itself. Example: quants Q1, Q2 and a deleted Q3 give two rows.
        /// </summary>
        private List<object> ExpandToResultRows(IReadOnlyList<Compound> ordered)
        {
            var allAssays = _overlay.AllAssays;
            // The assignment service can be absent, in which case results are not prepared and row
            // records are resolved from the compound as it is.
            var service = ServiceProvider.TryCurrent?.MethodItemAssignmentService;
            var rows = new List<object>(ordered.Count * 2);
            foreach (var compound in ordered)
            {
                service?.EnsureResultsForDisplay(compound);
                var candidate = compound.SelectedCandidate
                    ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
                if (!allAssays)
                {
                    rows.Add(ResultGridDisplayResult.ResolveRowRecord(compound));
                    continue;
                }

                var quants = (compound.Analyte?.QuantList.Where(q => !q.IsDeleted) ?? [])
                    .ToList();
                if (quants.Count == 0)
                {
                    rows.Add(compound);
                    continue;
                }

                if (candidate is null)
                {
                    service?.EnsureResultsForDisplay(compound);
                    candidate = compound.SelectedCandidate
                        ?? compound.CandidateList.FirstOrDefault(c => !c.IsDeleted);
                }

                foreach (var quant in quants)
                {
                    rows.Add(ResultGridDisplayResult.ResolveRowRecord(compound, quant));
                }
            }

            return rows;
        }

        /// <summary>
        /// Deleted compounds are skipped; analyte names of the added compounds are also collected
        /// into compoundNames.
        /// </summary>
        private static void UnionCompounds(HashSet<Compound> target, IEnumerable<Compound> source, HashSet<string> compoundNames)
        {
            foreach (var compound in source)
            {
                if (compound.IsDeleted)
                {
                    continue;
                }

                target.Add(compound);
                var name = compound.Analyte?.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    compoundNames.Add(name);
                }
            }
        }

        /// <summary>
        /// Yields zero or one name. The sample path prefers the sample coordinator's current path
        /// over the path stored with the current analyte; if the analyte is not found in that
        /// sample, the sample's first analyte name is used.
        /// </summary>
        private static HashSet<string> ResolveNavigatorCompoundNameFilter()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var cur = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            var analyteName = cur?.CompoundName;
            var samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath ?? cur?.SampleRelativeFilePath;
            var resolved = ResultGridNavigationSupport.ResolveAnalyteNameInSample(samplePath, analyteName);
            if (string.IsNullOrWhiteSpace(resolved))
            {
                resolved = ResultGridNavigationSupport.FirstAnalyteNameInSample(samplePath);
            }

            if (!string.IsNullOrWhiteSpace(resolved))
            {
                names.Add(resolved);
            }

            return names;
        }

        /// <summary>
        /// A null or empty name set keeps every non-deleted compound; with a non-empty set,
        /// compounds without an analyte name are dropped. Names match case-insensitively when the
        /// set uses that comparer, as the sets built here do.
        /// </summary>
        private static HashSet<Compound> GetCompoundsFromSample(Sample sample, HashSet<string>? compoundNames)
        {
            var compounds = new HashSet<Compound>();
            foreach (var compound in sample.CompoundList)
            {
                if (compound.IsDeleted)
                {
                    continue;
                }

                if (compoundNames is { Count: > 0 })
                {
                    var name = compound.Analyte?.Name;
                    if (string.IsNullOrEmpty(name) || !compoundNames.Contains(name))
                    {
                        continue;
                    }
                }

                compounds.Add(compound);
            }

            return compounds;
        }

        /// <summary>
        /// Follows selected candidate, selected result, internal-standard result and its compound;
        /// a null at any link or a deleted compound adds nothing.
        /// </summary>
        private static HashSet<Compound> ResolveIstdCompounds(HashSet<Compound> scopeCompounds)
        {
            var istd = new HashSet<Compound>();
            foreach (var compound in scopeCompounds)
            {
                var candidate = compound.SelectedCandidate;
                var istdCompound = candidate?.SelectedResult?.IstdResult?.Compound;
                if (istdCompound is null || istdCompound.IsDeleted)
                {
                    continue;
                }

                istd.Add(istdCompound);
            }

            return istd;
        }

        /// <summary>
        /// Returns an empty set when there is no navigator record source or no calibration paths. A
        /// sample with a null path is tested as an empty string.
        /// </summary>
        private HashSet<Sample> ResolveCurvePointSamples()
        {
            var data = ResultCalibrationRows.TryGetNavigatorRecordSource();
            if (data is null)
            {
                return [];
            }

            if (!ResultCalibrationRows.TryGetResponsesCalibrationRelativePaths(data, out var paths)
                || paths.Count == 0)
            {
                return [];
            }

            var samples = new HashSet<Sample>();
            foreach (var sample in ApplicationContext.Batch.Samples)
            {
                if (sample.IsDeleted)
                {
                    continue;
                }

                if (paths.Contains(sample.RelativeFilePath ?? string.Empty))
                {
                    samples.Add(sample);
                }
            }

            return samples;
        }

        /// <summary>
        /// The union also takes the sample of every compound shown, such as an internal standard
        /// from another sample. Example: previous {A,B}, now {B,C}: A is cleared, B and C are set.
        /// </summary>
        private void UpdateSampleOverlayFlags(HashSet<Sample> overlaySamples, HashSet<Compound> compounds)
        {
            var union = new HashSet<Sample>(overlaySamples);
            foreach (var compound in compounds)
            {
                union.Add(compound.Sample);
            }

            // An unchanged set returns before touching any flag.
            if (_lastOverlaySamples is not null && _lastOverlaySamples.SetEquals(union))
            {
                return;
            }

            // On the first call no earlier set is known, so every batch sample is cleared before
            // the new set is marked.
            if (_lastOverlaySamples is null)
            {
                foreach (var sample in ApplicationContext.Batch.Samples)
                {
                    sample.Overlay = false;
                }
            }
            else
            {
                foreach (var sample in _lastOverlaySamples)
                {
                    if (!union.Contains(sample))
                    {
                        sample.Overlay = false;
                    }
                }
            }

            foreach (var sample in union)
            {
                sample.Overlay = true;
            }

            _lastOverlaySamples = union;
        }

        /// <summary>
        /// Null until the first UpdateSampleOverlayFlags call; afterwards the set whose Overlay
        /// flags were last set true.
        /// </summary>
        private HashSet<Sample>? _lastOverlaySamples;

        /// <summary>
        /// Finds the sample by the sample coordinator's current path (case-insensitive), falling
        /// back to the sample path stored with the current analyte selection.
        /// </summary>
        private static Sample? ResolveNavigatorSample()
        {
            var path = SampleSelectionCoordinator.Current.CurrentRelativePath;
            if (!string.IsNullOrWhiteSpace(path))
            {
                var sample = ApplicationContext.Batch.Samples.FirstOrDefault(s =>
                    string.Equals(s.RelativeFilePath, path, StringComparison.OrdinalIgnoreCase));
                if (sample is not null)
                {
                    return sample;
                }
            }

            var cur = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            if (cur is not null)
            {
                return ApplicationContext.Batch.Samples.FirstOrDefault(s =>
                    string.Equals(s.RelativeFilePath, cur.Value.SampleRelativeFilePath, StringComparison.OrdinalIgnoreCase));
            }

            return null;
        }

        /// <summary>
        /// Selection state is read before SetRows because rebinding replaces the rows it refers to.
        /// Example: current column 7 with 5 columns clamps to 4; with no columns it stays 0.
        /// </summary>
        private void RestoreSelectionAndItems(List<Compound> orderedList, List<object> displayRecords)
        {
            var preservedAnalyteName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;
            var preservedColumn = Math.Clamp(GridControl.Selection.Current.Column, 0, Math.Max(0, GridControl.Model.ColumnCount - 1));
            var refreshSelection = _refreshSelection;
            FastGridRowMap.CellSelectionSnapshot? preservedCell = _preserveCellSelection
                ? FastGridRowMap.CaptureCellSelection(GridControl)
                : null;
            _items = new HashSet<Compound>(orderedList);

            _suspendGridSelectionNotification = true;
            try
            {
                _host.SetRows(displayRecords);

                if (_host.Rows.Count > 0)
                {
                    var targetRow = FindResultRowIndexForSelection(preservedAnalyteName);

                    if (targetRow < 0)
                    {
                        targetRow = 0;
                    }

                    // Publishing is suppressed so restoring the selection here does not push a new
                    // selection back to the coordinators.
                    using (GridNavigationGate.SuppressPublish(GridControl))
                    {
                        // A snapshot from an active hold wins; only if there is none, or it cannot
                        // be restored, is the row found by analyte used.
                        if (refreshSelection is not { } cellSnapshot
                            || !ResultGridCellSelection.TryRestore(GridControl, _host.Rows, cellSnapshot))
                        {
                            FastGridRowMap.RestoreAfterRebind(GridControl, preservedCell, targetRow, preservedColumn);
                        }
                    }
                }
            }
            finally
            {
                _suspendGridSelectionNotification = false;
            }

            GridControl.Refresh();
        }

        /// <summary>
        /// Returns 0 when no analyte is preferred and -1 when the sample path or the analyte in
        /// that sample cannot be resolved; the caller turns -1 into row 0.
        /// </summary>
        private int FindResultRowIndexForSelection(string? preservedAnalyteName)
        {
            if (_host.Rows.Count == 0)
            {
                return -1;
            }

            var preferredAnalyte = ResultGridNavigationSupport.ResolveAnalyteNameForSelectionRestore(preservedAnalyteName);
            if (string.IsNullOrWhiteSpace(preferredAnalyte))
            {
                return 0;
            }

            var samplePath = SampleSelectionCoordinator.Current.CurrentRelativePath
                ?? AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.SampleRelativeFilePath;
            if (string.IsNullOrWhiteSpace(samplePath))
            {
                return -1;
            }

            var resolvedAnalyte = ResultGridNavigationSupport.ResolveAnalyteNameInSample(samplePath, preferredAnalyte);
            if (string.IsNullOrWhiteSpace(resolvedAnalyte))
            {
                return -1;
            }

            return FindResultRowIndex(samplePath, resolvedAnalyte);
        }

        /// <summary>
        /// First finds the batch compound for the sample and analyte, to get the coordinator's
        /// preferred Result and a quant key; the coordinator's current quant key takes priority
        /// over the key derived from that result.
        /// </summary>
        private int FindResultRowIndex(string samplePath, string analyteName)
        {
            Result? target = null;
            string? targetQnt = null;
            var cur = AnalyteQuantSelectionCoordinator.Current.CurrentAnalyteQuant;
            if (cur is not null)
            {
                targetQnt = cur.Value.QntKey;
            }

            foreach (var compound in ApplicationContext.Batch.Compounds)
            {
                if (compound.IsDeleted)
                {
                    continue;
                }

                if (!string.Equals(compound.Sample.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!string.Equals(compound.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                target = ResultGridNavigationSupport.ResolveCoordinatorPreferredResult(compound);
                targetQnt ??= AnalyteQuantSelectionCoordinator.ResolveQntKey(target);
                break;
            }

            // Pass 0 wants the same Result object, both results null, or an equal quant key; pass
            // 1 takes the first row of that sample and analyte. Example: quants Q1 and Q2 at rows
            // 3 and 4 with target Q2 give 4; if Q2 is not shown, pass 1 gives 3.
            for (var pass = 0; pass < 2; pass++)
            {
                for (var i = 0; i < _host.Rows.Count; i++)
                {
                    var row = _host.Rows[i];
                    var compound = ResultGridRecordCompounds.TryGetCompound(row);
                    if (compound is null)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(compound.Sample.RelativeFilePath)
                        || !string.Equals(compound.Sample.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (!string.Equals(compound.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var rowResult = ResultGridRecordCompounds.TryGetResult(row);
                    if (pass == 0)
                    {
                        if (target is not null && ReferenceEquals(rowResult, target))
                        {
                            return i;
                        }

                        if (target is null && rowResult is null)
                        {
                            return i;
                        }

                        if (target is not null && rowResult is not null && targetQnt is not null
                            && string.Equals(
                                AnalyteQuantSelectionCoordinator.ResolveQntKey(rowResult),
                                targetQnt,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            return i;
                        }
                    }
                    else
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Reads the record under the grid cursor; OnGridQuantRowActivated prefers the chart editor
        /// variants below when an editor is open.
        /// </summary>
        private Compound? GetCurrentItem() => ResultGridRecordCompounds.TryGetCompound(GetCurrentRowRecord());

        private Result? GetSelectedResult() => ResultGridRecordCompounds.TryGetResult(GetCurrentRowRecord());

        private Compound? TryGetChartEditorCompound() => ChartEditSelection.TryGetEditorCompound(GridControl);

        private Result? TryGetChartEditorResult() => ChartEditSelection.TryGetEditorResult(GridControl);

        private object? GetCurrentRowRecord() => FastGridRowMap.GetCurrentRecord(GridControl);

        private IEnumerable<int> EnumerateSelectedRowIndices()
            => FastGridRowMap.EnumerateSelectedModelRows(GridControl);

        /// <summary>
        /// Persistence stays suspended while the layout and overlay are applied, so saves triggered
        /// meanwhile write nothing; _isInitializing is cleared in finally even if loading throws.
        /// </summary>
        public override void LoadViewSettings(string settingsPrefix)
        {
            _viewUserName = string.IsNullOrWhiteSpace(settingsPrefix) ? "ResultDetailsView" : settingsPrefix;
            _host.SetViewUserName(_viewUserName);

            _suspendPersistence = true;
            try
            {
                _host.LoadLayout();

                // Without a stored overlay for this key, the overlay comes from the built-in
                // layout.
                if (!FastToolbarOverlayStore.TryLoad(_viewUserName, "ResultDetailsView", out var overlay)
                    || overlay is null)
                {
                    overlay = BuiltInLayoutApplication.ToolBarOverlay(ResolveBuiltInLayout());
                }

                ApplyToolBarOverlay(overlay);
                ToolBarHost.Initialize(_viewUserName, "ResultDetailsView", null);
            }
            finally
            {
                _suspendPersistence = false;
                _isInitializing = false;
            }
        }

        /// <summary>
        /// The key is read back from the host after the rename, so the view keeps whatever name the
        /// host actually settled on.
        /// </summary>
        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            var key = string.IsNullOrWhiteSpace(newTitle) ? "ResultDetailsView" : newTitle;
            _host.RenameViewUserName(key);
            _viewUserName = _host.ViewUserName;
            ToolBarHost.Initialize(_viewUserName, "ResultDetailsView", null);
        }

        public override void SaveViewSettings() => SaveGridSettings();

        private void Zero() => RunSelectionAction(GridChartSelectionActions.Zero);

        private void ApproveCompound() => RunSelectionAction(GridChartSelectionActions.ApproveCompounds);

        private void RestoreSignal() => RunSelectionAction(GridChartSelectionActions.RestoreSignals);

        private void PinCurrentQuant() => RunSelectionAction(GridChartSelectionActions.PinResults);

        /// <summary>
        /// The edit is cancelled before the action runs. An action returning false means nothing
        /// changed, so no reload happens; after a reload the hold restores the prior cell
        /// selection.
        /// </summary>
        private void RunSelectionAction(Func<GridControl, bool> action)
        {
            BeginDataRefreshSelectionHold();
            try
            {
                this.CancelGridEditMode();
                if (!action(GridControl))
                {
                    return;
                }

                LoadData(true);
            }
            finally
            {
                EndDataRefreshSelectionHold();
            }
        }

        /// <summary>
        /// Example: " A, B,,C " gives {A, B, C}, compared case-insensitively; an empty set means
        /// calibration samples are not filtered by dose.
        /// </summary>
        private HashSet<string> GetDoseNameFilter()
        {
            var raw = _overlay.DoseNames?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(raw))
            {
                return new HashSet<string>();
            }

            return raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Everything is relative to the navigator's current sample, with the batch ordered by
        /// acquisition time; without a current sample nothing is added.
        /// </summary>
        private HashSet<Sample> CollectOverlaySamples()
        {
            var includedSamples = new HashSet<Sample>();
            var currentSample = ResolveNavigatorSample();
            if (currentSample is null)
            {
                return includedSamples;
            }

            var orderedSamples = ApplicationContext.Batch.Samples
                .OrderBy(s => s.AcqDateTime)
                .ToList();
            // -1 when the current sample is not in the batch list; PrevSample and NextSample then
            // add nothing.
            var currentIndex = orderedSamples.IndexOf(currentSample);

            if (_overlay.PrevSample && currentIndex > 0)
            {
                includedSamples.Add(orderedSamples[currentIndex - 1]);
            }

            if (_overlay.NextSample && currentIndex >= 0 && currentIndex < orderedSamples.Count - 1)
            {
                includedSamples.Add(orderedSamples[currentIndex + 1]);
            }

            if (_overlay.SampleName)
            {
                SampleSmpKeyInclude.AddSameKeySamples(includedSamples, currentSample, orderedSamples);
            }

            if (_overlay.PrevBlank)
            {
                var prevBlank = FindPreviousSampleOfType(orderedSamples, currentIndex, SampleType.Blank);
                if (prevBlank is not null)
                {
                    includedSamples.Add(prevBlank);
                }
            }

            if (_overlay.NextBlank)
            {
                var nextBlank = FindNextSampleOfType(orderedSamples, currentIndex, SampleType.Blank);
                if (nextBlank is not null)
                {
                    includedSamples.Add(nextBlank);
                }
            }

            if (_overlay.PrevQc)
            {
                var prevQc = FindPreviousSampleOfType(orderedSamples, currentIndex, SampleType.Quality);
                if (prevQc is not null)
                {
                    includedSamples.Add(prevQc);
                }
            }

            if (_overlay.NextQc)
            {
                var nextQc = FindNextSampleOfType(orderedSamples, currentIndex, SampleType.Quality);
                if (nextQc is not null)
                {
                    includedSamples.Add(nextQc);
                }
            }

            var doseFilter = GetDoseNameFilter();

            // AllCals returns early, so LowCal and HighCal are not evaluated when it is set.
            if (_overlay.AllCals)
            {
                foreach (var sample in orderedSamples.Where(s => s.GetSampleAnalysisCategory() == SampleType.Calibration))
                {
                    if (doseFilter.Count > 0 && !doseFilter.Contains(Dose.GetEffectiveSampleDoseName(sample)))
                    {
                        continue;
                    }

                    includedSamples.Add(sample);
                }

                return includedSamples;
            }

            // Lowest and highest calibration lookups need the navigator's record source; without
            // it they are skipped.
            var navigatorDataSource = ResultCalibrationRows.TryGetNavigatorRecordSource();
            if (navigatorDataSource is null)
            {
                return includedSamples;
            }

            if (_overlay.LowCal)
            {
                var lowCal = ResultCalibrationRows.FindCurveFittingCalibrationSample(
                    navigatorDataSource,
                    orderedSamples,
                    currentSample,
                    lowest: true,
                    doseFilter: doseFilter);
                if (lowCal is not null)
                {
                    includedSamples.Add(lowCal);
                }
            }

            if (_overlay.HighCal)
            {
                var highCal = ResultCalibrationRows.FindCurveFittingCalibrationSample(
                    navigatorDataSource,
                    orderedSamples,
                    currentSample,
                    lowest: false,
                    doseFilter: doseFilter);
                if (highCal is not null)
                {
                    includedSamples.Add(highCal);
                }
            }

            return includedSamples;
        }

        /// <summary>
        /// Scans backward from just before currentIndex and returns the nearest earlier sample of
        /// the type, or null.
        /// </summary>
        private static Sample? FindPreviousSampleOfType(List<Sample> orderedSamples, int currentIndex, SampleType type)
        {
            for (var i = currentIndex - 1; i >= 0; i--)
            {
                if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                {
                    return orderedSamples[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Scans forward from just after currentIndex; with currentIndex -1 the scan starts at
        /// index 0.
        /// </summary>
        private static Sample? FindNextSampleOfType(List<Sample> orderedSamples, int currentIndex, SampleType type)
        {
            for (var i = currentIndex + 1; i < orderedSamples.Count; i++)
            {
                if (orderedSamples[i].GetSampleAnalysisCategory() == type)
                {
                    return orderedSamples[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Skipped while settings load or before initialization ends; otherwise saves grid layout,
        /// toolbar layout and the overlay settings under this view's key.
        /// </summary>
        private void SaveGridSettings()
        {
            if (_suspendPersistence || _isInitializing)
            {
                return;
            }

            _host.SaveLayout();
            ToolBarHost.SaveLayout();
            FastToolbarOverlayStore.Save(_viewUserName, "ResultDetailsView", CaptureToolBarOverlay());
        }

        private GridToolBarOverlaySettings CaptureToolBarOverlay()
            => Valrebex.WPF.Views.Suite.FastOverlayOptionCatalog.Clone(_overlay);

        /// <summary>
        /// Replaces _overlay and makes sure the live layout for this key is loaded; it does not
        /// reload rows, so callers call LoadData themselves when needed.
        /// </summary>
        private void ApplyToolBarOverlay(GridToolBarOverlaySettings settings)
        {
            _overlay = Valrebex.WPF.Views.Suite.FastOverlayOptionCatalog.Clone(settings);
            Valrebex.WPF.Views.Suite.FastLayoutLive.EnsureLoaded(_viewUserName, "ResultDetailsView");
        }
    }
}
