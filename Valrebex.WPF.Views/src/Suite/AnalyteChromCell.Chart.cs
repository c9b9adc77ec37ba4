/*
 * Draws and edits an analyte chromatogram inside a grid cell. AnalyteChromChartHost builds a chart
 * and then sizes and binds it for one cell. The viewer uses the host to paint a fresh chart to a
 * bitmap on every render. The editor instead keeps one live chart in a ChartControl, forwards grid
 * mouse input to it, and rebinds it after each committed integration edit. Begin must run before
 * the other editor calls do work, since handlers and rebinds return early while no chart or cell
 * is held.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite;

internal static partial class AnalyteChromChartHost
{
    /// <summary>
    /// Initializes the shared services first, then builds a chart with legend, title and peak
    /// labels hidden and manual integration on, set up as a compact cell with axes and axis titles;
    /// callers get back what WireChart returns.
    /// </summary>
    public static AnalyteChromatogramChart CreateChart()
    {
        FastAppServices.Initialize();
        var chart = new AnalyteChromatogramChart();
        chart.ShowLegend        = false;
        chart.ShowTitle         = false;
        chart.AllowManualIntegration = true;
        // Filled peaks + integration markers keep the grid cell legible as a
        // peak-shape preview rather than a bare line trace.
        chart.ShowPeakFills     = true;
        chart.ShowIntegration   = true;
        chart.ShowPeakLabels    = false;
        chart.DrawChartBackground = true;
        chart.AsCompactCell(c => { c.ShowAxes = true; c.ShowAxisTitles = true; });
        return FastAppServices.WireChart(chart);
    }

    /// <summary>
    /// Lays out and binds a chart for one cell size. The font size is the user's font when set,
    /// otherwise derived from the cell height; with stripTinyChrome the options are reduced for the
    /// given size, otherwise used as resolved. Passing options skips the lookup by the cell's view
    /// names.
    /// </summary>
    public static void ConfigureCompact(
        AnalyteChromatogramChart chart,
        AnalyteChromCell         cell,
        double                   cellLogicalHeight,
        double                   padX,
        double                   padY,
        FastFieldChartOptions?   options         = null,
        double                   cellLogicalWidth = 0,
        bool                     stripTinyChrome = true)
    {
        var fontSize = FastChartFont.ResolveOptional() ?? SampleTicChartHost.ResolveFontSize(cellLogicalHeight);

        var opts      = options ?? ResolveOptions(cell);
        var appearance = stripTinyChrome
            ? FastCompactChartSupport.ResolveOptionsForSize(opts, cellLogicalWidth, cellLogicalHeight, fontSize)
            : opts;
        // Layout receives only the optional user font, so when none is set it gets null rather
        // than the height-derived fallback used above.
        FastCompactChartSupport.ApplyCompactLayout(chart, cellLogicalHeight, padX, padY, fontSize: FastChartFont.ResolveOptional(), cellLogicalWidth: cellLogicalWidth);

        // A cell counts as tiny by width, height and the resolved font size; tiny cells lose the
        // integration endpoint markers even when chrome is not stripped.
        var tinyCell = FastCompactChartSupport.IsTinyCell(cellLogicalWidth, cellLogicalHeight, fontSize);
        chart.AllowManualIntegration     = true;
        chart.ShowIntegrationEndpointMarkers = !tinyCell;
        BindResult(chart, cell, appearance);
        // The title is skipped only when the cell is tiny and stripping is on; a null cell passes
        // a null title.
        if (!tinyCell || !stripTinyChrome)
        {
            FastCompactChartSupport.ApplyShowcaseTitle(chart, cell?.ShowcaseTitle);
        }
    }

    /// <summary>
    /// The cell's own view names take precedence over the current surface selection; a blank class
    /// name means the type's defaults are used, otherwise the live layout options for that user,
    /// class and the Result/ResultSignal field are looked up.
    /// </summary>
    private static FastFieldChartOptions ResolveOptions(AnalyteChromCell cell)
    {
        var className = cell?.ViewClassName ?? FastSurfaceSelection.ViewClassName;
        var userName  = cell?.ViewUserName  ?? FastSurfaceSelection.ViewUserName;
        if (string.IsNullOrWhiteSpace(className))
        {
            return FastFieldChartOptions.DefaultsFor(typeof(AnalyteChromCell));
        }
        return FastLayoutLive.ResolveChartOptions(userName, className, "Result", "ResultSignal", typeof(AnalyteChromCell));
    }
}

/// <summary>Passive read-only renderer.</summary>
public sealed class AnalyteChromCellViewer : ICellViewer
{
    /// <summary>
    /// Accepts an actual AnalyteChromCell value or a column declared with that type, so a null
    /// value in such a column still reaches Render, which then draws nothing.
    /// </summary>
    public bool CanRender(Type valueType, object? value)
        => value is AnalyteChromCell || valueType == typeof(AnalyteChromCell);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (ctx.Value is not AnalyteChromCell cell) return;

        // When no client rectangle can be resolved for these bounds, the cell is left blank.
        if (!FastCompactChartSupport.TryGetEditorClientRect(
                bounds, ctx,
                out var drawRect,
                out var width,
                out var height,
                out var padX,
                out var padY,
                out var zoom,
                out var scale))
        {
            return;
        }

        // A new chart is built for each render; logical sizes are the pixel sizes divided by
        // scale, e.g. a 300 by 150 pixel area at scale 1.5 is laid out as 200 by 100.
        var chart = AnalyteChromChartHost.CreateChart();
        AnalyteChromChartHost.ConfigureCompact(chart, cell, height / scale, padX, padY, cellLogicalWidth: width / scale);

        // A null bitmap means nothing is drawn for this pass.
        var bmp = FastCompactChartSupport.RenderBitmap(chart, width, height, zoom, scale);
        if (bmp != null)
            dc.DrawImage(bmp, drawRect);
    }

    /// <summary>
    /// Preferred content size is fixed at 200 by 120 whatever the value.
    /// </summary>
    public Size MeasureContent(CellRenderContext ctx) => new(200, 120);
}

/// <summary>
/// Hosts one live chart for the cell being edited; grid mouse events are injected into the
/// ChartControl, and edits made on the chart are committed against the cell's Result and followed
/// by a rebind.
/// </summary>
public sealed class AnalyteChromCellEditor : ICellEditor, IFastChartCellEditor
{
    private readonly ChartControl            _host        = new();
    private          AnalyteChromatogramChart? _chart;
    private          AnalyteChromCell?         _cell;
    /// <summary>
    /// Layout height, width and padding from the last Begin or ApplyFinalClientSize; every rebind
    /// reuses them so it matches the current layout.
    /// </summary>
    private          double                    _layoutHeight;
    private          double                    _layoutWidth;
    private          double                    _padX;
    private          double                    _padY;

    public FrameworkElement Element => _host;

    public void Begin(CellEditContext ctx)
    {
        // Handlers come off the previous chart before _chart is replaced; otherwise the old chart
        // could keep calling into this editor.
        DetachChartEvents();

        // A value that is not an AnalyteChromCell leaves _cell null; the chart is still built and
        // bound, and TryGetValue then reports no value.
        _cell = ctx.Value as AnalyteChromCell;
        var chart = AnalyteChromChartHost.CreateChart();

        // A zero or negative zoom is treated as 1 so the inset division stays finite.
        var zoom          = ctx.Zoom > 0 ? ctx.Zoom : 1.0;
        // The editor inset is divided by zoom to get logical units, so at zoom 2 the border on
        // each side is half the inset.
        var borderLogical = FastCompactChartSupport.EditorCellInset / zoom;
        var paddedHeight  = ctx.CellLogicalHeight - (2 * borderLogical);
        // If removing the border leaves under 10 units, the full size is used, e.g. a 12-high cell
        // with a 2-unit border would drop to 8 and instead stays 12.
        if (paddedHeight < 10) paddedHeight = ctx.CellLogicalHeight;
        var paddedWidth   = ctx.CellLogicalWidth - (2 * borderLogical);
        if (paddedWidth < 10) paddedWidth = ctx.CellLogicalWidth;

        _layoutHeight = FastCompactChartSupport.LayoutHeight(paddedHeight);
        _layoutWidth  = FastCompactChartSupport.LayoutHeight(paddedWidth);
        // Padding shrinks by the border and is clamped at zero.
        _padX         = Math.Max(0, ctx.PaddingX - borderLogical);
        _padY         = Math.Max(0, ctx.PaddingY - borderLogical);

        AnalyteChromChartHost.ConfigureCompact(chart, _cell, _layoutHeight, _padX, _padY, cellLogicalWidth: _layoutWidth);

        _chart = chart;
        AttachChartEvents(chart);

        // The chart reaches the host only after it is configured and its events attached, then the
        // host is wired for the current zoom.
        _host.Chart = chart;
        FastCompactChartSupport.WireEditorHost(_host, zoom);
    }

    /// <summary>
    /// Sizes are stored before the drag check, so they are kept even mid-drag and the next rebind
    /// uses them.
    /// </summary>
    public void ApplyFinalClientSize(double zoom, double logicalWidth, double logicalHeight, double padX, double padY)
    {
        _host.RenderScale = zoom > 0 ? zoom : 1.0;
        _layoutHeight = FastCompactChartSupport.LayoutHeight(logicalHeight);
        _layoutWidth  = FastCompactChartSupport.LayoutHeight(logicalWidth);
        _padX = padX;
        _padY = padY;
        if (_chart is { } chart)
        {
            // While dragging the baseline, the grid's final-size reflow must
            // not re-bind and stomp the live edit.
            if (chart.IsPointerDragging)
            {
                _host.InvalidateVisual();
                return;
            }
            AnalyteChromChartHost.ConfigureCompact(chart, _cell, _layoutHeight, _padX, _padY, cellLogicalWidth: _layoutWidth);
            _host.InvalidateVisual();
        }
    }

    /// <summary>
    /// False when neither Begin nor a later Reload supplied an AnalyteChromCell.
    /// </summary>
    public bool TryGetValue(out object? value)
    {
        value = _cell;
        return _cell != null;
    }

    /// <summary>
    /// No key is claimed, leaving all keyboard handling to the grid.
    /// </summary>
    public bool HandlesKey(Key key) => false;
    public void FocusEditor() => _host.Focus();

    public void ForwardMouseDown(MouseButtonEventArgs e)
    {
        // Right button is mapped to the chart's Right button; left and any other button map to
        // Left.
        var button = e.ChangedButton == MouseButton.Right
            ? ChartPointerButton.Right
            : ChartPointerButton.Left;

        // A right double-click also clears the zoom remembered under this compound's key and the
        // "T" slot, the same key OnViewportChanged saves under, before the double-click reaches
        // the chart.
        if (e.ClickCount >= 2)
        {
            if (button == ChartPointerButton.Right)
            {
                FastChartViewportMemory.ForgetChartZoom(FastChartViewportMemory.CompoundKey(_cell?.Result), "T");
            }
            _host.InjectPointerDoubleClick(e.GetPosition(_host), button);
            return;
        }

        // Ctrl is read from the live keyboard state here, whereas moves take it from the caller.
        _host.InjectPointerDown(
            e.GetPosition(_host),
            button,
            (Keyboard.Modifiers & ModifierKeys.Control) != 0);
    }

    public void ForwardMouseMove(Point posOnHost, bool ctrl) => _host.InjectPointerMove(posOnHost, ctrl);

    public void ForwardMouseButtonUp(MouseButtonEventArgs e)
    {
        var button = e.ChangedButton == MouseButton.Right
            ? ChartPointerButton.Right
            : ChartPointerButton.Left;
        _host.InjectPointerUp(e.GetPosition(_host), button);
    }

    /// <summary>
    /// A value that is not an AnalyteChromCell keeps the current cell, but the chart is rebound
    /// either way.
    /// </summary>
    public void Reload(object? value)
    {
        if (value is AnalyteChromCell cell) _cell = cell;
        RebindEditorChart();
    }

    /// <summary>
    /// Attach and detach must list the same five handlers, since DetachChartEvents is what cuts an
    /// old chart off from this editor.
    /// </summary>
    private void AttachChartEvents(AnalyteChromatogramChart chart)
    {
        chart.ManualIntegrationCommitted += OnManualCommitted;
        chart.PeakSplitCommitted         += OnSplitCommitted;
        chart.IntegrationResetCommitted  += OnResetCommitted;
        chart.PeakSelectCommitted        += OnPeakSelectCommitted;
        chart.Viewport.Changed           += OnViewportChanged;
    }

    private void DetachChartEvents()
    {
        if (_chart == null) return;
        _chart.ManualIntegrationCommitted -= OnManualCommitted;
        _chart.PeakSplitCommitted         -= OnSplitCommitted;
        _chart.IntegrationResetCommitted  -= OnResetCommitted;
        _chart.PeakSelectCommitted        -= OnPeakSelectCommitted;
        _chart.Viewport.Changed           -= OnViewportChanged;
    }

    /// <summary>
    /// Each viewport change is saved under the compound key and the "T" slot; a null cell gives the
    /// key a null Result.
    /// </summary>
    private void OnViewportChanged()
    {
        if (_chart == null) return;
        FastChartViewportMemory.RememberChart(
            _chart,
            FastChartViewportMemory.CompoundKey(_cell?.Result),
            "T");
    }

    /// <summary>
    /// Each commit handler looks up the quant chromatogram signal for the cell's Result, passes the
    /// edit to the commit helper, and rebinds only when it reports success, so a rejected edit
    /// leaves the chart as drawn.
    /// </summary>
    private void OnManualCommitted(PeakIntegration region)
    {
        if (_cell is not { } cell) return;
        var signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(cell.Result);
        if (FastChromIntegrationCommit.CommitManual(cell.Result, signal, region)) RebindEditorChart();
    }

    /// <summary>
    /// The split arrives as an x position on the chart.
    /// </summary>
    private void OnSplitCommitted(double splitX)
    {
        if (_cell is not { } cell) return;
        var signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(cell.Result);
        if (FastChromIntegrationCommit.CommitSplit(cell.Result, signal, splitX)) RebindEditorChart();
    }

    /// <summary>
    /// A reset carries no position; only the Result and signal are passed.
    /// </summary>
    private void OnResetCommitted()
    {
        if (_cell is not { } cell) return;
        var signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(cell.Result);
        if (FastChromIntegrationCommit.CommitReset(cell.Result, signal)) RebindEditorChart();
    }

    /// <summary>
    /// The selected peak is identified by its x position.
    /// </summary>
    private void OnPeakSelectCommitted(double x)
    {
        if (_cell is not { } cell) return;
        var signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(cell.Result);
        if (FastChromIntegrationCommit.CommitSelectPeak(cell.Result, signal, x)) RebindEditorChart();
    }

    /// <summary>
    /// Rebinding is timed in a performance log scope; before Begin there is no chart and nothing
    /// happens.
    /// </summary>
    private void RebindEditorChart()
    {
        using (Core.Infrastructure.Logging.Performance("Rebind chart editor"))
        {
            if (_chart is null)
            {
                return;
            }
            // The stored width is passed so the rebind matches the current layout.
            AnalyteChromChartHost.ConfigureCompact(_chart, _cell, _layoutHeight, _padX, _padY, cellLogicalWidth: _layoutWidth);
            _host.InvalidateVisual();
        }
    }
}

/// <summary>
/// Each Create call makes a new editor, and LastCreated keeps a reference to the most recent one.
/// </summary>
public sealed class AnalyteChromCellEditorFactory : ICellEditorFactory
{
    /// <summary>Last editor created.</summary>
    public AnalyteChromCellEditor? LastCreated { get; private set; }

    /// <summary>
    /// Editing is offered on the same terms as rendering, an AnalyteChromCell value or a column of
    /// that type; the source list is not consulted.
    /// </summary>
    public bool CanEdit(Type valueType, object? value, System.Collections.Generic.IReadOnlyList<object?>? sourceList)
        => value is AnalyteChromCell || valueType == typeof(AnalyteChromCell);

    public ICellEditor Create() => LastCreated = new AnalyteChromCellEditor();
}
