/*
 * Builds and maintains a WPF docking tree of nested panels and named tool panes, places content
 * into those panes by dock site, and saves or restores the tree as JSON. InitializeLayout creates
 * a vertical root holding a top dock, a horizontal middle band and a bottom dock. The middle band
 * holds the left dock, a vertical center column and a right column of four stacked panes; the
 * center column holds two quadrant rows around a center-upper band. Each pane is reached through
 * one private field per dock site, which SetPane, GetPane and the rebinding passes keep in step
 * with the live tree after a load or when a pane has gone missing. LoadSettings reuses on-screen
 * content by content id, caches or disposes the content it drops, and rebuilds missing structure;
 * virtual hooks let a derived host add repairs, logging and content creation. Call
 * InitializeLayout or a load before docking, and call CompleteHostManagedLayoutLoad after a load
 * in which the host controls visibility.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Dock.Layout;
using Fast.Dock.Layout.Serialization;
using WpfApplicationDispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace Fast.Dock.Host;

/// <summary>
/// Host-agnostic Fast.Dock layout construction, well-named panes, and layout persistence.
/// </summary>
public class WorkspaceLayoutHelper
{
    /// <summary>
    /// Upper bound on the detached contents kept for reuse between loads; adding a seventeenth
    /// distinct entry evicts and disposes the oldest one.
    /// </summary>
    private const int MaxDetachedContentCacheEntries = 16;
    /// <summary>
    /// Holds contents that left the tree during a load but were kept for a later load, keyed by
    /// content id with ordinal comparison. LoadSettings seeds its reusable set from this map.
    /// </summary>
    private readonly Dictionary<string, object> _detachedContentCache;
    /// <summary>
    /// Holds the cache keys in insertion order, oldest first. It must hold exactly the keys of the
    /// cache, so that eviction in AddDetachedContentToCache removes and disposes the right entry.
    /// </summary>
    private readonly LinkedList<string> _detachedContentCacheOrder;
    private LayoutRoot? _layoutRoot;

    /// <summary>
    /// True until the first LoadSettings call that gets past the file check has finished; passed to
    /// OnLayoutLoadFinished and used to compute the host-managed pending flag.
    /// </summary>
    private bool _isFirstLayoutLoad;
    /// <summary>
    /// Set by a host-managed load that was not the first one. CompleteHostManagedLayoutLoad
    /// consumes and resets it, then passes its value to OnCompleteHostManagedLayoutLoad.
    /// </summary>
    private bool _hostManagedLayoutPendingDeferredWork;

    /// <summary>
    /// These fields cache the panels and panes of the live tree. Each may be null or may point at
    /// an element that is no longer attached, which is why EnsureDockPaneExists checks attachment
    /// before trusting one.
    /// </summary>
    private LayoutPanel? _rootPanel;
    private LayoutToolPane? _topDockPane;
    private LayoutPanel? _middlePanel;
    private LayoutToolPane? _leftDockPane;
    private LayoutPanel? _centerPanel;
    private LayoutPanel? _topQuadrantsPanel;
    private LayoutPanel? _bottomQuadrantsPanel;
    private LayoutPanel? _rightColumnPanel;
    private LayoutToolPane? _rightOuterUpperPane;
    private LayoutToolPane? _rightOuterMiddlePane;
    private LayoutToolPane? _rightOuterLowerPane;
    private LayoutToolPane? _rightOuterBottomPane;
    /// <summary>
    /// Guards EnsureCenterUpperDockSizeHandler so that the size-changed handlers are subscribed
    /// only once for the life of this helper.
    /// </summary>
    private bool _centerUpperDockSizeHandlerAttached;
    private LayoutToolPane? _bottomDockPane;
    private LayoutToolPane? _centerUpperDockPane;
    /// <summary>
    /// This 300 px value is the floor enforced for the center-upper band. It is also reused as the
    /// initial quadrant row height in SetPanelSizes and as the default width of new quadrant panes.
    /// </summary>
    private const double MinCenterUpperDockHeightPixels = 300.0;
    private LayoutToolPane? _topLeftQuadrantPane;
    private LayoutToolPane? _topRightQuadrantPane;
    private LayoutToolPane? _bottomLeftQuadrantPane;
    private LayoutToolPane? _bottomCenterQuadrantPane;
    private LayoutToolPane? _bottomRightQuadrantPane;
    private LayoutPanel? _methodNamesRowPanel;
    private LayoutPanel? _methodNamesStackPanel;
    private LayoutToolPane? _methodNamesLeftPane;
    private LayoutToolPane? _methodNamesStack1Pane;
    private LayoutToolPane? _methodNamesStack2Pane;
    private LayoutToolPane? _methodNamesStack3Pane;
    private LayoutToolPane? _methodNamesStack4Pane;
    private LayoutToolPane? _methodNamesStack5Pane;
    /// <summary>
    /// Guards the ToolHidden subscription so that repeated InitializeLayout calls do not stack
    /// handlers.
    /// </summary>
    private bool _toolHiddenHandlerAttached;
    /// <summary>
    /// Sets the floor for the measured width and height in TryGetMiddlePanelAvailableSize.
    /// </summary>
    private const double MinMiddlePanelMeasurePixels = 80.0;
    /// <summary>
    /// The three middle-band weights sum to 100, so under star sizing they read as percentages of
    /// the band width: 200, 650 and 150 px of a 1000 px band.
    /// </summary>
    private const double MiddlePanelLeftDockStarWeight = 20.0;
    private const double MiddlePanelCenterStarWeight = 65.0;
    private const double MiddlePanelRightColumnStarWeight = 15.0;


    /// <summary>
    /// Stores the host window and dock control without touching the layout; nothing is built until
    /// InitializeLayout, LoadSettings or a docking call runs.
    /// </summary>
    public WorkspaceLayoutHelper(Window hostWindow, DockControl dock)
    {
        HostWindow = hostWindow;
        DockControl = dock;
        _detachedContentCache = new Dictionary<string, object>(StringComparer.Ordinal);
        _detachedContentCacheOrder = new LinkedList<string>();
        _isFirstLayoutLoad = true;
    }

    protected Window HostWindow { get; }

    protected DockControl DockControl { get; }

    /// <summary>
    /// Identifies the five quadrant panes internally; MapDockSiteToQuadrant converts the matching
    /// DockSites values into these.
    /// </summary>
    private enum Quadrants
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// Hook run as the last step of InitializeLayout, after SetPanelSizes, so overrides see a
    /// complete default tree with its pixel starting sizes.
    /// </summary>
    protected virtual void ConfigureHostLayoutAfterInit()
    {
    }

    /// <summary>
    /// Hook run at the end of a successful LoadSettings. At that point panes are rebound, missing
    /// panes are created or repaired and unreused content is cached or disposed, but the dock has
    /// not yet been made visible again.
    /// </summary>
    protected virtual void ConfigureHostLayoutAfterLoad()
    {
    }

    /// <summary>
    /// Hook used in place of CheckAndCreateMissingPanes when the loaded layout already has tool
    /// content; RepairToolPaneAssignment and MoveToolToPane are the helpers available to it.
    /// </summary>
    protected virtual void RepairMisplacedToolPanes()
    {
    }

    /// <summary>
    /// Hook run on every successful load after pane rebinding and repair, before the active
    /// selection is normalized.
    /// </summary>
    protected virtual void MigratePaneTitles()
    {
    }

    /// <summary>
    /// Receives, through ReloadSettingsForReusedViews, the content ids whose existing content
    /// objects the load reused; it runs right after deserialization.
    /// </summary>
    protected virtual void ReloadReusedViewSettings(HashSet<string> reusedContentIds)
    {
    }

    /// <summary>
    /// Called from LoadSettings' finally block only when the helper managed visibility itself. The
    /// first argument is false there, and the second tells whether this was the first load.
    /// </summary>
    protected virtual void OnLayoutLoadFinished(bool hostManagesVisibility, bool isFirstLoad)
    {
    }

    /// <summary>
    /// Called on the dispatcher by CompleteHostManagedLayoutLoad after the center-upper sizing; the
    /// argument is true when that host-managed load was not the first load.
    /// </summary>
    protected virtual void OnCompleteHostManagedLayoutLoad(bool pendingDeferredWork)
    {
    }

    /// <summary>
    /// Decides whether content that a load did not reuse goes into the detached cache (true) or is
    /// disposed (false); the base disposes all of it.
    /// </summary>
    protected virtual bool ShouldCacheDetachedContent(object content) => false;

    /// <summary>
    /// Run at the start of SaveLayout, before the target file is opened for writing.
    /// </summary>
    protected virtual void EnsureLayoutSaveDirectoriesExist()
    {
    }

    /// <summary>
    /// When false, CheckAndCreateMissingPanes skips the Names dock sites and
    /// EnsureLayoutAncestorsForSite does not build their structure.
    /// </summary>
    protected virtual bool SupportsNamesLayoutSites => false;

    /// <summary>
    /// Called once per content id before deserialization, and again from the serializer callback
    /// for ids that were not prebuilt. Overrides set resolvedContent, bump one counter and return
    /// true to keep the element; the counters only feed the timing log.
    /// </summary>
    protected virtual bool TryResolveLayoutContent(string contentId, Dictionary<string, object> reusableContentById,
        HashSet<string> reusedContentIds, out object? resolvedContent,
        ref int reusedCount, ref int createdCount, ref int canceledCount)
    {
        // The base resolves nothing, so every element of a loaded file is refused unless a
        // subclass overrides this.
        resolvedContent = null;
        canceledCount++;
        return false;
    }

    /// <summary>
    /// These are logging sinks, and the base ignores every message, so failures caught in this
    /// class are silent unless a subclass overrides them.
    /// </summary>
    protected virtual void LogWarning(string message)
    {
    }

    protected virtual void LogException(Exception ex, string? message = null)
    {
    }

    protected virtual void LogPerformance(string message, TimeSpan elapsed)
    {
    }

    /// <summary>
    /// Builds or completes the default tree and can be called again safely. Each element is created
    /// only when its field is null, and AddChildIfNotExists re-parents existing elements instead of
    /// duplicating them. SetPanelSizes resets the sizes at the end.
    /// </summary>
    public void InitializeLayout()
    {
        if (!_toolHiddenHandlerAttached)
        {
            // Hiding a tool turns into removal: the tool is detached from its pane, closed, and
            // the layout's garbage collection runs, so hidden tools do not stay in the tree.
            DockControl.ToolHidden += (_, e) =>
            {
                e.Tool.Parent?.RemoveChild(e.Tool);
                e.Tool.Close();
                DockControl.Layout.CollectGarbage();
            };
            _toolHiddenHandlerAttached = true;
        }

        // Reuses the dock control's existing LayoutRoot when one is set; otherwise it creates a
        // new root and assigns it to the control.
        _layoutRoot = DockControl.Layout ?? (DockControl.Layout = new LayoutRoot());

        if (_rootPanel == null)
        {
            _rootPanel = CreatePanel(Orientation.Vertical);
        }

        // Assigned on every call so that the current LayoutRoot shows the cached root panel.
        _layoutRoot.RootPanel = _rootPanel;

        // --- Create docking controls ---

        if (_topDockPane == null)
        {
            _topDockPane = CreateDockPane(dockHeight: 100);
        }

        // Pane names are the dock site enum names. TryParsePersistedDockSite reads them back after
        // a load to map panes to fields, so the names must stay equal to the enum member names.
        _topDockPane.Name = $"{DockSites.Top}";

        AddChildIfNotExists(_rootPanel, _topDockPane);

        if (_centerUpperDockPane == null)
        {
            _centerUpperDockPane = CreateDockPane(dockHeight: 100);
        }

        // This pane is not added to the tree here. While it stays detached, EnsureDockPaneExists
        // discards it and, when the site is first used, inserts a freshly created pane after the
        // top quadrant row.
        _centerUpperDockPane.Name = $"{DockSites.CenterUpperDock}";

        if (_middlePanel == null)
        {
            _middlePanel = CreatePanel(Orientation.Horizontal);
        }

        // The root children end up ordered top dock, middle band, bottom dock, because each one is
        // appended once in that order.
        AddChildIfNotExists(_rootPanel, _middlePanel);

        if (_leftDockPane == null)
        {
            _leftDockPane = CreateDockPane(dockWidth: 200);
        }

        _leftDockPane.Name = $"{DockSites.Left}";

        AddChildIfNotExists(_middlePanel, _leftDockPane);

        if (_centerPanel == null)
        {
            _centerPanel = CreatePanel(Orientation.Vertical);
        }

        AddChildIfNotExists(_middlePanel, _centerPanel);

        // Builds the two quadrant rows inside the center panel. It dereferences _centerPanel, so
        // it must run after the center panel is created above.
        ConfigureQuadrantPanels();

        if (_rightColumnPanel == null)
        {
            _rightColumnPanel = CreatePanel(Orientation.Vertical);
        }

        if (_rightOuterUpperPane == null)
        {
            _rightOuterUpperPane = CreateRightStackPane(DockSites.RightOuterUpper);
        }

        if (_rightOuterMiddlePane == null)
        {
            _rightOuterMiddlePane = CreateRightStackPane(DockSites.RightOuterMiddle);
        }

        if (_rightOuterLowerPane == null)
        {
            _rightOuterLowerPane = CreateRightStackPane(DockSites.RightOuterLower);
        }

        if (_rightOuterBottomPane == null)
        {
            _rightOuterBottomPane = CreateRightStackPane(DockSites.RightOuterBottom);
        }

        AddChildIfNotExists(_rightColumnPanel, _rightOuterUpperPane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterMiddlePane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterLowerPane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterBottomPane);
        // The right column is appended after the left dock and the center panel, which makes it
        // the last column of the middle band.
        AddChildIfNotExists(_middlePanel, _rightColumnPanel);

        if (_bottomDockPane == null)
        {
            _bottomDockPane = CreateDockPane(dockHeight: 100);
        }

        _bottomDockPane.Name = $"{DockSites.Bottom}";

        AddChildIfNotExists(_rootPanel, _bottomDockPane);

        // Must run after the tree exists, because it dereferences the cached fields with the
        // null-forgiving operator.
        SetPanelSizes();
        ConfigureHostLayoutAfterInit();
    }

    private void SetPanelSizes()
    {
        // Sets pixel starting sizes for a freshly built tree; the Configure*LayoutSizes methods
        // overwrite them with star weights.
        _topDockPane!.DockHeight = new GridLength(100, GridUnitType.Pixel);
        // Replaces the 500 px row height set in ConfigureQuadrantPanels with 300 px.
        _topQuadrantsPanel!.DockHeight = new GridLength(MinCenterUpperDockHeightPixels, GridUnitType.Pixel);
        _bottomQuadrantsPanel!.DockHeight = new GridLength(MinCenterUpperDockHeightPixels, GridUnitType.Pixel);
        _middlePanel!.DockHeight = new GridLength(800, GridUnitType.Pixel);
        _centerPanel!.DockWidth = new GridLength(750, GridUnitType.Pixel);
        _leftDockPane!.DockWidth = new GridLength(100, GridUnitType.Pixel);
        _rightColumnPanel!.DockWidth = new GridLength(150, GridUnitType.Pixel);
        _bottomDockPane!.DockHeight = new GridLength(100, GridUnitType.Pixel);
        // Applies to the cached center-upper pane even while that pane is not in the tree.
        _centerUpperDockPane!.DockHeight = new GridLength(350, GridUnitType.Pixel);
    }

    /// <summary>
    /// Default main-window layout: left 20%, center 65%, right column 15%; outer-right stack quarter-height rows;
    /// center interior 30/36/34%.
    /// </summary>
    public void ConfigureDefaultMainWindowLayoutSizes()
    {
        // Requires an initialized tree, since every field is dereferenced with the null-forgiving
        // operator. Zero-pixel top and bottom docks collapse them; EnsurePaneHasVisibleExtent
        // turns a zero size back into one star when content is docked there.
        _topDockPane!.DockHeight = new GridLength(0, GridUnitType.Pixel);
        _bottomDockPane!.DockHeight = new GridLength(0, GridUnitType.Pixel);
        _leftDockPane!.DockWidth = new GridLength(MiddlePanelLeftDockStarWeight, GridUnitType.Star);
        _rightColumnPanel!.DockWidth = new GridLength(MiddlePanelRightColumnStarWeight, GridUnitType.Star);
        _centerPanel!.DockWidth = new GridLength(MiddlePanelCenterStarWeight, GridUnitType.Star);
        // Gives each of the four right-stack panes 250 px, and does nothing if any one of them is
        // missing.
        ApplyRightStackQuarterHeights();

        // Inside the center column the three rows weigh 30, 36 and 34, summing to 100. With 900 px
        // available, the top quadrant row gets 270 px, the center-upper band 324 px and the bottom
        // row 306 px.
        _middlePanel!.DockHeight = new GridLength(1, GridUnitType.Star);
        _topQuadrantsPanel!.DockHeight = new GridLength(30, GridUnitType.Star);
        _centerUpperDockPane!.DockHeight = new GridLength(36, GridUnitType.Star);
        _bottomQuadrantsPanel!.DockHeight = new GridLength(34, GridUnitType.Star);

        _topLeftQuadrantPane!.DockWidth = new GridLength(50, GridUnitType.Star);
        _topRightQuadrantPane!.DockWidth = new GridLength(50, GridUnitType.Star);
        // Collapses the bottom-left quadrant to zero pixels, which leaves the bottom row split 72
        // to 28 between the center and right quadrants.
        _bottomLeftQuadrantPane!.DockWidth = new GridLength(0, GridUnitType.Pixel);
        _bottomCenterQuadrantPane!.DockWidth = new GridLength(72, GridUnitType.Star);
        _bottomRightQuadrantPane!.DockWidth = new GridLength(28, GridUnitType.Star);
    }

    /// <summary>
    /// Quick Analyze / basic workspace: left 31%, center 69%; center 39/63/43%; clear right/quadrant emphasis.
    /// </summary>
    public void ConfigureBasicMainWindowLayoutSizes()
    {
        _topDockPane!.DockHeight = new GridLength(0, GridUnitType.Pixel);
        _bottomDockPane!.DockHeight = new GridLength(0, GridUnitType.Pixel);
        // The left and center weights, 31 and 69, sum to 100, while the right column is collapsed
        // to zero pixels.
        _leftDockPane!.DockWidth = new GridLength(31, GridUnitType.Star);
        _rightColumnPanel!.DockWidth = new GridLength(0, GridUnitType.Pixel);
        _centerPanel!.DockWidth = new GridLength(69, GridUnitType.Star);

        _middlePanel!.DockHeight = new GridLength(1, GridUnitType.Star);
        // Row weights are relative and sum to 145 here, so on 1450 px the center-upper band gets
        // 390 px, the top quadrant row 630 px and the bottom row 430 px.
        _centerUpperDockPane!.DockHeight = new GridLength(39, GridUnitType.Star);
        _topQuadrantsPanel!.DockHeight = new GridLength(63, GridUnitType.Star);
        _bottomQuadrantsPanel!.DockHeight = new GridLength(43, GridUnitType.Star);

        // Only the top-right quadrant fills the top row. The bottom row splits 84 to 16 between
        // the left and right quadrants, with the bottom-center quadrant collapsed.
        _topLeftQuadrantPane!.DockWidth = new GridLength(0, GridUnitType.Pixel);
        _topRightQuadrantPane!.DockWidth = new GridLength(100, GridUnitType.Star);
        _bottomLeftQuadrantPane!.DockWidth = new GridLength(84, GridUnitType.Star);
        _bottomCenterQuadrantPane!.DockWidth = new GridLength(0, GridUnitType.Pixel);
        _bottomRightQuadrantPane!.DockWidth = new GridLength(16, GridUnitType.Star);
    }

    /// <summary>
    /// Overridable entry point that makes sure the cached fields point at panes of the live tree
    /// before a size preset is applied.
    /// </summary>
    protected virtual void EnsureHostWorkspacePaneRefs()
    {
        EnsureHostWorkspacePaneRefsCore();
    }

    private void EnsureHostWorkspacePaneRefsCore()
    {
        // With no root panel yet, a full default tree is built and there is nothing left to
        // rebind.
        if (_rootPanel is null)
        {
            InitializeLayout();

            return;
        }

        // Order matters here. Fields are first rebound from pane names in the current layout, then
        // missing panels are found or created top-down, so each step finds the parent that the
        // previous step ensured.
        RebindPaneReferencesFromLayout();
        FindOrCreateMiddlePanel();
        FindOrCreateCenterPanel();
        EnsureQuadrantPanelStructure();
        EnsureRightColumnStructureIfMissing();

        // Only these five sites are forced to exist here; quadrant panes other than TopRight keep
        // whatever the rebinding found.
        foreach (var site in new[]
        {
            DockSites.Top,
            DockSites.Bottom,
            DockSites.Left,
            DockSites.TopRight,
            DockSites.CenterUpperDock
        })
        {
            EnsureDockPaneExists(site);
        }
    }

    /// <summary>
    /// Collapses every region except the top-right quadrant. The side docks, right column,
    /// center-upper band, bottom row and other quadrants get zero pixels, while the center column,
    /// middle band, top row and top-right pane get one star each. The null checks let it run when
    /// some panes could not be resolved.
    /// </summary>
    public virtual void ConfigureMethodEditorWorkspaceLayout()
    {
        EnsureHostWorkspacePaneRefs();

        if (_topDockPane != null)
        {
            _topDockPane.DockHeight = new GridLength(0, GridUnitType.Pixel);
        }

        if (_bottomDockPane != null)
        {
            _bottomDockPane.DockHeight = new GridLength(0, GridUnitType.Pixel);
        }

        if (_leftDockPane != null)
        {
            _leftDockPane.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }

        if (_rightColumnPanel != null)
        {
            _rightColumnPanel.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }

        if (_centerPanel != null)
        {
            _centerPanel.DockWidth = new GridLength(1, GridUnitType.Star);
        }

        if (_middlePanel != null)
        {
            _middlePanel.DockHeight = new GridLength(1, GridUnitType.Star);
        }

        if (_centerUpperDockPane != null)
        {
            _centerUpperDockPane.DockHeight = new GridLength(0, GridUnitType.Pixel);
        }

        if (_topQuadrantsPanel != null)
        {
            _topQuadrantsPanel.DockHeight = new GridLength(1, GridUnitType.Star);
        }

        if (_bottomQuadrantsPanel != null)
        {
            _bottomQuadrantsPanel.DockHeight = new GridLength(0, GridUnitType.Pixel);
        }

        if (_topLeftQuadrantPane != null)
        {
            _topLeftQuadrantPane.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }

        if (_topRightQuadrantPane != null)
        {
            _topRightQuadrantPane.DockWidth = new GridLength(1, GridUnitType.Star);
        }

        if (_bottomLeftQuadrantPane != null)
        {
            _bottomLeftQuadrantPane.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }

        if (_bottomCenterQuadrantPane != null)
        {
            _bottomCenterQuadrantPane.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }

        if (_bottomRightQuadrantPane != null)
        {
            _bottomRightQuadrantPane.DockWidth = new GridLength(0, GridUnitType.Pixel);
        }
    }

    /// <summary>
    /// Refreshes the cached fields from the current layout. Each tool pane whose name parses as a
    /// dock site is assigned to its field, then the panels that are still unknown are located by
    /// position and orientation. Because of ??=, panel references already cached are kept even if
    /// they belong to a previous tree.
    /// </summary>
    private void RebindPaneReferencesFromLayout()
    {
        var layout = DockControl.Layout;

        if (layout is null)
        {
            return;
        }

        _layoutRoot = layout;
        _rootPanel = layout.RootPanel;

        foreach (var pane in layout.Descendents().OfType<LayoutToolPane>())
        {
            if (TryParsePersistedDockSite(pane.Name, out var site))
            {
                SetPane(site, pane);
            }
        }

        // Takes the first LayoutPanel child of the root as the middle band. The center is its
        // first vertical child panel, falling back to its first child panel of any orientation.
        _middlePanel ??= _rootPanel?.Children.OfType<LayoutPanel>().FirstOrDefault();
        _centerPanel ??= _middlePanel?.Children.OfType<LayoutPanel>().FirstOrDefault(p => p.Orientation == Orientation.Vertical)
                         ?? _middlePanel?.Children.OfType<LayoutPanel>().FirstOrDefault();
        // The first horizontal panel in the center column is the top quadrant row, and the last
        // other horizontal panel is the bottom row; with a single horizontal panel the bottom row
        // stays null.
        _topQuadrantsPanel ??= _centerPanel?.Children.OfType<LayoutPanel>().FirstOrDefault(p => p.Orientation == Orientation.Horizontal);
        _bottomQuadrantsPanel ??= _centerPanel?.Children.OfType<LayoutPanel>()
            .Where(p => p.Orientation == Orientation.Horizontal)
            .LastOrDefault(p => p != _topQuadrantsPanel);

        RestoreRightColumnPanelReference();
    }

    /// <summary>
    /// Checks membership by scanning every descendant of the current layout, so a pane that was
    /// removed from the tree, or left in a replaced LayoutRoot, reports false.
    /// </summary>
    private bool IsPaneAttachedToActiveLayout(LayoutToolPane? pane) =>
        pane is not null && DockControl.Layout.Descendents().Contains(pane);

    /// <summary>
    /// Mirrors SetPane; sites without a field fall through with no effect.
    /// </summary>
    private void ClearPaneReference(DockSites site)
    {
        switch (site)
        {
            case DockSites.Left:
                _leftDockPane = null;
                break;
            case DockSites.Top:
                _topDockPane = null;
                break;
            case DockSites.RightOuterUpper:
                _rightOuterUpperPane = null;
                break;
            case DockSites.RightOuterMiddle:
                _rightOuterMiddlePane = null;
                break;
            case DockSites.RightOuterLower:
                _rightOuterLowerPane = null;
                break;
            case DockSites.RightOuterBottom:
                _rightOuterBottomPane = null;
                break;
            case DockSites.Bottom:
                _bottomDockPane = null;
                break;
            case DockSites.TopLeft:
                _topLeftQuadrantPane = null;
                break;
            case DockSites.TopRight:
                _topRightQuadrantPane = null;
                break;
            case DockSites.BottomLeft:
                _bottomLeftQuadrantPane = null;
                break;
            case DockSites.BottomCenter:
                _bottomCenterQuadrantPane = null;
                break;
            case DockSites.BottomRight:
                _bottomRightQuadrantPane = null;
                break;
            case DockSites.CenterUpperDock:
                _centerUpperDockPane = null;
                break;
            case DockSites.NamesLeft:
                _methodNamesLeftPane = null;
                break;
            case DockSites.NamesStack1:
                _methodNamesStack1Pane = null;
                break;
            case DockSites.NamesStack2:
                _methodNamesStack2Pane = null;
                break;
            case DockSites.NamesStack3:
                _methodNamesStack3Pane = null;
                break;
            case DockSites.NamesStack4:
                _methodNamesStack4Pane = null;
                break;
            case DockSites.NamesStack5:
                _methodNamesStack5Pane = null;
                break;
        }
    }

    /// <summary>
    /// Entry point for docking. It validates the site, makes sure the site's pane and ancestors
    /// exist and are attached, then routes to the placement method for that site group. Afterwards
    /// a zero-size pane is given a visible size, and center-upper content also gets the resize
    /// handler and the minimum height.
    /// </summary>
    public LayoutTool DockContentAtSite(DockSites dockSite, string title, object content)
    {
        // Rejects integer values cast to DockSites that name no member, before any change is made
        // to the tree.
        if (!Enum.IsDefined(typeof(DockSites), dockSite))
        {
            throw new ArgumentOutOfRangeException(nameof(dockSite), "Invalid docking site.");
        }

        EnsureDockPaneExists(dockSite);

        LayoutTool anchorable;

        if (dockSite == DockSites.CenterUpperDock)
        {
            anchorable = DockContentToCenterUpperDock(title, content);
        }
        else if (dockSite is DockSites.RightOuterUpper or DockSites.RightOuterMiddle or DockSites.RightOuterLower or DockSites.RightOuterBottom)
        {
            anchorable = DockContentToRightStack(dockSite, title, content);
        }
        else if (dockSite is DockSites.NamesLeft or DockSites.NamesStack1 or DockSites.NamesStack2 or DockSites.NamesStack3
                 or DockSites.NamesStack4 or DockSites.NamesStack5)
        {
            anchorable = DockContentToMethodNamesSite(dockSite, title, content);
        }
        else if (dockSite is DockSites.Top or DockSites.Bottom or DockSites.Left)
        {
            anchorable = DockContentToSide(MapDockSiteToAnchorSide(dockSite), title, content);
        }
        else
        {
            // All remaining sites are quadrants; MapDockSiteToQuadrant throws for any other value.
            anchorable = DockContentToQuadrant(MapDockSiteToQuadrant(dockSite), title, content);
        }

        // Reused tools are returned here as well, so a pane collapsed by a preset is reopened
        // whenever content is docked or re-docked into it.
        if (anchorable.Parent is LayoutToolPane pane)
        {
            EnsurePaneHasVisibleExtent(pane);
        }

        if (dockSite == DockSites.CenterUpperDock)
        {
            EnsureCenterUpperDockSizeHandler();
            ApplyCenterUpperDockMinimumHeightWhenPopulated();
        }

        return anchorable;
    }

    /// <summary>
    /// Docks a tool as a tab beside an existing sibling tool (same LayoutToolPane).
    /// If the sibling has no pane, falls back to DockContentAtSite for fallbackSite.
    /// </summary>
    public LayoutTool DockAsTabBeside(LayoutTool sibling, string title, object content,
        DockSites fallbackSite = DockSites.TopRight)
    {
        // If the sibling is not inside a tool pane, for example because it was already removed,
        // the new content goes to fallbackSite with that site's normal placement.
        if (sibling.Parent is not LayoutToolPane pane)
        {
            return DockContentAtSite(fallbackSite, title, content);
        }

        // No existing tool with the same content id is looked up here, so docking the same content
        // twice beside a sibling adds a second tab.
        var tool = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = GetContentId(content, title),
            AutoHideMinWidth = 200,
            AutoHideMinHeight = 200,
        };

        pane.Children.Add(tool);
        EnsurePaneHasVisibleExtent(pane);

        return tool;
    }

    /// <summary>
    /// Moves an existing tool to the same pane as a sibling so they appear as tabs.
    /// </summary>
    public void MoveAsTabBeside(LayoutTool tool, LayoutTool sibling)
    {
        // Does nothing when the sibling is not in a tool pane.
        if (sibling.Parent is LayoutToolPane pane)
        {
            MoveToolToPane(tool, pane);
        }
    }

    /// <summary>
    /// A pane collapsed to zero or negative pixels is widened or made taller to one star so that
    /// its docked content can be seen; star and auto sizes are left unchanged.
    /// </summary>
    internal void EnsurePaneHasVisibleExtent(LayoutToolPane pane)
    {
        if (pane.DockWidth.GridUnitType == GridUnitType.Pixel && pane.DockWidth.Value <= 0)
        {
            pane.DockWidth = new GridLength(1, GridUnitType.Star);
        }

        if (pane.DockHeight.GridUnitType == GridUnitType.Pixel && pane.DockHeight.Value <= 0)
        {
            // The center-upper band is sized by the minimum-height logic instead. If that logic
            // exits early, for example because the pane has no visible content yet, the band's
            // height stays zero.
            if (string.Equals(pane.Name, nameof(DockSites.CenterUpperDock), StringComparison.Ordinal))
            {
                ApplyCenterUpperDockMinimumHeightWhenPopulated();
                return;
            }

            pane.DockHeight = new GridLength(1, GridUnitType.Star);
        }
    }

    /// <summary>
    /// Places content in one of the four right-column panes after rebuilding any missing part of
    /// the column; no lookup by content id is done, so each call adds a tool.
    /// </summary>
    private LayoutTool DockContentToRightStack(DockSites dockSite, string title, object content)
    {
        EnsureRightColumnInMiddlePanel();

        // Any other site value falls back to the upper pane.
        var pane = dockSite switch
        {
            DockSites.RightOuterUpper => _rightOuterUpperPane!,
            DockSites.RightOuterMiddle => _rightOuterMiddlePane!,
            DockSites.RightOuterLower => _rightOuterLowerPane!,
            DockSites.RightOuterBottom => _rightOuterBottomPane!,
            _ => _rightOuterUpperPane!
        };

        var tool = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = GetContentId(content, title),
            AutoHideMinWidth = 200,
            AutoHideMinHeight = 200
        };

        // Reattaches the middle band if it was detached, so that the column it hosts is shown.
        if (_middlePanel!.Parent == null)
        {
            _rootPanel!.Children.Add(_middlePanel);
        }

        pane.Children.Add(tool);

        return tool;
    }

    /// <summary>
    /// Builds the whole default tree when the middle band or the root panel is unknown; otherwise
    /// it only fills in the right column.
    /// </summary>
    private void EnsureDockingLayoutInitialized()
    {
        if (_middlePanel == null || _rootPanel == null)
        {
            InitializeLayout();

            return;
        }

        EnsureRightColumnStructureIfMissing();
    }

    /// <summary>
    /// Creates the right column panel and any of its four panes that are missing. It then appends,
    /// in upper-to-bottom order, each pane that is not already a child, and attaches the column to
    /// the middle band. It returns without changes when there is no middle band.
    /// </summary>
    private void EnsureRightColumnStructureIfMissing()
    {
        if (_middlePanel == null)
        {
            return;
        }

        if (_rightColumnPanel == null)
        {
            _rightColumnPanel = CreatePanel(Orientation.Vertical);
        }

        _rightOuterUpperPane ??= CreateRightStackPane(DockSites.RightOuterUpper);
        _rightOuterMiddlePane ??= CreateRightStackPane(DockSites.RightOuterMiddle);
        _rightOuterLowerPane ??= CreateRightStackPane(DockSites.RightOuterLower);
        _rightOuterBottomPane ??= CreateRightStackPane(DockSites.RightOuterBottom);

        AddChildIfNotExists(_rightColumnPanel, _rightOuterUpperPane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterMiddlePane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterLowerPane);
        AddChildIfNotExists(_rightColumnPanel, _rightOuterBottomPane);
        AddChildIfNotExists(_middlePanel, _rightColumnPanel);
    }

    /// <summary>
    /// EnsureDockingLayoutInitialized guarantees that the column and its panes are non-null. The
    /// adds here repeat ones already done, and they leave the tree unchanged when nothing has moved
    /// in between.
    /// </summary>
    private void EnsureRightColumnInMiddlePanel()
    {
        EnsureDockingLayoutInitialized();

        AddChildIfNotExists(_rightColumnPanel!, _rightOuterUpperPane!);
        AddChildIfNotExists(_rightColumnPanel!, _rightOuterMiddlePane!);
        AddChildIfNotExists(_rightColumnPanel!, _rightOuterLowerPane!);
        AddChildIfNotExists(_rightColumnPanel!, _rightOuterBottomPane!);
        AddChildIfNotExists(_middlePanel!, _rightColumnPanel!);
    }

    /// <summary>
    /// Gives the four right-stack panes the same 250 px height; the step is skipped entirely unless
    /// all four panes are known.
    /// </summary>
    public void ApplyRightStackQuarterHeights()
    {
        if (_rightOuterUpperPane == null || _rightOuterMiddlePane == null || _rightOuterLowerPane == null || _rightOuterBottomPane == null)
        {
            return;
        }

        var quarter = new GridLength(250, GridUnitType.Pixel);
        _rightOuterUpperPane.DockHeight = quarter;
        _rightOuterMiddlePane.DockHeight = quarter;
        _rightOuterLowerPane.DockHeight = quarter;
        _rightOuterBottomPane.DockHeight = quarter;
    }

    /// <summary>
    /// Names new right-stack panes after their site so that later loads can map them back, and
    /// starts them at 250 px tall.
    /// </summary>
    private static LayoutToolPane CreateRightStackPane(DockSites site)
    {
        return new LayoutToolPane
        {
            Name = site.ToString(),
            DockHeight = new GridLength(250, GridUnitType.Pixel)
        };
    }

    /// <summary>
    /// Creates the two quadrant rows and five quadrant panes when they are missing, names them,
    /// resets their pixel sizes and attaches them: the top row holds left then right, the bottom
    /// row left, center, right. Existing panes keep their children.
    /// </summary>
    private void ConfigureQuadrantPanels()
    {
        _topQuadrantsPanel ??= CreatePanel(Orientation.Horizontal);
        _topQuadrantsPanel.DockHeight = new GridLength(500, GridUnitType.Pixel);

        // The top row is appended to the center panel before the bottom row, so on a new tree it
        // is the first horizontal child, which is how the rebinding passes recognize it.
        AddChildIfNotExists(_centerPanel!, _topQuadrantsPanel);

        _topLeftQuadrantPane ??= CreateDocumentPanel();
        _topLeftQuadrantPane.Name = $"{DockSites.TopLeft}";
        _topLeftQuadrantPane.DockWidth = new GridLength(500, GridUnitType.Pixel);

        AddChildIfNotExists(_topQuadrantsPanel, _topLeftQuadrantPane);

        _topRightQuadrantPane ??= CreateDocumentPanel();
        _topRightQuadrantPane.Name = $"{DockSites.TopRight}";
        _topRightQuadrantPane.DockWidth = new GridLength(500, GridUnitType.Pixel);

        AddChildIfNotExists(_topQuadrantsPanel, _topRightQuadrantPane);

        _bottomQuadrantsPanel ??= CreatePanel(Orientation.Horizontal);
        _bottomQuadrantsPanel.DockHeight = new GridLength(500, GridUnitType.Pixel);

        AddChildIfNotExists(_centerPanel!, _bottomQuadrantsPanel);

        _bottomLeftQuadrantPane ??= CreateDocumentPanel();
        _bottomLeftQuadrantPane.Name = $"{DockSites.BottomLeft}";
        _bottomLeftQuadrantPane.DockWidth = new GridLength(200, GridUnitType.Pixel);

        AddChildIfNotExists(_bottomQuadrantsPanel, _bottomLeftQuadrantPane);

        _bottomCenterQuadrantPane ??= CreateDocumentPanel();
        _bottomCenterQuadrantPane.Name = $"{DockSites.BottomCenter}";
        _bottomCenterQuadrantPane.DockWidth = new GridLength(550, GridUnitType.Pixel);

        AddChildIfNotExists(_bottomQuadrantsPanel, _bottomCenterQuadrantPane);

        _bottomRightQuadrantPane ??= CreateDocumentPanel();
        _bottomRightQuadrantPane.Name = $"{DockSites.BottomRight}";
        _bottomRightQuadrantPane.DockWidth = new GridLength(250, GridUnitType.Pixel);

        AddChildIfNotExists(_bottomQuadrantsPanel, _bottomRightQuadrantPane);
    }

    /// <summary>
    /// A panel carries only an orientation; callers set its size.
    /// </summary>
    private LayoutPanel CreatePanel(Orientation orientation) => new()
    {
        Orientation = orientation,
    };

    /// <summary>
    /// The single-argument GridLength constructor gives pixel units, so a dockWidth of 200 means
    /// 200 device-independent pixels.
    /// </summary>
    private LayoutToolPane CreateDockPane(double? dockWidth = null, double? dockHeight = null)
    {
        var pane = new LayoutToolPane();

        if (dockWidth.HasValue)
        {
            pane.DockWidth = new GridLength(dockWidth.Value);
        }

        if (dockHeight.HasValue)
        {
            pane.DockHeight = new GridLength(dockHeight.Value);
        }

        return pane;
    }

    /// <summary>
    /// New quadrant panes start 300 px wide; this constant is shared with the center-upper minimum
    /// height.
    /// </summary>
    private LayoutToolPane CreateDocumentPanel() =>
        new()
        {
            DockWidth = new GridLength(MinCenterUpperDockHeightPixels, GridUnitType.Pixel),
        };

    /// <summary>
    /// Keeps the tree a strict hierarchy. A child already in the parent keeps its position, and a
    /// child that is still in another container is removed from it before being appended.
    /// </summary>
    private void AddChildIfNotExists(LayoutPanel parent, ILayoutPanelElement child)
    {
        if (parent.Children.Contains(child))
        {
            return;
        }

        var oldParent = child.Parent as ILayoutContainer;
        if (oldParent is not null && oldParent != parent)
        {
            oldParent.RemoveChild(child);
        }

        parent.Children.Add(child);
    }

    /// <summary>
    /// Removes all descendant tools and documents and resets the panel tree (<c>_rootPanel</c>, <c>_middlePanel</c>, …).
    /// Call <see cref="InitializeLayout"/> again before docking content.
    /// </summary>
    public void ResetLayoutTree()
    {
        // Disposes and detaches the tools first, so their content is released before the tree that
        // holds it is replaced.
        DisposeAllContent();

        // Each query is copied with ToList, because removing children while enumerating
        // Descendents would change the tree being walked.
        foreach (var doc in DockControl.Layout.Descendents().OfType<LayoutDocument>().ToList())
        {
            doc.Parent?.RemoveChild(doc);
        }

        foreach (var tool in DockControl.Layout.Descendents().OfType<LayoutTool>().ToList())
        {
            tool.Parent?.RemoveChild(tool);
        }

        // A fresh LayoutRoot drops every panel. The cached fields are cleared afterwards because
        // they still point into the old tree.
        DockControl.Layout = new LayoutRoot();
        DockControl.Layout.CollectGarbage();

        ClearDockingStructureCache();
    }

    /// <summary>
    /// Forgets every cached element, including the root panel, so the next InitializeLayout builds
    /// a complete new tree.
    /// </summary>
    private void ClearDockingStructureCache()
    {
        _layoutRoot = null;
        _rootPanel = null;
        _topDockPane = null;
        _middlePanel = null;
        _leftDockPane = null;
        _centerPanel = null;
        _topQuadrantsPanel = null;
        _bottomQuadrantsPanel = null;
        _rightColumnPanel = null;
        _rightOuterUpperPane = null;
        _rightOuterMiddlePane = null;
        _rightOuterLowerPane = null;
        _rightOuterBottomPane = null;
        _bottomDockPane = null;
        _centerUpperDockPane = null;
        _topLeftQuadrantPane = null;
        _topRightQuadrantPane = null;
        _bottomLeftQuadrantPane = null;
        _bottomCenterQuadrantPane = null;
        _bottomRightQuadrantPane = null;
        _methodNamesRowPanel = null;
        _methodNamesStackPanel = null;
        _methodNamesLeftPane = null;
        _methodNamesStack1Pane = null;
        _methodNamesStack2Pane = null;
        _methodNamesStack3Pane = null;
        _methodNamesStack4Pane = null;
        _methodNamesStack5Pane = null;
    }

    /// <summary>
    /// Works like ClearDockingStructureCache, except that the root references are taken from the
    /// freshly deserialized layout. The name-based rebinding in LoadSettings therefore starts from
    /// the new tree with no stale panes.
    /// </summary>
    private void InvalidateDockPaneReferencesForLayoutReload()
    {
        _layoutRoot = DockControl.Layout;
        _rootPanel = DockControl.Layout.RootPanel;
        _topDockPane = null;
        _middlePanel = null;
        _leftDockPane = null;
        _centerPanel = null;
        _topQuadrantsPanel = null;
        _bottomQuadrantsPanel = null;
        _rightColumnPanel = null;
        _rightOuterUpperPane = null;
        _rightOuterMiddlePane = null;
        _rightOuterLowerPane = null;
        _rightOuterBottomPane = null;
        _bottomDockPane = null;
        _centerUpperDockPane = null;
        _topLeftQuadrantPane = null;
        _topRightQuadrantPane = null;
        _bottomLeftQuadrantPane = null;
        _bottomCenterQuadrantPane = null;
        _bottomRightQuadrantPane = null;
        _methodNamesRowPanel = null;
        _methodNamesStackPanel = null;
        _methodNamesLeftPane = null;
        _methodNamesStack1Pane = null;
        _methodNamesStack2Pane = null;
        _methodNamesStack3Pane = null;
        _methodNamesStack4Pane = null;
        _methodNamesStack5Pane = null;
    }

    /// <summary>
    /// Builds the names area: a horizontal row with a left pane weighing 42 and a vertical stack
    /// weighing 58, holding five equal-star panes. The row is inserted as the first child of the
    /// center panel. Sizes are reapplied on every call, and all six panes are registered through
    /// SetPane.
    /// </summary>
    public virtual void EnsureNamesLayoutStructure()
    {
        FindOrCreateCenterPanel();

        _methodNamesRowPanel ??= CreatePanel(Orientation.Horizontal);
        _methodNamesRowPanel.DockHeight = new GridLength(1, GridUnitType.Star);

        _methodNamesLeftPane ??= CreateNamesStackPane(DockSites.NamesLeft);
        _methodNamesLeftPane.DockWidth = new GridLength(42, GridUnitType.Star);

        _methodNamesStackPanel ??= CreatePanel(Orientation.Vertical);
        _methodNamesStackPanel.DockWidth = new GridLength(58, GridUnitType.Star);

        _methodNamesStack1Pane ??= CreateNamesStackPane(DockSites.NamesStack1);
        _methodNamesStack2Pane ??= CreateNamesStackPane(DockSites.NamesStack2);
        _methodNamesStack3Pane ??= CreateNamesStackPane(DockSites.NamesStack3);
        _methodNamesStack4Pane ??= CreateNamesStackPane(DockSites.NamesStack4);
        _methodNamesStack5Pane ??= CreateNamesStackPane(DockSites.NamesStack5);

        LayoutToolPane[] names = { _methodNamesStack1Pane!, _methodNamesStack2Pane!, _methodNamesStack3Pane!, _methodNamesStack4Pane!, _methodNamesStack5Pane! };

        foreach (var pane in names)
        {
            pane.DockHeight = new GridLength(1, GridUnitType.Star);
        }

        AddChildIfNotExists(_methodNamesRowPanel, _methodNamesLeftPane);
        AddChildIfNotExists(_methodNamesRowPanel, _methodNamesStackPanel);

        foreach (var pane in names)
        {
            AddChildIfNotExists(_methodNamesStackPanel, pane);
        }

        // Inserting the row at index 0 puts it above the quadrant rows; a row that is already in
        // the center panel keeps its position.
        if (_methodNamesRowPanel.Parent != _centerPanel)
        {
            _methodNamesRowPanel.Parent?.RemoveChild(_methodNamesRowPanel);
            _centerPanel!.Children.Insert(0, _methodNamesRowPanel);
        }

        // Reattaches a detached center panel and middle band so that the names area becomes
        // visible.
        if (_centerPanel!.Parent == null)
        {
            _middlePanel!.Children.Add(_centerPanel);
        }

        if (_middlePanel.Parent == null)
        {
            _rootPanel!.Children.Add(_middlePanel);
        }

        SetPane(DockSites.NamesLeft, _methodNamesLeftPane!);
        SetPane(DockSites.NamesStack1, _methodNamesStack1Pane!);
        SetPane(DockSites.NamesStack2, _methodNamesStack2Pane!);
        SetPane(DockSites.NamesStack3, _methodNamesStack3Pane!);
        SetPane(DockSites.NamesStack4, _methodNamesStack4Pane!);
        SetPane(DockSites.NamesStack5, _methodNamesStack5Pane!);
    }

    /// <summary>
    /// Both dimensions start at one star, so the pane shares space equally with its siblings in
    /// either orientation.
    /// </summary>
    private static LayoutToolPane CreateNamesStackPane(DockSites site) =>
        new()
        {
            Name = site.ToString(),
            DockHeight = new GridLength(1, GridUnitType.Star),
            DockWidth = new GridLength(1, GridUnitType.Star)
        };

    /// <summary>
    /// Reuses a tool in the target pane whose content id matches, updating its title and content
    /// and bringing it forward, instead of adding a duplicate tab. Only tools in that same pane are
    /// considered.
    /// </summary>
    private LayoutTool DockContentToMethodNamesSite(DockSites dockSite, string title, object content)
    {
        EnsureNamesLayoutStructure();
        // Replaces the pane only when it is not attached to the current layout, for example when
        // the center panel belongs to a replaced tree.
        EnsureDockPaneExists(dockSite);

        var id = GetContentId(content, title);
        var pane = GetPane(dockSite)!;

        foreach (var existing in pane.Children.OfType<LayoutTool>().ToList())
        {
            if (string.Equals(existing.ContentId, id, StringComparison.Ordinal))
            {
                existing.Title = title;
                existing.Content = content;
                existing.Show();
                existing.IsSelected = true;
                existing.IsActive = true;

                return existing;
            }
        }

        // New names tools allow auto-hide down to a height of 120 px, lower than the 200 px used
        // at the other sites.
        var tool = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = id,
            AutoHideMinWidth = 200,
            AutoHideMinHeight = 120
        };

        pane.Children.Add(tool);

        return tool;
    }

    /// <summary>
    /// Always appends a new tool, after moving the center-upper pane into its slot between the
    /// quadrant rows.
    /// </summary>
    private LayoutTool DockContentToCenterUpperDock(string title, object content)
    {
        var tool = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = GetContentId(content, title),
            AutoHideMinWidth = 200,
            AutoHideMinHeight = 200,
        };

        EnsureCenterUpperDockInCenter();
        _centerUpperDockPane!.Children.Add(tool);

        return tool;
    }

    /// <summary>
    /// Ensures the <see cref="DockSites.CenterUpperDock"/> band uses at least 300px height when populated.
    /// </summary>
    public void ApplyCenterUpperDockMinimumHeightWhenPopulated()
    {
        // Finds the pane by name again first, because a load or a reset can replace the object the
        // field points at.
        ResolveCenterUpperDockPaneReference();

        // Sizing runs only when the pane and the center panel are known and the pane holds a
        // visible tool with content. It uses star weights, so the band keeps at least 300 px
        // without being fixed in pixels.
        if (_centerUpperDockPane is null || _centerPanel is null || !CenterUpperDockHasVisibleContent())
        {
            return;
        }

        EnsureCenterUpperDockInCenter();

        // When no height can be measured, the check is retried later on the dispatcher instead.
        if (!TryGetCenterPanelAvailableHeight(out var available))
        {
            ScheduleApplyCenterUpperDockLayoutDeferred();

            return;
        }

        // Example: sibling rows weighing 30 and 34 give 64. If all other rows are pixel-sized the
        // sum is 0, and 100 is used instead.
        var otherStar = SumSiblingStarHeights(_centerPanel, _centerUpperDockPane);

        if (otherStar <= 0)
        {
            otherStar = 100d;
        }

        // Example: a 36-star pane with 64 stars on its siblings and 500 px available is estimated
        // at 180 px. That is below 300, so the weight is recomputed.
        var currentPixels = EstimatePanePixelHeight(_centerUpperDockPane, available, otherStar);

        if (currentPixels >= MinCenterUpperDockHeightPixels)
        {
            return;
        }

        // Continuing the example, 300 of 500 px is a 0.6 share, so the new weight is 0.6 × 64 /
        // 0.4 = 96, and 96 of 160 stars gives 300 px.
        var newStarWeight = CalculateProportionalStarWeight(available, MinCenterUpperDockHeightPixels, otherStar);
        _centerUpperDockPane.DockHeight = new GridLength(newStarWeight, GridUnitType.Star);

        // Forces a synchronous layout pass so that the new weight takes effect before the next
        // measurement.
        DockControl.UpdateLayout();
    }

    /// <summary>
    /// Reapplies star weights now and on the next layout passes (e.g. after a layout load replaced the center panel tree).
    /// </summary>
    public void ScheduleApplyCenterUpperDockLayout()
    {
        // Applies the minimum once right away, then queues two more passes, so that a tree
        // replaced by a load is sized again once its controls have been measured.
        ApplyCenterUpperDockMinimumHeightWhenPopulated();
        ScheduleApplyCenterUpperDockLayoutDeferred();
    }

    /// <summary>
    /// Attaches handlers on both the dock control and the host window so that the minimum is
    /// reapplied after every resize. The handlers are never detached.
    /// </summary>
    private void EnsureCenterUpperDockSizeHandler()
    {
        if (_centerUpperDockSizeHandlerAttached)
        {
            return;
        }

        _centerUpperDockSizeHandlerAttached = true;

        DockControl.SizeChanged += (_, _) => ApplyCenterUpperDockMinimumHeightWhenPopulated();

        // The null test covers a null window passed to the constructor, which does not check its
        // arguments.
        if (HostWindow is not null)
        {
            HostWindow.SizeChanged += (_, _) => ApplyCenterUpperDockMinimumHeightWhenPopulated();
        }
    }

    /// <summary>
    /// Queues two asynchronous re-checks, one at Loaded and one at Render priority. Each runs once
    /// the dispatcher reaches its priority, after this call has returned.
    /// </summary>
    private void ScheduleApplyCenterUpperDockLayoutDeferred()
    {
        DockControl.Dispatcher.BeginInvoke(new Action(ApplyCenterUpperDockMinimumHeightWhenPopulated),
            WpfApplicationDispatcherPriority.Loaded);
        DockControl.Dispatcher.BeginInvoke(new Action(ApplyCenterUpperDockMinimumHeightWhenPopulated),
            WpfApplicationDispatcherPriority.Render);
    }

    /// <summary>
    /// Searches the whole tree for a tool pane named CenterUpperDock and takes the first one found;
    /// when none is found, the previous reference is kept.
    /// </summary>
    private void ResolveCenterUpperDockPaneReference()
    {
        var pane = DockControl.Layout.Descendents().OfType<LayoutToolPane>().FirstOrDefault(p =>
            TryParsePersistedDockSite(p.Name, out var site) && site == DockSites.CenterUpperDock);

        if (pane is not null)
        {
            _centerUpperDockPane = pane;
        }
    }

    /// <summary>
    /// Counts only tools that have content and are not hidden, so the sizing logic leaves an empty
    /// or all-hidden band alone.
    /// </summary>
    private static bool CenterUpperDockHasVisibleContent(LayoutToolPane pane) =>
        pane.Children.OfType<LayoutTool>().Any(a => a.Content is not null && !a.IsHidden);

    private bool CenterUpperDockHasVisibleContent() =>
        _centerUpperDockPane is not null && CenterUpperDockHasVisibleContent(_centerUpperDockPane);

    /// <summary>
    /// Only the height is used, because the center-upper band competes only with the rows of the
    /// center column.
    /// </summary>
    private bool TryGetCenterPanelAvailableHeight(out double height)
    {
        return TryGetMiddlePanelAvailableSize(out _, out height);
    }

    /// <summary>
    /// Adds the star weights of every child except the excluded one; pixel and auto children, and
    /// children of other types, add nothing. Example: rows of 30, 36 and 34 stars with the 36-star
    /// row excluded give 64.
    /// </summary>
    private static double SumSiblingStarHeights(LayoutPanel parent, ILayoutPanelElement exclude)
    {
        var sum = 0d;

        foreach (var child in parent.Children)
        {
            if (ReferenceEquals(child, exclude))
            {
                continue;
            }

            var length = child switch
            {
                LayoutPanel panel => panel.DockHeight,
                LayoutToolPane tool => tool.DockHeight,
                _ => default
            };

            if (length.IsStar)
            {
                sum += length.Value;
            }
        }

        return sum;
    }

    /// <summary>
    /// Converts the pane's height to pixels: a star height becomes its share of availableHeight, a
    /// pixel height is returned as is, and auto gives 0. Example: 36 stars against 64 other stars
    /// in 1000 px gives 360.
    /// </summary>
    private static double EstimatePanePixelHeight(LayoutToolPane pane, double availableHeight, double otherStarTotal)
    {
        if (pane.DockHeight.IsStar)
        {
            var totalStarWeight = otherStarTotal + pane.DockHeight.Value;

            return totalStarWeight > 0 ? availableHeight * pane.DockHeight.Value / totalStarWeight : 0d;
        }

        if (pane.DockHeight.IsAbsolute)
        {
            return pane.DockHeight.Value;
        }

        return 0d;
    }

    /// <summary>
    /// Solves w / (w + otherStarTotal) = targetSize / availableSize for w, so that the pane
    /// receives targetSize pixels. The share is capped at 0.95 to leave room for the siblings, and
    /// invalid inputs yield 1. Example: 300 of 1000 px with 64 other stars gives 0.3 × 64 / 0.7 ≈
    /// 27.4.
    /// </summary>
    private static double CalculateProportionalStarWeight(double availableSize, double targetSize, double otherStarTotal)
    {
        if (availableSize <= 0d || targetSize <= 0d || otherStarTotal <= 0d)
        {
            return 1d;
        }

        var fraction = Math.Min(0.95d, targetSize / availableSize);
        var remainingFraction = 1d - fraction;

        if (remainingFraction <= 0.001d)
        {
            return otherStarTotal * 19.0d;
        }

        return fraction * otherStarTotal / remainingFraction;
    }

    /// <summary>
    /// Estimates the middle band's size. Each dimension comes from the dock control; where that is
    /// under 100 px, as before layout, it falls back in turn to the host window, the window's root
    /// FrameworkElement, and finally 80% of the work area.
    /// </summary>
    private bool TryGetMiddlePanelAvailableSize(out double width, out double height)
    {
        width = DockControl.ActualWidth;
        height = DockControl.ActualHeight;

        if (width < 100)
        {
            width = HostWindow.ActualWidth;
        }

        if (height < 100)
        {
            height = HostWindow.ActualHeight;
        }

        if ((width < 100 || height < 100) && HostWindow.Content is FrameworkElement shell)
        {
            if (width < 100)
            {
                width = shell.ActualWidth;
            }

            if (height < 100)
            {
                height = shell.ActualHeight;
            }
        }

        if (height < 100)
        {
            height = SystemParameters.WorkArea.Height * 0.8;
        }

        if (width < 100)
        {
            width = SystemParameters.WorkArea.Width * 0.8;
        }

        // Subtracts the heights of the root's tool panes other than the middle band, which are the
        // top and bottom docks. When both are collapsed to zero pixels, nothing is taken away.
        if (_rootPanel is not null)
        {
            foreach (var child in _rootPanel.Children)
            {
                if (ReferenceEquals(child, _middlePanel))
                {
                    continue;
                }

                if (child is LayoutToolPane tool)
                {
                    height -= ResolveVerticalDockLengthPixels(tool.DockHeight, height);
                }
            }
        }

        // Both values are raised to at least 80 px before the check, so a tiny or over-subtracted
        // height still yields a usable measurement.
        width = Math.Max(MinMiddlePanelMeasurePixels, width);
        height = Math.Max(MinMiddlePanelMeasurePixels, height);

        return width >= MinMiddlePanelMeasurePixels && height >= MinMiddlePanelMeasurePixels;
    }

    /// <summary>
    /// A pixel length counts in full, while auto or a non-positive star counts 0. A star of weight
    /// v counts referenceHeight × v / (v + 1): one star of 1000 px counts 500 px, and three stars
    /// count 750 px.
    /// </summary>
    private static double ResolveVerticalDockLengthPixels(GridLength length, double referenceHeight)
    {
        return length.GridUnitType switch
        {
            GridUnitType.Pixel => length.Value,
            GridUnitType.Star when length.Value > 0 => referenceHeight * length.Value / Math.Max(1, length.Value + 1),
            _ => 0d
        };
    }

    /// <summary>
    /// Makes sure the center-upper pane sits in the center column between the two quadrant rows,
    /// first reattaching any detached ancestor or quadrant row. A pane that is already in the
    /// center panel keeps its position.
    /// </summary>
    private void EnsureCenterUpperDockInCenter()
    {
        ResolveCenterUpperDockPaneReference();

        if (_centerPanel is null || _centerUpperDockPane is null)
        {
            return;
        }

        if (_middlePanel is { Parent: null } && _rootPanel is not null)
        {
            _rootPanel.Children.Add(_middlePanel);
        }

        if (_centerPanel.Parent == null && _middlePanel is not null)
        {
            _middlePanel.Children.Add(_centerPanel);
        }

        if (_topQuadrantsPanel is not null && _topQuadrantsPanel.Parent == null)
        {
            _centerPanel.Children.Insert(0, _topQuadrantsPanel);
        }

        if (_bottomQuadrantsPanel is not null && _bottomQuadrantsPanel.Parent == null)
        {
            _centerPanel.Children.Add(_bottomQuadrantsPanel);
        }

        if (_centerUpperDockPane.Parent == _centerPanel)
        {
            return;
        }

        _centerUpperDockPane.Parent?.RemoveChild(_centerUpperDockPane);

        // Example: with center children [top row, bottom row], the index after the top row is 1
        // and the bottom row's index is 1, so the pane lands between them. A top row that is not
        // in the center panel gives IndexOf −1, so the index becomes 0.
        var insertIndex = _topQuadrantsPanel is not null
            ? _centerPanel.Children.IndexOf(_topQuadrantsPanel) + 1
            : 0;

        if (_bottomQuadrantsPanel is not null && _centerPanel.Children.Contains(_bottomQuadrantsPanel))
        {
            insertIndex = Math.Min(insertIndex, _centerPanel.Children.IndexOf(_bottomQuadrantsPanel));
        }

        _centerPanel.Children.Insert(insertIndex, _centerUpperDockPane);
    }

    /// <summary>
    /// Creates a new tool on every call, with no content id lookup, after inserting the side pane
    /// into its parent if it is detached.
    /// </summary>
    private LayoutTool DockContentToSide(AnchorSide side, string title, object content)
    {
        var anchor = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = GetContentId(content, title),
            AutoHideMinWidth = 200,
            AutoHideMinHeight = 200,
        };

        var (pane, parentPanel) = RetrieveDockPaneAndParentPanel(side);
        AddDockPaneToLayout(pane, parentPanel, side);

        pane.Children.Add(anchor);

        return anchor;
    }

    /// <summary>
    /// Builds the content id from the content's runtime type name and the title, so a TextBox
    /// titled Output gets "TextBox|Output". Two contents with the same type and title share an id,
    /// which the quadrant and names sites treat as one tool and which loads use to match content.
    /// </summary>
    private string GetContentId(object content, string title)
    {
        return $"{content.GetType().Name}|{title}";
    }

    /// <summary>
    /// Attaches the quadrant pane and its ancestors when needed. It then reuses a tool with the
    /// same content id in that pane, updating and activating it, or appends a new one. New quadrant
    /// tools keep the default auto-hide minimum sizes.
    /// </summary>
    private LayoutTool DockContentToQuadrant(Quadrants quadrant, string title, object content)
    {
        var id = GetContentId(content, title);

        var (quadrantPane, horizontalPanel) = RetrieveQuadrantPaneAndPanel(quadrant);
        AddQuadrantPaneToLayout(quadrantPane, horizontalPanel, quadrant);

        foreach (var existing in quadrantPane.Children.OfType<LayoutTool>().ToList())
        {
            if (string.Equals(existing.ContentId, id, StringComparison.Ordinal))
            {
                existing.Title = title;
                existing.Content = content;
                existing.Show();
                existing.IsSelected = true;
                existing.IsActive = true;

                return existing;
            }
        }

        var tool = new LayoutTool
        {
            Title = title,
            Content = content,
            ContentId = id,
        };

        quadrantPane.Children.Add(tool);

        return tool;
    }

    /// <summary>
    /// Pairs each side with its pane and the panel that should contain that pane: the left dock
    /// lives in the middle band, the top and bottom docks in the root.
    /// </summary>
    private (LayoutToolPane dockPane, LayoutPanel? parentPanel) RetrieveDockPaneAndParentPanel(AnchorSide side)
    {
        return side switch
        {
            AnchorSide.Left => (_leftDockPane!, _middlePanel),
            AnchorSide.Top => (_topDockPane!, _rootPanel),
            AnchorSide.Right => (_rightOuterUpperPane!, _rightColumnPanel),
            AnchorSide.Bottom => (_bottomDockPane!, _rootPanel),
            _ => throw new ArgumentOutOfRangeException(nameof(side), side, null)
        };
    }

    private (LayoutToolPane quadrantPane, LayoutPanel? horizontalPanel)
        RetrieveQuadrantPaneAndPanel(Quadrants quadrant)
    {
        return quadrant switch
        {
            Quadrants.TopLeft => (_topLeftQuadrantPane!, _topQuadrantsPanel),
            Quadrants.TopRight => (_topRightQuadrantPane!, _topQuadrantsPanel),
            Quadrants.BottomLeft => (_bottomLeftQuadrantPane!, _bottomQuadrantsPanel),
            Quadrants.BottomCenter => (_bottomCenterQuadrantPane!, _bottomQuadrantsPanel),
            Quadrants.BottomRight => (_bottomRightQuadrantPane!, _bottomQuadrantsPanel),
            _ => throw new ArgumentOutOfRangeException(nameof(quadrant), quadrant, null)
        };
    }

    /// <summary>
    /// Only the three side sites map here and every other site throws, so callers must route the
    /// right-stack and other sites elsewhere first.
    /// </summary>
    private static AnchorSide MapDockSiteToAnchorSide(DockSites dockSite)
    {
        return dockSite switch
        {
            DockSites.Left => AnchorSide.Left,
            DockSites.Top => AnchorSide.Top,
            DockSites.Bottom => AnchorSide.Bottom,
            _ => throw new ArgumentOutOfRangeException(nameof(dockSite), dockSite, "Not a side dock site."),
        };
    }

    private static Quadrants MapDockSiteToQuadrant(DockSites dockSite)
    {
        return dockSite switch
        {
            DockSites.TopLeft => Quadrants.TopLeft,
            DockSites.TopRight => Quadrants.TopRight,
            DockSites.BottomLeft => Quadrants.BottomLeft,
            DockSites.BottomCenter => Quadrants.BottomCenter,
            DockSites.BottomRight => Quadrants.BottomRight,
            _ => throw new ArgumentOutOfRangeException(nameof(dockSite), dockSite, null),
        };
    }

    /// <summary>
    /// Throws when the pane or its parent is still null. Otherwise a detached pane is placed in its
    /// parent, and a detached middle band is reattached to the root.
    /// </summary>
    private void AddDockPaneToLayout(LayoutToolPane dockPane, LayoutPanel? parentPanel, AnchorSide side)
    {
        if (dockPane == null)
        {
            throw new InvalidOperationException($"Dock pane for {side} is not initialized.");
        }

        if (parentPanel == null)
        {
            throw new InvalidOperationException($"Parent panel for {side} dock pane is not initialized.");
        }

        if (dockPane.Parent == null)
        {
            var leftSide = side == AnchorSide.Left || side == AnchorSide.Top;
            var index = leftSide ? 0 : parentPanel.Children.Count;

            // Top and left dock panes are always inserted first in their parent panel.
            if ((side == AnchorSide.Left) || (side == AnchorSide.Top))
            {
                parentPanel.Children.Insert(index, dockPane);
            }
            else
            {
                parentPanel.Children.Add(dockPane);
            }
        }

        if (_middlePanel!.Parent == null)
        {
            _rootPanel!.Children.Add(_middlePanel);
        }
    }

    /// <summary>
    /// Inserts a detached quadrant pane at its column index, then walks upward and reattaches the
    /// row, the center panel and the middle band if any of them is detached. The null-forgiving
    /// operators assume that the row and panels exist, which EnsureDockPaneExists arranges
    /// beforehand.
    /// </summary>
    private void AddQuadrantPaneToLayout(LayoutToolPane pane, LayoutPanel? horizontalPanel, Quadrants quadrant)
    {
        if (pane.Parent == null)
        {
            var index = CalculateHorizontalIndex(horizontalPanel!, quadrant);
            horizontalPanel!.Children.Insert(index, pane);
        }

        if (horizontalPanel!.Parent == null)
        {
            var index = CalculateVerticalIndex(horizontalPanel);
            _centerPanel!.Children.Insert(index, horizontalPanel);
        }

        if (_centerPanel!.Parent == null)
        {
            _middlePanel!.Children.Add(_centerPanel);
        }

        if (_middlePanel!.Parent == null)
        {
            _rootPanel!.Children.Add(_middlePanel);
        }
    }

    /// <summary>
    /// Left-hand quadrants are placed before their right neighbor, and right-hand ones at the end.
    /// Example: a top row holding only TopRight gives TopLeft index 0; if TopRight is missing,
    /// IndexOf returns −1, which is clamped to 0.
    /// </summary>
    private int CalculateHorizontalIndex(LayoutPanel horizontalPanel, Quadrants quadrant)
    {
        return quadrant switch
        {
            Quadrants.TopLeft => Math.Max(0, horizontalPanel.Children.IndexOf(_topRightQuadrantPane!)),
            Quadrants.TopRight => horizontalPanel.Children.Count,
            Quadrants.BottomLeft => 0,
            Quadrants.BottomCenter => Math.Max(0, horizontalPanel.Children.IndexOf(_bottomRightQuadrantPane!)),
            Quadrants.BottomRight => horizontalPanel.Children.Count,
            _ => 0
        };
    }

    /// <summary>
    /// The top row goes just before the bottom row, or at index 0 when the bottom row is absent;
    /// any other row is appended.
    /// </summary>
    private int CalculateVerticalIndex(LayoutPanel horizontalPanel)
    {
        return horizontalPanel == _topQuadrantsPanel ? Math.Max(0, _centerPanel!.Children.IndexOf(_bottomQuadrantsPanel!)) : _centerPanel!.Children.Count;
    }

    /// <summary>
    /// Same as LoadSettings, with the same visibility option.
    /// </summary>
    public void LoadLayout(string filePath, bool hostManagesVisibility = false)
    {
        LoadSettings(filePath, hostManagesVisibility);
    }

    /// <summary>
    /// Disposes each tool's disposable content and detaches the tool, logging and continuing past
    /// any failure so that one bad content does not stop the rest. Documents are not touched here.
    /// </summary>
    public void DisposeAllContent()
    {
        foreach (var tool in DockControl.Layout.Descendents().OfType<LayoutTool>().ToList())
        {
            if (tool.Content is IDisposable disposable)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    LogException(ex, "DisposeAllContent: Failed to dispose content.");
                }
            }

            try
            {
                tool.Parent?.RemoveChild(tool);
            }
            catch (Exception ex)
            {
                LogException(ex, "DisposeAllContent: Failed to remove tool from parent.");
            }
        }

        // Runs the layout's garbage collection once after all removals, rather than once per tool.
        DockControl.Layout.CollectGarbage();
    }

    /// <summary>
    /// Maps a pane name back to a dock site. Matching is case-sensitive and empty or whitespace
    /// names fail, so callers must ignore the out value when false is returned. Enum.TryParse also
    /// accepts numeric strings, so a pane named with digits maps to that numeric value.
    /// </summary>
    private static bool TryParsePersistedDockSite(string? name, out DockSites site)
    {
        site = DockSites.Left;

        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        return Enum.TryParse(name, false, out site);
    }

    /// <summary>
    /// Delegates selection fixes to LayoutSelectionHelper, and skips them when the control has no
    /// layout.
    /// </summary>
    private void NormalizeActiveContentSelection()
    {
        var layout = DockControl.Layout;
        if (layout is not null)
        {
            LayoutSelectionHelper.NormalizeActiveContentSelection(layout);
        }
    }

    private static void EnsurePaneHasSelection(LayoutToolPane pane)
    {
        LayoutSelectionHelper.EnsurePaneHasSelection(pane);
    }

    private static void EnsureDocumentPaneHasSelection(LayoutDocumentPane pane)
    {
        LayoutSelectionHelper.EnsureDocumentPaneHasSelection(pane);
    }

    /// <summary>
    /// Loads a saved layout file and reconciles it with the current tree. A missing file is a
    /// silent no-op, and every exception is logged rather than thrown. On-screen content is reused
    /// by content id, other content comes from TryResolveLayoutContent, and panels or panes missing
    /// from the file are rebuilt afterwards.
    /// </summary>
    public void LoadSettings(string filePath, bool hostManagesVisibility = false)
    {
        var loadStopwatch = Stopwatch.StartNew();
        long deserializeMs = 0;
        long rebuildMs = 0;
        long prebuildMs = 0;
        int reusedCount = 0;
        int createdCount = 0;
        int canceledCount = 0;

        try
        {
            // A missing file leaves the current layout as it is.
            if (!File.Exists(filePath))
            {
                return;
            }

            // The bytes are read once and used both for the content id scan and for
            // deserialization.
            byte[] bytes = File.ReadAllBytes(filePath);

            var previousOpacity = DockControl.Opacity;
            var previousHitTestVisible = DockControl.IsHitTestVisible;
            var previousVisibility = DockControl.Visibility;

            // Unless the host manages visibility, the dock is made transparent and ignores input
            // during the rebuild; the finally block restores the saved values.
            if (!hostManagesVisibility)
            {
                DockControl.IsHitTestVisible = false;
                DockControl.Opacity = 0;
            }

            try
            {
                // Maps each content id in the current tree to the content of the first tool with
                // that id. Tools without content or without an id are skipped, so duplicate ids
                // keep only their first content.
                var currentContentById = DockControl.Layout.Descendents()
                    .OfType<LayoutTool>()
                    .Where(a => a.Content != null && !string.IsNullOrWhiteSpace(a.ContentId))
                    .GroupBy(a => a.ContentId!, StringComparer.Ordinal)
                    .ToDictionary(g => g.Key, g => g.First().Content!, StringComparer.Ordinal);

                // Start from previously detached cached contents; contents still attached to the
                // current tree take precedence for the same content id.
                var reusableContentById = new Dictionary<string, object>(_detachedContentCache, StringComparer.Ordinal);
                foreach (var (contentId, content) in currentContentById)
                {
                    reusableContentById[contentId] = content;
                }

                // Collects the ids whose existing content was reused, as filled in by
                // TryResolveLayoutContent overrides. It later decides which of the current
                // contents are kept, cached or disposed.
                var reusedContentIds = new HashSet<string>(StringComparer.Ordinal);

                // Pre-resolve content before deserialization so the serializer callback can reuse it.
                var prebuiltContentById = new Dictionary<string, object>(StringComparer.Ordinal);
                var deserializeStopwatch = Stopwatch.StartNew();
                var deserializationDone = false;
                try
                {
                    var prebuildStopwatch = Stopwatch.StartNew();
                    // Repeated ids that already resolved are skipped; an id that failed to resolve
                    // is tried again each time it repeats.
                    foreach (var contentId in JsonLayoutSerializer.CollectContentIds(bytes))
                    {
                        if (prebuiltContentById.ContainsKey(contentId))
                        {
                            continue;
                        }

                        if (!TryResolveLayoutContent(contentId, reusableContentById, reusedContentIds, out var prebuiltContent,
                                ref reusedCount, ref createdCount, ref canceledCount))
                        {
                            continue;
                        }

                        prebuiltContentById[contentId] = prebuiltContent!;
                    }

                    prebuildStopwatch.Stop();
                    prebuildMs = prebuildStopwatch.ElapsedMilliseconds;

                    var serializer = new JsonLayoutSerializer(DockControl);
                    // For each element the deserializer reports, the prebuilt content is used when
                    // the id resolved earlier. Otherwise resolution is attempted again, and a
                    // failure sets Cancel on that element.
                    serializer.LayoutSerializationCallback += (_, e) =>
                    {
                        if (e.Model.ContentId != null && prebuiltContentById.TryGetValue(e.Model.ContentId, out var prebuilt))
                        {
                            e.Content = prebuilt;

                            return;
                        }

                        if (!TryResolveLayoutContent(e.Model.ContentId, reusableContentById, reusedContentIds, out var content,
                                ref reusedCount, ref createdCount, ref canceledCount))
                        {
                            e.Cancel = true;

                            return;
                        }

                        e.Content = content;
                    };

                    using (var stream = new MemoryStream(bytes, false))
                    {
                        // deserializationDone is set only after Deserialize returns, so any
                        // exception above leaves it false.
                        serializer.Deserialize(stream);
                        deserializationDone = true;
                    }
                }
                catch (Exception ex)
                {
                    // When parsing or resolving fails, the file is renamed with a .corrupt suffix
                    // so the next load finds no file at this path. The tree is then reset and
                    // rebuilt with defaults.
                    LogException(ex, $"LoadSettings: Failed to deserialize layout '{filePath}'.");
                    TryQuarantineCorruptLayoutFile(filePath, (error, message) => LogException(error, message));
                    ResetLayoutTree();
                    InitializeLayout();
                }
                deserializeStopwatch.Stop();
                deserializeMs = deserializeStopwatch.ElapsedMilliseconds;

                // Returning here still runs the finally block, which restores the dock's
                // visibility and marks the first load as done.
                if (!deserializationDone)
                {
                    return;
                }

                // The name-based rebinding below has to start from empty fields; otherwise panes
                // of the replaced tree would be kept.
                InvalidateDockPaneReferencesForLayoutReload();
                ReloadSettingsForReusedViews(reusedContentIds);

                // Whether the loaded tree holds any content decides between building the missing
                // structure and only repairing it; when content is present, missing panels are
                // only logged.
                var hasToolContent = DockControl.Layout.Descendents()
                    .OfType<LayoutTool>()
                    .Any(a => a.Content is not null);

                var ensureLayoutStopwatch = Stopwatch.StartNew();
                if (!ReferenceEquals(_layoutRoot, DockControl.Layout))
                {
                    _layoutRoot = DockControl.Layout;
                }

                if (!ReferenceEquals(_rootPanel, DockControl.Layout.RootPanel))
                {
                    _rootPanel = DockControl.Layout.RootPanel;
                }
                // The top, bottom, left and right-stack references are cleared here and reassigned
                // further down from the pane names.
                _topDockPane = null;
                // Treats the first child panel of the root as the middle band.
                _middlePanel = _rootPanel.Children.OfType<LayoutPanel>().FirstOrDefault();

                if (_middlePanel == null)
                {
                    LogWarning("LoadSettings: Middle panel not found in root panel.");

                    if (!hasToolContent)
                    {
                        _middlePanel = CreatePanel(Orientation.Horizontal);
                        _middlePanel.DockHeight = new GridLength(1, GridUnitType.Star);
                        // A replacement middle band goes at index 1, after the top dock.
                        _rootPanel.Children.Insert(1, _middlePanel);
                    }
                }

                _bottomDockPane = null;
                _leftDockPane = null;

                // Prefers the child panel of the middle band that contains the CenterUpperDock
                // pane anywhere below it; otherwise takes its first child panel.
                _centerPanel = _middlePanel?.Children.OfType<LayoutPanel>()
                    .FirstOrDefault(p => p.Descendents().OfType<LayoutToolPane>()
                        .Any(pane => TryParsePersistedDockSite(pane.Name, out var site) && site == DockSites.CenterUpperDock))
                    ?? _middlePanel?.Children.OfType<LayoutPanel>().FirstOrDefault();

                if (_centerPanel == null)
                {
                    LogWarning("LoadSettings: Center panel not found in middle panel.");

                    if (!hasToolContent)
                    {
                        _centerPanel = CreatePanel(Orientation.Vertical);
                        _centerPanel.DockWidth = new GridLength(1, GridUnitType.Star);
                        _middlePanel?.Children.Add(_centerPanel);
                    }
                }

                _rightColumnPanel = null;
                _rightOuterUpperPane = null;
                _rightOuterMiddlePane = null;
                _rightOuterLowerPane = null;

                // Within the center column, the first horizontal child panel is the top quadrant
                // row and the last one is the bottom row; with a single horizontal panel, both
                // fields point at it.
                _topQuadrantsPanel = _centerPanel?.Children.OfType<LayoutPanel>()
                    .FirstOrDefault(p => p.Orientation == Orientation.Horizontal);

                if (_topQuadrantsPanel == null)
                {
                    LogWarning("LoadSettings: Top quadrants panel not found in center panel.");

                    if (!hasToolContent)
                    {
                        _topQuadrantsPanel = CreatePanel(Orientation.Horizontal);
                        _topQuadrantsPanel.DockHeight = new GridLength(1, GridUnitType.Star);
                        _centerPanel?.Children.Insert(0, _topQuadrantsPanel);
                    }
                }

                _bottomQuadrantsPanel = _centerPanel?.Children.OfType<LayoutPanel>()
                    .LastOrDefault(p => p.Orientation == Orientation.Horizontal);

                if (_bottomQuadrantsPanel == null)
                {
                    LogWarning("LoadSettings: Bottom quadrants panel not found in center panel.");

                    if (!hasToolContent)
                    {
                        _bottomQuadrantsPanel = CreatePanel(Orientation.Horizontal);
                        _bottomQuadrantsPanel.DockHeight = new GridLength(1, GridUnitType.Star);
                        _centerPanel?.Children.Add(_bottomQuadrantsPanel);
                    }
                }

                // Assigns each tool pane in the tree whose name parses as a dock site to that
                // site's field; when two panes share a site, the later one in depth-first order
                // wins.
                foreach (var container in FindChildren<ILayoutContainer>(DockControl.Layout).ToList())
                {
                    if (container is LayoutToolPane dockPane)
                    {
                        if (!TryParsePersistedDockSite(dockPane.Name, out var site))
                        {
                            LogWarning($"LoadSettings: Invalid DockSites value '{dockPane.Name}' for pane. Skipping pane.");

                            continue;
                        }

                        SetPane(site, dockPane);
                    }
                }

                // The right column's field was cleared above, so it is recovered from the upper
                // pane's parent or by searching the middle band.
                RestoreRightColumnPanelReference();

                // An empty loaded layout gets every missing site pane created at its default
                // position; a layout with content is left to the repair hook.
                if (!hasToolContent)
                {
                    CheckAndCreateMissingPanes();
                }
                else
                {
                    RepairMisplacedToolPanes();
                }

                MigratePaneTitles();
                NormalizeActiveContentSelection();

                // Reapplies the center-upper minimum only when that band has visible content,
                // attaching the resize handlers at the same time.
                ResolveCenterUpperDockPaneReference();
                if (CenterUpperDockHasVisibleContent())
                {
                    EnsureCenterUpperDockSizeHandler();
                    ApplyCenterUpperDockMinimumHeightWhenPopulated();
                }
                // Contents of the previous tree that the new layout did not reuse are either
                // cached for a later load or disposed.
                CacheOrDisposeUnreusedCurrentContents(currentContentById, reusedContentIds);
                ensureLayoutStopwatch.Stop();
                rebuildMs = ensureLayoutStopwatch.ElapsedMilliseconds;
                ConfigureHostLayoutAfterLoad();
            }
            finally
            {
                // Restores the saved opacity, hit testing and visibility, forces a layout pass,
                // then notifies the hook. A host that manages visibility gets the pending flag for
                // CompleteHostManagedLayoutLoad instead.
                if (!hostManagesVisibility)
                {
                    DockControl.Opacity = previousOpacity;
                    DockControl.IsHitTestVisible = previousHitTestVisible;
                    DockControl.Visibility = previousVisibility;
                    DockControl.UpdateLayout();
                    OnLayoutLoadFinished(false, _isFirstLayoutLoad);
                }
                else
                {
                    // The flag is true for every host-managed load after the first.
                    _hostManagedLayoutPendingDeferredWork = !_isFirstLayoutLoad;
                }

                // Cleared even when deserialization failed, but not when the file was missing,
                // because that return happens before this try block.
                _isFirstLayoutLoad = false;
            }
        }
        catch (Exception ex)
        {
            // Any exception escaping the steps above, including one thrown from a hook, is logged
            // without a message and swallowed.
            LogException(ex);
        }
        finally
        {
            loadStopwatch.Stop();
            // The timing line is logged on every path, including a missing file, with zeros for
            // the phases that did not run.
            LogPerformance($"LoadSettings timing: total={loadStopwatch.ElapsedMilliseconds}ms, prebuild={prebuildMs}ms, deserialize={deserializeMs}ms, reconcile={rebuildMs}ms, reused={reusedCount}, created={createdCount}, canceled={canceledCount}", loadStopwatch.Elapsed);
        }
    }

    /// <summary>
    /// Thin wrapper that passes the reused ids on to the overridable hook.
    /// </summary>
    protected void ReloadSettingsForReusedViews(HashSet<string> reusedContentIds)
    {
        ReloadReusedViewSettings(reusedContentIds);
    }

    /// <summary>
    /// Finishes a LoadSettings call made with hostManagesVisibility set. The pending flag is read
    /// and reset immediately, while the center-upper sizing, a layout pass and the hook run later
    /// at Loaded priority.
    /// </summary>
    public void CompleteHostManagedLayoutLoad()
    {
        var pendingDeferredWork = _hostManagedLayoutPendingDeferredWork;
        _hostManagedLayoutPendingDeferredWork = false;

        DockControl.Dispatcher.BeginInvoke(new Action(() =>
        {
            ResolveCenterUpperDockPaneReference();
            if (CenterUpperDockHasVisibleContent())
            {
                EnsureCenterUpperDockSizeHandler();
                ApplyCenterUpperDockMinimumHeightWhenPopulated();
            }
            DockControl.UpdateLayout();
            OnCompleteHostManagedLayoutLoad(pendingDeferredWork);
        }), WpfApplicationDispatcherPriority.Loaded);
    }

    /// <summary>
    /// Keeps an existing reference. Otherwise it uses the parent of the upper right-stack pane, or
    /// searches the middle band's child panels for one holding a pane named RightOuterUpper,
    /// leaving null when none matches.
    /// </summary>
    private void RestoreRightColumnPanelReference()
    {
        if (_rightColumnPanel is not null)
        {
            return;
        }

        if (_rightOuterUpperPane?.Parent is LayoutPanel parent)
        {
            _rightColumnPanel = parent;

            return;
        }

        _rightColumnPanel = _middlePanel?.Children.OfType<LayoutPanel>().FirstOrDefault(panel =>
            panel.Children.OfType<LayoutToolPane>().Any(pane => pane.Name == DockSites.RightOuterUpper.ToString()));
    }

    /// <summary>
    /// Skips the reused ids, since their content lives on in the new tree; the rest is cached when
    /// the hook allows it and disposed otherwise.
    /// </summary>
    private void CacheOrDisposeUnreusedCurrentContents(
        IReadOnlyDictionary<string, object> currentContentById,
        IReadOnlySet<string> reusedContentIds)
    {
        foreach (var (contentId, content) in currentContentById)
        {
            if (reusedContentIds.Contains(contentId))
            {
                continue;
            }

            if (ShouldCacheDetachedContent(content))
            {
                AddDetachedContentToCache(contentId, content);
            }
            else
            {
                DisposeContent(content, "LoadSettings: Failed to dispose unreused content.");
            }
        }
    }

    /// <summary>
    /// Keeps the cache ordered oldest first. Re-adding an id moves it to the end, and disposes the
    /// old content if it is a different object. Beyond 16 entries the oldest are evicted and
    /// disposed, so the seventeenth distinct id removes the first.
    /// </summary>
    private void AddDetachedContentToCache(string contentId, object content)
    {
        if (_detachedContentCache.TryGetValue(contentId, out var existing))
        {
            if (!ReferenceEquals(existing, content))
            {
                DisposeContent(existing, "LoadSettings: Failed to dispose replaced cached content.");
            }

            _detachedContentCacheOrder.Remove(contentId);
        }

        _detachedContentCache[contentId] = content;
        _detachedContentCacheOrder.AddLast(contentId);

        while (_detachedContentCache.Count > MaxDetachedContentCacheEntries)
        {
            var oldestId = _detachedContentCacheOrder.First?.Value;
            if (oldestId is null)
            {
                break;
            }

            _detachedContentCacheOrder.RemoveFirst();
            if (_detachedContentCache.Remove(oldestId, out var oldestContent))
            {
                DisposeContent(oldestContent, "LoadSettings: Failed to dispose evicted cached content.");
            }
        }
    }

    /// <summary>
    /// Lets a derived class take content out of the detached cache when it reuses that content, so
    /// a later eviction does not dispose content that is back in use.
    /// </summary>
    protected void MarkContentReused(string contentId)
    {
        RemoveDetachedContentFromCache(contentId);
    }

    private void RemoveDetachedContentFromCache(string contentId)
    {
        if (_detachedContentCache.Remove(contentId))
        {
            _detachedContentCacheOrder.Remove(contentId);
        }
    }

    /// <summary>
    /// Ignores non-disposable content; dispose failures are logged and swallowed.
    /// </summary>
    private void DisposeContent(object content, string errorMessage)
    {
        if (content is not IDisposable disposable)
        {
            return;
        }

        try
        {
            disposable.Dispose();
        }
        catch (Exception ex)
        {
            LogException(ex, errorMessage);
        }
    }

    /// <summary>
    /// Walks every dock site and makes sure its pane exists; the names sites are skipped unless
    /// SupportsNamesLayoutSites is true.
    /// </summary>
    private void CheckAndCreateMissingPanes()
    {
        foreach (DockSites site in Enum.GetValues(typeof(DockSites)))
        {
            if (!SupportsNamesLayoutSites && site is DockSites.NamesLeft or DockSites.NamesStack1 or DockSites.NamesStack2
                    or DockSites.NamesStack3 or DockSites.NamesStack4 or DockSites.NamesStack5)
            {
                continue;
            }

            EnsureDockPaneExists(site);
        }
    }

    /// <summary>
    /// Keeps a cached pane that is attached to the current layout and forgets a stale one. It then
    /// ensures the site's ancestors, which may create the pane along the way. Only if the pane is
    /// still missing is a new one inserted at the site's default position and registered.
    /// </summary>
    private void EnsureDockPaneExists(DockSites site)
    {
        var existing = GetPane(site);

        if (existing is not null && IsPaneAttachedToActiveLayout(existing))
        {
            return;
        }

        if (existing is not null)
        {
            ClearPaneReference(site);
        }

        EnsureLayoutAncestorsForSite(site);
        if (GetPane(site) is not null && IsPaneAttachedToActiveLayout(GetPane(site)))
        {
            return;
        }

        LogWarning($"Creating missing dock pane for {site}.");

        var pane = CreatePaneForSite(site);
        var (targetParent, targetIndex) = GetDefaultParentAndIndexForSite(site);
        // Clamping keeps the computed index inside the parent's current child range, so an index
        // of 3 in a column of two panes becomes 2.
        targetIndex = Math.Clamp(targetIndex, 0, targetParent.Children.Count);
        targetParent.Children.Insert(targetIndex, pane);

        SetPane(site, pane);
    }

    /// <summary>
    /// Builds only the ancestors a site needs: a LayoutRoot and root panel for every site, and the
    /// middle band for every site except top and bottom. It then builds the names area, quadrant
    /// rows or right column, as the site requires.
    /// </summary>
    private void EnsureLayoutAncestorsForSite(DockSites site)
    {
        if (DockControl.Layout is null)
        {
            DockControl.Layout = new LayoutRoot();
        }

        _layoutRoot = DockControl.Layout;
        _rootPanel ??= _layoutRoot.RootPanel;

        if (_rootPanel is null)
        {
            // An empty layout is built completely from defaults, which already creates most of the
            // site panes.
            InitializeLayout();

            return;
        }

        if (site is DockSites.Top or DockSites.Bottom)
        {
            return;
        }

        if (site is DockSites.Left
            or DockSites.TopLeft or DockSites.TopRight or DockSites.BottomLeft or DockSites.BottomCenter or DockSites.BottomRight
            or DockSites.CenterUpperDock
            or DockSites.RightOuterUpper or DockSites.RightOuterMiddle or DockSites.RightOuterLower or DockSites.RightOuterBottom
            or DockSites.NamesLeft or DockSites.NamesStack1 or DockSites.NamesStack2 or DockSites.NamesStack3 or DockSites.NamesStack4 or DockSites.NamesStack5)
        {
            FindOrCreateMiddlePanel();
        }

        // Builds the names area only when the host supports names sites.
        if (site is DockSites.NamesLeft or DockSites.NamesStack1 or DockSites.NamesStack2 or DockSites.NamesStack3 or DockSites.NamesStack4 or DockSites.NamesStack5 &&
            SupportsNamesLayoutSites)
        {
            EnsureNamesLayoutStructure();
        }

        if (site is DockSites.TopLeft or DockSites.TopRight or DockSites.BottomLeft or DockSites.BottomCenter or DockSites.BottomRight or DockSites.CenterUpperDock)
        {
            FindOrCreateCenterPanel();
            EnsureQuadrantPanelStructure();
        }

        if (site is DockSites.RightOuterUpper or DockSites.RightOuterMiddle or DockSites.RightOuterLower or DockSites.RightOuterBottom)
        {
            EnsureRightColumnStructureIfMissing();
        }
    }

    /// <summary>
    /// Returns the cached middle band, or else the first panel under the root. If there is none, it
    /// creates a one-star horizontal band, placed after the top dock when a pane named Top exists
    /// and first otherwise.
    /// </summary>
    private LayoutPanel FindOrCreateMiddlePanel()
    {
        if (_middlePanel is not null)
        {
            return _middlePanel;
        }

        _middlePanel = _rootPanel!.Children.OfType<LayoutPanel>().FirstOrDefault();

        if (_middlePanel is not null)
        {
            return _middlePanel;
        }

        _middlePanel = CreatePanel(Orientation.Horizontal);
        _middlePanel.DockHeight = new GridLength(1, GridUnitType.Star);

        var insertIndex = _rootPanel.Children.OfType<LayoutToolPane>().Any(p => string.Equals(p.Name, DockSites.Top.ToString(), StringComparison.Ordinal)) ? 1 : 0;
        insertIndex = Math.Min(insertIndex, _rootPanel.Children.Count);
        _rootPanel.Children.Insert(insertIndex, _middlePanel);

        return _middlePanel;
    }

    /// <summary>
    /// Returns the cached center panel, or else the first vertical panel in the middle band, or
    /// else its first panel of any orientation. If there is none, it creates a one-star vertical
    /// panel as the middle band's first child.
    /// </summary>
    private LayoutPanel FindOrCreateCenterPanel()
    {
        if (_centerPanel is not null)
        {
            return _centerPanel;
        }

        var middlePanel = FindOrCreateMiddlePanel();
        _centerPanel = middlePanel.Children.OfType<LayoutPanel>().FirstOrDefault(p => p.Orientation == Orientation.Vertical)
                       ?? middlePanel.Children.OfType<LayoutPanel>().FirstOrDefault();

        if (_centerPanel is not null)
        {
            return _centerPanel;
        }

        _centerPanel = CreatePanel(Orientation.Vertical);
        _centerPanel.DockWidth = new GridLength(1, GridUnitType.Star);
        middlePanel.Children.Insert(0, _centerPanel);

        return _centerPanel;
    }

    /// <summary>
    /// Finds or creates the two quadrant rows. The top row is the first horizontal child of the
    /// center panel and is inserted first when created; the bottom row is the last other horizontal
    /// child and is appended when created.
    /// </summary>
    private void EnsureQuadrantPanelStructure()
    {
        var centerPanel = _centerPanel ?? FindOrCreateCenterPanel();

        _topQuadrantsPanel ??= centerPanel.Children.OfType<LayoutPanel>().FirstOrDefault(p => p.Orientation == Orientation.Horizontal);

        if (_topQuadrantsPanel is null)
        {
            _topQuadrantsPanel = CreatePanel(Orientation.Horizontal);
            _topQuadrantsPanel.DockHeight = new GridLength(1, GridUnitType.Star);
            centerPanel.Children.Insert(0, _topQuadrantsPanel);
        }

        _bottomQuadrantsPanel ??= centerPanel.Children.OfType<LayoutPanel>()
            .Where(p => p.Orientation == Orientation.Horizontal)
            .LastOrDefault(p => p != _topQuadrantsPanel);

        if (_bottomQuadrantsPanel is null)
        {
            _bottomQuadrantsPanel = CreatePanel(Orientation.Horizontal);
            _bottomQuadrantsPanel.DockHeight = new GridLength(1, GridUnitType.Star);
            centerPanel.Children.Add(_bottomQuadrantsPanel);
        }
    }

    /// <summary>
    /// Moving a tool to the pane it is already in does nothing, so its tab position is kept.
    /// </summary>
    protected static void MoveToolToPane(LayoutTool tool, LayoutToolPane pane)
    {
        if (tool.Parent == pane)
        {
            return;
        }

        tool.Parent?.RemoveChild(tool);
        pane.Children.Add(tool);
    }

    /// <summary>
    /// Moves every tool whose content is <typeparamref name="TContent"/> into the pane mapped to <paramref name="site"/>.
    /// Use after deserialization when the layout is trusted to be a valid final layout.
    /// </summary>
    protected void RepairToolPaneAssignment<TContent>(DockSites site) where TContent : class
    {
        // Tools whose content is TContent, or derives from it, are moved. Nothing happens when no
        // pane is registered for the site.
        var pane = GetPane(site);
        if (pane is null)
        {
            return;
        }

        foreach (var tool in DockControl.Layout.Descendents().OfType<LayoutTool>().ToList())
        {
            if (tool.Content is not TContent)
            {
                continue;
            }

            if (!ReferenceEquals(tool.Parent, pane))
            {
                MoveToolToPane(tool, pane);
            }
        }
    }

    /// <summary>
    /// Gives each site its default pane shape: a 200 px wide left dock; 100 px tall top, bottom and
    /// center-upper bands; 250 px right-stack panes; and 300 px wide panes for the quadrant and
    /// names sites. Each pane is named after its site.
    /// </summary>
    private LayoutToolPane CreatePaneForSite(DockSites site)
    {
        LayoutToolPane pane = site switch
        {
            DockSites.Left => CreateDockPane(dockWidth: 200),
            DockSites.Top or DockSites.Bottom or DockSites.CenterUpperDock => CreateDockPane(dockHeight: 100),
            DockSites.RightOuterUpper or DockSites.RightOuterMiddle or DockSites.RightOuterLower or DockSites.RightOuterBottom
                => CreateRightStackPane(site),
            _ => CreateDocumentPanel()
        };

        pane.Name = site.ToString();
        return pane;
    }

    private (LayoutPanel targetParent, int targetIndex) GetDefaultParentAndIndexForSite(DockSites site)
    {
        // The center-upper pane goes right after the top quadrant row, or first when that row is
        // not in the center panel. This dereferences the row, so the quadrant structure must
        // already exist.
        if (site == DockSites.CenterUpperDock)
        {
            return (_centerPanel!, _topQuadrantsPanel!.Parent == _centerPanel ? _centerPanel!.Children.IndexOf(_topQuadrantsPanel) + 1 : 0);
        }

        // The right-stack index follows site order, and clamping it to the child count lets a pane
        // slot in even when earlier panes are missing.
        if (site is DockSites.RightOuterUpper
            or DockSites.RightOuterMiddle
            or DockSites.RightOuterLower
            or DockSites.RightOuterBottom)
        {
            EnsureRightColumnInMiddlePanel();
            var rightStackIndex = site switch
            {
                DockSites.RightOuterUpper => 0,
                DockSites.RightOuterMiddle => 1,
                DockSites.RightOuterLower => 2,
                DockSites.RightOuterBottom => 3,
                _ => 0
            };

            return (_rightColumnPanel!, Math.Min(rightStackIndex, _rightColumnPanel!.Children.Count));
        }

        // For names sites, NamesLeft goes first in the row, and each stack site goes at its
        // position in the vertical stack.
        if (site is DockSites.NamesLeft or DockSites.NamesStack1 or DockSites.NamesStack2 or DockSites.NamesStack3
            or DockSites.NamesStack4 or DockSites.NamesStack5)
        {
            EnsureNamesLayoutStructure();

            if (site == DockSites.NamesLeft)
            {
                return (_methodNamesRowPanel!, 0);
            }

            var idx = site switch
            {
                DockSites.NamesStack1 => 0,
                DockSites.NamesStack2 => 1,
                DockSites.NamesStack3 => 2,
                DockSites.NamesStack4 => 3,
                DockSites.NamesStack5 => 4,
                _ => 0
            };

            return (_methodNamesStackPanel!, Math.Min(idx, _methodNamesStackPanel!.Children.Count));
        }

        // The top dock goes first and the bottom dock last in the root panel; the left dock goes
        // first in the middle band.
        if (site is DockSites.Top or DockSites.Bottom or DockSites.Left)
        {
            var parentPanel = site is DockSites.Top or DockSites.Bottom ? _rootPanel! : _middlePanel!;
            var targetIndex = site is DockSites.Top or DockSites.Left ? 0 : parentPanel.Children.Count;
            return (parentPanel, targetIndex);
        }

        // Left-hand quadrants go first in their row and right-hand ones last; bottom-center goes
        // just before bottom-right, or at index 0 when bottom-right is absent.
        var quadrant = MapDockSiteToQuadrant(site);
        var quadrantPanel = quadrant is Quadrants.TopLeft or Quadrants.TopRight
            ? _topQuadrantsPanel!
            : _bottomQuadrantsPanel!;

        var quadrantIndex = quadrant switch
        {
            Quadrants.TopLeft or Quadrants.BottomLeft => 0,
            Quadrants.BottomCenter => Math.Max(0, quadrantPanel.Children.IndexOf(_bottomRightQuadrantPane!)),
            _ => quadrantPanel.Children.Count
        };

        return (quadrantPanel, quadrantIndex);
    }

    /// <summary>
    /// Stores the pane for a site in its field; there is one field per site, and sites without a
    /// field are ignored. It runs after loads and whenever panes are created, so GetPane returns
    /// the same object.
    /// </summary>
    public void SetPane(DockSites site, LayoutToolPane pane)
    {
        switch (site)
        {
            case DockSites.Left:
                _leftDockPane = pane;
                break;
            case DockSites.Top:
                _topDockPane = pane;
                break;
            case DockSites.RightOuterUpper:
                _rightOuterUpperPane = pane;
                break;
            case DockSites.RightOuterMiddle:
                _rightOuterMiddlePane = pane;
                break;
            case DockSites.RightOuterLower:
                _rightOuterLowerPane = pane;
                break;
            case DockSites.RightOuterBottom:
                _rightOuterBottomPane = pane;
                break;
            case DockSites.Bottom:
                _bottomDockPane = pane;
                break;
            case DockSites.TopLeft:
                _topLeftQuadrantPane = pane;
                break;
            case DockSites.TopRight:
                _topRightQuadrantPane = pane;
                break;
            case DockSites.BottomLeft:
                _bottomLeftQuadrantPane = pane;
                break;
            case DockSites.BottomCenter:
                _bottomCenterQuadrantPane = pane;
                break;
            case DockSites.BottomRight:
                _bottomRightQuadrantPane = pane;
                break;
            case DockSites.CenterUpperDock:
                _centerUpperDockPane = pane;
                break;
            case DockSites.NamesLeft:
                _methodNamesLeftPane = pane;
                break;
            case DockSites.NamesStack1:
                _methodNamesStack1Pane = pane;
                break;
            case DockSites.NamesStack2:
                _methodNamesStack2Pane = pane;
                break;
            case DockSites.NamesStack3:
                _methodNamesStack3Pane = pane;
                break;
            case DockSites.NamesStack4:
                _methodNamesStack4Pane = pane;
                break;
            case DockSites.NamesStack5:
                _methodNamesStack5Pane = pane;
                break;
        }
    }

    /// <summary>
    /// Returns the cached pane for a site, which may be null or detached from the current layout;
    /// EnsureDockPaneExists checks attachment before relying on it.
    /// </summary>
    public LayoutToolPane? GetPane(DockSites site)
    {
        return site switch
        {
            DockSites.Left => _leftDockPane,
            DockSites.Top => _topDockPane,
            DockSites.RightOuterUpper => _rightOuterUpperPane,
            DockSites.RightOuterMiddle => _rightOuterMiddlePane,
            DockSites.RightOuterLower => _rightOuterLowerPane,
            DockSites.RightOuterBottom => _rightOuterBottomPane,
            DockSites.Bottom => _bottomDockPane,
            DockSites.CenterUpperDock => _centerUpperDockPane,
            DockSites.TopLeft => _topLeftQuadrantPane,
            DockSites.TopRight => _topRightQuadrantPane,
            DockSites.BottomLeft => _bottomLeftQuadrantPane,
            DockSites.BottomCenter => _bottomCenterQuadrantPane,
            DockSites.BottomRight => _bottomRightQuadrantPane,
            DockSites.NamesLeft => _methodNamesLeftPane,
            DockSites.NamesStack1 => _methodNamesStack1Pane,
            DockSites.NamesStack2 => _methodNamesStack2Pane,
            DockSites.NamesStack3 => _methodNamesStack3Pane,
            DockSites.NamesStack4 => _methodNamesStack4Pane,
            DockSites.NamesStack5 => _methodNamesStack5Pane,
            _ => null
        };
    }

    /// <summary>
    /// Creates or overwrites the file at filePath with the serialized current layout; exceptions
    /// from file access or serialization reach the caller.
    /// </summary>
    public void SaveLayout(string filePath)
    {
        EnsureLayoutSaveDirectoriesExist();

        // Force layout update from bindings
        DockControl.UpdateLayout();

        var serializer = new JsonLayoutSerializer(DockControl);
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        serializer.Serialize(stream);
    }

    /// <summary>
    /// Renames the file to its own name plus ".corrupt", replacing any earlier quarantined copy.
    /// Failures go to onError instead of being thrown, so that loading can go on to reset the
    /// layout.
    /// </summary>
    private static void TryQuarantineCorruptLayoutFile(string filePath, Action<Exception, string>? onError = null)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            var corruptPath = filePath + ".corrupt";
            if (File.Exists(corruptPath))
            {
                File.Delete(corruptPath);
            }

            File.Move(filePath, corruptPath);
        }
        catch (Exception ex)
        {
            onError?.Invoke(ex, $"LoadSettings: Failed to quarantine corrupt layout '{filePath}'.");
        }
    }

    /// <summary>
    /// Returns true when the layout has a root panel and at least one tool or document with
    /// content; a tree of empty panes counts as having no content.
    /// </summary>
    public bool HasContent()
    {
        var layout = DockControl.Layout;

        if (layout?.RootPanel == null)
        {
            return false;
        }

        if (layout.Descendents().OfType<LayoutTool>().Any(a => a.Content != null))
        {
            return true;
        }

        if (layout.Descendents().OfType<LayoutDocument>().Any(d => d.Content != null))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the tree depth-first and yields each nested container of type T before its own
    /// children; the starting container is not yielded, and a null start yields nothing.
    /// LoadSettings calls it with ILayoutContainer to visit every container in the tree.
    /// </summary>
    public static IEnumerable<T> FindChildren<T>(T? container) where T : ILayoutContainer
    {
        if (container is not null)
        {
            foreach (var child in container.Children.OfType<ILayoutContainer>())
            {
                if (child is T childOfT)
                {
                    yield return childOfT;
                }

                foreach (var item in FindChildren((T)child))
                {
                    yield return item;
                }
            }
        }
    }
}
