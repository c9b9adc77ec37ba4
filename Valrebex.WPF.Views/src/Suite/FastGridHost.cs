using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using Fast;
using Fast.Dock.Host;
using Fast.Dock.Layout;
using Fast.Grid;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Hosts a fast grid for one view: grid setup, model binding of the
/// view's rows, column catalog, and layout load/save.</summary>
public sealed class FastGridHost
{
    private static readonly object HostGate = new();
    private static readonly List<WeakReference<FastGridHost>> LiveHosts = new();

    private readonly GridControl _grid;
    private readonly string _viewClassName;
    private readonly Func<Window?> _resolveOwner;
    private readonly List<FastColumnDefinition> _catalog;
    private IReadOnlyList<FastFieldKey> _visibleKeys;
    private string _viewUserName;
    private bool _suspendPersistence;
    private LayoutContent? _layoutContent;

    /// <summary>Explorer → Windows title column key.</summary>
    private const string WindowsTitleColumnKey = "NavigatorWindowRow.Title";

    public FastGridHost(
        GridControl grid,
        string viewClassName,
        IEnumerable<FastColumnDefinition> catalog,
        Func<Window?> resolveOwner,
        string? initialUserName = null)
    {
        _grid = grid;
        _viewClassName = viewClassName;
        _resolveOwner = resolveOwner;
        _catalog = catalog.ToList();
        _viewUserName = string.IsNullOrWhiteSpace(initialUserName)
            ? viewClassName
            : initialUserName;
        _visibleKeys = FastGridBinder.ExpandEssentialKeys(
            FastEssentials.ForView(viewClassName, _viewUserName),
            _catalog);
        if (_visibleKeys.Count == 0)
        {
            // Default to the whole catalog.
            _visibleKeys = _catalog.Select(c => c.Key).ToList();
        }

        FastAppServices.Attach(_grid);

        // Chart cell viewers. Explicit call so the composition root picks
        // exactly which viewers a host supports.
        RegisterChartViewers(_grid);

        // Chart-specific cell context menu.
        FastChromChartContextMenu.Attach(_grid);

        // Focus and click announce this grid as the active surface. A selection change only
        // republishes without activating it.
        _grid.GotKeyboardFocus += (_, _) => PublishSelection(activate: true);
        _grid.PreviewMouseLeftButtonDown += (_, _) => PublishSelection(activate: true);
        _grid.Selection.SelectionChanged += () => PublishSelection(activate: false);
        _grid.UserLayoutChanged += () => SaveLayout();
        _grid.SortChanged += _ => SaveLayout();
        // Registers once here and again on Loaded; the duplicate check in RegisterHost makes the
        // second call a no-op.
        RegisterHost();
        // Also resubscribed on Loaded and removed on Unloaded, so a grid that is unloaded and then
        // reloaded gets exactly one handler.
        FastChartFont.Changed += OnChartFontChanged;
        _grid.Loaded += OnGridLoaded;
        _grid.Unloaded += OnGridUnloaded;
    }

    /// <summary>Registers the Fast.Chart viewers for a grid — the central hook
    /// point for every hosting surface.</summary>
    public static void RegisterChartViewers(GridControl grid)
    {
        ArgumentNullException.ThrowIfNull(grid);
        grid.Registry.RegisterViewer(new SampleTicCellViewer());
        grid.Registry.RegisterViewer(new AnalyteChromCellViewer());
        grid.Registry.RegisterViewer(new IstdChromCellViewer());
        grid.Registry.RegisterViewer(new QualifierChromCellViewer());
        grid.Registry.RegisterViewer(new CalibrationCurveCellViewer());
    }

    /// <summary>Apply a utilities-published layout layer to all live grids bound to
    /// one view, without modifying the viewer's own document.</summary>
    public static void BroadcastLayoutReload(string viewUserName, string viewClassName)
    {
        foreach (FastGridHost host in SnapshotHosts())
            host.TryApplyLayoutReload(viewUserName, viewClassName);
    }

    /// <summary>Refreshes every live grid (host-driven — nothing polls for chart
    /// kind changes).</summary>
    public static void RefreshAllVisuals()
        => ForEachLiveGrid(static grid => grid.Refresh());

    /// <summary>Invokes an action for each live grid (snapshot-based, so the
    /// callback may itself invoke another grid's commands without enumeration
    /// gymnastics).</summary>
    internal static void ForEachLiveGrid(Action<GridControl> action)
    {
        foreach (FastGridHost host in SnapshotHosts())
            action(host._grid);
    }

