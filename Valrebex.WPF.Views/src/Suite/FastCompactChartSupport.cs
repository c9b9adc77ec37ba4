using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast;
using Fast.Chart;
using Fast.Chart.Core;
using Fast.Grid;
using Valrebex.Shared.Core.Types;
using SkiaSharp;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Raster rules for fast-grid embedded charts.
/// </summary>
internal static class FastCompactChartSupport
{
	private static readonly DependencyProperty ContextMenuWiredProperty =
		DependencyProperty.RegisterAttached(
			"ContextMenuWired",
			typeof(bool),
			typeof(FastCompactChartSupport),
			new PropertyMetadata(false));

	/// <summary>Inset from physical cell bounds for layered scroll rendering.</summary>
	public const double EditorCellInset = 2.0;

	/// <summary>Top inset of the compact plot area.</summary>
	public const double PlotTopInset = 0;

	/// <summary>Right inset of the compact plot area.</summary>
	public const double PlotRightInset = 0;

	/// <summary>Skip axes/title/legend below this cell geometry (~10pt banding threshold).</summary>
	public static bool IsTinyCell(double logicalWidth, double logicalHeight, float fontSize)
	{
		// A non-positive font size is treated as 10.
		float fs = fontSize > 0 ? fontSize : 10f;
		// A height under ten lines of text counts as tiny. At 10pt, anything under 100 logical
		// units of height is tiny.
		if (logicalHeight > 0 && logicalHeight < 10f * fs)
			return true;
		// Only skip axes when the column is genuinely tiny (<~24 chars).
		if (logicalWidth > 0 && logicalWidth < 24f * fs * CharWidthFactor)
			return true;
		return false;
	}

	/// <summary>Approximate average character width as a fraction of font size.</summary>
	public const double CharWidthFactor = 0.55;

	/// <summary>Strip chrome on tiny cells while keeping row tint and minimal peak chrom.</summary>
	public static FastFieldChartOptions ResolveOptionsForSize(
		FastFieldChartOptions? opts,
		double logicalWidth,
		double logicalHeight,
		float fontSize)
	{
		// A size that is not tiny returns the caller's options unchanged, including null. A null
		// opts on a tiny cell goes on to StripForTinyCell.
		if (!IsTinyCell(logicalWidth, logicalHeight, fontSize))
			return opts;

		return StripForTinyCell(opts);
	}

	public static FastFieldChartOptions StripForTinyCell(FastFieldChartOptions source)
	{
		// The strip works on a clone, so the shared options object for the column is not altered.
		FastFieldChartOptions o = source.Clone();
		o.ShowAxes = false;
		o.ShowAxisTitles = false;
		// Integration stays on so the peak area is still visible when everything else has been
		// stripped.
		o.ShowIntegration = true;
		o.ShowAlternatePeakFills = false;
		o.ShowIndicatorDeltaRt = false;
		o.ShowIndicatorConcentration = false;
		o.ShowIndicatorIstdResponse = false;
		o.ShowIndicatorRelativeDeviation = false;
		o.ShowIndicatorAccuracy = false;
		o.ShowIndicatorManualIntegration = false;
		o.ShowIndicatorQualifierStatus = false;
		o.ShowIndicatorR2 = false;
		o.ShowIndicatorMaxResidual = false;
		o.ShowIndicatorCarryOver = false;
		o.ShowIndicatorUnexpectedQuantY = false;
		o.ShowQualifierFailedPercent = false;
		o.ShowCoelutionFailedPercent = false;

		foreach (FastIndicatorSegment seg in o.IndicatorSegments)
			seg.Enabled = false;

		o.ShowSelectedAnalyteArrow = false;
		o.ShowSelectedAnalyteRtLine = false;
		o.LabelSelectedPeakOnly = true;
		o.TitleSegments = [];
		// The single marker segment is disabled, so marker labels are off while the segment list
		// is kept non-empty.
		o.MarkerLabelSegments =
		[
			new FastPlotSegment
			{
				SourceObjectName = "Response",
				PropertyName = "DoseName",
				Header = "",
				Enabled = false,
			},
		];
		return o;
	}

