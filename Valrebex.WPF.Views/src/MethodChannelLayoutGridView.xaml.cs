/*
 * WPF view that lists method data channels in a grid, either for the current analyte or for all
 * compounds, and lets the user add and remove rows locally before Accept writes them to the method
 * and re-analyzes the batch. Loaded and external events call ReloadRecords, which rebuilds _rows
 * through MethodChannelLayoutService, binds the unmarked rows to the FastGridHost, then refreshes
 * computed values on a background task. Add and Delete change only _rows and set _hasPendingEdits,
 * which blocks data- and compound-driven reloads so local edits survive until Accept or Refresh.
 * LoadViewSettings must run before the overlay and view user name are meaningful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Fast.Wpf;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Grid of method channels and detected channels by current analyte or all compounds.
    /// </summary>
    public partial class MethodChannelLayoutGridView : BaseView
    {
        private readonly FastGridHost _host;
        /// <summary>
        /// Holds every row, including existing channels marked for deletion; the grid shows only
        /// unmarked rows, while Accept still passes marked ones to ApplyToMethod.
        /// </summary>
        private readonly List<Services.MethodChannelLayoutRow> _rows = [];
        /// <summary>
        /// Replaced only through ApplyToolBarOverlay with a clone; AllCompounds chooses the row
        /// scope and PendingDataAnalytes is passed to BuildRows.
        /// </summary>
        private GridToolBarOverlaySettings _overlay = new();
        /// <summary>
        /// Set by Add and Delete, cleared by Refresh and a successful Accept; while true,
        /// DataChanged and CompoundSelectionChanged skip reloading so unsaved rows are not
        /// replaced.
        /// </summary>
        private bool _hasPendingEdits;
        /// <summary>
        /// Guards Accept against re-entry and suppresses event-driven reloads while the batch is
        /// being processed.
        /// </summary>
        private bool _acceptInProgress;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; this limits the
        /// automatic reload to the first time.
        /// </summary>
        private bool _initialLoadDone;

        public MethodChannelLayoutGridView()
            : this(string.Empty)
        {
        }

        public MethodChannelLayoutGridView(string title)
            : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            _host = new FastGridHost(
                GridControl,
                "MethodChannelLayoutGridView",
                FastMethodChannelLayoutCatalog.Create(),
                () => Window.GetWindow(this),
                title);

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Channels";
            ToolBarHost.Strip.HeaderFallback = "Channels";
            ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add a data channel row for the current analyte", Add);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Remove selected rows (method channels deleted on Accept)", Delete);
            ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Reload channels from method and selected samples", Refresh);
            ToolBarHost.Strip.AddIcon("\uE73E", "ToolBar.Accept", "Save channel choices to the method, then run Get signals analysis", Accept);

            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            // Unloaded drops the subscription so the static event does not keep calling into a
            // detached view.
            Unloaded += (_, _) => FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;

            Loaded += (_, _) =>
            {
                // Removing before adding keeps exactly one subscription, since the constructor
                // already subscribed before the first Loaded.
                FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
                FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
                if (_initialLoadDone)
                    return;
                _initialLoadDone = true;
                ReloadRecords();
            };
        }

        /// <summary>
        /// Runs only while loaded; reloads the stored overlay for this view's user name and
        /// rebuilds the rows with the new scope, even when edits are pending.
        /// </summary>
        private void OnOverlaySettingsChanged()
        {
            if (!IsLoaded)
                return;

            if (FastToolbarOverlayStore.TryLoad(_host.ViewUserName, nameof(MethodChannelLayoutGridView), out GridToolBarOverlaySettings settings)
                && settings != null)
            {
                ApplyToolBarOverlay(settings);
                ReloadRecords();
            }
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the class name, so the layout and overlay are stored
            // under one key either way.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(MethodChannelLayoutGridView) : settingsPrefix);
            _host.LoadLayout();
            GridToolBarOverlaySettings overlay = null;
            if (FastToolbarOverlayStore.TryLoad(_host.ViewUserName, nameof(MethodChannelLayoutGridView), out GridToolBarOverlaySettings loaded))
                overlay = loaded;
            // Without a stored overlay, or with a stored null, the view starts in current-compound
            // mode.
            overlay ??= new GridToolBarOverlaySettings { CurrentCompound = true };
            ApplyToolBarOverlay(overlay);
            ToolBarHost.Initialize(_host.ViewUserName, nameof(MethodChannelLayoutGridView), null);
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(MethodChannelLayoutGridView) : newTitle);
        }

        public override void SaveViewSettings()
        {
            // Stores the overlay under the same user name and view keys that LoadViewSettings and
            // OnOverlaySettingsChanged read.
            _host.SaveLayout(null);
            FastToolbarOverlayStore.Save(
                _host.ViewUserName,
                nameof(MethodChannelLayoutGridView),
                CaptureToolBarOverlay());
        }

        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                // Clearing the cache on subscribe makes the next build read channel data fresh
                // rather than reuse earlier results.
                Services.SignalChoiceService.ClearDataMethodCache();
                SampleSelectionCoordinator.Current.SelectionChanged += SampleSelectionChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged += CompoundSelectionChanged;
                // The batch data event is hooked only if a batch exists at this moment.
                if (ApplicationContext.Batch != null)
                    ApplicationContext.Batch.Data.DataChanged += DataChanged;
            }
            else
            {
                SampleSelectionCoordinator.Current.SelectionChanged -= SampleSelectionChanged;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= CompoundSelectionChanged;
                if (ApplicationContext.Batch != null)
                    ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            }
        }

        internal void RefreshAfterItemColorsChanged() => GridControl.Refresh();

        private void DataChanged(object sender)
        {
            // Ignores changes raised by this view itself.
            if (sender == this)
                return;
            if (_acceptInProgress || _hasPendingEdits || !IsLoaded)
                return;
            ReloadRecords();
        }

        /// <summary>
        /// Sample selection only recomputes values on the existing rows without rebuilding them, so
        /// it runs even with pending edits.
        /// </summary>
        private void SampleSelectionChanged(object sender, EventArgs e)
        {
            if (!IsLoaded)
                return;
            RefreshComputedValues();
        }

        /// <summary>
        /// Rows depend on the current analyte, so a compound change rebuilds them, unless edits are
        /// pending or Accept is running.
        /// </summary>
        private void CompoundSelectionChanged(object sender, EventArgs e)
        {
            if (!IsLoaded || _acceptInProgress || _hasPendingEdits)
                return;
            ReloadRecords();
        }

        private void ReloadRecords()
        {
            if (!IsLoaded)
                return;

            // With no batch the grid is emptied rather than left showing old rows.
            if (ApplicationContext.Batch == null)
            {
                _rows.Clear();
                BindGridRecords();
                return;
            }

            Valrebex.Core.Models.Method.Method method = BatchMethod.GetMethod(ApplicationContext.Batch);
            var samples = BatchSampleSelection.ResolveFromCoordinator(requireNonEmptySignals: true);
            bool allCompounds = _overlay.AllCompounds;
            // In all-compounds mode the analyte name is null, and BuildRows is told to include
            // every compound.
            string analyteName = allCompounds ? null : ResolveCurrentAnalyteName();
            var rows = Services.MethodChannelLayoutService.BuildRows(
                method,
                analyteName,
                allCompounds,
                samples,
                Services.ServiceProvider.Current.DataProviderRegistry,
                Services.ServiceProvider.Current.MethodImporterRegistry,
                _overlay.PendingDataAnalytes,
                false);
            _rows.Clear();
            _rows.AddRange(rows);
            BindGridRecords();
            // The background task works on a copy of the list so UI-thread changes to _rows cannot
            // disturb its enumeration; the row objects are shared, so computed values appear in
            // the bound rows.
            var rowSnapshot = _rows.ToList();
            Task.Run(() =>
            {
                // Samples are resolved again inside the task; any failure is swallowed, leaving
                // rows shown without computed values.
                try
                {
                    var refreshSamples = BatchSampleSelection.ResolveFromCoordinator(requireNonEmptySignals: true);
                    Services.MethodChannelLayoutService.RefreshComputedValues(
                        rowSnapshot,
                        refreshSamples,
                        Services.ServiceProvider.Current.DataProviderRegistry,
                        method,
                        Services.ServiceProvider.Current.MethodImporterRegistry);
                    // Grid refresh must happen on the UI thread, so it is marshalled through the
                    // dispatcher.
                    Dispatcher.Invoke(() => GridControl.Refresh());
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Prefers the coordinator's current compound name; otherwise takes the first non-deleted
        /// analyte by name, ignoring case, for example "Arsenic" from "benzene", "Arsenic" and a
        /// deleted "Aluminium", or null when no method is loaded.
        /// </summary>
        private static string ResolveCurrentAnalyteName()
        {
            var current = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            if (!string.IsNullOrWhiteSpace(current?.Item2))
                return current.Value.Item2;

            var method = BatchMethod.GetMethod(ApplicationContext.Batch);
            if (method == null)
                return null;

            return method.AnalyteList
                .Where(a => !a.IsDeleted)
                .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
                .Select(a => a.Name)
                .FirstOrDefault();
        }

        private void BindGridRecords()
        {
            if (!IsLoaded)
                return;
            // Marked rows are hidden from the grid but kept in _rows for Accept.
            _host.SetRows(_rows.Where(r => !r.IsMarkedForDeletion));
            GridControl.Refresh();
        }

        /// <summary>
        /// Synchronous counterpart of the background pass in ReloadRecords, run on the UI thread
        /// against the live rows.
        /// </summary>
        private void RefreshComputedValues()
        {
            if (_rows.Count == 0)
                return;

            var samples = BatchSampleSelection.ResolveFromCoordinator(requireNonEmptySignals: true);
            var method = BatchMethod.GetMethod(ApplicationContext.Batch);
            Services.MethodChannelLayoutService.RefreshComputedValues(
                _rows,
                samples,
                Services.ServiceProvider.Current.DataProviderRegistry,
                method,
                Services.ServiceProvider.Current.MethodImporterRegistry);
            GridControl.Refresh();
        }

        private void Refresh()
        {
            Services.SignalChoiceService.ClearDataMethodCache();
            // The flag is cleared first because the rebuild replaces _rows and discards any
            // unsaved rows or deletion marks.
            _hasPendingEdits = false;
            ReloadRecords();
        }

        private List<Services.MethodChannelLayoutRow> GetSelectedRows() =>
            FastGridRowMap.EnumerateSelectedRecords<Services.MethodChannelLayoutRow>(GridControl).ToList();

        private static HashSet<Analyte> ResolveAnalytes()
        {
            var method = BatchMethod.GetMethod(ApplicationContext.Batch);
            // HashSet order is not sorted, so Add sorts when it needs a stable fallback.
            if (method == null)
                return [];
            return method.AnalyteList.Where(a => !a.IsDeleted).ToHashSet();
        }

        private void Add()
        {
            // Defaults to the analyte of the first selected row, then in current-analyte mode to
            // the current analyte, otherwise to the first non-deleted analyte by name, ignoring case.
            string currentName = _overlay.AllCompounds ? null : ResolveCurrentAnalyteName();
            var defaultAnalyte = GetSelectedRows().FirstOrDefault()?.Inner.Analyte
                ?? ResolveAnalytes().FirstOrDefault(a => currentName != null && string.Equals(a.Name, currentName, StringComparison.OrdinalIgnoreCase))
                ?? ResolveAnalytes().OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
            var analyte = defaultAnalyte;
            if (analyte == null)
            {
                WpfMessageBox.Show(Window.GetWindow(this), "Add an analyte to the method first.", "Channels");
                return;
            }

            // The new row lives only in _rows until Accept writes it to the method.
            var row = Services.SignalChoiceService.CreateBlankDataRow(analyte);
            _rows.Add(new Services.MethodChannelLayoutRow { Inner = row });
            _hasPendingEdits = true;
            BindGridRecords();
        }

        private void Delete()
        {
            var selected = GetSelectedRows();
            if (selected.Count == 0)
            {
                WpfMessageBox.Show(Window.GetWindow(this), "Select one or more channel rows to delete.", "Channels");
                return;
            }

            // Names are collected case-insensitively so promotion runs once per analyte even when
            // several of its quantifier rows are selected.
            var quantifierAnalytes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in selected)
            {
                // Rows not from an existing method channel have nothing to delete in the method,
                // so they are dropped at once; existing channels are only marked so ApplyToMethod
                // can remove them.
                if (row.Source != Services.SignalChoiceSource.ExistingChannel)
                {
                    _rows.Remove(row);
                }
                else
                {
                    if (row.IsQuantifier)
                        quantifierAnalytes.Add(row.AnalyteName);
                    row.IsMarkedForDeletion = true;
                    _hasPendingEdits = true;
                }
            }

            foreach (var analyteName in quantifierAnalytes)
                Services.SignalChoiceService.PromoteQualifierAfterQuantifierRemoved(_rows.Select(r => r.Inner), analyteName);
            BindGridRecords();
        }

        private void Accept()
        {
            if (_acceptInProgress)
                return;
            // With no rows there is nothing to apply and no analysis is started.
            if (_rows.Count == 0)
                return;

            Window owner = Window.GetWindow(this);
            Valrebex.Core.Models.Method.Method method = BatchMethod.GetMethod(ApplicationContext.Batch);
            if (method == null)
            {
                WpfMessageBox.Show(owner, "No method is loaded.", "Channels");
                return;
            }

            // A non-empty message means the method was not accepted; rows, marks and flags stay as
            // they are so the user can correct them.
            string error = Services.SignalChoiceService.ApplyToMethod(
                _rows.Select(r => r.Inner).ToList(),
                method,
                Services.ServiceProvider.Current.ModelFactory);
            if (!string.IsNullOrWhiteSpace(error))
            {
                WpfMessageBox.Show(owner, error, "Channels", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _hasPendingEdits = false;
            // Marked rows are dropped only after a successful apply.
            _rows.RemoveAll(r => r.IsMarkedForDeletion);

            BeginAcceptBusy(owner);
            try
            {
                RunGetSignalsAnalysisBlocking();
                ReloadRecords();
                // Waiting at ApplicationIdle lets queued higher-priority dispatcher work, such as
                // rebinding and rendering the reloaded grid, run before the modal message box
                // opens.
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                WpfMessageBox.Show(owner, "Channel choices saved to the method and the batch was re-analyzed from Get signals.", "Channels");
            }
            finally
            {
                EndAcceptBusy(owner);
            }
        }

        /// <summary>
        /// Cloning on both capture and apply means neither the store nor a caller ever shares the
        /// instance held in _overlay.
        /// </summary>
        private GridToolBarOverlaySettings CaptureToolBarOverlay() => FastOverlayOptionCatalog.Clone(_overlay);

        private void ApplyToolBarOverlay(GridToolBarOverlaySettings settings)
        {
            _overlay = FastOverlayOptionCatalog.Clone(settings);
        }

        private void BeginAcceptBusy(Window owner)
        {
            _acceptInProgress = true;
            ToolBarHost.IsEnabled = false;
            GridControl.IsHitTestVisible = false;
            Mouse.OverrideCursor = Cursors.Wait;
            owner?.IsEnabled = false;
            // An empty Background-priority invoke lets queued render work run so the disabled UI
            // and wait cursor show before the blocking work starts.
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void EndAcceptBusy(Window owner)
        {
            _acceptInProgress = false;
            ToolBarHost.IsEnabled = true;
            GridControl.IsHitTestVisible = true;
            Mouse.OverrideCursor = null;
            owner?.IsEnabled = true;
        }

        /// <summary>
        /// Blocks the UI thread until Get signals analysis finishes, pumping the dispatcher so the
        /// window keeps repainting.
        /// </summary>
        private void RunGetSignalsAnalysisBlocking()
        {
            // When the coordinator accepts the request, this method only pumps the dispatcher five
            // times with 20 ms pauses, about 100 ms, and waits on no task of its own.
            if (Services.BatchAnalysisCoordinator.TryRequest(
                    "Getting signals and analyzing batch...",
                    Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis))
            {
                for (int i = 0; i < 5; i++)
                {
                    Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
                    System.Threading.Thread.Sleep(20);
                }
                return;
            }

            // Otherwise only the processing steps of the Get signals pipeline are run directly on
            // a background task over all batch samples.
            var steps = Services.Interfaces.BatchProcessingPipelines.ProcessingStepsOnly(
                Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis);
            Exception backgroundException = null;
            var task = Task.Run(() =>
            {
                try
                {
                    Services.ServiceProvider.Current.BatchProcessingService.ProcessBatch(
                        ApplicationContext.Batch.Samples,
                        steps);
                }
                catch (Exception ex)
                {
                    backgroundException = ex;
                }
            });
            // Each pass handles pending UI work, then waits up to 40 ms; Wait returns true once
            // the task ends and the loop exits.
            while (!task.IsCompleted)
            {
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
                if (task.Wait(40))
                    break;
            }

            // Rethrowing through ExceptionDispatchInfo raises the background failure on the UI
            // thread with its original stack trace.
            if (backgroundException != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(backgroundException).Throw();
        }
    }
}
