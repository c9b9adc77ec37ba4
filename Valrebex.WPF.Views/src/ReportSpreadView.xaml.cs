/*
 * Shows a method report workbook in a spreadsheet control, loads it from a sidecar document on
 * disk, recalculates its custom formulas against the current sample, compound and key selection,
 * and schedules saves when the user edits it. A separate designer window can open the same report
 * on its own embedded spread. While the designer is open, view chrome and protection are held off
 * and the workbook selector is disabled. Closing the designer flushes its spread, rebuilds the
 * view's formulas and saves the view document. Several suspend flags keep the event handlers quiet
 * while loads and recalculations rewrite cells, and RunWithSpreadUpdatesSuspended saves and
 * restores those flags around batched work. Cell clicks and cell changes drive navigation and
 * compound selection through dispatcher callbacks and timers, and a bounds overlay marks the range
 * that matches the current selection.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Configuration;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.Core.MethodMatching;
using Valrebex.WPF.Views.Report.Persistence;
using Valrebex.WPF.Views.Report.Services;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Report.Designer;
using Valrebex.WPF.Views.Report.Templates;
using Valrebex.WPF.Views.Report.View;
using ReportDesign.Views;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Fast.Dock.Layout;
using Fast.Wpf;
using Spreado.Design;
using Spreado.Functions.Registration;
using Spreado.Navigation;
using Spreado.Reporting.Export;
using Spreado.Reporting.Paths;
using Spreado.Viewport;
using Spreado.Workbooks;
using ComboBox = Fast.Wpf.ComboBox;
using MessageBox = System.Windows.MessageBox;

namespace Valrebex.WPF.Views;

public partial class ReportSpreadView : BaseView
{
    /// <summary>
    /// Trimmed view title used as the key prefix for view state, toolbar settings and the
    /// persistence context; NormalizeSettingsPrefix keeps it from ever being blank.
    /// </summary>
    private string _viewUserName;
    /// <summary>
    /// Workbook name that forms part of the persistence context, so changing it changes which
    /// document is loaded and saved. RefreshWorkbookSelectorItems replaces it with the first
    /// catalog name when the catalog does not list it.
    /// </summary>
    private string _currentWorkbookName = "Report";
    /// <summary>
    /// Raised while RefreshWorkbookSelectorItems fills the selector, so the SelectionChanged
    /// handler ignores selections made by code.
    /// </summary>
    private bool _suspendWorkbookSelection;
    private ReportDocumentSource _documentSource;
    private string _methodPathAndName;
    /// <summary>
    /// While true, the document-change handlers schedule no saves and cell navigation is skipped;
    /// it is set during loads and recalculations, which rewrite cells and would otherwise look like
    /// user edits.
    /// </summary>
    private bool _suspendPersistence;
    private bool _spreadEventsHooked;
    private bool _workbookViewStateHooked;
    private bool _suspendViewStatePersistence;
    /// <summary>
    /// Collapses repeated ScheduleReloadFromDisk calls into one pending reload until
    /// PerformReloadAfterLoad clears it.
    /// </summary>
    private bool _reloadAfterLoadScheduled;
    /// <summary>
    /// Spread embedded in the designer window; a non-null value is what IsDesignerOpen tests, and
    /// it switches chrome, protection and recalculation onto their designer paths.
    /// </summary>
    private BelnoRex? _designSpread;
    private Window? _designerWindow;
    /// <summary>
    /// Set by CloseDesignerIfOpen so a close started from the host skips the save prompt;
    /// OnDesignerWindowClosed resets it.
    /// </summary>
    private bool _suppressDesignerCloseSavePrompt;
    private bool _designerPersistenceHooked;
    private UIElement? _designRibbon;
    /// <summary>
    /// Designer workbook instance seen on the last timer tick, compared by reference to notice when
    /// the designer swaps in another workbook.
    /// </summary>
    private IWorkbook? _designerWorkbook;
    private System.Windows.Threading.DispatcherTimer? _designerWorkbookTimer;
    /// <summary>
    /// Defers navigation from a left cell to a later dispatcher pass instead of running it inside
    /// the LeaveCell event.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _navigateFromCellTimer;
    /// <summary>
    /// Polls for scrolling while the left mouse button is held, so the overlay follows a
    /// drag-scroll without waiting for mouse-up.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _scrollRefreshTimer;
    /// <summary>
    /// Restarted on each designer formula edit so a burst of edits leads to one navigation-target
    /// recalculation after 250 ms of quiet.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _designerNavigationRecalcTimer;
    /// <summary>
    /// Pending navigation target; row and column hold -1 when nothing is pending.
    /// </summary>
    private IWorksheet? _navigateWorksheet;
    private int _navigateRow = -1;
    private int _navigateColumn = -1;
    private BelnoRex? _navigateSpread;
    /// <summary>
    /// Records which spreads have cell-navigation handlers, so a spread is never subscribed twice
    /// and only subscribed spreads are unhooked.
    /// </summary>
    private readonly HashSet<BelnoRex> _cellNavigationHookedSpreads = [];
    /// <summary>
    /// Blocks navigation while a recalculation moves through cells; the Loaded-priority callback in
    /// RecalculateWorkbooks clears it.
    /// </summary>
    private bool _suppressCellNavigation;
    /// <summary>
    /// Viewport and overlay are both null while detached; ScheduleConfigureNavigationOverlay
    /// schedules nothing while a viewport is held.
    /// </summary>
    private SpreadViewport? _viewport;
    private NavigationBoundsOverlay? _navigationOverlay;
    private bool _navigationOverlayHooksRegistered;
    /// <summary>
    /// Top-left visible cell at the last overlay refresh; the overlay bounds are recomputed only
    /// when this changes.
    /// </summary>
    private (int Row, int Column)? _lastScrollTopLeftCell;
    private Reference _navigationModelRange;
    /// <summary>
    /// Tells whether _navigationModelRange holds a current match; when false, scroll hooks and the
    /// drag timer do nothing.
    /// </summary>
    private bool _hasNavigationModelRange;
    /// <summary>
    /// Selection snapshot last applied to the workbooks, which ReportRefreshPolicy compares with
    /// the live selection to decide whether to recalculate.
    /// </summary>
    private string _samplePath = string.Empty;
    private string? _compoundName;
    private string? _smpKey;
    /// <summary>
    /// Sidecar path currently loaded into the view spread; CanSkipSidecarReload skips the reload
    /// when the path matches, so setting this to null forces the next reload.
    /// </summary>
    private string? _loadedMethodDocumentPath;
    /// <summary>
    /// Set only when a sidecar load succeeds; RecalculateValrebexFormulas clears it after it
    /// rebuilds the custom-function lambdas.
    /// </summary>
    private bool _valrebexFormulasNeedRebuildAfterSidecarLoad;
    /// <summary>
    /// Pairs HideSpreadUntilFormulasReady with ShowSpreadAfterFormulasReady, so each hide is undone
    /// once and a second hide does nothing.
    /// </summary>
    private bool _spreadHiddenPendingFormulaSetup;

    private readonly ComboBox WorkbookSelector = new()
    {
        Width = 160,
        MinWidth = 120,
        AllowUiZoom = false,
        ToolTip = "Select method workbook"
    };

    static ReportSpreadView() { }

    /// <summary>
    /// Opens the view on the method document source.
    /// </summary>
    public ReportSpreadView(string title) : this(title, ReportDocumentSource.Method)
    {
    }

    public ReportSpreadView(string title, ReportDocumentSource documentSource) : base(title)
    {
        _documentSource = ReportDocumentSource.Method;
        // A blank title falls back to the class name, so every view still gets a settings key.
        _viewUserName = NormalizeSettingsPrefix(title);
        // The resolver can give null when no method resolves; the captions then show the source
        // label alone.
        _methodPathAndName = ReportMethodResolver.TryResolveMethodPathAndName();
        Suite.FastAppServices.Initialize();

        try
        {
            // SpreadControl and ToolBarHost come from the XAML, so every step after this depends
            // on this call succeeding.
            InitializeComponent();
        }
        catch (System.Windows.Markup.XamlParseException ex) when (ex.GetBaseException() is LicenseException refusal)
        {
            // The spreadsheet control refused its licence: the unmade view leaves the live views,
            // and the refusal goes on to the caller.
            base.Dispose();
            // Rethrowing through ExceptionDispatchInfo keeps the licence exception's original
            // stack trace instead of the XAML wrapper's.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(refusal);
        }

        BuildToolBar();

        // Valrebex functions are registered before the first workbook loads so formulas that call
        // them resolve.
        FunctionRegistration.RegisterValrebexFunctions(SpreadControl);
        // Binds the view spread in View scope; the designer spread is bound separately in Designer
        // scope when it opens.
        CellNavigation.BindSpread(SpreadControl, CellNavigationScope.View);
        // A 1 ms interval puts navigation on the next timer pass, after the spread has finished
        // changing cells.
        _navigateFromCellTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(1)
        };
        _navigateFromCellTimer.Tick += OnNavigateFromCellTimerTick;

        _scrollRefreshTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(50)
        };
        _scrollRefreshTimer.Tick += OnScrollRefreshTimerTick;

        _designerNavigationRecalcTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };
        _designerNavigationRecalcTimer.Tick += OnDesignerNavigationRecalcTimerTick;
        // Edit, fill and resize events are wired before the view loads, so the first user change
        // already schedules a save.
        HookSpreadPersistenceEvents();
        // The Loaded handler hooks sheet-activation tracking, applies view chrome and fills the
        // selector, all of which need the loaded visual tree.
        Loaded += OnSpreadViewLoaded;
        RegisterNavigationOverlayHooks();
    }

    /// <summary>
    /// Services are attached to both controls before items are added, then the strip gets the
    /// workbook picker, the three execute actions and the designer button, each with a resource key
    /// and fallback text.
    /// </summary>
    private void BuildToolBar()
    {
        Suite.FastAppServices.Attach(ToolBarHost.Strip);
        Suite.FastAppServices.Attach(this.WorkbookSelector);

        ToolBarHost.Strip.HeaderKey = "ToolBar.Report";
        ToolBarHost.Strip.HeaderFallback = "Report";

        ToolBarHost.Strip.AddLabel("ToolBar.Workbook", "Workbook");
        ToolBarHost.Strip.AddControl(WorkbookSelector);
        // Subscribed after the control is added; programmatic fills are filtered by
        // _suspendWorkbookSelection, not by unsubscribing.
        WorkbookSelector.SelectionChanged += WorkbookSelector_SelectionChanged;
        ToolBarHost.Strip.AddSeparator();
        ToolBarHost.Strip.AddLabel("ToolBar.Execute", "Execute");
        ToolBarHost.Strip.AddIcon("\uE896", "ToolBar.RunImport", "Run defined import", RunDefinedImport);
        ToolBarHost.Strip.AddIcon("\uE9F9", "ToolBar.RunReport", "Run defined report", RunDefinedReport);
        ToolBarHost.Strip.AddIcon("\uE898", "ToolBar.RunExport", "Run defined export", RunDefinedExport);

        ToolBarHost.Strip.AddSeparator();

        ToolBarHost.Strip.AddIcon("\uE70F", "ToolBar.DesignReport", "Design Report", OpenDesigner);
    }

    public ReportDocumentSource DocumentSource => _documentSource;

    internal bool IsDesignerOpen => _designSpread != null;

    /// <summary>
    /// True when the designer spread has a pending layout save or the designer window reports its
    /// own dirty state; false while no designer is open.
    /// </summary>
    internal bool IsDesignerModified =>
        _designSpread != null &&
        (ReportLayoutPersistence.HasPendingChanges(_designSpread) ||
         SpreadDesignerReflection.IsDesignerDirtied(_designerWindow));

    internal bool IsModified => ReportLayoutPersistence.HasPendingChanges(SpreadControl);

    /// <summary>
    /// Resolves the method path first so the save targets the current method's document, then
    /// flushes and writes it, marks the spread clean and tells the batch it changed.
    /// </summary>
    internal void SaveDocument()
    {
        RefreshMethodPathIfNeeded();
        FlushReportDocument();
        ReportLayoutPersistence.MarkClean(SpreadControl);
        ReportBatchDirtyNotifier.NotifyBatchModified(this);
    }

    /// <summary>
    /// Drops the scheduled save without reloading, so unsaved cells stay on screen.
    /// </summary>
    internal void DiscardPendingChanges()
    {
        ReportLayoutPersistence.CancelPendingSave(SpreadControl);
    }

    /// <summary>
    /// Writes the designer spread to disk and then reloads the view spread from that file, so the
    /// view shows what the designer saved; does nothing while no designer is open.
    /// </summary>
    internal void SaveDesignerDocument()
    {
        if (_designSpread == null)
        {
            return;
        }

        RefreshMethodPathIfNeeded();
        ReportLayoutPersistence.Flush(_designSpread);
        ReportLayoutPersistence.Save(_designSpread, BuildPersistenceContextForDesigner());
        ReportLayoutPersistence.MarkClean(_designSpread);
        SyncViewSpreadFromPersistedDocument();
        SpreadDesignerReflection.ClearDesignerDirtied(_designerWindow);
        ReportBatchDirtyNotifier.NotifyBatchModified(this);
    }

    /// <summary>
    /// Cancels the designer's scheduled save and reloads both spreads from the stored file, so
    /// unsaved edits in either spread are lost; when no file exists the reload leaves both spreads
    /// as they are.
    /// </summary>
    internal void DiscardDesignerChanges()
    {
        if (_designSpread == null)
        {
            return;
        }

        ReportLayoutPersistence.CancelPendingSave(_designSpread);
        ReloadPersistedDocumentIntoSpread(_designSpread);
        ReloadPersistedDocumentIntoSpread(SpreadControl);
        ReportLayoutPersistence.MarkClean(_designSpread);
        ReportLayoutPersistence.MarkClean(SpreadControl);
        SpreadDesignerReflection.ClearDesignerDirtied(_designerWindow);
    }

    /// <summary>
    /// Sets the suppress flag so ConfirmDesignerCloseFromHost allows the close without a prompt;
    /// OnDesignerWindowClosed clears the flag again.
    /// </summary>
    internal void CloseDesignerIfOpen()
    {
        if (_designerWindow == null)
        {
            return;
        }

        _suppressDesignerCloseSavePrompt = true;
        SpreadDesignerReflection.ClearDesignerDirtied(_designerWindow);
        _designerWindow.Close();
    }

    private void SyncViewSpreadFromPersistedDocument()
    {
        // Marking the view clean afterwards keeps the reload from counting as a pending change.
        ReloadPersistedDocumentIntoSpread(SpreadControl);
        ReportLayoutPersistence.MarkClean(SpreadControl);
    }

    /// <summary>
    /// Loads the stored document for the current context into the given spread; when no file exists
    /// the spread is left unchanged.
    /// </summary>
    private void ReloadPersistedDocumentIntoSpread(BelnoRex spread)
    {
        string? documentPath = ReportLayoutStore.TryGetDocumentPath(BuildPersistenceContext());
        if (documentPath == null || !File.Exists(documentPath))
        {
            return;
        }

        // Suspending persistence stops the change events raised by loading from scheduling a save
        // that would write the just-loaded content back.
        _suspendPersistence = true;
        try
        {
            // Protection is removed before loading the stored document into the spread.
            ReportWorkbookProtection.Unprotect(spread);
            ReportLayoutStore.TryLoad(spread, BuildPersistenceContext());
        }
        finally
        {
            _suspendPersistence = false;
        }
    }

    /// <summary>
    /// Gives the source label followed by the method's display name in parentheses, or the label
    /// alone when no method path resolved.
    /// </summary>
    internal string GetDocumentSourceCaption()
    {
        if (!string.IsNullOrWhiteSpace(_methodPathAndName))
        {
            return $"{ReportDocumentSourceLabels.GetDesignerLabel(_documentSource)} ({MassHunterMethodPath.DisplayName(_methodPathAndName)})";
        }

        return ReportDocumentSourceLabels.GetDesignerLabel(_documentSource);
    }

    internal string CurrentWorkbookName => _currentWorkbookName;

    /// <summary>
    /// Shows the workbook name with the batch file path, or a hint to save the batch when none
    /// exists yet.
    /// </summary>
    internal string GetDocumentPathCaption()
    {
        if (ReportLayoutStore.TryGetBatchFilePath(out string batchFilePath))
        {
            return $"{_currentWorkbookName} ({batchFilePath})";
        }

        return "(save the batch first)";
    }

    /// <summary>
    /// These four values pick the stored document, so any change to the source, view name, method
    /// or workbook name reads and writes a different file.
    /// </summary>
    private ReportPersistenceContext BuildPersistenceContext()
    {
        return new ReportPersistenceContext(
            _documentSource,
            _viewUserName,
            _methodPathAndName,
            _currentWorkbookName);
    }

    internal ReportPersistenceContext BuildPersistenceContextForDesigner()
    {
        // Save uses the same context as the view; after Save As... we keep _currentWorkbookName
        // updated and call ReplacePendingContext so the next save targets the same file.
        return BuildPersistenceContext();
    }

    /// <summary>
    /// The flag makes registration happen once; UnregisterNavigationOverlayHooks clears it in
    /// Dispose.
    /// </summary>
    private void RegisterNavigationOverlayHooks()
    {
        if (_navigationOverlayHooksRegistered)
        {
            return;
        }

        _navigationOverlayHooksRegistered = true;
        SpreadControl.Loaded += OnSpreadControlLoadedForOverlay;
        SpreadControl.SizeChanged += OnSpreadControlSizeChangedForOverlay;
        SpreadControl.IsVisibleChanged += OnSpreadControlIsVisibleChangedForOverlay;
        SpreadControl.PreviewMouseWheel += OnSpreadPreviewMouseWheel;
        SpreadControl.PreviewKeyDown += OnSpreadPreviewKeyDown;
        SpreadControl.PreviewMouseLeftButtonDown += OnSpreadPreviewMouseLeftButtonDown;
        SpreadControl.PreviewMouseLeftButtonUp += OnSpreadPreviewMouseLeftButtonUp;
    }

    /// <summary>
    /// Load, resize and visibility changes can make the spread panes ready, so each one retries
    /// overlay setup.
    /// </summary>
    private void OnSpreadControlLoadedForOverlay(object sender, RoutedEventArgs e)
    {
        ScheduleConfigureNavigationOverlay();
    }

    private void OnSpreadControlSizeChangedForOverlay(object sender, SizeChangedEventArgs e)
    {
        ScheduleConfigureNavigationOverlay();
    }

    private void OnSpreadControlIsVisibleChangedForOverlay(object sender, DependencyPropertyChangedEventArgs e)
    {
        ScheduleConfigureNavigationOverlay();
    }

    public BelnoRex Spread => SpreadControl;

    /// <summary>
    /// Prefers the designer spread while it is open, falling back to the view spread.
    /// </summary>
    internal BelnoRex GetReferenceSpread() => _designSpread ?? SpreadControl;

    /// <summary>
    /// Order matters: the toolbar is keyed by the prefix, the stored workbook name is read before
    /// the selector is filled, and the selector is filled before the reload so the reload uses the
    /// chosen workbook.
    /// </summary>
    public override void LoadViewSettings(string settingsPrefix)
    {
        string normalizedPrefix = NormalizeSettingsPrefix(settingsPrefix);
        ToolBarHost.Initialize(normalizedPrefix, "ReportSpreadView");
        ResolveWorkbookNameFromViewState();
        RefreshWorkbookSelectorItems(selectCurrent: true);
        // When a sidecar was loaded, formula rebuild and recalculation wait until Loaded priority,
        // after the spread has been laid out.
        if (ReloadWorkbookFromDisk(settingsPrefix))
        {
            SpreadControl.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(RecalculateValrebexFormulas));
            return;
        }

        // No sidecar was loaded (or the reload was skipped), so an example workbook is offered if
        // the spread turns out to be empty.
        ScheduleCreateExampleWorkbookIfEmpty();
    }

    /// <summary>
    /// Does nothing before the view is loaded; the layout title serves as the settings prefix and
    /// recalculation is queued only after a real sidecar load.
    /// </summary>
    internal void ReloadWorkbookFromDiskForCurrentLayout()
    {
        if (!IsLoaded)
        {
            return;
        }

        LayoutContent? activeLayout = FindLayoutContent();
        if (ReloadWorkbookFromDisk(activeLayout?.Title ?? string.Empty))
        {
            SpreadControl.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(RecalculateValrebexFormulas));
        }
    }

    /// <summary>
    /// Clearing the loaded path defeats CanSkipSidecarReload, so the next reload reads the new
    /// batch's document even when its path matches.
    /// </summary>
    internal void ResetWorkbookForNewBatch()
    {
        ReportLayoutPersistence.CancelPendingSave(SpreadControl);
        _loadedMethodDocumentPath = null;

        if (IsLoaded)
        {
            ReloadWorkbookFromDiskForCurrentLayout();
        }
    }

    /// <summary>
    /// Returns true only when a sidecar file was read into the view spread. The navigation range is
    /// cleared first because a new workbook invalidates it.
    /// </summary>
    internal bool ReloadWorkbookFromDisk(string settingsPrefix)
    {
        _viewUserName = NormalizeSettingsPrefix(settingsPrefix);
        DetachNavigationOverlay();
        _hasNavigationModelRange = false;

        RefreshMethodPathIfNeeded();
        string? documentPath = ReportLayoutStore.TryGetDocumentPath(BuildPersistenceContext());
        // The same sidecar path (ignoring case) is already loaded with a workbook present, so only
        // view state, chrome and overlay are refreshed; false is returned so callers queue no
        // second formula rebuild.
        if (CanSkipSidecarReload(documentPath))
        {
            ApplyLayoutViewState();
            ScheduleApplyViewModeChrome();
            ScheduleConfigureNavigationOverlay();
            return false;
        }

        bool hasSidecar = documentPath != null && File.Exists(documentPath);
        if (hasSidecar)
        {
            // The spread stays hidden until RecalculateValrebexFormulas rebuilds the formulas, so
            // raw sidecar values are never shown; ShowSpreadAfterFormulasReady shows it again.
            HideSpreadUntilFormulasReady();
        }

        _suspendPersistence = true;
        try
        {
            // Loading can replace the workbook object, so the sheet-activation handler is unhooked
            // here and ApplyLayoutViewState hooks the current workbook again.
            UnhookWorkbookViewStateEvents();

            bool loaded = hasSidecar &&
                ReportLayoutStore.TryLoad(SpreadControl, BuildPersistenceContext());

            // Records the path only when the load succeeded, which later lets CanSkipSidecarReload
            // skip reloading the same file.
            _loadedMethodDocumentPath = loaded ? documentPath : null;
            // Only a workbook loaded from a sidecar needs its custom-function lambdas rebuilt;
            // RecalculateValrebexFormulas reads and clears this flag.
            _valrebexFormulasNeedRebuildAfterSidecarLoad = loaded;
            if (!loaded)
            {
                // With no document, stale content from another method is cleared unless it carries
                // unsaved edits.
                ResetToEmptyWorkbookIfNoDocument();
            }

            ApplyLayoutViewState();
            // Marks the loaded content clean so it is not treated as a pending change.
            ReportLayoutPersistence.MarkClean(SpreadControl);

            if (loaded)
            {
                // Chrome for a loaded sidecar is applied after layout; RecalculateValrebexFormulas
                // applies it again once formulas are rebuilt.
                ScheduleApplyViewModeChrome();
            }

            if (!loaded)
            {
                // When a sidecar existed but could not be loaded, the spread was hidden above and
                // no rebuild will run, so it is shown again here.
                ShowSpreadAfterFormulasReady();
            }
        }
        finally
        {
            _suspendPersistence = false;
        }

        ScheduleConfigureNavigationOverlay();
        RefreshWorkbookSelectorItems(selectCurrent: true);
        if (_loadedMethodDocumentPath == null)
        {
            ScheduleCreateExampleWorkbookIfEmpty();
        }

        return _loadedMethodDocumentPath != null;
    }

    /// <summary>
    /// Runs the check twice, at Loaded and at ApplicationIdle priority, so a view not ready at the
    /// first pass still gets an example; after one build the workbook has values and the second
    /// call returns early.
    /// </summary>
    private void ScheduleCreateExampleWorkbookIfEmpty()
    {
        SpreadControl.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() => CreateExampleWorkbookIfEmpty(true)));
        SpreadControl.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.ApplicationIdle,
            new Action(() => CreateExampleWorkbookIfEmpty(true)));
    }

    /// <summary>
    /// Clears the view spread only when it has a workbook, no pending changes and some content, so
    /// an empty workbook or one with unsaved edits is left alone.
    /// </summary>
    private void ResetToEmptyWorkbookIfNoDocument()
    {
        IWorkbook? workbook = SpreadControl.Workbook;
        if (workbook == null)
        {
            return;
        }

        if (ReportLayoutPersistence.HasPendingChanges(SpreadControl))
        {
            return;
        }

        if (!WorkbookHasAnyValues(workbook))
        {
            return;
        }

        ReportWorkbookProtection.Unprotect(SpreadControl);
        // Reset gives the spread a new empty workbook, so functions are registered again and
        // navigation targets for the old workbook are cleared.
        SpreadControl.Reset();
        FunctionRegistration.RegisterValrebexFunctions(SpreadControl);
        CellNavigation.Clear(SpreadControl, SpreadControl.Workbook);
        ReportLayoutPersistence.MarkClean(SpreadControl);
    }

    /// <summary>
    /// Rebuilds the custom-function formulas after a sidecar load and recalculates against the
    /// current selection; the finally block shows the spread again even when there is no workbook
    /// or a step throws.
    /// </summary>
    internal void RecalculateValrebexFormulas()
    {
        try
        {
            if (SpreadControl.Workbook == null)
            {
                return;
            }

            RunWithSpreadUpdatesSuspended(() =>
            {
                // Rebuilding runs only once per sidecar load, because the flag is cleared before
                // the rebuild starts.
                if (_valrebexFormulasNeedRebuildAfterSidecarLoad)
                {
                    _valrebexFormulasNeedRebuildAfterSidecarLoad = false;
                    FunctionRegistration.RegisterValrebexFunctions(SpreadControl);
                    FormulaRebuild.CreateLambdasForCustomFunctions(SpreadControl);
                    FormulaRebuild.ResetVisualFormulas(SpreadControl);
                }

                // Recalculation, clean marking and chrome all run inside the suspended update, so
                // cell changes during recalculation schedule no save.
                RecalculateAfterWorkbookLoad();
                ReportLayoutPersistence.MarkClean(SpreadControl);
                ApplyViewModeChrome();
            });
            ScheduleConfigureNavigationOverlay();
        }
        finally
        {
            ShowSpreadAfterFormulasReady();
        }
    }

    internal void RefreshAfterPlotSettingsChanged()
    {
        RefreshAfterVSampleSettingsChanged();
    }

    /// <summary>
    /// Visual formulas are reset on both spreads before one recalculation, so plot settings reach
    /// the view and an open designer together.
    /// </summary>
    internal void RefreshAfterVSampleSettingsChanged()
    {
        RunWithSpreadUpdatesSuspended(() =>
        {
            FormulaRebuild.ResetVisualFormulas(SpreadControl);
            if (_designSpread != null)
            {
                FormulaRebuild.ResetVisualFormulas(_designSpread);
            }

            RecalculateSpread();
        });
    }

    /// <summary>
    /// Collapsing the spread keeps sidecar values that have not yet been recalculated off screen.
    /// </summary>
    private void HideSpreadUntilFormulasReady()
    {
        if (_spreadHiddenPendingFormulaSetup)
        {
            return;
        }

        _spreadHiddenPendingFormulaSetup = true;
        SpreadControl.Visibility = Visibility.Collapsed;
    }

    private void ShowSpreadAfterFormulasReady()
    {
        if (!_spreadHiddenPendingFormulaSetup)
        {
            return;
        }

        _spreadHiddenPendingFormulaSetup = false;
        SpreadControl.Visibility = Visibility.Visible;
        // Chrome is reapplied once the spread is visible again, since the view spread was
        // collapsed until now.
        ApplyViewModeChrome();
    }

    /// <summary>
    /// True only for a non-null path equal, ignoring case, to the loaded one while the spread still
    /// has a workbook.
    /// </summary>
    private bool CanSkipSidecarReload(string? documentPath)
    {
        return documentPath != null &&
               string.Equals(_loadedMethodDocumentPath, documentPath, StringComparison.OrdinalIgnoreCase) &&
               SpreadControl.Workbook != null;
    }

    /// <summary>
    /// Moves the view to the new prefix and deletes the grid layouts and view state stored under
    /// the old one; nothing is done when the trimmed titles match exactly.
    /// </summary>
    public override void RenameViewSettings(string oldTitle, string newTitle)
    {
        string nextPrefix = NormalizeSettingsPrefix(newTitle);
        string oldPrefix = NormalizeSettingsPrefix(oldTitle);

        if (string.Equals(oldPrefix, nextPrefix, StringComparison.Ordinal))
        {
            return;
        }

        _viewUserName = nextPrefix;
        ToolBarHost.Initialize(nextPrefix, "ReportSpreadView");
        GridLayoutFiles.DeleteForViewUserPrefix(oldPrefix, "ReportSpreadView");
        ReportViewStateStore.Delete(oldPrefix);
    }

    internal void FlushViewState()
    {
        PersistActiveSheetName();
    }

    /// <summary>
    /// Restoring the stored active sheet raises SheetActivate, so view-state saving is suspended to
    /// keep that restore from writing itself back.
    /// </summary>
    private void ApplyLayoutViewState()
    {
        EnsureWorkbookViewStateHook();
        _suspendViewStatePersistence = true;
        try
        {
            ReportViewStateStore.TryApplyActiveSheet(SpreadControl.Workbook, _viewUserName);
            ApplyViewModeChrome();
        }
        finally
        {
            _suspendViewStatePersistence = false;
        }
    }

    /// <summary>
    /// Does nothing while the designer owns the report. The overlay is detached before view mode
    /// and protection are applied and is scheduled to be rebuilt afterwards.
    /// </summary>
    private void ApplyViewModeChrome()
    {
        if (_designSpread != null)
        {
            return;
        }

        DetachNavigationOverlay();
        ReportViewChrome.ApplyViewMode(SpreadControl);
        ReportWorkbookProtection.Protect(SpreadControl);
        ScheduleConfigureNavigationOverlay();
    }

    /// <summary>
    /// Applies chrome at Loaded and again at ApplicationIdle priority, so it is in place even when
    /// the spread settles later than the first pass.
    /// </summary>
    private void ScheduleApplyViewModeChrome()
    {
        if (_designSpread != null)
        {
            return;
        }

        SpreadControl.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(ApplyViewModeChrome));
        SpreadControl.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.ApplicationIdle,
            new Action(ApplyViewModeChrome));
    }

    /// <summary>
    /// Both spreads are unprotected because the designer edits the report while the view spread
    /// stays behind it.
    /// </summary>
    private void ApplyDesignerViewChrome()
    {
        ReportWorkbookProtection.Unprotect(_designSpread);
        ReportWorkbookProtection.Unprotect(SpreadControl);
        ReportViewChrome.ApplyDesignerMode(_designSpread, _designRibbon);
    }

    private void HookDesignerWindowChromeRefresh(Window designerWindow)
    {
        designerWindow.Activated += OnDesignerWindowActivated;
        designerWindow.Closed += OnDesignerWindowClosed;
    }

    /// <summary>
    /// Returning true lets the designer close; a prompt is shown only when the designer is open,
    /// modified and the close did not come from CloseDesignerIfOpen.
    /// </summary>
    private bool ConfirmDesignerCloseFromHost()
    {
        if (_suppressDesignerCloseSavePrompt || _designSpread == null || !IsDesignerModified)
        {
            return true;
        }

        return ApplicationCloseCoordinator.ConfirmDesignerClose(_designerWindow, this);
    }

    /// <summary>
    /// Designer chrome and disabled built-in menus are reapplied on each activation while the
    /// designer spread exists.
    /// </summary>
    private void OnDesignerWindowActivated(object? sender, EventArgs e)
    {
        if (_designSpread == null)
        {
            return;
        }

        ApplyDesignerViewChrome();
        SpreadDesignerContextMenus.EnsureBuiltinMenusDisabled();
    }

    /// <summary>
    /// Resets the prompt flag for the next session and unhooks both handlers from the closed
    /// window.
    /// </summary>
    private void OnDesignerWindowClosed(object? sender, EventArgs e)
    {
        _suppressDesignerCloseSavePrompt = false;
        if (sender is Window window)
        {
            window.Activated -= OnDesignerWindowActivated;
            window.Closed -= OnDesignerWindowClosed;
        }
    }

    /// <summary>
    /// Hooks only when not yet hooked and a workbook exists; later calls do nothing until
    /// UnhookWorkbookViewStateEvents clears the flag.
    /// </summary>
    private void EnsureWorkbookViewStateHook()
    {
        if (_workbookViewStateHooked || SpreadControl.Workbook is not { } workbook)
        {
            return;
        }

        workbook.SheetActivate += OnWorkbookSheetActivate;
        _workbookViewStateHooked = true;
    }

    private void OnWorkbookSheetActivate(object? sender, SheetActivateEventArgs e)
    {
        PersistActiveSheetName(e.Sheet?.Name);
    }

    /// <summary>
    /// Saves nothing while either suspend flag is set; when no name is passed it falls back to the
    /// workbook's active sheet and stores it under the current workbook name.
    /// </summary>
    private void PersistActiveSheetName(string? activeSheetName = null)
    {
        if (_suspendViewStatePersistence || _suspendPersistence)
        {
            return;
        }

        activeSheetName ??= SpreadControl.Workbook?.ActiveSheet?.Name;
        ReportViewStateStore.SaveActiveSheetName(
            _viewUserName,
            activeSheetName,
            _currentWorkbookName);
    }

    /// <summary>
    /// Subscribes to batch data changes and selection changes when add is true and unsubscribes
    /// when false, so calls must be paired to avoid duplicate handlers.
    /// </summary>
    public override void SubscribeEvents(bool add)
    {
        if (add)
        {
            ApplicationContext.Batch.Data.DataChanged += OnBatchDataChanged;
            SelectionUpdateBatch.SelectionChanged += OnSelectionChanged;
        }
        else
        {
            ApplicationContext.Batch.Data.DataChanged -= OnBatchDataChanged;
            SelectionUpdateBatch.SelectionChanged -= OnSelectionChanged;
        }
    }

    /// <summary>
    /// Runs the reload once the view is loaded and has a positive size, because loading into a
    /// zero-size spread is deferred until layout gives it room.
    /// </summary>
    internal void ScheduleReloadFromDisk()
    {
        if (_reloadAfterLoadScheduled)
        {
            return;
        }

        _reloadAfterLoadScheduled = true;
        if (!IsLoaded)
        {
            Loaded += OnReloadAfterLoadWhenReady;
            return;
        }

        WaitForPositiveSizeThenReload();
    }

    /// <summary>
    /// Measurement is refused, with a zero size, when the guard rejects the sanitized size, so the
    /// hosted spread is never measured with an unusable size.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        Size safeSize = SanitizeMeasureSize(availableSize);
        if (!SpreadMeasureGuard.CanMeasureHostedSpread(safeSize))
        {
            return new Size(0, 0);
        }

        return base.MeasureOverride(safeSize);
    }

    /// <summary>
    /// Maps NaN, infinite and negative sizes to zero; for example, an available size of (Infinity,
    /// 300) becomes (0, 300).
    /// </summary>
    private static Size SanitizeMeasureSize(Size availableSize)
    {
        static double Sanitize(double value) =>
            double.IsNaN(value) || double.IsInfinity(value) || value < 0 ? 0 : value;

        return new Size(
            Sanitize(availableSize.Width),
            Sanitize(availableSize.Height));
    }

    /// <summary>
    /// Clears each view's loaded path so the reload is not skipped, refills its selector and
    /// schedules a reload that waits for load and size.
    /// </summary>
    public static void ScheduleWorkbookReloadInAllViews()
    {
        foreach (ReportSpreadView view in AllViews.OfType<ReportSpreadView>())
        {
            view._loadedMethodDocumentPath = null;
            view.RefreshWorkbookSelectorItems(selectCurrent: true);
            view.ScheduleReloadFromDisk();
        }
    }

    /// <summary>
    /// Resolves the method path, writes out pending edits and saves the view spread under the
    /// current context.
    /// </summary>
    internal void FlushReportDocument()
    {
        RefreshMethodPathIfNeeded();
        ReportLayoutPersistence.Flush(SpreadControl);
        ReportLayoutPersistence.Save(SpreadControl, BuildPersistenceContext());
    }

    /// <summary>
    /// Event handlers and timers are released before the final flush, so the save at the end cannot
    /// set off more handler work.
    /// </summary>
    public override void Dispose()
    {
        Loaded -= OnSpreadViewLoaded;
        Loaded -= OnReloadAfterLoadWhenReady;
        SizeChanged -= OnReloadWhenSized;
        DetachNavigationOverlay();
        UnregisterNavigationOverlayHooks();
        UnhookSpreadPersistenceEvents();
        UnhookWorkbookViewStateEvents();
        _navigateFromCellTimer.Tick -= OnNavigateFromCellTimerTick;
        _navigateFromCellTimer.Stop();
        _scrollRefreshTimer.Tick -= OnScrollRefreshTimerTick;
        _scrollRefreshTimer.Stop();
        UnhookCellNavigationEvents(SpreadControl);
        UnhookCellNavigationEvents(_designSpread);
        FlushViewState();
        FlushReportDocument();
        base.Dispose();
    }

    /// <summary>
    /// One-shot handler: unsubscribes itself and then waits for a usable size.
    /// </summary>
    private void OnReloadAfterLoadWhenReady(object? sender, RoutedEventArgs e)
    {
        Loaded -= OnReloadAfterLoadWhenReady;
        WaitForPositiveSizeThenReload();
    }

    /// <summary>
    /// A sized view reloads at Loaded priority; otherwise the SizeChanged handler is removed and
    /// added again, so it is subscribed exactly once.
    /// </summary>
    private void WaitForPositiveSizeThenReload()
    {
        if (ActualWidth > 0 && ActualHeight > 0)
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(PerformReloadAfterLoad));
            return;
        }

        SizeChanged -= OnReloadWhenSized;
        SizeChanged += OnReloadWhenSized;
    }

    /// <summary>
    /// Ignores size changes that still leave a zero dimension and unsubscribes on the first
    /// positive size.
    /// </summary>
    private void OnReloadWhenSized(object? sender, SizeChangedEventArgs e)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0)
        {
            return;
        }

        SizeChanged -= OnReloadWhenSized;
        PerformReloadAfterLoad();
    }

    /// <summary>
    /// Clears the pending flag first so another reload can be scheduled, then reloads with the
    /// active layout's title as the prefix.
    /// </summary>
    private void PerformReloadAfterLoad()
    {
        _reloadAfterLoadScheduled = false;
        LayoutContent? activeLayout = FindLayoutContent();
        LoadViewSettings(activeLayout?.Title ?? string.Empty);
    }

    /// <summary>
    /// For example, "  Sheet A " becomes "Sheet A", and null or whitespace becomes
    /// "ReportSpreadView".
    /// </summary>
    private static string NormalizeSettingsPrefix(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? nameof(ReportSpreadView)
            : value.Trim();
    }

    /// <summary>
    /// Hooked once per view; each of these edits schedules a save of the view spread and marks the
    /// batch modified.
    /// </summary>
    private void HookSpreadPersistenceEvents()
    {
        if (_spreadEventsHooked)
        {
            return;
        }

        _spreadEventsHooked = true;
        SpreadControl.EditEnd += OnSpreadDocumentChanged;
        SpreadControl.DragFillCompleted += OnSpreadDocumentChanged;
        SpreadControl.ColumnWidthChanged += OnSpreadDocumentChanged;
        SpreadControl.RowHeightChanged += OnSpreadDocumentChanged;
        HookCellNavigationEvents(SpreadControl);
    }

    private void UnhookSpreadPersistenceEvents()
    {
        if (!_spreadEventsHooked)
        {
            return;
        }

        _spreadEventsHooked = false;
        SpreadControl.EditEnd -= OnSpreadDocumentChanged;
        SpreadControl.DragFillCompleted -= OnSpreadDocumentChanged;
        SpreadControl.ColumnWidthChanged -= OnSpreadDocumentChanged;
        SpreadControl.RowHeightChanged -= OnSpreadDocumentChanged;
    }

    /// <summary>
    /// The flag is cleared even when there is no workbook to unhook from, so
    /// EnsureWorkbookViewStateHook can hook the next one.
    /// </summary>
    private void UnhookWorkbookViewStateEvents()
    {
        if (!_workbookViewStateHooked || SpreadControl.Workbook is not { } workbook)
        {
            _workbookViewStateHooked = false;
            return;
        }

        workbook.SheetActivate -= OnWorkbookSheetActivate;
        _workbookViewStateHooked = false;
    }

    /// <summary>
    /// Runs once the view is in the tree, where chrome, overlay setup and selector filling depend
    /// on IsLoaded.
    /// </summary>
    private void OnSpreadViewLoaded(object sender, RoutedEventArgs e)
    {
        EnsureWorkbookViewStateHook();
        ApplyViewModeChrome();
        ScheduleConfigureNavigationOverlay();
        RefreshWorkbookSelectorItems(selectCurrent: true);
        ScheduleCreateExampleWorkbookIfEmpty();
    }

    /// <summary>
    /// Setup is queued at Render priority, after layout, and only when loaded with a workbook and
    /// no overlay already attached.
    /// </summary>
    private void ScheduleConfigureNavigationOverlay()
    {
        if (!IsLoaded || SpreadControl.Workbook == null)
        {
            return;
        }

        if (_viewport != null)
        {
            return;
        }

        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Render,
            new Action(ConfigureNavigationOverlay));
    }

    /// <summary>
    /// Spread panes are skipped while hidden or smaller than 64 pixels in either direction; a later
    /// size or visibility change calls this again.
    /// </summary>
    private void ConfigureNavigationOverlay()
    {
        if (SpreadControl.Workbook == null || _viewport != null)
        {
            return;
        }

        if (!SpreadControl.IsVisible ||
            SpreadControl.ActualWidth < 64 ||
            SpreadControl.ActualHeight < 64)
        {
            return;
        }

        try
        {
            // The viewport lookup fails while the panes are not built, which leaves the overlay
            // detached until the next retry.
            if (!SpreadViewport.TryGet(SpreadControl, 0, 0, out SpreadViewport? viewport) || viewport == null)
            {
                Valrebex.Core.Infrastructure.Logging.Debug(
                    "Navigation overlay setup deferred: spread panes are not ready yet.");
                return;
            }

            _viewport = viewport;
            _navigationOverlay = new NavigationBoundsOverlay(_viewport.Visual);
            _viewport.SetRenderOverlay(_navigationOverlay);
            AttachViewportScrollHooks();
            UpdateNavigationOverlayForCurrentContext();
        }
        catch (Exception ex)
        {
            // A failed setup is fully detached, so _viewport stays null and a later retry is not
            // blocked.
            DetachNavigationOverlay();
            Valrebex.Core.Infrastructure.Logging.Debug(
                $"Navigation overlay setup failed: {ex.Message}");
        }
    }

    private void UnregisterNavigationOverlayHooks()
    {
        if (!_navigationOverlayHooksRegistered)
        {
            return;
        }

        _navigationOverlayHooksRegistered = false;
        SpreadControl.Loaded -= OnSpreadControlLoadedForOverlay;
        SpreadControl.SizeChanged -= OnSpreadControlSizeChangedForOverlay;
        SpreadControl.IsVisibleChanged -= OnSpreadControlIsVisibleChangedForOverlay;
        SpreadControl.PreviewMouseWheel -= OnSpreadPreviewMouseWheel;
        SpreadControl.PreviewKeyDown -= OnSpreadPreviewKeyDown;
        SpreadControl.PreviewMouseLeftButtonDown -= OnSpreadPreviewMouseLeftButtonDown;
        SpreadControl.PreviewMouseLeftButtonUp -= OnSpreadPreviewMouseLeftButtonUp;
    }

    private void DetachNavigationOverlay()
    {
        _scrollRefreshTimer.Stop();
        _lastScrollTopLeftCell = null;

        if (_navigationOverlay != null && _viewport != null)
        {
            _viewport.DetachRenderOverlay(_navigationOverlay);
        }

        _viewport = null;
        _navigationOverlay = null;
    }

    /// <summary>
    /// Records the current top-left cell so the first scroll check compares against the position at
    /// attach time.
    /// </summary>
    private void AttachViewportScrollHooks()
    {
        _lastScrollTopLeftCell = GetActiveSheetTopLeftCell();
    }

    private void OnSpreadPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        RefreshNavigationOverlayBoundsIfScrolled();
    }

    /// <summary>
    /// Only keys that can move the visible area trigger a scroll check.
    /// </summary>
    private void OnSpreadPreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Up:
            case Key.Down:
            case Key.Left:
            case Key.Right:
            case Key.PageUp:
            case Key.PageDown:
            case Key.Home:
            case Key.End:
                RefreshNavigationOverlayBoundsIfScrolled();
                break;
        }
    }

    /// <summary>
    /// Polling starts only while a matched range is shown, because without one there are no bounds
    /// to move.
    /// </summary>
    private void OnSpreadPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (_hasNavigationModelRange)
        {
            _scrollRefreshTimer.Start();
        }
    }

    private void OnSpreadPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The drag has ended, so polling stops and one last check catches the final position.
        _scrollRefreshTimer.Stop();
        RefreshNavigationOverlayBoundsIfScrolled();
    }

    private void OnScrollRefreshTimerTick(object? sender, EventArgs e)
    {
        RefreshNavigationOverlayBoundsIfScrolled();
    }

    /// <summary>
    /// Compares the active sheet's top-left visible cell with the last one seen and recomputes
    /// bounds only on change; for example a wheel scroll from (0,0) to (3,0) refreshes, a click
    /// with no scroll does not.
    /// </summary>
    private void RefreshNavigationOverlayBoundsIfScrolled()
    {
        if (!_hasNavigationModelRange || _viewport == null || _navigationOverlay == null)
        {
            return;
        }

        (int Row, int Column)? topLeft = GetActiveSheetTopLeftCell();
        if (topLeft == _lastScrollTopLeftCell)
        {
            return;
        }

        _lastScrollTopLeftCell = topLeft;
        RefreshNavigationOverlayBounds();
    }

    private (int Row, int Column)? GetActiveSheetTopLeftCell()
    {
        // Returns null when there is no workbook or the active sheet is not a Worksheet, which the
        // comparison then treats as its own position.
        if (SpreadControl.Workbook?.ActiveSheet is not Worksheet worksheet)
        {
            return null;
        }

        CellReference topLeft = worksheet.View.TopLeftCell;
        return (topLeft.Row, topLeft.Column);
    }

    private void RefreshNavigationOverlayBounds()
    {
        if (_viewport == null || _navigationOverlay == null || !_hasNavigationModelRange)
        {
            return;
        }

        try
        {
            // Bounds are clipped to the viewport; when the matched range is fully scrolled out of
            // view the overlay is emptied instead of drawn off screen.
            if (!_viewport.TryGetVisibleRangeBounds(
                    _navigationModelRange,
                    clipToViewport: true,
                    out Rect physicalBounds,
                    out Rect logicalBounds))
            {
                _navigationOverlay.SetBounds(Rect.Empty, Rect.Empty);
                return;
            }

            _navigationOverlay.SetBounds(physicalBounds, logicalBounds);
        }
        catch (Exception ex)
        {
            Valrebex.Core.Infrastructure.Logging.Debug(
                $"Navigation overlay refresh failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Finds the range on the active sheet that matches the captured sample and compound and draws
    /// its bounds; with neither captured, or no match, the overlay is cleared.
    /// </summary>
    private void UpdateNavigationOverlayForCurrentContext()
    {
        if (_viewport == null || _navigationOverlay == null || SpreadControl.Workbook == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(_samplePath) && string.IsNullOrEmpty(_compoundName))
        {
            _hasNavigationModelRange = false;
            _navigationOverlay.SetBounds(Rect.Empty, Rect.Empty);
            return;
        }

        try
        {
            if (!CellNavigation.TryGetMatchingRangeOnActiveSheet(
                    SpreadControl,
                    SpreadControl.Workbook,
                    _samplePath,
                    _compoundName,
                    out Reference modelRange))
            {
                _hasNavigationModelRange = false;
                _navigationOverlay.SetBounds(Rect.Empty, Rect.Empty);
                return;
            }

            _navigationModelRange = modelRange;
            _hasNavigationModelRange = true;
            // The scroll baseline is reset with the new range so the next scroll check compares
            // against the current view.
            _lastScrollTopLeftCell = GetActiveSheetTopLeftCell();
            RefreshNavigationOverlayBounds();
        }
        catch (Exception ex)
        {
            _hasNavigationModelRange = false;
            Valrebex.Core.Infrastructure.Logging.Debug(
                $"Navigation overlay update failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Subscribes a spread once; the designer spread also gets an edit-end handler that
    /// recalculates navigation targets after formula edits.
    /// </summary>
    private void HookCellNavigationEvents(BelnoRex spread)
    {
        if (!_cellNavigationHookedSpreads.Add(spread))
        {
            return;
        }

        spread.LeaveCell += OnSpreadLeaveCell;
        spread.PreviewMouseUp += OnSpreadPreviewMouseUp;
        if (ReferenceEquals(spread, _designSpread))
        {
            spread.EditEnd += OnDesignerSpreadEditEnd;
        }
    }

    /// <summary>
    /// Designer edits schedule saves against the designer spread, separate from the view spread's
    /// own save path.
    /// </summary>
    private void HookDesignerPersistenceEvents()
    {
        if (_designSpread == null || _designerPersistenceHooked)
        {
            return;
        }

        _designerPersistenceHooked = true;
        _designSpread.EditEnd += OnDesignerSpreadDocumentChanged;
        _designSpread.DragFillCompleted += OnDesignerSpreadDocumentChanged;
        _designSpread.ColumnWidthChanged += OnDesignerSpreadDocumentChanged;
        _designSpread.RowHeightChanged += OnDesignerSpreadDocumentChanged;
    }

    private void UnhookDesignerPersistenceEvents()
    {
        if (!_designerPersistenceHooked || _designSpread == null)
        {
            _designerPersistenceHooked = false;
            return;
        }

        _designSpread.EditEnd -= OnDesignerSpreadDocumentChanged;
        _designSpread.DragFillCompleted -= OnDesignerSpreadDocumentChanged;
        _designSpread.ColumnWidthChanged -= OnDesignerSpreadDocumentChanged;
        _designSpread.RowHeightChanged -= OnDesignerSpreadDocumentChanged;
        _designerPersistenceHooked = false;
    }

    /// <summary>
    /// Ignores changes while persistence is suspended and events from any spread other than the
    /// current designer spread.
    /// </summary>
    private void OnDesignerSpreadDocumentChanged(object? sender, EventArgs e)
    {
        if (_suspendPersistence || _designSpread == null || sender is not BelnoRex spread ||
            !ReferenceEquals(spread, _designSpread))
        {
            return;
        }

        RefreshMethodPathIfNeeded();
        ReportLayoutPersistence.ScheduleSave(_designSpread, BuildPersistenceContextForDesigner());
        ReportBatchDirtyNotifier.NotifyBatchModified(this);
    }

    /// <summary>
    /// Unhooks only spreads that were hooked; a null spread or one never added is ignored.
    /// </summary>
    private void UnhookCellNavigationEvents(BelnoRex? spread)
    {
        if (spread == null || !_cellNavigationHookedSpreads.Remove(spread))
        {
            return;
        }

        spread.LeaveCell -= OnSpreadLeaveCell;
        spread.PreviewMouseUp -= OnSpreadPreviewMouseUp;
        if (ReferenceEquals(spread, _designSpread))
        {
            spread.EditEnd -= OnDesignerSpreadEditEnd;
        }
    }

    /// <summary>
    /// Only an edit that leaves a formula in the active cell restarts the designer navigation
    /// recalc timer.
    /// </summary>
    private void OnDesignerSpreadEditEnd(object? sender, EventArgs e)
    {
        if (sender is not BelnoRex spread || !ReferenceEquals(spread, _designSpread))
        {
            return;
        }

        if (spread.Workbook?.ActiveSheet?.ActiveCell is not { } cell || cell.HasFormula != true)
        {
            return;
        }

        ScheduleDesignerNavigationRecalc();
    }

    /// <summary>
    /// Navigation is skipped while the left button is down, because the mouse-up handler navigates
    /// after a click or drag; the designer spread navigates only when its setting allows.
    /// </summary>
    private void OnSpreadLeaveCell(object sender, LeaveCellEventArgs e)
    {
        if (sender is not BelnoRex spread)
        {
            return;
        }

        if (!IsLoaded || _suspendPersistence || _suppressCellNavigation)
        {
            return;
        }

        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            return;
        }

        if (ReferenceEquals(spread, _designSpread) &&
            !AppSettings.Settings.SpreadDesigner.NavigateOnCellChange)
        {
            return;
        }

        // Row and column come from the event's new cell, so navigation targets the cell being
        // entered.
        ScheduleNavigateFromCell(spread, e.Worksheet, e.NewRow, e.NewColumn);
    }

    /// <summary>
    /// Cancels any pending timer navigation so a click navigates once. A plot hit takes priority;
    /// otherwise the active cell drives navigation, and the compound selection is synced either way
    /// inside one selection batch.
    /// </summary>
    private void OnSpreadPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left ||
            sender is not BelnoRex spread)
        {
            return;
        }

        if (!IsLoaded || _suspendPersistence || _suppressCellNavigation)
        {
            return;
        }

        CancelScheduledCellNavigation();
        using (SelectionUpdateBatch.Begin())
        {
            if (!ReportCellNavigationService.TryNavigatePlotFromClick(spread, e))
            {
                bool allowClickNavigation = !ReferenceEquals(spread, _designSpread) ||
                                            AppSettings.Settings.SpreadDesigner.NavigateOnCellChange;
                if (allowClickNavigation)
                {
                    ReportCellNavigationService.NavigateFromActiveCell(spread);
                }
            }

            SyncSelectedCompoundsFromReportSelection(spread);
        }
    }

    /// <summary>
    /// Resets the pending target to its empty state, with -1 for row and column.
    /// </summary>
    private void CancelScheduledCellNavigation()
    {
        _navigateFromCellTimer.Stop();
        _navigateSpread = null;
        _navigateWorksheet = null;
        _navigateRow = -1;
        _navigateColumn = -1;
    }

    /// <summary>
    /// Uses the spread's active sheet and active cell as the target and does nothing when either is
    /// missing.
    /// </summary>
    private void ScheduleNavigateFromCell(BelnoRex spread)
    {
        IWorksheet? worksheet = spread.Workbook?.ActiveSheet;
        IRange? activeCell = worksheet?.ActiveCell;
        if (worksheet == null || activeCell == null)
        {
            return;
        }

        ScheduleNavigateFromCell(spread, worksheet, activeCell.Row, activeCell.Column);
    }

    /// <summary>
    /// Negative rows or columns are ignored. A request for the same spread, sheet and cell while
    /// the timer runs is dropped; any other request replaces the target and restarts the timer.
    /// </summary>
    private void ScheduleNavigateFromCell(BelnoRex spread, IWorksheet worksheet, int row, int column)
    {
        if (row < 0 || column < 0)
        {
            return;
        }

        if (_navigateFromCellTimer.IsEnabled &&
            ReferenceEquals(_navigateSpread, spread) &&
            ReferenceEquals(_navigateWorksheet, worksheet) &&
            _navigateRow == row &&
            _navigateColumn == column)
        {
            return;
        }

        _navigateSpread = spread;
        _navigateWorksheet = worksheet;
        _navigateRow = row;
        _navigateColumn = column;
        _navigateFromCellTimer.Stop();
        _navigateFromCellTimer.Start();
    }

    /// <summary>
    /// While the left button is held the timer keeps running and checks again on the next tick, so
    /// navigation waits for release.
    /// </summary>
    private void OnNavigateFromCellTimerTick(object? sender, EventArgs e)
    {
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
            return;
        }

        _navigateFromCellTimer.Stop();

        if (_navigateSpread == null ||
            _navigateWorksheet == null ||
            _navigateRow < 0 ||
            _navigateColumn < 0)
        {
            return;
        }

        using (SelectionUpdateBatch.Begin())
        {
            ReportCellNavigationService.NavigateFromCell(
                _navigateSpread,
                _navigateWorksheet,
                _navigateRow,
                _navigateColumn);
            SyncSelectedCompoundsFromReportSelection(_navigateSpread);
        }
    }

    /// <summary>
    /// Maps the spread's selected sample and compound pairs to batch compounds and selects them. A
    /// pair without a sample uses the current sample; for example ("", "Lead") with sample "A.d"
    /// matches a non-deleted compound in "A.d" named "Lead", ignoring case.
    /// </summary>
    private void SyncSelectedCompoundsFromReportSelection(BelnoRex? spread = null)
    {
        spread ??= SpreadControl;
        if (spread?.Workbook == null || ApplicationContext.Batch == null)
        {
            return;
        }

        IReadOnlyList<(string? SamplePath, string CompoundName)> pairs =
            SpreadSelectedCompounds.GetSelectedCompoundPairs(spread);
        if (pairs.Count == 0)
        {
            return;
        }

        string currentSample = SampleSelectionCoordinator.Current.CurrentRelativePath ?? string.Empty;
        HashSet<Compound> compounds = new();
        Compound? primary = null;
        var focused = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;

        foreach ((string? samplePath, string name) in pairs)
        {
            string sampleForPair = !string.IsNullOrWhiteSpace(samplePath) ? samplePath! : currentSample;
            if (string.IsNullOrWhiteSpace(sampleForPair) || string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            Compound? compound = ApplicationContext.Batch.Compounds.FirstOrDefault(c =>
                !c.IsDeleted &&
                string.Equals(c.Sample.RelativeFilePath, sampleForPair, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(c.Analyte?.Name, name, StringComparison.OrdinalIgnoreCase));
            if (compound == null)
            {
                continue;
            }

            compounds.Add(compound);
            // The compound matching the focused sample and name becomes the primary; otherwise the
            // first matched one is used.
            if (focused is { } value &&
                string.Equals(value.SampleRelativeFilePath, sampleForPair, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(value.CompoundName, name, StringComparison.OrdinalIgnoreCase))
            {
                primary = compound;
            }
        }

        // Nothing is selected when no pair matched, so the current selection stays as it was.
        if (compounds.Count > 0)
        {
            AnalyteQuantSelectionCoordinator.Current.SetSelection(
                this,
                compounds,
                primary ?? compounds.First());
        }
    }

    /// <summary>
    /// A user edit to the view spread; loads and recalculations run with persistence suspended and
    /// are skipped here.
    /// </summary>
    private void OnSpreadDocumentChanged(object? sender, EventArgs e)
    {
        if (_suspendPersistence)
        {
            return;
        }

        RefreshMethodPathIfNeeded();
        ReportLayoutPersistence.ScheduleSave(SpreadControl, BuildPersistenceContext());
        ReportBatchDirtyNotifier.NotifyBatchModified(this);
    }

    /// <summary>
    /// Re-resolves the method before each save or context build, so the current method's document
    /// is targeted.
    /// </summary>
    private void RefreshMethodPathIfNeeded()
    {
        _methodPathAndName = ReportMethodResolver.TryResolveMethodPathAndName();
    }

    private string BuildDesignerWindowTitle()
    {
        return $"Report Designer — {_currentWorkbookName} — {GetDocumentSourceCaption()}";
    }

    /// <summary>
    /// Skips recalculation while not loaded, while a batch formula recalculation is pending, or
    /// when the policy finds nothing relevant changed since the last captured selection.
    /// </summary>
    private void OnBatchDataChanged(object? sender)
    {
        if (!IsLoaded)
        {
            return;
        }

        if (ReportLayoutPersistence.IsBatchFormulaRecalcPending)
        {
            return;
        }

        Valrebex.Core.Infrastructure.Logging.Debug("OnBatchDataChanged");
        var (samplePath, compoundName, smpKey) = GetCurrentSelection();

        if (!ReportRefreshPolicy.ShouldRefreshForDataChanged(
                sender,
                samplePath,
                compoundName,
                smpKey,
                _samplePath,
                _compoundName,
                _smpKey))
        {
            Valrebex.Core.Infrastructure.Logging.Debug("  -> Skipped: values unchanged");
            return;
        }

        using (Valrebex.Core.Infrastructure.Logging.Performance("UI Report recalc"))
        {
            RecalculateSpread();
        }

        RefreshMethodPathIfNeeded();
    }

    /// <summary>
    /// Recalculates only when loaded, no batch recalculation is pending and at least one of sample,
    /// compound or key is selected.
    /// </summary>
    private void OnSelectionChanged(object? sender, EventArgs e)
    {
        var (samplePath, compoundName, smpKey) = GetCurrentSelection();
        Valrebex.Core.Infrastructure.Logging.Debug(
            $"OnSelectionChanged fired: " +
            $"Sample={samplePath ?? "(empty)"}, " +
            $"Compound={compoundName ?? "(empty)"}, " +
            $"SmpKey={smpKey ?? "(empty)"}");
        if (!IsLoaded)
        {
            Valrebex.Core.Infrastructure.Logging.Debug("  -> Skipped: not loaded");
            return;
        }

        if (ReportLayoutPersistence.IsBatchFormulaRecalcPending)
        {
            Valrebex.Core.Infrastructure.Logging.Debug("  -> Skipped: batch recalc pending");
            return;
        }

        if (string.IsNullOrEmpty(samplePath) &&
            string.IsNullOrEmpty(compoundName) &&
            string.IsNullOrEmpty(smpKey))
        {
            Valrebex.Core.Infrastructure.Logging.Debug("  -> Skipped: no data selected");
            return;
        }

        RecalculateSpreadIfSelectionChanged();
    }

    /// <summary>
    /// Navigation is held off through the recalculation and released by the dispatcher callback
    /// queued in RecalculateWorkbooks.
    /// </summary>
    private void RecalculateAfterWorkbookLoad()
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        CaptureCurrentSelection();
        _suppressCellNavigation = true;
        RecalculateWorkbooks(SpreadControl, _designSpread, _samplePath, _compoundName, _smpKey);
        SyncSelectedCompoundsFromReportSelection(SpreadControl);
    }

    /// <summary>
    /// Compares the live selection with the captured snapshot and recalculates only when the policy
    /// reports a change.
    /// </summary>
    private void RecalculateSpreadIfSelectionChanged()
    {
        var (samplePath, compoundName, smpKey) = GetCurrentSelection();

        if (!ReportRefreshPolicy.ShouldRefreshForSelection(
                samplePath,
                compoundName,
                smpKey,
                _samplePath,
                _compoundName,
                _smpKey))
        {
            Valrebex.Core.Infrastructure.Logging.Debug("  -> Skipped: values unchanged");
            return;
        }

        Valrebex.Core.Infrastructure.Logging.Debug("  -> Processing");
        RecalculateSpread();
    }

    /// <summary>
    /// Captures the selection and recalculates both spreads with persistence suspended; view
    /// protection is restored afterwards only while no designer is open.
    /// </summary>
    private void RecalculateSpread()
    {
        CaptureCurrentSelection();
        _suppressCellNavigation = true;
        _suspendPersistence = true;

        try
        {
            RecalculateWorkbooks(SpreadControl, _designSpread, _samplePath, _compoundName, _smpKey);
        }
        finally
        {
            _suspendPersistence = false;
            if (_designSpread == null)
            {
                ReportWorkbookProtection.Protect(SpreadControl);
            }
        }
    }

    /// <summary>
    /// Reads the current sample path, focused compound name and key from their coordinators; any of
    /// them can be null.
    /// </summary>
    private static (string? SamplePath, string? CompoundName, string? SmpKey) GetCurrentSelection()
    {
        string? sample = SampleSelectionCoordinator.Current.CurrentRelativePath;
        var focus = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName;
        return (
            sample,
            focus?.CompoundName,
            SmpKeySelectionCoordinator.Current.CurrentKey);
    }

    /// <summary>
    /// A null sample path is stored as an empty string; compound and key keep their nulls.
    /// </summary>
    private void CaptureCurrentSelection()
    {
        var (samplePath, compoundName, smpKey) = GetCurrentSelection();
        _samplePath = samplePath ?? string.Empty;
        _compoundName = compoundName;
        _smpKey = smpKey;
    }

    /// <summary>
    /// Names are force-applied to both spreads before either calculates. Only the view spread hides
    /// rows and columns again after calculating, while the designer keeps them visible for editing.
    /// </summary>
    private void RecalculateWorkbooks(
        BelnoRex? spread,
        BelnoRex? designSpread,
        string samplePath,
        string? compoundName,
        string? smpKey)
    {
        WorkbookNames.ForceApply(spread, samplePath, compoundName, smpKey);
        if (designSpread != null)
        {
            WorkbookNames.ForceApply(designSpread, samplePath, compoundName, smpKey);
        }

        CalculateWorkbook(spread, CellNavigationScope.View, applyHideAfterCalculate: true);
        CalculateWorkbook(designSpread, CellNavigationScope.Designer, applyHideAfterCalculate: false);

        // Navigation is released and the overlay rebuilt at Loaded priority, after the
        // recalculated cells have been laid out.
        spread?.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() =>
            {
                _suppressCellNavigation = false;
                ScheduleConfigureNavigationOverlay();
                UpdateNavigationOverlayForCurrentContext();
            }));
    }

    /// <summary>
    /// Shows all rows and columns before calculating and clears old navigation targets for the
    /// scope; the calculation is bracketed by Begin and EndCalculation, and EndCalculation runs
    /// even when calculation throws.
    /// </summary>
    private static void CalculateWorkbook(
        BelnoRex? spread,
        CellNavigationScope scope,
        bool applyHideAfterCalculate)
    {
        if (spread is not { Workbook: { } workbook })
        {
            return;
        }

        CellNavigation.BindSpread(spread, scope);
        VSampleWorkbookSettings.Load(workbook);
        RowColumnVisibility.Apply(workbook, showAll: true);
        CellNavigation.Clear(scope, workbook);
        CellNavigation.BeginCalculation(scope);
        try
        {
            workbook.Calculate();
        }
        finally
        {
            CellNavigation.EndCalculation();
        }

        if (applyHideAfterCalculate)
        {
            RowColumnVisibility.Apply(workbook, showAll: false);
        }
    }

    /// <summary>
    /// Reapplies the selection names to the designer spread and recalculates it in Designer scope,
    /// leaving the view spread untouched.
    /// </summary>
    private void RecalculateDesignerNavigationTargets()
    {
        if (_designSpread?.Workbook == null)
        {
            return;
        }

        var (samplePath, compoundName, smpKey) = GetCurrentSelection();
        WorkbookNames.Apply(_designSpread, samplePath, compoundName, smpKey);
        CalculateWorkbook(_designSpread, CellNavigationScope.Designer, applyHideAfterCalculate: false);
    }

    /// <summary>
    /// Stop then Start restarts the 250 ms wait, so only the last edit in a burst triggers a
    /// recalculation.
    /// </summary>
    private void ScheduleDesignerNavigationRecalc()
    {
        if (_designSpread == null)
        {
            return;
        }

        _designerNavigationRecalcTimer.Stop();
        _designerNavigationRecalcTimer.Start();
    }

    private void OnDesignerNavigationRecalcTimerTick(object? sender, EventArgs e)
    {
        _designerNavigationRecalcTimer.Stop();
        RecalculateDesignerNavigationTargets();
    }

    /// <summary>
    /// Builds the example only when loaded with a workbook, no designer open, a method resolved and
    /// no visible content; force skips the dock-layout check.
    /// </summary>
    internal void CreateExampleWorkbookIfEmpty(bool force = false)
    {
        if (!IsLoaded || SpreadControl.Workbook == null || _designSpread != null)
        {
            return;
        }

        if (!force && !IsReportPresentInDockLayout())
        {
            return;
        }

        if (ReportMethodResolver.TryResolveMethodPathAndName() == null)
        {
            return;
        }

        if (WorkbookHasAnyValues(SpreadControl.Workbook))
        {
            return;
        }

        BuildExampleWorkbook();
    }

    private bool IsReportPresentInDockLayout()
    {
        return FindLayoutContent() is LayoutTool;
    }

    /// <summary>
    /// The wait cursor is reset in finally, so it clears even when building or recalculating
    /// throws.
    /// </summary>
    private void BuildExampleWorkbook()
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;

            RunWithSpreadUpdatesSuspended(() =>
            {
                ReportWorkbookProtection.Unprotect(SpreadControl);
                SampleReviewTemplateBuilder.Create(SpreadControl);
                FormulaRebuild.CreateLambdasForCustomFunctions(SpreadControl);
                FormulaRebuild.ResetVisualFormulas(SpreadControl);
            });

            // Recalculation runs after the suspended build, so the new formulas compute against
            // the current selection before the first save is scheduled.
            RecalculateSpread();
            ApplyViewModeChrome();
            ReportLayoutPersistence.ScheduleSave(SpreadControl, BuildPersistenceContext());
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Returns true at the first formula or non-blank value in a visible sheet's used range; a
    /// sheet holding only whitespace strings, or only hidden sheets with content, counts as empty.
    /// </summary>
    private static bool WorkbookHasAnyValues(IWorkbook workbook)
    {
        foreach (IWorksheet worksheet in workbook.Worksheets)
        {
            if (worksheet.Visible != SheetVisibility.Visible)
            {
                continue;
            }

            IRange? usedRange = worksheet.UsedRange;
            if (usedRange == null)
            {
                continue;
            }

            for (int row = usedRange.Row; row <= usedRange.Row2; row++)
            {
                for (int column = usedRange.Column; column <= usedRange.Column2; column++)
                {
                    IRange? cell = worksheet.Cells[row, column];
                    if (cell?.HasFormula == true)
                    {
                        return true;
                    }

                    object? value = cell?.Value;
                    if (value is string text)
                    {
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            return true;
                        }
                    }
                    else if (value != null)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Recalculates against the current selection before exporting so the output matches the live
    /// selection; does nothing without a workbook.
    /// </summary>
    private void Report_Click(object sender, RoutedEventArgs e)
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            RecalculateSpread();
            ReportViewExporter.TryExportFromView(
                SpreadControl,
                ReportOutputPaths.GetOutputRootFolder(),
                SampleSelectionCoordinator.Current.CurrentRelativePath,
                AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName,
                true);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void ReportSelection_Click(object sender, RoutedEventArgs e)
    {
        ExportReportsForSamples(BatchSampleSelection.ResolveFromCoordinator(fallbackToAll: true));
    }

    private void ReportAll_Click(object sender, RoutedEventArgs e)
    {
        ExportReportsForSamples(ApplicationContext.Batch?.Samples ?? new ItemList<Sample>());
    }

    /// <summary>
    /// Reports each sample path once, in acquisition time order; for example two samples sharing
    /// "A.d" in different case give one entry, and a list with no usable paths shows a notice
    /// instead.
    /// </summary>
    private void ExportReportsForSamples(IEnumerable<Sample> samples)
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        var relativePaths = samples
            .Where(static s => !string.IsNullOrWhiteSpace(s.RelativeFilePath))
            .OrderBy(static s => s.AcqDateTime)
            .Select(static s => s.RelativeFilePath!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (relativePaths.Count == 0)
        {
            MessageBox.Show(
                "There are no samples to report.",
                "Valrebex",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        string outputRoot = ReportOutputPaths.GetOutputRootFolder();
        string? compoundName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            RecalculateSpread();
            ReportViewExporter.TryExportSamplesFromView(
                SpreadControl,
                outputRoot,
                relativePaths,
                compoundName,
                true);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Context for the view spread, owned by the window hosting this view.
    /// </summary>
    private SpreadDesignerContext CreateViewContext()
    {
        return new SpreadDesignerContext(this, SpreadControl, Window.GetWindow(this));
    }

    /// <summary>
    /// Each defined action first recalculates so it runs against the current selection, with the
    /// wait cursor shown until it returns.
    /// </summary>
    private void RunDefinedImport()
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            RecalculateSpread();
            SpreadDesignerOperations.TryDefinedImport(CreateViewContext());
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void RunDefinedReport()
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            RecalculateSpread();
            SpreadDesignerOperations.TryDefinedReport(CreateViewContext());
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void RunDefinedExport()
    {
        if (SpreadControl.Workbook == null)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            RecalculateSpread();
            SpreadDesignerOperations.TryDefinedExport(CreateViewContext());
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Reuses an open designer window when one can be found; otherwise the stale designer
    /// references are cleared before a new window is built.
    /// </summary>
    private void OpenDesigner()
    {
        if (_designSpread != null)
        {
            // A previous designer window is still open.
            // Bring it forward instead of stacking a second independent designer on the same spread.
            if (TryActivateDesignerWindow())
            {
                return;
            }

            // Stale state (designer was closed but the reference lingered) — fall through and reopen.
            _designSpread = null;
            _designRibbon = null;
            _designerWorkbook = null;
            _designerWindow = null;
        }

        // View protection stays suppressed for the whole designer session; the Closed handler
        // turns it back on and protects the view spread again.
        ReportWorkbookProtection.SuppressViewProtection = true;
        ReportWorkbookProtection.Unprotect(SpreadControl);
        MainWindow designerWindow = new(SpreadControl);
        _designerWindow = designerWindow;
        // Lets the hosted designer ask this view before closing; the Closed handler clears it
        // again.
        HostedDesignerCloseSupport.ConfirmClose = ConfirmDesignerCloseFromHost;

        if (_designerWindow != null)
        {
            _designerWindow.Title = BuildDesignerWindowTitle();
            SpreadDesignerTheme.Apply(_designerWindow);
            HookDesignerWindowChromeRefresh(_designerWindow);
            WindowDesktop.EnsureOnDesktop(_designerWindow);
        }

        designerWindow.Show();
        // The window is moved onto the desktop again after Show, once it has its shown position.
        WindowDesktop.EnsureOnDesktop(_designerWindow);
        RefreshWorkbookSelectorItems(selectCurrent: true);

        // On close, timers and designer hooks are released and the designer spread is flushed
        // before its reference is dropped; the view's formulas are then rebuilt and its document
        // saved.
        designerWindow.Closed += (_, _) =>
        {
            HostedDesignerCloseSupport.ConfirmClose = null;
            StopDesignerWorkbookTimer();
            _designerNavigationRecalcTimer.Stop();
            SpreadDesignerContextMenus.Detach();
            UnhookCellNavigationEvents(_designSpread);
            UnhookDesignerPersistenceEvents();

            if (_designSpread != null)
            {
                ReportLayoutPersistence.Flush(_designSpread);
            }

            _designSpread = null;
            _designerWindow = null;
            _designRibbon = null;
            _designerWorkbook = null;

            // Spread is the view spread, so its lambdas and visual formulas are rebuilt and rows
            // and columns hidden again for view mode.
            SuspendCalculation(Spread, () =>
            {
                FormulaRebuild.CreateLambdasForCustomFunctions(Spread);
                FormulaRebuild.ResetVisualFormulas(Spread);
                if (Spread.Workbook != null)
                {
                    RowColumnVisibility.Apply(Spread.Workbook, showAll: false);
                }

                ApplyViewModeChrome();
            });
            RefreshMethodPathIfNeeded();
            FlushReportDocument();
            ReportWorkbookProtection.SuppressViewProtection = false;
            ReportWorkbookProtection.Protect(SpreadControl);
            ReportBatchDirtyNotifier.NotifyBatchModified(this);
            RefreshWorkbookSelectorItems(selectCurrent: true);
        };

        // The designer's embedded spread becomes the designer spread; drag-fill and zoom are
        // turned on for editing.
        _designSpread = SpreadDesignerReflection.GetEmbeddedReport(designerWindow);
        _designSpread.AllowDragFill = true;
        _designSpread.AllowUserZoom = true;
        _designRibbon = SpreadDesignerReflection.GetEmbeddedRibbon(designerWindow);
        SpreadDesignerSidePanel.ScheduleCustomization(designerWindow, _designRibbon, this, _designSpread);

        if (_designSpread != null)
        {
            CellNavigation.BindSpread(_designSpread, CellNavigationScope.Designer);
            FunctionRegistration.RegisterValrebexFunctions(_designSpread);
            HookCellNavigationEvents(_designSpread);
            HookDesignerPersistenceEvents();

            // Lambdas and visual formulas are rebuilt with calculation off, then all rows and
            // columns are shown and zero sizes restored so hidden parts can be edited.
            SuspendCalculation(_designSpread, () =>
            {
                FormulaRebuild.CreateLambdasForCustomFunctions(_designSpread);
                FormulaRebuild.ResetVisualFormulas(_designSpread);
            });

            if (_designSpread.Workbook != null)
            {
                RowColumnVisibility.Apply(_designSpread.Workbook, showAll: true);
                RowColumnVisibility.RestoreZeroSizes(_designSpread.Workbook);
            }

            ApplyDesignerViewChrome();

            SpreadDesignerContext context = new(
                this,
                _designSpread,
                designerWindow);
            SpreadDesignerContextMenus.Attach(_designSpread, context, designerWindow);

            // The workbook is remembered so the timer can notice a swap, and navigation targets
            // are calculated once before the timer starts.
            _designerWorkbook = _designSpread.Workbook;
            RecalculateDesignerNavigationTargets();
            StartDesignerWorkbookTimer();
        }

    }

    /// <summary>
    /// Falls back to the window holding the designer spread when no window reference is stored;
    /// false means nothing was found and a new designer is opened.
    /// </summary>
    private bool TryActivateDesignerWindow()
    {
        Window? designerWindow = _designerWindow
            ?? (_designSpread != null ? Window.GetWindow(_designSpread) : null);
        if (designerWindow == null)
        {
            return false;
        }

        WindowDesktop.EnsureOnDesktop(designerWindow);
        return true;
    }

    /// <summary>
    /// A new one-second background-priority timer is made for each designer session and released by
    /// StopDesignerWorkbookTimer when the designer closes.
    /// </summary>
    private void StartDesignerWorkbookTimer()
    {
        _designerWorkbookTimer = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(1000)
        };
        _designerWorkbookTimer.Tick += OnDesignerWorkbookTimerTick;
        _designerWorkbookTimer.Start();
    }

    private void StopDesignerWorkbookTimer()
    {
        if (_designerWorkbookTimer == null)
        {
            return;
        }

        _designerWorkbookTimer.Stop();
        _designerWorkbookTimer.Tick -= OnDesignerWorkbookTimerTick;
        _designerWorkbookTimer = null;
    }

    /// <summary>
    /// Reapplies the selection names on each tick; the full setup runs again only when the
    /// designer's workbook object differs from the last one seen.
    /// </summary>
    private void OnDesignerWorkbookTimerTick(object? sender, EventArgs e)
    {
        if (_designSpread == null)
        {
            return;
        }

        // The workbook instance can be swapped when the user opens or loads a workbook.
        (string? samplePath, string? compoundName, string? smpKey) = GetCurrentSelection();
        WorkbookNames.Apply(_designSpread, samplePath, compoundName, smpKey);

        var currentWorkbook = _designSpread.Workbook;
        if (ReferenceEquals(currentWorkbook, _designerWorkbook))
        {
            return;
        }

        _designerWorkbook = currentWorkbook;

        // Workbook swapped: re-register functions and force formula visual resets
        // as on initial designer open.
        FunctionRegistration.RegisterValrebexFunctions(_designSpread);
        SuspendCalculation(_designSpread, () =>
        {
            FormulaRebuild.CreateLambdasForCustomFunctions(_designSpread);
            FormulaRebuild.ResetVisualFormulas(_designSpread);
            if (currentWorkbook != null)
            {
                RowColumnVisibility.Apply(currentWorkbook, showAll: true);
                RowColumnVisibility.RestoreZeroSizes(currentWorkbook);
                foreach (IWorksheet worksheet in currentWorkbook.Worksheets)
                {
                    // Each sheet's active cell moves to the first cell after the swap.
                    worksheet.View?.SetActiveCell(0, 0);
                }
            }
        });

        RecalculateDesignerNavigationTargets();
    }

    /// <summary>
    /// With no spread the action runs directly, without suspending anything.
    /// </summary>
    private void SuspendCalculation(BelnoRex? spread, Action action)
    {
        if (spread == null)
        {
            action();
            return;
        }

        RunWithSpreadUpdatesSuspended(action, spread);
    }

    // Holds updates on each distinct workbook set and switches its calculation engine off while the
    // action runs; the saved calculation mode is restored before EndUpdate.
    private void RunWithSpreadUpdatesSuspended(Action action, params BelnoRex?[] spreads)
    {
        // Default to the view spread and the designer spread.
        if (spreads.Length == 0)
        {
            // Null entries such as a closed designer are skipped by the workbook-set lookup below.
            spreads = [SpreadControl, _designSpread];
        }

        // Previous flag values are restored in finally instead of cleared, so a nested call does
        // not end the outer call's suspension early.
        bool previousSuppressCellNavigation = _suppressCellNavigation;
        bool previousSuspendViewState = _suspendViewStatePersistence;
        bool previousSuspendPersistence = _suspendPersistence;
        _suppressCellNavigation = true;
        _suspendViewStatePersistence = true;
        _suspendPersistence = true;

        var seenBeginUpdate = new List<IWorkbookSet>();
        var suspendedEngines = new List<(CalculationEngine Engine, Calculation Saved)>();
        foreach (BelnoRex? spread in spreads)
        {
            IWorkbookSet? workbookSet = spread?.Workbook?.WorkbookSet;
            if (workbookSet == null || seenBeginUpdate.Contains(workbookSet))
            {
                // Spreads sharing a workbook set get a single BeginUpdate.
                continue;
            }

            seenBeginUpdate.Add(workbookSet);
            workbookSet.BeginUpdate();

            CalculationEngine? engine = workbookSet.CalculationEngine;
            if (engine != null)
            {
                // Separate workbook sets can share one engine, so each engine's mode is saved once
                // and restored once.
                bool alreadySuspended = false;
                foreach ((CalculationEngine suspendedEngine, _) in suspendedEngines)
                {
                    if (ReferenceEquals(suspendedEngine, engine))
                    {
                        alreadySuspended = true;
                        break;
                    }
                }

                if (!alreadySuspended)
                {
                    suspendedEngines.Add((engine, engine.Calculation));
                }
            }
        }

        foreach ((CalculationEngine engine, _) in suspendedEngines)
        {
            // Turning calculation off stops each edit inside the action from recalculating the
            // workbook.
            engine.Calculation = Calculation.None;
        }

        try
        {
            action();
        }
        finally
        {
            // Restore engine.Calculation before EndUpdate.
            foreach ((CalculationEngine engine, Calculation saved) in suspendedEngines)
            {
                engine.Calculation = saved;
            }

            // Each workbook set that got BeginUpdate gets one EndUpdate.
            foreach (IWorkbookSet workbookSet in seenBeginUpdate)
            {
                workbookSet.EndUpdate();
            }

            _suspendPersistence = previousSuspendPersistence;
            _suspendViewStatePersistence = previousSuspendViewState;
            _suppressCellNavigation = previousSuppressCellNavigation;
        }
    }

    internal UIElement? DesignRibbon => _designRibbon;

    /// <summary>
    /// A stored name replaces the current one only when it is not blank.
    /// </summary>
    private void ResolveWorkbookNameFromViewState()
    {
        string? stored = ReportViewStateStore.TryGetActiveWorkbookName(_viewUserName);
        if (!string.IsNullOrWhiteSpace(stored))
        {
            _currentWorkbookName = stored!;
        }
    }

    /// <summary>
    /// Lists the batch's workbook names and selects the current one, falling back to the first name
    /// when it is not listed; does nothing before the view is loaded.
    /// </summary>
    internal void RefreshWorkbookSelectorItems(bool selectCurrent = false)
    {
        if (!IsLoaded)
        {
            return;
        }

        IReadOnlyList<string> names = MethodWorkbookCatalog.ListWorkbookNames(
            ApplicationContext.Batch?.BatchInfo?.FilePath).ToList();

        if (!names.Any(name => string.Equals(name, _currentWorkbookName, StringComparison.OrdinalIgnoreCase)))
        {
            _currentWorkbookName = names[0];
        }

        _suspendWorkbookSelection = true;
        try
        {
            // Fills and selects under the suspend flag so the SelectionChanged handler does not
            // start a workbook switch.
            WorkbookSelector.ItemsSource = names;
            WorkbookSelector.SelectedItem = names.FirstOrDefault(
                                               name => string.Equals(name, _currentWorkbookName, StringComparison.OrdinalIgnoreCase))
                                           ?? names[0];
            if (selectCurrent && WorkbookSelector.SelectedItem is string selected)
            {
                _currentWorkbookName = selected;
            }

            // The selector is disabled while the designer owns the spread.
            WorkbookSelector.IsEnabled = !IsDesignerOpen && names.Count > 0;
        }
        finally
        {
            _suspendWorkbookSelection = false;
        }
    }

    /// <summary>
    /// Switches only on a user selection of a different name while no designer is open.
    /// </summary>
    private void WorkbookSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_suspendWorkbookSelection || IsDesignerOpen)
        {
            return;
        }

        if (WorkbookSelector.SelectedItem is not string name ||
            string.Equals(name, _currentWorkbookName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        TrySwitchWorkbook(name);
    }

    /// <summary>
    /// Switches this view (and optionally <paramref name="targetSpread"/>) to a different named workbook.
    /// Flushes pending edits for the old name, persists the active name, then reloads. Returns <c>false</c>
    /// when the name is invalid or when the switch is blocked by an active designer session.
    /// </summary>
    internal bool TrySwitchWorkbook(string workbookName, BelnoRex? targetSpread = null)
    {
        // Without a target spread, the open designer blocks the switch.
        if (IsDesignerOpen && targetSpread == null)
        {
            return false;
        }

        // Trimmed names are compared ignoring case; for example " report " matches the current
        // "Report" and returns true without doing anything.
        string normalized = workbookName.Trim();
        if (string.Equals(normalized, _currentWorkbookName, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string? validationError = MethodWorkbookCatalog.ValidateWorkbookName(normalized);
        if (validationError != null)
        {
            MessageBox.Show(validationError, "Workbook", MessageBoxButton.OK, MessageBoxImage.Warning);
            RefreshWorkbookSelectorItems(selectCurrent: true);
            return false;
        }

        BelnoRex spread = targetSpread ?? SpreadControl;
        // Unsaved view edits are written under the old name before the name changes.
        if (targetSpread == null && (IsModified || ReportLayoutPersistence.HasPendingChanges(SpreadControl)))
        {
            FlushReportDocument();
        }

        // The loaded path is cleared so the reload below reads the new workbook's file instead of
        // being skipped.
        _currentWorkbookName = normalized;
        _loadedMethodDocumentPath = null;
        ReportViewStateStore.SaveActiveWorkbookName(_viewUserName, _currentWorkbookName);

        // The scheduled save is dropped and its context retargeted, so a later save writes to the
        // new workbook's file.
        ReportLayoutPersistence.CancelPendingSave(spread);
        ReportLayoutPersistence.ReplacePendingContext(spread, BuildPersistenceContext());

        RefreshWorkbookSelectorItems(selectCurrent: true);

        // For the view spread, the new workbook is reloaded from disk and its formulas rebuilt at
        // Loaded priority.
        if (targetSpread == null)
        {
            ReloadWorkbookFromDisk(_viewUserName);
            SpreadControl.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(RecalculateValrebexFormulas));
            return true;
        }

        // Designer open: load the stored workbook into the target spread, or reset it when none exists.
        _suspendPersistence = true;
        try
        {
            ReportWorkbookProtection.Unprotect(spread);
            if (!ReportLayoutStore.TryLoad(spread, BuildPersistenceContext()))
            {
                spread.Reset();
                FunctionRegistration.RegisterValrebexFunctions(spread);
            }
        }
        finally
        {
            _suspendPersistence = false;
        }

        if (_designerWindow != null)
        {
            _designerWindow.Title = BuildDesignerWindowTitle();
        }

        return true;
    }

    /// <summary>
    /// Saves the current designer spread under a different method workbook name
    /// and switches this view to the new name.
    /// </summary>
    internal bool TrySaveWorkbookAs(string newWorkbookName)
    {
        // Works only while a designer is open; rejects invalid names, asks for a saved batch first
        // and asks before overwriting an existing name.
        if (_designSpread == null)
        {
            return false;
        }

        string? validationError = MethodWorkbookCatalog.ValidateWorkbookName(newWorkbookName);
        if (validationError != null)
        {
            MessageBox.Show(validationError, "Save workbook as", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        string normalized = MethodWorkbookCatalog.NormalizeWorkbookName(newWorkbookName);
        string? batchFilePath = ApplicationContext.Batch?.BatchInfo?.FilePath;
        if (string.IsNullOrWhiteSpace(batchFilePath))
        {
            MessageBox.Show(
                "Save the batch first.",
                "Save workbook as",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return false;
        }

        if (MethodWorkbookCatalog.ListWorkbookNames(batchFilePath)
            .Any(name => string.Equals(name, normalized, StringComparison.OrdinalIgnoreCase)))
        {
            if (MessageBox.Show(
                    _designerWindow,
                    $"A workbook named '{normalized}' already exists. Overwrite it?",
                    "Save workbook as",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return false;
            }
        }

        // The pending save for the old name is dropped before the name changes, then the spread is
        // written under the new name and the name is registered in the batch's catalog.
        ReportLayoutPersistence.CancelPendingSave(_designSpread);
        _currentWorkbookName = normalized;
        ReportLayoutPersistence.Save(_designSpread, BuildPersistenceContextForDesigner());
        MethodWorkbookCatalog.EnsureRegistered(batchFilePath!, normalized);
        ReportLayoutPersistence.ReplacePendingContext(_designSpread, BuildPersistenceContextForDesigner());
        ReportLayoutPersistence.MarkClean(_designSpread);
        SpreadDesignerReflection.ClearDesignerDirtied(_designerWindow);

        // Records the new file as the loaded document, so a later reload of the same name is
        // skipped.
        _loadedMethodDocumentPath = ReportLayoutStore.TryGetDocumentPath(BuildPersistenceContext());
        ReportViewStateStore.SaveActiveWorkbookName(_viewUserName, _currentWorkbookName);
        RefreshWorkbookSelectorItems(selectCurrent: true);
        if (_designerWindow != null)
        {
            _designerWindow.Title = BuildDesignerWindowTitle();
        }

        ReportBatchDirtyNotifier.NotifyBatchModified(this);
        return true;
    }

    /// <summary>
    /// Refreshes the workbook selector after the workbook list changed and reloads the current workbook.
    /// </summary>
    internal void NotifyWorkbooksChanged(string? preferredWorkbookName = null)
    {
        // Applies a preferred name when given, refills the selector and reloads either the
        // designer spread or the view spread.
        string previousWorkbookName = _currentWorkbookName;
        if (!string.IsNullOrWhiteSpace(preferredWorkbookName))
        {
            _currentWorkbookName = preferredWorkbookName!;
        }

        RefreshWorkbookSelectorItems(selectCurrent: true);

        if (IsDesignerOpen)
        {
            // With the designer open, load into the designer spread, falling back to the persisted document.
            string targetWorkbookName = _currentWorkbookName;
            // The old name is put back so TrySwitchWorkbook sees a change; otherwise its same-name
            // check returns true without loading anything.
            _currentWorkbookName = previousWorkbookName;
            // When the switch is refused, the designer spread is reloaded from the persisted
            // document instead.
            if (!TrySwitchWorkbook(targetWorkbookName, _designSpread) && _designSpread != null)
            {
                ReloadPersistedDocumentIntoSpread(_designSpread);
            }

            if (_designerWindow != null)
            {
                _designerWindow.Title = BuildDesignerWindowTitle();
            }

            return;
        }

        // The loaded path is cleared so the reload reads the file even when its path is unchanged.
        _loadedMethodDocumentPath = null;
        ReloadWorkbookFromDisk(_viewUserName);
        SpreadControl.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(RecalculateValrebexFormulas));
    }
}