	/// <summary>
	/// Applies the compact fast-grid cell layout to the chart.
	/// </summary>
	public static void ApplyCompactLayout(ChartBase chart, double cellLogicalHeight, double padX, double padY, float? fontSize = null, double cellLogicalWidth = 0)
	{
		chart.Surface = ChartSurfaceMode.CompactCell;
		chart.Compact.ContentPadX = 0f;
		chart.Compact.ContentPadY = 0f;
		chart.Compact.PlotTopInset = 0f;
		chart.Compact.PlotRightInset = 0f;
		// An explicit font size is also applied to the main chart. Otherwise the size is derived
		// from cell height and used only for the compact layout.
		float fs = fontSize ?? SampleTicChartHost.ResolveFontSize(cellLogicalHeight);
		chart.Compact.FontSize = fs;
		if (fontSize is { } chartFromCell)
			chart.FontSize = chartFromCell;
		bool tiny = IsTinyCell(cellLogicalWidth, cellLogicalHeight, fs);
		chart.Compact.ShowAxes = !tiny;
		chart.Compact.ShowAxisTitles = !tiny;

		if (tiny)
		{
			chart.Compact.XAxisHeight = 0f;
			chart.Compact.YAxisWidth = 0f;
			chart.ShowTitle = false;
			chart.Title = "";
			chart.ShowLegend = false;
			chart.ShowIndicators = false;
		}
		else
		{
			// Axis bands are sized from the real label font. The Y axis is measured for a 0–100
			// range.
			using var labelFont = new SKFont(SKTypeface.Default, fs);
			chart.Compact.XAxisHeight = chart.Compact.MeasureXAxisHeight(labelFont, chart.XAxis);
			chart.Compact.YAxisWidth = chart.Compact.MeasureYAxisWidth(labelFont, chart.YAxis, 0, 100, chart.Localization);
		}

		// The legend is always hidden, for both tiny and normal cells.
		chart.ShowLegend = false;
		chart.DrawChartBackground = true;
	}

