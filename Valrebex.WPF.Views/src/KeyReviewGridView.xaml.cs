/*
 * Shows a review matrix for one sample key, with one row per analyte and acquisition key and one
 * column per dilution band and quant key, next to a concentration grid of sum-group totals.
 * Rebuild reads the batch samples, keeps those that pass the acquisition-key filter, builds a
 * source dataset, and then derives the displayed dataset with the record filter. BindMatrix turns
 * that dataset into a column catalog, binds the rows, and draws three-row headers and merged group
 * cells. Selection flows both ways. Clicks and key presses publish results and samples to the
 * coordinators, and coordinator events move the grid's current cell back, with _suspendPublish and
 * GridNavigationGate suppressing the echo. Layout saves are ignored until LoadMatrixLayout has run
 * and while a bind is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valrebex.Services;
using Fast;
using Fast.Grid;
using Fast.Model;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Chromatogram;
using Valrebex.WPF.Views.Suite.KeyReview;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Services;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Utilities.Configuration;

namespace Valrebex.WPF.Views
{
    public partial class KeyReviewGridView : BaseView
    {
        /// <summary>
        /// Dataset built from every sample that passes the acquisition-key filter, before the
        /// record filter is applied. It starts as an empty build so that handlers can read it
        /// before the first Rebuild without null checks. Reject edits and record re-filtering both
        /// start from this field.
        /// </summary>
        private KeyReviewDatasetBuilder.KeyReviewDataset _sourceDataset =
            KeyReviewDatasetBuilder.Build(null, Array.Empty<Sample>());

        /// <summary>
        /// Dataset actually bound to the matrix and amount grids. It is the same instance as
        /// _sourceDataset when the record filter removes nothing. Otherwise it is a new dataset
        /// that shares Samples, Bands and Leaves with the source and holds fewer rows. All row and
        /// leaf index lookups in this view go through it.
        /// </summary>
        private KeyReviewDatasetBuilder.KeyReviewDataset _dataset =
            KeyReviewDatasetBuilder.Build(null, Array.Empty<Sample>());
        /// <summary>
        /// Index into _dataset.Samples of the sample whose band header is highlighted, or -1 when
        /// none is focused. It is recomputed from the coordinator, from matrix clicks and from
        /// amount clicks.
        /// </summary>
        private int _focusedSampleIndex = -1;
        /// <summary>
        /// Set while this view moves a grid's current cell itself, so that the PreviewMouseUp and
        /// PreviewKeyUp handlers triggered by that move return early instead of publishing the
        /// selection again.
        /// </summary>
        private bool _suspendPublish;
        private readonly FastGridHost _amountHost;
        /// <summary>
        /// Key under which the matrix layout, the overlay and the toolbar layout are stored. It
        /// stays as the class name until LoadViewSettings or RenameViewSettings replaces it.
        /// </summary>
        private string _matrixViewUserName = "KeyReviewGridView";
        /// <summary>
        /// False until LoadMatrixLayout has run once. SaveMatrixLayout returns early while it is
        /// false, so the default state built in the constructor is not written over a stored
        /// layout.
        /// </summary>
        private bool _matrixLayoutLoaded;
        /// <summary>
        /// True for the duration of BindMatrix, so the UserLayoutChanged and SortChanged events
        /// raised by rebinding do not trigger a save.
        /// </summary>
        private bool _suspendPersistence;
        /// <summary>
        /// Every column available for the current dataset. The six fixed columns come first, then
        /// the analyte-name fields, then one super-cell column per quant leaf.
        /// </summary>
        private List<FastColumnDefinition> _matrixCatalog = new();
        /// <summary>
        /// Columns actually bound, in display order. Visible column i of the matrix corresponds to
        /// _visibleCatalog[i], and every visible-to-leaf mapping below relies on this.
        /// </summary>
        private List<FastColumnDefinition> _visibleCatalog = new();
        /// <summary>
        /// Field keys to show, taken from the stored layout or from the essentials list. It may
        /// contain a super-cell key that stands for all quant columns.
        /// </summary>
        private List<FastFieldKey> _visibleKeys = new();
        /// <summary>
        /// Stored per-column settings keyed by field, passed to the binder on each bind.
        /// ResolveSuperCellLayout also reads the super-cell options from it.
        /// </summary>
        private Dictionary<FastFieldKey, FastLayoutColumn> _matrixLayoutColumns = new();
        /// <summary>
        /// Sort read from the stored layout. It is applied on the first bind after a load and then
        /// left to the grid.
        /// </summary>
        private List<FastLayoutSort> _pendingSort = new();
        /// <summary>
        /// Becomes true once _pendingSort has been applied, so later rebinds keep whatever sort the
        /// user has chosen since then.
        /// </summary>
        private bool _persistedSortApplied;
        /// <summary>
        /// Overlay flags controlling the record filter. The default shows all compounds, so no name
        /// filter is active.
        /// </summary>
        private GridToolBarOverlaySettings _overlay = new()
        {
            AllCompounds = true
        };

        /// <summary>
        /// Chains to the titled constructor with an empty title, so the amount layout name becomes
        /// ".Amount".
        /// </summary>
        public KeyReviewGridView() : this(string.Empty) { }

        /// <summary>
        /// Wires both grids, their toolbars and every event subscription. Stored layouts are not
        /// loaded here; that happens in LoadViewSettings.
        /// </summary>
        public KeyReviewGridView(string title) : base(title)
        {
            // The shared app services are initialized before the XAML elements exist and before
            // any grid or strip is attached to them.
            FastAppServices.Initialize();
            InitializeComponent();

            // Registers the viewer on the matrix grid, so cell values of type KeyReviewSuperCell
            // produced by the quant column getters are drawn by it.
            MatrixGrid.Registry.RegisterViewer(new KeyReviewSuperCellViewer());
            FastAppServices.Attach(MatrixGrid);
            FastAppServices.Attach(MatrixToolBarHost.Strip);
            MatrixToolBarHost.Strip.HeaderKey = "ToolBar.KeyReview";
            MatrixToolBarHost.Strip.HeaderFallback = "Key Review";
            // Adds the toolbar icon that runs a full Rebuild, picking up the current sample key
            // and filters.
            MatrixToolBarHost.Strip.AddIcon(
                "\uE72C",
                "ToolBar.Refresh",
                "Rebuild from current sample key",
                Rebuild);

            // The amount grid is managed by its own host, with its own catalog and layout name.
            // The window is passed as a delegate so that it is resolved only when the host needs
            // it.
            _amountHost = new FastGridHost(
                AmountGrid,
                $"{nameof(KeyReviewGridView)}.Amount",
                Suite.Catalogs.FastKeyReviewAmountCatalog.Create(),
                () => Window.GetWindow(this),
                title + ".Amount");
            FastAppServices.Attach(AmountToolBarHost.Strip);
            AmountToolBarHost.Strip.HeaderKey = "ToolBar.KeyReviewConcentration";
            AmountToolBarHost.Strip.HeaderFallback = "Concentration";

            // Identical row height is also forced in LoadMatrixLayout, SaveMatrixLayout and
            // BindMatrix, so a stored layout cannot switch the matrix to another mode.
            MatrixGrid.Model.Config.RowHeightMode = RowHeightMode.Identical;
            // Column and sort changes made by the user are saved at once. SaveMatrixLayout ignores
            // them while binding or before a layout has been loaded.
            MatrixGrid.UserLayoutChanged += SaveMatrixLayout;
            MatrixGrid.SortChanged += _ => SaveMatrixLayout();
            // A double-click applies the super-cell click action for the cell's result.
            MatrixGrid.CellDoubleClicked += OnMatrixCellDoubleClicked;
            // The context menu collects the selected results only when it opens, and applies the
            // chosen action to all of them through ApplySuperCellMenu.
            KeyReviewSuperCellContextMenu.Attach(
                MatrixGrid,
                GetSelectedSuperCellResults,
                ApplySuperCellMenu);
            // Selection is published after the mouse or key is released, once the grid has updated
            // its current cell.
            MatrixGrid.PreviewMouseUp += (_, _) => PublishMatrixSelection();
            MatrixGrid.PreviewKeyUp += (_, _) => PublishMatrixSelection();
            // Same publishing for the amount grid, which moves the matrix to the sum group's main
            // contributor.
            AmountGrid.PreviewMouseUp += (_, _) => PublishAmountSelection();
            AmountGrid.PreviewKeyUp += (_, _) => PublishAmountSelection();

            // Theme and overlay handlers are attached only while the view is loaded, and every
            // load rebuilds so the grid reflects data that changed while it was unloaded.
            Loaded += (_, _) =>
            {
                FastAppServices.Themes.ThemeChanged += OnThemeChanged;
                FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
                Rebuild();
            };
            // Detaching on Unloaded keeps these shared static events from calling into a view that
            // is no longer shown.
            Unloaded += (_, _) =>
            {
                FastAppServices.Themes.ThemeChanged -= OnThemeChanged;
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            };
        }

        /// <summary>
        /// The prefix must be stored in _matrixViewUserName first, because LoadOverlay and
        /// LoadMatrixLayout both read their stored state under that name. A blank prefix falls back
        /// to the class name.
        /// </summary>
        public override void LoadViewSettings(string settingsPrefix)
        {
            string prefix = string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(KeyReviewGridView) : settingsPrefix;
            _matrixViewUserName = prefix;
            MatrixToolBarHost.Initialize(prefix, nameof(KeyReviewGridView));
            LoadOverlay();
            LoadMatrixLayout();
            // The amount grid uses the matrix name plus ".Amount". For example, a prefix of
            // "Review1" stores the amount layout as "Review1.Amount".
            _amountHost.SetViewUserName(prefix + ".Amount");
            _amountHost.LoadLayout();
            AmountToolBarHost.Initialize(_amountHost.ViewUserName, nameof(KeyReviewGridView) + ".Amount");
        }

        /// <summary>
        /// Moves stored state from the current names to the new title before the fields are
        /// updated, because FastLayoutStore.Rename needs the old name. A blank title maps to the
        /// class name, matching LoadViewSettings.
        /// </summary>
        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            string userName = string.IsNullOrWhiteSpace(newTitle) ? nameof(KeyReviewGridView) : newTitle;
            FastLayoutStore.Rename(_matrixViewUserName, userName, nameof(KeyReviewGridView));
            _matrixViewUserName = userName;
            MatrixToolBarHost.Initialize(userName, nameof(KeyReviewGridView));
            _amountHost.RenameViewUserName(userName + ".Amount");
            AmountToolBarHost.Initialize(_amountHost.ViewUserName, nameof(KeyReviewGridView) + ".Amount");
        }

        /// <summary>
        /// Saves the matrix layout and toolbar first, then the amount grid and its toolbar.
        /// </summary>
        public override void SaveViewSettings()
        {
            SaveMatrixLayout();
            MatrixToolBarHost.SaveLayout();
            _amountHost.SaveLayout();
            AmountToolBarHost.SaveLayout();
        }

        /// <summary>
        /// Sets the loaded flag before anything else, so saves are enabled even when no stored
        /// layout exists. A stored document restores the appearance, column settings, visible
        /// order, pending sort, side-pane width and navigation. Without one, the essentials list
        /// and the default navigation are used.
        /// </summary>
        private void LoadMatrixLayout()
        {
            _matrixLayoutLoaded = true;
            if (FastLayoutStore.TryLoad(_matrixViewUserName, nameof(KeyReviewGridView), out FastLayoutDocument doc))
            {
                // The stored row-height mode is overwritten before ApplyTo, so the matrix always
                // keeps identical row heights.
                doc.Appearance.RowHeightMode = RowHeightMode.Identical.ToString();
                doc.Appearance.ApplyTo(MatrixGrid);
                _matrixLayoutColumns = FastGridBinder.IndexLayoutColumns(doc);
                // Visible keys follow the stored Order. For example, Group (order 0), hidden
                // Reject (order 1) and Analyte (order 2) become [Group, Analyte].
                _visibleKeys = doc.Columns
                    .Where(c => c.Visible)
                    .OrderBy(c => c.Order)
                    .Select(c => new FastFieldKey(c.SourceObjectName, c.PropertyName))
                    .ToList();
                // A document without a sort gives an empty list. Resetting the flag lets the next
                // BindMatrix apply the loaded sort once.
                _pendingSort = doc.Sort?.ToList() ?? [];
                _persistedSortApplied = false;
                ApplySidePaneWidth(doc.EditorUi?.SidePaneWidth);
                doc.Navigation.ApplyTo(MatrixGrid);
                return;
            }

            MatrixGrid.Model.Config.RowHeightMode = RowHeightMode.Identical;
            _visibleKeys = FastEssentials.KeyReview.ToList();
            ApplyDefaultNavigation();
        }

        /// <summary>
        /// Loads stored overlay flags for this view, or else the built-in flags, or else
        /// AllCompounds on its own. Only the fallback path is checked for having at least one of
        /// the three flags set.
        /// </summary>
        private void LoadOverlay()
        {
            if (FastToolbarOverlayStore.TryLoad(_matrixViewUserName, nameof(KeyReviewGridView), out GridToolBarOverlaySettings? saved)
                && saved is not null)
            {
                _overlay = FastOverlayOptionCatalog.Clone(saved);
                return;
            }

            // When no built-in overlay exists for the class, AllCompounds is used on its own, so
            // no record filter is active.
            _overlay = BuiltInLayoutApplication.TryToolBarOverlay(nameof(KeyReviewGridView))
                       ?? new GridToolBarOverlaySettings { AllCompounds = true };
            // A built-in overlay with every flag off is turned into AllCompounds, so the overlay
            // always selects some mode.
            if (!_overlay.CurrentCompound && !_overlay.Selection && !_overlay.AllCompounds)
            {
                _overlay.AllCompounds = true;
            }
        }

        /// <summary>
        /// Overlay changes raised while the view is unloaded are ignored, because the Loaded
        /// handler rebuilds anyway.
        /// </summary>
        private void OnOverlaySettingsChanged()
        {
            if (!IsLoaded)
            {
                return;
            }

            // The overlay is reloaded from the store, then Rebuild applies the new record filter.
            LoadOverlay();
            Rebuild();
        }

        /// <summary>
        /// Used when no layout is stored: the matrix both follows and publishes sample and result
        /// selection.
        /// </summary>
        private void ApplyDefaultNavigation()
        {
            new FastGridNavigation
            {
                FollowSampleSelection = true,
                FollowResultSelection = true,
                PublishSampleSelection = true,
                PublishResultSelection = true
            }.ApplyTo(MatrixGrid);
        }

        /// <summary>
        /// Writes the current matrix layout. Saving is skipped before the first load and during
        /// binds. The catalog and visible keys fall back step by step so that something valid is
        /// captured even before a dataset has been bound.
        /// </summary>
        private void SaveMatrixLayout()
        {
            if (!_matrixLayoutLoaded || _suspendPersistence)
            {
                return;
            }

            FastGridAppearance appearance = FastGridAppearance.FromGrid(MatrixGrid);
            appearance.RowHeightMode = RowHeightMode.Identical.ToString();

            // Before the first bind _matrixCatalog is empty, so a catalog is built from the
            // current dataset instead.
            List<FastColumnDefinition> catalog = _matrixCatalog.Count > 0
                ? _matrixCatalog
                : BuildMatrixCatalog(_dataset);
            // Visible keys come from the bound columns if any exist. Otherwise the loaded keys are
            // used, and otherwise the essentials list.
            List<FastFieldKey> visibleKeys = _visibleCatalog.Count > 0
                ? _visibleCatalog.Select(c => c.Key).ToList()
                : _visibleKeys.Count > 0
                    ? _visibleKeys
                    : FastEssentials.KeyReview.ToList();
            FastLayoutDocument doc;
            // With columns available, the full column state is captured from the grid. Otherwise
            // an existing document only gets a new appearance, and with no stored document a fresh
            // one is created.
            if (catalog.Count > 0)
            {
                doc = FastGridBinder.CaptureLayout(
                    _matrixViewUserName,
                    nameof(KeyReviewGridView),
                    catalog,
                    visibleKeys,
                    null,
                    appearance,
                    MatrixGrid);
            }
            else if (FastLayoutStore.TryLoad(_matrixViewUserName, nameof(KeyReviewGridView), out FastLayoutDocument existing))
            {
                doc = existing;
                doc.Appearance = appearance;
            }
            else
            {
                doc = new FastLayoutDocument
                {
                    ViewUserName = _matrixViewUserName,
                    ViewClassName = nameof(KeyReviewGridView),
                    Appearance = appearance,
                    SchemaVersion = 5
                };
            }

            // Navigation, side-pane width and sort are written on every path, whichever branch
            // produced the document.
            doc.Navigation = FastGridNavigation.FromSettings(GridNavigationSettingsStore.Get(MatrixGrid));
            doc.EditorUi ??= new FastEditorUiState();
            doc.EditorUi.SidePaneWidth = CaptureSidePaneWidth();
            doc.Sort = FastGridBinder.CaptureSort(MatrixGrid.Model);
            FastLayoutStore.Save(doc);
            // The column index is refreshed from the saved document, so the next BindMatrix
            // applies what was just stored.
            _matrixLayoutColumns = FastGridBinder.IndexLayoutColumns(doc);
        }

        /// <summary>
        /// Adds or removes every external handler as one set. Because C# events are multicast, the
        /// calls must be paired: two adds without a remove would deliver each event twice.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                Valrebex.Core.Infrastructure.ApplicationContext.Batch.Data.DataChanged += DataChanged;
                SmpKeySelectionCoordinator.Current.SelectionChanged += OnSmpKeySelectionChanged;
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleSelectionChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += OnResultNavigationChanged;
                FastSurfaceSelection.LayoutReloadRequested += OnLayoutReloadRequested;
                AcqKeyFilterCoordinator.FilterChanged += OnAcqKeyFilterChanged;
            }
            else
            {
                Valrebex.Core.Infrastructure.ApplicationContext.Batch.Data.DataChanged -= DataChanged;
                SmpKeySelectionCoordinator.Current.SelectionChanged -= OnSmpKeySelectionChanged;
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleSelectionChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= OnResultNavigationChanged;
                FastSurfaceSelection.LayoutReloadRequested -= OnLayoutReloadRequested;
                AcqKeyFilterCoordinator.FilterChanged -= OnAcqKeyFilterChanged;
            }
        }

        /// <summary>
        /// Headers are redrawn on a theme change because the focused band's fill is read from the
        /// palette when the header is built.
        /// </summary>
        private void OnThemeChanged()
        {
            if (!IsLoaded || _dataset.IsEmpty)
            {
                return;
            }

            ApplyColumnHeaders(_dataset, _focusedSampleIndex);
        }

        /// <summary>
        /// Reloads the layout only when the request names this class, compared exactly, and this
        /// view's user name, compared ignoring case. A blank user name in the request stands for
        /// the class name. For example, a request with a null user name matches a view that still
        /// uses the default name "KeyReviewGridView".
        /// </summary>
        private void OnLayoutReloadRequested(string viewUserName, string viewClassName)
        {
            if (!string.Equals(viewClassName, nameof(KeyReviewGridView), StringComparison.Ordinal))
            {
                return;
            }

            string current = string.IsNullOrWhiteSpace(_matrixViewUserName)
                ? nameof(KeyReviewGridView)
                : _matrixViewUserName;
            string target = string.IsNullOrWhiteSpace(viewUserName) ? viewClassName : viewUserName!;
            if (!string.Equals(current, target, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Rebinds the existing dataset with the reloaded layout. The dataset itself is not
            // rebuilt.
            LoadMatrixLayout();
            BindMatrix();
        }

        /// <summary>
        /// Takes the result from the clicked super-cell value if it has one, and otherwise looks it
        /// up from the cell position. Holding Ctrl changes the resolved action. Afterwards the
        /// batch is marked changed with this view as the sender, which reaches DataChanged.
        /// </summary>
        private void OnMatrixCellDoubleClicked(CellRef cell, object? value)
        {
            Result? result = value is KeyReviewSuperCell super ? super.Result : null;
            result ??= TryGetSuperCellResult(cell);
            if (result is null)
            {
                return;
            }

            ItemList<Sample>? samples = ApplicationContext.Batch?.Samples;
            if (samples is not { Count: > 0 })
            {
                return;
            }

            bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            var action = KeyReviewSuperCellClick.Resolve(result, ctrl);
            if (action == KeyReviewSuperCellClick.Kind.None)
            {
                return;
            }

            // When no service provider is current, a new selection service is used instead, so the
            // click still takes effect.
            ISmpKeySelectionService selectionService =
                ServiceProvider.TryCurrent?.SmpKeySelectionService ?? new SmpKeySelectionService();

            KeyReviewSuperCellClick.Apply(action, result, samples, selectionService);
            ApplicationContext.Batch.Data.SetDataChanged(this);
        }

        /// <summary>
        /// Maps every selected cell to model row and logical column, then lets the click helper
        /// gather the results behind those cells.
        /// </summary>
        private IReadOnlyList<Result> GetSelectedSuperCellResults()
        {
            return KeyReviewSuperCellClick.CollectResults(_dataset, EnumerateSelectedMatrixCells());
        }

        /// <summary>
        /// Context-menu counterpart of the double-click. It applies one action to every selected
        /// result, and does nothing without samples or selected results.
        /// </summary>
        private void ApplySuperCellMenu(KeyReviewSuperCellClick.Kind kind)
        {
            ItemList<Sample>? samples = ApplicationContext.Batch?.Samples;
            if (samples is not { Count: > 0 })
            {
                return;
            }

            IReadOnlyList<Result> results = GetSelectedSuperCellResults();
            if (results.Count == 0)
            {
                return;
            }

            ISmpKeySelectionService selectionService =
                ServiceProvider.TryCurrent?.SmpKeySelectionService ?? new SmpKeySelectionService();

            KeyReviewSuperCellClick.ApplyToSelected(kind, results, samples, selectionService);
            ApplicationContext.Batch.Data.SetDataChanged(this);
        }

        /// <summary>
        /// The view row is mapped to a model row, because sorting makes view and dataset order
        /// differ. Only a visible quant leaf yields a result, looked up by the row's compound and
        /// acquisition key within the leaf's band.
        /// </summary>
        private Result? TryGetSuperCellResult(CellRef viewCell)
        {
            int modelRow = MatrixGrid.Model.ViewToModelRow(viewCell.Row);
            if (modelRow < 0 || modelRow >= _dataset.Rows.Count)
            {
                return null;
            }

            int leafIndex = LeafIndexFromVisibleColumn(viewCell.Column);
            if (leafIndex < 0 || leafIndex >= _dataset.Leaves.Count)
            {
                return null;
            }

            KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
            if (leaf.Kind != KeyReviewDatasetBuilder.LeafKind.Quant)
            {
                return null;
            }

            KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[modelRow];
            KeyReviewDatasetBuilder.DilutionBand band = _dataset.Bands[leaf.BandIndex];
            return KeyReviewDatasetBuilder.FindQuantResult(
                _dataset.Samples,
                band,
                row.Compound,
                row.AcqKey,
                leaf.QntKey);
        }

        /// <summary>
        /// A commit from the chart domain rebuilds without publishing navigation and without
        /// recomputing the sample key, so the chart's own change is not echoed back to it. Other
        /// senders get a full rebuild. The timing scope ends when the method returns.
        /// </summary>
        private void DataChanged(object sender)
        {
            using var time = CoordinatorSelfOrigin.TimeChartCommitUi("Key Review", sender);
            bool self = CoordinatorSelfOrigin.IsChartDomainCommit(sender);
            RebuildCore(publishNavigation: !self, recomputeSmpKey: !self);
        }

        /// <summary>
        /// A new sample key needs a full rebuild, since the dataset is built for one key.
        /// </summary>
        private void OnSmpKeySelectionChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            Rebuild();
        }

        /// <summary>
        /// The acquisition-key filter is applied while building the dataset, so a filter change
        /// needs a full rebuild.
        /// </summary>
        private void OnAcqKeyFilterChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            Rebuild();
        }

        /// <summary>
        /// Ignores its own publications and anything the navigation gate blocks. Then it refocuses
        /// the sample, redraws the headers to highlight its band, and moves the current cell to the
        /// coordinator's result.
        /// </summary>
        private void OnSampleSelectionChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || ReferenceEquals(sender, this))
            {
                return;
            }

            if (!GridNavigationGate.CanFollowSample(sender, this, MatrixGrid))
            {
                return;
            }

            SyncFocusedSampleFromCoordinator();
            ApplyColumnHeaders(_dataset, _focusedSampleIndex);
            TrySelectMatrixCellFromCoordinator();
        }

        /// <summary>
        /// When the record filter is active it depends on the current analyte, so the displayed
        /// dataset is re-derived from _sourceDataset and rebound, without rebuilding from samples.
        /// In every case the current cell then follows the coordinator.
        /// </summary>
        private void OnResultNavigationChanged(object? sender, EventArgs e)
        {
            if (!IsLoaded || _sourceDataset.IsEmpty)
            {
                return;
            }

            if (!GridNavigationGate.CanFollowResult(sender, this, MatrixGrid))
            {
                return;
            }

            if (RecordsFilterActive())
            {
                _dataset = ApplyRecordFilter(_sourceDataset);
                BindMatrix();
                _amountHost.SetRows(_dataset.Amounts);
            }

            TrySelectMatrixCellFromCoordinator();
        }

        private void Rebuild()
        {
            RebuildCore(publishNavigation: true);
        }

        /// <summary>
        /// The sample key is read before RecomputeAuto runs, so this call builds the dataset for
        /// the key as it was when the call started. The steps run in order: build the source
        /// dataset, derive the filtered one, sync focus, bind both grids, select the coordinator's
        /// cell, and update the header text.
        /// </summary>
        private void RebuildCore(bool publishNavigation, bool recomputeSmpKey = true)
        {
            Batch? batch = ApplicationContext.Batch;
            string? smpKey = SmpKeySelectionCoordinator.Current.CurrentKey;
            ItemList<Sample>? snapshot = batch?.Samples;
            if (recomputeSmpKey && snapshot is { Count: > 0 })
            {
                new SmpKeySelectionService().RecomputeAuto(snapshot);
            }

            // The filter coordinator is initialized before PassesFilter is used. The same filter
            // is applied again per row in ApplyRecordFilter through PassesFilterKey.
            AcqKeyFilterCoordinator.EnsureInitialized();
            // A batch without samples gives an empty list, so Build receives an empty sequence and
            // the grids show nothing.
            IEnumerable<Sample> allSamples = snapshot ?? new ItemList<Sample>();
            allSamples = allSamples.Where(AcqKeyFilterCoordinator.PassesFilter);

            _sourceDataset = KeyReviewDatasetBuilder.Build(smpKey, allSamples);
            _dataset = ApplyRecordFilter(_sourceDataset);

            // Focus is synced before BindMatrix, because binding draws the headers with the
            // focused sample's band highlighted.
            SyncFocusedSampleFromCoordinator();
            BindMatrix();
            _amountHost.SetRows(_dataset.Amounts);
            // Navigation is published only when the coordinator's analyte was found in the matrix
            // and the caller allows it. DataChanged from the chart domain passes false.
            if (TrySelectMatrixCellFromCoordinator() && publishNavigation)
            {
                PublishCurrentAnalyteAfterRebuild();
            }
            // With no sample key the header tells the user to pick one. Otherwise it shows the
            // key, for example "Key Review — K1".
            MatrixToolBarHost.Strip.HeaderFallback = string.IsNullOrWhiteSpace(smpKey)
                ? "Key Review (select a sample key)"
                : "Key Review — " + smpKey;
        }

        /// <summary>
        /// The focus is reset to -1 first, so a missing path or one with no matching sample leaves
        /// no sample focused. Paths are compared ignoring case.
        /// </summary>
        private void SyncFocusedSampleFromCoordinator()
        {
            string? currentPath = SampleSelectionCoordinator.Current.CurrentRelativePath;
            _focusedSampleIndex = -1;
            if (string.IsNullOrWhiteSpace(currentPath))
            {
                return;
            }

            for (int i = 0; i < _dataset.Samples.Count; i++)
            {
                if (string.Equals(
                        _dataset.Samples[i].RelativeFilePath,
                        currentPath,
                        StringComparison.OrdinalIgnoreCase))
                {
                    _focusedSampleIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// The catalog is rebuilt every time because its quant getters capture the dataset and its
        /// bands. The steps run in order: catalog, visible columns, row binding, a one-time
        /// persisted sort, headers, merges, then row height. Headers and merges look up columns in
        /// _visibleCatalog, so they must come after it is resolved.
        /// </summary>
        private void BindMatrix()
        {
            _suspendPersistence = true;
            try
            {
                _matrixCatalog = BuildMatrixCatalog(_dataset);
                _visibleCatalog = ResolveVisibleCatalog(_matrixCatalog);
                FastGridBinder.BindRows(
                    MatrixGrid,
                    _dataset.Rows.ToList(),
                    _visibleCatalog,
                    _visibleCatalog.Select(c => c.Key).ToList(),
                    _matrixLayoutColumns);
                // The stored sort is applied only on the first bind after a layout load. Later
                // rebinds keep the sort the grid already has.
                if (!_persistedSortApplied && _pendingSort.Count > 0)
                {
                    FastGridBinder.ApplyPersistedSort(MatrixGrid.Model, _pendingSort);
                    _persistedSortApplied = true;
                }

                ApplyColumnHeaders(_dataset, _focusedSampleIndex);
                MergeGroupBodyCells(_dataset);
                MatrixGrid.Model.Config.RowHeightMode = RowHeightMode.Identical;
                // One row height for the whole matrix, estimated from the busiest cell, because
                // every row must be tall enough for the largest peak list.
                MatrixGrid.Engine.GlobalRowHeightOverride = EstimateRowHeight(_dataset);
                MatrixGrid.Engine.Invalidate();
            }
            finally
            {
                // The flag is reset even if binding throws, otherwise layout saving would stay
                // off.
                _suspendPersistence = false;
            }
        }

        /// <summary>
        /// Saves after the splitter is dropped so that the side-pane width is stored. A cancelled
        /// drag changes nothing.
        /// </summary>
        private void AmountSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (e.Canceled)
            {
                return;
            }

            SaveMatrixLayout();
        }

        /// <summary>
        /// Missing or non-positive widths are ignored. Other widths are raised to at least 160, so
        /// 100 becomes 160 and 300 stays 300.
        /// </summary>
        private void ApplySidePaneWidth(double? width)
        {
            if (!width.HasValue || width.Value <= 0d)
            {
                return;
            }

            AmountColumn.Width = new GridLength(Math.Max(160d, width.Value));
        }

        /// <summary>
        /// Prefers the rendered width. Before layout it uses the declared width if it is absolute,
        /// otherwise 240, for example when the column is star-sized.
        /// </summary>
        private double CaptureSidePaneWidth()
        {
            if (AmountColumn.ActualWidth > 0d)
            {
                return AmountColumn.ActualWidth;
            }

            return AmountColumn.Width.IsAbsolute ? AmountColumn.Width.Value : 240d;
        }

        /// <summary>
        /// Builds three header rows. Plain columns get one header spanning all three rows. Runs of
        /// super-cell columns get a row-0 header for consecutive bands with the same dilution
        /// exponent, row-1 headers for consecutive columns of one band (the focused band
        /// highlighted), and a row-2 header per quant key. For example, [Group, D0.Q.a, D0.Q.b,
        /// D1.Q.a], with bands 0 and 1 sharing an exponent, gives one group header over three
        /// columns, band headers spanning 2 and 1, and quant headers a, b, a.
        /// </summary>
        private void ApplyColumnHeaders(KeyReviewDatasetBuilder.KeyReviewDataset dataset, int focusedSampleIndex)
        {
            GridModel model = MatrixGrid.Model;
            model.BeginUpdate();
            try
            {
                model.ColumnHeaderCells.Clear();
                // The header rows are cleared and rebuilt on each call, so a redraw with a new
                // focus does not leave old spans behind.
                model.ColumnHeaderRows = 3;

                for (int col = 0; col < _visibleCatalog.Count; col++)
                {
                    FastFieldKey key = _visibleCatalog[col].Key;
                    // The index parsed from a super-cell key is a band index. It is used with
                    // dataset.Bands, and the column falls back to a plain header when there are no
                    // bands.
                    if (!RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(key, out int leafIndex, out string? _)
                        || dataset.Bands.Count == 0)
                    {
                        Header(0, col, _visibleCatalog[col].Header ?? key.PropertyName, rowSpan: 3);
                        continue;
                    }

                    // A parsed band index outside the dataset's bands, for example from a stale
                    // layout, is drawn as a plain column.
                    if (leafIndex < 0 || leafIndex >= dataset.Bands.Count)
                    {
                        Header(0, col, _visibleCatalog[col].Header ?? key.PropertyName, rowSpan: 3);
                        continue;
                    }

                    int exponent = dataset.Bands[leafIndex].DilutionExponent;
                    int groupStart = col;
                    // Scans forward while columns are super cells whose band has the same dilution
                    // exponent. groupStart ends on the first column that breaks the run, so the
                    // run is [col, groupStart).
                    for (; groupStart < _visibleCatalog.Count; groupStart++)
                    {
                        if (!RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(
                                _visibleCatalog[groupStart].Key,
                                out int le,
                                out string? _)
                            || le < 0
                            || le >= dataset.Bands.Count
                            || dataset.Bands[le].DilutionExponent != exponent)
                        {
                            break;
                        }
                    }

                    // The group header is given the range from this band to the first band with
                    // another exponent, so its text can cover every band in the group.
                    Header(
                        0,
                        col,
                        KeyReviewDatasetBuilder.DilutionGroupHeader(
                            dataset.Samples,
                            dataset.Bands,
                            leafIndex,
                            NextBandAfterExponent(dataset, leafIndex),
                            focusedSampleIndex),
                        colSpan: groupStart - col);

                    // Walks the group one band at a time. bandCol jumps to bandEnd, so every
                    // column gets exactly one row-1 header.
                    for (int bandCol = col; bandCol < groupStart;)
                    {
                        // The return value is not checked here because every column in [col,
                        // groupStart) was parsed successfully during the scan above.
                        RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(
                            _visibleCatalog[bandCol].Key,
                            out int bandIdx,
                            out string? _);
                        int bandEnd = bandCol + 1;
                        for (; bandEnd < groupStart; bandEnd++)
                        {
                            if (!RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(
                                    _visibleCatalog[bandEnd].Key,
                                    out int nextBand,
                                    out string? _)
                                || nextBand != bandIdx)
                            {
                                break;
                            }
                        }

                        KeyReviewDatasetBuilder.DilutionBand band = dataset.Bands[bandIdx];
                        // The band containing the focused sample gets the highlighted header. A
                        // focus of -1 highlights none unless ContainsSampleIndex says otherwise.
                        bool focused = band.ContainsSampleIndex(focusedSampleIndex);
                        Header(
                            1,
                            bandCol,
                            KeyReviewDatasetBuilder.BandSampleHeader(dataset.Samples, band, focusedSampleIndex),
                            colSpan: bandEnd - bandCol,
                            focused: focused);

                        for (int c = bandCol; c < bandEnd; c++)
                        {
                            RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(
                                _visibleCatalog[c].Key,
                                out int _,
                                out string? qntKey);
                            // Each quant column gets its own row-2 header. Its qnt key is not
                            // null, since the same key parsed successfully above.
                            Header(
                                2,
                                c,
                                KeyReviewDatasetBuilder.FormatQntKeyHeader(qntKey!));
                        }

                        bandCol = bandEnd;
                    }

                    // Moves to the last column of the group. The outer loop's increment then
                    // continues at groupStart.
                    col = groupStart - 1;
                }
            }
            finally
            {
                model.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the index of the first band after the run of bands sharing this band's exponent,
        /// or Bands.Count if the run reaches the end. For example, exponents [0, 1, 1, 2] with
        /// bandIndex 1 give 3.
        /// </summary>
        private static int NextBandAfterExponent(
            KeyReviewDatasetBuilder.KeyReviewDataset dataset,
            int bandIndex)
        {
            int exponent = dataset.Bands[bandIndex].DilutionExponent;
            int next = bandIndex + 1;
            while (next < dataset.Bands.Count && dataset.Bands[next].DilutionExponent == exponent)
            {
                next++;
            }

            return next;
        }

        /// <summary>
        /// Adds one header cell with the given spans. A focused cell is filled with the palette's
        /// chosen-fill color, converted to hex, and drawn bold.
        /// </summary>
        private void Header(
            int headerRow,
            int col,
            string? text,
            int rowSpan = 1,
            int colSpan = 1,
            bool focused = false)
        {
            MatrixGrid.HeaderCell(headerRow, col, h =>
            {
                h.Text(text).Span(rowSpan, colSpan);
                if (focused)
                {
                    string hex = MatrixGrid.Palette.GridColorOf("KeyReview.ChosenFill").ToHex();
                    h.Style(s => s.Background(hex).Bold());
                }
            });
        }

        /// <summary>
        /// Merges body cells over runs of consecutive rows, comparing values ignoring case. Group
        /// and group-sum cells merge over equal SumGroup, and the analyte, selected and reject
        /// cells merge over equal Compound. Only adjacent rows merge, so SumGroup [A, A, B, A]
        /// merges rows 0–1 only.
        /// </summary>
        private void MergeGroupBodyCells(KeyReviewDatasetBuilder.KeyReviewDataset dataset)
        {
            if (dataset.Rows.Count == 0)
            {
                return;
            }

            GridModel model = MatrixGrid.Model;
            model.BeginUpdate();
            try
            {
                int i = 0;
                while (i < dataset.Rows.Count)
                {
                    string sum = dataset.Rows[i].SumGroup;
                    int j = i + 1;
                    while (j < dataset.Rows.Count
                           && string.Equals(dataset.Rows[j].SumGroup, sum, StringComparison.OrdinalIgnoreCase))
                    {
                        j++;
                    }

                    // A run of one row needs no merge. A run from i to j covers j − i rows.
                    int span = j - i;
                    if (span > 1)
                    {
                        MergeVisible(model, i, span, "Group");
                        MergeVisible(model, i, span, nameof(KeyReviewDatasetBuilder.KeyReviewRow.GroupSum));
                    }

                    i = j;
                }

                i = 0;
                while (i < dataset.Rows.Count)
                {
                    string analyte = dataset.Rows[i].Compound;
                    int j = i + 1;
                    while (j < dataset.Rows.Count
                           && string.Equals(dataset.Rows[j].Compound, analyte, StringComparison.OrdinalIgnoreCase))
                    {
                        j++;
                    }

                    int span = j - i;
                    if (span > 1)
                    {
                        MergeVisible(model, i, span, "Analyte");
                        MergeVisible(model, i, span, "Selected");
                        MergeVisible(model, i, span, "Reject");
                    }

                    i = j;
                }
            }
            finally
            {
                model.EndUpdate();
            }
        }

        /// <summary>
        /// The height fits the largest count of non-deleted qualified peaks in any cell, plus two
        /// lines, at 14 per line plus 8 of padding, clamped to 40–120. For example, 3 peaks give 8
        /// + 5×14 = 78. With no peaks, two lines give 36, raised to 40. With 10 peaks the 176 is
        /// clamped to 120.
        /// </summary>
        private static double EstimateRowHeight(KeyReviewDatasetBuilder.KeyReviewDataset dataset)
        {
            const double lineHeight = 14d;
            const double chrome = 8d;

            int maxPeaks = dataset.Rows
                .SelectMany(r => r.CellsByBand)
                .Where(c => c is not null)
                .Select(c => c.QualifiedList.Count(q => !q.IsDeleted))
                .DefaultIfEmpty(0)
                .Max();

            int lines = Math.Max(2, maxPeaks + 2);
            return Math.Clamp(chrome + lines * lineHeight, 40d, 120d);
        }

        /// <summary>
        /// Builds six fixed columns, then the analyte-name fields, then one super-cell column per
        /// quant leaf. The quant keys use the format "D{band}.Q.{header}", and VisibleColumnOfLeaf
        /// and the super-cell key parser rely on that exact format.
        /// </summary>
        private List<FastColumnDefinition> BuildMatrixCatalog(KeyReviewDatasetBuilder.KeyReviewDataset dataset)
        {
            var catalog = new List<FastColumnDefinition>
            {
                Col(
                    "Group",
                    "Group",
                    90d,
                    r => (r as KeyReviewDatasetBuilder.KeyReviewRow)?.SumGroup),
                Col(
                    nameof(KeyReviewDatasetBuilder.KeyReviewRow.GroupSum),
                    "Group sum",
                    88d,
                    r => FormatConc((r as KeyReviewDatasetBuilder.KeyReviewRow)?.GroupSum),
                    HAlign.Right),
                Col(
                    "Analyte",
                    "Analyte",
                    140d,
                    r => (r as KeyReviewDatasetBuilder.KeyReviewRow)?.Compound),
                new()
                {
                    Key = new FastFieldKey("KeyReview", "Selected"),
                    Header = "Selected",
                    Width = 64d,
                    ValueType = typeof(bool),
                    IsEssential = true,
                    IsReadOnly = true,
                    Getter = r => r is KeyReviewDatasetBuilder.KeyReviewRow row && row.IsSelectedForGroupSum
                },
                new()
                {
                    Key = new FastFieldKey("KeyReview", "Reject"),
                    Header = "Reject",
                    Width = 56d,
                    ValueType = typeof(bool),
                    IsEssential = true,
                    IsReadOnly = false,
                    EditableIndicator = true,
                    Getter = r => r is KeyReviewDatasetBuilder.KeyReviewRow row && row.IsRejected,
                    Setter = (r, v) =>
                    {
                        if (r is not KeyReviewDatasetBuilder.KeyReviewRow row)
                        {
                            return;
                        }

                        // Any value other than boxed true counts as not rejected. Writing the
                        // current state again does nothing.
                        bool rejected = v is true;
                        if (row.IsRejected == rejected)
                        {
                            return;
                        }

                        SetRejectForSumGroup(row.SumGroup, rejected);
                    }
                },
                Col(
                    nameof(KeyReviewDatasetBuilder.KeyReviewRow.AcqKey),
                    "AcqKey",
                    72d,
                    r =>
                    {
                        if (r is not KeyReviewDatasetBuilder.KeyReviewRow row)
                        {
                            return null;
                        }

                        return KeyReviewDatasetBuilder.FormatAcqKeyColumn(row.AcqKey);
                    })
            };

            // Adds the method's analyte-name view fields, each reading the row's AnalyteName.
            catalog.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
                "AnalyteName",
                r => (r as KeyReviewDatasetBuilder.KeyReviewRow)?.AnalyteName));

            // The chosen (row, leaf) pairs are computed once per catalog, so each cell getter only
            // does a set lookup.
            var chosenCells = KeyReviewDatasetBuilder.UniqueChosenSuperCells(dataset);
            FastFieldSuperCellOptions superCellLayout = ResolveSuperCellLayout();
            // Non-quant leaves add no column.
            for (int i = 0; i < dataset.Leaves.Count; i++)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = dataset.Leaves[i];
                int bandIndex = leaf.BandIndex;
                KeyReviewDatasetBuilder.DilutionBand band = dataset.Bands[bandIndex];

                if (leaf.Kind != KeyReviewDatasetBuilder.LeafKind.Quant)
                {
                    continue;
                }

                string qntKey = leaf.QntKey;
                // Copies the loop index, because a C# for-loop variable is shared across
                // iterations and the getter would otherwise see the final value.
                int capturedLeaf = i;
                catalog.Add(new FastColumnDefinition
                {
                    Key = new FastFieldKey("KeyReview", $"D{bandIndex}.Q.{KeyReviewDatasetBuilder.FormatQntKeyHeader(qntKey)}"),
                    Header = KeyReviewDatasetBuilder.FormatQntKeyHeader(qntKey),
                    Width = 160d,
                    Tooltip = KeyReviewDatasetBuilder.DilutionExponentHeader(band.DilutionExponent),
                    ValueType = typeof(KeyReviewSuperCell),
                    IsEssential = true,
                    IsReadOnly = true,
                    Getter = r =>
                    {
                        // A record that is not a row still returns a super cell with the current
                        // layout, but with no result.
                        if (r is not KeyReviewDatasetBuilder.KeyReviewRow row)
                        {
                            return new KeyReviewSuperCell { Layout = superCellLayout };
                        }

                        // The result is looked up every time the getter runs, within this column's
                        // band, by the row's compound and acquisition key and by this column's qnt
                        // key.
                        Result? quant = KeyReviewDatasetBuilder.FindQuantResult(
                            dataset.Samples,
                            band,
                            row.Compound,
                            row.AcqKey,
                            qntKey);

                        return new KeyReviewSuperCell
                        {
                            Result = quant,
                            IsChosen = chosenCells.Contains((row, capturedLeaf)),
                            Layout = superCellLayout
                        };
                    }
                });
            }

            return catalog;
        }

        /// <summary>
        /// With a batch, the reject state is stored through SmpKeySumGroup, names are refreshed and
        /// the batch is marked changed, or nothing happens if nothing changed. Without a batch, the
        /// rows of the matching sum group in the source dataset are updated directly, group sums
        /// are recomputed and the view rebuilds.
        /// </summary>
        private void SetRejectForSumGroup(string sumGroup, bool rejected)
        {
            string? smpKey = _sourceDataset.SmpKey;
            Batch? batch = Valrebex.Core.Infrastructure.ApplicationContext.Batch;

            if (batch is not null)
            {
                bool changed = SmpKeySumGroup.SetRejected(batch.Data, smpKey, sumGroup, rejected);
                if (!changed)
                {
                    return;
                }

                KeyReviewDatasetBuilder.RefreshNameSelection(smpKey, batch.Samples);
                batch.Data.SetDataChanged(true);
                return;
            }

            // Rows are matched by sum group ignoring case, and rows already in the target state
            // are skipped, so an edit that changes nothing causes no rebuild.
            bool datasetChanged = false;
            foreach (KeyReviewDatasetBuilder.KeyReviewRow row in _sourceDataset.Rows)
            {
                if (!string.Equals(row.SumGroup, sumGroup, StringComparison.OrdinalIgnoreCase)
                    || row.IsRejected == rejected)
                {
                    continue;
                }

                row.IsRejected = rejected;
                datasetChanged = true;
            }

            if (!datasetChanged)
            {
                return;
            }

            KeyReviewDatasetBuilder.ApplyGroupSums(_sourceDataset.Rows, _sourceDataset.SmpKey);
            Rebuild();
        }

        /// <summary>
        /// Builds a read-only essential text column keyed under "KeyReview" with the given property
        /// name.
        /// </summary>
        private static FastColumnDefinition Col(
            string prop,
            string header,
            double width,
            Func<object?, object?> getter,
            HAlign? align = null)
            => new()
            {
                Key = new FastFieldKey("KeyReview", prop),
                Header = header,
                Width = width,
                Getter = getter,
                ValueType = typeof(string),
                IsEssential = true,
                IsReadOnly = true,
                ContentAlignment = align
            };

        /// <summary>
        /// Missing, NaN and infinite amounts show as blank. The format specifier is resolved from
        /// settings, with the raw setting as fallback, and the current culture is used.
        /// </summary>
        private static string? FormatConc(double? value)
        {
            if (value is not { } amount || !double.IsFinite(amount))
            {
                return null;
            }

            string spec = AppSettings.ResolveFormatSpecifier(AppSettings.Formats.FinalConcentration)
                          ?? AppSettings.Formats.FinalConcentration;
            return amount.ToString(spec, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Publishes what the current matrix cell points at. In a quant column it is that quant
        /// result. In a non-quant leaf column it is the band's cell, replaced by the row's chosen
        /// result, and the cursor jumps to the accepted column, when that cell is not accepted. In
        /// a fixed column it is the chosen result. The sample comes from the result, or else from
        /// the band's primary sample.
        /// </summary>
        private void PublishMatrixSelection()
        {
            if (_suspendPublish || _dataset.IsEmpty)
            {
                return;
            }

            int viewRow = MatrixGrid.Selection.Current.Row;
            int viewCol = MatrixGrid.Selection.Current.Column;
            // No current cell, for example after the selection is cleared, publishes nothing.
            if (viewRow < 0 || viewCol < 0)
            {
                return;
            }

            int modelRow = MatrixGrid.Model.ViewToModelRow(viewRow);
            if (modelRow < 0 || modelRow >= _dataset.Rows.Count)
            {
                return;
            }

            KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[modelRow];
            Valrebex.Core.Models.Run.Result? result = null;
            Valrebex.Core.Models.Run.Sample? selectedSample = null;
            int sampleIndex = -1;

            int leafIndex = LeafIndexFromVisibleColumn(viewCol);
            bool isQuantColumn = false;

            if (leafIndex >= 0 && leafIndex < _dataset.Leaves.Count)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
                KeyReviewDatasetBuilder.DilutionBand band = _dataset.Bands[leaf.BandIndex];
                // LeafIndexFromVisibleColumn matches by band and qnt key only, so the leaf kind
                // decides whether the result comes from a quant lookup or from the row's per-band
                // cell.
                isQuantColumn = leaf.Kind == KeyReviewDatasetBuilder.LeafKind.Quant;

                result = leaf.Kind == KeyReviewDatasetBuilder.LeafKind.Quant
                    ? KeyReviewDatasetBuilder.FindQuantResult(
                        _dataset.Samples,
                        band,
                        row.Compound,
                        row.AcqKey,
                        leaf.QntKey)
                    : leaf.BandIndex < row.CellsByBand.Length
                        ? row.CellsByBand[leaf.BandIndex]
                        : null;

                // The cursor is moved to the row's accepted column with publishing suppressed, and
                // the row's chosen result is published in place of the unaccepted cell.
                if (!isQuantColumn && !KeyReviewDatasetBuilder.IsAccepted(result))
                {
                    int acceptedCol = FindAcceptedSuperCellColumn(row);
                    // The cursor is not moved when no accepted column is visible or the cursor is
                    // already on it.
                    if (acceptedCol >= 0 && acceptedCol != viewCol)
                    {
                        _suspendPublish = true;
                        try
                        {
                            using (GridNavigationGate.SuppressPublish(MatrixGrid))
                            {
                                FastGridRowMap.SetCurrentModelRow(MatrixGrid, modelRow, acceptedCol);
                            }
                        }
                        finally
                        {
                            _suspendPublish = false;
                        }
                    }

                    result = row.ChosenResult;
                }

                // A result gives its own sample. Otherwise the band's primary sample is used when
                // its index is in range, so a blank band cell still focuses a sample.
                selectedSample = result?.Compound?.Sample;
                if (selectedSample is not null)
                {
                    sampleIndex = IndexOfSample(_dataset, selectedSample);
                }
                else if (band.PrimarySampleIndex >= 0 && band.PrimarySampleIndex < _dataset.Samples.Count)
                {
                    sampleIndex = band.PrimarySampleIndex;
                    selectedSample = _dataset.Samples[sampleIndex];
                }
            }
            else
            {
                // Fixed and analyte-name columns publish the row's chosen result and its sample.
                result = row.ChosenResult;
                selectedSample = result?.Compound?.Sample;
                if (selectedSample is not null)
                {
                    sampleIndex = IndexOfSample(_dataset, selectedSample);
                }
            }

            // Only quant columns pin the result and its peak. Other columns just publish.
            if (isQuantColumn && result is not null)
            {
                SelectQuantResult(result);
            }

            // Headers are redrawn only when the focused sample actually changes.
            if (sampleIndex != _focusedSampleIndex)
            {
                _focusedSampleIndex = sampleIndex;
                ApplyColumnHeaders(_dataset, _focusedSampleIndex);
            }

            // The result and sample go to the coordinators, the amount grid follows the row's sum
            // group, and the surface selection is published with the current column.
            PublishResult(result, selectedSample, row.Compound, row.AcqKey);
            SyncAmountSelection(row.SumGroup);
            PublishMatrixSurface(viewCol);
        }

        /// <summary>
        /// Publishes the grid and its current field to the shared surface selection. The field key
        /// is made canonical, and an out-of-range column sends null.
        /// </summary>
        private void PublishMatrixSurface(int viewCol)
        {
            FastFieldKey? currentField = viewCol >= 0 && viewCol < _visibleCatalog.Count
                ? RepeatingFieldExpansion.ToCanonical(_visibleCatalog[viewCol].Key)
                : null;
            FastSurfaceSelection.PublishGrid(
                Window.GetWindow(this),
                MatrixGrid,
                nameof(KeyReviewGridView),
                _matrixViewUserName,
                _matrixCatalog,
                currentField);
        }

        /// <summary>
        /// Does nothing without a service provider. The result is pinned unless it is already its
        /// candidate's selected result, and its peak is pinned when one can be resolved for the
        /// compound.
        /// </summary>
        private static void SelectQuantResult(Valrebex.Core.Models.Run.Result result)
        {
            ServiceProvider? services = ServiceProvider.TryCurrent;
            if (services is null)
            {
                return;
            }

            if (!ReferenceEquals(result.Candidate?.SelectedResult, result))
            {
                services.ResultSelectionService.Pin(result);
            }

            if (result.Compound is { } compound
                && ChromatogramPlotToolbarActions.TryGetResultPeak(compound, out Peak? peak)
                && peak is not null)
            {
                services.PeakSelectionService.Pin(peak, result);
            }
        }

        /// <summary>
        /// Matches by reference first, then by relative path ignoring case, so an equal sample from
        /// another object still finds its index. Returns -1 when nothing matches.
        /// </summary>
        private static int IndexOfSample(KeyReviewDatasetBuilder.KeyReviewDataset dataset, Sample sample)
        {
            for (int i = 0; i < dataset.Samples.Count; i++)
            {
                if (ReferenceEquals(dataset.Samples[i], sample)
                    || string.Equals(
                        dataset.Samples[i].RelativeFilePath,
                        sample.RelativeFilePath,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Moves the matrix to the row chosen for the current amount row's sum group, on the
        /// Analyte column (column 2 if Analyte is hidden), with publishing suppressed. Then it
        /// focuses the row's sample and publishes the chosen result.
        /// </summary>
        private void PublishAmountSelection()
        {
            if (_suspendPublish)
            {
                return;
            }

            if (FastGridRowMap.GetCurrentRecord<KeyReviewAmountView>(AmountGrid) is not { } amount)
            {
                return;
            }

            // The amount row's Compound holds the sum-group name, and the builder picks the matrix
            // row to navigate to for that group.
            int sourceRow = FindLargestContributorRowIndex(amount.Compound);
            if (sourceRow < 0 || sourceRow >= _dataset.Rows.Count)
            {
                return;
            }

            KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[sourceRow];
            _suspendPublish = true;
            try
            {
                using (GridNavigationGate.SuppressPublish(MatrixGrid))
                {
                    FastGridRowMap.SetCurrentModelRow(
                        MatrixGrid,
                        sourceRow,
                        VisibleColumnOf("Analyte", 2));
                }
            }
            finally
            {
                _suspendPublish = false;
            }

            Valrebex.Core.Models.Run.Result? result = row.ChosenResult;
            string? acqKey = row.AcqKey;
            // Without a chosen result, the sample comes from ResolveFallbackSample. No sample
            // gives index -1, which clears the focus.
            Sample? preferredSample = result?.Compound?.Sample ?? ResolveFallbackSample(row);
            int sampleIndex = preferredSample is null ? -1 : IndexOfSample(_dataset, preferredSample);
            if (sampleIndex != _focusedSampleIndex)
            {
                _focusedSampleIndex = sampleIndex;
                ApplyColumnHeaders(_dataset, _focusedSampleIndex);
            }

            PublishResult(result, preferredSample, row.Compound, acqKey);
        }

        /// <summary>
        /// Returns the matrix row index the builder picks for the sum group. Out-of-range values
        /// are rejected by the caller.
        /// </summary>
        private int FindLargestContributorRowIndex(string sumGroup)
        {
            return KeyReviewDatasetBuilder.FindAmountNavigationRowIndex(_dataset.Rows, sumGroup);
        }

        /// <summary>
        /// Tries the focused sample first, then the sample of the row's first per-band result that
        /// has one, then the dataset's first sample. Returns null only when the dataset has no
        /// samples.
        /// </summary>
        private Valrebex.Core.Models.Run.Sample? ResolveFallbackSample(KeyReviewDatasetBuilder.KeyReviewRow row)
        {
            if (_focusedSampleIndex >= 0 && _focusedSampleIndex < _dataset.Samples.Count)
            {
                return _dataset.Samples[_focusedSampleIndex];
            }

            foreach (Valrebex.Core.Models.Run.Result? cell in row.CellsByBand)
            {
                if (cell?.Compound?.Sample is { } sample)
                {
                    return sample;
                }
            }

            return _dataset.Samples.Count > 0 ? _dataset.Samples[0] : null;
        }

        /// <summary>
        /// With a result, its compound is published along with the result. Otherwise the compound
        /// is looked up in the sample by name and acquisition key, then by name alone, and
        /// published without a result. The sample is published separately whenever one is given,
        /// and both go through the grid's navigation gate.
        /// </summary>
        private void PublishResult(
            Valrebex.Core.Models.Run.Result? result,
            Valrebex.Core.Models.Run.Sample? sample,
            string? compoundName,
            string? acqKey)
        {
            GridNavigationGate.TryPublishResult(MatrixGrid, () =>
            {
                Valrebex.Core.Models.Run.Compound? compound = result?.Compound;
                if (compound is not null)
                {
                    AnalyteQuantSelectionCoordinator.Current.SetSelection(
                        this,
                        new HashSet<Valrebex.Core.Models.Run.Compound> { compound },
                        compound,
                        result);
                    return;
                }

                if (string.IsNullOrWhiteSpace(compoundName) || sample is null)
                {
                    return;
                }

                // A null acquisition key is treated as empty on both sides, so an analyte without
                // a key matches a row without one.
                Valrebex.Core.Models.Run.Compound? matched = sample.CompoundList.FirstOrDefault(c =>
                    !c.IsDeleted
                    && string.Equals(c.Analyte?.Name, compoundName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(c.Analyte?.AcqKey ?? string.Empty, acqKey ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                matched ??= sample.CompoundList.FirstOrDefault(c =>
                    !c.IsDeleted
                    && string.Equals(c.Analyte?.Name, compoundName, StringComparison.OrdinalIgnoreCase));
                if (matched is not null)
                {
                    AnalyteQuantSelectionCoordinator.Current.SetSelection(
                        this,
                        new HashSet<Valrebex.Core.Models.Run.Compound> { matched },
                        matched,
                        null);
                }
            });

            if (sample is not null)
            {
                GridNavigationGate.TryPublishSample(MatrixGrid, () =>
                {
                    SampleSelectionCoordinator.Current.SetSelection(
                        this,
                        new HashSet<Valrebex.Core.Models.Run.Sample> { sample },
                        sample);
                });
            }
        }

        /// <summary>
        /// Returns true only when the coordinator's analyte maps to a matrix row. The current cell
        /// moves there with publishing suppressed, then the amount grid follows the row's sum group
        /// and the focus follows the selection's sample.
        /// </summary>
        private bool TrySelectMatrixCellFromCoordinator()
        {
            if (_dataset.IsEmpty || _dataset.Rows.Count == 0)
            {
                return false;
            }

            if (AnalyteQuantSelectionCoordinator.Current.CurrentAnalyteQuant is not { } sel)
            {
                return false;
            }

            // Rows are matched by compound name and narrowed by the acquisition key that the
            // compound has in the selected sample.
            int modelRow = FindMatrixRowIndex(sel.CompoundName, sel.SampleRelativeFilePath);
            if (modelRow < 0)
            {
                return false;
            }

            int viewCol = ResolveMatrixColumnForSelection(sel, modelRow);
            _suspendPublish = true;
            try
            {
                using (GridNavigationGate.SuppressPublish(MatrixGrid))
                {
                    FastGridRowMap.SetCurrentModelRow(MatrixGrid, modelRow, viewCol);
                }

                KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[modelRow];
                SyncAmountSelection(row.SumGroup);

                int sampleIndex = IndexOfSamplePath(_dataset, sel.SampleRelativeFilePath);
                // An unknown sample path leaves the current focus unchanged instead of clearing
                // it.
                if (sampleIndex >= 0 && sampleIndex != _focusedSampleIndex)
                {
                    _focusedSampleIndex = sampleIndex;
                    ApplyColumnHeaders(_dataset, _focusedSampleIndex);
                }
            }
            finally
            {
                _suspendPublish = false;
            }

            return true;
        }

        /// <summary>
        /// Runs after a rebuild that moved the cursor. It publishes the quant result for the
        /// current column's leaf, or the row's chosen result when there is none. Without a current
        /// row nothing is published.
        /// </summary>
        private void PublishCurrentAnalyteAfterRebuild()
        {
            int viewRow = MatrixGrid.Selection.Current.Row;
            int viewCol = MatrixGrid.Selection.Current.Column;
            if (viewRow < 0)
            {
                return;
            }

            int modelRow = MatrixGrid.Model.ViewToModelRow(viewRow);
            if (modelRow < 0 || modelRow >= _dataset.Rows.Count)
            {
                return;
            }

            KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[modelRow];
            Valrebex.Core.Models.Run.Result? result = null;
            Valrebex.Core.Models.Run.Sample? selectedSample = null;

            int leafIndex = LeafIndexFromVisibleColumn(viewCol);
            if (leafIndex >= 0 && leafIndex < _dataset.Leaves.Count)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
                KeyReviewDatasetBuilder.DilutionBand band = _dataset.Bands[leaf.BandIndex];
                result = KeyReviewDatasetBuilder.FindQuantResult(
                    _dataset.Samples,
                    band,
                    row.Compound,
                    row.AcqKey,
                    leaf.QntKey);
            }

            result ??= row.ChosenResult;
            selectedSample = result?.Compound?.Sample;
            PublishResult(result, selectedSample, row.Compound, row.AcqKey);
        }

        /// <summary>
        /// Looks up the named compound in the selected sample to get its acquisition key, then
        /// returns the first row with that compound and key. Without a key, the first row with that
        /// compound is returned. If no row has that key, any row with the compound is used. Returns
        /// -1 when the compound is absent. For example, compound "X" with key "B", and rows X/A and
        /// X/B, gives X/B.
        /// </summary>
        private int FindMatrixRowIndex(string? compoundName, string? samplePath)
        {
            string analyteId = string.Empty;
            if (!string.IsNullOrWhiteSpace(samplePath))
            {
                foreach (Sample sample in _dataset.Samples)
                {
                    if (!string.Equals(sample.RelativeFilePath, samplePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    Analyte? analyte = sample.CompoundList
                        .FirstOrDefault(c => !c.IsDeleted
                                             && string.Equals(
                                                 c.Analyte?.Name,
                                                 compoundName,
                                                 StringComparison.OrdinalIgnoreCase))
                        ?.Analyte;
                    // Only the first sample with a matching path is examined. The loop stops
                    // whether or not the compound was found there.
                    if (analyte is null)
                    {
                        break;
                    }

                    analyteId = analyte.AcqKey?.Trim() ?? string.Empty;
                    break;
                }
            }

            for (int i = 0; i < _dataset.Rows.Count; i++)
            {
                KeyReviewDatasetBuilder.KeyReviewRow row = _dataset.Rows[i];
                if (!string.Equals(row.Compound, compoundName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(analyteId)
                    || string.Equals(row.AcqKey, analyteId, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            for (int i = 0; i < _dataset.Rows.Count; i++)
            {
                if (string.Equals(_dataset.Rows[i].Compound, compoundName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the visible column of the first non-quant leaf whose band cell in this row is
        /// accepted, or -1 when there is none. Leaves whose band index lies outside the row's cells
        /// are skipped.
        /// </summary>
        private int FindAcceptedSuperCellColumn(KeyReviewDatasetBuilder.KeyReviewRow row)
        {
            for (int leafIndex = 0; leafIndex < _dataset.Leaves.Count; leafIndex++)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
                if (leaf.Kind == KeyReviewDatasetBuilder.LeafKind.Quant)
                {
                    continue;
                }

                if (leaf.BandIndex < 0 || leaf.BandIndex >= row.CellsByBand.Length)
                {
                    continue;
                }

                if (!KeyReviewDatasetBuilder.IsAccepted(row.CellsByBand[leaf.BandIndex]))
                {
                    continue;
                }

                int viewCol = VisibleColumnOfLeaf(leafIndex);
                if (viewCol >= 0)
                {
                    return viewCol;
                }
            }

            return -1;
        }

        /// <summary>
        /// Tries, in order: a visible quant column with the selection's qnt key in a band
        /// containing the selected sample (any band when the sample is unknown); any visible quant
        /// column in such a band; the first visible super-cell column; and finally the Analyte
        /// column, or 2 if Analyte is hidden. Qnt keys are compared in canonical form, ignoring
        /// case.
        /// </summary>
        private int ResolveMatrixColumnForSelection(
            AnalyteQuantSelectionCoordinator.AnalyteQuantSelection sel,
            int modelRow)
        {
            int analyteCol = VisibleColumnOf("Analyte", 2);
            if (_dataset.Leaves.Count == 0)
            {
                return analyteCol;
            }

            int sampleIndex = IndexOfSamplePath(_dataset, sel.SampleRelativeFilePath);
            string canonicalQntKey = KeyReviewDatasetBuilder.CanonicalQntKey(sel.QntKey);
            for (int leafIndex = 0; leafIndex < _dataset.Leaves.Count; leafIndex++)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
                if (leaf.Kind != KeyReviewDatasetBuilder.LeafKind.Quant)
                {
                    continue;
                }

                if (!string.Equals(
                        KeyReviewDatasetBuilder.CanonicalQntKey(leaf.QntKey),
                        canonicalQntKey,
                        StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (sampleIndex >= 0
                    && !_dataset.Bands[leaf.BandIndex].ContainsSampleIndex(sampleIndex))
                {
                    continue;
                }

                int viewCol = VisibleColumnOfLeaf(leafIndex);
                if (viewCol >= 0)
                {
                    return viewCol;
                }
            }

            // The second pass runs only when the sample is known, and drops the qnt-key match.
            if (sampleIndex >= 0)
            {
                for (int leafIndex = 0; leafIndex < _dataset.Leaves.Count; leafIndex++)
                {
                    KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
                    if (leaf.Kind != KeyReviewDatasetBuilder.LeafKind.Quant)
                    {
                        continue;
                    }

                    if (!_dataset.Bands[leaf.BandIndex].ContainsSampleIndex(sampleIndex))
                    {
                        continue;
                    }

                    int viewCol = VisibleColumnOfLeaf(leafIndex);
                    if (viewCol >= 0)
                    {
                        return viewCol;
                    }
                }
            }

            int chosenOrQuantCol = FirstVisibleSuperCellColumn();
            if (chosenOrQuantCol < 0)
            {
                return analyteCol;
            }

            return chosenOrQuantCol;
        }

        /// <summary>
        /// Returns the index of the sample with the given relative path, ignoring case, or -1 for a
        /// blank or unknown path.
        /// </summary>
        private static int IndexOfSamplePath(KeyReviewDatasetBuilder.KeyReviewDataset dataset, string? samplePath)
        {
            if (string.IsNullOrWhiteSpace(samplePath))
            {
                return -1;
            }

            for (int i = 0; i < dataset.Samples.Count; i++)
            {
                if (string.Equals(
                        dataset.Samples[i].RelativeFilePath,
                        samplePath,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each accessor resolves the whole selection again, so a caller needing several parts
        /// should call GetMethodUpdateSelection once.
        /// </summary>
        internal HashSet<Analyte> GetSelectedAnalytes() => GetMethodUpdateSelection().Analytes;

        internal HashSet<Sample> GetSelectedSamples() => GetMethodUpdateSelection().Samples;

        internal HashSet<string> GetSelectedQntKeys() => GetMethodUpdateSelection().QntKeys;

        /// <summary>
        /// Combines the selected matrix cells with the method analytes of the active dock to
        /// resolve the analytes, samples and qnt keys to update.
        /// </summary>
        internal KeyReviewUpdateSelection GetMethodUpdateSelection()
        {
            return KeyReviewMethodUpdateSelection.Resolve(
                _dataset,
                EnumerateSelectedMatrixCells(),
                ActiveDockAnalyteSelection.GetAllMethodAnalytes());
        }

        /// <summary>
        /// Lazily yields each distinct (model row, logical column) pair in the selected ranges,
        /// skipping rows with no model row and out-of-range columns. If the ranges yield nothing,
        /// the current cell is used instead, with a negative column treated as 0. Logical columns
        /// keep their meaning when columns are hidden or reordered.
        /// </summary>
        private IEnumerable<(int ModelRow, int LogicalColumn)> EnumerateSelectedMatrixCells()
        {
            GridModel model = MatrixGrid.Model;
            var seen = new HashSet<(int Row, int Col)>();
            foreach (GridRange range in MatrixGrid.Selection.Ranges)
            {
                for (int viewRow = range.Top; viewRow <= range.Bottom; viewRow++)
                {
                    int modelRow = model.ViewToModelRow(viewRow);
                    if (modelRow < 0)
                    {
                        continue;
                    }

                    for (int col = range.Left; col <= range.Right; col++)
                    {
                        if (col < 0 || col >= model.ColumnCount)
                        {
                            continue;
                        }

                        int logical = ToLogicalColumn(col);
                        if (!seen.Add((modelRow, logical)))
                        {
                            continue;
                        }

                        yield return (modelRow, logical);
                    }
                }
            }

            if (seen.Count > 0)
            {
                yield break;
            }

            CellRef current = MatrixGrid.Selection.Current;
            if (current.Row < 0)
            {
                yield break;
            }

            int modelCurrent = model.ViewToModelRow(current.Row);
            if (modelCurrent >= 0)
            {
                yield return (modelCurrent, ToLogicalColumn(Math.Max(0, current.Column)));
            }
        }

        /// <summary>
        /// Expands the visible keys against the catalog in order, dropping duplicates. A stored
        /// super-cell key acts as a marker: all super-cell columns are appended after the other
        /// keys, in catalog order. For example, [Analyte, &lt;super cell&gt;, Group] gives Analyte,
        /// Group, then every quant column. Keys missing from the catalog are dropped, and an empty
        /// result falls back to the full catalog.
        /// </summary>
        private List<FastColumnDefinition> ResolveVisibleCatalog(List<FastColumnDefinition> catalog)
        {
            List<FastFieldKey> visibleKeys = _visibleKeys.Count > 0
                ? _visibleKeys
                : FastEssentials.KeyReview.ToList();

            var ordered = new List<FastFieldKey>();
            var seen = new HashSet<FastFieldKey>();
            bool useSuperCell = false;

            foreach (FastFieldKey stored in visibleKeys)
            {
                if (RepeatingFieldExpansion.IsKeyReviewSuperCellKey(stored))
                {
                    useSuperCell = true;
                    continue;
                }

                foreach (FastFieldKey expanded in RepeatingFieldExpansion.ExpandLayoutKey(stored, catalog))
                {
                    if (seen.Add(expanded))
                    {
                        ordered.Add(expanded);
                    }
                }
            }

            if (useSuperCell)
            {
                foreach (FastColumnDefinition column in catalog)
                {
                    if (RepeatingFieldExpansion.IsKeyReviewSuperCellKey(column.Key) && seen.Add(column.Key))
                    {
                        ordered.Add(column.Key);
                    }
                }
            }

            if (ordered.Count == 0)
            {
                ordered = catalog.Select(c => c.Key).ToList();
            }

            // ToDictionary throws on duplicate keys, so catalog keys must be unique. Two quant
            // leaves with the same band and formatted qnt key would collide.
            Dictionary<FastFieldKey, FastColumnDefinition> byKey = catalog.ToDictionary(c => c.Key);
            var resolved = new List<FastColumnDefinition>();
            foreach (FastFieldKey key in ordered)
            {
                if (byKey.TryGetValue(key, out FastColumnDefinition? column))
                {
                    resolved.Add(column);
                }
            }

            return resolved.Count > 0 ? resolved : catalog;
        }

        /// <summary>
        /// Returns a clone of the first stored super-cell options found on a super-cell column,
        /// with its segments ensured. Without any, the default options are returned.
        /// </summary>
        private FastFieldSuperCellOptions ResolveSuperCellLayout()
        {
            foreach ((FastFieldKey key, FastLayoutColumn column) in _matrixLayoutColumns)
            {
                if (column.SuperCell is not null
                    && RepeatingFieldExpansion.IsKeyReviewSuperCellKey(key))
                {
                    FastFieldSuperCellOptions layout = column.SuperCell.Clone();
                    layout.EnsureSegments();
                    return layout;
                }
            }

            return FastFieldSuperCellOptions.Defaults();
        }

        /// <summary>
        /// The record filter applies when either CurrentCompound or Selection is set. AllCompounds
        /// on its own leaves all rows.
        /// </summary>
        private bool RecordsFilterActive() => _overlay.CurrentCompound || _overlay.Selection;

        /// <summary>
        /// Drops rows failing the acquisition-key filter, then keeps only the rows of the current
        /// and selected compounds when the record filter is active. Group sums are recomputed only
        /// when the acquisition-key filter removed rows, so a name filter keeps the sums of whole
        /// groups. When no row is removed, the source instance itself is returned.
        /// </summary>
        private KeyReviewDatasetBuilder.KeyReviewDataset ApplyRecordFilter(
            KeyReviewDatasetBuilder.KeyReviewDataset source)
        {
            if (source.IsEmpty)
            {
                return source;
            }

            AcqKeyFilterCoordinator.EnsureInitialized();
            List<KeyReviewDatasetBuilder.KeyReviewRow> rows = source.Rows
                .Where(r => AcqKeyFilterCoordinator.PassesFilterKey(r.AcqKey))
                .ToList();

            bool sumsChanged = rows.Count != source.Rows.Count;

            if (RecordsFilterActive())
            {
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (_overlay.CurrentCompound
                    && AnalyteQuantSelectionCoordinator.Current.CurrentAnalyteQuant is { } anchor
                    && !string.IsNullOrWhiteSpace(anchor.CompoundName))
                {
                    names.Add(anchor.CompoundName);
                }

                if (_overlay.Selection)
                {
                    foreach ((string? _, string compoundName) in AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames)
                    {
                        if (!string.IsNullOrWhiteSpace(compoundName))
                        {
                            names.Add(compoundName);
                        }
                    }
                }

                // With no collected names the name filter is skipped. For example, CurrentCompound
                // with no current analyte shows every row.
                if (names.Count > 0)
                {
                    rows = rows
                        .Where(r => names.Contains(r.Compound))
                        .ToList();
                }
            }

            if (rows.Count == source.Rows.Count)
            {
                return source;
            }

            if (sumsChanged)
            {
                KeyReviewDatasetBuilder.ApplyGroupSums(rows, source.SmpKey);
            }

            // The concentration rows are rebuilt from the surviving rows. The new dataset shares
            // the source's samples, bands, quant keys and leaves, so leaf and band indices stay
            // valid.
            List<KeyReviewAmountView> amounts = KeyReviewDatasetBuilder.BuildConcentrationRows(rows);
            return new KeyReviewDatasetBuilder.KeyReviewDataset
            {
                SmpKey = source.SmpKey,
                Samples = source.Samples,
                Bands = source.Bands,
                QuantKeys = source.QuantKeys,
                Leaves = source.Leaves,
                Rows = rows,
                Amounts = amounts
            };
        }

        /// <summary>
        /// Merges only when the property's column is visible. Hidden columns are skipped.
        /// </summary>
        private void MergeVisible(GridModel model, int start, int span, string property)
        {
            int col = VisibleColumnOf(property);
            if (col >= 0)
            {
                model.AddMerge(start, col, span, 1);
            }
        }

        /// <summary>
        /// Returns the index of the first visible column whose property name matches exactly, or
        /// the fallback when none does.
        /// </summary>
        private int VisibleColumnOf(string property, int fallback = -1)
        {
            for (int i = 0; i < _visibleCatalog.Count; i++)
            {
                if (string.Equals(_visibleCatalog[i].Key.PropertyName, property, StringComparison.Ordinal))
                {
                    return i;
                }
            }

            return fallback;
        }

        /// <summary>
        /// Parses the band and qnt key from a super-cell column key and returns the first leaf with
        /// that band and an equal canonical qnt key, ignoring case. Non-super-cell and out-of-range
        /// columns give -1.
        /// </summary>
        private int LeafIndexFromVisibleColumn(int visibleCol)
        {
            if (visibleCol < 0 || visibleCol >= _visibleCatalog.Count)
            {
                return -1;
            }

            if (!RepeatingFieldExpansion.TryParseKeyReviewSuperCellColumn(
                    _visibleCatalog[visibleCol].Key,
                    out int bandIndex,
                    out string? qntKey))
            {
                return -1;
            }

            for (int i = 0; i < _dataset.Leaves.Count; i++)
            {
                KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[i];
                if (leaf.BandIndex == bandIndex
                    && string.Equals(
                        KeyReviewDatasetBuilder.CanonicalQntKey(leaf.QntKey),
                        KeyReviewDatasetBuilder.CanonicalQntKey(qntKey!),
                        StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Rebuilds the key in the same "D{band}.Q.{header}" format the catalog uses and returns
        /// its visible position, or -1 when the column is hidden or the leaf index is out of range.
        /// </summary>
        private int VisibleColumnOfLeaf(int leafIndex)
        {
            if (leafIndex < 0 || leafIndex >= _dataset.Leaves.Count)
            {
                return -1;
            }

            KeyReviewDatasetBuilder.KeyReviewLeafColumn leaf = _dataset.Leaves[leafIndex];
            var key = new FastFieldKey(
                "KeyReview",
                $"D{leaf.BandIndex}.Q.{KeyReviewDatasetBuilder.FormatQntKeyHeader(leaf.QntKey)}");
            for (int i = 0; i < _visibleCatalog.Count; i++)
            {
                if (_visibleCatalog[i].Key.Equals(key))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the first visible super-cell column, or -1 when none is visible.
        /// </summary>
        private int FirstVisibleSuperCellColumn()
        {
            for (int i = 0; i < _visibleCatalog.Count; i++)
            {
                if (RepeatingFieldExpansion.IsKeyReviewSuperCellKey(_visibleCatalog[i].Key))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Maps a visible column to a fixed logical index: Group 0, GroupSum 1, Analyte 2, Selected
        /// 3, Reject 4, AcqKey 5, and quant leaf n as 6 + n. For example, leaf 2 maps to 8.
        /// Analyte-name fields and out-of-range columns keep their visible index.
        /// </summary>
        private int ToLogicalColumn(int visibleCol)
        {
            int leaf = LeafIndexFromVisibleColumn(visibleCol);
            if (leaf >= 0)
            {
                return 6 + leaf;
            }

            if (visibleCol < 0 || visibleCol >= _visibleCatalog.Count)
            {
                return visibleCol;
            }

            return string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, "Group", StringComparison.Ordinal)
                ? 0
                : string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, nameof(KeyReviewDatasetBuilder.KeyReviewRow.GroupSum), StringComparison.Ordinal)
                    ? 1
                    : string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, "Analyte", StringComparison.Ordinal)
                        ? 2
                        : string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, "Selected", StringComparison.Ordinal)
                            ? 3
                            : string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, "Reject", StringComparison.Ordinal)
                                ? 4
                                : string.Equals(_visibleCatalog[visibleCol].Key.PropertyName, nameof(KeyReviewDatasetBuilder.KeyReviewRow.AcqKey), StringComparison.Ordinal)
                                    ? 5
                                    : visibleCol;
        }

        /// <summary>
        /// Selects and focuses the first amount row whose name equals the sum group, ignoring case,
        /// on column 0, with publishing suppressed so the amount handlers do not move the matrix
        /// back. When no row matches, the amount grid is left as it was.
        /// </summary>
        private void SyncAmountSelection(string? sumGroup)
        {
            _suspendPublish = true;
            try
            {
                for (int modelRow = 0; modelRow < _amountHost.Rows.Count; modelRow++)
                {
                    if (_amountHost.Rows[modelRow] is KeyReviewAmountView amount
                        && string.Equals(amount.Compound, sumGroup, StringComparison.OrdinalIgnoreCase))
                    {
                        FastGridRowMap.SelectModelRows(AmountGrid, [modelRow]);
                        FastGridRowMap.SetCurrentModelRow(AmountGrid, modelRow, 0);
                        return;
                    }
                }
            }
            finally
            {
                _suspendPublish = false;
            }
        }
    }
}
