/*
 * Hosts the grid configuration editor and loads its state from whichever grid surface is currently
 * selected. The constructor wires selection, model, tab and language events, attaches the window's
 * chrome to the app services, and finally calls LoadFromSelection. LoadFromSelection resets the
 * per-view state, takes it from the saved layout document if there is one and otherwise from the
 * surface's settings, then rebuilds the editor panes. It clears its own loading guards later, at
 * application idle. Static session fields carry tab choices across reloads and across window
 * instances. The Closed handler applies the current settings one last time and unhooks the static
 * and shared events.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using Fast.Dock.Host;
using Fast.Wpf;
using Valrebex.WPF.Views.Utilities;

#pragma warning disable CA1416
namespace Valrebex.WPF.Views.Suite;


public partial class GridConfigurationWindow
{
    [DllImport("user32.dll")]
    private static extern uint GetDoubleClickTime();
    
    /// <summary>
    /// The bound view class and user name identify the view whose layout is loaded and saved.
    /// OnSelectionChanged compares the class ordinally and the user name ignoring case.
    /// </summary>
    private string _boundViewClass = "";
    private string _boundViewUser = "";
    private IReadOnlyList<FastColumnDefinition> _catalog = Array.Empty<FastColumnDefinition>();
    private List<FieldRow> _fields = [];
    /// <summary>
    /// Ordinal comparison, so source names that differ only in case count as different sources.
    /// </summary>
    private readonly HashSet<string> _checkedSources = new(StringComparer.Ordinal);
    private GridToolBarOverlaySettings _overlay = new();
    private FastEditorUiState _editorUi = new();
    private readonly List<Action> _segmentPreviewRefreshers = [];
    private readonly List<Action> _pickerLanguageRefreshers = [];

    private FastGridAppearance _appearance = new();
    private FastGridNavigation _navigation = new();
    private string _presetName = "Analyst";

    private const string AppearanceContentId = "Appearance";
    private const string HeadersContentId = "Headers";
    private const string LayoutContentId = "Layout";
    private const string InteractionContentId = "Interaction";
    private const string RecordsContentId = "Records";
    private const string NavigationContentId = "Navigation";
    private const string SelectedContentId = "SelectedFields";
    private const string AvailableContentId = "AvailableFields";

    /// <summary>
    /// _loading stops handlers from reacting while the editor rebuilds. _selectionGate is a
    /// counter: each load adds one, and each deferred idle callback removes one.
    /// </summary>
    private bool _loading;
    private bool _applying;
    private bool _absorbingHostLayout;
    private int _selectionGate;
    private bool _liveApplyQueued;
    private bool _liveApplyPending;
    private FrameworkElement? _boundSurface;
    private FloatingOptionStrip? _viewTitleStrip;
    private bool _overlayDirty;
    /// <summary>
    /// These are static, so they outlive a single window and survive a reload for a different view.
    /// CaptureSessionEditorTabs writes them and ApplySessionEditorTabsToEditorUi reads them.
    /// </summary>
    private static string? s_sessionMainTab;
    private static string? s_sessionGridOptionsTab;
    private static string? s_sessionFieldOptionsTab;
    private static string? s_sessionFieldsDockLayoutJson;
    private FieldRow? _activeField;
    private int? _surfaceQualifierSlot;
    private FastFieldChartOptions? _fieldOptionsChart;
    private FastFieldHtmlOptions? _fieldOptionsHtml;
    private FastChartFieldKind _fieldOptionsKind;
    private bool _fieldOptionsBuilt;
    private bool _dockLayoutRestored;
    private bool _fieldGridsRebindQueued;
    private DispatcherTimer? _deferredChartFieldTabTimer;
    private object? _appearanceContent;
    private object? _headersContent;
    private object? _layoutContent;
    private object? _interactionContent;
    private object? _recordsContent;
    private object? _navigationContent;
    private object? _selectedFieldsContent;
    private object? _availableFieldsContent;

    public GridConfigurationWindow()
    {
        InitializeComponent();
        RegisterPreviewViewers(SelectedFieldsGrid);
        RegisterPreviewViewers(AvailableFieldsGrid);

        // FastSurfaceSelection.Changed is reached through the type, so it is a static event. Its
        // handler keeps this window reachable until the Closed handler removes it.
        FastSurfaceSelection.Changed += OnSelectionChanged;
        SelectedFieldsGrid.Selection.SelectionChanged += OnSelectedFieldChanged;
        AvailableFieldsGrid.Selection.SelectionChanged += OnAvailableFieldChanged;
        SelectedFieldsGrid.Model.Changed += OnSelectedFieldsModelChanged;
        MainTabs.SelectionChanged += OnMainTabsSelectionChanged;
        FieldSegmentTabs.SelectionChanged += (_, _) => PersistEditorUiState();
        // LoadFromSelection runs from the constructor, before Loaded fires. The dock layout is
        // restored here only if that earlier call did not already restore it.
        Loaded += (_, _) =>
        {
            LocalizeChrome();
            CaptureDockContents();
            if (!_dockLayoutRestored)
                RestoreFieldsDockLayout();
        };
        Closed += (_, _) =>
        {
            // The queued live-apply flag is cleared and then ApplyCurrent is called directly.
            // OnSelectionChanged uses the same order before it switches views.
            CancelDeferredChartFieldTab();
            _liveApplyQueued = false;
            ApplyCurrent();
            FastSurfaceSelection.Changed -= OnSelectionChanged;
            // Languages is touched only after the app services are initialized, so the unsubscribe
            // is guarded the same way.
            if (FastAppServices.IsInitialized)
                FastAppServices.Languages.LanguageChanged -= OnLanguageChanged;
            // The singleton is cleared only if it still points at this window, so a newer instance
            // is never dropped.
            if (ReferenceEquals(_instance, this))
                _instance = null;
        };

        // Initialize comes before InstallShell, the Attach calls and the LanguageChanged
        // subscription, all of which use the services.
        FastAppServices.Initialize();
        FastAppServices.InstallShell(this, MainMenuBar);
        FastAppServices.Attach(FooterBar);
        FastAppServices.Attach(MainTabs);
        FastAppServices.Attach(FieldSegmentTabs);
        FastAppServices.Attach(FieldOptionsStrip);
        FastAppServices.Attach(FieldIndicatorsStrip);
        FastAppServices.Attach(SourceFilterStrip);
        FastAppServices.Attach(FieldsDock);
        FooterBar.AddClose(() => Close(), true);
        FastAppServices.Languages.LanguageChanged += OnLanguageChanged;
        DialogWindowPlacement.Register(this, "GridConfiguration");
        LocalizeChrome();

        // Runs last, after every handler is wired and the chrome is localized.
        LoadFromSelection();
    }

    private void CaptureSessionEditorTabs()
    {
        // Does nothing during a load, so tab switches caused by the rebuild are not recorded as
        // user choices. Blank tab ids leave the earlier session value in place.
        if (_loading)
            return;
        s_sessionMainTab = MainTabs.SelectedItem == FieldConfigTab ? "Field" : "Grid";
        var gridTab = CurrentOptionsTabId();
        if (!string.IsNullOrWhiteSpace(gridTab))
            s_sessionGridOptionsTab = gridTab;
        var fieldTab = CurrentTabHeader(FieldSegmentTabs);
        if (!string.IsNullOrWhiteSpace(fieldTab))
            s_sessionFieldOptionsTab = fieldTab;
    }

    private void ApplySessionEditorTabsToEditorUi()
    {
        // Only non-blank session values override the editor state loaded from the document.
        if (!string.IsNullOrWhiteSpace(s_sessionMainTab))
            _editorUi.MainTab = s_sessionMainTab!;
        if (!string.IsNullOrWhiteSpace(s_sessionGridOptionsTab))
            _editorUi.GridOptionsTab = s_sessionGridOptionsTab;
        if (!string.IsNullOrWhiteSpace(s_sessionFieldOptionsTab))
            _editorUi.FieldOptionsTab = s_sessionFieldOptionsTab;
    }

    private void LoadFromSelection()
    {
        CancelDeferredChartFieldTab();
        // Raising the gate and setting _loading together block OnSelectionChanged and other
        // handlers until the idle callback in the finally block.
        _selectionGate++;
        _loading = true;
        InvalidateFieldOptionsPanel();
        try
        {
            _boundViewClass = FastSurfaceSelection.ViewClassName;
            _boundViewUser = FastSurfaceSelection.ViewUserName;
            _boundSurface = FastSurfaceSelection.ActiveSurface;
            _catalog = FastSurfaceSelection.Catalog;

            FastLayoutDocument? saved = null;
            // Defaults are reset before the load is tried, so nothing from the previously bound
            // view carries over when no document exists.
            _appearance = new FastGridAppearance();
            _navigation = FastGridNavigation.FromBuiltIn(FastSurfaceSelection.ViewClassName, FastSurfaceSelection.ViewUserName);
            _editorUi = new FastEditorUiState();
            _presetName = "Analyst";

            if (FastLayoutStore.TryLoad(_boundViewUser, _boundViewClass, out var doc))
            {
                saved = doc;
                doc.Normalize();
                _appearance = doc.Appearance.Clone();
                _navigation = doc.Navigation.Clone();
                // A document without editor state gets a fresh FastEditorUiState.
                _editorUi = doc.EditorUi ?? new FastEditorUiState();
                if (!string.IsNullOrWhiteSpace(doc.PresetName))
                    _presetName = doc.PresetName!;
            }
            else if (_boundSurface != null)
            {
                _navigation = FastGridNavigation.FromSettings(GridNavigationSettingsStore.Get(_boundSurface));
            }

            // Applied after the document is read, so tab choices made earlier in this session win
            // over the saved tabs.
            ApplySessionEditorTabsToEditorUi();
            BuildFieldRows(saved);
            RestoreCheckedSources();
            LoadOverlay();
            RebuildGridOptionsTabs();
            RebuildSourceFilterStrip();
            // The dock layout is restored only once per window. Later loads only make sure the
            // option panes exist and size themselves.
            if (!_dockLayoutRestored)
                RestoreFieldsDockLayout();
            else
            {
                EnsureAllOptionsPanesPresent();
                EnsureOptionsPaneAutoHeight();
            }
            SyncFieldConfigTabAvailability();
            RestoreEditorTabs();
            RebindFieldGrids();
            SelectActiveFieldFromSurfaceQuiet();
            RefreshBoundViewChrome();
        }
        finally
        {
            // Deferred to ApplicationIdle so that selection and layout events raised by the
            // rebuild still see _loading set and a nonzero gate. Example: the constructor's load
            // raises the gate from 0 to 1, a second load before idle raises it to 2, and the two
            // idle callbacks bring it back to 0. The decrement never goes below 0.
            Dispatcher.BeginInvoke(() =>
            {
                _loading = false;
                if (_selectionGate > 0)
                    _selectionGate--;
                SelectEditorTabForActiveField(false);
            }, DispatcherPriority.ApplicationIdle);
        }
    }
}
