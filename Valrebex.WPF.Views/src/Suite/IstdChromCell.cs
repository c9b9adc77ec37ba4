/*
 * Draws and edits the internal-standard chromatogram shown in a result grid cell. The viewer
 * builds a fresh chart for each render, sizes it to the cell and paints it as a bitmap into the
 * cell's client rect. The editor keeps one ChartControl whose chart is built in Begin and
 * reconfigured on resize, on Reload and after each committed integration edit. Both the viewer and
 * the editor go through CreateChart and then ConfigureCompact. The editor stores the cell, layout
 * size and padding, and later rebinds reuse them. Viewport zoom is remembered per compound under
 * the key "I".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Istd signal chart for the result grid.</summary>
internal static partial class IstdChromChartHost
{
	public static AnalyteChromatogramChart CreateChart()
	{
		FastAppServices.Initialize();

		AnalyteChromatogramChart chart = new();
		chart.ShowLegend = false;
		chart.ShowTitle = false;

		chart.AllowManualIntegration = true;
		chart.ShowPeakFills = true;
		chart.ShowIntegration = true;
		chart.ShowPeakLabels = false;
		chart.DrawChartBackground = true;
		// The callback turns axes and axis titles on as part of the compact-cell setup.
		chart.AsCompactCell(c =>
		{
			c.ShowAxes = true;
			c.ShowAxisTitles = true;
		});

		// Callers use the chart returned by WireChart, not the local instance.
		return FastAppServices.WireChart(chart);
	}

	public static void ConfigureCompact(
		AnalyteChromatogramChart chart,
		IstdChromCell cell,
		double cellLogicalHeight,
		double padX,
		double padY,
		FastFieldChartOptions? options = null,
		double cellLogicalWidth = 0)
	{
		// An explicitly configured font size wins; otherwise the size is derived from the cell
		// height. The layout call still receives the raw optional value, while option sizing and
		// the tiny-cell test use the resolved one.
		float? fontSize = FastChartFont.ResolveOptional();
		float resolved = fontSize ?? SampleTicChartHost.ResolveFontSize(cellLogicalHeight);
		// Options passed in by the caller take priority over the ones looked up from the cell's
		// view.
		FastFieldChartOptions resolvedOptions = FastCompactChartSupport.ResolveOptionsForSize(
			options ?? ResolveOptions(cell),
			cellLogicalWidth,
			cellLogicalHeight,
			resolved);
		FastCompactChartSupport.ApplyCompactLayout(
			chart, cellLogicalHeight, padX, padY, fontSize, cellLogicalWidth);

		// In a tiny cell, integration endpoint markers are hidden.
		bool forwardProps = FastCompactChartSupport.IsTinyCell(
				cellLogicalWidth, cellLogicalHeight, resolved);
		// This is set again after the compact layout is applied, so manual integration stays
		// enabled whatever that layout call does.
		chart.AllowManualIntegration = true;
		chart.ShowIntegrationEndpointMarkers = !forwardProps;

		BindResult(chart, cell, resolvedOptions);
	}

	private static FastFieldChartOptions ResolveOptions(IstdChromCell? cell)
	{
		// Values on the cell take priority over the surface-wide selection. A null cell uses only
		// the selection.
		string? viewClassName = cell?.ViewClassName ?? FastSurfaceSelection.ViewClassName;
		string? viewUserName = cell?.ViewUserName ?? FastSurfaceSelection.ViewUserName;
		// Without a view class there is nothing to look up, so the type defaults for IstdChromCell
		// are used.
		if (string.IsNullOrWhiteSpace(viewClassName))
			return FastFieldChartOptions.DefaultsFor(typeof(IstdChromCell));

		return FastLayoutLive.ResolveChartOptions(
			viewUserName,
			viewClassName,
			"Result",
			"IstdSignal",
			typeof(IstdChromCell));
	}
}

/// <summary>Result grid cell — istd chromatogram with effective integration.</summary>
public sealed class IstdChromCellViewer : ICellViewer
{
	/// <summary>
	/// Matching on the declared type alone means a null value in an IstdChromCell column is
	/// accepted; Render then returns without drawing.
	/// </summary>
	public bool CanRender(Type valueType, object? value) =>
		value is IstdChromCell || valueType == typeof(IstdChromCell);

	public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
	{
		if (ctx.Value is not IstdChromCell cell)
			return;

		// If no drawable client rect can be computed, the cell is left blank.
		if (!FastCompactChartSupport.TryGetEditorClientRect(
				bounds, ctx, out Rect inner,
				out double cellWLog, out double cellHLog,
				out double padX, out double padY,
				out double dpi, out double zoom))
		{
			return;
		}

		AnalyteChromatogramChart chart = IstdChromChartHost.CreateChart();
		// Sizes are divided by zoom to get logical units; for example, a height of 240 at zoom 2
		// configures the chart for 120. RenderBitmap receives the undivided sizes together with
		// the zoom.
		IstdChromChartHost.ConfigureCompact(
			chart, cell, cellHLog / zoom, padX, padY, cellLogicalWidth: cellWLog / zoom);
		var bitmap = FastCompactChartSupport.RenderBitmap(
			chart, cellWLog, cellHLog, dpi, zoom);
		// A null bitmap leaves the cell blank.
		if (bitmap is not null)
			dc.DrawImage(bitmap, inner);
	}

	/// <summary>
	/// The preferred size is fixed and does not depend on the cell's data.
	/// </summary>
	public Size MeasureContent(CellRenderContext ctx) => new(200, 120);
}

/// <summary>Result grid cell editor — ChartControl → AnalyteChromatogramChart.</summary>
public sealed class IstdChromCellEditor : ICellEditor, IFastChartCellEditor
{
	/// <summary>
	/// One host control is reused across edits and is what Element exposes; only its Chart is
	/// replaced.
	/// </summary>
	private readonly ChartControl _host = new();
	private AnalyteChromatogramChart? _chart;
	private IstdChromCell? _cell;

	/// <summary>
	/// Set in Begin and updated by ApplyFinalClientSize; RebindEditorChart reuses these values.
	/// </summary>
	private double _layoutHeight;
	private double _layoutWidth;
	private double _padX;
	private double _padY;

	public FrameworkElement Element => _host;

	public void Begin(CellEditContext ctx)
	{
		// The previous chart is unsubscribed before it is replaced, so its events no longer reach
		// this editor.
		DetachChartEvents();
		_cell = ctx.Value as IstdChromCell;

		AnalyteChromatogramChart chart = IstdChromChartHost.CreateChart();
		// A zoom of zero or less is treated as 1.
		double zoom = ctx.Zoom > 0 ? ctx.Zoom : 1.0;
		// The inset is converted to logical units. For example, an inset of 4 at zoom 2 removes 2
		// from each side, so a height of 100 becomes 96.
		double inset = FastCompactChartSupport.EditorCellInset / zoom;
		double logicalH = ctx.CellLogicalHeight - 2 * inset;
		// If the inset would leave less than 10, the full cell height is used instead; width
		// follows the same rule.
		if (logicalH < 10)
			logicalH = ctx.CellLogicalHeight;
		double logicalW = ctx.CellLogicalWidth - 2 * inset;
		if (logicalW < 10)
			logicalW = ctx.CellLogicalWidth;
		_layoutHeight = FastCompactChartSupport.LayoutHeight(logicalH);
		_layoutWidth = FastCompactChartSupport.LayoutHeight(logicalW);
		// Padding is reduced by the inset and clamped at 0.
		_padX = Math.Max(0, ctx.PaddingX - inset);
		_padY = Math.Max(0, ctx.PaddingY - inset);

		// The chart is configured before it is stored and before events are attached.
		IstdChromChartHost.ConfigureCompact(chart, _cell!, _layoutHeight, _padX, _padY, cellLogicalWidth: _layoutWidth);
		_chart = chart;
		AttachChartEvents(chart);

		_host.Chart = chart;
		FastCompactChartSupport.WireEditorHost(_host, zoom);
	}

	/// <summary>
	/// The new size is always stored. While a pointer drag is in progress the chart is only
	/// repainted, not reconfigured, so its layout does not change mid-gesture; the stored values
	/// take effect on the next rebind.
	/// </summary>
	public void ApplyFinalClientSize(
		double zoom,
		double logicalWidth,
		double logicalHeight,
		double padX,
		double padY)
	{
		_host.RenderScale = zoom > 0 ? zoom : 1.0;
		_layoutHeight = FastCompactChartSupport.LayoutHeight(logicalHeight);
		_layoutWidth = FastCompactChartSupport.LayoutHeight(logicalWidth);
		_padX = padX;
		_padY = padY;

		if (_chart is AnalyteChromatogramChart chart)
		{
			if (chart.IsPointerDragging)
			{
				_host.InvalidateVisual();
				return;
			}

			IstdChromChartHost.ConfigureCompact(
				chart,
				_cell!,
				_layoutHeight,
				_padX,
				_padY,
				cellLogicalWidth: _layoutWidth);
			_host.InvalidateVisual();
		}
	}

	/// <summary>
	/// Returns the same cell instance given to Begin or Reload; integration edits are written
	/// through the commit calls rather than by replacing the value.
	/// </summary>
	public bool TryGetValue(out object? value)
	{
		value = _cell;
		return _cell is not null;
	}

	public bool HandlesKey(Key key) => false;

	public void FocusEditor() => _host.Focus();

	/// <summary>
	/// Any button other than right, including middle, is treated as left.
	/// </summary>
	public void ForwardMouseDown(MouseButtonEventArgs e)
	{
		ChartPointerButton btn = e.ChangedButton == MouseButton.Right
			? ChartPointerButton.Right
			: ChartPointerButton.Left;
		if (e.ClickCount >= 2)
		{
			// A right double-click first drops the remembered zoom for this compound, then
			// forwards the double-click to the chart.
			if (btn == ChartPointerButton.Right)
			{
				FastChartViewportMemory.ForgetChartZoom(
					FastChartViewportMemory.CompoundKey(_cell?.Result), "I");
			}

			_host.InjectPointerDoubleClick(e.GetPosition(_host), btn);
			return;
		}

		// The Ctrl state is read from the keyboard at the moment of the press.
		_host.InjectPointerDown(
			e.GetPosition(_host),
			btn,
			(Keyboard.Modifiers & ModifierKeys.Control) != 0);
	}

	public void ForwardMouseMove(Point posOnHost, bool ctrl) =>
		_host.InjectPointerMove(posOnHost, ctrl);

	public void ForwardMouseButtonUp(MouseButtonEventArgs e)
	{
		ChartPointerButton btn = e.ChangedButton == MouseButton.Right
			? ChartPointerButton.Right
			: ChartPointerButton.Left;
		_host.InjectPointerUp(e.GetPosition(_host), btn);
	}

	/// <summary>
	/// A value of another type keeps the current cell but still triggers a rebind.
	/// </summary>
	public void Reload(object? value)
	{
		if (value is IstdChromCell cell)
			_cell = cell;
		RebindEditorChart();
	}

	/// <summary>
	/// Must subscribe exactly the same five handlers that DetachChartEvents removes.
	/// </summary>
	private void AttachChartEvents(AnalyteChromatogramChart chart)
	{
		chart.ManualIntegrationCommitted += OnManualCommitted;
		chart.PeakSplitCommitted += OnSplitCommitted;
		chart.IntegrationResetCommitted += OnResetCommitted;
		chart.PeakSelectCommitted += OnPeakSelectCommitted;
		chart.Viewport.Changed += OnViewportChanged;
	}

	private void DetachChartEvents()
	{
		if (_chart is null)
			return;

		_chart.ManualIntegrationCommitted -= OnManualCommitted;
		_chart.PeakSplitCommitted -= OnSplitCommitted;
		_chart.IntegrationResetCommitted -= OnResetCommitted;
		_chart.PeakSelectCommitted -= OnPeakSelectCommitted;
		_chart.Viewport.Changed -= OnViewportChanged;
	}

	/// <summary>
	/// Stores the chart's zoom under the same compound key and "I" that a right double-click
	/// forgets.
	/// </summary>
	private void OnViewportChanged()
	{
		if (_chart is null)
			return;

		FastChartViewportMemory.RememberChart(
			_chart,
			FastChartViewportMemory.CompoundKey(_cell?.Result),
			"I");
	}

	/// <summary>
	/// Each commit handler follows the same pattern. It ignores the edit when there is no cell, and
	/// it prefers the separate istd result but falls back to the cell's own result. It rebinds only
	/// when the commit reports true.
	/// </summary>
	private void OnManualCommitted(PeakIntegration region)
	{
		IstdChromCell? istd = _cell;
		if (istd is null)
			return;

		Result? result = ResultGridRecordCompounds.TryGetIstdResult(istd.Result) ?? istd.Result;
		Signal? signal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istd.Result);
		if (FastChromIntegrationCommit.CommitManual(result, signal, region))
			RebindEditorChart();
	}

	/// <summary>
	/// The split position is passed to CommitSplit together with the resolved result and signal.
	/// </summary>
	private void OnSplitCommitted(double splitX)
	{
		IstdChromCell? istd = _cell;
		if (istd is null)
			return;

		Result? result = ResultGridRecordCompounds.TryGetIstdResult(istd.Result) ?? istd.Result;
		Signal? signal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istd.Result);
		if (FastChromIntegrationCommit.CommitSplit(result, signal, splitX))
			RebindEditorChart();
	}

	private void OnResetCommitted()
	{
		IstdChromCell? istd = _cell;
		if (istd is null)
			return;

		Result? result = ResultGridRecordCompounds.TryGetIstdResult(istd.Result) ?? istd.Result;
		Signal? signal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istd.Result);
		if (FastChromIntegrationCommit.CommitReset(result, signal))
			RebindEditorChart();
	}

	/// <summary>
	/// The x position is passed to CommitSelectPeak together with the resolved result and signal.
	/// </summary>
	private void OnPeakSelectCommitted(double x)
	{
		IstdChromCell? istd = _cell;
		if (istd is null)
			return;

		Result? result = ResultGridRecordCompounds.TryGetIstdResult(istd.Result) ?? istd.Result;
		Signal? signal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istd.Result);
		if (FastChromIntegrationCommit.CommitSelectPeak(result, signal, x))
			RebindEditorChart();
	}

	private void RebindEditorChart()
	{
		// This rebind passes the stored _layoutWidth along with the stored height.
		using var log = Logging.Performance("Rebind chart editor");
		// Before Begin, there is no chart to rebind.
		if (_chart is null)
			return;
		IstdChromChartHost.ConfigureCompact(
			_chart,
			_cell!,
			_layoutHeight,
			_padX,
			_padY,
			cellLogicalWidth: _layoutWidth);
		_host.InvalidateVisual();
	}
}

/// <summary>Editor factory.</summary>
public sealed class IstdChromCellEditorFactory : ICellEditorFactory
{
	/// <summary>
	/// Overwritten on every Create, so it refers only to the most recent editor.
	/// </summary>
	public IstdChromCellEditor? LastCreated { get; private set; }

	public bool CanEdit(Type valueType, object? value, IReadOnlyList<object>? sourceList) =>
		value is IstdChromCell || valueType == typeof(IstdChromCell);

	public ICellEditor Create() => LastCreated = new IstdChromCellEditor();
}
