using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Fast.Config;
using Fast.Model;
using Fast.Grid.Viewers;
using Fast.Wpf;

namespace Fast.Grid;

/// <summary>
/// The spreadsheet-like grid: a <see cref="GridModel"/> drawn by a <see cref="GridViewport"/> with
/// frozen bands and headers, scroll bars, a <see cref="SelectionModel"/>, in-place editors from the
/// <see cref="ViewerEditorRegistry"/>, sorting, column resizing, zoom and a context menu.
/// </summary>
public sealed partial class GridControl : ChromeControl, IFluentGrid<GridControl>, IFastAttachable<GridControl>
{
    private const double ZoomMin = 0.5;
    private const double ZoomMax = 3.0;

    private readonly System.Windows.Controls.Grid _root = new();
    private readonly ScrollBar _vScroll = new() { Orientation = Orientation.Vertical };
    private readonly ScrollBar _hScroll = new() { Orientation = Orientation.Horizontal };
    private readonly Canvas _editorLayer = new() { ClipToBounds = true };
    private readonly DispatcherTimer _zoomOverlayTimer;
    private double _scrollX;
    private double _scrollY;
    private bool _syncingScrollBars;

    public GridControl()
    {
        Focusable = true;
        FocusVisualStyle = null;
        Model = new GridModel();
        Engine = new GridLayoutEngine(Model, Palette);
        Selection = new SelectionModel(Model);
        Registry = ViewerEditorRegistry.CreateDefault();
        Viewport = new GridViewport(this);

        _root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.Children.Add(Viewport);
        _root.Children.Add(_editorLayer);
        System.Windows.Controls.Grid.SetColumn(_vScroll, 1);
        System.Windows.Controls.Grid.SetRow(_hScroll, 1);
        _root.Children.Add(_vScroll);
        _root.Children.Add(_hScroll);
        Content = _root;

        _vScroll.ValueChanged += (_, e) => { if (!_syncingScrollBars) ScrollY = e.NewValue; };
        _hScroll.ValueChanged += (_, e) => { if (!_syncingScrollBars) ScrollX = e.NewValue; };
        Model.Changed += OnModelChanged;
        Model.SortChanged += sorts => SortChanged?.Invoke(sorts);
        Selection.SelectionChanged += OnSelectionChanged;
        _zoomOverlayTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher) { Interval = TimeSpan.FromMilliseconds(40) };
        _zoomOverlayTimer.Tick += (_, _) =>
        {
            ZoomOverlayOpacity = Math.Max(0, ZoomOverlayOpacity - 0.08);
            if (ZoomOverlayOpacity <= 0.01)
                _zoomOverlayTimer.Stop();
            Viewport.InvalidateVisual();
        };
        GotKeyboardFocus += (_, _) => Viewport.InvalidateVisual();
        LostKeyboardFocus += (_, _) => Viewport.InvalidateVisual();
        ApplyChrome();
    }

    /// <summary>Draws a border round the grid when true (null: none unless a style sets it).</summary>
    public static readonly DependencyProperty ShowOuterBorderProperty = DependencyProperty.Register(
        nameof(ShowOuterBorder), typeof(bool?), typeof(GridControl),
        new PropertyMetadata(null, (d, _) => ((GridControl)d).ApplyChrome()));

    /// <summary>Raised after a sort changed (by a header click or by code).</summary>
    public event Action<IReadOnlyList<SortDescriptor>>? SortChanged;

    /// <summary>Raised after the user resized or moved columns.</summary>
    public event Action? UserLayoutChanged;

    /// <summary>Raised when the scroll position or the viewport size changed.</summary>
    public event Action? ViewportChanged;

    /// <summary>Raised after a double click on a body cell (view cell and its value), before its editor opens.</summary>
    public event Action<CellRef, object?>? CellDoubleClicked;

    public GridModel Model { get; }

    public GridLayoutEngine Engine { get; }

    public SelectionModel Selection { get; }

    public ViewerEditorRegistry Registry { get; }

    public TextRenderCache TextCache { get; } = new();

    public GridViewport Viewport { get; }

    /// <summary>The grid's parts: viewport, editor layer and the two scroll bars.</summary>
    public UIElementCollection Children => _root.Children;

    public new ThemePalette Palette => base.Palette;

    /// <summary>The grid's own zoom (Ctrl+wheel), kept in the model config.</summary>
    public double Zoom => Model.Config.Zoom > 0 ? Model.Config.Zoom : 1.0;

    /// <summary>Opacity of the zoom percentage overlay; it fades out after a zoom step.</summary>
    public double ZoomOverlayOpacity { get; private set; }

    /// <summary>Width in device pixels of the outer selection chrome around the current cell.</summary>
    public double OuterChromeDeviceThickness => 2.0;

    /// <summary>While true (a copy-as-image pass), selection and current-cell chrome are not drawn.</summary>
    public bool SuppressCopyChrome { get; set; }


    /// <summary>Character selection inside one column's text, or null.</summary>
    public TextBlockSelection? TextBlock { get; internal set; }

    /// <summary>Extra entries for the context menu, added after the fill items.</summary>
    public Action<PopupMenu.Builder, GridControl>? AugmentContextMenu { get; set; }

    /// <summary>Replaces the built-in copy-as-image; returns true when it handled the copy.</summary>
    public Func<GridControl, bool>? CopyAsImageOverride { get; set; }

    public bool? ShowOuterBorder
    {
        get => (bool?)GetValue(ShowOuterBorderProperty);
        set => SetValue(ShowOuterBorderProperty, value);
    }

    /// <summary>The bound record of a view row (null for rows without one).</summary>
    public object? GetRowItem(int viewRow) =>
        viewRow >= 0 && viewRow < Model.RowCount ? Model.GetRowItemAtView(viewRow) : null;

    /// <summary>The record of the current row.</summary>
    public object? CurrentRowItem => Selection.Current.IsValid ? GetRowItem(Selection.Current.Row) : null;

    /// <summary>Model rows that the selection touches, each once, in view order.</summary>
    public IEnumerable<int> SelectedModelRows
    {
        get
        {
            var seen = new HashSet<int>();
            var rows = Selection.Kind == SelectionKind.All
                ? Enumerable.Range(0, Model.RowCount)
                : Selection.Ranges.SelectMany(r => Enumerable.Range(r.Top, Math.Max(0, r.Bottom - r.Top + 1))).OrderBy(r => r);
            foreach (var viewRow in rows)
            {
                if (viewRow < 0 || viewRow >= Model.RowCount)
                    continue;
                var modelRow = Model.ViewToModelRow(viewRow);
                if (modelRow >= 0 && seen.Add(modelRow))
                    yield return modelRow;
            }
        }
    }

    /// <summary>The records of <see cref="SelectedModelRows"/> (rows without a record are skipped).</summary>
    public IEnumerable<object> SelectedRowItems =>
        SelectedModelRows.Select(Model.GetRowItem).Where(item => item is not null).Cast<object>();

    /// <summary>The selected records of type <typeparamref name="T"/>.</summary>
    public IEnumerable<T> EnumerateSelectedRecords<T>() where T : class => SelectedRowItems.OfType<T>();

    /// <summary>Horizontal scroll offset in logical pixels.</summary>
    public double ScrollX
    {
        get => _scrollX;
        set => SetScroll(value, _scrollY);
    }

    /// <summary>Vertical scroll offset in logical pixels.</summary>
    public double ScrollY
    {
        get => _scrollY;
        set => SetScroll(_scrollX, value);
    }

    /// <summary>Selection chrome shows unless the grid hides it while it does not have focus.</summary>
    public bool ShouldDrawSelectionChrome =>
        !SuppressCopyChrome && (!Model.Config.HideSelectionWhenInactive || IsKeyboardFocusWithin);

    /// <summary>True while the user works in the grid (it has keyboard focus).</summary>
    public bool IsInteractionActive => IsKeyboardFocusWithin;

    public new GridControl Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    /// <summary>Re-reads geometry and repaints.</summary>
    public void Refresh()
    {
        Engine.Invalidate();
        TextCache.Clear();
        UpdateScrollBars();
        PositionEditor();
        Viewport.InvalidateVisual();
    }

    /// <summary>The view range the cell covers: itself or its whole merge.</summary>
    public GridRange GetEffectiveRange(CellRef cell) => Model.GetEffectiveViewRange(cell.Row, cell.Column);

    /// <summary>True when a cell of the column can be edited once the grid is active.</summary>
    public bool IsColumnEditableWhenActive(int col)
    {
        var column = Model.GetColumn(col);
        if (Model.Config.IsReadOnly || column is null || column.IsReadOnly)
            return false;
        return column.EditableIndicator ?? Registry.CanEdit(column.ValueType, null, column.SourceList);
    }

    /// <summary>One step of Ctrl+wheel zoom (positive zooms in), shown briefly as a percentage overlay.</summary>
    public void StepZoom(int direction, bool showOverlay = true)
    {
        var next = Math.Clamp(Math.Round((Zoom + Math.Sign(direction) * 0.1) * 10) / 10, ZoomMin, ZoomMax);
        if (Math.Abs(next - Zoom) < 0.001)
            return;
        Model.Config.Zoom = next;
        if (showOverlay)
        {
            ZoomOverlayOpacity = 1;
            _zoomOverlayTimer.Stop();
            _zoomOverlayTimer.Start();
        }

        Refresh();
        UserLayoutChanged?.Invoke();
    }

    /// <summary>Scrolls so the view cell is inside the scrollable part of the viewport.</summary>
    public void EnsureVisible(CellRef cell) => EnsureVisible(cell.Row, cell.Column);

    /// <summary>Scrolls so the cell is inside the scrollable part of the viewport.</summary>
    public void EnsureVisible(int viewRow, int col)
    {
        if (viewRow < 0 || col < 0 || viewRow >= Model.RowCount || col >= Model.ColumnCount)
            return;
        var z = Zoom;
        var fixedW = Engine.GetColX(Model.EffectiveFixedColumns);
        var fixedH = Engine.GetRowY(Model.EffectiveFixedRows);
        var bodyW = Math.Max(0, Viewport.ActualWidth / z - Engine.RowHeaderTotalWidth - fixedW);
        var bodyH = Math.Max(0, Viewport.ActualHeight / z - Engine.HeaderHeight - fixedH);
        var rect = Engine.GetCellRect(viewRow, col);
        double x = _scrollX, y = _scrollY;
        if (col >= Model.EffectiveFixedColumns)
        {
            var left = rect.X - fixedW;
            if (left < x) x = left;
            else if (left + rect.Width > x + bodyW) x = left + rect.Width - bodyW;
        }

        if (viewRow >= Model.EffectiveFixedRows)
        {
            var top = rect.Y - fixedH;
            if (top < y) y = top;
            else if (top + rect.Height > y + bodyH) y = top + rect.Height - bodyH;
        }

        SetScroll(x, y);
    }

    /// <summary>Render settings for a body cell (from its look).</summary>
    public CellRenderContext CreateRenderContext(int modelRow, int col, GridModel.CellLook look, int viewRow) =>
        CreateRenderContext(modelRow, col, look.Style, look.Value, viewRow, look.ValueType, look.SourceList);

    /// <summary>Render settings for a body cell: font, colour, alignment and padding resolved from its style and the theme.</summary>
    public CellRenderContext CreateRenderContext(int modelRow, int col, CellStyle? style, object? value, int viewRow,
        Type? valueType, IReadOnlyList<object?>? sourceList)
    {
        valueType ??= Model.GetCellValueType(modelRow, col) ?? value?.GetType();
        sourceList ??= Model.GetCellSourceList(modelRow, col);
        var fill = IdentityColorPaint.FillColor(style, valueType, value);
        var foreground = style?.Foreground is { } fg ? Palette.BrushOf(fg)
            : fill is { } f ? Palette.BrushOf(f.ContrastForeground())
            : Palette.Brush(ThemeKeys.Foreground);
        return new CellRenderContext
        {
            Value = value,
            ValueType = valueType,
            Style = style,
            SourceList = sourceList?.Where(o => o is not null).Cast<object>().ToList(),
            Palette = Palette,
            TextCache = TextCache,
            Typeface = Palette.GetTypeface(style?.FontFamily, style?.Bold == true, style?.Italic == true),
            FontSize = style?.FontSize ?? Palette.FontSize,
            Foreground = foreground,
            HAlign = style?.HAlign ?? DefaultAlign(valueType),
            VAlign = style?.VAlign ?? VAlign.Center,
            Rotation = style?.Rotation ?? 0,
            Wrap = style?.WrapText ?? false,
            PaddingX = Palette.CellPaddingX,
            PaddingY = Palette.CellPaddingY,
            Zoom = Zoom,
            RasterScale = Zoom * TextCache.PixelsPerDip,
            ViewRow = viewRow
        };
    }

    /// <summary>Render settings for header text; <paramref name="editable"/> marks columns the user can edit.</summary>
    public CellRenderContext CreateHeaderRenderContext(CellStyle? style, bool editable) => new()
    {
        Style = style,
        Palette = Palette,
        TextCache = TextCache,
        Typeface = Palette.GetTypeface(style?.FontFamily, style?.Bold ?? editable, style?.Italic == true),
        FontSize = style?.FontSize ?? Palette.HeaderFontSize,
        Foreground = style?.Foreground is { } fg ? Palette.BrushOf(fg) : Palette.Brush(ThemeKeys.HeaderForeground),
        HAlign = style?.HAlign ?? HAlign.Center,
        VAlign = style?.VAlign ?? VAlign.Center,
        Rotation = style?.Rotation ?? 0,
        Wrap = style?.WrapText ?? true,
        PaddingX = Palette.CellPaddingX,
        PaddingY = Palette.CellPaddingY,
        Zoom = Zoom
    };

    /// <summary>Render settings for the row number in the row header of view row <paramref name="viewRow"/>.</summary>
    public CellRenderContext CreateRowHeaderNumberContext(int viewRow, CellStyle? style)
    {
        var header = CreateHeaderRenderContext(style, false);
        return new CellRenderContext
        {
            Value = new RowNumber(Model.Config.RowHeaderNumberStart),
            ValueType = typeof(RowNumber),
            Style = style,
            Palette = Palette,
            TextCache = TextCache,
            Typeface = header.Typeface,
            FontSize = header.FontSize,
            Foreground = header.Foreground,
            HAlign = style?.HAlign ?? HAlign.Right,
            VAlign = VAlign.Center,
            PaddingX = Palette.CellPaddingX,
            PaddingY = Palette.CellPaddingY,
            Zoom = Zoom,
            ViewRow = viewRow
        };
    }

    /// <summary>The device y of the row drop line while rows are dragged, or null.</summary>
    public double? GetRowDropLineDeviceY() => _rowDropLineY;

    /// <summary>The device x of the column drop line while columns are dragged, or null.</summary>
    public double? GetColDropLineDeviceX() => _colDropLineX;

    /// <summary>Called by the viewport when its size changed.</summary>
    internal void OnViewportSizeChanged()
    {
        UpdateScrollBars();
        PositionEditor();
        ViewportChanged?.Invoke();
    }

    protected override void OnApplyChrome()
    {
        Background = Palette.Brush(ThemeKeys.GridBackground);
        BorderBrush = Palette.Brush(ThemeKeys.BorderColor);
        BorderThickness = ShowOuterBorder == true ? new Thickness(1) : new Thickness(0);
        TextCache.Clear();
        Engine.Invalidate();
        UpdateScrollBars();
        Viewport.InvalidateVisual();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        TextCache.PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
    }

    private static HAlign DefaultAlign(Type? type)
    {
        var t = TypeUtil.Strip(type);
        if (t == typeof(bool)) return HAlign.Center;
        return t is not null && (t == typeof(int) || t == typeof(long) || t == typeof(double) || t == typeof(float)
                                 || t == typeof(decimal) || t == typeof(short))
            ? HAlign.Right
            : HAlign.Left;
    }

    private void OnModelChanged()
    {
        // Rows may have gone: the current cell is kept inside the grid.
        var current = Selection.Current;
        if (current.IsValid && (current.Row >= Model.RowCount || current.Column >= Model.ColumnCount))
        {
            if (Model.RowCount > 0 && Model.ColumnCount > 0)
                Selection.SetCurrent(new CellRef(Math.Min(current.Row, Model.RowCount - 1), Math.Min(current.Column, Model.ColumnCount - 1)));
        }

        Refresh();
    }

    private void OnSelectionChanged()
    {
        Viewport.InvalidateVisual();
    }

    private void SetScroll(double x, double y)
    {
        var z = Zoom;
        var maxX = Math.Max(0, Engine.TotalWidth - Engine.GetColX(Model.EffectiveFixedColumns)
                               - Math.Max(0, Viewport.ActualWidth / z - Engine.RowHeaderTotalWidth - Engine.GetColX(Model.EffectiveFixedColumns)));
        var maxY = Math.Max(0, Engine.TotalHeight - Engine.GetRowY(Model.EffectiveFixedRows)
                               - Math.Max(0, Viewport.ActualHeight / z - Engine.HeaderHeight - Engine.GetRowY(Model.EffectiveFixedRows)));
        x = Math.Clamp(x, 0, maxX);
        y = Math.Clamp(y, 0, maxY);
        if (Math.Abs(x - _scrollX) < 0.01 && Math.Abs(y - _scrollY) < 0.01)
            return;
        _scrollX = x;
        _scrollY = y;
        UpdateScrollBars();
        PositionEditor();
        Viewport.InvalidateVisual();
        ViewportChanged?.Invoke();
    }

    private void UpdateScrollBars()
    {
        var z = Zoom;
        var viewW = Math.Max(0, Viewport.ActualWidth / z - Engine.RowHeaderTotalWidth - Engine.GetColX(Model.EffectiveFixedColumns));
        var viewH = Math.Max(0, Viewport.ActualHeight / z - Engine.HeaderHeight - Engine.GetRowY(Model.EffectiveFixedRows));
        var extentW = Engine.TotalWidth - Engine.GetColX(Model.EffectiveFixedColumns);
        var extentH = Engine.TotalHeight - Engine.GetRowY(Model.EffectiveFixedRows);
        _syncingScrollBars = true;
        try
        {
            Configure(_hScroll, extentW, viewW, _scrollX);
            Configure(_vScroll, extentH, viewH, _scrollY);
        }
        finally
        {
            _syncingScrollBars = false;
        }

        // Content that shrank pulls the offsets back in range.
        if (_scrollX > _hScroll.Maximum || _scrollY > _vScroll.Maximum)
            SetScroll(Math.Min(_scrollX, _hScroll.Maximum), Math.Min(_scrollY, _vScroll.Maximum));
    }

    private static void Configure(ScrollBar bar, double extent, double viewport, double value)
    {
        var max = Math.Max(0, extent - viewport);
        bar.Visibility = max > 0.5 ? Visibility.Visible : Visibility.Collapsed;
        bar.Minimum = 0;
        bar.Maximum = max;
        bar.ViewportSize = Math.Max(1, viewport);
        bar.LargeChange = Math.Max(1, viewport * 0.9);
        bar.SmallChange = 24;
        bar.Value = Math.Clamp(value, 0, max);
    }
}