    /// <summary>Registers this host for surface-wide broadcasts (weak reference —
    /// never keeps a host alive).</summary>
    private static void RegisterHost(FastGridHost host)
    {
        lock (HostGate)
        {
            PruneDeadHosts_NoLock();
            for (int i = 0; i < LiveHosts.Count; i++)
            {
                if (LiveHosts[i].TryGetTarget(out FastGridHost? existing)
                     && ReferenceEquals(existing, host))
                    return;
            }
            LiveHosts.Add(new WeakReference<FastGridHost>(host));
        }
    }

    private void RegisterHost() => RegisterHost(this);

    /// <summary>
    /// Returns strong references copied under the lock, so callbacks run outside the lock and may
    /// register or broadcast without deadlocking or changing the list mid-iteration.
    /// </summary>
    private static List<FastGridHost> SnapshotHosts()
    {
        lock (HostGate)
        {
            PruneDeadHosts_NoLock();
            var list = new List<FastGridHost>(LiveHosts.Count);
            foreach (WeakReference<FastGridHost> wr in LiveHosts)
            {
                if (wr.TryGetTarget(out FastGridHost? h))
                    list.Add(h);
            }
            return list;
        }
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries that have not been checked yet. The
    /// caller must hold HostGate.
    /// </summary>
    private static void PruneDeadHosts_NoLock()
    {
        for (int i = LiveHosts.Count - 1; i >= 0; i--)
        {
            if (!LiveHosts[i].TryGetTarget(out _))
                LiveHosts.RemoveAt(i);
        }
    }

    /// <summary>Plugin hosts created at app start can miss early shell registration and
    /// often miss the utilities' save event (plugin-loaded subscriber pool). When a grid
    /// lands, adopt any snapshot already in the cross-plugin store so all modules share
    /// one layout instantly instead of waiting for a restart.</summary>
    private void OnGridLoaded(object sender, RoutedEventArgs e)
    {
        RegisterHost();
        // Removes before adding, so a Loaded event after the constructor's subscription does not
        // double-subscribe.
        FastChartFont.Changed -= OnChartFontChanged;
        FastChartFont.Changed += OnChartFontChanged;
        HookLayoutContentActive();
        // A live in-memory document takes precedence over the disk store here, because it may hold
        // layout changes that have not been saved yet.
        if (FastLayoutLive.TryGet(_viewUserName, _viewClassName, out FastLayoutDocument? live) && live is not null)
            ApplyDocument(live);

        if (_layoutContent?.IsActive == true)
            PublishSelection(activate: true);
    }

    private void OnGridUnloaded(object sender, RoutedEventArgs e)
    {
        FastChartFont.Changed -= OnChartFontChanged;
        UnhookLayoutContentActive();
    }

    private void OnChartFontChanged()
    {
        // Viewers read FastChartFont at paint time; a full grid refresh is the
        // cheap correct response (every live chart re-measures immediately).
        _grid.Refresh();
    }

    private void HookLayoutContentActive()
    {
        LayoutContent? lc = FindHostingLayoutContent();
        // Returns early when the hosting content is unchanged, so reloading the same pane does not
        // rehook the handler.
        if (ReferenceEquals(_layoutContent, lc))
            return;

        UnhookLayoutContentActive();
        _layoutContent = lc;
        if (_layoutContent is not null)
            _layoutContent.IsActiveChanged += OnLayoutContentIsActiveChanged;
    }

    private void UnhookLayoutContentActive()
    {
        if (_layoutContent is null)
            return;
        _layoutContent.IsActiveChanged -= OnLayoutContentIsActiveChanged;
        _layoutContent = null;
    }

    private void OnLayoutContentIsActiveChanged(object? sender, EventArgs e)
    {
        if (_layoutContent?.IsActive == true)
            PublishSelection(activate: true);
    }

    private LayoutContent? FindHostingLayoutContent()
    {
        return LayoutContentDiscovery.FindHostingLayoutContent(_grid);
    }

    /// <summary>Loads the rows and rebinds the grid. Commits any in-progress edit first — the
    /// model bind resets to non-editing and would otherwise orphan a live editor.</summary>
    public void SetRows<T>(IEnumerable<T> items)
    {
        if (_grid.IsEditing)
            _grid.CommitEdit();
        _rows = items.Cast<object>().ToList();
        Rebind();
    }

    /// <summary>Re-reads visible-column values from the same bound row objects after
    /// a result/sample write-back, without replacing the source or dropping edit state.
    /// Pass <c>false</c> for <c>commitEditor</c> when a chart is still open: the live
    /// editor is then reloaded instead of being committed.</summary>
    public void RefreshValues(bool commitEditor = true)
    {
        if (commitEditor && _grid.IsEditing)
            _grid.CommitEdit();
        SyncVisibleKeysFromGrid();
        FastGridBinder.RefreshCellValues(_grid, _rows, _catalog, _visibleKeys, _viewUserName, _viewClassName);
        if (!commitEditor)
            ReloadActiveChartEditor();
        AfterRebind?.Invoke();
    }

    /// <summary>Re-reads the cell value into a live Fast.Chart cell editor.</summary>
    private void ReloadActiveChartEditor()
    {
        // Only chart editors are reloaded. Any other active editor is left untouched.
        if (_grid.ActiveEditor is not IFastChartCellEditor chartEditor)
            return;

        CellRef editingCell = _grid.EditingCell;
        // A negative row or column means no cell is being edited.
        if (editingCell.Row < 0 || editingCell.Column < 0)
            return;

        // The editing row is a view index and must be mapped to the model row before reading,
        // because sorting reorders view rows.
        int modelRow = _grid.Model.ViewToModelRow(editingCell.Row);
        chartEditor.Reload(_grid.Model.GetCellValue(modelRow, editingCell.Column));
    }

    private List<object> _rows = new List<object>();

    /// <summary>The rows currently bound to the grid</summary>
    public IReadOnlyList<object> Rows => _rows;

    /// <summary>
    /// Optional callback the host invokes after every grid rebind
    /// (SetRows / ResetToEssentials / ApplyVisibleKeys / ApplyDocument).
    /// Surfaces that attach their own bound columns post-bind (overlay
    /// columns, mode toggles) hook this so their additions survive the
    /// rebind; without it, every preset/reset silently drops the
    /// overlay columns until the user closes and reopens the surface.
    /// </summary>
    public Action? AfterRebind { get; set; }

    private void Rebind()
    {
        FastGridBinder.BindRows(_grid, _rows, _catalog, _visibleKeys, _layoutColumns, _viewUserName, _viewClassName);
        PublishSelection(activate: false); // repaint highlight after a rebind
        AfterRebind?.Invoke();
    }

    // ---------------- cross-surface sync ----------------

    /// <summary>Publishes the grid's selection for cross-surface sync, together
    /// with the currently highlighted column</summary>
    private void PublishSelection(bool activate)
    {
        // These views never take part in selection sync.
        if (IsNonConfigurableView(_viewClassName))
            return;

        Window? owner = _resolveOwner();
        // A grid inside the configuration window is a preview, not a working surface, so it
        // publishes nothing.
        if (owner is GridConfigurationWindow)
            return;

        FastFieldKey? persistedColumn = ResolveActiveField();
        FastSurfaceSelection.PublishGrid(owner, _grid, _viewClassName, _viewUserName, _catalog,
            persistedColumn, activate);
    }

    /// <summary>The currently highlighted column as a field key, or null when
    /// it matches no visible key</summary>
    private FastFieldKey? ResolveActiveField()
    {
        int columnIndex = _grid.Selection.Current.Column;
        if (columnIndex < 0 || columnIndex >= _grid.Model.ColumnCount)
            return null;

        string? columnKey = _grid.Model.GetColumn(columnIndex)?.Key;
        if (string.IsNullOrEmpty(columnKey))
            return null;

        foreach (FastFieldKey visible in _visibleKeys)
        {
            if (string.Equals(visible.Identity, columnKey, StringComparison.Ordinal))
                return visible;
        }

        return null;
    }

    // ---------------- configuration ----------------

    private static bool IsNonConfigurableView(string viewClassName)
    {
        return viewClassName is
            "FieldFormatEditorView" or
            "FieldRegistrationGridView";
    }

    private string ResolveRepeatingColumnGroupMode()
    {
        if (FastLayoutStore.TryLoad(_viewUserName, _viewClassName, out FastLayoutDocument? doc)
            && doc.Appearance?.RepeatingColumnGroupMode is { Length: > 0 } mode)
        {
            return RepeatingColumnGroupModes.Normalize(mode);
        }

        return "BySource";
    }

    private int ResolveMaxRepeatingColumns()
    {
        if (FastLayoutStore.TryLoad(_viewUserName, _viewClassName, out FastLayoutDocument? doc)
            && doc.Appearance is not null)
        {
            return RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(
                doc.Appearance.MaxRepeatingColumns);
        }

        return RepeatingFieldExpansion.DefaultMaxRepeatingColumns;
    }

    private void TryApplyLayoutReload(string viewUserName, string viewClassName)
    {
        if (!string.Equals(_viewClassName, viewClassName, StringComparison.Ordinal))
            return;

        // A blank user name means the class name, the same rule the constructor and
        // SetViewUserName use. With it, a broadcast for "" reaches hosts whose name defaulted to
        // the class.
        string effectiveUser = string.IsNullOrWhiteSpace(viewUserName)
            ? viewClassName
            : viewUserName;
        string mine = string.IsNullOrWhiteSpace(_viewUserName) ? _viewClassName : _viewUserName;
        // User names are compared case-insensitively, but class names match only with exact case.
        if (!string.Equals(mine, effectiveUser, StringComparison.OrdinalIgnoreCase))
            return;

        if (FastLayoutLive.TryGet(_viewUserName, _viewClassName, out FastLayoutDocument? doc) && doc is not null)
        {
            ApplyDocument(doc);
            return;
        }

        // When there is no live snapshot, the disk store is used. If that is empty too, LoadLayout
        // falls back to the preset.
        LoadLayout();
    }

    /// <summary>The grid this host manages</summary>
    public GridControl Grid => _grid;

    /// <summary>The column catalog this host was built with</summary>
    public IReadOnlyList<FastColumnDefinition> Catalog => _catalog;

    /// <summary>The field keys bound to the grid's visible columns, in order —
    /// the host's live view of the currently bound columns, for column-discovery
    /// consumers (e.g. the overlay's column-picker catalog) that need the bound
    /// set without reaching into <see cref="Grid"/></summary>
    public IReadOnlyList<FastFieldKey> VisibleKeys => _visibleKeys;

    /// <summary>The surface owner key (usually the window class name)</summary>
    public string ViewClassName => _viewClassName;

    /// <summary>The user-chosen layout name ("ViewUserName")</summary>
    public string ViewUserName => _viewUserName;

    /// <summary>Replaces the catalog — for views whose fields are only known
    /// after first results exist (e.g. panel view) — then recomputes the visible
    /// set and rebinds. A previously persisted layout wins. Otherwise the current
    /// visible keys are re-expanded against the new catalog, falling back to the
    /// view's preset, and newly discovered essential fields are appended.</summary>
    public void ReplaceCatalog(IEnumerable<FastColumnDefinition> catalog)
    {
        // These are the keys from the old catalog. Essential fields not in this set count as newly
        // discovered and are appended below.
        HashSet<FastFieldKey> previousKeys =
            _catalog.Select(c => c.Key).ToHashSet();

        List<FastColumnDefinition> incoming = catalog.ToList();
        _catalog.Clear();
        _catalog.AddRange(incoming);

        // A persisted or live layout takes over fully, so the expansion logic below runs only for
        // views that have never saved a layout.
        if (TryApplyCurrentLayout())
            return;

        // Re-expand the current visible keys against the new catalog, keeping
        // only the keys the catalog holds.
        List<FastFieldKey> allKeys = _catalog.Select(c => c.Key).ToList();
        HashSet<FastFieldKey> allSet = allKeys.ToHashSet();
        string groupMode = ResolveRepeatingColumnGroupMode();
        int maxRepeating = ResolveMaxRepeatingColumns();
        var resolved = new List<FastFieldKey>();
        var resolvedSet = new HashSet<FastFieldKey>();
        // Each visible key may expand into several repeating instances. Keys the new catalog lacks
        // are dropped, and duplicates are kept once, in first-seen order.
        foreach (FastFieldKey visibleKey in _visibleKeys)
        foreach (FastFieldKey expanded in RepeatingFieldExpansion.ExpandLayoutKey(
                     visibleKey, _catalog, maxRepeatingColumns: maxRepeating))
        {
            if (allSet.Contains(expanded) && resolvedSet.Add(expanded))
                resolved.Add(expanded);
        }

        IReadOnlyList<FastFieldKey> preset = FastEssentials.ForView(_viewClassName, _viewUserName);
        // The preset is used only when nothing from the old visible set survived in the new
        // catalog.
        if (resolved.Count == 0 && preset.Count > 0)
        {
            foreach (FastFieldKey key in FastGridBinder.ExpandEssentialKeys(
                         preset, _catalog, groupMode, maxRepeating))
            {
                if (resolvedSet.Add(key))
                    resolved.Add(key);
            }
        }

        foreach (FastColumnDefinition discovered in _catalog.Where(c => c.IsEssential))
        {
            if (previousKeys.Contains(discovered.Key))
                continue;
            if (resolvedSet.Add(discovered.Key))
                resolved.Add(discovered.Key);
        }

        // As a last resort, all catalog keys are used, so the grid is never bound with zero
        // columns.
        if (resolved.Count == 0)
            resolved = allKeys;

        // The instance cap is applied before group mode, so the grouping only reorders keys that
        // survived the cap.
        _visibleKeys = RepeatingFieldExpansion.ApplyGroupMode(
            RepeatingFieldExpansion.LimitRepeatingInstances(resolved, maxRepeating),
            groupMode);
        Rebind();
    }

    private bool TryApplyCurrentLayout()
    {
        if (FastLayoutLive.TryGet(_viewUserName, _viewClassName, out FastLayoutDocument? live) && live is not null)
        {
            ApplyDocument(live);
            return true;
        }

        if (FastLayoutStore.TryLoad(_viewUserName, _viewClassName, out FastLayoutDocument? doc))
        {
            // A layout loaded from disk is published live, so later hosts for the same view adopt
            // it without reading the disk again.
            FastLayoutLive.Publish(doc);
            ApplyDocument(doc);
            return true;
        }

        return false;
    }

    /// <summary>Renames the user-chosen layout name without re-binding rows</summary>
    public void SetViewUserName(string? name)
    {
        // Trims the name and maps a blank one to the class name. Nothing is moved in the store,
        // unlike RenameViewUserName.
        _viewUserName = string.IsNullOrWhiteSpace(name) ? _viewClassName : name.Trim();
    }

    /// <summary>Moves this surface's persisted layout from the previous user name
    /// to <paramref name="newName"/> and republishes the selection under the new name.</summary>
    public void RenameViewUserName(string? newName)
    {
        var previous = _viewUserName;
        string next = string.IsNullOrWhiteSpace(newName) ? _viewClassName : newName.Trim();
        // The comparison ignores case, so a change of case alone only updates the name in memory
        // and does not move the stored layout.
        if (string.Equals(previous, next, StringComparison.OrdinalIgnoreCase))
        {
            _viewUserName = next;
            return;
        }

        // The layout and the toolbar overlay are both moved to the new name before the field
        // changes, so later saves go under the new name.
        FastLayoutStore.Rename(previous, next, _viewClassName);
        FastToolbarOverlayStore.Rename(previous, next, _viewClassName);
        _viewUserName = next;
        PublishSelection(activate: true);
    }

    /// <summary>Applies the per-surface persisted layout (visible set, column
    /// order/visibility/fill, appearance, sort) and suppresses write-back while
    /// doing so. Call after <see cref="SetRows{T}"/>.</summary>
    public void LoadLayout()
    {
        // Stops the grid's layout and sort events, raised by the rebind below, from calling
        // SaveLayout and writing a partial layout back to the store.
        _suspendPersistence = true;
        try
        {
            if (FastLayoutStore.TryLoad(_viewUserName, _viewClassName, out FastLayoutDocument? doc))
            {
                FastLayoutLive.Publish(doc);
                ApplyDocument(doc);
            }
            else
            {
                _visibleKeys = FastGridBinder.ExpandEssentialKeys(
                    FastEssentials.ForView(_viewClassName, _viewUserName),
                    _catalog,
                    repeatingColumnGroupMode: ResolveRepeatingColumnGroupMode(),
                    maxRepeatingColumns: ResolveMaxRepeatingColumns());
                _layoutColumns = BuildFallbackLayoutColumns();
                // An empty preset expansion falls back to the whole catalog.
                if (_visibleKeys.Count == 0)
                {
                    _visibleKeys = _catalog.Select(c => c.Key).ToList();
                }

                Rebind();
                // The fallback appearance and sort are applied after Rebind, so the bound columns
                // exist when the sort looks up the title column.
                ApplyFallbackAppearance();
                ApplyDefaultWindowsTitleSort();
            }
        }
        finally
        {
            _suspendPersistence = false;
            // The first completed load ends initialization, so user edits made after this point
            // are saved.
            _isInitializing = false;
        }
    }

    /// <param name="doc">May be the live in-memory document (not the disk store instance)
    /// — callers must <b>not</b> mutate it in place with preset keys; that destroys the
    /// unsaved layout.</param>
    private void ApplyDocument(FastLayoutDocument doc)
    {
        // Nests safely inside LoadLayout. Both set the flag and clear it in finally, so the outer
        // finally clears it again.
        _suspendPersistence = true;
        try
        {
            // Commits first, because applying the layout rebinds the model and would otherwise
            // orphan a live editor.
            if (_grid.IsEditing)
                _grid.CommitEdit();
            FastGridBinder.ApplyLayout(_grid, _catalog, doc, _viewClassName, out _visibleKeys);
            _layoutColumns = FastGridBinder.IndexLayoutColumns(doc);

            // An empty visible set from the document falls back to the whole catalog, so the grid
            // never binds with no columns.
            if (_visibleKeys.Count == 0)
            {
                _visibleKeys = _catalog.Select(c => c.Key).ToList();
            }

            // Uses FastGridBinder.BindRows which preserves the visibility flags
            // applied by ApplyLayout above.
            Rebind();

            // Appearance is applied after Rebind. AfterRebind then runs a second time, after the
            // one inside Rebind, so overlay columns added post-bind see the final appearance.
            doc.Appearance.ApplyTo(_grid);
            AfterRebind?.Invoke();
            (doc.Navigation ?? FastGridNavigation.FromBuiltIn(_viewClassName, _viewUserName)).ApplyTo(_grid);

            // Fall back to the default sort when no sort was saved.
            if (doc.Sort is { Count: > 0 })
                FastGridBinder.ApplyPersistedSort(_grid.Model, doc.Sort);
            else
                ApplyDefaultWindowsTitleSort();

            _grid.Refresh();
        }
        finally
        {
            _suspendPersistence = false;
            _isInitializing = false;
        }
    }

    // Column layout for views without a saved layout: fill columns (with
    // order and format) for the specific panes that need them.
    private Dictionary<FastFieldKey, FastLayoutColumn> BuildFallbackLayoutColumns()
    {
        var columns = new Dictionary<FastFieldKey, FastLayoutColumn>();
        if (IsCalibrationPane())
        {
            // Calibration pane: the signal column is the single fill column, at order 0.
            AddFillColumn(columns, new FastFieldKey("Result", "ResultSignal"), 0);
        }
        else if (IsExplorerWindowsPane())
        {
            AddFillColumn(columns, new FastFieldKey("NavigatorWindowRow", "Title"), 0);
        }
        else if (IsExplorerLayoutsPane())
        {
            int order = 0;
            foreach (FastFieldKey key in FastEssentials.LayoutPreset)
            {
                string? format = key.PropertyName switch
                {
                    "SavedUtcText" => "yyyy-MM-dd",
                    "AutoSavedUtcText" => "ddd HH:mm",
                    _ => null,
                };
                AddFillColumn(columns, key, order++, format);
            }
        }

        return columns;
    }

    private static void AddFillColumn(
        Dictionary<FastFieldKey, FastLayoutColumn> map,
        FastFieldKey key,
        int order,
        string? formatString = null)
    {
        // Indexing replaces any earlier entry, so a key that appears twice in the preset keeps its
        // last order.
        map[key] = new FastLayoutColumn
        {
            SourceObjectName = key.SourceObjectName,
            PropertyName = key.PropertyName,
            Visible = true,
            Order = order,
            Fill = 1,
            FormatString = formatString,
        };
    }

    private void ApplyFallbackAppearance()
    {
        if (IsCalibrationPane())
        {
            new FastGridAppearance
            {
                ShowSelection = true,
                ShowCurrentCell = false,
                ShowEditBorder = false,
                HideSelectionWhenInactive = true,
                ShowRowHeaderSelection = false,
                ShowColumnHeaderSelection = false,
                ShowAlternateRowColors = false,
                ShowRowHeaders = false,
                ShowColumnHeaders = false,
                ShowRowHeaderNumbers = true,
                ShowToolBar = false,
                RowHeightMode = "MaxRowsInViewport",
                MaxVisibleRows = 10,
                IsReadOnly = true,
            }.ApplyTo(_grid);
            new FastGridNavigation
            {
                // The calibration pane follows sample and result selection but publishes neither,
                // so it never drives the other panes.
                FollowSampleSelection = true,
                FollowResultSelection = true,
                PublishSampleSelection = false,
                PublishResultSelection = false,
            }.ApplyTo(_grid);
            return;
        }

        if (IsExplorerWindowsPane())
        {
            new FastGridAppearance
            {
                ShowRowHeaders = false,
                ShowColumnHeaders = false,
                ShowRowHeaderSelection = false,
                ShowColumnHeaderSelection = false,
            }.ApplyTo(_grid);
            return;
        }

        if (IsExplorerLayoutsPane())
        {
            new FastGridAppearance
            {
                ShowRowHeaders = false,
                ShowColumnHeaders = true,
                ShowRowHeaderSelection = false,
            }.ApplyTo(_grid);
        }
    }

    private bool IsCalibrationPane()
    {
        return _viewClassName == "ResultDetailsView"
            && string.Equals(_viewUserName, "Calibration", StringComparison.OrdinalIgnoreCase);
    }

    private bool IsExplorerWindowsPane()
    {
        return _viewClassName == "NavigatorWindowsPanel";
    }

    private bool IsExplorerLayoutsPane()
    {
        return _viewClassName == "LayoutGridView";
    }

    private void ApplyDefaultWindowsTitleSort()
    {
        if (!IsExplorerWindowsPane())
            return;

        // An existing sort, whether saved or set by the user, is never replaced.
        if (_grid.Model.SortDescriptors.Count > 0)
            return;

        int titleColumnIndex = _grid.Model.FindColumnIndex(WindowsTitleColumnKey);
        if (titleColumnIndex < 0)
            return;

        // Sorts on the title column ascending, which is then the only sort descriptor.
        _grid.Model.SetSort(new[] { new SortDescriptor(titleColumnIndex, Ascending: true) });
    }

    /// <summary>"Reset to essentials": the section-named preset, falling back
    /// to the view's preset, and writes the chosen shape back to the store</summary>
    public void ResetToEssentials(string? preset = null)
    {
        // Always expand preset keys against the catalog — repeating instances
        // exist only there.
        IReadOnlyList<FastFieldKey> resolved = string.IsNullOrWhiteSpace(preset)
            ? FastEssentials.ForView(_viewClassName, _viewUserName)
            : FastEssentials.ApplyPreset(_viewClassName, preset);

        // Any visible set from before is discarded; the reset shows exactly the expanded preset,
        // or the whole catalog when the preset expands to nothing.
        _visibleKeys = FastGridBinder.ExpandEssentialKeys(
            resolved,
            _catalog,
            repeatingColumnGroupMode: ResolveRepeatingColumnGroupMode(),
            maxRepeatingColumns: ResolveMaxRepeatingColumns());
        if (_visibleKeys.Count == 0)
        {
            _visibleKeys = _catalog.Select(c => c.Key).ToList();
        }

        Rebind();
        // The preset name is passed through, so the saved document records which preset was
        // chosen.
        SaveLayout(preset);
    }

    /// <summary>Applies an explicit key set (column chooser) and persists</summary>
    public void ApplyVisibleKeys(IReadOnlyList<FastFieldKey> keys, string? preset = null)
    {
        _visibleKeys = FastGridBinder.ExpandEssentialKeys(
            keys,
            _catalog,
            repeatingColumnGroupMode: ResolveRepeatingColumnGroupMode(),
            maxRepeatingColumns: ResolveMaxRepeatingColumns());
        Rebind();
        SaveLayout(preset);
    }

    /// <summary>Inserts any essential the visible set is missing (and the catalog
    /// holds), then rebinds if anything was added</summary>
    public void EnsureEssentialsVisible()
    {
        IReadOnlyList<FastFieldKey> essentials = FastEssentials.ForView(_viewClassName, _viewUserName);
        if (essentials.Count == 0)
            return;

        var added = new List<FastFieldKey>(_visibleKeys);
        bool changed = false;
        var catalog = _catalog.Select(c => c.Key).ToList();
        foreach (FastFieldKey essential in FastGridBinder.ExpandEssentialKeys(
                     essentials,
                     _catalog,
                     repeatingColumnGroupMode: ResolveRepeatingColumnGroupMode(),
                     maxRepeatingColumns: ResolveMaxRepeatingColumns()))
        {
            // An essential is skipped when it is already visible or the catalog lacks it, so
            // repeated calls add nothing new.
            if (added.Any(k => k.Equals(essential)) || !catalog.Any(k => k.Equals(essential)))
                continue;

            // Insert in catalog order, after the nearest already-visible
            // earlier key; appending to the end would leave the added column last.
            int catalogIndex = catalog.FindIndex(k => k.Equals(essential));
            // The default is to append; this is used when no earlier catalog key is visible.
            int insertAt = added.Count;
            // For example, with catalog [A,B,C], visible [A,C] and essential B, the search finds A
            // at 0, so B goes at 1, giving [A,B,C].
            for (int i = catalogIndex - 1; i >= 0; i--)
            {
                FastFieldKey prior = catalog[i];
                int at = added.FindIndex(k => k.Equals(prior));
                if (at >= 0)
                {
                    insertAt = at + 1;
                    break;
                }
            }

            added.Insert(insertAt, essential);
            changed = true;
        }

        if (!changed)
            return;

        _visibleKeys = added;
        Rebind();
    }

    /// <summary>Re-reads the grid model's current column order into
    /// <see cref="_visibleKeys"/>, so a save captures the user's CURRENT visible
    /// columns rather than the last explicitly-assigned set. Only columns whose
    /// key is already tracked are kept.</summary>
    private void SyncVisibleKeysFromGrid()
    {
        int count = _grid.Model.ColumnCount;
        // An empty grid or an empty visible set leaves the current keys as they are.
        if (count <= 0 || _visibleKeys.Count == 0)
            return;

        var byIdentity = new Dictionary<string, FastFieldKey>(StringComparer.Ordinal);
        // TryAdd keeps the first key for each identity, so duplicates in the visible set collapse
        // to one entry.
        foreach (FastFieldKey key in _visibleKeys)
            byIdentity.TryAdd(key.Identity, key);

        var synced = new List<FastFieldKey>(count);
        for (int i = 0; i < count; i++)
        {
            string? identity = _grid.Model.GetColumn(i)?.Key;
            // Grid columns with no key, or with a key that is not tracked, such as overlay
            // columns, are left out of the synced set.
            if (!string.IsNullOrEmpty(identity) && byIdentity.TryGetValue(identity, out FastFieldKey match))
                synced.Add(match);
        }

        // When no grid column matches, the previous keys are kept rather than cleared.
        if (synced.Count > 0)
            _visibleKeys = synced;
    }

    // ---------------- persistence ----------------

    public void SaveLayout(string? preset = null)
    {
        // Saves are skipped while a layout is being applied, and until the first LoadLayout or
        // ApplyDocument has run. Otherwise the grid events raised during binding would overwrite
        // the stored layout with a half-built one.
        if (_suspendPersistence || _isInitializing) return;

        // Re-reads the grid's current column order first, so user reorders made since the last
        // explicit assignment get saved.
        SyncVisibleKeysFromGrid();

        var doc = FastGridBinder.CaptureLayout(
            _viewUserName,
            _viewClassName,
            _catalog,
            _visibleKeys,
            preset,
            FastGridAppearance.FromGrid(_grid),
            _grid);

        // Writes to disk first, then publishes the same document live, so other hosts that adopt
        // it on load see what was stored.
        FastLayoutStore.Save(doc);
        FastLayoutLive.Publish(doc);
        // Keeps the cached layout columns in step with what was just saved, so the next Rebind
        // keeps the saved order, fill and format.
        _layoutColumns = FastGridBinder.IndexLayoutColumns(doc);

        GridConfigurationWindow.NotifyHostLayoutSaved(doc);
    }

    private Dictionary<FastFieldKey, FastLayoutColumn> _layoutColumns = new();

    private bool _isInitializing = true;
}

/// <summary>Per-surface cross-surface-sync participation, persisted in the
/// saved layout. Follow and publish of sample/result selections are both on
/// by default.</summary>
public sealed class FastGridNavigation
{
    public bool FollowSampleSelection { get; set; } = true;
    public bool FollowResultSelection { get; set; } = true;
    public bool PublishSampleSelection { get; set; } = true;
    public bool PublishResultSelection { get; set; } = true;

