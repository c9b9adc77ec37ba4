/*
 * Edits a working list of signal-channel rows that assign quantifier and qualifier channels per
 * analyte, then writes them to the batch method and re-runs the Get signals analysis.
 * ReloadRecords rebuilds the rows through SignalChoiceService from three inputs: the method, the
 * samples picked in the selection coordinator, and an analyte scope taken from the toolbar
 * overlay. Add and Delete change only the local list and set a pending flag. While that flag is
 * set, data and compound notifications skip rebuilding, so unsaved edits survive. Accept applies
 * the rows, locks the UI, runs the analysis on a worker thread while pumping the dispatcher, then
 * reloads. The overlay is kept as a private clone, loaded and saved per view-user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Fast.Grid;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views;

/// <summary>Method ▸ Signal choice — quantifier/qualifier assignment by data file.</summary>
public partial class SignalChoiceGridView : BaseView
{
    private readonly FastGridHost _host;
    /// <summary>
    /// Working copy of all rows. Method rows marked for deletion stay here, hidden from the grid,
    /// until Accept succeeds.
    /// </summary>
    private readonly List<SignalChoiceRow> _rows = [];
    /// <summary>
    /// Set by Add and by marking method rows; cleared only after ApplyToMethod succeeds.
    /// </summary>
    private bool _hasPendingEdits;
    /// <summary>
    /// True only between BeginAcceptBusy and EndAcceptBusy; blocks re-entering Accept and
    /// event-driven reloads.
    /// </summary>
    private bool _acceptInProgress;
    /// <summary>
    /// Makes only the first Loaded build rows; later Loaded events only re-subscribe the overlay
    /// handler.
    /// </summary>
    private bool _initialLoadDone;
    /// <summary>
    /// Decides which analytes ReloadRecords includes; replaced by a clone on every apply, so
    /// outside changes to the source settings do not leak in.
    /// </summary>
    private GridToolBarOverlaySettings _overlay = new();

    public SignalChoiceGridView()
        : this(string.Empty)
    {
    }

    public SignalChoiceGridView(string title)
        : base(title)
    {
        FastAppServices.Initialize();
        InitializeComponent();
        _host = new FastGridHost(
            GridControl,
            nameof(SignalChoiceGridView),
            FastSignalChoiceCatalog.Create(),
            () => Window.GetWindow(this),
            title);
        FastAppServices.Attach(ToolBarHost.Strip);
        ToolBarHost.Strip.HeaderKey = "ToolBar.ChannelChoice";
        ToolBarHost.Strip.HeaderFallback = "Channel choice";
        ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add a data channel row for the selected analyte (reference only, not saved to method)", Add);
        ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Remove selected rows from the grid (method channels deleted on save)", Delete);
        ToolBarHost.Strip.AddIcon("\uE73E", "ToolBar.Accept", "Save channel choices to the method, then run Get signals analysis on the batch", Accept);
        FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
        // Unloaded unsubscribes; Loaded removes before adding, so a view that is unloaded and
        // loaded again holds exactly one subscription.
        Unloaded += (_, _) => FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
        Loaded += (_, _) =>
        {
            FastSurfaceSelection.OverlaySettingsChanged -= OnOverlaySettingsChanged;
            FastSurfaceSelection.OverlaySettingsChanged += OnOverlaySettingsChanged;
            if (_initialLoadDone)
                return;
            _initialLoadDone = true;
            ReloadRecords();
        };
    }

    private void OnOverlaySettingsChanged()
    {
        if (!IsLoaded)
            return;

        // A failed or null load keeps the current overlay and rows unchanged.
        if (!FastToolbarOverlayStore.TryLoad(_host.ViewUserName, nameof(SignalChoiceGridView), out GridToolBarOverlaySettings settings) || settings is null)
            return;

        ApplyToolBarOverlay(settings);
        ReloadRecords();
    }

    public override void LoadViewSettings(string settingsPrefix)
    {
        _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(SignalChoiceGridView) : settingsPrefix);
        _host.LoadLayout();
        GridToolBarOverlaySettings? overlay = null;
        if (FastToolbarOverlayStore.TryLoad(_host.ViewUserName, nameof(SignalChoiceGridView), out GridToolBarOverlaySettings loadedOverlay))
            overlay = loadedOverlay;
        // With no saved overlay, the scope defaults to the current compound only.
        overlay ??= new GridToolBarOverlaySettings { CurrentCompound = true };
        ApplyToolBarOverlay(overlay);
        ToolBarHost.Initialize(_host.ViewUserName, nameof(SignalChoiceGridView));
    }

    public override void RenameViewSettings(string oldTitle, string newTitle)
        => _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(SignalChoiceGridView) : newTitle);

    public void ApplyChannelChoiceTaskFields()
        => _host.ResetToEssentials();

    public override void SaveViewSettings()
    {
        _host.SaveLayout(null);
        // Saved under the same view-user name and view key that LoadViewSettings reads back.
        FastToolbarOverlayStore.Save(_host.ViewUserName, nameof(SignalChoiceGridView), CaptureToolBarOverlay());
    }

    public override void SubscribeEvents(bool add)
    {
        // Without a batch, nothing is subscribed or unsubscribed.
        if (ApplicationContext.Batch is null)
            return;
        if (add)
        {
            Services.SignalChoiceService.ClearDataMethodCache();
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
            SampleSelectionCoordinator.Current.SelectionChanged += SampleSelectionChanged;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged += CompoundSelectionChanged;
        }
        else
        {
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            SampleSelectionCoordinator.Current.SelectionChanged -= SampleSelectionChanged;
            AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= CompoundSelectionChanged;
        }
    }

    internal void RefreshAfterItemColorsChanged()
        => GridControl.Refresh();

    private void DataChanged(object sender)
    {
        // Ignores the notification this view raises after its own analysis, since Accept already
        // reloads afterwards.
        if (ReferenceEquals(sender, this))
            return;
        if (_acceptInProgress)
            return;
        // A rebuild would replace _rows and discard unsaved added rows and deletion marks.
        if (_hasPendingEdits)
            return;
        if (!IsLoaded)
            return;
        ReloadRecords();
    }

    private void SampleSelectionChanged(object? sender, EventArgs e)
    {
        if (!GridNavigationGate.CanFollowSample(sender, this, GridControl))
            return;
        if (!IsLoaded)
            return;
        // Only recomputes values on the existing rows, so pending edits survive a sample change.
        RefreshComputedValues();
    }

    private void CompoundSelectionChanged(object? sender, EventArgs e)
    {
        if (!GridNavigationGate.CanFollowResult(sender, this, GridControl))
            return;
        if (!IsLoaded || _acceptInProgress || _hasPendingEdits)
            return;
        // Rebuilds because the analyte scope can depend on the current or selected compounds.
        ReloadRecords();
    }

    private void ReloadRecords()
    {
        if (!IsLoaded)
            return;

        if (ApplicationContext.Batch is null)
        {
            _rows.Clear();
            BindGridRecords();
            return;
        }

        Method? method = BatchMethod.GetMethod(ApplicationContext.Batch);
        var samples = BatchSampleSelection.ResolveFromCoordinator(true);

        (HashSet<string>? analyteScope, bool pendingOnly) = ResolveAnalyteScope();

        IReadOnlyList<SignalChoiceRow> built = SignalChoiceService.BuildRows(
            method,
            analyteScope,
            samples,
            ServiceProvider.Current.DataProviderRegistry,
            ServiceProvider.Current.MethodImporterRegistry,
            _overlay.PendingDataAnalytes,
            pendingOnly,
            true);
        _rows.Clear();
        _rows.AddRange(built);
        BindGridRecords();
    }

    private void BindGridRecords()
    {
        if (!IsLoaded)
            return;
        // Rows marked for deletion are hidden but kept in _rows so ApplyToMethod can still see
        // them.
        _host.SetRows(_rows.Where(r => !r.IsMarkedForDeletion));
        GridControl.Refresh();
    }

    private void RefreshComputedValues()
    {
        if (_rows.Count == 0)
            return;
        var samples = BatchSampleSelection.ResolveFromCoordinator(true);
        SignalChoiceService.RefreshComputedValues(_rows, samples, ServiceProvider.Current.DataProviderRegistry);
        GridControl.Refresh();
    }

    /// <summary>
    /// Analyte scope from the overlay options. Returns <c>null</c> for all analytes.
    /// </summary>
    private (HashSet<string>? AnalyteScope, bool PendingOnly) ResolveAnalyteScope()
    {
        // Cases in order: pending-data analytes alone means all analytes limited to pending ones;
        // no scope option means all analytes; AllCompounds overrides the other options; otherwise
        // the scope is the named compounds.
        if (_overlay.PendingDataAnalytes && !_overlay.AllCompounds && !_overlay.CurrentCompound && !_overlay.Selection)
            return (null, true);
        if (!_overlay.AllCompounds && !_overlay.CurrentCompound && !_overlay.Selection)
            return (null, false);
        if (_overlay.AllCompounds)
            return (null, false);

        // Example: current ("x", "Caffeine") plus selected "caffeine" and "Lead" gives {Caffeine,
        // Lead}. If no names resolve, the result is an empty set, not null.
        HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);
        if (_overlay.CurrentCompound)
        {
            (string, string)? current = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
            // Item2 of the current pair is the analyte name used for scoping.
            if (!string.IsNullOrWhiteSpace(current?.Item2))
                names.Add(current.Value.Item2);
        }
        if (_overlay.Selection)
        {
            foreach ((string _, string analyte) in AnalyteQuantSelectionCoordinator.Current.SelectedCompoundNames)
            {
                if (!string.IsNullOrWhiteSpace(analyte))
                    names.Add(analyte);
            }
        }
        return (names, false);
    }

    private static HashSet<Analyte> ResolveAnalytes()
    {
        Method? method = BatchMethod.GetMethod(ApplicationContext.Batch);
        return method is null
            ? []
            : method.AnalyteList.Where(a => !a.IsDeleted).ToHashSet();
    }

    private List<SignalChoiceRow> GetSelectedRows()
        => FastGridRowMap.EnumerateSelectedRecords<SignalChoiceRow>(GridControl).ToList();

    private void Add()
    {
        // Uses the first selected row's analyte, or else the alphabetically first non-deleted
        // analyte of the method.
        Analyte? type = GetSelectedRows().FirstOrDefault()?.Analyte
            ?? ResolveAnalytes().OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
        if (type is null)
        {
            WpfMessageBox.Show(Window.GetWindow(this), "Add an analyte to the method first.", "Channel choice", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            return;
        }

        SignalChoiceRow row = SignalChoiceService.CreateBlankDataRow(type);
        _rows.Add(row);
        // Set so that reload events do not drop the new, unsaved row.
        _hasPendingEdits = true;
        BindGridRecords();
    }

    private void Delete()
    {
        List<SignalChoiceRow> selected = GetSelectedRows();
        if (selected.Count == 0)
        {
            WpfMessageBox.Show(Window.GetWindow(this), "Select one or more channel rows to delete.", "Channel choice", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            return;
        }

        HashSet<string> affectedAnalytes = new(StringComparer.OrdinalIgnoreCase);
        foreach (SignalChoiceRow row in selected)
        {
            // Method-sourced rows are only marked, so their channels are removed at Accept. Other
            // rows leave the list at once.
            if (row.Source == SignalChoiceSource.Method)
            {
                // Each analyte is collected once, even when several of its quantifier rows are
                // selected, and its qualifier is promoted after the loop.
                if (row.IsQuantifier)
                    affectedAnalytes.Add(row.AnalyteName);
                row.IsMarkedForDeletion = true;
                _hasPendingEdits = true;
            }
            else
                _rows.Remove(row);
        }

        foreach (string analyteName in affectedAnalytes)
            SignalChoiceService.PromoteQualifierAfterQuantifierRemoved(_rows, analyteName);

        BindGridRecords();
    }

    private void Accept()
    {
        if (_acceptInProgress)
            return;
        if (_rows.Count == 0)
            return;

        Window? owner = Window.GetWindow(this);
        Method? method = BatchMethod.GetMethod(ApplicationContext.Batch);
        if (method is null)
        {
            WpfMessageBox.Show(owner, "No method is loaded.", "Channel choice", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
            return;
        }

        // A non-empty error aborts before any local state changes, so pending edits and deletion
        // marks remain for the user to correct.
        string? error = SignalChoiceService.ApplyToMethod(_rows, method, ServiceProvider.Current.ModelFactory);
        if (!string.IsNullOrWhiteSpace(error))
        {
            WpfMessageBox.Show(owner, error, "Channel choice", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
            return;
        }

        // The method now reflects the edits, so the pending flag and the marked rows are dropped.
        _hasPendingEdits = false;
        _rows.RemoveAll(r => r.IsMarkedForDeletion);
        // The finally block restores the UI even if the analysis throws; the exception still
        // propagates afterwards.
        BeginAcceptBusy(owner);
        try
        {
            RunGetSignalsAnalysisBlocking();
            // ReloadRecords does not check _acceptInProgress, so it rebuilds here from the updated
            // method.
            ReloadRecords();
            // The empty ApplicationIdle invoke lets the rebuilt grid render before the modal
            // message box opens.
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            WpfMessageBox.Show(
                owner,
                "Channel choices saved to the method and the batch was re-analyzed from Get signals.",
                "Channel choice",
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                MessageBoxResult.None);
        }
        finally
        {
            EndAcceptBusy(owner);
        }
    }

    private GridToolBarOverlaySettings CaptureToolBarOverlay()
        => FastOverlayOptionCatalog.Clone(_overlay);

    private void ApplyToolBarOverlay(GridToolBarOverlaySettings settings)
    {
        _overlay = FastOverlayOptionCatalog.Clone(settings);
    }

    private void BeginAcceptBusy(Window? owner)
    {
        _acceptInProgress = true;
        ToolBarHost.IsEnabled = false;
        GridControl.IsHitTestVisible = false;
        Mouse.OverrideCursor = Cursors.Wait;
        if (owner is not null)
            owner.IsEnabled = false;
        // The empty Background-priority invoke lets the disabled state and wait cursor render
        // before the blocking work starts.
        Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void EndAcceptBusy(Window? owner)
    {
        _acceptInProgress = false;
        ToolBarHost.IsEnabled = true;
        GridControl.IsHitTestVisible = true;
        Mouse.OverrideCursor = null;
        if (owner is not null)
            owner.IsEnabled = true;
    }

    private void RunGetSignalsAnalysisBlocking()
    {
        // When the coordinator accepts the request, it takes over the pipeline and nothing runs
        // locally.
        if (BatchAnalysisCoordinator.TryRequest(
            "Getting signals and analyzing batch...",
            Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis))
            return;

        // Only the processing steps of the Get signals pipeline are run here.
        Services.Interfaces.BatchProcessingSteps steps =
            Services.Interfaces.BatchProcessingPipelines.ProcessingStepsOnly(
                Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis);

        Exception? backgroundException = null;
        // The exception is captured rather than left unobserved on the worker task, so it can be
        // rethrown on the UI thread.
        Task workerTask = Task.Run(() =>
        {
            try
            {
                ServiceProvider.Current.BatchProcessingService.ProcessBatch(ApplicationContext.Batch.Samples, steps);
            }
            catch (Exception ex)
            {
                backgroundException = ex;
            }
        });

        // The UI thread polls every 15 ms and pumps Background-priority work, so the window keeps
        // repainting while input stays disabled.
        while (!workerTask.IsCompleted)
        {
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
            System.Threading.Thread.Sleep(15);
        }

        if (backgroundException is not null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(backgroundException).Throw();

        // Raised with this view as the sender, so other subscribers reload while this view's own
        // DataChanged ignores it.
        ApplicationContext.Batch.Data.SetDataChanged(this);
    }
}