	public static void ApplyShowcaseTitle(ChartBase chart, string? title, bool oneLine = false)
	{
		if (string.IsNullOrWhiteSpace(title))
			return;
		if (oneLine)
			title = string.Join(" · ", title.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
		chart.ShowTitle = true;
		chart.Title = title;
	}

	/// <summary>Client rect and raster metrics for an editor cell layer.</summary>
	public static bool TryGetEditorClientRect(Rect bounds, CellRenderContext ctx,
		out Rect clientBounds, out double width, out double height,
		out double padX, out double padY, out double rasterScale, out double uiZoom)
	{
		clientBounds = default;
		width = height = padX = padY = rasterScale = uiZoom = 0;
		if (bounds.Width < 1 || bounds.Height < 1)
			return false;

		// The missing text cache or zero raster scale falls back to 1. devicePerDip converts DIPs
		// to device pixels so the inset is a whole number of physical pixels.
		double ppd = ctx.TextCache?.PixelsPerDip ?? 1.0;
		double physScale = ctx.RasterScale > 0 ? ctx.RasterScale : 1.0;
		double devicePerDip = physScale / ppd;
		double inset = EditorCellInset;
		double insetDip = inset / devicePerDip;
		// Rounding the edge in device pixels snaps the bitmap to the pixel grid. For example, at
		// 1.5 scale, a left edge of 10.3 DIP becomes round(17.45) / 1.5 = 11.33 DIP.
		double left = Math.Round(bounds.Left * devicePerDip + inset) / devicePerDip;
		double top = Math.Round(bounds.Top * devicePerDip + inset) / devicePerDip;
		width = Math.Max(0, bounds.Width - 2 * insetDip);
		height = Math.Max(0, bounds.Height - 2 * insetDip);
		if (width < 1 || height < 1)
			return false;

		clientBounds = new Rect(left, top, width, height);
		padX = Math.Max(0, ctx.PaddingX - insetDip);
		padY = Math.Max(0, ctx.PaddingY - insetDip);
		rasterScale = ctx.RasterScale > 0 ? ctx.RasterScale : 1.0;
		// Zoom is clamped away from zero because it is used as a divisor.
		uiZoom = Math.Max(1e-6, Fast.UiZoom.Current.Value);
		return true;
	}

	public static WriteableBitmap? RenderBitmap(ChartBase chart, double width, double height, double rasterScale, double uiZoom)
	{
		// Sizes are rounded up to whole pixels. Anything under 4×4 is skipped because it is too
		// small to draw.
		int pw = Math.Max(1, (int)Math.Ceiling(width * rasterScale));
		int ph = Math.Max(1, (int)Math.Ceiling(height * rasterScale));
		if (pw < 4 || ph < 4)
			return null;

		// Rasterise at physical pixels, then Draw in logical space with Scale(rasterScale·zoom)
		// so every logical px maps to scale physical px and text stays crisp.
		double drawLogicalW = width / uiZoom;
		double drawLogicalH = height / uiZoom;

		try
		{
			var info = new SKImageInfo(pw, ph, SKColorType.Bgra8888, SKAlphaType.Premul);
			using var bmp = new SKBitmap(info);
			// The surface draws straight into the bitmap's memory, so the pixels can be read back
			// without another copy.
			using var surface = SKSurface.Create(info, bmp.GetPixels(), bmp.RowBytes);
			if (surface is null)
				return null;

			var canvas = surface.Canvas;
			canvas.Clear(SKColors.Transparent);
			canvas.Scale((float)(rasterScale * uiZoom));
			chart.Draw(canvas, new SKRect(0, 0, (float)drawLogicalW, (float)drawLogicalH));
			canvas.Flush();

			int stride = bmp.RowBytes;
			int total = stride * ph;
			byte[] buf = new byte[total];
			System.Runtime.InteropServices.Marshal.Copy(bmp.GetPixels(), buf, 0, total);

			// Bgra8888 premultiplied matches Pbgra32 byte for byte, so a raw copy works. 96 DPI
			// leaves scaling to the layout.
			var wb = new WriteableBitmap(pw, ph, 96, 96, PixelFormats.Pbgra32, null);
			wb.Lock();
			try
			{
				System.Runtime.InteropServices.Marshal.Copy(buf, 0, wb.BackBuffer, total);
				wb.AddDirtyRect(new Int32Rect(0, 0, pw, ph));
			}
			finally
			{
				wb.Unlock();
			}

			// Freezing lets the bitmap be used off the creating thread and stops further edits.
			wb.Freeze();
			return wb;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>Wires an editor chart host to its grid: zoom delegation, app services and context menu.</summary>
	public static void WireEditorHost(ChartControl host, double zoom)
	{
		// The host's own zoom is off, so the wheel zooms the whole grid and cells stay in step.
		host.AllowUiZoom = false;
		host.DelegateZoomWheel = e => DelegateGridZoom(host, e);
		host.RenderScale = zoom > 0 ? zoom : 1.0;
		FastAppServices.Attach(host);
		WireHostContextMenu(host);
	}

	/// <summary>
	/// Bubble secondary-click positions to the parent grid's context-menu handler.
	/// Idempotent — guarded by an attached property so re-attach
	/// does not double-subscribe.
	/// </summary>
	public static void WireHostContextMenu(ChartControl host)
	{
		if (host.GetValue(ContextMenuWiredProperty) is true)
			return;
		host.SetValue(ContextMenuWiredProperty, true);

		host.ContextMenuRequested += position =>
		{
			// Walk up to find the ancestor GridControl and forward the right-click.
			for (DependencyObject? walk = host; walk is not null; walk = VisualTreeHelper.GetParent(walk))
			{
				if (walk is GridControl grid)
				{
					// Move the current cell to the editing cell so the menu acts on that row.
					if (grid.IsEditing)
					{
						CellRef editing = grid.EditingCell;
						// Negative row or column values mean there is no editing cell, and the
						// current cell is left unchanged.
						if (editing.Row >= 0 && editing.Column >= 0
							&& (grid.Selection.Current.Row != editing.Row
								|| grid.Selection.Current.Column != editing.Column))
						{
							grid.Selection.SetCurrent(editing);
						}
					}

					// Translate to grid-relative coords expected by ShowContextMenu.
					Point gridPos = host.TranslatePoint(position, grid);
					grid.ShowContextMenu(gridPos);
					return;
				}
			}
		};
	}

	/// <summary>Client height converted to logical units at the current UI zoom.</summary>
	public static double LayoutHeight(double clientLogicalHeight)
		=> clientLogicalHeight / Math.Max(1e-6, Fast.UiZoom.Current.Value);

	public static bool DelegateGridZoom(ChartControl host, MouseWheelEventArgs e)
	{
		DependencyObject? walk = host;
		while (walk is not null)
		{
			if (walk is GridControl grid)
			{
				// Only the wheel direction matters, so each notch is one zoom step. Returns false
				// when the host is not inside a grid.
				grid.StepZoom(e.Delta > 0 ? 1 : -1, true);
				return true;
			}
			walk = VisualTreeHelper.GetParent(walk);
		}

		return false;
	}

	public static (double[] Xs, double[] Ys) ToArrays(SignalPoints signal)
	{
		// The points are copied into fresh arrays, so later changes to the signal do not affect
		// the measured peak.
		int n = signal.PointCount;
		var xs = new double[n];
		var ys = new double[n];
		for (int i = 0; i < n; i++)
		{
			xs[i] = signal.Xs[i];
			ys[i] = signal.Ys[i];
		}
		return (xs, ys);
	}
}