    public FastGridNavigation Clone() => new()
    {
        FollowSampleSelection = FollowSampleSelection,
        FollowResultSelection = FollowResultSelection,
        PublishSampleSelection = PublishSampleSelection,
        PublishResultSelection = PublishResultSelection,
    };

    internal Valrebex.WPF.Views.Utilities.GridNavigationSettings ToSettings() => new()
    {
        FollowSampleSelection = FollowSampleSelection,
        FollowResultSelection = FollowResultSelection,
        PublishSampleSelection = PublishSampleSelection,
        PublishResultSelection = PublishResultSelection,
    };

    internal static FastGridNavigation FromSettings(Valrebex.WPF.Views.Utilities.GridNavigationSettings settings) => new()
    {
        FollowSampleSelection = settings.FollowSampleSelection,
        FollowResultSelection = settings.FollowResultSelection,
        PublishSampleSelection = settings.PublishSampleSelection,
        PublishResultSelection = settings.PublishResultSelection,
    };

    /// <summary>A surface's built-in grid defaults, falling back to a plain
    /// instance for surfaces with no built-in asset</summary>
    public static FastGridNavigation FromBuiltIn(string viewClassName, string? viewUserName = null)
    {
        try
        {
            Valrebex.WPF.Views.Utilities.Configuration.GridDefaultsConfig defaults
                = Valrebex.WPF.Views.Utilities.Configuration.BuiltInLayoutApplication.Resolve(
                    viewClassName,
                    string.IsNullOrWhiteSpace(viewUserName) ? viewClassName : viewUserName).GridDefaults;

            // Each default that the built-in asset leaves unset (null) is on.
            return new FastGridNavigation
            {
                FollowSampleSelection = defaults.FollowSampleSelection ?? true,
                FollowResultSelection = defaults.FollowResultSelection ?? true,
                PublishSampleSelection = defaults.PublishSampleSelection ?? true,
                PublishResultSelection = defaults.PublishResultSelection ?? true,
            };
        }
        catch (ArgumentException)
        {
            // No built-in asset for this surface — default behavior.
            return new FastGridNavigation();
        }
    }

    public void ApplyTo(object grid)
    {
        Valrebex.WPF.Views.Utilities.GridNavigationSettingsStore.ApplyDefaults(grid, ToSettings());
    }
}
